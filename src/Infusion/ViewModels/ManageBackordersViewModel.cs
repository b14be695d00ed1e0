/*
 * Document view model that lists customer backorders within a StartDate to EndDate window and lets
 * the user edit, delete, hold, unhold and fill them. Loading goes through a BackgroundTaskManager
 * built in the constructor: its worker fetches results for the current dates, and its result
 * action replaces the contents of PendingBackorders. Commands that change data, every date change
 * and a Mediator refresh message all end by calling RefreshBackorders. SelectedBackorder, a single
 * row, drives editing. SelectedBackorders, a multi-row selection, drives delete, hold and unhold,
 * while Fill depends only on the list having rows.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using MEFedMVVM.ViewModelLocator;
using Cinch;
using Infusion.BFClient;
using Infusion.BFProxy;
using Infusion.CommonUtilities;
using Infusion.CommonUtilities.Exceptions;
using Infusion.CommonUtilities.Helpers;
using Infusion.DataObjects.Customers;
using Infusion.DataObjects.Helpers;
using Infusion.ViewModels.Helpers;

namespace Infusion.ViewModels
{
    public class ManageBackordersViewModel : InfViewModelBase
    {
        /// <summary>
        /// Runs the backorder fetch as a background task and passes the fetched list to the result
        /// action, which fills PendingBackorders.
        /// </summary>
        private BackgroundTaskManager<List<DOCustomerBackorderResult>, List<DOCustomerBackorderResult>> _bgWorker;
        /// <summary>
        /// Created on the first load only; later loads clear and refill this same instance rather
        /// than replacing it.
        /// </summary>
        private AddRangeObservableCollection<DOCustomerBackorderResult> _pendingBackorders;
        public static readonly PropertyChangedEventArgs _pendingBackordersEventArgs
            = InfObservableHelper.CreateArgs<ManageBackordersViewModel>(x => x.PendingBackorders);
        /// <summary>
        /// Created empty in the constructor; the commands here only read it to pick which rows to
        /// act on.
        /// </summary>
        private ObservableCollection<DOCustomerBackorderResult> _selectedBackorders;
        public static readonly PropertyChangedEventArgs _selectedBackordersEventArgs
            = InfObservableHelper.CreateArgs<ManageBackordersViewModel>(x => x.SelectedBackorders);
        /// <summary>
        /// Minimum date is a sentinel meaning "not yet resolved"; the StartDate getter swaps it for
        /// a date from settings or the calendar.
        /// </summary>
        private DateTime _startDate = GlobalConstants.MinimumDate;
        public static readonly PropertyChangedEventArgs _startDateEventArgs
            = ObservableHelper.CreateArgs<ManageBackordersViewModel>(x => x.StartDate);
        /// <summary>
        /// Maximum date plays the same sentinel role for the EndDate getter.
        /// </summary>
        private DateTime _endDate = GlobalConstants.MaximumDate;
        public static readonly PropertyChangedEventArgs _endDateEventArgs
            = ObservableHelper.CreateArgs<ManageBackordersViewModel>(x => x.EndDate);
        private DOCustomerBackorderResult _selectedBackorder;
        public static readonly PropertyChangedEventArgs _selectedBackorderEventArgs
            = InfObservableHelper.CreateArgs<ManageBackordersViewModel>(x => x.SelectedBackorder);


        /// <summary>
        /// The order matters: _bgWorker must exist before RefreshBackorders runs, because
        /// RefreshBackorders calls it without a null check.
        /// </summary>
        public ManageBackordersViewModel()
        {
            EditCommand = new SimpleCommand<object, object>(
                x =>
                CanExecuteEditCommand
                ,
                x =>
                ExecuteEditCommand());
            DeleteCommand = new SimpleCommand<object, object>(
                x =>
                CanExecuteDeleteCommand
                ,
                x =>
                ExecuteDeleteCommand());
            HoldSelectedCommand = new SimpleCommand<object, object>(
                x =>
                CanExecuteHoldSelectedCommand
                ,
                x =>
                ExecuteHoldSelectedCommand());
            UnholdSelectedCommand = new SimpleCommand<object, object>(
                x =>
                CanExecuteUnholdSelectedCommand
                ,
                x =>
                ExecuteUnholdSelectedCommand());
            FillCommand = new SimpleCommand<object, object>(
                x =>
                CanExecuteFillCommand
                ,
                x =>
                ExecuteFillCommand());

            DisplayName = "Backorders";

            IsFloat = false;
            CanFloat = false;

            // Must come before the RefreshBackorders call below, which starts the first load
            // through this worker.
            this.SetupBackordersBackgroundWorker();

            // Set before the first load so the selection-based CanExecute checks have a collection
            // to read.
            SelectedBackorders = new ObservableCollection<DOCustomerBackorderResult>();
            RefreshBackorders();
        }
        #region EditCommand

        private bool CanExecuteEditCommand
        {
            // Edit works on the single focused row, not the multi-selection.
            get { return (SelectedBackorder != null); }
        }

        public SimpleCommand<object, object> EditCommand { get; private set; }

        private void ExecuteEditCommand()
        {
            try
            {
                // Loads the full backorder and its transaction line fresh by ID instead of passing
                // the list row, so the dialog edits current data.
                var vm = new EditCustomerBackOrderViewModel();
                vm.CurrentBackorder = this.CurrentClientHelper.ClientCustomers.GetCustomerBackorderByBackorderID(
                    SelectedBackorder.BackorderID);
                vm.SelectedTransactionLine = this.CurrentClientHelper.ClientProducts.GetProductTransactionLineByLineID(
                    SelectedBackorder.ProductTransactionLineID);

                // ShowDialog returns a nullable bool, so a null result or false (cancel or close)
                // leaves the list as it was.
                bool? dialogResult = _uiVisualizerService.ShowDialog("Common.GenericWindow", vm);

                // User pressed OK
                if (dialogResult.HasValue && dialogResult.Value)
                {
                    RefreshBackorders();
                }
            }
            catch (Exception ex)
            {
                ExceptionHelper.CheckExceptionType(ex, typeof(GlobalException));
                _messageBoxService.ShowError(ex.Message);
                this.CurrentClientHelper.ClientAudit.LogException(ex, EventCategory.UI);
            }
        }

        #endregion

        #region DeleteCommand

        private bool CanExecuteDeleteCommand
        {
            get
            {
                // Delete acts on the whole multi-selection, so it needs at least one selected row.
                return SelectedBackorders != null && SelectedBackorders.Count > 0;
            }
        }

        public SimpleCommand<object, object> DeleteCommand { get; private set; }

        private void ExecuteDeleteCommand()
        {
            try
            {
                var okToContinue = false;
                var message = "Are you sure you want to delete the selected invoices?";
                // Singular wording when exactly one row is selected, plural for two or more.
                if (SelectedBackorders.Count == 1)
                {
                    message = "Are you sure you want to delete the selected invoice?";
                }
                // Prompt first
                if (_messageBoxService.ShowYesNo(message, CustomDialogIcons.Question)
                    == CustomDialogResults.Yes)
                {
                    okToContinue = true;
                }

                if (okToContinue)
                {
                    // Lines are deleted by their ProductTransactionLineID, one per selected row,
                    // not by BackorderID.
                    CurrentClientHelper.ClientCustomers.DeleteCustomerBackorderLines(
                        SelectedBackorders.Select(x => x.ProductTransactionLineID).ToList());
                    RefreshBackorders();
                    // The confirmation is shown after the reload has been requested, so the list
                    // may already be updating behind it.
                    _messageBoxService.ShowInformation("The selected backorders have been deleted.");
                }
            }
            catch (Exception ex)
            {
                ExceptionHelper.CheckExceptionType(ex, typeof(GlobalException));
                _messageBoxService.ShowError(ex.Message);
                this.CurrentClientHelper.ClientAudit.LogException(ex, EventCategory.UI);
            }


        }

        #endregion

        #region HoldSelectedCommand

        private bool CanExecuteHoldSelectedCommand
        {
            // Enabled when at least one selected row is not yet held; rows that are already held
            // are filtered out when the command runs.
            get { return SelectedBackorders != null && SelectedBackorders.Any(x => !x.IsHeld); }
        }

        public SimpleCommand<object, object> HoldSelectedCommand { get; private set; }

        private void ExecuteHoldSelectedCommand()
        {
            try
            {
                using(new WaitCursor())
                {
                    // Only the unheld rows' line IDs are sent, with true to hold them; for
                    // example, three selected rows with one already held sends two IDs.
                    CurrentClientHelper.ClientCustomers.HoldUnholdBackorderLines(
                        SelectedBackorders.Where(x => !x.IsHeld).Select(y => y.ProductTransactionLineID).ToList(), true);

                    RefreshBackorders();
                }
            }
            catch (Exception ex)
            {
                ExceptionHelper.CheckExceptionType(ex, typeof(GlobalException));
                _messageBoxService.ShowError(ex.Message);
                this.CurrentClientHelper.ClientAudit.LogException(ex, EventCategory.UI);
            }
        }

        #endregion

        #region UnholdSelectedCommand

        private bool CanExecuteUnholdSelectedCommand
        {
            // Mirror of the hold check: enabled when at least one selected row is currently held.
            get { return SelectedBackorders != null && SelectedBackorders.Any(x => x.IsHeld); }
        }

        public SimpleCommand<object, object> UnholdSelectedCommand { get; private set; }

        private void ExecuteUnholdSelectedCommand()
        {
            try
            {
                using(new WaitCursor())
                {
                    // Only the held rows' line IDs are sent, with false to release them.
                    CurrentClientHelper.ClientCustomers.HoldUnholdBackorderLines(
                        SelectedBackorders.Where(x => x.IsHeld).Select(y => y.ProductTransactionLineID).ToList(), false);
                    RefreshBackorders();
                }
            }
            catch (Exception ex)
            {
                ExceptionHelper.CheckExceptionType(ex, typeof(GlobalException));
                _messageBoxService.ShowError(ex.Message);
                this.CurrentClientHelper.ClientAudit.LogException(ex, EventCategory.UI);
            }
        }

        #endregion

        #region FillCommand

        private bool CanExecuteFillCommand
        {
            // Fill acts on all pending backorders, not the selection, so it only needs the list to
            // be non-empty.
            get { return PendingBackorders != null && PendingBackorders.Count > 0; }
        }

        public SimpleCommand<object, object> FillCommand { get; private set; }

        private void ExecuteFillCommand()
        {
            try
            {
                // The first dialog collects the invoice date; nothing further happens unless the
                // user confirms it with OK.
                var vm = new CustomerBackorderInvoiceViewModel();

                bool? dialogResult = _uiVisualizerService.ShowDialog("Common.GenericWindow", vm);
                // User pressed OK
                if (dialogResult.HasValue && dialogResult.Value)
                {
                    // The second view model carries the chosen invoice date into the fill dialog.
                    var pbvm = new CustomerPendingBackorderInvoiceViewModel();
                    pbvm.InvoiceDate = vm.InvoiceDate;
                    //Use progress dialog to allow user to understand what is going on.
                    IProgressContext progressContext = _uiVisualizerService.CreateProgressWindow(
                        "Common.ProgressDialog", null);
                    progressContext.UpdateStatus("Filling Back Orders. Please wait ...");
                    // The delegate builds the fillable backorder list for pbvm while the progress
                    // window stays up; the true argument asks for a completion message box.
                    progressContext.StartJob(
                        // The worker delegate to be executed asynchronously to the UI thread
                        delegate
                            {
                                //Refresh Backorder
                                pbvm.PendingBackorders = new AddRangeObservableCollection<DOCustomerBackorder> ( this.CurrentClientHelper.ClientCustomers.GenerateFillableBackorders());
                            }, true // show the completion message box
                        );
                    // Shown modally, so Error can be checked once the job has finished and the
                    // window has closed.
                    progressContext.ShowDialog();
                    // If there was an error with the worker delegate, report it and do not continue onwards
                    if (progressContext.Error != null)
                    {
                        // A worker failure shows a generic message and stops here, without opening
                        // the fill dialog or reloading.
                        _messageBoxService.ShowError(
                            string.Format("There was a problem filling backorders."));
                        return;
                    }
                    // The fill dialog opens only when something can be filled, and the list is
                    // reloaded afterwards whatever that dialog returns.
                    if (pbvm.PendingBackorders.Count > 0)
                    {
                        _uiVisualizerService.ShowDialog("Common.GenericWindow", pbvm);
                        RefreshBackorders();
                    }
                    else
                    {
                        _messageBoxService.ShowInformation("No backorders are able to be filled.");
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

        #endregion

        public AddRangeObservableCollection<DOCustomerBackorderResult> PendingBackorders
        {
            get { return _pendingBackorders; }
            // Raises a change notification only when a different collection instance is assigned;
            // clearing or adding items goes through the collection's own events.
            set
            {
                if (_pendingBackorders == value)
                {
                    return;
                }
                _pendingBackorders = value;
                NotifyPropertyChanged(_pendingBackordersEventArgs);
            }
        }

        public ObservableCollection<DOCustomerBackorderResult> SelectedBackorders
        {
            get { return _selectedBackorders; }
            set
            {
                if (_selectedBackorders == value)
                {
                    return;
                }
                _selectedBackorders = value;
                NotifyPropertyChanged(_selectedBackordersEventArgs);
            }
        }

        /// <summary>
        /// The getter resolves the sentinel lazily and stores the result in _startDate, so the
        /// lookup runs only until a real date is held; it raises no notification when it does this.
        /// </summary>
        public DateTime StartDate
        {
            get
            {
                if (_startDate == GlobalConstants.MinimumDate)
                {
                    // Get the From Date from the settings
                    DateTime setStartDate = CurrentApplicationSettingContext.System_TransDateFrom;
                    // Either sentinel stored in settings counts as "no date configured".
                    if (setStartDate == GlobalConstants.MinimumDate || setStartDate == GlobalConstants.MaximumDate)
                    {
                        // Don't have a batch date set - show from the first of this month
                        // unless we are before the start of this financial year, then show 
                        // form the first of the financial year
                        if (DateTime.Now < CurrentApplicationSettingContext.System_FinancialYear)
                        {
                            _startDate = GlobalFunctions.FirstOfMonth(DateTime.Now);
                        }
                        else
                        {
                            _startDate = CurrentApplicationSettingContext.System_FinancialYear;
                        }
                    }
                    else
                    {
                        // Use the date from the settings table
                        _startDate = setStartDate;
                    }
                }
                return _startDate;
            }
            set
            {
                if (_startDate == value)
                {
                    return;
                }
                // Each distinct new date raises a change notification and then reloads with the
                // new range; setting the same value does neither.
                _startDate = value;
                this.NotifyPropertyChanged(_startDateEventArgs);
                this.RefreshBackorders();
            }
        }


        /// <summary>
        /// Works like StartDate: the getter swaps the maximum-date sentinel for a setting or the
        /// calendar and keeps the result in _endDate.
        /// </summary>
        public DateTime EndDate
        {
            get
            {
                if (_endDate == GlobalConstants.MaximumDate)
                {
                    // Get the To Date from the settings
                    DateTime setEndDateFrom = CurrentApplicationSettingContext.System_TransDateTo;
                    // Either sentinel in System_TransDateTo falls back to the last day of the
                    // current month.
                    if (setEndDateFrom == GlobalConstants.MaximumDate || setEndDateFrom == GlobalConstants.MinimumDate)
                    {
                        // Don't have a batch date set - show until end of this month
                        _endDate = GlobalFunctions.LastOfMonth(DateTime.Now);
                    }
                    else
                    {
                        // USe the date from the settings table
                        _endDate = setEndDateFrom;
                    }
                }
                return _endDate;
            }
            set
            {
                if (_endDate == value) return;
                // As with StartDate, only a real change notifies and triggers a reload.
                _endDate = value;
                this.NotifyPropertyChanged(_endDateEventArgs);
                this.RefreshBackorders();
            }
        }

        public DOCustomerBackorderResult SelectedBackorder
        {
            get { return _selectedBackorder; }
            set
            {
                if (_selectedBackorder == value)
                {
                    return;
                }
                _selectedBackorder = value;
                NotifyPropertyChanged(_selectedBackorderEventArgs);
            }
        }

        private void SetupBackordersBackgroundWorker()
        {
            try
            {
                // The worker reads StartDate and EndDate when it runs, so the first fetch is also
                // what first resolves both dates from settings.
                this._bgWorker =
                    new BackgroundTaskManager<List<DOCustomerBackorderResult>,
                        List<DOCustomerBackorderResult>>(
                        // The background worker method
                        // we can return whatever we want from it (List<DOCustomerBackorderResult> here)
                        delegate(List<DOCustomerBackorderResult> args)
                        {
                            //0 denotes to fetch all.
                            var result = this.CurrentClientHelper.ClientCustomers.GetCustomerBackorderResults(0,
                                                                                                              this.
                                                                                                                  StartDate,
                                                                                                              this.
                                                                                                                  EndDate);
                            // This result then gets fed back into the result action:
                            return result;
                        },
                        // The result action that uses the result (which is a List<DOCustomerBackorderResult>)
                        delegate(List<DOCustomerBackorderResult> result)
                        {
                            // Refresh the BackorderView
                            if (this.PendingBackorders == null)
                            {
                                // Built only when the first result arrives, so PendingBackorders
                                // stays null until then and FillCommand stays disabled.
                                this.PendingBackorders = new AddRangeObservableCollection<DOCustomerBackorderResult>();
                            }
                            // Clearing before AddRange means each refresh shows exactly the latest
                            // fetch, with no rows left over from an earlier date range.
                            this.PendingBackorders.Clear();
                            this.PendingBackorders.AddRange(result);

                        }
                        );
            }
            catch (Exception ex)
            {
                // Unlike the command handlers, this one logs first and then shows the full
                // exception text rather than just its message.
                ExceptionHelper.CheckExceptionType(ex, typeof(GlobalException));
                this.CurrentClientHelper.ClientAudit.LogException(ex, EventCategory.UI);
                _messageBoxService.ShowError(ex.ToString());
            }
        }

        /// <summary>
        /// Every reload path goes through here, so each one reuses the same worker and result
        /// action.
        /// </summary>
        private void RefreshBackorders()
        {
            this._bgWorker.RunBackgroundTask();
        }

        /// <summary>
        /// Runs whenever any colleague broadcasts this exact message key through the Mediator, so
        /// other screens can request a reload of this list.
        /// </summary>
        [MediatorMessageSink("Customers.RefreshManageBackordersMessage")]
        private void Customers_RefreshManageBackordersMessageSink(bool dummy)
        {
            this.RefreshBackorders();
        }
    }
}
