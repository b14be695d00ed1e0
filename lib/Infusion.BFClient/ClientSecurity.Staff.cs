/*
 * Security-group, user and rights calls of ClientSecurity, each a one-line forward to the Channel
 * member of the same name with its arguments unchanged. Groups link to users in both directions:
 * SetGroupUsers sets a group's staff members and SetUserGroups a user's groups, while
 * GetGroupsByUserID and GetAvailableGroupsByUserID read one user's side. Rights are read and
 * written as a DOSecurityRightContext, per group or per user.
 */
using System.Collections.Generic;
using Infusion.DataObjects;
using Infusion.DataObjects.Staff;

namespace Infusion.BFClient
{
    public partial class ClientSecurity
    {
        public DOSecurityGroup CreateSecurityGroup()
        {
            return Channel.CreateSecurityGroup();
        }

        public DOSecurityGroup SaveSecurityGroup(DOSecurityGroup securityGroup)
        {
            return Channel.SaveSecurityGroup(securityGroup);
        }

        public List<DOSecurityGroup> GetSecurityGroups()
        {
            return Channel.GetSecurityGroups();
        }

        /// <summary>
        /// force is handed on as given, and the whole list goes to Channel in one call.
        /// </summary>
        public void PurgeSecurityGroup(List<DOSecurityGroup> securityGroups, bool force)
        {
            Channel.PurgeSecurityGroup(securityGroups, force);
        }

        public List<DOSecurityGroup> GetGroupsByUserID(int userID)
        {
            return Channel.GetGroupsByUserID(userID);
        }

        public List<DOSecurityGroup> GetAvailableGroupsByUserID(int userID)
        {
            return Channel.GetAvailableGroupsByUserID(userID);
        }

        /// <summary>
        /// SetGroupUsers takes DOStaffMember items while SetUserGroups takes a DOUser, so the two
        /// directions use different types for a person.
        /// </summary>
        public void SetGroupUsers(DOSecurityGroup securityGroup, List<DOStaffMember> staffMembers)
        {
            Channel.SetGroupUsers(securityGroup, staffMembers);
        }

        public void SetUserGroups(DOUser user, List<DOSecurityGroup> securityGroups)
        {
            Channel.SetUserGroups(user, securityGroups);
        }

        public DOSecurityRightContext GetGroupSecurityRights(int securityGroupID)
        {
            return Channel.GetGroupSecurityRights(securityGroupID);
        }

        public DOSecurityRightContext GetUserSecurityRights(int userID)
        {
            return Channel.GetUserSecurityRights(userID);
        }

        public void SetGroupSecurityRights(int securityGroupID, DOSecurityRightContext securityRightContext)
        {
            Channel.SetGroupSecurityRights(securityGroupID, securityRightContext);
        }

        public void SetUserSecurityRights(int userID, DOSecurityRightContext securityRightContext)
        {
            Channel.SetUserSecurityRights(userID, securityRightContext);
        }

        /// <summary>
        /// Takes no arguments, unlike the per-group and per-user reads above.
        /// </summary>
        public DOSecurityRightContext RefreshSecurityRightContext()
        {
            return Channel.RefreshSecurityRightContext();
        }

        public DOUser GetUser(int userID)
        {
            return Channel.GetUser(userID);
        }

        public DOUser SaveUser(DOUser user)
        {
            return Channel.SaveUser(user);
        }

        /// <summary>
        /// ChangePassword takes and returns a whole DOUser, as SaveUser does.
        /// </summary>
        public DOUser ChangePassword(DOUser user)
        {
            return Channel.ChangePassword(user);
        }
    }
}
