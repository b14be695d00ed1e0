using Infusion.DataObjects.Products;
using System.Collections.Generic;

namespace Infusion.BFProxy
{
    public partial interface IBFProduct
    {
        DOProductQuantityBuildup CreateQuantityBuildup();

        void DeleteQuantityBuildup(DOProductQuantityBuildup quantityBuildup);

        /// <summary>The quantity build-up of the transaction line.</summary>
        List<DOProductQuantityBuildup> GetQuantityBuildups(int productTransactionLineID);

        /// <summary>The product that a build-up line (code /B) sells.</summary>
        DOProduct GetSystemBuildupProduct();
    }
}
