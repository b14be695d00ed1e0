using Infusion.DataObjects.Products;

namespace Infusion.BFProxy
{
    public partial interface IBFProduct
    {
        DOProductQuantityBuildup CreateQuantityBuildup();

        void DeleteQuantityBuildup(DOProductQuantityBuildup quantityBuildup);
    }
}
