/*
 * Holds an aged-balance breakdown for one customer as bindable properties. Assigning a customer
 * takes its current balance as the total. It then fills a forward balance, a current bucket and
 * three older buckets, either from one monthly service call or from five date-range audit queries
 * that each sum debit minus credit, depending on the application's aging method. Each setter
 * compares before storing and raises a change notification with a cached event-args instance.
 * Period labels are computed on read from the same aging settings. Only the customer setter
 * triggers a reload, so CurrentDate must be set before the customer for the balances to use it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.ComponentModel;
using Infusion.CommonUtilities;
using Infusion.DataObjects.Customers;
using Infusion.DataObjects.Helpers;
using Infusion.BFProxy;

namespace Infusion.ViewModels
{
    /// <summary>
    /// Setters report changes through the inherited NotifyPropertyChanged; none of them validates
    /// or rounds the value it stores.
    /// </summary>
    public class CustomerBalancesViewModel : InfViewModelBase
    {
        private DOCustomer _currentCustomer;
        /// <summary>
        /// Each property's PropertyChangedEventArgs is built once for the type from a lambda
        /// selecting that property, and the same instance is reused for every notification of it.
        /// </summary>
        public static readonly PropertyChangedEventArgs _currentCustomerEventArgs = InfObservableHelper.CreateArgs<CustomerBalancesViewModel>(x => x.CurrentCustomer);
        /// <summary>
        /// MinimumDate marks the date as not yet chosen; the CurrentDate getter replaces it with
        /// the current time on first read.
        /// </summary>
        private DateTime _currentDate = GlobalConstants.MinimumDate;
        public static readonly PropertyChangedEventArgs _currentDateEventArgs = InfObservableHelper.CreateArgs<CustomerBalancesViewModel>(x => x.CurrentDate);

        private decimal _balanceForward;
        public static readonly PropertyChangedEventArgs _balanceForwardEventArgs = InfObservableHelper.CreateArgs<CustomerBalancesViewModel>(x => x.BalanceForward);

        private decimal _balanceCurrent;
        public static readonly PropertyChangedEventArgs _balanceCurrentEventArgs = InfObservableHelper.CreateArgs<CustomerBalancesViewModel>(x => x.BalanceCurrent);

        private decimal _balancePeriod1;
        public static readonly PropertyChangedEventArgs _balancePeriod1EventArgs = InfObservableHelper.CreateArgs<CustomerBalancesViewModel>(x => x.BalancePeriod1);

        private decimal _balancePeriod2;
        public static readonly PropertyChangedEventArgs _balancePeriod2EventArgs = InfObservableHelper.CreateArgs<CustomerBalancesViewModel>(x => x.BalancePeriod2);

        private decimal _balancePeriod3;
        public static readonly PropertyChangedEventArgs _balancePeriod3EventArgs = InfObservableHelper.CreateArgs<CustomerBalancesViewModel>(x => x.BalancePeriod3);

        private decimal _total;
        public static readonly PropertyChangedEventArgs _totalEventArgs = InfObservableHelper.CreateArgs<CustomerBalancesViewModel>(x => x.Total);

        private decimal _totalExcludingForward;
        public static readonly PropertyChangedEventArgs _totalExcludingForwardEventArgs = InfObservableHelper.CreateArgs<CustomerBalancesViewModel>(x => x.TotalExcludingForward);

        private string _periodCurrentDisplay;
        public static readonly PropertyChangedEventArgs _periodCurrentDisplayEventArgs = InfObservableHelper.CreateArgs<CustomerBalancesViewModel>(x => x.PeriodCurrentDisplay);

        private string _period1Display;
        public static readonly PropertyChangedEventArgs _period1DisplayEventArgs = InfObservableHelper.CreateArgs<CustomerBalancesViewModel>(x => x.Period1Display);

        private string _period2Display;
        public static readonly PropertyChangedEventArgs _period2DisplayEventArgs = InfObservableHelper.CreateArgs<CustomerBalancesViewModel>(x => x.Period2Display);

        private string _period3Display;
        public static readonly PropertyChangedEventArgs _period3DisplayEventArgs = InfObservableHelper.CreateArgs<CustomerBalancesViewModel>(x => x.Period3Display);

        public CustomerBalancesViewModel()
        {
        }

        public DOCustomer CurrentCustomer
        {
            get
            {
                return _currentCustomer;
            }
            set
            {
                // Assigning an equal customer returns here, so it raises no notification and does
                // not reload the balances.
                if (_currentCustomer == value)
                {
                    return;
                }

                _currentCustomer = value;
                NotifyPropertyChanged(_currentCustomerEventArgs);
                // The reload runs after the customer notification, so listeners see the new
                // customer before any balance property changes.
                LoadBalances();
            }
        }

        public DateTime CurrentDate
        {
            get
            {
                // On the first read with no date set, the getter stores DateTime.Now and keeps it,
                // so later reads return that same moment. No notification is raised for this
                // change.
                if (_currentDate == GlobalConstants.MinimumDate)
                {
                    _currentDate = DateTime.Now;
                }

                return _currentDate;
            }
            set
            {
                if (_currentDate == value)
                {
                    return;
                }

                _currentDate = value;
                // Changing the date only notifies; the balances are not recomputed until
                // CurrentCustomer is next set to a different value.
                NotifyPropertyChanged(_currentDateEventArgs);
            }
        }

        public decimal BalanceForward
        {
            get
            {
                return _balanceForward;
            }
            set
            {
                // An unchanged amount raises no notification, so a reload that produces the same
                // figures leaves bindings on this property untouched.
                if (_balanceForward == value)
                {
                    return;
                }

                _balanceForward = value;
                NotifyPropertyChanged(_balanceForwardEventArgs);
            }
        }

        public decimal BalanceCurrent
        {
            get
            {
                return _balanceCurrent;
            }
            set
            {
                if (_balanceCurrent == value)
                {
                    return;
                }

                _balanceCurrent = value;
                NotifyPropertyChanged(_balanceCurrentEventArgs);
            }
        }

        public decimal BalancePeriod1
        {
            get
            {
                return _balancePeriod1;
            }
            set
            {
                if (_balancePeriod1 == value)
                {
                    return;
                }

                _balancePeriod1 = value;
                NotifyPropertyChanged(_balancePeriod1EventArgs);
            }
        }

        public decimal BalancePeriod2
        {
            get
            {
                return _balancePeriod2;
            }
            set
            {
                if (_balancePeriod2 == value)
                {
                    return;
                }

                _balancePeriod2 = value;
                NotifyPropertyChanged(_balancePeriod2EventArgs);
            }
        }

        public decimal BalancePeriod3
        {
            get
            {
                return _balancePeriod3;
            }
            set
            {
                if (_balancePeriod3 == value)
                {
                    return;
                }

                _balancePeriod3 = value;
                NotifyPropertyChanged(_balancePeriod3EventArgs);
            }
        }

        public decimal Total
        {
            get
            {
                return _total;
            }
            set
            {
                if (_total == value)
                {
                    return;
                }

                _total = value;
                NotifyPropertyChanged(_totalEventArgs);
            }
        }

        /// <summary>
        /// LoadBalances sets this to Total minus BalanceForward; assigning it directly does not
        /// update either of those.
        /// </summary>
        public decimal TotalExcludingForward
        {
            get
            {
                return _totalExcludingForward;
            }
            set
            {
                if (_totalExcludingForward == value)
                {
                    return;
                }

                _totalExcludingForward = value;
                NotifyPropertyChanged(_totalExcludingForwardEventArgs);
            }
        }

        public string PeriodCurrentDisplay
        {
            get
            {
                // The getter ignores the stored field and always builds the label from the current
                // aging settings. The setter's value only decides whether a notification fires,
                // and bindings then re-read this computed text.
                return GetPeriodDisplay(0);
            }
            set
            {
                if (_periodCurrentDisplay == value)
                {
                    return;
                }

                _periodCurrentDisplay = value;
                NotifyPropertyChanged(_periodCurrentDisplayEventArgs);
            }
        }

        public string Period1Display
        {
            get
            {
                return GetPeriodDisplay(1);
            }
            set
            {
                if (_period1Display == value)
                {
                    return;
                }

                _period1Display = value;
                NotifyPropertyChanged(_period1DisplayEventArgs);
            }
        }

        public string Period2Display
        {
            get
            {
                return GetPeriodDisplay(2);
            }
            set
            {
                if (_period2Display == value)
                {
                    return;
                }

                _period2Display = value;
                NotifyPropertyChanged(_period2DisplayEventArgs);
            }
        }

        public string Period3Display
        {
            get
            {
                return GetPeriodDisplay(3);
            }
            set
            {
                if (_period3Display == value)
                {
                    return;
                }

                _period3Display = value;
                NotifyPropertyChanged(_period3DisplayEventArgs);
            }
        }

        private void LoadBalances()
        {
            // With no customer there is nothing to query, so every amount keeps its previous
            // value.
            if (CurrentCustomer == null)
            {
                return;
            }

            // Total comes from the customer record itself, not from the bucket queries, so it need
            // not equal the sum of the five buckets.
            Total = CurrentCustomer.CurrentBalance;
            // Any aging method other than Monthly takes the day-based path.
            if (CurrentApplicationSettingContext.Customers_AgingMethod == EnumCustomerAgingMethod.Monthly)
            {
                GetMonthlyBalances();
            }
            else
            {
                GetDailyBalances();
            }

            // This must follow the bucket loads because it reads BalanceForward; for example,
            // Total 500 and BalanceForward 120 give 380. If the daily path skipped its queries,
            // the previous BalanceForward is subtracted.
            TotalExcludingForward = Total - BalanceForward;
        }

        private string GetPeriodDisplay(int period)
        {
            // Starts empty, so a monthly period number outside 0 to 3 yields an empty label.
            string result = string.Empty;
            if (CurrentApplicationSettingContext.Customers_AgingMethod == EnumCustomerAgingMethod.Monthly)
            {
                switch (period)
                {
                    case 0:
                        result = "Current Month";
                        break;
                    case 1:
                        result = "1 Month";
                        break;
                    case 2:
                        result = "2 Months";
                        break;
                    case 3:
                        result = "3 Months (and over)";
                        break;
                }
            }
            else
            {
                // Day labels multiply the configured bucket length by the period number. With 30
                // days, period 1 gives "30 Days", period 2 gives "60 Days" and period 3 gives "90
                // Days and Over", while period 0 is always "Current".
                if (period == 3)
                {
                    result = string.Format("{0} Days and Over", period * CurrentApplicationSettingContext.Customers_AgingNumDays);
                }
                else if (period == 0)
                {
                    result = "Current";
                }
                else
                {
                    result = string.Format("{0} Days", period * CurrentApplicationSettingContext.Customers_AgingNumDays);
                }
            }

            return result;
        }

        private void GetMonthlyBalances()
        {
            // One service call returns all five figures for the customer as of CurrentDate; the
            // setters below then notify only the amounts that differ.
            DOCustomerBalances customerBalances = CurrentClientHelper.ClientCustomers.GetCustomerBalances(CurrentCustomer.CustomerID, CurrentDate);
            BalanceForward = customerBalances.BalanceForward;
            BalanceCurrent = customerBalances.BalanceCurrent;
            BalancePeriod1 = customerBalances.BalancePeriod1;
            BalancePeriod2 = customerBalances.BalancePeriod2;
            BalancePeriod3 = customerBalances.BalancePeriod3;
        }

        private void GetDailyBalances()
        {
            int agingNumDays = CurrentApplicationSettingContext.Customers_AgingNumDays;
            // A zero or negative bucket length skips every query, so all five balances keep
            // whatever values the previous load left.
            if (agingNumDays > 0)
            {
                // The forward balance covers transactions from the day after CurrentDate up to
                // MaximumDate, that is, activity dated after the aging date.
                List<DOCustomerAudit> customerAudits = CurrentClientHelper.ClientCustomers.GetCustomerAuditsByCustomerIDTransactionDate(CurrentCustomer.CustomerID, CurrentDate.AddDays(1.0), GlobalConstants.MaximumDate);
                BalanceForward = customerAudits.Sum(x => x.Debit - x.Credit);

                // Each bucket spans agingNumDays days and ends the day before the next newer one
                // starts. With 30 days and CurrentDate D, the current bucket covers D-29 to D,
                // period 1 covers D-59 to D-30, and period 2 covers D-89 to D-60.
                customerAudits = CurrentClientHelper.ClientCustomers.GetCustomerAuditsByCustomerIDTransactionDate(CurrentCustomer.CustomerID, CurrentDate.AddDays(-(agingNumDays - 1)), CurrentDate);
                BalanceCurrent = customerAudits.Sum(x => x.Debit - x.Credit);

                customerAudits = CurrentClientHelper.ClientCustomers.GetCustomerAuditsByCustomerIDTransactionDate(CurrentCustomer.CustomerID, CurrentDate.AddDays(-(agingNumDays * 2 - 1)), CurrentDate.AddDays(-agingNumDays));
                BalancePeriod1 = customerAudits.Sum(x => x.Debit - x.Credit);

                customerAudits = CurrentClientHelper.ClientCustomers.GetCustomerAuditsByCustomerIDTransactionDate(CurrentCustomer.CustomerID, CurrentDate.AddDays(-(agingNumDays * 3 - 1)), CurrentDate.AddDays(-(agingNumDays * 2)));
                BalancePeriod2 = customerAudits.Sum(x => x.Debit - x.Credit);

                // The oldest bucket runs from MinimumDate to D-90 when the length is 30 days, so
                // it collects everything older than the three fixed windows.
                customerAudits = CurrentClientHelper.ClientCustomers.GetCustomerAuditsByCustomerIDTransactionDate(CurrentCustomer.CustomerID, GlobalConstants.MinimumDate, CurrentDate.AddDays(-(agingNumDays * 3)));
                BalancePeriod3 = customerAudits.Sum(x => x.Debit - x.Credit);
            }
        }
    }
}
