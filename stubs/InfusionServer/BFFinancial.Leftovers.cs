// Stand-in for the Infusion business-facade server (not available here): in-process, in-memory.
using System;
using System.Collections.Generic;
using System.Linq;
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
    }
}
