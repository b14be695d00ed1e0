/*
 * Backs a dialog for adding or editing a product location and the bins inside it, with a
 * description that must not be empty. Setting CurrentLocation copies its bins and description into
 * BinLocations, CurrentBinLocation and the LocationDescription wrapper. Saving copies the
 * description and staff member back, then replaces CurrentLocation with what the products client
 * returns. The bin commands call the products client directly and then update BinLocations and the
 * selection in place. Adding a bin to a location that has no ID yet first runs the save command
 * without closing the popup, and stops if the location still has no ID afterwards.
 */
namespace Infusion.ViewModels
{
    #region Using Directives

    using System;
    using System.Collections.Generic;
    using System.Collections.ObjectModel;
    using System.ComponentModel;
    using System.ComponentModel.Composition;
    using Cinch;
    using Infusion.CommonUtilities;
    using Infusion.CommonUtilities.Exceptions;
    using Infusion.CommonUtilities.Helpers;
    using Infusion.DataObjects;
    using Infusion.DataObjects.Helpers;
    using Infusion.DataObjects.Products;
    using Infusion.DataObjects.Staff;
    using MEFedMVVM.ViewModelLocator;

    #endregion

    /// <summary>
    /// Exports the AddEditProductLocationViewModel 
    /// </summary>
    [ExportViewModel("AddEditProductLocationViewModel", true)]
    [PartCreationPolicy(CreationPolicy.NonShared)]
    public class AddEditProductLocationViewModel : InfEditableValidatingViewModelBase
    {
        #region Fields

        /// <summary>
        /// Wrapper properties of this view model, gathered in the constructor after
        /// LocationDescription has been created.
        /// </summary>
        private IEnumerable<DataWrapperBase> _cachedListOfDataWrappers;
        /// <summary>
        /// The empty field rule
        /// </summary>
        private static SimpleRule _emptyFieldRule;
        /// <summary>
        /// Location being edited; assigning a non-null one fills the bin list, the selected bin and
        /// the description wrapper from it.
        /// </summary>
        private DOProductLocation _currentLocation;

        /// <summary>
        /// Cached PropertyChangedEventArgs for CurrentLocation
        /// </summary>
        public static readonly PropertyChangedEventArgs _currentLocationEventArgs = ObservableHelper.CreateArgs<AddEditProductLocationViewModel>(x => x.CurrentLocation);
        /// <summary>
        /// Backing value for the CurrentViewMode override, kept in this class rather than in the
        /// base class.
        /// </summary>
        private ViewMode _currentViewMode;
        /// <summary>
        /// Optional staff member; when it is null, saving writes StaffMemberID 0 into the location.
        /// </summary>
        private DOStaffResult _currentStaffResult;
        public static readonly PropertyChangedEventArgs _currentStaffResultEventArgs = ObservableHelper.CreateArgs<AddEditProductLocationViewModel>(x => x.CurrentStaffResult);
        /// <summary>
        /// Working list of the location's bins shown in the view; it is replaced whenever a
        /// location with a non-null bin list is loaded.
        /// </summary>
        private ObservableCollection<DOProductLocationBin> _binLocations;
        /// <summary>
        /// Cached PropertyChangedEventArgs for BinLocations
        /// </summary>
        public static readonly PropertyChangedEventArgs _binLocationsEventArgs = InfObservableHelper.CreateArgs<AddEditProductLocationViewModel>(x => x.BinLocations);
        /// <summary>
        /// Selected bin; the edit and delete commands act on it and are disabled while it is null.
        /// </summary>
        private DOProductLocationBin _currentBinLocation;
        /// <summary>
        /// Cached PropertyChangedEventArgs for CurrentBinLocation
        /// </summary>
        public static readonly PropertyChangedEventArgs _currentBinLocationEventArgs = InfObservableHelper.CreateArgs<AddEditProductLocationViewModel>(x => x.CurrentBinLocation);

        private static readonly PropertyChangedEventArgs _locationDescriptionChangeArgs = InfObservableHelper.CreateArgs<AddEditProductLocationViewModel>(x => x.LocationDescription);
        private DataWrapper<string> _locationDescription;

        #endregion

        #region Constructor

