/*
 * Staff-member calls of ClientStaff: lookups by ID, code, user or security group, searches,
 * budgets per financial year, emergency contacts, and create, save and duplicate. Every method is
 * a single forward to the same-named Channel member with its arguments unchanged, so none of its
 * inputs is checked here.
 */
using System;
using System.Collections.Generic;
using Infusion.DataObjects.Staff;

namespace Infusion.BFClient
{
    public partial class ClientStaff
    {
        public List<DOStaffMember> GetStaffMembersWithUsers(bool includeInactive)
        {
            return Channel.GetStaffMembersWithUsers(includeInactive);
        }

        /// <summary>
        /// These group lookups mirror the by-user group calls of ClientSecurity, but they take the
        /// security group's ID.
        /// </summary>
        public List<DOStaffMember> GetStaffMembersByGroupID(int securityGroupID)
        {
            return Channel.GetStaffMembersByGroupID(securityGroupID);
        }

        public List<DOStaffMember> GetAvailableStaffMembersByGroupID(int securityGroupID)
        {
            return Channel.GetAvailableStaffMembersByGroupID(securityGroupID);
        }

        /// <summary>
        /// Get and Create take the same financial year and staff member pair, while
        /// SaveStaffMemberBudget takes only the budget object.
        /// </summary>
        public DOStaffMemberBudget GetStaffMemberBudget(DateTime financialYear, int staffMemberID)
        {
            return Channel.GetStaffMemberBudget(financialYear, staffMemberID);
        }

        public DOStaffMemberBudget CreateStaffMemberBudget(DateTime financialYear, int staffMemberID)
        {
            return Channel.CreateStaffMemberBudget(financialYear, staffMemberID);
        }

        /// <summary>
        /// includeActive and includeInactive are separate flags, and both are forwarded as given.
        /// </summary>
        public List<DOStaffResult> SearchStaffMembers(bool includeActive, bool includeInactive) { return Channel.SearchStaffMembers(includeActive, includeInactive); }

        public DOStaffMember GetStaffMember(int staffMemberID) { return Channel.GetStaffMember(staffMemberID); }

        public DOStaffMember GetStaffMemberByCode(string staffCode) { return Channel.GetStaffMemberByCode(staffCode); }

        public DOStaffMember SaveStaffMember(DOStaffMember staffMember) { return Channel.SaveStaffMember(staffMember); }

        public bool IsStaffCodeUnique(string staffCode) { return Channel.IsStaffCodeUnique(staffCode); }

        public DOStaffEmergencyContact CreateStaffEmergencyContact(int staffMemberID) { return Channel.CreateStaffEmergencyContact(staffMemberID); }

        public void SaveStaffMemberBudget(DOStaffMemberBudget budget) { Channel.SaveStaffMemberBudget(budget); }

        public DOStaffMember GetStaffMemberByUserIDLite(int userID)
        {
            return Channel.GetStaffMemberByUserIDLite(userID);
        }

        public DOStaffMember CreateStaffMember()
        {
            return Channel.CreateStaffMember();
        }

        /// <summary>
        /// clearCode is passed through as given; IsStaffCodeUnique can check a code before the copy
        /// is saved.
        /// </summary>
        public DOStaffMember DuplicateStaffMemberByID(int staffMemberID, bool clearCode)
        {
            return Channel.DuplicateStaffMemberByID(staffMemberID, clearCode);
        }
    }
}
