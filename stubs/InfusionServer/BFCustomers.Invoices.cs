// Stand-in for the Infusion business-facade server (not available here): in-process, in-memory.
using System;
using System.Collections.Generic;
using System.Linq;
using Infusion.CommonUtilities;
using Infusion.DataObjects.Customers;
using Infusion.BFProxy;
using Infusion.DataObjects;
using Infusion.DataObjects.Products;
using Infusion.DataObjects.Reporting;

namespace InfusionServer
{
    public partial class BFCustomers
    {
        public List<DOCustomerProduct> GetCustomerProducts(int customerID)
        {
            return Records.CopyAll(_server.Store.Table<DOCustomerProduct>().Where(p => p.CustomerID == customerID).OrderByDescending(p => p.TransactionDate));
        }

        /// <summary>Each invoice comes with its customer.</summary>
        public List<DOCustomerInvoice> GetCustomerInvoicesPaged(int customerID, bool option1, bool option2, string filterText, int pageIndex, int pageSize, out long totalRowCount, DateTime dateFrom, DateTime dateTo, InvoiceStatusType statusType)
        {
            var matches = _server.Store.Table<DOCustomerInvoice>()
                .Where(i => (customerID == 0 || i.CustomerID == customerID) && i.TransactionDate.Date >= dateFrom.Date && i.TransactionDate.Date <= dateTo.Date)
                .Where(i => statusType == InvoiceStatusType.All || i.IsActive)
                .Where(i => string.IsNullOrEmpty(filterText) || Holds(i.InvoiceNumber, filterText))
                .OrderBy(i => i.TransactionDate).ToList();
            totalRowCount = matches.Count;
            List<DOCustomerInvoice> page = Records.CopyAll(matches.Skip(pageIndex * pageSize).Take(pageSize));
            foreach (DOCustomerInvoice invoice in page)
                invoice.CustomerObject = GetCustomerByCustomerIDFull(invoice.CustomerID);
            return page;
        }

        private List<DOCustomerInvoice> Invoices
        {
            get { return _server.Store.Table<DOCustomerInvoice>(); }
        }

        private int NextNumber(AuditNumType numberType)
        {
            return ((IBFAdmin)_server.GetService(typeof(IBFAdmin))).GetNextAuditNum(numberType);
        }

        private static DOProductTransaction NewSale()
        {
            return new DOProductTransaction
            {
                TransactionType = ProductTransactionType.SaleOrInvoice,
                TransactionDate = DateTime.Today,
                TransactionLines = new List<DOProductTransactionLine>(),
                Documents = new List<DOResource>()
            };
        }

        public DOCustomerInvoice CreateCustomerInvoice()
        {
            return new DOCustomerInvoice
            {
                InvoiceNumber = NextNumber(AuditNumType.SalesDocNum).ToString(),
                InvoiceDate = DateTime.Today,
                TransactionDate = DateTime.Today,
                DeliveryDate = DateTime.Today,
                DueDate = DateTime.Today,
                IsPending = true,
                ProductTransactionObject = NewSale()
            };
        }

        /// <summary>A copy of the invoice with its customer and its transaction.</summary>
        private DOCustomerInvoice Full(DOCustomerInvoice stored)
        {
            var invoice = Records.Copy(stored);
            if (invoice != null)
            {
                invoice.CustomerObject = GetCustomerByCustomerIDFull(invoice.CustomerID);
                invoice.ProductTransactionObject = Transaction(invoice.ProductTransactionID);
            }
            return invoice;
        }

        private DOProductTransaction Transaction(int productTransactionID)
        {
            return Records.Copy(_server.Store.Table<DOProductTransaction>().FirstOrDefault(t => t.ProductTransactionID == productTransactionID));
        }

        public DOCustomerInvoice GetCustomerInvoiceByInvoiceID(int invoiceID)
        {
            return Full(Invoices.FirstOrDefault(i => i.InvoiceID == invoiceID));
        }

