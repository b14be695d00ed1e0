using System.Runtime.Serialization;

namespace Infusion.DataObjects.Financials
{
    /// <summary>A tax rate that belongs to a tax group.</summary>
    [DataContract]
    public class DOFinTaxGroupRate
    {
        [DataMember] public int TaxGroupID { get; set; }
        [DataMember] public int TaxRateID { get; set; }
    }
}
