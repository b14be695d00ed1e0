/*
 * Lists the standard notes of one InfusionEntity and lets the user insert, select, add, edit,
 * delete and copy them to another module. The notes are fetched through
 * CurrentClientHelper.ClientLookup into StandardNotes. The current item of that collection's
 * default view drives SelectedStandardNote, which is the note the note-based commands act on. Add,
 * edit and delete save through ClientLookup, write an audit entry and broadcast
 * "Common.RefreshStandardNotes" with the entity over the Cinch mediator. The sink at the end
 * reloads the list when the entity matches, and that reload replaces the collection view. Dialogs
 * are shown through _uiVisualizerService, and every command catches its own exceptions, showing
 * and logging them.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using System.ComponentModel;
using Infusion.BFProxy;
using Infusion.CommonUtilities;
using Infusion.DataObjects.Helpers;
using Infusion.ViewModels.Helpers;
using Infusion.BusinessUtilities.Events;
using Infusion.CommonUtilities.Exceptions;
using Infusion.CommonUtilities.Helpers;
using Infusion.DataObjects;
using MEFedMVVM.ViewModelLocator;

namespace Infusion.ViewModels
{
    [ExportViewModel("StandardNoteViewModel", true)]
    public class StandardNoteViewModel : InfViewModelBase
    {
        #region Fields

        /// <summary>
        /// Module the notes belong to. It is fixed at construction and used to load the list, to
        /// create new notes and to filter refresh messages.
        /// </summary>
        private InfusionEntity _entity;
        /// <summary>
        /// One dialog view model serves both adding and editing. Each of those commands resets its
        /// DisplayName and Note before showing it, so neither property carries over from the
        /// previous dialog.
        /// </summary>
        private AddEditStandardNoteViewModel _enterDescriptionViewModel = new AddEditStandardNoteViewModel();
        private Cinch.ViewMode _currentViewMode = Cinch.ViewMode.EditMode;
        private System.ComponentModel.ICollectionView _standardNotesCollectionView;
        private ObservableCollectionWrapper<DONoteValue> _standardNotes;
        /// <summary>
        /// The static PropertyChangedEventArgs fields are built once from property lambdas, so
        /// every notification reuses the same args instance.
        /// </summary>
        public static readonly PropertyChangedEventArgs _standardNotesEventArgs = Cinch.ObservableHelper.CreateArgs<StandardNoteViewModel>(x => x.StandardNotes);
        private DONoteValue _selectedStandardNote;
        public static readonly PropertyChangedEventArgs _selectedStandardNoteEventArgs = Cinch.ObservableHelper.CreateArgs<StandardNoteViewModel>(x => x.SelectedStandardNote);
        /// <summary>
        /// Subscribers of NoteInserted are kept in this Cinch WeakEvent rather than in an ordinary
        /// delegate field. Only the insert command raises it.
        /// </summary>
        private readonly Cinch.WeakEvent<EventHandler<DataObjectEventArgs>> _noteInsertedEvent = new Cinch.WeakEvent<EventHandler<DataObjectEventArgs>>();

        private static PropertyChangedEventArgs currentViewModeChangeArgs = Cinch.ObservableHelper.CreateArgs<StandardNoteViewModel>(x => x.CurrentViewMode);
        private bool _hideInsert;
        public static readonly PropertyChangedEventArgs _hideInsertEventArgs = Cinch.ObservableHelper.CreateArgs<StandardNoteViewModel>(x => x.HideInsert);
        private bool _hideSelect;
        public static readonly PropertyChangedEventArgs _hideSelectEventArgs = InfObservableHelper.CreateArgs<StandardNoteViewModel>(x => x.HideSelect);
        /// <summary>
        /// Created on the first read of SelectModuleVM and then reused for every duplicate dialog.
        /// </summary>
        private SelectModuleViewModel _selectModuleVM;
        public static readonly PropertyChangedEventArgs _selectModuleVMEventArgs = Cinch.ObservableHelper.CreateArgs<StandardNoteViewModel>(x => x.SelectModuleVM);
        /// <summary>
        /// The duplicate command sets this to report that a copy was saved. The
        /// duplicate-and-delete command reads it to decide whether to delete the original.
        /// </summary>
        private bool _continueWithDelete;
        public static readonly PropertyChangedEventArgs _continueWithDeleteEventArgs = Cinch.ObservableHelper.CreateArgs<StandardNoteViewModel>(x => x.ContinueWithDelete);
        #endregion                

        /// <summary>
        /// The entity must be stored before StandardNotes is assigned, because the load at the end
        /// uses it. Assigning StandardNotes also makes the first note current, which selects it if
        /// there is one.
        /// </summary>
        public StandardNoteViewModel(InfusionEntity entity)
        {
            _entity = entity;
            // Each can-execute check is read from a property. Insert, delete, edit and select need
            // a selected note, while add, duplicate and duplicate-and-delete are always enabled.
            InsertStandardNoteCommand = new Cinch.SimpleCommand<Object, Object>(
            x => { return CanExecuteInsertStandardNoteCommand; }
            , ExecuteInsertStandardNoteCommand);

            AddStandardNoteCommand = new Cinch.SimpleCommand<Object, Object>(
            x => { return CanExecuteAddStandardNoteCommand; }
            , ExecuteAddStandardNoteCommand);

            DeleteStandardNoteCommand = new Cinch.SimpleCommand<Object, Object>(
            x => { return CanExecuteDeleteStandardNoteCommand; }
            , ExecuteDeleteStandardNoteCommand);

            EditStandardNoteCommand = new Cinch.SimpleCommand<Object, Object>(
            x => { return CanExecuteEditStandardNoteCommand; }
            , ExecuteEditStandardNoteCommand);

            DuplicateCommand = new Cinch.SimpleCommand<Object, Object>(
            x => { return CanExecuteDuplicateCommand; }
            , x => ExecuteDuplicateCommand());

            DuplicateAndDeleteCommand = new Cinch.SimpleCommand<object, object>(
            x => { return CanExecuteDuplicateAndDeleteCommand; }
            , x => ExecuteDuplicateAndDeleteCommand());

            SelectStandardNoteCommand = new Cinch.SimpleCommand<Object, Object>(
            x => { return CanExecuteSelectStandardNoteCommand; }
            , x => ExecuteSelectStandardNoteCommand());

            StandardNotes = new ObservableCollectionWrapper<DONoteValue>(CurrentClientHelper.ClientLookup.GetStandardNotes(_entity));

        }

        #region Commands

        #region InsertStandardNoteCommand

        private bool CanExecuteInsertStandardNoteCommand
        {
            get
            {
                return !(SelectedStandardNote == null);
            }
        }
        public Cinch.SimpleCommand<Object, Object> InsertStandardNoteCommand { get; private set; }
        /// <summary>
        /// Hands the selected note to the NoteInserted subscribers; what inserting it means is left
        /// to them.
        /// </summary>
        private void ExecuteInsertStandardNoteCommand(Object args)
        {
            try
            {
                _noteInsertedEvent.Raise(this, new DataObjectEventArgs(SelectedStandardNote));
            }
            catch (Exception ex)
            {
                ExceptionHelper.CheckExceptionType(ex, typeof(GlobalException));
                CurrentClientHelper.ClientAudit.LogException(ex, EventCategory.Client_Exception);
                _messageBoxService.ShowError(ex.Message);
            }
        }
        #endregion

        #region AddStandardNoteCommand

        private bool CanExecuteAddStandardNoteCommand
        {
            get
            {
                return true;
            }
        }
        public Cinch.SimpleCommand<Object,Object> AddStandardNoteCommand {get; private set;}
        /// <summary>
        /// Creates a blank note for this entity and lets the user fill it in a dialog. It saves
        /// only when the dialog returns true and a note is still set.
        /// </summary>
        private void ExecuteAddStandardNoteCommand(Object args)
        {
            try
            {
                _enterDescriptionViewModel.DisplayName = "Create new Standard Note";
                // A new note is requested from ClientLookup each time, so a cancelled add leaves
                // nothing behind in the dialog for the next one.
                _enterDescriptionViewModel.Note = CurrentClientHelper.ClientLookup.CreateStandardNote(_entity);

                var result = _uiVisualizerService.ShowDialog("Common.GenericWindow", _enterDescriptionViewModel);
                if (result.HasValue && result.Value && _enterDescriptionViewModel.Note != null)
                {
                    //Validation and Saving
                    bool okToSave = true;

                    // Warns when a loaded note already has an equal Data value. Answering No skips
                    // the save, while any other answer saves the duplicate description.
                    if (_standardNotes.FirstOrDefault(x => x.Data == _enterDescriptionViewModel.Note.Data) != null)
                    {
                        if (_messageBoxService.ShowYesNo(
                            string.Format("There is already a standard note with that description saved.{0}Save anyway?",
                                          Environment.NewLine),
                            Cinch.CustomDialogIcons.Question) == Cinch.CustomDialogResults.No)
                        {
                            okToSave = false;
                        }
                    }
                    if (okToSave)
                    {
                        CurrentClientHelper.ClientLookup.SaveStandardNote(_enterDescriptionViewModel.Note);
                        CurrentClientHelper.ClientAudit.LogEvent(EventLogEntryTypeInfusion.Information,
                                                                 EventCategory.Module_Specific_Event,
                                                                 "Standard Note Created",
                                                                 String.Format(
                                                                     "Standard Note with description '{0}' has been created.",
                                                                     _enterDescriptionViewModel.Note.Data));
                        // Saving does not touch the local list. The refresh message makes the
                        // matching sink reload the list from ClientLookup.
                        Cinch.Mediator.Instance.NotifyColleagues<InfusionEntity>("Common.RefreshStandardNotes", _entity);
                    }
                }
            }
            catch (Exception ex)
            {
                ExceptionHelper.CheckExceptionType(ex, typeof(GlobalException));
                _messageBoxService.ShowError("AddStandardNoteCommand Error:" + ex.Message);
                CurrentClientHelper.ClientAudit.LogException(ex,EventCategory.Client_Exception);
            }
        }
        #endregion

        #region DeleteStandardNoteCommand

        private bool CanExecuteDeleteStandardNoteCommand
        {
            get
            {
                return !(SelectedStandardNote == null);
            }
        }
        public Cinch.SimpleCommand<Object, Object> DeleteStandardNoteCommand { get; private set; }
        /// <summary>
        /// Deletes the selected note, logs its description and asks for a reload. It then moves the
        /// current position so that a neighbouring note becomes selected.
        /// </summary>
        private void ExecuteDeleteStandardNoteCommand(Object args)
        {
            try
            {
                 CurrentClientHelper.ClientLookup.DeleteStandardNote(SelectedStandardNote);
                // The log reads SelectedStandardNote after the delete call, so it still names the
                // removed note.
                CurrentClientHelper.ClientAudit.LogEvent(EventLogEntryTypeInfusion.Information,
                                         EventCategory.Module_Specific_Event,
                                         "Standard Note Deleted",
                                         String.Format("Standard Note with description '{0}' has been deleted.",
                                                       SelectedStandardNote.Data));
                Cinch.Mediator.Instance.NotifyColleagues<InfusionEntity>("Common.RefreshStandardNotes", _entity);
                // From here the code works on whatever view _standardNotesCollectionView holds
                // now, which is the reloaded list's view if the refresh sink ran during the
                // notification. An empty view leaves nothing to select, so the selection is
                // cleared directly, since the CurrentChanged handler ignores a null item.
                if (_standardNotesCollectionView.IsEmpty)
                {
                    SelectedStandardNote = null;
                }
                else
                {
                    // A position past the end has no item, so the code steps back onto the last
                    // note. Otherwise it advances to the next note, and the handler picks up the
                    // new current item.
                    if (_standardNotesCollectionView.IsCurrentAfterLast)
                    {
                        _standardNotesCollectionView.MoveCurrentToPrevious();
                    }
                    else
                    {
                        _standardNotesCollectionView.MoveCurrentToNext();
                    }
                    //When you delete the only note remaining and then reload, then there will only be one remaining
                    //and it will be current so move to the first record, so the selection is highlighted
                    if (((ObservableCollectionWrapper<DONoteValue>)_standardNotesCollectionView.SourceCollection).Count == 1)
                    {
                        _standardNotesCollectionView.MoveCurrentToFirst();
                    }
                }
            }
            catch(Exception ex)
            {
                ExceptionHelper.CheckExceptionType(ex, typeof(GlobalException));
                _messageBoxService.ShowError("DeleteStandardNoteCommand Error:" + ex.Message);
                CurrentClientHelper.ClientAudit.LogException(ex, EventCategory.Client_Exception);
            }
        }
        #endregion

        #region EditStandardNoteCommand

        private bool CanExecuteEditStandardNoteCommand
        {
            get
            {
                return !(SelectedStandardNote == null);
            }
        }
        public Cinch.SimpleCommand<Object, Object> EditStandardNoteCommand { get; private set; }
        /// <summary>
        /// Fetches the selected note again by its NoteValueID for the dialog and saves the edited
        /// copy. It then reselects that note in the refreshed list by its description.
        /// </summary>
        private void ExecuteEditStandardNoteCommand(Object args)
        {
            try
            {
                _enterDescriptionViewModel.DisplayName = "Edit Standard Note";
                // The dialog edits the note returned by GetStandardNote rather than the list item,
                // so a cancelled edit leaves the displayed note unchanged.
                _enterDescriptionViewModel.Note = CurrentClientHelper.ClientLookup.GetStandardNote(SelectedStandardNote.NoteValueID);
                var result = _uiVisualizerService.ShowDialog("Common.GenericWindow", _enterDescriptionViewModel);
                if (result.HasValue && result.Value && _enterDescriptionViewModel.Note != null)
                {
                    CurrentClientHelper.ClientLookup.SaveStandardNote(_enterDescriptionViewModel.Note);
                    // The old description comes from SelectedStandardNote, so this log must run
                    // before the selection is cleared below.
                    CurrentClientHelper.ClientAudit.LogEvent(EventLogEntryTypeInfusion.Information,
                                             EventCategory.Module_Specific_Event,
                                             "Standard Note Modified",
                                             String.Format(
                                                 "Standard Note with old description '{0}' has been modified.{1} New description is '{2}'",
                                                 SelectedStandardNote.Data,
                                                 Environment.NewLine,
                                                 _enterDescriptionViewModel.Note.Data));
                    Cinch.Mediator.Instance.NotifyColleagues<InfusionEntity>("Common.RefreshStandardNotes", _entity);

                    // Clearing first means that if no note matches the new description, the
                    // selection stays empty instead of keeping the pre-edit object, because the
                    // handler ignores a null current item.
                    SelectedStandardNote = null;
                    // Parking the view before any note makes the next MoveCurrentTo a real move,
                    // so CurrentChanged fires and the handler sets the selection.
                    _standardNotesCollectionView.MoveCurrentToPosition(-1);
                    // Matching is by equal Data, so when several notes share the new description
                    // the first one in list order is selected.
                    _standardNotesCollectionView.MoveCurrentTo(StandardNotes.FirstOrDefault(x => x.Data == _enterDescriptionViewModel.Note.Data));
                }
            }
            catch(Exception ex)
            {
                ExceptionHelper.CheckExceptionType(ex, typeof(GlobalException));
                _messageBoxService.ShowError("EditStandardNoteCommand Error:" + ex.Message);
                CurrentClientHelper.ClientAudit.LogException(ex, EventCategory.Client_Exception);
            }
        }

        #endregion

		#region DuplicateCommand

        private bool CanExecuteDuplicateCommand
        {
            get
            {
                return true;
            }
        }
        public Cinch.SimpleCommand<Object, Object> DuplicateCommand { get; private set; }
        
        /// <summary>
        /// Copies the selected note into the module the user picks; only Dispensary and Store are
        /// handled. It relies on a selected note, because DuplicateNote reads it.
        /// </summary>
        private void ExecuteDuplicateCommand()
        {
            try
            {
                // Resetting here means a cancelled dialog, another module, or an exception before
                // the save all leave the flag false.
                ContinueWithDelete = false;
                var result = _uiVisualizerService.ShowDialog("Common.GenericWindow", SelectModuleVM);
                if (result.HasValue && result.Value)
                {
                    // SelectedModule is parsed as an InfusionModules name, and a value that does
                    // not parse throws and is handled by the catch below. Any other parsed module
                    // matches neither case and does nothing.
                    switch (((InfusionModules)Enum.Parse(typeof(InfusionModules), SelectModuleVM.SelectedModule)))
                    {
                        case InfusionModules.Dispensary:
                            // The new note is created for the target entity, filled from the
                            // selection and saved. No refresh message is sent from here.
                            DONoteValue note = CurrentClientHelper.ClientLookup.CreateStandardNote(InfusionEntity.Dispensary);
                            DuplicateNote(note);
                            //Save note
                            CurrentClientHelper.ClientLookup.SaveStandardNote(note);
                            // The flag is set only after SaveStandardNote returns, so a save that
                            // throws never allows the delete.
                            ContinueWithDelete = true;
                            break;
                         case InfusionModules.Store:
                            DONoteValue newNote = CurrentClientHelper.ClientLookup.CreateStandardNote(InfusionEntity.Store);
                            DuplicateNote(newNote);
                            //Save note
                            CurrentClientHelper.ClientLookup.SaveStandardNote(newNote);
                            ContinueWithDelete = true;
                            break;
                    }
                }
                else
                {
                    ContinueWithDelete = false;
                }
            }
            catch (Exception ex)
            {
                ExceptionHelper.CheckExceptionType(ex, typeof(GlobalException));
                _messageBoxService.ShowError("DuplicateCommand Error:" + ex.Message);
                CurrentClientHelper.ClientAudit.LogException(ex, EventCategory.Client_Exception);
            }
        }
		#endregion region

        #region DuplicateAndDeleteCommand

        private bool CanExecuteDuplicateAndDeleteCommand
        {
            get
            {
                return true;
            }
        }
        public Cinch.SimpleCommand<Object, Object> DuplicateAndDeleteCommand { get; private set; }
        /// <summary>
        /// Moves a note by running the duplicate command, which shows the module dialog, and then
        /// deleting the original only when that command reported a saved copy.
        /// </summary>
        private void ExecuteDuplicateAndDeleteCommand()
        {
            try
            {
                // The duplicate runs through its command object, so its own catch handles its
                // errors, and the ContinueWithDelete flag is how this method learns whether the
                // copy was saved.
                DuplicateCommand.Execute(true);
                if (ContinueWithDelete)
                {
                    DeleteStandardNoteCommand.Execute(true);
                }
            }
            catch (Exception ex)
            {
                ExceptionHelper.CheckExceptionType(ex, typeof(GlobalException));
                _messageBoxService.ShowError("DuplicateAndDeleteCommand Error:" + ex.Message);
                CurrentClientHelper.ClientAudit.LogException(ex, EventCategory.Client_Exception);
            }
        }
        #endregion         

        #region InsertStandardCommand

        private bool CanExecuteSelectStandardNoteCommand
        {
            get
            {
                return !(SelectedStandardNote == null);
            }
        }
        public Cinch.SimpleCommand<Object, Object> SelectStandardNoteCommand { get; private set; }
        /// <summary>
        /// Broadcasts "Common.StandardNoteSelected" with the value true; the message carries no
        /// note.
        /// </summary>
        private void ExecuteSelectStandardNoteCommand()
        {
            try
            {
                Cinch.Mediator.Instance.NotifyColleagues<bool>("Common.StandardNoteSelected", true);
            }
            catch (Exception ex)
            {
                ExceptionHelper.CheckExceptionType(ex, typeof(GlobalException));
                _messageBoxService.ShowError(ex.Message);
                CurrentClientHelper.ClientAudit.LogException(ex, EventCategory.Client_Exception);
            }
        }
        #endregion
        #endregion
        #region Public
        #region Properties
        /// <summary>
        /// Replacing the list rebinds selection tracking to the new list's default view.
        /// </summary>
        public ObservableCollectionWrapper<DONoteValue> StandardNotes
        {
            get
            {
                return _standardNotes;
            }
            set
            {
                _standardNotes = value;
                NotifyPropertyChanged(_standardNotesEventArgs);
                // Unhooks the previous view first so that its CurrentChanged can no longer change
                // the selection.
                if (_standardNotesCollectionView != null)
                    _standardNotesCollectionView.CurrentChanged -= ThumbnailCollectionView_CurrentChanged;
                // GetDefaultView returns the view WPF shares for this collection, so controls
                // bound to the same list see the same current item.
                _standardNotesCollectionView = System.Windows.Data.CollectionViewSource.GetDefaultView(_standardNotes);
                _standardNotesCollectionView.CurrentChanged += ThumbnailCollectionView_CurrentChanged;
                // Makes the first note current, which the handler turns into the selection. An
                // empty list has no current item, and the handler then leaves the selection as it
                // was.
                _standardNotesCollectionView.MoveCurrentToPosition(0);
            }
        }

        public DONoteValue SelectedStandardNote
        {
            get
            {
                return _selectedStandardNote;
            }
            set
            {
                // Assigning the same reference is ignored, so no PropertyChanged is raised for it.
                if (_selectedStandardNote == value)
                    return;
                _selectedStandardNote = value;
                NotifyPropertyChanged(_selectedStandardNoteEventArgs);
            }
        }

        public override Cinch.ViewMode CurrentViewMode
        {
            get
            {
                return _currentViewMode;
            }
            set
            {
                // The mode is stored both in the base class and in a local field, and the getter
                // returns the local one.
                base.CurrentViewMode = value;
                _currentViewMode = value;
                NotifyPropertyChanged(currentViewModeChangeArgs);
            }
        }

        /// <summary>
        /// Plain notifying flags for the view; no code in this class reads HideInsert or
        /// HideSelect.
        /// </summary>
        public bool HideInsert
        {
            get
            {
                return _hideInsert;
            }

            set
            {
                if (_hideInsert == value)
                {
                    return;
                }
                _hideInsert = value;
                NotifyPropertyChanged(_hideInsertEventArgs);
            }
        }

        public bool HideSelect
        {
            get
            {
                return _hideSelect;
            }

            set
            {
                if (_hideSelect == value)
                {
                    return;
                }
                _hideSelect = value;
                NotifyPropertyChanged(_hideSelectEventArgs);
            }
        }

        public SelectModuleViewModel SelectModuleVM
        {
            get
            {
                // Created lazily on first read, so the duplicate command always has a dialog view
                // model to show.
                if (_selectModuleVM == null)
                {
                    _selectModuleVM = new SelectModuleViewModel();
                }
                return _selectModuleVM;
            }
            set
            {
                if (_selectModuleVM == value)
                    return;
                _selectModuleVM = value;
                NotifyPropertyChanged(_selectModuleVMEventArgs);
            }
        }

        /// <summary>
        /// Raises PropertyChanged only when the value actually changes.
        /// </summary>
        public bool ContinueWithDelete
        {
            get
            {
                return _continueWithDelete;
            }

            set
            {
                if (_continueWithDelete == value)
                {
                    return;
                }
                _continueWithDelete = value;
                NotifyPropertyChanged(_continueWithDeleteEventArgs);
            }
        }
        #endregion

        #region Event Handlers
        /// <summary>
        /// Copies the view's current item into SelectedStandardNote. A null current item, such as
        /// before the first or after the last note, is ignored, so the previous selection stays.
        /// </summary>
        private void ThumbnailCollectionView_CurrentChanged(object sender, EventArgs e)
        {
            if (_standardNotesCollectionView.CurrentItem != null)
            {
                SelectedStandardNote = _standardNotesCollectionView.CurrentItem as DONoteValue;
            }
        }

        #endregion

        #region Methods

        /// <summary>
        /// Copies the description and title of the selected note into a newly created note. It
        /// stamps the note as created now by the current session's user, and the note's entity
        /// comes from how it was created.
        /// </summary>
        private void DuplicateNote(DONoteValue note)
        {
            note.Data = SelectedStandardNote.Data;
            note.Title = SelectedStandardNote.Title;
            note.CreatedBy = CurrentUserSession.User.UserID;
            note.CreatedByName = CurrentUserSession.User.Username;
            note.CreatedDate = System.DateTime.Now;
        }

        #endregion

        #region NoteInserted Event

        /// <summary>
        /// This insert event is raised when an insert is intended within the current form
        /// </summary>
        public event EventHandler<DataObjectEventArgs> NoteInserted
        {
            add
            {
                _noteInsertedEvent.Add(value);
            }
            remove
            {
                _noteInsertedEvent.Remove(value);
            }
        }

        #endregion
        #endregion
        #region Messages
        #region RefreshStandardNotes
        /// <summary>
        /// Reloads the list when a refresh message arrives, then handles the single-note case.
        /// </summary>
        [Cinch.MediatorMessageSink("Common.RefreshStandardNotes")]
        private void RefreshStandardNotesMessageSink(InfusionEntity entity)
        {
            // Only a message for this view model's entity reloads the list. The reload goes
            // through the setter, which builds a new view and makes its first note current.
            if (entity == _entity)
            {
                StandardNotes = new ObservableCollectionWrapper<DONoteValue>(CurrentClientHelper.ClientLookup.GetStandardNotes(_entity));
            }
            // This check runs for any entity, so with exactly one note loaded that note is made
            // current and selected even when another entity's list was refreshed. Setting
            // SelectedStandardNote directly covers the case where the move raises no
            // CurrentChanged because the note is already current.
            if (((ObservableCollectionWrapper<DONoteValue>)_standardNotesCollectionView.SourceCollection).Count == 1)
            {
                _standardNotesCollectionView.MoveCurrentToFirst();
                SelectedStandardNote = StandardNotes.First();
            }
        }
	    #endregion   
        #endregion
    }
}
