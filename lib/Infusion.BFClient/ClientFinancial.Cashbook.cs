/*
 * Cashbook work on bank accounts: statement transactions, reconciliation close-off, payments and
 * receipts with their payees, funds transfers, daily bankings and bank statement import rules,
 * plus tax group rates and tax close-off. Every method is one call on the inherited Channel with
 * its arguments in the same order and its result returned unchanged. The client checks nothing and
 * holds no state. The Create methods return the same object types that the matching Save, Post and
 * Close methods take, so callers can build an object with one and hand it to the other; this code
 * does not link them itself.
 */
using System;
using System.Collections.Generic;
using Infusion.DataObjects.Financials;

namespace Infusion.BFClient
{
    public partial class ClientFinancial
    {
        public List<DOFinAccountGL> GetAllBankAccounts()
        {
            return Channel.GetAllBankAccounts();
        }

        public List<DOFinAccountGL> GetGLAccounts()
        {
            return Channel.GetGLAccounts();
        }

        public void SaveBankAccount(DOFinBankAccount bankAccount)
        {
            Channel.SaveBankAccount(bankAccount);
        }

        public bool ValidateBankAccountNumber(string bankAccountNumber, int countryID)
        {
            return Channel.ValidateBankAccountNumber(bankAccountNumber, countryID);
        }

        public string GetBankWebsite(string bankAccountNumber)
        {
            return Channel.GetBankWebsite(bankAccountNumber);
        }

        /// <summary>
        /// Takes the GL bank account and returns a DOFinBankStatementTran, the element type of the
        /// lists that SaveBankStatementTrans, PostBankStatementTrans, CloseOffBankRec and
        /// PostCashbookPaymentReceipt accept.
        /// </summary>
        public DOFinBankStatementTran CreateBankStatementTran(DOFinAccountGL bankAccount)
        {
            return Channel.CreateBankStatementTran(bankAccount);
        }

        /// <summary>
        /// Save and Post take the same list type and add no step between them here, so whether a
        /// list is saved first or posted directly is up to the caller.
        /// </summary>
        public void SaveBankStatementTrans(List<DOFinBankStatementTran> bankStatementTrans)
        {
            Channel.SaveBankStatementTrans(bankStatementTrans);
        }

        public void PostBankStatementTrans(List<DOFinBankStatementTran> bankStatementTrans)
        {
            Channel.PostBankStatementTrans(bankStatementTrans);
        }

        public List<DOFinBankStatementTran> GetBankStatementCurrentByTransactionDateTo(DOFinAccountGL bankAccount, DateTime transactionDateTo)
        {
            return Channel.GetBankStatementCurrentByTransactionDateTo(bankAccount, transactionDateTo);
        }

        /// <summary>
        /// Returns void, so a failed check can reach the caller only as an exception from Channel
        /// or through the transaction object passed in.
        /// </summary>
        public void DoLockOutDateCheck(DOFinBankStatementTran bankStatementTran)
        {
            Channel.DoLockOutDateCheck(bankStatementTran);
        }

        /// <summary>
        /// The bool result and the out recAuditNum both come from Channel; because recAuditNum is
        /// an out argument it is assigned whenever the call returns normally, whichever bool comes
        /// back.
        /// </summary>
        public bool CloseOffBankRec(List<DOFinBankStatementTran> bankStatementTrans, DateTime closeOffDate, out int recAuditNum, string bankStatementReference)
        {
            return Channel.CloseOffBankRec(bankStatementTrans, closeOffDate, out recAuditNum, bankStatementReference);
        }

        public DOFinReprintReport CreateReprintReport()
        {
            return Channel.CreateReprintReport();
        }

        public void SaveReprintReport(DOFinReprintReport reprintReport)
        {
            Channel.SaveReprintReport(reprintReport);
        }

        public List<DOFinTaxGroupRate> GetTaxGroupRates(int taxGroupID)
        {
            return Channel.GetTaxGroupRates(taxGroupID);
        }

        public bool IsTaxRegionContainedWithin(int taxRegionID, DOFinTaxRegion taxRegion)
        {
            return Channel.IsTaxRegionContainedWithin(taxRegionID, taxRegion);
        }

        public bool CloseOffTax(DateTime closeOffDate)
        {
            return Channel.CloseOffTax(closeOffDate);
        }

