/*
 * Backs a dialog that closes off tax records up to a date the user picks. The constructor sets up
 * the close-off and cancel commands, titles the dialog with the configured tax name and seeds
 * CloseOffDate with a placeholder. Close-off rejects a date at or before
 * GlobalConstants.MinimumDate. Otherwise it asks for confirmation, calls the client financial
 * service under a wait cursor, reports whether any records were closed and closes the pop-up.
 * Cancel only closes the pop-up. Both commands show any exception to the user and log it as
 * critical rather than letting it escape.
 */
namespace Infusion.ViewModels
{
    using Cinch;
    using Infusion.CommonUtilities;
    using Infusion.CommonUtilities.Exceptions;
    using Infusion.CommonUtilities.Helpers;
    using Infusion.ViewModels.Helpers;
    using System;
    using System.ComponentModel;
    using System.ComponentModel.Composition;
    using System.Linq.Expressions;
    using Infusion.DataObjects;

    public class CbCloseOffTaxViewModel : InfValidatingViewModelBase
    {
        #region Data

        DateTime _closeOffDate;
        /// <summary>
        /// Built once for the type, so every change notification for CloseOffDate reuses the same
        /// event args instead of resolving the lambda again.
        /// </summary>
        public static readonly PropertyChangedEventArgs _closeOffDateEventArgs = ObservableHelper.CreateArgs<CbCloseOffTaxViewModel>(x => x.CloseOffDate);

        string _cannotReverseTaxMessage;
        public static readonly PropertyChangedEventArgs _cannotReverseTaxMessageEventArgs = ObservableHelper.CreateArgs<CbCloseOffTaxViewModel>(x => x.CannotReverseTaxMessage);
        
        string _lastDayTaxMessage;
        public static readonly PropertyChangedEventArgs _lastDayTaxMessageEventArgs = ObservableHelper.CreateArgs<CbCloseOffTaxViewModel>(x => x.LastDayTaxMessage);
        #endregion

        #region Constructor
       
        public CbCloseOffTaxViewModel()
        {
            // Both commands are always executable, and each lambda ignores its command parameter.
            CloseOffCommand = new SimpleCommand<object, object>(x => CanExecuteCloseOffCommand, x => ExecuteCloseOffCommand());
            CancelCommand = new SimpleCommand<object, object>(x => CanExecuteCancelCommand, x => ExecuteCancelCommand());
            // The title reads the tax name once, at construction, so a later change to that
            // setting does not retitle an open dialog.
            DisplayName = string.Format("Close Off {0}", CurrentApplicationSettingContext.Financials_TaxName);
            InitializeViewModel();
        }

        #endregion

        #region Cancel Command

        private bool CanExecuteCancelCommand
        {
            get { return true; }
        }

        public SimpleCommand<object, object> CancelCommand { get; private set; }

        private void ExecuteCancelCommand()
        {
            try
            {


                // Passes false to the pop-up close command, while a confirmed close-off passes
                // true.
                CloseActivePopUpCommand.Execute(false);
            }
            catch (Exception ex)
            {
                ExceptionHelper.CheckExceptionType(ex, typeof(GlobalException));
                InfValidatingViewModelBase._messageBoxService.ShowError(ex.Message);
                CurrentClientHelper.ClientAudit.LogException(ex, EventCategory.Critical);
            }

        }

        #endregion

        #region Close Off Command

        private bool CanExecuteCloseOffCommand
        {
            get { return true; }
        }

        public SimpleCommand<object, object> CloseOffCommand { get; private set; }

        private void ExecuteCloseOffCommand()
        {
            // If MinimumDate is on or after 1 January 1900, this catches the placeholder that
            // InitializeViewModel sets, so an untouched date returns before any prompt or service
            // call.
            if (CloseOffDate <= GlobalConstants.MinimumDate)
            {
                _messageBoxService.ShowInformation("A Close Off date must be entered");
                return;
            }

            try
            {
                var response = InfValidatingViewModelBase._messageBoxService.ShowYesNo("Are you sure you want to close off the current tax records?", CustomDialogIcons.Question);
                if (response == CustomDialogResults.Yes)
                {
                    var status = false;

                    // The using block restores the cursor even when CloseOffTax throws, before the
                    // catch below shows the error.
                    using (new WaitCursor())
                    {
                        status = CloseOffTax();
                    }

                    // A false result is reported as nothing to close, not as an error.
                    if (status)
                        InfValidatingViewModelBase._messageBoxService.ShowInformation("Tax records have been closed successfully.");
                    else
                        InfValidatingViewModelBase._messageBoxService.ShowInformation("No Tax records have been closed. This is a result of no tax records been found or no tax records available that have not already been closed off.");

                    // Runs after either message, so the dialog closes whenever the user answered
                    // Yes; answering No leaves it open with the chosen date.
                    CloseActivePopUpCommand.Execute(true);
                }
            }
            catch (Exception ex)
            {
                // The exception's message is shown before it is logged, so the user sees it even
                // if logging then throws.
                ExceptionHelper.CheckExceptionType(ex, typeof(GlobalException));
                InfValidatingViewModelBase._messageBoxService.ShowError(ex.Message);
                CurrentClientHelper.ClientAudit.LogException(ex, EventCategory.Critical);
            }
        }

        #endregion

        #region Properties

        public DateTime CloseOffDate
        {
            get { return _closeOffDate; }
            set
            {
                if (_closeOffDate == value) return;
                _closeOffDate = value;
                NotifyPropertyChanged(_closeOffDateEventArgs);
            }
        }

        public string CannotReverseTaxMessage
        {
            get 
            {
                // Rebuilt from the current tax name on every read. For example, a tax name of VAT
                // yields "VAT Close Off cannot be reversed without a backup."
                _cannotReverseTaxMessage = string.Format("{0} Close Off cannot be reversed without a backup.", CurrentApplicationSettingContext.Financials_TaxName);
                return _cannotReverseTaxMessage;
            }
            set
            {
                if (_cannotReverseTaxMessage == value) return;
                _cannotReverseTaxMessage = value;
                NotifyPropertyChanged(_cannotReverseTaxMessageEventArgs);
            }
        }

        public string LastDayTaxMessage
        {
            get
            {
                // Also rebuilt on every read; a tax name of VAT gives "Last Day of VAT Return
                // Period".
                _lastDayTaxMessage = string.Format("Last Day of {0} Return Period", CurrentApplicationSettingContext.Financials_TaxName);
                return _lastDayTaxMessage;
            }
            set
            {
                if (_lastDayTaxMessage == value) return;
                _lastDayTaxMessage = value;
                NotifyPropertyChanged(_lastDayTaxMessageEventArgs);
            }
        }

        #endregion

        #region Method

        /// <summary>
        /// Returns the service's answer for the chosen date, and ExecuteCloseOffCommand picks its
        /// message from that answer.
        /// </summary>
        private bool CloseOffTax()
        {
            // The result is captured before the settings context is cleared, and it is returned
            // unchanged afterwards.
            var result = CurrentClientHelper.ClientFinancial.CloseOffTax(CloseOffDate);
            //financials application settings reset
            CurrentApplicationSettingContext = null;
            return result;
        }

        private void InitializeViewModel()
        {
             // Start with a blank date to ensure user selects a new date.
            CloseOffDate = new DateTime(1900, 1, 1);
        }
        
        #endregion
    }
}
