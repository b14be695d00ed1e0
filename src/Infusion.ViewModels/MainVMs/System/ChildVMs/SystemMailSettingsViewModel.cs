/*
 * Backs the email settings screen. Most properties read and write straight through to
 * CurrentApplicationSettingContext and raise change notifications, so the view edits that shared
 * settings object in place. Three port flags map the port to 0, 465 or a user-entered value.
 * Turning off the email queue turns off auto-send, and that clears seven per-document-type
 * auto-send flags, each of which also rewrites the IsAutoSend flag of matching queued emails.
 * Picking an email link type opens a modal defaults dialog for that type. Queued emails load after
 * construction through a background task queued on the dispatcher; until then Emails is null and
 * auto-send changes touch only the settings.
 */
#region Using Directives
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using Cinch;
using System.Windows;
using Infusion.DataObjects;
using System.Collections.ObjectModel;
using Infusion.DataObjects.Helpers;
using Infusion.BFProxy;
using Infusion.CommonUtilities;
using Infusion.CommonUtilities.Helpers;
using System.Windows.Threading;
using Infusion.BusinessUtilities;
using Infusion.CommonUtilities.Exceptions;
#endregion

namespace Infusion.ViewModels.MainVMs.System.ChildVMs
{
    public class SystemMailSettingsViewModel : InfViewModelBase
    {
        #region Private Variables
        /// <summary>
        /// Set only while the constructor fills EmailLinkCollection. That setter selects the first
        /// item, and this flag stops that selection from opening the defaults dialog before the
        /// screen is shown.
        /// </summary>
        private bool _isLoading;
        /// <summary>
        /// Built once by SetUpGetEmailsBackgroundWorker. Its input and output types are both
        /// AddRangeObservableCollection&lt;DOEmail&gt;, and its completion step fills Emails.
        /// LazyFetchEmails expects this field to be set before it queues the task.
        /// </summary>
        BackgroundTaskManager<AddRangeObservableCollection<DOEmail>, AddRangeObservableCollection<DOEmail>> _getEmailsBgWorker;
        /// <summary>
        /// Captured on the first LazyFetchEmails call, so later fetches are posted to the
        /// dispatcher of the thread that first asked.
        /// </summary>
        Dispatcher _currentDispatcher;
        #endregion

        #region Constructor
        /// <summary>
        /// The order matters: port flags are derived from the stored port, the lookup list is
        /// filled with dialogs suppressed, and only then is the background fetch of queued emails
        /// built and queued.
        /// </summary>
        public SystemMailSettingsViewModel()
        {
            DisplayName = "Email Settings";

            // The command is enabled only while an email type is selected. Its execute action does
            // no work here; the dialog is opened by the SelectedEmailType setter instead.
            EmailDefaultsCommand = new SimpleCommand<object, object>(x => CanExecuteEmailDefaultsCommand, x => ExecuteEmailDefaultsCommand());
           
            // Picks exactly one port mode from the stored value. For example, 0 gives
            // IsDefaultPort, 465 gives IsSSLPort, and 587 gives IsCustomPort. The first two
            // setters write the same port value back, so the stored setting does not change.
            if (CurrentApplicationSettingContext.Email_OutgoingMailPort == 0)
                IsDefaultPort = true;
            else if (CurrentApplicationSettingContext.Email_OutgoingMailPort == 465)
                IsSSLPort = true;
            else
                IsCustomPort = true;

            //The items in combind box
            _isLoading = true;
            // Lookup rows whose Member is 0 are left out, so they never appear as choices and
            // never reach the switch in EditEmailDefaults.
            EmailLinkCollection = new ObservableCollection<DOLookupInternal>(CurrentClientHelper.ClientLookup.GetLookupInternals(LookupInternal.Email_Link_Types).Where(x => x.Member != 0));
            _isLoading = false;

            // The worker must exist before LazyFetchEmails queues a call to RunBackgroundTask on
            // it.
            SetUpGetEmailsBackgroundWorker();
            LazyFetchEmails();
        }
        #endregion

        #region Commands

        #region EmailDefaultsCommand
        /// <summary>
        /// Reads SelectedEmailType each time it is asked, so the result follows the current
        /// selection.
        /// </summary>
        private bool CanExecuteEmailDefaultsCommand
        {
            get { return SelectedEmailType != null; }
        }
        public SimpleCommand<object, object> EmailDefaultsCommand { get; private set; }

        private void ExecuteEmailDefaultsCommand()
        {
            
        }
        #endregion

        #endregion 

