using System;
using System.Collections.Generic;
using Infusion.DataObjects;
using Infusion.DataObjects.Financials;

namespace Infusion.BFClient
{
    public partial class ClientFinancial
    {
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

        public DOLookupExternal GetDefaultBranch() { return Channel.GetDefaultBranch(); }

        public DOFinAccountBalance GetAccountBalanceByYear(int accountID, int branchID, DateTime financialYear)
        {
            return Channel.GetAccountBalanceByYear(accountID, branchID, financialYear);
        }
    }
}
