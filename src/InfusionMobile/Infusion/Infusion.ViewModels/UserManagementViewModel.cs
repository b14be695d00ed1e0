/*
 * Drives a WPF security screen where administrators assign staff members to security groups, edit
 * group and user permissions, and change passwords. Construction loads every security group and,
 * unless in single-user mode, every staff member with a user. Selecting a group reloads its
 * members from the server, and selecting a staff member reloads that member's groups; each
 * property setter also rebuilds a collection view and selects the first item. Commands open
 * dialogs through _uiVisualizerService and save membership by sending the whole edited list to
 * ClientSecurity. User permission and password edits hold a record lock on the staff member unless
 * in single-user mode.
 */
using System;
using System.Linq;
using System.ComponentModel;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Windows.Data;
using Cinch;
using Infusion.ViewModels;
using Infusion.DataObjects;
using Infusion.DataObjects.Staff;
using Infusion.ViewModels.Helpers;
using Infusion.BFProxy;
using Infusion.CommonUtilities.Exceptions;
using Infusion.CommonUtilities.Helpers;
using System.Windows.Threading;

using System.Windows;

namespace Infusion.ViewModels
{
    /// <summary>
    /// View Model class for the UserManagementView.xaml
    /// </summary>
    [MEFedMVVM.ViewModelLocator.ExportViewModel("UserManagementViewModel", true)]
    public class UserManagementViewModel : InfValidatingViewModelBase
    {
        #region Data

        /// <summary>
        /// Holds the dialog view model for the latest add-group or edit-group dialog; each of those
        /// commands replaces it with a new instance.
        /// </summary>
        ManageGroupViewModel _manageGroupViewModel;

        ObservableCollectionWrapper<DOSecurityRight> _userSecurityRights;
        /// <summary>
        /// Each change-notification argument is built once from a property expression and reused
        /// for every notification of that property.
        /// </summary>
        public static readonly PropertyChangedEventArgs _userSecurityRightsEventArgs = ObservableHelper.CreateArgs<UserManagementViewModel>(x => x.UserSecurityRights);

        /// <summary>
        /// Starts as an empty collection, so the lookup in ExecuteEditPasswordCommand has a list to
        /// search even when the constructor skips GetUsers in single-user mode.
        /// </summary>
        ObservableCollection<DOStaffMember> _staffMembers = new ObservableCollection<DOStaffMember>();
        
        public static readonly PropertyChangedEventArgs _staffMembersEventArgs = ObservableHelper.CreateArgs<UserManagementViewModel>(x => x.StaffMembers);

        /// <summary>
        /// Default view over StaffMembers; the StaffMembers setter assigns it only when not in
        /// single-user mode.
        /// </summary>
        ICollectionView _staffMembersCV;
        public static readonly PropertyChangedEventArgs _staffMembersCVEventArgs = ObservableHelper.CreateArgs<UserManagementViewModel>(x => x.StaffMembersCV);

        /// <summary>
        /// Written only through SelectedStaff, whose setter ignores null, so once a staff member is
        /// chosen the property cannot be cleared.
        /// </summary>
        private DOStaffMember _selectedStaff;
        public static readonly PropertyChangedEventArgs _selectedUserEventArgs = ObservableHelper.CreateArgs<UserManagementViewModel>(x => x.SelectedStaff);

        /// <summary>
        /// Lets ExecuteEditUserPermissionsCommand keep a password that the password dialog set,
        /// when it reloads the user from the server.
        /// </summary>
        bool _isPasswordChanged;
        public static readonly PropertyChangedEventArgs _isPasswordChangedEventArgs = ObservableHelper.CreateArgs<UserManagementViewModel>(x => x.IsPasswordChanged);

        ObservableCollectionWrapper<DOSecurityGroup> _securityGroups;
        public static readonly PropertyChangedEventArgs _securityGroupsEventArgs = ObservableHelper.CreateArgs<UserManagementViewModel>(x => x.SecurityGroups);

        ICollectionView _securityGroupsCV;
        public static readonly PropertyChangedEventArgs _securityGroupsCVEventArgs = ObservableHelper.CreateArgs<UserManagementViewModel>(x => x.SecurityGroupsCV);

        /// <summary>
        /// Drives GroupsUsers: every non-null assignment through SelectedGroup reloads that group's
        /// members.
        /// </summary>
        private DOSecurityGroup _selectedGroup;
        public static readonly PropertyChangedEventArgs _selectedGroupEventArgs = ObservableHelper.CreateArgs<UserManagementViewModel>(x => x.SelectedGroup);

        /// <summary>
        /// The member highlighted in the selected group's user list; RemoveUserCommand acts on it.
        /// </summary>
        DOStaffMember _selectedGroupUser;
        public static readonly PropertyChangedEventArgs _selectedGroupUserEventArgs = ObservableHelper.CreateArgs<UserManagementViewModel>(x => x.SelectedGroupUser);

        /// <summary>
        /// The group highlighted in the selected staff member's group list;
        /// RemoveGroupFromUserCommand acts on it.
        /// </summary>
        DOSecurityGroup _selectedUsersGroup;
        public static readonly PropertyChangedEventArgs _selectedUsersGroupEventArgs = ObservableHelper.CreateArgs<UserManagementViewModel>(x => x.SelectedUsersGroup);

