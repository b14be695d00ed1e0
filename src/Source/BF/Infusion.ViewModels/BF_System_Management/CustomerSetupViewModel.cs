/*
 * Backs the admin module's customer setup screen. One selected tab value decides which child view
 * models and lookup lists get built. Most are loaded from the client lookup cache on the first
 * visit to their tab and then kept, while groups, regions and compulsory fields are rebuilt on
 * every selection. The constructor selects the defaults tab, so payment types are fetched before
 * the view binds. Each child object sits behind a property that raises change notification, so the
 * view picks up objects created on a tab change. Saving writes the application setting context,
 * broadcasts a settings-changed message and closes the popup.
 */
using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using Cinch;
using Infusion.BFProxy;
using Infusion.CommonUtilities;
using Infusion.CommonUtilities.Exceptions;
using Infusion.CommonUtilities.Helpers;
using Infusion.DataObjects;
using Infusion.DataObjects.Helpers;
using Infusion.ViewModels.Helpers;

namespace Infusion.ViewModels
{
	/// <summary>
	/// The save path relies on inherited members: CurrentApplicationSettingContext,
	/// CloseActivePopUpCommand and _messageBoxService are not declared in this class.
	/// </summary>
	public class CustomerSetupViewModel : InfEditableValidatingViewModelBase
	{   
		public CustomerSetupViewModel()
		{
			// The can-execute lambda reads CanExecuteSaveCommand each time the command is queried,
			// so changing that property alone is enough to gate Save.
			SaveCommand = new SimpleCommand<object, object>(x => CanExecuteSaveCommand, x => ExecuteSaveCommand());

            // Assigned through the property rather than the field, so the CustomerDefaults case
            // runs during construction: PaymentTypes is loaded and the tab notification is raised.
            CustomerSetupTab = CustomerSetupTabs.CustomerDefaults;
		}

        private bool CanExecuteSaveCommand
        {
            // Returns true unconditionally, so Save stays enabled whatever state the edited
            // settings are in.
            get { return true; }
        }

        /// <summary>
        /// Saves to DB
        /// </summary>
        public SimpleCommand<object, object> SaveCommand { get; private set; }

        /// <summary>
        /// Saves the application settings to the database and closes the popup 
        /// </summary>
        private void ExecuteSaveCommand()
        {
            try
            {
                // Runs first, so a failed save throws before any listener hears of a change and
                // before the popup closes; on failure the popup stays open.
                CurrentClientHelper.ClientSecurity.SaveApplicationSettings(CurrentApplicationSettingContext);
                
                // Broadcast to colleagues registered on this exact message key; it is reached only
                // after the save call returned without throwing.
                Mediator.Instance.NotifyColleagues<bool>("Admin.AppSettingsChangedMessage", true);

                // Passing true closes the popup, and only once both the save and the broadcast
                // have succeeded.
                CloseActivePopUpCommand.Execute(true);
            }
            catch (Exception ex)
            {
                // Runs before logging and display; if it throws, the two steps below are skipped.
                ExceptionHelper.CheckExceptionType(ex, typeof(GlobalException));

                // Logged under the application exceptions category before the message box, so the
                // entry is written whatever the user then does with the error.
                CurrentClientHelper.ClientAudit.LogException(ex,EventCategory.ApplicationExceptions);

                // Only the exception message is shown; the full exception goes to the audit log
                // above.
                _messageBoxService.ShowError(ex.Message);
            }
        }

		public override InfusionModules CurrentModule
		{
			// Fixed to Admin regardless of which tab is selected.
			get { return InfusionModules.Admin; }
		}

        /// <summary>
        /// Built once per type and reused by every CustomFieldsVM notification, so no new args
        /// object is made per change.
        /// </summary>
        public static readonly PropertyChangedEventArgs _customFieldsVMEventArgs = ObservableHelper.CreateArgs<CustomerSetupViewModel>(x => x.CustomFieldsVM);
        private SetupCustomFieldsViewModel _customFieldsVM;

