using System.Runtime.Serialization;

namespace Infusion.DataObjects.Transient
{
    public partial class DOUserSession
    {
        /// <summary>The company database the session works in.</summary>
        [DataMember] public DODatabase CurrentDatabase { get; set; }
        [DataMember] public bool HasRoleAdmin_Database_Backups_Schedule { get; set; }
        [DataMember] public bool HasRoleAdmin_Database_Backups_Create { get; set; }
        [DataMember] public bool HasRoleAdmin_Database_Backups_Restore { get; set; }
        [DataMember] public bool HasRoleFixedAssets { get; set; }
        [DataMember] public bool HasModuleFixedAssets { get; set; }
        [DataMember] public bool HasModuleFinancials { get; set; }
        [DataMember] public bool HasModuleProducts { get; set; }
        [DataMember] public bool HasModuleCustomers { get; set; }
    }
}
