using System.Collections.Generic;
using System.Runtime.Serialization;

namespace Infusion.DataObjects.Products
{
    /// <summary>How a product (or its group, sub group or type) is priced at one price level, and the price that gives.</summary>
    [DataContract]
    public class DOProductPricingLevel
    {
        [DataMember] public int PricingLevelID { get; set; }
        [DataMember] public DOLookupExternal LookupExternalObject { get; set; }
        [DataMember] public int PricingMethodID { get; set; }
        [DataMember] public string PricingMethodDescription { get; set; }
        [DataMember] public decimal PriceExclusive { get; set; }
        [DataMember] public bool IsChecked { get; set; }

        /// <summary>Sets what the level shows, but doesn't edit, of its pricing method.</summary>
        public void SetReadOnlyPriceLevelProps(DOProductPricingMethod pricingMethod)
        {
            PricingMethodDescription = pricingMethod == null ? null : pricingMethod.Description;
        }
        [DataMember] public DOProduct ProductObject { get; set; }
        [DataMember] public List<DOProductPricingPromo> PricingPromotions { get; set; }
        [DataMember] public decimal Amount { get; set; }
        [DataMember] public decimal PercentageDecimal { get; set; }
        [DataMember] public decimal PriceInclusive { get; set; }
        [DataMember] public decimal MarginDecimal { get; set; }
        [DataMember] public decimal MarkupDecimal { get; set; }
    }
}
