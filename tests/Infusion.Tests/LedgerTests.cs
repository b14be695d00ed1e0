using System;
using System.Collections.Generic;
using System.Linq;
using Cinch;
using Infusion.CommonUtilities;
using Infusion.DataObjects;
using Infusion.DataObjects.Customers;
using Infusion.DataObjects.Financials;
using Infusion.DataObjects.Reporting;
using Infusion.DataObjects.Transient;
using Infusion.ViewModels;
using Xunit;

namespace Infusion.Tests
{
    public class LedgerTests : TestSession
    {
        private void Post(int accountID, DateTime datePosted, long auditNum)
        {
            var ledger = Server.Store.Table<DOFinJournal>();
            // Taking JournalID from the count keeps each posting's ID unique. Every posting debits
            // 10.
            ledger.Add(new DOFinJournal { JournalID = ledger.Count + 1, AccountID = accountID, DatePosted = datePosted, AuditNum = auditNum, Debit = 10 });
        }

        [Fact]
        public void AccountTransactions_ShowThoseOfTheAccountPostedUpToTheEndDate_OrAll()
        {
            Post(7, new DateTime(2026, 3, 10), 1);
            Post(7, new DateTime(2026, 5, 1), 2);
            // Account 8's posting has the same date but must not appear for account 7.
            Post(8, new DateTime(2026, 3, 10), 1);
            var vm = new FinAccountTransactionsViewModel(new DOFinAccountGL { AccountID = 7 });

            // The list reloads in the background when EndDate changes, so the test waits for it.
            AwaitBackground(() => vm.EndDate = new DateTime(2026, 3, 31));
            // 31 March includes the 10 March posting but not the 1 May one.
            Assert.Equal(new long[] { 1 }, vm.Transactions.Select(t => t.AuditNum));

            // ShowAll ignores the end date.
            AwaitBackground(() => vm.ShowAll = true);
            Assert.Equal(new long[] { 1, 2 }, vm.Transactions.Select(t => t.AuditNum));
        }

        [Fact]
        public void AccountTransactions_History_PreviewsTheTransactionsAuditNumber_WhenItHasOne()
        {
            // The history preview looks up the report by this file name and uses its single
            // parameter set.
            Server.Store.Table<DOReport>().Add(new DOReport { ReportID = 1, FileName = "Admin.TransactionHistory", DefaultTitle = "Transaction History",
                Parameters = new List<DOReportParameter>(), ParameterSets = new List<DOParameterSet> { new DOParameterSet { ParameterSetID = 1 } } });
            var vm = new FinAccountTransactionsViewModel(new DOFinAccountGL { AccountID = 7 });

            vm.SelectedTransaction = new DOFinJournal { AccountID = 7 };
            // With no audit number there is no history, so the command is disabled.
            Assert.False(vm.TransactionHistoryCommand.CanExecute(null));

            vm.SelectedTransaction = new DOFinJournal { AccountID = 7, AuditNum = 42 };
            Run(vm, vm.TransactionHistoryCommand);
            var viewer = (ReportViewerViewModel)Visualizer.Opened.Last(o => o.Key == "Common.ReportViewerView").Value;
            Assert.Contains("AuditNum: 42", viewer.ReportDocument.Pages.Single());
        }

        [Fact]
        public void BudgetAddPercentage_SendsThePercentageForTheSelectedOrAllAccounts_AndCloses()
        {
            var budgets = new PercentageSink();
            // 0.25 is sent as "S25": S for the selected accounts (A for all), then the percentage
            // × 100.
            var vm = new FinBudgetAddPercentageViewModel { Percentage = 0.25 };

            Assert.Equal(true, Run(vm, vm.AddPercentageCommand));
            Assert.Equal("S25", budgets.Result);

            vm.IsAllGLAccounts = true;
            Run(vm, vm.AddPercentageCommand);
            Assert.Equal("A25", budgets.Result);
        }

        [Fact]
        public void JournalBatch_BatchCodeMustBeGiven()
        {
            var vm = new FinJournalBatchAddEditViewModel();

            Assert.Equal("Batch Code cannot be empty.", vm.BatchCode.GetBrokenRules().Single().Description);
            vm.BatchCode.DataValue = "JB1";
            Assert.True(vm.BatchCode.IsValid);
        }

