/*
 * Lists the client's product groups and lets the user add, edit and delete them through one shared
 * AddEditProductGroupViewModel shown as a modal dialog. The list loads lazily on the first read of
 * ProductGroups, which also selects its first entry. After a confirmed add, edit or delete, the
 * list is reloaded from CurrentClientHelper.ClientProducts and replaced as a whole, which raises a
 * change notification. Edit, delete and double click are enabled only while SelectedProductGroup
 * is set. In lookup mode, a double click sends a mediator message instead of opening the editor.
 */
#region Assemblies
using System;
using System.ComponentModel;
using System.ComponentModel.Composition;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Windows.Threading;

using Cinch;
using Infusion.BFProxy;
using Infusion.CommonUtilities;
using Infusion.CommonUtilities.Helpers;
using Infusion.CommonUtilities.Exceptions;
using Infusion.DataObjects;
using Infusion.DataObjects.Helpers;
using Infusion.DataObjects.Products;
using MEFedMVVM.ViewModelLocator;
#endregion 

namespace Infusion.ViewModels
{
    /// <summary>
    /// ManageProductGroupsViewModel contains all business logic and commands required to manage product groups
    /// </summary>
    [ExportViewModel("ManageProductGroupsViewModel", true)]
    [PartCreationPolicy(CreationPolicy.NonShared)]
    public class ManageProductGroupsViewModel : InfEditableValidatingViewModelBase
    {
        #region Data
        /// <summary>
        /// Backing field for the row the view has selected; the lazy load of ProductGroups sets it
        /// to the first group, and three of the four commands are gated on it being non-null.
        /// </summary>
        private DOProductGroup _selectedProductGroup;
        /// <summary>
        /// Built once per type and reused on every change notification, so setters don't allocate a
        /// new args object each time.
        /// </summary>
        public static readonly PropertyChangedEventArgs _selectedProductGroupEventArgs = ObservableHelper.CreateArgs<ManageProductGroupsViewModel>(x => x.SelectedProductGroup);

        /// <summary>
        /// Stays null until ProductGroups is first read, which triggers the load from the client
        /// products service.
        /// </summary>
        private ObservableCollection<DOProductGroup> _productGroups;
        public static readonly PropertyChangedEventArgs _productGroupsEventArgs = ObservableHelper.CreateArgs<ManageProductGroupsViewModel>(x => x.ProductGroups);

        /// <summary>
        /// A single dialog view model reused by both add and edit; each handler overwrites its mode
        /// and current group before showing it.
        /// </summary>
        private AddEditProductGroupViewModel _addEditProductGroupVM;
        public static readonly PropertyChangedEventArgs _addEditProductGroupVMEventArgs = ObservableHelper.CreateArgs<ManageProductGroupsViewModel>(x => x.AddEditProductGroupVM);

        /// <summary>
        /// When true, a double click closes the surrounding lookup view instead of opening the edit
        /// dialog.
        /// </summary>
        private Boolean _isLookupMode;
        public static readonly PropertyChangedEventArgs _isLookupModeEventArgs = ObservableHelper.CreateArgs<ManageProductGroupsViewModel>(x => x.IsLookupMode);
        #endregion

        #region Constructor
        /// <summary>
        /// Creates the four commands, each bound to a private CanExecute property and handler
        /// below; no data is loaded here, because loading waits for the first read of
        /// ProductGroups.
        /// </summary>
        public ManageProductGroupsViewModel()
            : base()
        {
            /// <summary>
            /// Add Command
            /// </summary>
            AddCommand = new SimpleCommand<Object, Object>(x => this.CanExecuteAddCommand, x => this.ExecuteAddCommand());

            /// <summary>
            /// Edit Command
            /// </summary>
            EditCommand = new SimpleCommand<Object, Object>(x => this.CanExecuteEditCommand, x => this.ExecuteEditCommand());

            /// <summary>
            /// Delete Command
            /// </summary>
            DeleteCommand = new SimpleCommand<Object, Object>(x => this.CanExecuteDeleteCommand, x => this.ExecuteDeleteCommand());

            /// <summary>
            /// Double Click Command
            /// </summary>
            DoubleClickCommand = new SimpleCommand<Object, Object>(x => this.CanExecuteDoubleClickCommand, x => this.ExecuteDoubleClickCommand());

            /// <summary>
            /// Set the display name of this view model.
            /// </summary>
            this.DisplayName = "Manage Product Groups";
        }
        #endregion // Constructor

