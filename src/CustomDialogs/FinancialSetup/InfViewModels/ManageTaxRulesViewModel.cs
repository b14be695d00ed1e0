using MEFedMVVM.ViewModelLocator;

namespace Mellelix.ViewModels
{
    [ExportViewModel("ManageTaxRulesViewModel", true)]
    public class ManageTaxRulesViewModel : InfEditableValidatingViewModelBase
    {
        public ManageTaxRulesViewModel()
        {
            DisplayName = "Tax Rules";
        }
    }
}
