/*
 * Backs a staff setup screen with three tabs: custom fields, cost centres/departments and standard
 * notes. Each tab's child view model is built the first time that tab is selected, through
 * StaffSetupTab or its numeric form CurrentTabIndex. The constructor selects the custom field tab,
 * so that child exists from the start. The save command runs PerformSave, which can broadcast a
 * departments-changed message over the Mediator, and then closes the popup. ButtonList binds a WPF
 * default collection view, and the view's current item feeds SelectedButton.
 */
using System;
using System.ComponentModel;
using System.ComponentModel.Composition;
using System.Windows.Data;
using Cinch;
using Infusion.CommonUtilities;
using Infusion.CommonUtilities.Exceptions;
using Infusion.CommonUtilities.Helpers;
using Infusion.DataObjects;
using Infusion.ViewModels.Helpers;
using MEFedMVVM.ViewModelLocator;

namespace Infusion.ViewModels
{
    [ExportViewModel("StaffSetupViewModel")]
    public class StaffSetupViewModel : InfEditableValidatingViewModelBase
    {
        /// <summary>
        /// Default view over _buttonList, kept so its CurrentChanged handler can be detached when
        /// the list is replaced.
        /// </summary>
        ICollectionView _buttonListCollectionView;
        private ObservableCollectionWrapper<string> _buttonList;
        public static readonly PropertyChangedEventArgs _buttonListEventArgs = ObservableHelper.CreateArgs<StaffSetupViewModel>(x => x.ButtonList);

        private string _selectedButton;
        public static readonly PropertyChangedEventArgs _selectedButtonEventArgs = ObservableHelper.CreateArgs<StaffSetupViewModel>(x => x.SelectedButton);
        
        private SetupCustomFieldsViewModel _customFieldsVM;
        public static readonly PropertyChangedEventArgs _customFieldsVMEventArgs = ObservableHelper.CreateArgs<StaffSetupViewModel>(x => x.CustomFieldsVM);
        private ManageLookupExternalViewModel _departmentLookupExtVM;
        public static readonly PropertyChangedEventArgs _departmentLookupExtVMEventArgs = ObservableHelper.CreateArgs<StaffSetupViewModel>(x => x.DepartmentLookupExtVM);
        private StandardNoteViewModel _standardNotesVM;
        public static readonly PropertyChangedEventArgs _standardNotesVMEventArgs = ObservableHelper.CreateArgs<FixedAssetSetupViewModel>(x => x.StandardNotesVM);

        /// <summary>
        /// Only records the last value written through CurrentTabIndex; that property's getter
        /// reads StaffSetupTab instead.
        /// </summary>
        private int _currentTabIndex;
        public static readonly PropertyChangedEventArgs _currentTabIndexEventArgs = ObservableHelper.CreateArgs<StaffSetupViewModel>(x => x.CurrentTabIndex);

        private StaffSetupTabs _staffSetupTab;
        public static readonly PropertyChangedEventArgs _finSettingTabEventArgs = ObservableHelper.CreateArgs<StaffSetupViewModel>(x => x.StaffSetupTab);
        /// <summary>
        /// Assigning StaffSetupTab runs its setter, so CustomFieldsVM is created before any view
        /// binds to it.
        /// </summary>
        public StaffSetupViewModel()
        {
            //Setup the ViewModel command
            SaveCommand = new SimpleCommand<object, object>(x => CanExecuteSaveCommand, x => ExecuteSaveCommand());
            // Default tab
            StaffSetupTab = StaffSetupTabs.CustomField;
            DisplayName = "Staff Setup";
        }
        /// <summary>
        /// Returns true in every case, so the save command is never disabled.
        /// </summary>
        private bool CanExecuteSaveCommand
        {
            get
            {
                return true; 
            }
        }

        public SimpleCommand<object, object> SaveCommand { get; private set; }
        /// <summary>
        /// The popup closes only after PerformSave returns. On any exception it stays open: the
        /// exception goes to CheckExceptionType with GlobalException, is logged through
        /// ClientAudit, and its message is shown in an error box.
        /// </summary>
        void ExecuteSaveCommand()
        {
            try
            {
                PerformSave();
                CloseActivePopUpCommand.Execute(true);
            }
            catch (Exception ex)
            {
                ExceptionHelper.CheckExceptionType(ex,
                              typeof(GlobalException));
                CurrentClientHelper.ClientAudit.LogException(ex);
                _messageBoxService.ShowError(ex.Message);
            }
        }
        public override InfusionModules CurrentModule
        {
            get { return InfusionModules.Staff; }
        }

        public ObservableCollectionWrapper<string> ButtonList
        {
            get { return _buttonList; }
            set
            {
                // Reference comparison, so assigning the same list instance again does nothing,
                // including re-wiring the view.
                if (_buttonList == value) return;
                _buttonList = value;
                NotifyPropertyChanged(_buttonListEventArgs);

                // Detaching from the old view stops a replaced list from still driving
                // SelectedButton.
                if (_buttonListCollectionView != null)
                {
                    _buttonListCollectionView.CurrentChanged -= ButtonListCollectionView_CurrentChanged;
                }
                // When _buttonList is null there is no view, and the null check below skips
                // wiring.
                _buttonListCollectionView = CollectionViewSource.GetDefaultView(_buttonList);
                if (_buttonListCollectionView != null)
                {
                    _buttonListCollectionView.CurrentChanged += ButtonListCollectionView_CurrentChanged;
                    // Position -1 leaves no current item, so nothing is preselected. The handler
                    // ignores a null current item, so SelectedButton keeps its previous value.
                    _buttonListCollectionView.MoveCurrentToPosition(-1);
                }
            }
        }
        public string SelectedButton
        {
            get { return _selectedButton; }
            set
            {
                if (_selectedButton == value) return;
                _selectedButton = value;
                NotifyPropertyChanged(_selectedButtonEventArgs);
            }
        }

