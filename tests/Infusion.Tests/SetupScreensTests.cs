using System;
using System.Collections.Generic;
using System.Linq;
using Infusion.CommonUtilities;
using Infusion.DataObjects;
using Infusion.DataObjects.Financials;
using Infusion.DataObjects.Reporting;
using Infusion.ViewModels;
using Xunit;

namespace Infusion.Tests
{
    public class SetupScreensTests : FinancialSetupSession
    {
        /// <summary>
        /// New IDs are table.Count + 1 at each add. They stay unique only while the rows already
        /// there are numbered 1 to Count with no gaps. For example, a table holding one seeded row
        /// gives "Auckland" the ID 2.
        /// </summary>
        private void AddLookups(LookupExternal collection, params string[] descriptions)
        {
            var table = Server.Store.Table<DOLookupExternal>();
            foreach (string description in descriptions)
                table.Add(new DOLookupExternal { LookupID = table.Count + 1, Collection = collection, Description = description, IsActive = true });
        }

        [Fact]
        public void FinancialSetup_Save_KeepsTheSettingsAndNamesTheTaxInTheReports()
        {
            // The report starts with the old tax name in its "TaxName" parameter, so the save must
            // rewrite the parameter's value, not just add one.
            Server.Store.Table<DOReport>().Add(new DOReport { ReportID = 1, Parameters = new List<DOReportParameter> { new DOReportParameter { Code = "TaxName", Value = "GST" } } });
            var vm = new FinSetupViewModel();
            // The edit goes to the client's settings, but the checks read the stored ones. They
            // pass only if the save carried the value across.
            ClientSettings.Financials_TaxName = "VAT";

            Assert.Equal(true, Run(vm, vm.SaveCommand));
            Assert.Equal("VAT", Settings.Financials_TaxName);
            Assert.Equal("VAT", Server.Store.Table<DOReport>().Single(r => r.ReportID == 1).Parameters.Single().Value);
        }

        [Fact]
        public void FinancialSetup_TaxTab_ShowsTheNextReturnDue()
        {
            // Worked example: last close-off 31 Aug 2025 with frequency 2 puts the next return two
            // months on, on 31 Oct 2025.
            Settings.Financials_LastTaxCloseOff = new DateTime(2025, 8, 31);
            Settings.Financials_TaxReturnFrequency = 2;
            var vm = new FinSetupViewModel { FinSettingTab = FinSetupViewModel.FinSettingTabs.TaxGroups };

            Assert.Equal(new DateTime(2025, 10, 31), vm.NextTaxReturnDue);
        }

        [Fact]
        public void Branches_ListTheBranches_TwoOrMoreTurnBranchesOn()
        {
            // "Head Office" is not added here, so it comes from the session's starting data. One
            // more row makes two branches, which turns branches on and hides the activation
            // prompt.
            AddLookups(LookupExternal.Branches, "Auckland");
            var vm = new FinManageBranchesViewModel();

            Assert.Equal(new[] { "Head Office", "Auckland" }, vm.ManageBranchesVM.Lookups.Select(l => l.Description));
            Assert.True(ClientSettings.Financials_BranchesActive);
            Assert.False(vm.ShowBranchActivation);
        }

        [Fact]
        public void BudgetTypes_AreTheBudgetList()
        {
            // "Main" is not added here, so it comes from the starting data, and the added type
            // follows it.
            AddLookups(LookupExternal.BudgetLookupType, "Forecast");
            var vm = new FinManageBudgetTypesViewModel();

            Assert.Equal(new[] { "Main", "Forecast" }, vm.ManageBudgetTypesVM.Lookups.Select(l => l.Description));
            Assert.Equal(LookupExternal.BudgetLookupType, vm.ManageBudgetTypesVM.LookupCollectionType);
        }

        [Fact]
        public void ControlLinks_ShowTheLinkedAccount_AChoiceLinksAnother()
        {
            Server.Store.Table<DOFinAccountGL>().AddRange(new[]
            {
                new DOFinAccountGL { AccountID = 1, AccountCode = "2200", Name = "GST Collected" },
                new DOFinAccountGL { AccountID = 2, AccountCode = "2210", Name = "GST Paid" }
            });
            // The setting holds the account's ID, not its code. Choosing another account writes
            // that account's ID back.
            ClientSettings.Financials_CtlLnkTaxIncome = 1;
            var vm = new FinControlLinksViewModel();
            Assert.Equal("2200", vm.TaxIncome.AccountCode);

            vm.TaxIncome = vm.GLAccounts.Single(a => a.AccountID == 2);
            Assert.Equal(2, ClientSettings.Financials_CtlLnkTaxIncome);
        }

