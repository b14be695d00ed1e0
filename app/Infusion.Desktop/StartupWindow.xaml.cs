using Cinch;

namespace Infusion.Desktop
{
    /// <summary>The window the program starts in: it closes when the startup view model asks to.</summary>
    public partial class StartupWindow
    {
        public StartupWindow()
        {
            InitializeComponent();
            var viewModel = DataContext as ViewModelBase;
            if (viewModel != null)
                viewModel.CloseRequest += (s, e) => Close();
        }
    }
}
