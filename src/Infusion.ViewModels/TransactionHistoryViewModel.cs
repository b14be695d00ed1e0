/*
 * Runs the transaction history report for one audit number. The command loads the
 * Admin.TransactionHistory report definition, attaches AuditNum as a system parameter and hands
 * the report to a ReportParameterViewModel, whose preview command produces the output. AuditNum
 * should be set before the command runs; failures are checked, shown and logged rather than
 * propagated.
 */
using System;
using System.ComponentModel;
using Cinch;
using Infusion.BFProxy;
using Infusion.CommonUtilities;
using Infusion.CommonUtilities.Exceptions;
using Infusion.CommonUtilities.Helpers;
using Infusion.DataObjects.Reporting;

namespace Infusion.ViewModels
{
    /// <summary>
    /// Transaction History APM
    /// </summary>
    public class TransactionHistoryViewModel : InfViewModelBase
    {
        //private class variables
        private long _auditNum;
        /// <summary>
        /// Built once and reused whenever AuditNum changes.
        /// </summary>
        public static readonly PropertyChangedEventArgs _auditNumEventArgs = ObservableHelper.CreateArgs<TransactionHistoryViewModel>(x => x.AuditNum);

        public TransactionHistoryViewModel()
        {
            // The report can always be run, since CanExecuteRunReportCommand is fixed at true.
            RunReportCommand = new SimpleCommand<object, object>(x => CanExecuteRunReportCommand, x => ExecuteRunReportCommand());
        }
     

        //Handle Command for ExecuteRunReportCommand
        private bool CanExecuteRunReportCommand
        {
            get
            {
                return true;
            }
        }

        /// <summary>
        /// Handle RunCommand
        /// </summary>
        public SimpleCommand<object, object> RunReportCommand
        {
            get;
            private set;
        }

        private void ExecuteRunReportCommand()
        {
            try
            {
                // The definition comes from a cached lookup by file name; its report type is then
                // set to Company before parameters are added.
                DOReport order = ((Infusion.BFProxy.IBFCommon)CurrentClientHelper.ClientCommon).GetReportByFileNameCached(@"Admin.TransactionHistory"); // Get a blank one to start with
                order.ReportType = ReportType.Company;
                // The parameter is tied to the report by ReportID, marked System as both parameter
                // and data type, and carries the current AuditNum value under the code AuditNum.
                DOReportParameter param = ((Infusion.BFProxy.IBFCommon)CurrentClientHelper.ClientCommon).CreateReportParameter();
                param.ReportID = order.ReportID;
                param.ParameterType = ReportParameterType.System;
                param.DataType = ReportDataType.System;
                param.Code = "AuditNum";
                param.Value = AuditNum;
                order.Parameters.Add(param);
                // PreviewReportCommand is executed directly, with true as its argument, on a view
                // model created around the prepared report.
                ReportParameterViewModel parameterDialogViewModel = new ReportParameterViewModel { CurrentReport = order };
                parameterDialogViewModel.PreviewReportCommand.Execute(true);
            }
            catch (Exception ex)
            {
                // Any exception is checked against GlobalException, shown to the user and then
                // logged as an error; none escapes the command.
                ExceptionHelper.CheckExceptionType(ex, typeof(GlobalException));
                _messageBoxService.ShowError(ex.Message);
                ((IBFAudit)CurrentClientHelper.ClientAudit).LogException(ex, EventCategory.Error);
            }
        }



        #region Properties
        /// <summary>
        /// Gets or sets the AuditNum.
        /// </summary>
        public long AuditNum
        {
            get { return _auditNum; }
            set
            {
                // An unchanged value returns early without notifying.
                if (_auditNum == value)
                    return;

                _auditNum = value;

                // Update bindings, no broadcast
                NotifyPropertyChanged(_auditNumEventArgs);
            }
        } 
        #endregion Properties

    }
}
