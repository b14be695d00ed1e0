/*
 * Manages the editable list of external lookup entries for one LookupCollectionType. The add and
 * edit commands load settings into one shared AddEditLookupExternalViewModel and show it as a
 * modal dialog. If the user confirms, the entry is saved through CurrentClientHelper.ClientLookup,
 * Lookups is updated, mediator messages go out and ChangesMade is raised. Purge checks that
 * deletion is allowed, asks for confirmation, flags the entry IsDeleted and saves it.
 * LookupCollectionType and Lookups need to be set before the commands run, and a mediator reorder
 * message can change the selection and mark changes.
 */
using System;
using System.ComponentModel;
using System.Linq;
using Cinch;
using Infusion.BFProxy;
using MEFedMVVM.ViewModelLocator;
using Infusion.DataObjects;
using Infusion.DataObjects.Helpers;
using System.Windows;
using Infusion.ViewModels.Helpers;
using Infusion.CommonUtilities;
using System.ComponentModel.Composition;
using Infusion.CommonUtilities.Exceptions;
using Infusion.CommonUtilities.Helpers;

namespace Infusion.ViewModels
{
    /// <summary>
    /// ViewModel providing base services for LookupExternal Management
    /// </summary>
    [ExportViewModel("ManageLookupExternalViewModel", true)]
    public class ManageLookupExternalViewModel : InfViewModelBase
    {
        //----------------------------------------------------------------------
        //Declarations
        //----------------------------------------------------------------------
        private LookupExternal _lookupCollectionType;
        /// <summary>
        /// Event args are built once per type and reused by every property-change notification
        /// below.
        /// </summary>
        public static readonly PropertyChangedEventArgs _lookupCollectionTypeEventArgs = ObservableHelper.CreateArgs<ManageLookupExternalViewModel>(x => x.LookupCollectionType);

        private ObservableCollectionWrapper<DOLookupExternal> _lookups;
        public static readonly PropertyChangedEventArgs _lookupsEventArgs = ObservableHelper.CreateArgs<ManageLookupExternalViewModel>(x => x.Lookups);

        /// <summary>
        /// Unlike the other event-args fields, this one is private and not readonly.
        /// </summary>
        private static PropertyChangedEventArgs currentViewModeChangeArgs = ObservableHelper.CreateArgs<ManageLookupExternalViewModel>(x => x.CurrentViewMode);
        /// <summary>
        /// A new instance starts in EditMode.
        /// </summary>
        private ViewMode _currentViewMode = ViewMode.EditMode;

        /// <summary>
        /// One dialog view model is reused for every add and edit, so any property not reassigned
        /// before a dialog opens keeps its value from the previous use.
        /// </summary>
        private AddEditLookupExternalViewModel _addEditLookupExternalViewModel = new AddEditLookupExternalViewModel();

        private bool _changesMade;
        public static readonly PropertyChangedEventArgs _changesMadeEventArgs = ObservableHelper.CreateArgs<ManageLookupExternalViewModel>(x => x.ChangesMade);

        private DOLookupExternal _selectedLookup;
        public static readonly PropertyChangedEventArgs _selectedLookupEventArgs = ObservableHelper.CreateArgs<ManageLookupExternalViewModel>(x => x.SelectedLookup);

        private string _columnHeader;
        public static readonly PropertyChangedEventArgs _columnHeaderEventArgs = ObservableHelper.CreateArgs<ManageLookupExternalViewModel>(x => x.ColumnHeader);

        private bool _isCodeColumnVisible;
        public static readonly PropertyChangedEventArgs _isCodeColumnVisibleEventArgs = InfObservableHelper.CreateArgs<ManageLookupExternalViewModel>(x => x.IsCodeColumnVisible);

        private string _codeColumnHeader;
        public static readonly PropertyChangedEventArgs _codeColumnHeaderEventArgs = InfObservableHelper.CreateArgs<ManageLookupExternalViewModel>(x => x.CodeColumnHeader);

        private bool _validateCode;
        public static readonly PropertyChangedEventArgs _validateCodeEventArgs = InfObservableHelper.CreateArgs<ManageLookupExternalViewModel>(x => x.ValidateCode);

        /// <summary>
        /// ValidateDescription defaults to true, while ValidateCode defaults to false.
        /// </summary>
        public static readonly PropertyChangedEventArgs _validateDescriptionEventArgs = InfObservableHelper.CreateArgs<ManageLookupExternalViewModel>(x => x.ValidateDescription);
        private bool _validateDescription = true;

