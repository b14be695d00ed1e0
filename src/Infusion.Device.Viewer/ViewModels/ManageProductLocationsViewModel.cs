/*
 * Drives a screen that lists product locations and lets the user add a new one or edit the
 * selected one in a modal dialog. The list is fetched lazily on the first read of Locations, which
 * also selects the first entry. After any dialog closes with OK, the list is replaced by a fresh
 * fetch. Edit locks the selected location by its ProductLocationID, fetches it again by ID
 * together with its staff member for the dialog, and releases the lock before the list is
 * refreshed. MEF exports the view model as non-shared, so each import gets its own instance and
 * its own cached list.
 */
using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.ComponentModel.Composition;
using System.Linq;
using Cinch;
using Infusion.BFProxy;
using Infusion.DataObjects;
using Infusion.DataObjects.Products;
using Infusion.CommonUtilities;
using MEFedMVVM.ViewModelLocator;
using Infusion.CommonUtilities.Helpers;
using Infusion.CommonUtilities.Exceptions;
using Infusion.ViewModels.Helpers;

namespace Infusion.ViewModels
{
    /// <summary>
    /// This view is used to manage product locations
    /// </summary>
    
    [ExportViewModel("ManageProductLocationsViewModel", true)]
    [PartCreationPolicy(CreationPolicy.NonShared)]
    public class ManageProductLocationsViewModel : InfEditableValidatingViewModelBase
    {
        #region Member Variables

        /// <summary>
        /// Null until the first read of Locations; RefreshLocations later replaces it through the
        /// setter.
        /// </summary>
        private ObservableCollection<DOProductLocation> _locations;
        public static readonly PropertyChangedEventArgs _locationsEventArgs = ObservableHelper.CreateArgs<ManageProductLocationsViewModel>(x => x.Locations);

        /// <summary>
        /// View model of the dialog shown by the latest Add or Edit; exposed for binding and not
        /// cleared when the dialog closes.
        /// </summary>
        private AddEditProductLocationViewModel _addEditProductLocationVM;
        public static readonly PropertyChangedEventArgs _addEditProductLocationVMEventArgs = ObservableHelper.CreateArgs<ManageProductLocationsViewModel>(x => x.AddEditProductLocationVM);

        /// <summary>
        /// Drives Edit's enabled state; set to the first location on the initial load.
        /// </summary>
        private DOProductLocation _selectedLocation;
        public static readonly PropertyChangedEventArgs _selectedLocationEventArgs = ObservableHelper.CreateArgs<ManageProductLocationsViewModel>(x => x.SelectedLocation);

        #endregion Member Variables

        #region Constructor

        /// <summary>
        /// Only Add and Edit are wired here; both ignore the command parameter.
        /// </summary>
        public ManageProductLocationsViewModel()
        {
            this.AddCommand = new SimpleCommand<object, object>(x => this.CanExecuteAddCommand, x => this.ExecuteAddCommand());
            this.EditCommand = new SimpleCommand<object, object>(x => this.CanExecuteEditCommand, x => this.ExecuteEditCommand());
        }

        #endregion Constructor

        #region AddCommand

        /// <summary>
        /// Add needs no selection, so it is always enabled.
        /// </summary>
        private Boolean CanExecuteAddCommand
        {
            get
            {
                return true;
            }
        }

        public SimpleCommand<Object, Object> AddCommand { get; private set; }

        /// <summary>
        /// Opens the dialog in AddNewItem mode on a location object from CreateProductLocation.
        /// This method saves nothing itself; on OK it only reloads the list, and on a cancel or
        /// null result the new object is dropped.
        /// </summary>
        private void ExecuteAddCommand()
        {
            try
            {
                //Create the viewModel and the new location
                AddEditProductLocationVM = new AddEditProductLocationViewModel();
                AddEditProductLocationVM.CurrentViewMode = ViewMode.AddNewItem;
                AddEditProductLocationVM.CurrentLocation = CurrentClientHelper.ClientProducts.CreateProductLocation();
                //Show the view window in a modal state               
                Boolean? showOK = _uiVisualizerService.ShowDialog("Common.GenericWindow", AddEditProductLocationVM);

                //If the window was displayed and OK was pressed then refresh the locations list
                if ((showOK.HasValue) && (showOK.Value))
                {
                    // Refetches the whole list so a location added through the dialog shows up.
                    RefreshLocations();
                }
            }
            catch (Exception exc)
            {
                // The exception is passed to CheckExceptionType with GlobalException, then its
                // message is shown and it is logged under the General category. Edit handles
                // errors the same way.
                ExceptionHelper.CheckExceptionType(exc, typeof(Infusion.CommonUtilities.Exceptions.GlobalException));
                _messageBoxService.ShowError(exc.Message);
                CurrentClientHelper.ClientAudit.LogException(exc, EventCategory.General);
            }
        }

        #endregion AddCommand

        #region EditCommand

        /// <summary>
        /// Edit needs a selected location; the handler checks for null again before locking.
        /// </summary>
        private Boolean CanExecuteEditCommand
        {
            get
            {
                return SelectedLocation != null;
            }
        }

