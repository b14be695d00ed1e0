/*
 * Lets the user view and adjust general-ledger opening balances as at a conversion date,
 * optionally per branch, and save the adjustments as journals. Changing the branch or the
 * conversion date sets IsBusy, which starts a background load that fetches the accounts, filters
 * them by account type and object type, and totals their opening balances. Edits come in through
 * CreateOpenConversionJournal, which rebuilds the pending journal list and shifts the running
 * total. Pending journals are saved by the Save command, or through Yes/No/Cancel prompts raised
 * before a reload, a date change or closing the workspace.
 */
#region Namespaces

using Cinch;
using Infusion.BFClient;
using Infusion.CommonUtilities;
using Infusion.CommonUtilities.Helpers;
using Infusion.DataObjects;
using Infusion.DataObjects.Common;
using Infusion.DataObjects.Financials;
using Infusion.DataObjects.Transient;
using Infusion.ViewModels.Enums;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Threading;
using System.Windows.Controls;
using Infusion.BFProxy;
using Infusion.CommonUtilities.Exceptions;
using System.Windows.Threading;
using Infusion.DataObjects.Helpers;

#endregion

namespace Infusion.ViewModels
{
    public class EnterOpeningConversionBalancesViewModel : InfViewModelBase
    {
        #region Data

        /// <summary>
        /// Loads the account list. Its first delegate builds the filtered collection and its second
        /// delegate receives that collection. It is started only from the IsBusy setter.
        /// </summary>
        private BackgroundTaskManager
        <
            AddRangeObservableCollection<DOFinAccountGLResult>,
            AddRangeObservableCollection<DOFinAccountGLResult>
        >
        _getAccountsBgWorker;

        /// <summary>
        /// The minimum date means the conversion date has not been resolved yet. The ConversionDate
        /// getter then fills it from the application settings.
        /// </summary>
        private DateTime _ConversionDate = GlobalConstants.MinimumDate;

        /// <summary>
        /// Captured on the first LazyFetchAccounts call. Later reload requests are queued onto that
        /// same dispatcher.
        /// </summary>
        private Dispatcher _currentDispatcher;
        /// <summary>
        /// Journals built from the user's edits and not yet saved. A non-empty list makes the
        /// ConversionDate setter and CanClose prompt before discarding them.
        /// </summary>
        private List<DOFinJournal> _journals;

        #endregion Data



        #region Selected Branch

        DOLookupExternal _selectedBranch;

        public DOLookupExternal SelectedBranch
        {
            // On first read this picks the first branch, which is the "** All **" entry when the
            // Branches getter inserted one. The view is read-only when that branch has a LookupID
            // of 0.
            get
            {
                if (_selectedBranch == null)
                {
                    _selectedBranch = Branches[0];
                    IsReadOnly = _selectedBranch.LookupID == 0;
                }
                return _selectedBranch;
            }
            set
            {
                // Reassigning the current branch returns here, so no reload or prompt is
                // triggered.
                if (_selectedBranch == value)
                {
                    return;
                }

                var oldValue = _selectedBranch;
                _selectedBranch = value;

                // With branch accounting on, an entry with LookupID 0 is only for viewing. Any
                // other branch, or branch accounting off, allows editing.
                if (IsBranchAccounting
                    && _selectedBranch != null
                    && _selectedBranch.LookupID == 0)
                {
                    IsReadOnly = true;
                }
                else
                {
                    IsReadOnly = false;
                }

                if (_selectedBranch != null)
                {
                    // LazyFetchAccounts returns false only when the user cancels the
                    // unsaved-changes prompt. In that case the new branch must not stay selected.
                    if (LazyFetchAccounts())
                    {
                        NotifyPropertyChanged(_selectedBranchEventArgs);
                    }
                    else
                    {
                        // The bound control is first notified of the new value at DataBind
                        // priority. Then, at the later ContextIdle priority, the field is put back
                        // to the old branch and notified again. This makes the control move back
                        // to the previous selection after its own binding update has finished.
                        Dispatcher.CurrentDispatcher.BeginInvoke(
                            (Action)(() =>
                            {
                                NotifyPropertyChanged(_selectedBranchEventArgs);
                            }),
                            DispatcherPriority.DataBind,
                            null);

                        //Restore back to old value As "changing" was denied
                        Dispatcher.CurrentDispatcher.BeginInvoke(
                            (Action)(() =>
                            {
                                _selectedBranch = oldValue;
                                NotifyPropertyChanged(_selectedBranchEventArgs);
                            }),
                            DispatcherPriority.ContextIdle,
                            null);
                    }
                }
            }
        }

