using System.Runtime.Serialization;

namespace Infusion.DataObjects.Products
{
    /// <summary>A product's stock record at one location, which its serial numbers belong to.</summary>
    [DataContract]
    public class DOProductStock
    {
        [DataMember] public int ProductStockID { get; set; }
        [DataMember] public int ProductID { get; set; }
        [DataMember] public int ProductLocationID { get; set; }
        [DataMember] public decimal AvailableQuantity { get; set; }
    }
}
