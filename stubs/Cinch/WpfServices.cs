// Stand-in for the Cinch MVVM library (not served by any registry), written from this project's callers.
// The WPF implementations of the services, used by the running program.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;

namespace Cinch
{
    public class MessageBoxService : IMessageBoxService
    {
        public void ShowError(string message)
        {
            MessageBox.Show(message, "Error", MessageBoxButton.OK, MessageBoxImage.Error);
        }

        public void ShowInformation(string message)
        {
            MessageBox.Show(message, "Information", MessageBoxButton.OK, MessageBoxImage.Information);
        }

        public void ShowWarning(string message)
        {
            MessageBox.Show(message, "Warning", MessageBoxButton.OK, MessageBoxImage.Warning);
        }

        public CustomDialogResults ShowYesNo(string message, CustomDialogIcons icon)
        {
            return Ask(message, MessageBoxButton.YesNo, icon);
        }

        public CustomDialogResults ShowYesNoCancel(string message, CustomDialogIcons icon)
        {
            return Ask(message, MessageBoxButton.YesNoCancel, icon);
        }

        public CustomDialogResults ShowOkCancel(string message, CustomDialogIcons icon)
        {
            return Ask(message, MessageBoxButton.OKCancel, icon);
        }

        private static CustomDialogResults Ask(string message, MessageBoxButton buttons, CustomDialogIcons icon)
        {
            var image = icon == CustomDialogIcons.None ? MessageBoxImage.None
                : (MessageBoxImage)Enum.Parse(typeof(MessageBoxImage), icon.ToString());
            switch (MessageBox.Show(message, "Please confirm", buttons, image))
            {
                case MessageBoxResult.Yes: return CustomDialogResults.Yes;
                case MessageBoxResult.No: return CustomDialogResults.No;
                case MessageBoxResult.OK: return CustomDialogResults.OK;
                case MessageBoxResult.Cancel: return CustomDialogResults.Cancel;
                default: return CustomDialogResults.None;
            }
        }
    }

    public class UIVisualizerService : IUIVisualizerService
    {
        private readonly Dictionary<string, Type> _windows = new Dictionary<string, Type>();

        public void Register(string key, Type winType)
        {
            _windows[key] = winType;
        }

        public bool? ShowDialog(string key, object state)
        {
            Window window = CreateWindow(key, state, true);
            var viewModel = state as ViewModelBase;
            EventHandler<CloseRequestEventArgs> close = (s, e) =>
            {
                try { window.DialogResult = e.Result; }
                catch (InvalidOperationException) { window.Close(); }
            };
            if (viewModel != null)
                viewModel.CloseRequest += close;
            try
            {
                return window.ShowDialog();
            }
            finally
            {
                if (viewModel != null)
                    viewModel.CloseRequest -= close;
            }
        }

        public bool Show(string key, object state, bool setOwner = true, EventHandler<UICompletedEventArgs> completedProc = null)
        {
            Window window = CreateWindow(key, state, setOwner);
            var viewModel = state as ViewModelBase;
            if (viewModel != null)
                viewModel.CloseRequest += (s, e) => window.Close();
            if (completedProc != null)
                window.Closed += (s, e) => completedProc(this, new UICompletedEventArgs(state, null));
            window.Show();
            return true;
        }

        public IProgressContext CreateProgressWindow(string key, object owner)
        {
            var context = new ProgressContext();
            context.Window = CreateWindow(key, context, owner != null);
            return context;
        }

        private Window CreateWindow(string key, object state, bool setOwner)
        {
            Type winType;
            if (!_windows.TryGetValue(key, out winType))
                throw new ArgumentException("No window is registered under the key " + key, "key");
            var window = (Window)Activator.CreateInstance(winType);
            window.DataContext = state;
            if (setOwner && Application.Current != null)
                window.Owner = Application.Current.Windows.OfType<Window>().FirstOrDefault(w => w.IsActive && w != window);
            return window;
        }
    }

    /// <summary>Runs a job on a background thread while its progress window shows; the window binds to this object.</summary>
    public class ProgressContext : ViewModelBase, IProgressContext
    {
        private Action _job;
        private bool _closeWhenDone;

        public Window Window { get; set; }
        public Exception Error { get; private set; }
        public string Status { get; private set; }
        public double Progress { get; private set; }
        public double Minimum { get; private set; }
        public double Maximum { get; private set; }
        public bool IsIndeterminate { get; private set; }

        public void StartJob(Action job, bool closeWhenDone = true)
        {
            _job = job;
            _closeWhenDone = closeWhenDone;
        }

