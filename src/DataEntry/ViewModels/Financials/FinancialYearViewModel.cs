/*
 * Backs a dialog that picks the financial year start (a year plus a month) and a conversion date,
 * then writes them into the application setting context. Assigning ApplicationSettingContext seeds
 * the selected year and month from stored settings or an April default, so Months must already be
 * filled by the constructor. Outside initial setup, the commands ask for confirmation and save
 * settings through the client helper. During initial setup they only update the context, and
 * ChangeFinancialYear is the one call made on the server side. Each path that goes ahead closes
 * the active popup, and the rules on the SelectedYear wrapper feed IsValid.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using Cinch;
using Infusion.CommonUtilities;
using Infusion.CommonUtilities.Exceptions;
using Infusion.CommonUtilities.Helpers;
using Infusion.DataObjects.Transient;
using Infusion.DataObjects.Helpers;
using MEFedMVVM.ViewModelLocator;

namespace Infusion.ViewModels
{
    [ExportViewModel("FinancialYearViewModel", true)]
    public class FinancialYearViewModel : InfValidatingViewModelBase, ISetupViewModel
    {

        #region Data Wrappers

        /// <summary>
        /// Captured once in the constructor and checked by IsValid, so every wrapper it holds must
        /// exist before it is captured.
        /// </summary>
        private IEnumerable<DataWrapperBase> _cachedListOfDataWrappers;

        #endregion

        #region Rules

        /// <summary>
        /// The predicate returns true, the case the error message reports, when the selected year's
        /// date is below GlobalConstants.MinimumDate, which is the state of an unset year.
        /// </summary>
        static readonly SimpleRule _selectedYearRule = new SimpleRule("DataValue", "Please enter a valid Financial Year.",
                domainObject =>
                {
                    DataWrapper<DateTime> typedtarget = ((DataWrapper<DateTime>)domainObject);
                    if (typedtarget.DataValue < GlobalConstants.MinimumDate)
                        return true;
                    return false;
                });

        /// <summary>
        /// Attached only in initial setup. It returns true, the case the message reports, when both
        /// dates are set and the selected year falls outside the range from ConversionDate to two
        /// years after it.
        /// </summary>
        static readonly SimpleRule _validFinYearConversionComparison = new SimpleRule("DataValue", string.Format("Please enter a valid Financial Year."),
              domainObject =>
              {
                  
                  DataWrapper<DateTime> typedtarget = ((DataWrapper<DateTime>)domainObject);
                  bool valid = false;
                  FinancialYearViewModel typedEdit = typedtarget.ParentViewModel as FinancialYearViewModel;
                  if (typedtarget.DataValue >= GlobalConstants.MinimumDate && typedEdit.ConversionDate > GlobalConstants.MinimumDate)
                  {
                      // With a conversion date of April 1 in year Y, April 1 of Y+1 passes, while
                      // April 1 of Y+3 or March 1 of Y returns true.
                      if (typedtarget.DataValue < typedEdit.ConversionDate || typedtarget.DataValue > typedEdit.ConversionDate.AddYears(2))
                          valid = true;
                  }
                  return valid;
              });
        #endregion

        #region Construction

        public FinancialYearViewModel()
        {
            OKCommand = new SimpleCommand<object, object>(x=> CanExecuteOKCommand, x=> ExecuteOKCommand());
            ChangeFinYearCommand = new SimpleCommand<object, object>(x=> CanExecuteChangeFinYearCommand, x=> ExecuteChangeFinYearCommand());
            ChangeConversionDateCommand = new SimpleCommand<object, object>(x=> CanExecuteChangeConversionDateCommand, x=> ExecuteChangeConversionDateCommand());
            
            // Created before the wrapper list is cached below, so the list includes this wrapper.
            _selectedYear = new DataWrapper<DateTime>(this, _selectedYearEventArgs);

            _cachedListOfDataWrappers = DataWrapperHelper.GetWrapperProperties<InfValidatingViewModelBase>(this);
            _selectedYear.AddRule(_selectedYearRule);
            // At construction _isInitialSetup is still false; the IsInitialSetup setter adds this
            // rule later when it becomes true.
            if (IsInitialSetup)
                _selectedYear.AddRule(_validFinYearConversionComparison);

            this.CloseRequest += (s, x) => OnViewUnloaded();

            // Fills Months early, because the ApplicationSettingContext setter looks up entries in
            // it.
            GetMonths();
        }
        #endregion

        private bool CanExecuteOKCommand
        {
            get { return true; }
        }

        public SimpleCommand<object, object> OKCommand { get; set; }

        /// <summary>
        /// ExecuteChangeFinYearCommand has its own catch, so this outer handler only sees errors
        /// that escape it.
        /// </summary>
        private void ExecuteOKCommand()
        {
            try
            {
                ExecuteChangeFinYearCommand();
            }
            catch (Exception ex)
            {
                ExceptionHelper.CheckExceptionType(ex, typeof(GlobalException));
                _messageBoxService.ShowError("OKCommand Error:" + ex.Message);
                CurrentClientHelper.ClientAudit.LogException(ex, EventCategory.CommandExecute);
            }
        }


        private bool CanExecuteChangeConversionDateCommand
        {
            get { return true; }
        }

        public SimpleCommand<object, object> ChangeConversionDateCommand { get; private set; }

        private void ExecuteChangeConversionDateCommand()
        {
            try
            {
                // Outside initial setup the change is confirmed and saved at once. During initial
                // setup it is only copied into the context and saved elsewhere.
                if(!_isInitialSetup)
                {
                    if (_messageBoxService.ShowYesNo("Are you sure you want to change the Conversion Date?" + Environment.NewLine + "This cannot be undone without a backup.", CustomDialogIcons.Exclamation) == CustomDialogResults.Yes)
                    {
                        SetConversionDate();
                        CurrentClientHelper.ClientSecurity.SaveApplicationSettings(ApplicationSettingContext);
                        _messageBoxService.ShowInformation("The Conversion Date has been updated.");
                        this.CloseActivePopUpCommand.Execute(true);
                    }
                }
                else
                {
                    SetConversionDate();
                    this.CloseActivePopUpCommand.Execute(true);
                }


             }
            catch (Exception ex)
            {
                ExceptionHelper.CheckExceptionType(ex, typeof(GlobalException));
                _messageBoxService.ShowError(ex.Message);
                CurrentClientHelper.ClientAudit.LogException(ex, EventCategory.CommandExecute);
            }
        }

        private bool CanExecuteChangeFinYearCommand
        {
            get { return true; }
        }

        public SimpleCommand<object, object> ChangeFinYearCommand { get; private set; }

        private void ExecuteChangeFinYearCommand()
        {
            try
            {
                if (!_isInitialSetup)
                {
                    if (_messageBoxService.ShowYesNo("Are you sure you want to change the current Financial Year?" + Environment.NewLine + "This cannot be undone without a backup.", CustomDialogIcons.Exclamation) == CustomDialogResults.Yes)
                    {
                        // The popup closes even when SetFinDate returns false because the user
                        // declined the depreciation prompt.
                        if (SetFinDate())
                        {
                            _messageBoxService.ShowInformation("Financial year has been updated.");
                        }
                        this.CloseActivePopUpCommand.Execute(true);
                    }
                }
                else
                {
                    // SetFinDate may default the conversion date to the new financial year. A
                    // conversion date the user entered then replaces that default.
                    if (SetFinDate() && ConversionDate > GlobalConstants.MinimumDate)
                    {
                        SetConversionDate();
                    }
                    this.CloseActivePopUpCommand.Execute(true);
                }
            }
            catch (Exception ex)
            {
                ExceptionHelper.CheckExceptionType(ex, typeof(GlobalException));
                _messageBoxService.ShowError(ex.Message);
                CurrentClientHelper.ClientAudit.LogException(ex, EventCategory.CommandExecute);
            }
        }

        private DOApplicationSettingContext _applicationSettingContext;
        public DOApplicationSettingContext ApplicationSettingContext
        {
            get { return _applicationSettingContext; }
            set
            {
                _applicationSettingContext = value;
                // Removing before adding keeps a single subscription when the context is assigned
                // more than once.
                _selectedYear.PropertyChanged -= _selectedYear_PropertyChanged;
                _selectedYear.PropertyChanged += _selectedYear_PropertyChanged;
                if (ApplicationSettingContext.System_FinancialYear <= GlobalConstants.MinimumDate)   // not yet set
                {
                    DateTime dt = new DateTime(DateTime.Now.Year, 4, 1);    // default to April
                    // If today is before April 1, this year's April 1 is still ahead, so April 1
                    // of last year is used. From April onward, this year's April 1 is used.
                    dt = dt <= DateTime.Now ? dt : new DateTime(DateTime.Now.Year-1, 4, 1);
                    SelectedYear.DataValue = dt;
                    SelectedMonth = Months.SingleOrDefault(x => x.Month == 4);
                }
                else    // already set
                {
                    // Takes the year from the stored setting and the month from the current
                    // SelectedMonth, then moves SelectedMonth to the stored month.
                    SelectedYear.DataValue = new DateTime(ApplicationSettingContext.System_FinancialYear.Year, SelectedMonth.Month, 1);
                    SelectedMonth = Months.SingleOrDefault(x => x.Month == ApplicationSettingContext.System_FinancialYear.Month);
                }

                // A conversion date at or below MinimumDate counts as unset and leaves
                // ConversionDate unchanged.
                if (ApplicationSettingContext.System_ConversionDate > GlobalConstants.MinimumDate)
                    ConversionDate = ApplicationSettingContext.System_ConversionDate;
            }
        }

        private bool _isInitialSetup;
        public static readonly PropertyChangedEventArgs _isInitialSetupEventArgs = ObservableHelper.CreateArgs<FinancialYearViewModel>(x => x.IsInitialSetup);
        public bool IsInitialSetup
        {
            get { return _isInitialSetup; }
            set
            {
                if (_isInitialSetup == value) return;
                _isInitialSetup = value;
                // Turning the flag back to false does not remove the rule.
                if (value)
                    _selectedYear.AddRule(_validFinYearConversionComparison);
                NotifyPropertyChanged(_isInitialSetupEventArgs);
            }
        }

        private List<DateTime> _months;
        public static readonly PropertyChangedEventArgs _monthsEventArgs = ObservableHelper.CreateArgs<FinancialYearViewModel>(x => x.Months);
        public List<DateTime> Months
        {
            get { return _months; }
            set
            {
                if (_months == value) return;
                _months = value;
                NotifyPropertyChanged(_monthsEventArgs);
            }
        }

        private DateTime _selectedMonth;
        public static readonly PropertyChangedEventArgs _selectedMonthEventArgs = ObservableHelper.CreateArgs<FinancialYearViewModel>(x => x.SelectedMonth);
        public DateTime SelectedMonth
        {
            get { return _selectedMonth; }
            set
            {
                if (_selectedMonth == value) return;
                _selectedMonth = value;
                NotifyPropertyChanged(_selectedMonthEventArgs);
            }
        }

        private DataWrapper<DateTime> _selectedYear;
        public static readonly PropertyChangedEventArgs _selectedYearEventArgs = ObservableHelper.CreateArgs<FinancialYearViewModel>(x => x.SelectedYear);
        public DataWrapper<DateTime> SelectedYear
        {
            get { return _selectedYear; }
            set
            {
                if (_selectedYear == value) return;

                // A wrapper whose date is below MinimumDate is not taken; the existing wrapper's
                // date is clamped to MinimumDate instead.
                if (value.DataValue >= GlobalConstants.MinimumDate)
                    _selectedYear = value;
                else
                    _selectedYear.DataValue = GlobalConstants.MinimumDate;
                NotifyPropertyChanged(_selectedYearEventArgs);
            }
        }

        void _selectedYear_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Defaults to April when no month has been chosen yet. Months holds dates, so the
            // lookup matches on the Month part only, and SingleOrDefault yields default(DateTime)
            // if no entry matches.
            if (SelectedMonth <= GlobalConstants.MinimumDate)
                SelectedMonth = Months.SingleOrDefault(x => x.Month == 4);
        }

        public override bool IsValid
        {
            get
            {
                // Valid only when the base checks and every cached data wrapper pass their rules.
                return base.IsValid && DataWrapperHelper.AllValid(_cachedListOfDataWrappers);
            }
        }

        public static readonly PropertyChangedEventArgs _finYearInfoLabelEventArgs = InfObservableHelper.CreateArgs<FinancialYearViewModel>(x => x.FinYearInfoLabel);
        private string _finYearInfoLabel;
        /// <summary>
        /// Specifies the current value for the FinYearInfoLabel property
        /// </summary>
        public string FinYearInfoLabel
        {
            get { return string.Format("The current financial year must be equal or greated than your conversion year, and not be more than 2 years ahead."
                                        , CurrentApplicationSettingContext.Financials_YearsToKeepData); }
            set
            {
                if (_finYearInfoLabel == value) return;
                _finYearInfoLabel = value;
                NotifyPropertyChanged(_finYearInfoLabelEventArgs);
            }
        }

        public static readonly PropertyChangedEventArgs _conversionDateEventArgs = InfObservableHelper.CreateArgs<FinancialYearViewModel>(x => x.ConversionDate);
        private DateTime _conversionDate;
        /// <summary>
        /// Specifies the current value for the ConversionDate property
        /// </summary>
        public DateTime ConversionDate
        {
            get { return _conversionDate; }
            set
            {
                if (_conversionDate == value) return;
                _conversionDate = value;
                NotifyPropertyChanged(_conversionDateEventArgs);
            }
        }

        private bool SetFinDate()
        {
            // Always the first day of the chosen month. For year Y with April selected, the result
            // is April 1 of Y.
            ApplicationSettingContext.System_FinancialYear = new DateTime(SelectedYear.DataValue.Year, SelectedMonth.Month, 1);
            if (_isInitialSetup)
            {
                CurrentClientHelper.ClientFinancial.ChangeFinancialYear(ApplicationSettingContext.System_FinancialYear);
            }
            else
            {
                // Shown only with the fixed assets module, and only when depreciation was last
                // processed before the new start date.
                if (CurrentUserSession.HasModuleFixedAssets && ApplicationSettingContext.FixedAsset_DepreciationLastProcessed < ApplicationSettingContext.System_FinancialYear)
                {
                    string msDate = ApplicationSettingContext.FixedAsset_DepreciationLastProcessed.ToShortDateString();
                    // The day before the new start is the end of the previous financial year. For
                    // an April 1 start this is March 31.
                    string nwsDate = ApplicationSettingContext.System_FinancialYear.AddDays(-1).ToShortDateString();
                    string msg = string.Format("Depreciation was last run upto {0}.  It will be processed upto {1} during the change of year end process." +
                                                Environment.NewLine + Environment.NewLine + "Do you want to continue?",
                                                    msDate, nwsDate);
                    if (_messageBoxService.ShowYesNo(msg, CustomDialogIcons.Exclamation) == CustomDialogResults.No)
                    {
                        _messageBoxService.ShowWarning("Year Change Cancelled");
                        return false;
                    }
                }
                // Outside initial setup the month start change is pushed to the financial client
                // first, and the settings are saved after it.
                CurrentClientHelper.ClientFinancial.UpdateForChangeOfFinancialYearMonthStart(ApplicationSettingContext.System_FinancialYear);
                CurrentClientHelper.ClientSecurity.SaveApplicationSettings(ApplicationSettingContext);
            }

            // An unset conversion date takes the new financial year start as its default.
            if (ApplicationSettingContext.System_ConversionDate <= GlobalConstants.MinimumDate)
                ApplicationSettingContext.System_ConversionDate = ApplicationSettingContext.System_FinancialYear;

            return true;    
        }

        private void SetConversionDate()
        {
            // Only updates the context; callers decide whether to save.
            ApplicationSettingContext.System_ConversionDate = ConversionDate;
        }

        private void OnViewUnloaded()
        {
        }

        private void GetMonths()
        {
            // Only the Month part of these entries is used by the lookups and by SetFinDate.
            Months = GlobalFunctions.GetDateRange(new DateTime(DateTime.Now.Year, 1, 1), new DateTime(DateTime.Now.Year, 12, 1), false);
        }

    }
}
