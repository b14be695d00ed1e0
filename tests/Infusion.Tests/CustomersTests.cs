/*
 * Exercises the customer maintenance screens' view models against the session's store: customer
 * groups and regions, customer selection, terms and layouts, direct debit, periodic charges,
 * contract rates and the customer screen itself. The constructor empties the lookup and tax group
 * tables, so each test sees only the rows it adds through the AddLookup overloads. Dialogs a
 * command opens are read from Visualizer.Opened and prompts are answered from MessageBox.Answers.
 * Mediator messages are caught by the two sink classes at the end, which register when built and
 * so must exist before the command that sends. Customer screens are opened through OpenCustomer
 * and saved through Save.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Cinch;
using Infusion.CommonUtilities;
using Infusion.DataObjects;
using Infusion.DataObjects.Customers;
using Infusion.DataObjects.Financials;
using Infusion.DataObjects.Products;
using Infusion.Desktop;
using Infusion.ViewModels;
using Xunit;

namespace Infusion.Tests
{
    public class CustomersTests : TestSession
    {
        /// <summary>
        /// xUnit builds a new instance for every test, so this clearing runs before each one and no
        /// lookup seeded by another test is seen.
        /// </summary>
        public CustomersTests()
        {
            // These tests build the lists they read: the company's start lists go first.
            Server.Store.Table<DOLookupExternal>().Clear();
            Server.Store.Table<DOLookupInternal>().Clear();
            Server.Store.Table<DOFinTaxGroup>().Clear();
        }

        /// <summary>
        /// Returns the live table list itself, so adds and reads through it act directly on the
        /// store.
        /// </summary>
        private List<DOLookupExternal> Lookups
        {
            get { return Server.Store.Table<DOLookupExternal>(); }
        }

        private void AddLookup(LookupExternal collection, int id, string code)
        {
            // Every external lookup is seeded active, under the ID and code the caller gives.
            Lookups.Add(new DOLookupExternal { Collection = collection, LookupID = id, Code = code, IsActive = true });
        }

        private void AddLookup(LookupInternal collection, int member, string description)
        {
            // Internal lookups are keyed by collection and member number; the member is what the
            // customer's enum fields hold, as the terms and layout tests show by casting.
            Server.Store.Table<DOLookupInternal>().Add(new DOLookupInternal { Collection = collection, Member = member, Description = description });
        }

        // Customer groups and regions

        [Fact]
        public void AddCustomerGroup_SavesTheCode_AndRefusesAnEmptyOrTakenOne()
        {
            AddLookup(LookupExternal.CustomerGroup, 1, "RETAIL");
            var vm = new AddEditCustomerGroupViewModel { CurrentViewMode = ViewMode.AddMode };
            Assert.Equal("Add Customer Group", vm.DisplayName);

            // With no code typed, save is disabled and the field reports the empty-code error.
            Assert.False(vm.SaveCommand.CanExecute(null));
            Assert.Equal("The customer group code cannot be empty.", vm.GroupCode.Error);
            vm.GroupCode.DataValue = "retail";
            // Uniqueness ignores case: "retail" collides with the stored RETAIL.
            Assert.Equal("The customer group code must be unique.", vm.GroupCode.Error);

            vm.GroupCode.DataValue = "TRADE";
            Assert.True(vm.SaveCommand.CanExecute(null));
            Assert.Equal(true, Run(vm, vm.SaveCommand));
            var saved = Lookups.Single(l => l.Code == "TRADE");
            Assert.Equal(LookupExternal.CustomerGroup, saved.Collection);
            // The new group is saved in the group collection under LookupID 2, one past the stored
            // 1.
            Assert.Equal(2, saved.LookupID);
        }

        [Fact]
        public void EditCustomerRegion_KeepsItsOwnCode_AndRefusesAnotherRegionsCode()
        {
            // EAST is stored in the group collection, so it stays free for a region: uniqueness is
            // checked within one collection only.
            AddLookup(LookupExternal.CustomerRegion, 1, "NORTH");
            AddLookup(LookupExternal.CustomerRegion, 2, "SOUTH");
            AddLookup(LookupExternal.CustomerGroup, 3, "EAST");
            var manage = new ManageCustomerRegionsViewModel(true);
            // CustomerRegions[1] is SOUTH, the second region seeded; the dialog opens on its code
            // and can save straight away.
            var vm = new AddEditCustomerRegionViewModel { CurrentViewMode = ViewMode.EditMode, CurrentCustomerRegion = manage.CustomerRegions[1] };
            Assert.Equal("Edit Customer Region", vm.DisplayName);
            Assert.Equal("SOUTH", vm.RegionCode.DataValue);
            Assert.True(vm.SaveCommand.CanExecute(null));

            vm.RegionCode.DataValue = "north";
            Assert.Equal("The customer region code must be unique.", vm.RegionCode.Error);

            vm.RegionCode.DataValue = "EAST";
            // Saving writes the new code onto the same lookup row, ID 2, rather than adding a row.
            Assert.Equal(true, Run(vm, vm.SaveCommand));
            Assert.Equal("EAST", Lookups.Single(l => l.LookupID == 2).Code);
        }

        [Fact]
        public void ManageCustomerGroups_AddOpensTheDialogForANewGroup_ThenReloadsTheListAndTellsTheScreens()
        {
            var vm = new ManageCustomerGroupsViewModel();
            var before = vm.CustomerGroups;
            // The sink registers when built, so it is made before AddCommand runs in order to
            // record the change message.
            var changed = new LookupsChangedSink();

            Run(vm, vm.AddCommand);

            // The add dialog opens under the generic window key, for a new group with LookupID 0
            // in the group collection.
            var opened = Visualizer.Opened.Single();
            Assert.Equal("Common.GenericWindow", opened.Key);
            var dialog = Assert.IsType<AddEditCustomerGroupViewModel>(opened.Value);
            Assert.Equal(ViewMode.AddMode, dialog.CurrentViewMode);
            Assert.Equal(0, dialog.CurrentCustomerGroup.LookupID);
            Assert.Equal(LookupExternal.CustomerGroup, dialog.CurrentCustomerGroup.Collection);
            // After the dialog the screen holds a new list instance, and the lookups-changed
            // message carried the group collection exactly once.
            Assert.NotSame(before, vm.CustomerGroups);
            Assert.Equal(LookupExternal.CustomerGroup, changed.Received.Single());
        }

        [Fact]
        public void ManageCustomerGroups_EditOpensTheSelectedGroup()
        {
            AddLookup(LookupExternal.CustomerGroup, 1, "RETAIL");
            var vm = new ManageCustomerGroupsViewModel();
            Assert.Equal("RETAIL", vm.CustomerGroups.Single().Code);

            // Edit opens the screen's current group, here the only one, RETAIL, without the test
            // choosing it.
            Run(vm, vm.EditCommand);

            var dialog = (AddEditCustomerGroupViewModel)Visualizer.Opened.Single().Value;
            Assert.Equal("Edit Customer Group", dialog.DisplayName);
            Assert.Equal("RETAIL", dialog.GroupCode.DataValue);
        }

        [Fact]
        public void ManageCustomerGroups_DeleteAsksThenMarksTheGroupDeleted_AndNeedsASelection()
        {
            AddLookup(LookupExternal.CustomerGroup, 1, "RETAIL");
            AddLookup(LookupExternal.CustomerGroup, 2, "TRADE");
            var vm = new ManageCustomerGroupsViewModel();

            // With no group selected the command only shows a message, the single one in this
            // step.
            Run(vm, vm.DeleteCommand);
            Assert.Equal("Please select the entry to delete.", MessageBox.Shown.Single());

            vm.SelectedCustomerGroup = vm.CustomerGroups[0];
            MessageBox.Answers.Enqueue(CustomDialogResults.No);
            Run(vm, vm.DeleteCommand);
            // Answering No leaves the group untouched.
            Assert.False(Lookups[0].IsDeleted);

            // No answer is queued this time and the group is deleted. It is marked IsDeleted, not
            // removed from the table, and left out of the reloaded list.
            Run(vm, vm.DeleteCommand);
            Assert.Equal("Are you sure you want to delete the selected customer group?", MessageBox.Shown.Last());
            Assert.True(Lookups.Single(l => l.LookupID == 1).IsDeleted);
            Assert.Equal(new[] { "TRADE" }, vm.CustomerGroups.Select(g => g.Code));
        }

        [Fact]
        public void ManageCustomerRegions_DeleteDropsTheRegion_AndADoubleClickEditsOrClosesTheLookup()
        {
            AddLookup(LookupExternal.CustomerRegion, 1, "NORTH");
            // False given to the constructor leaves ButtonsVisible off.
            var vm = new ManageCustomerRegionsViewModel(false);
            Assert.False(vm.ButtonsVisible);
            Assert.Equal("NORTH", vm.CustomerRegions.Single().Code);

            // Outside lookup mode a double click opens the region editor in edit mode.
            Run(vm, vm.DoubleClickCommand);
            Assert.Equal("Edit Customer Region", ((ViewModelBase)Visualizer.Opened.Single().Value).DisplayName);

            var closed = new LookupClosedSink();
            vm.IsLookupMode = true;
            // In lookup mode the double click sends the close message with the screen's hash code
            // instead, which LookupClosedSink records.
            Run(vm, vm.DoubleClickCommand);
            Assert.Equal(vm.GetHashCode(), closed.Closed);

            // The delete runs with no answer queued, marks the region IsDeleted and empties the
            // list.
            Run(vm, vm.DeleteCommand);
            Assert.True(Lookups.Single().IsDeleted);
            Assert.Empty(vm.CustomerRegions);
        }

        // Customer selection, terms, layouts, direct debit, function keys

        [Fact]
        public void SelectCustomer_TakesTheChosenRowAsTheCustomer()
        {
            var vm = new SelectCustomerViewModel();
            vm.SelectedCustomerResult = new DOCustomerResult { CustomerID = 4, CustomerIDNatural = "1004", CustomerCode = "ACME" };

            // OK builds SelectedCustomer from the chosen result row's ID, account number and code,
            // and closes with true.
            Assert.Equal(true, Run(vm, vm.OKCommand));
            Assert.Equal(4, vm.SelectedCustomer.CustomerID);
            Assert.Equal("1004", vm.SelectedCustomer.CustomerIDNatural);
            Assert.Equal("ACME", vm.SelectedCustomer.CustomerCode);
        }

        [Fact]
        public void TermsPricing_ShowsTheCustomersTerms_AndWritesBackWhatIsPicked()
        {
            // Payment type member 7 and finance charge Yes are the values that show the payment
            // count and the finance rate.
            AddLookup(LookupInternal.CustomerPaymentTypes, (int)CustomerPaymentTypes.Prepaid, "Prepaid");
            AddLookup(LookupInternal.CustomerPaymentTypes, 7, "20th of the month");
            AddLookup(LookupInternal.CustomerFinanceCharges, (int)CustomerFinanceCharges.Yes, "Yes");
            AddLookup(LookupInternal.CustomerFinanceCharges, 9, "No");
            AddLookup(LookupExternal.ProductPricingTableMember, 5, "WHOLESALE");
            var customer = new DOCustomer { PaymentTermsEnum = (CustomerPaymentTypes)7, FinanceChargesEnum = CustomerFinanceCharges.Yes, DefaultPricingLevel = 5 };
            var vm = new CustomerTermsPricingViewModel { CurrentCustomer = customer };

            Assert.Equal("20th of the month", vm.SelectedPaymentType.Description);
            Assert.True(vm.IsPaymentCountVisible);
            Assert.True(vm.IsFinanceRateVisible);
            Assert.Equal("WHOLESALE", vm.SelectedPricingLevel.Code);

            // PaymentTypes[0] is Prepaid and FinanceCharges[1] is member 9, following the seeded
            // order; both hide their extra field.
            vm.SelectedPaymentType = vm.PaymentTypes[0];
            vm.SelectedFinanceCharge = vm.FinanceCharges[1];
            Assert.False(vm.IsPaymentCountVisible);
            Assert.False(vm.IsFinanceRateVisible);
            // Each pick is written straight to the customer's enum fields, without any save.
            Assert.Equal(CustomerPaymentTypes.Prepaid, customer.PaymentTermsEnum);
            Assert.Equal(9, (int)customer.FinanceChargesEnum);
        }

        [Fact]
        public void TermsPricing_EditDirectDebitSettingsOpensThemForTheCustomer()
        {
            var customer = new DOCustomer { CustomerID = 3 };
            var vm = new CustomerTermsPricingViewModel();
            vm.CurrentCustomer = customer;

            Run(vm, vm.EditDirectDebitSettingsCommand);

            var dialog = Assert.IsType<CustomerDirectDebitViewModel>(Visualizer.Opened.Single().Value);
            // The dialog receives the same customer instance, not a copy, and opens titled for
            // editing.
            Assert.Same(customer, dialog.CurrentCustomer);
            Assert.Equal("Edit Direct Debit Settings", dialog.DisplayName);
        }

        [Fact]
        public void DirectDebit_ListsItsDisplayTypes_AndClosesWithOKOrCancel()
        {
            AddLookup(LookupInternal.BuilderCustomerDisplayType, 1, "Customer code");
            AddLookup(LookupInternal.BuilderOurDisplayType, 1, "Our name");
            var vm = new CustomerDirectDebitViewModel();

            // The two display-type lists come from their own internal lookup collections.
            Assert.Equal("Customer code", vm.CustomerDisplayTypes.Single().Description);
            Assert.Equal("Our name", vm.OurDisplayTypes.Single().Description);
            // OK closes with true and Cancel with false.
            Assert.Equal(true, Run(vm, vm.OKCommand));
            Assert.Equal(false, Run(vm, vm.CancelCommand));
        }

        [Fact]
        public void LayoutSetup_ShowsTheCustomersLayouts_AndWritesBackWhatIsPicked()
        {
            foreach (var list in new[] { LookupInternal.CustomerInvoiceLayout, LookupInternal.CustomerQuoteLayout, LookupInternal.CustomerPackingSlipLayout,
                LookupInternal.CustomerInvoiceEmailLayout, LookupInternal.CustomerQuoteEmailLayout, LookupInternal.CustomerStatementEmailLayout })
            {
                // Each of the six layout lists gets members 1 and 2, described by the enum's name
                // followed by "standard" or "compact".
                AddLookup(list, 1, list + " standard");
                AddLookup(list, 2, list + " compact");
            }
            // Invoice layout 2 maps to compact and statement email 1 to standard. The quote layout
            // is not set, matches no seeded member, and so has no selection.
            var customer = new DOCustomer { InvoiceLayoutEnum = (CustomerInvoiceLayoutTypes)2, StatementsEmailLayoutEnum = (CustomerStatementEmailLayoutTypes)1 };
            var vm = new CustomerLayoutSetupViewModel { CurrentCustomer = customer };

            Assert.Equal("CustomerInvoiceLayout compact", vm.SelectedInvoiceLayoutType.Description);
            Assert.Equal("CustomerStatementEmailLayout standard", vm.SelectedStatementsEmailLayoutType.Description);
            Assert.Null(vm.SelectedQuoteLayoutType);

            // Index 1 is member 2 and index 0 is member 1; picking them writes those numbers back
            // to the customer.
            vm.SelectedQuoteLayoutType = vm.QuoteLayoutType[1];
            vm.SelectedPackingSlipLayoutType = vm.PackingSlipLayoutType[0];
            Assert.Equal(2, (int)customer.QuoteLayoutEnum);
            Assert.Equal(1, (int)customer.PackingSlipLayoutEnum);
        }

        [Fact]
        public void InvoiceFunctionKeys_OKClosesThePopupAndItsWorkspace()
        {
            var vm = new CustomerInvoiceFunctionKeysViewModel();
            bool workspaceClosed = false;
            vm.CloseWorkSpace += (s, e) => workspaceClosed = true;

            // OK both closes the popup with true and raises CloseWorkSpace.
            Assert.Equal(true, Run(vm, vm.OKCommand));
            Assert.True(workspaceClosed);
        }

        // Periodic charges

        [Fact]
        public void PeriodicCharges_AddOpensANewChargeForTheCustomer()
        {
            // The charges screen is built for entity 12 of the customer type; Add passes that ID
            // to the new charge and opens the dialog in add mode.
            var vm = new PeriodicChargesViewModel(12, PeriodicChargeEntityType.Customer);

            Run(vm, vm.AddChargeCommand);

            var dialog = Assert.IsType<AddEditPeriodicChargeViewModel>(Visualizer.Opened.Single().Value);
            Assert.Equal("Add Periodic Charge", dialog.DisplayName);
            Assert.Equal(ViewMode.Add, dialog.CurrentViewMode);
            Assert.Equal(12, dialog.CurrentCharge.EntityID);
        }

        [Fact]
        public void PeriodicCharges_EditOpensTheChargeAsSaved_AndDeleteRemovesItWhenConfirmed()
        {
            var charges = Server.Store.Table<DOPeriodicCharge>();
            charges.Add(new DOPeriodicCharge { PeriodicChargeID = 1, EntityID = 12, Description = "Rent", Frequency = 3 });
            var vm = new PeriodicChargesViewModel(12, PeriodicChargeEntityType.Customer) { CurrentViewMode = ViewMode.Edit };
            // The selection is fetched through the client's by-entity call for customer entity 12,
            // the charge seeded above.
            vm.SelectedCharge = Session.CurrentClientHelper.ClientCustomers.GetPeriodicChargesByEntity(PeriodicChargeEntityType.Customer, 12).Single();

            // A double click in edit mode opens the charge with its saved frequency of 3.
            Run(vm, vm.DoubleClickCommand);
            var dialog = (AddEditPeriodicChargeViewModel)Visualizer.Opened.Single().Value;
            Assert.Equal("Edit Periodic Charge", dialog.DisplayName);
            Assert.Equal(3, dialog.Frequency);

            // No keeps the charge; the next delete runs with the queue empty and removes it from
            // the table.
            MessageBox.Answers.Enqueue(CustomDialogResults.No);
            Run(vm, vm.DeleteChargeCommand);
            Assert.Single(charges);
            Run(vm, vm.DeleteChargeCommand);
            Assert.Empty(charges);
        }

        [Fact]
        public void AddEditPeriodicCharge_SavesTheChargeToTheAccount_AndNeedsADueDate()
        {
            Server.Store.Table<DOFinTaxGroup>().Add(new DOFinTaxGroup { TaxGroupID = 4, TaxGroup = "GST New Zealand" });
            var vm = new AddEditPeriodicChargeViewModel { CurrentCharge = Session.CurrentClientHelper.ClientCustomers.CreatePeriodicCharge(PeriodicChargeEntityType.Customer, 12) };
            // Only one tax group exists, so the list holds it alone and the charge defaults to it.
            Assert.Equal(4, vm.TaxGroups.Single().TaxGroupID);
            // The charge's description comes from the chosen GL account's name; no description is
            // typed anywhere.
            vm.SelectedEntity = new DOFinAccountGL { AccountID = 310, Name = "Rent received" };
            // OK stays disabled while the due date is empty, with the due-date error shown.
            Assert.False(vm.OKCommand.CanExecute(null));
            Assert.Equal("Please enter a valid due date.", vm.NextDueDate.Error);

            vm.NextDueDate.DataValue = new DateTime(2026, 7, 1);
            vm.FrequencyType = PeriodicChargeFrequencyType.Months;
            vm.Frequency = 1;
            vm.TotalAmount = 1200;
            vm.PaymentsRemaining = 12;
            Assert.Equal(true, Run(vm, vm.OKCommand));

            var saved = Server.Store.Table<DOPeriodicCharge>().Single();
            // Every compared field is one the dialog set; TotalAmount is saved as the decimal
            // 1200.
            Assert.Equal(new object[] { 12, 310, 4, "Rent received", PeriodicChargeFrequencyType.Months, 1, 1200m, 12, new DateTime(2026, 7, 1) },
                new object[] { saved.EntityID, saved.GLAccountID, saved.TaxGroupID, saved.Description, saved.FrequencyType, saved.Frequency, saved.TotalAmount, saved.PaymentsRemaining, saved.NextDueDate });
        }

        [Fact]
        public void AddEditPeriodicCharge_TaxGroupDefaultsToNewZealand_ElseTheFirst_AndFrequencyNamesItsUnit()
        {
            // With a group named GST New Zealand present it is the default even though it is
            // second in the list; once it is removed, the first group is chosen instead.
            var groups = Server.Store.Table<DOFinTaxGroup>();
            groups.Add(new DOFinTaxGroup { TaxGroupID = 1, TaxGroup = "Exempt" });
            groups.Add(new DOFinTaxGroup { TaxGroupID = 2, TaxGroup = "GST New Zealand" });
            var vm = new AddEditPeriodicChargeViewModel { CurrentCharge = new DOPeriodicCharge() };
            Assert.Equal(2, vm.TaxGroups.Count);
            Assert.Equal(2, vm.CurrentCharge.TaxGroupID);

            groups.RemoveAt(1);
            vm = new AddEditPeriodicChargeViewModel { CurrentCharge = new DOPeriodicCharge() };
            Assert.Single(vm.TaxGroups);
            Assert.Equal(1, vm.CurrentCharge.TaxGroupID);

            // The frequency label names the unit of the chosen FrequencyType.
            vm.FrequencyType = PeriodicChargeFrequencyType.Months;
            Assert.Equal("Number of Months", vm.FrequencyDisplayText);
            vm.FrequencyType = PeriodicChargeFrequencyType.Days;
            Assert.Equal("Number of Days", vm.FrequencyDisplayText);
        }

        // Contract rates

        [Fact]
        public void ContractRates_AddOpensANewRateForTheCustomer_AndEditOpensTheRateWithItsProduct()
        {
            Server.Store.Table<DOProduct>().Add(new DOProduct { ProductID = 8 });
            // Rate 1 belongs to customer 5 at product level for product 8, with a fixed rate of
            // 9.5.
            Server.Store.Table<DOCustomerContractRate>().Add(new DOCustomerContractRate { CustomerContractRateID = 1, CustomerID = 5, ContractRateEntityType = ProductPricingLevelType.Product, EntityID = 8, FixedRate = 9.5m });
            var vm = new CustomerContractRateViewModel(5) { CurrentViewMode = ViewMode.View };

            // Add passes the screen's customer ID to the new rate.
            Run(vm, vm.AddContractRateCommand);
            var add = (AddEditCustomerContractRateViewModel)Visualizer.Opened.Last().Value;
            Assert.Equal("Add Contract Rate", add.DisplayName);
            Assert.Equal(5, add.CurrentContractRate.CustomerID);

            vm.SelectedContractRate = vm.ContractRates.Single();
            // Editing resolves EntityID 8 to the stored product, shows the fixed rate 9.5 as a
            // double and names the product grid.
            Run(vm, vm.DoubleClickCommand);
            var edit = (AddEditCustomerContractRateViewModel)Visualizer.Opened.Last().Value;
            Assert.Equal("Edit Contract Rate", edit.DisplayName);
            Assert.Equal(8, ((DOProduct)edit.SelectedEntity).ProductID);
            Assert.Equal(9.5, edit.FixedRate);
            Assert.Equal("Product", edit.CurrentGridTypeDisplay);
        }

        [Fact]
        public void ContractRates_DeleteRemovesTheRate_NotAPeriodicChargeOfTheSameNumber()
        {
            // Both rows use ID 1 in different tables; deleting the rate must touch only the
            // contract rate table.
            Server.Store.Table<DOCustomerContractRate>().Add(new DOCustomerContractRate { CustomerContractRateID = 1, CustomerID = 5 });
            Server.Store.Table<DOPeriodicCharge>().Add(new DOPeriodicCharge { PeriodicChargeID = 1 });
            var vm = new CustomerContractRateViewModel(5);
            vm.SelectedContractRate = vm.ContractRates.Single();

            // No answer is queued; the question is the only message shown and the rate is deleted.
            Run(vm, vm.DeleteContractRateCommand);

            Assert.Equal("Are you sure you want to deleted the Customer Contract Rate?", MessageBox.Shown.Single());
            Assert.Empty(Server.Store.Table<DOCustomerContractRate>());
            Assert.Single(Server.Store.Table<DOPeriodicCharge>());
        }

        [Fact]
        public void AddEditContractRate_SavesAFixedRateForTheProductGroup()
        {
            var vm = new AddEditCustomerContractRateViewModel { CurrentViewMode = ViewMode.Add };
            vm.CurrentContractRate = Session.CurrentClientHelper.ClientCustomers.CreateCustomerContractRate(5);
            // Choosing the product-group level switches the lookup grid to product groups; OK
            // waits for an entity.
            vm.CurrentContractType = ProductPricingLevelType.ProductGroup;
            Assert.Equal(LookupGridType.ProductGroupLookup, vm.CurrentGridType);
            Assert.False(vm.OKCommand.CanExecute(null));

            vm.SelectedEntity = new DOProductGroup { ProductGroupID = 21 };
            vm.FixedRate = 12.5;
            // Once a fixed rate is entered, the percentage field is disabled.
            Assert.False(vm.IsPercentageEnabled);
            Assert.Equal(true, Run(vm, vm.OKCommand));

            var saved = Server.Store.Table<DOCustomerContractRate>().Single();
            // The saved row holds group 21 with a fixed rate of 12.5 and a percentage of 0.
            Assert.Equal(new object[] { 5, ProductPricingLevelType.ProductGroup, 21, 12.5m, 0m },
                new object[] { saved.CustomerID, saved.ContractRateEntityType, saved.EntityID, saved.FixedRate, saved.PercentageRate });
        }

        [Fact]
        public void AddEditContractRate_OKNeedsAnEntityOfTheLevel_ARate_AndAPercentageTypeForAPercentage()
        {
            var vm = new AddEditCustomerContractRateViewModel { CurrentContractRate = new DOCustomerContractRate { CustomerID = 5 } };
            vm.CurrentContractType = ProductPricingLevelType.Product;
            // A product type does not fit the product level, so OK stays disabled despite a rate
            // being set.
            vm.SelectedEntity = new DOProductType { ProductTypeID = 2 };
            vm.FixedRate = 3;
            Assert.False(vm.OKCommand.CanExecute(null));

            vm.SelectedEntity = new DOProduct { ProductID = 2 };
            Assert.True(vm.OKCommand.CanExecute(null));

            // A fixed rate of 0 counts as no rate, and a percentage alone disables the fixed rate
            // but still needs a percentage type.
            vm.FixedRate = 0;
            Assert.False(vm.OKCommand.CanExecute(null));
            vm.Percentage = 0.1;
            Assert.False(vm.IsFixedRateEnabled);
            Assert.False(vm.OKCommand.CanExecute(null));

            // PercentageTypes[1] is taken from a fresh rates screen and its member set on the
            // rate.
            var discountOffSellingPrice = new CustomerContractRateViewModel(5).PercentageTypes[1];
            vm.CurrentContractRate.PercentageType = (CustomerContractRatePercentType)discountOffSellingPrice.Member;
            Assert.True(vm.OKCommand.CanExecute(null));
            Assert.Equal(true, Run(vm, vm.OKCommand));
            // The entered percentage 0.1 is saved as 10, so it is stored multiplied by 100.
            Assert.Equal(10m, Server.Store.Table<DOCustomerContractRate>().Single().PercentageRate);
        }

        // The customer screen as MainWindowViewModel's DisplayCustomerManage opens it (its sinks are followed through the
        // code: the main window cannot be built under Mono): the customer fetched, then the mode the sink was sent with.

        private AddEditCustomerViewModel OpenCustomer(int customerID, ViewMode viewMode)
        {
            // Each call builds a new screen on a fresh fetch, so reopening reads what the store
            // holds, not the earlier screen's state.
            var vm = new AddEditCustomerViewModel { CanEdit = true };
            vm.CurrentCustomer = Session.CurrentClientHelper.ClientCustomers.GetCustomerByCustomerIDFull(customerID);
            vm.CurrentViewMode = viewMode;
            return vm;
        }

        private void AddCustomer(int id, string code)
        {
            // Unlike the sales tests' helper, the account number is the ID as text and no country
            // is seeded.
            Server.Store.Table<DOCustomer>().Add(new DOCustomer { CustomerID = id, CustomerCode = code, CustomerIDNatural = id.ToString(), ContactDetail = new DOContactDetail(), PromptNotes = string.Empty });
        }

        [Fact]
        public void CustomerOpenedForEnquiry_CannotSave_ButOffersEdit()
        {
            AddCustomer(1, "SMITH");

            var vm = OpenCustomer(1, ViewMode.EnquireView);

            // Enquiry mode disables save and the code field, offers the switch to edit, and says
            // so in the title.
            Assert.False(vm.SaveCommand.CanExecute(null));
            Assert.True(vm.EditViewCommand.CanExecute(null));
            Assert.False(vm.CustomerCode.IsEditable);
            Assert.Contains("Enquire", vm.DisplayName);

            // Edit mode reverses both commands and names the mode in the title.
            vm = OpenCustomer(1, ViewMode.EditView);
            Assert.True(vm.SaveCommand.CanExecute(null));
            Assert.False(vm.EditViewCommand.CanExecute(null));
            Assert.Contains("Edit", vm.DisplayName);
        }

        [Fact]
        public void CustomerLayoutChosen_SurvivesReopening()
        {
            foreach (var list in new[] { LookupInternal.CustomerInvoiceLayout, LookupInternal.CustomerStatementEmailLayout })
            {
                // Members 0 and 1 here, so a customer whose layouts are not set shows member 0,
                // Standard.
                AddLookup(list, 0, "Standard");
                AddLookup(list, 1, "Detailed");
            }
            AddCustomer(1, "SMITH");
            var vm = OpenCustomer(1, ViewMode.EditView);
            Assert.Equal("Standard", vm.LayoutsVM.SelectedInvoiceLayoutType.Description);

            vm.LayoutsVM.SelectedInvoiceLayoutType = vm.LayoutsVM.InvoiceLayoutType[1];
            vm.LayoutsVM.SelectedStatementsEmailLayoutType = vm.LayoutsVM.StatementsEmailLayoutType[1];
            // What the save (under a wait cursor, WPF: followed through the code) sends once the layouts are in the customer.
            Session.CurrentClientHelper.ClientCustomers.SaveCustomer(vm.CurrentCustomer);

            vm = OpenCustomer(1, ViewMode.EnquireView);
            // Both picks, written into the customer and saved, are read back from the store by a
            // fresh screen.
            Assert.Equal("Detailed", vm.LayoutsVM.SelectedInvoiceLayoutType.Description);
            Assert.Equal("Detailed", vm.LayoutsVM.SelectedStatementsEmailLayoutType.Description);
        }

        [Fact]
        public void CustomerEdit_ACountryChosenButNotSaved_LeavesTheStoredCustomer()
        {
            AddCustomer(1, "SMITH");
            var vm = OpenCustomer(1, ViewMode.EditView);

            // Country 13 is set on the open screen's customer, and cancelling does not save it.
            vm.ContactDetailVM.Country.DataValue = 13;
            Run(vm, vm.CancelCommand);

            // The screen's customer shows the chosen country while the stored row still has none,
            // so the fetched customer is a separate object from the store's.
            Assert.Equal("Australia", vm.CurrentCustomer.ContactDetail.Country.Name);
            Assert.Null(Server.Store.Table<DOCustomer>().Single().ContactDetail.Country);
        }

        /// <summary>The save's own calls (it runs under a wait cursor, WPF: followed through the code): the screen into its customer, then SaveCustomer.</summary>
        private void Save(AddEditCustomerViewModel vm)
        {
            // Calls the screen's private ConvertViewModelToDataModel by name through reflection.
            // Renaming it, or giving it parameters, breaks this call: GetMethod then returns null
            // or Invoke rejects the argument count.
            typeof(AddEditCustomerViewModel).GetMethod("ConvertViewModelToDataModel", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(vm, null);
            Session.CurrentClientHelper.ClientCustomers.SaveCustomer(vm.CurrentCustomer);
        }

        [Fact]
        public void NewCustomers_AreNamedByTradingNameOrFullName_OnTheCustomerListAndTheGrid()
        {
            // As the main window's add opens the screen: a new customer from the server.
            var business = new AddEditCustomerViewModel { CurrentCustomer = Session.CurrentClientHelper.ClientCustomers.CreateCustomer(true), CurrentViewMode = ViewMode.AddNew };
            // The business keeps the default account type and is named by its trading name; the
            // person, with account type Person, is named by first and last name.
            business.CustomerCode.DataValue = "KAURI";
            business.TradingName.DataValue = "Kauri Joinery";
            Save(business);
            var person = new AddEditCustomerViewModel { CurrentCustomer = Session.CurrentClientHelper.ClientCustomers.CreateCustomer(true), CurrentViewMode = ViewMode.AddNew };
            person.CustomerCode.DataValue = "TANE";
            person.CustomerAccountType = CustomerAccountType.Person;
            person.FirstName.DataValue = "Mere";
            person.LastName.DataValue = "Tane";
            Save(person);

            var list = new ReportParameterViewModel { CurrentReport = Session.CurrentClientHelper.ClientCommon.GetReport("Customer.List", 1, 1, ReportParameterDisplayType.Default) };
            Run(list, list.PreviewReportCommand);
            string page = ((ReportViewerViewModel)Visualizer.Opened.Last().Value).ReportDocument.Pages.Single();
            // The customer list report's page ends with one tab-separated line per customer: code,
            // name and a 0.00 balance, in save order.
            Assert.EndsWith("KAURI\tKauri Joinery\t0.00" + Environment.NewLine + "TANE\tMere Tane\t0.00", page);
            // The customers grid's page (its background worker's call: the grid itself is a CollectionViewSource, WPF).
            long count;
            var grid = Session.CurrentClientHelper.ClientCustomers.GetCustomersPaged(true, true, string.Empty, 0, 100, out count);
            // The grid rows carry the same display names, and DisplayText.Of joins code and name
            // with " - ".
            Assert.Equal(new[] { "Kauri Joinery", "Mere Tane" }, grid.Select(c => c.CustomerDisplayName));
            // The rows as the program's window shows them.
            Assert.Equal(new[] { "KAURI - Kauri Joinery", "TANE - Mere Tane" }, grid.Select(DisplayText.Of));
        }

        [Fact]
        public void CustomerEdit_APhoneTypedOnTheDetailsTab_IsSavedWithTheCustomer()
        {
            AddCustomer(1, "BROWN");
            var vm = OpenCustomer(1, ViewMode.EditView);
            // The phone and email are typed on the contact detail screen; Save must carry them
            // into the customer before SaveCustomer, and reopening reads them back from the store.
            vm.ContactDetailVM.PhoneBusiness.DataValue = "03 548 1234";
            vm.ContactDetailVM.EmailBusiness.DataValue = "bob@brown.co.nz";

            Save(vm);

            vm = OpenCustomer(1, ViewMode.EnquireView);
            Assert.Equal(new[] { "03 548 1234", "bob@brown.co.nz" }, new[] { vm.ContactDetailVM.PhoneBusiness.DataValue, vm.ContactDetailVM.EmailBusiness.DataValue });
        }
    }

    /// <summary>Stands where the screens listen for changed lookup lists.</summary>
    public class LookupsChangedSink
    {
        /// <summary>
        /// Collects each collection sent, in the order received; one add command yields one entry.
        /// </summary>
        public readonly List<LookupExternal> Received = new List<LookupExternal>();

        public LookupsChangedSink()
        {
            // Registering makes the mediator call the attributed method below, so the sink hears
            // only messages sent after it is built.
            Mediator.Instance.Register(this);
        }

        /// <summary>
        /// The key string must match the sender's message key exactly for the message to arrive.
        /// </summary>
        [MediatorMessageSink("Common.LookupExternalsChanged")]
        private void Changed(LookupExternal collection)
        {
            Received.Add(collection);
        }
    }

    /// <summary>Stands where the entity lookup listens for a pick that closes it.</summary>
    public class LookupClosedSink
    {
        /// <summary>
        /// Holds the hash code carried by the last close message; it stays 0 until one arrives.
        /// </summary>
        public int Closed;

        public LookupClosedSink()
        {
            Mediator.Instance.Register(this);
        }

        /// <summary>
        /// Receives the screen's hash code, which the regions test compares with the screen's
        /// GetHashCode to show the message came from that screen.
        /// </summary>
        [MediatorMessageSink("Common.CloseEntityLookupViewMessage ")]
        private void Close(int hashCode)
        {
            Closed = hashCode;
        }
    }
}
