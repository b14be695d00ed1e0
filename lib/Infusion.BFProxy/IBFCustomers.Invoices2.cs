using System;
using System.Collections.Generic;
using Infusion.DataObjects;
using Infusion.DataObjects.Customers;
using Infusion.DataObjects.Products;
using Infusion.DataObjects.Reporting;

namespace Infusion.BFProxy
{
    public partial interface IBFCustomers
    {
        bool IsCustomerCodeUnique(string customerCode, int customerID);

        bool IsCustomerIDNaturalUnique(string customerIDNatural, int customerID);

        /// <summary>Deletes the customer for good.</summary>
        void PurgeCustomer(DOCustomer customer);

        void SaveCustomerBudget(DOCustomerBudget budget);

        /// <summary>A new pending invoice, with the next invoice number and a new sale transaction; not saved.</summary>
        DOCustomerInvoice CreateCustomerInvoice();

        DOCustomerInvoice GetCustomerInvoiceByInvoiceID(int invoiceID);

        DOCustomerInvoice GetCustomerInvoiceByInvoiceNumber(string invoiceNumber);

        /// <summary>The customer's invoices not posted yet.</summary>
        List<DOCustomerInvoice> GetCustomerInvoicesPendingByCustomerID(int customerID);

        bool IsInvoiceNumberUnique(string invoiceNumber, int invoiceID);

        /// <summary>Whether no other invoice of the customer has the order number.</summary>
        bool IsInvoiceOrderNumberUnique(string orderNumber, int invoiceID, int customerID);

        void SaveCustomerInvoice(DOCustomerInvoice invoice);

        /// <summary>Saves the pending invoice with its sale transaction, lines and charge-to and delivery addresses.</summary>
        void SaveCustomerInvoiceAtomic(DOCustomerInvoice invoice, DOProductTransaction transaction, DOContactDetail chargeTo, DOContactDetail delivery);

        /// <summary>Saves the invoice as SaveCustomerInvoiceAtomic does and posts it to the customer's account.</summary>
        DOCustomerInvoice PostCustomerInvoiceAtomic(DOCustomerInvoice invoice, DOProductTransaction transaction, DOContactDetail chargeTo, DOContactDetail delivery);

        /// <summary>Posts the pending invoices to their customers' accounts.</summary>
        void PostCustomerInvoicesAtomic(List<int> invoiceIDs);

        void DeleteCustomerPendingInvoice(int invoiceID);

        /// <summary>Moves the pending invoice to the other customer.</summary>
        void SwapCustomerPendingInvoice(int invoiceID, int customerID);

        /// <summary>A new pending invoice of the customer with the lines of the invoice (their costs brought up to date if asked).</summary>
        DOCustomerInvoice DuplicateCustomerInvoice(int invoiceID, int customerID, bool updateCosts);

        /// <summary>The customer's outstanding item of the audit number.</summary>
        DOCustomerOpen GetCustomerPaymentOutstandingByAuditNumber(int customerID, int auditNumber);

        /// <summary>Keeps the amounts put against the outstanding items, unposted.</summary>
        void SaveCustomerPayments(List<DOCustomerOpen> payments);

        /// <summary>Posts the payment of the amounts put against the outstanding items (and the unallocated rest) to the customer's account.</summary>
        void ReceiveCustomerPayments(List<DOCustomerOpen> payments, decimal unallocatedAmount, DOCustomer customer, int paymentMethodID, DateTime paymentDate, int bankAccountID, int auditNumber, string payer, string reference);

        /// <summary>E-mails the receipt to the customer of the payment; an empty answer when it is sent, else why not.</summary>
        string EmailCustomerReceipt(DOReport receipt, DOCustomerOpen payment);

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
