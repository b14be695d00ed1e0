using System.Runtime.Serialization;
using Infusion.DataObjects.Interfaces;

namespace Infusion.DataObjects.Products
{
    /// <summary>A kitset component as one transaction line builds it: the line's own make-up of the kitset.</summary>
    [DataContract]
    public class DOProductComponentCustom : IDOProductComponent
    {
        [DataMember] public int ParentID { get; set; }
        [DataMember] public int ComponentID { get; set; }
        [DataMember] public decimal Quantity { get; set; }
        [DataMember] public int TransactionLineID { get; set; }
        [DataMember] public DOProduct ProductObject { get; set; }
        [DataMember] public DOProduct ComponentObject { get; set; }
        [DataMember] public decimal InStock { get; set; }
        [DataMember] public decimal Allocated { get; set; }
        [DataMember] public string Background { get; set; }
    }
}