        /// <summary>
        /// Members of SelectedGroup; add and remove commands change this list in place, then send
        /// all of it to SetGroupUsers.
        /// </summary>
        private ObservableCollection<DOStaffMember> _groupsUsers;
        public static readonly PropertyChangedEventArgs _groupsUsersEventArgs = ObservableHelper.CreateArgs<UserManagementViewModel>(x => x.GroupsUsers);

        ICollectionView _groupsUsersCV;
        public static readonly PropertyChangedEventArgs _groupsUsersCVEventArgs = ObservableHelper.CreateArgs<UserManagementViewModel>(x => x.GroupsUsersCV);

        /// <summary>
        /// Groups of SelectedStaff; changed in place and sent whole to SetUserGroups.
        /// </summary>
        ObservableCollectionWrapper<DOSecurityGroup> _usersGroups;
        public static readonly PropertyChangedEventArgs _usersGroupsEventArgs = ObservableHelper.CreateArgs<UserManagementViewModel>(x => x.UsersGroups);

        ICollectionView _usersGroupsCV;
        public static readonly PropertyChangedEventArgs _usersGroupsCVEventArgs = ObservableHelper.CreateArgs<UserManagementViewModel>(x => x.UsersGroupsCV);

        /// <summary>
        /// When true, only one staff member is managed and no record locks are acquired or
        /// released.
        /// </summary>
        bool _isSingleUser;
        public static readonly PropertyChangedEventArgs _isSingleUserEventArgs = ObservableHelper.CreateArgs<UserManagementViewModel>(x => x.IsSingleUser);

        /// <summary>
        /// In single-user mode this is the default username for a user without one, and after a
        /// password change it is used to find the staff member again in StaffMembers.
        /// </summary>
        string _currentStaffCode;
        public static readonly PropertyChangedEventArgs _currentStaffCodeEventArgs = ObservableHelper.CreateArgs<UserManagementViewModel>(x => x.CurrentStaffCode);

        #endregion Data

        #region Construction / Initialization

        /// <summary>
        /// IsSingleUser is set before any loading because GetUsers and the StaffMembers setter
        /// branch on it. The commands are created before the groups are loaded.
        /// </summary>
        public UserManagementViewModel(bool isSingleMode)
        {
            IsSingleUser = isSingleMode;

            DisplayName = "Security";
            IsFloat = true;


            #region Command Creation


            AddGroupCommand = new SimpleCommand<object, object>
            {
                CanExecuteDelegate = x => CanExecuteAddGroupCommand,
                ExecuteDelegate = x => ExecuteAddGroupCommand()
            };

            AddUserCommand = new SimpleCommand<object, object>
            {
                CanExecuteDelegate = x => CanExecuteAddUserCommand,
                ExecuteDelegate = x => ExecuteAddUserCommand()
            };

            RemoveUserCommand = new SimpleCommand<object, object>
            {
                CanExecuteDelegate = x => CanExecuteRemoveUserCommand,
                ExecuteDelegate = x => ExecuteRemoveUserCommand()
            };

            DeleteGroupCommand = new SimpleCommand<object, object>
            {
                CanExecuteDelegate = x => CanExecuteDeleteGroupCommand,
                ExecuteDelegate = x => ExecuteDeleteGroupCommand()
            };

            SelectGroupCommand = new SimpleCommand<object, object>
            {
                CanExecuteDelegate = x => CanExecuteSelectGroupCommand,
                ExecuteDelegate = x => ExecuteSelectGroupCommand()
            };

            AddGroupToUserCommand = new SimpleCommand<object, object>
            {
                CanExecuteDelegate = x => CanExecuteAddGroupToUserCommand,
                ExecuteDelegate = x => ExecuteAddGroupToUserCommand()
            };

            RemoveGroupFromUserCommand = new SimpleCommand<object, object>
            {
                CanExecuteDelegate = x => CanExecuteRemoveGroupFromUserCommand,
                ExecuteDelegate = x => ExecuteRemoveGroupFromUserCommand()
            };

            EditGroupPermissionsCommand = new SimpleCommand<object, object>
            {
                CanExecuteDelegate = x => CanExecuteEditGroupPermissionsCommand,
                ExecuteDelegate = x => ExecuteEditGroupPermissionsCommand()
            };

            EditUserPermissionsCommand = new SimpleCommand<object, object>
            {
                CanExecuteDelegate = x => CanExecuteEditUserPermissionsCommand,
                ExecuteDelegate = x => ExecuteEditUserPermissionsCommand()
            };

            EditPasswordCommand = new SimpleCommand<object, object>
            {
                CanExecuteDelegate = x => CanExecuteEditPasswordCommand,
                ExecuteDelegate = x => ExecuteEditPasswordCommand()
            };

            EditGroupCommand = new SimpleCommand<object, object>
            {
                CanExecuteDelegate = x => CanExecuteEditGroupCommand,
                ExecuteDelegate = x => ExecuteEditGroupCommand()
            };

            #endregion Command Creation

            // Starts a setter chain: SecurityGroups builds its view and selects the first group,
            // SelectedGroup fetches that group's members, and GroupsUsers selects the first
            // member.
            GetSecurityGroups();

            // Getting users takes a long time, so don't query database for it if there is only a single user to manage
            if (!IsSingleUser)
                GetUsers();

        }

        /// <summary>
        /// Creates an instance with no commands and no data loaded; because it is private, only
        /// code inside this class can call it.
        /// </summary>
        private UserManagementViewModel() { }

        #endregion Construction / Initialization

        #region Methods and Commands

        #region RemoveUserCommand

