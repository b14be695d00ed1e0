using Infusion.DataObjects.Products;

namespace Infusion.BFProxy
{
    public partial interface IBFProduct
    {
        /// <summary>A copy of the product to be saved as a new one (its code blank when asked); null when there is none.</summary>
        DOProduct DuplicateProductByProductCode(string productCode, bool clearCode);

        /// <summary>A new product, not saved yet; with its lists (balances, pricing levels, barcodes, images, documents, custom fields) empty rather than missing when asked.</summary>
        DOProduct CreateProduct(bool withDetails);
    }
}