        public SetupCustomFieldsViewModel CustomFieldsVM
        {
            get { return _customFieldsVM; }
            set
            {
                // Reference comparison: assigning the same instance raises no notification, while
                // any different instance, null included, does.
                if (_customFieldsVM == value) return;

                _customFieldsVM = value;
                NotifyPropertyChanged(_customFieldsVMEventArgs);
            }
        }

        public static readonly PropertyChangedEventArgs _customerTypesLookupExtVMEventArgs = InfObservableHelper.CreateArgs<CustomerSetupViewModel>(x => x.CustomerTypesLookupExtVM);
        private ManageLookupExternalViewModel _customerTypesLookupExtVM;

        public ManageLookupExternalViewModel CustomerTypesLookupExtVM
        {
            get { return _customerTypesLookupExtVM; }
            set
            {
                // Filled from the CustomerTypes tab case, which builds the instance once and
                // reuses it on later visits.
                if (_customerTypesLookupExtVM == value)
                    return;

                _customerTypesLookupExtVM = value;
                NotifyPropertyChanged(_customerTypesLookupExtVMEventArgs);
            }
        }

        public static readonly PropertyChangedEventArgs _marketingTypesLookupExtVMEventArgs = InfObservableHelper.CreateArgs<CustomerSetupViewModel>(x => x.MarketingTypesLookupExtVM);
        private ManageLookupExternalViewModel _marketingTypesLookupExtVM;

        public ManageLookupExternalViewModel MarketingTypesLookupExtVM
        {
            get { return _marketingTypesLookupExtVM; }
            set
            {
                // Built on the first MarketingTypes visit; later visits reuse the same instance,
                // so its state is kept across tab switches.
                if (_marketingTypesLookupExtVM == value)
                    return;

                _marketingTypesLookupExtVM = value;
                NotifyPropertyChanged(_marketingTypesLookupExtVMEventArgs);
            }
        }

        public static readonly PropertyChangedEventArgs _manageCustomerGroupsVMEventArgs = InfObservableHelper.CreateArgs<CustomerSetupViewModel>(x => x.ManageCustomerGroupsVM);
        private ManageCustomerGroupsViewModel _manageCustomerGroupsVM;

        public ManageCustomerGroupsViewModel ManageCustomerGroupsVM
        {
            get { return _manageCustomerGroupsVM; }
            set
            {
                // Re-set whenever CustomerGroups is selected, since the tab switch assigns a new
                // instance each time.
                if (_manageCustomerGroupsVM == value)
                    return;

                _manageCustomerGroupsVM = value;
                NotifyPropertyChanged(_manageCustomerGroupsVMEventArgs);
            }
        }

        public static readonly PropertyChangedEventArgs _manageCustomerRegionsVMEventArgs = InfObservableHelper.CreateArgs<CustomerSetupViewModel>(x => x.ManageCustomerRegionsVM);
        private ManageCustomerRegionsViewModel _manageCustomerRegionsVM;

        public ManageCustomerRegionsViewModel ManageCustomerRegionsVM
        {
            get { return _manageCustomerRegionsVM; }
            set
            {
                // Like the groups model, replaced on every CustomerRegions selection.
                if (_manageCustomerRegionsVM == value)
                    return;

                _manageCustomerRegionsVM = value;
                NotifyPropertyChanged(_manageCustomerRegionsVMEventArgs);
            }
        }

        public static readonly PropertyChangedEventArgs _manageCustomerCompulsoryFieldsVMEventArgs = InfObservableHelper.CreateArgs<CustomerSetupViewModel>(x => x.ManageCustomerCompulsoryFieldsVM);
        private ManageCustomerCompulsoryFieldsViewModel _manageCustomerCompulsoryFieldsVM;

