/*
 * Shows one general-ledger account's balances for three consecutive financial years, filtered by
 * branch, as a bindable view model. The constructor fixes the account and derives PreviousYear,
 * CurrentYear and NextYear from the application's financial-year setting. The period and
 * year-label properties build their display text lazily from those dates. Balances are fetched by
 * GetBalances, which runs only from the SelectedBranch setter. So nothing loads until the branch
 * list is first read and its inserted all-branches entry becomes the selection, or until a branch
 * is chosen later. Every property raises change notification through cached static event-argument
 * instances.
 */
#region Using directives
using System;
using System.ComponentModel;
using System.ComponentModel.Composition;
using System.Linq;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Windows;
using Cinch;
using MEFedMVVM.ViewModelLocator;
using System.Windows.Controls;
using Infusion.DataObjects;
using Infusion.DataObjects.Financials;
using Infusion.CommonUtilities;
using Infusion.BusinessUtilities;
using System.Windows.Markup;

#endregion

namespace Infusion.ViewModels
{
    /// <summary>
    /// Exported to the view-model locator under this name. The NonShared creation policy makes MEF
    /// build a fresh instance for each import rather than sharing one, so each account view keeps
    /// its own branch selection and balances.
    /// </summary>
    [ExportViewModel("FinAccountBalancesViewModel", true)]
    [PartCreationPolicy(CreationPolicy.NonShared)]
    public class FinAccountBalancesViewModel : InfEditableValidatingViewModelBase
    {
        #region Constructors
        /// <summary>
        /// Takes the account to show. Balances are not fetched here, because GetBalances needs a
        /// selected branch, and that is only set when Branches is first read or a branch is chosen.
        /// </summary>
        public FinAccountBalancesViewModel(DOFinAccountGL account)
        {
            AccountGL    = account;
            // The financial year start comes from application settings. If it is a day in month M
            // of year N, PreviousYear falls in month M of N-1 and NextYear in month M of N+1.
            // AddYears keeps the month and day, except that 29 February becomes 28 February in a
            // non-leap target year.
            CurrentYear  = CurrentApplicationSettingContext.System_FinancialYear;
            PreviousYear = CurrentYear.AddYears(-1);
            NextYear     = CurrentYear.AddYears(1);
        }
        #endregion

        #region Properties
        /// <summary>
        /// Null until the first read of AccountTypes, which fills it once and then keeps returning
        /// that list.
        /// </summary>
        List<DOLookupInternal> _accountTypes;

        public List<DOLookupInternal> AccountTypes 
        {
            get
            {
                if (_accountTypes == null)
                {
                    // Loads the internal financial account-type lookups and keeps every entry
                    // except those whose Description is exactly "None"; String.Equals here is
                    // case-sensitive.
                    _accountTypes = (from x in CurrentClientHelper.ClientLookup.GetLookupInternals((int)LookupInternal.FinAccountType)
                                     where !x.Description.Equals("None")
                                     select x).ToList();
                }

                return _accountTypes;
            }
            set
            {
                // Skips the assignment and the notification when the same value by == is set
                // again, so rebinding an unchanged list raises no event; the other setters follow
                // the same rule.
                if (_accountTypes == value) return;

                _accountTypes = value;
                NotifyPropertyChanged(_accountTypesEventArgs);
            }
        }
        /// <summary>
        /// Cached event args, reused for every notification of this property instead of building a
        /// new instance per change.
        /// </summary>
        public static readonly PropertyChangedEventArgs _accountTypesEventArgs = ObservableHelper.CreateArgs<FinAccountViewModel>(x => x.AccountTypes);

        DOFinAccountGL _accountGL;

        /// <summary>
        /// The account whose balances are shown. GetBalances only queries when this is non-null and
        /// has a non-zero AccountID.
        /// </summary>
        public DOFinAccountGL AccountGL
        {
            get { return _accountGL; }
            set
            {
                if (_accountGL == value) return;

                _accountGL = value;
                NotifyPropertyChanged(_accountGLEventArgs);
            }
        }
        public static readonly PropertyChangedEventArgs _accountGLEventArgs = ObservableHelper.CreateArgs<FinAccountViewModel>(x => x.AccountGL);

        AddRangeObservableCollection<DOLookupExternal> _branches;