        /// <summary>The account screen that "Financial.AccountAdd" opens builds its notes panel with PresentationFramework: its save is followed through the code.</summary>
        [Fact]
        public void CreateAndEditAccount_FromTheRibbon_SendWhatTheMainWindowOpensTheScreensBy()
        {
            var sink = new AccountMessageSink();
            var ribbon = new RibbonMenuViewModel();

            Run(ribbon, ribbon.FinCreateAccountCommand);
            // The main window opens the account screen from the payload {true, null, null}.
            Assert.Equal(new object[] { true, null, null }, sink.AccountAdd);

            Run(ribbon, ribbon.FinAddEditAccountCommand);
            // The search screen is asked for with openNewView true.
            Assert.True(sink.AccountSearch);
        }

        /// <summary>
        /// The account screen's add (its mode and view type) builds its notes panel with PresentationFramework and uses a
        /// Dispatcher overload Mono lacks: this is what it does for a new account (the kind FinObjectTypes[6]) and its save;
        /// then the account opened as the main window's edit opens it, and the list the opening-year screen starts from.
        /// </summary>
        [Fact]
        public void NewAccount_IsActiveAndPostable_WithItsTransactionsAndBalances()
        {
            var financial = Session.CurrentClientHelper.ClientFinancial;
            var vm = new FinAccountViewModel();
            DOFinAccountGL account = SaveNewExpenseAccount(vm, "6100");

            // Reloaded from the server so the view model holds the saved account.
            vm.AccountGL = financial.GetGLAccount(account.AccountID);
            Assert.True(vm.TransactionsVisible && vm.BalancesVisible);
            // The new account is already listed for opening balances, though it has no balance
            // yet.
            Assert.Equal("6100", financial.GetOpeningBalanceFinancialAccounts(new DateTime(2026, 4, 1), 0).Single().AccountCode);
        }

        /// <summary>The account opened as above, on its Budget tab over the start data's budget types.</summary>
        [Fact]
        public void BudgetTab_ShowsTheAccountsMainBudget()
        {
            var vm = new FinAccountViewModel();
            DOFinAccountGL account = SaveNewExpenseAccount(vm, "6100");
            // Uses the first budget type and the only branch of the start data.
            Server.Store.Table<DOFinAccountBudget>().Add(new DOFinAccountBudget { AccountBudgetID = 1, AccountID = account.AccountID, Account = account, FinancialYear = new DateTime(2026, 4, 1),
                BudgetType = Server.Store.Table<DOLookupExternal>().FirstOrDefault(l => l.Collection == LookupExternal.BudgetTypes),
                Branch = Server.Store.Table<DOLookupExternal>().Single(l => l.Collection == LookupExternal.Branches), Total = 1200 });
            vm.AccountGL = Session.CurrentClientHelper.ClientFinancial.GetGLAccount(account.AccountID);

            vm.CurrentTab = FinAccountViewModel.AccountTabs.Budget;
            // "Main" is that budget type's description, and the total is the stored 1200.
            Assert.Equal(new object[] { "Main", 1200d }, new object[] { vm.FinBudgetsVM.Budget.BudgetType.Description, vm.FinBudgetsVM.Budget.Total });
        }

        /// <summary>
        /// The chart builds its list through a Dispatcher overload Mono lacks: New or Duplicate on its last account sends a new
        /// account with ID -1 as the nearest, and the main window's add or duplicate asks for the new sort number with the two
        /// (followed through the code).
        /// </summary>
        [Fact]
        public void NewAccount_OnTheChartsLastAccount_SortsAfterIt()
        {
            Server.Store.Table<DOFinAccountGL>().Add(new DOFinAccountGL { AccountID = 7, AccountCode = "6000", IsActive = true, SortNumber = 4 });
            var financial = Session.CurrentClientHelper.ClientFinancial;
            DOFinAccountGL nearest = financial.CreateGLAccount();
            // The chart sends the nearest account with ID -1, as it does for its last account.
            nearest.AccountID = -1;

            // The new sort number comes after the last account's 4.
            Assert.True(financial.GetNewSortNumber(7, nearest.AccountID) > 4);
        }