        /// <summary>
        /// Enabled only when a member of the selected group is highlighted.
        /// </summary>
        private bool CanExecuteRemoveUserCommand
        {
            get
            {
				if (SelectedGroupUser == null)
					return false;
				else
					return true;
            }
        }

        public SimpleCommand<object, object> RemoveUserCommand
        {
            get;
            private set;            
        }

        /// <summary>
        /// After a Yes answer, the member is removed from the local list and the full remaining
        /// list is saved for the group. If anything throws, the same member is added back to the
        /// end of the list so the screen matches the server again, and the error is logged and
        /// shown.
        /// </summary>
        private void ExecuteRemoveUserCommand()
        {
            try {
                if (_messageBoxService.ShowYesNo("Are you sure you wish to remove '" + SelectedGroupUser.User.Username + " ' ?", CustomDialogIcons.Question) == CustomDialogResults.Yes) {
                    using (new WaitCursor()) {
                        GroupsUsers.Remove(SelectedGroupUser);
                        // Passes the complete remaining member list for the group, not only the
                        // removed member.
                        CurrentClientHelper.ClientSecurity.SetGroupUsers(_selectedGroup, _groupsUsers.ToList());
                    }
                }
            }
            catch (Exception ex) {
                ExceptionHelper.CheckExceptionType(ex, typeof(GlobalException));
                CurrentClientHelper.ClientAudit.LogException(ex, Infusion.CommonUtilities.EventCategory.User);
                GroupsUsers.Add(SelectedGroupUser);
                _messageBoxService.ShowError(ex.Message);
            }
        }

        #endregion

        #region SelectGroupCommand

        private bool CanExecuteSelectGroupCommand
        {
            get
            {
                // Always enabled.
                return true;
            }
        }

        public SimpleCommand<object, object> SelectGroupCommand
        {
            get;
            private set;
        }

        /// <summary>
        /// Selects the first group, and through the SelectedGroup setter reloads its members. When
        /// SecurityGroups is null or empty, nothing changes.
        /// </summary>
        private void ExecuteSelectGroupCommand()
        {
            try
            {
                if (SecurityGroups != null && SecurityGroups.Count > 0)
                    SelectedGroup = SecurityGroups[0];
            }
            catch (Exception ex)
            {
                ExceptionHelper.CheckExceptionType(ex, typeof(GlobalException));
                CurrentClientHelper.ClientAudit.LogException(ex, Infusion.CommonUtilities.EventCategory.User);
                _messageBoxService.ShowError(ex.Message);
            }
        }
        #endregion

        #region AddGroupToUserCommand

        /// <summary>
        /// Requires a selected staff member whose User has a UserID above 0. For example, a User
        /// with UserID 0 leaves the command disabled.
        /// </summary>
        private bool CanExecuteAddGroupToUserCommand
        {
            get
            {
                bool toRet = false;

                if (SelectedStaff != null && SelectedStaff.User != null)
                {
                    if (SelectedStaff.User.UserID > 0)
                        toRet = true;
                }

                return toRet;
            }
        }
        
        public SimpleCommand<object, object> AddGroupToUserCommand { get; private set; }

        /// <summary>
        /// Fetches the groups the user does not yet belong to and opens the add dialog with the
        /// live _usersGroups collection. Groups chosen in the dialog change that same instance. If
        /// the dialog reports success, the first added group is highlighted.
        /// </summary>
        private void ExecuteAddGroupToUserCommand()
        {
            try
            {
                using (new WaitCursor())
                {

                    AddGroupToUserViewModel model = new AddGroupToUserViewModel();

                    // The server supplies the candidate groups for this UserID, so the dialog
                    // offers only groups the user lacks.
                    model.AvailableGroups = new ObservableCollection<DOSecurityGroup>(CurrentClientHelper.ClientSecurity.GetAvailableGroupsByUserID(SelectedStaff.User.UserID));
                    // The count is taken before the dialog, and 0 is used when there is no list.
                    // Saving happens only if the count differs afterwards: 3 groups before and 5
                    // after triggers SetUserGroups, while 3 and 3 saves nothing.
                    int currCount = 0;
                    if (_usersGroups != null)
                        currCount = _usersGroups.Count;
                    // The dialog gets the same collection instance, not a copy, so the count check
                    // afterwards only sees changes made to this instance.
                    model.UsersGroups = _usersGroups;

                    // Listen for the completion
                    bool? result = _uiVisualizerService.ShowDialog("Common.GenericWindow", model);

                    // Sanity check; shouldn't happen
                    if (result.HasValue && result.Value && model.GroupsToAdd != null && model.GroupsToAdd.Count > 0)
                        SelectedUsersGroup = model.GroupsToAdd[0] as DOSecurityGroup;

                    // Save associations if needed
                    if (currCount != _usersGroups.Count)
                        CurrentClientHelper.ClientSecurity.SetUserGroups(SelectedStaff.User, _usersGroups.ToList());

                }
            }
            catch (Exception ex)
            {
                ExceptionHelper.CheckExceptionType(ex, typeof(GlobalException));
                CurrentClientHelper.ClientAudit.LogException(ex, Infusion.CommonUtilities.EventCategory.User);
                _messageBoxService.ShowError(ex.Message);
            }
            
        }

        #endregion

        #region RemoveGroupFromUserCommand

