using System;
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace Infusion.DataObjects.FixedAsset
{
    /// <summary>A fixed asset of the register.</summary>
    [DataContract]
    public class DOFixedAsset : DOAsset
    {
        [DataMember] public string AssetCode { get; set; }
        [DataMember] public int AssetTypeID { get; set; }
        [DataMember] public int AssetLocationID { get; set; }
        [DataMember] public int DepartmentID { get; set; }
        [DataMember] public DateTime PurchaseDate { get; set; }
        [DataMember] public double PurchaseValue { get; set; }
        [DataMember] public DateTime SoldDate { get; set; }
        [DataMember] public bool HasFinYearRollover { get; set; }
        [DataMember] public bool IsDuplicate { get; set; }
        [DataMember] public List<DOAssetDepreciation> AssetDepreciations { get; set; }
    }
}
