/*
 * Backs a companies screen. It loads the local list of company databases sorted by name, tracks
 * the selected one, and exposes commands that add a database or delete the selected one. Adding
 * and deleting each run their server call inside a modal progress dialog, rethrow any job error,
 * and then reload the list from CurrentClientHelper. The selection is forwarded to a lazily
 * created ConnectedUsersViewModel, which deletion asks about connected users. Deleting the
 * database currently logged in to is allowed only for system administrators and ends by restarting
 * the application.
 */
using System;
using System.ComponentModel;
using System.Collections.ObjectModel;
using MEFedMVVM.ViewModelLocator;
using Cinch;
using Infusion.BFProxy;
using Infusion.CommonUtilities;
using Infusion.CommonUtilities.Exceptions;
using Infusion.CommonUtilities.Helpers;
using System.Linq;
using System.Windows;
using System.Windows.Data;
using Infusion.DataObjects.Transient;

namespace Infusion.ViewModels
{
    /// <summary>
    /// Lists the company databases and lets them be added or deleted.
    /// </summary>
    [ExportViewModel("CompaniesViewModel", true)]
    public class CompaniesViewModel : InfViewModelBase
    {
        /// <summary>
        /// Constructor
        /// </summary>
        public CompaniesViewModel()
        {
            GC.Collect();

            base.DisplayName = "Companies";
            IsFloat = true; // Make it not stay each time menu item is opened
            
            //Retrieve list of Databases to display in list
            Databases = new ObservableCollection<DODatabase>(CurrentClientHelper.GetDatabasesLocal().OrderBy(x => x.DatabaseName));

            // Delete is enabled only while a database is selected; add is always enabled.
            DeleteCommand = new SimpleCommand<object, object>(x => CanExecuteDeleteCommand, x => ExecuteDeleteCommand());
            AddCommand = new SimpleCommand<object, object>(x => CanExecuteAddCommand, x => ExecuteAddCommand());
        }

        /// <summary>
        /// Add and delete refresh the list by replacing the whole collection rather than editing
        /// it, so the setter raises a change notification and bound views rebind to the new
        /// instance.
        /// </summary>
        public ObservableCollection<DODatabase> Databases
        {
            get { return mDatabasesAll; }
            set
            {
                mDatabasesAll = value;

                // Update bindings, no broadcast
                NotifyPropertyChanged(_nameEventArgs2);
            }
        }

        /// <summary>
        /// Gets or sets the property value.
        /// </summary>
        public DODatabase SelectedDatabase
        {
            get { return mSelectedDatabase; }
            set
            {
                // Setting the selection also retargets the connected-users view model, but only
                // once it exists; before that, the ConnectedUsersVM getter copies the selection
                // when it first builds the instance.
                mSelectedDatabase = value;

                // Update bindings, no broadcast
                NotifyPropertyChanged(_nameEventArgs);

                if (_connectedUsersVM != null)
                {
                    _connectedUsersVM.WatchDatabase = mSelectedDatabase;                    
                }
            }
        }

        public ConnectedUsersViewModel ConnectedUsersVM
        {
            get
            {
                // Created on first read, so the watched database starts as whatever is selected at
                // that moment.
                if (_connectedUsersVM == null)
                {
                    _connectedUsersVM = new ConnectedUsersViewModel();
                    _connectedUsersVM.WatchDatabase = SelectedDatabase;
                }

                return _connectedUsersVM;
            }
            set
            {
                // Assigning here does not copy the current selection into the new instance; it is
                // picked up on the next SelectedDatabase change.
                _connectedUsersVM = value;
            }
        }

        /// <summary>
        /// Gets or sets the property value.
        /// </summary>
        public bool IsCurrentDatabase
        {
            get { return _isCurrentDatabase; }
            set
            {
                // Equal values return early, so no change notification is raised.
                if (_isCurrentDatabase == value)
                    return;

                _isCurrentDatabase = value;
                NotifyPropertyChanged(_isCurrentDatabaseEventArgs);
            }
        }

        //Delete database
        private bool CanExecuteDeleteCommand
        {
            get { return SelectedDatabase != null; }
        }

        /// <summary>
        /// DeleteCommand
        /// </summary>
        public SimpleCommand<object, object> DeleteCommand
        {
            get;
            private set;
        }

