/*
 * Backs a popup where security groups picked in the view are added to a user's group list. The
 * caller supplies UsersGroups and AvailableGroups, and the view fills GroupsToAdd. OK copies each
 * item of GroupsToAdd into UsersGroups, then closes the popup with true. Cancel closes it with
 * false and changes nothing. A failure in either command goes through the GlobalException type
 * check, is logged to the client audit and is shown in an error box.
 */
using Cinch;
using Infusion.CommonUtilities;
using Infusion.CommonUtilities.Exceptions;
using Infusion.CommonUtilities.Helpers;
using Infusion.DataObjects;
using Infusion.ViewModels.Helpers;
using MEFedMVVM.ViewModelLocator;
using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.ComponentModel.Composition;

namespace Infusion.ViewModels
{
    
    /// <summary>
    /// The export name is the key the MEFedMVVM view-model locator uses to find and create this
    /// view model.
    /// </summary>
    [ExportViewModel("AddGroupToUserViewModel")]
    public class AddGroupToUserViewModel : InfEditableValidatingViewModelBase
    {
        /// <summary>
        /// Items are typed as Object, not DOSecurityGroup, so a wrong item type is only caught by
        /// the cast in ExecuteOKCommand's loop.
        /// </summary>
        private ObservableCollection<Object> _groupsToAdd;
        /// <summary>
        /// The args are built once from the property expression, and every setter call reuses them.
        /// </summary>
        public static readonly PropertyChangedEventArgs _groupsToAddEventArgs = ObservableHelper.CreateArgs<AddGroupToUserViewModel>(x => x.GroupsToAdd);

        private ObservableCollection<DOSecurityGroup> _availableGroups;
        public static readonly PropertyChangedEventArgs _availableGroupsEventArgs = ObservableHelper.CreateArgs<AddGroupToUserViewModel>(x => x.AvailableGroups);

        private DOSecurityGroup _selectedGroup;
        public static readonly PropertyChangedEventArgs _selectedGroupEventArgs = ObservableHelper.CreateArgs<AddGroupToUserViewModel>(x => x.SelectedGroup);

        private ObservableCollectionWrapper<DOSecurityGroup> _usersGroups;
        public static readonly PropertyChangedEventArgs _usersGroupsEventArgs = ObservableHelper.CreateArgs<AddGroupToUserViewModel>(x => x.UsersGroups);
        
        public AddGroupToUserViewModel()
        {
            // Both commands ignore their parameter. Their CanExecute properties always return
            // true, so neither button is ever disabled by its command.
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
                // A null or empty GroupsToAdd skips the loop, so OK with nothing chosen just
                // closes the popup with true.
                if (_groupsToAdd != null && _groupsToAdd.Count > 0)
                {
                    // The foreach casts each object to DOSecurityGroup. A non-group item throws
                    // partway through, so groups added before it stay added and the popup does not
                    // close. Nothing here checks whether a group is already in UsersGroups.
                    foreach (DOSecurityGroup group in _groupsToAdd)
                    {
                        // UsersGroups must be assigned before OK is used with a selection. If it
                        // is null, this line throws and the catch block handles it.
                        UsersGroups.Add(group);
                    }
                }
                

                // This runs only after every add has succeeded. true marks the popup as accepted,
                // in contrast to the false sent by Cancel.
                CloseActivePopUpCommand.Execute(true);
            }
            catch (Exception ex)
            {
                ExceptionHelper.CheckExceptionType(ex, typeof(GlobalException));
                CurrentClientHelper.ClientAudit.LogException(ex, EventCategory.ClientGlobal);
                // The command name is put in front of the exception message so the user can tell
                // which button failed.
                _messageBoxService.ShowError("OKCommand Error:" + ex.Message);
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
        public ObservableCollection<Object> GroupsToAdd 
        { 
            get {return _groupsToAdd;}
            set
            {
                if (_groupsToAdd == value)
                    return;

                _groupsToAdd = value;

                NotifyPropertyChanged(_groupsToAddEventArgs);
            }
        }

        public ObservableCollection<DOSecurityGroup> AvailableGroups
        {
            get { return _availableGroups;}
            set
            {
                if (_availableGroups == value)
                    return;

                _availableGroups = value;
                
                // The first group becomes the selection before AvailableGroups is announced. For
                // example, assigning [A, B, C] sets SelectedGroup to A and raises its change
                // first. A null or empty list leaves the previous selection in place.
                if (_availableGroups != null && _availableGroups.Count > 0)
                    SelectedGroup = _availableGroups[0];                                     
                
                NotifyPropertyChanged(_availableGroupsEventArgs);
            }

        }

        public DOSecurityGroup SelectedGroup
        {
            get { return _selectedGroup; }
            set
            {
                // Assigning the current value raises no notification, which stops repeated change
                // events on rebinding.
                if (_selectedGroup == value)
                    return;


                _selectedGroup = value;
                NotifyPropertyChanged(_selectedGroupEventArgs);
            }
        }
        
        /// <summary>
        /// This is the list that OK adds to, and the caller owns it, so the added groups show up
        /// wherever that caller holds this same instance.
        /// </summary>
        public ObservableCollectionWrapper<DOSecurityGroup> UsersGroups
        {
            get { return _usersGroups; }
            set
            {
                if (_usersGroups == value)
                    return;

                _usersGroups = value;
                NotifyPropertyChanged(_usersGroupsEventArgs);
            }
        }

        
        #endregion
    }
}
