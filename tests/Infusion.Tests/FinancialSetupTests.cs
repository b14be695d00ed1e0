/*
 * Exercises the financial setup screens: tax regions, groups and rates, currencies and exchange
 * rates, the financial year, close-off details and foreign-currency revaluation.
 * FinancialSetupSession gives each test the single settings record in the server store and the
 * client's copy of it. It also provides helpers that seed regions and currencies, and LastOpened,
 * which fetches the view model of the latest dialog the visualizer recorded. Tests seed the store,
 * queue dialog results and message-box answers before running a command, then compare the store,
 * the client settings and the messages shown.
 */
using System;
using System.Linq;
using Cinch;
using Infusion.DataObjects.Common;
using Infusion.DataObjects.Financials;
using Infusion.DataObjects.Transient;
using Infusion.Desktop;
using Infusion.ViewModels;
using Xunit;

namespace Infusion.Tests
{
    /// <summary>The company's settings on the server, and the data the financial setup jobs work over.</summary>
    public abstract class FinancialSetupSession : TestSession
    {
        /// <summary>The settings on the server.</summary>
        protected DOApplicationSettingContext Settings
        {
            // Single throws unless the store holds exactly one settings record; tests read and
            // write that record directly.
            get { return Server.Store.Table<DOApplicationSettingContext>().Single(); }
        }

        /// <summary>The settings as the client holds them, which the screens change until a save sends them.</summary>
        protected DOApplicationSettingContext ClientSettings
        {
            get
            {
                // Loaded from the client security helper on first use and kept on the session, so
                // later reads return the object the screens change.
                if (Session.CurrentApplicationSettingContext == null)
                    Session.CurrentApplicationSettingContext = Session.CurrentClientHelper.ClientSecurity.GetApplicationSettingsContext();
                return Session.CurrentApplicationSettingContext;
            }
        }

        protected FinancialSetupSession()
        {
            // Fixes the year start at 1 April 2025, so month and date checks have known values;
            // the financial year tests expect month 4 as the first pick.
            Settings.System_FinancialYear = new DateTime(2025, 4, 1);
        }

        protected void AddRegions(params DOFinTaxRegion[] regions)
        {
            Server.Store.Table<DOFinTaxRegion>().AddRange(regions);
        }

        protected DOCurrency AddCurrency(int id, string code, bool isMajor, bool isActive)
        {
            // DisplayName is built from the code, so NZD becomes "NZD Dollar", which the base
            // currency question repeats.
            var currency = new DOCurrency { CurrencyID = id, ShortCode = code, DisplayName = code + " Dollar", IsMajor = isMajor, IsActive = isActive };
            Server.Store.Table<DOCurrency>().Add(currency);
            return currency;
        }

        protected T LastOpened<T>()
        {
            // Casts the value of the last entry the visualizer recorded; it throws if nothing was
            // opened or the type differs.
            return (T)Visualizer.Opened.Last().Value;
        }
    }

    public class TaxSetupTests : FinancialSetupSession
    {
        public TaxSetupTests()
        {
            // Cleared so the group tests start from an empty table, whatever the session seeded.
            Server.Store.Table<DOFinTaxGroup>().Clear();
            // Lower Hutt is a child of Wellington through ParentID, and the screens show it as
            // Wellington's only child.
            AddRegions(new DOFinTaxRegion { TaxRegionID = 1, TaxRegion = "Auckland" },
                new DOFinTaxRegion { TaxRegionID = 2, TaxRegion = "Wellington" },
                new DOFinTaxRegion { TaxRegionID = 3, ParentID = 2, TaxRegion = "Lower Hutt" });
            // Auckland starts as the default region, which delete refuses.
            Settings.Financials_TaxRegion = 1;
        }

        [Fact]
        public void ManageTaxRegions_DeletesARegion_ButNotTheDefaultOne()
        {
            var vm = new ManageTaxRegionsViewModel();
            vm.SelectedTaxRegion = vm.TaxRegions.Single(r => r.TaxRegionID == 1);
            Run(vm, vm.DeleteCommand);
            Assert.Equal("Auckland is the default tax region and cannot be deleted.", MessageBox.Shown.Last());

            vm.SelectedTaxRegion = vm.TaxRegions.Single(r => r.TaxRegionID == 2);
            Run(vm, vm.DeleteCommand);

            // The delete is expected to go ahead after this question, removing Wellington from the
            // store and the list.
            Assert.Equal("Are you sure you want to delete tax region Wellington?", MessageBox.Shown.Last());
            Assert.DoesNotContain(Server.Store.Table<DOFinTaxRegion>(), r => r.TaxRegionID == 2);
            // Lower Hutt is gone from the top-level list as well, because it hung under
            // Wellington.
            Assert.Equal(new[] { "Auckland" }, vm.TaxRegions.Select(r => r.TaxRegion));
        }

