/*
 * Backs a screen that breaks a kitset product back into its components at a chosen stock location.
 * The user picks a product through a lookup dialog. If it is a kitset, RefreshComponents gathers
 * its components through all nested sub-kitsets, merges duplicates by summing quantities, flags
 * serial-tracked rows in red and locks or unlocks the quantity field. Serials for tracked
 * components are collected one component at a time in a separate dialog and stored on
 * SelectedTransactionLine.StockSerials, tagged by KitsetComponentProductID. The disassemble
 * command sends the kitset, from-location, quantity and those serials to the products client, then
 * closes the popup and workspace. Each command handler catches exceptions, shows the message and
 * logs it.
 */
namespace Infusion.ViewModels
{
    #region Using Directives
    // --------------------------------------------------------------------------------------------
    using System;
    using System.Collections.Generic;
    using System.Linq.Expressions;
    using System.ComponentModel;
    using Cinch;
    // --------------------------------------------------------------------------------------------
    using Infusion.BFClient;
    using Infusion.BFProxy;
    // --------------------------------------------------------------------------------------------
    using Infusion.CommonUtilities.Helpers;
    // --------------------------------------------------------------------------------------------
    using Infusion.BusinessUtilities;
    // --------------------------------------------------------------------------------------------
    using Infusion.DataObjects.Products;
    using Infusion.DataObjects.Interfaces;
    using Infusion.DataObjects.Helpers;
    using Infusion.CommonUtilities.Exceptions;
    using System.Collections.ObjectModel;
    using System.Linq;
    #endregion

    // --------------------------------------------------------------------------------------------
    /// <summary>
    /// Class that represents disassemble kitset
    /// </summary>
    // --------------------------------------------------------------------------------------------
    public class DisassembleKitsetViewModel : InfEditableValidatingViewModelBase
    {
        #region Constructor
        // ----------------------------------------------------------------------------------------
        /// <summary>
        /// Constructor for DisassembleKitsetViewModel.
        /// </summary>
        // ----------------------------------------------------------------------------------------
        public DisassembleKitsetViewModel()
        {
            // Create commands
            #region Commands

            CancelCommand = new SimpleCommand<object, object>
                (x => CanExecuteCancelCommand, x => ExecuteCancelCommand());
            // The CanExecute lambdas read the private properties each time they are queried.
            // Command availability therefore follows the current SelectedKitset and
            // SelectedComponent rather than a value captured here.
            DisassembleKitsetCommand = new SimpleCommand<object, object>
                (x => CanExecuteDisassembleKitsetCommand, x => ExecuteDisassembleKitsetCommand());
            SerialNumbersCommand = new SimpleCommand<object, object>
                (x => CanExecuteSerialNumbersCommand, x => ExecuteSerialNumbersCommand());
            SelectProductCommand = new SimpleCommand<object, object>
                (x => CanExecuteSelectProductCommand, x => ExecuteSelectProductCommand());

            #endregion

            DisplayName = "Disassemble Kitset";
            // The quantity input starts disabled with the lock text hidden.
            // SetQuantityBySerialNumbers sets both again once a kitset is chosen.
            IsEnabledQuantity = false;
            IsVisibleQuantityLockText = false;
        }
        // ----------------------------------------------------------------------------------------
        #endregion

        #region Commands

        #region Cancel Command
        // ----------------------------------------------------------------------------------------
        private bool CanExecuteCancelCommand { get { return true; } }
        // ----------------------------------------------------------------------------------------
        public SimpleCommand<object, object> CancelCommand { get; private set; }
        // ----------------------------------------------------------------------------------------
        private void ExecuteCancelCommand()
        {
            try
            {
                // Closes the workspace before the popup, passing false to each. The success path
                // passes true and closes them in the opposite order.
                CloseWorkSpaceCommand.Execute(false);
                CloseActivePopUpCommand.Execute(false);
            }
            catch (Exception ex)
            {
                // The same handling is used in every command: the exception is passed to
                // ExceptionHelper.CheckExceptionType with GlobalException, then its message is
                // shown and it is logged under the DataBinding category.
                ExceptionHelper.CheckExceptionType(ex, typeof(GlobalException)); 
                _messageBoxService.ShowError(ex.Message);
                CurrentClientHelper.ClientAudit.LogException(ex, Infusion.CommonUtilities.EventCategory.DataBinding);
            }
        }
        // ----------------------------------------------------------------------------------------
        #endregion