        private bool CanExecuteRemoveGroupFromUserCommand
        {
            get
            {
				// Enabled only when one of the selected staff member's groups is highlighted.
				if (SelectedUsersGroup == null)
					return false;
				else
					return true;
            }
        }
        
        public SimpleCommand<object, object> RemoveGroupFromUserCommand
        {
            get;
            private set;
        }

        /// <summary>
        /// Mirrors ExecuteRemoveUserCommand from the user's side. The group is removed locally and
        /// the user's full remaining group list is saved. On failure the group is added back to the
        /// end of the list, then the error is logged and shown.
        /// </summary>
        private void ExecuteRemoveGroupFromUserCommand()
        {
            try {
                if (_messageBoxService.ShowYesNo(string.Format("Are you sure you wish to remove '{0}' ?", SelectedUsersGroup.Name), CustomDialogIcons.Question) == CustomDialogResults.Yes) {
                    using (new WaitCursor()) {

                        UsersGroups.Remove(SelectedUsersGroup);
                        CurrentClientHelper.ClientSecurity.SetUserGroups(SelectedStaff.User, _usersGroups.ToList());
                    }
                }
            }
            catch (Exception ex) {
                ExceptionHelper.CheckExceptionType(ex, typeof(GlobalException));
                CurrentClientHelper.ClientAudit.LogException(ex, Infusion.CommonUtilities.EventCategory.User);
                UsersGroups.Add(SelectedUsersGroup);
                _messageBoxService.ShowError(ex.Message);
            }
        }
        
        #endregion
        
        #region EditGroupPermissionsCommand

        /// <summary>
        /// Enabled only when a group is selected.
        /// </summary>
        private bool CanExecuteEditGroupPermissionsCommand
        {
            get
            {
				if (SelectedGroup == null)
					return false;
				else
					return true;
            }
        }
        
        public SimpleCommand<object, object> EditGroupPermissionsCommand
        {
            get;
            private set;
        }

        /// <summary>
        /// Opens the permissions dialog for the selected group by passing its SecurityGroupID with
        /// true; the user variant below passes a UserID with false. Only a successful dialog result
        /// runs the inherited CloseActivePopUpCommand with true.
        /// </summary>
        private void ExecuteEditGroupPermissionsCommand()
        {
            try
            {
                using (new WaitCursor()) {

                    EditPermissionsViewModel model = new EditPermissionsViewModel(_selectedGroup.SecurityGroupID, true);

                    model.SelectedGroup = _selectedGroup;

                    // Listen for the completion
                    bool? result = _uiVisualizerService.ShowDialog("Common.GenericWindow", model);

                    // Close window only after Group security rights assigned
                    if (result.HasValue == true && result.Value == true) {
                        CloseActivePopUpCommand.Execute(true);
                    }
                }
            }
            catch (Exception ex)
            {
                ExceptionHelper.CheckExceptionType(ex, typeof(GlobalException));
                CurrentClientHelper.ClientAudit.LogException(ex, Infusion.CommonUtilities.EventCategory.User);
                _messageBoxService.ShowError(ex.Message);
            }
        }

        #endregion

        #region EditUserPermissionsCommand

        /// <summary>
        /// Enabled only when a staff member is selected.
        /// </summary>
        private bool CanExecuteEditUserPermissionsCommand
        {
            get
            {
				if (SelectedStaff == null)
					return false;
				else
					return true;
            }
        }
        
        public SimpleCommand<object, object> EditUserPermissionsCommand
        {
            get;
            private set;
        }

