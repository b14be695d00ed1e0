/*
 * Data contract for a serial counted in a stocktake batch: the batch and product numbers, the
 * serial number, the counted quantity and a deleted flag. It holds no link to the stock serial
 * record.
 */
using System.Runtime.Serialization;

namespace Infusion.DataObjects.Products
{
    /// <summary>A serial number counted in a stocktake batch, with its quantity.</summary>
    [DataContract]
    public class DOProductStocktakeSerial
    {
        [DataMember] public int ProductStocktakeSerialID { get; set; }
        [DataMember] public int ProductStocktakeBatchID { get; set; }
        [DataMember] public int ProductID { get; set; }
        [DataMember] public string SerialNumber { get; set; }
        [DataMember] public decimal Quantity { get; set; }
        [DataMember] public bool IsDeleted { get; set; }
    }
}