        #region Disassemble Kitset Command
        // ----------------------------------------------------------------------------------------
        private bool CanExecuteDisassembleKitsetCommand
        {
            get
            {
                // Disassembly is offered once a kitset has been chosen. Location, quantity and
                // serials are not checked here.
                bool can = SelectedKitset != null;
                return can;
            }
        }
        // ----------------------------------------------------------------------------------------
        public SimpleCommand<object, object> DisassembleKitsetCommand { get; private set; }
        // ----------------------------------------------------------------------------------------
        private void ExecuteDisassembleKitsetCommand()
        {
            try
            {
                // When any component tracks serials, the serial dialog for the current
                // SelectedComponent opens first, right before submission. After that, Quantity is
                // converted to double and StockSerials is passed as it stands, which may be null
                // if no serial dialog was confirmed.
                if (IsSerialNumberRequired)
                    SerialNumbersCommand.Execute(true);

                // Disassemble kitset
                CurrentClientHelper.ClientProducts.DisassembleKitset(SelectedKitset, SelectedFromLocation.ProductLocationID,
                    (double)Quantity, SelectedTransactionLine.StockSerials, DateTime.Now);

                // Reached only when DisassembleKitset returns without throwing. The popup is
                // closed before the workspace, both with true.
                _messageBoxService.ShowInformation("Kitset disassembly successful");
                CloseActivePopUpCommand.Execute(true);
                CloseWorkSpaceCommand.Execute(true);
            }
            catch (Exception ex)
            {
                // A failure from the server call lands here, before the success message and both
                // close calls, so the screen stays open with its current selections.
                ExceptionHelper.CheckExceptionType(ex, typeof(GlobalException)); 
                _messageBoxService.ShowError(ex.Message);
                CurrentClientHelper.ClientAudit.LogException(ex, Infusion.CommonUtilities.EventCategory.DataBinding);
            }
        }
        // ----------------------------------------------------------------------------------------
        #endregion

        #region Serial Numbers Command
        // ----------------------------------------------------------------------------------------
        private bool CanExecuteSerialNumbersCommand
        {
            get
            {
                // Serial entry works on one component at a time. It is enabled only when the
                // selected row has a product and that product tracks purchased serial numbers.
                bool can = SelectedComponent != null &&
                    SelectedComponent.ComponentObject != null &&
                    SelectedComponent.ComponentObject.TrackPurchasedSerialNumbers;
                return can;
            }
        }
        // ----------------------------------------------------------------------------------------
        public SimpleCommand<object, object> SerialNumbersCommand { get; private set; }
        // ----------------------------------------------------------------------------------------
        private void ExecuteSerialNumbersCommand()
        {
            // Any failure below, including one from reading SelectedFromLocation or
            // SelectedComponent, is caught and shown, and StockSerials is left unchanged.
            try
            {
                AddEditSerialNumbersViewModel addEditSerialNumbersVM = new AddEditSerialNumbersViewModel();
                addEditSerialNumbersVM.IsReadOnlyInStock = false;

                // Fill selected list
                if (SelectedTransactionLine.StockSerials != null)
                {
                    // StockSerials holds the serials for every component of the line, each tagged
                    // with KitsetComponentProductID, and only those for the selected component are
                    // pre-selected. Example: serials tagged 12, 12 and 30 with component 12
                    // selected give two pre-selected entries.
                    var selectedList = SelectedTransactionLine.StockSerials.Where(x => x.KitsetComponentProductID == this.SelectedComponent.ComponentID).ToList();
                    if (selectedList != null)
                    {
                        addEditSerialNumbersVM.SelectedSerialNumbers = 
                            new ObservableCollection<DOProductStockSerial>(selectedList);
                    }
                }

                // Get in stock list
                addEditSerialNumbersVM.OriginalInStockSerialNumbers = 
                    CurrentClientHelper.ClientProducts.GetProductStockSerialByLocationAndProductID
                     (SelectedFromLocation.ProductLocationID, SelectedComponent.ComponentID);

                // Called only after both the pre-selected list and the location's in-stock list
                // for this component have been assigned.
                addEditSerialNumbersVM.RefreshInStockSerialNumbers();

                // The result is nullable, and only an explicit true counts as confirmation.
                // Closing the window any other way leaves StockSerials untouched.
                bool? result = _uiVisualizerService.ShowDialog("Common.GenericWindow", addEditSerialNumbersVM);
                if (result.HasValue && result.Value)
                {
                    // The dialog's selection is copied into a new List, which becomes the line's
                    // StockSerials.
                    SelectedTransactionLine.StockSerials = 
                        new List<DOProductStockSerial>(addEditSerialNumbersVM.SelectedSerialNumbers);
                }
            }
            catch (Exception ex)
            {
                ExceptionHelper.CheckExceptionType(ex, typeof(GlobalException)); 
                _messageBoxService.ShowError(ex.Message);
                CurrentClientHelper.ClientAudit.LogException(ex, Infusion.CommonUtilities.EventCategory.DataBinding);
            }
        }
        // ----------------------------------------------------------------------------------------
        #endregion

