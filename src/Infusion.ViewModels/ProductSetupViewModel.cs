/*
 * Backs a tabbed product setup screen whose child view models and lookup lists are created the
 * first time their tab is selected through ProductSetupTab. The constructor selects
 * ProductDefaults, so the three defaults lookup lists load at construction, while the other tabs'
 * data stays null until chosen. Each setter except ProductSetupTab skips an unchanged value and
 * otherwise raises a notification, using a static PropertyChangedEventArgs built once per
 * property. Saving writes CurrentApplicationSettingContext, broadcasts a settings-changed message
 * and closes the popup. On failure the exception is logged, an error is shown and the popup stays
 * open.
 */
#region

using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using Cinch;
using Infusion.BFClient;
using Infusion.BFProxy;
using Infusion.CommonUtilities;
using Infusion.CommonUtilities.Exceptions;
using Infusion.CommonUtilities.Helpers;
using Infusion.DataObjects;
using Infusion.DataObjects.Helpers;
using Infusion.ViewModels.Helpers;

#endregion

namespace Infusion.ViewModels {
	public class ProductSetupViewModel : InfEditableValidatingViewModelBase {
		/// <summary>
		/// ProductDocketNumbers and ProductTradeIns have no case in the ProductSetupTab switch, so
		/// selecting them creates nothing and only raises the tab notification.
		/// </summary>
		public enum ProductSetupTabs {
			ProductLocations,
			ProductTypes,
			ProductGroups,
			ProductSubGroups,
			ProductPriceLevels,
			ProductDefaults,
			CustomField,
			ProductDocketNumbers,
			ProductTradeIns,
            CustomPriceRules
		}

		#region Members

		/// <summary>
		/// This field and the other child view model fields stay null until their tab is first
		/// selected. The switch checks the field, not the property, so later selections keep the
		/// existing instance.
		/// </summary>
		private SetupCustomFieldsViewModel _customFieldsVM;

		public static readonly PropertyChangedEventArgs _customFieldsVMEventArgs =
			ObservableHelper.CreateArgs<ProductSetupViewModel>(x => x.CustomFieldsVM);

		private ManageProductTypesViewModel _productTypesVM;

		/// <summary>
		/// Built from the ProductTypesVM expression and raised by that property's setter.
		/// </summary>
		public static readonly PropertyChangedEventArgs _propertyTypesVMEventArgs =
			ObservableHelper.CreateArgs<ProductSetupViewModel>(x => x.ProductTypesVM);

		private ManageProductGroupsViewModel _productGroupsVM;

		public static readonly PropertyChangedEventArgs _productGroupsVMEventArgs =
			ObservableHelper.CreateArgs<ProductSetupViewModel>(x => x.ProductGroupsVM);

        private ManageProductCustomRulesViewModel _customPriceRulesVM;

		public static readonly PropertyChangedEventArgs _customPriceRulesVMEventArgs =
			ObservableHelper.CreateArgs<ProductSetupViewModel>(x => x.CustomPriceRulesVM);

		private ManageProductLocationsViewModel _productLocationsVM;

		public static readonly PropertyChangedEventArgs _productLocationsVMEventArgs =
			ObservableHelper.CreateArgs<ProductSetupViewModel>(x => x.ProductLocationsVM);

		private ManageProductSubGroupsViewModel _productSubGroupsVM;

		public static readonly PropertyChangedEventArgs _productSubGroupsVMEventArgs =
			ObservableHelper.CreateArgs<ProductSetupViewModel>(x => x.ProductSubGroupsVM);

		private ManageProductPricingLevelsViewModel _productPriceLevelsVM;

		public static readonly PropertyChangedEventArgs _productPricingLevelsVMEventArgs =
			ObservableHelper.CreateArgs<ProductSetupViewModel>(x => x.ProductPriceLevelsVM);

		/// <summary>
		/// This list, DecimalPlaces and ProductQuantityHandlingTypes are all filled when the
		/// ProductDefaults tab is selected.
		/// </summary>
		private AddRangeObservableCollection<DOLookupInternal> _productCostingTypes;

		public static readonly PropertyChangedEventArgs _productCostingTypesEventArgs =
			InfObservableHelper.CreateArgs<ProductSetupViewModel>(x => x.ProductCostingTypes);

		/// <summary>
		/// Created together with ProductPriceLevelsVM when the ProductPriceLevels tab is selected.
		/// </summary>
		private ManageProductListPriceViewModel _productListPriceLevelVM;

		public static readonly PropertyChangedEventArgs _productListPriceLevelVMEventArgs =
			InfObservableHelper.CreateArgs<ProductSetupViewModel>(x => x.ProductListPriceLevelVM);

		private AddRangeObservableCollection<DOLookupInternal>
			_productQuantityHandlingTypes;

		public static readonly PropertyChangedEventArgs _productQuantityHandlingTypesEventArgs =
			InfObservableHelper.CreateArgs<ProductSetupViewModel>(x => x.ProductQuantityHandlingTypes);

		private AddRangeObservableCollection<DOLookupInternal> _decimalPlaces;

