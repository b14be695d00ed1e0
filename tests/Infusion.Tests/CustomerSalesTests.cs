/*
 * Drives the customer, quote and invoice screens' view models against the session's server store,
 * seeding rows with small helpers and then checking both the view models' state and the rows the
 * screens leave behind. Each test fills tables through Server.Store.Table<T>(), builds a view
 * model, and runs its commands through Run. Where a screen loads or posts on a background worker,
 * the work is wrapped in AwaitBackground so the test waits for it. Results are read afterwards
 * from the store, from Visualizer.Opened for dialogs and from MessageBox.Shown for messages.
 * Confirmation prompts take their answers in order from MessageBox.Answers, so a test queues
 * answers before running the command that asks.
 */
using System.Linq;
using Cinch;
using Infusion.CommonUtilities;
using Infusion.DataObjects;
using Infusion.DataObjects.Customers;
using Infusion.DataObjects.Financials;
using Infusion.DataObjects.Products;
using Infusion.DataObjects.Transient;
using Infusion.ViewModels;
using Xunit;

namespace Infusion.Tests
{
    public class CustomerSalesTests : TestSession
    {
        /// <summary>
        /// Reads the single application settings row of the session's store. Single throws unless
        /// exactly one row exists, and the tests change a flag here before building the screen that
        /// reads it.
        /// </summary>
        private DOApplicationSettingContext Settings
        {
            get { return Server.Store.Table<DOApplicationSettingContext>().Single(); }
        }

        /// <summary>
        /// Seeds a customer with an empty contact detail and empty prompt notes. The country row is
        /// added only while the country table is empty, so calling the helper several times in one
        /// test still leaves a single country. It returns the very instance put in the store, so a
        /// screen working on it changes the stored row too.
        /// </summary>
        private DOCustomer AddCustomer(int id, string code, string number)
        {
            if (!Server.Store.Table<DOCountry>().Any())
                Server.Store.Table<DOCountry>().Add(new DOCountry { CountryID = 149, Name = "New Zealand" });
            var customer = new DOCustomer { CustomerID = id, CustomerCode = code, CustomerIDNatural = number, ContactDetail = new DOContactDetail(), PromptNotes = string.Empty };
            Server.Store.Table<DOCustomer>().Add(customer);
            return customer;
        }

        // The customer screen (AddEditCustomerViewModel): saving is followed through the code (WaitCursor, WPF).

        [Fact]
        public void AddCustomer_BuildsTheCodeFromTheTradingName_PastTheCodesTaken()
        {
            // With auto-built codes switched on and the bare code ACMETRA already taken by
            // customer 1, typing only the trading name must make the screen fill in the code with
            // the suffix 001. The screen's own customer has account number 2 and is not in the
            // store.
            Settings.Customers_AutoBuildCustomerCode = true;
            AddCustomer(1, "ACMETRA", "1");
            var vm = new AddEditCustomerViewModel { CurrentCustomer = new DOCustomer { CustomerIDNatural = "2", ContactDetail = new DOContactDetail() }, CurrentViewMode = ViewMode.AddNew };

            vm.TradingName.DataValue = "Acme Trading";

            Assert.Equal("ACMETRA001", vm.CustomerCode.DataValue);
        }

        /// <summary>
        /// Uniqueness is checked against other customers only: the screen's own stored customer
        /// (JONES, 200) starts valid on both fields. Typing SMITH's code in lower case still
        /// collides, so the code comparison ignores case; the account number 100 collides exactly.
        /// </summary>
        [Fact]
        public void NewCustomer_RefusesAnotherCustomersCodeAndNumber_ButNotItsOwn()
        {
            AddCustomer(1, "SMITH", "100");
            var vm = new AddEditCustomerViewModel { CurrentCustomer = AddCustomer(2, "JONES", "200"), CurrentViewMode = ViewMode.AddNew };
            Assert.True(vm.CustomerCode.IsValid);
            Assert.True(vm.CustomerIDNatural.IsValid);

            vm.CustomerCode.DataValue = "smith";
            vm.CustomerIDNatural.DataValue = "100";

            Assert.Equal("Customer Code must be unique.", vm.CustomerCode.Error);
            Assert.Equal("Account ID must be unique.", vm.CustomerIDNatural.Error);
        }

