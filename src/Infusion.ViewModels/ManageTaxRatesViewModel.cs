/*
 * Shows the tax rates for picking, and opens AddEditTaxRateViewModel in the generic window to add
 * or edit one. The list is fetched from the financial client on the first read of TaxRates and
 * dropped after an add, so the next read fetches it again with the new rate. An edit works on the
 * selected rate object itself, which the dialog result then keeps or undoes.
 */
using System.Collections.ObjectModel;
using System.ComponentModel;
using Cinch;
using Infusion.DataObjects.Financials;

namespace Infusion.ViewModels
{
    /// <summary>
    /// The tax rates, to pick one from (AddEditTaxGroupViewModel adds the picked rate to its group); a rate is added or
    /// edited in AddEditTaxRateViewModel.
    /// </summary>
    public class ManageTaxRatesViewModel : InfEditableValidatingViewModelBase
    {
        public static readonly PropertyChangedEventArgs _taxRatesEventArgs = ObservableHelper.CreateArgs<ManageTaxRatesViewModel>(x => x.TaxRates);
        public static readonly PropertyChangedEventArgs _selectedTaxRateEventArgs = ObservableHelper.CreateArgs<ManageTaxRatesViewModel>(x => x.SelectedTaxRate);

        private ObservableCollection<DOFinTaxRate> _taxRates;
        private DOFinTaxRate _selectedTaxRate;

        public ManageTaxRatesViewModel()
        {
            DisplayName = "Tax Rates";
            NewCommand = new SimpleCommand<object, object>(x => ExecuteNewCommand());
            // Edit is enabled only while a rate is selected, as ExecuteEditCommand calls BeginEdit
            // on it.
            EditCommand = new SimpleCommand<object, object>(x => SelectedTaxRate != null, x => ExecuteEditCommand());
        }

        public ObservableCollection<DOFinTaxRate> TaxRates
        {
            get
            {
                if (_taxRates == null)
                    _taxRates = new ObservableCollection<DOFinTaxRate>(CurrentClientHelper.ClientFinancial.GetTaxRates(false));
                return _taxRates;
            }
            set
            {
                // Setting null raises PropertyChanged, so bindings read the getter again and it
                // reloads the list.
                _taxRates = value;
                NotifyPropertyChanged(_taxRatesEventArgs);
            }
        }

        public DOFinTaxRate SelectedTaxRate
        {
            get { return _selectedTaxRate; }
            set
            {
                if (_selectedTaxRate == value) return;
                _selectedTaxRate = value;
                NotifyPropertyChanged(_selectedTaxRateEventArgs);
            }
        }

        public SimpleCommand<object, object> NewCommand { get; private set; }

        private void ExecuteNewCommand()
        {
            var addEditTaxRateVM = new AddEditTaxRateViewModel();
            addEditTaxRateVM.CurrentViewMode = ViewMode.AddNewMode;
            // Only a result of true counts; false or null leaves the list and selection as they
            // were.
            if (_uiVisualizerService.ShowDialog("Common.GenericWindow", addEditTaxRateVM) == true)
            {
                TaxRates = null;
                SelectedTaxRate = addEditTaxRateVM.CurrentTaxRate;
            }
        }

        public SimpleCommand<object, object> EditCommand { get; private set; }

        private void ExecuteEditCommand()
        {
            var addEditTaxRateVM = new AddEditTaxRateViewModel();
            // BeginEdit runs before the dialog opens, so CancelEdit can undo changes made to the
            // listed rate when the dialog is not accepted with true.
            addEditTaxRateVM.CurrentTaxRate = SelectedTaxRate;
            addEditTaxRateVM.CurrentTaxRate.BeginEdit();
            addEditTaxRateVM.CurrentViewMode = ViewMode.Edit;
            if (_uiVisualizerService.ShowDialog("Common.GenericWindow", addEditTaxRateVM) == true)
                addEditTaxRateVM.CurrentTaxRate.EndEdit();
            else
                addEditTaxRateVM.CurrentTaxRate.CancelEdit();
        }
    }
}
