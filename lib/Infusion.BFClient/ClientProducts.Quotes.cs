/*
 * Reads one product transaction line by its ID through Channel, with nothing cached or changed.
 */
using Infusion.DataObjects.Products;

namespace Infusion.BFClient
{
    public partial class ClientProducts
    {
        public DOProductTransactionLine GetProductTransactionLineByLineID(int productTransactionLineID)
        {
            return Channel.GetProductTransactionLineByLineID(productTransactionLineID);
        }
    }
}
