/*
 * A short, serializable row for a fixed asset in search lists. It names the location as display
 * text, where DOFixedAsset carries AssetLocationID.
 */
using System;
using System.Runtime.Serialization;

namespace Infusion.DataObjects.FixedAsset
{
    /// <summary>A fixed asset as a search lists it.</summary>
    [DataContract]
    public class DOFixedAssetResult : DOBase
    {
        [DataMember] public string AssetCode { get; set; }
        [DataMember] public int AssetID { get; set; }
        [DataMember] public DateTime SoldDate { get; set; }
        [DataMember] public string AssetLocation { get; set; }
        [DataMember] public string Description { get; set; }
        [DataMember] public string Barcode { get; set; }
    }
}
