/*
 * Loads and displays one customer's backorder results, either for a date range or for all dates,
 * and reloads them whenever the range or the show-all switch changes. The constructor stores the
 * customer, takes the show-all default from the application settings and runs the first load.
 * After that, the ShowAll, StartDate and EndDate setters each raise a change notification and then
 * call GetBackOrders. StartDate and EndDate start at sentinel values and are resolved from the
 * settings the first time they are read. GetBackOrders clears and refills the current BackOrders
 * collection rather than replacing it.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using Cinch;
using Infusion.CommonUtilities;
using Infusion.CommonUtilities.Exceptions;
using Infusion.CommonUtilities.Helpers;
using Infusion.DataObjects.Customers;
using Infusion.DataObjects.Helpers;

namespace Infusion.ViewModels
{
    public class CustomerBackOrderViewModel : InfViewModelBase
    {
        private DOCustomer _currentCustomer;
        public static readonly PropertyChangedEventArgs _currentCustomerEventArgs = InfObservableHelper.CreateArgs<CustomerBackOrderViewModel>(x => x.CurrentCustomer);
        
        private bool _showAll = false;
        public static readonly PropertyChangedEventArgs _showAllEventArgs = ObservableHelper.CreateArgs<CustomerBackOrderViewModel>(x => x.ShowAll);

        /// <summary>
        /// MinimumDate here means "not yet resolved". The StartDate getter replaces it on first
        /// read, so assigning MinimumDate later makes the next read resolve the date from the
        /// settings again.
        /// </summary>
        private DateTime _startDate = GlobalConstants.MinimumDate;
        public static readonly PropertyChangedEventArgs _startDateEventArgs = ObservableHelper.CreateArgs<CustomerBackOrderViewModel>(x => x.StartDate);

        /// <summary>
        /// MaximumDate plays the same "not yet resolved" role for EndDate and is swapped out by its
        /// getter.
        /// </summary>
        private DateTime _endDate = GlobalConstants.MaximumDate;
        public static readonly PropertyChangedEventArgs _endDateEventArgs = ObservableHelper.CreateArgs<CustomerBackOrderViewModel>(x => x.EndDate);

        private AddRangeObservableCollection<DOCustomerBackorderResult> _backOrders = new AddRangeObservableCollection<DOCustomerBackorderResult>();
        public static readonly PropertyChangedEventArgs _backOrdersEventArgs = InfObservableHelper.CreateArgs<CustomerBackOrderViewModel>(x => x.BackOrders);

        #region INFO:: CONSTRUCTOR

        public CustomerBackOrderViewModel(DOCustomer customer)
        {
            _currentCustomer = customer;

            // This writes the field rather than ShowAll, so no notification is raised and
            // GetBackOrders runs only once, on the next line.
            _showAll = CurrentApplicationSettingContext.System_ShowAllTrans;

            // CurrentCustomer must be non-null at this point, because its CustomerID is read for
            // the query.
            GetBackOrders();
        }

        #endregion // CONSTRUCTOR;

        #region INFO:: PROPERTIES

        public DOCustomer CurrentCustomer
        {
            get { return _currentCustomer; }
            set
            {
                if (_currentCustomer == value)
                    return;

                _currentCustomer = value;

                NotifyPropertyChanged(_currentCustomerEventArgs);
            }
        }

        public bool ShowAll
        {
            get
            {
                return _showAll;
            }
            set
            {
                if (_showAll == value)
                    return;

                _showAll = value;

                NotifyPropertyChanged(_showAllEventArgs);

                // The reload happens immediately; when show-all is switched off, the current
                // StartDate and EndDate apply again.
                GetBackOrders();
            }
        }

        public DateTime StartDate
        {
            get
            {
                if (_startDate == GlobalConstants.MinimumDate)
                {
                    DateTime dt = CurrentApplicationSettingContext.System_TransDateFrom;
                    // A setting holding either sentinel counts as unset, so the start date falls
                    // back to a date derived from the financial year.
                    if (dt == GlobalConstants.MinimumDate || dt == GlobalConstants.MaximumDate)
                    {
                        // before the start of the financial year use the first of the current month,
                        // otherwise use the financial year as start date
                        _startDate = DateTime.Now < CurrentApplicationSettingContext.System_FinancialYear
                                         ? _startDate = GlobalFunctions.FirstOfMonth(DateTime.Now)
                                         : CurrentApplicationSettingContext.System_FinancialYear;
                    }
                    else
                        _startDate = dt;
                }

                return _startDate;
            }

            set
            {
                if (_startDate == value)
                    return;

                _startDate = value;

                NotifyPropertyChanged(_startDateEventArgs);

                // The reload also runs while ShowAll is on, but that query ignores the dates, so
                // the results stay the same.
                GetBackOrders();
            }
        }

        public DateTime EndDate
        {
            get
            {
                if (_endDate == GlobalConstants.MaximumDate)
                {
                    DateTime dt = CurrentApplicationSettingContext.System_TransDateTo;
                    // If the setting is unset or holds either sentinel, the end date becomes the
                    // last day of the current month; otherwise the stored setting is used.
                    _endDate = dt == GlobalConstants.MaximumDate || dt == GlobalConstants.MinimumDate ? GlobalFunctions.LastOfMonth(DateTime.Now) : dt;
                }

                return _endDate;
            }

            set
            {
                if (_endDate == value)
                    return;

                _endDate = value;

                NotifyPropertyChanged(_endDateEventArgs);

                GetBackOrders();
            }
        }

        public AddRangeObservableCollection<DOCustomerBackorderResult> BackOrders
        {
            get { return _backOrders; }
            set
            {
                if (_backOrders == value)
                    return;

                _backOrders = value;

                NotifyPropertyChanged(_backOrdersEventArgs);
            }
        }

        private void GetBackOrders()
        {
            // Clearing first means a failed query leaves the list empty rather than showing stale
            // rows.
            BackOrders.Clear();
            
            // Show-all passes the widest possible range and never reads StartDate or EndDate, so
            // their lazy resolution waits until a dated load or a binding reads them.
            if (_showAll)
                BackOrders.AddRange(CurrentClientHelper.ClientCustomers.GetCustomerBackorderResults(CurrentCustomer.CustomerID, GlobalConstants.MinimumDate, GlobalConstants.MaximumDate));
            else
                BackOrders.AddRange(CurrentClientHelper.ClientCustomers.GetCustomerBackorderResults(CurrentCustomer.CustomerID, StartDate, EndDate));
        }

        #endregion // PROPERTIES
    }
}