        #region EmailOutgoingMailHost
        public String EmailOutgoingMailHost
        {
            get { return CurrentApplicationSettingContext.Email_OutgoingMailHost; }
            set
            {
                CurrentApplicationSettingContext.Email_OutgoingMailHost = value;
                NotifyPropertyChanged(_emailOutgoingMailHostEventArgs);
            }
        }
        /// <summary>
        /// Each property's PropertyChangedEventArgs is built once per type from a lambda naming the
        /// property, and the same instance is reused on every notification.
        /// </summary>
        public static readonly PropertyChangedEventArgs _emailOutgoingMailHostEventArgs = ObservableHelper.CreateArgs<SystemMailSettingsViewModel>(x => x.EmailOutgoingMailHost); 
        #endregion

        #region EmailOutgoingMailPort
        public int EmailOutgoingMailPort
        {
            get { return CurrentApplicationSettingContext.Email_OutgoingMailPort; }
            set
            {
                CurrentApplicationSettingContext.Email_OutgoingMailPort =  value ;
                NotifyPropertyChanged(_emailOutgoingMailPortEventArgs);
            }
        }

        /// <summary>
        /// Only setting this to true changes the port, forcing it to 0. Setting it to false does
        /// not clear the other two flags; the view's grouping is what keeps the three modes
        /// mutually exclusive.
        /// </summary>
        public bool IsDefaultPort
        {
            get { return _isDefaultPort; }
            set { 
                _isDefaultPort = value;
                if (_isDefaultPort)
                    EmailOutgoingMailPort = 0;
                NotifyPropertyChanged(_isDefaultPortEventArgs);
            }
        }
        bool _isDefaultPort;
        public static readonly PropertyChangedEventArgs _isDefaultPortEventArgs = ObservableHelper.CreateArgs<SystemMailSettingsViewModel>(x => x.IsDefaultPort); 

        /// <summary>
        /// Setting this to true stores 465 as the outgoing port. Setting it to false leaves the
        /// port as it was.
        /// </summary>
        public bool IsSSLPort
        {
            get { return _isSSLPort; }
            set { 
                _isSSLPort = value;
                if (_isSSLPort)
                    EmailOutgoingMailPort = 465;
                NotifyPropertyChanged(_isSSLPortEventArgs);
            }
        }
        bool _isSSLPort;
        public static readonly PropertyChangedEventArgs _isSSLPortEventArgs = ObservableHelper.CreateArgs<SystemMailSettingsViewModel>(x => x.IsSSLPort); 


        /// <summary>
        /// Setting this does not change the port. The user-entered value reaches the settings
        /// through EmailOutgoingMailPort.
        /// </summary>
        public bool IsCustomPort
        {
            get { return _isCustomPort; }
            set { 
                _isCustomPort = value;
                NotifyPropertyChanged(_isCustomPortEventArgs);
            }
        }
        bool _isCustomPort;
        public static readonly PropertyChangedEventArgs _isCustomPortEventArgs = ObservableHelper.CreateArgs<SystemMailSettingsViewModel>(x => x.IsCustomPort); 





        public static readonly PropertyChangedEventArgs _emailOutgoingMailPortEventArgs = ObservableHelper.CreateArgs<SystemMailSettingsViewModel>(x => x.EmailOutgoingMailPort); 
        #endregion

        #region EmailOutgoingMailHostUsername
        public String EmailOutgoingMailHostUsername
        {
            // Reading this has a side effect: a non-blank stored username sets IsLoginRequired to
            // true, which raises its own notification. A setting already saved with credentials
            // therefore shows login as required once the view binds it.
            get
            {
                if (!String.IsNullOrWhiteSpace(CurrentApplicationSettingContext.Email_OutgoingMailHostUsername))
                    IsLoginRequired = true;
                
                return CurrentApplicationSettingContext.Email_OutgoingMailHostUsername;
            }
            set
            {
                CurrentApplicationSettingContext.Email_OutgoingMailHostUsername = value;
                NotifyPropertyChanged(_emailOutgoingMailHostUsernameEventArgs);
            }
        }
        public static readonly PropertyChangedEventArgs _emailOutgoingMailHostUsernameEventArgs = ObservableHelper.CreateArgs<SystemMailSettingsViewModel>(x => x.EmailOutgoingMailHostUsername);
        #endregion

        #region EmailOutgoingMailHostPassword
        public String EmailOutgoingMailHostPassword
        {
            get
            {
                // Same side effect as the username getter: a non-blank stored password turns
                // IsLoginRequired on.
                if (!String.IsNullOrWhiteSpace(CurrentApplicationSettingContext.Email_OutgoingMailHostPassword))
                    IsLoginRequired = true;
                
                return CurrentApplicationSettingContext.Email_OutgoingMailHostPassword;
            }
            set
            {
                CurrentApplicationSettingContext.Email_OutgoingMailHostPassword = value;
                NotifyPropertyChanged(_emailOutgoingMailHostPasswordEventArgs);

            }
        }
        public static readonly PropertyChangedEventArgs _emailOutgoingMailHostPasswordEventArgs = ObservableHelper.CreateArgs<SystemMailSettingsViewModel>(x => x.EmailOutgoingMailHostPassword);
        #endregion

