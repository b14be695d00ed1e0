/*
 * Drives the create-backup screen, which runs a backup in one of two ways: a server-side backup
 * into the server's default backup folder, or a local backup that the server produces and this
 * computer then copies down in chunks into a folder of its own. IsLocal switches the mode, and the
 * label and path getters compute their values from it. ExecuteBackupCommand checks the path, runs
 * ActionLocalBackup or ActionServerBackup inside a progress dialog, then checks that the resulting
 * file exists and either logs success or reports the failure. In the local case
 * StartDatabaseBackupFromStream must run first to create an empty target file, and
 * DatabaseBackupFromStream then appends each downloaded chunk to it.
 */
using System;
using System.Linq;
using Cinch;
using Infusion.BFProxy;
using Infusion.CommonUtilities;
using Infusion.CommonUtilities.Exceptions;
using Infusion.CommonUtilities.Helpers;
using MEFedMVVM.ViewModelLocator;
using System.IO;

namespace Infusion.ViewModels
{
    [ExportViewModel("CreateBackupViewModel", true)]
    public class CreateBackupViewModel : InfViewModelBase
    {
        #region Other Members

        private bool _isLocal;

        public static readonly System.ComponentModel.PropertyChangedEventArgs _isLocalEventArgs = ObservableHelper.CreateArgs<CreateBackupViewModel>(x => x.IsLocal);
        public bool IsLocal
        {
            get { return _isLocal; }
            set
            {
                if (_isLocal == value)
                    return;
                _isLocal = value;
                
                // Update bindings, no broadcast
                NotifyPropertyChanged(_isLocalEventArgs);

                // None of these three properties is assigned when the mode changes, so raising
                // their notifications here is what makes the view read their getters again, which
                // recompute from IsLocal.
                NotifyPropertyChanged(_backupLabelEventArgs);
                NotifyPropertyChanged(_folderLabelEventArgs);
                NotifyPropertyChanged(_currentPathEventArgs);
               

            }
        }

        private string _backupLabel;

        public static readonly System.ComponentModel.PropertyChangedEventArgs _backupLabelEventArgs = ObservableHelper.CreateArgs<CreateBackupViewModel>(x => x.BackupLabel);
        public string BackupLabel
        {
            get
            {
                // The text is rebuilt from IsLocal on every read, overwriting whatever the setter
                // stored, so the field only holds the last value returned.
                if (IsLocal)
                    _backupLabel = "Local Backup will allow you to make a backup to your local " +
                                    "computer. You can save it somewhere on your hard drive or " +
                                    "even to an external USB flash drive! This makes it easy to quickly do offsite backups.";
                else
                    _backupLabel = "Backup your database to the Infusion server backup folder.";
                

                return _backupLabel;
            }
            private set
            {
                if (_backupLabel == value)
                    return;
                _backupLabel = value;

                // Update bindings, no broadcast
                NotifyPropertyChanged(_backupLabelEventArgs);
            }
        }

        
        private string _folderLabel;

        public static readonly System.ComponentModel.PropertyChangedEventArgs _folderLabelEventArgs = ObservableHelper.CreateArgs<CreateBackupViewModel>(x => x.FolderLabel);
        public string FolderLabel
        {
            get
            {
                // As with BackupLabel, any value assigned through the setter is replaced on the
                // next read by the label chosen from IsLocal.
                if (IsLocal)
                    _folderLabel = "Local Destination Folder:";
                else
                    _folderLabel = "Default Server Folder:";

                return _folderLabel;
            }
            set
            {
                if (_folderLabel == value)
                    return;
                _folderLabel = value;

                // Update bindings, no broadcast
                NotifyPropertyChanged(_folderLabelEventArgs);
            }
        }

        private string _currentPath;