        #endregion

        #region Branches

        private ObservableCollection<DOLookupExternal> _branches;

        public ObservableCollection<DOLookupExternal> Branches
        {
            get
            {
                // Built once from the cached sub-division lookups. Later reads return the same
                // collection until the setter replaces it.
                if (_branches == null)
                {
                    var externalBranches =
                        CurrentClientHelper
                        .ClientLookup
                        .GetLookupExternalsCached(LookupExternal.CLICSubDivision, false);

                    _branches =
                        new ObservableCollection<DOLookupExternal>(externalBranches);

                    // The "** All **" entry is added only when branch accounting is on and there
                    // is more than one real branch. A single branch gets no extra entry, so index
                    // 0 is that branch.
                    if (IsBranchAccounting
                        && _branches.Count > 1)
                    {
                        var all = CurrentClientHelper
                                    .ClientLookup
                                    .CreateLookupExternal(LookupExternal.CLICSubDivision);
                        all.Description = "** All **";
                        _branches.Insert(0, all);
                    }
                }
                return _branches;
            }
            set
            {
                if (_branches == value)
                {
                    return;
                }

                _branches = value;

                NotifyPropertyChanged(_branchesEventArgs);
            }
        }

        #endregion

        #region Is Branch Accounting

        bool _isBranchAccounting;

        public bool IsBranchAccounting
        {
            get
            {
                // Every read copies the current application setting into the property. The setter
                // raises a change notification only when the setting differs from the cached
                // value.
                IsBranchAccounting = CurrentApplicationSettingContext.Financials_BranchesActive;
                return _isBranchAccounting;
            }
            set
            {
                if (_isBranchAccounting == value)
                {
                    return;
                }

                _isBranchAccounting = value;

                NotifyPropertyChanged(_isBranchAccountingEventArgs);
            }
        }

        #endregion

        #region OpeningBalanceTotal

        /// <summary>
        /// Running sum of opening balances. The background load sets it from the fetched accounts,
        /// and RefreshOpeningBalanceTotal shifts it by each edit's difference.
        /// </summary>
        double _openingBalanceTotal;

        public double OpeningBalanceTotal
        {
            get { return _openingBalanceTotal; }
            set
            {
                if (_openingBalanceTotal == value)
                {
                    return;
                }
                _openingBalanceTotal = value;
                NotifyPropertyChanged(_openingBalanceTotalEventArgs);
            }
        }

        #endregion

        #region Conversion Date

        public DateTime ConversionDate
        {
            get
            {
                // The setting is used only while the field still holds the minimum date and the
                // setting is later than it. Once a date has been chosen or loaded, later changes
                // to the setting are not picked up.
                if (_ConversionDate == GlobalConstants.MinimumDate
                 && CurrentApplicationSettingContext.System_ConversionDate > GlobalConstants.MinimumDate)
                {
                    _ConversionDate = CurrentApplicationSettingContext.System_ConversionDate;
                    if (_ConversionDate == GlobalConstants.MinimumDate)
                    {
                        _ConversionDate = DateTime.Today;
                    }
                }

                return _ConversionDate;
            }
            set
            {
                try
                {
                    // If there are unsaved journals: Yes saves them and then changes the date, No
                    // changes the date and discards them, and Cancel leaves the date and the
                    // journals untouched.
                    if (_journals.Count > 0)
                    {
                        var msg = "You have adjusted balances that have not been saved. DO YOU WANT TO SAVE THESE CHANGES? ";
                        CustomDialogResults dr = _messageBoxService.ShowYesNoCancel(msg, CustomDialogIcons.Question);

                        if (dr == CustomDialogResults.Yes)
                        {
                            SaveConversionBalances();
                            ChangeConversionDate(value);
                        }
                        else if (dr == CustomDialogResults.No)
                        {
                            ChangeConversionDate(value);
                            _journals.Clear();
                        }
                    }
                    else
                    {
                        ChangeConversionDate(value);
                    }
                }
                catch (Exception ex)
                {
                    // Failures from the prompt or the save are logged to the audit under the GUI
                    // category and shown to the user instead of propagating to the binding.
                    ExceptionHelper.CheckExceptionType(ex, typeof(GlobalException));
                    CurrentClientHelper.ClientAudit.LogException(ex, EventCategory.GUI);
                    _messageBoxService.ShowError("Change Conversion year Error:" + ex.Message);
                }
            }
        }

