/*
 * Lists the journal transactions of one general-ledger account within a date range, loading them
 * on a background task. The constructor wires the history command, stores the account, reads the
 * show-all setting and then creates the task manager. After that, any change to StartDate, EndDate
 * or ShowAll reruns the task; its worker fetches rows for the account and its completion callback
 * assigns Transactions. The two dates are taken from application settings the first time they are
 * read while still at their sentinel values. Selecting a transaction with a nonzero audit number
 * enables the history command, which runs the nested history report for that number.
 */
using System;
using System.Collections.ObjectModel;
using System.ComponentModel;

using Cinch;
using Infusion.CommonUtilities;
using Infusion.CommonUtilities.Exceptions;
using Infusion.CommonUtilities.Helpers;
using Infusion.DataObjects;
using Infusion.DataObjects.Financials;
using Infusion.ViewModels.Helpers;
using MEFedMVVM.ViewModelLocator;

namespace Infusion.ViewModels
{
    [ExportViewModel("FinAccountTransactionsViewModel", true)]
    public class FinAccountTransactionsViewModel : InfEditableValidatingViewModelBase
    {
        #region Member Variables

        /// <summary>
        /// Created once in SetUpBackgroundWorker and rerun by the filter setters. Both type
        /// arguments are the same collection type, so the worker's result is handed straight to the
        /// completion callback.
        /// </summary>
        private BackgroundTaskManager<DispatcherNotifiedObservableCollection<DOFinJournal>, DispatcherNotifiedObservableCollection<DOFinJournal>> _bgWorker;
        private DOFinAccountGL _currentAccount;
        /// <summary>
        /// MinimumDate here means "not yet resolved": the StartDate getter replaces it on first
        /// read, and the worker treats it as an open lower bound.
        /// </summary>
        private DateTime _startDate = GlobalConstants.MinimumDate;
        /// <summary>
        /// MaximumDate plays the same "not yet resolved" role for EndDate and is the open upper
        /// bound in the worker.
        /// </summary>
        private DateTime _endDate = GlobalConstants.MaximumDate;

        #endregion //Member Variables

        ///<summary>
        /// Constructor
        ///</summary>
        public FinAccountTransactionsViewModel(DOFinAccountGL account)
        {
            // The command is enabled only while CanExecuteTransactionHistoryCommand holds, so
            // execution can assume SelectedTransaction is non-null.
            TransactionHistoryCommand = new SimpleCommand<object, object>(
                x => CanExecuteTransactionHistoryCommand,
                x => ExecuteTransactionHistoryCommand());

            CurrentAccount = account;
            // Sets the field, not the ShowAll property, because the setter calls _bgWorker, which
            // is only created on the next line.
            _showAll = CurrentApplicationSettingContext.System_ShowAllTrans;
            SetUpBackgroundWorker();
        }

        private bool CanExecuteTransactionHistoryCommand
        {
            // A null selection, or one whose AuditNum is zero, disables the history command.
            get { return (SelectedTransaction != null && SelectedTransaction.AuditNum != 0); }
        }

        /// <summary>
        /// TransactionHistoryCommand Command (auditing)
        /// </summary>
        public SimpleCommand<object, object> TransactionHistoryCommand { get; private set; }

        private void ExecuteTransactionHistoryCommand()
        {
            try
            {
                // AuditNum must be set before the report runs so the report uses the selected
                // transaction's number. The getter creates the history view model on first use.
                TransactionHistoryVM.AuditNum = SelectedTransaction.AuditNum;
                TransactionHistoryVM.RunReportCommand.Execute(true);
            }
            catch (Exception ex)
            {
                ExceptionHelper.CheckExceptionType(ex, typeof(GlobalException));

                _messageBoxService.ShowError(ex.Message);
                CurrentClientHelper.ClientAudit.LogException(ex, EventCategory.UI);
            }
        }

        #region Account

        /// <summary>
        /// CurrentAccount
        /// </summary>
        public DOFinAccountGL CurrentAccount
        {
            get { return _currentAccount; }
            set
            {
                // Reference comparison; unlike the filter setters, changing the account raises the
                // notification but does not start a reload.
                if (_currentAccount == value) return;
                _currentAccount = value;
                NotifyPropertyChanged(_currentAccountEventArgs);
            }
        }

