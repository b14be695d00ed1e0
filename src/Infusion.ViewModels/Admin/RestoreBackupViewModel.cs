/*
 * Lists database backup files, either from the server's default backup folder or from a client
 * folder, and restores the one the user picks over the current database. CurrentPath and
 * GetDefaultBackupPathAndFiles load the full list into _backupFilesAll, and UpdateBackupFiles
 * turns it into a new BackupFiles collection whose default view can be filtered to names
 * containing the current database name. Selecting a row in that view sets SelectedBackupFile,
 * which enables RestoreCommand. A restore asks for confirmation, runs ActualRestoreWrapper as a
 * progress job, and on success broadcasts a logout message.
 */
using System;
using System.Collections.Generic;
using System.Windows.Data;
using System.Linq;
using System.Windows.Input;
using MEFedMVVM.ViewModelLocator;
using System.ComponentModel;
using System.Collections.ObjectModel;
using Cinch;
using Infusion.CommonUtilities;
using Infusion.CommonUtilities.Exceptions;
using Infusion.BFProxy;
using Infusion.BFClient;
using Infusion.DataObjects;
using System.IO;
using Infusion.CommonUtilities.Helpers;

namespace Infusion.ViewModels
{
    [ExportViewModel("RestoreBackupViewModel", true)]
    public class RestoreBackupViewModel : InfViewModelBase
    {
        /// <summary>
        /// Starts empty so RestoreCommand stays disabled until the collection view reports a
        /// current item.
        /// </summary>
        private String mSelectedBackupFile = System.String.Empty;
        /// <summary>
        /// Unfiltered file names for the folder in CurrentPath; BackupFiles is rebuilt from this
        /// list whenever the folder or the filter changes.
        /// </summary>
        private List<String> _backupFilesAll;
        private ConnectedUsersViewModel _connectedUsersVM;
        private ObservableCollection<String> _backupFilesDisplayList;

        /// <summary>
        /// Default view of the latest BackupFiles collection; it carries the name filter and the
        /// CurrentChanged hook that drives SelectedBackupFile.
        /// </summary>
        private ICollectionView collectionView;
        public static readonly PropertyChangedEventArgs _nameEventArgs = ObservableHelper.CreateArgs<RestoreBackupViewModel>(x => x.BackupFiles);
        private bool _isBackupFilesFiltered = true;

        private String _currentPath;
        public static readonly PropertyChangedEventArgs _currentPathEventArgs = ObservableHelper.CreateArgs<RestoreBackupViewModel>(x => x.CurrentPath);

        /// <summary>
        /// Holds the label of the next toggle action, so while filtering is on it offers "Show
        /// _All".
        /// </summary>
        private string _filterCurrentAllDatabaseText = "Show _All";
        public static readonly PropertyChangedEventArgs _filterCurrentAllDatabaseTextEventArgs = 
            ObservableHelper.CreateArgs<RestoreBackupViewModel>(x => x.FilterCurrentAllDatabaseText);


        public RestoreBackupViewModel()
        {
            
            base.DisplayName = "Restore Backup";
            RestoreCommand = new SimpleCommand<object, object>(
                x => CanExecuteRestoreCommand, x => ExecuteRestoreCommand());
            ResetDefaultCommand = new SimpleCommand<object, object>(
                    x => CanExecuteResetDefaultCommand, x => ExecuteResetDefaultCommand());
            ToggleCurrentFilterCommand = new SimpleCommand<object, object>(
                   x => CanExecuteToggleCurrentFilterCommand, x => ExecuteToggleCurrentFilterCommand());
            // Runs before any list is loaded, so UpdateBackupFiles does nothing here; the flag
            // only takes effect when BackupFiles first loads the files.
            this.IsBackupFilesFiltered = true;  // Default filtering as this was asked by all clients for usability point of view
        }

        private bool CanExecuteRestoreCommand
        {
            get
            {
                // Whitespace-only or null selections count as no selection, so the command stays
                // disabled.
                bool result = !String.IsNullOrWhiteSpace(this.SelectedBackupFile);
                return result;
            }
        }

        public SimpleCommand<Object, Object> RestoreCommand
        {
            get;
            private set;
        }