        private void ChangeConversionDate(DateTime value)
        {
            // An unchanged date returns before IsBusy is set, so picking the same date does not
            // reload the accounts.
            if (_ConversionDate == value)
            {
                return;
            }

            _ConversionDate = value;

            NotifyPropertyChanged(_ConversionDateEventArgs);

            // Setting IsBusy starts the background load, which re-queries the accounts for the new
            // date.
            IsBusy = true;
        }

        #endregion

        #region GLAccounts

        private DispatcherNotifiedObservableCollection<DOFinAccountGLResult> _glAccounts
            = new DispatcherNotifiedObservableCollection<DOFinAccountGLResult>();

        public DispatcherNotifiedObservableCollection<DOFinAccountGLResult> GLAccounts
        {
            get { return _glAccounts; }
            set
            {
                if (_glAccounts == value)
                {
                    return;
                }

                _glAccounts = value;

                // The change notification uses the args created for the GLAccounts property.
                NotifyPropertyChanged(myFieldEventArgs);

                // Replacing the list selects its first account. The background load's completion
                // callback may then override this to keep the previous selection.
                if (_glAccounts != null && _glAccounts.Count > 0)
                {
                    SelectedAccount = _glAccounts[0];
                }
            }
        }

        #endregion

        #region IsBusy

        bool _isBusy;

        public bool IsBusy
        {
            get { return _isBusy; }
            set
            {
                // The equality check means a request while a load is already running does not
                // start a second one.
                if (_isBusy == value)
                {
                    return;
                }
                _isBusy = value;
                NotifyPropertyChanged(_isBusyEventArgs);

                // Only the change to true runs the loader. The completion callback sets it back to
                // false, which does not start another run.
                if (_isBusy)
                {
                    _getAccountsBgWorker.RunBackgroundTask();
                }
            }
        }

        #endregion

        #region Selected Account

        DOFinAccountGLResult _selectedAccount;

        public DOFinAccountGLResult SelectedAccount
        {
            get { return _selectedAccount; }
            set
            {
                if (_selectedAccount == value)
                {
                    return;
                }

                _selectedAccount = value;

                NotifyPropertyChanged(_selectedAccountEventArgs);
            }
        }

        #endregion

        #region Save Enabled

        bool _SaveEnabled;

        /// <summary>
        /// Checked by PreLoadChangeCheck before any reload. Saving or discarding the pending
        /// journals resets it to false.
        /// </summary>
        public bool SaveEnabled
        {
            get { return _SaveEnabled; }
            set
            {
                if (_SaveEnabled == value)
                {
                    return;
                }

                _SaveEnabled = value;

                NotifyPropertyChanged(_SaveEnabledEventArgs);
            }
        }

        #endregion

        #region Is ReadOnly

        bool _isReadOnly;

        public bool IsReadOnly
        {
            get { return _isReadOnly; }
            set
            {
                if (_isReadOnly == value)
                {
                    return;
                }

                _isReadOnly = value;

                NotifyPropertyChanged(_isReadOnlyEventArgs);
            }
        }

        #endregion

        #region Constructor

