using Infusion.DataObjects.Products;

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
    }
}
