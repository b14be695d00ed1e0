/*
 * Ribbon menu command handlers for the financial, cashbook, admin and product areas. Most actions
 * follow one pattern: a CanExecute property, a SimpleCommand property the view binds to, and an
 * Execute method that broadcasts a named message with a payload through the Cinch Mediator, so
 * whichever colleague is registered for that message opens the screen. Some handlers call
 * PreCommand before sending, and a few open dialogs directly through the shared
 * _uiVisualizerService instead of messaging. The GL integrity check is the one action that calls
 * the server itself: it runs behind a progress window and then shows the report it gets back.
 * Every Execute method catches all exceptions, passes them to ExceptionHelper.CheckExceptionType
 * with GlobalException, shows the message and logs it through ClientAudit under
 * EventCategory.UserInterface.
 */
#region

using System;
using System.ComponentModel;
using System.ComponentModel.Composition;
using System.Data;
using Cinch;
using Infusion.BFClient;
using Infusion.BFProxy;
using Infusion.CommonUtilities;
using Infusion.CommonUtilities.Exceptions;
using Infusion.CommonUtilities.Helpers;
using Infusion.DataObjects;
using Infusion.DataObjects.Reporting;
using MEFedMVVM.ViewModelLocator;

#endregion

namespace Infusion.ViewModels
{
    public partial class RibbonMenuViewModel : InfViewModelBase
    {
        #region FIN: Check GL Integrity
        /// <summary>
        /// Runs CurrentClientHelper.ClientFinancial.CheckGLIntegrity as a progress-window job and
        /// opens the returned report in a report viewer. Unlike most handlers here it does not call
        /// PreCommand first.
        /// </summary>
        private void ExecuteCheckGLIntegrityCommand()
        {
            try
            {
                // Declared outside the lambda so the job can hand its result back; it stays null
                // until the job assigns it.
                DOReportDto report = null;
                // The window is created with this view model as its owner argument and the
                // "Common.ProgressDialog" key, and it carries both the job and any error the job
                // raises.
                IProgressContext progressWindow =
                    InfViewModelBase._uiVisualizerService.CreateProgressWindow("Common.ProgressDialog", this);
                // Environment.NewLine splits the status into two lines in the dialog.
                progressWindow.UpdateStatus(string.Format("Checking GL Integrity.{0}Please wait ...", Environment.NewLine));
                // The lambda captures the local report, so the server's return value becomes
                // visible here once the job has run.
                progressWindow.StartJob(() => report = CurrentClientHelper.ClientFinancial.CheckGLIntegrity());
                // The code reads Error and report straight after this call, so it relies on
                // ShowDialog returning only after the job has finished or failed.
                progressWindow.ShowDialog();
                // A failure inside the job does not throw here on its own. It is stored on the
                // window and has to be checked explicitly.
                if (progressWindow.Error != null)
                {
                    // Rethrowing sends job failures through the same catch block as synchronous
                    // failures, so they are shown and logged in the same way.
                    throw progressWindow.Error;
                }
                // report must be non-null at this point, because its ReportDisplayName becomes the
                // viewer's title.
                var reportViewer = new ReportViewerViewModel(report)
                {
                    DisplayName = report.ReportDisplayName
                };
                // Uses Show with the "Common.ReportViewerView" key, not the ShowDialog used for
                // the progress window.
                _uiVisualizerService.Show("Common.ReportViewerView", reportViewer);
            }
            catch (Exception ex)
            {
                // In every handler the exception goes to CheckExceptionType first. Here the error
                // is then displayed with a command-name prefix and logged after that.
                ExceptionHelper.CheckExceptionType(ex, typeof(GlobalException));
                _messageBoxService.ShowError("CheckGLIntegrityCommand Error:" + ex.Message);
                CurrentClientHelper.ClientAudit.LogException(ex, EventCategory.UserInterface);
            }
        }
        #endregion

        #region Admin: ManageStandardNotes Command

        /// <summary>
        /// Always true, so the bound ManageStandardNotes button is never disabled by this check.
        /// </summary>
        private bool CanExecuteManageStandardNotesCommand
        {
            get { return true; }
        }

        /// <summary>
        /// The setter is private, so only this class can replace the command instance that the
        /// ribbon binds to.
        /// </summary>
        public SimpleCommand<object, object> ManageStandardNotesCommand { get; private set; }

        /// <summary>
        /// Opens standard-notes management indirectly. It calls PreCommand and then broadcasts a
        /// message, and does not create a view itself.
        /// </summary>
        private void ExecuteManageStandardNotesCommand()
        {
            try
            {
                this.PreCommand();
                // The payload is the boolean true. The message key has to match the key the
                // receiving colleague registered, or nothing responds.
                Mediator.Instance.NotifyColleagues("Admin.ManageStandardNotesMessage", true);
            }
            catch (Exception ex)
            {
                ExceptionHelper.CheckExceptionType(ex, typeof(GlobalException));
                _messageBoxService.ShowError("ManageStandardNotesCommand Error:" + ex.Message);
                CurrentClientHelper.ClientAudit.LogException(ex, EventCategory.UserInterface);
            }
        }
        #endregion

