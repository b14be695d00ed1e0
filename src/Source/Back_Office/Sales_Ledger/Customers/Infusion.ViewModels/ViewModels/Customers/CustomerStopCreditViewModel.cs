/*
 * Lists customers for stop-credit tagging, chosen by account, sort-key and group ranges and by a
 * customer type, then filtered by their outstanding payments against a balances date. The
 * constructor stores the criteria, builds the tag and untag commands, creates the background task
 * and starts the first load. That task runs FilterCustomersByBalances, which also records each
 * listed customer's original stop-credit flag; the completion callback then refills Customers. The
 * tag and untag commands only change flags in memory, and HasChanged compares a flag with the
 * recorded original. RefreshCustomers can rerun the load with new trading-terms flags.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Runtime.Serialization;
using System.Windows;
using System.Windows.Controls;
using Cinch;
using Infusion.BusinessUtilities;
using Infusion.CommonUtilities;
using Infusion.CommonUtilities.Exceptions;
using Infusion.CommonUtilities.Helpers;
using Infusion.DataObjects.Customers;
using Infusion.DataObjects.Helpers;

namespace Infusion.ViewModels
{
    public class CustomerStopCreditViewModel : InfViewModelBase
    {
        private int _selectedAccountFrom;
        private int _selectedAccountTo;
        /// <summary>
        /// These two flags choose which filters FilterCustomersByBalances applies; both can be on
        /// at once.
        /// </summary>
        private bool _outSideTradingTerms = false;
        private bool _inSideTradingTerms = false;

        private string _selectedSortKeyFrom;
        private string _selectedSortKeyTo;

        private int _selectedGroupFrom;
        private int _selectedGroupTo;
        private int _selectedCustomerType;
        /// <summary>
        /// An outstanding payment counts as outside trading terms when its due date is earlier than
        /// this date.
        /// </summary>
        private DateTime _balancesDate;

        /// <summary>
        /// This is rebuilt on every load and maps CustomerID to the stop-credit flag the customer
        /// had when it was listed. It stays null until the first load has run.
        /// </summary>
        private Dictionary<int, bool> _customersOriginalStopCreditState;        

        /// <summary>
        /// The first type argument is the input list type and the second is the result list type.
        /// </summary>
        private BackgroundTaskManager<List<DOCustomer>, List<DOCustomer>> _bgWorker;

        private AddRangeObservableCollection<DOCustomer> _customers = new AddRangeObservableCollection<DOCustomer>();
        public static readonly PropertyChangedEventArgs _customersEventArgs = ObservableHelper.CreateArgs<CustomerStopCreditViewModel>(x => x.Customers);

        private DOCustomer _selectedCustomer;
        public static readonly PropertyChangedEventArgs _selectedCustomerEventArgs = ObservableHelper.CreateArgs<CustomerStopCreditViewModel>(x => x.SelectedCustomer);

        #region INFO:: CONSTRUCTORS

        public CustomerStopCreditViewModel(
            int selectedAccountFrom,
            int selectedAccountTo,
            string selectedSortKeyFrom,
            string selectedSortKeyTo,
            int selectedGroupFrom,
            int selectedGroupTo,
            int selectedCustomerType,
            bool outSideTradingTerms,
            bool inSideTradingTerms,
            DateTime balancesDate)
        {
            DisplayName = "Customer Stop Credit";

            _selectedAccountFrom = selectedAccountFrom;
            _selectedAccountTo = selectedAccountTo;
            _outSideTradingTerms = outSideTradingTerms;
            _inSideTradingTerms = inSideTradingTerms;

            _selectedSortKeyFrom = selectedSortKeyFrom;
            _selectedSortKeyTo = selectedSortKeyTo;

            _selectedGroupFrom = selectedGroupFrom;
            _selectedGroupTo = selectedGroupTo;
            _selectedCustomerType = selectedCustomerType;
            _balancesDate = balancesDate;

            // Both commands can always execute; their Execute methods ask for confirmation first.
            TagAllCommand = new SimpleCommand<object, object>(x => CanExecuteTagAllCommand, x => ExecuteTagAllCommand());
            UnTagAllCommand = new SimpleCommand<object, object>(x => CanExecuteUnTagAllCommand, x => ExecuteUnTagAllCommand());

            // This has to run before RefreshCustomers, which starts the task it creates.
            SetupCustomersBackgroundWorker();

            // This starts with an empty list, so the view has something to bind to while the
            // background load runs.
            Customers = new AddRangeObservableCollection<DOCustomer>();

            RefreshCustomers(outSideTradingTerms, inSideTradingTerms);
        }

        #endregion // INFO:: CONSTRUCTORS

        #region INFO:: COMMANDS

        private bool CanExecuteTagAllCommand
        {
            get { return true; }
        }

        public SimpleCommand<Object, Object> TagAllCommand { get; private set; }

        private void ExecuteTagAllCommand()
        {
            try
            {
                CustomDialogResults customDialogResults = _messageBoxService.ShowYesNo(
                    "Are you sure you wish to tag ALL the selected customers?",
                    CustomDialogIcons.Question);

                if (customDialogResults == CustomDialogResults.Yes)
                {
                    // Only customers currently in the list are changed, and nothing is saved here;
                    // HasChanged reports which customers now differ from the recorded originals.
                    foreach (DOCustomer customer in Customers)
                    {
                        customer.IsStopCredit = true;
                    }
                }
            }
            catch (Exception ex)
            {
                // After this check, the error is shown to the user and logged as a popup event.
                ExceptionHelper.CheckExceptionType(ex, typeof(GlobalException));

                _messageBoxService.ShowError(ex.Message);

                CurrentClientHelper.ClientAudit.LogException(ex, EventCategory.Popup);
            }
        }

        private bool CanExecuteUnTagAllCommand
        {
            get { return true; }
        }

        public SimpleCommand<Object, Object> UnTagAllCommand { get; private set; }

        private void ExecuteUnTagAllCommand()
        {
            try
            {
                CustomDialogResults customDialogResults = _messageBoxService.ShowYesNo(
                    "Are you sure you wish to un tag ALL the selected customers?",
                    CustomDialogIcons.Question);

                if (customDialogResults == CustomDialogResults.Yes)
                {
                    foreach (DOCustomer customer in Customers)
                    {
                        // Same as tag-all, but this clears the flag on every listed customer.
                        customer.IsStopCredit = false;
                    }
                }
            }
            catch (Exception ex)
            {
                ExceptionHelper.CheckExceptionType(ex, typeof(GlobalException));

                _messageBoxService.ShowError(ex.Message);

                CurrentClientHelper.ClientAudit.LogException(ex, EventCategory.Popup);
            }
        }        

        #endregion // INFO:: COMMANDS

        #region INFO:: HELPERS

        /// <summary>
        /// Returns true only when the customer was recorded by the last load and state differs from
        /// its recorded flag. A customer missing from the last load gives false. This relies on a
        /// load having created the dictionary.
        /// </summary>
        public bool HasChanged(int customerID, bool state)
        {
            bool result = false;

            if (_customersOriginalStopCreditState.ContainsKey(customerID))
            {
                bool currentState = false;

                if (_customersOriginalStopCreditState.TryGetValue(customerID, out currentState))
                {
                    if (currentState != state)
                        result = true;
                }
            }

            return result;
        }

        #endregion // INFO:: HELPERS

        #region INFO:: PROPERTIES

        [DataMember]
        public virtual AddRangeObservableCollection<DOCustomer> Customers
        {
            get { return _customers; }
            set
            {
                if (_customers == value)
                    return;

                _customers = value;

                NotifyPropertyChanged(_customersEventArgs);
            }
        }

        [DataMember]
        public DOCustomer SelectedCustomer
        {
            // This lazily picks the first customer. If the list is empty it stays null, so the
            // next read tries again.
            get { return _selectedCustomer ?? (_selectedCustomer = Customers.FirstOrDefault()); }
            set
            {
                if (_selectedCustomer == value)
                    return;

                _selectedCustomer = value;

                NotifyPropertyChanged(_selectedCustomerEventArgs);
            }
        }

        private List<DOCustomer> FilterCustomersByBalances()
        {
            // This fetches every customer within the stored ranges and type; balance filtering
            // then happens customer by customer below.
            List<DOCustomer> allCustomerRange = CurrentClientHelper.ClientCustomers.GetCustomersByRanges(
                true,
                true,
                _selectedAccountFrom,
                _selectedAccountTo,
                _selectedSortKeyFrom,
                _selectedSortKeyTo,
                _selectedGroupFrom,
                _selectedGroupTo,
                _selectedCustomerType);

            List<DOCustomer> result = new List<DOCustomer>();

            // A new dictionary replaces the old one, so HasChanged only knows customers from the
            // latest load.
            _customersOriginalStopCreditState = new Dictionary<int, bool>();

            foreach (DOCustomer customer in allCustomerRange)
            {
                // This makes one outstanding-payments query per customer in the range.
                List<DOCustomerOpen> customerPaymentsOutstanding = CurrentClientHelper.ClientCustomers.GetCustomerPaymentsOutstanding(customer.CustomerID);

                if (_outSideTradingTerms)
                {
                    // outside trading terms - ie Outstanding Balance only
                    foreach (DOCustomerOpen outstanding in customerPaymentsOutstanding)
                    {
                        // Example: a customer not on stop credit with one payment due before the
                        // balances date is added and its flag false is recorded. A second overdue
                        // payment adds nothing more, because of the break.
                        if (outstanding.DueDate < _balancesDate && customer.IsStopCredit == false)
                        {
                            result.Add(customer);

                            _customersOriginalStopCreditState.Add(customer.CustomerID, customer.IsStopCredit);

                            // The break prevents adding the same customer, or the same dictionary
                            // key, once per overdue payment.
                            break;
                        }
                    }
                }

                // This lists customers who are already on stop credit but have nothing
                // outstanding. The outside-terms branch only takes customers not on stop credit,
                // so one customer cannot pass both branches.
                if (_inSideTradingTerms && customerPaymentsOutstanding.Count == 0)
                {
                    // inside trading terms - ie Balances Due
                    if (customer.IsStopCredit)
                    {
                        result.Add(customer);

                        _customersOriginalStopCreditState.Add(customer.CustomerID, customer.IsStopCredit);
                    }
                }
            }

            return result;            
        }

        #endregion // INFO:: PROPERTIES

        #region INFO:: BACKGROUND WORKER

        /// <summary>
        /// Sets up the background task that loads the customers filtered by their balances
        /// </summary>
        private void SetupCustomersBackgroundWorker()
        {
            try
            {
                // The first delegate produces the filtered list, and the second receives that list
                // as its result.
                _bgWorker = new BackgroundTaskManager<List<DOCustomer>, List<DOCustomer>>(
                    args =>
                    {
                        List<DOCustomer> result = FilterCustomersByBalances();

                        return result;
                    },
                    result =>
                    {
                        // Customers is recreated if it was set to null, so Clear and AddRange
                        // below have a collection to work on.
                        if (Customers == null)
                        {
                            Customers = new AddRangeObservableCollection<DOCustomer>();
                        }

                        // The existing collection is refilled rather than replaced, so no
                        // Customers change notification is raised.
                        Customers.Clear();
                        Customers.AddRange(result);
                    });                
            }
            catch (Exception ex)
            {
                // Setup errors are logged and shown in full, including the stack trace, instead of
                // being thrown from the constructor.
                ExceptionHelper.CheckExceptionType(ex, typeof(GlobalException));

                CurrentClientHelper.ClientAudit.LogException(ex, EventCategory.Popup);

                _messageBoxService.ShowError(ex.ToString());
            }
        }

        public void RefreshCustomers(bool outSideTradingTerms, bool inSideTradingTerms)
        {
            // reset theses values as they may have been changed since the initial creation of the object
            _outSideTradingTerms = outSideTradingTerms;
            _inSideTradingTerms = inSideTradingTerms;

            // The flags must be stored before this call, because FilterCustomersByBalances reads
            // the fields rather than the arguments.
            _bgWorker.RunBackgroundTask();
        }

        #endregion // INFO:: BACKGROUND WORKER        
    }    
}