        #region IsLoginRequired
        /// <summary>
        /// Turning login off wipes both stored credentials to empty strings through their setters,
        /// so the two text boxes clear as well. Because the getters only switch the flag on for
        /// non-blank values, clearing does not switch it straight back on.
        /// </summary>
        public bool IsLoginRequired
        {
            get { return _isLoginRequired; }
            set
            {
                _isLoginRequired = value;

                if (!_isLoginRequired)
                {
                    EmailOutgoingMailHostUsername = String.Empty;
                    EmailOutgoingMailHostPassword = String.Empty;
                }

                NotifyPropertyChanged(_isLoginRequiredEventArgs);
            }
        }
        bool _isLoginRequired;
        public static readonly PropertyChangedEventArgs _isLoginRequiredEventArgs = ObservableHelper.CreateArgs<SystemMailSettingsViewModel>(x => x.IsLoginRequired);
        #endregion


        #region EmailOutgoingMailFrom
        public String EmailOutgoingMailFrom
        {
            get { return CurrentApplicationSettingContext.Email_OutgoingMailFrom; }
            set
            {
                CurrentApplicationSettingContext.Email_OutgoingMailFrom =  value;
                NotifyPropertyChanged(_emailOutgoingMailFromEventArgs);
            } 
        }
        public static readonly PropertyChangedEventArgs _emailOutgoingMailFromEventArgs = ObservableHelper.CreateArgs<SystemMailSettingsViewModel>(x => x.EmailOutgoingMailFrom); 
        #endregion

        #region EmailOutgoingMailUseCreator
        public Boolean EmailOutgoingMailUseCreator
        {
            get { return CurrentApplicationSettingContext.Email_OutgoingMailUseCreator; }
            set
            {
                CurrentApplicationSettingContext.Email_OutgoingMailUseCreator = value;
                NotifyPropertyChanged(_emailOutgoingMailUseCreatorEventArgs);
            }
        }
        public static readonly PropertyChangedEventArgs _emailOutgoingMailUseCreatorEventArgs = ObservableHelper.CreateArgs<SystemMailSettingsViewModel>(x => x.EmailOutgoingMailUseCreator); 
        #endregion

        #region EmailOutgoingMailCC
        public String EmailOutgoingMailCC
        {
            get { return CurrentApplicationSettingContext.Email_OutgoingMailCC; }
            set
            {
                CurrentApplicationSettingContext.Email_OutgoingMailCC =  value;
                NotifyPropertyChanged(_emailOutgoingMailCCEventArgs);
            }
        }
        public static readonly PropertyChangedEventArgs _emailOutgoingMailCCEventArgs = ObservableHelper.CreateArgs<SystemMailSettingsViewModel>(x => x.EmailOutgoingMailCC); 
        #endregion

        #region EmailOutgoingMailBCC
        public String EmailOutgoingMailBCC
        {
            get { return CurrentApplicationSettingContext.Email_OutgoingMailBCC; }
            set
            {
                CurrentApplicationSettingContext.Email_OutgoingMailBCC = value;
                NotifyPropertyChanged(_emailOutgoingMailBCCEventArgs);
            }
        }
        public static readonly PropertyChangedEventArgs _emailOutgoingMailBCCEventArgs = ObservableHelper.CreateArgs<SystemMailSettingsViewModel>(x => x.EmailOutgoingMailBCC); 
        #endregion

        #region IsEmailQueueActive
        /// <summary>
        /// Auto-send depends on queueing. Switching the queue off forces IsEmailAutoSend to false,
        /// which then clears every per-type flag. Switching it on leaves auto-send unchanged.
        /// </summary>
        public Boolean IsEmailQueueActive
        {
            get { return CurrentApplicationSettingContext.Email_QueueEmails; }
            set
            {
                CurrentApplicationSettingContext.Email_QueueEmails = value;

                if (!value)
                    IsEmailAutoSend = value;

                NotifyPropertyChanged(isEmailQueueActiveEventArgs);
            }
        }
        public static readonly PropertyChangedEventArgs isEmailQueueActiveEventArgs = ObservableHelper.CreateArgs<SystemMailSettingsViewModel>(x => x.IsEmailQueueActive); 
        #endregion

