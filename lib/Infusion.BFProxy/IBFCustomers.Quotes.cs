using System;
using System.Collections.Generic;
using Infusion.DataObjects.Customers;
using Infusion.DataObjects.Products;
using Infusion.DataObjects;
using Infusion.DataObjects.Reporting;

namespace Infusion.BFProxy
{
    public partial interface IBFCustomers
    {
        /// <summary>One page of the quotes dated between the dates, of the status (0: every status), whose quote number or name (as asked) holds the filter text.</summary>
        List<DOCustomerQuote> GetCustomerQuotesPagedByQuoteStatusID(bool searchQuoteNumber, bool searchName, string filterText, int pageIndex, int pageSize, out long totalRowCount, int quoteStatusID, DateTime dateFrom, DateTime dateTo);

        /// <summary>As the other, of the customer's quotes only (0: every customer's).</summary>
        List<DOCustomerQuote> GetCustomerQuotesPagedByQuoteStatusID(int customerID, bool searchQuoteNumber, bool searchName, string filterText, int pageIndex, int pageSize, out long totalRowCount, int quoteStatusID, DateTime dateFrom, DateTime dateTo);

        /// <summary>The customer's (0: every customer's) backorders dated between the dates.</summary>
        List<DOCustomerBackorderResult> GetCustomerBackorderResults(int customerID, DateTime dateFrom, DateTime dateTo);

        DOCustomerBackorder GetCustomerBackorderByBackorderID(int backorderID);

        /// <summary>Saves the backorder and its line.</summary>
        void SaveCustomerBackorderLine(DOCustomerBackorder backorder, DOProductTransactionLine line);

        /// <summary>Deletes the backorders of the lines.</summary>
        void DeleteCustomerBackorderLines(List<int> productTransactionLineIDs);

        /// <summary>Holds (or releases) the backorders of the lines: a held backorder is not filled.</summary>
        void HoldUnholdBackorderLines(List<int> productTransactionLineIDs, bool hold);

        /// <summary>The backorders not held that the stock at their line's location can fill, the oldest first.</summary>
        List<DOCustomerBackorder> GenerateFillableBackorders();

        /// <summary>Invoices each customer, at the date, what stock now fills of their backorders; the backorders are then filled.</summary>
        void GenerateInvoicesFromFilledBackorders(List<DOCustomerBackorder> backorders, DateTime invoiceDate);

        /// <summary>A new pending quote, with the next quote number and a new transaction; not saved.</summary>
        DOCustomerQuote CreateCustomerQuote();

        DOCustomerQuote GetCustomerQuoteByQuoteID(int quoteID);

        DOCustomerQuote GetCustomerQuoteByQuoteNumber(string quoteNumber);

        List<DOCustomerQuote> GetPendingQuotesByCustomerID(int customerID);

        bool IsQuoteNumberUnique(string quoteNumber, int quoteID);

        /// <summary>Saves the quote with its transaction, lines and charge-to and delivery addresses.</summary>
        void SaveCustomerQuoteAtomic(DOCustomerQuote quote, DOProductTransaction transaction, DOContactDetail chargeTo, DOContactDetail delivery);

        void DeleteCustomerQuote(DOCustomerQuote quote);

        /// <summary>A pending invoice of the quote's customer with the quote's lines; the quote is then invoiced.</summary>
        void CreateInvoiceFromQuote(DOCustomerQuote quote);

        /// <summary>A new pending quote of the customer with the lines of the quote (their costs brought up to date if asked).</summary>
        DOCustomerQuote DuplicateCustomerQuote(int quoteID, int customerID, bool updateCosts);
    }
}
