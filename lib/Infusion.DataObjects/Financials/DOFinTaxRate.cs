using System.Runtime.Serialization;

namespace Infusion.DataObjects.Financials
{
    /// <summary>A tax rate of a tax region.</summary>
    [DataContract]
    public class DOFinTaxRate : DOBase
    {
        [DataMember] public int FinTaxRateID { get; set; }
        [DataMember] public int TaxRegionID { get; set; }
        [DataMember] public DOFinTaxRegion TaxRegion { get; set; }
        [DataMember] public bool IsDeleted { get; set; }
        [DataMember] public double Rate { get; set; }
    }
}