        /// <summary>
        /// Callback for when the CurrentAccount property value has changed
        /// </summary>
        public static readonly PropertyChangedEventArgs _currentAccountEventArgs =
            ObservableHelper.CreateArgs<FinAccountTransactionsViewModel>(x => x.CurrentAccount);

        #endregion //Account

        #region Transactions

        private ObservableCollection<DOFinJournal> _transactions;

        /// <summary>
        /// Transactions
        /// </summary>
        public ObservableCollection<DOFinJournal> Transactions
        {
            get { return _transactions; }
            set
            {
                if (_transactions == value) return;
                _transactions = value;
                NotifyPropertyChanged(_transactionsEventArgs);
            }
        }

        /// <summary>
        /// Callback for when the Transactions property value has changed
        /// </summary>
        public static readonly PropertyChangedEventArgs _transactionsEventArgs =
            ObservableHelper.CreateArgs<FinAccountTransactionsViewModel>(x => x.Transactions);

        #endregion //Transactions

        #region Dates

        /// <summary>
        /// StartDate
        /// </summary>
        public DateTime StartDate
        {
            get
            {
                // Resolved lazily on first read. If System_TransDateFrom is itself a sentinel,
                // System_FinancialYear is used instead. The value is assigned through the setter,
                // so this first read also notifies and starts a background fetch.
                if (_startDate == GlobalConstants.MinimumDate)
                {
                    DateTime appDate = CurrentApplicationSettingContext.System_TransDateFrom;

                    if (appDate == GlobalConstants.MinimumDate || appDate == GlobalConstants.MaximumDate)
                    {
                        StartDate = CurrentApplicationSettingContext.System_FinancialYear;
                    }
                    else
                    {
                        StartDate = appDate;
                    }
                }
                return _startDate;
            }
            set
            {
                if (_startDate == value) return;
                _startDate = value;
                NotifyPropertyChanged(_startDateEventArgs);
                // Every real change starts a fetch, so changing both dates in turn runs the task
                // twice.
                _bgWorker.RunBackgroundTask();
            }
        }

        /// <summary>
        /// Callback for when the StartDate property value has changed
        /// </summary>
        public static readonly PropertyChangedEventArgs _startDateEventArgs =
            ObservableHelper.CreateArgs<FinAccountTransactionsViewModel>(x => x.StartDate);

        /// <summary>
        /// EndDate
        /// </summary>
        public DateTime EndDate
        {
            get
            {
                // Resolved lazily like StartDate, through the setter, so the first read also
                // triggers a fetch.
                if (_endDate == GlobalConstants.MaximumDate)
                {
                    DateTime appDate = CurrentApplicationSettingContext.System_TransDateTo;

                    // The fallback end is one year after the financial year start, minus a month.
                    // For example, a financial year of 1 July 2023 becomes 1 June 2023, then 1
                    // June 2024, which is then passed to LastOfMonth.
                    if (appDate == GlobalConstants.MaximumDate || appDate == GlobalConstants.MinimumDate)
                        EndDate = GlobalFunctions.LastOfMonth(CurrentApplicationSettingContext.System_FinancialYear.AddMonths(-1).AddYears(1));
                    else
                        EndDate = appDate;
                }
                return _endDate;
            }
            set
            {
                if (_endDate == value) return;
                _endDate = value;
                NotifyPropertyChanged(_endDateEventArgs);
                _bgWorker.RunBackgroundTask();
            }
        }

        /// <summary>
        /// Callback for when the EndDate property value has changed
        /// </summary>
        public static readonly PropertyChangedEventArgs _endDateEventArgs =
            ObservableHelper.CreateArgs<FinAccountTransactionsViewModel>(x => x.EndDate);

        /// <summary>
        /// ShowAll
        /// </summary>
        private bool _showAll;
        public bool ShowAll
        {
            get { return _showAll; }
            set
            {
                if (_showAll == value) return;
                _showAll = value;
                NotifyPropertyChanged(_showAllEventArgs);
                // Toggling ShowAll refetches: true ignores both dates, and false applies them
                // again.
                _bgWorker.RunBackgroundTask();
            }
        }