        public DOCustomerInvoice GetCustomerInvoiceByInvoiceNumber(string invoiceNumber)
        {
            return Full(Invoices.FirstOrDefault(i => i.InvoiceNumber == invoiceNumber));
        }

        public List<DOCustomerInvoice> GetCustomerInvoicesPendingByCustomerID(int customerID)
        {
            return Invoices.Where(i => i.CustomerID == customerID && i.IsPending).Select(Full).ToList();
        }

        public bool IsInvoiceNumberUnique(string invoiceNumber, int invoiceID)
        {
            return !Invoices.Any(i => i.InvoiceID != invoiceID && i.InvoiceNumber == invoiceNumber);
        }

        public bool IsInvoiceOrderNumberUnique(string orderNumber, int invoiceID, int customerID)
        {
            return !Invoices.Any(i => i.InvoiceID != invoiceID && i.CustomerID == customerID
                && _server.Store.Table<DOProductTransaction>().Any(t => t.ProductTransactionID == i.ProductTransactionID && t.OrderNumber == orderNumber));
        }

        public void SaveCustomerInvoice(DOCustomerInvoice invoice)
        {
            Invoices.Save(invoice, i => i.InvoiceID, (i, id) => i.InvoiceID = id);
        }

        /// <summary>Keeps the transaction, its lines and the addresses; the document then refers to them.</summary>
        private void SaveSale(DOSalePurchDocBase document, DOProductTransaction transaction, DOContactDetail chargeTo, DOContactDetail delivery, Action<int, int, int> setIDs)
        {
            var contacts = _server.Store.Table<DOContactDetail>();
            int chargeToID = chargeTo == null ? 0 : contacts.Save(chargeTo, c => c.ContactDetailID, (c, id) => c.ContactDetailID = id).ContactDetailID;
            int deliveryID = delivery == null ? 0 : contacts.Save(delivery, c => c.ContactDetailID, (c, id) => c.ContactDetailID = id).ContactDetailID;
            var sales = _server.Store.Table<DOProductTransaction>();
            int tranID = sales.Save(transaction, t => t.ProductTransactionID, (t, id) => t.ProductTransactionID = id).ProductTransactionID;
            sales.Single(t => t.ProductTransactionID == tranID).TransactionLines = null;
            var allLines = _server.Store.Table<DOProductTransactionLine>();
            allLines.RemoveAll(l => l.ProductTransactionID == tranID);
            foreach (DOProductTransactionLine line in transaction.TransactionLines ?? new List<DOProductTransactionLine>())
            {
                DOProductTransactionLine copy = Records.Copy(line);
                copy.ProductTransactionID = tranID;
                allLines.Save(copy, l => l.ProductTransactionLineID, (l, id) => l.ProductTransactionLineID = id);
            }
            setIDs(tranID, chargeToID, deliveryID);
        }

        public void SaveCustomerInvoiceAtomic(DOCustomerInvoice invoice, DOProductTransaction transaction, DOContactDetail chargeTo, DOContactDetail delivery)
        {
            SaveSale(invoice, transaction, chargeTo, delivery, (tranID, chargeToID, deliveryID) =>
            {
                invoice.ProductTransactionID = tranID;
                invoice.ChargeToContactDetailID = chargeToID;
                invoice.DeliveryContactDetailID = deliveryID;
            });
            invoice.IsPending = true;
            SaveCustomerInvoice(invoice);
        }

        public DOCustomerInvoice PostCustomerInvoiceAtomic(DOCustomerInvoice invoice, DOProductTransaction transaction, DOContactDetail chargeTo, DOContactDetail delivery)
        {
            SaveCustomerInvoiceAtomic(invoice, transaction, chargeTo, delivery);
            PostInvoice(Invoices.Single(i => i.InvoiceID == invoice.InvoiceID));
            return GetCustomerInvoiceByInvoiceID(invoice.InvoiceID);
        }

        public void PostCustomerInvoicesAtomic(List<int> invoiceIDs)
        {
            foreach (DOCustomerInvoice invoice in Invoices.Where(i => invoiceIDs.Contains(i.InvoiceID) && i.IsPending).ToList())
                PostInvoice(invoice);
        }

