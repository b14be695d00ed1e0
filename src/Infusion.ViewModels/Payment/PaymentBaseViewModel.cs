/*
 * Backs a payment entry screen: the user picks a bank account and payment method, and the screen
 * shows a customer's outstanding payments with running gross, discount and nett totals. Choosing a
 * bank account raises PropertyChanged on the SelectedBankAccount wrapper. The handler for that
 * event refreshes IsPaymentsEnabled and reloads CustomerPayments through a background task. That
 * reload happens only if SelectedCustomerID is already non-zero, so the customer must be set
 * before the account changes. Ending a row edit in the payments grid calls RecalculateTotals,
 * which rebuilds the totals from every row in CustomerPayments.
 */
#region

using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Windows.Data;
using Cinch;
using Infusion.BFProxy;
using Infusion.CommonUtilities;
using Infusion.CommonUtilities.Exceptions;
using Infusion.CommonUtilities.Helpers;
using Infusion.DataObjects;
using Infusion.DataObjects.Customers;
using Infusion.DataObjects.Financials;
using Infusion.DataObjects.Helpers;

#endregion

namespace Infusion.ViewModels
{
    public class PaymentBaseViewModel : InfViewModelBase
    {
        #region Fields

        /// <summary>
        /// Starts as the local date and time at which the view model is constructed, until the user
        /// picks another date.
        /// </summary>
        private DateTime _paymentDate = DateTime.Now;

        #endregion Fields

        #region Constructor

        public PaymentBaseViewModel()
        {
            // The command can always run, and each run only recalculates the totals from the
            // current rows.
            RowEditEndedCommand = new SimpleCommand<object, object>(
                    x => CanExecuteRowEditEndedCommand,
                    x => ExecuteRowEditEndedCommand());

            // The wrappers share this view model as parent and reuse the cached change args, so
            // their notifications go out under this view model's property names.
            SelectedBankAccount = new DataWrapper<DOFinAccountGL>(this, _selectedBankAccountChangeArgs);
            InternalNotes = new DataWrapper<String>(this, _internalNotesChangeArgs);

            // Attaches the static rule, so the wrapper reports the message "Please select a Bank
            // Account." while its DataValue is null.
            SelectedBankAccount.AddRule(_bankAccountEmptyRule);

            //get all bank accounts and set them
            BankAccounts = new ObservableCollection<DOFinAccountGL>(CurrentClientHelper.ClientFinancial.GetAllBankAccounts());

            //test code to avoid default dispatch bank account
            SelectedBankAccount.DataValue = null;
        }

        #endregion Constructor

        #region Commands

        private bool CanExecuteRowEditEndedCommand => true;

        public SimpleCommand<object, object> RowEditEndedCommand { get; private set; }

        /// <summary>
        /// Handles the end of a grid row edit. Any exception from the recalculation goes through
        /// the helper's type check, is shown in an error box and is logged under event category
        /// IFC1000.
        /// </summary>
        private void ExecuteRowEditEndedCommand()
        {
            try
            {
                RecalculateTotals();
            }
            catch (Exception ex)
            {
                ExceptionHelper.CheckExceptionType(ex, typeof(GlobalException));
                _messageBoxService.ShowError(ex.Message);
                CurrentClientHelper.ClientAudit.LogException(ex, EventCategory.IFC1000);
            }
        }

        #endregion Commands

        #region Properties

        public ObservableCollection<DOFinAccountGL> BankAccounts
        {
            get { return _bankAccounts; }
            // Reassigning the same instance is ignored. A non-null collection also gets its
            // default collection view cached before listeners are notified.
            set
            {
                if (_bankAccounts == value)
                    return;

                _bankAccounts = value;

                if (_bankAccounts != null)
                    _bankAccountsCV = CollectionViewSource.GetDefaultView(_bankAccounts);

                NotifyPropertyChanged(_bankAccountsEventArgs);
            }
        }

        /// <summary>
        /// Gets the SelectedBankAccount
        /// </summary>
        public DataWrapper<DOFinAccountGL> SelectedBankAccount
        {
            get { return _selectedBankAccount; }
            // Removing the handler before adding it keeps it attached only once, even if the same
            // wrapper is set again.
            private set
            {
                if (_selectedBankAccount == value)
                    return;

                _selectedBankAccount = value;
                NotifyPropertyChanged(_selectedBankAccountChangeArgs);
                _selectedBankAccount.PropertyChanged -= _selectedBankAccount_PropertyChanged;
                _selectedBankAccount.PropertyChanged += _selectedBankAccount_PropertyChanged;
            }
        }

