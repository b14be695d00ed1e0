using System.Collections.Generic;
using System;
using System.Runtime.Serialization;
using Infusion.DataObjects.Reporting;

namespace Infusion.DataObjects.FixedAsset
{
    /// <summary>A fixed asset.</summary>
    [DataContract]
    public class DOFixedAsset : DOAsset
    {
        [DataMember] public DOLabelQuantity LabelQuantity { get; set; }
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
