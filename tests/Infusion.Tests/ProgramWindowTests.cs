/*
 * Checks the desktop layer's rules for commands, lists and messages without building WPF views. A
 * test makes a screen's view model and asks CommandParameters what a command needs (NeedOf) and
 * what to hand it from the picked item or the text beside the button (Pick, CanHand). It then runs
 * the command with Run, and HeardMessages records what the screen sends through the Cinch
 * Mediator. Other tests cover AcceptCommandOf for a popup's OK, ListSelection for the property a
 * list's pick lands in, DataObjectPath, ViewAwareJoin and AppMessages. All of them share
 * Mediator.Instance and the session's MessageBox, Visualizer and server store.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Cinch;
using Infusion.CommonUtilities;
using Infusion.CommonUtilities.Exceptions;
using Infusion.DataObjects;
using Infusion.DataObjects.Common;
using Infusion.DataObjects.Customers;
using Infusion.DataObjects.Financials;
using Infusion.DataObjects.Products;
using Infusion.DataObjects.Reporting;
using Infusion.DataObjects.Transient;
using Infusion.Desktop;
using Infusion.ViewModels;
using Xunit;

namespace Infusion.Tests
{
    /// <summary>
    /// The program's window, where its rules run without WPF: the parameter a button hands its command, the text a
    /// list shows for an item, the view-aware service a screen is joined to, and the App's own messages.
    /// </summary>
    public class ProgramWindowTests : TestSession
    {
        [Fact]
        public void RibbonReportButtons_HandTheReportPickedInTheList()
        {
            var ribbon = new RibbonMenuViewModel();
            var heard = new HeardMessages();
            var picked = new DOReport { ReportID = 3, FileName = "Staff.rpx", ReportType = ReportType.Staff, DefaultTitle = "Staff List" };

            // Each ribbon command gets the same picked report, and its need decides which part it
            // hands: the sinks hear the report, its type twice and then its file name.
            foreach (var command in new[] { "LoadReportParameterViewCommand", "LoadReportViewCommand", "LabelScheduleCommand", "LoadLabelScheduleByNameCommand" })
                Run(ribbon, Command(ribbon, command), CommandParameters.Pick(CommandParameters.NeedOf(typeof(RibbonMenuViewModel), command), picked, null));
            // A favourite holds its report: picking it hands that report.
            Run(ribbon, ribbon.LoadReportParameterViewCommand,
                CommandParameters.Pick(CommandParameters.NeedOf(typeof(RibbonMenuViewModel), "LoadReportParameterViewCommand"), new DOReportFavouriteContext { Report = picked }, null));

            Assert.Empty(MessageBox.Shown);
            // The fifth payload is the favourite's own report, not the favourite context.
            Assert.Equal(new object[] { picked, ReportType.Staff, ReportType.Staff, "Staff.rpx", picked }, heard.Payloads);
            // A report is listed under its DefaultTitle, a favourite under its report's title, and
            // a database under its first constructor value.
            Assert.Equal("Staff List", DisplayText.Of(picked));
            Assert.Equal("Staff List", DisplayText.Of(new DOReportFavouriteContext { Report = picked }));
            Assert.Equal("Infusion Company", DisplayText.Of(new DODatabase("Infusion Company", 1, "Data0001")));
        }

        [Fact]
        public void SearchButtons_HandTheWordGivenBesideThem_OrFalse()
        {
            var ribbon = new RibbonMenuViewModel();
            var heard = new HeardMessages();
            ParameterNeed need = CommandParameters.NeedOf(typeof(RibbonMenuViewModel), "SearchStaffCommand");

            // The word beside the button is read as a bool, so "true" hands true.
            Run(ribbon, ribbon.SearchStaffCommand, CommandParameters.Pick(need, null, "true"));
            // Nothing given (a report picked elsewhere on the ribbon is not a true/false word): the search waits.
            Run(ribbon, ribbon.SearchStaffCommand, CommandParameters.Pick(need, new DOReport { IsFavourite = true }, null));
            // A word that names no report type hands nothing; one that does hands the type.
            ParameterNeed reportType = CommandParameters.NeedOf(typeof(RibbonMenuViewModel), "LoadReportViewCommand");

            Assert.Empty(MessageBox.Shown);
            // Two runs, two payloads: the word gave true, and the report with no word gave false.
            Assert.Equal(new object[] { true, false }, heard.Payloads);
            // Report-type words are matched to the enum ignoring case, so "fixedasset" finds
            // FixedAsset while an unknown word gives null.
            Assert.Null(CommandParameters.Pick(reportType, null, "Nonsense"));
            Assert.Equal(ReportType.FixedAsset, CommandParameters.Pick(reportType, null, "fixedasset"));
            // A command that takes no parameter has no need at all.
            Assert.Null(CommandParameters.NeedOf(typeof(RibbonMenuViewModel), "AddStaffCommand"));
            // The ribbon tab's default search takes the tab's header as its event's parameter (none given: no search).
            ParameterNeed tab = CommandParameters.NeedOf(typeof(RibbonMenuViewModel), "LoadDefaultSearchCommand");
            // The tab's command is driven by an event, so Pick wraps the word in
            // EventToCommandArgs; an empty word leaves its CommandParameter null.
            Assert.Equal("Fixed Assets", ((EventToCommandArgs)CommandParameters.Pick(tab, null, "Fixed Assets")).CommandParameter);
            Assert.Null(((EventToCommandArgs)CommandParameters.Pick(tab, null, "")).CommandParameter);
        }

        [Fact]
        public void ScreenAskingForTheViewAwareService_GetsItOnce_AndHearsItsView()
        {
            var relogin = new ReloginViewModel();
            var heard = new HeardMessages();

            ViewAwareStatus status = ViewAwareJoin.StatusOf(relogin);
            // StatusOf keeps one status per view model, so asking twice returns the same object.
            Assert.Same(status, ViewAwareJoin.StatusOf(relogin));
            // Raising the view's load on that status is what makes the relogin screen send its
            // login-timeout message.
            status.OnViewLoaded();

            Assert.Equal(new object[] { true }, heard.Payloads);
            Assert.Equal("Security.LoginTimeout", heard.Messages.Single());
            // A screen that does not ask for the service gets none.
            Assert.Null(ViewAwareJoin.StatusOf(new RibbonMenuViewModel()));
        }

        [Fact]
        public void App_SendsItsMessages_InTheShapesTheMainWindowSinks()
        {
            var heard = new HeardMessages();
            // Only the inner exception marks the refused session; the outer one is a plain
            // InvalidOperationException.
            var refused = new InvalidOperationException("wrapped", new SecurityException("Your session is no longer valid. Please log in again."));
            var other = new InvalidOperationException("no screen caught this");

            // Unhandled returns true for the refusal, which it answers with a relogin request, and
            // false for anything else, which it sends to the log.
            Assert.True(AppMessages.Unhandled(refused));
            Assert.False(AppMessages.Unhandled(other));
            AppMessages.MainWindowClosing();
            AppMessages.Exit();

            // Worked order: relogin for the refusal, a log entry for the other error, then the
            // closing check and the exit; each carries true except the log, which carries the
            // exception itself.
            Assert.Equal(new[] { "Security.ReLoginMessage", "Admin.LogUnhandledException", "Common.CheckLockedCompanyOnClosing", "Admin.OnExit" }, heard.Messages);
            Assert.Equal(new object[] { true, other, true, true }, heard.Payloads);
        }

        [Fact]
        public void DataObjectNoneHeld_IsMadeNewToFill_AsACurrencysGainLossAccount()
        {
            // Currency 1 is the base currency, so the screen works on USD, currency 2.
            Server.Store.Table<DOApplicationSettingContext>().Single().System_BaseCurrency = 1;
            Server.Store.Table<DOCurrency>().Add(new DOCurrency { CurrencyID = 1, ShortCode = "NZD", IsMajor = true });
            Server.Store.Table<DOCurrency>().Add(new DOCurrency { CurrencyID = 2, ShortCode = "USD", IsMajor = true });
            var vm = new AddEditCurrencyViewModel();
            // Selecting the currency loads in the background, and AwaitBackground waits for that
            // before the manual-rate switch.
            AwaitBackground(() => vm.SelectedCurrency = vm.Currencies.Single(c => c.ShortCode == "USD"));
            Run(vm, vm.IsManualRateCommand);
            vm.ExchangeRate = 0.61;

            // True means an account was made because the currency held none.
            Assert.True(DataObjectPath.CreateIfNone(vm, "SelectedCurrency.RealisedGainLossAccount"));
            DOFinAccountGL account = vm.SelectedCurrency.RealisedGainLossAccount;
            // One held is kept; a holder that is not there makes nothing.
            Assert.False(DataObjectPath.CreateIfNone(vm, "SelectedCurrency.RealisedGainLossAccount"));
            Assert.False(DataObjectPath.CreateIfNone(vm, "CurrencyRate.Currency"));
            account.AccountID = 40;

            // OK saves through the screen; the stored currency row then carries the new account's
            // ID 40, and the screen keeps the very object that was made.
            Assert.Equal(true, Run(vm, vm.OKCommand));
            Assert.Same(account, vm.SelectedCurrency.RealisedGainLossAccount);
            Assert.Equal(40, Server.Store.Table<DOCurrency>().Single(c => c.CurrencyID == 2).RealisedGainLossAccountID);
        }

        /// <summary>
        /// Reads a command property by name with reflection; a wrong name or a command of another
        /// type throws and fails the test.
        /// </summary>
        private static SimpleCommand<object, object> Command(object viewModel, string name)
        {
            return (SimpleCommand<object, object>)viewModel.GetType().GetProperty(name).GetValue(viewModel);
        }

        [Fact]
        public void Start_GoesOnToTheMainWindowOnlyOnTheStartupScreensOwnTrue()
        {
            // The startup screen is taken from the MEF container, as the program makes it, rather
            // than constructed.
            var startup = (StartupViewModel)MEFedMVVM.ViewModelLocator.ViewModelRepository.Instance.Resolver.Container.GetExportedValue<object>("StartupViewModel");
            // StartupOutcome watches the screen's close requests, and Passed turns true only on a
            // close with true.
            var outcome = new StartupOutcome(startup);

            // The window closed by the user, or a screen's false, is no pass (the refused licence never gives true).
            startup.RaiseCloseRequest(null);
            // A null result and a false one both leave Passed false.
            startup.RaiseCloseRequest(false);
            Assert.False(outcome.Passed);
            startup.RaiseCloseRequest(true);
            Assert.True(outcome.Passed);
            // Unregisters the container's screen from the Mediator so it hears nothing from later
            // tests.
            Mediator.Instance.Unregister(startup);
        }

        [Fact]
        public void PopupOK_RunsTheScreensOwnAcceptCommand_SoItsChecksHold()
        {
            var vm = new AddServerDefinitionViewModel();
            // The popup's OK is found by name through AcceptCommandOf and is run with true as its
            // parameter.
            var ok = (SimpleCommand<object, object>)typeof(AddServerDefinitionViewModel).GetProperty(CommandParameters.AcceptCommandOf(vm.GetType())).GetValue(vm, null);
            vm.Server.Text2 = "http://web";
            // With an address in the server name, the command returns null and shows the refusal,
            // so the popup stays open.
            Assert.Null(Run(vm, ok, true));
            Assert.Contains("Server name cannot contain http://", MessageBox.Shown);

            vm.Server.Text = "This machine";
            vm.Server.Text2 = "localhost";
            // Once both names are plain, the same command returns true.
            Assert.Equal(true, Run(vm, ok, true));
            Assert.Equal("SaveCommand", CommandParameters.AcceptCommandOf(typeof(ManageServersViewModel)));
            // A list's Add opens a new item: no accept; a saved-transaction list's OK opens the one picked; a screen without one closes with true.
            Assert.Null(CommandParameters.AcceptCommandOf(typeof(ManageCustomerGroupsViewModel)));
            foreach (Type list in new[] { typeof(ManageWriteOffProductsTransactionsViewModel), typeof(ManageOrderProductsTransactionsViewModel),
                typeof(ManageManualSaleTransactionsViewModel), typeof(ManageTransferProductsTransactionsViewModel), typeof(ManageReceiveProductsTransactionsViewModel) })
                Assert.Equal("EditCommand", CommandParameters.AcceptCommandOf(list));
            Assert.Null(CommandParameters.AcceptCommandOf(typeof(LicenceExpiredViewModel)));
        }

        [Fact]
        public void PopupOK_RunsTheCommandThatClosesTheScreen_ElseClosesWithTrue()
        {
            // The user being changed is fetched from the server by the session's own user ID.
            var vm = new PasswordChangeViewModel { User = Session.CurrentClientHelper.ClientSecurity.GetUser(Session.CurrentUserSession.User.UserID) };
            var ok = Command(vm, CommandParameters.AcceptCommandOf(vm.GetType()));
            vm.Password = "abc";
            vm.PasswordConfirm.DataValue = "abd";
            // Passwords that differ keep the command shut before it runs.
            Assert.False(ok.CanExecute(null));
            vm.Password = vm.PasswordConfirm.DataValue = " ";
            // A blank password passes the match check but is refused when run: the command returns
            // null and shows a message.
            Assert.Null(Run(vm, ok));
            Assert.Contains("Blank passwords are NOT allowed", MessageBox.Shown);

            vm.Password = vm.PasswordConfirm.DataValue = "abc";
            // Matching, non-blank passwords close the screen with true.
            Assert.Equal(true, Run(vm, ok));
            // The barcodes' Save leaves the screen open: OK closes it with true.
            Assert.Null(CommandParameters.AcceptCommandOf(typeof(ProductBarcodesViewModel)));
        }

        [Fact]
        public void PagedList_PageChangedHandsThePageGivenBesideTheButton()
        {
            var customer = new Infusion.DataObjects.Customers.DOCustomer { CustomerID = 1, CustomerCode = "SMITH" };
            Server.Store.Table<Infusion.DataObjects.Customers.DOCustomer>().Add(customer);
            // Worked paging: with 101 quotes for one customer, page 2 shows only Q101.
            for (int i = 1; i <= 101; i++)
                Server.Store.Table<Infusion.DataObjects.Customers.DOCustomerQuote>().Add(new Infusion.DataObjects.Customers.DOCustomerQuote { QuoteID = i, QuoteNumber = "Q" + i, CustomerID = 1, QuoteStatusID = 351, QuoteDate = DateTime.Today, ExpiryDate = DateTime.Today.AddDays(30) });
            ManagePendingQuotesViewModel vm = null;
            AwaitBackground(() => vm = new ManagePendingQuotesViewModel());
            ParameterNeed page = CommandParameters.NeedOf(typeof(ManagePendingQuotesViewModel), "PageChangedCommand");

            // Page changes arrive as event arguments, so the word "2" is picked into
            // EventToCommandArgs and the command runs in the background.
            AwaitBackground(() => vm.PageChangedCommand.Execute((EventToCommandArgs)CommandParameters.Pick(page, null, "2")));

            Assert.Equal(new[] { "Q101" }, vm.PendingQuotes.Select(q => q.QuoteNumber));
            // A word that is no page number hands nothing, and the button stays shut.
            foreach (string word in new[] { "two", "0" })
                Assert.False(CommandParameters.CanHand(page, CommandParameters.Pick(page, null, word)));
            // "two" is no number and 0 is no page, so CanHand refuses both; "2" is handed.
            Assert.True(CommandParameters.CanHand(page, CommandParameters.Pick(page, null, "2")));
        }

        [Fact]
        public void ListPick_GoesToTheSelectedPropertyThatBelongsToTheList()
        {
            // boundTo names the selected property that ListSelection pairs with a list, or null
            // when none is paired.
            Func<Type, string, string> boundTo = (type, list) =>
            {
                // Shown gives the type's properties, and PropertyFor picks among them the partner
                // of the named list.
                var properties = ListSelection.Shown(type);
                return ListSelection.PropertyFor(properties.Single(p => p.Name == list), properties)?.Name;
            };

            // Partners follow no single naming rule: FinObjectTypes pairs with
            // FinObjectTypeActual, and Databases pairs with SelectedItem.
            Assert.Equal("SelectedCustomerResult", boundTo(typeof(ManageCustomersViewModel), "CustomersPaged"));
            Assert.Equal("FinObjectTypeActual", boundTo(typeof(FinAccountViewModel), "FinObjectTypes"));
            Assert.Equal("SelectedAccountType", boundTo(typeof(FinAccountViewModel), "AccountTypes"));
            Assert.Equal("SelectedBankCountry", boundTo(typeof(FinAccountViewModel), "Countries"));
            // No property is paired with these lists.
            Assert.Null(boundTo(typeof(FinAccountViewModel), "AccountFunctions"));
            Assert.Null(boundTo(typeof(FinAccountViewModel), "BankAccountTypes"));
            Assert.Equal("SelectedCurrency", boundTo(typeof(FinAccountViewModel), "ActiveCurrencies"));
            Assert.Equal("SelectedItem", boundTo(typeof(LoginViewModel), "Databases"));
            // A property another list has, or a text or date no word joins to the list, is no list's pick.
            Assert.Equal("SelectedBankingMethod", boundTo(typeof(CbBankRecReceiptViewModel), "BankingMethods"));
            foreach (string list in new[] { "Branches", "PaymentMethods", "Accounts" })
                Assert.Null(boundTo(typeof(CbBankRecReceiptViewModel), list));
            Assert.Null(boundTo(typeof(CbBankRecPaymentViewModel), "Accounts"));
            Assert.Null(boundTo(typeof(SearchStaffViewModel), "AvailableViews"));
            Assert.Null(boundTo(typeof(ConnectedUsersViewModel), "ConnectedUsers"));
            Assert.Null(boundTo(typeof(AssetDepreciationViewModel), "Months"));
            // The bank deposit reads its group pick as SelectedPaymentMethod; a backorder list's pick is SelectedBackorder.
            Assert.Equal("SelectedPaymentMethod", boundTo(typeof(CbDailyBankingViewModel), "PaymentGroups"));
            Assert.Null(boundTo(typeof(CbDailyBankingViewModel), "PaymentMethods"));
            Assert.Equal("SelectedBackorder", boundTo(typeof(ManageBackordersViewModel), "PendingBackorders"));
        }

        [Fact]
        public void ListPick_ReachesTheValueItsScreenSaves()
        {
            // A country picked on a staff member's emergency contact is saved as its ID.
            var contact = Session.CurrentClientHelper.ClientStaff.CreateStaffEmergencyContact(1);
            var dialog = new ManageStaffEmergencyContactViewModel { CurrentContactDetail = contact.ContactDetail };
            dialog.CurrentViewMode = ViewMode.Add;
            var shown = ListSelection.Shown(typeof(PartyDetailsViewModel));
            // Picked sets the choice on the party-details view model that the dialog holds, the
            // way a list choice reaches it.
            ListSelection.Picked(dialog.PartyDetailVM, shown.Single(p => p.Name == "Countries"), shown, dialog.PartyDetailVM.Countries.Single(c => c.Name == "Australia"));
            Run(dialog, dialog.OKCommand);
            dialog.EndEdit();
            // After OK and EndEdit, the contact detail holds the country's ID.
            Assert.Equal(13, contact.ContactDetail.CountryID);

            // An account opened for edit starts at its stored type; the kind picked is the one saved.
            var financial = Session.CurrentClientHelper.ClientFinancial;
            var vm = new FinAccountViewModel();
            DOFinAccountGL account = SaveNewExpenseAccount(vm, "6000");
            vm.AccountID = account.AccountID;
            vm.AccountGL = financial.GetGLAccount(account.AccountID);
            shown = ListSelection.Shown(typeof(FinAccountViewModel));
            // Start sets each list to the value the account holds, before the user picks.
            foreach (var list in shown.Where(p => p.Name == "AccountTypes" || p.Name == "FinObjectTypes"))
                ListSelection.Start(vm, list, shown);
            // Only the kind is picked; the account type is left as it was opened.
            ListSelection.Picked(vm, shown.Single(p => p.Name == "FinObjectTypes"), shown, vm.FinObjectTypes.Single(k => k.Description == "GL Group"));
            vm.AccountGL.Name = "Wages";

            vm.SaveCommand.Execute(null);

            // The type stays Expense, the kind saved is GL Group, and no null-reference message
            // appears during the save.
            Assert.Equal(FinancialAccountType.Expense, vm.SelectedAccountType.Member);
            Assert.Equal((int)FinancialObjectType.GLGroup, (int)vm.AccountGL.FinObjectTypeID);
            Assert.DoesNotContain(MessageBox.Shown, m => m.Contains("Object reference"));
        }

        [Fact]
        public void InvoiceScreensNoteLookup_ItsViewBuildsWithoutReadingTheLookup()
        {
            // As CustomerInvBaseViewModel.StandardNoteLookupVM makes it: the StandardNote type builds no lookup.
            var lookup = new EntityLookupViewModel { EntityLookupType = LookupGridType.StandardNote };
            // For every property of a StandardNote lookup, ShownAs gives back the property's
            // declared type unchanged.
            foreach (var property in ListSelection.Shown(typeof(EntityLookupViewModel)))
                Assert.Equal(property.PropertyType, DataObjectPath.ShownAs(property.PropertyType, property, lookup));
        }

        [Fact]
        public void KitsetItemDialog_ShowsTheComponentAsItsClass_WithItsOwnValuesOnly()
        {
            // Not the product screen's product it holds.
            var dialog = new AddEditKitsetItemViewModel { CurrentProductComponent = new DOProductComponent { ProductObject = new DOProduct() } };
            var component = ListSelection.Shown(dialog.GetType()).Single(p => p.Name == "CurrentProductComponent");
            Assert.Equal(typeof(DOProductComponent), DataObjectPath.ShownAs(component.PropertyType, component, dialog));
            // DepthOf with a limit of 2 yields 1 for the component, so only its own values are
            // laid out.
            Assert.Equal(1, DataObjectPath.DepthOf(component, 2));
        }

        [Fact]
        public void CustomerScreen_TypesPicked_AreSavedAsTheirLookups_AndTheListsStartAtThemWhenReopened()
        {
            var lookups = Server.Store.Table<DOLookupExternal>();
            lookups.Add(new DOLookupExternal { LookupID = 312, Collection = LookupExternal.CustomerCustomerType, Code = "TRADE", Description = "Trade", IsActive = true });
            lookups.Add(new DOLookupExternal { LookupID = 322, Collection = LookupExternal.CustomerMarketingType, Code = "RADIO", Description = "Radio", IsActive = true });
            Server.Store.Table<DOCustomer>().Add(new DOCustomer { CustomerID = 1, CustomerCode = "ACME", CustomerIDNatural = "1", ContactDetail = new DOContactDetail(), PromptNotes = string.Empty });
            // open builds a fresh edit screen on the customer read back from the server, so the
            // second call sees what was saved.
            Func<AddEditCustomerViewModel> open = () => new AddEditCustomerViewModel { CanEdit = true, CurrentCustomer = Session.CurrentClientHelper.ClientCustomers.GetCustomerByCustomerIDFull(1), CurrentViewMode = ViewMode.Edit };
            var vm = open();
            var shown = ListSelection.Shown(typeof(AddEditCustomerViewModel));
            Func<string, PropertyInfo> list = name => shown.Single(p => p.Name == name);
            // A customer saved without a type starts its type list with nothing picked.
            Assert.Null(ListSelection.Start(vm, list("CustomerTypes"), shown));

            ListSelection.Picked(vm, list("CustomerTypes"), shown, vm.CustomerTypes.Single(t => t.Code == "TRADE"));
            ListSelection.Picked(vm, list("MarketingTypes"), shown, vm.MarketingTypes.Single(t => t.Code == "RADIO"));
            // The save (behind a WaitCursor, WPF, so followed through the code) stores the customer.
            Session.CurrentClientHelper.ClientCustomers.SaveCustomer(vm.CurrentCustomer);

            DOCustomer stored = Server.Store.Table<DOCustomer>().Single();
            // The picks are stored as lookup IDs: TRADE as 312, RADIO as 322.
            Assert.Equal(new[] { 312, 322 }, new[] { stored.CustomerTypeID, stored.MarketingTypeID });
            vm = open();
            // Reopened, Start sets each list back to the stored lookup.
            Assert.Equal(new[] { "TRADE", "RADIO" }, new[] { "CustomerTypes", "MarketingTypes" }.Select(name => ((DOLookupExternal)ListSelection.Start(vm, list(name), shown)).Code));
        }

        /// <summary>Hears the messages of these jobs with the argument types that MainWindowViewModel's sinks take.</summary>
        public class HeardMessages
        {
            /// <summary>
            /// Messages and Payloads grow together, so index i in both describes the same message.
            /// </summary>
            public readonly List<string> Messages = new List<string>();
            public readonly List<object> Payloads = new List<object>();

            public HeardMessages()
            {
                // Registering in the constructor means the instance hears only messages sent after
                // it is made; the Mediator finds its private sinks by their attributes.
                Mediator.Instance.Register(this);
            }

            private void Hear(string message, object payload)
            {
                Messages.Add(message);
                Payloads.Add(payload);
            }

            /// <summary>
            /// Each sink records under the message name it is bound to, and its parameter type is
            /// the payload type it accepts, such as DOReport, ReportType or a file-name string.
            /// </summary>
            [MediatorMessageSink("Report.LoadReportParameterViewMessage")] private void ReportParameters(DOReport report) { Hear("Report.LoadReportParameterViewMessage", report); }
            [MediatorMessageSink("Report.LoadReportViewMessage")] private void Reports(ReportType type) { Hear("Report.LoadReportViewMessage", type); }
            [MediatorMessageSink("Report.LoadLabelScheduleViewMessage")] private void Labels(ReportType type) { Hear("Report.LoadLabelScheduleViewMessage", type); }
            [MediatorMessageSink("Report.LoadLabelParameterViewMessage")] private void Label(string fileName) { Hear("Report.LoadLabelParameterViewMessage", fileName); }
            [MediatorMessageSink("Staff.SearchMessage")] private void SearchStaff(bool run) { Hear("Staff.SearchMessage", run); }
            [MediatorMessageSink("Security.LoginTimeout")] private void LoginTimeout(bool dummy) { Hear("Security.LoginTimeout", dummy); }
            [MediatorMessageSink("Security.ReLoginMessage")] private void ReLogin(bool dummy) { Hear("Security.ReLoginMessage", dummy); }
            [MediatorMessageSink("Admin.LogUnhandledException")] private void Log(Exception ex) { Hear("Admin.LogUnhandledException", ex); }
            [MediatorMessageSink("Common.CheckLockedCompanyOnClosing")] private void Closing(bool dummy) { Hear("Common.CheckLockedCompanyOnClosing", dummy); }
            [MediatorMessageSink("Admin.OnExit")] private void Exit(bool dummy) { Hear("Admin.OnExit", dummy); }
        }
    }
}