        [Fact]
        public void ManageTaxRegions_ADefaultSubRegion_IsNotDeleted()
        {
            // With the default moved to the sub-region, the default check has to reach regions
            // below the top level.
            Settings.Financials_TaxRegion = 3;
            var vm = new ManageTaxRegionsViewModel();
            // Lower Hutt is selected through Wellington's Children, since it is not a top-level
            // entry.
            vm.SelectedTaxRegion = vm.TaxRegions.Single(r => r.TaxRegionID == 2).Children.Single();

            Run(vm, vm.DeleteCommand);

            Assert.Equal("Lower Hutt is the default tax region and cannot be deleted.", MessageBox.Shown.Last());
            Assert.Contains(Server.Store.Table<DOFinTaxRegion>(), r => r.TaxRegionID == 3);
        }

        [Fact]
        public void ManageTaxRegions_SetDefault_MarksTheSubRegionAndSavesTheSetting()
        {
            var vm = new ManageTaxRegionsViewModel();
            DOFinTaxRegion lowerHutt = vm.TaxRegions.Single(r => r.TaxRegionID == 2).Children.Single();
            vm.SelectedTaxRegion = lowerHutt;

            // Setting the default writes the region's ID, 3, to the server settings and moves the
            // IsDefault mark off Auckland.
            Run(vm, vm.SetDefaultCommand);

            Assert.Equal(3, Server.Store.Table<DOApplicationSettingContext>().Single().Financials_TaxRegion);
            Assert.True(lowerHutt.IsDefault);
            Assert.False(vm.TaxRegions.Single(r => r.TaxRegionID == 1).IsDefault);
            // Once the selected region is the default, the command turns itself off.
            Assert.False(vm.SetDefaultCommand.CanExecute(null));
        }

        [Fact]
        public void ManageTaxRegions_OpensTheRegionDialog_ToAddARegion_ASubRegion_OrEditOne()
        {
            var vm = new ManageTaxRegionsViewModel();
            // With no region selected, New opens the dialog in add mode.
            Run(vm, vm.NewCommand);
            Assert.Equal("Add Tax Region", LastOpened<AddEditTaxRegionViewModel>().DisplayName);

            vm.SelectedTaxRegion = vm.TaxRegions.Single(r => r.TaxRegionID == 2);
            // The sub-region dialog starts with ParentID set to the selected region, 2 here.
            Run(vm, vm.AddNewSubRegionCommand);
            Assert.Equal(2, LastOpened<AddEditTaxRegionViewModel>().CurrentTaxRegion.ParentID);

            // Edit opens the same dialog type on the selected region's record.
            Run(vm, vm.EditCommand);
            Assert.Equal("Edit Tax Region", LastOpened<AddEditTaxRegionViewModel>().DisplayName);
            Assert.Equal("Wellington", LastOpened<AddEditTaxRegionViewModel>().CurrentTaxRegion.TaxRegion);
        }

        [Fact]
        public void AddEditTaxRegion_SavesOnceTheRegionIsNamed()
        {
            var vm = new AddEditTaxRegionViewModel { CurrentViewMode = ViewMode.AddNew };
            // With no name, the save command stays disabled.
            Assert.False(vm.SaveCommand.CanExecute(null));

            vm.CurrentTaxRegion.TaxRegion = "Otago";
            Assert.Equal(true, Run(vm, vm.SaveCommand));

            DOFinTaxRegion saved = Server.Store.Table<DOFinTaxRegion>().Single(r => r.TaxRegion == "Otago");
            // The constructor seeded three regions, so the new one is expected to be numbered 4.
            Assert.Equal(4, saved.TaxRegionID);
        }

