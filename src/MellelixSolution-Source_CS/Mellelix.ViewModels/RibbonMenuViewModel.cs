/*
 * Handles the ribbon menu's commands in one part of a partial WPF view model. Most Execute methods
 * either open a modal dialog through _uiVisualizerService with a newly built view model, or
 * broadcast a string-keyed message through the Cinch Mediator singleton, leaving the real work to
 * whichever sinks registered that key. The rest start a process, shut the application down or call
 * the fixed-asset client directly. Many handlers call PreCommand first, so its effects are in
 * place before the dialog or message. Each Execute method wraps its work in a try/catch that
 * checks the exception type, shows the message and logs it through the client audit.
 */
namespace Infusion.ViewModels
{
    #region bindings
    using System;
    using System.Diagnostics;
    using Cinch;
    using Infusion.CommonUtilities;
    using Infusion.CommonUtilities.Exceptions;
    using Infusion.DataObjects;
    using Infusion.DataObjects.Customers;
    using Infusion.BFProxy;
    using Infusion.CommonUtilities.Helpers;
    using MEFedMVVM.ViewModelLocator;
    using System.ComponentModel.Composition;
    using System.Windows;
    using Infusion.ViewModels.Helpers;
    #endregion

    #region class definition
    public partial class RibbonMenuViewModel : InfViewModelBase
    {
        #region Update Prices Command

        /// <summary>
        /// ExecuteUpdatePricesCommand
        /// </summary>
        private void ExecuteUpdatePricesCommand()
        {
            // This handler does not call PreCommand, unlike the label and customer handlers below,
            // so nothing PreCommand sets up happens before this dialog opens.
            try
            {
                // A new view model is built on every call, so the dialog never starts with state
                // left from an earlier opening.
                var vm = new ProductUpdatePricesViewModel();
                // ShowDialog is modal, so this method does not return until the window closes.
                // Every dialog in this class uses the same generic window key, and the view model
                // supplies the content.
                _uiVisualizerService.ShowDialog("Common.GenericWindow", vm);
            }
            catch (Exception ex)
            {
                // This is the shared catch pattern. CheckExceptionType is given the
                // GlobalException type first, then the raw exception message is shown, then the
                // exception is logged. If CheckExceptionType itself throws, the two later steps do
                // not run.
                ExceptionHelper.CheckExceptionType(ex, typeof(GlobalException));
                _messageBoxService.ShowError(ex.Message);
                CurrentClientHelper.ClientAudit.LogException(ex);
            }
        }
        #endregion   
     
        #region Customer Quick Print Command

        /// <summary>
        /// CanExecuteCustomerLabelQuickPrintCommand
        /// </summary>
        private bool CanExecuteCustomerLabelQuickPrintCommand
        {
            // This always returns true, so no state disables the command; every CanExecute
            // property in this class does the same.
            get { return true; }
        }

        /// <summary>
        /// CustomerLabelQuickPrintCommand
        /// </summary>
        public SimpleCommand<object, object> CustomerLabelQuickPrintCommand { get; private set; }

        /// <summary>
        /// ExecuteCustomerLabelQuickPrintCommand
        /// </summary>
        private void ExecuteCustomerLabelQuickPrintCommand()
        {
            // PreCommand sits inside the try, so a failure there is reported and logged like any
            // other and no dialog opens.
            try
            {
                this.PreCommand();
                // The view model is constructed after PreCommand, so whatever PreCommand changes
                // is already in place when it is built.
                var vm = new LabelQuickPrintCustomerViewModel();
                _uiVisualizerService.ShowDialog("Common.GenericWindow", vm);
            }
            catch (Exception ex)
            {
                ExceptionHelper.CheckExceptionType(ex, typeof(GlobalException));
                _messageBoxService.ShowError(ex.Message);
                // Logging comes last in this catch, so if ShowError throws, the exception is not
                // logged.
                CurrentClientHelper.ClientAudit.LogException(ex);
            }
        }

        #endregion

        #region ProductLabelQuickPrint Command

        /// <summary>
        /// CanExecuteProductLabelQuickPrintCommand
        /// </summary>
        private bool CanExecuteProductLabelQuickPrintCommand
        {
            get { return true; }
        }

        /// <summary>
        /// ProductLabelQuickPrintCommand
        /// </summary>
        public SimpleCommand<object, object> ProductLabelQuickPrintCommand { get; private set; }

        /// <summary>
        /// ExecuteProductLabelQuickPrintCommand
        /// </summary>
        private void ExecuteProductLabelQuickPrintCommand()
        {
            try
            {
                // This follows the same order as the customer label handler: PreCommand, then a
                // fresh view model, then the modal window.
                this.PreCommand();
                var vm = new LabelQuickPrintProductViewModel();
                _uiVisualizerService.ShowDialog("Common.GenericWindow", vm);
            }
            catch (Exception ex)
            {
                ExceptionHelper.CheckExceptionType(ex, typeof(GlobalException));
                _messageBoxService.ShowError(ex.Message);
                CurrentClientHelper.ClientAudit.LogException(ex);
            }
        }

        #endregion

        #region ProductsStocktake Command

        /// <summary>
        /// CanExecuteProductsStocktakeCommand
        /// </summary>
        private bool CanExecuteProductsStocktakeCommand
        {
            get { return true; }
        }

