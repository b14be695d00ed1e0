/*
 * Runs free-form SQL typed by the user against the admin service on a background thread and shows
 * the outcome in the UI. The execute command clears the previous output, sets a wait cursor and
 * starts the background task built once in the constructor. The task's worker starts a 100 ms
 * timer, sends text containing SELECT to GetDataTable and any other text to
 * ExecuteNonQueryInfAdmins, and returns null if the call throws. The completion callback stops the
 * timer, publishes the table or affected-row count, sets the status and row-count lines and
 * restores the cursor.
 */
using System;
using System.Threading;
using System.ComponentModel;
using System.Windows.Input;
using System.Windows.Threading;
using System.Data;
using Cinch;
using Infusion.DataObjects.Helpers;
using Infusion.CommonUtilities;
using Infusion.CommonUtilities.Exceptions;
using Infusion.CommonUtilities.Helpers;

namespace Infusion.ViewModels
{
    /// <summary>
    /// Structure for the Command Mode ViewModel
    /// </summary>
    [MEFedMVVM.ViewModelLocator.ExportViewModel("CommandModeViewModel", true)]
    public class CommandModeViewModel : InfViewModelBase
    {
        #region Data

        /// <summary>
        /// Built once in SetUpBackgroundWorker and reused for every run, so
        /// ExecuteExecuteSqlCommand depends on the constructor having called that method.
        /// </summary>
        private Cinch.BackgroundTaskManager<object, object> _sqlResultBgWorker;
        /// <summary>
        /// Created anew by each background run with a 100 ms period and no initial delay; the
        /// completion callback stops it with Change(Infinite, Infinite).
        /// </summary>
        private Timer _timer;
        /// <summary>
        /// Shared by the worker, the timer callback and the completion callback: the worker sets it
        /// to the start time, and the timer moves it forward each time it counts a second.
        /// </summary>
        private DateTime _startDate;
        /// <summary>
        /// Seconds counted by timerCallback, reset to 0 at the start of each run and read by both
        /// the running and the final status text.
        /// </summary>
        private int _secondDuration;

        #endregion Data

        #region Constructor

        public CommandModeViewModel()
        {
            this.IsFloat = false;
            this.CanFloat = false;

            DisplayName = "Command Mode";
            ExecuteSqlCommand = new SimpleCommand<object, object>(x => CanExecuteExecuteSqlCommand,
                    x => ExecuteExecuteSqlCommand());
            ClearCommand = new SimpleCommand<object, object>(x => CanExecuteClearCommand,
                    x => ExecuteClearCommand());
            // Must run here, because ExecuteExecuteSqlCommand calls RunBackgroundTask on the task
            // this creates.
            SetUpBackgroundWorker();
        }

        #endregion Constructor

        #region Methods

        #region Execute SQL Command

        /// <summary>
        /// Whether the ExecuteSQLCommand can execute
        /// </summary>
        private bool CanExecuteExecuteSqlCommand
        {
            // A query of only spaces or line breaks leaves the command disabled, so the worker
            // never receives blank text.
            get { return !string.IsNullOrWhiteSpace(SqlQuery); }
        }

        /// <summary>
        /// The Execute SQL Command
        /// </summary>
        public SimpleCommand<object, object> ExecuteSqlCommand { get; private set; }

        /// <summary>
        /// ExecuteExecuteSqlCommand command callback implementation - Execute the ExecuteSqlCommand Command
        /// </summary>
        private void ExecuteExecuteSqlCommand()
        {
            try
            {
                // The old status, row count and table are cleared before the run starts, so failed
                // or slow runs don't leave the previous query's output on screen.
                Status = string.Empty;
                RowCountDisplay = string.Empty;
                Results = new DataTable();

                // override cursor so that it's wait for loading...
                Mouse.OverrideCursor = Cursors.Wait;
                // The wait cursor set above is cleared only by the completion callback, which sets
                // Mouse.OverrideCursor back to null.
                _sqlResultBgWorker.RunBackgroundTask();
            }
            catch (Exception ex)
            {
                // Exceptions thrown while starting the run go through CheckExceptionType, then are
                // shown in a message box and logged to the client audit.
                ex.CheckExceptionType(typeof(GlobalException));

                _messageBoxService.ShowError(ex.Message);
                CurrentClientHelper.ClientAudit.LogException(ex);
            }
        }