        [Fact]
        public void ManageTaxGroups_DeletesTheSelectedGroup_ButNotASystemOne()
        {
            // A group with IsSystem set cannot be deleted; the command is disabled rather than
            // refusing with a message.
            Server.Store.Table<DOFinTaxGroup>().Add(new DOFinTaxGroup { TaxGroupID = 1, TaxGroup = "GST", IsSystem = true });
            Server.Store.Table<DOFinTaxGroup>().Add(new DOFinTaxGroup { TaxGroupID = 2, TaxGroup = "Exempt" });
            var vm = new ManageTaxGroupsViewModel();
            vm.SelectedTaxGroup = vm.TaxGroups.Single(g => g.TaxGroupID == 1);
            Assert.False(vm.DeleteCommand.CanExecute(null));

            vm.SelectedTaxGroup = vm.TaxGroups.Single(g => g.TaxGroupID == 2);
            Run(vm, vm.DeleteCommand);

            // The delete is soft: the record stays in the store with IsDeleted set, and the screen
            // drops it from its list and reports it.
            Assert.True(Server.Store.Table<DOFinTaxGroup>().Single(g => g.TaxGroupID == 2).IsDeleted);
            Assert.Equal(new[] { "GST" }, vm.TaxGroups.Select(g => g.TaxGroup));
            Assert.Equal("The tax group Exempt was deleted.", MessageBox.Shown.Last());
        }

        [Fact]
        public void ManageTaxGroups_OpensTheGroupDialog_ToAddOrEdit_AndShowsTheSavedGroups()
        {
            // Rate 5 belongs to region 1; the group added below refers to it by TaxRateID.
            Server.Store.Table<DOFinTaxRate>().Add(new DOFinTaxRate { FinTaxRateID = 5, TaxRegionID = 1 });
            var vm = new ManageTaxGroupsViewModel();
            // Groups are loaded when the screen is built, so the group added next only shows after
            // the list reloads.
            Assert.Empty(vm.TaxGroups);
            Server.Store.Table<DOFinTaxGroup>().Add(new DOFinTaxGroup { TaxGroupID = 1, TaxGroup = "GST",
                TaxRates = new[] { new DOFinTaxGroupRate { TaxGroupID = 1, TaxRateID = 5 } }.ToList() });

            // The list reloads after the add dialog closes, which is when GST first appears.
            Run(vm, vm.AddCommand);
            Assert.Equal("Add Tax Group", LastOpened<AddEditTaxGroupViewModel>().DisplayName);
            Assert.Equal(new[] { "GST" }, vm.TaxGroups.Select(g => g.TaxGroup));

            vm.SelectedTaxGroup = vm.TaxGroups.Single();
            // The queued false closes the edit dialog without acceptance; the dialog has still
            // loaded the group's rates, here rate 5.
            Visualizer.Results.Enqueue(false);
            Run(vm, vm.EditCommand);
            var edit = LastOpened<AddEditTaxGroupViewModel>();
            Assert.Equal("Edit Tax Group", edit.DisplayName);
            Assert.Equal(new[] { 5 }, edit.TaxRates.Select(r => r.FinTaxRateID));
        }

        [Fact]
        public void ManageTaxGroups_SelectTaxRegion_MakesThePickedRegionTheDefault()
        {
            var vm = new ManageTaxGroupsViewModel();
            // The default region comes from the settings, region 1.
            Assert.Equal(1, vm.DefaultTaxRegion.TaxRegionID);
            vm.ManageTaxRegionsVM.SelectedTaxRegion = vm.ManageTaxRegionsVM.TaxRegions.Single(r => r.TaxRegionID == 2);

            // Opens the region screen as a "Select Tax Region" dialog. The pick already made on
            // the embedded ManageTaxRegionsVM becomes the default, and it is written to the client
            // settings.
            Run(vm, vm.SelectTaxRegionCommand);

            Assert.Equal("Select Tax Region", LastOpened<ManageTaxRegionsViewModel>().DisplayName);
            Assert.Equal(2, vm.DefaultTaxRegion.TaxRegionID);
            Assert.Equal(2, ClientSettings.Financials_TaxRegion);
        }

        /// <summary>The window's list pick goes to the ID on the record the screen edits, never into a record of the list itself.</summary>
        [Fact]
        public void ListPick_SavesTheTaxRatesRegion_ButNeverRenumbersTheDefaultRegion()
        {
            var rate = new AddEditTaxRateViewModel();
            // Shown lists the properties the window offers as pick lists for this view model type;
            // Picked applies one choice the way the window does.
            var shown = ListSelection.Shown(typeof(AddEditTaxRateViewModel));
            ListSelection.Picked(rate, shown.Single(p => p.Name == "TaxRegions"), shown, rate.TaxRegions.Single(r => r.TaxRegionID == 2));
            // The pick sets TaxRegionID on the rate being edited.
            Assert.Equal(2, rate.CurrentTaxRate.TaxRegionID);

            var regions = new ManageTaxRegionsViewModel();
            regions.SelectedTaxRegion = regions.TaxRegions.Single(r => r.TaxRegionID == 2);
            // Region 2 becomes the default before the list pick below.
            Run(regions, regions.SetDefaultCommand);
            shown = ListSelection.Shown(typeof(ManageTaxRegionsViewModel));
            regions.SelectedTaxRegion = regions.TaxRegions.Single(r => r.TaxRegionID == 1);
            // Picking Auckland in the region list only changes the selection, so the current
            // default stays region 2.
            ListSelection.Picked(regions, shown.Single(p => p.Name == "TaxRegions"), shown, regions.SelectedTaxRegion);
            Assert.Equal(2, regions.CurrentDefaultTaxRegion.TaxRegionID);
        }

