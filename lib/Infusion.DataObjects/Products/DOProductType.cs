using System.Runtime.Serialization;

namespace Infusion.DataObjects.Products
{
    /// <summary>A type of product.</summary>
    [DataContract]
    public class DOProductType
    {
        [DataMember] public int ProductTypeID { get; set; }
        [DataMember] public string Code { get; set; }
        [DataMember] public bool IsDeleted { get; set; }
    }
}
