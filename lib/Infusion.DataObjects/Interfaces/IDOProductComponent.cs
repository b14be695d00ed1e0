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
    }
}
