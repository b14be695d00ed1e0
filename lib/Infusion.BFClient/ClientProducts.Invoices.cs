/*
 * Relays quantity buildup calls to Channel without changing arguments or results. Buildups are
 * read per product transaction line ID. The system buildup product is fetched through the same
 * Channel, one call per method.
 */
using Infusion.DataObjects.Products;
using System.Collections.Generic;

namespace Infusion.BFClient
{
    public partial class ClientProducts
    {
        public DOProductQuantityBuildup CreateQuantityBuildup()
        {
            return Channel.CreateQuantityBuildup();
        }

        public void DeleteQuantityBuildup(DOProductQuantityBuildup quantityBuildup)
        {
            Channel.DeleteQuantityBuildup(quantityBuildup);
        }

        public List<DOProductQuantityBuildup> GetQuantityBuildups(int productTransactionLineID)
        {
            return Channel.GetQuantityBuildups(productTransactionLineID);
        }

        public DOProduct GetSystemBuildupProduct()
        {
            return Channel.GetSystemBuildupProduct();
        }
    }
}
