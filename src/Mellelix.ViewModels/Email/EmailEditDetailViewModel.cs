using System;
using System.ComponentModel;
using System.ComponentModel.Composition;
using Infusion.CommonUtilities;
using Infusion.CommonUtilities.Exceptions;
using Infusion.CommonUtilities.Helpers;
using Infusion.DataObjects;
using Infusion.DataObjects.Helpers;
using MEFedMVVM.ViewModelLocator;
using Cinch;


namespace Infusion.ViewModels
{
    /// <summary>
    /// This is a popup for editing one email's recipient address. The DOEmail is changed only on
    /// OK, so Cancel leaves it untouched.
    /// </summary>
    public class EmailEditDetailViewModel : InfViewModelBase
    {
        private static RegexRule emailValidRule = new RegexRule("DataValue", "The entered email address is invalid.",
            "^([0-9a-zA-Z]([-.\\w]*[0-9a-zA-Z])?@([0-9a-zA-Z][-\\w]*[0-9a-zA-Z]\\.)+[a-zA-Z]{2,})$");
        private DOEmail _selectedEmail;
        public static readonly PropertyChangedEventArgs _selectedEmailEventArgs = ObservableHelper.CreateArgs<EmailEditDetailViewModel>(x => x.SelectedEmail);
        private static readonly PropertyChangedEventArgs _recipientEmailChangeArgs = ObservableHelper.CreateArgs<EmailEditDetailViewModel>(x => x.RecipientEmail);
        private DataWrapper<string> _recipientEmail;

        public EmailEditDetailViewModel(DOEmail email)
        {
            // The email must not be null, because the next lines read its RecipientEmail.
            SelectedEmail = email;        
            // The wrapper must exist before its value is set and the rule is added. Passing this
            // VM and the args lets wrapper changes raise RecipientEmail notifications.
            RecipientEmail = new DataWrapper<string>(this, _recipientEmailChangeArgs);
            RecipientEmail.DataValue = SelectedEmail.RecipientEmail; //the email being edited.

            CancelCommand = new SimpleCommand<object, object>(x => CanExecuteCancelCommand,
              x => ExecuteCancelCommand());
            OKCommand = new SimpleCommand<object, object>(x => CanExecuteOKCommand,
              x => ExecuteOKCommand());
            // While the address fails this rule, RecipientEmail.IsValid keeps OK disabled.
            _recipientEmail.AddRule(emailValidRule);
        }

        /// <summary>
        /// Gets the OK command.
        /// </summary>
        /// <value>The OK command.</value>
        public SimpleCommand<object, object> OKCommand { get; private set; }

        /// <summary>
        /// Gets a value indicating whether this instance can execute ok command.
        /// </summary>
        /// <value><c>true</c> if this instance can execute ok command; otherwise, <c>false</c>.</value>
        private bool CanExecuteOKCommand
        {
            get { return SelectedEmail != null && RecipientEmail.IsValid; } 
        }

        /// <summary>
        /// Executes the OK command.
        /// </summary>
        private void ExecuteOKCommand()
        {
            try
            {
                // The edited address is copied back before closing, so the email already holds it
                // when the popup reports true.
                SelectedEmail.RecipientEmail = RecipientEmail.DataValue;
                CloseActivePopUpCommand.Execute(true);
            }
            catch (Exception ex)
            {
                ExceptionHelper.CheckExceptionType(ex, typeof(GlobalException));
                _messageBoxService.ShowError(ex.Message);
                CurrentClientHelper.ClientAudit.LogException(ex, EventCategory.Default);
            }
        }

        /// <summary>
        /// Gets the cancel command.
        /// </summary>
        /// <value>The cancel command.</value>
        public SimpleCommand<object, object> CancelCommand { get; private set; }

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
        /// Executes the cancel command.
        /// </summary>
        private void ExecuteCancelCommand()
        {
            try
            {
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
        /// Get / Set RecipientEmail property.
        /// </summary>
        #region RecipientEmail

        public DataWrapper<string> RecipientEmail
        {
            get { return _recipientEmail; }            
            private set {
                if ((_recipientEmail == value))
                {
                    return;
                }
                _recipientEmail = value;
                NotifyPropertyChanged(_recipientEmailChangeArgs);
            }
        }

        #endregion RecipientEmail

        #region SelectedEmail

        /// <summary>
        /// SelectedEmail property
        /// </summary>
        public DOEmail SelectedEmail
        {
            get { return _selectedEmail; }
            set
            {
                if ((_selectedEmail == value))
                {
                    return;
                }
                _selectedEmail = value;
                NotifyPropertyChanged(_selectedEmailEventArgs);
            }
        } 
        #endregion SelectedEmail

    }
}