        /// <summary>The invoice is no longer pending: its total is owed on the customer's account from the day it is posted, and its sale is posted.</summary>
        private void PostInvoice(DOCustomerInvoice invoice)
        {
            invoice.IsPending = false;
            invoice.IsActive = true;
            invoice.AuditNumber = NextAuditNum();
            invoice.TransactionDate = DateTime.Today;
            DOProductTransaction sale = _server.Store.Table<DOProductTransaction>().FirstOrDefault(t => t.ProductTransactionID == invoice.ProductTransactionID);
            if (sale != null)
            {
                sale.PostedDate = DateTime.Today;
                PostSale(invoice, sale);
            }
            PostOpen(invoice.CustomerID, invoice.AuditNumber, DateTime.Today, invoice.DueDate, invoice.Total, invoice.InvoiceNumber, "Invoice");
        }

        public void DeleteCustomerPendingInvoice(int invoiceID)
        {
            DOCustomerInvoice invoice = Invoices.FirstOrDefault(i => i.InvoiceID == invoiceID && i.IsPending);
            if (invoice == null)
                return;
            Invoices.Remove(invoice);
            _server.Store.Table<DOProductTransaction>().RemoveAll(t => t.ProductTransactionID == invoice.ProductTransactionID);
            _server.Store.Table<DOProductTransactionLine>().RemoveAll(l => l.ProductTransactionID == invoice.ProductTransactionID);
        }

        public void SwapCustomerPendingInvoice(int invoiceID, int customerID)
        {
            foreach (DOCustomerInvoice invoice in Invoices.Where(i => i.InvoiceID == invoiceID && i.IsPending))
                invoice.CustomerID = customerID;
        }

        /// <summary>A copy of the transaction's lines under a new saved transaction; the costs are brought up to date if asked.</summary>
        private int CopySale(int productTransactionID, bool updateCosts)
        {
            DOProductTransaction sale = Transaction(productTransactionID) ?? NewSale();
            sale.ProductTransactionID = 0;
            sale.PostedDate = default(DateTime);
            sale.TransactionDate = DateTime.Today;
            sale.TransactionLines = null;
            _server.Store.Table<DOProductTransaction>().Save(sale, t => t.ProductTransactionID, (t, id) => t.ProductTransactionID = id);
            var lines = _server.Store.Table<DOProductTransactionLine>();
            foreach (DOProductTransactionLine line in lines.Where(l => l.ProductTransactionID == productTransactionID).ToList())
            {
                DOProductTransactionLine copy = Records.Copy(line);
                copy.ProductTransactionLineID = 0;
                copy.ProductTransactionID = sale.ProductTransactionID;
                DOProduct product = _server.Store.Table<DOProduct>().FirstOrDefault(p => p.ProductID == line.ProductIDReference);
                if (updateCosts && product != null)
                    copy.Cost = (double)product.LatestLandedCost;
                lines.Save(copy, l => l.ProductTransactionLineID, (l, id) => l.ProductTransactionLineID = id);
            }
            return sale.ProductTransactionID;
        }

        public DOCustomerInvoice DuplicateCustomerInvoice(int invoiceID, int customerID, bool updateCosts)
        {
            DOCustomerInvoice source = Invoices.Single(i => i.InvoiceID == invoiceID);
            DOCustomerInvoice invoice = CreateCustomerInvoice();
            invoice.ProductTransactionObject = null;
            invoice.CustomerID = customerID;
            invoice.Name = source.Name;
            invoice.Title = source.Title;
            invoice.Reference = source.Reference;
            invoice.Total = source.Total;
            invoice.Freight = source.Freight;
            invoice.Rounding = source.Rounding;
            invoice.ProductTransactionID = CopySale(source.ProductTransactionID, updateCosts);
            SaveCustomerInvoice(invoice);
            return GetCustomerInvoiceByInvoiceID(invoice.InvoiceID);
        }
    }
}
