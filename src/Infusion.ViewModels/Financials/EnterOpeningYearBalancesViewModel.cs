/*
 * Backs a screen for entering general-ledger opening balances for a chosen financial year and
 * branch. Setting IsBusy to true starts the background worker, which loads the opening-balance
 * accounts for FinancialYearStart and SelectedBranch, filters them by account and object type,
 * totals them, publishes them through GLAccounts and then clears IsBusy. Edits arrive through
 * CreateOpenBalanceJournal, which rebuilds the pending _journals list and adjusts
 * OpeningBalanceTotal; SaveOpeningBalances sends the non-zero journals to the financial client and
 * empties the list. Changing the year or branch, saving or closing first asks about pending
 * changes, and a cancelled branch change is rolled back through queued dispatcher callbacks.
 */
#region Using
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Windows.Threading;
using Cinch;
using Infusion.BFProxy;
using Infusion.CommonUtilities;
using Infusion.CommonUtilities.Exceptions;
using Infusion.CommonUtilities.Helpers;
using Infusion.DataObjects;
using Infusion.DataObjects.Financials;
using Infusion.DataObjects.Helpers;
#endregion

namespace Infusion.ViewModels
{
    /// <summary>
    /// This class handles the maintenance of G/L opening year balances.
    /// </summary>
    /// <remarks>
    /// To support process opcoactivitylist.
    /// </remarks>
    public class EnterOpeningYearBalancesViewModel : InfViewModelBase
    {
        #region Fields
        /// <summary>
        /// Loads the account list through a work delegate that builds the filtered collection and a
        /// completion delegate that installs it in GLAccounts and clears IsBusy. It is started only
        /// from the IsBusy setter, so a load already in progress blocks a second one.
        /// </summary>
        private BackgroundTaskManager<AddRangeObservableCollection<DOFinAccountGLResult>, AddRangeObservableCollection<DOFinAccountGLResult>> _getAccountsBgWorker;
        /// <summary>
        /// Holds a refernece to the main thread dispatcher.
        /// </summary>
        private Dispatcher _currentDispatcher;
        /// <summary>
        /// Holds the updated journals.
        /// </summary>
        private List<DOFinJournal> _journals;

        #endregion

        #region Constructors
        /// <summary>
        /// Constructor: initialize command
        /// </summary>
        public EnterOpeningYearBalancesViewModel()
        {
            Initialize();
        }

        /// <summary>
        ///  Constructor: Initialize date and command
        /// </summary>
        private void Initialize()
        {
            DisplayName = "G/L Opening Year Balances";
            // Save Data command
            this.SaveCommand = new SimpleCommand<object, object>(
                x =>
                {
                    return this.CanExecuteSaveCommand;
                },
                x =>
                {
                    this.ExecuteSaveCommand();
                });
            // Cancel command
            this.CancelCommand = new SimpleCommand<object, object>(
                x =>
                {
                    return this.CanExecuteCancelCommand;
                },
                x =>
                {
                    this.ExecuteCancelCommand();
                });
            // The worker must exist before any request for a load, because the IsBusy setter runs
            // it directly.
            SetUpGetAccountsBackgroundWorker();
            // Does not load yet: it queues IsBusy = true at ContextIdle priority, so the load
            // starts once the dispatcher is idle after construction. SaveEnabled is still false
            // here, so no save prompt appears.
            LazyFetchAccounts();
            // Starts the pending-journal list empty; CanClose, FinancialYearStart and
            // CreateOpenBalanceJournal all read it.
            _journals = new List<DOFinJournal>();
        }

        #endregion

        #region SaveCommand
        /// <summary>
        /// Gets a value indicating whether Save
        /// </summary>
        /// <value>
        ///   <c>true</c> if this instance can execute Save command; otherwise, <c>false</c>.
        /// </value>
        private bool CanExecuteSaveCommand
        {
            // Always true, so the command never disables Save; SaveEnabled is a separate bindable
            // flag.
            get { return true; }
        }

        /// <summary>
        /// Gets Save Command
        /// </summary>
        public SimpleCommand<object, object> SaveCommand { get; private set; }