        /// <summary>
        /// Runs on any property change of the bank account wrapper, not only on a change of
        /// DataValue. It first refreshes IsPaymentsEnabled, which has no setter of its own. It then
        /// assigns CustomerPayments inside the background work delegate, so it is the
        /// CustomerPayments setter, not the empty completion callback, that picks the first row and
        /// notifies the view. The worker argument and return value are placeholders of 0.
        /// </summary>
        private void _selectedBankAccount_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            NotifyPropertyChanged(_isPaymentsEnabledEventArgs);

            var bgTask = new BackgroundTaskManager<int, int>(
                args =>
                {
                    if (SelectedCustomerID != 0)
                        CustomerPayments = new ObservableCollection<DOCustomerOpen>(CurrentClientHelper.ClientCustomers.GetCustomerPaymentsOutstanding(SelectedCustomerID));
                    return 0;
                },
                result => { }) { WorkerArgument = 0 };
            bgTask.RunBackgroundTask();
        }

        public ObservableCollection<DOLookupExternal> PaymentMethods
        {
            // The getter loads lazily: the first read, or the first read after null is assigned,
            // fetches the cached lookup sorted by Description. That read also sets
            // SelectedPaymentMethod as a side effect.
            get
            {
                if (_paymentMethods == null)
                {
                    _paymentMethods = new ObservableCollection<DOLookupExternal>(CurrentClientHelper.ClientLookup.GetLookupExternalsCached(CommonUtilities.LookupExternal.DbfBaPaymentMeth, false).OrderBy(x => x.Description));
                    // Prefers the entry described exactly as "Cheque" and falls back to the first
                    // sorted entry. SingleOrDefault throws if two entries share that description,
                    // and the selection is null if the lookup is empty.
                    var selectedMethod = _paymentMethods.SingleOrDefault(x => x.Description == "Cheque");
                    if (selectedMethod == null)
                        selectedMethod = _paymentMethods.FirstOrDefault();

                    SelectedPaymentMethod = selectedMethod;
                }
                return _paymentMethods;
            }
            set
            {
                if (_paymentMethods == value)
                    return;

                _paymentMethods = value;
                NotifyPropertyChanged(_paymentMethodsEventArgs);
            }
        }

        public DOLookupExternal SelectedPaymentMethod
        {
            get { return _selectedPaymentMethod; }
            set
            {
                if (_selectedPaymentMethod == value)
                    return;

                _selectedPaymentMethod = value;
                NotifyPropertyChanged(_selectedPaymentMethodEventArgs);
            }
        }

        /// <summary>
        /// Derived from the wrapper rather than stored, so it changes only through the notification
        /// raised in _selectedBankAccount_PropertyChanged.
        /// </summary>
        public bool IsPaymentsEnabled => SelectedBankAccount.DataValue != null;

        public DataWrapper<String> InternalNotes
        {
            get { return _internalNotes; }
            private set
            {
                if (_internalNotes == value)
                    return;

                _internalNotes = value;
                NotifyPropertyChanged(_internalNotesChangeArgs);
            }
        }

        /// <summary>
        /// Gets the InternalNotesVM
        /// </summary>
        public CombinedNotesViewModel InternalNotesVM
        {
            get { return _internalNotesVM; }
            set
            {
                if (_internalNotesVM == value)
                    return;

                _internalNotesVM = value;
                NotifyPropertyChanged(_internalNotesVMEventArgs);
            }
        }

        public ObservableCollection<DOCustomerOpen> CustomerPayments
        {
            get { return _customerPayments; }
            // Assigning a collection selects its first row, so an empty list clears the selection
            // to null. Assigning null leaves the previous selection as it was. The selection's
            // notification is raised before this property's notification.
            set
            {
                if (_customerPayments == value)
                    return;

                _customerPayments = value;

                if (_customerPayments != null)
                {
                    SelectedCustomerPayment = _customerPayments.FirstOrDefault();
                }
                NotifyPropertyChanged(_customerPaymentsEventArgs);
            }
        }

        /// <summary>
        /// Gets the SelectedCustomerPayment
        /// </summary>
        public DOCustomerOpen SelectedCustomerPayment
        {
            get { return _selectecCustomerPayment; }
            set
            {
                if (_selectecCustomerPayment == value)
                    return;

                _selectecCustomerPayment = value;
                NotifyPropertyChanged(_selectecCustomerPaymentEventArgs);
            }
        }