        /// <summary>
        /// ProductsStocktakeCommand
        /// </summary>
        public SimpleCommand<object, object> ProductsStocktakeCommand { get; private set; }

        /// <summary>
        /// ExecuteProductsStocktakeCommand
        /// </summary>
        private void ExecuteProductsStocktakeCommand()
        {
            try
            {
                // This handler only broadcasts; the stocktake itself is done by the sink
                // registered for this exact key. The constant true payload is sent as a bool and
                // carries no other data.
                Mediator.Instance.NotifyColleagues("Products.StocktakeMessage", true);
            }
            catch (Exception ex)
            {
                ExceptionHelper.CheckExceptionType(ex, typeof(GlobalException));
                _messageBoxService.ShowError(ex.Message);
                CurrentClientHelper.ClientAudit.LogException(ex);
            }
        }
        #endregion

        #region ManagePricebooks Command

        /// <summary>
        /// CanExecuteManagePricebooksCommand
        /// </summary>
        private bool CanExecuteManagePricebooksCommand
        {
            get { return true; }
        }

        /// <summary>
        /// ManagePricebooksCommand
        /// </summary>
        public SimpleCommand<object, object> ManagePricebooksCommand { get; private set; }

        /// <summary>
        /// ExecuteManagePricebooksCommand
        /// </summary>
        private void ExecuteManagePricebooksCommand()
        {
            try
            {
                // Like the stocktake handler, this skips PreCommand and leaves the pricebook work
                // to the sink for this key.
                Mediator.Instance.NotifyColleagues("Products.ManagePricebooksMessage", true);
            }
            catch (Exception ex)
            {
                ExceptionHelper.CheckExceptionType(ex, typeof(GlobalException));
                _messageBoxService.ShowError(ex.Message);
                CurrentClientHelper.ClientAudit.LogException(ex);
            }
        }
        #endregion

        #region Customer - ManageCustomers Command

        /// <summary>
        /// CanExecuteManageCustomersCommand
        /// </summary>
        private bool CanExecuteManageCustomersCommand
        {
            get { return true; }
        }

        /// <summary>
        /// ManageCustomersCommand
        /// </summary>
        public SimpleCommand<object, object> ManageCustomersCommand { get; private set; }

        /// <summary>
        /// ExecuteManageCustomersCommand
        /// </summary>
        /// <param name="args">The args.</param>
        private void ExecuteManageCustomersCommand(object args)
        {
            try
            {
                // PreCommand runs before the parameter is examined, so it still runs when the
                // parameter turns out to be unusable.
                this.PreCommand();

                // The value defaults to false, and TryParse leaves it false for any text other
                // than a case-insensitive "true". For example, "True" sends true, while "yes" or
                // the number 1 sends false.
                var parsedArgs = false;
                // ToString on a null parameter throws NullReferenceException, which lands in the
                // catch below, so no message is sent in that case. A boxed bool false becomes
                // "False", which parses to false.
                bool.TryParse(args.ToString(), out parsedArgs);
                // A bool is sent even when parsing failed, so sinks cannot tell a false parameter
                // from an unparsable one.
                Mediator.Instance.NotifyColleagues("Customers.ManageCustomersMessage", parsedArgs);
            }
            catch (Exception ex)
            {
                ExceptionHelper.CheckExceptionType(ex, typeof(GlobalException));
                _messageBoxService.ShowError(ex.Message);
                CurrentClientHelper.ClientAudit.LogException(ex);
            }
        }
        #endregion
        
        #region Customer - AddCustomer Command

        /// <summary>
        /// CanExecuteAddCustomerCommand
        /// </summary>
        private bool CanExecuteAddCustomerCommand
        {
            get { return true; }
        }

        /// <summary>
        /// AddCustomerCommand
        /// </summary>
        public SimpleCommand<object, object> AddCustomerCommand { get; private set; }

        /// <summary>
        /// ExecuteAddCustomerCommand
        /// </summary>
        private void ExecuteAddCustomerCommand()
        {
            try
            {
                this.PreCommand();

                // The payload is a constant true; its only content is its bool type, and the sink
                // for this key decides what to open.
                Mediator.Instance.NotifyColleagues("Customers.AddCustomerMessage", true);
            }
            catch (Exception ex)
            {
                ExceptionHelper.CheckExceptionType(ex, typeof(GlobalException));
                _messageBoxService.ShowError(ex.Message);
                CurrentClientHelper.ClientAudit.LogException(ex);
            }
        }
        #endregion
      
        #region Customer - EnterInvoice Command

        /// <summary>
        /// CanExecuteCustomerEnterInvoiceCommand
        /// </summary>
        private bool CanExecuteCustomerEnterInvoiceCommand
        {
            get { return true; }
        }

        /// <summary>
        /// CustomerEnterInvoiceCommand
        /// </summary>
        public SimpleCommand<object, object> CustomerEnterInvoiceCommand { get; private set; }

