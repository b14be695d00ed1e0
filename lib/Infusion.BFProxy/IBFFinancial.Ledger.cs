using System;
using System.Collections.Generic;
using Infusion.CommonUtilities;
using Infusion.DataObjects.Financials;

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
    }
}
