/*
 * Shows the customers that fall within a fixed set of account, sort-key, group and customer-type
 * ranges, works out each one's overdue balance and finance charge, and lets the user tag customers
 * for a charge. The constructor stores the criteria, wires the three commands, builds a background
 * task and starts it at once. The task's work step runs FilterCustomersByBalances, and its
 * completion step refills the Customers collection in place. Tagging works through each customer's
 * HasFinanceCharge flag, and TaggedTotal holds the sum of FinanceChargeDue over the tagged
 * customers. Tag-by-dollar takes two steps: the command sets TagByDollarSelected, then assigning
 * TagByDollarValue tags customers whose charge meets that amount.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;
using Cinch;
using System.ComponentModel;
using Infusion.BFProxy;
using Infusion.DataObjects;
using Infusion.CommonUtilities;

using Infusion.CommonUtilities.Helpers;
using Infusion.CommonUtilities.Exceptions;

using Infusion.DataObjects.Customers;
    
namespace Infusion.ViewModels
{
    /// <summary>
    /// Class FinanceChargesDetailsViewModel.
    /// </summary>
    public class FinanceChargesDetailsViewModel : InfViewModelBase
    {
        /// <summary>
        /// The range and filter criteria are fixed at construction and read only by
        /// FilterCustomersByBalances, so a new set of criteria needs a new instance.
        /// </summary>
        private int _selectedAccountFrom;
        private int _selectedAccountTo;
        private string _selectedSortKeyFrom;
        private string _selectedSortKeyTo;
        private int _selectedGroupFrom;
        private int _selectedGroupTo;
        private int _selectedCustomerType;
        /// <summary>
        /// Picks which aged balance period must be non-zero for a customer to be listed. A value
        /// that matches none of the three cases in FilterCustomersByBalances applies no age check.
        /// </summary>
        private Month _miniumBalanceAge;
        private bool _includeCreditBalances;
        private DateTime _balancesDate;

        /// <summary>
        /// Initializes a new instance of the <see cref="FinanceChargesDetailsViewModel"/> class.
        /// </summary>
        /// <param name="selectedAccountFrom">The selected account from.</param>
        /// <param name="selectedAccountTo">The selected account to.</param>
        /// <param name="selectedSortKeyFrom">The selected sort key from.</param>
        /// <param name="selectedSortKeyTo">The selected sort key to.</param>
        /// <param name="selectedGroupFrom">The selected group from.</param>
        /// <param name="selectedGroupTo">The selected group to.</param>
        /// <param name="selectedCustomerType">Type of the selected customer.</param>
        /// <param name="miniumBalanceAge">The minium balance age.</param>
        /// <param name="includeCreditBalances">if set to <c>true</c> [include credit balances].</param>
        /// <param name="balancesDate">The balances date.</param>
        public FinanceChargesDetailsViewModel(int selectedAccountFrom,
            int selectedAccountTo,
            string selectedSortKeyFrom,
            string selectedSortKeyTo,
            int selectedGroupFrom,
            int selectedGroupTo,
            int selectedCustomerType,
            Month miniumBalanceAge,
            Boolean includeCreditBalances,
            DateTime balancesDate)
            : base()
        {
            DisplayName = "Customer Finanace Charges Details";

            _selectedAccountFrom = selectedAccountFrom;
            _selectedAccountTo = selectedAccountTo;
            _includeCreditBalances = includeCreditBalances;
            _selectedSortKeyFrom = selectedSortKeyFrom;
            _selectedSortKeyTo = selectedSortKeyTo;
            _selectedGroupFrom = selectedGroupFrom;
            _selectedGroupTo = selectedGroupTo;
            _selectedCustomerType = selectedCustomerType;
            _miniumBalanceAge = miniumBalanceAge;
            _balancesDate = balancesDate;


            // All three commands take their can-execute state from properties that return true, so
            // the buttons are never disabled.
            TagAllCommand = new SimpleCommand<object, object>(
                x => CanExecuteTagAllCommand,
                x => ExecuteTagAllCommand());
            UnTagAllCommand = new SimpleCommand<object, object>(
                x => CanExecuteUnTagAllCommand,
                x => ExecuteUnTagAllCommand());
            TagByDollarCommand = new SimpleCommand<object, object>(
                x => CanExecuteTagByDollarCommand,
                x => ExecuteTagByDollarCommand());
       
            // The background task must exist before RefreshCustomers runs, because
            // RefreshCustomers calls _bgWorker directly.
            SetupCustomersBackgroundWorker();

            // Assigning a new instance raises the Customers change notification before the first
            // load starts. The completion step then fills this same instance.
            Customers = new AddRangeObservableCollection<DOCustomer>();
            RefreshCustomers();
        }

        /// <summary>
        /// Gets a value indicating whether this instance can execute tag all command.
        /// </summary>
        /// <value><c>true</c> if this instance can execute tag all command; otherwise, <c>false</c>.</value>
        private bool CanExecuteTagAllCommand
        {
            get { return true; }
        }

        /// <summary>
        /// Gets the tag all command.
        /// </summary>
        /// <value>The tag all command.</value>
        public SimpleCommand<Object, Object> TagAllCommand { get; private set; }

        /// <summary>
        /// Executes the tag all command.
        /// </summary>
        private void ExecuteTagAllCommand()
        {
            try
            {
                // Tags customers only when the user answers Yes. Any other answer leaves every
                // flag and TaggedTotal unchanged.
                if (_messageBoxService.ShowYesNo("Are you sure you wish to tag ALL the selected customers?",
                     CustomDialogIcons.Question) == CustomDialogResults.Yes)
                {
                    SetTaggedTotalForAllCustomers();                 
                }
            }
            catch (Exception ex)
            {
                // This is the same handling every command uses: after the type check, the message
                // is shown to the user and the exception is written to the client audit log.
                ExceptionHelper.CheckExceptionType(ex, typeof(GlobalException));
                _messageBoxService.ShowError(ex.Message);
                CurrentClientHelper.ClientAudit.LogException(ex, EventCategory.View);
            }
        }

        /// <summary>
        /// Gets a value indicating whether this instance can execute tag by dollar command.
        /// </summary>
        /// <value><c>true</c> if this instance can execute tag by dollar command; otherwise, <c>false</c>.</value>
        private bool CanExecuteTagByDollarCommand
        {
            get { return true; }
        }

        /// <summary>
        /// Gets the tag by dollar command.
        /// </summary>
        /// <value>The tag by dollar command.</value>
        public SimpleCommand<Object, Object> TagByDollarCommand { get; private set; }

        /// <summary>
        /// Executes the tag by dollar command.
        /// </summary>
        private void ExecuteTagByDollarCommand()
        {
            try
            {
                // The property setter recomputes TaggedTotal from the current flags. If the
                // property is already true, the setter returns early and nothing is recomputed.
                TagByDollarSelected = true;
            }
            catch (Exception ex)
            {
                ExceptionHelper.CheckExceptionType(ex, typeof(GlobalException));
                _messageBoxService.ShowError(ex.Message);
                CurrentClientHelper.ClientAudit.LogException(ex, EventCategory.View);
            }
        }

        /// <summary>
        /// Gets a value indicating whether this instance can execute un tag all command.
        /// </summary>
        /// <value><c>true</c> if this instance can execute un tag all command; otherwise, <c>false</c>.</value>
        private bool CanExecuteUnTagAllCommand
        {
            get { return true; }
        }

        /// <summary>
        /// Gets the un tag all command.
        /// </summary>
        /// <value>The un tag all command.</value>
        public SimpleCommand<Object, Object> UnTagAllCommand { get; private set; }

        /// <summary>
        /// Executes the un tag all command.
        /// </summary>
        private void ExecuteUnTagAllCommand()
        {
            try
            {
                if (_messageBoxService.ShowYesNo("Are you sure you wish to un tag ALL the selected customers?",
                    CustomDialogIcons.Question) == CustomDialogResults.Yes)
                {
                    // Clears every customer's flag and resets TaggedTotal to zero. With an empty
                    // collection the loop body never runs, so TaggedTotal keeps its previous
                    // value.
                    foreach (DOCustomer customer in _customers)
                    {
                        customer.HasFinanceCharge = false;
                        TaggedTotal = 0.00M;
                    }
                }

            }
            catch (Exception ex)
            {
                ExceptionHelper.CheckExceptionType(ex, typeof(GlobalException));
                _messageBoxService.ShowError(ex.Message);
                CurrentClientHelper.ClientAudit.LogException(ex, EventCategory.View);
            }
        }

        #region "Properties"

        AddRangeObservableCollection<DOCustomer> _customers = new AddRangeObservableCollection<DOCustomer>();
        /// <summary>
        /// Gets or sets the customers.
        /// </summary>
        /// <value>The customers.</value>
        [DataMember]
        public virtual AddRangeObservableCollection<DOCustomer> Customers
        {
            get { return _customers; }
            set
            {
                // The reference comparison skips the notification when the same collection
                // instance is assigned again.
                if (_customers == value)
                    return;

                _customers = value;
                NotifyPropertyChanged(_customersEventArgs);
            }
        }
        /// <summary>
        /// The event args are built once from the property expression and shared by all instances,
        /// so the Customers setter does not allocate on each change.
        /// </summary>
        public static readonly PropertyChangedEventArgs _customersEventArgs =
            ObservableHelper.CreateArgs<FinanceChargesDetailsViewModel>(x => x.Customers);

        /// <summary>
        /// Gets or sets the selected customer.
        /// </summary>
        /// <value>The selected customer.</value>
        [DataMember]
        public DOCustomer SelectedCustomer
        {
            get 
            {
                // When nothing is selected yet, the getter lazily picks the first customer. If the
                // collection is empty it stays null and is tried again on the next read, so
                // setting null also falls back to the first customer.
                if (_selectedCustomer == null)
                {
                    _selectedCustomer = Customers.FirstOrDefault();
                }

                return _selectedCustomer; 
            }
            set
            {
                if (_selectedCustomer == value)
                    return;

                _selectedCustomer = value;
                NotifyPropertyChanged(_selectedCustomerEventArgs);
            }
        }
        private DOCustomer _selectedCustomer = null;
        public static readonly PropertyChangedEventArgs _selectedCustomerEventArgs =
            ObservableHelper.CreateArgs<FinanceChargesDetailsViewModel>(x => x.SelectedCustomer);



        /// <summary>
        /// Gets or sets a value indicating whether [tag by dollar selected].
        /// </summary>
        /// <value><c>true</c> if [tag by dollar selected]; otherwise, <c>false</c>.</value>
        [DataMember]
        public Boolean TagByDollarSelected
        {
            get
            {
                return _tagByDollarSelected;
            }
            set
            {
                if (_tagByDollarSelected == value)
                    return;

                // The tagged total is recomputed from the existing flags before listeners are told
                // the selection changed.
                _tagByDollarSelected = value;
                SetTaggedTotalForSelectedCustomers();
                NotifyPropertyChanged(_tagByDollarSelectedEventArgs);
            }
        }
        private bool _tagByDollarSelected = false;
        public static readonly PropertyChangedEventArgs _tagByDollarSelectedEventArgs =
            ObservableHelper.CreateArgs<FinanceChargesDetailsViewModel>(x => x.TagByDollarSelected);

        
        /// <summary>
        /// Gets or sets the tag by dollar value.
        /// </summary>
        /// <value>The tag by dollar value.</value>
        public virtual decimal TagByDollarValue
        {
            get
            {
                // Reassigning zero as 0.00M gives the decimal a two-place scale, so the value
                // displays as 0.00 rather than 0. The numeric value is the same.
                if (_tagByDollarValue == 0)
                {
                    _tagByDollarValue = 0.00M;
                }

                return _tagByDollarValue;
            }
            set
            {
                if (_tagByDollarValue == value)
                    return;

                _tagByDollarValue = value;

                // Each customer is tagged or untagged against the new threshold, which replaces
                // any earlier tagging. For example, with 10.00, charges of 12.50 and 10.00 are
                // tagged and 9.99 is untagged.
                foreach (DOCustomer customer in _customers)
                {
                    if (customer.FinanceChargeDue >= _tagByDollarValue)
                    {
                        customer.HasFinanceCharge = true;
                    }
                    else
                    {
                        customer.HasFinanceCharge = false;
                    }
                }

                // Clearing the selection recomputes TaggedTotal from the new flags, but only if
                // the selection was true. The value is then reset to 0.00, so entering the same
                // amount again passes the equality check, and bindings read 0.00 after the
                // notification.
                TagByDollarSelected = false;
                _tagByDollarValue = 0.00M;
                NotifyPropertyChanged(_tagByDollarValueEventArgs);
            }
        }

        decimal _tagByDollarValue = 0;
        public static readonly PropertyChangedEventArgs _tagByDollarValueEventArgs =
            ObservableHelper.CreateArgs<FinanceChargesDetailsViewModel>(x => x.TagByDollarValue);

        /// <summary>
        /// Gets or sets the statement message.
        /// </summary>
        /// <value>The statement message.</value>
        public string StatementMessage
        {
            get 
            {
                // A null message falls back to this default on each read, so assigning null
                // restores it.
                if (_statementMessage == null)
                {
                    _statementMessage = "Finance Charges - GST Exempt";
                }
                return _statementMessage; 
            }
            set
            {
                if (_statementMessage == value)
                    return;

                _statementMessage = value;
                NotifyPropertyChanged(_statementMessageEventArgs);
            }
        }

        string _statementMessage = null;
        public static readonly PropertyChangedEventArgs _statementMessageEventArgs =
            ObservableHelper.CreateArgs<FinanceChargesDetailsViewModel>(x => x.StatementMessage);



        /// <summary>
        /// Gets or sets the tagged total.
        /// </summary>
        /// <value>The tagged total.</value>
        public virtual decimal TaggedTotal
        {
            get { return _taggedTotal; }
            set
            {
                if (_taggedTotal == value)
                    return;

                _taggedTotal = value;
                NotifyPropertyChanged(_taggedTotalEventArgs);
            }
        }

        decimal _taggedTotal = 0;
        public static readonly PropertyChangedEventArgs _taggedTotalEventArgs =
            ObservableHelper.CreateArgs<FinanceChargesDetailsViewModel>(x => x.TaggedTotal);
        #endregion //Properties

        # region "Globals"

        /// <summary>
        /// Filters the customers by balances.
        /// </summary>
        /// <returns>List&lt;DOCustomer&gt;.</returns>
        private List<DOCustomer> FilterCustomersByBalances()
        {
            // Fetches every customer within the stored ranges. Each candidate then costs a
            // separate balances lookup below.
            List<DOCustomer> customerList = CurrentClientHelper.ClientCustomers.GetCustomersByRanges(true, true,
                                                                          _selectedAccountFrom,
                                                                          _selectedAccountTo,
                                                                          _selectedSortKeyFrom,
                                                                          _selectedSortKeyTo,
                                                                          _selectedGroupFrom,
                                                                          _selectedGroupTo,
                                                                          _selectedCustomerType);

            List<DOCustomer> tempCustomerList = new List<DOCustomer>();
            
            DOCustomerBalances customerBalance;
            foreach (DOCustomer customer in customerList)
            {
                // The flag is cleared on every fetched customer, including those skipped later, so
                // a reload always starts with nothing tagged.
                customer.HasFinanceCharge = false;

                // Balances are read as at _balancesDate, the date fixed at construction.
                customerBalance = CurrentClientHelper.ClientCustomers.GetCustomerBalances(customer.CustomerID, _balancesDate);

                // Drops customers whose balance in the chosen aged period is exactly zero. A
                // negative balance in that period still passes.
                switch (_miniumBalanceAge)
                {
                    case Month.Period1:
                        if (customerBalance.BalancePeriod1 == 0)
                        {
                            continue;
                        }
                        break;
                    case Month.Period2:
                        if (customerBalance.BalancePeriod2 == 0)
                        {
                            continue;
                        }
                        break;
                    case Month.Period3:
                        if (customerBalance.BalancePeriod3 == 0)
                        {
                            continue;
                        }
                        break;
                }

                // The outstanding balance is the current balance plus the three aged periods. For
                // example, 50 + 30 + 20 + 0 gives 100.
                customer.OutstandingBalance = (customerBalance.BalanceCurrent +
                                               customerBalance.BalancePeriod1 +
                                               customerBalance.BalancePeriod2 +
                                               customerBalance.BalancePeriod3);

                // Customers in overall credit are dropped unless credit balances were requested.
                if ((customer.OutstandingBalance < 0) && (!_includeCreditBalances))
                {
                    continue;
                }

                // A negative current balance is treated as a credit that offsets the aged amounts.
                // Current -40 with periods 30, 20 and 0 gives overdue 10, while current -60 gives
                // -10, which is clamped to 0.
                if (customerBalance.BalanceCurrent < 0)
                {
                    decimal tempCredit = (customerBalance.BalancePeriod1 +
                                          customerBalance.BalancePeriod2 +
                                          customerBalance.BalancePeriod3 +
                                          customerBalance.BalanceCurrent);
                    customer.OverdueBalance = tempCredit > 0 ? tempCredit : 0;
                }
                else
                {
                    // A non-negative current balance is not yet overdue, so only the three periods
                    // count. Periods 30, 20 and 0 give 50, and a negative sum is clamped to 0.
                    decimal tempCredit = (customerBalance.BalancePeriod1 +
                                         customerBalance.BalancePeriod2 +
                                         customerBalance.BalancePeriod3);
                    customer.OverdueBalance = tempCredit > 0 ? tempCredit : 0;
                }

                // Customers with nothing overdue are not listed, even if credit balances were
                // requested.
                if (customer.OverdueBalance == 0)
                {
                    continue;
                }

                decimal customerFinanceRate = 0;

                // The System option uses the application's default overdue interest rate, and the
                // Optional option uses the customer's own rate. Any other option leaves the rate
                // at 0.
                switch (customer.FinanceChargesEnum)
                {
                    case CustomerFinanceCharges.System:
                    customerFinanceRate = (decimal)CurrentApplicationSettingContext.Customers_DefaultOverdueInterestRate;
                            break;
                    case CustomerFinanceCharges.Optional:
                        customerFinanceRate = customer.FinanceChargeRate;
                            break;
                }

                // With a zero rate, FinanceChargeDue is not assigned and keeps whatever the
                // customer object already held, yet the customer is still listed. For example,
                // overdue 200 at rate 1.5 gives 200 × 1.5 / 100 = 3.00.
                if (customerFinanceRate != 0)
                {
                    customer.FinanceChargeDue = (customer.OverdueBalance * customerFinanceRate) / 100;
                }

                tempCustomerList.Add(customer);
            }
            return tempCustomerList;
        }

        /// <summary>
        /// Tags every customer and sets TaggedTotal to the sum of all charges. With an empty
        /// collection the loop never runs and TaggedTotal is unchanged.
        /// </summary>
        private void SetTaggedTotalForAllCustomers()
        {
            foreach (DOCustomer customer in _customers)
            {
                customer.HasFinanceCharge = true;
                TaggedTotal = _customers.Sum(x => x.FinanceChargeDue);
            }
        }

        /// <summary>
        /// Sums FinanceChargeDue over the customers whose flag is set, giving 0 when none are
        /// tagged or the collection is empty. TaggedTotal raises its notification only if the sum
        /// differs from the current value.
        /// </summary>
        public void SetTaggedTotalForSelectedCustomers()
        {
            decimal tempTaggedTotal = 0.00M;

                foreach (DOCustomer customer in _customers)
                {
                    if(customer.HasFinanceCharge == true)
                    {
                        tempTaggedTotal += customer.FinanceChargeDue;
                    }
                }
            TaggedTotal = tempTaggedTotal;
        }

        #endregion //Globals
        #region "Background Worker"
        /// <summary>
        /// Both type arguments are customer lists: the work step produces the filtered list, and
        /// the completion step receives it.
        /// </summary>
        BackgroundTaskManager<List<DOCustomer>, List<DOCustomer>> _bgWorker;

        private void SetupCustomersBackgroundWorker()
        {
            try
            {

                // The first delegate performs all the balance queries and calculations. The second
                // copies the result into Customers.
                _bgWorker = new BackgroundTaskManager<List<DOCustomer>, List<DOCustomer>>(

                    args =>
                    {
                        List<DOCustomer> customers = FilterCustomersByBalances();

                        return customers;
                    },

                    result =>
                    {
                        // This guard covers Customers having been set to null by a caller, which
                        // would otherwise make Clear fail.
                        if (Customers == null)
                        {
                            Customers = new AddRangeObservableCollection<DOCustomer>();
                        }

                        // The existing collection is cleared and refilled rather than replaced, so
                        // views bound to that instance see the new rows without a Customers change
                        // notification.
                        Customers.Clear();
                        Customers.AddRange(result);
                    });
            }
            catch (Exception ex)
            {
                // Failures while building the task are logged and shown with the full exception
                // text. In that case _bgWorker stays null.
                ExceptionHelper.CheckExceptionType(ex, typeof(GlobalException));
                CurrentClientHelper.ClientAudit.LogException(ex, EventCategory.View);
                _messageBoxService.ShowError(ex.ToString());
            }

        }

        /// <summary>
        /// Refreshes the customers.
        /// </summary>
        public void RefreshCustomers()
        {
            // Each call reruns the full filter with the stored criteria and replaces the list
            // contents when it finishes. It depends on SetupCustomersBackgroundWorker having
            // succeeded.
            _bgWorker.RunBackgroundTask();
        }
        #endregion
    }
}
