// Stand-in for the Cinch MVVM library (not served by any registry), written from this project's callers.
using System;

namespace Cinch
{
    public enum CustomDialogIcons { None, Information, Question, Exclamation, Stop, Warning }

    public enum CustomDialogResults { None, OK, Cancel, Yes, No }

    public enum ViewMode { ViewOnlyMode, AddMode, EditMode }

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
    }

    /// <summary>Tells a view model when its view is loaded, unloaded, activated or deactivated.</summary>
    public interface IViewAwareStatus
    {
        event Action ViewLoaded;
        event Action ViewUnloaded;
        event Action ViewActivated;
        event Action ViewDeactivated;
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
}
