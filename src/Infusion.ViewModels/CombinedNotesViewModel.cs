/*
 * Keeps a free-text note and a lazily built standard-note model for one entity, with both in the
 * same view mode. When the standard-note model raises NoteInserted, the inserted text is appended
 * to Notes on its own line. Reading StandardNoteVM or setting CurrentViewMode creates that model
 * on first use, and Notes must be assigned before a note is inserted, since the handler reads its
 * current value.
 */
using System;
using System.ComponentModel;
using System.Linq;
using System.Linq.Expressions;
using Cinch;
using Infusion.BusinessUtilities.Events;
using Infusion.CommonUtilities;
using Infusion.DataObjects;

namespace Infusion.ViewModels
{
    public class CombinedNotesViewModel : InfViewModelBase
    {
        /// <summary>
        /// Passed on to the standard-note model when it is created.
        /// </summary>
        private InfusionEntity _entity;

        public ICollectionView _noteCollectionView;

        //Whether we are in viewing or editing mode
        private Cinch.ViewMode _currentViewMode;

        //Property Changed Events
        private static readonly PropertyChangedEventArgs _notesChangeArgs = ObservableHelper.CreateArgs<CombinedNotesViewModel>(x => x.Notes);

        //Notes
        private DataWrapper<string> _notes;

        //SNO
        private StandardNoteViewModel _standardNote;

        //CON
        public static readonly PropertyChangedEventArgs _standardNoteEventArgs = ObservableHelper.CreateArgs<CombinedNotesViewModel>(x => x.StandardNoteVM);

        //Constructor
        public CombinedNotesViewModel(InfusionEntity entity)
        {
            _entity = entity;
        }

        public override Cinch.ViewMode CurrentViewMode
        {
            get
            {
                return _currentViewMode;
            }
            set
            {
                if (_currentViewMode == value)
                    return;

                _currentViewMode = value;
                // This goes through the property getter, so a mode change builds the standard-note
                // model if none exists yet and hands it the new mode.
                StandardNoteVM.CurrentViewMode = _currentViewMode;
                NotifyPropertyChanged(_currentViewModeEventArgs);
            }
        }

        public DataWrapper<string> Notes
        {
            get
            {
                return _notes;
            }
            set
            {
                if (_notes == value)
                    return;

                _notes = value;
                NotifyPropertyChanged(_notesChangeArgs);
            }
        }

        public StandardNoteViewModel StandardNoteVM
        {
            get
            {
                if (_standardNote == null)
                {
                    // Only a model built here gets the current mode and the NoteInserted hookup;
                    // one assigned through the setter keeps whatever mode and subscriptions it
                    // already has.
                    _standardNote = new StandardNoteViewModel(_entity);
                    StandardNoteVM.CurrentViewMode = _currentViewMode;
                    _standardNote.NoteInserted += _standardNote_NoteInserted;
                }

                return _standardNote;
            }
            set
            {
                if (_standardNote == value)
                    return;

                _standardNote = value;
                NotifyPropertyChanged(_standardNoteEventArgs);
            }
        }

        //This event is received back when the user inserts a note from the standard notes screen
        //We need to add the note to the combined note view before we save everything to the DB
        //We'll do that here...
        private void _standardNote_NoteInserted(object sender, DataObjectEventArgs e)
        {
            DONoteValue note = (DONoteValue)e.DataObject;
            // The separator is added only when text already exists: empty text plus "B" gives "B",
            // while "A" plus "B" gives "A", a newline, then "B".
            if (Notes.DataValue.Length > 0)
            {
                Notes.DataValue += Environment.NewLine;
            }
            Notes.DataValue += note.Data;
            // Only the wrapped value changed, not the Notes reference, so the setter's
            // notification never runs and the change is announced here.
            NotifyPropertyChanged(_notesChangeArgs);
        }
    }
}