        [Fact]
        public void ManageTaxRates_OpensTheRateDialog_ToAddARate()
        {
            var vm = new ManageTaxRatesViewModel();
            // The dialog's new rate record is also made the screen's selection, the same object in
            // both.
            Run(vm, vm.NewCommand);

            var add = LastOpened<AddEditTaxRateViewModel>();
            Assert.Equal("Add Tax Rate", add.DisplayName);
            Assert.Same(add.CurrentTaxRate, vm.SelectedTaxRate);
        }

        [Fact]
        public void AddEditTaxRate_TakesTheRegionPicked_AndSaves()
        {
            var vm = new AddEditTaxRateViewModel { CurrentViewMode = ViewMode.AddNewMode };
            // TaxRegionsCommand takes the region already selected on the embedded region screen,
            // Wellington here.
            vm.ManageTaxRegionsVM.SelectedTaxRegion = vm.ManageTaxRegionsVM.TaxRegions.Single(r => r.TaxRegionID == 2);
            Run(vm, vm.TaxRegionsCommand);

            Assert.Equal(true, Run(vm, vm.SaveCommand));

            DOFinTaxRate saved = Server.Store.Table<DOFinTaxRate>().Single();
            Assert.Equal(2, saved.TaxRegionID);
            // The saved rate carries its region record, resolved from TaxRegionID.
            Assert.Equal("Wellington", saved.TaxRegion.TaxRegion);
        }
    }

    public class CurrencySetupTests : FinancialSetupSession
    {
        private readonly DOCurrency _nzd;
        private readonly DOCurrency _usd;

        public CurrencySetupTests()
        {
            // NZD and USD are major, FJD minor, and all start inactive; the add list shows the
            // majors, then a divider, then the rest.
            _nzd = AddCurrency(1, "NZD", true, false);
            _usd = AddCurrency(2, "USD", true, false);
            AddCurrency(3, "FJD", false, false);
        }

        [Fact]
        public void BaseCurrency_SetsTheBaseCurrency_AndGivesItToTheAccounts()
        {
            Server.Store.Table<DOFinAccountGL>().Add(new DOFinAccountGL { AccountID = 10 });
            var vm = new BaseCurrencyViewModel();
            // Entry 0 is a prompt placeholder, and OK stays disabled until a real currency is
            // chosen.
            Assert.Equal("[Please select a Base Currency]", vm.Currencies[0].ShortCode);
            Assert.False(vm.OKCommand.CanExecute(null));

            vm.SelectedCurrency = vm.Currencies.Single(c => c.ShortCode == "NZD");
            Assert.Equal(true, Run(vm, vm.OKCommand));

            // The question names the currency as code plus DisplayName.
            Assert.Equal("Are you sure you wish to set 'NZD NZD Dollar' as your base currency?", MessageBox.Shown.Last());
            // Accepting writes the currency's ID, 1, to the client settings as the base currency.
            Assert.Equal(1, ClientSettings.System_BaseCurrency);
            // Accepting also gives the base currency to GL account 10, which had none.
            Assert.Equal(1, Server.Store.Table<DOFinAccountGL>().Single().CurrencyID);
        }

