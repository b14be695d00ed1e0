// Stand-in for the Infusion business-facade server (not available here): in-process, in-memory.
using System.Linq;
using Infusion.DataObjects.Products;

namespace InfusionServer
{
    public partial class BFProduct
    {
        public DOProduct GetProductByProductCode(string productCode)
        {
            return Handed(Table<DOProduct>().FirstOrDefault(p => SameCode(p.ProductCode, productCode)));
        }

        public DOProduct GetProductByProductIDLite(int productID)
        {
            return Handed(Table<DOProduct>().FirstOrDefault(p => p.ProductID == productID));
        }

        public DOProductType GetProductTypeByCode(string code)
        {
            return Records.Copy(Table<DOProductType>().FirstOrDefault(t => SameCode(t.Code, code)));
        }

        public DOProductGroup GetProductGroupByCode(string code)
        {
            return Records.Copy(Table<DOProductGroup>().FirstOrDefault(g => SameCode(g.Code, code)));
        }

        public DOProductSubGroup GetProductSubGroupByCode(string code)
        {
            return Records.Copy(Table<DOProductSubGroup>().FirstOrDefault(g => SameCode(g.Code, code)));
        }
    }
}
