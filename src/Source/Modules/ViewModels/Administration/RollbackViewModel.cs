/*
 * Lists the backup files for the current database and restores one of them on request. On first
 * read, RollbacksWithFilter asks the server for file names in the default backup folder and in its
 * Rollback\<database> subfolder, and ExtractRollbackFiles parses each name into a DORollback with
 * date, time, database and creator. The view's selection lands in SelectedRollbackItem, and
 * RestoreCommand runs ExecuteRestoreCommand. That method checks the database and the selection,
 * asks for confirmation (twice when ConnectedUsersVM reports connected users) and runs the restore
 * through a progress window. A successful restore ends with a logout broadcast through the
 * Mediator.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.ComponentModel.Composition;
using System.IO;
using Cinch;
using Infusion.BFProxy;
using Infusion.CommonUtilities;
using Infusion.CommonUtilities.Exceptions;
using Infusion.CommonUtilities.Helpers;
using Infusion.DataObjects;
using MEFedMVVM.ViewModelLocator;

namespace Infusion.ViewModels
{
    [ExportViewModel("RollbackViewModel", true)]
    public class RollbackViewModel : InfViewModelBase
    {
        public static readonly PropertyChangedEventArgs _nameEventArgs = ObservableHelper.CreateArgs<RestoreBackupViewModel>(x => x.BackupFiles);

        private string mSelectedBackupFile = string.Empty;

        public RollbackViewModel()
        {
            DisplayName = "Rollback Database";

            // The can-execute delegate always returns true, so the button is never disabled; every
            // check happens inside ExecuteRestoreCommand.
            RestoreCommand = new SimpleCommand<object, object>(
                x => { return CanExecuteRestoreCommand; },
                x => { ExecuteRestoreCommand(); });
        }

        #region Model

        private ConnectedUsersViewModel _connectedUsersVM;
        /// <summary>
        /// Built on first read and then cached, so the tooltip keeps the database name as it was at
        /// that moment.
        /// </summary>
        public ConnectedUsersViewModel ConnectedUsersVM
        {
            get
            {
                if (_connectedUsersVM == null)
                {
                    _connectedUsersVM = new ConnectedUsersViewModel
                    {
                        WatchDatabase = CurrentUserSession.CurrentDatabase,
                        ToolTip = string.Format(
                            "These are the users connected to the {0} database",
                            CurrentClientHelper.ClientAdmin.GetCurrentDatabaseName())
                    };
                }
                return _connectedUsersVM;
            }
            set
            {
                _connectedUsersVM = value;
            }
        }

        private RollbackOptionsViewModel _rollbackOptionsVM;
        /// <summary>
        /// Created on first read and cached; the setter replaces it without raising change
        /// notification.
        /// </summary>
        public RollbackOptionsViewModel RollbackOptionsVM
        {
            get
            {
                if (_rollbackOptionsVM == null)
                {
                    _rollbackOptionsVM = new RollbackOptionsViewModel();
                }
                return _rollbackOptionsVM;
            }
            set
            {
                _rollbackOptionsVM = value;
            }
        }

        private DORollback _selectedRollbackItem;
        public static readonly PropertyChangedEventArgs _selectedRollbackItemEventArgs = ObservableHelper.CreateArgs<RollbackViewModel>(x => x.SelectedRollbackItem);
        /// <summary>
        /// Never returns null: with nothing selected the getter creates an empty DORollback whose
        /// FullPath is unset, which is why ExecuteRestoreCommand also checks FullPath and not only
        /// null.
        /// </summary>
        public DORollback SelectedRollbackItem
        {
            get
            {
                if (_selectedRollbackItem == null)
                {
                    _selectedRollbackItem = new DORollback();
                }
                return _selectedRollbackItem;
            }
            set
            {
                if (_selectedRollbackItem == value)
                {
                    return;
                }
                _selectedRollbackItem = value;
                NotifyPropertyChanged(_selectedRollbackItemEventArgs);
            }
        }

        private ObservableCollection<DORollback> _rollbackList;
        public static readonly PropertyChangedEventArgs _rollbackListEventArgs = ObservableHelper.CreateArgs<RollbackViewModel>(x => x.RollbacksWithFilter);
        /// <summary>
        /// The list is built once, on first read; later reads return the same collection and the
        /// server is not asked again unless a new collection is assigned through the setter. USER
        /// files come first, then SYSTEM files, each in the order the server returns them.
        /// </summary>
        public ObservableCollection<DORollback> RollbacksWithFilter
        {
            get
            {
                if (_rollbackList == null)
                {
                    _rollbackList = new ObservableCollection<DORollback>();

                    string currentDatabase = CurrentClientHelper.ClientAdmin.GetCurrentDatabaseName();
                    string serverBackupFolder = GetServerFolder();

                    // retrieve USER folder files
                    var backupFiles = CurrentClientHelper.ClientAdmin.GetBackupFiles(serverBackupFolder);
                    ExtractRollbackFiles(backupFiles, "USER", serverBackupFolder, currentDatabase);

                    // retrieve SYSTEM folder files i.e. Rollback\{company} folder
                    backupFiles = CurrentClientHelper.ClientAdmin.GetBackupFiles(Path.Combine(serverBackupFolder, "Rollback\\" + currentDatabase));
                    // The listing and FullPath use the same combined subfolder path, so each
                    // SYSTEM entry's FullPath points inside Rollback\<database>.
                    ExtractRollbackFiles(backupFiles, "SYSTEM", Path.Combine(serverBackupFolder, "Rollback\\" + currentDatabase), currentDatabase);
                }

                return _rollbackList;
            }
            set
            {
                if (_rollbackList == value)
                {
                    return;
                }
                _rollbackList = value;
                NotifyPropertyChanged(_rollbackListEventArgs);
            }
        }

        private string GetServerFolder()
        {
            string serverBackupFolder = CurrentClientHelper.ClientAdmin.GetDefaultBackupFolder();
            return serverBackupFolder;
        }

        /// <summary>
        /// Parses names shaped like '&lt;database&gt; &lt;yyyyMMdd&gt; &lt;HHmm&gt;.bak' (or .zip)
        /// and appends only entries for currentDatabase to _rollbackList, which must already exist.
        /// A name that cannot be parsed, for example one with fewer than two space-separated tokens
        /// or a non-numeric date, throws inside the try and is logged and skipped, so one bad file
        /// does not stop the rest.
        /// </summary>
        private void ExtractRollbackFiles(List<string> files, string creator, string folderSource, string currentDatabase)
        {
            foreach (var file in files)
            {
                try
                {
                    char[] delimiters = new[] { ' ' };
                    var parts = file.Split(delimiters);
                    var rollback = new DORollback();

                    rollback.FullPath = Path.Combine(folderSource, file);
                    rollback.Creator = creator;

                    // last 2 tokens are date and time (separated by a space) e.g. 20111122 1455
                    // they follow the company folder name e.g. company 20111122 1455
                    var index = parts.GetUpperBound(0);
                    // parts[index] still carries the extension, so dateTime is e.g. '20111122
                    // 1455.bak', and removing it from the name below strips the extension too.
                    var dateTime = parts[index - 1] + ' ' + parts[index];

                    // format the date string as DateTime
                    var getDate = parts[index - 1];
                    // Example: '20111122' becomes '2011/1122', then '2011/11/22'; the second index
                    // is 7 because the first insert shifted the text by one.
                    getDate = getDate.Insert(4, "/");
                    getDate = getDate.Insert(7, "/");
                    rollback.Date = Convert.ToDateTime(getDate);

                    // format the time string as TimeSpan
                    var getTime = parts[index].Replace(".bak", string.Empty).Replace(".zip", string.Empty);
                    // Example: '1455.bak' becomes '1455', then '14:55', then '14:55:00'; only the
                    // time of day is kept from the parsed value.
                    getTime = getTime.Insert(2, ":");
                    getTime += ":00";
                    rollback.Time = Convert.ToDateTime(getTime).TimeOfDay;

                    // the company folder is combined with time/date 
                    // retrieve it by removing the time/date portion
                    rollback.Database = file.Replace(dateTime, string.Empty);
                    // Example: 'company 20111122 1455.bak' minus '20111122 1455.bak' leaves
                    // 'company ', trimmed to 'company'. A database name containing spaces survives
                    // because only the date and time tokens are removed.
                    rollback.Database = rollback.Database.Trim();

                    // only include backup/rollback for current database
                    if (rollback.Database.Equals(currentDatabase))
                    {
                        // string.Equals here is ordinal and case-sensitive, so a name that differs
                        // from currentDatabase only in case is dropped.
                        _rollbackList.Add(rollback);
                    }
                }
                catch(Exception ex)
                {
                    // Parse failures are logged per file and are not shown to the user.
                    CurrentClientHelper.ClientAudit.LogException(ex, EventCategory.RigidSQLPlate);
                }
            }
        }

        private bool IsCurrentNameIncluded(object value)
        {

            string currentName = CurrentUserSession.CurrentDatabase.PhysicalDatabaseName;
            return value.ToString().Contains(currentName);
        }
        
        #region SortRollback
        /// <summary>
        /// Compares B to A, so a Sort with this comparison puts newer dates first; only Date is
        /// compared, so entries from the same day have no defined order by time.
        /// </summary>
        private int SortRollbackByDate(DORollback rollbackA, DORollback rollbackB)
        {
            int result = DateTime.Compare(rollbackB.Date, rollbackA.Date);
            return result;
        }

        #endregion
        #endregion

        #region RestoreCommand

        private bool CanExecuteRestoreCommand
        {
            get { return true; }
        }

        public SimpleCommand<object, object> RestoreCommand { get; private set; }

        private void ExecuteRestoreCommand()
        {
            // A physical database name ending in '0000' is refused before any other check; the
            // message treats it as the demonstration company.
            if (CurrentUserSession.CurrentDatabase.PhysicalDatabaseName.EndsWith("0000"))
            {
                _messageBoxService.ShowInformation("It is not possible to rollback the Demonstration Company.");
                return;
            }

            // check if selection from datagrid contains anything
            if (SelectedRollbackItem == null || string.IsNullOrWhiteSpace(SelectedRollbackItem.FullPath))
            {
                _messageBoxService.ShowInformation("Please select a rollback item first.");
                return;
            }

            var response = _messageBoxService.ShowYesNo("Warning! This will overwrite ALL data in the current database! Continue?", CustomDialogIcons.Question);

            if (response == CustomDialogResults.Yes)
            {
                bool continueRollback = false;

                // The second confirmation is asked only when users are connected; answering No
                // leaves continueRollback false and the method ends without restoring or showing
                // anything more.
                if (_connectedUsersVM.IsAnyConnectedUser())
                {
                    response = _messageBoxService.ShowYesNo("Users connected. Continue restore?", CustomDialogIcons.Question);
                    if (response == CustomDialogResults.Yes)
                    {
                        continueRollback = true;
                    }
                }
                else
                {
                    continueRollback = true;
                }

                try
                {
                    if (continueRollback)
                    {
                        // Show Progress Bar while processing request
                        IProgressContext progressContext = _uiVisualizerService.CreateProgressWindow("Common.ProgressDialog", this);
                        progressContext.UpdateIndeterminate(false);
                        progressContext.UpdateStatus(string.Format("Restore database in progress.{0}Please wait ...", Environment.NewLine));

                        // After ShowDialog returns, the code reads Error and rethrows it, so a
                        // failed restore reaches the catch below instead of the success message.
                        progressContext.StartJob(() =>
                        {
                            ActualRestoreWrapper(ref progressContext);
                        }, true);

                        progressContext.ShowDialog();

                        progressContext.UpdateProgress(20);

                        if (progressContext.Error != null)
                        {
                            throw progressContext.Error;
                        }

                        _messageBoxService.ShowInformation(string.Format("Database restored.{0}The application will now restart.", Environment.NewLine));
                        
                        // Sent only when the restore job recorded no error.
                        Mediator.Instance.NotifyColleagues<bool>("Admin.Logout", true);
                    }
                }
                catch (Exception ex)
                {
                    // Failures from the progress window or the restore end here: the user sees a
                    // generic message while the exception itself is logged under the SQL category.
                    ExceptionHelper.CheckExceptionType(ex, typeof(GlobalException));
                    _messageBoxService.ShowError("An error occurred, database was not restored.");
                    CurrentClientHelper.ClientAudit.LogException(ex, EventCategory.SQLException);
                }
            } 
        }

        /// <summary>
        /// Restores from the FullPath of whatever item is selected at the moment the job runs.
        /// </summary>
        private void ActualRestoreWrapper(ref IProgressContext progressContext)
        {
            string backupFile = string.Empty;
            backupFile = SelectedRollbackItem.FullPath;

            CurrentClientHelper.ClientAdmin.DatabaseRestore(backupFile);
        }
        #endregion

        #region nested object class
        /// <summary>
        /// One backup file as parsed from its name: Date holds the day only and Time the time of
        /// day, Creator is 'USER' or 'SYSTEM' depending on the folder it was found in, and FullPath
        /// is that folder joined with the file name.
        /// </summary>
        public class DORollback
        {
            public DateTime Date { get; set; }

            public TimeSpan Time { get; set; }

            public string Database { get; set; }

            public string Creator { get; set; }

            public string FullPath { get; set; }
        }
        #endregion
    }
}
