/*
 * Data contract for one staff member's budget in one financial year, with the year given as a
 * DateTime. The twelve periods are separate properties rather than a list, so code that totals or
 * walks them must name each one, Period1 to Period12.
 */
using System;
using System.Runtime.Serialization;

namespace Infusion.DataObjects.Staff
{
    /// <summary>A staff member's sales budget for a financial year: an amount for each of its twelve periods.</summary>
    [DataContract]
    public class DOStaffMemberBudget
    {
        [DataMember] public int StaffMemberID { get; set; }
        [DataMember] public DateTime FinancialYear { get; set; }
        /// <summary>
        /// This travels with the figures, but nothing in this class rounds the periods to it.
        /// </summary>
        [DataMember] public int NumberOfStandardDecimals { get; set; }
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
    }
}
