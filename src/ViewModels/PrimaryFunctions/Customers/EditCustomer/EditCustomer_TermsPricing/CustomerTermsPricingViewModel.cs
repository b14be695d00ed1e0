/*
 * Terms and pricing for one customer. The customer's default pricing level, payment terms and
 * finance-charge setting are mapped to items in three lookup lists, and each selection is written
 * back to the customer. Setting CurrentCustomer to a non-null value calls
 * ConvertDataModelToViewModel. That method finds the matching item in each lazily loaded list and
 * assigns it through the Selected setters. Those setters write the chosen value back to
 * CurrentCustomer and update two visibility flags. The direct debit command opens a modal dialog
 * on the same customer object.
 */
using System;
using System.Linq;
using Cinch;
using Infusion.BFClient;
using Infusion.CommonUtilities;
using Infusion.CommonUtilities.Exceptions;
using Infusion.CommonUtilities.Helpers;
using System.Collections.ObjectModel;
using Infusion.DataObjects.Customers;
using Infusion.DataObjects.Helpers;
using Infusion.DataObjects;
using System.ComponentModel;
using Infusion.BFProxy;

namespace Infusion.ViewModels
{
    public class CustomerTermsPricingViewModel : InfViewModelBase
    {

        #region CurrentCustomer Model Property

        private DOCustomer _currentCustomer;
        public static readonly PropertyChangedEventArgs _currentCustomerEventArgs = InfObservableHelper.CreateArgs<CustomerTermsPricingViewModel>(x => x.CurrentCustomer);

        public DOCustomer CurrentCustomer
        {
            get { return _currentCustomer; }
            // The customer is stored before conversion, because ConvertDataModelToViewModel and
            // the selection setters read CurrentCustomer. The change event for CurrentCustomer
            // fires only after all three selections are set.
            set
            {
                if (_currentCustomer == value)
                    return;

                _currentCustomer = value;

                // With a null customer, the current selections and flags are left as they are.
                if (_currentCustomer != null)
                {
                    ConvertDataModelToViewModel();
                }

                NotifyPropertyChanged(_currentCustomerEventArgs);
            }
        }

        #endregion CurrentCustomer Model Property

        #region Constructors

        public CustomerTermsPricingViewModel()
        {
            EditDirectDebitSettingsCommand = new SimpleCommand<object, object>(x => CanExecuteEditDirectDebitSettingsCommand, x => ExecuteEditDirectDebitSettingsCommand());
        }

        #endregion

        #region PaymentTypes Model Property

        private ObservableCollection<DOLookupInternal> _paymentTypes;
        public static readonly PropertyChangedEventArgs _paymentTypesEventArgs = InfObservableHelper.CreateArgs<CustomerTermsPricingViewModel>(x => x.PaymentTypes);

        public ObservableCollection<DOLookupInternal> PaymentTypes
        {
            get 
            {
                if (_paymentTypes == null)
                {
                    // This assigns through the property setter rather than the field, so the first
                    // read also raises a PaymentTypes change event. Later reads return the stored
                    // collection.
                    this.PaymentTypes = new ObservableCollection<DOLookupInternal>(CurrentClientHelper.ClientLookup.GetLookupInternalsCached(LookupInternal.CustomerPaymentTypes));
                }
                return _paymentTypes;
            }
            set
            {
                if (_paymentTypes == value)
                    return;

                _paymentTypes = value;
                NotifyPropertyChanged(_paymentTypesEventArgs);
            }
        }

        #endregion PaymentTypes Model Property

        #region  SelectedPaymentType Model Property

        private DOLookupInternal _selectedPaymentType;
        public static readonly PropertyChangedEventArgs _selectedPaymentTypeEventArgs = InfObservableHelper.CreateArgs<CustomerTermsPricingViewModel>(x => x.SelectedPaymentType);

        public DOLookupInternal SelectedPaymentType
        {
            get { return _selectedPaymentType; }
            set
            {
                if (_selectedPaymentType == value)
                    return;

                _selectedPaymentType = value;

                // The payment count shows for any selected type except Prepaid, and a null
                // selection hides it. For example, choosing the item whose Member equals
                // (int)CustomerPaymentTypes.Prepaid sets the flag to false.
                IsPaymentCountVisible = _selectedPaymentType != null && _selectedPaymentType.Member != (int)CustomerPaymentTypes.Prepaid;

                // Only a non-null selection is written back. The Member value is cast straight to
                // CustomerPaymentTypes, and clearing the selection keeps the customer's stored
                // PaymentTermsEnum.
                if (_selectedPaymentType != null)
                    CurrentCustomer.PaymentTermsEnum = (CustomerPaymentTypes)_selectedPaymentType.Member;

                NotifyPropertyChanged(_selectedPaymentTypeEventArgs);
            }
        }

