/*
 * Lists journal batches for the financial screens and runs the add, edit, view, post, delete and
 * print actions on the selected batch. The list comes from the client financial service through a
 * reusable background task manager. Its completion handler swaps in the new collection and tries
 * to keep the user's selection. Add, edit and view only broadcast mediator messages carrying a
 * batch ID, and other view models react to them. Posting, deleting and the mediator "grid update"
 * message all rerun the same background load. The "editing" message sets CanEditJournalBatch and
 * EditingBatch, which in turn gate the edit and delete commands.
 */
using System;
using System.ComponentModel;
using System.ComponentModel.Composition;
using System.Linq;
using System.Windows;
using System.Windows.Data;
using Cinch;
using Infusion.CommonUtilities;
using Infusion.CommonUtilities.Exceptions;
using Infusion.CommonUtilities.Helpers;
using Infusion.DataObjects;
using Infusion.DataObjects.Financials;
using Infusion.DataObjects.Reporting;
using Infusion.BusinessUtilities;
using MEFedMVVM.ViewModelLocator;

namespace Infusion.ViewModels
{
    /// <summary>
    /// Exports the view model to MEFedMVVM under this key, so a view can locate it by that name.
    /// </summary>
    [ExportViewModel("FinJournalBatchesViewModel", true)]
    public class FinJournalBatchesViewModel : InfValidatingViewModelBase
    {
        #region Fields

        /// <summary>
        /// Built once in SetUpBackgroundWorker and reused for every refresh. Its first delegate
        /// fetches the batches and its second receives that collection and applies it to the view
        /// model.
        /// </summary>
        private BackgroundTaskManager<DispatcherNotifiedObservableCollection<DOFinJournalBatch>,
            DispatcherNotifiedObservableCollection<DOFinJournalBatch>> bgWorker;

        /// <summary>
        /// The default collection view of the current JournalBatches list. It is replaced each time
        /// a non-null list is assigned.
        /// </summary>
        private ICollectionView journalBatchesCV;

        /// <summary>
        /// Starts true, so editing is allowed until a "Financial.JournalBatchEditingMessage "
        /// arrives saying an edit is in progress.
        /// </summary>
        private bool _canEditJournalBatch = true;

        #endregion

        #region Constructors / Destructor

        /// <summary>
        /// Creates every command before starting the first load, so bindings find them in place
        /// when the view attaches.
        /// </summary>
        public FinJournalBatchesViewModel()
        {
            CanFloat = false;
            IsFloat = false;

            EditJournalBatchCommand = new SimpleCommand<object, object>(
                x => CanExecuteEditJournalBatchCommand,
                x => ExecuteEditJournalBatchCommand());
            AddJournalBatchCommand = new SimpleCommand<object, object>(
                x => CanExecuteAddJournalBatchCommand,
                x => ExecuteAddJournalBatchCommand());
            ViewJournalBatchCommand = new SimpleCommand<object, object>(
               x => CanExecuteViewJournalBatchCommand,
               x => ExecuteViewJournalBatchCommand());
            PostJournalBatchCommand = new SimpleCommand<object, object>(
                x => CanExecutePostJournalBatchCommand,
                x => ExecutePostJournalBatchCommand());
            DeleteJournalBatchCommand = new SimpleCommand<object, object>(
                x => CanExecuteDeleteJournalBatchCommand,
                x => ExecuteDeleteJournalBatchCommand());
            PrintReportCommand = new SimpleCommand<object, object>(
                x => CanExecutePrintReportCommand,
                x => ExecutePrintReportCommand());

            DisplayName = "Journal Batches";

            // Must come before RunBackgroundTask, because bgWorker is only assigned inside
            // SetUpBackgroundWorker.
            SetUpBackgroundWorker();
            bgWorker.RunBackgroundTask();
        }

        #endregion

        #region Commands

        #region Add Command

        private Boolean CanExecuteAddJournalBatchCommand
        {
            get { return true; }
        }

        public SimpleCommand<Object, Object> AddJournalBatchCommand { get; private set; }

        private void ExecuteAddJournalBatchCommand()
        {
            try
            {
                // Sends 0 where the edit and view commands send a real FinJournalBatchID.
                Mediator.Instance.NotifyColleagues("Financial.JournalBatchAdd", 0);
            }
            catch (Exception e)
            {
                // Every command handler in this class follows the same pattern: pass the exception
                // to CheckExceptionType with GlobalException, show its message, then log it under
                // the UserInterface category.
                ExceptionHelper.CheckExceptionType(e, typeof(GlobalException));
                _messageBoxService.ShowError(e.Message);
                CurrentClientHelper.ClientAudit.LogException(e, EventCategory.UserInterface);
            }
        }

