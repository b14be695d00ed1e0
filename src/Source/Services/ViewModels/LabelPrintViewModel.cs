/*
 * Builds a label printing screen model for one report type: the constructor picks a window title
 * from the type and assigns ReportType, whose setter loads the first report the client returns for
 * that type into CurrentLabelReport. Setting CurrentLabelReport creates a new
 * ReportParameterViewModel, marks it as a label, and fills it with the report's parameter sets and
 * file name. IsFullPrintMode switches that parameter model between full and condensed display,
 * both when the model is built and when the flag changes later. The print and preview commands
 * pass their work to the parameter model's own commands, and any failure is shown to the user and
 * written to the audit log.
 */
using System;
using System.Linq;
using MEFedMVVM.ViewModelLocator;
using System.ComponentModel.Composition;
using Cinch;
using Infusion.CommonUtilities;
using Infusion.DataObjects.Reporting;
using Infusion.DataObjects.Helpers;
using Infusion.ViewModels.Helpers;
using Infusion.DataObjects;
using Infusion.CommonUtilities.Helpers;
using Infusion.CommonUtilities.Exceptions;

namespace Infusion.ViewModels
{
    public class LabelPrintViewModel : InfViewModelBase
    {
        public LabelPrintViewModel(ReportType type)
        {
            // Assigning through the property rather than the field is what loads the report and
            // builds the parameter model; the title switch below then reads the value the setter
            // stored.
            ReportType = type;

            switch(ReportType)
            {
                case ReportType.ProductLabels:
                    DisplayName = "Print Product Labels";
                    break;
                case ReportType.AddressLabels:
                    DisplayName = "Print Customer Address Labels";
                    break;
                default:
                    DisplayName = "Print Labels";
                    break;
            }

            // Both commands are always enabled, and their lambdas ignore the command parameter.
            PrintLabelCommand = new SimpleCommand<object, object>(x => CanExecutePrintLabelCommand, x => { ExecutePrintLabelCommand(); });
            PreviewLabelCommand = new SimpleCommand<object, object>(x => CanExecutePreviewLabelCommand, x => { ExecutePreviewLabelCommand(); });
        }

        #region PreviewLabelCommand

        bool CanExecutePreviewLabelCommand
        {
            get { return true; }
        }

        public SimpleCommand<object, object> PreviewLabelCommand { get; private set; }

        void ExecutePreviewLabelCommand()
        {
            try
            {
                // The parameter model is created only when CurrentLabelReport is set, so preview
                // depends on a report having been found for this type; true is passed as the
                // command argument.
                ReportParameterVM.PreviewReportCommand.Execute(true);
            }
            catch (Exception ex)
            {
                // A failure goes through the exception type check first, then is shown as an error
                // message and logged under the view-model category.
                ExceptionHelper.CheckExceptionType(ex, typeof(CommonUtilities.Exceptions.GlobalException));

                _messageBoxService.ShowError(ex.Message);
                CurrentClientHelper.ClientAudit.LogException(ex, EventCategory.ViewModel);
            }
        }

        #endregion PreviewLabelCommand

        #region PrintLabelCommand

        bool CanExecutePrintLabelCommand
        {
            get { return true; }
        }

        public SimpleCommand<object, object> PrintLabelCommand { get; private set; }

        void ExecutePrintLabelCommand()
        {
            try
            {
                // Printing goes through the same parameter model as preview, with the same
                // argument and the same error handling.
                ReportParameterVM.PrintCommand.Execute(true);
            }
            catch (Exception ex)
            {
                ExceptionHelper.CheckExceptionType(ex, typeof(CommonUtilities.Exceptions.GlobalException));

                _messageBoxService.ShowError(ex.Message);
                CurrentClientHelper.ClientAudit.LogException(ex, EventCategory.ViewModel);
            }
        }

        #endregion PrintLabelCommand

        #region IsFullPrintMode