        private void ExecuteRestoreCommand()
        {
            const string CONFIRM_MESSAGE = "Warning! This will overwrite ALL data in the current database! Continue?";
            const string CONFIRM_MESSAGE_USER_EXIST = "Users connected. Continue restore?";
            const string RESTORE_PROGRESS_MESSAGE = "Restore database in progress.{0}Please wait ...";
            const string COMPLETE_RESTORE_MESSAGE = "Database restored.{0}The application will now restart.";
            const string RESTORE_ERROR = "An error occurred, database was not restored.";
            const string RESTORE_DEMO_COMPANY_WARNING = "It is not possible to restore the Demonstration Company.";

            // Cannot Restore Demonstration Company, since the database has to be detached
            string currentDBName = CurrentClientHelper.ClientAdmin.GetCurrentDatabaseName();
            // Both names are checked because the demonstration company can have either database
            // name; a match ends the restore before any confirmation is asked.
            bool isDemonstrationCompany = (currentDBName == "Data0000" || currentDBName == "InfusionCompany0000");
            if (isDemonstrationCompany)
            {
                _messageBoxService.ShowInformation(RESTORE_DEMO_COMPANY_WARNING);
                return;
            }

            CustomDialogResults result = _messageBoxService.ShowYesNo(CONFIRM_MESSAGE, CustomDialogIcons.Warning);
            if (result == CustomDialogResults.Yes)
            {
                bool isUserConfirmedRestore = false;
                // The second prompt appears only when users are connected; with none, the first
                // confirmation is enough.
                if (this._connectedUsersVM.IsAnyConnectedUser())
                {
                    result = _messageBoxService.ShowYesNo(CONFIRM_MESSAGE_USER_EXIST, CustomDialogIcons.Warning);
                    if (result == CustomDialogResults.Yes)
                    {
                        isUserConfirmedRestore = true;
                    }
                }               
                else
                {
                    isUserConfirmedRestore = true;
                }

                // Note: Current user session is not checked here.
                try
                {
                    if (isUserConfirmedRestore)
                    {
                        IProgressContext progressContext = _uiVisualizerService.CreateProgressWindow("Common.ProgressDialog", this);
                        progressContext.UpdateIndeterminate(false);
                        progressContext.UpdateStatus(string.Format(RESTORE_PROGRESS_MESSAGE, Environment.NewLine));

                        // The job gets the progress context by reference so it can set the range
                        // and report progress while streaming the file.
                        progressContext.StartJob(() => ActualRestoreWrapper(ref progressContext), true);
                        progressContext.ShowDialog();
                        progressContext.UpdateProgress(20);

                        // Failures inside the job are stored on the context rather than thrown
                        // here, so they are rethrown to reach the same catch block as failures on
                        // this thread.
                        if (progressContext.Error != null)
                        {
                            throw progressContext.Error;
                        }

                        _messageBoxService.ShowInformation(string.Format(COMPLETE_RESTORE_MESSAGE, Environment.NewLine));
                        // Sent only after the success message, so the user sees that the restore
                        // finished before the logout notification goes out.
                        Mediator.Instance.NotifyColleagues("Admin.Logout", true); 
                    }
                }
                catch (Exception ex)
                {
                    ExceptionHelper.CheckExceptionType(ex, typeof(GlobalException));
                    _messageBoxService.ShowError(RESTORE_ERROR);
                    CurrentClientHelper.ClientAudit.LogException(ex, EventCategory.Uncategorized);
                }
            }
        }

        private void ActualRestoreWrapper(ref IProgressContext progressContext)
        {
            String fileName = String.Empty;
            // The marker is compared after Trim, so only an exact marker path counts as
            // server-side; any other path is read as a client folder.
            if (this.CurrentPath.Trim() == "[InfusionServer]")
            {
                fileName = this.SelectedBackupFile;
                // A server-side backup is already where the server can read it, so only its file
                // name is sent.
                this.CurrentClientHelper.ClientAdmin.DatabaseRestore(fileName);
            }
            else
            {
                // A client file must be uploaded first: the server returns a target path for a
                // file with the same extension, chunks are appended to it, and the restore then
                // runs from that path.
                fileName = this.CurrentPath + "\\" + this.SelectedBackupFile;
                FileInfo details = new FileInfo(fileName);
                FileStream clientFileStream = File.OpenRead(fileName);
                MemoryStream ms = new MemoryStream();
                String serverFilePath = this.CurrentClientHelper.ClientAdmin.StartDatabaseRestoreFromStream(details.Extension);

                long length = clientFileStream.Length;
                long remaining = length;
                // Chunk size in bytes. Example: a 2,500,000-byte file goes as chunks of 1,000,000,
                // 1,000,000 and 500,000, with progress reported at 1,000,000, 2,000,000 and
                // 2,500,000 out of 2,500,000.
                int buffer = 1000000; // 1MB
                // SetLength makes the buffer returned by GetBuffer at least one chunk long and
                // makes the stream's Length equal to the bytes being sent.
                ms.SetLength(buffer);

                progressContext.UpdateMinimum(0);
                progressContext.UpdateMaximum(length);
                progressContext.UpdateProgress(0);
                while (remaining > 0)
                {
                    if (remaining < buffer)
                    {
                        // The last chunk is shrunk to the remaining byte count so the server gets
                        // no stale bytes from the previous chunk.
                        buffer = (int)remaining;
                        ms.SetLength(buffer);
                    }
                    // The file bytes are read straight into the MemoryStream's backing array; the
                    // stream's position stays at zero, so the whole chunk is readable by the
                    // server call.
                    clientFileStream.Read(ms.GetBuffer(), 0, buffer);
                    ms.Flush();
                    this.CurrentClientHelper.ClientAdmin.DatabaseRestoreFromStream(ms, serverFilePath);
                    remaining -= buffer;
                    progressContext.UpdateProgress(length - remaining);
                }

                clientFileStream.Close();
                ms.Close();
                // Runs only after every chunk has been sent, so the server restores from the
                // complete uploaded file.
                this.CurrentClientHelper.ClientAdmin.DatabaseRestore(serverFilePath);
            }
        }

