/*
 * Drives the stock screens (order, write-off, transfer, manual sale, receipt, stocktake, kitset
 * and data conversion) against rows seeded in the session's server store, then checks the stored
 * rows, totals and messages. The constructor seeds two locations and product 7 with a barcode, a
 * price, its costs and a 15% tax group, which most tests share. Popups are scripted in advance:
 * Choose and EditTheSavedOne queue the action the visualizer runs on the next list it opens, and
 * MessageBox.Answers queues replies. Each must therefore be queued before the command that opens
 * the popup. Saves that sit behind a WaitCursor are followed through direct client calls.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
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
            // Two locations, Store (1) and Depot (2); most screens here work from location 1.
            Server.Store.Table<DOProductLocation>().Add(new DOProductLocation { ProductLocationID = 1, Description = "Store", AddressDetail = new DOContactDetail() });
            Server.Store.Table<DOProductLocation>().Add(new DOProductLocation { ProductLocationID = 2, Description = "Depot", AddressDetail = new DOContactDetail() });
            // Product 7, BOLT: price 5 exclusive, average landed cost 2, latest landed cost 2.5,
            // tax group 3.
            Server.Store.Table<DOProduct>().Add(new DOProduct { ProductID = 7, ProductCode = "BOLT", SellTaxGroupID = 3, AverageLandedCost = 2m, LatestLandedCost = 2.5m,
                PricingLevels = new List<DOProductPricingLevel> { new DOProductPricingLevel { PriceExclusive = 5m } } });
            Server.Store.Table<DOProductBarcode>().Add(new DOProductBarcode { BarcodeID = 1, ProductID = 7, Barcode = "9400001" });
            // Tax group 3 at 15%, in effect long before today, so every line here is taxed at 15.
            Server.Store.Table<DOFinTaxRate>().Add(new DOFinTaxRate { TaxGroupID = 3, Rate = 15, EffectiveDate = new DateTime(2000, 1, 1) });
        }

        /// <summary>The user picks Add (or Edit) in the saved-transaction list that the screen opens.</summary>
        private static void Choose(string button)
        {
            // Queues an action the visualizer runs on the next popup it opens: the named command
            // on that view model, found by reflection and executed.
            Visualizer.Actions.Enqueue(list => ((SimpleCommand<object, object>)list.GetType().GetProperty(button).GetValue(list)).Execute(null));
        }

        /// <summary>Starts a new transaction on the screen, enters the barcode on its first line and returns the line.</summary>
        private static DOProductTransactionLine NewLineByBarcode(Action startNew, Func<DOProductTransactionLine> line, SimpleCommand<object, object> code)
        {
            // The list's choice must be queued before startNew, since startNew is what opens the
            // list.
            Choose("AddCommand");
            startNew();
            // The barcode goes into the product code field, and CodeCommand resolves it to product
            // 7.
            line().ProductCode = "9400001";
            code.Execute(null);
            // Read again after the code command, so the line returned is the one selected now.
            return line();
        }

        /// <summary>The line's rate: the product's price, or its cost on a receipt.</summary>
        private static void AssertProductLine(DOProductTransactionLine line, DOProductTransaction transaction, ProductTransactionType type, double rate = 5)
        {
            // No message at all: the barcode was found and the line priced without asking.
            Assert.Empty(MessageBox.Shown);
            Assert.Equal(type, transaction.TransactionType);
            Assert.Equal(7, line.ProductIDReference);
            // Worked rates: price 5 on orders, write-offs, transfers and manual sales; the receipt
            // passes 2, the average landed cost.
            Assert.Equal(rate, line.Rate);
            Assert.Equal(15, line.TaxRateObject.Rate);
        }

        // A new transaction on each stock screen, its first line entered by barcode

        [Fact]
        public void OrderProducts_NewOrder_TakesAProductByItsBarcode()
        {
            var vm = new OrderProductsViewModel();
            // ShowAllSavedTransactions opens the saved-order list, where the queued Add starts a
            // new order.
            var line = NewLineByBarcode(() => vm.ShowAllSavedTransactionsCommand.Execute(null), () => vm.SelectedTransactionLine, vm.CodeCommand);
            AssertProductLine(line, vm.CurrentTransaction, ProductTransactionType.Order);
            // An order line's cost is the latest landed cost, 2.5.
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
        public void WriteOffProducts_DeletingAPricedLine_TakesItOutOfTheTotals()
        {
            var vm = new WriteOffProductsViewModel();
            var line = NewLineByBarcode(() => vm.ShowAllSavedTransactionsCommand.Execute(null), () => vm.SelectedTransactionLine, vm.CodeCommand);
            // Worked totals: 2 × price 5 = 10 exclusive.
            line.Quantity = 2;
            line.Recalculate();
            vm.CalculateTaxTotals();
            Assert.Equal(10m, vm.TotalTaxExclusive);

            vm.SelectedTransactionLine = line;
            // Deleting the selected line drops both totals to zero.
            vm.DeleteLineCommand.Execute(null);
            Assert.Equal(0m, vm.TotalTaxExclusive);
            Assert.Equal(0m, vm.TotalTax);
        }

        [Fact]
        public void TransferProducts_ChoosingTheLocationItComesFrom_StartsANewTransfer_ThatTakesAProductByItsBarcode_WithItsStockThere()
        {
            // Stock of product 7: 3 at the depot and 9 at the store.
            Server.Store.Table<DOProductBalance>().Add(new DOProductBalance { ProductID = 7, ProductLocationID = 2, InStockQuantity = 3 });
            Server.Store.Table<DOProductBalance>().Add(new DOProductBalance { ProductID = 7, ProductLocationID = 1, InStockQuantity = 9 });
            var vm = new TransferProductsViewModel();
            // Choosing the from-location is what opens the list here, so it plays the part of
            // startNew.
            var line = NewLineByBarcode(() => vm.SelectedFromLocation = vm.Locations.First(l => l.ProductLocationID == 1), () => vm.SelectedTransactionLine, vm.CodeCommand);
            AssertProductLine(line, vm.CurrentTransaction, ProductTransactionType.SaleOrInvoice);
            // Available stock is read at the from-location, 9, not at the depot's 3.
            Assert.Equal(9, vm.QuantityAvailableLocationFrom);
        }

        [Fact]
        public void ManualSaleProducts_NewSale_TakesAProductByItsBarcode_AtTheCostOfTheCompanysCostingType()
        {
            // LastCost costing makes the manual sale take the latest landed cost, 2.5.
            Server.Store.Table<DOApplicationSettingContext>().Single().Products_CostingType = ProductCostingType.LastCost;
            var vm = new ManualSaleProductsViewModel();
            var line = NewLineByBarcode(() => vm.ShowAllSavedTransactionsCommand.Execute(null), () => vm.SelectedTransactionLine, vm.CodeCommand);
            AssertProductLine(line, vm.CurrentTransaction, ProductTransactionType.ManualSale);
            Assert.Equal(2.5, line.Cost);
        }

        [Fact]
        public void ReceiveProducts_ChoosingTheLocation_StartsANewReceipt_ThatTakesAProductByItsBarcode_AtItsCost()
        {
            var vm = new ReceiveProductsViewModel();
            // For a receipt, choosing the to-location opens the list.
            var line = NewLineByBarcode(() => vm.SelectedToLocation = vm.Locations.First(l => l.ProductLocationID == 1), () => vm.SelectedTransactionLine, vm.CodeCommand);
            AssertProductLine(line, vm.CurrentTransaction, ProductTransactionType.ReceiveInventory, 2);
            // A receipt line costs the average landed cost, 2, and takes it as its rate too.
            Assert.Equal(2, line.Cost);
        }

        // Editing a saved transaction, the same-location check of a transfer, cancelling a new sale

        private void AddSavedTransaction(int id, ProductTransactionType type, string number = null)
        {
            // Each saved transaction goes from the depot (2) to the store (1), is posted at
            // GlobalConstants.MinimumDate and is sold by STAFF.
            Server.Store.Table<DOProductTransaction>().Add(new DOProductTransaction { ProductTransactionID = id, TransactionType = type, LocationFromID = 2, LocationToID = 1, OrderNumber = number,
                PostedDate = GlobalConstants.MinimumDate, SoldByStaffMemberObject = new DOStaffMember { StaffCode = "STAFF", ContactDetail = new DOContactDetail() } });
        }

        /// <summary>The user picks the one saved transaction in the list that the screen opens, and OK (the popup's accept: the list's Edit).</summary>
        private static void EditTheSavedOne()
        {
            Visualizer.Actions.Enqueue(list =>
            {
                Type type = list.GetType();
                // Selects the single transaction the list loaded; Single fails the test if the
                // list shows none or several.
                type.GetProperty("SelectedTransaction").SetValue(list, ((IEnumerable<DOProductTransaction>)type.GetProperty("Transactions").GetValue(list)).Single());
                ((SimpleCommand<object, object>)type.GetProperty(Infusion.Desktop.CommandParameters.AcceptCommandOf(type)).GetValue(list)).Execute(null);
            });
        }

        [Fact]
        public void OrderProducts_EditingASavedOrder_LoadsItsLinesAtTheirCost_AndTotalsThem()
        {
            AddSavedTransaction(4, ProductTransactionType.Order);
            // One saved line: 2 × cost 3, priced at 9, taxed at 15%.
            Server.Store.Table<DOProductTransactionLine>().Add(new DOProductTransactionLine { ProductTransactionLineID = 1, ProductTransactionID = 4, ProductIDReference = 7,
                Quantity = 2, Cost = 3, Rate = 9, TaxRateObject = new DOFinTaxRate { Rate = 15 } });
            // Queued before the screen is made and its list opened.
            EditTheSavedOne();
            var vm = new OrderProductsViewModel();

            vm.ShowAllSavedTransactionsCommand.Execute(null);

            Assert.Empty(MessageBox.Shown);
            Assert.Equal(4, vm.CurrentTransaction.ProductTransactionID);
            // The loaded line is followed by an empty one (product 0).
            Assert.Equal(new[] { 7, 0 }, vm.TransactionLines.Select(l => l.ProductIDReference));
            // The rate shown is the cost 3, not the stored price 9.
            Assert.Equal(3, vm.TransactionLines[0].Rate);
            // Worked totals: 2 × 3 = 6 exclusive, and 15% of 6 = 0.9 tax.
            Assert.Equal(6m, vm.TotalTaxExclusive);
            Assert.Equal(0.9m, vm.TotalTax);
        }

        [Fact]
        public void OrderAndWriteOffProducts_ANewOneAfterASavedOneWithNotes_StartsWithoutThem()
        {
            AddSavedTransaction(4, ProductTransactionType.Order);
            AddSavedTransaction(5, ProductTransactionType.WriteOff);
            // Both saved transactions get the same public notes.
            foreach (var saved in Server.Store.Table<DOProductTransaction>())
                saved.PublicNotes = "Deliver Monday";
            var order = new OrderProductsViewModel();
            var writeOff = new WriteOffProductsViewModel();

            // Each pair is a screen's list command and its notes field, checked the same way.
            foreach (var screen in new[] { Tuple.Create(order.ShowAllSavedTransactionsCommand, order.PublicNotes), Tuple.Create(writeOff.ShowAllSavedTransactionsCommand, writeOff.PublicNotes) })
            {
                EditTheSavedOne();
                screen.Item1.Execute(null);
                Assert.Equal("Deliver Monday", screen.Item2.DataValue);

                // Adding a new one on the same screen clears the notes instead of carrying them
                // over.
                Choose("AddCommand");
                screen.Item1.Execute(null);
                Assert.True(string.IsNullOrEmpty(screen.Item2.DataValue));
            }
        }

        [Fact]
        public void WriteOffAndOrderProducts_EditingASavedOne_KeepsItsNumber()
        {
            // Counters are set ahead of the saved numbers: write-offs draw from the
            // InventoryTransfer counter at 2, and orders from ProductOrder at 3.
            Server.Store.Table<DOAuditNum>().Add(new DOAuditNum { AuditNumType = AuditNumType.InventoryTransfer, AuditNum = 2 });
            Server.Store.Table<DOAuditNum>().Add(new DOAuditNum { AuditNumType = AuditNumType.ProductOrder, AuditNum = 3 });
            AddSavedTransaction(4, ProductTransactionType.WriteOff, "1");
            AddSavedTransaction(5, ProductTransactionType.Order, "2");
            var writeOff = new WriteOffProductsViewModel();
            var order = new OrderProductsViewModel();

            // Each screen opens its saved one, and the number shown must stay 1 and 2 rather than
            // move on to the counters' next values.
            EditTheSavedOne();
            writeOff.ShowAllSavedTransactionsCommand.Execute(null);
            EditTheSavedOne();
            order.ShowAllSavedTransactionsCommand.Execute(null);

            // The save (followed through the code: it holds a WaitCursor) saves the transaction with the number shown.
            Assert.Equal(new[] { "1", "2" }, new[] { writeOff.OrderNumberVM.NextAutoNumber, order.OrderNumberVM.NextAutoNumber });
            Assert.Empty(MessageBox.Shown);
        }

        [Fact]
        public void TransferProducts_ToTheLocationItComesFrom_IsRefused()
        {
            var vm = new TransferProductsViewModel();
            // The popup opened by choosing the from-location is answered false.
            Visualizer.Results.Enqueue(false);
            vm.SelectedFromLocation = vm.Locations.First(l => l.ProductLocationID == 1);

            // Picking the same location as the destination is refused with a message, and the
            // destination is cleared.
            vm.SelectedToLocation = vm.Locations.First(l => l.ProductLocationID == 1);

            Assert.Equal(new[] { "Please select a different location to transfer to" }, MessageBox.Shown);
            Assert.Null(vm.SelectedToLocation);
        }

        [Fact]
        public void ManualSaleProducts_CancellingANewSale_GivesBackItsNumber_UnlessALaterOneWasTaken()
        {
            // The counter is at 4, so the new sale shows 5.
            Server.Store.Table<DOAuditNum>().Add(new DOAuditNum { AuditNumType = AuditNumType.OrderManualSaleProduct, AuditNum = 4 });
            var vm = new ManualSaleProductsViewModel();
            Choose("AddCommand");
            vm.ShowAllSavedTransactionsCommand.Execute(null);
            Assert.Equal("5", vm.CurrentTransaction.OrderNumber);
            // With the counter at the sale's own number 5, cancelling gives the number back and
            // the counter returns to 4.
            Server.Store.Table<DOAuditNum>().Single().AuditNum = 5;

            vm.CancelCommand.Execute(null);
            Assert.Equal(4, Server.Store.Table<DOAuditNum>().Single().AuditNum);

            // With the counter past the sale's number, at 6, cancelling leaves it alone.
            Server.Store.Table<DOAuditNum>().Single().AuditNum = 6;
            vm.CancelCommand.Execute(null);
            Assert.Equal(6, Server.Store.Table<DOAuditNum>().Single().AuditNum);
        }

        /// <summary>
        /// Saving a manual sale is followed through the code (it holds a WaitCursor, WPF): the screen takes the number it
        /// shows while that is the next one, then saves its new sale with it, as the client calls here do.
        /// </summary>
        [Fact]
        public void ManualSaleProducts_TwoNewSalesShowingOneNumber_TheLaterSavedTakesTheNextFreeOne()
        {
            // The counter is at 70, so both new sales show 71.
            Server.Store.Table<DOAuditNum>().Add(new DOAuditNum { AuditNumType = AuditNumType.OrderManualSaleProduct, AuditNum = 70 });
            var first = new ManualSaleProductsViewModel();
            var second = new ManualSaleProductsViewModel();
            foreach (var sale in new[] { first, second })
            {
                Choose("AddCommand");
                sale.ShowAllSavedTransactionsCommand.Execute(null);
                Assert.Equal("71", sale.CurrentTransaction.OrderNumber);
            }

            var admin = Session.CurrentClientHelper.ClientAdmin;
            foreach (var sale in new[] { first, second })
            {
                // Mirrors the screen's save, which claims its number only while that is still the
                // next one: 71 = 70 + 1 for the first sale, but 71 ≠ 71 + 1 for the second.
                if (sale.CurrentTransaction.OrderNumber == (admin.GetCurrentAuditNum(AuditNumType.OrderManualSaleProduct) + 1).ToString())
                    admin.UpdateAuditNum(AuditNumType.OrderManualSaleProduct, Convert.ToInt32(sale.CurrentTransaction.OrderNumber), false);
                // The save gives a sale whose number is already taken the next free one, so the
                // second sale comes back as 72 and the counter ends at 72.
                sale.CurrentTransaction = Session.CurrentClientHelper.ClientProducts.SaveProductTransactionAndLinesAtomic(sale.CurrentTransaction);
            }

            Assert.Equal(new[] { "71", "72" }, new[] { first, second }.Select(s => s.CurrentTransaction.OrderNumber));
            Assert.Equal(72, Server.Store.Table<DOAuditNum>().Single().AuditNum);
        }

        // The stocktake manager (its list of open stocktakes loads through the dispatcher: the tests set it as loaded)

        private DOProduct AddProduct(int id, string code, decimal inStock, bool isKitset = false, bool tracksSerials = false)
        {
            // Every product added here is active and is stocked only at location 1.
            var product = new DOProduct { ProductID = id, ProductCode = code, IsActive = true, IsKitset = isKitset, TrackPurchasedSerialNumbers = tracksSerials };
            Server.Store.Table<DOProduct>().Add(product);
            Server.Store.Table<DOProductBalance>().Add(new DOProductBalance { ProductID = id, ProductLocationID = 1, InStockQuantity = inStock });
            return product;
        }

        private decimal InStock(int productID)
        {
            // Stock of a product at location 1; Single fails the test if the row is missing.
            return Server.Store.Table<DOProductBalance>().Single(b => b.ProductID == productID && b.ProductLocationID == 1).InStockQuantity;
        }

        private static StocktakeViewModel NewStocktakeManager()
        {
            StocktakeViewModel vm = null;
            // The constructor starts background work, and AwaitBackground waits for it to finish.
            AwaitBackground(() => vm = new StocktakeViewModel());
            vm.CurrentStocktakes = new ObservableCollection<DOProductStocktake>();
            return vm;
        }

        private DOProductStocktake AddStocktake(int id, bool multiUser = false)
        {
            // Stores a stocktake with one batch, "First", whose ID is ten times the stocktake's,
            // and returns a separate copy of the stocktake for the screen.
            var stocktake = new DOProductStocktake { ProductStocktakeID = id, ProductLocationID = 1, IsMultiUser = multiUser };
            Server.Store.Table<DOProductStocktake>().Add(stocktake);
            Server.Store.Table<DOProductStocktakeBatch>().Add(new DOProductStocktakeBatch { ProductStocktakeBatchID = id * 10, ProductStocktakeID = id, Description = "First" });
            return ClientCopy(stocktake);
        }

        private static DOProductStocktake ClientCopy(DOProductStocktake stocktake)
        {
            // Copies only the ID, location and multi-user flag, so the screen never holds the
            // stored row itself.
            return new DOProductStocktake { ProductStocktakeID = stocktake.ProductStocktakeID, ProductLocationID = stocktake.ProductLocationID, IsMultiUser = stocktake.IsMultiUser };
        }

        [Fact]
        public void Stocktake_Add_SavesTheStocktakeAndItsFirstBatch_CountingTheProductsUpToTheLastCode_WithTheirStockNow()
        {
            AddProduct(11, "NUT", 4);
            AddProduct(12, "ZED", 1);
            var vm = NewStocktakeManager();
            // Three popups are answered in order: the add screen picks location 1, the description
            // is left as offered, and the item range ends at code "P".
            Visualizer.Actions.Enqueue(add => ((AddStocktakeViewModel)add).SelectedLocation = ((AddStocktakeViewModel)add).Locations.First(l => l.ProductLocationID == 1));
            Visualizer.Actions.Enqueue(description => { });
            Visualizer.Actions.Enqueue(items => ((SelectStocktakeItemsViewModel)items).CurrentBatchPrefs.ProdCodeTo = "P");

            vm.AddStocktakeCommand.Execute(null);
            var counted = Server.Store.Table<DOProductStocktakeProduct>();
            // Counts are written in the background, so the test polls up to 100 × 50 ms for the
            // first one.
            for (int wait = 0; wait < 100 && counted.Count < 1; wait++)
                System.Threading.Thread.Sleep(50);

            Assert.Empty(MessageBox.Shown);
            Assert.Equal(1, Server.Store.Table<DOProductStocktake>().Single().ProductLocationID);
            var batch = Server.Store.Table<DOProductStocktakeBatch>().Single();
            // The new batch is named after the user who made it.
            Assert.Equal("New Stocktake (USER: STAFF)", batch.Description);
            Assert.Same(vm.SelectedBatch, vm.CurrentBatches.Single());
            // Worked range: NUT comes before "P" and is counted at its stock of 4; ZED falls after
            // "P".
            Assert.Equal(new[] { 11 }, counted.Select(p => p.ProductStocktakeSnapshotObject.ProductID));
            Assert.Equal(4, counted[0].ProductStocktakeSnapshotObject.InStockQuantity);
            Assert.Equal(batch.ProductStocktakeBatchID, counted[0].ProductStocktakeBatchID);
        }

        [Fact]
        public void Stocktake_ASecondBatch_IsOnlyForAMultiUserStocktake()
        {
            var vm = NewStocktakeManager();
            // Stocktake 1 is single-user.
            vm.SelectedStocktake = AddStocktake(1);

            vm.AddBatchCommand.Execute(null);

            // Refused with a message before any popup opens, so no second batch is stored.
            Assert.Equal(new[] { "Only multi-user stocktakes can contain multiple batches." }, MessageBox.Shown);
            Assert.Empty(Visualizer.Opened);
            Assert.Single(Server.Store.Table<DOProductStocktakeBatch>());
        }

        private void AddCount(int id, int batchID, int productID, decimal snapshot, decimal count)
        {
            // A count row in a batch: the snapshot holds the stock when counting began, and the
            // count holds what was found.
            Server.Store.Table<DOProductStocktakeProduct>().Add(new DOProductStocktakeProduct { ProductStocktakeProductID = id, ProductStocktakeBatchID = batchID, ProductCount = count,
                ProductStocktakeSnapshotObject = new DOProductStocktakeSnapshot { ProductID = productID, InStockQuantity = snapshot } });
        }

        [Fact]
        public void Stocktake_CloseOff_LeavesTheOpenList_MovingTheCountedStock_Delete_ClearsItsBatchesAndCounts_WhenConfirmed()
        {
            AddProduct(11, "BOLT", 40);
            AddProduct(12, "NUT", 101);
            var vm = NewStocktakeManager();
            vm.CurrentStocktakes.Add(vm.SelectedStocktake = AddStocktake(1));
            // Batch 10 is stocktake 1's first batch.
            AddCount(5, 10, 11, 40, 38);
            AddCount(6, 10, 12, 100, 104);
            vm.CloseOffStocktakeCommand.Execute(null);
            Assert.Empty(vm.CurrentStocktakes);
            // Worked close-off: stock moves by count − snapshot, so BOLT 40 + (38 − 40) = 38 and
            // NUT 101 + (104 − 100) = 105, keeping the one unit added since the snapshot.
            Assert.Equal(new[] { 38m, 105m }, new[] { InStock(11), InStock(12) });
            // Saving the closed stocktake again moves no stock a second time.
            Session.CurrentClientHelper.ClientProducts.SaveProductStocktakeLocation(vm.SelectedStocktake);
            Assert.Equal(38m, InStock(11));
            // It no longer comes back with false as the first argument, and it does come back with
            // true.
            Assert.Empty(Session.CurrentClientHelper.ClientProducts.GetProductStocktakeLocations(false, false));
            Assert.Single(Session.CurrentClientHelper.ClientProducts.GetProductStocktakeLocations(true, false));

            vm.CurrentStocktakes.Add(vm.SelectedStocktake = AddStocktake(2));
            // A count in stocktake 2's batch 20, which the delete must remove along with the
            // stocktake.
            Server.Store.Table<DOProductStocktakeProduct>().Add(new DOProductStocktakeProduct { ProductStocktakeProductID = 1, ProductStocktakeBatchID = 20 });
            // The first delete is declined.
            MessageBox.Answers.Enqueue(CustomDialogResults.No);
            vm.DeleteStocktakeCommand.Execute(null);
            Assert.Equal(2, Server.Store.Table<DOProductStocktake>().Count);

            // The second, with no answer queued, deletes stocktake 2, batch 20 and its count,
            // leaving stocktake 1's rows in place.
            vm.DeleteStocktakeCommand.Execute(null);
            Assert.Equal(new[] { 1 }, Server.Store.Table<DOProductStocktake>().Select(s => s.ProductStocktakeID));
            Assert.Equal(new[] { 10 }, Server.Store.Table<DOProductStocktakeBatch>().Select(b => b.ProductStocktakeBatchID));
            Assert.Equal(new[] { 5, 6 }, Server.Store.Table<DOProductStocktakeProduct>().Select(p => p.ProductStocktakeProductID));
            // The deleted stocktake is no longer selected.
            Assert.Null(vm.SelectedStocktake);
        }

        [Fact]
        public void Stocktake_CloseOff_MovesEachProductOnceByItsCountsOverTheBatches()
        {
            AddProduct(11, "BOLT", 5);
            AddProduct(12, "NUT", 7);
            var vm = NewStocktakeManager();
            vm.CurrentStocktakes.Add(vm.SelectedStocktake = AddStocktake(1, multiUser: true));
            Server.Store.Table<DOProductStocktakeBatch>().Add(new DOProductStocktakeBatch { ProductStocktakeBatchID = 11, ProductStocktakeID = 1, Description = "Second" });
            // Two batches: BOLT counted 4 and 2, NUT counted 0 and 3, each against one snapshot.
            AddCount(1, 10, 11, 5, 4);
            AddCount(2, 10, 12, 7, 0);
            AddCount(3, 11, 11, 5, 2);
            AddCount(4, 11, 12, 7, 3);

            vm.CloseOffStocktakeCommand.Execute(null);

            // Worked: counts add up over the batches and the snapshot is taken off once, so BOLT 5
            // + (6 − 5) = 6 and NUT 7 + (3 − 7) = 3; moving by each batch would drop BOLT to 1.
            Assert.Equal(new[] { 6m, 3m }, new[] { InStock(11), InStock(12) });
        }

        [Fact]
        public void StocktakeEntry_OpensTheBatchsCounts_CopiesTheSnapshot_AndSavesThem_ZeroingNeedsTwoYeses()
        {
            var vm = NewStocktakeManager();
            vm.SelectedStocktake = AddStocktake(1);
            // The stocktake's single batch, 10.
            vm.SelectedBatch = vm.CurrentBatches.Single();
            Server.Store.Table<DOProductStocktakeProduct>().Add(new DOProductStocktakeProduct { ProductStocktakeProductID = 1, ProductStocktakeBatchID = 10,
                ProductStocktakeSnapshotObject = new DOProductStocktakeSnapshot { ProductID = 7, InStockQuantity = 6 } });

            // Opening the entry screen loads the counts in the background, which must finish
            // before the checks.
            AwaitBackground(() => vm.BatchStocktakeEntryCommand.Execute(null));
            var entry = vm.StocktakeEntryVM;
            Assert.Same(entry, Visualizer.Opened.Single().Value);
            Assert.False(entry.IsBusy);

            // Copies the snapshot stock, 6, into the count.
            entry.CopyFromSnapshotCommand.Execute(null);
            Assert.Equal(6, entry.Products.Single().ProductCount);
            // Zeroing asks twice; Yes then No leaves the count at 6.
            MessageBox.Answers.Enqueue(CustomDialogResults.Yes);
            MessageBox.Answers.Enqueue(CustomDialogResults.No);
            entry.ZeroCountCommand.Execute(null);
            Assert.Equal(6, entry.Products.Single().ProductCount);

            // OK stores the count on the server row.
            entry.OKCommand.Execute(null);
            Assert.Equal(6, Server.Store.Table<DOProductStocktakeProduct>().Single().ProductCount);
        }

        // Kitsets

        private DOProduct AddKitset()
        {
            var kitset = AddProduct(20, "KIT", 0, isKitset: true);
            // KIT (20) takes 2 × NUT (11) and 1 × BOLT (12).
            Server.Store.Table<DOProductComponent>().Add(new DOProductComponent { ParentID = 20, ComponentID = 11, Quantity = 2 });
            Server.Store.Table<DOProductComponent>().Add(new DOProductComponent { ParentID = 20, ComponentID = 12, Quantity = 1 });
            return kitset;
        }

        [Fact]
        public void AssembleKitset_MakesTheKitsetFromItsComponentsStock()
        {
            AddProduct(11, "NUT", 10);
            AddProduct(12, "BOLT", 5);
            var vm = new AssembleKitsetViewModel();
            vm.SelectedKitset = AddKitset();
            // Components are loaded after the kitset is set.
            vm.RefreshComponents();
            vm.SelectedFromLocation = vm.Locations.First(l => l.ProductLocationID == 1);
            vm.Quantity = 3;

            vm.AssembleKitsetCommand.Execute(null);

            Assert.Equal(new[] { "Kitset assembly successful" }, MessageBox.Shown);
            // Worked assembly of 3: NUT 10 − 3 × 2 = 4, BOLT 5 − 3 × 1 = 2, KIT 0 + 3 = 3.
            Assert.Equal(new[] { 4m, 2m, 3m }, new[] { InStock(11), InStock(12), InStock(20) });
        }

        [Fact]
        public void AssembleKitset_OfSerialTrackedComponents_TakesTheNextFreeKitsetSerialNumber_From1000()
        {
            AddProduct(11, "NUT", 10, tracksSerials: true);
            AddProduct(12, "BOLT", 5);
            // Serial 1001 already exists, so it cannot be the kitset's.
            Server.Store.Table<DOProductStockSerial>().Add(new DOProductStockSerial { ProductStockSerialID = 1, SerialNumber = "1001" });
            var vm = new AssembleKitsetViewModel();
            vm.SelectedKitset = AddKitset();

            vm.RefreshComponents();

            Assert.True(vm.IsSerialNumberRequired);
            // The next free serial after the taken 1001 is 1002, and the kitset serial counter is
            // stored at 1002.
            Assert.Equal("1002", vm.KitsetSerialNumber);
            Assert.Equal(1002, Server.Store.Table<DOAuditNum>().Single(n => n.AuditNumType == AuditNumType.SerialNumberKitset).AuditNum);
            // A serial-tracked kitset is made one at a time, so the quantity is 1.
            Assert.Equal(1, vm.Quantity);
        }

        [Fact]
        public void DisassembleKitset_PutsItsComponentsBackIntoStock()
        {
            AddProduct(11, "NUT", 0);
            AddProduct(12, "BOLT", 0);
            var vm = new DisassembleKitsetViewModel();
            vm.SelectedKitset = AddKitset();
            // Two KITs are in stock to take apart.
            Server.Store.Table<DOProductBalance>().Single(b => b.ProductID == 20).InStockQuantity = 2;
            vm.RefreshComponents();
            vm.SelectedFromLocation = vm.Locations.First(l => l.ProductLocationID == 1);
            vm.Quantity = 2;

            vm.DisassembleKitsetCommand.Execute(null);

            Assert.Equal(new[] { "Kitset disassembly successful" }, MessageBox.Shown);
            // Worked disassembly of 2: NUT 0 + 2 × 2 = 4, BOLT 0 + 2 × 1 = 2, KIT 2 − 2 = 0.
            Assert.Equal(new[] { 4m, 2m, 0m }, new[] { InStock(11), InStock(12), InStock(20) });
        }

        // Data conversion

        [Fact]
        public void DataConverter_NeedsAFolderHoldingTheData_TheServerRefusesWhatItCannotRead()
        {
            var vm = new DataConverterViewModel();
            // With no path, convert is shut.
            Assert.False(vm.ConvertCommand.CanExecute(null));
            string folder = System.IO.Path.Combine(System.IO.Path.GetTempPath(), "ictalk-" + Guid.NewGuid());
            System.IO.Directory.CreateDirectory(folder);
            vm.DataPath.DataValue = folder;
            // An empty folder still leaves convert shut.
            Assert.False(vm.ConvertCommand.CanExecute(null));
            // Once infData.dbf is present the command opens; the path is given here with a
            // trailing separator.
            System.IO.File.WriteAllText(System.IO.Path.Combine(folder, "infData.dbf"), "");
            vm.DataPath.DataValue = folder + System.IO.Path.DirectorySeparatorChar;
            Assert.True(vm.ConvertCommand.CanExecute(null));

            vm.ConvertCommand.Execute(null);

            // Two messages are shown, and the second is the refusal naming the path as entered; no
            // report viewer opens.
            Assert.Equal(2, MessageBox.Shown.Count);
            Assert.Equal("The ICTalk data in " + vm.DataPath.DataValue + " cannot be read by this Infusion server, so nothing was converted.", MessageBox.Shown[1]);
            Assert.DoesNotContain(Visualizer.Opened, o => o.Key == "Common.ReportViewerView");
            // The temporary folder is removed after the checks.
            System.IO.Directory.Delete(folder, true);
        }

        [Fact]
        public void Stocktake_DiscardBatch_DeletesTheSelectedBatchAndItsCounts_WhenConfirmed()
        {
            var vm = NewStocktakeManager();
            var stocktake = AddStocktake(1, multiUser: true);
            Server.Store.Table<DOProductStocktakeBatch>().Add(new DOProductStocktakeBatch { ProductStocktakeBatchID = 11, ProductStocktakeID = 1, Description = "Second" });
            // Batch 10 and batch 11 each hold one count of product 7.
            AddCount(1, 10, 7, 6, 5);
            AddCount(2, 11, 7, 6, 1);
            vm.SelectedStocktake = stocktake;
            // The second batch, "Second", is selected.
            vm.SelectedBatch = vm.CurrentBatches[1];
            // The first discard is declined, and both batches remain.
            MessageBox.Answers.Enqueue(CustomDialogResults.No);
            vm.DiscardBatchCommand.Execute(null);
            Assert.Equal(2, vm.CurrentBatches.Count);

            // The second discards batch 11 and its count 2, and clears the selection.
            vm.DiscardBatchCommand.Execute(null);

            Assert.Equal(new[] { "First" }, vm.CurrentBatches.Select(b => b.Description));
            Assert.Null(vm.SelectedBatch);
            Assert.Equal(new[] { 10 }, Server.Store.Table<DOProductStocktakeBatch>().Select(b => b.ProductStocktakeBatchID));
            Assert.Equal(new[] { 1 }, Server.Store.Table<DOProductStocktakeProduct>().Select(p => p.ProductStocktakeProductID));
        }

        /// <summary>
        /// Saving an order, write-off, transfer or receipt is followed through the code (it holds a WaitCursor, WPF): the
        /// screen saves its new transaction with the number it shows, as the client call here does (twice: saved again).
        /// </summary>
        [Fact]
        public void OrderProducts_TwoNewOrdersShowingOneNumber_TheLaterSavedTakesTheNextFreeOne()
        {
            // The counter is at 2, so both new orders show 3.
            Server.Store.Table<DOAuditNum>().Add(new DOAuditNum { AuditNumType = AuditNumType.ProductOrder, AuditNum = 2 });
            var first = new OrderProductsViewModel();
            var second = new OrderProductsViewModel();
            foreach (var order in new[] { first, second })
            {
                Choose("AddCommand");
                order.ShowAllSavedTransactionsCommand.Execute(null);
                Assert.Equal("3", order.OrderNumberVM.NextAutoNumber);
            }

            // Each screen's save (followed through the code, as below) saves its order with the number it shows.
            foreach (var order in new[] { first, second })
            {
                // Each save is given the number its screen shows.
                order.CurrentTransaction.OrderNumber = order.OrderNumberVM.NextAutoNumber;
                order.CurrentTransaction = Session.CurrentClientHelper.ClientProducts.SaveProductTransactionAndLinesAtomic(order.CurrentTransaction);
            }

            // The first keeps 3; the second, its 3 now taken, gets 4, and the counter ends at 4.
            Assert.Equal(new[] { "3", "4" }, new[] { first, second }.Select(o => o.CurrentTransaction.OrderNumber));
            Assert.Equal(4, Server.Store.Table<DOAuditNum>().Single().AuditNum);
        }

        [Fact]
        public void OrderProducts_ANewOrderTakesTheNumberAfterTheLastSaved_TransfersFollowWriteOffs()
        {
            // The counter is at 4, so the new order shows 5.
            Server.Store.Table<DOAuditNum>().Add(new DOAuditNum { AuditNumType = AuditNumType.ProductOrder, AuditNum = 4 });
            var order = new OrderProductsViewModel();
            Choose("AddCommand");
            order.ShowAllSavedTransactionsCommand.Execute(null);
            Assert.Equal("5", order.OrderNumberVM.NextAutoNumber);
            order.CurrentTransaction.OrderNumber = order.OrderNumberVM.NextAutoNumber;
            Session.CurrentClientHelper.ClientProducts.SaveProductTransactionAndLinesAtomic(order.CurrentTransaction);
            // Saving the same order twice takes only one number, so a new order next shows 6.
            Session.CurrentClientHelper.ClientProducts.SaveProductTransactionAndLinesAtomic(order.CurrentTransaction);
            Assert.Equal("6", new OrderProductsViewModel().OrderNumberVM.NextAutoNumber);

            var writeOff = new WriteOffProductsViewModel();
            Choose("AddCommand");
            writeOff.ShowAllSavedTransactionsCommand.Execute(null);
            // Write-offs and transfers share a counter, so once this write-off is saved the
            // transfer screen offers 2.
            writeOff.CurrentTransaction.OrderNumber = writeOff.OrderNumberVM.NextAutoNumber;
            Session.CurrentClientHelper.ClientProducts.SaveProductTransactionAndLinesAtomic(writeOff.CurrentTransaction);
            Assert.Equal("2", new TransferProductsViewModel().OrderNumberVM.NextAutoNumber);
        }
    }
}
