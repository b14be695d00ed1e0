using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Configuration;
using System.IO;
using System.Linq;
using Infusion.CommonUtilities.ConfigSections;
using Infusion.CommonUtilities.Helpers;
using System.Threading;
using Infusion.CommonUtilities;
using Infusion.DataObjects;
using Cinch;
using Infusion.BFClient;
using Infusion.BusinessUtilities;
using Infusion.DataObjects;
using Infusion.DataObjects.Financials;
using Infusion.DataObjects.Transient;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Infusion.Tests
{
    /// <summary>
    /// Composes the container the way the program's start does, over a new server stand-in, with test UI services.
    /// The view-model bases keep the UI services once found, so the same test services serve every test.
    /// </summary>
    public abstract class TestSession
    {
        /// <summary>
        /// Static so the view-model bases find the same instances each test. The constructor resets
        /// them.
        /// </summary>
        protected static readonly TestMessageBox MessageBox = new TestMessageBox();
        protected static readonly TestVisualizer Visualizer = new TestVisualizer();

        protected TestSession()
        {
            MessageBox.Reset();
            Visualizer.Reset();
            // View models of earlier tests stop hearing Mediator messages once collected.
            GC.Collect();
            // Finalizers run before the next test builds view models that listen for the same
            // messages.
            GC.WaitForPendingFinalizers();
            // Server definitions the user saved in an earlier test go: each test starts from the program's own.
            File.Delete(ResourceManagementHelper.OpenClientConfig().FilePath);
            // Without the refresh the section would come from the cache, not from the deleted
            // file.
            ConfigurationManager.RefreshSection(ClientConfigSection.SectionName);
            Server = new InfusionServer.Server();
            var client = new ClientHelper(Server);
            client.ClientUpgrade.ClearCache();
            // Separate TestFiles instances serve opening and saving, so a file name set on one
            // does not carry to the other.
            var container = ClientComposition.Compose(client, MessageBox, Visualizer, new TestViewAware(), new TestFiles(), new TestFiles(), typeof(Infusion.ViewModels.StartupViewModel).Assembly);
            Session = container.GetExportedValue<ISessionObjects>();
            Session.CurrentUserSession = client.ClientSecurity.Login(new DOEnvironment(), ApplicationType.BFInfusion, 1, "STAFF", "infusion");
        }

        protected InfusionServer.Server Server { get; private set; }

        /// <summary>The client's session, logged in as the server's user (the tests begin behind the start's licence check).</summary>
        protected ISessionObjects Session { get; private set; }

        /// <summary>
        /// Runs start on a thread that, like the UI thread, takes back the results of background tasks; waits for
        /// the given number of tasks to hand theirs back and runs their completions here. (Mono's Dispatcher cannot
        /// take invokes from other threads, so a task that invokes on the dispatcher is followed through the code.)
        /// </summary>
        protected static void AwaitBackground(Action start, int tasks = 1)
        {
            var previous = SynchronizationContext.Current;
            var context = new PumpContext();
            SynchronizationContext.SetSynchronizationContext(context);
            try
            {
                start();
                // Each RunNext runs one posted completion on this thread. Every completion
                // expected must be counted in tasks: a missing one times out after 20 seconds.
                // Posts beyond the count are never run.
                for (int i = 0; i < tasks; i++)
                    context.RunNext();
            }
            finally
            {
                SynchronizationContext.SetSynchronizationContext(previous);
            }
        }

        private class PumpContext : SynchronizationContext
        {
            /// <summary>
            /// Background threads add while this thread blocks in TryTake.
            /// </summary>
            private readonly BlockingCollection<Action> _posted = new BlockingCollection<Action>();

            public override void Post(SendOrPostCallback d, object state)
            {
                // Only queued. The callback runs when RunNext takes it, on the thread that calls
                // RunNext.
                _posted.Add(() => d(state));
            }

            public void RunNext()
            {
                Action next;
                if (!_posted.TryTake(out next, TimeSpan.FromSeconds(20)))
                    throw new TimeoutException("No background task finished.");
                next();
            }
        }

        /// <summary>Another user (99) holds the record's lock, as while that user edits it.</summary>
        protected void HoldLockAsAnotherUser(string typeName, object key)
        {
            var session = Server.CurrentSession;
            // The lock is taken under user 99's session. The test's session is restored after so
            // its own calls stay as STAFF.
            Server.CurrentSession = new DOUserSession { User = new DOUser { UserID = 99 } };
            ((Infusion.BFProxy.IBFAudit)Server.GetService(typeof(Infusion.BFProxy.IBFAudit))).AcquireLockByType1(typeName, key, false);
            Server.CurrentSession = session;
        }

        /// <summary>A new expense account of the kind journals are posted to (FinObjectTypes[6]), saved as the account screen's save sends it.</summary>
        protected DOFinAccountGL SaveNewExpenseAccount(Infusion.ViewModels.FinAccountViewModel screen, string code)
        {
            var financial = Session.CurrentClientHelper.ClientFinancial;
            DOFinAccountGL account = financial.CreateGLAccount();
            account.AccountCode = code;
            // Index 6 depends on the order in which the screen lists FinObjectTypes.
            account.FinObjectType = screen.FinObjectTypes[6];
            account.AccountType = screen.AccountTypes.Single(t => t.Member == FinancialAccountType.Expense);
            return financial.SaveGLAccount(account);
        }

        /// <summary>Runs a command as a button would and returns the dialog result the view model asked to close with, if any.</summary>
        protected static bool? Run(ViewModelBase viewModel, SimpleCommand<object, object> command, object parameter = null)
        {
            // Stays null when the command asks for no close.
            bool? closedWith = null;
            EventHandler<CloseRequestEventArgs> onClose = (s, e) => closedWith = e.Result;
            viewModel.CloseRequest += onClose;
            try
            {
                command.Execute(parameter);
            }
            finally
            {
                // Unhooked so later commands on the same view model don't write to this call's
                // result.
                viewModel.CloseRequest -= onClose;
            }
            return closedWith;
        }
    }

    /// <summary>Records what it shows; answers questions from a queue (Yes when it is empty).</summary>
    public class TestMessageBox : IMessageBoxService
    {
        public readonly List<string> Shown = new List<string>();
        public readonly Queue<CustomDialogResults> Answers = new Queue<CustomDialogResults>();

        public void Reset()
        {
            Shown.Clear();
            Answers.Clear();
        }

        public void ShowError(string message) { Shown.Add(message); }
        public void ShowInformation(string message) { Shown.Add(message); }
        public void ShowWarning(string message) { Shown.Add(message); }
        public CustomDialogResults ShowYesNo(string message, CustomDialogIcons icon) { return Answer(message, CustomDialogResults.Yes); }
        public CustomDialogResults ShowYesNoCancel(string message, CustomDialogIcons icon) { return Answer(message, CustomDialogResults.Yes); }
        public CustomDialogResults ShowOkCancel(string message, CustomDialogIcons icon) { return Answer(message, CustomDialogResults.OK); }

        private CustomDialogResults Answer(string message, CustomDialogResults yes)
        {
            Shown.Add(message);
            // With an empty queue the default is Yes for yes/no questions and OK for OK/Cancel.
            return Answers.Count > 0 ? Answers.Dequeue() : yes;
        }
    }

    /// <summary>Records the popups opened (key and view model); runs the queued user actions; returns queued results (true when it is empty).</summary>
    public class TestVisualizer : IUIVisualizerService
    {
        public readonly List<KeyValuePair<string, object>> Opened = new List<KeyValuePair<string, object>>();
        public readonly Queue<bool?> Results = new Queue<bool?>();
        public readonly Dictionary<string, Type> Registered = new Dictionary<string, Type>();

        /// <summary>What the user does in each next dialog before it closes, in turn (nothing when it is empty).</summary>
        public readonly Queue<Action<object>> Actions = new Queue<Action<object>>();

        public void Reset()
        {
            Opened.Clear();
            Results.Clear();
            Actions.Clear();
        }

        public void Register(string key, Type winType) { Registered[key] = winType; }

        public bool? ShowDialog(string key, object state)
        {
            Opened.Add(new KeyValuePair<string, object>(key, state));
            // The action sees the dialog's view model before the result returns, as the user would
            // act while it is open.
            if (Actions.Count > 0)
                Actions.Dequeue()(state);
            return Results.Count > 0 ? Results.Dequeue() : true;
        }

        public bool Show(string key, object state, bool setOwner = true, EventHandler<UICompletedEventArgs> completedProc = null)
        {
            // Non-modal windows are only recorded; completedProc is never called.
            Opened.Add(new KeyValuePair<string, object>(key, state));
            return true;
        }

        public IProgressContext CreateProgressWindow(string key, object owner)
        {
            Opened.Add(new KeyValuePair<string, object>(key, owner));
            return new TestProgress();
        }
    }

    /// <summary>Runs the job at once, on the test's thread, when the progress window would show.</summary>
    public class TestProgress : IProgressContext
    {
        private Action _job;

        public Exception Error { get; private set; }
        public string Status { get; private set; }
        /// <summary>
        /// Only stored; the job runs when ShowDialog is called.
        /// </summary>
        public void StartJob(Action job, bool closeWhenDone = true) { _job = job; }

        public bool? ShowDialog()
        {
            // An exception is kept in Error, not raised, and ShowDialog still returns true.
            try { _job(); }
            catch (Exception ex) { Error = ex; }
            return true;
        }

        public void UpdateStatus(string status) { Status = status; }
        public void UpdateProgress(double progress) { }
        public void UpdateIndeterminate(bool isIndeterminate) { }
        public void UpdateMinimum(double minimum) { }
        public void UpdateMaximum(double maximum) { }
        public TimeSpan MinDisplayTime { get; set; }
        public void Finish() { }
        public object ClientCallBack { get; set; }
    }

    public class TestViewAware : IViewAwareStatus
    {
        /// <summary>
        /// Empty handlers, so the events can be raised with no null check.
        /// </summary>
        public event Action ViewLoaded = delegate { };
        public event Action ViewUnloaded = delegate { };
        public event Action ViewActivated = delegate { };
        public event Action ViewDeactivated = delegate { };
    }

    public class TestFiles : IOpenFileService, ISaveFileService
    {
        public string FileName { get; set; }
        public string Filter { get; set; }
        /// <summary>
        /// The dialog counts as accepted only when FileName was set beforehand.
        /// </summary>
        public bool? ShowDialog(object owner) { return FileName != null; }
    }
}
