/*
 * Drives a WPF login screen: it builds a list of company databases from the client's server
 * configuration, lets the user pick one and sign in, and offers refresh, network autoseek and
 * server management commands. Construction loads the list on a background task behind a
 * placeholder entry. If only the "[Select Company]" entry results, it queues autoseek, which
 * broadcasts over UDP, records the servers that reply in the client config and rebuilds the list.
 * Login runs PerformLoginInternal on a background task (directly in test mode): it checks client
 * and server versions against an embedded range table, calls the security service, stores the
 * session in the shared session object and saves the last choices to settings, which
 * SelectDatabase reads to preselect next time. Status text reaches the view through mediator
 * messages posted to the dispatcher captured at construction, and mediator message sinks let other
 * parts trigger the commands.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Diagnostics;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.ServiceProcess;
using System.Text;
using System.Windows;
using System.Windows.Data;
using System.Windows.Threading;
using System.Xml;
using Cinch;
using Infusion.BFClient;
using Infusion.CommonUtilities;
using Infusion.CommonUtilities.ConfigSections;
using Infusion.CommonUtilities.Exceptions;
using Infusion.CommonUtilities.Helpers;
using Infusion.DataObjects.Transient;
using Infusion.ViewModels.Helpers;
using Infusion.ViewModels.Properties;
using MEFedMVVM.ViewModelLocator;
using System.ComponentModel.Composition;

namespace Infusion.ViewModels
{
    [ExportViewModel("LoginViewModel")]
    [PartCreationPolicy(CreationPolicy.Shared)]
    public class LoginViewModel : InfValidatingViewModelBase
    {
        #region Constants

        /// <summary>
        /// Windows service name that CheckAndAddLocalService hands to ServiceController; a missing
        /// service is detected only by the DisplayName lookup failing, so this must match the
        /// installed service name.
        /// </summary>
        private const string _SERVICENAME = "Infusion Service";

        #endregion

        #region Data

        private string _userName = string.Empty;
        private string _password = string.Empty;
        /// <summary>
        /// Shared by every instance and built once in the static constructor; its delegate returns
        /// true when the username is blank, which is the state both the validation base and
        /// CanExecuteLoginUserCommand test for.
        /// </summary>
        private static Cinch.SimpleRule blankUsernameRule;
        private bool _isLoggingIn;

        /// <summary>
        /// Set after the user accepts a database version reset, so ResetDatabaseVersionNumber
        /// offers the reset at most once for the lifetime of this instance, even across repeated
        /// logins.
        /// </summary>
        private bool _hasResetDatabase;

        #endregion

        #region Constructor

        public LoginViewModel()
        {
            // Normal runtime path: databases load in the background and login runs on the
            // background worker.
            LoginConstructorInternal(false);
        }

        public LoginViewModel(bool isTestMode)
        {
            // Test mode skips the background database load, leaving Databases null until something
            // assigns it, and makes the login command run synchronously on the calling thread.
            LoginConstructorInternal(isTestMode);
        }

        /// <summary>
        /// Setup commands and perform caching operations.
        /// </summary>
        void LoginConstructorInternal(bool isTestMode)
        {
            // Assigned first because the rest of the setup branches on IsTestMode.
            IsTestMode = isTestMode;

            // Registers the shared blank-username rule with the validating base so the Username
            // field reports its message when the value is null, empty or whitespace.
            AddRule(blankUsernameRule);

            //Setup our commands
            LoginUserCommand = new SimpleCommand<object, object>(x => CanExecuteLoginUserCommand, ExecuteLoginUserCommand);
            RefreshDatabasesCommand = new SimpleCommand<object, object>(x => CanExecuteRefreshDatabasesCommand, ExecuteRefreshDatabasesCommand);
            AutoSeekCommand = new SimpleCommand<object, object>(x => CanExecuteAutoSeekCommand, ExecuteAutoSeekCommand);
            ManageServersCommand = new SimpleCommand<object, object>(x => CanExecuteManageServersCommand, ExecuteManageServersCommand);

            if (!IsTestMode)
            {
                // Load databases in background.
                _databases = new List<DODatabase>();
                // The field is assigned directly, without a change notification, so the view
                // starts with this single entry; the load callback below removes it by index 0.
                _databases.Add(new DODatabase("Loading Companies: Please wait ...", 0, "Loading Companies: Please wait ..."));
                // The first lambda runs GetDatabasesFromServerConfig on the background task and
                // ignores its argument; the second receives the resulting list.
                BackgroundTaskManager<List<DODatabase>, List<DODatabase>> backgroundWorker = new BackgroundTaskManager<List<DODatabase>, List<DODatabase>>(argument => GetDatabasesFromServerConfig(), result =>
                                                                                                                               {
                                                                                                                                   if (result != null)
                                                                                                                                   {
                                                                                                                                       if (Databases != null)
                                                                                                                                       {
                                                                                                                                           // Drops the "Loading Companies" entry, appends the
                                                                                                                                           // loaded list and runs SelectDatabase to apply the
                                                                                                                                           // HideDemo filter and preselect the last-used
                                                                                                                                           // company.
                                                                                                                                           Databases.RemoveAt(0);
                                                                                                                                           Databases.AddRange(result);
                                                                                                                                           SelectDatabase();
                                                                                                                                       }
                                                                                                                                       else
                                                                                                                                       {
                                                                                                                                           Databases = new List<DODatabase>(result);
                                                                                                                                       }
                                                                                                                                   }
                                                                                                                                   // Without a company filter
                                                                                                                                   // GetDatabasesFromServerConfig returns "[Select
                                                                                                                                   // Company]" plus every configured database, so a
                                                                                                                                   // count of 1 with that entry means no database was
                                                                                                                                   // found; autoseek is then queued on the dispatcher
                                                                                                                                   // to search the network for servers.
                                                                                                                                   if (Databases.Count == 1 && Databases[0].DatabaseName.Equals("[Select Company]"))
                                                                                                                                   {
                                                                                                                                       Dispatcher.CurrentDispatcher.InvokeAsynchronouslyInBackground(() => AutoSeekCommand.Execute(true));
                                                                                                                                   }
                                                                                                                               });
                backgroundWorker.RunBackgroundTask();

                //Just hooking into this property so we can cache it.
                IViewAwareStatus hookPlease = _viewAwareStatusService;
            }

            // Created in both modes so BgWorker exists before the login command can execute; it
            // captures the dispatcher of the thread running this constructor.
            SetupLoginBgWorker();
        }

        /// <summary>
        /// Runs once before any instance exists, so the rule is ready when each instance
        /// constructor adds it.
        /// </summary>
        static LoginViewModel()
        {
            blankUsernameRule = new SimpleRule("Username", "User name cannot be blank.", 
                delegate(Object domainObject)
                {
                    LoginViewModel vm = (LoginViewModel)domainObject;
                    // A true result marks the rule broken: null, "" and "   " fail, "bob" passes.
                    return String.IsNullOrWhiteSpace(vm.Username);  
                }
            );
        }

        #endregion

        #region Properties

        #region IsReLogin

        private bool _isReLogin;
        public static readonly PropertyChangedEventArgs _isReLoginEventArgs = ObservableHelper.CreateArgs<LoginViewModel>(x => x.IsReLogin);
        /// <summary>
        /// Set to true by LoginTimeoutMessageSink; nothing in this class sets it back to false.
        /// </summary>
        public bool IsReLogin
        {
            get { return _isReLogin; }
            set
            {
                // The equality guard skips notifications for unchanged values; Username, Password,
                // IsTestMode and BgWorker do the same, while Databases and SelectedItem notify on
                // every assignment.
                if (_isReLogin == value)
                    return;

                _isReLogin = value;
                NotifyPropertyChanged(_isReLoginEventArgs);
            }
        }

        #endregion
        #region Databases

        private List<DODatabase> _databases;
        public static readonly PropertyChangedEventArgs _databasesEventArgs = ObservableHelper.CreateArgs<LoginViewModel>(x => x.Databases);
        /// <summary>
        /// List of databases with enhanced information, like indexed display names to help prevent overlap.
        /// </summary>
        public List<DODatabase> Databases
        {
            get
            {
                return _databases;
            }
            set
            {
                // Notifies even when the same list is assigned, so replacing the list from refresh
                // or autoseek updates the bound view.
                _databases = value;
                NotifyPropertyChanged(_databasesEventArgs);
            }
        }

        /// <summary>
        /// Works on the default collection view of Databases, whose current item is what a bound
        /// list follows; it removes the demo entry when HideDemo is set, moves the current item to
        /// the last-used company and fills Username from the active session or from settings.
        /// </summary>
        private void SelectDatabase()
        {
            if (Settings.Default.HideDemo)
            {
                // Only the first entry matching either demo physical name is removed; a second
                // match would stay in the list.
                DODatabase demo = _databases.FirstOrDefault(x => x.PhysicalDatabaseName == "Data0000" || x.PhysicalDatabaseName == "InfusionCompany0000");
                if (demo != null)
                    _databases.Remove(demo);
            }

            ICollectionView defaultView = CollectionViewSource.GetDefaultView(Databases);
            if (Databases != null && Databases.Count > 0)
            {
                // Matches on the saved physical name and accepts a service name equal to the saved
                // one or null; with LastService "SRV1" and LastDatabase "Data0007", entries (SRV1,
                // Data0007) and (null, Data0007) match but (SRV2, Data0007) does not, and no match
                // leaves the view without a current item.
                defaultView.MoveCurrentTo(Databases.FirstOrDefault(x =>
                    (x.ServiceName == Settings.Default.LastService || x.ServiceName == null) &&
                    x.PhysicalDatabaseName == Settings.Default.LastDatabase));

                // A session exists when this runs after an earlier login, for example on re-login
                // after a timeout; the session's user and database then take precedence over the
                // saved settings.
                if (_sessionObject.CurrentUserSession != null)
                {
                    Username = CurrentUserSession.User.Username;
                    ICollectionView view = CollectionViewSource.GetDefaultView(Databases);

                    view.MoveCurrentTo(Databases.FirstOrDefault(x =>
                                                                    x.DatabaseKey == CurrentUserSession.CurrentDatabase.DatabaseKey));
                    // SelectedItem is assigned explicitly only in this branch.
                    SelectedItem = view.CurrentItem as DODatabase;
                }
                else
                {
                    Username = Settings.Default.LastUsername;
                }

                try
                {
                    // The focus request is posted rather than raised directly so it runs after the
                    // current dispatcher work; any exception from posting is swallowed so it does
                    // not stop the list setup.
                    Dispatcher.CurrentDispatcher.BeginInvoke(new Action(() => RaiseFocusEvent("Username")), DispatcherPriority.Normal);
                }
                catch
                {
                }
            }
            // Falls back to the first entry when neither the saved values nor the session matched
            // anything.
            if (defaultView.CurrentItem == null)
                defaultView.MoveCurrentToPosition(0);
        }

        #endregion
        #region SelectedItem

        private DODatabase _selectedItem;
        public static readonly PropertyChangedEventArgs _selectedItemEventArgs = ObservableHelper.CreateArgs<LoginViewModel>(x => x.SelectedItem);
        /// <summary>
        /// Gets and set the selected company.
        /// </summary>
        public DODatabase SelectedItem
        {
            get
            {
                return _selectedItem;
            }
            set
            {
                // No equality guard: every assignment raises the change notification.
                _selectedItem = value;
                NotifyPropertyChanged(_selectedItemEventArgs);
            }
        }

        #endregion
        #region Username

        private static readonly PropertyChangedEventArgs usernameEventArgs = ObservableHelper.CreateArgs<LoginViewModel>(x => x.Username);
        /// <summary>
        /// Gets and sets the login user name.
        /// </summary>
        public string Username
        {
            get
            {
                return _userName;
            }
            set
            {
                if (_userName == value)
                    return;

                _userName = value;
                NotifyPropertyChanged(usernameEventArgs);
            }
        }

        #endregion
        #region Password

        public static readonly PropertyChangedEventArgs passwordEventArgs = ObservableHelper.CreateArgs<LoginViewModel>(x => x.Password);
        /// <summary>
        /// Gets and sets the login user password.
        /// </summary>
        public string Password
        {
            get
            {
                return _password;
            }
            set
            {
                if (_password == value)
                    return;

                _password = value;
                NotifyPropertyChanged(passwordEventArgs);
            }
        }

        #endregion
        #region IsTestMode

        private bool _isTestMode;
        public static readonly PropertyChangedEventArgs _isTestModeEventArgs = ObservableHelper.CreateArgs<LoginViewModel>(x => x.IsTestMode);
        public bool IsTestMode
        {
            get { return _isTestMode; }
            set
            {
                if (_isTestMode == value)
                    return;

                _isTestMode = value;                
                NotifyPropertyChanged(_isTestModeEventArgs);
            }
        }

        #endregion

        #endregion

        #region Commands

        #region LoginUserCommand

        public SimpleCommand<object, object> LoginUserCommand { get; private set; }
        private bool CanExecuteLoginUserCommand
        {
            get
            {
                // The rule returns true for a blank name, so the negation requires a non-blank
                // username; a selected entry with a non-zero DatabaseKey is also required, so "
                // " or a key of 0 disables the command.
                return !blankUsernameRule.ValidateRule(this) && SelectedItem != null && SelectedItem.DatabaseKey != 0 && !_isLoggingIn;
            }
        }

        #endregion
        #region BgWorker

        /// <summary>
        /// Built once by SetupLoginBgWorker and reused for every login attempt.
        /// </summary>
        private BackgroundTaskManager<bool, bool> _bgWorker;
        public static readonly PropertyChangedEventArgs
            _bgWorkerEventArgs = ObservableHelper.CreateArgs<LoginViewModel>(x => x.BgWorker);

        /// <summary>
        /// Gets or sets the BackgroundWorker instance used to perform the Login command.
        /// </summary>
        public BackgroundTaskManager<bool, bool> BgWorker
        {
            get { return _bgWorker; }
            set
            {
                if (_bgWorker == value)
                    return;

                _bgWorker = value;
                NotifyPropertyChanged(_bgWorkerEventArgs);
            }
        }

        /// <summary>
        /// Executes the login user command.
        /// </summary>
        /// <param name="args">The args.</param>
        private void ExecuteLoginUserCommand(object args)
        {
            if (!IsTestMode)
            {
                // The argument is set before each run, but the worker function ignores it.
                BgWorker.WorkerArgument = true;
                BgWorker.RunBackgroundTask();
            }
            else
                PerformLoginInternal(Dispatcher.CurrentDispatcher);
        }

        /// <summary>
        /// Runs on the background worker in normal mode and on the UI thread in test mode;
        /// dispatcher carries status text and dialogs to the UI thread. Returns true only when the
        /// version check passes and the service login succeeds; each handled failure shows a
        /// message and returns false, and a false result from CanClientConnect ends quietly.
        /// </summary>
        private bool PerformLoginInternal(Dispatcher dispatcher)
        {
            bool loginResult = false;
            // Inform the UI that we are processing the login. This is mostly for the banner display.
            try
            {
                // CanClientConnect throws ValidationException for incompatible versions, which is
                // shown as information below, and returns false when the user chose to download
                // updates, which skips the login.
                if (CanClientConnect())
                {
                    dispatcher.BeginInvoke(new Action(() => Mediator.Instance.NotifyColleagues("Security.LoginDisplayStatus", "Checking username and password...")),DispatcherPriority.Send);
                    // The service key of the chosen entry is stored before Login is called.
                    _sessionObject.ServiceKey = SelectedItem.ServiceKey;
                    _sessionObject.CurrentUserSession = CurrentClientHelper.ClientSecurity.Login(new DOEnvironment(),
                        ApplicationType.BFInfusion, SelectedItem.DatabaseKey,
                        Username, Password);
                    // The session ID becomes the auth token, and the chosen database is attached
                    // to the session so SelectDatabase can reselect it on a later re-login.
                    _sessionObject.AuthToken = _sessionObject.CurrentUserSession.SessionID;
                    _sessionObject.CurrentUserSession.CurrentDatabase = SelectedItem;
                    // Runs only after a successful login because it needs the session and reuses
                    // the same credentials.
                    ResetDatabaseVersionNumber();

                    // Cache the last values recorded when a successful logon is made.
                    Settings.Default.LastDatabase = SelectedItem.PhysicalDatabaseName;
                    Settings.Default.LastUsername = Username;
                    Settings.Default.LastService = SelectedItem.ServiceName;
                    // Saved only after success, so a failed attempt leaves the values
                    // SelectDatabase preselects next time unchanged.
                    Settings.Default.Save();

                    loginResult = true;
                }
            }
            catch (DatabaseUpgradeException ex)
            {
                // Starts as true so test mode upgrades without asking.
                bool canUpgrade = true;
                if (!IsTestMode)
                {
                    dispatcher.InvokeIfRequired(() =>
                    {
                        if (
                            _messageBoxService.ShowYesNo(string.Format(
                                "{0}{1}Are you sure you wish to continue and upgrade the database?", ex.Message,
                                Environment.NewLine), CustomDialogIcons.Question) == CustomDialogResults.No)
                        {
                            // Declining clears the password and leaves the result false, so the
                            // user must retype it to try again.
                            Password = string.Empty;
                            canUpgrade = false;
                            loginResult = false;
                        }
                    }, DispatcherPriority.Send);
                }
                if (canUpgrade)
                {
                    dispatcher.InvokeIfRequired(() => Mediator.Instance.NotifyColleagues("Security.LoginDisplayStatus", "Upgrading database..."), DispatcherPriority.Send);
                    dispatcher.InvokeIfRequired(UpgradeDatabase, DispatcherPriority.Send);
                    // After the upgrade the whole login is retried, including the version check;
                    // another upgrade exception on the retry repeats the same prompt and upgrade
                    // path.
                    loginResult = PerformLoginInternal(dispatcher);
                }
            }
            catch (SecurityException ex)
            {
                // Security and timeout failures show the message, return focus to the username and
                // clear the password for retyping.
                _messageBoxService.ShowWarning(ex.Message);
                RaiseFocusEvent("Username", dispatcher, DispatcherPriority.DataBind);
                Password = string.Empty;
            }
            catch (System.TimeoutException ex)
            {
                _messageBoxService.ShowError(ex.Message);
                RaiseFocusEvent("Username", dispatcher, DispatcherPriority.DataBind);
                Password = string.Empty;
            }
            catch (ValidationException ex)
            {
                // Validation failures, such as the version checks in CanClientConnect, keep the
                // password and the focus where they are.
                _messageBoxService.ShowInformation(ex.Message);
            }
            catch (Exception ex)
            {
                // When an inner exception exists its message is shown first and the outer message
                // follows on a new line, e.g. "Connection refused" above "Login failed".
                if (ex.InnerException == null)
                    _messageBoxService.ShowError(ex.Message);
                else
                    _messageBoxService.ShowError(string.Format("{0}{1}{2}", ex.InnerException.Message,
                                                              Environment.NewLine, ex.Message));
                RaiseFocusEvent("Username", dispatcher, DispatcherPriority.DataBind);
                Password = string.Empty;
            }
            // finally indicate that we are done.
            dispatcher.BeginInvoke(new Action(() => Mediator.Instance.NotifyColleagues("Security.LoginDisplayStatus", "")), DispatcherPriority.Send);
            // The status banner has been cleared just above; this value goes to the worker's
            // completion callback, which broadcasts only a true result.
            return loginResult;
        }

        /// <summary>
        /// Dispatcher.CurrentDispatcher is read here, on the constructing thread, and closed over
        /// so the work lambda running on a background thread can still post to that thread's
        /// dispatcher.
        /// </summary>
        private void SetupLoginBgWorker()
        {
            Dispatcher dispatcher = Dispatcher.CurrentDispatcher;

            BgWorker = new BackgroundTaskManager<bool, bool>(new Func<bool, bool>(args2 =>
                {
                    // Inform the UI we are verifying the versions.
                    dispatcher.BeginInvoke(new Action(() => Mediator.Instance.NotifyColleagues("Security.LoginDisplayStatus", "Checking versions...")), DispatcherPriority.Send);

                    return PerformLoginInternal(dispatcher);
                }), result =>
                    {
                        // Only success is broadcast; failures have already been reported to the
                        // user inside PerformLoginInternal.
                        if (result)
                            Mediator.Instance.NotifyColleagues("Security.LoginStatus", result);
                    });
        }

        /// <summary>
        /// Lets a version given on the command line lower the database's recorded version. With
        /// argument "5.1.0" and the server reporting 5.2.0 the user is asked; "5.3.0", an equal
        /// version or an unparsable string does nothing.
        /// </summary>
        private void ResetDatabaseVersionNumber()
        {
            string dbVersion = CommandLineHelper.GetDatabaseVersion();
            if (!string.IsNullOrWhiteSpace(dbVersion) && !_hasResetDatabase)
            {
                Version argVersion = null;

                if (Version.TryParse(dbVersion, out argVersion))
                {
                    Version databaseVersion = CurrentClientHelper.ClientSecurity.GetDatabaseVersion();

                    if (argVersion < databaseVersion && _messageBoxService.ShowYesNo(string.Format("Are you sure you want to reset the database version to {0}?", dbVersion), CustomDialogIcons.Question) == CustomDialogResults.Yes)
                    {
                        _hasResetDatabase = true;
                        CurrentClientHelper.ClientUpgrade.SetDatabaseVersion(new DOEnvironment(), ApplicationType.BFInfusion, SelectedItem.DatabaseKey, Username, Password, dbVersion);
                        // After setting the version the same credentials log in again, and the new
                        // session replaces the one PerformLoginInternal stored.
                        _sessionObject.CurrentUserSession = CurrentClientHelper.ClientSecurity.Login(new DOEnvironment(),
                            ApplicationType.BFInfusion, SelectedItem.DatabaseKey,
                            Username, Password);
                    }
                }
            }
        }

        /// <summary>
        /// Shows a modal, indeterminate progress window while the upgrade runs as its job; an error
        /// recorded by the job is rethrown after the window closes so the caller's exception
        /// handling sees it.
        /// </summary>
        private void UpgradeDatabase()
        {
            IProgressContext progressContext = _uiVisualizerService.CreateProgressWindow("Common.ProgressDialog", this);
            progressContext.UpdateIndeterminate(true);
            progressContext.UpdateStatus(string.Format("Upgrading Company Database{0}Please wait ...", Environment.NewLine));
            progressContext.StartJob(() =>
                                         {
                                             CurrentClientHelper.ClientUpgrade.UpgradeDatabaseWithLogin(new DOEnvironment(), ApplicationType.BFInfusion, SelectedItem.DatabaseKey, Username, Password);
                                         }, true);
            progressContext.ShowDialog();
            if (progressContext.Error != null)
                throw progressContext.Error;
        }

        #endregion
        #region RefreshDatabasesCommand

        public SimpleCommand<object, object> RefreshDatabasesCommand { get; private set; }
        private bool CanExecuteRefreshDatabasesCommand { get { return true; } }

        /// <summary>
        /// Reloads the client config, then rebuilds the list inside a progress window job;
        /// SelectDatabase is not called here, so the demo filter and saved preselection are not
        /// reapplied to the new list.
        /// </summary>
        private void ExecuteRefreshDatabasesCommand(object args)
        {
            try
            {
                IProgressContext progressContext = _uiVisualizerService.CreateProgressWindow("Common.ProgressDialog", this);
                progressContext.UpdateStatus("Refreshing Companies. Please wait ...");
                progressContext.StartJob(() =>
                {
                    CurrentClientHelper.RefreshClientConfig();
                    //Refresh and reselect the default database.
                    Databases = GetDatabasesFromServerConfig();
                }, true);
                progressContext.ShowDialog();
                if (progressContext.Error != null)
                    throw progressContext.Error;
            }
            catch (Exception ex)
            {
                ExceptionHelper.CheckExceptionType(ex, typeof(GlobalException));
                // Errors from the job are rethrown after the dialog and arrive here; the message
                // is shown and the exception is sent to the audit log.
                _messageBoxService.ShowError(ex.Message);
                CurrentClientHelper.ClientAudit.LogException(ex, EventCategory.BFInfusion);
            }
        }

        #endregion
        #region RefreshAutoSeek

        public SimpleCommand<object, object> AutoSeekCommand { get; private set; }
        private bool CanExecuteAutoSeekCommand { get { return true; } }

        /// <summary>
        /// The broadcast, the listening and the list rebuild all run inside LocalBroadcast as the
        /// progress job, so the dialog stays up while replies are awaited.
        /// </summary>
        private void ExecuteAutoSeekCommand(object args)
        {
            try
            {
                // Perform a one-time broadcast then load databases after servers are found.
                IProgressContext progressContext = _uiVisualizerService.CreateProgressWindow("Common.ProgressDialog", this);
                progressContext.UpdateStatus(string.Format("Autoseeking for networked Infusion servers.{0}Please wait ...", Environment.NewLine));
                progressContext.StartJob(() =>
                {
                    LocalBroadcast();
                }, true);
                progressContext.ShowDialog();
                if (progressContext.Error != null)
                    throw progressContext.Error;

                // while we are in the testing phase, and if we have autoseek found more servers, 
                // display the server list
                if (Databases.Count > 2)
                {
                    // A count above 2 means more than the placeholder and one database, e.g.
                    // "[Select Company]", A and B give 3, so the server manager opens for the user
                    // to review the servers found.
                    ExecuteManageServersCommand(null);
                }
            }
            catch (Exception ex)
            {
                // The message may help diagnose missing UDP issues, which can be a real firewall
                // configuration issue.
                ExceptionHelper.CheckExceptionType(ex, typeof(GlobalException));
                // Errors here are shown but not written to the audit log, unlike refresh and
                // manage servers.
                _messageBoxService.ShowError(ex.Message);
            }
        }

        #endregion
        #region ManageServersCommand

        public SimpleCommand<object, object> ManageServersCommand { get; private set; }
        private bool CanExecuteManageServersCommand { get { return true; } }

        private void ExecuteManageServersCommand(object args)
        {
            try
            {
                ManageServersViewModel vm = new ManageServersViewModel();
                // After the dialog closes the companies are reloaded whatever its outcome, since
                // the server list may have changed.
                _uiVisualizerService.ShowDialog("Common.GenericWindow", vm);
                // refresh Databases list from any updated server config information
                ExecuteRefreshDatabasesCommand(null);
            }
            catch (Exception ex)
            {
                ExceptionHelper.CheckExceptionType(ex, typeof(GlobalException));
                _messageBoxService.ShowError(ex.Message);
                CurrentClientHelper.ClientAudit.LogException(ex, EventCategory.BFInfusion);
            }
        }
        #endregion

        #endregion

        #region Helpers

        /// <summary>
        /// Collects UDP replies on port 15556 for up to ten seconds, each Receive waiting at most
        /// three seconds; a timeout raises SocketException, which ends the loop at once, so the
        /// first quiet three-second gap stops collection. Each reply containing the marker is then
        /// added to the client configuration as a TCP service on port 14742.
        /// </summary>
        [DebuggerStepThrough]
        private void DoListen()
        {
            // Utility function that makes one attempt to receive UDP datagrams.
            IPEndPoint t = new IPEndPoint(IPAddress.Any, 15556);
            Socket newsock = new Socket(AddressFamily.InterNetwork, SocketType.Dgram, ProtocolType.Udp);
            byte[] data = new byte[1024];
            List<string> SampleList = new List<string>();

            // The deadline is checked only between receives, so a receive started just before it
            // can run up to its 3 s timeout past it.
            DateTime listenDateTimeLimit = DateTime.Now.AddSeconds(10);

            #region ListenLoop
            try
            {
                // If another socket already holds the port, Bind throws SocketException, which is
                // caught like a timeout and leaves the reply list empty.
                newsock.Bind(t);
                newsock.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.ReceiveTimeout, 3000);

                while (DateTime.Now.CompareTo(listenDateTimeLimit) < 0)
                {
                    int Recv;
                    string stringData;
                    Recv = newsock.Receive(data, 0, data.Length, SocketFlags.None);
                    if (Recv > 0)
                    {
                        // Decodes the whole 1024-byte buffer rather than just Recv bytes; a fresh
                        // zeroed buffer is used for every datagram, so the unused tail decodes as
                        // '\0' characters, which are trimmed later.
                        stringData = Encoding.ASCII.GetString(data);
                        SampleList.Add(stringData);
                        data = new byte[1024];// Clear the data received from socket buffer.
                    }
                }
            }
            catch (SocketException)
            {
                // Receive timed out; use the responses gathered so far.
            }
            catch (Exception)
            {
                // Just eat it.
            }
            finally
            {
				newsock.Dispose();
            }

            #endregion

            #region Utilise Responses

            foreach (String data_line in SampleList)
            {
                // Data should be in the format of:
                // INFUSIONSVR: My_Server_Name
                if (data_line.Contains("INFUSIONSVR:"))
                {
                    string resultData = data_line.Replace("INFUSIONSVR:", string.Empty);
                    // Example: "INFUSIONSVR: Alpha" followed by zero bytes becomes " Alpha\0\0"
                    // after Replace and "Alpha" after Trim; every matching reply is passed on, so
                    // a server that answers twice is added twice.
                    resultData = resultData.Trim(new[] { '\0', ' ' });
                    ResourceManagementHelper.AddServiceToClientConfig(resultData, resultData, 14742, "TCP");
                }
            }

            #endregion
        }

        /// <summary>
        /// Refreshes the Autoseek list
        /// </summary>
        private void LocalBroadcast()
        {
            try
            {
                // Refresh the database list. This also does the broadcasting and gathereing of UDP responses
                // The DoListen function waits for the datagram responses for about 10 seconds.

                IPAddress broadcast = IPAddress.Parse("255.255.255.255");

                // Sends one ASCII datagram to the limited broadcast address on port 15555 with
                // broadcast enabled; the client is disposed before DoListen starts listening for
                // replies on port 15556.
                using (UdpClient client = new UdpClient(System.Net.Sockets.AddressFamily.InterNetwork))
                {
                    client.EnableBroadcast = true;

                    byte[] sendbuf = Encoding.ASCII.GetBytes("Calling all accountants");

                    client.Connect(broadcast, 15555);
                    client.Send(sendbuf, sendbuf.Length);
                }

                // Generate responses.
                DoListen();

                // Repopulate the list with these newly acquired servers.
                Databases = GetDatabasesFromServerConfig();
            }
            catch (Exception ex)
            {
                // Failures are only written to the console, so the autoseek job ends without a
                // recorded error and its caller shows no message.
                Console.WriteLine( ex.ToString() );
            }
        }

        /// <summary>
        /// With a company name from the command line, only entries whose display or physical name
        /// equals it, ignoring case, are kept and no placeholder is added, e.g. "acme" keeps an
        /// entry named "ACME". Without one, "[Select Company]" is added ahead of all databases, and
        /// the list is sorted with DatabaseDisplayNameComparer in both cases.
        /// </summary>
        public List<DODatabase> GetDatabasesFromServerConfig()
        {
            List<DODatabase> dbList = new List<DODatabase>();

            try
            {
                string AllowedCompany = CommandLineHelper.GetCompany();
                // Null entries from the client helper are dropped, so the name comparisons and the
                // comparer never receive null.
                List<DODatabase> allDatabases = CurrentClientHelper.GetDatabases().Where(x => x != null).ToList();

                if (!string.IsNullOrEmpty(AllowedCompany))
                {
                    foreach (DODatabase database in allDatabases)
                    {
                        if (AllowedCompany.Equals(database.DatabaseName, StringComparison.InvariantCultureIgnoreCase) ||
                            AllowedCompany.Equals(database.PhysicalDatabaseName, StringComparison.InvariantCultureIgnoreCase))
                        {
                            dbList.Add(database);
                        }
                    }
                }
                else
                {
                    dbList.Add(new DODatabase("[Select Company]", 0, "[Select Company]"));
                    dbList.AddRange(allDatabases);
                }

                // The final position of the placeholder is decided by the comparer, not by the
                // order of insertion.
                dbList.Sort(new DatabaseDisplayNameComparer());
            }
            catch (SecurityException ex)
            {
                // A SecurityException is shown with its full text and the list built so far,
                // possibly empty, is returned; other exceptions reach the caller.
                _messageBoxService.ShowError(ex.ToString());
            }

            return dbList;
        }

        /// <summary>
        /// Starts the local Windows service if it is stopped and registers this machine as a TCP
        /// service on port 14742 when no configured service already names it.
        /// </summary>
        private void CheckAndAddLocalService()
        {
            ConfigServices cfg = CurrentClientHelper.GetConfigServices();
            string SERVICENAME = _SERVICENAME;
            // This code checks whether the service exists, and if it doesn't does not hang around checking whether it's 
            // running, otherwise it continues to attempt to start.
            try
            {
                var sc = new ServiceController();
                sc.ServiceName = SERVICENAME;

                bool serviceExists = true;
                try
                {
                    // Reading DisplayName forces a lookup of the service; it throws when no
                    // service by that name is installed, which is how existence is detected.
                    var displayName = sc.DisplayName;   // ensure it looks at the display name property.
                }
                catch (Exception)
                {
                    //This will be triggered if the service doesn't exist.
                    serviceExists = false;              // flag to the app that it doesn't exist.
                }

                if (serviceExists)
                {                       // only do this if the service exists.
                    if (sc.Status == ServiceControllerStatus.Stopped)
                    {
                        sc.Start();
                        // Waits up to 20 seconds; if the service has not reached Running by then,
                        // WaitForStatus throws and the outer catch shows the exception text.
                        sc.WaitForStatus(ServiceControllerStatus.Running, new TimeSpan(0, 0, 0, 20));
                    }
                    else
                        if (sc.Status != ServiceControllerStatus.Running)
                        {
                            // States such as pending or paused only get a reminder; no start is
                            // attempted.
                            _messageBoxService.ShowInformation("Please check your local Infusion Service is running.");
                        }


                    // Add this machine to the config only if it doesn't already exist.
                    // This has the effect of preferring any previous configuration while
                    // creating a fallback (and hopefully sensible) config if there is
                    // not already one available.
                    bool directCall = true;

                    foreach (ConfigService service in cfg)
                    {
                        // An exact, case-sensitive comparison against the machine name; a single
                        // match is enough to skip adding this machine.
                        if (service.Server == Environment.MachineName)
                            directCall = false;
                    }
                    if (directCall)
                    {
                        ResourceManagementHelper.AddServiceToClientConfig(Environment.MachineName, Environment.MachineName, 14742, "TCP");
                    }
                }
                else
                {
                    _messageBoxService.ShowInformation("Please check your local Infusion Service is installed and running.");
                }
            }
            catch (Exception exc)
            {
                _messageBoxService.ShowInformation(exc.ToString());
            }
        }

        private bool CanClientConnect()
        {
            // Compares this assembly's version with the selected server's ServiceVersion using the
            // embedded VersionRanges.xml table; if ServiceVersion does not parse, the Version
            // constructor throws and PerformLoginInternal's general handler reports it.
            Assembly currentClient = Assembly.GetExecutingAssembly();
            Version versionClient = null;
            Version clientVersion = currentClient.GetName().Version;
            Version serverVersion = new Version(this.SelectedItem.ServiceVersion);

            XmlNode versionRange = null;
            XmlDocument xmlVersionRangeDoc = new XmlDocument();
            xmlVersionRangeDoc.LoadXml(GlobalFunctions.ReadXMLDoc(currentClient.GetManifestResourceStream("Infusion.ViewModels.VersionRanges.xml")));

            foreach (XmlNode node in xmlVersionRangeDoc.DocumentElement.SelectNodes("VersionRange"))
            {
                versionClient = new Version(node.Attributes["ServerVersion"].Value);

                if (versionClient.Major == serverVersion.Major && versionClient.Minor == serverVersion.Minor && versionClient.Build == serverVersion.Build)
                {
                    versionRange = node;
                    break;
                }
            }

            if (versionRange != null)
            {
                Version minClientVersion = new Version(versionRange.Attributes["MinClientVersion"].Value);
                Version maxClientVersion = new Version(versionRange.Attributes["MaxClientVersion"].Value);

                if (clientVersion > maxClientVersion) //Client is too new for this server version.
                {
                    throw new ValidationException(string.Format("The Infusion Client version is newer than the current Infusion Server version of {0}{1}You must update your Infusion Server before proceeding.", serverVersion.ToString(), Environment.NewLine));
                }

                bool updateMandatory = false;
                // Below the minimum, the updater is run in check mode and waited on, and the login
                // is then refused whatever the updater did.
                if (clientVersion < minClientVersion)
                    updateMandatory = true;

                //Run autoupdater in mandatory mode only.
                if (updateMandatory)
                {
                    Process updater = Process.Start(GlobalFunctions.GetUpdaterPath("InfusionClientUpdater"), "/checknow"); 
                    updater.WaitForExit();
                    updater.Close();

                    throw new ValidationException("You must update your Infusion Client before proceeding.");
                }
            }
            else // No version range found.
            {
                // No range for this server: the updater checks against the URL taken from the
                // command line, and an exit code of 0 is taken to mean updates are available.
                Process updater = Process.Start(GlobalFunctions.GetUpdaterPath("InfusionClientUpdater"),
                                                string.Format("/checknow -url \"{0}\"", CommonFunctions.GetAutoUpdaterUrl(Environment.CommandLine, true)));
                updater.WaitForExit();
                int ret = updater.ExitCode;
                updater.Close();
                if (ret == 0)
                {
                    if (_messageBoxService.ShowYesNo("There are updates for your Infusion Client." + Environment.NewLine + "It is strongly recommended that you download the updates before continuing." + Environment.NewLine + "Do you wish to download them now?", CustomDialogIcons.Question) == CustomDialogResults.Yes)
                    {
                        updater = Process.Start(GlobalFunctions.GetUpdaterPath("InfusionClientUpdater"),
                                                    string.Format("/checknow -url \"{0}\"", CommonFunctions.GetAutoUpdaterUrl(Environment.CommandLine, true)));
                        updater.WaitForExit();
                        updater.Close();
                        
                        // Choosing to download runs the updater again and returns false, which
                        // ends the login without an error message; declining falls through and
                        // allows the login.
                        return false;
                    }
                }
            }
            return true;
        }

        [MediatorMessageSink("Security.LoginTimeout")]
        private void LoginTimeoutMessageSink(bool timedOut)
        {
            // The flag is set whatever value the message carries.
            IsReLogin = true;
        }

        [MediatorMessageSink("Common.RefreshDatabasesMessage")]
        private void RefreshDatabasesMessageSink(bool dummy)
        {
            // Lets other view models trigger the command through the mediator; the message
            // argument is ignored, as in the two sinks below.
            RefreshDatabasesCommand.Execute(true);
        }

        [MediatorMessageSink("Common.ManageServersMessage")]
        private void ManageServersMessageSink(bool dummy)
        {
            ManageServersCommand.Execute(true);
        }

        [MediatorMessageSink("Common.AutoSeekMessage")]
        private void RefreshAutoSeekMessageSink(bool dummy)
        {
            AutoSeekCommand.Execute(true);
        }

        #endregion
    }
}
