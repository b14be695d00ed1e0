using System.Runtime.Serialization;

namespace Infusion.DataObjects.Products
{
    /// <summary>A sub-group of a product group.</summary>
    [DataContract]
    public class DOProductSubGroup
    {
        [DataMember] public int ProductSubGroupID { get; set; }
    }
}
