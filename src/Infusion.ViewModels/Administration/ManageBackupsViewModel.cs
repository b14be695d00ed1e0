/*
 * Drives a backups administration screen. A menu of option names, filtered by the user's backup
 * roles, is exposed through a default collection view, and a change of its current item swaps
 * MainPanel to the matching child view model. Each child view model is created on first access and
 * then reused, so returning to an option shows the same instance with its state kept. The restore
 * view additionally has GetDefaultBackupPathAndFiles called on every later access.
 */
using System;
using System.Collections.Generic;
using Cinch;
using System.Windows.Documents;
using Infusion.ViewModels.Helpers;
using System.Windows.Data;
using System.ComponentModel;
using MEFedMVVM.ViewModelLocator;

namespace Infusion.ViewModels
{
    [ExportViewModel("ManageBackupsViewModel", true)]
    public class ManageBackupsViewModel : InfViewModelBase
    {
        #region Private Members
        /// <summary>
        /// Child view models backing the menu options; each is null until its property is first
        /// read.
        /// </summary>
        RestoreBackupViewModel _restoreBackupVM;
        RollbackViewModel _rollbackVM;
        DefaultBackupFolderViewModel _defaultBackupFolderVM;
        ScheduledBackupsViewModel _sheduledBackupsVM;
        CreateBackupViewModel _createBackupVM;



        /// <summary>
        /// Default view over BackupMenuItems; its current item decides which child appears in
        /// MainPanel.
        /// </summary>
        public ICollectionView collectionView;
        #endregion


        #region construction/initialisation
        public ManageBackupsViewModel()
        {
            DisplayName = "Backups";
            // Reading BackupMenuItems here builds the menu from the session's roles, so the view
            // wraps the role-filtered list.
            collectionView = CollectionViewSource.GetDefaultView(BackupMenuItems);
            // The handler is attached after the view already exists, so only later changes of the
            // current item set MainPanel.
            collectionView.CurrentChanged += collectionView_CurrentChanged;
        }
        #endregion

        public RestoreBackupViewModel RestoreBackupVM
        {
            get
            {
                if (_restoreBackupVM == null)
                {
                    _restoreBackupVM = new RestoreBackupViewModel();
                }
                else
                {
                    // Unlike the other child properties, every read after the first calls
                    // GetDefaultBackupPathAndFiles on the cached instance, including each time
                    // Restore Backup is chosen again.
                    _restoreBackupVM.GetDefaultBackupPathAndFiles();
                }
                return _restoreBackupVM;
            }
            // The child setters replace the cached instance without raising a change notification.
            set
            {
                _restoreBackupVM = value;
            }
        }
        public RollbackViewModel RollbackVM
        {
            get
            {
                if (_rollbackVM == null)
                {
                    _rollbackVM = new RollbackViewModel();
                }
                return _rollbackVM;
            }
            set
            {
                _rollbackVM = value;
            }
        }
        public ScheduledBackupsViewModel ScheduledBackupsVM
        {
            get
            {
                if (_sheduledBackupsVM == null)
                {
                    _sheduledBackupsVM = new ScheduledBackupsViewModel();
                }
                return _sheduledBackupsVM;
            }
            set
            {
                _sheduledBackupsVM = value;
            }
        }
        public CreateBackupViewModel CreateBackupVM
        {
            get
            {
                if (_createBackupVM == null)
                {
                    _createBackupVM = new CreateBackupViewModel();
                }
                return _createBackupVM;
            }
            set
            {
                _createBackupVM = value;
            }
        }
        public DefaultBackupFolderViewModel DefaultBackupFolderVM
        {
            get
            {
                if (_defaultBackupFolderVM == null)
                {
                    _defaultBackupFolderVM = new DefaultBackupFolderViewModel();
                }
                return _defaultBackupFolderVM;
            }
            set
            {
                _defaultBackupFolderVM = value;
            }
        }



        #region Public Properties
        private ObservableCollectionWrapper<string> _backupMenuItems;
        // Declare the event args once
        public static readonly System.ComponentModel.PropertyChangedEventArgs _backupMenuEventArgs =
            Cinch.ObservableHelper.CreateArgs<ManageBackupsViewModel>(x => x.BackupMenuItems);
        /// <summary>
        /// Gets or sets the MenuItems
        /// </summary>
        public ObservableCollectionWrapper<string> BackupMenuItems
        {
            get
            {
                // Built once, on first read. Scheduled Backups, Create Backup and the Restore
                // Backup plus Rollback pair each depend on a role, while Server Backup Folder is
                // always added, so the list is never empty. Example: a user with only the restore
                // role sees Restore Backup, Rollback and Server Backup Folder.
                if (_backupMenuItems == null)
                {
                    List<String> menuItems = new List<String>();
                    if (CurrentUserSession.HasRoleAdmin_Database_Backups_Schedule) menuItems.Add("Scheduled Backups");
                    if (CurrentUserSession.HasRoleAdmin_Database_Backups_Create) menuItems.Add("Create Backup");
                    if (CurrentUserSession.HasRoleAdmin_Database_Backups_Restore)
                    {
                        menuItems.Add("Restore Backup");
                        menuItems.Add("Rollback");
                    }
                    menuItems.Add("Server Backup Folder");
                    // Assigned through the setter so the change notification fires.
                    BackupMenuItems = new ObservableCollectionWrapper<String>(menuItems);
                }
                return _backupMenuItems;
            }
            set
            {
                if (_backupMenuItems == value)
                    return;

                _backupMenuItems = value;

                // Notify observers that the value has been changed.
                NotifyPropertyChanged(_backupMenuEventArgs);

            }
        }

        public string SelectedMenuItem { get; set; }

        private ViewModelBase _mainPanel;

        // Declare the event args once
        public static readonly System.ComponentModel.PropertyChangedEventArgs _mainPanelEventArgs =
            Cinch.ObservableHelper.CreateArgs<ManageBackupsViewModel>(x => x.MainPanel);



        /// <summary>
        /// Gets or sets the MainPanel
        /// </summary>
        public ViewModelBase MainPanel
        {
            get
            {
                return _mainPanel;
            }

            set
            {
                if (_mainPanel == value)
                    return;

                _mainPanel = value;

                NotifyPropertyChanged(_mainPanelEventArgs);
            }
        }


        #endregion
        #region Private Methods
        void collectionView_CurrentChanged(object sender, EventArgs e)
        {
            // The sender is cast directly to ListCollectionView, and its current item is passed on
            // as a string; it may be null when nothing is current.
            ListCollectionView lcv = (System.Windows.Data.ListCollectionView)sender;
            SetActiveChildView((string)lcv.CurrentItem);
        }
        /// <summary>
        /// The case labels must match the menu strings exactly. An unknown text or null falls to
        /// the default and shows the create backup view, whatever roles the user holds.
        /// </summary>
        void SetActiveChildView(string childView)
        {
            switch (childView)
            {
                case "Create Backup":
                    this.MainPanel = CreateBackupVM;
                    break;
                case "Restore Backup":
                    this.MainPanel = RestoreBackupVM;
                    break;
                case "Rollback":
                    this.MainPanel = RollbackVM;
                    break;
                case "Server Backup Folder":
                    this.MainPanel = DefaultBackupFolderVM;
                    break;
                case "Scheduled Backups":
                    this.MainPanel = ScheduledBackupsVM;
                    break;
                default:
                    this.MainPanel = CreateBackupVM;
                    break;
            }
        }
        #endregion
    }
}
