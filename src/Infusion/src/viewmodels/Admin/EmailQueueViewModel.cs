/*
 * Backs an admin screen for the outgoing email queue. It loads the queued emails through a
 * background task and lets the user tag them. The user can then send, hold, delete, edit or purge
 * them through the client common service, after which the list is reloaded. Most commands share
 * one shape: a can-execute property, a try/catch wrapper that shows and logs errors, and a worker
 * method that returns true when something changed so the wrapper calls LazyFetchEmails. IsBusy,
 * SelectedEmail and QueuedEmails are the shared state that gates the commands, and each reload
 * restores the selection by matching EmailID.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Threading;
using System.ComponentModel;
using Cinch;
using Infusion.DataObjects;
using Infusion.CommonUtilities;
using Infusion.BFProxy;
using Infusion.CommonUtilities.Helpers;
using Infusion.CommonUtilities.Exceptions;
using Infusion.DataObjects.Reporting;


namespace Infusion.ViewModels
{
    /// <summary>
    /// Exposes one SimpleCommand per user action. Each command's can-execute delegate reads a
    /// private property, so its enabled state follows IsBusy, SelectedEmail, QueuedEmails or the
    /// SaveEnabled and DeleteEnabled flags.
    /// </summary>
    public class EmailQueueViewModel : InfViewModelBase
    {
        #region Data
        /// <summary>
        /// Holds two delegates: the first fetches the queue and the second receives the resulting
        /// collection. It is built once by SetUpGetEmailsBackgroundWorker and reused for every
        /// reload.
        /// </summary>
        private BackgroundTaskManager<AddRangeObservableCollection<DOEmail>, AddRangeObservableCollection<DOEmail>> _getEmailsBgWorker;
        /// <summary>
        /// Captured from the calling thread on the first LazyFetchEmails call and reused
        /// afterwards, so every later fetch is queued on that same dispatcher.
        /// </summary>
        private Dispatcher _currentDispatcher;
        private DOUser _user;
        /// <summary>
        /// Event-args instances are created once per property and passed to NotifyPropertyChanged,
        /// so raising a notification does not allocate new args each time.
        /// </summary>
        public static readonly PropertyChangedEventArgs userEventArgs = ObservableHelper.CreateArgs<EmailQueueViewModel>(x => x.User);
        public static readonly PropertyChangedEventArgs myFieldEventArgs = ObservableHelper.CreateArgs<EmailQueueViewModel>(x => x.QueuedEmails);
        /// <summary>
        /// Starts as an empty collection rather than null, so CanExecute(null) can read Count
        /// before the first fetch completes.
        /// </summary>
        private DispatcherNotifiedObservableCollection<DOEmail> _queuedEmails = new DispatcherNotifiedObservableCollection<DOEmail>();
        private bool _isBusy;
        public static readonly PropertyChangedEventArgs _isBusyEventArgs = ObservableHelper.CreateArgs<EmailQueueViewModel>(x => x.IsBusy);
        private DOEmail _selectedEmail;
        public static readonly PropertyChangedEventArgs _selectedEmailEventArgs = ObservableHelper.CreateArgs<EmailQueueViewModel>(x => x.SelectedEmail);
        /// <summary>
        /// SaveEnabled and DeleteEnabled directly gate SaveCommand and DeleteCommand; those
        /// commands reset the flag to false after a successful save or delete.
        /// </summary>
        private bool _saveEnabled;
        public static readonly PropertyChangedEventArgs _saveEnabledEventArgs = ObservableHelper.CreateArgs<EmailQueueViewModel>(x => x.SaveEnabled);
        private bool _deleteEnabled;
        public static readonly PropertyChangedEventArgs _deleteEnabledEventArgs = ObservableHelper.CreateArgs<EmailQueueViewModel>(x => x.DeleteEnabled);
        private bool _isReadOnly;
        public static readonly PropertyChangedEventArgs _isReadOnlyEventArgs = ObservableHelper.CreateArgs<EnterOpeningYearBalancesViewModel>(x => x.IsReadOnly);

        #endregion

        #region Constructor

        public EmailQueueViewModel()
        {
            DisplayName = "Queued Emails";

            // Each command pairs a can-execute property with an execute method; the parameter the
            // view passes is ignored in both.
            EmailCommand = new SimpleCommand<object, object>(x => CanExecuteEmailCommand, x => ExecuteEmailCommand());
            HoldCommand = new SimpleCommand<object, object>(x => CanExecuteHoldCommand, x => ExecuteHoldCommand());
            DeleteCommand = new SimpleCommand<object, object>(x => CanExecuteDeleteCommand, x => ExecuteDeleteCommand());
            SaveCommand = new SimpleCommand<object, object>(x => CanExecuteSaveCommand, x => ExecuteSaveCommand());
            CancelCommand = new SimpleCommand<object, object>(x => CanExecuteCancelCommand, x => ExecuteCancelCommand());
            EmailEditDetailCommand = new SimpleCommand<object, object>(x => CanExecuteEmailEditDetailCommand, x => ExecuteEmailEditDetailCommand());
            ViewAttachmentCommand = new SimpleCommand<object, object>(x => CanExecuteViewAttachmentCommand, x => ExecuteViewAttachmentCommand());
            PurgeSentEmailsCommand = new SimpleCommand<object, object>(x => CanExecutePurgeSentEmailsCommand, x => ExecutePurgeSentEmailsCommand());
            EmailAuditReportCommand = new SimpleCommand<object, object>(x => CanExecuteEmailAuditReportCommand, x => ExecuteEmailAuditReportCommand());
            TagAllCommand = new SimpleCommand<object, object>(x => CanExecuteTagAllCommand, x => ExecuteTagAllCommand());
            UnTagAllCommand = new SimpleCommand<object, object>(x => CanExecuteUnTagAllCommand, x => ExecuteUnTagAllCommand());

            // The worker must exist before the fetch that LazyFetchEmails queues actually runs,
            // because that queued action calls RunBackgroundTask on it.
            SetUpGetEmailsBackgroundWorker();
            LazyFetchEmails();
        }

        #endregion

        #region TagAllCommand

        /// <summary>
        /// Passes null, so the command is enabled when not busy and at least one email is queued,
        /// whatever the selection.
        /// </summary>
        private bool CanExecuteTagAllCommand
        {
            get
            {
                return CanExecute(null);
            }
        }
        public SimpleCommand<object, object> TagAllCommand { get; private set; }
        /// <summary>
        /// Sets IsTagged in memory only; nothing is saved here. SendEmails and DeleteEmails later
        /// act on whatever is tagged. Answering No to the prompt leaves every flag unchanged.
        /// </summary>
        private void ExecuteTagAllCommand()
        {
            try
            {
                CustomDialogResults result = _messageBoxService.ShowYesNo("Are you sure you wish to tag ALL the queued emails?",
                                          CustomDialogIcons.Question);
                if (result == CustomDialogResults.Yes)
                {
                    foreach (DOEmail Email in QueuedEmails)
                    {
                        Email.IsTagged = true;
                    }
                }
            }
            catch (Exception ex)
            {
                ExceptionHelper.CheckExceptionType(ex, typeof(GlobalException));
                _messageBoxService.ShowError(ex.Message);
                CurrentClientHelper.ClientAudit.LogException(ex,
                      EventCategory.BusinessLogic);
            }
        }
        #endregion


        #region UnTagAllCommand

        private bool CanExecuteUnTagAllCommand
        {
            get
            {
                return CanExecute(null);
            }
        }
        public SimpleCommand<object, object> UnTagAllCommand { get; private set; }
        /// <summary>
        /// Mirror of ExecuteTagAllCommand: after confirmation it clears IsTagged on every queued
        /// email, again without saving.
        /// </summary>
        private void ExecuteUnTagAllCommand()
        {
            try
            {
                CustomDialogResults result = _messageBoxService.ShowYesNo("Are you sure you wish to un tag ALL the queued emails?",
                                          CustomDialogIcons.Question);
                if (result == CustomDialogResults.Yes)
                {
                    foreach (DOEmail Email in QueuedEmails)
                    {
                        Email.IsTagged = false;
                    }
                }
            }
            catch (Exception ex)
            {
                ExceptionHelper.CheckExceptionType(ex, typeof(GlobalException));
                _messageBoxService.ShowError(ex.Message);
                CurrentClientHelper.ClientAudit.LogException(ex,
                      EventCategory.BusinessLogic);
            }
        }
        #endregion


        #region EmailAuditReportCommand

        private bool CanExecuteEmailAuditReportCommand
        {
            get
            {
                return CanExecute(null);
            }
        }
        public SimpleCommand<object, object> EmailAuditReportCommand { get; private set; }
        /// <summary>
        /// Same wrapper pattern as the other commands, but the error text is prefixed with the
        /// command name so the user can tell which action failed.
        /// </summary>
        private void ExecuteEmailAuditReportCommand()
        {
            try
            {
                EmailAuditReport();
            }
            catch (Exception ex)
            {
                ExceptionHelper.CheckExceptionType(ex, typeof(GlobalException));
                _messageBoxService.ShowError("EmailAuditReportCommand Error:"+ ex.Message);
                CurrentClientHelper.ClientAudit.LogException(ex,
                      EventCategory.BusinessLogic);
            }
        }

        /// <summary>
        /// Looks the audit report up by file name. A null result is treated as the report not being
        /// installed, so the user is told and nothing runs. Otherwise the report is marked as a cue
        /// report and previewed through a ReportParameterViewModel that is built only to execute
        /// its preview command.
        /// </summary>
        private void EmailAuditReport()
        {
            if (!IsBusy)
            {
                DOReport report = CurrentClientHelper.ClientCommon.GetReportByFileNameCached("Admin.EmailAuditTrail");

                if (report == null)
                {
                    _messageBoxService.ShowInformation("Audit Report cannot be run as it is not installed on your system.");
                    return;
                }

                report.ReportType = ReportType.CueReport;

                var vm = new ReportParameterViewModel
                {
                    CurrentReport = report
                };
                vm.PreviewReportCommand.Execute(true);
            }
        }

        #endregion


        #region PurgeSentEmailsCommand

        /// <summary>
        /// Depends only on IsBusy, so purging is available even when the queue list is empty.
        /// </summary>
        private bool CanExecutePurgeSentEmailsCommand
        {
            get { return IsBusy == false; }
        }

        /// <summary>
        /// Gets the PurgeSentEmails command.
        /// </summary>
        /// <value>The PurgeSentEmails command.</value>
        public SimpleCommand<object, object> PurgeSentEmailsCommand { get; private set; }

        private void ExecutePurgeSentEmailsCommand()
        {
            try
            {
                PurgeSentEmails();
            }
            catch (Exception ex)
            {
                ExceptionHelper.CheckExceptionType(ex, typeof(GlobalException));
                _messageBoxService.ShowError("PurgeSentEmailsCommand Error:" + ex.Message);
                CurrentClientHelper.ClientAudit.LogException(ex,
                      EventCategory.BusinessLogic);
            }
        }

        /// <summary>
        /// Two confirmations are needed: the date dialog must return true and the yes/no prompt
        /// must be answered Yes. Only the date part of BeforeDate is sent, so a value with a 14:30
        /// time is passed as that same day at midnight. The service returns how many emails it
        /// removed, and that count is shown. The list is not reloaded afterwards.
        /// </summary>
        private void PurgeSentEmails()
        {
            if (!IsBusy)
            {
                var vm = new EmailPurgeDateViewModel();
                vm.DisplayName = "Delete emails sent before";

                bool? userResponse = _uiVisualizerService.ShowDialog("Common.GenericWindow", vm);

                if (userResponse.HasValue && userResponse.Value == true)
                {
                    if (_messageBoxService.ShowYesNo(string.Format("Are you sure you want to delete ALL emails sent pre {0}?", vm.BeforeDate.ToShortDateString()), CustomDialogIcons.Question) == CustomDialogResults.Yes)
                    {
                        int rAmount = CurrentClientHelper.ClientCommon.PurgeSentEmails(vm.BeforeDate.Date);
                        _messageBoxService.ShowInformation(string.Format("{0} sent emails have been deleted.", rAmount));
                    }
                }
            }
        }

        #endregion


        #region ViewAttachmentCommand

        /// <summary>
        /// Requires a selection and, through CanExecute(null), a queue that is not busy and holds
        /// at least one email.
        /// </summary>
        private bool CanExecuteViewAttachmentCommand
        {
            get
            {
                return SelectedEmail != null
                    && CanExecute(null);
            }
        }

        /// <summary>
        /// Gets the ViewAttachment command.
        /// </summary>
        /// <value>The ViewAttachment command.</value>
        public SimpleCommand<object, object> ViewAttachmentCommand { get; private set; }

        private void ExecuteViewAttachmentCommand()
        {
            try
            {
                ViewAttachment();
            }
            catch (Exception ex)
            {
                ExceptionHelper.CheckExceptionType(ex, typeof(GlobalException));
                _messageBoxService.ShowError("ViewAttachmentCommand Error:" + ex.Message);
                CurrentClientHelper.ClientAudit.LogException(ex,
                      EventCategory.BusinessLogic);
            }
        }

        /// <summary>
        /// Previews the attachment of the selected Email
        /// </summary>
        /// <returns></returns>
        private bool ViewAttachment()
        {
            bool returnValue = false;

            if (!IsBusy
                && SelectedEmail != null)
            {
                // A DocAuditNumber of 0 means the email has no attachment. Otherwise the
                // attachment is rendered on demand as the customer tax invoice report, filtered by
                // an integer AuditNumber parameter. For example, audit number 1234 previews the
                // invoice for document 1234.
                if (SelectedEmail.DocAuditNumber != 0)
                {
                    DOReport availableReport = CurrentClientHelper.ClientCommon.GetReportByFileNameCached("Customer.TaxInvoice");
                    availableReport.ReportType = ReportType.CustomerTaxInvoice;

                    DOReportParameter availableParameter = CurrentClientHelper.ClientCommon.CreateReportParameter();
                    availableParameter.ReportID = availableReport.ReportID;
                    availableParameter.ParameterType = ReportParameterType.Default;
                    availableParameter.DataType = ReportDataType.Integer;
                    availableParameter.Code = "AuditNumber";
                    availableParameter.Value = SelectedEmail.DocAuditNumber;
                    availableReport.Parameters.Add(availableParameter);

                    var vm = new ReportParameterViewModel
                    {
                        CurrentReport = availableReport
                    };
                    vm.PreviewReportCommand.Execute(true);
                }
                else
                {
                    _messageBoxService.ShowInformation("The email does not have an attachment.");
                }

                // True whenever the guard passed, including the no-attachment case; the command
                // wrapper ignores the value.
                returnValue = true;
            }

            return returnValue;

        }
        #endregion

        #region EmailEditDetailCommand
        private bool CanExecuteEmailEditDetailCommand
        {
            // Checks the selection and IsBusy directly rather than through CanExecute, so an empty
            // list does not matter as long as SelectedEmail is set.
            get { return SelectedEmail != null && IsBusy == false; }
        }

        /// <summary>
        /// Gets the EmailEditDetail command.
        /// </summary>
        /// <value>The EmailEditDetail command.</value>
        public SimpleCommand<object, object> EmailEditDetailCommand { get; private set; }

        private void ExecuteEmailEditDetailCommand()
        {
            try
            {
                // Any true result triggers a reload, which replaces the email objects with freshly
                // fetched ones; SaveEnabled is cleared at the same time.
                if (EmailEditDetail())
                {
                    SaveEnabled = false;
                    LazyFetchEmails();
                }

            }
            catch (Exception ex)
            {
                ExceptionHelper.CheckExceptionType(ex, typeof(GlobalException));
                _messageBoxService.ShowError("EmailEditDetailCommand Error:" + ex.Message);
                CurrentClientHelper.ClientAudit.LogException(ex,
                      EventCategory.BusinessLogic);
            }
        }

        /// <summary>
        /// Edits the selected Email detail
        /// </summary>
        /// <returns></returns>
        private bool EmailEditDetail()
        {
            bool returnValue = false;

            if (!IsBusy
                && SelectedEmail != null)
            {
                // The dialog view model receives the selected email object itself, so its edits
                // land on that object; it is saved to the service only when the dialog returns
                // true.
                var vm = new EmailEditDetailViewModel(SelectedEmail);
                vm.DisplayName = "Edit Email";
                bool? userResponse = _uiVisualizerService.ShowDialog("Common.GenericWindow", vm);

                if (userResponse.HasValue && userResponse.Value == true)
                {
                    CurrentClientHelper.ClientCommon.SaveQueuedEmail(SelectedEmail);
                }
                // Returns true after the dialog whatever the user chose, so the caller always
                // reloads, even after Cancel.
                returnValue = true;
            }

            return returnValue;

        }
        #endregion

        #region EmailCommand

        private bool CanExecuteEmailCommand
        {
            // Passes the current selection. With one, only IsBusy matters; without one, CanExecute
            // falls back to its null branch and requires a non-empty list. Sending therefore works
            // with no selection, and it always acts on tagged emails rather than the selected one.
            get { return CanExecute(SelectedEmail); }
        }

        /// <summary>
        /// Gets the Email command.
        /// </summary>
        /// <value>The Email command.</value>
        public SimpleCommand<object, object> EmailCommand { get; private set; }

        private void ExecuteEmailCommand()
        {
            try
            {
                if (SendEmails())
                {
                    LazyFetchEmails();
                }
            }
            catch (Exception ex)
            {
                ExceptionHelper.CheckExceptionType(ex, typeof(GlobalException));
                _messageBoxService.ShowError("EmailCommand Error:" + ex.Message);
                CurrentClientHelper.ClientAudit.LogException(ex,
                      EventCategory.BusinessLogic);
            }
        }

        /// <summary>
        /// Sends tagged emails one call at a time. taggedEmailFound and returnValue are set
        /// together, so after confirmation exactly one of the two follow-up messages appears. If a
        /// send throws, the loop stops, emails already sent stay sent, and the exception reaches
        /// ExecuteEmailCommand, which then skips the reload.
        /// </summary>
        private bool SendEmails()
        {
            bool returnValue = false;

            if (!IsBusy)
            {
                string message = string.Format("This action will send all tagged emails.{0}Continue?",
                    Environment.NewLine);

                if (_messageBoxService.ShowYesNo(message, CustomDialogIcons.Question) == CustomDialogResults.Yes)
                {
                    bool taggedEmailFound = false;

                    foreach (DOEmail email in QueuedEmails)
                    {
                        if (email.IsTagged)
                        {
                            taggedEmailFound = true;
                            CurrentClientHelper.ClientCommon.SendQueuedEmail(email);
                            returnValue = true;
                        }
                    }

                    if (!taggedEmailFound)
                    {
                        _messageBoxService.ShowInformation("No Emails have been tagged for sending.");
                    }

                    if (returnValue)
                    {
                        _messageBoxService.ShowInformation("Email(s) sent sucessfully.");
                    }

                }
            }

            return returnValue;
        }
        #endregion

        #region HoldCommand
        private bool CanExecuteHoldCommand
        {
            // Null argument: enabled when not busy and the queue is non-empty, independent of the
            // selection.
            get { return CanExecute(null); }
        }

        /// <summary>
        /// Gets the Hold command.
        /// </summary>
        /// <value>The Hold command.</value>
        public SimpleCommand<object, object> HoldCommand { get; private set; }

        private void ExecuteHoldCommand()
        {
            try
            {
                if (HoldEmails())
                {
                    LazyFetchEmails();
                }
            }
            catch (Exception ex)
            {
                ExceptionHelper.CheckExceptionType(ex, typeof(GlobalException));
                CurrentClientHelper.ClientAudit.LogException(ex,
                      EventCategory.BusinessLogic);
                _messageBoxService.ShowError("HoldCommand Error:" + ex.Message);
            }
        }

        /// <summary>
        /// Applies the dialog's Hold choice to every queued email whose CreatedDate lies between
        /// FromDate and ToDate, both ends inclusive, and saves each one. Hold true holds the emails
        /// and false releases them, so the same dialog serves both purposes. Returns true only when
        /// at least one email fell in the range, and only then does the caller reload.
        /// </summary>
        private bool HoldEmails()
        {
            bool returnValue = false;

            if (!IsBusy)
            {
                var vm = new HoldQueuedEmailRangeViewModel();
                vm.DisplayName = "Hold Range";

                bool? userResponse = _uiVisualizerService.ShowDialog("Common.GenericWindow", vm);

                if (userResponse.HasValue && userResponse.Value == true)
                {
                    foreach (DOEmail email in QueuedEmails)
                    {
                        if (email.CreatedDate >= vm.FromDate && email.CreatedDate <= vm.ToDate)
                        {
                            email.IsHeld = vm.Hold ? true : false;
                            CurrentClientHelper.ClientCommon.SaveQueuedEmail(email);
                            returnValue = true;
                        }
                    }
                }
            }
            return returnValue;
        }

        #endregion
        #region DeleteCommand
        private bool CanExecuteDeleteCommand
        {
            // Enabled only while DeleteEnabled is true; ExecuteDeleteCommand sets it back to false
            // after a delete that changed something.
            get { return DeleteEnabled; }
        }

        /// <summary>
        /// Gets the Delete command.
        /// </summary>
        /// <value>The Delete command.</value>
        public SimpleCommand<object, object> DeleteCommand { get; private set; }

        private void ExecuteDeleteCommand()
        {
            try
            {
                if (DeleteEmails())
                {
                    DeleteEnabled = false;
                    LazyFetchEmails();
                }

            }
            catch (Exception ex)
            {
                ExceptionHelper.CheckExceptionType(ex, typeof(GlobalException));
                CurrentClientHelper.ClientAudit.LogException(ex,
                      EventCategory.BusinessLogic);
                _messageBoxService.ShowError("DeleteCommand Error:" + ex.Message);
            }
        }

        /// <summary>
        /// Deletion is a flag. Each tagged email is marked IsDeleted and saved, and it is not
        /// removed from the collection here; the reload that follows fetches the queue again.
        /// Returns false when nothing was tagged, in which case neither DeleteEnabled nor the list
        /// changes.
        /// </summary>
        private bool DeleteEmails()
        {
            bool returnValue = false;

            if (!IsBusy)
            {
                string message = string.Format("This action will delete all tagged emails.{0}Continue?",
                    Environment.NewLine);

                if (_messageBoxService.ShowYesNo(message, CustomDialogIcons.Question) == CustomDialogResults.Yes)
                {
                    foreach (DOEmail email in QueuedEmails)
                    {
                        if (email.IsTagged)
                        {
                            email.IsDeleted = true;
                            CurrentClientHelper.ClientCommon.SaveQueuedEmail(email);
                            returnValue = true;
                        }
                    }
                }

            }

            return returnValue;
        }
        #endregion

        #region SaveCommand
        private bool CanExecuteSaveCommand
        {
            get { return SaveEnabled; }
        }

        /// <summary>
        /// Gets the SaveCommand command.
        /// </summary>
        /// <value>The SaveCommand command.</value>
        public SimpleCommand<object, object> SaveCommand { get; private set; }

        private void ExecuteSaveCommand()
        {
            try
            {
                // SaveEnabled is cleared and the list reloaded only after SaveEmails returns. If a
                // save throws, the flag stays set and the list keeps its in-memory state.
                SaveEmails();
                SaveEnabled = false;
                LazyFetchEmails();
            }
            catch (Exception ex)
            {
                ExceptionHelper.CheckExceptionType(ex, typeof(GlobalException));
                CurrentClientHelper.ClientAudit.LogException(ex,
                      EventCategory.BusinessLogic);
                _messageBoxService.ShowError("SaveCommand Error:" + ex.Message);
            }
        }

        /// <summary>
        /// Saves every queued email, tagged or not, with one service call each. A failure partway
        /// leaves earlier emails saved and later ones unsaved.
        /// </summary>
        private void SaveEmails()
        {
            if (!IsBusy)
            {
                foreach (DOEmail email in QueuedEmails)
                {
                    CurrentClientHelper.ClientCommon.SaveQueuedEmail(email);
                }
            }
        }

        #endregion

        #region CancelCommand
        private bool CanExecuteCancelCommand
        {
            // Always enabled, even while busy or with an empty queue.
            get { return true; }
        }

        /// <summary>
        /// Gets the Cancel command.
        /// </summary>
        /// <value>The Cancel command.</value>
        public SimpleCommand<object, object> CancelCommand { get; private set; }

        private void ExecuteCancelCommand()
        {
            try
            {
                // Closing goes through the inherited workspace command rather than closing the
                // view directly.
                CloseWorkSpaceCommand.Execute(true);
            }
            catch (Exception ex)
            {
                ExceptionHelper.CheckExceptionType(ex, typeof(GlobalException));
                CurrentClientHelper.ClientAudit.LogException(ex,
                      EventCategory.BusinessLogic);
                _messageBoxService.ShowError("CancelCommand Error:" + ex.Message);
            }
        }

        #endregion
        /// <summary>
        /// Property change notifier for User
        /// </summary>
        public virtual DOUser User
        {
            get { return _user; }
            set
            {
                // Returns early when the same reference is assigned, so no notification is raised
                // for it; the other property setters follow the same pattern.
                if (_user == value)
                    return;

                _user = value;
                NotifyPropertyChanged(userEventArgs);
            }
        }
        /// <summary>
        /// Allows the view to be closed
        /// </summary>
        /// <returns>bool</returns>
        public override bool CanClose()
        {
            // Always true, so closing never prompts about unsaved edits or a queued fetch.
            bool returnValue = true;

            return returnValue;
        }



        /// <summary>
        /// Property change notifier for QueuedEmails
        /// </summary>
        public DispatcherNotifiedObservableCollection<DOEmail> QueuedEmails
        {
            get
            {
                return _queuedEmails;
            }

            set
            {
                if (_queuedEmails == value)
                    return;
                _queuedEmails = value;
                NotifyPropertyChanged(myFieldEventArgs);

                // A new non-empty list selects its first email. The background completion then
                // overrides that choice to restore the previous selection by EmailID. Assigning
                // null or an empty list leaves SelectedEmail as it was.
                if (_queuedEmails != null && _queuedEmails.Count > 0)
                {
                    SelectedEmail = _queuedEmails[0];
                }
            }
        }

        /// <summary>
        /// Property change notifier for IsBusy
        /// </summary>
        public bool IsBusy
        {
            get { return _isBusy; }
            set
            {
                if (_isBusy == value)
                    return;

                _isBusy = value;
                NotifyPropertyChanged(_isBusyEventArgs);
            }
        }


        /// <summary>
        /// Property change notifier for SelectedEmail
        /// </summary>
        public DOEmail SelectedEmail
        {
            get
            {
                return _selectedEmail;
            }

            set
            {
                if (_selectedEmail == value)
                    return;
                _selectedEmail = value;
                NotifyPropertyChanged(_selectedEmailEventArgs);
            }
        }

        /// <summary>
        /// Property change notifier for SaveEnabled
        /// </summary>
        public bool SaveEnabled
        {
            get { return _saveEnabled; }
            set
            {
                if (_saveEnabled == value)
                    return;

                _saveEnabled = value;
                NotifyPropertyChanged(_saveEnabledEventArgs);
            }
        }


        /// <summary>
        /// Property change notifier for DeleteEnabled
        /// </summary>
        public bool DeleteEnabled
        {
            get { return _deleteEnabled; }
            set
            {
                if (_deleteEnabled == value)
                    return;

                _deleteEnabled = value;
                NotifyPropertyChanged(_deleteEnabledEventArgs);
            }
        }


        /// <summary>
        /// Property change notifier for IsReadOnly
        /// </summary>
        public bool IsReadOnly
        {
            get { return _isReadOnly; }
            set
            {
                if (_isReadOnly == value)
                    return;

                _isReadOnly = value;
                NotifyPropertyChanged(_isReadOnlyEventArgs);
            }
        }

        private void SetUpGetEmailsBackgroundWorker()
        {
            try
            {
                // The first delegate ignores its argument, fetches the queue from the service and
                // wraps the list in a new collection; the second delegate receives that
                // collection.
                this._getEmailsBgWorker =
                    new BackgroundTaskManager<AddRangeObservableCollection<DOEmail>,
                                              AddRangeObservableCollection<DOEmail>>
                        ((args) =>
                        {
                            AddRangeObservableCollection<DOEmail> result = null;
                            List<DOEmail> list = CurrentClientHelper.ClientCommon.GetQueuedEmails();

                            result = new AddRangeObservableCollection<DOEmail>(list);

                            return result;
                        },
                        (result) =>
                        {
                            // To keep the selected email, we need to refresh it after
                            // the email list is reloaded. Find the selected item
                            // in the list again and re-select it which will cause the view to refresh
                            var tempAcc = SelectedEmail;
                            QueuedEmails = result;

                            // Re-selection is by EmailID. If the previously selected email, say ID
                            // 42, is still queued, its fresh copy is selected. If it is gone,
                            // FirstOrDefault yields null and nothing is selected, undoing the
                            // first-item choice made by the QueuedEmails setter. With no previous
                            // selection the first email is used. An empty result keeps the old
                            // SelectedEmail object.
                            if (QueuedEmails != null && QueuedEmails.Count > 0)
                            {
                                if (tempAcc != null)
                                    SelectedEmail = QueuedEmails.FirstOrDefault(x => x.EmailID == tempAcc.EmailID);
                                else
                                    SelectedEmail = QueuedEmails[0];
                            }


                        });
            }
            catch (Exception ex)
            {
                // Only covers constructing the manager; exceptions thrown later inside the two
                // delegates are not caught by this block.
                ExceptionHelper.CheckExceptionType(ex, typeof(GlobalException));
                CurrentClientHelper.ClientAudit.LogException(ex,
                       EventCategory.BusinessLogic);
                _messageBoxService.ShowError(ex.ToString());
            }
        }

        private void LazyFetchEmails()
        {
            // Does not fetch directly. It queues RunBackgroundTask on the captured dispatcher at
            // ContextIdle priority, so the fetch starts only after the dispatcher has handled
            // higher-priority pending work. IsBusy is set true and then false around the queuing
            // alone, so it is already false again when the queued fetch runs.
            if (!IsBusy)
            {
                IsBusy = true;
                if (_currentDispatcher == null)
                {
                    _currentDispatcher = Dispatcher.CurrentDispatcher;
                }
                _currentDispatcher.BeginInvoke(new Action(() =>
                {
                    _getEmailsBgWorker.RunBackgroundTask();
                }), DispatcherPriority.ContextIdle, null);
                IsBusy = false;
            }
        }

        private bool CanExecute(DOEmail selectedEmail)
        {
            bool returnValue = false;

            // The argument chooses the rule. A non-null argument requires the SelectedEmail
            // property to be set and the view model not busy. A null argument requires not busy
            // and at least one queued email. EmailCommand passes SelectedEmail, so with 3 emails
            // and nothing selected it takes the null branch and is enabled. The commands that pass
            // null ignore the selection entirely.
            if (selectedEmail != null)
                returnValue = SelectedEmail != null
                    && IsBusy == false;
            else
                returnValue = IsBusy == false
                    && QueuedEmails.Count > 0;

            return returnValue;
        }


    }
}
