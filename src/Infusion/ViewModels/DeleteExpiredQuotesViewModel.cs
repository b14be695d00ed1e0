/*
 * Dialog view model for deleting pending quotes whose expiry date is up to a date the user picks.
 * The OK command stays disabled until ExpiryDate is moved past the minimum-date sentinel. Running
 * it asks for confirmation, deletes through the customer client and reports how many quotes went.
 * Only when at least one quote was deleted does it broadcast a pending-quotes refresh through the
 * Mediator and close the popup. Errors are shown to the user and logged under the UI category.
 */
using System;
using System.ComponentModel;
using System.Windows;
using Cinch;
using Infusion.BFClient;
using Infusion.BFProxy;
using Infusion.CommonUtilities;
using Infusion.CommonUtilities.Exceptions;
using Infusion.CommonUtilities.Helpers;
using Infusion.DataObjects.Helpers;

namespace Infusion.ViewModels
{
    public class DeleteExpiredQuotesViewModel : InfViewModelBase
    {
        /// <summary>
        /// Starts at the minimum-date sentinel, which CanExecuteOKCommand reads as "no date chosen
        /// yet".
        /// </summary>
        private DateTime _expiryDate = GlobalConstants.MinimumDate;
        public DeleteExpiredQuotesViewModel()
        {
            OKCommand = new SimpleCommand<object, object>(
                x =>
                CanExecuteOKCommand
                ,
                x =>
                ExecuteOKCommand());
        }

        private bool CanExecuteOKCommand
        {
            // Strictly greater, so leaving the date at the sentinel itself keeps OK disabled.
            get { return ExpiryDate > GlobalConstants.MinimumDate; }
        }

        public SimpleCommand<object, object> OKCommand { get; private set; }

        private void ExecuteOKCommand()
        {
            try
            {
                if (_messageBoxService.ShowYesNo(
                    "Are you sure you wish to remove all pending quotes with an expiry date up to " +
                    ExpiryDate.ToShortDateString(),
                    CustomDialogIcons.Question) == CustomDialogResults.Yes)
                {
                    // The client call returns the number of quotes removed, and that count alone
                    // drives the messages and whether the dialog closes.
                    int noDeleted = this.CurrentClientHelper.ClientCustomers.DeleteExpiredCustomerQuotes(ExpiryDate);

                    var okToClose = true;
                    // For example, 5 gives the plural message, 1 gives the singular one, and 0 or
                    // any negative value falls to the last branch.
                    if (noDeleted > 1)
                        _messageBoxService.ShowInformation(
                            string.Format("There were {0} expired quotes deleted.", noDeleted));
                    else if (noDeleted == 1)
                        _messageBoxService.ShowInformation(
                            string.Format("There was 1 expired quote deleted."));
                    else
                    {
                        // With nothing deleted, the dialog stays open and no refresh is broadcast,
                        // so the user can try another date.
                        okToClose = false;
                        _messageBoxService.ShowInformation("There weren't any expired quotes to delete.");
                    }
                    if (okToClose)
                    {
                        //Need to refresh the pending quotes lists, if acknowledge any message.
                        Mediator.Instance.NotifyColleagues("Customers.RefreshPendingQuotesMessage", true);
                        // Close the dialog
                        CloseActivePopUpCommand.Execute(true);
                    }
                }
            }

            catch (Exception ex)
            {
                ExceptionHelper.CheckExceptionType(ex, typeof(GlobalException));
                _messageBoxService.ShowError(ex.Message);
                this.CurrentClientHelper.ClientAudit.LogException(ex, EventCategory.UI);
            }
        }

        public DateTime ExpiryDate
        {
            get { return _expiryDate; }
            set
            {
                if (_expiryDate == value)
                {
                    return;
                }
                _expiryDate = value;
                NotifyPropertyChanged(_expiryDateEventArgs);
            }
        }

        /// <summary>
        /// Built once for the type and reused by the ExpiryDate setter on every change
        /// notification.
        /// </summary>
        public static readonly PropertyChangedEventArgs _expiryDateEventArgs
            = InfObservableHelper.CreateArgs<DeleteExpiredQuotesViewModel>(x => x.ExpiryDate);

    }
}
