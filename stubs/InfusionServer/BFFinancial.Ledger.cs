// Stand-in for the Infusion business-facade server (not available here): in-process, in-memory.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Infusion.CommonUtilities;
using Infusion.CommonUtilities.Exceptions;
using Infusion.DataObjects.Financials;
using Infusion.DataObjects.Transient;
using Infusion.DataObjects;

namespace InfusionServer
{
    /// <summary>
    /// The general ledger: the chart of accounts (DOFinAccountGL), the journals posted to it (DOFinJournal, whose
    /// Amount is the debit less the credit on its JournalDate) and the journal batches waiting to be posted.
    /// </summary>
    public partial class BFFinancial
    {
        private List<DOFinAccountGL> Accounts
        {
            get { return _server.Store.Table<DOFinAccountGL>(); }
        }

        private List<DOFinJournal> Ledger
        {
            get { return _server.Store.Table<DOFinJournal>(); }
        }

        private List<DOFinJournalBatch> Batches
        {
            get { return _server.Store.Table<DOFinJournalBatch>(); }
        }

        private DOApplicationSettingContext Settings
        {
            get { return _server.Store.Table<DOApplicationSettingContext>().First(); }
        }

        /// <summary>A new account is active.</summary>
        public DOFinAccountGL CreateGLAccount()
        {
            return new DOFinAccountGL { IsActive = true, Children = new List<DOFinAccountGL>() };
        }

        public DOFinAccountGL GetGLAccountLite(int accountID)
        {
            return Records.Copy(Accounts.FirstOrDefault(a => a.AccountID == accountID));
        }

        /// <summary>An account with journals, or with accounts under it (but its hidden total), stays.</summary>
        public bool CanDeleteGLAccount(bool suppressExceptions, int accountID)
        {
            string reason = null;
            if (Ledger.Any(j => j.AccountID == accountID))
                reason = "The account has transactions and cannot be deleted.";
            else if (Accounts.Any(a => a.ParentID == accountID && a.FinObjectTypeID != FinancialObjectType.AccountTotal))
                reason = "The account has other accounts under it and cannot be deleted.";
            if (reason != null && !suppressExceptions)
                throw new ValidationException(reason);
            return reason == null;
        }

        /// <summary>Deletes the account with its hidden totalling account.</summary>
        public void DeleteGLAccount(int accountID)
        {
            Accounts.RemoveAll(a => a.AccountID == accountID || (a.ParentID == accountID && a.FinObjectTypeID == FinancialObjectType.AccountTotal));
        }

        public List<DOFinAccountGLResult> GetGLChartAccountsResultWithForeignAccToggle(int gridDef, bool sorted, bool includeInactive, bool showForeignAccounts)
        {
            IEnumerable<DOFinAccountGL> accounts = Accounts
                .Where(a => includeInactive || a.IsActive)
                .Where(a => showForeignAccounts || a.ForeignCurrencyParentID == 0)
                .Where(a => gridDef != (int)FinancialGridViewDef.AssetsGridDef || a.AccountTypeID == FinancialAccountType.Asset);
            if (sorted)
                accounts = accounts.OrderBy(a => a.SortNumber);
            return accounts.Select(ToResult).ToList();
        }

        public List<DOFinAccountGLResult> GetGLChartAccountsResult(int gridDef, bool sorted, bool includeInactive)
        {
            return GetGLChartAccountsResultWithForeignAccToggle(gridDef, sorted, includeInactive, true);
        }

        /// <summary>The dropped account takes a sort number between the two it was dropped between.</summary>
        public void MoveGLAccount(DOFinAccountGLResult droppedAtAccount, DOFinAccountGLResult nearestAccount, DOFinAccountGLResult droppedAccount)
        {
            DOFinAccountGL stored = Accounts.First(a => a.AccountID == droppedAccount.AccountID);
            stored.SortNumber = (droppedAtAccount.SortNumber + nearestAccount.SortNumber) / 2;
        }

        public DOFinAccountGL GetHiddenTotalingAccount(int groupAccountID)
        {
            return Records.Copy(Accounts.FirstOrDefault(a => a.ParentID == groupAccountID && a.FinObjectTypeID == FinancialObjectType.AccountTotal));
        }

        public List<DOFinJournal> GetAccountTransactionsByDatePosted(int accountID, DateTime startDate, DateTime endDate, bool includeDeleted)
        {
            return Records.CopyAll(Ledger
                .Where(j => j.AccountID == accountID && j.DatePosted.Date >= startDate.Date && j.DatePosted.Date <= endDate.Date)
                .Where(j => includeDeleted || !j.IsDeleted)
                .OrderBy(j => j.DatePosted).ThenBy(j => j.JournalID));
        }

