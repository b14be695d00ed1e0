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
        private readonly DOApplicationSettingContext _settings = new DOApplicationSettingContext();

        public ProductsTests()
        {
            Server.Store.Table<DOApplicationSettingContext>().Add(_settings);
        }

        private DOLookupExternal PriceLevel(int id, string description, bool isActive = true)
        {
            var level = new DOLookupExternal { LookupID = id, LookupType = LookupExternal.ProductPricingLevel, Description = description, IsActive = isActive };
            Server.Store.Table<DOLookupExternal>().Add(level);
            return level;
        }

        private DOProduct Product(int id, string code, params DOProductPricingLevel[] levels)
        {
            var product = new DOProduct { ProductID = id, ProductCode = code, Description = code + " product", IsActive = true, PricingLevels = levels.ToList() };
            Server.Store.Table<DOProduct>().Add(product);
            return product;
        }

        private static DOProductPricingLevel Priced(int pricingLevelID, DOLookupExternal priceLevel, decimal price)
        {
            return new DOProductPricingLevel { PricingLevelID = pricingLevelID, LookupExternalObject = priceLevel, PriceExclusive = price };
        }

        #region Groups, sub groups and types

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

        [Fact]
        public void AddEditProductGroup_RefusesACodeAnotherGroupHas()
        {
            Server.Store.Table<DOProductGroup>().Add(new DOProductGroup { ProductGroupID = 1, Code = "TOOLS" });
            var vm = new AddEditProductGroupViewModel { CurrentProductGroup = new DOProductGroup { ProductGroupID = 2, PricingLevels = new List<DOProductPricingLevel>() } };

            vm.GroupCode.DataValue = "tools";
            Assert.Equal("The product group code must be unique.", vm.GroupCode.GetBrokenRules().Single().Description);
            vm.GroupCode.DataValue = "";
            Assert.Equal("The product group code cannot be empty.", vm.GroupCode.GetBrokenRules().Single().Description);
        }

        [Fact]
        public void ManageProductGroups_AddsEditsAndDeletes()
        {
            var vm = new ManageProductGroupsViewModel();
            Visualizer.Entries.Enqueue(d =>
            {
                var add = (AddEditProductGroupViewModel)d;
                add.GroupCode.DataValue = "TOOLS";
                Run(add, add.SaveCommand);
            });
            Run(vm, vm.AddCommand);
            Assert.Equal("TOOLS", vm.ProductGroups.Single().Code);

            vm.SelectedProductGroup = vm.ProductGroups.Single();
            Visualizer.Entries.Enqueue(d =>
            {
                var edit = (AddEditProductGroupViewModel)d;
                edit.GroupCode.DataValue = "HARDWARE";
                Run(edit, edit.SaveCommand);
            });
            Run(vm, vm.EditCommand);
            Assert.Equal(ViewMode.EditMode, vm.AddEditProductGroupVM.CurrentViewMode);
            Assert.Equal("HARDWARE", Server.Store.Table<DOProductGroup>().Single().Code);

            vm.SelectedProductGroup = vm.ProductGroups.Single();
            Run(vm, vm.DeleteCommand);
            Assert.Empty(Server.Store.Table<DOProductGroup>());
            Assert.Empty(vm.ProductGroups);
        }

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

        [Fact]
        public void ManageProductSubGroups_AddsThroughItsDialogAndDeletesOnYes()
        {
            var vm = new ManageProductSubGroupsViewModel();
            Visualizer.Entries.Enqueue(d =>
            {
                var add = (AddEditProductSubGroupViewModel)d;
                add.SubGroupCode.DataValue = "SAWS";
                Run(add, add.SaveCommand);
            });
            Run(vm, vm.AddCommand);
            Assert.Equal(ViewMode.AddEdit, vm.AddEditProductSubGroupVM.CurrentViewMode);
            Assert.Equal("SAWS", vm.ProductSubGroups.Single().Code);

            vm.SelectedProductSubGroup = vm.ProductSubGroups.Single();
            MessageBox.Answers.Enqueue(CustomDialogResults.No);
            Run(vm, vm.DeleteCommand);
            Assert.Single(Server.Store.Table<DOProductSubGroup>());
            Run(vm, vm.DeleteCommand);
            Assert.Empty(Server.Store.Table<DOProductSubGroup>());
        }

        [Fact]
        public void AddEditProductSubGroup_SavesTheCode_AndNeedsOne()
        {
            var vm = new AddEditProductSubGroupViewModel { CurrentProductSubGroup = Session.CurrentClientHelper.ClientProducts.CreateProductSubGroup() };
            Assert.Equal("The product sub group code cannot be empty.", vm.SubGroupCode.GetBrokenRules().Single().Description);

            vm.SubGroupCode.DataValue = "SAWS";
            Assert.Equal(true, Run(vm, vm.SaveCommand));
            Assert.Equal("SAWS", Server.Store.Table<DOProductSubGroup>().Single().Code);
            vm.CurrentProductSubGroup = new DOProductSubGroup { PricingLevels = new List<DOProductPricingLevel>() };
            vm.SubGroupCode.DataValue = "Saws";
            Assert.Equal("The product sub group code must be unique.", vm.SubGroupCode.GetBrokenRules().Single().Description);
        }

        [Fact]
        public void ManageProductTypes_EditsTheSelectedTypeThroughItsDialog()
        {
            Server.Store.Table<DOProductType>().Add(new DOProductType { ProductTypeID = 7, Code = "STOCK", PricingLevels = new List<DOProductPricingLevel>() });
            var vm = new ManageProductTypesViewModel();
            Assert.Same(vm.ProductTypes.Single(), vm.SelectedProductType);
            Visualizer.Entries.Enqueue(d =>
            {
                var edit = (AddEditProductTypeViewModel)d;
                edit.TypeCode.DataValue = "SERVICE";
                Run(edit, edit.SaveCommand);
            });

            Run(vm, vm.DoubleClickCommand);

            Assert.Equal("SERVICE", Server.Store.Table<DOProductType>().Single().Code);
            Assert.Equal("SERVICE", vm.ProductTypes.Single().Code);
        }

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

        [Fact]
        public void ProductPricingLevels_ShowsTheMethodChosenForALevel()
        {
            var methods = Server.Store.Table<DOProductPricingMethod>();
            methods.Add(new DOProductPricingMethod { ProductPricingMethodID = 1, Description = "Markup" });
            methods.Add(new DOProductPricingMethod { ProductPricingMethodID = 2, Description = "Fixed" });
            var level = new DOProductPricingLevel { PricingMethodID = 1 };
            var vm = new ProductPricingLevelsViewModel { PricingLevels = new AddRangeObservableCollection<DOProductPricingLevel>(new[] { level }) };
            Assert.Equal("Markup", level.PricingMethodDescription);

            vm.SelectedPricingLevel = level;
            level.PricingMethodID = 2;
            vm.CellEditEndedCommand.Execute(new EventToCommandArgs(null, "PricingMethodID", EventArgs.Empty));

            Assert.Equal("Fixed", level.PricingMethodDescription);
        }

        #endregion
    }
}