        #region Select Product Command
        // ----------------------------------------------------------------------------------------
        private bool CanExecuteSelectProductCommand { get { return true; } }
        // ----------------------------------------------------------------------------------------
        public SimpleCommand<object, object> SelectProductCommand { get; private set; }
        // ----------------------------------------------------------------------------------------
        private void ExecuteSelectProductCommand()
        {
            try
            {
                // Clearing the field makes the ProductLookupVM getter build a fresh lookup view
                // model, with its lookup command already executed, each time this dialog opens.
                ProductLookupVM = null;
                bool? result = _uiVisualizerService.ShowDialog("Common.EntityLookupSearchView", ProductLookupVM);
                if (result.HasValue && result.Value)
                {
                    // The chosen entity is stored back on the lookup view model and then cast to
                    // DOProduct, matching the ProductLookupView type set in the getter.
                    ProductLookupVM.Entity = ProductLookupVM.EntityLookup.GetEntity(false, string.Empty);
                    // A product that is not a kitset is rejected with a message, and
                    // SelectedKitset and Components keep their previous values.
                    if (((DOProduct)ProductLookupVM.Entity).IsKitset)
                    {
                        SelectedKitset = (DOProduct)ProductLookupVM.Entity;
                        // Choosing a kitset rebuilds the components list and resets Quantity to 1
                        // through RefreshComponents.
                        RefreshComponents();
                    }
                    else
                    {
                        _messageBoxService.ShowInformation("This product is not a kitset");
                    }
                }
            }
            catch (Exception ex)
            {
                ExceptionHelper.CheckExceptionType(ex, typeof(GlobalException)); 
                _messageBoxService.ShowError(ex.Message);
                CurrentClientHelper.ClientAudit.LogException(ex, Infusion.CommonUtilities.EventCategory.DataBinding);
            }
        }
        // ----------------------------------------------------------------------------------------
        #endregion
        #endregion

        #region Properties

        #region Product Lookup ViewModel