        private bool _isSystemVisible;
        public static readonly PropertyChangedEventArgs _isSystemVisibleEventArgs = InfObservableHelper.CreateArgs<ManageLookupExternalViewModel>(x => x.IsSystemVisible);

        /// <summary>
        /// This defaults to true, but the add and edit commands always pass false to the dialog and
        /// never read this property.
        /// </summary>
        public static readonly PropertyChangedEventArgs _allowDuplicatesEventArgs = InfObservableHelper.CreateArgs<ManageLookupExternalViewModel>(x => x.AllowDuplicates);
        private bool _allowDuplicates = true;

        /// <summary>
        /// This is only a backing value; the IsChangeAuditVisible getter overwrites it from
        /// LookupCollectionType on every read.
        /// </summary>
        private bool _isChangeAuditVisible;
        public static readonly PropertyChangedEventArgs _isChangeAuditVisibleEventArgs = InfObservableHelper.CreateArgs<ManageLookupExternalViewModel>(x => x.IsChangeAuditVisible);

        //----------------------------------------------------------------------
        //Constructor
        //----------------------------------------------------------------------
        /// <summary>
        /// Creator
        /// </summary>
        public ManageLookupExternalViewModel()
        {
            #region Register Commands

            // Create commands, passing an Action to call when executed and a Func<bool> to call when CanExecute is queried.

            AddLookupCommand = new SimpleCommand<Object, Object>(x => CanExecuteAddLookupCommand, x => ExecuteAddLookupCommand());
            // The CanExecute lambdas read SelectedLookup each time they are queried, so enablement
            // follows the current selection.
            EditLookupCommand = new SimpleCommand<Object, Object>(x => CanExecuteEditLookupCommand, x => ExecuteEditLookupCommand());
            PurgeLookupCommand = new SimpleCommand<Object, Object>(x => CanExecutePurgeLookupCommand, x => ExecutePurgeLookupCommand());
            OpenChangeAuditCommand = new SimpleCommand<Object, Object>(x => CanExecuteOpenChangeAuditCommand, x => ExecuteOpenChangeAuditCommand());
            #endregion
        }

        //----------------------------------------------------------------------
        //Commands
        //----------------------------------------------------------------------
        #region AddLookupCommand

