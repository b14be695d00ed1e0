/*
 * Drives a dialog that registers the product licence from a 16-character registration code, either
 * online or offline with a file the user picks. The code lives in a validated DataWrapper.
 * Assigning Licence copies its code into that wrapper, and one static length rule both validates
 * the wrapper and gates the two register commands. Each register path first shows the licence
 * agreement dialog. Only on acceptance does it call the client security service, broadcast
 * "Admin.LicenceRegistered" through the Mediator and close the popup with true. When online
 * registration throws a LicenceServerException, the user may switch to the file path with the same
 * command argument.
 */
#region Using Directives

using Cinch;
using Infusion.BFProxy;
using Infusion.BusinessUtilities.Exceptions;
using Infusion.CommonUtilities;
using Infusion.CommonUtilities.Exceptions;
using Infusion.CommonUtilities.Helpers;
using Infusion.DataObjects;
using Infusion.ViewModels.Helpers;
using MEFedMVVM.ViewModelLocator;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.ComponentModel.Composition;
using System.IO;
using System.Linq.Expressions;
using System.Windows.Threading;

#endregion Using Directives

namespace Infusion.ViewModels
{
    /// <summary>
    /// LicenceRegister screen view model
    /// </summary>
   [ExportViewModel("LicenceRegisterViewModel", true)]
    public class LicenceRegisterViewModel : InfEditableValidatingViewModelBase
    {
        #region Data

        #region Private

        /// <summary>
        /// Wrapper properties found on this instance by reflection in the constructor; IsValid and
        /// the three edit-cycle overrides all walk this one list.
        /// </summary>
        private IEnumerable<DataWrapperBase> _cachedListOfDataWrappers;
        /// <summary>
        /// Shared by all instances and built in the static constructor, which the runtime runs
        /// before any instance constructor, so it is already set when the instance constructor
        /// calls AddRule.
        /// </summary>
        private static SimpleRule _registrationCodeFormatRule;
        private DOLicence _licence;

        /// <summary>
        /// Change notification for the Licence property, raised by its setter after the code has
        /// been copied into the wrapper.
        /// </summary>
        public static readonly PropertyChangedEventArgs _securityGroupEventArgs =
                ObservableHelper.CreateArgs<LicenceRegisterViewModel>(x => x.Licence);

        /// <summary>
        /// Given to the RegistrationCode wrapper as well as used by the property setter, so both
        /// report changes under the RegistrationCode name.
        /// </summary>
        private static readonly PropertyChangedEventArgs _registrationCodeChangeArgs =
            ObservableHelper.CreateArgs<LicenceRegisterViewModel>(x => x.RegistrationCode);

        /// <summary>
        /// Created once in the constructor; Licence assignments and user edits change its
        /// DataValue, not the wrapper itself.
        /// </summary>
        private DataWrapper<string> _registrationCode;

        #endregion

        #region Public

        #endregion Public

        #endregion

        #region Construction
        /// <summary>
        /// Initialise a default instance of this view model
        /// </summary>
        public LicenceRegisterViewModel()
        {
           //Setup commands
            CancelCodeCommand = new SimpleCommand<object, object>(x => 
                CanExecuteCancelCodeCommand,
                x => ExecuteCancelCodeCommand(x));

            // Both register commands are gated by the length rule; the online one also checks the
            // current database name.
            RegisterCodeCommand = new SimpleCommand<object, object>(x => 
                CanExecuteRegisterCodeCommand,
                x => ExecuteRegisterCodeCommand(x));

            RegisterFileCommand = new SimpleCommand<object, object>(x =>
                CanExecuteRegisterFileCommand,
                x => ExecuteRegisterFileCommand(x));

            //Setup UI Model
            RegistrationCode = new DataWrapper<string>(this, _registrationCodeChangeArgs);

            //Cache any wrapper properties on the view model
            _cachedListOfDataWrappers = DataWrapperHelper.GetWrapperProperties(this);

            //Add view model validation rules
            RegistrationCode.AddRule(_registrationCodeFormatRule);
        }

        /// <summary>
        /// Initialise any shared static resources
        /// </summary>
        static LicenceRegisterViewModel()
        {
            //Common validation rules
            _registrationCodeFormatRule = new SimpleRule(
                "DataValue",
                "Registration code must be 16 characters long",
                domainObject =>
                {
                    // Returns true when the rule is broken: a null value or any length other than
                    // 16, e.g. 15 or 17 characters, yields true, and exactly 16 yields false.
                    bool result = false;

                    // The explicit cast throws InvalidCastException for anything but a
                    // DataWrapper<string>, which is the only type the constructor attaches this
                    // rule to.
                    var obj = (DataWrapper<string>)domainObject;
                    if(obj.DataValue == null || obj.DataValue.Length != 16)
                        result = true;

                    return result;
                });
        }
        #endregion

