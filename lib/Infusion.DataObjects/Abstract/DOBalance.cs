using System;
using System.Runtime.Serialization;

namespace Infusion.DataObjects.Abstract
{
    /// <summary>An account's balance for a financial year, at one branch (BranchID 0: all branches).</summary>
    [DataContract]
    public class DOBalance
    {
        [DataMember] public int CustomerID { get; set; }
        [DataMember] public int BranchID { get; set; }
        [DataMember] public DateTime FinancialYear { get; set; }
    }
}
