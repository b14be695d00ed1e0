/*
 * Edits the name and description of one security group inside a popup. Assigning SecurityGroup
 * copies the group's Name and Description into two DataWrapper fields, and the view binds to those
 * fields. Save writes the wrapper values back onto the group, sends the group to the client
 * security service, takes the returned object as the new SecurityGroup and closes the popup with
 * true. Cancel calls CancelEdit, copies the wrapper values back onto the group and closes with
 * false. The begin, end and cancel edit overrides pass each step on to the cached wrappers, and
 * IsValid also requires all of those wrappers to be valid. The group name has a single rule, that
 * it must not be empty.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.ComponentModel.Composition;

using Cinch;
using MEFedMVVM.ViewModelLocator;

using Infusion.BFProxy;
using Infusion.DataObjects;
using Infusion.CommonUtilities;
using Infusion.CommonUtilities.Helpers;
using Infusion.CommonUtilities.Exceptions;
using Exceptions = Infusion.CommonUtilities.Exceptions;

namespace Infusion.ViewModels
{
    #region ManageGroupViewModel
    [ExportViewModel("ManageGroupViewModel")]
    public class ManageGroupViewModel : InfEditableValidatingViewModelBase
    {
        /// <summary>
        /// This list is filled in the constructor after both wrappers are created. IsValid and the
        /// three edit-state overrides walk through it.
        /// </summary>
        IEnumerable<DataWrapperBase> _cachedListOfDataWrappers;

        #region Ctor / Dtor
        /// <summary>
        /// Default ctor
        /// </summary>
        public ManageGroupViewModel()
        {
            // Cancel can always run. Save can run only while the empty-name rule is not broken for
            // GroupName.
            CancelEditGroupCommand = new SimpleCommand<object, object>(canExecute => (CanExecuteCancelEditGroupCommand), execute => ExecuteCancelEditGroupCommand());
            SaveGroupCommand = new SimpleCommand<object, object>(canExecute => (CanExecuteSaveGroupCommand), execute => ExecuteSaveGroupCommand());

            // Each wrapper takes this view model as its parent, together with the change args that
            // are raised for its own property.
            GroupName = new DataWrapper<string>(this, _groupnameChangeArgs);
            Description = new DataWrapper<string>(this, _descriptionChangeArgs);

            // This must come after GroupName and Description are assigned, so that the list holds
            // the wrapper objects that are actually in use.
            _cachedListOfDataWrappers = DataWrapperHelper.GetWrapperProperties<ManageGroupViewModel>(this);

            //Validation rules
            _groupname.AddRule(_nameEmptyRule);
        }
        /// <summary>
        /// This rule is shared by every instance. It returns true when it is broken, which happens
        /// when DataValue is null or "". A name of a single space passes.
        /// </summary>
        static SimpleRule _nameEmptyRule = new SimpleRule("DataValue", "Group name cannot be empty", domainObject =>
        {
            DataWrapper<string> parentObject = (DataWrapper<string>)domainObject;
            return (string.IsNullOrEmpty(parentObject.DataValue));
        });
        #endregion

        #region Properties
        /// <summary>
        /// Gets/sets user selected group.
        /// </summary>
        private DOSecurityGroup _securityGroup;
        /// <summary>
        /// Assigning a different group reloads both wrappers from it before PropertyChanged is
        /// raised. Assigning the same instance again does nothing. The value must not be null,
        /// because the conversion reads its Name and Description.
        /// </summary>
        public DOSecurityGroup SecurityGroup
        {
            get { return _securityGroup; }
            set
            {
                if (_securityGroup != value)
                {
                    _securityGroup = value;
                    ConvertDOSecurityGroupToViewModel();

                    NotifyPropertyChanged(_securityGroupEventArgs);
                }
            }
        }
        public static readonly PropertyChangedEventArgs _securityGroupEventArgs =
            ObservableHelper.CreateArgs<ManageGroupViewModel>(x => x.SecurityGroup);

        /// <summary>
        /// Gets/sets the GroupName property.
        /// </summary>
        private static readonly PropertyChangedEventArgs _groupnameChangeArgs =
                   ObservableHelper.CreateArgs<ManageGroupViewModel>(x => x.GroupName);
        private DataWrapper<string> _groupname;
        public DataWrapper<string> GroupName
        {
            get { return _groupname; }
            private set
            {
                if (_groupname != value)
                {
                    _groupname = value;
                    NotifyPropertyChanged(_groupnameChangeArgs);
                }
            }
        }

        /// <summary>
        /// Gets/sets the Description property.
        /// </summary>
        private static readonly PropertyChangedEventArgs _descriptionChangeArgs =
                   ObservableHelper.CreateArgs<ManageGroupViewModel>(x => x.Description);
        private DataWrapper<string> _description;
        public DataWrapper<string> Description
        {
            get { return _description; }
            private set
            {
                if (_description != value)
                {
                    _description = value;
                    NotifyPropertyChanged(_descriptionChangeArgs);
                }
            }
        }
        #endregion

        #region ICommand compilant methods
        /// <summary>
        /// Can execute CancelCommand ICommand.
        /// </summary>
        private bool CanExecuteCancelEditGroupCommand
        {
            get { return true; }
        }
        /// <summary>
        /// CancelCommand ICommand.
        /// </summary>
        public SimpleCommand<object, object> CancelEditGroupCommand { get; private set; }
        /// <summary>
        /// Execute CancelCommand ICommand.
        /// </summary>
        private void ExecuteCancelEditGroupCommand()
        {
            try
            {
                // CancelEdit runs first, so the group is given the wrapper values as they are
                // after the cancel. The popup then closes with false, where Save closes with true.
                this.CancelEdit();
                TranslateViewModelToDOSecurityGroup();
                CloseActivePopUpCommand.Execute(false);
            }
            catch (Exception ex)
            {
                // Each failure goes through the same steps: the exception type check, a log entry
                // in the Unexpected category, and an error box with the message.
                ExceptionHelper.CheckExceptionType(ex, typeof(Exceptions.GlobalException));
                CurrentClientHelper.ClientAudit.LogException(ex, Infusion.CommonUtilities.EventCategory.Unexpected);
                _messageBoxService.ShowError("CancelEditGroupCommand Error:" + ex.Message);
            }
        }
        /// <summary>
        /// Can execute SaveCommand ICommand.
        /// </summary>
        private bool CanExecuteSaveGroupCommand
        {
            // ValidateRule returns true for a broken rule, so the result is negated. For example,
            // "" breaks the rule and gives false, while "Admins" gives true.
            get { return (_nameEmptyRule.ValidateRule(GroupName) == false); }
        }
        /// <summary>
        /// SaveCommand ICommand.
        /// </summary>
        public SimpleCommand<object, object> SaveGroupCommand { get; private set; }
        /// <summary>
        /// Execute SaveCommand ICommand.
        /// </summary>
        private void ExecuteSaveGroupCommand()
        {
            try
            {
                // The wrapper values have to be copied onto the group before the save call, or the
                // service would receive the old name and description.
                TranslateViewModelToDOSecurityGroup();
                // The returned group goes through the setter. If it is a different instance, the
                // setter reloads the wrappers from it.
                SecurityGroup = CurrentClientHelper.ClientSecurity.SaveSecurityGroup(SecurityGroup);
                CloseActivePopUpCommand.Execute(true);
            }
            catch (Exception ex)
            {
                ExceptionHelper.CheckExceptionType(ex, typeof(Exceptions.GlobalException));
                CurrentClientHelper.ClientAudit.LogException(ex, Infusion.CommonUtilities.EventCategory.Unexpected);
                _messageBoxService.ShowError("SaveGroupCommand Error:" + ex.Message);
            }
        }
        #endregion

        #region Binding Translators
        /// <summary>
        /// Converts the given DOSecurityGroup to view model.
        /// </summary>
        private void ConvertDOSecurityGroupToViewModel()
        {
            // A null or empty Name or Description is stored as string.Empty, so loading never puts
            // null into the wrappers.
            _groupname.DataValue = (string.IsNullOrEmpty(SecurityGroup.Name) == true) ? string.Empty : SecurityGroup.Name;
            _description.DataValue = (string.IsNullOrEmpty(SecurityGroup.Description) == true) ? string.Empty : SecurityGroup.Description;

        }
        /// <summary>
        /// Converts the given ViewModel to DOSecurityGroup .
        /// </summary>
        private void TranslateViewModelToDOSecurityGroup()
        {
            // The values are copied exactly as they stand. No rule is checked here.
            SecurityGroup.Name = _groupname.DataValue;
            SecurityGroup.Description = _description.DataValue;
        }
        #endregion

        #region overide state methods
        /// <summary>
        /// Gets the is valid.
        /// </summary>
        /// <value>The is valid.</value>
        public override bool IsValid
        {
            // Both the base validity and every cached wrapper must be valid for this to return
            // true.
            get { return (base.IsValid && DataWrapperHelper.AllValid(_cachedListOfDataWrappers)); }
        }
        /// <summary>
        /// Each override runs the base step first and then applies the same step to every cached
        /// wrapper.
        /// </summary>
        protected override void OnBeginEdit()
        {
            base.OnBeginEdit();
            DataWrapperHelper.SetBeginEdit(_cachedListOfDataWrappers);
        }
        protected override void OnEndEdit()
        {
            base.OnEndEdit();
            DataWrapperHelper.SetEndEdit(_cachedListOfDataWrappers);
        }
        protected override void OnCancelEdit()
        {
            base.OnCancelEdit();
            DataWrapperHelper.SetCancelEdit(_cachedListOfDataWrappers);
        }
        #endregion
    }
    #endregion
}
