/*
 * Checks the home page, module picker and user-preference view models against TestSession's shared
 * session, server store and mediator. Preferences are read through Session.CurrentUserSession on
 * every access, so when a test logs in again the helper property follows the new session.
 * LinksSink stands in for the main window by recording the mediator message the links command
 * sends.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Cinch;
using Infusion.BusinessUtilities.Exceptions;
using Infusion.CommonUtilities;
using Infusion.DataObjects;
using Infusion.DataObjects.Financials;
using Infusion.DataObjects.Transient;
using Infusion.ViewModels;
using Xunit;

namespace Infusion.Tests
{
    public class HomePageTests : TestSession
    {
        [Fact]
        public void Links_AsksTheMainWindowToOpenThem()
        {
            var vm = new HomePageViewModel();
            // Registered before the command so it hears the message.
            var links = new LinksSink();

            Run(vm, vm.LinksCommand);

            Assert.True(links.Opened);
        }

        [Fact]
        public void CompanyLogo_IsNoneWhileTheSettingIsZero_AndFollowsAChangedSetting()
        {
            var vm = new HomePageViewModel();
            Assert.Null(vm.CompanyLogo);
            var changed = new List<string>();
            // Records every property name raised, to show the settings change raises CompanyLogo
            // alone.
            vm.PropertyChanged += (s, e) => changed.Add(e.PropertyName);

            // The logo is stored as Base64; these three bytes come back decoded through
            // CompanyLogo.
            Session.CurrentApplicationSettingContext.System_CompanyLogo = Convert.ToBase64String(new byte[] { 1, 2, 3 });
            // The view model picks up the new setting on this message, as the single CompanyLogo
            // notification shows.
            Mediator.Instance.NotifyColleagues("Admin.AppSettingsChangedMessage", true);

            Assert.Equal(new[] { "CompanyLogo" }, changed);
            Assert.Equal(new byte[] { 1, 2, 3 }, vm.CompanyLogo);
        }

        [Fact]
        public void Licence_IsRefusedWhileNoneHasBeenBought()
        {
            var vm = new HomePageViewModel();

            // Reading the property throws, so it is read inside the lambda Assert.Throws runs.
            Assert.Throws<LicenceNotFoundException>(() => vm.Licence);
        }
    }

    public class SelectModuleTests : TestSession
    {
        [Fact]
        public void SelectModule_ListsStaffAndTheModulesOfTheLookupsOnce_AndClosesWithOK()
        {
            var lookups = Server.Store.Table<DOLookupInternal>();
            // Store, Staff and Dispensary sit in the module-related collection; Products goes
            // under the Modules collection and does not appear in the list.
            foreach (var module in new[] { InfusionModules.Store, InfusionModules.Staff, InfusionModules.Dispensary })
                lookups.Add(new DOLookupInternal { Collection = LookupInternal.ModuleRelatedInternalLookups, Member = (int)module });
            lookups.Add(new DOLookupInternal { Collection = LookupInternal.Modules, Member = (int)InfusionModules.Products });
            var vm = new SelectModuleViewModel();

            // Listed in name order, not in the order they were added.
            Assert.Equal(new[] { "Dispensary", "Staff", "Store" }, vm.Modules);
            vm.SelectedModule = "Store";
            Assert.Equal(true, Run(vm, vm.OKCommand));
        }
    }

    public class UserPreferencesTests : TestSession
    {
        /// <summary>
        /// Reads the current session on each access, so it follows the session a later login sets.
        /// </summary>
        private DOUserPreferenceContext Preferences
        {
            get { return Session.CurrentUserSession.UserPreferenceContext; }
        }

        [Fact]
        public void Save_KeepsTheChosenPreferencesInTheSession()
        {
            Server.Store.Table<DOFinAccountGL>().AddRange(new[]
            {
                new DOFinAccountGL { AccountID = 1, AccountCode = "1000", Name = "Cheque", BankAccount = new DOFinBankAccount { AccountID = 1 } },
                new DOFinAccountGL { AccountID = 2, AccountCode = "1010", Name = "Savings", BankAccount = new DOFinBankAccount { AccountID = 2 } },
                new DOFinAccountGL { AccountID = 3, AccountCode = "2000", Name = "Sales" }
            });
            var vm = new UserPreferencesSetupViewModel();
            // Cheque, the first account with a bank account, is selected at first.
            Assert.Equal("Cheque", vm.SelectedBankAccount.Name);

            vm.Staff_TabDisplayType = StaffDisplayType.StaffCode;
            vm.Product_TabDisplayType = ProductDisplayType.ProductCodeAndDescription;
            vm.SelectedBankAccount = vm.BankAccounts.Single(a => a.Name == "Savings");
            Assert.Equal(true, Run(vm, vm.SaveCommand));

            Assert.Equal(StaffDisplayType.StaffCode, Preferences.Staff_TabHeaderDisplayType);
            Assert.Equal(ProductDisplayType.ProductCodeAndDescription, Preferences.Products_TabHeaderDisplayType);
            // The stored value is 1 although Savings has AccountID 2; a fresh view model still
            // maps it back to Savings below, which is the round trip checked.
            Assert.Equal(1, Preferences.Financials_DefaultBankAccount);
            Assert.Equal("Savings", new UserPreferencesSetupViewModel().SelectedBankAccount.Name);
        }

        [Fact]
        public void Cancel_PutsThePreferencesBack()
        {
            var vm = new UserPreferencesSetupViewModel();
            vm.Financials_TabDisplayType = FinancialDisplayType.NameOnly;
            vm.FixedAsset_TabDisplayType = FixedAssetDisplayType.Description;

            // Cancel closes with false and leaves the session's display types as they were,
            // CodeOnly and AssetCode, not the edits.
            Assert.Equal(false, Run(vm, vm.CancelCommand));

            Assert.Equal(FinancialDisplayType.CodeOnly, Preferences.Financials_TabHeaderDisplayType);
            Assert.Equal(FixedAssetDisplayType.AssetCode, Preferences.FixedAsset_TabHeaderDisplayType);
        }

        [Fact]
        public void ResetDefaultColours_TakesTheServersDefaultsOfTheModuleColoursOnly()
        {
            // Server-side defaults for two module colours, plus a setting that is not a colour.
            Server.Store.Table<DOUserPreference>().AddRange(new[]
            {
                new DOUserPreference { Constant = "Cashbook.ModuleColour", Value = "#FF008000" },
                new DOUserPreference { Constant = "Staff.ModuleColour", Value = "#FF0000FF" },
                new DOUserPreference { Constant = "System.MinimiseRibbon", Value = "True" }
            });
            // Logs in again after the server defaults are seeded, giving a fresh session.
            Session.CurrentUserSession = Session.CurrentClientHelper.ClientSecurity.Login(new DOEnvironment(), ApplicationType.BFInfusion, 1, "STAFF", "infusion");
            Preferences.Cashbook_ModuleColour = "#FFFF0000";
            Preferences.Products_ModuleColour = "#FFFFFF00";
            var vm = new UserPreferencesSetupViewModel();

            Run(vm, vm.ResetDefaultColoursCommand);

            Assert.Equal("#FF008000", Preferences.Cashbook_ModuleColour);
            Assert.Equal("#FF0000FF", Preferences.Staff_ModuleColour);
            // Products has no server default, so its changed colour is kept.
            Assert.Equal("#FFFFFF00", Preferences.Products_ModuleColour);
            Assert.Empty(MessageBox.Shown);
        }

        [Fact]
        public void Preferences_AreKeptAtLogout_AndReturnedAtTheNextLogin()
        {
            var vm = new UserPreferencesSetupViewModel();
            // Picks the member whose description is "Staff Code" and casts it to the enum.
            vm.Staff_TabDisplayType = (StaffDisplayType)vm.StaffDisplayTypes.Single(t => t.Description == "Staff Code").Member;
            Run(vm, vm.SaveCommand);
            var client = Session.CurrentClientHelper.ClientSecurity;

            // The main window's exit (WPF) logs the session out.
            client.Logout(Session.CurrentUserSession);
            // Changes the logged-out session's object, so the checks below can only pass if the
            // next login brings back the saved StaffCode.
            Preferences.Staff_TabHeaderDisplayType = StaffDisplayType.StaffName;
            Session.CurrentUserSession = client.Login(new DOEnvironment(), ApplicationType.BFInfusion, 1, "STAFF", "infusion");

            Assert.Equal(StaffDisplayType.StaffCode, Preferences.Staff_TabHeaderDisplayType);
            Assert.Equal(StaffDisplayType.StaffCode, new UserPreferencesSetupViewModel().Staff_TabDisplayType);
        }
    }

    /// <summary>Stands where the main window listens for the links page to open.</summary>
    public class LinksSink
    {
        public bool Opened;

        public LinksSink()
        {
            // Cinch hooks up the MediatorMessageSink methods, so Links runs when "Common.Links" is
            // sent.
            Mediator.Instance.Register(this);
        }

        [MediatorMessageSink("Common.Links")]
        private void Links(bool dummy)
        {
            // Keeps the payload, so Opened is true only if the message carried true.
            Opened = dummy;
        }
    }
}
