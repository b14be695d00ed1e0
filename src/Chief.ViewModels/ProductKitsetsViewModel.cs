/*
 * Backs the component list of a kitset product: assigning CurrentProduct loads that product's
 * components into KitsetItems and copies its kitset type, and the UI tracks one SelectedComponent.
 * Add, edit and delete each check that the product's in-stock quantity is zero. They then show the
 * component in the shared AddEditKitsetItemVM dialog and persist the result through
 * ClientProducts, keeping KitsetItems in step with what the server returns. Recost and recalculate
 * change the product on the server and hand a freshly loaded copy to the parent
 * AddEditProductViewModel. Every command catches its own exceptions, shows the message and logs it
 * through the audit client.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using Cinch;
using Infusion.BFProxy;
using Infusion.CommonUtilities;
using Infusion.CommonUtilities.Exceptions;
using Infusion.CommonUtilities.Helpers;
using Infusion.DataObjects;
using Infusion.DataObjects.Helpers;
using Infusion.DataObjects.Products;
using Infusion.ViewModels.Helpers;

namespace Infusion.ViewModels
{
    /// <summary>
    /// Child of an AddEditProductViewModel; the parent reference is kept so commands that change
    /// the product server-side can give the reloaded product back to it.
    /// </summary>
    public class ProductKitsetsViewModel : InfEditableValidatingViewModelBase
    {
        public ProductKitsetsViewModel(AddEditProductViewModel parentVM)
        {
            // The lambdas are only evaluated when a command is queried or run, so creating them
            // before _parentVM is assigned is harmless.
            AddCommand = new SimpleCommand<object, object>(x => this.CanExecuteAddCommand, x => this.ExecuteAddCommand());
            EditCommand = new SimpleCommand<object, object>(x => this.CanExecuteEditCommand, x => this.ExecuteEditCommand());
            DeleteCommand = new SimpleCommand<object, object>(x => this.CanExecuteDeleteCommand, x => this.ExecuteDeleteCommand());
            RecalculateCommand = new SimpleCommand<object, object>(x => this.CanExecuteRecalculateCommand, x => this.ExecuteRecalculateCommand());
            RecostCommand = new SimpleCommand<object, object>(x => this.CanExecuteRecostCommand, x => this.ExecuteRecostCommand());
            _parentVM = parentVM;
        }

        /// <summary>
        /// Add needs no selection and does not check stock here, so the button can be enabled while
        /// the quantity is non-zero; the execute method reports that case instead.
        /// </summary>
        private bool CanExecuteAddCommand
        {
            get
            {
                return (CurrentViewMode != Cinch.ViewMode.ReadOnly);
            }
        }
        public SimpleCommand<object, object> AddCommand { get; private set; }
        private void ExecuteAddCommand()
        {
            try
            {
                // The null test comes first so a missing product short-circuits before
                // ProductInfoObject is read; for example, an in-stock quantity of 5 shows the
                // message and creates nothing.
                if (this.CurrentProduct == null || this.CurrentProduct.ProductInfoObject.InStockQuantity != 0)
                {
                    _messageBoxService.ShowInformation("The kitset must have a quantity of zero to modify it's components.");
                    return;
                }

                // The new component exists only locally until saved; it is not put in KitsetItems
                // unless the save below returns an object.
                DOProductComponent productComponent = CurrentClientHelper.ClientProducts.CreateProductComponent(CurrentProduct.ProductID, 0);
                // Assign the product to the newly created object because it is required for calculations, etc.
                productComponent.ProductObject = CurrentProduct;

                AddEditKitsetItemVM.CurrentProductComponent = productComponent;
                // ShowDialog returns a nullable bool; only an explicit true saves, while false or
                // null drops the new component without a server call.
                bool? result = _uiVisualizerService.ShowDialog("Common.GenericWindow", AddEditKitsetItemVM);
                if (result != null && (bool)result)
                {

                    using (new WaitCursor())
                    {
                        // The object returned by the save, not the local one, is added and
                        // selected, so the list holds the server's version; a null result leaves
                        // the list untouched and shows nothing.
                        DOProductComponent savedProductComponent = CurrentClientHelper.ClientProducts.SaveProductComponent(productComponent);

                        if (savedProductComponent != null)
                        {
                            KitsetItems.Add(savedProductComponent);
                            SelectedComponent = savedProductComponent;
                        }
                    }
                }


            }
            catch (Exception ex)
            {
                // The same handling ends every command here: the exception is passed to
                // CheckExceptionType with GlobalException, then its message is shown and it is
                // logged.
                ExceptionHelper.CheckExceptionType(ex, typeof(GlobalException));
                _messageBoxService.ShowError(ex.Message);
                CurrentClientHelper.ClientAudit.LogException(ex);
            }
        }

        private bool CanExecuteEditCommand
        {
            get
            {
                // Edit and delete both need a selected component as well as a non-read-only view
                // mode.
                return ((CurrentViewMode != Cinch.ViewMode.ReadOnly) && (SelectedComponent != null));
            }
        }
        public SimpleCommand<object, object> EditCommand { get; private set; }
        private void ExecuteEditCommand()
        {
            try
            {
                if (this.CurrentProduct == null || this.CurrentProduct.ProductInfoObject.InStockQuantity != 0)
                {
                    _messageBoxService.ShowInformation("The kitset must have a quantity of zero to modify it's components.");
                    return;
                }

                if (SelectedComponent != null)
                {
                    // The selected object itself, not a copy, is handed to the dialog and then to
                    // the save.
                    DOProductComponent productComponent = SelectedComponent;

                    AddEditKitsetItemVM.CurrentProductComponent = productComponent;
                    bool? result = _uiVisualizerService.ShowDialog("Common.GenericWindow", AddEditKitsetItemVM);
                    if (result != null && (bool)result)
                    {
                        // Unlike Add, this save runs without a WaitCursor.
                        DOProductComponent savedProductComponent = CurrentClientHelper.ClientProducts.SaveProductComponent(productComponent);

                        if (savedProductComponent != null)
                        {
                            // The saved object replaces the old one at the same position, so list
                            // order is kept and the selection moves to the new instance.
                            KitsetItems[KitsetItems.IndexOf(SelectedComponent)] = savedProductComponent;
                            SelectedComponent = savedProductComponent;
                        }
                    }
                }

            }
            catch (Exception ex)
            {
                ExceptionHelper.CheckExceptionType(ex, typeof(GlobalException));
                _messageBoxService.ShowError(ex.Message);
                CurrentClientHelper.ClientAudit.LogException(ex);
            }
        }

        private bool CanExecuteDeleteCommand
        {
            get
            {
                return ((CurrentViewMode != Cinch.ViewMode.ReadOnly) && (SelectedComponent != null));
            }
        }
        public SimpleCommand<object, object> DeleteCommand { get; private set; }
        private void ExecuteDeleteCommand()
        {
            try
            {
                if (this.CurrentProduct == null || this.CurrentProduct.ProductInfoObject.InStockQuantity != 0)
                {
                    _messageBoxService.ShowInformation("The kitset must have a quantity of zero to modify it's components.");
                    return;
                }

                if (SelectedComponent != null)
                {
                    if (_messageBoxService.ShowYesNo("Are you sure you wish to remove this item?", CustomDialogIcons.Question) == CustomDialogResults.Yes)
                    {

                        // The index is read before removal because the choice of the next
                        // selection below depends on where the deleted item sat.
                        int intDeletedRecordIndex = KitsetItems.IndexOf(SelectedComponent);

                        // The server delete runs before the local removal; if it throws, the catch
                        // block runs and the item stays in the list.
                        CurrentClientHelper.ClientProducts.DeleteProductComponent(SelectedComponent);
                        KitsetItems.Remove(SelectedComponent);

                        // With four items (indexes 0 to 3) the count drops to 3: deleting index 3
                        // selects [2], deleting 2 selects [2] (the former last item), deleting 1
                        // selects [0], deleting 0 selects [0]. If the list is empty afterwards no
                        // new selection is made here.
                        if (KitsetItems.Count >= 1)
                        {
                            // Last index in list
                            if (intDeletedRecordIndex == KitsetItems.Count - 1)
                            {
                                // After removal, the item that followed the deleted one has moved
                                // into intDeletedRecordIndex, so this selects that item.
                                SelectedComponent = this.KitsetItems[intDeletedRecordIndex];
                            }
                            else
                            {
                                // Not on the first index in list
                                if (intDeletedRecordIndex != 0)
                                {
                                    // Reached when the deleted item was the old last one, whose
                                    // index now equals Count; stepping back one selects the new
                                    // last item.
                                    SelectedComponent = this.KitsetItems[intDeletedRecordIndex - 1];
                                }
                                else // First index in list
                                {
                                    SelectedComponent = this.KitsetItems[0];
                                }
                            }
                        }

                    }
                }

            }
            catch (Exception ex)
            {
                ExceptionHelper.CheckExceptionType(ex, typeof(GlobalException));
                _messageBoxService.ShowError(ex.Message);
                CurrentClientHelper.ClientAudit.LogException(ex);
            }
        }


        /// <summary>
        /// Recost is not blocked by a non-zero stock quantity; only the read-only view mode
        /// disables it.
        /// </summary>
        private bool CanExecuteRecostCommand
        {
            get
            {
                return (CurrentViewMode != Cinch.ViewMode.ReadOnly);
            }
        }
        public SimpleCommand<object, object> RecostCommand { get; private set; }
        private void ExecuteRecostCommand()
        {
            try
            {
                if (_messageBoxService.ShowYesNo("Are you sure you wish to recalculate this kitset's cost prices?", CustomDialogIcons.Question) == CustomDialogResults.Yes)
                {
                    using (new WaitCursor())
                    {
                        // The reload must follow the recost so the parent receives the values
                        // stored by the recost rather than the in-memory product.
                        CurrentClientHelper.ClientProducts.RecostAndCalculateKitset(true, false, CurrentProduct);
                        _parentVM.CurrentProduct = CurrentClientHelper.ClientProducts.GetProductByProductIDFull(CurrentProduct.ProductID);
                    }
                }
            }
            catch (Exception ex)
            {
                ExceptionHelper.CheckExceptionType(ex, typeof(GlobalException));
                _messageBoxService.ShowError(ex.Message);
                CurrentClientHelper.ClientAudit.LogException(ex);
            }
        }

        private bool CanExecuteRecalculateCommand
        {
            get
            {
                return (CurrentViewMode != Cinch.ViewMode.ReadOnly);
            }
        }
        public SimpleCommand<object, object> RecalculateCommand { get; private set; }
        private void ExecuteRecalculateCommand()
        {
            try
            {
                // A new recalculation view model is built for each run, in single mode and bound
                // to this product only.
                ProductRecalculatePricesViewModel vm = new ProductRecalculatePricesViewModel();
                vm.IsSingleMode = true;
                vm.CurrentProduct = CurrentProduct;

                Nullable<bool> result = _uiVisualizerService.ShowDialog("Common.GenericWindow", vm);
                // Only an explicit true from the dialog triggers the reload; cancelling leaves the
                // parent's product as it was.
                if (result != null && (bool)result == true)
                {
                    _parentVM.CurrentProduct = CurrentClientHelper.ClientProducts.GetProductByProductIDFull(CurrentProduct.ProductID);
                }
            }
            catch (Exception ex)
            {
                ExceptionHelper.CheckExceptionType(ex, typeof(GlobalException));
                _messageBoxService.ShowError(ex.Message);
                CurrentClientHelper.ClientAudit.LogException(ex);
            }
        }

        #region Private
        private AddEditProductViewModel _parentVM;
        #endregion

        #region Properties

        private AddEditKitsetItemViewModel _addEditKitsetItemVM;
        /// <summary>
        /// The instance is created on first read and then reused by both Add and Edit, each of
        /// which sets CurrentProductComponent before showing it.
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
                if (_addEditKitsetItemVM != value)
                {
                    _addEditKitsetItemVM = value;
                    NotifyPropertyChanged(_addEditKitsetItemVMEventArgs);
                }
            }
        }
        public static readonly PropertyChangedEventArgs _addEditKitsetItemVMEventArgs = ObservableHelper.CreateArgs<ProductKitsetsViewModel>(x => x.AddEditKitsetItemVM);

        private DOProduct _currentProduct;
        /// <summary>
        /// Assigning null stores it and notifies, but leaves KitsetItems and KitsetType at their
        /// previous values.
        /// </summary>
        public DOProduct CurrentProduct
        {
            get { return _currentProduct; }
            set
            {
                if (_currentProduct != value)
                {
                    _currentProduct = value;
                    if (_currentProduct != null)
                    {
                        // The components are fetched from the server on every new product and
                        // wrapped in a new collection, which raises KitsetItems' own change
                        // notification.
                        KitsetItems = new AddRangeObservableCollection<DOProductComponent>(CurrentClientHelper.ClientProducts.GetProductComponentsByProductID(false, _currentProduct.ProductID).Cast<DOProductComponent>().ToList());
                        // This runs after _currentProduct is set, so the value equals the new
                        // product's KitsetType and the stock-quantity guard in the KitsetType
                        // setter never blocks this copy.
                        this.KitsetType = this.CurrentProduct.KitsetType;
                    }
                    NotifyPropertyChanged(_currentProductEventArgs);
                }
            }
        }
        public static readonly PropertyChangedEventArgs _currentProductEventArgs = InfObservableHelper.CreateArgs<ProductKitsetsViewModel>(x => x.CurrentProduct);

        private AddRangeObservableCollection<DOProductComponent> _kitsetItems;
        public virtual AddRangeObservableCollection<DOProductComponent> KitsetItems
        {
            get { return _kitsetItems; }
            set
            {
                if (_kitsetItems != value)
                {
                    _kitsetItems = value;
                    NotifyPropertyChanged(_kitsetItemsEventArgs);
                }
            }
        }
        public static readonly PropertyChangedEventArgs _kitsetItemsEventArgs = InfObservableHelper.CreateArgs<ProductKitsetsViewModel>(x => x.KitsetItems);

        private DOProductComponent _selectedComponent;
        public DOProductComponent SelectedComponent
        {
            get { return _selectedComponent; }
            set
            {
                if (_selectedComponent != value)
                {
                    _selectedComponent = value;
                    NotifyPropertyChanged(_selectedComponentEventArgs);
                }
            }
        }
        public static readonly PropertyChangedEventArgs _selectedComponentEventArgs = InfObservableHelper.CreateArgs<ProductKitsetsViewModel>(x => x.SelectedComponent);

        private ProductKitsetType _kitsetType;
        /// <summary>
        /// The setter reads CurrentProduct whenever the value changes, so a product must be
        /// assigned before KitsetType is set; the chosen type is only held here, not written to the
        /// product.
        /// </summary>
        public ProductKitsetType KitsetType
        {
            get { return _kitsetType; }
            set
            {
                if (_kitsetType != value)
                {
                    // A new type is refused only when it differs from the product's stored type
                    // and stock is non-zero; going back to the stored type is always accepted.
                    if ((value != this.CurrentProduct.KitsetType) &&
                        (this.CurrentProduct.ProductInfoObject.InStockQuantity != 0))
                    {
                        _messageBoxService.ShowInformation("The kitset must have a quantity of zero to change its type.");
                    }
                    else
                    {
                        _kitsetType = value;
                    }
                    // Notification is raised even when the change was refused. For example, with
                    // stored type A and stock 3, picking B shows the message, keeps A, and lets
                    // the bound control read A back.
                    NotifyPropertyChanged(_kitsetTypeEventArgs);
                }
            }
        }
        public static readonly PropertyChangedEventArgs _kitsetTypeEventArgs = InfObservableHelper.CreateArgs<ProductKitsetsViewModel>(x => x.KitsetType);

        #endregion
    }
}
