using System;
using System.ComponentModel;
using System.ComponentModel.Composition;
using System.Collections.ObjectModel;
using System.Collections.Generic;
using Infusion.CommonUtilities.Exceptions;
using Infusion.CommonUtilities.Helpers;
using Infusion.DataObjects;
using Infusion.DataObjects.Helpers;
using Infusion.DataObjects.Transient;
using Infusion.ViewModels.Helpers;
using MEFedMVVM.ViewModelLocator;
using Infusion.CommonUtilities;
using Cinch;

namespace Infusion.ViewModels
{
    /// <summary>
    /// View model for the connected users screen
    /// </summary>
    [ExportViewModel("ConnectedUsersViewModel", true)]
    public class ConnectedUsersViewModel : InfViewModelBase
    {
        #region CurrentTxWatch

        /// <summary>
        /// This is the database whose users are listed. It defaults to the session's current
        /// database. While it is null, no lookup is made.
        /// </summary>
        private DODatabase _watchDatabase;

        #endregion CurrentTxWatch

        /// <summary>
        /// Get / Set ConnectedUsers property.
        /// </summary>
        #region ConnectedUsers

        /// <summary>
        /// ConnectedUsers value
        /// </summary>
        private ObservableCollection<string> _connectedUsers;

        /// <summary>
        /// PropertyChangedEventArgs for ConnectedUsers property
        /// </summary>
        public static readonly PropertyChangedEventArgs
            _nameEventArgs3 = ObservableHelper.CreateArgs<ConnectedUsersViewModel>(x => x.ConnectedUsers);

        /// <summary>
        /// ConnectedUsers property
        /// </summary>
        public ObservableCollection<string> ConnectedUsers
        {
            get
            {
                // The users are loaded lazily on first read. If the database is null or the lookup
                // fails, the field stays null, and every later read queries again.
                if (_connectedUsers == null)
                {
                    UpdateConnectedUsers();
                }
                return _connectedUsers;
            }
            set
            {
                // There is no equality guard. Every refresh replaces the collection and notifies,
                // even when the users are the same.
                _connectedUsers = value;
                NotifyPropertyChanged(_nameEventArgs3);
            }
        }

        #endregion ConnectedUsers

        /// <summary>
        /// Set WatchDatabase property.
        /// </summary>
        #region WatchDatabase

        public DODatabase WatchDatabase
        {
            set
            {
                // This property is write-only. Assigning a database queries it at once, so it also
                // acts as a refresh. Assigning null keeps the previous list.
                _watchDatabase = value;

                UpdateConnectedUsers();
            }
        }

        #endregion WatchDatabase

        /// <summary>
        /// Initializes a new instance of the <see cref="ConnectedUsersViewModel"/> class.
        /// </summary>
        public ConnectedUsersViewModel()
        {
            // The constructor runs no query. The first read of ConnectedUsers does.
            _watchDatabase = CurrentUserSession.CurrentDatabase;

            RefreshCommand = new SimpleCommand<object, object>(x => CanExecuteRefreshCommand,
              x => ExecuteRefreshCommand());
        }

        /// <summary>
        /// Gets a value indicating whether this instance can execute refresh command.
        /// </summary>
        /// <value>
        /// <c>true</c> if this instance can execute refresh command; otherwise, <c>false</c>.
        /// </value>
        private bool CanExecuteRefreshCommand
        {
            get { return true; }
        }

        /// <summary>
        /// Gets the refresh command.
        /// </summary>
        /// <value>The refresh command.</value>
        public SimpleCommand<object, object> RefreshCommand { get; private set; }

        /// <summary>
        /// Executes the refresh command.
        /// </summary>
        private void ExecuteRefreshCommand()
        {
            try
            {
                UpdateConnectedUsers();
            }
            catch (Exception ex)
            {
                ExceptionHelper.CheckExceptionType(ex, typeof(GlobalException));
                CurrentClientHelper.ClientAudit.LogException(ex, EventCategory.Default);
                _messageBoxService.ShowError(ex.Message);
            }
        }

        /// <summary>
        /// Updates the connected users.
        /// </summary>
        private void UpdateConnectedUsers()
        {
            try
            {
                if (_watchDatabase != null)
                {
                    List<String> servingUsers =
                        CurrentClientHelper.ClientSecurity.GetCurrentDatabaseUsers(_watchDatabase);
                    ConnectedUsers = (new ObservableCollectionWrapper<string>(servingUsers));
                }
            }
            catch (Exception ex)
            {
                // After the type check, the failure goes only to the audit log, with no message
                // box, and the previous list is kept.
                ExceptionHelper.CheckExceptionType(ex, typeof(GlobalException));
                CurrentClientHelper.ClientAudit.LogEvent(EventLogEntryTypeInfusion.FailureAudit, EventCategory.Default,
                                                   "Update Connected Users Failed",
                                                   string.Format("Could not get connected users: {0}", ex.Message));
            }
        }

        /// <summary>
        /// Determines whether is any connected user.
        /// </summary>
        /// <returns>
        /// 	<c>true</c> if is any connected user; otherwise, <c>false</c>.
        /// </returns>
        public bool IsAnyConnectedUser()
        {
            // Reading ConnectedUsers here can trigger the lazy load and a database query.
            if (ConnectedUsers != null)
            {
                // A single entry is taken to be the current user, so the method returns true only
                // with two or more users. For example, ["a"] gives false and ["a","b"] gives true.
                if (ConnectedUsers.Count == 1)
                {
                    //Need to ignore our current user who is always connected.
                   return false; 
                }
                else
                {                    
                    return ConnectedUsers.Count > 0;
                }
            }
            return false;
        }

        /// <summary>
        /// Get / Set ToolTip property.
        /// </summary>
        #region ToolTip

        /// <summary>
        /// ToolTip value
        /// </summary>
        private string _toolTip;

        /// <summary>
        /// PropertyChangedEventArgs for ToolTip property
        /// </summary>
        public static readonly PropertyChangedEventArgs
            _toolTipEventArgs = ObservableHelper.CreateArgs<ConnectedUsersViewModel>(x => x.ToolTip);

        /// <summary>
        /// ToolTip property
        /// </summary>
        public virtual string ToolTip
        {
            get { return _toolTip; }
            set
            {
                if (_toolTip == value)
                {
                    return;
                }
                _toolTip = value;
                NotifyPropertyChanged(_toolTipEventArgs);
            }
        }

        #endregion ToolTip
    }
}
