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
            Type winType;
            if (!_windows.TryGetValue(key, out winType))
                throw new ArgumentException("No window is registered under the key " + key, "key");
            var window = (Window)Activator.CreateInstance(winType);
            window.DataContext = state;
            window.Owner = Application.Current == null ? null
                : Application.Current.Windows.OfType<Window>().FirstOrDefault(w => w.IsActive && w != window);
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
    }

    /// <summary>Follows the view it is handed: its Loaded and Unloaded, and its window's Activated and Deactivated.</summary>
    public class ViewAwareStatus : IViewAwareStatus
    {
        public event Action ViewLoaded = delegate { };
        public event Action ViewUnloaded = delegate { };
        public event Action ViewActivated = delegate { };
        public event Action ViewDeactivated = delegate { };

        public void InjectView(FrameworkElement view)
        {
            view.Loaded += (s, e) =>
            {
                ViewLoaded();
                var window = Window.GetWindow(view);
                if (window != null)
                {
                    window.Activated += (ws, we) => ViewActivated();
                    window.Deactivated += (ws, we) => ViewDeactivated();
                }
            };
            view.Unloaded += (s, e) => ViewUnloaded();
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