        /// <summary>
        /// Constructor for the EnterOpeningConversionBalancesViewModel
        /// </summary>
        public EnterOpeningConversionBalancesViewModel()
            : base()
        {

            // Title shown for this workspace.
            DisplayName = "G/L Opening Conversion Balances";

            SaveCommand = new SimpleCommand<object, object>(
                x => CanExecuteSaveCommand,
                x => ExecuteSaveCommand());

            CancelCommand = new SimpleCommand<object, object>(
                x => CanExecuteCancelCommand,
                x => ExecuteCancelCommand());

            // The loader must exist before anything can set IsBusy, because the IsBusy setter
            // calls it directly.
            SetUpGetAccountsBackgroundWorker();

            // SaveEnabled is still false at this point, so no prompt appears. The call only queues
            // the initial load at ContextIdle priority, after construction and binding have
            // finished.
            LazyFetchAccounts();

            // Created after the first LazyFetchAccounts call. This works because
            // PreLoadChangeCheck touches this list only when SaveEnabled is true.
            _journals = new List<DOFinJournal>();
        }

        #endregion

        #region SaveCommand

        #region CanExecuteSaveCommand

        /// <summary>
        /// Returns true, so the Save command is never disabled by this predicate.
        /// </summary>
        private bool CanExecuteSaveCommand
        {
            get
            {
                return true;
            }
        }

        #endregion

        /// <summary>
        /// Command to Save
        /// </summary>
        public SimpleCommand<Object, Object> SaveCommand { get; private set; }

        #region ExecuteSaveCommand

        private void ExecuteSaveCommand()
        {
            try
            {
                CustomDialogIcons icon;
                String message;

                GetSaveConfirmationMessage(out icon, out message);

                // Nothing is saved unless the user answers Yes to the confirmation. The message
                // and icon come from GetSaveConfirmationMessage.
                if (_messageBoxService.ShowYesNo
                    (
                        message,
                        icon) == CustomDialogResults.Yes)
                {
                    SaveConversionBalances();

                    // With several branches the workspace stays open and reloads for the current
                    // branch. SaveEnabled is already false after the save, so the reload's
                    // pre-check does not prompt again. With a single branch the workspace closes
                    // instead.
                    if (Branches.Count > 1)
                    {
                        LazyFetchAccounts();

                        _journals = new List<DOFinJournal>();
                    }
                    else
                    {
                        CloseWorkSpaceCommand.Execute(true);
                    }
                }
            }
            catch (Exception ex)
            {
                ExceptionHelper.CheckExceptionType(ex, typeof(GlobalException));
                CurrentClientHelper.ClientAudit.LogException(ex, EventCategory.GUI);
                _messageBoxService.ShowError("SaveCommand Error:" + ex.Message);
            }
        }

        /// <summary>
        /// The branch name is included only when more than one branch is listed. A non-zero total
        /// is prepended, formatted as currency with two decimals in the current culture, and the
        /// icon becomes a warning. For example, a total of 150 produces a warning whose first line
        /// states that total, followed by the usual question.
        /// </summary>
        private void GetSaveConfirmationMessage(out CustomDialogIcons iconType, out string message)
        {
            iconType = CustomDialogIcons.Question;

            string branch = string.Empty;

            if (Branches.Count > 1)
            {
                branch = $"for branch '{SelectedBranch.Description}' ";
            }

            message = $"Are you sure you want to save these figures as the new conversion balances {branch}as at {ConversionDate.ToShortDateString()}?";

            if (OpeningBalanceTotal != 0)
            {
                message = $"The Opening Balance Total is {OpeningBalanceTotal.ToString("c2")}.{Environment.NewLine}{message}";
                iconType = CustomDialogIcons.Warning;
            }
        }

        private void SaveConversionBalances()
        {
            // Journals whose Debit plus Credit is zero are left out of the save. For example, an
            // entry with Debit 0 and Credit 0 is dropped, while one with Debit 0 and Credit 250 is
            // kept.
            List<DOFinJournal> journals =
                _journals.Where(x => !((x.Debit + x.Credit) == 0)).ToList();

            CurrentClientHelper.ClientFinancial.SaveFinJournalsWithValidate
                (journals);

            // Cleared only after the save call returns. If the save throws, the journals are kept
            // for another attempt.
            _journals.Clear();

            SaveEnabled = false;
        }

