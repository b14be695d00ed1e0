/*
 * Backs the add/edit dialog for a product type, editing the type's code through a validated
 * wrapper and its pricing levels through a child pricing-levels view model. Assigning
 * CurrentProductType copies the model's code and pricing levels into those editors. The save
 * command copies them back, saves through the client products service and closes the popup with a
 * true result. Save is enabled only while every wrapper collected in the constructor passes its
 * rules, so an empty code or one the service reports as not unique keeps it disabled. A failed
 * save is shown to the user and logged, and the popup stays open.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Linq;
using Cinch;
using Infusion.CommonUtilities;
using Infusion.CommonUtilities.Exceptions;
using Infusion.CommonUtilities.Helpers;
using Infusion.DataObjects;
using Infusion.DataObjects.Products;
using MEFedMVVM.ViewModelLocator;

namespace Infusion.ViewModels
{
    [PartCreationPolicy(CreationPolicy.NonShared)]
    [ExportViewModel("AddEditProductTypeViewModel", true)]
    public class AddEditProductTypeViewModel : InfEditableValidatingViewModelBase
    {

        #region Member Variables
        /// <summary>
        /// Collected once in the constructor and checked together by CanExecuteSaveCommand; it has
        /// to be filled after TypeCode is created, or the code wrapper would not be among the
        /// validated wrappers.
        /// </summary>
        IEnumerable<DataWrapperBase> _cachedListOfDataWrappers;
        /// <summary>
        /// These rules are static and shared by every instance; the unique-code rule reaches its
        /// own dialog through the wrapper's ParentViewModel, so the rules hold no per-dialog state.
        /// </summary>
        private static SimpleRule _uniqueCodeRule;
        private static SimpleRule _emptyCodeRule;
        // Data model
        private DOProductType _currentProductType;

        // Observable args for the data model
        public static readonly System.ComponentModel.PropertyChangedEventArgs _currentProductTypeEventArgs = ObservableHelper.CreateArgs<AddEditProductTypeViewModel>(x => x.CurrentProductType);


        
        /// <summary>
        /// The product type tabs. Default means the defaults which apply to all
        /// bin types. Pricing is the detailed pricing policy section. 
        /// </summary>
        public enum ProductTypeTabs
        {
            Defaults,
            Pricing,
        };

        /// <summary>
        /// The dialog opens on the pricing tab unless a binding sets another one.
        /// </summary>
        private ProductTypeTabs _currentTab = ProductTypeTabs.Pricing;
        public static readonly System.ComponentModel.PropertyChangedEventArgs _currentTabEventArgs = ObservableHelper.CreateArgs<AddEditProductTypeViewModel>(x => x.CurrentTab);
        private static readonly System.ComponentModel.PropertyChangedEventArgs _typeCodeChangeArgs = ObservableHelper.CreateArgs<AddEditProductTypeViewModel>(x => x.TypeCode);
        private DataWrapper<string> _typeCode;
        private ProductPricingLevelsViewModel _pricingLevelVM;
        public static readonly System.ComponentModel.PropertyChangedEventArgs _pricingLevelVMEventArgs = ObservableHelper.CreateArgs<AddEditProductTypeViewModel>(x => x.PricingLevelVM);


        #endregion

        #region Constructor
        public AddEditProductTypeViewModel()
        {

            //commands
            SaveCommand = new SimpleCommand<object, object>(x => CanExecuteSaveCommand, x => ExecuteSaveCommand());

            // WRAPPERS
            TypeCode = new DataWrapper<string>(this, _typeCodeChangeArgs);
            // C# runs the static constructor before the first instance constructor, so both static
            // rules are already set when they are attached here.
            TypeCode.AddRule(_emptyCodeRule);
            TypeCode.AddRule(_uniqueCodeRule);

            _cachedListOfDataWrappers = DataWrapperHelper.GetWrapperProperties<AddEditProductTypeViewModel>(this);
        }
        static AddEditProductTypeViewModel()
        {
            // Like the empty-code rule, the delegate returns true when the rule is broken, here
            // for a non-blank code the service reports as not unique. The type's own ProductTypeID
            // is passed along with the code. Blank codes return false, so they raise only the
            // empty-code message.
            _uniqueCodeRule = new SimpleRule("DataValue", "The product type code must be unique.", delegate(object domainObject)
                        {
                            bool returnValue = false;
                            DataWrapper<string> currentWrapper = (DataWrapper<string>)domainObject;
                            AddEditProductTypeViewModel productTypeVM = currentWrapper.ParentViewModel as AddEditProductTypeViewModel;

                            if (string.IsNullOrWhiteSpace(currentWrapper.DataValue) == false)
                            {
                                returnValue = !productTypeVM.CurrentClientHelper.ClientProducts.IsProductTypeCodeUnique(currentWrapper.DataValue, productTypeVM.CurrentProductType.ProductTypeID);
                            }

                            return returnValue;
                        });

            // Returns true, meaning broken, for a null, empty or whitespace-only code such as "
            // ".
            _emptyCodeRule = new SimpleRule("DataValue", "The product type code cannot be empty.", delegate(object domainObject)
            {
                bool returnValue = false;
                DataWrapper<string> currentWrapper = (DataWrapper<string>)domainObject;
                
                if (string.IsNullOrWhiteSpace(currentWrapper.DataValue) == true)
                {
                    returnValue = true;
                }

                return returnValue;
            });

        } 
        #endregion

        #region Commands
        public SimpleCommand<object, object> SaveCommand { get; private set; }
        private bool CanExecuteSaveCommand
        {
            get { return DataWrapperHelper.AllValid(_cachedListOfDataWrappers); }
        }

        /// <summary>
        /// Wrapper values are written into CurrentProductType before it goes to SaveProductType.
        /// The popup closes with true only after the save returns, so a failed save skips the close
        /// and leaves the user's edits in place.
        /// </summary>
        private void ExecuteSaveCommand()
        {
            try
            {
                ConvertViewModelToDataModel();

                CurrentClientHelper.ClientProducts.SaveProductType(CurrentProductType);
                CloseActivePopUpCommand.Execute(true);
                
            }
            catch (Exception ex)
            {
                // On failure the exception is first passed to ExceptionHelper.CheckExceptionType
                // with GlobalException, then its message is shown and it is logged under the
                // Configuration category.
                ExceptionHelper.CheckExceptionType(ex, typeof(GlobalException));
                _messageBoxService.ShowError(ex.Message);

                CurrentClientHelper.ClientAudit.LogException(ex, EventCategory.Configuration);                
            }
        }

        #endregion

        #region ObservableProperties
        //Properties

        public DOProductType CurrentProductType
        {
            get
            {
                // Falls back to a new, empty DOProductType when none was assigned; this path does
                // not run ConvertDataModelToViewModel.
                if (_currentProductType == null)
                {
                    _currentProductType = new DOProductType();
                }
                return _currentProductType;
            }
            set
            {
                // Reassigning the same instance is ignored, so the editors are not reloaded from
                // the model.
                if (_currentProductType == value) return;
                _currentProductType = value;

                // The editors are filled before the change notification, so anything reacting to
                // it already sees the new code and pricing levels.
                ConvertDataModelToViewModel();

                NotifyPropertyChanged(_currentProductTypeEventArgs);
            }
        }

        public override ViewMode CurrentViewMode
        {
            get
            {
                return base.CurrentViewMode;
            }
            set
            {
                base.CurrentViewMode = value;

                // update the window title
                DisplayName = CurrentViewMode == ViewMode.AddRecord ? "Add Product Type" : "Edit Product Type";
            }
        }
        public ProductTypeTabs CurrentTab
        {
            get { return _currentTab; }
            set
            {
                if (_currentTab == value) return;
                _currentTab = value;
                NotifyPropertyChanged(_currentTabEventArgs);
            }
        }
        public DataWrapper<string> TypeCode
        {
            get { return _typeCode; }
            private set
            {
                if (_typeCode == value) return;
                _typeCode = value; 
                NotifyPropertyChanged(_typeCodeChangeArgs);
            }
        }
        public ProductPricingLevelsViewModel PricingLevelVM
        {
            get { return _pricingLevelVM; }
            set
            {
                if (_pricingLevelVM == value) return;
                _pricingLevelVM = value;
                NotifyPropertyChanged(_pricingLevelVMEventArgs);
            }
        }



        #endregion
        #region Helper Methods
        private void ConvertDataModelToViewModel()
        {
            TypeCode.DataValue = CurrentProductType.Code;

            // A new pricing-levels view model is built on each load, replacing any left from an
            // earlier product type. Its collection is built from the model's PricingLevels.
            PricingLevelVM = new ProductPricingLevelsViewModel();
            PricingLevelVM.PricingLevels = new AddRangeObservableCollection<DOProductPricingLevel>(CurrentProductType.PricingLevels);
        }

        private void ConvertViewModelToDataModel()
        {
            CurrentProductType.Code = TypeCode.DataValue;
            // Saving always clears the deleted flag, and the model's pricing levels are replaced
            // with a list of the collection's current items.
            CurrentProductType.IsDeleted = false;
            CurrentProductType.PricingLevels = PricingLevelVM.PricingLevels.ToList();
        }
        #endregion

    }
}
