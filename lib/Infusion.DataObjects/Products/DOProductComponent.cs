using System.Runtime.Serialization;
using Infusion.DataObjects.Interfaces;

namespace Infusion.DataObjects.Products
{
    /// <summary>A component of a kitset: so many of the component product go into the parent product.</summary>
    [DataContract]
    public class DOProductComponent : IDOProductComponent
    {
        /// <summary>The component's own number, which the store gives it on its first save.</summary>
        [DataMember] public int ProductComponentID { get; set; }
        [DataMember] public int ParentID { get; set; }
        [DataMember] public int ComponentID { get; set; }
        [DataMember] public decimal Quantity { get; set; }
        [DataMember] public DOProduct ProductObject { get; set; }
        [DataMember] public DOProduct ComponentObject { get; set; }
        [DataMember] public decimal InStock { get; set; }
        [DataMember] public decimal Allocated { get; set; }
        [DataMember] public string Background { get; set; }
    }
}
