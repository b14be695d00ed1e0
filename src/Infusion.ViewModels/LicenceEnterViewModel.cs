using MEFedMVVM.ViewModelLocator;

namespace Infusion.ViewModels
{
    /// <summary>
    /// The dialog in which a licence is requested: the licence screens open it in a GenericWindow, then ask the
    /// server for the licence again. It holds the product registration.
    /// </summary>
    [ExportViewModel("LicenceEnterViewModel", true)]
    public class LicenceEnterViewModel : InfViewModelBase
    {
        public LicenceEnterViewModel()
        {
            DisplayName = "Request Licence";
            LicenceRegisterVM = new LicenceRegisterViewModel();
        }

        public LicenceRegisterViewModel LicenceRegisterVM { get; private set; }
    }
}
