/*
 * Backs the dialog that adds or edits one product group, exposing its code, its pricing levels and
 * a list of product types to the view. Setting CurrentProductGroup copies the group into the
 * view-model state (GroupCode and a fresh PricingLevelVM), and the save command copies that state
 * back before handing the group to the client products service. Saving is enabled only while every
 * data wrapper gathered at construction passes its rules, which here are the shared empty-code and
 * unique-code rules. A successful save closes the active popup with true; a failure shows the
 * message and logs it instead.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using MEFedMVVM.ViewModelLocator;
using System.ComponentModel;
using System.ComponentModel.Composition;
using Cinch;
using System.Windows;
using Infusion.DataObjects.Products;
using System.Windows.Controls;
using Infusion.CommonUtilities;
using Infusion.CommonUtilities.Helpers;
using Infusion.DataObjects;
using Infusion.CommonUtilities.Exceptions;

namespace Infusion.ViewModels
{
    #region Class:AddEditProductGroupViewModel
    /// <summary>
    /// View model for adding and editing a product group.
    /// </summary>
    [ExportViewModel("AddEditProductGroupViewModel", true)]
    [PartCreationPolicy(CreationPolicy.NonShared)]
    public class AddEditProductGroupViewModel : InfEditableValidatingViewModelBase
    {
        #region Members

        /// <summary>
        /// Starts as Pricing so that the constructor's switch to Defaults counts as a change and
        /// raises a notification.
        /// </summary>
        private ProductGroupTabs _currentTab = ProductGroupTabs.Pricing;
        /// <summary>
        /// Snapshot of the wrapper properties taken once in the constructor; CanExecuteSaveCommand
        /// checks only these wrappers.
        /// </summary>
        IEnumerable<DataWrapperBase> _cachedListOfDataWrappers;
        
        /// <summary>
        /// Static rules are shared by every instance; each reads the owning view model through the
        /// wrapper's ParentViewModel when it runs.
        /// </summary>
        private static SimpleRule _uniqueCodeRule;
        private static SimpleRule _emptyCodeRule;

        #endregion

        #region Constructor

        public AddEditProductGroupViewModel()
        {
            // The can-execute delegate ignores its argument and re-reads CanExecuteSaveCommand on
            // each query, so the command follows the current validity of the wrappers.
            SaveCommand = new SimpleCommand<Object, Object>(x => CanExecuteSaveCommand, x => ExecuteSaveCommand());

            // The static constructor has already run before any instance is built, so
            // _groupCodeChangeArgs and both rules are assigned by this point.
            GroupCode = new DataWrapper<string>(this, _groupCodeChangeArgs);
            GroupCode.AddRule(_emptyCodeRule);
            GroupCode.AddRule(_uniqueCodeRule);

            // Must come after GroupCode is created, otherwise the snapshot would not include it
            // and saving would ignore its rules.
            _cachedListOfDataWrappers = DataWrapperHelper.GetWrapperProperties<AddEditProductGroupViewModel>(this);

            CurrentTab = ProductGroupTabs.Defaults;
        }

        static AddEditProductGroupViewModel()
        {
            _currentProductGroupEventArgs = ObservableHelper.CreateArgs<AddEditProductGroupViewModel>(x => x.CurrentProductGroup);
            _currentTabEventArgs = ObservableHelper.CreateArgs<AddEditProductGroupViewModel>(x => x.CurrentTab);
            _groupCodeChangeArgs = ObservableHelper.CreateArgs<AddEditProductGroupViewModel>(x => x.GroupCode);
            _pricingLevelVMEventArgs = ObservableHelper.CreateArgs<AddEditProductGroupViewModel>(x => x.PricingLevelVM);
            _productTypesEventArgs = ObservableHelper.CreateArgs<AddEditProductGroupViewModel>(x => x.ProductTypes);

            // The delegate returns true when the rule is broken, so a duplicate code yields true.
            _uniqueCodeRule = new SimpleRule("DataValue",
                                                 "The product group code must be unique.",
                                                 domainObject =>
                                                 {
                                                     bool result = false;
                                                     DataWrapper<string> dataWrapperSource =
                                                         (DataWrapper<string>)domainObject;

                                                     AddEditProductGroupViewModel viewModel =
                                                         dataWrapperSource.ParentViewModel as
                                                         AddEditProductGroupViewModel;

                                                     // A blank code returns false here and is left to the
                                                     // empty-code rule, so a blank value reports only one
                                                     // message.
                                                     if (!String.IsNullOrWhiteSpace(dataWrapperSource.DataValue))
                                                     {
                                                         // Needs CurrentProductGroup to be set on the parent
                                                         // view model, because its ProductGroupID is passed
                                                         // to the uniqueness check together with the typed
                                                         // code.
                                                         result = !viewModel.CurrentClientHelper.ClientProducts.IsProductGroupCodeUnique(dataWrapperSource.DataValue, viewModel.CurrentProductGroup.ProductGroupID);
                                                     }
                                                     return result;
                                                 });

            _emptyCodeRule = new SimpleRule("DataValue",
                                                 "The product group code cannot be empty.",
                                                 domainObject =>
                                                 {
                                                     bool result = false;
                                                     DataWrapper<string> dataWrapperSource =
                                                         (DataWrapper<string>)domainObject;

                                                     // Whitespace counts as empty, so a value of "  "
                                                     // breaks this rule just as null or "" does.
                                                     if (String.IsNullOrWhiteSpace(dataWrapperSource.DataValue))
                                                     {
                                                         result = true;
                                                     }
                                                     return result;
                                                 });
        }
        #endregion

        #region Commands

        public SimpleCommand<Object, Object> SaveCommand { get; private set; }

        private bool CanExecuteSaveCommand
        {
            get { return DataWrapperHelper.AllValid(_cachedListOfDataWrappers); }
        }
        private void ExecuteSaveCommand()
        {
            try
            {
                // Writes the edited values into CurrentProductGroup first, so that the service
                // saves the edits and not the values as originally loaded.
                ConvertViewModelToDataModel();
                CurrentClientHelper.ClientProducts.SaveProductGroup(CurrentProductGroup);
                // Runs only if the save did not throw, so the popup closes with true only after a
                // successful save.
                CloseActivePopUpCommand.Execute(true);
            }
            catch (Exception ex)
            {
                //rethrow any Global(business rule) exceptions
                ExceptionHelper.CheckExceptionType(ex, typeof(GlobalException));

                // Reached only for exceptions that CheckExceptionType does not rethrow; the dialog
                // stays open so the user can retry.
                _messageBoxService.ShowError(ex.Message);

                //Add error in audit log and log file.
                CurrentClientHelper.ClientAudit.LogException(ex, EventCategory.DataError);
            }
        }
        #endregion

        #region Properties
        public DOProductGroup CurrentProductGroup
        {
            get { return _currentProductGroup; }
            // Assigning the same reference does nothing, so the current edits are not overwritten;
            // a different group reloads GroupCode and replaces PricingLevelVM.
            set { if (_currentProductGroup == value) return; _currentProductGroup = value; ConvertDataModelToViewModel();  NotifyPropertyChanged(_currentProductGroupEventArgs); }
        }
        private DOProductGroup _currentProductGroup;
        public static readonly PropertyChangedEventArgs _currentProductGroupEventArgs;

        public override ViewMode CurrentViewMode
        {
            get
            {
                return base.CurrentViewMode;
            }
            set
            {
                base.CurrentViewMode = value;

                // Any mode other than AddNewRecord gets the edit title.
                if (base.CurrentViewMode == ViewMode.AddNewRecord)
                {
                    DisplayName = "Add Product Group";
                }
                else
                {
                    DisplayName = "Edit Product Group";
                }
            }
        }

        public ProductGroupTabs CurrentTab
        {
            get { return _currentTab; }
            set { if (_currentTab == value) return; _currentTab = value; NotifyPropertyChanged(_currentTabEventArgs); }
        }
        public static readonly PropertyChangedEventArgs _currentTabEventArgs;

        public DataWrapper<string> GroupCode
        {
            get { return _groupCode; }
            private set { if (_groupCode == value) return; _groupCode = value; NotifyPropertyChanged(_groupCodeChangeArgs); }
        }
        private DataWrapper<string> _groupCode;
        private static readonly PropertyChangedEventArgs _groupCodeChangeArgs;

        public ProductPricingLevelsViewModel PricingLevelVM
        {
            get { return _pricingLevelVM; }
            set { if (_pricingLevelVM == value) return; _pricingLevelVM = value; NotifyPropertyChanged(_pricingLevelVMEventArgs); }
        }
        private ProductPricingLevelsViewModel _pricingLevelVM;
        public static readonly PropertyChangedEventArgs _pricingLevelVMEventArgs;

        public virtual AddRangeObservableCollection<DOProductType> ProductTypes
        {
            get
            {
                // Loaded lazily on the first read and cached, so the service is queried once per
                // instance unless the setter replaces the list.
                if (this._productTypes == null)
                {
                    this._productTypes = new AddRangeObservableCollection<DOProductType>(CurrentClientHelper.ClientProducts.GetProductTypes(false));
                    // Inserted at index 0 so that the catch-all entry with code "** All Types **"
                    // comes before the loaded types.
                    this._productTypes.Insert(0,new DOProductType { Code = "** All Types **" });
                }
                return this._productTypes;
            }
            set
            {
                if (this._productTypes == value) return;
                this._productTypes = value;
                this.NotifyPropertyChanged(_productTypesEventArgs);
            }
        }

        #endregion
        #region Methods
        private void ConvertDataModelToViewModel()
        {
            // Requires GroupCode to exist already, which the constructor guarantees; setting
            // DataValue is what the rules validate.
            GroupCode.DataValue = CurrentProductGroup.Code;

            // A new pricing-level view model is built for each loaded group, so nothing carries
            // over from the previous group.
            PricingLevelVM = new ProductPricingLevelsViewModel();
            
            // Wraps the group's levels in a new collection; the group's own PricingLevels is
            // replaced from it only when saving.
            PricingLevelVM.PricingLevels = new AddRangeObservableCollection<DOProductPricingLevel>(CurrentProductGroup.PricingLevels);

        }

        private void ConvertViewModelToDataModel()
        {
            CurrentProductGroup.Code = GroupCode.DataValue;
            // Every save writes the group as not deleted, whatever the flag held before.
            CurrentProductGroup.IsDeleted = false;

            // ToList builds a new list, so later edits in the collection shown in the dialog do
            // not reach the saved group until the next save.
            CurrentProductGroup.PricingLevels = PricingLevelVM.PricingLevels.ToList();
        }
        #endregion

        #region Enums

        public enum ProductGroupTabs
        {
            /// <summary>
            /// Defaults is the tab shown first; the constructor selects it.
            /// </summary>
            Defaults = 0,
            Pricing = 1
        }
        #endregion

        private AddRangeObservableCollection<DOProductType> _productTypes;
        public static readonly PropertyChangedEventArgs _productTypesEventArgs;
    }
    #endregion
}
