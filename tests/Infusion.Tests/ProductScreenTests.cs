using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using Cinch;
using Infusion.CommonUtilities;
using Infusion.CommonUtilities.Exceptions;
using Infusion.DataObjects;
using Infusion.DataObjects.Interfaces;
using Infusion.DataObjects.Products;
using Infusion.ViewModels;
using Xunit;

namespace Infusion.Tests
{
    public class ProductScreenTests : TestSession
    {
        /// <summary>
        /// Every product gets a balance row at locations 1 and 2. Any stock given goes on location
        /// 2 only; location 1 keeps its defaults.
        /// </summary>
        private DOProduct AddProduct(int id, string code, decimal inStock = 0)
        {
            var product = new DOProduct { ProductID = id, ProductCode = code, PricingLevels = new List<DOProductPricingLevel>() };
            Server.Store.Table<DOProduct>().Add(product);
            Server.Store.Table<DOProductBalance>().Add(new DOProductBalance { ProductID = id, ProductLocationID = 1 });
            Server.Store.Table<DOProductBalance>().Add(new DOProductBalance { ProductID = id, ProductLocationID = 2, InStockQuantity = inStock });
            return product;
        }

        /// <summary>
        /// The product screen as the main window opens it on a product (its new one, or the one it fetches to edit). Its
        /// view mode is left as it starts: setting one reaches Dispatcher.BeginInvoke, which Mono lacks (followed through the code).
        /// </summary>
        private static AddEditProductViewModel OpenProductScreen(DOProduct product)
        {
            return new AddEditProductViewModel { CurrentProduct = product };
        }

        private ProductKitsetsViewModel OpenKitsetTab(string productCode)
        {
            var screen = OpenProductScreen(Session.CurrentClientHelper.ClientProducts.GetProductByProductCode(productCode));
            screen.ProductSettingTab = AddEditProductViewModel.ProductSettingTabs.Kitsets;
            return screen.ProductKitsetsVM;
        }