        #endregion

        #region Edit Command

        private Boolean CanExecuteEditJournalBatchCommand
        {
            // Needs a selection, and no edit may be in progress. JournalBatchEditingMessageSink
            // clears CanEditJournalBatch while an edit is open.
            get { return SelectedBatch != null && CanEditJournalBatch; }
        }

        public SimpleCommand<Object, Object> EditJournalBatchCommand { get; private set; }

        private void ExecuteEditJournalBatchCommand()
        {
            try
            {
                // Only the ID travels in the message, so the receiver loads its own copy of the
                // batch.
                Mediator.Instance.NotifyColleagues("Financial.JournalBatchEdit", SelectedBatch.FinJournalBatchID);
            }
            catch (Exception e)
            {
                ExceptionHelper.CheckExceptionType(e, typeof(GlobalException));
                _messageBoxService.ShowError(e.Message);
                CurrentClientHelper.ClientAudit.LogException(e, EventCategory.UserInterface);
            }
        }

        #endregion

        #region View Command

        private Boolean CanExecuteViewJournalBatchCommand
        {
            get { return SelectedBatch != null; }
        }

        public SimpleCommand<Object, Object> ViewJournalBatchCommand { get; private set; }

        private void ExecuteViewJournalBatchCommand()
        {
            try
            {
                Mediator.Instance.NotifyColleagues("Financial.JournalBatchView", SelectedBatch.FinJournalBatchID);
            }
            catch (Exception e)
            {
                ExceptionHelper.CheckExceptionType(e, typeof(GlobalException));
                _messageBoxService.ShowError(e.Message);
                CurrentClientHelper.ClientAudit.LogException(e, EventCategory.UserInterface);
            }
        }

        #endregion

        #region Post Command

        private Boolean CanExecutePostJournalBatchCommand
        {
            get { return SelectedBatch != null; }
        }

        public SimpleCommand<Object, Object> PostJournalBatchCommand { get; private set; }