        private bool CanExecuteAddLookupCommand
        {
            get { return true; }
        }
        public SimpleCommand<Object, Object> AddLookupCommand { get; private set; }
        private void ExecuteAddLookupCommand()
        {
            try
            {
                // Creates a new, unsaved entry for the current lookup type; it is only persisted
                // if the dialog is confirmed.
                DOLookupExternal lookup = CurrentClientHelper.ClientLookup.CreateLookupExternal(LookupCollectionType);

                // Lookups must be set here; if it is null, the dereference throws and the catch
                // below reports the error.
                DOLookupExternal tmpLookup = Lookups.LastOrDefault();

                if (tmpLookup != null)
                {
                    // Sequence steps by two from the last entry, so a last Sequence of 6 gives 8.
                    lookup.Sequence = tmpLookup.Sequence + 2;
                }
                else
                {
                    // An empty list starts numbering at 2.
                    lookup.Sequence = 2;
                }

                //Set properties of generic add edit viewmodel
                _addEditLookupExternalViewModel.DisplayName = "Add " + DisplayName;
                // The dialog copies this view's validation and column settings so it validates and
                // labels fields the same way.
                _addEditLookupExternalViewModel.ValidateDescription = ValidateDescription;
                _addEditLookupExternalViewModel.ValidateCode = ValidateCode;
                _addEditLookupExternalViewModel.CurrentLookupExternal = lookup;
                _addEditLookupExternalViewModel.IsCodeColumnVisible = IsCodeColumnVisible;
                _addEditLookupExternalViewModel.CodeDisplayText = CodeColumnHeader;
                // Duplicates are always disallowed in the dialog, whatever this view's
                // AllowDuplicates holds.
                _addEditLookupExternalViewModel.AllowDuplicates = false;
                // ToList hands the dialog a separate list of the current entries, so later changes
                // to Lookups do not alter it.
                _addEditLookupExternalViewModel.CurrentLookups = Lookups.ToList();


                // The description label is only set when the code column shows; otherwise the
                // shared dialog keeps whatever label it had before.
                if (IsCodeColumnVisible)
                {
                    _addEditLookupExternalViewModel.DescriptionDisplayText = ColumnHeader;
                }

                //Show the window
                bool? result = _uiVisualizerService.ShowDialog("Common.GenericWindow", _addEditLookupExternalViewModel);
                // A null or false result means the dialog was cancelled, and the new entry is
                // discarded unsaved.
                if (result.HasValue && result.Value)
                {
                    // The object returned by the save replaces the local reference, so the list
                    // holds what the save produced.
                    lookup = CurrentClientHelper.ClientLookup.SaveLookupExternal(lookup, LookupCollectionType);
                    Lookups.Add(lookup);
                    // The lookup type is broadcast so other listeners for this type can react.
                    Mediator.Instance.NotifyColleagues<LookupExternal>("Common.LookupExternalsChanged", LookupCollectionType);

                    // Budget lookups also send a budgets-modified message.
                    if (LookupCollectionType == LookupExternal.BudgetLookupType)
                    {
                        Mediator.Instance.NotifyColleagues<bool>("Financial.BudgetsModified", true);
                    }

                    ChangesMade = true;
                }
            }

            #region Exception Handling
            catch (Exception ex)
            {
                ExceptionHelper.CheckExceptionType(ex, typeof(GlobalException));
                // The failure is logged and then shown to the user, prefixed with the command
                // name.
                CurrentClientHelper.ClientAudit.LogException(ex, EventCategory.UICtrl);
                _messageBoxService.ShowError(("AddCommand Error:" + ex.Message));
            }
            #endregion
        }
        #endregion
        #region EditLookupCommand
        private bool CanExecuteEditLookupCommand
        {
            // Editing needs a selection, and a system entry can only be edited while
            // IsSystemVisible is false. For example, IsSystem true with IsSystemVisible true
            // disables the command; IsSystem true with IsSystemVisible false enables it.
            get { return ((SelectedLookup != null) && (!(SelectedLookup.IsSystem && IsSystemVisible))); }
        }
        public SimpleCommand<Object, Object> EditLookupCommand { get; private set; }
        private void ExecuteEditLookupCommand()
        {
            try
            {
                //Set properties of generic add edit viewmodel
                _addEditLookupExternalViewModel.DisplayName = "Edit " + DisplayName;
                _addEditLookupExternalViewModel.ValidateDescription = ValidateDescription;
                _addEditLookupExternalViewModel.ValidateCode = ValidateCode;
                // The selected instance itself is handed to the dialog, not a copy.
                _addEditLookupExternalViewModel.CurrentLookupExternal = SelectedLookup;
                _addEditLookupExternalViewModel.IsCodeColumnVisible = IsCodeColumnVisible;
                _addEditLookupExternalViewModel.CodeDisplayText = CodeColumnHeader;
                _addEditLookupExternalViewModel.AllowDuplicates = false;
                _addEditLookupExternalViewModel.CurrentLookups = Lookups.ToList();

                if (IsCodeColumnVisible)
                {
                    _addEditLookupExternalViewModel.DescriptionDisplayText = ColumnHeader;
                }

                //Show the window
                bool? result = _uiVisualizerService.ShowDialog("Common.GenericWindow", _addEditLookupExternalViewModel);
                if (result.HasValue && result.Value)
                {
                    // The position is captured before saving so the saved object can go back into
                    // the same slot. If SelectedLookup is not in Lookups, the index is -1,
                    // RemoveAt throws, and the catch reports it.
                    int index = Lookups.IndexOf(SelectedLookup);

                    DOLookupExternal lookup = CurrentClientHelper.ClientLookup.SaveLookupExternal(SelectedLookup, LookupCollectionType);

                    // Replacing the entry by remove and insert at the same index keeps list order.
                    Lookups.RemoveAt(index);
                    Lookups.Insert(index, lookup);
                    // Selection moves to the new instance, because the old reference is no longer
                    // in the list.
                    SelectedLookup = lookup;
                    ChangesMade = true;

                    Mediator.Instance.NotifyColleagues<LookupExternal>("Common.LookupExternalsChanged", LookupCollectionType);

                    if (LookupCollectionType == LookupExternal.BudgetLookupType)
                    {
                        Mediator.Instance.NotifyColleagues<bool>("Financial.BudgetsModified", true);
                    }
                }
            }
            #region Exception Handling
            catch (Exception ex)
            {
                ExceptionHelper.CheckExceptionType(ex, typeof(GlobalException));
                CurrentClientHelper.ClientAudit.LogException(ex, EventCategory.UICtrl);
                _messageBoxService.ShowError("EditLookupCommand Error:" + ex.Message);
            }
            #endregion
        }
        #endregion
        #region PurgeLookupCommand
        private bool CanExecutePurgeLookupCommand
        {
            // Purge is refused for any system entry, regardless of IsSystemVisible.
            get { return ((SelectedLookup != null) && (!SelectedLookup.IsSystem)); }
        }
        public SimpleCommand<Object, Object> PurgeLookupCommand { get; private set; }
        private void ExecutePurgeLookupCommand()
        {
            try
            {
                // The return value is not used; any exception raised here skips the confirmation
                // and goes to the handlers below.
                CurrentClientHelper.ClientLookup.CanDeleteLookupExternal(LookupCollectionType, SelectedLookup);

                // Only an explicit Yes continues; any other answer leaves the entry untouched.
                if (!_messageBoxService.ShowYesNo(string.Format("Are you sure you wish to remove '{0}' ?", SelectedLookup.Description), CustomDialogIcons.Question).Equals(CustomDialogResults.Yes))
                {
                    return;
                }

                // Deletion is a flag followed by a normal save, not a separate delete call; the
                // object the save returns is ignored.
                SelectedLookup.IsDeleted = true;

                CurrentClientHelper.ClientLookup.SaveLookupExternal(SelectedLookup, LookupCollectionType);

                // The entry leaves the local list only after the save succeeds. If the save
                // throws, it stays listed, but IsDeleted is already set on it.
                Lookups.Remove(SelectedLookup);
                Mediator.Instance.NotifyColleagues<LookupExternal>("Common.LookupExternalsChanged", LookupCollectionType);

                if (LookupCollectionType == LookupExternal.BudgetLookupType)
                {
                    Mediator.Instance.NotifyColleagues<bool>("Financial.BudgetsModified", true);
                }

                ChangesMade = true;
            }
            #region Exception Handling

            catch (ValidationException ex)
            {
                // Validation failures are shown as a warning and not logged.
                ExceptionHelper.CheckExceptionType(ex, typeof(GlobalException));
                _messageBoxService.ShowWarning(ex.Message);
                return;
            }

            catch (Exception ex)
            {
                // Other failures are shown as an error and logged.
                ExceptionHelper.CheckExceptionType(ex, typeof(GlobalException));
                _messageBoxService.ShowError(ex.Message);
                CurrentClientHelper.ClientAudit.LogException(ex, EventCategory.UICtrl);
            }

            #endregion
        }
        #endregion

