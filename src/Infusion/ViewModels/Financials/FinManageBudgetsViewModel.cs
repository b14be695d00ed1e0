/*
 * Edits one year of twelve-period account budgets in a grid, filtered by year, branch, budget type
 * and income/expense category. Changing any filter calls LoadAccountBudgets, which asks before
 * discarding unsaved edits and then posts IsBusy = true to the dispatcher. The IsBusy setter
 * clears the grid and starts the BackgroundWorker. The worker fetches the rows for the current
 * filters, and its completion handler adds them, tries to lock each account and clears the busy
 * and changed flags. Grid commands edit the rows in place and set IsChanged. Copy and
 * add-percentage requests go out as Mediator messages, and their answers come back through the
 * message sinks at the end, as do refreshes of the budget type and branch lists.
 */
namespace Infusion.ViewModels
{
    using System;
    using System.Collections.Generic;
    using System.Collections.ObjectModel;
    using System.ComponentModel;
    using System.Linq;
    using System.Windows;
    using System.Windows.Threading;
    using Cinch;
    using CommonUtilities;
    using CommonUtilities.Exceptions;
    using CommonUtilities.Helpers;
    using DataObjects;
    using DataObjects.Financials;
    using DataObjects.Helpers;
    using MEFedMVVM.ViewModelLocator;
    using ViewModels.Helpers;

    /// <summary>
    /// Registers the view model with the MEFedMVVM locator under this exact name string, trailing
    /// space included.
    /// </summary>
    [ExportViewModel("FinManageBudgetsViewModel ", true)]
    public class FinManageBudgetsViewModel : InfEditableValidatingViewModelBase
    {
        public ICollectionView collectionView;
        /// <summary>
        /// Created by SetupBackgroundWorker and started only from the IsBusy setter when IsBusy
        /// becomes true; ManageBranchesGridUpdateMessageSink can replace it with a fresh instance.
        /// </summary>
        private BackgroundWorker _bgWorker;

        /// <summary>
        /// The worker must be set up before LoadAccountBudgets, because that call queues IsBusy =
        /// true and the IsBusy setter calls RunWorkerAsync on _bgWorker.
        /// </summary>
        public FinManageBudgetsViewModel()
        {
            base.DisplayName = "Manage Account Budgets";
            this.IsFloat = false;
            this.CanFloat = false;

            // Each command reads its CanExecute property every time it is queried, so commands
            // gated on IsBusy and IsReadOnly follow those flags as they change.
            this.ManageBranchesCommand = new SimpleCommand<object, object>(x => this.CanExecuteManageBranchesCommand, x => this.ExecuteManageBranchesCommand());
            this.ManageBudgetTypesCommand = new SimpleCommand<object, object>(x => this.CanExecuteManageBudgetTypesCommand, x => this.ExecuteManageBudgetTypesCommand());
            this.SaveCommand = new SimpleCommand<object, object>(x => this.CanExecuteSaveCommand, x => this.ExecuteSaveCommand());
            this.EditEndedCommand = new SimpleCommand<object, object>(x => this.CanExecuteEditEndedCommand, x => this.ExecuteEditEndedCommand());
            this.DuplicateCommand = new SimpleCommand<object, object>(x => this.CanExecuteDuplicateCommand, x => this.ExecuteDuplicateCommand());
            this.SplitCommand = new SimpleCommand<object, object>(x => this.CanExecuteSplitCommand, x => this.ExecuteSplitCommand());
            this.CopyBudgetCommand = new SimpleCommand<object, object>(x => this.CanExecuteCopyBudgetCommand, x => this.ExecuteCopyBudgetCommand());
            this.AddPercentageCommand = new SimpleCommand<object, object>(x => this.CanExecuteAddPercentageCommand, x => this.ExecuteAddPercentageCommand());

            this.SetupBackgroundWorker();
            this.LoadAccountBudgets();

            // With the no-decimals setting the grid uses "{0:n0}", a grouped whole number, so
            // 1234.5 shows as 1,235 under an en-US culture; otherwise the application's numeric
            // mask is wrapped in a composite format item.
            if (this.CurrentApplicationSettingContext.Financials_BudgetsNoDecimals)
            {
                this.GridBudgetMaskFormat = "{0:n0}";
            }
            else
            {
                this.GridBudgetMaskFormat = "{0:" + this.CurrentApplicationSettingContext.NumericMask + "}";
            }
        }

        #region Variables
        /// <summary>
        /// Each property's change arguments are built once and shared by all instances, so the
        /// setters raise PropertyChanged without building new event args.
        /// </summary>
        public static readonly PropertyChangedEventArgs _accountBudgetsEventArgs = ObservableHelper.CreateArgs<FinManageBudgetsViewModel>(x => x.AccountBudgets);
        private AddRangeObservableCollection<DOFinAccountBudget> _accountBudgets = new AddRangeObservableCollection<DOFinAccountBudget>();

        public static readonly PropertyChangedEventArgs _budgetTypesEventArgs = ObservableHelper.CreateArgs<FinManageBudgetsViewModel>(x => x.BudgetTypes);
        private ObservableCollection<DOLookupExternal> _budgetTypes;