        [Fact]
        public void AddEditCurrency_ActivatesTheCurrency_WithAManualRate()
        {
            // NZD is the base, so the rate is looked up for USD against NZD.
            Settings.System_BaseCurrency = 1;
            var vm = new AddEditCurrencyViewModel();
            Assert.Equal(new[] { "[Please select a Currency to add]", "NZD", "USD", "------------------------------------", "FJD" },
                vm.Currencies.Select(c => c.ShortCode));
            // The background lookup of the latest rate is refused (no exchange-rate service is reachable): no rate comes back.
            AwaitBackground(() => vm.SelectedCurrency = vm.Currencies.Single(c => c.ShortCode == "USD"));
            // With no rate returned, the rate stays 0 and the busy indicator is off.
            Assert.Equal(0, vm.ExchangeRate);
            Assert.False(vm.ShowIndicator);
            // A rate of 0 keeps OK disabled until manual entry is turned on and a rate is typed.
            Assert.False(vm.OKCommand.CanExecute(null));
            Run(vm, vm.IsManualRateCommand);
            vm.ExchangeRate = 0.61;

            // A missing realised gain/loss account stops OK before anything is written: no rate is
            // stored and USD stays inactive.
            Assert.Null(Run(vm, vm.OKCommand));
            Assert.Equal("A realised gain/loss account must be selected.", MessageBox.Shown.Last());
            Assert.Empty(Server.Store.Table<DOCurrencyRate>());
            Assert.False(Server.Store.Table<DOCurrency>().Single(c => c.CurrencyID == 2).IsActive);

            vm.SelectedCurrency.RealisedGainLossAccount = new DOFinAccountGL { AccountID = 40 };
            // With the account set, OK activates USD, stores account 40 on it and adds one manual
            // rate of 0.61.
            Assert.Equal(true, Run(vm, vm.OKCommand));

            DOCurrency usd = Server.Store.Table<DOCurrency>().Single(c => c.CurrencyID == 2);
            Assert.True(usd.IsActive);
            Assert.Equal(40, usd.RealisedGainLossAccountID);
            DOCurrencyRate rate = Server.Store.Table<DOCurrencyRate>().Single();
            Assert.Equal(2, rate.CurrencyID);
            Assert.Equal(0.61, rate.UnitPerBase);
            Assert.True(rate.IsManual);
        }

        [Fact]
        public void EditCurrencyRate_SavesTheConfirmedRate_AndTheCurrencysAccount()
        {
            _usd.IsActive = true;
            // Today's rate record for the only active currency, USD, as the client service returns
            // it.
            DOCurrencyRate todays = Session.CurrentClientHelper.ClientFinancial.GetCurrenciesWithRates(DateTime.Today, DateTime.Today).Single().CurrencyRate;
            Settings.System_BaseCurrency = 1;
            var vm = new EditCurrencyRateViewModel { CurrencyRate = todays };
            // Typing a rate marks it manual; the failed lookup below then leaves 0.62 and the
            // manual flag in place.
            vm.ExchangeRate = 0.62;
            AwaitBackground(() => Run(vm, vm.GetLatestRateCommand));
            Assert.Equal("The exchange-rate service could not be reached for NZD to USD.", MessageBox.Shown.Last());
            Assert.Equal(new object[] { 0.62, true, false }, new object[] { vm.ExchangeRate, vm.IsManual, vm.ShowIndicator });

            // The same gain/loss account check as when adding a currency stops OK here.
            Assert.Null(Run(vm, vm.OKCommand));
            Assert.Equal("A realised gain/loss account must be selected.", MessageBox.Shown.Last());

            vm.CurrencyRate.Currency.RealisedGainLossAccount = new DOFinAccountGL { AccountID = 40 };
            Assert.Equal(true, Run(vm, vm.OKCommand));

            DOCurrencyRate saved = Server.Store.Table<DOCurrencyRate>().Single();
            Assert.Equal(0.62, saved.UnitPerBase);
            // The confirmed rate is saved as both manual and confirmed, and the account goes onto
            // the currency.
            Assert.True(saved.IsManual && saved.IsConfirmed);
            Assert.Equal(40, Server.Store.Table<DOCurrency>().Single(c => c.CurrencyID == 2).RealisedGainLossAccountID);
        }

        [Fact]
        public void EditCurrencyRate_ConfirmingAFetchedRateUnchanged_KeepsItNotManual()
        {
            Settings.System_BaseCurrency = 1;
            AddCurrency(1, "NZD", true, false);
            AddCurrency(2, "USD", true, true);
            // A fetched, non-manual rate of 0.6 dated today.
            Server.Store.Table<DOCurrencyRate>().Add(new DOCurrencyRate { CurrencyRateID = 1, CurrencyID = 2, RateDate = DateTime.Today, UnitPerBase = 0.6, IsManual = false });
            DOCurrencyRate rate = Session.CurrentClientHelper.ClientFinancial.GetCurrenciesWithRates(DateTime.Today, DateTime.Today).Single(c => c.CurrencyID == 2).CurrencyRate;
            var vm = new EditCurrencyRateViewModel { CurrencyRate = rate };
            vm.CurrencyRate.Currency.RealisedGainLossAccount = new DOFinAccountGL { AccountID = 40 };

            // Confirming with the rate unchanged keeps IsManual false.
            Assert.Equal(true, Run(vm, vm.OKCommand));

            DOCurrencyRate saved = Server.Store.Table<DOCurrencyRate>().Single();
            Assert.Equal(0.6, saved.UnitPerBase);
            Assert.False(saved.IsManual);
        }

