using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;

namespace Infusion.DataObjects.Financials
{
    /// <summary>A batch of journal entries, saved to be posted to the general ledger later (once, or again and again when recurring).</summary>
    [DataContract]
    public class DOFinJournalBatch
    {
        [DataMember] public int FinJournalBatchID { get; set; }
        [DataMember] public string BatchCode { get; set; }
        [DataMember] public DOLookupExternal Branch { get; set; }
        [DataMember] public List<DOFinJournal> Journals { get; set; }
        [DataMember] public double Debit { get; set; }
        [DataMember] public double Credit { get; set; }
        [DataMember] public bool IsRecurring { get; set; }
        [DataMember] public DateTime LastPostedDate { get; set; }

        /// <summary>True when, on each day of the journals, the debits equal the credits (held and deleted lines left out).</summary>
        public bool DailyJournalsBalance(List<DOFinJournal> journals)
        {
            return journals.Where(j => !j.IsOnHold && !j.IsDeleted)
                .GroupBy(j => j.TransactionDate.Date)
                .All(day => Math.Round(day.Sum(j => j.Debit - j.Credit), 2) == 0);
        }
    }
}
