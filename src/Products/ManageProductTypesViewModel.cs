/*
 * Backs a screen that lists product types and lets the user add, edit or delete them, or pick one
 * when the screen is used as a lookup. The class is exported to MEFedMVVM's view model locator
 * under its own name, with a non-shared creation policy so that each import gets a new instance.
 * The constructor wires four commands to private CanExecute properties and Execute methods and
 * sets DisplayName. The list loads lazily from CurrentClientHelper.ClientProducts and selects its
 * first entry. Add and Edit share one AddEditProductTypeViewModel shown in "Common.GenericWindow"
 * and reload the whole list when the dialog returns true.
 */
using Cinch;
using Infusion.CommonUtilities;
using Infusion.CommonUtilities.Exceptions;
using Infusion.CommonUtilities.Helpers;
using Infusion.DataObjects;
using Infusion.DataObjects.Helpers;
using Infusion.DataObjects.Products;
using MEFedMVVM.ViewModelLocator;
using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.ComponentModel.Composition;
using System.Linq;

namespace Infusion.ViewModels
{
    /// <summary>
    /// View for managing ProductTypes
    /// </summary>
    [PartCreationPolicy(CreationPolicy.NonShared)]
    [ExportViewModel("ManageProductTypesViewModel", true)]
    public class ManageProductTypesViewModel : InfEditableValidatingViewModelBase
    {
        #region Constructors

        /// <summary>
        /// Constructor
        /// </summary>
        public ManageProductTypesViewModel()
        {
            #region Commands

            #region AddCommand

            // The anonymous delegates ignore the command parameter. Enablement comes only from the
            // matching private property, and execution calls the matching private method.
            AddCommand = new SimpleCommand<object, object>(
                delegate
                {
                    return CanExecuteAddCommand;
                },
                delegate
                {
                    ExecuteAddCommand();
                });

            #endregion

            #region EditCommand

            // Edit is enabled only while a product type is selected, and ExecuteEditCommand reads
            // SelectedProductType.ProductTypeID.
            EditCommand = new SimpleCommand<object, object>(
                delegate
                {
                    return CanExecuteEditCommand;
                },
                delegate
                {
                    ExecuteEditCommand();
                });

            #endregion

            #region DeleteCommand

            DeleteCommand = new SimpleCommand<object, object>(
                delegate
                {
                    return CanExecuteDeleteCommand;
                },
                delegate
                {
                    ExecuteDeleteCommand();
                });

            #endregion


            #region DoubleClickCommand

            // Double-click either opens the edit dialog or ends a lookup, depending on
            // IsLookupMode.
            DoubleClickCommand = new SimpleCommand<object, object>(
                delegate
                {
                    return CanExecuteDoubleClickCommand;
                },
                delegate
                {
                    ExecuteDoubleClickCommand();
                });

            #endregion

            #endregion

            // The display name is a fixed string assigned once, after the commands exist.
            DisplayName = "Manage Product Types";
        }

        #endregion

        #region Public Properties

        #region SelectedElement

        /// <summary>
        /// Holds the current row of the list. It is null when the list is empty, which disables
        /// Edit.
        /// </summary>
        private DOProductType _selectedProductType;
        /// <summary>
        /// Built once for the type and reused for every change notification of SelectedProductType.
        /// </summary>
        public static readonly PropertyChangedEventArgs _selectedProductTypeEventArgs = ObservableHelper.CreateArgs<ManageProductTypesViewModel>(x => x.SelectedProductType);
        public DOProductType SelectedProductType
        {
            get { return _selectedProductType; }
            set
            {
                // Assigning the value already held raises no PropertyChanged event.
                if (_selectedProductType == value) return;
                _selectedProductType = value;
                NotifyPropertyChanged(_selectedProductTypeEventArgs);
            }
        }
        
        
        #endregion

        #region ProductTypes

