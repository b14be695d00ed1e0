/*
 * Budget of one account for a year, budget type and branch, spread over twelve period amounts
 * whose sum UpdateTotal writes to Total.
 */
using System;
using System.Runtime.Serialization;

namespace Infusion.DataObjects.Financials
{
    /// <summary>An account's budget for a financial year, budget type and branch, by period.</summary>
    [DataContract]
    public class DOFinAccountBudget
    {
        [DataMember] public int AccountBudgetID { get; set; }
        [DataMember] public int AccountID { get; set; }
        [DataMember] public DOFinAccountGL Account { get; set; }
        [DataMember] public DateTime FinancialYear { get; set; }
        [DataMember] public DOLookupExternal BudgetType { get; set; }
        [DataMember] public DOLookupExternal Branch { get; set; }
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
        /// <summary>
        /// Total is stored, not computed when read, so setting a period leaves it stale until
        /// UpdateTotal runs.
        /// </summary>
        [DataMember] public double Total { get; set; }
        /// <summary>
        /// UpdateTotal does not round to this count of decimals.
        /// </summary>
        [DataMember] public int NumberOfStandardDecimals { get; set; }

        /// <summary>The total becomes the sum of the periods.</summary>
        public void UpdateTotal()
        {
            // Plain double sum of the twelve periods: 100 in Period1 and 50.5 in Period2, with the
            // rest 0, gives 150.5. Doubles can leave tiny errors, as 0.1 + 0.2 gives
            // 0.30000000000000004.
            Total = Period1 + Period2 + Period3 + Period4 + Period5 + Period6 + Period7 + Period8 + Period9 + Period10 + Period11 + Period12;
        }
    }
}
