using System;
using System.Runtime.Serialization;

namespace Infusion.DataObjects.Abstract
{
    /// <summary>An account's balance for a financial year, at one branch (BranchID 0: all branches): what was posted in each month (Period1: the year's first).</summary>
    [DataContract]
    public class DOBalance
    {
        [DataMember] public int CustomerID { get; set; }
        [DataMember] public int BranchID { get; set; }
        [DataMember] public DateTime FinancialYear { get; set; }
        [DataMember] public decimal Period1 { get; set; }
        [DataMember] public decimal Period2 { get; set; }
        [DataMember] public decimal Period3 { get; set; }
        [DataMember] public decimal Period4 { get; set; }
        [DataMember] public decimal Period5 { get; set; }
        [DataMember] public decimal Period6 { get; set; }
        [DataMember] public decimal Period7 { get; set; }
        [DataMember] public decimal Period8 { get; set; }
        [DataMember] public decimal Period9 { get; set; }
        [DataMember] public decimal Period10 { get; set; }
        [DataMember] public decimal Period11 { get; set; }
        [DataMember] public decimal Period12 { get; set; }
    }
}
