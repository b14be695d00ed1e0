using Infusion.DataObjects.Products;

namespace Infusion.BFProxy
{
    public partial interface IBFProduct
    {
        /// <summary>The product of the code, or null.</summary>
        DOProduct GetProductByProductCode(string productCode);
        /// <summary>The product of the ID, or null.</summary>
        DOProduct GetProductByProductIDLite(int productID);
        DOProductType GetProductTypeByCode(string code);
        DOProductGroup GetProductGroupByCode(string code);
        DOProductSubGroup GetProductSubGroupByCode(string code);
    }
}
