/*
 * Serializable user account: ID, login name, two password fields, and role and status flags. The
 * class is partial, so other declarations may add members.
 */
using System.Runtime.Serialization;

namespace Infusion.DataObjects
{
    /// <summary>A user who logs in to Infusion.</summary>
    [DataContract]
    public partial class DOUser
    {
        [DataMember] public int UserID { get; set; }
        [DataMember] public string Username { get; set; }
        [DataMember] public string Password { get; set; }
        [DataMember] public string ClearPassword { get; set; }
        /// <summary>
        /// IsSuperUser and IsSysAdmin are separate flags.
        /// </summary>
        [DataMember] public bool IsSuperUser { get; set; }
        [DataMember] public bool IsSysAdmin { get; set; }
        [DataMember] public bool IsDeleted { get; set; }
        [DataMember] public bool IsActive { get; set; }
    }
}
