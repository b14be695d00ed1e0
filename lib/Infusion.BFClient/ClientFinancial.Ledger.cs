/*
 * Handles general ledger accounts, the chart of accounts, journals and journal batches, opening
 * balances and account budgets. All but two methods are one call on the inherited Channel with
 * their arguments in order and their results unchanged. GetGLAccountCachedLite goes through
 * ClientCache instead. GetTotalingAccount unwraps an account to its AccountID before calling
 * Channel. The opening-balance methods return lists of DOFinJournal, the element type
 * SaveFinJournalsWithValidate accepts, and the Create methods return the types the Save methods
 * take.
 */
using System;
using System.Collections.Generic;
using Infusion.CommonUtilities;
using Infusion.DataObjects.Financials;
using Infusion.DataObjects;

namespace Infusion.BFClient
{
    public partial class ClientFinancial
    {
        public DOFinAccountGL CreateGLAccount()
        {
            return Channel.CreateGLAccount();
        }

        /// <summary>
        /// Calls Channel on every use; GetGLAccountCachedLite below makes the same Channel call,
        /// but through ClientCache.
        /// </summary>
        public DOFinAccountGL GetGLAccountLite(int accountID)
        {
            return Channel.GetGLAccountLite(accountID);
        }

        public DOFinAccountGL GetGLAccountCachedLite(int accountID)
        {
            // The key is "GLAccountLite." followed by the id, so account 42 gives
            // "GLAccountLite.42" and each account id has its own entry; the lambda passed with it
            // makes the same Channel call as GetGLAccountLite.
            return ClientCache.Get("GLAccountLite." + accountID, () => Channel.GetGLAccountLite(accountID));
        }

        /// <summary>
        /// suppressExceptions comes first, ahead of the account id, and reaches Channel unchanged;
        /// there is no try/catch here, so anything Channel throws reaches the caller.
        /// </summary>
        public bool CanDeleteGLAccount(bool suppressExceptions, int accountID)
        {
            return Channel.CanDeleteGLAccount(suppressExceptions, accountID);
        }

        public void DeleteGLAccount(int accountID)
        {
            Channel.DeleteGLAccount(accountID);
        }

        /// <summary>
        /// Same as GetGLChartAccountsResult plus a showForeignAccounts flag; gridDef, sorted and
        /// includeInactive keep the same order in both.
        /// </summary>
        public List<DOFinAccountGLResult> GetGLChartAccountsResultWithForeignAccToggle(int gridDef, bool sorted, bool includeInactive, bool showForeignAccounts)
        {
            return Channel.GetGLChartAccountsResultWithForeignAccToggle(gridDef, sorted, includeInactive, showForeignAccounts);
        }

        public List<DOFinAccountGLResult> GetGLChartAccountsResult(int gridDef, bool sorted, bool includeInactive)
        {
            return Channel.GetGLChartAccountsResult(gridDef, sorted, includeInactive);
        }

        /// <summary>
        /// All three rows go to Channel in the order droppedAt, nearest, dropped, and nothing here
        /// tells them apart, so argument order at call sites matters.
        /// </summary>
        public void MoveGLAccount(DOFinAccountGLResult droppedAtAccount, DOFinAccountGLResult nearestAccount, DOFinAccountGLResult droppedAccount)
        {
            Channel.MoveGLAccount(droppedAtAccount, nearestAccount, droppedAccount);
        }

        public DOFinAccountGL GetHiddenTotalingAccount(int groupAccountID)
        {
            return Channel.GetHiddenTotalingAccount(groupAccountID);
        }

        public List<DOFinJournal> GetAccountTransactionsByDatePosted(int accountID, DateTime startDate, DateTime endDate, bool includeDeleted)
        {
            return Channel.GetAccountTransactionsByDatePosted(accountID, startDate, endDate, includeDeleted);
        }

        public List<DOFinJournal> GetJournalsByAccountForDatesInclusive(int accountID, DateTime fromDate, DateTime toDate, bool includeDeleted, int branchID)
        {
            return Channel.GetJournalsByAccountForDatesInclusive(accountID, fromDate, toDate, includeDeleted, branchID);
        }

        public List<DOFinAccountGLResult> GetOpeningBalanceFinancialAccounts(DateTime date, int branchID)
        {
            return Channel.GetOpeningBalanceFinancialAccounts(date, branchID);
        }

        /// <summary>
        /// The journals list and the out needDefaultControl are passed straight through;
        /// needDefaultControl holds whatever Channel assigned once the call returns.
        /// </summary>
        public List<DOFinJournal> CreateOpenBalanceJournal(DOFinAccountGLResult account, DateTime financialYearStart, DateTime financialYearEnd, List<DOFinJournal> journals, out bool needDefaultControl, int branchID)
        {
            return Channel.CreateOpenBalanceJournal(account, financialYearStart, financialYearEnd, journals, out needDefaultControl, branchID);
        }

