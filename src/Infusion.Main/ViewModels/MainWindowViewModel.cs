/*
 * Acts as the main window's shell view model: it keeps a tab collection of workspace view models,
 * whose first item is a home page that cannot be closed, and responds to named Mediator messages
 * by opening, reusing or showing modal dialogs for feature view models. Most sinks follow one
 * pattern: IsNewWorkSpaceItemAllowed<T> scans Workspaces for a tab of exactly type T, and
 * SetActiveWorkspace selects it through the shared default collection view; otherwise a new one is
 * built and added. Adding a tab makes OnWorkspacesChanged wire its close event to
 * OnCloseWorkSpace, which asks CanClose and then removes, unregisters and disposes it. Edit views
 * first take a server-side record lock through ClientAudit, and a RecordLockException is sent back
 * out as a Common.RecordLocked message. Two dispatcher timers run a 90-minute session check and a
 * 5-minute, lock-guarded email queue send, and both restart on Common.SessionReactivated.
 */
#region Using Directives

using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.ComponentModel;
using System.ComponentModel.Composition;
using System.Diagnostics;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Data;
using System.Windows.Threading;
using Cinch;
using MEFedMVVM.ViewModelLocator;
using Infusion.BFClient;
using Infusion.BFProxy;
using Infusion.CommonUtilities;
using Infusion.CommonUtilities.Helpers;
using Infusion.DataObjects;
using Infusion.DataObjects.Customers;
using Infusion.DataObjects.Financials;
using Infusion.DataObjects.FixedAsset;
using Infusion.DataObjects.Products;
using Infusion.DataObjects.Reporting;
using Infusion.DataObjects.Staff;
using Infusion.DataObjects.Transient;
using Infusion.ViewModels.Helpers;
using Infusion.ViewModels.MainVMs.Common;
using Exceptions = Infusion.CommonUtilities.Exceptions;

#endregion Using Directives

namespace Infusion.ViewModels
{
	/// <summary>
	/// MEFedMVVM's locator exports the view model under this name. With the Shared policy MEF hands
	/// every importer the same instance, so the timers and the server callback subscription set up
	/// in the constructor exist once per container.
	/// </summary>
	[ExportViewModel("MainWindowViewModel")]
    [PartCreationPolicy(CreationPolicy.Shared)]
    public class MainWindowViewModel : InfValidatingViewModelBase
    {
        #region Data
        /// <summary>
        /// Backing store for Workspaces. The Workspaces setter assigns it only once, and index 0
        /// always holds the non-closeable home page that WindowActivated keeps.
        /// </summary>
        private DispatcherNotifiedObservableCollection<ViewModelBase> _workspaces;
        /// <summary>
        /// One-time guard: the view's activation event fires every time the window is activated,
        /// but the first-run setup in WindowActivated must run only on the first one.
        /// </summary>
        private bool _windowActivated;
        /// <summary>
        /// Dispatcher of the thread that ran the constructor. Server callback messages are
        /// marshalled back onto it so that toast windows are created on the UI thread.
        /// </summary>
        private Dispatcher _dispatcher;
        /// <summary>
        /// A DispatcherTimer built with the parameterless constructor binds to the dispatcher of
        /// the thread that constructs this object, so its ticks run on the UI thread and can touch
        /// view models directly.
        /// </summary>
        private DispatcherTimer _sessionActiveTimer = new DispatcherTimer();
        /// <summary>
        /// Drives EmailScheduleCheck every five minutes. SessionReactivatedMessageSink restarts it
        /// together with the session timer, so its countdown starts again after each reactivation.
        /// </summary>
        private DispatcherTimer _emailScheduleTimer = new DispatcherTimer();
        /// <summary>
        /// Re-entrancy guard for ReLoginMessageSink. While the relogin dialog is open, further
        /// relogin messages return at once instead of stacking a second modal dialog.
        /// </summary>
        private bool sessionExpired;
        /// <summary>
        /// Event args built once from the property expression and reused on every Workspaces change
        /// notification, so they are not allocated again each time.
        /// </summary>
        private static PropertyChangedEventArgs workspacesChangeArgs = ObservableHelper.CreateArgs<MainWindowViewModel>(x => x.Workspaces);
        #endregion

        #region Constructor

        /// <summary>
        /// Must run on the UI thread, because both the dispatcher capture and the two
        /// DispatcherTimers attach to the thread that constructs this object. Startup order
        /// matters: the collection exists and is hooked before the home page is added, and the
        /// timers and update check start last.
        /// </summary>
        public MainWindowViewModel()
        {
            //Create the empty dictionaries
            AutoOpenedWorkSpaces = new Dictionary<string, ViewModelBase>();
     
            //Initiliase the Tab Control Workspaces
            Workspaces = new DispatcherNotifiedObservableCollection<ViewModelBase>();
            // Subscribed before the home page is added so that every workspace, the first one
            // included, gets its CloseWorkSpace event wired to OnCloseWorkSpace.
            Workspaces.CollectionChanged += OnWorkspacesChanged;

            // The home page is marked non-closeable and sits at index 0. WindowActivated removes
            // every tab from index 1 upward and then selects Workspaces[0], so this position is
            // relied on.
            HomePageViewModel vm = new HomePageViewModel();
            vm.IsCloseable = false;
            Workspaces.Add(vm);

            // Captured here and used later by the callback handler, which may be raised from a
            // thread other than this one.
            _dispatcher = Dispatcher.CurrentDispatcher;

            // _viewAwareStatusService comes from the base class. Its ViewActivated event routes
            // through the once-only guard below into WindowActivated.
            _viewAwareStatusService.ViewActivated += _viewAwareStatusService_ViewActivated;
			
            
            //Set the session active timer interval to 90 min
            _sessionActiveTimer.Interval = TimeSpan.FromMinutes(90);
            _sessionActiveTimer.Tick += _sessionTimer_Tick;
            _sessionActiveTimer.Start();

            // Only queues a background version check for users with the update-service role. The
            // constructor does not wait for it, and a result arrives later as a toast.
            CheckServerUpdatesAsync();
            // Server-pushed messages on the callback channel become information toasts through
            // MainWindowViewModel_CallBackMessageReceived.
            CurrentClientHelper.ClientCallBack.GetCallBackClient().CallBackMessageReceived += MainWindowViewModel_CallBackMessageReceived;

            //Start the Email Schedule Check Timer
            StartEmailScheduleTimer();
          
        }

        /// <summary>
        /// Turns a text message pushed by the server into an information toast window.
        /// </summary>
        void MainWindowViewModel_CallBackMessageReceived(object sender, ClientCallBack.CallBackMessageEventArgs e)
        {
            // BeginInvoke queues the work on the UI dispatcher captured in the constructor and
            // returns at once. Background priority runs it after pending input and rendering work,
            // so a burst of callbacks does not stall the UI.
            _dispatcher.BeginInvoke(new Action(() =>
                {
                    // Each callback builds its own toast view model. Nothing here throttles or
                    // merges toasts, so every message produces a separate window.
                    ToastNotificationViewModel toastNotification = new ToastNotificationViewModel();
                    toastNotification.NotificationTitle = "Information";
                    toastNotification.NotificationText = e.Message;
                    toastNotification.NotificationType = NotificationType.Info;
                    // The toast is shown through the UI visualizer service under the
                    // Common.ToastNotificationWindow key; the same key is used for the server
                    // update toast.
                    _uiVisualizerService.Show("Common.ToastNotificationWindow", toastNotification, false);
                }), DispatcherPriority.Background, null);
        }

        //Runs the set up for the main window the first time it is activated
        private void _viewAwareStatusService_ViewActivated()
        {
            // The flag is set before WindowActivated runs, so re-activation while its setup dialog
            // is open does not start the setup a second time.
            if (!_windowActivated)
            {
                _windowActivated = true;
                WindowActivated();
            }
        }

        //Check if the current session is still valid, if not loggout
        private void _sessionTimer_Tick(object sender, EventArgs e)
        {
            // The validity check and any follow-up are left to ClientSecurity; this view model
            // only supplies the timing.
            CurrentClientHelper.ClientSecurity.CheckSessionValid();
        }

        #endregion Constructor

        #region Public Properties/Commands

        /// <summary>
        /// Returns a read-only list of all the registered workspaces..
        /// </summary>
        public DispatcherNotifiedObservableCollection<ViewModelBase> Workspaces
        {
            get { return _workspaces; }
            // Write-once setter: only the first assignment, made in the constructor, is taken;
            // later assignments are ignored without an error and raise no notification.
            set
            {
                if (_workspaces == null)
                {
                    _workspaces = value;                   
                    // GetDefaultView returns the same default view for a given collection each
                    // time, so WorkspacesCV and the view fetched in SetActiveWorkspace are one
                    // object, and MoveCurrentTo on it changes the tab selection bound to
                    // WorkspacesCV.
                    WorkspacesCV = CollectionViewSource.GetDefaultView(_workspaces);
                    // The notification is raised only on that first assignment, since the property
                    // never changes after that.
                    NotifyPropertyChanged(workspacesChangeArgs);
                }
            }
        }


        /// <summary>
        /// Cached licence; filled lazily by the getter on first read.
        /// </summary>
        private DOLicence _licence;
        /// <summary>
        /// Static change args reused by the Licence setter.
        /// </summary>
        public static readonly PropertyChangedEventArgs _licenceEventArgs = ObservableHelper.CreateArgs<MainWindowViewModel>(x => x.Licence);
        public DOLicence Licence
        {
            get
            {
                // Lazy load: the first read fetches the licence from the server through the
                // setter, which also raises the change notification. If the server returns null,
                // every later read asks again.
                if(_licence == null)                
                    Licence = CurrentClientHelper.ClientSecurity.GetLicence();

                return _licence;
            }
            set
            {
                // Reference comparison: assigning the same instance raises no notification, but a
                // different licence object with equal content does.
                if (_licence == value)
                    return;

                _licence = value;
                NotifyPropertyChanged(_licenceEventArgs);
            }
        }


        /// <summary>
        /// Auto Opened Workspaces
        /// </summary>
        public Dictionary<string, ViewModelBase> AutoOpenedWorkSpaces { get; set; }

        /// <summary>
        /// Backing field for the default collection view over Workspaces, set once from the
        /// Workspaces setter.
        /// </summary>
        private ICollectionView _workspacesCV;
        public static readonly PropertyChangedEventArgs _workspacesCVEventArgs = ObservableHelper.CreateArgs<MainWindowViewModel>(x => x.WorkspacesCV);
        public ICollectionView WorkspacesCV
        {
            get
            {
                return this._workspacesCV;
            }
            set
            {
                // Assigning the same view again is a no-op, so bindings are not notified for it.
                if (_workspacesCV == value)
                {
                    return;
                }
                this._workspacesCV = value;
                NotifyPropertyChanged(_workspacesCVEventArgs);
            }
        }


        /// <summary>
        /// Cached window title; built on first read from the licence's company name.
        /// </summary>
        private string _applicationTitle;
        public static readonly PropertyChangedEventArgs _applicationTitleEventArgs = ObservableHelper.CreateArgs<MainWindowViewModel>(x => x.ApplicationTitle);
        public string ApplicationTitle
        {
            get
            {
                // A null, empty or whitespace-only title counts as unset. Assigning such a value
                // makes the next read rebuild the title from the licence's company name and a
                // fixed product label, which reads Licence and may therefore call the server.
                if(string.IsNullOrWhiteSpace(_applicationTitle))
                    _applicationTitle = string.Format("{0} - {1}", Licence.CompanyName, "Infusion 10");
                
                return _applicationTitle;
            }
            set
            {
                // Assigning an identical string raises no notification.
                if (_applicationTitle == value)
                    return;

                _applicationTitle = value;
                NotifyPropertyChanged(_applicationTitleEventArgs);
            }
        }

        /// <summary>
        /// Called when [close work space].
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The <see cref="System.EventArgs"/> instance containing the event data.</param>
        public void OnCloseWorkSpace(object sender, EventArgs e)
        {
            // A sender that does not implement IViewModelBase is closed without asking, because
            // canClose stays true.
            bool canClose = true;

            //ask the workspace we are closing whether it can close
            IViewModelBase vmb = sender as IViewModelBase;
            if (vmb != null)
            {
                // The workspace gets the chance to veto, for example to keep unsaved edits; a
                // false result leaves the tab open and untouched.
                canClose = vmb.CanClose();
            }
            if (canClose)
            {
                // The sender is then expected to be a ViewModelBase. The order is deliberate: the
                // tab leaves the collection first, so the UI drops it, then its Mediator sinks are
                // unregistered so it receives no more messages, and only then is it disposed.
                ViewModelBase workspace = sender as ViewModelBase;
                
                //remove the workspace
                Workspaces.Remove(workspace);
                
                //unregister the workspace
                Mediator.Instance.Unregister(workspace);                    
                
                //Call the workspace viewmodels dispose method
                workspace.Dispose();

            }
        }

        #endregion
              

        #region Private Methods
        
        /// <summary>
        /// Check if the Service has a new version available.
        /// </summary>
        private void CheckServerUpdatesAsync()
        {
            // Only users with the update-service role trigger the network check; for everyone else
            // the method does nothing.
            if (CurrentUserSession.HasRoleAdmin_Actions_CanUpdateService)
            {
                try
                {
                    // The first delegate does the download and comparison and returns a
                    // DTOServerUpdate; that result is handed to the second delegate, which only
                    // shows a toast.
                    BackgroundTaskManager<DTOServerUpdate, DTOServerUpdate> backgroundWorkerManager = new BackgroundTaskManager<DTOServerUpdate, DTOServerUpdate>(new Func<DTOServerUpdate, DTOServerUpdate>(delegate(DTOServerUpdate args)
                    {
                        DTOServerUpdate returnData = new DTOServerUpdate();
                        // Starts as no update, so any failure below leaves a result that the
                        // completion delegate ignores.
                        returnData.NeedsUpdate = false;
                        // The manifest URL is derived from the process command line; the false
                        // flag selects the form used for the server check, while
                        // CheckClientUpdates passes true.
                        string url = CommonFunctions.GetAutoUpdaterUrl(Environment.CommandLine, false);

                        try
                        {
                            //Check if the Server has updates

                            string manifestUrl = String.Empty;
                            // The WebClient is disposed as soon as the download finishes; the
                            // variable is named manifestUrl but holds the whole downloaded text.
                            using (var webClient = new System.Net.WebClient())
                            {
                                manifestUrl = webClient.DownloadString(url);
                            }

                            // An empty or blank manifest is treated as no update available.
                            if (!String.IsNullOrWhiteSpace(manifestUrl))
                            {
                                var matches = System.Text.RegularExpressions.Regex.Match(manifestUrl, @"(?<=\[)(.*?)(?=\])");
                                Version versionFromManifestXML;

                                // Version.TryParse rejects anything that is not two to four
                                // numeric parts, so odd bracketed text simply means no update.
                                if (Version.TryParse(matches.Value, out versionFromManifestXML))
                                {
                                    // The running service version is fetched only after a valid
                                    // manifest version is found, which saves a server call when
                                    // there is nothing to compare.
                                    Version ServerVersion = CurrentClientHelper.ClientAdmin.GetServiceVersion();
                                    // Strictly newer only: equal versions, or a server ahead of
                                    // the manifest, give no toast. Version compares part by part,
                                    // so 2.10.0 is newer than 2.9.5.
                                    if (versionFromManifestXML > ServerVersion)
                                    {
                                        returnData.NeedsUpdate = true;
                                        returnData.CurrentServerVersion = ServerVersion;
                                        returnData.LatestAvailableVersion = versionFromManifestXML;
                                    }
                                }
                            }
                        }
                        catch (Exception ex)
                        {
                            // Network, parse and server errors inside the worker are logged and
                            // swallowed; the method still returns returnData with NeedsUpdate
                            // false.
                            CurrentClientHelper.ClientAudit.LogException(ex, EventCategory.General);
                        }
                        // Returns the result to the completion delegate whether or not the check
                        // succeeded.
                        return returnData;
                    }), (result) => { 
                        // Completion delegate: nothing is shown unless the worker set NeedsUpdate,
                        // and only then are both version fields filled in.
                        if (result.NeedsUpdate)
                        {
                            ToastNotificationViewModel toastNotification = new ToastNotificationViewModel();
                            toastNotification.NotificationTitle = "Server Updates Available";
                            // Both versions go into the toast text so the administrator can see
                            // how far behind the service is.
                            toastNotification.NotificationText = string.Format("The Infusion Service is currently on version {0}, the latest available version is {1}", result.CurrentServerVersion, result.LatestAvailableVersion);
                            toastNotification.NotificationType = NotificationType.Attention;
                            _uiVisualizerService.Show("Common.ToastNotificationWindow", toastNotification, false);
                        }
                    });
                    // Starts the work and returns; the toast, if any, arrives later.
                    backgroundWorkerManager.RunBackgroundTask();
                }
                catch (Exception ex)
                {
                    // Failures in building or starting the task itself are passed to
                    // ExceptionHelper.CheckExceptionType with the GlobalException type and then
                    // logged; the constructor carries on.
                    ExceptionHelper.CheckExceptionType(ex, typeof(Infusion.CommonUtilities.Exceptions.GlobalException));
                    CurrentClientHelper.ClientAudit.LogException(ex, EventCategory.General);
                }
            }
        }

        /// <summary>
        /// Sets the active workspace.
        /// </summary>
        /// <param name="workspace">The workspace.</param>
        public void SetActiveWorkspace(ViewModelBase workspace)
        {
            // The workspace must implement IViewModelBase: the result of the as-cast is
            // dereferenced on the next line with no null check.
            IViewModelBase vm = workspace as IViewModelBase;

            // When the user prefers data-entry windows as pop-ups, a floating workspace is not
            // selected as a tab, so selection stays on the current tab.
            if (vm.IsFloat && CurrentUserSession.UserPreferenceContext.System_DataEntryWindowsPopup)
                return;

            // Checked in debug builds only; release builds go on and MoveCurrentTo on an item that
            // is not in the view.
            Debug.Assert(Workspaces.Contains(workspace));
            // Same default view that the Workspaces setter stored in WorkspacesCV, so moving its
            // current item switches the visible tab.
            ICollectionView collectionView = CollectionViewSource.GetDefaultView(Workspaces);
            if (collectionView != null)
            {
                //Move to the tab we have created
                collectionView.MoveCurrentTo(workspace);
            }
        }

        /// <summary>
        /// Clears auto opened Tabs
        /// </summary>
        private void ClearAutoOpenedTabs()
        {
            // Each close goes through the workspace's own CloseWorkSpaceCommand, so its CanClose
            // veto and the removal, unregister and dispose steps in OnCloseWorkSpace still apply.
            // OnCloseWorkSpace does not touch this dictionary, so enumerating it here is not
            // disturbed.
            foreach (var viewModel in AutoOpenedWorkSpaces)
            {
                viewModel.Value.CloseWorkSpaceCommand.Execute(true);          
            }
            // Cleared even for entries whose close was vetoed, so a vetoed tab stays open but is
            // no longer tracked as auto-opened.
            AutoOpenedWorkSpaces.Clear();
        } 

        /// <summary>
        /// Gets the last view model.
        /// </summary>
        /// <param name="type">The type.</param>
        /// <returns></returns>
        private ViewModelBase GetLastViewModel(Type type)
        {
            // Result stays null when no workspace of the type is open.
            ViewModelBase vm = null;
            // Walks from the end, so the most recently added workspace of the exact runtime type
            // wins. Subclasses do not match, because GetType is compared with Equals.
            for (int i = Workspaces.Count - 1; i >= 0; i--)
            {
                if (Workspaces[i].GetType().Equals(type))
                {
                    vm = Workspaces[i];
                    break;
                }
            }

            return vm;
        }

        /// <summary>
        /// Window Activated
        /// </summary>
        private void WindowActivated()
        {
            //Close all workspaces apart from work spaces 0
            for (int i = Workspaces.Count - 1; i >= 1; i--)
                Workspaces.RemoveAt(i);

            // Constructing the setup view model works out which setup steps are pending; a
            // Workspaces count of zero means none are.
            InitialSetupViewModel wsp = new InitialSetupViewModel();
            // The setup dialog is shown only when there is something to set up; the non-closable
            // window key means the user must finish it rather than dismiss it.
            if (wsp.Workspaces.Count > 0)
                _uiVisualizerService.ShowDialog("Common.GenericWindowNonClosable", wsp);

            // Selects the home tab after the setup dialog, which is modal, has closed.
            SetActiveWorkspace(Workspaces[0]);
        }

        /// <summary>
        /// Single-instance lookup: returns the first open workspace whose runtime type is exactly
        /// T, or null. Callers treat a non-null result as already open and activate it instead of
        /// creating another.
        /// </summary>
        private ViewModelBase IsNewWorkSpaceItemAllowed<T>()
        {
            foreach (var workspace in Workspaces)
            {
                // Exact type match; a subclass of T would not be found.
                if (workspace.GetType().Equals(typeof(T)))
                {
                    return workspace;
                }
            }
            return null;
        }

        /// <summary>
        /// Handle workspaces changed event by (un)subscribing to
        /// workspace property changed event.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The <see cref="System.Collections.Specialized.NotifyCollectionChangedEventArgs"/> instance containing the event data.</param>
        void OnWorkspacesChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            // Only additions are handled; NewItems is null for a Reset and for pure removals, and
            // the check guards against that.
            if (e.NewItems != null && e.NewItems.Count != 0)
                foreach (ViewModelBase workspace in e.NewItems)
                    workspace.CloseWorkSpace += EventHandlerUtils.MakeWeak<EventArgs>(OnCloseWorkSpace, eh => workspace.CloseWorkSpace -= eh);

        }

        /// <summary>
        /// Check if the client is out of date
        /// </summary>
        private void CheckClientUpdates()
        {
            // The update check is written to the audit log before the updater starts, so it is
            // recorded even if the updater fails to start.
            CurrentClientHelper.ClientAudit.LogEvent(EventLogEntryTypeInfusion.AuditSuccess, EventCategory.General, "Client Update Check", string.Empty);
            
            //open up the auto update manager an update now
            string updaterUrl = (CommonFunctions.GetAutoUpdaterUrl(Environment.CommandLine, true) ?? string.Empty).Replace("\"", string.Empty);
            // Quotes are stripped from the URL and the whole URL is wrapped in quotes again, so a
            // URL that arrived already quoted is not double-quoted, and a URL with spaces stays
            // one argument. A null URL becomes an empty quoted argument.
            Process UpdateProcess = Process.Start(GlobalFunctions.GetUpdaterPath("InfusionClientUpdater"), "/checknow -url \"" + updaterUrl + "\"");
            // WaitForExit runs on the calling thread, so when this is reached from a Mediator sink
            // on the UI thread the window does not respond until the updater closes.
            UpdateProcess.WaitForExit();
            // Close releases the Process object's handle; the updater itself has already exited.
            UpdateProcess.Close();
        }

        /// <summary>
        /// Start Email Schedule Timer
        /// </summary>
        private void StartEmailScheduleTimer()
        {
            // Five minutes between email queue runs; the session reactivation sink restarts this
            // countdown.
            _emailScheduleTimer.Interval = TimeSpan.FromMinutes(5);
            _emailScheduleTimer.Tick += _emailScheduleTimer_Tick;
            _emailScheduleTimer.Start();
        }

        /// <summary>
        /// On Tick 
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void _emailScheduleTimer_Tick(object sender, EventArgs e)
        {
            // Each tick runs the check synchronously on the UI thread.
            EmailScheduleCheck();
        }    

