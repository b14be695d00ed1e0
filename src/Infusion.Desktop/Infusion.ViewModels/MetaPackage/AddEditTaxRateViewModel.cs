/*
 * Edits a single tax rate in a popup and lets the user pick its tax region from a separate
 * region-management dialog. The region list shown here is a copy of the list held by that dialog's
 * view model. The copy is taken when the list is first read and taken again each time the dialog
 * is confirmed. Choosing a region sets both the rate's TaxRegion object and its TaxRegionID.
 * SaveCommand then sends the rate to ClientFinancial and closes the popup.
 */
using System;
using System.Linq;
using System.ComponentModel;
using System.Collections.ObjectModel;
using Cinch;
using Infusion.CommonUtilities;
using Infusion.CommonUtilities.Exceptions;
using Infusion.CommonUtilities.Globalisation;
using Infusion.CommonUtilities.Helpers;
using Infusion.DataObjects;
using Infusion.ViewModels.Helpers;
using Infusion.DataObjects.Financials;

namespace Infusion.ViewModels
{
    /// <summary>
    /// ViewModel for adding or editing a tax rate
    /// </summary>
    public class AddEditTaxRateViewModel : InfEditableValidatingViewModelBase
    {
        #region Constructor

        public AddEditTaxRateViewModel()
        {
            // Both commands are always enabled; failures are caught inside their execute methods.
            TaxRegionsCommand = new SimpleCommand<Object, Object>(
                        x => CanExecuteTaxRegionsCommand,
                        x => ExecuteTaxRegionsCommand());

            SaveCommand = new SimpleCommand<Object, Object>(
                        x => CanExecuteSaveCommand,
                        x => ExecuteSaveCommand());
        }
        #endregion

        /// <summary>
        /// Gets or sets the CurrentTaxRate property.  This observable property 
        /// indicates the CurrentTaxRate to add or edit.
        /// </summary>
        private DOFinTaxRate _currentTaxRate;
        public static readonly PropertyChangedEventArgs _currentTaxRateEventArgs = ObservableHelper.CreateArgs<AddEditTaxRateViewModel>(x => x.CurrentTaxRate);
        /// <summary>
        /// Before any assignment, reading this creates a new rate through
        /// ClientFinancial.CreateTaxRate and keeps it, so bindings never see null.
        /// </summary>
        public DOFinTaxRate CurrentTaxRate
        {
            get
            {
                if (_currentTaxRate == null)
                    _currentTaxRate = CurrentClientHelper.ClientFinancial.CreateTaxRate();
                return _currentTaxRate;
            }
            set
            {
                if (_currentTaxRate == value) return;
                _currentTaxRate = value;
                this.NotifyPropertyChanged(_currentTaxRateEventArgs);
            }
        }

        /// <summary>
        /// Gets or sets the ManageTaxRegionsVM property.  This observable property 
        /// indicates the ManageTaxRegionsVM to add or edit.
        /// </summary>
        private ManageTaxRegionsViewModel _manageTaxRegionsVM;
        public static readonly PropertyChangedEventArgs _manageTaxRegionsVMEventArgs = ObservableHelper.CreateArgs<ManageTaxGroupsViewModel>(x => x.ManageTaxRegionsVM);
        /// <summary>
        /// Built lazily and then reused, so the region dialog keeps its state between openings
        /// through TaxRegionsCommand.
        /// </summary>
        public virtual ManageTaxRegionsViewModel ManageTaxRegionsVM
        {
            get
            {
                if (_manageTaxRegionsVM == null)
                    _manageTaxRegionsVM = new ManageTaxRegionsViewModel();
                return _manageTaxRegionsVM;
            }
            set
            {
                if (_manageTaxRegionsVM == value) return;
                _manageTaxRegionsVM = value;
                this.NotifyPropertyChanged(_manageTaxRegionsVMEventArgs);
            }
        }

