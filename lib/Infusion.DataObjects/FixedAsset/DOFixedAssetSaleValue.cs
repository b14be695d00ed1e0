using System;
using System.Runtime.Serialization;

namespace Infusion.DataObjects.FixedAsset
{
    /// <summary>What selling an asset for a value on a date comes to against its book value.</summary>
    [DataContract]
    public class DOFixedAssetSaleValue
    {
        [DataMember] public DateTime SaleDate { get; set; }
        [DataMember] public double SaleValue { get; set; }
        [DataMember] public double BookValue { get; set; }
        [DataMember] public bool IsLossOnSale { get; set; }
    }
}
