/*
 * Backs a dialog for adding or editing a product sub group: its code, held in a validated wrapper,
 * and its pricing levels, held in a child ProductPricingLevelsViewModel. Assigning
 * CurrentProductSubGroup copies the code into SubGroupCode and builds a new pricing levels view
 * model. Saving copies both back, clears the deleted flag, sends the sub group to the products
 * client and closes the popup. Save is allowed only when every wrapper property passes its rules,
 * here an empty check and a server-side uniqueness check on the code. Product groups for the view
 * are loaded on first use, with a leading catch-all entry.
 */
namespace Infusion.ViewModels
{
    #region usings

    using System;
    using System.Collections;
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.ComponentModel.Composition;
    using System.Linq;
    using Cinch;
    using Infusion.CommonUtilities;
    using Infusion.CommonUtilities.Exceptions;
    using Infusion.CommonUtilities.Helpers;
    using Infusion.DataObjects;
    using Infusion.DataObjects.Helpers;
    using Infusion.DataObjects.Products;
    using MEFedMVVM.ViewModelLocator;

    #endregion

    [ExportViewModel("AddEditProductSubGroupViewModel", true)]
    [PartCreationPolicy(CreationPolicy.NonShared)]
    public class AddEditProductSubGroupViewModel : InfEditableValidatingViewModelBase
    {
        public enum ProductSubGroupTabs
        {
            Defaults,
            Pricing
        }
        #region Fields

        /// <summary>
        /// Wrapper properties checked as a group by CanExecuteSaveCommand.
        /// </summary>
        private IEnumerable<DataWrapperBase> _cachedListOfDataWrappers;

        /// <summary>
        /// The unique code rule
        /// </summary>
        private static SimpleRule _uniqueCodeRule;
        /// <summary>
        /// The empty code rule
        /// </summary>
        private static SimpleRule _emptyCodeRule;

        private DOProductSubGroup _currentProductSubGroup;
        public static readonly PropertyChangedEventArgs _currentProductSubGroupEventArgs = ObservableHelper.CreateArgs<AddEditProductSubGroupViewModel>(x => x.CurrentProductSubGroup);

        /// <summary>
        /// Starts as Pricing, but the constructor sets Defaults, so a new view model opens on the
        /// Defaults tab.
        /// </summary>
        private ProductSubGroupTabs _currentTab = ProductSubGroupTabs.Pricing;
        public static readonly PropertyChangedEventArgs _currentTabEventArgs = ObservableHelper.CreateArgs<AddEditProductSubGroupViewModel>(x => x.CurrentTab);
        
        private static readonly PropertyChangedEventArgs _subGroupCodeChangeArgs = ObservableHelper.CreateArgs<AddEditProductSubGroupViewModel>(x => x.SubGroupCode);
        private DataWrapper<string> _subGroupCode;

        /// <summary>
        /// Rebuilt each time a different sub group is assigned.
        /// </summary>
        private ProductPricingLevelsViewModel _pricingLevelVM;
        public static readonly PropertyChangedEventArgs _pricingLevelVMEventArgs = ObservableHelper.CreateArgs<AddEditProductSubGroupViewModel>(x => x.PricingLevelVM);

        /// <summary>
        /// Filled on the first read of ProductGroups.
        /// </summary>
        private AddRangeObservableCollection<DOProductGroup> _productGroups;
        public static readonly PropertyChangedEventArgs _productGroupsEventArgs = InfObservableHelper.CreateArgs<AddEditProductSubGroupViewModel>(x => x.ProductGroups);

        
        #endregion

        #region Constructor

        public AddEditProductSubGroupViewModel()
            : base()
        {
            SaveCommand = new SimpleCommand<object, object>(x => CanExecuteSaveCommand, x => ExecuteSaveCommand());


            // The wrapper must exist before the rules are attached and before the wrapper list is
            // gathered.
            SubGroupCode = new DataWrapper<string>(this, _subGroupCodeChangeArgs);

            // Both static rules are already built, since the static constructor runs before any
            // instance constructor.
            SubGroupCode.AddRule(_emptyCodeRule);
            SubGroupCode.AddRule(_uniqueCodeRule);
            
            // Gathered after SubGroupCode is assigned, so the save check includes that wrapper.
            _cachedListOfDataWrappers = DataWrapperHelper.GetWrapperProperties<AddEditProductSubGroupViewModel>(this);

            CurrentTab = ProductSubGroupTabs.Defaults;
        }

        static AddEditProductSubGroupViewModel()
        {
            // Builds the two shared rules; each returns true when the value breaks it.
            _uniqueCodeRule = new SimpleRule("DataValue", "The product sub group code must be unique.", domainObject =>
            {
                bool result = false;
                var wrapper = (DataWrapper<string>)domainObject;
                // The wrapper's parent view model supplies the client and the current sub group
                // ID, so the uniqueness check is made for the sub group being edited.
                var viewModel = wrapper.ParentViewModel as AddEditProductSubGroupViewModel;

                // Blank or whitespace codes skip the server call and pass this rule, leaving them
                // to the empty rule; for example "  " fails only the empty rule, while a code
                // already taken such as "AB" fails only this one.
                if (!string.IsNullOrWhiteSpace(wrapper.DataValue))
                    result = !viewModel.CurrentClientHelper.ClientProducts.IsProductSubGroupCodeUnique(wrapper.DataValue, viewModel.CurrentProductSubGroup.ProductSubGroupID);
                
                return result;
            });

            _emptyCodeRule = new SimpleRule("DataValue", "The product sub group code cannot be empty.", domainObject =>
            {
                bool result = false;
                var wrapper = (DataWrapper<string>)domainObject;

                // Whitespace counts as empty here, unlike the location dialog's rule, so a single
                // space fails this rule.
                if (string.IsNullOrWhiteSpace(wrapper.DataValue))
                    result = true;
                
                return result;
            });
        }