        /// <summary>
        /// Check the Email Schedule
        /// </summary>
        private void EmailScheduleCheck()
        {
           //acquire the lock, process the Email Queue, then release the lock
           if (CurrentClientHelper.ClientAudit.AcquireLockByType1("EMAILSCHEDULETIMER", "EMAILSCHEDULETIMER", true))
           {

                // The lock is released only on this path, where it was acquired; the finally block
                // makes sure it is released even if sending an email throws.
                try
                {
                    this.ExecuteEmailSchedule();
                }
                finally
                {
                    // Released under the same name pair used to acquire it.
                    CurrentClientHelper.ClientAudit.ReleaseLockByType1("EMAILSCHEDULETIMER", "EMAILSCHEDULETIMER");
                }

           }      
        }
        
        /// <summary>
        /// Execute Email Schedule
        /// </summary>
        private void ExecuteEmailSchedule()
        {
            // The settings are re-read from the server on every run, so a change to the auto-send
            // setting applies at the next tick without a restart.
            DOApplicationSettingContext appContext = CurrentClientHelper.ClientSecurity.GetApplicationSettingsContext();

            // Email_AutoSend is compared with true explicitly; any other value leaves the queue
            // untouched.
            if (appContext.Email_AutoSend == true)
            {
                List<DOEmail> emailQueue = CurrentClientHelper.ClientCommon.GetQueuedEmails();
                // A null or empty queue means there is nothing to do.
                if (emailQueue != null && emailQueue.Count > 0)
                {
                    foreach (DOEmail email in emailQueue)
                    {
                        // Emails not flagged IsAutoSend stay queued for manual handling. Each send
                        // is a separate server call, and an exception on one email stops the rest
                        // of this run.
                        if (email.IsAutoSend)
                            CurrentClientHelper.ClientCommon.SendQueuedEmail(email);
                    }
                }
            }
        }
                
        #endregion

        #region Messages

        /// <summary>
        /// Handle the "Common.ClearAutoOpenedTabsMessage " message.
        /// </summary>
        /// <param name="dummy">The dummy.</param>
        [MediatorMessageSink("Common.ClearAutoOpenedTabsMessage ")]
        private void ClearAutoOpenedTabsMessageSink(bool dummy)
        {
            // The sink is registered under a name that ends in a space, and Mediator matches names
            // exactly, so senders must use that same string, trailing space included.
            ClearAutoOpenedTabs();
        }

        /// <summary>
        /// Handle the "Common.SelectEntityViewMessage" message.
        /// </summary>
        /// <param name="values">An array of (Cinch.ViewMode viewMode, LookupGridType entityType, ...).</param>
        [MediatorMessageSink("Common.SelectEntityViewMessage")]
        private void SelectEntityViewMessageSink(object[] values)
        {
            // Any failure, including a bad cast of the values array, is caught below and reported
            // instead of escaping the Mediator call.
            try
            {
                SelectEntityViewModel vm = new SelectEntityViewModel();
                // The whole array is passed on, so the dialog can read any extra entries after the
                // first two.
                vm.Parameters = values;
                // Precondition: values[0] is a ViewMode and values[1] a LookupGridType; a missing
                // entry or wrong type throws into the catch below.
                vm.CurrentViewMode = (ViewMode)values[0];
                vm.EntityType = (LookupGridType)values[1];
                _uiVisualizerService.ShowDialog("Common.GenericWindow", vm);
            }
            catch (Exception ex)
            {
                // Errors go through ExceptionHelper.CheckExceptionType, then the audit log, then a
                // message box that includes the stack trace.
                ExceptionHelper.CheckExceptionType(ex, typeof(Infusion.CommonUtilities.Exceptions.GlobalException));
                CurrentClientHelper.ClientAudit.LogException(ex, EventCategory.General);
                _messageBoxService.ShowError("There was a problem displaying the selected window" + Environment.NewLine + ex.StackTrace);
            }
        }

        /// <summary>
        /// Handle the "Common.AboutMessage" message.
        /// </summary>
        /// <param name="dummy">The dummy.</param>
        [MediatorMessageSink("Common.AboutMessage")]
        private void DisplayAboutViewMessageSink(bool dummy)
        {
             try
             {
                // WaitCursor is disposed after the modal dialog closes, so the busy cursor covers
                // the About view's construction.
                using (new WaitCursor())
                {
                    AboutViewModel vm = new AboutViewModel();
                    _uiVisualizerService.ShowDialog("Common.GenericWindow", vm);
                }
             }
             catch (Exception ex)
             {
                 ExceptionHelper.CheckExceptionType(ex, typeof(Infusion.CommonUtilities.Exceptions.GlobalException));
                 CurrentClientHelper.ClientAudit.LogException(ex, EventCategory.General);
             }
        }

         /// <summary>
         /// Handle the "Common.OpenDocumentMessage" message.
         /// </summary>
         /// <param name="document">The document.</param>
         [MediatorMessageSink("Common.OpenDocumentMessage")]
         private void OpenDocumentMessageSink(DOResource document)
         {
             // A null document is ignored without a message.
             if (document != null)
             {
                 ResourceManagerType resourceType;
                 using (new WaitCursor())
                 {
                     // The resource manager type is stored as a string application setting and
                     // converted to the enum on each call, under a wait cursor because it is a
                     // server round trip.
                     resourceType = (ResourceManagerType)(ObjectValueTypeConverter.GetObjectFromString(CurrentClientHelper.ClientSecurity.GetApplicationSetting("System.ResourceType").Value, typeof(ResourceManagerType)));
                 }
                 // Only the Local type is handled; any other resource type falls through the
                 // switch and nothing opens.
                 switch (resourceType)
                 {
                     case ResourceManagerType.Local:
                         {
                             // For local storage the document's file location is handed to
                             // ResourceManagementHelper.RunProcess.
                             ResourceManagementHelper.RunProcess(document.FileLocation);
                         }
                         break;
                 }
             }
         }

        /// <summary>
        /// Handle the "Common.CustomFieldLookupValueMessage" message.
        /// </summary>
        /// <param name="customField">The custom field.</param>
        [MediatorMessageSink("Common.CustomFieldLookupValueMessage")]
        private void ManageCustomFieldLookupValueMessageSink(DOCustomField customField)
        {
            // Shows the lookup-value editor for the given custom field as a modal dialog; the
            // field object is handed over as is.
            using (new WaitCursor())
            {
                // The field passed in the message becomes the dialog's CustomField; a null field
                // is passed through without a check.
                ManageCustomFieldLookupViewModel vm = new ManageCustomFieldLookupViewModel();
                vm.CustomField = customField;
                _uiVisualizerService.ShowDialog("Common.GenericWindow", vm);
            }
        }

        #region Security
        /// <summary>
        /// Handle the "Security.ReLoginMessage" message.
        /// </summary>
        /// <param name="dummy">The dummy.</param>
        [MediatorMessageSink("Security.ReLoginMessage")]
        void ReLoginMessageSink(bool dummy)
        {
            // A second relogin request while the dialog is already open is dropped, because
            // ShowDialog below is modal and the flag is still set.
            if (sessionExpired)
                return;

            sessionExpired = true;
            ReloginViewModel svm = new ReloginViewModel();
            // Blocks until the relogin dialog closes; the nullable result carries the user's
            // choice.
            var isOk = _uiVisualizerService.ShowDialog("Common.GenericWindow", svm);
            // Reset right after the dialog closes, so a later expiry can prompt again.
            sessionExpired = false;
            // Only an explicit false shuts down; a null result, a dialog closed without a result,
            // leaves the application running.
            if (isOk.HasValue && isOk.Value == false)
                Application.Current.Shutdown();
        }
        #endregion

        #region Admin
 
         /// <summary>
         /// Handle the "Admin.UserPreferencesSetupMessage" message.
         /// </summary>
         /// <param name="dummy">The dummy.</param>
         [MediatorMessageSink("Admin.UserPreferencesSetupMessage")]
         void DisplayUserPreferencesSetupMessageSink(bool dummy)
         {
             // The wait cursor covers both construction and the modal dialog lifetime.
             using (new WaitCursor())
             {
                 UserPreferencesSetupViewModel vm = new UserPreferencesSetupViewModel();
                 // Marked closeable even though it is shown as a dialog rather than added to the
                 // tab strip.
                 vm.IsCloseable = true;
                 _uiVisualizerService.ShowDialog("Common.GenericWindow", vm);
             }
         }

         /// <summary>
         /// Handle the "Staff.SetupMessage" message.
         /// </summary>
         /// <param name="dummy">The dummy.</param>
         [MediatorMessageSink("Staff.SetupMessage")]
         void DisplayStaffSetupMessageSink(bool dummy)
         {
                 StaffSetupViewModel vm = null;
                 bool? result;
                 using (new WaitCursor())
                 {
                     vm = new StaffSetupViewModel();
                     // The base-class CurrentApplicationSettingContext is set to null before the
                     // dialog's context is put into edit mode; AppSettingsChangedMessageSink
                     // performs the same reset.
                     CurrentApplicationSettingContext = null;
                     // BeginEdit snapshots the settings so that the cancel path below can restore
                     // them.
                     vm.CurrentApplicationSettingContext.BeginEdit();
                     result = _uiVisualizerService.ShowDialog("Common.GenericWindow", vm);
                 }
                 // Only an explicit true commits; false or null, the dialog closed without a
                 // result, cancel the edit.
                 if (result.HasValue && result.Value == true)
                 {
                     vm.CurrentApplicationSettingContext.EndEdit();
                 }
                 else
                 {
                     vm.CurrentApplicationSettingContext.CancelEdit();
                 }
         }

         /// <summary>
         /// Handle the "Products.SetupMessage" message.
         /// </summary>
         /// <param name="dummy">The dummy.</param>
         [MediatorMessageSink("Products.SetupMessage")]
         void DisplayProductSetupMessageSink(bool dummy)
         {
                 ProductSetupViewModel vm;
                 bool? result;
                 using (new WaitCursor())
                 {
                     vm = new ProductSetupViewModel();
                     // BeginEdit is called before the dialog so that CancelEdit can restore the
                     // pre-dialog values.
                     vm.BeginEdit();
                     result = _uiVisualizerService.ShowDialog("Common.GenericWindow", vm);
                 }
                 if (result.HasValue && result.Value == true)
                 {
                     vm.EndEdit();
                     // CloseActivePopUpCommand is told whether the dialog was confirmed: true
                     // after a commit, false after a cancel.
                     CloseActivePopUpCommand.Execute(true);
                 }
                 else
                 {
                     vm.CancelEdit();
                     CloseActivePopUpCommand.Execute(false);
                 }
         }
        /// <summary>
        /// Handle the "Admin.LicenceManagementMessage" message.
        /// </summary>
        /// <param name="dummy">The dummy.</param>
         [MediatorMessageSink("Admin.LicenceManagementMessage")]
         void LicenceManagementMessageSink(bool dummy)
         {
                 using (new WaitCursor())
                 {
                     // Single-instance: an open licence tab is simply reselected.
                     var wsp = IsNewWorkSpaceItemAllowed<LicenceManagementViewModel>();

                     if (wsp != null)
                     {
                         SetActiveWorkspace(wsp);
                     }
                     else
                     {
                         LicenceManagementViewModel vm = new LicenceManagementViewModel();

                         // The licence is fetched fresh here rather than read from the cached
                         // Licence property.
                         DOLicence licence = CurrentClientHelper.ClientSecurity.GetLicence();

                         // With no licence returned from the server nothing is shown.
                         if (licence != null)
                         {
                             vm.CurrentLicence = licence;

                             var currentDbName = CurrentClientHelper.ClientAdmin.GetCurrentDatabaseName();

                             //IF its a demo licence and a live database display the register licence screen                  
                             if (licence.IsDemo && currentDbName != "Data0000" && currentDbName != "InfusionCompany0000")
                             {
                                 // Yes runs the register command, so the user enters a key; No
                                 // runs the request command.
                                 var response = _messageBoxService.ShowYesNo("Do you have a product registration key?", CustomDialogIcons.Question);
                                 if (response == CustomDialogResults.Yes)
                                     vm.LicenceRegisterCommand.Execute(true);
                                 else
                                     vm.RequestLicenceCommand.Execute(true);
                             }
                             else
                             {
                                 // Any non-demo licence, or a demo licence on one of the listed
                                 // databases, shows the normal management tab.
                                 vm.IsCloseable = true;
                                 Workspaces.Add(vm);
                                 SetActiveWorkspace(vm);
                             }

                         }
                     }
                 }
         }

        /// <summary>
        /// Handle the "Admin.UserManagementMessage" message.
        /// </summary>
        /// <param name="dummy">The dummy.</param>
         [MediatorMessageSink("Admin.UserManagementMessage")]
         void DisplayUserManagementMessageSink(bool dummy)
         {
                using (new WaitCursor())
                {
                    // Standard single-instance tab pattern: reselect an open user management tab
                    // or add a new closeable one.
                    var wsp = IsNewWorkSpaceItemAllowed<UserManagementViewModel>();

                    if (wsp != null)
                    {
                        SetActiveWorkspace(wsp);
                    }
                    else
                    {
                        // The constructor flag is passed as false for the tab opened from this
                        // message.
                        UserManagementViewModel vm = new UserManagementViewModel(false);
                        vm.IsCloseable = true;
                        Workspaces.Add(vm);
                        SetActiveWorkspace(vm);
                    }
                }
         }

        /// <summary>
        /// Restart the session and email schedule timers whenever the user interacts with the application
        /// </summary>
        /// <param name="dummy">The dummy.</param>
        [MediatorMessageSink("Common.SessionReactivated")]
        private void SessionReactivatedMessageSink(bool dummy)
        {
            // Stop followed by Start resets a DispatcherTimer's countdown. For example, a
            // reactivation 89 minutes in pushes the next session check to 90 minutes after it
            // rather than 1 minute.
            this._sessionActiveTimer.Stop();
            this._sessionActiveTimer.Start();
            // The email timer is reset as well, so queued automatic emails go out five minutes
            // after the last reactivation rather than on a fixed schedule.
            this._emailScheduleTimer.Stop();
            this._emailScheduleTimer.Start();
        }

        #endregion
 
        #region Common

        /// <summary>
        /// Handle the links message.
        /// </summary>
        /// <param name="dummy">The dummy.</param>
         [MediatorMessageSink("Common.Links")]
         private void LinksMediatorMessageSink(bool dummy)
         {
             // No single-instance check: each message adds another links view.
             LinksViewModel LinksVM = new LinksViewModel();
             LinksVM.IsCloseable = true;
             // Marked floating, so SetActiveWorkspace leaves the current tab selected when the
             // user prefers pop-up data-entry windows.
             LinksVM.IsFloat = true;
             Workspaces.Add(LinksVM);
             SetActiveWorkspace(LinksVM);
         }

         /// <summary>
         /// Builds a human-readable record-lock message. It names the locking staff member, or else
         /// the user, or else says the user is unknown, and uses different wording for some lock
         /// types.
         /// </summary>
         [MediatorMessageSink("Common.RecordLocked")]
         private void RecordLockedMessageSink(DORecordLockInfo info)
         {
                 //initialise the strings                
                 string message = string.Format("This record is currently locked");
                 // Filled below with who holds the lock and since when. The time uses the
                 // day/month/year format with a 12-hour clock and AM/PM marker.
                 string customMessage = string.Empty;

                 //get the details of who's locking the record
                 DOStaffMember lockedStaffMember = CurrentClientHelper.ClientStaff.GetStaffMemberByUserIDLite(info.RecordLockException.UserID);

                 //format the custom message                
                 if (lockedStaffMember != null)
                     customMessage = string.Format("by {0} ({1}) since {2}", lockedStaffMember.FullName, lockedStaffMember.User.Username, info.RecordLockException.OwnerSince.ToString("dd/MM/yyyy h:mm tt"));
                 else
                 {
                     // Fallback when the locking user has no staff record: the bare user account
                     // supplies the username.
                     DOUser lockedUser = CurrentClientHelper.ClientSecurity.GetUser(info.RecordLockException.UserID);
                     // If neither lookup finds anything, the message still gives the lock time and
                     // says the user is unknown.
                     if (lockedUser != null)
                         customMessage = string.Format("by {0} since {1}", lockedUser.Username, info.RecordLockException.OwnerSince.ToString("dd/MM/yyyy h:mm tt"));
                     else
                         customMessage = string.Format(", since {0} - user is unknown", info.RecordLockException.OwnerSince.ToString("dd/MM/yyyy h:mm tt"));
                 }

                 //display the message based on the record type
                 switch (info.RecordLockType)
                 {
                     case RecordLockingType.CashbookAccount:
                         // Bank accounts get a specific explanation that the user has to wait
                         // until the other person has finished.
                         _messageBoxService.ShowInformation(string.Format("The selected bank account is currently being used {0}. You will need to wait until they have finished before you can use the account.", customMessage));
                         break;
                     case RecordLockingType.UserDefined:
                         // User-defined locks supply their own lead-in text, which is trimmed and
                         // followed by the owner detail.
                         _messageBoxService.ShowInformation(string.Format("{0} {1}.", info.CustomMessage.Trim(), customMessage));
                         break;
                     case RecordLockingType.Staff:
                     // Staff and any unlisted lock type use the generic locked message plus the
                     // owner detail.
                     default:
                         _messageBoxService.ShowInformation(string.Format("{0} {1}.", message.Trim(), customMessage));
                         break;
                 }
         }
        #endregion
       
        #region Staff
         /// <summary>
         /// Handle the "Staff.SearchMessage" message.
         /// </summary>
         /// <param name="openNewView">if set to <c>true</c> [open new view].</param>
         [MediatorMessageSink("Staff.SearchMessage")]
         void StaffSearchMessage(bool openNewView)
         {
                 using (new WaitCursor())
                 {
                     var wsp = IsNewWorkSpaceItemAllowed<SearchStaffViewModel>();

                     // The as-cast turns an absent tab into null, which the next check uses to
                     // decide whether to create one.
                     SearchStaffViewModel vm = wsp as SearchStaffViewModel;

                     if (vm == null)
                     {
                         vm = new SearchStaffViewModel();
                         vm.IsCloseable = true;
                         Workspaces.Add(vm);
                     }

                     // Keyed by type name, so a second auto-open of the same search overwrites the
                     // entry rather than adding one.
                     if (!openNewView)
                         AutoOpenedWorkSpaces[vm.GetType().Name] = vm;

                     SetActiveWorkspace(vm);
                 }
         }
         
           /// <summary>
           /// Add a new staff member
           /// </summary>
           /// <param name="dummy"></param>
         [MediatorMessageSink("Staff.AddMessage")]
         void AddStaffMessageSink(bool dummy)
         {
             // Without the add role the message is ignored; with it, the server creates a new
             // staff member that is opened in add mode.
             if (CurrentUserSession.HasRoleStaff_Manage_Add)
                 DisplayStaffManage(ViewMode.AddView, CurrentClientHelper.ClientStaff.CreateStaffMember());
         }

         /// <summary>
         /// Edit an existing staff member
         /// </summary>
         /// <param name="staffMember"></param>
         [MediatorMessageSink("Staff.EditMessage")]
        void EditStaffMessage(DOStaffMember staffMember)
        {
            // Without the modify role the message is ignored and no lock is taken.
            if (CurrentUserSession.HasRoleStaff_Manage_Modify)
                DisplayStaffManage(ViewMode.EditView, staffMember);
        }

         /// <summary>
         /// View an existing staff member
         /// </summary>
         /// <param name="staffMember"></param>
        [MediatorMessageSink("Staff.ViewMessage")]
        void ViewStaffMessage(DOStaffMember staffMember)
        {
            // Without the enquire role the message is ignored.
            if(CurrentUserSession.HasRoleStaff_Manage_Enquire)
                DisplayStaffManage(ViewMode.EnquireView, staffMember);
        }
       
