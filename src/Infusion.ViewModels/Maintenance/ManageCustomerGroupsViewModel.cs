using Cinch;
using Infusion.CommonUtilities;
using Infusion.CommonUtilities.Exceptions;
using Infusion.CommonUtilities.Helpers;
using Infusion.DataObjects;
using Infusion.DataObjects.Helpers;
using MEFedMVVM.ViewModelLocator;
using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.ComponentModel.Composition;
using System.Linq;

namespace Infusion.ViewModels
{
    /// <summary>
    /// NonShared makes MEF build a new instance for each import, so selection, lookup mode and the
    /// dialog view model belong to one screen.
    /// </summary>
    [PartCreationPolicy(CreationPolicy.NonShared)]
    [ExportViewModel("ManageCustomerGroupsViewModel", true)]
    public class ManageCustomerGroupsViewModel : InfEditableValidatingViewModelBase
    {
        #region Fields

        private DOLookupExternal _selectedCustomerGroup;
        /// <summary>
        /// Each argument object is created once per type and reused for every notification of that
        /// property.
        /// </summary>
        public static readonly PropertyChangedEventArgs _selectedCustomerGroupEventArgs =
            InfObservableHelper.CreateArgs<ManageCustomerGroupsViewModel>(x => x.SelectedCustomerGroup);

        private ObservableCollection<DOLookupExternal> _customerGroups;
        public static readonly PropertyChangedEventArgs _customerGroupsEventArgs =
            InfObservableHelper.CreateArgs<ManageCustomerGroupsViewModel>(x => x.CustomerGroups);

        private AddEditCustomerGroupViewModel _addEditCustomerGroupVM;
        public static readonly PropertyChangedEventArgs _addEditCustomerGroupVMEventArgs =
            InfObservableHelper.CreateArgs<ManageCustomerGroupsViewModel>(x => x.AddEditCustomerGroupVM);

        private bool _isLookupMode;
        public static readonly PropertyChangedEventArgs _isLookupModeEventArgs =
            ObservableHelper.CreateArgs<ManageCustomerGroupsViewModel>(x => x.IsLookupMode);

        #endregion

        #region Constructor

        public ManageCustomerGroupsViewModel()
        {
            // The command parameters are unused, because every execute lambda ignores x.
            AddCommand = new SimpleCommand<object, object>(x => CanExecuteAddCommand, x => ExecuteAddCommand());
            EditCommand = new SimpleCommand<object, object>(x => CanExecuteEditCommand, x => ExecuteEditCommand());
            DeleteCommand = new SimpleCommand<object, object>(x => CanExecuteDeleteCommand, x => ExecuteDeleteCommand());

            //Bind to the ListView DoubleClick action
            DoubleClickCommand = new SimpleCommand<object, object>(
                                            x => CanExecuteDoubleClickCommand,
                                            x => ExecuteDoubleClickCommand());

            DisplayName = "Manage Customer Groups";
        }

        #endregion

        #region Commands

        #region Add Group command

        private bool CanExecuteAddCommand
        {
            get { return true; }
        }

        public SimpleCommand<object, object> AddCommand { get; private set; }

        /// <summary>
        /// Method to add a new customer group
        /// </summary>
        private void ExecuteAddCommand()
        {
            // Only an explicit true result counts as saved. Both false and null leave the list as
            // it is. After a save, the list is reloaded from the cached lookup and
            // "Common.LookupExternalsChanged" is broadcast so other view models reload customer
            // groups.
            try
            {
                //Default view mode will be Add mode
                AddEditCustomerGroupVM.CurrentViewMode = ViewMode.AddMode;

                //Create a new lookup external for CustomerGroup
                AddEditCustomerGroupVM.CurrentCustomerGroup =
                    CurrentClientHelper.ClientLookup.CreateLookupExternal(LookupExternal.CustomerGroup);

                //Call the dialog service to show the Dialog
                bool? dlgSaveSuccess = _uiVisualizerService.ShowDialog("Common.GenericWindow", AddEditCustomerGroupVM);

                //If the operation to save the customer group is successful, then 
                if (dlgSaveSuccess == true)
                {
                    //Refresh the customer group collection
                    CustomerGroups = new ObservableCollection<DOLookupExternal>(
                                                CurrentClientHelper.ClientLookup.GetLookupExternalsCached(LookupExternal.CustomerGroup));

                    //Notify all MEF viewmodels that the Customer Group Lookup External has changed
                    Mediator.Instance.NotifyColleagues("Common.LookupExternalsChanged", LookupExternal.CustomerGroup);
                }

            }
            catch (Exception ex)
            {
                // Add, Edit, Delete and DoubleClick all end with the same type check, error
                // message and audit log. Keep the four in step.
                ExceptionHelper.CheckExceptionType(ex, typeof(GlobalException));
                _messageBoxService.ShowError(ex.Message);
                CurrentClientHelper.ClientAudit.LogException(ex);
            }
        }