        /// <summary>A group as the main window's edit opens it (its save, where the group gets its hidden total, builds the notes panel: followed through the code).</summary>
        [Fact]
        public void AccountScreen_TakesAGLGroupForItsGroup()
        {
            DOLookupInternal kind = Session.CurrentClientHelper.ClientLookup.GetLookupInternalsCached(LookupInternal.DOFinAccountGLfinObjectType).Single(k => k.Description == "GL Group");
            var vm = new FinAccountViewModel { AccountGL = new DOFinAccountGL { FinObjectType = kind, Children = new List<DOFinAccountGL> { new DOFinAccountGL(), new DOFinAccountGL() } } };

            // For a GL Group with children, CanControlTotalingAccount is false.
            Assert.False(vm.CanControlTotalingAccount);
        }

        /// <summary>
        /// The opening-balance screens start their account list through a Dispatcher overload Mono lacks: this is what the
        /// program's balance grid does there once a balance is edited (CreateOpenBalanceJournal's call) at the branch the
        /// screen selects first, then the screen's save.
        /// </summary>
        [Fact]
        public void OpeningBalance_EditedOnAnAccount_IsPostedTheDayBeforeTheYear()
        {
            Server.Store.Table<DOFinAccountGL>().Add(new DOFinAccountGL { AccountID = 7, AccountCode = "3000", Name = "Capital", IsActive = true, AccountTypeID = FinancialAccountType.Capital });
            var financial = Session.CurrentClientHelper.ClientFinancial;
            int branchID = Session.CurrentClientHelper.ClientLookup.GetLookupExternalsCached(LookupExternal.BranchList, false)[0].LookupID;
            // The capital account is the only one listed.
            DOFinAccountGLResult row = financial.GetOpeningBalanceFinancialAccounts(new DateTime(2026, 4, 1), branchID).Single();
            // A credit opening balance of 5000.
            row.AdjustedOpeningBalance = -5000;
            bool needDefaultControl;

            // The year runs from 1 April 2026 to 31 March 2027, and no journals exist yet.
            List<DOFinJournal> journals = financial.CreateOpenBalanceJournal(row, new DateTime(2026, 4, 1), new DateTime(2027, 3, 31), new List<DOFinJournal>(), out needDefaultControl, branchID);
            financial.SaveFinJournalsWithValidate(journals);

            DOFinJournal posted = Server.Store.Table<DOFinJournal>().Single();
            // The negative amount is posted as a 5000 credit on 31 March 2026, the day before the
            // year, at the branch taken from the lookup.
            Assert.Equal(new object[] { 7, -5000d, 5000d, new DateTime(2026, 3, 31), 371 }, new object[] { posted.AccountID, posted.Amount, posted.Credit, posted.JournalDate, posted.BranchID });
            // Listing again shows the saved balance as the opening balance.
            Assert.Equal(-5000, financial.GetOpeningBalanceFinancialAccounts(new DateTime(2026, 4, 1), branchID).Single().OpeningBalance);
        }

        /// <summary>The closing-stock account 1300 and the default purchases account 5100, listed on the opening-balance screen or not.</summary>
        private void AddClosingStockAndPurchasesAccounts(bool purchasesListed)
        {
            // purchasesListed sets whether 5100 is active, and only active accounts are listed for
            // opening balances.
            Server.Store.Table<DOFinAccountGL>().AddRange(new[]
            {
                new DOFinAccountGL { AccountID = 1, AccountCode = "1300", IsActive = true, AccountTypeID = FinancialAccountType.Summary, FinObjectTypeID = FinancialObjectType.InventoryNominal },
                new DOFinAccountGL { AccountID = 2, AccountCode = "5100", IsActive = purchasesListed, AccountTypeID = FinancialAccountType.Cost }
            });
            // Points the default purchases link at 5100, where the closing stock's contra goes.
            Server.Store.Table<DOApplicationSettingContext>().Single().Financials_CtlLnkDefaultPurchases = 2;
        }

