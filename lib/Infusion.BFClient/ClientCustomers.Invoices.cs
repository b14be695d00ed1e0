/*
 * Customer invoice calls forwarded to Channel: product lists, paged and pending invoice lists,
 * lookups by ID or number, uniqueness checks, and the save, post, delete, swap and duplicate
 * operations. The Atomic save and post take the invoice with its product transaction and two
 * contact details, so all four travel in one call.
 */
using System;
using System.Collections.Generic;
using Infusion.CommonUtilities;
using Infusion.DataObjects.Customers;
using Infusion.DataObjects;
using Infusion.DataObjects.Products;
using Infusion.DataObjects.Reporting;

namespace Infusion.BFClient
{
    public partial class ClientCustomers
    {
        public List<DOCustomerProduct> GetCustomerProducts(int customerID)
        {
            return Channel.GetCustomerProducts(customerID);
        }

        /// <summary>
        /// option1, option2 and filterText pass through with the page values, the date range and
        /// statusType. totalRowCount is filled by the channel.
        /// </summary>
        public List<DOCustomerInvoice> GetCustomerInvoicesPaged(int customerID, bool option1, bool option2, string filterText, int pageIndex, int pageSize, out long totalRowCount, DateTime dateFrom, DateTime dateTo, InvoiceStatusType statusType)
        {
            return Channel.GetCustomerInvoicesPaged(customerID, option1, option2, filterText, pageIndex, pageSize, out totalRowCount, dateFrom, dateTo, statusType);
        }

        public DOCustomerInvoice CreateCustomerInvoice()
        {
            return Channel.CreateCustomerInvoice();
        }

        public DOCustomerInvoice GetCustomerInvoiceByInvoiceID(int invoiceID)
        {
            return Channel.GetCustomerInvoiceByInvoiceID(invoiceID);
        }

        public DOCustomerInvoice GetCustomerInvoiceByInvoiceNumber(string invoiceNumber)
        {
            return Channel.GetCustomerInvoiceByInvoiceNumber(invoiceNumber);
        }

        public List<DOCustomerInvoice> GetCustomerInvoicesPendingByCustomerID(int customerID)
        {
            return Channel.GetCustomerInvoicesPendingByCustomerID(customerID);
        }

        public bool IsInvoiceNumberUnique(string invoiceNumber, int invoiceID)
        {
            return Channel.IsInvoiceNumberUnique(invoiceNumber, invoiceID);
        }

        /// <summary>
        /// Unlike IsInvoiceNumberUnique, this check also sends a customerID with the invoice ID.
        /// </summary>
        public bool IsInvoiceOrderNumberUnique(string orderNumber, int invoiceID, int customerID)
        {
            return Channel.IsInvoiceOrderNumberUnique(orderNumber, invoiceID, customerID);
        }

        public void SaveCustomerInvoice(DOCustomerInvoice invoice)
        {
            Channel.SaveCustomerInvoice(invoice);
        }

        /// <summary>
        /// Returns nothing, while PostCustomerInvoiceAtomic below returns the channel's
        /// DOCustomerInvoice.
        /// </summary>
        public void SaveCustomerInvoiceAtomic(DOCustomerInvoice invoice, DOProductTransaction transaction, DOContactDetail chargeTo, DOContactDetail delivery)
        {
            Channel.SaveCustomerInvoiceAtomic(invoice, transaction, chargeTo, delivery);
        }

        public DOCustomerInvoice PostCustomerInvoiceAtomic(DOCustomerInvoice invoice, DOProductTransaction transaction, DOContactDetail chargeTo, DOContactDetail delivery)
        {
            return Channel.PostCustomerInvoiceAtomic(invoice, transaction, chargeTo, delivery);
        }

        /// <summary>
        /// Takes only invoice IDs, not invoice objects, and sends the list in one call.
        /// </summary>
        public void PostCustomerInvoicesAtomic(List<int> invoiceIDs)
        {
            Channel.PostCustomerInvoicesAtomic(invoiceIDs);
        }

        public void DeleteCustomerPendingInvoice(int invoiceID)
        {
            Channel.DeleteCustomerPendingInvoice(invoiceID);
        }

        /// <summary>
        /// Sends an invoice ID with a customer ID, and nothing is checked here.
        /// </summary>
        public void SwapCustomerPendingInvoice(int invoiceID, int customerID)
        {
            Channel.SwapCustomerPendingInvoice(invoiceID, customerID);
        }

        /// <summary>
        /// updateCosts is forwarded, and the result is the channel's DOCustomerInvoice.
        /// </summary>
        public DOCustomerInvoice DuplicateCustomerInvoice(int invoiceID, int customerID, bool updateCosts)
        {
            return Channel.DuplicateCustomerInvoice(invoiceID, customerID, updateCosts);
        }
    }
}
