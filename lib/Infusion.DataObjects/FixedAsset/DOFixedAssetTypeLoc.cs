using System.Runtime.Serialization;

namespace Infusion.DataObjects.FixedAsset
{
    /// <summary>The general-ledger codes of an asset type at one location.</summary>
    [DataContract]
    public class DOFixedAssetTypeLoc : DOFixedAssetGLCode
    {
        [DataMember] public int FixedAssetTypeID { get; set; }
        [DataMember] public int FixedAssetLocationID { get; set; }
        [DataMember] public string Description { get; set; }
    }
}
