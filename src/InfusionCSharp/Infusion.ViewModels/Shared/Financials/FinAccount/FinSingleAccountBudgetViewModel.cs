/*
 * Backs a view for editing the budget of one general-ledger account. It exposes lookup lists
 * (branches, budget types, account types), the current selections and twelve period captions, and
 * keeps in Budget a DOFinAccountBudget that matches those selections. Most properties fill
 * themselves on first read from application settings or cached lookups, and they do so through
 * their own setters so change notification fires. Setting AccountGL or SelectedBranch calls
 * UpdateBudget, which loads the stored budget for the financial-year start, budget type, branch
 * and account, or creates one if none is found. The Budget setter then applies the decimal-place
 * rule that also decides BudgetMaskFormat, and changing SelectedYear or SelectedBudgetType on its
 * own does not reload Budget.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.ComponentModel.Composition;
using System.Globalization;
using System.Linq;
using Cinch;
using Infusion.CommonUtilities;
using Infusion.DataObjects;
using Infusion.DataObjects.Financials;
using Infusion.DataObjects.Transient;
using MEFedMVVM.ViewModelLocator;


namespace Infusion.ViewModels
{
    /// <summary>
    /// Registers the class with the MEFedMVVM view model locator under this name, so views can find
    /// it by that string.
    /// </summary>
    [ExportViewModel("FinSingleAccountBudgetViewModel", true)]
    public class FinSingleAccountBudgetViewModel : InfEditableValidatingViewModelBase
    {

        #region Constructor

        /// <summary>
        /// Picks the numeric mask first and then loads branches. Loading branches sets
        /// SelectedBranch, whose setter calls UpdateBudget, but AccountGL is still null at that
        /// point, so Budget stays null.
        /// </summary>
        public FinSingleAccountBudgetViewModel()
        {

            // With the no-decimals setting on, "n0" shows whole numbers, matching the zero
            // decimals the Budget setter applies. Otherwise the application's general numeric mask
            // is used.
            if (CurrentApplicationSettingContext.Financials_BudgetsNoDecimals)
            {
                BudgetMaskFormat = "n0";
            }
            else
            {
                BudgetMaskFormat = CurrentApplicationSettingContext.NumericMask;
            }

            GetBranches();

        }
        #endregion

        #region Properties

        #region CurrentViewMode

        private ViewMode _currentViewMode;

        public override ViewMode CurrentViewMode
        {
            get { return _currentViewMode; }
            set
            {
                if (_currentViewMode == value) return;
                _currentViewMode = value;
                NotifyPropertyChanged(_currentViewModeEventArgs);
            }
        }

        #endregion

        #region Branches

        /// <summary>
        /// Backing list for the branch selector. After GetBranches fills it, index 0 holds the
        /// extra "** All **" entry ahead of the real branches.
        /// </summary>
        private ObservableCollection<DOLookupExternal> _branches;
        public static readonly PropertyChangedEventArgs _branchesEventArgs = ObservableHelper.CreateArgs<FinManageBudgetsViewModel>(x => x.Branches);

        public ObservableCollection<DOLookupExternal> Branches
        {
            // Calls GetBranches on every read, but that method only loads when the field is null.
            // The lookups are therefore fetched once, unless Branches is set back to null.
            get
            {
                GetBranches();
                return _branches;
            }
            set
            {
                if (_branches == value) return;
                _branches = value;
                NotifyPropertyChanged(_branchesEventArgs);
            }
        }

        #region Get Branches

        /// <summary>
        /// Gets all branches
        /// </summary>
        private void GetBranches()
        {
            // Null means not loaded yet. A list assigned through the Branches setter is kept as it
            // is and never gets the "All" entry added.
            if (_branches == null)
            {
                List<DOLookupExternal> branches = CurrentClientHelper.ClientLookup.GetLookupExternalsCached(LookupExternal.Branches, false);
                _branches = new ObservableCollection<DOLookupExternal>(branches);

                // Add in all
                DOLookupExternal newBranch = CurrentClientHelper.ClientLookup.CreateLookupExternal(LookupExternal.Branches);
                // A newly created branch lookup with only its description set stands for every
                // branch. It is inserted first so it heads the list.
                newBranch.Description = "** All **";
                _branches.Insert(0, newBranch);

                // Set default branch
                DOLookupExternal defaultBranch = CurrentClientHelper.ClientFinancial.GetDefaultBranch();
                // Assigned through the property rather than the field, so change notification
                // fires and UpdateBudget runs for the default branch.
                SelectedBranch = defaultBranch;
            }
        }

        #endregion

        #endregion

        #region IsBranchAccounting

        private bool _isBranchAccounting;
        public static readonly PropertyChangedEventArgs _isBranchAccountingEventArgs = ObservableHelper.CreateArgs<FinManageBudgetsViewModel>(x => x.IsBranchAccounting);
        /// <summary>
        /// Gets and sets if branch accounting is active
        /// </summary>
        public bool IsBranchAccounting
        {
            // Each read copies Financials_BranchesActive through the setter. The value therefore
            // follows the current setting and raises a notification when the setting has changed
            // since the last read.
            get
            {
                IsBranchAccounting = CurrentApplicationSettingContext.Financials_BranchesActive;
                return _isBranchAccounting;
            }
            set
            {
                if (_isBranchAccounting == value) return;
                _isBranchAccounting = value;
                NotifyPropertyChanged(_isBranchAccountingEventArgs);
            }
        }

        #endregion


        #region SelectedYear

        private int _selectedYear;
        public static readonly PropertyChangedEventArgs _selectedYearEventArgs = ObservableHelper.CreateArgs<FinManageBudgetsViewModel>(x => x.SelectedYear);

        /// <summary>
        /// Gets and sets the Year
        /// </summary>
        public int SelectedYear
        {
            get
            {
                // Zero means unset, and the first read takes the year part of
                // System_FinancialYear. Assigning zero later makes the next read fetch the default
                // again.
                if (_selectedYear == 0)
                {
                    DOApplicationSettingContext settings = CurrentClientHelper.ClientSecurity.GetApplicationSettingsContext();
                    DateTime year = settings.System_FinancialYear;
                    SelectedYear = year.Year;
                }
                return _selectedYear;
            }
            set
            {
                if (_selectedYear == value) return;
                _selectedYear = value;
                NotifyPropertyChanged(_selectedYearEventArgs);
                
            }
        }

        #endregion

        #region Budget Type List

        private ObservableCollection<DOLookupExternal> _budgetTypes;
        public static readonly PropertyChangedEventArgs _budgetTypesEventArgs = ObservableHelper.CreateArgs<FinManageBudgetsViewModel>(x => x.BudgetTypes);

        public ObservableCollection<DOLookupExternal> BudgetTypes
        {
            get
            {
                // Loaded once from the cached budget-type lookup and then reused on later reads.
                if (_budgetTypes == null)
                {
                    List<DOLookupExternal> budget = CurrentClientHelper.ClientLookup.GetLookupExternalsCached(LookupExternal.BudgetTypes, false);
                    _budgetTypes = new ObservableCollection<DOLookupExternal>(budget);
                }
                return _budgetTypes;
            }
            set
            {
                if (_budgetTypes == value) return;
                _budgetTypes = value;
                NotifyPropertyChanged(_budgetTypesEventArgs);
            }
        }

        #endregion

        #region Selected Budget Type
        private DOLookupExternal _selectedBudgetType;
        public static readonly PropertyChangedEventArgs _selectedBudgetTypeEventArgs = ObservableHelper.CreateArgs<FinManageBudgetsViewModel>(x => x.SelectedBudgetType);

        public virtual DOLookupExternal SelectedBudgetType
        {
            get
            {
                // Defaults to the first budget type on first read. This needs BudgetTypes to hold
                // at least one entry, otherwise the indexer throws.
                if (_selectedBudgetType == null)
                    SelectedBudgetType = BudgetTypes[0];
                return _selectedBudgetType;
            }
            set
            {
                if (_selectedBudgetType == value) return;
                _selectedBudgetType = value;
                NotifyPropertyChanged(_selectedBudgetTypeEventArgs);
            }
        }
        #endregion


        #region Budget Label

        private string _budgetLabel;

        public static readonly PropertyChangedEventArgs _budgetLabelEventArgs = ObservableHelper.CreateArgs<FinSingleAccountBudgetViewModel>(x => x.BudgetLabel);
        /// <summary>
        /// Gets and sets Budget Label
        /// </summary>
        public string BudgetLabel
        {
            get
            {
                // Built once from SelectedYear, so a year Y gives the text "Y/Y+1". The text is
                // kept after that, so a later change of SelectedYear does not update it unless
                // BudgetLabel is first cleared to blank.
                if (string.IsNullOrWhiteSpace(_budgetLabel))
                {
                   BudgetLabel = string.Format("These budgets are the Main budgets for the {0}/{1} " +
                        "financial year. Additional budgets can be setup under the Financials tab.",
                        SelectedYear.ToString(), (SelectedYear + 1).ToString());
                }
                return _budgetLabel;
            }
            set
            {
                if (_budgetLabel == value) return;
                _budgetLabel = value;
                NotifyPropertyChanged(_budgetLabelEventArgs);
            }
        }
        #endregion

        #region Account Types

        private List<DOLookupInternal> _accountTypes;
        public static readonly PropertyChangedEventArgs _accountTypesEventArgs =
            ObservableHelper.CreateArgs<FinAccountViewModel>(x => x.AccountTypes);

        public List<DOLookupInternal> AccountTypes
        {
            get
            {
                // Loaded once. The "None" entry is dropped by an exact, case-sensitive match on
                // Description, and the filtered list is cached.
                if (_accountTypes == null)
                {

                    //remove the None option
                    _accountTypes = CurrentClientHelper.ClientLookup.GetLookupInternals(LookupInternal.AccountTypes)
                      .Where(x => !x.Description.Equals("None")).ToList();
                }

                return _accountTypes;
            }
            set
            {
                if (_accountTypes == value) return;
                _accountTypes = value;
                NotifyPropertyChanged(_accountTypesEventArgs);
            }
        }

        #endregion

        #region AccountGL

        private DOFinAccountGL _accountGL;
        public static readonly PropertyChangedEventArgs _accountGLEventArgs =
            ObservableHelper.CreateArgs<FinAccountViewModel>(x => x.AccountGL);

        public DOFinAccountGL AccountGL
        {
            get { return _accountGL; }
            // The field is assigned before UpdateBudget because UpdateBudget reads AccountGL. For
            // a non-null account it loads or creates Budget and then points Budget.Account at this
            // account. Setting null leaves the previous Budget in place. Notification comes last,
            // after Budget is ready.
            set
            {
                if (_accountGL == value) return;
                _accountGL = value;
                if (_accountGL != null)
                {
                    UpdateBudget();
                    // Relies on UpdateBudget having produced a budget, which it does by falling
                    // back to CreateAccountBudget when no stored one is found.
                    Budget.Account = _accountGL;
                }
                NotifyPropertyChanged(_accountGLEventArgs);

            }
        }

        #endregion

        #region Start Month

        private string _startMonth;
        public static readonly PropertyChangedEventArgs _startMonthEventArgs = ObservableHelper.CreateArgs<FinSingleAccountBudgetViewModel>(x => x.StartMonth);


        public string StartMonth
        {
            get
            {
                // On first read this gives the name of the month System_FinancialYear starts in,
                // taken from CultureInfo.CurrentCulture. For example, a start month of 7 gives
                // "July" under an English culture.
                if (string.IsNullOrWhiteSpace(_startMonth))
                {
                    DOApplicationSettingContext settings = CurrentClientHelper.ClientSecurity.GetApplicationSettingsContext();
                    DateTime StartTime = settings.System_FinancialYear;

                    StartMonth = CultureInfo.CurrentCulture.DateTimeFormat.GetMonthName(StartTime.Month);
                }
                return _startMonth;
            }
            set
            {
                if (_startMonth == value) return;
                _startMonth = value;
                NotifyPropertyChanged(_startMonthEventArgs);
            }
        }
        #endregion

        #region Selected Branch

        private DOLookupExternal _selectedBranch;
        public static readonly PropertyChangedEventArgs _selectedBranchEventArgs = ObservableHelper.CreateArgs<FinManageBudgetsViewModel>(x => x.SelectedBranch);


        public DOLookupExternal SelectedBranch
        {
            get { return _selectedBranch; }
            // Notifies first and then reloads Budget for the new branch. With no AccountGL,
            // UpdateBudget sets Budget to null.
            set
            {
                if (_selectedBranch == value) return;
                _selectedBranch = value;
                NotifyPropertyChanged(_selectedBranchEventArgs);
                UpdateBudget();
            }
        }
        #endregion

        #region Budget

        private DOFinAccountBudget _budget;
        public static readonly PropertyChangedEventArgs _budgetEventArgs = ObservableHelper.CreateArgs<FinSingleAccountBudgetViewModel>(x => x.Budget);


        public DOFinAccountBudget Budget
        {
            get { return _budget; }
            set
            {
                if (_budget == value) return;
                _budget = value;

                // Decimal precision is applied on every assignment of a non-null budget, so
                // budgets from both GetAccountBudget and CreateAccountBudget get it. Null is
                // stored unchanged.
                if (_budget != null)
                {
                    if (CurrentApplicationSettingContext.Financials_BudgetsNoDecimals)
                    {
                        _budget.NumberOfStandardDecimals = 0;
                    }
                    else
                    {
                        _budget.NumberOfStandardDecimals = CurrentApplicationSettingContext.System_DecimalPlaces;
                    }
                }
               
                NotifyPropertyChanged(_budgetEventArgs);
            }
        }
        #endregion

        #region Period1

        private string _period1;

        public static readonly PropertyChangedEventArgs _period1EventArgs = ObservableHelper.CreateArgs<FinSingleAccountBudgetViewModel>(x => x.Period1);
        public string Period1
        {
            get
            {
                // Period captions fill themselves on first read: PeriodN shows the month N-1
                // months after the financial year start. With a start month of 7, Period1 is July,
                // Period6 December and Period7 January. A blank value assigned later is replaced
                // by the default on the next read.
                if (string.IsNullOrWhiteSpace(_period1))
                {
                    Period1 = GetMonthName(1);
                }
                return _period1;
            }
            set
            {
                if (_period1 == value) return;
                _period1 = value;
                NotifyPropertyChanged(_period1EventArgs);
            }
        }
        #endregion

        #region Period2

        private string _period2;

        public static readonly PropertyChangedEventArgs _period2EventArgs = ObservableHelper.CreateArgs<FinSingleAccountBudgetViewModel>(x => x.Period2);
        public string Period2
        {
            get
            {
                if (string.IsNullOrWhiteSpace(_period2))
                {
                    // Same pattern as Period1, offset by one month from the financial year start.
                    Period2 = GetMonthName(2);
                }
                return _period2;
            }
            set
            {
                if (_period2 == value) return;
                _period2 = value;
                NotifyPropertyChanged(_period2EventArgs);
            }
        }

        #endregion

        #region Period3

        private string _period3;

        public static readonly PropertyChangedEventArgs _period3EventArgs = ObservableHelper.CreateArgs<FinSingleAccountBudgetViewModel>(x => x.Period3);
        public string Period3
        {
            get
            {
                if (string.IsNullOrWhiteSpace(_period3))
                {
                    Period3 = GetMonthName(3);
                }
                return _period3;
            }
            set
            {
                if (_period3 == value) return;
                _period3 = value;
                NotifyPropertyChanged(_period3EventArgs);
            }
        }
        #endregion

        #region Period4

        private string _period4;

        public static readonly PropertyChangedEventArgs _period4EventArgs = ObservableHelper.CreateArgs<FinSingleAccountBudgetViewModel>(x => x.Period4);
        public string Period4
        {
            get
            {
                if (string.IsNullOrWhiteSpace(_period4))
                {
                    Period4 = GetMonthName(4);
                }
                return _period4;
            }
            set
            {
                if (_period4 == value) return;
                _period4 = value;
                NotifyPropertyChanged(_period4EventArgs);
            }
        }
        #endregion

        #region Period5

        private string _period5;

        public static readonly PropertyChangedEventArgs _period5EventArgs = ObservableHelper.CreateArgs<FinSingleAccountBudgetViewModel>(x => x.Period5);
        public string Period5
        {
            get
            {
                if (string.IsNullOrWhiteSpace(_period5))
                {
                    Period5 = GetMonthName(5);
                }
                return _period5;
            }
            set
            {
                if (_period5 == value) return;
                _period5 = value;
                NotifyPropertyChanged(_period5EventArgs);
            }
        }
        #endregion

        #region Period6

        private string _period6;

        public static readonly PropertyChangedEventArgs _period6EventArgs = ObservableHelper.CreateArgs<FinSingleAccountBudgetViewModel>(x => x.Period6);
        public string Period6
        {
            get
            {
                if (string.IsNullOrWhiteSpace(_period6))
                {
                    Period6 = GetMonthName(6);
                }
                return _period6;
            }
            set
            {
                if (_period6 == value) return;
                _period6 = value;
                NotifyPropertyChanged(_period6EventArgs);
            }
        }
        #endregion

        #region Period7

        private string _period7;

        public static readonly PropertyChangedEventArgs _period7EventArgs = ObservableHelper.CreateArgs<FinSingleAccountBudgetViewModel>(x => x.Period7);
        public string Period7
        {
            get
            {
                if (string.IsNullOrWhiteSpace(_period7))
                {
                    // With a start month of 7, this is the first period that falls in the
                    // following calendar year, though only the month name is shown.
                    Period7 = GetMonthName(7);
                }
                return _period7;
            }
            set
            {
                if (_period7 == value) return;
                _period7 = value;
                NotifyPropertyChanged(_period7EventArgs);
            }
        }
        #endregion

        #region Period8

        private string _period8;

        public static readonly PropertyChangedEventArgs _period8EventArgs = ObservableHelper.CreateArgs<FinSingleAccountBudgetViewModel>(x => x.Period8);
        public string Period8
        {
            get
            {
                if (string.IsNullOrWhiteSpace(_period8))
                {
                    Period8 = GetMonthName(8);
                }
                return _period8;
            }
            set
            {
                if (_period8 == value) return;
                _period8 = value;
                NotifyPropertyChanged(_period8EventArgs);
            }
        }
        #endregion

        #region Period9

        private string _period9;

        public static readonly PropertyChangedEventArgs _period9EventArgs = ObservableHelper.CreateArgs<FinSingleAccountBudgetViewModel>(x => x.Period9);
        public string Period9
        {
            get
            {
                if (string.IsNullOrWhiteSpace(_period9))
                {
                    Period9 = GetMonthName(9);
                }
                return _period9;
            }
            set
            {
                if (_period9 == value) return;
                _period9 = value;
                NotifyPropertyChanged(_period9EventArgs);
            }
        }
        #endregion

        #region Period10

        private string _period10;

        public static readonly PropertyChangedEventArgs _period10EventArgs = ObservableHelper.CreateArgs<FinSingleAccountBudgetViewModel>(x => x.Period10);
        public string Period10
        {
            get
            {
                if (string.IsNullOrWhiteSpace(_period10))
                {
                    Period10 = GetMonthName(10);
                }
                return _period10;
            }
            set
            {
                if (_period10 == value) return;
                _period10 = value;
                NotifyPropertyChanged(_period10EventArgs);
            }
        }
        #endregion

        #region Period11

        private string _period11;

        public static readonly PropertyChangedEventArgs _period11EventArgs = ObservableHelper.CreateArgs<FinSingleAccountBudgetViewModel>(x => x.Period11);
        public string Period11
        {
            get
            {
                if (string.IsNullOrWhiteSpace(_period11))
                {
                    Period11 = GetMonthName(11);
                }
                return _period11;
            }
            set
            {
                if (_period11 == value) return;
                _period11 = value;
                NotifyPropertyChanged(_period11EventArgs);
            }
        }
        #endregion Period11

        #region Period12

        private string _period12;

        public static readonly PropertyChangedEventArgs _period12EventArgs = ObservableHelper.CreateArgs<FinSingleAccountBudgetViewModel>(x => x.Period12);
        public string Period12
        {
            get
            {
                if (string.IsNullOrWhiteSpace(_period12))
                {
                    // The last caption is the month before the start month, for example June when
                    // the year starts in month 7, which closes the twelve-period cycle.
                    Period12 = GetMonthName(12);
                }
                return _period12;
            }
            set
            {
                if (_period12 == value) return;
                _period12 = value;
                NotifyPropertyChanged(_period12EventArgs);
            }
        }
        #endregion

        #region Can Edit Budget
        /// <summary>
        /// Plain flag with no default logic; it stays false until something assigns it.
        /// </summary>
        private bool _canEditBudget;
        public static readonly PropertyChangedEventArgs _canEditBudgetEventArgs = ObservableHelper.CreateArgs<FinSingleAccountBudgetViewModel>(x => x.CanEditBudget);

        public bool CanEditBudget
        {
            get { return _canEditBudget; }
            set
            {
                if (_canEditBudget == value) return;
                _canEditBudget = value;
                NotifyPropertyChanged(_canEditBudgetEventArgs);

            }
        }
        #endregion

        #region Budget Mask Format

        /// <summary>
        /// Holds the format string chosen in the constructor from the no-decimals setting.
        /// </summary>
        private string _budgetMaskFormat;

        public static readonly PropertyChangedEventArgs _budgetMaskFormatEventArgs =
           ObservableHelper.CreateArgs<FinSingleAccountBudgetViewModel>(x => x.BudgetMaskFormat);

        public string BudgetMaskFormat
        {
            get { return _budgetMaskFormat; }
            set
            {
                if (_budgetMaskFormat == value) return;
                _budgetMaskFormat = value;
                NotifyPropertyChanged(_budgetMaskFormatEventArgs);
            }
        }

        #endregion
        #endregion

        #region Methods

        #region UpdateSelectedBudget
        /// <summary>
        /// Loads the budget for the selected year, budget type, branch and account,
        /// or creates a new one if none exists
        /// </summary>
        private void UpdateBudget()
        {
            // Stays null when AccountGL is null, so the final assignment then clears Budget.
            DOFinAccountBudget budget = null;
            if (AccountGL != null)
            {
                if (AccountGL.AccountID != 0)//Exclude case of Parent group
                {
                    // The period date is the first day of the financial year's start month within
                    // SelectedYear; for SelectedYear Y and a start month of 4 it is 1 April of Y.
                    // Reading SelectedYear and SelectedBudgetType here may fill their defaults,
                    // and SelectedBranch may be the "All" entry.
                    budget = CurrentClientHelper.ClientFinancial.GetAccountBudget(new DateTime(SelectedYear, CurrentApplicationSettingContext.System_FinancialYear.Month, 1), SelectedBudgetType, SelectedBranch, AccountGL.AccountID);
                }

                // Reached for AccountID 0 and whenever no stored budget exists. The create call
                // receives the whole AccountGL object rather than only its ID.
                if (budget == null)
                    budget = CurrentClientHelper.ClientFinancial.CreateAccountBudget(new DateTime(SelectedYear, CurrentApplicationSettingContext.System_FinancialYear.Month, 1), SelectedBudgetType, SelectedBranch, AccountGL);

            }
            // Assigned through the property so decimal places are applied and bindings are
            // notified.
            Budget = budget;
        }

        #endregion
        #region GetMonthName

        /// <summary>
        /// Adds month-1 months to System_FinancialYear and keeps only the month, so crossing into
        /// the next year is harmless: a start of month 10 with month 4 gives 10+3 = 13, which is
        /// January. Names come from the current culture.
        /// </summary>
        private string GetMonthName(int month)
        {
            // Reads settings from ClientSecurity each call, whereas UpdateBudget takes the start
            // month from CurrentApplicationSettingContext.
            DOApplicationSettingContext settings = CurrentClientHelper.ClientSecurity.GetApplicationSettingsContext();
            DateTime newDate = settings.System_FinancialYear;
            newDate = newDate.AddMonths(month - 1);
            return CultureInfo.CurrentCulture.DateTimeFormat.GetMonthName(newDate.Month);
        }

        #endregion

        #endregion


    }
}
