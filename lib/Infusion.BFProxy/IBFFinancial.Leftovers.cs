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
    }
}
