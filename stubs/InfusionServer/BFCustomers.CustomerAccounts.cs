// Stand-in for the Infusion business-facade server (not available here): in-process, in-memory.
using System;
using System.Collections.Generic;
using System.Linq;
using Infusion.CommonUtilities;
using Infusion.DataObjects;
using Infusion.DataObjects.Abstract;
using Infusion.DataObjects.Customers;
using Infusion.DataObjects.Reporting;
using Infusion.DataObjects.Transient;
using Infusion.BFProxy;
using Infusion.DataObjects.Products;

namespace InfusionServer
{
    public partial class BFCustomers
    {
        /// <summary>Stores the customer named as the customer screen names it (SetDisplayName): the full name is the first and last
        /// name, the company name the trading name, and the display name the company name for a business, the full name for a person.</summary>
        public void SaveCustomer(DOCustomer customer)
        {
            DOContactDetail contact = customer.ContactDetail;
            contact.FullName = string.Join(" ", new[] { contact.FirstName, contact.LastName }.Where(n => !string.IsNullOrWhiteSpace(n)));
            contact.CompanyName = customer.TradingName;
            customer.CustomerDisplayName = customer.CustomerAccountType == CustomerAccountType.Business ? contact.CompanyName : contact.FullName;
            Records.Save(_server.Store.Table<DOCustomer>(), customer, c => c.CustomerID, (c, id) => c.CustomerID = id);
        }

        public DOBalance GetCustomerBalanceByYear(int customerID, int branchID, DateTime financialYear)
        {
            return Records.Copy(_server.Store.Table<DOBalance>()
                .FirstOrDefault(b => b.CustomerID == customerID && b.BranchID == branchID && b.FinancialYear.Date == financialYear.Date));
        }

        public List<DOCustomerAudit> GetCustomerAuditsByCustomerIDTransactionDate(int customerID, DateTime dateFrom, DateTime dateTo)
        {
            return Records.CopyAll(_server.Store.Table<DOCustomerAudit>()
                .Where(a => a.CustomerID == customerID && a.TransactionDate.Date >= dateFrom.Date && a.TransactionDate.Date <= dateTo.Date)
                .OrderBy(a => a.TransactionDate));
        }

        public List<DOCustomerOpen> GetCustomerPaymentsOutstanding(int customerID)
        {
            return StillOwing(Outstanding(customerID));
        }

        public List<DOCustomerOpen> GetCustomerOutstandingByCustomerIDTransactionDate(int customerID, DateTime dateFrom, DateTime dateTo)
        {
            return StillOwing(Outstanding(customerID).Where(o => o.TransactionDate.Date >= dateFrom.Date && o.TransactionDate.Date <= dateTo.Date));
        }

        private IEnumerable<DOCustomerOpen> Outstanding(int customerID)
        {
            return _server.Store.Table<DOCustomerOpen>().Where(o => o.CustomerID == customerID && o.PaidAmount != o.Credit).OrderBy(o => o.TransactionDate);
        }

        /// <summary>Copies of the open items, each with what is still owing on it as its Credit (so none of that is paid yet).</summary>
        private static List<DOCustomerOpen> StillOwing(IEnumerable<DOCustomerOpen> items)
        {
            List<DOCustomerOpen> copies = Records.CopyAll(items);
            foreach (DOCustomerOpen copy in copies)
            {
                copy.Credit -= copy.PaidAmount;
                copy.PaidAmount = 0;
            }
            return copies;
        }

        /// <summary>The latest purchases come first.</summary>
        public List<DOCustomerProduct> GetCustomerProductsPaged(int customerID, DateTime dateFrom, DateTime dateTo, string filterText, int pageIndex, int pageSize, out long totalRowCount)
        {
            var matches = _server.Store.Table<DOCustomerProduct>()
                .Where(p => p.CustomerID == customerID && p.TransactionDate.Date >= dateFrom.Date && p.TransactionDate.Date <= dateTo.Date)
                .Where(p => string.IsNullOrEmpty(filterText) || (p.ProductObject != null && Holds(p.ProductObject.ProductCode, filterText)))
                .OrderByDescending(p => p.TransactionDate).ToList();
            totalRowCount = matches.Count;
            return Records.CopyAll(matches.Skip(pageIndex * pageSize).Take(pageSize));
        }

