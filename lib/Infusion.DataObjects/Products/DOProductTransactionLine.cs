using System.Collections.Generic;
using System.Runtime.Serialization;

namespace Infusion.DataObjects.Products
{
    /// <summary>A line of a stock transaction or of a sale (a product, a note, a subtotal, a trade-in...).</summary>
    [DataContract]
    public class DOProductTransactionLine
    {

        [DataMember] public int ProductTransactionLineID { get; set; }
        [DataMember] public int ProductTransactionID { get; set; }
        [DataMember] public int ProductIDReference { get; set; }
        [DataMember] public double Quantity { get; set; }
        [DataMember] public decimal BackOrderQuantity { get; set; }
        [DataMember] public string ProductCode { get; set; }
        [DataMember] public DOProduct ProductObject { get; set; }
        [DataMember] public List<DOProductStockSerial> StockSerials { get; set; }
    }
}