        #endregion // ExecuteSaveCommand

        #endregion // SaveCommand

        #region CancelCommand

        #region CanExecuteCancelCommand

        /// <summary>
        /// Returns true, so the Cancel command is never disabled by this predicate.
        /// </summary>
        private bool CanExecuteCancelCommand
        {
            get
            {
                return true;
            }
        }

        #endregion

        /// <summary>
        /// Command to Cancel
        /// </summary>
        public SimpleCommand<Object, Object> CancelCommand { get; private set; }

        #region ExecuteCancelCommand

        private void ExecuteCancelCommand()
        {
            try
            {
                // Closing goes through the workspace's close command, which is expected to consult
                // CanClose so unsaved journals still get a prompt.
                CloseWorkSpaceCommand.Execute(true);
            }
            catch (Exception ex)
            {
                ExceptionHelper.CheckExceptionType(ex, typeof(GlobalException));
                CurrentClientHelper.ClientAudit.LogException(ex, EventCategory.GUI);
                _messageBoxService.ShowError("CancelCommand Error:" + ex.Message);
            }
        }
        #endregion // ExecuteCancelCommand

        #endregion // CancelCommand

        #region CanClose

        /// <summary>
        /// Closing is blocked only when unsaved journals exist and the user does not answer Yes.
        /// Both No and Cancel keep the workspace open, and nothing is saved here.
        /// </summary>
        public override bool CanClose()
        {
            bool canClose = true;

            if (_journals.Count > 0)
            {
                var msg =
                 "You have adjusted balances that have not been saved. " +
                 "Are you sure you want to exit? ";

                CustomDialogResults dr = _messageBoxService
                    .ShowYesNoCancel
                    (
                        msg,
                        CustomDialogIcons.Question
                    );

                if (dr == CustomDialogResults.Yes)
                {
                    canClose = true;
                }
                else
                {
                    canClose = false;
                }
            }

            return canClose;
        }

        #endregion

        #region Pre/Post Load Checks

        /// <summary>
        /// Returns the pre-check result whether or not a load was queued. A true result while a
        /// load is already running does not queue another.
        /// </summary>
        private bool LazyFetchAccounts()
        {
            bool result;

            result = PreLoadChangeCheck();

            if (result && !IsBusy)
            {
                if (_currentDispatcher == null)
                {
                    _currentDispatcher = Dispatcher.CurrentDispatcher;
                }

                // IsBusy is set at ContextIdle priority, so the load starts after pending UI and
                // binding work. Selection and date changes are therefore applied before the loader
                // reads them.
                _currentDispatcher.BeginInvoke(
                    (Action)(() =>
                    {
                        IsBusy = true;
                    }),
                    DispatcherPriority.ContextIdle,
                    null);
            }

            return result;
        }

        /// <summary>
        /// A true result means loading may proceed. Yes saves the pending journals, No discards
        /// them, and Cancel returns false so the caller abandons the change.
        /// </summary>
        private bool PreLoadChangeCheck()
        {
            bool result = true;

            //if parent record changed check for subordinate conversion balances which have yet to be saved.
            if (SaveEnabled)
            {
                CustomDialogIcons icon;
                String msg;

                GetSaveConfirmationMessage(out icon, out msg);

                CustomDialogResults dr = _messageBoxService.ShowYesNoCancel(msg, icon);

                if (dr == CustomDialogResults.Yes)
                {
                    SaveConversionBalances();
                    SaveEnabled = false;
                }
                else if (dr == CustomDialogResults.No)
                {
                    _journals.Clear();
                    SaveEnabled = false;
                }
                else
                {
                    result = false;
                }
            }

            return result;
        }

        #endregion // Pre/Post Load Checks

        #region Private Helper Methods

        #region Background Thread Instance Initalization Methods