        public int SelectedCustomerID
        {
            get { return _selectedCustomerID; }
            // Changing the ID alone does not reload payments; only a later change on the bank
            // account wrapper reads it.
            set
            {
                if (_selectedCustomerID == value)
                    return;
                _selectedCustomerID = value;

                NotifyPropertyChanged(_selectedCustomerIDEventArgs);
            }
        }

        public DateTime PaymentDate
        {
            get { return _paymentDate; }
            set
            {
                if (_paymentDate == value)
                    return;
                _paymentDate = value;

                NotifyPropertyChanged(_paymentDateEventArgs);
            }
        }

        public Double GrossAmount
        {
            get { return _grossAmount; }
            // Comparison is exact on doubles, so any non-identical value, however small the
            // difference, raises a notification.
            set
            {
                if (_grossAmount == value)
                    return;
                _grossAmount = value;
                NotifyPropertyChanged(_grossAmountEventArgs);
            }
        }

        public Double UnallocatedAmount
        {
            get { return _unallocatedAmount; }
            set
            {
                if (_unallocatedAmount == value)
                    return;
                _unallocatedAmount = value;
                NotifyPropertyChanged(_unallocatedAmountEventArgs);
            }
        }

        public Double DiscountAmount
        {
            get { return _discountAmount; }
            set
            {
                if (_discountAmount == value)
                    return;
                _discountAmount = value;

                NotifyPropertyChanged(_discountAmountEventArgs);
            }
        }

        /// <summary>
        /// is the nett amount, gross less discount
        /// </summary>
        public Double NettAmount
        {
            get { return _nettAmount; }
            set
            {
                if (_nettAmount == value)
                    return;

                _nettAmount = value;

                NotifyPropertyChanged(_nettAmountEventArgs);
            }
        }

        public virtual bool IsPrintRecepit
        {
            get { return _isPrintRecepit; }
            set
            {
                if (_isPrintRecepit == value)
                    return;

                _isPrintRecepit = value;

                NotifyPropertyChanged(isPrintRecepitEventArgs);
            }
        }

        public virtual bool IsEmailRecepit
        {
            get { return _isEmailRecepit; }
            set
            {
                if (_isEmailRecepit == value)
                    return;

                _isEmailRecepit = value;

                NotifyPropertyChanged(isEmailRecepitEventArgs);
            }
        }

        #endregion Properties

        #region Private Helpers

        /// <summary>
        /// Writes the backing fields directly, so no notifications fire during the loop; gross and
        /// discount are announced once at the end. Each step adds in decimal and converts back to
        /// double. Example: rows posted 100 and 50 with discounts 5 and 0 give gross 150, discount
        /// 5 and nett 145. CustomerPayments must be non-null here.
        /// </summary>
        private void RecalculateTotals()
        {
            _grossAmount = 0;
            _discountAmount = 0;
            foreach (var customerPayment in CustomerPayments)
            {
                // GrossAmount reads _grossAmount, so each pass adds this row's posted amount to
                // the running sum, which was zeroed above.
                _grossAmount = (double)((decimal)GrossAmount + customerPayment.PostedAmount);
                _discountAmount = (double)((decimal)DiscountAmount + customerPayment.Discount);
            }

            // Goes through the property setter, so NettAmount raises its own notification only
            // when the value actually changes.
            NettAmount = GrossAmount - DiscountAmount;
            NotifyPropertyChanged(_grossAmountEventArgs);
            NotifyPropertyChanged(_discountAmountEventArgs);
        }

        #region Fields

        private ICollectionView _bankAccountsCV;
        /// <summary>
        /// A single static rule shared by every instance. The delegate casts its argument, so the
        /// rule can only be attached to a DataWrapper&lt;DOFinAccountGL&gt;. Returning true marks
        /// the rule as broken, which happens when no account is chosen.
        /// </summary>
        private static SimpleRule _bankAccountEmptyRule = new SimpleRule(
            "DataValue",
            "Please select a Bank Account.",
            domainObject =>
            {
                bool result = false;

                var dw = (DataWrapper<DOFinAccountGL>)domainObject;
                result = (dw.DataValue == null);

                return result;
            });

        private ObservableCollection<DOFinAccountGL> _bankAccounts;
        /// <summary>
        /// Each PropertyChangedEventArgs field is created once from a property expression and
        /// reused for every notification of that property.
        /// </summary>
        public static readonly PropertyChangedEventArgs _bankAccountsEventArgs = DataObjects.Helpers.InfObservableHelper.CreateArgs<CustomerPrepareQuoteViewModel>(
            x => x.BankAccounts);

        private static readonly PropertyChangedEventArgs _selectedBankAccountChangeArgs = DataObjects.Helpers.InfObservableHelper.CreateArgs<PaymentBaseViewModel>(
            x => x.SelectedBankAccount);

