/*
 * Backs a popup where staff members picked in the view are added to a security group's member
 * list. The caller assigns GroupsUsers and AvailableUsers, and the view fills UsersToAdd. OK
 * appends each selected DOStaffMember to GroupsUsers and closes with true. Cancel closes with
 * false and leaves GroupsUsers untouched. Exceptions in both commands go through the
 * GlobalException type check, are logged to the client audit and are reported in an error box.
 */
using Cinch;
using Infusion.CommonUtilities;
using Infusion.CommonUtilities.Exceptions;
using Infusion.ViewModels.Helpers;
using Infusion.DataObjects;
using MEFedMVVM.ViewModelLocator;
using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.ComponentModel.Composition;
using Infusion.DataObjects.Staff;
using Infusion.CommonUtilities.Helpers;

namespace Infusion.ViewModels
{
    [ExportViewModel("AddUserToGroupViewModel")]
    public class AddUserToGroupViewModel : InfEditableValidatingViewModelBase
    {

        /// <summary>
        /// MEF fills this field during composition; until then it stays null. OK's error path uses
        /// this field, while Cancel's error path uses the inherited _messageBoxService.
        /// </summary>
        [Import]
        private IMessageBoxService messageBoxService = null;

        /// <summary>
        /// This is an untyped collection, so each item is cast to DOStaffMember only when OK runs.
        /// </summary>
        private ObservableCollection<Object> _usersToAdd;
        /// <summary>
        /// The args are created once from the property expression and shared by every notification.
        /// </summary>
        public static readonly PropertyChangedEventArgs _usersToAddEventArgs = ObservableHelper.CreateArgs<AddUserToGroupViewModel>(x => x.UsersToAdd);

        private ObservableCollection<DOStaffMember> _availableUsers;
        public static readonly PropertyChangedEventArgs _availableUsersEventArgs = ObservableHelper.CreateArgs<AddUserToGroupViewModel>(x => x.AvailableUsers);

        private DOStaffMember _selectedUser;
        public static readonly PropertyChangedEventArgs _selectedUserEventArgs = ObservableHelper.CreateArgs<AddUserToGroupViewModel>(x => x.SelectedUser);

        private ObservableCollection<DOStaffMember> _groupsUsers;
        public static readonly PropertyChangedEventArgs _groupsUsersEventArgs = ObservableHelper.CreateArgs<UserManagementViewModel>(x => x.GroupsUsers);

        public AddUserToGroupViewModel()
        {
            // Both CanExecute properties return true, so the OK and Cancel buttons stay enabled
            // and the command parameter is discarded.
            OKCommand = new SimpleCommand<Object, Object>(x => CanExecuteOKCommand, x => ExecuteOKCommand());
            CancelCommand = new SimpleCommand<Object, Object>(x => CanExecuteCancelCommand, x => ExecuteCancelCommand());
        }


        #region Command Methods

        private bool CanExecuteOKCommand
        {
            get
            {
                return true;
            }
        }


        public SimpleCommand<Object, Object> OKCommand { get; private set; }

        private void ExecuteOKCommand()
        {
            try
            {
                // With no selection, nothing is added and the popup still closes as accepted.
                if (_usersToAdd != null && _usersToAdd.Count > 0)
                {
                    // The implicit cast throws on any item that is not a DOStaffMember. Members
                    // added before that item remain in GroupsUsers, and the popup stays open. No
                    // check is made for a member already in the list.
                    foreach (DOStaffMember user in _usersToAdd)
                    {
                        // GroupsUsers must be set by the caller first, otherwise this throws into
                        // the catch block below.
                        GroupsUsers.Add(user);
                    }
                }
                // This is reached only when every add succeeds, so the popup never closes as
                // accepted after a partial failure.
                CloseActivePopUpCommand.Execute(true);
            }
            catch (Exception ex)
            {
                ExceptionHelper.CheckExceptionType(ex, typeof(GlobalException));
                CurrentClientHelper.ClientAudit.LogException(ex, EventCategory.ClientGlobal);
                messageBoxService.ShowError("OKCommand Error:" + ex.Message);
            }
        }

        private bool CanExecuteCancelCommand
        {
            get
            {
                return true;
            }

        }

        public SimpleCommand<Object, Object> CancelCommand { get; private set; }

        private void ExecuteCancelCommand()
        {
            try
            {
                // false marks the popup as dismissed. No collection is changed on this path.
                CloseActivePopUpCommand.Execute(false);
            }
            catch (Exception ex)
            {
                ExceptionHelper.CheckExceptionType(ex, typeof(GlobalException));
                CurrentClientHelper.ClientAudit.LogException(ex, EventCategory.ClientGlobal);
                _messageBoxService.ShowError("CancelCommand Error:" + ex.Message);
            }
        }

        #endregion

        #region POCO Properties

        public ObservableCollection<Object> UsersToAdd
        {
            get {return _usersToAdd;}
            set
            {
                if (_usersToAdd == value)
                    return;

                _usersToAdd = value;
                
                NotifyPropertyChanged(_usersToAddEventArgs);
            }
        }

        public ObservableCollection<DOStaffMember> AvailableUsers
        {
            get { return _availableUsers; }
            set
            {
                if (_availableUsers == value)
                    return;

                _availableUsers = value;

                // Selecting element 0 happens before the AvailableUsers notification. For example,
                // a list of two members makes the first one SelectedUser. A null or empty list
                // keeps whatever was selected before.
                if (_availableUsers != null && _availableUsers.Count > 0)
                    SelectedUser = _availableUsers[0];
                
                NotifyPropertyChanged(_availableUsersEventArgs);
            }

        }

        public DOStaffMember SelectedUser
        {
            get { return _selectedUser; }
            set
            {
                // Setting the same member again returns early without raising SelectedUser's
                // change event.
                if (_selectedUser == value)
                    return;

                _selectedUser = value;                                               
                
                NotifyPropertyChanged(_selectedUserEventArgs);
            }
        }
                
        public ObservableCollection<DOStaffMember> GroupsUsers
        {
            get { return _groupsUsers; }
            set
            {
                // Replacing the list notifies bindings. Adding to it in ExecuteOKCommand relies on
                // the collection's own change events instead.
                if (_groupsUsers == value)
                    return;

                _groupsUsers = value;
                NotifyPropertyChanged(_groupsUsersEventArgs);
            }
        }
        
        #endregion
    }
}
