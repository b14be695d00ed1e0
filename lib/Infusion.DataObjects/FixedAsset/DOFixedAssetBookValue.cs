using System.Runtime.Serialization;

namespace Infusion.DataObjects.FixedAsset
{
    /// <summary>An asset's values in one depreciation group.</summary>
    [DataContract]
    public class DOFixedAssetBookValue
    {
        [DataMember] public double OriginalPurchaseValue { get; set; }
        [DataMember] public double AccumDep { get; set; }
    }
}
