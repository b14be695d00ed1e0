using System;
using System.Windows;
using System.Windows.Threading;
using Cinch;
using Infusion.BFClient;
using Infusion.BusinessUtilities;
using Infusion.ViewModels;
using Infusion.ViewModels.Helpers;

namespace Infusion.Desktop
{
    /// <summary>
    /// The program's start: joins the client to the Infusion server on this machine (the in-process stand-in),
    /// composes the view models' container with the WPF services, shows the startup window and, once a user has
    /// logged in behind the licence check, the main window. It tells the main window's view model of the program's
    /// exit and of the exceptions no screen caught (a session the server refused asks the user to log in again).
    /// </summary>
    public partial class App : Application
    {
        protected override void OnStartup(StartupEventArgs e)
        {
            base.OnStartup(e);
            ShutdownMode = ShutdownMode.OnExplicitShutdown;
            DispatcherUnhandledException += OnDispatcherUnhandledException;
            AppDomain.CurrentDomain.UnhandledException += (s, a) =>
            {
                var ex = a.ExceptionObject as Exception;
                if (ex != null)
                    AppMessages.Log(ex);
            };

            var viewModels = typeof(StartupViewModel).Assembly;
            ClientComposition.Compose(new ClientHelper(new InfusionServer.Server()), new MessageBoxService(), new UIVisualizerService(),
                new ViewAwareStatus(), new OpenFileService(), new SaveFileService(), viewModels);
            InfCinchBootStrapper.Initialise(new[] { typeof(App).Assembly, viewModels });

            var startup = new StartupWindow();
            startup.ShowDialog();
            if (!startup.Outcome.Passed)
            {
                Shutdown();
                return;
            }

            MainWindow = new MainWindow();
            ShutdownMode = ShutdownMode.OnMainWindowClose;
            MainWindow.Show();
        }

        protected override void OnExit(ExitEventArgs e)
        {
            AppMessages.Exit();
            base.OnExit(e);
        }

        private void OnDispatcherUnhandledException(object sender, DispatcherUnhandledExceptionEventArgs e)
        {
            e.Handled = true;
            try
            {
                if (!AppMessages.Unhandled(e.Exception))
                    MessageBox.Show(e.Exception.Message, "Infusion", MessageBoxButton.OK, MessageBoxImage.Error);
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message, "Infusion", MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }
    }
}