        /// <summary>
        /// Commands are created first, then the description wrapper and its rule; _emptyFieldRule
        /// is already set here because the static constructor runs before any instance constructor.
        /// </summary>
        public AddEditProductLocationViewModel()
        {
            SaveCommand = new SimpleCommand<object, object>(x => CanExecuteSaveCommand, ExecuteSaveCommand);
            AddBinLocationCommand = new SimpleCommand<object, object>(x => CanExecuteAddBinLocationCommand, x => ExecuteAddBinLocationCommand());
            EditBinLocationCommand = new SimpleCommand<object, object>(x => CanExecuteEditBinLocationCommand, x => ExecuteEditBinLocationCommand());
            DeleteBinLocationCommand = new SimpleCommand<object, object>(x => CanExecuteDeleteBinLocationCommand, x => ExecuteDeleteBinLocationCommand());

            LocationDescription = new DataWrapper<string>(this, _locationDescriptionChangeArgs);

            // Gathered after LocationDescription is assigned, so the wrapper instance already
            // exists when the helper reads the properties.
            _cachedListOfDataWrappers = DataWrapperHelper.GetWrapperProperties<AddEditProductLocationViewModel>(this);

            LocationDescription.AddRule(_emptyFieldRule);
            
            InitialiseViewModel();
        }

        /// <summary>
        /// Builds one rule shared by every instance; the same rule object is also attached to the
        /// bin description dialogs below.
        /// </summary>
        static AddEditProductLocationViewModel()
        {
            _emptyFieldRule = new SimpleRule("DataValue", "Description cannot be empty.", domainObject =>
            {
                // The rule is only attached to string wrappers, so the cast holds; returning true
                // marks the rule as broken, so null or "" fails while a single space passes.
                var wrapper = (DataWrapper<string>)domainObject;
                return string.IsNullOrEmpty(wrapper.DataValue);
            });
        }

        #endregion

        #region Commands

        #region SaveCommand
        /// <summary>
        /// Save is allowed only while the description passes its rule.
        /// </summary>
        private bool CanExecuteSaveCommand
        {
            get
            {
                return LocationDescription.IsValid;
            }
        }

        public SimpleCommand<object, object> SaveCommand { get; private set; }

        /// <summary>
        /// Pushes the edited values into CurrentLocation, saves it, and takes the returned object
        /// as the new CurrentLocation, whose setter then reloads bins and description from it.
        /// </summary>
        private void ExecuteSaveCommand(object args)
        {
            try
            {
                ConvertViewModelToDataModel();

                CurrentLocation = CurrentClientHelper.ClientProducts.SaveProductLocation(CurrentLocation);

                bool close = false;

                // The command parameter decides whether the popup closes: true or "True" closes
                // it, while false, "no" or any other text that does not parse as a boolean leaves
                // it open.
                bool.TryParse(args.ToString(), out close);

                if (close)
                    CloseActivePopUpCommand.Execute(true);

            }
            catch (Exception ex)
            {
                // Errors are shown outside unit tests and logged here; the add bin command detects
                // a failed save by the location ID still being 0 afterwards.
                ExceptionHelper.CheckExceptionType(ex, typeof(GlobalException));
                if (!IsUnitTest)
                    _messageBoxService.ShowError(ex.Message);
                CurrentClientHelper.ClientAudit.LogException(ex, EventCategory.GlobalException);
            }
        }
        #endregion

        #region AddBinLocationCommand
        /// <summary>
        /// Needs a location and a valid description, because adding a bin may first save the
        /// location with that description.
        /// </summary>
        private bool CanExecuteAddBinLocationCommand
        {
            get
            {
                return CurrentLocation != null && LocationDescription.IsValid;
            }
        }

        public SimpleCommand<object, object> AddBinLocationCommand { get; private set; }

