using Infusion.DataObjects.Financials;

namespace Infusion.ViewModels
{
    /// <summary>The General panel of the bank-transaction import screen, over the bank account the transactions go to.</summary>
    public class CbImportGeneralViewModel : InfViewModelBase
    {
        public DOFinAccountGL DestinationBankAccount { get; set; }
    }
}
