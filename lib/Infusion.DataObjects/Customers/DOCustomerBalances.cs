using System;
using System.Runtime.Serialization;

namespace Infusion.DataObjects.Customers
{
    /// <summary>A customer's balance as at a date, aged: this month's and those of the three months before.</summary>
    [DataContract]
    public class DOCustomerBalances
    {
        [DataMember] public int CustomerID { get; set; }
        [DataMember] public DateTime BalanceDate { get; set; }
        [DataMember] public decimal BalanceCurrent { get; set; }
        [DataMember] public decimal BalancePeriod1 { get; set; }
        [DataMember] public decimal BalancePeriod2 { get; set; }
        [DataMember] public decimal BalancePeriod3 { get; set; }
        [DataMember] public decimal BalanceForward { get; set; }
    }
}