        #region IsEmailAutoSend
        /// <summary>
        /// A false value is pushed into the seven per-type flags below, and each of their setters
        /// rewrites matching queued emails. The cascade runs even if the flags were already false.
        /// Receipts have no per-type flag here, so they are left alone. A true value leaves the
        /// per-type flags unchanged.
        /// </summary>
        public Boolean IsEmailAutoSend
        {
            get { return CurrentApplicationSettingContext.Email_AutoSend; }
            set
            {
                CurrentApplicationSettingContext.Email_AutoSend = value;

                if (!value)
                {
                    IsInvoiceAutoSendChecked = value;
                    IsQuoteAutoSendChecked = value;
                    IsStatementAutoSendChecked = value;
                    IsPackingSlipAutoSendChecked = value;
                    IsPuchaseOrderAutoSendChecked = value;
                    IsRemittanceAdviceAutoSendChecked = value;
                    IsLettersAutoSendChecked = value;
                }

                NotifyPropertyChanged(isEmailAutoSendEventArgs);
            }
        }
        public static readonly PropertyChangedEventArgs isEmailAutoSendEventArgs = ObservableHelper.CreateArgs<SystemMailSettingsViewModel>(x => x.IsEmailAutoSend); 
        #endregion

        #region EmailLinkCollection
        /// <summary>
        /// Assigning a new non-null collection selects its first item, or null if it is empty.
        /// Because of this, the constructor wraps the assignment in _isLoading.
        /// </summary>
        public ObservableCollection<DOLookupInternal> EmailLinkCollection
        {
            get { return _emailLinkCollection; }
            set
            {
                // Reassigning the same instance does nothing, so the selection is not reset to the
                // first item.
                if (_emailLinkCollection == value)
                    return;
                _emailLinkCollection = value;
                if (_emailLinkCollection != null)
                    SelectedEmailType = _emailLinkCollection.FirstOrDefault();
                NotifyPropertyChanged(_emailLinkCollectionEventArgs);
            }
        }
        private ObservableCollection<DOLookupInternal> _emailLinkCollection;
        public static readonly PropertyChangedEventArgs _emailLinkCollectionEventArgs = InfObservableHelper.CreateArgs<SystemMailSettingsViewModel>(x => x.EmailLinkCollection);
        #endregion

        #region SelectedEmailType
        /// <summary>
        /// Selecting a different type while not loading immediately opens the modal defaults dialog
        /// for it. Selecting the item that is already selected is ignored, so it does not reopen
        /// the dialog.
        /// </summary>
        public DOLookupInternal SelectedEmailType
        {
            get { return _selectedEmailType; }
            set
            {
                if (_selectedEmailType == value)
                    return;
                _selectedEmailType = value;
                NotifyPropertyChanged(_selectedEmailTypeEventArgs);
                // The notification is raised before the dialog opens, so bound views show the new
                // selection behind the modal window.
                if (!_isLoading)
                    EditEmailDefaults();
            }
        }

        private DOLookupInternal _selectedEmailType; 

        public static readonly PropertyChangedEventArgs _selectedEmailTypeEventArgs = InfObservableHelper.CreateArgs<SystemMailSettingsViewModel>(x => x.SelectedEmailType);
        #endregion

        #region IsInvoiceAutoSendChecked
        /// <summary>
        /// Property to enable or disable business rule to automatically send invoice out as email
        /// </summary>
        public virtual bool IsInvoiceAutoSendChecked
        {
            get
            {
                return CurrentApplicationSettingContext.Email_InvoiceAutoSendEnabled;
            }
            // The stored setting is updated first, and then queued invoice emails are marked to
            // match. When Emails has not loaded yet, only the setting changes. The other per-type
            // setters below follow the same order, each with its own link type.
            set
            {
                CurrentApplicationSettingContext.Email_InvoiceAutoSendEnabled = value;
                SetAutoSendTypes(EmailLinkTypes.INVOICE, value);

                NotifyPropertyChanged(isInvoiceAutoSendCheckedEventArgs);

            }
        }
        public static readonly PropertyChangedEventArgs isInvoiceAutoSendCheckedEventArgs = InfObservableHelper.CreateArgs<SystemMailSettingsViewModel>(x => x.IsInvoiceAutoSendChecked);
        #endregion

        #region IsQuoteAutoSendChecked
        /// <summary>
        /// Property to enable or disable business rule to automatically send Quote out as email
        /// </summary>
        public virtual bool IsQuoteAutoSendChecked
        {
            get
            {
                return CurrentApplicationSettingContext.Email_QuoteAutoSendEnabled;
            }
            set
            {
                CurrentApplicationSettingContext.Email_QuoteAutoSendEnabled = value;
                SetAutoSendTypes(EmailLinkTypes.QUOTE, value);

                NotifyPropertyChanged(isQuoteAutoSendCheckedEventArgs);

            }
        }
        public static readonly PropertyChangedEventArgs isQuoteAutoSendCheckedEventArgs = InfObservableHelper.CreateArgs<SystemMailSettingsViewModel>(x => x.IsQuoteAutoSendChecked);
        #endregion

