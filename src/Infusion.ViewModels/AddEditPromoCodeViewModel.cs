/*
 * Popup view model for adding or editing a product pricing promo or quantity break. The caller
 * sets CurrentPromo and CurrentViewMode, and setting the view mode chooses the window title and
 * the group header text. SaveCommand hands CurrentPromo to the client product helper's
 * SaveProductPricingPromo and then closes the popup. If the save throws, the popup stays open, the
 * error message is shown, and the exception is logged.
 */
using System;
using System.ComponentModel;
using Cinch;
using Infusion.CommonUtilities;
using Infusion.CommonUtilities.Exceptions;
using Infusion.CommonUtilities.Helpers;
using Infusion.DataObjects;
using Infusion.DataObjects.Products;

namespace Infusion.ViewModels
{
    public class AddEditPromoCodeViewModel : InfEditableValidatingViewModelBase
	{
        #region Constructors

        public AddEditPromoCodeViewModel()
		{
            // Save is always enabled, and this class does no validation of the promo before saving
            // it.
            SaveCommand = new SimpleCommand<object, object>(x => CanExecuteSaveCommand, x => ExecuteSaveCommand());
		}

		#endregion // Constructor

        #region Commands

        private bool CanExecuteSaveCommand
		{
			get { return true; }
		}

        public SimpleCommand<object, object> SaveCommand { get; private set; }

        private void ExecuteSaveCommand()
        {
            try
            {
                CurrentClientHelper.ClientProducts.SaveProductPricingPromo(CurrentPromo);
                // This is reached only when the save did not throw.
                CloseActivePopUpCommand.Execute(true);
            }
            catch (Exception ex)
            {
                // The failure path matches the kitset popup: the dialog is left open, so the user
                // can correct the promo and save again.
                ExceptionHelper.CheckExceptionType(ex, typeof(GlobalException));
                _messageBoxService.ShowError(ex.Message);
                CurrentClientHelper.ClientAudit.LogException(ex, EventCategory.System);
            }
        }

		#endregion // Commands

        #region Properties

        private DOProductPricingPromo _currentPromo;
        public static readonly PropertyChangedEventArgs _promoCodeEventArgs = ObservableHelper.CreateArgs<AddEditPromoCodeViewModel>(x => x.CurrentPromo);
        public DOProductPricingPromo CurrentPromo
        {
            get { return _currentPromo; }
            set
            {
                // Assigning the same promo again returns early, so no PropertyChanged is raised.
                if (_currentPromo == value)
                    return;

                _currentPromo = value;
                NotifyPropertyChanged(_promoCodeEventArgs);
            }
        }

        private string _groupHeader;
        public static readonly PropertyChangedEventArgs _groupHeaderEventArgs = ObservableHelper.CreateArgs<AddEditPromoCodeViewModel>(x => x.GroupHeader);
        public string GroupHeader
        {
            get { return _groupHeader; }
            set
            {
                // Strings compare by value, so setting the same header text again raises no
                // notification.
                if (_groupHeader == value)
                    return;

                _groupHeader = value;
                NotifyPropertyChanged(_groupHeaderEventArgs);
            }
        }

        public override ViewMode CurrentViewMode
        {
            get { return base.CurrentViewMode; }
            set
            {
                // The base property stores the mode first; the texts below depend only on the new
                // value.
                base.CurrentViewMode = value;

                // Every mode other than AddMode, not only an edit mode, gets the Edit title and
                // header.
                if (value == ViewMode.AddMode)
                {
                    DisplayName = "Add Pricing Promo / Quantity Break";
                    GroupHeader = "Add";
                }
                else
                {
                    DisplayName = "Edit Pricing Promo / Quantity Break";
                    GroupHeader = "Edit";
                }
            }
        }

        #endregion
    }
}
