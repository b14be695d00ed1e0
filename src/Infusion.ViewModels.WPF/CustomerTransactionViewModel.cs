/*
 * Loads one customer's audit entries into a bindable list and lets the user preview or print a
 * tax-invoice report, or run a history report, for the selected entry. The constructor wires up
 * three commands, stores the customer, reads the show-all setting and loads the list once. After
 * that, only the ShowAll, StartDate and EndDate setters reload the list. StartDate and EndDate
 * start at sentinel values that their getters replace on first read, using application settings or
 * the current month. Print and preview each build a new report view model through SetupReport,
 * while the history command reuses one lazily created TransactionHistoryViewModel.
 */
using System;
using System.ComponentModel;
using Infusion.BFProxy;
using Infusion.CommonUtilities;
using Infusion.CommonUtilities.Exceptions;
using Infusion.CommonUtilities.Helpers;
using Infusion.DataObjects;
using Infusion.DataObjects.Customers;
using Infusion.DataObjects.Helpers;
using Infusion.DataObjects.Reporting;
using Cinch;

namespace Infusion.ViewModels
{
    /// <summary>
    /// View model for viewing and reprinting transactions.
    /// </summary>
    public class CustomerTransactionViewModel : InfViewModelBase
    {
        #region Data

        /// <summary>
        /// GetTransactions reads CustomerID from this, so it must be non-null before the
        /// constructor's initial load; setting CurrentCustomer later raises a notification but does
        /// not reload the list.
        /// </summary>
        private DOCustomer _currentCustomer;
        public static readonly PropertyChangedEventArgs _currentCustomerEventArgs = InfObservableHelper.CreateArgs<CustomerTransactionViewModel>(x => x.CurrentCustomer);

        private bool _showAll;
        public static readonly PropertyChangedEventArgs _showAllEventArgs = ObservableHelper.CreateArgs<CustomerTransactionViewModel>(x => x.ShowAll);

        /// <summary>
        /// MinimumDate marks the start date as not yet resolved; the StartDate getter replaces it
        /// on first read.
        /// </summary>
        private DateTime _startDate = GlobalConstants.MinimumDate;
        public static readonly PropertyChangedEventArgs _startDateEventArgs = ObservableHelper.CreateArgs<CustomerTransactionViewModel>(x => x.StartDate);

        /// <summary>
        /// MaximumDate marks the end date as not yet resolved; the EndDate getter replaces it on
        /// first read.
        /// </summary>
        private DateTime _endDate = GlobalConstants.MaximumDate;
        public static readonly PropertyChangedEventArgs _endDateEventArgs = ObservableHelper.CreateArgs<CustomerTransactionViewModel>(x => x.EndDate);

        /// <summary>
        /// GetTransactions clears and refills whatever collection the Transactions property holds
        /// instead of creating a new one, so views bound to it keep the same instance.
        /// </summary>
        private AddRangeObservableCollection<DOCustomerAudit> _transactions = new AddRangeObservableCollection<DOCustomerAudit>();        
        public static readonly PropertyChangedEventArgs _transactionsEventArgs = InfObservableHelper.CreateArgs<CustomerTransactionViewModel>(x => x.Transactions);

        private DOCustomerAudit _selectedTransaction;
        public static readonly PropertyChangedEventArgs _selectedTransactionEventArgs = InfObservableHelper.CreateArgs<CustomerTransactionViewModel>(x => x.SelectedTransaction);

        private TransactionHistoryViewModel _transactionHistoryVM;
        public static readonly PropertyChangedEventArgs _transactionHistoryVMEventArgs = ObservableHelper.CreateArgs<CustomerTransactionViewModel>(x => x.TransactionHistoryVM);
        #endregion

        #region Construction

        public CustomerTransactionViewModel(DOCustomer customer)
        {
            // The can-execute delegates ignore the command parameter and read the private
            // properties below on each query.
            TransactionHistoryCommand = new SimpleCommand<object, object>(x => CanExecuteTransactionHistoryCommand, x => ExecuteTransactionHistoryCommand());
            PrintCommand = new SimpleCommand<object, object>(x => CanExecutePrintCommand, x => ExecutePrintCommand());
            PreviewCommand = new SimpleCommand<object, object>(x => CanExecutePreviewCommand, x => ExecutePreviewCommand());

            // Fields are assigned directly instead of through the properties, so no change
            // notifications are raised and the ShowAll setter's reload does not run before the
            // customer is stored.
            _currentCustomer = customer;
            _showAll = CurrentApplicationSettingContext.System_ShowAllTrans;

            // When _showAll is false, this first load reads StartDate and EndDate, which resolves
            // their defaults from settings.
            GetTransactions();
        }
        #endregion

        #region Commands

        #region TransactionHistoryCommand

