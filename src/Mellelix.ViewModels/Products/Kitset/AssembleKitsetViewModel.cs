/*
 * Drives a dialog that assembles a kitset product from its components and records which stock
 * serials the assembly uses. The user picks a product through a lookup dialog. If it is a kitset,
 * RefreshComponents walks its component tree, merges repeated components, decides whether serials
 * are needed, resets Quantity, colours the components still short of serials and publishes the
 * list as Components. The serial numbers command opens a picker for the selected component and
 * stores the choices in SelectedTransactionLine.StockSerials, each tagged with its component ID.
 * Assembly is enabled only when every serial-tracked component has exactly as many tagged serials
 * as its quantity. It then sends the kitset, source location, quantity and serials to the products
 * client.
 */
#region Usings

using Cinch;
using Infusion.BFProxy;
using Infusion.CommonUtilities;
using Infusion.CommonUtilities.Exceptions;
using Infusion.CommonUtilities.Helpers;
using Infusion.DataObjects.Helpers;
using Infusion.DataObjects.Interfaces;
using Infusion.DataObjects.Products;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.ComponentModel.Composition;
using System.Linq;
using System.Linq.Expressions;

#endregion

namespace Infusion.ViewModels
{
    public class AssembleKitsetViewModel : InfEditableValidatingViewModelBase
    {
        #region initialsie

        /// <summary>
        /// Each command pairs a guard property with an action. The quantity box starts locked with
        /// its lock text hidden until RefreshComponents decides from the chosen kitset's
        /// components.
        /// </summary>
        public AssembleKitsetViewModel()
        {
            #region commands

            CancelCommand = new SimpleCommand<object, object>(x => CanExecuteCancelCommand, x => ExecuteCancelCommand());
            AssembleKitsetCommand = new SimpleCommand<object, object>(x => CanExecuteAssembleKitsetCommand, x => ExecuteAssembleKitsetCommand());
            SerialNumbersCommand = new SimpleCommand<object, object>(x => CanExecuteSerialNumbersCommand, x => ExecuteSerialNumbersCommand());
            SelectProductCommand = new SimpleCommand<object, object>(x => CanExecuteSelectProductCommand, x => ExecuteSelectProductCommand());

            #endregion

            #region other

            DisplayName = "Assemble Kitset";

            IsEnabledQuantity = false;
            IsVisibleQuantityLockText = false;
            
            #endregion
        }

        #endregion

        #region Cancel Command

        private bool CanExecuteCancelCommand
        { get { return true; } }

        public SimpleCommand<object, object> CancelCommand { get; private set; }
        /// <summary>
        /// Closes the workspace and then the popup, both with false. Failures are passed to
        /// ExceptionHelper with GlobalException, shown to the user and logged under the view-model
        /// category; every command action here handles errors the same way.
        /// </summary>
        private void ExecuteCancelCommand()
        {
            try
            {
                CloseWorkSpaceCommand.Execute(false);
                CloseActivePopUpCommand.Execute(false);
            }
            catch (Exception ex)
            {
                ExceptionHelper.CheckExceptionType(ex, typeof(GlobalException));
                _messageBoxService.ShowError(ex.Message);
                CurrentClientHelper.ClientAudit.LogException(ex, EventCategory.ViewModel);
            }
        }

        #endregion

        #region Assemble Kitset Command

        /// <summary>
        /// The kitset check comes first, so HasExactSerialNumbers only walks Components once a
        /// kitset has been chosen. With no serial-tracked components the second check is true, so
        /// selecting a kitset is enough.
        /// </summary>
        private bool CanExecuteAssembleKitsetCommand
        {
            get
            {
                bool result = SelectedKitset != null;

                if (result)
                {
                    result=HasExactSerialNumbers();
                }

                return result;
            }
        }

        public SimpleCommand<object, object> AssembleKitsetCommand { get; private set; }
        
        /// <summary>
        /// SelectedFromLocation must already be chosen, because its ID is read here and it is not
        /// part of the guard. On success the popup is closed before the workspace, which is the
        /// reverse of the cancel order.
        /// </summary>
        private void ExecuteAssembleKitsetCommand()
        {
            try
            {
                // The generated or typed kitset serial is stamped onto the kitset object, so it
                // travels with the kitset in the assembly call.
                SelectedKitset.SerialNumberKitsetRoot = KitsetSerialNumber;
                CurrentClientHelper.ClientProducts.AssembleKitset(SelectedKitset, SelectedFromLocation.ProductLocationID, Quantity, SelectedTransactionLine.StockSerials, DateTime.Now);

                _messageBoxService.ShowInformation("Kitset assembly successful");

                CloseActivePopUpCommand.Execute(true);
                CloseWorkSpaceCommand.Execute(true);
            }
            catch (Exception ex)
            {
                ExceptionHelper.CheckExceptionType(ex, typeof(GlobalException));
                _messageBoxService.ShowError(ex.Message);
                CurrentClientHelper.ClientAudit.LogException(ex, EventCategory.ViewModel);
            }
        }