        /// <summary>
        /// ExecuteCustomerEnterInvoiceCommand
        /// </summary>
        private void ExecuteCustomerEnterInvoiceCommand()
        {
            try
            {
                this.PreCommand();

                // The cast gives the null a type. NotifyColleagues infers its generic parameter
                // from the argument, and a bare null has no type to infer from, so the message
                // goes out as DOCustomer with a null value.
                Mediator.Instance.NotifyColleagues("Customers.PendingInvoicesMessage", (DOCustomer)null);
            }
            catch (Exception ex)
            {
                ExceptionHelper.CheckExceptionType(ex, typeof(GlobalException));
                _messageBoxService.ShowError(ex.Message);
                CurrentClientHelper.ClientAudit.LogException(ex);
            }
        }
        #endregion

        #region Customer - PrepareQuote Command

        /// <summary>
        /// CanExecuteCustomerPrepareQuoteCommand
        /// </summary>
        private bool CanExecuteCustomerPrepareQuoteCommand
        {
            get { return true; }
        }

        /// <summary>
        /// CustomerPrepareQuoteCommand
        /// </summary>
        public SimpleCommand<object, object> CustomerPrepareQuoteCommand { get; private set; }

        /// <summary>
        /// ExecuteCustomerPrepareQuoteCommand
        /// </summary>
        private void ExecuteCustomerPrepareQuoteCommand()
        {
            try
            {
                this.PreCommand();

                // This uses the same typed-null DOCustomer pattern as the invoice handler, sent
                // under the customer quotes key.
                Mediator.Instance.NotifyColleagues("Customers.PendingQuotesCustomerMessage", (DOCustomer)null);
            }
            catch (Exception ex)
            {
                ExceptionHelper.CheckExceptionType(ex, typeof(GlobalException));
                _messageBoxService.ShowError(ex.Message);
                CurrentClientHelper.ClientAudit.LogException(ex);
            }
        }
        #endregion

        #region Customer - PendingQuotes Command

        /// <summary>
        /// CanExecutePendingQuotesCommand
        /// </summary>
        private bool CanExecutePendingQuotesCommand
        {
            get { return true; }
        }

        /// <summary>
        /// PendingQuotesCommand
        /// </summary>
        public SimpleCommand<object, object> PendingQuotesCommand { get; private set; }

        /// <summary>
        /// ExecutePendingQuotesCommand
        /// </summary>
        private void ExecutePendingQuotesCommand()
        {
            try
            {
                this.PreCommand();

                // The key is an ordinary string, and its trailing space is part of it. A sink
                // receives this message only if it registered with exactly the same text.
                Mediator.Instance.NotifyColleagues("Customers.PendingQuotesAllMessage ", true);
            }
            catch (Exception ex)
            {
                ExceptionHelper.CheckExceptionType(ex, typeof(GlobalException));
                _messageBoxService.ShowError(ex.Message);
                CurrentClientHelper.ClientAudit.LogException(ex);
            }
        }
        #endregion

        #region Customer - DeleteExpiredQuotes Command

        /// <summary>
        /// CanExecuteDeleteExpiredQuotesCommand
        /// </summary>
        private bool CanExecuteDeleteExpiredQuotesCommand
        {
            get { return true; }
        }

        /// <summary>
        /// DeleteExpiredQuotesCommand
        /// </summary>
        public SimpleCommand<object, object> DeleteExpiredQuotesCommand { get; private set; }

        /// <summary>
        /// ExecuteDeleteExpiredQuotesCommand
        /// </summary>
        private void ExecuteDeleteExpiredQuotesCommand()
        {
            try
            {
                this.PreCommand();

                // This handler asks for no confirmation, unlike the accumulated depreciation
                // handler; any deletion is done by the sink for this key.
                Mediator.Instance.NotifyColleagues("Customers.DeleteExpiredQuotesMessage", true);
            }
            catch (Exception ex)
            {
                ExceptionHelper.CheckExceptionType(ex, typeof(GlobalException));
                _messageBoxService.ShowError(ex.Message);
                CurrentClientHelper.ClientAudit.LogException(ex);
            }
        }
        #endregion

        #region Customer - DuplicateQuote Command

        /// <summary>
        /// CanExecuteDuplicateQuoteCommand
        /// </summary>
        private bool CanExecuteDuplicateQuoteCommand
        {
            get { return true; }
        }

        /// <summary>
        /// DuplicateQuoteCommand
        /// </summary>
        public SimpleCommand<object, object> DuplicateQuoteCommand { get; private set; }

        /// <summary>
        /// ExecuteDuplicateQuoteCommand
        /// </summary>
        private void ExecuteDuplicateQuoteCommand()
        {
            try
            {
                this.PreCommand();

                // The typed null makes sinks receive a DOCustomerQuote-typed message whose value
                // is null.
                Mediator.Instance.NotifyColleagues("Customers.DuplicateQuoteMessage", (DOCustomerQuote)null);
            }
            catch (Exception ex)
            {
                ExceptionHelper.CheckExceptionType(ex, typeof(GlobalException));
                _messageBoxService.ShowError(ex.Message);
                CurrentClientHelper.ClientAudit.LogException(ex);
            }
        }
        #endregion

        #region Customer - ManageInvoices Command

        /// <summary>
        /// CanExecuteCustomerManageInvoicesCommand
        /// </summary>
        private bool CanExecuteCustomerManageInvoicesCommand
        {
            get { return true; }
        }

        /// <summary>
        /// CustomerManageInvoicesCommand
        /// </summary>
        public SimpleCommand<object, object> CustomerManageInvoicesCommand { get; private set; }