        public List<DOFinJournal> GetJournalsByAccountForDatesInclusive(int accountID, DateTime fromDate, DateTime toDate, bool includeDeleted, int branchID)
        {
            return Records.CopyAll(Ledger
                .Where(j => j.AccountID == accountID && j.JournalDate.Date >= fromDate.Date && j.JournalDate.Date <= toDate.Date)
                .Where(j => (includeDeleted || !j.IsDeleted) && (branchID == 0 || j.BranchID == branchID))
                .OrderBy(j => j.JournalDate).ThenBy(j => j.JournalID));
        }

        /// <summary>The account types the opening-year screen's switch handles (it throws for a type it has no case for).</summary>
        private static readonly int[] OpeningYearTypes =
        {
            FinancialAccountType.Journal, FinancialAccountType.Summary, FinancialAccountType.Title, FinancialAccountType.Asset, FinancialAccountType.Liability,
            FinancialAccountType.Capital, FinancialAccountType.Income, FinancialAccountType.Cost, FinancialAccountType.Expense
        };

        /// <summary>The account types the conversion screen's switch handles (it throws for a type it has no case for).</summary>
        private static readonly int[] ConversionTypes =
        {
            FinancialAccountType.None, FinancialAccountType.Asset, FinancialAccountType.Liability, FinancialAccountType.Capital, FinancialAccountType.Income,
            FinancialAccountType.COGS, FinancialAccountType.Expense, FinancialAccountType.UndistributedCapital, FinancialAccountType.Tax, FinancialAccountType.Memo
        };

        /// <summary>
        /// The account types of the screen that asks with the date: the year screen asks with a financial year's start, the
        /// conversion screen with its conversion date; a conversion date that starts a year, which either may ask with, gets the
        /// types both handle.
        /// </summary>
        private int[] OpeningBalanceTypes(DateTime date)
        {
            DateTime yearStart = Settings.System_FinancialYear;
            if (date.Month != yearStart.Month || date.Day != yearStart.Day)
                return ConversionTypes;
            return date.Date == Settings.System_ConversionDate.Date ? OpeningYearTypes.Intersect(ConversionTypes).ToArray() : OpeningYearTypes;
        }

        /// <summary>
        /// The active accounts of the types the opening-balance screen asking with the date lists, with their balance before the
        /// date; the year screen's is the balance entered for the account, without the contras of the closing stock's entries.
        /// </summary>
        public List<DOFinAccountGLResult> GetOpeningBalanceFinancialAccounts(DateTime date, int branchID)
        {
            int[] types = OpeningBalanceTypes(date);
            var accounts = Accounts.Where(a => a.IsActive && types.Contains(a.AccountTypeID)).OrderBy(a => a.SortNumber).Select(ToResult).ToList();
            foreach (DOFinAccountGLResult account in accounts)
            {
                account.OpeningBalance = Math.Round(Ledger
                    .Where(j => j.AccountID == account.AccountID && j.JournalDate.Date < date.Date && (branchID == 0 || j.BranchID == branchID))
                    .Where(j => types == ConversionTypes || j.Source != FinJournalSource.OpeningBalanceContra)
                    .Sum(j => j.Amount), 2);
                account.AdjustedOpeningBalance = account.OpeningBalance;
            }
            return accounts;
        }

        public List<DOFinJournal> CreateOpenBalanceJournal(DOFinAccountGLResult account, DateTime financialYearStart, DateTime financialYearEnd, List<DOFinJournal> journals, out bool needDefaultControl, int branchID)
        {
            needDefaultControl = account.FinObjectTypeID == FinancialObjectType.InventoryNominal && Settings.Financials_CtlLnkDefaultPurchases == 0;
            return needDefaultControl ? journals : Adjust(journals, account, financialYearStart.AddDays(-1), branchID,
                account.FinObjectTypeID == FinancialObjectType.InventoryNominal ? Settings.Financials_CtlLnkDefaultPurchases : 0);
        }

        public List<DOFinJournal> CreateOpenConversionJournals(DOFinAccountGLResult account, DateTime date, List<DOFinJournal> journals, out bool needClosingStockLink, int branchID)
        {
            needClosingStockLink = account.FinObjectTypeID == FinancialObjectType.InventoryNominal && Settings.Financials_CtlLnkDefaultClosingStock == 0;
            return needClosingStockLink ? journals : Adjust(journals, account, date, branchID);
        }

