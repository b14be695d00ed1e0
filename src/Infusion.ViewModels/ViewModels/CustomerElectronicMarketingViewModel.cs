/*
 * Sets up a non-floating view model titled "Electronic Marketing" that holds no state or commands
 * of its own.
 */
using System.ComponentModel;

namespace Infusion.ViewModels
{
    public class CustomerElectronicMarketingViewModel : InfViewModelBase
    {
        public CustomerElectronicMarketingViewModel()
        {
            IsFloat = false;
            DisplayName = "Electronic Marketing";
        }
    }
}
