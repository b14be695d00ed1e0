using System;
using System.Collections.Generic;
using System.Linq;
using Cinch;
using Infusion.CommonUtilities;
using Infusion.DataObjects;
using Infusion.DataObjects.Financials;
using Infusion.DataObjects.Products;
using Infusion.DataObjects.Staff;
using Infusion.DataObjects.Transient;
using Infusion.ViewModels;
using Xunit;

namespace Infusion.Tests
{
    public class StockScreensTests : TestSession
    {
        public StockScreensTests()
        {
            Server.Store.Table<DOProductLocation>().Add(new DOProductLocation { ProductLocationID = 1, Description = "Store", AddressDetail = new DOContactDetail() });
            Server.Store.Table<DOProductLocation>().Add(new DOProductLocation { ProductLocationID = 2, Description = "Depot", AddressDetail = new DOContactDetail() });
            Server.Store.Table<DOProduct>().Add(new DOProduct { ProductID = 7, ProductCode = "BOLT", SellTaxGroupID = 3, AverageLandedCost = 2m, LatestLandedCost = 2.5m,
                PricingLevels = new List<DOProductPricingLevel> { new DOProductPricingLevel { PriceExclusive = 5m } } });
            Server.Store.Table<DOProductBarcode>().Add(new DOProductBarcode { BarcodeID = 1, ProductID = 7, Barcode = "9400001" });
            Server.Store.Table<DOFinTaxRate>().Add(new DOFinTaxRate { TaxGroupID = 3, Rate = 15, EffectiveDate = new DateTime(2000, 1, 1) });
        }

        /// <summary>The user picks Add (or Edit) in the saved-transaction list that the screen opens.</summary>
        private static void Choose(string button)
        {
            Visualizer.Actions.Enqueue(list => ((SimpleCommand<object, object>)list.GetType().GetProperty(button).GetValue(list)).Execute(null));
        }

        /// <summary>Starts a new transaction on the screen, enters the barcode on its first line and returns the line.</summary>
        private static DOProductTransactionLine NewLineByBarcode(Action startNew, Func<DOProductTransactionLine> line, SimpleCommand<object, object> code)
        {
            Choose("AddCommand");
            startNew();
            line().ProductCode = "9400001";
            code.Execute(null);
            return line();
        }

        private static void AssertProductLine(DOProductTransactionLine line, DOProductTransaction transaction, ProductTransactionType type)
        {
            Assert.Empty(MessageBox.Shown);
            Assert.Equal(type, transaction.TransactionType);
            Assert.Equal(7, line.ProductIDReference);
            Assert.Equal(5, line.Rate);
            Assert.Equal(15, line.TaxRateObject.Rate);
        }

        // A new transaction on each stock screen, its first line entered by barcode

        [Fact]
        public void OrderProducts_NewOrder_TakesAProductByItsBarcode()
        {
            var vm = new OrderProductsViewModel();
            var line = NewLineByBarcode(() => vm.ShowAllSavedTransactionsCommand.Execute(null), () => vm.SelectedTransactionLine, vm.CodeCommand);
            AssertProductLine(line, vm.CurrentTransaction, ProductTransactionType.Order);
            Assert.Equal(2.5, line.Cost);
        }

        [Fact]
        public void WriteOffProducts_NewWriteOff_TakesAProductByItsBarcode()
        {
            var vm = new WriteOffProductsViewModel();
            var line = NewLineByBarcode(() => vm.ShowAllSavedTransactionsCommand.Execute(null), () => vm.SelectedTransactionLine, vm.CodeCommand);
            AssertProductLine(line, vm.CurrentTransaction, ProductTransactionType.WriteOff);
        }

        [Fact]
        public void TransferProducts_NewTransfer_TakesAProductByItsBarcode()
        {
            var vm = new TransferProductsViewModel();
            var line = NewLineByBarcode(() => vm.ShowAllSavedTransactionsCommand.Execute(null), () => vm.SelectedTransactionLine, vm.CodeCommand);
            AssertProductLine(line, vm.CurrentTransaction, ProductTransactionType.SaleOrInvoice);
        }