        [Fact]
        public void NewCustomer_OpensWithTheNextNumber_AndCancelRemovesIt_GivingTheNumberBackOnlyWhenItIsTheLastTaken()
        {
            // Each CreateCustomer(true) takes the next account number from the customer audit
            // counter, so the two screens open on 1 and 2. The country row is added directly
            // because the AddCustomer helper is not used in this test.
            Settings.Customers_AutoNumberCustomerAccountID = true;
            Server.Store.Table<DOCountry>().Add(new DOCountry { CountryID = 149, Name = "New Zealand" });
            // As the main window's add does: a new customer from the server, on the customer screen.
            var first = new AddEditCustomerViewModel { CurrentCustomer = Session.CurrentClientHelper.ClientCustomers.CreateCustomer(true), CurrentViewMode = ViewMode.AddNew };
            var second = new AddEditCustomerViewModel { CurrentCustomer = Session.CurrentClientHelper.ClientCustomers.CreateCustomer(true), CurrentViewMode = ViewMode.AddNew };
            Assert.Equal(new[] { "1", "2" }, new[] { first.CustomerIDNatural.DataValue, second.CustomerIDNatural.DataValue });
            // Only the first customer is stored, under CustomerID 5, so its cancel must remove
            // that row and leave the customer table empty.
            first.CurrentCustomer.CustomerID = 5;
            Server.Store.Table<DOCustomer>().Add(first.CurrentCustomer);

            // Cancelling the first does not give its number back, because 2 was taken after it and
            // the counter stays at 2; cancelling the second, the last taken, lowers the counter
            // from 2 to 1.
            Run(first, first.CancelCommand);
            Assert.Empty(Server.Store.Table<DOCustomer>());
            Assert.Equal(2, Session.CurrentClientHelper.ClientAdmin.GetCurrentAuditNum(AuditNumType.Customer));
            Run(second, second.CancelCommand);
            Assert.Equal(1, Session.CurrentClientHelper.ClientAdmin.GetCurrentAuditNum(AuditNumType.Customer));
        }

        [Fact]
        public void SetAsDefaultEnquiry_KeepsTheTabTheCustomersOpenOn()
        {
            var vm = new AddEditCustomerViewModel { CurrentCustomer = AddCustomer(1, "SMITH", "100"), CurrentViewMode = ViewMode.Edit };

            // The 2 passed with the command is the tab to remember; it must end up as the user
            // preference for the default enquiry tab, not on the customer.
            Run(vm, vm.SetAsDefaultEnquiryCommand, 2);

            Assert.Equal(2, Session.CurrentUserSession.UserPreferenceContext.Customer_DefaultSelectedTabEnquiry);
        }

        // Quotes and invoices: entering a quote or an invoice (CustomerInvBaseViewModel) and taking payments (PaymentBaseViewModel)
        // are followed through the code (their constructors make a CollectionViewSource, WPF).

        private void AddSale(int tranID, int productID, double cost)
        {
            // Seeds a sale header and one line sharing the same ID: two units of the given product
            // at the given cost. Quotes and invoices point at these sales through
            // ProductTransactionID, and the delete tests check that the line goes with its
            // document.
            Server.Store.Table<DOProductTransaction>().Add(new DOProductTransaction { ProductTransactionID = tranID });
            Server.Store.Table<DOProductTransactionLine>().Add(new DOProductTransactionLine { ProductTransactionLineID = tranID, ProductTransactionID = tranID, ProductIDReference = productID, Quantity = 2, Cost = cost });
        }

        // The start data's quote statuses.
        private const int Pending = 351, Invoiced = 352;