        private bool CanExecuteResetDefaultCommand
        {
            get
            {
                return true;
            }
        }

        public SimpleCommand<Object, Object> ResetDefaultCommand
        {
            get;
            private set;
        }

        private void ExecuteResetDefaultCommand()
        {
            try
            {
                // Switches back to the server folder and reloads its list; errors from the server
                // call are reported instead of crashing the command.
                this.GetDefaultBackupPathAndFiles();
            }
            catch (Exception ex)
            {
                ExceptionHelper.CheckExceptionType(ex, typeof(GlobalException));
                CurrentClientHelper.ClientAudit.LogException(ex, EventCategory.Uncategorized);
                _messageBoxService.ShowError(ex.Message);
            }
        }

        private bool CanExecuteToggleCurrentFilterCommand
        {
            get
            {
                return true;
            }
        }

        public SimpleCommand<Object, Object> ToggleCurrentFilterCommand
        {
            get;
            private set;
        }

        private void ExecuteToggleCurrentFilterCommand()
        {
            try
            {
                // The setter rebuilds the list with the new filter state before the label is
                // updated.
                this.IsBackupFilesFiltered = !this.IsBackupFilesFiltered;
                if (this.IsBackupFilesFiltered)
                {
                    this.FilterCurrentAllDatabaseText = "Show _All";
                }
                else
                {
                    this.FilterCurrentAllDatabaseText = "Show _Current";
                }
            }
            catch (Exception ex)
            {
                ExceptionHelper.CheckExceptionType(ex, typeof(GlobalException));
                _messageBoxService.ShowError(ex.Message);
                CurrentClientHelper.ClientAudit.LogException(ex, EventCategory.Uncategorized);
            }
        }

        /// <summary>
        /// Created on first read, watching the session's current database; the restore checks this
        /// instance for connected users.
        /// </summary>
        public ConnectedUsersViewModel ConnectedUsersVM
        {
            get
            {
                if (this._connectedUsersVM == null)
                {
                    _connectedUsersVM = new ConnectedUsersViewModel();
                    _connectedUsersVM.WatchDatabase = CurrentUserSession.CurrentDatabase;
                    _connectedUsersVM.ToolTip = String.Format(
                        "These are the users connected to the {0} database", 
                        CurrentClientHelper.ClientAdmin.GetCurrentDatabaseName());
                }
                return _connectedUsersVM;
            }
            set
            {
                _connectedUsersVM = value;
            }
        }

        public ObservableCollection<String> BackupFiles
        {
            get 
            {
                // The first read loads the server folder, so an empty folder and a list not yet
                // loaded are told apart by null.
                if (this._backupFilesDisplayList == null)
                {
                    this.GetDefaultBackupPathAndFiles();
                }
                return this._backupFilesDisplayList;
            }
            set 
            {
                this._backupFilesDisplayList = value;
                // Each UpdateBackupFiles call replaces the whole collection, so the view rebinds
                // through this notification.
                base.NotifyPropertyChanged(_nameEventArgs);
            }
        }

        public String SelectedBackupFile
        {
            get
            {
                return this.mSelectedBackupFile;
            }
            set
            {
                this.mSelectedBackupFile = value;
            }
        }