        /// <summary>
        /// Executes Save Command
        /// </summary>
        private void ExecuteSaveCommand()
        {
            try
            {
                CustomDialogIcons iconType;
                string message;
                // The prompt names the selected branch only when there is more than one branch
                // entry, and it leads with the total and a warning icon when OpeningBalanceTotal
                // is not zero.
                GetSaveConfirmationMessage(out iconType, out message, SelectedBranch.Description);
                // Only Yes saves; any other answer leaves the journals and the view as they are.
                if (_messageBoxService.ShowYesNo(message, iconType) == CustomDialogResults.Yes)
                {
                    // If this throws, _journals keeps its entries because the clear comes after
                    // the client call, and the catch below reports the error.
                    SaveOpeningBalances();
                    // Refetch the accounts when we are branch
                    // accounting, as we might need to show the balances for other branches.
                    if (Branches.Count > 1)
                    {
                        // SaveEnabled was just cleared, so PreLoadChangeCheck returns true without
                        // prompting and a fresh load is queued for the same branch and year.
                        LazyFetchAccounts();
                        _journals = new List<DOFinJournal>();
                    }
                    else
                    {
                        // With a single branch entry there is nothing else to edit, so the
                        // workspace closes after saving.
                        this.CloseWorkSpaceCommand.Execute(true);
                    }
                }
            }
            catch (Exception ex)
            {
                ExceptionHelper.CheckExceptionType(ex, typeof(GlobalException));
                CurrentClientHelper.ClientAudit.LogException(ex, EventCategory.Viewmodel);
                _messageBoxService.ShowError("SaveCommand Error:" + ex.Message);
            }
        }

        /// <summary>
        /// Sends the pending journals to the financial client and resets the pending state. Only
        /// journals whose Debit plus Credit is non-zero are sent, so one with 0 debit and 0 credit
        /// is dropped; an empty list is still passed to the client.
        /// </summary>
        private void SaveOpeningBalances()
        {
            var allJournals = _journals.Where(x => ((x.Debit + x.Credit) != 0)).ToList();
                
            CurrentClientHelper.ClientFinancial.SaveFinJournalsWithValidate(allJournals);
            // Clearing only after the client call returns keeps unsaved journals if the save
            // throws.
            _journals.Clear();
            SaveEnabled = false;
        }
        #endregion

        #region CancelCommand

        /// <summary>
        /// Gets a value indicating whether Cancel
        /// </summary>
        /// <value>
        ///   <c>true</c> if this instance can execute Cancel command; otherwise, <c>false</c>.
        /// </value>
        private bool CanExecuteCancelCommand
        {
            get { return true; }
        }

        /// <summary>
        /// Gets Cancel Command
        /// </summary>
        public SimpleCommand<object, object> CancelCommand { get; private set; }

        /// <summary>
        /// Executes Cancel Command
        /// </summary>
        private void ExecuteCancelCommand()
        {
            try
            {
                // Close the view and leave the data unchanged
                CloseWorkSpaceCommand.Execute(true);

            }
            catch (Exception ex)
            {
                ExceptionHelper.CheckExceptionType(ex, typeof(GlobalException));
                CurrentClientHelper.ClientAudit.LogException(ex, EventCategory.Viewmodel);
                _messageBoxService.ShowError("CancelCommand Error:" + ex.Message);
            }
        }

        #endregion
       