        #region Model

        /// <summary>
        /// Gets/sets the Licence DomainObject.
        /// </summary>
        public DOLicence Licence
        {
            get { return _licence; }
            set
            {
                // Reference comparison: assigning the same object again skips both the conversion
                // and the notification.
                if (_licence == value)
                    return;
                _licence = value;
                // The wrapper is updated before the Licence notification, so listeners reacting to
                // it already see the new code.
                ConvertDOLicenceToViewModel();
                NotifyPropertyChanged(_securityGroupEventArgs);
            }
        }
        #endregion

        #region ViewModel Properties

        /// <summary>
        /// Gets or sets the Licence Registration Code
        /// </summary>
        public DataWrapper<string> RegistrationCode
        {
            get 
            { 
                return _registrationCode; 
            }
            // Private: the wrapper is assigned once in the constructor, which then attaches the
            // length rule to it.
            private set
            {
                if (_registrationCode == value)
                    return;
                _registrationCode = value;
                NotifyPropertyChanged(_registrationCodeChangeArgs);
            }
        }

        #endregion

        #region Commands

        #region CancelCodeCommand

        private bool CanExecuteCancelCodeCommand
        {
            get {return true; }
        }
        /// <summary> Exposed command. </summary>
        public SimpleCommand<object, object> CancelCodeCommand { get; private set; }
        /// <summary>
        /// Closes the popup with false, unlike both register paths, which close with true.
        /// </summary>
        private void ExecuteCancelCodeCommand(object args)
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
                _messageBoxService.ShowError(ex.Message);
            }
        }
        #endregion

        #region RegisterCodeCommand

        private bool CanExecuteRegisterCodeCommand
        {
            get 
            {
                // The delegate reports true for a broken rule, so negating it enables online
                // registration only when the code has exactly 16 characters.
                bool enabled = !_registrationCodeFormatRule.ValidateRule(this.RegistrationCode);

                // Regardless of the code, online registration stays disabled while the session's
                // current database is named "Data0000" or "InfusionCompany0000"; with no session
                // or no database, the length check alone decides.
                if (CurrentUserSession != null &&
                    CurrentUserSession.CurrentDatabase != null &&
                    (CurrentUserSession.CurrentDatabase.DatabaseName == "Data0000" ||
                    CurrentUserSession.CurrentDatabase.DatabaseName == "InfusionCompany0000"))
                    enabled = false;

                return enabled; 
            }
        }
        /// <summary> Exposed command. </summary>
        public SimpleCommand<object, object> RegisterCodeCommand { get; private set; }
        private void ExecuteRegisterCodeCommand(object args)
        {
            try
            {
                //Prompt the user to accept the legal agreement
                LicenceAgreementViewModel lavm = new LicenceAgreementViewModel();
                bool? laResult = _uiVisualizerService.ShowDialog(
                                "Common.GenericWindow",
                                lavm);

                // Only an accepted agreement (true) proceeds; a null or false result leaves this
                // dialog open and sends nothing. The code is upper-cased for the online call, e.g.
                // "abcd..." is sent as "ABCD...", while the file path sends it as typed.
                if (laResult != null && laResult.Value)
                {
                    //REGISTER LICENCE
                    using (new WaitCursor())
                        CurrentClientHelper.ClientSecurity.RegisterProduct(_registrationCode.DataValue.ToUpper());

                    //Notify any interested clients
                    Mediator.Instance.NotifyColleagues<bool>("Admin.LicenceRegistered", true);

                    // Dispatcher.Invoke is synchronous: the close is queued at ContextIdle
                    // priority, so it runs after pending work of higher priority, and the method
                    // returns only once it has run.
                    Dispatcher.CurrentDispatcher.Invoke(
                                    new Action(delegate
                                    {
                                        CloseActivePopUpCommand.Execute(true);
                                    }),
                                    DispatcherPriority.ContextIdle, null);

                }
            }
            catch (LicenceServerException exe)//Properly mapped client-side exception, displayed by server
            {
                // Reached when the online call fails with the mapped server exception. Yes hands
                // the same argument to the offline file command; any other answer shows the
                // server's message. Either way the method returns without logging.
                switch (_messageBoxService.ShowYesNo("Infusion was unable to complete the registration online. This maybe because your computer is not connected to the internet or due to a problem with the registration server.\r\n\r\nIf you have a registration file you can register offline, would you like to continue with an offline registration? Click ‘yes’ register offline or ‘no’ to retry online registration. You can contact your Infusion Partner to obtain a registration file.",
                    CustomDialogIcons.Exclamation))
                {
                    case ((CustomDialogResults.Yes)):
                        this.RegisterFileCommand.Execute(args);
                        break;
                    default:
                        _messageBoxService.ShowError(exe.Message);
                        break;
                }
                return;

            }
            catch (LicenceException exe)//Properly mapped client-side exception, displayed by server
            {
                // Other licence errors only show their message; unlike the general handler below,
                // they are neither type-checked nor logged.
                _messageBoxService.ShowError(exe.Message);

            }
            catch (Exception ex)
            {
                //Only auth exceptions should be caught or not, rethrow other global exceptions
                ExceptionHelper.CheckExceptionType(ex, typeof(GlobalException));
                // Errors reaching this handler are logged and then shown, and the popup stays
                // open.
                CurrentClientHelper.ClientAudit.LogException(ex, EventCategory.InfRepository);//log exception

                //Unexpected, so lets TELL them
                _messageBoxService.ShowError(ex.Message);
            }
        }
        #endregion

        #region RegisterFileCommand

        private bool CanExecuteRegisterFileCommand
        {
            get
            {
                // Same 16-character check as the online command, but without the database-name
                // restriction.
                bool enabled = !_registrationCodeFormatRule.ValidateRule(this.RegistrationCode);
                return enabled; 
            }
        }
        /// <summary> Exposed command. </summary>
        public SimpleCommand<object, object> RegisterFileCommand { get; private set; }
        private void ExecuteRegisterFileCommand(object args)
        {
            try
            {
                // A null or false result from the file dialog ends the command with nothing
                // changed.
                bool? result = _openFileService.ShowDialog(null);
                if(result.HasValue && result.Value)
                {
                    // The whole file is read before the agreement is shown, so a missing or
                    // unreadable file goes to the catch below without any prompt.
                    string xml = File.ReadAllText(_openFileService.FileName);

                    //Prompt the user to accept the legal agreement
                    LicenceAgreementViewModel lavm = new LicenceAgreementViewModel();
                    bool? laResult = _uiVisualizerService.ShowDialog(
                                    "Common.GenericWindow",
                                    lavm);

                    if (laResult != null && laResult.Value)
                    {
                        
                        // The file contents go to the service together with the code exactly as
                        // typed, not upper-cased.
                        using (new WaitCursor())
                            CurrentClientHelper.ClientSecurity.RegisterProduct2(this._registrationCode.DataValue, xml);

                        //Notify any interested clients
                        Mediator.Instance.NotifyColleagues<bool>("Admin.LicenceRegistered", true);

                        // Closes directly here, whereas the online path closes through the
                        // dispatcher.
                        CloseActivePopUpCommand.Execute(true);
                    }
                }
            }

            catch (Exception ex)
            {
                //Only auth exceptions should be caught or not, rethrow other global exceptions
                ExceptionHelper.CheckExceptionType(ex, typeof(GlobalException));
                CurrentClientHelper.ClientAudit.LogException(ex, EventCategory.InfRepository);//log exception

                //Unexpected, so lets TELL them
                _messageBoxService.ShowError(ex.Message);
            }
        }
        #endregion

        #endregion

        #region Methods

        /// <summary>
        /// Convert licence to itvm
        /// </summary>
        private void ConvertDOLicenceToViewModel()
        {
            // Null or empty codes become string.Empty, so the wrapper holds no null after a
            // licence is set; an empty code still breaks the 16-character rule and keeps both
            // register commands disabled.
            _registrationCode.DataValue = string.IsNullOrEmpty(Licence.RegistrationCode) ? string.Empty : Licence.RegistrationCode;
        }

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
                // Both the base rules and every cached wrapper must pass; the short-circuit skips
                // the wrappers when the base already fails.
                return base.IsValid && DataWrapperHelper.AllValid(_cachedListOfDataWrappers);
            }
        }

        #endregion

        #region IEditableObject Overrides

        /// <summary>
        /// Propagate BeginEdit to any child view models
        /// </summary>
        protected override void OnBeginEdit()
        {
            base.OnBeginEdit();
            // Base state first, then each cached wrapper enters edit mode through the helper.
            DataWrapperHelper.SetBeginEdit(_cachedListOfDataWrappers); 
        }

        /// <summary>
        /// Propagate EndEdit to any child view models
        /// </summary>
        protected override void OnEndEdit()
        {
            base.OnEndEdit();
            //Just call last so we dont fire IsChanged notifactions
            DataWrapperHelper.SetEndEdit(_cachedListOfDataWrappers); 
        }

        /// <summary>
        /// Propagate CancelEdit to any child view models
        /// </summary>
        protected override void OnCancelEdit()
        {
            base.OnCancelEdit();
            // Cancels base edits first, then each cached wrapper through the helper.
            DataWrapperHelper.SetCancelEdit(_cachedListOfDataWrappers);
        }

        #endregion
    }
}
