/*
 * Collects the filter settings for a customer finance charge run and opens a preview of it. The
 * settings are a balance date and a transaction date, ranges of accounts, sort keys and groups, a
 * customer type, a minimum balance age and a credit balance flag. Each property raises change
 * notification with event args built once per type. Several getters fill in defaults on first
 * read, such as the customer type list and the upper ends of the ranges. PrepareCommand reduces
 * the selections to IDs and codes, builds a CustomerFinanceChargesPreviewViewModel from them and
 * shows it as a dialog, reporting and logging any failure.
 */
using System;
using System.Linq;
using System.Collections.ObjectModel;
using Cinch;
using Infusion.DataObjects;
using Infusion.DataObjects.Customers;
using Infusion.CommonUtilities;
using Infusion.CommonUtilities.Helpers;
using Infusion.CommonUtilities.Exceptions;
using System.ComponentModel;
using System.Runtime.Serialization;
using Infusion.DataObjects.Helpers;

namespace Infusion.ViewModels
{
    public class CustomerFinanceChargesViewModel : InfViewModelBase
    {
        #region Fields
        /// <summary>
        /// Starts with the current time of day included; TransactionDate compares only the date
        /// parts, so the time here does not affect that check.
        /// </summary>
        private DateTime _balanceDate = DateTime.Now;
        /// <summary>
        /// Built once and shared by all instances, so raising a change does not create new args
        /// each time.
        /// </summary>
        public static readonly PropertyChangedEventArgs _balanceDateEventArgs = InfObservableHelper.CreateArgs<CustomerFinanceChargesViewModel>(x => x.BalanceDate);

        private DateTime _transactionDate = DateTime.Now;
        public static readonly PropertyChangedEventArgs _transactionDateEventArgs = InfObservableHelper.CreateArgs<CustomerFinanceChargesViewModel>(x => x.TransactionDate);

        private DOCustomer _selectedCustomer;
        public static readonly PropertyChangedEventArgs _selectedCustomerEventArgs = InfObservableHelper.CreateArgs<CustomerFinanceChargesViewModel>(x => x.SelectedCustomer);

        private ObservableCollection<DOLookupExternal> _customerTypes;
        public static readonly PropertyChangedEventArgs _customerTypesEventArgs = InfObservableHelper.CreateArgs<CustomerFinanceChargesViewModel>(x => x.CustomerTypes);

        private Month _selectedMiniumBalanceAge;
        public static readonly PropertyChangedEventArgs _selectedMiniumBalanceAgeEventArgs = InfObservableHelper.CreateArgs<CustomerFinanceChargesViewModel>(x => x.SelectedMiniumBalanceAge);

        private DOLookupExternal _selectedCustomerType;
        public static readonly PropertyChangedEventArgs _selectedCustomerTypeEventArgs = InfObservableHelper.CreateArgs<CustomerFinanceChargesViewModel>(x => x.SelectedCustomerType);

        private string _sortKey;
        public static readonly PropertyChangedEventArgs __sortKeyEventArgs = ObservableHelper.CreateArgs<CustomerFinanceChargesViewModel>(x => x.SortKey);

        /// <summary>
        /// This initial true value does not pass through the OneMonth setter, so
        /// SelectedMiniumBalanceAge keeps the enum's default value until one of the month flags is
        /// set.
        /// </summary>
        private bool _oneMonth = true;

        private bool _twoMonths = false;
        public static readonly PropertyChangedEventArgs _twoMonthsEventArgs = ObservableHelper.CreateArgs<CustomerFinanceChargesViewModel>(x => x.TwoMonths);

        private bool _threeMonths = false;
        public static readonly PropertyChangedEventArgs _threeMonthsEventArgs = ObservableHelper.CreateArgs<CustomerFinanceChargesViewModel>(x => x.ThreeMonths);

        private DOCustomer _selectedAccountFrom;
        public static readonly PropertyChangedEventArgs _selectedAccountFromEventArgs = InfObservableHelper.CreateArgs<CustomerFinanceChargesViewModel>(x => x.SelectedAccountFrom);

        private DOCustomer _selectedAccountTo;
        public static readonly PropertyChangedEventArgs _selectedAccountToEventArgs = InfObservableHelper.CreateArgs<CustomerFinanceChargesViewModel>(x => x.SelectedAccountTo);

