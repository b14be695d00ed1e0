// Stand-in for the Infusion business-facade server (not available here): in-process, in-memory.
using System.Collections.Generic;
using System.Linq;
using Infusion.CommonUtilities.Helpers;
using Infusion.DataObjects;
using Infusion.DataObjects.Products;

namespace InfusionServer
{
    public partial class BFProduct
    {
        public DOProduct DuplicateProductByProductCode(string productCode, bool clearCode)
        {
            DOProduct product = Table<DOProduct>().FirstOrDefault(p => SameCode(p.ProductCode, productCode));
            if (product == null)
                return null;
            DOProduct copy = product.DeepClone();
            copy.ProductID = 0;
            copy.ProductInfoObject = new DOProductInfo();
            if (clearCode)
                copy.ProductCode = string.Empty;
            return copy;
        }

        public DOProduct CreateProduct(bool withDetails)
        {
            var product = new DOProduct { PromptNotes = string.Empty, ProductInfoObject = new DOProductInfo() };
            if (withDetails)
            {
                product.Balances = new List<DOProductBalance>();
                product.PricingLevels = NewPricingLevels();
                product.Barcodes = new List<DOProductBarcode>();
                product.Thumbnails = new List<DOResource>();
                product.Documents = new List<DOResource>();
                product.CustomFields = new List<DOCustomFieldValue>();
            }
            return product;
        }
    }
}