        #region FIN: ManageJournals Command

        /// <summary>
        /// Always returns true.
        /// </summary>
        private bool CanExecuteManageJournalsCommand
        {
            get { return true; }
        }

        public SimpleCommand<object, object> ManageJournalsCommand { get; private set; }

        /// <summary>
        /// Same flow as the other messaging handlers: PreCommand, then a
        /// Financial.ManageJournalBatches broadcast with true as the payload.
        /// </summary>
        private void ExecuteManageJournalsCommand()
        {
            try
            {
                this.PreCommand();
                Mediator.Instance.NotifyColleagues("Financial.ManageJournalBatches", true);
            }
            catch (Exception ex)
            {
                ExceptionHelper.CheckExceptionType(ex, typeof(GlobalException));
                // The error text is prefixed with the command name, so the dialog shows which
                // ribbon action failed.
                _messageBoxService.ShowError("ManageJournalsCommand Error:" + ex.Message);
                CurrentClientHelper.ClientAudit.LogException(ex, EventCategory.UserInterface);
            }
        }

        #endregion

        #region FIN: ManageBudgets Command

        /// <summary>
        /// Always returns true.
        /// </summary>
        private bool CanExecuteManageBudgetsCommand
        {
            get { return true; }
        }

        public SimpleCommand<object, object> ManageBudgetsCommand { get; private set; }


        /// <summary>
        /// Calls PreCommand and then broadcasts Financial.ManageBudgets with a true payload.
        /// </summary>
        private void ExecuteManageBudgetsCommand()
        {
            try
            {
                this.PreCommand();
                Mediator.Instance.NotifyColleagues("Financial.ManageBudgets", true);
            }
            catch (Exception ex)
            {
                ExceptionHelper.CheckExceptionType(ex, typeof(GlobalException));
                _messageBoxService.ShowError("ManageBudgetsCommand Error:" + ex.Message);
                CurrentClientHelper.ClientAudit.LogException(ex, EventCategory.UserInterface);
            }
        }

        #endregion

        #region Cashbook: Balance Cash Drawer Command

        /// <summary>
        /// Always returns true.
        /// </summary>
        private bool CanExecuteBalanceCashDrawerCommand
        {
            get { return true; }
        }

        public SimpleCommand<object, object> BalanceCashDrawerCommand { get; private set; }

        /// <summary>
        /// Broadcasts Cashbook.SelectCashDrawer without calling PreCommand first, unlike the
        /// neighbouring cashbook handlers.
        /// </summary>
        private void ExecuteBalanceCashDrawerCommand()
        {
            try
            {
                Mediator.Instance.NotifyColleagues("Cashbook.SelectCashDrawer", true);
            }
            catch (Exception ex)
            {
                ExceptionHelper.CheckExceptionType(ex, typeof(GlobalException));
                _messageBoxService.ShowError("BalanceCashDrawerCommand Error:" + ex.Message);
                CurrentClientHelper.ClientAudit.LogException(ex, EventCategory.UserInterface);
            }
        }
        #endregion

        #region Cashbook: PrepareBankDeposit Command

        private bool CanExecutePrepareBankDepositCommand
        {
            get { return true; }
        }

        public SimpleCommand<object, object> PrepareBankDepositCommand { get; private set; }

        /// <summary>
        /// Calls PreCommand and then broadcasts Cashbook.PrepareBankDeposit with a true payload.
        /// </summary>
        private void ExecutePrepareBankDepositCommand()
        {
            try
            {
                this.PreCommand();
                Mediator.Instance.NotifyColleagues("Cashbook.PrepareBankDeposit", true);
            }
            catch (Exception ex)
            {
                ExceptionHelper.CheckExceptionType(ex, typeof(GlobalException));
                _messageBoxService.ShowError("PrepareBankDepositCommand Error:" + ex.Message);
                CurrentClientHelper.ClientAudit.LogException(ex, EventCategory.UserInterface);
            }
        }
        #endregion

        #region FIN: FinancialSetup Command

        private bool CanExecuteFinancialSetupCommand
        {
            get { return true; }
        }

        public SimpleCommand<object, object> FinancialSetupCommand { get; private set; }

