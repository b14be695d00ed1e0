/*
 * Checks the customer invoices tab and the invoice screen's dialogs against TestSession's server
 * store, message box and visualizer. AddCustomer and AddInvoice seed the store; InvoicesTab sets
 * the single settings row's transaction dates to July 2026 and only then builds the tab, so the
 * range is in place when the view model is created. Previews are read back from the last report
 * viewer the visualizer opened, through LastPreview.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Cinch;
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
    public class InvoicesTests : TestSession
    {
        private DOCustomer AddCustomer(int id, string name, string email)
        {
            var customer = new DOCustomer { CustomerID = id, CustomerDisplayName = name, ContactDetail = new DOContactDetail { EmailBusiness = email } };
            Server.Store.Table<DOCustomer>().Add(customer);
            return customer;
        }

        private void AddInvoice(int customerID, int auditNumber, DateTime date, bool isActive = true, bool email = false)
        {
            // The invoice number is the audit number as text, which is what the filter text later
            // matches.
            Server.Store.Table<DOCustomerInvoice>().Add(new DOCustomerInvoice
            {
                CustomerID = customerID, AuditNumber = auditNumber, InvoiceNumber = auditNumber.ToString(), TransactionDate = date, IsActive = isActive, EmailInvoice = email
            });
        }

        /// <summary>The customer screen's tab lists the invoices of July 2026 unless it shows all.</summary>
        private CustomerInvoicesViewModel InvoicesTab(DOCustomer customer, InvoiceStatusType status)
        {
            // Single throws unless the store holds exactly one settings row.
            var settings = Server.Store.Table<DOApplicationSettingContext>().Single();
            settings.System_TransDateFrom = new DateTime(2026, 7, 1);
            settings.System_TransDateTo = new DateTime(2026, 7, 31);
            return new CustomerInvoicesViewModel(customer, status);
        }

        // The customer's invoices (a tab of the customer screen)

        [Fact]
        public void Invoices_ListTheCustomersActiveInvoicesOfTheDates_OrAll_AndEmailTheSelectedOne()
        {
            var customer = AddCustomer(5, "Acme", "accounts@acme.example");
            // Invoice 1 is dated before the range, 2 is in it and email-enabled, 3 is in it but
            // inactive, and 4 belongs to another customer.
            AddInvoice(5, 1, new DateTime(2026, 6, 30));
            AddInvoice(5, 2, new DateTime(2026, 7, 2), email: true);
            AddInvoice(5, 3, new DateTime(2026, 7, 3), isActive: false);
            AddInvoice(6, 4, new DateTime(2026, 7, 3));

            var vm = InvoicesTab(customer, InvoiceStatusType.Active);
            // Active status within the range leaves only invoice 2.
            Assert.Equal(new[] { 2 }, vm.Invoices.Select(i => i.AuditNumber));
            vm.ShowAll = true;
            // Showing all lifts the date range but still drops the inactive invoice.
            Assert.Equal(new[] { 1, 2 }, vm.Invoices.Select(i => i.AuditNumber));
            // The All status keeps the range but takes in the inactive invoice.
            Assert.Equal(new[] { 2, 3 }, InvoicesTab(customer, InvoiceStatusType.All).Invoices.Select(i => i.AuditNumber));

            Assert.False(vm.EmailCommand.CanExecute(null));
            // The first listed invoice is 1, which is not enabled for emailing, so it only shows a
            // message; the second, 2, sends.
            vm.SelectedInvoice = vm.Invoices[0];
            Run(vm, vm.EmailCommand);
            vm.SelectedInvoice = vm.Invoices[1];
            Run(vm, vm.EmailCommand);

            // One email row, addressed to the customer's business email.
            Assert.Equal("accounts@acme.example", Server.Store.Table<DOEmail>().Single().RecipientEmail);
            Assert.Equal(new[] { "This Invoice has not been enabled for Emailing.", "Email sent sucessfully." }, MessageBox.Shown);

            // Of the numbers 1 and 2, only 1 matches this text.
            vm.CurrentFilterText = "1";
            Assert.Equal(new[] { 1 }, vm.Invoices.Select(i => i.AuditNumber));
        }

        [Fact]
        public void Invoices_Email_WithoutABusinessAddress_SaysSo()
        {
            // An empty business address stops the email with a message naming the customer.
            var customer = AddCustomer(5, "Acme", string.Empty);
            AddInvoice(5, 2, new DateTime(2026, 7, 2), email: true);
            var vm = InvoicesTab(customer, InvoiceStatusType.Active);
            vm.SelectedInvoice = vm.Invoices.Single();

            Run(vm, vm.EmailCommand);

            Assert.Equal("Email cannot be sent. Customer: Acme does not have a business email address set up in the system", MessageBox.Shown.Single());
            Assert.Empty(Server.Store.Table<DOEmail>());
        }

        [Fact]
        public void Invoices_PreviewAndPrintTheTaxInvoiceOfTheSelectedOne_AndShowItsHistory()
        {
            AddInvoice(5, 12, new DateTime(2026, 7, 2));
            var vm = InvoicesTab(new DOCustomer { CustomerID = 5 }, InvoiceStatusType.Active);
            // Preview is disabled until an invoice is selected.
            Assert.False(vm.PreviewCommand.CanExecute(null));
            vm.SelectedInvoice = vm.Invoices.Single();

            Run(vm, vm.PreviewCommand);
            // The report's title, its AuditNumber parameter, then one page line with the audit and
            // invoice numbers 12, customer 5, the date and a zero amount.
            Assert.Equal("Tax Invoice: Tax Invoice" + Environment.NewLine + "AuditNumber: 12" + Environment.NewLine + "12\t12\t5\t2026-07-02\t0.00", LastPreview());
            // Created before the print so it can record the report the print produces.
            var processed = new ProcessedSink();
            Run(vm, vm.PrintCommand);
            // The printed report carries the selected invoice's audit number.
            Assert.Equal(12, processed.Report.Parameters.Single(p => p.Code == "AuditNumber").Value);
            Run(vm, vm.TransactionHistoryCommand);
            Assert.Contains("AuditNum: 12", LastPreview());
            Assert.Empty(MessageBox.Shown);
        }

        private string LastPreview()
        {
            // Last throws if no report viewer was opened; Single below throws unless the report
            // has exactly one page.
            var viewer = (ReportViewerViewModel)Visualizer.Opened.Last(o => o.Key == "Common.ReportViewerView").Value;
            return viewer.DisplayName + ": " + viewer.ReportDocument.Pages.Single();
        }

        // The dialogs of the invoice screen

        [Fact]
        public void TradeIn_OffersTheTradeInSalesTypes_AndCloses()
        {
            var lookups = Server.Store.Table<DOLookupInternal>();
            lookups.Add(new DOLookupInternal { Collection = LookupInternal.BuilderTradeInSalesType, Member = 1, Description = "Private sale" });
            lookups.Add(new DOLookupInternal { Collection = LookupInternal.SalesTypes, Member = 2, Description = "Cash" });
            var vm = new CustomerInvoiceTradeInViewModel { CurrentProductTransactionLine = new DOProductTransactionLine() };

            // Only the trade-in collection's entries are offered; "Cash" from the sales types is
            // left out.
            Assert.Equal(new[] { "Private sale" }, vm.SalesTypes.Select(s => s.Description));
            Assert.Equal(true, Run(vm, vm.OKCommand));
        }

        [Fact]
        public void CustomerProductLookup_ListsWhatTheCustomerBought_LatestFirst_AndClosesOnceOneIsChosen()
        {
            var bought = Server.Store.Table<DOCustomerProduct>();
            // Customer 5 bought NAILS on 1 July and GLUE on 9 July, so the list runs GLUE then
            // NAILS; customer 6's SAW is left out.
            bought.Add(new DOCustomerProduct { CustomerID = 5, TransactionDate = new DateTime(2026, 7, 1), ProductObject = new DOProduct { ProductCode = "NAILS" } });
            bought.Add(new DOCustomerProduct { CustomerID = 5, TransactionDate = new DateTime(2026, 7, 9), ProductObject = new DOProduct { ProductCode = "GLUE" } });
            bought.Add(new DOCustomerProduct { CustomerID = 6, TransactionDate = new DateTime(2026, 7, 5), ProductObject = new DOProduct { ProductCode = "SAW" } });
            var vm = new CustomerProductLookupViewModel(5);
            Assert.Equal(new[] { "GLUE", "NAILS" }, vm.CustomerProducts.Select(p => p.ProductObject.ProductCode));
            // OK stays disabled until a product is chosen.
            Assert.False(vm.OKCommand.CanExecute(null));

            vm.SelectedCustomerProduct = vm.CustomerProducts[1];
            Assert.Equal(true, Run(vm, vm.OKCommand));
        }

        [Fact]
        public void UpdateCosts_AsksWhatItWillDo_AndClosesOnYes()
        {
            var vm = new CustomerUpdateCostsViewModel { Markup = 25 };
            // No answer is queued here and the result is true, so the confirmation is taken as
            // accepted; with ApplyMarkup at its start value the question names the 25% markup.
            Assert.Equal(true, Run(vm, vm.OKCommand));
            Assert.Equal("Are you sure you wish to reprice ALL items (including any Buildups) to Average Cost + 25%", MessageBox.Shown.Last());

            // Turning the markup off renames the button and changes the question.
            vm.ApplyMarkup = false;
            Assert.Equal("Update", vm.OKButtonText);
            // The queued No declines, so the dialog stays open.
            MessageBox.Answers.Enqueue(CustomDialogResults.No);
            Assert.Null(Run(vm, vm.OKCommand));
            Assert.Equal("Are you sure you wish to update costs ALL items?", MessageBox.Shown.Last());

            // Updating sell prices with KeepMargin still at its start value asks about keeping the
            // margin; turning KeepMargin off drops that phrase.
            vm.UpdateSellPrices = true;
            Assert.Equal(true, Run(vm, vm.OKCommand));
            Assert.Equal("Are you sure you wish to update costs and selling price on ALL items, keeping the margin constant?", MessageBox.Shown.Last());
            vm.KeepMargin = false;
            Assert.Equal(true, Run(vm, vm.OKCommand));
            Assert.Equal("Are you sure you wish to update costs and selling price on ALL items?", MessageBox.Shown.Last());
        }

        [Fact]
        public void QuantityBuildup_AddsRows_DeletesTheSavedOneFromTheServer_AndTotalsQuantityTimesUnits()
        {
            Server.Store.Table<DOProductQuantityBuildup>().Add(new DOProductQuantityBuildup { QuantityBuildupID = 7 });
            var vm = new CustomerInvoiceQuantityBuildupViewModel();
            // Row 7 matches the saved buildup on the server; 2 × 1.5 gives 3.
            vm.QuantityBuildups.Add(new DOProductQuantityBuildup { QuantityBuildupID = 7, Quantity = 2, Units = 1.5m });
            // Delete stays disabled until a row is selected.
            Assert.False(vm.DeleteCommand.CanExecute(null));

            Run(vm, vm.AddCommand);
            vm.QuantityBuildups[1].Quantity = 4;
            vm.QuantityBuildups[1].Units = 2;
            // 3 + 4 × 2 = 11, shown with two decimals.
            Assert.Equal("11.00", vm.QuantityTotal);

            vm.SelectedQuantityBuildup = vm.QuantityBuildups[0];
            // Deleting the saved row removes ID 7 from the server store and leaves 4 × 2 = 8.
            Run(vm, vm.DeleteCommand);
            Assert.Empty(Server.Store.Table<DOProductQuantityBuildup>());
            Assert.Equal("8.00", vm.QuantityTotal);
            Assert.Equal(true, Run(vm, vm.OKCommand));
        }
    }
}
