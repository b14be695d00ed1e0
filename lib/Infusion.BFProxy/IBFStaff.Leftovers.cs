using System.Collections.Generic;
using Infusion.DataObjects.Staff;

namespace Infusion.BFProxy
{
    public partial interface IBFStaff
    {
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
    }
}