        private void SetUpGetAccountsBackgroundWorker()
        {
            try
            {
                // The work delegate reads ConversionDate and SelectedBranch when it runs, so it
                // uses the values current at that moment rather than when the load was requested.
                _getAccountsBgWorker =
                    new BackgroundTaskManager<
                        AddRangeObservableCollection<DOFinAccountGLResult>,
                        AddRangeObservableCollection<DOFinAccountGLResult>>(
                            args =>
                            {
                                List<DOFinAccountGLResult> accs =
                                    CurrentClientHelper
                                    .ClientFinancial
                                    .GetOpeningBalanceFinancialAccounts
                                    (
                                        ConversionDate,
                                        SelectedBranch.LookupID
                                    );

                                // The loop walks a copy of the list so accounts can be removed
                                // from accs during the loop without breaking enumeration.
                                foreach (DOFinAccountGLResult acc in accs.ToList())
                                {
                                    // Filtering rules: None accounts are dropped; Asset accounts
                                    // are kept for the ProfitLoss or BalanceSheet object types;
                                    // Capital, Liability, Income, COGS, Expense,
                                    // UndistributedCapital, Tax and Memo accounts are kept only
                                    // for BalanceSheet or User1. For example, an Expense account
                                    // with ProfitLoss is removed, while an Asset account with
                                    // ProfitLoss stays.
                                    switch (acc.AccountType.Member)
                                    {
                                        case FinancialAccountType.None:
                                            {
                                                accs.Remove(acc);
                                                break;
                                            }

                                        case FinancialAccountType.Asset:
                                            {
                                                switch (acc.FinObjectType.Member)
                                                {
                                                    case FinObjectType.ProfitLoss:
                                                        {
                                                            break;
                                                        }

                                                    case FinObjectType.BalanceSheet:
                                                        {
                                                            break;
                                                        }

                                                    default:
                                                        {
                                                            accs.Remove(acc);
                                                            break;
                                                        }
                                                }

                                                break;
                                            }

                                        case FinancialAccountType.Capital:
                                        case FinancialAccountType.Liability:
                                            {
                                                if (acc.FinObjectType.Member != FinObjectType.BalanceSheet &&
                                                    acc.FinObjectType.Member != FinObjectType.User1)
                                                {
                                                    accs.Remove(acc);
                                                }

                                                break;
                                            }

                                        case FinancialAccountType.Income:
                                            {
                                                if (acc.FinObjectType.Member != FinObjectType.BalanceSheet &&
                                                    acc.FinObjectType.Member != FinObjectType.User1)
                                                {
                                                    accs.Remove(acc);
                                                }

                                                break;
                                            }

                                        case FinancialAccountType.COGS:
                                            {
                                                if (acc.FinObjectType.Member != FinObjectType.BalanceSheet &&
                                                    acc.FinObjectType.Member != FinObjectType.User1)
                                                {
                                                    accs.Remove(acc);
                                                }

                                                break;
                                            }

                                        case FinancialAccountType.Expense:
                                            {
                                                if (acc.FinObjectType.Member != FinObjectType.BalanceSheet &&
                                                    acc.FinObjectType.Member != FinObjectType.User1)
                                                {
                                                    accs.Remove(acc);
                                                }

                                                break;
                                            }

                                        case FinancialAccountType.UndistributedCapital:
                                            {
                                                if (acc.FinObjectType.Member != FinObjectType.BalanceSheet &&
                                                    acc.FinObjectType.Member != FinObjectType.User1)
                                                {
                                                    accs.Remove(acc);
                                                }

                                                break;
                                            }

                                        case FinancialAccountType.Tax:
                                            {
                                                if (acc.FinObjectType.Member != FinObjectType.BalanceSheet &&
                                                    acc.FinObjectType.Member != FinObjectType.User1)
                                                {
                                                    accs.Remove(acc);
                                                }

                                                break;
                                            }

                                        case FinancialAccountType.Memo:
                                            {
                                                switch (acc.FinObjectType.Member)
                                                {
                                                    case FinObjectType.BalanceSheet:
                                                        {
                                                            break;
                                                        }

                                                    case FinObjectType.User1:
                                                        {
                                                            break;
                                                        }

                                                    default:
                                                        {
                                                            accs.Remove(acc);
                                                            break;
                                                        }
                                                }

                                                break;
                                            }

                                        default:
                                            {
                                                // An account type with no case here aborts the whole
                                                // load, so adding a new account type needs a case in
                                                // this switch.
                                                throw new NotImplementedException(
                                                    "FinancialAccountType: Unknown FinancialAccountType when changing conversion balances");
                                            }
                                    }
                                }

                                DOApplicationSettingContext appSetting =
                                    CurrentClientHelper.ClientSecurity
                                    .GetApplicationSettingsContext();

                                CurrentClientHelper.ClientFinancial
                                    .GetGLAccountCachedLite(appSetting.Financials_CtlLnkDefaultPurchases);

                                double netOpBalance = 0;

                                // Each account's adjusted balance is reset to its stored opening
                                // balance, so edits made before this reload are not carried into
                                // the new list.
                                foreach (var acc in accs)
                                {
                                    CurrentClientHelper.ClientFinancial
                                        .GetJournalsByAccountForDatesInclusive
                                        (
                                            acc.AccountID,
                                            ConversionDate,
                                            ConversionDate,
                                            false,
                                            SelectedBranch.LookupID
                                        );

                                    acc.AdjustedOpeningBalance = acc.OpeningBalance;

                                    // Example: balances of 1000, -600 and -400 sum to 0, giving a
                                    // total of 0 and no warning in the save prompt.
                                    netOpBalance += acc.OpeningBalance;
                                }

                                // The total is set from inside the work delegate. The account list
                                // is published separately by the completion delegate.
                                OpeningBalanceTotal = netOpBalance;

                                var GLAccounts =
                                    new AddRangeObservableCollection<DOFinAccountGLResult>(accs);

                                return GLAccounts;
                            },

                            result =>
                            {
                                // The current selection is read before GLAccounts is replaced,
                                // because the GLAccounts setter changes SelectedAccount to the
                                // first item.
                                var tempAcc = SelectedAccount;
                                GLAccounts = result;

                                //reselect this account
                                if (GLAccounts != null && GLAccounts.Count > 0)
                                {
                                    if (tempAcc != null)
                                    {
                                        // The previous account is matched by AccountID, because
                                        // the reloaded list holds new objects. If that account is
                                        // no longer listed, FirstOrDefault returns null and
                                        // nothing is selected.
                                        SelectedAccount =
                                        GLAccounts
                                        .FirstOrDefault(x => x.AccountID == tempAcc.AccountID);
                                    }
                                    else
                                    {
                                        SelectedAccount = GLAccounts[0];
                                    }
                                }
                                // Clearing IsBusy here ends the load and lets LazyFetchAccounts
                                // queue the next one.
                                IsBusy = false;
                            });
            }
            catch (Exception ex)
            {
                ExceptionHelper.CheckExceptionType(ex, typeof(GlobalException));
                CurrentClientHelper.ClientAudit.LogException(ex, EventCategory.GUI);
                // A failure while building the loader is shown in full text after being logged to
                // the audit.
                _messageBoxService.ShowError(ex.ToString());
            }
        }
        #endregion