        /// <summary>
        /// Display Staff Manage View
        /// </summary>
        /// <param name="viewMode"></param>
        /// <param name="currentStaffMember"></param>
        private void DisplayStaffManage(ViewMode viewMode, DOStaffMember currentStaffMember)
        {
            // Becomes true only when a mode has fully prepared the staff member; otherwise no tab
            // is added.
            bool StaffCreated = false;
            using (new WaitCursor())
            {
                // A null staff member is ignored, which also covers a failed CreateStaffMember in
                // the add path.
                if (currentStaffMember != null)
                {
                    // Only one staff editor at a time: if one is open, it is selected whatever
                    // member or mode was asked for.
                    var wsp = IsNewWorkSpaceItemAllowed<AddEditStaffViewModel>();

                    if (wsp != null)
                    {
                        SetActiveWorkspace(wsp);
                    }
                    else
                    {
                        AddEditStaffViewModel vm = new AddEditStaffViewModel();
                        // Gives the editor a reference back to this shell view model.
                        vm.MainVM = this;

                        switch (viewMode)
                        {
                            case ViewMode.EditView:
                                //lock the staff member for editing
                                try
                                {
                                    // The lock key is the staff member's full type name plus staff
                                    // code. A false return leaves StaffCreated false, so nothing
                                    // opens and no message is shown.
                                    if (CurrentClientHelper.ClientAudit.AcquireLockByType2(typeof(DOStaffMember).FullName, currentStaffMember.StaffCode, false, true))
                                    {
                                        // Reloaded by ID after the lock is held, so the editor
                                        // starts from the current server copy rather than the
                                        // possibly stale object in the message.
                                        currentStaffMember = CurrentClientHelper.ClientStaff.GetStaffMember(currentStaffMember.StaffMemberID);
                                        // Tells other colleagues that a staff member is now being
                                        // edited.
                                        Mediator.Instance.NotifyColleagues("Staff.EditingMessage", true);
                                        StaffCreated = true;
                                    }
                                }
                                catch (Exceptions.RecordLockException ex)
                                {
                                    // The lock exception is wrapped with the Staff lock type and
                                    // sent to RecordLockedMessageSink, which shows who holds the
                                    // lock.
                                    Mediator.Instance.NotifyColleagues("Common.RecordLocked", new DORecordLockInfo(ex, RecordLockingType.Staff));
                                }
                                break;

                            case ViewMode.AddView:
                            case ViewMode.EnquireView:

                                //In add mode check if the current user has a staff person already open && in edit mode. 
                                //we can't allow this type of behaviour
                                vm.CanEditStaff = true;
                                foreach (var workspace in Workspaces)
                                {
                                    if (workspace.GetType().Equals(typeof(AddEditStaffViewModel)))
                                    {
                                        // An editor in edit view means a record lock is held, so
                                        // the new view is opened without edit rights.
                                        if (((AddEditStaffViewModel)workspace).CurrentViewMode == ViewMode.EditView)
                                        {
                                            vm.CanEditStaff = false;
                                            break;
                                        }
                                    }
                                }
                                // Add and enquire need no lock, so they always open.
                                StaffCreated = true;
                                break;
                        }

                        if (StaffCreated)
                        {
                            vm.IsCloseable = true;
                            //Associate the current entity with the vm
                            vm.CurrentStaff = currentStaffMember;
                            // The requested mode is applied last, after the entity is attached.
                            vm.CurrentViewMode = viewMode;
                            Workspaces.Add(vm);
                            SetActiveWorkspace(vm);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Duplicate StaffMember
        /// </summary>
        /// <param name="staffMemberID">staffMemberID</param>
         [MediatorMessageSink("Staff.DuplicateMessage")]
         void DuplicateStaffMemberMessageSink(int staffMemberID)
         {
             // Without the duplicate role the message is ignored.
             if (CurrentUserSession.HasRoleStaff_Manage_Duplicate)
             {
                 try
                 {
                     DOStaffMember staffMember;
                     using (new WaitCursor())
                     {
                         // The server performs the duplication; a null result means nothing to
                         // open.
                         staffMember = CurrentClientHelper.ClientStaff.DuplicateStaffMemberByID(staffMemberID, true);

                         if (staffMember != null)
                         {
                             // Single-instance: an open staff editor takes precedence over the new
                             // copy.
                             ViewModelBase wsp = IsNewWorkSpaceItemAllowed<AddEditStaffViewModel>();

                             if (wsp == null)
                             {
                                 AddEditStaffViewModel vm = new AddEditStaffViewModel();
                                 vm.IsCloseable = true;
                                 vm.CurrentStaff = staffMember;
                                 // The copy is opened in add mode so that saving it creates a new
                                 // record.
                                 vm.CurrentViewMode = ViewMode.AddView;
                                 Workspaces.Add(vm);
                                 SetActiveWorkspace(vm);
                             }
                             else
                             {
                                 SetActiveWorkspace(wsp);
                             }
                         }
                     }
                 }
                 catch (Exception ex)
                 {
                     // Any failure is classified by ExceptionHelper, logged, and shown with its
                     // stack trace.
                     ExceptionHelper.CheckExceptionType(ex, typeof(Infusion.CommonUtilities.Exceptions.GlobalException));
                     CurrentClientHelper.ClientAudit.LogException(ex, EventCategory.General);
                     _messageBoxService.ShowError("There was a problem duplicating staffmember." + Environment.NewLine + ex.StackTrace);
                 }
             }
         }

         /// <summary>
         /// After a staff save, refreshes the staff grid and the user list. The grid refresh is
         /// sent synchronously; the user refresh is queued through NotifyColleaguesAsync.
         /// </summary>
         [MediatorMessageSink("Staff.StaffMemberSaved")]
         void StaffMemberSavedMessageSink(bool dummy)
         {
             //refresh the staff grid and the users
             Mediator.Instance.NotifyColleagues("Staff.RefreshStaffGrid", true);

             // Sent asynchronously, so the user refresh may run after this sink returns.
             Mediator.Instance.NotifyColleaguesAsync ("Security.RefreshUsersMessage", true);
         }
        #endregion

        #region Report

        /// <summary>
        /// Handle the "Report.LoadReportParameterViewMessage" message.
        /// </summary>
        /// <param name="report">The report.</param>
         [MediatorMessageSink("Report.LoadReportParameterViewMessage")]
         void LoadReportParameterViewMessageSink(DOReport report)
         {
             using (new WaitCursor())
             {
                 ICollectionView viewCV = null;

                 //Check there are no other workspaces of the same type open
                 IsNewWorkSpaceItemAllowed<ReportViewModel>();

                 // Report tabs are unique per report type, not per report, so the search matches
                 // on ReportType.
                 foreach (var workspace in Workspaces)
                 {
                     if (workspace.GetType().Equals(typeof(ReportViewModel)))
                     {
                         if (((ReportViewModel)workspace).ReportType == report.ReportType)
                         {
                             // The tab's default report view is fetched so that moving its current
                             // item changes the selected report.
                             viewCV = CollectionViewSource.GetDefaultView(((ReportViewModel)workspace).Reports);
                             var reports = ((ReportViewModel)workspace).Reports;
                             // The message's report is replaced by the tab's own instance with the
                             // same ID, because MoveCurrentTo needs an object that is in that
                             // collection.
                             report = reports.FirstOrDefault(x => x.ReportID == report.ReportID);

                             if (report != null)
                             {
                                 // Selection and activation happen only when the report is found
                                 // in the tab's list.
                                 viewCV.MoveCurrentTo(report);
                                 SetActiveWorkspace(workspace);
                             }

                             // Returns once a tab of the right type is found, even when the report
                             // is not in it; in that case no tab is activated.
                             return;
                         }
                     }
                 }


                 //Create Report Module
                 ReportViewModel vm = new ReportViewModel(report.ReportType);

                 viewCV = CollectionViewSource.GetDefaultView(vm.Reports);
                 // The new tab's own instance of the report is looked up by ID, again because
                 // MoveCurrentTo needs an item from the collection.
                 var localReport = vm.Reports.FirstOrDefault(x => x.ReportID == report.ReportID);

                 // If the report is not in the list for this type, the new tab is discarded and
                 // nothing opens.
                 if (localReport != null)
                 {
                     viewCV.MoveCurrentTo(localReport);
                     // SelectedReport is set as well as the view's current item, so both the view
                     // and the view model point to the same report.
                     vm.SelectedReport = localReport;
                     vm.IsCloseable = true;
                     Workspaces.Add(vm);
                     SetActiveWorkspace(vm);
                 }
             }
         }

        /// <summary>
        /// Handle the "Report.LoadReportViewMessage" message.
        /// </summary>
        /// <param name="type">The type.</param>
         [MediatorMessageSink("Report.LoadReportViewMessage")]
         void LoadReportViewMessageSink(ReportType type)
         {
             using (new WaitCursor())
             {
                 //Check there are no other workspaces of the same type open
                 IsNewWorkSpaceItemAllowed<ReportViewModel>();

                 // Only one report tab per report type; tabs of other report types stay alongside
                 // it.
                 foreach (var workspace in Workspaces)
                 {
                     if (workspace.GetType().Equals(typeof(ReportViewModel)))
                     {
                         if (((ReportViewModel)workspace).ReportType == type)
                         {
                             SetActiveWorkspace(workspace);
                             return;
                         }
                     }
                 }

                 //Create Report Module
                 ReportViewModel vm = new ReportViewModel(type);
                 vm.IsCloseable = true;
                 Workspaces.Add(vm);
                 SetActiveWorkspace(vm);
             }
         }

        /// <summary>
        /// Handle the "Report.LoadReportViewCustomMessage" message.
        /// </summary>
        /// <param name="parameters">The parameters.</param>
         [MediatorMessageSink("Report.LoadReportViewCustomMessage")]
         void LoadReportViewCustomMessageSink(List<DOReportParameterClient> parameters)
         {
             // SingleOrDefault throws when a name appears more than once and returns null when it
             // is missing, so ReportType and ReportFileName must each appear exactly once; the
             // ReportType value is converted to int and cast to the enum.
             ReportType type = (ReportType)Convert.ToInt32(parameters.SingleOrDefault(x => x.Name == "ReportType").Value);
             string reportFileName = parameters.SingleOrDefault(x => x.Name == "ReportFileName").Value;

             using (new WaitCursor())
             {
                 ICollectionView viewCV = null;

                 //Check there are no other workspaces of the same type open
                 IsNewWorkSpaceItemAllowed<ReportViewModel>();

                 // If a tab of this report type is already open it is selected as is; its
                 // parameters are not touched.
                 foreach (var workspace in Workspaces)
                 {
                     if (workspace.GetType().Equals(typeof(ReportViewModel)))
                     {
                         if (((ReportViewModel)workspace).ReportType == type)
                         {
                             SetActiveWorkspace(workspace);
                             return;
                         }
                     }
                 }

                 ReportViewModel vm = new ReportViewModel(type);
                 // The new tab's list is cut down to reports with the requested file name.
                 vm.Reports = new ObservableCollectionWrapper<DOReport>(vm.Reports.Where(x => x.FileName == reportFileName).ToList());

                 //Select default report
                 viewCV = CollectionViewSource.GetDefaultView(vm.Reports);
                 // A report is selected only when exactly one matches: none gives null, and more
                 // than one makes SingleOrDefault throw.
                 var report = vm.Reports.SingleOrDefault();

                 // With no match no tab is added.
                 if (report != null)
                 {
                     viewCV.MoveCurrentTo(report);
                     vm.SelectedReport = report;

                     //Get the Parameters from the List
                     foreach (var parameter in parameters)
                     {
                         // Message parameters are matched to report parameters by Code equal to
                         // Name; entries without a match, such as ReportType and ReportFileName,
                         // are skipped.
                         var moduleParameter = vm.ReportParameterVM.Parameters.FirstOrDefault(x => x.Code == parameter.Name);
                         //need to set the hidden flag if we are passing in a parameter via messaging
                         if (moduleParameter != null)
                         {
                             // The value is copied as is.
                             moduleParameter.Value = parameter.Value;
                             if (parameter.IsHidden)
                             {
                                 // Parameters flagged hidden in the message get Sequence 99999,
                                 // the same value this file gives every parameter it fills
                                 // programmatically.
                                 moduleParameter.Sequence = 99999;
                             }

                             //Only set the boolean value for hidden boolean parameters
                             if (moduleParameter.ParameterType == ReportParameterType.Hidden && moduleParameter.DataType == ReportDataType.Bool)
                             {
                                 moduleParameter.BooleanValue = Convert.ToBoolean(parameter.Value);
                             }
                         }
                     }

                     //override the report title
                     var titleParamter = parameters.SingleOrDefault(x => x.Name == "Title");
                     // The report's default title is used unless the message supplies a non-blank
                     // Title.
                     string strTitle = vm.ReportParameterVM.CurrentReport.DefaultTitle;

                     if (titleParamter != null && !String.IsNullOrWhiteSpace(titleParamter.Value))
                     {
                         strTitle = titleParamter.Value;
                     }

                     // The chosen title is written into the user report detail, overriding the
                     // default.
                     vm.ReportParameterVM.CurrentReport.UserReportDetail.Title = strTitle ;

                     vm.IsCloseable = true;
                     Workspaces.Add(vm);
                     SetActiveWorkspace(vm);
                 }
             }
         }

        /// <summary>
        /// Handle the "Report.ReprintReportMessage" message.
        /// </summary>
        /// <param name="reprintReport">The reprint report.</param>
         [MediatorMessageSink("Report.ReprintReportMessage")]
         void ReprintReportMessageSink(DOFinReprintReport reprintReport)
         {
             using (new WaitCursor())
             {
                 //Check there are no other workspaces of the same type open
                 IsNewWorkSpaceItemAllowed<ReportViewModel>();

                 foreach (var workspace in Workspaces)
                 {
                     if (workspace.GetType().Equals(typeof(ReportViewModel)))
                     {
                         // Only reprint tabs qualify for reuse: ReprintReport trims a tab's list
                         // to one report, so a tab of the right type with exactly one report whose
                         // ID matches is the same reprint. An ordinary report tab of the same type
                         // is not reused.
                         if (((ReportViewModel)workspace).ReportType == reprintReport.Type && ((ReportViewModel)workspace).Reports.Count == 1)
                         {
                             var reports = ((ReportViewModel)workspace).Reports;
                             if (reports.Any(x => x.ReportID == reprintReport.ReportID))
                             {
                                 SetActiveWorkspace(workspace);
                                 return;
                             }
                         }                        
                     }
                 }

                 //Create Report Module
                 ReportViewModel vm = new ReportViewModel(reprintReport.Type);
                 // ReprintReport trims the list to this report and fills its hidden parameters
                 // before the tab is shown.
                 ReprintReport(reprintReport, vm);

                 vm.IsCloseable = true;
                 Workspaces.Add(vm);
                 SetActiveWorkspace(vm);
             }
         }

         /// <summary>
         /// Reprint report
         /// </summary>
         /// <param name="reprintReport">reprint report object</param>
         /// <param name="reportViewModel">report view model</param>
         void ReprintReport(DOFinReprintReport reprintReport, ReportViewModel reportViewModel)
         {
             //Add report to collection
             reportViewModel.Reports = new ObservableCollectionWrapper<DOReport>(reportViewModel.Reports.Where(x => x.ReportID == reprintReport.ReportID).ToList());

             //Select default report
             ICollectionView reportsView = CollectionViewSource.GetDefaultView(reportViewModel.Reports);
             // Null when no report has the ID; then nothing below runs except the
             // parameter-editing flag.
             var report = reportViewModel.Reports.SingleOrDefault();

             //Disable parameter editing functions for first prints and reprints
             reportViewModel.ReportParameterVM.DisableParameterFunctions = reprintReport.IsFirstPrint || reprintReport.IsReprint;

             if (report != null)
             {
                 // The view's current item and SelectedReport are both set, so the view and the
                 // view model agree.
                 reportsView.MoveCurrentTo(report);

                 // Starts from the report's default title; some cases below replace it.
                 string title = report.DefaultTitle;
                 reportViewModel.SelectedReport = report;

                 //ensure that the file name matches the select report                        
                 switch (report.FileName)
                 {
                     case "Cashbook.BankRec":
                         DOReportParameter endingBalanceParameter = CurrentClientHelper.ClientCommon.CreateReportParameter();
                         // The opening balance is rounded to two decimals before becoming a
                         // string; for example 1234.567 gives "1234.57".
                         endingBalanceParameter.Value = System.Math.Round(reprintReport.Openbal, 2).ToString();
                         endingBalanceParameter.Code = "OpeningBal";
                         endingBalanceParameter.Sequence = 99999;
                         endingBalanceParameter.DataType = ReportDataType.String;
                         endingBalanceParameter.ParameterType = ReportParameterType.Hidden;
                         reportViewModel.ReportParameterVM.CurrentReport.Parameters.Add(endingBalanceParameter);

                         // A hidden IsFirstPrint parameter is added so the report can tell a first
                         // print from a later one.
                         DOReportParameter isFirstPrintParameter = CurrentClientHelper.ClientCommon.CreateReportParameter();
                         isFirstPrintParameter.Value = reprintReport.IsFirstPrint;
                         isFirstPrintParameter.Code = "IsFirstPrint";
                         isFirstPrintParameter.Sequence = 99999;
                         isFirstPrintParameter.DataType = ReportDataType.Bool;
                         isFirstPrintParameter.ParameterType = ReportParameterType.Hidden;
                         reportViewModel.ReportParameterVM.CurrentReport.Parameters.Add(isFirstPrintParameter);

                         //Hide Running balance & GL balance when reprinting
                         if (reprintReport.IsReprint || !reprintReport.IsFirstPrint)
                         {
                             reportViewModel.ReportParameterVM.CurrentReport.Parameters.SingleOrDefault(x => x.Code == "ShowRunningBalance").Sequence = 99999;
                             reportViewModel.ReportParameterVM.CurrentReport.Parameters.SingleOrDefault(x => x.Code == "ShowGLBalance").Sequence = 99999;
                         }

                         // This loop also reaches the IsFirstPrint and OpeningBal parameters added
                         // just above and sets their typed values from the reprint record.
                         foreach (DOReportParameter param in reportViewModel.ReportParameterVM.CurrentReport.Parameters)
                         {
                             if (param.Code == "IsFirstPrint")
                             {
                                 param.BooleanValue = reprintReport.IsFirstPrint;
                                 param.Sequence = 99999;
                             }

                             if (param.Code == "IsReprint")
                             {
                                 param.BooleanValue = reprintReport.IsReprint;
                                 param.Sequence = 99999;
                             }

                             if (param.Code == "ClosedDate")
                             {
                                 param.DateTimeValue = reprintReport.Date;
                                 param.Sequence = 99999;
                             }
                         
                             if (param.Code == "OpeningBal")
                             {
                                 param.Value = System.Math.Round(reprintReport.Openbal, 2).ToString();
                                 param.Sequence = 99999;
                             }

                             // Bank account is shown as the account and its name, separated by a
                             // colon.
                             if (param.Code == "BankAccount")
                             {
                                 param.Value = string.Format("{0} : {1}", reprintReport.Bankac, reprintReport.Bankname);
                                 param.Sequence = 99999;
                             }
                             if (param.Code == "EndDate")
                             {
                                 // EndDate's single value is copied from its own range end.
                                 param.DateTimeValue = param.DateTimeValueTo;
                                 param.Sequence = 99999;
                             }

                             if (param.Code == "RecAuditNumber")
                             {
                                 param.Value = reprintReport.Audit;
                                 param.Sequence = 99999;
                             }
                         }

                         // Only true reprints get the reprint title; a non-first print keeps the
                         // default.
                         if (reprintReport.IsReprint)
                             title = "Bank Reconciliation Reprint";
                         break;
                     //Tax Reports do not need the IsReprint flag, we just need to pass in the ClosedAuditNum
                     case "Cashbook.TaxDetail":
                     case "Cashbook.TaxSummaryNZ":
                     case "Cashbook.TaxAdjustmentNZ":
                         foreach (DOReportParameter param in reportViewModel.ReportParameterVM.CurrentReport.Parameters)
                         {
                             param.Sequence = 99999;
                             // ClosedAuditNum selects which closed-off tax period the report
                             // shows.
                             if (param.Code == "ClosedAuditNum")
                                 param.Value = reprintReport.Audit.ToString();

                         }

                         // Title taken from the reprint's source, for example "Tax Summary
                         // Reprint".
                         title = string.Format("{0} Reprint", reprintReport.Source);
                         break;

                     // Daily banking gets a hidden IsFirstPrint parameter, and the loop then sets
                     // first-print, reprint and reprint-ID values.
                     case "Financial.DailyBanking":
                         //Add new value for isFirstPrint
                         DOReportParameter newParameter = CurrentClientHelper.ClientCommon.CreateReportParameter();
                         newParameter.Value = reprintReport.IsFirstPrint;
                         newParameter.Code = "IsFirstPrint";
                         newParameter.Sequence = 99999;
                         newParameter.DataType = ReportDataType.Bool;
                         newParameter.ParameterType = ReportParameterType.Hidden;
                         reportViewModel.ReportParameterVM.CurrentReport.Parameters.Add(newParameter);

                         foreach (DOReportParameter param in reportViewModel.ReportParameterVM.CurrentReport.Parameters)
                         {
                             if (param.Code == "IsFirstPrint")
                             {
                                 param.BooleanValue = reprintReport.IsFirstPrint;
                                 param.Sequence = 99999;
                             }

                             if (param.Code == "IsReprint")
                             {
                                 param.BooleanValue = reprintReport.IsReprint;
                                 param.Sequence = 99999;
                             }

                             // ReprintReportID ties the printout to the stored reprint record.
                             if (param.Code == "ReprintReportID")
                                 param.Value = reprintReport.ReprintReportID;

                         }

                         // Only true reprints get the reprint title.
                         if (reprintReport.IsReprint)
                             title = "Daily Banking Reprint";
                         break;

                     //ProcessedImport report print
                     case "Financial.BankImportProcessingAudit":
                         //Set the report title
                         title = report.DefaultTitle;

                         DOReportParameter auditNumberParameter = CurrentClientHelper.ClientCommon.CreateReportParameter();
                         auditNumberParameter.ReportID = report.ReportID;
                         auditNumberParameter.ParameterType = ReportParameterType.Normal;
                         auditNumberParameter.DataType = ReportDataType.String;
                         auditNumberParameter.Code = "AuditNumbers";                         

                         // Comma-separated with no spaces or trailing comma: audits 101, 102 and
                         // 103 give "101,102,103". With no stored details the value is an empty
                         // string.
                         StringBuilder auditNumbers = new StringBuilder();
                         List<DOFinReprintReportTransactionAudit> reprintDetails = CurrentClientHelper.ClientFinancial.GetReprintReportTransactionsByReprintReportID(reprintReport.ReprintReportID);
                         foreach (DOFinReprintReportTransactionAudit reprintDetail in reprintDetails)
                         {
                             if (auditNumbers.Length == 0)
                                 auditNumbers.Append(reprintDetail.ProcessedTranAuditNum.ToString());
                             else
                                 auditNumbers.Append("," + reprintDetail.ProcessedTranAuditNum.ToString());
                         }

                         auditNumberParameter.Value = auditNumbers.ToString();

                         // The bank account parameter carries the account number only, without the
                         // name.
                         DOReportParameter bankAccountParameter1 = CurrentClientHelper.ClientCommon.CreateReportParameter();
                         bankAccountParameter1.ReportID = report.ReportID;
                         bankAccountParameter1.ParameterType = ReportParameterType.Normal;
                         bankAccountParameter1.DataType = ReportDataType.String;
                         bankAccountParameter1.Code = "BankAccount";
                         bankAccountParameter1.Value = reprintReport.Bankac;

                         DOReportParameter reprintReportParameter1 = CurrentClientHelper.ClientCommon.CreateReportParameter();
                         reprintReportParameter1.ReportID = report.ReportID;
                         reprintReportParameter1.ParameterType = ReportParameterType.Normal;
                         reprintReportParameter1.DataType = ReportDataType.Bool;
                         reprintReportParameter1.Code = "ReprintReport"; //should be false
                         // ReprintReport is set to false explicitly for this report.
                         reprintReportParameter1.Value = false;

                         reportViewModel.ReportParameterVM.CurrentReport.Parameters.Add(auditNumberParameter);
                         reportViewModel.ReportParameterVM.CurrentReport.Parameters.Add(bankAccountParameter1);
                         reportViewModel.ReportParameterVM.CurrentReport.Parameters.Add(reprintReportParameter1);

                         break;

                     // Any other report file name throws NotImplementedException;
                     // ReprintReportMessageSink does not catch it, so it reaches the Mediator
                     // caller.
                     default:
                         throw new NotImplementedException("Reprint Report Parameters not set");
                 }

                // The chosen title is applied once, after the switch.
                reportViewModel.ReportParameterVM.CurrentReport.UserReportDetail.Title = title;
             }
         }

        /// <summary>
         /// Handle the "Report.ReprintReportSilentMessage" message.
        /// </summary>
        /// <param name="reprintReport">The reprint report.</param>
         [MediatorMessageSink("Report.ReprintReportSilentMessage")]
         void ReprintReportSilentMessageSink(DOFinReprintReport reprintReport)
         {
             using (new WaitCursor())
             {
                 //Create Report Module
                 ReportViewModel vm = new ReportViewModel(reprintReport.Type);
                 // Same parameter preparation as the tabbed reprint; the view model is never added
                 // to Workspaces, so no close wiring applies.
                 ReprintReport(reprintReport, vm);

                 //Call the report manager function
                 vm.ReportParameterVM.PreviewReportCommand.Execute(true);                 
             }
         }

        /// <summary>
        /// Handle the "Report.LoadLabelScheduleViewMessage" message.
        /// </summary>
        /// <param name="type">The type.</param>
         [MediatorMessageSink("Report.LoadLabelScheduleViewMessage")]
         void LoadLabelScheduleViewMessage(ReportType type)
         {
             using (new WaitCursor())
             {
                 //Check there are no other workspaces of the same type open
                 IsNewWorkSpaceItemAllowed<LabelSchedularViewModel>();

                 // Any open label schedule tab is reused whatever its type.
                 foreach (var workspace in Workspaces)
                 {
                     if (workspace.GetType().Equals(typeof(LabelSchedularViewModel)))
                     {
                         SetActiveWorkspace(workspace);
                         return;
                     }
                 }

                 //Create Report Module
                 LabelSchedularViewModel vm = new LabelSchedularViewModel(type);
                 // The tab gets a fixed display name.
                 vm.DisplayName = "Manage Labels";
                 vm.IsCloseable = true;
                 Workspaces.Add(vm);
                 SetActiveWorkspace(vm);
             }
         }

        /// <summary>
        /// Handle the "Report.LoadLabelParameterViewMessage" message.
        /// </summary>
        /// <param name="fileName">The file name.</param>
         [MediatorMessageSink("Report.LoadLabelParameterViewMessage")]
         void LoadLabelScheduleViewByNameMessageSink(string fileName)
         {
             using (new WaitCursor())
             {
                 ICollectionView viewCV = null;

                 //Check there are no other workspaces of the same type open
                 IsNewWorkSpaceItemAllowed<LabelSchedularViewModel>();
                 DOReport report = null;                
                 foreach (var workspace in Workspaces)
                 {
                     if (workspace.GetType().Equals(typeof(LabelSchedularViewModel)))
                     {
                             viewCV = CollectionViewSource.GetDefaultView(((LabelSchedularViewModel)workspace).Labels);
                             var labels = ((LabelSchedularViewModel)workspace).Labels;
                             // Labels are matched on FileName; the first match is used.
                             report = labels.FirstOrDefault(x => x.FileName == fileName);

                             if (report != null)
                             {
                                 viewCV.MoveCurrentTo(report);
                                 SetActiveWorkspace(workspace);
                             }

                             // Returns after the first label schedule tab, whether or not the
                             // label was found; the tab is activated only on a match.
                             return;
                     }
                 }
             }
         }

        /// <summary>
        /// Handle the "Report.LoadPrintLabelViewMessage" message.
        /// </summary>
        /// <param name="type">The type.</param>
         [MediatorMessageSink("Report.LoadPrintLabelViewMessage")]
         void LoadPrintLabelViewMessage(ReportType type)
         {
             LabelPrintViewModel vm = new LabelPrintViewModel(type);
             vm.IsFullPrintMode = true;
             
             _uiVisualizerService.ShowDialog("Common.GenericWindow", vm);
         }
        #endregion

        #region Fixed Asset

         /// <summary>
         /// Handle the "FixedAsset.AddMessage" message.
         /// </summary>
         /// <param name="dummy">The dummy.</param>
         [MediatorMessageSink("FixedAsset.AddMessage")]
         void AddFixedAssetMessageSink(bool dummy)
         {
             // Without the add role the message is ignored; add mode is given an empty asset code.
             if (CurrentUserSession.HasRoleFixedAssets_Manage_Add)
                 DisplayFixedAssetManage(ViewMode.AddView, string.Empty);
         }

         /// <summary>
         /// Handle the "FixedAsset.EditMessage" message.
         /// </summary>
         /// <param name="assetCode">The asset code.</param>
         [MediatorMessageSink("FixedAsset.EditMessage")]
         void EditFixedAssetMessageMessageSink(string assetCode)
         {
             // Without the modify role the message is ignored and no lock is taken.
             if (CurrentUserSession.HasRoleFixedAssets_Manage_Modify)
                 DisplayFixedAssetManage(ViewMode.EditView, assetCode);
         }

         /// <summary>
         /// Handle the "FixedAsset.ViewMessage" message.
         /// </summary>
         /// <param name="assetCode">The asset code.</param>
         [MediatorMessageSink("FixedAsset.ViewMessage")]
        void ViewFixedAssetMessageMessageSink(string assetCode)
        {
            // Without the enquire role the message is ignored.
            if (CurrentUserSession.HasRoleFixedAssets_Manage_Enquire)
                DisplayFixedAssetManage(ViewMode.EnquireView, assetCode);
        }

         /// <summary>
         /// Handle the "FixedAsset.DuplicateMessage" message.
         /// </summary>
         /// <param name="assetCode">The asset code.</param>
         [MediatorMessageSink("FixedAsset.DuplicateMessage")]
         void DuplicateFixedAssetMessageSink(string assetCode)
         {
             // Without the duplicate role the message is ignored.
             if (CurrentUserSession.HasRoleFixedAssets_Manage_Duplicate)
             {
                 try
                 {
                     DOFixedAsset fixedAsset;
                     using (new WaitCursor())
                     {
                         // The server creates the copy; null means there is nothing to open.
                         fixedAsset = CurrentClientHelper.ClientFixedAsset.DuplicateFixedAssetByAssetCode(assetCode, true);
                         if (fixedAsset != null)
                         {
                             AddEditFixedAssetViewModel vm = new AddEditFixedAssetViewModel();
                             // The copy is flagged as a duplicate before the editor receives it.
                             fixedAsset.IsDuplicate = true;
                             vm.IsCloseable = true;
                             vm.CurrentAsset = fixedAsset;
                             vm.CurrentViewMode = ViewMode.AddView;
                             // There is no single-instance check on this path, so the copy opens
                             // even if an asset editor tab is already open.
                             Workspaces.Add(vm);
                             SetActiveWorkspace(vm);
                         }
                     }
                 }
                 catch (Exception ex)
                 {
                     // Failures are classified by ExceptionHelper, logged, and shown with the
                     // stack trace.
                     ExceptionHelper.CheckExceptionType(ex, typeof(Infusion.CommonUtilities.Exceptions.GlobalException));
                     CurrentClientHelper.ClientAudit.LogException(ex, EventCategory.General);
                     _messageBoxService.ShowError("There was a problem duplicating the Asset." + Environment.NewLine + ex.StackTrace);
                 }
             }
         }
        
        /// <summary>
        /// Display Fixed Asset Manage
        /// </summary>
        /// <param name="viewMode">View mode</param>
        /// <param name="assetCode">Asset Code</param>
        private void DisplayFixedAssetManage(ViewMode viewMode, string assetCode)
        {
            DOFixedAsset currentAsset = null;

            AddEditFixedAssetViewModel vm;

            using (new WaitCursor())
            {
                currentAsset = null;
                // If an asset editor is already open it is selected and the method returns,
                // whatever asset or mode was asked for.
                vm = (AddEditFixedAssetViewModel)IsNewWorkSpaceItemAllowed<AddEditFixedAssetViewModel>();

                if (vm != null)
                {
                    SetActiveWorkspace(vm);
                    return;
                }

                // Set only when a mode produced an asset; otherwise the new editor is dropped.
                bool assetCreated = false;

                if (vm == null)
                {
                    vm = new AddEditFixedAssetViewModel();
                    // Gives the editor a reference back to this shell view model.
                    vm.MainVM = this;
                    switch (viewMode)
                    {
                        case ViewMode.EditView:
                            //ensure the asset code has been supplied
                            try
                            {
                                // An empty code skips the lock and the load, and the editor does
                                // not open. The lock key is the asset's full type name plus asset
                                // code; a false return also leaves the editor closed.
                                if (assetCode != string.Empty && CurrentClientHelper.ClientAudit.AcquireLockByType2(typeof(DOFixedAsset).FullName, assetCode, false, true))
                                {
                                    // The asset is loaded after the lock is held, so the editor
                                    // starts from the server copy.
                                    currentAsset = CurrentClientHelper.ClientFixedAsset.GetFixedAssetByAssetCode(assetCode);
                                    Mediator.Instance.NotifyColleagues("FixedAsset.EditingMessage", true);
                                    assetCreated = true;
                                }
                            }
                            catch (Exceptions.RecordLockException ex)
                            {
                                // Lock conflicts are sent out with the FixedAsset lock type for
                                // the standard lock message.
                                Mediator.Instance.NotifyColleagues("Common.RecordLocked", new DORecordLockInfo(ex, RecordLockingType.FixedAsset));
                            }
                            break;

                        case ViewMode.AddView:
                            // Add mode gets a new blank asset from the server.
                            currentAsset = CurrentClientHelper.ClientFixedAsset.CreateFixedAsset();
                            assetCreated = true;
                            break;

                        case ViewMode.EnquireView:

                            // Enquire with an empty code opens nothing.
                            if (assetCode != string.Empty)
                            {
                                // Editing from the enquiry is allowed unless another asset editor
                                // tab is in edit view.
                                vm.CanEditAsset = true;
                                foreach (var workspace in Workspaces)
                                {
                                    if (workspace.GetType().Equals(typeof(AddEditFixedAssetViewModel)))
                                    {
                                        if (((AddEditFixedAssetViewModel)workspace).CurrentViewMode == ViewMode.EditView)
                                        {
                                            vm.CanEditAsset = false;
                                            break;
                                        }
                                    }
                                }

                                currentAsset = CurrentClientHelper.ClientFixedAsset.GetFixedAssetByAssetCode(assetCode);
                                assetCreated = true;
                            }
                            break;
                    }
                }

                if (assetCreated)
                {
                    vm.IsCloseable = true;
                    //Associate the current entity with the vm
                    vm.CurrentAsset = currentAsset;
                    // The mode is set after the asset is attached.
                    vm.CurrentViewMode = viewMode;
                    Workspaces.Add(vm);
                    SetActiveWorkspace(vm);
                }
            }
        }

        /// <summary>
        /// Handle the "FixedAsset.SearchMessage" message.
        /// </summary>
        /// <param name="openNewView">if set to <c>true</c> [open new view].</param>
         [MediatorMessageSink("FixedAsset.SearchMessage")]
         void SearchFixedAssetMessageSink(bool openNewView)
         {
             SearchFixedAssetViewModel vm = null;
             using (new WaitCursor())
             {
                 var wsp = IsNewWorkSpaceItemAllowed<SearchFixedAssetViewModel>();

                 vm = (SearchFixedAssetViewModel)wsp;

                 if (vm == null)
                 {
                     // New search tabs default to the trading grid definition.
                     vm = new SearchFixedAssetViewModel(FixedAssetGridViewDef.Trading);//Defaults to trading

                     //Allow or Disallow Fixed Asset Editing - search forms can edit & save assets however this
                     //could result in a data concurrency issue whereby a user could edit an asset while the depreciation process
                     //has been kicked off.
                     foreach (var workspace in Workspaces)
                     {
                         if (workspace.GetType().Equals(typeof(AddEditFixedAssetViewModel)))
                         {
                             if (((AddEditFixedAssetViewModel)workspace).CurrentViewMode == ViewMode.EditView)
                             {
                                 // The search form can edit and save assets, so its edit rights
                                 // are removed while another tab holds an asset in edit view; this
                                 // applies only to a newly created search tab.
                                 vm.CanEditFixedAsset = false;
                                 break;
                             }
                         }
                     }


                     vm.ShowSold = true;
                     vm.IsCloseable = true;
                     Workspaces.Add(vm);
                 }

                 // When openNewView is false the tab is recorded as auto-opened, keyed by type
                 // name, for ClearAutoOpenedTabs.
                 if (!openNewView)
                     AutoOpenedWorkSpaces[vm.GetType().Name] = vm;

                 SetActiveWorkspace(vm);
             }
         }
        /// <summary>
        /// Asset has been saved
        /// </summary>
        /// <param name="dummy">dummy</param>
         [MediatorMessageSink("FixedAsset.AssetSaved")]
         void FixedAssetSavedMessageSink(bool dummy)
         {
             // The forwarded message name ends in a space, and Mediator matches names exactly, so
             // the asset grids must listen on that same string.
             Mediator.Instance.NotifyColleagues("FixedAsset.RefreshAssetGrid ", true);
         }

        /// <summary>
        /// Handle the "FixedAsset.SetupMessage" message.
        /// </summary>
        /// <param name="selectedTab">The selected tab.</param>
         [MediatorMessageSink("FixedAsset.SetupMessage")]
         void FixedAssetSetupMessageSink(FixedAssetSetupViewModel.FixedAssetSetupTabs selectedTab)
         {
                 FixedAssetSetupViewModel vm = null;
                 bool? result;
                 using (new WaitCursor())
                 {
                     vm = new FixedAssetSetupViewModel();
                     // Same reset of the base-class setting context as in the other setup sinks,
                     // done before the dialog's context enters edit mode.
                     CurrentApplicationSettingContext = null;
                     vm.CurrentApplicationSettingContext.BeginEdit();
                     // The tab is chosen after BeginEdit and before the modal dialog opens.
                     vm.FixedAssetSetupTab = selectedTab;
                     result = _uiVisualizerService.ShowDialog("Common.GenericWindow", vm);

                 }
                 // Only an explicit true commits; false or null cancel.
                 if (result.HasValue && result.Value == true)
                 {
                     vm.CurrentApplicationSettingContext.EndEdit();
                 }
                 else
                 {
                     vm.CurrentApplicationSettingContext.CancelEdit();
                 }
         }

        /// <summary>
        /// Handle the "FixedAsset.ProcessDepreciationMessage" message.
        /// </summary>
        /// <param name="dummy">The dummy.</param>
         [MediatorMessageSink("FixedAsset.ProcessDepreciationMessage")]
         void ProcessDepreciationMessageSink(bool dummy)
         {
             try
             {
                 using (new WaitCursor())
                 {
                     //Make sure that there are no fixed assets being editted
                     bool canProceed = true;

                     // The first asset editor in edit view blocks the run, and the user is told to
                     // save first.
                     foreach (var workspace in Workspaces)
                     {
                         if (workspace.GetType().Equals(typeof(AddEditFixedAssetViewModel)))
                         {
                             if (((AddEditFixedAssetViewModel)workspace).CurrentViewMode == ViewMode.EditView)
                             {
                                 _messageBoxService.ShowInformation("Please save any Asset's you are modifying before attempting to Process Depreciation.");
                                 canProceed = false;                                 
                                 break;
                             }
                         }
                     }

                     if (canProceed)
                     {
                         ProcessDepreciationViewModel _processDepreciationViewModel = new ProcessDepreciationViewModel();
                         _uiVisualizerService.ShowDialog("Common.GenericWindow", _processDepreciationViewModel);
                     }
                 }
             }
             catch (Infusion.CommonUtilities.Exceptions.RecordLockException ex)
             {                 
                 // A record lock raised while the dialog is built or shown is reported with the
                 // Depreciation lock type.
                 Mediator.Instance.NotifyColleagues("Common.RecordLocked", new DORecordLockInfo(ex, RecordLockingType.Depreciation));
             }
         }

        /// <summary>
        /// Handle the "FixedAsset.EditDepreciationMessage" message.
        /// </summary>
        /// <param name="selectedDepreciation">The selected depreciation.</param>
         [MediatorMessageSink("FixedAsset.EditDepreciationMessage")]
         void EditDepreciationMessageSink(DOLookupExternal selectedDepreciation)
         {
             using (new WaitCursor())
             {
                 // An open tab of this type is selected instead of showing a dialog.
                 var wsp = IsNewWorkSpaceItemAllowed<EditDepreciationViewModel>();

                 if (wsp != null)
                 {
                     SetActiveWorkspace(wsp);
                 }
                 else
                 {
                     EditDepreciationViewModel _editDepreciationViewModel = new EditDepreciationViewModel();
                     _editDepreciationViewModel.CurrentDepreciation = selectedDepreciation;
                     // Reads Description from the group just assigned, so the message must carry a
                     // non-null group.
                     _editDepreciationViewModel.DisplayName = "Edit Depreciation Group: " + _editDepreciationViewModel.CurrentDepreciation.Description;
                     _editDepreciationViewModel.IsCloseable = true;
                     _uiVisualizerService.ShowDialog("Common.GenericWindow", _editDepreciationViewModel);
                 }
             }
         }

        /// <summary>
        /// Handle the "FixedAsset.IncreaseAssetValueMessage" message.
        /// </summary>
        /// <param name="assetCode">The asset code.</param>
         [MediatorMessageSink("FixedAsset.IncreaseAssetValueMessage")]
         void IncreaseAssetValueMessageSink(string assetCode)
         {
             try
             {
                 // The dialog opens with or without an asset code; an empty code leaves EntityCode
                 // unset so the user picks the asset in the dialog.
                 using (new WaitCursor())
                 {
                     IncreaseAssetValueViewModel increaseAssetValueVM = new IncreaseAssetValueViewModel();
                     if (assetCode != string.Empty)
                     {
                         increaseAssetValueVM.EntityCode = assetCode;
                     }
                     _uiVisualizerService.ShowDialog("Common.GenericWindow", increaseAssetValueVM);
                 }
             }
             catch (Infusion.CommonUtilities.Exceptions.RecordLockException ex)
             {
                 // Record lock conflicts from the dialog are reported with the FixedAsset lock
                 // type.
                 Mediator.Instance.NotifyColleagues("Common.RecordLocked", new DORecordLockInfo(ex, RecordLockingType.FixedAsset));
             }
         }

        /// <summary>
        /// Handle the "FixedAsset.SellFixedAssetMessage" message.
        /// </summary>
        /// <param name="assetCode">The asset code.</param>
         [MediatorMessageSink("FixedAsset.SellFixedAssetMessage")]
         void SellFixedAssetMessageSink(string assetCode)
         {
             try
             {
                 SellAssetViewModel sellAssetVM = new SellAssetViewModel();
                 // With a code, the asset is loaded first and passed to the dialog; with an empty
                 // code the dialog opens without one.
                 if (assetCode != string.Empty)
                 {
                     sellAssetVM.EntityResult = CurrentClientHelper.ClientFixedAsset.GetFixedAssetByAssetCode(assetCode);
                 }
                 _uiVisualizerService.ShowDialog("Common.GenericWindow", sellAssetVM);
             }
             catch (Infusion.CommonUtilities.Exceptions.RecordLockException ex)
             {
                 // Lock conflicts are reported the same way as for the value increase.
                 Mediator.Instance.NotifyColleagues("Common.RecordLocked", new DORecordLockInfo(ex, RecordLockingType.FixedAsset));
             }
         }

        /// <summary>
        /// Handle the "FixedAsset.ManageJournalsMessage" message.
        /// </summary>
        /// <param name="dummy">The dummy.</param>
         [MediatorMessageSink("FixedAsset.ManageJournalsMessage")]
         private void ManageAssetJournalsMessage(bool dummy)
         {
             using (new WaitCursor())
             {
                 // Standard single-instance tab for asset journal export.
                 var wsp = IsNewWorkSpaceItemAllowed<AssetMngExportJournalsViewModel>();

                 if (wsp != null)
                 {
                     SetActiveWorkspace(wsp);
                 }
                 else
                 {
                     var vm = new AssetMngExportJournalsViewModel();
                     vm.IsCloseable = true;
                     Workspaces.Add(vm);
                     SetActiveWorkspace(vm);
                 }
             }
         }

        /// <summary>
        /// Handle the "FixedAsset.ManageFixedAssetRecMessage" message.
        /// </summary>
        /// <param name="dummy">The dummy.</param>
         [MediatorMessageSink("FixedAsset.ManageFixedAssetRecMessage")]
         void ManageFixedAssetRecMessage(bool dummy)
         {
             // Opens or reuses the asset reconciliation tab; a new tab also enrols the current
             // user.
             using (new WaitCursor())
             {
                 var wsp = IsNewWorkSpaceItemAllowed<AssetReconciliationViewModel>();

                 if (wsp != null)
                 {
                     SetActiveWorkspace(wsp);
                 }
                 else
                 {
                     AssetReconciliationViewModel vm = new AssetReconciliationViewModel();
                     vm.IsCloseable = true;                    
                     Workspaces.Add(vm);
                     SetActiveWorkspace(vm);
                     // Enrolment runs only for a newly created tab, after it is added and
                     // selected.
                     vm.EnrolCurrentUserCommand.Execute(true);
                 }
             }
         }

        /// <summary>
        /// Handle the "FixedAsset.AssetAdjustmentMessage" message.
        /// </summary>
        /// <param name="dummy">The dummy.</param>
         [MediatorMessageSink("FixedAsset.AssetAdjustmentMessage")]
         void AssetAdjustmentMessage(bool dummy)
         {
             using (new WaitCursor())
             {
                 //Make sure that there are no fixed assets being editted
                 bool canProceed = true;
                 foreach (var workspace in Workspaces)
                 {
                     if (workspace.GetType().Equals(typeof(AddEditFixedAssetViewModel)))
                     {
                         if (((AddEditFixedAssetViewModel)workspace).CurrentViewMode == ViewMode.EditView)
                         {
                             // The check stops at the first asset editor in edit view, shows one
                             // message and skips the dialog.
                             _messageBoxService.ShowInformation("Please save any Asset's you are modifying before attempting to adjust Asset values.");
                             canProceed = false; 
                             break;
                         }
                     }
                 }

                 if (canProceed)
                 {
                    var viewModel = new AssetAdjustmentViewModel();
                    _uiVisualizerService.ShowDialog("Common.GenericWindow", viewModel);
                 }
             }
         }

        /// <summary>
        /// Handle the "FixedAsset.SwapDepartment" message.
        /// </summary>
        /// <param name="dummy">The dummy.</param>
         [MediatorMessageSink("FixedAsset.SwapDepartment")]
         void FixedAssetSwapDepartmentMessage(bool dummy)
         {
             // Always a new instance, shown as a modal dialog.
             AssetSwapDepartmentViewModel assetSwapDeptVM = new AssetSwapDepartmentViewModel();
             _uiVisualizerService.ShowDialog("Common.GenericWindow", assetSwapDeptVM);
         }
       
        #endregion

        #region Email

         #region Admin

        /// <summary>
        /// Handle the "Admin.QueuedEmailsMessage" message.
        /// </summary>
        /// <param name="dummy">The dummy.</param>
         [MediatorMessageSink("Admin.QueuedEmailsMessage")]
         private void QueuedEmailsMessageSink(bool dummy)
         {
             using (new WaitCursor())
             {
                 // Standard single-instance tab for the email queue.
                 var wsp = IsNewWorkSpaceItemAllowed<EmailQueueViewModel>();

                 if (wsp != null)
                 {
                     SetActiveWorkspace(wsp);
                 }
                 else
                 {
                     EmailQueueViewModel vm = new EmailQueueViewModel();
                     vm.IsCloseable = true;
                     Workspaces.Add(vm);
                     SetActiveWorkspace(vm);
                 }
             }
         }
        #endregion

        #endregion

        #region Audit

        /// <summary>
        /// Handle the "Admin.AuditMessage" message.
        /// </summary>
        /// <param name="dummy">The dummy.</param>
         [MediatorMessageSink("Admin.AuditMessage")]
         void AuditMessageSink(bool dummy)
         {
             using (new WaitCursor())
             {
                 // Standard single-instance tab for the audit view.
                 var wsp = IsNewWorkSpaceItemAllowed<AuditViewModel>();

                 if (wsp != null)
                 {
                     SetActiveWorkspace(wsp);
                 }
                 else
                 {
                     AuditViewModel vm = new AuditViewModel();
                     vm.IsCloseable = true;
                     Workspaces.Add(vm);
                     SetActiveWorkspace(vm);
                 }
             }
         }

        /// <summary>
        /// Handle the "Admin.RestoreBackupMessage" message.
        /// </summary>
        /// <param name="dummy">The dummy.</param>
         [MediatorMessageSink("Admin.RestoreBackupMessage")]
         void RestoreBackupMessageSink(bool dummy)
         {
             using (new WaitCursor())
             {
                 // Standard single-instance tab for restoring a backup.
                 var wsp = IsNewWorkSpaceItemAllowed<RestoreBackupViewModel>();

                 if (wsp != null)
                 {
                     SetActiveWorkspace(wsp);
                 }
                 else
                 {
                     RestoreBackupViewModel vm = new RestoreBackupViewModel();
                     vm.IsCloseable = true;
                     Workspaces.Add(vm);
                     SetActiveWorkspace(vm);
                 }
             }
         }

         /// <summary>
         /// Handle the "Admin.RollbackMessage" message.
         /// </summary>
         /// <param name="dummy">The dummy.</param>
         [MediatorMessageSink("Admin.RollbackMessage")]
         void RollbackMessageSink(bool dummy)
         {
             using (new WaitCursor())
             {
                 // Standard single-instance tab for rollback.
                 var wsp = IsNewWorkSpaceItemAllowed<RollbackViewModel>();

                 if (wsp != null)
                 {
                     SetActiveWorkspace(wsp);
                 }
                 else
                 {
                     RollbackViewModel vm = new RollbackViewModel();
                     vm.IsCloseable = true;
                     Workspaces.Add(vm);
                     SetActiveWorkspace(vm);
                 }
             }
         }
         
        /// <summary>
        /// Handle the "Admin.ManageBackupsMessage" message.
        /// </summary>
        /// <param name="openingChildView">The opening child view.</param>
        [MediatorMessageSink("Admin.ManageBackupsMessage")]
        private void ManageBackupsMessageSink(int openingChildView)
        {
            using (new WaitCursor())
            {
                 // The section switch below applies to either the reused tab or the new one.
                 var wsp = IsNewWorkSpaceItemAllowed<ManageBackupsViewModel>();

                 ManageBackupsViewModel vm;

                 if (wsp != null)
                 {
                     SetActiveWorkspace(wsp);
                     vm = (ManageBackupsViewModel)wsp;
                 }
                 else
                 {
                     vm = new ManageBackupsViewModel();
                     vm.IsCloseable = true;
                     Workspaces.Add(vm);
                     SetActiveWorkspace(vm);
                 }
     
                 // Values 1 to 6 pick a section by its title; for example 4 moves to "Restore
                 // Backup". Any other value leaves the current section as it is.
                 switch (openingChildView)
                 {
                     case 1:
                         {
                             // MoveCurrentTo on the view model's collection view uses the section
                             // title, so these strings must match its items exactly.
                             vm.collectionView.MoveCurrentTo("Scheduled Backups");
                         }
                         break;
                     case 2:
                         {
                             vm.collectionView.MoveCurrentTo("Create Backup");
                         }
                         break;
                     case 3:
                         {
                             vm.collectionView.MoveCurrentTo("Local Backup");
                         }
                         break;
                     case 4:
                         {
                             vm.collectionView.MoveCurrentTo("Restore Backup");
                         }
                         break;
                     case 5:
                         {
                             vm.collectionView.MoveCurrentTo("Server Backup Folder");
                         }
                         break;
                     case 6:
                         {
                             vm.collectionView.MoveCurrentTo("Rollback");
                         }
                         break;
                 }

             }
         }

         /// <summary>
         /// Handle the "Admin.CompanyManagementMessage" message.
         /// </summary>
         /// <param name="dummy">The dummy.</param>
         [MediatorMessageSink("Admin.CompanyManagementMessage")]
         void CompanyManagementMessageSink(bool dummy)
         {
             using (new WaitCursor())
             {
                 // Standard single-instance tab for company management.
                 var wsp = IsNewWorkSpaceItemAllowed<CompaniesViewModel>();

                 if (wsp != null)
                 {
                     SetActiveWorkspace(wsp);
                 }
                 else
                 {
                     CompaniesViewModel vm = new CompaniesViewModel();
                     vm.IsCloseable = true;
                     Workspaces.Add(vm);
                     SetActiveWorkspace(vm);
                 }
             }
         }
         
        #endregion

        #region Admin

        /// <summary>
        /// Handle the "Admin.ManageImportExportMessage" message.
        /// </summary>
        /// <param name="isImport">if set to <c>true</c> [is import].</param>
         [MediatorMessageSink("Admin.ManageImportExportMessage")]
         void ManageImportExportMessageSink(bool isImport)
         {
             using (new WaitCursor())
             {
                 // Opens or reuses the import/export tab; the direction is applied only when a new
                 // tab is created, so a tab that is already open keeps its direction.
                 var wsp = IsNewWorkSpaceItemAllowed<ImportExportViewModel>();

                 if (wsp != null)
                 {
                     SetActiveWorkspace(wsp);
                 }
                 else
                 {
                     ImportExportViewModel vm = new ImportExportViewModel();

                     // True selects import; false selects export.
                     if (isImport)
                         vm.RoutineType = ImportExportType.Import;
                     else
                         vm.RoutineType = ImportExportType.Export;

                     vm.IsCloseable = true;
                     Workspaces.Add(vm);
                     SetActiveWorkspace(vm);
                 }
             }
         }

         /// <summary>
         /// Handle the "Admin.PurgeDataMessage" message.
         /// </summary>
         /// <param name="dummy">The dummy.</param>
         [MediatorMessageSink("Admin.PurgeDataMessage")]
         void PurgeDataMessageSink(bool dummy)
         {
             using (new WaitCursor())
             {
                 // Standard single-instance tab for data purging.
                 var wsp = IsNewWorkSpaceItemAllowed<PurgeDataViewModel>();

                 if (wsp != null)
                 {
                     SetActiveWorkspace(wsp);
                 }
                 else
                 {
                     PurgeDataViewModel vm = new PurgeDataViewModel();
                     vm.IsCloseable = true;
                     Workspaces.Add(vm);
                     SetActiveWorkspace(vm);
                 }
             }
         }

         /// <summary>
         /// Handle the "Admin.AppSettingsChangedMessage" message.
         /// </summary>
         /// <param name="dummy">The dummy.</param>
         [MediatorMessageSink("Admin.AppSettingsChangedMessage")]
         void AppSettingsChangedMessageSink(bool dummy)
         {
             // Clears the base-class cached setting context so that it no longer holds the
             // pre-change settings.
             CurrentApplicationSettingContext = null;
         }

         /// <summary>
         /// Handle the "Admin.CheckUpdatesMessage" message.
         /// </summary>
         /// <param name="dummy">The dummy.</param>
         [MediatorMessageSink("Admin.CheckUpdatesMessage")]
         void CheckUpdatesMessageSink(bool dummy)
         {
             // Runs the external updater synchronously; see CheckClientUpdates.
             CheckClientUpdates();
         }

         /// <summary>
         /// Handle the "Admin.SystemSetupMessage" message.
         /// </summary>
         /// <param name="dummy">The dummy.</param>
         [MediatorMessageSink("Admin.SystemSetupMessage")]
         void SystemSetupMessageSink(int dummy)
         {
             SystemSetupViewModel vm = null;
             bool? result;
             using (new WaitCursor())
             {
                 vm = new SystemSetupViewModel();
                 CurrentApplicationSettingContext = null;
                 vm.CurrentApplicationSettingContext.BeginEdit();
                 // Blocks until the dialog closes; the wait cursor spans the whole dialog.
                 result = _uiVisualizerService.ShowDialog("Common.GenericWindow", vm);
             }
             // Only an explicit true commits; false or null cancel.
             if (result.HasValue && result.Value == true)
             {
                 vm.CurrentApplicationSettingContext.EndEdit();
             }
             else
             {
                 vm.CurrentApplicationSettingContext.CancelEdit();
             }
         }

         /// <summary>
         /// Handle the "Admin.ManageStandardNotesMessage" message.
         /// </summary>
         /// <param name="dummy">The dummy.</param>
         [MediatorMessageSink("Admin.ManageStandardNotesMessage")]
         void ManageStandardNotesMessageSink(bool dummy)
         {
             using (new WaitCursor())
             {
                 // Standard single-instance tab for standard notes.
                 var wsp = IsNewWorkSpaceItemAllowed<ManageStandardNotesViewModel>();

                 if (wsp != null)
                 {
                     SetActiveWorkspace(wsp);
                 }
                 else
                 {
                     ManageStandardNotesViewModel vm = new ManageStandardNotesViewModel();
                     vm.IsCloseable = true;
                     Workspaces.Add(vm);
                     SetActiveWorkspace(vm);
                 }
             }
         }

         /// <summary>
         /// Handle the "Admin.ConfigureUpdatesMessage" message.
         /// </summary>
         /// <param name="dummy">The dummy.</param>
         [MediatorMessageSink("Admin.ConfigureUpdatesMessage")]
         void ConfigureUpdatesMessageSink(bool dummy)
         {
             // Starts the updater in configure mode and does not wait for it, unlike the check-now
             // path.
             Process UpdateProcess = Process.Start(GlobalFunctions.GetUpdaterPath("InfusionClientUpdater"), "/configure");
             // Close only releases this process handle; the updater keeps running on its own.
             UpdateProcess.Close();
         }

        /// <summary>
        /// Handle the "Admin.DataConverter" message.
        /// </summary>
        /// <param name="dummy">The dummy.</param>
         [MediatorMessageSink("Admin.DataConverter")]
         void DataConverterMessageSink(bool dummy)
         {
             using (new WaitCursor())
             {
                 // Standard single-instance tab for the data converter.
                 var wsp = IsNewWorkSpaceItemAllowed<DataConverterViewModel>();

                 if (wsp != null)
                 {
                     SetActiveWorkspace(wsp);
                 }
                 else
                 {
                     DataConverterViewModel vm = new DataConverterViewModel();
                     vm.IsCloseable = true;
                     Workspaces.Add(vm);
                     SetActiveWorkspace(vm);
                 }
             }
         }

         /// <summary>
         /// Handle the "Admin.EnterOpeningYearBalances" message.
         /// </summary>
         /// <param name="dummy">The dummy.</param>
         [MediatorMessageSink("Admin.EnterOpeningYearBalances")]
         void EnterOpeningYearBalancesMessageSink(bool dummy)
         {
             using (new WaitCursor())
             {
                 // Standard single-instance tab for opening year balances.
                 var wsp = IsNewWorkSpaceItemAllowed<EnterOpeningYearBalancesViewModel>();

                 if (wsp != null)
                 {
                     SetActiveWorkspace(wsp);
                 }
                 else
                 {
                     EnterOpeningYearBalancesViewModel vm = new EnterOpeningYearBalancesViewModel();
                     vm.IsCloseable = true;
                     Workspaces.Add(vm);
                     SetActiveWorkspace(vm);
                 }
             }
         }

         /// <summary>
         /// Handle the "Admin.EnterOpeningConversionBalances" message.
         /// </summary>
         /// <param name="dummy">The dummy.</param>
         [MediatorMessageSink("Admin.EnterOpeningConversionBalances")]
         void EnterOpeningConversionBalancesMessageSink(bool dummy)
         {
             using (new WaitCursor())
             {
                 // Standard single-instance tab for opening conversion balances.
                 var wsp = IsNewWorkSpaceItemAllowed<EnterOpeningConversionBalancesViewModel>();

                 if (wsp != null)
                 {
                     SetActiveWorkspace(wsp);
                 }
                 else
                 {
                     EnterOpeningConversionBalancesViewModel vm = new EnterOpeningConversionBalancesViewModel();
                     vm.IsCloseable = true;
                     Workspaces.Add(vm);
                     SetActiveWorkspace(vm);
                 }
             }
         }

        /// <summary>
        /// Handle the "Admin.ManageReportEditorMessage" message.
        /// </summary>
        /// <param name="dummy">The dummy.</param>
         [MediatorMessageSink("Admin.ManageReportEditorMessage")]
         void ManageReportEditorMessageSink(bool dummy)
         {
             using (new WaitCursor())
             {
                 // Standard single-instance tab for the report editor.
                 var wsp = IsNewWorkSpaceItemAllowed<ManageReportEditorViewModel>();

                 if (wsp != null)
                 {
                     SetActiveWorkspace(wsp);
                 }
                 else
                 {
                     ManageReportEditorViewModel vm = new ManageReportEditorViewModel();
                     vm.IsCloseable = true;
                     Workspaces.Add(vm);
                     SetActiveWorkspace(vm);
                 }
             }
         }

         /// <summary>
         /// Handle the "Admin.Logout" message.
         /// </summary>
         /// <param name="dummy">The dummy.</param>
         [MediatorMessageSink("Admin.Logout")]
         void LogoutMessageSink(bool dummy)
         {
             using (new WaitCursor())
             {
                 // The relaunch is hooked to Exit rather than started at once, so the new instance
                 // starts only after this one has run its shutdown.
                 Application.Current.Exit += delegate(object sender, ExitEventArgs e)
                 {
                     // Starts the executable of the resource assembly, the application's own
                     // program.
                     Process.Start(Application.ResourceAssembly.Location);
                 };
                 // Shutdown lets the normal exit sequence run, which then triggers the relaunch
                 // handler above.
                 Application.Current.Shutdown();            
             }
         }

         /// <summary>
         /// Handle the "Admin.LogUnhandledException" message.
         /// </summary>
         /// <param name="ex">The ex.</param>
         [MediatorMessageSink("Admin.LogUnhandledException")]
         void LogUnhandledExceptionMessageSink(Exception ex)
         {
             try
             {
                 // First attempt: full exception logging through the audit service.
                 CurrentClientHelper.ClientAudit.LogException(ex, EventCategory.UnhandledException);
             }
             catch (Exception ex2)
             {
                try
                {
                    // Second attempt: a plain audit event whose text holds the original exception
                    // and the logging failure.
                    CurrentClientHelper.ClientAudit.LogEvent(EventLogEntryTypeInfusion.AuditError, EventCategory.UnhandledException, "Unhandled Exception", string.Format("{0}{1}{2}", ex.ToString(), Environment.NewLine, ex2.ToString()));
                }
                catch (Exception ex3)
                {
                    // Last resort: the Windows event log helper, given the third exception; if
                    // that throws too, the exception escapes.
                    WindowsLogHelper.LogEvent(ex3, EventCategory.UnhandledException);
                }
             }
         }

         /// <summary>
        /// Handle the "Admin.OnExit" message.
        /// </summary>
        /// <param name="dummy">The dummy.</param>
         [MediatorMessageSink("Admin.OnExit")]
         void OnExit(bool dummy)
         {
             try
             {
                 //Close all the open views
                 foreach (var viewmodel in Workspaces)
                 {
                     // Workspaces are disposed but not removed, and their Mediator sinks are not
                     // unregistered; the process is ending.
                     viewmodel.Dispose();
                 }

                 // The session is logged out only if every dispose succeeded, since an exception
                 // jumps straight to the empty catch.
                 CurrentClientHelper.ClientSecurity.Logout(_sessionObject.CurrentUserSession);
             }
             catch (Exception)
             {}
         }

         /// <summary>
         /// Silent start up mode
         /// </summary>
         private void StartSilent()
         {
          
         }
         #endregion

         #region Products

         /// <summary>
         /// Handle the "Products.ManageProductsMessage" message.
         /// </summary>
         /// <param name="openNewView">if set to <c>true</c> [open new view].</param>
         [MediatorMessageSink("Products.ManageProductsMessage")]
         private void ManageProductsMessageSink(bool openNewView)
         {
             using (new WaitCursor())
             {
                 ICollectionView viewCV = CollectionViewSource.GetDefaultView(Workspaces);
                 // The cast works on null, so a missing tab simply gives null.
                 var vm = (ManageProductsViewModel)IsNewWorkSpaceItemAllowed<ManageProductsViewModel>();

                 if (vm == null)
                 {                    
                     vm = new ManageProductsViewModel();

                    foreach (var workspace in Workspaces)
                    {
                        // The scan looks for AddEditFixedAssetViewModel tabs in edit view, and
                        // only for a newly created product management tab.
                        if (workspace.GetType().Equals(typeof(AddEditFixedAssetViewModel)))
                        {
                            if (((AddEditFixedAssetViewModel)workspace).CurrentViewMode == ViewMode.EditView)
                            {
                                vm.CanEditProduct = false;
                                break;
                            }
                        }
                    }
                    
                    vm.IsCloseable = true;
                     Workspaces.Add(vm);
                 }

                 // Keyed by type name for ClearAutoOpenedTabs; repeat auto-opens overwrite the
                 // entry.
                 if (!openNewView)
                     AutoOpenedWorkSpaces[vm.GetType().Name] = vm; 
                
                 SetActiveWorkspace(vm);
             }
         }

         /// <summary>
         /// Handle the "Products.AddProductMessage" message.
         /// </summary>
         /// <param name="dummy">The dummy.</param>
         [MediatorMessageSink("Products.AddProductMessage")]
         void AddProductMessageSink(bool dummy)
         {
             // Add mode is given an empty product code.
             DisplayProductManage(ViewMode.AddView, String.Empty);
         }

         /// <summary>
         /// Handle the "Products.EditProductMessage" message.
         /// </summary>
         /// <param name="productCode">The product code.</param>
         [MediatorMessageSink("Products.EditProductMessage")]
         void EditProductMessageSink(string productCode)
         {
             // Edit needs a non-empty code; an empty one opens nothing.
             DisplayProductManage(ViewMode.EditView, productCode);
         }


         /// <summary>
         /// Handle the "Products.ViewProductMessage" message.
         /// </summary>
         /// <param name="productCode">The product code.</param>
         [MediatorMessageSink("Products.ViewProductMessage")]
         void ViewProductMessageSink(string productCode)
         {
             // Enquire loads the product by code without a lock.
             DisplayProductManage(ViewMode.EnquireView, productCode);
         }

         /// <summary>
         /// Handle the "Products.DuplicateProductMessage" message.
         /// </summary>
         /// <param name="productCode">The product code.</param>
         [MediatorMessageSink("Products.DuplicateProductMessage")]
         void DuplicateProductMessageSink(string productCode)
         {
             try
             {
                 DOProduct fixedProduct;
                 using (new WaitCursor())
                 {
                     // The server creates the copy; null means nothing to open.
                     fixedProduct = CurrentClientHelper.ClientProducts.DuplicateProductByProductCode(productCode, true);
                     if (fixedProduct != null)
                     {
                         var wsp = IsNewWorkSpaceItemAllowed<AddEditProductViewModel>();

                         if (wsp == null)
                         {
                             AddEditProductViewModel vm = new AddEditProductViewModel();
                             vm.IsCloseable = true;
                             vm.CurrentProduct = fixedProduct;
                             // The copy opens in add mode so that saving it creates a new product.
                             vm.CurrentViewMode = ViewMode.AddView;
                             Workspaces.Add(vm);
                             SetActiveWorkspace(vm);
                         }
                         else
                         {
                             SetActiveWorkspace(wsp);
                         }
                     }
                 }
             }
             catch (Exception ex)
             {
                 // Failures are classified by ExceptionHelper, logged, and shown with the stack
                 // trace.
                 ExceptionHelper.CheckExceptionType(ex, typeof(Infusion.CommonUtilities.Exceptions.GlobalException));
                 CurrentClientHelper.ClientAudit.LogException(ex, EventCategory.General);
                 _messageBoxService.ShowError("There was a problem duplicating the Product." + Environment.NewLine + ex.StackTrace);
             }
         }

         /// <summary>
         /// Display Product Manage View
         /// </summary>
         /// <param name="viewMode">View Mode</param>
         /// <param name="productCode">Product Code</param>
         private void DisplayProductManage(ViewMode viewMode, String productCode)
         {
             try
             {
                 // Single-instance: an open product editor is selected whatever product or mode
                 // was asked for.
                 var wsp = IsNewWorkSpaceItemAllowed<AddEditProductViewModel>();

                 if (wsp != null)
                 {
                     SetActiveWorkspace(wsp);
                 }
                 else
                 { 
                      AddEditProductViewModel vm = new AddEditProductViewModel();
                      // Gives the editor a reference back to this shell view model.
                      vm.MainVM = this;

                     DOProduct currentProduct = null;
                     using (new WaitCursor())
                     {
                         bool productCreated = false;

                         switch (viewMode)
                         {
                             case ViewMode.EditView:
                                 //ensure the product code has been supplied
                                 try
                                 {
                                     // The lock key is the product's full type name plus product
                                     // code; an empty code or a false lock result opens nothing.
                                     if (productCode != String.Empty && CurrentClientHelper.ClientAudit.AcquireLockByType2(typeof(DOProduct).FullName, productCode, false, true))
                                     {
                                         currentProduct = CurrentClientHelper.ClientProducts.GetProductByProductCode(productCode);
                                         // Other colleagues are told a product is being edited,
                                         // and only after the lock is held.
                                         Mediator.Instance.NotifyColleagues("Products.EditingMessage", true);
                                         productCreated = true;                                         
                                     }
                                 }
                                 catch (Exceptions.RecordLockException ex)
                                 {
                                     // Lock conflicts are reported with the ProductInventory lock
                                     // type.
                                     Mediator.Instance.NotifyColleagues("Common.RecordLocked", new DORecordLockInfo(ex, RecordLockingType.ProductInventory));                                 
                                 }
                                 break;

                             case ViewMode.AddView:
                                 // New products are created on the server and explicitly marked
                                 // not deleted before editing.
                                 currentProduct = CurrentClientHelper.ClientProducts.CreateProduct(true);
                                 currentProduct.IsDeleted = false;
                                 productCreated = true;                                                                                                           
                                 break;

                             case ViewMode.EnquireView:
                                 // Editing from the enquiry is allowed unless another product
                                 // editor tab is in edit view.
                                 vm.CanEdit = true;
                                 foreach (var workspace in Workspaces)
                                 {
                                     if (workspace.GetType().Equals(typeof(AddEditProductViewModel)))
                                     {
                                         if (((AddEditProductViewModel)workspace).CurrentViewMode == ViewMode.EditView)
                                         {
                                             vm.CanEdit = false;
                                             break;
                                         }
                                     }
                                 }
                                 currentProduct = CurrentClientHelper.ClientProducts.GetProductByProductCode(productCode);
                                 productCreated = true;
                                 break;
                         }

                         if (productCreated)
                         {
                             vm.IsCloseable = true;
                             //Associate the current entity with the vm
                             vm.CurrentProduct = currentProduct;
                             vm.CurrentViewMode = viewMode;
                             // PromptNotes must not be null, since Trim is called on it. Any
                             // non-blank note is shown in a message box before the tab is added.
                             if (currentProduct.PromptNotes.Trim().Length > 0)
                             {
                                _messageBoxService.ShowInformation(currentProduct.PromptNotes);
                             }
                             Workspaces.Add(vm);
                             // The tab is selected only when the editor is docked and the user
                             // does not prefer pop-up data-entry windows; otherwise it is added
                             // without selection.
                             if (!vm.IsFloat && !CurrentUserSession.UserPreferenceContext.System_DataEntryWindowsPopup) 
                                 SetActiveWorkspace(vm);
                         }
                     }
                 }
             }
             catch (Infusion.CommonUtilities.Exceptions.ValidationException ex)
             {
                 // Validation errors from creating or loading the product are shown as plain
                 // information instead of escaping the sink.
                 _messageBoxService.ShowInformation(ex.Message);
             }
         }

         #region Stock On Hand

         /// <summary>
         /// Handle the "Products.ManualSaleMessage" message.
         /// </summary>
         /// <param name="dummy">The dummy.</param>
         [MediatorMessageSink("Products.ManualSaleMessage")]
         void ProductsManualSaleMessageSink(bool dummy)
         {
             using (new WaitCursor())
             {
                 // Standard single-instance tab for manual sales, checked for null first.
                 var wsp = IsNewWorkSpaceItemAllowed<ManualSaleProductsViewModel>();

                 if (wsp == null)
                 {
                     ManualSaleProductsViewModel vm = new ManualSaleProductsViewModel();
                     vm.IsCloseable = true;
                     Workspaces.Add(vm);
                     SetActiveWorkspace(vm);
                 }
                 else
                 {
                     SetActiveWorkspace(wsp);
                 }
             }
         }

         /// <summary>
         /// Handle the "Products.ReceiveProductsMessage" message.
         /// </summary>
         /// <param name="dummy">The dummy.</param>
         [MediatorMessageSink("Products.ReceiveProductsMessage")]
         void ReceiveProductsMessageSink(bool dummy)
         {
             using (new WaitCursor())
             {
                 // Standard single-instance tab for receiving products.
                 var wsp = IsNewWorkSpaceItemAllowed<ReceiveProductsViewModel>();

                 if (wsp == null)
                 {
                     ReceiveProductsViewModel vm = new ReceiveProductsViewModel();
                     vm.IsCloseable = true;
                     Workspaces.Add(vm);
                     SetActiveWorkspace(vm);
                 }
                 else
                 {
                     SetActiveWorkspace(wsp);
                 }
             }
         }

         /// <summary>
         /// Handle the "Products.TransferProductsMessage" message.
         /// </summary>
         /// <param name="dummy">The dummy.</param>
         [MediatorMessageSink("Products.TransferProductsMessage")]
         void TransferProductsMessageSink(bool dummy)
         {
             using (new WaitCursor())
             {
                 // Single-instance tab; a new transfer view starts in edit mode.
                 var wsp = IsNewWorkSpaceItemAllowed<TransferProductsViewModel>();

                 if (wsp == null)
                 {
                     TransferProductsViewModel vm = new TransferProductsViewModel();
                     vm.CurrentViewMode = ViewMode.EditView;
                     vm.IsCloseable = true;
                     Workspaces.Add(vm);
                     SetActiveWorkspace(vm);
                 }
                 else
                 {
                     SetActiveWorkspace(wsp);
                 }
             }
         }

         /// <summary>
         /// Handle the "Products.WriteOffProductsMessage" message.
         /// </summary>
         /// <param name="dummy">The dummy.</param>
         [MediatorMessageSink("Products.WriteOffProductsMessage")]
         void WriteOffProductsMessageSink(bool dummy)
         {
             using (new WaitCursor())
             {
                 // Single-instance tab; a new write-off view starts in edit mode.
                 var wsp = IsNewWorkSpaceItemAllowed<WriteOffProductsViewModel>();

                 if (wsp == null)
                 {
                     WriteOffProductsViewModel vm = new WriteOffProductsViewModel();
                     vm.CurrentViewMode = ViewMode.EditView;
                     vm.IsCloseable = true;
                     Workspaces.Add(vm);
                     SetActiveWorkspace(vm);
                 }
                 else
                 {
                     SetActiveWorkspace(wsp);
                 }
             }
         }

         /// <summary>
         /// Handle the "Products.OrderProductsMessage" message.
         /// </summary>
         /// <param name="dummy">The dummy.</param>
         [MediatorMessageSink("Products.OrderProductsMessage")]
         void OrderProductsMessageSink(bool dummy)
         {
             using (new WaitCursor())
             {
                 // Single-instance tab; a new ordering view starts in edit mode.
                 var wsp = IsNewWorkSpaceItemAllowed<OrderProductsViewModel>();

                 if (wsp == null)
                 {
                     OrderProductsViewModel vm = new OrderProductsViewModel();
                     vm.CurrentViewMode = ViewMode.EditView;
                     vm.IsCloseable = true;
                     Workspaces.Add(vm);
                     SetActiveWorkspace(vm);
                 }
                 else
                 {
                     SetActiveWorkspace(wsp);
                 }
             }
         }

         /// <summary>
         /// Handle the "Products.SerialHistoryMessage" message.
         /// </summary>
         /// <param name="dummy">The dummy.</param>
         [MediatorMessageSink("Products.SerialHistoryMessage")]
         void SerialHistoryProductsMessageSink(bool dummy)
         {
             using (new WaitCursor())
             {
                 // Single-instance tab; a new serial history view starts in edit mode.
                 var wsp = IsNewWorkSpaceItemAllowed<SerialHistoryProductsViewModel>();

                 if (wsp == null)
                 {
                     SerialHistoryProductsViewModel vm = new SerialHistoryProductsViewModel();
                     vm.CurrentViewMode = ViewMode.EditView;
                     vm.IsCloseable = true;
                     Workspaces.Add(vm);
                     SetActiveWorkspace(vm);
                 }
                 else
                 {
                     SetActiveWorkspace(wsp);
                 }
             }
         }


         /// <summary>
         /// Handle the "Products.AssembleKitsetMessage" message.
         /// </summary>
         /// <param name="dummy">The dummy.</param>
         [MediatorMessageSink("Products.AssembleKitsetMessage")]
         void AssembleKitsetMessageSink(bool dummy)
         {
             using (new WaitCursor())
             {
                 // Single-instance tab; a new kitset assembly view starts in edit mode.
                 var wsp = IsNewWorkSpaceItemAllowed<AssembleKitsetViewModel>();

                 if (wsp == null)
                 {
                     AssembleKitsetViewModel vm = new AssembleKitsetViewModel();
                     vm.CurrentViewMode = ViewMode.EditView;
                     vm.IsCloseable = true;
                     Workspaces.Add(vm);
                     SetActiveWorkspace(vm);
                 }
                 else
                 {
                     SetActiveWorkspace(wsp);
                 }
             }
         }


         /// <summary>
         /// Handle the "Products.DisassembleKitsetMessage" message.
         /// </summary>
         /// <param name="dummy">The dummy.</param>
         [MediatorMessageSink("Products.DisassembleKitsetMessage")]
         void DisassembleKitsetMessageSink(bool dummy)
         {
             using (new WaitCursor())
             {
                 // Single-instance tab; a new kitset disassembly view starts in edit mode.
                 var wsp = IsNewWorkSpaceItemAllowed<DisassembleKitsetViewModel>();

                 if (wsp == null)
                 {
                     DisassembleKitsetViewModel vm = new DisassembleKitsetViewModel();
                     vm.CurrentViewMode = ViewMode.EditView;
                     vm.IsCloseable = true;
                     Workspaces.Add(vm);
                     SetActiveWorkspace(vm);
                 }
                 else
                 {
                     SetActiveWorkspace(wsp);
                 }
             }
         }

         /// <summary>
         /// Handle the "Products.SearchBarcodesMessage" message.
         /// </summary>
         /// <param name="dummy">The dummy.</param>
         [MediatorMessageSink("Products.SearchBarcodesMessage")]
         void SearchBarcodesMessageSink(bool dummy)
         {
             using (new WaitCursor())
             {
                 // Single-instance tab; the barcode search starts in enquire mode, unlike the
                 // other stock views.
                 var wsp = IsNewWorkSpaceItemAllowed<SearchProductBarcodesViewModel>();

                 if (wsp == null)
                 {
                     SearchProductBarcodesViewModel vm = new SearchProductBarcodesViewModel();
                     vm.CurrentViewMode = ViewMode.EnquireView;
                     vm.IsCloseable = true;
                     Workspaces.Add(vm);
                     SetActiveWorkspace(vm);
                 }
                 else
                 {
                     SetActiveWorkspace(wsp);
                 }
             }
         }

         /// <summary>
         /// Handle the "Products.StocktakeMessage" message.
         /// </summary>
         /// <param name="dummy">The dummy.</param>
         [MediatorMessageSink("Products.StocktakeMessage")]
         void StocktakeMessageSink(bool dummy)
         {
             using (new WaitCursor())
             {
                 // Single-instance tab; a new stocktake view starts in edit mode.
                 var wsp = IsNewWorkSpaceItemAllowed<StocktakeViewModel>();

                 if (wsp == null)
                 {
                     StocktakeViewModel vm = new StocktakeViewModel();
                     vm.CurrentViewMode = ViewMode.EditView;
                     vm.IsCloseable = true;
                     Workspaces.Add(vm);
                     SetActiveWorkspace(vm);
                 }
                 else
                 {
                     SetActiveWorkspace(wsp);
                 }
             }
         }

         /// <summary>
         /// Handle the "Products.ManagePricebooksMessage" message.
         /// </summary>
         /// <param name="dummy">The dummy.</param>
         [MediatorMessageSink("Products.ManagePricebooksMessage")]
         void ManagePricebooksMessageSink(bool dummy)
         {
             using (new WaitCursor())
             {
                 // Single-instance tab; a new pricebook view starts in edit mode.
                 var wsp = IsNewWorkSpaceItemAllowed<ManagePricebooksViewModel>();

                 if (wsp == null)
                 {
                     ManagePricebooksViewModel vm = new ManagePricebooksViewModel();
                     vm.CurrentViewMode = ViewMode.EditView;
                     vm.IsCloseable = true;
                     Workspaces.Add(vm);
                     SetActiveWorkspace(vm);
                 }
                 else
                 {
                     SetActiveWorkspace(wsp);
                 }
             }
         }
        #endregion

         #endregion

         #region Customers

         #region Customers
         /// <summary>
         /// Handle the "Customers.ManageCustomersMessage" message.
         /// </summary>
         /// <param name="openNewView">if set to <c>true</c> [open new view].</param>
         [MediatorMessageSink("Customers.ManageCustomersMessage")]
         private void ManageCustomersMessageSink(bool openNewView)
         {
             using (new WaitCursor())
             {
                 ICollectionView viewCV = CollectionViewSource.GetDefaultView(Workspaces);
                 var vm = (ManageCustomersViewModel)IsNewWorkSpaceItemAllowed<ManageCustomersViewModel>();

                 if (vm == null)
                 {
                     vm = new ManageCustomersViewModel();

                     foreach (var workspace in Workspaces)
                     {
                         if (workspace.GetType().Equals(typeof(AddEditCustomerViewModel)))
                         {
                             // A customer editor in edit view holds a lock, so the new management
                             // tab is opened without customer edit rights.
                             if (((AddEditCustomerViewModel)workspace).CurrentViewMode == ViewMode.EditView)
                             {
                                 vm.CanEditCustomer = false;
                                 break;
                             }
                         }
                     }

                     vm.IsCloseable = true;
                     Workspaces.Add(vm);
                 }

                 // Keyed by type name for ClearAutoOpenedTabs.
                 if (!openNewView)
                     AutoOpenedWorkSpaces[vm.GetType().Name] = vm;

                 SetActiveWorkspace(vm);
             }
         }

         /// <summary>
         /// Handle the "Customers.AddCustomerMessage" message.
         /// </summary>
         /// <param name="dummy">The dummy.</param>
         [MediatorMessageSink("Customers.AddCustomerMessage")]
         void AddCustomerMessageSink(bool dummy)
         {
             // Add mode is given customer ID 0.
             DisplayCustomerManage(ViewMode.AddView, 0);
         }

         /// <summary>
         /// Handle the "Customers.EditCustomerMessage" message.
         /// </summary>
         /// <param name="customerID">The customer ID.</param>
         [MediatorMessageSink("Customers.EditCustomerMessage")]
         void EditCustomerMessageSink(int customerID)
         {
             // Edit needs a non-zero ID; 0 opens nothing.
             DisplayCustomerManage(ViewMode.EditView, customerID);
         }
        
         /// <summary>
         /// Handle the "Customers.ViewCustomerMessage" message.
         /// </summary>
         /// <param name="customerID">The customer ID.</param>
         [MediatorMessageSink("Customers.ViewCustomerMessage")]
         void ViewCustomerMessageSink(int customerID)
         {
             // Enquire loads the customer by ID without a lock.
             DisplayCustomerManage(ViewMode.EnquireView, customerID);
         }

         /// <summary>
         /// Display Customer Manage View
         /// </summary>
         /// <param name="viewMode"></param>
         /// <param name="customerID"></param>
         private void DisplayCustomerManage(ViewMode viewMode, int customerID)
         {
             DOCustomer currentCustomer = null;

             // Single-instance: an open customer editor is selected whatever customer or mode was
             // asked for.
             var wsp = IsNewWorkSpaceItemAllowed<AddEditCustomerViewModel>();

             if (wsp != null)
             {
                 SetActiveWorkspace(wsp);
                 return;
             }

             AddEditCustomerViewModel vm = new AddEditCustomerViewModel();
             vm.MainVM = this;
             using (new WaitCursor())
             {
                 bool customerCreated = false;

                 switch (viewMode)
                 {
                     case ViewMode.EditView:
                         //ensure the customer ID has been supplied
                         try
                         {
                             // The lock key is the customer's full type name plus ID; ID 0 or a
                             // false lock result opens nothing.
                             if (customerID != 0 && CurrentClientHelper.ClientAudit.AcquireLockByType2(typeof(DOCustomer).FullName, customerID, false, true))
                             {
                                 // The full customer record is loaded once the lock is held.
                                 currentCustomer = CurrentClientHelper.ClientCustomers.GetCustomerByCustomerIDFull(customerID);
                                 Mediator.Instance.NotifyColleagues("Customers.EditingMessage", true);
                                 customerCreated = true;
                             }
                         }
                         catch (Exceptions.RecordLockException ex)
                         {
                             // Lock conflicts are reported with the Customer lock type.
                             Mediator.Instance.NotifyColleagues("Common.RecordLocked", new DORecordLockInfo(ex, RecordLockingType.Customer));
                         }
                         break;
                     case ViewMode.AddView:
                         // New customers are created on the server and explicitly marked not
                         // deleted.
                         currentCustomer = CurrentClientHelper.ClientCustomers.CreateCustomer(true);
                         currentCustomer.IsDeleted = false;
                         customerCreated = true;
                         break;
                     case ViewMode.EnquireView:
                         // Editing from the enquiry is allowed unless another customer editor tab
                         // is in edit view.
                         vm.CanEdit = true;
                         foreach (var workspace in Workspaces)
                         {
                             if (workspace.GetType().Equals(typeof(AddEditCustomerViewModel)))
                             {
                                 if (((AddEditCustomerViewModel)workspace).CurrentViewMode == ViewMode.EditView)
                                 {
                                     vm.CanEdit = false;
                                     break;
                                 }
                             }
                         }
                         currentCustomer = CurrentClientHelper.ClientCustomers.GetCustomerByCustomerIDFull(customerID);
                         customerCreated = true;
                         break;
                 }

                 if (customerCreated)
                 {
                     vm.IsCloseable = true;
                     //Associate the current entity with the vm
                     vm.CurrentCustomer = currentCustomer;
                     vm.CurrentViewMode = viewMode;
                     // PromptNotes must not be null; a non-blank note is shown in a message box
                     // before the tab is added.
                     if (currentCustomer.PromptNotes.Trim().Length > 0)
                     {
                         _messageBoxService.ShowInformation(currentCustomer.PromptNotes);
                     }
                     Workspaces.Add(vm);
                     // The tab is selected only when docked and when pop-up data-entry windows are
                     // not preferred.
                     if (!vm.IsFloat && !CurrentUserSession.UserPreferenceContext.System_DataEntryWindowsPopup)
                         SetActiveWorkspace(vm);
                 }
             }
         }

         /// <summary>
         /// Handle the "Customers.SetupMessage" message.
         /// </summary>
         /// <param name="dummy">The dummy.</param>
         [MediatorMessageSink("Customers.SetupMessage")]
         void DisplayCustomersSetupMessageSink(bool dummy)
         {    
             CustomerSetupViewModel vm = null;
             bool? result;
             using (new WaitCursor())
             {
                 vm = new CustomerSetupViewModel();
                 // BeginEdit is called before the modal dialog so that cancelling restores the
                 // previous values.
                 vm.BeginEdit();
                 result = _uiVisualizerService.ShowDialog("Common.GenericWindow", vm);
             }

             // Only an explicit true commits; false or null cancel.
             if (result.HasValue && result.Value == true)
                 vm.EndEdit();
             else
                 vm.CancelEdit();
         }

        /// <summary>
        /// Shows the customer picker as a modal dialog; the picked result is not handled here.
        /// </summary>
        [MediatorMessageSink("Customers.SelectCustomerMessage")]
        void SelectCustomerMessageSink(bool dummy)
        {
            SelectCustomerViewModel vm = new SelectCustomerViewModel();

            _uiVisualizerService.ShowDialog("Common.GenericWindow", vm);
        }

         /// <summary>
         /// Handle the "Customers.PendingInvoicesMessage" message.
         /// </summary>
         /// <param name="customer">The customer.</param>
         [MediatorMessageSink("Customers.PendingInvoicesMessage")]
         void CustomerPendingInvoicesMessageSink(DOCustomer customer)
         {
             // Opens pending invoices for a customer, or for all customers when the message
             // carries null. A tab is selected only when this call creates and adds it.
             var wsp = IsNewWorkSpaceItemAllowed<CustomerPendingInvoicesViewModel>() as CustomerPendingInvoicesViewModel;
            bool bCanSetActive = false;
             if (wsp == null)
             {
                 wsp = new CustomerPendingInvoicesViewModel();
                 // With a customer, the tab is added only if that customer has pending
                 // transactions, so an empty result opens nothing.
                 if (customer != null)
                 {
                     wsp.CustomerCode = customer.CustomerCode;
                     wsp.SelectedCustomer = customer;
                     if (wsp.Transactions.Count > 0)
                     {
                         Workspaces.Add(wsp);

                         bCanSetActive = true;

                     }
                 }
                 else
                 { 
                     // Without a customer the tab is always added.
                     Workspaces.Add(wsp);
                     bCanSetActive = true;
                 }
             }

            // An existing tab found by the lookup is not selected here, because bCanSetActive
            // stays false for it.
            if (bCanSetActive && !wsp.IsFloat && !CurrentUserSession.UserPreferenceContext.System_DataEntryWindowsPopup) 
                 SetActiveWorkspace(wsp);
         }

         /// <summary>
         /// Handle the "Customers.PendingQuotesCustomerMessage" message.
         /// </summary>
         /// <param name="customer">The customer.</param>
         [MediatorMessageSink("Customers.PendingQuotesCustomerMessage")]
        void CustomersPendingQuotesCustomersMessageSink(DOCustomer customer)
         {
             // Opens pending quotes for a customer, or for all when null. With a customer, the new
             // tab is added only if quotes exist.
             var wsp = IsNewWorkSpaceItemAllowed<CustomerPendingQuotesViewModel>() as CustomerPendingQuotesViewModel;

             if (wsp == null)
             {
                 wsp = new CustomerPendingQuotesViewModel();
                 if (customer != null)
                 {
                     wsp.CustomerCode = customer.CustomerCode;
                     wsp.SelectedCustomer = customer;
                     if (wsp.PendingQuotes.Count > 0 )
                     {
                         Workspaces.Add(wsp);                       
                     }
                 }
                 else
                 {
                     Workspaces.Add(wsp);                   
                 }
             }

             // The selection here does not depend on whether the tab was just added.
             if (!wsp.IsFloat && !CurrentUserSession.UserPreferenceContext.System_DataEntryWindowsPopup) 
                 SetActiveWorkspace(wsp);
         }

         /// <summary>
         /// Handle the "Customers.PendingQuotesAllMessage " message.
         /// </summary>
         /// <param name="dummy">The dummy.</param>
         [MediatorMessageSink("Customers.PendingQuotesAllMessage ")]
         void CustomersPendingQuotesAllMessageSink(bool dummy)
         {
             // Reuses or adds the all-quotes tab and always selects it.
             var wsp = IsNewWorkSpaceItemAllowed<ManagePendingQuotesViewModel>() as ManagePendingQuotesViewModel;

             if (wsp == null)
             {
                 wsp = new ManagePendingQuotesViewModel();
                 Workspaces.Add(wsp);
             }

             SetActiveWorkspace(wsp);
         }

         /// <summary>
         /// Handle the "Customers.DeleteExpiredQuotesMessage" message.
         /// </summary>
         /// <param name="dummy">The dummy.</param>
         [MediatorMessageSink("Customers.DeleteExpiredQuotesMessage")]
         void Customers_DeleteExpiredQuotesMessageSink(bool dummy)
         {
             // An open tab of this type is reused as the dialog's view model; otherwise a new one
             // is made. Either way it is shown modally rather than as a tab.
             var wsp = IsNewWorkSpaceItemAllowed<DeleteExpiredQuotesViewModel>() as DeleteExpiredQuotesViewModel;

             if (wsp == null)
             {
                 wsp = new DeleteExpiredQuotesViewModel();
             }

             _uiVisualizerService.ShowDialog("Common.GenericWindow", wsp);
         }

         /// <summary>
         /// Handle the "Customers.DuplicateQuoteMessage" message.
         /// </summary>
         /// <param name="quote">The quote.</param>
         [MediatorMessageSink("Customers.DuplicateQuoteMessage")]
         void Customers_DeleteExpiredQuotesMessageSink(DOCustomerQuote quote)
         {
             // Shows the duplicate-quote dialog for the given quote.
             CustomerDuplicateQuoteViewModel vm = new CustomerDuplicateQuoteViewModel();
             vm.CurrentQuote = quote;

             _uiVisualizerService.ShowDialog("Common.GenericWindow", vm);
         }

         /// <summary>
         /// Handle the "Customers.ManageInvoicesMessage" message.
         /// </summary>
         /// <param name="dummy">The dummy.</param>
         [MediatorMessageSink("Customers.ManageInvoicesMessage")]
         void Customers_ManageInvoicesMessageSink(bool dummy)
         {
             // Reuses or adds the invoice management tab and always selects it.
             var wsp = IsNewWorkSpaceItemAllowed<ManageInvoicesViewModel>() as ManageInvoicesViewModel;

             if (wsp == null)
             {
                 wsp = new ManageInvoicesViewModel();
                 Workspaces.Add(wsp);
             }

             SetActiveWorkspace(wsp);
         }

         /// <summary>
         /// Handle the "Customers.ManageBackordersMessage" message.
         /// </summary>
         /// <param name="dummy">The dummy.</param>
         [MediatorMessageSink("Customers.ManageBackordersMessage")]
         void Customers_ManageBackordersMessageSink(bool dummy)
         {
             // Reuses or adds the backorder management tab and always selects it.
             var wsp = IsNewWorkSpaceItemAllowed<ManageBackordersViewModel>() as ManageBackordersViewModel;

             if (wsp == null)
             {
                 wsp = new ManageBackordersViewModel();
                 Workspaces.Add(wsp);
             }

             SetActiveWorkspace(wsp);
         }

         /// <summary>
         /// Handle the "Customers.ProductHistoryMessage" message.
         /// </summary>
         /// <param name="customer">The customer.</param>
         [MediatorMessageSink("Customers.ProductHistoryMessage")]
         void Customers_ManageProductHistoryMessageSink(DOCustomer customer)
         {

             var wsp = IsNewWorkSpaceItemAllowed<CustomerProductHistoryViewModel>() as CustomerProductHistoryViewModel;
        
             bool bCanSetActive = false;
             if (wsp == null)
             {
                 // The customer is passed to the constructor, even when it is null.
                 wsp = new CustomerProductHistoryViewModel(customer);
                 if (customer != null)
                 {
                     Workspaces.Add(wsp);
                     bCanSetActive = true;
                 }
             
             }

             // An existing tab is not reselected here, since bCanSetActive is set only when a tab
             // is added.
             if (bCanSetActive && !wsp.IsFloat && !CurrentUserSession.UserPreferenceContext.System_DataEntryWindowsPopup)
                 SetActiveWorkspace(wsp);
            
         }

         /// <summary>
         /// Handle the "Customers.ManagePaymentsMessage" message.
         /// </summary>
         /// <param name="customer">The customer.</param>
         [MediatorMessageSink("Customers.ManagePaymentsMessage")]
         void Customers_ManagePaymentsMessage(DOCustomer customer)
         {
             // Opens the payments tab, with the customer preselected when one is given; a new tab
             // is always added.
             var wsp = IsNewWorkSpaceItemAllowed<CustomerPaymentViewModel>() as CustomerPaymentViewModel;

             bool bCanSetActive = false;
             if (wsp == null)
             {
                 wsp = new CustomerPaymentViewModel();
                 if (customer != null)
                 {
                     wsp.CustomerCode = customer.CustomerCode;
                     wsp.SelectedCustomer = customer;
                 }
                 Workspaces.Add(wsp);
                bCanSetActive = true;
             }

             // Only a newly added, docked tab is selected, and only when pop-up data-entry windows
             // are not preferred.
             if (bCanSetActive && !wsp.IsFloat && !CurrentUserSession.UserPreferenceContext.System_DataEntryWindowsPopup) 
                 SetActiveWorkspace(wsp);
         }

         /// <summary>
         /// Handle the "Customers.PrintStatementsMessage" message.
         /// </summary>
         /// <param name="dummy">The dummy.</param>
         [MediatorMessageSink("Customers.PrintStatementsMessage")]
         void Customers_PrintStatementsMessageSink(bool dummy)
         {
             // Shows statement printing as a modal dialog, reusing an open tab instance of the
             // type if there is one.
             var wsp = IsNewWorkSpaceItemAllowed<CustomerPrintStatementsViewModel>() as CustomerPrintStatementsViewModel;

             if (wsp == null)
             {
                 wsp = new CustomerPrintStatementsViewModel();
             }

             _uiVisualizerService.ShowDialog("Common.GenericWindow", wsp);
         }

         /// <summary>
         /// The sink name joins the parts with an underscore rather than a dot, and senders must
         /// use it exactly. The sink shows invoice and credit note matching as a modal dialog.
         /// </summary>
         [MediatorMessageSinkAttribute("Customers_MatchInvoicesToCreditNotesMessage")]
         private void Sink(bool dummy)
         {
             var wsp = IsNewWorkSpaceItemAllowed<MatchInvoicesToCreditNotesViewModel>() as MatchInvoicesToCreditNotesViewModel;

             if (wsp == null)
             {
                 wsp = new MatchInvoicesToCreditNotesViewModel();
             }

             _uiVisualizerService.ShowDialog("Common.GenericWindow", wsp);
         }

        /// <summary>
        ///  Handle the "Customers_FinanceChargesMessage" message.
        /// </summary>
        /// <param name="dummy"></param>
         [MediatorMessageSinkAttribute("Customers_FinanceChargesMessage")]
         private void Customers_FinanceChargesMessageSink(bool dummy)
         {
             // Same dialog pattern: an open instance is reused, otherwise a new one is shown
             // modally.
             var wsp = IsNewWorkSpaceItemAllowed<CustomerFinanceChargesViewModel>() as CustomerFinanceChargesViewModel;

             if (wsp == null)
             {
                 wsp = new CustomerFinanceChargesViewModel();
             }

             _uiVisualizerService.ShowDialog("Common.GenericWindow", wsp);
         }

         /// <summary>
         /// Handle the "Customers.EnterAdjustmentMessage" message.
         /// </summary>
         /// <param name="dummy">The dummy.</param>
         [MediatorMessageSinkAttribute("Customers.EnterAdjustmentMessage")]
         private void Customers_EnterAdjustmentMessageSink(bool dummy)
         {
             // Same dialog pattern for customer adjustments.
             var wsp = IsNewWorkSpaceItemAllowed<CustomerEnterAdjustmentViewModel>() as CustomerEnterAdjustmentViewModel;

             if (wsp == null)
             {
                 wsp = new CustomerEnterAdjustmentViewModel();
             }

             _uiVisualizerService.ShowDialog("Common.GenericWindow", wsp);
         }

         /// <summary>
         /// Handle the "Customers.CreditManagementMessage" message.
         /// </summary>
         /// <param name="dummy">The dummy.</param>
         [MediatorMessageSinkAttribute("Customers.CreditManagementMessage")]
         private void Customer_CreditManagementMessageSink(bool dummy)
         {
             // Same dialog pattern for credit management.
             var wsp = IsNewWorkSpaceItemAllowed<CustomerCreditManagementViewModel>() as CustomerCreditManagementViewModel;

             if (wsp == null)
             {
                 wsp = new CustomerCreditManagementViewModel();
             }

             _uiVisualizerService.ShowDialog("Common.GenericWindow", wsp);
         }

         /// <summary>
         /// Handle the "Customers.ElectronicMarketingMessage" message.
         /// </summary>
         /// <param name="dummy">The dummy.</param>
         [MediatorMessageSinkAttribute("Customers.ElectronicMarketingMessage")]
         private void Customers_ElectronicMarketingMessageSink(bool dummy)
         {
             // Unlike its neighbours, electronic marketing opens as a tab: reused if open,
             // otherwise added, and always selected.
             var wsp = IsNewWorkSpaceItemAllowed<CustomerElectronicMarketingViewModel>() as CustomerElectronicMarketingViewModel;

             if (wsp == null)
             {
                 wsp = new CustomerElectronicMarketingViewModel();
                 Workspaces.Add(wsp);
             }

             SetActiveWorkspace(wsp);
         }
         #endregion
         #endregion

         #region Financials

        /// <summary>
        /// Handle the "Financial.CloseFinancialYear" message.
        /// </summary>
        /// <param name="dummy">The dummy.</param>
         [MediatorMessageSink("Financial.CloseFinancialYear")]
         void CloseFinancialYearMessageSink(bool dummy)
         {
             try
             {
                 //acquire a lock so that another user cannot close off the FY at the same time
                 if (CurrentClientHelper.ClientAudit.AcquireLockByType2("Financial.FinancialYearCloseOff", "Financial.FinancialYearCloseOff", true, false))
                 {
                     // The current year start comes from the base-class setting context; the new
                     // start shown to the user is exactly one year later.
                     DateTime currFinYear = CurrentApplicationSettingContext.System_FinancialYear;

                     StringBuilder warnMsg = new StringBuilder();
                     warnMsg.Append("Close Off Financial Year").AppendLine().AppendLine()
                         .AppendFormat("This process will move the Financial Year ahead by one year. The system keeps prior financial years history for {0} years.", CurrentApplicationSettingContext.Financials_YearsToKeepData).AppendLine().AppendLine()
                         .Append("** Warning! Please Make a Backup before proceeding. **").AppendLine().AppendLine()
                         .AppendFormat("The current Financial Year started on: {0} ", currFinYear.ToShortDateString()).AppendLine()
                         .AppendFormat(String.Format("The NEW Financial Year will start on: {0} ", currFinYear.AddYears(1).ToShortDateString())).AppendLine().AppendLine()
                         .Append("Are you sure you wish to close the current Financial Year?");

                     // First confirmation, showing the years of history kept and both start dates.
                     if (_messageBoxService.ShowYesNo(warnMsg.ToString(), CustomDialogIcons.Information) == CustomDialogResults.Yes)
                     {
                         //Make sure they have taken a backup
                         if (_messageBoxService.ShowYesNo("Have you made a Backup?", CustomDialogIcons.Question) == CustomDialogResults.Yes)
                         {
                             // The year being closed ends the day before the same date one year
                             // after the current start.
                             string message = String.Format("Close off the Financial Year ending {0}", currFinYear.AddYears(1).AddDays(-1).ToShortDateString()) + Environment.NewLine + Environment.NewLine + "Are you sure?";

                             if (_messageBoxService.ShowYesNo(message, CustomDialogIcons.Question) == CustomDialogResults.Yes)
                             {
                                 bool result = false;

                                 // The close-off runs inside a progress window owned by this view
                                 // model, which shows the status text while the server works.
                                 IProgressContext progressContext = _uiVisualizerService.CreateProgressWindow("Common.ProgressDialog", this);
                                 progressContext.UpdateStatus(String.Format("Closing Financial Year.{0}Please wait ...", Environment.NewLine));
                                 progressContext.StartJob(() =>
                                 {
                                     DateTime toDate = GlobalConstants.MinimumDate;
                                     // The server call runs inside the progress job;
                                     // GlobalConstants.MinimumDate is passed as the date argument.
                                     result = CurrentClientHelper.ClientAdmin.CloseFinancialYear(true, false, toDate);                                     
                                 }, true);
                                 
                                 // Blocks until the job finishes and the progress window closes.
                                 progressContext.ShowDialog();

                                 // A failure inside the job is rethrown here, so it reaches the
                                 // catch below for logging and display.
                                 if (progressContext.Error != null)
                                     throw progressContext.Error;

                                 // Broadcasts a settings change so that the cached setting context
                                 // is dropped and the new year is read next time.
                                 Mediator.Instance.NotifyColleagues("Admin.AppSettingsChangedMessage", true);
                                 
                                 // The server's boolean picks between the success and failure
                                 // messages.
                                 if (result)
                                 _messageBoxService.ShowInformation("Financial Year has been closed successfully.");
                                 else
                                     _messageBoxService.ShowInformation(String.Format("There was a problem closing the Financial Year.{0}{1}", Environment.NewLine, progressContext.Error != null ? progressContext.Error.Message : string.Empty));
                             }
                         }
                     }
                 }
                 else
                 {
                     _messageBoxService.ShowInformation("There is already a Financial Year close off in progress by another user. Please wait for that to complete.");
                 }
             }
             catch(Exception ex)
             {
                 // Errors are classified by ExceptionHelper, logged and shown with their message.
                 ExceptionHelper.CheckExceptionType(ex, typeof(Infusion.CommonUtilities.Exceptions.GlobalException));
                 CurrentClientHelper.ClientAudit.LogException(ex, EventCategory.General);
                _messageBoxService.ShowError(ex.Message);
             } 
             finally 
             {
                 //release the lock
                 CurrentClientHelper.ClientAudit.ReleaseLockByType2("Financial.FinancialYearCloseOff", "Financial.FinancialYearCloseOff", CurrentUserSession.User.UserID);
             }
         }

        /// <summary>
        /// Handle the "Financial.AccountAdd" message.
        /// </summary>
        /// <param name="items">The items.</param>
         [MediatorMessageSink("Financial.AccountAdd")]
         void FinAccountAddMessageSink(object[] items)
         {
             // Items carry the is-new flag, the selected account and the nearest account, in that
             // order.
             DisplayAccountManage(ViewMode.AddView, FinAccountViewTypes.GeneralAccount, items);
         }

        /// <summary>
        /// Handle the "Financial.AccountEdit" message.
        /// </summary>
        /// <param name="items">The items.</param>
         [MediatorMessageSink("Financial.AccountEdit")]
         void FinAccountEditMessageSink(object[] items)
         {
             DisplayAccountManage(ViewMode.EditView, FinAccountViewTypes.GeneralAccount, items);

         }

        /// <summary>
        /// Handle the "Financial.AccountView" message.
        /// </summary>
        /// <param name="items">The items.</param>
         [MediatorMessageSink("Financial.AccountView")]
         void FinAccountViewMessageSink(object[] items)
         {
             DisplayAccountManage(ViewMode.EnquireView, FinAccountViewTypes.GeneralAccount, items);
         }

        /// <summary>
        /// Handle the "Financial.AccountDuplicate" message.
        /// </summary>
        /// <param name="items">The items.</param>
        [MediatorMessageSink("Financial.AccountDuplicate")]
        private void FinAccountDuplicateMessageSink(object[] items)
        {
             // Copies a general ledger account into a new unsaved account placed next to the
             // source. Items[1] is the source and items[2] the neighbour used for the sort number;
             // both must be non-null.
             FinAccountViewModel vm = new FinAccountViewModel();
             DOFinAccountGL selAccount = items[1] as DOFinAccountGL;
             DOFinAccountGL nearestAccount = items[2] as DOFinAccountGL;
             // The source is reloaded from the server and loaded into the view model before
             // cloning, so the copy starts from current data.
             selAccount = SetupExistingAccountForVM(selAccount.AccountID, selAccount, vm, FinAccountViewTypes.GeneralAccount);

             //Duplicate Account
             vm.AccountGL = new DOFinAccountGL();
             // DeepClone gives an independent copy, so changes to the duplicate do not reach the
             // loaded source.
             vm.AccountGL = GlobalFunctions.DeepClone<DOFinAccountGL>(selAccount);

             //reset the metadata back to 0, the save will fail otherwise
             vm.AccountGL.Version = 0;
             vm.AccountGL.CreatedDate = GlobalConstants.MinimumDate;
             vm.AccountGL.CreatedBy = 0;
             vm.AccountGL.UpdatedDate = GlobalConstants.MinimumDate;
             vm.AccountGL.UpdatedBy = 0;
            
             // The account code is cleared so that the user has to enter a new one.
             vm.AccountCode.DataValue = String.Empty;
             // The server picks a sort number between the source and the nearest account, so the
             // copy lands beside the source.
             vm.AccountGL.SortNumber = CurrentClientHelper.ClientFinancial.GetNewSortNumber(selAccount.AccountID, nearestAccount.AccountID);
             // ID 0 marks the account as not yet saved.
             vm.AccountGL.AccountID = 0;

             // A cloned bank account detail also gets its ID and version reset, and the view
             // switches to the bank account layout.
             if (vm.AccountGL.BankAccount != null)
             {
                 vm.AccountViewType = FinAccountViewTypes.BankAccount;
                vm.AccountGL.BankAccount.AccountID = 0;
                vm.AccountGL.BankAccount.Version = 0;
             }
             else
             {
                 vm.AccountViewType = FinAccountViewTypes.GeneralAccount;
             }
               
             vm.CurrentViewMode = ViewMode.AddView;

             vm.IsCloseable = true;
             // There is no single-instance check on this path, so the copy opens even if an
             // account tab is already open.
             Workspaces.Add(vm);
             SetActiveWorkspace(vm);

        }

        /// <summary>
        /// Handle the "Financial.AccountGroupEdit" message.
        /// </summary>
        /// <param name="items">The items.</param>
         [MediatorMessageSink("Financial.AccountGroupEdit")]
         void FinGroupAccountEditMessageSink(object[] items)
         {
             // Group edits use the Grouping view, which also loads the totalling account's
             // visibility.
             DisplayAccountManage(ViewMode.EditView, FinAccountViewTypes.Grouping, items);
         }

        /// <summary>
        /// Handle the "Financial.AccountGroupView" message.
        /// </summary>
        /// <param name="items">The items.</param>
         [MediatorMessageSink("Financial.AccountGroupView")]
         void FinGroupAccountViewMessageSink(object[] items)
         {
             DisplayAccountManage(ViewMode.EnquireView, FinAccountViewTypes.Grouping, items);
         }

        /// <summary>
        /// Handle the "Financial.AccountBankEdit" message.
        /// </summary>
        /// <param name="items">The items.</param>
         [MediatorMessageSink("Financial.AccountBankEdit")]
         void FinBankAccountEditMessageSink(object[] items)
         {
             // Explicit bank account edit, in the bank account view.
             DisplayAccountManage(ViewMode.EditView, FinAccountViewTypes.BankAccount, items);
         }

        /// <summary>
        /// Handle the "Financial.AccountBankView" message.
        /// </summary>
        /// <param name="items">The items.</param>
         [MediatorMessageSink("Financial.AccountBankView")]
         void FinBankAccountViewMessageSink(object[] items)
         {
             DisplayAccountManage(ViewMode.EnquireView, FinAccountViewTypes.BankAccount, items);
         }

         /// <summary>
         /// Display Account Manage View
         /// </summary>
         /// <param name="viewMode">View Mode</param>
         /// <param name="variantView">Varaint of a View</param>
         /// <param name="items">items</param>
         void DisplayAccountManage(ViewMode viewMode, FinAccountViewTypes variantView, object[] items)
         {
             bool isNewAccount = Convert.ToBoolean(items[0]);
             // The as-casts give null for anything that is not a DOFinAccountGL; add mode handles
             // nulls, while edit and enquire dereference the selected account.
             DOFinAccountGL selectedAccount = items[1] as DOFinAccountGL;
             DOFinAccountGL nearestAccount = items[2] as DOFinAccountGL;

             DisplayAccountManage(viewMode, variantView, isNewAccount, selectedAccount, nearestAccount);
         }

         /// <summary>
         /// Display Account Manage View
         /// </summary>
         /// <param name="viewMode">View Mode</param>
         /// <param name="variantView">Varaint of a View</param>
         /// <param name="isNewAccount">Is new account</param>
         /// <param name="selectedAccount">selected account</param>
         /// <param name="nearestAccount">nearest account</param>
         void DisplayAccountManage(ViewMode viewMode, FinAccountViewTypes variantView, bool isNewAccount, DOFinAccountGL selectedAccount, DOFinAccountGL nearestAccount)
         {
             // Single-instance: an open account editor is selected and the request is dropped.
             FinAccountViewModel vm = (FinAccountViewModel)IsNewWorkSpaceItemAllowed<FinAccountViewModel>();

             if (vm != null)
             {
                 SetActiveWorkspace(vm);
                 return;
             }

             vm = new FinAccountViewModel();
             // Gives the editor a reference back to this shell view model.
             vm.MainVM = this;
             bool accountCreated = false;

             switch (viewMode)
             {
                 #region View Mode
                 case ViewMode.EditView:
                     //lock the account for editing
                     try
                     {
                         // The lock key is the account's full type name plus account ID. A false
                         // result opens nothing; selectedAccount must not be null here.
                         if (CurrentClientHelper.ClientAudit.AcquireLockByType2(typeof(DOFinAccountGL).FullName, selectedAccount.AccountID, false, true))
                         {
                             // Other colleagues are told before the account is loaded into the
                             // editor.
                             Mediator.Instance.NotifyColleagues("Financial.AccountEditingMessage", true);

                             // Reloads the account from the server into the view model; the
                             // returned object replaces the one from the message.
                             selectedAccount = SetupExistingAccountForVM(selectedAccount.AccountID, selectedAccount, vm, variantView);

                             accountCreated = true;
                         }
                     }
                     catch (Exceptions.RecordLockException ex)
                     {
                         // Lock conflicts are reported with the FinancialAccount lock type.
                         Mediator.Instance.NotifyColleagues("Common.RecordLocked", new DORecordLockInfo(ex, RecordLockingType.FinancialAccount));
                     }
                     break;
                 case ViewMode.AddView:
                     //first the new account
                     vm.AccountGL = CurrentClientHelper.ClientFinancial.CreateGLAccount();

                     // With both a selected and a nearest account, the new account shares the
                     // selected one's parent and gets a sort number between the two; otherwise it
                     // gets sort number 1 and keeps its default parent.
                     if (selectedAccount != null && nearestAccount != null)
                     {
                         vm.AccountGL.ParentID = selectedAccount.ParentID;
                         vm.AccountGL.SortNumber = CurrentClientHelper.ClientFinancial.GetNewSortNumber(selectedAccount.AccountID, nearestAccount.AccountID);
                     }
                     else
                     {
                         vm.AccountGL.SortNumber = 1;
                     }

                     accountCreated = true;

                     break;
                 case ViewMode.EnquireView:
                     // Enquiry loads the account the same way as edit but without a lock, and it
                     // may therefore show a copy another user is editing.
                     selectedAccount = SetupExistingAccountForVM(selectedAccount.AccountID, selectedAccount, vm, variantView);
                     // Editing from the enquiry is allowed unless another account editor tab is in
                     // edit view.
                     vm.CanEditAccount = true;
                     foreach (var workspace in Workspaces)
                     {
                         if (workspace.GetType().Equals(typeof(FinAccountViewModel)))
                         {
                             if (((FinAccountViewModel)workspace).CurrentViewMode == ViewMode.EditView)
                             {
                                 vm.CanEditAccount = false;
                                 break;
                             }
                         }
                     }

                     accountCreated = true;

                     break;
                     #endregion
             }


             if (accountCreated)
             {
                 vm.CurrentViewMode = viewMode;

                 // For an enquiry, accounts whose object type Member equals 1 open on tab index 4
                 // instead of the default tab.
                 if (viewMode == ViewMode.EnquireView)
                 {
                     if (selectedAccount.FinObjectType.Member == 1)
                         vm.CurrentTabIndex = 4;
                 }

                 //Change the view type if this is a bank account
                 if (variantView == FinAccountViewTypes.GeneralAccount && vm.AccountGL.BankAccount != null)
                     variantView = FinAccountViewTypes.BankAccount;

                 vm.AccountViewType = variantView;

                 vm.IsCloseable = true;
                 Workspaces.Add(vm);

                 // Selected as a tab whatever the float preference.
                 SetActiveWorkspace(vm);
             }
         }

         /// <summary>
         /// Setups the account for Editing or Viewing
         /// </summary>
         /// <param name="selectedAccountID">Selected Account ID</param>
         /// <param name="selectedAccount">Selected account</param>
         /// <param name="localViewModel">Local view model</param>
         /// <param name="accountViewType">Account view type</param>
         /// <returns></returns>
         private DOFinAccountGL SetupExistingAccountForVM(int selectedAccountID, DOFinAccountGL selectedAccount, FinAccountViewModel localViewModel, FinAccountViewTypes accountViewType)
         {
             //Get the selected account for editing
             selectedAccount = CurrentClientHelper.ClientFinancial.GetGLAccount(selectedAccountID);

             //now update our View Models data
             localViewModel.AccountID = selectedAccountID;
             // The view model gets the freshly loaded object, which the caller also receives.
             localViewModel.AccountGL = selectedAccount;


             // Only groupings have a totalling account; for other view types ShowTotalingAccount
             // is left unchanged.
             if (accountViewType == FinAccountViewTypes.Grouping)
             {
                 DOFinAccountGL declaredTotalAccount = CurrentClientHelper.ClientFinancial.GetTotalingAccount(localViewModel.AccountGL);
                 // With no totalling account defined, the flag keeps its current value.
                 if (declaredTotalAccount != null)
                 {
                     localViewModel.ShowTotalingAccount = declaredTotalAccount.Visible;
                 }
             }

             return selectedAccount;
         }

        /// <summary>
        /// Handle the "Financial.SetupMessage" message.
        /// </summary>
        /// <param name="selectedTab">The selected tab.</param>
         [MediatorMessageSink("Financial.SetupMessage")]
         void FinancialSetupMessageSink(FinSetupViewModel.FinSettingTabs selectedTab)
         {
                 FinSetupViewModel vm = null;
                 bool? result;
                 using (new WaitCursor())
                 {
                     vm = new FinSetupViewModel();
                     // The tab is chosen before the setting context is reset and put into edit
                     // mode.
                     vm.FinSettingTab = selectedTab;
                     CurrentApplicationSettingContext = null;
                     vm.CurrentApplicationSettingContext.BeginEdit();
                     result = _uiVisualizerService.ShowDialog("Common.GenericWindow", vm);
                 }
                 // Only an explicit true commits; false or null cancel.
                 if (result.HasValue && result.Value == true)
                 {
                     vm.CurrentApplicationSettingContext.EndEdit();
                 }
                 else
                 {
                     vm.CurrentApplicationSettingContext.CancelEdit();
                 }
         }

         #region Journals

        /// <summary>
        /// Handle the "Financial.ManageJournalBatches" message.
        /// </summary>
        /// <param name="dummy">The dummy.</param>
         [MediatorMessageSink("Financial.ManageJournalBatches")]
         void FinManageJournalsMessageSink(bool dummy)
         {
             using (new WaitCursor())
             {
                 // Standard single-instance tab for journal batches.
                 var wsp = IsNewWorkSpaceItemAllowed<FinJournalBatchesViewModel>();

                 if (wsp != null)
                 {
                     var vm = (FinJournalBatchesViewModel)wsp;
                     SetActiveWorkspace(wsp);
                 }
                 else
                 {
                     FinJournalBatchesViewModel vm = new FinJournalBatchesViewModel();
                     vm.IsCloseable = true;
                     Workspaces.Add(vm);
                     SetActiveWorkspace(vm);
                 }
             }
         }

        /// <summary>
        /// Handle the "Financial.JournalBatchAdd" message.
        /// </summary>
        /// <param name="dummy">The dummy.</param>
         [MediatorMessageSink("Financial.JournalBatchAdd")]
         void FinJournalBatchAddMessageSink(int dummy)
         {
             // Add mode is given batch ID 0.
             DisplayJournalBatchManage(ViewMode.AddView, 0);
         }

        /// <summary>
        /// Handle the "Financial.JournalBatchEdit" message.
        /// </summary>
        /// <param name="journalBatchID">The journal batch ID.</param>
         [MediatorMessageSink("Financial.JournalBatchEdit")]
         void FinJournalBatchEditMessageSink(int journalBatchID)
         {
             // Edit needs a lock on the batch ID before the batch is loaded.
             DisplayJournalBatchManage(ViewMode.EditView, journalBatchID);
         }

        /// <summary>
        /// Handle the "Financial.JournalBatchView" message.
        /// </summary>
        /// <param name="journalBatchID">The journal batch ID.</param>
         [MediatorMessageSink("Financial.JournalBatchView")]
         void FinJournalBatchViewMessageSink(int journalBatchID)
         {
             DisplayJournalBatchManage(ViewMode.EnquireView, journalBatchID);
         }

         /// <summary>
         /// Display Journal Batch Manage View
         /// </summary>
         /// <param name="viewMode">View mode</param>
         /// <param name="journalBatchID">Journal batch ID</param>
         private void DisplayJournalBatchManage(ViewMode viewMode, int journalBatchID)
         {
             // Defaults to an empty batch object, replaced by each mode that succeeds.
             DOFinJournalBatch currentJournalBatch = new DOFinJournalBatch();
             FinJournalBatchAddEditViewModel vm = new FinJournalBatchAddEditViewModel();

             using (new WaitCursor())
             {
                 bool journalCreated = false;

                 switch (viewMode)
                 {
                     case ViewMode.EditView:
                         try
                         {
                             // The lock key is the batch's full type name plus batch ID; a false
                             // result opens nothing.
                             if (CurrentClientHelper.ClientAudit.AcquireLockByType2(typeof(DOFinJournalBatch).FullName, journalBatchID, false, true))
                             {
                                currentJournalBatch = CurrentClientHelper.ClientFinancial.GetJournalBatchByID(journalBatchID);

                                vm.CurrentViewMode = ViewMode.EditView;

                                // The notification name ends in a space, and Mediator matches
                                // exactly, so listeners must use the same string.
                                Mediator.Instance.NotifyColleagues("Financial.JournalBatchEditingMessage ", true);

                                journalCreated = true;
                             }
                         }
                         catch (Exceptions.RecordLockException ex)
                         {
                             // Lock conflicts are reported with the FinancialJournalBatch lock
                             // type.
                             Mediator.Instance.NotifyColleagues("Common.RecordLocked", new DORecordLockInfo(ex, RecordLockingType.FinancialJournalBatch));
                         }
                         break;
                     case ViewMode.AddView:

                         // A new batch comes from the server and needs no lock.
                         currentJournalBatch = CurrentClientHelper.ClientFinancial.CreateJournalBatch();
                         journalCreated = true;

                         break;
                     case ViewMode.EnquireView:
                         //Check if the current user has a journal batch already open in edit mode. 
                         //we can't allow this type of behaviour
                         vm.CanEditBatch = true;
                         foreach (var workspace in Workspaces)
                         {
                             if (workspace.GetType().Equals(typeof(FinJournalBatchAddEditViewModel)))
                             {
                                 if (((FinJournalBatchAddEditViewModel)workspace).CurrentViewMode == ViewMode.EditView)
                                 {
                                     vm.CanEditBatch = false;
                                     break;
                                 }
                             }
                         }

                         currentJournalBatch = CurrentClientHelper.ClientFinancial.GetJournalBatchByID(journalBatchID);
                         journalCreated = true;
                         
                         break;
                 }

                 if (journalCreated)
                 {
                     vm.IsCloseable = true;
                     // The mode is set again here and overrides the value set in the edit branch.
                     vm.CurrentViewMode = viewMode;
                     vm.CurrentJournalBatch = currentJournalBatch;

                     Workspaces.Add(vm);
                     SetActiveWorkspace(vm);
                 }
             }
         }
         #endregion

        #region Budget

        /// <summary>
        /// Handle the "Financial.ManageBudgets" message.
        /// </summary>
        /// <param name="dummy">The dummy.</param>
         [MediatorMessageSink("Financial.ManageBudgets")]
         void FinManageBudgetsMessageSink(bool dummy)
         {
             using (new WaitCursor())
             {
                 // Standard single-instance tab for budget management.
                 var wsp = IsNewWorkSpaceItemAllowed<FinManageBudgetsViewModel>();

                 if (wsp != null)
                 {
                     SetActiveWorkspace(wsp);
                 }
                 else
                 {
                     FinManageBudgetsViewModel vm = new FinManageBudgetsViewModel();
                     vm.IsCloseable = true;
                     Workspaces.Add(vm);
                     SetActiveWorkspace(vm);
                 }
             }
         }

        /// <summary>
        /// Handle the "Financial.CopyBudget" message.
        /// </summary>
        /// <param name="currentBudget">The current budget.</param>
         [MediatorMessageSink("Financial.CopyBudget")]
         private void FinCopyBudgetMessageSink(DOFinAccountBudget currentBudget)
         {
             using (new WaitCursor())
             {
                 // Single-instance tab; the budget from the message is applied only when a new tab
                 // is created, so an open copy tab keeps its budget.
                 var wsp = IsNewWorkSpaceItemAllowed<FinCopyBudgetViewModel>();

                 if (wsp != null)
                 {
                     SetActiveWorkspace(wsp);
                 }
                 else
                 {
                     FinCopyBudgetViewModel vm = new FinCopyBudgetViewModel();
                     vm.CurrentBudget = currentBudget;
                     vm.IsCloseable = true;
                     Workspaces.Add(vm);
                     SetActiveWorkspace(vm);
                 }
             }
         }

        /// <summary>
        /// Handle the "Financial.BudgetAddPercentage" message.
        /// </summary>
        /// <param name="dummy">The dummy.</param>
         [MediatorMessageSink("Financial.BudgetAddPercentage")]
         void FinBudgetAddPercentageMessageSink(bool dummy)
         {
             // Shown as a modal dialog each time.
             FinBudgetAddPercentageViewModel vm = new FinBudgetAddPercentageViewModel();
             _uiVisualizerService.ShowDialog("Common.GenericWindow", vm);
         }
        #endregion

         #region Search

        /// <summary>
        /// Handle the "Financial.AccountSearchSimple2" message.
        /// </summary>
        /// <param name="openNewView">if set to <c>true</c> [open new view].</param>
         [MediatorMessageSink("Financial.AccountSearchSimple2")]
         void FinSearchAccountsSimple2MessageSink(bool openNewView)
         {
             using (new WaitCursor())
             {
                 var wsp = IsNewWorkSpaceItemAllowed<FinAccountSearchSimple2ViewModel>();

                 FinAccountSearchSimple2ViewModel vm = (FinAccountSearchSimple2ViewModel)wsp;

                 if (vm == null)
                 {
                     vm = new FinAccountSearchSimple2ViewModel();
                     // CanFloat false keeps this search docked in the tab strip.
                     vm.CanFloat = false;
                     vm.CurrentViewMode = ViewMode.EnquireView;
                     vm.UseTree = false;
                     vm.IsCloseable = true;
                     Workspaces.Add(vm);
                 }

                 // Keyed by type name for ClearAutoOpenedTabs.
                 if (!openNewView)
                     AutoOpenedWorkSpaces[vm.GetType().Name] = vm;

                 SetActiveWorkspace(vm);
             }
         }
         #endregion

         #region Foreign Currency Revaluation

        /// <summary>
        /// Handle the "Financial.ForeignCurrencyRevaluation" message.
        /// </summary>
        /// <param name="dummy">The dummy.</param>
         [MediatorMessageSink("Financial.ForeignCurrencyRevaluation")]
         void FinancialForeignCurrencyRevaluationMessageSink(bool dummy)
         {
             // Shown as a modal dialog each time.
             FinForeignCurrencyRevaluationViewModel vm = new FinForeignCurrencyRevaluationViewModel();
             _uiVisualizerService.ShowDialog("Common.GenericWindow", vm);
         }
         #endregion

         #region Change Financial Year Start

        /// <summary>
        /// Handle the "Financial.ChangeFinancialYearStart" message.
        /// </summary>
        /// <param name="dummy">The dummy.</param>
         [MediatorMessageSink("Financial.ChangeFinancialYearStart")]
         void FinancialChangeFinancialYearStartMessageSink(bool dummy)
         {
             // The dialog gets a freshly loaded settings context, not the cached base-class one,
             // and IsInitialSetup false marks it as a later change rather than first-run setup.
             FinancialYearViewModel vm = new FinancialYearViewModel()
             {
                 ApplicationSettingContext = CurrentClientHelper.ClientSecurity.GetApplicationSettingsContext(),                 
                 IsInitialSetup = false
             };

             _uiVisualizerService.ShowDialog("Common.GenericWindow", vm);
         }
         #endregion
             
         #region Cashbook

        /// <summary>
        /// Handle the "Cashbook.BankRec" message.
        /// </summary>
        /// <param name="dummy">The dummy.</param>
         [MediatorMessageSink("Cashbook.BankRec")]
         void CbBankRecMessageSink(bool dummy)
         {
             using (new WaitCursor())
             {
                 // Standard single-instance tab for bank reconciliation.
                 var wsp = IsNewWorkSpaceItemAllowed<CbBankRecViewModel>();
                 CbBankRecViewModel vm = null;

                 if (wsp != null)
                 {
                     vm = (CbBankRecViewModel)wsp;
                 }
                 else
                 {
                     vm = new CbBankRecViewModel();
                     vm.IsCloseable = true;
                     Workspaces.Add(vm);
                 }

                 SetActiveWorkspace(vm);
             }
         }

        /// <summary>
        /// Handle the "Cashbook.BankRecPayment" message.
        /// </summary>
        /// <param name="dummy">The dummy.</param>
         [MediatorMessageSink("Cashbook.BankRecPayment")]
         void CbBankRecPaymentMessageSink(bool dummy)
         {
             using (new WaitCursor())
             {
                 // Reuses or adds the payment tab and always selects it.
                 var wsp = IsNewWorkSpaceItemAllowed<CbBankRecPaymentViewModel>();

                 if (wsp == null)
                 {
                     wsp = new CbBankRecPaymentViewModel();
                     wsp.IsCloseable = true;
                     Workspaces.Add(wsp);
                 }

                 SetActiveWorkspace(wsp);
             }
         }

        /// <summary>
        /// Handle the "Cashbook.BankRecReceipt" message.
        /// </summary>
        /// <param name="dummy">The dummy.</param>
         [MediatorMessageSink("Cashbook.BankRecReceipt")]
         void CbBankRecReceiptMessageSink(bool dummy)
         {
             using (new WaitCursor())
             {
                 // Reuses or adds the receipt tab and always selects it.
                 var wsp = IsNewWorkSpaceItemAllowed<CbBankRecReceiptViewModel>();

                 if (wsp == null)
                 {
                     wsp = new CbBankRecReceiptViewModel();
                     wsp.IsCloseable = true;
                     Workspaces.Add(wsp);
                 }

                 SetActiveWorkspace(wsp);
             }
         }
        /// <summary>
        /// Handle the "Cashbook.BankRecFundsTransfer" message.
        /// </summary>
        /// <param name="type">The type.</param>
         [MediatorMessageSink("Cashbook.BankRecFundsTransfer")]
         void CbBankRecFundsTransferMessageSink(FundsTransferType type)
         {
             using (new WaitCursor())
             {
                 // The transfer type is used only when a new tab is created; an open tab keeps its
                 // type.
                 var wsp = IsNewWorkSpaceItemAllowed<CbBankRecFundsTransferViewModel>();

                 if (wsp == null)
                 {
                     wsp = new CbBankRecFundsTransferViewModel(type);
                     wsp.IsCloseable = true;
                     Workspaces.Add(wsp);
                 }

                 SetActiveWorkspace(wsp);
             }
         }
        /// <summary>
        /// Handle the "Cashbook.ReprintReports" message.
        /// </summary>
        /// <param name="dummy">The dummy.</param>
         [MediatorMessageSink("Cashbook.ReprintReports")]
         void CbReprintReportsMessageSink(bool dummy)
         {
             using (new WaitCursor())
             {
                 // Standard single-instance tab for cashbook reprints.
                 var wsp = IsNewWorkSpaceItemAllowed<CbReprintReportViewModel>();

                 CbReprintReportViewModel vm = null;

                 if (wsp == null)
                 {                    
                     vm = new CbReprintReportViewModel();
                     vm.IsCloseable = true;
                     Workspaces.Add(vm);
                 }
                 else
                 {
                     vm = (CbReprintReportViewModel)wsp;
                 }


                 SetActiveWorkspace(vm);
             }
         }

        /// <summary>
        /// Handle the "Cashbook.SelectCashDrawer" message.
        /// </summary>
        /// <param name="dummy">The dummy.</param>
         [MediatorMessageSink("Cashbook.SelectCashDrawer")]
         void CbSelectCashDrawerMessageSink(bool dummy)
         {
             using (new WaitCursor())
             {
                 // Standard single-instance tab for selecting a cash drawer.
                 var wsp = IsNewWorkSpaceItemAllowed<CbSelectCashDrawerViewModel>();

                 if (wsp != null)
                 {
                     CbSelectCashDrawerViewModel vm = (CbSelectCashDrawerViewModel)wsp;
                     SetActiveWorkspace(wsp);
                 }
                 else
                 {
                     CbSelectCashDrawerViewModel vm = new CbSelectCashDrawerViewModel();
                     vm.IsCloseable = true;
                     Workspaces.Add(vm);
                     SetActiveWorkspace(vm);
                 }
             }
         }

        /// <summary>
        /// Handle the "Cashbook.PrepareBankDeposit" message.
        /// </summary>
        /// <param name="dummy">The dummy.</param>
         [MediatorMessageSink("Cashbook.PrepareBankDeposit")]
         void CbPrepareBankDepositMessageSink(bool dummy)
         {
             using (new WaitCursor())
             {
                 // Reuses or adds the daily banking tab and always selects it.
                 var wsp = IsNewWorkSpaceItemAllowed<CbDailyBankingViewModel>();

                 if (wsp == null)
                 {
                     wsp = new CbDailyBankingViewModel();
                     wsp.IsCloseable = true;
                     Workspaces.Add(wsp);
                 }

                 SetActiveWorkspace(wsp);
             }
         }

        /// <summary>
        /// Handle the "Cashbook.BankRecSplit" message.
        /// </summary>
        /// <param name="dummy">The dummy.</param>
         [MediatorMessageSink("Cashbook.BankRecSplit")]
         void CbBankRecSplitMessageSink(bool dummy)
         {
         }

        /// <summary>
        /// Handle the "Cashbook.StatementLineDetail" message.
        /// </summary>
        /// <param name="values">The values.</param>
         [MediatorMessageSink("Cashbook.StatementLineDetail")]
         void CbStatementLineDetailMessageSink(object[] values)
         {
             // Failures, including a bad cast of the values array, are caught and reported.
             try
             {
                 CbStatementLineDetailViewModel vm = new CbStatementLineDetailViewModel();

                 // Precondition: values[0] is a ViewMode and values[1] the parent bank statement
                 // transaction.
                 vm.CurrentViewMode = (ViewMode)values[0];
                 vm.Parent = (DOFinBankStatementTran)values[1];
                 _uiVisualizerService.ShowDialog("Common.GenericWindow", vm);
             }
             catch (Exception ex)
             {
                 // Errors are classified by ExceptionHelper, logged, and shown with the stack
                 // trace.
                 ExceptionHelper.CheckExceptionType(ex, typeof(Infusion.CommonUtilities.Exceptions.GlobalException));
                 CurrentClientHelper.ClientAudit.LogException(ex, EventCategory.General);
                _messageBoxService.ShowError("There was a problem display the select window" + Environment.NewLine + ex.StackTrace);
             }
         }

        /// <summary>
        /// Handle the "Cashbook.ImportBankTrans" message.
        /// </summary>
        /// <param name="dummy">The dummy.</param>
         [MediatorMessageSink("Cashbook.ImportBankTrans")]
         void CbImportBankTransMessageSink(bool dummy)
         {
             using (new WaitCursor())
             {
                    // Reuses or adds the bank import tab and always selects it.
                    var wsp = IsNewWorkSpaceItemAllowed<CbImportBankTransViewModel>();

                    if (wsp == null)
                    {
                        wsp = new CbImportBankTransViewModel();
                        wsp.IsCloseable = true;
                        Workspaces.Add(wsp);
                    }

                    SetActiveWorkspace(wsp);

             }
         }

        /// <summary>
        /// Handle the "Cashbook.ReverseTransaction" message.
        /// </summary>
        /// <param name="dummy">The dummy.</param>
         [MediatorMessageSink("Cashbook.ReverseTransaction")]
         void CbReverseTransactionMessageSink(bool dummy)
         {
             using (new WaitCursor())
             {
                 // Reuses or adds the reversal tab and always selects it.
                 var wsp = IsNewWorkSpaceItemAllowed<CbReverseBankTranViewModel>();

                 if (wsp == null)
                 {
                     wsp = new CbReverseBankTranViewModel();
                     wsp.IsCloseable = true;
                     Workspaces.Add(wsp);
                 }

                 SetActiveWorkspace(wsp);
             }
         }

        /// <summary>
        /// Handle the "Cashbook.CloseOffTax" message.
        /// </summary>
        /// <param name="dummy">The dummy.</param>
         [MediatorMessageSink("Cashbook.CloseOffTax")]
         void CbCloseOffTaxMessageSink(bool dummy)
         {
             using (new WaitCursor())
             {
                 IsNewWorkSpaceItemAllowed<CbCloseOffTaxViewModel>();
                 // A new tax close-off tab is added on every message.
                 var vm = new CbCloseOffTaxViewModel();
                vm.IsCloseable = true;
                Workspaces.Add(vm);
                 SetActiveWorkspace(vm);
             }
         }

        /// <summary>
        /// Handle the "Cashbook.BankDepositChangeType" message.
        /// </summary>
        /// <param name="selectedTransaction">The selected transaction.</param>
         [MediatorMessageSink("Cashbook.BankDepositChangeType")]
         void CbBankDepositChangeTypeMessageSink(DOFinDailyBanking selectedTransaction)
         {
             // The selected daily banking entry is handed to a modal dialog.
             CbBankDepositChangeTypeViewModel bankDepositChangeTypeVM = new CbBankDepositChangeTypeViewModel();
             bankDepositChangeTypeVM.SelectedTransaction = selectedTransaction;
             _uiVisualizerService.ShowDialog("Common.GenericWindow", bankDepositChangeTypeVM);
         }
         #endregion
        
         #region Certified 

         /// <summary>
         /// Handle the "Partner.LockCompany" message.
         /// </summary>
         /// <param name="openNewView">if set to <c>true</c> [open new view].</param>
         [MediatorMessageSink("Partner.LockCompany")]
         void LockCompanyMessageSink(bool openNewView)
         {
             using (new WaitCursor())
             {
                 var response = _messageBoxService.ShowYesNo("Are you sure you want to lock this company database?", CustomDialogIcons.Question);

                 if (response == CustomDialogResults.Yes)
                 {
                     // The lock call's own outcome is not read; the IsLockedDatabase query below
                     // decides which message appears.
                     CurrentClientHelper.ClientSecurity.LockDatabase(CurrentUserSession.CurrentDatabase);

                     if (CurrentClientHelper.ClientSecurity.IsLockedDatabase(CurrentUserSession.CurrentDatabase))
                     {
                         _messageBoxService.ShowInformation("Company locked successfully.");
                     }
                     else
                     {
                         _messageBoxService.ShowInformation("Company lock failed.");
                     }
                 }
             }
         }

         /// <summary>
         /// Handle the "Partner.UnlockCompany" message.
         /// </summary>
         /// <param name="openNewView">if set to <c>true</c> [open new view].</param>
         [MediatorMessageSink("Partner.UnlockCompany")]
         void UnlockCompanyMessageSink(bool openNewView)
         {
             // Unlocks the current company database without confirmation and reports the state the
             // server returns afterwards.
             using (new WaitCursor())
             {
                 CurrentClientHelper.ClientSecurity.UnlockDatabase(CurrentUserSession.CurrentDatabase);

                 // Still locked after the call means the unlock failed.
                 if (CurrentClientHelper.ClientSecurity.IsLockedDatabase(CurrentUserSession.CurrentDatabase))
                 {
                     _messageBoxService.ShowInformation("Company unlock failed.");
                 }
                 else
                 {
                     _messageBoxService.ShowInformation("Company unlocked successfully.");
                 }
             }
         }

        /// <summary>
        /// Handle the message to check the locked company on closing.
        /// </summary>
        /// <param name="openNewView">if set to <c>true</c> [open new view].</param>
         [MediatorMessageSink("Common.CheckLockedCompanyOnClosing")]
         void CheckLockedCompanyOnClosingMessageSink(bool openNewView)
         {
             // Any error in this closing-time check is swallowed, so it never blocks the
             // application from closing.
             try
             {
                 // Only super users are asked, and only when the current database is locked.
                 if (CurrentUserSession.User.IsSuperUser && CurrentClientHelper.ClientSecurity.IsLockedDatabase(CurrentUserSession.CurrentDatabase))
                 {
                     var response = _messageBoxService.ShowYesNo(string.Format("This Company is currently locked by a Certified Partner or Infusion Support member.{0}Would you like to unlock this Company now?", Environment.NewLine), CustomDialogIcons.Question);
                     if (response == CustomDialogResults.Yes)
                     {
                         // The unlock goes out as a Mediator message, which reaches
                         // UnlockCompanyMessageSink and shows its result message.
                         Mediator.Instance.NotifyColleagues("Partner.UnlockCompany", true);
                     }
                 }
             }
             catch
             {
             }
         }

        /// <summary>
        /// Handle the "Partner.CommandMode" message.
        /// </summary>
        /// <param name="dummy">The dummy.</param>
         [MediatorMessageSink("Partner.CommandMode")]
         void CommandModeMessageSink(bool dummy)
         {
             // Always adds a new command mode tab, naming the second and later ones with a number
             // not already used as a display name.
             using (new WaitCursor())
             {
                 CommandModeViewModel vm = new CommandModeViewModel();
                 // Counts the open command mode tabs; with none open the new tab keeps its default
                 // name.
                 var cmdOpenser = Workspaces.Count(x => (x.GetType().Equals(typeof(CommandModeViewModel))));
                 if (cmdOpenser != 0)
                 {
                     string NewWorkSpaceDisplayName = string.Empty;
                     // Starts at the current count and increases until no tab has that display
                     // name. For example, with two tabs named by default and "Command Mode 1", the
                     // count is 2 and "Command Mode 2" is free at once.
                     do
                     {
                         NewWorkSpaceDisplayName = String.Format("Command Mode {0}", cmdOpenser);
                         cmdOpenser++;
                     } while (Workspaces.Any(x => x.DisplayName == NewWorkSpaceDisplayName));
                     vm.DisplayName = NewWorkSpaceDisplayName;
                 }
                 // There is no single-instance check, so each message opens another command
                 // session.
                 vm.IsCloseable = true;
                 Workspaces.Add(vm);
                 SetActiveWorkspace(vm);
             }
         }
         #endregion

         #endregion

        #endregion

        #region Nested Types

        /// <summary>
        /// Result of the server update check
        /// </summary>
        private class DTOServerUpdate
        {
            /// <summary>
            /// Stays false unless the manifest version parses and is newer than the service
            /// version; the completion delegate checks only this flag.
            /// </summary>
            public bool NeedsUpdate { get; set; }

            /// <summary>
            /// Set only together with NeedsUpdate; otherwise left null.
            /// </summary>
            public Version CurrentServerVersion { get; set; }

            /// <summary>
            /// Version parsed from the bracketed text in the updater manifest; set only when it is
            /// newer than the service version.
            /// </summary>
            public Version LatestAvailableVersion { get; set; }
        }

        #endregion
    }
}
