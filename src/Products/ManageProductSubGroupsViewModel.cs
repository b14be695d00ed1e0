/*
 * Backs a screen that lists product sub groups and lets the user add, edit or delete them, or pick
 * one when the screen is used as a lookup. The constructor wires four commands to private
 * CanExecute properties and Execute methods. The list loads lazily from
 * CurrentClientHelper.ClientProducts on first read and selects its first entry. Add and Edit share
 * one AddEditProductSubGroupViewModel: each sets its mode and current sub group, shows it in the
 * "Common.GenericWindow" dialog, and reloads the whole list only when the dialog returns true.
 * Delete asks ClientProducts whether deletion is allowed, confirms with the user, then deletes and
 * reloads.
 */
using Cinch;
using Infusion.CommonUtilities;
using Infusion.CommonUtilities.Exceptions;
using Infusion.CommonUtilities.Helpers;
using Infusion.DataObjects;
using Infusion.DataObjects.Helpers;
using Infusion.DataObjects.Products;
using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;

namespace Infusion.ViewModels
{
    /// <summary>
    /// View for managing ProductSubGroups
    /// </summary>
    public class ManageProductSubGroupsViewModel : InfEditableValidatingViewModelBase
    {
        #region Constructors
        /// <summary>
        /// Default Constructor
        /// </summary>
        public ManageProductSubGroupsViewModel()
        {
           
            #region Commands

            #region AddCommand

            // Each command's anonymous delegates ignore the command parameter. Whether the command
            // is enabled comes only from the matching private property, and running it calls the
            // matching private method.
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

            // Edit is enabled only while a sub group is selected, and ExecuteEditCommand reads
            // SelectedProductSubGroup.ProductSubGroupID.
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

            // Delete follows the same rule as Edit: with no selection the command is disabled.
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

            // Double-click has its own command so that it can either open the edit dialog or end a
            // lookup, depending on IsLookupMode.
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
        }
        #endregion



        #region Public Properties

        #region SelectedElement

        /// <summary>
        /// Holds the current row of the list. It is null when the list is empty or nothing is
        /// selected, and that disables Edit, Delete and DoubleClick.
        /// </summary>
        private DOProductSubGroup _selectedProductSubGroup;
        /// <summary>
        /// The event args are built once for the type and reused for every change notification of
        /// this property.
        /// </summary>
        public static readonly PropertyChangedEventArgs _selectedProductSubGroupEventArgs = InfObservableHelper.CreateArgs<ManageProductSubGroupsViewModel>(x => x.SelectedProductSubGroup);
        public DOProductSubGroup SelectedProductSubGroup
        {
            get { return _selectedProductSubGroup; }
            set
            {
                // Assigning the value already held raises no PropertyChanged event.
                if (_selectedProductSubGroup == value) return;
                _selectedProductSubGroup = value;
                NotifyPropertyChanged(_selectedProductSubGroupEventArgs);
            }
        }


        #endregion

        #region ProductSubGroups

        /// <summary>
        /// Stays null until ProductSubGroups is first read. After a successful add, edit or delete,
        /// the setter replaces it with a freshly loaded collection.
        /// </summary>
        private ObservableCollection<DOProductSubGroup> _productSubGroups;
        public static readonly PropertyChangedEventArgs _productSubGroupsEventArgs = InfObservableHelper.CreateArgs<ManageProductSubGroupsViewModel>(x => x.ProductSubGroups);
        public ObservableCollection<DOProductSubGroup> ProductSubGroups
        {
            get
            {
                // The first read fills the list from ClientProducts and selects its first entry.
                // For example, three sub groups leave the first one selected, while none leaves
                // SelectedProductSubGroup null. The field is assigned directly here, so no
                // ProductSubGroups change event is raised for this first load.
                if (_productSubGroups == null)
                {
                    _productSubGroups = new ObservableCollection<DOProductSubGroup>(CurrentClientHelper.ClientProducts.GetProductSubGroups(true));
                    // Set the SelectedProductSubGroup 
                    SelectedProductSubGroup = _productSubGroups.FirstOrDefault();
                }
                return _productSubGroups;
            }
            set
            {
                if (_productSubGroups == value) return;
                // The collection is replaced as a whole rather than edited in place, so bound
                // views rely on this notification to pick up the new list. SelectedProductSubGroup
                // is not changed here.
                _productSubGroups = value;
                NotifyPropertyChanged(_productSubGroupsEventArgs);
            }
        }
        #endregion

        #region AddEditProductSubGroupVM