        /// <summary>
        /// Locks the batch and reloads it. It then picks one of three balance paths, asks for a
        /// final confirmation and posts, either at the current time or, for recurring batches, at a
        /// date the user enters. On success it refreshes the list, and the finally block releases
        /// the lock.
        /// </summary>
        private void ExecutePostJournalBatchCommand()
        {
            DOFinJournalBatch batch = null;
            try
            {
                // Everything below runs only when the lock is granted. If it is refused, the
                // method does nothing and batch stays null, so the finally block releases nothing.
                if (CurrentClientHelper.ClientAudit.AcquireLockByType2(typeof(DOFinJournalBatch).FullName,
                                                       SelectedBatch.FinJournalBatchID, false, true))
                {
                    // Reads the batch again from the service rather than using the grid row, so
                    // the totals checked below are current.
                    batch = CurrentClientHelper.ClientFinancial.GetJournalBatchByID(SelectedBatch.FinJournalBatchID);

                    Boolean canPost = false;
                    Boolean posted = false;

                    // Any nonzero difference counts as unbalanced. For example, Debit 100 and
                    // Credit 90 give 10, which takes this branch, while 100 and 100 fall through
                    // to the per-day check.
                    if (batch.Debit - batch.Credit != 0)
                    {
                        //unbalanced Journal
                        if (CurrentUserSession.User.IsSuperUser & CurrentUserSession.User.IsSysAdmin)
                        {
                            // Only users who are both super user and system admin (a
                            // non-short-circuit & of the two flags) are offered the choice to post
                            // an unbalanced batch.
                            if (_messageBoxService.ShowYesNo(string.Format("The Journal Batch does not balance.{0}Do you wish to post anyway?",
                                Environment.NewLine), CustomDialogIcons.Question) == CustomDialogResults.Yes)
                            {
                                canPost = true;
                            }
                        }
                        else
                        {
                            // Every other user is refused outright, and canPost stays false.
                            canPost = false;
                            _messageBoxService.ShowInformation("The Journal Batch does not balance and cannot be posted.");
                        }
                    }
                    else if (!batch.DailyJournalsBalance(batch.Journals))
                    {
                        //balanced but a partciular day does not balance
                        if (_messageBoxService.ShowYesNo(string.Format(
                            "The Journal Batch balances, however, each day does not.{0}Do you still wish to post this Journal Batch?",
                            Environment.NewLine), CustomDialogIcons.Question) == CustomDialogResults.Yes)
                        {
                            // Reached when the totals match but DailyJournalsBalance reports that
                            // some day does not. The user may still choose to post.
                            canPost = true;
                        }
                    }
                    else
                    {
                        //balanced
                        canPost = true;
                    }

                    // canPost is true when the batch balances, or when the user accepted one of
                    // the two imbalance prompts above.
                    if (canPost)
                    {
                        // The final confirmation, shown on every path that reached canPost.
                        if (_messageBoxService.ShowYesNo(string.Format("Are you sure you want to post batch '{0}'?",
                            batch.BatchCode), CustomDialogIcons.Question) == CustomDialogResults.Yes)
                        {
                            // A non-recurring batch is posted at the current time with no further
                            // questions.
                            if (!batch.IsRecurring)
                            {
                                CurrentClientHelper.ClientFinancial.PostJournalBatch(batch.FinJournalBatchID, DateTime.Now);
                                posted = true;
                            }
                            else if (_messageBoxService.ShowYesNo(
                                string.Format("The Journal Batch is marked as Recurring.{0}Do you still wish to post this Journal Batch?",
                                Environment.NewLine), CustomDialogIcons.Question) == CustomDialogResults.Yes)
                            {
                                // A recurring batch needs a second confirmation, then a date
                                // dialog preset to now. The date entered becomes the posting date.
                                EnterDateViewModel enterDate = new EnterDateViewModel();
                                enterDate.Description = "Transaction Date";
                                enterDate.DisplayName = "Enter Transaction Date";
                                enterDate.Value.DataValue = DateTime.Now;

                                bool? result = _uiVisualizerService.ShowDialog("Common.GenericWindow", enterDate);
                                // A cancelled or closed dialog leaves posted false, so nothing is
                                // posted and no refresh or success message follows.
                                if (result.HasValue && result.Value)
                                {
                                    CurrentClientHelper.ClientFinancial.PostJournalBatch(batch.FinJournalBatchID, enterDate.Value.DataValue);
                                    posted = true;
                                }
                            }

                            if (posted)
                            {
                                // Reloads the list. The completion handler then reselects this
                                // batch by its ID.
                                bgWorker.RunBackgroundTask();
                                _messageBoxService.ShowInformation(string.Format("Journal Batch '{0}' has been posted successfully",
                                    batch.BatchCode));
                            }
                        }
                    }                    
                }
            }
            catch (Exception e)
            {
                ExceptionHelper.CheckExceptionType(e, typeof(GlobalException));
                _messageBoxService.ShowError(e.Message);
                CurrentClientHelper.ClientAudit.LogException(e, EventCategory.UserInterface);
            }
            finally
            {
                // The lock is released only when the batch was fetched, using the current user's
                // ID, so it is released on success, on cancel and after an exception.
                if (batch != null)
                {
                    CurrentClientHelper.ClientAudit.ReleaseLockByType2(typeof(DOFinJournalBatch).FullName,
                        batch.FinJournalBatchID, CurrentUserSession.User.UserID);
                }
            }
        }

        #endregion

        #region Delete Command

        private Boolean CanExecuteDeleteJournalBatchCommand
        {
            get
            {
                // Delete is blocked for the batch recorded as being edited. The two are compared
                // by FinJournalBatchID, not by reference, because a reload creates new objects.
                return SelectedBatch != null && 
                    (EditingBatch == null || EditingBatch.FinJournalBatchID != SelectedBatch.FinJournalBatchID);
            }
        }

        public SimpleCommand<Object, Object> DeleteJournalBatchCommand { get; private set; }

        private void ExecuteDeleteJournalBatchCommand()
        {
            try
            {
                if (_messageBoxService.ShowYesNo(string.Format(
                    "Are you sure you wish to delete the Journal Batch '{0}'",
                    SelectedBatch.BatchCode), CustomDialogIcons.Question) == CustomDialogResults.Yes)
                {
                    // Deletes on the service first, then reloads. The completion handler then
                    // finds the ID missing and moves the selection to a neighbouring row.
                    CurrentClientHelper.ClientFinancial.DeleteJournalBatch(SelectedBatch.FinJournalBatchID);
                    bgWorker.RunBackgroundTask();

                    _messageBoxService.ShowInformation(string.Format("The Journal Batch '{0}' has been deleted.",
                        SelectedBatch.BatchCode));
                }
            }
            catch (Exception e)
            {
                ExceptionHelper.CheckExceptionType(e, typeof(GlobalException));
                _messageBoxService.ShowError(e.Message);
                CurrentClientHelper.ClientAudit.LogException(e, EventCategory.UserInterface);
            }
        }

        #endregion

        #region Print Command

        private Boolean CanExecutePrintReportCommand
        {
            get { return SelectedBatch != null; }
        }