        public bool IsBackupFilesFiltered
        {
            get
            {
                return this._isBackupFilesFiltered;
            }
            set
            {
                this._isBackupFilesFiltered = value;
                // Reapplies the filter by rebuilding the list, which also resets the view's
                // current item.
                UpdateBackupFiles();
            }
        }

        public String CurrentPath
        {
            get
            {
                return this._currentPath;
            }
            set
            {
                // Skipping an unchanged value avoids another server or disk query and a list
                // rebuild.
                if (this._currentPath == value)
                {
                    return; // don't do unnecessary update
                }

                // A value starting with the marker lists the server's default backup folder; any
                // other value is treated as a client folder and read locally.
                if (value.StartsWith("[InfusionServer]"))
                {
                    this._currentPath = value;
                    this._backupFilesAll = CurrentClientHelper.ClientAdmin.GetBackupFiles(this.GetServerFolder());
                    this.UpdateBackupFiles();

                }
                else
                {
                    this._currentPath = value;
                    this._backupFilesAll = this.CurrentClientHelper.GetBackupFilesClientSide(value);
                    this.UpdateBackupFiles();
                    
                }
                // Raised after the list is rebuilt, so bindings see the new path with its matching
                // files.
                base.NotifyPropertyChanged(_currentPathEventArgs);
            }
        }

        /// <summary>
        /// Value is "Show _All" or "Show _Current"
        /// </summary>
        public string FilterCurrentAllDatabaseText
        {
            get 
            {
                return _filterCurrentAllDatabaseText;
            }
            set
            {
                if (_filterCurrentAllDatabaseText == value) return;

                _filterCurrentAllDatabaseText = value;
                base.NotifyPropertyChanged(_filterCurrentAllDatabaseTextEventArgs);
            }
        }

        /// <summary>
        /// Helper method to update BackupFiles depending on filter state
        /// </summary>
        private void UpdateBackupFiles()
        {
            if (this._backupFilesAll != null)
            {
                // A new collection gets its own default view, so the CurrentChanged handler and
                // filter below are attached to that view, not to an earlier one.
                this.BackupFiles = new ObservableCollection<String>(this._backupFilesAll);

                collectionView = CollectionViewSource.GetDefaultView(this.BackupFiles);
                collectionView.CurrentChanged += new EventHandler(collectionView_CurrentChanged);

                if (this._isBackupFilesFiltered)
                {
                    collectionView.Filter = IsCurrentNameIncluded;
                }
                else
                {
                    collectionView.Filter = null;
                }
            }
        }

        private String GetServerFolder()
        {
            string serverPath = CurrentClientHelper.ClientAdmin.GetDefaultBackupFolder();

            return serverPath;
        }

        public void GetDefaultBackupPathAndFiles()
        {
            // getting the list of files
            this._backupFilesAll = CurrentClientHelper.ClientAdmin.GetBackupFiles(this.GetServerFolder());
            // The backing field is set directly, which skips the CurrentPath setter's query so the
            // list is loaded only once.
            this._currentPath = "[InfusionServer]";
            base.NotifyPropertyChanged(_currentPathEventArgs);
            this.UpdateBackupFiles();
        }

        /// <summary>
        /// Mouse event does not trigger the ListBox's SelectedItemChanged when binding is required.
        /// </summary>
        /// <param name="sender">The sender is ListCollectionView not ObservableCollection</param>
        private void collectionView_CurrentChanged(object sender, EventArgs e)
        {
            ListCollectionView listCollectionView = (ListCollectionView)sender;
            // Moving the current item, including by filtering, updates the selection that enables
            // RestoreCommand; a null current item disables it again.
            this.SelectedBackupFile = (string)listCollectionView.CurrentItem;
        }

        /// <summary>
        /// Filtering method used to compare file name strings to current database name.
        /// DO NOT CHANGE THIS (USERS NOT GOING TO LIKE TO SEE WRONG BACKUP LIST).
        /// </summary>
        /// <param name="value">The file name string</param>
        /// <returns>True if given filename matches current database name.</returns>
        private bool IsCurrentNameIncluded(object value)
        {
            // Some users are running with special database names which are not following the standard.
            // Showing a list of backups may just work for them.
            string currentDatabaseName = CurrentUserSession.CurrentDatabase.PhysicalDatabaseName;
            // A case-sensitive substring match, so a database named "ABC" keeps "ABC_1.bak" and
            // also "XABC.bak", but not "abc.bak".
            return value.ToString().Contains(currentDatabaseName);
        }
    }
}