        #endregion

        #region Commands

        #region SaveCommand

        private bool CanExecuteSaveCommand
        {
            get
            {
                // True only when every gathered wrapper passes all of its rules, so a blank or
                // duplicate code disables save.
                return DataWrapperHelper.AllValid(_cachedListOfDataWrappers);
            }
        }

        public SimpleCommand<object, object> SaveCommand { get; private set; }

        /// <summary>
        /// This save always closes the popup once the client call returns; the client's return
        /// value is not used, and errors go to the message box service with no unit-test check.
        /// </summary>
        private void ExecuteSaveCommand()
        {
            try
            {

                ConvertViewModelToDataModel();

                CurrentClientHelper.ClientProducts.SaveProductSubGroup(CurrentProductSubGroup);

                CloseActivePopUpCommand.Execute(true);

            }
            catch (Exception ex)
            {
                ExceptionHelper.CheckExceptionType(ex, typeof(GlobalException));
                _messageBoxService.ShowError(ex.Message);
                CurrentClientHelper.ClientAudit.LogException(ex, EventCategory.GlobalException);
            }
        }
        #endregion

     
        #endregion

        #region Properties

        /// <summary>
        /// Gets or sets the current product sub group.
        /// </summary>
        /// <value>The current product sub group.</value>
        public DOProductSubGroup CurrentProductSubGroup
        {
            get { return _currentProductSubGroup; }
            set
            {
                // Reference comparison; a different object always reloads the code and pricing
                // levels before listeners are notified.
                if (_currentProductSubGroup == value)
                    return;

                _currentProductSubGroup = value;

                // Needs a non-null sub group, since the conversion reads its Code and
                // PricingLevels.
                ConvertDataModelToViewModel();

                NotifyPropertyChanged(_currentProductSubGroupEventArgs);
            }
        }
        /// <summary>
        /// Control whether the form is being used for adding or editing
        /// </summary>
        public override ViewMode CurrentViewMode
        {
            get
            {
                return base.CurrentViewMode;
            }
            set
            {
                // Storage and notification stay in the base class and only the title is set here;
                // any mode other than AddingNewObject, including ReadOnly, gets the edit title.
                base.CurrentViewMode = value;

                DisplayName = (base.CurrentViewMode == ViewMode.AddingNewObject) ? "Add Product Sub Group" : "Edit Product Sub Group";
            }
        }
        public ProductSubGroupTabs CurrentTab
        {
            get { return _currentTab; }
            set
            {
                if (_currentTab == value)
                    return;

                _currentTab = value;
                NotifyPropertyChanged(_currentTabEventArgs);
            }
        }

        /// <summary>
        /// Gets the sub group code.
        /// </summary>
        /// <value>The sub group code.</value>
        public DataWrapper<string> SubGroupCode
        {
            get { return _subGroupCode; }
            private set
            {
                if (_subGroupCode == value)
                    return;

                _subGroupCode = value;

                NotifyPropertyChanged(_subGroupCodeChangeArgs);
            }
        }

        /// <summary>
        /// Gets or sets the pricing levels view model.
        /// </summary>
        /// <value>The pricing levels view model.</value>
        public ProductPricingLevelsViewModel PricingLevelVM
        {
            get { return _pricingLevelVM; }
            set
            {
                if (_pricingLevelVM == value)
                    return;

                _pricingLevelVM = value;

                NotifyPropertyChanged(_pricingLevelVMEventArgs);
            }
        }

        public AddRangeObservableCollection<DOProductGroup> ProductGroups
        {
            get 
            {
                // Loaded on first read: product groups come from the client with false passed,
                // then a placeholder with code "** All Groups **" is inserted at index 0, so with
                // three groups loaded the list holds four and the placeholder is first. Setting
                // null makes the next read load again.
                if (_productGroups == null)
                {
                    _productGroups = new AddRangeObservableCollection<DOProductGroup>(CurrentClientHelper.ClientProducts.GetProductGroups(false));
                    _productGroups.Insert(0, new DOProductGroup() { Code = "** All Groups **" });
                }
                return _productGroups; 
            }
            set
            {
                if (_productGroups == value)
                {
                    return;
                }
                _productGroups = value;
                NotifyPropertyChanged(_productGroupsEventArgs);
            }
        }
        #endregion

        #region Methods

        private void ConvertDataModelToViewModel()
        {
            // The code goes into the wrapper, and a fresh pricing levels view model is given a
            // collection built from the sub group's levels; ConvertViewModelToDataModel reads that
            // collection back on save.
            SubGroupCode.DataValue = CurrentProductSubGroup.Code;
            PricingLevelVM = new ProductPricingLevelsViewModel();
            PricingLevelVM.PricingLevels = new AddRangeObservableCollection<DOProductPricingLevel>(CurrentProductSubGroup.PricingLevels);
        }

        private void ConvertViewModelToDataModel()
        {

            // Runs just before saving: the sub group takes the wrapper's code, is marked not
            // deleted, and gets a new list made from the child view model's pricing levels.
            CurrentProductSubGroup.Code = SubGroupCode.DataValue;
            CurrentProductSubGroup.IsDeleted = false;

            CurrentProductSubGroup.PricingLevels = PricingLevelVM.PricingLevels.ToList();
        }

        #endregion
    }
}
