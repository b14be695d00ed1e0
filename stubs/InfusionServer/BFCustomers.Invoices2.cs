// Stand-in for the Infusion business-facade server (not available here): in-process, in-memory.
using System;
using System.Collections.Generic;
using System.Linq;
using Infusion.BFProxy;
using Infusion.CommonUtilities;
using Infusion.DataObjects;
using Infusion.DataObjects.Customers;
using Infusion.DataObjects.Products;
using Infusion.DataObjects.Reporting;

namespace InfusionServer
{
    public partial class BFCustomers
    {
        public bool IsCustomerCodeUnique(string customerCode, int customerID)
        {
            return !_server.Store.Table<DOCustomer>().Any(c => c.CustomerID != customerID && string.Equals(c.CustomerCode, customerCode, StringComparison.OrdinalIgnoreCase));
        }

        public bool IsCustomerIDNaturalUnique(string customerIDNatural, int customerID)
        {
            return !_server.Store.Table<DOCustomer>().Any(c => c.CustomerID != customerID && c.CustomerIDNatural == customerIDNatural);
        }

        public void PurgeCustomer(DOCustomer customer)
        {
            _server.Store.Table<DOCustomer>().RemoveAll(c => c.CustomerID == customer.CustomerID);
        }

        public void SaveCustomerBudget(DOCustomerBudget budget)
        {
            var budgets = _server.Store.Table<DOCustomerBudget>();
            budgets.RemoveAll(b => b.CustomerID == budget.CustomerID && b.FinancialYear.Date == budget.FinancialYear.Date);
            budgets.Add(Records.Copy(budget));
        }

        private List<DOCustomerInvoice> Invoices
        {
            get { return _server.Store.Table<DOCustomerInvoice>(); }
        }

