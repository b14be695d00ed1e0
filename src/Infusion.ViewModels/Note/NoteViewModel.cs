/*
 * Keeps the notes of one entity, given by an ID and an entity value, and offers add, edit and
 * delete commands over them. The notes sit in an observable collection whose default collection
 * view drives the selection: when the view's current item changes, SelectedNote follows it, and
 * the edit and delete commands are enabled from that note and the current user's rights. Adding
 * and editing share one lazily created ManageNoteViewModel shown in a generic dialog window, and
 * the dialog result decides whether the change is kept. Notes that arrive with an EntityID of -1,
 * such as those inserted through the lazily created standard-note child view model, are swapped
 * for fresh notes created for this entity. Notes must be assigned before the commands are used,
 * since they work on the collection and its view.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Windows.Data;
using MEFedMVVM.ViewModelLocator;
using Infusion.DataObjects;
using Cinch;
using Infusion.BFProxy;
using Infusion.CommonUtilities;
using Infusion.CommonUtilities.Helpers;
using Infusion.BusinessUtilities.Events;


namespace Infusion.ViewModels
{
    [ExportViewModel("NoteViewModel", true)]
    public class NoteViewModel : InfViewModelBase
    {


        #region Fields

        /// <summary>
        /// Passed with _entity to CreateNoteValue whenever a note is made for this entity.
        /// </summary>
        private int _entityID;
        private InfusionEntity _entity;

        /// <summary>
        /// View over _notes whose current item sets SelectedNote; it is rebuilt each time Notes
        /// gets a new collection.
        /// </summary>
        public ICollectionView _noteCollectionView;

        /// <summary>
        /// Created on the first add or edit and reused for later dialogs; its Note is overwritten
        /// before every dialog.
        /// </summary>
        private ManageNoteViewModel _manageNoteViewModel;
        private ObservableCollection<DONoteValue> _notes;
        public static readonly PropertyChangedEventArgs _notesEventArgs = ObservableHelper.CreateArgs<NoteViewModel>(x => x.Notes);
        private ViewMode _currentViewMode = ViewMode.EditRow;
        private DONoteValue _selectedNote;
        public static readonly PropertyChangedEventArgs _selectedNoteEventArgs = ObservableHelper.CreateArgs<NoteViewModel>(x => x.SelectedNote);


        private StandardNoteViewModel _standardNote;
        public static readonly PropertyChangedEventArgs _standardNoteEventArgs = ObservableHelper.CreateArgs<NoteViewModel>(x => x.StandardNoteVM);

        #endregion


        #region Constructors

        public NoteViewModel(int entityID, InfusionEntity entity)
        {
            _entityID = entityID;
            _entity = entity;

            AddNoteCommand = new SimpleCommand<Object, Object>(
                x => CanExecuteAddNoteCommand,
                ExecuteAddNoteCommand);

            EditNoteCommand = new SimpleCommand<Object, Object>(
                x => CanExecuteEditNoteCommand,
                ExecuteEditNoteCommand);

            DeleteNoteCommand = new SimpleCommand<Object, Object>(
                x => CanExecuteDeleteNoteCommand,
                ExecuteDeleteNoteCommand);
        }

        #endregion


        #region Commands

        #region AddNoteCommand

        private Boolean CanExecuteAddNoteCommand
        {
            get { return true; }
        }

        public SimpleCommand<Object, Object> AddNoteCommand
        {
            get;
            private set;
        }

        /// <summary>
        /// Builds a fresh note for this entity and shows it in the dialog. Only a true result adds
        /// it; a false or null result drops it. Moving the view's current item to the new note
        /// raises CurrentChanged, which makes it SelectedNote.
        /// </summary>
        private void ExecuteAddNoteCommand(Object args)
        {
            try
            {
                if (_manageNoteViewModel == null)
                {
                    _manageNoteViewModel = new ManageNoteViewModel();
                }

                _manageNoteViewModel.Note = CurrentClientHelper.ClientCommon.CreateNoteValue(_entityID, _entity);

                Nullable<bool> retVal = _uiVisualizerService.ShowDialog("Common.GenericWindow", _manageNoteViewModel);

                if (retVal.HasValue == true && retVal.Value == true)
                {
                    _notes.Add(_manageNoteViewModel.Note);
                    _noteCollectionView.MoveCurrentTo(_manageNoteViewModel.Note);
                }


            }
            catch (Exception ex)
            {
                // Failures are logged to the audit log and shown to the user rather than thrown.
                ExceptionHelper.CheckExceptionType(ex, typeof(CommonUtilities.Exceptions.GlobalException));
                CurrentClientHelper.ClientAudit.LogException(ex, EventCategory.Exception);
                _messageBoxService.ShowError(ex.Message);
            }
        }

        #endregion

        #region EditNoteCommand

        private Boolean CanExecuteEditNoteCommand
        {
            get
            {
                // Editing is allowed when a note is selected and it is flagged CanEdit, the
                // current user created it, or the user is a super user or system administrator.
                return SelectedNote != null && (SelectedNote.CanEdit || SelectedNote.CreatedBy == CurrentUserSession.User.UserID || CurrentUserSession.User.IsSuperUser || CurrentUserSession.User.IsSysAdmin);
            }
        }

        public SimpleCommand<Object, Object> EditNoteCommand
        {
            get;
            private set;
        }

        private void ExecuteEditNoteCommand(Object args)
        {
            try
            {
                if (_manageNoteViewModel == null)
                {
                    _manageNoteViewModel = new ManageNoteViewModel();
                }

                // The dialog works on the selected note object itself. BeginEdit opens an edit
                // that EndEdit commits or CancelEdit rolls back below.
                _manageNoteViewModel.Note = SelectedNote;
                _manageNoteViewModel.Note.BeginEdit();

                Nullable<bool> retVal = _uiVisualizerService.ShowDialog("Common.GenericWindow", _manageNoteViewModel);

                if (retVal.HasValue == true && retVal.Value == true)
                {
                    _manageNoteViewModel.Note.EndEdit();
                    // An accepted edit marks the note dirty.
                    _manageNoteViewModel.Note.IsDirty = true;
                }
                else
                {
                    // After rolling back, the default view is fetched again and refreshed so bound
                    // rows show the restored values.
                    _manageNoteViewModel.Note.CancelEdit();
                    _noteCollectionView = CollectionViewSource.GetDefaultView(_notes);
                    _noteCollectionView.Refresh();

                }
            }
            catch (Exception ex)
            {
                ExceptionHelper.CheckExceptionType(ex, typeof(CommonUtilities.Exceptions.GlobalException));
                CurrentClientHelper.ClientAudit.LogException(ex, EventCategory.Exception);
                _messageBoxService.ShowError(ex.Message);
            }
        }


        #endregion

        #region DeleteNoteCommand

        private Boolean CanExecuteDeleteNoteCommand
        {
            get
            {
                // Same rule as editing, but based on the note's CanDelete flag.
                return SelectedNote != null && (SelectedNote.CanDelete ||  SelectedNote.CreatedBy == CurrentUserSession.User.UserID || CurrentUserSession.User.IsSuperUser || CurrentUserSession.User.IsSysAdmin); 
            }
        }

        public SimpleCommand<Object, Object> DeleteNoteCommand
        {
            get;
            private set;
        }

        private void ExecuteDeleteNoteCommand(Object args)
        {
            try
            {
                // Removal happens only after a Yes answer. It raises CollectionChanged with no new
                // items, so the key-fixing handler does nothing.
                if (_messageBoxService.ShowYesNo("Are you sure you wish to delete the selected note?", CustomDialogIcons.Question) == CustomDialogResults.Yes)
                {
                    var note = SelectedNote;
                    Notes.Remove(note);
                }


            }
            catch (Exception ex)
            {
                ExceptionHelper.CheckExceptionType(ex, typeof(CommonUtilities.Exceptions.GlobalException));
                CurrentClientHelper.ClientAudit.LogException(ex, EventCategory.Exception);
                _messageBoxService.ShowError(ex.Message);
            }
        }


        #endregion

        #endregion


        #region Public Properties

        public override ViewMode CurrentViewMode
        {
            get
            {
                return _currentViewMode;
            }
            set
            {

                // Sets the base value and keeps a local copy, which the getter returns.
                base.CurrentViewMode = value;
                _currentViewMode = value;
                
                this.NotifyPropertyChanged(_currentViewModeEventArgs);
            }
        }

        public ObservableCollection<DONoteValue> Notes
        {
            get { return _notes; }
            set
            {
                // Assigning the same instance does nothing, so the view and its handlers are not
                // rebuilt.
                if (_notes == value) return;
                _notes = value;
                this.NotifyPropertyChanged(_notesEventArgs);

                // Detaches from the old view so that changes to the previous collection no longer
                // reach this view model.
                if (_noteCollectionView != null)
                {
                    _noteCollectionView.CurrentChanged -= NoteCollectionView_CurrentChanged;
                    _noteCollectionView.CollectionChanged -= _noteCollectionView_CollectionChanged;

                    _noteCollectionView = null;
                }

                _noteCollectionView = CollectionViewSource.GetDefaultView(_notes);
                // Moving to -1 before the handler is attached and then to 0 afterwards ensures
                // CurrentChanged fires. SelectedNote then becomes the first note, or null when the
                // collection is empty.
                _noteCollectionView.MoveCurrentToPosition(-1);
                // Removing before adding keeps the handler from being attached twice.
                _noteCollectionView.CollectionChanged -= _noteCollectionView_CollectionChanged;
                _noteCollectionView.CollectionChanged += _noteCollectionView_CollectionChanged;
                _noteCollectionView.CurrentChanged += new EventHandler(NoteCollectionView_CurrentChanged);
                _noteCollectionView.MoveCurrentToPosition(0);

            }
        }

        /// <summary>
        /// No equality check, so every assignment raises PropertyChanged.
        /// </summary>
        public DONoteValue SelectedNote
        {
            get { return _selectedNote; }
            set
            {
                _selectedNote = value;
                this.NotifyPropertyChanged(_selectedNoteEventArgs);
            }
        }

        /// <summary>
        /// On first read, creates the child for this entity, subscribes to its NoteInserted event
        /// and registers it in ChildVMs. The setter swaps the instance without subscribing.
        /// </summary>
        public StandardNoteViewModel StandardNoteVM
        {
            get
            {
                if (_standardNote == null)
                {
                    _standardNote = new StandardNoteViewModel(_entity);
                    _standardNote.NoteInserted += new EventHandler<DataObjectEventArgs>(_standardNote_NoteInserted);
                    ChildVMs.Add(_standardNote);
                }
                return _standardNote;
            }
            set
            {
                if (_standardNote == value) return;
                _standardNote = value;
                this.NotifyPropertyChanged(_standardNoteEventArgs);
            }
        }


        #endregion


        #region Event Handlers

        private void NoteCollectionView_CurrentChanged(object sender, EventArgs e)
        {
            // Becomes null when there is no current item or it is not a DONoteValue.
            this.SelectedNote = _noteCollectionView.CurrentItem as DONoteValue;
        }

        void _noteCollectionView_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            try
            {
                // Detached while it runs because it removes from and adds to _notes itself, which
                // would re-enter this handler. The finally block reattaches it even if an
                // exception is thrown.
                _noteCollectionView.CollectionChanged -= _noteCollectionView_CollectionChanged;

                if (e.NewItems != null && e.NewItems.Count > 0)
                {
                    // now lets fix the keys if need be
                    List<DONoteValue> standardNotes = new List<DONoteValue>();

                    foreach (DONoteValue n in e.NewItems)
                    {
                        // Example: an added note with EntityID -1 and Data "x" is removed and
                        // replaced by a new note for this entity with an empty Title, Data "x" and
                        // the current time as CreatedDate.
                        if (n.EntityID == -1)
                        {
                            DONoteValue note = CurrentClientHelper.ClientCommon.CreateNoteValue(this._entityID, this._entity);
                            note.Title = string.Empty;
                            note.Data = n.Data;
                            note.CreatedDate = DateTime.Now;

                            _notes.Remove(n);
                            standardNotes.Add(note);
                        }
                    }

                    // Replacements are added only after the loop over NewItems has finished.
                    if (standardNotes.Count > 0)
                    {
                        foreach (DONoteValue sn in standardNotes)
                        {
                            _notes.Add(sn);
                        }

                        // Raised although the collection instance has not changed.
                        this.NotifyPropertyChanged(NoteViewModel._notesEventArgs);
                    }



                }
            }
            finally
            {
                _noteCollectionView.CollectionChanged += _noteCollectionView_CollectionChanged;
            }
        }


        void _standardNote_NoteInserted(object sender, DataObjectEventArgs e)
        {
            // The note goes through CollectionChanged like any other addition, so one with
            // EntityID -1 is replaced there.
            _notes.Add((DONoteValue)(object)e.DataObject);
        }

        #endregion
    }
}
