using Cinch;
using MEFedMVVM.ViewModelLocator;

namespace Infusion.Desktop
{
    /// <summary>
    /// The window the program starts in: its view model hears of it through the container's view-aware service,
    /// and it closes when the startup view model asks to; the start goes on only on the view model's own true.
    /// </summary>
    public partial class StartupWindow
    {
        public StartupWindow()
        {
            InitializeComponent();
            var status = ViewModelRepository.Instance.Resolver.Container.GetExportedValue<IViewAwareStatus>() as ViewAwareStatus;
            if (status != null)
                status.InjectView(this);
            var viewModel = DataContext as ViewModelBase;
            Outcome = new StartupOutcome(viewModel);
            if (viewModel != null)
                viewModel.CloseRequest += (s, e) => Close();
        }

        public StartupOutcome Outcome { get; private set; }
    }
}