        /// <summary>
        /// The journals, the account's own opening journal replaced by one that moves its balance from OpeningBalance to
        /// AdjustedOpeningBalance; the contra account, when given, takes the change from the replaced one the other way in a
        /// contra journal, which stays when its account is edited.
        /// </summary>
        private static List<DOFinJournal> Adjust(List<DOFinJournal> journals, DOFinAccountGLResult account, DateTime date, int branchID, int contraAccountID = 0)
        {
            Func<DOFinJournal, bool> own = j => j.AccountID == account.AccountID && j.Source == FinJournalSource.OpeningBalance;
            var adjusted = journals.Where(j => !own(j)).ToList();
            double difference = Math.Round(account.AdjustedOpeningBalance - account.OpeningBalance, 2);
            double change = Math.Round(difference - journals.Where(own).Sum(j => j.Debit - j.Credit), 2);
            Action<int, double, FinJournalSource> journal = (accountID, amount, source) =>
            {
                if (accountID != 0 && amount != 0)
                {
                    adjusted.Add(new DOFinJournal
                    {
                        AccountID = accountID,
                        Source = source,
                        TransactionDate = date,
                        BranchID = branchID,
                        Debit = amount > 0 ? amount : 0,
                        Credit = amount < 0 ? -amount : 0
                    });
                }
            };
            journal(account.AccountID, difference, FinJournalSource.OpeningBalance);
            journal(contraAccountID, -change, FinJournalSource.OpeningBalanceContra);
            return adjusted;
        }

        public void SaveFinJournalsWithValidate(List<DOFinJournal> journals)
        {
            if (journals.Any(j => !Accounts.Any(a => a.AccountID == AccountIDOf(j))))
                throw new ValidationException("Each journal must be posted to an account of the chart of accounts.");
            long auditNum = NextAuditNum();
            foreach (DOFinJournal journal in journals)
                Post(journal, journal.TransactionDate, DateTime.Now, auditNum);
        }

        public DOFinJournal CreateFinJournal(DateTime transactionDate, FinJournalSource source)
        {
            return new DOFinJournal { TransactionDate = transactionDate, Source = source };
        }

        public List<DOFinJournalBatch> GetJournalBatches()
        {
            return Batches.OrderBy(b => b.BatchCode).Select(CopyOf).ToList();
        }

        public DOFinJournalBatch GetJournalBatchByID(int finJournalBatchID)
        {
            return CopyOf(Batches.FirstOrDefault(b => b.FinJournalBatchID == finJournalBatchID));
        }

        public bool IsJournalBatchCodeUnique(string batchCode)
        {
            return !Batches.Any(b => string.Equals(b.BatchCode, batchCode, StringComparison.OrdinalIgnoreCase));
        }

        public void SaveJournalBatch(DOFinJournalBatch journalBatch)
        {
            Records.Save(Batches, journalBatch, b => b.FinJournalBatchID, (b, id) => b.FinJournalBatchID = id);
            DOFinJournalBatch stored = Batches.Last();
            stored.Journals = stored.Journals == null ? null : Records.CopyAll(stored.Journals);
        }

        /// <summary>A copy of the batch with copies of its lines: the screen edits them apart from the store.</summary>
        private static DOFinJournalBatch CopyOf(DOFinJournalBatch batch)
        {
            DOFinJournalBatch copy = Records.Copy(batch);
            if (copy != null && copy.Journals != null)
                copy.Journals = Records.CopyAll(copy.Journals);
            return copy;
        }

        public void DeleteJournalBatch(int finJournalBatchID)
        {
            Batches.RemoveAll(b => b.FinJournalBatchID == finJournalBatchID);
        }

        public void PostJournalBatch(int finJournalBatchID, DateTime postDate)
        {
            DOFinJournalBatch batch = Batches.FirstOrDefault(b => b.FinJournalBatchID == finJournalBatchID);
            if (batch == null)
                throw new ValidationException("The journal batch no longer exists.");
            long auditNum = NextAuditNum();
            foreach (DOFinJournal line in batch.Journals.Where(j => !j.IsOnHold && !j.IsDeleted && j.Debit + j.Credit != 0))
                Post(line, batch.IsRecurring ? postDate : line.TransactionDate, postDate, auditNum);
            if (batch.IsRecurring)
                batch.LastPostedDate = postDate;
            else
                Batches.Remove(batch);
        }

