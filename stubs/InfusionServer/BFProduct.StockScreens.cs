// Stand-in for the Infusion business-facade server (not available here): in-process, in-memory.
using System;
using System.Collections.Generic;
using System.Linq;
using Infusion.BFProxy;
using Infusion.CommonUtilities;
using Infusion.DataObjects.Products;

namespace InfusionServer
{
    public partial class BFProduct
    {
        public DOProductTransaction CreateProductTransaction(ProductTransactionType transactionType)
        {
            return new DOProductTransaction
            {
                TransactionType = transactionType,
                TransactionDate = DateTime.Today,
                PostedDate = GlobalConstants.MinimumDate,
                TransactionLines = new List<DOProductTransactionLine>()
            };
        }

        public DOProductTransactionLine CreateProductTransactionLine(int productTransactionID, int productIDReference)
        {
            return new DOProductTransactionLine { ProductTransactionID = productTransactionID, ProductIDReference = productIDReference };
        }

        public List<DOProductTransactionLine> GetProductTransactionLinesByTransactionID(int productTransactionID)
        {
            return Table<DOProductTransactionLine>().Where(l => l.ProductTransactionID == productTransactionID && !l.IsDeleted).CopyAll();
        }

        public DOProductTransaction SaveProductTransactionAndLinesAtomic(DOProductTransaction transaction)
        {
            TakeOrderNumber(transaction);
            transaction.Version++;
            List<DOProductTransactionLine> lines = transaction.TransactionLines ?? new List<DOProductTransactionLine>();
            transaction.TransactionLines = null;
            Table<DOProductTransaction>().Save(transaction, t => t.ProductTransactionID, (t, id) => t.ProductTransactionID = id);

            // The lines that hold something (a product or a code) are kept; the ones the transaction no longer holds go.
            var kept = lines.Where(l => l.ProductIDReference != 0 || !string.IsNullOrWhiteSpace(l.ProductCode)).ToList();
            Table<DOProductTransactionLine>().RemoveAll(l => l.ProductTransactionID == transaction.ProductTransactionID && !kept.Any(k => k.ProductTransactionLineID == l.ProductTransactionLineID));
            foreach (DOProductTransactionLine line in kept)
            {
                line.ProductTransactionID = transaction.ProductTransactionID;
                SaveProductTransactionLine(line);
            }

            DOProductTransaction saved = Records.Copy(transaction);
            saved.TransactionLines = GetProductTransactionLinesByTransactionID(transaction.ProductTransactionID);
            transaction.TransactionLines = lines;
            return saved;
        }

        /// <summary>
        /// The number sequence of each stock screen that shows its next number: orders, receipts, and write-offs and
        /// transfers (saved as sales), which share one, leave taking it to the save; the manual sale takes its own.
        /// </summary>
        private static readonly Dictionary<ProductTransactionType, AuditNumType> _numberedBy = new Dictionary<ProductTransactionType, AuditNumType>
        {
            { ProductTransactionType.Order, AuditNumType.ProductOrder },
            { ProductTransactionType.ReceiveInventory, AuditNumType.ReceiveInventory },
            { ProductTransactionType.WriteOff, AuditNumType.InventoryTransfer },
            { ProductTransactionType.SaleOrInvoice, AuditNumType.TRISales },
            { ProductTransactionType.ManualSale, AuditNumType.OrderManualSaleProduct }
        };

        /// <summary>
        /// A transaction saved with the next number of its sequence takes it; a new one whose number is already taken
        /// (another screen saved it first) takes the next free one. The manual sale takes its number itself before it
        /// saves: its number is taken when a stored manual sale holds it.
        /// </summary>
        private void TakeOrderNumber(DOProductTransaction transaction)
        {
            AuditNumType numberType;
            int number;
            if (!_numberedBy.TryGetValue(transaction.TransactionType, out numberType) || !int.TryParse(transaction.OrderNumber, out number))
                return;
            var admin = (IBFAdmin)_server.GetService(typeof(IBFAdmin));
            int current = admin.GetCurrentAuditNum(numberType);
            bool taken = transaction.TransactionType == ProductTransactionType.ManualSale
                ? Table<DOProductTransaction>().Any(t => t.TransactionType == ProductTransactionType.ManualSale && t.OrderNumber == transaction.OrderNumber)
                : number <= current;
            if (transaction.ProductTransactionID == 0 && taken)
                transaction.OrderNumber = (number = current + 1).ToString();
            if (number == current + 1)
                admin.UpdateAuditNum(numberType, number, false);
        }

