/*
 * Drives the window for adding, viewing and editing one staff member. Setting CurrentStaff copies
 * a DOStaffMember into DataWrapper properties and child view models, the user edits through them,
 * and SaveStaff copies the values back and sends them to the client staff service. CurrentViewMode
 * switches every wrapper and child view model between Add, Edit and Enquire. Edit work is guarded
 * by a record lock taken through the audit client and released on save, cancel, dispose or
 * navigation. Handlers on several wrappers keep related values in step, and mediator messages tell
 * other views when a member is being edited or has been saved. CurrentStaff must be assigned
 * before CurrentViewMode, because the mode setter reaches NotesVM, which reads the current member
 * when it is first created.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.ComponentModel.Composition;
using System.Linq;
using System.Collections.ObjectModel;
using System.Runtime.Serialization;
using System.Windows.Data;
using Cinch;
using Infusion.BFProxy;
using Infusion.DataObjects;
using Infusion.DataObjects.Products;
using Infusion.DataObjects.Staff;
using Infusion.CommonUtilities;
using Infusion.ViewModels.Helpers;
using MEFedMVVM.ViewModelLocator;
using System.Text;
using System.ComponentModel.Composition;
using System.Collections.ObjectModel;
using Infusion.CommonUtilities.Exceptions;
using Infusion.CommonUtilities.Helpers;
using Infusion.DataObjects;
using Infusion.DataObjects.Helpers;
using CommonFunctions = Infusion.ViewModels.Helpers.CommonFunctions;

namespace Infusion.ViewModels
{
    /// <summary>
    /// View model for adding, editing and viewing a staff member.
    /// </summary>
    [ExportViewModel("AddEditStaffViewModel", true)]
    [PartCreationPolicy(CreationPolicy.NonShared)]
    public class AddEditStaffViewModel : InfEditableValidatingViewModelBase
    {
        #region Data

        /// <summary>
        /// Starts in Enquire. _isNewStaff is raised only when CurrentViewMode is later set to Add.
        /// </summary>
        private ViewMode _currentViewMode = ViewMode.Enquire;

        /// <summary>
        /// The member being shown. It is replaced on load, on the reload after a lock is gained,
        /// and by the merged result that SaveStaffMember returns.
        /// </summary>
        private DOStaffMember _currentStaff;
        private PartyDetailsViewModel _partyDetailsViewModel;
        /// <summary>
        /// A snapshot of the wrapper properties, taken once in the constructor after the wrappers
        /// are built. Mode changes, edit transactions and validation all run over this list, so a
        /// wrapper assigned later is not part of it.
        /// </summary>
        private IEnumerable<DataWrapperBase> _cachedListOfDataWrappers;

        /// <summary>
        /// Set when Add mode is entered and cleared only by the login prompt's immediate save.
        /// CanEnableLoginForUser, that prompt and the delete offer on cancel all depend on it.
        /// </summary>
        private bool _isNewStaff = false;

        private DataWrapper<String> _staffCode;
        private DataWrapper<bool> _isReadOnly;
        private DataWrapper<bool> _isPOSUser;
        private DataWrapper<bool> _isJobManagementUser;
        private DataWrapper<String> _preferredName;
        private DataWrapper<DateTime> _dateOfBirth;
        private DataWrapper<DateTime> _startDate;
        private DataWrapper<DateTime> _finishDate;
        private DataWrapper<bool> _isActive;

        /// <summary>
        /// These rules are static and shared by every instance. Each rule finds its own view model
        /// through the wrapper's ParentViewModel, so each wrapper must be built with this instance
        /// as its parent.
        /// </summary>
        private static SimpleRule staffCodeUniqueRule;
        private static SimpleRule staffCodeEmptyRule;
        private static SimpleRule finishDateValidRule;

        private static readonly PropertyChangedEventArgs _defaultLocationChangeArgs = ObservableHelper.CreateArgs<AddEditStaffViewModel>(x => x.DefaultLocation);

        private DataWrapper<Int32> _defaultLocation;
        private bool _settingsEnabled;
        private bool _canEditStaff;
        private byte[] _columnDefs;
        private ObservableCollectionWrapper<DOStaffEmergencyContact> _emergencyContacts;
        private DOStaffEmergencyContact _selectedEmergencyContact;
        /// <summary>
        /// The default collection view over EmergencyContacts. It carries the filter that hides
        /// deleted contacts and drives SelectedEmergencyContact through its CurrentChanged event.
        /// </summary>
        private ICollectionView _emrgencyContactCollectionView;

        // ---begin--- Properties accessed through Reflection when assigning the changed args.
        private static readonly PropertyChangedEventArgs _staffCodeChangeArgs = ObservableHelper.CreateArgs<AddEditStaffViewModel>(x => x.StaffCode);
        private static readonly PropertyChangedEventArgs _isReadOnlyChangeArgs = ObservableHelper.CreateArgs<AddEditStaffViewModel>(x => x.IsReadOnly);
        private static readonly PropertyChangedEventArgs _isPOSUserChangeArgs = ObservableHelper.CreateArgs<AddEditStaffViewModel>(x => x.IsPOSUser);
        private static readonly PropertyChangedEventArgs _isJobManagementUserChangeArgs = ObservableHelper.CreateArgs<AddEditStaffViewModel>(x => x.IsJobManagementUser);
        private static readonly PropertyChangedEventArgs _startDateChangeArgs = ObservableHelper.CreateArgs<AddEditStaffViewModel>(x => x.StartDate);
        private string _employmentLengthDisplay;
        private static readonly PropertyChangedEventArgs _finishDateChangeArgs = ObservableHelper.CreateArgs<AddEditStaffViewModel>(x => x.FinishDate);
        private static readonly PropertyChangedEventArgs _isActiveChangeArgs = ObservableHelper.CreateArgs<AddEditStaffViewModel>(x => x.IsActive);
        private static readonly PropertyChangedEventArgs _preferredNameChangeArgs = ObservableHelper.CreateArgs<AddEditStaffViewModel>(x => x.PreferredName);
        private static readonly PropertyChangedEventArgs _dateOfBirthChangeArgs = ObservableHelper.CreateArgs<AddEditStaffViewModel>(x => x.DateOfBirth);
        private string _age;
        private static readonly PropertyChangedEventArgs _hasUserChangeArgs = ObservableHelper.CreateArgs<AddEditStaffViewModel>(x => x.HasUser);
        private DataWrapper<bool> _hasUser;
        private static readonly PropertyChangedEventArgs _positionChangeArgs = ObservableHelper.CreateArgs<AddEditStaffViewModel>(x => x.Position);
        private DataWrapper<string> _position;
        /// <summary>
        /// The password is a plain string rather than a wrapper, so it is not in the cached list
        /// and takes no part in edit transactions or rule validation.
        /// </summary>
        private string _password;
        private static readonly PropertyChangedEventArgs _passwordConfirmChangeArgs = ObservableHelper.CreateArgs<AddEditStaffViewModel>(x => x.PasswordConfirm);
        private DataWrapper<string> _passwordConfirm;
        private NoteViewModel _notesViewModel;
        public static readonly PropertyChangedEventArgs _notesViewModelEventArgs = ObservableHelper.CreateArgs<AddEditStaffViewModel>(x => x.NotesVM);
        public static readonly PropertyChangedEventArgs _departmentsEventArgs = ObservableHelper.CreateArgs<AddEditStaffViewModel>(x => x.Departments);
        /// <summary>
        /// Filled lazily by the Departments getter and set back to null by the departments-changed
        /// message, so the next read loads it again.
        /// </summary>
        private List<DOLookupExternal> _departments;
        private static readonly PropertyChangedEventArgs _departmentChangeArgs = ObservableHelper.CreateArgs<AddEditStaffViewModel>(x => x.Department);
        private DataWrapper<Int32> _department;
        private ImagesViewModel _imagesVm;
        private DocumentsViewModel _documentsVM;
        private bool _showRecentNotes;
        private ObservableCollectionWrapper<DONoteValue> _recentNotes;
        private SignaturesViewModel _signaturesVM;
        private EntityCustomFieldViewModel _customFieldVM;
        private UserManagementViewModel _securityVM;
        /// <summary>
        /// Overwritten on every read of CanEnableLoginForUser, which recomputes it from the current
        /// wrappers.
        /// </summary>
        private bool _canEnableLoginForUser;
        private ObservableCollection<DOProductLocation> _productLocations;
        private StaffMemberBudgetViewModel _staffMemberBudgetVM;

        public static readonly PropertyChangedEventArgs _partyDetailsViewModelEventArgs = ObservableHelper.CreateArgs<AddEditStaffViewModel>(x => x.PartyDetailVM);

        public static readonly PropertyChangedEventArgs _emrgencyContactCollectionViewEventArgs = ObservableHelper.CreateArgs<AddEditStaffViewModel>(x => x.EmergencyContactCollectionView);
        public static readonly PropertyChangedEventArgs _settingsEnabledEventArgs = ObservableHelper.CreateArgs<AddEditStaffViewModel>(x => x.SettingsEnabled);
        public static readonly PropertyChangedEventArgs _canEditStaffEventArgs = ObservableHelper.CreateArgs<AddEditStaffViewModel>(x => x.CanEditStaff);
        private static PropertyChangedEventArgs currentViewModeChangeArgs = ObservableHelper.CreateArgs<AddEditStaffViewModel>(x => x.CurrentViewMode);
        private static PropertyChangedEventArgs currentStaffChangeArgs = ObservableHelper.CreateArgs<AddEditStaffViewModel>(x => x.CurrentStaff);
        public static readonly PropertyChangedEventArgs _emergencyContactsEventArgs = ObservableHelper.CreateArgs<AddEditStaffViewModel>(x => x.EmergencyContacts);
        public static readonly PropertyChangedEventArgs _selectedEmergencyContactEventArgs = ObservableHelper.CreateArgs<AddEditStaffViewModel>(x => x.SelectedEmergencyContact);
        public static readonly PropertyChangedEventArgs _employmentLengthDisplayEventArgs = ObservableHelper.CreateArgs<AddEditStaffViewModel>(x => x.EmploymentLengthDisplay);
        public static readonly PropertyChangedEventArgs _ageEventArgs = ObservableHelper.CreateArgs<AddEditStaffViewModel>(x => x.Age);
        public static readonly PropertyChangedEventArgs _passwordEventArgs = ObservableHelper.CreateArgs<AddEditStaffViewModel>(x => x.Password);
        public static readonly PropertyChangedEventArgs _imagesVmEventArgs = ObservableHelper.CreateArgs<AddEditStaffViewModel>(x => x.ImagesVM);
        public static readonly PropertyChangedEventArgs _documentsVMEventArgs = ObservableHelper.CreateArgs<AddEditStaffViewModel>(x => x.DocumentsVM);
        public static readonly PropertyChangedEventArgs _showRecentNotesEventArgs = ObservableHelper.CreateArgs<AddEditStaffViewModel>(x => x.ShowRecentNotes);
        public static readonly PropertyChangedEventArgs _recentNotesEventArgs = ObservableHelper.CreateArgs<AddEditStaffViewModel>(x => x.RecentNotes);
        public static readonly PropertyChangedEventArgs _signaturesVMEventArgs = ObservableHelper.CreateArgs<AddEditStaffViewModel>(x => x.SignaturesVM);
        public static readonly PropertyChangedEventArgs _showJobManagementCheckboxEventArgs = ObservableHelper.CreateArgs<AddEditStaffViewModel>(x => x.ShowJobManagementCheckbox);
        public static readonly PropertyChangedEventArgs _customFieldVMEventArgs = ObservableHelper.CreateArgs<AddEditStaffViewModel>(x => x.CustomFieldVM);
        public static readonly PropertyChangedEventArgs _securityVMEventArgs = ObservableHelper.CreateArgs<AddEditStaffViewModel>(x => x.SecurityVM);
        public static readonly PropertyChangedEventArgs _isUserSecurityEnabledEventArgs = ObservableHelper.CreateArgs<AddEditStaffViewModel>(x => x.IsUserSecurityEnabled);
        public static readonly PropertyChangedEventArgs _canEnableLoginForUserEventArgs = ObservableHelper.CreateArgs<AddEditStaffViewModel>(x => x.CanEnableLoginForUser);
        public static readonly PropertyChangedEventArgs _productLocationsEventArgs = InfObservableHelper.CreateArgs<AddEditStaffViewModel>(x => x.ProductLocations);
        public static readonly PropertyChangedEventArgs staffMemberBudgetVMEventArgs = InfObservableHelper.CreateArgs<AddEditStaffViewModel>(x => x.StaffMemberBudgetVM);
        // ---end--- Properties accessed through Reflection when assigning the changed args.

        #endregion

        #region Constructor

        static AddEditStaffViewModel()
        {
            // A rule delegate returns true when the value breaks the rule; the empty-code rule
            // shows this by returning true for an empty string. The finish date is checked only
            // when it is set: above GlobalConstants.MinimumDate and not equal to
            // GlobalConstants.MaximumDate, so an unset or open-ended finish never fails. Example:
            // start 1 March with finish 1 February breaks the rule, a finish equal to the start
            // also breaks it, and finish 2 March passes.
            finishDateValidRule = new SimpleRule("DataValue", "Finish Date must be greater than start date.",
                (Object domainObject) =>
                {
                    DataWrapper<DateTime> finishDate = (DataWrapper<DateTime>)domainObject;
                    AddEditStaffViewModel viewModel = finishDate.ParentViewModel as AddEditStaffViewModel;
                    if (viewModel.FinishDate.DataValue > GlobalConstants.MinimumDate && viewModel.FinishDate.DataValue != GlobalConstants.MaximumDate)
                    {
                        return finishDate.DataValue <= viewModel.StartDate.DataValue;
                    }
                    return false;
                });

            // Checked only while the wrapper is editable and holds a code. In Edit mode the code
            // is locked, so the service is not asked. An empty code reports only the empty-code
            // message. staffCodeEmptyRule is read when the lambda runs, not when it is built, so
            // it being assigned further down causes no problem.
            staffCodeUniqueRule = new SimpleRule("DataValue", "Staff Code must be unique.",
                (Object domainObject) =>
                {
                    DataWrapper<String> staffCode = (DataWrapper<String>)domainObject;
                    if (staffCode.IsEditable && !staffCodeEmptyRule.ValidateRule(staffCode))
                    {
                        AddEditStaffViewModel viewModel = staffCode.ParentViewModel as AddEditStaffViewModel;
                        return !viewModel.CurrentClientHelper.ClientStaff.IsStaffCodeUnique(staffCode.DataValue);
                    }
                    return false;
                });

            // Both null and "" break this rule. A code made only of spaces passes it.
            staffCodeEmptyRule = new SimpleRule("DataValue", "Staff Code cannot be empty.",
                (Object domainObject) =>
                {
                    DataWrapper<String> staffCode = (DataWrapper<String>)domainObject;
                    return string.IsNullOrEmpty(staffCode.DataValue);
                });
        }

        /// <summary>
        /// Each wrapper gets this view model as its parent and its own change args, so the rules
        /// can reach the view model and changes surface as this view model's property
        /// notifications.
        /// </summary>
        public AddEditStaffViewModel()
        {
            IsFloat = true;
            DisplayName = "Add Staff";

            // create datawrapper properties
            StaffCode = new DataWrapper<String>(this, _staffCodeChangeArgs);
            IsReadOnly = new DataWrapper<bool>(this, _isReadOnlyChangeArgs);
            IsPOSUser = new DataWrapper<bool>(this, _isPOSUserChangeArgs);
            IsJobManagementUser = new DataWrapper<bool>(this, _isJobManagementUserChangeArgs);
            DateOfBirth = new DataWrapper<DateTime>(this, _dateOfBirthChangeArgs);
            PreferredName = new DataWrapper<String>(this, _preferredNameChangeArgs);
            StartDate = new DataWrapper<DateTime>(this, _startDateChangeArgs);
            FinishDate = new DataWrapper<DateTime>(this, _finishDateChangeArgs);
            IsActive = new DataWrapper<bool>(this, _isActiveChangeArgs);
            HasUser = new DataWrapper<bool>(this, _hasUserChangeArgs);
            Position = new DataWrapper<String>(this, _positionChangeArgs);
            Department = new DataWrapper<Int32>(this, _departmentChangeArgs);
            DefaultLocation = new DataWrapper<Int32>(this, _defaultLocationChangeArgs);

            // This must come after every wrapper has been created, because the helper collects the
            // wrapper properties of this instance as they are at this moment.
            _cachedListOfDataWrappers = DataWrapperHelper.GetWrapperProperties<AddEditStaffViewModel>(this);

            // add rules to datawrappers
            _finishDate.AddRule(finishDateValidRule);
            // Both rules apply to the staff code's DataValue. The empty rule is added first, and
            // the uniqueness rule also calls it to skip the service lookup for an empty code.
            _staffCode.AddRule(staffCodeEmptyRule);
            _staffCode.AddRule(staffCodeUniqueRule);


            // initialize commands
            #region Save
            // save the staff member
            GridDataLoadedCommand = new SimpleCommand<object, object>(ExecuteGridDataLoadedCommand);
            // EditViewCommand is enabled only in Enquire while editing is allowed. SaveCommand is
            // always enabled, and its parameter decides whether the workspace closes after a
            // successful save.
            EditViewCommand = new SimpleCommand<object, object>(x => CanExecuteEditViewCommand, ExecuteEditViewCommand);
            SaveCommand = new SimpleCommand<object, object>(x => CanExecuteSaveCommand, ExecuteSaveCommand);
            #endregion

            #region Emergency Contacts
            // Emergency Contact commands
            AddStaffEmergencyContactCommand = new SimpleCommand<object, object>(x => CanExecuteAddStaffEmergencyContactCommand, ExecuteAddStaffEmergencyContactCommand);
            EditStaffEmergencyContactCommand = new SimpleCommand<object, object>(x => CanExecuteEditStaffEmergencyContactCommand, ExecuteEditStaffEmergencyContactCommand);
            ViewStaffEmergencyContactCommand = new SimpleCommand<object, object>(x => CanExecuteViewStaffEmergencyContactCommand, ExecuteViewStaffEmergencyContactCommand);
            // Delete, cancel and the navigation commands ignore their command parameter.
            DeleteStaffEmergencyContactCommand = new SimpleCommand<object, object>(x => CanExecuteDeleteStaffEmergencyContactCommand, x => ExecuteDeleteStaffEmergencyContactCommand());
            #endregion

            CancelCommand = new SimpleCommand<object, object>(x => CanExecuteCancelCommand, x => ExecuteCancelCommand());


            // The four navigation commands step through the result list of the staff search
            // workspace. Each one is enabled only while that workspace is active and the view is
            // not in Add mode.
            NextEntityCommand = new SimpleCommand<object, object>(x => CanExecuteNextEntityCommand, x => ExecuteNextEntityCommand());
            LastEntityCommand = new SimpleCommand<object, object>(x => CanExecuteLastEntityCommand, x => ExecuteLastEntityCommand());
            FirstEntityCommand = new SimpleCommand<object, object>(x => CanExecuteFirstEntityCommand, x => ExecuteFirstEntityCommand());
            PreviousEntityCommand = new SimpleCommand<object, object>(x => CanExecutePreviousEntityCommand, x => ExecutePreviousEntityCommand());
        }
        #endregion

        #region ICanSupportSettings Properties
        /// <summary>
        /// The only wrapper that Edit mode explicitly makes editable after the helper has set every
        /// wrapper's mode.
        /// </summary>
        public DataWrapper<Int32> DefaultLocation
        {
            get { return _defaultLocation; }
            private set
            {
                if (_defaultLocation == value)
                    return;
                _defaultLocation = value;
                NotifyPropertyChanged(_defaultLocationChangeArgs);
            }
        }

        [DataMember]
        public virtual ICollectionView EmergencyContactCollectionView
        {
            get { return _emrgencyContactCollectionView; }
            set
            {
                // Don't fire off the property changed event for nothing.
                if (_emrgencyContactCollectionView == value)
                    return;
                _emrgencyContactCollectionView = value;
                NotifyPropertyChanged(_emrgencyContactCollectionViewEventArgs);
            }
        }

        public bool SettingsEnabled
        {
            get
            {
                return _settingsEnabled;
            }
            set
            {
                if (_settingsEnabled == value)
                    return;

                _settingsEnabled = value;
                NotifyPropertyChanged(_settingsEnabledEventArgs);
            }
        }

        /// <summary>
        /// Holds the inverse of the last Staff.EditingMessage received, and gates EditViewCommand.
        /// </summary>
        public bool CanEditStaff
        {
            get
            {
                return _canEditStaff;
            }
            set
            {
                if (_canEditStaff == value)
                    return;

                _canEditStaff = value;
                NotifyPropertyChanged(_canEditStaffEventArgs);
            }
        }

        public byte[] ColumnDefs
        {
            get { return _columnDefs; }
            set
            {
                _columnDefs = value;
            }
        }
        #endregion

        #region ViewModel Properties

        /// <summary>
        /// View Mode we are in.
        /// </summary>
        public override ViewMode CurrentViewMode
        {
            get { return _currentViewMode; }
            set
            {
                // The value is stored without an equality check. Setting the same mode again
                // repeats every child update, and in Edit mode calls BeginEdit again.
                _currentViewMode = value;

                // Only ever set to true here. Switching away from Add does not clear it.
                if (_currentViewMode == ViewMode.Add)
                    _isNewStaff = true;

                // passes on to PartyDetailsViewModel
                PartyDetailVM.CurrentViewMode = _currentViewMode;

                // Pass on the view mode.
                NotesVM.CurrentViewMode = _currentViewMode;
                ImagesVM.CurrentViewMode = _currentViewMode;
                DocumentsVM.CurrentViewMode = _currentViewMode;
                NotesVM.StandardNoteVM.CurrentViewMode = _currentViewMode;
                SignaturesVM.CurrentViewMode = _currentViewMode;
                CustomFieldVM.CurrentViewMode = _currentViewMode;

                switch (_currentViewMode)
                {
                    case ViewMode.Add:
                        DisplayName = "Add Staff";
                        // Add mode keeps a fixed title because no code or name exists yet.
                        DataWrapperHelper.SetMode(CachedListOfDataWrappers, _currentViewMode);
                        break;
                    case ViewMode.Edit:
                        SetDisplayName("Edit");
                        // Starts the edit transaction on every cached wrapper through OnBeginEdit
                        // before their mode changes. A later CancelEdit can then return to the
                        // values held at this point.
                        this.BeginEdit();
                        DataWrapperHelper.SetMode(CachedListOfDataWrappers, _currentViewMode);

                        // The staff code cannot be changed on an existing member. With IsEditable
                        // false, the uniqueness rule stops querying the service for it.
                        _staffCode.IsEditable = false;
                        _defaultLocation.IsEditable = true;
                        break;
                    case ViewMode.Enquire:
                        SetDisplayName("Enquire");
                        DataWrapperHelper.SetMode(CachedListOfDataWrappers, _currentViewMode);
                        break;
                }
                // Wire the staff code change handler only once.
                _staffCode.PropertyChanged -= _staffCode_PropertyChanged;
                _staffCode.PropertyChanged += _staffCode_PropertyChanged;

                NotifyPropertyChanged(currentViewModeChangeArgs);
            }
        }

        /// <summary>
        /// Gets or sets the current user
        /// </summary>
        public DOStaffMember CurrentStaff
        {
            get
            {
                return _currentStaff;
            }
            set
            {
                // The wrappers are filled before the title is refreshed, so SetDisplayName sees
                // the newly loaded names and code. There is no equality check, so assigning the
                // same member reloads everything. In Add mode the fixed title is kept.
                _currentStaff = value;
                ConvertDataModelToViewModel();

                if (_currentViewMode == ViewMode.Edit)
                    SetDisplayName("Edit");
                else if (_currentViewMode == ViewMode.Enquire)
                    SetDisplayName("Enquire");

                NotifyPropertyChanged(currentStaffChangeArgs);
            }
        }

        public ObservableCollectionWrapper<DOStaffEmergencyContact> EmergencyContacts
        {
            get
            {
                // Built from the member's contact list the first time it is read once a member
                // exists. It stays null while no member is assigned.
                if (_emergencyContacts == null && CurrentStaff != null)
                {
                    EmergencyContacts = new ObservableCollectionWrapper<DOStaffEmergencyContact>(_currentStaff.EmergencyContacts);
                }
                return _emergencyContacts;
            }
            set
            {
                _emergencyContacts = value;
                NotifyPropertyChanged(_emergencyContactsEventArgs);

                // The handler is detached from the previous view before the view is replaced, so
                // an old view can no longer change SelectedEmergencyContact.
                if (EmergencyContactCollectionView != null)
                {
                    EmergencyContactCollectionView.CurrentChanged -= EmergencyContactCollectionView_CurrentChanged;
                }

                // GetDefaultView returns the shared default view of that collection, so controls
                // bound directly to EmergencyContacts see the same current item and filter.
                EmergencyContactCollectionView = CollectionViewSource.GetDefaultView(_emergencyContacts);
                EmergencyContactCollectionView.CurrentChanged += EmergencyContactCollectionView_CurrentChanged;
                // Moving to position 0 raises CurrentChanged, which selects the first contact when
                // the list has one.
                EmergencyContactCollectionView.MoveCurrentToPosition(0);

                // With an empty list, nothing is selected and no filter is attached, so any
                // previous selection stays as it was.
                if (_emergencyContacts != null && _emergencyContacts.Count > 0)
                {
                    SelectedEmergencyContact = EmergencyContacts[0];
                    // must add the filter after the currentitem has been set,
                    // and within the if statement so we don't get exceptions when no items due to the filter.
                    EmergencyContactCollectionView.Filter = (item) =>
                    {
                        return !((DOStaffEmergencyContact)item).IsDeleted;
                    };
                }
            }
        }

        public DOStaffEmergencyContact SelectedEmergencyContact
        {
            get
            {
                return _selectedEmergencyContact;
            }
            set
            {
                if (_selectedEmergencyContact == value)
                    return;

                _selectedEmergencyContact = value;
                NotifyPropertyChanged(_selectedEmergencyContactEventArgs);
            }
        }

        /// <summary>
        /// Gets and Sets the StaffCode
        /// Use the DataWrapper to encapsulate logic that was both on the
        /// view and here, so we can reuse the validation logic.
        /// </summary>
        public DataWrapper<string> StaffCode
        {
            get { return _staffCode; }
            private set
            {
                if (_staffCode == value)
                    return;
                _staffCode = value;
                NotifyPropertyChanged(_staffCodeChangeArgs);
            }
        }

        /// <summary>
        /// Runs for any property change raised by the staff code wrapper. It keeps the security
        /// view model's code in step and asks user lists to reload through an asynchronous mediator
        /// message. It also re-raises CanEnableLoginForUser, because for a new member that flag
        /// depends on the code not being blank. Reading SecurityVM here creates it if it does not
        /// exist yet.
        /// </summary>
        void _staffCode_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            SecurityVM.CurrentStaffCode = StaffCode.DataValue;
            Mediator.Instance.NotifyColleaguesAsync<bool>("Security.RefreshUsersMessage", true);
            NotifyPropertyChanged(_canEnableLoginForUserEventArgs);
        }

        /// <summary>
        /// Gets or sets whether the staff member is readonly.
        /// </summary>
        public DataWrapper<bool> IsReadOnly
        {
            get { return _isReadOnly; }
            private set
            {
                if (_isReadOnly == value)
                    return;
                _isReadOnly = value;
                NotifyPropertyChanged(_isReadOnlyChangeArgs);
            }
        }

        /// <summary>
        /// Gets or sets whether the staff member is a pos user.
        /// </summary>
        public DataWrapper<bool> IsPOSUser
        {
            get { return _isPOSUser; }
            private set
            {
                if (_isPOSUser == value)
                    return;
                _isPOSUser = value;
                NotifyPropertyChanged(_isPOSUserChangeArgs);

                // Removing before adding leaves exactly one subscription on this wrapper instance.
                _isPOSUser.PropertyChanged -= _isPOSUser_PropertyChanged;
                _isPOSUser.PropertyChanged += _isPOSUser_PropertyChanged;
            }
        }

        /// <summary>
        /// POS and Job Management are mutually exclusive, so ticking POS clears Job Management.
        /// Clearing it raises the Job Management handler, which does nothing because its value is
        /// now false, so the pair cannot loop. Example: POS false and JM true, then the user ticks
        /// POS, and JM becomes false.
        /// </summary>
        void _isPOSUser_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (_isPOSUser.DataValue)
            {
                _isJobManagementUser.DataValue = false;
            }
        }

        /// <summary>
        /// Gets or sets whether the staff member is a Job Management user.
        /// </summary>
        public DataWrapper<bool> IsJobManagementUser
        {
            get { return _isJobManagementUser; }
            private set
            {
                if (_isJobManagementUser == value)
                    return;
                _isJobManagementUser = value;
                NotifyPropertyChanged(_isJobManagementUserChangeArgs);

                _isJobManagementUser.PropertyChanged -= _isJobManagementUser_PropertyChanged;
                _isJobManagementUser.PropertyChanged += _isJobManagementUser_PropertyChanged;
            }
        }

        /// <summary>
        /// The mirror of the POS handler: ticking Job Management clears POS, and that change raises
        /// the POS handler, which stops because POS is now false.
        /// </summary>
        void _isJobManagementUser_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (_isJobManagementUser.DataValue)
            {
                _isPOSUser.DataValue = false;
            }
        }

        /// <summary>
        /// Gets or sets the staff members start date.
        /// </summary>
        public DataWrapper<DateTime> StartDate
        {
            get { return _startDate; }
            private set
            {
                if (_startDate == value)
                    return;
                _startDate = value;
                NotifyPropertyChanged(_startDateChangeArgs);

                // Wires up the changed event.
                _startDate.PropertyChanged -= _startDate_PropertyChanged;
                _startDate.PropertyChanged += _startDate_PropertyChanged;
            }
        }

        /// <summary>
        /// A start date later than now shows a warning and the not-yet-started text instead of a
        /// length. Otherwise the length runs from the start to the finish date when one is set, or
        /// to now. The text joins three separate DateDifference results, for years, months and
        /// days.
        /// </summary>
        void _startDate_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (_startDate.DataValue > DateTime.Now)
            {
                _messageBoxService.ShowWarning("A Start Date has been entered which is in advance of today's date.");
                EmploymentLengthDisplay = "Not yet started.";
            }
            else
            {
                DateTime toDate;

                // MaximumDate marks an open-ended finish, the same value the finish-date rule
                // ignores. In that case the length is measured up to today.
                if (_finishDate.DataValue < GlobalConstants.MaximumDate)
                {
                    toDate = _finishDate.DataValue;
                }
                else
                {
                    toDate = DateTime.Now;
                }

                this.EmploymentLengthDisplay = string.Format("{0} years, {1} months, {2} days",
                                GlobalFunctions.DateDifference(_startDate.DataValue, toDate, DateIntervalType.Year),
                                GlobalFunctions.DateDifference(_startDate.DataValue, toDate, DateIntervalType.Month),
                                GlobalFunctions.DateDifference(_startDate.DataValue, toDate, DateIntervalType.Day));
            }
        }

        /// <summary>
        /// Gets or sets the staff members employment length.
        /// </summary>
        public string EmploymentLengthDisplay
        {
            get { return _employmentLengthDisplay; }
            set
            {
                if (_employmentLengthDisplay == value)
                    return;
                _employmentLengthDisplay = value;
                NotifyPropertyChanged(_employmentLengthDisplayEventArgs);
            }
        }

        /// <summary>
        /// Gets or sets the staff members finish date.
        /// </summary>
        public DataWrapper<DateTime> FinishDate
        {
            get { return _finishDate; }
            private set
            {
                if (_finishDate == value)
                    return;
                _finishDate = value;
                NotifyPropertyChanged(_finishDateChangeArgs);
            }
        }

        /// <summary>
        /// Gets or sets whether the staff member is Active.
        /// </summary>
        /// <returns></returns>
        public DataWrapper<bool> IsActive
        {
            get { return _isActive; }
            private set
            {
                if (_isActive == value)
                    return;
                _isActive = value;
                NotifyPropertyChanged(_isActiveChangeArgs);
            }
        }

        /// <summary>
        /// Gets or sets the staff members preferred name.
        /// </summary>
        public DataWrapper<string> PreferredName
        {
            get { return _preferredName; }
            private set
            {
                if (_preferredName == value)
                    return;
                _preferredName = value;
                NotifyPropertyChanged(_preferredNameChangeArgs);
            }
        }

        /// <summary>
        /// Gets and sets the date of birth.
        /// </summary>
        public DataWrapper<DateTime> DateOfBirth
        {
            get { return _dateOfBirth; }
            private set
            {
                if (_dateOfBirth == value)
                    return;
                _dateOfBirth = value;
                NotifyPropertyChanged(_dateOfBirthChangeArgs);

                // Wires up the changed event.
                _dateOfBirth.PropertyChanged -= _dateOfBirth_PropertyChanged;
                _dateOfBirth.PropertyChanged += _dateOfBirth_PropertyChanged;
            }
        }

        /// <summary>
        /// There are three cases. A future date warns and puts an invalid text in Age. MinimumDate
        /// counts as no date and clears Age. Any other date gives an age measured against now, with
        /// an extra warning when the year difference is 10 or less. Example: a year difference of 8
        /// shows the check warning and still fills Age, while 30 fills it with no warning.
        /// </summary>
        void _dateOfBirth_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (_dateOfBirth.DataValue > DateTime.Now)
            {
                _messageBoxService.ShowWarning("The entered Date of Birth is not possible.");
                Age = "Invalid date of birth";
            }
            else
                if (_dateOfBirth.DataValue != GlobalConstants.MinimumDate)
                {
                    if (GlobalFunctions.DateDifference(_dateOfBirth.DataValue, DateTime.Now, DateIntervalType.Year) <= 10)
                    {
                        _messageBoxService.ShowWarning("Please check the entered Date of Birth.");
                    }

                    this.Age = string.Format("{0} years, {1} months, {2} days",
                                             GlobalFunctions.DateDifference(_dateOfBirth.DataValue, DateTime.Now, DateIntervalType.Year),
                                             GlobalFunctions.DateDifference(_dateOfBirth.DataValue, DateTime.Now, DateIntervalType.Month),
                                             GlobalFunctions.DateDifference(_dateOfBirth.DataValue, DateTime.Now, DateIntervalType.Day));
                }
                else
                {
                    this.Age = string.Empty;
                }
        }

        /// <summary>
        /// Gets or sets the staff members age.
        /// </summary>
        public string Age
        {
            get { return _age; }
            set
            {
                if (_age == value)
                    return;
                _age = value;
                NotifyPropertyChanged(_ageEventArgs);
            }
        }

        /// <summary>
        /// Gets and sets if the staff member has a user.
        /// </summary>
        public DataWrapper<bool> HasUser
        {
            get { return _hasUser; }
            private set
            {
                if (_hasUser == value)
                    return;
                _hasUser = value;
                // IsUserSecurityEnabled is computed from HasUser. Password and PasswordConfirm are
                // re-raised with it, so bindings read all three again when the wrapper object is
                // replaced.
                NotifyPropertyChanged(_hasUserChangeArgs);
                NotifyPropertyChanged(_passwordEventArgs);
                NotifyPropertyChanged(_passwordConfirmChangeArgs);
                NotifyPropertyChanged(_isUserSecurityEnabledEventArgs);

                _hasUser.PropertyChanged -= _hasUser_PropertyChanged;
                _hasUser.PropertyChanged += _hasUser_PropertyChanged;
            }
        }

        /// <summary>
        /// Runs on every change of the HasUser wrapper and re-raises the same three notifications.
        /// The prompt appears only while a member is still being added and a login has just been
        /// switched on, because IsUserSecurityEnabled needs Add or Edit mode and HasUser true.
        /// Switching the login off, or any change in Enquire, only sends the notifications.
        /// </summary>
        void _hasUser_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            NotifyPropertyChanged(_passwordEventArgs);
            NotifyPropertyChanged(_passwordConfirmChangeArgs);
            NotifyPropertyChanged(_isUserSecurityEnabledEventArgs);

            if (IsUserSecurityEnabled && CurrentViewMode != ViewMode.Enquire && _isNewStaff)
            {
                // Answering No flips HasUser back. That change enters this handler again with
                // HasUser false, so IsUserSecurityEnabled is false and no second prompt appears.
                if (_messageBoxService.ShowYesNo(string.Format("This action will result in the staff member being saved immediately.{0}Continue?", Environment.NewLine), CustomDialogIcons.Question) == CustomDialogResults.Yes)
                {
                    // If the member's user has no password, the password editor opens. If the
                    // password is still blank afterwards, nothing is saved and HasUser stays
                    // switched on.
                    if (string.IsNullOrWhiteSpace(CurrentStaff.User.Password))
                    {
                        SecurityVM.EditPasswordCommand.Execute(true);
                    }

                    if (!string.IsNullOrWhiteSpace(CurrentStaff.User.Password))
                    {
                        // False saves without closing the workspace. _isNewStaff is cleared before
                        // the reload below, whose wrapper updates run this handler again; with the
                        // flag cleared, no second prompt appears. SaveStaff releases the lock, so
                        // a new one is requested before switching to Edit.
                        SaveCommand.Execute(false);
                        _isNewStaff = false;
                        //save the new staff, get the updated model from DB and switch to edit mode.
                        using (new WaitCursor())
                        {
                            if (CurrentStaff != null && CurrentClientHelper.ClientAudit.AcquireLockByType2(typeof(DOStaffMember).FullName, CurrentStaff.StaffCode, false, true))
                            {
                                Mediator.Instance.NotifyColleagues<bool>("Staff.EditingMessage", true);
                                // The member is reloaded by staff code and only then switched to
                                // Edit. The edit transaction therefore starts on the saved values,
                                // and the tab title follows Edit mode.
                                CurrentStaff = CurrentClientHelper.ClientStaff.GetStaffMemberByCode(CurrentStaff.StaffCode);
                                CurrentViewMode = ViewMode.Edit;
                            }
                        }

                        // The security view model is pointed at the saved member and told to
                        // reload its users, and then the permissions editor opens for the new
                        // login.
                        SecurityVM.SelectedStaff = _currentStaff;
                        Mediator.Instance.NotifyColleaguesAsync<bool>("Security.RefreshUsersMessage", true);
                        SecurityVM.EditUserPermissionsCommand.Execute(true);
                        return;
                    }
                }
                else
                    HasUser.DataValue = !HasUser.DataValue;
            }
        }

        /// <summary>
        /// Gets or sets the current staff members Phosition.
        /// </summary>
        public DataWrapper<String> Position
        {
            get { return _position; }
            private set
            {
                if (_position == value)
                    return;
                _position = value;
                NotifyPropertyChanged(_positionChangeArgs);
            }
        }
        /// <summary>
        /// Gets or sets the users password.
        /// </summary>
        public string Password
        {
            // Changing the password also re-raises PasswordConfirm, so both boxes are re-read
            // together.
            get { return _password; }
            set
            {
                if (_password == value)
                    return;
                _password = value;
                NotifyPropertyChanged(_passwordEventArgs);
                NotifyPropertyChanged(_passwordConfirmChangeArgs);
            }
        }

        /// <summary>
        /// Gets or sets the users confirm password.
        /// </summary>
        public DataWrapper<String> PasswordConfirm
        {
            get { return _passwordConfirm; }
            private set
            {
                if (_passwordConfirm == value)
                    return;
                _passwordConfirm = value;
                NotifyPropertyChanged(_passwordConfirmChangeArgs);
                NotifyPropertyChanged(_passwordEventArgs);
            }
        }

        /// <summary>
        /// Gets or sets the view model for the party details user control
        /// </summary>
        public PartyDetailsViewModel PartyDetailVM
        {
            get
            {
                // Created on first read, so this getter never returns null.
                if (_partyDetailsViewModel == null)
                    _partyDetailsViewModel = new PartyDetailsViewModel();
                return _partyDetailsViewModel;
            }
            set
            {
                if (object.ReferenceEquals(_partyDetailsViewModel, value))
                    return;
                _partyDetailsViewModel = value;
                NotifyPropertyChanged(_partyDetailsViewModelEventArgs);
            }
        }

        public IEnumerable<DataWrapperBase> CachedListOfDataWrappers
        {
            get { return _cachedListOfDataWrappers; }
        }

        /// <summary>
        /// Gets or sets the notes view model.
        /// </summary>
        public NoteViewModel NotesVM
        {
            get
            {
                if (_notesViewModel == null)
                {
                    // Built for the current member's ID, so a different member needs a fresh
                    // instance. ConvertDataModelToViewModel sets this property to null right
                    // before reading it to force that.
                    _notesViewModel = new NoteViewModel(_currentStaff.StaffMemberID, InfusionEntity.Staff);
                }
                return _notesViewModel;
            }
            set
            {
                if (_notesViewModel == value)
                    return;
                _notesViewModel = value;
                NotifyPropertyChanged(_notesViewModelEventArgs);
            }
        }

        public List<DOLookupExternal> Departments
        {
            get
            {
                if (_departments == null)
                {
                    // Staff departments come from the cached lookup. Assigning through the
                    // property raises the change notification, so bound lists refresh after a
                    // reload triggered by the departments-changed message.
                    Departments = CurrentClientHelper.ClientLookup.GetLookupExternalsCached(LookupExternal.StaffDepartments, false);
                }
                return _departments;
            }
            set
            {
                if (_departments == value)
                    return;
                _departments = value;
                NotifyPropertyChanged(_departmentsEventArgs);
            }
        }


        /// <summary>
        /// Gets or sets the staff members department.
        /// </summary>
        public DataWrapper<Int32> Department
        {
            get
            {
                // An ID of 0 counts as no department, and the getter replaces it with the first
                // department when the list has one. Example: DepartmentID 0, with a first lookup
                // whose LookupID is 7, reads back as 7. From then on 7 is also what
                // ConvertViewModelToDataModel copies into the member. With an empty list it stays
                // 0.
                if (_department.DataValue == 0)
                {
                    if (Departments.Count > 0)
                    {
                        _department.DataValue = Departments[0].LookupID;
                    }
                }
                return _department;
            }
            private set
            {
                if (_department == value)
                    return;
                _department = value;
                NotifyPropertyChanged(_departmentChangeArgs);
            }
        }

        public ImagesViewModel ImagesVM
        {
            get
            {

                if (_imagesVm == null)
                {
                    // Created for the staff entity type. The thumbnails themselves are filled by
                    // ConvertDataModelToViewModel.
                    _imagesVm = new ImagesViewModel(InfusionEntity.Staff);
                }
                return _imagesVm;
            }
            set
            {
                if (_imagesVm == value)
                    return;
                _imagesVm = value;
                NotifyPropertyChanged(_imagesVmEventArgs);
            }
        }

        public DocumentsViewModel DocumentsVM
        {
            get
            {

                if (_documentsVM == null)
                {
                    // Created for the staff entity type. The documents are filled by
                    // ConvertDataModelToViewModel and copied back to the member on save.
                    _documentsVM = new DocumentsViewModel(InfusionEntity.Staff);
                }
                return _documentsVM;
            }
            set
            {
                if (_documentsVM == value)
                    return;
                _documentsVM = value;
                NotifyPropertyChanged(_documentsVMEventArgs);
            }
        }

        public bool ShowRecentNotes
        {
            get
            {
                return _showRecentNotes;
            }
            set
            {
                if (_showRecentNotes == value)
                    return;
                _showRecentNotes = value;
                NotifyPropertyChanged(_showRecentNotesEventArgs);
            }
        }

        public ObservableCollectionWrapper<DONoteValue> RecentNotes
        {
            get
            {
                // Picks the single most recently updated note. Because the comparison is >=, a
                // later note in the list wins a tie. Example: notes updated on 1 May, 3 May and 3
                // May give the third one. A new one-item collection is built on each read, and
                // ShowRecentNotes follows whether a note was found.
                if (NotesVM != null && NotesVM.Notes != null)
                {
                    DONoteValue noteValue = null;

                    DateTime updateDate = GlobalConstants.MinimumDate;
                    foreach (var item in NotesVM.Notes)
                    {
                        if (item.UpdatedDate >= updateDate)
                        {
                            updateDate = item.UpdatedDate;
                            noteValue = item;
                        }
                    }

                    if (noteValue != null)
                    {
                        _recentNotes = new ObservableCollectionWrapper<DONoteValue>(new List<DONoteValue> { noteValue });
                        ShowRecentNotes = true;
                    }
                    else
                    {
                        ShowRecentNotes = false;
                    }
                }
                else
                    ShowRecentNotes = false;

                return _recentNotes;
            }
            set
            {
                // Setting this property, even to null, raises the change notification so bindings
                // read the getter again. MoveSelectEntity does this after loading another member.
                _recentNotes = value;
                NotifyPropertyChanged(_recentNotesEventArgs);
            }
        }

        [DataMember]
        public virtual SignaturesViewModel SignaturesVM
        {
            get
            {
                if (_signaturesVM == null)
                {
                    SignaturesVM = new SignaturesViewModel(InfusionEntity.Staff);
                }
                return _signaturesVM;
            }
            set
            {
                // Don't fire off the property changed event for nothing.
                if (_signaturesVM == value)
                    return;

                _signaturesVM = value;
                NotifyPropertyChanged(_signaturesVMEventArgs);
            }
        }

        [DataMember]
        public virtual Boolean ShowJobManagementCheckbox
        {
            // Needs both the Job Management module and at least one licensed Job Management user.
            // A licence count of 0 hides the checkbox.
            get
            {
                //Show only if Job management module is loaded & job Man users purchased
                if (CurrentUserSession.HasModuleJobManagement == true && CurrentUserSession.Licence.JobManUsers > 0)
                    return true;
                else
                    return false;
            }
        }

        public EntityCustomFieldViewModel CustomFieldVM
        {
            get
            {
                if (_customFieldVM == null)
                {
                    CustomFieldVM = new EntityCustomFieldViewModel(InfusionEntity.Staff);
                }
                return _customFieldVM;
            }
            set
            {
                if (_customFieldVM == value)
                    return;
                _customFieldVM = value;
                NotifyPropertyChanged(_customFieldVMEventArgs);
            }
        }

        public UserManagementViewModel SecurityVM
        {
            get
            {
                // Built once per instance with the current member as its only and selected staff
                // entry, and users are then refreshed by an asynchronous mediator message.
                // ExecuteEditViewCommand sets this property to null so it is rebuilt for the
                // reloaded member.
                if (_securityVM == null)
                {
                    _securityVM = new UserManagementViewModel(true);
                    SecurityVM.StaffMembers.Add(_currentStaff);
                    SecurityVM.SelectedStaff = _currentStaff;

                    Mediator.Instance.NotifyColleaguesAsync<bool>("Security.RefreshUsersMessage", true);
                }

                return _securityVM;
            }
            set
            {
                if (_securityVM == value)
                    return;

                _securityVM = value;
                NotifyPropertyChanged(_securityVMEventArgs);
            }
        }

        public bool IsUserSecurityEnabled
        {
            get
            {
                // True only in Add or Edit mode with the login switched on. Enquire always gives
                // false.
                var correctViewMode = this.CurrentViewMode == ViewMode.Add || this.CurrentViewMode == ViewMode.Edit;
                return correctViewMode && this.HasUser.DataValue;
            }
        }

        public bool CanEnableLoginForUser
        {
            get
            {
                // Recomputed on every read. A login can be enabled when HasUser is editable, and
                // for a new member only once a staff code has been entered, because the code
                // becomes the username in ConvertViewModelToDataModel. Example: new member with an
                // empty code gives false, and with code JS01 gives true.
                _canEnableLoginForUser = HasUser.IsEditable;
                if (_canEnableLoginForUser && _isNewStaff)
                {
                    _canEnableLoginForUser = !string.IsNullOrWhiteSpace(StaffCode.DataValue);
                }
                return _canEnableLoginForUser;
            }
            set
            {
                if (_canEnableLoginForUser == value)
                    return;
                _canEnableLoginForUser = value;
                NotifyPropertyChanged(_canEnableLoginForUserEventArgs);

            }
        }

        [DataMember]
        public virtual ObservableCollection<DOProductLocation> ProductLocations
        {
            get
            {
                if (_productLocations == null)
                {
                    // Loaded from the product client on first read and kept for the life of this
                    // instance.
                    _productLocations = new ObservableCollection<DOProductLocation>(CurrentClientHelper.ClientProducts.GetProductLocations(false));
                }
                return _productLocations;
            }
            set
            {
                if (_productLocations == value)
                    return;
                _productLocations = value;
                NotifyPropertyChanged(_productLocationsEventArgs);
            }
        }

        public StaffMemberBudgetViewModel StaffMemberBudgetVM
        {
            get
            {
                InitializeStaffMemberBudgetVM();
                return _staffMemberBudgetVM;
            }
            set
            {
                if (_staffMemberBudgetVM == value)
                    return;
                _staffMemberBudgetVM = value;
                NotifyPropertyChanged(staffMemberBudgetVMEventArgs);
            }
        }

        /// <summary>
        /// Called on every read of StaffMemberBudgetVM but creates the budget view model only once.
        /// The property assignment sets the field first, so the later reads in this method come
        /// back here and return at once. The new view model takes the current member and mode as
        /// they are at creation, and is added to ChildVMs.
        /// </summary>
        private void InitializeStaffMemberBudgetVM()
        {
            if (_staffMemberBudgetVM == null)
            {
                StaffMemberBudgetVM = new StaffMemberBudgetViewModel();
                StaffMemberBudgetVM.DisplayName = "Staff Sales Budget";
                StaffMemberBudgetVM.CurrentStaffMember = CurrentStaff;
                StaffMemberBudgetVM.CurrentViewMode = CurrentViewMode;
                ChildVMs.Add(StaffMemberBudgetVM);
            }
        }

        /// <summary>
        /// Shared by add, edit and view of emergency contacts. In Add mode, a contact is created
        /// for this member through the staff client before the dialog, and it joins
        /// EmergencyContacts only if the dialog is confirmed. Edit and view work on the contact
        /// detail of SelectedEmergencyContact. The dialog view model is disposed in every case,
        /// even if showing the dialog throws.
        /// </summary>
        private void ManageStaffEmergencyContact(ViewMode viewMode)
        {
            var emergencyContact = SelectedEmergencyContact;
            if (viewMode == ViewMode.Add)
            {
                emergencyContact = CurrentClientHelper.ClientStaff.CreateStaffEmergencyContact(_currentStaff.StaffMemberID);
            }

            var manageStaffEmergencyContactVM = new ManageStaffEmergencyContactViewModel();

            try
            {
                manageStaffEmergencyContactVM.CurrentContactDetail = emergencyContact.ContactDetail;
                manageStaffEmergencyContactVM.CurrentViewMode = viewMode;
                // The edit starts before the dialog opens, so CancelEdit can undo whatever was
                // changed in it.
                manageStaffEmergencyContactVM.BeginEdit();

                var result = _uiVisualizerService.ShowDialog("Common.GenericWindow", manageStaffEmergencyContactVM);
                // ShowDialog returns a nullable bool, and both null and false are treated as
                // cancel.
                if (result != null && result == true)
                {
                    manageStaffEmergencyContactVM.EndEdit();

                    if (viewMode == ViewMode.Add)
                    {
                        EmergencyContacts.Add(emergencyContact);
                    }

                    // A confirmed dialog marks the contact dirty in every mode, and the contact
                    // becomes the selection.
                    emergencyContact.IsDirty = true;

                    SelectedEmergencyContact = emergencyContact;
                }
                else
                {
                    manageStaffEmergencyContactVM.CancelEdit();
                }
            }
            finally
            {
                manageStaffEmergencyContactVM.Dispose();
            }
        }

        #endregion

        #region ViewModel Methods
        /// <summary>
        /// Converts the ViewModel Properties in to the DO Model.
        /// </summary>
        private void ConvertViewModelToDataModel()
        {
            // transfer from the PartyDetails ViewModel to the current staff member PartyDetail DOModel object.
            PartyDetailVM.TranslateViewModelToDOPartyDetail();

            // PartyDetailVM first writes its wrappers into CurrentPartyDetail. That object becomes
            // the member's ContactDetail, so the preferred name, date of birth and position
            // written below go onto the same object.
            _currentStaff.ContactDetail = PartyDetailVM.CurrentPartyDetail;
            _currentStaff.StaffCode = _staffCode.DataValue;
            _currentStaff.IsReadOnly = _isReadOnly.DataValue;
            _currentStaff.IsPOSUser = _isPOSUser.DataValue;
            _currentStaff.IsJobManagementUser = _isJobManagementUser.DataValue;
            if (_dateOfBirth.IsDirty)
            {
                _currentStaff.ContactDetail.DateOfBirth = _dateOfBirth.DataValue;
            }
            _currentStaff.HasUser = _hasUser.DataValue;
            _currentStaff.ContactDetail.PreferredName = _preferredName.DataValue;
            _currentStaff.ContactDetail.DateOfBirth = _dateOfBirth.DataValue;
            _currentStaff.StartDate = _startDate.DataValue;
            _currentStaff.FinishDate = _finishDate.DataValue;
            // The login username is always the staff code.
            _currentStaff.User.Username = StaffCode.DataValue;
            _currentStaff.IsActive = _isActive.DataValue;
            // An inactive member cannot keep a login, so HasUser is cleared on both the model and
            // the wrapper. Clearing the wrapper raises the HasUser handler, which only sends
            // notifications because HasUser is now false.
            if (!_currentStaff.IsActive)
            {
                _currentStaff.HasUser = false;
                _hasUser.DataValue = false;
            }
            _currentStaff.ContactDetail.Position = _position.DataValue;
            _currentStaff.DepartmentID = _department.DataValue;
            // The notes collection is handed over as it is, while custom fields and documents are
            // copied into new lists.
            _currentStaff.Notes = NotesVM.Notes;
            _currentStaff.CustomFields = CustomFieldVM.CustomFields.ToList();
            _currentStaff.Documents = DocumentsVM.Documents.ToList();
        }

        /// <summary>
        /// Converts the DO Model Properties into the View Model.
        /// </summary>
        private void ConvertDataModelToViewModel()
        {
            // Party details go in first so the names are ready when the CurrentStaff setter builds
            // the title. The thumbnails are copied into a new collection for the images view
            // model.
            PartyDetailVM.CurrentPartyDetail = _currentStaff.ContactDetail;
            ImagesVM.Thumbnails = new ObservableCollection<DOResource>(_currentStaff.Thumbnails);
            // Null strings become empty strings, so the code, position and preferred name wrappers
            // never hold null.
            _staffCode.DataValue = string.IsNullOrEmpty(_currentStaff.StaffCode) ? string.Empty : _currentStaff.StaffCode;
            _isReadOnly.DataValue = _currentStaff.IsReadOnly;
            _isPOSUser.DataValue = _currentStaff.IsPOSUser;
            _isJobManagementUser.DataValue = _currentStaff.IsJobManagementUser;
            _dateOfBirth.DataValue = _currentStaff.ContactDetail.DateOfBirth;
            _startDate.DataValue = _currentStaff.StartDate;
            _finishDate.DataValue = _currentStaff.FinishDate;
            _isActive.DataValue = _currentStaff.IsActive;
            _position.DataValue = string.IsNullOrEmpty(_currentStaff.ContactDetail.Position) ? string.Empty : _currentStaff.ContactDetail.Position;
            _preferredName.DataValue = string.IsNullOrEmpty(_currentStaff.ContactDetail.PreferredName) ? string.Empty : _currentStaff.ContactDetail.PreferredName;
            _hasUser.DataValue = _currentStaff.HasUser;
            // The department goes in as stored, including 0, which the Department getter swaps for
            // the first department when read. A member with a UserID is then given a fixed
            // placeholder password that only shows a password exists.
            _department.DataValue = _currentStaff.DepartmentID;
            //Ensure Password Filled with dummy values for editing or viewing
            if (_currentStaff.UserID != 0)
            {
                //we want to display a stock password to indicate the user has a password.
                Password = "123456789123";
            }
            // Clearing the notes view model makes the next read build one for this member's ID, so
            // notes from the previously shown member are not carried over.
            NotesVM = null;
            NotesVM.Notes = new ObservableCollection<DONoteValue>(_currentStaff.Notes);
            NotesVM.CurrentViewMode = _currentViewMode;
            NotesVM.StandardNoteVM.CurrentViewMode = _currentViewMode;
            CustomFieldVM.CustomFields = new ObservableCollectionWrapper<DOCustomFieldValue>(_currentStaff.CustomFields.Cast<DOCustomFieldValue>().ToList());
            // Assigning a new collection rewires the collection view and selects the first
            // contact, if there is one.
            EmergencyContacts = new ObservableCollectionWrapper<DOStaffEmergencyContact>(_currentStaff.EmergencyContacts);
            SignaturesVM.Signatures = new ObservableCollection<DOResource>(_currentStaff.SignaturesRtf);
            DocumentsVM.Documents = new ObservableCollectionWrapper<DOResource>(_currentStaff.Documents);
        }

        /// <summary>
        /// Each edit step runs the base class first and then applies the same step to every cached
        /// wrapper, so the wrappers' own edit state follows the view model's.
        /// </summary>
        protected override void OnBeginEdit()
        {
            base.OnBeginEdit();
            DataWrapperHelper.SetBeginEdit(_cachedListOfDataWrappers);
        }
        protected override void OnEndEdit()
        {
            base.OnEndEdit();
            DataWrapperHelper.SetEndEdit(_cachedListOfDataWrappers);
        }
        protected override void OnCancelEdit()
        {
            base.OnCancelEdit();
            DataWrapperHelper.SetCancelEdit(_cachedListOfDataWrappers);
        }

        /// <summary>
        /// When the view is disposed in Edit mode, the lock is released and a false
        /// Staff.EditingMessage is sent, which sets CanEditStaff back to true in instances that
        /// receive it. The child view models are disposed after the base class.
        /// </summary>
        protected override void OnDispose()
        {
            if (CurrentViewMode == ViewMode.Edit)
            {
                CurrentClientHelper.ClientAudit.ReleaseLockByType2(typeof(DOStaffMember).FullName, CurrentStaff.StaffCode, CurrentUserSession.User.UserID);
                Mediator.Instance.NotifyColleagues<bool>("Staff.EditingMessage", false);
            }
            EmergencyContactCollectionView.CurrentChanged -= EmergencyContactCollectionView_CurrentChanged;
            base.OnDispose();
            PartyDetailVM.Dispose();
            CustomFieldVM.Dispose();
            DocumentsVM.Dispose();
            ImagesVM.Dispose();
            NotesVM.Dispose();
            SecurityVM.Dispose();
            SignaturesVM.Dispose();
        }

        /// <summary>
        /// Gets whether this View Model is Valid.
        /// </summary>
        public override bool IsValid
        {
            // Valid only when the base, the party details and every cached wrapper are valid. The
            // first failure returns straight away.
            get
            {
                if (!base.IsValid)
                    return false;

                if (PartyDetailVM != null && !PartyDetailVM.IsValid)
                    return false;

                return DataWrapperHelper.AllValid(_cachedListOfDataWrappers);

            }
        }

        /// <summary>
        /// Validate every single datawrapper.
        /// If invalid, show error as well
        /// </summary>
        private bool ValidateViewModel()
        {
            // IsValid is read first. The text listing broken rules from this view model's wrappers
            // and from the party detail wrappers is shown only when something failed.
            bool valid = this.IsValid;

            StringBuilder sb = new StringBuilder(@"Staff Member cannot be saved due to the following:")
                                            .AppendLine();

            CommonFunctions.CheckAllValid(_cachedListOfDataWrappers, ref sb);
            CommonFunctions.CheckAllValid(this.PartyDetailVM._cachedListOfDataWrappers, ref sb);
            
            if (!valid)
            {
                _messageBoxService.ShowInformation(sb.ToString());
            }

            return valid;
        }

        /// <summary>
        /// For code JS01 in Edit, StaffCode gives "JS01 - Edit Staff", and StaffName gives the
        /// first and last names followed by " - Edit Staff". Any other display type leaves
        /// DisplayName unchanged.
        /// </summary>
        private void SetDisplayName(string viewMode)
        {
            switch (CurrentUserSession.UserPreferenceContext.Staff_TabHeaderDisplayType)
            {
                case StaffDisplayType.StaffName:
                    DisplayName = string.Format("{1} {2} - {0} Staff", viewMode, PartyDetailVM.FirstName.DataValue, PartyDetailVM.LastName.DataValue);
                    break;
                case StaffDisplayType.StaffCode:
                    DisplayName = string.Format("{1} - {0} Staff", viewMode, StaffCode.DataValue);
                    break;
            }
        }

        /// <summary>
        /// In Enquire mode this only steps the search list and loads the member found there.
        /// Otherwise it saves first, and only if the save succeeds looks for the next member it can
        /// lock.
        /// </summary>
        private void MoveSelectEntity(EntityNavigation direction)
        {
            DOStaffResult staffMember = null;

            if (CurrentViewMode == ViewMode.Enquire)
            {
                // The active workspace is expected to be a SearchStaffViewModel; the navigation
                // commands are enabled only in that case.
                SearchStaffViewModel searchStaffVM = MainVM.WorkspacesCV.CurrentItem as SearchStaffViewModel;
                CommonFunctions.MoveEntity(direction, searchStaffVM.CollectionViewStaff);
                staffMember = searchStaffVM.CollectionViewStaff.CurrentItem as DOStaffResult;
                CurrentStaff = CurrentClientHelper.ClientStaff.GetStaffMember(staffMember.StaffMemberID);
                // Resetting RecentNotes makes the view read the newest note of the newly loaded
                // member.
                RecentNotes = null;
            }
            else
            {
                // False keeps the workspace open. The save also releases the current member's
                // lock.
                if (SaveStaff(false))
                {
                    SearchStaffViewModel searchStaffVM = MainVM.WorkspacesCV.CurrentItem as SearchStaffViewModel;
                    // The member the search list sits on before moving. The loop stops if it comes
                    // back to it.
                    DOStaffResult checkpointStaffMember = searchStaffVM.CollectionViewStaff.CurrentItem as DOStaffResult;

                    // Loop until a valid member has been found or until the staffmember matches the checkpoint.
                    do
                    {
                        CommonFunctions.MoveEntity(direction, searchStaffVM.CollectionViewStaff);
                        // After the first step, First turns into Next and Last into Previous, so
                        // the scan moves on from that end instead of jumping back to it. Example:
                        // Last on A, B, C with C locked moves to C, then to B, and B is loaded if
                        // it can be locked.
                        direction = direction == EntityNavigation.First ? EntityNavigation.Next : direction == EntityNavigation.Last ? EntityNavigation.Previous : direction;
                        staffMember = searchStaffVM.CollectionViewStaff.CurrentItem as DOStaffResult;
                    } while (staffMember != checkpointStaffMember
                             &&
                             !CurrentClientHelper.ClientAudit.AcquireLockByType2(typeof(DOStaffMember).FullName, staffMember.StaffCode, true, true)
                        );

                    // If we didn't find a valid result set stay on the current.
                    if (CurrentClientHelper.ClientAudit.AcquireLockByType2(typeof(DOStaffMember).FullName, staffMember.StaffCode, true, true))
                    {
                        // Reached when the lock request, repeated for the member the loop stopped
                        // on, succeeds. The HasUser handler is detached during the load so the new
                        // values cannot start the login prompt.
                        Mediator.Instance.NotifyColleagues<bool>("Staff.EditingMessage", true);
                        // Unwire the propertychanged event, so changing the current item doesn't open a "locked" messagebox.
                        _hasUser.PropertyChanged -= _hasUser_PropertyChanged;
                        CurrentStaff = CurrentClientHelper.ClientStaff.GetStaffMember(staffMember.StaffMemberID);
                        RecentNotes = null;
                        // Re-Wire the propertychanged event.
                        _hasUser.PropertyChanged += _hasUser_PropertyChanged;
                    }
                    else
                    {
                        // If no lock is gained, the search list goes back to the checkpoint and
                        // the view drops to Enquire, still showing the member that was just saved.
                        _messageBoxService.ShowInformation("All Staff Members were locked and could not be edited.");
                        searchStaffVM.CollectionViewStaff.MoveCurrentTo(checkpointStaffMember);
                        CurrentViewMode = ViewMode.Enquire;
                    }
                }
            }
        }
        #endregion

        #region Command Related Methods

        #region Save Command
        /// <summary>
        /// This is the default save command called from the back button.
        /// </summary>
        private bool CanExecuteSaveCommand
        {
            get
            {
                // Always enabled. Validation happens inside SaveStaff and can still stop the save.
                return true;
            }
        }
        public SimpleCommand<object, object> SaveCommand { get; private set; }
        private void ExecuteSaveCommand(object args)
        {
            SaveStaff(args);
        }

        /// <summary>
        /// Returns true only when the member was saved. Failed validation, a blank password or any
        /// exception returns false. A null or true args closes the workspace after saving, and
        /// false keeps it open for navigation and the login prompt.
        /// </summary>
        private bool SaveStaff(object args)
        {
            bool retVal = false;
            if (ValidateViewModel())
            {
                try
                {
                    // A login needs a password. If none is set, the password editor opens; if it
                    // is still blank afterwards, the save is abandoned, reported to the user and
                    // written to the audit log.
                    if (this.HasUser.DataValue && string.IsNullOrWhiteSpace(CurrentStaff.User.Password))
                    {
                        SecurityVM.EditPasswordCommand.Execute(true);
                    }

                    if (this.HasUser.DataValue && string.IsNullOrWhiteSpace(CurrentStaff.User.Password))
                    {
                        _messageBoxService.ShowInformation("Save cancelled.");
                        CurrentClientHelper.ClientAudit.LogEvent(EventLogEntryTypeInfusion.Information, EventCategory.Staff,
                            "Save cancelled", string.Format("Staff member {0} not saved due to blank password.", CurrentStaff.StaffCode));
                    }
                    else
                    {
                        // Wrap the remainder of the method in a wait cursor.
                        using (new WaitCursor())
                        {
                            // The wrappers are copied into the model and the edit transaction is
                            // committed before the member is sent to the service.
                            ConvertViewModelToDataModel();
                            base.EndEdit();
                            // need to clear the thumbs as we don't actually want to re save the blob!
                            _currentStaff.Thumbnails = null;
                            try
                            {
                                // Merges the staffmember with any changes done whilst editing (e.g adding an image.)
                                _currentStaff = CurrentClientHelper.ClientStaff.SaveStaffMember(_currentStaff);

                                // check budget
                                if (StaffMemberBudgetVM != null && StaffMemberBudgetVM.Budget != null)
                                {
                                    // The budget is saved after the member so it can carry the
                                    // member's ID, which a new member only has once
                                    // SaveStaffMember returns.
                                    StaffMemberBudgetVM.Budget.StaffMemberID = _currentStaff.StaffMemberID;
                                    CurrentClientHelper.ClientStaff.SaveStaffMemberBudget(StaffMemberBudgetVM.Budget);
                                }

                                // create a backgroundworker to save the logo, this opens up the staff members window immediately.
                                BackgroundWorker resourceUpdaterWorker = new BackgroundWorker();
                                // These lists and the ID are captured on the UI thread before the
                                // worker starts, so the background save works on fixed copies
                                // instead of reading view model collections later. Only signatures
                                // with OriginalData count as unsaved.
                                var thumbnailsToSave = ImagesVM.Thumbnails.ToList();
                                var savedStaffMemberID = _currentStaff.StaffMemberID;
                                var unsavedSignatures = SignaturesVM.Signatures.Where(s => s.OriginalData != null).ToList();
                                var signaturesToPurge = SignaturesVM.SignaturesToDelete.ToList();
                                resourceUpdaterWorker.DoWork += ((sender, e) =>
                                {
                                    CommonFunctions.SaveResources(thumbnailsToSave, savedStaffMemberID, CurrentClientHelper, false);
                                    CommonFunctions.SaveResources(unsavedSignatures, savedStaffMemberID, CurrentClientHelper, true);
                                    foreach (var resource in signaturesToPurge)
                                    {
                                        CurrentClientHelper.ClientStaff.PurgeResource(resource);
                                    }
                                });
                                // Errors from the background resource save are logged and shown
                                // when the worker finishes. By then the member record itself has
                                // already been saved.
                                resourceUpdaterWorker.RunWorkerCompleted += ((sender, e) =>
                                {
                                    if (e.Error != null)
                                    {
                                        CurrentClientHelper.ClientAudit.LogException(e.Error, EventCategory.UnhandledException);
                                        _messageBoxService.ShowError(e.Error.Message);
                                    }
                                });
                                resourceUpdaterWorker.RunWorkerAsync();
                            }
                            finally
                            {
                                // Released whether or not the save threw. CurrentStaff here is the
                                // member the save returned.
                                CurrentClientHelper.ClientAudit.ReleaseLockByType2(typeof(DOStaffMember).FullName, CurrentStaff.StaffCode, CurrentUserSession.User.UserID);
                            }

                            if (args == null || (bool)args == true)
                            {
                                CloseWorkSpaceCommand.Execute(this);
                            }
                            // Sent after every successful save, whether or not the workspace was
                            // closed.
                            Mediator.Instance.NotifyColleagues<bool>("Staff.StaffMemberSaved", true);
                            retVal = true;
                        }
                    }
                }
                catch (Exception ex)
                {
                    // Every command in this class handles errors the same way: the exception type
                    // is checked, then the error is logged to the audit client and its message is
                    // shown.
                    ExceptionHelper.CheckExceptionType(ex, typeof(GlobalException));
                    CurrentClientHelper.ClientAudit.LogException(ex, EventCategory.UnhandledException);
                    _messageBoxService.ShowError(ex.Message);
                }
            }
            return retVal;
        }
        #endregion

        #region View Command

        private bool CanExecuteEditViewCommand
        {
            get
            {
                // Edit is offered only from Enquire, and only while the last Staff.EditingMessage
                // received was not true.
                if (_currentViewMode == ViewMode.Enquire && CanEditStaff)
                    return true;

                return false;
            }
        }

        public SimpleCommand<object, object> EditViewCommand { get; private set; }

        /// <summary>
        /// Switches the View Mode from Enquire to Edit or vice versa
        /// on those properties we appear can be edited.
        /// </summary>
        private void ExecuteEditViewCommand(object args)
        {
            //if the Enquire mode 
            if (CurrentViewMode == ViewMode.Enquire)
            {
                using (new WaitCursor())
                {
                    //get fresh proper DO
                    if (CurrentStaff != null && CurrentClientHelper.ClientAudit.AcquireLockByType2(typeof(DOStaffMember).FullName, CurrentStaff.StaffCode, false, true))
                    {
                        // If the lock is refused nothing changes and the view stays in Enquire. On
                        // success the mode switches before the reload, so the CurrentStaff setter
                        // titles the tab for Edit, and the budget child follows into Edit.
                        Mediator.Instance.NotifyColleagues<bool>("Staff.EditingMessage", true);
                        CurrentViewMode = ViewMode.Edit;
                        StaffMemberBudgetVM.CurrentViewMode = ViewMode.Edit;
                        // The member is reloaded from the service after the lock is gained, so
                        // editing starts from stored data. Clearing SecurityVM then makes the next
                        // read rebuild it for the reloaded member.
                        CurrentStaff = CurrentClientHelper.ClientStaff.GetStaffMember(CurrentStaff.StaffMemberID);
                        // refresh users
                        SecurityVM = null;
                        SecurityVM.IsSingleUser = true;
                    }
                }
            }
            else
                CurrentViewMode = ViewMode.Enquire;
        }
        #endregion

        #region GridDataLoadedCommand
        private bool CanExecuteGridDataLoadedCommand
        {
            get
            {
                return true;
            }
        }

        public SimpleCommand<object, object> GridDataLoadedCommand { get; private set; }

        private void ExecuteGridDataLoadedCommand(object x)
        {
            try
            {
                // Writes the type name of the command parameter to the console. A null parameter
                // throws inside the try and is handled like any other error.
                System.Console.WriteLine(x.GetType().ToString());
            }
            catch (Exception ex)
            {
                ExceptionHelper.CheckExceptionType(ex, typeof(GlobalException));
                CurrentClientHelper.ClientAudit.LogException(ex, EventCategory.UnhandledException);
                _messageBoxService.ShowError(ex.Message);
            }
        }
        #endregion GridDataLoadedCommand

        #region Emergency Contact Commands
        #region AddStaffEmergencyCommand
        private bool CanExecuteAddStaffEmergencyContactCommand
        {
            get
            {
                // Adding a contact is allowed in every mode except Enquire.
                return CurrentViewMode != ViewMode.Enquire;
            }
        }

        public SimpleCommand<object, object> AddStaffEmergencyContactCommand { get; private set; }

        private void ExecuteAddStaffEmergencyContactCommand(object args)
        {
            try
            {
                ManageStaffEmergencyContact(ViewMode.Add);
            }
            catch (Exception ex)
            {
                ExceptionHelper.CheckExceptionType(ex, typeof(GlobalException));
                CurrentClientHelper.ClientAudit.LogException(ex, EventCategory.UnhandledException);
                _messageBoxService.ShowError(ex.Message);
            }
        }
        #endregion AddStaffEmergencyContactCommand

        #region EditStaffEmergency
        private bool CanExecuteEditStaffEmergencyContactCommand
        {
            get
            {
                // Edit and delete need a non-Enquire mode and a selected contact. Viewing needs
                // only a selection.
                return CurrentViewMode != ViewMode.Enquire && SelectedEmergencyContact != null;
            }
        }

        public SimpleCommand<object, object> EditStaffEmergencyContactCommand { get; private set; }

        private void ExecuteEditStaffEmergencyContactCommand(object args)
        {
            try
            {
                ManageStaffEmergencyContact(ViewMode.Edit);
            }
            catch (Exception ex)
            {
                ExceptionHelper.CheckExceptionType(ex, typeof(GlobalException));
                CurrentClientHelper.ClientAudit.LogException(ex, EventCategory.UnhandledException);
                _messageBoxService.ShowError(ex.Message);
            }
        }
        #endregion EditStaffEmergencyContactCommand

        #region ViewStaffEmergencyContactCommand
        private bool CanExecuteViewStaffEmergencyContactCommand
        {
            get
            {
                return SelectedEmergencyContact != null;
            }
        }
        public SimpleCommand<object, object> ViewStaffEmergencyContactCommand { get; private set; }
        private void ExecuteViewStaffEmergencyContactCommand(object args)
        {
            try
            {
                ManageStaffEmergencyContact(ViewMode.Enquire);
            }
            catch (Exception ex)
            {
                ExceptionHelper.CheckExceptionType(ex, typeof(GlobalException));
                CurrentClientHelper.ClientAudit.LogException(ex, EventCategory.UnhandledException);
                _messageBoxService.ShowError(ex.Message);
            }
        }
        #endregion View Staff Emergency Contact Command

        #region RemoveContactCommand
        private bool CanExecuteDeleteStaffEmergencyContactCommand
        {
            get
            {
                return CurrentViewMode != ViewMode.Enquire && SelectedEmergencyContact != null;
            }
        }

        public SimpleCommand<object, object> DeleteStaffEmergencyContactCommand { get; private set; }

        private void ExecuteDeleteStaffEmergencyContactCommand()
        {
            try
            {
                if (_messageBoxService.ShowYesNo("Are you sure you wish to remove this contact?", CustomDialogIcons.Question) == CustomDialogResults.Yes)
                {
                    // A contact with ID 0 has never been saved, so it is removed from the list
                    // outright. A saved contact is only flagged as deleted, together with its
                    // contact detail, and the filter then hides it.
                    if (SelectedEmergencyContact.StaffEmergencyContactID == 0)
                    {
                        int k = EmergencyContacts.IndexOf(SelectedEmergencyContact);
                        // The filter is removed and the selection handler detached during the
                        // removal, so removing the item cannot move SelectedEmergencyContact
                        // through CurrentChanged.
                        EmergencyContactCollectionView.Filter = null;
                        EmergencyContactCollectionView.CurrentChanged -= EmergencyContactCollectionView_CurrentChanged;
                        EmergencyContacts.RemoveAt(k);
                        EmergencyContactCollectionView.CurrentChanged += EmergencyContactCollectionView_CurrentChanged;
                        // must add the filter after the currentitem has been set,
                        // and within the if statement so we don't get exceptions when no items due to the filter.
                        // Note:
                        // The actual problem seems to be with the property in DOstaffmember, entity emergencycontacts,
                        // a checkcontactdetails is called, and a "argumentexception dataitemcount cannot be less than zero" error is thrown.
                        // catch inside a try catch for now.
                        if (EmergencyContacts.Count > 0)
                        {
                            try
                            {
                                EmergencyContactCollectionView.Filter = (item) =>
                                {
                                    return !((DOStaffEmergencyContact)item).IsDeleted;
                                };
                            }
                            catch
                            {
                                // catch and swallow, see comment above
                            }
                        }
                    }
                    else
                    {
                        SelectedEmergencyContact.IsDirty = true;
                        SelectedEmergencyContact.ContactDetail.IsDeleted = true;
                        SelectedEmergencyContact.IsDeleted = true;
                    }
                    try
                    {
                        // Refresh applies the filter again, so a contact that was just flagged as
                        // deleted disappears from the view.
                        EmergencyContactCollectionView.Refresh();
                    }
                    catch
                    {
                        // catch and swallow, see comment above           
                    }
                }
            }
            catch (Exception ex)
            {
                ExceptionHelper.CheckExceptionType(ex, typeof(GlobalException));
                _messageBoxService.ShowError(ex.Message);
                CurrentClientHelper.ClientAudit.LogException(ex, EventCategory.UnhandledException);
            }
        }
        #endregion RemoveContactCommand
        #endregion

        #region Nav Commands

        #region NextEntityCommand
        private bool CanExecuteNextEntityCommand
        {
            get
            {
                // GetType equality means only an exact SearchStaffViewModel counts, not a subclass
                // of it. Add mode is always excluded.
                if (MainVM != null && MainVM.WorkspacesCV != null && MainVM.WorkspacesCV.CurrentItem != null
                    && MainVM.WorkspacesCV.CurrentItem.GetType() == typeof(SearchStaffViewModel)
                    && CurrentViewMode != ViewMode.Add)
                {
                    return true;
                }
                return false;
            }
        }

        public SimpleCommand<object, object> NextEntityCommand { get; private set; }

        private void ExecuteNextEntityCommand()
        {
            try
            {
                MoveSelectEntity(EntityNavigation.Next);
            }
            catch (Exception ex)
            {
                ExceptionHelper.CheckExceptionType(ex, typeof(GlobalException));
                _messageBoxService.ShowError(ex.Message);
                CurrentClientHelper.ClientAudit.LogException(ex, EventCategory.UnhandledException);
            }
        }
        #endregion

        #region PreviousEntityCommand
        private bool CanExecutePreviousEntityCommand
        {
            get
            {
                // Same condition as the Next command: the search workspace must be current and the
                // view not in Add mode.
                if (MainVM != null && MainVM.WorkspacesCV != null && MainVM.WorkspacesCV.CurrentItem != null
                    && MainVM.WorkspacesCV.CurrentItem.GetType() == typeof(SearchStaffViewModel)
                    && CurrentViewMode != ViewMode.Add)
                {
                    return true;
                }
                return false;
            }
        }

        public SimpleCommand<object, object> PreviousEntityCommand { get; private set; }

        private void ExecutePreviousEntityCommand()
        {
            try
            {
                MoveSelectEntity(EntityNavigation.Previous);
            }
            catch (Exception ex)
            {
                ExceptionHelper.CheckExceptionType(ex, typeof(GlobalException));
                _messageBoxService.ShowError(ex.Message);
                CurrentClientHelper.ClientAudit.LogException(ex, EventCategory.UnhandledException);
            }
        }
        #endregion

        #region FirstEntityCommand
        private bool CanExecuteFirstEntityCommand
        {
            get
            {
                // Same condition as the other navigation commands.
                if (MainVM != null && MainVM.WorkspacesCV != null && MainVM.WorkspacesCV.CurrentItem != null
                    && MainVM.WorkspacesCV.CurrentItem.GetType() == typeof(SearchStaffViewModel)
                    && CurrentViewMode != ViewMode.Add)
                {
                    return true;
                }
                return false;
            }
        }

        public SimpleCommand<object, object> FirstEntityCommand { get; private set; }

        private void ExecuteFirstEntityCommand()
        {
            try
            {
                // First becomes Next inside MoveSelectEntity when it has to skip locked members.
                MoveSelectEntity(EntityNavigation.First);
            }
            catch (Exception ex)
            {
                ExceptionHelper.CheckExceptionType(ex, typeof(GlobalException));
                _messageBoxService.ShowError(ex.Message);
                CurrentClientHelper.ClientAudit.LogException(ex, EventCategory.UnhandledException);
            }
        }
        #endregion

        #region LastEntityCommand
        private bool CanExecuteLastEntityCommand
        {
            get
            {
                // Same condition as the other navigation commands.
                if (MainVM != null && MainVM.WorkspacesCV != null && MainVM.WorkspacesCV.CurrentItem != null
                    && MainVM.WorkspacesCV.CurrentItem.GetType() == typeof(SearchStaffViewModel)
                    && CurrentViewMode != ViewMode.Add)
                {
                    return true;
                }
                return false;
            }
        }

        public SimpleCommand<object, object> LastEntityCommand { get; private set; }
        private void ExecuteLastEntityCommand()
        {
            try
            {
                // Last becomes Previous inside MoveSelectEntity when it has to skip locked
                // members.
                MoveSelectEntity(EntityNavigation.Last);
            }
            catch (Exception ex)
            {
                ExceptionHelper.CheckExceptionType(ex, typeof(GlobalException));
                _messageBoxService.ShowError(ex.Message);
                CurrentClientHelper.ClientAudit.LogException(ex, EventCategory.UnhandledException);
            }
        }
        #endregion 
        #endregion

        #region CancelCommand

        private bool CanExecuteCancelCommand
        {
            // Cancel is always available, in every mode.
            get { return true; }
        }

        public SimpleCommand<object, object> CancelCommand { get; private set; }

        /// <summary>
        /// Releases the lock and hands images marked for deletion to SaveResources. For a member
        /// that was being added but already has an ID, as after the login prompt's save, it offers
        /// to delete that member. The workspace closes whatever the answer.
        /// </summary>
        private void ExecuteCancelCommand()
        {
            try
            {
                using (new WaitCursor())
                {
                    // Relase the staff member
                    if (CurrentStaff != null)
                    {
                        CurrentClientHelper.ClientAudit.ReleaseLockByType2(typeof(DOStaffMember).FullName, CurrentStaff.StaffCode, CurrentUserSession.User.UserID);
                    }

                    //if any added images are pending to be deleted,
                    //delete them from DB
                    if (ImagesVM.DeletedImages.Count > 0)
                    {
                        CommonFunctions.SaveResources(ImagesVM.DeletedImages.ToList(), _currentStaff.StaffMemberID, CurrentClientHelper, false);
                    }

                    if (_isNewStaff && _currentStaff.StaffMemberID != 0)
                    {
                        if (_messageBoxService.ShowYesNo("Would you like to delete this staff member?", CustomDialogIcons.Question) == CustomDialogResults.Yes)
                        {
                            //delete staff member
                            if (CurrentStaff.HasUser && CurrentStaff.User != null)
                            {
                                // The user is flagged as deleted only when the member has a login
                                // and a user object. The member itself is then flagged and saved
                                // so the deletion reaches the service.
                                CurrentStaff.User.IsDeleted = true;
                            }
                            CurrentStaff.IsDeleted = true;
                            CurrentClientHelper.ClientStaff.SaveStaffMember(_currentStaff);
                            Mediator.Instance.NotifyColleagues<bool>("Staff.StaffMemberSaved", true);
                        }
                    }
                    CloseWorkSpaceCommand.Execute(true);
                }
            }
            catch (Exception ex)
            {
                ExceptionHelper.CheckExceptionType(ex, typeof(GlobalException));
                _messageBoxService.ShowError(ex.Message);
                CurrentClientHelper.ClientAudit.LogException(ex, EventCategory.UnhandledException);
            }
        }
        #endregion

        #endregion

        #region Event Handlers
        void EmergencyContactCollectionView_CurrentChanged(object sender, EventArgs e)
        {
            // A null current item, as when the view moves before the first item or past the last,
            // leaves the previous selection in place.
            if (EmergencyContactCollectionView.CurrentItem != null)
            {
                SelectedEmergencyContact = EmergencyContactCollectionView.CurrentItem as DOStaffEmergencyContact;
            }
        }

        [Cinch.MediatorMessageSink("Staff.EditingMessage")]
        private void EditingStaffMemberMessageSink(bool isEditing)
        {
            // A true message disables this instance's Edit command until a false one arrives, such
            // as the one sent from OnDispose.
            CanEditStaff = !isEditing;
        }


        [Cinch.MediatorMessageSink("Staff.DepartmentsChangedMessage")]
        private void DepartmentsChangedMessageSink(bool dummy)
        {
            // Null makes Departments reload on its next read and raises the change, so bound lists
            // read it again.
            Departments = null;
        }
        #endregion

    }
}