        public ManageCustomerCompulsoryFieldsViewModel ManageCustomerCompulsoryFieldsVM
        {
            get { return _manageCustomerCompulsoryFieldsVM; }
            set
            {
                // Replaced on every CustomerCompulsoryFields selection, so its state does not
                // survive leaving the tab.
                if (_manageCustomerCompulsoryFieldsVM == value)
                    return;

                _manageCustomerCompulsoryFieldsVM = value;
                NotifyPropertyChanged(_manageCustomerCompulsoryFieldsVMEventArgs);
            }
        }

        public static readonly PropertyChangedEventArgs _customerDisplayTypesEventArgs = InfObservableHelper.CreateArgs<CustomerSetupViewModel>(x => x.CustomerDisplayTypes);
        private ObservableCollection<DOLookupInternal> _customerDisplayTypes;

        /// <summary>
        /// Customner Display Types
        /// </summary>
        public ObservableCollection<DOLookupInternal> CustomerDisplayTypes
        {
            get { return _customerDisplayTypes; }
            set
            {
                // Null here is what the DirectDebits case tests; assigning null makes the next
                // visit reload from the cache.
                if (_customerDisplayTypes == value)
                    return;

                _customerDisplayTypes = value;
                NotifyPropertyChanged(_customerDisplayTypesEventArgs);
            }
        }

        public static readonly PropertyChangedEventArgs _ourDisplayTypesEventArgs = InfObservableHelper.CreateArgs<CustomerSetupViewModel>(x => x.OurDisplayTypes);
        private ObservableCollection<DOLookupInternal> _ourDisplayTypes;

        /// <summary>
        /// Our Display Types
        /// </summary>
        public ObservableCollection<DOLookupInternal> OurDisplayTypes
        {
            get { return _ourDisplayTypes; }
            set
            {
                if (_ourDisplayTypes == value)
                    return;

                _ourDisplayTypes = value;
                NotifyPropertyChanged(_ourDisplayTypesEventArgs);
            }
        }

        public static readonly PropertyChangedEventArgs _paymentTypesEventArgs = InfObservableHelper.CreateArgs<CustomerSetupViewModel>(x => x.PaymentTypes);
        private ObservableCollection<DOLookupInternal> _paymentTypes;

        /// <summary>
        /// Customer Payment Types
        /// </summary>
        public ObservableCollection<DOLookupInternal> PaymentTypes
        {
            get { return _paymentTypes; }
            set
            {
                // Null is the flag the CustomerDefaults case checks, so assigning null makes the
                // next visit to that tab reload from the cache.
                if (_paymentTypes == value)
                    return;

                _paymentTypes = value;
                NotifyPropertyChanged(_paymentTypesEventArgs);
            }
        }

        public static readonly PropertyChangedEventArgs _quoteStatusLookupExtVMEventArgs = InfObservableHelper.CreateArgs<CustomerSetupViewModel>(x => x.QuoteStatusLookupExtVM);
        private ManageLookupExternalViewModel _quoteStatusLookupExtVM;

        /// <summary>
        /// Quote Status
        /// </summary>
        public ManageLookupExternalViewModel QuoteStatusLookupExtVM
        {
            get { return _quoteStatusLookupExtVM; }
            set
            {
                // Built once on the first QuoteStatus visit and reused afterwards.
                if (_quoteStatusLookupExtVM == value)
                    return;

                _quoteStatusLookupExtVM = value;
                NotifyPropertyChanged(_quoteStatusLookupExtVMEventArgs);
            }
        }

        /// <summary>
        /// Tabs of the setup screen; a value selected without a case in the CustomerSetupTab setter
        /// throws.
        /// </summary>
        public enum CustomerSetupTabs
        {
            CustomerTypes,
            CustomerGroups,
            MarketingTypes,
            QuoteStatus,
            DeliveryMethods,
            CustomerDefaults,
            Invoices,
            CustomField,
            Statements,
            Messages,
            Deferred,
            DirectDebits,
            CustomerRegions,
            CustomerCompulsoryFields,
        }

