/*
 * Collects a new password and its confirmation for the assigned User and applies it. The
 * confirmation lives in a validated DataWrapper whose rule compares it with Password.
 * ChangePasswordCommand is enabled only while IsValid holds, which combines that rule with the
 * base rules. On execute, a non-blank password is written into the User. Unless IsInMemoryOnly is
 * set, it is also sent to the security service and User is replaced with the returned object; the
 * popup then closes with true. Cancel closes it with false.
 */
#region Using Directives

using Cinch;
using Infusion.BFProxy;
using Infusion.CommonUtilities;
using Infusion.CommonUtilities.Exceptions;
using Infusion.CommonUtilities.Helpers;
using Infusion.DataObjects;
using Infusion.ViewModels.Helpers;
using MEFedMVVM.ViewModelLocator;
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.ComponentModel.Composition;
using System.Linq.Expressions;

#endregion Using Directives

namespace Infusion.ViewModels
{
    /// <summary>
    /// PasswordChange screen view model
    /// </summary>
   [ExportViewModel("PasswordChangeViewModel", true)]
    public class PasswordChangeViewModel : InfEditableValidatingViewModelBase
    {
        #region Data

        #region Private

        /// <summary>
        /// Filled by reflection after PasswordConfirm is assigned; IsValid checks every wrapper in
        /// it.
        /// </summary>
        private IEnumerable<DataWrapperBase> _cachedListOfDataWrappers;
        /// <summary>
        /// Static, yet reassigned by every instance constructor, so it holds the rule built by the
        /// latest constructed instance.
        /// </summary>
        private static SimpleRule passwordRule;
        private DOUser _user;

        public static readonly PropertyChangedEventArgs _userEventArgs =
                ObservableHelper.CreateArgs<PasswordChangeViewModel>(x => x.User);

        /// <summary>
        /// A plain string with no wrapper, so it carries no rule of its own; the confirmation rule
        /// reads this field directly.
        /// </summary>
        private string _password;

        public static readonly PropertyChangedEventArgs _passwordEventArgs =
                ObservableHelper.CreateArgs<PasswordChangeViewModel>(x => x.Password);

        private static readonly PropertyChangedEventArgs _passwordConfirmChangeArgs =
            ObservableHelper.CreateArgs<PasswordChangeViewModel>(x => x.PasswordConfirm);

        private DataWrapper<string> _passwordConfirm;
        /// <summary>
        /// When true, the new password is set only on the User object and no service call or
        /// success message follows.
        /// </summary>
        private bool _isInMemoryOnly;

        public static readonly PropertyChangedEventArgs _isInMemoryOnlyEventArgs =
                ObservableHelper.CreateArgs<PasswordChangeViewModel>(x => x.IsInMemoryOnly);

        #endregion

        #region Public

        #endregion Public

        #endregion

        #region Construction
        /// <summary>
        /// Initialise a default instance of this view model
        /// </summary>
        public PasswordChangeViewModel()
        {
            //Setup commands
            CancelCodeCommand = new SimpleCommand<object, object>(x => 
                CanExecuteCancelCodeCommand,
                x => ExecuteCancelCodeCommand());

            ChangePasswordCommand = new SimpleCommand<object, object>(x => 
                CanExecuteChangePasswordCommand,
                x => ExecuteChangePasswordCommand());

            //Setup UI Model
            PasswordConfirm = new DataWrapper<string>(this, _passwordConfirmChangeArgs);

            //Cache any wrapper properties on the view model
            _cachedListOfDataWrappers = DataWrapperHelper.GetWrapperProperties(this);

            // The lambda captures this instance and compares the confirmation with its _password
            // by string equality: "abc" against "abc" passes, "abc" against "abd" breaks the rule,
            // and two nulls also count as matching. Each instance's wrapper keeps the rule it
            // added, even after the static field is overwritten.
            passwordRule = new SimpleRule(
                "DataValue",
                "Passwords do not match.",
                domainObject =>
                {
                    var obj = (DataWrapper<string>)domainObject;
                    if (obj.DataValue == this._password)
                        return false;
                    return true;
                });

            //Add view model validation rules
            PasswordConfirm.AddRule(passwordRule);
          }

        /// <summary>
        /// Initialise any shared static resources
        /// </summary>
        static PasswordChangeViewModel()
        {
        }
        #endregion

        #region Model

        /// <summary>
        /// Gets/sets the User DomainObject.
        /// </summary>
        public DOUser User
        {
            get { return _user; }
            set
            {
                // Reference comparison: the notification fires when ChangePassword returns a new
                // object, not when the same one is reassigned.
                if (_user == value)
                    return;
                _user = value;
                NotifyPropertyChanged(_userEventArgs);
            }
        }
        #endregion