        #endregion Execute SQL Command

        #region Clear Command

        /// <summary>
        /// Whether the ClearCommand can execute
        /// </summary>
        private bool CanExecuteClearCommand
        {
            get { return true; }
        }

        /// <summary>
        /// Clear Command
        /// </summary>
        public SimpleCommand<object, object> ClearCommand { get; private set; }

        /// <summary>
        /// ExecuteClearCommand command callback implementation - Execute the ClearCommand Command 
        /// </summary>
        private void ExecuteClearCommand()
        {
            try
            {
                // A new DataTable is always a different reference, so the Results setter always
                // raises a change and the grid empties.
                Results = new DataTable();
                SqlQuery = string.Empty;
            }
            catch (Exception ex)
            {
                ex.CheckExceptionType(typeof(GlobalException));

                _messageBoxService.ShowError(ex.Message);
                CurrentClientHelper.ClientAudit.LogException(ex);
            }
        }

        #endregion Clear Command

        #region Unobserved Properties

        /// <summary>
        /// The Results data table 
        /// </summary>
        private DataTable _results;
        public static readonly PropertyChangedEventArgs _resultsEventArgs = InfObservableHelper.CreateArgs<CommandModeViewModel>(x => x.Results);
        public DataTable Results
        {
            get { return _results; }
            set
            {
                // Reference comparison: passing the same table instance raises no change
                // notification, but any new table does, even an empty one.
                if (_results == value) return;
                _results = value;
                NotifyPropertyChanged(_resultsEventArgs);
            }
        }

        /// <summary>
        /// The User's SQL text - may not end up being a select
        /// </summary>
        private string _sqlQuery;
        public static readonly PropertyChangedEventArgs _sqlQueryEventArgs = InfObservableHelper.CreateArgs<CommandModeViewModel>(x => x.SqlQuery);
        public string SqlQuery
        {
            get { return _sqlQuery; }
            set
            {
                if (_sqlQuery == value) return;
                _sqlQuery = value;
                NotifyPropertyChanged(_sqlQueryEventArgs);
            }
        }

        /// <summary>
        /// The status line to display the elapsed time
        /// </summary>
        private string _status;
        public static readonly PropertyChangedEventArgs _statusEventArgs = InfObservableHelper.CreateArgs<CommandModeViewModel>(x => x.Status);
        public string Status
        {
            get { return _status; }
            set
            {
                if (_status == value) return;
                _status = value;
                NotifyPropertyChanged(_statusEventArgs);
            }
        }

        /// <summary>
        /// The numer of rows indication
        /// </summary>
        private string _rowCountDisplay;
        public static readonly PropertyChangedEventArgs _rowCountDisplayEventArgs = InfObservableHelper.CreateArgs<CommandModeViewModel>(x => x.RowCountDisplay);
        public string RowCountDisplay
        {
            get { return _rowCountDisplay; }
            set
            {
                if (_rowCountDisplay == value) return;
                _rowCountDisplay = value;
                NotifyPropertyChanged(_rowCountDisplayEventArgs);
            }
        }
        #endregion Unobserved Properties



        #region Support Functions

