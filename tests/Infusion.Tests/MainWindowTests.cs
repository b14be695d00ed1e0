using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text.RegularExpressions;
using Cinch;
using Infusion.CommonUtilities;
using Infusion.DataObjects.Financials;
using Infusion.DataObjects.Reporting;
using Infusion.ViewModels;
using Xunit;

namespace Infusion.Tests
{
    /// <summary>The ribbon: each of its commands sends the message that MainWindowViewModel sinks to open its screen.</summary>
    public class MainWindowTests : TestSession
    {
        private static readonly object[] SelectStaff = { ViewMode.Duplicate, LookupGridType.Staff };

        public static IEnumerable<object[]> RibbonJobs()
        {
            var jobs = new List<object[]>();
            Action<string, object, string, object> job = (command, parameter, message, payload) => jobs.Add(new[] { command, parameter, message, payload });
            foreach (var c in new[] { "AddStaff:Staff.AddMessage", "StaffSetup:Staff.SetupMessage", "AddFixedAsset:FixedAsset.AddMessage",
                "FixedAssetSetup:FixedAsset.SetupMessage", "ProcessDepreciation:FixedAsset.ProcessDepreciationMessage",
                "IncreaseValue:FixedAsset.IncreaseAssetValueMessage", "SellAsset:FixedAsset.SellFixedAssetMessage",
                "AdjustAsset:FixedAsset.AssetAdjustmentMessage", "ManageAssetJournals:FixedAsset.ManageJournalsMessage",
                "FixedAssetReconciliation:FixedAsset.ManageFixedAssetRecMessage", "SwapFixedAssetDepartment:FixedAsset.SwapDepartment",
                "ProductSetup:Products.SetupMessage", "CustomerSetup:Customers.SetupMessage", "Audit:Admin.AuditMessage",
                "UserManagement:Admin.UserManagementMessage", "LicenceManagement:Admin.LicenceManagementMessage",
                "CompanyManagement:Admin.CompanyManagementMessage", "CheckUpdates:Admin.CheckUpdatesMessage",
                "ConfigureUpdates:Admin.ConfigureUpdatesMessage", "UserPreferences:Admin.UserPreferencesSetupMessage",
                "PurgeData:Admin.PurgeDataMessage", "SystemSetup:Admin.SystemSetupMessage", "ReportEditor:Admin.ManageReportEditorMessage",
                "DataConverter:Admin.DataConverter", "EnterOpeningConversionBalances:Admin.EnterOpeningConversionBalances",
                "EnterOpeningYearBalances:Admin.EnterOpeningYearBalances", "QueuedEmails:Admin.QueuedEmailsMessage",
                "CloseFinancialYear:Financial.CloseFinancialYear", "ManageStandardNotes:Admin.ManageStandardNotesMessage",
                "ManageJournals:Financial.ManageJournalBatches", "ManageBudgets:Financial.ManageBudgets",
                "BalanceCashDrawer:Cashbook.SelectCashDrawer", "PrepareBankDeposit:Cashbook.PrepareBankDeposit",
                "FinancialSetup:Financial.SetupMessage", "FinForeignCurrencyRevaluation:Financial.ForeignCurrencyRevaluation",
                "FinChangeFinancialYearStartingMonth:Financial.ChangeFinancialYearStart", "BankRec:Cashbook.BankRec",
                "BankRecPayment:Cashbook.BankRecPayment", "BankRecReceipt:Cashbook.BankRecReceipt",
                "BankRecFundsTransfer:Cashbook.BankRecFundsTransfer", "ImportBankTrans:Cashbook.ImportBankTrans",
                "ReverseCashTrans:Cashbook.ReverseTransaction", "CashbookReprintReport:Cashbook.ReprintReports",
                "AddProduct:Products.AddProductMessage", "ProductsManualSale:Products.ManualSaleMessage",
                "ReceiveProducts:Products.ReceiveProductsMessage", "TransferProducts:Products.TransferProductsMessage",
                "WriteOffProducts:Products.WriteOffProductsMessage", "OrderProducts:Products.OrderProductsMessage",
                "SerialNumberHistory:Products.SerialHistoryMessage", "SearchBarcodes:Products.SearchBarcodesMessage",
                "AssembleKitset:Products.AssembleKitsetMessage", "DisassembleKitset:Products.DisassembleKitsetMessage",
                "ProductsStocktake:Products.StocktakeMessage", "ManagePricebooks:Products.ManagePricebooksMessage",
                "AddCustomer:Customers.AddCustomerMessage", "CustomerEnterInvoice:Customers.PendingInvoicesMessage",
                "CustomerPrepareQuote:Customers.PendingQuotesCustomerMessage", "PendingQuotes:Customers.PendingQuotesAllMessage ",
                "DeleteExpiredQuotes:Customers.DeleteExpiredQuotesMessage", "DuplicateQuote:Customers.DuplicateQuoteMessage",
                "CustomerManageInvoices:Customers.ManageInvoicesMessage", "CustomerManageBackorders:Customers.ManageBackordersMessage",
                "CustomerManagePayments:Customers.ManagePaymentsMessage", "PrintStatements:Customers.PrintStatementsMessage",
                "CustomerFinanceCharges:Customers_FinanceChargesMessage",
                "CustomerMatchInvoicesToCreditNotes:Customers_MatchInvoicesToCreditNotesMessage",
                "CustomerCreditManagement:Customers.CreditManagementMessage", "CustomerEnterAdjustment:Customers.EnterAdjustmentMessage",
                "CustomerElectronicMarketing:Customers.ElectronicMarketingMessage", "RestartApplication:Admin.Logout",
                "About:Common.AboutMessage", "LockCompany:Partner.LockCompany", "UnlockCompany:Partner.UnlockCompany",
                "CommandMode:Partner.CommandMode" })
            {
                string[] pair = c.Split(new[] { ':' }, 2);
                job(pair[0] + "Command", null, pair[1], null);
            }
            foreach (var c in new[] { "SearchStaff:Staff.SearchMessage", "SearchFixedAssets:FixedAsset.SearchMessage",
                "FinAccountSearchSimple2:Financial.AccountSearchSimple2", "ManageProducts:Products.ManageProductsMessage",
                "ManageCustomers:Customers.ManageCustomersMessage" })
            {
                string[] pair = c.Split(':');
                job(pair[0] + "Command", "true", pair[1], true);
            }
            foreach (var c in new[] { "DuplicateStaffMember", "ModifyStaff", "EnquiryStaff", "EnquiryFixedAsset", "ModifyFixedAsset",
                "DuplicateFixedAsset", "ProductEnquiry", "ModifyProduct", "DuplicateProduct" })
                job(c + "Command", null, "Common.SelectEntityViewMessage", null);
            foreach (var c in new[] { "ManageBackups:1", "ScheduleBackups:1", "CreateBackup:2", "LocalBackup:3", "RestoreBackup:4", "ServerFolder:5", "Rollback:6" })
                job(c.Split(':')[0] + "Command", null, "Admin.ManageBackupsMessage", int.Parse(c.Split(':')[1]));
            job("ManageImportCommand", null, "Admin.ManageImportExportMessage", true);
            job("ManageExportCommand", null, "Admin.ManageImportExportMessage", false);
            job("LoadReportViewCommand", ReportType.Staff, "Report.LoadReportViewMessage", ReportType.Staff);
            job("PrintBankRecCommand", null, "Report.LoadReportViewMessage", ReportType.BankRec);
            job("LabelScheduleCommand", ReportType.CustomerLabels, "Report.LoadLabelScheduleViewMessage", ReportType.CustomerLabels);
            job("CustomerPrintAddressLabelsCommand", ReportType.AddressLabels, "Report.LoadLabelScheduleViewMessage", ReportType.AddressLabels);
            job("LabelPrintCommand", ReportType.ProductLabels, "Report.LoadPrintLabelViewMessage", ReportType.ProductLabels);
            job("LoadLabelScheduleByNameCommand", "Labels.rpx", "Report.LoadLabelParameterViewMessage", "Labels.rpx");
            job("LoadReportParameterViewCommand", new DOReport { FileName = "Staff.rpx" }, "Report.LoadReportParameterViewMessage", null);
            return jobs;
        }

