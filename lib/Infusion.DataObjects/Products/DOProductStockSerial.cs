/*
 * Data contract for a serial number in stock. It belongs to a stock record both by ProductStockID
 * and by the loaded ProductStockObject, and it names its product in ProductIDRef. It also carries
 * its status and a kitset component product number.
 */
using System.Runtime.Serialization;
using Infusion.CommonUtilities;

namespace Infusion.DataObjects.Products
{
    /// <summary>A serial number of a product in stock.</summary>
    [DataContract]
    public class DOProductStockSerial
    {
        [DataMember] public int ProductStockSerialID { get; set; }
        [DataMember] public int ProductStockID { get; set; }
        [DataMember] public int ProductIDRef { get; set; }
        [DataMember] public string SerialNumber { get; set; }
        [DataMember] public int KitsetComponentProductID { get; set; }
        [DataMember] public DOProductStock ProductStockObject { get; set; }
        [DataMember] public ProductSerialStatus SerialStatus { get; set; }
    }
}