        #region IsStatementAutoSendChecked
        /// <summary>
        /// Property to enable or disable business rule to automatically send Statement out as email
        /// </summary>
        public virtual bool IsStatementAutoSendChecked
        {
            get
            {
                return CurrentApplicationSettingContext.Email_StatementAutoSendEnabled;
            }
            set
            {
                CurrentApplicationSettingContext.Email_StatementAutoSendEnabled = value;
                SetAutoSendTypes(EmailLinkTypes.ACCOUNT_STATEMENT, value);

                NotifyPropertyChanged(isStatementAutoSendCheckedEventArgs);

            }
        }
        public static readonly PropertyChangedEventArgs isStatementAutoSendCheckedEventArgs = InfObservableHelper.CreateArgs<SystemMailSettingsViewModel>(x => x.IsStatementAutoSendChecked);
        #endregion

        #region IsPackingSlipAutoSendChecked
        /// <summary>
        /// Property to enable or disable business rule to automatically send Packing Slip out as email
        /// </summary>
        public virtual bool IsPackingSlipAutoSendChecked
        {
            get
            {
                return CurrentApplicationSettingContext.Email_PackingSlipAutoSendEnabled;
            }
            set
            {
                CurrentApplicationSettingContext.Email_PackingSlipAutoSendEnabled = value;
                SetAutoSendTypes(EmailLinkTypes.PACKING_SLIP, value);

                NotifyPropertyChanged(isPackingSlipAutoSendCheckedEventArgs);

            }
        }
        public static readonly PropertyChangedEventArgs isPackingSlipAutoSendCheckedEventArgs = InfObservableHelper.CreateArgs<SystemMailSettingsViewModel>(x => x.IsPackingSlipAutoSendChecked);
        #endregion

        #region IsPuchaseOrderAutoSendChecked
        /// <summary>
        /// Property to enable or disable business rule to automatically send Purchase Order out as email
        /// </summary>
        public virtual bool IsPuchaseOrderAutoSendChecked
        {
            get
            {
                return CurrentApplicationSettingContext.Email_PuchaseOrderAutoSendEnabled;
            }
            set
            {
                CurrentApplicationSettingContext.Email_PuchaseOrderAutoSendEnabled = value;
                // Purchase orders are matched through EmailLinkTypes.PURCHASE_ORDER, even though
                // the setting and property names use a different spelling.
                SetAutoSendTypes(EmailLinkTypes.PURCHASE_ORDER, value);

                NotifyPropertyChanged(isPuchaseOrderAutoSendCheckedEventArgs);

            }
        }
        public static readonly PropertyChangedEventArgs isPuchaseOrderAutoSendCheckedEventArgs = InfObservableHelper.CreateArgs<SystemMailSettingsViewModel>(x => x.IsPuchaseOrderAutoSendChecked);
        #endregion

        #region IsRemittanceAdviceAutoSendChecked
        /// <summary>
        /// Property to enable or disable business rule to automatically send Remittance Advice out as email
        /// </summary>
        public virtual bool IsRemittanceAdviceAutoSendChecked
        {
            get
            {
                return CurrentApplicationSettingContext.Email_RemittanceAdviceAutoSendEnabled;
            }
            set
            {
                CurrentApplicationSettingContext.Email_RemittanceAdviceAutoSendEnabled = value;
                SetAutoSendTypes(EmailLinkTypes.REMITTANCE_ADVICE, value);

                NotifyPropertyChanged(isRemittanceAdviceAutoSendCheckedEventArgs);

            }
        }
        public static readonly PropertyChangedEventArgs isRemittanceAdviceAutoSendCheckedEventArgs = InfObservableHelper.CreateArgs<SystemMailSettingsViewModel>(x => x.IsRemittanceAdviceAutoSendChecked);
        #endregion

        #region IsLettersAutoSendChecked
        /// <summary>
        /// Property to enable or disable business rule to automatically send Letters out as email
        /// </summary>
        public virtual bool IsLettersAutoSendChecked
        {
            get
            {
                return CurrentApplicationSettingContext.Email_LettersAutoSendEnabled;
            }
            set
            {
                CurrentApplicationSettingContext.Email_LettersAutoSendEnabled = value;
                SetAutoSendTypes(EmailLinkTypes.LETTERS, value);

                NotifyPropertyChanged(isLettersAutoSendCheckedEventArgs);

            }
        }
        public static readonly PropertyChangedEventArgs isLettersAutoSendCheckedEventArgs = InfObservableHelper.CreateArgs<SystemMailSettingsViewModel>(x => x.IsLettersAutoSendChecked);
        #endregion