        [Theory]
        [MemberData(nameof(RibbonJobs))]
        public void RibbonCommand_SendsTheMessageThatTheMainWindowSinks(string command, object parameter, string message, object payload)
        {
            var ribbon = new RibbonMenuViewModel();
            var spy = new MessageSpy(message);

            Run(ribbon, (SimpleCommand<object, object>)typeof(RibbonMenuViewModel).GetProperty(command).GetValue(ribbon), parameter);

            Assert.Empty(MessageBox.Shown);
            Assert.True(spy.Received, command + " sent no " + message);
            if (payload != null)
                Assert.Equal(payload, spy.Payload);
            Assert.Contains(message, MainWindowSinks.Value);
        }

        [Fact]
        public void RibbonDialogs_OpenTheirScreenInTheGenericWindow()
        {
            var ribbon = new RibbonMenuViewModel();
            var dialogs = new Dictionary<string, Type>
            {
                { "CloseOffTaxCommand", typeof(CbCloseOffTaxViewModel) },
                { "ProductsRecostCalulatePricesCommand", typeof(ProductRecalculatePricesViewModel) },
                { "UpdatePromotionDatesCommand", typeof(ProductUpdatePromoDatesViewModel) },
                { "UpdatePricesCommand", typeof(ProductUpdatePricesViewModel) }
            };
            foreach (var dialog in dialogs)
                Run(ribbon, (SimpleCommand<object, object>)typeof(RibbonMenuViewModel).GetProperty(dialog.Key).GetValue(ribbon));

            Assert.Empty(MessageBox.Shown);
            Assert.Equal(dialogs.Values, Visualizer.Opened.Select(o => o.Value.GetType()));
            Assert.All(Visualizer.Opened, o => Assert.Equal("Common.GenericWindow", o.Key));
        }

