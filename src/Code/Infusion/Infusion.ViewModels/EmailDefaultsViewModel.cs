/*
 * Backs the pop-up that edits the stored email defaults for one email link type. Setting
 * EmailLinkType loads the stored DOEmailMessage for that type, or builds a blank one.
 * SelectedMessage then pushes the message's BCC flag, send-to-contact flag and sender address into
 * the bound properties. The two checkbox properties write back into the selected message at once,
 * but the sender address stays in a validated DataWrapper until SaveMessage copies it across and
 * persists the message. OK and Cancel only close the pop-up with true or false, and saving happens
 * only when SaveMessage is called.
 */
using Cinch;
using Infusion.CommonUtilities;
using Infusion.CommonUtilities.Exceptions;
using Infusion.CommonUtilities.Helpers;
using Infusion.DataObjects;
using MEFedMVVM.ViewModelLocator;
using System;
using System.ComponentModel.Composition;

namespace Infusion.ViewModels
{
    /// <summary>
    /// View model for Email Defaults pop-up
    /// </summary>
    /// <seealso cref="Infusion.ViewModels.InfViewModelBase" />
    public class EmailDefaultsViewModel : InfViewModelBase
    {
        #region Variables

        /// <summary>
        /// One rule, shared by every instance, attached to the sender wrapper in the constructor
        /// and checking the wrapper's DataValue. The pattern needs a local part that starts and
        /// ends with a letter or digit, an at sign, then one or more domain labels of at least two
        /// characters that each start and end with a letter or digit and are followed by a dot, and
        /// finally at least two letters.
        /// </summary>
        private static RegexRule emailValidRule = new RegexRule("DataValue", "The entered email address is invalid.", "^([0-9a-zA-Z]([-.\\w]*[0-9a-zA-Z])?@([0-9a-zA-Z][-\\w]*[0-9a-zA-Z]\\.)+[a-zA-Z]{2,})$");

        #endregion

        #region Constructor

        /// <summary>
        /// Initializes a new instance of the <see cref="EmailDefaultsViewModel"/> class.
        /// </summary>
        public EmailDefaultsViewModel()
        {
            // The wrapper is created here, replacing the null field initializer, because
            // CanExecuteOKCommand and the SelectedMessage setter dereference SendersEmail and
            // would throw while it is null; it receives this view model and the SendersEmail
            // change args.
            _sendersEmail = new DataWrapper<string>(this, _sendersEmailChangeArgs);

            #region Commands

            #region CancelCommand

            // Cancel is always enabled, so the pop-up can be dismissed even while the form is
            // invalid.
            CancelCommand = new SimpleCommand<Object, Object>(
                x => CanExecuteCancelCommand, x => ExecuteCancelCommand());

            #endregion

            #region OKCommand

            // Whether OK is enabled comes from CanExecuteOKCommand, which depends on both
            // SelectedMessage and the sender wrapper.
            OKCommand = new SimpleCommand<Object, Object>
                (x => CanExecuteOKCommand, x => ExecuteOKCommand());

            #endregion

            #endregion

            //Add validation rules
            _sendersEmail.AddRule(emailValidRule);
        }

        #endregion

        #region Properties

        #region CanExecute

        #region CanExecuteOKCommand

        /// <summary>
        /// Returns true if OKCommand can be executed
        /// </summary>
        private bool CanExecuteOKCommand
        {
            get
            {	
                // All three must hold: a message is loaded, an address has been entered, and that
                // address passes the regex rule. A link type with no stored message sets DataValue
                // to null, so in that case OK stays disabled until a valid address is typed.
                return (SelectedMessage != null && 
                    SendersEmail.DataValue != null && 
                    SendersEmail.IsValid);
            }
        }

        #endregion

        #region CanExecuteCancelCommand

        /// <summary>
        /// Returns true if CancelCommand can be executed
        /// </summary>
        private bool CanExecuteCancelCommand
        {
            get { return true; }
        }

        #endregion

        #endregion

        #region Commands

        #region OKCommand

        /// <summary>
        /// Ok command
        /// </summary>
        public SimpleCommand<Object, Object> OKCommand { get; private set; }

        #endregion

