using System.Collections.Generic;
using Infusion.CommonUtilities;
using Infusion.DataObjects.Products;

namespace Infusion.BFProxy
{
    public partial interface IBFProduct
    {
        DOProductTransaction CreateProductTransaction(ProductTransactionType transactionType);

        DOProductTransactionLine CreateProductTransactionLine(int productTransactionID, int productIDReference);

        /// <summary>The transaction's lines that are not deleted.</summary>
        List<DOProductTransactionLine> GetProductTransactionLinesByTransactionID(int productTransactionID);

        /// <summary>Saves the transaction with its lines (the lines it no longer holds go); returns it as saved.</summary>
        DOProductTransaction SaveProductTransactionAndLinesAtomic(DOProductTransaction transaction);

        void SaveProductTransactionLine(DOProductTransactionLine line);

        /// <summary>Saves the receipt and puts its products into stock at its location.</summary>
        void PostReceiveProductAtomic(DOProductTransaction transaction);

        /// <summary>Saves the transfer and moves its products from one location's stock to the other's.</summary>
        void PostTransferProductAtomic(DOProductTransaction transaction);

        /// <summary>Saves the write-off and takes its products out of stock at its location.</summary>
        void PostWriteOffProductAtomic(DOProductTransaction transaction);

        /// <summary>Saves the manual sale and takes its products out of stock at its location.</summary>
        void PostManualSaleProductAtomic(DOProductTransaction transaction);

        /// <summary>Saves the order and marks it placed (an order moves no stock).</summary>
        void PostOrderProductAtomic(DOProductTransaction transaction);

        /// <summary>The products that carry the barcode.</summary>
        List<DOProduct> GetProductsByBarcode(string barcode);

        List<DOProductPricingLevel> GetProductPricingLevelsByProductID(int productID);

        /// <summary>The product's stock at each location.</summary>
        /// <param name="includeEmpty">No caller tells what it asks for; the stand-in does not filter on it.</param>
        List<DOProductStock> GetProductStockByLocationID(int productID, bool includeEmpty);
    }
}
