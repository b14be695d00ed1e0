/*
 * A journal line as a data contract that moves between tiers; only members marked DataMember are
 * serialized. DOFinJournalBatch holds these lines in its Journals list. It checks whether a day
 * balances using each line's Debit, Credit, TransactionDate, IsOnHold and IsDeleted.
 */
using System;
using System.Runtime.Serialization;
using Infusion.CommonUtilities;

namespace Infusion.DataObjects.Financials
{
    /// <summary>A journal line posted to a general-ledger account: its amount in the base currency and in the account's own.</summary>
    [DataContract]
    public class DOFinJournal : IDOSequence
    {
        [DataMember] public int JournalID { get; set; }
        [DataMember] public int AccountID { get; set; }
        [DataMember] public DateTime JournalDate { get; set; }
        [DataMember] public double Amount { get; set; }
        [DataMember] public double ForeignAmount { get; set; }
        [DataMember] public FinJournalSource Source { get; set; }
        /// <summary>
        /// When the batch groups lines into days, it uses only the date part, so a line at 09:00
        /// and a line at 17:00 on the same date are in one group.
        /// </summary>
        [DataMember] public DateTime TransactionDate { get; set; }
        [DataMember] public DOFinAccountGL AccountObject { get; set; }
        [DataMember] public int BranchID { get; set; }
        /// <summary>
        /// Debit and Credit are doubles, so sums carry small binary errors. The batch's daily check
        /// rounds Debit minus Credit to two places, so 0.1 + 0.2 - 0.3 still counts as balanced.
        /// </summary>
        [DataMember] public double Debit { get; set; }
        [DataMember] public double Credit { get; set; }
        [DataMember] public double Sequence { get; set; }
        /// <summary>
        /// The batch's daily balance check leaves out held or deleted lines.
        /// </summary>
        [DataMember] public bool IsOnHold { get; set; }
        [DataMember] public bool IsDeleted { get; set; }
        [DataMember] public DateTime DatePosted { get; set; }
        [DataMember] public long AuditNum { get; set; }
        [DataMember] public int CreatedBy { get; set; }
        [DataMember] public DateTime CreatedDate { get; set; }
        [DataMember] public int UpdatedBy { get; set; }
        [DataMember] public DateTime UpdatedDate { get; set; }
        [DataMember] public int Version { get; set; }
    }
}