        #endregion SelectedPaymentType Model Property

        #region IsPaymentCountVisible Model Property

        private bool _isPaymentCountVisible;
        public static readonly PropertyChangedEventArgs _isPaymentCountVisibleEventArgs = InfObservableHelper.CreateArgs<CustomerTermsPricingViewModel>(x => x.IsPaymentCountVisible);

        public bool IsPaymentCountVisible
        {
            get { return _isPaymentCountVisible; }
            set
            {
                if (_isPaymentCountVisible == value)
                    return;

                _isPaymentCountVisible = value;
                NotifyPropertyChanged(_isPaymentCountVisibleEventArgs);
            }
        }

        #endregion IsPaymentCountVisible Model Property

        #region FinanceCharges Model Property

        private ObservableCollection<DOLookupInternal> _financeCharges;
        public static readonly PropertyChangedEventArgs _financeChargesEventArgs = InfObservableHelper.CreateArgs<CustomerTermsPricingViewModel>(x => x.FinanceCharges);

        public ObservableCollection<DOLookupInternal> FinanceCharges
        {
            get
            {
                if (_financeCharges == null)
                {
                    // Like PaymentTypes, the first read assigns through the setter and raises
                    // FinanceCharges' change event.
                    this.FinanceCharges = new ObservableCollection<DOLookupInternal>(CurrentClientHelper.ClientLookup.GetLookupInternalsCached(LookupInternal.CustomerFinanceCharges));
                }
                return _financeCharges;
            }
            set
            {
                if (_financeCharges == value)
                    return;

                _financeCharges = value;
                NotifyPropertyChanged(_financeChargesEventArgs);
            }
        }

        #endregion FinanceCharges Model Property

        #region SelectedFinanceCharge Model Property

        private DOLookupInternal _selectedFinanceCharge;
        public static readonly PropertyChangedEventArgs _selectedFinanceChargeEventArgs = InfObservableHelper.CreateArgs<CustomerTermsPricingViewModel>(x => x.SelectedFinanceCharge);

        public DOLookupInternal SelectedFinanceCharge
        {
            get { return _selectedFinanceCharge; }
            set
            {
                if (_selectedFinanceCharge == value)
                    return;

                _selectedFinanceCharge = value;

                // The finance rate shows only when the selected item's Member equals
                // CustomerFinanceCharges.Yes; null or any other member hides it.
                IsFinanceRateVisible = _selectedFinanceCharge != null && _selectedFinanceCharge.Member == (int)CustomerFinanceCharges.Yes;

                // Only a non-null selection is written to FinanceChargesEnum, using a direct cast
                // of Member.
                if (_selectedFinanceCharge != null)
                    CurrentCustomer.FinanceChargesEnum = (CustomerFinanceCharges)_selectedFinanceCharge.Member;

                NotifyPropertyChanged(_selectedFinanceChargeEventArgs);
            }
        }

        #endregion SelectedFinanceCharge Model Property

        #region IsFinanceRateVisible Model Property

        private bool _isFinanceRateVisible;
        public static readonly PropertyChangedEventArgs _isFinanceRateVisibleEventArgs = InfObservableHelper.CreateArgs<CustomerTermsPricingViewModel>(x => x.IsFinanceRateVisible);

        public bool IsFinanceRateVisible
        {
            get { return _isFinanceRateVisible; }
            set
            {
                if (_isFinanceRateVisible == value)
                    return;

                _isFinanceRateVisible = value;
                NotifyPropertyChanged(_isFinanceRateVisibleEventArgs);
            }
        }

        #endregion IsFinanceRateVisible Model Property

        #region PricingLevels Model Property

        private ObservableCollection<DOLookupExternal> _pricingLevels;
        public static readonly PropertyChangedEventArgs _pricingLevelsEventArgs = InfObservableHelper.CreateArgs<CustomerTermsPricingViewModel>(x => x.PricingLevels);