        public SimpleCommand<Object, Object> PrintReportCommand { get; private set; }

        private void ExecutePrintReportCommand()
        {
            try
            {
                // Opens the financial report set and picks the report whose FileName is
                // "Financial.JournalBatch".
                ReportViewModel viewModel = new ReportViewModel(ReportType.Finanical);
                viewModel.SelectedReport = viewModel.Reports.FirstOrDefault(x => x.FileName == "Financial.JournalBatch");
                // If no parameter has the code "EntityCode", FirstOrDefault returns null. The
                // Value assignment then throws, and the catch below reports it.
                viewModel.ReportParameterVM.Parameters.FirstOrDefault(x => x.Code == "EntityCode").Value = SelectedBatch.BatchCode;
                viewModel.ReportParameterVM.PreviewReportCommand.Execute(true);
            }
            catch (Exception e)
            {
                ExceptionHelper.CheckExceptionType(e, typeof(GlobalException));
                _messageBoxService.ShowError(e.Message);
                CurrentClientHelper.ClientAudit.LogException(e, EventCategory.UserInterface);
            }
        }
        #endregion

        #endregion

        #region Notification Properties

        #region JournalBatches Notification Property

        /// <summary>
        /// Gets/sets the current JournalBatches
        /// </summary>
        private DispatcherNotifiedObservableCollection<DOFinJournalBatch> _journalBatches;

        /// <summary>
        /// The grid binds here. Each background load replaces the whole collection rather than
        /// editing it in place.
        /// </summary>
        public DispatcherNotifiedObservableCollection<DOFinJournalBatch> JournalBatches
        {
            get { return _journalBatches; }
            set
            {
                // Compares by reference, so assigning the same collection again raises no change
                // notification and leaves the view as it is.
                if (_journalBatches == value)
                {
                    return;
                }

                _journalBatches = value;
                NotifyPropertyChanged(_journalBatchesEventArgs);

                if (_journalBatches != null)
                {
                    // A null assignment keeps the previous collection view.
                    journalBatchesCV = CollectionViewSource.GetDefaultView(_journalBatches);
                }
            }
        }

        /// <summary>
        /// JournalBatches changed event arguments
        /// </summary>
        public static readonly PropertyChangedEventArgs _journalBatchesEventArgs =
            ObservableHelper.CreateArgs<FinJournalBatchesViewModel>(x => x.JournalBatches);

        #endregion

        #region SelectedBatch Notification Property

        private DOFinJournalBatch _selectedBatch;

        /// <summary>
        /// Tracks the grid's selected row. Every command except Add checks it in its can-execute,
        /// and the load handler resets it after each refresh.
        /// </summary>
        public DOFinJournalBatch SelectedBatch
        {
            get { return _selectedBatch; }
            set
            {
                if (_selectedBatch == value)
                {
                    return;
                }

                _selectedBatch = value;
                NotifyPropertyChanged(_selectedBatchEventArgs);
            }
        }

        public static readonly PropertyChangedEventArgs _selectedBatchEventArgs =
            ObservableHelper.CreateArgs<FinJournalBatchesViewModel>(x => x.SelectedBatch);

        #endregion

        #region CanEditJournalBatch Notification Property

        /// <summary>
        /// Cleared while an edit of some batch is in progress. That disables the edit command for
        /// every row.
        /// </summary>
        public Boolean CanEditJournalBatch
        {
            get { return _canEditJournalBatch; }
            set
            {
                if (_canEditJournalBatch == value)
                {
                    return;
                }

                _canEditJournalBatch = value;
                NotifyPropertyChanged(_canEditJournalBatchEventArgs);
            }
        }

        public static readonly PropertyChangedEventArgs _canEditJournalBatchEventArgs =
            ObservableHelper.CreateArgs<FinJournalBatchesViewModel>(x => x.CanEditJournalBatch);

        #endregion

        #region EditingBatch Notification Property

        /// <summary>
        /// Gets/sets the current EditingBatch
        /// </summary>
        private DOFinJournalBatch _editingBatch;

        /// <summary>
        /// Holds the batch that was selected when editing started, so delete can exclude it even
        /// after the user selects another row.
        /// </summary>
        public DOFinJournalBatch EditingBatch
        {
            get { return _editingBatch; }
            set
            {
                if (_editingBatch == value)
                {
                    return;
                }

                _editingBatch = value;
                NotifyPropertyChanged(_editingBatchEventArgs);
            }
        }

        public static readonly PropertyChangedEventArgs _editingBatchEventArgs =
            ObservableHelper.CreateArgs<FinJournalBatchesViewModel>(x => x.EditingBatch);