        /// <summary>
        /// Notification args for CustomerSetupTab, despite the field's name; the enum is cast to
        /// object inside the lambda.
        /// </summary>
        public static readonly PropertyChangedEventArgs _finSettingTabEventArgs = ObservableHelper.CreateArgs<CustomerSetupViewModel>(x => (object)x.CustomerSetupTab);
        private CustomerSetupTabs _customerSetupTab;

        /// <summary>
        /// Typed Page properties
        /// </summary>
        public CustomerSetupTabs CustomerSetupTab
        {
            get { return _customerSetupTab; }
            set
            {
                // Stored before the switch, with no equality check, so reselecting the same tab
                // still runs its case and raises the notification at the end.
                _customerSetupTab = value;
                switch (_customerSetupTab)
                {
                    case CustomerSetupTabs.CustomerTypes:
                        // Tests the field: a non-null instance means the tab was built before and
                        // is reused as is.
                        if (_customerTypesLookupExtVM != null) break;

                        // Assigned through the property first, so the notification fires before
                        // the lines that follow configure the instance; Lookups is filled last
                        // from the cached customer types.
                        CustomerTypesLookupExtVM = new ManageLookupExternalViewModel();
                        CustomerTypesLookupExtVM.LookupCollectionType = LookupExternal.CustomerTypes;
                        CustomerTypesLookupExtVM.DisplayName = "Customer Type";
                        CustomerTypesLookupExtVM.ColumnHeader = "Description";
                        CustomerTypesLookupExtVM.CodeColumnHeader = "Type";
                        CustomerTypesLookupExtVM.IsCodeColumnVisible = true;
                        // Code column shown and validated, description not validated; quote status
                        // below inverts this.
                        CustomerTypesLookupExtVM.ValidateCode = true;
                        CustomerTypesLookupExtVM.ValidateDescription = false;
                        CustomerTypesLookupExtVM.Lookups = new ObservableCollectionWrapper<DOLookupExternal>(CurrentClientHelper.ClientLookup.GetLookupExternalsCached(LookupExternal.CustomerTypes, false));
                    break;
                    case CustomerSetupTabs.MarketingTypes:
                        if (_marketingTypesLookupExtVM != null) break;

                        MarketingTypesLookupExtVM = new ManageLookupExternalViewModel();
                        MarketingTypesLookupExtVM.LookupCollectionType = LookupExternal.MarketingTypes;
                        MarketingTypesLookupExtVM.DisplayName = "Marketing Type";
                        MarketingTypesLookupExtVM.ColumnHeader = "Description";
                        MarketingTypesLookupExtVM.CodeColumnHeader = "Type";
                        MarketingTypesLookupExtVM.IsCodeColumnVisible = true;
                        MarketingTypesLookupExtVM.ValidateCode = true;
                        MarketingTypesLookupExtVM.ValidateDescription = false;
                        MarketingTypesLookupExtVM.Lookups = new ObservableCollectionWrapper<DOLookupExternal>(CurrentClientHelper.ClientLookup.GetLookupExternalsCached(LookupExternal.MarketingTypes, false));
                        break;
                    case CustomerSetupTabs.QuoteStatus:
                        if (_quoteStatusLookupExtVM != null) break;

                        QuoteStatusLookupExtVM = new ManageLookupExternalViewModel();
                        QuoteStatusLookupExtVM.LookupCollectionType = LookupExternal.QuoteStatus;
                        QuoteStatusLookupExtVM.DisplayName = "Quote Status";
                        QuoteStatusLookupExtVM.ColumnHeader = "Status";
                        QuoteStatusLookupExtVM.CodeColumnHeader = "Type";
                        // Quote status hides the code column and validates the description
                        // instead. It is also the only lookup here that sets IsSystemVisible.
                        QuoteStatusLookupExtVM.IsCodeColumnVisible = false;
                        QuoteStatusLookupExtVM.ValidateCode = false;
                        QuoteStatusLookupExtVM.ValidateDescription = true;
                        QuoteStatusLookupExtVM.IsSystemVisible = true;
                        QuoteStatusLookupExtVM.Lookups = new ObservableCollectionWrapper<DOLookupExternal>(CurrentClientHelper.ClientLookup.GetLookupExternalsCached(LookupExternal.QuoteStatus, false));
                        break;
                    case CustomerSetupTabs.CustomerGroups:
                        // No null check, unlike the lookup tabs: each selection discards the
                        // previous groups model and builds a new one.
                        ManageCustomerGroupsVM = new ManageCustomerGroupsViewModel();
                        break;
                    case CustomerSetupTabs.CustomerRegions:
                        // Also rebuilt on each selection, like groups and compulsory fields.
                        ManageCustomerRegionsVM = new ManageCustomerRegionsViewModel(true);
                        break;
                    case CustomerSetupTabs.CustomerDefaults:
                        // Loaded once; because the constructor selects this tab, this is the first
                        // lookup fetched.
                        if (PaymentTypes != null) break;
                        // The ObservableCollection constructor copies the cached items into a new
                        // list, so adding or removing items in PaymentTypes leaves the cached
                        // sequence itself unchanged.
                        PaymentTypes = new ObservableCollection<DOLookupInternal>(CurrentClientHelper.ClientLookup.GetLookupInternalsCached(LookupInternal.PaymentTypes));
                        break;

                    case CustomerSetupTabs.CustomField:
                        if (_customFieldsVM != null) break;
                        // Scoped to the Customer entity; created once and kept for later visits.
                        CustomFieldsVM = new SetupCustomFieldsViewModel(InfusionEntity.Customer);
                        break;
                    case CustomerSetupTabs.DirectDebits:
                        // Each display list is checked and loaded separately, so one already being
                        // set does not stop the other from loading.
                        if (CustomerDisplayTypes == null)
                        {
                            CustomerDisplayTypes = new ObservableCollection<DOLookupInternal>(CurrentClientHelper.ClientLookup.GetLookupInternalsCached(LookupInternal.DirectDebitCustomerDisplayTypes));
                            // Drops the first item of the copy only; for example, a cached lookup
                            // of three entries leaves two. An empty lookup makes RemoveAt(0) throw
                            // ArgumentOutOfRangeException out of the setter.
                            CustomerDisplayTypes.RemoveAt(0);
                        }
                        if (OurDisplayTypes == null)
                        {
                            OurDisplayTypes = new ObservableCollection<DOLookupInternal>(CurrentClientHelper.ClientLookup.GetLookupInternalsCached(LookupInternal.DirectDebitOurDisplayTypes));
                            // The same first-entry removal, applied to the copy of the second
                            // direct debit lookup.
                            OurDisplayTypes.RemoveAt(0);
                        }
                        break;
                    case CustomerSetupTabs.CustomerCompulsoryFields:
                        ManageCustomerCompulsoryFieldsVM = new ManageCustomerCompulsoryFieldsViewModel(true);
                        break;
                    // These tabs need nothing built here and only raise the tab notification.
                    case CustomerSetupTabs.Invoices:
                    case CustomerSetupTabs.Statements:
                    case CustomerSetupTabs.Messages:
                    case CustomerSetupTabs.Deferred:
                        break;
                    default:
                        // Reached by any value without a case, DeliveryMethods included; the field
                        // has already been set, but the notification below is skipped.
                        throw new NotImplementedException("CustomerSetupTab Not implemented");
                }
                // Raised after the switch, so the tab's child objects already exist when the view
                // reacts to the tab change.
                NotifyPropertyChanged(_finSettingTabEventArgs);
            }
        }

        protected override void OnDispose()
        {
            // Removes this instance from the Mediator before base disposal runs.
            Mediator.Instance.Unregister(this);
            base.OnDispose();
        }

        private void PerformSave()
        {
        }
    }
}