        public AddRangeObservableCollection<DOLookupExternal> Branches 
        {
            get
            {
                if (_branches == null)
                {
                    // On first read, builds the list from the cached branch lookups. Later reads
                    // return this same collection.
                    _branches = new AddRangeObservableCollection<DOLookupExternal>(CurrentClientHelper.ClientLookup.GetLookupExternalsCached((LookupExternal)LookupExternal.Branch, false));

                    // Creates an extra branch-type lookup that is not one of the loaded branches
                    // and relabels it as the all-branches choice. Whatever LookupID it carries is
                    // what GetBalances sends when it is selected.
                    var all = CurrentClientHelper.ClientLookup.CreateLookupExternal((LookupExternal)LookupExternal.Branch);
                    
                    all.Description = "** All **";
                    // Inserted at index 0 so the all-branches entry is listed first and is the one
                    // selected below.
                    _branches.Insert(0, all);
                    // This goes through the SelectedBranch setter, so the first read of Branches
                    // also triggers the initial GetBalances call and its notifications, all from
                    // inside this getter.
                    SelectedBranch = _branches[0];
                }

                return _branches;
            }
            set
            {
                if (_branches == value) return;

                // Replacing the list does not touch SelectedBranch, which may then point at an
                // item that is no longer in Branches.
                _branches = value;
                NotifyPropertyChanged(_branchesEventArgs);
            }
        }
        public static readonly PropertyChangedEventArgs _branchesEventArgs = ObservableHelper.CreateArgs<FinAccountBalancesViewModel>(x => x.Branches);

        DOLookupExternal _selectedBranch;

        /// <summary>
        /// The branch filter for the balances; changing it is the only path that reloads them.
        /// </summary>
        public DOLookupExternal SelectedBranch
        {
            get { return _selectedBranch; }
            set
            {
                if (_selectedBranch == value) return;

                // The field must be assigned before GetBalances runs, because GetBalances reads
                // SelectedBranch.LookupID. The three balance properties update and notify before
                // SelectedBranch itself is announced.
                _selectedBranch = value;

                GetBalances();
                NotifyPropertyChanged(_selectedBranchEventArgs);
            }
        }
        public static readonly PropertyChangedEventArgs _selectedBranchEventArgs = ObservableHelper.CreateArgs<FinAccountBalancesViewModel>(x => x.SelectedBranch);

        #region Periods

        /// <summary>
        /// Each PeriodN holds the localized name of month N of the financial year, counted from
        /// CurrentYear, and is computed on first read.
        /// </summary>
        string _period1;

