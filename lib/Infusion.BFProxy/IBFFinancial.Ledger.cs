using System;
using System.Collections.Generic;
using Infusion.CommonUtilities;
using Infusion.DataObjects.Financials;
using Infusion.DataObjects;

namespace Infusion.BFProxy
{
    public partial interface IBFFinancial
    {
        /// <summary>A new general-ledger account, not yet saved.</summary>
        DOFinAccountGL CreateGLAccount();

        DOFinAccountGL GetGLAccountLite(int accountID);

        /// <summary>True when the account may be deleted; else ValidationException, or false when suppressExceptions.</summary>
        bool CanDeleteGLAccount(bool suppressExceptions, int accountID);

        void DeleteGLAccount(int accountID);

        /// <summary>The chart of accounts for the grid (a FinancialGridViewDef), in sort order when sorted; foreign-currency sub-accounts only when showForeignAccounts.</summary>
        List<DOFinAccountGLResult> GetGLChartAccountsResultWithForeignAccToggle(int gridDef, bool sorted, bool includeInactive, bool showForeignAccounts);

        /// <summary>The chart of accounts for the grid (a FinancialGridViewDef), in sort order when sorted.</summary>
        List<DOFinAccountGLResult> GetGLChartAccountsResult(int gridDef, bool sorted, bool includeInactive);

        /// <summary>Moves the dropped account in the chart to between the account it was dropped at and the one nearest.</summary>
        void MoveGLAccount(DOFinAccountGLResult droppedAtAccount, DOFinAccountGLResult nearestAccount, DOFinAccountGLResult droppedAccount);

        /// <summary>The account that totals the group, which the chart does not show.</summary>
        DOFinAccountGL GetHiddenTotalingAccount(int groupAccountID);

        /// <summary>The journals posted to the account between the dates posted.</summary>
        List<DOFinJournal> GetAccountTransactionsByDatePosted(int accountID, DateTime startDate, DateTime endDate, bool includeDeleted);

        /// <summary>The journals of the account dated from one day to the other, both included; of one branch unless branchID is 0.</summary>
        List<DOFinJournal> GetJournalsByAccountForDatesInclusive(int accountID, DateTime fromDate, DateTime toDate, bool includeDeleted, int branchID);

        /// <summary>The active accounts, each with its balance before the date (of the branch unless branchID is 0).</summary>
        List<DOFinAccountGLResult> GetOpeningBalanceFinancialAccounts(DateTime date, int branchID);

        /// <summary>
        /// The opening balance journals with the account's adjustment, dated the day before the year starts, in place of
        /// any it had; needDefaultControl when a closing inventory account would need the default purchases control link.
        /// </summary>
        List<DOFinJournal> CreateOpenBalanceJournal(DOFinAccountGLResult account, DateTime financialYearStart, DateTime financialYearEnd, List<DOFinJournal> journals, out bool needDefaultControl, int branchID);

        /// <summary>
        /// The conversion balance journals with the account's adjustment, dated the day given, in place of any it had;
        /// needClosingStockLink when a closing inventory account would need the closing stock control link.
        /// </summary>
        List<DOFinJournal> CreateOpenConversionJournals(DOFinAccountGLResult account, DateTime date, List<DOFinJournal> journals, out bool needClosingStockLink, int branchID);

        /// <summary>Posts the journals to the ledger; ValidationException when one names no account of the chart.</summary>
        void SaveFinJournalsWithValidate(List<DOFinJournal> journals);

        /// <summary>A new journal line, not yet saved.</summary>
        DOFinJournal CreateFinJournal(DateTime transactionDate, FinJournalSource source);

        List<DOFinJournalBatch> GetJournalBatches();

        DOFinJournalBatch GetJournalBatchByID(int finJournalBatchID);

        /// <summary>True when no journal batch has the code.</summary>
        bool IsJournalBatchCodeUnique(string batchCode);

        void SaveJournalBatch(DOFinJournalBatch journalBatch);

        void DeleteJournalBatch(int finJournalBatchID);

        /// <summary>
        /// Posts the batch's lines (but those on hold) to the ledger on the date; a recurring batch's lines take the date
        /// as their transaction date and the batch stays, any other batch goes once posted.
        /// </summary>
        void PostJournalBatch(int finJournalBatchID, DateTime postDate);

        /// <summary>The years (of their financial year start) that account budgets were saved for.</summary>
        List<int> GetAllAccountBudgetYears();

        /// <summary>The saved account budgets of the financial year, budget type and branch (a branch without an ID: every branch).</summary>
        List<DOFinAccountBudget> GetAllAccountBudgets(DateTime financialYear, DOLookupExternal budgetType, DOLookupExternal branch);

        /// <summary>A new, empty budget of the financial year, budget type and branch for each active general-ledger account.</summary>
        List<DOFinAccountBudget> GetEmptyAccountBudgets(DateTime financialYear, DOLookupExternal budgetType, DOLookupExternal branch);

        void SaveAllAccountBudgets(List<DOFinAccountBudget> budgets);

        /// <summary>No other account has the account's code.</summary>
        bool IsGLAccountCodeUnique(DOFinAccountGL account);

        DOFinAccountGL SaveGLAccount(DOFinAccountGL account);

        DOFinBankAccount CreateBankAccount();

        /// <summary>The account of the code as an account the consolidation account adds up; refused for an unknown code or one it has.</summary>
        DOFinAccountConsolidation CreateAndValidateConsolidationItem(string accountCode, DOFinAccountGL consolidationAccount);

        void SaveAccountBudget(DOFinAccountBudget budget);

        /// <summary>The account's saved budget of the financial year, budget type and branch, or null.</summary>
        DOFinAccountBudget GetAccountBudget(DateTime financialYear, DOLookupExternal budgetType, DOLookupExternal branch, int accountID);

        DOFinAccountBudget CreateAccountBudget(DateTime financialYear, DOLookupExternal budgetType, DOLookupExternal branch, DOFinAccountGL account);

        /// <summary>The account's balance of the financial year at the branch, or null.</summary>
        DOFinAccountBalance GetAccountBalanceByYear(int accountID, int branchID, DateTime financialYear);

        /// <summary>The sort number half way between the two accounts': an account put between them sorts there.</summary>
        double GetNewSortNumber(int accountID, int nearestAccountID);

        /// <summary>A new journal batch, not saved yet.</summary>
        DOFinJournalBatch CreateJournalBatch();
    }
}