		public static readonly PropertyChangedEventArgs _decimalPlacesEventArgs =
			InfObservableHelper.CreateArgs<ProductSetupViewModel>(x => x.DecimalPlaces);

		/// <summary>
		/// Unlike the other lists, this one is not filled by a tab switch. Its getter loads it on
		/// first read.
		/// </summary>
		private ObservableCollection<DOLookupInternal> _salesTypes;

		public static readonly PropertyChangedEventArgs _salesTypesEventArgs =
			InfObservableHelper.CreateArgs<ProductSetupViewModel>(x => x.SalesTypes);

		private ProductSetupTabs _productSetupTab;

		public static readonly PropertyChangedEventArgs _finSettingTabEventArgs =
			ObservableHelper.CreateArgs<ProductSetupViewModel>(x => (object)x.ProductSetupTab);

		#endregion

		#region Public Interface

		#region Constructors

		/// <summary>
		/// Assigning the tab through the property, not the field, runs the switch. This loads the
		/// defaults lookups during construction and raises the tab notification before any view is
		/// bound.
		/// </summary>
		public ProductSetupViewModel() {
			// CanExecute always returns true, so the save command is always enabled.
			SaveCommand = new SimpleCommand<object, object>(x => CanExecuteSaveCommand, x => ExecuteSaveCommand());
			ProductSetupTab = ProductSetupTabs.ProductDefaults;
		}

		#endregion

		#region Commands

		private bool CanExecuteSaveCommand {
			get { return true; }
		}

		public SimpleCommand<object, object> SaveCommand { get; private set; }

		private void ExecuteSaveCommand() {
			try {
				// Saves the inherited settings context, then notifies mediator listeners with a
				// true payload. Closing happens only if both calls succeed.
				CurrentClientHelper.ClientSecurity.SaveApplicationSettings(CurrentApplicationSettingContext);
				Mediator.Instance.NotifyColleagues("Admin.AppSettingsChangedMessage", true);

				CloseActivePopUpCommand.Execute(true);
			}
			catch (Exception ex) {
				// On any exception the popup stays open; the error is logged and then shown with a
				// "SaveCommand Error:" prefix.
				ExceptionHelper.CheckExceptionType(ex, typeof (GlobalException));
				CurrentClientHelper.ClientAudit.LogException(ex);
				_messageBoxService.ShowError("SaveCommand Error:" + ex.Message);
			}
		}

		#endregion

		/// <summary>
		/// Reports DealerAdmin as the module this view model belongs to.
		/// </summary>
		public override InfusionModules CurrentModule {
			get { return InfusionModules.DealerAdmin; }
		}


		public SetupCustomFieldsViewModel CustomFieldsVM {
			get { return _customFieldsVM; }
			set {
				// Assigning the same instance returns early, so no redundant notification reaches
				// the view.
				if (_customFieldsVM == value)
					return;

				_customFieldsVM = value;
				NotifyPropertyChanged(_customFieldsVMEventArgs);
			}
		}

		public ManageProductTypesViewModel ProductTypesVM {
			get { return _productTypesVM; }
			set {
				if (_productTypesVM == value)
					return;

				_productTypesVM = value;
				NotifyPropertyChanged(_propertyTypesVMEventArgs);
			}
		}

		public ManageProductGroupsViewModel ProductGroupsVM {
			get { return _productGroupsVM; }
			set {
				if (_productGroupsVM == value)
					return;

				_productGroupsVM = value;
				NotifyPropertyChanged(_productGroupsVMEventArgs);
			}
		}

		public ManageProductCustomRulesViewModel CustomPriceRulesVM {
			get { return _customPriceRulesVM; }
			set {
				if (_customPriceRulesVM == value)
					return;

				_customPriceRulesVM = value;
				NotifyPropertyChanged(_customPriceRulesVMEventArgs);
			}
		}

		public ManageProductLocationsViewModel ProductLocationsVM {
			get { return _productLocationsVM; }
			set {
				if (_productLocationsVM == value)
					return;

				_productLocationsVM = value;
				NotifyPropertyChanged(_productLocationsVMEventArgs);
			}
		}

		public ManageProductSubGroupsViewModel ProductSubGroupsVM {
			get { return _productSubGroupsVM; }
			set {
				if (_productSubGroupsVM == value)
					return;

				_productSubGroupsVM = value;
				NotifyPropertyChanged(_productSubGroupsVMEventArgs);
			}
		}

		public ManageProductPricingLevelsViewModel ProductPriceLevelsVM
		{
			get { return _productPriceLevelsVM; }
			set
			{
				if (_productPriceLevelsVM == value)
					return;

				_productPriceLevelsVM = value;
				NotifyPropertyChanged(_productPricingLevelsVMEventArgs);
			}
		}

		public AddRangeObservableCollection<DOLookupInternal> ProductCostingTypes {
			get { return _productCostingTypes; }
			set {
				if (_productCostingTypes == value)
					return;
				_productCostingTypes = value;
				NotifyPropertyChanged(_productCostingTypesEventArgs);
			}
		}

