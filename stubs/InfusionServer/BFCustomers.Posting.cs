// Stand-in for the Infusion business-facade server (not available here): in-process, in-memory.
using System;
using System.Collections.Generic;
using System.Linq;
using Infusion.BFProxy;
using Infusion.CommonUtilities;
using Infusion.DataObjects.Abstract;
using Infusion.DataObjects.Customers;
using Infusion.DataObjects.Financials;
using Infusion.DataObjects.Products;
using Infusion.DataObjects.Transient;

namespace InfusionServer
{
    /// <summary>What a posting to a customer's account changes beside the account: stock, the ledger, backorders, what was bought, the balances.</summary>
    public partial class BFCustomers
    {
        private DOApplicationSettingContext CompanySettings
        {
            get { return _server.Store.Table<DOApplicationSettingContext>().First(); }
        }

        /// <summary>
        /// Takes each product line of the posted invoice out of stock at the sale's location, records a backorder for a line's
        /// backorder quantity and what the customer bought; journals the total to customer control, the lines to sales and their
        /// tax (with the freight's) to tax income, the freight to freight outward and what is left of the total to rounding.
        /// </summary>
        private void PostSale(DOCustomerInvoice invoice, DOProductTransaction sale)
        {
            DateTime date = invoice.TransactionDate;
            var lines = Lines.Where(l => l.ProductTransactionID == sale.ProductTransactionID && !l.IsDeleted).ToList();
            foreach (DOProductTransactionLine line in lines.Where(l => l.ProductIDReference != 0))
            {
                StockAt(line.ProductIDReference, sale.LocationFromID).InStockQuantity -= (decimal)line.Quantity;
                if (line.BackOrderQuantity > 0)
                    Backorders.Save(new DOCustomerBackorder { CustomerID = invoice.CustomerID, ProductTransactionLineID = line.ProductTransactionLineID, BackorderDate = date },
                        b => b.BackorderID, (b, id) => b.BackorderID = id);
                DOProduct product = _server.Store.Table<DOProduct>().FirstOrDefault(p => p.ProductID == line.ProductIDReference);
                _server.Store.Table<DOCustomerProduct>().Add(new DOCustomerProduct
                {
                    CustomerID = invoice.CustomerID,
                    TransactionDate = date,
                    ProductObject = Records.Copy(product ?? line.ProductObject) ?? new DOProduct { ProductID = line.ProductIDReference, ProductCode = line.ProductCode }
                });
            }

            DOApplicationSettingContext settings = CompanySettings;
            decimal net = lines.Sum(l => (decimal)l.TransactionLineTotal);
            decimal tax = Tax(lines, date) + Math.Round(invoice.Freight * (decimal)TaxRate(null, settings.Financials_DefaultTaxGroup, date) / 100, 2);
            Journal(settings.Financials_CtlLnkCustomerControl, date, invoice.Total, invoice.AuditNumber);
            Journal(settings.Financials_CtlLnkDefaultSales, date, -net, invoice.AuditNumber);
            Journal(LinkOrSales(settings.Financials_CtlLnkFreightOutward), date, -invoice.Freight, invoice.AuditNumber);
            Journal(settings.Financials_CtlLnkTaxIncome, date, -tax, invoice.AuditNumber);
            Journal(LinkOrSales(settings.Financials_CtlLnkRounding), date, -(invoice.Total - net - invoice.Freight - tax), invoice.AuditNumber);
        }

        /// <summary>The tax of the lines, each at its own rate (else its tax group's).</summary>
        private decimal Tax(IEnumerable<DOProductTransactionLine> lines, DateTime date)
        {
            return Math.Round(lines.Sum(l => (decimal)l.TransactionLineTotal * (decimal)TaxRate(l.TaxRateObject, l.TaxGroupID, date) / 100), 2);
        }

        private double TaxRate(DOFinTaxRate rate, int taxGroupID, DateTime date)
        {
            if (rate == null)
                rate = ((IBFFinancial)_server.GetService(typeof(IBFFinancial))).GetTaxRateByTaxGroupID(taxGroupID, date);
            return rate == null ? 0 : rate.Rate;
        }

        private int LinkOrSales(int accountID)
        {
            return accountID != 0 ? accountID : CompanySettings.Financials_CtlLnkDefaultSales;
        }

        /// <summary>The product's stock at the location (a product sold where it had none is kept there from then on).</summary>
        private DOProductBalance StockAt(int productID, int locationID)
        {
            var balances = _server.Store.Table<DOProductBalance>();
            DOProductBalance balance = balances.FirstOrDefault(b => b.ProductID == productID && b.ProductLocationID == locationID);
            if (balance == null)
                balances.Add(balance = new DOProductBalance { ProductID = productID, ProductLocationID = locationID });
            return balance;
        }

        /// <summary>Journals the amount (a debit when positive, else a credit) to the account with the ledger's own journal writer, under the posting's audit number.</summary>
        private void Journal(int accountID, DateTime date, decimal amount, int auditNum)
        {
            if (amount == 0)
                return;
            ((BFFinancial)_server.GetService(typeof(IBFFinancial))).AddJournal(accountID, date, (double)amount, auditNum);
        }

        /// <summary>
        /// Adds the amount posted to the customer's balance of the month in its financial year (all branches), and ages again
        /// each of the customer's monthly balances: the month's, the three before (the last and all before it) and what is dated
        /// after the month (forward, which a later posting changes too).
        /// </summary>
        private void KeepBalances(int customerID, DateTime date, decimal amount)
        {
            DateTime yearStart = new DateTime(date.Year, CompanySettings.System_FinancialYear.Month, 1);
            if (yearStart > date.Date)
                yearStart = yearStart.AddYears(-1);
            var years = _server.Store.Table<DOBalance>();
            DOBalance year = years.FirstOrDefault(b => b.CustomerID == customerID && b.BranchID == 0 && b.FinancialYear.Date == yearStart);
            if (year == null)
                years.Add(year = new DOBalance { CustomerID = customerID, FinancialYear = yearStart });
            var period = typeof(DOBalance).GetProperty("Period" + ((date.Year - yearStart.Year) * 12 + date.Month - yearStart.Month + 1));
            period.SetValue(year, (decimal)period.GetValue(year, null) + amount, null);

            DateTime month = new DateTime(date.Year, date.Month, 1);
            var kept = _server.Store.Table<DOCustomerBalances>();
            if (!kept.Any(b => b.CustomerID == customerID && b.BalanceDate.Date == month))
                kept.Add(new DOCustomerBalances { CustomerID = customerID, BalanceDate = month });
            var audits = _server.Store.Table<DOCustomerAudit>().Where(a => a.CustomerID == customerID).ToList();
            Func<DateTime, DateTime, decimal> posted = (from, to) => audits.Where(a => a.TransactionDate.Date >= from && a.TransactionDate.Date < to).Sum(a => a.Debit - a.Credit);
            foreach (DOCustomerBalances balances in kept.Where(b => b.CustomerID == customerID))
            {
                DateTime start = new DateTime(balances.BalanceDate.Year, balances.BalanceDate.Month, 1);
                balances.BalanceForward = posted(start.AddMonths(1), DateTime.MaxValue);
                balances.BalanceCurrent = posted(start, start.AddMonths(1));
                balances.BalancePeriod1 = posted(start.AddMonths(-1), start);
                balances.BalancePeriod2 = posted(start.AddMonths(-2), start.AddMonths(-1));
                balances.BalancePeriod3 = posted(DateTime.MinValue, start.AddMonths(-2));
            }
        }
    }
}
