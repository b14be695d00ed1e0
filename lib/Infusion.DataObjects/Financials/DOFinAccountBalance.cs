using System;
using System.Runtime.Serialization;

namespace Infusion.DataObjects.Financials
{
    /// <summary>A general-ledger account's balance for a financial year, at one branch: its opening balance, the movement of each month (Period1 the year's first) and their total, its closing balance.</summary>
    [DataContract]
    public class DOFinAccountBalance
    {
        [DataMember] public int AccountID { get; set; }
        [DataMember] public int BranchID { get; set; }
        [DataMember] public DateTime FinancialYear { get; set; }
        [DataMember] public double OpeningBalance { get; set; }
        [DataMember] public double Period1 { get; set; }
        [DataMember] public double Period2 { get; set; }
        [DataMember] public double Period3 { get; set; }
        [DataMember] public double Period4 { get; set; }
        [DataMember] public double Period5 { get; set; }
        [DataMember] public double Period6 { get; set; }
        [DataMember] public double Period7 { get; set; }
        [DataMember] public double Period8 { get; set; }
        [DataMember] public double Period9 { get; set; }
        [DataMember] public double Period10 { get; set; }
        [DataMember] public double Period11 { get; set; }
        [DataMember] public double Period12 { get; set; }
        [DataMember] public double Total { get; set; }
        [DataMember] public double ClosingBalance { get; set; }
    }
}