        private List<DOCustomerQuote> Quotes
        {
            get { return _server.Store.Table<DOCustomerQuote>(); }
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
            _server.Store.Table<DOCustomerOpen>().Add(new DOCustomerOpen
            {
                CustomerID = invoice.CustomerID,
                AuditNumber = invoice.AuditNumber,
                TransactionType = CustomTransaction.Invoice,
                TransactionDate = DateTime.Today,
                DueDate = invoice.DueDate,
                Credit = invoice.Total
            });
            Post(invoice.CustomerID, invoice.AuditNumber, DateTime.Today, invoice.Total, invoice.InvoiceNumber, "Invoice");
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

        public DOCustomerOpen GetCustomerPaymentOutstandingByAuditNumber(int customerID, int auditNumber)
        {
            return Records.Copy(_server.Store.Table<DOCustomerOpen>().FirstOrDefault(o => o.CustomerID == customerID && o.AuditNumber == auditNumber));
        }

        public void SaveCustomerPayments(List<DOCustomerOpen> payments)
        {
            foreach (DOCustomerOpen payment in payments)
            {
                DOCustomerOpen stored = Open(payment.AuditNumber);
                stored.PostedAmount = payment.PostedAmount;
                stored.Discount = payment.Discount;
                stored.Reference = payment.Reference;
            }
        }

        public void ReceiveCustomerPayments(List<DOCustomerOpen> payments, decimal unallocatedAmount, DOCustomer customer, int paymentMethodID, DateTime paymentDate, int bankAccountID, int auditNumber, string payer, string reference)
        {
            decimal received = unallocatedAmount, discount = 0;
            foreach (DOCustomerOpen payment in payments.Where(p => p.PostedAmount != 0 || p.Discount != 0))
            {
                DOCustomerOpen stored = Open(payment.AuditNumber);
                stored.PaidAmount += payment.PostedAmount;
                stored.PostedAmount = 0;
                stored.Discount = 0;
                received += payment.PostedAmount;
                discount += payment.Discount;
            }
            int auditNum = auditNumber == 0 ? NextAuditNum() : auditNumber;
            Post(customer.CustomerID, auditNum, paymentDate, -received, reference, "Payment");
            // What is settled (the amounts posted, each with its discount) leaves customer control: the discounts go to customer
            // discounts and the rest (the payment screen's nett) into the bank account.
            Journal(bankAccountID, paymentDate, received - discount, auditNum);
            Journal(CompanySettings.Financials_CtlLnkCustomerDiscounts, paymentDate, discount, auditNum);
            Journal(CompanySettings.Financials_CtlLnkCustomerControl, paymentDate, -received, auditNum);
        }

        public string EmailCustomerReceipt(DOReport receipt, DOCustomerOpen payment)
        {
            return QueueEmail(payment == null ? null : GetCustomerByCustomerIDFull(payment.CustomerID), EmailLinkTypes.RECEIPT, payment == null ? 0 : payment.AuditNumber, false);
        }

        /// <summary>The lookup of the quote status of the description that the program keeps (Pending, Invoiced).</summary>
        private int QuoteStatusID(string description)
        {
            DOLookupExternal status = _server.Store.Table<DOLookupExternal>()
                .FirstOrDefault(l => l.Collection == LookupExternal.QuoteStatus && l.IsSystem && l.Description == description);
            return status == null ? 0 : status.LookupID;
        }

        /// <summary>The days a new quote stands before it expires.</summary>
        private const int QuoteValidDays = 30;

        public DOCustomerQuote CreateCustomerQuote()
        {
            return new DOCustomerQuote
            {
                QuoteNumber = NextNumber(AuditNumType.QuoteNum).ToString(),
                QuoteDate = DateTime.Today,
                DeliveryDate = DateTime.Today,
                ExpiryDate = DateTime.Today.AddDays(QuoteValidDays),
                QuoteStatusID = QuoteStatusID("Pending"),
                ProductTransactionObject = NewSale()
            };
        }

        private DOCustomerQuote Full(DOCustomerQuote stored)
        {
            var quote = Records.Copy(stored);
            if (quote != null)
            {
                quote.CustomerObject = GetCustomerByCustomerIDFull(quote.CustomerID);
                quote.ProductTransactionObject = Transaction(quote.ProductTransactionID);
            }
            return quote;
        }

        public DOCustomerQuote GetCustomerQuoteByQuoteID(int quoteID)
        {
            return Full(Quotes.FirstOrDefault(q => q.QuoteID == quoteID));
        }

        public DOCustomerQuote GetCustomerQuoteByQuoteNumber(string quoteNumber)
        {
            return Full(Quotes.FirstOrDefault(q => q.QuoteNumber == quoteNumber));
        }

        public List<DOCustomerQuote> GetPendingQuotesByCustomerID(int customerID)
        {
            int pending = QuoteStatusID("Pending");
            return Quotes.Where(q => q.CustomerID == customerID && q.QuoteStatusID == pending).Select(Full).ToList();
        }

        public bool IsQuoteNumberUnique(string quoteNumber, int quoteID)
        {
            return !Quotes.Any(q => q.QuoteID != quoteID && q.QuoteNumber == quoteNumber);
        }

        public void SaveCustomerQuoteAtomic(DOCustomerQuote quote, DOProductTransaction transaction, DOContactDetail chargeTo, DOContactDetail delivery)
        {
            SaveSale(quote, transaction, chargeTo, delivery, (tranID, chargeToID, deliveryID) =>
            {
                quote.ProductTransactionID = tranID;
                quote.ChargeToContactDetailID = chargeToID;
                quote.DeliveryContactDetailID = deliveryID;
            });
            Quotes.Save(quote, q => q.QuoteID, (q, id) => q.QuoteID = id);
        }

        public void DeleteCustomerQuote(DOCustomerQuote quote)
        {
            Quotes.RemoveAll(q => q.QuoteID == quote.QuoteID);
            _server.Store.Table<DOProductTransaction>().RemoveAll(t => t.ProductTransactionID == quote.ProductTransactionID);
            _server.Store.Table<DOProductTransactionLine>().RemoveAll(l => l.ProductTransactionID == quote.ProductTransactionID);
        }

        public void CreateInvoiceFromQuote(DOCustomerQuote quote)
        {
            DOCustomerQuote stored = Quotes.Single(q => q.QuoteID == quote.QuoteID);
            DOCustomerInvoice invoice = CreateCustomerInvoice();
            invoice.ProductTransactionObject = null;
            invoice.CustomerID = stored.CustomerID;
            invoice.Name = quote.Name;
            invoice.Total = stored.Total;
            invoice.Freight = stored.Freight;
            invoice.Rounding = stored.Rounding;
            invoice.ChargeToContactDetailID = stored.ChargeToContactDetailID;
            invoice.DeliveryContactDetailID = stored.DeliveryContactDetailID;
            invoice.ProductTransactionID = CopySale(stored.ProductTransactionID, false);
            SaveCustomerInvoice(invoice);
            stored.InvoiceNumber = invoice.InvoiceNumber;
            stored.QuoteStatusID = QuoteStatusID("Invoiced");
        }

        public DOCustomerQuote DuplicateCustomerQuote(int quoteID, int customerID, bool updateCosts)
        {
            DOCustomerQuote source = Quotes.Single(q => q.QuoteID == quoteID);
            DOCustomerQuote quote = CreateCustomerQuote();
            quote.ProductTransactionObject = null;
            quote.CustomerID = customerID;
            quote.Name = source.Name;
            quote.ExpiryDate = source.ExpiryDate;
            quote.Total = source.Total;
            quote.Freight = source.Freight;
            quote.Rounding = source.Rounding;
            quote.ProductTransactionID = CopySale(source.ProductTransactionID, updateCosts);
            Quotes.Save(quote, q => q.QuoteID, (q, id) => q.QuoteID = id);
            return GetCustomerQuoteByQuoteID(quote.QuoteID);
        }
    }
}