        [Fact]
        public void PendingQuotes_ListsTheCustomersPendingQuotes_AndDuplicateOpensOnTheChosenOne()
        {
            // Two quotes of one customer share sale 1; only the one with the Pending status is
            // listed, so the Invoiced Q8 is left out.
            var smith = AddCustomer(1, "SMITH", "1");
            AddSale(1, 5, 1);
            Server.Store.Table<DOCustomerQuote>().Add(new DOCustomerQuote { QuoteID = 1, QuoteNumber = "Q7", CustomerID = 1, ProductTransactionID = 1, QuoteStatusID = Pending });
            Server.Store.Table<DOCustomerQuote>().Add(new DOCustomerQuote { QuoteID = 2, QuoteNumber = "Q8", CustomerID = 1, ProductTransactionID = 1, QuoteStatusID = Invoiced });
            var vm = new CustomerPendingQuotesViewModel { SelectedCustomer = smith };
            Assert.Equal(new[] { "Q7" }, vm.PendingQuotes.Select(q => q.QuoteNumber));
            vm.SelectedQuote = vm.PendingQuotes.Single();

            // Duplicating runs on the selected quote and must open the duplicate dialog on that
            // same quote, QuoteID 1, read back from Visualizer.Opened.
            Run(vm, vm.DuplicateQuoteCommand);

            var dialog = (CustomerDuplicateQuoteViewModel)Visualizer.Opened.Single().Value;
            Assert.Equal(1, dialog.CurrentQuote.QuoteID);
        }

        /// <summary>
        /// Copies quote Q7 of one customer to another. Q7 has no status set, yet the copy must
        /// start Pending, belong to the chosen customer and carry its own new quote number, which
        /// the last message shown reports.
        /// </summary>
        [Fact]
        public void DuplicateQuote_GivesTheOtherCustomerANewPendingQuoteWithTheLines_AtTodaysCosts()
        {
            AddCustomer(1, "SMITH", "1");
            var jones = AddCustomer(2, "JONES", "2");
            Server.Store.Table<DOProduct>().Add(new DOProduct { ProductID = 5, LatestLandedCost = 3 });
            AddSale(1, 5, 1);
            Server.Store.Table<DOCustomerQuote>().Add(new DOCustomerQuote { QuoteID = 1, QuoteNumber = "Q7", CustomerID = 1, ProductTransactionID = 1, Total = 50 });
            var vm = new CustomerDuplicateQuoteViewModel { QuoteNumber = "Q8" };
            // Q8 names no stored quote, so OK stays disabled until the number matches the stored
            // Q7.
            Assert.False(vm.OKCommand.CanExecute(null));
            vm.QuoteNumber = "Q7";
            vm.CurrentCustomer = jones;
            vm.UpdateCosts = true;
            // The OK path asks two questions; their answers are taken from the queue in order, Yes
            // first and then No.
            MessageBox.Answers.Enqueue(CustomDialogResults.Yes);
            MessageBox.Answers.Enqueue(CustomDialogResults.No);

            Assert.Equal(true, Run(vm, vm.OKCommand));

            // The copy is found as the only quote whose ID is not 1, so the command must add
            // exactly one quote.
            var copy = Server.Store.Table<DOCustomerQuote>().Single(q => q.QuoteID != 1);
            Assert.Equal(2, copy.CustomerID);
            Assert.Equal(Pending, copy.QuoteStatusID);
            // With UpdateCosts on, the copied line takes the product's latest landed cost instead
            // of the source line's cost: 1 becomes 3.
            Assert.Equal(3, Server.Store.Table<DOProductTransactionLine>().Single(l => l.ProductTransactionID == copy.ProductTransactionID).Cost);
            Assert.Contains("New Quote # " + copy.QuoteNumber, MessageBox.Shown.Last());
        }

        [Fact]
        public void ManagePendingQuotes_OfMoreThanAPage_CountsThemAll()
        {
            // Seeds 101 pending quotes, dated today and expiring in 30 days, one more than the
            // screen's page of 100.
            for (int i = 1; i <= 101; i++)
                Server.Store.Table<DOCustomerQuote>().Add(new DOCustomerQuote { QuoteID = i, QuoteNumber = "Q" + i, QuoteStatusID = Pending, QuoteDate = System.DateTime.Today, ExpiryDate = System.DateTime.Today.AddDays(30) });
            ManagePendingQuotesViewModel vm = null;
            AwaitBackground(() => vm = new ManagePendingQuotesViewModel());

            // The loaded list holds one page, 100 rows, while QuotesPagedCount counts all 101
            // pending quotes.
            Assert.Equal(100, vm.PendingQuotes.Count);
            Assert.Equal(101, vm.QuotesPagedCount);
        }