        /// <summary>
        /// The year screen's listing read, each row given its balance through the grid's CreateOpenBalanceJournal call, then the
        /// screen's save; the balances the listing showed.
        /// </summary>
        private double[] EnterOpeningBalances(Func<DOFinAccountGLResult, double> balance)
        {
            var financial = Session.CurrentClientHelper.ClientFinancial;
            var journals = new List<DOFinJournal>();
            bool needDefaultControl;
            List<DOFinAccountGLResult> rows = financial.GetOpeningBalanceFinancialAccounts(new DateTime(2026, 4, 1), 371);
            foreach (DOFinAccountGLResult row in rows)
            {
                row.AdjustedOpeningBalance = balance(row);
                // The list built so far is passed in and the returned list kept, so a row edited
                // again replaces its earlier journals.
                journals = financial.CreateOpenBalanceJournal(row, new DateTime(2026, 4, 1), new DateTime(2027, 3, 31), journals, out needDefaultControl, 371);
            }
            financial.SaveFinJournalsWithValidate(journals);
            // OpeningBalance is what the listing read, not the edited values.
            return rows.Select(r => r.OpeningBalance).ToArray();
        }

        /// <summary>The ledger's balance of each account.</summary>
        private double[] LedgerBalances(params int[] accountIDs)
        {
            return accountIDs.Select(a => Server.Store.Table<DOFinJournal>().Where(j => j.AccountID == a).Sum(j => j.Amount)).ToArray();
        }

        /// <summary>The same path as above for the closing-stock account, edited twice before the save, with the default purchases link set.</summary>
        [Fact]
        public void OpeningBalance_OfAClosingStockAccount_IsJournaledAgainstTheDefaultPurchasesAccount()
        {
            // 5100 is inactive, so only 1300 is listed.
            AddClosingStockAndPurchasesAccounts(purchasesListed: false);
            var financial = Session.CurrentClientHelper.ClientFinancial;
            DOFinAccountGLResult row = financial.GetOpeningBalanceFinancialAccounts(new DateTime(2026, 4, 1), 371).Single();
            var journals = new List<DOFinJournal>();
            bool needDefaultControl;

            foreach (double balance in new[] { 900d, 950d })
            {
                row.AdjustedOpeningBalance = balance;
                journals = financial.CreateOpenBalanceJournal(row, new DateTime(2026, 4, 1), new DateTime(2027, 3, 31), journals, out needDefaultControl, 371);
            }
            financial.SaveFinJournalsWithValidate(journals);

            // The second edit replaces the first: 950 on the stock and -950 on purchases, not
            // 1850.
            Assert.Equal(new[] { 950d, -950d }, LedgerBalances(1, 2));
        }

        /// <summary>The same path: the closing stock's balance, then that of the default purchases account, its contra's account.</summary>
        [Fact]
        public void OpeningBalance_OfThePurchasesAccount_EditedAfterTheClosingStock_KeepsTheStocksContra()
        {
            AddClosingStockAndPurchasesAccounts(purchasesListed: true);

            EnterOpeningBalances(row => row.AccountID == 1 ? 950 : 50);

            // Purchases carries the stock's contra of -950 plus its own 50, giving -900.
            Assert.Equal(new[] { 950d, -900d }, LedgerBalances(1, 2));
        }

        /// <summary>
        /// The same path, saved, with capital 3000 balancing what the screen totals (the stock's contra goes to purchases); then
        /// the screen reopened: its listing read again, purchases and capital edited and saved.
        /// </summary>
        [Fact]
        public void OpeningBalances_Reopened_ListWhatWasEntered_SoAnEditKeepsTheLedgerBalanced()
        {
            AddClosingStockAndPurchasesAccounts(purchasesListed: true);
            Server.Store.Table<DOFinAccountGL>().Add(new DOFinAccountGL { AccountID = 3, AccountCode = "3000", IsActive = true, AccountTypeID = FinancialAccountType.Capital });
            // Indexed by AccountID - 1 as stock, purchases, capital. With the stock's contra the
            // ledger nets to zero: 950 - 950 + 750 - 750.
            var entered = new[] { 950d, 750d, -750d };
            var edited = new[] { 950d, 700d, -700d };

            EnterOpeningBalances(row => entered[row.AccountID - 1]);
            // The reopened listing shows the first entries, so the second save has to post only
            // the differences.
            Assert.Equal(entered, EnterOpeningBalances(row => edited[row.AccountID - 1]));

            // Purchases is -950 + 700 = -250, and 950 - 250 - 700 = 0.
            Assert.Equal(new[] { 950d, -250d, -700d }, LedgerBalances(1, 2, 3));
        }