        // ----------------------------------------------------------------------------------------
        private EntityLookupViewModel _productLookupVM;
        /// <summary>
        /// Each property caches one PropertyChangedEventArgs instance built from a lambda over the
        /// property. Its setter returns early when the new value == the stored one, so
        /// notifications fire only on a change.
        /// </summary>
        public static readonly PropertyChangedEventArgs _productLookupVMEventArgs = InfObservableHelper.CreateArgs<DisassembleKitsetViewModel>(x => x.ProductLookupVM);
        public EntityLookupViewModel ProductLookupVM
        {
            get
            {
                // Built on first read: the lookup is created for product rows, set to AutoClose,
                // and its LookupEntityCommand is executed with true. The setter does no building,
                // so assigning null defers creation to the next read.
                if (_productLookupVM == null)
                {
                    _productLookupVM = new EntityLookupViewModel();
                    _productLookupVM.EntityLookupType = Infusion.CommonUtilities.LookupGridType.ProductLookupView;
                    _productLookupVM.AutoClose = true;
                    _productLookupVM.LookupEntityCommand.Execute(true);
                }
                return _productLookupVM;
            }
            set
            {
                if (_productLookupVM == value)
                    return;
                _productLookupVM = value;
                NotifyPropertyChanged(_productLookupVMEventArgs);
            }
        }
        #endregion

        #region Quantity

        // ----------------------------------------------------------------------------------------
        private int _quantity;
        public static readonly PropertyChangedEventArgs _quantityEventArgs = InfObservableHelper.CreateArgs<DisassembleKitsetViewModel>(x => x.Quantity);
        /// <summary>
        /// Number of kitsets to disassemble, sent to the server as a double. Every
        /// RefreshComponents resets it to 1.
        /// </summary>
        public int Quantity
        {
            get
            {
                return _quantity;
            }
            set
            {
                if (_quantity == value)
                    return;
                _quantity = value;
                NotifyPropertyChanged(_quantityEventArgs);
            }
        }
        #endregion

        #region Selected Kitset

        // ----------------------------------------------------------------------------------------
        private DOProduct _selectedKitset;
        public static readonly PropertyChangedEventArgs _selectedKitsetEventArgs = InfObservableHelper.CreateArgs<DisassembleKitsetViewModel>(x => x.SelectedKitset);
        /// <summary>
        /// Set in ExecuteSelectProductCommand after the IsKitset check. A non-null value enables
        /// DisassembleKitsetCommand, and its ProductID is the root of the component walk.
        /// </summary>
        public DOProduct SelectedKitset
        {
            get
            {
                return _selectedKitset;
            }
            set
            {
                if (_selectedKitset == value)
                    return;
                _selectedKitset = value;
                NotifyPropertyChanged(_selectedKitsetEventArgs);
            }
        }
        #endregion

        #region Selected Component

        // ----------------------------------------------------------------------------------------
        private DOProductComponent _selectedComponent;
        public static readonly PropertyChangedEventArgs _selectedComponentEventArgs = InfObservableHelper.CreateArgs<DisassembleKitsetViewModel>(x => x.SelectedComponent);
        /// <summary>
        /// Drives SerialNumbersCommand: its ComponentID filters and loads serials, and its
        /// ComponentObject decides whether the command is enabled.
        /// </summary>
        public DOProductComponent SelectedComponent
        {
            get
            {
                return _selectedComponent;
            }
            set
            {
                if (_selectedComponent == value)
                    return;
                _selectedComponent = value;
                NotifyPropertyChanged(_selectedComponentEventArgs);
            }
        }
        #endregion

        #region Components List

        // ----------------------------------------------------------------------------------------
        private ObservableCollection<IDOProductComponent> _components;
        public static readonly PropertyChangedEventArgs _componentsEventArgs = InfObservableHelper.CreateArgs<DisassembleKitsetViewModel>(x => x.Components);
        /// <summary>
        /// Replaced as a whole by RefreshComponents with the flattened, merged component list of
        /// SelectedKitset.
        /// </summary>
        public ObservableCollection<IDOProductComponent> Components
        {
            get
            {
                return _components;
            }
            set
            {
                if (_components == value)
                    return;
                _components = value;
                NotifyPropertyChanged(_componentsEventArgs);
            }
        }
        #endregion

        #region Is Enabled Quantity

