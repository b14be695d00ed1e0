using System.Runtime.Serialization;

namespace Infusion.DataObjects.Products
{
    /// <summary>A serial number as the serial number search lists it, with its product.</summary>
    [DataContract]
    public class DOProductStockSerialResult
    {
        [DataMember] public int ProductStockSerialID { get; set; }
        [DataMember] public string SerialNumber { get; set; }
        [DataMember] public DOProduct ProductReferenceObject { get; set; }
    }
}
