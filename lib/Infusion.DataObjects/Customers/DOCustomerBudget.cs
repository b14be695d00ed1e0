using System;
using System.Runtime.Serialization;

namespace Infusion.DataObjects.Customers
{
    /// <summary>A customer's sales budget for a financial year.</summary>
    [DataContract]
    public class DOCustomerBudget
    {
        [DataMember] public int CustomerID { get; set; }
        [DataMember] public DateTime FinancialYear { get; set; }
        [DataMember] public int NumberOfStandardDecimals { get; set; }
    }
}