        public bool? ShowDialog()
        {
            Window.Loaded += (s, e) => System.Threading.Tasks.Task.Factory.StartNew(() =>
            {
                DateTime shownUntil = DateTime.Now + MinDisplayTime;
                try { _job(); }
                catch (Exception ex) { Error = ex; }
                TimeSpan left = shownUntil - DateTime.Now;
                if (left > TimeSpan.Zero)
                    System.Threading.Thread.Sleep(left);
                if (_closeWhenDone || Error != null)
                    Window.Dispatcher.BeginInvoke(new Action(Window.Close));
            });
            return Window.ShowDialog();
        }

        public void UpdateStatus(string status) { Status = status; NotifyPropertyChanged("Status"); }
        public void UpdateIndeterminate(bool isIndeterminate) { IsIndeterminate = isIndeterminate; NotifyPropertyChanged("IsIndeterminate"); }
        public TimeSpan MinDisplayTime { get; set; }

        public void Finish()
        {
            Window.Dispatcher.BeginInvoke(new Action(Window.Close));
        }
        public void UpdateProgress(double progress) { Progress = progress; NotifyPropertyChanged("Progress"); }
        public void UpdateMinimum(double minimum) { Minimum = minimum; NotifyPropertyChanged("Minimum"); }
        public void UpdateMaximum(double maximum) { Maximum = maximum; NotifyPropertyChanged("Maximum"); }

        public object ClientCallBack { get; set; }
    }

    /// <summary>
    /// Tells a view model when its view is loaded, unloaded, activated or deactivated: a window handed to InjectView
    /// reports its own; a view that shows one view model after another reports through the On* methods. When several
    /// view models took the one status (the container's), a view's news reach only the view model it shows.
    /// </summary>
    public class ViewAwareStatus : IViewAwareStatus
    {
        public event Action ViewLoaded = delegate { };
        public event Action ViewUnloaded = delegate { };
        public event Action ViewActivated = delegate { };
        public event Action ViewDeactivated = delegate { };

        /// <summary>Follows the view: its Loaded and Unloaded, and its window's Activated and Deactivated.</summary>
        public void InjectView(FrameworkElement view)
        {
            var window = view as Window;
            if (window != null)
                FollowWindow(window, view);
            view.Loaded += (s, e) =>
            {
                if (window == null)
                    FollowWindow(window = Window.GetWindow(view), view);
                OnViewLoaded(view.DataContext);
            };
            view.Unloaded += (s, e) => OnViewUnloaded(view.DataContext);
        }

        // A window is activated before it is loaded, so it is followed from the moment it is handed over.
        private void FollowWindow(Window window, FrameworkElement view)
        {
            if (window == null)
                return;
            window.Activated += (s, e) => OnViewActivated(view.DataContext);
            window.Deactivated += (s, e) => OnViewDeactivated(view.DataContext);
        }

        /// <summary>The view's news: to the handlers of the view model given (null: to every handler).</summary>
        public void OnViewLoaded(object viewModel = null) { Raise(ViewLoaded, viewModel); }
        public void OnViewUnloaded(object viewModel = null) { Raise(ViewUnloaded, viewModel); }
        public void OnViewActivated(object viewModel = null) { Raise(ViewActivated, viewModel); }
        public void OnViewDeactivated(object viewModel = null) { Raise(ViewDeactivated, viewModel); }

        private static void Raise(Action handlers, object viewModel)
        {
            foreach (Action handler in handlers.GetInvocationList())
                if (viewModel == null || handler.Target == viewModel)
                    handler();
        }
    }

    /// <summary>Shows a file dialog of Windows and keeps the file chosen.</summary>
    public abstract class FileDialogService
    {
        public string FileName { get; set; }
        public string Filter { get; set; }

        protected bool? Show(Microsoft.Win32.FileDialog dialog, object owner)
        {
            dialog.FileName = FileName;
            dialog.Filter = Filter ?? string.Empty;
            bool? result = dialog.ShowDialog(owner as Window);
            FileName = dialog.FileName;
            return result;
        }
    }

    public class OpenFileService : FileDialogService, IOpenFileService
    {
        public bool? ShowDialog(object owner)
        {
            return Show(new Microsoft.Win32.OpenFileDialog(), owner);
        }
    }

    public class SaveFileService : FileDialogService, ISaveFileService
    {
        public bool? ShowDialog(object owner)
        {
            return Show(new Microsoft.Win32.SaveFileDialog(), owner);
        }
    }
}