        #endregion

        #region Serial Numbers Command

        /// <summary>
        /// Enabled only when the selected row has its product loaded and that product tracks
        /// purchased serials, so untracked components never open the picker.
        /// </summary>
        private bool CanExecuteSerialNumbersCommand
        {
            get
            {
                bool result = (SelectedComponent != null && SelectedComponent.ComponentObject != null && SelectedComponent.ComponentObject.TrackPurchasedSerialNumbers);

                return result;
            }
        }

        public SimpleCommand<object, object> SerialNumbersCommand { get; private set; }

        /// <summary>
        /// Opens the serial picker for one component. The picker is seeded with the serials already
        /// chosen for this component and with the in-stock serials for that component at the source
        /// location. On confirmation the chosen serials replace this component's earlier choices in
        /// the shared transaction line, and the serial-count colours are recomputed.
        /// </summary>
        private void ExecuteSerialNumbersCommand()
        {
            try
            {
                AddEditSerialNumbersViewModel addEditSerialNumbersViewModel = new AddEditSerialNumbersViewModel();
                addEditSerialNumbersViewModel.IsReadOnlyInStock = false;

                // selected serial numbers
                if (SelectedTransactionLine.StockSerials != null)
                {
                    // Only serials already tagged with this component's ID are preselected.
                    // Choices made for other components stay in the line and are not shown.
                    List<DOProductStockSerial> stockSerials = SelectedTransactionLine.StockSerials.Where(x => x.KitsetComponentProductID == SelectedComponent.ComponentID).ToList();

                    if (stockSerials != null)
                    {
                        addEditSerialNumbersViewModel.SelectedSerialNumbers = new ObservableCollection<DOProductStockSerial>(stockSerials);
                    }
                }

                // available serial numbers
                addEditSerialNumbersViewModel.OriginalInStockSerialNumbers = CurrentClientHelper.ClientProducts.GetProductStockSerialByLocationAndProductID(SelectedFromLocation.ProductLocationID, SelectedComponent.ComponentID);

                addEditSerialNumbersViewModel.RefreshInStockSerialNumbers();

                // Only an explicit true result counts as confirmation. A closed or cancelled
                // dialog leaves the transaction line unchanged.
                bool? result = _uiVisualizerService.ShowDialog("Common.GenericWindow", addEditSerialNumbersViewModel);

                if (result.HasValue && result.Value)
                {
                    // Tagging each chosen serial with the component ID is what lets later filters,
                    // such as HasExactSerialNumbersSingleComponent, count serials per component.
                    foreach (DOProductStockSerial stockSerial in addEditSerialNumbersViewModel.SelectedSerialNumbers)
                    {
                        stockSerial.KitsetComponentProductID = SelectedComponent.ComponentID;
                    }

                    if (SelectedTransactionLine.StockSerials == null)
                    {
                        SelectedTransactionLine.StockSerials = addEditSerialNumbersViewModel.SelectedSerialNumbers.ToList();
                    }
                    else
                    {
                        // Remove-then-add keeps the selection idempotent. For example, if
                        // component 42 held 2 serials and the user now confirms 3, its 2 old
                        // entries are dropped and the 3 new ones appended. Other components'
                        // entries are not affected.
                        SelectedTransactionLine.StockSerials.RemoveAll(x => x.KitsetComponentProductID == SelectedComponent.ComponentID);
                        SelectedTransactionLine.StockSerials.AddRange(addEditSerialNumbersViewModel.SelectedSerialNumbers.ToList());
                    }

                    // Every serial in the line is set to SoldInvoiced, not only the ones just
                    // chosen for this component.
                    foreach (DOProductStockSerial stockSerial in SelectedTransactionLine.StockSerials)
                    {
                        stockSerial.SerialStatus = ProductSerialStatus.SoldInvoiced;
                    }

                    // Recolouring after the line changes clears the red marker from any component
                    // whose serial count now matches its quantity.
                    SetBackgroundColour(Components.ToList());
                }
            }
            catch (Exception ex)
            {
                ExceptionHelper.CheckExceptionType(ex, typeof(GlobalException));
                _messageBoxService.ShowError(ex.Message);
                CurrentClientHelper.ClientAudit.LogException(ex, EventCategory.ViewModel);
            }
        }

