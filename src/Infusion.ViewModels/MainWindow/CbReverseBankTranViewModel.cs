// Own code: MainWindowViewModel names this view model ("Cashbook.ReverseTransaction") and no first-commit file holds it.
namespace Infusion.ViewModels
{
    /// <summary>The workspace that reverses a cashbook bank transaction.</summary>
    public class CbReverseBankTranViewModel : InfViewModelBase
    {
        public CbReverseBankTranViewModel()
        {
            DisplayName = "Reverse Bank Transaction";
        }
    }
}
