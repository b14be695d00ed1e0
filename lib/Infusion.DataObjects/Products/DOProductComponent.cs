using System.Runtime.Serialization;

namespace Infusion.DataObjects.Products
{
    /// <summary>A component of a kitset: so many of the component product go into the parent product.</summary>
    [DataContract]
    public class DOProductComponent
    {
        [DataMember] public int ParentID { get; set; }
        [DataMember] public int ComponentID { get; set; }
        [DataMember] public decimal Quantity { get; set; }
    }
}