        public string Period1
        {
            get 
            {
                // A null or blank value triggers the computation. Assigning through the property
                // rather than the field raises PropertyChanged from inside the getter on that
                // first read. After that, the name is kept even if CurrentYear changes.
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
        public static readonly PropertyChangedEventArgs _period1EventArgs = ObservableHelper.CreateArgs<FinSingleAccountBudgetViewModel>(x => x.Period1);

        string _period2;

        public string Period2
        {
            get 
            {
                if (string.IsNullOrWhiteSpace(_period2))
                {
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
        public static readonly PropertyChangedEventArgs _period2EventArgs = ObservableHelper.CreateArgs<FinSingleAccountBudgetViewModel>(x => x.Period2);

        string _period3;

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
        public static readonly PropertyChangedEventArgs _period3EventArgs = ObservableHelper.CreateArgs<FinSingleAccountBudgetViewModel>(x => x.Period3);

        string _period4;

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
        public static readonly PropertyChangedEventArgs _period4EventArgs = ObservableHelper.CreateArgs<FinSingleAccountBudgetViewModel>(x => x.Period4);

        string _period5;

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
        public static readonly PropertyChangedEventArgs _period5EventArgs = ObservableHelper.CreateArgs<FinSingleAccountBudgetViewModel>(x => x.Period5);

        string _period6;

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
        public static readonly PropertyChangedEventArgs _period6EventArgs = ObservableHelper.CreateArgs<FinSingleAccountBudgetViewModel>(x => x.Period6);

        string _period7;

        public string Period7
        {
            get 
            {
                if (string.IsNullOrWhiteSpace(_period7))
                {
                    // Period 7 is CurrentYear plus six months. With a July start this wraps into
                    // the next calendar year and gives January.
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
        public static readonly PropertyChangedEventArgs _period7EventArgs = ObservableHelper.CreateArgs<FinSingleAccountBudgetViewModel>(x => x.Period7);

        string _period8;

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
        public static readonly PropertyChangedEventArgs _period8EventArgs = ObservableHelper.CreateArgs<FinSingleAccountBudgetViewModel>(x => x.Period8);

        string _period9;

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
        public static readonly PropertyChangedEventArgs _period9EventArgs = ObservableHelper.CreateArgs<FinSingleAccountBudgetViewModel>(x => x.Period9);

        string _period10;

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
        public static readonly PropertyChangedEventArgs _period10EventArgs = ObservableHelper.CreateArgs<FinSingleAccountBudgetViewModel>(x => x.Period10);

        string _period11;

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
        public static readonly PropertyChangedEventArgs _period11EventArgs = ObservableHelper.CreateArgs<FinSingleAccountBudgetViewModel>(x => x.Period11);

        string _period12;

        public string Period12
        {
            get 
            {
                if (string.IsNullOrWhiteSpace(_period12))
                {
                    // Period 12 is CurrentYear plus eleven months, the month before the financial
                    // year starts. With a March start this gives February.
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
        public static readonly PropertyChangedEventArgs _period12EventArgs = ObservableHelper.CreateArgs<FinSingleAccountBudgetViewModel>(x => x.Period12);

        #endregion

        DateTime _previousYear;

        /// <summary>
        /// The start date of the previous financial year, passed unchanged to the balance lookup.
        /// Only its Year part is used in the labels.
        /// </summary>
        public DateTime PreviousYear
        {
            get { return _previousYear; }
            set
            {
                if (_previousYear == value) return;

                _previousYear = value;
                NotifyPropertyChanged(_previousYearEventArgs);
            }
        }
        public static readonly PropertyChangedEventArgs _previousYearEventArgs = ObservableHelper.CreateArgs<FinAccountBalancesViewModel>(x => x.PreviousYear);

        DateTime _currentYear;

        /// <summary>
        /// Anchor for month names, year labels and the current-year balance. Setting it later does
        /// not refresh cached PeriodN or YearN text and does not reload balances.
        /// </summary>
        public DateTime CurrentYear
        {
            get { return _currentYear; }
            set
            {
                if (_currentYear == value) return;

                _currentYear = value;
                NotifyPropertyChanged(_currentYearEventArgs);
            }
        }
        public static readonly PropertyChangedEventArgs _currentYearEventArgs = ObservableHelper.CreateArgs<FinAccountBalancesViewModel>(x => x.CurrentYear);

        DateTime _nextYear;

        /// <summary>
        /// One year after CurrentYear. Year2 and Year3 read it, and it is passed as the date for
        /// the next-year balance.
        /// </summary>
        public DateTime NextYear
        {
            get { return _nextYear; }
            set
            {
                if (_nextYear == value) return;

                _nextYear = value;
                NotifyPropertyChanged(_nextYearEventArgs);
            }
        }
        public static readonly PropertyChangedEventArgs _nextYearEventArgs = ObservableHelper.CreateArgs<FinAccountBalancesViewModel>(x => x.NextYear);

        /// <summary>
        /// Label for the previous financial year, made from the two calendar years it spans.
        /// </summary>
        string _year1;

        public string Year1
        {
            get 
            {
                if (string.IsNullOrWhiteSpace(_year1))
                {
                    // With CurrentYear.Year = N this gives "(N-1)/N". It is assigned to the field
                    // directly, so unlike the period getters, building the label raises no
                    // notification.
                    _year1 = string.Format("{0}/{1}", PreviousYear.Year.ToString(), CurrentYear.Year.ToString());
                }
                
                return _year1; 
            }
            set
            {
                if (_year1 == value) return;

                _year1 = value;
                NotifyPropertyChanged(_year1EventArgs);
            }
        }
        public static readonly PropertyChangedEventArgs _year1EventArgs = ObservableHelper.CreateArgs<FinAccountBalancesViewModel>(x => x.Year1);

        string _year2;

        public string Year2
        {
            get
            {
                if (string.IsNullOrWhiteSpace(_year2))
                {
                    // Spans the current financial year: with CurrentYear.Year = N the label reads
                    // "N/(N+1)".
                    _year2 = string.Format("{0}/{1}", CurrentYear.Year.ToString(), NextYear.Year.ToString());
                }

                return _year2;
            }
            set
            {
                if (_year2 == value) return;

                _year2 = value;
                NotifyPropertyChanged(_year2EventArgs);
            }
        }
        public static readonly PropertyChangedEventArgs _year2EventArgs = ObservableHelper.CreateArgs<FinAccountBalancesViewModel>(x => x.Year2);

        string _year3;

        public string Year3
        {
            get
            {
                if (string.IsNullOrWhiteSpace(_year3))
                {
                    // NextYear plus one more year supplies the end, so with CurrentYear.Year = N
                    // the label reads "(N+1)/(N+2)".
                    _year3 = string.Format("{0}/{1}", NextYear.Year.ToString(), NextYear.AddYears(1).Year.ToString());
                }

                return _year3;
            }
            set
            {
                if (_year3 == value) return;

                _year3 = value;
                NotifyPropertyChanged(_year3EventArgs);
            }
        }
        public static readonly PropertyChangedEventArgs _year3EventArgs = ObservableHelper.CreateArgs<FinAccountBalancesViewModel>(x => x.Year3);


        /// <summary>
        /// Balance for PreviousYear. It stays null until GetBalances has run with a valid account
        /// and branch.
        /// </summary>
        DOFinAccountBalance _accountBalancePreviousYear;

        public DOFinAccountBalance AccountBalancePreviousYear
        {
            get { return _accountBalancePreviousYear; }
            set
            {
                if (_accountBalancePreviousYear == value) return;

                _accountBalancePreviousYear = value;
                NotifyPropertyChanged(_accountBalancePreviousYearEventArgs);
            }
        }
        public static readonly PropertyChangedEventArgs _accountBalancePreviousYearEventArgs = ObservableHelper.CreateArgs<FinAccountBalancesViewModel>(x => x.AccountBalancePreviousYear);

        DOFinAccountBalance _accountBalanceCurrentYear;

        /// <summary>
        /// Balance for CurrentYear, loaded by the same GetBalances call as the other two years.
        /// </summary>
        public DOFinAccountBalance AccountBalanceCurrentYear
        {
            get { return _accountBalanceCurrentYear; }
            set
            {
                if (_accountBalanceCurrentYear == value) return;

                _accountBalanceCurrentYear = value;
                NotifyPropertyChanged(_accountBalanceCurrentYearEventArgs);
            }
        }
        public static readonly PropertyChangedEventArgs _accountBalanceCurrentYearEventArgs = ObservableHelper.CreateArgs<FinAccountBalancesViewModel>(x => x.AccountBalanceCurrentYear);

        DOFinAccountBalance _accountBalanceNextYear;

        /// <summary>
        /// Balance for NextYear, loaded with NextYear's full date as the year argument.
        /// </summary>
        public DOFinAccountBalance AccountBalanceNextYear
        {
            get { return _accountBalanceNextYear; }
            set
            {
                if (_accountBalanceNextYear == value) return;

                _accountBalanceNextYear = value;
                NotifyPropertyChanged(_accountBalanceNextYearEventArgs);
            }
        }
        public static readonly PropertyChangedEventArgs _accountBalanceNextYearEventArgs = ObservableHelper.CreateArgs<FinAccountBalancesViewModel>(x => x.AccountBalanceNextYear);

        #endregion

        #region Private Helpers

        /// <summary>
        /// Turns a 1-based period number into a month name by shifting CurrentYear forward by month
        /// - 1 months and asking the current culture for that calendar month's full name. For
        /// example, with a September start, period 1 gives September and period 5 gives January.
        /// Numbers above 12 wrap, so 13 gives the same name as 1.
        /// </summary>
        private string GetMonthName(int month)
        {
            var date = CurrentYear.AddMonths(month - 1);
            return System.Globalization.CultureInfo.CurrentCulture.DateTimeFormat.GetMonthName(date.Month);
        }

        /// <summary>
        /// Reloads all three year balances for the current account and selected branch.
        /// SelectedBranch's setter is its only caller.
        /// </summary>
        private void GetBalances()
        {
            // Does nothing unless both an account with a non-zero ID and a branch are set. In that
            // case the balance properties keep their old values instead of being cleared, so
            // setting a null branch leaves the previous branch's figures in place.
            if (AccountGL != null && SelectedBranch != null && AccountGL.AccountID != 0)
            {
                // Three separate lookups with the same account and branch ID, differing only in
                // the year date passed. Each assignment raises its own notification when the
                // returned object differs from the one held.
                AccountBalancePreviousYear  = CurrentClientHelper.ClientFinancial.GetAccountBalanceByYear(_accountGL.AccountID, SelectedBranch.LookupID, PreviousYear);
                AccountBalanceCurrentYear   = CurrentClientHelper.ClientFinancial.GetAccountBalanceByYear(_accountGL.AccountID, SelectedBranch.LookupID, CurrentYear);
                AccountBalanceNextYear      = CurrentClientHelper.ClientFinancial.GetAccountBalanceByYear(_accountGL.AccountID, SelectedBranch.LookupID, NextYear);
            }
        }
        #endregion
    }
}
