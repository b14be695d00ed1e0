using System;
using System.Runtime.Serialization;

namespace Infusion.DataObjects.Financials
{
    /// <summary>A journal line posted to a general-ledger account: its amount in the base currency and in the account's own.</summary>
    [DataContract]
    public class DOFinJournal
    {
        [DataMember] public int JournalID { get; set; }
        [DataMember] public int AccountID { get; set; }
        [DataMember] public DateTime JournalDate { get; set; }
        [DataMember] public double Amount { get; set; }
        [DataMember] public double ForeignAmount { get; set; }
    }
}