        /// <summary>
        /// Stays null until ProductTypes is first read. After a successful add, edit or delete, the
        /// setter replaces it with a newly loaded collection.
        /// </summary>
        private ObservableCollection<DOProductType> _productTypes;
        public static readonly PropertyChangedEventArgs _productTypesEventArgs = ObservableHelper.CreateArgs<ManageProductTypesViewModel>(x => x.ProductTypes);
        public ObservableCollection<DOProductType> ProductTypes
        {
            get
            {
                // The first read fills the list from ClientProducts and selects its first entry.
                // For example, two product types leave the first one selected, while none leaves
                // SelectedProductType null. The field is set directly here, so the first load
                // raises no ProductTypes change event.
                if (_productTypes == null)
                {
                    _productTypes = new ObservableCollection<DOProductType>(CurrentClientHelper.ClientProducts.GetProductTypes(true));
                    // Set the SelectedProductType 
                    SelectedProductType = _productTypes.FirstOrDefault();
                }
                return _productTypes;
            }
            set
            {
                if (_productTypes == value) return;
                // Bound views see a reload only through this notification, because the collection
                // is swapped rather than edited. SelectedProductType is not updated here.
                _productTypes = value;
                NotifyPropertyChanged(_productTypesEventArgs);
            }
        }
        #endregion

        #region AddEditProductTypeVM

        private AddEditProductTypeViewModel _addEditProductTypeVM;
        public static readonly PropertyChangedEventArgs _addEditProductTypeVMEventArgs = ObservableHelper.CreateArgs<ManageProductTypesViewModel>(x => x.AddEditProductTypeVM);
        public AddEditProductTypeViewModel AddEditProductTypeVM
        {
            get
            {
                // Created on first use and kept afterwards, so every Add and Edit reuses the same
                // dialog view model.
                if (_addEditProductTypeVM == null)
                    _addEditProductTypeVM = new AddEditProductTypeViewModel();
                return _addEditProductTypeVM;
            }
            set
            {
                if (_addEditProductTypeVM == value) return;
                _addEditProductTypeVM = value;
                NotifyPropertyChanged(_addEditProductTypeVMEventArgs);
            }
        }

        #endregion

        #region IsLookupMode

        /// <summary>
        /// When true, a double-click completes the lookup instead of opening the edit dialog.
        /// </summary>
        private bool _isLookupMode;

        public static readonly PropertyChangedEventArgs _isLookupModeEventArgs = ObservableHelper.CreateArgs<ManageProductTypesViewModel>(x => x.IsLookupMode);

        public bool IsLookupMode
        {
            get { return _isLookupMode; }
            set
            {
                if (_isLookupMode == value) return;
                _isLookupMode = value;
                NotifyPropertyChanged(_isLookupModeEventArgs);
            }
        }

        #endregion
                
        #endregion

        #region Public Commands

        #region AddCommand

        private bool CanExecuteAddCommand
        {
            get
            {
                // Adding does not depend on a selection.
                return true;
            }
        }
        public SimpleCommand<object, object> AddCommand { get; private set; }

        /// <summary>
        /// Executes the Add Product Type command.
        /// </summary>
        private void ExecuteAddCommand()
        {
            try
            {
                // Mode and current product type are both reset before ShowDialog, because the
                // shared dialog view model keeps state from the previous Add or Edit.
                AddEditProductTypeVM.CurrentViewMode = ViewMode.AddEdit;
                AddEditProductTypeVM.CurrentProductType = CurrentClientHelper.ClientProducts.CreateProductType();
                // Only a true result counts as accepted. False or null leaves the list unchanged.
                bool? result = _uiVisualizerService.ShowDialog("Common.GenericWindow", AddEditProductTypeVM);

                // If the dialog was accepted then reload the product types collection
                if (result != null && (bool)result)
                {
                    // The list is rebuilt from ClientProducts rather than having the new item
                    // inserted.
                    ProductTypes = new ObservableCollection<DOProductType>(CurrentClientHelper.ClientProducts.GetProductTypes(true));
                }
            }
            catch (Exception ex)
            {
                // Failures are shown by their message and logged through ClientAudit under the UI
                // category, so the command does not throw.
                ExceptionHelper.CheckExceptionType(ex, typeof(GlobalException));
                _messageBoxService.ShowError(ex.Message);
                CurrentClientHelper.ClientAudit.LogException(ex, EventCategory.UI);
            }
        }

        #endregion

        #region EditCommand

