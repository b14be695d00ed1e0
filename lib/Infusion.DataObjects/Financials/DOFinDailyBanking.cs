using System;
using System.Runtime.Serialization;

namespace Infusion.DataObjects.Financials
{
    /// <summary>A receipt waiting to be banked: the bank deposit takes the tagged ones to the bank account.</summary>
    [DataContract]
    public class DOFinDailyBanking
    {
        [DataMember] public int DailyBankingID { get; set; }
        [DataMember] public int GLBankAccountID { get; set; }
        [DataMember] public int PaymentMethod { get; set; }
        [DataMember] public int PaymentGroupID { get; set; }
        [DataMember] public DateTime TransactionDate { get; set; }
        [DataMember] public decimal Credit { get; set; }
        [DataMember] public long AuditNumber { get; set; }
        [DataMember] public bool IsTagged { get; set; }
        [DataMember] public bool IsBanked { get; set; }
        /// <summary>The daily banking report of the close-off that banked it (0 until banked).</summary>
        [DataMember] public int ReprintReportID { get; set; }
    }
}
