using System;
using System.Collections.Generic;
using Infusion.DataObjects.Financials;

namespace Infusion.BFProxy
{
    public partial interface IBFFinancial
    {
        /// <summary>The general-ledger accounts that are bank accounts, each with its currency.</summary>
        List<DOFinAccountGL> GetAllBankAccounts();

        List<DOFinAccountGL> GetGLAccounts();

        /// <summary>Keeps the bank details on their general-ledger account.</summary>
        void SaveBankAccount(DOFinBankAccount bankAccount);

        bool ValidateBankAccountNumber(string bankAccountNumber, int countryID);

        /// <summary>The website of the bank account with the number.</summary>
        string GetBankWebsite(string bankAccountNumber);

        /// <summary>A new statement line of the bank account, dated today, in the company's tax region (an empty one when none is set).</summary>
        DOFinBankStatementTran CreateBankStatementTran(DOFinAccountGL bankAccount);

        /// <summary>Saves the lines (a line marked deleted is removed; an empty line is not kept).</summary>
        void SaveBankStatementTrans(List<DOFinBankStatementTran> bankStatementTrans);

        /// <summary>Posts the lines with an amount to the general ledger and keeps them posted.</summary>
        void PostBankStatementTrans(List<DOFinBankStatementTran> bankStatementTrans);

        /// <summary>The lines of the bank account not yet closed off, dated up to the date.</summary>
        List<DOFinBankStatementTran> GetBankStatementCurrentByTransactionDateTo(DOFinAccountGL bankAccount, DateTime transactionDateTo);

        /// <summary>Throws ValidationException when the line is dated in a period already closed off for tax.</summary>
        void DoLockOutDateCheck(DOFinBankStatementTran bankStatementTran);

        /// <summary>Closes off the reconciled lines at the date (posting those not yet posted) and saves the others; false when none was reconciled.</summary>
        bool CloseOffBankRec(List<DOFinBankStatementTran> bankStatementTrans, DateTime closeOffDate, out int recAuditNum, string bankStatementReference);

        DOFinReprintReport CreateReprintReport();

        void SaveReprintReport(DOFinReprintReport reprintReport);

        List<DOFinTaxGroupRate> GetTaxGroupRates(int taxGroupID);

        /// <summary>Whether the region is the given one or lies within it.</summary>
        bool IsTaxRegionContainedWithin(int taxRegionID, DOFinTaxRegion taxRegion);

        /// <summary>Closes off tax at the date: false when no posted taxed line lies between the last close off and the date.</summary>
        bool CloseOffTax(DateTime closeOffDate);

        /// <summary>The payees of payments and/or receipts.</summary>
        List<DOFinPaymentReceiptPayee> GetPaymentReceiptPayees(bool includePayments, bool includeReceipts);

        DOFinPaymentReceiptPayee CreatePaymentReceiptPayee(bool isPayment, int glBankAccountID);

        void SavePaymentReceiptPayee(DOFinPaymentReceiptPayee payee);

        void DeletePaymentReceiptPayee(int paymentReceiptPayeeID);

        /// <summary>Posts a receipt taken by a banking method: its lines go to the ledger and it waits in the bank deposit.</summary>
        void PostCashbookPaymentReceipt(List<DOFinBankStatementTran> bankStatementTrans, DOFinPaymentReceiptPayee payee);

        /// <summary>Puts an unposted transfer line on the reconciliation of the from account.</summary>
        void SaveFundsTransfer(DateTime transactionDate, int accountFromID, int accountToID, decimal amountFrom, decimal amountTo, string reference, string description);

        /// <summary>Posts a transfer: a withdrawal from the one bank account and a deposit to the other.</summary>
        void PostFundsTransfer(DateTime transactionDate, int accountFromID, int accountToID, decimal amountFrom, decimal amountTo, string reference, string description);

        /// <summary>The receipts of the payment group waiting to be banked into the bank account.</summary>
        List<DOFinDailyBanking> GetDailyBankings(int glBankAccountID, int paymentGroupID);

        void SaveDailyBankings(List<DOFinDailyBanking> dailyBankings);

        /// <summary>Banks the receipts as one deposit line on the bank account; returns the deposit's report.</summary>
        DOFinReprintReport CloseDailyBankings(DateTime closeOffDate, string bankingReference, List<DOFinDailyBanking> dailyBankings, DOFinAccountGL bankAccount);

        DOFinBankStatementImportRule CreateBankStatementImportRule();

        /// <summary>Saves the rule and returns its ID; with CheckForEquality a rule like another of the same accounts is refused.</summary>
        int SaveBankStatementImportRule(DOFinBankStatementImportRule rule);

        /// <summary>Saves the child rules of a rule; its children left out of them are removed.</summary>
        void SaveBankStatementImportRules(List<DOFinBankStatementImportRule> rules, int bankAccountID);

        List<DOFinBankStatementImportRule> GetBankStatementImportRulesByParentRuleID(int parentRuleID, bool activeOnly);

        /// <summary>The rules under the parent that apply to the bank account (its own and those of all bank accounts).</summary>
        List<DOFinBankStatementImportRule> GetBankStatementImportRulesByParentRuleIDAndBankAccountID(int parentRuleID, int bankAccountID, bool activeOnly);

        /// <summary>A child rule needs an existing account, a percentage from 0 to 100 and no negative amount.</summary>
        bool ValidateStatementChildImportRule(DOFinBankStatementImportRule rule);
    }
}