        #region Bindings
        #region AddCommand
        /// <summary>
        /// Set the command property to hold the reference to the command that has to be executed on button click.
        /// </summary>
        private Boolean CanExecuteAddCommand
        {
            get
            {
                // Adding needs no selection, so the command is always enabled.
                return true;
            }
        }

        /// <summary>
        /// Expose the command property to the View
        /// </summary>
        public SimpleCommand<Object, Object> AddCommand { get; private set; }

        /// <summary>
        /// Add Command Handler
        /// </summary>
        private void ExecuteAddCommand()
        {
            try
            {
                // Mode must be set along with the new group so the shared dialog view model
                // behaves as an add, even if it was last used for an edit.
                AddEditProductGroupVM.CurrentViewMode = ViewMode.AddMode;
                // A fresh group object comes from the client products service; the current list is
                // not touched until the dialog is confirmed.
                AddEditProductGroupVM.CurrentProductGroup = CurrentClientHelper.ClientProducts.CreateProductGroup();

                // ShowDialog returns a nullable Boolean; null or false means the dialog was
                // cancelled or closed, and the list is then left as it was.
                Nullable<Boolean> dialogResult = _uiVisualizerService.ShowDialog("Common.GenericWindow", AddEditProductGroupVM);
                if (dialogResult != null && (Boolean)dialogResult == true)
                {
                    // Replacing the collection through the setter raises PropertyChanged so
                    // bindings pick up the new list; SelectedProductGroup is not reset and keeps
                    // its previous reference.
                    ProductGroups = new ObservableCollection<DOProductGroup>(CurrentClientHelper.ClientProducts.GetProductGroups(true));
                }
            }
            catch (Exception ex)
            {
                // Any failure is passed to the helper, shown as an error message and logged under
                // the UI actions category; the same three-step handling recurs in every handler.
                ExceptionHelper.CheckExceptionType(ex, typeof(GlobalException));
                _messageBoxService.ShowError(ex.Message);
                CurrentClientHelper.ClientAudit.LogException(ex, EventCategory.UIActions);
            }
        }
        #endregion

        #region EditCommand
        /// <summary>
        /// Set the command property to hold the reference to the command that has to be executed on button click.
        /// </summary>
        private Boolean CanExecuteEditCommand
        {
            get
            {
                // Editing needs a selected group, because the handler reads its ProductGroupID.
                return (SelectedProductGroup == null) ? false : true;
            }
        }

        /// <summary>
        /// Expose the command property to the View
        /// </summary>
        public SimpleCommand<Object, Object> EditCommand { get; private set; }

