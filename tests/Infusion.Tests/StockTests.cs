/*
 * Tests the stock screens' saved-transaction lists and the product screen's transactions tab
 * against the session's in-memory tables. Helpers seed locations, product transactions and product
 * audits directly into Server.Store. Each test then builds a view model and reads its lists
 * straight after construction, so seeding has to come first, and a test that adds a row builds a
 * new view model to see it. The list tests check which transactions each screen shows by type,
 * location, deletion and posting, and how Add, Edit, Cancel and Delete behave. The transactions
 * tab tests check location filtering, the date window from settings and the history report
 * preview.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Cinch;
using Infusion.BFProxy;
using Infusion.CommonUtilities;
using Infusion.DataObjects;
using Infusion.DataObjects.Customers;
using Infusion.DataObjects.Products;
using Infusion.DataObjects.Reporting;
using Infusion.DataObjects.Transient;
using Infusion.ViewModels;
using Xunit;

namespace Infusion.Tests
{
    public class StockTests : TestSession
    {
        private List<DOProductTransaction> Transactions
        {
            // Returns the live stored list, so later IsDeleted checks see what the view models
            // changed.
            get { return Server.Store.Table<DOProductTransaction>(); }
        }

        private DOProductLocation AddLocation(int id, string description)
        {
            // City is set to the description so the tests can identify a location through its
            // address object.
            var location = new DOProductLocation { ProductLocationID = id, Description = description, AddressDetail = new DOContactDetail { City = description } };
            Server.Store.Table<DOProductLocation>().Add(location);
            return location;
        }

        private void AddTransaction(int id, ProductTransactionType type, int from, int to, bool deleted = false, DateTime? posted = null)
        {
            // Without a posted date, PostedDate falls back to GlobalConstants.MinimumDate.
            // Transactions 2 and 9, which get a real posted date, never appear in the lists below.
            Transactions.Add(new DOProductTransaction
            {
                ProductTransactionID = id, TransactionType = type, LocationFromID = from, LocationToID = to,
                IsDeleted = deleted, PostedDate = posted ?? GlobalConstants.MinimumDate
            });
        }

        // The saved-transaction lists that each stock screen opens for a location

        [Fact]
        public void SavedTransactionLists_ShowTheActiveTransactionsOfTheirOwnScreen_AtTheLocation()
        {
            var store = AddLocation(1, "Store");
            AddLocation(2, "Depot");
            AddTransaction(1, ProductTransactionType.ReceiveInventory, 2, 1);
            AddTransaction(2, ProductTransactionType.ReceiveInventory, 2, 1, posted: new DateTime(2026, 3, 1));
            // Transaction 3 goes from Store to Depot and is the only one the transfer list shows.
            AddTransaction(3, ProductTransactionType.SaleOrInvoice, 1, 2);
            AddTransaction(4, ProductTransactionType.ManualSale, 1, 0);
            AddTransaction(5, ProductTransactionType.WriteOff, 1, 0);
            // Transaction 6 is a deleted write-off. The location-based write-off list leaves it
            // out, but the two-flag list below includes it.
            AddTransaction(6, ProductTransactionType.WriteOff, 1, 0, deleted: true);
            AddTransaction(7, ProductTransactionType.Order, 0, 1);
            AddTransaction(8, ProductTransactionType.Order, 0, 2);
            AddTransaction(9, ProductTransactionType.WriteOff, 1, 0, posted: new DateTime(2026, 3, 1));
            // Transactions 10 and 11 are sales from Store to location 0, tied to a pending invoice
            // and to a quote below. Neither appears in the transfer list.
            AddTransaction(10, ProductTransactionType.SaleOrInvoice, 1, 0);
            AddTransaction(11, ProductTransactionType.SaleOrInvoice, 1, 0);
            Server.Store.Table<DOCustomerInvoice>().Add(new DOCustomerInvoice { InvoiceID = 1, ProductTransactionID = 10, IsPending = true });
            Server.Store.Table<DOCustomerQuote>().Add(new DOCustomerQuote { QuoteID = 1, ProductTransactionID = 11 });

            var receive = new ManageReceiveProductsTransactionsViewModel(store);
            Assert.Equal(new[] { 1 }, receive.Transactions.Select(t => t.ProductTransactionID));
            // The receive list fills LocationToAddressObject from location 1's address.
            Assert.Equal("Store", receive.Transactions[0].LocationToAddressObject.City);
            var transfer = new ManageTransferProductsTransactionsViewModel(store);
            Assert.Equal(new[] { 3 }, transfer.Transactions.Select(t => t.ProductTransactionID));
            Assert.Equal("Store", transfer.Transactions[0].LocationFromObject.Description);
            Assert.Equal(new[] { 4 }, new ManageManualSaleTransactionsViewModel(store).Transactions.Select(t => t.ProductTransactionID));
            Assert.Equal(new[] { 5 }, new ManageWriteOffProductsTransactionsViewModel(store).Transactions.Select(t => t.ProductTransactionID));
            var orders = new ManageOrderProductsTransactionsViewModel(store);
            Assert.Equal(new[] { 7 }, orders.Transactions.Select(t => t.ProductTransactionID));
            // Order 7 comes from location 0, so it has no from-address.
            Assert.Null(orders.Transactions[0].LocationFromAddressObject);
            Assert.Equal("Store", orders.Transactions[0].LocationToObject.Description);

            // The two-flag constructors list across locations. The write-off list with (true,
            // true) includes deleted 6 but not posted 9. The order list with (true, false) gives 7
            // and 8.
            Assert.Equal(new[] { 5, 6 }, new ManageWriteOffProductsTransactionsViewModel(true, true).Transactions.Select(t => t.ProductTransactionID));
            Assert.Equal(new[] { 7, 8 }, new ManageOrderProductsTransactionsViewModel(true, false).Transactions.Select(t => t.ProductTransactionID));
        }

        [Fact]
        public void SavedTransactionList_AddAndEditCloseWithTheChoice_EditNeedsASelection_CancelClosesWithNone()
        {
            var store = AddLocation(1, "Store");
            AddTransaction(4, ProductTransactionType.ManualSale, 1, 0);
            var vm = new ManageManualSaleTransactionsViewModel(store);

            // Edit stays disabled until a transaction is selected.
            Assert.False(vm.EditCommand.CanExecute(null));
            // Add closes with true and records Add as the choice.
            Assert.Equal(true, Run(vm, vm.AddCommand));
            Assert.Equal(ManageManualSaleTransactionsViewModel.TransactionOption.Add, vm.ButtonSelection);

            vm.SelectedTransaction = vm.Transactions.Single();
            Assert.Equal(true, Run(vm, vm.EditCommand));
            Assert.Equal(ManageManualSaleTransactionsViewModel.TransactionOption.Edit, vm.ButtonSelection);

            // Cancel closes with false and resets the choice to None.
            Assert.Equal(false, Run(vm, vm.CancelCommand));
            Assert.Equal(ManageManualSaleTransactionsViewModel.TransactionOption.None, vm.ButtonSelection);
        }

        [Fact]
        public void SavedTransactionList_DeleteAsks_ThenMarksTheTransactionDeleted_UnlessAnotherUserHoldsIt()
        {
            var store = AddLocation(1, "Store");
            AddTransaction(7, ProductTransactionType.Order, 2, 1);
            AddLocation(2, "Depot");
            var vm = new ManageOrderProductsTransactionsViewModel(store);
            // Delete stays disabled until a transaction is selected.
            Assert.False(vm.DeleteCommand.CanExecute(null));

            vm.SelectedTransaction = vm.Transactions.Single();
            // Answering Cancel to the prompt leaves transaction 7 undeleted.
            MessageBox.Answers.Enqueue(CustomDialogResults.Cancel);
            Run(vm, vm.DeleteCommand);
            Assert.Equal("Really delete transaction 7?", MessageBox.Shown.Single());
            Assert.False(Transactions.Single().IsDeleted);

            // The lock is keyed by the transaction type's name and id 7. With it held, Delete
            // reports the lock and the row stays undeleted.
            HoldLockAsAnotherUser(typeof(DOProductTransaction).ToString(), 7);
            Run(vm, vm.DeleteCommand);
            Assert.Equal("The record 7 is locked by another user.", MessageBox.Shown.Last());
            Assert.False(Transactions.Single().IsDeleted);

            var receive = new ManageReceiveProductsTransactionsViewModel(true, false);
            // No receive transactions exist yet; 7 is an order.
            Assert.Empty(receive.Transactions);
            AddTransaction(9, ProductTransactionType.ReceiveInventory, 2, 1);
            receive = new ManageReceiveProductsTransactionsViewModel(store);
            receive.SelectedTransaction = receive.Transactions.Single();
            // With nothing queued, the prompt leads to the delete. Transaction 9 is marked
            // deleted, removed from the list, and the selection is cleared.
            Run(receive, receive.DeleteCommand);
            Assert.Equal("Really delete transaction 9?", MessageBox.Shown.Last());
            Assert.True(Transactions.Single(t => t.ProductTransactionID == 9).IsDeleted);
            Assert.Empty(receive.Transactions);
            Assert.Null(receive.SelectedTransaction);
        }

        // The product screen's transactions tab

        private void AddAudit(long auditNumber, int productID, int locationID, DateTime date)
        {
            // Audits are identified by AuditNumber, which the tab's list is compared on.
            Server.Store.Table<DOProductAudit>().Add(new DOProductAudit { AuditNumber = auditNumber, ProductID = productID, ProductLocationID = locationID, TransactionDate = date });
        }

        [Fact]
        public void ProductTransactions_ListTheProductsMovements_ByLocation_BetweenTheSettingsDates_OrAll()
        {
            var settings = Server.Store.Table<DOApplicationSettingContext>().Single();
            settings.System_TransDateFrom = new DateTime(2026, 3, 1);
            // These settings set the window the tab shows by default.
            settings.System_TransDateTo = new DateTime(2026, 3, 31);
            AddLocation(1, "Store");
            AddLocation(2, "Depot");
            // 101 is at Store inside the window, 102 at Depot inside it, 103 at Store after it,
            // and 104 belongs to product 6.
            AddAudit(101, 5, 1, new DateTime(2026, 3, 10));
            AddAudit(102, 5, 2, new DateTime(2026, 3, 15));
            AddAudit(103, 5, 1, new DateTime(2026, 4, 2));
            AddAudit(104, 6, 1, new DateTime(2026, 3, 10));
            var vm = new ProductTransactionViewModel(new DOProduct { ProductID = 5 });

            // The list starts with an all-locations entry, followed by the stored locations in
            // table order.
            Assert.Equal(new[] { "** All Locations **", "Store", "Depot" }, vm.Locations.Select(l => l.Description));
            // By default all locations are shown, within the window and for product 5 only.
            Assert.Equal(new long[] { 101, 102 }, vm.Transactions.Select(t => t.AuditNumber));

            // Locations[1] is Store, which leaves 101.
            vm.SelectedLocation = vm.Locations[1];
            Assert.Equal(new long[] { 101 }, vm.Transactions.Select(t => t.AuditNumber));

            // ShowAll drops the date window but keeps the location filter, adding 103.
            vm.ShowAll = true;
            Assert.Equal(new long[] { 101, 103 }, vm.Transactions.Select(t => t.AuditNumber));
        }

        [Fact]
        public void ProductTransactions_WithoutDatesInTheSettings_RunFromTheFinancialYearOrTheMonth_ToTheEndOfTheMonth()
        {
            var settings = Server.Store.Table<DOApplicationSettingContext>().Single();
            // MinimumDate and MaximumDate stand for no dates set in the settings.
            settings.System_TransDateFrom = GlobalConstants.MinimumDate;
            settings.System_TransDateTo = GlobalConstants.MaximumDate;
            var vm = new ProductTransactionViewModel(new DOProduct { ProductID = 5 });

            // The expected start is the first day of the current month while now is before the
            // financial year start, and the financial year start otherwise.
            DateTime expectedStart = DateTime.Now < settings.System_FinancialYear ? new DateTime(DateTime.Now.Year, DateTime.Now.Month, 1) : settings.System_FinancialYear;
            Assert.Equal(expectedStart, vm.StartDate);
            // The expected end is the last day of the current month. For example, the first of
            // March plus one month minus one day is the thirty-first of March.
            Assert.Equal(new DateTime(DateTime.Now.Year, DateTime.Now.Month, 1).AddMonths(1).AddDays(-1), vm.EndDate);
        }

        [Fact]
        public void ProductTransactions_HistoryPreviewsTheSelectedMovementsAuditNumber()
        {
            // The history report is found by its file name. It carries one parameter set and no
            // parameters.
            Server.Store.Table<DOReport>().Add(new DOReport
            {
                ReportID = 7, FileName = "Admin.TransactionHistory", DefaultTitle = "Transaction History",
                Parameters = new List<DOReportParameter>(), ParameterSets = new List<DOParameterSet> { new DOParameterSet { ParameterSetID = 1 } }
            });
            var vm = new ProductTransactionViewModel(new DOProduct { ProductID = 5 });
            Assert.False(vm.TransactionHistoryCommand.CanExecute(null));
            vm.SelectedTransaction = new DOProductAudit { AuditNumber = 0 };
            // The command needs a selected movement with a non-zero audit number.
            Assert.False(vm.TransactionHistoryCommand.CanExecute(null));

            vm.SelectedTransaction = new DOProductAudit { AuditNumber = 9001 };
            Run(vm, vm.TransactionHistoryCommand);

            // The preview opens in the report viewer registered under "Common.ReportViewerView".
            // Its single page carries the selected audit number, and no message box is shown.
            var viewer = (ReportViewerViewModel)Visualizer.Opened.Single(o => o.Key == "Common.ReportViewerView").Value;
            Assert.Contains("AuditNum: 9001", viewer.ReportDocument.Pages.Single());
            Assert.Empty(MessageBox.Shown);
        }
    }
}