        private bool CanExecuteTransactionHistoryCommand
        {
            get
            {               
                // An entry whose AuditNum is 0 is treated as having no history to report.
                return SelectedTransaction != null && SelectedTransaction.AuditNum != 0;
            }
        }

        /// <summary>
        /// Runs the transaction history report for the selected transaction.
        /// </summary>
        public SimpleCommand<object, object> TransactionHistoryCommand { get; private set; }

        private void ExecuteTransactionHistoryCommand()
        {
            try
            {
                // The getter creates the history view model on first use, so repeated runs reuse
                // one instance and only change its AuditNum before running its report.
                TransactionHistoryVM.AuditNum = SelectedTransaction.AuditNum;
                TransactionHistoryVM.RunReportCommand.Execute(true);

            }
            catch (Exception exception)
            {
                // The exception is passed to ExceptionHelper.CheckExceptionType, its message is
                // shown to the user, and it is logged under the BFClient category.
                ExceptionHelper.CheckExceptionType(exception, typeof(GlobalException));
                _messageBoxService.ShowError(exception.Message);
                CurrentClientHelper.ClientAudit.LogException(exception, EventCategory.BFClient);
            }
        }
        #endregion

        #region PreviewCommand

        private bool CanExecutePreviewCommand
        {
            get { return SelectedTransaction != null; }
        }

        /// <summary>
        /// Previews the report.
        /// </summary>
        public SimpleCommand<object, object> PreviewCommand { get; private set; }

        private void ExecutePreviewCommand()
        {
            try
            {
                // Each preview builds a fresh report view model for the currently selected entry.
                ReportParameterViewModel reportParamsVM = SetupReport();
                reportParamsVM.PreviewReportCommand.Execute(true);
            }
            catch (Exception exception)
            {
                ExceptionHelper.CheckExceptionType(exception, typeof(GlobalException));
                _messageBoxService.ShowError(exception.Message);
                CurrentClientHelper.ClientAudit.LogException(exception, EventCategory.BFClient);
            }
        }
        #endregion

        #region PrintCommand

        private bool CanExecutePrintCommand
        {
            get { return SelectedTransaction != null; }
        }

        /// <summary>
        /// Prints the report.
        /// </summary>
        public SimpleCommand<object, object> PrintCommand { get; private set; }

        private void ExecutePrintCommand()
        {
            try
            {
                // Print follows the same setup path as preview and differs only in the command it
                // runs on the report view model.
                ReportParameterViewModel reportParamsVM = SetupReport();
                reportParamsVM.PrintCommand.Execute(true);
            }
            catch (Exception exception)
            {
                ExceptionHelper.CheckExceptionType(exception, typeof(GlobalException));
                _messageBoxService.ShowError(exception.Message);
                CurrentClientHelper.ClientAudit.LogException(exception, EventCategory.BFClient);
            }
        }
        #endregion

        #endregion
        #region Properties

        public DOCustomer CurrentCustomer
        {
            get { return _currentCustomer; }
            set
            {
                // Assigning the current value returns early, so no notification is raised.
                if (_currentCustomer == value) return;
                _currentCustomer = value;

                NotifyPropertyChanged(_currentCustomerEventArgs);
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
                if (_showAll == value) return;
                _showAll = value;

                // The notification is raised before the reload, so bindings see the new flag
                // before the list changes.
                NotifyPropertyChanged(_showAllEventArgs);

                // Turning ShowAll on reloads the full MinimumDate to MaximumDate range; turning it
                // off reloads using StartDate and EndDate.
                GetTransactions();
            }
        }

        public DateTime StartDate
        {
            get
            {
                // The settings are consulted only while the field still holds the sentinel, so
                // they are read once; assigning MinimumDate through the setter makes the next read
                // resolve again.
                if (_startDate == GlobalConstants.MinimumDate)
                {
                    DateTime system_startDate = CurrentApplicationSettingContext.System_TransDateFrom;

                    // Either extreme counts as unset. For example, if now is 15 March and
                    // System_FinancialYear is 1 July, now is earlier, so the start becomes
                    // FirstOfMonth of now; on 1 August it becomes 1 July.
                    if (system_startDate == GlobalConstants.MinimumDate || system_startDate == GlobalConstants.MaximumDate)
                    {
                        //No sys_starttransdate setting has been found, default to the start of the current month
                        //while before the financial year date, otherwise to the financial year date
                        if (DateTime.Now < CurrentApplicationSettingContext.System_FinancialYear)
                        {
                            _startDate = GlobalFunctions.FirstOfMonth(DateTime.Now);
                        }
                        else
                        {
                            _startDate = CurrentApplicationSettingContext.System_FinancialYear;
                        }
                    }
                    else
                    {
                        _startDate = system_startDate;
                    }                    
                }

                return _startDate;
            }
            set
            {
                if (_startDate == value) return;
                _startDate = value;

                NotifyPropertyChanged(_startDateEventArgs);

                // Every date change triggers a reload, even while ShowAll is on and the dates are
                // ignored.
                GetTransactions();
            }
        }