        [Fact]
        public void CheckGLIntegrity_ShowsTheDaysWhoseJournalsDoNotBalance()
        {
            Server.Store.Table<DOFinAccountGL>().Add(new DOFinAccountGL { AccountID = 1 });
            var ledger = Server.Store.Table<DOFinJournal>();
            ledger.Add(new DOFinJournal { JournalID = 1, AccountID = 1, JournalDate = new DateTime(2026, 3, 1), Amount = 10 });
            ledger.Add(new DOFinJournal { JournalID = 2, AccountID = 1, JournalDate = new DateTime(2026, 3, 1), Amount = -10 });
            ledger.Add(new DOFinJournal { JournalID = 3, AccountID = 1, JournalDate = new DateTime(2026, 3, 2), Amount = 5 });
            var ribbon = new RibbonMenuViewModel();

            Run(ribbon, ribbon.CheckGLIntegrityCommand);

            var viewer = (ReportViewerViewModel)Visualizer.Opened.Single(o => o.Key == "Common.ReportViewerView").Value;
            Assert.Equal("GL Integrity Check", viewer.DisplayName);
            Assert.Equal("GL Integrity Check" + Environment.NewLine + "2026-03-02: journals out of balance by 5.00", viewer.ReportDocument.Pages.Single());
        }

        [Fact]
        public void FactoryDefaults_GoesNoFurtherThanTheLicence()
        {
            var ribbon = new RibbonMenuViewModel();

            Run(ribbon, ribbon.FactoryDefaultsCommand);

            Assert.StartsWith("FactoryDefaultsCommand Error:", MessageBox.Shown.Last());
        }

