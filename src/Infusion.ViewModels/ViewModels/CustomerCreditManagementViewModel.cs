/*
 * Collects the filter ranges for a customer credit management run and, on OK, closes the popup and
 * opens a preview dialog built from them. Each selection is a property that raises a change
 * notification, through a static PropertyChangedEventArgs, only when the new value differs from
 * the stored one. The "To" selections for account, sort key and group fill themselves with default
 * objects when read while unset, so the OK handler can read their members without null checks.
 * Customer types come from a cached lookup and are sorted, and the default customer type is the
 * first of them.
 */
using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Runtime.Serialization;
using Cinch;
using Infusion.BFClient;
using Infusion.CommonUtilities;
using Infusion.CommonUtilities.Exceptions;
using Infusion.CommonUtilities.Helpers;
using Infusion.DataObjects;
using Infusion.DataObjects.Customers;
using Infusion.DataObjects.Helpers;

namespace Infusion.ViewModels
{
    public class CustomerCreditManagementViewModel : InfViewModelBase
    {
        #region Constructors
        public CustomerCreditManagementViewModel()
        {
            IsFloat = true;

            DisplayName = @"Customer Credit Management";
            IsCloseable = true;
            //We must define the OK Command
            OKCommand = new SimpleCommand<object, object>(x => CanExecuteOKCommand, x =>
                                                                                        {
                                                                                            ExecuteOKCommand();
                                                                                        });
        }

        /// <summary>
        /// Always true, so the OK command is never disabled.
        /// </summary>
        private bool CanExecuteOKCommand
        {
            get { return true; }
        }

        /// <summary>
        /// Function used as the Do method for the OKCommand.
        /// </summary>
        private void ExecuteOKCommand()
        {
            try
            {
                // The popup is closed before the filters are read, so it is already gone when the
                // preview opens or when an error below is reported.
                CloseActivePopUpCommand.Execute(true);
                // A From account that was never chosen is passed to the preview as 0.
                var accountFrom = SelectedAccountFrom != null ? SelectedAccountFrom.CustomerID : 0;
                var accountTo = SelectedAccountTo != null ? SelectedAccountTo.CustomerID : 0;
                // SelectedAccountTo is never null because its getter builds a default, so when the
                // To account has CustomerID 0 the natural ID string is parsed instead. For
                // example, the default CustomerIDNatural "999999999" becomes 999999999. A natural
                // ID that is not a valid Int32 makes Convert.ToInt32 throw, and the catch below
                // handles it.
                if (accountTo == 0) accountTo = Convert.ToInt32(SelectedAccountTo.CustomerIDNatural);

                // An unset From sort key becomes an empty string. The To sort key always has an
                // object to read because its getter supplies a default.
                var sortKeyFrom = SelectedSortKeyFrom != null ? SelectedSortKeyFrom.CustomerCode : string.Empty;
                var sortKeyTo = SelectedSortKeyTo != null ? SelectedSortKeyTo.CustomerCode : string.Empty;

                // The group range and customer type are passed as objects. SelectedGroupFrom may
                // be null here, and so may SelectedCustomerType when the lookup list is empty.
                var previewCustomerCreditManagementViewModel = new CustomerCreditManagementPreviewViewModel(accountFrom, accountTo, sortKeyFrom, sortKeyTo,  SelectedGroupFrom, SelectedGroupTo, SelectedCustomerType, BalancesDate);
                _uiVisualizerService.ShowDialog("Common.GenericWindow", previewCustomerCreditManagementViewModel);
            }
            catch (Exception ex)
            {
                // Any failure above, including a parse error on the To account, goes to the type
                // check first, then its message is shown and it is logged to the client audit
                // under the Client category.
                ExceptionHelper.CheckExceptionType(ex, typeof(GlobalException));

                _messageBoxService.ShowError(ex.Message);
                CurrentClientHelper.ClientAudit.LogException(ex, EventCategory.Client);
            }
        }

        public SimpleCommand<object, object> OKCommand { get; private set; }