        #region ViewModel Properties

        /// <summary>
        /// Gets or sets the a property.
        /// </summary>
        public string Password
        {
            get { return _password; }
            set
            {
                // String value comparison: entering the same text again raises no notification.
                if (_password == value)
                    return;

                _password = value;
                NotifyPropertyChanged(_passwordEventArgs);
            }
        }

        /// <summary>
        /// Gets or sets the PasswordConfirm
        /// </summary>
        public DataWrapper<string> PasswordConfirm
        {
            get 
            { 
                return _passwordConfirm; 
            }
            private set
            {
                // Private: the wrapper is assigned once in the constructor, which then attaches
                // the match rule to it.
                if (_passwordConfirm == value)
                    return;
                _passwordConfirm = value;
                NotifyPropertyChanged(_passwordConfirmChangeArgs);
            }
        }

        /// <summary>
        /// Gets or sets the If the changes should be saved to memory only.
        /// </summary>
        public virtual bool IsInMemoryOnly
        {
            get { return _isInMemoryOnly; }
            set
            {
                if (_isInMemoryOnly == value)
                    return;

                _isInMemoryOnly = value;
                NotifyPropertyChanged(_isInMemoryOnlyEventArgs);
            }
        }

        #endregion

        #region Commands

        #region CancelCodeCommand

        private bool CanExecuteCancelCodeCommand
        {
            //No service method associated with this command
            get {return true; }
        }
        /// <summary> Exposed command. </summary>
        public SimpleCommand<object, object> CancelCodeCommand { get; private set; }
        /// <summary>
        /// Closes with false and leaves User unchanged.
        /// </summary>
        private void ExecuteCancelCodeCommand()
        {
            try
            {
                //Close the Dialog
                CloseActivePopUpCommand.Execute(false);
            }
            catch (Exception ex)
            {
                //Only auth exceptions should be caught or not, rethrow other global exceptions
                ExceptionHelper.CheckExceptionType(ex, typeof(GlobalException));
                CurrentClientHelper.ClientAudit.LogException(ex, EventCategory.InfRepository);//log exception

                //Unexpected, so lets TELL them
                _messageBoxService.ShowError("CancelCodeCommand Error:" + ex.Message);
            }
        }
        #endregion

        #region ChangePasswordCommand

        private bool CanExecuteChangePasswordCommand
        {
            // Enabled only while the base rules and every cached wrapper pass, so a mismatched
            // confirmation keeps the command disabled.
            get { return this.IsValid; }
        }
        /// <summary> Exposed command. </summary>
        public SimpleCommand<object, object> ChangePasswordCommand { get; private set; }
        private void ExecuteChangePasswordCommand()
        {
            try
            {
                bool ok = true;
                // A null, empty or whitespace-only password, e.g. "   ", shows a warning and
                // leaves the dialog open with User untouched. A blank password with a matching
                // blank confirmation passes the match rule, so this check is what stops it.
                if (String.IsNullOrWhiteSpace(this.Password))
                {
                    _messageBoxService.ShowWarning("Blank passwords are NOT allowed");
                    ok = false;
                }
                if (ok)
                {
                    // User must already be set; the same text goes into both Password and
                    // ClearPassword before any service call.
                    User.Password = this.Password;
                    User.ClearPassword = this.Password;
                    // In-memory mode skips the service call and the success message but still
                    // closes the popup with true.
                    if (!IsInMemoryOnly)
                    {
                        // The service result replaces User, so anything reading User after the
                        // dialog sees the returned object.
                        User = CurrentClientHelper.ClientSecurity.ChangePassword(User);

                        _messageBoxService.ShowInformation("Password changed successfully.");
                    }

                    CloseActivePopUpCommand.Execute(true);
                }
            }
            catch (Exception ex)
            {
                //Only auth exceptions should be caught or not, rethrow other global exceptions
                ExceptionHelper.CheckExceptionType(ex, typeof(GlobalException));
                // Shown before logging; after a failure the dialog stays open and User keeps the
                // values set above.
                _messageBoxService.ShowError("ChangePasswordCommand Error:" + ex.Message);
                CurrentClientHelper.ClientAudit.LogException(ex, EventCategory.InfRepository);//log exception
            }
        }
        #endregion

        #endregion

        #region Validation

        /// <summary>
        /// Runs all property and object level rules
        /// and collates results
        /// </summary>
        public override bool IsValid
        {
            get
            {
                // The base rules and every cached wrapper, here the confirmation, must all pass.
                return base.IsValid && DataWrapperHelper.AllValid(_cachedListOfDataWrappers);
            }
        }

        #endregion
    }
}
