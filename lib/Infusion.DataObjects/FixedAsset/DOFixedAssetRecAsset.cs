using System.Runtime.Serialization;

namespace Infusion.DataObjects.FixedAsset
{
    /// <summary>An asset as a reconciliation counts it at a location.</summary>
    [DataContract]
    public class DOFixedAssetRecAsset
    {
        [DataMember] public int FixedAssetRecAssetID { get; set; }
        [DataMember] public int FixedAssetReconciliationID { get; set; }
        [DataMember] public DOFixedAsset FixedAsset { get; set; }
        [DataMember] public bool IsCounted { get; set; }
    }
}
