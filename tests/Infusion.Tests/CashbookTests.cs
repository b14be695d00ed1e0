/*
 * Cashbook tests, run against the in-memory store. CashbookSession seeds two bank accounts, two
 * plain ledger accounts, one tax region with a single 15% rate, and Exempt and GST tax groups. Its
 * helpers build the bank-reconciliation view model and add lines to it. Tests drive the screens'
 * commands and read the store tables back, covering saving, tax, posting, balances, splits,
 * settings, deposit types, import rules and statement-file import. Dialogs are answered by actions
 * queued on Visualizer before the command that opens them. Mediator messages are recorded by the
 * sinks at the end, which register when built, so each must exist before its message is sent.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using Cinch;
using Infusion.CommonUtilities;
using Infusion.DataObjects;
using Infusion.DataObjects.Financials;
using Infusion.DataObjects.Transient;
using Infusion.ViewModels;
using Xunit;

namespace Infusion.Tests
{
    /// <summary>A cheque account (1) and a savings account (2), a sales account (40) and a power account (41), and the tax groups.</summary>
    public abstract class CashbookSession : TestSession
    {
        /// <summary>
        /// Cheque and Savings carry a DOFinBankAccount and are listed as bank accounts; Sales and
        /// Power are plain ledger accounts.
        /// </summary>
        protected const int Cheque = 1, Savings = 2, Sales = 40, Power = 41;
        /// <summary>Custom is the start data's tax group; the others are added here.</summary>
        protected const int CustomGroup = 1, ExemptGroup = 2, GstGroup = 3;
        /// <summary>
        /// The store's single settings row, which tests change directly (tax region, tax account,
        /// column flags).
        /// </summary>
        protected readonly DOApplicationSettingContext Settings;

        protected CashbookSession()
        {
            Settings = Server.Store.Table<DOApplicationSettingContext>().Single();
            Server.Store.Table<DOFinAccountGL>().AddRange(new[]
            {
                new DOFinAccountGL { AccountID = Cheque, AccountCode = "1000", Name = "Cheque", BankAccount = new DOFinBankAccount { AccountID = Cheque, BankAccountNumber = "12-3456-7890123-00" } },
                new DOFinAccountGL { AccountID = Savings, AccountCode = "1010", Name = "Savings", BankAccount = new DOFinBankAccount { AccountID = Savings } },
                new DOFinAccountGL { AccountID = Sales, AccountCode = "4000", Name = "Sales" },
                new DOFinAccountGL { AccountID = Power, AccountCode = "6100", Name = "Power" }
            });
            Server.Store.Table<DOFinTaxRegion>().Add(new DOFinTaxRegion { TaxRegionID = 1, TaxRegion = "New Zealand" });
            // Points the settings at the region added above; new lines take their tax region from
            // here.
            Settings.Financials_TaxRegion = 1;
            // The one 15% rate spans a wide date range. A later test dates a line on its DateFrom
            // day and shows that the line is still taxed.
            Server.Store.Table<DOFinTaxRate>().Add(new DOFinTaxRate
            {
                FinTaxRateID = 1, TaxRegionID = 1, Rate = 15, DateFrom = new DateTime(2000, 1, 1), DateTo = new DateTime(2099, 1, 1)
            });
            // Exempt has no rates, so it adds no tax. GST links to rate 1, so a GST line gains
            // 15%.
            Server.Store.Table<DOFinTaxGroup>().AddRange(new[]
            {
                new DOFinTaxGroup { TaxGroupID = ExemptGroup, TaxGroup = "Exempt", IsActive = true, TaxRates = new List<DOFinTaxGroupRate>() },
                new DOFinTaxGroup { TaxGroupID = GstGroup, TaxGroup = "GST", IsActive = true, TaxRates = new List<DOFinTaxGroupRate> { new DOFinTaxGroupRate { TaxGroupID = GstGroup, TaxRateID = 1 } } }
            });
        }

        /// <summary>
        /// A live view of the store table, so reads after a command see what the command saved.
        /// </summary>
        protected List<DOFinBankStatementTran> StatementTrans
        {
            get { return Server.Store.Table<DOFinBankStatementTran>(); }
        }

        protected List<DOFinBankStatementImportRule> Rules
        {
            get { return Server.Store.Table<DOFinBankStatementImportRule>(); }
        }

        /// <summary>The bank-reconciliation base as its screens start it: the bank accounts, the tax groups, the cheque account chosen.</summary>
        protected CbBankRecViewModelBase NewBankRec()
        {
            var vm = new CbBankRecViewModelBase();
            // The bank accounts are loaded first because CurrentBankAccount is picked from them
            // below. The first one is Cheque, which every new line then takes.
            vm.GetAllBankAccountsFromDatabase();
            vm.TaxGroupsAll = new ObservableCollection<DOFinTaxGroup>(Session.CurrentClientHelper.ClientFinancial.GetTaxGroups(false));
            vm.CurrentBankAccount = vm.BankAccounts.First();
            return vm;
        }

        /// <summary>
        /// Adds a line the way the add command does, then fills in the newest line. Credit is a
        /// deposit and debit a payment. Exempt is set so no tax is added unless a test picks
        /// another group.
        /// </summary>
        protected DOFinBankStatementTran Line(CbBankRecViewModelBase vm, int account, double credit, double debit, string payee)
        {
            vm.AddNewLineCommand.Execute(null);
            DOFinBankStatementTran line = vm.StatementLinesSource.Last();
            line.TransactionGLAccountID = account;
            line.Credit = credit;
            line.Debit = debit;
            line.Payee = payee;
            line.TaxGroupID = ExemptGroup;
            return line;
        }
    }

    public class BankReconciliationTests : CashbookSession
    {
        [Fact]
        public void AddNewLine_NeedsABankAccount_ThenAddsALineOfIt()
        {
            // A bare view model has no bank account, so the command refuses with a message and
            // adds nothing.
            var vm = new CbBankRecViewModelBase();
            Run(vm, vm.AddNewLineCommand);
            Assert.Equal("You must select a Bank Account.", MessageBox.Shown.Last());
            Assert.Empty(vm.StatementLinesSource);

            vm = NewBankRec();
            Run(vm, vm.AddNewLineCommand);
            // The new line takes the current bank account and the settings' tax region, and it
            // becomes the selected line.
            DOFinBankStatementTran line = vm.StatementLinesSource.Single();
            Assert.Equal(Cheque, line.GLBankAccountID);
            Assert.Equal("New Zealand", line.TaxRegion.TaxRegion);
            Assert.Same(line, vm.SelectedStatementLine);
        }

        [Fact]
        public void SaveStatement_KeepsTheLinesWithAnAmount()
        {
            var vm = NewBankRec();
            Line(vm, Sales, 250, 0, "Smith & Co");
            Line(vm, Power, 0, 80, "Meridian");
            // A third line with no amount; saving drops it, leaving two.
            vm.AddNewLineCommand.Execute(null);

            Run(vm, vm.SaveStatementCommand);

            Assert.Equal(new[] { 250d, 0d }, StatementTrans.Select(t => t.Credit));
            // The payee entered is saved as the line's Description; saved lines stay on the bank
            // account and unposted.
            Assert.Equal(new[] { "Smith & Co", "Meridian" }, StatementTrans.Select(t => t.Description));
            Assert.All(StatementTrans, t => Assert.Equal(Cheque, t.GLBankAccountID));
            Assert.All(StatementTrans, t => Assert.False(t.IsPosted));
        }

        [Fact]
        public void SaveStatement_RefusesANegativeDeposit()
        {
            var vm = NewBankRec();
            // A deposit below zero blocks the whole save: the message shows and the store stays
            // empty.
            Line(vm, Sales, -5, 0, "Refund");

            Run(vm, vm.SaveStatementCommand);

            Assert.Equal("Reconciliation cannot be saved. Deposit (Receipt) amount must not be less than 0.", MessageBox.Shown.Last());
            Assert.Empty(StatementTrans);
        }

        [Fact]
        public void SavedLines_TakeTheirTaxIn_AndATransferToABankAccountIsExempt()
        {
            var vm = NewBankRec();
            DOFinBankStatementTran power = Line(vm, Power, 0, 100, "Meridian");
            power.TaxGroupID = GstGroup;
            power.TaxMode = TaxModeType.EXLUSIVE;
            // Savings is a bank account, so a transfer to it is saved under the Exempt group even
            // though GST was chosen.
            DOFinBankStatementTran transfer = Line(vm, Savings, 0, 500, "Savings");
            transfer.TaxGroupID = GstGroup;

            Run(vm, vm.SaveStatementCommand);

            // Traced: 100 exclusive at 15% saves as 100 + 15 = 115, and the mode turns inclusive,
            // so the saved debit already holds the tax.
            Assert.Equal(115, StatementTrans[0].Debit);
            Assert.Equal(TaxModeType.INCLUSIVE, StatementTrans[0].TaxMode);
            Assert.Equal(ExemptGroup, StatementTrans[1].TaxGroupID);
        }

        [Fact]
        public void SavedLines_TakeTheTaxOfARateStartingOnTheirDate()
        {
            var vm = NewBankRec();
            DOFinBankStatementTran power = Line(vm, Power, 0, 100, "Meridian");
            power.TaxGroupID = GstGroup;
            power.TaxMode = TaxModeType.EXLUSIVE;
            // The line's date is the rate's DateFrom day, so the start day counts as inside the
            // rate: 100 still saves as 115.
            power.TransactionDate = new DateTime(2000, 1, 1);

            Run(vm, vm.SaveStatementCommand);

            Assert.Equal(115, StatementTrans[0].Debit);
        }

        [Fact]
        public void PostStatement_PostsTheLinesToTheLedger()
        {
            var vm = NewBankRec();
            Line(vm, Sales, 250, 0, "Smith & Co");

            Run(vm, vm.PostStatementCommand);

            // Posting also saves. The single line is now marked posted with audit number 1.
            DOFinBankStatementTran posted = StatementTrans.Single();
            Assert.True(posted.IsPosted);
            Assert.Equal(1, posted.TranAuditNum);
            var journals = Server.Store.Table<DOFinJournal>();
            // The receipt posts as a pair: the bank account up by 250 and the income account down
            // by 250, so the two amounts sum to zero.
            Assert.Equal(250, journals.Single(j => j.AccountID == Cheque).Amount);
            Assert.Equal(-250, journals.Single(j => j.AccountID == Sales).Amount);
        }

        [Fact]
        public void ClosingBalance_CountsOnlyTheReconciledLines()
        {
            var vm = NewBankRec();
            Line(vm, Sales, 50, 0, "A").IsReconciled = true;
            Line(vm, Power, 0, 20, "B").IsReconciled = true;
            Line(vm, Sales, 1000, 0, "C");

            // The calculation runs in the background, and AwaitBackground waits for it before the
            // asserts. The 100 passed in is the opening balance.
            AwaitBackground(() => vm.CalculateStatementClosingBalanceAsync(100));

            // Traced: 100 + 50 - 20 = 130. Line C's 1000 is not reconciled and is left out.
            // Variance also reads 130 with these inputs.
            Assert.Equal(130, vm.ClosingBalance);
            Assert.Equal(130, vm.Variance);
        }

        [Fact]
        public void SplitStatementLine_TakesAnAmountBelowTheLines()
        {
            // The split amount starts at zero, which validation rejects, so Save stays disabled.
            var vm = new CbSplitStatementLineViewModel { SelectedStatementLine = new DOFinBankStatementTran { Debit = 100 } };
            Assert.False(vm.SaveCommand.CanExecute(null));
            Assert.Equal("Split Amount must be greater than 0.", vm.SplitAmount.Error);

            vm.SplitAmount.DataValue = 100;
            // An amount equal to the line's 100 is also rejected, because it must be strictly
            // below.
            Assert.Equal("Split Amount must be less than original statement line value.", vm.SplitAmount.Error);

            vm.SplitAmount.DataValue = 40;
            Assert.True(vm.SaveCommand.CanExecute(null));
            // 40 lies between 0 and 100, so Save runs and the dialog closes with true.
            Assert.Equal(true, Run(vm, vm.SaveCommand));
        }

        /// <summary>A line of several accounts as the receipt and payment screens post it: one line of the total, its lines its children.</summary>
        private DOFinBankStatementTran Split(CbBankRecViewModelBase vm, params DOFinBankStatementTran[] lines)
        {
            // The children are taken out of the statement list, so only the total line is left
            // there to post.
            foreach (DOFinBankStatementTran line in lines)
                vm.StatementLinesSource.Remove(line);
            // The total is made for the current bank account. Its credit and debit are the
            // children's sums, and it is Exempt, which leaves any tax to the children.
            DOFinBankStatementTran total = Session.CurrentClientHelper.ClientFinancial.CreateBankStatementTran(vm.CurrentBankAccount);
            total.Credit = lines.Sum(l => l.Credit);
            total.Debit = lines.Sum(l => l.Debit);
            total.TaxGroupID = ExemptGroup;
            total.Children = lines.ToList();
            vm.StatementLinesSource.Add(total);
            return total;
        }

        [Fact]
        public void PostStatement_PostsAReceiptAndAPaymentByTheirLines_AndTheirTaxToTheTaxAccount()
        {
            // Account 50 becomes the tax account, so the tax part of GST lines is journalled
            // there.
            Server.Store.Table<DOFinAccountGL>().Add(new DOFinAccountGL { AccountID = 50, AccountCode = "2200", Name = "GST" });
            Settings.Financials_CtlLnkTaxExpense = 50;
            var vm = NewBankRec();
            // A receipt of 500 split as Sales 300 and Power 200, both credits.
            Split(vm, Line(vm, Sales, 300, 0, "Smith"), Line(vm, Power, 200, 0, "Smith"));
            // 230 in the GST group with the default tax mode. Posting splits it into 200 to Power
            // and 30 of tax (230 / 1.15 = 200).
            DOFinBankStatementTran gst = Line(vm, Power, 0, 230, "Meridian");
            gst.TaxGroupID = GstGroup;
            // An empty line with no account or amount, kept among the children to show that it
            // posts nothing.
            DOFinBankStatementTran blank = Line(vm, 0, 0, 0, string.Empty);
            // A payment of 1200 + 230 + 0 = 1430 out of the bank.
            Split(vm, Line(vm, Sales, 0, 1200, "Meridian"), gst, blank);

            Run(vm, vm.PostStatementCommand);

            var journals = Server.Store.Table<DOFinJournal>();
            // Per account in posting order: the bank gets +500 and -1430, Sales -300 then +1200,
            // and Power -200 then +200 (net of tax).
            Assert.Equal(new[] { 500d, -1430d }, journals.Where(j => j.AccountID == Cheque).Select(j => j.Amount));
            Assert.Equal(new[] { -300d, 1200d }, journals.Where(j => j.AccountID == Sales).Select(j => j.Amount));
            Assert.Equal(new[] { -200d, 200d }, journals.Where(j => j.AccountID == Power).Select(j => j.Amount));
            // The 30 of tax goes to account 50 as a debit.
            Assert.Equal(30, journals.Single(j => j.AccountID == 50).Debit);
            Assert.DoesNotContain(journals, j => j.Amount == 0);
            // Every journal from this one post shares audit number 1 and today's posted date.
            Assert.All(journals, j => Assert.Equal(new object[] { 1L, DateTime.Today }, new object[] { j.AuditNum, j.DatePosted.Date }));
            // Credit holds the size of the bank's outgoing amounts, so the -1430 reads as a 1430
            // credit.
            Assert.Equal(1430, journals.Where(j => j.AccountID == Cheque).Sum(j => j.Credit));
            // Read by posted date, the bank has two journals posted today.
            Assert.Equal(2, Session.CurrentClientHelper.ClientFinancial.GetAccountTransactionsByDatePosted(Cheque, DateTime.Today, DateTime.Today, false).Count);
        }

        /// <summary>The receipt and payment screens (their constructors use a Dispatcher overload Mono lacks: followed through the code) post
        /// a line of today's date split into lines of the date entered, through this command or, for a receipt to be banked, this call.</summary>
        [Fact]
        public void PostedSplitLines_JournalEachLineAtItsDate_AndTheReceiptIsBankedAtIt()
        {
            var vm = NewBankRec();
            DOFinBankStatementTran dec5 = Line(vm, Sales, 300, 0, "Smith"), dec7 = Line(vm, Power, 200, 0, "Smith");
            dec5.TransactionDate = new DateTime(2025, 12, 5);
            dec7.TransactionDate = new DateTime(2025, 12, 7);
            Split(vm, dec5, dec7);

            Run(vm, vm.PostStatementCommand);
            // Sorted by account (stably within each), the bank's two journals come first with the
            // children's days. Then come Sales on the first child's day and Power on the second's,
            // so each journal takes its own line's date.
            Assert.Equal(new[] { 5, 7, 5, 7 }, Server.Store.Table<DOFinJournal>().OrderBy(j => j.AccountID).Select(j => j.JournalDate.Day));

            DOFinBankStatementTran banked = Line(vm, Sales, 90, 0, "Jones");
            banked.TransactionDate = dec5.TransactionDate;
            // Banking a receipt through this client call writes one daily-banking row, dated at
            // the receipt child's date.
            Session.CurrentClientHelper.ClientFinancial.PostCashbookPaymentReceipt(new List<DOFinBankStatementTran> { Split(vm, banked) }, new DOFinPaymentReceiptPayee { GLBankAccountID = Cheque });
            Assert.Equal(dec5.TransactionDate, Server.Store.Table<DOFinDailyBanking>().Single().TransactionDate);
        }

        /// <summary>A split line as the receipt and payment screens post it (see above) is listed by the bank reconciliation up to its
        /// lines' date: GetStatementLinesSynchronous's call (the screen's constructor uses a Dispatcher overload Mono lacks).</summary>
        [Fact]
        public void PostedSplitLine_TakesItsLinesDate_OnTheBankReconciliation()
        {
            var vm = NewBankRec();
            DOFinBankStatementTran sales = Line(vm, Sales, 300, 0, "Smith"), power = Line(vm, Power, 200, 0, "Smith");
            // Both children share one date. The listing below, cut off two days later, shows the
            // posted total under that date.
            sales.TransactionDate = power.TransactionDate = new DateTime(2025, 12, 5);
            Split(vm, sales, power);

            Run(vm, vm.PostStatementCommand);

            var listed = Session.CurrentClientHelper.ClientFinancial.GetBankStatementCurrentByTransactionDateTo(vm.CurrentBankAccount, new DateTime(2025, 12, 7));
            Assert.Equal(new DateTime(2025, 12, 5), listed.Single().TransactionDate);
        }

        /// <summary>A receipt posted before the year, read as the opening-year screen reads it, at the branch it selects first (see LedgerTests).</summary>
        [Fact]
        public void PostedLines_BelongToTheDefaultBranch_WhereTheYearScreenReadsThem()
        {
            DOFinAccountGL cheque = Server.Store.Table<DOFinAccountGL>().Single(a => a.AccountID == Cheque);
            // The cheque account is made active and an asset account before posting; the
            // opening-balance read below lists it.
            cheque.IsActive = true;
            cheque.AccountTypeID = FinancialAccountType.Asset;
            var vm = NewBankRec();
            // Dated before the session's financial year, so the receipt lands in the opening
            // balance.
            Line(vm, Sales, 2460, 0, "Smith").TransactionDate = new DateTime(2026, 3, 15);

            Run(vm, vm.PostStatementCommand);

            // The posted line is given no branch, yet its balance is read at the first branch of
            // the list.
            int branchID = Session.CurrentClientHelper.ClientLookup.GetLookupExternalsCached(LookupExternal.BranchList, false)[0].LookupID;
            // Single shows that only the cheque account comes back, with 2460 as its opening
            // balance.
            Assert.Equal(2460, Session.CurrentClientHelper.ClientFinancial.GetOpeningBalanceFinancialAccounts(Settings.System_FinancialYear, branchID).Single().OpeningBalance);
        }

        /// <summary>The funds-transfer screen posts under a wait cursor (followed through the code): this is its call, the amount to left 0 between accounts of one currency.</summary>
        [Fact]
        public void PostFundsTransfer_DepositsTheAmountSent()
        {
            // A transfer of 400 from Cheque to Savings, with a zero second amount and empty text
            // fields.
            Session.CurrentClientHelper.ClientFinancial.PostFundsTransfer(DateTime.Today, Cheque, Savings, 400m, 0m, string.Empty, string.Empty);

            // The receiving account gets a deposit line and a +400 journal.
            Assert.Equal(400, StatementTrans.Single(t => t.GLBankAccountID == Savings).Credit);
            Assert.Equal(400, Server.Store.Table<DOFinJournal>().Single(j => j.AccountID == Savings).Amount);
        }

        [Fact]
        public void SaveStatement_KeepsALineOfTheStartCustomTaxGroup_AsEntered()
        {
            var vm = NewBankRec();
            DOFinBankStatementTran duty = Line(vm, Power, 0, 40, "Customs");
            // The start data's Custom group, taken from the view model's list rather than from the
            // constants.
            duty.TaxGroupID = vm.TaxGroups.Single(g => g.TaxGroup == "Custom").TaxGroupID;
            duty.TaxMode = TaxModeType.EXLUSIVE;

            Run(vm, vm.SaveStatementCommand);

            // Unlike GST, the Custom group leaves the 40 unchanged on save, though the mode still
            // becomes inclusive.
            Assert.Equal(new object[] { 40d, TaxModeType.INCLUSIVE }, new object[] { StatementTrans.Single().Debit, StatementTrans.Single().TaxMode });
        }
    }

    public class CashbookSetupTests : CashbookSession
    {
        [Fact]
        public void ManageCashbook_ChangesTheSettings_AndTellsTheBankReconciliation()
        {
            // Set in the store before the view model is built; the view model shows it at once.
            Settings.Cashbook_ShowRegionColumn = true;
            var vm = new ManageCashbookViewModel();
            Assert.True(vm.ShowRegionColumn);
            // The sink must exist before SaveChanges so that it hears the messages.
            var columns = new CashbookColumnsSink();

            vm.ShowRegionColumn = false;
            vm.ShowQuantityAndUnits = true;
            vm.SaveChanges();

            Assert.False(Session.CurrentApplicationSettingContext.Cashbook_ShowRegionColumn);
            Assert.True(Session.CurrentApplicationSettingContext.Cashbook_ShowQuantityAndUnits);
            // Heard in arrival order: the quantity message before the region one.
            Assert.Equal(new[] { "Cashbook.ShowHideQuantityColumns", "Cashbook.ShowHideTaxRegionColumns" }, columns.Heard);
        }

        [Fact]
        public void BankDepositChangeType_MovesTheReceiptToTheChosenMethodAndItsGroup()
        {
            var lookups = Server.Store.Table<DOLookupExternal>();
            // Each method's ParentID is its payment group. The direct-to-bank entry has none and
            // is left out of the list.
            lookups.Add(new DOLookupExternal { LookupID = 1, Collection = LookupExternal.BankingMethods, Description = "Cash", IsActive = true, ParentID = 10 });
            lookups.Add(new DOLookupExternal { LookupID = 2, Collection = LookupExternal.BankingMethods, Description = "Cheque", IsActive = true, ParentID = 11 });
            lookups.Add(new DOLookupExternal { LookupID = 3, Collection = LookupExternal.BankingMethods, Description = "** Direct to Bank **", IsActive = true });
            var receipt = new DOFinDailyBanking { PaymentMethod = 1, PaymentGroupID = 10 };
            var vm = new CbBankDepositChangeTypeViewModel { SelectedTransaction = receipt };

            Assert.Equal(new[] { "Cash", "Cheque" }, vm.PaymentMethods.Select(m => m.Description));
            // The receipt's method is Cash, so the other method is offered as the choice.
            Assert.Equal("Cheque", vm.SelectedPaymentMethod.Description);
            Assert.Equal("Cash", vm.OriginalMethod);
            Assert.True(vm.OkEnabled);

            Assert.Equal(true, Run(vm, vm.OKCommand));
            Assert.Equal(2, receipt.PaymentMethod);
            // OK stores the chosen method's ID and takes the payment group from its ParentID:
            // Cheque is method 2 under group 11.
            Assert.Equal(11, receipt.PaymentGroupID);
        }

        [Fact]
        public void GstSummaryAndDetail_FromTheRibbon_OpenTheCashbookGstReports()
        {
            var ribbon = new RibbonMenuViewModel();
            // Both ribbon commands open a report of the same type. A fresh sink per command keeps
            // each run's result apart.
            foreach (SimpleCommand<object, object> command in new[] { ribbon.GSTSummaryReportCommand, ribbon.GSTDetailReportCommand })
            {
                var reports = new ReportSink();
                Run(ribbon, command);
                Assert.Equal(ReportType.CashbookGST, reports.Type);
            }
        }
    }

    public class BankImportTests : CashbookSession
    {
        /// <summary>
        /// Adds a parent rule and a single child that takes 100% for the same account. Child IDs
        /// are the parent's plus 100 so they don't clash. A bank account of 0 makes the rule apply
        /// to all bank accounts.
        /// </summary>
        private DOFinBankStatementImportRule AddRule(int ruleID, int bankAccountID, string memo, int accountID)
        {
            var rule = new DOFinBankStatementImportRule
            {
                RuleID = ruleID, BankAccountID = bankAccountID, DisplayName = memo, Memo = memo, OtherParty = string.Empty,
                AccountID = accountID, ProcessType = CashbookImportAssignToType.GLAccount, IsActive = true
            };
            Rules.Add(rule);
            Rules.Add(new DOFinBankStatementImportRule { RuleID = ruleID + 100, ParentRuleID = ruleID, BankAccountID = bankAccountID, AccountID = accountID, Percentage = 100, IsActive = true });
            return rule;
        }

        private CbImportRulesViewModel NewRulesScreen()
        {
            return new CbImportRulesViewModel { DestinationBankAccount = Session.CurrentClientHelper.ClientFinancial.GetGLAccount(Cheque) };
        }

        [Fact]
        public void Rules_ListTheBankAccountsRulesAndThoseOfAllAccounts()
        {
            AddRule(1, Cheque, "MERIDIAN", Power);
            AddRule(2, Savings, "INTEREST", Sales);
            AddRule(3, 0, "EFTPOS", Sales);

            // Only the parent rules of Cheque and of all accounts are listed; the Savings rule and
            // the children are left out.
            Assert.Equal(new[] { 1, 3 }, NewRulesScreen().ImportRules.Select(r => r.RuleID));
        }

        [Fact]
        public void AddRule_SavesTheRuleAndItsShareOfTheAmount()
        {
            var vm = NewRulesScreen();
            var refreshed = new ImportRefreshSink();
            // Queued before the command: when AddRuleCommand shows the add/edit dialog, this
            // action fills it in and presses OK.
            Visualizer.Actions.Enqueue(state =>
            {
                var dialog = (CbImportAddEditRuleViewModel)state;
                dialog.RuleName.DataValue = "Power bill";
                dialog.Memo = "MERIDIAN";
                dialog.SelectedChildRule = dialog.ChildRules.Single();
                dialog.SelectedChildRule.AccountID = Power;
                Assert.True(dialog.OKCommand.CanExecute(null));
                Assert.Equal(true, Run(dialog, dialog.OKCommand));
            });

            Run(vm, vm.AddRuleCommand);

            // The parent is the row with ParentRuleID 0. It takes the screen's bank account and
            // the child's account.
            DOFinBankStatementImportRule rule = Rules.Single(r => r.ParentRuleID == 0);
            Assert.Equal(new object[] { "Power bill", "MERIDIAN", Cheque, Power }, new object[] { rule.DisplayName, rule.Memo, rule.BankAccountID, rule.AccountID });
            DOFinBankStatementImportRule share = Rules.Single(r => r.ParentRuleID == rule.RuleID);
            // The single child takes 100% and a copy of the parent's memo.
            Assert.Equal(new object[] { Power, 100d, "MERIDIAN" }, new object[] { share.AccountID, share.Percentage, share.Memo });
            Assert.Equal(new[] { rule.RuleID }, vm.ImportRules.Select(r => r.RuleID));
            // The screen sends a refresh message carrying true after the save.
            Assert.True(refreshed.Heard);
        }

        [Fact]
        public void AddRule_LikeAnotherOfTheAccount_IsRefused()
        {
            AddRule(1, Cheque, "MERIDIAN", Power);
            var vm = NewRulesScreen();
            Visualizer.Actions.Enqueue(state =>
            {
                var dialog = (CbImportAddEditRuleViewModel)state;
                dialog.RuleName.DataValue = "Power again";
                // The memo is in lower case, yet it still counts as the same as the existing
                // rule's, so the duplicate check ignores case.
                dialog.Memo = "meridian";
                dialog.ChildRules.Single().AccountID = Power;
            });

            Run(vm, vm.AddRuleCommand);

            Assert.Equal("A rule with the same memo and other party already exists for this bank account.", MessageBox.Shown.Last());
            // Only the original parent rule remains.
            Assert.Single(Rules, r => r.ParentRuleID == 0);
        }

        [Fact]
        public void EditRule_SavesTheChanges()
        {
            AddRule(1, Cheque, "MERIDIAN", Power);
            var vm = NewRulesScreen();
            vm.SelectedRule = vm.ImportRules.Single();
            Visualizer.Actions.Enqueue(state =>
            {
                var dialog = (CbImportAddEditRuleViewModel)state;
                // The dialog opens filled from the selected rule, with its account taken from the
                // child.
                Assert.Equal("MERIDIAN", dialog.Memo);
                Assert.Equal(Power, dialog.SelectedGLAccount.AccountID);
                dialog.OtherParty = "MERIDIAN ENERGY";
                dialog.ChildRules[0].AccountID = Sales;
                Run(dialog, dialog.OKCommand);
            });

            Run(vm, vm.EditRuleCommand);

            Assert.Equal("MERIDIAN ENERGY", Rules.Single(r => r.RuleID == 1).OtherParty);
            Assert.Equal(Sales, Rules.Single(r => r.ParentRuleID == 1).AccountID);
            // After the edit, the same rule stays selected.
            Assert.Equal(1, vm.SelectedRule.RuleID);
        }

        [Fact]
        public void DeleteRule_OfAllBankAccounts_SaysSoAndRemovesIt()
        {
            AddRule(3, 0, "EFTPOS", Sales);
            var vm = NewRulesScreen();
            vm.SelectedRule = vm.ImportRules.Single();

            Run(vm, vm.DeleteRuleCommand);

            // A rule of all bank accounts gets this extra warning; no answer is queued.
            Assert.Equal(string.Format("This rule is applied to all Bank Accounts.{0}Are you sure you want to delete it?", Environment.NewLine), MessageBox.Shown.Last());
            // Deleting flags the row rather than removing it from the store, and the list drops
            // it.
            Assert.True(Rules.Single(r => r.RuleID == 3).IsDeleted);
            Assert.Empty(vm.ImportRules);
        }

        [Fact]
        public void AddEditRule_NeedsAMemoOrOtherParty()
        {
            var vm = new CbImportAddEditRuleViewModel { CurrentRule = Session.CurrentClientHelper.ClientFinancial.CreateBankStatementImportRule() };

            // OK with neither a memo nor an other party gives no result and lists the problem in
            // one message.
            Assert.Null(Run(vm, vm.OKCommand));
            Assert.StartsWith("Please fix the following issues before saving:The memo or other party must be completed", MessageBox.Shown.Last());
        }

        [Fact]
        public void AddEditRule_SharesMustMakeUpTheWholeAmount_AndTheRuleAName()
        {
            var vm = new CbImportAddEditRuleViewModel { CurrentRule = Session.CurrentClientHelper.ClientFinancial.CreateBankStatementImportRule() };
            vm.RuleName.DataValue = "Split power";
            vm.ChildRules[0].AccountID = Power;
            // 60% alone falls short of the whole amount, so OK is disabled.
            vm.ChildRules[0].Percentage = 60;
            Assert.False(vm.OKCommand.CanExecute(null));

            vm.AddNewLineCommand.Execute(null);
            vm.ChildRules[1].AccountID = Sales;
            // 60 + 40 = 100, so OK is enabled.
            vm.ChildRules[1].Percentage = 40;
            Assert.True(vm.OKCommand.CanExecute(null));

            // Account 99 is not in the store, which disables OK again.
            vm.ChildRules[1].AccountID = 99;
            Assert.False(vm.OKCommand.CanExecute(null));

            vm.ChildRules[1].AccountID = Sales;
            // The shares are valid again, but an empty rule name disables OK.
            vm.RuleName.DataValue = string.Empty;
            Assert.False(vm.OKCommand.CanExecute(null));
        }

        [Fact]
        public void CodeTo_ClosesWithTheTransactionCodedToAnAccount()
        {
            var vm = new CbImportCodeToViewModel { CurrentTran = new DOFinBankStatementImport { Memo = "MERIDIAN", Amount = 80 } };
            // Coding to a ledger account is the default choice.
            Assert.True(vm.IsGLAccount);
            Assert.Equal(true, Run(vm, vm.OKCommand));
        }

        [Fact]
        public void SelectFileFormat_NeedsAFormat()
        {
            Assert.False(new CbImportSelectFileFormatViewModel().CanExecuteOK);
        }

        [Fact]
        public void ImportGeneral_ReadsAStatementFile_CodesByTheRuleAndTheUser_AndPostsTheLines()
        {
            AddRule(1, Cheque, "MERIDIAN", Power);
            string file = System.IO.Path.GetTempFileName();
            // A CSV file with a header and two rows: day-first dates, a negative amount for a
            // payment, and a quoted Particulars field holding a comma.
            System.IO.File.WriteAllText(file, "Date,Amount,Payee,Particulars,Reference\r\n15/06/2026,-80.00,Meridian Energy,MERIDIAN POWER,INV 42\r\n16/06/2026,250.00,Smith & Co,\"Invoice 7, paid\",7\r\n");
            var vm = new CbImportGeneralViewModel { DestinationBankAccount = Session.CurrentClientHelper.ClientFinancial.GetGLAccount(Cheque), _openFileService = new ChosenFile(file) };
            // Answers the file-format dialog that SelectFileCommand opens.
            Visualizer.Actions.Enqueue(state => ((CbImportSelectFileFormatViewModel)state).SelectedFileFormat = CashbookImportFileFormat.CSV);

            Run(vm, vm.SelectFileCommand);
            Assert.Equal(new[] { -80d, 250d }, vm.Transactions.Select(t => t.Amount));
            // The first row's particulars begin with the rule's memo, so it takes rule 1 and
            // Power. The second row matches nothing and stays uncoded.
            Assert.Equal(new[] { 1, 0 }, vm.Transactions.Select(t => t.RuleID));
            Assert.Equal(new[] { Power, 0 }, vm.Transactions.Select(t => t.AccountID));

            vm.SelectedTransaction = vm.Transactions[1];
            // The code-to dialog codes the selected second row to Sales.
            Visualizer.Actions.Enqueue(state => ((CbImportCodeToViewModel)state).SelectedGLAccount = Session.CurrentClientHelper.ClientFinancial.GetGLAccount(Sales));
            Run(vm, vm.CodeToCommand);
            Run(vm, vm.ImportCommand);

            Assert.Equal("2 transaction(s) imported.", MessageBox.Shown.Last());
            // Importing reports the count and empties the list.
            Assert.Empty(vm.Transactions);
            // The -80 becomes a debit of 80 on Power, with the payee and date read from the file.
            Assert.Equal(new object[] { 80d, Power, "Meridian Energy", new DateTime(2026, 6, 15) }, new object[] { StatementTrans[0].Debit, StatementTrans[0].TransactionGLAccountID, StatementTrans[0].Payee, StatementTrans[0].TransactionDate });
            // The quoted field keeps its comma.
            Assert.Equal(new object[] { 250d, Sales, "Invoice 7, paid" }, new object[] { StatementTrans[1].Credit, StatementTrans[1].TransactionGLAccountID, StatementTrans[1].Particulars });
            var journals = Server.Store.Table<DOFinJournal>();
            // Posted as Power +80 and Sales -250.
            Assert.Equal(new[] { 80d, -250d }, new[] { Power, Sales }.Select(a => journals.Single(j => j.AccountID == a).Amount));
        }

        [Fact]
        public void ImportGeneral_RefusesAFileWithoutAnAmount_AndASplitRuleSharesTheAmount()
        {
            Rules.Add(new DOFinBankStatementImportRule { RuleID = 1, BankAccountID = Cheque, DisplayName = "Split", Memo = "RENT", OtherParty = string.Empty, AccountID = Power, ProcessType = CashbookImportAssignToType.GLAccount, IsActive = true });
            Rules.Add(new DOFinBankStatementImportRule { RuleID = 2, ParentRuleID = 1, BankAccountID = Cheque, AccountID = Power, Percentage = 60, IsActive = true });
            Rules.Add(new DOFinBankStatementImportRule { RuleID = 3, ParentRuleID = 1, BankAccountID = Cheque, AccountID = Sales, Percentage = 40, IsActive = true });
            string file = System.IO.Path.GetTempFileName();
            // QIF records use D for the date and T for the amount, and ^ ends a record. Here T
            // holds 'abc', which is no amount, so reading refuses the file.
            System.IO.File.WriteAllText(file, "!Type:Bank\r\nD15/06/2026\r\nTabc\r\n^\r\n");
            var vm = new CbImportGeneralViewModel { DestinationBankAccount = Session.CurrentClientHelper.ClientFinancial.GetGLAccount(Cheque), _openFileService = new ChosenFile(file) };
            Visualizer.Actions.Enqueue(state => ((CbImportSelectFileFormatViewModel)state).SelectedFileFormat = CashbookImportFileFormat.QIF);
            Run(vm, vm.SelectFileCommand);
            Assert.Equal("'abc' is not an amount.", MessageBox.Shown.Last());

            // A valid record: -1000, a payee, and a memo starting with RENT, which matches the
            // split rule.
            System.IO.File.WriteAllText(file, "!Type:Bank\r\nD15/06/2026\r\nT-1000.00\r\nPLandlord\r\nMRENT JUNE\r\n^\r\n");
            // Each SelectFileCommand shows the format dialog again, so its answer is queued again.
            Visualizer.Actions.Enqueue(state => ((CbImportSelectFileFormatViewModel)state).SelectedFileFormat = CashbookImportFileFormat.QIF);
            Run(vm, vm.SelectFileCommand);
            // The sink is built before the detail command so that it catches the values sent.
            var detail = new StatementLineDetailSink();
            Run(vm, vm.StatementLineDetailCommand);
            // The second value is the statement line. Its children split the 1000 by the rule's
            // 60% and 40%, giving 600 and 400.
            Assert.Equal(new[] { 600d, 400d }, ((DOFinBankStatementTran)detail.Values[1]).Children.Select(c => c.Debit));
            Run(vm, vm.ImportCommand);

            var journals = Server.Store.Table<DOFinJournal>();
            // Bank -1000, Power +600 and Sales +400: each share posts as its own journal.
            Assert.Equal(new[] { -1000d, 600d, 400d }, new[] { Cheque, Power, Sales }.Select(a => journals.Single(j => j.AccountID == a).Amount));
        }
    }

    public class CashbookColumnsSink
    {
        /// <summary>
        /// Message keys in arrival order; the bool payload is ignored.
        /// </summary>
        public readonly List<string> Heard = new List<string>();

        public CashbookColumnsSink()
        {
            Mediator.Instance.Register(this);
        }

        [MediatorMessageSink("Cashbook.ShowHideQuantityColumns")]
        private void Quantity(bool dummy)
        {
            Heard.Add("Cashbook.ShowHideQuantityColumns");
        }

        [MediatorMessageSink("Cashbook.ShowHideTaxRegionColumns")]
        private void Region(bool dummy)
        {
            Heard.Add("Cashbook.ShowHideTaxRegionColumns");
        }
    }

    public class ImportRefreshSink
    {
        /// <summary>
        /// Stores the payload, so true means a refresh message carrying true arrived.
        /// </summary>
        public bool Heard;

        public ImportRefreshSink()
        {
            Mediator.Instance.Register(this);
        }

        [MediatorMessageSink("Cashbook.ImportBankTransRefreshGeneral")]
        private void Refresh(bool dummy)
        {
            Heard = dummy;
        }
    }

    public class StatementLineDetailSink
    {
        /// <summary>
        /// The last detail payload, null until one arrives.
        /// </summary>
        public object[] Values;

        public StatementLineDetailSink()
        {
            Mediator.Instance.Register(this);
        }

        [MediatorMessageSink("Cashbook.StatementLineDetail")]
        private void Detail(object[] values)
        {
            Values = values;
        }
    }
}