        #endregion

        #region Edit Group command

        /// <summary>
        /// // determines if a Customer Group can be edited
        /// </summary>
        private bool CanExecuteEditCommand
        {
            get
            {
                // Edit is enabled only when a row is selected, because ExecuteEditCommand passes
                // SelectedCustomerGroup straight to the dialog.
                return !(SelectedCustomerGroup == null);
            }
        }

        public SimpleCommand<object, object> EditCommand { get; private set; }

        /// <summary>
        /// Method to edit a Customer Group
        /// </summary>
        private void ExecuteEditCommand()
        {
            // This follows the same flow as Add, but the dialog receives the selected instance
            // rather than a newly created lookup external.
            try
            {
                //default view mode will be in edit mode            
                AddEditCustomerGroupVM.CurrentViewMode = ViewMode.EditMode;

                //Set the ViewModel object to the customer group to be edited
                AddEditCustomerGroupVM.CurrentCustomerGroup = SelectedCustomerGroup;

                //Call the dialog service to show the Dialog
                bool? dlgSaveSuccess = _uiVisualizerService.ShowDialog("Common.GenericWindow", AddEditCustomerGroupVM);

                //If the operation to save is successful, then 
                if (dlgSaveSuccess == true)
                {
                    //Refresh the customer group collection
                    CustomerGroups = new ObservableCollection<DOLookupExternal>(
                                            CurrentClientHelper.ClientLookup.GetLookupExternalsCached(LookupExternal.CustomerGroup));

                    //Notify all the viewmodels about the Customer Group lookup changed
                    Mediator.Instance.NotifyColleagues("Common.LookupExternalsChanged", LookupExternal.CustomerGroup);

                }
            }
            catch (Exception ex)
            {
                ExceptionHelper.CheckExceptionType(ex, typeof(GlobalException));
                _messageBoxService.ShowError(ex.Message);
                CurrentClientHelper.ClientAudit.LogException(ex);
            }
        }

        #endregion

        #region Delete Group command

        /// <summary>
        /// // determines if a Customer Group can be deleted
        /// </summary>
        private bool CanExecuteDeleteCommand
        {
            get { return true; }
        }

        public SimpleCommand<object, object> DeleteCommand { get; private set; }

        /// <summary>
        /// Executes the Delete Group command
        /// </summary>
        private void ExecuteDeleteCommand()
        {
            // CanDeleteLookupExternal runs before the confirmation, so the user is never asked to
            // confirm a delete it would refuse. The delete is soft: IsDeleted is set and the item
            // is saved like any other change.
            try
            {
                //Check if the Customer Group can be deleted. If there are validation errors, then service will throw a validation exception
                CurrentClientHelper.ClientLookup.CanDeleteLookupExternal(LookupExternal.CustomerGroup, SelectedCustomerGroup);

                //Call the message box service to confirm the delete
                if (_messageBoxService.ShowYesNo("Are you sure you want to delete the selected customer group?",
                                    CustomDialogIcons.Question) == CustomDialogResults.Yes)
                {
                    //Set the IsDeleted property to true
                    SelectedCustomerGroup.IsDeleted = true;

                    //Save the selected Customer group
                    CurrentClientHelper.ClientLookup.SaveLookupExternal(SelectedCustomerGroup, LookupExternal.CustomerGroup);

                    //Refresh the CustomerGroup collection
                    CustomerGroups = new ObservableCollection<DOLookupExternal>(
                                           CurrentClientHelper.ClientLookup.GetLookupExternalsCached(LookupExternal.CustomerGroup));

                    //Notify all the viewmodels about the Lookup data change
                    Mediator.Instance.NotifyColleagues("Common.LookupExternalsChanged", LookupExternal.CustomerGroup);

                }
            }
            catch (Infusion.CommonUtilities.Exceptions.ValidationException vexp)
            {
                // Validation failures are shown as information and are not logged. This catch must
                // stay ahead of the general Exception catch, because C# rejects a catch for a
                // derived type placed after its base.
                _messageBoxService.ShowInformation(vexp.Message);
            }
            catch (Exception ex)
            {
                ExceptionHelper.CheckExceptionType(ex, typeof(GlobalException));
                _messageBoxService.ShowError(ex.Message);
                CurrentClientHelper.ClientAudit.LogException(ex);
            }
        }