        #region CancelCommand

        /// <summary>
        /// Cancel command
        /// </summary>
        public SimpleCommand<Object, Object> CancelCommand { get; private set; }

        #endregion

        #endregion

        #region EmailLinkType

        private CommonUtilities.EmailLinkTypes _emailLinkType;

		/// <summary>
		/// Gets or sets the email link type.
		/// </summary>
		/// <value>The email link type.</value>
		public CommonUtilities.EmailLinkTypes EmailLinkType
		{
			get { return this._emailLinkType; }
			set
			{
				if (this._emailLinkType == value)
				{
					return;
				}
				this._emailLinkType = value;

				// Changing the type always replaces the selected message, and the lookup result
				// goes through the SelectedMessage setter so the checkbox and address properties
				// are refreshed from it.
				SelectedMessage = CurrentClientHelper.ClientCommon.GetEmailMessage(this._emailLinkType);

				// When nothing is stored for this type, a new message is built for it:
				// DocumentType holds the enum's integer value, the sender address is empty, and
				// the wrapper is cleared so the previous type's address does not stay on screen.
				if (SelectedMessage == null)
				{
					SelectedMessage = new DOEmailMessage();
					SelectedMessage.DocumentType = (int)this._emailLinkType;
					SelectedMessage.SendersEmail = String.Empty;
					this.SendersEmail.DataValue = null;
				}
			}
		}

		#endregion

		#region SelectedMessage

		private DOEmailMessage _selectedMessage;

		/// <summary>
		/// Gets or sets the selected message.
		/// </summary>
		/// <value>The selected message.</value>
		public DOEmailMessage SelectedMessage
		{
			get { return this._selectedMessage; }
			set
			{
				if (this._selectedMessage == value)
				{
					return;
				}
				this._selectedMessage = value;


				// A null message leaves the checkbox and address properties at their previous
				// values.
				if ((_selectedMessage != null))
				{
					// The checkbox setters write their value back into SelectedMessage, which by
					// now is already the new message, so the write-back lands on the same object
					// the value was read from.
					this.IsBccChecked = this._selectedMessage.IsSendBCC;
					this.IsSendToContactChecked = this._selectedMessage.IsUserDefaultEmail;

					// A null stored address leaves the wrapper untouched; an empty string is
					// copied through.
					if (this._selectedMessage.SendersEmail != null)
					{
						this.SendersEmail.DataValue = this._selectedMessage.SendersEmail;
					}
				}
			}
		}

        #endregion

        #region SendersEmail
        /// <summary>
        /// Sender defined email
        /// </summary> 
        private static readonly System.ComponentModel.PropertyChangedEventArgs _sendersEmailChangeArgs = ObservableHelper.CreateArgs<EmailDefaultsViewModel>(x => x.SendersEmail);
        /// <summary>
        /// Nothing in this class assigns SendersEmail after the constructor, so the wrapper built
        /// there stays for the life of the view model and only its DataValue changes.
        /// </summary>
        private DataWrapper<string> _sendersEmail = null;
        public DataWrapper<string> SendersEmail
        {
            get { return this._sendersEmail; }
            private set
            {
                if (this._sendersEmail == value)
                {
                    return;
                }
                this._sendersEmail = value;
                this.NotifyPropertyChanged(_sendersEmailChangeArgs);
            }
        }
        #endregion

        #region IsBccChecked

        private bool _isBccChecked;
        public static readonly System.ComponentModel.PropertyChangedEventArgs _isBccCheckedEventArgs = Infusion.DataObjects.Helpers.InfObservableHelper.CreateArgs<EmailDefaultsViewModel>(x => x.IsBccChecked);

        public virtual bool IsBccChecked
        {
            get { return this._isBccChecked; }
            set
            {
                if (this._isBccChecked == value)
                {
                    return;
                }
                this._isBccChecked = value;

                // Keeps the message's IsSendBCC in step with the checkbox; with no message loaded
                // only the local field changes.
                if (SelectedMessage != null)
                {
                    SelectedMessage.IsSendBCC = this._isBccChecked;
                }

                this.NotifyPropertyChanged(_isBccCheckedEventArgs);
            }
        }

