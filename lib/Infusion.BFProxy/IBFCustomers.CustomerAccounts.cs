using System;
using System.Collections.Generic;
using Infusion.DataObjects.Abstract;
using Infusion.DataObjects.Customers;
using Infusion.DataObjects.Reporting;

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
    }
}
