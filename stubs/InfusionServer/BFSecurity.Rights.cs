// Stand-in for the Infusion business-facade server (not available here): in-process, in-memory.
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;
using Infusion.CommonUtilities.Helpers;
using Infusion.DataObjects;
using Infusion.DataObjects.Transient;

namespace InfusionServer
{
    public partial class BFSecurity
    {
        /// <summary>Every right the company knows (the Rights table), each given as the kept permissions give it.</summary>
        private DOSecurityRightContext EveryRight(DOSecurityRightContext kept)
        {
            var given = kept == null || kept.SecurityRights == null
                ? new HashSet<string>()
                : new HashSet<string>(kept.SecurityRights.Where(r => r.Allowed).Select(r => r.Name));
            return new DOSecurityRightContext
            {
                SecurityRights = _server.Store.Table<DOSecurityRight>().Select(r => new DOSecurityRight { Name = r.Name, Allowed = given.Contains(r.Name) }).ToList()
            };
        }

        /// <summary>The rights of the user: a right is given when one of the user's groups or the user's own permissions give it.</summary>
        private DOSecurityRightContext RightsOfUser(int userID)
        {
            var given = GroupIDsOf(userID).Select(GetGroupSecurityRights).Concat(new[] { GetUserSecurityRights(userID) })
                .SelectMany(c => c.SecurityRights).Where(r => r.Allowed);
            return EveryRight(new DOSecurityRightContext { SecurityRights = given.ToList() });
        }

        /// <summary>Sets each HasRole flag of the session from the user's rights: HasRoleStaff_Manage_Add is the right "Staff.Manage.Add".</summary>
        private void SetRoles(DOUserSession session)
        {
            session.SecurityRightContext = RightsOfUser(session.User.UserID);
            var given = new HashSet<string>(session.SecurityRightContext.SecurityRights.Where(r => r.Allowed).Select(r => r.Name));
            foreach (var flag in typeof(DOUserSession).GetProperties().Where(p => p.Name.StartsWith("HasRole")))
                flag.SetValue(session, given.Contains(flag.Name.Substring("HasRole".Length).Replace('_', '.')), null);
        }

        /// <summary>The preferences the user had when the last session ended, else new ones.</summary>
        private DOUserPreferenceContext PreferencesOf(int userID)
        {
            var kept = _server.Store.Table<UserPreferences>().FirstOrDefault(p => p.UserID == userID);
            var preferences = kept == null ? new DOUserPreferenceContext() : GlobalFunctions.DeepClone(kept.Context);
            preferences.DefaultPreferences = Records.CopyAll(_server.Store.Table<DOUserPreference>());
            return preferences;
        }

        /// <summary>Keeps the session's preferences for its user.</summary>
        private void KeepPreferences(DOUserSession session)
        {
            if (session.User == null || session.UserPreferenceContext == null)
                return;
            var table = _server.Store.Table<UserPreferences>();
            table.RemoveAll(p => p.UserID == session.User.UserID);
            table.Add(new UserPreferences { UserID = session.User.UserID, Context = GlobalFunctions.DeepClone(session.UserPreferenceContext) });
        }
    }

    /// <summary>A user's preferences, kept from one session to the next.</summary>
    [DataContract]
    public class UserPreferences
    {
        [DataMember] public int UserID { get; set; }
        [DataMember] public DOUserPreferenceContext Context { get; set; }
    }
}