        public SimpleCommand<Object, Object> EditCommand { get; private set; }

        /// <summary>
        /// Keeps a wait cursor up for the whole operation, dialog included. If SelectedLocation is
        /// null or the lock call does not return true, nothing happens and no message is shown.
        /// </summary>
        private void ExecuteEditCommand()
        {
            try
            {
                using (WaitCursor cursor = new WaitCursor())
                {
                    // Locks by the object and its ProductLocationID with true as the third
                    // argument; the release below must use the same object and ID.
                    if (SelectedLocation != null  && CurrentClientHelper.ClientAudit.AcquireLockByObject1(SelectedLocation, SelectedLocation.ProductLocationID, true) == true)
                    {
                        // Declared outside the try so the dialog result can still be checked after
                        // the finally block has released the lock.
                        Boolean? showOK = null;
                        try
                        {
                            //Create the viewModel
                            AddEditProductLocationVM = new AddEditProductLocationViewModel();

                            AddEditProductLocationVM.CurrentViewMode = ViewMode.EditExistingItem;

                            // The dialog gets the location returned by a fetch by ID, not the list
                            // item, so the list entry changes only through the refresh below.
                            AddEditProductLocationVM.CurrentLocation =
                                CurrentClientHelper.ClientProducts.GetProductLocationByProductLocationID(SelectedLocation.ProductLocationID);
                            // Finds the location's staff member in the full staff list;
                            // FirstOrDefault yields null when no StaffMemberID matches, and the
                            // dialog then receives null.
                            AddEditProductLocationVM.CurrentStaffResult =
                                CurrentClientHelper.ClientStaff.GetAllStaffResult().FirstOrDefault(x=>x.StaffMemberID == SelectedLocation.StaffMemberID);

                            //Show the view window in a modal state               
                            showOK = _uiVisualizerService.ShowDialog("Common.GenericWindow", AddEditProductLocationVM);
                        }
                        finally
                        {
                            // Releases the lock whether the setup or the dialog succeeds or
                            // throws.
                            CurrentClientHelper.ClientAudit.ReleaseLockByObject1(SelectedLocation, SelectedLocation.ProductLocationID);
                        }

                        //If the window was displayed and OK was pressed then refresh the locations list
                        if ((showOK.HasValue) && (showOK.Value))
                        {
                            // The refresh runs after the lock is released, so a fetch failure here
                            // cannot leave the location locked.
                            RefreshLocations();
                        }
                    }
                }
            }
            catch (Exception exc)
            {
                ExceptionHelper.CheckExceptionType(exc, typeof(Infusion.CommonUtilities.Exceptions.GlobalException));
                _messageBoxService.ShowError(exc.Message);
                CurrentClientHelper.ClientAudit.LogException(exc, EventCategory.General);
            }
        }

        #endregion EditCommand

        #region Public Properties

        /// <summary>
        /// This property holds the collection of product locations
        /// </summary>
        public ObservableCollection<DOProductLocation> Locations
        {
            // On the first load the first location, if any, becomes SelectedLocation, which
            // enables Edit. An empty result leaves the selection unchanged.
            get
            {
                //If it is null then populate it
                if (_locations == null)
                {
                    _locations = new ObservableCollection<DOProductLocation>(CurrentClientHelper.ClientProducts.GetProductLocations(false));
                    if (_locations.Count > 0)
                    {
                        SelectedLocation = _locations[0];
                    }
                }
                return _locations;
            }
            // Returns early for the same reference and otherwise notifies so views rebind. This
            // path skips the getter's first-item selection, so after RefreshLocations
            // SelectedLocation keeps its previous object.
            set
            {
                if (_locations == value)
                {
                    return;
                }

                _locations = value;
                NotifyPropertyChanged(_locationsEventArgs);
            }
        }

        public AddEditProductLocationViewModel AddEditProductLocationVM
        {
            get
            {
                return _addEditProductLocationVM;
            }
            set
            {
                if (_addEditProductLocationVM == value)
                {
                    return;
                }

                _addEditProductLocationVM = value;
                NotifyPropertyChanged(_addEditProductLocationVMEventArgs);
            }
        }

        /// <summary>
        /// Reassigning the same reference raises no notification.
        /// </summary>
        public DOProductLocation SelectedLocation
        {
            get
            {
                return _selectedLocation;
            }
            set
            {
                if (_selectedLocation == value)
                {
                    return;
                }

                _selectedLocation = value;
                NotifyPropertyChanged(_selectedLocationEventArgs);
            }
        }

        #endregion Public Properties

        #region Private Methods

        /// <summary>
        /// This private method is used to reload the locations collection
        /// </summary>
        private void RefreshLocations()
        {
            // Goes through the Locations setter so views are notified, and passes the same false
            // argument as the initial load.
            Locations = new ObservableCollection<DOProductLocation>(CurrentClientHelper.ClientProducts.GetProductLocations(false));
        }

        #endregion Private Methods

    }
}
