using System;
using System.Runtime.Serialization;

namespace Infusion.DataObjects.Staff
{
    /// <summary>A staff member's sales budget for a financial year.</summary>
    [DataContract]
    public class DOStaffMemberBudget
    {
        [DataMember] public int StaffMemberID { get; set; }
        [DataMember] public DateTime FinancialYear { get; set; }
        [DataMember] public int NumberOfStandardDecimals { get; set; }
    }
}
