// Stand-in for the Cinch MVVM library (not served by any registry), written from this project's callers.
using System;

namespace Cinch
{
    public enum CustomDialogIcons { None, Information, Question, Exclamation, Stop, Warning }

    public enum CustomDialogResults { None, OK, Cancel, Yes, No }

    /// <summary>
    /// The modes a screen is in. The project's screens name each mode under many names; the names of one mode share
    /// its value, so that a screen opened under one name is tested under another as the same mode. Normal (a screen
    /// not put in any mode) comes first, the value a mode field holds before it is set.
    /// </summary>
    public enum ViewMode
    {
        Normal,
        Add,
        Edit,
        View,
        Delete,
        Duplicate,
        Other,
        Select,

        AddMode = Add,
        AddEdit = Add,
        AddNew = Add,
        AddNewItem = Add,
        AddNewMode = Add,
        AddNewRecord = Add,
        AddNewView = Add,
        AddRecord = Add,
        AddView = Add,
        AddingNew = Add,
        AddingNewObject = Add,
        AddingNewRecord = Add,
        AddingNewRow = Add,
        New = Add,

        EditMode = Edit,
        EditExistingItem = Edit,
        EditRecord = Edit,
        EditRow = Edit,
        EditView = Edit,
        Editing = Edit,
        EditingExistingRow = Edit,
        EditingObject = Edit,
        Modify = Edit,

        ViewOnlyMode = View,
        Enquire = View,
        EnquireView = View,
        Enquiry = View,
        ItemView = View,
        Lookup = View,
        Read = View,
        ReadOnly = View,
        ReadOnlyMode = View,
        ViewOnly = View,
        ViewingExistingRow = View,
        ViewingMode = View,
        ViewMode = View
    }

    public interface IMessageBoxService
    {
        void ShowError(string message);
        void ShowInformation(string message);
        void ShowWarning(string message);
        CustomDialogResults ShowYesNo(string message, CustomDialogIcons icon);
        CustomDialogResults ShowYesNoCancel(string message, CustomDialogIcons icon);
        CustomDialogResults ShowOkCancel(string message, CustomDialogIcons icon);
    }

    /// <summary>Opens the window registered under a key with a view model as its content.</summary>
    public interface IUIVisualizerService
    {
        void Register(string key, Type winType);
        bool? ShowDialog(string key, object state);

        /// <summary>Shows the window without waiting; completedProc hears when it closes.</summary>
        bool Show(string key, object state, bool setOwner = true, EventHandler<UICompletedEventArgs> completedProc = null);

        /// <summary>Makes the progress window registered under the key for a job that the caller starts.</summary>
        IProgressContext CreateProgressWindow(string key, object owner = null);
    }

    public class UICompletedEventArgs : EventArgs
    {
        public UICompletedEventArgs(object state, bool? result)
        {
            State = state;
            Result = result;
        }

        public object State { get; private set; }
        public bool? Result { get; private set; }
    }

    /// <summary>A progress window: StartJob names the work, ShowDialog runs it while the window shows, Error holds what it threw.</summary>
    public interface IProgressContext
    {
        Exception Error { get; }
        void StartJob(Action job, bool closeWhenDone = true);
        bool? ShowDialog();
        void UpdateStatus(string status);
        void UpdateProgress(double progress);
        void UpdateIndeterminate(bool isIndeterminate);
        void UpdateMinimum(double minimum);
        void UpdateMaximum(double maximum);

        /// <summary>The least time the window shows, however soon the job ends.</summary>
        TimeSpan MinDisplayTime { get; set; }
        /// <summary>Closes the window of a job that the caller ran itself rather than through StartJob.</summary>
        void Finish();
        /// <summary>The client of the server's callbacks that report the job's progress into this window.</summary>
        object ClientCallBack { get; set; }
    }

    /// <summary>Tells a view model when its view is loaded, unloaded, activated or deactivated.</summary>
    public interface IViewAwareStatus
    {
        event Action ViewLoaded;
        event Action ViewUnloaded;
        event Action ViewActivated;
        event Action ViewDeactivated;
    }

    /// <summary>A view model that its view hands the view-aware service to.</summary>
    public interface IViewStatusAwareInjectionAware
    {
        void InitialiseViewAwareService(IViewAwareStatus viewAwareStatusService);
    }

    /// <summary>The view-aware status of a window.</summary>
    public interface IViewAwareStatusWindow
    {
    }

    public interface IOpenFileService
    {
        string FileName { get; set; }
        string Filter { get; set; }
        bool? ShowDialog(object owner);
    }

    public interface ISaveFileService
    {
        string FileName { get; set; }
        string Filter { get; set; }
        bool? ShowDialog(object owner);
    }

    /// <summary>The work a progress window runs.</summary>
    public delegate void ProgressWorkerDelegate();

    public static class ProgressContextExtensions
    {
        /// <summary>Names the work, given as a ProgressWorkerDelegate, that ShowDialog runs.</summary>
        public static void StartJob(this IProgressContext context, ProgressWorkerDelegate job, bool closeWhenDone = true)
        {
            context.StartJob(new Action(job), closeWhenDone);
        }
    }
}