        [Fact]
        public void ManagePendingQuotes_GenerateInvoice_InvoicesTheQuoteAndListsItNoLonger()
        {
            AddCustomer(1, "SMITH", "1");
            AddSale(1, 5, 1);
            Server.Store.Table<DOCustomerQuote>().Add(new DOCustomerQuote { QuoteID = 1, QuoteNumber = "Q7", CustomerID = 1, ProductTransactionID = 1, QuoteStatusID = Pending, QuoteDate = System.DateTime.Today, ExpiryDate = System.DateTime.Today.AddDays(30), Total = 50 });
            ManagePendingQuotesViewModel vm = null;
            AwaitBackground(() => vm = new ManagePendingQuotesViewModel());
            // Loading selects the first pending quote, so the generate command below needs no
            // selection made by the test.
            Assert.Equal("Q7", vm.SelectedQuote.QuoteNumber);

            // Generating must create one pending invoice carrying the quote's total of 50, write
            // that invoice's number onto the quote, and drop the quote from the pending list.
            AwaitBackground(() => Run(vm, vm.GenerateInvoiceCommand));

            var invoice = Server.Store.Table<DOCustomerInvoice>().Single();
            Assert.True(invoice.IsPending);
            Assert.Equal(50, invoice.Total);
            Assert.Equal(invoice.InvoiceNumber, Server.Store.Table<DOCustomerQuote>().Single().InvoiceNumber);
            Assert.Empty(vm.PendingQuotes);
        }

        [Fact]
        public void PendingInvoices_ListsTheCustomersPendingInvoices_AndDeletesOne()
        {
            var smith = AddCustomer(1, "SMITH", "1");
            AddSale(1, 5, 1);
            AddSale(2, 5, 1);
            // Invoice 1 is pending and invoice 2 is not; each has its own sale, so the delete can
            // be checked to remove only sale 1's lines.
            Server.Store.Table<DOCustomerInvoice>().Add(new DOCustomerInvoice { InvoiceID = 1, InvoiceNumber = "10", CustomerID = 1, ProductTransactionID = 1, IsPending = true });
            Server.Store.Table<DOCustomerInvoice>().Add(new DOCustomerInvoice { InvoiceID = 2, InvoiceNumber = "11", CustomerID = 1, ProductTransactionID = 2, IsPending = false });
            var vm = new CustomerPendingInvoicesViewModel { SelectedCustomer = smith };
            Assert.Equal(new[] { "1" }, vm.Transactions.Select(t => t.InvoiceNumber));

            // No answer is queued and no row is chosen by the test; the command acts on the
            // pending invoice the screen selected on loading.
            Run(vm, vm.DeleteCommand);

            Assert.Equal(2, Server.Store.Table<DOCustomerInvoice>().Single().InvoiceID);
            Assert.Empty(Server.Store.Table<DOProductTransactionLine>().Where(l => l.ProductTransactionID == 1));
            // After the delete the list is empty, the selection is cleared, and with nothing
            // selected the delete command is disabled.
            Assert.Empty(vm.Transactions);
            Assert.Null(vm.SelectedTransaction);
            Assert.False(vm.DeleteCommand.CanExecute(null));
        }

        /// <summary>A line of sale 1: the product at the rate, with 15% GST.</summary>
        private void AddLine(int id, int productID, double quantity, double rate, decimal backorder = 0)
        {
            // Recalculate works out the line's amounts from quantity, rate and the 15% tax rate
            // object before the line is stored, so posting reads amounts already set. Every line
            // made here belongs to sale 1.
            var line = new DOProductTransactionLine { ProductTransactionLineID = id, ProductTransactionID = 1, ProductIDReference = productID, Quantity = quantity, Rate = rate, BackOrderQuantity = backorder, TaxRateObject = new DOFinTaxRate { Rate = 15 } };
            line.Recalculate();
            Server.Store.Table<DOProductTransactionLine>().Add(line);
        }

