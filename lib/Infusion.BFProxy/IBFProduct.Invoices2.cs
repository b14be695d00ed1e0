using System.Collections.Generic;
using Infusion.DataObjects.Products;

namespace Infusion.BFProxy
{
    public partial interface IBFProduct
    {
        /// <summary>The quantity build-up of the transaction line.</summary>
        List<DOProductQuantityBuildup> GetQuantityBuildups(int productTransactionLineID);

        /// <summary>The product that a build-up line (code /B) sells.</summary>
        DOProduct GetSystemBuildupProduct();
    }
}
