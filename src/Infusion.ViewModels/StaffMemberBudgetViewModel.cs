/*
 * Holds one staff member's budget for the financial year and supplies what the budget screen shows
 * around it: twelve month column headers, a label naming the year, and a numeric mask. Setting
 * CurrentStaffMember to a non-null value fetches the stored budget, or creates one through the
 * client proxy, and assigns it to Budget. The Budget setter then fixes the budget's decimal places
 * from application settings before notifying. The headers, label and year are computed on first
 * read and cached through their own setters, so that first read also raises PropertyChanged. Every
 * setter returns early on an unchanged value, so repeated assignments raise no notification.
 */
using System;
using System.ComponentModel;
using System.Globalization;
using System.Linq.Expressions;
using System.Windows.Threading;
using Cinch;
using Infusion.BFProxy;
using Infusion.DataObjects.Helpers;
using Infusion.DataObjects.Staff;
using Infusion.DataObjects.Transient;

namespace Infusion.ViewModels
{
    public class StaffMemberBudgetViewModel : InfViewModelBase
    {
        private DOStaffMemberBudget _budget;
        /// <summary>
        /// Each property has a static event-args instance built once per class from a lambda naming
        /// the property, and its setter reuses that instance, so the property name is written in
        /// one place only.
        /// </summary>
        public static readonly PropertyChangedEventArgs _budgetEventArgs = ObservableHelper.CreateArgs<StaffMemberBudgetViewModel>(x => x.Budget);
        private DOStaffMember _currentStaffMember;
        public static readonly PropertyChangedEventArgs currentStaffMemberEventArgs = InfObservableHelper.CreateArgs<StaffMemberBudgetViewModel>(x => x.CurrentStaffMember);

        private string _budgetLabel;
        public static readonly PropertyChangedEventArgs _budgetLabelEventArgs = ObservableHelper.CreateArgs<StaffMemberBudgetViewModel>(x => x.BudgetLabel);
        private int _selectedYear;
        public static readonly PropertyChangedEventArgs _selectedYearEventArgs = ObservableHelper.CreateArgs<StaffMemberBudgetViewModel>(x => x.SelectedYear);
        private string _budgetMaskFormat;
        public static readonly PropertyChangedEventArgs _budgetMaskFormatEventArgs = ObservableHelper.CreateArgs<StaffMemberBudgetViewModel>(x => x.BudgetMaskFormat);
        private string _period1;
        public static readonly PropertyChangedEventArgs _period1EventArgs = ObservableHelper.CreateArgs<StaffMemberBudgetViewModel>(x => x.Period1);
        private string _period2;
        public static readonly PropertyChangedEventArgs _period2EventArgs = ObservableHelper.CreateArgs<StaffMemberBudgetViewModel>(x => x.Period2);
        private string _period3;
        public static readonly PropertyChangedEventArgs _period3EventArgs = ObservableHelper.CreateArgs<StaffMemberBudgetViewModel>(x => x.Period3);
        private string _period4;
        public static readonly PropertyChangedEventArgs _period4EventArgs = ObservableHelper.CreateArgs<StaffMemberBudgetViewModel>(x => x.Period4);
        private string _period5;
        public static readonly PropertyChangedEventArgs _period5EventArgs = ObservableHelper.CreateArgs<StaffMemberBudgetViewModel>(x => x.Period5);
        private string _period6;
        public static readonly PropertyChangedEventArgs _period6EventArgs = ObservableHelper.CreateArgs<StaffMemberBudgetViewModel>(x => x.Period6);
        private string _period7;
        public static readonly PropertyChangedEventArgs _period7EventArgs = ObservableHelper.CreateArgs<StaffMemberBudgetViewModel>(x => x.Period7);
        private string _period8;
        public static readonly PropertyChangedEventArgs _period8EventArgs = ObservableHelper.CreateArgs<StaffMemberBudgetViewModel>(x => x.Period8);
        private string _period9;
        public static readonly PropertyChangedEventArgs _period9EventArgs = ObservableHelper.CreateArgs<StaffMemberBudgetViewModel>(x => x.Period9);
        private string _period10;
        public static readonly PropertyChangedEventArgs _period10EventArgs = ObservableHelper.CreateArgs<StaffMemberBudgetViewModel>(x => x.Period10); 
        private string _period11;
        public static readonly PropertyChangedEventArgs _period11EventArgs = ObservableHelper.CreateArgs<StaffMemberBudgetViewModel>(x => x.Period11);
        private string _period12;
        public static readonly PropertyChangedEventArgs _period12EventArgs = ObservableHelper.CreateArgs<StaffMemberBudgetViewModel>(x => x.Period12);

