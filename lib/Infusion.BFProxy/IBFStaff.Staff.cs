using System;
using System.Collections.Generic;
using Infusion.DataObjects.Staff;

namespace Infusion.BFProxy
{
    public partial interface IBFStaff
    {
        /// <summary>The staff members that have a user, the inactive ones too when asked.</summary>
        List<DOStaffMember> GetStaffMembersWithUsers(bool includeInactive);

        /// <summary>The staff members whose users are in the group.</summary>
        List<DOStaffMember> GetStaffMembersByGroupID(int securityGroupID);

        /// <summary>The staff members that have a user who is not in the group.</summary>
        List<DOStaffMember> GetAvailableStaffMembersByGroupID(int securityGroupID);

        /// <summary>The staff member's budget for the financial year, or null when none was saved.</summary>
        DOStaffMemberBudget GetStaffMemberBudget(DateTime financialYear, int staffMemberID);

        /// <summary>A new budget of the staff member for the financial year, not saved yet.</summary>
        DOStaffMemberBudget CreateStaffMemberBudget(DateTime financialYear, int staffMemberID);
    }
}