        #region IsBusy

        /// <summary>
        /// Property to set or get Busy Indicator
        /// </summary>
        public bool IsBusy
        {
            // The equality check stops duplicate notifications when the same value is set again.
            get { return _isBusy; }
            set
            {
                if (_isBusy == value)
                    return;
                _isBusy = value;
                NotifyPropertyChanged(_isBusyEventArgs);
            }
        }
        bool _isBusy;
        public static readonly PropertyChangedEventArgs _isBusyEventArgs = ObservableHelper.CreateArgs<SystemMailSettingsViewModel>(x => x.IsBusy);


        #endregion

        #region Emails
        /// <summary>
        /// Stays null until the background fetch completes. It is a plain List copied from the
        /// fetched collection, so adding or removing items does not notify the view; only replacing
        /// the whole list does.
        /// </summary>
        public List<DOEmail> Emails
        {
            get
            {
                return _emails;
            }
            set
            {
                if (_emails == value)
                    return;
                _emails = value;
                NotifyPropertyChanged(emailsEventArgs);
            }
        }
        private List<DOEmail> _emails;
        public static readonly PropertyChangedEventArgs emailsEventArgs = ObservableHelper.CreateArgs<SystemMailSettingsViewModel>(x => x.Emails);

        #endregion

        #region SetAutoSendTypes
        /// <summary>
        /// Loop through all queued emails of the specified type and set the AutoSend flag.
        /// </summary>
        /// <param name="include">The value to set the AutoSend flag to.</param>
        private void SetAutoSendTypes(EmailLinkTypes emailLinkType, Boolean include)
        {
            // Before the queued emails have loaded there is nothing to update, so only the stored
            // setting changes.
            if (Emails == null)
                return;

            // Emails are matched by comparing their integer DocumentType with the enum's numeric
            // value. For example, with INVOICE, only emails whose DocumentType equals
            // (int)EmailLinkTypes.INVOICE are changed. The flag is set to include on both
            // branches.
            foreach (var email in Emails.Where(x => x.DocumentType == (int)emailLinkType))
            {
                    if (include)
                        email.IsAutoSend = true;
                    else
                        email.IsAutoSend = false;
            }
        }
        #endregion

        #region Private Methods

