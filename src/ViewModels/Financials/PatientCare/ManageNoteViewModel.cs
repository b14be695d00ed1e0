/*
 * Holds one note inside a popup and exposes an OK command that closes the popup with true, plus an
 * edit-check command whose handler has no body. CanDeleteEnabled is worked out from the note and
 * the current user session. The NonShared creation policy gives each MEF import its own instance.
 */
using System;
using System.ComponentModel;
using System.ComponentModel.Composition;
using System.Windows;

using Cinch;

using Infusion.BFProxy;
using Infusion.DataObjects;
using Infusion.CommonUtilities;
using Infusion.CommonUtilities.Helpers;
using MEFedMVVM.ViewModelLocator;

namespace Infusion.ViewModels
{
    [PartCreationPolicy(CreationPolicy.NonShared)]
    [ExportViewModel("ManageNoteViewModel", true)]
    public class ManageNoteViewModel : InfEditableValidatingViewModelBase
    {

        #region Ctor
        /// <summary>
        /// Default ctor
        /// </summary>
        public ManageNoteViewModel()
        {
            // Both commands can always run, and each pairs a can-execute delegate with its execute
            // delegate.
            OKCommand = new SimpleCommand<object, object>(
                x => CanExecuteOKCommand, ExecuteOKCommand);
            EditCheckChangedCommand = new SimpleCommand<object, object>(
                x => CanExecuteEditCheckChangedCommand, ExecuteEditCheckChangedCommand);
        }
        #endregion

        #region Data

        #region DomainObject
        private DONoteValue _note;
        public static readonly PropertyChangedEventArgs _noteEventArgs =
            ObservableHelper.CreateArgs<ManageNoteViewModel>(x => x.Note);
        #endregion

        /// <summary>
        /// The setter compares against and stores this field, but the getter never reads it.
        /// Setting a value can therefore raise a change without changing what is returned.
        /// </summary>
        private bool _canDeleteEnabled = false;

        public static readonly PropertyChangedEventArgs _canDeleteEnabledEventArgs =
            ObservableHelper.CreateArgs<ManageNoteViewModel>(x => x.CanDeleteEnabled);

        #endregion
        #region Properties
        /// <summary>
        /// OK ICommand.
        /// </summary>
        private bool CanExecuteOKCommand
        {
            get { return true; }
        }
        /// <summary>
        /// OK ICommand.
        /// </summary>
        public SimpleCommand<Object, Object> OKCommand { get; private set; }
        /// <summary>
        /// Execute OKCommand ICommand.
        /// </summary>
        private void ExecuteOKCommand(object args)
        {
            try
            {
               // A failure while closing is checked for its type, logged as Unexpected and shown
               // with an "OKCommand Error:" prefix.
               CloseActivePopUpCommand.Execute(true);
            }
            catch (Exception ex)
            {
                ExceptionHelper.CheckExceptionType(ex, typeof(CommonUtilities.Exceptions.GlobalException));
                CurrentClientHelper.ClientAudit.LogException(ex, Infusion.CommonUtilities.EventCategory.Unexpected);
                _messageBoxService.ShowError("OKCommand Error:" + ex.Message);
            }
        }

        /// <summary>
        /// CanExecute EditCheckChangedCommand ICommand.
        /// </summary>
        private bool CanExecuteEditCheckChangedCommand
        {
            get { return true; }
        }
        /// <summary>
        /// EditCheckChangedCommand ICommand.
        /// </summary>
        public SimpleCommand<object, object> EditCheckChangedCommand { get; private set; }
        /// <summary>
        /// Execute EditCheckChangedCommand ICommand.
        /// </summary>
        private void ExecuteEditCheckChangedCommand(object param)
        {
            
        }
        /// <summary>
        /// Gets/sets the Note property.
        /// </summary>
        public DONoteValue Note
        {
            get { return _note; }
            set
            {
                // Setting Note raises a change only for Note, not for CanDeleteEnabled.
                if (_note != value)
                {
                    _note = value;
                    NotifyPropertyChanged(_noteEventArgs);
                }
            }
        }

        public bool CanDeleteEnabled
        {
            // This is true if any one condition holds: the note allows deletion, the current user
            // created it, or the user is a super user or a system administrator. For example, a
            // note created by another user with CanDelete false, viewed by a system administrator,
            // gives true. Note and CurrentUserSession.User must not be null.
            get { return Note.CanDelete || 
                Note.CreatedBy == CurrentUserSession.User.UserID || 
                CurrentUserSession.User.IsSuperUser 
                || CurrentUserSession.User.IsSysAdmin; 
            }
            set
            {
                if (_canDeleteEnabled == value)
                {
                    return;
                }

                _canDeleteEnabled = value;
                NotifyPropertyChanged(_canDeleteEnabledEventArgs);
            }
        }
        #endregion
    }
}