        private DataWrapper<DOFinAccountGL> _selectedBankAccount;

        private ObservableCollection<DOLookupExternal> _paymentMethods;
        public static readonly PropertyChangedEventArgs _paymentMethodsEventArgs = DataObjects.Helpers.InfObservableHelper.CreateArgs<PaymentBaseViewModel>(
            x => x.PaymentMethods);

        private DOLookupExternal _selectedPaymentMethod;
        public static readonly PropertyChangedEventArgs _selectedPaymentMethodEventArgs = DataObjects.Helpers.InfObservableHelper.CreateArgs<PaymentBaseViewModel>(
            x => x.SelectedPaymentMethod);

        public static readonly PropertyChangedEventArgs _isPaymentsEnabledEventArgs = DataObjects.Helpers.InfObservableHelper.CreateArgs<PaymentBaseViewModel>(
            x => x.IsPaymentsEnabled);

        private static readonly PropertyChangedEventArgs _internalNotesChangeArgs = DataObjects.Helpers.InfObservableHelper.CreateArgs<PaymentBaseViewModel>(
            x => x.InternalNotes);

        private DataWrapper<string> _internalNotes;

        private CombinedNotesViewModel _internalNotesVM;
        public static readonly PropertyChangedEventArgs _internalNotesVMEventArgs = DataObjects.Helpers.InfObservableHelper.CreateArgs<PaymentBaseViewModel>(
             x => x.InternalNotesVM);

        private ObservableCollection<DOCustomerOpen> _customerPayments;
        public static readonly PropertyChangedEventArgs _customerPaymentsEventArgs = DataObjects.Helpers.InfObservableHelper.CreateArgs<CustomerPaymentViewModel>(
                x => x.CustomerPayments);

        /// <summary>
        /// Backing field for SelectedCustomerPayment. It is set to the first row whenever
        /// CustomerPayments is assigned a non-null collection.
        /// </summary>
        private DOCustomerOpen _selectecCustomerPayment;
        public static readonly PropertyChangedEventArgs _selectecCustomerPaymentEventArgs = DataObjects.Helpers.InfObservableHelper.CreateArgs<PaymentBaseViewModel>(
                    x => x.SelectedCustomerPayment);

        private int _selectedCustomerID;
        public static readonly PropertyChangedEventArgs _selectedCustomerIDEventArgs = DataObjects.Helpers.InfObservableHelper.CreateArgs<PaymentBaseViewModel>(
           x => x.SelectedCustomerID);

        public static readonly PropertyChangedEventArgs _paymentDateEventArgs = DataObjects.Helpers.InfObservableHelper.CreateArgs<PaymentBaseViewModel>(
           x => x.PaymentDate);

        /// <summary>
        /// The backing fields for the three totals are written both through their setters and
        /// directly by RecalculateTotals.
        /// </summary>
        private double _grossAmount;
        public static readonly PropertyChangedEventArgs _grossAmountEventArgs = DataObjects.Helpers.InfObservableHelper.CreateArgs<PaymentBaseViewModel>(x => x.GrossAmount);

        private double _unallocatedAmount;
        public static readonly PropertyChangedEventArgs _unallocatedAmountEventArgs = DataObjects.Helpers.InfObservableHelper.CreateArgs<PaymentBaseViewModel>(x => x.UnallocatedAmount);

        private double _discountAmount;
        public static readonly PropertyChangedEventArgs _discountAmountEventArgs = DataObjects.Helpers.InfObservableHelper.CreateArgs<PaymentBaseViewModel>(x => x.DiscountAmount);

        private double _nettAmount;
        public static readonly PropertyChangedEventArgs _nettAmountEventArgs = DataObjects.Helpers.InfObservableHelper.CreateArgs<PaymentBaseViewModel>(x => x.NettAmount);

        /// <summary>
        /// Backing fields for the virtual receipt flags. A derived class that overrides the flags
        /// may bypass these fields.
        /// </summary>
        private bool _isPrintRecepit;
        public static readonly PropertyChangedEventArgs isPrintRecepitEventArgs = DataObjects.Helpers.InfObservableHelper.CreateArgs<PaymentBaseViewModel>(
           x => x.IsPrintRecepit);

        private bool _isEmailRecepit;
        public static readonly PropertyChangedEventArgs isEmailRecepitEventArgs = DataObjects.Helpers.InfObservableHelper.CreateArgs<PaymentBaseViewModel>(
           x => x.IsEmailRecepit);

        #endregion Fields

        #endregion Private Helpers
    }
}
