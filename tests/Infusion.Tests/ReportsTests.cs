/*
 * Exercises the report screens and client calls against the session's in-memory store. It covers
 * parameter screens that preview, print, save and reset values, the report editor's custom copies
 * and their layout files, the reprint list, label scheduling, and the rows that particular reports
 * select. A preview opens a ReportViewerViewModel through Visualizer under the key
 * "Common.ReportViewerView". Its single page is text: a title line, then one line per parameter,
 * then one tab-separated line per row, which LastViewer, LastPage and Preview read back.
 * StoreReport and StoreCustomReport seed report definitions and layouts, and the sink classes at
 * the end register with the mediator to catch broadcast messages.
 */
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using System.Text;
using Cinch;
using Infusion.BFClient;
using Infusion.CommonUtilities;
using Infusion.DataObjects;
using Infusion.DataObjects.Financials;
using Infusion.DataObjects.FixedAsset;
using Infusion.DataObjects.Reporting;
using Infusion.ViewModels;
using Infusion.ViewModels.Helpers;
using Xunit;

namespace Infusion.Tests
{
    public class ReportsTests : TestSession
    {
        private ClientCommon Common
        {
            // Client calls for report lookups and for moving layout files to and from the server
            // side.
            get { return Session.CurrentClientHelper.ClientCommon; }
        }

        private DOReport StoreReport(int id, string fileName, string title, params DOReportParameter[] parameters)
        {
            // A report definition with the given parameters and a single parameter set, ID 1. The
            // save and reset tests hand that set list to the screen.
            var report = new DOReport
            {
                ReportID = id,
                FileName = fileName,
                DefaultTitle = title,
                Parameters = parameters.ToList(),
                ParameterSets = new List<DOParameterSet> { new DOParameterSet { ParameterSetID = 1 } }
            };
            Server.Store.Table<DOReport>().Add(report);
            return report;
        }

        private static DOReportParameter Parameter(string code, object value)
        {
            // IsValid is set so the preview accepts the parameter. A parameter built without it is
            // refused.
            return new DOReportParameter { Code = code, Value = value, IsValid = true };
        }

        /// <summary>The report viewer the last preview opened.</summary>
        private ReportViewerViewModel LastViewer()
        {
            // Uses Last because a test may preview several times, and only the latest viewer
            // matters.
            var opened = Visualizer.Opened.Last(o => o.Key == "Common.ReportViewerView");
            return (ReportViewerViewModel)opened.Value;
        }

        private DOCustomReport StoreCustomReport(DOReport report, string layout)
        {
            // The layout goes into a temporary server file as UTF-8 bytes, then an editable copy
            // of the report is saved with that file. The newest custom report row is the copy just
            // made.
            string serverFile = Common.CreateTemporaryFile();
            Common.SaveFileFromStreamAppend(new MemoryStream(Encoding.UTF8.GetBytes(layout)), string.Empty, serverFile);
            Common.SaveReportEditableCopyWithFile(report, false, serverFile, null);
            return Server.Store.Table<DOCustomReport>().Last();
        }

        private string Layout(DOCustomReport customReport)
        {
            // The stored size fixes how many bytes to request. They are read from offset 0 and
            // decoded back to text as UTF-8.
            var length = (int)Common.GetReportToEditFileSize(customReport);
            return Encoding.UTF8.GetString(Common.GetReportToEditFromStream(customReport, length, 0).ToArray());
        }

        [Fact]
        public void TransactionHistory_PreviewsTheJournalsOfTheAuditNumber_FromTheStartData()
        {
            var journals = Server.Store.Table<DOFinJournal>();
            // Journals 1 and 2 share audit number 42. Journal 3 has 43 and must not appear.
            journals.Add(new DOFinJournal { JournalID = 1, AuditNum = 42, AccountID = 3, JournalDate = new System.DateTime(2026, 7, 1), Debit = 10 });
            journals.Add(new DOFinJournal { JournalID = 2, AuditNum = 42, AccountID = 4, JournalDate = new System.DateTime(2026, 7, 1), Credit = 10 });
            journals.Add(new DOFinJournal { JournalID = 3, AuditNum = 43, AccountID = 3, JournalDate = new System.DateTime(2026, 7, 2), Debit = 5 });
            var vm = new TransactionHistoryViewModel { AuditNum = 42 };

            Run(vm, vm.RunReportCommand);

            var viewer = LastViewer();
            Assert.Equal("Transaction History", viewer.DisplayName);
            // The page lines are the title, the parameter line, and then one row per journal of
            // the audit number: audit number, date, account, debit and credit, each amount with
            // two decimals.
            Assert.Equal(new[] { "Transaction History", "AuditNum: 42", "42\t2026-07-01\t3\t10.00\t0.00", "42\t2026-07-01\t4\t0.00\t10.00" },
                viewer.ReportDocument.Pages.Single().Split(new[] { System.Environment.NewLine }, System.StringSplitOptions.None));
            // Nothing went to the message box.
            Assert.Empty(MessageBox.Shown);
        }

        [Fact]
        public void TransactionHistory_EachRunShowsOnlyItsOwnAuditNumber_TheCachedReportStaysClean()
        {
            var vm = new TransactionHistoryViewModel { AuditNum = 42 };
            Run(vm, vm.RunReportCommand);

            // The second run uses a different audit number. Its page must show only that number,
            // so the first run's value cannot linger on the report between runs.
            vm.AuditNum = 43;
            Run(vm, vm.RunReportCommand);

            string page = LastViewer().ReportDocument.Pages.Single();
            Assert.Contains("AuditNum: 43", page);
            Assert.DoesNotContain("AuditNum: 42", page);
        }

        [Fact]
        public void ReportParameters_PreviewRefusesAnInvalidParameter()
        {
            // The parameter is built without IsValid, so Preview stops at the validity check.
            var report = StoreReport(3, "Customer.Statement", "Statement", new DOReportParameter { Code = "Branch" });
            var vm = new ReportParameterViewModel { CurrentReport = report };

            Run(vm, vm.PreviewReportCommand);

            Assert.Equal("Please check all parameters are valid.", MessageBox.Shown.Single());
            // No viewer or other window opened.
            Assert.Empty(Visualizer.Opened);
        }