        public void SaveProductTransactionLine(DOProductTransactionLine line)
        {
            Table<DOProductTransactionLine>().Save(line, l => l.ProductTransactionLineID, (l, id) => l.ProductTransactionLineID = id);
        }

        public void PostReceiveProductAtomic(DOProductTransaction transaction)
        {
            Post(transaction, 0, transaction.LocationToID);
        }

        public void PostTransferProductAtomic(DOProductTransaction transaction)
        {
            Post(transaction, transaction.LocationFromID, transaction.LocationToID);
        }

        public void PostWriteOffProductAtomic(DOProductTransaction transaction)
        {
            Post(transaction, transaction.LocationFromID, 0);
        }

        public void PostManualSaleProductAtomic(DOProductTransaction transaction)
        {
            Post(transaction, transaction.LocationFromID, 0);
        }

        public void PostOrderProductAtomic(DOProductTransaction transaction)
        {
            Post(transaction, 0, 0);
        }

        /// <summary>Saves the transaction, moves the quantity of each product line out of one location's stock (0: none) and into the other's, and marks it posted.</summary>
        private void Post(DOProductTransaction transaction, int fromLocationID, int toLocationID)
        {
            transaction.PostedDate = DateTime.Now;
            DOProductTransaction saved = SaveProductTransactionAndLinesAtomic(transaction);
            foreach (DOProductTransactionLine line in saved.TransactionLines.Where(l => l.ProductIDReference != 0))
            {
                if (fromLocationID != 0)
                    StockBalance(line.ProductIDReference, fromLocationID).InStockQuantity -= (decimal)line.Quantity;
                if (toLocationID != 0)
                    StockBalance(line.ProductIDReference, toLocationID).InStockQuantity += (decimal)line.Quantity;
            }
        }

        /// <summary>A copy of the stored product as it is handed out, with its stock in hand: the sum of its balances at every location.</summary>
        private DOProduct Handed(DOProduct product)
        {
            DOProduct copy = Records.Copy(product);
            if (copy != null)
                copy.ProductInfoObject = new DOProductInfo { InStockQuantity = Table<DOProductBalance>().Where(b => b.ProductID == copy.ProductID).Sum(b => b.InStockQuantity) };
            return copy;
        }

        private DOProductBalance StockBalance(int productID, int locationID)
        {
            var balances = Table<DOProductBalance>();
            DOProductBalance balance = balances.FirstOrDefault(b => b.ProductID == productID && b.ProductLocationID == locationID);
            if (balance == null)
                balances.Add(balance = new DOProductBalance { ProductID = productID, ProductLocationID = locationID });
            return balance;
        }

        public List<DOProduct> GetProductsByBarcode(string barcode)
        {
            var productIDs = Table<DOProductBarcode>().Where(b => !b.IsDeleted && b.Barcode == barcode).Select(b => b.ProductID).ToList();
            return Table<DOProduct>().Where(p => productIDs.Contains(p.ProductID)).Select(Handed).ToList();
        }

        public List<DOProductPricingLevel> GetProductPricingLevelsByProductID(int productID)
        {
            DOProduct product = Table<DOProduct>().FirstOrDefault(p => p.ProductID == productID);
            return product == null || product.PricingLevels == null ? new List<DOProductPricingLevel>() : product.PricingLevels.CopyAll();
        }

        /// <summary>The stock of each product that holds a balance at the location: its stock record there, with the quantity in stock.</summary>
        public List<DOProductStock> GetProductStockByLocationID(int productLocationID, bool includeEmpty)
        {
            return Table<DOProductBalance>().Where(b => b.ProductLocationID == productLocationID).Select(b =>
            {
                DOProductStock stock = Records.Copy(Table<DOProductStock>().FirstOrDefault(s => s.ProductID == b.ProductID && s.ProductLocationID == productLocationID))
                    ?? new DOProductStock { ProductID = b.ProductID, ProductLocationID = productLocationID };
                stock.AvailableQuantity = b.InStockQuantity;
                return stock;
            }).ToList();
        }

        #region Stocktakes

        public List<DOProductStocktake> GetProductStocktakeLocations(bool includeClosedOff, bool includeDeleted)
        {
            return Table<DOProductStocktake>().Where(s => includeClosedOff || s.ClosedOffDate <= GlobalConstants.MinimumDate).CopyAll();
        }