        /// <summary>Adds a copy of the journal to the ledger under the audit number of its posting.</summary>
        private void Post(DOFinJournal journal, DateTime transactionDate, DateTime datePosted, long auditNum)
        {
            DOFinJournal posted = Records.Copy(journal);
            posted.JournalID = Ledger.Select(j => j.JournalID).DefaultIfEmpty().Max() + 1;
            posted.AccountID = AccountIDOf(journal);
            posted.TransactionDate = transactionDate;
            posted.JournalDate = transactionDate;
            posted.Amount = posted.Debit - posted.Credit;
            posted.DatePosted = datePosted;
            posted.AuditNum = auditNum;
            posted.CreatedBy = _server.CurrentUserID;
            posted.CreatedDate = DateTime.Now;
            Ledger.Add(posted);
        }

        /// <summary>A journal line of a batch names its account by the account the user picked.</summary>
        private static int AccountIDOf(DOFinJournal journal)
        {
            return journal.AccountObject != null ? journal.AccountObject.AccountID : journal.AccountID;
        }

        private long NextAuditNum()
        {
            return Ledger.Select(j => j.AuditNum).DefaultIfEmpty().Max() + 1;
        }

        /// <summary>The account as a result of the chart: a copy with all its members.</summary>
        private static DOFinAccountGLResult ToResult(DOFinAccountGL account)
        {
            var result = new DOFinAccountGLResult();
            foreach (PropertyInfo property in typeof(DOFinAccountGL).GetProperties().Where(p => p.CanWrite))
                property.SetValue(result, property.GetValue(account, null), null);
            return Records.Copy(result);
        }

        private List<DOFinAccountBudget> AccountBudgets
        {
            get { return _server.Store.Table<DOFinAccountBudget>(); }
        }

        public List<int> GetAllAccountBudgetYears()
        {
            return AccountBudgets.Select(b => b.FinancialYear.Year).Distinct().OrderBy(y => y).ToList();
        }

        public List<DOFinAccountBudget> GetAllAccountBudgets(DateTime financialYear, DOLookupExternal budgetType, DOLookupExternal branch)
        {
            return AccountBudgets.Where(b => b.FinancialYear.Year == financialYear.Year && LookupID(b.BudgetType) == LookupID(budgetType)
                                             && (LookupID(branch) == 0 || LookupID(b.Branch) == LookupID(branch)))
                .OrderBy(b => b.Account.SortNumber).Select(Records.Copy).ToList();
        }

        public List<DOFinAccountBudget> GetEmptyAccountBudgets(DateTime financialYear, DOLookupExternal budgetType, DOLookupExternal branch)
        {
            return _server.Store.Table<DOFinAccountGL>().Where(a => a.IsActive).OrderBy(a => a.SortNumber)
                .Select(a => new DOFinAccountBudget { AccountID = a.AccountID, Account = Records.Copy(a), FinancialYear = financialYear, BudgetType = budgetType, Branch = branch })
                .ToList();
        }

        public void SaveAllAccountBudgets(List<DOFinAccountBudget> budgets)
        {
            foreach (DOFinAccountBudget budget in budgets)
                SaveAccountBudget(budget);
        }

        private static int LookupID(DOLookupExternal lookup)
        {
            return lookup == null ? 0 : lookup.LookupID;
        }

        private List<DOFinAccountGL> GLAccounts
        {
            get { return _server.Store.Table<DOFinAccountGL>(); }
        }

        public bool IsGLAccountCodeUnique(DOFinAccountGL account)
        {
            return !GLAccounts.Any(a => a.AccountID != account.AccountID && string.Equals(a.AccountCode, account.AccountCode, StringComparison.OrdinalIgnoreCase));
        }

        public DOFinAccountGL SaveGLAccount(DOFinAccountGL account)
        {
            if (account.FinObjectType != null)
                account.FinObjectTypeID = (FinancialObjectType)account.FinObjectType.Member;
            if (account.AccountType != null)
                account.AccountTypeID = (FinancialAccountType)account.AccountType.Member;
            ChangeLog.Record(_server.Store, account);
            account.Version++;
            DOFinAccountGL saved = GLAccounts.Save(account, a => a.AccountID, (a, id) => a.AccountID = id);
            saved.Children = GLAccounts.Where(a => a.ParentID == saved.AccountID && a.AccountID != saved.AccountID).Select(Records.Copy).ToList();
            return saved;
        }

