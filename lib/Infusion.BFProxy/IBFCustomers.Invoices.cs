using System;
using System.Collections.Generic;
using Infusion.CommonUtilities;
using Infusion.DataObjects.Customers;
using Infusion.DataObjects;
using Infusion.DataObjects.Products;
using Infusion.DataObjects.Reporting;

namespace Infusion.BFProxy
{
    public partial interface IBFCustomers
    {
        /// <summary>The products the customer bought, the latest first.</summary>
        List<DOCustomerProduct> GetCustomerProducts(int customerID);

        /// <summary>One page of the customer's invoices (0: every customer's) dated between the dates, whose number holds the filter text, the active ones or all.</summary>
        /// <param name="option1">No caller tells what it asks for; the stand-in does not filter on it.</param>
        /// <param name="option2">No caller tells what it asks for; the stand-in does not filter on it.</param>
        List<DOCustomerInvoice> GetCustomerInvoicesPaged(int customerID, bool option1, bool option2, string filterText, int pageIndex, int pageSize, out long totalRowCount, DateTime dateFrom, DateTime dateTo, InvoiceStatusType statusType);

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
    }
}
