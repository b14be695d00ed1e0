/*
 * Drives a form that moves an amount from one bank account to another, possibly across currencies.
 * The form can save the transfer unposted, post it, or write its values back into a supplied bank
 * statement line. The constructor builds the commands and amount wrappers and queues
 * InitializeViewModel, which loads all bank accounts, locks a From and a To account and, if
 * TransactionLine was set, fills the form from it. Changing an account or an amount recomputes the
 * currency labels, the rate labels and the foreign-currency flag, and may start a market-rate
 * lookup. Account changes after loading go through a per-user lock, and the accounts still listed
 * are released on dispose.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Windows.Threading;
using Cinch;
using Infusion.CommonUtilities;
using Infusion.CommonUtilities.Exceptions;
using Infusion.CommonUtilities.Helpers;
using Infusion.DataObjects;
using Infusion.DataObjects.Common;
using Infusion.DataObjects.Financials;
using Infusion.DataObjects.Helpers;
using Infusion.ViewModels.Helpers;

namespace Infusion.ViewModels
{

    /// <summary>
    /// View Model for the Cashbook Funds Transfer Page
    /// </summary>

    public class CbBankRecFundsTransferViewModel : InfViewModelBase
    {
        #region Private Storage
        /// <summary>
        /// Runs the market-rate lookup; created in SetupBackgroundWorker and started only by
        /// GetCurrentExchangeRate, whose guard needs both accounts, which are first set after the
        /// worker exists.
        /// </summary>
        BackgroundTaskManager<double, double> _bgWorker = null;
        /// <summary>
        /// Stays true until InitializeViewModel finishes; while set, the account setters skip
        /// taking locks and rebuilding the To list, because the initial accounts come from the
        /// lock-taking search helper.
        /// </summary>
        bool _isLoading = true;
        FundsTransferType _fundsTransferType = FundsTransferType.Unknown;
        /// <summary>
        /// Defaults to the current date and time; each change through the property setter requests
        /// a fresh market rate.
        /// </summary>
        DateTime _transactionDate = DateTime.Now;
        /// <summary>
        /// Replaced by "Amount" plus the From account's currency short code once a From account
        /// with a currency is chosen.
        /// </summary>
        string _amountFromLabel = "Amount";
        #endregion

        #region Public Methods
        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="fundsTransferType"></param>
        public CbBankRecFundsTransferViewModel(FundsTransferType fundsTransferType)
        {
            DisplayName = "Funds Transfer";

            // Set through the property so the type and IsBankRecMode notifications are raised.
            FundsTransferType = fundsTransferType;

            // Cancel is always enabled; OK, Post and Save are all gated on IsFormValid, so each
            // stays disabled until both accounts and the required amounts are present.
            CancelCommand = new SimpleCommand<object, object>(x => CanExecuteCancelCommand,
                                                              x => ExecuteCancelCommand());

            OKCommand = new SimpleCommand<object, object>(x => CanExecuteOKCommand,
                                                          x => ExecuteOKCommand());
            PostCommand = new SimpleCommand<object, object>(x => CanExecutePostCommand,
                                                            x => ExecutePostCommand());
            SaveCommand = new SimpleCommand<object, object>(x => CanExecuteSaveCommand,
                                                            x => ExecuteSaveCommand());

            // Assigning the wrappers through the private setters also subscribes the handlers that
            // refresh both rate labels whenever a wrapper raises a change.
            AmountFrom = new DataWrapper<decimal>(this, _amountFromChangeArgs);
            AmountTo = new DataWrapper<decimal>(this, _amountToChangeArgs);
            // Both rules fail on zero or negative values, so a fresh wrapper holding 0 starts out
            // invalid.
            AmountFrom.AddRule(_amountFromValidRule);
            AmountTo.AddRule(_amountToValidRule);

            // Queued at Loaded priority rather than run inline, so the constructor returns first
            // and a caller can still assign TransactionLine before InitializeViewModel reads it.
            Dispatcher.CurrentDispatcher.BeginInvoke((Action)(() => InitializeViewModel()), DispatcherPriority.Loaded);
        }

        /// <summary>
        /// Interogates the Business Object to determine if it is in a CanClose state
        /// </summary>
        /// <returns></returns>
        public override bool CanClose()
        {
            // The form can always close; account locks are given back in OnDispose.
            return true;
        }
        #endregion

        #region Protected Methods

        /// <summary>
        /// Releases, for the current user, the bank-account locks on every account remaining in the
        /// To and From lists, using a lock type built from "Financial.BankRecAccountLock" and this
        /// object's runtime type name.
        /// </summary>
        protected override void OnDispose()
        {
            base.OnDispose();

            // A failure while unlocking is passed to the exception type check and logged under the
            // Cashbook category; no message is shown to the user.
            try
            {
                foreach (var account in _bankAccountsTo)
                {
                    // The key uses GetType().Name, so a subclass locks and releases under its own
                    // type name rather than this class's.
                    CurrentClientHelper.ClientAudit.ReleaseLockByType2("Financial.BankRecAccountLock" + this.GetType().Name, account.AccountID, CurrentUserSession.User.UserID);
                }

                foreach (var account in _bankAccountsFrom)
                {
                    CurrentClientHelper.ClientAudit.ReleaseLockByType2("Financial.BankRecAccountLock" + this.GetType().Name, account.AccountID, CurrentUserSession.User.UserID);
                }
            }
            catch (Exception ex)
            {
                ExceptionHelper.CheckExceptionType(ex, typeof(GlobalException));
                CurrentClientHelper.ClientAudit.LogException(ex, EventCategory.Cashbook);
            }
        }

        #endregion

        #region Commands

        /// <summary>
        /// Gets Cancel command instance
        /// </summary>
        private bool CanExecuteCancelCommand { get { return true; } }
        public SimpleCommand<object, object> CancelCommand { get; private set; }

        /// <summary>
        /// Method for executing Cancel command
        /// </summary>
        private void ExecuteCancelCommand()
        {
            // Cancel only closes the workspace; nothing is saved and no confirmation is asked.
            try
            {
                CloseWorkSpaceCommand.Execute(true);
            }
            catch (Exception ex)
            {
                ExceptionHelper.CheckExceptionType(ex, typeof(GlobalException));
                CurrentClientHelper.ClientAudit.LogException(ex, EventCategory.Cashbook);
                // Errors are logged and shown to the user, prefixed so the message names the
                // failing command.
                _messageBoxService.ShowError("CancelCommand Error:" + ex.Message);
            }
        }

        /// <summary>
        /// Gets Save Command
        /// </summary>
        private bool CanExecuteSaveCommand { get { return IsFormValid(); } }
        public SimpleCommand<object, object> SaveCommand { get; private set; }

        /// <summary>
        /// Method for executing Save command
        /// </summary>
        private void ExecuteSaveCommand()
        {
            // Save records the transfer for the reconciliation without posting it, and only after
            // the user answers Yes; any other answer leaves the form untouched.
            try
            {
                if (_messageBoxService.ShowYesNo(string.Format("This will appear on the Reconciliation for '{0}' but will NOT be posted.{1}Do you wish to continue?",
                AccountFrom.Name, Environment.NewLine), CustomDialogIcons.Question) == CustomDialogResults.Yes)
                {
                    using (new WaitCursor())
                    {
                        // Both amounts are sent as entered, each in its own account's currency;
                        // the two trailing string arguments are passed empty.
                        CurrentClientHelper.ClientFinancial.SaveFundsTransfer(TransactionDate, AccountFrom.AccountID, AccountTo.AccountID, AmountFrom.DataValue, AmountTo.DataValue, string.Empty, string.Empty);

                        // Notify BankRecHomeVM to reset Transactions
                        Mediator.Instance.NotifyColleagues("Cashbook.RefreshBankRecTransactions", true);
                    }
                    // Shown after the wait cursor is gone; the form is then cleared for another
                    // transfer.
                    _messageBoxService.ShowInformation("Funds Transfer Saved");
                    ResetViewModel();
                }
            }
            catch (Exception ex)
            {
                ExceptionHelper.CheckExceptionType(ex, typeof(GlobalException));
                _messageBoxService.ShowError(ex.Message);
                CurrentClientHelper.ClientAudit.LogException(ex, EventCategory.Cashbook);
            }
        }


        /// <summary>
        /// Gets Post Command
        /// </summary>
        private bool CanExecutePostCommand { get { return IsFormValid(); } }
        public SimpleCommand<object, object> PostCommand { get; private set; }

        /// <summary>
        /// Method for executing Post command
        /// </summary>
        private void ExecutePostCommand()
        {
            // Mirrors Save but calls PostFundsTransfer after a plain confirmation, and broadcasts
            // "Cashbook.SaveBankRecTransactions" before the refresh notice.
            try
            {
                if (_messageBoxService.ShowYesNo("Are you sure you want to post this transaction?", CustomDialogIcons.Question) == CustomDialogResults.Yes)
                {
                    using (new WaitCursor())
                    {

                        // post this transaction
                        CurrentClientHelper.ClientFinancial.PostFundsTransfer(TransactionDate, AccountFrom.AccountID, AccountTo.AccountID, AmountFrom.DataValue, AmountTo.DataValue, string.Empty, string.Empty);

                        // Notify BankRecHomeVM to reset Transactions
                        Mediator.Instance.NotifyColleagues("Cashbook.SaveBankRecTransactions", true);
                        Mediator.Instance.NotifyColleagues("Cashbook.RefreshBankRecTransactions", true);
                    }

                    _messageBoxService.ShowInformation("Funds Transfer Posted");
                    ResetViewModel();
                }
            }
            catch (Exception ex)
            {
                ExceptionHelper.CheckExceptionType(ex, typeof(GlobalException));
                _messageBoxService.ShowError(ex.Message);
                CurrentClientHelper.ClientAudit.LogException(ex, EventCategory.Cashbook);
            }
        }

        /// <summary>
        /// Gets OK command instance
        /// </summary>
        private bool CanExecuteOKCommand { get { return IsFormValid(); } }
        public SimpleCommand<object, object> OKCommand { get; private set; }

        /// <summary>
        /// Method for executing OK command
        /// </summary>
        private void ExecuteOKCommand()
        {
            // The validity check is repeated even though CanExecute already uses it; on success
            // the amounts are written into TransactionLine and the popup closes.
            try
            {
                if (IsFormValid())
                {
                    // Expects TransactionLine to be set; this writes the user rate and debit into
                    // that object before the popup is closed.
                    ConvertViewModelToDataModel();
                    CloseActivePopUpCommand.Execute(true);
                }
            }
            catch (Exception ex)
            {
                ExceptionHelper.CheckExceptionType(ex, typeof(GlobalException));
                _messageBoxService.ShowError(ex.Message);
                CurrentClientHelper.ClientAudit.LogException(ex, EventCategory.Cashbook);
            }
        }
        #endregion

        #region Public Properties

        /// <summary>
        /// All bank accounts, loaded once in InitializeViewModel; the To list is rebuilt from it
        /// when the From account changes.
        /// </summary>
        private List<DOFinAccountGL> _bankAccountsAll;
        /// <summary>
        /// Filled once from all accounts in InitializeViewModel and not filtered afterwards in this
        /// class.
        /// </summary>
        private ObservableCollection<DOFinAccountGL> _bankAccountsFrom;
        public static readonly PropertyChangedEventArgs _bankAccountsFromEventArgs =
            InfObservableHelper.CreateArgs<CbBankRecFundsTransferViewModel>(x => x.BankAccountsFrom);
        public ObservableCollection<DOFinAccountGL> BankAccountsFrom
        {
            get { return _bankAccountsFrom; }
            set
            {
                if (_bankAccountsFrom == value)
                    return;

                _bankAccountsFrom = value;
                NotifyPropertyChanged(_bankAccountsFromEventArgs);
            }
        }

        /// <summary>
        /// Entries matching the From account are removed from this list, and OnDispose releases
        /// locks on whatever it still holds.
        /// </summary>
        private ObservableCollection<DOFinAccountGL> _bankAccountsTo;
        public static readonly PropertyChangedEventArgs _bankAccountsToEventArgs =
            InfObservableHelper.CreateArgs<CbBankRecFundsTransferViewModel>(x => x.BankAccountsTo);
        public ObservableCollection<DOFinAccountGL> BankAccountsTo
        {
            get { return _bankAccountsTo; }
            set
            {
                if (_bankAccountsTo == value)
                    return;

                _bankAccountsTo = value;
                NotifyPropertyChanged(_bankAccountsToEventArgs);
            }
        }

        /// <summary>
        /// Backing field for IsBankRecMode.
        /// </summary>
        private bool _isOkButtonVisible = false;
        /// <summary>
        /// Built from IsBankRecMode, so raising it notifies bindings on that property.
        /// </summary>
        public static readonly PropertyChangedEventArgs _isOkButtonVisibleEventArgs =
            InfObservableHelper.CreateArgs<CbBankRecFundsTransferViewModel>(x => x.IsBankRecMode);
        /// <summary>
        /// True when FundsTransferType is BankRec; the getter recomputes this through its own
        /// setter on every read, raising a notification if the stored value was stale.
        /// </summary>
        public virtual bool IsBankRecMode
        {
            get
            {
                IsBankRecMode = FundsTransferType == FundsTransferType.BankRec;

                return _isOkButtonVisible;
            }
            set
            {
                if (_isOkButtonVisible == value)
                    return;

                _isOkButtonVisible = value;
                NotifyPropertyChanged(_isOkButtonVisibleEventArgs);
            }
        }

        public static readonly PropertyChangedEventArgs _fundsTransferTypeEventArgs =
            InfObservableHelper.CreateArgs<CbBankRecFundsTransferViewModel>(x => x.FundsTransferType);
        public FundsTransferType FundsTransferType
        {
            get { return _fundsTransferType; }
            set
            {
                if (_fundsTransferType == value)
                    return;

                _fundsTransferType = value;
                NotifyPropertyChanged(_fundsTransferTypeEventArgs);
                // Also raises IsBankRecMode's notification so bindings re-read it for the new
                // type.
                NotifyPropertyChanged(_isOkButtonVisibleEventArgs);
            }
        }

        DOFinAccountGL _accountFrom;
        public static readonly PropertyChangedEventArgs _accountFromEventArgs =
            InfObservableHelper.CreateArgs<CbBankRecFundsTransferViewModel>(x => x.AccountFrom);
        /// <summary>
        /// The selected source account. After loading, a change first asks
        /// CommonFunctions.SetBankAccountWithLock to lock the new account against the old one; a
        /// null result counts as a failed lock.
        /// </summary>
        public DOFinAccountGL AccountFrom
        {
            get { return _accountFrom; }
            set
            {
                if (_accountFrom == value)
                    return;

                bool lockSucceded = true;
                // While loading, the lock step is skipped because InitializeViewModel assigns an
                // account the search helper has already locked.
                if (!_isLoading && CommonFunctions.SetBankAccountWithLock(value, _accountFrom, CurrentClientHelper,
                    CurrentUserSession, this.GetType().Name) == null)
                {
                    lockSucceded = false;
                }

                if (lockSucceded == true)
                {

                    // The To list is reworked only for changes after loading; during loading
                    // InitializeViewModel calls ResetBankAccountList itself.
                    if (!_isLoading)
                    {
                        // Clear Account To if being updated
                        ResetBankAccountList(value);

                        // Handle To account switching with exclusion of from account
                        if (_accountFrom != null &&
                           !BankAccountsTo.Any(x => x.AccountID == (_accountFrom.AccountID)))
                        {
                            // If the previous From account is missing from the To list, it was
                            // removed earlier for being the From account; the list is rebuilt from
                            // all accounts minus the new From account, and the earlier To choice
                            // is looked up again by ID.
                            var tmpAccountTo = _accountTo;
                            BankAccountsTo = new System.Collections.ObjectModel.ObservableCollection<DOFinAccountGL>(
                                _bankAccountsAll);
                            BankAccountsTo.Remove(value);
                            // If the earlier To account is now the From account the lookup yields
                            // null, which the AccountTo setter ignores; IsFormValid then rejects
                            // the pair because the IDs match.
                            if (tmpAccountTo != null)
                                AccountTo = BankAccountsTo.SingleOrDefault(x => x.AccountID == tmpAccountTo.AccountID);
                        }
                    }

                    // The field changes only after the list work, so the check above still reads
                    // the previous From account from _accountFrom.
                    _accountFrom = value;

                    if (_accountFrom != null && _accountFrom.Currency != null)
                    {
                        // E.g. a From account whose currency short code is "EUR" gives "Amount
                        // EUR"; an account without a currency keeps the previous label.
                        AmountFromLabel = string.Format("Amount {0}", _accountFrom.Currency.ShortCode);
                    }

                    // Order matters: the foreign-currency flag is refreshed before
                    // GetCurrentExchangeRate, which only starts a lookup when that flag is true.
                    SetForeignCurrencyDisplay();
                    SetExchangeRateLabelFrom();
                    SetExchangeRateLabelTo();
                    GetCurrentExchangeRate();

                    NotifyPropertyChanged(_accountFromEventArgs);
                    // Notified because IsAmountsEnabled's getter switches the flag on once both
                    // accounts are present.
                    NotifyPropertyChanged(_isAmountsEnabledEventArgs);
                }
                else
                {
                    // Lock refused: the field is not changed here, but two queued updates first
                    // republish the attempted account at DataBind priority and then, at the later
                    // ContextIdle priority, restore the previous one and notify again, so bound
                    // controls end up showing the account still held.
                    var oldAccount = _accountFrom;
                    Dispatcher.CurrentDispatcher.BeginInvoke((Action)(() =>
                    {
                        _accountFrom = value;
                        NotifyPropertyChanged(_accountFromEventArgs);
                    }), DispatcherPriority.DataBind);

                    Dispatcher.CurrentDispatcher.BeginInvoke((Action)(() =>
                    {
                        _accountFrom = oldAccount;
                        NotifyPropertyChanged(_accountFromEventArgs);
                    }), DispatcherPriority.ContextIdle);
                }
            }
        }


        DOFinAccountGL _accountTo;
        public static readonly PropertyChangedEventArgs _accountToEventArgs =
            InfObservableHelper.CreateArgs<CbBankRecFundsTransferViewModel>(x => x.AccountTo);
        /// <summary>
        /// The selected destination account. A null value, or one whose ID matches the From
        /// account, is ignored, and nothing can be set until a From account exists.
        /// </summary>
        public DOFinAccountGL AccountTo
        {
            get { return _accountTo; }
            set
            {
                if (_accountTo == value)
                    return;

                if (value != null && AccountFrom != null && value.AccountID != AccountFrom.AccountID)
                {
                    bool lockSucceded = true;
                    // Same lock handling as AccountFrom: skipped while loading, and a null result
                    // from SetBankAccountWithLock means the new account could not be locked.
                    if (!_isLoading && CommonFunctions.SetBankAccountWithLock(value, _accountTo, CurrentClientHelper,
                        CurrentUserSession, this.GetType().Name) == null)
                    {
                        lockSucceded = false;
                    }

                    if (lockSucceded == true)
                    {
                        _accountTo = value;

                        if (_accountTo != null && _accountTo.Currency != null)
                        {
                            // Mirrors AmountFromLabel, using the To account's currency short code.
                            AmountToLabel = string.Format("Amount {0}", _accountTo.Currency.ShortCode);
                        }

                        // Same refresh order as in AccountFrom, so the lookup sees the updated
                        // foreign-currency flag.
                        SetForeignCurrencyDisplay();
                        SetExchangeRateLabelFrom();
                        SetExchangeRateLabelTo();
                        GetCurrentExchangeRate();

                        NotifyPropertyChanged(_accountToEventArgs);
                        NotifyPropertyChanged(_isAmountsEnabledEventArgs);
                    }
                    else
                    {
                        // On a failed lock the same two-step queue used for AccountFrom shows the
                        // attempted account and then restores the previous one.
                        var oldAccount = _accountTo;
                        Dispatcher.CurrentDispatcher.BeginInvoke((Action)(() =>
                        {
                            _accountTo = value;
                            NotifyPropertyChanged(_accountToEventArgs);
                        }), DispatcherPriority.DataBind);

                        Dispatcher.CurrentDispatcher.BeginInvoke((Action)(() =>
                        {
                            _accountTo = oldAccount;
                            NotifyPropertyChanged(_accountToEventArgs);
                        }), DispatcherPriority.ContextIdle);
                    }
                }
            }
        }

        public static readonly PropertyChangedEventArgs _transactionDateEventArgs =
            InfObservableHelper.CreateArgs<CbBankRecFundsTransferViewModel>(x => x.TransactionDate);
        public DateTime TransactionDate
        {
            get { return _transactionDate; }
            set
            {
                if (_transactionDate == value)
                    return;

                _transactionDate = value;
                NotifyPropertyChanged(_transactionDateEventArgs);
                // The request is dropped if a lookup is already running or no foreign currency is
                // involved.
                GetCurrentExchangeRate();
            }
        }


        private bool _displayForeignCurrencyRates = false;
        public static readonly PropertyChangedEventArgs _displayForeignCurrencyRatesEventArgs =
            InfObservableHelper.CreateArgs<CbBankRecFundsTransferViewModel>(x => x.DisplayForeignCurrencyRates);
        /// <summary>
        /// Within this class it is set only by SetForeignCurrencyDisplay; it gates the market-rate
        /// lookup and whether IsFormValid demands a valid To amount.
        /// </summary>
        public bool DisplayForeignCurrencyRates
        {
            get { return _displayForeignCurrencyRates; }
            set
            {
                if (_displayForeignCurrencyRates == value)
                    return;

                _displayForeignCurrencyRates = value;
                NotifyPropertyChanged(_displayForeignCurrencyRatesEventArgs);
            }
        }

        public static readonly PropertyChangedEventArgs _amountFromLabelEventArgs =
            InfObservableHelper.CreateArgs<CbBankRecFundsTransferViewModel>(x => x.AmountFromLabel);
        public string AmountFromLabel
        {
            get { return _amountFromLabel; }
            set
            {
                if (_amountFromLabel == value)
                    return;

                _amountFromLabel = value;
                NotifyPropertyChanged(_amountFromLabelEventArgs);
            }
        }

        private string _amountToLabel = null;
        public static readonly PropertyChangedEventArgs _amountToLabelEventArgs =
            InfObservableHelper.CreateArgs<CbBankRecFundsTransferViewModel>(x => x.AmountToLabel);
        public string AmountToLabel
        {
            get { return _amountToLabel; }
            set
            {
                if (_amountToLabel == value)
                    return;

                _amountToLabel = value;
                NotifyPropertyChanged(_amountToLabelEventArgs);
            }
        }

        /// <summary>
        /// Amount leaving the From account in its currency; it must be positive to pass its rule.
        /// </summary>
        DataWrapper<decimal> _amountFrom;
        static readonly PropertyChangedEventArgs _amountFromChangeArgs = InfObservableHelper.CreateArgs<CbBankRecFundsTransferViewModel>(x => x.AmountFrom);
        public DataWrapper<decimal> AmountFrom
        {
            get { return _amountFrom; }
            private set
            {
                if (_amountFrom == value)
                    return;

                _amountFrom = value;
                NotifyPropertyChanged(_amountFromChangeArgs);
                // Attached to each newly assigned wrapper; the constructor assigns each wrapper
                // once.
                _amountFrom.PropertyChanged += _amountFrom_PropertyChanged;

            }
        }

        /// <summary>
        /// Any change raised by the wrapper, not only DataValue, recomputes both rate labels.
        /// </summary>
        void _amountFrom_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            SetExchangeRateLabelFrom();
            SetExchangeRateLabelTo();
        }

        /// <summary>
        /// Amount arriving in the To account in its own currency; it is only required to be valid
        /// when DisplayForeignCurrencyRates is on.
        /// </summary>
        DataWrapper<decimal> _amountTo;
        static readonly PropertyChangedEventArgs _amountToChangeArgs = InfObservableHelper.CreateArgs<CbBankRecFundsTransferViewModel>(x => x.AmountTo);
        public DataWrapper<decimal> AmountTo
        {
            get { return _amountTo; }
            private set
            {
                if (_amountTo == value)
                    return;

                _amountTo = value;
                NotifyPropertyChanged(_amountToChangeArgs);
                _amountTo.PropertyChanged += _amountTo_PropertyChanged;
            }
        }

        void _amountTo_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            SetExchangeRateLabelFrom();
            SetExchangeRateLabelTo();
        }

        private bool _isAmountsEnabled;
        public static readonly PropertyChangedEventArgs _isAmountsEnabledEventArgs =
            InfObservableHelper.CreateArgs<CbBankRecFundsTransferViewModel>(x => x.IsAmountsEnabled);
        /// <summary>
        /// Once both accounts are set, reading this turns the flag on through the setter; nothing
        /// in this class turns it off again.
        /// </summary>
        public bool IsAmountsEnabled
        {
            get
            {
                if (AccountFrom != null && AccountTo != null)
                    IsAmountsEnabled = true;

                return _isAmountsEnabled;
            }
            set
            {
                if (_isAmountsEnabled == value)
                    return;

                _isAmountsEnabled = value;
                NotifyPropertyChanged(_isAmountsEnabledEventArgs);
            }
        }

        private string _exchangeRateLabelFrom = null;
        public static readonly PropertyChangedEventArgs _exchangeRateLabelFromEventArgs =
            InfObservableHelper.CreateArgs<CbBankRecFundsTransferViewModel>(x => x.ExchangeRateLabelFrom);
        public string ExchangeRateLabelFrom
        {
            get { return _exchangeRateLabelFrom; }
            set
            {
                if (_exchangeRateLabelFrom == value)
                    return;

                _exchangeRateLabelFrom = value;
                NotifyPropertyChanged(_exchangeRateLabelFromEventArgs);
            }
        }

        private string _exchangeRateLabelTo = null;
        public static readonly PropertyChangedEventArgs _exchangeRateLabelToEventArgs =
            InfObservableHelper.CreateArgs<CbBankRecFundsTransferViewModel>(x => x.ExchangeRateLabelTo);
        public string ExchangeRateLabelTo
        {
            get { return _exchangeRateLabelTo; }
            set
            {
                if (_exchangeRateLabelTo == value)
                    return;

                _exchangeRateLabelTo = value;
                NotifyPropertyChanged(_exchangeRateLabelToEventArgs);
            }
        }

        private string _exchangeRateDisplayLabel = null;
        public static readonly PropertyChangedEventArgs _exchangeRateDisplayLabelEventArgs =
            InfObservableHelper.CreateArgs<CbBankRecFundsTransferViewModel>(x => x.ExchangeRateDisplayLabel);
        public string ExchangeRateDisplayLabel
        {
            get { return _exchangeRateDisplayLabel; }
            set
            {
                if (_exchangeRateDisplayLabel == value)
                    return;

                _exchangeRateDisplayLabel = value;
                NotifyPropertyChanged(_exchangeRateDisplayLabelEventArgs);
            }
        }

        /// <summary>
        /// Last To-per-From rate computed by SetExchangeRateLabelFrom, rounded to six places; it
        /// keeps its old value while either amount is not positive.
        /// </summary>
        decimal _sourceToTargetExchangeRate = 0;
        public static readonly PropertyChangedEventArgs _sourceToTargetExchangeRateEventArgs =
        InfObservableHelper.CreateArgs<CbBankRecFundsTransferViewModel>(x => x.SourceToTargetExchangeRate);
        public decimal SourceToTargetExchangeRate
        {
            get { return _sourceToTargetExchangeRate; }
            set
            {
                if (_sourceToTargetExchangeRate == value)
                    return;

                _sourceToTargetExchangeRate = value;
                NotifyPropertyChanged(_sourceToTargetExchangeRateEventArgs);
            }
        }

        private DOCurrencyRate _currentSourceToTargetRate = null;
        public static readonly PropertyChangedEventArgs _currentSourceToTargetRateEventArgs =
            InfObservableHelper.CreateArgs<CbBankRecFundsTransferViewModel>(x => x.CurrentSourceToTargetRate);
        public virtual DOCurrencyRate CurrentSourceToTargetRate
        {
            get { return _currentSourceToTargetRate; }
            set
            {
                if (_currentSourceToTargetRate == value)
                    return;

                _currentSourceToTargetRate = value;
                NotifyPropertyChanged(_currentSourceToTargetRateEventArgs);
            }
        }

        /// <summary>
        /// True while a market-rate lookup is running; GetCurrentExchangeRate will not start
        /// another until the completion delegate clears it.
        /// </summary>
        private bool _showIndicator = false;
        public static readonly PropertyChangedEventArgs _showIndicatorEventArgs =
            InfObservableHelper.CreateArgs<CbBankRecFundsTransferViewModel>(x => x.ShowIndicator);
        public bool ShowIndicator
        {
            get { return _showIndicator; }
            set
            {
                if (_showIndicator == value)
                    return;

                _showIndicator = value;
                NotifyPropertyChanged(_showIndicatorEventArgs);
            }
        }

        /// <summary>
        /// Optional bank statement line being edited; if set before initialization, its accounts,
        /// date and amounts are loaded into the form, and OK writes the user rate and debit back
        /// into it.
        /// </summary>
        DOFinBankStatementTran _transactionLine;
        public static readonly PropertyChangedEventArgs _transactionLineEventArgs =
            InfObservableHelper.CreateArgs<CbBankRecFundsTransferViewModel>(x => x.TransactionLine);
        public DOFinBankStatementTran TransactionLine
        {
            get { return _transactionLine; }
            set
            {
                if (_transactionLine == value)
                    return;

                _transactionLine = value;
                NotifyPropertyChanged(_transactionLineEventArgs);
            }
        }
        #endregion

        #region Validation Rules
        /// <summary>
        /// A Cinch SimpleRule delegate returns true when the rule is broken, so the amount is
        /// invalid when zero or negative: 0 or -5 fail, 0.01 passes.
        /// </summary>
        static SimpleRule _amountFromValidRule = new SimpleRule("DataValue", "The Amount must have a value.",
            domainObject =>
            {
                DataWrapper<decimal> wrapper = (DataWrapper<decimal>)domainObject;
                Boolean val = false;
                if (wrapper.DataValue <= 0)
                    val = true;
                return val;
            });

        /// <summary>
        /// Same check for the To amount; IsFormValid consults it only when foreign-currency rates
        /// are displayed.
        /// </summary>
        static SimpleRule _amountToValidRule = new SimpleRule("DataValue", "The Amount must have a value.",
            domainObject =>
            {
                DataWrapper<decimal> wrapper = (DataWrapper<decimal>)domainObject;
                Boolean val = false;
                if (wrapper.DataValue <= 0)
                    val = true;
                return val;
            });
        #endregion

        #region Private Methods

        /// <summary>
        /// Runs once from the dispatcher after construction. The worker is created first so later
        /// rate lookups have it; then all accounts are fetched and both lists start as copies of
        /// the full list.
        /// </summary>
        private void InitializeViewModel()
        {
            SetupBackgroundWorker();
            _bankAccountsAll = CurrentClientHelper.ClientFinancial.GetAllBankAccounts();

            // Assign Default ObservedCollections
            BankAccountsFrom = new ObservableCollection<DOFinAccountGL>(_bankAccountsAll);
            BankAccountsTo = new ObservableCollection<DOFinAccountGL>(_bankAccountsAll);

            //set from account
            DOFinAccountGL tmpAccountFrom = CommonFunctions.SearchSetBankAccountWithLock(BankAccountsFrom, null, CurrentClientHelper, CurrentUserSession, this.GetType().Name, true);

            // The search helper returns an account from the From list that it could lock, or null
            // when all are locked by others; the assignment runs while _isLoading is true, so the
            // setter does not lock it again.
            if (tmpAccountFrom != null)
            {
                AccountFrom = tmpAccountFrom;
            }
            else
            {
                _messageBoxService.ShowInformation("All bank accounts are currently locked by another user(s)");
                CloseWorkSpaceCommand.Execute(true);
            }

            //set to bank account
            ResetBankAccountList(AccountFrom);

            //if instance of transaction line passed in then set the view model accordingly
            if (TransactionLine != null)
            {
                // Values from the statement line replace the accounts picked above; _isLoading is
                // still true, so these assignments skip the lock step.
                ConvertDataModelToViewModel();
            }

            // From here on, account changes take locks and rebuild the To list.
            _isLoading = false;
        }

        /// <summary>
        /// Shows how many To-currency units one From unit buys: From 200 and To 150 give 150 / 200
        /// = 0.75, displayed as "1 EUR = 0.75 USD"; while either amount is not positive a 0.000000
        /// placeholder is shown.
        /// </summary>
        private void SetExchangeRateLabelFrom()
        {
            if (AccountFrom != null && AccountTo != null)
            {
                string tmpExchangeRateLabelFrom =
                    string.Format("1 {0} = 0.000000 {1}", AccountFrom.Currency.ShortCode, AccountTo.Currency.ShortCode);

                if (AmountFrom.DataValue > 0 && AmountTo.DataValue > 0)
                {
                    SourceToTargetExchangeRate = Math.Round(AmountTo.DataValue / AmountFrom.DataValue, 6);
                    tmpExchangeRateLabelFrom =
                    string.Format("1 {0} = {2} {1}", AccountFrom.Currency.ShortCode, AccountTo.Currency.ShortCode, SourceToTargetExchangeRate);
                }

                ExchangeRateLabelFrom = tmpExchangeRateLabelFrom;
            }
        }

        /// <summary>
        /// Reverse direction: with the same amounts, 200 / 150 = 1.333333 after rounding to six
        /// places; this rate is only displayed, never stored.
        /// </summary>
        private void SetExchangeRateLabelTo()
        {
            if (AccountFrom != null && AccountTo != null)
            {
                string tmpExchangeRateLabelTo =
                    string.Format("1 {0} = 0.000000 {1}", AccountTo.Currency.ShortCode, AccountFrom.Currency.ShortCode);

                if (AmountFrom.DataValue > 0 && AmountTo.DataValue > 0)
                {
                    decimal targetToSourceRate = Math.Round(AmountFrom.DataValue / AmountTo.DataValue, 6);
                    tmpExchangeRateLabelTo =
                        string.Format("1 {0} = {2} {1}", AccountTo.Currency.ShortCode, AccountFrom.Currency.ShortCode, targetToSourceRate);
                }

                ExchangeRateLabelTo = tmpExchangeRateLabelTo;
            }
        }

        /// <summary>
        /// Starts a lookup only when foreign rates are displayed, the date lies strictly between
        /// the global minimum and maximum dates, both accounts are set and no lookup is already
        /// running.
        /// </summary>
        private void GetCurrentExchangeRate()
        {
            if (DisplayForeignCurrencyRates && TransactionDate > GlobalConstants.MinimumDate &&
                TransactionDate < GlobalConstants.MaximumDate && AccountFrom != null &&
                AccountTo != null && ShowIndicator == false)
            {
                // The indicator is raised before the task starts, so a second request is refused
                // until the completion delegate clears it.
                ShowIndicator = true;
                _bgWorker.WorkerArgument = 0d;
                _bgWorker.RunBackgroundTask();
            }
        }

        /// <summary>
        /// Two different currency IDs cannot both equal the system base currency, so the flag ends
        /// up true exactly when both accounts are set and their currencies differ; two accounts in
        /// the same currency give false.
        /// </summary>
        private void SetForeignCurrencyDisplay()
        {
            var tmpDisplayForeignCurrencyRates = false;

            if (AccountFrom != null && AccountTo != null)
            {
                if (AccountFrom.CurrencyID != AccountTo.CurrencyID)
                {
                    if (AccountFrom.CurrencyID != CurrentApplicationSettingContext.System_BaseCurrency ||
                        AccountTo.CurrencyID != CurrentApplicationSettingContext.System_BaseCurrency)
                    {
                        tmpDisplayForeignCurrencyRates = true;
                    }
                }
            }

            DisplayForeignCurrencyRates = tmpDisplayForeignCurrencyRates;
        }

        /// <summary>
        /// The first delegate clears the old display text and fetches the latest rate for the From
        /// and To currency codes; the second hides the indicator and formats the rate in both
        /// directions.
        /// </summary>
        private void SetupBackgroundWorker()
        {
            _bgWorker = new BackgroundTaskManager<double, double>(
                    (args) =>
                    {
                        ExchangeRateDisplayLabel = string.Empty;
                        var rate = GlobalFunctions.GetLatestYahooExchangeRate(AccountFrom.Currency.ShortCode, AccountTo.Currency.ShortCode);
                        return rate;
                    },
                    (rate) =>
                    {
                        ShowIndicator = false;
                        // E.g. a rate of 0.8 gives "1 EUR = 0.8 USD / 1 USD = 1.25 EUR", the
                        // inverse rounded to four places; the date shown is today's, not
                        // TransactionDate.
                        ExchangeRateDisplayLabel = string.Format("Rate for {0}: 1 {1} = {2} {3} / 1 {3} = {4} {1}",
                            DateTime.Now.ToShortDateString(), AccountFrom.Currency.ShortCode, rate, AccountTo.Currency.ShortCode, Math.Round((1 / rate), 4));
                    });

        }

        /// <summary>
        /// The line's bank account becomes From, its transaction GL account becomes To, its date is
        /// copied and its debit becomes the From amount.
        /// </summary>
        private void ConvertDataModelToViewModel()
        {
            if (TransactionLine != null)
            {
                AccountFrom = BankAccountsFrom.SingleOrDefault(x => x.AccountID == TransactionLine.GLBankAccountID);
                AccountTo = BankAccountsTo.SingleOrDefault(x => x.AccountID == TransactionLine.TransactionGLAccountID);
                TransactionDate = TransactionLine.TransactionDate;
                AmountFrom.DataValue = (decimal)TransactionLine.Debit;

                // ExchangeRateUser holds From per To, so To = From / rate: a debit of 100 at 0.8
                // gives 100 × 1.25 = 125.00, rounded to two places; at exactly 1 the To amount is
                // left as it was.
                if (TransactionLine.ExchangeRateUser != 1)
                {
                    AmountTo.DataValue = Math.Round(AmountFrom.DataValue * (1 / (decimal)TransactionLine.ExchangeRateUser), 2);
                }
            }
        }

        /// <summary>
        /// Inverse of the load: 100 From and 125 To store 100 / 125 = 0.8; a zero To amount stores
        /// 1, the rate the load step skips.
        /// </summary>
        private void ConvertViewModelToDataModel()
        {
            TransactionLine.ExchangeRateUser = AmountTo.DataValue != 0 ? (double)(AmountFrom.DataValue / AmountTo.DataValue) : 1d;
            TransactionLine.Debit = (double)AmountFrom.DataValue;
        }

        /// <summary>
        /// Runs after a Save or Post: the amounts are zeroed first, then null is assigned to the To
        /// and From accounts through their setters.
        /// </summary>
        private void ResetViewModel()
        {
            AmountFrom.DataValue = 0;
            AmountTo.DataValue = 0;
            AccountTo = null;
            AccountFrom = null;
        }

        /// <summary>
        /// Valid only when both accounts are set with different IDs, the From amount passes its
        /// rule, and the To amount passes too whenever foreign-currency rates are displayed; a
        /// same-currency transfer needs only the From amount.
        /// </summary>
        private bool IsFormValid()
        {
            var returnData = false;

            if (_accountFrom != null && _accountTo != null)
            {
                if (AmountFrom.IsValid)
                {
                    if (!DisplayForeignCurrencyRates || AmountTo.IsValid)
                    {
                        returnData = true;
                        if (_accountFrom.AccountID == _accountTo.AccountID)
                            returnData = false;
                    }
                }
            }
            return returnData;
        }

        /// <summary>
        /// Resets the Bank account to exclude the chosen from account,
        /// also excludes accounts that are already taken by another user.
        /// </summary>
        /// <param name="fromAccount"></param>
        private bool ResetBankAccountList(DOFinAccountGL fromAccount)
        {
            // Iterates over a snapshot because entries are removed inside the loop. The From
            // account is dropped; for any other entry the search helper is asked to lock an
            // account from the To list, and the first result that is not the From account becomes
            // AccountTo and ends the loop.
            DOFinAccountGL tmpAccountTo = null;

            if (fromAccount != null)
            {
                foreach (DOFinAccountGL tmpAccount in _bankAccountsTo.ToList())
                {
                    if (tmpAccount.AccountID == fromAccount.AccountID)
                    {
                        _bankAccountsTo.Remove(tmpAccount);
                    }
                    else
                    {
                        tmpAccountTo = CommonFunctions.SearchSetBankAccountWithLock(BankAccountsTo, null, CurrentClientHelper, CurrentUserSession, this.GetType().Name, true);

                        if (tmpAccountTo != null)
                        {
                            if (fromAccount.AccountID == tmpAccountTo.AccountID)
                            {
                                _bankAccountsTo.Remove(tmpAccountTo);
                            }
                            else
                            {
                                AccountTo = tmpAccountTo;
                                break;
                            }
                        }
                    }
                }
            }

            // True when the last search returned an account, even if that account was then removed
            // for matching the From account.
            return tmpAccountTo != null;
        }
        #endregion

    }
}
