/*
 * Shows eight fixed price-level rows, "Price 1" to "Price 8", each paired with the pricing-level
 * lookup entry whose ID is stored in the matching Products_PriceN application setting. The lookup
 * list is loaded lazily from the cached ProductPricingLevel externals, with a "None" entry placed
 * first. The rows are built in the constructor and rebuilt after the edit dialog is confirmed. The
 * application settings object is then saved, and a settings-changed message is broadcast through
 * the mediator.
 */
#region Assemblies
using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;

using Cinch;
using Infusion.BFProxy;
using Infusion.CommonUtilities;
using Infusion.CommonUtilities.Exceptions;
using Infusion.CommonUtilities.Helpers;
using Infusion.DataObjects;
using Infusion.DataObjects.Helpers;
using MEFedMVVM.ViewModelLocator;

#endregion

namespace Infusion.ViewModels
{
    /// <summary>
    /// ManageProductListPriceViewModel contains all business logic and commands required to edit the price level labels
    /// </summary>
    public class ManageProductListPriceViewModel : InfViewModelBase
    {
        #region DOProductListPriceLevel
        /// <summary>
        /// One row of the grid: a fixed label plus the lookup entry chosen for it, each raising
        /// property-changed notifications when reassigned.
        /// </summary>
        public class DOProductListPriceLevel : DOBase
        {
            #region Data
            private string _name;
            public static readonly PropertyChangedEventArgs _nameEventArgs = InfObservableHelper.CreateArgs<ManageProductListPriceViewModel.DOProductListPriceLevel>(x => x.Name);

            private DOLookupExternal _pricingLevel;
            public static readonly PropertyChangedEventArgs _pricingLevelEventArgs = InfObservableHelper.CreateArgs<ManageProductListPriceViewModel.DOProductListPriceLevel>(x => x.PricingLevel);
            #endregion // Data

            #region Public Properties
            public virtual string Name
            {
                get { return this._name; }
                set
                {
                    if (_name == value)
                        return;

                    _name = value;
                    NotifyPropertyChanged(_nameEventArgs);
                }
            }
            /// <summary>
            /// Null when no entry in ActivePriceLevels has the ID held in the matching setting.
            /// </summary>
            public virtual DOLookupExternal PricingLevel
            {
                get { return _pricingLevel; }
                set
                {
                    if (_pricingLevel == value)
                        return;

                    _pricingLevel = value;
                    NotifyPropertyChanged(_pricingLevelEventArgs);
                }
            }
            #endregion // Public Properties
        }
        #endregion
        #region Data
        /// <summary>
        /// Always holds eight rows once the constructor has finished, because SetupPriceLevels
        /// clears it and adds one row per index from 0 to 7.
        /// </summary>
        private ObservableCollection<DOProductListPriceLevel> _productListPricingLevels;
        public static readonly PropertyChangedEventArgs _productListPricingLevelsEventArgs = InfObservableHelper.CreateArgs<ManageProductListPriceViewModel>(x => x.ProductListPricingLevels);

        private AddRangeObservableCollection<DOLookupExternal> _activePriceLevels;
        public static readonly PropertyChangedEventArgs _activePriceLevelsEventArgs = InfObservableHelper.CreateArgs<ManageProductListPriceViewModel>(x => x.ActivePriceLevels);

        #endregion

        #region Constructor
        /// <summary>
        /// The collection is assigned before SetupPriceLevels runs, because that method calls Clear
        /// on it and would fail on null.
        /// </summary>
        public ManageProductListPriceViewModel()
        {
            /// <summary>
            /// Edit Product ListSetup Command
            /// </summary>
            EditProductListSetupCommand = new SimpleCommand<Object, Object>(x => this.CanExecuteEditProductListSetupCommand, x => this.ExecuteEditProductListSetupCommand());

            ProductListPricingLevels = new ObservableCollection<DOProductListPriceLevel>();
            SetupPriceLevels();
        }
        #endregion // Constructor

        #region Public Properties
        public virtual ObservableCollection<DOProductListPriceLevel> ProductListPricingLevels
        {
            get { return _productListPricingLevels; }
            set
            {
                if (_productListPricingLevels == value)
                    return;

                _productListPricingLevels = value;
                NotifyPropertyChanged(_productListPricingLevelsEventArgs);
            }
        }
        public virtual AddRangeObservableCollection<DOLookupExternal> ActivePriceLevels
        {
            get 
            {
                if (_activePriceLevels == null)
                {
                    // First read loads the cached pricing-level lookups; the boolean passed here
                    // is forwarded to GetLookupExternalsCached unchanged.
                    _activePriceLevels = new AddRangeObservableCollection<DOLookupExternal>(CurrentClientHelper.ClientLookup.GetLookupExternalsCached(LookupExternal.ProductPricingLevel, false));
                    // A "None" entry is placed at index 0, with only its Description set.
                    _activePriceLevels.Insert(0, new DOLookupExternal() {Description = "None" });
                }
                return _activePriceLevels; 
            }
            set
            {
                if (_activePriceLevels == value)
                    return;

                _activePriceLevels = value;
                NotifyPropertyChanged(_activePriceLevelsEventArgs);
            }
        }
        #endregion