        [Fact]
        public void ManageCurrency_EditRate_OpensTheSelectedRate_ThenShowsTheServersRates()
        {
            _usd.IsActive = true;
            // Dated yesterday, so the edit dialog has an earlier rate to show for USD.
            Server.Store.Table<DOCurrencyRate>().Add(new DOCurrencyRate { CurrencyRateID = 1, CurrencyID = 2, RateDate = DateTime.Today.AddDays(-1), UnitPerBase = 0.6 });
            var vm = new ManageCurrencyViewModel();
            // Keeps the collection object to check that a later refresh refills it in place rather
            // than replacing it.
            var shown = vm.ActiveCurrencies;
            Assert.Equal(_usd.CurrencyID, vm.SelectedCurrency.CurrencyID);
            // Added after the screen loaded; it only appears once the list refreshes after the
            // dialog.
            AddCurrency(4, "AUD", true, true);

            Run(vm, vm.EditCurrencyRateCommand);

            Assert.Equal(0.6, LastOpened<EditCurrencyRateViewModel>().CurrencyRate.UnitPerBase);
            Assert.Same(shown, vm.ActiveCurrencies);
            // After the refresh the list matches the server's active currencies, AUD and USD.
            Assert.Equal(new[] { "AUD", "USD" }, vm.ActiveCurrencies.Select(c => c.ShortCode));
        }

        [Fact]
        public void ManageCurrency_AddCurrency_OpensTheDialog_ThenShowsTheActiveCurrencies()
        {
            var vm = new ManageCurrencyViewModel();
            // No currency is active yet, so the list starts empty.
            Assert.Empty(vm.ActiveCurrencies);
            _usd.IsActive = true;

            Run(vm, vm.AddCurrencyCommand);

            Assert.IsType<AddEditCurrencyViewModel>(Visualizer.Opened.Single().Value);
            // The list refreshes when the dialog closes, picking up USD, which was activated
            // meanwhile.
            Assert.Equal(new[] { "USD" }, vm.ActiveCurrencies.Select(c => c.ShortCode));
        }

        [Fact]
        public void ManageCurrency_MultiCurrency_NeedsAYes_AndABaseCurrency()
        {
            var vm = new ManageCurrencyViewModel();
            // A No to the confirmation leaves multi-currency off and opens nothing.
            MessageBox.Answers.Enqueue(CustomDialogResults.No);
            vm.MultiCurrencyActive = true;
            Assert.False(ClientSettings.System_MultiCurrencyActive);
            Assert.Empty(Visualizer.Opened);

            // With no base currency set, the base currency dialog opens; the queued false cancels
            // it, so the setting stays off.
            Visualizer.Results.Enqueue(false);
            vm.MultiCurrencyActive = true;
            Assert.IsType<BaseCurrencyViewModel>(Visualizer.Opened.Single().Value);
            Assert.False(ClientSettings.System_MultiCurrencyActive);

            // Once a base currency is set, the switch turns on without opening that dialog again;
            // Single counts only the earlier one.
            ClientSettings.System_BaseCurrency = 1;
            vm.MultiCurrencyActive = true;
            Assert.True(ClientSettings.System_MultiCurrencyActive);
            Assert.Single(Visualizer.Opened);
            Assert.Equal(_nzd.CurrencyID, vm.BaseCurrency.CurrencyID);
        }
    }

    public class FinancialYearTests : FinancialSetupSession
    {
        [Fact]
        public void FinancialYear_MovesTheYearStartToTheMonthChosen()
        {
            var vm = new FinancialYearViewModel
            {
                ApplicationSettingContext = Session.CurrentClientHelper.ClientSecurity.GetApplicationSettingsContext(),
                IsInitialSetup = false
            };
            // The first pick is April, the month of the seeded year start.
            Assert.Equal(4, vm.SelectedMonth.Month);
            vm.SelectedMonth = vm.Months.Single(m => m.Month == 7);

            Assert.Equal(true, Run(vm, vm.OKCommand));

            // Only the month changes; the year stays 2025.
            Assert.Equal(new DateTime(2025, 7, 1), Server.Store.Table<DOApplicationSettingContext>().Single().System_FinancialYear);
            Assert.Equal("Financial year has been updated.", MessageBox.Shown.Last());
        }