        private DOCustomer _selectedSortKeyFrom;
        public static readonly PropertyChangedEventArgs _selectedSortKeyFromEventArgs = InfObservableHelper.CreateArgs<CustomerFinanceChargesViewModel>(x => x.SelectedSortKeyFrom);

        private DOCustomer _selectedSortKeyTo;
        public static readonly PropertyChangedEventArgs _selectedSortKeyToEventArgs = InfObservableHelper.CreateArgs<CustomerFinanceChargesViewModel>(x => x.SelectedSortKeyTo);

        private DOLookupExternal _selectedGroupFrom;
        public static readonly PropertyChangedEventArgs __selectedGroupFromEventArgs = InfObservableHelper.CreateArgs<CustomerFinanceChargesViewModel>(x => x.SelectedGroupFrom);

        private DOLookupExternal _selectedGroupTo;
        public static readonly PropertyChangedEventArgs __selectedGroupToEventArgs = InfObservableHelper.CreateArgs<CustomerFinanceChargesViewModel>(x => x.SelectedGroupTo);

        private bool _includeCreditBalances;
        public static readonly PropertyChangedEventArgs _includeCreditBalancesEventArgs = ObservableHelper.CreateArgs<CustomerFinanceChargesViewModel>(x => x.IncludeCreditBalances);

        public static readonly PropertyChangedEventArgs _oneMonthEventArgs = ObservableHelper.CreateArgs<CustomerFinanceChargesViewModel>(x => x.OneMonth);


        #endregion

        #region Constructor
        public CustomerFinanceChargesViewModel()
        {
            IsFloat = true;
            IsCloseable = true;

            DisplayName = "Customer Finance Charges";
            // Can-execute reads CanExecutePrepareCommand and execute ignores the command
            // parameter; _messageBoxService, _uiVisualizerService and CloseActivePopUpCommand used
            // by this class come from the base class.
            PrepareCommand = new SimpleCommand<object, object>(x => CanExecutePrepareCommand, x => ExecutePrepareCommand());

        }
        #endregion

        #region Properties

        #region DateTime
        public DateTime BalanceDate
        {
            get { return _balanceDate; }
            set
            {
                // The equality guard means setting the same value raises no PropertyChanged, which
                // keeps two-way bindings from looping.
                if (_balanceDate == value) return;
                _balanceDate = value;
                NotifyPropertyChanged(_balanceDateEventArgs);
            }
        }

        public DateTime TransactionDate
        {
            get { return _transactionDate; }
            set
            {
                if (_transactionDate == value)
                    return;

                // Only dates are compared: a balance date of the 10th at 15:00 and a transaction
                // date of the 10th at 09:00 count as the same day and are accepted without a
                // prompt.
                if (value.Date < _balanceDate.Date)
                {
                    // Blocks on a yes/no prompt; answering No leaves _transactionDate unchanged.
                    var result = _messageBoxService.ShowYesNo("Your selected transaction date is earlier than your selected balances date. Do you want to apply this date?", CustomDialogIcons.Question);
                    if (result == CustomDialogResults.Yes)
                    {
                        _transactionDate = value;
                    }
                }
                else
                {
                    _transactionDate = value;
                }
                // Raised even when the user declined, so a bound control rereads the getter and
                // shows the stored date again instead of the rejected one.
                NotifyPropertyChanged(_transactionDateEventArgs);
            }
        }
        #endregion DateTime

        public DOCustomer SelectedCustomer
        {
            get { return _selectedCustomer; }
            set
            {
                if (_selectedCustomer == value)
                    return;
                _selectedCustomer = value;
                NotifyPropertyChanged(_selectedCustomerEventArgs);
            }
        }

        [DataMember]
        public virtual ObservableCollection<DOLookupExternal> CustomerTypes
        {
            get
            {
                if (_customerTypes == null)
                {
                    // Runs only while the field is null, so the lookup call and sort happen on the
                    // first read; later reads return the same collection, and this getter sets the
                    // field without raising a change.
                    var list = CurrentClientHelper.ClientLookup.GetLookupExternalsCached(LookupExternal.Customer_Type, false);
                    list.Sort(new CustomerTypeCodeComparer());

                    _customerTypes = new ObservableCollection<DOLookupExternal>(list);
                }

                return _customerTypes;
            }
            // Assigning null here makes the next read of the getter load and sort the list again.
            set
            {
                if (_customerTypes == value)
                    return;
                _customerTypes = value;
                NotifyPropertyChanged(_customerTypesEventArgs);
            }
        }

