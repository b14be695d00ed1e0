using System;
using System.Collections.Generic;
using Infusion.DataObjects;
using Infusion.DataObjects.Customers;
using Infusion.DataObjects.Products;
using Infusion.DataObjects.Reporting;

namespace Infusion.BFClient
{
    public partial class ClientCustomers
    {
        public bool IsCustomerCodeUnique(string customerCode, int customerID)
        {
            return Channel.IsCustomerCodeUnique(customerCode, customerID);
        }

        public bool IsCustomerIDNaturalUnique(string customerIDNatural, int customerID)
        {
            return Channel.IsCustomerIDNaturalUnique(customerIDNatural, customerID);
        }

        public void PurgeCustomer(DOCustomer customer)
        {
            Channel.PurgeCustomer(customer);
        }

        public void SaveCustomerBudget(DOCustomerBudget budget)
        {
            Channel.SaveCustomerBudget(budget);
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

        public bool IsInvoiceOrderNumberUnique(string orderNumber, int invoiceID, int customerID)
        {
            return Channel.IsInvoiceOrderNumberUnique(orderNumber, invoiceID, customerID);
        }

        public void SaveCustomerInvoice(DOCustomerInvoice invoice)
        {
            Channel.SaveCustomerInvoice(invoice);
        }

        public void SaveCustomerInvoiceAtomic(DOCustomerInvoice invoice, DOProductTransaction transaction, DOContactDetail chargeTo, DOContactDetail delivery)
        {
            Channel.SaveCustomerInvoiceAtomic(invoice, transaction, chargeTo, delivery);
        }

        public DOCustomerInvoice PostCustomerInvoiceAtomic(DOCustomerInvoice invoice, DOProductTransaction transaction, DOContactDetail chargeTo, DOContactDetail delivery)
        {
            return Channel.PostCustomerInvoiceAtomic(invoice, transaction, chargeTo, delivery);
        }

        public void PostCustomerInvoicesAtomic(List<int> invoiceIDs)
        {
            Channel.PostCustomerInvoicesAtomic(invoiceIDs);
        }

        public void DeleteCustomerPendingInvoice(int invoiceID)
        {
            Channel.DeleteCustomerPendingInvoice(invoiceID);
        }

        public void SwapCustomerPendingInvoice(int invoiceID, int customerID)
        {
            Channel.SwapCustomerPendingInvoice(invoiceID, customerID);
        }

        public DOCustomerInvoice DuplicateCustomerInvoice(int invoiceID, int customerID, bool updateCosts)
        {
            return Channel.DuplicateCustomerInvoice(invoiceID, customerID, updateCosts);
        }

        public DOCustomerOpen GetCustomerPaymentOutstandingByAuditNumber(int customerID, int auditNumber)
        {
            return Channel.GetCustomerPaymentOutstandingByAuditNumber(customerID, auditNumber);
        }

        public void SaveCustomerPayments(List<DOCustomerOpen> payments)
        {
            Channel.SaveCustomerPayments(payments);
        }

        public void ReceiveCustomerPayments(List<DOCustomerOpen> payments, decimal unallocatedAmount, DOCustomer customer, int paymentMethodID, DateTime paymentDate, int bankAccountID, int auditNumber, string payer, string reference)
        {
            Channel.ReceiveCustomerPayments(payments, unallocatedAmount, customer, paymentMethodID, paymentDate, bankAccountID, auditNumber, payer, reference);
        }

        public string EmailCustomerReceipt(DOReport receipt, DOCustomerOpen payment)
        {
            return Channel.EmailCustomerReceipt(receipt, payment);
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
