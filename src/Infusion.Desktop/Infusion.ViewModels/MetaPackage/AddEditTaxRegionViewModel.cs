/*
 * Edits one tax region in a popup and saves it through ClientFinancial. If no region was assigned,
 * one is created on first read. The save command stays disabled while the region's name still
 * equals a placeholder text. A successful save closes the popup with a true result, and a failed
 * one shows and logs the error and leaves the popup open.
 */
using System;
using System.ComponentModel;
using Cinch;
using Infusion.CommonUtilities;
using Infusion.CommonUtilities.Exceptions;
using Infusion.CommonUtilities.Globalisation;
using Infusion.CommonUtilities.Helpers;
using Infusion.DataObjects;
using Infusion.ViewModels.Helpers;
using Infusion.BusinessUtilities;
using Infusion.DataObjects.Financials;

namespace Infusion.ViewModels
{
    /// <summary>
    /// ViewModel for adding or editing a tax region
    /// </summary>
    public class AddEditTaxRegionViewModel : InfEditableValidatingViewModelBase
    {
        #region Constructor
        /// <summary>
        /// Initializes a new instance of the AddEditTaxRegionViewModel class. 
        /// </summary>
        public AddEditTaxRegionViewModel()
            : base()
        {
            SaveCommand = new SimpleCommand<Object, Object>(
                        x => CanExecuteSaveCommand,
                        x => ExecuteSaveCommand());
        }
        #endregion

        #region SaveCommand

        /// <summary>
        /// Reading CurrentTaxRegion here creates the region if needed, so the guard never sees
        /// null. The comparison is exact and case-sensitive, so any other name, even one that
        /// differs only in case or spacing, enables saving.
        /// </summary>
        private Boolean CanExecuteSaveCommand
        {
            get { return CurrentTaxRegion.TaxRegion != "* New Tax Region *"; }
        }

        public SimpleCommand<Object, Object> SaveCommand { get; private set; }

        private void ExecuteSaveCommand()
        {
            try
            {
                // The popup closes only if SaveTaxRegion returns without throwing.
                CurrentClientHelper.ClientFinancial.SaveTaxRegion(CurrentTaxRegion);
                CloseActivePopUpCommand.Execute(true);
            }
            catch (Exception ex)
            {
                // CheckExceptionType runs with GlobalException before the message is shown and the
                // exception is logged.
                ExceptionHelper.CheckExceptionType(ex, typeof(GlobalException));
                _messageBoxService.ShowError("SaveCommand Error:" + ex.Message);
                CurrentClientHelper.ClientAudit.LogException(ex, EventCategory.CSM);
            }
        }
        #endregion

        #region Data Members

        /// <summary>
        /// Gets or sets the CurrentTaxRegion property.  This observable property 
        /// indicates the CurrentTaxRegion to add or edit.
        /// </summary>
        private DOFinTaxRegion _currentTaxRegion;
        public static readonly PropertyChangedEventArgs _currentTaxRegionEventArgs = ObservableHelper.CreateArgs<AddEditTaxRegionViewModel>(x => x.CurrentTaxRegion);
        /// <summary>
        /// When nothing has been assigned, the getter creates and keeps a region from
        /// ClientFinancial.CreateTaxRegion; assigning the same instance again raises no
        /// notification.
        /// </summary>
        public DOFinTaxRegion CurrentTaxRegion
        {
            get
            {
                if (_currentTaxRegion == null)
                    _currentTaxRegion = CurrentClientHelper.ClientFinancial.CreateTaxRegion();
                return _currentTaxRegion;
            }
            set
            {
                if (_currentTaxRegion == value) return;
                _currentTaxRegion = value;
                this.NotifyPropertyChanged(_currentTaxRegionEventArgs);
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
                // Only ViewMode.AddNew selects the add title; any other mode shows the edit title.
                DisplayName = CurrentViewMode == ViewMode.AddNew ?
                    GlobalisationHelper.GetResourceStringById(_globalEnglishDictionary, "LocalText.AddTaxRegion") :
                    GlobalisationHelper.GetResourceStringById(_globalEnglishDictionary, "LocalText.EditTaxRegion");
            }
            get { return base.CurrentViewMode; }
        }
        #endregion
    }
}