        public static readonly System.ComponentModel.PropertyChangedEventArgs _currentPathEventArgs = ObservableHelper.CreateArgs<RestoreBackupViewModel>(x => x.CurrentPath);
        public string CurrentPath
        {
            get
            {
                // In local mode the user's path is returned, with null or whitespace turned into
                // an empty string; in server mode the field is bypassed and the server's default
                // folder is fetched on every read, so a value set while IsLocal is false only
                // shows once IsLocal becomes true.
                if (IsLocal)
                {
                    if (string.IsNullOrWhiteSpace(_currentPath))
                        _currentPath = string.Empty;

                    return _currentPath;
                }
                else
                    return CurrentClientHelper.ClientAdmin.GetDefaultBackupFolder();
                
            }
            set
            {
                if (_currentPath == value)
                    return;
                _currentPath = value;

                // Update bindings, no broadcast
                NotifyPropertyChanged(_currentPathEventArgs);
            }
        }

        #endregion


        public CreateBackupViewModel()
        {
            DisplayName = "Create Backup";
            // The command is always enabled; every check happens inside ExecuteBackupCommand.
            BackupCommand = new SimpleCommand<object, object>(x => CanExecuteBackupCommand, x => ExecuteBackupCommand());
        }

        #region Backup Command

        private bool CanExecuteBackupCommand { get { return true; } }

        public SimpleCommand<object, object> BackupCommand { get; private set; }

        private void ExecuteBackupCommand()
        {
            // Databases whose physical name ends in "0000" are refused before any logging or file
            // work is done.
            if (CurrentUserSession.CurrentDatabase.PhysicalDatabaseName.EndsWith("0000"))
            {
                _messageBoxService.ShowInformation("It is not possible to backup the Demonstration Company.");
                return;
            }

            string mode = string.Empty;
            string restoreFile = string.Empty;
            string destFolder = string.Empty;
            
            try
            {
                // IsValidCurrentPath shows its own message on failure, so this return ends the
                // command without an error dialog; in local mode it also adds a trailing backslash
                // and creates the folder.
                if (!IsValidCurrentPath())
                    return;

                CurrentClientHelper.ClientAudit.LogEvent(EventLogEntryTypeInfusion.Backup, EventCategory.BackupAndRestore, "Initiating Backup", string.Format("Attempting a backup of the database {0}.", CurrentClientHelper.ClientAdmin.GetCurrentDatabaseName()));

                

                string restoreFilepath = string.Empty;
                if (IsLocal)
                {
                    // Backup from server as local
                    restoreFile = ActionLocalBackup();

                    // CurrentPath now ends with a backslash, so GetDirectoryName returns the
                    // folder itself rather than its parent: "D:\Backups\" gives "D:\Backups".
                    destFolder = Path.GetDirectoryName(CurrentPath);
                    restoreFilepath = Path.Combine(destFolder, restoreFile);

                    // The outcome is reduced to one of three mode strings: file present, folder
                    // present but file missing, or folder missing.
                    if (File.Exists(restoreFilepath))
                        mode = "ALL_OK";
                    else if (Directory.Exists(destFolder))
                        mode = "FILE_NOT_WRITTEN";
                    else
                        mode = "FOLDER_DOES_NOT_EXIST";
                }
                else
                {
                    // Backup within the server as server
                    restoreFile = ActionServerBackup();

                    destFolder = CurrentClientHelper.ClientAdmin.GetDefaultBackupFolder();
                    restoreFilepath = Path.Combine(destFolder, restoreFile);

                    // Here the checks go through ClientCommon instead of File and Directory,
                    // because the path is built from the server's default backup folder.
                    if (CurrentClientHelper.ClientCommon.FileExists(restoreFilepath))
                        mode = "ALL_OK";
                    else if (CurrentClientHelper.ClientCommon.FolderExists(destFolder))
                        mode = "FILE_NOT_WRITTEN";
                    else
                        mode = "FOLDER_DOES_NOT_EXIST";
                }

                // Only ALL_OK completes normally; every other case throws, so the catch below
                // reports it like any other failure.
                switch (mode)
                {
                    case "ALL_OK":
                        CurrentClientHelper.ClientAudit.LogEvent(EventLogEntryTypeInfusion.Success, EventCategory.BackupAndRestore, "Backup Created", String.Format("A backup of the database {0} was created.", CurrentClientHelper.ClientAdmin.GetCurrentDatabaseName()));
                        break;
                    case "FILE_NOT_WRITTEN":
                        throw new InfusionException("The backup failed. File not written. " + restoreFilepath);
                    case "FOLDER_DOES_NOT_EXIST":
                        throw new InfusionException("The backup failed. Default backup folder does not exist. " + destFolder);
                    default:
                        throw new InfusionException("Unknown error. Possible problem backing up database.");
                }


            }
            catch (Exception ex)
            {
                ExceptionHelper.CheckExceptionType(ex, typeof(GlobalException));
                // The failure is shown to the user and then logged twice: once as the exception
                // and once as a Failure audit event that names the database.
                _messageBoxService.ShowError(ex.Message);
                CurrentClientHelper.ClientAudit.LogException(ex, EventCategory.BackupAndRestore);
                CurrentClientHelper.ClientAudit.LogEvent(EventLogEntryTypeInfusion.Failure, EventCategory.BackupAndRestore, "Backup Failed", String.Format("A backup of the database {0} failed or had an error. {1}", CurrentClientHelper.ClientAdmin.GetCurrentDatabaseName(), ex.Message));
            }
        }