        #endregion

        #region DoubleClick command

        //A flag indicating if DoubleClick can be executed
        private bool CanExecuteDoubleClickCommand
        {
            get { return true; }
        }

        public SimpleCommand<object, object> DoubleClickCommand { get; private set; }

        //Method uses launch edit when view is in normal mode (maintenance item), but will notify
        //subscribing parties that the view has closed if view is in lookup grid mode.
        private void ExecuteDoubleClickCommand()
        {
            // In lookup mode a double-click closes the host view instead of editing. The hash code
            // tells subscribers which view model's view to close. The message key, including its
            // trailing space, must match the subscriber's registration exactly. The true passed to
            // EditCommand is ignored, because the execute lambda discards its argument.
            try
            {
                //if normal maintenance screen: launch edit of groups            
                if (!IsLookupMode)
                    EditCommand.Execute(true);
                else
                    Mediator.Instance.NotifyColleagues("Common.CloseEntityLookupViewMessage ", this.GetHashCode());
            }
            catch (Exception ex)
            {
                ExceptionHelper.CheckExceptionType(ex, typeof(GlobalException));
                _messageBoxService.ShowError(ex.Message);
                CurrentClientHelper.ClientAudit.LogException(ex);
            }
        }

        #endregion

        #endregion

        #region Properties

        /// <summary>
        /// Gets/sets the CurrentCustomerGroup object
        /// </summary>
        public DOLookupExternal SelectedCustomerGroup
        {
            get { return _selectedCustomerGroup; }
            set
            {
                // An unchanged value returns early, so setting the same item again raises no
                // PropertyChanged.
                if (_selectedCustomerGroup == value) return;
                _selectedCustomerGroup = value;
                NotifyPropertyChanged(_selectedCustomerGroupEventArgs);
            }
        }

        /// <summary>
        /// Gets/sets the ObservableCollection of Customer group objects
        /// </summary>
        public ObservableCollection<DOLookupExternal> CustomerGroups
        {
            get
            {
                // The first read loads the cached groups and selects the first one, or null if the
                // list is empty. That selection raises its own notification from inside this
                // getter.
                if (_customerGroups == null)
                {
                    _customerGroups = new ObservableCollection<DOLookupExternal>(
                                        CurrentClientHelper.ClientLookup.GetLookupExternalsCached(LookupExternal.CustomerGroup));
                    SelectedCustomerGroup = _customerGroups.FirstOrDefault();
                }
                return _customerGroups;
            }
            set
            {
                // Replacing the collection leaves SelectedCustomerGroup unchanged, so it keeps the
                // instance it held before the refresh.
                if (_customerGroups == value) return;
                _customerGroups = value;
                NotifyPropertyChanged(_customerGroupsEventArgs);
            }
        }

        /// <summary>
        /// Gets/sets the ViewModel for the modal to Add/Edit customer groups
        /// </summary>
        public AddEditCustomerGroupViewModel AddEditCustomerGroupVM
        {
            get
            {
                // The dialog view model is created on first use and then reused by every Add and
                // Edit. Each command must therefore set the view mode and the current group before
                // calling ShowDialog.
                if (_addEditCustomerGroupVM == null)
                {
                    _addEditCustomerGroupVM = new AddEditCustomerGroupViewModel();
                }
                return _addEditCustomerGroupVM;
            }
            set
            {
                if (_addEditCustomerGroupVM == value) return;
                _addEditCustomerGroupVM = value;
                NotifyPropertyChanged(_addEditCustomerGroupVMEventArgs);
            }
        }

        /// <summary>
        /// Tell whether host UserControl is in lookup container or regular maintenance container
        /// </summary>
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
    }
}