        /// <summary>
        /// ExecuteCustomerManageInvoicesCommand
        /// </summary>
        private void ExecuteCustomerManageInvoicesCommand()
        {
            try
            {
                this.PreCommand();

                Mediator.Instance.NotifyColleagues("Customers.ManageInvoicesMessage", true);
            }
            catch (Exception ex)
            {
                ExceptionHelper.CheckExceptionType(ex, typeof(GlobalException));
                _messageBoxService.ShowError(ex.Message);
                CurrentClientHelper.ClientAudit.LogException(ex);
            }
        }
        #endregion
       
        #region Customer - ManageBackorders Command

        /// <summary>
        /// CanExecuteCustomerManageBackordersCommand
        /// </summary>
        private bool CanExecuteCustomerManageBackordersCommand
        {
            get { return true; }
        }

        /// <summary>
        /// CustomerManageBackordersCommand
        /// </summary>
        public SimpleCommand<object, object> CustomerManageBackordersCommand { get; private set; }

        /// <summary>
        /// ExecuteCustomerManageBackordersCommand
        /// </summary>
        private void ExecuteCustomerManageBackordersCommand()
        {
            try
            {
                this.PreCommand();

                Mediator.Instance.NotifyColleagues("Customers.ManageBackordersMessage", true);
            }
            catch (Exception ex)
            {
                ExceptionHelper.CheckExceptionType(ex, typeof(GlobalException));
                _messageBoxService.ShowError(ex.Message);
                CurrentClientHelper.ClientAudit.LogException(ex);
            }
        }
        #endregion

        #region Customer - ManagePayments Command

        /// <summary>
        /// CanExecuteCustomerManagePaymentsCommand
        /// </summary>
        private bool CanExecuteCustomerManagePaymentsCommand
        {
            get { return true; }
        }

        /// <summary>
        /// CustomerManagePaymentsCommand
        /// </summary>
        public SimpleCommand<object, object> CustomerManagePaymentsCommand { get; private set; }

        /// <summary>
        /// ExecuteCustomerManagePaymentsCommand
        /// </summary>
        private void ExecuteCustomerManagePaymentsCommand()
        {
            try
            {
                this.PreCommand();

                // This uses the same typed-null DOCustomer payload as the invoice and quote
                // handlers, not the true sent by its neighbours.
                Mediator.Instance.NotifyColleagues("Customers.ManagePaymentsMessage", (DOCustomer)null);
            }
            catch (Exception ex)
            {
                ExceptionHelper.CheckExceptionType(ex, typeof(GlobalException));
                _messageBoxService.ShowError(ex.Message);
                CurrentClientHelper.ClientAudit.LogException(ex);
            }
        }
        #endregion
        
        #region Customer - PrintStatements

        /// <summary>
        /// CanExecutePrintStatementsCommand
        /// </summary>
        private bool CanExecutePrintStatementsCommand
        {
            get { return true; }
        }

        /// <summary>
        /// PrintStatementsCommand
        /// </summary>
        public SimpleCommand<object, object> PrintStatementsCommand { get; private set; }

        /// <summary>
        /// ExecutePrintStatementsCommand
        /// </summary>
        private void ExecutePrintStatementsCommand()
        {
            try
            {
                this.PreCommand();

                Mediator.Instance.NotifyColleagues("Customers.PrintStatementsMessage", true);
            }
            catch (Exception ex)
            {
                ExceptionHelper.CheckExceptionType(ex, typeof(GlobalException));
                _messageBoxService.ShowError(ex.Message);
                CurrentClientHelper.ClientAudit.LogException(ex);
            }
        }
        #endregion

        #region Customers - Finance Charges Command

        /// <summary>
        /// CanExecuteCustomerFinanceChargesCommand
        /// </summary>
        private bool CanExecuteCustomerFinanceChargesCommand
        {
            get { return true; }
        }

        /// <summary>
        /// CustomerFinanceChargesCommand
        /// </summary>
        public SimpleCommand<object, object> CustomerFinanceChargesCommand { get; private set; }

        /// <summary>
        /// ExecuteCustomerFinanceChargesCommand
        /// </summary>
        private void ExecuteCustomerFinanceChargesCommand()
        {
            try
            {
                this.PreCommand();

                // This key puts an underscore after the area name, where most keys here use a dot.
                // A sink must register with the same spelling to receive it.
                Mediator.Instance.NotifyColleagues("Customers_FinanceChargesMessage", true);
            }
            catch (Exception ex)
            {
                ExceptionHelper.CheckExceptionType(ex, typeof(GlobalException));
                _messageBoxService.ShowError(ex.Message);
                CurrentClientHelper.ClientAudit.LogException(ex);
            }
        }
        #endregion

        #region Customers - Match Invoices To Credit Notes Command

        /// <summary>
        /// CanExecuteCustomerMatchInvoicesToCreditNotesCommand
        /// </summary>
        private bool CanExecuteCustomerMatchInvoicesToCreditNotesCommand
        {
            get { return true; }
        }

        /// <summary>
        /// CustomerMatchInvoicesToCreditNotesCommand
        /// </summary>
        public SimpleCommand<object, object> CustomerMatchInvoicesToCreditNotesCommand { get; private set; }

