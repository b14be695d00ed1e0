/*
 * Checks the ribbon against the main window through the Mediator and reflection. MainWindowTests
 * runs each ribbon command, found by its property name, while a spy registered through the
 * Mediator's private members records whether the expected message and payload arrived. That
 * message must then be among those MainWindowViewModel sinks, read from its attributes or, failing
 * those, from its source file. Other tests there cover dialogs, the GL check report, editing flags
 * and favourite reports. MainWindowSinksTests reads the IL of each sink to find the view models it
 * constructs, following calls into MainWindowViewModel code, and compares them with a fixed table;
 * it also drives a main window built without its constructor to check record-lock messages.
 */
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
using System.Reflection.Emit;
using System.Runtime.Serialization;
using Infusion.CommonUtilities.Exceptions;
using Infusion.DataObjects;
using Infusion.DataObjects.Staff;
using Infusion.DataObjects.Transient;

namespace Infusion.Tests
{
    /// <summary>The ribbon: each of its commands sends the message that MainWindowViewModel sinks to open its screen.</summary>
    public class MainWindowTests : TestSession
    {
        private static readonly object[] SelectStaff = { ViewMode.Duplicate, LookupGridType.Staff };

        /// <summary>
        /// Yields one row per ribbon command: the command property's name, the parameter it runs
        /// with, the message it must send, and the payload that message must carry. A null payload
        /// means the payload is not checked.
        /// </summary>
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
                // Splitting with a count of 2 makes only the first colon a separator, so
                // "AddStaff:Staff.AddMessage" gives AddStaffCommand and Staff.AddMessage; these
                // commands run with no parameter.
                string[] pair = c.Split(new[] { ':' }, 2);
                job(pair[0] + "Command", null, pair[1], null);
            }
            foreach (var c in new[] { "SearchStaff:Staff.SearchMessage", "SearchFixedAssets:FixedAsset.SearchMessage",
                "FinAccountSearchSimple2:Financial.AccountSearchSimple2", "ManageProducts:Products.ManageProductsMessage",
                "ManageCustomers:Customers.ManageCustomersMessage" })
            {
                string[] pair = c.Split(':');
                // These commands run with the string "true" and must send the boolean true; for
                // example, SearchStaffCommand must send Staff.SearchMessage carrying true.
                job(pair[0] + "Command", "true", pair[1], true);
            }
            foreach (var c in new[] { "DuplicateStaffMember", "ModifyStaff", "EnquiryStaff", "EnquiryFixedAsset", "ModifyFixedAsset",
                "DuplicateFixedAsset", "ProductEnquiry", "ModifyProduct", "DuplicateProduct" })
                job(c + "Command", null, "Common.SelectEntityViewMessage", null);
            foreach (var c in new[] { "ManageBackups:1", "ScheduleBackups:1", "CreateBackup:2", "LocalBackup:3", "RestoreBackup:4", "ServerFolder:5", "Rollback:6" })
                job(c.Split(':')[0] + "Command", null, "Admin.ManageBackupsMessage", int.Parse(c.Split(':')[1]));
            // Import and export share one message and differ only in the boolean payload: true for
            // import, false for export.
            job("ManageImportCommand", null, "Admin.ManageImportExportMessage", true);
            job("ManageExportCommand", null, "Admin.ManageImportExportMessage", false);
            job("LoadReportViewCommand", ReportType.Staff, "Report.LoadReportViewMessage", ReportType.Staff);
            job("PrintBankRecCommand", null, "Report.LoadReportViewMessage", ReportType.BankRec);
            job("LabelScheduleCommand", ReportType.CustomerLabels, "Report.LoadLabelScheduleViewMessage", ReportType.CustomerLabels);
            job("CustomerPrintAddressLabelsCommand", ReportType.AddressLabels, "Report.LoadLabelScheduleViewMessage", ReportType.AddressLabels);
            job("LabelPrintCommand", ReportType.ProductLabels, "Report.LoadPrintLabelViewMessage", ReportType.ProductLabels);
            job("LoadLabelScheduleByNameCommand", "Labels.rpx", "Report.LoadLabelParameterViewMessage", "Labels.rpx");
            // A report object is passed as the parameter, but the payload is left null, so only
            // the message is checked.
            job("LoadReportParameterViewCommand", new DOReport { FileName = "Staff.rpx" }, "Report.LoadReportParameterViewMessage", null);
            return jobs;
        }

        [Theory]
        [MemberData(nameof(RibbonJobs))]
        public void RibbonCommand_SendsTheMessageThatTheMainWindowSinks(string command, object parameter, string message, object payload)
        {
            var ribbon = new RibbonMenuViewModel();
            // The spy registers for the one expected message only, so any other message the
            // command sends is ignored.
            var spy = new MessageSpy(message);

            // The command is found by property name and cast to the command type every ribbon
            // command here shares; a mistyped name in RibbonJobs fails on this line.
            Run(ribbon, (SimpleCommand<object, object>)typeof(RibbonMenuViewModel).GetProperty(command).GetValue(ribbon), parameter);

            // The command must reach its message without showing any box.
            Assert.Empty(MessageBox.Shown);
            Assert.True(spy.Received, command + " sent no " + message);
            if (payload != null)
                Assert.Equal(payload, spy.Payload);
            // A message that no sink of MainWindowViewModel names fails here, even if the ribbon
            // sent it.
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
            // The commands run in the dictionary's enumeration order, and Opened is compared with
            // Values in that order, so each command must open exactly one screen, in sequence.
            foreach (var dialog in dialogs)
                Run(ribbon, (SimpleCommand<object, object>)typeof(RibbonMenuViewModel).GetProperty(dialog.Key).GetValue(ribbon));

            Assert.Empty(MessageBox.Shown);
            Assert.Equal(dialogs.Values, Visualizer.Opened.Select(o => o.Value.GetType()));
            // Every one of these screens must be shown through the generic window rather than a
            // view of its own.
            Assert.All(Visualizer.Opened, o => Assert.Equal("Common.GenericWindow", o.Key));
        }

        [Fact]
        public void CheckGLIntegrity_ShowsTheDaysWhoseJournalsDoNotBalance()
        {
            // Only account 1 exists, and every journal below posts to it.
            Server.Store.Table<DOFinAccountGL>().Add(new DOFinAccountGL { AccountID = 1 });
            var ledger = Server.Store.Table<DOFinJournal>();
            // The first day's journals net to +10 - 10 = 0 and must not appear; the second day's
            // single journal of 5 leaves that day out of balance by 5, printed with two decimals
            // as 5.00.
            ledger.Add(new DOFinJournal { JournalID = 1, AccountID = 1, JournalDate = new DateTime(2026, 3, 1), Amount = 10 });
            ledger.Add(new DOFinJournal { JournalID = 2, AccountID = 1, JournalDate = new DateTime(2026, 3, 1), Amount = -10 });
            ledger.Add(new DOFinJournal { JournalID = 3, AccountID = 1, JournalDate = new DateTime(2026, 3, 2), Amount = 5 });
            var ribbon = new RibbonMenuViewModel();

            Run(ribbon, ribbon.CheckGLIntegrityCommand);

            var viewer = (ReportViewerViewModel)Visualizer.Opened.Single(o => o.Key == "Common.ReportViewerView").Value;
            Assert.Equal("GL Integrity Check", viewer.DisplayName);
            // The report must be a single page: a title line, then one line per unbalanced day,
            // dated in year-month-day form.
            Assert.Equal("GL Integrity Check" + Environment.NewLine + "2026-03-02: journals out of balance by 5.00", viewer.ReportDocument.Pages.Single());
        }

        [Fact]
        public void FactoryDefaults_GoesNoFurtherThanTheLicence()
        {
            var ribbon = new RibbonMenuViewModel();

            // Only the prefix of the error box's text is checked: it must start with the command's
            // name.
            Run(ribbon, ribbon.FactoryDefaultsCommand);

            Assert.StartsWith("FactoryDefaultsCommand Error:", MessageBox.Shown.Last());
        }

        [Fact]
        public void EditingMessages_BarTheRibbonsEditCommandsUntilTheEditEnds()
        {
            var ribbon = new RibbonMenuViewModel();
            // Each module's editing message sent with true must disable that module's modify
            // command on the ribbon.
            Mediator.Instance.NotifyColleagues("Staff.EditingMessage", true);
            Mediator.Instance.NotifyColleagues("FixedAsset.EditingMessage", true);
            Mediator.Instance.NotifyColleagues("Products.EditingMessage", true);
            Assert.False(ribbon.ModifyStaffCommand.CanExecute(null));
            Assert.False(ribbon.ModifyFixedAssetCommand.CanExecute(null));
            Assert.False(ribbon.ModifyProductCommand.CanExecute(null));

            // Only Staff's editing ends here; the two Financial messages sent with false must
            // leave their flags allowing edits, and those flags are read as properties rather than
            // commands.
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
            // Report 1 is a staff-type favourite, report 2 is staff-type but not a favourite, and
            // report 3 is an asset-type favourite; each list must hold only the favourites of its
            // own type.
            reports.Add(new DOReport { ReportID = 1, ReportType = ReportType.StaffGeneral, IsFavourite = true });
            reports.Add(new DOReport { ReportID = 2, ReportType = ReportType.StaffGeneral });
            reports.Add(new DOReport { ReportID = 3, ReportType = ReportType.Asset, IsFavourite = true });
            var ribbon = new RibbonMenuViewModel();

            Assert.Equal(new[] { 1 }, ribbon.StaffFavouriteReports.Select(f => f.Report.ReportID));
            Assert.Equal(new[] { 3 }, ribbon.FixedAssetFavouriteReports.Select(f => f.Report.ReportID));

            // The stored row is changed directly; the refresh message naming the staff type must
            // make the ribbon rebuild that list, which must then hold 1 and 2.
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
            // Collects the Message of every MediatorMessageSink attribute on any instance method,
            // public or not; Lazy builds the set once, and every theory row shares it.
            var sinks = new HashSet<string>(typeof(MainWindowViewModel).GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic)
                .SelectMany(m => m.GetCustomAttributes<MediatorMessageSinkAttribute>()).Select(a => a.Message));
            // An empty set means reflection found no sink attribute, and the source file is read
            // instead.
            if (sinks.Count > 0)
                return sinks;
            string root = AppDomain.CurrentDomain.BaseDirectory;
            // Climbs from the test output folder one directory at a time until a folder holds
            // Infusion.sln.
            while (!File.Exists(Path.Combine(root, "Infusion.sln")))
                root = Path.GetDirectoryName(root.TrimEnd(Path.DirectorySeparatorChar));
            string source = File.ReadAllText(Path.Combine(root, "src", "Infusion.Main", "ViewModels", "MainWindowViewModel.cs"));
            // Captures the single string argument of each sink attribute, written with or without
            // the Attribute suffix: MediatorMessageSink("Staff.AddMessage") gives
            // Staff.AddMessage. An attribute with more arguments after the string does not match.
            return new HashSet<string>(Regex.Matches(source, "MediatorMessageSink(?:Attribute)?\\(\"([^\"]*)\"\\)").Cast<Match>().Select(m => m.Groups[1].Value));
        });

        /// <summary>Hears one message, whatever its parameter.</summary>
        private class MessageSpy
        {
            /// <summary>
            /// Set by Hear; Payload holds the parameter of the latest delivery.
            /// </summary>
            public bool Received;
            public object Payload;

            public MessageSpy(string message)
            {
                // Goes through the Mediator's private Sink type and Add method, found by
                // reflection, so the spy hears the message without a sink attribute of its own;
                // the Sink is built from this object and its Hear method.
                Type sinkType = typeof(Mediator).GetNestedType("Sink", BindingFlags.NonPublic);
                object sink = Activator.CreateInstance(sinkType, this, GetType().GetMethod("Hear", BindingFlags.Instance | BindingFlags.NonPublic));
                typeof(Mediator).GetMethod("Add", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(Mediator.Instance, new[] { message, sink });
            }

            /// <summary>
            /// Taking object lets it accept the payload of any message type.
            /// </summary>
            private void Hear(object payload)
            {
                Received = true;
                Payload = payload;
            }
        }
    }

    /// <summary>
    /// MainWindowViewModel's sinks: each message that opens a screen creates that screen. MainWindowViewModel cannot
    /// be built under Mono (its constructor, WaitCursor and SetActiveWorkspace reach PresentationFramework), so the
    /// sinks are read from their compiled code: the view models that a sink, the methods of MainWindowViewModel it
    /// calls and the lambdas it hands on construct.
    /// </summary>
    public class MainWindowSinksTests : TestSession
    {
        /// <summary>
        /// Maps each opcode's value to its OpCode, read from the public static fields of OpCodes,
        /// so a value read from the IL is looked up in one step.
        /// </summary>
        private static readonly Dictionary<short, OpCode> OpCodesByValue = typeof(OpCodes)
            .GetFields(BindingFlags.Public | BindingFlags.Static).Select(f => (OpCode)f.GetValue(null)).ToDictionary(o => o.Value);

        /// <summary>The screens (view models) that the method constructs, itself or through the MainWindowViewModel code it calls.</summary>
        private static HashSet<Type> ScreensCreatedBy(MethodBase method, HashSet<MethodBase> seen = null)
        {
            // seen is shared down the recursion, so each method is walked at most once; this also
            // stops calls that loop back from recursing forever.
            seen = seen ?? new HashSet<MethodBase>();
            var screens = new HashSet<Type>();
            // A method with no body, such as an abstract or extern one, adds no screens, but it is
            // still recorded in seen.
            if (!seen.Add(method) || method.GetMethodBody() == null)
                return screens;
            byte[] il = method.GetMethodBody().GetILAsByteArray();
            Module module = method.Module;
            // Walks the IL one instruction at a time, advancing i past the opcode and then past
            // its operand.
            for (int i = 0; i < il.Length;)
            {
                // Opcodes that start with 0xFE take two bytes. The value is rebuilt as 0xFE00
                // combined with the second byte and cast to short, so it matches OpCode.Value,
                // which is negative for these.
                short value = il[i] == 0xFE ? (short)(0xFE00 | il[i + 1]) : il[i];
                OpCode op = OpCodesByValue[value];
                // i now points at the operand, where OperandSize and the token read below both
                // start.
                i += op.Size;
                int operandSize = OperandSize(op.OperandType, il, i);
                // InlineMethod covers call, callvirt, newobj and ldftn among others, so both
                // direct calls and methods handed on as delegates are followed through their
                // method token.
                if (op.OperandType == OperandType.InlineMethod)
                {
                    MethodBase target = Resolve(module, BitConverter.ToInt32(il, i), method);
                    Type type = target == null ? null : target.DeclaringType;
                    // Constructing a view model records it as a screen. Any other method of
                    // MainWindowViewModel, or of a type nested in it, is walked in turn, and calls
                    // outside that code are not followed. A null target fails both tests.
                    if (op == OpCodes.Newobj && IsScreen(type))
                        screens.Add(type);
                    else if (IsMainWindowCode(type))
                        screens.UnionWith(ScreensCreatedBy(target, seen));
                }
                i += operandSize;
            }
            return screens;
        }

        /// <summary>The method the token names; null for a member of WPF, which Mono cannot load (CollectionViewSource, Mouse...).</summary>
        private static MethodBase Resolve(Module module, int token, MethodBase caller)
        {
            try
            {
                // The caller's type and method generic arguments give ResolveMethod the context it
                // needs for tokens inside generic code; both are null when nothing is generic.
                MethodBase method = module.ResolveMethod(token, TypeArguments(caller.DeclaringType), TypeArguments(caller));
                // A method with no declaring type is a module-level function, which is never
                // MainWindowViewModel code, so it is dropped like an unresolvable one.
                return method.DeclaringType == null ? null : method;
            }
            catch (Exception e) when (e is System.IO.FileNotFoundException || e is TypeLoadException)
            {
                return null;
            }
        }

        /// <summary>
        /// A view model other than the main window's. Read from the base types alone: asking Mono whether WaitCursor
        /// (which holds a WPF Cursor) is a view model would load it, fail, and spoil Assembly.GetTypes for later tests.
        /// </summary>
        private static bool IsScreen(Type type)
        {
            // Checked first, so constructing the main window itself never counts as opening a
            // screen.
            if (type == typeof(MainWindowViewModel))
                return false;
            // A null type, from an unresolvable target, ends the loop at once and gives false.
            for (Type baseType = type; baseType != null; baseType = baseType.BaseType)
                if (baseType == typeof(ViewModelBase))
                    return true;
            return false;
        }

        private static bool IsMainWindowCode(Type type)
        {
            // Walks outward through declaring types, so a type nested at any depth inside
            // MainWindowViewModel counts as its code.
            for (; type != null; type = type.DeclaringType)
                if (type == typeof(MainWindowViewModel))
                    return true;
            return false;
        }

        private static Type[] TypeArguments(MemberInfo member)
        {
            // Returns null rather than an empty array for non-generic members; ResolveMethod takes
            // null as no generic context.
            var method = member as MethodInfo;
            if (method != null)
                return method.IsGenericMethod ? method.GetGenericArguments() : null;
            var type = member as Type;
            return type != null && type.IsGenericType ? type.GetGenericArguments() : null;
        }

        private static int OperandSize(OperandType type, byte[] il, int at)
        {
            // Gives operand sizes in bytes by operand type; for example, ShortInlineVar (ldarg.s)
            // takes 1 and InlineI8 (ldc.i8) takes 8.
            switch (type)
            {
                case OperandType.InlineNone: return 0;
                case OperandType.ShortInlineBrTarget:
                case OperandType.ShortInlineI:
                case OperandType.ShortInlineVar: return 1;
                case OperandType.InlineVar: return 2;
                case OperandType.InlineI8:
                case OperandType.InlineR: return 8;
                // A switch operand is a 4-byte count n followed by n 4-byte branch offsets, read
                // at at: a count of 3 gives 4 + 12 = 16 bytes.
                case OperandType.InlineSwitch: return 4 + 4 * BitConverter.ToInt32(il, at);
                // The remaining types, tokens, InlineI, InlineBrTarget and ShortInlineR among
                // them, take 4 bytes.
                default: return 4;
            }
        }

        private static IEnumerable<KeyValuePair<string, MethodInfo>> Sinks()
        {
            // Yields one pair per sink attribute, so a method that sinks several messages appears
            // once for each; inherited attributes are not read.
            return typeof(MainWindowViewModel).GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic)
                .SelectMany(m => m.GetCustomAttributes(typeof(MediatorMessageSinkAttribute), false)
                    .Select(a => new KeyValuePair<string, MethodInfo>(((MediatorMessageSinkAttribute)a).Message, m)));
        }

        /// <summary>Each message that opens a screen, and the screen (view model) it opens.</summary>
        private static readonly Dictionary<string, Type> ScreenOfMessage = new Dictionary<string, Type>
        {
                { "Admin.AuditMessage", typeof(AuditViewModel) },
                { "Admin.CompanyManagementMessage", typeof(CompaniesViewModel) },
                { "Admin.DataConverter", typeof(DataConverterViewModel) },
                { "Admin.EnterOpeningConversionBalances", typeof(EnterOpeningConversionBalancesViewModel) },
                { "Admin.EnterOpeningYearBalances", typeof(EnterOpeningYearBalancesViewModel) },
                { "Admin.LicenceManagementMessage", typeof(LicenceManagementViewModel) },
                { "Admin.ManageBackupsMessage", typeof(ManageBackupsViewModel) },
                { "Admin.ManageImportExportMessage", typeof(ImportExportViewModel) },
                { "Admin.ManageReportEditorMessage", typeof(ManageReportEditorViewModel) },
                { "Admin.ManageStandardNotesMessage", typeof(ManageStandardNotesViewModel) },
                { "Admin.PurgeDataMessage", typeof(PurgeDataViewModel) },
                { "Admin.QueuedEmailsMessage", typeof(EmailQueueViewModel) },
                { "Admin.RestoreBackupMessage", typeof(RestoreBackupViewModel) },
                { "Admin.RollbackMessage", typeof(RollbackViewModel) },
                { "Admin.SystemSetupMessage", typeof(SystemSetupViewModel) },
                { "Admin.UserManagementMessage", typeof(UserManagementViewModel) },
                { "Admin.UserPreferencesSetupMessage", typeof(UserPreferencesSetupViewModel) },
                { "Cashbook.BankDepositChangeType", typeof(CbBankDepositChangeTypeViewModel) },
                { "Cashbook.BankRec", typeof(CbBankRecViewModel) },
                { "Cashbook.BankRecFundsTransfer", typeof(CbBankRecFundsTransferViewModel) },
                { "Cashbook.BankRecPayment", typeof(CbBankRecPaymentViewModel) },
                { "Cashbook.BankRecReceipt", typeof(CbBankRecReceiptViewModel) },
                { "Cashbook.CloseOffTax", typeof(CbCloseOffTaxViewModel) },
                { "Cashbook.ImportBankTrans", typeof(CbImportBankTransViewModel) },
                { "Cashbook.PrepareBankDeposit", typeof(CbDailyBankingViewModel) },
                { "Cashbook.ReprintReports", typeof(CbReprintReportViewModel) },
                { "Cashbook.ReverseTransaction", typeof(CbReverseBankTranViewModel) },
                { "Cashbook.SelectCashDrawer", typeof(CbSelectCashDrawerViewModel) },
                { "Cashbook.StatementLineDetail", typeof(CbStatementLineDetailViewModel) },
                { "Common.AboutMessage", typeof(AboutViewModel) },
                { "Common.CustomFieldLookupValueMessage", typeof(ManageCustomFieldLookupViewModel) },
                { "Common.Links", typeof(LinksViewModel) },
                { "Common.SelectEntityViewMessage", typeof(SelectEntityViewModel) },
                { "Customers.AddCustomerMessage", typeof(AddEditCustomerViewModel) },
                { "Customers.CreditManagementMessage", typeof(CustomerCreditManagementViewModel) },
                { "Customers.DeleteExpiredQuotesMessage", typeof(DeleteExpiredQuotesViewModel) },
                { "Customers.DuplicateQuoteMessage", typeof(CustomerDuplicateQuoteViewModel) },
                { "Customers.EditCustomerMessage", typeof(AddEditCustomerViewModel) },
                { "Customers.ElectronicMarketingMessage", typeof(CustomerElectronicMarketingViewModel) },
                { "Customers.EnterAdjustmentMessage", typeof(CustomerEnterAdjustmentViewModel) },
                { "Customers.ManageBackordersMessage", typeof(ManageBackordersViewModel) },
                { "Customers.ManageCustomersMessage", typeof(ManageCustomersViewModel) },
                { "Customers.ManageInvoicesMessage", typeof(ManageInvoicesViewModel) },
                { "Customers.ManagePaymentsMessage", typeof(CustomerPaymentViewModel) },
                { "Customers.PendingInvoicesMessage", typeof(CustomerPendingInvoicesViewModel) },
                { "Customers.PendingQuotesAllMessage ", typeof(ManagePendingQuotesViewModel) },
                { "Customers.PendingQuotesCustomerMessage", typeof(CustomerPendingQuotesViewModel) },
                { "Customers.PrintStatementsMessage", typeof(CustomerPrintStatementsViewModel) },
                { "Customers.ProductHistoryMessage", typeof(CustomerProductHistoryViewModel) },
                { "Customers.SelectCustomerMessage", typeof(SelectCustomerViewModel) },
                { "Customers.SetupMessage", typeof(CustomerSetupViewModel) },
                { "Customers.ViewCustomerMessage", typeof(AddEditCustomerViewModel) },
                { "Customers_FinanceChargesMessage", typeof(CustomerFinanceChargesViewModel) },
                { "Customers_MatchInvoicesToCreditNotesMessage", typeof(MatchInvoicesToCreditNotesViewModel) },
                { "Financial.AccountAdd", typeof(FinAccountViewModel) },
                { "Financial.AccountBankEdit", typeof(FinAccountViewModel) },
                { "Financial.AccountBankView", typeof(FinAccountViewModel) },
                { "Financial.AccountDuplicate", typeof(FinAccountViewModel) },
                { "Financial.AccountEdit", typeof(FinAccountViewModel) },
                { "Financial.AccountGroupEdit", typeof(FinAccountViewModel) },
                { "Financial.AccountGroupView", typeof(FinAccountViewModel) },
                { "Financial.AccountSearchSimple2", typeof(FinAccountSearchSimple2ViewModel) },
                { "Financial.AccountView", typeof(FinAccountViewModel) },
                { "Financial.BudgetAddPercentage", typeof(FinBudgetAddPercentageViewModel) },
                { "Financial.ChangeFinancialYearStart", typeof(FinancialYearViewModel) },
                { "Financial.CopyBudget", typeof(FinCopyBudgetViewModel) },
                { "Financial.ForeignCurrencyRevaluation", typeof(FinForeignCurrencyRevaluationViewModel) },
                { "Financial.JournalBatchAdd", typeof(FinJournalBatchAddEditViewModel) },
                { "Financial.JournalBatchEdit", typeof(FinJournalBatchAddEditViewModel) },
                { "Financial.JournalBatchView", typeof(FinJournalBatchAddEditViewModel) },
                { "Financial.ManageBudgets", typeof(FinManageBudgetsViewModel) },
                { "Financial.ManageJournalBatches", typeof(FinJournalBatchesViewModel) },
                { "Financial.SetupMessage", typeof(FinSetupViewModel) },
                { "FixedAsset.AddMessage", typeof(AddEditFixedAssetViewModel) },
                { "FixedAsset.AssetAdjustmentMessage", typeof(AssetAdjustmentViewModel) },
                { "FixedAsset.DuplicateMessage", typeof(AddEditFixedAssetViewModel) },
                { "FixedAsset.EditDepreciationMessage", typeof(EditDepreciationViewModel) },
                { "FixedAsset.EditMessage", typeof(AddEditFixedAssetViewModel) },
                { "FixedAsset.IncreaseAssetValueMessage", typeof(IncreaseAssetValueViewModel) },
                { "FixedAsset.ManageFixedAssetRecMessage", typeof(AssetReconciliationViewModel) },
                { "FixedAsset.ManageJournalsMessage", typeof(AssetMngExportJournalsViewModel) },
                { "FixedAsset.ProcessDepreciationMessage", typeof(ProcessDepreciationViewModel) },
                { "FixedAsset.SearchMessage", typeof(SearchFixedAssetViewModel) },
                { "FixedAsset.SellFixedAssetMessage", typeof(SellAssetViewModel) },
                { "FixedAsset.SetupMessage", typeof(FixedAssetSetupViewModel) },
                { "FixedAsset.SwapDepartment", typeof(AssetSwapDepartmentViewModel) },
                { "FixedAsset.ViewMessage", typeof(AddEditFixedAssetViewModel) },
                { "Partner.CommandMode", typeof(CommandModeViewModel) },
                { "Products.AddProductMessage", typeof(AddEditProductViewModel) },
                { "Products.AssembleKitsetMessage", typeof(AssembleKitsetViewModel) },
                { "Products.DisassembleKitsetMessage", typeof(DisassembleKitsetViewModel) },
                { "Products.DuplicateProductMessage", typeof(AddEditProductViewModel) },
                { "Products.EditProductMessage", typeof(AddEditProductViewModel) },
                { "Products.ManagePricebooksMessage", typeof(ManagePricebooksViewModel) },
                { "Products.ManageProductsMessage", typeof(ManageProductsViewModel) },
                { "Products.ManualSaleMessage", typeof(ManualSaleProductsViewModel) },
                { "Products.OrderProductsMessage", typeof(OrderProductsViewModel) },
                { "Products.ReceiveProductsMessage", typeof(ReceiveProductsViewModel) },
                { "Products.SearchBarcodesMessage", typeof(SearchProductBarcodesViewModel) },
                { "Products.SerialHistoryMessage", typeof(SerialHistoryProductsViewModel) },
                { "Products.SetupMessage", typeof(ProductSetupViewModel) },
                { "Products.StocktakeMessage", typeof(StocktakeViewModel) },
                { "Products.TransferProductsMessage", typeof(TransferProductsViewModel) },
                { "Products.ViewProductMessage", typeof(AddEditProductViewModel) },
                { "Products.WriteOffProductsMessage", typeof(WriteOffProductsViewModel) },
                { "Report.LoadLabelScheduleViewMessage", typeof(LabelSchedularViewModel) },
                { "Report.LoadPrintLabelViewMessage", typeof(LabelPrintViewModel) },
                { "Report.LoadReportParameterViewMessage", typeof(ReportViewModel) },
                { "Report.LoadReportViewCustomMessage", typeof(ReportViewModel) },
                { "Report.LoadReportViewMessage", typeof(ReportViewModel) },
                { "Report.ReprintReportMessage", typeof(ReportViewModel) },
                { "Report.ReprintReportSilentMessage", typeof(ReportViewModel) },
                { "Security.ReLoginMessage", typeof(ReloginViewModel) },
                { "Staff.AddMessage", typeof(AddEditStaffViewModel) },
                { "Staff.DuplicateMessage", typeof(AddEditStaffViewModel) },
                { "Staff.EditMessage", typeof(AddEditStaffViewModel) },
                { "Staff.SearchMessage", typeof(SearchStaffViewModel) },
                { "Staff.SetupMessage", typeof(StaffSetupViewModel) },
                { "Staff.ViewMessage", typeof(AddEditStaffViewModel) },
        };

        [Fact]
        public void EachSinkThatOpensAScreen_CreatesThatScreen()
        {
            // Keeps only the sinks whose code constructs at least one screen; sinks that construct
            // none need no entry in ScreenOfMessage.
            var opened = Sinks().Select(s => new { s.Key, Screens = ScreensCreatedBy(s.Value) }).Where(s => s.Screens.Count > 0).ToList();

            // Checks both directions on the sorted keys: every listed message must open a screen,
            // and no sink may open one that is not listed.
            Assert.Equal(ScreenOfMessage.Keys.OrderBy(k => k), opened.Select(s => s.Key).OrderBy(k => k));
            // Each sink must construct exactly its listed screen and no other view model.
            Assert.All(opened, s => Assert.Equal(new[] { ScreenOfMessage[s.Key] }, s.Screens));
        }

        /// <summary>
        /// A main window whose sinks hear the Mediator, as its constructor would make it (the constructor itself reaches
        /// PresentationFramework under Mono); its services are found on first use.
        /// </summary>
        private static MainWindowViewModel MainWindowWithoutView()
        {
            // GetUninitializedObject creates the object without running any constructor, so every
            // field starts at its default value.
            var main = (MainWindowViewModel)FormatterServices.GetUninitializedObject(typeof(MainWindowViewModel));
            // Registration lets the NotifyColleagues calls in the tests reach this object's sinks.
            Mediator.Instance.Register(main);
            return main;
        }

        [Fact]
        public void RecordLocked_TellsWhoHoldsTheLockAndSince()
        {
            // The first lock below names this member's user ID 1; no staff member has user ID 7.
            Server.Store.Table<DOStaffMember>().Add(new DOStaffMember
            {
                StaffMemberID = 1, StaffCode = "ANN", IsActive = true, User = new DOUser { UserID = 1 },
                ContactDetail = new DOContactDetail { FirstName = "Ann", LastName = "Smith" }
            });
            var main = MainWindowWithoutView();
            var since = new DateTime(2026, 3, 1, 14, 5, 0);

            // Unregistering in finally keeps the half-built main window from hearing later tests'
            // messages, even when a sink throws.
            try
            {
                // The first lock, on a staff record, belongs to a known user and must name them
                // with the lock time; the second, on a bank account, names an unknown user and
                // must say so.
                Mediator.Instance.NotifyColleagues("Common.RecordLocked", new DORecordLockInfo(new RecordLockException("locked") { UserID = 1, OwnerSince = since }, RecordLockingType.Staff));
                Mediator.Instance.NotifyColleagues("Common.RecordLocked", new DORecordLockInfo(new RecordLockException("locked") { UserID = 7, OwnerSince = since }, RecordLockingType.CashbookAccount));
            }
            finally
            {
                Mediator.Instance.Unregister(main);
            }

            // Both boxes are compared in order, with nothing else shown. Each expected text
            // formats the lock time with the pattern dd/MM/yyyy h:mm tt in the current culture.
            Assert.Equal(new[]
            {
                "This record is currently locked by Ann Smith (STAFF) since " + since.ToString("dd/MM/yyyy h:mm tt") + ".",
                "The selected bank account is currently being used , since " + since.ToString("dd/MM/yyyy h:mm tt") + " - user is unknown. You will need to wait until they have finished before you can use the account."
            }, MessageBox.Shown);
        }
    }
}
