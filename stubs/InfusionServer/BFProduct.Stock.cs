// Stand-in for the Infusion business-facade server (not available here): in-process, in-memory.
using System;
using System.Collections.Generic;
using System.Linq;
using Infusion.CommonUtilities;
using Infusion.DataObjects.Customers;
using Infusion.DataObjects.Products;

namespace InfusionServer
{
    public partial class BFProduct
    {

        public List<DOProductTransaction> GetProductSavedTransactions(bool isActive, bool isDeleted, int productLocationID, bool includeLines)
        {
            var transactions = Records.CopyAll(_server.Store.Table<DOProductTransaction>().Where(t => (t.IsDeleted ? isDeleted : isActive)
                && t.PostedDate <= GlobalConstants.MinimumDate && !OfCustomerDocument(t.ProductTransactionID)
                && (productLocationID == 0 || t.LocationFromID == productLocationID || t.LocationToID == productLocationID)));
            if (includeLines)
                transactions.ForEach(t => t.TransactionLines = GetProductTransactionLinesByTransactionID(t.ProductTransactionID));
            return transactions;
        }

        /// <summary>The sale of a customer's invoice or quote is saved with it, not as a stock screen's transaction (a transfer is a sale too).</summary>
        private bool OfCustomerDocument(int productTransactionID)
        {
            return _server.Store.Table<DOCustomerInvoice>().Any(i => i.ProductTransactionID == productTransactionID)
                || _server.Store.Table<DOCustomerQuote>().Any(q => q.ProductTransactionID == productTransactionID);
        }

        public DOProductTransaction GetProductTransactionByID(int productTransactionID)
        {
            return Records.Copy(_server.Store.Table<DOProductTransaction>().FirstOrDefault(t => t.ProductTransactionID == productTransactionID));
        }

        public void SaveProductTransaction(DOProductTransaction transaction)
        {
            Records.Save(_server.Store.Table<DOProductTransaction>(), transaction, t => t.ProductTransactionID, (t, id) => t.ProductTransactionID = id);
        }

        public List<DOProductAudit> GetProductAuditsByProductIDTransactionDateLocation(int productID, DateTime dateFrom, DateTime dateTo, int productLocationID, bool option)
        {
            return Records.CopyAll(_server.Store.Table<DOProductAudit>().Where(a => a.ProductID == productID
                && a.TransactionDate >= dateFrom && a.TransactionDate <= dateTo
                && (productLocationID == 0 || a.ProductLocationID == productLocationID)));
        }
    }
}