        /// <summary>
        /// ExecuteCustomerMatchInvoicesToCreditNotesCommand
        /// </summary>
        private void ExecuteCustomerMatchInvoicesToCreditNotesCommand()
        {
            try
            {
                this.PreCommand();

                // This key uses the underscore form, like the finance charges key above.
                Mediator.Instance.NotifyColleagues("Customers_MatchInvoicesToCreditNotesMessage", true);
            }
            catch (Exception ex)
            {
                ExceptionHelper.CheckExceptionType(ex, typeof(GlobalException));
                _messageBoxService.ShowError(ex.Message);
                CurrentClientHelper.ClientAudit.LogException(ex);
            }
        }
        #endregion

        #region Customer - Credit Management Command

        /// <summary>
        /// CanExecuteCustomerCreditManagementCommand
        /// </summary>
        private bool CanExecuteCustomerCreditManagementCommand
        {
            get { return true; }
        }

        /// <summary>
        /// CustomerCreditManagementCommand
        /// </summary>
        public SimpleCommand<object, object> CustomerCreditManagementCommand { get; private set; }

        /// <summary>
        /// ExecuteCustomerCreditManagementCommand
        /// </summary>
        private void ExecuteCustomerCreditManagementCommand()
        {
            try
            {
                this.PreCommand();

                Mediator.Instance.NotifyColleagues("Customers.CreditManagementMessage", true);
            }
            catch (Exception ex)
            {
                ExceptionHelper.CheckExceptionType(ex, typeof(GlobalException));
                _messageBoxService.ShowError(ex.Message);
                CurrentClientHelper.ClientAudit.LogException(ex);
            }
        }
        #endregion

        #region Customer - EnterAdjustment Command

        /// <summary>
        /// CanExecuteCustomerEnterAdjustmentCommand
        /// </summary>
        private bool CanExecuteCustomerEnterAdjustmentCommand
        {
            get { return true; }
        }

        /// <summary>
        /// CustomerEnterAdjustmentCommand
        /// </summary>
        public SimpleCommand<object, object> CustomerEnterAdjustmentCommand { get; private set; }

        /// <summary>
        /// ExecuteCustomerEnterAdjustmentCommand
        /// </summary>
        private void ExecuteCustomerEnterAdjustmentCommand()
        {
            try
            {
                this.PreCommand();

                Mediator.Instance.NotifyColleagues("Customers.EnterAdjustmentMessage", true);
            }
            catch (Exception ex)
            {
                ExceptionHelper.CheckExceptionType(ex, typeof(GlobalException));
                _messageBoxService.ShowError(ex.Message);
                CurrentClientHelper.ClientAudit.LogException(ex);
            }
        }
        #endregion

        #region Customer - ElectronicMarketing Command

        /// <summary>
        /// CanExecuteCustomerElectronicMarketingCommand
        /// </summary>
        private bool CanExecuteCustomerElectronicMarketingCommand
        {
            get { return true; }
        }

        /// <summary>
        /// CustomerElectronicMarketingCommand
        /// </summary>
        public SimpleCommand<object, object> CustomerElectronicMarketingCommand { get; private set; }

        /// <summary>
        /// ExecuteCustomerElectronicMarketingCommand
        /// </summary>
        private void ExecuteCustomerElectronicMarketingCommand()
        {
            try
            {
                this.PreCommand();

                Mediator.Instance.NotifyColleagues("Customers.ElectronicMarketingMessage", true);
            }
            catch (Exception ex)
            {
                ExceptionHelper.CheckExceptionType(ex, typeof(GlobalException));
                _messageBoxService.ShowError(ex.Message);
                CurrentClientHelper.ClientAudit.LogException(ex);
            }
        }
        #endregion

        #region Customers - Print Address Labels Command

        /// <summary>
        /// CanExecuteCustomerPrintAddressLabelsCommand
        /// </summary>
        private bool CanExecuteCustomerPrintAddressLabelsCommand
        {
            get { return true; }
        }

        /// <summary>
        /// CustomerPrintAddressLabelsCommand
        /// </summary>
        public SimpleCommand<object, object> CustomerPrintAddressLabelsCommand { get; private set; }

        /// <summary>
        /// ExecuteCustomerPrintAddressLabelsCommand
        /// </summary>
        private void ExecuteCustomerPrintAddressLabelsCommand(object type)
        {
            try
            {
                // PreCommand runs before the cast below, so it still runs when the parameter has
                // the wrong type.
                this.PreCommand();

                // Unlike the other customer handlers, this one forwards its own parameter. The
                // cast expects a ReportType; any other type throws InvalidCastException, which the
                // catch reports and logs without sending anything. The key sits under Report, not
                // Customers.
                Mediator.Instance.NotifyColleagues("Report.LoadLabelScheduleViewMessage", (ReportType)type);
            }
            catch (Exception ex)
            {
                ExceptionHelper.CheckExceptionType(ex, typeof(GlobalException));
                _messageBoxService.ShowError(ex.Message);
                CurrentClientHelper.ClientAudit.LogException(ex);
            }
        }
        #endregion
        #region Menu - LoadSearchView

        /// <summary>
        /// CanExecuteLoadDefaultSearchCommand
        /// </summary>
        private bool CanExecuteLoadDefaultSearchCommand
        {
            get { return true; }
        }