        /// <summary>
        /// Overrides view closure behavior.
        /// </summary>
        /// <returns>Return whether or not the view can be closed.</returns>
        public override bool CanClose()
        {
            // Only pending journals trigger the prompt; with none, the view closes without asking.
            var canClose = true;
            if (_journals.Count > 0)
            {
                string message = "You have adjusted balances that have not been saved. Are you sure you want to exit? ";

                CustomDialogResults selectedOption = _messageBoxService.ShowYesNoCancel(message,
                    CustomDialogIcons.Question);

                // Only Yes allows closing; No and Cancel both keep the view open with the journals
                // unsaved.
                if (selectedOption == CustomDialogResults.Yes )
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

        #region Public properties

        /// <summary>
        /// The selected branch for the entry.
        /// </summary>
        public DOLookupExternal SelectedBranch
        {
            get
            {
                // On first read the selection defaults to the first branch entry, which is the '**
                // All **' entry when Branches inserted one. Branches must hold at least one entry
                // at this point.
                if (_selectedBranch == null)
                {
                    _selectedBranch = Branches[0];
                    // Here read-only depends only on LookupID being 0.
                    IsReadOnly = _selectedBranch.LookupID == 0;
                }
                return _selectedBranch;
            }
            set
            {
                if (_selectedBranch == value)
                {
                    return;
                }
                //Hold onto the old selected branch, in case we need to reset.
                oldValue = _selectedBranch;
                _selectedBranch = value;
                // Editing is blocked only when branch accounting is on and the chosen entry has
                // LookupID 0; any other branch, or a null value, makes the view editable.
                if (IsBranchAccounting && _selectedBranch != null && _selectedBranch.LookupID == 0)
                {
                    IsReadOnly = true;
                }
                else
                {
                    IsReadOnly = false;
                }
                if (_selectedBranch != null)
                {
                    // May prompt to save pending changes; it returns false only when the user
                    // picks Cancel, and then no load is queued.
                    var shouldChange = LazyFetchAccounts();

                    if (shouldChange)
                    {
                        NotifyPropertyChanged(_selectedBranchEventArgs);
                    }
                    else
                    {
                        //The property still needs to change back without invoking LazyFetchAccounts
                        //Because the user may have cancelled rather than saved, we still need to change back.
                        Dispatcher.CurrentDispatcher.BeginInvoke(new Action(() =>
                        {
                            // DataBind priority runs ahead of ContextIdle, so this notification,
                            // made while the new value is still held, is raised before the revert
                            // queued below.
                            NotifyPropertyChanged(_selectedBranchEventArgs);
                        }), DispatcherPriority.DataBind, null);
                        Dispatcher.CurrentDispatcher.BeginInvoke(new Action(() =>
                        {
                            // Restores the branch held before this set and notifies again, so the
                            // bound selection returns to the previous branch.
                            _selectedBranch = oldValue;
                            NotifyPropertyChanged(_selectedBranchEventArgs);
                        }), DispatcherPriority.ContextIdle, null);
                    }
                }
            }
        }
        private DOLookupExternal _selectedBranch;

        /// <summary>
        /// Old value of the selected branch.
        /// </summary>
        private DOLookupExternal oldValue;
        /// <summary>
        /// Created once for the class and reused for every SelectedBranch notification.
        /// </summary>
        public static readonly PropertyChangedEventArgs _selectedBranchEventArgs = ObservableHelper.CreateArgs<EnterOpeningYearBalancesViewModel>(x => x.SelectedBranch);
        
        /// <summary>
        /// Collection of branches.
        /// </summary>
        public ObservableCollection<DOLookupExternal> Branches
        {
            get
            {
                if (_branches == null)
                {
                    // Loaded once on first read from the cached branch lookup; later reads return
                    // the same collection.
                    var branches = CurrentClientHelper.ClientLookup.GetLookupExternalsCached(LookupExternal.BranchList, false);
                    _branches = new ObservableCollection<DOLookupExternal>(branches);
                    // The '** All **' entry goes at index 0 only with branch accounting and at
                    // least two real branches, so it becomes the default selection; with one
                    // branch the list stays as loaded.
                    if (IsBranchAccounting && _branches.Count > 1)
                    {
                        // Add an all branches option if branch accounting is turned on
                        var all = CurrentClientHelper.ClientLookup.CreateLookupExternal(LookupExternal.BranchList);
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

        private ObservableCollection<DOLookupExternal> _branches;
        public static readonly PropertyChangedEventArgs _branchesEventArgs = ObservableHelper.CreateArgs<EnterOpeningYearBalancesViewModel>(x => x.Branches);

        // <summary>
        /// Gets indication if that branch accounting is switched on.
        /// </summary>
        public bool IsBranchAccounting
        {
            // Each read first copies Financials_BranchesActive through the setter, so a change in
            // the setting raises a notification from inside this getter.
            get
            {
                //Keep the system settings in sync.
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

        private bool _isBranchAccounting;
        public static readonly PropertyChangedEventArgs _isBranchAccountingEventArgs = ObservableHelper.CreateArgs<EnterOpeningYearBalancesViewModel>(x => x.IsBranchAccounting);

        /// <summary>
        /// Gets OpeningBalanceTotal
        /// </summary>
        public double OpeningBalanceTotal
        {
            // Starts as the sum of the loaded accounts' opening balances excluding
            // inventory-nominal ones, then is moved by RefreshOpeningBalanceTotal as edits arrive;
            // a non-zero value turns the save prompt into a warning.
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
        private double _openingBalanceTotal;
        public static readonly PropertyChangedEventArgs _openingBalanceTotalEventArgs = InfObservableHelper.CreateArgs<EnterOpeningYearBalancesViewModel>(x => x.OpeningBalanceTotal);

        /// <summary>
        /// Start of the year whose opening balances are shown. GlobalConstants.MinimumDate in the
        /// field means not yet loaded, so the first read takes the current financial year from
        /// settings.
        /// </summary>
        public DateTime FinancialYearStart
        {
            get
            {
                if (_financialYearStart == GlobalConstants.MinimumDate)
                {
                    _financialYearStart = CurrentApplicationSettingContext.System_FinancialYear;
                }
                return _financialYearStart;
            }
            set
            {
                try
                {
                    // With pending journals, Yes saves and then changes the year, No changes the
                    // year and then discards the journals, and Cancel leaves both the year and the
                    // journals as they are.
                    if (_journals.Count > 0)
                    {

                        string message = "You have adjusted balances that have not been saved. DO YOU WANT TO SAVE THESE CHANGES? ";

                        CustomDialogResults selectedOption = _messageBoxService.ShowYesNoCancel(message,
                            CustomDialogIcons.Question);

                        if (selectedOption == CustomDialogResults.Yes )
                        {
                            // Saving first means the journals are stored against the year they
                            // were entered for.
                            SaveOpeningBalances();
                            ChangeYear(value);
                        }
                        else if (selectedOption == CustomDialogResults.No)
                        {
                            ChangeYear(value);
                            _journals.Clear();
                        }
                    }
                    else
                    {
                        ChangeYear(value);
                    }
                }
                catch (Exception ex)
                {
                    ExceptionHelper.CheckExceptionType(ex, typeof(GlobalException));
                    CurrentClientHelper.ClientAudit.LogException(ex, EventCategory.Viewmodel);
                    _messageBoxService.ShowError("Change FinancialYearStart Error:" + ex.Message);
                }
            }
        }

        /// <summary>
        /// Normalizes and clamps the requested year, then notifies and starts a reload by setting
        /// IsBusy. The early equality check compares the raw value, before the month and day are
        /// replaced.
        /// </summary>
        private void ChangeYear(DateTime value)
        {
            // Only change if different from what was set
            if (_financialYearStart == value) return;

            // ignore day and month as only want to go back whole number of years
            _financialYearStart = new DateTime(value.Year,
                CurrentApplicationSettingContext.System_FinancialYear.Month,
                CurrentApplicationSettingContext.System_FinancialYear.Day);

            // Only allow the year to move back a maximum of two years
            if (_financialYearStart < CurrentApplicationSettingContext.System_FinancialYear.AddYears(-2))
            {
                // For example, with the current financial year starting in year N, choosing N-2 is
                // accepted, while N-3 falls below the limit and is reset to the current year.
                var message = string.Format("Selected date cannot be more than two years earlier than the current financial year.{0}Setting to the current financial year of {1}", Environment.NewLine, CurrentApplicationSettingContext.System_FinancialYear.ToShortDateString());
                _messageBoxService.ShowInformation(message);
                _financialYearStart = CurrentApplicationSettingContext.System_FinancialYear;
            }

            // Don't allow the year to move past the current financial year
            if (_financialYearStart > CurrentApplicationSettingContext.System_FinancialYear)
            {
                // Any year after N is also reset to the current year, so the accepted range is N-2
                // to N.
                var message = string.Format("Selected date cannot be greater than the current financial year.{0}Setting to the current financial year of {1}", Environment.NewLine, CurrentApplicationSettingContext.System_FinancialYear.ToShortDateString());
                _messageBoxService.ShowInformation(message);
                _financialYearStart = CurrentApplicationSettingContext.System_FinancialYear;
            }

            // Notified after clamping, so the view shows the stored value, which may differ from
            // the one the user picked.
            NotifyPropertyChanged(_financialYearStartEventArgs);
            // Setting IsBusy starts the background load for the new year; if a load is already
            // running the setter does nothing and no second load starts.
            IsBusy = true;
        }

        /// <summary>
        /// The finalcial year end.
        /// </summary>
        private DateTime _financialYearEnd = GlobalConstants.MinimumDate;
        /// <summary>
        /// The start date for the financial year from which we need to fetch the balances.
        /// </summary>
        private DateTime _financialYearStart = GlobalConstants.MinimumDate;

        public static readonly PropertyChangedEventArgs _financialYearStartEventArgs = ObservableHelper.CreateArgs<EnterOpeningYearBalancesViewModel>(x => x.FinancialYearStart);

        /// <summary>
        /// Gets or sets the gl accounts.
        /// </summary>
        /// <value>
        /// The gl accounts.
        /// </value>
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
                NotifyPropertyChanged(myFieldEventArgs);
                // Assigning a non-empty collection selects its first account; the load completion
                // may then replace that choice.
                if (_glAccounts != null && _glAccounts.Count > 0)
                {
                    SelectedAccount = _glAccounts[0];
                }
            }
        }
        /// <summary>
        /// Starts as an empty collection, so it is never null before the first load.
        /// </summary>
        private DispatcherNotifiedObservableCollection<DOFinAccountGLResult> _glAccounts = new DispatcherNotifiedObservableCollection<DOFinAccountGLResult>();

        /// <summary>
        /// Despite its name, these are the change args for GLAccounts.
        /// </summary>
        public static readonly PropertyChangedEventArgs myFieldEventArgs = ObservableHelper.CreateArgs<EnterOpeningYearBalancesViewModel>(x => x.GLAccounts);

        /// <summary>
        /// Gets a value indicating whether this instance is busy.
        /// </summary>
        /// <value>
        /// <c>true</c> if this instance is busy; otherwise, <c>false</c>.
        /// </value>
        public bool IsBusy
        {
            get
            {
                return _isBusy;
            }
            set
            {
                if (_isBusy == value)
                {
                    return;
                }
                _isBusy = value;
                NotifyPropertyChanged(_isBusyEventArgs);

                // IsBusy doubles as the load trigger: only a change from false to true runs the
                // worker, and the worker's completion sets it back to false.
                if (_isBusy)
                {
                    //Cannot have custom properties on a simple command
                    _getAccountsBgWorker.RunBackgroundTask();
                }
            }
        }

        private bool _isBusy;
        public static readonly PropertyChangedEventArgs _isBusyEventArgs = ObservableHelper.CreateArgs<EnterOpeningYearBalancesViewModel>(x => x.IsBusy);

        /// <summary>
        /// Gets or sets the selected account.
        /// </summary>
        /// <value>
        /// The selected account.
        /// </value>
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
        private DOFinAccountGLResult _selectedAccount;
        public static readonly PropertyChangedEventArgs _selectedAccountEventArgs = ObservableHelper.CreateArgs<EnterOpeningYearBalancesViewModel>(x => x.SelectedAccount);

        /// <summary>
        /// Gets or sets a value indicating whether [save enabled].
        /// </summary>
        /// <value>
        /// <c>true</c> if [save enabled]; otherwise, <c>false</c>.
        /// </value>
        public bool SaveEnabled
        {
            // Checked by PreLoadChangeCheck to decide whether a branch change must prompt; saving
            // or discarding sets it to false.
            get
            {
                return _saveEnabled;
            }
            set
            {
                if (_saveEnabled == value)
                {
                    return;
                }
                _saveEnabled = value;
                NotifyPropertyChanged(_saveEnabledEventArgs);
            }
        }
        private bool _saveEnabled;
        public static readonly PropertyChangedEventArgs _saveEnabledEventArgs = ObservableHelper.CreateArgs<EnterOpeningYearBalancesViewModel>(x => x.SaveEnabled);

        /// <summary>
        /// Gets or sets a value indicating whether [read only].
        /// </summary>
        /// <value>
        /// <c>true</c> if [read only]; otherwise, <c>false</c>.
        /// </value>
        public bool IsReadOnly
        {
            get
            {
                return _isReadOnly;
            }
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
        private bool _isReadOnly;
        public static readonly PropertyChangedEventArgs _isReadOnlyEventArgs = ObservableHelper.CreateArgs<EnterOpeningYearBalancesViewModel>(x => x.IsReadOnly);
        #endregion

        #region Background work

        /// <summary>
        /// Builds the worker once. The work delegate reads FinancialYearStart and SelectedBranch
        /// when it runs, not when it is built.
        /// </summary>
        private void SetUpGetAccountsBackgroundWorker()
        {
            try
            {
                //Setup background task
                _getAccountsBgWorker = new BackgroundTaskManager<AddRangeObservableCollection<DOFinAccountGLResult>, AddRangeObservableCollection<DOFinAccountGLResult>>(
                    args =>
                    {
                        AddRangeObservableCollection<DOFinAccountGLResult> returnValue = null;
                        // One day short of a full year after the start, so the range covers the
                        // whole financial year. CreateOpenBalanceJournal passes this value on, so
                        // a load must have run before journals are created.
                        _financialYearEnd = FinancialYearStart.AddYears(1).AddDays(-1);

                        // Don't show current year income accounts...
                        // the criteria is only for opening balance year ie. don't show current year income or expense accounts
                        var financialAccounts = CurrentClientHelper.ClientFinancial.GetOpeningBalanceFinancialAccounts(FinancialYearStart, SelectedBranch.LookupID);
                        // Iterates over a copy so that matching accounts can be removed from the
                        // original list during the loop.
                        foreach (var x in financialAccounts.ToList())
                        {
                            
                            // Journal and Title accounts are always dropped. Summary accounts are
                            // kept only when inventory nominal, and the six balance types are kept
                            // only when their object type is FinancialAccount or
                            // ReconciliationsAllocations.
                            switch (x.AccountType.Member)
                            {
                                case FinancialAccountType.Journal:
                                    financialAccounts.Remove(x);
                                    break;
                                case FinancialAccountType.Summary:
                                    if (x.FinObjectType.Member != FinancialObjectType.InventoryNominal)
                                    {
                                        financialAccounts.Remove(x);
                                    }
                                    break;
                                case FinancialAccountType.Title:
                                    financialAccounts.Remove(x);
                                    break;
                                case FinancialAccountType.Asset:
                                    if (x.FinObjectType.Member != FinancialObjectType.FinancialAccount &&
                                        x.FinObjectType.Member != FinancialObjectType.ReconciliationsAllocations)
                                    {
                                        financialAccounts.Remove(x);
                                    }
                                    break;
                                case FinancialAccountType.Liability:
                                    if (x.FinObjectType.Member != FinancialObjectType.FinancialAccount &&
                                        x.FinObjectType.Member != FinancialObjectType.ReconciliationsAllocations)
                                    {
                                        financialAccounts.Remove(x);
                                    }
                                    break;
                                case FinancialAccountType.Capital:
                                    if (x.FinObjectType.Member != FinancialObjectType.FinancialAccount &&
                                        x.FinObjectType.Member != FinancialObjectType.ReconciliationsAllocations)
                                    {
                                        financialAccounts.Remove(x);
                                    }
                                    break;
                                case FinancialAccountType.Income:
                                    if (x.FinObjectType.Member != FinancialObjectType.FinancialAccount &&
                                        x.FinObjectType.Member != FinancialObjectType.ReconciliationsAllocations)
                                    {
                                        financialAccounts.Remove(x);
                                    }
                                    break;
                                case FinancialAccountType.Cost:
                                    if (x.FinObjectType.Member != FinancialObjectType.FinancialAccount &&
                                        x.FinObjectType.Member != FinancialObjectType.ReconciliationsAllocations)
                                    {
                                        financialAccounts.Remove(x);
                                    }
                                    break;
                                case FinancialAccountType.Expense:
                                    if (x.FinObjectType.Member != FinancialObjectType.FinancialAccount &&
                                        x.FinObjectType.Member != FinancialObjectType.ReconciliationsAllocations)
                                    {
                                        financialAccounts.Remove(x);
                                    }
                                    break;
                                default:
                                    // Any other account type aborts the whole load.
                                    throw new NotImplementedException("FinancialAccountType: Unknown FinancialAccountType when changing opening year balances");
                            }

                        }

                        double total = 0;
                        double cost = 0;
                        foreach (var account in financialAccounts)
                        {
                            // Resets each adjusted balance to the stored one, so no adjustment
                            // carries over from before the reload.
                            account.AdjustedOpeningBalance = account.OpeningBalance;
                            total += account.OpeningBalance;
                            if (account.FinObjectType.Member == FinancialObjectType.InventoryNominal)
                            {
                                cost += account.OpeningBalance;
                            }
                        }
                       
                        // Inventory-nominal balances are taken back out: balances 100 and -60 plus
                        // an inventory-nominal 40 give a total of 80, a cost of 40 and a result of
                        // 40.
                        OpeningBalanceTotal = total - cost;
                        
                        returnValue = new AddRangeObservableCollection<DOFinAccountGLResult>(financialAccounts);
                        return returnValue;
                    },
                    result =>
                    {
                        // The previous selection is kept across the reload by AccountID; if that
                        // account is no longer in the list, FirstOrDefault leaves SelectedAccount
                        // null.
                        var tempAcc = SelectedAccount;
                        GLAccounts = result;
                        if (GLAccounts != null && GLAccounts.Count > 0)
                        {
                            SelectedAccount = tempAcc != null ?
                                GLAccounts.FirstOrDefault(x => x.AccountID == tempAcc.AccountID) : GLAccounts[0];
                        }
                        // Clearing IsBusy lets the next LazyFetchAccounts or ChangeYear call start
                        // another load.
                        IsBusy = false;
                    });
            }
            catch (Exception ex)
            {
                ExceptionHelper.CheckExceptionType(ex, typeof(GlobalException));
                CurrentClientHelper.ClientAudit.LogException(ex, EventCategory.Viewmodel);
                _messageBoxService.ShowError(ex.ToString());
            }
        }

        /// <summary>
        /// Returns whether the caller may go ahead, after any save prompt. When allowed and no load
        /// is running, it queues IsBusy = true at ContextIdle priority instead of setting it
        /// directly; when a load is already running it returns true without queuing another.
        /// </summary>
        private bool LazyFetchAccounts()
        {
            var shouldChange = PreLoadChangeCheck();

            if (shouldChange && !IsBusy)
            {
                if (_currentDispatcher == null)
                {
                    // The first caller's dispatcher is kept and used for every later request.
                    _currentDispatcher = Dispatcher.CurrentDispatcher;
                }
                _currentDispatcher.BeginInvoke(new Action(
                                                  () =>
                                                  {
                                                      IsBusy = true;
                                                  }), DispatcherPriority.ContextIdle, null);
            }
            return shouldChange;
        } 
        #endregion

        /// <summary>
        /// Moves the total by the change in one account's balance, so the net effect is adding
        /// newValue minus oldValue: old 50 to new 80 adds 30, and old 80 to new 50 subtracts 30.
        /// Changes while an inventory-nominal SelectedAccount is selected leave the total alone, in
        /// line with the load, and SelectedAccount must be set.
        /// </summary>
        protected void RefreshOpeningBalanceTotal(double newValue, double oldValue)
        {
            if (SelectedAccount.FinObjectTypeID != FinancialObjectType.InventoryNominal && newValue != oldValue)
            {
                if (newValue > oldValue)
                {
                    var variance = newValue - oldValue;
                    OpeningBalanceTotal += variance;
                }
                if (oldValue > newValue)
                {
                    var variance = oldValue - newValue;
                    OpeningBalanceTotal -= variance;
                }
            }
        }
        /// <summary>
        /// Asks about unsaved changes only when SaveEnabled is set: Yes saves, No discards the
        /// pending journals, and Cancel returns false so the caller keeps its current state.
        /// </summary>
        private bool PreLoadChangeCheck()
        {
            bool shouldChange = true;

            if (SaveEnabled)
            {
                CustomDialogIcons iconType;
                string message;
                // Names oldValue, which the SelectedBranch setter fills with the branch held
                // before the change in progress.
                GetSaveConfirmationMessage(out iconType, out message, oldValue.Description);
                CustomDialogResults selectedOption = _messageBoxService.ShowYesNoCancel(message,
                    iconType);
                
                if (selectedOption == CustomDialogResults.Yes )
                {
                    SaveOpeningBalances();
                    SaveEnabled = false;
                }
                else if (selectedOption == CustomDialogResults.No)
                {
                    _journals.Clear();
                    SaveEnabled = false;
                }
                else
                {
                    shouldChange = false;
                }
            }
            return shouldChange;
        }

        /// <summary>
        /// Builds the save prompt. The branch phrase appears only with more than one branch entry;
        /// when OpeningBalanceTotal is not zero, the total, formatted as currency with two
        /// decimals, comes first, followed by a blank line, and the icon becomes a warning.
        /// </summary>
        private void GetSaveConfirmationMessage(out CustomDialogIcons iconType, out string message, string branchDescription)
        {
            iconType = CustomDialogIcons.Question;
            string branch = string.Empty;
            if (Branches.Count > 1)
            {
                branch = string.Format("for branch '{0}' ", branchDescription);
            }
            // Argument {1} sits before {0} in the text, so the branch phrase, which ends in a
            // space, lands right after 'opening balances '.
            message = string.Format("Are you sure you want to save these figures as the new opening balances {1}for the financial year starting {0}?", FinancialYearStart.ToShortDateString(), branch);
            if (OpeningBalanceTotal != 0)
            {
                message = string.Format(
                    "The Opening Balance Total is {0}.{1}{2}{3}"
                    , OpeningBalanceTotal.ToString("c2")
                    , Environment.NewLine
                    , Environment.NewLine
                    , message);
                iconType = CustomDialogIcons.Warning;
            }
        }

        /// <summary>
        /// Called for each edited account with its new and old balances. The financial client
        /// builds the journals from the account, the year range, the current pending journals and
        /// the branch; the returned set replaces _journals, each stamped with the selected branch,
        /// and then the total is adjusted.
        /// </summary>
        public void CreateOpenBalanceJournal(DOFinAccountGLResult finAccountGLResult, double newValue, double oldValue)
        {
            bool needDefaultControl; //Used by the other VM to notify user of no default control
            var newJournals = CurrentClientHelper.ClientFinancial.CreateOpenBalanceJournal(finAccountGLResult, FinancialYearStart,
                _financialYearEnd, _journals, out needDefaultControl, SelectedBranch.LookupID);

            //If balances requiring recalc of inventory on hand, but no default purchase control.
            if (needDefaultControl)
            {
                // Returns before touching _journals or the total, so this edit is not recorded.
                _messageBoxService.ShowInformation("The default purchases control link has not been set up. Opening year balances cannot be set for closing inventory accounts until this is done.");
                return;
            }

            // Replaces rather than appends: the client is given the existing journals, and its
            // result becomes the full pending set.
            _journals.Clear();

            foreach (DOFinJournal finJournal in newJournals)
            {
                // Sets the branch on each journal to the selected one, whatever the client
                // returned.
                finJournal.BranchID = SelectedBranch.LookupID;
                _journals.Add(finJournal);
            }
            RefreshOpeningBalanceTotal(newValue, oldValue);
        }
    }
}