        public DateTime EndDate
        {
            get
            {
                if (_endDate == GlobalConstants.MaximumDate)
                {
                    DateTime system_endDate = CurrentApplicationSettingContext.System_TransDateTo;

                    // Either extreme counts as unset, so a configured end date is used only when
                    // it is a real date.
                    if (system_endDate == GlobalConstants.MaximumDate || system_endDate == GlobalConstants.MinimumDate)
                    {
                        //No sys_endtransdate setting has been found , default to the end of the current month
                        _endDate = GlobalFunctions.LastOfMonth(DateTime.Now);
                    }
                    else
                    {
                        _endDate = system_endDate;
                    }                    
                }

                return _endDate;
            }
            set
            {
                if (_endDate == value) return;
                _endDate = value;

                NotifyPropertyChanged(_endDateEventArgs);

                // Each change reloads the list; with ShowAll off, the query range becomes
                // StartDate to the new value.
                GetTransactions();
            }
        }

        public AddRangeObservableCollection<DOCustomerAudit> Transactions
        {
            get { return _transactions; }
            set
            {
                if (_transactions == value) return;
                // Replacing the collection raises a notification, and later loads clear and fill
                // the new instance because GetTransactions goes through this property.
                _transactions = value;

                NotifyPropertyChanged(_transactionsEventArgs);
            }
        }

        public DOCustomerAudit SelectedTransaction
        {
            get { return _selectedTransaction; }
            set
            {
                if (_selectedTransaction == value) return;
                _selectedTransaction = value;

                // Only raises a notification; the commands' can-execute checks read this value
                // when they are queried.
                NotifyPropertyChanged(_selectedTransactionEventArgs);
            }
        }

        public TransactionHistoryViewModel TransactionHistoryVM
        {
            get
            {
                // The history view model is created on first access if none was assigned, so the
                // history command never sees null here.
                if (_transactionHistoryVM == null)
                {
                    _transactionHistoryVM = new TransactionHistoryViewModel();
                }
                return _transactionHistoryVM;
            }
            set
            {
                if (_transactionHistoryVM == value) return;
                _transactionHistoryVM = value;

                NotifyPropertyChanged(_transactionHistoryVMEventArgs);
            }
        }


        #endregion

        #region Methods

        /// <summary>
        /// Sets the report parameters.
        /// </summary>
        /// <returns>a Report parameter view model.</returns>
        private ReportParameterViewModel SetupReport()
        {            
            // The report is fetched by file name through a cached lookup, and its type is set to
            // Customer on the returned object.
            DOReport report = CurrentClientHelper.ClientCommon.GetReportByFileNameCached("Customer.TaxInvoice");
            report.ReportType = ReportType.Customer;

            // The single integer SQL query parameter named AuditNumber carries the selected
            // entry's audit number; SelectedTransaction is non-null here because print and preview
            // require it to execute.
            DOReportParameter reportParameter = CurrentClientHelper.ClientCommon.CreateReportParameter();
            reportParameter.ReportID = report.ReportID;
            reportParameter.ParameterType = ReportParameterType.SQLQueryParameter;
            reportParameter.DataType = ReportDataType.Integer;
            reportParameter.Code = "AuditNumber";
            reportParameter.Value = SelectedTransaction.AuditNum;
            report.Parameters.Add(reportParameter);

            ReportParameterViewModel reportParamsVM = new ReportParameterViewModel();
            // The caller runs print or preview on this view model, which has the configured report
            // attached.
            reportParamsVM.CurrentReport = report;

            return reportParamsVM;
        }

        /// <summary>
        /// Gets the transactions
        /// </summary>
        private void GetTransactions()
        {
            // Clearing first makes each load replace the list rather than append to it.
            Transactions.Clear(); //Clear the transaction listing
            // With ShowAll set, the sentinel extremes are passed as the range; otherwise the
            // StartDate and EndDate getters supply it and may resolve their defaults.
            if (_showAll)
            {
                //Get all audit entries
                Transactions.AddRange(CurrentClientHelper.ClientCustomers.GetCustomerAuditsByCustomerIDTransactionDate(CurrentCustomer.CustomerID, GlobalConstants.MinimumDate, GlobalConstants.MaximumDate));
            }
            else
            {
                //Get all audits within the specified transaction date range
                Transactions.AddRange(CurrentClientHelper.ClientCustomers.GetCustomerAuditsByCustomerIDTransactionDate(CurrentCustomer.CustomerID, StartDate, EndDate));
            }            
        }

        #endregion
    }
}