        /// <summary>
        /// LoadDefaultSearchCommand
        /// </summary>
        public SimpleCommand<object, object> LoadDefaultSearchCommand { get; private set; }
        
        /// <summary>
        /// ExecuteLoadDefaultSearchCommand
        /// </summary>
        private void ExecuteLoadDefaultSearchCommand(object x)
        {
            try
            {
                // BeginInvoke queues the lambda and returns at once, so this try/catch only covers
                // the queuing. A failed cast or an error inside LoadDefaultSearchView happens
                // later on the dispatcher and is not caught here. CurrentDispatcher belongs to the
                // calling thread, which is the UI thread when WPF input invokes the command.
                System.Windows.Threading.Dispatcher.CurrentDispatcher.BeginInvoke(
                  new Action(() =>
                  {
                      // The parameter must be an EventToCommandArgs. Its CommandParameter, not the
                      // parameter itself, carries the tab header.
                      var args = (EventToCommandArgs)x;

                      // A null CommandParameter does nothing. Any other value is turned into text
                      // with ToString, so a header object for Customers arrives as "Customers".
                      if (args.CommandParameter != null)
                      {
                          LoadDefaultSearchView(args.CommandParameter.ToString());

                      }
                  }),
                  System.Windows.Threading.DispatcherPriority.Normal);
            }
            catch (Exception ex)
            {
                ExceptionHelper.CheckExceptionType(ex, typeof(GlobalException));
                CurrentClientHelper.ClientAudit.LogException(ex);
                // This catch logs before showing the error, and prefixes the command name to the
                // text shown.
                _messageBoxService.ShowError("LoadDefaultSearchCommand Error:" + ex.Message);
            }
        }

        /// <summary>
        /// Loads the default search view.
        /// </summary>
        /// <param name="tabHeader">The tab header.</param>
        [MediatorMessageSink("Common.LoadDefaultSearchView")]
        private void LoadDefaultSearchView(string tabHeader)
        {
            // Three conditions must all hold: the header is not null, empty or whitespace; the
            // minimised-ribbon preference is off; and the user prefers the search grid as the
            // default. If any of them fails, nothing is sent or executed.
            if (!string.IsNullOrWhiteSpace(tabHeader) && CurrentUserSession.UserPreferenceContext.System_MinimiseRibbon == false && CurrentUserSession.UserPreferenceContext.System_LoadSearchGridAsDefault)
            {
                ////close any form that has been opened on load
                Mediator.Instance.NotifyColleagues("Common.ClearAutoOpenedTabsMessage ", true);

                // Matching is exact and case-sensitive, so "customers" or a header with extra
                // spaces falls through every branch. The clearing message above has already been
                // sent by then, even when no branch matches.
                if (tabHeader == "Staff")
                {
                    // Each branch passes false as the command parameter. For example, a header of
                    // "Staff" runs SearchStaffCommand with false.
                    SearchStaffCommand.Execute(false);
                }
                else if (tabHeader == "Fixed Assets")
                {
                    SearchFixedAssetsCommand.Execute(false);
                }
                else if (tabHeader == "Financials")
                {
                    FinAccountSearchSimple2Command.Execute(false);
                }
                else if (tabHeader == "Customers")
                {
                    ManageCustomersCommand.Execute(false);
                }
                else if (tabHeader == "Products")
                {
                    // There is no else branch. Any header other than these five leaves the view as
                    // it is after the clearing message.
                    ManageProductsCommand.Execute(false);
                }
            }
        }
        #endregion

        #region Menu - ExitApplication Command

        /// <summary>
        /// CanExecuteExitApplicationCommand
        /// </summary>
        private bool CanExecuteExitApplicationCommand
        {
            get { return true; }
        }

        /// <summary>
        /// ExitApplicationCommand
        /// </summary>
        public SimpleCommand<object, object> ExitApplicationCommand { get; private set; }

        /// <summary>
        /// ExitApplicationCommand
        /// </summary>
        private void ExecuteExitApplicationCommand()
        {
            try
            {
                // This ends the WPF application. The catch only sees errors raised during this
                // call.
                Application.Current.Shutdown();
            }
            catch (Exception ex)
            {
                ExceptionHelper.CheckExceptionType(ex, typeof(GlobalException));
                CurrentClientHelper.ClientAudit.LogException(ex);
                _messageBoxService.ShowError("ExitApplicationCommand Error:" + ex.Message);
            }
        }
        #endregion

        #region Menu - RestartApplication Command

        /// <summary>
        /// CanExecuteRestartApplicationCommand
        /// </summary>
        private bool CanExecuteRestartApplicationCommand
        {
            get { return true; }
        }

        /// <summary>
        /// RestartApplicationCommand
        /// </summary>
        public SimpleCommand<object, object> RestartApplicationCommand { get; private set; }

        /// <summary>
        /// RestartApplicationCommand
        /// </summary>
        private void ExecuteRestartApplicationCommand()
        {
            try
            {
                // The only action here is to broadcast the logout message; anything that follows
                // depends on the sink for that key.
                Mediator.Instance.NotifyColleagues("Admin.Logout", true);
            }
            catch (Exception ex)
            {
                ExceptionHelper.CheckExceptionType(ex, typeof(GlobalException));
                CurrentClientHelper.ClientAudit.LogException(ex);
                _messageBoxService.ShowError("RestartApplicationCommand Error:" + ex.Message);
            }
        }
        #endregion

