/*
 * Runs the popup form for preparing a customer quote. Assigning CurrentQuote copies the quote into
 * the base-class fields and picks a default stock location. Edits to freight, rounding, delivery
 * time and the quote number go straight to the quote or to wrapped fields. Save validates the
 * form, copies the fields back to the quote and stores it with its transaction and two contact
 * details in one call, then closes the popup and broadcasts a refresh message. The constructor
 * must run before CurrentQuote is assigned, and CurrentViewMode must be set before that too,
 * because the display name and the status list read the mode when they are built.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Linq.Expressions;
using System.Text;
using Cinch;
using Infusion.BFProxy;
using Infusion.CommonUtilities;
using Infusion.CommonUtilities.Exceptions;
using Infusion.CommonUtilities.Helpers;
using Infusion.DataObjects;
using Infusion.DataObjects.Customers;
using Infusion.DataObjects.Helpers;
using Infusion.DataObjects.Staff;
using Infusion.ViewModels.Helpers;

namespace Infusion.ViewModels
{
    /// <summary>
    /// Quote editor built on CustomerInvBaseViewModel, which supplies the transaction, the
    /// locations, the contact child view models and the tax recalculation used by the members
    /// below.
    /// </summary>
    public class CustomerPrepareQuoteViewModel : CustomerInvBaseViewModel
    {
        #region ENUM

        /// <summary>
        /// Values start at 1 so CurrentTabIndex can be cast straight to a member. An index of 0
        /// matches no member, and the QuotesTab switch then does nothing.
        /// </summary>
        public enum QuotesTabs
        {
            Details = 1,

            Delivery = 2,

            PublicNotes = 3,

            InternalNotes = 4,

            CustomFields = 5,

            Payment = 6,

            Documents = 7

        }

        #endregion 
        
        #region Fields

        /// <summary>
        /// A SimpleRule delegate returns true when the rule is broken, so the local named valid
        /// actually holds the broken flag. A number that is not editable or is empty never breaks
        /// this rule, which means an empty value reports only the empty-number message. The
        /// uniqueness lookup receives both the entered number and the current QuoteID.
        /// </summary>
        private static readonly SimpleRule _invoiceNumUniqueRule = new SimpleRule("DataValue", "Quote Number must be unique.", domainObject =>
        {
            var wrapper = (DataWrapper<string>)domainObject;
            var valid = false;

            // _invoiceNumEmptyRule is read inside the lambda, which runs only at validation time,
            // so the order of the static initialisers does not matter here.
            if (wrapper.IsEditable && !_invoiceNumEmptyRule.ValidateRule(wrapper))
            {
                var viewModel = wrapper.ParentViewModel as CustomerPrepareQuoteViewModel;
                valid = !viewModel.CurrentClientHelper.ClientCustomers.IsQuoteNumberUnique(wrapper.DataValue, viewModel.CurrentQuote.QuoteID);
            }

            return valid;
        });
        
        /// <summary>
        /// Broken, so the delegate returns true, when the value is null or "".
        /// </summary>
        private static readonly SimpleRule _invoiceNumEmptyRule = new SimpleRule("DataValue", "Quote Number cannot be empty.", domainObject =>
        {
            var wrapper = (DataWrapper<string>)domainObject;
            return String.IsNullOrEmpty(wrapper.DataValue);
        });
        
        /// <summary>
        /// Built once in the constructor after QuoteNumber has been created. Both ValidateForm and
        /// IsValid iterate this list.
        /// </summary>
        private readonly IEnumerable<DataWrapperBase> _cachedListOfDataWrappers;

        private decimal _userFreight;
        public static readonly PropertyChangedEventArgs _userFreightEventArgs = 
            InfObservableHelper.CreateArgs<CustomerPrepareQuoteViewModel>(x => x.UserFreight);

        private decimal _rounding;
        public static readonly PropertyChangedEventArgs _roundingEventArgs =
            InfObservableHelper.CreateArgs<CustomerPrepareQuoteViewModel>(x => x.UserRounding);

        private DOCustomerQuote _currentQuote;
        public static readonly PropertyChangedEventArgs _currentQuoteEventArgs =
            InfObservableHelper.CreateArgs<CustomerPrepareQuoteViewModel>(x => x.CurrentQuote);

        public static readonly PropertyChangedEventArgs _deliveryTimeEventArgs =
            InfObservableHelper.CreateArgs<CustomerPrepareQuoteViewModel>(x => x.DeliveryTime);

        private List<DOLookupInternal> _recurringPeriodTypes;
        public static readonly PropertyChangedEventArgs _recurringPeriodTypesEventArgs =
            InfObservableHelper.CreateArgs<CustomerPrepareQuoteViewModel>(x => x.RecurringPeriodTypes);

        private static readonly PropertyChangedEventArgs _quoteNumberChangeArgs =
            InfObservableHelper.CreateArgs<CustomerPrepareQuoteViewModel>(x => x.QuoteNumber);

        private DataWrapper<String> _quoteNumber;
        private DOCustomer _currentCustomer;
        public static readonly PropertyChangedEventArgs _currentCustomerEventArgs =
            InfObservableHelper.CreateArgs<CustomerPrepareQuoteViewModel>(x => x.CurrentCustomer);

        /// <summary>
        /// Backing field for the CurrentViewMode override. ConvertDataModelToViewModel reads this
        /// field directly.
        /// </summary>
        private ViewMode _currentViewMode;

        private ObservableCollection<DOLookupExternal> _quoteStatusList;
        public static readonly PropertyChangedEventArgs _quoteStatusListEventArgs =
            InfObservableHelper.CreateArgs<CustomerPrepareQuoteViewModel>(x => x.QuoteStatusList);

        private bool _isRateEditEnabled;
        public static readonly PropertyChangedEventArgs isRateEditEnabledEventArgs = InfObservableHelper.CreateArgs<CustomerPrepareQuoteViewModel>(x => x.IsRateEditEnabled);
        
        #region Tabs
        private Int32 _currentTabIndex;
        public static readonly PropertyChangedEventArgs _currentTabIndexEventArgs = ObservableHelper.CreateArgs<CustomerPrepareQuoteViewModel>(x => x.CurrentTabIndex);

        private QuotesTabs _productSettingTab;
        public static readonly PropertyChangedEventArgs _productSettingTabEventArgs = ObservableHelper.CreateArgs<CustomerPrepareQuoteViewModel>(x => x.QuotesTab);
        #endregion
        #endregion Fields

        #region Constructor

        /// <summary>
        /// The order matters: the wrapper must exist before the wrapper list is gathered and before
        /// the rules are attached to it.
        /// </summary>
        public CustomerPrepareQuoteViewModel()
        {
            QuoteNumber = new DataWrapper<String>(this, _quoteNumberChangeArgs);

            _cachedListOfDataWrappers = DataWrapperHelper.GetWrapperProperties<CustomerPrepareQuoteViewModel>(this);

            SaveCommand = new SimpleCommand<Object, Object>(x => CanExecuteSaveCommand, x => ExecuteSaveCommand());
            CancelCommand = new SimpleCommand<Object, Object>(x => CanExecuteCancelCommand, x => ExecuteCancelCommand());
            CustomerProductsLookupCommand = new SimpleCommand<Object, Object>(x => CanExecuteCustomerProductsLookupCommand, x => ExecuteCustomerProductsLookupCommand());

            QuoteNumber.AddRule(_invoiceNumEmptyRule);
            QuoteNumber.AddRule(_invoiceNumUniqueRule);

            IsFloat = true;
            // This goes through the setter, so QuotesTab also becomes Details and both change
            // notifications fire. The Details tab creates no child view model.
            CurrentTabIndex = 1;

            // The transaction lines and the destination location start disabled, while the source
            // stock location can be edited.
            TransactionLinesIsEnabled = false;
            FromLocationIsEnabled = true;
            ToLocationIsEnabled = false;
        }

        #endregion Constructor

        #region Save Command

        /// <summary>
        /// Saving is blocked only in ViewOnly mode.
        /// </summary>
        private Boolean CanExecuteSaveCommand
        {
            get { return (CurrentViewMode != ViewMode.ViewOnly); }
        }

        public SimpleCommand<Object, Object> SaveCommand { get; private set; }

        /// <summary>
        /// Validates the form, copies the view state into CurrentQuote, saves atomically, closes
        /// the popup with a true result and then tells other screens to refresh their pending
        /// quotes.
        /// </summary>
        private void ExecuteSaveCommand()
        {
            try
            {
                // ValidateForm has already shown the collected errors, so nothing is converted or
                // saved here.
                if (ValidateForm() == false)
                {
                    return;
                }

                // Must come before the save, because the save reads CurrentQuote and
                // CurrentTransaction as they are after this conversion.
                ConvertViewModelToDataModel();

                CurrentClientHelper.ClientCustomers.SaveCustomerQuoteAtomic(CurrentQuote, CurrentTransaction, ChargeToVM.ContactDetail, DeliveryVM.ContactDetail);

                CloseActivePopUpCommand.Execute(true);

                Mediator.Instance.NotifyColleagues<bool>("Customers.RefreshPendingQuotesMessage", true);
            }
            catch (Exception ex)
            {
                ExceptionHelper.CheckExceptionType(ex, typeof(GlobalException));
                // If the failure happens before CloseActivePopUpCommand runs, the popup stays open
                // so the user can correct the input.
                _messageBoxService.ShowError(ex.Message);
                CurrentClientHelper.ClientAudit.LogException(ex, EventCategory.GUI);
            }
        }
        #endregion

        #region Cancel Command

        private Boolean CanExecuteCancelCommand
        {
            get { return true; }
        }

        public SimpleCommand<Object, Object> CancelCommand { get; private set; }

        /// <summary>
        /// Cancels the popup. For a transaction that has not yet been stored (ProductTransactionID
        /// 0), it hands a numeric quote number back to the audit numbering. It then releases a bank
        /// account lock and closes both the workspace and the popup with a false result.
        /// </summary>
        private void ExecuteCancelCommand()
        {
            try
            {
                int num;

                // Only numeric numbers are rolled back: "1045" passes 1045, while "Q-1045" fails
                // TryParse and is skipped. The value comes from CurrentQuote, which in this class
                // only takes the edited wrapper value during ConvertViewModelToDataModel.
                if ((CurrentTransaction != null) && (CurrentTransaction.ProductTransactionID == 0) && (Int32.TryParse(CurrentQuote.QuoteNumber, out num)))
                {
                    CurrentClientHelper.ClientAdmin.AttemptAuditNumRollback(AuditNumType.QuoteNum, num);
                }

                if (SelectedBankAccount != null)
                {
                    // The lock key is the fixed prefix plus the runtime type name, for example
                    // "Financial.BankRecAccountLockCustomerPrepareQuoteViewModel", scoped to the
                    // account and the current user.
                    CurrentClientHelper.ClientAudit.ReleaseLockByType2("Financial.BankRecAccountLock" + GetType().Name, SelectedBankAccount.AccountID, CurrentUserSession.User.UserID);
                }

                CloseWorkSpaceCommand.Execute(false);
                CloseActivePopUpCommand.Execute(false);
            }
            catch (Exception ex)
            {
                ExceptionHelper.CheckExceptionType(ex, typeof(GlobalException));
                _messageBoxService.ShowError(ex.Message);
                CurrentClientHelper.ClientAudit.LogException(ex, EventCategory.GUI);
            }
        }

        #endregion

        #region CustomerProductsLookup Command

        private Boolean CanExecuteCustomerProductsLookupCommand
        {
            get { return (CurrentViewMode != ViewMode.ViewOnly); }
        }

        public SimpleCommand<Object, Object> CustomerProductsLookupCommand { get; private set; }

        /// <summary>
        /// Opens a product picker limited to this quote's customer. A product is applied only when
        /// the dialog returns true; a false or null result leaves the quote unchanged.
        /// </summary>
        private void ExecuteCustomerProductsLookupCommand()
        {
            try
            {
                var viewModel = new CustomerProductLookupViewModel(CurrentCustomer.CustomerID);

                var success = (Boolean?)_uiVisualizerService.ShowDialog("Common.GenericWindow", viewModel);

                if (success.HasValue == true && success.Value == true)
                {
                    SetChosenProduct(viewModel.SelectedCustomerProduct.ProductObject);
                }
            }
            catch (Exception ex)
            {
                ExceptionHelper.CheckExceptionType(ex, typeof(GlobalException));
                _messageBoxService.ShowError(ex.Message);
                CurrentClientHelper.ClientAudit.LogException(ex, EventCategory.GUI);
            }
        }
        #endregion
        #region Properties

        /// <summary>
        /// Reads and writes CurrentQuote.Freight directly, so a quote must already be assigned.
        /// After each change the tax totals are recalculated.
        /// </summary>
        public Decimal UserFreight
        {
            get
            {
                return CurrentQuote.Freight;
            }
            set
            {
                _userFreight = value;
                CurrentQuote.Freight = value;
                NotifyPropertyChanged(_userFreightEventArgs);
                CalculateTaxTotals();
            }
        }

        /// <summary>
        /// Stored on CurrentQuote.Rounding and added into the quote Total on save. For example, a
        /// transaction total of 100, tax of 10 and rounding of -0.02 gives a Total of 109.98.
        /// </summary>
        public Decimal UserRounding
        {
            get
            {
                return CurrentQuote.Rounding;
            }
            set
            {
                _rounding = value;
                CurrentQuote.Rounding = value;
                NotifyPropertyChanged(_roundingEventArgs);
                CalculateTaxTotals();
            }
        }

        /// <summary>
        /// Ignores reassignment of the same reference. A quote date at or before
        /// GlobalConstants.MinimumDate is replaced with the current time. The default stock
        /// location is chosen after the data has been copied into the view, so it overrides any
        /// location set during that copy. The change notification is raised only once all of this
        /// is done.
        /// </summary>
        public DOCustomerQuote CurrentQuote
        {
            get { return _currentQuote; }
            set
            {
                if (_currentQuote == value)
                {
                    return;
                }

                _currentQuote = value;

                if (_currentQuote.QuoteDate <= GlobalConstants.MinimumDate)
                {
                    _currentQuote.QuoteDate = DateTime.Now;
                }

                ConvertDataModelToViewModel();
                // With the staff-default preference on, the staff member's default location takes
                // priority and the customer's is the fallback. With it off, the order is reversed.
                // A DefaultLocationID of 0, or an ID not found in Locations, leaves
                // SelectedFromLocation as it was.
                if (CurrentUserSession.UserPreferenceContext.System_UseStaffAsLocationDefault == true)
                {
                    DOStaffMember staffMember = CurrentUserSession.StaffMember;

                    if (staffMember != null && staffMember.DefaultLocationID != 0)
                    {
                        foreach (var tmploc in Locations)
                        {
                            if (tmploc.ProductLocationID == staffMember.DefaultLocationID)
                            {
                                SelectedFromLocation = tmploc;
                                break;
                            }
                        }
                    }
                    else if (_currentQuote.CustomerObject != null && _currentQuote.CustomerObject.DefaultLocationID != 0)
                    {
                        foreach (var tmploc in Locations)
                        {
                            if (tmploc.ProductLocationID == _currentQuote.CustomerObject.DefaultLocationID)
                            {
                                SelectedFromLocation = tmploc;
                                break;
                            }
                        }
                    }
                }
                else
                {
                    if (_currentQuote.CustomerObject != null && _currentQuote.CustomerObject.DefaultLocationID != 0)
                    {
                        foreach (var tmploc in Locations)
                        {
                            if (tmploc.ProductLocationID == _currentQuote.CustomerObject.DefaultLocationID)
                            {
                                SelectedFromLocation = tmploc;
                                break;
                            }
                        }
                    }
                    else
                    {
                        DOStaffMember staffMember = CurrentUserSession.StaffMember;

                        if (staffMember != null && staffMember.DefaultLocationID != 0)
                        {
                            foreach (var tmploc in Locations)
                            {
                                if (tmploc.ProductLocationID == staffMember.DefaultLocationID)
                                {
                                    SelectedFromLocation = tmploc;
                                    break;
                                }
                            }
                        }
                    }
                }
                NotifyPropertyChanged(_currentQuoteEventArgs);
            }
        }

        /// <summary>
        /// The getter does not pad its parts: 9:05 is shown as "9:5". The setter keeps the date
        /// part and replaces the time. "14:30" gives that date at 14:30, and because the values are
        /// added rather than range-checked, "25:00" moves the date to 01:00 on the next day.
        /// </summary>
        public String DeliveryTime
        {
            get
            {
                return String.Format("{0}:{1}", CurrentQuote.DeliveryDate.Hour.ToString(), CurrentQuote.DeliveryDate.Minute.ToString());
            }
            set
            {
                // Input without a colon is ignored silently. Parts after the second one, such as
                // the "3" in "1:2:3", are never read.
                if (value.Contains(":"))
                {
                    var hourAndMin = value.Split(':');
                    int hour, min;
                    // On a parse failure an error is shown and the delivery date is left
                    // untouched, with no change notification.
                    if (Int32.TryParse(hourAndMin[0], out hour) == false)
                    {
                        _messageBoxService.ShowError("Delivery Time hour value invalid");
                        return;
                    }

                    if (Int32.TryParse(hourAndMin[1], out min) == false)
                    {
                        _messageBoxService.ShowError("Delivery Time minute value invalid");
                        return;
                    }

                    CurrentQuote.DeliveryDate = CurrentQuote.DeliveryDate.Date.AddHours(hour).AddMinutes(min);
                    NotifyPropertyChanged(_deliveryTimeEventArgs);
                }
            }
        }

        /// <summary>
        /// Loaded from the cached lookup on first read and kept afterwards. Assigning a new list
        /// replaces the cached one.
        /// </summary>
        public List<DOLookupInternal> RecurringPeriodTypes
        {
            get
            {
                if (_recurringPeriodTypes == null)
                {
                    _recurringPeriodTypes = CurrentClientHelper.ClientLookup.GetLookupInternalsCached(LookupInternal.Recurring);
                }

                return _recurringPeriodTypes;
            }
            set
            {
                if (_recurringPeriodTypes == value)
                {
                    return;
                }

                _recurringPeriodTypes = value;
                NotifyPropertyChanged(_recurringPeriodTypesEventArgs);
            }
        }

        public DataWrapper<String> QuoteNumber
        {
            get { return _quoteNumber; }
            private set
            {
                if (_quoteNumber == value)
                {
                    return;
                }

                _quoteNumber = value;
                NotifyPropertyChanged(_quoteNumberChangeArgs);
            }
        }

        public DOCustomer CurrentCustomer
        {
            get { return CurrentQuote.CustomerObject; }
            set
            {
                if (_currentCustomer == value)
                {
                    return;
                }

                _currentCustomer = value;
                NotifyPropertyChanged(_currentCustomerEventArgs);
            }
        }

        public override ViewMode CurrentViewMode
        {
            get { return _currentViewMode; }
            set
            {
                if (_currentViewMode == value)
                {
                    return;
                }

                _currentViewMode = value;
                NotifyPropertyChanged(_currentViewModeEventArgs);
            }
        }

        /// <summary>
        /// Built on first read only. In editable modes it keeps non-system statuses plus the system
        /// status described as "Pending"; in ViewOnly mode it lists every status. Because the list
        /// is not rebuilt, the view mode at first read decides its contents.
        /// </summary>
        public ObservableCollection<DOLookupExternal> QuoteStatusList
        {
            get
            {
                if (_quoteStatusList == null)
                {
                    if (CurrentViewMode != ViewMode.ViewOnly)
                    {
                        QuoteStatusList = new ObservableCollection<DOLookupExternal>(CurrentClientHelper.ClientLookup.GetLookupExternalsCached(LookupExternal.CustomerQuoteStatus, false).Where(x => x.IsSystem == false || x.Description == "Pending"));
                    }
                    else
                    {
                        QuoteStatusList = new ObservableCollection<DOLookupExternal>(CurrentClientHelper.ClientLookup.GetLookupExternalsCached(LookupExternal.CustomerQuoteStatus, false));
                    }
                }

                return _quoteStatusList;
            }
            set
            {
                if (_quoteStatusList == value)
                {
                    return;
                }

                _quoteStatusList = value;
                NotifyPropertyChanged(_quoteStatusListEventArgs);
            }
        }

        /// <summary>
        /// The getter is computed each time: it is true only when the application allows rates to
        /// be overwritten and the user has the edit-rates role.
        /// </summary>
        public bool IsRateEditEnabled
        {
            get
            {
                bool userHasPermission = false;

                if(CurrentApplicationSettingContext.Customers_AllowRatesOverwrite == true)
                {
                    userHasPermission = CurrentUserSession.HasRoleCustomers_Manage_Quotes_EditRates == true;
                }
                return userHasPermission;
            }
            set
            {
                if (_isRateEditEnabled == value)
                {
                    return;
                }

                _isRateEditEnabled = value;
                NotifyPropertyChanged(isRateEditEnabledEventArgs);
            }
        }

        #endregion Properties

        #region Base Methods

        public override Boolean CanClose()
        {
            return true;
        }

        /// <summary>
        /// Does nothing without a quote. CurrentSalePurDocument is pointed at the quote before the
        /// base conversion runs, so the shared fields are filled from this quote; the quote number
        /// and delivery date are copied afterwards.
        /// </summary>
        protected override void ConvertDataModelToViewModel()
        {
            if (CurrentQuote != null)
            {
                switch (_currentViewMode)
                {
                    case ViewMode.ViewOnly:
                        DisplayName = String.Format("View only - Customer Quote (A/c {0} - {1})", CurrentCustomer.CustomerIDNatural, CurrentCustomer.CustomerDisplayName);
                        break;

                    case ViewMode.New:
                    case ViewMode.Edit:
                    default:
                        DisplayName = String.Format("Customer Quote (A/c {0} - {1})", CurrentCustomer.CustomerIDNatural, CurrentCustomer.CustomerDisplayName);
                        break;
                }
              
                this.CurrentSalePurDocument = this.CurrentQuote;
                base.ConvertDataModelToViewModel();

                QuoteNumber.DataValue = CurrentQuote.QuoteNumber;
                DeliveryDate = CurrentQuote.DeliveryDate;
            }
        }

        /// <summary>
        /// The base copy runs first so CurrentTransaction holds its final totals before Total is
        /// computed from them.
        /// </summary>
        protected override void ConvertViewModelToDataModel()
        {
            base.ConvertViewModelToDataModel();

            CurrentQuote.Total = Convert.ToDecimal(CurrentTransaction.TransactionTotal) + Convert.ToDecimal(CurrentTransaction.TaxAmount) + CurrentQuote.Rounding;
            CurrentQuote.QuoteNumber = QuoteNumber.DataValue;

            CurrentQuote.DeliveryDate = DeliveryDate;

            // The quote name uses the customer's contact full name, falling back to the legal name
            // when that is null or empty.
            if (String.IsNullOrEmpty(CurrentQuote.CustomerObject.ContactDetail.FullName))
            {
                CurrentQuote.Name = CurrentQuote.CustomerObject.LegalName;
            }
            else
            {
                CurrentQuote.Name = CurrentQuote.CustomerObject.ContactDetail.FullName;
            }
        }

        /// <summary>
        /// Starts from IsValid, then adds the broken-rule descriptions of each invalid wrapper, any
        /// custom field errors and a missing stock location. Any error shows a single message
        /// listing them all. If only the base class check fails, the message holds just the
        /// heading.
        /// </summary>
        private bool ValidateForm()
        {
            var isValid = IsValid;
            // AppendLine(Environment.NewLine) leaves a blank line between the heading and the
            // first error.
            var errorMessage = new StringBuilder("Please address the following errors:").AppendLine(Environment.NewLine);

            foreach (var wrapper in _cachedListOfDataWrappers)
            {
                if (wrapper.IsValid == false)
                {
                    foreach (var rule in wrapper.GetBrokenRules())
                    {
                        errorMessage.AppendLine(rule.Description);
                    }

                    isValid = false;
                }
            }

            // Called here so CustomFieldVM is set up before its Errors are read, even if the
            // custom fields tab was never opened.
            InitializeCustomFieldVM();
           
            foreach (string cfError in CustomFieldVM.Errors)
            {
                errorMessage.AppendLine(cfError);
                isValid = false;
            }

            if (SelectedFromLocation == null)
            {
                errorMessage.AppendLine("The stock location must be set.");
                isValid = false;
            }

            if (!isValid)
            {
                _messageBoxService.ShowInformation(errorMessage.ToString());
            }

            return isValid;
        }

        /// <summary>
        /// Requires both the base class checks and every cached data wrapper to pass.
        /// </summary>
        public override Boolean IsValid
        {
            get { return (base.IsValid && DataWrapperHelper.AllValid(_cachedListOfDataWrappers)); }
        }
        #endregion
        #region Tab index changed

        /// <summary>
        /// The new index is cast straight to QuotesTabs: 7 selects Documents and 5 selects
        /// CustomFields. Setting QuotesTab directly does not update this index.
        /// </summary>
        public Int32 CurrentTabIndex
        {
            get
            {
                return _currentTabIndex;
            }
            set
            {
                if (_currentTabIndex == value)
                {
                    return;
                }

                _currentTabIndex = value;
                QuotesTab = (QuotesTabs)_currentTabIndex;
                NotifyPropertyChanged(_currentTabIndexEventArgs);
            }
        }

        public QuotesTabs QuotesTab
        {
            get
            {
                return this._productSettingTab;
            }
            set
            {
                if (this._productSettingTab == value)
                {
                    return;
                }

                this._productSettingTab = value;

                // Each child view model is created once, the first time its tab is selected, and
                // added to ChildVMs. Both notes view models always start in New mode. The
                // documents view model copies the current view mode and needs CurrentTransaction
                // to be set. CustomFields runs InitializeCustomFieldVM on every selection.
                switch (this._productSettingTab)
                {
                    case QuotesTabs.PublicNotes:
                        if (PublicNotesVM == null)
                        {
                            PublicNotesVM = new CombinedNotesViewModel(InfusionEntity.Customer) { CurrentViewMode = ViewMode.New };
                            PublicNotesVM.StandardNoteVM.CurrentViewMode = ViewMode.New;
                            PublicNotesVM.Notes = this.PublicNotes;
                            ChildVMs.Add(PublicNotesVM);

                        }
                        break;

                    case QuotesTabs.InternalNotes:
                        if (InternalNotesVM == null)
                        {
                            InternalNotesVM = new CombinedNotesViewModel(InfusionEntity.Customer) { CurrentViewMode = ViewMode.New };
                            InternalNotesVM.StandardNoteVM.CurrentViewMode = ViewMode.New;
                            InternalNotesVM.Notes = InternalNotes;
                            ChildVMs.Add(InternalNotesVM);
                        }
                        break;

                    case QuotesTabs.Documents:
                        if (DocumentsVM == null)
                        {
                            DocumentsVM = new DocumentsViewModel(InfusionEntity.CustomerTransaction);
                            DocumentsVM.Documents = new ObservableCollectionWrapper<DOResource>(CurrentTransaction.Documents);
                            DocumentsVM.CurrentViewMode = CurrentViewMode;
                            ChildVMs.Add(DocumentsVM);
                        }
                        break;
                    case QuotesTabs.CustomFields:
                        InitializeCustomFieldVM();
                        break;
                    case QuotesTabs.Details:
                        break;
                    case QuotesTabs.Delivery:
                        break;
                }

                NotifyPropertyChanged(_productSettingTabEventArgs);
            }
        }
        #endregion
    }
}
