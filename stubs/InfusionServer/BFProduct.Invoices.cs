// Stand-in for the Infusion business-facade server (not available here): in-process, in-memory.
using Infusion.DataObjects.Products;
using System.Collections.Generic;
using System.Linq;

namespace InfusionServer
{
    public partial class BFProduct
    {
        public DOProductQuantityBuildup CreateQuantityBuildup()
        {
            return new DOProductQuantityBuildup();
        }

        public void DeleteQuantityBuildup(DOProductQuantityBuildup quantityBuildup)
        {
            _server.Store.Table<DOProductQuantityBuildup>().RemoveAll(b => b.QuantityBuildupID == quantityBuildup.QuantityBuildupID);
        }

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