        [Fact]
        public void ReportParameters_PreviewOverNoRows_MarksTheReportAsHavingNoData()
        {
            var report = StoreReport(3, "Customer.Statement", "Statement");
            var rows = new DataTable();
            rows.Columns.Add("Customer");
            // The given DataTable supplies the preview's rows. With no rows, the report is marked
            // NoData.
            var vm = new ReportParameterViewModel { CurrentReport = report, SelectedDataSource = rows };

            Run(vm, vm.PreviewReportCommand);
            Assert.True(report.NoData);

            // Once a row is added, NoData clears and the row's value reaches the page.
            rows.Rows.Add("Acme Ltd");
            Run(vm, vm.PreviewReportCommand);
            Assert.False(report.NoData);
            Assert.Contains("Acme Ltd", LastViewer().ReportDocument.Pages.Single());
        }

        [Fact]
        public void ReportParameters_Print_RunsTheReportAndTellsItWasProcessed()
        {
            var report = StoreReport(3, "Customer.Statement", "Statement");
            // Created before the command so it is already registered when the processed message is
            // broadcast.
            var processed = new ProcessedSink();
            var vm = new ReportParameterViewModel { CurrentReport = report };

            Run(vm, vm.PrintCommand);

            // The sink received the very report object the screen held.
            Assert.Same(report, processed.Report);
            Assert.Empty(MessageBox.Shown);
        }

        [Fact]
        public void ReportParameters_Save_KeepsTheValuesUnderTheParameterSet()
        {
            var stored = StoreReport(3, "Customer.Statement", "Statement", Parameter("Branch", "All"));
            var vm = new ReportParameterViewModel
            {
                ParameterSets = new ObservableCollectionWrapper<DOParameterSet>(stored.ParameterSets),
                CurrentReport = Common.GetReport("Customer.Statement", 1, 1, ReportParameterDisplayType.Default)
            };
            // Changed on the screen only. Save stores it under the parameter set.
            vm.Parameters.Single().Value = "North";

            Run(vm, vm.SaveParametersCommand);

            Assert.Equal("Report parameters saved.", MessageBox.Shown.Single());
            var reopened = Common.GetReport("Customer.Statement", 1, 1, ReportParameterDisplayType.Default);
            Assert.Equal("North", reopened.Parameters.Single().Value);
            // Reopening the report gives the saved "North", while the report's own default, "All",
            // stays unchanged.
            Assert.Equal("All", stored.Parameters.Single().Value);
        }

        [Fact]
        public void ReportParameters_Delete_ResetsTheValuesToTheReportsDefaults()
        {
            var stored = StoreReport(3, "Customer.Statement", "Statement", Parameter("Branch", "All"));
            var vm = new ReportParameterViewModel
            {
                ParameterSets = new ObservableCollectionWrapper<DOParameterSet>(stored.ParameterSets),
                CurrentReport = Common.GetReport("Customer.Statement", 1, 1, ReportParameterDisplayType.Default)
            };
            vm.Parameters.Single().Value = "North";
            Run(vm, vm.SaveParametersCommand);

            // Reset after a save: both the screen's value and a fresh GetReport go back to the
            // default "All".
            Run(vm, vm.DeleteParametersCommand);

            Assert.Equal("Report parameters reset.", MessageBox.Shown.Last());
            Assert.Equal("All", vm.Parameters.Single().Value);
            Assert.Equal("All", Common.GetReport("Customer.Statement", 1, 1, ReportParameterDisplayType.Default).Parameters.Single().Value);
        }

        [Fact]
        public void ManageReportEditor_CopyToCompany_MakesAnEditableCopyOfTheSelectedReport()
        {
            var report = StoreReport(5, "Customer.Statement", "Statement");
            var vm = new ManageReportEditorViewModel();
            // Disabled until a standard report is selected.
            Assert.False(vm.CopyToCompanyCommand.CanExecute(null));
            vm.SelectedStandardReport = vm.StandardReports.Single(r => r.ReportID == 5);

            Run(vm, vm.CopyToCompanyCommand);

            var copy = Server.Store.Table<DOCustomReport>().Single();
            // The copy points at report 5, is not common, and takes the report's default title as
            // its name. The editor's list holds it.
            Assert.Equal(report.ReportID, copy.ParentReport.ReportID);
            Assert.False(copy.IsCommon);
            Assert.Equal("Statement", copy.DisplayName);
            Assert.Equal(copy.CustomReportID, vm.EditedReports.Single().CustomReportID);
        }