        private void ExecuteDeleteCommand()
        {
            // The flag is recomputed on every delete and is later read by
            // ActualDeleteDatabaseWrapper to decide whether the list is reloaded.
            IsCurrentDatabase = IsDeleteCurrentDatabase();
            if (IsCurrentDatabase)
            {
                // must have admin cursor
                if (CurrentUserSession.User.IsSysAdmin)
                {
                    // The restart happens only when the user confirmed every prompt; a declined
                    // prompt makes DeleteDatabase return false and leaves the application running.
                    if (DeleteDatabase())
                    {
                        // if they where logged in the current dataabase, for a machine set to remote
                        // we must restart the app 'cause probably the remote service won't be accesible any more
                        _messageBoxService.ShowInformation("Application will restart now.");
                        // The handler is attached before Shutdown so that the new process is
                        // launched from the Exit event while the current one is shutting down.
                        Application.Current.Exit += delegate                        
                        {
                            System.Diagnostics.Process.Start(Application.ResourceAssembly.Location);
                        };
                        Application.Current.Shutdown();
                    }
                }
                else
                {
                    _messageBoxService.ShowInformation("You cannot delete the database you are currently logged in to.");
                    return;
                }
            }
            else
            {
                // For any other database the boolean outcome of DeleteDatabase is ignored.
                DeleteDatabase();        
            }
        }        
        
        private bool CanExecuteAddCommand
        {
            get { return true; }
        }

        /// <summary>
        /// AddCommand
        /// </summary>
        public SimpleCommand<object, object> AddCommand
        {
            get;
            private set;
        }

        private void ExecuteAddCommand()
        {
            try
            {
                // ShowDialog blocks until the dialog closes; a failure inside the job is read from
                // Error afterwards and rethrown so it reaches the same catch block as failures on
                // this thread.
                IProgressContext progressDialog = _uiVisualizerService.CreateProgressWindow("Common.ProgressDialog", this);
                progressDialog.UpdateIndeterminate(true);
                progressDialog.UpdateStatus(String.Format("Creating Company{0}Please wait ...", Environment.NewLine));
                progressDialog.StartJob(() =>
                {
                    CurrentClientHelper.ClientAdmin.DatabaseAdd();
                }, true);
                progressDialog.ShowDialog();

                if (progressDialog.Error != null)
                {
                    throw progressDialog.Error;
                }

                // Repopulate the Companies
                Databases = new ObservableCollection<DODatabase>(CurrentClientHelper.GetDatabasesLocal().OrderBy(x => x.DatabaseName));
            }
            catch (Exception ex)
            {
                // Any failure is checked against GlobalException, logged to the audit client as an
                // error and shown to the user; none escapes the command.
                ExceptionHelper.CheckExceptionType(ex, typeof(GlobalException));
                ((IBFAudit)CurrentClientHelper.ClientAudit).LogException(ex, EventCategory.Error);
                _messageBoxService.ShowError(ex.Message);
            }
        }

        /// <summary>
        /// Mirrors a ListCollectionView's current item into SelectedDatabase and the
        /// connected-users view model.
        /// </summary>
        private void collectionView_CurrentChanged(object sender, EventArgs e)
        {
            ListCollectionView collectionView = (ListCollectionView)sender;
            SelectedDatabase = (DODatabase)collectionView.CurrentItem;

            if (_connectedUsersVM != null)
            {
                _connectedUsersVM.WatchDatabase = SelectedDatabase; 
            }
        }
        
        /// <summary>
        /// Asks for confirmation and, when users are connected, for a second one. Returns false if
        /// either prompt is answered No; otherwise calls ActualDeleteDatabaseWrapper and returns
        /// true, even when that wrapper caught and reported an error.
        /// </summary>
        private bool DeleteDatabase()
        {
            bool result = true;
            DODatabase db = SelectedDatabase;

            CustomDialogResults msgResult = _messageBoxService.ShowYesNo(string.Format("{0}{1}Are you sure you want to delete this database?", db.DatabaseName, Environment.NewLine), CustomDialogIcons.Exclamation);
            if (msgResult == CustomDialogResults.Yes) 
            {                
                // Reads _connectedUsersVM directly, so it relies on ConnectedUsersVM having been
                // read, for example by a view binding, before a delete.
                if (_connectedUsersVM.IsAnyConnectedUser())
                {
                    msgResult = _messageBoxService.ShowYesNo("Users connected. Continue delete?", CustomDialogIcons.Exclamation);
                    if (msgResult == CustomDialogResults.Yes)
                    {
                        ActualDeleteDatabaseWrapper();
                    }
                    else
                    {
                        result = false;
                    }
                }
                else
                {
                    ActualDeleteDatabaseWrapper();
                }
            }
            else
            {
                result = false;
            }

            return result;
        }

