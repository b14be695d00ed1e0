/*
 * Lets the user pick a month of the current financial year and run depreciation for it. The
 * constructor sets the current item of the default view over Months to the month after the last
 * processed one, or else to the first month. ProcessDepreciationCommand runs the client call for
 * the selected date in a modal progress window and then reports success or logs the failure. It
 * then asks the asset grid to refresh and drops the cached settings, so LastProcessDep is read
 * again.
 */
using System;
using System.Linq;
using System.ComponentModel;
using System.Windows.Data;
using Cinch;
using System.Windows.Threading;
using MEFedMVVM.ViewModelLocator;
using System.ComponentModel.Composition;
using Infusion.ViewModels.Helpers;
using System.Windows.Controls;
using System.Windows;
using Infusion.BFClient;
using Infusion.CommonUtilities.Helpers;
using Infusion.CommonUtilities;
using Infusion.CommonUtilities.Exceptions;

namespace Infusion.ViewModels
{
    [ExportViewModel("ProcessDepreciationViewModel")]
    public class ProcessDepreciationViewModel : InfViewModelBase
    {
        /// <summary>
        /// Default WPF view over Months. Its CurrentItem is the selected month that the process
        /// command reads.
        /// </summary>
        ICollectionView _monthsCollectionView;

        #region Constructor
        public ProcessDepreciationViewModel()
        {
            DisplayName = "Process Depreciation";
            IsFloat = true;
            // Setup the ProcessDepreciation command
            ProcessDepreciationCommand = new SimpleCommand<object, object>(
                 x => CanExecuteProcessDepreciationCommand,
                 x => ExecuteProcessDepreciationCommand());

            CancelCommand = new SimpleCommand<object, object>(
                 x => CanExecuteCancelCommand,
                 x => ExecuteCancelCommand());


            // Reading Months here builds the list from the financial-year setting on first access.
            _monthsCollectionView = System.Windows.Data.CollectionViewSource.GetDefaultView(Months);

            //Set the CurrentItem of the CollectionView to either the last month that depreciation 
            //has been run or the first month of the new financial year if no depreciation has been run.
            if (DepreciationHasProcessed)
            {
                //'Last Proc' is Depreciation LastProcessed.
                DateTime lastProcDate = Months.FirstOrDefault(x => x.Date == LastProcessDep.Date);

                // FirstOrDefault returns default(DateTime), the smallest DateTime, when no month
                // equals the last-processed date. In that case this test fails and the first month
                // is selected.
                if (lastProcDate > GlobalConstants.MinimumDate)
                {
                    _monthsCollectionView.MoveCurrentTo(lastProcDate);

                    //The CurrentItem is not the last item in the Months collection so move to the next
                    //month so that users do not have to. E.g. if depreciation is processed for 31-Jul,
                    // then automatically move the collection on to 31-Aug so that the next month to process is 
                    //already selected.
                    if (lastProcDate != Months[11])
                        _monthsCollectionView.MoveCurrentToNext();
                }
                else
                    _monthsCollectionView.MoveCurrentToPosition(0);
                    
            }
            else
                _monthsCollectionView.MoveCurrentToPosition(0); 
        }
        #endregion

        #region Cancel Command
        /// <summary>
        /// Always true, so Cancel is never disabled.
        /// </summary>
        private bool CanExecuteCancelCommand
        {
            get
            {
                return true;
            }
        }
        public SimpleCommand<object, object> CancelCommand
        {
            get;
            private set;
        }

        void ExecuteCancelCommand()
        {
            try
            {
                CloseActivePopUpCommand.Execute(false);
            }
            catch (Exception ex)
            {
                ExceptionHelper.CheckExceptionType(ex, typeof(GlobalException));

                _messageBoxService.ShowError("CancelCommand Error:" + ex.Message);
                CurrentClientHelper.ClientAudit.LogException(ex, EventCategory.User);
            }
        }
        #endregion

        #region Process Depreciation Command

        /// <summary>
        /// False only when no month is current in the view.
        /// </summary>
        bool CanExecuteProcessDepreciationCommand
        {
            get
            {
                return !(_monthsCollectionView.CurrentItem == null);
            }
        }

        public SimpleCommand<object, object> ProcessDepreciationCommand
        {
            get;
            private set;
        }

