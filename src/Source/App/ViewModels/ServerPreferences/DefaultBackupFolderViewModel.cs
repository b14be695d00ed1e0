/*
 * Lets the user view and change the server's default backup folder. The constructor loads the
 * current value from the server into NewFolderPath, the view edits that property, and
 * SetFolderCommand sends it back to the server.
 */
using System;
using Cinch;
using Infusion.BFProxy;
using Infusion.CommonUtilities;
using Infusion.CommonUtilities.Exceptions;
using Infusion.CommonUtilities.Helpers;
using MEFedMVVM.ViewModelLocator;

namespace Infusion.ViewModels
{
    [ExportViewModel("DefaultBackupFolderViewModel", true)]
    public class DefaultBackupFolderViewModel : InfViewModelBase
    {
        public DefaultBackupFolderViewModel()
        {
            DisplayName = "Default Backup Folder";

            // The folder is loaded only here, so a change made elsewhere does not show until a new
            // instance is created.
            NewFolderPath = CurrentClientHelper.ClientAdmin.GetDefaultBackupFolder();


            SetFolderCommand = new SimpleCommand<object, object>(x => CanExecuteSetFolderCommand, x => ExecuteSetFolderCommand());
        }

        private string newFolderPath;

        public static readonly System.ComponentModel.PropertyChangedEventArgs newFolderPathEventArgs = ObservableHelper.CreateArgs<DefaultBackupFolderViewModel>(x => x.NewFolderPath);
        public string NewFolderPath
        {
            get { return newFolderPath; }
            set
            {
                if (newFolderPath == value)
                    return;
                newFolderPath = value;

                // Update bindings, no broadcast
                NotifyPropertyChanged(newFolderPathEventArgs);
            }

        }

        #region SetFolder Command

        private bool CanExecuteSetFolderCommand { get { return true; } }

        public SimpleCommand<object, object> SetFolderCommand { get; private set; }

        /// <summary>
        /// The path is sent exactly as entered, with no local check. A server error is shown to the
        /// user with the exception's Source as its log ID and is recorded in the audit log.
        /// </summary>
        private void ExecuteSetFolderCommand()
        {
            try
            {
                CurrentClientHelper.ClientAdmin.SetDefaultBackupFolder(NewFolderPath);
            }
            catch (Exception ex)
            {
                ExceptionHelper.CheckExceptionType(ex, typeof(GlobalException));
                _messageBoxService.ShowError(ex.Message + Environment.NewLine + Environment.NewLine + "Technical Location: SetFolderCommand  LogID:" + ex.Source.ToString());
                CurrentClientHelper.ClientAudit.LogException(ex, EventCategory.BackupAndRestore);
            }
        }

        #endregion
    }
}