        #region EditEmailDefaults
        /// <summary>
        /// Logic to decide which email default to show based on email link type
        /// </summary>
        private void EditEmailDefaults()
        {
            // This repeats the caller's _isLoading check, so any other caller added later is still
            // suppressed while the lookup list loads. It expects _selectedEmailType to be
            // non-null, because its Member is read directly.
            if (!_isLoading)
            {
                // A fresh defaults view model is created on every selection, so no state carries
                // over from the last type that was edited.
                var emailDefaultsVM = new EmailDefaultsViewModel();
                bool? result = false;

                #region Configure View
                // The lookup Member is compared with the integer values of EmailLinkTypes. Each
                // case sets the link type, title, labels and enabled options, then shows the
                // dialog and saves only when the dialog returns true.
                switch (_selectedEmailType.Member)
                {
                    case (int)EmailLinkTypes.INVOICE:
                        emailDefaultsVM.EmailLinkType = EmailLinkTypes.INVOICE;
                        emailDefaultsVM.DisplayName = "Invoices Email Defaults";
                        emailDefaultsVM.IsSendBCCEnabled = true;
                        emailDefaultsVM.SendBCCLabel = "Send BCC to Sales Rep";
                        emailDefaultsVM.NoteLabel = "Note: The invoice number will be appended. e.g (Invoice 12345)";
                        emailDefaultsVM.NoteLabelVisible = true;
                        emailDefaultsVM.IsSendToContactEnabled = true;
                        emailDefaultsVM.SendToContactLabel = "Send Email to the contact selected on the Invoice";
                       

                        // ShowDialog returns a nullable bool. Both null and false count as cancel,
                        // so SaveMessage runs only on an explicit true result.
                        result = _uiVisualizerService.ShowDialog("Common.GenericWindow", emailDefaultsVM);
                        if (result.HasValue && result.Value)
                        {
                            emailDefaultsVM.SaveMessage();
                        }
                       
                        break;
                    case (int)EmailLinkTypes.ACCOUNT_STATEMENT:
                        emailDefaultsVM.EmailLinkType = EmailLinkTypes.ACCOUNT_STATEMENT;
                        emailDefaultsVM.DisplayName = "Statements Email Defaults";
                        // For types whose BCC option is disabled, the checked state is also forced
                        // to false so that a stored true is not kept behind a disabled box. The
                        // same applies to send-to-contact. Types with the option enabled keep
                        // whatever checked state EmailDefaultsViewModel starts with.
                        emailDefaultsVM.IsSendBCCEnabled = false;
                        emailDefaultsVM.IsBccChecked = false;
                        emailDefaultsVM.SendBCCLabel = string.Empty;
                        emailDefaultsVM.NoteLabel = "Note: The account number will be appended. e.g (Account 12345)";
                        emailDefaultsVM.NoteLabelVisible = true;
                        emailDefaultsVM.IsSendToContactEnabled = false;
                        emailDefaultsVM.IsSendToContactChecked = false;
                        result = _uiVisualizerService.ShowDialog("Common.GenericWindow", emailDefaultsVM);
                        if (result.HasValue && result.Value)
                        {
                            emailDefaultsVM.SaveMessage();
                        }
                        break;
                    case (int)EmailLinkTypes.QUOTE:
                        emailDefaultsVM.EmailLinkType = EmailLinkTypes.QUOTE;
                        emailDefaultsVM.DisplayName = "Quotes Email Defaults";
                        emailDefaultsVM.IsSendBCCEnabled = true;
                        emailDefaultsVM.SendBCCLabel = "Send BCC to Sales Rep";
                        emailDefaultsVM.NoteLabel = "Note: The quote number will be appended. e.g (Quote 12345)";
                        emailDefaultsVM.NoteLabelVisible = true;
                        emailDefaultsVM.IsSendToContactEnabled = true;
                        emailDefaultsVM.SendToContactLabel = "Send Email to the contact selected on the Quote";

                        result = _uiVisualizerService.ShowDialog("Common.GenericWindow", emailDefaultsVM);
                        if (result.HasValue && result.Value)
                        {
                            emailDefaultsVM.SaveMessage();
                        }
                        break;
                    case (int)EmailLinkTypes.RECEIPT:
                        emailDefaultsVM.EmailLinkType = EmailLinkTypes.RECEIPT;
                        emailDefaultsVM.DisplayName = "Receipts Email Defaults";
                        emailDefaultsVM.IsSendBCCEnabled = false;
                        emailDefaultsVM.IsBccChecked = false;
                        emailDefaultsVM.SendBCCLabel = string.Empty;
                        emailDefaultsVM.NoteLabel = "Note: The account number will be appended. e.g (Account 12345)";
                        emailDefaultsVM.NoteLabelVisible = true;
                        emailDefaultsVM.IsSendToContactEnabled = false;
                        emailDefaultsVM.IsSendToContactChecked = false;

                        result = _uiVisualizerService.ShowDialog("Common.GenericWindow", emailDefaultsVM);
                        if (result.HasValue && result.Value)
                        {
                            emailDefaultsVM.SaveMessage();
                        }
                        break;
                    case (int)EmailLinkTypes.PACKING_SLIP:
                        emailDefaultsVM.EmailLinkType = EmailLinkTypes.PACKING_SLIP;
                        emailDefaultsVM.DisplayName = "Packing Slips Email Defaults";
                        emailDefaultsVM.IsSendBCCEnabled = true;
                        emailDefaultsVM.SendBCCLabel = "Send BCC to Sales Rep";
                        emailDefaultsVM.NoteLabel = string.Empty;
                        emailDefaultsVM.NoteLabelVisible = false;
                        emailDefaultsVM.IsSendToContactEnabled = true;
                        // Packing slips reuse the invoice wording for the send-to-contact label.
                        emailDefaultsVM.SendToContactLabel = "Send Email to the contact selected on the Invoice";


                        result = _uiVisualizerService.ShowDialog("Common.GenericWindow", emailDefaultsVM);
                        if (result.HasValue && result.Value)
                        {
                            emailDefaultsVM.SaveMessage();
                        }
                        break;
                    case (int)EmailLinkTypes.REMITTANCE_ADVICE:
                        emailDefaultsVM.EmailLinkType = EmailLinkTypes.REMITTANCE_ADVICE;
                        emailDefaultsVM.DisplayName = "Remittance Advice Email Defaults";
                        emailDefaultsVM.IsSendBCCEnabled = false;
                        emailDefaultsVM.IsBccChecked = false;
                        emailDefaultsVM.SendBCCLabel = string.Empty;
                        emailDefaultsVM.NoteLabel = string.Empty;
                        emailDefaultsVM.NoteLabelVisible = false;
                        emailDefaultsVM.IsSendToContactEnabled = false;
                        emailDefaultsVM.IsSendToContactChecked = false;

                        result = _uiVisualizerService.ShowDialog("Common.GenericWindow", emailDefaultsVM);
                        if (result.HasValue && result.Value)
                        {
                            emailDefaultsVM.SaveMessage();
                        }
                        break;
                    case (int)EmailLinkTypes.PURCHASE_ORDER:
                        emailDefaultsVM.EmailLinkType = EmailLinkTypes.PURCHASE_ORDER;
                        emailDefaultsVM.DisplayName = "Puchase Order Email Defaults";
                        emailDefaultsVM.IsSendBCCEnabled = true;
                        emailDefaultsVM.SendBCCLabel = "Send BCC to Orderer";
                        emailDefaultsVM.NoteLabel = string.Empty;
                        emailDefaultsVM.NoteLabelVisible = false;
                        emailDefaultsVM.IsSendToContactEnabled = true;
                        emailDefaultsVM.SendToContactLabel = "Use Orderer's Email Address";

                        result = _uiVisualizerService.ShowDialog("Common.GenericWindow", emailDefaultsVM);
                        if (result.HasValue && result.Value)
                        {
                            emailDefaultsVM.SaveMessage();
                        }
                        break;
                    case (int)EmailLinkTypes.LETTERS:
                        emailDefaultsVM.EmailLinkType = EmailLinkTypes.LETTERS;
                        emailDefaultsVM.DisplayName = "Letter Email Defaults";
                        // Letters disable BCC but do not set SendBCCLabel, so the label stays at
                        // whatever EmailDefaultsViewModel starts with.
                        emailDefaultsVM.IsSendBCCEnabled = false;
                        emailDefaultsVM.IsBccChecked = false;
                        emailDefaultsVM.NoteLabel = string.Empty;
                        emailDefaultsVM.NoteLabelVisible = false;
                        emailDefaultsVM.IsSendToContactEnabled = false;
                        emailDefaultsVM.IsSendToContactChecked = false;

                        result = _uiVisualizerService.ShowDialog("Common.GenericWindow", emailDefaultsVM);
                        if (result.HasValue && result.Value)
                        {
                            emailDefaultsVM.SaveMessage();
                        }
                        break;
                    // Any nonzero lookup Member outside these eight link types ends up here. The
                    // exception escapes the SelectedEmailType setter.
                    default:
                        throw new NotImplementedException("Selected email default type does not have a matching email link type");

                } 
                #endregion

            }
        }
        #endregion

