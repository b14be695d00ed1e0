// Stand-in for the Infusion business-facade server (not available here): in-process, in-memory.
using Infusion.DataObjects.Products;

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
    }
}
