// Stand-in for the Infusion business-facade server (not available here): in-process, in-memory.
using System.Collections.Generic;
using System.Linq;
using Infusion.DataObjects.Products;

namespace InfusionServer
{
    public partial class BFProduct
    {
        public List<DOProductQuantityBuildup> GetQuantityBuildups(int productTransactionLineID)
        {
            return Records.CopyAll(_server.Store.Table<DOProductQuantityBuildup>().Where(b => b.ProductTransactionLineID == productTransactionLineID));
        }

        public DOProduct GetSystemBuildupProduct()
        {
            return Handed(_server.Store.Table<DOProduct>().FirstOrDefault(p => p.ProductCode == "/B"));
        }
    }
}
