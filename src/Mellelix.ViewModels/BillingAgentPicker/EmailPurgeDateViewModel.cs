using System;
using System.ComponentModel;
using System.ComponentModel.Composition;
using MEFedMVVM.ViewModelLocator;
using Infusion.CommonUtilities.Exceptions;
using Infusion.CommonUtilities.Helpers;
using Infusion.DataObjects;
using Infusion.DataObjects.Helpers;
using Infusion.CommonUtilities;
using Cinch;

namespace Infusion.ViewModels
{
    /// <summary>
    /// Each import gets a fresh instance (NonShared), so every dialog opens with BeforeDate at the
    /// sentinel and OK disabled.
    /// </summary>
    [ExportViewModel("EmailPurgeDateViewModel", true)]
    [PartCreationPolicy(CreationPolicy.NonShared)]
    public class EmailPurgeDateViewModel : InfViewModelBase
    {
        public EmailPurgeDateViewModel()
        {
            CancelCommand = new SimpleCommand<object, object>(x => CanExecuteCancelCommand,
              x => ExecuteCancelCommand());
            OKCommand = new SimpleCommand<object, object>(x => CanExecuteOKCommand,
              x => ExecuteOKCommand());
        }

        /// <summary>
        /// Gets a value indicating whether this instance can execute ok command.
        /// </summary>
        /// <value><c>true</c> if this instance can execute ok command; otherwise, <c>false</c>.</value>
        private bool CanExecuteOKCommand
        {
            // GlobalConstants.MinimumDate means no date has been chosen yet. OK stays disabled
            // until the user picks any other date.
            get { return BeforeDate != GlobalConstants.MinimumDate; }
        }
        /// <summary>
        /// Gets the OK command.
        /// </summary>
        /// <value>The OK command.</value>
        public SimpleCommand<object, object> OKCommand { get; private set; }


        /// <summary>
        /// Executes the OK command.
        /// </summary>
        private void ExecuteOKCommand()
        {
            try
            {
                //Set ok so we get returned true (by BeforeDate property) when the close message
                //is sent back to the View
                CloseActivePopUpCommand.Execute(true);
            }
            catch (Exception ex)
            {
                // After the type check, the error is shown to the user and logged rather than
                // rethrown out of the command.
                ExceptionHelper.CheckExceptionType(ex, typeof(GlobalException));
                _messageBoxService.ShowError(ex.Message);
                CurrentClientHelper.ClientAudit.LogException(ex, EventCategory.Default);
            }
        }

        /// <summary>
        /// Gets a value indicating whether this instance can execute cancel command.
        /// </summary>
        /// <value>
        /// <c>true</c> if this instance can execute cancel command; otherwise, <c>false</c>.
        /// </value>
        private bool CanExecuteCancelCommand
        {
            get { return true; }
        }

        /// <summary>
        /// Gets the cancel command.
        /// </summary>
        /// <value>The cancel command.</value>
        public SimpleCommand<object, object> CancelCommand { get; private set; }

        /// <summary>
        /// Executes the cancel command.
        /// </summary>
        private void ExecuteCancelCommand()
        {
            try
            {
                // False tells the view the popup was cancelled. OK passes true.
                CloseActivePopUpCommand.Execute(false);
            }
            catch (Exception ex)
            {
                ExceptionHelper.CheckExceptionType(ex, typeof(GlobalException));
                _messageBoxService.ShowError(ex.Message);
                CurrentClientHelper.ClientAudit.LogException(ex, EventCategory.Default);
            }
        }

        /// <summary>
        /// Get / Set BeforeDate property.
        /// </summary>
        #region BeforeDate

        /// <summary>
        /// BeforeDate value
        /// </summary>
        private DateTime _beforeDate = GlobalConstants.MinimumDate;

        /// <summary>
        /// PropertyChangedEventArgs for BeforeDate property
        /// </summary>
        public static readonly PropertyChangedEventArgs _beforeDateEventArgs =
            InfObservableHelper.CreateArgs<EmailPurgeDateViewModel>(x => x.BeforeDate);

        /// <summary>
        /// BeforeDate property
        /// </summary>
        public virtual DateTime BeforeDate
        {
            get { return _beforeDate; }
            set
            {
                // Re-setting the same date raises no notification. That also leaves the OK
                // enablement unchanged.
                if (_beforeDate == value)
                {
                    return;
                }
                _beforeDate = value;
                NotifyPropertyChanged(_beforeDateEventArgs);
            }
        }

        #endregion BeforeDate


    }
}
