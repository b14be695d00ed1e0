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

        public List<DOStaffMember> GetStaffMembersByGroupID(int securityGroupID)
        {
            return Channel.GetStaffMembersByGroupID(securityGroupID);
        }

        public List<DOStaffMember> GetAvailableStaffMembersByGroupID(int securityGroupID)
        {
            return Channel.GetAvailableStaffMembersByGroupID(securityGroupID);
        }

        public DOStaffMemberBudget GetStaffMemberBudget(DateTime financialYear, int staffMemberID)
        {
            return Channel.GetStaffMemberBudget(financialYear, staffMemberID);
        }

        public DOStaffMemberBudget CreateStaffMemberBudget(DateTime financialYear, int staffMemberID)
        {
            return Channel.CreateStaffMemberBudget(financialYear, staffMemberID);
        }
    }
}