        public DOCustomerBudget GetCustomerBudget(DateTime financialYear, int customerID)
        {
            return Records.Copy(_server.Store.Table<DOCustomerBudget>()
                .FirstOrDefault(b => b.CustomerID == customerID && b.FinancialYear.Date == financialYear.Date));
        }

        public DOCustomerBudget CreateCustomerBudget(DateTime financialYear, int customerID)
        {
            return new DOCustomerBudget { FinancialYear = financialYear, CustomerID = customerID };
        }

        public DOCustomerInvoice GetCustomerInvoiceByAuditNumberID(int auditNumber)
        {
            var invoice = Records.Copy(_server.Store.Table<DOCustomerInvoice>().FirstOrDefault(i => i.AuditNumber == auditNumber));
            if (invoice != null)
                invoice.CustomerObject = GetCustomerByCustomerIDFull(invoice.CustomerID);
            return invoice;
        }

        public string EmailCustomerInvoice(DOCustomerInvoice invoice)
        {
            bool autoSend = _server.Store.Table<DOApplicationSettingContext>().First().Email_InvoiceAutoSendEnabled;
            return QueueEmail(invoice.CustomerObject, EmailLinkTypes.INVOICE, invoice.AuditNumber, autoSend);
        }

        /// <summary>Queues an e-mail of the document (its kind and audit number) to the customer's business address, under the next ID, dated now.</summary>
        private string QueueEmail(DOCustomer customer, EmailLinkTypes documentType, int docAuditNumber, bool autoSend)
        {
            string address = customer == null || customer.ContactDetail == null ? null : customer.ContactDetail.EmailBusiness;
            if (string.IsNullOrEmpty(address))
                return "The customer has no business e-mail address.";
            _server.Store.Table<DOEmail>().Save(new DOEmail
            {
                RecipientEmail = address,
                DocumentType = (int)documentType,
                DocAuditNumber = docAuditNumber,
                CreatedDate = DateTime.Now,
                IsAutoSend = autoSend
            }, e => e.EmailID, (e, id) => e.EmailID = id);
            return string.Empty;
        }

        public void PostCustomerAdjustmentAtomic(int taxGroupID, int accountID, DateTime date, decimal totalAmount, decimal taxAmount, DOCustomer customer, string details, string reference)
        {
            int auditNum = NextAuditNum();
            PostOpen(customer.CustomerID, auditNum, date, date, totalAmount, reference, details);
            // The total goes to customer control, against the account chosen and the tax to tax income.
            Journal(CompanySettings.Financials_CtlLnkCustomerControl, date, totalAmount, auditNum);
            Journal(accountID, date, -(totalAmount - taxAmount), auditNum);
            Journal(CompanySettings.Financials_CtlLnkTaxIncome, date, -taxAmount, auditNum);
            StoredCustomer(customer.CustomerID).InternalNotes = customer.InternalNotes;
        }

        public void PostCustomerMatchInvoiceCreditNoteAtomic(List<DOCustomerOpen> matched)
        {
            foreach (DOCustomerOpen item in matched)
            {
                DOCustomerOpen stored = Open(item.AuditNumber);
                stored.Matched = true;
                stored.PaidAmount = stored.Credit;
            }
        }

        public void PostCustomerFinanceChargesAtomic(DateTime transactionDate, Dictionary<int, decimal> financeCharges, string statementMessage)
        {
            foreach (KeyValuePair<int, decimal> charge in financeCharges)
            {
                int auditNum = NextAuditNum();
                PostOpen(charge.Key, auditNum, transactionDate, transactionDate, charge.Value, string.Empty, statementMessage);
                Journal(CompanySettings.Financials_CtlLnkCustomerControl, transactionDate, charge.Value, auditNum);
                Journal(CompanySettings.Financials_CtlLnkFinanceCharges, transactionDate, -charge.Value, auditNum);
            }
        }

        /// <summary>Records the amount as an item open on the customer's account and posts it.</summary>
        private void PostOpen(int customerID, int auditNum, DateTime date, DateTime dueDate, decimal amount, string reference, string details)
        {
            AddOpen(customerID, auditNum, date, dueDate, amount);
            Post(customerID, auditNum, date, amount, reference, details);
        }