        // ----------------------------------------------------------------------------------------
        private bool _isEnabledQuantity;
        public static readonly PropertyChangedEventArgs _isEnabledQuantityEventArgs = InfObservableHelper.CreateArgs<DisassembleKitsetViewModel>(x => x.IsEnabledQuantity);
        /// <summary>
        /// Set to true only when no component tracks serial numbers, as decided in
        /// SetQuantityBySerialNumbers.
        /// </summary>
        public bool IsEnabledQuantity
        {
            get
            {
                return _isEnabledQuantity;
            }
            set
            {
                if (_isEnabledQuantity == value)
                    return;
                _isEnabledQuantity = value;
                NotifyPropertyChanged(_isEnabledQuantityEventArgs);
            }
        }
        #endregion

        #region Is Visible Quantity Lock Text

        // ----------------------------------------------------------------------------------------
        private bool _isVisibleQuantityLockText;
        public static readonly PropertyChangedEventArgs _isVisibleQuantityLockTextEventArgs = InfObservableHelper.CreateArgs<DisassembleKitsetViewModel>(x => x.IsVisibleQuantityLockText);
        /// <summary>
        /// After each refresh this is the inverse of IsEnabledQuantity.
        /// </summary>
        public bool IsVisibleQuantityLockText
        {
            get
            {
                return _isVisibleQuantityLockText;
            }
            set
            {
                if (_isVisibleQuantityLockText == value)
                    return;
                _isVisibleQuantityLockText = value;
                NotifyPropertyChanged(_isVisibleQuantityLockTextEventArgs);
            }
        }
        #endregion

        #region Locations

        // ----------------------------------------------------------------------------------------
        private ObservableCollection<DOProductLocation> _locations;
        public static readonly PropertyChangedEventArgs _locationsEventArgs = ObservableHelper.CreateArgs<DisassembleKitsetViewModel>(x => x.Locations);
        public ObservableCollection<DOProductLocation> Locations
        {
            get
            {
                // Loaded on first read from GetProductLocations(false) and kept, so later reads do
                // not query the server again.
                if (_locations == null)
                {
                    _locations = new ObservableCollection<DOProductLocation>(CurrentClientHelper.ClientProducts.GetProductLocations(false));
                }
                return _locations;
            }
            set
            {
                if (_locations == value)
                    return;
                _locations = value;
                NotifyPropertyChanged(_locationsEventArgs);
            }
        }
        #endregion

        #region Selected From Location

        // ----------------------------------------------------------------------------------------
        private DOProductLocation _selectedFromLocation;
        public static readonly PropertyChangedEventArgs _selectedFromLocationEventArgs = InfObservableHelper.CreateArgs<DisassembleKitsetViewModel>(x => x.SelectedFromLocation);
        /// <summary>
        /// Source location for both the disassembly call and the in-stock serial lookup, each of
        /// which reads its ProductLocationID.
        /// </summary>
        public DOProductLocation SelectedFromLocation
        {
            get
            {
                return _selectedFromLocation;
            }
            set
            {
                if (_selectedFromLocation == value)
                    return;
                _selectedFromLocation = value;
                NotifyPropertyChanged(_selectedFromLocationEventArgs);
            }
        }
        #endregion

        #region Selected Transaction Line

        // ----------------------------------------------------------------------------------------
        private DOProductTransactionLine _selectedTransactionLine;
        public static readonly PropertyChangedEventArgs _selectedTransactionLineEventArgs = InfObservableHelper.CreateArgs<DisassembleKitsetViewModel>(x => x.SelectedTransactionLine);
        public DOProductTransactionLine SelectedTransactionLine
        {
            get
            {
                // Never returns null: an empty DOProductTransactionLine is created on first read,
                // so StockSerials can be read before any serials are chosen.
                if (_selectedTransactionLine == null)
                    _selectedTransactionLine = new DOProductTransactionLine();
                return _selectedTransactionLine;
            }
            set
            {
                if (_selectedTransactionLine == value)
                    return;
                _selectedTransactionLine = value;
                NotifyPropertyChanged(_selectedTransactionLineEventArgs);
            }
        }
        #endregion

        #region Is Serial Number Required