        #endregion

        #region Select Product Command

        private bool CanExecuteSelectProductCommand
        { get { return true; } }

        public SimpleCommand<object, object> SelectProductCommand { get; private set; }

        /// <summary>
        /// Lets the user pick a product and, if it is a kitset, loads its components. Assigning
        /// null discards the previous lookup, so the getter builds a fresh one when ShowDialog
        /// reads the property. Each search therefore starts from a new product lookup.
        /// </summary>
        private void ExecuteSelectProductCommand()
        {
            try
            {
                ProductLookupVM = null;
                bool? result = _uiVisualizerService.ShowDialog("Common.EntityLookupSearchView", ProductLookupVM);
                if (result.HasValue && result.Value)
                {
                    ProductLookupVM.Entity = ProductLookupVM.EntityLookup.GetEntity(false);

                    // The entity is cast to DOProduct without a type check; any other type throws
                    // and is reported through the catch block. A non-kitset leaves the previously
                    // selected kitset and its components in place.
                    if (((DOProduct)ProductLookupVM.Entity).IsKitset)
                    {
                        SelectedKitset = (DOProduct)ProductLookupVM.Entity;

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
                CurrentClientHelper.ClientAudit.LogException(ex, EventCategory.ViewModel);
            }
        }

        EntityLookupViewModel _productLookupVM;
        public static readonly PropertyChangedEventArgs _productLookupVMEventArgs = InfObservableHelper.CreateArgs<AssembleKitsetViewModel>(x => x.ProductLookupVM);
        /// <summary>
        /// Created lazily on first read, configured for the product grid with auto-close. Its
        /// lookup command runs once at creation, before the dialog is shown.
        /// </summary>
        public EntityLookupViewModel ProductLookupVM
        {
            get
            {
                if (_productLookupVM == null)
                {
                    _productLookupVM = new EntityLookupViewModel();
                    _productLookupVM.EntityLookupType = LookupGridType.Product;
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

        #region IBFProduct Properties

        #region Quantity

        int _quantity;
        public static readonly PropertyChangedEventArgs _quantityEventArgs = InfObservableHelper.CreateArgs<AssembleKitsetViewModel>(x => x.Quantity);
        /// <summary>
        /// Number of kitsets to assemble, passed directly to AssembleKitset. Every
        /// RefreshComponents call resets it to 1.
        /// </summary>
        public int Quantity
        {
            get { return _quantity; }
            set
            {
                if (_quantity == value)
                    return;

                _quantity = value;
                NotifyPropertyChanged(_quantityEventArgs);
            }
        }

        #endregion

        #region SelectedKitset

        DOProduct _selectedKitset;
        public static readonly PropertyChangedEventArgs _selectedKitsetEventArgs = InfObservableHelper.CreateArgs<AssembleKitsetViewModel>(x => x.SelectedKitset);
        /// <summary>
        /// Changing this property does not reload components. The select-product command calls
        /// RefreshComponents itself after setting it.
        /// </summary>
        public DOProduct SelectedKitset
        {
            get { return _selectedKitset; }
            set
            {
                if (_selectedKitset == value)
                    return;

                _selectedKitset = value;
                NotifyPropertyChanged(_selectedKitsetEventArgs);
            }
        }

        #endregion

        #region SelectedComponent

        DOProductComponent _selectedComponent;
        public static readonly PropertyChangedEventArgs _selectedComponentEventArgs = InfObservableHelper.CreateArgs<AssembleKitsetViewModel>(x => x.SelectedComponent);
        /// <summary>
        /// The component row the serial command acts on. Its ComponentID decides which serials are
        /// preselected and which are replaced.
        /// </summary>
        public DOProductComponent SelectedComponent
        {
            get { return _selectedComponent; }
            set
            {
                if (_selectedComponent == value)
                    return;

                _selectedComponent = value;
                NotifyPropertyChanged(_selectedComponentEventArgs);
            }
        }

        #endregion

        #region Components

        ObservableCollection<IDOProductComponent> _components;
        public static readonly PropertyChangedEventArgs _componentsEventArgs = InfObservableHelper.CreateArgs<AssembleKitsetViewModel>(x => x.Components);
        /// <summary>
        /// Replaced as a whole by RefreshComponents. HasExactSerialNumbers casts each item to
        /// DOProductComponent, so items must be of that type.
        /// </summary>
        public ObservableCollection<IDOProductComponent> Components 
        {
            get { return _components; }
            set
            {
                if (_components == value)
                    return;

                _components = value;
                NotifyPropertyChanged(_componentsEventArgs);
            }
        }

        #endregion

        #endregion

        #region other

        #region IsEnabledQuantity

        bool _isEnabledQuantity;
        public static readonly PropertyChangedEventArgs _isEnabledQuantityEventArgs = InfObservableHelper.CreateArgs<AssembleKitsetViewModel>(x => x.IsEnabledQuantity);
        /// <summary>
        /// Bound to whether the quantity field accepts input. SetQuantityBySerialNumbers turns it
        /// off when any component needs serials.
        /// </summary>
        public bool IsEnabledQuantity
        {
            get { return _isEnabledQuantity; }
            set
            {
                if (_isEnabledQuantity == value)
                    return;

                _isEnabledQuantity = value;
                NotifyPropertyChanged(_isEnabledQuantityEventArgs);
            }
        }

        #endregion

        #region IsVisibleQuantityLockText

        bool _isVisibleQuantityLockText;
        public static readonly PropertyChangedEventArgs _isVisibleQuantityLockTextEventArgs = InfObservableHelper.CreateArgs<AssembleKitsetViewModel>(x => x.IsVisibleQuantityLockText);
        /// <summary>
        /// Shown alongside a locked quantity, in step with IsEnabledQuantity's inverse.
        /// </summary>
        public bool IsVisibleQuantityLockText
        {
            get { return _isVisibleQuantityLockText; }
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

        ObservableCollection<DOProductLocation> _locations;
        public static readonly PropertyChangedEventArgs _locationsEventArgs = ObservableHelper.CreateArgs<AssembleKitsetViewModel>(x => x.Locations);
        /// <summary>
        /// Loaded once from GetProductLocations(false) on first read and cached afterwards. Only
        /// the setter replaces the list.
        /// </summary>
        public ObservableCollection<DOProductLocation> Locations
        {
            get 
            {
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

        #region SelectedFromLocation

        DOProductLocation _selectedFromLocation;
        public static readonly PropertyChangedEventArgs _selectedFromLocationEventArgs = InfObservableHelper.CreateArgs<AssembleKitsetViewModel>(x => x.SelectedFromLocation);
        /// <summary>
        /// Source stock location, used both to list available component serials and as the location
        /// of the assembly.
        /// </summary>
        public DOProductLocation SelectedFromLocation
        {
            get { return _selectedFromLocation; }
            set
            {
                if (_selectedFromLocation == value)
                    return;

                _selectedFromLocation = value;
                NotifyPropertyChanged(_selectedFromLocationEventArgs);
            }
        }

        #endregion

        #region SelectedTransactionLine

        DOProductTransactionLine _selectedTransactionLine;
        public static readonly PropertyChangedEventArgs _selectedTransactionLineEventArgs = InfObservableHelper.CreateArgs<AssembleKitsetViewModel>(x => x.SelectedTransactionLine);
        /// <summary>
        /// The getter never returns null, because it creates an empty line on first read. Its
        /// StockSerials list is shared by all components, which is why each serial carries a
        /// KitsetComponentProductID.
        /// </summary>
        public DOProductTransactionLine SelectedTransactionLine
        {
            get 
            {
                if (_selectedTransactionLine == null)
                {
                    _selectedTransactionLine = new DOProductTransactionLine();
                }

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

        #region IsSerialNumberRequired

        bool _isSerialNumberRequired;
        public static readonly PropertyChangedEventArgs _isSerialNumberRequiredEventArgs = InfObservableHelper.CreateArgs<AssembleKitsetViewModel>(x => x.IsSerialNumberRequired);
        /// <summary>
        /// The setter returns early when the value is unchanged, so the numbering below runs only
        /// on a real change. It runs for a change to true or to false, as long as no kitset serial
        /// exists yet.
        /// </summary>
        public bool IsSerialNumberRequired
        {
            get { return _isSerialNumberRequired; }
            set
            {
                if (_isSerialNumberRequired == value)
                    return;

                _isSerialNumberRequired = value;
                NotifyPropertyChanged(_isSerialNumberRequiredEventArgs);

                if (string.IsNullOrWhiteSpace(KitsetSerialNumber))
                {
                    int auditNo = CurrentClientHelper.ClientAdmin.GetCurrentAuditNum(AuditNumType.SerialNumberKitset);
                    // Keeps the kitset serial counter at 1000 or above before numbering. A stored
                    // value of 37, for instance, is first raised to 1000.
                    if (auditNo < 1000)
                    {
                        CurrentClientHelper.ClientAdmin.UpdateAuditNum(AuditNumType.SerialNumberKitset, 1000, false);
                    }

                    bool auditNoExists = true;
                    // Each pass draws a new number from the counter and checks whether a stock
                    // serial with that text already exists. Numbers already taken as serials are
                    // skipped rather than reused, and each pass consumes a number.
                    while (auditNoExists)
                    {
                        auditNo = CurrentClientHelper.ClientAdmin.GetNextAuditNum(AuditNumType.SerialNumberKitset);

                        DOProductStockSerial serialNumber = CurrentClientHelper.ClientProducts.GetProductStockSerialBySerialNumber(auditNo.ToString());
                        auditNoExists = serialNumber != null;
                    }
                    // Once a number is assigned, the blank check above stops later value changes
                    // from generating another one.
                    KitsetSerialNumber = auditNo.ToString();
                }
            }
        }

        #endregion

        #region KitsetSerialNumber

        string _kitsetSerialNumber;
        public static readonly PropertyChangedEventArgs _kitsetSerialNumberEventArgs = InfObservableHelper.CreateArgs<AssembleKitsetViewModel>(x => x.KitsetSerialNumber);
        /// <summary>
        /// Holds the serial given to the assembled kitset. It is either generated in
        /// IsSerialNumberRequired or entered directly.
        /// </summary>
        public string KitsetSerialNumber
        {
            get { return _kitsetSerialNumber; }
            set
            {
                if (_kitsetSerialNumber == value)
                    return;

                _kitsetSerialNumber = value;
                NotifyPropertyChanged(_kitsetSerialNumberEventArgs);
            }
        }

        #endregion

        #endregion

        #region Functions

        /// <summary>
        /// Rebuilds everything derived from SelectedKitset, which must be non-null. Components is
        /// assigned last, so the bound list appears already merged and coloured.
        /// </summary>
        public void RefreshComponents()
        {
            // get components recursively, product in the list maybe component of the kitset or it's kitset
            List<IDOProductComponent> productComponents = GetComponentsRecursive(SelectedKitset.ProductID);

            // merge the same products, some kitset include the same components
            productComponents = MergeSameProductComponents(productComponents);

            // set IsSerialNumberRequired first so we can SetQuantityBySerialNumbers
            IsSerialNumberRequired = CheckIfSerialNumberRequired(productComponents);

            // set quantity based on IsSerialNumberRequired
            SetQuantityBySerialNumbers(IsSerialNumberRequired);

            // set background colour
            SetBackgroundColour(productComponents);

            // set source.
            Components = new ObservableCollection<IDOProductComponent>(productComponents);
        }

        /// <summary>
        /// Depth-first expansion. Each call returns the direct components followed by the expanded
        /// lists of each of them in turn. For example, if kitset A has B and C, and B has D, the
        /// result is [B, C, D]. Nested kitsets therefore stay in the list beside their own parts.
        /// </summary>
        private List<IDOProductComponent> GetComponentsRecursive(int productID)
        {
            List<IDOProductComponent> productComponents = CurrentClientHelper.ClientProducts.GetProductComponentsByProductID(false, productID);

            // product components contains componnets of the kitset
            // then get the compoments of each component, if it is kitset
            if (productComponents != null || productComponents.Count > 0)
            {
                List<IDOProductComponent> allSubComponents = new List<IDOProductComponent>();
                foreach (IDOProductComponent productComponent in productComponents)
                {
                    List<IDOProductComponent> subComponents = GetComponentsRecursive(productComponent.ComponentID);
                    allSubComponents.AddRange(subComponents);
                }

                productComponents.AddRange(allSubComponents);
            }

            return productComponents;
        }

        /// <summary>
        /// Folds rows with the same ComponentID into the first occurrence by adding their
        /// quantities, changing the objects and list in place. The inner loop runs from the end so
        /// that RemoveAt(j) never shifts an index still to be visited. For example, [X×2, Y×1, X×3]
        /// becomes [X×5, Y×1].
        /// </summary>
        private List<IDOProductComponent> MergeSameProductComponents(List<IDOProductComponent> prodComponents)
        {
            for (int i = 0; i < prodComponents.Count - 1; i++)
            {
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

        /// <summary>
        /// Returns true as soon as any component's product tracks purchased serials. Rows without a
        /// loaded product are ignored, and an empty list gives false.
        /// </summary>
        private bool CheckIfSerialNumberRequired(List<IDOProductComponent> prodComponents)
        {
            bool result = false;

            //get componenet info to find if set the serial number required
            foreach (IDOProductComponent component in prodComponents)
            {
                if (component.ComponentObject != null && component.ComponentObject.TrackPurchasedSerialNumbers)
                {
                    result = true;
                    break;
                }
            }

            return result;
        }

        /// <summary>
        /// Both branches reset Quantity to 1. The only difference is whether the quantity field is
        /// editable and the lock text visible.
        /// </summary>
        private void SetQuantityBySerialNumbers(bool serialNumbersRequired)
        {
            // if seiral number required,
            if (serialNumbersRequired)
            {
                IsEnabledQuantity = false;
                IsVisibleQuantityLockText = true;

                /* When serial numbers are required the Quantity must remain as 1 */
                Quantity = 1;
            }

            // if serial numbers not requried, quantity can be changed
            else
            {
                IsEnabledQuantity = true;
                IsVisibleQuantityLockText = false;

                /* When serial numbers are not required the Quantity must be 1 */
                Quantity = 1;
            }
        }

        /// <summary>
        /// Only serial-tracked components are changed: "RED" when the tagged serial count differs
        /// from the quantity, and an empty string when it matches. Other rows keep whatever
        /// Background they had.
        /// </summary>
        private void SetBackgroundColour(List<IDOProductComponent> prodComponents)
        {
            foreach (IDOProductComponent component in prodComponents)
            {
                if (component.ComponentObject != null && component.ComponentObject.TrackPurchasedSerialNumbers)
                {
                    if (HasExactSerialNumbersSingleComponent((DOProductComponent)component))
                    {
                        component.Background = string.Empty;
                    }
                    else
                    {
                        component.Background = "RED";
                    }
                }
            }
        }

        /// <summary>
        /// Copies in-stock and allocated figures from the first balance record returned for each
        /// component's product. Rows without a loaded product are skipped, and an empty balance
        /// list would throw on index 0.
        /// </summary>
        private void GetProductBalanceInfo(List<IDOProductComponent> prodComponents)
        {
            List<DOProductBalance> productBalance;
            foreach (IDOProductComponent componet in prodComponents)
            {
                // get product info to find if serial number required, because serial number does not include this info.
                if (componet.ComponentObject != null)
                {
                    productBalance = CurrentClientHelper.ClientProducts.GetProductBalances(componet.ComponentObject);
                    componet.InStock = productBalance[0].InStockQuantity;
                    componet.Allocated = productBalance[0].Allocated;
                }
            }
        }

        /// <summary>
        /// Once one component fails, result stays false and the remaining items are no longer
        /// checked. An empty Components list gives true.
        /// </summary>
        private bool HasExactSerialNumbers()
        {
            bool result = true;
            foreach (DOProductComponent item in Components)
            {
                if( result)
                {
                    result = HasExactSerialNumbersSingleComponent(item);
                }
            }

            return result;
        }

        /// <summary>
        /// A null row, or one whose product does not track serials, always passes. A tracked
        /// component passes only when the count of serials tagged with its ID equals its merged
        /// Quantity exactly. For example, a quantity of 3 fails with 2 serials or with 4, and fails
        /// when no serials exist at all.
        /// </summary>
        private bool HasExactSerialNumbersSingleComponent(DOProductComponent component)
        {
            bool result = true;

            if (component!= null&&component.ComponentObject != null && component.ComponentObject.TrackPurchasedSerialNumbers)
            {
                //find the serial numbers for current kitset component, it would be null if no serial number allocated
                List<DOProductStockSerial> serialNumbersForKitsetComponent = null;
                if (SelectedTransactionLine!= null&&SelectedTransactionLine.StockSerials != null)
                {
                    serialNumbersForKitsetComponent = SelectedTransactionLine.StockSerials.Where(x => x.KitsetComponentProductID == component.ComponentID).ToList();
                }

                if (serialNumbersForKitsetComponent == null || component.Quantity != serialNumbersForKitsetComponent.Count)
                {
                    result = false;
                }
            }

            return result;
        }

        #endregion
    }
}
