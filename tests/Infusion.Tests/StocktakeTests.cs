/*
 * xUnit tests for the stocktake screens, each run against the fresh in-process server and
 * logged-in session that TestSession's constructor builds per test. Each test seeds server tables
 * or view-model properties, drives commands, and reads outcomes from three places: the dialog
 * result captured by Run, the messages in MessageBox.Shown, and the queued user actions run by
 * Visualizer. The serial-history screen is built under a synchronization context that records that
 * its first background search finished but drops the completion. ProductMessageSink registers with
 * the Mediator to record the product messages that screen sends.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading;
using Cinch;
using Infusion.CommonUtilities;
using Infusion.DataObjects;
using Infusion.DataObjects.Products;
using Infusion.ViewModels;
using Xunit;

namespace Infusion.Tests
{
    /// <summary>
    /// xUnit constructs this class anew for every test, so the base constructor resets the static
    /// MessageBox and Visualizer and replaces Server before each one. Test parallelization is
    /// disabled for the assembly, so no two tests share them at once.
    /// </summary>
    public class StocktakeTests : TestSession
    {
        // Adding a stocktake: its location and the products its batch counts

        [Fact]
        public void AddStocktake_TakesTheLocationChosen()
        {
            // The rows are added before the view model is built because Locations is read right
            // after construction, with no refresh.
            Server.Store.Table<DOProductLocation>().Add(new DOProductLocation { ProductLocationID = 1, Description = "Shop" });
            Server.Store.Table<DOProductLocation>().Add(new DOProductLocation { ProductLocationID = 2, Description = "Warehouse" });
            var vm = new AddStocktakeViewModel();
            Assert.Equal(new[] { "Shop", "Warehouse" }, vm.Locations.Select(l => l.Description));

            // Index 1 is "Warehouse", so the stocktake must take both its ID 2 and the very same
            // location object.
            vm.SelectedLocation = vm.Locations[1];
            Assert.Equal(2, vm.CurrentStocktake.ProductLocationID);
            Assert.Same(vm.Locations[1], vm.CurrentStocktake.ProductLocationObject);
        }

        [Fact]
        public void SelectStocktakeItems_OffersAllUnassignedAndTheLiveTypes_AndCountsUpToTheLastCodes()
        {
            Server.Store.Table<DOProductType>().Add(new DOProductType { ProductTypeID = 1, Code = "RESALE" });
            // The deleted type is expected to be absent, and the list is expected to start with
            // two pseudo-types whose IDs are 0 and -1.
            Server.Store.Table<DOProductType>().Add(new DOProductType { ProductTypeID = 2, Code = "OLD", IsDeleted = true });
            var vm = new SelectStocktakeItemsViewModel();

            Assert.Equal(new[] { "** All **", "** Unassigned **", "RESALE" }, vm.ProductTypes.Select(t => t.Code));
            Assert.Equal(new[] { 0, -1, 1 }, vm.ProductTypes.Select(t => t.ProductTypeID));
            Assert.Equal(new[] { "ZZZZZ", "ZZZZZ", "ZZZZZ" },
                new[] { vm.CurrentBatchPrefs.ProdCodeTo, vm.CurrentBatchPrefs.ProdGroupTo, vm.CurrentBatchPrefs.ProdSubGroupTo });
            // True means the OK command raised CloseRequest with result true.
            Assert.Equal(true, Run(vm, vm.OKCommand));
        }

        // Entry by batch: the product code, then its quantity

        [Fact]
        public void BatchCode_GoesOnWithOKAndStopsWithCancel()
        {
            var vm = new ProductStocktakeBatchCodeViewModel();
            // Run reports true for OK and false for Cancel, taken from the result each command
            // closes with.
            Assert.Equal(true, Run(vm, vm.OKCommand));
            Assert.Equal(false, Run(vm, vm.CancelCommand));
        }

        [Fact]
        public void BatchQuantity_TakesANumber_AndRefusesText()
        {
            var vm = new ProductStocktakeBatchQuantityViewModel { CurrentQuantity = "twelve" };
            // Null means no close was requested, and the error text ends with the rejected input
            // after a CRLF.
            Assert.Null(Run(vm, vm.OKCommand));
            Assert.Equal("The quantity entered does not appear to be a valid number.\r\ntwelve", MessageBox.Shown.Single());

            // "12.5" is accepted, so quantities may have decimals.
            vm.CurrentQuantity = "12.5";
            Assert.Equal(true, Run(vm, vm.OKCommand));
            Assert.Equal(false, Run(vm, vm.CancelCommand));
        }

        // Serial numbers

        private static DOProductStockSerial Serial(string number)
        {
            return new DOProductStockSerial { SerialNumber = number };
        }

        [Fact]
        public void SerialNumbers_TakesTypedRangedAndInStockNumbers_ThenClosesWithThem()
        {
            var vm = new AddEditSerialNumbersViewModel { OriginalInStockSerialNumbers = new List<DOProductStockSerial> { Serial("S1"), Serial("S2") } };
            // The in-stock list is only read after RefreshInStockSerialNumbers. OK stays disabled
            // while no serial is selected.
            vm.RefreshInStockSerialNumbers();
            Assert.False(vm.OKCommand.CanExecute(null));

            // Typing a number that is in stock moves it out of the in-stock list and clears the
            // entry field.
            vm.ManualSerialNumber = "S1";
            vm.AddFromManualCommand.Execute(null);
            Assert.Equal("", vm.ManualSerialNumber);
            Assert.Equal(new[] { "S2" }, vm.InStockSerialNumbers.Select(s => s.SerialNumber));

            // Prefix "SN", from "009" to "011" and suffix "X" give SN009X, SN010X and SN011X,
            // keeping the leading zeros of the bounds. The selected list is then S1, SN009X,
            // SN010X, SN011X.
            vm.RangePrefix = "SN";
            vm.RangeFromSerialNumber = "009";
            vm.RangeToSerialNumber = "011";
            vm.RangeSuffix = "X";
            vm.AddFromRangeCommand.Execute(null);

            vm.SelectedInStockSerialNumber = vm.InStockSerialNumbers.Single();
            vm.AddFromInStockCommand.Execute(null);
            Assert.Empty(vm.InStockSerialNumbers);

            // Index 1 is SN009X, so its removal leaves the order asserted below, with S2 appended
            // from stock.
            vm.SelectedSerialNumber = vm.SelectedSerialNumbers[1];
            vm.RemoveCommand.Execute(null);
            Assert.Equal(new[] { "S1", "SN010X", "SN011X", "S2" }, vm.SelectedSerialNumbers.Select(s => s.SerialNumber));
            Assert.Equal(true, Run(vm, vm.OKCommand));
        }

        [Fact]
        public void SerialNumbers_SkipTakenAndReadOnlyInStockNumbers_AndRefuseARangeThatIsNoNumber()
        {
            // A read-only in-stock list keeps AddFromInStock disabled even with a serial selected.
            var vm = new AddEditSerialNumbersViewModel { IsReadOnlyInStock = true, OriginalInStockSerialNumbers = new List<DOProductStockSerial> { Serial("S1") } };
            vm.RefreshInStockSerialNumbers();
            vm.SelectedInStockSerialNumber = vm.InStockSerialNumbers.Single();
            Assert.False(vm.AddFromInStockCommand.CanExecute(null));

            // S1 is in stock and N1 is typed twice, yet only one N1 is selected. Together with the
            // non-numeric range, these three refusals leave exactly one message in
            // MessageBox.Shown.
            foreach (string number in new[] { "S1", "N1", "N1" })
            {
                vm.ManualSerialNumber = number;
                vm.AddFromManualCommand.Execute(null);
            }
            vm.RangeFromSerialNumber = "A1";
            vm.RangeToSerialNumber = "A3";
            vm.AddFromRangeCommand.Execute(null);

            Assert.Equal(new[] { "N1" }, vm.SelectedSerialNumbers.Select(s => s.SerialNumber));
            Assert.Single(MessageBox.Shown);
        }

        [Fact]
        public void StocktakeSerialNumbers_CountEachNumberOfTheProductInTheBatch()
        {
            // The stocktake variant tags each number it creates with CurrentProductID 7 and
            // CurrentProductStocktakeBatchID 3.
            var inStock = new DOProductStocktakeSerial { SerialNumber = "S1", Quantity = 1 };
            var vm = new AddEditSerialNumbersQuantityViewModel
            {
                CurrentProductID = 7,
                CurrentProductStocktakeBatchID = 3,
                OriginalInStockSerialNumbers = new List<DOProductStocktakeSerial> { inStock }
            };
            vm.RefreshInStockSerialNumbers();
            Assert.False(vm.OKCommand.CanExecute(null));

            vm.ManualSerialNumber = "S2";
            vm.AddFromManualCommand.Execute(null);
            // The second S2 adds no second entry. The first S2 keeps Quantity 1, as asserted
            // below.
            vm.ManualSerialNumber = "S2";
            vm.AddFromManualCommand.Execute(null);
            // A range of "1" to "2" with no prefix or suffix gives "1" and "2".
            vm.RangeFromSerialNumber = "1";
            vm.RangeToSerialNumber = "2";
            vm.AddFromRangeCommand.Execute(null);
            vm.SelectedInStockSerialNumber = inStock;
            vm.AddFromInStockCommand.Execute(null);

            Assert.Equal(new[] { "S2", "1", "2", "S1" }, vm.SelectedSerialNumbers.Select(s => s.SerialNumber));
            DOProductStocktakeSerial typed = vm.SelectedSerialNumbers[0];
            Assert.Equal(new[] { 7m, 3m, 1m }, new decimal[] { typed.ProductID, typed.ProductStocktakeBatchID, typed.Quantity });
            // Only the first three entries are checked for the IDs. The fourth is the in-stock
            // object itself, moved over as it was.
            Assert.True(vm.SelectedSerialNumbers.Take(3).All(s => s.ProductID == 7 && s.ProductStocktakeBatchID == 3));
            Assert.Empty(vm.InStockSerialNumbers);
            Assert.Equal(true, Run(vm, vm.OKCommand));
        }

        // Serial number history

        /// <summary>
        /// Builds the screen as the main window does. Its first page of serial numbers comes back through
        /// Dispatcher.Invoke, which Mono lacks (followed through the code): the search runs, its completion is dropped.
        /// </summary>
        private static SerialHistoryProductsViewModel NewSerialHistory()
        {
            // The previous context is restored in finally, so later code on this thread does not
            // post into a dropping context.
            var previous = SynchronizationContext.Current;
            var context = new DroppingContext();
            SynchronizationContext.SetSynchronizationContext(context);
            try
            {
                var vm = new SerialHistoryProductsViewModel();
                // The test fails unless something is posted within 20 seconds, which marks the
                // first search as finished.
                Assert.True(context.Finished.Wait(TimeSpan.FromSeconds(20)));
                return vm;
            }
            finally
            {
                SynchronizationContext.SetSynchronizationContext(previous);
            }
        }

        private class DroppingContext : SynchronizationContext
        {
            public readonly ManualResetEventSlim Finished = new ManualResetEventSlim();

            /// <summary>
            /// The callback is never run. Posting only signals Finished.
            /// </summary>
            public override void Post(SendOrPostCallback d, object state)
            {
                Finished.Set();
            }
        }

        [Fact]
        public void StocktakeEntry_SerialNumbersWithQuantities_KeepsTheSerialsLeftInTheList()
        {
            // The server-side product allows multiple quantities per serial number, while the
            // snapshot carries its own product object.
            Server.Store.Table<DOProduct>().Add(new DOProduct { ProductID = 7, AllowMultipleQtySerialNum = true, TrackPurchasedSerialNumbers = true });
            var product = new DOProductStocktakeProduct
            {
                ProductStocktakeBatchID = 3,
                ProductStocktakeSnapshotObject = new DOProductStocktakeSnapshot
                {
                    ProductID = 7,
                    ProductObject = new DOProduct { ProductID = 7, TrackPurchasedSerialNumbers = true },
                    ProductStocktakeObject = new DOProductStocktake { ProductLocationID = 1 }
                },
                StocktakeSerials = new List<DOProductStocktakeSerial>
                {
                    new DOProductStocktakeSerial { ProductStocktakeSerialID = 1, ProductID = 7, ProductStocktakeBatchID = 3, SerialNumber = "S1", Quantity = 2 },
                    new DOProductStocktakeSerial { ProductStocktakeSerialID = 2, ProductID = 7, ProductStocktakeBatchID = 3, SerialNumber = "S2", Quantity = 1 }
                }
            };
            var vm = new ProductStocktakeEntryViewModel { Products = new ObservableCollection<DOProductStocktakeProduct> { product } };
            vm.SelectedProduct = product;
            // TestVisualizer.ShowDialog dequeues this action and runs it with the dialog's view
            // model before returning true, because Results is empty. This stands for the user
            // removing S2 and pressing OK.
            Visualizer.Actions.Enqueue(state =>
            {
                var dialog = (AddEditSerialNumbersQuantityViewModel)state;
                dialog.SelectedSerialNumber = dialog.SelectedSerialNumbers.Single(s => s.SerialNumber == "S2");
                dialog.RemoveCommand.Execute(null);
            });

            Run(vm, vm.SerialNumberCommand);

            Assert.Empty(MessageBox.Shown);
            // Both serials stay in the list. S2 is only flagged IsDeleted, and no message was
            // shown along the way.
            Assert.Equal(new[] { "S1:False", "S2:True" }, product.StocktakeSerials.Select(s => s.SerialNumber + ":" + s.IsDeleted));
        }

        [Fact]
        public void SerialHistory_ShowsTheHistoryOfTheSerialSelected()
        {
            // Serial 1 has entries in months 1 and 3, and serial 2 has one in month 2. Selecting
            // serial 1 must yield months 1 and 3 in that order, and clearing the selection must
            // empty the details.
            var history = Server.Store.Table<DOProductSerialHistory>();
            history.Add(new DOProductSerialHistory { ProductStockSerialID = 1, TransactionDate = new DateTime(2026, 1, 5) });
            history.Add(new DOProductSerialHistory { ProductStockSerialID = 2, TransactionDate = new DateTime(2026, 2, 5) });
            history.Add(new DOProductSerialHistory { ProductStockSerialID = 1, TransactionDate = new DateTime(2026, 3, 5) });
            var vm = NewSerialHistory();

            vm.SelectedSerial = new DOProductStockSerialResult { ProductStockSerialID = 1 };
            Assert.Equal(new[] { 1, 3 }, vm.SerialDetails.Select(h => h.TransactionDate.Month));

            vm.SelectedSerial = null;
            Assert.Empty(vm.SerialDetails);
        }

        [Fact]
        public void SerialHistory_OpensTheProductOfTheSerial_ButEditsNoneWhileOneIsBeingEdited()
        {
            var vm = NewSerialHistory();
            // The sink is created before any command runs, so it receives every message the
            // commands send.
            var products = new ProductMessageSink();
            // With no serial selected, View is disabled.
            Assert.False(vm.ViewProductCommand.CanExecute(null));

            vm.SelectedSerial = new DOProductStockSerialResult { ProductStockSerialID = 1, ProductReferenceObject = new DOProduct { ProductCode = "TV" } };
            vm.ViewProductCommand.Execute(null);
            vm.EditProductCommand.Execute(null);
            vm.DuplicateProductCommand.Execute(null);
            Assert.Equal(new[] { "View TV", "Edit TV", "Duplicate TV" }, products.Received);

            // Once an edit is announced as in progress, Edit and Duplicate turn off while View
            // stays available.
            Mediator.Instance.NotifyColleagues("Products.EditingMessage", true);
            Assert.False(vm.EditProductCommand.CanExecute(null));
            Assert.False(vm.DuplicateProductCommand.CanExecute(null));
            Assert.True(vm.ViewProductCommand.CanExecute(null));
        }

        // The count import's CSVImportViewModel runs over collection views (WPF): what it asks of the server is checked.
        [Fact]
        public void CountImport_IsOfferedItsDataType_WithTheFieldsItCounts()
        {
            var admin = Session.CurrentClientHelper.ClientAdmin;

            // Single fails the test unless exactly one CSV data type has both of these values.
            var countType = admin.GetImportExportDataTypes(ImportExportType.CSV).Single(x => (int)x.Collection == 3012 && x.Member == 4001);

            Assert.Equal(new[] { "ProductCode", "Barcode", "Count" },
                admin.GetImportExportAvailableFields(ImportExportType.CSV, countType.Member).Select(f => f.FieldDisplayName));
            // The same member must not be offered under the Import type.
            Assert.Empty(admin.GetImportExportDataTypes(ImportExportType.Import).Where(t => t.Member == 4001));
        }
    }

    /// <summary>Stands where the main window listens for the product screens it opens.</summary>
    public class ProductMessageSink
    {
        /// <summary>
        /// Messages are appended in arrival order, which the test compares as a sequence.
        /// </summary>
        public readonly List<string> Received = new List<string>();

        public ProductMessageSink()
        {
            // Register connects the private methods marked MediatorMessageSink to the messages
            // they name.
            Mediator.Instance.Register(this);
        }

        [MediatorMessageSink("Products.ViewProductMessage")]
        private void View(string productCode)
        {
            // The message carries the product code, so ProductCode "TV" yields "View TV".
            Received.Add("View " + productCode);
        }

        [MediatorMessageSink("Products.EditProductMessage")]
        private void Edit(string productCode)
        {
            Received.Add("Edit " + productCode);
        }

        [MediatorMessageSink("Products.DuplicateProductMessage")]
        private void Duplicate(string productCode)
        {
            Received.Add("Duplicate " + productCode);
        }
    }
}