        // ----------------------------------------------------------------------------------------
        private bool _isSerialNumberRequired;
        public static readonly PropertyChangedEventArgs _isSerialNumberRequiredEventArgs = InfObservableHelper.CreateArgs<DisassembleKitsetViewModel>(x => x.IsSerialNumberRequired);
        /// <summary>
        /// Computed by CheckIfSerialNumberRequired during RefreshComponents. When true, disassembly
        /// opens the serial dialog first.
        /// </summary>
        public bool IsSerialNumberRequired
        {
            get
            {
                return _isSerialNumberRequired;
            }
            set
            {
                if (_isSerialNumberRequired == value)
                    return;
                _isSerialNumberRequired = value;
                NotifyPropertyChanged(_isSerialNumberRequiredEventArgs);
            }
        }
        #endregion

        #region Kitset Serial Number
        // ----------------------------------------------------------------------------------------
        private string _kitsetSerialNumber;
        public static readonly PropertyChangedEventArgs _kitsetSerialNumberEventArgs = InfObservableHelper.CreateArgs<DisassembleKitsetViewModel>(x => x.KitsetSerialNumber);
        public string KitsetSerialNumber
        {
            get
            {
                return _kitsetSerialNumber;
            }
            set
            {
                // Strings compare by value here, so setting equal text raises no notification.
                if (_kitsetSerialNumber == value)
                    return;
                _kitsetSerialNumber = value;
                NotifyPropertyChanged(_kitsetSerialNumberEventArgs);
            }
        }
        #endregion
        #endregion

