/*
 * Builds the ribbon's commands when the view model is created, pairing each command property with
 * a boolean predicate and an Execute method of the same class. Each SimpleCommand is a Cinch
 * delegate command. The view calls its predicate to decide whether the ribbon item is enabled, and
 * calls its action when the item is used. Most actions discard the command parameter and call a
 * parameterless method, while a few pass the parameter straight through as a method group. The
 * commands are grouped by ribbon area: general, staff, labels and reports, fixed assets,
 * administration, finance, products and customers. All of them are assigned inside the
 * constructor, so any binding that reads a command property after construction finds a command
 * object rather than null.
 */
using System.ComponentModel.Composition;
using Cinch;
using Infusion.BFClient;
using Infusion.DataObjects;
using Infusion.ViewModels;
using MEFedMVVM.ViewModelLocator;
using System.Windows.Threading;
using System.Windows;

namespace Infusion.ViewModels
{
    /// <summary>
    /// ViewModel for the RibbonMenu
    /// </summary>
    public partial class RibbonMenuViewModel : InfViewModelBase
    {
        #region Fields

        /// <summary>
        /// Edit flags for staff, assets and products, each starting at true. The constructor
        /// neither reads nor assigns them, so they hold true until some other member sets them.
        /// </summary>
        private bool _canEditStaff = true;
        private bool _canEditAsset = true;
        private bool _canEditProduct = true;

        #endregion Fields

        #region Constructor