        /// <summary>
        /// Calls PreCommand and then broadcasts Financial.SetupMessage.
        /// </summary>
        private void ExecuteFinancialSetupCommand()
        {
            try
            {
                this.PreCommand();
                // The payload is the integer 0, not the boolean true sent by most handlers. A
                // receiver that casts the payload must expect an int.
                Mediator.Instance.NotifyColleagues("Financial.SetupMessage", 0);
            }
            catch (Exception ex)
            {
                ExceptionHelper.CheckExceptionType(ex, typeof(GlobalException));
                _messageBoxService.ShowError("FinancialSetupCommand Error:" + ex.Message);
                CurrentClientHelper.ClientAudit.LogException(ex, EventCategory.UserInterface);
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether this journal batch can edited.
        /// </summary>
        /// <value>
        ///   <c>true</c> if this journal batch can edited; otherwise, <c>false</c>.
        /// </value>
        public bool CanEditJournalBatch
        {
            // Returns the backing field _canEditJournalBatch directly.
            get { return _canEditJournalBatch; }
            set
            {
                // Returns early on an unchanged value, so setting the same value twice raises no
                // PropertyChanged. For example, false then false notifies once at most.
                if (_canEditJournalBatch == value)
                {
                    return;
                }
                _canEditJournalBatch = value;
                // Notifies bound controls with the stored _canEditJournalBatchEventArgs instance
                // rather than building new event arguments on each change.
                this.NotifyPropertyChanged(_canEditJournalBatchEventArgs);
            }
        }

        #endregion

        #region FIN: FinForeignCurrencyRevaluation Command

        /// <summary>
        /// Always returns true.
        /// </summary>
        private bool CanExecuteFinForeignCurrencyRevaluationCommand
        {
            get { return true; }
        }

        public SimpleCommand<object, object> FinForeignCurrencyRevaluationCommand { get; private set; }

        /// <summary>
        /// Calls PreCommand and then broadcasts Financial.ForeignCurrencyRevaluation with true.
        /// </summary>
        private void ExecuteFinForeignCurrencyRevaluationCommand()
        {
            try
            {
                this.PreCommand();
                Mediator.Instance.NotifyColleagues("Financial.ForeignCurrencyRevaluation", true);
            }
            catch (Exception ex)
            {
                ExceptionHelper.CheckExceptionType(ex, typeof(GlobalException));
                // Here the message box shows only ex.Message, without the command-name prefix used
                // by the handlers above.
                _messageBoxService.ShowError(ex.Message);
                CurrentClientHelper.ClientAudit.LogException(ex, EventCategory.UserInterface);
            }
        }

        #endregion

        #region FIN: FinChangeFinancialYearStartingMonth Command

        private bool CanExecuteFinChangeFinancialYearStartingMonthCommand
        {
            get { return true; }
        }

        public SimpleCommand<object, object> FinChangeFinancialYearStartingMonthCommand { get; private set; }

        /// <summary>
        /// Calls PreCommand and then broadcasts Financial.ChangeFinancialYearStart with a true
        /// payload.
        /// </summary>
        private void ExecuteFinChangeFinancialYearStartingMonthCommand()
        {
            try
            {
                this.PreCommand();
                Mediator.Instance.NotifyColleagues("Financial.ChangeFinancialYearStart", true);
            }
            catch (Exception ex)
            {
                ExceptionHelper.CheckExceptionType(ex, typeof(GlobalException));
                _messageBoxService.ShowError(ex.Message);
                CurrentClientHelper.ClientAudit.LogException(ex, EventCategory.UserInterface);
            }
        }
        #endregion

        #region Cashbook: BankRec Command

        private bool CanExecuteBankRecCommand
        {
            get { return true; }
        }

        public SimpleCommand<object, object> BankRecCommand { get; private set; }

        /// <summary>
        /// Calls PreCommand and then broadcasts Cashbook.BankRec with true.
        /// </summary>
        private void ExecuteBankRecCommand()
        {
            try
            {
                this.PreCommand();
                Mediator.Instance.NotifyColleagues("Cashbook.BankRec", true);
            }
            catch (Exception ex)
            {
                ExceptionHelper.CheckExceptionType(ex, typeof(GlobalException));
                _messageBoxService.ShowError("BankRecCommand Error:" + ex.Message);
                CurrentClientHelper.ClientAudit.LogException(ex, EventCategory.UserInterface);
            }
        }

        #endregion

        #region Cashbook: BankRecPayment Command

        private bool CanExecuteBankRecPaymentCommand
        {
            get { return true; }
        }

        public SimpleCommand<object, object> BankRecPaymentCommand { get; private set; }

        /// <summary>
        /// Calls PreCommand and then broadcasts Cashbook.BankRecPayment with true.
        /// </summary>
        private void ExecuteBankRecPaymentCommand()
        {
            try
            {
                this.PreCommand();
                Mediator.Instance.NotifyColleagues("Cashbook.BankRecPayment", true);
            }
            catch (Exception ex)
            {
                ExceptionHelper.CheckExceptionType(ex, typeof(GlobalException));
                _messageBoxService.ShowError(ex.Message);
                CurrentClientHelper.ClientAudit.LogException(ex, EventCategory.UserInterface);
            }
        }
        #endregion

        #region Cashbook: BankRecReceipt Command

        private bool CanExecuteBankRecReceiptCommand
        {
            get { return true; }
        }

        public SimpleCommand<object, object> BankRecReceiptCommand { get; private set; }

        /// <summary>
        /// Calls PreCommand and then broadcasts Cashbook.BankRecReceipt with true.
        /// </summary>
        private void ExecuteBankRecReceiptCommand()
        {
            try
            {
                this.PreCommand();
                Mediator.Instance.NotifyColleagues("Cashbook.BankRecReceipt", true);
            }
            catch (Exception ex)
            {
                ExceptionHelper.CheckExceptionType(ex, typeof(GlobalException));
                _messageBoxService.ShowError(ex.Message);
                CurrentClientHelper.ClientAudit.LogException(ex, EventCategory.UserInterface);
            }
        }
        #endregion

        #region Cashbook: BankRecFundsTransfer Command

        private bool CanExecuteBankRecFundsTransferCommand
        {
            get { return true; }
        }

        public SimpleCommand<object, object> BankRecFundsTransferCommand { get; private set; }

        /// <summary>
        /// Calls PreCommand and then broadcasts Cashbook.BankRecFundsTransfer.
        /// </summary>
        private void ExecuteBankRecFundsTransferCommand()
        {
            try
            {
                this.PreCommand();
                // The payload is the enum value FundsTransferType.ToEquityAccount, not a flag, so
                // the receiver gets the transfer direction from this message.
                Mediator.Instance.NotifyColleagues("Cashbook.BankRecFundsTransfer", FundsTransferType.ToEquityAccount);
            }
            catch (Exception ex)
            {
                ExceptionHelper.CheckExceptionType(ex, typeof(GlobalException));
                _messageBoxService.ShowError(ex.Message);
                CurrentClientHelper.ClientAudit.LogException(ex, EventCategory.UserInterface);
            }
        }
        #endregion

        #region Cashbook: GSTSummaryReport Command

        private bool CanExecuteGSTSummaryReportCommand
        {
            get { return true; }
        }

        public SimpleCommand<object, object> GSTSummaryReportCommand { get; private set; }

        /// <summary>
        /// Asks the report area to load a view by broadcasting Report.LoadReportViewMessage with a
        /// ReportType, and does not call PreCommand.
        /// </summary>
        private void ExecuteGSTSummaryReportCommand()
        {
            try
            {
                // The ReportType value selects which report the receiver loads. This handler
                // passes CashbookGST.
                Mediator.Instance.NotifyColleagues("Report.LoadReportViewMessage", ReportType.CashbookGST);
            }
            catch (Exception ex)
            {
                ExceptionHelper.CheckExceptionType(ex, typeof(GlobalException));
                _messageBoxService.ShowError(ex.Message);
                CurrentClientHelper.ClientAudit.LogException(ex, EventCategory.UserInterface);
            }
        }

        #endregion

        #region Cashbook: GSTDetailReport Command

        private bool CanExecuteGSTDetailReportCommand
        {
            get { return true; }
        }

        public SimpleCommand<object, object> GSTDetailReportCommand { get; private set; }

        /// <summary>
        /// Sends the same message key and the same ReportType.CashbookGST payload as the GST
        /// summary handler, so both commands make identical requests.
        /// </summary>
        private void ExecuteGSTDetailReportCommand()
        {
            try
            {
                Mediator.Instance.NotifyColleagues("Report.LoadReportViewMessage", ReportType.CashbookGST);
            }
            catch (Exception ex)
            {
                ExceptionHelper.CheckExceptionType(ex, typeof(GlobalException));
                _messageBoxService.ShowError(ex.Message);
                CurrentClientHelper.ClientAudit.LogException(ex, EventCategory.UserInterface);
            }
        }

        #endregion

        #region Cashbook: ImportBankTrans Command

        private bool CanExecuteImportBankTransCommand
        {
            get { return true; }
        }

        public SimpleCommand<object, object> ImportBankTransCommand { get; private set; }

        /// <summary>
        /// Calls PreCommand and then broadcasts Cashbook.ImportBankTrans with a true payload.
        /// </summary>
        private void ExecuteImportBankTransCommand()
        {
            try
            {
                this.PreCommand();
                Mediator.Instance.NotifyColleagues("Cashbook.ImportBankTrans", true);
            }
            catch (Exception ex)
            {
                ExceptionHelper.CheckExceptionType(ex, typeof(GlobalException));
                _messageBoxService.ShowError("ImportBankTransCommand Error:" + ex.Message);
                CurrentClientHelper.ClientAudit.LogException(ex, EventCategory.UserInterface);
            }
        }
        #endregion

        #region Cashbook: CloseOffTax Command

        private bool CanExecuteCloseOffTaxCommand
        {
            get { return true; }
        }

        public SimpleCommand<object, object> CloseOffTaxCommand { get; private set; }

        /// <summary>
        /// Opens the tax close-off screen directly instead of sending a message.
        /// </summary>
        private void ExecuteCloseOffTaxCommand()
        {
            try
            {
                this.PreCommand();
                // A new CbCloseOffTaxViewModel is built on each invocation, so no state carries
                // over from a previous run of the dialog.
                CbCloseOffTaxViewModel model = new CbCloseOffTaxViewModel();
                // ShowDialog uses the shared "Common.GenericWindow" key, which hosts whichever
                // view model is passed in.
                InfViewModelBase._uiVisualizerService.ShowDialog("Common.GenericWindow", model);
            }
            catch (Exception ex)
            {
                ExceptionHelper.CheckExceptionType(ex, typeof(GlobalException));
                _messageBoxService.ShowError(ex.Message);
                CurrentClientHelper.ClientAudit.LogException(ex, EventCategory.UserInterface);
            }
        }
        #endregion

        #region Cashbook: ReverseCashTrans Command

        private bool CanExecuteReverseCashTransCommand
        {
            get { return true; }
        }

        public SimpleCommand<object, object> ReverseCashTransCommand { get; private set; }

        /// <summary>
        /// Calls PreCommand and then broadcasts Cashbook.ReverseTransaction with true.
        /// </summary>
        private void ExecuteReverseCashTransCommand()
        {
            try
            {
                this.PreCommand();
                Mediator.Instance.NotifyColleagues("Cashbook.ReverseTransaction", true);
            }
            catch (Exception ex)
            {
                ExceptionHelper.CheckExceptionType(ex, typeof(GlobalException));
                _messageBoxService.ShowError(ex.Message);
                CurrentClientHelper.ClientAudit.LogException(ex, EventCategory.UserInterface);
            }
        }
        #endregion

        #region Cashbook: PrintBankRec Command

        private bool CanExecutePrintBankRecCommand
        {
            get { return true; }
        }

        public SimpleCommand<object, object> PrintBankRecCommand { get; private set; }

        /// <summary>
        /// Without calling PreCommand, broadcasts Report.LoadReportViewMessage with
        /// ReportType.BankRec.
        /// </summary>
        private void ExecutePrintBankRecCommand()
        {
            try
            {
                Mediator.Instance.NotifyColleagues("Report.LoadReportViewMessage", ReportType.BankRec);
            }
            catch (Exception ex)
            {
                ExceptionHelper.CheckExceptionType(ex, typeof(GlobalException));
                _messageBoxService.ShowError(ex.Message);
                CurrentClientHelper.ClientAudit.LogException(ex, EventCategory.UserInterface);
            }
        }
        #endregion

        #region Cashbook: CashbookReprintReport Command

        private bool CanExecuteCashbookReprintReportCommand
        {
            get { return true; }
        }

        public SimpleCommand<object, object> CashbookReprintReportCommand { get; private set; }

        /// <summary>
        /// Broadcasts Cashbook.ReprintReports with true and does not call PreCommand.
        /// </summary>
        private void ExecuteCashbookReprintReportCommand()
        {
            try
            {
                Mediator.Instance.NotifyColleagues("Cashbook.ReprintReports", true);
            }
            catch (Exception ex)
            {
                ExceptionHelper.CheckExceptionType(ex, typeof(GlobalException));
                _messageBoxService.ShowError(ex.Message);
                CurrentClientHelper.ClientAudit.LogException(ex, EventCategory.UserInterface);
            }
        }
        #endregion

        #region Products: ManageProducts Command

        private bool CanExecuteManageProductsCommand
        {
            get { return true; }
        }

        public SimpleCommand<object, object> ManageProductsCommand { get; private set; }

        /// <summary>
        /// Unlike the other handlers, this one reads the command parameter to decide the flag it
        /// sends with Products.ManageProductsMessage.
        /// </summary>
        private void ExecuteManageProductsCommand(object args)
        {
            try
            {
                this.PreCommand();
                // Starts as false. TryParse also writes false when parsing fails, so anything
                // unrecognised means new products are not allowed.
                var isAllowNewProduct = false;
                // Convert.ToString turns a null parameter into an empty string, which fails to
                // parse and so yields false. A boolean true becomes "True", and both "True" and
                // "true" parse as true. Strings such as "1" or "yes" yield false.
                Boolean.TryParse(Convert.ToString(args), out isAllowNewProduct);
                Mediator.Instance.NotifyColleagues("Products.ManageProductsMessage", isAllowNewProduct);
            }
            catch (Exception ex)
            {
                ExceptionHelper.CheckExceptionType(ex, typeof(GlobalException));
                CurrentClientHelper.ClientAudit.LogException(ex, EventCategory.UserInterface);
                // In the product handlers the exception is logged before the message box appears,
                // the reverse of the order used in the financial and cashbook handlers.
                _messageBoxService.ShowError("ManageProductsCommand Error:" + ex.Message);
            }
        }

        #endregion

        #region Products: AddProduct Command

        private bool CanExecuteAddProductCommand
        {
            get { return true; }
        }

        public SimpleCommand<object, object> AddProductCommand { get; private set; }

        /// <summary>
        /// Calls PreCommand and then broadcasts Products.AddProductMessage with a true payload.
        /// </summary>
        private void ExecuteAddProductCommand()
        {
            try
            {
                this.PreCommand();
                Mediator.Instance.NotifyColleagues("Products.AddProductMessage", true);
            }
            catch (Exception ex)
            {
                ExceptionHelper.CheckExceptionType(ex, typeof(GlobalException));
                CurrentClientHelper.ClientAudit.LogException(ex, EventCategory.UserInterface);
                _messageBoxService.ShowError("AddProductCommand Error:" + ex.Message);
            }
        }

        #endregion

        #region Products: ProductEnquiry Command

        private bool CanExecuteProductEnquiryCommand
        {
            get { return true; }
        }

        public SimpleCommand<object, object> ProductEnquiryCommand { get; private set; }

        /// <summary>
        /// Opens the shared entity selector for products in read-only mode.
        /// </summary>
        private void ExecuteProductEnquiryCommand()
        {
            try
            {
                this.PreCommand();
                // The payload is a two-element object array with the ViewMode first and the
                // LookupGridType second. The enquiry, modify and duplicate handlers differ only in
                // the first element.
                Mediator.Instance.NotifyColleagues("Common.SelectEntityViewMessage",
                    new object[]
                    {
                        ViewMode.ViewOnlyMode,
                        LookupGridType.INProduct
                    });
            }
            catch (Exception ex)
            {
                ExceptionHelper.CheckExceptionType(ex, typeof(GlobalException));
                CurrentClientHelper.ClientAudit.LogException(ex, EventCategory.UserInterface);
                _messageBoxService.ShowError("ProductEnquiryCommand Error:" + ex.Message);
            }
        }

        #endregion

        #region Products: ModifyProduct Command

        /// <summary>
        /// The only CanExecute in this file that is not constant. It returns CanEditProduct, so the
        /// modify button's availability follows that property.
        /// </summary>
        private bool CanExecuteModifyProductCommand
        {
            get { return this.CanEditProduct; }
        }

        public SimpleCommand<object, object> ModifyProductCommand { get; private set; }

        private void ExecuteModifyProductCommand()
        {
            try
            {
                this.PreCommand();
                // Same selector message as the enquiry handler, but with ViewMode.EditMode as the
                // first element.
                Mediator.Instance.NotifyColleagues("Common.SelectEntityViewMessage",
                    new object[]
                    {
                        ViewMode.EditMode,
                        LookupGridType.INProduct
                    });
            }
            catch (Exception ex)
            {
                ExceptionHelper.CheckExceptionType(ex, typeof(GlobalException));
                CurrentClientHelper.ClientAudit.LogException(ex, EventCategory.UserInterface);
                _messageBoxService.ShowError("ModifyProductCommand Error:" + ex.Message);
            }
        }

        #endregion

        #region Products: DuplicateProduct Command

        private bool CanExecuteDuplicateProductCommand
        {
            get { return true; }
        }

        public SimpleCommand<object, object> DuplicateProductCommand { get; private set; }

        private void ExecuteDuplicateProductCommand()
        {
            try
            {
                this.PreCommand();
                // Same selector message with ViewMode.Duplicate, leaving the grid type as
                // INProduct.
                Mediator.Instance.NotifyColleagues("Common.SelectEntityViewMessage",
                    new object[]
                    {
                        ViewMode.Duplicate,
                        LookupGridType.INProduct
                    });
            }
            catch (Exception ex)
            {
                ExceptionHelper.CheckExceptionType(ex, typeof(GlobalException));
                CurrentClientHelper.ClientAudit.LogException(ex, EventCategory.UserInterface);
                _messageBoxService.ShowError("DuplicateProductCommand Error:" + ex.Message);
            }
        }
        #endregion

        #region Products: ProductsManualSale Command

        private bool CanExecuteProductsManualSaleCommand
        {
            get { return true; }
        }

        public SimpleCommand<object, object> ProductsManualSaleCommand { get; private set; }

        /// <summary>
        /// Broadcasts Products.ManualSaleMessage with true and does not call PreCommand.
        /// </summary>
        private void ExecuteProductsManualSaleCommand()
        {
            try
            {
                Mediator.Instance.NotifyColleagues("Products.ManualSaleMessage", true);
            }
            catch (Exception ex)
            {
                ExceptionHelper.CheckExceptionType(ex, typeof(GlobalException));
                _messageBoxService.ShowError(ex.Message);
                CurrentClientHelper.ClientAudit.LogException(ex, EventCategory.UserInterface);
            }
        }
        #endregion

        #region Products: ReceiveProducts Command

        private bool CanExecuteReceiveProductsCommand
        {
            get { return true; }
        }

        public SimpleCommand<object, object> ReceiveProductsCommand { get; private set; }

        /// <summary>
        /// Broadcasts Products.ReceiveProductsMessage with true and does not call PreCommand.
        /// </summary>
        private void ExecuteReceiveProductsCommand()
        {
            try
            {
                Mediator.Instance.NotifyColleagues("Products.ReceiveProductsMessage", true);
            }
            catch (Exception ex)
            {
                ExceptionHelper.CheckExceptionType(ex, typeof(GlobalException));
                _messageBoxService.ShowError(ex.Message);
                CurrentClientHelper.ClientAudit.LogException(ex, EventCategory.UserInterface);
            }
        }
        #endregion

        #region Products: TransferProducts Command

        private bool CanExecuteTransferProductsCommand
        {
            get { return true; }
        }

        public SimpleCommand<object, object> TransferProductsCommand { get; private set; }

        /// <summary>
        /// Broadcasts Products.TransferProductsMessage with true and does not call PreCommand.
        /// </summary>
        private void ExecuteTransferProductsCommand()
        {
            try
            {
                Mediator.Instance.NotifyColleagues("Products.TransferProductsMessage", true);
            }
            catch (Exception ex)
            {
                ExceptionHelper.CheckExceptionType(ex, typeof(GlobalException));
                _messageBoxService.ShowError(ex.Message);
                CurrentClientHelper.ClientAudit.LogException(ex, EventCategory.UserInterface);
            }
        }
        #endregion

        #region Products: WriteOffProducts Command

        private bool CanExecuteWriteOffProductsCommand
        {
            get { return true; }
        }

        public SimpleCommand<object, object> WriteOffProductsCommand { get; private set; }

        /// <summary>
        /// Broadcasts Products.WriteOffProductsMessage with true and does not call PreCommand.
        /// </summary>
        private void ExecuteWriteOffProductsCommand()
        {
            try
            {
                Mediator.Instance.NotifyColleagues("Products.WriteOffProductsMessage", true);
            }
            catch (Exception ex)
            {
                ExceptionHelper.CheckExceptionType(ex, typeof(GlobalException));
                _messageBoxService.ShowError(ex.Message);
                CurrentClientHelper.ClientAudit.LogException(ex, EventCategory.UserInterface);
            }
        }
        #endregion

        #region Products: OrderProducts Command

        private bool CanExecuteOrderProductsCommand
        {
            get { return true; }
        }

        public SimpleCommand<object, object> OrderProductsCommand { get; private set; }

        /// <summary>
        /// Broadcasts Products.OrderProductsMessage with true and does not call PreCommand.
        /// </summary>
        private void ExecuteOrderProductsCommand()
        {
            try
            {
                Mediator.Instance.NotifyColleagues("Products.OrderProductsMessage", true);
            }
            catch (Exception ex)
            {
                ExceptionHelper.CheckExceptionType(ex, typeof(GlobalException));
                _messageBoxService.ShowError(ex.Message);
                CurrentClientHelper.ClientAudit.LogException(ex, EventCategory.UserInterface);
            }
        }
        #endregion

        #region Products: SerialNumberHistory Command

        private bool CanExecuteSerialNumberHistoryCommand
        {
            get { return true; }
        }

        public SimpleCommand<object, object> SerialNumberHistoryCommand { get; private set; }

        /// <summary>
        /// Broadcasts Products.SerialHistoryMessage with true and does not call PreCommand.
        /// </summary>
        private void ExecuteSerialNumberHistoryCommand()
        {
            try
            {
                Mediator.Instance.NotifyColleagues("Products.SerialHistoryMessage", true);
            }
            catch (Exception ex)
            {
                ExceptionHelper.CheckExceptionType(ex, typeof(GlobalException));
                _messageBoxService.ShowError(ex.Message);
                CurrentClientHelper.ClientAudit.LogException(ex, EventCategory.UserInterface);
            }
        }
        #endregion

        #region Products: SearchBarcodes Command

        private bool CanExecuteSearchBarcodesCommand
        {
            get { return true; }
        }

        public SimpleCommand<object, object> SearchBarcodesCommand { get; private set; }

        /// <summary>
        /// Broadcasts Products.SearchBarcodesMessage with true and does not call PreCommand.
        /// </summary>
        private void ExecuteSearchBarcodesCommand()
        {
            try
            {
                Mediator.Instance.NotifyColleagues("Products.SearchBarcodesMessage", true);
            }
            catch (Exception ex)
            {
                ExceptionHelper.CheckExceptionType(ex, typeof(GlobalException));
                _messageBoxService.ShowError(ex.Message);
                CurrentClientHelper.ClientAudit.LogException(ex, EventCategory.UserInterface);
            }
        }

        #endregion

        #region Products: AssembleKitset Command

        private bool CanExecuteAssembleKitsetCommand
        {
            get { return true; }
        }

        public SimpleCommand<object, object> AssembleKitsetCommand { get; private set; }

        /// <summary>
        /// Broadcasts Products.AssembleKitsetMessage with true and does not call PreCommand.
        /// </summary>
        private void ExecuteAssembleKitsetCommand()
        {
            try
            {
                Mediator.Instance.NotifyColleagues("Products.AssembleKitsetMessage", true);
            }
            catch (Exception ex)
            {
                ExceptionHelper.CheckExceptionType(ex, typeof(GlobalException));
                _messageBoxService.ShowError(ex.Message);
                CurrentClientHelper.ClientAudit.LogException(ex, EventCategory.UserInterface);
            }
        }

        #endregion

        #region Products: DisassembleKitset Command

        private bool CanExecuteDisassembleKitsetCommand
        {
            get { return true; }
        }

        public SimpleCommand<object, object> DisassembleKitsetCommand { get; private set; }

        /// <summary>
        /// Broadcasts Products.DisassembleKitsetMessage with true and does not call PreCommand.
        /// </summary>
        private void ExecuteDisassembleKitsetCommand()
        {
            try
            {
                Mediator.Instance.NotifyColleagues("Products.DisassembleKitsetMessage", true);
            }
            catch (Exception ex)
            {
                ExceptionHelper.CheckExceptionType(ex, typeof(GlobalException));
                _messageBoxService.ShowError(ex.Message);
                CurrentClientHelper.ClientAudit.LogException(ex, EventCategory.UserInterface);
            }
        }

        #endregion

        #region Products: ProductsRecostCalulatePrices Command

        private bool CanExecuteProductsRecostCalulatePricesCommand
        {
            get { return true; }
        }

        public SimpleCommand<object, object> ProductsRecostCalulatePricesCommand { get; private set; }

        /// <summary>
        /// Opens the price recalculation dialog directly, without PreCommand or a mediator message.
        /// </summary>
        private void ExecuteProductsRecostCalulatePricesCommand()
        {
            try
            {
                ProductRecalculatePricesViewModel model = new ProductRecalculatePricesViewModel();
                // IsSingleMode is set to false before the dialog is shown, so the view model is
                // configured before the window displays it.
                model.IsSingleMode = false;
                InfViewModelBase._uiVisualizerService.ShowDialog("Common.GenericWindow", model);
            }
            catch (Exception ex)
            {
                ExceptionHelper.CheckExceptionType(ex, typeof(GlobalException));
                _messageBoxService.ShowError(ex.Message);
                CurrentClientHelper.ClientAudit.LogException(ex, EventCategory.UserInterface);
            }
        }

        #endregion

        #region Products: ProductsUpdatePromotionDates Command

        private bool CanExecuteUpdatePromotionDatesCommand
        {
            get { return true; }
        }

        public SimpleCommand<object, object> UpdatePromotionDatesCommand { get; private set; }

        /// <summary>
        /// Opens the promotion date update dialog directly in the generic window, with a new view
        /// model on each invocation.
        /// </summary>
        private void ExecuteUpdatePromotionDatesCommand()
        {
            try
            {
                ProductUpdatePromoDatesViewModel model = new ProductUpdatePromoDatesViewModel();
                InfViewModelBase._uiVisualizerService.ShowDialog("Common.GenericWindow", model);
            }
            catch (Exception ex)
            {
                ExceptionHelper.CheckExceptionType(ex, typeof(GlobalException));
                _messageBoxService.ShowError(ex.Message);
                CurrentClientHelper.ClientAudit.LogException(ex, EventCategory.UserInterface);
            }
        }

        #endregion

        #region Products: ProductsUpdatePrices Command

        /// <summary>
        /// Always returns true.
        /// </summary>
        private bool CanExecuteUpdatePricesCommand
        {
            get { return true; }
        }

        /// <summary>
        /// Public command with a private setter, like the others here, so only this class assigns
        /// the instance the ribbon binds to.
        /// </summary>
        public SimpleCommand<object, object> UpdatePricesCommand { get; private set; }

        #endregion

    }
}
