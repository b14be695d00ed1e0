// Stand-in for the Infusion business-facade server (not available here): in-process, in-memory.
using System;
using System.Collections.Generic;
using System.Linq;
using Infusion.CommonUtilities;
using Infusion.DataObjects.Customers;
using Infusion.DataObjects.Products;
using Infusion.BFProxy;
using Infusion.DataObjects;
using Infusion.DataObjects.Reporting;

namespace InfusionServer
{
    public partial class BFCustomers
    {
        public List<DOCustomerQuote> GetCustomerQuotesPagedByQuoteStatusID(bool searchQuoteNumber, bool searchName, string filterText, int pageIndex, int pageSize, out long totalRowCount, int quoteStatusID, DateTime dateFrom, DateTime dateTo)
        {
            return GetCustomerQuotesPagedByQuoteStatusID(0, searchQuoteNumber, searchName, filterText, pageIndex, pageSize, out totalRowCount, quoteStatusID, dateFrom, dateTo);
        }

        public List<DOCustomerQuote> GetCustomerQuotesPagedByQuoteStatusID(int customerID, bool searchQuoteNumber, bool searchName, string filterText, int pageIndex, int pageSize, out long totalRowCount, int quoteStatusID, DateTime dateFrom, DateTime dateTo)
        {
            var matches = _server.Store.Table<DOCustomerQuote>().Where(q => (customerID == 0 || q.CustomerID == customerID) && (quoteStatusID == 0 || q.QuoteStatusID == quoteStatusID)
                && q.QuoteDate.Date >= dateFrom.Date && q.QuoteDate.Date <= dateTo.Date
                && (string.IsNullOrEmpty(filterText) || (searchQuoteNumber && Holds(q.QuoteNumber, filterText)) || (searchName && Holds(q.Name, filterText))))
                .OrderBy(q => q.QuoteDate).ThenBy(q => q.QuoteID).ToList();
            totalRowCount = matches.Count;
            return Records.CopyAll(matches.Skip(pageIndex * pageSize).Take(pageSize));
        }

        private List<DOCustomerBackorder> Backorders
        {
            get { return _server.Store.Table<DOCustomerBackorder>(); }
        }

        private List<DOProductTransactionLine> Lines
        {
            get { return _server.Store.Table<DOProductTransactionLine>(); }
        }

        public List<DOCustomerBackorderResult> GetCustomerBackorderResults(int customerID, DateTime dateFrom, DateTime dateTo)
        {
            return Backorders.Where(b => (customerID == 0 || b.CustomerID == customerID) && b.BackorderDate.Date >= dateFrom.Date && b.BackorderDate.Date <= dateTo.Date)
                .OrderBy(b => b.BackorderDate).ThenBy(b => b.BackorderID)
                .Select(b => new DOCustomerBackorderResult { BackorderID = b.BackorderID, ProductTransactionLineID = b.ProductTransactionLineID, IsHeld = b.IsHeld }).ToList();
        }

        public DOCustomerBackorder GetCustomerBackorderByBackorderID(int backorderID)
        {
            return Records.Copy(Backorders.FirstOrDefault(b => b.BackorderID == backorderID));
        }

        public void SaveCustomerBackorderLine(DOCustomerBackorder backorder, DOProductTransactionLine line)
        {
            Backorders.Save(backorder, b => b.BackorderID, (b, id) => b.BackorderID = id);
            Lines.Save(line, l => l.ProductTransactionLineID, (l, id) => l.ProductTransactionLineID = id);
        }

        public void DeleteCustomerBackorderLines(List<int> productTransactionLineIDs)
        {
            Backorders.RemoveAll(b => productTransactionLineIDs.Contains(b.ProductTransactionLineID));
        }

        public void HoldUnholdBackorderLines(List<int> productTransactionLineIDs, bool hold)
        {
            foreach (DOCustomerBackorder backorder in Backorders.Where(b => productTransactionLineIDs.Contains(b.ProductTransactionLineID)))
                backorder.IsHeld = hold;
        }

        public List<DOCustomerBackorder> GenerateFillableBackorders()
        {
            // What the older backorders take of each stock balance is not there for the newer ones.
            var taken = new Dictionary<DOProductBalance, decimal>();
            var fillable = new List<DOCustomerBackorder>();
            foreach (DOCustomerBackorder backorder in Backorders.Where(b => !b.IsHeld).OrderBy(b => b.BackorderDate).ThenBy(b => b.BackorderID))
            {
                DOProductTransactionLine line = Line(backorder);
                DOProductBalance balance = Balance(line, LocationOf(line));
                if (balance == null)
                    continue;
                decimal before;
                taken.TryGetValue(balance, out before);
                if (balance.InStockQuantity - before >= line.BackOrderQuantity)
                {
                    taken[balance] = before + line.BackOrderQuantity;
                    fillable.Add(backorder);
                }
            }
            return Records.CopyAll(fillable);
        }