        /// <summary>
        /// The closing stock link chosen on the financial setup's control links and saved; then the conversion screen's call for an
        /// edited closing-stock balance (its list starts as the year screen's does, see above).
        /// </summary>
        [Fact]
        public void ConversionBalance_OfAClosingStockAccount_NeedsOnlyTheClosingStockLinkTheControlLinksSet()
        {
            // 5200 is inactive but can still be chosen as the closing stock link.
            Server.Store.Table<DOFinAccountGL>().AddRange(new[]
            {
                new DOFinAccountGL { AccountID = 1, AccountCode = "1300", IsActive = true, AccountTypeID = FinancialAccountType.Asset, FinObjectTypeID = FinancialObjectType.InventoryNominal },
                new DOFinAccountGL { AccountID = 2, AccountCode = "5200", AccountTypeID = FinancialAccountType.COGS }
            });
            var setup = new FinSetupViewModel { FinSettingTab = FinSetupViewModel.FinSettingTabs.ControlLinks };
            setup.FinControlLinksVM.DefaultClosingStockAccountObject = setup.FinControlLinksVM.GLAccounts.Single(a => a.AccountID == 2);
            Run(setup, setup.SaveCommand);
            var financial = Session.CurrentClientHelper.ClientFinancial;
            DOFinAccountGLResult row = financial.GetOpeningBalanceFinancialAccounts(new DateTime(2025, 10, 15), 371).Single();
            row.AdjustedOpeningBalance = 950;
            bool needClosingStockLink;

            // Posted the day before the conversion date.
            financial.CreateOpenConversionJournals(row, new DateTime(2025, 10, 14), new List<DOFinJournal>(), out needClosingStockLink, 371);

            // The saved closing stock link is enough, so no other link is asked for.
            Assert.False(needClosingStockLink);
        }

        /// <summary>
        /// The account screen's save (followed through the code, see above) hands the chart the saved account; the chart lists one
        /// of Version 1 anew and takes another as an edit of its listed row (it builds its list through a Dispatcher overload Mono
        /// lacks: followed through the code).
        /// </summary>
        [Fact]
        public void SavedAccount_ComesBackToTheChartAsNewOnlyFromItsFirstSave()
        {
            DOFinAccountGL account = SaveNewExpenseAccount(new FinAccountViewModel(), "6100");

            // The first save gives Version 1, and each further save adds one.
            Assert.Equal(1, account.Version);
            Assert.Equal(2, Session.CurrentClientHelper.ClientFinancial.SaveGLAccount(account).Version);
        }

        /// <summary>The account opened as above, on its Budget tab, its periods entered, then the budget calls of its save for a year with no budgets yet.</summary>
        [Fact]
        public void BudgetTab_Save_StoresTheBudgetWithTheTotalOfItsPeriods()
        {
            var financial = Session.CurrentClientHelper.ClientFinancial;
            var vm = new FinAccountViewModel();
            vm.AccountGL = financial.GetGLAccount(SaveNewExpenseAccount(vm, "6000").AccountID);
            vm.CurrentTab = FinAccountViewModel.AccountTabs.Budget;
            DOFinAccountBudget budget = vm.FinBudgetsVM.Budget;
            budget.Period1 = 1000;
            budget.Period2 = 1100;
            budget.Period3 = 1250;

            // The year's empty budgets for this type and branch, with this account's budget put in
            // its place.
            List<DOFinAccountBudget> budgets = financial.GetEmptyAccountBudgets(budget.FinancialYear, budget.BudgetType, budget.Branch);
            budgets[budgets.FindIndex(b => b.AccountID == budget.AccountID)] = budget;
            financial.SaveAllAccountBudgets(budgets);

            // 1000 + 1100 + 1250 = 3350.
            Assert.Equal(3350, Server.Store.Table<DOFinAccountBudget>().Single(b => b.AccountID == budget.AccountID).Total);
        }