        /// <summary>Records the amount as an item open on the customer's account (owed when positive, a credit else).</summary>
        private void AddOpen(int customerID, int auditNum, DateTime date, DateTime dueDate, decimal amount)
        {
            _server.Store.Table<DOCustomerOpen>().Add(new DOCustomerOpen
            {
                CustomerID = customerID,
                AuditNumber = auditNum,
                TransactionType = CustomTransaction.Invoice,
                TransactionDate = date,
                DueDate = dueDate,
                Credit = amount
            });
        }

        /// <summary>Posts the amount (a debit when positive, else a credit) to the customer's account and balances.</summary>
        private void Post(int customerID, int auditNum, DateTime date, decimal amount, string reference, string details)
        {
            _server.Store.Table<DOCustomerAudit>().Add(new DOCustomerAudit
            {
                CustomerID = customerID,
                AuditNum = auditNum,
                TransactionDate = date,
                Debit = amount > 0 ? amount : 0,
                Credit = amount < 0 ? -amount : 0,
                Reference = reference,
                Details = details
            });
            StoredCustomer(customerID).CurrentBalance += amount;
            KeepBalances(customerID, date, amount);
        }

        private int NextAuditNum()
        {
            return _server.Store.Table<DOCustomerAudit>().Select(a => a.AuditNum)
                .Concat(_server.Store.Table<DOCustomerOpen>().Select(o => o.AuditNumber)).DefaultIfEmpty().Max() + 1;
        }

        private DOCustomerOpen Open(int auditNumber)
        {
            return _server.Store.Table<DOCustomerOpen>().Single(o => o.AuditNumber == auditNumber);
        }

        private DOCustomer StoredCustomer(int customerID)
        {
            return _server.Store.Table<DOCustomer>().Single(c => c.CustomerID == customerID);
        }

        public DOCustomerOpen GetCustomerPaymentOutstandingByAuditNumber(int customerID, int auditNumber)
        {
            return Records.Copy(_server.Store.Table<DOCustomerOpen>().FirstOrDefault(o => o.CustomerID == customerID && o.AuditNumber == auditNumber));
        }

        public void SaveCustomerPayments(List<DOCustomerOpen> payments)
        {
            foreach (DOCustomerOpen payment in payments)
            {
                DOCustomerOpen stored = Open(payment.AuditNumber);
                stored.PostedAmount = payment.PostedAmount;
                stored.Discount = payment.Discount;
                stored.Reference = payment.Reference;
            }
        }

        public void ReceiveCustomerPayments(List<DOCustomerOpen> payments, decimal unallocatedAmount, DOCustomer customer, int paymentMethodID, DateTime paymentDate, int bankAccountID, int auditNumber, string payer, string reference)
        {
            decimal received = unallocatedAmount, discount = 0;
            foreach (DOCustomerOpen payment in payments.Where(p => p.PostedAmount != 0 || p.Discount != 0))
            {
                DOCustomerOpen stored = Open(payment.AuditNumber);
                stored.PaidAmount += payment.PostedAmount;
                stored.PostedAmount = 0;
                stored.Discount = 0;
                received += payment.PostedAmount;
                discount += payment.Discount;
            }
            int auditNum = auditNumber == 0 ? NextAuditNum() : auditNumber;
            // What is left unallocated stays open as a credit, to be allocated later.
            if (unallocatedAmount != 0)
                AddOpen(customer.CustomerID, auditNum, paymentDate, paymentDate, -unallocatedAmount);
            Post(customer.CustomerID, auditNum, paymentDate, -received, reference, "Payment");
            // What is settled (the amounts posted, each with its discount) leaves customer control: the discounts go to customer
            // discounts and the rest (the payment screen's nett) into the bank account.
            Journal(bankAccountID, paymentDate, received - discount, auditNum);
            Journal(CompanySettings.Financials_CtlLnkCustomerDiscounts, paymentDate, discount, auditNum);
            Journal(CompanySettings.Financials_CtlLnkCustomerControl, paymentDate, -received, auditNum);
        }

        public string EmailCustomerReceipt(DOReport receipt, DOCustomerOpen payment)
        {
            return QueueEmail(payment == null ? null : GetCustomerByCustomerIDFull(payment.CustomerID), EmailLinkTypes.RECEIPT, payment == null ? 0 : payment.AuditNumber, false);
        }
    }
}