        [Fact]
        public void CustomerSetup_Save_KeepsTheSettings_ItsListsAreTheCustomersLists()
        {
            AddLookups(LookupExternal.CustomerCustomerType, "Retail");
            AddLookups(LookupExternal.CustomerMarketingType, "Radio");
            var vm = new CustomerSetupViewModel();
            // Both tabs are opened before either list is read. Each list is expected to be filled
            // once its tab has been shown.
            vm.CustomerSetupTab = CustomerSetupViewModel.CustomerSetupTabs.CustomerTypes;
            vm.CustomerSetupTab = CustomerSetupViewModel.CustomerSetupTabs.MarketingTypes;
            Assert.Equal("Retail", vm.CustomerTypesLookupExtVM.Lookups.Last().Description);
            Assert.Equal("Radio", vm.MarketingTypesLookupExtVM.Lookups.Last().Description);

            ClientSettings.Customers_AgingNumDays = 45;
            Assert.Equal(true, Run(vm, vm.SaveCommand));
            Assert.Equal(45, Settings.Customers_AgingNumDays);
        }

        [Fact]
        public void ProductSetup_Save_KeepsTheSettings()
        {
            var vm = new ProductSetupViewModel();
            ClientSettings.Products_Price1 = 3;

            Assert.Equal(true, Run(vm, vm.SaveCommand));
            Assert.Equal(3, Settings.Products_Price1);
        }

        [Fact]
        public void FixedAssetSetup_DepartmentsAreTheCostCentres()
        {
            // Fixed-asset departments are read from the ltCostCentre collection, so a cost centre
            // shows up as a department.
            AddLookups(LookupExternal.ltCostCentre, "Sales");
            var vm = new FixedAssetSetupViewModel { FixedAssetSetupTab = FixedAssetSetupViewModel.FixedAssetSetupTabs.Departments };

            Assert.Equal("Sales", vm.DepartmentLookupExtVM.Lookups.Single().Description);
        }

        // The e-mail tab's constructor uses a Dispatcher overload Mono lacks: it is followed through the code.
        [Fact]
        public void SystemSetup_OnANewCompany_ItsLockoutTabSetsTheMasterDates()
        {
            var lockout = new SystemSetupViewModel().SystemLockoutDatesVM;

            // On a new company the lockout tab opens on the "Master" category. Its days setting is
            // stored as text, so 7 becomes "7".
            Assert.Equal("Master", lockout.SelectedCategory.Description);
            lockout.DaysBefore = 7;
            Assert.Equal("7", ClientSettings.System_MasterLockoutDateDaysBefore);
        }

        [Fact]
        public void CustomerSetup_DirectDebitsTab_ShowsTheDisplayTypesAfterTheNoneRow()
        {
            var vm = new CustomerSetupViewModel { CustomerSetupTab = CustomerSetupViewModel.CustomerSetupTabs.DirectDebits };

            // Neither expected list has a none entry, and the two lists run in different orders.
            Assert.Equal(new[] { "Account Code", "Customer Name" }, vm.CustomerDisplayTypes.Select(t => t.Description));
            Assert.Equal(new[] { "Company Name", "Account Code" }, vm.OurDisplayTypes.Select(t => t.Description));
        }

        [Fact]
        public void SwapDepartment_OpensOnTheStartDepreciationGroups()
        {
            var vm = new AssetSwapDepartmentViewModel();

            // At the start, tax depreciation is off and both books show their start names.
            Assert.Equal(new object[] { "Accounting Book Value", "Tax Book Value", false }, new object[] { vm.AccountingDescription, vm.TaxDescription, vm.TaxDepnActive });
        }

        [Fact]
        public void CustomerLayouts_ANewCustomerShowsTheFirstLayoutOfEachStartList()
        {
            // All six layout pickers of a newly created customer are expected to open on
            // "Standard".
            var vm = new CustomerLayoutSetupViewModel { CurrentCustomer = Session.CurrentClientHelper.ClientCustomers.CreateCustomer(true) };

            Assert.All(new[] { vm.SelectedInvoiceLayoutType, vm.SelectedQuoteLayoutType, vm.SelectedPackingSlipLayoutType,
                vm.SelectedInvoicesEmailLayoutType, vm.SelectedQuotesEmailLayoutType, vm.SelectedStatementsEmailLayoutType }, l => Assert.Equal("Standard", l.Description));
        }
    }
}