        private void timerCallback(object state)
        {
            var currentTime = DateTime.Now;
            // Counts a second only once more than one second has passed since _startDate. Then it
            // moves _startDate to now, so with 100 ms ticks each increment comes about 1.0–1.1 s
            // after the last. After 5.5 s the count is about 5, not exactly elapsed time.
            if (currentTime > _startDate + TimeSpan.FromSeconds(1))
            {
                _secondDuration = _secondDuration + 1;
                _startDate = currentTime;

                Dispatcher.CurrentDispatcher.Invoke(
                    new Action(() =>
                    {
                        // Send is the highest dispatcher priority, so the running-time text is set
                        // before other queued work on that dispatcher.
                        Status = string.Format("Executing query {0} seconds", _secondDuration);
                    }),
                    DispatcherPriority.Send);
            }
        }

        /// <summary>
        /// find SQL results on a background thread
        /// </summary>
        private void SetUpBackgroundWorker()
        {
            try
            {
                // Setup a BGTask to do the data retrieval
                _sqlResultBgWorker =
                    new BackgroundTaskManager<object, object>(

                        // 1st function executes on bg thread
                        args =>
                        {
                            // The counters and timer are reset at the start of each run, so
                            // "Executing query n seconds" always starts again from 0.
                            _startDate = DateTime.Now;
                            _secondDuration = 0;
                            _timer = new Timer(timerCallback,
                                null,
                                0,
                                100);

                            object result = default(object);
                            try
                            {
                                // The text is upper-cased before the check, so "select" and
                                // "Select" match too. SELECT anywhere in the text counts, so
                                // "delete from t where id in (select id from u)" also takes the
                                // data-table path.
                                if (SqlQuery.ToUpper().Contains("SELECT"))
                                {
                                    result = CurrentClientHelper.ClientAdmin.GetDataTable(SqlQuery);
                                }
                                else
                                {
                                    // The non-query call returns an int of affected rows, which is
                                    // unboxed for this message and again in the completion
                                    // callback.
                                    result = CurrentClientHelper.ClientAdmin.ExecuteNonQueryInfAdmins(SqlQuery);
                                    _messageBoxService.ShowInformation(string.Format("Query executed ({0} row(s) affected)", (int)result));
                                }
                            }
                            catch (Exception ex)
                            {

                                // The error is shown here and result stays null; the completion
                                // callback uses that null to show its failure status and a row
                                // count of 0.
                                _messageBoxService.ShowError(string.Format("There was a problem executing the command.{0}{1}", Environment.NewLine, ex.Message));
                            }

                            return result;
                        },
                    // second function executes on main thread
                    result =>
                    {
                        // Stops further timer callbacks so the running-time text can no longer
                        // overwrite the final status.
                        _timer.Change(Timeout.Infinite, Timeout.Infinite);
                        int numberOfRows = 0;
                        if (result != null)
                        {
                            // A DataTable is bound to Results and its row count shown. Any other
                            // non-null result is the affected-row count, e.g. 3 gives "Rows: 3".
                            if (result is DataTable)
                            {
                                Results = result as DataTable;
                                numberOfRows = Results.Rows.Count;
                            }
                            else
                            {
                                numberOfRows = (int)result;
                            }

                            Dispatcher.CurrentDispatcher.BeginInvoke(
                                new Action( () =>
                                {
                                    // The final status uses whatever second count the timer had
                                    // reached, so a query that finished in under a second reports
                                    // "Elapsed 0 seconds".
                                    Status = string.Format("Elapsed {0} seconds", _secondDuration);
                                }),
                                DispatcherPriority.Send);
                        }
                        else
                        {
                            // Also covers any call that returned null without throwing;
                            // RowCountDisplay then shows "Rows: 0".
                            Status = "There was a problem with the query";
                        }

                        RowCountDisplay = string.Format("Rows: {0}", numberOfRows);

                        Mouse.OverrideCursor = null;
                    });
            }
            catch (Exception ex)
            {
                ex.CheckExceptionType(typeof(GlobalException));

                CurrentClientHelper.ClientAudit.LogException(ex);
                // Unlike the command handlers, this shows the full ex.ToString() text, including
                // the stack trace, not just the message.
                _messageBoxService.ShowError(ex.ToString());
            }
        }

        #endregion Support Functions
        #endregion Methods
    }
}