        /// <summary>
        /// Edit Command Handler
        /// </summary>
        private void ExecuteEditCommand()
        {
            try
            {
                AddEditProductGroupVM.CurrentViewMode = ViewMode.EditMode;
                // The group is fetched again by ID rather than passing the selected list item, so
                // the dialog works on its own instance; on cancel, the list item is never altered.
                AddEditProductGroupVM.CurrentProductGroup = CurrentClientHelper.ClientProducts.GetProductGroupByGroupID(SelectedProductGroup.ProductGroupID);

                Nullable<Boolean> dialogResult = _uiVisualizerService.ShowDialog("Common.GenericWindow", AddEditProductGroupVM);
                if (dialogResult != null && (Boolean)dialogResult == true)
                {
                    // The whole list is reloaded after a confirmed edit, so changes saved by the
                    // dialog show up without patching the single row.
                    ProductGroups = new ObservableCollection<DOProductGroup>(CurrentClientHelper.ClientProducts.GetProductGroups(true));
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

        #region DeleteCommand
        /// <summary>
        /// Set the command property to hold the reference to the command that has to be executed on button click.
        /// </summary>
        private Boolean CanExecuteDeleteCommand
        {
            get
            {
                // Deletion also requires a selection, since SelectedProductGroup is passed
                // straight to the service.
                return (SelectedProductGroup == null) ? false : true;
            }
        }

        /// <summary>
        /// Expose the command property to the View
        /// </summary>
        public SimpleCommand<Object, Object> DeleteCommand { get; private set; }

        /// <summary>
        /// Delete Command Handler
        /// </summary>
        private void ExecuteDeleteCommand()
        {
            try
            {
                // When CanDeleteProductGroup returns false, the method ends with no prompt, no
                // deletion and no refresh.
                if (CurrentClientHelper.ClientProducts.CanDeleteProductGroup(SelectedProductGroup, false))
                {
                    // Ask for final conformation to delete
                    if (_messageBoxService.ShowYesNo("Are you sure you want to delete the selected product group?", CustomDialogIcons.Question) != CustomDialogResults.Yes)
                        return;
                    // Deletion runs only after the user answers Yes; any other answer returns
                    // before the service is called.
                    CurrentClientHelper.ClientProducts.DeleteProductGroup(SelectedProductGroup);
                    // Reloads the list so the removed group disappears from the view.
                    ProductGroups = new ObservableCollection<DOProductGroup>(CurrentClientHelper.ClientProducts.GetProductGroups(true));
                }
            }
            catch (ValidationException ex)
            {
                // Validation failures are shown as information only and are not logged, unlike the
                // general catch below.
                _messageBoxService.ShowInformation(ex.Message);
            }
            catch (Exception ex)
            {
                ExceptionHelper.CheckExceptionType(ex, typeof(GlobalException));
                _messageBoxService.ShowError(ex.Message);
                CurrentClientHelper.ClientAudit.LogException(ex, EventCategory.UIActions);
            }
        }
        #endregion

        #region DoubleClickCommand
        /// <summary>
        /// Set the command property to hold the reference to the command that has to be executed on button click.
        /// </summary>
        private Boolean CanExecuteDoubleClickCommand
        {
            get
            {
                // Double click is tied to a selection, matching the edit command it may call.
                return (SelectedProductGroup == null) ? false : true;
            }

        }

        /// <summary>
        /// Expose the command property to the View
        /// </summary>
        public SimpleCommand<Object, Object> DoubleClickCommand { get; private set; }

        /// <summary>
        /// Double Click Command Handler
        /// </summary>
        private void ExecuteDoubleClickCommand()
        {
            try
            {
                // Outside lookup mode, the edit command runs with the same selection; in lookup
                // mode, the mediator message carries this instance's hash code so the receiver can
                // tell which view model sent it.
                if (!IsLookupMode)
                    EditCommand.Execute(true);
                else
                    Mediator.Instance.NotifyColleagues("Common.CloseEntityLookupViewMessage ", this.GetHashCode());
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

        #region Public Properties
        public DOProductGroup SelectedProductGroup
        {
            get { return _selectedProductGroup; }
            set
            {
                // Assigning the same reference again is ignored, so no notification is raised.
                if (_selectedProductGroup == value)
                    return;

                _selectedProductGroup = value;
                NotifyPropertyChanged(_selectedProductGroupEventArgs);
            }
        }

        public ObservableCollection<DOProductGroup> ProductGroups
        {
            get 
            {
                // Lazy load: the first read fetches the groups and selects the first one, or null
                // if the service returns none, so edit and delete stay disabled on an empty list.
                if (_productGroups == null)
                {
                    _productGroups = new ObservableCollection<DOProductGroup>(CurrentClientHelper.ClientProducts.GetProductGroups(true));
                    // Setting the selection through its property raises its own change
                    // notification while still inside this getter.
                    SelectedProductGroup = _productGroups.FirstOrDefault<DOProductGroup>();
                }

                return _productGroups;
            }
            set
            {
                // Reference equality only: assigning a new collection with the same groups still
                // notifies.
                if (_productGroups == value)
                    return;

                _productGroups = value;
                NotifyPropertyChanged(_productGroupsEventArgs);
            }
        }

        public AddEditProductGroupViewModel AddEditProductGroupVM
        {
            get 
            {
                // Created on first use and then kept, so every add and edit reuses this one
                // instance.
                if (_addEditProductGroupVM == null)
                {
                    _addEditProductGroupVM = new AddEditProductGroupViewModel();
                }
                return _addEditProductGroupVM; 
            }
            set
            {
                if (_addEditProductGroupVM == value)
                    return;

                _addEditProductGroupVM = value;
                NotifyPropertyChanged(_addEditProductGroupVMEventArgs);
            }
        }

        public bool IsLookupMode
        {
            get { return _isLookupMode; }
            set
            {
                // Assigning an unchanged value is ignored, so bindings are not notified again.
                if (_isLookupMode == value)
                    return;

                _isLookupMode = value;
                NotifyPropertyChanged(_isLookupModeEventArgs);
            }
        }
        #endregion
    }
}