        public ObservableCollection<DOLookupExternal> PricingLevels
        {
            get 
            {
                if (_pricingLevels == null)
                {
                    // Pricing levels come from the cached external lookup and are matched by
                    // LookupID, not by Member as the two internal lists are.
                    this.PricingLevels = new ObservableCollection<DOLookupExternal>(CurrentClientHelper.ClientLookup.GetLookupExternalsCached(LookupExternal.ProductPricingTableMember, false));
                }
                return _pricingLevels;
            }
            set
            {
                if (_pricingLevels == value)
                    return;

                _pricingLevels = value;
                NotifyPropertyChanged(_pricingLevelsEventArgs);
            }
        }

        #endregion PricingLevels Model Property

        #region SelectedPricingLevel Model Property

        private DOLookupExternal _selectedPricingLevel;
        public static readonly PropertyChangedEventArgs selectedPricingLevelEventArgs = InfObservableHelper.CreateArgs<CustomerTermsPricingViewModel>(x => x.SelectedPricingLevel);

        public DOLookupExternal SelectedPricingLevel
        {
            get 
            {
                return _selectedPricingLevel;
            }
            set
            {
                if (_selectedPricingLevel == value)
                    return;

                _selectedPricingLevel = value;

                // This writes LookupID into DefaultPricingLevel, the same key
                // ConvertDataModelToViewModel matches on, so loading and saving select the same
                // item.
                if (_selectedPricingLevel != null)
                    CurrentCustomer.DefaultPricingLevel = _selectedPricingLevel.LookupID;

                NotifyPropertyChanged(selectedPricingLevelEventArgs);
            }
        }

        #endregion SelectedPricingLevel Model Property

        #region Set View Model Properties From Model

        /// <summary>
        /// Each SingleOrDefault returns null when no item matches; the setter then hides the
        /// related flag and leaves the customer's value as it was. If more than one item matches,
        /// SingleOrDefault throws, and nothing here catches it, so it surfaces from the
        /// CurrentCustomer setter. Example: if DefaultPricingLevel is 3 and exactly one level has
        /// LookupID 3, that item is selected and its setter writes 3 back. Each list getter is read
        /// here, which triggers its first load if needed.
        /// </summary>
        private void ConvertDataModelToViewModel()
        {
            //Set the pricing level
            this.SelectedPricingLevel = PricingLevels.SingleOrDefault(x => x.LookupID == CurrentCustomer.DefaultPricingLevel);

            //Set the Payment type
            this.SelectedPaymentType = PaymentTypes.SingleOrDefault(x => x.Member == (int)CurrentCustomer.PaymentTermsEnum);

            //Set the Finance Charges
            this.SelectedFinanceCharge = FinanceCharges.SingleOrDefault(x => x.Member == (int)CurrentCustomer.FinanceChargesEnum);
        }

        #endregion Set View Model Properties From Model

        #region EditDirectDebitSettings Command

        /// <summary>
        /// Always available; the dialog works on whatever CurrentCustomer holds.
        /// </summary>
        private bool CanExecuteEditDirectDebitSettingsCommand
        {
            get { return true; }
        }

        public SimpleCommand<object, object> EditDirectDebitSettingsCommand { get; private set; }

        private void ExecuteEditDirectDebitSettingsCommand()
        {
            try
            {
                var viewModel = new CustomerDirectDebitViewModel();
                viewModel.CurrentViewMode = ViewMode.View;
                viewModel.DisplayName = "Edit Direct Debit Settings";
                // The dialog receives this same customer object, and the ShowDialog result is not
                // checked. Nothing here reloads the customer or the selections after the dialog
                // closes.
                viewModel.CurrentCustomer = this.CurrentCustomer;

                InfViewModelBase._uiVisualizerService.ShowDialog("Common.GenericWindow", viewModel);

            }
            catch (Exception ex)
            {
                // Same error path as the other view models: type check, message to the user, then
                // an audit log entry.
                ExceptionHelper.CheckExceptionType(ex, typeof(GlobalException));
                _messageBoxService.ShowError(ex.Message);
                CurrentClientHelper.ClientAudit.LogException(ex, EventCategory.PrimaryFunction);
            }
        }

        #endregion EditDirectDebitSettings Command
    }
}
