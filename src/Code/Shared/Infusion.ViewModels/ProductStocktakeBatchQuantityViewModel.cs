/*
 * A popup view model that holds a quantity typed as text and validates it when OK is pressed. A
 * valid number runs the base close commands with true; an invalid one shows a warning and leaves
 * the popup open. Cancel runs the same close commands with false. Exceptions from either command
 * are checked, shown to the user and audit-logged.
 */
using System;
using System.ComponentModel;
using System.Linq.Expressions;
using System.Windows;
using MEFedMVVM.ViewModelLocator;
using Cinch;
using Infusion.CommonUtilities;
using Infusion.CommonUtilities.Exceptions;
using Infusion.CommonUtilities.Helpers;
using Infusion.DataObjects.Helpers;
using Infusion.BFProxy;
using Infusion.DataObjects;

namespace Infusion.ViewModels
{
    [ExportViewModel("ProductStocktakeBatchQuantityViewModel", true)]
    public class ProductStocktakeBatchQuantityViewModel : InfViewModelBase
    {
        #region Instance Data
        String _currentQuantity;
        /// <summary>
        /// The args are built once and reused by every CurrentQuantity change notification.
        /// </summary>
        public static readonly PropertyChangedEventArgs _currentQuantityEventArgs = InfObservableHelper.CreateArgs<ProductStocktakeBatchQuantityViewModel>(x => x.CurrentQuantity);
        #endregion

        #region Before Loading

        public ProductStocktakeBatchQuantityViewModel()
        {
            IsFloat = true;
            CanFloat = true;

            DisplayName = "Enter Product Quantity";

            // Both commands can always run, so OK is never disabled and bad input is caught only
            // in ExecuteOKCommand.
            OKCommand = new SimpleCommand<Object, Object>(x => CanExecuteOKCommand, x => ExecuteOKCommand());
            CancelCommand = new SimpleCommand<Object, Object>(x => CanExecuteCancelCommand, x => ExecuteCancelCommand());

        }

        #endregion

        #region Ok Command
        bool CanExecuteOKCommand
        {
            get
            {
                return true;
            }
        }

        public SimpleCommand<Object, Object> OKCommand { get; private set; }
        /// <summary>
        /// Ok button clicked
        /// </summary>
        void ExecuteOKCommand()
        {
            try
            {
                // If validation fails, neither close command runs, so the user can correct the
                // entry.
                if (ValidateQuantity())
                {
                    // The workspace close runs before the popup close, each with the same result
                    // flag.
                    CloseWorkSpaceCommand.Execute(true);
                    CloseActivePopUpCommand.Execute(true);
                }
                else
                {
                    // The rejected text is shown on its own line below the warning.
                    _messageBoxService.ShowWarning(String.Format("The quantity entered does not appear to be a valid number.\r\n{0}",CurrentQuantity));
                }
            }
            catch (Exception ex)
            {
                ExceptionHelper.CheckExceptionType(ex, typeof(GlobalException));
                _messageBoxService.ShowError(ex.Message);
                CurrentClientHelper.ClientAudit.LogException(ex, EventCategory.UIFault);
            }
        }
        #endregion

        #region Cancel Command
        bool CanExecuteCancelCommand
        {
            get
            {
                return true;
            }
        }

        public SimpleCommand<Object, Object> CancelCommand { get; private set; }
        void ExecuteCancelCommand()
        {
            try
            {
                CloseWorkSpaceCommand.Execute(false);
                CloseActivePopUpCommand.Execute(false);
            }
            catch (Exception ex)
            {
                ExceptionHelper.CheckExceptionType(ex, typeof(GlobalException));
                _messageBoxService.ShowError(ex.Message);
                CurrentClientHelper.ClientAudit.LogException(ex, EventCategory.UIFault);
            }
        }
        #endregion

        #region Binding Properties
        public String CurrentQuantity
        {
            get
            {
                return _currentQuantity;
            }
            set
            {
                // Setting the same text again raises no PropertyChanged event.
                if (_currentQuantity == value)
                    return;

                _currentQuantity = value;

                NotifyPropertyChanged(_currentQuantityEventArgs);
            }
        }
        #endregion

        #region Private Methods

        private Boolean ValidateQuantity()
        {
            Boolean valid = true;
            Double quantity;

            // Double.TryParse uses the current culture and returns false for null or empty text.
            // For example, "12.5" and "1e3" pass but "abc" fails. The parsed value is discarded,
            // so CurrentQuantity stays a string.
            valid = Double.TryParse(CurrentQuantity, out quantity);

            return valid;
        }
        #endregion
    }
}