        /// <summary>
        /// Same pattern as CreateOpenBalanceJournal, with one date instead of a financial year
        /// range and needClosingStockLink as the out flag.
        /// </summary>
        public List<DOFinJournal> CreateOpenConversionJournals(DOFinAccountGLResult account, DateTime date, List<DOFinJournal> journals, out bool needClosingStockLink, int branchID)
        {
            return Channel.CreateOpenConversionJournals(account, date, journals, out needClosingStockLink, branchID);
        }

        public void SaveFinJournalsWithValidate(List<DOFinJournal> journals)
        {
            Channel.SaveFinJournalsWithValidate(journals);
        }

        public DOFinJournal CreateFinJournal(DateTime transactionDate, FinJournalSource source)
        {
            return Channel.CreateFinJournal(transactionDate, source);
        }

        public List<DOFinJournalBatch> GetJournalBatches()
        {
            return Channel.GetJournalBatches();
        }

        public DOFinJournalBatch GetJournalBatchByID(int finJournalBatchID)
        {
            return Channel.GetJournalBatchByID(finJournalBatchID);
        }

        public bool IsJournalBatchCodeUnique(string batchCode)
        {
            return Channel.IsJournalBatchCodeUnique(batchCode);
        }

        public void SaveJournalBatch(DOFinJournalBatch journalBatch)
        {
            Channel.SaveJournalBatch(journalBatch);
        }

        public void DeleteJournalBatch(int finJournalBatchID)
        {
            Channel.DeleteJournalBatch(finJournalBatchID);
        }

        /// <summary>
        /// postDate travels alongside the batch id, and nothing here compares it with dates held in
        /// the batch.
        /// </summary>
        public void PostJournalBatch(int finJournalBatchID, DateTime postDate)
        {
            Channel.PostJournalBatch(finJournalBatchID, postDate);
        }

        public List<int> GetAllAccountBudgetYears() { return Channel.GetAllAccountBudgetYears(); }

        public List<DOFinAccountBudget> GetAllAccountBudgets(DateTime financialYear, DOLookupExternal budgetType, DOLookupExternal branch)
        {
            return Channel.GetAllAccountBudgets(financialYear, budgetType, branch);
        }

        public List<DOFinAccountBudget> GetEmptyAccountBudgets(DateTime financialYear, DOLookupExternal budgetType, DOLookupExternal branch)
        {
            return Channel.GetEmptyAccountBudgets(financialYear, budgetType, branch);
        }

        public void SaveAllAccountBudgets(List<DOFinAccountBudget> budgets) { Channel.SaveAllAccountBudgets(budgets); }

        public bool IsGLAccountCodeUnique(DOFinAccountGL account) { return Channel.IsGLAccountCodeUnique(account); }

        public DOFinAccountGL SaveGLAccount(DOFinAccountGL account) { return Channel.SaveGLAccount(account); }

        public DOFinBankAccount CreateBankAccount() { return Channel.CreateBankAccount(); }

        public DOFinAccountConsolidation CreateAndValidateConsolidationItem(string accountCode, DOFinAccountGL consolidationAccount)
        {
            return Channel.CreateAndValidateConsolidationItem(accountCode, consolidationAccount);
        }

        public void SaveAccountBudget(DOFinAccountBudget budget) { Channel.SaveAccountBudget(budget); }

        public DOFinAccountBudget GetAccountBudget(DateTime financialYear, DOLookupExternal budgetType, DOLookupExternal branch, int accountID)
        {
            return Channel.GetAccountBudget(financialYear, budgetType, branch, accountID);
        }

        public DOFinAccountBudget CreateAccountBudget(DateTime financialYear, DOLookupExternal budgetType, DOLookupExternal branch, DOFinAccountGL account)
        {
            return Channel.CreateAccountBudget(financialYear, budgetType, branch, account);
        }

        public DOFinAccountBalance GetAccountBalanceByYear(int accountID, int branchID, DateTime financialYear)
        {
            return Channel.GetAccountBalanceByYear(accountID, branchID, financialYear);
        }

        public double GetNewSortNumber(int accountID, int nearestAccountID)
        {
            return Channel.GetNewSortNumber(accountID, nearestAccountID);
        }

        /// <summary>The hidden account that totals the grouping account.</summary>
        public DOFinAccountGL GetTotalingAccount(DOFinAccountGL groupAccount)
        {
            // groupAccount is dereferenced for its AccountID before Channel is reached, so a null
            // groupAccount throws NullReferenceException on the client; otherwise the result
            // equals GetHiddenTotalingAccount(groupAccount.AccountID).
            return Channel.GetHiddenTotalingAccount(groupAccount.AccountID);
        }

        public DOFinJournalBatch CreateJournalBatch()
        {
            return Channel.CreateJournalBatch();
        }
    }
}