        bool _isFullPrintMode = false;
        /// <summary>
        /// Built once per class from the property expression and reused for every change notice of
        /// IsFullPrintMode.
        /// </summary>
        public static readonly System.ComponentModel.PropertyChangedEventArgs _isFullPrintModeEventArgs =
                InfObservableHelper.CreateArgs<LabelPrintViewModel>(x => x.IsFullPrintMode);

        public bool IsFullPrintMode
        {
            get => _isFullPrintMode;
            set
            {
                if (_isFullPrintMode == value) return;
                _isFullPrintMode = value;

                // The parameter model is null until a report has been loaded; in that case the
                // flag is only stored here, and CurrentLabelReport applies it when it builds the
                // model.
                if (ReportParameterVM != null)
                {
                    ReportParameterVM.ParameterDisplayType = value ? ReportParameterDisplayType.Full : ReportParameterDisplayType.Condensed;
                }

                NotifyPropertyChanged(_isFullPrintModeEventArgs);
            }
        }

        #endregion IsFullPrintMode

        #region ReportParameterVM

        ReportParameterViewModel _reportParameterVM;
        public static readonly System.ComponentModel.PropertyChangedEventArgs _reportParameterVMEventArgs =
                InfObservableHelper.CreateArgs<LabelPrintViewModel>(x => x.ReportParameterVM);

        public ReportParameterViewModel ReportParameterVM
        {
            get => _reportParameterVM;
            set
            {
                if (_reportParameterVM == value) return;
                _reportParameterVM = value;

                NotifyPropertyChanged(_reportParameterVMEventArgs);
            }
        }

        #endregion ReportParameterVM

        #region ReportType

        ReportType _reportType;
        public static readonly System.ComponentModel.PropertyChangedEventArgs _reportTypeEventArgs =
                InfObservableHelper.CreateArgs<LabelPrintViewModel>(x => x.ReportType);

        public ReportType ReportType
        {
            get { return _reportType; }
            set
            {
                if (_reportType == value) return;
                _reportType = value;

                // With no report for the new type, FirstOrDefault gives null; while no report is
                // set yet, the CurrentLabelReport setter then returns early and ReportParameterVM
                // stays null.
                CurrentLabelReport = CurrentClientHelper.ClientCommon.GetReports(_reportType).FirstOrDefault();
                NotifyPropertyChanged(_reportTypeEventArgs);
            }
        }
        #endregion ReportType

        #region CurrentLabelReport

        DOReport _currentLabelReport;
        public static readonly System.ComponentModel.PropertyChangedEventArgs _currentLabelReportEventArgs =
                InfObservableHelper.CreateArgs<LabelPrintViewModel>(x => x.CurrentLabelReport);

        public DOReport CurrentLabelReport
        {
            get => _currentLabelReport;
            set
            {
                if (_currentLabelReport == value) return;
                _currentLabelReport = value;

                // Each report change replaces the parameter model instead of reusing it, so
                // settings made for the previous report do not carry over; the ReportParameterVM
                // setter raises its change notice before the settings below are applied.
                ReportParameterVM = new ReportParameterViewModel();
                // Mirrors the current flag with the same mapping as the IsFullPrintMode setter:
                // true gives Full, false gives Condensed.
                if (IsFullPrintMode)
                {
                    ReportParameterVM.ParameterDisplayType = ReportParameterDisplayType.Full;
                }
                else
                {
                    ReportParameterVM.ParameterDisplayType = ReportParameterDisplayType.Condensed;
                }
                ReportParameterVM.IsLabel = true;
                // The report's parameter sets are wrapped in an observable collection before the
                // parameter model receives them.
                ReportParameterVM.ParameterSets = new ObservableCollectionWrapper<DOParameterSet>(_currentLabelReport.ParameterSets);
                ReportParameterVM.SelectedReportFileName = _currentLabelReport.FileName;

                NotifyPropertyChanged(_currentLabelReportEventArgs);
            }
        }

        #endregion CurrentLabelReport
    }
}
