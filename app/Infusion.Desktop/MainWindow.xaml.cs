using Cinch;
using MEFedMVVM.ViewModelLocator;

namespace Infusion.Desktop
{
    /// <summary>
    /// The main window: its view model comes from the container under the name "MainWindowViewModel" and hears of
    /// the window through the container's view-aware service (its first activation runs the window's set-up); the
    /// window's closing asks the view model about a locked company.
    /// </summary>
    public partial class MainWindow
    {
        public MainWindow()
        {
            InitializeComponent();
            var status = ViewModelRepository.Instance.Resolver.Container.GetExportedValue<IViewAwareStatus>() as ViewAwareStatus;
            if (status != null)
                status.InjectView(this);
            Closing += (s, e) => AppMessages.MainWindowClosing();
        }
    }
}
