using System.Runtime.Serialization;

namespace Infusion.DataObjects.FixedAsset
{
    /// <summary>A kind of fixed asset; custom fields of fixed assets are set up per type.</summary>
    [DataContract]
    public class DOFixedAssetType
    {
        [DataMember] public int FixedAssetTypeID { get; set; }
    }
}