        /// <summary>
        /// Gets or sets the TaxRegions property.  This observable property 
        /// indicates the TaxRegions to display.
        /// </summary>
        private ObservableCollection<DOFinTaxRegion> _taxRegions;
        public static readonly PropertyChangedEventArgs _taxRegionsEventArgs = ObservableHelper.CreateArgs<AddEditTaxRateViewModel>(x => x.TaxRegions);
        /// <summary>
        /// The first read copies the region dialog's list into a new collection. Later changes in
        /// that dialog appear here only when TaxRegionsCommand replaces this copy.
        /// </summary>
        public virtual ObservableCollection<DOFinTaxRegion> TaxRegions
        {
            get
            {
                if (_taxRegions == null)
                    _taxRegions = new ObservableCollection<DOFinTaxRegion>(ManageTaxRegionsVM.TaxRegions);
                return _taxRegions;
            }
            set
            {
                if (_taxRegions == value) return;
                _taxRegions = value;
                this.NotifyPropertyChanged(_taxRegionsEventArgs);
            }
        }

        #region TaxRegionsCommand

        private Boolean CanExecuteTaxRegionsCommand
        {
            get { return true; }
        }

        public SimpleCommand<Object, Object> TaxRegionsCommand { get; private set; }

        /// <summary>
        /// Opens the region dialog with OK and Cancel buttons. Only an OK result (true) changes the
        /// rate; false or null leaves it untouched.
        /// </summary>
        private void ExecuteTaxRegionsCommand()
        {
            try
            {
                ManageTaxRegionsVM.ShowOKCancel = true;
                bool? result = _uiVisualizerService.ShowDialog("Common.GenericWindow", ManageTaxRegionsVM);
                if (result == true)
                {
                    // The list is copied again before the lookup, so the TaxRegion object assigned
                    // below comes from the collection the view is bound to, and the selected item
                    // stays in step with the displayed list.
                    TaxRegions = new ObservableCollection<DOFinTaxRegion>(ManageTaxRegionsVM.TaxRegions);
                    // The match is by TaxRegionID. If no copied region has that ID, TaxRegion
                    // becomes null while TaxRegionID is still set on the next line.
                    CurrentTaxRate.TaxRegion = TaxRegions.FirstOrDefault(x => x.TaxRegionID == ManageTaxRegionsVM.SelectedTaxRegion.TaxRegionID);
                    CurrentTaxRate.TaxRegionID = ManageTaxRegionsVM.SelectedTaxRegion.TaxRegionID;
                }
            }
            catch (Exception ex)
            {
                ExceptionHelper.CheckExceptionType(ex, typeof(GlobalException));
                _messageBoxService.ShowError(ex.Message);
                CurrentClientHelper.ClientAudit.LogException(ex, EventCategory.CSM);
            }
        }
        #endregion

        #region SaveCommand

        private Boolean CanExecuteSaveCommand
        {
            get { return true; }
        }

        public SimpleCommand<Object, Object> SaveCommand { get; private set; }

        private void ExecuteSaveCommand()
        {
            try
            {
                // The return value of SaveTaxRate is not used. The popup closes only when the save
                // completes without throwing, so after a failure it stays open and the error
                // message is shown.
                CurrentClientHelper.ClientFinancial.SaveTaxRate(CurrentTaxRate);
                CloseActivePopUpCommand.Execute(true);
            }
            catch (Exception ex)
            {
                ExceptionHelper.CheckExceptionType(ex, typeof(GlobalException));
                _messageBoxService.ShowError("SaveCommand Error:" + ex.Message);
                CurrentClientHelper.ClientAudit.LogException(ex, EventCategory.CSM);
            }
        }
        #endregion

        #region Overidden functions
        /// <summary>
        /// Override CurrentViewMode and set Display name if Add or Edit mode
        /// </summary>
        public override ViewMode CurrentViewMode
        {
            set
            {
                base.CurrentViewMode = value;
                // Only ViewMode.AddNewMode gives the add title; all other modes show the edit
                // title.
                DisplayName = CurrentViewMode == ViewMode.AddNewMode ?
                    GlobalisationHelper.GetResourceStringById(_globalEnglishDictionary, "LocalText.AddTaxRate") :
                    GlobalisationHelper.GetResourceStringById(_globalEnglishDictionary, "LocalText.EditTaxRate");
            }
            get { return base.CurrentViewMode; }
        }
        #endregion
    }
}
