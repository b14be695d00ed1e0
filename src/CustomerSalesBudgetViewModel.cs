/*
 * Backs a customer sales budget screen. Setting CurrentCustomer to a non-null customer loads that
 * customer's budget for the financial year in CurrentApplicationSettingContext, or creates one
 * when none comes back, and assigns it to Budget. The Budget setter then sets the budget's
 * standard decimal count from the same no-decimals setting the constructor uses to pick
 * BudgetMaskFormat. SelectedYear, BudgetLabel and Period1 to Period12 are filled lazily on first
 * read from the financial-year date in the client security settings context. Each property raises
 * its change notification with a static PropertyChangedEventArgs instance, so no new args object
 * is made per change.
 */
using System.ComponentModel;
using System.Globalization;
using System.Windows;
using Cinch;
using Infusion.DataObjects.Customers;
using Infusion.DataObjects.Helpers;

namespace Infusion.ViewModels
{
    public class CustomerSalesBudgetViewModel : InfViewModelBase
    {
        #region Constructor
        /// <summary>
        /// BudgetMaskFormat is chosen once here and is not re-read later, so a change to the
        /// no-decimals setting after construction does not update the mask.
        /// </summary>
        public CustomerSalesBudgetViewModel()
        {
            if (CurrentApplicationSettingContext.Financials_BudgetsNoDecimals)
            {
                // "n0" is the standard .NET numeric format for a grouped number with no decimal
                // places. It matches the zero NumberOfStandardDecimals the Budget setter applies
                // under the same setting.
                BudgetMaskFormat = "n0";
            }
            else
            {
                BudgetMaskFormat = CurrentApplicationSettingContext.NumericMask;
            }
        }

        #endregion

        #region Josn_Properties

        #region Budget
        private DOCustomerBudget _budget;

