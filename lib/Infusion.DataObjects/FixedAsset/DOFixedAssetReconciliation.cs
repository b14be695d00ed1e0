using System.Runtime.Serialization;

namespace Infusion.DataObjects.FixedAsset
{
    /// <summary>A count of the assets at their locations, by one user or by several enrolled users.</summary>
    [DataContract]
    public class DOFixedAssetReconciliation
    {
        [DataMember] public int FixedAssetReconciliationID { get; set; }
        [DataMember] public bool IsSingleUser { get; set; }
        [DataMember] public int CreatedBy { get; set; }
        [DataMember] public bool IsCommitted { get; set; }
    }
}
