using System.Runtime.Serialization;

namespace Infusion.DataObjects.Products
{
    /// <summary>A product's figures across all locations.</summary>
    [DataContract]
    public class DOProductInfo
    {
        [DataMember] public decimal InStockQuantity { get; set; }
    }
}
