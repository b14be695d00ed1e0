// Stand-in for the Infusion business-facade server (not available here): in-process, in-memory.
using System;
using System.Collections.Generic;
using System.Linq;
using Infusion.CommonUtilities;
using Infusion.CommonUtilities.Exceptions;
using Infusion.DataObjects;
using Infusion.DataObjects.Financials;

namespace InfusionServer
{
    public partial class BFFinancial
    {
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
                AccountBudgets.Save(budget, b => b.AccountBudgetID, (b, id) => b.AccountBudgetID = id);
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

        public void SaveAccountBudget(DOFinAccountBudget budget)
        {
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

        public DOLookupExternal GetDefaultBranch()
        {
            return Records.Copy(_server.Store.Table<DOLookupExternal>().Where(l => l.Collection == LookupExternal.Branches && l.IsActive && !l.IsDeleted)
                .OrderBy(l => l.Sequence).FirstOrDefault());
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
    }
}
