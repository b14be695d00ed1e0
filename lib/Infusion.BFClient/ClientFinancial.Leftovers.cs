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
    }
}