        [Fact]
        public void FinancialYear_WithDepreciationBehind_AsksAgain_AndNoCancelsTheChange()
        {
            // With fixed assets on and depreciation last run on 31 March 2025, a year change asks
            // twice.
            Session.CurrentUserSession.HasModuleFixedAssets = true;
            Settings.FixedAsset_DepreciationLastProcessed = new DateTime(2025, 3, 31);
            var vm = new FinancialYearViewModel { ApplicationSettingContext = Session.CurrentClientHelper.ClientSecurity.GetApplicationSettingsContext() };
            vm.SelectedMonth = vm.Months.Single(m => m.Month == 7);
            // The Yes answers the first question, and the No answers the depreciation warning and
            // cancels the change.
            MessageBox.Answers.Enqueue(CustomDialogResults.Yes);
            MessageBox.Answers.Enqueue(CustomDialogResults.No);

            Run(vm, vm.OKCommand);

            // Index 1 is the second message shown, the depreciation warning.
            Assert.StartsWith("Depreciation was last run upto", MessageBox.Shown[1]);
            Assert.Equal("Year Change Cancelled", MessageBox.Shown.Last());
        }

        [Fact]
        public void FinancialYear_ChangeConversionDate_TakesTheDateOnceConfirmed()
        {
            var vm = new FinancialYearViewModel { ApplicationSettingContext = Session.CurrentClientHelper.ClientSecurity.GetApplicationSettingsContext() };
            vm.ConversionDate = new DateTime(2024, 4, 1);
            // No declines the change, so the command returns null and the stored date stays as it
            // was.
            MessageBox.Answers.Enqueue(CustomDialogResults.No);
            Assert.Null(Run(vm, vm.ChangeConversionDateCommand));
            Assert.NotEqual(vm.ConversionDate, vm.ApplicationSettingContext.System_ConversionDate);

            // No answer is queued this time, and the date is expected to be saved to the server
            // settings.
            Assert.Equal(true, Run(vm, vm.ChangeConversionDateCommand));
            Assert.Equal(vm.ConversionDate, Settings.System_ConversionDate);
            Assert.Equal("The Conversion Date has been updated.", MessageBox.Shown.Last());
        }

        [Fact]
        public void FinancialYear_InInitialSetup_SetsTheYearOnTheServer_AndTheConversionDate()
        {
            // A new, empty context stands for settings not yet saved, as in initial setup.
            var context = new DOApplicationSettingContext();
            var vm = new FinancialYearViewModel { ApplicationSettingContext = context, IsInitialSetup = true };
            Assert.Equal(4, vm.SelectedMonth.Month);
            vm.ConversionDate = vm.SelectedYear.DataValue;

            Assert.Equal(true, Run(vm, vm.OKCommand));

            // The year start goes to the server settings and the conversion date into the given
            // context.
            Assert.Equal(vm.SelectedYear.DataValue, Settings.System_FinancialYear);
            Assert.Equal(vm.SelectedYear.DataValue, context.System_ConversionDate);
            // Initial setup shows no confirmation or success messages.
            Assert.Empty(MessageBox.Shown);
        }

        [Fact]
        public void FinancialYear_InInitialSetup_ChangeConversionDate_StoresTheDateEntered()
        {
            var context = new DOApplicationSettingContext();
            var vm = new FinancialYearViewModel { ApplicationSettingContext = context, IsInitialSetup = true };
            // Outside the year start check, any date entered here is stored as given.
            vm.ConversionDate = new DateTime(2024, 4, 1);

            Assert.Equal(true, Run(vm, vm.ChangeConversionDateCommand));

            Assert.Equal(new DateTime(2024, 4, 1), context.System_ConversionDate);
        }

        [Fact]
        public void FinancialYear_InInitialSetup_WithNoConversionDate_TakesTheYearAsIt()
        {
            var context = new DOApplicationSettingContext();
            var vm = new FinancialYearViewModel { ApplicationSettingContext = context, IsInitialSetup = true };

            Assert.Equal(true, Run(vm, vm.OKCommand));

            // With no conversion date entered, the year start is taken as the conversion date.
            Assert.Equal(vm.SelectedYear.DataValue, context.System_ConversionDate);
        }

        [Fact]
        public void FinancialYear_InInitialSetup_BeforeTheConversionDate_IsNotValid()
        {
            var vm = new FinancialYearViewModel { ApplicationSettingContext = new DOApplicationSettingContext(), IsInitialSetup = true };
            // A conversion date a year after the year start fails validation; a date equal to it
            // passes.
            vm.ConversionDate = vm.SelectedYear.DataValue.AddYears(1);
            Assert.False(vm.IsValid);
            vm.ConversionDate = vm.SelectedYear.DataValue;
            Assert.True(vm.IsValid);
        }

