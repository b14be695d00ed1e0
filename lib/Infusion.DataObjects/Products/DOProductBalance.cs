/*
 * Data contract for one product's stock at one location, keyed by product and location numbers:
 * the quantity in stock and the quantity allocated.
 */
using System.Runtime.Serialization;

namespace Infusion.DataObjects.Products
{
    /// <summary>A product's stock at one location.</summary>
    [DataContract]
    public class DOProductBalance
    {
        [DataMember] public int ProductID { get; set; }
        [DataMember] public int ProductLocationID { get; set; }
        [DataMember] public decimal InStockQuantity { get; set; }
        [DataMember] public decimal Allocated { get; set; }
    }
}
