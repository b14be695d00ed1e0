using System.Collections.Generic;
using Infusion.DataObjects.Products;

namespace Infusion.BFClient
{
    public partial class ClientProducts
    {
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
