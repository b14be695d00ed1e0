using System;
using System.Runtime.Serialization;

namespace Infusion.DataObjects.Products
{
    /// <summary>A promotion or quantity break of a product's pricing level, for the dates it runs.</summary>
    [DataContract]
    public class DOProductPricingPromo
    {
        [DataMember] public int PricingPromoID { get; set; }
        [DataMember] public int PricingLevelID { get; set; }
        [DataMember] public DateTime FromDate { get; set; }
        [DataMember] public DateTime ToDate { get; set; }
    }
}
