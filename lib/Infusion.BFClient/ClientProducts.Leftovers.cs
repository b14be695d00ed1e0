using Infusion.DataObjects.Products;

namespace Infusion.BFClient
{
    public partial class ClientProducts
    {
        public DOProduct GetProductByProductCode(string productCode) { return Channel.GetProductByProductCode(productCode); }
        public DOProduct GetProductByProductIDLite(int productID) { return Channel.GetProductByProductIDLite(productID); }
        public DOProductType GetProductTypeByCode(string code) { return Channel.GetProductTypeByCode(code); }
        public DOProductGroup GetProductGroupByCode(string code) { return Channel.GetProductGroupByCode(code); }
        public DOProductSubGroup GetProductSubGroupByCode(string code) { return Channel.GetProductSubGroupByCode(code); }
    }
}