        /// <summary>
        /// The two flags are passed independently, so callers can ask for payments, receipts, both
        /// or neither; what the neither case yields is decided by Channel.
        /// </summary>
        public List<DOFinPaymentReceiptPayee> GetPaymentReceiptPayees(bool includePayments, bool includeReceipts)
        {
            return Channel.GetPaymentReceiptPayees(includePayments, includeReceipts);
        }

        public DOFinPaymentReceiptPayee CreatePaymentReceiptPayee(bool isPayment, int glBankAccountID)
        {
            return Channel.CreatePaymentReceiptPayee(isPayment, glBankAccountID);
        }

        public void SavePaymentReceiptPayee(DOFinPaymentReceiptPayee payee)
        {
            Channel.SavePaymentReceiptPayee(payee);
        }

        public void DeletePaymentReceiptPayee(int paymentReceiptPayeeID)
        {
            Channel.DeletePaymentReceiptPayee(paymentReceiptPayeeID);
        }

        /// <summary>
        /// The whole list of statement transactions is sent together with a single payee in one
        /// call.
        /// </summary>
        public void PostCashbookPaymentReceipt(List<DOFinBankStatementTran> bankStatementTrans, DOFinPaymentReceiptPayee payee)
        {
            Channel.PostCashbookPaymentReceipt(bankStatementTrans, payee);
        }

        /// <summary>
        /// SaveFundsTransfer and PostFundsTransfer share one parameter list with separate
        /// amountFrom and amountTo, which are not tied to each other here; for example 100 out and
        /// 62.5 in reach Channel exactly as given.
        /// </summary>
        public void SaveFundsTransfer(DateTime transactionDate, int accountFromID, int accountToID, decimal amountFrom, decimal amountTo, string reference, string description)
        {
            Channel.SaveFundsTransfer(transactionDate, accountFromID, accountToID, amountFrom, amountTo, reference, description);
        }

        public void PostFundsTransfer(DateTime transactionDate, int accountFromID, int accountToID, decimal amountFrom, decimal amountTo, string reference, string description)
        {
            Channel.PostFundsTransfer(transactionDate, accountFromID, accountToID, amountFrom, amountTo, reference, description);
        }

        public List<DOFinDailyBanking> GetDailyBankings(int glBankAccountID, int paymentGroupID)
        {
            return Channel.GetDailyBankings(glBankAccountID, paymentGroupID);
        }

        public void SaveDailyBankings(List<DOFinDailyBanking> dailyBankings)
        {
            Channel.SaveDailyBankings(dailyBankings);
        }

        /// <summary>
        /// Returns a DOFinReprintReport, the type that CreateReprintReport makes and
        /// SaveReprintReport takes, so the result of closing the bankings can be handled like any
        /// other reprint report.
        /// </summary>
        public DOFinReprintReport CloseDailyBankings(DateTime closeOffDate, string bankingReference, List<DOFinDailyBanking> dailyBankings, DOFinAccountGL bankAccount)
        {
            return Channel.CloseDailyBankings(closeOffDate, bankingReference, dailyBankings, bankAccount);
        }

        public DOFinBankStatementImportRule CreateBankStatementImportRule()
        {
            return Channel.CreateBankStatementImportRule();
        }

        public int SaveBankStatementImportRule(DOFinBankStatementImportRule rule)
        {
            return Channel.SaveBankStatementImportRule(rule);
        }

        public void SaveBankStatementImportRules(List<DOFinBankStatementImportRule> rules, int bankAccountID)
        {
            Channel.SaveBankStatementImportRules(rules, bankAccountID);
        }

        public List<DOFinBankStatementImportRule> GetBankStatementImportRulesByParentRuleID(int parentRuleID, bool activeOnly)
        {
            return Channel.GetBankStatementImportRulesByParentRuleID(parentRuleID, activeOnly);
        }

        /// <summary>
        /// Same as the form above with an extra bankAccountID; parentRuleID and activeOnly keep
        /// their order in both.
        /// </summary>
        public List<DOFinBankStatementImportRule> GetBankStatementImportRulesByParentRuleIDAndBankAccountID(int parentRuleID, int bankAccountID, bool activeOnly)
        {
            return Channel.GetBankStatementImportRulesByParentRuleIDAndBankAccountID(parentRuleID, bankAccountID, activeOnly);
        }

        public bool ValidateStatementChildImportRule(DOFinBankStatementImportRule rule)
        {
            return Channel.ValidateStatementChildImportRule(rule);
        }
    }
}