        #endregion

        #region IsSendBCCEnabled

        /// <summary>
        /// This property and the other Enabled, Label and Visible properties below only store a
        /// value and raise change notice; nothing in this class sets or reads them.
        /// </summary>
        public static readonly System.ComponentModel.PropertyChangedEventArgs _isSendBCCEnabledEventArgs = Infusion.DataObjects.Helpers.InfObservableHelper.CreateArgs<EmailDefaultsViewModel>(x => x.IsSendBCCEnabled);

        bool _isSendBCCEnabled;

        /// <summary>
        /// Gets or sets a value indicating whether the send BCC option is enabled.
        /// </summary>
        /// <value>
        /// <c>true</c> if the send BCC option is enabled; otherwise, <c>false</c>.
        /// </value>
        public virtual bool IsSendBCCEnabled
        {
            get { return this._isSendBCCEnabled; }
            set
            {
                if (this._isSendBCCEnabled == value)
                {
                    return;
                }
                this._isSendBCCEnabled = value;
                this.NotifyPropertyChanged(_isSendBCCEnabledEventArgs);
            }
        }

        #endregion

        #region SendBCCLabel

        public static readonly System.ComponentModel.PropertyChangedEventArgs _sendBCCLabelEventArgs = Infusion.DataObjects.Helpers.InfObservableHelper.CreateArgs<EmailDefaultsViewModel>(x => x.SendBCCLabel);

        string _sendBCCLabel;

        /// <summary>
        /// Gets or sets the label of the send BCC option.
        /// </summary>
        /// <value>
        /// The label of the send BCC option.
        /// </value>
        public virtual string SendBCCLabel
        {
            get { return this._sendBCCLabel; }
            set
            {
                if (this._sendBCCLabel == value)
                {
                    return;
                }
                this._sendBCCLabel = value;
                this.NotifyPropertyChanged(_sendBCCLabelEventArgs);
            }
        }

        #endregion

        #region NoteLabel

        public static readonly System.ComponentModel.PropertyChangedEventArgs _noteLabelEventArgs = Infusion.DataObjects.Helpers.InfObservableHelper.CreateArgs<EmailDefaultsViewModel>(x => x.NoteLabel);

        string _noteLabel;

        /// <summary>
        /// Gets or sets the note label.
        /// </summary>
        /// <value>
        /// The note label.
        /// </value>
        public virtual string NoteLabel
        {
            get { return this._noteLabel; }
            set
            {
                if (this._noteLabel == value)
                {
                    return;
                }
                this._noteLabel = value;
                this.NotifyPropertyChanged(_noteLabelEventArgs);
            }
        }

        #endregion

        #region IsSendToContactChecked

        private bool _isSendToContactChecked;
        public static readonly System.ComponentModel.PropertyChangedEventArgs _isSendToContactCheckedEventArgs = Infusion.DataObjects.Helpers.InfObservableHelper.CreateArgs<EmailDefaultsViewModel>(x => x.IsSendToContactChecked);

        public virtual bool IsSendToContactChecked
        {
            get { return this._isSendToContactChecked; }
            set
            {
                if (this._isSendToContactChecked == value)
                {
                    return;
                }
                this._isSendToContactChecked = value;

                // Same write-back as IsBccChecked, here into the message's IsUserDefaultEmail.
                if (SelectedMessage != null)
                {
                    SelectedMessage.IsUserDefaultEmail = this._isSendToContactChecked;
                }

                this.NotifyPropertyChanged(_isSendToContactCheckedEventArgs);
            }
        }

        #endregion

        #region IsSendToContactEnabled

        public static readonly System.ComponentModel.PropertyChangedEventArgs _isSendToContactEnabledEventArgs = Infusion.DataObjects.Helpers.InfObservableHelper.CreateArgs<EmailDefaultsViewModel>(x => x.IsSendToContactEnabled);

        bool _isSendToContactEnabled;

