/*
 * Data contract for a stocktake snapshot row: the product by number and as an object, the quantity
 * in stock, the bin it was in, and the stocktake it belongs to as a loaded object.
 */
using System.Runtime.Serialization;

namespace Infusion.DataObjects.Products
{
    /// <summary>A product's stock at the stocktake's location when the stocktake began.</summary>
    [DataContract]
    public class DOProductStocktakeSnapshot
    {
        [DataMember] public int ProductID { get; set; }
        [DataMember] public DOProduct ProductObject { get; set; }
        [DataMember] public decimal InStockQuantity { get; set; }
        [DataMember] public DOProductLocationBin ProductLocationBinObject { get; set; }
        [DataMember] public DOProductStocktake ProductStocktakeObject { get; set; }
    }
}