        #endregion

        #endregion

        #region Data Methods

        /// <summary>
        /// Builds bgWorker with a fetch delegate and a completion delegate. The completion delegate
        /// restores the selection in the new list. Its order is: prefer the same batch by ID, then
        /// the row now at the old position, then the first row.
        /// </summary>
        private void SetUpBackgroundWorker()
        {
            try
            {
                // Wraps whatever GetJournalBatches returns in a new collection, so each load
                // yields a fresh instance for the JournalBatches setter.
                bgWorker = new BackgroundTaskManager<DispatcherNotifiedObservableCollection<DOFinJournalBatch>,
                    DispatcherNotifiedObservableCollection<DOFinJournalBatch>>(
                    args => new DispatcherNotifiedObservableCollection<DOFinJournalBatch>(
                        CurrentClientHelper.ClientFinancial.GetJournalBatches()),

                    result =>
                    {
                        DOFinJournalBatch batch = null;
                        // currentIndex stays 0 when nothing was selected. Otherwise it takes the
                        // old row's position from IndexOf, which gives -1 if the selected object
                        // is not in the old list.
                        int currentIndex = 0;
                        if (SelectedBatch != null)
                        {
                            batch = SelectedBatch;
                            //index of the previosuly selected batch
                            currentIndex = _journalBatches.IndexOf(batch);
                        }

                        // Runs before the selection logic, so the lookups below search the new
                        // list.
                        JournalBatches = result;

                        if (batch != null)
                        {
                            //attempt to select the originally selected batch
                            batch = JournalBatches.FirstOrDefault(x => x.FinJournalBatchID == batch.FinJournalBatchID);
                            // The match is by FinJournalBatchID, so the selection moves to the
                            // reloaded instance of the same batch.
                            if (batch != null)
                            {
                                SelectedBatch = batch; 
                                return;
                            }
                            else
                            {
                                //select the next line down
                                if (_journalBatches.Count > 0)
                                {
                                    //if the previous index was higher than the count of the batches,
                                    //minus one to keep it within the bounds
                                    if (currentIndex > 0 && currentIndex > _journalBatches.Count - 1)
                                    {
                                        // Handles a removed last row. With 5 rows and index 4
                                        // selected, a reload to 4 rows makes 4 > 3, so the index
                                        // becomes 3 and the new last row is selected.
                                        currentIndex--;
                                    }
                                    try
                                    {
                                        // If a middle row is removed, for example index 2 of 5,
                                        // index 2 is still valid and selects the row that moved up
                                        // into its place. An index of -1 from IndexOf throws here,
                                        // and the catch selects row 0.
                                        SelectedBatch = _journalBatches[currentIndex];
                                    }
                                    catch (ArgumentOutOfRangeException)
                                    {
                                        //select the first in the list
                                        SelectedBatch = _journalBatches[0];
                                    }
                                }
                            }
                        }
                        else
                        {
                            if (_journalBatches.Count > 0)
                            {
                                // With no previous selection, the first row is selected whenever
                                // the list is not empty.
                                SelectedBatch = _journalBatches[0];
                            }
                        }
                    }
                    );
            }
            catch (Exception e)
            {
                ExceptionHelper.CheckExceptionType(e, typeof(GlobalException));
                CurrentClientHelper.ClientAudit.LogException(e, EventCategory.UserInterface);
                // Unlike the command handlers, this shows the full exception text from ToString
                // rather than just its message.
                _messageBoxService.ShowError(e.ToString());
            }
        }

        #endregion

        #region Messaging Methods

        #region JournalBatch Messaging Methods

        /// <summary>
        /// isEditing true disables editing and records the current selection as EditingBatch. False
        /// clears both, which enables edit again and removes the delete restriction.
        /// </summary>
        [MediatorMessageSink("Financial.JournalBatchEditingMessage ")]
        private void JournalBatchEditingMessageSink(bool isEditing)
        {
            CanEditJournalBatch = !isEditing;
            if (!CanEditJournalBatch)
            {
                // Records the selection at the moment the message arrives.
                EditingBatch = SelectedBatch;
            }
            else
            {
                EditingBatch = null;
            }
        }

        /// <summary>
        /// The bool argument is ignored. Any message on this key triggers a reload.
        /// </summary>
        [MediatorMessageSink("Financial.JournalBatchGridUpdateMessage ")]
        private void JournalBatchGridUpdateMessageSink(bool dummy)
        {
            // Uses the same load and selection restore as the refresh after a post or a delete.
            bgWorker.RunBackgroundTask();
        }

        #endregion

        #endregion
    }
}