        public static readonly PropertyChangedEventArgs _branchesEventArgs = ObservableHelper.CreateArgs<FinManageBudgetsViewModel>(x => x.Branches);
        private ObservableCollection<DOLookupExternal> _branches;

        public static readonly PropertyChangedEventArgs _isBranchAccountingEventArgs = ObservableHelper.CreateArgs<FinManageBudgetsViewModel>(x => x.IsBranchAccounting);
        private bool _isBranchAccounting;

        public static readonly PropertyChangedEventArgs _budgetYearsEventArgs = ObservableHelper.CreateArgs<FinManageBudgetsViewModel>(x => x.BudgetYears);
        private ObservableCollection<int> _budgetYears;

        public static readonly PropertyChangedEventArgs _selectedYearEventArgs = ObservableHelper.CreateArgs<FinManageBudgetsViewModel>(x => x.SelectedYear);
        private int _selectedYear;

        public static readonly PropertyChangedEventArgs _selectedBranchEventArgs = ObservableHelper.CreateArgs<FinManageBudgetsViewModel>(x => x.SelectedBranch);
        private DOLookupExternal _selectedBranch;

        public static readonly PropertyChangedEventArgs _selectedBudgetTypeEventArgs = ObservableHelper.CreateArgs<FinManageBudgetsViewModel>(x => x.SelectedBudgetType);
        private DOLookupExternal _selectedBudgetType;

        public static readonly PropertyChangedEventArgs _budgetCategoriesEventArgs = ObservableHelper.CreateArgs<FinManageBudgetsViewModel>(x => x.BudgetCategories);
        private List<DOLookupInternal> _budgetCategories;

        public static readonly PropertyChangedEventArgs _selectedCategoryEventArgs = ObservableHelper.CreateArgs<FinManageBudgetsViewModel>(x => x.SelectedCategory);
        private DOLookupInternal _selectedCategory;

        public static readonly PropertyChangedEventArgs _isChangedEventArgs = ObservableHelper.CreateArgs<FinManageBudgetsViewModel>(x => x.IsChanged);
        private bool _isChanged;

        public static readonly PropertyChangedEventArgs _yearPickerOpenEventArgs = ObservableHelper.CreateArgs<FinManageBudgetsViewModel>(x => x.YearPickerOpen);
        private bool _yearPickerOpen;

        public static readonly PropertyChangedEventArgs _selectedYearAsDateEventArgs = ObservableHelper.CreateArgs<FinManageBudgetsViewModel>(x => x.SelectedYearAsDate);
        private DateTime _selectedYearAsDate = DateTime.Now;

        public static readonly PropertyChangedEventArgs _minDateEventArgs = InfObservableHelper.CreateArgs<FinManageBudgetsViewModel>(x => x.MinDate);
        private DateTime _minDate;

        public static readonly PropertyChangedEventArgs _maxDateEventArgs = InfObservableHelper.CreateArgs<FinManageBudgetsViewModel>(x => x.MaxDate);
        private DateTime _maxDate;

        public static readonly PropertyChangedEventArgs _selectedBudgetEventArgs = ObservableHelper.CreateArgs<FinManageBudgetsViewModel>(x => x.SelectedBudget);
        private DOFinAccountBudget _selectedBudget;

        public static readonly PropertyChangedEventArgs _isBusyEventArgs = ObservableHelper.CreateArgs<FinManageBudgetsViewModel>(x => x.IsBusy);
        private bool _isBusy;

        public static readonly PropertyChangedEventArgs _budgetMaskFormatEventArgs = ObservableHelper.CreateArgs<FinManageBudgetsViewModel>(x => x.GridBudgetMaskFormat);
        private string _gridBudgetMaskFormat;

        public static readonly PropertyChangedEventArgs _isReadOnlyEventArgs = ObservableHelper.CreateArgs<FinManageBudgetsViewModel>(x => x.IsReadOnly);
        private bool _isReadOnly;
        #endregion Variables

        #region Commands
        private bool CanExecuteManageBranchesCommand
        {
            get { return true; }
        }

        public SimpleCommand<object, object> ManageBranchesCommand { get; private set; }

        /// <summary>
        /// Broadcasts a request to open the financial setup on its Branches tab; any change made
        /// there comes back through the BranchesModified or grid-update message sinks.
        /// </summary>
        private void ExecuteManageBranchesCommand()
        {
            try
            {
                Mediator.Instance.NotifyColleagues("Financial.SetupMessage", FinSetupViewModel.FinSettingTabs.Branches);
            }
            catch (Exception e)
            {
                // Like the other command handlers, a failure is shown to the user and logged to
                // the client audit instead of propagating into the UI.
                ExceptionHelper.CheckExceptionType(e, typeof(GlobalException));
                _messageBoxService.ShowError(e.Message);
                this.CurrentClientHelper.ClientAudit.LogException(e, EventCategory.Frontend);
            }
        }

        private bool CanExecuteManageBudgetTypesCommand
        {
            get { return true; }
        }

        public SimpleCommand<object, object> ManageBudgetTypesCommand { get; private set; }