        /// <summary>
        /// Matches PhysicalDatabaseName against the server's current database name, not the display
        /// name; with no selection the result is false.
        /// </summary>
        private bool IsDeleteCurrentDatabase()
        {
            bool isCurrent = false;

            DODatabase db = SelectedDatabase;            
            if (db != null)
            {
                if (db.PhysicalDatabaseName ==  CurrentClientHelper.ClientAdmin.GetCurrentDatabaseName())
                {
                    isCurrent = true;
                }
            }
            return isCurrent;
        }
        
        /// <summary>
        /// Runs the delete in a progress dialog and, unless the current database was deleted,
        /// reloads the list and reselects by position.
        /// </summary>
        private void ActualDeleteDatabaseWrapper()
        {
            int selectedIndex;
            try
            {
                IProgressContext progressDialog = _uiVisualizerService.CreateProgressWindow("Common.ProgressDialog", this);
                progressDialog.UpdateIndeterminate(true);
                progressDialog.UpdateStatus(String.Format("Deleting Company{0}Please wait ...", Environment.NewLine));
                progressDialog.StartJob(()=>
                {
                    ActualDeleteDatabase();
                } , true);
                progressDialog.ShowDialog();

                if (progressDialog.Error != null)
                {
                    throw progressDialog.Error;
                }

                // Repopulate the Companies and select the right one
                selectedIndex = Databases.IndexOf(SelectedDatabase);
                // When the current database was deleted the list is left unchanged, because the
                // caller then restarts the application.
                if (!IsCurrentDatabase)
                {
                    Databases = new ObservableCollection<DODatabase>(CurrentClientHelper.GetDatabasesLocal().OrderBy(x => x.DatabaseName));

                    if (selectedIndex < Databases.Count)
                    {
                        SelectedDatabase = Databases[selectedIndex];
                    }
                    else
                    {
                        SelectedDatabase = Databases[Databases.Count - 1];
                    }
                }
            }
            catch (Exception ex)
            {
                ExceptionHelper.CheckExceptionType(ex, typeof(GlobalException));
                ((IBFAudit)CurrentClientHelper.ClientAudit).LogException(ex, EventCategory.Error);
                _messageBoxService.ShowError(ex.Message);
            }
        }

        private void ActualDeleteDatabase()
        {
            // Does nothing without a selection. This runs as the progress dialog's job, so the
            // confirmation message is shown from inside that job.
            DODatabase db = SelectedDatabase;
            if (db != null)
            {
                //presentation client call BF client-->BFProxy-->BF       
                CurrentClientHelper.ClientAdmin.DatabaseDelete(SelectedDatabase);
                _messageBoxService.ShowInformation("The database was deleted.");
            }
        }
                
        #region Properties

        private DODatabase mSelectedDatabase;
        private ObservableCollection<DODatabase> mDatabasesAll;        
        private ConnectedUsersViewModel _connectedUsersVM;
        private bool _isCurrentDatabase;
        /// <summary>
        /// Argument instances built once from property expressions and reused for every
        /// notification of SelectedDatabase, Databases and IsCurrentDatabase.
        /// </summary>
        public static readonly PropertyChangedEventArgs _nameEventArgs = ObservableHelper.CreateArgs<CompaniesViewModel>(x => x.SelectedDatabase);
        public static readonly PropertyChangedEventArgs _nameEventArgs2 = ObservableHelper.CreateArgs<CompaniesViewModel>(x => x.Databases);
        public static readonly PropertyChangedEventArgs _isCurrentDatabaseEventArgs = ObservableHelper.CreateArgs<CompaniesViewModel>(x => x.IsCurrentDatabase);
        #endregion Properties
    }
}