        /// <summary>
        /// Returns false only when CurrentPath is null or whitespace, after telling the user which
        /// folder is missing for the current mode. In local mode it also rewrites CurrentPath to
        /// end with a backslash, which raises its change notification, and creates the folder if it
        /// is absent. Server paths are not checked here.
        /// </summary>
        private bool IsValidCurrentPath()
        {
            bool valid = true;

            if (string.IsNullOrWhiteSpace(CurrentPath))
            {
                if (IsLocal)
                    _messageBoxService.ShowInformation("You must browse to a local destination folder first.");
                else
                    _messageBoxService.ShowInformation("You must set a default server backup folder first.");

                valid = false;
            }
            else if (IsLocal)
            {
                // Add a backslash at the end of the destination if it hasn't already been added
                CurrentPath = CurrentPath.EndsWith("\\") ? CurrentPath : CurrentPath + "\\";

                // Create the directory if it does not exist
                if (!Directory.Exists(Path.GetDirectoryName(CurrentPath)))
                    Directory.CreateDirectory(Path.GetDirectoryName(CurrentPath));
            }

            return valid;
        }




        /// <summary>
        /// Runs as the progress dialog's job. It creates an empty target file locally, asks the
        /// server to run its backup, then pulls the server file down in chunks of up to 1,000,000
        /// bytes, appending each chunk and advancing the progress bar. It returns the local file
        /// name.
        /// </summary>
        string CustomBackupWrapper(ref IProgressContext progressContext)
        {
            string rslt = string.Empty;
            MemoryStream msData = null;
            

            try
            {
                // Name first, then the timestamp: a database named Sales gives "Sales ", then the
                // date as yyyyMMdd, a space, the time as hhmm and ".zip".
                rslt = String.Format("{1} {0:yyyyMMdd hhmm}.zip", DateTime.Now, CurrentUserSession.CurrentDatabase.PhysicalDatabaseName);
               
                string serverMachine = CurrentClientHelper.ClientAdmin.GetServerMachineName();
                string localMachine = Environment.MachineName;

                // The trailing backslash is needed because the file paths below are built by
                // joining folder and file name as plain strings.
                string backupFolder = CurrentPath.EndsWith("\\") ? CurrentPath : CurrentPath + "\\";

                // False means the target file could not be created and the user has already been
                // told; the name is then returned without running the server backup.
                if (StartDatabaseBackupFromStream(rslt, backupFolder))
                {
                    // The server backup call reports no progress, so the bar is indeterminate
                    // while it runs and is switched back before the download.
                    progressContext.UpdateIndeterminate(true);

                    string backupFileOnServer = CurrentClientHelper.ClientAdmin.DatabaseBackup();

                    progressContext.UpdateIndeterminate(false);


                    // no download needed if both ends are on the same machine and use the same folder
                    if (localMachine == serverMachine)
                    {
                        var defaultBackupFolder = CurrentClientHelper.ClientAdmin.GetDefaultBackupFolder();
                        defaultBackupFolder = defaultBackupFolder.EndsWith("\\") ? defaultBackupFolder : defaultBackupFolder + "\\";
                        // This is an exact, case-sensitive string comparison, so "C:\Backups\" and
                        // "c:\backups\" count as different folders and lead to a download.
                        if (defaultBackupFolder == backupFolder)
                        {
                            // If it's the same folder, there's no need to delete it, it will just overwrite it
                            return rslt;
                        }
                    }


                    

                    // get file length
                    long streamLength = CurrentClientHelper.ClientAdmin.GetBackupFileLength(backupFileOnServer);

                    long backupLength = streamLength ;

                    // readout
                   
                    progressContext.UpdateMinimum(0.0f);
                    // Progress runs from 0 to the file length in bytes, and after each chunk it is
                    // set to the number of bytes copied so far.
                    progressContext.UpdateMaximum(streamLength);
                    progressContext.UpdateProgress(0.0f);


                    // A zero or negative length counts as a failure; the exception leaves this
                    // method, since the catch below only rethrows.
                    if (backupLength > 0)
                    {
                        msData = new MemoryStream();
                        // Chunk size in bytes, and the last chunk shrinks to whatever remains. For
                        // a 2,500,000-byte file the requests start at offsets 0, 1,000,000 and
                        // 2,000,000, with sizes 1,000,000, 1,000,000 and 500,000.
                        int restUpBurningSize = 1000000; // megabyte

                        msData.SetLength(restUpBurningSize);
                        while (backupLength > 0)
                        {

                            if (backupLength < restUpBurningSize)
                            {
                                restUpBurningSize = (int)backupLength;
                                msData.SetLength(restUpBurningSize);
                            }

                            // Each request starts at streamLength - backupLength, the number of
                            // bytes already copied, and the returned stream replaces msData.
                            msData = CurrentClientHelper.ClientAdmin.GetBackupFileFromStream(backupFileOnServer, restUpBurningSize, streamLength - backupLength);

                            msData.Flush();

                            // DatabaseBackupFromStream always appends, so the chunks must be
                            // written in offset order.
                            DatabaseBackupFromStream(msData, rslt, backupFolder);
                            backupLength -= restUpBurningSize;
                            // readout
                            progressContext.UpdateProgress(streamLength - backupLength);
                        }
                    }
                    else
                    {
                        throw new InfusionException("Problem getting backup file length.");
                    }

                }
                else
                {
                    /* aborted */
                    return rslt;
                }


               

            }
            catch
            {
                throw;
            }
            finally
            {
                // Only the stream from the last chunk is still referenced here, and that is the
                // one disposed.
                if (msData != null)
                {
                    msData.Close();
                    msData.Dispose();
                }
            }
            return rslt;
        }