        public Month SelectedMiniumBalanceAge
        {
            get { return _selectedMiniumBalanceAge; }
            set
            {
                if (_selectedMiniumBalanceAge == value) return;
                _selectedMiniumBalanceAge = value;
                NotifyPropertyChanged(_selectedMiniumBalanceAgeEventArgs);
            }
        }

        public DOLookupExternal SelectedCustomerType
        {
            get
            {
                if (_selectedCustomerType == null)
                {
                    // The default customer type is the first entry after sorting; if the list is
                    // empty the field stays null and the getter tries again on the next read.
                    _selectedCustomerType = CustomerTypes.FirstOrDefault();

                    // Only when defaulting, the placeholder entries "** All **" and "** Unassigned
                    // **" get LookupID 0; this changes the object inside CustomerTypes itself, and
                    // a value picked through the setter is not adjusted.
                    if (_selectedCustomerType != null && (_selectedCustomerType.Code == "** All **" || _selectedCustomerType.Code == "** Unassigned **"))
                        _selectedCustomerType.LookupID = 0;
                }

                return _selectedCustomerType;
            }
            set
            {
                if (_selectedCustomerType == value) return;
                _selectedCustomerType = value;
                NotifyPropertyChanged(_selectedCustomerTypeEventArgs);
            }
        }

        public string SortKey
        {
            get { return _sortKey; }
            set
            {
                if (_sortKey == value) return;
                _sortKey = value;
                NotifyPropertyChanged(__sortKeyEventArgs);
            }
        }

        #region Account Selection
        public DOCustomer SelectedAccountFrom
        {
            get { return _selectedAccountFrom; }
            set
            {
                if (_selectedAccountFrom == value)
                    return;
                _selectedAccountFrom = value;
                NotifyPropertyChanged(_selectedAccountFromEventArgs);
            }
        }

        public DOCustomer SelectedAccountTo
        {
            get
            {
                // With no account chosen, a new customer whose only set value is CustomerIDNatural
                // "999999999" becomes the upper end, so this getter never returns null;
                // ExecutePrepareCommand parses that string when CustomerID is 0.
                if (_selectedAccountTo == null) _selectedAccountTo = new DOCustomer() { CustomerIDNatural = "999999999" };
                return _selectedAccountTo;
            }
            set
            {
                if (_selectedAccountTo == value)
                    return;
                _selectedAccountTo = value;
                NotifyPropertyChanged(_selectedAccountToEventArgs);
            }
        }
        #endregion Account Selection

        #region SortKey Selection
        public DOCustomer SelectedSortKeyFrom
        {
            get { return _selectedSortKeyFrom; }
            set
            {
                if (_selectedSortKeyFrom == value)
                    return;
                _selectedSortKeyFrom = value;
                NotifyPropertyChanged(_selectedSortKeyFromEventArgs);
            }
        }

        public DOCustomer SelectedSortKeyTo
        {
            get
            {
                // Same pattern as SelectedAccountTo: a new customer whose CustomerCode is fifteen
                // Z characters becomes the default upper end of the sort key range.
                if (_selectedSortKeyTo == null) _selectedSortKeyTo = new DOCustomer() { CustomerCode = "ZZZZZZZZZZZZZZZ" };
                return _selectedSortKeyTo;
            }
            set
            {
                if (_selectedSortKeyTo == value)
                    return;
                _selectedSortKeyTo = value;
                NotifyPropertyChanged(_selectedSortKeyToEventArgs);
            }
        }
        #endregion SortKey Selection

        #region Group
        public DOLookupExternal SelectedGroupFrom
        {
            get { return _selectedGroupFrom; }
            set
            {
                if (_selectedGroupFrom == value)
                    return;
                _selectedGroupFrom = value;
                NotifyPropertyChanged(__selectedGroupFromEventArgs);
            }
        }

        public DOLookupExternal SelectedGroupTo
        {
            get
            {
                // Same pattern for groups: a new lookup whose Code is fifteen Z characters becomes
                // the default upper end when no group is chosen.
                if (_selectedGroupTo == null) _selectedGroupTo = new DOLookupExternal() { Code = "ZZZZZZZZZZZZZZZ" };
                return _selectedGroupTo;
            }
            set
            {
                if (_selectedGroupTo == value)
                    return;
                _selectedGroupTo = value;
                NotifyPropertyChanged(__selectedGroupToEventArgs);
            }
        }
        #endregion Group

