/*
 * Relays the stock screens' calls to Channel. These cover creating, saving and posting stock
 * transactions and their lines, and stock and pricing lookups by location, barcode or serial
 * number. They also cover the stocktake chain of locations, batches and counted products, and
 * kitset assembly. Each method passes its arguments through in order and returns exactly what
 * Channel returns. The stocktake calls link by ID: a stocktake's productStocktakeID creates and
 * lists its batches, and a batch's ID lists its products.
 */
using System;
using System.Collections.Generic;
using Infusion.CommonUtilities;
using Infusion.DataObjects.Products;

namespace Infusion.BFClient
{
    public partial class ClientProducts
    {
        public DOProductTransaction CreateProductTransaction(ProductTransactionType transactionType)
        {
            return Channel.CreateProductTransaction(transactionType);
        }

        /// <summary>
        /// Leaving productIDReference out sends 0 to Channel, so callers with no reference product
        /// can give just the transaction ID.
        /// </summary>
        public DOProductTransactionLine CreateProductTransactionLine(int productTransactionID, int productIDReference = 0)
        {
            return Channel.CreateProductTransactionLine(productTransactionID, productIDReference);
        }

        public List<DOProductTransactionLine> GetProductTransactionLinesByTransactionID(int productTransactionID)
        {
            return Channel.GetProductTransactionLinesByTransactionID(productTransactionID);
        }

        /// <summary>
        /// The saved transaction comes back as the result. SaveProductTransactionLine, by contrast,
        /// returns nothing for a single line.
        /// </summary>
        public DOProductTransaction SaveProductTransactionAndLinesAtomic(DOProductTransaction transaction)
        {
            return Channel.SaveProductTransactionAndLinesAtomic(transaction);
        }

        public void SaveProductTransactionLine(DOProductTransactionLine line)
        {
            Channel.SaveProductTransactionLine(line);
        }

        /// <summary>
        /// The five Post calls share one shape: each sends the whole transaction to its own Channel
        /// method and returns nothing. The caller chooses which one to call; nothing here checks
        /// the transaction's type.
        /// </summary>
        public void PostReceiveProductAtomic(DOProductTransaction transaction)
        {
            Channel.PostReceiveProductAtomic(transaction);
        }

        public void PostTransferProductAtomic(DOProductTransaction transaction)
        {
            Channel.PostTransferProductAtomic(transaction);
        }

        public void PostWriteOffProductAtomic(DOProductTransaction transaction)
        {
            Channel.PostWriteOffProductAtomic(transaction);
        }

        public void PostManualSaleProductAtomic(DOProductTransaction transaction)
        {
            Channel.PostManualSaleProductAtomic(transaction);
        }

        public void PostOrderProductAtomic(DOProductTransaction transaction)
        {
            Channel.PostOrderProductAtomic(transaction);
        }

        public List<DOProduct> GetProductsByBarcode(string barcode)
        {
            return Channel.GetProductsByBarcode(barcode);
        }

        public List<DOProductPricingLevel> GetProductPricingLevelsByProductID(int productID)
        {
            return Channel.GetProductPricingLevelsByProductID(productID);
        }

        /// <summary>
        /// includeEmpty is passed through unread, and this method does no filtering of the returned
        /// list.
        /// </summary>
        public List<DOProductStock> GetProductStockByLocationID(int productLocationID, bool includeEmpty)
        {
            return Channel.GetProductStockByLocationID(productLocationID, includeEmpty);
        }

        public List<DOProductStocktake> GetProductStocktakeLocations(bool includeClosedOff, bool includeDeleted)
        {
            return Channel.GetProductStocktakeLocations(includeClosedOff, includeDeleted);
        }

        /// <summary>
        /// Stocktake locations are saved and returned through Channel. No create call for them
        /// appears here, unlike batches.
        /// </summary>
        public DOProductStocktake SaveProductStocktakeLocation(DOProductStocktake stocktake)
        {
            return Channel.SaveProductStocktakeLocation(stocktake);
        }

        public void DeleteProductStocktakeLocation(DOProductStocktake stocktake)
        {
            Channel.DeleteProductStocktakeLocation(stocktake);
        }

        public void DeleteProductStocktakeBatch(DOProductStocktakeBatch batch)
        {
            Channel.DeleteProductStocktakeBatch(batch);
        }

        public DOProductStocktakeBatch CreateProductStocktakeBatch(int productStocktakeID)
        {
            return Channel.CreateProductStocktakeBatch(productStocktakeID);
        }

        public DOProductStocktakeBatch SaveProductStocktakeBatch(DOProductStocktakeBatch batch)
        {
            return Channel.SaveProductStocktakeBatch(batch);
        }

        /// <summary>
        /// The ID here is the same productStocktakeID that CreateProductStocktakeBatch takes, e.g.
        /// the ID of a stocktake from GetProductStocktakeLocations.
        /// </summary>
        public List<DOProductStocktakeBatch> GetProductStocktakeBatchesByStocktakeLocationID(int productStocktakeID)
        {
            return Channel.GetProductStocktakeBatchesByStocktakeLocationID(productStocktakeID);
        }

        /// <summary>
        /// Sends the batch preferences object to Channel and returns nothing. Any resulting
        /// stocktake products are read back by batch ID with GetProductStocktakeProductsBatchID.
        /// </summary>
        public void CreateAndSaveProductStocktakeProducts(DOProductStocktakeBatchPrefs batchPrefs)
        {
            Channel.CreateAndSaveProductStocktakeProducts(batchPrefs);
        }

        public List<DOProductStocktakeProduct> GetProductStocktakeProductsBatchID(int productStocktakeBatchID)
        {
            return Channel.GetProductStocktakeProductsBatchID(productStocktakeBatchID);
        }

        /// <summary>
        /// Saves the whole list in one Channel call rather than one call per product.
        /// </summary>
        public void SaveProductStocktakeProducts(List<DOProductStocktakeProduct> products)
        {
            Channel.SaveProductStocktakeProducts(products);
        }

        public DOProductBarcode GetProductBarcodeByCode(string barcode)
        {
            return Channel.GetProductBarcodeByCode(barcode);
        }

        public DOProductStockSerial GetProductStockSerialBySerialNumber(string serialNumber)
        {
            return Channel.GetProductStockSerialBySerialNumber(serialNumber);
        }

        /// <summary>
        /// AssembleKitset and DisassembleKitset take identical arguments in the same order, with
        /// quantity as a double and the serials as a list. A call can switch between them by name
        /// alone.
        /// </summary>
        public void AssembleKitset(DOProduct kitset, int productLocationID, double quantity, List<DOProductStockSerial> stockSerials, DateTime transactionDate)
        {
            Channel.AssembleKitset(kitset, productLocationID, quantity, stockSerials, transactionDate);
        }

        public void DisassembleKitset(DOProduct kitset, int productLocationID, double quantity, List<DOProductStockSerial> stockSerials, DateTime transactionDate)
        {
            Channel.DisassembleKitset(kitset, productLocationID, quantity, stockSerials, transactionDate);
        }
    }
}
