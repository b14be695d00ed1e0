using Infusion.DataObjects.Products;

namespace Infusion.BFProxy
{
    public partial interface IBFProduct
    {
        /// <summary>A copy of the product to be saved as a new one (its code blank when asked); null when there is none.</summary>
        DOProduct DuplicateProductByProductCode(string productCode, bool clearCode);
    }
}
