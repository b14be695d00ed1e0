using System.Collections.Generic;
using Infusion.DataObjects.Staff;

namespace Infusion.BFClient
{
    public partial class ClientStaff
    {
        public List<DOStaffResult> SearchStaffMembers(bool includeActive, bool includeInactive) { return Channel.SearchStaffMembers(includeActive, includeInactive); }
        public DOStaffMember GetStaffMember(int staffMemberID) { return Channel.GetStaffMember(staffMemberID); }
        public DOStaffMember GetStaffMemberByCode(string staffCode) { return Channel.GetStaffMemberByCode(staffCode); }
        public DOStaffMember SaveStaffMember(DOStaffMember staffMember) { return Channel.SaveStaffMember(staffMember); }
        public bool IsStaffCodeUnique(string staffCode) { return Channel.IsStaffCodeUnique(staffCode); }
        public DOStaffEmergencyContact CreateStaffEmergencyContact(int staffMemberID) { return Channel.CreateStaffEmergencyContact(staffMemberID); }
        public void SaveStaffMemberBudget(DOStaffMemberBudget budget) { Channel.SaveStaffMemberBudget(budget); }
    }
}