        /// <summary>
        /// Same as the branches command, but it opens the Budget_Types tab; changes return through
        /// BudgetsModifiedMessageSink.
        /// </summary>
        private void ExecuteManageBudgetTypesCommand()
        {
            try
            {
                Mediator.Instance.NotifyColleagues("Financial.SetupMessage", FinSetupViewModel.FinSettingTabs.Budget_Types);
            }
            catch (Exception e)
            {
                ExceptionHelper.CheckExceptionType(e, typeof(GlobalException));
                _messageBoxService.ShowError(e.Message);
                this.CurrentClientHelper.ClientAudit.LogException(e, EventCategory.Frontend);
            }
        }

        private bool CanExecuteSaveCommand
        {
            get { return !this.IsBusy && !this.IsReadOnly; }
        }

        public SimpleCommand<object, object> SaveCommand { get; private set; }

        /// <summary>
        /// The save is queued on the current dispatcher at Background priority, so this method
        /// returns before anything is saved and exceptions from the save are caught by the inner
        /// handler, not the outer one.
        /// </summary>
        private void ExecuteSaveCommand()
        {
            try
            {
                Dispatcher.CurrentDispatcher.BeginInvoke(
                    new Action(() =>
                    {
                        try
                        {
                            using (new WaitCursor())
                            {
                                // Sends a List copy of every row currently in the grid, not only
                                // the edited ones.
                                this.CurrentClientHelper.ClientFinancial.SaveAllAccountBudgets(this.AccountBudgets.ToList());
                                // IsChanged is cleared before reloading so PreLoadChangeCheck does
                                // not ask the user to discard the changes that were just saved.
                                this.IsChanged = false;
                                this.LoadAccountBudgets();
                            }
                        }
                        catch (Exception ex)
                        {
                            ExceptionHelper.CheckExceptionType(ex, typeof(GlobalException));
                            _messageBoxService.ShowError(ex.Message);
                            this.CurrentClientHelper.ClientAudit.LogException(ex, EventCategory.Frontend);
                        }
                    }),
                    System.Windows.Threading.DispatcherPriority.Background,
                    null);
            }
            catch (Exception e)
            {
                ExceptionHelper.CheckExceptionType(e, typeof(GlobalException));
                _messageBoxService.ShowError(e.Message);
                this.CurrentClientHelper.ClientAudit.LogException(e, EventCategory.Frontend);
            }
            finally
            {
                // Runs as soon as the save has been queued, not after it finishes. Setting IsBusy
                // to false only raises a notification; it never starts the worker.
                this.IsBusy = false;
            }
        }

        private bool CanExecuteEditEndedCommand { get { return true; } }

        public SimpleCommand<object, object> EditEndedCommand { get; private set; }

        /// <summary>
        /// Called when a grid cell edit ends: marks the view dirty and calls UpdateTotal on the
        /// selected row. If no row is selected, only the dirty flag changes.
        /// </summary>
        private void ExecuteEditEndedCommand()
        {
            try
            {
                this.IsChanged = true;
                DOFinAccountBudget budget = SelectedBudget;
                if (budget != null)
                {
                    budget.UpdateTotal();
                }
            }
            catch (Exception e)
            {
                ExceptionHelper.CheckExceptionType(e, typeof(GlobalException));
                _messageBoxService.ShowError(e.Message);
                this.CurrentClientHelper.ClientAudit.LogException(e, EventCategory.Financial);
            }
        }

        private bool CanExecuteDuplicateCommand
        {
            get { return !this.IsBusy && !this.IsReadOnly; }
        }

        public SimpleCommand<object, object> DuplicateCommand { get; private set; }

        /// <summary>
        /// Copies the selected row's Period1 into periods 2 to 12. SelectedBudget falls back to the
        /// first row, and with an empty grid the resulting exception is shown and logged by the
        /// catch.
        /// </summary>
        private void ExecuteDuplicateCommand()
        {
            try
            {
                CopyBudgetAcrossRow(SelectedBudget);
                this.IsChanged = true;
            }
            catch (Exception e)
            {
                ExceptionHelper.CheckExceptionType(e, typeof(GlobalException));
                _messageBoxService.ShowError(e.Message);
                this.CurrentClientHelper.ClientAudit.LogException(e, EventCategory.Financial);
            }
        }

        private bool CanExecuteSplitCommand
        {
            get { return !this.IsBusy && !this.IsReadOnly; }
        }

        public SimpleCommand<object, object> SplitCommand { get; private set; }

        /// <summary>
        /// Treats Period1 as an annual amount: divides it by 12, rounds it to two decimals by
        /// formatting with N2 and parsing back under the current culture, then copies it across the
        /// row. For example, 1000 becomes 83.33 in all twelve periods, so the row adds up to
        /// 999.96, not 1000.
        /// </summary>
        private void ExecuteSplitCommand()
        {
            try
            {
                DOFinAccountBudget budget = SelectedBudget;
                budget.Period1 = (budget.Period1 / 12);
                budget.Period1 = Convert.ToDouble(budget.Period1.ToString("N2"));
                CopyBudgetAcrossRow(budget);
                this.IsChanged = true;
            }
            catch (Exception e)
            {
                ExceptionHelper.CheckExceptionType(e, typeof(GlobalException));
                _messageBoxService.ShowError(e.Message);
                this.CurrentClientHelper.ClientAudit.LogException(e, EventCategory.Financial);
            }
        }

