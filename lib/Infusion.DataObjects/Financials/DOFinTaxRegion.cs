using System.Collections.Generic;
using System.Runtime.Serialization;

namespace Infusion.DataObjects.Financials
{
    /// <summary>A region that tax rates apply in; a region may hold sub-regions.</summary>
    [DataContract]
    public class DOFinTaxRegion : DOBase
    {
        [DataMember] public int TaxRegionID { get; set; }
        [DataMember] public int ParentID { get; set; }
        [DataMember] public string TaxRegion { get; set; }
        [DataMember] public bool IsSystem { get; set; }
        [DataMember] public bool IsDefault { get; set; }
        [DataMember] public List<DOFinTaxRegion> Children { get; set; }
    }
}