        /// <summary>The year screen starts from this list (see above), asking with a financial year's start, and throws for a type its switch has no case for.</summary>
        [Fact]
        public void OpeningBalances_ListTheAccountsOfTheTypesBothScreensList()
        {
            Server.Store.Table<DOFinAccountGL>().AddRange(new[]
            {
                new DOFinAccountGL { AccountID = 1, AccountCode = "3000", IsActive = true, AccountTypeID = FinancialAccountType.Capital },
                new DOFinAccountGL { AccountID = 2, AccountCode = "5000", IsActive = true, AccountTypeID = FinancialAccountType.COGS },
                new DOFinAccountGL { AccountID = 3, AccountCode = "2300", IsActive = true, AccountTypeID = FinancialAccountType.Tax }
            });

            // Of these accounts, only the capital account is listed for a year start.
            Assert.Equal(new[] { "3000" }, Session.CurrentClientHelper.ClientFinancial.GetOpeningBalanceFinancialAccounts(new DateTime(2026, 4, 1), 0).Select(a => a.AccountCode));
        }

        /// <summary>
        /// The year screen asks with a financial year's start and lists a cost account and the closing-stock (summary, inventory
        /// nominal) account; the conversion screen asks with its conversion date and lists cost of goods sold (see above).
        /// </summary>
        [Fact]
        public void OpeningBalances_ListTheAccountsOfTheTypesTheAskingScreenHandles()
        {
            Server.Store.Table<DOFinAccountGL>().AddRange(new[]
            {
                new DOFinAccountGL { AccountID = 1, AccountCode = "1300", IsActive = true, AccountTypeID = FinancialAccountType.Summary, FinObjectTypeID = FinancialObjectType.InventoryNominal },
                new DOFinAccountGL { AccountID = 2, AccountCode = "5100", IsActive = true, AccountTypeID = FinancialAccountType.Cost },
                new DOFinAccountGL { AccountID = 3, AccountCode = "5000", IsActive = true, AccountTypeID = FinancialAccountType.COGS }
            });
            Server.Store.Table<DOApplicationSettingContext>().Single().System_ConversionDate = new DateTime(2025, 10, 15);
            var financial = Session.CurrentClientHelper.ClientFinancial;

            // Asked with a year start, the stock and cost accounts are listed but not COGS.
            Assert.Equal(new[] { "1300", "5100" }, financial.GetOpeningBalanceFinancialAccounts(new DateTime(2025, 4, 1), 371).Select(a => a.AccountCode));
            // Asked with the conversion date, only COGS is listed.
            Assert.Equal(new[] { "5000" }, financial.GetOpeningBalanceFinancialAccounts(new DateTime(2025, 10, 15), 371).Select(a => a.AccountCode));
        }
    }

    public class FinanceChargesTests : TestSession
    {
        private static readonly DateTime BalancesDate = new DateTime(2026, 3, 31);

        public FinanceChargesTests()
        {
            // Customers with System charges use this 2% rate.
            Server.Store.Table<DOApplicationSettingContext>().Single().Customers_DefaultOverdueInterestRate = 2;
        }

        private void AddCustomer(int id, CustomerFinanceCharges charges, decimal rate, decimal current, decimal period1, decimal period2)
        {
            Server.Store.Table<DOCustomer>().Add(new DOCustomer { CustomerID = id, FinanceChargesEnum = charges, FinanceChargeRate = rate });
            Server.Store.Table<DOCustomerBalances>().Add(new DOCustomerBalances
            {
                CustomerID = id,
                BalanceDate = BalancesDate,
                BalanceCurrent = current,
                BalancePeriod1 = period1,
                BalancePeriod2 = period2
            });
        }

        private static FinanceChargesDetailsViewModel Open(int accountFrom, int accountTo, Month minimumAge, bool includeCreditBalances)
        {
            FinanceChargesDetailsViewModel vm = null;
            // Loading runs in the background. A range of 0 to 0 takes every account, as the tests
            // below show.
            AwaitBackground(() => vm = new FinanceChargesDetailsViewModel(accountFrom, accountTo, null, null, 0, 0, 0, minimumAge, includeCreditBalances, BalancesDate));
            return vm;
        }