        private bool CanExecuteCopyBudgetCommand
        {
            get { return !this.IsBusy && !this.IsReadOnly; }
        }

        public SimpleCommand<object, object> CopyBudgetCommand { get; private set; }

        private void ExecuteCopyBudgetCommand()
        {
            try
            {
                // Hands the selected row to whichever colleague handles Financial.CopyBudget; the
                // copied rows return through FinCopyBudgetResultMessageSink.
                Mediator.Instance.NotifyColleagues("Financial.CopyBudget", SelectedBudget);
            }
            catch (Exception e)
            {
                ExceptionHelper.CheckExceptionType(e, typeof(GlobalException));
                _messageBoxService.ShowError(e.Message);
                this.CurrentClientHelper.ClientAudit.LogException(e, EventCategory.Financial);
            }
        }

        private bool CanExecuteAddPercentageCommand
        {
            get
            {
                return !this.IsBusy && !this.IsReadOnly;
            }
        }

        public SimpleCommand<object, object> AddPercentageCommand { get; private set; }

        /// <summary>
        /// Only asks for the percentage; the chosen scope and value come back as a string through
        /// FinBudgetAddPercentageResultMessage.
        /// </summary>
        private void ExecuteAddPercentageCommand()
        {
            try
            {
                Mediator.Instance.NotifyColleagues("Financial.BudgetAddPercentage", true);
            }
            catch (Exception e)
            {
                ExceptionHelper.CheckExceptionType(e, typeof(GlobalException));
                _messageBoxService.ShowError(e.Message);
                this.CurrentClientHelper.ClientAudit.LogException(e, EventCategory.Financial);
            }
        }
        #endregion Commands

        #region Properties
        /// <summary>
        /// Replacing the whole collection clears IsChanged, which the lock check relies on when it
        /// swaps in an empty list.
        /// </summary>
        public AddRangeObservableCollection<DOFinAccountBudget> AccountBudgets
        {
            get
            {
                return _accountBudgets;
            }

            set
            {
                if (_accountBudgets == value)
                {
                    return;
                }

                _accountBudgets = value;
                this.NotifyPropertyChanged(_accountBudgetsEventArgs);
                this.IsChanged = false;
            }
        }

        /// <summary>
        /// Loaded lazily from the cached lookup. Setting it to null makes the next read reload the
        /// list, which BudgetsModifiedMessageSink relies on.
        /// </summary>
        public ObservableCollection<DOLookupExternal> BudgetTypes
        {
            get
            {
                if (_budgetTypes == null)
                {
                    var list = CurrentClientHelper.ClientLookup.GetLookupExternalsCached(LookupExternal.Financial_AccountBudgetsAvailable, false);
                    _budgetTypes = new ObservableCollection<DOLookupExternal>(list);
                }
                return _budgetTypes;
            }
            set
            {
                if (_budgetTypes == value)
                {
                    return;
                }

                _budgetTypes = value;
                this.NotifyPropertyChanged(_budgetTypesEventArgs);
            }
        }

