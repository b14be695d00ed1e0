using System.Collections.Generic;
using Infusion.DataObjects;
using Infusion.DataObjects.Staff;

namespace Infusion.BFProxy
{
    public partial interface IBFSecurity
    {
        /// <summary>A new security group, not saved yet.</summary>
        DOSecurityGroup CreateSecurityGroup();

        /// <summary>Saves the group (a new one gets its ID) and returns it as saved.</summary>
        DOSecurityGroup SaveSecurityGroup(DOSecurityGroup securityGroup);

        List<DOSecurityGroup> GetSecurityGroups();

        /// <summary>Deletes the groups with their members and permissions; a group that still has users is refused (ValidationException) unless forced.</summary>
        void PurgeSecurityGroup(List<DOSecurityGroup> securityGroups, bool force);

        /// <summary>The groups the user is in.</summary>
        List<DOSecurityGroup> GetGroupsByUserID(int userID);

        /// <summary>The groups the user is not in.</summary>
        List<DOSecurityGroup> GetAvailableGroupsByUserID(int userID);

        /// <summary>Makes the group's users exactly those of the staff members given.</summary>
        void SetGroupUsers(DOSecurityGroup securityGroup, List<DOStaffMember> staffMembers);

        /// <summary>Makes the user's groups exactly those given.</summary>
        void SetUserGroups(DOUser user, List<DOSecurityGroup> securityGroups);

        DOSecurityRightContext GetGroupSecurityRights(int securityGroupID);

        DOSecurityRightContext GetUserSecurityRights(int userID);

        void SetGroupSecurityRights(int securityGroupID, DOSecurityRightContext securityRightContext);

        void SetUserSecurityRights(int userID, DOSecurityRightContext securityRightContext);

        /// <summary>The permissions of the logged-in user as they are now.</summary>
        DOSecurityRightContext RefreshSecurityRightContext();

        DOUser GetUser(int userID);

        /// <summary>Saves the user (a new one gets its ID) and returns it as saved.</summary>
        DOUser SaveUser(DOUser user);

        /// <summary>Gives the saved user the password of the user given; returns the user as saved.</summary>
        DOUser ChangePassword(DOUser user);
    }
}