        /// <summary>Backs the store up (the backup screen's job) into a new folder; returns the backup's name.</summary>
        private string BackUp()
        {
            // Each call makes a fresh folder under the temp path, so no two backups share a
            // folder. Nothing here deletes it afterwards.
            Session.CurrentClientHelper.ClientAdmin.SetDefaultBackupFolder(Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), Path.GetRandomFileName())).FullName);
            return Session.CurrentClientHelper.ClientAdmin.DatabaseBackup();
        }

        private List<DOProductComponent> Components
        {
            get { return Server.Store.Table<DOProductComponent>(); }
        }

        // The kitset tab of the product screen

        [Fact]
        public void KitsetTab_EditSavesTheComponentsNewQuantity_DeleteRemovesIt()
        {
            AddProduct(1, "KIT");
            AddProduct(2, "PART");
            Components.Add(new DOProductComponent { ProductComponentID = 1, ParentID = 1, ComponentID = 2, Quantity = 1 });
            var vm = OpenKitsetTab("KIT");
            Assert.Equal("PART", vm.KitsetItems.Single().ComponentObject.ProductCode);

            vm.SelectedComponent = vm.KitsetItems[0];
            // The queued action stands in for the user in the dialog that Edit opens. It has to be
            // queued before Run, or the dialog finds nothing to do.
            Visualizer.Actions.Enqueue(item => ((AddEditKitsetItemViewModel)item).CurrentProductComponent.Quantity = 3);
            Run(vm, vm.EditCommand);
            Assert.Equal(3, Components.Single().Quantity);
            Assert.Equal(3, vm.KitsetItems.Single().Quantity);

            // The first Delete is answered No, so the component stays. The second finds no answer
            // queued and removes it.
            MessageBox.Answers.Enqueue(CustomDialogResults.No);
            Run(vm, vm.DeleteCommand);
            Assert.Single(Components);
            Run(vm, vm.DeleteCommand);
            Assert.Empty(Components);
            Assert.Empty(vm.KitsetItems);
        }

        [Fact]
        public void KitsetTab_AKitsetInStockKeepsItsComponents()
        {
            AddProduct(1, "KIT", inStock: 2);
            AddProduct(2, "PART");
            Components.Add(new DOProductComponent { ParentID = 1, ComponentID = 2, Quantity = 1 });
            var vm = OpenKitsetTab("KIT");
            vm.SelectedComponent = vm.KitsetItems[0];

            Run(vm, vm.DeleteCommand);

            // The wording is compared exactly, so any change to the message text breaks this test.
            // The empty Opened list shows the refusal comes before any dialog opens.
            Assert.Equal(new[] { "The kitset must have a quantity of zero to modify it's components." }, MessageBox.Shown);
            Assert.Single(Components);
            Assert.Empty(Visualizer.Opened);
        }

        [Fact]
        public void KitsetTab_AComponentFoundInItsDialog_IsStoredWithItsQuantity_AndLeavesTheStoreToBackUp()
        {
            Server.Store.Table<DOProductPricingMethod>().Add(new DOProductPricingMethod { ProductPricingMethodID = 1, Description = "Fixed" });
            // Method 1 is stored first so that the level's PricingMethodID points at a stored
            // method.
            AddProduct(1, "SANDER").PricingLevels.Add(new DOProductPricingLevel { PricingLevelID = 1, PricingMethodID = 1 });
            AddProduct(2, "JIGSAW");
            // The screen recalculates the pricing levels of the product it opens, pointing each back at the product.
            var vm = OpenKitsetTab("SANDER");
            // The tab's Add (behind a WaitCursor, WPF, so followed through the code) hands its dialog a new component of the screen's product.
            DOProductComponent component = Session.CurrentClientHelper.ClientProducts.CreateProductComponent(vm.CurrentProduct.ProductID, 0);
            component.ProductObject = vm.CurrentProduct;
            AddEditKitsetItemViewModel dialog = vm.AddEditKitsetItemVM;
            dialog.CurrentProductComponent = component;
            // The window shows the component as the class it holds, so its quantity is entered, and finds the product through
            // the product lookup (its list fetches through Dispatcher.BeginInvoke, which Mono lacks: the product of the code found).
            var shown = Desktop.ListSelection.Shown(dialog.GetType());
            Type shownAs = Desktop.DataObjectPath.ShownAs(typeof(IDOProductComponent), shown.Single(p => p.Name == "CurrentProductComponent"), dialog);
            Assert.Equal(typeof(DOProductComponent), shownAs);
            // The value is a decimal, matching the 2m read back from the stored component below.
            shownAs.GetProperty("Quantity").SetValue(component, 2m);
            // The product lookup serves this dialog's SelectedComponent, but not the assemble
            // screen's SelectedKitset checked below.
            Assert.True(Desktop.ProductFind.Serves(shown.Single(p => p.Name == "SelectedComponent"), shown));
            // (The assemble screen's kitset is found by its own Select Product, which checks it is a kitset.)
            var assemble = Desktop.ListSelection.Shown(typeof(AssembleKitsetViewModel));
            Assert.False(Desktop.ProductFind.Serves(assemble.Single(p => p.Name == "SelectedKitset"), assemble));
            dialog.SelectedComponent = Session.CurrentClientHelper.ClientProducts.GetProductByProductCode("JIGSAW");
            // The dialog's OK and the tab's save, behind WaitCursors too: their calls.
            component.ComponentObject = dialog.SelectedComponent;
            component.ComponentID = dialog.SelectedComponent.ProductID;
            Session.CurrentClientHelper.ClientProducts.SaveProductComponent(component);

            // The backup has to succeed with the new component in the store. Its name is not
            // needed here.
            BackUp();

            // A freshly opened tab reads the component back from the store, not from the dialog's
            // instance.
            DOProductComponent stored = OpenKitsetTab("SANDER").KitsetItems.Single();
            Assert.Equal(new object[] { "JIGSAW", 2m }, new object[] { stored.ComponentObject.ProductCode, stored.Quantity });
        }

        [Fact]
        public void KitsetTab_EditingAComponentToAnotherProduct_ReplacesItsProduct()
        {
            AddProduct(1, "SANDER");
            AddProduct(2, "JIGSAW");
            AddProduct(3, "ROUTER");
            DOProduct blade = AddProduct(4, "BLADE");
            Components.Add(new DOProductComponent { ProductComponentID = 1, ParentID = 1, ComponentID = 2, Quantity = 2 });
            Components.Add(new DOProductComponent { ProductComponentID = 2, ParentID = 1, ComponentID = 3, Quantity = 1 });
            var vm = OpenKitsetTab("SANDER");
            vm.SelectedComponent = vm.KitsetItems[0];
            // The dialog's OK (behind a WaitCursor, WPF, so followed through the code) puts the product found on the component.
            Visualizer.Actions.Enqueue(item =>
            {
                IDOProductComponent component = ((AddEditKitsetItemViewModel)item).CurrentProductComponent;
                component.ComponentID = blade.ProductID;
                component.Quantity = 4;
            });
            Run(vm, vm.EditCommand);

            // The edited component stays first, where JIGSAW was, now as BLADE with the new
            // quantity. The untouched ROUTER stays as it was.
            Assert.Equal(new[] { "BLADE 4", "ROUTER 1" }, OpenKitsetTab("SANDER").KitsetItems.Select(c => c.ComponentObject.ProductCode + " " + c.Quantity));
        }

        [Fact]
        public void KitsetDialog_RefusesAKitsetAsItsOwnComponent()
        {
            AddProduct(1, "DRILL");
            AddProduct(2, "SANDER");
            // SANDER already holds DRILL. Adding SANDER to DRILL would close a loop, so it is
            // refused with the same message as DRILL itself.
            Components.Add(new DOProductComponent { ProductComponentID = 1, ParentID = 2, ComponentID = 1, Quantity = 1 });
            var vm = OpenKitsetTab("DRILL");
            // The tab's Add and its dialog's OK (behind WaitCursors, WPF, so followed through the code): the product found is validated.
            foreach (string found in new[] { "DRILL", "SANDER" })
            {
                DOProductComponent component = Session.CurrentClientHelper.ClientProducts.CreateProductComponent(vm.CurrentProduct.ProductID, 0);
                component.ComponentID = Session.CurrentClientHelper.ClientProducts.GetProductByProductCode(found).ProductID;
                var refused = Assert.Throws<ValidationException>(() => Session.CurrentClientHelper.ClientProducts.ValidateProductComponent(component, false));
                Assert.Equal("A kitset cannot be one of its own components.", refused.Message);
            }
        }

        [Fact]
        public void KitsetTab_AComponentOfNoProduct_IsRefused()
        {
            AddProduct(1, "SANDER");
            var vm = OpenKitsetTab("SANDER");
            // The tab's Add with the lookup cancelled (behind WaitCursors, WPF, so followed through the code): the dialog's OK
            // validates nothing, and the tab saves the new component; its catch shows the refusal.
            DOProductComponent component = Session.CurrentClientHelper.ClientProducts.CreateProductComponent(vm.CurrentProduct.ProductID, 0);
            component.ProductObject = vm.CurrentProduct;
            component.Quantity = 3;
            // ComponentID is never set on this component, so the save refuses it.
            var refused = Assert.Throws<ValidationException>(() => Session.CurrentClientHelper.ClientProducts.SaveProductComponent(component));

            Assert.Equal("The component must be a product.", refused.Message);
            // The refused save leaves the store without the component.
            Assert.Empty(Components);
        }

        // The make-up of a kitset on a transaction line

        [Fact]
        public void ComponentMakeUp_EditsTheLinesOwnQuantities_SaveClosesWithThem_TheKitsetStaysAsItIs()
        {
            AddProduct(1, "KIT");
            AddProduct(2, "PART");
            AddProduct(3, "BOLT");
            Components.Add(new DOProductComponent { ParentID = 1, ComponentID = 2, Quantity = 1 });
            Components.Add(new DOProductComponent { ParentID = 1, ComponentID = 3, Quantity = 4 });
            var vm = new ManageProductComponentViewModel { CurrentProductID = 1, CurrentTransactionLineID = 7 };
            vm.RefreshComponents();
            Assert.Equal(new[] { 2, 3 }, vm.Components.Select(c => c.ComponentID));

            vm.SelectedComponent = vm.Components[1];
            Visualizer.Actions.Enqueue(item => ((AddEditKitsetItemViewModel)item).CurrentProductComponent.Quantity = 6);
            Run(vm, vm.EditCommand);
            vm.SelectedComponent = vm.Components[0];
            Run(vm, vm.DeleteCommand);

            // Run returns the result the dialog closes with. Save closes it with true.
            Assert.Equal(true, Run(vm, vm.SaveCommand));
            var custom = vm.CustomComponents.Single();
            Assert.Equal(3, custom.ComponentID);
            Assert.Equal(6, custom.Quantity);
            Assert.Equal(7, custom.TransactionLineID);
            Assert.Equal(2, vm.ComponentsToDelete.Single().ComponentID);
            // The kitset's own components keep quantities 1 and 4. The edit and the delete go only
            // into CustomComponents and ComponentsToDelete.
            Assert.Equal(new[] { 1m, 4m }, Components.Select(c => c.Quantity));
        }

        [Fact]
        public void ComponentMakeUp_OfANewLine_OpeningASubComponent_CachesTheKitsetOnce()
        {
            AddProduct(1, "KIT");
            AddProduct(2, "PART");
            AddProduct(3, "BOLT");
            Components.Add(new DOProductComponent { ParentID = 1, ComponentID = 2, Quantity = 1 });
            Components.Add(new DOProductComponent { ParentID = 2, ComponentID = 3, Quantity = 4 });
            // No transaction line ID is set, as for a line not yet saved.
            var vm = new ManageProductComponentViewModel { CurrentProductID = 1 };
            vm.RefreshComponents();
            vm.RefreshHierarchy();
            vm.SelectedComponent = vm.Components.Single();
            Visualizer.Actions.Enqueue(item => ((AddEditKitsetItemViewModel)item).CurrentProductComponent.Quantity = 2);
            Run(vm, vm.EditCommand);

            Run(vm, vm.CustomBuildCommand);

            Assert.Equal(new[] { 3 }, vm.Components.Select(c => c.ComponentID));
            // Only the kitset's level is cached, once, holding the quantity 2 from the edit. After
            // the custom build, the list shows PART's own component, BOLT.
            Assert.Equal(new[] { "1>2 x2" }, vm.CustomComponents.Select(c => c.ParentID + ">" + c.ComponentID + " x" + c.Quantity));
        }

        [Fact]
        public void ComponentMakeUp_ALinesSavedMakeUpComesBeforeTheKitsets()
        {
            AddProduct(1, "KIT");
            AddProduct(2, "PART");
            Components.Add(new DOProductComponent { ParentID = 1, ComponentID = 2, Quantity = 1 });
            Server.Store.Table<DOProductComponentCustom>().Add(new DOProductComponentCustom { ParentID = 1, ComponentID = 2, Quantity = 5, TransactionLineID = 7 });

            var vm = new ManageProductComponentViewModel { CurrentProductID = 1, CurrentTransactionLineID = 7 };
            vm.RefreshComponents();
            Assert.Equal(5, vm.Components.Single().Quantity);

            vm = new ManageProductComponentViewModel { CurrentProductID = 1, CurrentTransactionLineID = 8 };
            vm.RefreshComponents();
            Assert.Equal(1, vm.Components.Single().Quantity);
        }

        // Choosing a price level

        [Fact]
        public void SelectPricing_ClosesWithTheChosenLevel_NotBeforeOneIsChosen()
        {
            var vm = new SelectProductPricingViewModel();
            // OK stays disabled until a pricing level is chosen.
            Assert.False(vm.OKCommand.CanExecute(null));

            vm.SelectedPricingLevel = new DOProductPricingLevel { PricingLevelID = 4 };

            Assert.True(vm.OKCommand.CanExecute(null));
            Assert.Equal(true, Run(vm, vm.OKCommand));
        }

        // Serial numbers of a kitset's components

        [Fact]
        public void KitsetSerials_TheSerialsChosenForAComponentGoOnTheLine()
        {
            AddProduct(2, "PART");
            // PART has stock at locations 1 and 9, with one serial at each. Only S1, at the chosen
            // location 1, is offered below.
            Server.Store.Table<DOProductStock>().Add(new DOProductStock { ProductStockID = 5, ProductID = 2, ProductLocationID = 1 });
            Server.Store.Table<DOProductStock>().Add(new DOProductStock { ProductStockID = 6, ProductID = 2, ProductLocationID = 9 });
            Server.Store.Table<DOProductStockSerial>().Add(new DOProductStockSerial { ProductStockSerialID = 1, ProductStockID = 5, SerialNumber = "S1" });
            Server.Store.Table<DOProductStockSerial>().Add(new DOProductStockSerial { ProductStockSerialID = 2, ProductStockID = 6, SerialNumber = "S2" });
            // ProductIDReference matches the component's ParentID (1).
            var line = new DOProductTransactionLine { ProductIDReference = 1 };
            var vm = new KitsetSerialNumbersViewModel
            {
                TransactionLines = new ObservableCollection<DOProductTransactionLine> { line },
                SelectedFromLocation = new DOProductLocation { ProductLocationID = 1 },
                SelectedProductComponent = new DOProductComponent { ParentID = 1, ComponentID = 2 }
            };
            Visualizer.Actions.Enqueue(dialog =>
            {
                var serials = (AddEditSerialNumbersViewModel)dialog;
                Assert.Equal(new[] { "S1" }, serials.InStockSerialNumbers.Select(s => s.SerialNumber));
                serials.SelectedSerialNumbers.Add(serials.InStockSerialNumbers[0]);
            });

            Run(vm, vm.SerialNumberCommand);

            Assert.Equal("S1", line.StockSerials.Single().SerialNumber);
            // Serials chosen without trouble show no message.
            Assert.Empty(MessageBox.Shown);
        }

        // A new product (the main window's Add sink creates it with its details and opens the product screen on it)

        [Fact]
        public void NewProduct_HasAPricingLevelForEachLiveLevel_PricedByTheFirstMethod_AndNoStock()
        {
            // Method 2 is added before method 1, yet the new product's level uses method 1.
            Server.Store.Table<DOProductPricingMethod>().Add(new DOProductPricingMethod { ProductPricingMethodID = 2, Description = "Fixed" });
            Server.Store.Table<DOProductPricingMethod>().Add(new DOProductPricingMethod { ProductPricingMethodID = 1, Description = "Markup" });
            Server.Store.Table<DOLookupExternal>().Add(new DOLookupExternal { LookupID = 1, Collection = LookupExternal.ProductPricingLevel, Description = "Retail", IsActive = true });
            // "Old" is not active, so it gets no pricing level. That leaves one level, for
            // "Retail".
            Server.Store.Table<DOLookupExternal>().Add(new DOLookupExternal { LookupID = 2, Collection = LookupExternal.ProductPricingLevel, Description = "Old" });

            var screen = OpenProductScreen(Session.CurrentClientHelper.ClientProducts.CreateProduct(true));

            var level = screen.PricingLevels.Single();
            Assert.Equal(new object[] { "Retail", 1 }, new object[] { level.LookupExternalObject.Description, level.PricingMethodID });
            // A new product starts with no stock.
            Assert.Equal(0, screen.CurrentProduct.ProductInfoObject.InStockQuantity);
        }

        [Fact]
        public void ProductWithItsKitsetType_Opens_AndItsKitsetTabShowsTheType()
        {
            // As MainWindowViewModel's DisplayProductManage opens it: the product fetched, then its mode (the mode's setter
            // asks the Dispatcher to focus a field, which Mono cannot: the modes are followed through the code).
            var kitset = AddProduct(1, "KIT");
            kitset.IsKitset = true;
            kitset.KitsetType = ProductKitsetType.Assembled;

            // CanEdit is set first, then the fetched product, then the tab, in the order the main
            // window uses.
            var vm = new AddEditProductViewModel { CanEdit = true };
            vm.CurrentProduct = Session.CurrentClientHelper.ClientProducts.GetProductByProductCode("KIT");
            vm.ProductSettingTab = AddEditProductViewModel.ProductSettingTabs.Kitsets;

            Assert.Equal(ProductKitsetType.Assembled, vm.ProductKitsetsVM.KitsetType);
        }

        [Fact]
        public void PriceEnteredButTheProductNotSaved_LeavesTheStoredProduct()
        {
            Server.Store.Table<DOProductPricingMethod>().Add(new DOProductPricingMethod { ProductPricingMethodID = 1, Description = "Fixed" });
            // The stored level starts at 10 exclusive. Its inclusive price is left at 0.
            AddProduct(1, "KIT").PricingLevels.Add(new DOProductPricingLevel { PricingLevelID = 1, PricingMethodID = 1, PriceExclusive = 10 });
            var screen = OpenProductScreen(Session.CurrentClientHelper.ClientProducts.GetProductByProductCode("KIT"));

            // The pricing grid (WPF) writes the price into the level, then has the screen recalculate it.
            var level = screen.PricingLevels.Single();
            level.PriceExclusive = 20;
            screen.RecalculatePricingLevel(level);

            // With the Fixed method and nothing else set here, 20 exclusive comes out as 20
            // inclusive.
            Assert.Equal(20m, level.PriceInclusive);
            // The stored level still holds 10 and 0. A price entered on the screen reaches the
            // store only through a save.
            Assert.Equal(new[] { 10m, 0m }, Server.Store.Table<DOProduct>().Single().PricingLevels.Select(l => new[] { l.PriceExclusive, l.PriceInclusive }).Single());
        }

        [Fact]
        public void SavedProduct_OpensAndDuplicatesAgain()
        {
            Server.Store.Table<DOProductPricingMethod>().Add(new DOProductPricingMethod { ProductPricingMethodID = 1, Description = "Fixed" });
            Server.Store.Table<DOLookupExternal>().Add(new DOLookupExternal { LookupID = 1, Collection = LookupExternal.ProductPricingLevel, Description = "Retail", IsActive = true });
            var screen = OpenProductScreen(Session.CurrentClientHelper.ClientProducts.CreateProduct(true));
            screen.CurrentProduct.ProductCode = "BOLT";

            // The screen's save holds a WaitCursor (WPF, followed through the code): it saves its product as here.
            Session.CurrentClientHelper.ClientProducts.SaveProduct(screen.CurrentProduct);

            var reopened = OpenProductScreen(Session.CurrentClientHelper.ClientProducts.GetProductByProductCode("BOLT"));
            Assert.Equal("Retail", reopened.PricingLevels.Single().LookupExternalObject.Description);
            // The duplicate carries the one pricing level of the saved product.
            Assert.Single(Session.CurrentClientHelper.ClientProducts.DuplicateProductByProductCode("BOLT", true).PricingLevels);
        }

        [Fact]
        public void RestoredProduct_WithItsPricingLevels_Opens()
        {
            Server.Store.Table<DOProductPricingMethod>().Add(new DOProductPricingMethod { ProductPricingMethodID = 1, Description = "Fixed" });
            AddProduct(1, "PLANE").PricingLevels.Add(new DOProductPricingLevel { PricingLevelID = 1, PricingMethodID = 1, PriceExclusive = 10 });
            // The restore is taken from the backup just made, so the product read next comes from
            // the restored store.
            Session.CurrentClientHelper.ClientAdmin.DatabaseRestore(BackUp());

            var screen = OpenProductScreen(Session.CurrentClientHelper.ClientProducts.GetProductByProductCode("PLANE"));

            // The price of 10 survives the backup and restore.
            Assert.Equal(10, screen.PricingLevels.Single().PriceExclusive);
        }
    }
}
