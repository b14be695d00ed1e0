using System;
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

        /// <summary>The stock of each product at the location.</summary>
        /// <param name="includeEmpty">No caller tells what it asks for; the stand-in does not filter on it.</param>
        List<DOProductStock> GetProductStockByLocationID(int productLocationID, bool includeEmpty);

        /// <summary>The stocktakes that are not closed off (and the closed-off ones when asked).</summary>
        /// <param name="includeDeleted">No caller tells what it asks for; the stand-in does not filter on it.</param>
        List<DOProductStocktake> GetProductStocktakeLocations(bool includeClosedOff, bool includeDeleted);

        DOProductStocktake SaveProductStocktakeLocation(DOProductStocktake stocktake);

        /// <summary>Deletes the stocktake with its batches and their counts.</summary>
        void DeleteProductStocktakeLocation(DOProductStocktake stocktake);

        /// <summary>Deletes the batch with its counts.</summary>
        void DeleteProductStocktakeBatch(DOProductStocktakeBatch batch);

        DOProductStocktakeBatch CreateProductStocktakeBatch(int productStocktakeID);

        DOProductStocktakeBatch SaveProductStocktakeBatch(DOProductStocktakeBatch batch);

        List<DOProductStocktakeBatch> GetProductStocktakeBatchesByStocktakeLocationID(int productStocktakeID);

        /// <summary>Puts into the batch each active product up to the batch's last product code, group and sub-group (where given), with its stock at the stocktake's location now.</summary>
        void CreateAndSaveProductStocktakeProducts(DOProductStocktakeBatchPrefs batchPrefs);

        List<DOProductStocktakeProduct> GetProductStocktakeProductsBatchID(int productStocktakeBatchID);

        void SaveProductStocktakeProducts(List<DOProductStocktakeProduct> products);

        /// <summary>The barcode (not deleted) with its product.</summary>
        DOProductBarcode GetProductBarcodeByCode(string barcode);

        DOProductStockSerial GetProductStockSerialBySerialNumber(string serialNumber);

        /// <summary>Makes the quantity of the kitset at the location from its components' stock; the serial numbers given leave stock, and the kitset's serial number (SerialNumberKitsetRoot) enters it.</summary>
        void AssembleKitset(DOProduct kitset, int productLocationID, double quantity, List<DOProductStockSerial> stockSerials, DateTime transactionDate);

        /// <summary>Takes the quantity of the kitset at the location apart into its components' stock; the serial numbers given come back into stock.</summary>
        void DisassembleKitset(DOProduct kitset, int productLocationID, double quantity, List<DOProductStockSerial> stockSerials, DateTime transactionDate);
    }
}
