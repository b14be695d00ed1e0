// Stand-in for the Infusion business-facade server (not available here): in-process, in-memory.
using System;
using System.Collections.Generic;
using System.Linq;
using Infusion.DataObjects;
using Infusion.DataObjects.Staff;

namespace InfusionServer
{
    public partial class BFStaff
    {
        public List<DOStaffMember> GetStaffMembersWithUsers(bool includeInactive)
        {
            return StaffWithUsers().Where(s => includeInactive || s.IsActive).Select(Out).ToList();
        }

        public List<DOStaffMember> GetStaffMembersByGroupID(int securityGroupID)
        {
            var userIDs = UserIDsIn(securityGroupID);
            return StaffWithUsers().Where(s => userIDs.Contains(s.User.UserID)).Select(Out).ToList();
        }

        public List<DOStaffMember> GetAvailableStaffMembersByGroupID(int securityGroupID)
        {
            var userIDs = UserIDsIn(securityGroupID);
            return StaffWithUsers().Where(s => !userIDs.Contains(s.User.UserID)).Select(Out).ToList();
        }

        public DOStaffMemberBudget GetStaffMemberBudget(DateTime financialYear, int staffMemberID)
        {
            return Records.Copy(_server.Store.Table<DOStaffMemberBudget>()
                .FirstOrDefault(b => b.StaffMemberID == staffMemberID && b.FinancialYear.Date == financialYear.Date));
        }

        public DOStaffMemberBudget CreateStaffMemberBudget(DateTime financialYear, int staffMemberID)
        {
            return new DOStaffMemberBudget { FinancialYear = financialYear, StaffMemberID = staffMemberID };
        }

        private IEnumerable<DOStaffMember> StaffWithUsers()
        {
            return _server.Store.Table<DOStaffMember>().Where(s => s.User != null && s.User.UserID > 0);
        }

        private List<int> UserIDsIn(int securityGroupID)
        {
            return _server.Store.Table<SecurityGroupMember>().Where(m => m.SecurityGroupID == securityGroupID).Select(m => m.UserID).ToList();
        }

        /// <summary>A copy of the staff member with its user as saved.</summary>
        private DOStaffMember Out(DOStaffMember staffMember)
        {
            var copy = Records.Copy(staffMember);
            var user = _server.Store.Table<DOUser>().FirstOrDefault(u => u.UserID == staffMember.User.UserID);
            if (user != null)
                copy.User = Records.Copy(user);
            return copy;
        }
    }
}
