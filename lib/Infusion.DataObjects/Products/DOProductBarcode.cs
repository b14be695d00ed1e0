using System.Runtime.Serialization;

namespace Infusion.DataObjects.Products
{
    /// <summary>A barcode of a product; one of a product's barcodes is its primary one.</summary>
    [DataContract]
    public class DOProductBarcode
    {
        [DataMember] public int BarcodeID { get; set; }
        [DataMember] public int ProductID { get; set; }
        [DataMember] public string Barcode { get; set; }
        [DataMember] public bool IsPrimary { get; set; }
        [DataMember] public bool IsDeleted { get; set; }
        [DataMember] public string PrimaryImage { get; set; }
        [DataMember] public DOProduct ProductObject { get; set; }
    }
}