        /// <summary>Saves the stocktake; closing it off moves the balance of each product its batches counted, at the stocktake's location, once: by its counts over the batches less its snapshot.</summary>
        public DOProductStocktake SaveProductStocktakeLocation(DOProductStocktake stocktake)
        {
            DOProductStocktake stored = Table<DOProductStocktake>().FirstOrDefault(s => s.ProductStocktakeID == stocktake.ProductStocktakeID);
            if (stored != null && stored.ClosedOffDate <= GlobalConstants.MinimumDate && stocktake.ClosedOffDate > GlobalConstants.MinimumDate)
            {
                var batchIDs = Table<DOProductStocktakeBatch>().Where(b => b.ProductStocktakeID == stocktake.ProductStocktakeID).Select(b => b.ProductStocktakeBatchID).ToList();
                foreach (var counted in Table<DOProductStocktakeProduct>().Where(p => batchIDs.Contains(p.ProductStocktakeBatchID) && p.ProductStocktakeSnapshotObject != null)
                    .GroupBy(p => p.ProductStocktakeSnapshotObject.ProductID))
                    StockBalance(counted.Key, stored.ProductLocationID).InStockQuantity += counted.Sum(p => p.ProductCount) - counted.First().ProductStocktakeSnapshotObject.InStockQuantity;
            }
            return Table<DOProductStocktake>().Save(stocktake, s => s.ProductStocktakeID, (s, id) => s.ProductStocktakeID = id);
        }

        public void DeleteProductStocktakeLocation(DOProductStocktake stocktake)
        {
            var batchIDs = Table<DOProductStocktakeBatch>().Where(b => b.ProductStocktakeID == stocktake.ProductStocktakeID).Select(b => b.ProductStocktakeBatchID).ToList();
            Table<DOProductStocktakeProduct>().RemoveAll(p => batchIDs.Contains(p.ProductStocktakeBatchID));
            Table<DOProductStocktakeBatch>().RemoveAll(b => b.ProductStocktakeID == stocktake.ProductStocktakeID);
            Table<DOProductStocktake>().RemoveAll(s => s.ProductStocktakeID == stocktake.ProductStocktakeID);
        }

        public void DeleteProductStocktakeBatch(DOProductStocktakeBatch batch)
        {
            Table<DOProductStocktakeProduct>().RemoveAll(p => p.ProductStocktakeBatchID == batch.ProductStocktakeBatchID);
            Table<DOProductStocktakeBatch>().RemoveAll(b => b.ProductStocktakeBatchID == batch.ProductStocktakeBatchID);
        }

        public DOProductStocktakeBatch CreateProductStocktakeBatch(int productStocktakeID)
        {
            return new DOProductStocktakeBatch { ProductStocktakeID = productStocktakeID };
        }

        public DOProductStocktakeBatch SaveProductStocktakeBatch(DOProductStocktakeBatch batch)
        {
            return Table<DOProductStocktakeBatch>().Save(batch, b => b.ProductStocktakeBatchID, (b, id) => b.ProductStocktakeBatchID = id);
        }

        public List<DOProductStocktakeBatch> GetProductStocktakeBatchesByStocktakeLocationID(int productStocktakeID)
        {
            return Table<DOProductStocktakeBatch>().Where(b => b.ProductStocktakeID == productStocktakeID).CopyAll();
        }

        public void CreateAndSaveProductStocktakeProducts(DOProductStocktakeBatchPrefs batchPrefs)
        {
            DOProductStocktakeBatch batch = Table<DOProductStocktakeBatch>().Single(b => b.ProductStocktakeBatchID == batchPrefs.ProductStocktakeBatchID);
            DOProductStocktake stocktake = Table<DOProductStocktake>().Single(s => s.ProductStocktakeID == batch.ProductStocktakeID);
            foreach (DOProduct product in Table<DOProduct>().Where(p => p.IsActive
                && UpTo(p.ProductCode, batchPrefs.ProdCodeTo)
                && UpTo(Table<DOProductGroup>().Where(g => g.ProductGroupID == p.ProductGroupID).Select(g => g.Code).FirstOrDefault(), batchPrefs.ProdGroupTo)
                && UpTo(Table<DOProductSubGroup>().Where(g => g.ProductSubGroupID == p.ProductSubGroupID).Select(g => g.Code).FirstOrDefault(), batchPrefs.ProdSubGroupTo)).ToList())
            {
                DOProductBalance balance = Table<DOProductBalance>().FirstOrDefault(b => b.ProductID == product.ProductID && b.ProductLocationID == stocktake.ProductLocationID);
                var counted = new DOProductStocktakeProduct
                {
                    ProductStocktakeBatchID = batch.ProductStocktakeBatchID,
                    ProductStocktakeSnapshotObject = new DOProductStocktakeSnapshot
                    {
                        ProductID = product.ProductID,
                        ProductObject = Records.Copy(product),
                        InStockQuantity = balance == null ? 0 : balance.InStockQuantity,
                        ProductLocationBinObject = new DOProductLocationBin { ProductLocationID = stocktake.ProductLocationID },
                        ProductStocktakeObject = Records.Copy(stocktake)
                    }
                };
                Table<DOProductStocktakeProduct>().Save(counted, p => p.ProductStocktakeProductID, (p, id) => p.ProductStocktakeProductID = id);
            }
        }