        #region OpenChangeAuditCommand
        private bool CanExecuteOpenChangeAuditCommand
        {
            // Only a selection is required here. Execution still supports only SourceLookupType,
            // and other types throw NotImplementedException, which this method does not catch;
            // IsChangeAuditVisible is what hides the command for those types.
            get { return (SelectedLookup != null); }
        }
        public SimpleCommand<Object, Object> OpenChangeAuditCommand { get; private set; }
        private void ExecuteOpenChangeAuditCommand()
        {

            ChangeAuditViewModel vm = new ChangeAuditViewModel();
            vm.SelectedEntity = SelectedLookup;
            // The audit is keyed by the selected entry's LookupID.
            vm.EntityId = SelectedLookup.LookupID;
            // The lookup type is mapped to the audit entity kind; only the source type has a
            // mapping.
            switch (LookupCollectionType)
            {
                case LookupExternal.SourceLookupType:
                    vm.Entity = InfusionEntity.UnitInfusionType;
                    break;
                default:
                    throw new NotImplementedException("Lookup Change Audit Not Implemented");
            }

            // The dialog result is ignored; the audit view is display only.
            _uiVisualizerService.ShowDialog("Common.GenericWindow", vm);
        }
        #endregion

        //----------------------------------------------------------------------
        //Properties
        //----------------------------------------------------------------------

        public LookupExternal LookupCollectionType
        {
            get { return _lookupCollectionType; }
            set
            {
                // The equality guard skips redundant notifications.
                if (_lookupCollectionType == value)
                {
                    return;
                }
                _lookupCollectionType = value;
                // The type is stored before notifying, so listeners read the new value.
                NotifyPropertyChanged(_lookupCollectionTypeEventArgs);
                //This forces a notify on the IsChangeAuditVisible Property, to check if it needs to be shown.
                NotifyPropertyChanged(_isChangeAuditVisibleEventArgs);
            }
        }

        /// <summary>
        /// The commands read and modify this collection directly; it must be set before they run.
        /// </summary>
        public ObservableCollectionWrapper<DOLookupExternal> Lookups
        {
            get { return _lookups; }
            set
            {
                if (_lookups == value)
                {
                    return;
                }
                _lookups = value;
                NotifyPropertyChanged(_lookupsEventArgs);
            }
        }