        public SetupCustomFieldsViewModel CustomFieldsVM
        {
            get { return _customFieldsVM; }
            set
            {
                if (_customFieldsVM == value)
                    return;

                _customFieldsVM = value;
                NotifyPropertyChanged(_customFieldsVMEventArgs);
            }
        }
        public ManageLookupExternalViewModel DepartmentLookupExtVM
        {
            get { return _departmentLookupExtVM; }
            set
            {
                if (_departmentLookupExtVM == value)
                    return;

                _departmentLookupExtVM = value;
                NotifyPropertyChanged(_departmentLookupExtVMEventArgs);
            }
        }
        public StandardNoteViewModel StandardNotesVM
        {
            get { return _standardNotesVM; }
            set
            {
                if (_standardNotesVM == value)
                    return;

                _standardNotesVM = value;
                NotifyPropertyChanged(_standardNotesVMEventArgs);
            }
        }
        /// <summary>
        /// The getter derives the index from StaffSetupTab, for example Department gives 1. Writing
        /// 2 sets StaffSetupTab to StandardNotes, which builds the notes child if needed. A value
        /// outside 0 to 2 reaches the throwing default case in StaffSetupTab, after
        /// _currentTabIndex has already been updated.
        /// </summary>
        public int CurrentTabIndex
        {
            get { return Convert.ToInt32(StaffSetupTab); }
            set
            {
                if (_currentTabIndex == value)
                    return;

                _currentTabIndex = value;
                StaffSetupTab = (StaffSetupTabs)_currentTabIndex;
                NotifyPropertyChanged(_currentTabIndexEventArgs);
            }
        }
        /// <summary>
        /// There is no equality check, so every assignment raises the change notification.
        /// Selecting a tab again does not rebuild its child, because each case only creates one
        /// while the backing field is null.
        /// </summary>
        public StaffSetupTabs StaffSetupTab
        {
            get { return _staffSetupTab; }
            set
            {
                _staffSetupTab = value;
                switch (_staffSetupTab)
                {
                    case StaffSetupTabs.CustomField:
                        if (_customFieldsVM == null)
                        {
                            // Passes the Staff module value cast to InfusionEntity.
                            CustomFieldsVM = new SetupCustomFieldsViewModel((InfusionEntity)CommonUtilities.InfusionModules.Staff);
                        }
                        break;
                    case StaffSetupTabs.Department:
                        if (_departmentLookupExtVM == null)
                        {
                            DepartmentLookupExtVM = new ManageLookupExternalViewModel();
                            // Fills the lookup list from the client's cached department externals,
                            // then sets the captions and the collection type the child uses.
                            DepartmentLookupExtVM.Lookups = new ObservableCollectionWrapper<DOLookupExternal>(CurrentClientHelper.ClientLookup.GetLookupExternalsCached(LookupExternal.Department, false));
                            DepartmentLookupExtVM.DisplayName = "Cost Centres / Departments";
                            DepartmentLookupExtVM.ColumnHeader = "Cost Centre / Department";
                            DepartmentLookupExtVM.LookupCollectionType = LookupExternal.Department;
                        }
                        break;
                    case StaffSetupTabs.StandardNotes:
                        if (_standardNotesVM == null)
                        {
                            StandardNotesVM = new StandardNoteViewModel(InfusionEntity.Staff);
                            // The notes child opens in edit mode with insert hidden.
                            StandardNotesVM.CurrentViewMode = ViewMode.EditMode;
                            StandardNotesVM.HideInsert = true;
                            var count = StandardNotesVM.StandardNotes.Count;
                        }
                        break;
                    default:
                        // Reached for any enum value without a case, such as an index of 3 cast
                        // from CurrentTabIndex.
                        throw new NotImplementedException("StaffSetupTab Not implemented");
                }
                // Raised after the child is created, so bindings that react to the tab change find
                // it already set.
                NotifyPropertyChanged(_finSettingTabEventArgs);
            }
        }
        /// <summary>
        /// The numeric values are the tab indices that CurrentTabIndex converts to and from.
        /// </summary>
        public enum StaffSetupTabs
        {
            CustomField = 0,
            Department = 1,
            StandardNotes = 2
        }

        /// <summary>
        /// Only department changes are acted on. If the department tab was never opened, the child
        /// is null and no message is sent. The message carries true and is sent asynchronously to
        /// colleagues listening on that key.
        /// </summary>
        private void PerformSave()
        {
            //check department is not null
            if (_departmentLookupExtVM != null && _departmentLookupExtVM.ChangesMade && _departmentLookupExtVM.Lookups != null)
            {
                Mediator.Instance.NotifyColleaguesAsync<bool>("Staff.DepartmentsChangedMessage", true);
            }
        }
        void ButtonListCollectionView_CurrentChanged(object sender, EventArgs e)
        {
            // A null current item, as after MoveCurrentToPosition(-1), leaves SelectedButton
            // unchanged.
            if (_buttonListCollectionView.CurrentItem != null)
            {
                SelectedButton = _buttonListCollectionView.CurrentItem as string;
            }
        }
        protected override void OnDispose()
        {
            // Unregisters from the Mediator before base disposal, so this instance receives no
            // further messages.
            Mediator.Instance.Unregister(this);
            base.OnDispose();
        }
    }
}