        public void GenerateInvoicesFromFilledBackorders(List<DOCustomerBackorder> backorders, DateTime invoiceDate)
        {
            var ids = backorders.Select(b => b.BackorderID).ToList();
            // One pending invoice, and its sale from the stock location, per customer and location: each line at the rate it was
            // sold at; the stock leaves when the invoice is posted.
            foreach (var filled in Backorders.Where(b => ids.Contains(b.BackorderID)).ToList()
                .GroupBy(b => new { b.CustomerID, LocationID = LocationOf(Line(b)) }))
            {
                DOProductTransaction sale = NewSale();
                sale.TransactionDate = invoiceDate;
                sale.LocationFromID = filled.Key.LocationID;
                foreach (DOCustomerBackorder backorder in filled)
                {
                    DOProductTransactionLine line = Line(backorder);
                    var filledLine = new DOProductTransactionLine
                    {
                        ProductIDReference = line.ProductIDReference,
                        ProductCode = line.ProductCode,
                        ProductDescription = line.ProductDescription,
                        TransactionLineType = ProductTransactionLineType.Product,
                        Quantity = (double)line.BackOrderQuantity,
                        Rate = line.Rate,
                        DiscountPercentage = line.DiscountPercentage,
                        Cost = line.Cost,
                        TaxGroupID = line.TaxGroupID,
                        TaxRateObject = line.TaxRateObject,
                        Sequence = sale.TransactionLines.Count + 1
                    };
                    filledLine.Recalculate();
                    sale.TransactionLines.Add(filledLine);
                    Backorders.Remove(backorder);
                }
                sale.TransactionTotal = sale.TransactionLines.Sum(l => l.TransactionLineTotal);
                sale.TaxAmount = (double)Tax(sale.TransactionLines, invoiceDate);
                DOCustomerInvoice invoice = CreateCustomerInvoice();
                invoice.ProductTransactionObject = null;
                invoice.CustomerID = filled.Key.CustomerID;
                DOCustomer customer = _server.Store.Table<DOCustomer>().FirstOrDefault(c => c.CustomerID == filled.Key.CustomerID);
                invoice.Name = customer == null ? null : customer.CustomerDisplayName;
                invoice.InvoiceDate = invoice.TransactionDate = invoice.DueDate = invoice.DeliveryDate = invoiceDate;
                invoice.Total = (decimal)sale.TransactionTotal + (decimal)sale.TaxAmount;
                SaveCustomerInvoiceAtomic(invoice, sale, null, null);
            }
        }

        private DOProductTransactionLine Line(DOCustomerBackorder backorder)
        {
            return Lines.Single(l => l.ProductTransactionLineID == backorder.ProductTransactionLineID);
        }

        /// <summary>The stock location of the line's transaction.</summary>
        private int LocationOf(DOProductTransactionLine line)
        {
            return _server.Store.Table<DOProductTransaction>().Single(t => t.ProductTransactionID == line.ProductTransactionID).LocationFromID;
        }

        private DOProductBalance Balance(DOProductTransactionLine line, int locationID)
        {
            return _server.Store.Table<DOProductBalance>().FirstOrDefault(b => b.ProductID == line.ProductIDReference && b.ProductLocationID == locationID);
        }

        private List<DOCustomerQuote> Quotes
        {
            get { return _server.Store.Table<DOCustomerQuote>(); }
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

        public DOCustomerQuote GetCustomerQuoteByQuoteID(int quoteID)
        {
            return Full(Quotes.FirstOrDefault(q => q.QuoteID == quoteID));
        }

        public DOCustomerQuote GetCustomerQuoteByQuoteNumber(string quoteNumber)
        {
            return Full(Quotes.FirstOrDefault(q => q.QuoteNumber == quoteNumber));
        }

        /// <summary>The quotes of the Pending status (not yet invoiced).</summary>
        private IEnumerable<DOCustomerQuote> PendingQuotes
        {
            get
            {
                int pending = QuoteStatusID("Pending");
                return Quotes.Where(q => q.QuoteStatusID == pending);
            }
        }

        public List<DOCustomerQuote> GetPendingQuotesByCustomerID(int customerID)
        {
            return PendingQuotes.Where(q => q.CustomerID == customerID).Select(Full).ToList();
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
    }
}