        /// <summary>
        /// This setter has no equality guard, so every assignment notifies, even with the same
        /// value.
        /// </summary>
        public override ViewMode CurrentViewMode
        {
            get { return _currentViewMode; }
            set
            {
                _currentViewMode = value;
                NotifyPropertyChanged(currentViewModeChangeArgs);
            }
        }

        /// <summary>
        /// Each command sets this after a successful save, and the reorder message sets it too;
        /// nothing in this class sets it back to false.
        /// </summary>
        public bool ChangesMade
        {
            get { return _changesMade; }
            set
            {
                if (_changesMade == value)
                {
                    return;
                }
                _changesMade = value;
                NotifyPropertyChanged(_changesMadeEventArgs);
            }
        }

        /// <summary>
        /// The equality guard is by reference, so assigning the replacement object after an edit
        /// still notifies.
        /// </summary>
        public DOLookupExternal SelectedLookup
        {
            get { return _selectedLookup; }
            set
            {
                if (_selectedLookup == value)
                {
                    return;
                }
                _selectedLookup = value;
                NotifyPropertyChanged(_selectedLookupEventArgs);
            }
        }

        public string ColumnHeader
        {
            get { return _columnHeader; }
            set
            {
                if (_columnHeader == value)
                {
                    return;
                }
                _columnHeader = value;
                NotifyPropertyChanged(_columnHeaderEventArgs);
            }
        }

        /// <summary>
        /// This controls whether the code field and its label are passed to the dialog as visible,
        /// and whether the description label is updated.
        /// </summary>
        public bool IsCodeColumnVisible
        {
            get { return _isCodeColumnVisible; }
            set
            {
                if (_isCodeColumnVisible == value)
                {
                    return;
                }
                _isCodeColumnVisible = value;
                NotifyPropertyChanged(_isCodeColumnVisibleEventArgs);
            }
        }

        public string CodeColumnHeader
        {
            get { return _codeColumnHeader; }
            set
            {
                if (_codeColumnHeader == value)
                {
                    return;
                }
                _codeColumnHeader = value;
                NotifyPropertyChanged(_codeColumnHeaderEventArgs);
            }
        }

        /// <summary>
        /// This value is copied into the dialog on each add and edit, so a change only affects the
        /// next dialog opened.
        /// </summary>
        public bool ValidateCode
        {
            get { return _validateCode; }
            set
            {
                if (_validateCode == value)
                {
                    return;
                }
                _validateCode = value;
                NotifyPropertyChanged(_validateCodeEventArgs);
            }
        }

        public bool ValidateDescription
        {
            get { return _validateDescription; }
            set
            {
                if (_validateDescription == value)
                {
                    return;
                }
                _validateDescription = value;
                NotifyPropertyChanged(_validateDescriptionEventArgs);
            }
        }

        /// <summary>
        /// This only affects the edit command's enablement, not purge.
        /// </summary>
        public bool IsSystemVisible
        {
            get { return _isSystemVisible; }
            set
            {
                if (_isSystemVisible == value)
                {
                    return;
                }
                _isSystemVisible = value;
                NotifyPropertyChanged(_isSystemVisibleEventArgs);
            }
        }

        public bool AllowDuplicates
        {
            get { return _allowDuplicates; }
            set
            {
                if (_allowDuplicates == value)
                {
                    return;
                }
                _allowDuplicates = value;
                NotifyPropertyChanged(_allowDuplicatesEventArgs);
            }
        }

        /// <summary>
        /// The getter recomputes the value on every read, so it always matches the current
        /// LookupCollectionType.
        /// </summary>
        public bool IsChangeAuditVisible
        {
            get
            {
                // Only SourceLookupType shows the change audit, matching the only case
                // ExecuteOpenChangeAuditCommand supports.
                switch (LookupCollectionType)
                {
                    case LookupExternal.SourceLookupType:
                        _isChangeAuditVisible = true;
                        break;
                    default:
                        _isChangeAuditVisible = false;
                        break;
                }
                return _isChangeAuditVisible;
            }
        }

        //-----------------------
        //Mediator Notifications
        //-----------------------

        [MediatorMessageSink("Common.ReorderLookupExternals")]
        private void Common_ReorderLookupExternalsMessageSink(object[] args)
        {
            // The message carries the reordered entry in args[0] and its lookup type in args[1];
            // messages for other types are ignored.
            LookupExternal lookupType = (LookupExternal)args[1];
            if (lookupType == _lookupCollectionType)
            {
                // The as cast yields null if args[0] is not a DOLookupExternal, which clears the
                // selection.
                SelectedLookup = args[0] as DOLookupExternal;
                ChangesMade = true;
            }
        }
    }
}