        [Fact]
        public void FinanceCharges_ListTheOverdueCustomersOfTheRange_WithTheChargeAtTheirRate()
        {
            AddCustomer(1, CustomerFinanceCharges.System, 0, 100, 200, 0);
            AddCustomer(2, CustomerFinanceCharges.Optional, 5, 0, 100, 300);
            AddCustomer(3, CustomerFinanceCharges.System, 0, 100, 0, 0);
            AddCustomer(4, CustomerFinanceCharges.System, 0, 0, 500, 0);

            var vm = Open(1, 3, Month.Period1, false);

            // Customer 4 is outside the range 1 to 3, and customer 3 has only a current balance.
            Assert.Equal(new[] { 1, 2 }, vm.Customers.Select(c => c.CustomerID));
            // 200 × 2% = 4, and (100 + 300) × 5% = 20.
            Assert.Equal(new[] { 4m, 20m }, vm.Customers.Select(c => c.FinanceChargeDue));
            // Current plus overdue: 100 + 200 = 300 and 0 + 100 + 300 = 400.
            Assert.Equal(new[] { 300m, 400m }, vm.Customers.Select(c => c.OutstandingBalance));
        }

        [Fact]
        public void FinanceCharges_LeaveOutBalancesYoungerThanTheMinimumAge_AndSetACurrentCreditAgainstTheOverdue()
        {
            AddCustomer(1, CustomerFinanceCharges.System, 0, 0, 100, 0);
            AddCustomer(2, CustomerFinanceCharges.System, 0, -50, 0, 100);

            var vm = Open(0, 0, Month.Period2, false);

            // Customer 1's 100 is only one period old, which is younger than Period2.
            Assert.Equal(new[] { 2 }, vm.Customers.Select(c => c.CustomerID));
            // The -50 current credit is set against the 100 overdue, leaving 50, and 50 × 2% = 1.
            Assert.Equal(50m, vm.Customers.Single().OverdueBalance);
            Assert.Equal(1m, vm.Customers.Single().FinanceChargeDue);
        }

        [Fact]
        public void FinanceCharges_TagAll_AfterAYes_TotalsTheCharges_AndUnTagAllClearsThem()
        {
            AddCustomer(1, CustomerFinanceCharges.System, 0, 0, 200, 0);
            AddCustomer(2, CustomerFinanceCharges.Optional, 5, 0, 100, 0);
            var vm = Open(0, 0, Month.Period1, false);

            // Answering No leaves everything untagged.
            MessageBox.Answers.Enqueue(CustomDialogResults.No);
            Run(vm, vm.TagAllCommand);
            Assert.Equal(0m, vm.TaggedTotal);

            Run(vm, vm.TagAllCommand);
            // 200 × 2% + 100 × 5% = 4 + 5 = 9.
            Assert.Equal(9m, vm.TaggedTotal);
            Assert.All(vm.Customers, c => Assert.True(c.HasFinanceCharge));

            Run(vm, vm.UnTagAllCommand);
            Assert.Equal(0m, vm.TaggedTotal);
            Assert.All(vm.Customers, c => Assert.False(c.HasFinanceCharge));
        }

        [Fact]
        public void FinanceCharges_TagByDollar_TagsTheChargesOfAtLeastTheValue()
        {
            AddCustomer(1, CustomerFinanceCharges.System, 0, 0, 200, 0);
            AddCustomer(2, CustomerFinanceCharges.Optional, 5, 0, 100, 0);
            var vm = Open(0, 0, Month.Period1, false);

            Run(vm, vm.TagByDollarCommand);
            vm.TagByDollarValue = 5;

            // Only the charge of 5 is at least 5, and the charge of 4 is not.
            Assert.Equal(new[] { false, true }, vm.Customers.Select(c => c.HasFinanceCharge));
            Assert.Equal(5m, vm.TaggedTotal);
        }
    }

    /// <summary>Stands where the budgets screen listens for the percentage to add.</summary>
    public class PercentageSink
    {
        public string Result;

        public PercentageSink()
        {
            Mediator.Instance.Register(this);
        }

        [MediatorMessageSink("Financial.AddPercentageResult")]
        private void AddPercentage(string result)
        {
            Result = result;
        }
    }

    public class AccountMessageSink
    {
        public object[] AccountAdd;
        public bool AccountSearch;

        public AccountMessageSink()
        {
            Mediator.Instance.Register(this);
        }

        [MediatorMessageSink("Financial.AccountAdd")]
        private void Add(object[] items)
        {
            AccountAdd = items;
        }

        [MediatorMessageSink("Financial.AccountSearchSimple2")]
        private void Search(bool openNewView)
        {
            AccountSearch = openNewView;
        }
    }
}