        private bool CanExecuteEditCommand
        {
            get
            {
                return SelectedProductType != null;
            }
        }
        public SimpleCommand<object, object> EditCommand { get; private set; }

        /// <summary>
        /// Executes the Edit Product Type command.
        /// </summary>
        private void ExecuteEditCommand()
        {
            try
            {
                AddEditProductTypeVM.CurrentViewMode = ViewMode.Edit;
                // The product type given to the dialog is fetched by ID from ClientProducts
                // instead of using the list entry.
                AddEditProductTypeVM.CurrentProductType = CurrentClientHelper.ClientProducts.GetProductTypeByTypeID(SelectedProductType.ProductTypeID);                
                bool? result = _uiVisualizerService.ShowDialog("Common.GenericWindow", AddEditProductTypeVM);

                // If the dialog was accepted then reload the product types collection
                if (result != null && (bool)result)
                {
                    // An accepted edit reloads the full list.
                    ProductTypes = new ObservableCollection<DOProductType>(CurrentClientHelper.ClientProducts.GetProductTypes(true));
                }
            }
            catch (Exception ex)
            {
                ExceptionHelper.CheckExceptionType(ex, typeof(GlobalException));
                _messageBoxService.ShowError(ex.Message);
                CurrentClientHelper.ClientAudit.LogException(ex, EventCategory.UI);
            }
        }

        #endregion

        #region DeleteCommand

        private bool CanExecuteDeleteCommand
        {
            get
            {
                // Delete is enabled regardless of selection, and SelectedProductType is passed as
                // it stands to CanDeleteProductType and DeleteProductType.
                return true;
            }
        }
        public SimpleCommand<object, object> DeleteCommand { get; private set; }

        /// <summary>
        /// Executes the Delete Product Type command.
        /// </summary>
        private void ExecuteDeleteCommand()
        {
            try
            {
                // If CanDeleteProductType returns false, the method ends without a prompt. A
                // ValidationException from the check or the delete is handled by the first catch
                // below.
                if (CurrentClientHelper.ClientProducts.CanDeleteProductType(SelectedProductType, false))
                {
                    if (_messageBoxService.ShowYesNo("Are you sure you want to delete the selected product type?",
                        CustomDialogIcons.Question) == CustomDialogResults.Yes)
                    {
                        // The delete runs only after a Yes answer, and the list is then reloaded.
                        CurrentClientHelper.ClientProducts.DeleteProductType(SelectedProductType);
                        ProductTypes = new ObservableCollection<DOProductType>(CurrentClientHelper.ClientProducts.GetProductTypes(true));
                    }
                }
            }
            catch (ValidationException ex)
            {
                // Validation failures are shown as information and are not logged, unlike other
                // exceptions.
                _messageBoxService.ShowInformation(ex.Message);
            }
            catch (Exception ex)
            {
                ExceptionHelper.CheckExceptionType(ex, typeof(GlobalException));
                _messageBoxService.ShowError(ex.Message);
                CurrentClientHelper.ClientAudit.LogException(ex, EventCategory.UI);
            }
        }
        #endregion

        #region DoubleClick
        private bool CanExecuteDoubleClickCommand
        {
            get
            {
                // Double-click is enabled regardless of selection.
                return true;
            }
        }
        public SimpleCommand<object, object> DoubleClickCommand
        {
            get; private set;
        }
        private void ExecuteDoubleClickCommand()
        {
            try
            {
                // Outside lookup mode a double-click runs EditCommand, whose delegate ignores the
                // true argument. In lookup mode the Mediator broadcasts the close-lookup message
                // with this instance's hash code as the payload.
                if (!IsLookupMode) EditCommand.Execute(true);
                else // Notify others that a lookup has been completed
                    Mediator.Instance.NotifyColleagues("Common.CloseEntityLookupViewMessage ", GetHashCode());
            }
            catch (Exception ex)
            {
                ExceptionHelper.CheckExceptionType(ex, typeof(GlobalException));
                _messageBoxService.ShowError(ex.Message);
                CurrentClientHelper.ClientAudit.LogException(ex, EventCategory.UI);
            }
        }
        #endregion

        #endregion
    }
}
