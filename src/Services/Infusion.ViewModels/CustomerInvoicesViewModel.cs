/*
 * Loads one customer's invoices of a given status into a bindable list and lets the user preview,
 * print or email the selected invoice, or open its transaction history. The constructor builds the
 * four commands, stores the customer, the show-all flag from application settings and the status
 * in backing fields, then loads the list once through GetTransactions. Later, changing the filter
 * text, ShowAll, StartDate or EndDate reloads the list, while changing CurrentCustomer or
 * InvoiceStatusType does not. Preview and print both go through SetupReport, which binds a report
 * to the selected invoice's audit number. Each command shows and logs its own exceptions instead
 * of letting them escape.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using Cinch;
using Infusion.CommonUtilities;
using Infusion.CommonUtilities.Exceptions;
using Infusion.CommonUtilities.Helpers;
using Infusion.DataObjects.Customers;
using Infusion.DataObjects.Helpers;


namespace Infusion.ViewModels
{
    public class CustomerInvoicesViewModel : InfViewModelBase
    {
        #region Data
        private DOCustomer _currentCustomer;
        /// <summary>
        /// Each property has one static event-args object that is reused on every change
        /// notification.
        /// </summary>
        public static readonly PropertyChangedEventArgs _currentCustomerEventArgs = InfObservableHelper.CreateArgs<CustomerInvoicesViewModel>(x => x.CurrentCustomer);

        /// <summary>
        /// Created once here. GetTransactions clears and refills this same instance rather than
        /// replacing it, so anything bound to Invoices sees the new rows as collection changes.
        /// </summary>
        private AddRangeObservableCollection<DOCustomerInvoice> _invoices = new AddRangeObservableCollection<DOCustomerInvoice>();
        public static readonly PropertyChangedEventArgs _invoicesEventArgs = InfObservableHelper.CreateArgs<CustomerInvoicesViewModel>(x => x.Invoices);

        private DOCustomerInvoice _selectedInvoice;
        public static readonly PropertyChangedEventArgs _selectedInvoiceEventArgs = InfObservableHelper.CreateArgs<CustomerInvoicesViewModel>(x => x.SelectedInvoice);

        private string _currentFilterText;
        public static readonly PropertyChangedEventArgs _currentFilterTextEventArgs = InfObservableHelper.CreateArgs<CustomerInvoicesViewModel>(x => x.CurrentFilterText);

        private bool _showAll;
        public static readonly PropertyChangedEventArgs _showAllEventArgs = ObservableHelper.CreateArgs<CustomerTransactionViewModel>(x => x.ShowAll);

        /// <summary>
        /// MinimumDate marks a start date that has not been chosen yet. On first read, the
        /// StartDate getter replaces it with a default worked out from the settings.
        /// </summary>
        private DateTime _startDate = GlobalConstants.MinimumDate;
        public static readonly PropertyChangedEventArgs _startDateEventArgs = ObservableHelper.CreateArgs<CustomerTransactionViewModel>(x => x.StartDate);

        /// <summary>
        /// Uses the same scheme as _startDate, with MaximumDate meaning that no end date has been
        /// chosen yet.
        /// </summary>
        private DateTime _endDate = GlobalConstants.MaximumDate;
        public static readonly PropertyChangedEventArgs _endDateEventArgs = ObservableHelper.CreateArgs<CustomerTransactionViewModel>(x => x.EndDate);

        /// <summary>
        /// Passed to every invoice query. Setting it through the property only takes effect at the
        /// next reload.
        /// </summary>
        private InvoiceStatusType _invoiceStatusType;
        public static readonly PropertyChangedEventArgs _invoiceStatusTypeEventArgs = InfObservableHelper.CreateArgs<CustomerInvoicesViewModel>(x => x.InvoiceStatusType);

        /// <summary>
        /// Created on first read by the TransactionHistoryVM getter.
        /// </summary>
        private TransactionHistoryViewModel _transactionHistoryVM;
        public static readonly PropertyChangedEventArgs _transactionHistoryVMEventArgs = ObservableHelper.CreateArgs<CustomerTransactionViewModel>(x => x.TransactionHistoryVM);
        #endregion

        #region Constructor
        public CustomerInvoicesViewModel(DOCustomer customer, InvoiceStatusType invoiceType)
        {
            // Each CanExecute is a property read at the moment it is queried, so whether a command
            // is enabled follows the current SelectedInvoice.
            TransactionHistoryCommand = new SimpleCommand<object, object>(x => CanExecuteTransactionHistoryCommand, x => ExecuteTransactionHistoryCommand());
            PrintCommand = new SimpleCommand<object, object>(x => CanExecutePrintCommand, x => ExecutePrintCommand());
            EmailCommand = new SimpleCommand<object, object>(x => CanExecuteEmailCommand, x => ExecuteEmailCommand());
            PreviewCommand = new SimpleCommand<object, object>(x => CanExecutePreviewCommand, x => ExecutePreviewCommand());

            _currentCustomer = customer;
            // Fields are written directly, so no change notifications fire and no setter-triggered
            // reloads happen. The list is then loaded exactly once by the next call.
            _showAll = CurrentApplicationSettingContext.System_ShowAllTrans;
            _invoiceStatusType = invoiceType;
            // With a null customer this does nothing and the list starts empty.
            GetTransactions();
        }
        #endregion

        #region TransactionHistoryCommand
        private bool CanExecuteTransactionHistoryCommand
        {
            get
            {
                // An invoice with audit number zero keeps this command disabled.
                return SelectedInvoice != null && SelectedInvoice.AuditNumber != 0;
            }
        }

        public SimpleCommand<object, object> TransactionHistoryCommand
        {
            get;
            private set;
        }

        private void ExecuteTransactionHistoryCommand()
        {
            try
            {
                // The audit number has to be set before the report runs, because the report is run
                // for whatever number is set just before it. Reading TransactionHistoryVM also
                // creates that view model if it does not exist yet.
                TransactionHistoryVM.AuditNum = SelectedInvoice.AuditNumber;
                TransactionHistoryVM.RunReportCommand.Execute(true);
            }
            catch (Exception ex)
            {
// ReSharper disable once AssignNullToNotNullAttribute
                ExceptionHelper.CheckExceptionType(ex, typeof(GlobalException));
                // The error is shown and then logged. It is not rethrown, so a failed command ends
                // here.
                _messageBoxService.ShowError(ex.Message);
                CurrentClientHelper.ClientAudit.LogException(ex, EventCategory.Client);
            }
        }
        #endregion

        #region PreviewCommand
        private bool CanExecutePreviewCommand
        {
            get
            {
                return SelectedInvoice != null;
            }
        }

        public SimpleCommand<object, object> PreviewCommand
        {
            get;
            private set;
        }

        private void ExecutePreviewCommand()
        {
            try
            {
                // A new report set-up is built on every preview. SetupReport reads
                // SelectedInvoice, which is non-null whenever CanExecutePreviewCommand allowed the
                // call.
                var rvm = SetupReport();
                rvm.PreviewReportCommand.Execute(true);
            }
            catch (Exception ex)
            {
// ReSharper disable once AssignNullToNotNullAttribute
                ExceptionHelper.CheckExceptionType(ex, typeof(GlobalException));
                _messageBoxService.ShowError(ex.Message);
                CurrentClientHelper.ClientAudit.LogException(ex, EventCategory.Client);
            }
        }
        #endregion

        #region PrintCommand
        private bool CanExecutePrintCommand
        {
            get
            {
                return SelectedInvoice != null;
            }
        }

        public SimpleCommand<object, object> PrintCommand
        {
            get;
            private set;
        }

        private void ExecutePrintCommand()
        {
            try
            {
                var rvm = SetupReport();
                // Builds the same report as preview but runs its print command instead.
                rvm.PrintCommand.Execute(true);
            }
            catch (Exception ex)
            {
// ReSharper disable once AssignNullToNotNullAttribute
                ExceptionHelper.CheckExceptionType(ex, typeof(GlobalException));
                _messageBoxService.ShowError(ex.Message);
                CurrentClientHelper.ClientAudit.LogException(ex, EventCategory.Client);
            }           
        }
        #endregion

        #region EmailCommand
        private bool CanExecuteEmailCommand
        {
            get
            {
                return SelectedInvoice != null;
            }
        }

        public SimpleCommand<object, object> EmailCommand
        {
            get;
            private set;
        }
        
        private void ExecuteEmailCommand()
        {
            try
            {
                string result = string.Empty;
                // There are three early exits: invoice not enabled for email, no business email
                // address, and a failed send. Each shows its own message and returns before the
                // success message.
                if (SelectedInvoice.EmailInvoice == false)
                {
                    _messageBoxService.ShowInformation("This Invoice has not been enabled for Emailing.");
                    return;
                }
                // Only an empty business email address leads to the no-address message. Any other
                // value goes on to the send call.
                if (SelectedInvoice.CustomerObject.ContactDetail.EmailBusiness != string.Empty)
                {
                    // A non-empty result is treated as a failure, and the user is pointed to the
                    // audit log for its details.
                    result = CurrentClientHelper.ClientCustomers.EmailCustomerInvoice(SelectedInvoice);
                    if (!string.IsNullOrEmpty(result))
                    {
                        string display = string.Format("Email cannot be sent. Please see the Audit log for further details.");
                        _messageBoxService.ShowInformation(display);
                        return;
                    }
                }
                else
                {
                    // The message names CurrentCustomer, not the invoice's own customer object
                    // checked above.
                    string display = string.Format("Email cannot be sent. Customer: {0} does not have " +
                                                   "a business email address set up in the system", CurrentCustomer.CustomerDisplayName);
                    _messageBoxService.ShowInformation(display);
                    return;
                }
                // Reached only after a send that returned an empty result.
                if (String.IsNullOrEmpty(result))
                {
                    _messageBoxService.ShowInformation("Email sent sucessfully.");
                }
            }
            catch (Exception ex)
            {
// ReSharper disable once AssignNullToNotNullAttribute
                ExceptionHelper.CheckExceptionType(ex, typeof(GlobalException));
                // The prefix marks the message box text as coming from the email command.
                _messageBoxService.ShowError("EmailCommand Error:" + ex.Message);
                CurrentClientHelper.ClientAudit.LogException(ex, EventCategory.Client);
            }
        }
        #endregion

        #region Public Properties
        
        public DOCustomer CurrentCustomer
        {
            get
            {
                return _currentCustomer;
            }
            set
            {
                // Assigning a value equal to the current one raises no notification. The same rule
                // holds in every setter below.
                if (_currentCustomer == value)
                {
                    return;
                }
                _currentCustomer = value;
                NotifyPropertyChanged(_currentCustomerEventArgs);
            }
        }

        public AddRangeObservableCollection<DOCustomerInvoice> Invoices
        {
            get
            {
                return _invoices;
            }
            set
            {
                if (_invoices == value)
                {
                    return;
                }
                // Replacing the whole collection notifies listeners, but reloads never do this;
                // they refill the existing instance instead.
                _invoices = value;
                NotifyPropertyChanged(_invoicesEventArgs);
            }
        }

        public DOCustomerInvoice SelectedInvoice
        {
            get
            {
                return _selectedInvoice;
            }
            set
            {
                if (_selectedInvoice == value)
                {
                    return;
                }
                _selectedInvoice = value;
                NotifyPropertyChanged(_selectedInvoiceEventArgs);
            }
        }

        public string CurrentFilterText
        {
            get
            {
                return _currentFilterText;
            }
            set
            {
                if (_currentFilterText == value)
                {
                    return;
                }
                _currentFilterText = value;
                NotifyPropertyChanged(_currentFilterTextEventArgs);
                // Every distinct filter value runs a full query immediately.
                GetTransactions();
            }
        }

        public bool ShowAll
        {
            get
            {
                return _showAll;
            }
            set
            {
                if (_showAll == value)
                {
                    return;
                }
                _showAll = value;
                NotifyPropertyChanged(_showAllEventArgs);
                // Switches GetTransactions between the chosen date range and the full MinimumDate
                // to MaximumDate range.
                GetTransactions();
            }
        }

        public DateTime StartDate
        {
            get
            {
                // The default is worked out only while the field still holds the MinimumDate
                // marker. After the first read it holds a real date and this branch is skipped.
                if (_startDate == GlobalConstants.MinimumDate)
                {
                    DateTime settingDate = CurrentApplicationSettingContext.System_TransDateFrom;
                    // A setting at either extreme date counts as unset.
                    if (settingDate == GlobalConstants.MinimumDate || settingDate == GlobalConstants.MaximumDate)
                    {
                        // If the financial-year setting is later than now, the start is the first
                        // of the current month. Otherwise the start is the financial-year date
                        // itself.
                        if (DateTime.Now < CurrentApplicationSettingContext.System_FinancialYear)
                            _startDate = GlobalFunctions.FirstOfMonth(DateTime.Now);
                        else
                            _startDate = CurrentApplicationSettingContext.System_FinancialYear;
                    }
                    else
                    {
                        _startDate = settingDate;
                    }
                }
                return _startDate;
            }
            set
            {
                if (_startDate == value)
                {
                    return;
                }
                // Assigning MinimumDate here makes the next read work out the default again.
                _startDate = value;
                NotifyPropertyChanged(_startDateEventArgs);
                GetTransactions();
            }
        }

        public DateTime EndDate
        {
            get
            {
                if (_endDate == GlobalConstants.MaximumDate)
                {
                    DateTime settingDate = CurrentApplicationSettingContext.System_TransDateTo;
                    // An unset end date setting at either extreme falls back to the last day of
                    // the current month.
                    if (settingDate == GlobalConstants.MaximumDate || settingDate == GlobalConstants.MinimumDate)
                    {
                        _endDate = GlobalFunctions.LastOfMonth(DateTime.Now);
                    }
                    else
                    {
                        // A configured end date is taken as it stands, with no check against
                        // StartDate.
                        _endDate = settingDate;
                    }
                }
                return _endDate;
            }
            set
            {
                if (_endDate == value)
                {
                    return;
                }
                _endDate = value;
                NotifyPropertyChanged(_endDateEventArgs);
                GetTransactions();
            }
        }

        public InvoiceStatusType InvoiceStatusType
        {
            get
            {
                return _invoiceStatusType;
            }
            set
            {
                if (_invoiceStatusType == value)
                {
                    return;
                }
                // Does not reload. The new status is used by the next reload, triggered by the
                // filter, ShowAll or a date change.
                _invoiceStatusType = value;
                NotifyPropertyChanged(_invoiceStatusTypeEventArgs);
            }
        }

        public TransactionHistoryViewModel TransactionHistoryVM
        {
            get
            {
              // This lazy creation raises no change notification.
              if (_transactionHistoryVM == null)        
                  _transactionHistoryVM = new TransactionHistoryViewModel();
                return _transactionHistoryVM;
            }
            set
            {
                if (_transactionHistoryVM == value)
                {
                    return;
                }
                _transactionHistoryVM = value;
                NotifyPropertyChanged(_transactionHistoryVMEventArgs);
            }
        }
        #endregion

        #region Private Methods

        private ReportParameterViewModel SetupReport()
        {
            // Looks up the report definition through a cached, name-based lookup, then sets its
            // report type.
            var report = CurrentClientHelper.ClientCommon.GetReportByFileNameCached("Customer.TaxInvoice");
            report.ReportType = ReportType.SalesPurchaseReport;
            var parameter = CurrentClientHelper.ClientCommon.CreateReportParameter();
            parameter.ReportID = report.ReportID;
            // The selected invoice's single audit number is passed through a multi-value integer
            // parameter.
            parameter.ParameterType = ReportParameterType.IntMulti;
            parameter.DataType = ReportDataType.Int;
            parameter.Code = "AuditNumber";
            // Needs a selected invoice. Without one, the null access throws inside the calling
            // command's try block.
            parameter.Value = SelectedInvoice.AuditNumber;
            report.Parameters.Add(parameter);
            // The caller chooses whether to preview or print the returned view model.
            return new ReportParameterViewModel { CurrentReport = report };
        }

        private void GetTransactions()
        {
            // With no customer, the existing list is left as it is rather than cleared.
            if (CurrentCustomer != null)
            {
                long totalRows = 0L;
                // The list is cleared before the query. If the query throws, the list stays empty
                // and the exception goes to whoever triggered the reload, since this method has no
                // catch.
                Invoices.Clear();
                if (_showAll)
                {
                    // Offset 0 with page size 99999 asks for up to 99999 rows in a single page.
                    // Show-all ignores StartDate and EndDate.
                    Invoices.AddRange(CurrentClientHelper.ClientCustomers.GetCustomerInvoicesPaged(
                            CurrentCustomer.CustomerID, true, false, CurrentFilterText, 0, 99999, out totalRows, GlobalConstants.MinimumDate, GlobalConstants.MaximumDate, InvoiceStatusType));
                }
                else
                {
                    // Reading StartDate and EndDate here triggers their default calculation on the
                    // first load.
                    Invoices.AddRange(CurrentClientHelper.ClientCustomers.GetCustomerInvoicesPaged(
                            CurrentCustomer.CustomerID, true, false, CurrentFilterText, 0, 99999, out totalRows, StartDate, EndDate, InvoiceStatusType));
                }
            }
        }
        #endregion
    }
}