        /// <summary>
        /// The mask chosen here follows the same setting that the Budget setter uses for
        /// NumberOfStandardDecimals, so the displayed format and the stored precision agree.
        /// </summary>
        public StaffMemberBudgetViewModel()
        {
            // "n0" is the standard .NET numeric format with group separators and no decimals;
            // otherwise the application's own numeric mask is used.
            if (CurrentApplicationSettingContext.Financials_BudgetsNoDecimals)
                this.BudgetMaskFormat = "n0";
            else
                this.BudgetMaskFormat = CurrentApplicationSettingContext.NumericMask;
        }

        /// <summary>
        /// StaffMemberBudget to bind to, and display.
        /// </summary>
        public DOStaffMemberBudget Budget
        {
            get { return _budget; }
            set
            {
                // Assigning the same budget again returns here, so its decimal places are not
                // re-applied and no notification is raised.
                if (_budget == value) return;
                _budget = value;

                // A null budget skips the decimal adjustment, but the change is still announced so
                // bindings clear.
                if (this._budget != null)
                {
                    // The budget object itself is changed here, so whichever decimal count applies
                    // is written into the instance that was passed in.
                    if (CurrentApplicationSettingContext.Financials_BudgetsNoDecimals)
                    {
                        _budget.NumberOfStandardDecimals = 0;
                    }
                    else
                    {
                        // With decimals allowed, the budget uses the system-wide decimal places
                        // rather than a value of its own.
                        this._budget.NumberOfStandardDecimals = CurrentApplicationSettingContext.System_DecimalPlaces;
                    }
                }
                NotifyPropertyChanged(_budgetEventArgs);
            }
        }
        public DOStaffMember CurrentStaffMember
        {
            get { return _currentStaffMember; }
            set
            {
                if (_currentStaffMember == value) return;
                _currentStaffMember = value;

                // Setting the staff member to null leaves Budget holding whatever it held before.
                if (_currentStaffMember != null)
                {
                    // UpdateBudget reads CurrentStaffMember, so the field has to be assigned
                    // first. The Budget notification is therefore raised before the
                    // CurrentStaffMember notification.
                    Budget = UpdateBudget();
                }

                NotifyPropertyChanged(currentStaffMemberEventArgs);
            }
        }
        public string BudgetLabel
        {
            get
            {
                // The label is built lazily from SelectedYear, which may itself load the year from
                // settings. For example, SelectedYear 2023 gives "These sales budgets are for the
                // 2023/2024 financial year. ". Once set, the text is kept, and changing
                // SelectedYear later does not rebuild it unless BudgetLabel is set to null, empty
                // or whitespace.
                if (String.IsNullOrWhiteSpace(_budgetLabel))
                    BudgetLabel = string.Format("These sales budgets are for the {0}/{1} financial year. ", SelectedYear.ToString(),
                                           (SelectedYear + 1).ToString());
                return _budgetLabel;
            }
            set
            {
                if (_budgetLabel == value) return;
                _budgetLabel = value;
                NotifyPropertyChanged(_budgetLabelEventArgs);
            }
        }

