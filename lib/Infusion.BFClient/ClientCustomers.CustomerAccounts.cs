/*
 * Customer account calls forwarded to Channel: balances, audit and outstanding lists, paged
 * product history, budgets, invoice lookup and email, and the posting and payment methods. None of
 * them keep state or add logic. Arguments go out unchanged, and results, including out counts,
 * come straight back. Each method named Atomic sends all its inputs in a single Channel call.
 */
using System;
using System.Collections.Generic;
using Infusion.DataObjects.Abstract;
using Infusion.DataObjects.Customers;
using Infusion.DataObjects.Reporting;
using Infusion.DataObjects;
using Infusion.DataObjects.Products;

namespace Infusion.BFClient
{
    public partial class ClientCustomers
    {
        public void SaveCustomer(DOCustomer customer)
        {
            Channel.SaveCustomer(customer);
        }

        /// <summary>
        /// financialYear is a DateTime, passed as given with the customer and branch IDs.
        /// </summary>
        public DOBalance GetCustomerBalanceByYear(int customerID, int branchID, DateTime financialYear)
        {
            return Channel.GetCustomerBalanceByYear(customerID, branchID, financialYear);
        }

        public List<DOCustomerAudit> GetCustomerAuditsByCustomerIDTransactionDate(int customerID, DateTime dateFrom, DateTime dateTo)
        {
            return Channel.GetCustomerAuditsByCustomerIDTransactionDate(customerID, dateFrom, dateTo);
        }

        /// <summary>
        /// Lists every outstanding item returned for the customer.
        /// GetCustomerPaymentOutstandingByAuditNumber below narrows this to one item by audit
        /// number.
        /// </summary>
        public List<DOCustomerOpen> GetCustomerPaymentsOutstanding(int customerID)
        {
            return Channel.GetCustomerPaymentsOutstanding(customerID);
        }

        public List<DOCustomerOpen> GetCustomerOutstandingByCustomerIDTransactionDate(int customerID, DateTime dateFrom, DateTime dateTo)
        {
            return Channel.GetCustomerOutstandingByCustomerIDTransactionDate(customerID, dateFrom, dateTo);
        }

        /// <summary>
        /// pageIndex and pageSize pass through without checks. totalRowCount is filled by the
        /// Channel call along with the page list.
        /// </summary>
        public List<DOCustomerProduct> GetCustomerProductsPaged(int customerID, DateTime dateFrom, DateTime dateTo, string filterText, int pageIndex, int pageSize, out long totalRowCount)
        {
            return Channel.GetCustomerProductsPaged(customerID, dateFrom, dateTo, filterText, pageIndex, pageSize, out totalRowCount);
        }

        public DOCustomerBudget GetCustomerBudget(DateTime financialYear, int customerID)
        {
            return Channel.GetCustomerBudget(financialYear, customerID);
        }

        /// <summary>
        /// Takes the same financial year and customer ID as GetCustomerBudget, in the same order.
        /// </summary>
        public DOCustomerBudget CreateCustomerBudget(DateTime financialYear, int customerID)
        {
            return Channel.CreateCustomerBudget(financialYear, customerID);
        }

        public DOCustomerInvoice GetCustomerInvoiceByAuditNumberID(int auditNumber)
        {
            return Channel.GetCustomerInvoiceByAuditNumberID(auditNumber);
        }

        public string EmailCustomerInvoice(DOCustomerInvoice invoice)
        {
            return Channel.EmailCustomerInvoice(invoice);
        }

        /// <summary>
        /// totalAmount and taxAmount go as separate decimals with the tax group and account IDs,
        /// and this wrapper computes nothing from them.
        /// </summary>
        public void PostCustomerAdjustmentAtomic(int taxGroupID, int accountID, DateTime date, decimal totalAmount, decimal taxAmount, DOCustomer customer, string details, string reference)
        {
            Channel.PostCustomerAdjustmentAtomic(taxGroupID, accountID, date, totalAmount, taxAmount, customer, details, reference);
        }

        /// <summary>
        /// The whole matched list is sent in one call.
        /// </summary>
        public void PostCustomerMatchInvoiceCreditNoteAtomic(List<DOCustomerOpen> matched)
        {
            Channel.PostCustomerMatchInvoiceCreditNoteAtomic(matched);
        }

        /// <summary>
        /// financeCharges maps int keys to decimal amounts and is sent whole with one date and one
        /// statement message.
        /// </summary>
        public void PostCustomerFinanceChargesAtomic(DateTime transactionDate, Dictionary<int, decimal> financeCharges, string statementMessage)
        {
            Channel.PostCustomerFinanceChargesAtomic(transactionDate, financeCharges, statementMessage);
        }

        public DOCustomerOpen GetCustomerPaymentOutstandingByAuditNumber(int customerID, int auditNumber)
        {
            return Channel.GetCustomerPaymentOutstandingByAuditNumber(customerID, auditNumber);
        }

        /// <summary>
        /// Sends the payments list as is, with no allocation or totals worked out here.
        /// </summary>
        public void SaveCustomerPayments(List<DOCustomerOpen> payments)
        {
            Channel.SaveCustomerPayments(payments);
        }

        /// <summary>
        /// Sends the payments list with unallocatedAmount and every payment detail, including a
        /// caller-supplied auditNumber, in one call.
        /// </summary>
        public void ReceiveCustomerPayments(List<DOCustomerOpen> payments, decimal unallocatedAmount, DOCustomer customer, int paymentMethodID, DateTime paymentDate, int bankAccountID, int auditNumber, string payer, string reference)
        {
            Channel.ReceiveCustomerPayments(payments, unallocatedAmount, customer, paymentMethodID, paymentDate, bankAccountID, auditNumber, payer, reference);
        }

        /// <summary>
        /// Returns the channel's string. The receipt report and the payment are sent unchanged.
        /// </summary>
        public string EmailCustomerReceipt(DOReport receipt, DOCustomerOpen payment)
        {
            return Channel.EmailCustomerReceipt(receipt, payment);
        }
    }
}