        public DOCustomerBudget Budget
        {
            get => _budget;
            set
            {
                // Assigning the budget that is already held returns here, so the decimal count is
                // not reapplied and no notification is raised.
                if (_budget == value) return;
                _budget = value;

                // A null budget is stored and still notified, so bound views see it cleared, but
                // the decimal setup is skipped.
                if (_budget != null)
                {
                    // The decimal count follows the same setting as BudgetMaskFormat, so stored
                    // precision and displayed mask agree: zero decimals with "n0", otherwise
                    // System_DecimalPlaces.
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

        /// <summary>
        /// Created once for the type and reused by every Budget change notification.
        /// </summary>
        public static readonly PropertyChangedEventArgs _budgetEventArgs = ObservableHelper.CreateArgs<CustomerSalesBudgetViewModel>(x => x.Budget);
        #endregion

        #region CurrentCustomer
        private DOCustomer _currentCustomer;

        public DOCustomer CurrentCustomer
        {
            get => _currentCustomer;
            set
            {
                // Reassigning the same customer does not reload the budget, so repeated sets do
                // not trigger another fetch or create.
                if (_currentCustomer == value)
                {
                    return;
                }
                _currentCustomer = value;
                // Something has changed so update the budget
                if (_currentCustomer != null)
                {
                    // Budget is replaced and notified before CurrentCustomer's own notification,
                    // so listeners reacting to the customer change already see the new budget.
                    // Setting the customer to null skips this step and Budget keeps its previous
                    // value.
                    Budget = UpdateBudget();
                }

                NotifyPropertyChanged(_currentCustomerEventArgs);
            }
        }

        public static readonly PropertyChangedEventArgs _currentCustomerEventArgs = InfObservableHelper.CreateArgs<CustomerSalesBudgetViewModel>(x => x.CurrentCustomer);
        #endregion

        #region BudgetLabel
        private string _budgetLabel;

        public string BudgetLabel
        {
            get
            {
                // The label is built on first read and then kept, because later reads find
                // _budgetLabel non-empty. For example, SelectedYear 2023 gives "These sales
                // budgets are for the 2023/2024 financial year. ". A later change to SelectedYear
                // does not rebuild it.
                if (string.IsNullOrWhiteSpace(_budgetLabel))
                {
                    // Going through the setter rather than the field raises a change notification
                    // from inside the getter on this first read.
                    BudgetLabel = string.Format("These sales budgets are for the {0}/{1} financial year. ", SelectedYear.ToString(), (SelectedYear + 1).ToString());
                }
                return _budgetLabel;
            }
            set
            {
                if (_budgetLabel == value)
                {
                    return;
                }
                _budgetLabel = value;
                NotifyPropertyChanged(_budgetLabelEventArgs);
            }
        }

        public static readonly PropertyChangedEventArgs _budgetLabelEventArgs = ObservableHelper.CreateArgs<CustomerSalesBudgetViewModel>(x => x.BudgetLabel);
        #endregion

        #region SelectedYear
        private int _selectedYear;

        public int SelectedYear
        {
            get
            {
                // Zero marks the year as not yet loaded. The first read stores the year of
                // System_FinancialYear from the client security settings context. Setting 0
                // explicitly makes the next read load it again.
                if (_selectedYear == 0)
                {
                    var settings = CurrentClientHelper.ClientSecurity.GetApplicationSettingsContext();
                    // The setter is used so the loaded year is also notified to bindings.
                    SelectedYear = settings.System_FinancialYear.Year;
                }
                return _selectedYear;
            }
            set
            {
                if (_selectedYear == value)
                {
                    return;
                }
                _selectedYear = value;
                NotifyPropertyChanged(_selectedYearEventArgs);
            }
        }

        public static readonly PropertyChangedEventArgs _selectedYearEventArgs = ObservableHelper.CreateArgs<CustomerSalesBudgetViewModel>(x => x.SelectedYear);
        #endregion

        #region BudgetMaskFormat
        private string _budgetMaskFormat;

        public string BudgetMaskFormat
        {
            get => _budgetMaskFormat;
            set
            {
                if (_budgetMaskFormat == value)
                {
                    return;
                }
                _budgetMaskFormat = value;
                NotifyPropertyChanged(_budgetMaskFormatEventArgs);
            }
        }

        public static readonly PropertyChangedEventArgs _budgetMaskFormatEventArgs = ObservableHelper.CreateArgs<CustomerSalesBudgetViewModel>(x => x.BudgetMaskFormat);

        #endregion

        #region Period1
        private string _period1;

        public string Period1
        {
            get
            {
                // Period1 to Period12 all follow this pattern. On first read, Period n is filled
                // with the name of the nth month of the financial year counted from its start
                // month, then cached until set to a non-blank value or cleared.
                if (string.IsNullOrWhiteSpace(_period1))
                {
                    Period1 = GetMonthName(1);
                }
                return _period1;
            }
            set
            {
                if (_period1 == value)
                {
                    return;
                }
                _period1 = value;
                NotifyPropertyChanged(_period1EventArgs);
            }
        }

        public static readonly PropertyChangedEventArgs _period1EventArgs = ObservableHelper.CreateArgs<CustomerSalesBudgetViewModel>(x => x.Period1);
        #endregion

        #region Period2
        private string _period2;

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
                if (_period2 == value)
                {
                    return;
                }
                _period2 = value;
                NotifyPropertyChanged(_period2EventArgs);
            }
        }

        public static readonly PropertyChangedEventArgs _period2EventArgs = ObservableHelper.CreateArgs<CustomerSalesBudgetViewModel>(x => x.Period2);
        #endregion

        #region Period3
        private string _period3;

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
                if (_period3 == value)
                {
                    return;
                }
                _period3 = value;
                NotifyPropertyChanged(_period3EventArgs);
            }
        }

        public static readonly PropertyChangedEventArgs _period3EventArgs = ObservableHelper.CreateArgs<CustomerSalesBudgetViewModel>(x => x.Period3);

        #endregion