        #region Methods
        private void BuildProductListPriceLevel(DOProductListPriceLevel pl, Int32 priceLevelID)
        {
            // Matches by LookupID against ActivePriceLevels; this first read triggers its lazy
            // load. When there is no match, FirstOrDefault yields null, so the row has no pricing
            // level.
            DOLookupExternal pricingLevel = ActivePriceLevels.FirstOrDefault(x => x.LookupID == priceLevelID);
            pl.PricingLevel = pricingLevel;
        }
        private void SetupPriceLevels()
        {
            // Clearing first keeps a rebuild from appending a second set of eight rows.
            ProductListPricingLevels.Clear();
            for (int x = 0; x < 8; x++)
            {
                var productListSetup = new DOProductListPriceLevel();
                // The label is one-based, so index 2 becomes "Price 3" and, in the switch below,
                // is paired with Products_Price3.
                productListSetup.Name = String.Format("Price {0}", (x + 1).ToString());

                switch (x)
                {
                    case 0:
                        BuildProductListPriceLevel(productListSetup, CurrentApplicationSettingContext.Products_Price1);
                        break;
                    case 1:
                        BuildProductListPriceLevel(productListSetup, CurrentApplicationSettingContext.Products_Price2);
                        break;
                    case 2:
                        BuildProductListPriceLevel(productListSetup, CurrentApplicationSettingContext.Products_Price3);
                        break;
                    case 3:
                        BuildProductListPriceLevel(productListSetup, CurrentApplicationSettingContext.Products_Price4);
                        break;
                    case 4:
                        BuildProductListPriceLevel(productListSetup, CurrentApplicationSettingContext.Products_Price5);
                        break;
                    case 5:
                        BuildProductListPriceLevel(productListSetup, CurrentApplicationSettingContext.Products_Price6);
                        break;
                    case 6:
                        BuildProductListPriceLevel(productListSetup, CurrentApplicationSettingContext.Products_Price7);
                        break;
                    case 7:
                        BuildProductListPriceLevel(productListSetup, CurrentApplicationSettingContext.Products_Price8);
                        break;
                }

                ProductListPricingLevels.Add(productListSetup);
            }
        }
        #endregion

        #region Bindings
        #region EditProductListSetupCommand
        /// <summary>
        /// Set the command property to hold the reference to the command that has to be executed on button click.
        /// </summary>
        private Boolean CanExecuteEditProductListSetupCommand
        {
            get
            {
                // Editing needs no selection, so the command is always enabled.
                return true;
            }
        }

        /// <summary>
        /// Expose the command property to the View
        /// </summary>
        public SimpleCommand<Object, Object> EditProductListSetupCommand { get; private set; }

        /// <summary>
        /// Edit Configuration Command Handler
        /// </summary>
        private void ExecuteEditProductListSetupCommand()
        {
            try
            {
                // Create product list 
                var editTableVm = new AddEditProductListPriceViewModel();
                // The dialog gets this same collection instance, including the "None" entry,
                // rather than a copy.
                editTableVm.ActivePriceLevels = this.ActivePriceLevels;

                Nullable<Boolean> dialogResult = _uiVisualizerService.ShowDialog("Common.GenericWindow", editTableVm);
                if (dialogResult != null && (Boolean)dialogResult == true)
                {
                    // After confirmation, the rows are rebuilt from
                    // CurrentApplicationSettingContext so they show the IDs it now holds; the same
                    // object is then saved.
                    SetupPriceLevels();
                    // Save the price level labels
                    CurrentClientHelper.ClientSecurity.SaveApplicationSettings(CurrentApplicationSettingContext);
                    // Broadcast only after the save call returns; if saving throws, the catch
                    // below runs and no message is sent.
                    Mediator.Instance.NotifyColleagues("Admin.AppSettingsChangedMessage", true);
                }
            }
            catch (Exception ex)
            {
                ExceptionHelper.CheckExceptionType(ex, typeof(GlobalException));
                _messageBoxService.ShowError(ex.Message);
                CurrentClientHelper.ClientAudit.LogException(ex, EventCategory.UIActions);
            }
        }
        #endregion
        #endregion // Bindings
    }
}
