namespace Infusion.Desktop
{
    /// <summary>The main window: its view model comes from the container under the name "MainWindowViewModel".</summary>
    public partial class MainWindow
    {
        public MainWindow()
        {
            InitializeComponent();
        }
    }
}