        public bool IncludeCreditBalances
        {
            get { return _includeCreditBalances; }
            set
            {
                if (_includeCreditBalances == value) return;
                _includeCreditBalances = value;
                NotifyPropertyChanged(_includeCreditBalancesEventArgs);
            }
        }

        public bool OneMonth
        {
            get { return _oneMonth; }
            set
            {
                if (_oneMonth == value) return;
                _oneMonth = value;
                // Setting a flag to true pushes its Month into SelectedMiniumBalanceAge, while
                // setting it to false changes nothing; the three flags are not cleared by one
                // another here, so the age follows whichever flag was last set true.
                if (value) SelectedMiniumBalanceAge = Month.One;
                NotifyPropertyChanged(_oneMonthEventArgs);
            }
        }
        public bool TwoMonths
        {
            get { return _twoMonths; }
            set
            {
                if (_twoMonths == value) return;
                _twoMonths = value;
                if (value) SelectedMiniumBalanceAge = Month.Two;
                NotifyPropertyChanged(_twoMonthsEventArgs);
            }
        }

        public bool ThreeMonths
        {
            get { return _threeMonths; }
            set
            {
                if (_threeMonths == value) return;
                _threeMonths = value;
                if (value) SelectedMiniumBalanceAge = Month.Three;
                NotifyPropertyChanged(_threeMonthsEventArgs);
            }
        }

        #endregion Properties

        #region Commands

        #region PrepareCommand
        public SimpleCommand<object, object> PrepareCommand { get; private set; }

        /// <summary>
        /// Always true, so the prepare action is never disabled by this view model.
        /// </summary>
        public bool CanExecutePrepareCommand { get { return true; } }

        private void ExecutePrepareCommand()
        {
            try
            {
                // Any open popup is closed before the preview is built and shown.
                CloseActivePopUpCommand.Execute(true);

                // No lower account selected maps to 0 as the starting ID.
                var selectedAccountFrom = SelectedAccountFrom != null ? SelectedAccountFrom.CustomerID : 0;
                var selectedAccountTo = SelectedAccountTo != null ? SelectedAccountTo.CustomerID : 0;
                // A CustomerID of 0, as on the default upper-end object, falls back to parsing
                // CustomerIDNatural: "999999999" gives 999999999, which fits in an int. A
                // non-numeric natural ID would throw here and land in the catch below.
                if (selectedAccountTo == 0)
                {
                    selectedAccountTo = Convert.ToInt32(SelectedAccountTo.CustomerIDNatural);
                }

                // Missing sort keys become empty strings rather than null before they are passed
                // on.
                var selectedSortKeyFrom = SelectedSortKeyFrom != null ? SelectedSortKeyFrom.CustomerCode : string.Empty;
                var selectedSortKeyTo = SelectedSortKeyTo != null ? SelectedSortKeyTo.CustomerCode : string.Empty;

                // Account and sort key bounds are reduced to IDs and codes, while groups and the
                // customer type are passed as whole lookup objects.
                var customerFinanceChargePreview = new CustomerFinanceChargesPreviewViewModel(
                    selectedAccountFrom,
                    selectedAccountTo,
                    selectedSortKeyFrom,
                    selectedSortKeyTo,
                    SelectedGroupFrom,
                    SelectedGroupTo,
                    SelectedCustomerType,
                    SelectedMiniumBalanceAge,
                    IncludeCreditBalances,
                    BalanceDate,
                    TransactionDate
                    );

                // Shows the preview modally inside the generic window, so this call returns only
                // after that dialog closes.
                _uiVisualizerService.ShowDialog("Common.GenericWindow", customerFinanceChargePreview);
            }
            catch (Exception exception)
            {
                // Any failure while building or showing the preview goes to ExceptionHelper first,
                // then its message is shown to the user and it is logged to the client audit under
                // the General category.
                ExceptionHelper.CheckExceptionType(exception, typeof(GlobalException));
                _messageBoxService.ShowError(exception.Message);
                CurrentClientHelper.ClientAudit.LogException(exception, EventCategory.General);
            }
        }

        #endregion PrepareCommand
        #endregion Commands
    }
}
