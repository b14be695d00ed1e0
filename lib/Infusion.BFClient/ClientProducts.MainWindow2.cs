using Infusion.DataObjects.Products;

namespace Infusion.BFClient
{
    public partial class ClientProducts
    {
        public DOProduct DuplicateProductByProductCode(string productCode, bool clearCode)
        {
            return Channel.DuplicateProductByProductCode(productCode, clearCode);
        }

        public DOProduct CreateProduct(bool withDetails)
        {
            return Channel.CreateProduct(withDetails);
        }
    }
}
