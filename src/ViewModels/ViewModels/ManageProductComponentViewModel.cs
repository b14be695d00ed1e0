/*
 * A view model for editing the component list of a kitset product, with drill-down into
 * sub-kitsets shown as a breadcrumb in HierarchyItems. RefreshComponents fills Components from the
 * first source that has entries: the in-memory CustomComponents cache, then per-transaction-line
 * custom records, then the product's base components. Add, Edit, Delete and Open change Components
 * and then call CopyToCache, which rebuilds the cache entries for that parent, so edits made at
 * each level survive navigation. SaveAndUpdateChangedCustomComponents later writes the cache out.
 * CurrentProductID and CurrentTransactionLineID must be set before RefreshComponents or
 * RefreshHierarchy is called.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Runtime.Serialization;
using Cinch;
using Infusion.BFProxy;
using Infusion.CommonUtilities;
using Infusion.CommonUtilities.Exceptions;
using Infusion.CommonUtilities.Helpers;
using Infusion.DataObjects.Helpers;
using Infusion.DataObjects.Interfaces;
using Infusion.DataObjects.Products;
using Infusion.ViewModels.Helpers;

namespace Infusion.ViewModels
{
    public class ManageProductComponentViewModel : InfEditableValidatingViewModelBase
    {
        #region Commands (not properties)
        /// <summary>
        /// Add is always enabled, but ExecuteAddCommand reads CurrentProduct.ProductID, so
        /// RefreshHierarchy or OpenCommand must have set CurrentProduct first.
        /// </summary>
        private bool CanExecuteAddCommand
        {
            get { return true; }
        }

        public SimpleCommand<object, object> AddCommand { get; private set; }

        private void ExecuteAddCommand()
        {
            try
            {
                // The new component starts with component ID 0 under the current product; the
                // dialog is expected to fill in the component and quantity.
                IDOProductComponent productComponent = CurrentClientHelper.ClientProducts.CreateProductComponent(CurrentProduct.ProductID, 0);

                productComponent.ProductObject = CurrentProduct;

                AddEditKitsetItemVM.CurrentProductComponent = productComponent;

                // Only an explicit OK (true) adds the component; false or null from closing the
                // dialog leaves Components untouched.
                bool? result = _uiVisualizerService.ShowDialog("Common.GenericWindow", AddEditKitsetItemVM);

                if (result == true)
                {
                    using (new WaitCursor())
                    {
                        // The duplicate check runs after the dialog closes because the component
                        // ID is only known then. For example, if Components already holds
                        // component 42 and the user picks 42 again, a warning is shown and nothing
                        // is added.
                        if (ComponentExists(productComponent.ComponentID))
                            _messageBoxService.ShowWarning("This component is already part of kitset");
                        else
                        {
                            Components.Add(productComponent);
                            // Re-caching right after the add keeps the CustomComponents entries
                            // for this parent in step with Components.
                            CopyToCache();
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // Every command body uses this handler: the exception goes through
                // ExceptionHelper.CheckExceptionType, its message is shown, and it is logged under
                // EventCategory.GADEV1. The handler does not rethrow it.
                ExceptionHelper.CheckExceptionType(ex, typeof (GlobalException));
                _messageBoxService.ShowError(ex.Message);
                CurrentClientHelper.ClientAudit.LogException(ex, EventCategory.GADEV1);
            }
        }

        private bool CanExecuteEditCommand
        {
            get { return true; }
        }

        public SimpleCommand<object, object> EditCommand { get; private set; }

        private void ExecuteEditCommand()
        {
            try
            {
                if (SelectedComponent != null)
                {
                    // The dialog is handed the selected component object itself rather than a
                    // newly created one.
                    IDOProductComponent productComponent = SelectedComponent;

                    AddEditKitsetItemVM.CurrentProductComponent = productComponent;

                    bool? result = _uiVisualizerService.ShowDialog("Common.GenericWindow", AddEditKitsetItemVM);

                    if (result == true)
                    {
                        // Only Quantity is taken back from the dialog. Caching afterwards stores
                        // the new quantity in the custom record for this parent and component.
                        SelectedComponent.Quantity = AddEditKitsetItemVM.CurrentProductComponent.Quantity;
                        CopyToCache();
                    }
                }
            }
            catch (Exception ex)
            {
                ExceptionHelper.CheckExceptionType(ex, typeof (GlobalException));
                _messageBoxService.ShowError(ex.Message);
                CurrentClientHelper.ClientAudit.LogException(ex, EventCategory.GADEV1);
            }
        }

        /// <summary>
        /// The bound control re-queries this value, so Delete is enabled only while a row is
        /// selected.
        /// </summary>
        private bool CanExecuteDeleteCommand
        {
            get { return (SelectedComponent != null); }
        }

        public SimpleCommand<object, object> DeleteCommand { get; private set; }

        private void ExecuteDeleteCommand()
        {
            try
            {
                if (SelectedComponent != null)
                {
                    // A removed component is remembered for a recursive delete only when the
                    // kitset belongs to an existing transaction line (ID above zero). For a kitset
                    // that is still being created, removing it from Components and re-caching is
                    // enough.
                    if (CurrentTransactionLineID > 0) ComponentsToDelete.Add(SelectedComponent);
                    Components.Remove(SelectedComponent);
                    CopyToCache();
                }
            }
            catch (Exception ex)
            {
                ExceptionHelper.CheckExceptionType(ex, typeof (GlobalException));
                _messageBoxService.ShowError(ex.Message);
                CurrentClientHelper.ClientAudit.LogException(ex, EventCategory.GADEV1);
            }
        }

        private bool CanExecuteCustomBuildCommand
        {
            get { return (SelectedComponent != null); }
        }

        public SimpleCommand<object, object> CustomBuildCommand { get; private set; }

        /// <summary>
        /// Drills into the selected component, making it the current product.
        /// CanExecuteCustomBuildCommand keeps SelectedComponent non-null here. RefreshComponents
        /// runs first, while Components still holds the parent level, and RefreshHierarchy then
        /// appends the sub-product to the breadcrumb and makes it CurrentProduct.
        /// </summary>
        private void ExecuteCustomBuildCommand()
        {
            try
            {
                CurrentProductID = SelectedComponent.ComponentID;
                RefreshComponents();
                RefreshHierarchy();
            }
            catch (Exception ex)
            {
                ExceptionHelper.CheckExceptionType(ex, typeof (GlobalException));
                _messageBoxService.ShowError(ex.Message);
                CurrentClientHelper.ClientAudit.LogException(ex, EventCategory.GADEV1);
            }
        }

        /// <summary>
        /// Open is disabled when nothing is selected in the breadcrumb or when the selected item is
        /// already the current product, since reopening it would only reload the same level.
        /// </summary>
        private bool CanExecuteOpenCommand
        {
            get
            {
                bool result = false;
                if (SelectedHierarchyItem != null)
                    result = (SelectedHierarchyItem.ProductID != CurrentProductID);
                return result;
            }
        }

        public SimpleCommand<object, object> OpenCommand { get; private set; }

        private void ExecuteOpenCommand()
        {
            try
            {
                // Caches the level being left before CurrentProductID changes, so its edits are
                // still found when that level is reopened.
                CopyToCache();

                int selectedIndex = HierarchyItems.IndexOf(SelectedHierarchyItem);
                // Trims every breadcrumb entry after the selected one, walking backwards so the
                // indices still to visit stay valid. For example, with [A, B, C, D] and B selected
                // (index 1), D and then C are removed, leaving [A, B].
                for (int i = HierarchyItems.Count - 1; i > selectedIndex; i--)
                {
                    HierarchyItems.Remove(HierarchyItems[i]);
                }

                // RefreshHierarchy is not called here because the selected product is already the
                // last breadcrumb entry.
                CurrentProductID = SelectedHierarchyItem.ProductID;
                CurrentProduct = SelectedHierarchyItem;
                RefreshComponents();
            }
            catch (Exception ex)
            {
                ExceptionHelper.CheckExceptionType(ex, typeof (GlobalException));
                _messageBoxService.ShowError(ex.Message);
                CurrentClientHelper.ClientAudit.LogException(ex, EventCategory.GADEV1);
            }
        }

        private bool CanExecuteSaveCommand
        {
            get { return true; }
        }

        public SimpleCommand<object, object> SaveCommand { get; private set; }

        private void ExecuteSaveCommand()
        {
            try
            {
                // Caches the current level and then closes the pop-up with true. Writing to
                // storage is left to SaveAndUpdateChangedCustomComponents.
                CopyToCache();
                CloseActivePopUpCommand.Execute(true);
            }
            catch (Exception ex)
            {
                ExceptionHelper.CheckExceptionType(ex, typeof (GlobalException));
                _messageBoxService.ShowError(ex.Message);
                CurrentClientHelper.ClientAudit.LogException(ex, EventCategory.GADEV1);
            }
        }
        #endregion

        #region Command Constructor
        /// <summary>
        /// Each command takes a can-execute lambda and an execute lambda. The can-execute
        /// properties are read on each query rather than once, so Delete, Custom Build and Open
        /// follow the current selections.
        /// </summary>
        public ManageProductComponentViewModel()
        {
            AddCommand = new SimpleCommand<object, object>(x => CanExecuteAddCommand, x => ExecuteAddCommand());
            EditCommand = new SimpleCommand<object, object>(x => CanExecuteEditCommand, x => ExecuteEditCommand());
            DeleteCommand = new SimpleCommand<object, object>(x => CanExecuteDeleteCommand, x => ExecuteDeleteCommand());
            CustomBuildCommand = new SimpleCommand<object, object>(x => CanExecuteCustomBuildCommand,
                                                                   x => ExecuteCustomBuildCommand());
            OpenCommand = new SimpleCommand<object, object>(x => CanExecuteOpenCommand, x => ExecuteOpenCommand());
            SaveCommand = new SimpleCommand<object, object>(x => CanExecuteSaveCommand, x => ExecuteSaveCommand());
        }
        #endregion

        #region Data Members/ViewModelProperties
        private int _currentTransactionLineID;

        [DataMember]
        public virtual int CurrentTransactionLineID
        {
            get { return _currentTransactionLineID; }
            set
            {
                // Like every setter here, assigning an equal value is ignored and raises no
                // PropertyChanged. For the object-typed properties, equality means the same
                // reference.
                if (_currentTransactionLineID == value)
                    return;
                _currentTransactionLineID = value;
                NotifyPropertyChanged(_currentTransactionLineIDEventArgs);
            }
        }

        public static readonly PropertyChangedEventArgs _currentTransactionLineIDEventArgs =
            InfObservableHelper.CreateArgs<ManageProductComponentViewModel>(x => x.CurrentTransactionLineID);

        private int _currentProductID;

        /// <summary>
        /// A value above zero means an existing transaction line. It decides whether
        /// RefreshComponents loads stored custom records and whether deletions are queued in
        /// ComponentsToDelete.
        /// </summary>
        [DataMember]
        public virtual int CurrentProductID
        {
            get { return _currentProductID; }
            set
            {
                if (_currentProductID == value)
                    return;
                _currentProductID = value;
                NotifyPropertyChanged(_currentProductIDEventArgs);
            }
        }

        public static readonly PropertyChangedEventArgs _currentProductIDEventArgs =
            InfObservableHelper.CreateArgs<ManageProductComponentViewModel>(x => x.CurrentProductID);

        private DOProduct _currentProduct;

        public DOProduct CurrentProduct
        {
            get { return _currentProduct; }
            set
            {
                if (_currentProduct == value)
                    return;
                _currentProduct = value;
                NotifyPropertyChanged(_currentProductEventArgs);
            }
        }

        public static readonly PropertyChangedEventArgs _currentProductEventArgs =
            InfObservableHelper.CreateArgs<ProductKitsetsViewModel>(x => x.CurrentProduct);

        private ObservableCollection<IDOProductComponent> _components;

        /// <summary>
        /// The rows shown for the current level. Replacing the collection also raises a change
        /// notice for CustomComponents, because the cache is derived from these rows.
        /// </summary>
        [DataMember]
        public virtual ObservableCollection<IDOProductComponent> Components
        {
            get { return _components; }
            set
            {
                if (_components == value)
                    return;
                _components = value;
                NotifyPropertyChanged(_componentsEventArgs);
                NotifyPropertyChanged(_customComponentsEventArgs);
            }
        }

        public static readonly PropertyChangedEventArgs _componentsEventArgs =
            InfObservableHelper.CreateArgs<ManageProductComponentViewModel>(x => x.Components);

        private IDOProductComponent _selectedComponent;

        [DataMember]
        public virtual IDOProductComponent SelectedComponent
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

        public static readonly PropertyChangedEventArgs _selectedComponentEventArgs =
            InfObservableHelper.CreateArgs<ManageProductComponentViewModel>(x => x.SelectedComponent);

        private ObservableCollection<DOProduct> _hierarchyItems;

        /// <summary>
        /// The breadcrumb of products from the top kitset down to the level being shown.
        /// RefreshHierarchy appends to it and ExecuteOpenCommand trims it.
        /// </summary>
        [DataMember]
        public virtual ObservableCollection<DOProduct> HierarchyItems
        {
            // The first read creates an empty collection through the setter, which raises a
            // HierarchyItems change notice as a side effect.
            get
            {
                if (_hierarchyItems == null) HierarchyItems = new ObservableCollection<DOProduct>();
                return _hierarchyItems;
            }
            set
            {
                if (_hierarchyItems == value)
                    return;
                _hierarchyItems = value;
                NotifyPropertyChanged(_hierarchyItemsEventArgs);
            }
        }

        public static readonly PropertyChangedEventArgs _hierarchyItemsEventArgs =
            InfObservableHelper.CreateArgs<ManageProductComponentViewModel>(x => x.HierarchyItems);

        private DOProduct _selectedHierarchyItem;

        [DataMember]
        public virtual DOProduct SelectedHierarchyItem
        {
            get { return _selectedHierarchyItem; }
            set
            {
                if (_selectedHierarchyItem == value)
                    return;
                _selectedHierarchyItem = value;
                NotifyPropertyChanged(_selectedHierarchyItemEventArgs);
            }
        }

        public static readonly PropertyChangedEventArgs _selectedHierarchyItemEventArgs =
            InfObservableHelper.CreateArgs<ManageProductComponentViewModel>(x => x.SelectedHierarchyItem);

        private AddEditKitsetItemViewModel _addEditKitsetItemVM;

        /// <summary>
        /// Created on first use and then reused by both Add and Edit, so the dialog keeps its own
        /// state between openings.
        /// </summary>
        public AddEditKitsetItemViewModel AddEditKitsetItemVM
        {
            get
            {
                if (_addEditKitsetItemVM == null)
                {
                    _addEditKitsetItemVM = new AddEditKitsetItemViewModel();
                }
                return _addEditKitsetItemVM;
            }
            set
            {
                if (_addEditKitsetItemVM == value)
                    return;
                _addEditKitsetItemVM = value;
                NotifyPropertyChanged(_addEditKitsetItemVMEventArgs);
            }
        }

        public static readonly PropertyChangedEventArgs _addEditKitsetItemVMEventArgs =
            Cinch.ObservableHelper.CreateArgs<ProductKitsetsViewModel>(x => x.AddEditKitsetItemVM);

        private List<IDOProductComponent> _componentsToDelete = new List<IDOProductComponent>();

        /// <summary>
        /// Components removed from an existing transaction line.
        /// SaveAndUpdateChangedCustomComponents passes each one's parent and component IDs to the
        /// recursive delete.
        /// </summary>
        [DataMember]
        public virtual List<IDOProductComponent> ComponentsToDelete
        {
            get
            {
                return _componentsToDelete;
            }
            set
            {
                if (_componentsToDelete == value)
                    return;
                _componentsToDelete = value;
                NotifyPropertyChanged(_componentsToDeleteEventArgs);
            }
        }

        public static readonly PropertyChangedEventArgs _componentsToDeleteEventArgs =
            InfObservableHelper.CreateArgs<ManageProductComponentViewModel>(x => x.ComponentsToDelete);

        private List<DOProductComponentCustom> _customComponents;

        /// <summary>
        /// The cache of edited components for every level visited, stored as custom records grouped
        /// by ParentID. RefreshComponents reads from it and CopyToCache rewrites it. It is created
        /// empty on first read.
        /// </summary>
        [DataMember]
        public virtual List<DOProductComponentCustom> CustomComponents
        {
            get
            {
                if (_customComponents == null)
                    _customComponents = new List<DOProductComponentCustom>();
                return _customComponents;
            }
            set
            {
                if (_customComponents == value)
                    return;
                _customComponents = value;
                NotifyPropertyChanged(_customComponentsEventArgs);
            }
        }

        public static readonly PropertyChangedEventArgs _customComponentsEventArgs =
            InfObservableHelper.CreateArgs<ManageProductComponentViewModel>(x => x.CustomComponents);

        private string _hierarchyDisplayHeader;

        [DataMember]
        public virtual string HierarchyDisplayHeader
        {
            get
            {
                // A null or empty value falls back to the default header, so setting "" shows the
                // default on the next read.
                if (String.IsNullOrEmpty(_hierarchyDisplayHeader))
                    _hierarchyDisplayHeader = "Kitset Hierarchy";
                return _hierarchyDisplayHeader;
            }
            set
            {
                if (_hierarchyDisplayHeader == value)
                    return;
                _hierarchyDisplayHeader = value;
                NotifyPropertyChanged(_hierarchyDisplayHeaderEventArgs);
            }
        }

        public static readonly PropertyChangedEventArgs _hierarchyDisplayHeaderEventArgs =
            InfObservableHelper.CreateArgs<ManageProductComponentViewModel>(x => x.HierarchyDisplayHeader);

        private string _componentsDisplayHeader;

        [DataMember]
        public virtual string ComponentsDisplayHeader
        {
            get
            {
                if (String.IsNullOrEmpty(_componentsDisplayHeader))
                    _componentsDisplayHeader = "Kitset Product Components";
                return _componentsDisplayHeader;
            }
            set
            {
                if (_componentsDisplayHeader == value)
                    return;
                _componentsDisplayHeader = value;
                NotifyPropertyChanged(_componentsDisplayHeaderEventArgs);
            }
        }

        public static readonly PropertyChangedEventArgs _componentsDisplayHeaderEventArgs =
            InfObservableHelper.CreateArgs<ManageProductComponentViewModel>(x => x.ComponentsDisplayHeader);
        #endregion
        #region Methods
        /// <summary>
        /// Writes the cache out in three passes: delete stored custom rows for each cached parent,
        /// run the recursive deletes, then save or drop each cached row.
        /// </summary>
        public void SaveAndUpdateChangedCustomComponents()
        {
            using (new WaitCursor())
            {
                // Gathers the distinct ParentIDs in the cache. For example, parents [5, 5, 9] give
                // [5, 9], so two delete-by-parent calls are made for the current transaction line.
                List<int> deleteList = new List<int>();
                foreach (DOProductComponentCustom component in CustomComponents)
                {
                    if (!deleteList.Contains(component.ParentID))
                        deleteList.Add(component.ParentID);
                }

                foreach (int productID in deleteList)
                {
                    CurrentClientHelper.ClientProducts.DeleteProductComponentCustomByParentProductID(productID, CurrentTransactionLineID);
                }

                List<DOProductComponentCustom> deletedComponents = null;
                // deletedComponents ends up holding the list returned by the last loop pass. It
                // stays null when ComponentsToDelete is empty.
                foreach (IDOProductComponent component in ComponentsToDelete)
                {
                    deletedComponents =
                            CurrentClientHelper.ClientProducts.DeleteProductComponentCustomRecursive(CurrentTransactionLineID, component.ParentID, component.ComponentID);
                }

                // Walks backwards so RemoveAt does not shift rows that have not been visited yet.
                for (int i = CustomComponents.Count - 1; i >= 0; i--)
                {
                    DOProductComponentCustom component = CustomComponents[i];
                    // A cached row is saved when no recursive delete ran, or when the returned
                    // list has an entry with the same ParentID and ComponentID. Otherwise the row
                    // is removed from the cache and not saved.
                    if (deletedComponents == null || deletedComponents.SingleOrDefault(x => x.ParentID == component.ParentID && x.ComponentID == component.ComponentID) != null)
                        CurrentClientHelper.ClientProducts.SaveProductComponentCustom(component);
                    else
                        //Since hier item has been deleted, remove it from customcomponent list
                        CustomComponents.RemoveAt(i);
                }

            }
        }

        /// <summary>
        /// Loads the rows for CurrentProductID from the first source that has any: cached custom
        /// rows with that parent, then stored custom rows for the transaction line, then the
        /// product's base components.
        /// </summary>
        public void RefreshComponents()
        {
            List<IDOProductComponent> componentList = null;
            // Cached rows take priority, so returning to a level already visited shows its unsaved
            // edits.
            List<DOProductComponentCustom> customComponentInList = CustomComponents.Where(x => x.ParentID == CurrentProductID).ToList();
            if (customComponentInList != null && customComponentInList.Count > 0)
                componentList = customComponentInList.Cast<IDOProductComponent>().ToList();

            if (componentList == null || componentList.Count == 0)
            {
                if (CurrentTransactionLineID > 0)
                {
                    componentList = CurrentClientHelper.ClientProducts.GetProductComponentsCustomByProductID(false, CurrentProductID, CurrentTransactionLineID);
                }
                else
                {
                    //While creating a kitset, there would not be an entry for transactionLineID in DoProductCompCustom
                    CopyToCache();
                }
            }

            if (componentList == null || componentList.Count == 0)
            {
                // Base components are the last fallback. They are not cached until a later
                // CopyToCache.
                componentList = CurrentClientHelper.ClientProducts.GetProductComponentsByProductID(false, CurrentProductID);
            }

            // A new collection is assigned rather than filled in place, so both change notices
            // fire and earlier references to Components no longer track this view.
            Components = new ObservableCollection<IDOProductComponent>(componentList);
        }

        /// <summary>
        /// Loads a lite product for CurrentProductID, appends it to the breadcrumb, and makes it
        /// both the selected breadcrumb item and CurrentProduct. It does not check for an entry
        /// already present, so two calls for the same ID add it twice.
        /// </summary>
        public void RefreshHierarchy()
        {
            DOProduct productLite = CurrentClientHelper.ClientProducts.GetProductByProductIDLite(CurrentProductID);

            HierarchyItems.Add(productLite);
            SelectedHierarchyItem = productLite;
            CurrentProduct = productLite;
        }

        public void CopyToCache()
        {
            // Stale entries are those whose ParentID is the current product, or matches the
            // ParentID of any row in Components. Removing them first means the cache for that
            // parent ends up exactly matching Components.
            List<DOProductComponentCustom> customComponentInList = CustomComponents.Where(x => x.ParentID == CurrentProductID || (Components != null && Components.Any(c => c.ParentID == x.ParentID))).ToList();
            if (customComponentInList != null && customComponentInList.Count > 0)
            {
                foreach (DOProductComponentCustom customComponent in customComponentInList)
                {
                    CustomComponents.Remove(customComponent);
                }
            }

            // If Components is empty, the stale entries are still removed and nothing is added
            // back, so deleting the last component clears that level from the cache.
            if (Components != null && Components.Count > 0)
            {
                // For example, cached (parent 7, component 3, quantity 1) with Components holding
                // (7, 3, quantity 2): the old entry was removed above and a new one with quantity
                // 2 is added here.
                foreach (IDOProductComponent component in Components)
                {
                    DOProductComponentCustom custComponent = CopyToCustomObject(component);
                    // The product and component objects are filled from the new custom object
                    // first, then from the source row, and only then fetched by ID. This can mean
                    // up to two service calls per row.
                    if (custComponent.ProductObject == null)
                        custComponent.ProductObject = component.ProductObject;
                    if (custComponent.ProductObject == null)
                        custComponent.ProductObject = CurrentClientHelper.ClientProducts.GetProductByProductIDLite(custComponent.ParentID);
                    if (custComponent.ComponentObject == null)
                        custComponent.ComponentObject = component.ComponentObject;
                    if (custComponent.ComponentObject == null)
                        custComponent.ComponentObject = CurrentClientHelper.ClientProducts.GetProductByProductIDLite(custComponent.ComponentID);
                    CustomComponents.Add(custComponent);
                }
            }
        }

        /// <summary>
        /// Scans every row without stopping early and returns true if any row has that ComponentID.
        /// It reads Components directly, so Components must be non-null.
        /// </summary>
        private bool ComponentExists(int componentID)
        {
            bool result = false;
            foreach (IDOProductComponent component in Components)
            {
                if (component.ComponentID == componentID)
                    result = true;
            }
            return result;
        }

        /// <summary>
        /// Builds a custom record for the same parent and component pair, copies Quantity, and
        /// stamps it with the current transaction line ID. The product and component objects are
        /// filled in by CopyToCache.
        /// </summary>
        private DOProductComponentCustom CopyToCustomObject(IDOProductComponent component)
        {
            DOProductComponentCustom result = CurrentClientHelper.ClientProducts.CreateProductComponentCustom(component.ParentID, component.ComponentID);
            result.Quantity = component.Quantity;
            result.TransactionLineID = CurrentTransactionLineID;
            return result;
        }
        #endregion
    }
}