        /// <summary>
        /// Gets or sets a value indicating whether the send to contact option is enabled.
        /// </summary>
        /// <value>
        /// <c>true</c> if the send to contact option is enabled; otherwise, <c>false</c>.
        /// </value>
        public virtual bool IsSendToContactEnabled
        {
            get { return this._isSendToContactEnabled; }
            set
            {
                if (this._isSendToContactEnabled == value)
                {
                    return;
                }
                this._isSendToContactEnabled = value;
                this.NotifyPropertyChanged(_isSendToContactEnabledEventArgs);
            }
        }

        #endregion

        #region SendToContactLabel

        public static readonly System.ComponentModel.PropertyChangedEventArgs _sendToContactLabelEventArgs = Infusion.DataObjects.Helpers.InfObservableHelper.CreateArgs<EmailDefaultsViewModel>(x => x.SendToContactLabel);

        string _sendToContactLabel;

        /// <summary>
        /// Gets or sets the label of the send to contact option.
        /// </summary>
        /// <value>
        /// The label of the send to contact option.
        /// </value>
        public virtual string SendToContactLabel
        {
            get { return this._sendToContactLabel; }
            set
            {
                if (this._sendToContactLabel == value)
                {
                    return;
                }
                this._sendToContactLabel = value;
                this.NotifyPropertyChanged(_sendToContactLabelEventArgs);
            }
        }

        #endregion

        #region NoteLabelVisible

        public static readonly System.ComponentModel.PropertyChangedEventArgs _noteLabelVisibleEventArgs = Infusion.DataObjects.Helpers.InfObservableHelper.CreateArgs<EmailDefaultsViewModel>(x => x.NoteLabelVisible);

        bool _noteLabelVisible;

        /// <summary>
        /// Gets or sets a value indicating whether the note label is visible.
        /// </summary>
        /// <value>
        /// <c>true</c> if the note label is visible; otherwise, <c>false</c>.
        /// </value>
        public virtual bool NoteLabelVisible
        {
            get { return this._noteLabelVisible; }
            set
            {
                if (this._noteLabelVisible == value)
                {
                    return;
                }
                this._noteLabelVisible = value;
                this.NotifyPropertyChanged(_noteLabelVisibleEventArgs);
            }
        }

        #endregion

        #endregion

        #region Command Methods

        #region OKCommand

        /// <summary>
        /// Executes the command to close pop-up window.
        /// </summary>
        private void ExecuteOKCommand()
        {
            try
            {
                // OK closes with true, and nothing is saved here; persisting the edits happens
                // only through SaveMessage.
                base.CloseActivePopUpCommand.Execute(true);
            }
            catch (Exception ex)
            {
                // The failure first goes through the GlobalException type check, then its message
                // is shown to the user and it is logged under application logic errors.
                ExceptionHelper.CheckExceptionType(ex, typeof(GlobalException));
                _messageBoxService.ShowError(ex.Message);
                CurrentClientHelper.ClientAudit.LogException(ex, EventCategory.ApplicationLogicErrors);
            }
        }

        #endregion

        #region CancelCommand

        /// <summary>
        /// Executes the command to close pop-up window.
        /// </summary>
        private void ExecuteCancelCommand()
        {
            try
            {
                // Cancel closes with false. Checkbox changes have already been written into
                // SelectedMessage, but nothing is persisted unless SaveMessage is called.
                base.CloseActivePopUpCommand.Execute(false);
            }
            catch (Exception ex)
            {
                ExceptionHelper.CheckExceptionType(ex, typeof(GlobalException));
                _messageBoxService.ShowError(ex.Message);
                CurrentClientHelper.ClientAudit.LogException(ex, EventCategory.ApplicationLogicErrors);
            }
        }

        #endregion

        #endregion

        #region Helper Methods

        /// <summary>
        /// Saves email message instance.
        /// </summary>
        public void SaveMessage()
        {
            // With no message loaded nothing is saved. Otherwise the wrapper's address is copied
            // into the message first, because until now the address lives only in the wrapper, and
            // then the message with its flags is handed to SaveEmailMessage. The copied value is
            // null if the wrapper was cleared for a type with no stored message.
            if (SelectedMessage != null)
            {
                SelectedMessage.SendersEmail = SendersEmail.DataValue;

                CurrentClientHelper.ClientCommon.SaveEmailMessage(SelectedMessage);
            }
        }

        #endregion
    }
}