        [Fact]
        public void EditingMessages_BarTheRibbonsEditCommandsUntilTheEditEnds()
        {
            var ribbon = new RibbonMenuViewModel();
            Mediator.Instance.NotifyColleagues("Staff.EditingMessage", true);
            Mediator.Instance.NotifyColleagues("FixedAsset.EditingMessage", true);
            Mediator.Instance.NotifyColleagues("Products.EditingMessage", true);
            Assert.False(ribbon.ModifyStaffCommand.CanExecute(null));
            Assert.False(ribbon.ModifyFixedAssetCommand.CanExecute(null));
            Assert.False(ribbon.ModifyProductCommand.CanExecute(null));

            Mediator.Instance.NotifyColleagues("Staff.EditingMessage", false);
            Mediator.Instance.NotifyColleagues("Financial.AccountEditingMessage", false);
            Mediator.Instance.NotifyColleagues("Financial.JournalBatchEditingMessage ", false);
            Assert.True(ribbon.ModifyStaffCommand.CanExecute(null));
            Assert.True(ribbon.CanEditFinAccount);
            Assert.True(ribbon.CanEditJournalBatch);
        }

        [Fact]
        public void FavouriteReports_AreTheReportsOfTheTypeMarkedAsFavourites()
        {
            var reports = Server.Store.Table<DOReport>();
            reports.Add(new DOReport { ReportID = 1, ReportType = ReportType.StaffGeneral, IsFavourite = true });
            reports.Add(new DOReport { ReportID = 2, ReportType = ReportType.StaffGeneral });
            reports.Add(new DOReport { ReportID = 3, ReportType = ReportType.Asset, IsFavourite = true });
            var ribbon = new RibbonMenuViewModel();

            Assert.Equal(new[] { 1 }, ribbon.StaffFavouriteReports.Select(f => f.Report.ReportID));
            Assert.Equal(new[] { 3 }, ribbon.FixedAssetFavouriteReports.Select(f => f.Report.ReportID));

            reports.Single(r => r.ReportID == 2).IsFavourite = true;
            Mediator.Instance.NotifyColleagues("Report.RefreshFavouriteReportsMessage", ReportType.StaffGeneral);
            Assert.Equal(new[] { 1, 2 }, ribbon.StaffFavouriteReports.Select(f => f.Report.ReportID));
        }

        /// <summary>
        /// The messages MainWindowViewModel sinks: by reflection once it is in the build; until then, as its source
        /// (src/Infusion.Main/ViewModels/MainWindowViewModel.cs) names them.
        /// </summary>
        private static readonly Lazy<HashSet<string>> MainWindowSinks = new Lazy<HashSet<string>>(() =>
        {
            var sinks = new HashSet<string>(typeof(MainWindowViewModel).GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic)
                .SelectMany(m => m.GetCustomAttributes<MediatorMessageSinkAttribute>()).Select(a => a.Message));
            if (sinks.Count > 0)
                return sinks;
            string root = AppDomain.CurrentDomain.BaseDirectory;
            while (!File.Exists(Path.Combine(root, "Infusion.sln")))
                root = Path.GetDirectoryName(root.TrimEnd(Path.DirectorySeparatorChar));
            string source = File.ReadAllText(Path.Combine(root, "src", "Infusion.Main", "ViewModels", "MainWindowViewModel.cs"));
            return new HashSet<string>(Regex.Matches(source, "MediatorMessageSink(?:Attribute)?\\(\"([^\"]*)\"\\)").Cast<Match>().Select(m => m.Groups[1].Value));
        });

        /// <summary>Hears one message, whatever its parameter.</summary>
        private class MessageSpy
        {
            public bool Received;
            public object Payload;

            public MessageSpy(string message)
            {
                Type sinkType = typeof(Mediator).GetNestedType("Sink", BindingFlags.NonPublic);
                object sink = Activator.CreateInstance(sinkType, this, GetType().GetMethod("Hear", BindingFlags.Instance | BindingFlags.NonPublic));
                typeof(Mediator).GetMethod("Add", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(Mediator.Instance, new[] { message, sink });
            }

            private void Hear(object payload)
            {
                Received = true;
                Payload = payload;
            }
        }
    }
}
