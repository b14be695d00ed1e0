// Stand-in for the Infusion business-facade server (not available here): in-process, in-memory.
using System;
using System.Collections.Generic;
using System.Linq;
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
            return Table<DOProduct>().Where(p => productIDs.Contains(p.ProductID)).CopyAll();
        }

        public List<DOProductPricingLevel> GetProductPricingLevelsByProductID(int productID)
        {
            DOProduct product = Table<DOProduct>().FirstOrDefault(p => p.ProductID == productID);
            return product == null || product.PricingLevels == null ? new List<DOProductPricingLevel>() : product.PricingLevels.CopyAll();
        }

        /// <summary>The product's stock at each location that holds a balance of it: its stock record there, with the quantity in stock.</summary>
        public List<DOProductStock> GetProductStockByLocationID(int productID, bool includeEmpty)
        {
            return Table<DOProductBalance>().Where(b => b.ProductID == productID).Select(b =>
            {
                DOProductStock stock = Records.Copy(Table<DOProductStock>().FirstOrDefault(s => s.ProductID == productID && s.ProductLocationID == b.ProductLocationID))
                    ?? new DOProductStock { ProductID = productID, ProductLocationID = b.ProductLocationID };
                stock.AvailableQuantity = b.InStockQuantity;
                return stock;
            }).ToList();
        }
    }
}
