// Stand-in for the Infusion business-facade server (not available here): in-process, in-memory.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;
using Infusion.CommonUtilities.Exceptions;
using Infusion.DataObjects;
using Infusion.DataObjects.Staff;

namespace InfusionServer
{
    public partial class BFSecurity
    {
        /// <summary>The permissions kept for a security group or for a user.</summary>
        [DataContract]
        private class SecurityRightsHolder
        {
            [DataMember] public int SecurityGroupID { get; set; }
            [DataMember] public int UserID { get; set; }
            [DataMember] public DOSecurityRightContext Context { get; set; }
        }

        public DOSecurityGroup CreateSecurityGroup()
        {
            return new DOSecurityGroup();
        }

        public DOSecurityGroup SaveSecurityGroup(DOSecurityGroup securityGroup)
        {
            var groups = _server.Store.Table<DOSecurityGroup>();
            var saved = Records.Copy(securityGroup);
            if (saved.SecurityGroupID == 0)
                saved.SecurityGroupID = groups.Select(g => g.SecurityGroupID).DefaultIfEmpty().Max() + 1;
            groups.RemoveAll(g => g.SecurityGroupID == saved.SecurityGroupID);
            groups.Add(saved);
            return Records.Copy(saved);
        }

        public List<DOSecurityGroup> GetSecurityGroups()
        {
            return Records.CopyAll(_server.Store.Table<DOSecurityGroup>());
        }

        public void PurgeSecurityGroup(List<DOSecurityGroup> securityGroups, bool force)
        {
            var members = _server.Store.Table<SecurityGroupMember>();
            foreach (var group in securityGroups)
            {
                if (!force && members.Any(m => m.SecurityGroupID == group.SecurityGroupID))
                    throw new ValidationException("The group '" + group.Name + "' still has users and cannot be deleted.");
            }
            foreach (var group in securityGroups)
            {
                _server.Store.Table<DOSecurityGroup>().RemoveAll(g => g.SecurityGroupID == group.SecurityGroupID);
                members.RemoveAll(m => m.SecurityGroupID == group.SecurityGroupID);
                _server.Store.Table<SecurityRightsHolder>().RemoveAll(h => h.SecurityGroupID == group.SecurityGroupID);
            }
        }

        public List<DOSecurityGroup> GetGroupsByUserID(int userID)
        {
            var groupIDs = GroupIDsOf(userID);
            return Records.CopyAll(_server.Store.Table<DOSecurityGroup>().Where(g => groupIDs.Contains(g.SecurityGroupID)));
        }

        public List<DOSecurityGroup> GetAvailableGroupsByUserID(int userID)
        {
            var groupIDs = GroupIDsOf(userID);
            return Records.CopyAll(_server.Store.Table<DOSecurityGroup>().Where(g => !groupIDs.Contains(g.SecurityGroupID)));
        }

        public void SetGroupUsers(DOSecurityGroup securityGroup, List<DOStaffMember> staffMembers)
        {
            var members = _server.Store.Table<SecurityGroupMember>();
            members.RemoveAll(m => m.SecurityGroupID == securityGroup.SecurityGroupID);
            members.AddRange(staffMembers.Select(s => new SecurityGroupMember { SecurityGroupID = securityGroup.SecurityGroupID, UserID = s.User.UserID }));
        }

        public void SetUserGroups(DOUser user, List<DOSecurityGroup> securityGroups)
        {
            var members = _server.Store.Table<SecurityGroupMember>();
            members.RemoveAll(m => m.UserID == user.UserID);
            members.AddRange(securityGroups.Select(g => new SecurityGroupMember { SecurityGroupID = g.SecurityGroupID, UserID = user.UserID }));
        }

        public DOSecurityRightContext GetGroupSecurityRights(int securityGroupID)
        {
            return RightsOf(_server.Store.Table<SecurityRightsHolder>().FirstOrDefault(h => h.SecurityGroupID == securityGroupID));
        }

        public DOSecurityRightContext GetUserSecurityRights(int userID)
        {
            return RightsOf(_server.Store.Table<SecurityRightsHolder>().FirstOrDefault(h => h.UserID == userID));
        }

        public void SetGroupSecurityRights(int securityGroupID, DOSecurityRightContext securityRightContext)
        {
            var holders = _server.Store.Table<SecurityRightsHolder>();
            holders.RemoveAll(h => h.SecurityGroupID == securityGroupID);
            holders.Add(new SecurityRightsHolder { SecurityGroupID = securityGroupID, Context = Records.Copy(securityRightContext) });
        }

        public void SetUserSecurityRights(int userID, DOSecurityRightContext securityRightContext)
        {
            var holders = _server.Store.Table<SecurityRightsHolder>();
            holders.RemoveAll(h => h.UserID == userID);
            holders.Add(new SecurityRightsHolder { UserID = userID, Context = Records.Copy(securityRightContext) });
        }

        public DOSecurityRightContext RefreshSecurityRightContext()
        {
            return GetUserSecurityRights(_server.CurrentUserID);
        }

        public DOUser GetUser(int userID)
        {
            return Records.Copy(_server.Store.Table<DOUser>().FirstOrDefault(u => u.UserID == userID));
        }

        public DOUser SaveUser(DOUser user)
        {
            var users = _server.Store.Table<DOUser>();
            var saved = Records.Copy(user);
            if (saved.UserID == 0)
                saved.UserID = users.Select(u => u.UserID).DefaultIfEmpty().Max() + 1;
            users.RemoveAll(u => u.UserID == saved.UserID);
            users.Add(saved);
            return Records.Copy(saved);
        }

        public DOUser ChangePassword(DOUser user)
        {
            var saved = _server.Store.Table<DOUser>().FirstOrDefault(u => u.UserID == user.UserID);
            if (saved == null)
                throw new InvalidOperationException("There is no user " + user.UserID + ".");
            saved.Password = user.Password;
            saved.ClearPassword = user.ClearPassword;
            return Records.Copy(saved);
        }

        private List<int> GroupIDsOf(int userID)
        {
            return _server.Store.Table<SecurityGroupMember>().Where(m => m.UserID == userID).Select(m => m.SecurityGroupID).ToList();
        }

        private static DOSecurityRightContext RightsOf(SecurityRightsHolder holder)
        {
            return holder == null ? new DOSecurityRightContext { SecurityRights = new List<DOSecurityRight>() } : Records.Copy(holder.Context);
        }
    }

    /// <summary>A user's membership of a security group.</summary>
    [DataContract]
    internal class SecurityGroupMember
    {
        [DataMember] public int SecurityGroupID { get; set; }
        [DataMember] public int UserID { get; set; }
    }
}