        [Fact]
        public void ManageInvoices_PostSelected_PutsThePendingInvoicesOnTheCustomersAccount_ButNotTheHeldOnes_AndPostsTheirSales()
        {
            var today = System.DateTime.Today;
            // AddDays(1 - Day) gives the first of the current month, e.g. on the 17th it adds -16.
            // The financial year then starts this month, so today's posting lands in period 1,
            // which the history check reads.
            Settings.System_FinancialYear = today.AddDays(1 - today.Day);
            // The control accounts the posting writes to: 610 for the customer control, 410 for
            // default sales and 820 for tax income.
            Settings.Financials_CtlLnkCustomerControl = 610;
            Settings.Financials_CtlLnkDefaultSales = 410;
            Settings.Financials_CtlLnkTaxIncome = 820;
            var smith = AddCustomer(1, "SMITH", "1");
            Server.Store.Table<DOProduct>().AddRange(new[] { new DOProduct { ProductID = 5, ProductCode = "NAILS" }, new DOProduct { ProductID = 6, ProductCode = "GLUE" } });
            // Both products are held at location 2, the sale's LocationFromID, so posting takes 4
            // nails and 2 glue from 100 and 50, leaving 96 and 48.
            var nails = new DOProductBalance { ProductID = 5, ProductLocationID = 2, InStockQuantity = 100 };
            var glue = new DOProductBalance { ProductID = 6, ProductLocationID = 2, InStockQuantity = 50 };
            Server.Store.Table<DOProductBalance>().AddRange(new[] { nails, glue });
            Server.Store.Table<DOProductTransaction>().Add(new DOProductTransaction { ProductTransactionID = 1, LocationFromID = 2 });
            // Nails: 4 at 5.00 is 20.00; glue: 2 at 12.50 is 25.00, with 3 on backorder. Net 45.00
            // plus 15% tax of 6.75 gives the 51.75 total set on invoice 10.
            AddLine(1, 5, 4, 5.00);
            AddLine(2, 6, 2, 12.50, backorder: 3);
            Server.Store.Table<DOCustomerInvoice>().Add(new DOCustomerInvoice { InvoiceID = 1, InvoiceNumber = "10", CustomerID = 1, ProductTransactionID = 1, IsPending = true, Total = 51.75m, TransactionDate = today });
            // Invoice 11 is held: though it is selected, posting must leave it pending and add
            // nothing to the balance or the ledger.
            Server.Store.Table<DOCustomerInvoice>().Add(new DOCustomerInvoice { InvoiceID = 2, InvoiceNumber = "11", CustomerID = 1, ProductTransactionID = 1, IsPending = true, IsHeld = true, Total = 20, TransactionDate = today });
            ManageInvoicesViewModel vm = null;
            AwaitBackground(() => vm = new ManageInvoicesViewModel());
            // Every loaded invoice is selected, the held one included, so the command itself must
            // skip the held invoice.
            foreach (var invoice in vm.Invoices)
                vm.SelectedInvoices.Add(invoice);

            AwaitBackground(() => Run(vm, vm.PostSelectedCommand));

            Assert.Equal(new[] { 2 }, Server.Store.Table<DOCustomerInvoice>().Where(i => i.IsPending).Select(i => i.InvoiceID));
            // Only invoice 10's 51.75 reaches the customer's balance and the single open item,
            // whose credit equals that total.
            Assert.Equal(51.75m, Server.Store.Table<DOCustomer>().Single().CurrentBalance);
            Assert.Equal(51.75m, Server.Store.Table<DOCustomerOpen>().Single().Credit);
            Assert.Equal("The selected invoices were posted successfully.", MessageBox.Shown.Last());
            // Its sale: stock out of the sale's location, the ledger by the lines' amounts, the backorder and what was bought.
            Assert.Equal(new[] { 96m, 48m }, new[] { nails.InStockQuantity, glue.InStockQuantity });
            // The customer control is charged the gross 51.75 while sales takes -45 and tax -6.75,
            // so the three journal amounts sum to zero.
            Assert.Equal(new[] { "610 51.75", "410 -45", "820 -6.75" }, Server.Store.Table<DOFinJournal>().Select(j => j.AccountID + " " + j.Amount));
            // Only the glue line, ID 2, carries a backorder quantity, so it is the single
            // backorder row for customer 1.
            Assert.Equal(2, Server.Store.Table<DOCustomerBackorder>().Single(b => b.CustomerID == 1).ProductTransactionLineID);
            Assert.Equal(new[] { "NAILS", "GLUE" }, Server.Store.Table<DOCustomerProduct>().Select(p => p.ProductObject.ProductCode));
            // The customer screen's monthly balances and history show it.
            var balances = new CustomerBalancesViewModel { CurrentDate = today, CurrentCustomer = smith };
            Assert.Equal(51.75m, balances.BalanceCurrent);
            var history = new CustomerHistoryViewModel { Customer = smith };
            // The history screen offers one branch entry, the all-branches one, and its first
            // period shows the posted 51.75.
            Assert.Equal("** All **", history.Branches.Single().Description);
            Assert.Equal(51.75m, history.AccountBalanceCurrentYear.Period1);
        }

