/*
 * Drives the startup window: it exposes commands for the window's buttons, shows login progress
 * text with a spinner, and runs the licence checks that follow a successful login. Most commands
 * just broadcast a Mediator message or start an external process, and each catches its own
 * exceptions so the window stays open. Login progress arrives as "Security.LoginDisplayStatus"
 * messages, which set ProgressDisplay, and that in turn toggles ShowProgressSpinner. A
 * "Security.LoginStatus" message with true starts a background task that checks the licence, may
 * show licence dialogs or shut the application down, and finally asks the view to close.
 * LoginSuccess reports the outcome to whoever opened the window.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Cinch;
using System.ComponentModel;
using System.Windows.Threading;
using Infusion.CommonUtilities;
using Infusion.CommonUtilities.Helpers;
using MEFedMVVM.ViewModelLocator;
using System.ComponentModel.Composition;
using Infusion.ViewModels.Helpers;

namespace Infusion.ViewModels
{
    #region StartupViewModel View Model class

    /// <summary>
    /// A UI-friendly wrapper for the startup page.
    /// Handles all UI facing properties, commands and methods.
    /// </summary>
    [ExportViewModel("StartupViewModel"), PartCreationPolicy(CreationPolicy.NonShared)]
    public class StartupViewModel : InfViewModelBase
    {
        #region Data

        /// <summary>
        /// Set to true as soon as a successful login message arrives, and cleared again by any
        /// licence or setup failure path; read through LoginSuccess.
        /// </summary>
        private bool _loginSuccess;
        /// <summary>
        /// Set on the first ViewActivated event and never reset, so it only records that the view
        /// has been activated at least once.
        /// </summary>
        private bool activated;

        #endregion

        #region Constructor

        [ImportingConstructor]
        public StartupViewModel(IUIVisualizerService uiVisualizerService, IViewAwareStatus _viewAwareStatusService)
        {
            // The visualizer service is used to open modal dialogs (About and the licence
            // screens), so it must be assigned before any command can run.
            _uiVisualizerService = uiVisualizerService;            
            this._viewAwareStatusService = _viewAwareStatusService;

            // Unlike most of the commands below, this one and ExitCommand are built without a
            // can-execute delegate.
            CheckClientUpdatesCommand = new SimpleCommand<object, object>(ExecuteCheckClientUpdatesCommand);
            
            ExitCommand = new SimpleCommand<object, object>(ExecuteExitCommand);
            // Each of these can-execute properties always returns true, so the buttons are always
            // enabled.
            RefreshDatabasesCommand = new SimpleCommand<object, object>(x => CanExecuteRefreshDatabasesCommand, x => ExecuteRefreshDatabasesCommand());
            AutoSeekCommand = new SimpleCommand<object, object>(x => CanExecuteAutoSeekCommand, x => ExecuteAutoSeekCommand());
            ManageServersCommand = new SimpleCommand<object, object>(x => CanExecuteManageServersCommand, x => ExecuteManageServersCommand());
            AboutCommand = new SimpleCommand<object, object>(x => CanExecuteAboutCommand, x => ExecuteAboutCommand());
            TroubleshootCommand = new SimpleCommand<object, object>(x => CanExecuteTroubleshootCommand, x => ExecuteTroubleshootCommand());

            // Check to see if the Upgrade method has already been called
            if (Properties.Settings.Default.UpgradeSettings)
            {
                // Perform an upgrade on our settings
                Properties.Settings.Default.Upgrade();

                // Update the setting so the upgrade won't happen again
                Properties.Settings.Default.UpgradeSettings = false;

                // Runs only on the settings-upgrade pass, after Upgrade, so that saved server
                // entries from the previous user.config are added to the client configuration as
                // well.
                UpgradeUserConfig();
            }

            // The view-aware service can be null, for example when the view model is created
            // without a view, so the handler is only attached when it exists.
            if (_viewAwareStatusService != null)
            {
                _viewAwareStatusService.ViewActivated += new Action(_viewAwareStatusService_ViewActivated);
            }
        }

        /// <summary>
        /// Runs on every activation of the view, but only the first one changes the flag.
        /// </summary>
        void _viewAwareStatusService_ViewActivated()
        {
            if (!activated)
            {
                activated = true;
            }
        }

        #endregion
        #region RefreshDatabasesCommand

        private bool CanExecuteRefreshDatabasesCommand
        {
            get
            {
                return true;
            }
        }

        public SimpleCommand<object, object> RefreshDatabasesCommand { get; private set; }

        /// <summary>
        /// Only broadcasts the message; the refresh itself is done by whatever colleague is
        /// registered for "Common.RefreshDatabasesMessage".
        /// </summary>
        private void ExecuteRefreshDatabasesCommand()
        {
            try
            {
                Mediator.Instance.NotifyColleagues<bool>("Common.RefreshDatabasesMessage", true);
            }
            catch (Exception ex)
            {
                // On failure the exception is passed through ExceptionHelper.CheckExceptionType
                // against GlobalException, then shown to the user and written to the client audit
                // log under the UserInterface category.
                ExceptionHelper.CheckExceptionType(ex, typeof(Infusion.CommonUtilities.Exceptions.GlobalException));
                _messageBoxService.ShowError(ex.Message);
                CurrentClientHelper.ClientAudit.LogException(ex, EventCategory.UserInterface);
                return;
            }
        }

        #endregion

        #region AutoSeekCommand

        private bool CanExecuteAutoSeekCommand
        {
            get
            {
                return true;
            }
        }

        public SimpleCommand<object, object> AutoSeekCommand { get; private set; }

        /// <summary>
        /// Same pattern as the refresh command: it sends "Common.AutoSeekMessage" and leaves the
        /// work to the listeners.
        /// </summary>
        private void ExecuteAutoSeekCommand()
        {
            try
            {
                Mediator.Instance.NotifyColleagues<bool>("Common.AutoSeekMessage", true);
            }
            catch (Exception ex)
            {
                ExceptionHelper.CheckExceptionType(ex, typeof(Infusion.CommonUtilities.Exceptions.GlobalException));
                _messageBoxService.ShowError(ex.Message);
                CurrentClientHelper.ClientAudit.LogException(ex, EventCategory.UserInterface);
                return;
            }
        }

        #endregion

        #region ManageServersCommand

        private bool CanExecuteManageServersCommand
        {
            get
            {
                return true;
            }
        }

        public SimpleCommand<object, object> ManageServersCommand { get; private set; }

        /// <summary>
        /// Sends "Common.ManageServersMessage"; any exception raised while notifying is shown and
        /// logged as in the other broadcast commands.
        /// </summary>
        private void ExecuteManageServersCommand()
        {
            try
            {
                Mediator.Instance.NotifyColleagues<bool>("Common.ManageServersMessage", true);
            }
            catch (Exception ex)
            {
                ExceptionHelper.CheckExceptionType(ex, typeof(Infusion.CommonUtilities.Exceptions.GlobalException));
                _messageBoxService.ShowError(ex.Message);
                CurrentClientHelper.ClientAudit.LogException(ex, EventCategory.UserInterface);
                return;
            }
        }

        #endregion

        #region CheckClientUpdatesCommand

        private bool CanExecuteCheckClientUpdatesCommand
        {
            get
            {
                return true;
            }
        }

        public SimpleCommand<object, object> CheckClientUpdatesCommand { get; private set; }

        /// <summary>
        /// Starts the external updater in check-now mode and blocks the calling thread until the
        /// updater process exits.
        /// </summary>
        private void ExecuteCheckClientUpdatesCommand(object args)
        {
            try
            {
                System.Diagnostics.Process updaterProc = null;
                string url = string.Empty;
                // The updater URL is taken from the application's own command line, so the updater
                // checks the same source the client was started from.
                url = CommonFunctions.GetAutoUpdaterUrl(Environment.CommandLine, true);
                url = (url ?? string.Empty).Replace("\"", string.Empty);

                updaterProc = System.Diagnostics.Process.Start(GlobalFunctions.GetUpdaterPath("InfusionClientUpdater"),
                    String.Format("/checknow -url \"{0}\"", url));
                // WaitForExit keeps this command from returning while the updater runs; Close then
                // releases the process handle.
                updaterProc.WaitForExit();
                updaterProc.Close();
            }
            catch (Exception ex)
            {
                // Unlike the other commands, a failure here is only shown to the user and not
                // written to the audit log.
                _messageBoxService.ShowError(ex.Message);
                return;
            }
        }

        #endregion
        #region TroubleshootCommand

        private bool CanExecuteTroubleshootCommand
        {
            get
            {
                return true;
            }
        }

        public SimpleCommand<object, object> TroubleshootCommand { get; private set; }

        /// <summary>
        /// Launches the troubleshooter and returns at once without waiting; a failure to start it
        /// is shown to the user and not logged.
        /// </summary>
        private void ExecuteTroubleshootCommand()
        {
            try
            {
                System.Diagnostics.Process.Start(GlobalFunctions.GetTroubleshooterPath("InfusionTroubleshoot"));
            }
            catch (Exception ex)
            {
                _messageBoxService.ShowError(ex.Message);
            }
        }

        #endregion

        #region AboutCommand

        private bool CanExecuteAboutCommand
        {
            get
            {
                return true;
            }
        }

        public SimpleCommand<object, object> AboutCommand { get; private set; }
                
        /// <summary>
        /// Opens the About screen as a modal dialog inside the generic window with a new
        /// AboutStartupViewModel each time.
        /// </summary>
        private void ExecuteAboutCommand()
        {            
            try
            {
                _uiVisualizerService.ShowDialog("Common.GenericWindow", new AboutStartupViewModel());
            }
            catch (Exception ex)
            {
                ExceptionHelper.CheckExceptionType(ex, typeof(Infusion.CommonUtilities.Exceptions.GlobalException));
                _messageBoxService.ShowError(ex.Message);
                CurrentClientHelper.ClientAudit.LogException(ex, EventCategory.UserInterface);
                return;
            }
        }

        #endregion

        #region ExitCommand

        private bool CanExecuteExitCommand
        {
            get
            {
                return true;
            }
        }

        public SimpleCommand<object, object> ExitCommand { get; private set; }

        /// <summary>
        /// Shuts down the WPF application with exit code 0; a failure is logged but no message box
        /// is shown.
        /// </summary>
        private void ExecuteExitCommand(object args)
        {
            try
            {
                System.Windows.Application.Current.Shutdown(0);
            }
            catch (Exception ex)
            {
                ExceptionHelper.CheckExceptionType(ex, typeof(Infusion.CommonUtilities.Exceptions.GlobalException));
                CurrentClientHelper.ClientAudit.LogException(ex, EventCategory.UserInterface);
                return;
            }
        }

        #endregion
        #region IsDemoHidden Property

        private bool _isDemoHidden;

        /// <summary>
        /// The getter reloads the value from user settings on every read, so the field always
        /// mirrors the saved setting.
        /// </summary>
        public bool IsDemoHidden
        {
            get
            {
                _isDemoHidden = Properties.Settings.Default.HideDemo;
                return _isDemoHidden;
            }
            set
            {
                // Because the getter refreshes the field, this comparison is against the last
                // value read from settings.
                if (_isDemoHidden == value)
                    return;

                _isDemoHidden = value;
                // The new value is saved to user settings at once, so it persists across sessions.
                Properties.Settings.Default.HideDemo = value;
                Properties.Settings.Default.Save();

                base.NotifyPropertyChanged(_isDemoHiddenEventArgs);
                // After the change notification, a database refresh is broadcast so that listeners
                // reload their database lists.
                Mediator.Instance.NotifyColleagues<bool>("Common.RefreshDatabasesMessage", true);
            }
        }

        /// <summary>
        /// The event args are built once and held statically, so raising a change does not create a
        /// new args object each time.
        /// </summary>
        public static readonly PropertyChangedEventArgs _isDemoHiddenEventArgs =
            ObservableHelper.CreateArgs<StartupViewModel>(x => x.IsDemoHidden);

        #endregion

        #region ProgressDisplay Property

        private string _progressDisplay;

        /// <summary>
        /// Holds the status text shown during login and decides whether the spinner is visible.
        /// </summary>
        public string ProgressDisplay
        {
            get { return _progressDisplay; }
            set
            {
                if (_progressDisplay == value)
                    return;

                _progressDisplay = value;

                // Null, empty or whitespace text hides the spinner, and any other text shows it;
                // for example "Loading..." gives true and "   " gives false.
                if (string.IsNullOrWhiteSpace(_progressDisplay))
                {
                    ShowProgressSpinner = false;
                }
                else
                {
                    ShowProgressSpinner = true;
                }

                // The spinner property raises its own notification first, then this property
                // raises its notification.
                base.NotifyPropertyChanged(_progressDisplayEventArgs);
            }
        }

        public static readonly PropertyChangedEventArgs _progressDisplayEventArgs =
            ObservableHelper.CreateArgs<StartupViewModel>(x => x.ProgressDisplay);

        #endregion
        #region ShowProgressSpinner Property

        private bool _showProgressSpinner;

        /// <summary>
        /// Normally driven by ProgressDisplay rather than set directly; it only notifies when the
        /// value changes.
        /// </summary>
        public bool ShowProgressSpinner
        {
            get { return _showProgressSpinner; }
            set
            {
                if (_showProgressSpinner == value)
                    return;

                _showProgressSpinner = value;
                base.NotifyPropertyChanged(_showProgressSpinnerEventArgs);
            }
        }

        public static readonly PropertyChangedEventArgs _showProgressSpinnerEventArgs =
            ObservableHelper.CreateArgs<StartupViewModel>(x => x.ShowProgressSpinner);

        #endregion
        #region Methods

        /// <summary>
        /// Copies the saved service entries from an earlier user.config into the client
        /// configuration, and swallows any failure so startup continues.
        /// </summary>
        public static void UpgradeUserConfig()
        {
            try
            {
                // Get the Local User Configuration file
                System.Configuration.Configuration userConfig = System.Configuration.ConfigurationManager.OpenExeConfiguration(System.Configuration.ConfigurationUserLevel.PerUserRoamingAndLocal);

                // The configuration's FilePath is the user.config file itself, so Parent is its
                // folder and Parent.Parent is the folder that holds it and its sibling folders.
                System.IO.DirectoryInfo fi = new System.IO.DirectoryInfo(userConfig.FilePath);

                System.IO.DirectoryInfo[] oldConfigs = fi.Parent.Parent.GetDirectories();

                // Only runs when at least one sibling folder exists besides the current one; with
                // a single folder there is nothing to copy.
                if (oldConfigs.Length > 1)
                {
                    // Takes the second-to-last folder in the order GetDirectories returns; for
                    // example, with folders A, B and C it reads B/user.config.
                    System.IO.DirectoryInfo oldConfig = oldConfigs[oldConfigs.Length - 2];

                    // Load old config file
                    System.Xml.XmlReaderSettings readerSettings = new System.Xml.XmlReaderSettings();
                    // DTD processing is prohibited and no XmlResolver is set, so the old file is
                    // loaded without processing DTDs or fetching external resources.
                    readerSettings.DtdProcessing = System.Xml.DtdProcessing.Prohibit;
                    readerSettings.XmlResolver = null;
                    System.Xml.Linq.XDocument doc;
                    using (System.Xml.XmlReader reader = System.Xml.XmlReader.Create(System.IO.Path.Combine(oldConfig.FullName, "user.config"), readerSettings))
                    {
                        doc = System.Xml.Linq.XDocument.Load(reader);
                    }
                    // The first "services" element anywhere in the document is used; if there is
                    // none, the call below throws and the empty catch ends the upgrade.
                    System.Xml.Linq.XElement services = System.Xml.XPath.Extensions.XPathSelectElement(doc, "//services");

                    // Get Saved Services from Previous Configuration File
                    System.Collections.Generic.IEnumerable<System.Xml.Linq.XNode> nodes = services.Nodes();

                    // Loop through all Saved Services
                    foreach (System.Xml.Linq.XElement node in nodes.OfType<System.Xml.Linq.XElement>())
                    {
                        // Only elements that have attributes are copied, and each must have name,
                        // server, port and protocol. A missing attribute or a non-numeric port
                        // throws, which stops the loop for the remaining entries.
                        if (node.HasAttributes)
                        {
                            // Add each service back to the Client Configuration file
                            Infusion.CommonUtilities.Helpers.ResourceManagementHelper.AddServiceToClientConfig(node.Attribute("name").Value, (node).Attribute("server").Value, Convert.ToInt32((node).Attribute("port").Value),
                                                                                               (node).Attribute("protocol").Value);
                        }
                    }
                }
            }
            catch (Exception)
            { }
        }

        #endregion

        #region MediatorMessage Sinks
        
        /// <summary>
        /// Hears the login display status message sink.
        /// </summary>
        /// <param name="message">The message.</param>
        [MediatorMessageSink("Security.LoginDisplayStatus")]
        private void LoginDisplayStatusMessageSink(string message)
        {
            // Uses the dispatcher of the thread that delivers the message. Send priority runs the
            // update synchronously, ahead of other queued work, before this sink returns.
            Dispatcher.CurrentDispatcher.Invoke(new Action(() =>
            {
                this.ProgressDisplay = message;
            }), System.Windows.Threading.DispatcherPriority.Send);                        
        }


        /// <summary>
        /// Hears the login status message sink.
        /// </summary>
        /// <param name="success">Whether the login succeeded.</param>
        [MediatorMessageSink("Security.LoginStatus")]
        private void LoginStatusMessageSink(bool success)
        {
            // A false login status does nothing here; only a successful one starts the licence
            // checks.
            try
            {
                if (success)
                {
                    // The flag is set optimistically before the licence checks and cleared again
                    // by any path that shuts the application down.
                    _loginSuccess = true;

                    // we use a per session store.
                    this._sessionObject = null;

                    bool? dialogResult;
                    // The dispatcher is captured before the background task starts, so the worker
                    // can send UI updates and dialogs back to this thread.
                    Dispatcher currentDisp = Dispatcher.CurrentDispatcher;

                    // Perform initial login - which also loads up the locale
                    // from which all other information gets returned
                    new BackgroundTaskManager<bool,bool>(
                        x =>
                        {
                            try
                            {
                                // This and each later status update go through currentDisp,
                                // because ProgressDisplay and the dialogs are used on the captured
                                // dispatcher's thread.
                                currentDisp.InvokeIfRequired(() =>
                                {
                                    this.ProgressDisplay = "Contacting licensing server...";
                                }, System.Windows.Threading.DispatcherPriority.Send);

                                CurrentClientHelper.ClientSecurity.GetDefaultCountry();
                            }
                            catch (BusinessUtilities.Exceptions.LicenceNotFoundException)
                            {
                                // dialogResult is reset before each dialog so that a value from an
                                // earlier dialog cannot be carried over.
                                dialogResult = false;

                                currentDisp.InvokeIfRequired(() =>
                                {
                                    dialogResult = _uiVisualizerService.ShowDialog("Common.GenericWindow", new LicenceExpiredViewModel());

                                    // The application shuts down only when the dialog returns an
                                    // explicit false. A true or null result lets the login
                                    // continue to the licence read below.
                                    if (!dialogResult.GetValueOrDefault() && dialogResult.HasValue)
                                    {
                                        _loginSuccess = false;
                                        System.Windows.Application.Current.Shutdown();
                                    }
                                });
                            }
                            catch (BusinessUtilities.Exceptions.LicenceExpiryException)
                            {
                                dialogResult = false;

                                currentDisp.InvokeIfRequired(() =>
                                {
                                    dialogResult = _uiVisualizerService.ShowDialog("Common.GenericWindow", new LicenceExpiredViewModel());

                                    if (!dialogResult.GetValueOrDefault() && dialogResult.HasValue)
                                    {
                                        _loginSuccess = false;
                                        System.Windows.Application.Current.Shutdown();
                                    }
                                });
                            }
                            catch (BusinessUtilities.Exceptions.LicenceException lex)
                            {
                                // Any other licence error shows a warning and always shuts the
                                // application down, with no dialog to choose from.
                                currentDisp.InvokeIfRequired(() =>
                                {
                                    _messageBoxService.ShowWarning(lex.Message);
                                    _loginSuccess = false;
                                    System.Windows.Application.Current.Shutdown();
                                });
                            }

                            // Checking licensing...
                            currentDisp.InvokeIfRequired(() =>
                                {
                                    Mediator.Instance.NotifyColleagues<string>("Security.LoginDisplayStatus",
                                        "Checking licence...");

                                }, System.Windows.Threading.DispatcherPriority.Send);

                            // The licence is read even after a handled licence exception, because
                            // the catch blocks above do not return from the worker.
                            DataObjects.DOLicence licence = CurrentClientHelper.ClientSecurity.GetLicence();

                            // The licence and security rights are stored in the session only when
                            // no licence is stored yet, so an existing session licence is kept.
                            if (CurrentUserSession.Licence == null)
                            {
                                CurrentUserSession.Licence = licence;
                                CurrentUserSession.SecurityRightContext = CurrentClientHelper.ClientSecurity.RefreshSecurityRightContext();
                            }

                            // A demo licence opened against a database whose physical name does
                            // not end in "0000" shows the demo dialog. There, an explicit false
                            // shuts the application down.
                            if (licence.IsDemo && !CurrentUserSession.CurrentDatabase.PhysicalDatabaseName.EndsWith("0000"))
                            {
                                currentDisp.InvokeIfRequired(() =>
                                {
                                    Mediator.Instance.NotifyColleagues<string>("Security.LoginDisplayStatus",
                                        "Loading...");

                                }, System.Windows.Threading.DispatcherPriority.Send);

                                dialogResult = false;
                                currentDisp.InvokeIfRequired(() =>
                                {
                                    LicenceDemoViewModel licenceDemoVm = new LicenceDemoViewModel();
                                    licenceDemoVm.CurrentLicence = licence;
                                    dialogResult = _uiVisualizerService.ShowDialog("Common.GenericWindow", licenceDemoVm);

                                    if (!dialogResult.GetValueOrDefault() && dialogResult.HasValue)
                                    {
                                        _loginSuccess = false;
                                        System.Windows.Application.Current.Shutdown();
                                    }
                                });
                            }
                            // A renewal date in the past leads either to read-only mode, for
                            // registered read-only licences, or to the grace-period prompt.
                            if (licence.LastRenewalDate < DateTime.Now)
                            {
                                if (licence.IsRegisteredReadOnly)
                                {
                                    currentDisp.InvokeIfRequired(() =>
                                    {
                                        //Shows read only screen                                       
                                        currentDisp.InvokeIfRequired(() =>
                                        {
                                            Mediator.Instance.NotifyColleagues<string>("Security.LoginDisplayStatus",
                                                "Entering Read Only mode...");

                                        }, System.Windows.Threading.DispatcherPriority.Send);

                                        // The read-only view is opened as a dialog with no view
                                        // model.
                                        _uiVisualizerService.ShowDialog("LicenceReadOnlyView", null);
                                    });

                                }
                                else
                                {
                                    //Shows grace prompt
                                    LicenceGracePeriodViewModel licenceGracePeriodViewModel = new LicenceGracePeriodViewModel();
                                    licenceGracePeriodViewModel.Licence = licence;

                                    // The grace prompt is shown only when fewer than 30 days
                                    // remain; for example, 12 days left shows it and 45 does not.
                                    if (licenceGracePeriodViewModel.DaysLeft < 30)
                                    {
                                        currentDisp.InvokeIfRequired(() =>
                                        {
                                            _uiVisualizerService.ShowDialog("Common.GenericWindow", licenceGracePeriodViewModel);
                                        });
                                    }
                                }
                            }

                            // Applying security profile...
                            currentDisp.InvokeIfRequired(() =>
                                {
                                    Mediator.Instance.NotifyColleagues<string>("Security.LoginDisplayStatus",
                                        "Applying user security profile...");

                                }, System.Windows.Threading.DispatcherPriority.Send);                            

                            // The worker returns true whenever it reaches its end. Shutdown
                            // requests made earlier are only queued as calls to
                            // Application.Shutdown, so the completion step can still run.
                            return true;
                        },
                        res =>
                        {
                            // The completion step only acts when the worker reported true.
                            if (res)
                            {
                                // Applying session profile...
                                currentDisp.InvokeIfRequired(() =>
                                {
                                    Mediator.Instance.NotifyColleagues<string>("Security.LoginDisplayStatus",
                                        "Applying user session profile...");

                                }, System.Windows.Threading.DispatcherPriority.Send);

                                // Read-only staff members are warned that changes in this session
                                // are not saved, but the login still goes on.
                                if (CurrentUserSession.StaffMember.IsReadOnly)
                                {
                                    _messageBoxService.ShowInformation("Please be advised your login credentials are a Read Only level. Any changes made during this session will not be saved.");
                                }

                                // The culture comes from the "System.BaseCulture" application
                                // setting, which is cast to DOPreference and used for the thread
                                // running this completion step.
                                System.Threading.Thread.CurrentThread.CurrentCulture = System.Globalization.
                                    CultureInfo.CreateSpecificCulture(((DataObjects.DOPreference)CurrentClientHelper.ClientSecurity.GetApplicationSetting("System.BaseCulture")).Value);

                                // Asks the view to close with a true result, which ends the
                                // startup window after a successful login.
                                this.RaiseCloseRequest(true);
                            }
                        }) { WorkerArgument = true }.RunBackgroundTask();
                }
            }
            catch (Infusion.CommonUtilities.Exceptions.ValidationException vex)
            {
                // A validation failure that occurs while this method runs is shown to the user,
                // the upgrade cache is cleared, the login is marked failed and the error is
                // logged.
                _messageBoxService.ShowError(vex.Message);
                CurrentClientHelper.ClientUpgrade.ClearCache();
                _loginSuccess = false;
                CurrentClientHelper.ClientAudit.LogException(vex, EventCategory.UserInterface);
                return;
            }
            catch (Exception ex)
            {
                // Any other failure marks the login as failed and is checked and logged without a
                // message box.
                _loginSuccess = false;
                ExceptionHelper.CheckExceptionType(ex, typeof(Infusion.CommonUtilities.Exceptions.GlobalException));               
                CurrentClientHelper.ClientAudit.LogException(ex, EventCategory.UserInterface);
                return;
            }
        }

        /// <summary>
        /// Gets the login success.
        /// </summary>
        /// <value>The login success.</value>
        public bool LoginSuccess
        {
            // True only after a successful login message whose later checks did not clear the
            // flag; the caller reads it once the window closes.
            get { return _loginSuccess; }
        }

        #endregion
    }
    #endregion
}