        /// <summary>
        /// Loaded lazily. When branch accounting is on and more than one branch exists, a new
        /// lookup described "** All **" is put at index 0, so it becomes the default
        /// SelectedBranch.
        /// </summary>
        public ObservableCollection<DOLookupExternal> Branches
        {
            get
            {
                if (_branches == null)
                {
                    var list = CurrentClientHelper.ClientLookup.GetLookupExternalsCached(LookupExternal.Financial_BranchesActive, false);
                    _branches = new ObservableCollection<DOLookupExternal>(list);

                    if (IsBranchAccounting && _branches.Count > 1)
                    {
                        DOLookupExternal all = CurrentClientHelper.ClientLookup.CreateLookupExternal(LookupExternal.Financial_BranchesActive);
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
                this.NotifyPropertyChanged(_branchesEventArgs);
            }
        }

        /// <summary>
        /// The getter copies the current application setting into the field on every read, so the
        /// value follows the setting and raises a change notification when the setting has changed.
        /// </summary>
        public bool IsBranchAccounting
        {
            get
            {
                this.IsBranchAccounting = this.CurrentApplicationSettingContext.Financials_BranchesActive;
                return _isBranchAccounting;
            }
            set
            {
                if (_isBranchAccounting == value)
                {
                    return;
                }

                _isBranchAccounting = value;
                this.NotifyPropertyChanged(_isBranchAccountingEventArgs);
            }
        }

        public ObservableCollection<int> BudgetYears
        {
            get
            {
                if (_budgetYears == null)
                {
                    var list = CurrentClientHelper.ClientFinancial.GetAllAccountBudgetYears();
                    _budgetYears = new ObservableCollection<int>(list);
                }
                return _budgetYears;
            }
            set
            {
                if (_budgetYears == value)
                {
                    return;
                }

                _budgetYears = value;
                this.NotifyPropertyChanged(_budgetYearsEventArgs);
            }
        }

        /// <summary>
        /// A value of 0 means nothing has been chosen; the getter then falls back to the first
        /// budget year, and stays 0 only while BudgetYears is empty.
        /// </summary>
        public int SelectedYear
        {
            get
            {
                if (_selectedYear == 0 && BudgetYears.Count > 0)
                {
                    _selectedYear = BudgetYears[0];
                }
                return _selectedYear;
            }
            set
            {
                if (_selectedYear == value)
                {
                    return;
                }

                // The new year is stored before LoadAccountBudgets because the worker started
                // later reads SelectedYear. If the user cancels the discard prompt, the old year
                // is restored without a notification.
                int previous = _selectedYear;
                _selectedYear = value;
                if (this.LoadAccountBudgets())
                {
                    this.NotifyPropertyChanged(_selectedYearEventArgs);
                }
                else
                {
                    _selectedYear = previous;
                }
            }
        }

        /// <summary>
        /// The first read picks Branches[0], which needs at least one branch, and makes the view
        /// read-only when that entry's LookupID is 0.
        /// </summary>
        public DOLookupExternal SelectedBranch
        {
            get
            {
                if (_selectedBranch == null)
                {
                    _selectedBranch = Branches[0];
                    this.IsReadOnly = _selectedBranch.LookupID == 0;
                }
                return _selectedBranch;
            }
            set
            {
                if (_selectedBranch == value)
                {
                    return;
                }

                DOLookupExternal previous = _selectedBranch;
                _selectedBranch = value;
                // An entry with LookupID 0 is read-only only under branch accounting; every other
                // value, null included, makes the view editable.
                if (IsBranchAccounting && _selectedBranch != null && _selectedBranch.LookupID == 0)
                {
                    this.IsReadOnly = true;
                }
                else
                {
                    this.IsReadOnly = false;
                }

                // Setting null, as BranchesModifiedMessageSink does, only clears the field and
                // skips loading, so the next read falls back to Branches[0].
                if (_selectedBranch != null)
                {
                    if (this.LoadAccountBudgets())
                    {
                        this.NotifyPropertyChanged(_selectedBranchEventArgs);
                    }
                    else
                    {
                        _selectedBranch = previous;
                    }
                }
            }
        }

        /// <summary>
        /// The first read picks BudgetTypes[0]. As with SelectedBranch, setting null skips the
        /// reload, and a cancelled discard prompt restores the previous type without notifying.
        /// </summary>
        public virtual DOLookupExternal SelectedBudgetType
        {
            get
            {
                if (_selectedBudgetType == null)
                {
                    _selectedBudgetType = BudgetTypes[0];
                }
                return _selectedBudgetType;
            }
            set
            {
                if (_selectedBudgetType == value)
                {
                    return;
                }

                DOLookupExternal previous = _selectedBudgetType;
                _selectedBudgetType = value;
                if (_selectedBudgetType != null)
                {
                    if (this.LoadAccountBudgets())
                    {
                        this.NotifyPropertyChanged(_selectedBudgetTypeEventArgs);
                    }
                    else
                    {
                        _selectedBudgetType = previous;
                    }
                }
            }
        }

        /// <summary>
        /// Read from the cached internal lookup on first use. SelectedCategory defaults to its
        /// first entry, and the worker casts that entry's Member to BudgetCategory.
        /// </summary>
        public List<DOLookupInternal> BudgetCategories
        {
            get
            {
                if (_budgetCategories == null)
                {
                    _budgetCategories = this.CurrentClientHelper.ClientLookup.GetLookupInternalsCached(LookupInternal.Financial_BudgetCategories);
                }
                return _budgetCategories;
            }
            set
            {
                if (_budgetCategories == value)
                {
                    return;
                }

                _budgetCategories = value;
                this.NotifyPropertyChanged(_budgetCategoriesEventArgs);
            }
        }

        /// <summary>
        /// The category only filters rows after they are fetched, yet a change still goes through
        /// LoadAccountBudgets and the discard prompt, like the other filters.
        /// </summary>
        public DOLookupInternal SelectedCategory
        {
            get
            {
                if (_selectedCategory == null)
                {
                    _selectedCategory = BudgetCategories[0];
                }
                return _selectedCategory;
            }
            set
            {
                if (_selectedCategory == value)
                {
                    return;
                }

                DOLookupInternal previous = _selectedCategory;
                _selectedCategory = value;
                if (this.LoadAccountBudgets())
                {
                    this.NotifyPropertyChanged(_selectedCategoryEventArgs);
                }
                else
                {
                    _selectedCategory = previous;
                }
            }
        }

        public bool IsChanged
        {
            get
            {
                return _isChanged;
            }
            set
            {
                if (_isChanged == value)
                {
                    return;
                }

                _isChanged = value;
                this.NotifyPropertyChanged(_isChangedEventArgs);
            }
        }

        public bool YearPickerOpen
        {
            get
            {
                return _yearPickerOpen;
            }
            set
            {
                if (_yearPickerOpen == value)
                {
                    return;
                }

                _yearPickerOpen = value;
                this.NotifyPropertyChanged(_yearPickerOpenEventArgs);
            }
        }

        /// <summary>
        /// Every assignment closes the year picker, even when the date is unchanged.
        /// </summary>
        public DateTime SelectedYearAsDate
        {
            get
            {
                return _selectedYearAsDate;
            }
            set
            {
                this.YearPickerOpen = false;
                if (_selectedYearAsDate == value)
                {
                    return;
                }

                _selectedYearAsDate = value;
                this.NotifyPropertyChanged(_selectedYearAsDateEventArgs);

                // A year not in the list is added first so it can be selected. For example,
                // picking a date in 2031 while the list holds 2023 and 2024 adds 2031 and then
                // sets SelectedYear to 2031, which triggers a load.
                if (!BudgetYears.Contains(this.SelectedYearAsDate.Year))
                {
                    BudgetYears.Add(this.SelectedYearAsDate.Year);
                }

                this.SelectedYear = this.SelectedYearAsDate.Year;
            }
        }

        /// <summary>
        /// Returns whether the caller may go ahead, which setters use to keep or undo a selection.
        /// The load itself is deferred: IsBusy = true is posted at ContextIdle priority, so it runs
        /// after the caller has stored its new value and the UI has gone idle.
        /// </summary>
        private bool LoadAccountBudgets()
        {
            bool load = this.PreLoadChangeCheck();
            if (load)
            {
                Application.Current.Dispatcher.BeginInvoke(
                    new Action(() =>
                    {
                        this.IsBusy = true;
                    }),
                    System.Windows.Threading.DispatcherPriority.ContextIdle,
                    null);
            }

            return load;
        }

        /// <summary>
        /// Asks the user only when there are unsaved edits. Only an OK answer lets the action go
        /// ahead; without edits it always goes ahead.
        /// </summary>
        private bool PreLoadChangeCheck()
        {
            bool continueWithAction = true;

            if (this.IsChanged)
            {
                CustomDialogResults res = _messageBoxService.ShowOkCancel("Continuing with this action will cause any changes to be lost.", CustomDialogIcons.Warning);
                continueWithAction = res.CompareTo(CustomDialogResults.OK) == 0;
            }

            return continueWithAction;
        }

        /// <summary>
        /// Writes Period1 into periods 2 to 12, then calls UpdateTotal on the row. Period1 itself
        /// is left as is.
        /// </summary>
        private static void CopyBudgetAcrossRow(DOFinAccountBudget budget)
        {
            budget.Period2 = budget.Period1;
            budget.Period3 = budget.Period1;
            budget.Period4 = budget.Period1;
            budget.Period5 = budget.Period1;
            budget.Period6 = budget.Period1;
            budget.Period7 = budget.Period1;
            budget.Period8 = budget.Period1;
            budget.Period9 = budget.Period1;
            budget.Period10 = budget.Period1;
            budget.Period11 = budget.Period1;
            budget.Period12 = budget.Period1;
            budget.UpdateTotal();
        }

        private static void AddPercentageAcrossRow(DOFinAccountBudget budget, double increasePercentage)
        {
            // Turns a percentage into a multiplier: 10 becomes 1.1 and -5 becomes 0.95, so a
            // period of 200 becomes 220 or 190. The results are not rounded.
            increasePercentage += 100;
            increasePercentage /= 100;

            budget.Period1 *= increasePercentage;
            budget.Period2 *= increasePercentage;
            budget.Period3 *= increasePercentage;
            budget.Period4 *= increasePercentage;
            budget.Period5 *= increasePercentage;
            budget.Period6 *= increasePercentage;
            budget.Period7 *= increasePercentage;
            budget.Period8 *= increasePercentage;
            budget.Period9 *= increasePercentage;
            budget.Period10 *= increasePercentage;
            budget.Period11 *= increasePercentage;
            budget.Period12 *= increasePercentage;
            budget.UpdateTotal();
        }

        /// <summary>
        /// The getter works out the range on each read, giving the calendar a 200-year window
        /// centred on the current time.
        /// </summary>
        public DateTime MinDate
        {
            get
            {
                //Using DateTime.Now instead of MinValue or MaxValue, as this was causing an error in the WPF Calendar
                return DateTime.Now.AddYears(-100);
            }
            set
            {
                if (_minDate == value)
                {
                    return;
                }

                _minDate = value;
                this.NotifyPropertyChanged(_minDateEventArgs);
            }
        }

        public DateTime MaxDate
        {
            get
            {
                //Using DateTime.Now instead of MinValue or MaxValue, as this was causing an error in the WPF Calendar
                return DateTime.Now.AddYears(100);
            }
            set
            {
                if (_maxDate == value)
                {
                    return;
                }

                _maxDate = value;
                this.NotifyPropertyChanged(_maxDateEventArgs);
            }
        }

        /// <summary>
        /// The first read selects the first row through the setter, so the decimal setup and
        /// notification happen; with no rows it stays null.
        /// </summary>
        public DOFinAccountBudget SelectedBudget
        {
            get
            {
                if (_selectedBudget == null)
                {
                    this.SelectedBudget = this.AccountBudgets.FirstOrDefault();
                }
                return _selectedBudget;
            }
            set
            {
                if (_selectedBudget == value)
                {
                    return;
                }

                _selectedBudget = value;
                // The row's decimal count matches GridBudgetMaskFormat: 0 under the no-decimals
                // setting, otherwise the system's decimal places.
                if (this.SelectedBudget != null)
                {
                    if (this.CurrentApplicationSettingContext.Financials_BudgetsNoDecimals)
                    {
                        this.SelectedBudget.NumberOfStandardDecimals = 0;
                    }
                    else
                    {
                        this.SelectedBudget.NumberOfStandardDecimals = this.CurrentApplicationSettingContext.System_DecimalPlaces;
                    }
                }
                this.NotifyPropertyChanged(_selectedBudgetEventArgs);
            }
        }

        /// <summary>
        /// Setting IsBusy to true is what actually loads data: it empties the grid and starts the
        /// worker. The worker's completion handler sets it back to false, and while it is true the
        /// editing commands are disabled.
        /// </summary>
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
                this.NotifyPropertyChanged(_isBusyEventArgs);
                if (_isBusy)
                {
                    this.AccountBudgets.Clear();
                    _bgWorker.RunWorkerAsync();
                }
            }
        }

