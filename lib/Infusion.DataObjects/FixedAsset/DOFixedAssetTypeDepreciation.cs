using System.Runtime.Serialization;

namespace Infusion.DataObjects.FixedAsset
{
    /// <summary>The rate and method an asset type gives its assets in one depreciation group.</summary>
    [DataContract]
    public class DOFixedAssetTypeDepreciation
    {
        [DataMember] public int LookupExternalID { get; set; }
        [DataMember] public int DepreciationType { get; set; }
        [DataMember] public double DepreciationRate { get; set; }
    }
}
