/*
 * Exercises the backorder management screen, the pending backorder invoice dialog and the customer
 * screen's backorder and quote tabs against the session's in-memory store tables. ShowJuly sets
 * the transaction date range that the listing screens filter on. AddBackorder seeds each backorder
 * together with the sale transaction and line it points to, so every backorder is for product 100
 * from a chosen location. Dialog answers and window actions are queued on MessageBox and
 * Visualizer before a command runs, and they are used in the order the dialogs open. View models
 * whose loading or commands go through AwaitBackground are built or run inside it before anything
 * is asserted.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Cinch;
using Infusion.CommonUtilities;
using Infusion.DataObjects;
using Infusion.DataObjects.Customers;
using Infusion.DataObjects.Financials;
using Infusion.DataObjects.Products;
using Infusion.DataObjects.Reporting;
using Infusion.DataObjects.Transient;
using Infusion.ViewModels;
using Xunit;

namespace Infusion.Tests
{
    public class QuotesTests : TestSession
    {
        /// <summary>
        /// Start of the date range that ShowJuly sets. Test dates are offsets from it, so a
        /// negative offset falls outside the range and small positive ones fall inside.
        /// </summary>
        private static readonly DateTime July1 = new DateTime(2026, 7, 1);

        private List<DOCustomerBackorder> Backorders
        {
            // The store's own list, so reads after a command see the rows it deleted or added.
            get { return Server.Store.Table<DOCustomerBackorder>(); }
        }

        /// <summary>Screens that list transactions show those of July 2026.</summary>
        private void ShowJuly()
        {
            // Single throws unless the store holds exactly one settings row.
            var settings = Server.Store.Table<DOApplicationSettingContext>().Single();
            settings.System_TransDateFrom = July1;
            settings.System_TransDateTo = new DateTime(2026, 7, 31);
        }

        /// <summary>A backorder of the customer for the quantity of product 100 sold (line 10 + id) from the location.</summary>
        private void AddBackorder(int id, int customerID, DateTime date, decimal quantity, int locationID = 1, bool held = false)
        {
            // Fill looks for stock at the sale's location, so a backorder from location 2 is never
            // offered when only location 1 holds stock.
            Server.Store.Table<DOProductTransaction>().Add(new DOProductTransaction { ProductTransactionID = id, TransactionType = ProductTransactionType.SaleOrInvoice, LocationFromID = locationID });
            // BackOrderQuantity is the amount Fill must cover and the amount the edit screen
            // changes. Product 100 matches the stock balance rows that the Fill tests add.
            Server.Store.Table<DOProductTransactionLine>().Add(new DOProductTransactionLine { ProductTransactionLineID = 10 + id, ProductTransactionID = id, ProductIDReference = 100, BackOrderQuantity = quantity });
            Backorders.Add(new DOCustomerBackorder { BackorderID = id, CustomerID = customerID, ProductTransactionLineID = 10 + id, BackorderDate = date, IsHeld = held });
        }

        private ManageBackordersViewModel OpenManageBackorders()
        {
            ManageBackordersViewModel vm = null;
            // Built inside AwaitBackground so the screen's initial list has loaded before the test
            // reads PendingBackorders.
            AwaitBackground(() => vm = new ManageBackordersViewModel());
            return vm;
        }

        // Manage backorders

        [Fact]
        public void ManageBackorders_ListsTheBackordersOfTheDates_AndRefreshesWhenAnInvoiceIsPosted()
        {
            ShowJuly();
            // Four days after the start is inside the range. The day before it, used for backorder
            // 2, is not, so only backorder 1 is listed.
            AddBackorder(1, 7, July1.AddDays(4), 1);
            AddBackorder(2, 8, July1.AddDays(-1), 1);
            var vm = OpenManageBackorders();
            Assert.Equal(new[] { 1 }, vm.PendingBackorders.Select(b => b.BackorderID));

            AddBackorder(3, 8, July1.AddDays(9), 1);
            // Broadcasting the refresh message reloads the list from the store, which now also
            // holds backorder 3, listed after 1.
            AwaitBackground(() => Mediator.Instance.NotifyColleagues("Customers.RefreshManageBackordersMessage", true));
            Assert.Equal(new[] { 1, 3 }, vm.PendingBackorders.Select(b => b.BackorderID));
        }

        [Fact]
        public void ManageBackorders_Delete_DeletesTheSelectedBackorders_AfterAYes()
        {
            ShowJuly();
            AddBackorder(1, 7, July1, 1);
            AddBackorder(2, 7, July1, 1);
            var vm = OpenManageBackorders();
            // Nothing is selected yet, so Delete is disabled.
            Assert.False(vm.DeleteCommand.CanExecute(null));

            vm.SelectedBackorders.Add(vm.PendingBackorders[0]);
            // The first confirmation is answered No, and both rows stay in the store.
            MessageBox.Answers.Enqueue(CustomDialogResults.No);
            Run(vm, vm.DeleteCommand);
            Assert.Equal(2, Backorders.Count);

            // No answer is queued for the second confirmation. The assertions below show the
            // delete then goes ahead: backorder 1 leaves the store and the screen's list, and the
            // done message follows both confirmations.
            AwaitBackground(() => Run(vm, vm.DeleteCommand));
            Assert.Equal(new[] { 2 }, Backorders.Select(b => b.BackorderID));
            Assert.Equal(new[] { 2 }, vm.PendingBackorders.Select(b => b.BackorderID));
            Assert.Equal(new[] { "Are you sure you want to delete the selected invoice?", "Are you sure you want to delete the selected invoice?",
                "The selected backorders have been deleted." }, MessageBox.Shown);
        }

        [Fact]
        public void ManageBackorders_Edit_SavesThePriorityAndTheQuantityOfTheSelectedBackorder()
        {
            ShowJuly();
            var priorities = Server.Store.Table<DOLookupInternal>();
            // Member 0 is the "None" entry, which the edit screen leaves out of its list. So
            // Priorities[0] is "High" with Member 1, the value saved below.
            priorities.Add(new DOLookupInternal { Collection = LookupInternal.CustEditorPriority, Member = 0, Description = "None" });
            priorities.Add(new DOLookupInternal { Collection = LookupInternal.CustEditorPriority, Member = 1, Description = "High" });
            AddBackorder(1, 7, July1, 3);
            var vm = OpenManageBackorders();
            vm.SelectedBackorder = vm.PendingBackorders[0];
            // Runs when the edit window opens, with that window's view model as state. It must be
            // queued before EditCommand runs.
            Visualizer.Actions.Enqueue(state =>
            {
                var edit = (EditCustomerBackOrderViewModel)state;
                Assert.Equal(new[] { "High" }, edit.Priorities.Select(p => p.Description));
                edit.CurrentBackorder.Priority = edit.Priorities[0].Member;
                edit.SelectedTransactionLine.BackOrderQuantity = 2;
                // OK returns true and its changes reach the store: priority 1 on the backorder,
                // and the quantity lowered from 3 to 2 on the transaction line.
                Assert.Equal(true, Run(edit, edit.OKCommand));
            });

            AwaitBackground(() => Run(vm, vm.EditCommand));

            Assert.Equal(1, Backorders.Single().Priority);
            Assert.Equal(2, Server.Store.Table<DOProductTransactionLine>().Single().BackOrderQuantity);
        }

        [Fact]
        public void ManageBackorders_Fill_OffersWhatTheStockAtEachLinesLocationFills_OldestFirst_AndMakesPendingInvoicesOfTheSelectedAtTheirRates()
        {
            ShowJuly();
            // Five units of product 100 at location 1, the only stock. The reference is kept so
            // the test can check afterwards that a pending invoice takes none of it.
            var stock = new DOProductBalance { ProductID = 100, ProductLocationID = 1, InStockQuantity = 5 };
            Server.Store.Table<DOProductBalance>().Add(stock);
            // Fill works oldest first. Backorder 1 takes 3 of the 5 units, leaving 2. Backorder 2
            // needs 3 and does not fit. Backorder 3 is held. Backorder 4 is at location 2, which
            // has no stock. Backorder 5 needs 2 and fits. So the pending dialog offers 1 and 5.
            AddBackorder(1, 7, July1, 3);
            AddBackorder(2, 8, July1.AddDays(1), 3);
            AddBackorder(3, 8, July1.AddDays(2), 1, held: true);
            AddBackorder(4, 8, July1.AddDays(3), 1, locationID: 2);
            AddBackorder(5, 9, July1.AddDays(4), 2);
            var sold = Server.Store.Table<DOProductTransactionLine>().Single(l => l.ProductTransactionLineID == 11);
            // The invoice takes its rate and tax from the sold line: 3 × 4 = 12, and 15% tax on
            // that gives the 13.8 total asserted below.
            sold.Rate = 4;
            sold.TaxRateObject = new DOFinTaxRate { Rate = 15 };
            var invoiceDate = new DateTime(2026, 8, 3);
            var vm = OpenManageBackorders();
            // The first window Fill opens asks for the invoice date. The second lists what the
            // stock can fill and processes the selection.
            Visualizer.Actions.Enqueue(state => ((CustomerBackorderInvoiceViewModel)state).InvoiceDate = invoiceDate);
            Visualizer.Actions.Enqueue(state =>
            {
                var pending = (CustomerPendingBackorderInvoiceViewModel)state;
                Assert.Equal(new[] { 1, 5 }, pending.PendingBackorders.Select(b => b.BackorderID));
                pending.SelectedBackorders.Add(pending.PendingBackorders[0]);
                Assert.Equal(true, Run(pending, pending.ProcessSelectedCommand));
            });

            AwaitBackground(() => Run(vm, vm.FillCommand));

            var invoice = Server.Store.Table<DOCustomerInvoice>().Single();
            Assert.Equal(new object[] { 7, invoiceDate, true, 13.8m }, new object[] { invoice.CustomerID, invoice.InvoiceDate, invoice.IsPending, invoice.Total });
            var line = Server.Store.Table<DOProductTransactionLine>().Single(l => l.ProductTransactionID == invoice.ProductTransactionID);
            Assert.Equal(new[] { 3d, 4d, 12d }, new[] { line.Quantity, line.Rate, line.TransactionLineTotal });
            // The pending invoice leaves the stock balance at 5.
            Assert.Equal(5, stock.InStockQuantity);
            // Only backorder 1 was invoiced, so the rest stay pending, including those that were
            // never offered.
            Assert.Equal(new[] { 2, 3, 4, 5 }, vm.PendingBackorders.Select(b => b.BackorderID));
        }

        [Fact]
        public void ManageBackorders_Fill_WithNothingTheStockFills_SaysSo()
        {
            ShowJuly();
            AddBackorder(1, 7, July1, 3);
            var vm = OpenManageBackorders();

            // With no stock balance rows nothing can be filled. The date window still opens and
            // the message is shown, but the pending window never opens.
            Run(vm, vm.FillCommand);

            Assert.Equal("No backorders are able to be filled.", MessageBox.Shown.Single());
            Assert.IsType<CustomerBackorderInvoiceViewModel>(Visualizer.Opened.First().Value);
            Assert.DoesNotContain(Visualizer.Opened, o => o.Value is CustomerPendingBackorderInvoiceViewModel);
        }

        [Fact]
        public void PendingBackorderInvoice_NeedsASelectionAndAYes()
        {
            AddBackorder(1, 7, July1, 1);
            // Built directly from a list rather than through Fill, so only the dialog's own rules
            // are tested.
            var vm = new CustomerPendingBackorderInvoiceViewModel { PendingBackorders = new AddRangeObservableCollection<DOCustomerBackorder>(Backorders) };
            Assert.False(vm.ProcessSelectedCommand.CanExecute(null));

            vm.SelectedBackorders.Add(vm.PendingBackorders[0]);
            MessageBox.Answers.Enqueue(CustomDialogResults.No);
            // Answering No makes the command return null and leaves the backorder in place, with
            // no invoice made.
            Assert.Null(Run(vm, vm.ProcessSelectedCommand));
            Assert.Single(Backorders);
            Assert.Empty(Server.Store.Table<DOCustomerInvoice>());
        }

        // The customer screen's tabs

        [Fact]
        public void CustomerBackorders_ListsTheCustomersBackordersOfTheDates_OrOfAllDates()
        {
            ShowJuly();
            // Backorder 2 falls on the day before the range and backorder 3 belongs to customer 8,
            // so only backorder 1 is listed at first.
            AddBackorder(1, 7, July1, 1);
            AddBackorder(2, 7, July1.AddDays(-1), 1);
            AddBackorder(3, 8, July1, 1);
            var vm = new CustomerBackOrderViewModel(new DOCustomer { CustomerID = 7 });
            Assert.Equal(new[] { 1 }, vm.BackOrders.Select(b => b.BackorderID));

            // ShowAll drops the date range but keeps the customer filter, giving 2 then 1 with the
            // earlier date first.
            vm.ShowAll = true;
            Assert.Equal(new[] { 2, 1 }, vm.BackOrders.Select(b => b.BackorderID));
        }

        [Fact]
        public void CustomerQuotes_ListsTheCustomersQuotesOfTheDates_WithTheNumberOfTheInvoiceMadeOfThem()
        {
            ShowJuly();
            var quotes = Server.Store.Table<DOCustomerQuote>();
            // Quote 1 carries audit number 42, which links it to the invoice with the same audit
            // number. Quote 2 has no audit number, so its invoice number stays null.
            quotes.Add(new DOCustomerQuote { QuoteID = 1, CustomerID = 7, QuoteDate = July1, AuditNumber = 42 });
            quotes.Add(new DOCustomerQuote { QuoteID = 2, CustomerID = 7, QuoteDate = July1.AddDays(2), QuoteNumber = "Q2" });
            // Quote 3 is dated the day before the range, and quote 4 belongs to another customer.
            quotes.Add(new DOCustomerQuote { QuoteID = 3, CustomerID = 7, QuoteDate = July1.AddDays(-1) });
            quotes.Add(new DOCustomerQuote { QuoteID = 4, CustomerID = 8, QuoteDate = July1 });
            Server.Store.Table<DOCustomerInvoice>().Add(new DOCustomerInvoice { AuditNumber = 42, InvoiceNumber = "INV42" });
            var vm = new CustomerQuotesViewModel(new DOCustomer { CustomerID = 7 });

            Assert.Equal(new[] { 1, 2 }, vm.Quotes.Select(q => q.QuoteID));
            Assert.Equal(new[] { "INV42", null }, vm.Quotes.Select(q => q.InvoiceNumber));

            vm.ShowAll = true;
            // With all dates shown, the earlier quote 3 comes first. Customer 8's quote 4 is still
            // left out.
            Assert.Equal(new[] { 3, 1, 2 }, vm.Quotes.Select(q => q.QuoteID));

            // The filter text matches quote 2 by its quote number.
            vm.CurrentFilterText = "Q2";
            Assert.Equal(new[] { 2 }, vm.Quotes.Select(q => q.QuoteID));
        }

        [Fact]
        public void CustomerQuotes_History_PreviewsTheQuotesAuditNumber_WhenItHasOne()
        {
            // The quote history preview needs the transaction history report in the store, with
            // one parameter set.
            Server.Store.Table<DOReport>().Add(new DOReport { ReportID = 1, FileName = "Admin.TransactionHistory", DefaultTitle = "Transaction History",
                Parameters = new List<DOReportParameter>(), ParameterSets = new List<DOParameterSet> { new DOParameterSet { ParameterSetID = 1 } } });
            var vm = new CustomerQuotesViewModel(new DOCustomer { CustomerID = 7 });

            // A quote without an audit number cannot preview its history.
            vm.SelectedQuote = new DOCustomerQuote();
            Assert.False(vm.TransactionHistoryCommand.CanExecute(null));

            vm.SelectedQuote = new DOCustomerQuote { AuditNumber = 42 };
            Run(vm, vm.TransactionHistoryCommand);
            var viewer = (ReportViewerViewModel)Visualizer.Opened.Last(o => o.Key == "Common.ReportViewerView").Value;
            // The preview page carries the quote's audit number as its parameter line.
            Assert.Contains("AuditNum: 42", viewer.ReportDocument.Pages.Single());
        }
    }
}