        /// <summary>
        /// Edits the permissions of the selected staff member's user. If the lock cannot be
        /// acquired, nothing happens and no message is shown. The lock is released in the finally
        /// block whether the dialog succeeds, is cancelled or throws.
        /// </summary>
        private void ExecuteEditUserPermissionsCommand()
        {
            try
            {
                using (new WaitCursor()) {

                    if (SelectedStaff != null) {
                        // Because of short-circuit evaluation, single-user mode never calls
                        // AcquireLockByType2. Otherwise the lock is keyed on the DOStaffMember
                        // type name and the StaffCode.
                        if (IsSingleUser || CurrentClientHelper.ClientAudit.AcquireLockByType2(typeof(DOStaffMember).FullName, SelectedStaff.StaffCode, false, false)) {
                            try {

                                // A fresh copy is read from the server, so the dialog works on
                                // stored data and not on the cached SelectedStaff.User.
                                DOUser existingUser = CurrentClientHelper.ClientSecurity.GetUser(SelectedStaff.User.UserID);

                                EditPermissionsViewModel model = new EditPermissionsViewModel(existingUser.UserID, false);

                                model.SelectedUser = existingUser;

                                // Listen for the completion
                                bool? result = _uiVisualizerService.ShowDialog("Common.GenericWindow", model);

                                if (result.HasValue == true && result.Value == true) {
                                    // The empty strings are defaults only; they are copied back
                                    // onto the user only when _isPasswordChanged is true.
                                    string saveUserPassword = string.Empty;
                                    string saveUserClearPassword = string.Empty;
                                    if (_isPasswordChanged) {
                                        saveUserPassword = SelectedStaff.User.Password;
                                        saveUserClearPassword = SelectedStaff.User.ClearPassword;
                                    }

                                    // Replacing User with the server copy would drop a password
                                    // accepted in the password dialog and not yet saved. For that
                                    // reason Password and ClearPassword are saved before this line
                                    // and restored after it.
                                    SelectedStaff.User = CurrentClientHelper.ClientSecurity.GetUser(SelectedStaff.User.UserID);

                                    if (_isPasswordChanged) {
                                        SelectedStaff.User.Password = saveUserPassword;
                                        SelectedStaff.User.ClearPassword = saveUserClearPassword;
                                    }
                                }
                            }
                            finally {
                                // The release mirrors the acquire condition, so a lock is released
                                // only in the mode that took one. It uses the session user's
                                // UserID.
                                if (!IsSingleUser) {
                                    CurrentClientHelper.ClientAudit.ReleaseLockByType2(typeof(DOStaffMember).FullName, SelectedStaff.StaffCode, CurrentUserSession.User.UserID);
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                ExceptionHelper.CheckExceptionType(ex, typeof(GlobalException));
                CurrentClientHelper.ClientAudit.LogException(ex, Infusion.CommonUtilities.EventCategory.User);
                _messageBoxService.ShowError(ex.Message);
            }
        }

        #endregion

        #region AddGroupCommand

        /// <summary>
        /// Enabled only once a staff member is selected.
        /// </summary>
        private bool CanExecuteAddGroupCommand
        {
            get
            {
				if (SelectedStaff == null)
					return false;
				else
					return true;
            }
        }
        
        public SimpleCommand<object, object> AddGroupCommand
        {
            get;
            private set;
        }

        /// <summary>
        /// A new group object from CreateSecurityGroup is put into edit mode and shown in the group
        /// dialog. On success the group is added to SecurityGroups and selected, and the
        /// SelectedGroup setter then fetches its members from the server.
        /// </summary>
        private void ExecuteAddGroupCommand()
        {
            try {
                using (new WaitCursor()) {

                    // Create new Group promotion VM
                    _manageGroupViewModel = new ManageGroupViewModel();

                    _manageGroupViewModel.SecurityGroup = CurrentClientHelper.ClientSecurity.CreateSecurityGroup();

                    // Start edit transaction
                    _manageGroupViewModel.BeginEdit();

                    // Set name of window
                    _manageGroupViewModel.DisplayName = "Add Group";

                    // Listen for the completion
                    bool? result = _uiVisualizerService.ShowDialog("Common.GenericWindow", _manageGroupViewModel);

                    // Sanity check; shouldn't happen
                    if (result.HasValue && result.Value && _manageGroupViewModel.SecurityGroup != null) {
                        SecurityGroups.Add(_manageGroupViewModel.SecurityGroup);
                        SelectedGroup = _manageGroupViewModel.SecurityGroup;
                    }
                }
            }
            catch (Exception ex)
            {
                ExceptionHelper.CheckExceptionType(ex, typeof(GlobalException));
                CurrentClientHelper.ClientAudit.LogException(ex, Infusion.CommonUtilities.EventCategory.User);
                _messageBoxService.ShowError(ex.Message);
            }
        }

        #endregion

        #region AddUserCommand

        /// <summary>
        /// Enabled only when a group is selected, because the dialog is built from its
        /// SecurityGroupID.
        /// </summary>
        private bool CanExecuteAddUserCommand
        {
            get
            {
                if (SelectedGroup == null)
                    return false;
                else
                    return true;
            }
        }
        
        public SimpleCommand<object, object> AddUserCommand { get; private set; }

        /// <summary>
        /// The group-side counterpart of ExecuteAddGroupToUserCommand. The add dialog gets the live
        /// _groupsUsers list and candidate staff from the server, and changes are saved only when
        /// the member count changed.
        /// </summary>
        private void ExecuteAddUserCommand()
        {
            try
            {
                using (new WaitCursor())
                {

                    AddUserToGroupViewModel model = new AddUserToGroupViewModel();

                    // The server supplies the staff members not already in this group.
                    model.AvailableUsers = new ObservableCollection<DOStaffMember>(CurrentClientHelper.ClientStaff.GetAvailableStaffMembersByGroupID(_selectedGroup.SecurityGroupID));
                    // Example: a group with 4 members that gains 1 in the dialog ends at 5, which
                    // differs from 4, so SetGroupUsers saves the full list.
                    int currCount = 0;
                    if (_groupsUsers != null)
                        currCount = _groupsUsers.Count;
                    model.GroupsUsers = _groupsUsers;

                    // Listen for the completion
                    bool? result = _uiVisualizerService.ShowDialog("Common.GenericWindow", model);

                    // Sanity check; shouldn't happen
                    if (result.HasValue && result.Value && model.UsersToAdd != null && model.UsersToAdd.Count > 0)
                        SelectedGroupUser = model.UsersToAdd[0] as DOStaffMember;

                    // Save associations if needed
                    if (currCount != _groupsUsers.Count)
                        CurrentClientHelper.ClientSecurity.SetGroupUsers(_selectedGroup, _groupsUsers.ToList());

                }
            }
            catch (Exception ex)
            {
                ExceptionHelper.CheckExceptionType(ex, typeof(GlobalException));
                CurrentClientHelper.ClientAudit.LogException(ex, Infusion.CommonUtilities.EventCategory.User);
                _messageBoxService.ShowError(ex.Message);
            }
            
        }

        #endregion

        #region DeleteGroupCommand

        private bool CanExecuteDeleteGroupCommand
        {
            get
            {
				// Enabled only when a group is selected.
				if (SelectedGroup == null)
					return false;
				else
					return true;
            }
        }
        
        public SimpleCommand<object, object> DeleteGroupCommand
        {
            get;
            private set;
        }

        /// <summary>
        /// The group is removed from the local list only after PurgeSecurityGroup returns, so a
        /// failed purge leaves the list unchanged. A ValidationException is caught first and shown
        /// as information without logging; any other exception is logged and shown as an error.
        /// </summary>
        private void ExecuteDeleteGroupCommand()
        {
            try
            {
                if (_messageBoxService.ShowYesNo("Are you sure you wish to remove '" + SelectedGroup.Name + " ' ?", CustomDialogIcons.Question) == CustomDialogResults.Yes)
                {
                    using (new WaitCursor())
                    {
                        List<DOSecurityGroup> toDelete = new List<DOSecurityGroup>();
                        toDelete.Add(SelectedGroup as DOSecurityGroup);
                        // The purge call takes a list, so the single group is wrapped in a
                        // one-element list and passed with false.
                        CurrentClientHelper.ClientSecurity.PurgeSecurityGroup(toDelete, false);
                        SecurityGroups.Remove(SelectedGroup);
                    }
                }
            }
            catch (ValidationException ex)
            {
                _messageBoxService.ShowInformation(ex.Message);
            }
            catch (Exception ex)
            {
                ExceptionHelper.CheckExceptionType(ex, typeof(GlobalException));
                CurrentClientHelper.ClientAudit.LogException(ex, Infusion.CommonUtilities.EventCategory.User);
                _messageBoxService.ShowError(ex.Message);
            }
        }

        #endregion

        #region EditPasswordCommand

        private bool CanExecuteEditPasswordCommand
        {
            get
            {
				// Enabled only when a staff member is selected.
				if (SelectedStaff == null)
					return false;
				else
					return true;
            }
        }
        
        public SimpleCommand<object, object> EditPasswordCommand
        {
            get;
            private set;
        }

        /// <summary>
        /// Changes the selected staff member's password under the same locking scheme as
        /// ExecuteEditUserPermissionsCommand. An accepted dialog sets IsPasswordChanged. A
        /// cancelled dialog clears it, including a flag left by an earlier accepted change, so a
        /// later permissions edit will then reload the user without restoring the password.
        /// </summary>
        private void ExecuteEditPasswordCommand()
        {
            try
            {
                using (new WaitCursor()) {

                    if (SelectedStaff != null) {


                        if (IsSingleUser || CurrentClientHelper.ClientAudit.AcquireLockByType2(typeof(DOStaffMember).FullName, SelectedStaff.StaffCode, false, false)) {
                            try {

                                PasswordChangeViewModel model = new PasswordChangeViewModel();

                                // A UserID of 0 is not looked up on the server; the in-memory User
                                // object is edited directly.
                                if (SelectedStaff.User.UserID == 0)
                                    model.User = SelectedStaff.User;
                                else
                                    model.User = CurrentClientHelper.ClientSecurity.GetUser(SelectedStaff.User.UserID);

                                // This will prevent viewmodel from saving anything to the database until the client code saves it
                                if (IsSingleUser) {
                                    model.IsInMemoryOnly = true;
                                    // In single-user mode an empty or whitespace username is
                                    // filled with CurrentStaffCode before the dialog opens.
                                    if (string.IsNullOrWhiteSpace(model.User.Username))
                                        model.User.Username = CurrentStaffCode;
                                }

                                // Listen for the completion
                                bool? result = _uiVisualizerService.ShowDialog("Common.GenericWindow", model);

                                if (result.HasValue && result.Value) {
                                    IsPasswordChanged = true;
                                    // The staff member is then found again in StaffMembers by
                                    // CurrentStaffCode. The SelectedStaff setter has no equality
                                    // check, so assigning the same object still reloads its groups
                                    // and raises the change. If no match is found, the setter
                                    // ignores the null result and SelectedStaff stays as it was.
                                    SelectedStaff.User = model.User;

                                    // Force complete refresh of user control
                                    SelectedStaff = StaffMembers.FirstOrDefault(x => x.StaffCode == CurrentStaffCode);
                                }
                                else
                                    IsPasswordChanged = false;
                            }
                            finally {
                                if (!IsSingleUser) {
                                    CurrentClientHelper.ClientAudit.ReleaseLockByType2(typeof(DOStaffMember).FullName, SelectedStaff.StaffCode, CurrentUserSession.User.UserID);
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {

                ExceptionHelper.CheckExceptionType(ex, typeof(GlobalException));
                _messageBoxService.ShowError(ex.Message);
                CurrentClientHelper.ClientAudit.LogException(ex, Infusion.CommonUtilities.EventCategory.User);
            }
        }

        #endregion

        #region EditGroupCommand

        private bool CanExecuteEditGroupCommand
        {
            get
            {
                // Enabled only when a group is selected.
                if (SelectedGroup == null)
					return false;
				else
					return true;
            }
        }
        
        public SimpleCommand<object, object> EditGroupCommand
        {
            get;
            private set;
        }

        /// <summary>
        /// The selected group object itself, not a copy, is passed to the dialog inside an edit
        /// transaction. On success the popup is closed and the dialog's group replaces the old one
        /// in the list.
        /// </summary>
        private void ExecuteEditGroupCommand()
        {
            try
            {
                using (new WaitCursor()) {

                    // Create new Group promotion VM
                    _manageGroupViewModel = new ManageGroupViewModel();

                    _manageGroupViewModel.SecurityGroup = SelectedGroup;
                    _manageGroupViewModel.CurrentViewMode = default(ViewMode);
                    

                    // Start edit transaction
                    _manageGroupViewModel.BeginEdit();

                    // Set name of window
                    _manageGroupViewModel.DisplayName = "Edit Group";

                    // Listen for the completion
                    bool? result = _uiVisualizerService.ShowDialog("Common.GenericWindow", _manageGroupViewModel);

                    // Close window only after Group saved
                    if (result.HasValue == true && result.Value == true) {
                        CloseActivePopUpCommand.Execute(true);

                        if (_manageGroupViewModel.SecurityGroup != null) {
                            // The edited group goes to the end of the list. For example, editing B
                            // in [A, B, C] gives [A, C, B'], and B' is then selected, which
                            // reloads its members.
                            SecurityGroups.Remove(SelectedGroup);
                            SecurityGroups.Add(_manageGroupViewModel.SecurityGroup);
                            SelectedGroup = _manageGroupViewModel.SecurityGroup;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                ExceptionHelper.CheckExceptionType(ex, typeof(GlobalException));
                _messageBoxService.ShowError(ex.Message);
                CurrentClientHelper.ClientAudit.LogException(ex, Infusion.CommonUtilities.EventCategory.User);
            }
        }

        #endregion

        #endregion Methods and Commands
                
        #region Helper Methods

        /// <summary>
        /// Rebuilds StaffMembers. In single-user mode this reads SelectedStaff and its StaffCode,
        /// so SelectedStaff must already be set or the call throws. Otherwise all staff members
        /// with users are fetched, passing false.
        /// </summary>
        void GetUsers()
        {
            #region Load Users and display in grid

            List<DOStaffMember> staffMembers = new List<DOStaffMember>();

            // Only load info for a single staff member, not all users
            if (IsSingleUser) {
                // Make sure Username in User points to the staff code
                if (SelectedStaff.User != null && string.IsNullOrWhiteSpace(SelectedStaff.User.Username))
                    SelectedStaff.User.Username = SelectedStaff.StaffCode;
                // The single-user list holds only the already selected staff member; no server
                // query is made.
                staffMembers.Add(SelectedStaff);
            }
            else
                 staffMembers = CurrentClientHelper.ClientStaff.GetStaffMembersWithUsers(false);

            StaffMembers = new ObservableCollection<DOStaffMember>(staffMembers);
            // In single-user mode the StaffMembers setter does not touch the selection, so this
            // notification makes bindings read SelectedStaff again after a refresh.
            NotifyPropertyChanged(_selectedUserEventArgs);

            #endregion Load Users and display in grid
        }

        void UserCollectionView_CurrentChanged(object sender, EventArgs e)
        {
        }

        /// <summary>
        /// Replacing SecurityGroups resets its view, selects the first group and reloads that
        /// group's members.
        /// </summary>
        void GetSecurityGroups()
        {
            #region Load Groups and assign to grid

            SecurityGroups = new ObservableCollectionWrapper<DOSecurityGroup>(CurrentClientHelper.ClientSecurity.GetSecurityGroups());

            #endregion Load Groups and assign to grid
        }

        #endregion

        #region Properties

        public ObservableCollectionWrapper<DOSecurityRight> UserSecurityRights
        {
            get
            {
                return _userSecurityRights;
            }
            set
            {
                // There is no equality check, so every assignment raises the change.
                _userSecurityRights = value;
                NotifyPropertyChanged(_userSecurityRightsEventArgs);
            }
        }

        public ObservableCollection<DOStaffMember> StaffMembers {
            get {   
                return _staffMembers;
            }
            set {  
                // Assigning the same instance does nothing, so no view is rebuilt and no selection
                // changes.
                if (_staffMembers == value) return;

                _staffMembers = value;

                if (!IsSingleUser)
                {
                    // GetDefaultView returns the shared default view for this collection. For an
                    // empty list CurrentItem is null, and the SelectedStaff setter ignores it, so
                    // the previous selection stays.
                    StaffMembersCV = CollectionViewSource.GetDefaultView(_staffMembers);
                    StaffMembersCV.MoveCurrentToPosition(0);
                    SelectedStaff = StaffMembersCV.CurrentItem as DOStaffMember;
                }

                NotifyPropertyChanged(_staffMembersEventArgs);
            }
        }

        public ICollectionView StaffMembersCV {
            get {   
                return _staffMembersCV;
            }
            set {  
                if (_staffMembersCV == value) return;

                _staffMembersCV = value;

                NotifyPropertyChanged(_staffMembersCVEventArgs);
            }
        }

        public DOStaffMember SelectedStaff {
            get {   
                return _selectedStaff;
            }
            set {  
                // Null is ignored and there is no equality check, so assigning the current member
                // again still reloads its groups.
                if (value == null) return;

                _selectedStaff   = value;
                
                // Load group info for user
                if (_selectedStaff != null && _selectedStaff.User != null)
                    UsersGroups = new ObservableCollectionWrapper<DOSecurityGroup>(CurrentClientHelper.ClientSecurity.GetGroupsByUserID(_selectedStaff.User.UserID));
                                                
                NotifyPropertyChanged(_selectedUserEventArgs);
            }
        }

        public bool IsPasswordChanged{
            get {   
                return _isPasswordChanged;
            }
            set {  
                if (_isPasswordChanged == value) return;

                _isPasswordChanged   = value;

                NotifyPropertyChanged(_isPasswordChangedEventArgs);
            }
        }

        public ObservableCollectionWrapper<DOSecurityGroup> SecurityGroups {
            get {   
                return _securityGroups;
            }
            set {  
                // There is no equality check, so every assignment rebuilds the view and moves the
                // selection to the first group. When the list is empty, CurrentItem is null and
                // SelectedGroup keeps its old value.
                _securityGroups = value;
                
                SecurityGroupsCV = CollectionViewSource.GetDefaultView(_securityGroups);
                SecurityGroupsCV.MoveCurrentToPosition(0);
                SelectedGroup = SecurityGroupsCV.CurrentItem as DOSecurityGroup;                
                
                NotifyPropertyChanged(_securityGroupsEventArgs);
            }
        }

        public ICollectionView SecurityGroupsCV {
            get {   
                return _securityGroupsCV;
            }
            set {  
                if (_securityGroupsCV == value) return;

                _securityGroupsCV = value;

                NotifyPropertyChanged(_securityGroupsCVEventArgs);
            }
        }

        public DOSecurityGroup SelectedGroup {
            get {   
                return _selectedGroup;
            }
            set {  
                // Null is ignored, so the selection cannot be cleared through this setter.
                if (value == null) return;

                _selectedGroup   = value;

                // Each non-null assignment makes a server call, even when the same group is
                // assigned again. It always produces a new collection, so the GroupsUsers setter
                // always rebuilds its view.
                GroupsUsers = new ObservableCollection<DOStaffMember>(CurrentClientHelper.ClientStaff.GetStaffMembersByGroupID(_selectedGroup.SecurityGroupID));

                NotifyPropertyChanged(_selectedGroupEventArgs);
            }
        }

        public DOStaffMember SelectedGroupUser {
            get {   
                return _selectedGroupUser;
            }
            set {  
                // Unlike SelectedStaff and SelectedGroup, this setter accepts null, which disables
                // RemoveUserCommand.
                if (_selectedGroupUser == value) return;

                _selectedGroupUser   = value;

                NotifyPropertyChanged(_selectedGroupUserEventArgs);
            }
        }

        public DOSecurityGroup SelectedUsersGroup {
            get {   
                return _selectedUsersGroup;
            }
            set {  
                // Accepts null, which disables RemoveGroupFromUserCommand.
                if (_selectedUsersGroup == value) return;

                _selectedUsersGroup   = value;

                NotifyPropertyChanged(_selectedUsersGroupEventArgs);
            }
        }

        public ObservableCollection<DOStaffMember> GroupsUsers {
            get {   
                return _groupsUsers;
            }
            set {  
                if (_groupsUsers == value) return;

                _groupsUsers = value;
                
                // Moving to position 0 selects the first member. For an empty group CurrentItem is
                // null, so SelectedGroupUser becomes null.
                GroupsUsersCV = CollectionViewSource.GetDefaultView(_groupsUsers);
                GroupsUsersCV.MoveCurrentToPosition(0);
                SelectedGroupUser = GroupsUsersCV.CurrentItem as DOStaffMember;

                NotifyPropertyChanged(_groupsUsersEventArgs);
            }
        }

        public ICollectionView GroupsUsersCV {
            get {   
                return _groupsUsersCV;
            }
            set {  
                if (_groupsUsersCV == value) return;

                _groupsUsersCV = value;

                NotifyPropertyChanged(_groupsUsersCVEventArgs);
            }
        }

        public ObservableCollectionWrapper<DOSecurityGroup> UsersGroups {
            get {
                return _usersGroups;
            }
            set {
                if (_usersGroups == value)
                    return;

                _usersGroups = value;

                // Same pattern as GroupsUsers: an empty group list sets SelectedUsersGroup to
                // null.
                UsersGroupsCV = CollectionViewSource.GetDefaultView(_usersGroups);
                UsersGroupsCV.MoveCurrentToPosition(0);
                SelectedUsersGroup = UsersGroupsCV.CurrentItem as DOSecurityGroup;

                NotifyPropertyChanged(_usersGroupsEventArgs);
            }
        }

        public ICollectionView UsersGroupsCV {
            get {
                return _usersGroupsCV;
            }
            set {
                if (_usersGroupsCV == value)
                    return;

                _usersGroupsCV = value;

                NotifyPropertyChanged(_usersGroupsCVEventArgs);
            }
        }

        /// <summary>
        /// Read by the lock and staff-list logic at the moment each command runs, so changing it
        /// after construction changes whether later edits take locks.
        /// </summary>
        public bool IsSingleUser {
            get {
                return _isSingleUser;
            }
            set {

                if (_isSingleUser == value)
                    return;

                _isSingleUser = value;

                NotifyPropertyChanged(_isSingleUserEventArgs);
            }
        }

        /// <summary>
        /// Never set within this class.
        /// </summary>
        public string CurrentStaffCode {
            get {
                return _currentStaffCode;
            }
            set {

                if (_currentStaffCode == value)
                    return;

                _currentStaffCode = value;

                NotifyPropertyChanged(_currentStaffCodeEventArgs);
            }
        }
        #endregion

        #region MessageSinks

        /// <summary>
        /// Cinch's mediator calls this for messages sent with this key. The bool parameter is not
        /// read, and each message rebuilds the staff list through GetUsers.
        /// </summary>
        [MediatorMessageSink("Security.RefreshUsersMessage")]
        void RefreshStaffGridMessageSink(bool dummy)
        {
            GetUsers();
        }

        #endregion
    }
}
