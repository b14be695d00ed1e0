using System.Runtime.Serialization;

namespace Infusion.DataObjects.Products
{
    /// <summary>A way of pricing a product: one of the program's, or a custom rule set the company made.</summary>
    [DataContract]
    public class DOProductPricingMethod
    {
        [DataMember] public int ProductPricingMethodID { get; set; }
        [DataMember] public string Description { get; set; }
        [DataMember] public bool IsCustom { get; set; }
    }
}
