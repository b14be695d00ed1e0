using System;
using System.Runtime.Serialization;

namespace Infusion.DataObjects.Financials
{
    /// <summary>A general-ledger account's balance for a financial year, at one branch.</summary>
    [DataContract]
    public class DOFinAccountBalance
    {
        [DataMember] public int AccountID { get; set; }
        [DataMember] public int BranchID { get; set; }
        [DataMember] public DateTime FinancialYear { get; set; }
    }
}