        /// <summary>The code comes no later than the last one of the range (every code when no last one is given).</summary>
        private static bool UpTo(string code, string last)
        {
            return string.IsNullOrEmpty(last) || string.Compare(code ?? string.Empty, last, StringComparison.OrdinalIgnoreCase) <= 0;
        }

        public List<DOProductStocktakeProduct> GetProductStocktakeProductsBatchID(int productStocktakeBatchID)
        {
            return Table<DOProductStocktakeProduct>().Where(p => p.ProductStocktakeBatchID == productStocktakeBatchID).CopyAll();
        }

        public void SaveProductStocktakeProducts(List<DOProductStocktakeProduct> products)
        {
            foreach (DOProductStocktakeProduct product in products)
                Table<DOProductStocktakeProduct>().Save(product, p => p.ProductStocktakeProductID, (p, id) => p.ProductStocktakeProductID = id);
        }

        #endregion

        public DOProductBarcode GetProductBarcodeByCode(string barcode)
        {
            DOProductBarcode found = Records.Copy(Table<DOProductBarcode>().FirstOrDefault(b => !b.IsDeleted && b.Barcode == barcode));
            if (found != null)
                found.ProductObject = Handed(Table<DOProduct>().FirstOrDefault(p => p.ProductID == found.ProductID));
            return found;
        }

        public DOProductStockSerial GetProductStockSerialBySerialNumber(string serialNumber)
        {
            return Records.Copy(Table<DOProductStockSerial>().FirstOrDefault(s => s.SerialNumber == serialNumber));
        }

        #region Kitsets

        public void AssembleKitset(DOProduct kitset, int productLocationID, double quantity, List<DOProductStockSerial> stockSerials, DateTime transactionDate)
        {
            MoveKitsetStock(kitset, productLocationID, (decimal)quantity);
            SetSerialStatus(stockSerials, ProductSerialStatus.SoldInvoiced);
            if (!string.IsNullOrWhiteSpace(kitset.SerialNumberKitsetRoot))
            {
                DOProductStock stock = Table<DOProductStock>().FirstOrDefault(s => s.ProductID == kitset.ProductID && s.ProductLocationID == productLocationID);
                if (stock == null)
                    stock = Table<DOProductStock>().Save(new DOProductStock { ProductID = kitset.ProductID, ProductLocationID = productLocationID }, s => s.ProductStockID, (s, id) => s.ProductStockID = id);
                Table<DOProductStockSerial>().Save(new DOProductStockSerial { ProductStockID = stock.ProductStockID, ProductIDRef = kitset.ProductID, SerialNumber = kitset.SerialNumberKitsetRoot },
                    s => s.ProductStockSerialID, (s, id) => s.ProductStockSerialID = id);
            }
        }

        public void DisassembleKitset(DOProduct kitset, int productLocationID, double quantity, List<DOProductStockSerial> stockSerials, DateTime transactionDate)
        {
            MoveKitsetStock(kitset, productLocationID, -(decimal)quantity);
            SetSerialStatus(stockSerials, ProductSerialStatus.InStock);
        }

        /// <summary>Adds the quantity of the kitset to its stock at the location and takes its components' share of it out of theirs (a negative quantity the other way).</summary>
        private void MoveKitsetStock(DOProduct kitset, int productLocationID, decimal quantity)
        {
            foreach (DOProductComponent component in Table<DOProductComponent>().Where(c => c.ParentID == kitset.ProductID))
                StockBalance(component.ComponentID, productLocationID).InStockQuantity -= component.Quantity * quantity;
            StockBalance(kitset.ProductID, productLocationID).InStockQuantity += quantity;
        }

        private void SetSerialStatus(List<DOProductStockSerial> stockSerials, ProductSerialStatus status)
        {
            var ids = (stockSerials ?? new List<DOProductStockSerial>()).Select(s => s.ProductStockSerialID).ToList();
            foreach (DOProductStockSerial serial in Table<DOProductStockSerial>().Where(s => ids.Contains(s.ProductStockSerialID)))
                serial.SerialStatus = status;
        }

        #endregion
    }
}
