/*
 * Lets the user pick a revaluation date inside the current financial year and, after a Yes/No
 * confirmation, runs the client's foreign currency revaluation for that date behind a progress
 * window. The constructor sets the year window from the application's financial year setting, with
 * the end exactly one year after the start. The command's can-execute check compares
 * RevaluationDate against that window. The execute method copies the date before starting the job,
 * shows the progress dialog, and then reports success or a generic error based on the progress
 * context's Error.
 */
using System;
using System.Linq.Expressions;
using Cinch;
using Infusion.CommonUtilities.Exceptions;
using Infusion.CommonUtilities.Helpers;
using Infusion.DataObjects.Helpers;

namespace Infusion.ViewModels
{
    public class FinForeignCurrencyRevaluationViewModel : InfViewModelBase
    {
        #region Private Fields

        /// <summary>
        /// Created once per type, so every change notification for this property reuses the same
        /// event args instance.
        /// </summary>
        public static readonly System.ComponentModel.PropertyChangedEventArgs _revaluationDateEventArgs =
               InfObservableHelper.CreateArgs<FinForeignCurrencyRevaluationViewModel>(
           x => x.RevaluationDate);


        private DateTime _financialYear;
        public static readonly System.ComponentModel.PropertyChangedEventArgs _financialYearEventArgs =
               InfObservableHelper.CreateArgs<FinForeignCurrencyRevaluationViewModel>(
           x => x.FinancialYear);

        private DateTime _financialYearEnd;
        public static readonly System.ComponentModel.PropertyChangedEventArgs _financialYearEndEventArgs =
             InfObservableHelper.CreateArgs<FinForeignCurrencyRevaluationViewModel>(
           x => x.FinancialYearEnd);

        /// <summary>
        /// Defaults to the current local date and time, so the command starts enabled only if now
        /// falls inside the financial year window.
        /// </summary>
        private DateTime _revaluationDate = DateTime.Now;

        #endregion

        #region Constructor

        public FinForeignCurrencyRevaluationViewModel()
        {
            DisplayName = "Foreign Currency Revaluation";
            PerformRevaluationCommand = new SimpleCommand<object, object>(x => CanExecutePerformRevaluationCommand, x => ExecutePerformRevaluationCommand());
            FinancialYear = CurrentApplicationSettingContext.System_FinancialYear;
            // The end keeps the time-of-day part of the setting, so the window spans exactly one
            // calendar year from the start value.
            FinancialYearEnd = CurrentApplicationSettingContext.System_FinancialYear.AddYears(1);
        }


        #endregion

        #region Commands

        bool CanExecutePerformRevaluationCommand
        {
            get
            {
                // The window excludes its start and includes its end: a date equal to
                // FinancialYear disables the command, while one equal to FinancialYearEnd enables
                // it. The time of day counts in both comparisons.
                return RevaluationDate > FinancialYear && RevaluationDate <= FinancialYearEnd;
            }
        }
        public SimpleCommand<object, object> PerformRevaluationCommand { get; private set; }



        void ExecutePerformRevaluationCommand()
        {
            // This catch handles failures in the confirmation or the window setup; the outcome of
            // the revaluation job itself is read from progressWindow.Error below.
            try
            {
                if (_messageBoxService.ShowYesNo(string.Format("Financial Journals will be created.{0}" +
                    "Are you sure?",
                   Environment.NewLine),
                  CustomDialogIcons.Question) == CustomDialogResults.Yes)
                {


                    IProgressContext progressWindow = _uiVisualizerService.CreateProgressWindow("Common.ProgressDialog");
                    // Keeps the dialog visible for at least two seconds, even when the job
                    // finishes sooner.
                    progressWindow.MinDisplayTime = new TimeSpan(0, 0, 2);
                    progressWindow.UpdateStatus("Foreign Currency Revaluation. Please wait ...");

                    // Copied into a local before the job starts, so the job uses the date
                    // confirmed by the user rather than reading the property later.
                    var revaluationDate = RevaluationDate;
                    progressWindow.StartJob(() =>
                    {
                        CurrentClientHelper.ClientFinancial.PerformForeignCurrencyRevaluations(revaluationDate);
                    },
                    true);

                    progressWindow.ShowDialog();
                    // A non-null Error produces a fixed message; the error's own text is not shown
                    // here.
                    if (progressWindow.Error == null)
                        _messageBoxService.ShowInformation("Foreign Currency Revaluation complete.");
                    else
                        _messageBoxService.ShowError(string.Format("There was a problem revaluating foreign currency."));

                }

            }
            catch (Exception exc)
            {
                ExceptionHelper.CheckExceptionType(exc, typeof(GlobalException));

                _messageBoxService.ShowError(exc.Message);
                CurrentClientHelper.ClientAudit.LogException(exc, CommonUtilities.EventCategory.General);
            }
        }

        #endregion

        #region Properties

        public DateTime RevaluationDate
        {
            get
            {
                return _revaluationDate;
            }
            set
            {
                // Assigning the value already held raises no PropertyChanged.
                if (_revaluationDate == value)
                    return;

                _revaluationDate = value;
                NotifyPropertyChanged(_revaluationDateEventArgs);
            }
        }

        public DateTime FinancialYear
        {
            get
            {
                return _financialYear;
            }
            set
            {
                if (_financialYear == value)
                    return;

                _financialYear = value;
                NotifyPropertyChanged(_financialYearEventArgs);
            }
        }

        public DateTime FinancialYearEnd
        {
            get
            {
                return _financialYearEnd;
            }
            set
            {
                if (_financialYearEnd == value)
                    return;

                _financialYearEnd = value;
                NotifyPropertyChanged(_financialYearEndEventArgs);
            }
        }

        #endregion

        #region Private Methods

        private void ConvertDataModelToViewModel()
        {

        }

        private void ConvertViewModelToDataModel()
        {

        }

        #endregion
    }
}