        public string GridBudgetMaskFormat
        {
            get
            {
                return _gridBudgetMaskFormat;
            }
            set
            {
                if (_gridBudgetMaskFormat == value)
                {
                    return;
                }

                _gridBudgetMaskFormat = value;
                this.NotifyPropertyChanged(_budgetMaskFormatEventArgs);
            }
        }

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
                this.NotifyPropertyChanged(_isReadOnlyEventArgs);
            }
        }
        #endregion Properties

        #region Background Worker

        /// <summary>
        /// Builds a new worker and attaches both handlers; any earlier instance stays detached in
        /// memory.
        /// </summary>
        private void SetupBackgroundWorker()
        {
            //Setup Background Worker
            _bgWorker = new BackgroundWorker();
            _bgWorker.DoWork += (object o, DoWorkEventArgs e) =>
            {
                List<DOFinAccountBudget> budgets = null;
                // SelectedYear is 0 only when no budget years exist; the financial year's own year
                // is then used. The date is always the first day of the financial year's starting
                // month, so a financial year starting in July with SelectedYear 2026 gives the
                // first of July 2026.
                if (this.SelectedYear == 0)
                {
                    budgets = this.CurrentClientHelper.ClientFinancial.GetAllAccountBudgets(new DateTime(CurrentApplicationSettingContext.System_FinancialYear.Year, CurrentApplicationSettingContext.System_FinancialYear.Month, 1), this.SelectedBudgetType, this.SelectedBranch);
                }
                else
                {
                    budgets = this.CurrentClientHelper.ClientFinancial.GetAllAccountBudgets(new DateTime(this.SelectedYear, CurrentApplicationSettingContext.System_FinancialYear.Month, 1), this.SelectedBudgetType, this.SelectedBranch);
                }

                // When nothing comes back for those filters, rows are requested from
                // GetEmptyAccountBudgets for the same date, type and branch, so the grid still has
                // rows to fill in.
                if (budgets == null || budgets.Count == 0)
                {
                    budgets = this.CurrentClientHelper.ClientFinancial.GetEmptyAccountBudgets(new DateTime(this.SelectedYear == 0 ? CurrentApplicationSettingContext.System_FinancialYear.Year : this.SelectedYear, CurrentApplicationSettingContext.System_FinancialYear.Month, 1), this.SelectedBudgetType, this.SelectedBranch);
                }

                // IncomeOnly keeps Revenue and Other_Income accounts and ExpenseOnly keeps every
                // other type; any other category leaves the list unfiltered.
                switch ((BudgetCategory)this.SelectedCategory.Member)
                {
                    case BudgetCategory.IncomeOnly:
                        budgets = budgets.Where(b => b.Account.AccountTypeID == FinancialAccountType.Revenue || b.Account.AccountTypeID == FinancialAccountType.Other_Income).ToList();
                        break;
                    case BudgetCategory.ExpenseOnly:
                        budgets = budgets.Where(b => b.Account.AccountTypeID != FinancialAccountType.Revenue && !(b.Account.AccountTypeID == FinancialAccountType.Other_Income)).ToList();
                        break;
                }

                e.Result = budgets;
            };

            // On error the busy flag is cleared and the failure is shown and logged; the grid
            // stays empty and IsChanged is left as it was.
            _bgWorker.RunWorkerCompleted += (object o, RunWorkerCompletedEventArgs e) =>
            {
                if (e.Error != null)
                {
                    this.IsBusy = false;
                    _messageBoxService.ShowError(e.Error.Message);
                    this.CurrentClientHelper.ClientAudit.LogException(e.Error, EventCategory.Financial);
                    return;
                }

                // The grid is filled before locking is tried, so the locks are requested for the
                // rows that were just loaded.
                this.AccountBudgets.AddRange(e.Result as List<DOFinAccountBudget>);
                //Check that I can lock all the budgets, if I cant then someone else is already editing thus inform user and clear list

                foreach (DOFinAccountBudget budget in AccountBudgets)
                {
                    RecordLockException lockException = null;
                    // Locks each row's account under the budget type's name. The first lock
                    // conflict reports who holds the lock, empties the grid and ends the loop, so
                    // the user cannot edit a partial set.
                    lockException = CommonFunctions.LockAccount(typeof(DOFinAccountBudget).FullName, budget.AccountID, this.CurrentClientHelper, false, out bool result);

                    if (lockException != null)
                    {
                        DOUser user = this.CurrentClientHelper.ClientSecurity.GetUser(lockException.UserID);
                        if (user != null)
                        {
                            // The lock time is shown as day/month/year with a 12-hour clock.
                            _messageBoxService.ShowInformation(string.Format("The budget records are currently locked by {0} since {1}", user.Username, lockException.OwnerSince.ToString("dd/MM/yyyy h:mm tt")));
                        }
                        else
                        {
                            _messageBoxService.ShowInformation(string.Format("The budget records are currently locked by unknown user since {0} ", lockException.OwnerSince.ToString("dd/MM/yyyy h:mm tt")));
                        }
                        // A new empty collection replaces the current one instead of clearing it,
                        // and the AccountBudgets setter also resets IsChanged.
                        this.AccountBudgets = new AddRangeObservableCollection<DOFinAccountBudget>();
                        break;
                    }
                }

                //Set busy icon to false and workflow buttons back to enabled
                this.IsBusy = false;
                // The freshly loaded rows match the store, so the view starts clean.
                this.IsChanged = false;
            };
        }

        /// <summary>
        /// Replaces the grid with the copied rows and marks the view dirty, so nothing is stored
        /// until Save runs.
        /// </summary>
        [MediatorMessageSink("Financial.CopyBudgetResult")]
        private void FinCopyBudgetResultMessageSink(List<DOFinAccountBudget> budgets)
        {
            this.AccountBudgets.Clear();
            this.AccountBudgets.AddRange(budgets);
            this.IsChanged = true;
        }

        [MediatorMessageSink("Financial.AddPercentageResult")]
        private void FinBudgetAddPercentageResultMessage(string result)
        {
            // The message needs at least two characters: one scope letter, then a number parsed
            // under the current culture. For example, "S10" scales only the selected row by 1.1,
            // while "X-5" or any other letter scales every row by 0.95.
            string type = result.Substring(0, 1);
            string value = result.Substring(1);
            double newValue = Convert.ToDouble(value);

            if (type == "S")
            {
                AddPercentageAcrossRow(this.SelectedBudget, newValue);
            }
            else
            {
                foreach (DOFinAccountBudget budget in AccountBudgets)
                {
                    AddPercentageAcrossRow(budget, newValue);
                }
            }

            this.IsChanged = true;
        }

        /// <summary>
        /// Remembers the current type, clears the selection (a null set skips loading) and drops
        /// the cached list, so the next read of BudgetTypes reloads it from the lookup.
        /// </summary>
        [MediatorMessageSink("Financial.BudgetsModified")]
        private void BudgetsModifiedMessageSink(bool dummy)
        {
            DOLookupExternal currentBudgetType = SelectedBudgetType;
            SelectedBudgetType = null;
            BudgetTypes = null;

            // Matches by LookupID because the reloaded entries are new objects. It throws if two
            // entries share the ID, and falls back to the first type when the old one is gone.
            DOLookupExternal findBudgetType = BudgetTypes.SingleOrDefault(x => x.LookupID == currentBudgetType.LookupID);
            if (findBudgetType == null)
            {
                findBudgetType = BudgetTypes.FirstOrDefault();
            }

            // The selection was cleared first, so this assignment differs from the stored value
            // and triggers a reload, with the discard prompt if there are unsaved edits.
            SelectedBudgetType = findBudgetType;
        }

        [MediatorMessageSink("Financial.BranchesModified")]
        private void BranchesModifiedMessageSink(bool dummy)
        {
            // Same steps as for budget types. Clearing the selection also makes the view editable
            // until the found branch's own read-only rule is applied.
            DOLookupExternal currentBranch = SelectedBranch;
            SelectedBranch = null;
            Branches = null;

            DOLookupExternal findBranch = Branches.SingleOrDefault(x => x.LookupID == currentBranch.LookupID);
            if (findBranch == null)
            {
                findBranch = Branches.FirstOrDefault();
            }

            SelectedBranch = findBranch;
        }

        /// <summary>
        /// Replaces the worker with a fresh instance, then queues a reload for the current filters,
        /// prompting first if there are unsaved edits.
        /// </summary>
        [MediatorMessageSink("Financial_ManageBranchesGridUpdateMessage")]
        private void ManageBranchesGridUpdateMessageSink(bool dummy)
        {
            SetupBackgroundWorker();
            LoadAccountBudgets();
        }
        #endregion Background Worker
    }
}