        [Fact]
        public void ManualSaleProducts_NewSale_TakesAProductByItsBarcode_AtTheCostOfTheCompanysCostingType()
        {
            Server.Store.Table<DOApplicationSettingContext>().Single().Products_CostingType = ProductCostingType.LastCost;
            var vm = new ManualSaleProductsViewModel();
            var line = NewLineByBarcode(() => vm.ShowAllSavedTransactionsCommand.Execute(null), () => vm.SelectedTransactionLine, vm.CodeCommand);
            AssertProductLine(line, vm.CurrentTransaction, ProductTransactionType.ManualSale);
            Assert.Equal(2.5, line.Cost);
        }

        [Fact]
        public void ReceiveProducts_ChoosingTheLocation_StartsANewReceipt_ThatTakesAProductByItsBarcode()
        {
            var vm = new ReceiveProductsViewModel();
            var line = NewLineByBarcode(() => vm.SelectedToLocation = vm.Locations.First(l => l.ProductLocationID == 1), () => vm.SelectedTransactionLine, vm.CodeCommand);
            AssertProductLine(line, vm.CurrentTransaction, ProductTransactionType.ReceiveInventory);
            Assert.Equal(2, line.Cost);
        }

        // Editing a saved transaction, the same-location check of a transfer, cancelling a new sale

        [Fact]
        public void OrderProducts_EditingASavedOrder_LoadsItsLinesAtTheirCost_AndTotalsThem()
        {
            Server.Store.Table<DOProductTransaction>().Add(new DOProductTransaction { ProductTransactionID = 4, TransactionType = ProductTransactionType.Order, LocationFromID = 2, LocationToID = 1,
                PostedDate = GlobalConstants.MinimumDate, SoldByStaffMemberObject = new DOStaffMember { StaffCode = "STAFF", ContactDetail = new DOContactDetail() } });
            Server.Store.Table<DOProductTransactionLine>().Add(new DOProductTransactionLine { ProductTransactionLineID = 1, ProductTransactionID = 4, ProductIDReference = 7,
                Quantity = 2, Cost = 3, Rate = 9, TaxRateObject = new DOFinTaxRate { Rate = 15 } });
            Visualizer.Actions.Enqueue(list =>
            {
                var saved = (ManageOrderProductsTransactionsViewModel)list;
                saved.SelectedTransaction = saved.Transactions.Single();
                saved.EditCommand.Execute(null);
            });
            var vm = new OrderProductsViewModel();

            vm.ShowAllSavedTransactionsCommand.Execute(null);

            Assert.Empty(MessageBox.Shown);
            Assert.Equal(4, vm.CurrentTransaction.ProductTransactionID);
            Assert.Equal(new[] { 7, 0 }, vm.TransactionLines.Select(l => l.ProductIDReference));
            Assert.Equal(3, vm.TransactionLines[0].Rate);
            Assert.Equal(6m, vm.TotalTaxExclusive);
            Assert.Equal(0.9m, vm.TotalTax);
        }

        [Fact]
        public void TransferProducts_ToTheLocationItComesFrom_IsRefused()
        {
            var vm = new TransferProductsViewModel();
            Visualizer.Results.Enqueue(false);
            vm.SelectedFromLocation = vm.Locations.First(l => l.ProductLocationID == 1);

            vm.SelectedToLocation = vm.Locations.First(l => l.ProductLocationID == 1);

            Assert.Equal(new[] { "Please select a different location to transfer to" }, MessageBox.Shown);
            Assert.Null(vm.SelectedToLocation);
        }

        [Fact]
        public void ManualSaleProducts_CancellingANewSale_GivesBackItsNumber_UnlessALaterOneWasTaken()
        {
            Server.Store.Table<DOAuditNum>().Add(new DOAuditNum { AuditNumType = AuditNumType.OrderManualSaleProduct, AuditNum = 4 });
            var vm = new ManualSaleProductsViewModel();
            Choose("AddCommand");
            vm.ShowAllSavedTransactionsCommand.Execute(null);
            Assert.Equal("5", vm.CurrentTransaction.OrderNumber);
            Server.Store.Table<DOAuditNum>().Single().AuditNum = 5;

            vm.CancelCommand.Execute(null);
            Assert.Equal(4, Server.Store.Table<DOAuditNum>().Single().AuditNum);

            Server.Store.Table<DOAuditNum>().Single().AuditNum = 6;
            vm.CancelCommand.Execute(null);
            Assert.Equal(6, Server.Store.Table<DOAuditNum>().Single().AuditNum);
        }
    }
}