        /// <summary>
        /// Constructor for this view model.
        /// </summary>
        public RibbonMenuViewModel()
        {

            //capture commands

            this.StartProcessCommand = new SimpleCommand<object, object>(x => CanExecuteStartProcessCommand, this.ExecuteStartProcessCommand);

            // Passed as a method group, so the command parameter from the view reaches
            // ExecuteLoadDefaultSearchCommand as its argument. The x => ExecuteX() form used by
            // most commands below discards that parameter instead.
            this.LoadDefaultSearchCommand = new SimpleCommand<object, object>(x => this.CanExecuteLoadDefaultSearchCommand,
                                           this.ExecuteLoadDefaultSearchCommand);

            // The predicate is a lambda that reads CanExecuteExitApplicationCommand each time the
            // command is asked, not a value copied at construction. The enabled state therefore
            // follows whatever the property returns when it is queried later.
            this.ExitApplicationCommand = new SimpleCommand<object, object>(x=>this.CanExecuteExitApplicationCommand, x=>this.ExecuteExitApplicationCommand());

            // Both delegates ignore x, so any CommandParameter bound in the view has no effect on
            // restarting. Only the CanExecute property and the parameterless Execute method decide
            // the outcome.
            this.RestartApplicationCommand = new SimpleCommand<object, object>(x => this.CanExecuteRestartApplicationCommand, x => this.ExecuteRestartApplicationCommand());

            // Same predicate-plus-parameterless-action wiring as the exit and restart commands. A
            // change to the preferences behaviour belongs in CanExecuteUserPreferencesCommand or
            // ExecuteUserPreferencesCommand, not here.
            this.UserPreferencesCommand = new SimpleCommand<object, object>(x=>this.CanExecuteUserPreferencesCommand, x=>this.ExecuteUserPreferencesCommand());


            // The calculator command follows the same pattern, so its availability comes only from
            // CanExecuteCalculatorRunCommand at query time.
            this.CalculatorRunCommand = new SimpleCommand<object, object>(x=>this.CanExecuteCalculatorRunCommand, x=>this.ExecuteCalculatorRunCommand());

            // The about command uses the same two-delegate pattern. The command parameter is
            // dropped before ExecuteAboutCommand runs.
            this.AboutCommand = new SimpleCommand<object, object>(x=>this.CanExecuteAboutCommand, x=>this.ExecuteAboutCommand());

            // Created with only an execute delegate, and that delegate has an empty body, so
            // executing this command does nothing of its own. The constructor's last step is to
            // call Execute(null) on it, after every other command has been assigned.
            this.MinimizePopupRibbonCommand = new SimpleCommand<object, object>(input => { });
            
            // Wrapped over two lines but wired like the others: the predicate property is re-read
            // on each query and the parameter is discarded.
            this.ContactMellelixCommand = new SimpleCommand<object, object>(x=>this.CanExecuteContactMellelixCommand, 
                                           x=>this.ExecuteContactMellelixCommand());

            // Cash drawer balancing is gated only by CanExecuteBalanceCashDrawerCommand. The
            // parameter is not used.
            this.BalanceCashDrawerCommand = new SimpleCommand<object, object>(x => this.CanExecuteBalanceCashDrawerCommand,
                                             x => this.ExecuteBalanceCashDrawerCommand());

            // The remote assist command uses the same predicate-and-action pairing. Nothing else
            // in this constructor affects whether it is enabled.
            this.RemoteAssistCommand = new SimpleCommand<object, object>(x=>this.CanExecuteRemoteAssistCommand, 
                                            x=>this.ExecuteRemoteAssistCommand());


            //Staff related

            this.AddStaffCommand = new SimpleCommand<object, object>(this.ExecuteAddStaffCommand);

            // Like AddStaffCommand above, this uses the one-argument SimpleCommand constructor. No
            // predicate of this class is supplied for it, and the object parameter flows into
            // ExecuteSearchStaffCommand.
            this.SearchStaffCommand = new SimpleCommand<object, object>(this.ExecuteSearchStaffCommand);

            // From here the staff commands return to the two-delegate form. Unlike add and search,
            // duplicate, modify, enquiry and setup each have their own predicate property.
            this.DuplicateStaffMemberCommand = new SimpleCommand<object, object>(x=>this.CanExecuteDuplicateStaffMemberCommand,
                                                x=>this.ExecuteDuplicateStaffMemberCommand());

            // Modify takes its enabled state from CanExecuteModifyStaffCommand. The parameter is
            // discarded before the Execute method is called.
            this.ModifyStaffCommand = new SimpleCommand<object, object>(x=>this.CanExecuteModifyStaffCommand,
                                        x=>this.ExecuteModifyStaffCommand());

            this.EnquiryStaffCommand = new SimpleCommand<object, object>(x=>this.CanExecuteEnquiryStaffCommand,
                                       x=>this.ExecuteEnquiryStaffCommand());

            // Staff setup is the last staff command. Like duplicate, modify and enquiry, it
            // ignores any bound parameter.
            this.StaffSetupCommand = new SimpleCommand<object, object>(x=>this.CanExecuteStaffSetupCommand, 
                                     x=>this.ExecuteStaffSetupCommand());

            //Label Print Screen
            this.LoadReportParameterViewCommand = new SimpleCommand<object, object>(x => this.CanExecuteLoadReportParameterViewCommand,
                                        this.ExecuteLoadReportParameterViewCommand);

            // Every command in the label and report block uses the method-group form, so each
            // Execute method receives the bound object parameter. The predicates still ignore that
            // parameter and read a property.
            this.LoadReportViewCommand = new SimpleCommand<object, object>(x => this.CanExecuteLoadReportViewCommand,
                                        this.ExecuteLoadReportViewCommand);

            // The label schedule command forwards its parameter to ExecuteLabelScheduleCommand.
            // Its predicate lambda ignores that parameter.
            this.LabelScheduleCommand = new SimpleCommand<object, object>(x => this.CanExecuteLabelScheduleCommand,
                                       this.ExecuteLabelScheduleCommand);

            // The parameter is the only input this delegate forwards, so whatever
            // ExecuteLoadLabelScheduleByNameCommand acts on must come from that argument or from
            // state on the class.
            this.LoadLabelScheduleByNameCommand = new SimpleCommand<object, object>(x => this.CanExecuteLoadLabelScheduleByNameCommand,
                                       this.ExecuteLoadLabelScheduleByNameCommand);

            // Label printing closes the block of commands that pass their parameter. The fixed
            // asset block that follows goes back to parameterless actions except for the search
            // command.
            this.LabelPrintCommand = new SimpleCommand<object, object>(x => this.CanExecuteLabelPrintCommand,
                                       this.ExecuteLabelPrintCommand);

            //Fixed Assets Screen
            this.AddFixedAssetCommand = new SimpleCommand<object, object>(x => this.CanExecuteAddFixedAssetCommand, 
                x => this.ExecuteAddFixedAssetCommand());

            // Asset setup discards the parameter, like add. Its availability is read from
            // CanExecuteFixedAssetSetupCommand.
            this.FixedAssetSetupCommand = new SimpleCommand<object, object>(x => this.CanExecuteFixedAssetSetupCommand, 
                x => this.ExecuteFixedAssetSetupCommand());

            // This is the only fixed asset command that passes its parameter through. The method
            // group hands the view's object to ExecuteSearchFixedAssetsCommand.
            this.SearchFixedAssetsCommand = new SimpleCommand<object, object>(x => this.CanExecuteSearchFixedAssetsCommand, 
                this.ExecuteSearchFixedAssetsCommand);


            // Depreciation processing is wired with a property predicate and a parameterless
            // action. Whether it may run is decided entirely by that property.
            this.ProcessDepreciationCommand = new SimpleCommand<object, object>(x => this.CanExecuteProcessDepreciationCommand, 
                x => this.ExecuteProcessDepreciationCommand());

            // Increase value uses the same two-delegate form. A bound parameter has no effect
            // here.
            this.IncreaseValueCommand = new SimpleCommand<object, object>(x => this.CanExecuteIncreaseValueCommand, 
                x => this.ExecuteIncreaseValueCommand());

            // Selling an asset follows the same wiring as the other asset transactions.
            this.SellAssetCommand = new SimpleCommand<object, object>(x => this.CanExecuteSellAssetCommand, 
                x => this.ExecuteSellAssetCommand());

            // Asset adjustment is gated by CanExecuteAdjustAssetCommand, which is re-read on each
            // query.
            this.AdjustAssetCommand = new SimpleCommand<object, object>(x => this.CanExecuteAdjustAssetCommand, 
                x => this.ExecuteAdjustAssetCommand());

            

            // Enquiry, modify and duplicate for assets mirror the staff command trio. Each has its
            // own predicate and a parameterless action.
            this.EnquiryFixedAssetCommand = new SimpleCommand<object, object>(x => this.CanExecuteEnquiryFixedAssetCommand, 
                x => this.ExecuteEnquiryFixedAssetCommand());

            this.ModifyFixedAssetCommand = new SimpleCommand<object, object>(x => this.CanExecuteModifyFixedAssetCommand, 
                x => this.ExecuteModifyFixedAssetCommand());

            this.DuplicateFixedAssetCommand = new SimpleCommand<object, object>(x => this.CanExecuteDuplicateFixedAssetCommand, 
                x => this.ExecuteDuplicateFixedAssetCommand());


            // Asset journal management is wired like the others, with the parameter discarded.
            this.ManageAssetJournalsCommand = new SimpleCommand<object, object>(x => this.CanExecuteManageAssetJournalsCommand, 
                x => this.ExecuteManageAssetJournalsCommand());

            // Reconciliation takes its enabled state from its own predicate property. No argument
            // reaches the Execute method.
            this.FixedAssetReconciliationCommand = new SimpleCommand<object, object>(x => this.CanExecuteFixedAssetReconciliationCommand, 
                x => this.ExecuteFixedAssetReconciliationCommand());

            // Swapping an asset's department follows the same pattern. To add a new asset command,
            // copy this form and add the matching CanExecute and Execute members.
            this.SwapFixedAssetDepartmentCommand = new SimpleCommand<object, object>(x => this.CanExecuteSwapFixedAssetDepartmentCommand, 
                x => this.ExecuteSwapFixedAssetDepartmentCommand());

            // Audit is the last fixed asset command. It ignores the command parameter like every
            // other asset command except search.
            this.AuditCommand = new SimpleCommand<object, object>(x => this.CanExecuteAuditCommand, 
                x => this.ExecuteAuditCommand());

            //Administration Screen

            this.CompanyManagementCommand = new SimpleCommand<object, object>(x => this.CanExecuteCompanyManagementCommand,
                x => this.ExecuteCompanyManagementCommand());

            // Every administration command uses the lambda form on both sides, so none of them
            // receives the command parameter. Each one depends only on its CanExecute property and
            // a parameterless method.
            this.UserManagementCommand = new SimpleCommand<object, object>(x => this.CanExecuteUserManagementCommand, 
                x => this.ExecuteUserManagementCommand());

            // Licence management follows the administration pattern, with its predicate
            // re-evaluated whenever the command is asked.
            this.LicenceManagementCommand = new SimpleCommand<object, object>(x => this.CanExecuteLicenceManagementCommand, 
                x => this.ExecuteLicenceManagementCommand());

            // Restore, rollback, create, local, schedule and manage backup commands are six
            // separate commands. Each has its own predicate, so their enabled states can differ.
            this.RestoreBackupCommand = new SimpleCommand<object, object>(x => this.CanExecuteRestoreBackupCommand, 
                x => this.ExecuteRestoreBackupCommand());

            this.RollbackCommand = new SimpleCommand<object, object>(x => this.CanExecuteRollbackCommand, 
                x => this.ExecuteRollbackCommand());

            this.CreateBackupCommand = new SimpleCommand<object, object>(x => this.CanExecuteCreateBackupCommand, 
                x => this.ExecuteCreateBackupCommand());

            // The local backup command has a predicate separate from CreateBackupCommand, so the
            // two can be enabled independently.
            this.LocalBackupCommand = new SimpleCommand<object, object>(x => this.CanExecuteLocalBackupCommand, 
                x => this.ExecuteLocalBackupCommand());

            this.ScheduleBackupsCommand = new SimpleCommand<object, object>(x => this.CanExecuteScheduleBackupsCommand, 
                x => this.ExecuteScheduleBackupsCommand());

            // The server folder command is wired like the backup commands around it.
            this.ServerFolderCommand = new SimpleCommand<object, object>(x => this.CanExecuteServerFolderCommand, 
                x => this.ExecuteServerFolderCommand());

            this.ManageBackupsCommand = new SimpleCommand<object, object>(x => this.CanExecuteManageBackupsCommand, 
                x => this.ExecuteManageBackupsCommand());

            // Import and export management are distinct commands, each gated by its own property.
            this.ManageImportCommand = new SimpleCommand<object, object>(x => this.CanExecuteManageImportCommand, 
                x => this.ExecuteManageImportCommand());

            this.ManageExportCommand = new SimpleCommand<object, object>(x => this.CanExecuteManageExportCommand, 
                x => this.ExecuteManageExportCommand());


            // Purge data follows the same wiring as the rest of the administration block. Any
            // confirmation or restriction must live in its CanExecute or Execute member, because
            // nothing here checks it.
            this.PurgeDataCommand = new SimpleCommand<object, object>(x => this.CanExecutePurgeDataCommand, 
                x => this.ExecutePurgeDataCommand());

            // Checking for updates and configuring updates are two commands with separate
            // predicates.
            this.CheckUpdatesCommand = new SimpleCommand<object, object>(x => this.CanExecuteCheckUpdatesCommand, 
                x => this.ExecuteCheckUpdatesCommand());

            this.ConfigureUpdatesCommand = new SimpleCommand<object, object>(x => this.CanExecuteConfigureUpdatesCommand, 
                x => this.ExecuteConfigureUpdatesCommand());

            // The system setup command discards the parameter like the rest of the administration
            // block.
            this.SystemSetupCommand = new SimpleCommand<object, object>(x => this.CanExecuteSystemSetupCommand, 
                x => this.ExecuteSystemSetupCommand());

            // Factory defaults uses the same two-delegate form. Availability is decided only by
            // CanExecuteFactoryDefaultsCommand.
            this.FactoryDefaultsCommand = new SimpleCommand<object, object>(x => this.CanExecuteFactoryDefaultsCommand, 
                x => this.ExecuteFactoryDefaultsCommand());

            // The report editor and data converter close the administration block, and both are
            // wired without a parameter.
            this.ReportEditorCommand = new SimpleCommand<object, object>(x => this.CanExecuteReportEditorCommand,
                x => this.ExecuteReportEditorCommand());

            this.DataConverterCommand = new SimpleCommand<object, object>(x => this.CanExecuteDataConverterCommand,
                x => this.ExecuteDataConverterCommand());

            //FINANCE Menu
            this.EnterOpeningYearBalancesCommand = new SimpleCommand<object, object>(x => this.CanEnterOpeningYearBalancesCommand,
                x => this.ExecuteEnterOpeningYearBalancesCommand());

            // Both opening balance commands use predicates named CanEnter... rather than
            // CanExecute.... The wiring is otherwise identical, and the parameter is discarded.
            this.EnterOpeningConversionBalancesCommand = new SimpleCommand<object, object>(x => this.CanEnterOpeningConversionBalancesCommand,
                x => this.ExecuteEnterOpeningConversionBalancesCommand());

            // Queued emails is placed among the finance commands but is wired the same way as all
            // the others.
            this.QueuedEmailsCommand = new SimpleCommand<object, object>(x => this.CanExecuteQueuedEmailsCommand,
                x => this.ExecuteQueuedEmailsCommand());

            // Closing the financial year is gated by CanExecuteCloseFinancialYearCommand, which is
            // read each time the command is queried.
            this.CloseFinancialYearCommand = new SimpleCommand<object, object>(x => this.CanExecuteCloseFinancialYearCommand,
                x => this.ExecuteCloseFinancialYearCommand());

            this.ManageStandardNotesCommand = new SimpleCommand<object, object>(x => this.CanExecuteManageStandardNotesCommand,
               x => this.ExecuteManageStandardNotesCommand());

            // Creating an account drops the command parameter, unlike the simple account search
            // just below.
            this.FinCreateAccountCommand = new SimpleCommand<object, object>(x => this.CanExecuteFinCreateAccountCommand,
               x => this.ExecuteFinCreateAccountCommand());

            // This is the only finance command built from a method group. The view's parameter is
            // forwarded to ExecuteFinAccountSearchSimple2Command, while the predicate still
            // ignores it.
            this.FinAccountSearchSimple2Command = new SimpleCommand<object, object>(x => this.CanExecuteFinAccountSearchSimple2Command,
                this.ExecuteFinAccountSearchSimple2Command);

            // Add/edit account returns to the parameterless form. Anything it needs must come from
            // state on the class.
            this.FinAddEditAccountCommand = new SimpleCommand<object, object>(x => this.CanExecuteFinAddEditAccountCommand,
                x => this.ExecuteFinAddEditAccountCommand());

            this.FinancialSetupCommand = new SimpleCommand<object, object>(x => this.CanExecuteFinancialSetupCommand,
                x => this.ExecuteFinancialSetupCommand());

            // Journal and budget management each have their own predicate, so they can be enabled
            // independently.
            this.ManageJournalsCommand = new SimpleCommand<object, object>(x => this.CanExecuteManageJournalsCommand,
                x => this.ExecuteManageJournalsCommand());

            this.ManageBudgetsCommand = new SimpleCommand<object, object>(x => this.CanExecuteManageBudgetsCommand,
                x => this.ExecuteManageBudgetsCommand());

            this.PrepareBankDepositCommand = new SimpleCommand<object, object>(x => this.CanExecutePrepareBankDepositCommand,
                x => this.ExecutePrepareBankDepositCommand());

            // The general ledger integrity check is wired with a property predicate and a
            // parameterless action.
            this.CheckGLIntegrityCommand = new SimpleCommand<object, object>(x => this.CanExecuteCheckGLIntegrityCommand,
                x => this.ExecuteCheckGLIntegrityCommand());

            this.FinForeignCurrencyRevaluationCommand = new SimpleCommand<object, object>(x => this.CanExecuteFinForeignCurrencyRevaluationCommand,
                x => this.ExecuteFinForeignCurrencyRevaluationCommand());

            // Changing the financial year starting month is gated only by its own CanExecute
            // property.
            this.FinChangeFinancialYearStartingMonthCommand = new SimpleCommand<object, object>(x => this.CanExecuteFinChangeFinancialYearStartingMonthCommand,
                x => this.ExecuteFinChangeFinancialYearStartingMonthCommand());

            // The bank reconciliation command and its payment, receipt and funds transfer variants
            // are four separate commands, each with its own predicate.
            this.BankRecCommand = new SimpleCommand<object, object>(x => this.CanExecuteBankRecCommand,
                x => this.ExecuteBankRecCommand());

            this.BankRecPaymentCommand = new SimpleCommand<object, object>(x => this.CanExecuteBankRecPaymentCommand,
                x => this.ExecuteBankRecPaymentCommand());

            this.BankRecReceiptCommand = new SimpleCommand<object, object>(x => this.CanExecuteBankRecReceiptCommand,
                x => this.ExecuteBankRecReceiptCommand());

            this.BankRecFundsTransferCommand = new SimpleCommand<object, object>(x => this.CanExecuteBankRecFundsTransferCommand,
                x => this.ExecuteBankRecFundsTransferCommand());

            // The GST summary and GST detail reports are two separate commands. Neither receives a
            // parameter.
            this.GSTSummaryReportCommand = new SimpleCommand<object, object>(x => this.CanExecuteGSTSummaryReportCommand,
                x => this.ExecuteGSTSummaryReportCommand());

            this.GSTDetailReportCommand = new SimpleCommand<object, object>(x => this.CanExecuteGSTDetailReportCommand,
                x => this.ExecuteGSTDetailReportCommand());

            this.ImportBankTransCommand = new SimpleCommand<object, object>(x => this.CanExecuteImportBankTransCommand,
                x => this.ExecuteImportBankTransCommand());

            // Closing off tax uses the same wiring. Any precondition on it lies in
            // CanExecuteCloseOffTaxCommand.
            this.CloseOffTaxCommand = new SimpleCommand<object, object>(x => this.CanExecuteCloseOffTaxCommand,
                x => this.ExecuteCloseOffTaxCommand());

            this.ReverseCashTransCommand = new SimpleCommand<object, object>(x => this.CanExecuteReverseCashTransCommand,
                x => this.ExecuteReverseCashTransCommand());

            this.PrintBankRecCommand = new SimpleCommand<object, object>(x => this.CanExecutePrintBankRecCommand,
                x => this.ExecutePrintBankRecCommand());

            // The cashbook reprint is the last finance command, and it discards the parameter like
            // all finance commands except the simple account search.
            this.CashbookReprintReportCommand = new SimpleCommand<object, object>(x => this.CanExecuteCashbookReprintReportCommand,
                x => this.ExecuteCashbookReprintReportCommand());

            //FINANCE END

            //PRODUCTS Menu
            this.ManageProductsCommand = new SimpleCommand<object, object>(x=>this.CanExecuteManageProductsCommand,
               this.ExecuteManageProductsCommand);

            // ManageProductsCommand above forwards its parameter, but adding a product does not.
            // This is the same split as customer management and add customer below.
            this.AddProductCommand = new SimpleCommand<object, object>(x=>this.CanExecuteAddProductCommand,
                x=>this.ExecuteAddProductCommand());

            this.ProductEnquiryCommand = new SimpleCommand<object, object>(x => this.CanExecuteProductEnquiryCommand,
                x => this.ExecuteProductEnquiryCommand());
            
            // Product enquiry, modify and duplicate follow the enquiry, modify and duplicate trio
            // used for staff and assets.
            this.ModifyProductCommand = new SimpleCommand<object, object>(x => this.CanExecuteModifyProductCommand,
                x => this.ExecuteModifyProductCommand());
            
            this.DuplicateProductCommand = new SimpleCommand<object, object>(x => this.CanExecuteDuplicateProductCommand,
                x => this.ExecuteDuplicateProductCommand());
            
            this.ProductSetupCommand = new SimpleCommand<object, object>(x => this.CanExecuteProductSetupCommand,
                x => this.ExecuteProductSetupCommand());
            
            // The manual sale command is wired like the other product commands, with the parameter
            // dropped.
            this.ProductsManualSaleCommand = new SimpleCommand<object, object>(x => this.CanExecuteProductsManualSaleCommand,
                x => this.ExecuteProductsManualSaleCommand());
            
            // Receive, transfer, write-off and order are separate stock commands, each gated by
            // its own property.
            this.ReceiveProductsCommand = new SimpleCommand<object, object>(x => this.CanExecuteReceiveProductsCommand,
                x => this.ExecuteReceiveProductsCommand());
            
            this.TransferProductsCommand = new SimpleCommand<object, object>(x => this.CanExecuteTransferProductsCommand,
                x => this.ExecuteTransferProductsCommand());
            
            this.WriteOffProductsCommand = new SimpleCommand<object, object>(x => this.CanExecuteWriteOffProductsCommand,
                x => this.ExecuteWriteOffProductsCommand());
            
            this.OrderProductsCommand = new SimpleCommand<object, object>(x => this.CanExecuteOrderProductsCommand,
                x => this.ExecuteOrderProductsCommand());
            
            // The serial number history command uses the same two-delegate form.
            this.SerialNumberHistoryCommand = new SimpleCommand<object, object>(x => this.CanExecuteSerialNumberHistoryCommand,
                x => this.ExecuteSerialNumberHistoryCommand());
            
            // The property and method names here read "Calulate" and must match exactly, or the
            // lambdas will not compile.
            this.ProductsRecostCalulatePricesCommand = new SimpleCommand<object, object>(x => this.CanExecuteProductsRecostCalulatePricesCommand,
                x => this.ExecuteProductsRecostCalulatePricesCommand());
            
            // Assembling and disassembling kitsets are separate commands with independent
            // predicates.
            this.AssembleKitsetCommand = new SimpleCommand<object, object>(x => this.CanExecuteAssembleKitsetCommand,
                x => this.ExecuteAssembleKitsetCommand());

            this.DisassembleKitsetCommand = new SimpleCommand<object, object>(x => this.CanExecuteDisassembleKitsetCommand,
                x => this.ExecuteDisassembleKitsetCommand());

            this.UpdatePromotionDatesCommand = new SimpleCommand<object, object>(x => this.CanExecuteUpdatePromotionDatesCommand,
                x => this.ExecuteUpdatePromotionDatesCommand());

            this.SearchBarcodesCommand = new SimpleCommand<object, object>(x => this.CanExecuteSearchBarcodesCommand,
                x => this.ExecuteSearchBarcodesCommand());

            // Price updates and promotion date updates are distinct commands, even though both
            // change product pricing data.
            this.UpdatePricesCommand = new SimpleCommand<object, object>(x => this.CanExecuteUpdatePricesCommand,
                x => this.ExecuteUpdatePricesCommand());

            this.ProductLabelQuickPrintCommand = new SimpleCommand<object, object>(x => this.CanExecuteProductLabelQuickPrintCommand,
                x => this.ExecuteProductLabelQuickPrintCommand());

            // The stocktake command discards its parameter like most product commands.
            this.ProductsStocktakeCommand = new SimpleCommand<object, object>(x => this.CanExecuteProductsStocktakeCommand,
                x => this.ExecuteProductsStocktakeCommand());

            // Pricebook management is the last product command and uses the lambda form on both
            // sides.
            this.ManagePricebooksCommand = new SimpleCommand<object, object>(x => this.CanExecuteManagePricebooksCommand,
                x => this.ExecuteManagePricebooksCommand());

            //PRODUCTS END

            //Manage Customers
            this.ManageCustomersCommand = new SimpleCommand<object, object>(x => this.CanExecuteManageCustomersCommand,
                this.ExecuteManageCustomersCommand);

            // ManageCustomersCommand above passes its parameter through, but the quick-print
            // customer label command does not, unlike the label block earlier.
            this.CustomerLabelQuickPrintCommand = new SimpleCommand<object, object>(x => this.CanExecuteCustomerLabelQuickPrintCommand,
                x => this.ExecuteCustomerLabelQuickPrintCommand());

            this.AddCustomerCommand = new SimpleCommand<object, object>(x => this.CanExecuteAddCustomerCommand,
                x => this.ExecuteAddCustomerCommand());

            this.CustomerSetupCommand = new SimpleCommand<object, object>(x => this.CanExecuteCustomerSetupCommand,
                x => this.ExecuteCustomerSetupCommand());

            // Invoice entry and quote preparation are separate commands, each with its own
            // predicate.
            this.CustomerEnterInvoiceCommand = new SimpleCommand<object, object>(x => this.CanExecuteCustomerEnterInvoiceCommand,
                x => this.ExecuteCustomerEnterInvoiceCommand());

            this.CustomerPrepareQuoteCommand = new SimpleCommand<object, object>(x => this.CanExecuteCustomerPrepareQuoteCommand,
                x => this.ExecuteCustomerPrepareQuoteCommand());

            this.PendingQuotesCommand = new SimpleCommand<object, object>(x => this.CanExecutePendingQuotesCommand,
                x => this.ExecutePendingQuotesCommand());

            // Deleting expired quotes is gated only by CanExecuteDeleteExpiredQuotesCommand.
            // Nothing in this constructor asks for confirmation.
            this.DeleteExpiredQuotesCommand = new SimpleCommand<object, object>(x => this.CanExecuteDeleteExpiredQuotesCommand,
                x => this.ExecuteDeleteExpiredQuotesCommand());

            this.PrintStatementsCommand = new SimpleCommand<object, object>(x => this.CanExecutePrintStatementsCommand,
                x => this.ExecutePrintStatementsCommand());

            this.DuplicateQuoteCommand = new SimpleCommand<object, object>(x => this.CanExecuteDuplicateQuoteCommand,
                x => this.ExecuteDuplicateQuoteCommand());

            // Managing invoices, backorders and payments are three separate commands.
            this.CustomerManageInvoicesCommand = new SimpleCommand<object, object>(x => this.CanExecuteCustomerManageInvoicesCommand,
                x => this.ExecuteCustomerManageInvoicesCommand());

            this.CustomerManageBackordersCommand = new SimpleCommand<object, object>(x => this.CanExecuteCustomerManageBackordersCommand,
                x => this.ExecuteCustomerManageBackordersCommand());

            this.CustomerManagePaymentsCommand = new SimpleCommand<object, object>(x => this.CanExecuteCustomerManagePaymentsCommand,
                x => this.ExecuteCustomerManagePaymentsCommand());

            this.CustomerCreditManagementCommand = new SimpleCommand<object, object>(x => this.CanExecuteCustomerCreditManagementCommand,
                x => this.ExecuteCustomerCreditManagementCommand());

            this.CustomerElectronicMarketingCommand = new SimpleCommand<object, object>(x => this.CanExecuteCustomerElectronicMarketingCommand,
                x => this.ExecuteCustomerElectronicMarketingCommand());

            // Besides ManageCustomersCommand, this is the only customer command built from a
            // method group, so ExecuteCustomerPrintAddressLabelsCommand receives the bound
            // parameter.
            this.CustomerPrintAddressLabelsCommand = new SimpleCommand<object, object>(x => this.CanExecuteCustomerPrintAddressLabelsCommand,
                this.ExecuteCustomerPrintAddressLabelsCommand);

            this.CustomerEnterAdjustmentCommand = new SimpleCommand<object, object>(x => this.CanExecuteCustomerEnterAdjustmentCommand,
                x => this.ExecuteCustomerEnterAdjustmentCommand());

            // Finance charges and invoice-to-credit-note matching follow the standard
            // parameterless wiring.
            this.CustomerFinanceChargesCommand = new SimpleCommand<object, object>(x => this.CanExecuteCustomerFinanceChargesCommand,
                x => this.ExecuteCustomerFinanceChargesCommand());

            this.CustomerMatchInvoicesToCreditNotesCommand = new SimpleCommand<object, object>(x => this.CanExecuteCustomerMatchInvoicesToCreditNotesCommand,
                x => this.ExecuteCustomerMatchInvoicesToCreditNotesCommand());

            // Although it sits under the customers heading, this partner year-end command is wired
            // exactly like the rest. It ignores its parameter.
            this.CloseFinYearPartnerCommand = new SimpleCommand<object, object>(x => this.CanExecuteCloseFinYearPartnerCommand,
                x => this.ExecuteCloseFinYearPartnerCommand());

            // Lock and unlock are separate commands with separate predicates, so which one is
            // enabled depends entirely on their two properties.
            this.LockCompanyCommand = new SimpleCommand<object, object>(x => this.CanExecuteLockCompanyCommand,
                x => this.ExecuteLockCompanyCommand());

            this.UnlockCompanyCommand = new SimpleCommand<object, object>(x => this.CanExecuteUnlockCompanyCommand,
                x => this.ExecuteUnlockCompanyCommand());

            // The two partner refresh commands for fixed asset book value and accumulated
            // depreciation are independent commands, each with its own predicate.
            this.RefreshFixedAssetBookValuePartnerCommand = new SimpleCommand<object, object>(x => this.CanExecuteRefreshFixedAssetBookValuePartnerCommand,
                x => this.ExecuteRefreshFixedAssetBookValuePartnerCommand());

            this.RefreshFixedAssetAccumulatedDepnPartnerCommand = new SimpleCommand<object, object>(x => this.CanExecuteRefreshFixedAssetAccumulatedDepnPartnerCommand,
                x => this.ExecuteRefreshFixedAssetAccumulatedDepnPartnerCommand());

            // The command mode command is the last one assigned before the constructor executes
            // the empty minimize command.
            this.CommandModeCommand = new SimpleCommand<object, object>(x => this.CanExecuteCommandModeCommand,
                x => this.ExecuteCommandModeCommand());


            //Manage customers END


            this.MinimizePopupRibbonCommand.Execute(null);
        }
        #endregion Constructor
    }

}
