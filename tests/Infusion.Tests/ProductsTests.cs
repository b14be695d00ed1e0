/*
 * Exercises the product catalogue view models against the test session's server store: groups, sub
 * groups and types, locations and bins, price levels and list prices, custom rule sets,
 * promotions, barcodes, price lookups and kitset repricing. Each test seeds rows into the store's
 * tables, builds a view model, drives its commands through Run, and then asserts on the store, on
 * the view model and on what the message box and visualizer doubles recorded. Dialogs never block:
 * an action queued on Visualizer.Actions plays the user in the next dialog that opens, and
 * MessageBox.Answers supplies confirmation replies. The asserts show that when no answer is queued
 * the confirmation goes through. A settings context round-tripped through a data contract
 * serializer stands in for what the client receives, and SettingsSink catches the settings-changed
 * mediator message.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.Serialization;
using Cinch;
using Infusion.CommonUtilities;
using Infusion.DataObjects;
using Infusion.DataObjects.Financials;
using Infusion.DataObjects.Products;
using Infusion.DataObjects.Transient;
using Infusion.ViewModels;
using Xunit;

namespace Infusion.Tests
{
    /// <summary>The product catalogue and its pricing: groups, sub groups, types, locations, price levels, barcodes, promotions.</summary>
    public class ProductsTests : TestSession
    {
        /// <summary>
        /// The single application settings row in the store, kept so that tests can change it
        /// before handing a copy to the session.
        /// </summary>
        private readonly DOApplicationSettingContext _settings;

        public ProductsTests()
        {
            // Single throws unless the base session seeded exactly one settings row, so every test
            // shares that one row.
            _settings = Server.Store.Table<DOApplicationSettingContext>().Single();
            // Lookups are cleared so that each test holds only the price levels it adds through
            // PriceLevel, which keeps counts and orderings such as "Retail, Old, Trade" exact.
            Server.Store.Table<DOLookupExternal>().Clear();
        }

        /// <summary>
        /// Adds a price level as a lookup in the ProductPricingLevel collection. Its LookupID is
        /// the number that the settings fields Products_Price1 to Price3 point at, as the list
        /// price tests show.
        /// </summary>
        private DOLookupExternal PriceLevel(int id, string description, bool isActive = true)
        {
            var level = new DOLookupExternal { LookupID = id, Collection = LookupExternal.ProductPricingLevel, Description = description, IsActive = isActive };
            Server.Store.Table<DOLookupExternal>().Add(level);
            return level;
        }

        /// <summary>
        /// Adds an active product whose description is derived from its code ("SAW" gives "SAW
        /// product"). The pricing levels passed in are copied into a list, so a product with no
        /// levels has an empty list rather than null.
        /// </summary>
        private DOProduct Product(int id, string code, params DOProductPricingLevel[] levels)
        {
            var product = new DOProduct { ProductID = id, ProductCode = code, Description = code + " product", IsActive = true, PricingLevels = levels.ToList() };
            Server.Store.Table<DOProduct>().Add(product);
            return product;
        }

        /// <summary>
        /// Builds a product's price row. PricingLevelID is the row's own id, which promotions refer
        /// to (10 and 11 in the promo date test), while LookupExternalObject ties the row to the
        /// price level lookup.
        /// </summary>
        private static DOProductPricingLevel Priced(int pricingLevelID, DOLookupExternal priceLevel, decimal price)
        {
            return new DOProductPricingLevel { PricingLevelID = pricingLevelID, LookupExternalObject = priceLevel, PriceExclusive = price };
        }

        #region Groups, sub groups and types

        /// <summary>
        /// With one active price level and one pricing method, the new group is expected to get
        /// exactly one pricing level, Retail, showing that method's description. CreateProductGroup
        /// supplies the record the dialog edits.
        /// </summary>
        [Fact]
        public void AddEditProductGroup_SavesTheCodeAndPricing()
        {
            Server.Store.Table<DOProductPricingMethod>().Add(new DOProductPricingMethod { ProductPricingMethodID = 4, Description = "Markup" });
            PriceLevel(1, "Retail");
            var vm = new AddEditProductGroupViewModel { CurrentViewMode = ViewMode.AddNewRecord };
            vm.CurrentProductGroup = Session.CurrentClientHelper.ClientProducts.CreateProductGroup();
            vm.GroupCode.DataValue = "TOOLS";

            Assert.Equal(true, Run(vm, vm.SaveCommand));

            var saved = Server.Store.Table<DOProductGroup>().Single();
            Assert.Equal("TOOLS", saved.Code);
            Assert.Equal("Retail", saved.PricingLevels.Single().LookupExternalObject.Description);
            Assert.Equal("Markup", vm.PricingLevelVM.PricingLevels.Single().PricingMethodDescription);
        }

        /// <summary>
        /// The stored group is "TOOLS" under ID 2's rival ID 1, so typing "tools" shows that the
        /// uniqueness check ignores case and skips the group being edited. Each time exactly one
        /// broken rule is expected, and either rule keeps Save disabled.
        /// </summary>
        [Fact]
        public void AddEditProductGroup_RefusesACodeAnotherGroupHas()
        {
            Server.Store.Table<DOProductGroup>().Add(new DOProductGroup { ProductGroupID = 1, Code = "TOOLS" });
            var vm = new AddEditProductGroupViewModel { CurrentProductGroup = new DOProductGroup { ProductGroupID = 2, PricingLevels = new List<DOProductPricingLevel>() } };

            vm.GroupCode.DataValue = "tools";
            Assert.Equal("The product group code must be unique.", vm.GroupCode.GetBrokenRules().Single().Description);
            Assert.False(vm.SaveCommand.CanExecute(null));
            vm.GroupCode.DataValue = "";
            Assert.Equal("The product group code cannot be empty.", vm.GroupCode.GetBrokenRules().Single().Description);
            Assert.False(vm.SaveCommand.CanExecute(null));
        }

        /// <summary>
        /// Drives the full life cycle through the manager. Each queued action fills in and saves
        /// the add/edit dialog that the manager opens, and the asserts check that both the store
        /// and the manager's list follow.
        /// </summary>
        [Fact]
        public void ManageProductGroups_AddsEditsAndDeletes()
        {
            var vm = new ManageProductGroupsViewModel();
            Visualizer.Actions.Enqueue(d =>
            {
                var add = (AddEditProductGroupViewModel)d;
                add.GroupCode.DataValue = "TOOLS";
                Run(add, add.SaveCommand);
            });
            Run(vm, vm.AddCommand);
            Assert.Equal("TOOLS", vm.ProductGroups.Single().Code);

            // The list is re-read after the add, so the group is selected again from it before
            // editing.
            vm.SelectedProductGroup = vm.ProductGroups.Single();
            Visualizer.Actions.Enqueue(d =>
            {
                var edit = (AddEditProductGroupViewModel)d;
                edit.GroupCode.DataValue = "HARDWARE";
                Run(edit, edit.SaveCommand);
            });
            Run(vm, vm.EditCommand);
            // The manager is expected to switch its dialog to EditMode for an edit; the add path
            // in the first test used AddNewRecord.
            Assert.Equal(ViewMode.EditMode, vm.AddEditProductGroupVM.CurrentViewMode);
            Assert.Equal("HARDWARE", Server.Store.Table<DOProductGroup>().Single().Code);

            // No confirmation answer is queued here, so the delete proceeds and removes the row
            // from the store and the list.
            vm.SelectedProductGroup = vm.ProductGroups.Single();
            Run(vm, vm.DeleteCommand);
            Assert.Empty(Server.Store.Table<DOProductGroup>());
            Assert.Empty(vm.ProductGroups);
        }

        /// <summary>
        /// Each of the three codes is used by exactly one product, through ProductGroupID 3,
        /// ProductSubGroupID 4 and ProductTypeID 5 respectively. Each manager counts those uses and
        /// refuses the delete with a message naming the code and the count.
        /// </summary>
        [Fact]
        public void DeletingAGroupSubGroupOrTypeThatProductsUse_IsRefusedWithTheReason()
        {
            Server.Store.Table<DOProductGroup>().Add(new DOProductGroup { ProductGroupID = 3, Code = "TOOLS" });
            Server.Store.Table<DOProductSubGroup>().Add(new DOProductSubGroup { ProductSubGroupID = 4, Code = "SAWS" });
            Server.Store.Table<DOProductType>().Add(new DOProductType { ProductTypeID = 5, Code = "STOCK" });
            Product(1, "SAW1").ProductGroupID = 3;
            Product(2, "SAW2").ProductSubGroupID = 4;
            Product(3, "SAW3").ProductTypeID = 5;

            var groups = new ManageProductGroupsViewModel();
            groups.SelectedProductGroup = groups.ProductGroups.Single();
            Run(groups, groups.DeleteCommand);
            var subGroups = new ManageProductSubGroupsViewModel();
            subGroups.SelectedProductSubGroup = subGroups.ProductSubGroups.Single();
            Run(subGroups, subGroups.DeleteCommand);
            var types = new ManageProductTypesViewModel();
            types.SelectedProductType = types.ProductTypes.Single();
            Run(types, types.DeleteCommand);

            // The three refusals are expected in the order the deletes ran, and each row is still
            // in its table afterwards.
            Assert.Equal(new[]
            {
                "The product group TOOLS is used by 1 product(s) and can't be deleted.",
                "The product sub group SAWS is used by 1 product(s) and can't be deleted.",
                "The product type STOCK is used by 1 product(s) and can't be deleted."
            }, MessageBox.Shown);
            Assert.Single(Server.Store.Table<DOProductGroup>());
            Assert.Single(Server.Store.Table<DOProductSubGroup>());
            Assert.Single(Server.Store.Table<DOProductType>());
        }

        /// <summary>
        /// The sub group manager opens its dialog in the AddEdit view mode, unlike the group
        /// manager's AddNewRecord.
        /// </summary>
        [Fact]
        public void ManageProductSubGroups_AddsThroughItsDialogAndDeletesOnYes()
        {
            var vm = new ManageProductSubGroupsViewModel();
            Visualizer.Actions.Enqueue(d =>
            {
                var add = (AddEditProductSubGroupViewModel)d;
                add.SubGroupCode.DataValue = "SAWS";
                Run(add, add.SaveCommand);
            });
            Run(vm, vm.AddCommand);
            Assert.Equal(ViewMode.AddEdit, vm.AddEditProductSubGroupVM.CurrentViewMode);
            Assert.Equal("SAWS", vm.ProductSubGroups.Single().Code);

            vm.SelectedProductSubGroup = vm.ProductSubGroups.Single();
            // The first delete is answered No and keeps the row. The second has no queued answer,
            // so it goes ahead.
            MessageBox.Answers.Enqueue(CustomDialogResults.No);
            Run(vm, vm.DeleteCommand);
            Assert.Single(Server.Store.Table<DOProductSubGroup>());
            Run(vm, vm.DeleteCommand);
            Assert.Empty(Server.Store.Table<DOProductSubGroup>());
        }

        /// <summary>
        /// A freshly created sub group already breaks the empty-code rule before anything is typed.
        /// </summary>
        [Fact]
        public void AddEditProductSubGroup_SavesTheCode_AndNeedsOne()
        {
            var vm = new AddEditProductSubGroupViewModel { CurrentProductSubGroup = Session.CurrentClientHelper.ClientProducts.CreateProductSubGroup() };
            Assert.Equal("The product sub group code cannot be empty.", vm.SubGroupCode.GetBrokenRules().Single().Description);

            vm.SubGroupCode.DataValue = "SAWS";
            Assert.Equal(true, Run(vm, vm.SaveCommand));
            Assert.Equal("SAWS", Server.Store.Table<DOProductSubGroup>().Single().Code);
            // A new unsaved record replaces the saved one, so "Saws" clashes with the stored
            // "SAWS" only through the case-blind uniqueness rule.
            vm.CurrentProductSubGroup = new DOProductSubGroup { PricingLevels = new List<DOProductPricingLevel>() };
            vm.SubGroupCode.DataValue = "Saws";
            Assert.Equal("The product sub group code must be unique.", vm.SubGroupCode.GetBrokenRules().Single().Description);
        }

        [Fact]
        public void ManageProductTypes_EditsTheSelectedTypeThroughItsDialog()
        {
            Server.Store.Table<DOProductType>().Add(new DOProductType { ProductTypeID = 7, Code = "STOCK", PricingLevels = new List<DOProductPricingLevel>() });
            var vm = new ManageProductTypesViewModel();
            // With a single type loaded, the manager is expected to select it on construction,
            // which lets the double click edit it without an explicit selection.
            Assert.Same(vm.ProductTypes.Single(), vm.SelectedProductType);
            Visualizer.Actions.Enqueue(d =>
            {
                var edit = (AddEditProductTypeViewModel)d;
                edit.TypeCode.DataValue = "SERVICE";
                Run(edit, edit.SaveCommand);
            });

            // The double-click command opens the same edit dialog as an edit. The queued action
            // renames the type to SERVICE, and both the store row and the manager's list are
            // expected to show the new code.
            Run(vm, vm.DoubleClickCommand);

            Assert.Equal("SERVICE", Server.Store.Table<DOProductType>().Single().Code);
            Assert.Equal("SERVICE", vm.ProductTypes.Single().Code);
        }

        /// <summary>
        /// Type 8 is being edited while type 7 already owns "STOCK", so the unique rule fires.
        /// After the code is changed, the save adds type 8 after 7 in the store.
        /// </summary>
        [Fact]
        public void AddEditProductType_RefusesACodeAnotherTypeHas()
        {
            Server.Store.Table<DOProductType>().Add(new DOProductType { ProductTypeID = 7, Code = "STOCK" });
            var vm = new AddEditProductTypeViewModel { CurrentProductType = new DOProductType { ProductTypeID = 8, PricingLevels = new List<DOProductPricingLevel>() } };
            vm.TypeCode.DataValue = "STOCK";
            Assert.Equal("The product type code must be unique.", vm.TypeCode.GetBrokenRules().Single().Description);

            vm.TypeCode.DataValue = "SERVICE";
            Assert.Equal(true, Run(vm, vm.SaveCommand));
            Assert.Equal(new[] { "STOCK", "SERVICE" }, Server.Store.Table<DOProductType>().Select(t => t.Code));
        }

        /// <summary>
        /// Setting PricingLevels is expected to fill each level's method description from the
        /// method table by PricingMethodID (1 gives "Markup").
        /// </summary>
        [Fact]
        public void ProductPricingLevels_ShowsTheMethodChosenForALevel()
        {
            var methods = Server.Store.Table<DOProductPricingMethod>();
            methods.Add(new DOProductPricingMethod { ProductPricingMethodID = 1, Description = "Markup" });
            methods.Add(new DOProductPricingMethod { ProductPricingMethodID = 2, Description = "Fixed" });
            var level = new DOProductPricingLevel { PricingMethodID = 1 };
            var vm = new ProductPricingLevelsViewModel { PricingLevels = new AddRangeObservableCollection<DOProductPricingLevel>(new[] { level }) };
            Assert.Equal("Markup", level.PricingMethodDescription);

            // After the level's method changes to 2, the cell-edit-ended event for the
            // PricingMethodID column, on the selected level, is what the test uses to get "Fixed"
            // shown.
            vm.SelectedPricingLevel = level;
            level.PricingMethodID = 2;
            vm.CellEditEndedCommand.Execute(new EventToCommandArgs(null, "PricingMethodID", EventArgs.Empty));

            Assert.Equal("Fixed", level.PricingMethodDescription);
        }

        #endregion

        #region Locations

        [Fact]
        public void AddEditProductLocation_SavesTheLocationAndKeepsItsBins()
        {
            // A new location starts with an empty description, which breaks its one rule and keeps
            // Save disabled.
            var vm = new AddEditProductLocationViewModel { CurrentLocation = Session.CurrentClientHelper.ClientProducts.CreateProductLocation() };
            Assert.False(vm.SaveCommand.CanExecute(null));
            Assert.Equal("Description cannot be empty.", vm.LocationDescription.GetBrokenRules().Single().Description);
            vm.LocationDescription.DataValue = "Warehouse";
            // The staff member comes from CurrentStaffResult, and the saved location is expected
            // to carry StaffMemberID 9.
            vm.CurrentStaffResult = new DataObjects.Staff.DOStaffResult { StaffMemberID = 9 };

            // Adding a bin asks for its name in a description dialog. The edit that follows
            // renames that same bin from "A1" to "A2" through another description dialog, so only
            // one bin exists.
            Visualizer.Actions.Enqueue(d => ((EnterDescriptionViewModel)d).Description.DataValue = "A1");
            Run(vm, vm.AddBinLocationCommand);
            Visualizer.Actions.Enqueue(d => ((EnterDescriptionViewModel)d).Description.DataValue = "A2");
            Run(vm, vm.EditBinLocationCommand);
            // After the save, the bin in the store is expected to point at the saved location's ID
            // and keep the edited name.
            Assert.Equal(true, Run(vm, vm.SaveCommand, "True"));

            var location = Server.Store.Table<DOProductLocation>().Single();
            Assert.Equal("Warehouse", location.Description);
            Assert.Equal(9, location.StaffMemberID);
            var bin = Server.Store.Table<DOProductLocationBin>().Single();
            Assert.Equal("A2", bin.Description);
            Assert.Equal(location.ProductLocationID, bin.ProductLocationID);
            Assert.Equal("A2", vm.BinLocations.Single().Description);

            // Bin deletion confirms first. A No keeps the row, and the unanswered second attempt
            // deletes it from both the store and the list.
            MessageBox.Answers.Enqueue(CustomDialogResults.No);
            Run(vm, vm.DeleteBinLocationCommand);
            Assert.Single(Server.Store.Table<DOProductLocationBin>());
            Run(vm, vm.DeleteBinLocationCommand);
            Assert.Empty(Server.Store.Table<DOProductLocationBin>());
            Assert.Empty(vm.BinLocations);
        }

        /// <summary>
        /// The manager starts with no locations and opens its dialog in AddNewItem mode. After the
        /// save, the new location appears in its list.
        /// </summary>
        [Fact]
        public void ManageProductLocations_AddsThroughItsDialog()
        {
            var vm = new ManageProductLocationsViewModel();
            Assert.Empty(vm.Locations);
            Visualizer.Actions.Enqueue(d =>
            {
                var add = (AddEditProductLocationViewModel)d;
                add.LocationDescription.DataValue = "Shop";
                Run(add, add.SaveCommand, true);
            });

            Run(vm, vm.AddCommand);

            Assert.Equal(ViewMode.AddNewItem, vm.AddEditProductLocationVM.CurrentViewMode);
            Assert.Equal("Shop", vm.Locations.Single().Description);
        }

        #endregion

        #region Price levels, list prices and custom rules

        /// <summary>
        /// Inactive levels are listed as well, so "Old" is shown even though it is not active. A
        /// new level is named through a description dialog and appended to the end of the list.
        /// </summary>
        [Fact]
        public void ManageProductPricingLevels_AddsEditsAndDeletesLevels()
        {
            PriceLevel(1, "Retail");
            PriceLevel(2, "Old", isActive: false);
            var vm = new ManageProductPricingLevelsViewModel();
            Assert.Equal(new[] { "Retail", "Old" }, vm.PricingLevels.Select(l => l.Description));

            Visualizer.Actions.Enqueue(d => ((EnterDescriptionViewModel)d).Description.DataValue = "Trade");
            Run(vm, vm.AddCommand);
            Assert.Equal(new[] { "Retail", "Old", "Trade" }, vm.PricingLevels.Select(l => l.Description));

            // Editing goes through a separate price level dialog that changes CurrentPricingLevel
            // directly, and the change is expected to reach the first lookup row in the store.
            vm.SelectedPricingLevel = vm.PricingLevels[0];
            Visualizer.Actions.Enqueue(d => ((AddEditProductPriceLevelViewModel)d).CurrentPricingLevel.Description = "Retail (incl.)");
            Run(vm, vm.EditCommand);
            Assert.Equal("Retail (incl.)", Server.Store.Table<DOLookupExternal>().First().Description);

            // Deleting "Old" asks for confirmation by name, and it goes ahead with no queued
            // answer. The level leaves both the manager's list and the client lookup cache for the
            // ProductPricingLevel collection.
            vm.SelectedPricingLevel = vm.PricingLevels[1];
            Run(vm, vm.DeleteCommand);
            Assert.Equal("Really delete pricing level Old?", MessageBox.Shown.Last());
            Assert.Equal(new[] { "Retail (incl.)", "Trade" }, vm.PricingLevels.Select(l => l.Description));
            Assert.Equal(new[] { "Retail (incl.)", "Trade" },
                Session.CurrentClientHelper.ClientLookup.GetLookupExternalsCached(LookupExternal.ProductPricingLevel).Select(l => l.Description));
        }

        /// <summary>
        /// The delete is refused because another user holds the lock on this level.
        /// </summary>
        [Fact]
        public void ManageProductPricingLevels_LeavesALevelThatAnotherUserHasLocked()
        {
            PriceLevel(1, "Retail");
            var vm = new ManageProductPricingLevelsViewModel();
            vm.SelectedPricingLevel = vm.PricingLevels.Single();
            // The server session is switched to user 2 to take a lock on the DOProductPricingLevel
            // type name for record 1. The session is then switched back, so the manager's delete
            // runs as a different user from the lock holder.
            Server.CurrentSession = new DOUserSession { User = new DOUser { UserID = 2 } };
            Session.CurrentClientHelper.ClientAudit.AcquireLockByType1(typeof(DOProductPricingLevel).ToString(), 1, false);
            Server.CurrentSession = Session.CurrentUserSession;

            Run(vm, vm.DeleteCommand);

            // The lock refusal names the record ID, and the lookup is not marked deleted.
            Assert.Equal("The record 1 is locked by another user.", MessageBox.Shown.Last());
            Assert.False(Server.Store.Table<DOLookupExternal>().Single().IsDeleted);
        }

        /// <summary>
        /// Saving the list price setup is expected to copy each product's price for the chosen
        /// levels into its static sell prices.
        /// </summary>
        [Fact]
        public void AddEditProductListPrice_UpdatesTheStaticPricesOfEveryProduct()
        {
            var retail = PriceLevel(1, "Retail");
            var trade = PriceLevel(2, "Trade");
            Product(1, "SAW", Priced(1, retail, 20m), Priced(2, trade, 15m));
            var vm = new AddEditProductListPriceViewModel();
            // Price1 points at level 2 (Trade) and Price2 at level 1 (Retail). So Sell1 takes
            // Trade's 15, Sell2 takes Retail's 20, and Sell3, whose slot names no level, stays 0.
            vm.CurrentApplicationSettingContext.Products_Price1 = 2;
            vm.CurrentApplicationSettingContext.Products_Price2 = 1;

            Assert.Equal(true, Run(vm, vm.SaveCommand));

            var product = Server.Store.Table<DOProduct>().Single();
            Assert.Equal(new[] { 15m, 20m, 0m }, new[] { product.Sell1, product.Sell2, product.Sell3 });
            Assert.Equal("Product pricing levels updated successfully", MessageBox.Shown.Last());
            // The update runs under a progress dialog, which is the only window expected to open,
            // and ends with a success message.
            Assert.Equal("Common.ProgressDialog", Visualizer.Opened.Single().Key);
        }

        [Fact]
        public void AddEditProductListPrice_ClosesWithoutUpdatingWhenNoLevelChanged()
        {
            // Price1 is set to 1 before the settings are round-tripped, so the received copy
            // starts with that value and nothing counts as changed.
            _settings.Products_Price1 = 1;
            Session.CurrentApplicationSettingContext = Received(_settings);
            var vm = new AddEditProductListPriceViewModel();

            // With nothing changed, the save returns false and opens no progress dialog.
            Assert.Equal(false, Run(vm, vm.SaveCommand));
            Assert.Empty(Visualizer.Opened);

            // Dirty tracking is keyed by dotted setting names. Changing Price1 marks only
            // "Products.Price1" dirty.
            vm.CurrentApplicationSettingContext.Products_Price1 = 2;
            Assert.True(vm.CurrentApplicationSettingContext.IsDirty("Products.Price1"));
            Assert.False(vm.CurrentApplicationSettingContext.IsDirty("Products.Price2"));
        }

        [Fact]
        public void ManageProductListPrice_ShowsAndSavesWhichLevelEachListPriceIs()
        {
            // The settings point list price 1 at level 2 and leave list price 2 at its default,
            // which the manager shows as "None".
            PriceLevel(1, "Retail");
            PriceLevel(2, "Trade");
            _settings.Products_Price1 = 2;
            Session.CurrentApplicationSettingContext = Received(_settings);
            var vm = new ManageProductListPriceViewModel();
            // "None" is offered ahead of the active levels so that a list price can be left
            // without a level.
            Assert.Equal(new[] { "None", "Retail", "Trade" }, vm.ActivePriceLevels.Select(l => l.Description));
            Assert.Equal("Trade", vm.ProductListPricingLevels[0].PricingLevel.Description);
            Assert.Equal("None", vm.ProductListPricingLevels[1].PricingLevel.Description);
            // The sink is built before the edit so that it is registered with the mediator when
            // the settings-changed message is sent.
            var settingsChanged = new SettingsSink();
            Visualizer.Actions.Enqueue(d =>
            {
                var edit = (AddEditProductListPriceViewModel)d;
                edit.CurrentApplicationSettingContext.Products_Price2 = 1;
                Run(edit, edit.SaveCommand);
            });

            // The queued action points list price 2 at Retail and saves. The manager is expected
            // to refresh its row, persist Products_Price2 = 1 to the store's single settings row,
            // and announce the change.
            Run(vm, vm.EditProductListSetupCommand);

            Assert.Equal("Retail", vm.ProductListPricingLevels[1].PricingLevel.Description);
            Assert.Equal(1, Server.Store.Table<DOApplicationSettingContext>().Single().Products_Price2);
            Assert.True(settingsChanged.Changed);
        }

        /// <summary>
        /// Rule sets are added and edited through their dialog, which changes CurrentCustomRuleSet
        /// directly.
        /// </summary>
        [Fact]
        public void ManageProductCustomRules_AddsEditsAndDeletesRuleSets()
        {
            Server.Store.Table<DOProductPricingMethod>().Add(new DOProductPricingMethod { ProductPricingMethodID = 1, Description = "Markup" });
            var vm = new ManageProductCustomRulesViewModel();
            Assert.Empty(vm.CustomRuleSets);
            Visualizer.Actions.Enqueue(d =>
            {
                var add = (AddEditProductCustomRuleSetViewModel)d;
                add.CurrentCustomRuleSet.Description = "Wholesale";
                Run(add, add.SaveCommand);
            });
            Run(vm, vm.AddRuleSetCommand);
            Assert.Equal("Wholesale", vm.CustomRuleSets.Single().Description);

            vm.SelectedRuleSet = vm.CustomRuleSets.Single();
            Visualizer.Actions.Enqueue(d =>
            {
                var edit = (AddEditProductCustomRuleSetViewModel)d;
                edit.CurrentCustomRuleSet.Description = "Wholesale 2";
                Run(edit, edit.SaveCommand);
            });
            Run(vm, vm.EditRuleSetCommand);
            Assert.Equal("Wholesale 2", vm.CustomRuleSets.Single().Description);

            vm.SelectedRuleSet = vm.CustomRuleSets.Single();
            // The delete confirms by name, with no answer queued, and is expected to remove the
            // rule set while leaving the pricing method table alone.
            Run(vm, vm.DeleteRuleSetCommand);
            Assert.Equal("Really delete custom rule set Wholesale 2?", MessageBox.Shown.Single());
            Assert.Empty(vm.CustomRuleSets);
            Assert.Equal("Markup", Server.Store.Table<DOProductPricingMethod>().Single().Description);
        }

        /// <summary>
        /// Adding a pricebook first asks for its title in a generic window holding a description
        /// dialog named "Pricebook Title". With no action queued, the test stops at checking that
        /// window.
        /// </summary>
        [Fact]
        public void ManagePricebooks_AsksForTheTitleOfANewPricebook()
        {
            var vm = new ManagePricebooksViewModel();

            Run(vm, vm.AddPricebookCommand);

            Assert.Equal("Common.GenericWindow", Visualizer.Opened.Single().Key);
            Assert.Equal("Pricebook Title", ((EnterDescriptionViewModel)Visualizer.Opened.Single().Value).DisplayName);
        }

        /// <summary>
        /// In AddMode the dialog header reads "Add", and saving stores the promotion with its level
        /// and both dates.
        /// </summary>
        [Fact]
        public void AddEditPromoCode_SavesThePromotion()
        {
            var vm = new AddEditPromoCodeViewModel { CurrentViewMode = ViewMode.AddMode };
            vm.CurrentPromo = new DOProductPricingPromo { PricingLevelID = 5, FromDate = new DateTime(2026, 1, 1), ToDate = new DateTime(2026, 1, 31) };
            Assert.Equal("Add", vm.GroupHeader);

            Assert.Equal(true, Run(vm, vm.SaveCommand));

            var promo = Server.Store.Table<DOProductPricingPromo>().Single();
            Assert.Equal(5, promo.PricingLevelID);
            Assert.Equal(new DateTime(2026, 1, 31), promo.ToDate);
        }

        #endregion

        #region Barcodes

        /// <summary>
        /// The first barcode added becomes the primary, and setting another as primary clears the
        /// flag on the first in the store.
        /// </summary>
        [Fact]
        public void ProductBarcodes_AddsSetsThePrimaryAndDeletes()
        {
            Product(1, "SAW");
            var vm = new ProductBarcodesViewModel { ProductID = 1 };
            Visualizer.Actions.Enqueue(d => ((EnterDescriptionViewModel)d).Description.DataValue = "111");
            Run(vm, vm.AddCommand);
            Visualizer.Actions.Enqueue(d => ((EnterDescriptionViewModel)d).Description.DataValue = "222");
            Run(vm, vm.AddCommand);
            Assert.Equal("111", vm.PrimaryBarcode.Barcode);

            vm.SelectedBarcode = vm.ProductBarcodes[1];
            Run(vm, vm.SetPrimaryCommand);
            Assert.Equal(new[] { false, true }, Server.Store.Table<DOProductBarcode>().Select(b => b.IsPrimary));
            Assert.Equal("222", vm.PrimaryBarcode.Barcode);

            // The selected barcode is still "222", the primary. Deleting it marks its row
            // IsDeleted rather than removing it, and "111" takes back the primary flag.
            Run(vm, vm.DeleteCommand);
            Assert.Equal("111", vm.ProductBarcodes.Single().Barcode);
            Assert.True(vm.ProductBarcodes.Single().IsPrimary);
            Assert.True(Server.Store.Table<DOProductBarcode>().Single(b => b.Barcode == "222").IsDeleted);

            // The primary first in the list, deleted, hands its place to the next.
            Visualizer.Actions.Enqueue(d => ((EnterDescriptionViewModel)d).Description.DataValue = "333");
            // "111", now the primary, sits first. Deleting it leaves "333" as the only barcode and
            // makes it the primary.
            Run(vm, vm.AddCommand);
            vm.SelectedBarcode = vm.ProductBarcodes[0];
            Run(vm, vm.DeleteCommand);
            Assert.Equal("333", vm.ProductBarcodes.Single().Barcode);
            Assert.True(Server.Store.Table<DOProductBarcode>().Single(b => b.Barcode == "333").IsPrimary);
        }

        /// <summary>
        /// The barcode "111" already belongs to product 2, so entering it for product 1 breaks the
        /// uniqueness rule inside the entry dialog.
        /// </summary>
        [Fact]
        public void ProductBarcodes_RefusesABarcodeAnotherProductHas()
        {
            Server.Store.Table<DOProductBarcode>().Add(new DOProductBarcode { BarcodeID = 1, ProductID = 2, Barcode = "111" });
            var vm = new ProductBarcodesViewModel { ProductID = 1 };
            string refused = null;
            Visualizer.Actions.Enqueue(d =>
            {
                var entry = (EnterDescriptionViewModel)d;
                entry.Description.DataValue = "111";
                refused = entry.Description.GetBrokenRules().Single().Description;
            });
            // A false result makes the dialog count as cancelled, so no barcode is added and the
            // store keeps only the original row.
            Visualizer.Results.Enqueue(false);

            Run(vm, vm.AddCommand);

            Assert.Equal("The barcode is not unique.", refused);
            Assert.Single(Server.Store.Table<DOProductBarcode>());
        }

        #endregion

        #region Promotions, prices and kitsets

        /// <summary>
        /// Promotions on price row 10 (Retail) are expected to move while those on row 11 (Trade)
        /// stay. The dialog is never told a level, so the asserts rely on Retail, listed first,
        /// being the one used.
        /// </summary>
        [Fact]
        public void ProductUpdatePromoDates_MovesThePromotionsOfThePriceLevel()
        {
            var retail = PriceLevel(1, "Retail");
            var trade = PriceLevel(2, "Trade");
            Product(1, "SAW", Priced(10, retail, 5m), Priced(11, trade, 4m));
            var promos = Server.Store.Table<DOProductPricingPromo>();
            promos.Add(new DOProductPricingPromo { PricingPromoID = 1, PricingLevelID = 10, FromDate = new DateTime(2026, 1, 1), ToDate = new DateTime(2026, 1, 31) });
            promos.Add(new DOProductPricingPromo { PricingPromoID = 2, PricingLevelID = 11, FromDate = new DateTime(2026, 1, 1), ToDate = new DateTime(2026, 1, 31) });
            // The current date range 1 Jan to 31 Dec contains both promotions' existing dates, so
            // the level is the only thing that separates them.
            var vm = new ProductUpdatePromoDatesViewModel { CurrentFromDateTo = new DateTime(2026, 1, 1), CurrentToDateTo = new DateTime(2026, 12, 31) };
            Assert.Equal("Retail", vm.PriceLevels.First().Description);
            vm.NewFromDate = new DateTime(2026, 2, 1);
            vm.NewToDate = new DateTime(2026, 2, 28);

            // A No to the confirmation leaves the dates untouched. The second run has no queued
            // answer and goes through.
            MessageBox.Answers.Enqueue(CustomDialogResults.No);
            Run(vm, vm.UpdateCommand);
            Assert.Equal(new DateTime(2026, 1, 1), promos[0].FromDate);
            Run(vm, vm.UpdateCommand);

            Assert.Equal("Are you sure you wish to update the Retail Promotional Dates of the chosen Products?", MessageBox.Shown[0]);
            Assert.Equal("Your promotional dates have been updated.", MessageBox.Shown.Last());
            // Promotion 1 moves to 1 Feb to 28 Feb, while promotion 2, on the Trade row, keeps 1
            // Jan.
            Assert.Equal(new[] { new DateTime(2026, 2, 1), new DateTime(2026, 1, 1) }, promos.Select(p => p.FromDate));
            Assert.Equal(new DateTime(2026, 2, 28), promos[0].ToDate);
        }

        [Fact]
        public void ProductUpdatePrices_MovesOnlyThePromotionsOfTheProductsInTheRanges()
        {
            var retail = PriceLevel(1, "Retail");
            Server.Store.Table<DOProductGroup>().Add(new DOProductGroup { ProductGroupID = 1, Code = "TOOLS" });
            Server.Store.Table<DOProductGroup>().Add(new DOProductGroup { ProductGroupID = 2, Code = "PAINT" });
            // The products are A1 to A4 and B1, all in group TOOLS, each with its own Retail price
            // row and promotion numbered the same as the product.
            for (int i = 1; i <= 5; i++)
                Product(i, i == 5 ? "B1" : "A" + i, Priced(i, retail, 1m)).ProductGroupID = 1;
            // The store indexes are zero-based, so A2 moves to group PAINT, A3 gets type 4, and A4
            // is made inactive.
            Server.Store.Table<DOProduct>()[1].ProductGroupID = 2;
            Server.Store.Table<DOProduct>()[2].ProductTypeID = 4;
            Server.Store.Table<DOProduct>()[3].IsActive = false;
            var promos = Server.Store.Table<DOProductPricingPromo>();
            for (int i = 1; i <= 5; i++)
                promos.Add(new DOProductPricingPromo { PricingPromoID = i, PricingLevelID = i, FromDate = new DateTime(2026, 1, 1), ToDate = new DateTime(2026, 1, 31) });
            // The code range ends at "AZ", which leaves B1 out. The group range starts at "T", so
            // TOOLS is inside and PAINT is outside.
            var vm = new ProductUpdatePricesViewModel { ProductCodeTo = "AZ", GroupCodeFrom = "T", SelectedProductTypeID = -1 };
            vm.SelectedPriceLevel = vm.PriceLevels.Single();
            vm.CurrentFromDateTo = vm.CurrentToDateTo = new DateTime(2026, 12, 31);
            vm.NewFromDate = vm.NewToDate = new DateTime(2026, 3, 1);

            Run(vm, vm.UpdateCommand);

            // Of the five promotions, only A1's is expected to move. A2 is outside the group
            // range, B1 is outside the code range, and the asserts also expect A3, with type 4,
            // and A4, which is inactive, to stay unmoved.
            Assert.Equal(new[] { 1 }, promos.Where(p => p.FromDate == vm.NewFromDate).Select(p => p.PricingPromoID));
        }

        [Fact]
        public void ProductLineSetDiscount_RefusesMoreThanTheGrossValue()
        {
            // A 120 discount on a gross value of 100 is refused with a message, and OK returns
            // null.
            var vm = new ProductLineSetDiscountViewModel { GrossValue = 100, Dollars = 120 };
            Assert.Null(Run(vm, vm.OKCommand));
            Assert.Equal("You cannot discount more than the Gross Value.", MessageBox.Shown.Single());

            vm.Dollars = 20;
            // The handler is attached only after the refusal, so it sees just the close from the
            // accepted 20 discount, where OK returns true.
            bool closedWorkspace = false;
            vm.CloseWorkSpace += (s, e) => closedWorkspace = true;
            Assert.Equal(true, Run(vm, vm.OKCommand));
            Assert.True(closedWorkspace);
        }

        [Fact]
        public void ProductPricesLookup_WorksOutTheOtherPriceFromWhatIsEntered()
        {
            // The default tax group 3 has a 15 percent rate effective from 2000, and it is used to
            // turn exclusive prices into inclusive ones.
            _settings.Financials_DefaultTaxGroup = 3;
            Server.Store.Table<DOFinTaxRate>().Add(new DOFinTaxRate { TaxGroupID = 3, EffectiveDate = new DateTime(2000, 1, 1), Rate = 15 });
            var vm = new ProductPricesLookupViewModel { CurrentProduct = new DOProduct { AverageLandedCost = 10m, LatestLandedCost = 10m } };
            vm.Prices = new System.Collections.ObjectModel.ObservableCollection<DOProductPricingLevel> { Priced(1, PriceLevel(1, "Retail"), 25m) };
            // The checked price defaults to the only level, Retail, and the selected rate is its
            // exclusive 25.
            Assert.Equal("Retail", vm.CheckedPriceName);
            Assert.Equal(25m, vm.GetSelectedRate());

            // Both costs are 10. A 50 percent markup gives 15 exclusive, 15 × 1.15 = 17.25
            // inclusive, and a margin of 5 / 15 = 33.33 percent, rounded to two places.
            vm.OtherMarkup = 50m;
            Assert.Equal(new[] { 15m, 17.25m, 50m, 33.33m }, new[] { vm.OtherExclusive, vm.OtherInclusive, vm.OtherMarkup, vm.OtherMargin });
            // Typing 23 inclusive works backward to 23 / 1.15 = 20 exclusive, which is a markup of
            // 100 percent and a margin of 10 / 20 = 50 percent on cost 10.
            vm.OtherInclusive = 23m;
            Assert.Equal(new[] { 20m, 100m, 50m }, new[] { vm.OtherExclusive, vm.OtherMarkup, vm.OtherMargin });
            // A 60 percent margin on cost 10 gives 10 / (1 − 0.6) = 25 exclusive. Choosing "Other
            // Price" then makes that 25 the selected rate.
            vm.OtherMargin = 60m;
            Assert.Equal(25m, vm.OtherExclusive);
            vm.CheckedPriceName = "Other Price";
            Assert.Equal(25m, vm.GetSelectedRate());
        }

        [Fact]
        public void ProductPricesLookup_AddsTaxToTheCosts_AndKeepsTheMarginTyped()
        {
            _settings.Financials_DefaultTaxGroup = 3;
            Server.Store.Table<DOFinTaxRate>().Add(new DOFinTaxRate { TaxGroupID = 3, EffectiveDate = new DateTime(2000, 1, 1), Rate = 15 });
            var vm = new ProductPricesLookupViewModel { CurrentProduct = new DOProduct { AverageLandedCost = 10m, LatestLandedCost = 20m } };

            // Tax-inclusive costs are each cost × 1.15: 11.5 for the average cost of 10 and 23 for
            // the latest cost of 20.
            Assert.Equal(new[] { 11.5m, 23m }, new[] { vm.AverageLandedCostTaxInc, vm.LatestLandedCostTaxInc });
            // A 50 percent margin gives 20 / (1 − 0.5) = 40 and a markup of 100 percent. The
            // latest cost of 20 is the base here, not the average of 10, and the typed margin is
            // kept as entered.
            vm.OtherMargin = 50m;
            Assert.Equal(new[] { 40m, 50m, 100m }, new[] { vm.OtherExclusive, vm.OtherMargin, vm.OtherMarkup });
        }

        [Fact]
        public void ProductRecalculatePrices_RecostsAndRepricesTheKitsetFromItsComponents()
        {
            // The user's saved choice is Both, and the dialog is expected to start with it
            // selected.
            Session.CurrentUserSession.UserPreferenceContext.Products_KitsetRepriceType = ProductPricesType.Both;
            var retail = PriceLevel(1, "Retail");
            var kitset = Product(1, "KIT", Priced(1, retail, 0m));
            Product(2, "A", Priced(2, retail, 5m)).LatestLandedCost = 2m;
            Product(3, "B", Priced(3, retail, 7m)).LatestLandedCost = 3m;
            // The kit holds 2 × A and 1 × B. Its cost is 2 × 2 + 1 × 3 = 7, and its Retail price
            // is 2 × 5 + 1 × 7 = 17, built from the components' prices at the same level.
            Server.Store.Table<DOProductComponent>().Add(new DOProductComponent { ParentID = 1, ComponentID = 2, Quantity = 2m });
            Server.Store.Table<DOProductComponent>().Add(new DOProductComponent { ParentID = 1, ComponentID = 3, Quantity = 1m });
            // Single mode works on the product whose ID is given. The CurrentProduct instance is
            // only a carrier for ID 1, and the assertions read the stored kitset.
            var vm = new ProductRecalculatePricesViewModel { IsSingleMode = true, CurrentProduct = new DOProduct { ProductID = 1 } };
            Assert.Equal(ProductPricesType.Both, vm.SelectedType);

            Assert.Equal(true, Run(vm, vm.OKCommand));

            Assert.Equal(7m, kitset.LatestLandedCost);
            Assert.Equal(17m, kitset.PricingLevels.Single().PriceExclusive);
            Assert.Equal("Kitset price recalculation was successful.", MessageBox.Shown.Single());
        }

        /// <summary>
        /// Without single mode, the kitsets found are those flagged IsKitset.
        /// </summary>
        [Fact]
        public void ProductRecalculatePrices_OfAllKitsets_DoesOnlyWhatIsChosen_AndRemembersTheChoice()
        {
            var retail = PriceLevel(1, "Retail");
            var kitset = Product(1, "KIT", Priced(1, retail, 9m));
            kitset.IsKitset = true;
            var plain = Product(2, "A", Priced(2, retail, 5m));
            plain.LatestLandedCost = 2m;
            Server.Store.Table<DOProductComponent>().Add(new DOProductComponent { ParentID = 1, ComponentID = 2, Quantity = 3m });
            // Recost only: the kit's cost becomes 3 × 2 = 6, its price stays 9, the component's
            // own cost is untouched, and the choice is stored back into the user's preferences.
            var vm = new ProductRecalculatePricesViewModel { SelectedType = ProductPricesType.Recost };

            Run(vm, vm.OKCommand);

            Assert.Equal(6m, kitset.LatestLandedCost);
            Assert.Equal(9m, kitset.PricingLevels.Single().PriceExclusive);
            Assert.Equal(2m, plain.LatestLandedCost);
            Assert.Equal(ProductPricesType.Recost, Session.CurrentUserSession.UserPreferenceContext.Products_KitsetRepriceType);
        }

        #endregion

        /// <summary>The settings as the client receives them from the server.</summary>
        private static DOApplicationSettingContext Received(DOApplicationSettingContext settings)
        {
            // Writing the settings out and reading them back gives a separate instance, so changes
            // to the session copy don't reach the store's row.
            var serializer = new DataContractSerializer(typeof(DOApplicationSettingContext));
            using (var stream = new MemoryStream())
            {
                serializer.WriteObject(stream, settings);
                stream.Position = 0;
                return (DOApplicationSettingContext)serializer.ReadObject(stream);
            }
        }
    }

    /// <summary>Stands where the main window listens for changed application settings.</summary>
    public class SettingsSink
    {
        /// <summary>
        /// Holds the payload of the last settings-changed message, and stays false until one
        /// arrives.
        /// </summary>
        public bool Changed;

        public SettingsSink()
        {
            // Registration lets the mediator find the attributed sink method below and deliver
            // messages sent under its key.
            Mediator.Instance.Register(this);
        }

        /// <summary>
        /// Receives the boolean payload sent with the "Admin.AppSettingsChangedMessage" key and
        /// stores it in Changed.
        /// </summary>
        [MediatorMessageSink("Admin.AppSettingsChangedMessage")]
        private void SettingsChanged(bool dummy)
        {
            Changed = dummy;
        }
    }
}
