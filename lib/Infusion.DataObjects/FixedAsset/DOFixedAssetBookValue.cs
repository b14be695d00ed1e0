/*
 * One depreciation group's figures for an asset, as serializable doubles. The sender sets every
 * value; this class works out none of them from the others.
 */
using System.Runtime.Serialization;

namespace Infusion.DataObjects.FixedAsset
{
    /// <summary>An asset's values in one depreciation group.</summary>
    [DataContract]
    public class DOFixedAssetBookValue
    {
        [DataMember] public double OriginalPurchaseValue { get; set; }
        [DataMember] public double AccumDep { get; set; }
        [DataMember] public double PlusPurchases { get; set; }
        [DataMember] public double OpeningYearValue { get; set; }
        [DataMember] public double CurrentYearDepn { get; set; }
        [DataMember] public double CurrentBookValue { get; set; }
    }
}