        private void ExecuteAddBinLocationCommand()
        {
            try
            {
                EnterDescriptionViewModel desc = new EnterDescriptionViewModel();
                desc.DisplayName = "Enter Bin description.";
                // The bin description is checked by the same empty rule as the location
                // description.
                desc.Description.AddRule(_emptyFieldRule);
                var result = _uiVisualizerService.ShowDialog("Common.GenericWindow", desc);
                // Only a true dialog result continues; false, or null when the dialog closes
                // without a result, does nothing.
                if (result.HasValue && result.Value)
                {
                    //First check if a location has been saved yet
                    if (CurrentLocation.ProductLocationID == 0)
                        SaveCommand.Execute(false);
                    // An ID of 0 means the location is not saved yet; saving with false keeps the
                    // popup open, and if the ID is still 0 afterwards the save failed and no bin
                    // is created.
                    if (CurrentLocation.ProductLocationID == 0)
                        return;
                    
                    // The new bin is created for the location, given the entered description and
                    // saved; the object returned by the save is the one added to the list and
                    // selected.
                    var newBin = CurrentClientHelper.ClientProducts.CreateProductLocationBin(CurrentLocation);
                    newBin.Description = desc.Description.DataValue;
                    newBin = CurrentClientHelper.ClientProducts.SaveProductLocationBin(newBin);
                    BinLocations.Add(newBin);
                    CurrentBinLocation = newBin;
                }
            }
            catch (Exception ex)
            {
                ExceptionHelper.CheckExceptionType(ex, typeof(GlobalException));
                if (!IsUnitTest)
                    _messageBoxService.ShowError(ex.Message);
                CurrentClientHelper.ClientAudit.LogException(ex, EventCategory.GlobalException);
            }
        }
        #endregion


        #region EditBinLocationCommand
        private bool CanExecuteEditBinLocationCommand
        {
            get
            {
                return CurrentBinLocation != null;
            }
        }

        public SimpleCommand<object, object> EditBinLocationCommand { get; private set; }

        private void ExecuteEditBinLocationCommand()
        {
            try
            {
                EnterDescriptionViewModel desc = new EnterDescriptionViewModel();
                desc.DisplayName = "Enter Bin description.";
                desc.Description.AddRule(_emptyFieldRule);
                // The dialog opens showing the bin's current description.
                desc.Description.DataValue = CurrentBinLocation.Description;

                var result = _uiVisualizerService.ShowDialog("Common.GenericWindow", desc);
                if (result.HasValue && result.Value)
                {
                    // The description is written onto the selected bin before it is saved.
                    CurrentBinLocation.Description = desc.Description.DataValue;
                    var saveResult = CurrentClientHelper.ClientProducts.SaveProductLocationBin(CurrentBinLocation);
                    // The saved copy replaces the old entry at the same position, so the list
                    // order is kept and the selection points at the object the client returned.
                    int index = BinLocations.IndexOf(CurrentBinLocation);
                    BinLocations[index] = saveResult;
                    CurrentBinLocation = saveResult;
                }
            }
            catch (Exception ex)
            {
                ExceptionHelper.CheckExceptionType(ex, typeof(GlobalException));
                if (!IsUnitTest)
                    _messageBoxService.ShowError(ex.Message);
                CurrentClientHelper.ClientAudit.LogException(ex, EventCategory.GlobalException);
            }
        }
        #endregion

        #region DeleteBinLocationCommand
        private bool CanExecuteDeleteBinLocationCommand
        {
            get
            {
                return CurrentBinLocation != null;
            }
        }

        public SimpleCommand<object, object> DeleteBinLocationCommand { get; private set; }

        private void ExecuteDeleteBinLocationCommand()
        {
            try
            {
                // In unit tests the answer defaults to yes and no dialog is shown; otherwise only
                // a Yes reply deletes.
                bool answer = IsUnitTest; //Don't show confirm dialog during tests

                if (!IsUnitTest)
                {
                    var result = _messageBoxService.ShowYesNo("Are you sure you want to delete this bin location?", CustomDialogIcons.Question);
                    answer = result == CustomDialogResults.Yes;
                }

                if (answer)
                {
                    // The bin is deleted through the client first and removed from the list only
                    // if that call returns, so a failed delete leaves the list unchanged.
                    CurrentClientHelper.ClientProducts.DeleteProductLocationBin(CurrentBinLocation);
                    BinLocations.Remove(CurrentBinLocation);

                }

            }
            catch (Exception ex)
            {
                ExceptionHelper.CheckExceptionType(ex, typeof(GlobalException));
                if (!IsUnitTest)
                    _messageBoxService.ShowError(ex.Message);
                CurrentClientHelper.ClientAudit.LogException(ex, EventCategory.GlobalException);
            }
        }
        #endregion
        #endregion

