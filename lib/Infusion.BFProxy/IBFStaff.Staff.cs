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

        /// <summary>The staff members not deleted, the inactive ones too when asked.</summary>
        List<DOStaffResult> SearchStaffMembers(bool includeActive, bool includeInactive);

        DOStaffMember GetStaffMember(int staffMemberID);

        DOStaffMember GetStaffMemberByCode(string staffCode);

        /// <summary>Keeps the staff member (and its user, when it has one); returns it as saved.</summary>
        DOStaffMember SaveStaffMember(DOStaffMember staffMember);

        bool IsStaffCodeUnique(string staffCode);

        /// <summary>A new emergency contact of the staff member, not saved yet.</summary>
        DOStaffEmergencyContact CreateStaffEmergencyContact(int staffMemberID);

        void SaveStaffMemberBudget(DOStaffMemberBudget budget);

        /// <summary>The staff member whose user it is, with the user; null when no staff member has that user.</summary>
        DOStaffMember GetStaffMemberByUserIDLite(int userID);

        /// <summary>A new staff member, not saved yet.</summary>
        DOStaffMember CreateStaffMember();

        /// <summary>A copy of the staff member to be saved as a new one (its code blank when asked); null when there is none.</summary>
        DOStaffMember DuplicateStaffMemberByID(int staffMemberID, bool clearCode);
    }
}
