// Own code: MainWindowViewModel names this view model ("Admin.SystemSetupMessage") and no first-commit file holds it.
namespace Infusion.ViewModels
{
    /// <summary>The company's system settings (CurrentApplicationSettingContext), edited in the generic window.</summary>
    public class SystemSetupViewModel : InfViewModelBase
    {
        public SystemSetupViewModel()
        {
            DisplayName = "System Setup";
        }
    }
}