        /// <summary>
        /// Deletes any existing file of that name and creates an empty one, so later appends start
        /// from zero bytes. A failed delete is only logged, and the OpenWrite that follows then
        /// decides the result. IO errors and other errors are logged, shown to the user and return
        /// false.
        /// </summary>
        public bool StartDatabaseBackupFromStream(string backupFile, string backupFolder)
        {
            try
            {
                backupFolder = backupFolder.EndsWith("\\") ? backupFolder : backupFolder + "\\";
                try
                {
                    if (File.Exists(backupFolder + backupFile))
                        File.Delete(backupFolder + backupFile);
                }
                catch (Exception ex)
                {
                    CurrentClientHelper.ClientAudit.LogException(ex, EventCategory.Custom);
                }

                // OpenWrite creates the file if it is absent; opening and closing it at once
                // leaves an empty file, provided the delete above succeeded.
                using (FileStream fs = File.OpenWrite(backupFolder + backupFile))
                {
                    fs.Close();
                }

                return true;
            }

            catch (IOException ex)
            {
                CurrentClientHelper.ClientAudit.LogException(ex, EventCategory.BackupAndRestore);
                _messageBoxService.ShowError("Could not create backup file. Reason:" + Environment.NewLine + ex.Message);

                return false;
            }
            catch (Exception ex)
            {
                ExceptionHelper.CheckExceptionType(ex, typeof(GlobalException));
                CurrentClientHelper.ClientAudit.LogException(ex, EventCategory.BackupAndRestore);
                _messageBoxService.ShowError("Custom backup error:" + Environment.NewLine + ex.Message);

                return false;
            }
        }