        #region Period4
        private string _period4;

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
                if (_period4 == value)
                {
                    return;
                }
                _period4 = value;
                NotifyPropertyChanged(_period4EventArgs);
            }
        }

        public static readonly PropertyChangedEventArgs _period4EventArgs = ObservableHelper.CreateArgs<CustomerSalesBudgetViewModel>(x => x.Period4);

        #endregion

        #region Period5
        private string _period5;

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
                if (_period5 == value)
                {
                    return;
                }
                _period5 = value;
                NotifyPropertyChanged(_period5EventArgs);
            }
        }

        public static readonly PropertyChangedEventArgs _period5EventArgs = ObservableHelper.CreateArgs<CustomerSalesBudgetViewModel>(x => x.Period5);

        #endregion

        #region Period6
        private string _period6;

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
                if (_period6 == value)
                {
                    return;
                }
                _period6 = value;
                NotifyPropertyChanged(_period6EventArgs);
            }
        }

        public static readonly PropertyChangedEventArgs _period6EventArgs = ObservableHelper.CreateArgs<CustomerSalesBudgetViewModel>(x => x.Period6);

        #endregion

        #region Period7
        private string _period7;

        public string Period7
        {
            get
            {
                if (string.IsNullOrWhiteSpace(_period7))
                {
                    Period7 = GetMonthName(7);
                }
                return _period7;
            }
            set
            {
                if (_period7 == value)
                {
                    return;
                }
                _period7 = value;
                NotifyPropertyChanged(_period7EventArgs);
            }
        }

        public static readonly PropertyChangedEventArgs _period7EventArgs = ObservableHelper.CreateArgs<CustomerSalesBudgetViewModel>(x => x.Period7);

        #endregion

        #region Period8
        private string _period8;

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
                if (_period8 == value)
                {
                    return;
                }
                _period8 = value;
                NotifyPropertyChanged(_period8EventArgs);
            }
        }

        public static readonly PropertyChangedEventArgs _period8EventArgs = ObservableHelper.CreateArgs<CustomerSalesBudgetViewModel>(x => x.Period8);

        #endregion

        #region Period9
        private string _period9;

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
                if (_period9 == value)
                {
                    return;
                }
                _period9 = value;
                NotifyPropertyChanged(_period9EventArgs);
            }
        }

        public static readonly PropertyChangedEventArgs _period9EventArgs = ObservableHelper.CreateArgs<CustomerSalesBudgetViewModel>(x => x.Period9);

        #endregion

        #region Period10
        private string _period10;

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
                if (_period10 == value)
                {
                    return;
                }
                _period10 = value;
                NotifyPropertyChanged(_period10EventArgs);
            }
        }

        public static readonly PropertyChangedEventArgs _period10EventArgs = ObservableHelper.CreateArgs<CustomerSalesBudgetViewModel>(x => x.Period10);

        #endregion

        #region Period11
        private string _period11;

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
                if (_period11 == value)
                {
                    return;
                }
                _period11 = value;
                NotifyPropertyChanged(_period11EventArgs);
            }
        }

        public static readonly PropertyChangedEventArgs _period11EventArgs = ObservableHelper.CreateArgs<CustomerSalesBudgetViewModel>(x => x.Period11);

        #endregion

        #region Period12
        private string _period12;

        public string Period12
        {
            get
            {
                if (string.IsNullOrWhiteSpace(_period12))
                {
                    // Period12 is the last month of the financial year, eleven months after its
                    // start month.
                    Period12 = GetMonthName(12);
                }
                return _period12;
            }
            set
            {
                if (_period12 == value)
                {
                    return;
                }
                _period12 = value;
                NotifyPropertyChanged(_period12EventArgs);
            }
        }

        public static readonly PropertyChangedEventArgs _period12EventArgs = ObservableHelper.CreateArgs<CustomerSalesBudgetViewModel>(x => x.Period12);

        #endregion

        #endregion

        #region Private_Methods

        /// <summary>
        /// Takes the financial-year date from settings, moves it forward by month - 1 months and
        /// returns the current culture's name for the resulting month. For example, a financial
        /// year starting in March gives March for month 1 and February for month 12. AddMonths
        /// carries across the calendar year end. The settings context is fetched on every call,
        /// once for each period property.
        /// </summary>
        private string GetMonthName(int month)
        {
            var settings = CurrentClientHelper.ClientSecurity.GetApplicationSettingsContext();
            var date = settings.System_FinancialYear;
            date = date.AddMonths(month - 1);

            // The text depends on CultureInfo.CurrentCulture of the calling thread, so the same
            // month can come out in different languages under different cultures.
            return CultureInfo.CurrentCulture.DateTimeFormat.GetMonthName(date.Month);
        }

        /// <summary>
        /// Returns null only when CurrentCustomer is null. The CurrentCustomer setter calls this
        /// only after assigning a non-null customer, so that path yields a fetched or newly created
        /// budget.
        /// </summary>
        private DOCustomerBudget UpdateBudget()
        {
            DOCustomerBudget result = null;

            if (CurrentCustomer != null)
            {
                // A customer with ID 0 skips the lookup and always gets a newly created budget.
                if (CurrentCustomer.CustomerID != 0)
                {
                    result = CurrentClientHelper.ClientCustomers
                        .GetCustomerBudget(CurrentApplicationSettingContext.System_FinancialYear, CurrentCustomer.CustomerID);
                }

                // Used when the lookup was skipped or returned null. The create call gets the same
                // financial year and customer ID as the lookup, including an ID of 0.
                result = result ?? CurrentClientHelper.ClientCustomers
                    .CreateCustomerBudget(CurrentApplicationSettingContext.System_FinancialYear, CurrentCustomer.CustomerID);
            }

            return result;
        }
        #endregion
    }
}
