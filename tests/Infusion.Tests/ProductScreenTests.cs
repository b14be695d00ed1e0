using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using Cinch;
using Infusion.CommonUtilities;
using Infusion.DataObjects.Products;
using Infusion.ViewModels;
using Xunit;

namespace Infusion.Tests
{
    public class ProductScreenTests : TestSession
    {
        private DOProduct AddProduct(int id, string code, decimal inStock = 0)
        {
            var product = new DOProduct { ProductID = id, ProductCode = code, ProductInfoObject = new DOProductInfo { InStockQuantity = inStock }, PricingLevels = new List<DOProductPricingLevel>() };
            Server.Store.Table<DOProduct>().Add(product);
            return product;
        }

        private List<DOProductComponent> Components
        {
            get { return Server.Store.Table<DOProductComponent>(); }
        }

        // The kitset tab of the product screen

        [Fact]
        public void KitsetTab_EditSavesTheComponentsNewQuantity_DeleteRemovesIt()
        {
            var kitset = AddProduct(1, "KIT");
            AddProduct(2, "PART");
            Components.Add(new DOProductComponent { ParentID = 1, ComponentID = 2, Quantity = 1 });
            var vm = new ProductKitsetsViewModel(new AddEditProductViewModel()) { CurrentProduct = kitset };
            Assert.Equal("PART", vm.KitsetItems.Single().ComponentObject.ProductCode);

            vm.SelectedComponent = vm.KitsetItems[0];
            Visualizer.Actions.Enqueue(item => ((AddEditKitsetItemViewModel)item).CurrentProductComponent.Quantity = 3);
            Run(vm, vm.EditCommand);
            Assert.Equal(3, Components.Single().Quantity);
            Assert.Equal(3, vm.KitsetItems.Single().Quantity);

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
            var kitset = AddProduct(1, "KIT", inStock: 2);
            AddProduct(2, "PART");
            Components.Add(new DOProductComponent { ParentID = 1, ComponentID = 2, Quantity = 1 });
            var vm = new ProductKitsetsViewModel(new AddEditProductViewModel()) { CurrentProduct = kitset };
            vm.SelectedComponent = vm.KitsetItems[0];

            Run(vm, vm.DeleteCommand);

            Assert.Equal(new[] { "The kitset must have a quantity of zero to modify it's components." }, MessageBox.Shown);
            Assert.Single(Components);
            Assert.Empty(Visualizer.Opened);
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

            Assert.Equal(true, Run(vm, vm.SaveCommand));
            var custom = vm.CustomComponents.Single();
            Assert.Equal(3, custom.ComponentID);
            Assert.Equal(6, custom.Quantity);
            Assert.Equal(7, custom.TransactionLineID);
            Assert.Equal(2, vm.ComponentsToDelete.Single().ComponentID);
            Assert.Equal(new[] { 1m, 4m }, Components.Select(c => c.Quantity));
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
            Server.Store.Table<DOProductStock>().Add(new DOProductStock { ProductStockID = 5, ProductID = 2, ProductLocationID = 1 });
            Server.Store.Table<DOProductStock>().Add(new DOProductStock { ProductStockID = 6, ProductID = 2, ProductLocationID = 9 });
            Server.Store.Table<DOProductStockSerial>().Add(new DOProductStockSerial { ProductStockSerialID = 1, ProductStockID = 5, SerialNumber = "S1" });
            Server.Store.Table<DOProductStockSerial>().Add(new DOProductStockSerial { ProductStockSerialID = 2, ProductStockID = 6, SerialNumber = "S2" });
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
            Assert.Empty(MessageBox.Shown);
        }

        [Fact]
        public void ProductWithItsKitsetType_Opens_AndItsKitsetTabShowsTheType()
        {
            // As MainWindowViewModel's DisplayProductManage opens it: the product fetched, then its mode (the mode's setter
            // asks the Dispatcher to focus a field, which Mono cannot: the modes are followed through the code).
            var kitset = AddProduct(1, "KIT");
            kitset.IsKitset = true;
            kitset.KitsetType = ProductKitsetType.Assembled;

            var vm = new AddEditProductViewModel { CanEdit = true };
            vm.CurrentProduct = Session.CurrentClientHelper.ClientProducts.GetProductByProductCode("KIT");
            vm.ProductSettingTab = AddEditProductViewModel.ProductSettingTabs.Kitsets;

            Assert.Equal(ProductKitsetType.Assembled, vm.ProductKitsetsVM.KitsetType);
        }
    }
}