        /// <summary>
        /// Opens the file, seeks to its end and writes the stream's bytes there, so each call
        /// appends. Using GetBuffer with Length writes only the valid bytes, not the buffer's spare
        /// capacity. The folder must already end with a backslash.
        /// </summary>
        public void DatabaseBackupFromStream(MemoryStream backupStream, string backupFile, string backupFolder)
        {
            using (FileStream fs = File.OpenWrite(backupFolder + backupFile))
            {
                fs.Seek(0, SeekOrigin.End);
                fs.Write(backupStream.GetBuffer(), 0, (int)backupStream.Length);

            }
        }


        /// <summary>
        /// Shows a modal progress dialog whose job runs CustomBackupWrapper. An error captured by
        /// the dialog is rethrown after it closes, so ExecuteBackupCommand's catch handles it. The
        /// success message appears before ExecuteBackupCommand checks that the file exists.
        /// </summary>
        string ActionLocalBackup()
        {
            string filename = string.Empty;

            IProgressContext restoreProgressContext = _uiVisualizerService.CreateProgressWindow("Common.ProgressDialog", this);
            restoreProgressContext.UpdateIndeterminate(false);
            restoreProgressContext.UpdateStatus(string.Format("Backup in progress.{0}Please wait ...", Environment.NewLine));


            restoreProgressContext.StartJob(delegate
            {
                // The lambda writes filename, which is read only after ShowDialog returns.
                filename = CustomBackupWrapper(ref restoreProgressContext);
            }, true);

            restoreProgressContext.ShowDialog();

            if (restoreProgressContext.Error != null)
                throw restoreProgressContext.Error;

            _messageBoxService.ShowInformation("The database was backed up successfully as:" + Environment.NewLine + filename);

            return filename;
        }

        /// <summary>
        /// Follows the same flow as ActionLocalBackup, but the job only asks the server to run its
        /// backup and returns the server's file name. Nothing is copied to this computer, and the
        /// dialog's indeterminate setting is left as created.
        /// </summary>
        string ActionServerBackup()
        {
            string filename = string.Empty;

            IProgressContext restoreProgressContext = _uiVisualizerService.CreateProgressWindow("Common.ProgressDialog", this);
            restoreProgressContext.UpdateStatus(string.Format("Backup in progress.{0}Please wait ...", Environment.NewLine));


            restoreProgressContext.StartJob(delegate
            {
                filename = CurrentClientHelper.ClientAdmin.DatabaseBackup();
            }, true);

            restoreProgressContext.ShowDialog();

            if (restoreProgressContext.Error != null)
                throw restoreProgressContext.Error;

            _messageBoxService.ShowInformation("The database was backed up successfully as:" + Environment.NewLine + filename);

            return filename;
        }


        #endregion
    }
}
