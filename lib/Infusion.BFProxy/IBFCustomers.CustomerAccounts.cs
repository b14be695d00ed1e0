using System;
using System.Collections.Generic;
using Infusion.DataObjects.Abstract;
using Infusion.DataObjects.Customers;
using Infusion.DataObjects.Reporting;
using Infusion.DataObjects;
using Infusion.DataObjects.Products;

namespace Infusion.BFProxy
{
    public partial interface IBFCustomers
    {
        void SaveCustomer(DOCustomer customer);

        /// <summary>The customer's balance of the financial year at the branch (0: all branches), if one is kept.</summary>
        DOBalance GetCustomerBalanceByYear(int customerID, int branchID, DateTime financialYear);

        /// <summary>The transactions posted to the customer's account from one date to another.</summary>
        List<DOCustomerAudit> GetCustomerAuditsByCustomerIDTransactionDate(int customerID, DateTime dateFrom, DateTime dateTo);

        /// <summary>The customer's open transactions not yet paid in full.</summary>
        List<DOCustomerOpen> GetCustomerPaymentsOutstanding(int customerID);

        /// <summary>The customer's open transactions not yet paid in full, dated from one date to another.</summary>
        List<DOCustomerOpen> GetCustomerOutstandingByCustomerIDTransactionDate(int customerID, DateTime dateFrom, DateTime dateTo);

        /// <summary>One page of the products the customer bought between the dates whose code holds the filter text.</summary>
        List<DOCustomerProduct> GetCustomerProductsPaged(int customerID, DateTime dateFrom, DateTime dateTo, string filterText, int pageIndex, int pageSize, out long totalRowCount);

        DOCustomerBudget GetCustomerBudget(DateTime financialYear, int customerID);

        DOCustomerBudget CreateCustomerBudget(DateTime financialYear, int customerID);

        DOCustomerInvoice GetCustomerInvoiceByAuditNumberID(int auditNumber);

        /// <summary>Queues the invoice's e-mail to the customer; returns what went wrong, or an empty text.</summary>
        string EmailCustomerInvoice(DOCustomerInvoice invoice);

        /// <summary>Posts an adjustment (its total includes its tax) to the customer's account, and keeps the customer's notes.</summary>
        void PostCustomerAdjustmentAtomic(int taxGroupID, int accountID, DateTime date, decimal totalAmount, decimal taxAmount, DOCustomer customer, string details, string reference);

        /// <summary>Settles the invoices and credit notes against each other: they are matched and paid.</summary>
        void PostCustomerMatchInvoiceCreditNoteAtomic(List<DOCustomerOpen> matched);

        /// <summary>Charges each customer (by ID) its finance charge, with the statement message as its details.</summary>
        void PostCustomerFinanceChargesAtomic(DateTime transactionDate, Dictionary<int, decimal> financeCharges, string statementMessage);

        /// <summary>The customer's outstanding item of the audit number.</summary>
        DOCustomerOpen GetCustomerPaymentOutstandingByAuditNumber(int customerID, int auditNumber);

        /// <summary>Keeps the amounts put against the outstanding items, unposted.</summary>
        void SaveCustomerPayments(List<DOCustomerOpen> payments);

        /// <summary>Posts the payment of the amounts put against the outstanding items (and the unallocated rest) to the customer's account.</summary>
        void ReceiveCustomerPayments(List<DOCustomerOpen> payments, decimal unallocatedAmount, DOCustomer customer, int paymentMethodID, DateTime paymentDate, int bankAccountID, int auditNumber, string payer, string reference);

        /// <summary>E-mails the receipt to the customer of the payment; an empty answer when it is sent, else why not.</summary>
        string EmailCustomerReceipt(DOReport receipt, DOCustomerOpen payment);
    }
}
