/*
 * Shows the audit event log for a date range in a grid and keeps the selection stable across
 * reloads. A BackgroundTaskManager is built in SetUpBackgroundWorker before its first run in the
 * constructor. It fetches logs for StartDate to EndDate through ClientAudit, then its completion
 * step refills AuditsAfterFilter and restores or picks a selected event. Changing either date, or
 * running the refresh command, starts the same task again. The other commands open a detail dialog
 * for the selection, flip row-detail display and its button text, or ask the mediator for the
 * audit report. Each command reports failures by message box and audit log.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using Cinch;
using Infusion.BFProxy;
using Infusion.CommonUtilities;
using Infusion.CommonUtilities.Exceptions;
using Infusion.CommonUtilities.Helpers;
using Infusion.DataObjects;
using MEFedMVVM.ViewModelLocator;

namespace Infusion.ViewModels
{
    [ExportViewModel("AuditViewModel", true)]
    public class AuditViewModel : InfViewModelBase
    {
        /// <summary>
        /// The fetch delegate returns a List&lt;DOEventLog&gt;, which the completion delegate
        /// receives as its result. This field is null until SetUpBackgroundWorker assigns it.
        /// </summary>
        private BackgroundTaskManager<AddRangeObservableCollection<DOEventLog>, List<DOEventLog>> _eventLogBgWorker;
       
        #region Constructor
        public AuditViewModel()
        {
            IsFloat = false;
            CanFloat = false;
            DisplayName = "Audit";

            // Every command calls a parameterless execute method, so the object argument supplied
            // by the binding is ignored.
            ViewDetailCommand = new SimpleCommand<object, object>(x => CanExecuteViewDetailCommand, x => ExecuteViewDetailCommand());
            ToggleRowDetailsCommand = new SimpleCommand<object, object>(x => CanExecuteToggleRowDetailsCommand, x => ExecuteToggleRowDetailsCommand());
            RefreshGridCommand = new SimpleCommand<object, object>(x => CanExecuteRefreshGridCommand, x => ExecuteRefreshGridCommand());
            PrintReportCommand = new SimpleCommand<object, object>(x => CanExecutePrintReportCommand, x => ExecutePrintReportCommand()); 
            // Setup must come before this run because the run call dereferences the task manager
            // field; the date setters and the refresh command depend on the same field.
            SetUpBackgroundWorker();
            _eventLogBgWorker.RunBackgroundTask();
        }
        #endregion //Constructor

        #region Fields
        /// <summary>
        /// This same collection instance is cleared and refilled on each load, so the reload path
        /// never goes through the setter or its notification.
        /// </summary>
        private AddRangeObservableCollection<DOEventLog> _auditsAfterFilter = new AddRangeObservableCollection<DOEventLog>();
        public static readonly PropertyChangedEventArgs _auditsAfterFilterEventArgs = ObservableHelper.CreateArgs<AuditViewModel>(x => x.AuditsAfterFilter);
        private DOEventLog _selectedEvent;
        public static readonly PropertyChangedEventArgs _selectedEventEventArgs = ObservableHelper.CreateArgs<AuditViewModel>(x => x.SelectedEvent);
        public static readonly PropertyChangedEventArgs _showRowDetailsEventArgs = ObservableHelper.CreateArgs<AuditViewModel>(x => x.ShowRowDetails);
        /// <summary>
        /// ShowRowDetails and CanShowRowDetails both start false and are flipped together by the
        /// toggle command, so they stay equal unless one is set on its own.
        /// </summary>
        private bool _showRowDetails = false;

        public static readonly PropertyChangedEventArgs _canShowRowDetailsEventArgs = ObservableHelper.CreateArgs<AuditViewModel>(x => x.CanShowRowDetails);
        private bool _canShowRowDetails;
        #endregion

        #region Properties
        public AddRangeObservableCollection<DOEventLog> AuditsAfterFilter
        {
            get { return _auditsAfterFilter; }
            set
            {
                if (value == _auditsAfterFilter)
                {
                    return;
                }
                _auditsAfterFilter = value;
                NotifyPropertyChanged(_auditsAfterFilterEventArgs);
            }
        }

        /// <summary>
        /// Gets/Sets SelectedEvent
        /// </summary>
        public DOEventLog SelectedEvent
        {
            get { return _selectedEvent; }

            set
            {
                if (value == _selectedEvent)
                {
                    return;
                }
                _selectedEvent = value;
                NotifyPropertyChanged(_selectedEventEventArgs);
            }
        }

        /// <summary>
        /// Gets/Sets ShowRowDetails
        /// </summary>
        public virtual bool ShowRowDetails
        {
            get { return _showRowDetails; }

            set
            {
                if (value == _showRowDetails)
                {
                    return;
                }
                _showRowDetails = value;
                NotifyPropertyChanged(_showRowDetailsEventArgs);
            }
        }

        /// <summary>
        /// Gets/Sets CanShowRowDetails
        /// </summary>
        public bool CanShowRowDetails
        {
            get { return _canShowRowDetails; }

            set
            {
                if (value == _canShowRowDetails)
                {
                    return;
                }
                _canShowRowDetails = value;
                NotifyPropertyChanged(_canShowRowDetailsEventArgs);
            }
        }

        private string _showHideRowDetailsText;
        public static readonly PropertyChangedEventArgs _showHideRowDetailsTextEventArgs = ObservableHelper.CreateArgs<AuditViewModel>(x => x.ShowHideRowDetailsText);
        public string ShowHideRowDetailsText
        {
            get 
            {
                // The text follows CanShowRowDetails, not ShowRowDetails. It has no setter, so the
                // toggle command raises its notification by hand after flipping the flag.
                if (CanShowRowDetails)
                {
                    _showHideRowDetailsText = "Hide Row Details";
                }
                else
                {
                    _showHideRowDetailsText = "Show Row Details";
                }
                return _showHideRowDetailsText;
            }
        }

        #region StartDate
        public static readonly PropertyChangedEventArgs _startDateEventArgs = ObservableHelper.CreateArgs<AuditViewModel>(x => x.StartDate);
        /// <summary>
        /// The initial range comes from GlobalFunctions applied to the current time when the
        /// instance is created. Field initializers bypass the setters, so no load starts before the
        /// constructor's own run.
        /// </summary>
        private DateTime _startDate = GlobalFunctions.FirstOfMonth(DateTime.Now);
        public DateTime StartDate
        {
            get { return _startDate; }
            set
            {
                if (_startDate == value)
                    return;

                _startDate = value;
                NotifyPropertyChanged(_startDateEventArgs);
                // Each real change of either bound reloads the log at once. Setting StartDate and
                // then EndDate starts two loads, and each reads both dates when it runs.
                _eventLogBgWorker.RunBackgroundTask();
            }
        }
        #endregion

        #region EndDate
        public static readonly PropertyChangedEventArgs _endDateEventArgs = ObservableHelper.CreateArgs<AuditViewModel>(x => x.EndDate);

        /// <summary>
        /// Gets/Sets the Date of the End Date of the range
        /// </summary>
        private DateTime _endDate = GlobalFunctions.LastOfMonth(DateTime.Now);
        public DateTime EndDate
        {
            get  { return _endDate; }
            set
            {
                if (_endDate == value)
                    return;

                _endDate = value;
                NotifyPropertyChanged(_endDateEventArgs);
                _eventLogBgWorker.RunBackgroundTask();
            }
        }
        #endregion
        #endregion //Properties

        #region Commands

        #region ViewDetailCommand
        /// <summary>
        /// Returns the command that, when invoked, attempts to load the View detail for Selected Event.
        /// </summary>
        public SimpleCommand<object, object> ViewDetailCommand { get; private set; }

        private bool CanExecuteViewDetailCommand
        {
            get
            {
                //check that an SelectedEvent has been selected
                if (SelectedEvent != null)
                    return true;

                return false;
            }
        }

        private void ExecuteViewDetailCommand()
        {
            // The using block disposes the detail view model after ShowDialog returns or throws.
            using (var auditDetailsViewModel = new AuditDetailViewModel())
            {
                try
                {
                    auditDetailsViewModel.SelectedEvent = SelectedEvent;
                    _uiVisualizerService.ShowDialog("Common.GenericWindow", auditDetailsViewModel);
                }
                catch (Exception ex)
                {
                    // On failure, the exception is passed to CheckExceptionType together with
                    // GlobalException, its message is shown, and it is logged under
                    // EventCategory.General. The other commands handle errors the same way.
                    ExceptionHelper.CheckExceptionType(ex, typeof(GlobalException));
                    _messageBoxService.ShowError(ex.Message);
                    CurrentClientHelper.ClientAudit.LogException(ex, EventCategory.General);
                }
            }
        }


        #endregion // ViewDetailCommand

        #region ToggleRowDetailsCommand
        /// <summary>
        /// Returns the command that, when invoked, attempts to toggle RowDetails display.
        /// </summary>
        public SimpleCommand<object, object> ToggleRowDetailsCommand { get; private set; }

        private bool CanExecuteToggleRowDetailsCommand
        {
            get
            {
                return true;
            }
        }

        private void ExecuteToggleRowDetailsCommand()
        {
            try
            {
                // The flag is flipped before ShowHideRowDetailsText is notified so that the text
                // reads the new state. Going from false to true changes it from "Show Row Details"
                // to "Hide Row Details".
                CanShowRowDetails = !CanShowRowDetails;

                //call the method that toggles it
                DisplayRowDetail();
                NotifyPropertyChanged(_showHideRowDetailsTextEventArgs);
            }
            catch (Exception ex)
            {
                ExceptionHelper.CheckExceptionType(ex, typeof(GlobalException));
                _messageBoxService.ShowError(ex.Message);
                CurrentClientHelper.ClientAudit.LogException(ex, EventCategory.General);
            }

        }


        private void DisplayRowDetail()
        {
            ShowRowDetails = !ShowRowDetails;
        }
        #endregion // ToggleRowDetails

        #region RefreshGridCommand
        /// <summary>
        /// Returns the command that, when invoked, refreshes the grid.
        /// </summary>
        public SimpleCommand<object, object> RefreshGridCommand { get; private set; }

        private bool CanExecuteRefreshGridCommand
        {
            get
            {
                return true;
            }
        }

        private void ExecuteRefreshGridCommand()
        {
            try
            {
                // This runs the same fetch as a date change, using the current StartDate and
                // EndDate.
                _eventLogBgWorker.RunBackgroundTask();
            }
            catch (Exception ex)
            {
                ExceptionHelper.CheckExceptionType(ex, typeof(GlobalException));
                _messageBoxService.ShowError(ex.Message);
                CurrentClientHelper.ClientAudit.LogException(ex, EventCategory.General);
            }

        }

        #endregion // RefreshGridCommand

        #region PrintReportCommand
        /// <summary>
        /// Returns the command that, when invoked, attempts to print Grid Events Report.
        /// </summary>
        public SimpleCommand<object, object> PrintReportCommand { get; private set; }


        private bool CanExecutePrintReportCommand
        {
            get
            {
                return true;
            }
        }

        private void ExecutePrintReportCommand()
        {
            try
            {
                // The AuditEventReport type is sent to Mediator listeners under the
                // "Report.LoadReportViewMessage" key. No dates or selection go with it.
                Mediator.Instance.NotifyColleagues("Report.LoadReportViewMessage", ReportType.AuditEventReport);
            }
            catch (Exception ex)
            {
                ExceptionHelper.CheckExceptionType(ex, typeof(GlobalException));
                _messageBoxService.ShowError(ex.Message);
                CurrentClientHelper.ClientAudit.LogException(ex, EventCategory.General);
            }

        }
        #endregion // PrintReportCommand

        #endregion // Commands

        #region Private Methods

        #region Background worker methods
        private void SetUpBackgroundWorker()
        {
            try
            {
                // The first delegate reads StartDate and EndDate at run time and fetches the
                // matching logs. The second applies that list to the grid collection and then
                // re-establishes SelectedEvent.
                _eventLogBgWorker = new BackgroundTaskManager<AddRangeObservableCollection<DOEventLog>, List<DOEventLog>>(
                    args =>
                    {
                        List<DOEventLog> eventLog =
                            CurrentClientHelper.ClientAudit.GetEventLogs(StartDate, EndDate);

                        return eventLog;
                    },
                    result =>
                    {
                        //reset the selected event after the list refresh, so that the datagrid works correctly
                        int selectedIndex = 0;
                        // selectedIndex stays 0 when nothing was selected, and IndexOf gives -1 if
                        // the old object is not in the collection. When there was no prior
                        // selection, the last item of a non-empty result is chosen.
                        DOEventLog previousEvent = null;

                        if (SelectedEvent != null)
                        {
                            previousEvent = SelectedEvent;
                            selectedIndex = AuditsAfterFilter.IndexOf(previousEvent);
                        }

                        //empty the observable collection
                        AuditsAfterFilter.Clear();

                        //add the results of the background search to our main collection
                        AuditsAfterFilter.AddRange(result);

                        //Set the selected event to old event
                        if (previousEvent != null)
                        {
                            // Matching by EventLogID finds the event in the new list whether or
                            // not it is the same object, even if its position moved. If the result
                            // is empty, SelectedEvent keeps the old object.
                            var eventLog = AuditsAfterFilter.FirstOrDefault(x => x.EventLogID == previousEvent.EventLogID);

                            if (eventLog != null)
                            {
                                SelectedEvent = eventLog;
                            }
                            else
                            {
                                //then try and setting it to the same selection as the eventLog
                                if (AuditsAfterFilter.Count > 0)
                                {
                                    //if OLD index bigger than the new one ...
                                    if (selectedIndex > 0 && selectedIndex > AuditsAfterFilter.Count - 1)
                                    {
                                        //now default to the last one in the list
                                        selectedIndex--;
                                    }

                                    // Example: old index 3 with 3 new items gives 3 > 2, so the
                                    // index drops to 2, the last item. Old index 5 with 3 items
                                    // drops only to 4, so the access lands in the catch, which
                                    // selects the first item. An IndexOf result of -1 reaches the
                                    // catch the same way.
                                    try
                                    {
                                        SelectedEvent = AuditsAfterFilter[selectedIndex];
                                    }
                                    catch (ArgumentOutOfRangeException)
                                    {
                                        SelectedEvent = AuditsAfterFilter[0];
                                    }
                                }
                            }
                        }
                        else if (AuditsAfterFilter.Count > 0)
                        {
                            // Set the last one as default.
                            SelectedEvent = AuditsAfterFilter[AuditsAfterFilter.Count - 1];
                        }
                    }
                    );
            }
            catch (Exception exception)
            {
                // A failure while building the task manager is shown with the full exception text
                // instead of only the message.
                ExceptionHelper.CheckExceptionType(exception, typeof(GlobalException));
                CurrentClientHelper.ClientAudit.LogException(exception, EventCategory.General);
                _messageBoxService.ShowError(exception.ToString());
            }

        }
        #endregion
        #endregion  // Private Methods
    }
}
