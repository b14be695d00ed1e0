/*
 * A data contract holding a customer's budget as twelve period amounts for one financial year,
 * with the same period layout as DOBalance.
 */
using System;
using System.Runtime.Serialization;

namespace Infusion.DataObjects.Customers
{
    /// <summary>A customer's sales budget for a financial year, by period (Period1: the year's first month).</summary>
    [DataContract]
    public class DOCustomerBudget
    {
        [DataMember] public int CustomerID { get; set; }
        [DataMember] public DateTime FinancialYear { get; set; }
        /// <summary>
        /// Carried with the amounts; nothing here rounds the amounts to it.
        /// </summary>
        [DataMember] public int NumberOfStandardDecimals { get; set; }
        /// <summary>
        /// Twelve separate properties, not a list, so code that reads a budget by period number
        /// must map each number to its property by name.
        /// </summary>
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