        public DOFinBankAccount CreateBankAccount()
        {
            return new DOFinBankAccount();
        }

        public DOFinAccountConsolidation CreateAndValidateConsolidationItem(string accountCode, DOFinAccountGL consolidationAccount)
        {
            DOFinAccountGL account = GLAccounts.FirstOrDefault(a => string.Equals(a.AccountCode, accountCode, StringComparison.OrdinalIgnoreCase));
            if (account == null)
                throw new ValidationException("There is no account with the code '" + accountCode + "'.");
            if (account.AccountID == consolidationAccount.AccountID
                || (consolidationAccount.ConsolidatedAccounts ?? new List<DOFinAccountConsolidation>()).Any(c => c.Account.AccountID == account.AccountID))
                throw new ValidationException("The account '" + accountCode + "' is already consolidated here.");
            return new DOFinAccountConsolidation { ConsolidationAccountID = consolidationAccount.AccountID, Account = Records.Copy(account) };
        }

        /// <summary>The budget is stored with the total of its periods.</summary>
        public void SaveAccountBudget(DOFinAccountBudget budget)
        {
            budget.UpdateTotal();
            AccountBudgets.Save(budget, b => b.AccountBudgetID, (b, id) => b.AccountBudgetID = id);
        }

        public DOFinAccountBudget GetAccountBudget(DateTime financialYear, DOLookupExternal budgetType, DOLookupExternal branch, int accountID)
        {
            return GetAllAccountBudgets(financialYear, budgetType, branch).FirstOrDefault(b => b.AccountID == accountID);
        }

        public DOFinAccountBudget CreateAccountBudget(DateTime financialYear, DOLookupExternal budgetType, DOLookupExternal branch, DOFinAccountGL account)
        {
            return new DOFinAccountBudget { AccountID = account.AccountID, Account = account, FinancialYear = financialYear, BudgetType = budgetType, Branch = branch };
        }

        /// <summary>The account's balance of the financial year from the journals posted to it (at the branch, or all when 0); null when it has neither a stored balance nor journals up to the year's end.</summary>
        public DOFinAccountBalance GetAccountBalanceByYear(int accountID, int branchID, DateTime financialYear)
        {
            DOFinAccountBalance balance = Records.Copy(_server.Store.Table<DOFinAccountBalance>()
                .FirstOrDefault(b => b.AccountID == accountID && b.BranchID == branchID && b.FinancialYear.Year == financialYear.Year));
            DateTime start = (balance == null ? financialYear : balance.FinancialYear).Date;
            var journals = _server.Store.Table<DOFinJournal>()
                .Where(j => j.AccountID == accountID && !j.IsDeleted && (branchID == 0 || j.BranchID == branchID) && j.JournalDate.Date < start.AddYears(1)).ToList();
            if (balance == null && journals.Count == 0)
                return null;
            balance = balance ?? new DOFinAccountBalance { AccountID = accountID, BranchID = branchID, FinancialYear = start };
            balance.OpeningBalance = Math.Round(journals.Where(j => j.JournalDate.Date < start).Sum(j => j.Amount), 2);
            for (int period = 1; period <= 12; period++)
            {
                DateTime from = start.AddMonths(period - 1), to = start.AddMonths(period);
                double amount = Math.Round(journals.Where(j => j.JournalDate.Date >= from && j.JournalDate.Date < to).Sum(j => j.Amount), 2);
                typeof(DOFinAccountBalance).GetProperty("Period" + period).SetValue(balance, amount, null);
            }
            balance.Total = Math.Round(journals.Where(j => j.JournalDate.Date >= start).Sum(j => j.Amount), 2);
            balance.ClosingBalance = Math.Round(balance.OpeningBalance + balance.Total, 2);
            return balance;
        }

        /// <summary>Between the account and the nearest one; after the account when the nearest is none of the chart (the chart sends a new account after its last).</summary>
        public double GetNewSortNumber(int accountID, int nearestAccountID)
        {
            double sortNumber = Accounts.First(a => a.AccountID == accountID).SortNumber;
            DOFinAccountGL nearest = Accounts.FirstOrDefault(a => a.AccountID == nearestAccountID);
            return nearest == null ? sortNumber + 1 : (sortNumber + nearest.SortNumber) / 2;
        }

        public DOFinJournalBatch CreateJournalBatch()
        {
            return new DOFinJournalBatch { Journals = new List<DOFinJournal>() };
        }
    }
}
