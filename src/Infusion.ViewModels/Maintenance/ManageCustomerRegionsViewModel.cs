using Cinch;
using Infusion.DataObjects;
using Infusion.DataObjects.Helpers;
using MEFedMVVM.ViewModelLocator;
using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.ComponentModel.Composition;
using System.Linq;
using Infusion.CommonUtilities.Exceptions;
using Infusion.CommonUtilities.Helpers;
using Infusion.CommonUtilities;

namespace Infusion.ViewModels
{
    /// <summary>
    /// With NonShared, every import gets its own instance, so lookup and maintenance hosts never
    /// share selection or mode.
    /// </summary>
    [PartCreationPolicy(CreationPolicy.NonShared)]
    [ExportViewModel("ManageCustomerRegionsViewModel", true)]
    public class ManageCustomerRegionsViewModel : InfEditableValidatingViewModelBase
    {
        #region Fields

        private bool _buttonsVisible;
        public static readonly System.ComponentModel.PropertyChangedEventArgs _buttonVisibleEventArgs =
            ObservableHelper.CreateArgs<ManageCustomerRegionsViewModel>(x => x.ButtonsVisible);

        private DOLookupExternal _selectedCustomerRegion;
        /// <summary>
        /// This argument object is built once per type and reused for each notification.
        /// </summary>
        public static readonly PropertyChangedEventArgs _selectedCustomerRegionEventArgs =
            InfObservableHelper.CreateArgs<ManageCustomerRegionsViewModel>(x => x.SelectedCustomerRegion);

        private ObservableCollection<DOLookupExternal> _customerRegions;
        public static readonly PropertyChangedEventArgs _customerRegionsEventArgs =
            InfObservableHelper.CreateArgs<ManageCustomerRegionsViewModel>(x => x.CustomerRegions);

        private AddEditCustomerRegionViewModel _addEditCustomerRegionVM;
        public static readonly PropertyChangedEventArgs _addEditCustomerRegionVMEventArgs =
            InfObservableHelper.CreateArgs<ManageCustomerRegionsViewModel>(x => x.AddEditCustomerRegionVM);

        private bool _isLookupMode;
        public static readonly PropertyChangedEventArgs _isLookupModeEventArgs =
            ObservableHelper.CreateArgs<ManageCustomerRegionsViewModel>(x => x.IsLookupMode);

        #endregion

        #region Constructor

        /// <summary>
        /// isManage only seeds ButtonsVisible. There is no parameterless constructor, so whoever
        /// creates this view model must supply the flag.
        /// </summary>
        public ManageCustomerRegionsViewModel(bool isManage)
        {
            // None of the commands uses its parameter.
            AddCommand = new SimpleCommand<object, object>(x => CanExecuteAddCommand, x => ExecuteAddCommand());
            EditCommand = new SimpleCommand<object, object>(x => CanExecuteEditCommand, x => ExecuteEditCommand());
            DeleteCommand = new SimpleCommand<object, object>(x => CanExecuteDeleteCommand, x => ExecuteDeleteCommand());

            //Bind to the ListView DoubleClick action
            DoubleClickCommand = new SimpleCommand<object, object>(
                                            x => CanExecuteDoubleClickCommand,
                                            x => ExecuteDoubleClickCommand());

            DisplayName = "Manage Customer Regions";
            // Writing the field directly bypasses the setter, so no change notification fires
            // during construction.
            _buttonsVisible = isManage;
        }

        #endregion

        #region Commands

        #region Add Region command

        private bool CanExecuteAddCommand
        {
            get { return true; }
        }

        public SimpleCommand<object, object> AddCommand { get; private set; }

