/*
 * Defines an empty editable view model exported to the MEFedMVVM locator under
 * "CbSelectCashDrawerViewModel"; all its behaviour comes from InfEditableValidatingViewModelBase.
 */
using System.ComponentModel.Composition;
using Cinch;
using Infusion.CommonUtilities.Exceptions;
using Infusion.CommonUtilities.Helpers;
using Infusion.DataObjects;
using MEFedMVVM.ViewModelLocator;

namespace Infusion.ViewModels
{
    [ExportViewModel("CbSelectCashDrawerViewModel", true)]
    public class CbSelectCashDrawerViewModel : InfEditableValidatingViewModelBase
    {
        #region CONSTRUCTORS
        public CbSelectCashDrawerViewModel()
        {
        }
        #endregion
    }
}