        #endregion

        #region Data Members

        /// <summary>
        /// Each args object is built once per type and reused for every notification of that
        /// property.
        /// </summary>
        public static readonly PropertyChangedEventArgs _balancesDateEventArgs = InfObservableHelper.CreateArgs<CustomerCreditManagementViewModel>(x => x.BalancesDate);
        /// <summary>
        /// Defaults to the current date and time at the moment the view model is created.
        /// </summary>
        private DateTime _balancesDate = DateTime.Now;
        public DateTime BalancesDate
        {
            get { return _balancesDate; }
            set
            {
                // DateTime compares by value, so assigning the same instant again raises no
                // notification.
                if(_balancesDate != value)
                {
                    _balancesDate = value;
                    NotifyPropertyChanged(_balancesDateEventArgs);
                }
            }
        }

        public static readonly PropertyChangedEventArgs _selectedAccountFromEventArgs = InfObservableHelper.CreateArgs<CustomerCreditManagementViewModel>(x => x.SelectedAccountFrom);
        private DOCustomer _selectedAccountFrom;
        public DOCustomer SelectedAccountFrom
        {
            get { return _selectedAccountFrom; }
            set
            {
                if (_selectedAccountFrom != value)
                {
                    _selectedAccountFrom = value;
                    NotifyPropertyChanged(_selectedAccountFromEventArgs);
                }
            }
        }

        public static readonly PropertyChangedEventArgs _selectedAccountToEventArgs = InfObservableHelper.CreateArgs<CustomerCreditManagementViewModel>(x => x.SelectedAccountTo);
        private DOCustomer _selectedAccountTo;
        public DOCustomer SelectedAccountTo
        {
            get
            {
                // Reading an unset To account stores a new DOCustomer whose CustomerIDNatural is
                // "999999999". The fallback is written straight to the field, so no change
                // notification is raised for it. Assigning null later only makes the next read
                // rebuild the default.
                if (_selectedAccountTo == null)
                {
                    _selectedAccountTo = new DOCustomer();
                    _selectedAccountTo.CustomerIDNatural = "999999999";
                }
                return _selectedAccountTo;
            }
            set
            { 
                if (_selectedAccountTo != value)
                {
                    _selectedAccountTo = value;
                    NotifyPropertyChanged(_selectedAccountToEventArgs);
                }
            }
        }

        public static readonly PropertyChangedEventArgs _selectedSortKeyFromEventArgs = InfObservableHelper.CreateArgs<CustomerCreditManagementViewModel>(x => x.SelectedSortKeyFrom);
        private DOCustomer _selectedSortKeyFrom;
        public DOCustomer SelectedSortKeyFrom
        {
            get { return _selectedSortKeyFrom; }
            set
            {
                if (_selectedSortKeyFrom != value)
                {
                    _selectedSortKeyFrom = value;
                    NotifyPropertyChanged(_selectedSortKeyFromEventArgs);
                }
            }
        }

        public static readonly PropertyChangedEventArgs _selectedSortKeyToEventArgs = InfObservableHelper.CreateArgs<CustomerCreditManagementViewModel>(x => x.SelectedSortKeyTo);
        private DOCustomer _selectedSortKeyTo;
        public DOCustomer SelectedSortKeyTo
        {
            get
            {
                // Same lazy fallback as the To account: an unset To sort key becomes a new
                // DOCustomer with CustomerCode "ZZZZZZZZZZZZZZZ", stored without a notification.
                if (_selectedSortKeyTo == null)
                {
                    _selectedSortKeyTo = new DOCustomer();
                    _selectedSortKeyTo.CustomerCode = "ZZZZZZZZZZZZZZZ";
                }
                return _selectedSortKeyTo;
            }
            set
            {
                if (_selectedSortKeyTo != value)
                {
                    _selectedSortKeyTo = value;
                    NotifyPropertyChanged(_selectedSortKeyToEventArgs);
                }
            }
        }