        #region Methods
        // ----------------------------------------------------------------------------------------
        public void RefreshComponents()
        {
            // Get all the components for the kitset also including the sub kitsets
            var components = GetComponentsRecursive(SelectedKitset.ProductID);

            // Merge the prod components using the summation of quantity property
            components = MergeSameProductComponents(components);

            // Check if the kitset components is required a serial number or not
            IsSerialNumberRequired = CheckIfSerialNumberRequired(components);

            // Set the quantity and Is Enabled Quantity property
            SetQuantityBySerialNumbers(IsSerialNumberRequired);

            // Set background colour if needed
            SetBackgroundColour(components);

            // Finally, assign the components to the components observable collection
            Components = new ObservableCollection<IDOProductComponent>(components);
        }
        // ----------------------------------------------------------------------------------------
        private List<IDOProductComponent> GetComponentsRecursive(int productID)
        {
            // Returns the direct components first, followed by the descendants from sub-kitsets,
            // depth first, each with the Quantity the service returned. Example: kitset 1 with
            // components 2 and 3, where 2 has component 4, yields [2, 3, 4]. RefreshComponents
            // calls this, then merges duplicates, sets IsSerialNumberRequired, resets the quantity
            // fields, colours rows and finally publishes Components, in that order.
            var components = CurrentClientHelper.ClientProducts.GetProductComponentsByProductID(false, productID);
            if (components != null && components.Count > 0)
            {
                // Stores the deep components and all the merged will be added to components variable later on
                List<IDOProductComponent> totalDeepComponents = new List<IDOProductComponent>();

                // Get deep components based on the products
                foreach (var component in components)
                {
                    // Descendants go into a separate list and are appended after the loop, because
                    // adding them to components inside the foreach would modify the list being
                    // enumerated and throw.
                    var deepComponents = GetComponentsRecursive(component.ComponentID);
                    totalDeepComponents.AddRange(deepComponents);
                }

                // Add it to the main set of components
                components.AddRange(totalDeepComponents);
            }
            // A null result from the service becomes an empty list, so callers can iterate it
            // either way.
            return components ?? new List<IDOProductComponent>();
        }
        // ----------------------------------------------------------------------------------------
        private List<IDOProductComponent> MergeSameProductComponents(List<IDOProductComponent> prodComponents)
        {
            // Sum up the prod components with the same product id
            for (int i = 0; i < prodComponents.Count - 1; i++)
            {
                // Walks backwards from the end so that RemoveAt(j) does not shift entries still to
                // be checked. The first occurrence of each ComponentID keeps its place and absorbs
                // the others' Quantity. Example: IDs 5(q2), 7(q1), 5(q3) become 5(q5), 7(q1). Both
                // the list and the surviving items are changed in place.
                for (int j = prodComponents.Count - 1; j >= i + 1; j--)
                {
                    if (prodComponents[i].ComponentID == prodComponents[j].ComponentID)
                    {
                        prodComponents[i].Quantity += prodComponents[j].Quantity;
                        prodComponents.RemoveAt(j);
                    }
                }
            }
            return prodComponents;
        }
        // ----------------------------------------------------------------------------------------
        private bool CheckIfSerialNumberRequired(List<IDOProductComponent> prodComponents)
        {
            // Becomes true as soon as one component's product tracks purchased serials. An empty
            // list gives false.
            bool isSerNumRequired = false;
            foreach (var prodComp in prodComponents)
            {
                if (prodComp.ComponentObject != null && 
                    prodComp.ComponentObject.TrackPurchasedSerialNumbers)
                {
                    isSerNumRequired = true;
                    break;
                }   
            }
            return isSerNumRequired;
        }
        // ----------------------------------------------------------------------------------------
        private void SetQuantityBySerialNumbers(bool serialNumbersRequired)
        {
            // Both branches set Quantity to 1. Only the field's editability and the lock text
            // differ.
            if (serialNumbersRequired)
            {
                IsEnabledQuantity = false;
                IsVisibleQuantityLockText = true;
                Quantity = 1;
            }
            else
            {
                IsEnabledQuantity = true;
                IsVisibleQuantityLockText = false;
                Quantity = 1;
            }
        }
        // ----------------------------------------------------------------------------------------
        private void SetBackgroundColour(List<IDOProductComponent> prodComponents)
        {
            foreach (var prodComp in prodComponents)
            {
                // Marks serial-tracked rows with "RED" in Background. Other rows keep whatever
                // Background they already had.
                if (prodComp.ComponentObject != null && 
                    prodComp.ComponentObject.TrackPurchasedSerialNumbers)
                {
                    // Set background colour to 'red'
                    prodComp.Background = "RED";
                }
            }
        }
        // ----------------------------------------------------------------------------------------
        private void GetProductBalanceInfo(List<IDOProductComponent> prodComponents)
        {
            // For each component with a product, fills InStock and Allocated from the first entry
            // returned by GetProductBalances. Components without a ComponentObject are left
            // unchanged.
            foreach (var component in prodComponents)
            {
                if (component.ComponentObject != null)
                {
                    // Get the in stock and allocated quantities
                    var productBalances = CurrentClientHelper.ClientProducts.GetProductBalances(component.ComponentObject);
                    component.InStock = productBalances[0].InStockQuantity;
                    component.Allocated = productBalances[0].Allocated;
                }
            }
        }
        // ----------------------------------------------------------------------------------------
        private bool HasExactSerialNumbers()
        {
            // Starts true and turns false for any serial-tracked component whose count of serials
            // tagged with its ComponentID differs from its Quantity, or when no StockSerials
            // exist. Example: Quantity 2 with one tagged serial gives false. Components that do
            // not track serials are ignored, so an empty Components gives true.
            bool hasExactSerialNumbersQuantities = true;
            // The foreach casts each IDOProductComponent item to DOProductComponent as it
            // enumerates.
            foreach (DOProductComponent component in Components)
            {
                if (component != null && component.ComponentObject != null && 
                    component.ComponentObject.TrackPurchasedSerialNumbers)
                {
                    List<DOProductStockSerial> serialNumbers = null;
                    if (SelectedTransactionLine != null && SelectedTransactionLine.StockSerials != null)
                    {
                        serialNumbers = SelectedTransactionLine.StockSerials.Where(x => x.KitsetComponentProductID == component.ComponentID).ToList();
                    }
                    if (serialNumbers != null && component.Quantity == serialNumbers.Count)
                        continue;
                    else
                        hasExactSerialNumbersQuantities = false;
                }
            }
            return hasExactSerialNumbersQuantities;
        }
        #endregion
    }
    // --------------------------------------------------------------------------------------------
}
// --------------------------------------------------------------------------------------------