        // important to use ObservableHelper.CreateArgs so that we can refactor property name without 'magic string'
        public static readonly PropertyChangedEventArgs _showAllEventArgs =
            ObservableHelper.CreateArgs<FinAccountTransactionsViewModel>(x => x.ShowAll);

        #endregion //Dates

        #region Transaction Details

        /// <summary>
        /// TransactionHistoryVM
        /// </summary>
        private TransactionHistoryViewModel _transactionHistoryVM;
        public TransactionHistoryViewModel TransactionHistoryVM
        {
            get
            {
                // Created on demand without a change notification; only an explicit assignment
                // notifies.
                if (_transactionHistoryVM == null)
                    _transactionHistoryVM = new TransactionHistoryViewModel();
                return _transactionHistoryVM;
            }
            set
            {
                if (_transactionHistoryVM == value) return;
                _transactionHistoryVM = value;
                NotifyPropertyChanged(_transactionHistoryVMEventArgs);
            }
        }

        // important to use ObservableHelper.CreateArgs so that we can refactor property name without 'magic string'
        public static readonly PropertyChangedEventArgs _transactionHistoryVMEventArgs =
            ObservableHelper.CreateArgs<FinAccountTransactionsViewModel>(x => x.TransactionHistoryVM);

        /// <summary>
        /// SelectedTransaction
        /// </summary>
        private DOFinJournal _selectedTransaction;
        public DOFinJournal SelectedTransaction
        {
            get { return _selectedTransaction; }
            set
            {
                if (_selectedTransaction == value) return;
                _selectedTransaction = value;
                NotifyPropertyChanged(_selectedTransactionEventArgs);
            }
        }

        // important to use ObservableHelper.CreateArgs so that we can refactor property name without 'magic string'
        public static readonly PropertyChangedEventArgs _selectedTransactionEventArgs =
            ObservableHelper.CreateArgs<FinAccountTransactionsViewModel>(x => x.SelectedTransaction);

        #endregion //Transaction Details

        #region Background Worker

        private void SetUpBackgroundWorker()
        {
            try
            {
                // The first lambda runs as the background work and returns the fetched rows; the
                // second receives that result and assigns it to Transactions. Transactions is
                // therefore replaced wholesale on each run, never appended to.
                _bgWorker = new BackgroundTaskManager<DispatcherNotifiedObservableCollection<DOFinJournal>, DispatcherNotifiedObservableCollection<DOFinJournal>>(
                    args =>
                    {
                        DispatcherNotifiedObservableCollection<DOFinJournal> t = null;

                        // With no account, or an AccountID of 0, the worker returns null, so the
                        // callback sets Transactions to null.
                        if (CurrentAccount != null && CurrentAccount.AccountID != 0)
                        {
                            // Defaults to the widest range, which is what ShowAll uses.
                            DateTime startDate = GlobalConstants.MinimumDate;
                            DateTime endDate = GlobalConstants.MaximumDate;

                            // Reads the fields rather than the properties, so no lazy resolution
                            // happens on the worker thread. A date that was never read keeps its
                            // sentinel value, which here means an open bound.
                            if (!_showAll)
                            {
                                startDate = _startDate;
                                endDate = _endDate;
                            }

                            t = new DispatcherNotifiedObservableCollection<DOFinJournal>(
                                CurrentClientHelper.ClientFinancial.GetAccountTransactionsByDatePosted(
                                    CurrentAccount.AccountID, startDate, endDate, false));
                        }
                        return t;
                    },

                    result => { Transactions = result; });
            }
            catch (Exception ex)
            {
                // On failure here the error is logged and shown, and construction continues.
                ExceptionHelper.CheckExceptionType(ex, typeof(GlobalException));

                CurrentClientHelper.ClientAudit.LogException(ex, EventCategory.UI);
                _messageBoxService.ShowError(ex.Message);
            }
        }

        #endregion //Background Worker
    }
}