        #region Menu - About Command

        /// <summary>
        /// CanExecuteAboutCommand
        /// </summary>
        private bool CanExecuteAboutCommand
        {
            get { return true; }
        }

        /// <summary>
        /// AboutCommand
        /// </summary>
        public SimpleCommand<object, object> AboutCommand { get; private set; }

        /// <summary>
        /// AboutCommand
        /// </summary>
        private void ExecuteAboutCommand()
        {
            try
            {
                // This handler shows its error before logging it, the reverse of the exit and
                // restart handlers.
                Mediator.Instance.NotifyColleagues("Common.AboutMessage", true);
            }
            catch (Exception ex)
            {
                ExceptionHelper.CheckExceptionType(ex, typeof(GlobalException));
                _messageBoxService.ShowError("AboutCommand Error:" + ex.Message);
                CurrentClientHelper.ClientAudit.LogException(ex);
            }
        }
        #endregion

        #region Menu - Calculator Run Command

        /// <summary>
        /// CanExecuteCalculatorRunCommand
        /// </summary>
        private bool CanExecuteCalculatorRunCommand
        {
            get { return true; }
        }

        /// <summary>
        /// CalculatorRunCommand
        /// </summary>
        public SimpleCommand<object, object> CalculatorRunCommand { get; private set; }

        /// <summary>
        /// CalculatorRunCommand
        /// </summary>
        private void ExecuteCalculatorRunCommand()
        {
            try
            {
                // The process is started by the bare name calc, and the operating system resolves
                // it. If it cannot be found, Process.Start throws and the catch reports it.
                Process.Start("calc");
            }
            catch (Exception ex)
            {
                ExceptionHelper.CheckExceptionType(ex, typeof(GlobalException));
                _messageBoxService.ShowError("CalculatorRunCommand Error:" + ex.Message);
                CurrentClientHelper.ClientAudit.LogException(ex);
            }
        }
        #endregion   

        #region Menu - ContactMellelix Command

        /// <summary>
        /// CanExecuteContactMellelixCommand
        /// </summary>
        private bool CanExecuteContactMellelixCommand
        {
            get { return true; }
        }

        /// <summary>
        /// ContactMellelixCommand
        /// </summary>
        public SimpleCommand<object, object> ContactMellelixCommand { get; private set; }

        /// <summary>
        /// ContactMellelixCommand
        /// </summary>
        private void ExecuteContactMellelixCommand()
        {
            try
            {
                // A web address is handed to Process.Start, which opens it with the system's
                // default handler when shell execution is in use. A failure is reported and logged
                // like the other menu errors.
                Process.Start("http://www.vendor.example/contact-us/");
            }
            catch (Exception ex)
            {
                ExceptionHelper.CheckExceptionType(ex, typeof(GlobalException));
                _messageBoxService.ShowError("ContactMellelixCommand Error:" + ex.Message);
                CurrentClientHelper.ClientAudit.LogException(ex);
            }
        }
        #endregion

        #region Menu - RemoteAssist Command

        /// <summary>
        /// CanExecuteRemoteAssistCommand
        /// </summary>
        private bool CanExecuteRemoteAssistCommand
        {
            get { return true; }
        }

        /// <summary>
        /// RemoteAssistCommand
        /// </summary>
        public SimpleCommand<object, object> RemoteAssistCommand { get; private set; }

        /// <summary>
        /// RemoteAssistCommand
        /// </summary>
        private void ExecuteRemoteAssistCommand()
        {
            try
            {
                // The inner try catches every failure in resolving the path or starting the
                // process, and it only shows the message: it neither calls CheckExceptionType nor
                // logs. The outer catch is reached only if showing that message throws.
                try
                {
                    Process.Start(CommonUtilities.Helpers.GlobalFunctions.GetTroubleshooterPath("MellelixRemoteAssist"));
                }
                catch (Exception ex)
                {
                    _messageBoxService.ShowError(ex.Message);
                }
            }
            catch (Exception ex)
            {
                ExceptionHelper.CheckExceptionType(ex, typeof(GlobalException));
                _messageBoxService.ShowError(ex.Message);
                CurrentClientHelper.ClientAudit.LogException(ex);
            }
        }
        #endregion

        #region Partner - LockCompany Command

        /// <summary>
        /// CanExecuteLockCompanyCommand
        /// </summary>
        private bool CanExecuteLockCompanyCommand
        {
            get { return true; }
        }

        /// <summary>
        /// LockCompanyCommand
        /// </summary>
        public SimpleCommand<object, object> LockCompanyCommand { get; private set; }

        /// <summary>
        /// LockCompanyCommand
        /// </summary>
        private void ExecuteLockCompanyCommand()
        {
            try
            {
                // PreCommand also runs before the partner lock message, as it does for the
                // customer handlers.
                PreCommand();
                // The cast types the null as object[], so the message goes out as an object-array
                // message whose value is null.
                Mediator.Instance.NotifyColleagues("Partner.LockCompany", (object[])null);
            }
            catch (Exception ex)
            {
                // This catch logs before showing, so the exception is recorded even if the message
                // box fails.
                ExceptionHelper.CheckExceptionType(ex, typeof(GlobalException));
                CurrentClientHelper.ClientAudit.LogException(ex);
                _messageBoxService.ShowError("LockCompanyCommand Error:" + ex.Message);
            }
        }
        #endregion

