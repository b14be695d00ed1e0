using Infusion.DataObjects.Products;

namespace Infusion.DataObjects.Interfaces
{
    /// <summary>A component of a kitset: the product that goes into it.</summary>
    public interface IDOProductComponent
    {
        int ComponentID { get; set; }
        DOProduct ComponentObject { get; set; }
        int ParentID { get; set; }
        decimal Quantity { get; set; }
        DOProduct ProductObject { get; set; }
        decimal InStock { get; set; }
        decimal Allocated { get; set; }
        /// <summary>The colour its row shows in (RED: its serial numbers do not match its quantity).</summary>
        string Background { get; set; }
    }
}