        [Fact]
        public void ManageReportEditor_AddExisting_StoresTheLayoutFileAgainstItsStandardReport()
        {
            StoreReport(5, "Customer.Statement", "Statement");
            // A fresh random directory holds the file. Its name, "Customer.Statement.rpx", is what
            // matches it to report 5's FileName.
            string file = Path.Combine(Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), Path.GetRandomFileName())).FullName, "Customer.Statement.rpx");
            File.WriteAllText(file, "<layout/>");
            // ChosenFile replaces the open dialog and returns this path.
            var vm = new ManageReportEditorViewModel { _openFileService = new ChosenFile(file) };

            Run(vm, vm.AddExistingCommand);

            var copy = vm.EditedReports.Single();
            Assert.Equal(5, copy.ParentReport.ReportID);
            // The file's text is what the new custom report stores as its layout.
            Assert.Equal("<layout/>", Layout(copy));
        }

        [Fact]
        public void ManageReportEditor_AddExisting_NeedsAStandardReportOfTheFilesName()
        {
            StoreReport(5, "Customer.Statement", "Statement");
            // No stored report has the file name "Customer.Invoice", so nothing is matched.
            string file = Path.Combine(Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), Path.GetRandomFileName())).FullName, "Customer.Invoice.rpx");
            File.WriteAllText(file, "<layout/>");
            var vm = new ManageReportEditorViewModel { _openFileService = new ChosenFile(file) };

            Run(vm, vm.AddExistingCommand);

            Assert.Equal("Could not find a standard report to match with.", MessageBox.Shown.Single());
            // The message is shown and no custom report is stored.
            Assert.Empty(Server.Store.Table<DOCustomReport>());
        }

        [Fact]
        public void ManageReportEditor_Edit_OpensTheEditorOnTheReportsLayout()
        {
            StoreCustomReport(StoreReport(5, "Customer.Statement", "Statement"), "<layout/>");
            var vm = new ManageReportEditorViewModel();
            vm.SelectedEditedReport = vm.EditedReports.Single();

            Run(vm, vm.EditReportCommand);

            var opened = Visualizer.Opened.Single();
            Assert.Equal("Common.ReportEditorView", opened.Key);
            var editor = (ReportEditorViewModel)opened.Value;
            // The editor's title ends with the report's display name, and its stream holds the
            // stored layout unchanged.
            Assert.Equal("Infusion 10 - Report Editor - Statement", editor.DisplayName);
            Assert.Equal("<layout/>", Encoding.UTF8.GetString(editor.ReportMS.ToArray()));
        }

        [Fact]
        public void ManageReportEditor_Edit_HandsTheEditorTheWholeOfALayoutLongerThanAChunk()
        {
            // The layout is 8 + 1,500,000 + 9 = 1,500,017 ASCII characters, so as many UTF-8
            // bytes. Per the test's name this is more than one chunk, and the equality below
            // checks that every byte arrives.
            string layout = "<layout>" + new string('x', 1500000) + "</layout>";
            StoreCustomReport(StoreReport(5, "Customer.Statement", "Statement"), layout);
            var vm = new ManageReportEditorViewModel();
            vm.SelectedEditedReport = vm.EditedReports.Single();

            Run(vm, vm.EditReportCommand);

            var editor = (ReportEditorViewModel)Visualizer.Opened.Single().Value;
            Assert.Equal(layout, Encoding.UTF8.GetString(editor.ReportMS.ToArray()));
        }

        [Fact]
        public void ManageReportEditor_Delete_RemovesTheCustomReport()
        {
            StoreCustomReport(StoreReport(5, "Customer.Statement", "Statement"), "<layout/>");
            var vm = new ManageReportEditorViewModel();
            vm.SelectedEditedReport = vm.EditedReports.Single();

            // No answer is queued for the confirmation. The custom report is then removed from
            // both the store and the screen's list.
            Run(vm, vm.DeleteReportCommand);

            Assert.Equal("Are you sure you wish to delete this custom report?", MessageBox.Shown.Single());
            Assert.Empty(Server.Store.Table<DOCustomReport>());
            Assert.Empty(vm.EditedReports);
        }

        [Fact]
        public void ReportEditor_Save_StoresTheEditedLayout()
        {
            var customReport = StoreCustomReport(StoreReport(5, "Customer.Statement", "Statement"), "<layout/>");
            // The editor is built on an existing custom report, with a changed layout in its
            // stream.
            var vm = new ReportEditorViewModel
            {
                SelectedReport = customReport,
                ReportMS = new MemoryStream(Encoding.UTF8.GetBytes("<layout edited=\"true\"/>"))
            };

            Run(vm, vm.SaveReportCommand);

            // Save overwrites that report's layout in place; the single-row check shows no second
            // copy was added.
            Assert.Equal("<layout edited=\"true\"/>", Layout(customReport));
            Assert.Single(Server.Store.Table<DOCustomReport>());
        }

        [Fact]
        public void CbReprintReport_SendsTheSelectedReportToBeReprinted()
        {
            // Two reprint rows are stored; the second is selected below.
            Server.Store.Table<DOFinReprintReport>().Add(new DOFinReprintReport());
            Server.Store.Table<DOFinReprintReport>().Add(new DOFinReprintReport());
            var reprinted = new ReprintSink();
            var vm = new CbReprintReportViewModel();
            // Disabled until a report is selected.
            Assert.False(vm.ReprintCommand.CanExecute(null));
            vm.SelectedReport = vm.Reports[1];

            Run(vm, vm.ReprintCommand);

            // The main window's sink gets the selected object with IsReprint set, yet the stored
            // row keeps false. So the screen's list holds its own objects, not the store's.
            Assert.Same(vm.Reports[1], reprinted.Report);
            Assert.True(reprinted.Report.IsReprint);
            Assert.False(Server.Store.Table<DOFinReprintReport>()[1].IsReprint);
        }

        [Fact]
        public void AssetLabelQuickPrint_NeedsAQuantity_AndAsksBeforeMoreThan25Labels()
        {
            var vm = new AssetLabelQuickPrintViewModel(new DOFixedAssetResult { AssetCode = "A100" });
            // A quantity of zero disables printing.
            vm.LabelQuantity.DataValue = 0;
            Assert.False(vm.PrintLabelCommand.CanExecute(null));

            // 30 is above 25, so printing asks first. Answering No makes the command return null.
            vm.LabelQuantity.DataValue = 30;
            MessageBox.Answers.Enqueue(CustomDialogResults.No);
            Assert.Null(Run(vm, vm.PrintLabelCommand));

            Assert.Equal("Are you sure you want to print 30 labels?", MessageBox.Shown.Single());
        }

        [Fact]
        public void FixedAssetLabels_SetQuantity_SaysNoAssetsAreLoaded()
        {
            var vm = new FixedAssetLabelViewModel();

            // With no assets loaded, setting a quantity of 2 only shows the message.
            Run(vm, vm.SetQuantityCommand, 2);

            Assert.Equal("Unable to apply quantity as no Fixed Assets were loaded under the specified parameters.", MessageBox.Shown.Last());
            vm.Dispose();
        }

        [Fact]
        public void CustomerLabels_PrintNeedsALabelLayout()
        {
            var vm = new CustomerLabelViewModel();
            // The screen starts on the layout whose CustomField1 is "Customer.Label", so printing
            // is allowed. Clearing the layout disables Print.
            Assert.Equal("Customer.Label", vm.SelectedLabelLayout.CustomField1);
            Assert.True(vm.PrintCommand.CanExecute(null));

            vm.SelectedLabelLayout = null;
            Assert.False(vm.PrintCommand.CanExecute(null));
        }

        private string[] LastPage()
        {
            // Splits on Environment.NewLine and keeps empty entries, so empty lines keep their
            // place.
            return LastViewer().ReportDocument.Pages.Single().Split(new[] { System.Environment.NewLine }, System.StringSplitOptions.None);
        }

        [Fact]
        public void ReportParameters_Preview_ListsTheStoreRecordsItsParametersSelect_InTheEditedLayout()
        {
            var customers = Server.Store.Table<Infusion.DataObjects.Customers.DOCustomer>();
            customers.Add(new Infusion.DataObjects.Customers.DOCustomer { CustomerID = 1, CustomerCode = "ACME", CustomerDisplayName = "Acme Ltd", CurrentBalance = 120 });
            customers.Add(new Infusion.DataObjects.Customers.DOCustomer { CustomerID = 2, CustomerCode = "BOLT", CustomerDisplayName = "Bolt Co" });
            customers.Add(new Infusion.DataObjects.Customers.DOCustomer { CustomerID = 3, CustomerCode = "ZED", CustomerDisplayName = "Zed" });
            // Customer.List is already in the session's store; it is not added here.
            var vm = new ReportParameterViewModel { CurrentReport = Common.GetReport("Customer.List", 1, 1, ReportParameterDisplayType.Default) };
            var code = vm.Parameters.Single(p => p.Code == "CustomerCode");
            // A CustomerCode range from A to C selects ACME and BOLT. ZED is beyond C.
            code.RangeValueFrom = "A";
            code.RangeValueTo = "C";

            Run(vm, vm.PreviewReportCommand);
            // The parameter line shows the range as "A - C". Balances print with two decimals,
            // 0.00 where none was set.
            Assert.Equal(new[] { "Customer List", "CustomerCode: A - C", "ACME\tAcme Ltd\t120.00", "BOLT\tBolt Co\t0.00" }, LastPage());

            // A custom layout with one text box bound to CustomerDisplayName. The same rows now
            // print only that field, after the title and parameter lines.
            StoreCustomReport(Server.Store.Table<DOReport>().Single(r => r.FileName == "Customer.List"), "<TextBox DataField=\"CustomerDisplayName\"/>");
            Run(vm, vm.PreviewReportCommand);
            Assert.Equal(new[] { "Acme Ltd", "Bolt Co" }, LastPage().Skip(2));

            // No code falls in this range, so the page ends with "No Data" and the report is
            // marked NoData.
            code.RangeValueFrom = "X";
            code.RangeValueTo = "Y";
            Run(vm, vm.PreviewReportCommand);
            Assert.Equal("No Data", LastPage().Last());
            Assert.True(vm.CurrentReport.NoData);
        }

        [Fact]
        public void LabelReports_ListTheRecordsWithLabelsToPrint()
        {
            var products = Server.Store.Table<Infusion.DataObjects.Products.DOProduct>();
            // P1 has 2 labels to print. P2 is on hold and P3 has no label quantity, so only P1 is
            // listed, as code, description and count.
            products.Add(new Infusion.DataObjects.Products.DOProduct { ProductCode = "P1", Description = "Bolt", LabelQuantity = new DOLabelQuantity { Quantity = 2 } });
            products.Add(new Infusion.DataObjects.Products.DOProduct { ProductCode = "P2", Description = "Nut", LabelQuantity = new DOLabelQuantity { Quantity = 3, OnHold = true } });
            products.Add(new Infusion.DataObjects.Products.DOProduct { ProductCode = "P3", Description = "Washer" });
            var vm = new ReportParameterViewModel { CurrentReport = Common.GetReport("Product.Labels", 1, 1, ReportParameterDisplayType.Label) };

            Run(vm, vm.PreviewReportCommand);

            Assert.Equal(new[] { "P1\tBolt\t2" }, LastPage().Skip(2));
        }

        /// <summary>What the label screens' Schedule does (run again by their Preview and Print Labels): add each row's
        /// number to add to its quantity, unless on hold, save the rows and reload them.</summary>
        private static void Schedule<T>(System.Func<List<T>> load, System.Func<T, DOLabelQuantity> labels, System.Func<T, int> toAdd, System.Action<List<T>> save)
        {
            // Rows on hold are skipped. Every row, changed or not, is then saved.
            List<T> rows = load();
            foreach (T row in rows.Where(r => !labels(r).OnHold))
                labels(row).Quantity += toAdd(row);
            save(rows);
        }

        [Fact]
        public void CustomerLabels_ScheduledThenPreviewed_AddTheQuantityOnce_ThePageListsTheLabelledCustomers()
        {
            var customers = Server.Store.Table<Infusion.DataObjects.Customers.DOCustomer>();
            customers.Add(new Infusion.DataObjects.Customers.DOCustomer { CustomerID = 1, CustomerCode = "ACME", CustomerDisplayName = "Acme Ltd" });
            customers.Add(new Infusion.DataObjects.Customers.DOCustomer { CustomerID = 2, CustomerCode = "BOLT", CustomerDisplayName = "Bolt Co", LabelQuantity = new DOLabelQuantity { Quantity = 1, OnHold = true } });
            var client = Session.CurrentClientHelper.ClientCustomers;
            // ACME has no label quantity stored, yet Schedule reads one from it, so the label list
            // gives every customer one.
            var shown = client.GetCustomerLabels(new List<DOReportParameter>());
            shown.ForEach(c => c.LabelQuantityToAdd = 3);

            // The first pass runs on the rows the screen shows. ACME goes from nothing to 3; BOLT
            // is on hold and stays at 1.
            Schedule(() => shown, c => c.LabelQuantity, c => c.LabelQuantityToAdd, client.SaveCustomerLabels);
            // The second pass runs on a fresh load, as Preview runs Schedule again. The reloaded
            // rows add nothing and the quantity stays 3 rather than 6, so the number to add does
            // not survive the save.
            Schedule(() => client.GetCustomerLabels(new List<DOReportParameter>()), c => c.LabelQuantity, c => c.LabelQuantityToAdd, client.SaveCustomerLabels);

            var vm = new ReportParameterViewModel { CurrentReport = Common.GetReport("Customer.AddressLabels", 1, 1, ReportParameterDisplayType.Label) };
            Run(vm, vm.PreviewReportCommand);
            // BOLT, on hold, is left off the label page.
            Assert.Equal(new[] { "ACME\tAcme Ltd\t3" }, LastPage().Skip(2));
        }

        [Fact]
        public void ProductLabels_ScheduledThenPreviewed_AddTheQuantityOnce()
        {
            var products = Server.Store.Table<Infusion.DataObjects.Products.DOProduct>();
            products.Add(new Infusion.DataObjects.Products.DOProduct { ProductID = 1, ProductCode = "P1", Description = "Bolt" });
            products.Add(new Infusion.DataObjects.Products.DOProduct { ProductID = 2, ProductCode = "P2", Description = "Nut", LabelQuantity = new DOLabelQuantity { Quantity = 1, OnHold = true } });
            var client = Session.CurrentClientHelper.ClientProducts;
            var shown = client.GetProductLabels(new List<DOReportParameter>());
            shown.ForEach(p => p.LabelQuantityToAdd = 2);

            // The same two passes for products: P1 ends at 2, not 4.
            Schedule(() => shown, p => p.LabelQuantity, p => p.LabelQuantityToAdd, client.SaveProductLabels);
            Schedule(() => client.GetProductLabels(new List<DOReportParameter>()), p => p.LabelQuantity, p => p.LabelQuantityToAdd, client.SaveProductLabels);

            var vm = new ReportParameterViewModel { CurrentReport = Common.GetReport("Product.Labels", 1, 1, ReportParameterDisplayType.Label) };
            Run(vm, vm.PreviewReportCommand);
            // The held P2 is not listed.
            Assert.Equal(new[] { "P1\tBolt\t2" }, LastPage().Skip(2));
        }

        [Fact]
        public void FixedAssetLabels_AQuantityReachesTheStoreWhenScheduled()
        {
            Server.Store.Table<DOFixedAsset>().Add(new DOFixedAsset { AssetID = 1, AssetCode = "A1", Description = "Van" });
            Server.Store.Table<DOFixedAsset>().Add(new DOFixedAsset { AssetID = 2, AssetCode = "A2", Description = "Lathe" });
            var client = Session.CurrentClientHelper.ClientFixedAsset;
            var shown = client.GetFixedAssetLabels(new List<DOReportParameter>());
            // Only the loaded list changes. A fresh load still shows 0 for both assets until the
            // list is saved.
            shown[1].LabelQuantity.Quantity = 4;
            Assert.All(client.GetFixedAssetLabels(new List<DOReportParameter>()), a => Assert.Equal(0, a.LabelQuantity.Quantity));

            // After saving, only A2 has labels to print, with its count of 4.
            client.SaveFixedAssetLabels(shown);

            var vm = new ReportParameterViewModel { CurrentReport = Common.GetReport("FixedAsset.Labels", 1, 1, ReportParameterDisplayType.Label) };
            Run(vm, vm.PreviewReportCommand);
            Assert.Equal(new[] { "A2\tLathe\t4" }, LastPage().Skip(2));
        }

        /// <summary>Previews the report with the parameter values a screen sets (the screens' ReportViewModel is WPF's).</summary>
        private string[] Preview(string fileName, params DOReportParameter[] values)
        {
            // Each given parameter's value, range bounds and date are copied onto the screen
            // parameter with the same code. Single throws if the report has no such code.
            var vm = new ReportParameterViewModel { CurrentReport = Common.GetReport(fileName, 1, 1, ReportParameterDisplayType.Default) };
            foreach (var value in values)
            {
                var parameter = vm.Parameters.Single(p => p.Code == value.Code);
                parameter.Value = value.Value;
                parameter.RangeValueFrom = value.RangeValueFrom;
                parameter.RangeValueTo = value.RangeValueTo;
                parameter.DateTimeValue = value.DateTimeValue;
            }
            Run(vm, vm.PreviewReportCommand);
            // Skips the title and one line per screen parameter, leaving only the rows. For
            // example, a report with three parameters drops four lines.
            return LastPage().Skip(1 + vm.Parameters.Count).ToArray();
        }

        [Fact]
        public void JournalBatchReport_ListsTheBatchTheScreenNames()
        {
            Server.Store.Table<DOFinJournalBatch>().Add(new DOFinJournalBatch { FinJournalBatchID = 1, BatchCode = "B1", Debit = 5, Credit = 5 });
            Server.Store.Table<DOFinJournalBatch>().Add(new DOFinJournalBatch { FinJournalBatchID = 2, BatchCode = "B2", Debit = 8, Credit = 8 });

            // EntityCode B2 selects that batch only, printed as code, debit and credit.
            Assert.Equal(new[] { "B2\t8.00\t8.00" }, Preview("Financial.JournalBatch", Parameter("EntityCode", "B2")));
        }

        [Fact]
        public void GstReports_ShowEachBankLinesGst()
        {
            // One 15% rate, valid over a span wide enough to cover the line, in tax group 3.
            Server.Store.Table<DOFinTaxRate>().Add(new DOFinTaxRate { FinTaxRateID = 1, Rate = 15, DateFrom = new System.DateTime(2000, 1, 1), DateTo = new System.DateTime(2099, 1, 1) });
            Server.Store.Table<DOFinTaxGroup>().Add(new DOFinTaxGroup { TaxGroupID = 3, TaxGroup = "GST", TaxRates = new List<DOFinTaxGroupRate> { new DOFinTaxGroupRate { TaxRateID = 1 } } });
            Server.Store.Table<DOFinBankStatementTran>().Add(new DOFinBankStatementTran
            {
                TransactionDate = new System.DateTime(2026, 7, 1), Reference = "INV 42", Payee = "Meridian", Debit = 115, TaxGroupID = 3, TaxMode = TaxModeType.INCLUSIVE
            });

            // A tax-inclusive debit of 115 at 15% carries 115 × 15 / 115 = 15 of GST. Both reports
            // print the line as date, reference, payee, debit, credit and GST.
            foreach (string report in new[] { "Cashbook.GSTSummary", "Cashbook.GSTDetail" })
                Assert.Equal(new[] { "2026-07-01\tINV 42\tMeridian\t115.00\t0.00\t15.00" }, Preview(report));
        }

        /// <remarks>The receipt and bank deposit screens cannot be built under Mono (Dispatcher.BeginInvoke): this posts a cash
        /// receipt through the receipt screen's call and banks it through the call the deposit's Close Off makes.</remarks>
        [Fact]
        public void GstReports_ShowTheGstOfTheCashReceiptsADepositBanked()
        {
            Server.Store.Table<DOFinTaxRate>().Add(new DOFinTaxRate { FinTaxRateID = 1, Rate = 15, DateFrom = new System.DateTime(2000, 1, 1), DateTo = new System.DateTime(2099, 1, 1) });
            Server.Store.Table<DOFinTaxGroup>().Add(new DOFinTaxGroup { TaxGroupID = 3, TaxGroup = "GST", TaxRates = new List<DOFinTaxGroupRate> { new DOFinTaxGroupRate { TaxRateID = 1 } } });
            Server.Store.Table<Infusion.DataObjects.Transient.DOApplicationSettingContext>().Single().Financials_CtlLnkTaxIncome = 50;
            var financial = Session.CurrentClientHelper.ClientFinancial;
            var receipt = new DOFinBankStatementTran { GLBankAccountID = 5, TransactionGLAccountID = 40, TransactionDate = new System.DateTime(2026, 7, 1), Credit = 115, TaxGroupID = 3, TaxMode = TaxModeType.INCLUSIVE };
            // Posts a 115 tax-inclusive cash receipt into bank account 5 through the receipt
            // screen's call.
            financial.PostCashbookPaymentReceipt(new List<DOFinBankStatementTran> { receipt }, new DOFinPaymentReceiptPayee { GLBankAccountID = 5 });
            // Banks it on the next day under the deposit reference DEP1.
            financial.CloseDailyBankings(new System.DateTime(2026, 7, 2), "DEP1", financial.GetDailyBankings(5, 0), new DOFinAccountGL { AccountID = 5 });

            // The summary holds only the deposit's line: a credit of 115 carrying GST of -15, with
            // no separate line for the receipt.
            Assert.Equal(new[] { "2026-07-02\tDEP1\tBank Deposit\t0.00\t115.00\t-15.00" }, Preview("Cashbook.GSTSummary"));
        }

        [Fact]
        public void CustomerLabelReport_ListsTheCustomersOfTheCustomerTypeMarketingTypeAndGroupsChosen_TypeAllListsEveryType()
        {
            var customers = Server.Store.Table<Infusion.DataObjects.Customers.DOCustomer>();
            customers.Add(new Infusion.DataObjects.Customers.DOCustomer { CustomerID = 1, CustomerCode = "ACME", CustomerTypeID = 900, MarketingTypeID = 321, CustomerGroupID = 3 });
            customers.Add(new Infusion.DataObjects.Customers.DOCustomer { CustomerID = 2, CustomerCode = "BOLT", CustomerTypeID = 901, MarketingTypeID = 321, CustomerGroupID = 3 });
            customers.Add(new Infusion.DataObjects.Customers.DOCustomer { CustomerID = 3, CustomerCode = "COG", CustomerTypeID = 900, MarketingTypeID = 322, CustomerGroupID = 3 });
            customers.Add(new Infusion.DataObjects.Customers.DOCustomer { CustomerID = 4, CustomerCode = "DOT", CustomerTypeID = 900, MarketingTypeID = 321, CustomerGroupID = 12 });
            // Customer groups from 2 to 10.
            var groups = new DOReportParameter { Code = "CustomerGroup", RangeValueFrom = "2", RangeValueTo = "10" };

            // With type 900, marketing 321 and groups 2 to 10, only ACME matches: BOLT has type
            // 901, COG has marketing 322 and DOT is in group 12. Rows print the code, an empty
            // name and a 0.00 balance.
            Assert.Equal(new[] { "ACME\t\t0.00" }, Preview("Customer.Label", Parameter("CustomerType", "900"), Parameter("MarketingType", "321"), groups));
            // Type 0 lists every type, so BOLT joins ACME. COG and DOT still fail the other
            // filters.
            Assert.Equal(new[] { "ACME\t\t0.00", "BOLT\t\t0.00" }, Preview("Customer.Label", Parameter("CustomerType", "0"), Parameter("MarketingType", "321"), groups));
        }

        [Fact]
        public void CustomerLabelAndStatementReports_WithTheScreensDefaults_ListEveryCustomer_GroupedOrNot()
        {
            var customers = Server.Store.Table<Infusion.DataObjects.Customers.DOCustomer>();
            customers.Add(new Infusion.DataObjects.Customers.DOCustomer { CustomerID = 1, CustomerCode = "ACME", MarketingTypeID = 321, CustomerGroupID = 3 });
            customers.Add(new Infusion.DataObjects.Customers.DOCustomer { CustomerID = 2, CustomerCode = "BOLT", MarketingTypeID = 321 });
            // Only an upper bound of 0 on the group, with no lower bound. It shuts out neither
            // ACME's group 3 nor BOLT, which has no group.
            var groupTo = new DOReportParameter { Code = "CustomerGroup", RangeValueTo = "0" };
            var all = new[] { "ACME\t\t0.00", "BOLT\t\t0.00" };

            Assert.Equal(all, Preview("Customer.Label", Parameter("CustomerType", "0"), Parameter("MarketingType", "321"), groupTo));
            Assert.Equal(all, Preview("CustomerStatement.BalFwdStdRemittance", Parameter("CustomerType", "0"), groupTo));
        }

        [Fact]
        public void CustomerLabelAndStatementReports_ListTheAccountRange_ComparedAsNumbers()
        {
            var customers = Server.Store.Table<Infusion.DataObjects.Customers.DOCustomer>();
            // Account numbers stored as text; the range below runs from 1002 to 1003.
            foreach (string account in new[] { "999", "1002", "1003", "10020" })
                customers.Add(new Infusion.DataObjects.Customers.DOCustomer { CustomerIDNatural = account, CustomerCode = "C" + account });
            var range = new DOReportParameter { Code = "CustomerAccountNumber", RangeValueFrom = "1002", RangeValueTo = "1003" };

            // Compared as numbers, only 1002 and 1003 fall in the range. Compared as text, "10020"
            // would fall between them.
            foreach (string report in new[] { "Customer.Label", "CustomerStatement.BalFwdStdRemittance" })
                Assert.Equal(new[] { "C1002\t\t0.00", "C1003\t\t0.00" }, Preview(report, Parameter("CustomerType", "0"), range));
        }

        /// <remarks>The label screen's Sort Key range and print order "Sort Key" (CustomerCode), the customers stored in two orders.</remarks>
        [Fact]
        public void CustomerLabelReport_ComparesACodeAsANumberOnlyWhenAllDigits_NumbersFirst()
        {
            var customers = Server.Store.Table<Infusion.DataObjects.Customers.DOCustomer>();
            // Codes made only of digits (9, 10, 150, 0150) compare as numbers. The rest, including
            // "12E3", "175-", null and the empty code, compare as text.
            var codes = new[] { "1A", "150", "9", "175-", null, "B", "0150", "12E3", "10", "" };
            // The same codes are stored in both orders, so the expected orders cannot come from
            // insertion order.
            foreach (string[] stored in new[] { codes, codes.Reverse().ToArray() })
            {
                customers.Clear();
                customers.AddRange(stored.Select(code => new Infusion.DataObjects.Customers.DOCustomer { CustomerCode = code }));
                var range = new DOReportParameter { Code = "CustomerCode", RangeValueFrom = "100", RangeValueTo = "200" };

                // For the range 100 to 200: 0150 and 150 are both 150 as numbers, while 12E3, 175-
                // and 1A fall between "100" and "200" as text. 9 and 10 are below the range as
                // numbers, B is past "200", and null and the empty code come before "100". Numeric
                // matches are listed first.
                Assert.Equal(new[] { "0150\t\t0.00", "150\t\t0.00", "12E3\t\t0.00", "175-\t\t0.00", "1A\t\t0.00" },
                    Preview("Customer.Label", Parameter("CustomerType", "0"), Parameter("SortBy", "CustomerCode"), range));
                // Without a range, numbers come first in ascending order (9, 10, then 0150 and
                // 150). The text codes follow, with null and the empty code first as empty cells.
                Assert.Equal(new[] { "9", "10", "0150", "150", "", "", "12E3", "175-", "1A", "B" },
                    Preview("Customer.Label", Parameter("CustomerType", "0"), Parameter("SortBy", "CustomerCode")).Select(line => line.Split('\t')[0]));
            }
        }

        /// <remarks>The screens' print order "Name" sends SortBy "FullName".</remarks>
        [Fact]
        public void CustomerLabelAndStatementReports_ListInThePrintOrder_Name()
        {
            var customers = Server.Store.Table<Infusion.DataObjects.Customers.DOCustomer>();
            customers.Add(new Infusion.DataObjects.Customers.DOCustomer { CustomerCode = "BOLT", CustomerDisplayName = "Bolt Co" });
            customers.Add(new Infusion.DataObjects.Customers.DOCustomer { CustomerCode = "ZED", CustomerDisplayName = "Aardvark Zed" });

            // Ordered by display name, "Aardvark Zed" precedes "Bolt Co", although ZED's code
            // sorts after BOLT.
            foreach (string report in new[] { "Customer.Label", "CustomerStatement.BalFwdStdRemittance" })
                Assert.Equal(new[] { "ZED\tAardvark Zed\t0.00", "BOLT\tBolt Co\t0.00" }, Preview(report, Parameter("CustomerType", "0"), Parameter("SortBy", "FullName")));
        }

        [Fact]
        public void BankRecReport_ListsTheLinesOfTheBankAccountBetweenTheDates()
        {
            Server.Store.Table<DOFinAccountGL>().Add(new DOFinAccountGL { AccountID = 41, AccountCode = "1-1100", Name = "Cheque" });
            var lines = Server.Store.Table<DOFinBankStatementTran>();
            lines.Add(new DOFinBankStatementTran { BankStatementTranID = 1, GLBankAccountID = 41, TransactionDate = new System.DateTime(2026, 7, 31), Reference = "R1", Credit = 10 });
            lines.Add(new DOFinBankStatementTran { BankStatementTranID = 2, GLBankAccountID = 42, TransactionDate = new System.DateTime(2026, 7, 10), Reference = "R2", Credit = 20 });
            lines.Add(new DOFinBankStatementTran { BankStatementTranID = 3, GLBankAccountID = 41, TransactionDate = new System.DateTime(2025, 7, 10), Reference = "R3", Credit = 30 });

            // The bank account is named as "code : name". R1, on the end date, is included; R2
            // belongs to another account, and R3 is a year before the start.
            Assert.Equal(new[] { "2026-07-31\tR1\t\t0.00\t10.00" }, Preview("Cashbook.BankRec", Parameter("BankAccount", "1-1100 : Cheque"),
                Parameter("StartDate", "2026-07-01 00:00:00.000"), Parameter("EndDate", "2026-07-31 00:00:00.000")));
        }

        /// <summary>Lines R1 (reconciled), R2 and R3 of the bank account "1-1100 : Cheque", closed off on 04-30 at 00:05:31 as the bank
        /// reconciliation screen's Close Off does with the dialog's date, which keeps the time (its progress window is WPF's); the close-off's audit number.</summary>
        private int CloseOffBankRec()
        {
            Server.Store.Table<DOFinAccountGL>().Add(new DOFinAccountGL { AccountID = 41, AccountCode = "1-1100", Name = "Cheque" });
            var lines = Server.Store.Table<DOFinBankStatementTran>();
            // R1 is the only reconciled line and the one the close-off takes. R2 stays
            // unreconciled, and R3 comes after the statement date.
            lines.Add(new DOFinBankStatementTran { BankStatementTranID = 1, GLBankAccountID = 41, TransactionDate = new System.DateTime(2026, 4, 10), Reference = "R1", Credit = 10, IsReconciled = true, IsPosted = true });
            lines.Add(new DOFinBankStatementTran { BankStatementTranID = 2, GLBankAccountID = 41, TransactionDate = new System.DateTime(2026, 4, 20), Reference = "R2", Credit = 20, IsPosted = true });
            lines.Add(new DOFinBankStatementTran { BankStatementTranID = 3, GLBankAccountID = 41, TransactionDate = new System.DateTime(2026, 7, 10), Reference = "R3", Credit = 30, IsPosted = true });
            var financial = Session.CurrentClientHelper.ClientFinancial;
            int recAuditNum;
            // Closes off the statement up to the end of April, stamped a few minutes past
            // midnight. The close-off's audit number comes back through the out argument.
            financial.CloseOffBankRec(financial.GetBankStatementCurrentByTransactionDateTo(new DOFinAccountGL { AccountID = 41 }, new System.DateTime(2026, 4, 30)),
                new System.DateTime(2026, 4, 30, 0, 5, 31), out recAuditNum, "ST1");
            return recAuditNum;
        }

        /// <remarks>The screen's Preview sends no closed date "to stop archived records being displayed".</remarks>
        [Fact]
        public void BankRecReport_Preview_LeavesOutTheLinesClosedOff()
        {
            CloseOffBankRec();

            // With ClosedDate null, the closed-off R1 is left out, while the unreconciled R2 and
            // the later R3 remain.
            Assert.Equal(new[] { "2026-04-20\tR2\t\t0.00\t20.00", "2026-07-10\tR3\t\t0.00\t30.00" }, Preview("Cashbook.BankRec", Parameter("BankAccount", "1-1100 : Cheque"),
                Parameter("ClosedDate", null), Parameter("StartDate", "2026-04-01 00:00:00.000"), Parameter("EndDate", "2026-07-31 00:00:00.000")));
        }

        /// <remarks>The main window's first print and reprint (WPF's CollectionViewSource) set the close-off's date, its day as the screen keeps it, and its audit number.</remarks>
        [Fact]
        public void BankRecReport_Reprint_ListsTheLinesClosedOffOnItsDay_ACloseOffMadeAtATimeOfDay()
        {
            int recAuditNum = CloseOffBankRec();

            // A ClosedDate at midnight of the close-off day still finds R1, though the close-off
            // was stamped minutes later, so the match is by day. The audit number ties the rows to
            // that close-off.
            Assert.Equal(new[] { "2026-04-10\tR1\t\t0.00\t10.00" }, Preview("Cashbook.BankRec", Parameter("BankAccount", "1-1100 : Cheque"),
                new DOReportParameter { Code = "ClosedDate", DateTimeValue = new System.DateTime(2026, 4, 30) }, Parameter("RecAuditNumber", recAuditNum)));
        }

        /// <remarks>The bank deposit screen cannot be built under Mono (Dispatcher.BeginInvoke): this closes off through the
        /// client call its Close Off makes, and previews the page as its Preview and the main window's reprint set it.</remarks>
        [Fact]
        public void DailyBankingReport_PreviewListsTheUnbankedBankingsOfTheBankAccountAndGroup_AReprintThoseItsCloseOffBanked()
        {
            var bankings = Server.Store.Table<DOFinDailyBanking>();
            // Row 1 is on account 5, group 2, tagged and unbanked. Row 2 is on account 6. Row 3 is
            // already banked under reprint 7.
            bankings.Add(new DOFinDailyBanking { DailyBankingID = 1, GLBankAccountID = 5, PaymentGroupID = 2, TransactionDate = new System.DateTime(2026, 7, 1), AuditNumber = 11, Credit = 40, IsTagged = true });
            bankings.Add(new DOFinDailyBanking { DailyBankingID = 2, GLBankAccountID = 6, PaymentGroupID = 2, TransactionDate = new System.DateTime(2026, 7, 1), AuditNumber = 12, Credit = 60 });
            bankings.Add(new DOFinDailyBanking { DailyBankingID = 3, GLBankAccountID = 5, PaymentGroupID = 2, TransactionDate = new System.DateTime(2026, 6, 1), AuditNumber = 9, Credit = 20, IsBanked = true, ReprintReportID = 7 });
            var banking = new[] { "2026-07-01\t11\t5\t40.00" };

            // With reprint ID 0 plus the account, group and preview date, only row 1 is listed,
            // printed as date, audit number, account and credit.
            Assert.Equal(banking, Preview("Financial.DailyBanking", Parameter("ReprintReportID", 0), Parameter("PaymentGroupID", 2),
                Parameter("BankAccountID", 5), Parameter("PreviewDate", new System.DateTime(2026, 7, 2))));

            var financial = Session.CurrentClientHelper.ClientFinancial;
            // Closing off banks account 5's rows and returns the reprint record for the deposit.
            var reprint = financial.CloseDailyBankings(new System.DateTime(2026, 7, 2), "DEP1", financial.GetDailyBankings(5, 2), new DOFinAccountGL { AccountID = 5 });
            // Previewing by that reprint ID alone lists the same row 1. Row 3, under reprint 7,
            // does not match.
            Assert.Equal(banking, Preview("Financial.DailyBanking", Parameter("ReprintReportID", reprint.ReprintReportID)));
        }

        /// <remarks>The screen's Preview saves its tags and sends the close-off date (07-08) + 1; its Close Off banks the tagged rows before that.</remarks>
        [Fact]
        public void DailyBankingReport_PreviewListsWhatTheCloseOffBanks_TheTaggedRowsBeforeThePreviewDate()
        {
            var bankings = Server.Store.Table<DOFinDailyBanking>();
            bankings.Add(new DOFinDailyBanking { DailyBankingID = 1, GLBankAccountID = 5, PaymentGroupID = 2, TransactionDate = new System.DateTime(2026, 7, 8), AuditNumber = 11, Credit = 65, IsTagged = true });
            bankings.Add(new DOFinDailyBanking { DailyBankingID = 2, GLBankAccountID = 5, PaymentGroupID = 2, TransactionDate = new System.DateTime(2026, 7, 8), AuditNumber = 12, Credit = 9 });
            bankings.Add(new DOFinDailyBanking { DailyBankingID = 3, GLBankAccountID = 5, PaymentGroupID = 2, TransactionDate = new System.DateTime(2026, 7, 9), AuditNumber = 13, Credit = 300, IsTagged = true });

            // The preview date is the day after the 8th. Tagged row 1, dated the day before, is
            // listed and untagged row 2 is not. Tagged row 3, on the preview date itself, is also
            // left out, so that date is exclusive.
            Assert.Equal(new[] { "2026-07-08\t11\t5\t65.00" }, Preview("Financial.DailyBanking", Parameter("ReprintReportID", 0), Parameter("PaymentGroupID", 2),
                Parameter("BankAccountID", 5), Parameter("PreviewDate", new System.DateTime(2026, 7, 9))));
        }
    }

    /// <summary>A file dialog on which the user picks the file given.</summary>
    public class ChosenFile : IOpenFileService
    {
        /// <summary>
        /// The path that ShowDialog reports as picked.
        /// </summary>
        private readonly string _chosen;

        public ChosenFile(string chosen)
        {
            _chosen = chosen;
        }

        public string FileName { get; set; }
        public string Filter { get; set; }

        public bool? ShowDialog(object owner)
        {
            // The owner is ignored, and the dialog reports OK with the given path on every call.
            FileName = _chosen;
            return true;
        }
    }

    /// <summary>Stands where the label screens listen for a printed report.</summary>
    public class ProcessedSink
    {
        /// <summary>
        /// The last report received; null until the message arrives.
        /// </summary>
        public DOReport Report;

        public ProcessedSink()
        {
            // Registering in the constructor means the sink hears only messages sent after it is
            // created.
            Mediator.Instance.Register(this);
        }

        /// <summary>
        /// The attribute binds this method to the "Report.Processed" message key.
        /// </summary>
        [MediatorMessageSink("Report.Processed")]
        private void Processed(DOReport report)
        {
            Report = report;
        }
    }

    /// <summary>Stands where the main window listens for a report to reprint.</summary>
    public class ReprintSink
    {
        /// <summary>
        /// The last reprint row received; null until the message arrives.
        /// </summary>
        public DOFinReprintReport Report;

        public ReprintSink()
        {
            // Must be created before the reprint command runs, or the message goes unheard.
            Mediator.Instance.Register(this);
        }

        /// <summary>
        /// The attribute binds this method to the "Report.ReprintReportMessage" key.
        /// </summary>
        [MediatorMessageSink("Report.ReprintReportMessage")]
        private void Reprint(DOFinReprintReport report)
        {
            Report = report;
        }
    }
}