        [Fact]
        public void EnterCloseOffDetails_NeedsADate_ThenClosesWithTheDateAndReference()
        {
            var vm = new EnterCloseOffDetailsViewModel { Description = "Close off date" };
            // The reference defaults to "None", and OK returns null until Value holds a date.
            Assert.Equal("None", vm.BankStatementReference.DataValue);
            Assert.Null(Run(vm, vm.OKCommand));

            vm.Value.DataValue = new DateTime(2026, 3, 31);
            vm.BankStatementReference.DataValue = "Statement 42";
            // With a date and a reference, OK succeeds.
            Assert.Equal(true, Run(vm, vm.OKCommand));
        }

        [Fact]
        public void ForeignCurrencyRevaluation_PostsTheDifferenceAgainstTheRevaluationAccount()
        {
            Settings.System_BaseCurrency = 1;
            // Account 99 is set as the revaluation account that takes the other side of each
            // adjustment.
            Settings.Financials_CtlLnkBankRevaluation = 99;
            Server.Store.Table<DOFinAccountGL>().AddRange(new[] { new DOFinAccountGL { AccountID = 10, CurrencyID = 2 }, new DOFinAccountGL { AccountID = 99 } });
            // Account 10 holds foreign currency 2: 100 foreign booked at 150 base.
            Server.Store.Table<DOFinJournal>().Add(new DOFinJournal { JournalID = 1, AccountID = 10, JournalDate = new DateTime(2025, 5, 1), Amount = 150, ForeignAmount = 100 });
            Server.Store.Table<DOCurrencyRate>().Add(new DOCurrencyRate { CurrencyRateID = 1, CurrencyID = 2, RateDate = new DateTime(2026, 3, 1), UnitPerBase = 0.5 });
            var vm = new FinForeignCurrencyRevaluationViewModel { RevaluationDate = new DateTime(2026, 4, 2) };
            // 2 April 2026 falls after the year that starts 1 April 2025, and the command is
            // expected to be disabled for it.
            Assert.False(vm.PerformRevaluationCommand.CanExecute(null));

            vm.RevaluationDate = new DateTime(2026, 3, 31);
            // 31 March 2026 is accepted; the rate dated 1 March 2026 is the one before it.
            Run(vm, vm.PerformRevaluationCommand);

            // Progress is shown in a ProgressDialog, the only window opened.
            Assert.Equal("Common.ProgressDialog", Visualizer.Opened.Single().Key);
            Assert.Equal("Foreign Currency Revaluation complete.", MessageBox.Shown.Last());
            // Skip(1) passes over the seeded journal, leaving the two new postings.
            var posted = Server.Store.Table<DOFinJournal>().Skip(1).Select(j => Tuple.Create(j.AccountID, j.Amount, j.Debit, j.Credit, j.BranchID, j.AuditNum));
            // The figures fit 100 foreign at 0.5 per base being worth 200, which is 50 above the
            // 150 booked. That 50 is debited to account 10 and credited to account 99, and both
            // lines carry the same branch and audit number.
            Assert.Equal(new[] { Tuple.Create(10, 50.0, 50.0, 0.0, 371, 1L), Tuple.Create(99, -50.0, 0.0, 50.0, 371, 1L) }, posted);
        }

        /// <summary>As above, with the revaluation link cleared.</summary>
        [Fact]
        public void ForeignCurrencyRevaluation_WithNoRevaluationAccount_IsRefusedBeforeAnythingIsJournaled()
        {
            // No revaluation account is set here, unlike the test above.
            Settings.System_BaseCurrency = 1;
            Server.Store.Table<DOFinAccountGL>().Add(new DOFinAccountGL { AccountID = 10, CurrencyID = 2 });
            Server.Store.Table<DOFinJournal>().Add(new DOFinJournal { JournalID = 1, AccountID = 10, JournalDate = new DateTime(2025, 5, 1), Amount = 150, ForeignAmount = 100 });
            Server.Store.Table<DOCurrencyRate>().Add(new DOCurrencyRate { CurrencyRateID = 1, CurrencyID = 2, RateDate = new DateTime(2026, 3, 1), UnitPerBase = 0.5 });
            var vm = new FinForeignCurrencyRevaluationViewModel { RevaluationDate = new DateTime(2026, 3, 31) };

            Run(vm, vm.PerformRevaluationCommand);

            Assert.Equal("There was a problem revaluating foreign currency.", MessageBox.Shown.Last());
            // Only the seeded journal remains, so the refusal comes before any posting is written.
            Assert.Single(Server.Store.Table<DOFinJournal>());
        }
    }
}
