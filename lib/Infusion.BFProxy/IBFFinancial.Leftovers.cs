using System;
using System.Collections.Generic;
using Infusion.DataObjects;
using Infusion.DataObjects.Financials;

namespace Infusion.BFProxy
{
    public partial interface IBFFinancial
    {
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
        /// <summary>The first active branch, or null.</summary>
        DOLookupExternal GetDefaultBranch();
        /// <summary>The account's balance of the financial year at the branch, or null.</summary>
        DOFinAccountBalance GetAccountBalanceByYear(int accountID, int branchID, DateTime financialYear);
    }
}