        public static readonly PropertyChangedEventArgs __selectedGroupFromEventArgs = InfObservableHelper.CreateArgs<CustomerCreditManagementViewModel>(x => x.SelectedGroupFrom);
        private DOLookupExternal _selectedGroupFrom;
        public DOLookupExternal SelectedGroupFrom
        {
            get { return _selectedGroupFrom; }
            set
            {
                if (_selectedGroupFrom != value)
                {
                    _selectedGroupFrom = value;
                    NotifyPropertyChanged(__selectedGroupFromEventArgs);
                }
            }
        }

        public static readonly PropertyChangedEventArgs __selectedGroupToEventArgs = InfObservableHelper.CreateArgs<CustomerCreditManagementViewModel>(x => x.SelectedGroupTo);
        private DOLookupExternal _selectedGroupTo;
        public DOLookupExternal SelectedGroupTo
        {
            get
            {
                // An unset To group becomes a new DOLookupExternal with Code "ZZZZZZZZZZZZZZZ". It
                // is stored without notification and rebuilt on the next read if null is assigned.
                if (_selectedGroupTo == null)
                {
                    _selectedGroupTo = new DOLookupExternal();
                    _selectedGroupTo.Code = "ZZZZZZZZZZZZZZZ";
                }
                return _selectedGroupTo;
            }
            set
            {
                if (_selectedGroupTo != value)
                {
                    _selectedGroupTo = value;
                    NotifyPropertyChanged(__selectedGroupToEventArgs);
                }
            }
        }

        public static readonly PropertyChangedEventArgs _customerTypesEventArgs = InfObservableHelper.CreateArgs<CustomerCreditManagementViewModel>(x => x.CustomerTypes);
        private ObservableCollection<DOLookupExternal> _customerTypes;
        [DataMember()]
        public virtual ObservableCollection<DOLookupExternal> CustomerTypes
        {
            get
            {
                // The lookup is fetched on first read only. This lazy load raises no notification;
                // only the setter does.
                if (_customerTypes == null)
                {
                    var list = CurrentClientHelper.ClientLookup.GetLookupExternalsCached(LookupExternal.CustomerType, false);
                    //Sort the list
                    list.Sort(new CustomerTypeCodeComparer());
                    // The list is sorted in place with CustomerTypeCodeComparer before wrapping,
                    // so bindings and the default selection below follow the comparer's order.
                    _customerTypes = new ObservableCollection<DOLookupExternal>(list);
                }
                return _customerTypes;
            }
            set
            {
                if (_customerTypes != value)
                {
                    _customerTypes = value;
                    NotifyPropertyChanged(_customerTypesEventArgs);
                }
            }
        }

        public static readonly PropertyChangedEventArgs _selectedCustomerTypeEventArgs = InfObservableHelper.CreateArgs<CustomerCreditManagementViewModel>(x => x.SelectedCustomerType);
        private DOLookupExternal _selectedCustomerType;
        public DOLookupExternal SelectedCustomerType
        {
            get
            {
                if (_selectedCustomerType == null)
                {
                    // On first read the selection falls back to the first customer type in sorted
                    // order. With an empty list it stays null, and the fallback is retried on
                    // every read.
                    _selectedCustomerType = CustomerTypes.FirstOrDefault();
                    // If that first entry is one of the pseudo entries "** All **" or "**
                    // Unassigned **", its LookupID is set to 0. This changes the same object that
                    // CustomerTypes holds, so the list entry carries the 0 too.
                    if (_selectedCustomerType != null &&
                        (_selectedCustomerType.Code == "** All **" ||
                         _selectedCustomerType.Code == "** Unassigned **"))
                        _selectedCustomerType.LookupID = 0;

                }
                return _selectedCustomerType;
            }
            set
            {
                if (_selectedCustomerType != value)
                {
                    _selectedCustomerType = value;
                    NotifyPropertyChanged(_selectedCustomerTypeEventArgs);
                }
            }
        }

        #endregion 
    }
}
