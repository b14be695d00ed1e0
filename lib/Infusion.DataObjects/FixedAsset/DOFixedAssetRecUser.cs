using System.Runtime.Serialization;

namespace Infusion.DataObjects.FixedAsset
{
    /// <summary>A staff member enrolled in a reconciliation to count the assets at a location.</summary>
    [DataContract]
    public class DOFixedAssetRecUser
    {
        [DataMember] public int FixedAssetRecUserID { get; set; }
        [DataMember] public int FixedAssetReconciliationID { get; set; }
        [DataMember] public int StaffMemberID { get; set; }
        [DataMember] public DOFixedAssetLocation FixedAssetLocation { get; set; }
    }
}