        public int SelectedYear
        {
            get
            {
                // Zero is taken to mean "not loaded yet". The getter then takes the calendar year
                // of the financial year date from the settings context and stores it through the
                // setter, which notifies. An explicitly assigned 0 is replaced the same way on the
                // next read.
                if (_selectedYear == default(int))
                {
                    DOApplicationSettingContext settings;
                    settings = CurrentClientHelper.ClientSecurity.GetApplicationSettingsContext();

                    // Only the Year part of the date is used, so a financial year starting on 1
                    // July 2023 gives 2023.
                    var date = settings.System_FinancialYear;
                    SelectedYear = date.Year;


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

        public string BudgetMaskFormat
        {
            get { return _budgetMaskFormat; }
            set
            {
                if (this._budgetMaskFormat == value) return;
                this._budgetMaskFormat = value;
                
                NotifyPropertyChanged(_budgetMaskFormatEventArgs);
            }
        }

        #region Budget Header properties
        /// <summary>
        /// Period1 to Period12 are the column headers for the twelve months of the financial year,
        /// counted from its starting month. Each one fills itself from GetMonthName on first read
        /// when empty or whitespace, and keeps any value assigned to it.
        /// </summary>
        public string Period1
        {
            get
            {
                if (String.IsNullOrWhiteSpace(_period1))
                {
                    // Assigning through the property, rather than the field, raises the
                    // notification for the freshly computed header.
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

        public string Period2
        {
            get
            {
                if (String.IsNullOrWhiteSpace(_period2))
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

        public string Period3
        {
            get
            {
                if (String.IsNullOrWhiteSpace(_period3))
                {
                    Period3 = GetMonthName(3);
                }
                return _period3;
            }
            set
            {
                if (_period3 == value) return;
                _period3= value;
                NotifyPropertyChanged(_period3EventArgs);
            }
        }

        public string Period4
        {
            get
            {
                if (String.IsNullOrWhiteSpace(_period4))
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

        public string Period5
        {
            get
            {
                if (String.IsNullOrWhiteSpace(_period5))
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

        public string Period6
        {
            get
            {
                if (String.IsNullOrWhiteSpace(_period6))
                {
                    Period6 = GetMonthName(6);
                }
                return _period6;
            }
            set
            {
                if (_period6 == value) return;
                _period6= value;
                NotifyPropertyChanged(_period6EventArgs);
            }
        }

        public string Period7
        {
            get
            {
                if (String.IsNullOrWhiteSpace(_period7))
                {
                    Period7 = GetMonthName(7);
                }
                return _period7;
            }
            set
            {
                if (_period7 == value) return;
                _period7= value;
                NotifyPropertyChanged(_period7EventArgs);
            }
        }

        public string Period8
        {
            get
            {
                if (String.IsNullOrWhiteSpace(_period8))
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

        public string Period9
        {
            get
            {
                if (String.IsNullOrWhiteSpace(_period9))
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

        public string Period10
        {
            get
            {
                if (String.IsNullOrWhiteSpace(_period10))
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

        public string Period11
        {
            get
            {
                if (String.IsNullOrWhiteSpace(_period11))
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

        public string Period12
        {
            get
            {
                if (String.IsNullOrWhiteSpace(_period12))
                {
                    // The last header is the month just before the financial year's start month,
                    // eleven months after it.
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
       
        /// <summary>
        /// Maps a 1-based position in the financial year to a localized month name. It fetches the
        /// settings context on every call, so the first read of all twelve headers makes twelve
        /// fetches.
        /// </summary>
        private string GetMonthName(int month)
        {
            DOApplicationSettingContext settings;
            settings = CurrentClientHelper.ClientSecurity.GetApplicationSettingsContext();
            DateTime date = settings.System_FinancialYear;
            // AddMonths carries into the next year. With a start of July, month 1 gives July and
            // month 7 gives January; only the month number is used afterwards, so the year plays
            // no part in the result.
            date = date.AddMonths(month-1);
            // The name comes from the current culture's full month names, so the headers follow
            // the user's UI language.
            return CultureInfo.CurrentCulture.DateTimeFormat.GetMonthName(date.Month);
        }

        /// <summary>
        /// Returns the staff member's budget for the financial year in
        /// CurrentApplicationSettingContext. A stored budget is looked up first, and a new one is
        /// created when none is found. Only a null CurrentStaffMember skips both calls and yields
        /// null.
        /// </summary>
        private DOStaffMemberBudget UpdateBudget()
        {
            DOStaffMemberBudget budget = null;
            if (CurrentStaffMember != null)
            {
                // A StaffMemberID of 0 skips the lookup and goes straight to creating a budget
                // with that ID.
                if (CurrentStaffMember.StaffMemberID != 0)
                {
                    budget = CurrentClientHelper.ClientStaff.GetStaffMemberBudget(CurrentApplicationSettingContext.System_FinancialYear, CurrentStaffMember.StaffMemberID);
                }
                // This check also covers a lookup that ran but returned nothing, so an existing
                // member without a saved budget still gets one created.
                if (budget == null)
                {
                    budget = CurrentClientHelper.ClientStaff.CreateStaffMemberBudget(CurrentApplicationSettingContext.System_FinancialYear, CurrentStaffMember.StaffMemberID);
                }
            }
            return budget;
        }
    }
}
