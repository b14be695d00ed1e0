/*
 * Tests for the budget and account-balance screens, run against the test session's in-memory
 * store. Each test seeds tables through Server.Store, builds a view model, and checks what it
 * shows or sends. The copy test answers the confirmation through the MessageBox answer queue. It
 * reads the copied budgets off the mediator through BudgetResultSink, which must be built before
 * the command runs. The balance tests check how saved balances and journals fall into the
 * previous, current and next years around the session's financial year.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Cinch;
using Infusion.CommonUtilities;
using Infusion.DataObjects;
using Infusion.DataObjects.Financials;
using Infusion.ViewModels;
using Xunit;

namespace Infusion.Tests
{
    public class BudgetsTests : TestSession
    {
        [Fact]
        public void CopyBudget_AfterAnOk_SendsTheShownBudgetWithTheChosenYearsFigures()
        {
            var sales = new DOFinAccountGL { AccountID = 1, AccountCode = "4000", Name = "Sales", IsActive = true };
            // Rent has no saved budget, so the copy gives it a zero total, as the first assert
            // after the copy shows.
            var rent = new DOFinAccountGL { AccountID = 2, AccountCode = "6000", Name = "Rent", IsActive = true, SortNumber = 1 };
            Server.Store.Table<DOFinAccountGL>().AddRange(new[] { sales, rent });
            var forecast = new DOLookupExternal { LookupID = 1, Collection = LookupExternal.BudgetLookupType, Description = "Forecast", IsActive = true };
            // The one branch lookup from the start data. The saved budget and the shown budget
            // both use it with the same budget type, so only their years differ.
            var branch = Server.Store.Table<DOLookupExternal>().Single(l => l.Collection == LookupExternal.Branches);
            Server.Store.Table<DOLookupExternal>().Add(forecast);
            // The source budget: Period1 100 plus Period12 50 makes Total 150, the figure expected
            // for account 4000 after the copy.
            Server.Store.Table<DOFinAccountBudget>().Add(new DOFinAccountBudget
            {
                AccountBudgetID = 1, AccountID = 1, Account = sales, FinancialYear = new DateTime(2025, 4, 1), BudgetType = forecast, Branch = branch,
                Period1 = 100, Period12 = 50, Total = 150
            });
            // Built before the command so the copy's mediator message is caught; Budgets stays
            // null until one arrives.
            var sink = new BudgetResultSink();
            var vm = new FinCopyBudgetViewModel
            {
                CurrentBudget = new DOFinAccountBudget { FinancialYear = new DateTime(2026, 4, 1), BudgetType = forecast, Branch = branch },
                SelectedBudgetType = forecast
            };
            // The source year starts one year before the shown budget's, which is the saved
            // budget's year, so the saved figures are the ones copied.
            Assert.Equal(2025, vm.SelectedYear);

            // A Cancel answer to the replace question stops the copy, so no message reaches the
            // sink.
            MessageBox.Answers.Enqueue(CustomDialogResults.Cancel);
            Run(vm, vm.InitialCopyBudgetCommand);
            Assert.Null(sink.Budgets);
            Assert.StartsWith("Replace the budget for", MessageBox.Shown.Last());

            // No answer is queued this time. The results show the copy went through: both accounts
            // are sent, and every budget is moved to the shown budget's year.
            Run(vm, vm.InitialCopyBudgetCommand);
            Assert.Equal(new[] { "4000:150", "6000:0" }, sink.Budgets.Select(b => b.Account.AccountCode + ":" + b.Total));
            Assert.All(sink.Budgets, b => Assert.Equal(2026, b.FinancialYear.Year));
        }
    }

    public class AccountBudgetAndBalanceTests : FinancialSetupSession
    {
        [Fact]
        public void AccountBalances_ShowTheAccountsBalanceOfEachYear()
        {
            Server.Store.Table<DOFinAccountBalance>().AddRange(new[]
            {
                new DOFinAccountBalance { AccountID = 1, FinancialYear = new DateTime(2024, 4, 1) },
                new DOFinAccountBalance { AccountID = 1, FinancialYear = new DateTime(2025, 4, 1) },
                new DOFinAccountBalance { AccountID = 2, FinancialYear = new DateTime(2026, 4, 1) }
            });
            var vm = new FinAccountBalancesViewModel(new DOFinAccountGL { AccountID = 1 });
            // The branch list opens with the all-branches entry, ahead of the start data's single
            // branch.
            Assert.Equal(new[] { "** All **", "Head Office" }, vm.Branches.Select(b => b.Description));

            // Account 1 has rows for the first two years only. The third year's row belongs to
            // account 2, so the next-year balance stays null.
            Assert.Equal(2024, vm.AccountBalancePreviousYear.FinancialYear.Year);
            Assert.Equal(2025, vm.AccountBalanceCurrentYear.FinancialYear.Year);
            Assert.Null(vm.AccountBalanceNextYear);
        }

        [Fact]
        public void SingleAccountBudget_ShowsTheAccountsSavedBudget_OrANewOne()
        {
            var forecast = new DOLookupExternal { LookupID = 1, Collection = LookupExternal.BudgetLookupType, Description = "Forecast", IsActive = true };
            Server.Store.Table<DOLookupExternal>().Add(forecast);
            Server.Store.Table<DOFinAccountBudget>().Add(new DOFinAccountBudget { AccountBudgetID = 1, AccountID = 1, Account = new DOFinAccountGL { AccountID = 1 }, FinancialYear = new DateTime(2025, 4, 1), BudgetType = forecast,
                Branch = Server.Store.Table<DOLookupExternal>().Single(l => l.Collection == LookupExternal.Branches), Total = 1200 });
            var vm = new FinSingleAccountBudgetViewModel { SelectedBudgetType = forecast };

            // After AccountGL is assigned, Budget holds the saved row for that account and the
            // budget type set in the initializer: Total 1200.
            vm.AccountGL = new DOFinAccountGL { AccountID = 1 };
            Assert.Equal(1200, vm.Budget.Total);

            var vm2 = new FinSingleAccountBudgetViewModel { SelectedBudgetType = forecast };
            vm2.AccountGL = new DOFinAccountGL { AccountID = 2 };
            // Account 2 has no saved budget, so a new one comes back with ID 0, the account's ID
            // and a zero total. The boxed values are compared by type as well, hence 0.0 for the
            // double total.
            Assert.Equal(new object[] { 0, 2, 0.0 }, new object[] { vm2.Budget.AccountBudgetID, vm2.Budget.AccountID, vm2.Budget.Total });
        }

        [Fact]
        public void AccountBalances_AreThoseOfThePostedJournals()
        {
            // Journal dates are set relative to the session's financial-year start, so the
            // grouping into periods holds whatever that year is.
            DateTime year = Server.Store.Table<Infusion.DataObjects.Transient.DOApplicationSettingContext>().Single().System_FinancialYear;
            // Account 1 gets 100 the day before the year (opening), 40 three days in (period 1)
            // and -15 two months in (period 3). Account 2's 99 must not appear.
            Server.Store.Table<DOFinJournal>().AddRange(new[]
            {
                new DOFinJournal { JournalID = 1, AccountID = 1, JournalDate = year.AddDays(-1), Amount = 100 },
                new DOFinJournal { JournalID = 2, AccountID = 1, JournalDate = year.AddDays(3), Amount = 40 },
                new DOFinJournal { JournalID = 3, AccountID = 1, JournalDate = year.AddMonths(2), Amount = -15 },
                new DOFinJournal { JournalID = 4, AccountID = 2, JournalDate = year.AddDays(3), Amount = 99 }
            });
            var vm = new FinAccountBalancesViewModel(new DOFinAccountGL { AccountID = 1 });
            Assert.Equal("** All **", vm.Branches[0].Description);

            DOFinAccountBalance current = vm.AccountBalanceCurrentYear;
            // Traced: the opening balance is 100; the periods are 40, 0 and -15; the total is 40 -
            // 15 = 25; the closing balance is 100 + 25 = 125.
            Assert.Equal(new[] { 100d, 40, 0, -15, 25, 125 }, new[] { current.OpeningBalance, current.Period1, current.Period2, current.Period3, current.Total, current.ClosingBalance });
            // The pre-year 100 is the previous year's movement, and the current closing 125
            // carries forward as next year's opening.
            Assert.Equal(100, vm.AccountBalancePreviousYear.Total);
            Assert.Equal(125, vm.AccountBalanceNextYear.OpeningBalance);
        }
    }

    /// <summary>Stands where the budget screen takes the copied budget.</summary>
    public class BudgetResultSink
    {
        /// <summary>
        /// Null until the mediator delivers a copy result; a later result overwrites an earlier
        /// one.
        /// </summary>
        public List<DOFinAccountBudget> Budgets;

        public BudgetResultSink()
        {
            // Registering lets the mediator find Copied through its MediatorMessageSink attribute.
            Mediator.Instance.Register(this);
        }

        [MediatorMessageSink("Financial.CopyBudgetResult")]
        private void Copied(List<DOFinAccountBudget> budgets)
        {
            Budgets = budgets;
        }
    }
}