        #region Journal logic


        /// <summary>
        /// Method to just refresh the OpeningBalanceTotal
        /// based on difference in new and old value
        /// </summary>
        /// <param name="newValue"></param>
        /// <param name="oldValue"></param>
        protected void RefreshOpeningBalanceTotal(double newValue, double oldValue)
        {
            // Net effect: the total moves by newValue minus oldValue. For example, an old value of
            // 100 and a new value of 250 adds 150, and the reverse subtracts 150.
            if (newValue != oldValue)
            {
                double diff;

                if (newValue > oldValue)
                {
                    diff = (newValue - oldValue);
                    OpeningBalanceTotal += diff;
                }

                if (oldValue > newValue)
                {
                    diff = (oldValue - newValue);
                    OpeningBalanceTotal -= diff;
                }
            }
        }

        /// <summary>
        /// Expected to be called after an account's AdjustedOpeningBalance has been edited, with
        /// the edited value and the value before the edit.
        /// </summary>
        public void CreateOpenConversionJournal
        (
            DOFinAccountGLResult finAccountGLResult,
            double newValue,
            double oldValue
        )
        {
            // An account whose adjusted balance matches its original produces no journals and
            // leaves the pending list and the total as they are.
            if (finAccountGLResult.AdjustedOpeningBalance != finAccountGLResult.OpeningBalance)
            {
                var defaultSkullDuggeryApplyInputsToAssets =
                    false;

                // The journals are dated one day before the conversion date, so they fall before
                // the date being converted.
                var convDate =
                    ConversionDate.AddDays(-1);

                // The current pending journals are passed in. The returned list is then used as
                // the complete set of pending journals.
                var tempJournals =
                   CurrentClientHelper.ClientFinancial.CreateOpenConversionJournals
                    (
                        finAccountGLResult,
                        convDate,
                        _journals,
                        out defaultSkullDuggeryApplyInputsToAssets,
                        SelectedBranch.LookupID
                    );

                // When the flag comes back true, the message is shown and neither the pending
                // journals nor the total are changed.
                if (defaultSkullDuggeryApplyInputsToAssets)
                {
                    _messageBoxService.ShowInformation(
                        "The default closing stock control link has not been set up. Conversion balances cannot be set until this is done.");
                }
                else
                {
                    // The pending list is replaced, not appended to, because the returned set
                    // already reflects the existing journals that were passed in.
                    _journals.Clear();

                    foreach (var journal in tempJournals)
                    {
                        // Each journal is stamped with the current branch so that a save applies
                        // it to that branch.
                        journal.BranchID = SelectedBranch.LookupID;

                        _journals.Add(journal);
                    }

                    // The total is adjusted only after the journals are accepted, so a rejected
                    // edit does not change it.
                    RefreshOpeningBalanceTotal(newValue, oldValue);
                }
            }
        }
        #endregion

