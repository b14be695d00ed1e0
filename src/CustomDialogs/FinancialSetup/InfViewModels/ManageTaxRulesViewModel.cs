/*
 * Sets the Tax Rules title on an exported view model that has no further state or commands.
 */
using MEFedMVVM.ViewModelLocator;

namespace Infusion.ViewModels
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
