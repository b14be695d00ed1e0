/*
 * Quote, backorder and invoice-from-quote operations for customers, each a single call on the
 * inherited Channel with the same arguments in the same order and its result returned as is.
 * Nothing is checked, cached or changed on the client side, so null lists, empty strings and any
 * dates or ids reach Channel unchanged. Any exception Channel throws surfaces to the caller. The
 * methods keep no state between calls, so any order the calls need is not enforced here.
 */
using System;
using System.Collections.Generic;
using Infusion.DataObjects.Customers;
using Infusion.DataObjects.Products;
using Infusion.DataObjects;
using Infusion.DataObjects.Reporting;

namespace Infusion.BFClient
{
    public partial class ClientCustomers
    {
        /// <summary>
        /// The out totalRowCount is bound straight to Channel's out parameter, so after the call it
        /// holds whatever Channel assigned; this method adds no paging arithmetic of its own.
        /// </summary>
        public List<DOCustomerQuote> GetCustomerQuotesPagedByQuoteStatusID(bool searchQuoteNumber, bool searchName, string filterText, int pageIndex, int pageSize, out long totalRowCount, int quoteStatusID, DateTime dateFrom, DateTime dateTo)
        {
            return Channel.GetCustomerQuotesPagedByQuoteStatusID(searchQuoteNumber, searchName, filterText, pageIndex, pageSize, out totalRowCount, quoteStatusID, dateFrom, dateTo);
        }

        /// <summary>
        /// Same as the overload above with a leading customerID; the compiler picks between the two
        /// from the argument list, since they differ only in that first int.
        /// </summary>
        public List<DOCustomerQuote> GetCustomerQuotesPagedByQuoteStatusID(int customerID, bool searchQuoteNumber, bool searchName, string filterText, int pageIndex, int pageSize, out long totalRowCount, int quoteStatusID, DateTime dateFrom, DateTime dateTo)
        {
            return Channel.GetCustomerQuotesPagedByQuoteStatusID(customerID, searchQuoteNumber, searchName, filterText, pageIndex, pageSize, out totalRowCount, quoteStatusID, dateFrom, dateTo);
        }

        public List<DOCustomerBackorderResult> GetCustomerBackorderResults(int customerID, DateTime dateFrom, DateTime dateTo)
        {
            return Channel.GetCustomerBackorderResults(customerID, dateFrom, dateTo);
        }

        public DOCustomerBackorder GetCustomerBackorderByBackorderID(int backorderID)
        {
            return Channel.GetCustomerBackorderByBackorderID(backorderID);
        }

        public void SaveCustomerBackorderLine(DOCustomerBackorder backorder, DOProductTransactionLine line)
        {
            Channel.SaveCustomerBackorderLine(backorder, line);
        }

        public void DeleteCustomerBackorderLines(List<int> productTransactionLineIDs)
        {
            Channel.DeleteCustomerBackorderLines(productTransactionLineIDs);
        }

        public void HoldUnholdBackorderLines(List<int> productTransactionLineIDs, bool hold)
        {
            Channel.HoldUnholdBackorderLines(productTransactionLineIDs, hold);
        }

        public List<DOCustomerBackorder> GenerateFillableBackorders()
        {
            return Channel.GenerateFillableBackorders();
        }

        /// <summary>
        /// One invoiceDate is sent for the whole list of backorders; there is no per-backorder date
        /// at this level.
        /// </summary>
        public void GenerateInvoicesFromFilledBackorders(List<DOCustomerBackorder> backorders, DateTime invoiceDate)
        {
            Channel.GenerateInvoicesFromFilledBackorders(backorders, invoiceDate);
        }

        public DOCustomerQuote CreateCustomerQuote()
        {
            return Channel.CreateCustomerQuote();
        }

        public DOCustomerQuote GetCustomerQuoteByQuoteID(int quoteID)
        {
            return Channel.GetCustomerQuoteByQuoteID(quoteID);
        }

        public DOCustomerQuote GetCustomerQuoteByQuoteNumber(string quoteNumber)
        {
            return Channel.GetCustomerQuoteByQuoteNumber(quoteNumber);
        }

        public List<DOCustomerQuote> GetPendingQuotesByCustomerID(int customerID)
        {
            return Channel.GetPendingQuotesByCustomerID(customerID);
        }

        public bool IsQuoteNumberUnique(string quoteNumber, int quoteID)
        {
            return Channel.IsQuoteNumberUnique(quoteNumber, quoteID);
        }

        /// <summary>
        /// The quote, its transaction and both contact details go to Channel in one call rather
        /// than through separate client calls, so no partial save can be started from here.
        /// </summary>
        public void SaveCustomerQuoteAtomic(DOCustomerQuote quote, DOProductTransaction transaction, DOContactDetail chargeTo, DOContactDetail delivery)
        {
            Channel.SaveCustomerQuoteAtomic(quote, transaction, chargeTo, delivery);
        }

        public void DeleteCustomerQuote(DOCustomerQuote quote)
        {
            Channel.DeleteCustomerQuote(quote);
        }

        public void CreateInvoiceFromQuote(DOCustomerQuote quote)
        {
            Channel.CreateInvoiceFromQuote(quote);
        }

        public DOCustomerQuote DuplicateCustomerQuote(int quoteID, int customerID, bool updateCosts)
        {
            return Channel.DuplicateCustomerQuote(quoteID, customerID, updateCosts);
        }
    }
}
