using System.Collections.Generic;
using System.Runtime.Serialization;

namespace Infusion.DataObjects.Products
{
    /// <summary>A product counted in a stocktake batch: its snapshot (the stock when the stocktake began) and its count.</summary>
    [DataContract]
    public class DOProductStocktakeProduct
    {
        [DataMember] public int ProductStocktakeProductID { get; set; }
        [DataMember] public int ProductStocktakeBatchID { get; set; }
        [DataMember] public DOProductStocktakeSnapshot ProductStocktakeSnapshotObject { get; set; }
        [DataMember] public decimal ProductCount { get; set; }
        [DataMember] public bool IsModified { get; set; }
        [DataMember] public string Background { get; set; }
        [DataMember] public List<DOProductStocktakeSerial> StocktakeSerials { get; set; }
        [DataMember] public List<DOProductStockSerial> StockSerials { get; set; }
    }
}