        #region Partner - UnlockCompany Command

        /// <summary>
        /// CanExecuteUnlockCompanyCommand
        /// </summary>
        private bool CanExecuteUnlockCompanyCommand
        {
            get { return true; }
        }

        /// <summary>
        /// UnlockCompanyCommand
        /// </summary>
        public SimpleCommand<object, object> UnlockCompanyCommand { get; private set; }

        /// <summary>
        /// UnlockCompanyCommand
        /// </summary>
        private void ExecuteUnlockCompanyCommand()
        {
            try
            {
                PreCommand();
                // This uses the same typed-null object[] payload as the lock handler.
                Mediator.Instance.NotifyColleagues("Partner.UnlockCompany", (object[])null);
            }
            catch (Exception ex)
            {
                ExceptionHelper.CheckExceptionType(ex, typeof(GlobalException));
                CurrentClientHelper.ClientAudit.LogException(ex);
                _messageBoxService.ShowError("UnlockCompanyCommand Error:" + ex.Message);
            }
        }
        #endregion

        #region Partner - RefreshFixedAssetBookValue Command

        /// <summary>
        /// CanExecuteRefreshFixedAssetBookValuePartnerCommand
        /// </summary>
        private bool CanExecuteRefreshFixedAssetBookValuePartnerCommand
        {
            get { return true; }
        }

        /// <summary>
        /// RefreshFixedAssetBookValuePartnerCommand
        /// </summary>
        public SimpleCommand<object, object> RefreshFixedAssetBookValuePartnerCommand { get; private set; }

        /// <summary>
        /// ExecuteRefreshFixedAssetBookValuePartnerCommand
        /// </summary>
        private void ExecuteRefreshFixedAssetBookValuePartnerCommand()
        {
            try
            {
                this.PreCommand();

                // WaitCursor is disposed at the end of the using block, so the busy cursor ends
                // before the information box below appears. If the update throws, disposal still
                // happens before the catch runs.
                using (new WaitCursor())
                {
                    // The update runs synchronously on the calling thread, so the UI waits until
                    // the call returns.
                    CurrentClientHelper.ClientFixedAsset.UpdateFixedAssetBookValueAll();
                }
                // This line is reached only when the update returned without throwing.
                _messageBoxService.ShowInformation("Book Values refreshed.");
            }
            catch (Exception ex)
            {
                ExceptionHelper.CheckExceptionType(ex, typeof(GlobalException));
                _messageBoxService.ShowError(ex.Message);
                CurrentClientHelper.ClientAudit.LogException(ex);
            }
        }
        #endregion

        #region Partner - RefreshFixedAssetAccumulatedDepn Command

        /// <summary>
        /// CanExecuteRefreshFixedAssetAccumulatedDepnPartnerCommand
        /// </summary>
        private bool CanExecuteRefreshFixedAssetAccumulatedDepnPartnerCommand
        {
            get { return true; }
        }

        /// <summary>
        /// RefreshFixedAssetAccumulatedDepnPartnerCommand
        /// </summary>
        public SimpleCommand<object, object> RefreshFixedAssetAccumulatedDepnPartnerCommand { get; private set; }

        /// <summary>
        /// ExecuteRefreshFixedAssetAccumulatedDepnPartnerCommand
        /// </summary>
        private void ExecuteRefreshFixedAssetAccumulatedDepnPartnerCommand()
        {
            try
            {
                this.PreCommand();

                // The confirmation prompt sits inside the using block, so the WaitCursor stays
                // alive while the prompt is open and through the recalculation.
                using (new WaitCursor())
                {
                    // Only Yes proceeds. Any other result skips both the recalculation and the
                    // message, and nothing is logged.
                    if (_messageBoxService.ShowYesNo(@"Are you sure you wish to recalculate the Fixed Assets Accumulated Depreciation?" + Environment.NewLine + "This can only be undone with a backup.", CustomDialogIcons.Question) == CustomDialogResults.Yes)
                    {
                        // This runs only after an explicit Yes. The success message follows only
                        // if the call returns without throwing.
                        CurrentClientHelper.ClientFixedAsset.UpdateFixedAssetAccumulatedDepn();
                        _messageBoxService.ShowInformation("Accumulated Depreciation Values refreshed.");
                    }
                }
            }
            catch (Exception ex)
            {
                ExceptionHelper.CheckExceptionType(ex, typeof(GlobalException));
                _messageBoxService.ShowError(ex.Message);
                CurrentClientHelper.ClientAudit.LogException(ex);
            }
        }
        #endregion
      
        #region CommandModeCommand

        /// <summary>
        /// CanExecuteCommandModeCommand
        /// </summary>
        private bool CanExecuteCommandModeCommand
        {
            get { return true; }
        }

        /// <summary>
        /// CommandModeCommand
        /// </summary>
        public SimpleCommand<object, object> CommandModeCommand { get; private set; }

        #endregion
    }
    #endregion
}