        [Fact]
        public void PendingQuotes_Delete_DeletesTheSelectedQuoteAndItsLines_AfterAYes()
        {
            var smith = AddCustomer(1, "SMITH", "1");
            AddSale(1, 5, 1);
            AddSale(2, 5, 1);
            Server.Store.Table<DOCustomerQuote>().Add(new DOCustomerQuote { QuoteID = 1, QuoteNumber = "Q7", CustomerID = 1, ProductTransactionID = 1, QuoteStatusID = Pending });
            Server.Store.Table<DOCustomerQuote>().Add(new DOCustomerQuote { QuoteID = 2, QuoteNumber = "Q8", CustomerID = 1, ProductTransactionID = 2, QuoteStatusID = Pending });
            var vm = new CustomerPendingQuotesViewModel { SelectedCustomer = smith };
            // The first delete is answered No and must keep both quotes. The second runs with the
            // queue empty and goes ahead, removing the selected Q7 with sale 1's lines, after
            // which the list reselects the remaining Q8.
            MessageBox.Answers.Enqueue(CustomDialogResults.No);
            Run(vm, vm.DeleteQuoteCommand);
            Assert.Equal(2, Server.Store.Table<DOCustomerQuote>().Count);

            Run(vm, vm.DeleteQuoteCommand);

            Assert.Equal(new[] { "Q8" }, Server.Store.Table<DOCustomerQuote>().Select(q => q.QuoteNumber));
            Assert.Empty(Server.Store.Table<DOProductTransactionLine>().Where(l => l.ProductTransactionID == 1));
            Assert.Equal("Q8", vm.PendingQuotes.Single().QuoteNumber);
            Assert.Equal("Q8", vm.SelectedQuote.QuoteNumber);
        }

        [Fact]
        public void DeleteExpiredQuotes_KeepsAnInvoicedQuote_AndRemovesAPendingOneOfTheSameExpiryWithItsSale()
        {
            // Both quotes expire on the same date; only the pending one may go, with its sale
            // header and its lines, while the invoiced Q8 and sale 2 stay.
            var expiry = System.DateTime.Today.AddDays(30);
            AddSale(1, 5, 1);
            AddSale(2, 5, 1);
            Server.Store.Table<DOCustomerQuote>().Add(new DOCustomerQuote { QuoteID = 1, QuoteNumber = "Q7", CustomerID = 1, ProductTransactionID = 1, QuoteStatusID = Pending, ExpiryDate = expiry });
            Server.Store.Table<DOCustomerQuote>().Add(new DOCustomerQuote { QuoteID = 2, QuoteNumber = "Q8", CustomerID = 1, ProductTransactionID = 2, QuoteStatusID = Invoiced, ExpiryDate = expiry });
            var vm = new DeleteExpiredQuotesViewModel { ExpiryDate = expiry };

            Assert.Equal(true, Run(vm, vm.OKCommand));

            // The message reports how many quotes were deleted, here 1.
            Assert.Equal("There was 1 expired quote deleted.", MessageBox.Shown.Last());
            Assert.Equal(new[] { "Q8" }, Server.Store.Table<DOCustomerQuote>().Select(q => q.QuoteNumber));
            Assert.Equal(new[] { 2 }, Server.Store.Table<DOProductTransaction>().Select(t => t.ProductTransactionID));
            Assert.Equal(new[] { 2 }, Server.Store.Table<DOProductTransactionLine>().Select(l => l.ProductTransactionID));
        }
    }
}
