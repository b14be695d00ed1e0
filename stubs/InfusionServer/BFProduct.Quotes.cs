// Stand-in for the Infusion business-facade server (not available here): in-process, in-memory.
using System.Linq;
using Infusion.DataObjects.Products;

namespace InfusionServer
{
    public partial class BFProduct
    {
        public DOProductTransactionLine GetProductTransactionLineByLineID(int productTransactionLineID)
        {
            return Records.Copy(_server.Store.Table<DOProductTransactionLine>().FirstOrDefault(l => l.ProductTransactionLineID == productTransactionLineID));
        }
    }
}