        /// <summary>
        /// Method to add a new customer region
        /// </summary>
        private void ExecuteAddCommand()
        {
            // The dialog's result is a nullable bool. Only true triggers the reload and the
            // "Common.LookupExternalsChanged" broadcast, which tells other view models that region
            // lookups changed.
            try
            {
                //Default view mode will be Add mode
                AddEditCustomerRegionVM.CurrentViewMode = ViewMode.AddMode;

                //Create a new lookup external for CustomerRegion
                AddEditCustomerRegionVM.CurrentCustomerRegion =
                    CurrentClientHelper.ClientLookup.CreateLookupExternal(LookupExternal.CustomerRegion);

                //Call the dialog service to show the Dialog
                bool? dlgSaveSuccess = _uiVisualizerService.ShowDialog("Common.GenericWindow", AddEditCustomerRegionVM);

                //If the operation to save the customer region is successful, then 
                if (dlgSaveSuccess == true)
                {
                    //Refresh the customer region collection
                    CustomerRegions = new ObservableCollection<DOLookupExternal>(
                                                CurrentClientHelper.ClientLookup.GetLookupExternalsCached(LookupExternal.CustomerRegion));

                    //Notify all MEF viewmodels that the Customer Region Lookup External has changed
                    Mediator.Instance.NotifyColleagues("Common.LookupExternalsChanged", LookupExternal.CustomerRegion);
                }

            }
            catch (Exception ex)
            {
                // This is the same type check, error display and audit logging used by every
                // command here. Change them together.
                ExceptionHelper.CheckExceptionType(ex, typeof(GlobalException));
                _messageBoxService.ShowError(ex.Message);
                CurrentClientHelper.ClientAudit.LogException(ex);
            }
        }

        #endregion

        #region Edit Region command

        /// <summary>
        /// // determines if a Customer Region can be edited
        /// </summary>
        private bool CanExecuteEditCommand
        {
            get
            {
                // Edit requires a selection because the selected region is handed to the dialog as
                // is.
                return !(SelectedCustomerRegion == null);
            }
        }

        public SimpleCommand<object, object> EditCommand { get; private set; }