        #region Properties

        public List<DOCountry> Countries
        {
            get
            {
                // Looked up again on every read; no copy is kept in the view model.
                return CurrentClientHelper.ClientLookup.GetCountries();
            }
        }

        public DOProductLocation CurrentLocation
        {
            get { return _currentLocation; }
            set
            {
                // Reference comparison: assigning the same object again does not reload the bins
                // or description.
                if (_currentLocation == value) return;

                _currentLocation = value;

                // A null location leaves BinLocations, CurrentBinLocation and the description as
                // they were.
                if (_currentLocation != null)
                    ConvertDataModelToViewModel();

                NotifyPropertyChanged(_currentLocationEventArgs);
            }
        }

        /// <summary>
        /// Control whether the form is being used for adding or editing
        /// </summary>
        public override ViewMode CurrentViewMode
        {
            get { return _currentViewMode; }
            set
            {
                if (_currentViewMode == value)
                    return;

                _currentViewMode = value;

                // The value is stored in this class's own field while the notification uses the
                // inherited event args; ReadOnly and any other mode keep the previous title.
                switch (_currentViewMode)
                {
                    case ViewMode.AddingNewObject:
                        DisplayName = "Add Product Location";
                        break;
                    case ViewMode.EditingObject:
                        DisplayName = "Edit Product Location";
                        break;
                    case ViewMode.ReadOnly:
                        break;
                    default:
                        break;
                }

                NotifyPropertyChanged(_currentViewModeEventArgs);
            }
        }
        
        public DOStaffResult CurrentStaffResult
        {
            get { return _currentStaffResult; }
            set
            {
                if (_currentStaffResult == value)
                    return;

                _currentStaffResult = value;

                NotifyPropertyChanged(_currentStaffResultEventArgs);
            }
        }

        /// <summary>
        /// Gets or sets the bin locations.
        /// </summary>
        /// <value>The bin locations.</value>
        public virtual ObservableCollection<DOProductLocationBin> BinLocations
        {
            get { return _binLocations; }
            set
            {
                if (_binLocations == value)
                    return;

                _binLocations = value;

                NotifyPropertyChanged(_binLocationsEventArgs);
            }
        }

        /// <summary>
        /// Gets or sets the current bin location.
        /// </summary>
        /// <value>The current bin location.</value>
        public virtual DOProductLocationBin CurrentBinLocation
        {
            get { return _currentBinLocation; }
            set
            {
                if (_currentBinLocation == value)
                    return;

                _currentBinLocation = value;

                NotifyPropertyChanged(_currentBinLocationEventArgs);
            }
        }

        /// <summary>
        /// Set once in the constructor; the private setter keeps views bound to the same wrapper.
        /// </summary>
        public DataWrapper<string> LocationDescription
        {
            get { return _locationDescription; }
            private set
            {
                if (_locationDescription == value)
                    return;

                _locationDescription = value;

                NotifyPropertyChanged(_locationDescriptionChangeArgs);
            }
        }
        #endregion

        #region Methods
        private void InitialiseViewModel()
        {

        }

        /// <summary>
        /// Copies view state into CurrentLocation before saving and expects CurrentLocation to be
        /// set; with no staff result selected, StaffMemberID is saved as 0.
        /// </summary>
        private void ConvertViewModelToDataModel()
        {
            if (_currentStaffResult != null)
                CurrentLocation.StaffMemberID = CurrentStaffResult.StaffMemberID;
            else
                CurrentLocation.StaffMemberID = 0;

            _currentLocation.Description = LocationDescription.DataValue;          
        }

        private void ConvertDataModelToViewModel()
        {
            // A null bin list leaves BinLocations as it was; a non-empty list selects its first
            // bin, while an empty list keeps the previous selection.
            if (_currentLocation.BinLocations != null)
            {
                BinLocations = new ObservableCollection<DOProductLocationBin>(_currentLocation.BinLocations);
                if (BinLocations.Count > 0)
                    CurrentBinLocation = BinLocations[0];
            }

            // An empty description loaded here leaves the wrapper failing its rule, which disables
            // both Save and Add Bin.
            LocationDescription.DataValue = _currentLocation.Description;
        }
        #endregion
    }

}