        #region SetUpGetEmailsBackgroundWorker
        private void SetUpGetEmailsBackgroundWorker()
        {
            try
            {

                // The first delegate produces the result and the second consumes it. The try block
                // covers only building the manager, not running the task later.
                _getEmailsBgWorker = new BackgroundTaskManager<AddRangeObservableCollection<DOEmail>, AddRangeObservableCollection<DOEmail>>(

                    args =>
                    {
                        AddRangeObservableCollection<DOEmail> result = null;
                        // The fetched list is wrapped in a new AddRangeObservableCollection, which
                        // is the result type the manager expects.
                        List<DOEmail> emails = CurrentClientHelper.ClientCommon.GetQueuedEmails();
                        result = new AddRangeObservableCollection<DOEmail>(emails);
                        return result;
                    },

                    result =>
                    {
                        // Copying to a List and assigning Emails raises one change notification
                        // for the whole set. It also means later SetAutoSendTypes calls act on
                        // these DOEmail objects.
                        Emails = result.ToList();
                    }
                    );
            }
            catch (Exception e)
            {
                // The exception is checked through ExceptionHelper, logged under the UI category,
                // and shown in full as an error message. After this, _getEmailsBgWorker may still
                // be null.
                ExceptionHelper.CheckExceptionType(e, typeof(GlobalException));
                CurrentClientHelper.ClientAudit.LogException(e, Infusion.CommonUtilities.EventCategory.UI);
                _messageBoxService.ShowError(e.ToString());
            }
        }
        #endregion

        #region LazyFetchEmails
        private void LazyFetchEmails()
        {
            // IsBusy is set here and cleared a few lines down, so this guard covers only the
            // synchronous queuing step, not the background fetch itself.
            if (!IsBusy)
            {
                IsBusy = true;

                // Dispatcher.CurrentDispatcher returns the dispatcher of the thread making the
                // call. The first call, made from the constructor, fixes which thread later calls
                // post to.
                if (_currentDispatcher == null)
                    _currentDispatcher = Dispatcher.CurrentDispatcher;

                // BeginInvoke returns at once. ContextIdle priority delays starting the task until
                // the dispatcher has finished higher-priority work, so the constructor returns and
                // the view can render first.
                _currentDispatcher.BeginInvoke(new Action(() => _getEmailsBgWorker.RunBackgroundTask()),
                                  DispatcherPriority.ContextIdle, null);

                // This runs right after the task is queued, before the emails arrive, so IsBusy is
                // false again by the time the fetch starts.
                IsBusy = false;
            }
        }
        #endregion

        #endregion
        

    }
}