        private AddEditProductSubGroupViewModel _addEditProductSubGroupVM;
        public static readonly PropertyChangedEventArgs _addEditProductSubGroupVMEventArgs = ObservableHelper.CreateArgs<ManageProductSubGroupsViewModel>(x => x.AddEditProductSubGroupVM);
        public AddEditProductSubGroupViewModel AddEditProductSubGroupVM
        {
            get
            {
                // Created on first use and then kept, so every Add and Edit works on the same
                // instance.
                if (_addEditProductSubGroupVM == null)
                    _addEditProductSubGroupVM = new AddEditProductSubGroupViewModel();
                return _addEditProductSubGroupVM;
            }
            set
            {
                if (_addEditProductSubGroupVM == value) return;
                _addEditProductSubGroupVM = value;
                NotifyPropertyChanged(_addEditProductSubGroupVMEventArgs);
            }
        }

        #endregion

        #region IsLookupMode

        /// <summary>
        /// When true, a double-click closes the lookup instead of opening the edit dialog.
        /// </summary>
        private bool _isLookupMode;

        public static readonly PropertyChangedEventArgs _isLookupModeEventArgs = ObservableHelper.CreateArgs<ManageProductGroupsViewModel>(x => x.IsLookupMode);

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
                // Adding needs no selection, so this property always returns true.
                return true;
            }
        }
        public SimpleCommand<object, object> AddCommand { get; private set; }

        /// <summary>
        /// Executes the Add Product Sub Group command.
        /// </summary>
        private void ExecuteAddCommand()
        {
            try
            {
                // The mode and a new sub group from CreateProductSubGroup must be set before
                // ShowDialog. Otherwise the shared dialog view model would still hold whatever the
                // previous Add or Edit left in it.
                AddEditProductSubGroupVM.CurrentViewMode = ViewMode.AddEdit;
                AddEditProductSubGroupVM.CurrentProductSubGroup = CurrentClientHelper.ClientProducts.CreateProductSubGroup();
                // ShowDialog returns a nullable bool, and only true counts as accepted. False or
                // null leaves the current list untouched.
                bool? result = _uiVisualizerService.ShowDialog("Common.GenericWindow", AddEditProductSubGroupVM);

                // If the dialog was accepted then reload the product sub groups collection
                if (result != null && (bool)result)
                {
                    // The full list is fetched again instead of inserting the new item into the
                    // existing collection.
                    ProductSubGroups = new ObservableCollection<DOProductSubGroup>(CurrentClientHelper.ClientProducts.GetProductSubGroups(true));
                }
            }
            catch (Exception ex)
            {
                // Failures are shown to the user by their message and written to the audit log
                // under the UI category instead of leaving the command.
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
                return SelectedProductSubGroup != null;
            }
        }
        public SimpleCommand<object, object> EditCommand { get; private set; }

        /// <summary>
        /// Executes the Edit Product Sub Group command.
        /// </summary>
        private void ExecuteEditCommand()
        {
            try
            {
                AddEditProductSubGroupVM.CurrentViewMode = ViewMode.Edit;
                // The sub group handed to the dialog is looked up by ID through ClientProducts
                // rather than taken from the list entry itself.
                AddEditProductSubGroupVM.CurrentProductSubGroup = CurrentClientHelper.ClientProducts.GetProductSubGroupBySubGroupID(SelectedProductSubGroup.ProductSubGroupID);

                bool? result = _uiVisualizerService.ShowDialog("Common.GenericWindow", AddEditProductSubGroupVM);

                // If the dialog was accepted then reload the product sub groups collection
                if (result != null && (bool)result)
                {
                    // An accepted edit reloads the whole list, the same way Add does.
                    ProductSubGroups = new ObservableCollection<DOProductSubGroup>(CurrentClientHelper.ClientProducts.GetProductSubGroups(true));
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
                return SelectedProductSubGroup != null;
            }
        }
        public SimpleCommand<object, object> DeleteCommand { get; private set; }

        /// <summary>
        /// Executes the Delete Product Sub Group command.
        /// </summary>
        private void ExecuteDeleteCommand()
        {
            try
            {
                // If CanDeleteProductSubGroup returns false, the method ends without asking the
                // user anything. A ValidationException from the check or the delete goes to the
                // first catch below.
                if (CurrentClientHelper.ClientProducts.CanDeleteProductSubGroup(SelectedProductSubGroup, false))
                {
                    if (_messageBoxService.ShowYesNo("Are you sure you want to delete the selected product sub group?",
                        CustomDialogIcons.Question) == CustomDialogResults.Yes)
                    {
                        // Deletion happens only after a Yes answer. The list is then reloaded so
                        // the removed entry no longer appears.
                        CurrentClientHelper.ClientProducts.DeleteProductSubGroup(SelectedProductSubGroup);
                        ProductSubGroups = new ObservableCollection<DOProductSubGroup>(CurrentClientHelper.ClientProducts.GetProductSubGroups(true));
                    }
                }
            }
            catch (ValidationException ex)
            {
                // Validation failures are shown as information and are not logged, unlike the
                // general catch below.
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
                return SelectedProductSubGroup != null;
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
                // Outside lookup mode a double-click runs EditCommand; its delegate ignores the
                // true argument. In lookup mode the Mediator sends the close-lookup message with
                // this instance's hash code as the payload.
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
