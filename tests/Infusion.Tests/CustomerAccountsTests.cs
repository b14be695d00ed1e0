/*
 * Tests for the customer account screens: balances, sales budgets and history tabs, adjustments,
 * outstanding and posted transactions, matching invoices to credit notes, stop credit, product
 * history, finance charges and receiving payments. Each test seeds the session's in-memory server
 * store through the helpers here (settings, customers, open transactions), builds a view model and
 * runs its commands through `Run`, or calls the client helper's server calls directly.
 * `MessageBox.Answers` and `Shown` queue the replies and record the messages. `Visualizer.Opened`
 * records the windows each command opened, and `LastPreview` reads the report page the latest
 * viewer showed. Loads that go through `AwaitBackground` are complete before the assertions that
 * follow them.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Cinch;
using Infusion.CommonUtilities;
using Infusion.DataObjects;
using Infusion.DataObjects.Abstract;
using Infusion.DataObjects.Customers;
using Infusion.DataObjects.Financials;
using Infusion.DataObjects.Products;
using Infusion.DataObjects.Reporting;
using Infusion.DataObjects.Transient;
using Infusion.ViewModels;
using Xunit;

namespace Infusion.Tests
{
    public class CustomerAccountsTests : TestSession
    {
        /// <summary>
        /// The end of July 2026 is the balance date, the payment date and the day transactions are
        /// aged to in most of the tests below.
        /// </summary>
        private static readonly DateTime July31 = new DateTime(2026, 7, 31);

        /// <summary>The company's settings on the server (financial year from 1 April 2026).</summary>
        private DOApplicationSettingContext Settings
        {
            // Single throws unless the store holds exactly one settings row. Each test changes
            // that row in place before it builds the view model it checks.
            get { return Server.Store.Table<DOApplicationSettingContext>().Single(); }
        }

        /// <summary>Screens that list transactions show those of July 2026.</summary>
        private void ShowJuly()
        {
            // From and to bound the transaction dates, so the Outstanding, Transactions and
            // Product History tests only see July unless ShowAll is set.
            Settings.System_TransDateFrom = new DateTime(2026, 7, 1);
            Settings.System_TransDateTo = July31;
        }

        private DOCustomer AddCustomer(int id, string code = null)
        {
            // The empty contact detail lets a test set the customer's business email without
            // creating one first.
            var customer = new DOCustomer { CustomerID = id, CustomerCode = code, ContactDetail = new DOContactDetail() };
            Server.Store.Table<DOCustomer>().Add(customer);
            return customer;
        }

        /// <summary>
        /// The amount goes into Credit: positive for an invoice, negative for a credit note or
        /// payment. What is still owing is Credit minus PaidAmount, and DueDate equals the
        /// transaction date.
        /// </summary>
        private DOCustomerOpen AddOpen(int customerID, int auditNumber, DateTime date, decimal amount, decimal paid = 0, CustomTransaction type = CustomTransaction.Invoice)
        {
            var open = new DOCustomerOpen { CustomerID = customerID, AuditNumber = auditNumber, TransactionDate = date, DueDate = date, Credit = amount, PaidAmount = paid, TransactionType = type };
            Server.Store.Table<DOCustomerOpen>().Add(open);
            return open;
        }

        /// <summary>The page of the report the last preview showed.</summary>
        private string LastPreview()
        {
            // Last throws if no report viewer has opened, and Single throws unless the report has
            // exactly one page.
            var viewer = (ReportViewerViewModel)Visualizer.Opened.Last(o => o.Key == "Common.ReportViewerView").Value;
            return viewer.DisplayName + ": " + viewer.ReportDocument.Pages.Single();
        }

        // Balances, sales budget and history (tabs of the customer screen)

        [Fact]
        public void Balances_ByMonth_AreTheOnesLastKept_AgedToTheDatesMonth_AndTheTotalLeavesOutWhatIsForward()
        {
            // Three kept balances. The test expects the June 30 row to be used for a current date
            // of July 15, not the May row or the July 31 row.
            var kept = Server.Store.Table<DOCustomerBalances>();
            kept.Add(new DOCustomerBalances { CustomerID = 5, BalanceDate = new DateTime(2026, 5, 31), BalanceCurrent = 1 });
            kept.Add(new DOCustomerBalances { CustomerID = 5, BalanceDate = new DateTime(2026, 6, 30), BalanceForward = 50, BalanceCurrent = 200, BalancePeriod1 = 100, BalancePeriod2 = 75, BalancePeriod3 = 25 });
            kept.Add(new DOCustomerBalances { CustomerID = 5, BalanceDate = July31, BalanceCurrent = 2 });
            var vm = new CustomerBalancesViewModel { CurrentDate = new DateTime(2026, 7, 15) };

            vm.CurrentCustomer = new DOCustomer { CustomerID = 5, CurrentBalance = 450 };

            // June's figures are expected to move one period older. June's current 200 becomes
            // period 1, June's period 1 of 100 becomes period 2, and June's periods 2 and 3 (75 +
            // 25) become period 3 and over. Nothing is current.
            Assert.Equal(new[] { 50m, 0m, 200m, 100m, 100m }, new[] { vm.BalanceForward, vm.BalanceCurrent, vm.BalancePeriod1, vm.BalancePeriod2, vm.BalancePeriod3 });
            // The total is the customer's current balance of 450. Leaving out the forward 50 gives
            // 400.
            Assert.Equal(new[] { 450m, 400m }, new[] { vm.Total, vm.TotalExcludingForward });
            Assert.Equal(new[] { "Current Month", "1 Month", "2 Months", "3 Months (and over)" }, new[] { vm.PeriodCurrentDisplay, vm.Period1Display, vm.Period2Display, vm.Period3Display });
        }

        [Fact]
        public void Balances_ByDays_AgeTheCustomersTransactionsInPeriodsOfTheSetNumberOfDays()
        {
            // The cast selects the aging method by its value, 1. The display names asserted below
            // show it ages in day periods rather than months.
            Settings.Customers_AgingMethod = (EnumCustomerAgingMethod)1;
            Settings.Customers_AgingNumDays = 30;
            var audits = Server.Store.Table<DOCustomerAudit>();
            Action<int, decimal, decimal> post = (daysBefore, debit, credit) =>
                audits.Add(new DOCustomerAudit { CustomerID = 5, TransactionDate = July31.AddDays(-daysBefore), Debit = debit, Credit = credit });
            // Each call posts relative to July 31. A negative days-before, such as -3, is a date
            // after July 31.
            post(-3, 40, 0);
            post(0, 100, 10);
            post(29, 5, 0);
            post(30, 70, 0);
            post(89, 60, 0);
            post(90, 33, 0);
            post(400, 0, 3);
            // Another customer's posting is expected to count in none of customer 5's periods.
            audits.Add(new DOCustomerAudit { CustomerID = 6, TransactionDate = July31, Debit = 999 });
            var vm = new CustomerBalancesViewModel { CurrentDate = July31 };

            vm.CurrentCustomer = new DOCustomer { CustomerID = 5, CurrentBalance = 295 };

            // With 30-day periods on July 31: the posting 3 days ahead is forward (40); days 0 and
            // 29 are current (100 - 10 + 5 = 95); day 30 is period 1 (70); day 89 is period 2
            // (60); days 90 and 400 are period 3 (33 - 3 = 30).
            Assert.Equal(new[] { 40m, 95m, 70m, 60m, 30m }, new[] { vm.BalanceForward, vm.BalanceCurrent, vm.BalancePeriod1, vm.BalancePeriod2, vm.BalancePeriod3 });
            // 295 less the 40 forward gives 255.
            Assert.Equal(255m, vm.TotalExcludingForward);
            Assert.Equal(new[] { "Current", "30 Days", "60 Days", "90 Days and Over" }, new[] { vm.PeriodCurrentDisplay, vm.Period1Display, vm.Period2Display, vm.Period3Display });
        }

        [Fact]
        public void SalesBudget_IsTheSavedOneOfTheFinancialYear_OrANewOne_WithoutDecimalsWhenTheSettingsSaySo()
        {
            // This setting is expected to give the n0 mask and a budget with no decimals.
            Settings.Financials_BudgetsNoDecimals = true;
            var budgets = Server.Store.Table<DOCustomerBudget>();
            budgets.Add(new DOCustomerBudget { CustomerID = 5, FinancialYear = new DateTime(2025, 4, 1) });
            budgets.Add(new DOCustomerBudget { CustomerID = 5, FinancialYear = new DateTime(2026, 4, 1), NumberOfStandardDecimals = 2 });
            var vm = new CustomerSalesBudgetViewModel();
            Assert.Equal("n0", vm.BudgetMaskFormat);

            vm.CurrentCustomer = new DOCustomer { CustomerID = 5 };
            // Of the two saved budgets, the one for the financial year from April 2026 is expected
            // to be chosen.
            Assert.Equal(new DateTime(2026, 4, 1), vm.Budget.FinancialYear);
            // The saved budget has 2 decimals, but 0 is expected because of the no-decimals
            // setting.
            Assert.Equal(0, vm.Budget.NumberOfStandardDecimals);
            Assert.Equal("These sales budgets are for the 2026/2027 financial year. ", vm.BudgetLabel);
            var months = CultureInfo.CurrentCulture.DateTimeFormat;
            // Period 1 is expected to be April, the first month of the financial year, and period
            // 12 March.
            Assert.Equal(new[] { months.GetMonthName(4), months.GetMonthName(3) }, new[] { vm.Period1, vm.Period12 });

            // No budget is saved for customer 6, so a new one for this customer and year is
            // expected.
            vm.CurrentCustomer = new DOCustomer { CustomerID = 6 };
            Assert.Equal(new object[] { 6, new DateTime(2026, 4, 1) }, new object[] { vm.Budget.CustomerID, vm.Budget.FinancialYear });
            // The count staying at 2 shows the new budget is not put in the store just by
            // selecting the customer.
            Assert.Equal(2, budgets.Count);
        }

        [Fact]
        public void History_ShowsTheBalancesOfTheYearsAroundTheFinancialYear_AtTheBranchChosen()
        {
            Server.Store.Table<DOLookupExternal>().Add(new DOLookupExternal { Collection = LookupExternal.AccountingEntity, LookupID = 3, Code = "CHC", Description = "Christchurch", IsActive = true });
            var balances = Server.Store.Table<DOBalance>();
            foreach (int year in new[] { 2025, 2026, 2027 })
                balances.Add(new DOBalance { CustomerID = 5, FinancialYear = new DateTime(year, 4, 1) });
            balances.Add(new DOBalance { CustomerID = 5, BranchID = 3, FinancialYear = new DateTime(2026, 4, 1) });
            var vm = new CustomerHistoryViewModel { Customer = new DOCustomer { CustomerID = 5 } };

            // The list is expected to start with an entry named All, followed by the active
            // accounting entity lookups.
            Assert.Equal(new[] { "** All **", "Christchurch" }, vm.Branches.Select(b => b.Description));
            // The store holds balances for 2025 to 2027, and these are expected to fill the
            // previous, current and next year around the April 2026 financial year.
            Assert.Equal(new[] { 2025, 2026, 2027 }, new[] { vm.AccountBalancePreviousYear, vm.AccountBalanceCurrentYear, vm.AccountBalanceNextYear }.Select(b => b.FinancialYear.Year));
            Assert.Equal(new[] { "2025/2026", "2026/2027", "2027/2028" }, new[] { vm.Year1, vm.Year2, vm.Year3 });
            Assert.Equal(CultureInfo.CurrentCulture.DateTimeFormat.GetMonthName(4), vm.Period1);

            // Index 1 is the Christchurch branch with LookupID 3. Only 2026 has a balance at that
            // branch, so the previous year is expected to be empty.
            vm.SelectedBranch = vm.Branches[1];
            Assert.Equal(3, vm.AccountBalanceCurrentYear.BranchID);
            Assert.Null(vm.AccountBalancePreviousYear);
        }

        // Adjustments

        [Fact]
        public void EnterAdjustment_PostsTheTotalWithTheTaxOfTheRegionsGroup_AndKeepsTheNotes_OnceACustomerIsChosen()
        {
            Settings.Financials_TaxRegion = 2;
            Settings.Financials_CtlLnkCustomerControl = 610;
            Settings.Financials_CtlLnkTaxIncome = 820;
            Server.Store.Table<DOFinTaxRegion>().AddRange(new[] { new DOFinTaxRegion { TaxRegionID = 1 }, new DOFinTaxRegion { TaxRegionID = 2 } });
            Server.Store.Table<DOFinTaxRate>().AddRange(new[] { new DOFinTaxRate { FinTaxRateID = 1, TaxRegionID = 1, Rate = 10 }, new DOFinTaxRate { FinTaxRateID = 2, TaxRegionID = 2, Rate = 15 } });
            // The table is cleared before the three tax groups are added, so no other group can
            // reach the list.
            Server.Store.Table<DOFinTaxGroup>().Clear();
            Server.Store.Table<DOFinTaxGroup>().AddRange(new[]
            {
                new DOFinTaxGroup { TaxGroupID = 1, TaxGroup = "GST Australia", IsActive = true, TaxRates = new List<DOFinTaxGroupRate> { new DOFinTaxGroupRate { TaxRateID = 1 } } },
                new DOFinTaxGroup { TaxGroupID = 2, TaxGroup = "GST New Zealand", IsActive = true, TaxRates = new List<DOFinTaxGroupRate> { new DOFinTaxGroupRate { TaxRateID = 2 } } },
                new DOFinTaxGroup { TaxGroupID = 3, TaxGroup = "Old", TaxRates = new List<DOFinTaxGroupRate>() }
            });
            var customer = AddCustomer(5);
            customer.CurrentBalance = 100;
            customer.InternalNotes = "Pays late.";
            var vm = new CustomerEnterAdjustmentViewModel();
            // Group 3 is inactive and is expected to be left out of the list.
            Assert.Equal(new[] { "GST Australia", "GST New Zealand" }, vm.TaxGroups.Select(g => g.TaxGroup));
            // The default is expected to be group 2, whose rate belongs to region 2, the company's
            // tax region.
            Assert.Equal(2, vm.SelectedTaxGroup.TaxGroupID);
            // The command is expected to stay disabled until a customer is chosen.
            Assert.False(vm.ProcessAdjustmentCommand.CanExecute(null));

            // Choosing the customer loads its full record, and the internal notes come from it.
            AwaitBackground(() => vm.SelectedCustomer = Session.CurrentClientHelper.ClientCustomers.GetCustomerByCustomerIDFull(5));
            Assert.Equal("Pays late.", vm.InternalNotes.DataValue);
            vm.SelectedFinancialAccountGL = new DOFinAccountGL { AccountID = 410 };
            vm.Date = new DateTime(2026, 7, 1);
            vm.TotalAmount = 115;
            // The total includes tax: 115 × 15 / 115 = 15, which leaves 100 net.
            Assert.Equal(15m, vm.TaxAmount);
            Assert.True(vm.IsTotalsSectionComplete);
            vm.Reference = "ADJ1";
            vm.Details = "Freight refund";
            vm.InternalNotes.DataValue = "Pays late. Adjusted.";

            // A successful process is expected to return true from Run.
            Assert.Equal(true, Run(vm, vm.ProcessAdjustmentCommand));
            Assert.Equal("Adjustment changes have been processed.", MessageBox.Shown.Single());
            var posted = Server.Store.Table<DOCustomerAudit>().Single();
            Assert.Equal(new object[] { 5, new DateTime(2026, 7, 1), 115m, 0m, "ADJ1", "Freight refund" },
                new object[] { posted.CustomerID, posted.TransactionDate, posted.Debit, posted.Credit, posted.Reference, posted.Details });
            // The 115 debit raises the balance from 100 to 215, and the edited notes are saved to
            // the customer.
            Assert.Equal(215m, customer.CurrentBalance);
            Assert.Equal("Pays late. Adjusted.", customer.InternalNotes);
            // The journal balances to zero: customer control gets +115, the chosen GL account 410
            // gets -100 and tax income 820 gets -15.
            Assert.Equal(new[] { "610 115", "410 -100", "820 -15" }, Server.Store.Table<DOFinJournal>().Select(j => j.AccountID + " " + j.Amount));
            // Outstanding on the account: the match screen (as the payment screen) lists it.
            var match = new MatchInvoicesToCreditNotesDetailsViewModel { CurrentCustomer = customer };
            // The adjustment is expected to leave an open item of 115 for the customer.
            Assert.Equal(new[] { 115m }, match.Transactions.Select(t => t.Credit));
        }

        // Outstanding transactions and transactions (tabs of the customer screen)

        [Fact]
        public void Outstanding_ListsTheUnpaidTransactionsOfTheDates_OrAllOfThem()
        {
            ShowJuly();
            AddOpen(5, 11, new DateTime(2026, 6, 20), 100);
            AddOpen(5, 12, new DateTime(2026, 7, 5), 50, 20);
            AddOpen(5, 13, new DateTime(2026, 7, 6), 80, 80);
            AddOpen(6, 14, new DateTime(2026, 7, 7), 10);
            var vm = new CustomerOutstandingViewModel(new DOCustomer { CustomerID = 5 });
            // Only item 12 is both dated in July and unpaid. Item 11 is from June, item 13 is paid
            // in full and item 14 belongs to customer 6.
            Assert.Equal(new[] { 12 }, vm.Transactions.Select(t => t.AuditNumber));

            vm.ShowAll = true;
            // ShowAll drops the date range but still lists only unpaid items of customer 5.
            Assert.Equal(new[] { 11, 12 }, vm.Transactions.Select(t => t.AuditNumber));

            vm.ShowAll = false;
            vm.EndDate = new DateTime(2026, 6, 30);
            // With the July 1 start and an end of June 30, no date falls in the range.
            Assert.Empty(vm.Transactions);
        }

        [Fact]
        public void Outstanding_Email_QueuesTheInvoiceToTheCustomer_OrSaysWhyNot()
        {
            // Show-all-transactions is on, so all three July items are listed.
            Settings.System_ShowAllTrans = true;
            var customer = AddCustomer(5);
            customer.CustomerDisplayName = "Acme";
            customer.ContactDetail.EmailBusiness = "accounts@acme.example";
            AddOpen(5, 11, new DateTime(2026, 7, 1), 100);
            AddOpen(5, 12, new DateTime(2026, 7, 2), 50);
            AddOpen(5, 13, new DateTime(2026, 7, 3), 20);
            Server.Store.Table<DOCustomerInvoice>().Add(new DOCustomerInvoice { AuditNumber = 11, CustomerID = 5, EmailInvoice = true });
            Server.Store.Table<DOCustomerInvoice>().Add(new DOCustomerInvoice { AuditNumber = 12, CustomerID = 5 });
            var vm = new CustomerOutstandingViewModel(customer);
            // The command is expected to be disabled with no transaction selected.
            Assert.False(vm.EmailCommand.CanExecute(null));

            vm.SelectedTransaction = vm.Transactions[0];
            Run(vm, vm.EmailCommand);
            DOEmail queued = Server.Store.Table<DOEmail>().Single();
            // Invoice 11 has emailing on, so one email to the customer's business address is
            // expected to be queued, with ID 1, the invoice's audit number and type, and today's
            // creation date.
            Assert.Equal(new object[] { "accounts@acme.example", 1, 11, (int)EmailLinkTypes.INVOICE, DateTime.Today },
                new object[] { queued.RecipientEmail, queued.EmailID, queued.DocAuditNumber, queued.DocumentType, queued.CreatedDate.Date });
            Assert.Empty(MessageBox.Shown);

            vm.SelectedTransaction = vm.Transactions[1];
            Run(vm, vm.EmailCommand);
            vm.SelectedTransaction = vm.Transactions[2];
            Run(vm, vm.EmailCommand);
            // Item 12 has an invoice that is not enabled for email, and item 13 has no invoice.
            // Each gets its own message, and no second email is queued.
            Assert.Equal(new[]
            {
                "This Invoice has not been enabled for Emailing.",
                "Email cannot be sent. Customer: Acme System cannot find an invoice matching customers open transaction with audit number of: 13 "
            }, MessageBox.Shown);
            Assert.Single(Server.Store.Table<DOEmail>());
        }

        [Fact]
        public void Outstanding_PreviewsTheTaxInvoiceOfTheTransaction_AndShowsItsHistory()
        {
            Settings.System_ShowAllTrans = true;
            AddOpen(5, 12, new DateTime(2026, 7, 2), 50);
            var vm = new CustomerOutstandingViewModel(new DOCustomer { CustomerID = 5 });
            vm.SelectedTransaction = vm.Transactions.Single();

            Run(vm, vm.PreviewCommand);
            // The viewer's display name and the page are both expected to read Tax Invoice. The
            // page holds the audit number parameter, and the report has no data.
            Assert.Equal("Tax Invoice: Tax Invoice" + Environment.NewLine + "AuditNumber: 12" + Environment.NewLine + "No Data", LastPreview());

            Run(vm, vm.TransactionHistoryCommand);
            // The history report is expected to carry the audit number under the parameter name
            // AuditNum.
            Assert.Contains("AuditNum: 12", LastPreview());
            Assert.Empty(MessageBox.Shown);
        }

        [Fact]
        public void Transactions_ListThePostingsOfTheDates_OrAll_AndPrintTheSelectedOnesTaxInvoice()
        {
            ShowJuly();
            var audits = Server.Store.Table<DOCustomerAudit>();
            audits.Add(new DOCustomerAudit { CustomerID = 5, AuditNum = 21, TransactionDate = new DateTime(2026, 6, 30) });
            audits.Add(new DOCustomerAudit { CustomerID = 5, AuditNum = 22, TransactionDate = new DateTime(2026, 7, 2) });
            audits.Add(new DOCustomerAudit { CustomerID = 6, AuditNum = 23, TransactionDate = new DateTime(2026, 7, 3) });
            var vm = new CustomerTransactionViewModel(new DOCustomer { CustomerID = 5 });
            // Audit 21 is from June, outside the July range, and audit 23 belongs to customer 6.
            Assert.Equal(new[] { 22 }, vm.Transactions.Select(t => t.AuditNum));
            vm.ShowAll = true;
            Assert.Equal(new[] { 21, 22 }, vm.Transactions.Select(t => t.AuditNum));

            vm.SelectedTransaction = vm.Transactions[1];
            // The sink is created before the print, and the report it holds is read afterwards.
            var processed = new ProcessedSink();
            Run(vm, vm.PrintCommand);

            Assert.Equal("Customer.TaxInvoice", processed.Report.FileName);
            // The print is expected to pass the selected posting's audit number as the report's
            // AuditNumber parameter.
            Assert.Equal(22, processed.Report.Parameters.Single(p => p.Code == "AuditNumber").Value);
            vm.SelectedTransaction = new DOCustomerAudit();
            // A blank posting with no audit number is expected to disable the history command.
            Assert.False(vm.TransactionHistoryCommand.CanExecute(null));
        }

        // Matching invoices to credit notes

        [Fact]
        public void MatchDetails_ListTheOpenInvoicesAndCredits_AndTotalWhatIsTagged()
        {
            // Only items 31 (70 still owing) and 32 (the -100 credit) are expected to be listed.
            // Item 33 is a contra credit invoice, item 34 is already matched and item 35 is paid
            // in full.
            AddOpen(5, 31, new DateTime(2026, 7, 1), 100, 30);
            AddOpen(5, 32, new DateTime(2026, 7, 1), -100);
            AddOpen(5, 33, new DateTime(2026, 7, 1), 50, 0, CustomTransaction.ContraCreditInvoice);
            AddOpen(5, 34, new DateTime(2026, 7, 1), 60).Matched = true;
            AddOpen(5, 35, new DateTime(2026, 7, 1), 70, 70);
            var vm = new MatchInvoicesToCreditNotesDetailsViewModel { CurrentCustomer = new DOCustomer { CustomerID = 5 } };
            Assert.Equal(new[] { 31, 32 }, vm.Transactions.Select(t => t.AuditNumber));

            vm.Transactions[0].Matched = true;
            vm.SetTaggedTotalForSelectedTransactions();
            // The tagged total counts what is still owing: 100 - 30 = 70.
            Assert.Equal(70m, vm.TaggedTotal);
            vm.Transactions[1].Matched = true;
            vm.SetTaggedTotalForSelectedTransactions();
            // Adding the credit gives 70 - 100 = -30.
            Assert.Equal(-30m, vm.TaggedTotal);
        }

        [Fact]
        public void MatchDetails_ViewDetails_OffersTheOriginalInvoice_ElseShowsTheHistory()
        {
            AddOpen(5, 31, new DateTime(2026, 7, 1), 100);
            var vm = new MatchInvoicesToCreditNotesDetailsViewModel { CurrentCustomer = new DOCustomer { CustomerID = 5 } };
            // The command is expected to be disabled with no transaction selected.
            Assert.False(vm.ViewDetailsCommand.CanExecute(null));
            vm.SelectedTransaction = vm.Transactions.Single();

            // No answer is queued for the question, and the test expects the original invoice to
            // be previewed.
            Run(vm, vm.ViewDetailsCommand);
            Assert.Equal("Do you want to see the original document?", MessageBox.Shown.Single());
            Assert.Equal("Tax Invoice: Tax Invoice" + Environment.NewLine + "AuditNumber: 31" + Environment.NewLine + "No Data", LastPreview());

            // Answering No is expected to show the transaction history report instead.
            MessageBox.Answers.Enqueue(CustomDialogResults.No);
            Run(vm, vm.ViewDetailsCommand);
            Assert.Equal("Transaction History: Transaction History" + Environment.NewLine + "AuditNum: 31" + Environment.NewLine + "No Data", LastPreview());
        }

        [Fact]
        public void Match_SettlesTheTaggedInvoiceAndCreditNote()
        {
            var customer = AddCustomer(5);
            AddOpen(5, 31, new DateTime(2026, 7, 1), 100);
            // Item 32 is on the same day as item 31 but at 15:00, and the test expects that to
            // count as the same date.
            AddOpen(5, 32, new DateTime(2026, 7, 1, 15, 0, 0), -100);
            AddOpen(5, 36, new DateTime(2026, 7, 9), 40);
            var vm = new MatchInvoicesToCreditNotesViewModel();
            Assert.False(vm.IsCustomerSelected);

            AwaitBackground(() => vm.SelectedCustomer = customer);
            Assert.Equal(5, vm.SelectedCustomerID);
            var details = vm.MatchInvoicesToCreditNotesDetailsVM;
            // The command is expected to be disabled until the tagged total is set.
            Assert.False(vm.MatchCommand.CanExecute(null));
            details.Transactions[0].Matched = true;
            details.Transactions[1].Matched = true;
            details.SetTaggedTotalForSelectedTransactions();

            // The tagged total 100 - 100 = 0, so the match is expected to succeed.
            Assert.Equal(true, Run(vm, vm.MatchCommand));
            Assert.Equal("Matching Invoices to Credit Notes has been completed.", MessageBox.Shown.Last());
            // Take(2) reads items 31 and 32, which are expected to be matched and fully paid.
            Assert.All(Server.Store.Table<DOCustomerOpen>().Take(2), o => Assert.True(o.Matched && o.PaidAmount == o.Credit));
            // Only item 36, which was not tagged, is expected to stay outstanding.
            Assert.Equal(new[] { 36 }, Session.CurrentClientHelper.ClientCustomers.GetCustomerPaymentsOutstanding(5).Select(o => o.AuditNumber));
        }

        [Fact]
        public void Match_RefusesATaggedTotalOtherThanZero_AndTransactionsOfDifferentDates()
        {
            var customer = AddCustomer(5);
            AddOpen(5, 31, new DateTime(2026, 7, 1), 100);
            AddOpen(5, 36, new DateTime(2026, 7, 9), 40);
            AddOpen(5, 38, new DateTime(2026, 7, 9), -100);
            var vm = new MatchInvoicesToCreditNotesViewModel();
            AwaitBackground(() => vm.SelectedCustomer = customer);
            var details = vm.MatchInvoicesToCreditNotesDetailsVM;

            details.Transactions[0].Matched = true;
            details.Transactions[1].Matched = true;
            details.SetTaggedTotalForSelectedTransactions();
            // Items 31 and 36 total 140, not zero, so Run is expected to return null and refuse.
            Assert.Null(Run(vm, vm.MatchCommand));

            details.Transactions[1].Matched = false;
            details.Transactions[2].Matched = true;
            details.SetTaggedTotalForSelectedTransactions();
            // Items 31 and 38 total 100 - 100 = 0, but they are dated July 1 and July 9, so the
            // match is still refused.
            Assert.Null(Run(vm, vm.MatchCommand));

            Assert.Equal(new[] { "Please make sure the matched total is zero", "Please make sure all transactions to be matched have the same date" }, MessageBox.Shown);
            Assert.DoesNotContain(Server.Store.Table<DOCustomerOpen>(), o => o.Matched);
        }

        [Fact]
        public void Match_RefusesADifferentDay_BehindASameDayOfAnotherTime()
        {
            var customer = AddCustomer(5);
            AddOpen(5, 31, new DateTime(2026, 7, 1), 100);
            AddOpen(5, 32, new DateTime(2026, 7, 1, 15, 0, 0), -40);
            // The total is 100 - 40 - 60 = 0. The first two items share a day, but item 33 is on
            // July 9, so every tagged date must be compared, not only the first two.
            AddOpen(5, 33, new DateTime(2026, 7, 9), -60);
            var vm = new MatchInvoicesToCreditNotesViewModel();
            AwaitBackground(() => vm.SelectedCustomer = customer);
            var details = vm.MatchInvoicesToCreditNotesDetailsVM;
            foreach (var transaction in details.Transactions)
                transaction.Matched = true;
            details.SetTaggedTotalForSelectedTransactions();

            Assert.Null(Run(vm, vm.MatchCommand));
            Assert.Equal("Please make sure all transactions to be matched have the same date", MessageBox.Shown.Single());
            Assert.DoesNotContain(Server.Store.Table<DOCustomerOpen>(), o => o.Matched);
        }

        [Fact]
        public void Match_SettlesAnInvoiceWithAPaymentLeftUnallocated()
        {
            var customer = AddCustomer(5);
            customer.CurrentBalance = 23;
            AddOpen(5, 31, July31, 23);
            var customers = Session.CurrentClientHelper.ClientCustomers;
            // The payment screen's Unallocated (WPF; its server call is run): 23 received, none of it allocated.
            customers.ReceiveCustomerPayments(customers.GetCustomerPaymentsOutstanding(5), 23, customers.GetCustomerByCustomerIDFull(5), 1, July31, 110,
                Session.CurrentClientHelper.ClientAdmin.GetNextAuditNum(AuditNumType.CustomerPayment), string.Empty, "CHQ1");
            var vm = new MatchInvoicesToCreditNotesViewModel();
            AwaitBackground(() => vm.SelectedCustomer = customer);
            var details = vm.MatchInvoicesToCreditNotesDetailsVM;

            // The payment of 23 with nothing allocated is expected to appear as a -23 open item
            // next to the invoice of 23.
            Assert.Equal(new[] { 23m, -23m }, details.Transactions.Select(t => t.Credit));
            details.Transactions[0].Matched = details.Transactions[1].Matched = true;
            details.SetTaggedTotalForSelectedTransactions();
            Assert.Equal(true, Run(vm, vm.MatchCommand));
            Assert.Empty(customers.GetCustomerPaymentsOutstanding(5));
            // Matching the payment to the invoice leaves nothing outstanding. The customer's
            // balance of 23 is expected to reach 0 once the payment is taken.
            Assert.Equal(0m, customer.CurrentBalance);
        }

        // Credit management and stop credit

        [Fact]
        public void CreditManagement_OpensThePreviewOfTheCustomersInTheChosenRanges()
        {
            Server.Store.Table<DOLookupExternal>().AddRange(new[]
            {
                new DOLookupExternal { Collection = LookupExternal.CustomerCustomerType, LookupID = 1, Code = "RETAIL", IsActive = true }
            });
            AddCustomer(5, "ACME").CustomerTypeID = 1;
            AddCustomer(6, "BETA").CustomerTypeID = 3;
            AddOpen(5, 11, new DateTime(2026, 7, 1), 100);
            AddOpen(6, 12, new DateTime(2026, 7, 1), 100);
            var vm = new CustomerCreditManagementViewModel { BalancesDate = July31 };
            // The type list is expected to start with All, with LookupID 0, selected by default.
            Assert.Equal(new object[] { "** All **", 0 }, new object[] { vm.SelectedCustomerType.Code, vm.SelectedCustomerType.LookupID });

            Assert.Equal(true, Run(vm, vm.OKCommand));
            // A successful OK is expected to open exactly one preview window.
            var preview = Assert.IsType<CustomerCreditManagementPreviewViewModel>(Visualizer.Opened.Single().Value);
            CustomerStopCreditViewModel stop = null;
            AwaitBackground(() => stop = preview.CustomerStopCreditVM);
            Assert.Equal(new[] { 5, 6 }, stop.Customers.Select(c => c.CustomerID));

            // Index 1 is RETAIL, type 1, so customer 6 with type 3 is expected to be left out.
            vm.SelectedCustomerType = vm.CustomerTypes[1];
            Run(vm, vm.OKCommand);
            preview = (CustomerCreditManagementPreviewViewModel)Visualizer.Opened.Last().Value;
            AwaitBackground(() => stop = preview.CustomerStopCreditVM);
            Assert.Equal(new[] { 5 }, stop.Customers.Select(c => c.CustomerID));
        }

        [Fact]
        public void StopCredit_ListsTheCustomersOutsideTheirTerms_AndTagAllStopsTheirCreditWhenConfirmed()
        {
            AddCustomer(5);
            AddCustomer(6);
            AddCustomer(7).IsStopCredit = true;
            AddCustomer(8).IsStopCredit = true;
            AddOpen(5, 11, new DateTime(2026, 7, 1), 100);
            AddOpen(6, 12, new DateTime(2026, 8, 15), 100);
            AddOpen(7, 13, new DateTime(2026, 7, 1), 100);
            CustomerStopCreditViewModel vm = null;
            // The arguments after the ID, code, group and type ranges are flags. This call uses
            // true, false, and the next test uses false, true with opposite results.
            AwaitBackground(() => vm = new CustomerStopCreditViewModel(0, 999999999, string.Empty, "ZZZZZZZZZZZZZZZ", 0, 0, 0, true, false, July31));
            // Customer 5 owes from July 1 and is expected to be listed. Customer 6's item is dated
            // after July 31, and customers 7 and 8 already have credit stopped.
            Assert.Equal(new[] { 5 }, vm.Customers.Select(c => c.CustomerID));
            Assert.Same(vm.Customers[0], vm.SelectedCustomer);

            // Answering No to the confirmation is expected to leave the customer untagged.
            MessageBox.Answers.Enqueue(CustomDialogResults.No);
            Run(vm, vm.TagAllCommand);
            Assert.False(vm.Customers[0].IsStopCredit);
            // No answer is queued for this second run, and the test expects the tagging to go
            // ahead.
            Run(vm, vm.TagAllCommand);
            Assert.Equal("Are you sure you wish to tag ALL the selected customers?", MessageBox.Shown.Last());
            Assert.True(vm.Customers[0].IsStopCredit);
            // Customer 5 is expected to report a change to stopped, and customer 6, which is not
            // listed, no change.
            Assert.True(vm.HasChanged(5, true));
            Assert.False(vm.HasChanged(6, true));
        }

        [Fact]
        public void StopCredit_InsideTheirTerms_ListsTheStoppedCustomersWithNothingOutstanding_AndUnTagAllStartsThem()
        {
            AddCustomer(7).IsStopCredit = true;
            AddCustomer(8).IsStopCredit = true;
            AddOpen(7, 13, new DateTime(2026, 8, 15), 100);
            CustomerStopCreditViewModel vm = null;
            AwaitBackground(() => vm = new CustomerStopCreditViewModel(0, 999999999, string.Empty, "ZZZZZZZZZZZZZZZ", 0, 0, 0, false, true, July31));
            // Customer 7 still has an August item outstanding, so only customer 8 is expected to
            // be listed.
            Assert.Equal(new[] { 8 }, vm.Customers.Select(c => c.CustomerID));

            Run(vm, vm.UnTagAllCommand);
            Assert.False(vm.Customers[0].IsStopCredit);
            // No answer is queued, and the un-tag is expected to start customer 8's credit.
            Assert.True(vm.HasChanged(8, false));
        }

        [Fact]
        public void CustomerRanges_SelectByAccount_CodeAsTheSortKey_Group_AndType()
        {
            var customers = new[] { AddCustomer(1, "ALPHA"), AddCustomer(2, "BRAVO"), AddCustomer(3, "CHARLIE"), AddCustomer(4, "DELTA"), AddCustomer(5, "ECHO") };
            int[] groups = { 1, 2, 2, 2, 2 };
            int[] types = { 1, 1, 2, 1, 1 };
            for (int i = 0; i < customers.Length; i++)
            {
                customers[i].IsStopCredit = true;
                customers[i].CustomerGroupID = groups[i];
                customers[i].CustomerTypeID = types[i];
            }
            CustomerStopCreditViewModel vm = null;

            // IDs 1 to 4 and codes b to CZ keep BRAVO and CHARLIE. ALPHA sorts before b and DELTA
            // after CZ, so the lowercase bound is expected to match uppercase codes. Group 2 keeps
            // both.
            AwaitBackground(() => vm = new CustomerStopCreditViewModel(1, 4, "b", "CZ", 2, 0, 0, false, true, July31));
            Assert.Equal(new[] { 2, 3 }, vm.Customers.Select(c => c.CustomerID));
            // With every range open and the seventh argument set to 1, only customer 3, of type 2,
            // is expected to be left out.
            AwaitBackground(() => vm = new CustomerStopCreditViewModel(0, 999999999, string.Empty, string.Empty, 0, 0, 1, false, true, July31));
            Assert.Equal(new[] { 1, 2, 4, 5 }, vm.Customers.Select(c => c.CustomerID));
        }

        // Product history

        [Fact]
        public void ProductHistory_ShowsWhatTheCustomerBoughtOverTheDates_SearchesByCode_AndRefreshesAfterAnInvoice()
        {
            ShowJuly();
            var bought = Server.Store.Table<DOCustomerProduct>();
            Action<int, string, DateTime> buy = (customerID, code, date) =>
                bought.Add(new DOCustomerProduct { CustomerID = customerID, TransactionDate = date, ProductObject = new DOProduct { ProductCode = code } });
            buy(5, "BOLT10", new DateTime(2026, 7, 3));
            buy(5, "NUT5", new DateTime(2026, 7, 20));
            buy(5, "BOLT12", new DateTime(2026, 6, 15));
            buy(6, "BOLT10", new DateTime(2026, 7, 4));
            CustomerProductHistoryViewModel vm = null;

            AwaitBackground(() => vm = new CustomerProductHistoryViewModel(new DOCustomer { CustomerID = 5, CustomerCode = "ACME" }));
            Assert.Equal("ACME", vm.CustomerCode);
            // Of customer 5's July purchases, the newest is expected first: NUT5 on the 20th, then
            // BOLT10 on the 3rd. BOLT12 is from June and is left out.
            Assert.Equal(new[] { "NUT5", "BOLT10" }, vm.CustomerProducts.Select(p => p.ProductObject.ProductCode));
            Assert.Equal(2, vm.CustomerProductsPagedCount);

            vm.CurrentFilterText = "bolt";
            vm.PageIndex = 3;
            AwaitBackground(() => Run(vm, vm.SearchCommand));
            // Running the search is expected to reset the page index to 0, and the lowercase
            // filter to match the code BOLT10.
            Assert.Equal(0, vm.PageIndex);
            Assert.Equal(new[] { "BOLT10" }, vm.CustomerProducts.Select(p => p.ProductObject.ProductCode));

            buy(5, "BOLT16", new DateTime(2026, 7, 25));
            // This message is expected to make the view model load again, putting BOLT16 of July
            // 25 first. The bolt filter still keeps NUT5 out.
            AwaitBackground(() => Mediator.Instance.NotifyColleagues("Customers.RefreshProductHistoryMessage", true));
            Assert.Equal(new[] { "BOLT16", "BOLT10" }, vm.CustomerProducts.Select(p => p.ProductObject.ProductCode));
        }

        // Finance charges

        [Fact]
        public void FinanceCharges_Prepare_OpensThePreviewOfTheCustomersWithBalancesOfTheAgeChosen_AndTheirCharges()
        {
            // This 2% is expected to apply to customers on the System setting, while customer 6
            // uses its own 5% rate.
            Settings.Customers_DefaultOverdueInterestRate = 2;
            AddCustomer(5).FinanceChargesEnum = CustomerFinanceCharges.System;
            AddCustomer(6).FinanceChargeRate = 5;
            AddCustomer(7).FinanceChargesEnum = CustomerFinanceCharges.System;
            AddCustomer(8).FinanceChargesEnum = CustomerFinanceCharges.System;
            var balances = Server.Store.Table<DOCustomerBalances>();
            balances.Add(new DOCustomerBalances { CustomerID = 5, BalanceDate = July31, BalanceCurrent = 100, BalancePeriod1 = 50, BalancePeriod2 = 200 });
            balances.Add(new DOCustomerBalances { CustomerID = 6, BalanceDate = July31, BalancePeriod2 = 100, BalancePeriod3 = 100 });
            balances.Add(new DOCustomerBalances { CustomerID = 7, BalanceDate = July31, BalancePeriod1 = 80 });
            // Kept in June, a month old then: two months old at the end of July.
            balances.Add(new DOCustomerBalances { CustomerID = 8, BalanceDate = new DateTime(2026, 6, 1), BalancePeriod1 = 100 });
            // Only TwoMonths is left set, and customer 7, whose only balance is a month old, is
            // expected to be left out.
            var vm = new CustomerFinanceChargesViewModel { BalanceDate = July31, TransactionDate = new DateTime(2026, 8, 1) };
            vm.TwoMonths = true;
            vm.OneMonth = false;

            Assert.Equal(true, Run(vm, vm.PrepareCommand));
            var preview = Assert.IsType<CustomerFinanceChargesPreviewViewModel>(Visualizer.Opened.Single().Value);
            FinanceChargesDetailsViewModel details = null;
            AwaitBackground(() => details = preview.FinanceChargesDetailsVM);
            Assert.Equal(new[] { 5, 6, 8 }, details.Customers.Select(c => c.CustomerID));
            // The expected charges equal the rate applied to the balances a month old and over: 2%
            // of (50 + 200) = 5, 5% of (100 + 100) = 10, and 2% of 100 for customer 8 = 2.
            Assert.Equal(new[] { 5m, 10m, 2m }, details.Customers.Select(c => c.FinanceChargeDue));
        }

        [Fact]
        public void FinanceCharges_ATransactionDateBeforeTheBalancesDate_IsTakenOnlyWhenConfirmed()
        {
            var vm = new CustomerFinanceChargesViewModel { BalanceDate = July31, TransactionDate = new DateTime(2026, 8, 1) };

            // With the answer No, the earlier date is expected to be refused, leaving August 1.
            MessageBox.Answers.Enqueue(CustomDialogResults.No);
            vm.TransactionDate = new DateTime(2026, 7, 15);
            Assert.Equal(new DateTime(2026, 8, 1), vm.TransactionDate);
            Assert.Equal("Your selected transaction date is earlier than your selected balances date. Do you want to apply this date?", MessageBox.Shown.Single());

            // No answer is queued this time, and the earlier date is expected to be accepted.
            vm.TransactionDate = new DateTime(2026, 7, 15);
            Assert.Equal(new DateTime(2026, 7, 15), vm.TransactionDate);
        }

        [Fact]
        public void FinanceChargesPreview_Process_ChargesTheTaggedCustomers_OrSaysNoneWereTagged()
        {
            var charged = AddCustomer(5);
            charged.FinanceChargeRate = 10;
            AddCustomer(6).FinanceChargeRate = 10;
            Server.Store.Table<DOCustomerBalances>().Add(new DOCustomerBalances { CustomerID = 5, BalanceDate = July31, BalancePeriod1 = 300 });
            Server.Store.Table<DOCustomerBalances>().Add(new DOCustomerBalances { CustomerID = 6, BalanceDate = July31, BalancePeriod1 = 100 });
            // Month.One chooses balances a month old and over. The date arguments are the balance
            // date and then the transaction date of the charge.
            var vm = new CustomerFinanceChargesPreviewViewModel(0, 999999999, string.Empty, "ZZZZZZZZZZZZZZZ", null, null, null, Month.One, false, July31, new DateTime(2026, 8, 1));
            FinanceChargesDetailsViewModel details = null;
            AwaitBackground(() => details = vm.FinanceChargesDetailsVM);

            // Even with nobody tagged, Run is expected to return true after saying so, with
            // nothing posted.
            Assert.Equal(true, Run(vm, vm.ProcessFinanceChargesCommand));
            Assert.Equal("There were no customers selected to process. Finance charges have not been processed.", MessageBox.Shown.Single());
            Assert.Empty(Server.Store.Table<DOCustomerAudit>());

            details.Customers[0].HasFinanceCharge = true;
            Assert.Equal(true, Run(vm, vm.ProcessFinanceChargesCommand));
            Assert.Equal("Finance changes have been processed.", MessageBox.Shown.Last());
            var posted = Server.Store.Table<DOCustomerAudit>().Single();
            // 10% of customer 5's 300 gives 30, debited on the transaction date and described as
            // GST exempt.
            Assert.Equal(new object[] { 5, new DateTime(2026, 8, 1), 30m, "Finance Charges - GST Exempt" },
                new object[] { posted.CustomerID, posted.TransactionDate, posted.Debit, posted.Details });
            Assert.Equal(30m, charged.CurrentBalance);
            // The charge is expected to raise the balance from 0 to 30 and leave an open item of
            // 30.
            Assert.Equal(new[] { 30m }, Session.CurrentClientHelper.ClientCustomers.GetCustomerPaymentsOutstanding(5).Select(o => o.Credit));
        }

        // Payments: the payment screen (CustomerPaymentViewModel) makes a CollectionViewSource (WPF), so the server calls of its Receive Now are run.

        [Fact]
        public void ReceivePayment_AsThePaymentScreenDoes_JournalsTheBankDiscountAndCustomerControl_UnderItsNumber_AndLowersTheBalances()
        {
            Settings.Financials_CtlLnkCustomerControl = 610;
            Settings.Financials_CtlLnkCustomerDiscounts = 450;
            AddCustomer(5).CurrentBalance = 151.75m;
            AddOpen(5, 1, July31, 100);
            AddOpen(5, 2, July31, 51.75m);
            Server.Store.Table<DOCustomerAudit>().Add(new DOCustomerAudit { CustomerID = 5, AuditNum = 2, TransactionDate = July31, Debit = 151.75m });
            Server.Store.Table<DOCustomerBalances>().Add(new DOCustomerBalances { CustomerID = 5, BalanceDate = new DateTime(2026, 7, 1), BalanceCurrent = 151.75m });
            var customers = Session.CurrentClientHelper.ClientCustomers;
            // The first paid in full (Pay All) less a discount of 5 (the screen's nett: 95), 20 of the second, 10 unallocated.
            List<DOCustomerOpen> payments = customers.GetCustomerPaymentsOutstanding(5);
            // Invoice 1 has 100 posted with a discount of 5, so 95 is paid in, and invoice 2 has
            // 20 posted.
            payments[0].PostedAmount = 100;
            payments[0].Discount = 5;
            payments[1].PostedAmount = 20;
            // The test expects this next payment number to be 3. The journal lines asserted below
            // carry it.
            int auditNumber = Session.CurrentClientHelper.ClientAdmin.GetNextAuditNum(AuditNumType.CustomerPayment);

            // Ten is paid on account and unallocated. The payment is dated August 3, and 110 is
            // the account the first journal line posts to.
            customers.ReceiveCustomerPayments(payments, 10, customers.GetCustomerByCustomerIDFull(5), 1, July31.AddDays(3), 110, auditNumber, string.Empty, "CHQ1");

            Assert.Equal(3, auditNumber);
            // Bank 110 gets 95 + 20 + 10 = 125 and discounts 450 get 5. Customer control 610 gets
            // -(100 + 20 + 10) = -130, which balances the two.
            Assert.Equal(new[] { "110 125", "450 5", "610 -130" }, Server.Store.Table<DOFinJournal>().Where(j => j.AuditNum == auditNumber).Select(j => j.AccountID + " " + j.Amount));
            // 151.75 - 130 = 21.75.
            Assert.Equal(21.75m, Server.Store.Table<DOCustomer>().Single().CurrentBalance);
            // Invoice 1 is settled and gone. Invoice 2 keeps 51.75 - 20 = 31.75, and the
            // unallocated 10 stays as a -10 item.
            Assert.Equal(new[] { 31.75m, -10m }, customers.GetCustomerPaymentsOutstanding(5).Select(o => o.Credit - o.PaidAmount));
            // July's balances as kept: the invoices current, the August payment forward.
            DOCustomerBalances july = customers.GetCustomerBalances(5, July31);
            // The payment is dated in August, so July's kept balances show it forward and the
            // invoices' 151.75 still current.
            Assert.Equal(new[] { 151.75m, -130m }, new[] { july.BalanceCurrent, july.BalanceForward });
        }

        [Fact]
        public void ReceivePayment_PayAllAfterAPartPayment_PaysWhatIsStillOwing()
        {
            AddCustomer(5).CurrentBalance = 55;
            // The invoice of 115 has 50 paid, and the credit of -15 has -5 used, so 65 - 10 = 55
            // is owing, which matches the balance.
            AddOpen(5, 1, July31, 115, 50);
            AddOpen(5, 2, July31, -15, -5);
            var customers = Session.CurrentClientHelper.ClientCustomers;
            // Pay All posts each outstanding item's Credit.
            List<DOCustomerOpen> payments = customers.GetCustomerPaymentsOutstanding(5);
            // Each item's full Credit (115 and -15) is posted rather than what is left, and the
            // test expects only the 55 still owing to be paid.
            payments.ForEach(p => p.PostedAmount = p.Credit);

            customers.ReceiveCustomerPayments(payments, 0, customers.GetCustomerByCustomerIDFull(5), 1, July31, 110, 3, string.Empty, "CHQ2");

            // Paying the 55 is expected to bring the balance to 0 and settle both items.
            Assert.Equal(0m, Server.Store.Table<DOCustomer>().Single().CurrentBalance);
            Assert.Empty(customers.GetCustomerPaymentsOutstanding(5));
        }
    }
}