		public ManageProductListPriceViewModel ProductListPriceLevelVM {
			get { return _productListPriceLevelVM; }
			set {
				if (_productListPriceLevelVM == value)
					return;
				_productListPriceLevelVM = value;
				NotifyPropertyChanged(_productListPriceLevelVMEventArgs);
			}
		}

		public AddRangeObservableCollection<DOLookupInternal>
			ProductQuantityHandlingTypes {
			get { return _productQuantityHandlingTypes; }
			set {
				if (_productQuantityHandlingTypes == value)
					return;

				_productQuantityHandlingTypes = value;

				NotifyPropertyChanged(_productQuantityHandlingTypesEventArgs);
			}
		}

		public AddRangeObservableCollection<DOLookupInternal> DecimalPlaces {
			get { return _decimalPlaces; }
			set {
				if (_decimalPlaces == value)
					return;
				_decimalPlaces = value;
				NotifyPropertyChanged(_decimalPlacesEventArgs);
			}
		}

		public ObservableCollection<DOLookupInternal> SalesTypes {
			get {
				// The first read fills the field from the cached lookup without raising a
				// notification, because the caller receives the new list as the return value.
				if (_salesTypes == null)
					_salesTypes =
						new ObservableCollection<DOLookupInternal>(
							CurrentClientHelper.ClientLookup.GetLookupInternalsCached(LookupInternal.SalesTypes));
				return _salesTypes;
			}
			set {
				if (_salesTypes == value)
					return;
				_salesTypes = value;
				NotifyPropertyChanged(_salesTypesEventArgs);
			}
		}

		/// <summary>
		/// There is no equality guard here, so selecting the same tab again reruns the switch and
		/// raises the notification again. The null checks keep existing child view models and lists
		/// from being rebuilt.
		/// </summary>
		public ProductSetupTabs ProductSetupTab
		{
			get { return _productSetupTab; }
			set
			{
				_productSetupTab = value;
				switch (_productSetupTab)
				{
					case ProductSetupTabs.CustomField:
						// The view model is built for InfusionEntity.DOProduct, so its custom
						// fields belong to products.
						if (_customFieldsVM == null)
							CustomFieldsVM = new SetupCustomFieldsViewModel(InfusionEntity.DOProduct);
						break;
						
					case ProductSetupTabs.ProductTypes:
						if (_productTypesVM == null)
							ProductTypesVM = new ManageProductTypesViewModel();
						break;

					case ProductSetupTabs.ProductGroups:
						if (_productGroupsVM == null)
							ProductGroupsVM = new ManageProductGroupsViewModel();
						break;

					case ProductSetupTabs.ProductSubGroups:
						if (_productSubGroupsVM == null)
							ProductSubGroupsVM = new ManageProductSubGroupsViewModel();
						break;

					case ProductSetupTabs.ProductLocations:
						if (_productLocationsVM == null)
							ProductLocationsVM = new ManageProductLocationsViewModel();
						break;

					case ProductSetupTabs.ProductDefaults:
                        // Each of the three lists is checked on its own, so only the ones still
                        // null are fetched. For example, if only DecimalPlaces were null, only
                        // that lookup would be fetched.
                        if (_productCostingTypes == null)
                            ProductCostingTypes =
                                new AddRangeObservableCollection<DOLookupInternal>(
                                    CurrentClientHelper.ClientLookup.GetLookupInternalsCached(
                                        LookupInternal.ProductCostingType));

                        if (_decimalPlaces == null)
                            DecimalPlaces =
                                new AddRangeObservableCollection<DOLookupInternal>(
                                    CurrentClientHelper.ClientLookup.GetLookupInternalsCached(
                                        LookupInternal.DecimalPlaces));

                        if (_productQuantityHandlingTypes == null)
                            ProductQuantityHandlingTypes =
                                new AddRangeObservableCollection<DOLookupInternal>(
                                    CurrentClientHelper.ClientLookup.GetLookupInternalsCached(
                                        LookupInternal.ProductQuantityHandlingType));
						break;

					case ProductSetupTabs.ProductPriceLevels:
						// This tab needs two view models: the pricing levels and the list price
						// view model. Each is created only if still null.
						if (_productPriceLevelsVM == null)
							ProductPriceLevelsVM = new ManageProductPricingLevelsViewModel();

						if (_productListPriceLevelVM == null)
							ProductListPriceLevelVM = new ManageProductListPriceViewModel();
                        break;
					case ProductSetupTabs.CustomPriceRules:
						if (_customPriceRulesVM == null)
							CustomPriceRulesVM = new ManageProductCustomRulesViewModel();
						break;
				}
				// Raised after the switch, so the tab's child view model or lists are already
				// assigned when listeners see the tab change.
				NotifyPropertyChanged(_finSettingTabEventArgs);
			}
		}

		#endregion

		#region Overrides

		protected override void OnDispose() {
			// Removes this instance from the mediator before the base class runs its own disposal.
			Mediator.Instance.Unregister(this);
			base.OnDispose();
		}

		#endregion

		#region Private Interface

		private void PerformSave() {}

		#endregion
	}
}
