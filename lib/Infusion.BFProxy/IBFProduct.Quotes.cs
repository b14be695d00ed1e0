/*
 * Declares the product service call that fetches one transaction line by ID.
 */
using Infusion.DataObjects.Products;

namespace Infusion.BFProxy
{
    public partial interface IBFProduct
    {
        DOProductTransactionLine GetProductTransactionLineByLineID(int productTransactionLineID);
    }
}