        void ExecuteProcessDepreciationCommand()
        {
            IProgressContext progressContext;

            try
            {
                progressContext = _uiVisualizerService.CreateProgressWindow("Common.ProgressDialog", null);
                progressContext.UpdateStatus("Processing depreciation. Please wait ...");
                // The job casts the current item to DateTime and passes it to ProcessDepreciation.
                // After ShowDialog returns, the code treats a non-null Error as a failed run.
                progressContext.StartJob(() => CurrentClientHelper.ClientFixedAsset.ProcessDepreciation((DateTime)_monthsCollectionView.CurrentItem), true);

                progressContext.ShowDialog();

                if (progressContext.Error == null)
                {
                    _messageBoxService.ShowInformation("Depreciation has been processed.");
                    // Raising these lets bindings re-read the last-processed date and the
                    // processed flag.
                    NotifyPropertyChanged(_lastProcessDepEventArgs);
                    NotifyPropertyChanged(_depreciationHasProcessedEventArgs);
                }
                else
                {
                    // A failed run is logged under the Depreciation category, and the message only
                    // points the user to the audit log.
                    CurrentClientHelper.ClientAudit.LogException(progressContext.Error, EventCategory.Depreciation);

                    _messageBoxService.ShowInformation(
                        string.Format("Depreciation has NOT been processed.{0}Please check the audit log for more detail.", Environment.NewLine));
                }

                // Sent whether or not the run succeeded, so a listening asset grid reloads in both
                // cases.
                Mediator.Instance.NotifyColleagues<bool>("FixedAsset.RefreshAssetGrid ", true);
                //Force the reloading of the Setting Object.
                CurrentApplicationSettingContext = null;
                // Raised again after the settings are dropped, so LastProcessDep is read from
                // reloaded settings.
                NotifyPropertyChanged(_lastProcessDepEventArgs);
            }
            catch (Exception ex)
            {
                // Errors from creating or showing the progress window land here. They are checked
                // against GlobalException, logged under User and shown.
                ExceptionHelper.CheckExceptionType(ex, typeof(GlobalException));

                CurrentClientHelper.ClientAudit.LogException(ex, EventCategory.User);

                _messageBoxService.ShowError("ProcessDepreciationCommand Error:" + ex.Message);
            }
        }
        #endregion

        #region Months
        ObservableCollectionWrapper<DateTime> _months;
        public static readonly PropertyChangedEventArgs _monthsEventArgs = ObservableHelper.CreateArgs<ProcessDepreciationViewModel>(x => x.Months);

        /// <summary>
        /// Built once, on first read, from the financial-year start to eleven months later, passed
        /// to GetDateRange with true. The constructor reads Months[11] as the final month, so
        /// twelve entries are expected. The cached list is not rebuilt when the settings reload.
        /// </summary>
        public ObservableCollectionWrapper<DateTime> Months
        {
            get
            {
                if (_months == null)
                    _months = new ObservableCollectionWrapper<DateTime>(CurrentApplicationSettingContext.System_FinancialYear.GetDateRange(
                        CurrentApplicationSettingContext.System_FinancialYear.AddMonths(11), true));

                return _months;
            }
            set
            {
                if (_months == value)
                    return;

                _months = value;
                NotifyPropertyChanged(_monthsEventArgs);
            }
        }
        #endregion

        #region LastProcessDep
        public static readonly PropertyChangedEventArgs _lastProcessDepEventArgs = ObservableHelper.CreateArgs<ProcessDepreciationViewModel>(x => x.LastProcessDep);

        /// <summary>
        /// Reads the last-processed date from the settings and caps it at endOfYear, the last day
        /// of the month eleven months after the year start. For a year starting in month M, any
        /// later date becomes the last day of month M+11.
        /// </summary>
        public DateTime LastProcessDep
        {
            get
            {
                DateTime lastProcessDep = CurrentApplicationSettingContext.FixedAsset_DepreciationLastProcessed;
                DateTime endOfYear = CurrentApplicationSettingContext.System_FinancialYear.AddMonths(
                    11).LastOfMonth();

                //If the LastProcDate falls after what is considered the end of the financial year, then ensure that the end date is
                //used instead.
                if (lastProcessDep > endOfYear)
                    lastProcessDep = endOfYear;

                return lastProcessDep;
            }
        }
        #endregion

        /// <summary>
        /// True unless the capped last-processed date equals MinimumDate, the marker for no run
        /// yet.
        /// </summary>
        public bool DepreciationHasProcessed
        {
            get
            {
                if (LastProcessDep != GlobalConstants.MinimumDate)
                    return true;
                else
                    return false;
            }
        }

        #region ProcessDepreciationBackground
        void ProcessDepreciationBackground(IProgressContext progressContext)
        {

        }
        #endregion

        #region DepreciationHasProcessedEventArgs
        /// <summary>
        /// Raised after a successful run so bindings to DepreciationHasProcessed refresh.
        /// </summary>
        public static readonly PropertyChangedEventArgs _depreciationHasProcessedEventArgs = ObservableHelper.CreateArgs<ProcessDepreciationViewModel>(x => x.DepreciationHasProcessed);
        #endregion
    }
}
