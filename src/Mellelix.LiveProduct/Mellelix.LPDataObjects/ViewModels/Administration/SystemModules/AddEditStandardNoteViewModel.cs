/*
 * Backs a popup that edits the standard note held in Note. The view binds to Note, and the OK
 * command simply closes the active popup with a true result, without validating or copying any
 * values. Failures that reach the catch block are logged to the client audit and then shown in an
 * error box.
 */
using System;
using System.ComponentModel;
using System.ComponentModel.Composition;
using Cinch;
using Infusion.CommonUtilities;
using Infusion.CommonUtilities.Exceptions;
using Infusion.CommonUtilities.Helpers;
using Infusion.DataObjects;
using Infusion.DataObjects.Helpers;
using MEFedMVVM.ViewModelLocator;
using System.Windows.Threading;
using System.Windows;

namespace Infusion.ViewModels
{
    [ExportViewModel("AddEditStandardNoteViewModel", true)]
    [PartCreationPolicy(CreationPolicy.NonShared)]
    public class AddEditStandardNoteViewModel : InfEditableValidatingViewModelBase
    {
        #region Fields
        private DONoteValue _note;
        public static readonly PropertyChangedEventArgs _noteEventArgs = ObservableHelper.CreateArgs<AddEditStandardNoteViewModel>(x => x.Note);
        #endregion

        public AddEditStandardNoteViewModel()
            : base()
        {
            // The can-execute delegate ignores its argument and reads CanExecuteOKCommand, which
            // is always true, so OK stays enabled whatever the note holds.
            OKCommand = new SimpleCommand<object, object>(x => CanExecuteOKCommand, ExecuteOKCommand);
        }

        #region Commands
        private bool CanExecuteOKCommand
        {
            get
            {
                // No field checks are made here, so a note with empty fields can still be
                // confirmed.
                return true;
            }
        }

        /// <summary>
        /// Overrides the default save command to remove the validation checking since some of the fields may be empty.
        /// </summary>
        public SimpleCommand<object, object> OKCommand { get; private set; }

        private void ExecuteOKCommand(object args)
        {
            try
            {
                // Close the add/edit window
                CloseActivePopUpCommand.Execute(true);

            }
            catch (Exception ex)
            {
                // Need this different type of exception not to be handled here.
                ExceptionHelper.CheckExceptionType(ex, typeof(GlobalException));

                CurrentClientHelper.ClientAudit.LogException(ex, EventCategory.DataAccess);
                // The message is prefixed with "OKCommand Error:" so the user can tell this
                // failure apart from other errors.
                _messageBoxService.ShowError("OKCommand Error:" + ex.Message);
            }
        }
        #endregion

        #region Properties
        public DONoteValue Note
        {
            get { return _note; }
            set
            {
                // This is a reference comparison, so assigning the same instance again raises no
                // change notification.
                if (_note == value) return;
                _note = value;
                NotifyPropertyChanged(_noteEventArgs);
            }
        }
        #endregion 
    }
}