        /// <summary>
        /// Method to edit a Customer Region
        /// </summary>
        private void ExecuteEditCommand()
        {
            // The dialog edits SelectedCustomerRegion as passed in. A refresh and broadcast follow
            // only when it reports a save.
            try
            {
                //default view mode will be in edit mode            
                AddEditCustomerRegionVM.CurrentViewMode = ViewMode.EditMode;

                //Set the ViewModel object to the customer region to be edited
                AddEditCustomerRegionVM.CurrentCustomerRegion = SelectedCustomerRegion;

                //Call the dialog service to show the Dialog
                bool? dlgSaveSuccess = _uiVisualizerService.ShowDialog("Common.GenericWindow", AddEditCustomerRegionVM);

                //If the operation to save is successful, then 
                if (dlgSaveSuccess == true)
                {
                    //Refresh the customer region collection
                    CustomerRegions = new ObservableCollection<DOLookupExternal>(
                                            CurrentClientHelper.ClientLookup.GetLookupExternalsCached(LookupExternal.CustomerRegion));

                    //Notify all the viewmodels about the regions lookup changed
                    Mediator.Instance.NotifyColleagues("Common.LookupExternalsChanged", LookupExternal.CustomerRegion);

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

        #region Delete Region command

        /// <summary>
        /// // determines if a Customer Region can be deleted
        /// </summary>
        private bool CanExecuteDeleteCommand
        {
            get { return true; }
        }

        public SimpleCommand<object, object> DeleteCommand { get; private set; }

        /// <summary>
        /// Executes the Delete Region command
        /// </summary>
        private void ExecuteDeleteCommand()
        {
            // CanDeleteLookupExternal is called first and throws a ValidationException when the
            // region cannot be deleted. The user is therefore only asked to confirm a delete that
            // can go ahead. Confirming sets IsDeleted and saves the region instead of removing it.
            try
            {
                //Check if the Customer Region can be deleted. If there are validation errors, then service will throw a validation exception
                CurrentClientHelper.ClientLookup.CanDeleteLookupExternal(LookupExternal.CustomerRegion, SelectedCustomerRegion);

                //Call the message box service to confirm the delete
                if (_messageBoxService.ShowYesNo("Are you sure you want to delete the selected customer region?",
                                    CustomDialogIcons.Question) == CustomDialogResults.Yes)
                {
                    //Set the IsDeleted property to true
                    SelectedCustomerRegion.IsDeleted = true;

                    //Save the selected Customer region
                    CurrentClientHelper.ClientLookup.SaveLookupExternal(SelectedCustomerRegion, LookupExternal.CustomerRegion);

                    //Refresh the Customer Region collection
                    CustomerRegions = new ObservableCollection<DOLookupExternal>(
                                           CurrentClientHelper.ClientLookup.GetLookupExternalsCached(LookupExternal.CustomerRegion));

                    //Notify all the viewmodels about the Lookup data change
                    Mediator.Instance.NotifyColleagues("Common.LookupExternalsChanged", LookupExternal.CustomerRegion);

                }
            }
            catch (Infusion.CommonUtilities.Exceptions.ValidationException vexp)
            {
                // Validation failures are informational and are not sent to the audit log. This
                // catch has to precede the general Exception catch.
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

        #region DoubleClick Region command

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
            // Double-click edits in the normal maintenance screen. In lookup mode it instead
            // broadcasts a close request tagged with this instance's hash code. The message key,
            // trailing space included, must match the subscriber's string exactly. EditCommand
            // discards the true it is given.
            try
            {
                //if normal maintenance screen: launch edit of regions            
                if(!IsLookupMode)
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
        /// This starts from the constructor's isManage argument and notifies bindings when changed
        /// later.
        /// </summary>
        public bool ButtonsVisible
        {
            get
            {
                return _buttonsVisible;
            }
            set
            {
                // Assigning the current value is a no-op and raises no notification.
                if (_buttonsVisible == value) return;

                _buttonsVisible = value;

                NotifyPropertyChanged(_buttonVisibleEventArgs);
            }
        }

        /// <summary>
        /// Gets/sets the CurrentCustomerRegion object
        /// </summary>
        public DOLookupExternal SelectedCustomerRegion
        {
            get { return _selectedCustomerRegion; }
            set
            {
                if (_selectedCustomerRegion == value) return;
                _selectedCustomerRegion = value;
                NotifyPropertyChanged(_selectedCustomerRegionEventArgs);
            }
        }

        /// <summary>
        /// Gets/sets the ObservableCollection of Customer region objects
        /// </summary>
        public ObservableCollection<DOLookupExternal> CustomerRegions
        {
            get
            {
                // The first read loads the cached regions and selects the first entry, or null
                // when there are none. As a result, Edit becomes available as soon as the list is
                // shown.
                if (_customerRegions == null)
                {
                    _customerRegions = new ObservableCollection<DOLookupExternal>(
                                        CurrentClientHelper.ClientLookup.GetLookupExternalsCached(LookupExternal.CustomerRegion));
                    SelectedCustomerRegion = _customerRegions.FirstOrDefault();
                }
                return _customerRegions;
            }
            set
            {
                // Assigning a refreshed collection does not reset SelectedCustomerRegion. It still
                // refers to the object from the previous list.
                if (_customerRegions == value) return;
                _customerRegions = value;
                NotifyPropertyChanged(_customerRegionsEventArgs);
            }
        }

        /// <summary>
        /// Gets/sets the ViewModel for the modal to Add/Edit customer regions
        /// </summary>
        public AddEditCustomerRegionViewModel AddEditCustomerRegionVM
        {
            get
            {
                // One dialog view model is kept and shared by Add and Edit. Each command resets
                // CurrentViewMode and CurrentCustomerRegion before showing it, so no state leaks
                // from the previous use.
                if (_addEditCustomerRegionVM == null)
                {
                    _addEditCustomerRegionVM = new AddEditCustomerRegionViewModel();
                }
                return _addEditCustomerRegionVM;
            }
            set
            {
                if (_addEditCustomerRegionVM == value) return;
                _addEditCustomerRegionVM = value;
                NotifyPropertyChanged(_addEditCustomerRegionVMEventArgs);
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