        #endregion

        #region observable Args

        /// <summary>
        /// Each property's change args are created once and reused for every notification.
        /// </summary>
        public static readonly PropertyChangedEventArgs _selectedBranchEventArgs = ObservableHelper.CreateArgs<EnterOpeningConversionBalancesViewModel>(x => x.SelectedBranch);
        public static readonly PropertyChangedEventArgs _branchesEventArgs = ObservableHelper.CreateArgs<EnterOpeningConversionBalancesViewModel>(x => x.Branches);
        public static readonly PropertyChangedEventArgs _isBranchAccountingEventArgs = ObservableHelper.CreateArgs<EnterOpeningConversionBalancesViewModel>(x => x.IsBranchAccounting);
        public static readonly PropertyChangedEventArgs _openingBalanceTotalEventArgs = InfObservableHelper.CreateArgs<EnterOpeningConversionBalancesViewModel>(x => x.OpeningBalanceTotal);
        public static readonly PropertyChangedEventArgs _ConversionDateEventArgs = ObservableHelper.CreateArgs<EnterOpeningConversionBalancesViewModel>(x => x.ConversionDate);
        public static readonly PropertyChangedEventArgs myFieldEventArgs = ObservableHelper.CreateArgs<EnterOpeningConversionBalancesViewModel>(x => x.GLAccounts);
        public static readonly PropertyChangedEventArgs _isBusyEventArgs = ObservableHelper.CreateArgs<EnterOpeningConversionBalancesViewModel>(x => x.IsBusy);
        public static readonly PropertyChangedEventArgs _selectedAccountEventArgs = ObservableHelper.CreateArgs<EnterOpeningConversionBalancesViewModel>(x => x.SelectedAccount);
        public static readonly PropertyChangedEventArgs _SaveEnabledEventArgs = ObservableHelper.CreateArgs<EnterOpeningConversionBalancesViewModel>(x => x.SaveEnabled);
        public static readonly PropertyChangedEventArgs _isReadOnlyEventArgs = ObservableHelper.CreateArgs<EnterOpeningYearBalancesViewModel>(x => x.IsReadOnly);
        #endregion


    }
}
