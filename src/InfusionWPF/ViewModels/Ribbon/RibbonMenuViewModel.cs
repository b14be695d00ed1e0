using System;
using System.ComponentModel.Composition;
using System.IO;
using Cinch;
using Infusion.BFProxy;
using Infusion.CommonUtilities;
using Infusion.CommonUtilities.Exceptions;
using Infusion.CommonUtilities.Helpers;
using Infusion.DataObjects;
using Infusion.DataObjects.Reporting;
using Infusion.ViewModels.Helpers;
using MEFedMVVM.ViewModelLocator;

namespace Infusion.ViewModels
{
    public partial class RibbonMenuViewModel : InfViewModelBase
    {
#region Fixed Asset Reconcilation
        /// <summary>
        /// Most commands here follow one pattern. PreCommand runs inside the try, so its failures
        /// take the same path as a failed notification. The catch passes the exception to
        /// CheckExceptionType and then shows and logs it. The order of showing and logging differs
        /// between commands. Where ShowError comes first, the audit entry is written only after
        /// ShowError returns.
        /// </summary>
        private void ExecuteFixedAssetReconciliationCommand()
        {
            try
            {
                PreCommand();
                // The payload is always true. Subscribers to this key receive a bool.
                Mediator.Instance.NotifyColleagues<bool>("FixedAsset.ManageFixedAssetRecMessage", true);
            }
            catch (Exception ex)
            {
                //To Check if the caught exception was a Global Exception, If it if we do nothing...
                ExceptionHelper.CheckExceptionType(ex, typeof(GlobalException));
                //if we get here its not a GlobalException so show and log as per normal...
                _messageBoxService.ShowError("FixedAssetReconciliationCommand Error:" + ex.Message);
                CurrentClientHelper.ClientAudit.LogException(ex, EventCategory.Admin);
                
            }
        }

        /// <summary>
        /// Always true, so this class never disables the command. The same holds for every
        /// CanExecute property in this file.
        /// </summary>
        private bool CanExecuteFixedAssetSetupCommand
        {
            get { return true; }
        }

        public SimpleCommand<object, object> FixedAssetSetupCommand { get; private set; }
        private void ExecuteFixedAssetSetupCommand()
        {
            try
            {
                PreCommand();
                // The payload picks the tab the setup screen opens on; here it is always
                // CustomField.
                Mediator.Instance.NotifyColleagues<FixedAssetSetupViewModel.FixedAssetSetupTabs>("FixedAsset.SetupMessage",
                    FixedAssetSetupViewModel.FixedAssetSetupTabs.CustomField);
            }
            catch (Exception ex)
            {
                //To Check if the caught exception was a Global Exception, If it if we do nothing...
                ExceptionHelper.CheckExceptionType(ex, typeof(GlobalException));
                //if we get here its not a GlobalException so show and log as per normal...
                CurrentClientHelper.ClientAudit.LogException(ex, EventCategory.Admin);
                _messageBoxService.ShowError("FixedAssetSetupCommand Error:" + ex.Message);
            }
        }
        #endregion

        #region SwapFixedAssetDepartmentCommand

        private bool CanExecuteSwapFixedAssetDepartmentCommand
        {
            get { return true; }
        }

        public SimpleCommand<object, object> SwapFixedAssetDepartmentCommand { get; private set; }
        private void ExecuteSwapFixedAssetDepartmentCommand()
        {
            try
            {
                PreCommand();
                // Errors here are shown with no command prefix, so the text alone does not say
                // which command failed.
                Mediator.Instance.NotifyColleagues<bool>("FixedAsset.SwapDepartment", true);
            }
            catch (Exception ex)
            {
                //To Check if the caught exception was a Global Exception, If it if we do nothing...
                ExceptionHelper.CheckExceptionType(ex, typeof(GlobalException));
                //if we get here its not a GlobalException so show and log as per normal...
                _messageBoxService.ShowError(ex.Message);
                CurrentClientHelper.ClientAudit.LogException(ex, EventCategory.Admin);
            }
        }

        #endregion


        #region AuditCommand

        private bool CanExecuteAuditCommand
        {
            get { return true; }
        }

        public SimpleCommand<object, object> AuditCommand { get; private set; }
        private void ExecuteAuditCommand()
        {
            try
            {
                PreCommand();
                Mediator.Instance.NotifyColleagues<bool>("Admin.AuditMessage", true);
            }
            catch (Exception ex)
            {
                //To Check if the caught exception was a Global Exception, If it if we do nothing...
                ExceptionHelper.CheckExceptionType(ex, typeof(GlobalException));
                //if we get here its not a GlobalException so show and log as per normal...
                _messageBoxService.ShowError("AuditCommand Error:" + ex.Message);
                CurrentClientHelper.ClientAudit.LogException(ex, EventCategory.Admin);
            }
        }

        #endregion

        #region UserManagementCommand

        private bool CanExecuteUserManagementCommand
        {
            get { return true; }
        }

        public SimpleCommand<object, object> UserManagementCommand { get; private set; }
        private void ExecuteUserManagementCommand()
        {
            // This method has no try/catch. Anything PreCommand or the notification throws goes to
            // whoever invoked the command.
            PreCommand();
            Mediator.Instance.NotifyColleagues<bool>("Admin.UserManagementMessage", true);
        }
        #endregion


        #region LicenceManagementCommand

        private bool CanExecuteLicenceManagementCommand
        {
            get { return true; }
        }

        public SimpleCommand<object, object> LicenceManagementCommand { get; private set; }
        private void ExecuteLicenceManagementCommand()
        {
            // Like UserManagementCommand, this command has no try/catch around PreCommand or the
            // notification.
            PreCommand();
            Mediator.Instance.NotifyColleagues<bool>("Admin.LicenceManagementMessage", true);
        }
        #endregion


        #region CompanyManagementCommand

        private bool CanExecuteCompanyManagementCommand
        {
            get { return true; }
        }

        public SimpleCommand<object, object> CompanyManagementCommand { get; private set; }
        private void ExecuteCompanyManagementCommand()
        {
            try
            {
                PreCommand();
                Mediator.Instance.NotifyColleagues<bool>("Admin.CompanyManagementMessage", true);
            }
            catch (Exception ex)
            {
                //To Check if the caught exception was a Global Exception, If it if we do nothing...
                ExceptionHelper.CheckExceptionType(ex, typeof(GlobalException));
                //if we get here its not a GlobalException so show and log as per normal...
                CurrentClientHelper.ClientAudit.LogException(ex, EventCategory.Admin);
                _messageBoxService.ShowError("CompanyManagementMessage Error:" + ex.Message);
            }
        }
        #endregion


        #region CreateBackupCommand

        private bool CanExecuteCreateBackupCommand
        {
            get { return true; }
        }

        public SimpleCommand<object, object> CreateBackupCommand { get; private set; }
        private void ExecuteCreateBackupCommand()
        {
            // PreCommand is not guarded here, so its exceptions go to whoever invoked the command.
            // Only the notification inside OpenManageBackupsView is caught.
            PreCommand();
            OpenManageBackupsView(2);
        }
        #endregion


        #region LocalBackupCommand

        private bool CanExecuteLocalBackupCommand
        {
            get { return true; }
        }

        public SimpleCommand<object, object> LocalBackupCommand { get; private set; }
        private void ExecuteLocalBackupCommand()
        {
            PreCommand();
            OpenManageBackupsView(3);
        }
        #endregion


        #region ScheduleBackupsCommand

        private bool CanExecuteScheduleBackupsCommand
        {
            get { return true; }
        }

        public SimpleCommand<object, object> ScheduleBackupsCommand { get; private set; }
        private void ExecuteScheduleBackupsCommand()
        {
            // Opens the same child view, 1, as ManageBackupsCommand.
            PreCommand();
            OpenManageBackupsView(1);
        }
        #endregion


        #region RestoreBackupCommand

        private bool CanExecuteRestoreBackupCommand
        {
            get { return true; }
        }

        public SimpleCommand<object, object> RestoreBackupCommand { get; private set; }
        private void ExecuteRestoreBackupCommand()
        {
            PreCommand();
            OpenManageBackupsView(4);
        }
        #endregion 


        #region CheckUpdatesCommand

        private bool CanExecuteCheckUpdatesCommand
        {
            get { return true; }
        }

        public SimpleCommand<object, object> CheckUpdatesCommand { get; private set; }
        private void ExecuteCheckUpdatesCommand()
        {
            try
            {
                PreCommand();
                Mediator.Instance.NotifyColleagues<bool>("Admin.CheckUpdatesMessage", true);
            }
            catch (Exception ex)
            {
                //To Check if the caught exception was a Global Exception, If it if we do nothing...
                ExceptionHelper.CheckExceptionType(ex, typeof(GlobalException));
                //if we get here its not a GlobalException so show and log as per normal...
                _messageBoxService.ShowError("CheckUpdatesCommand Error:" + ex.Message);
                CurrentClientHelper.ClientAudit.LogException(ex, EventCategory.Admin);
            }
        }
        #endregion

        #region ConfigureUpdatesCommand

        private bool CanExecuteConfigureUpdatesCommand
        {
            get { return true; }
        }

        public SimpleCommand<object, object> ConfigureUpdatesCommand { get; private set; }
        private void ExecuteConfigureUpdatesCommand()
        {
            try
            {
                 PreCommand();
                 Mediator.Instance.NotifyColleagues<bool>("Admin.ConfigureUpdatesMessage", true);
            }
            catch (Exception ex)
            {
                //To Check if the caught exception was a Global Exception, If it if we do nothing...
                ExceptionHelper.CheckExceptionType(ex, typeof(GlobalException));
                //if we get here its not a GlobalException so show and log as per normal...
                _messageBoxService.ShowError("ConfigureUpdatesCommand Error:" + ex.Message);
                CurrentClientHelper.ClientAudit.LogException(ex, EventCategory.Admin);
            }
        }
        #endregion

        #region RollbackCommand

        private bool CanExecuteRollbackCommand
        {
            get { return true; }
        }

        public SimpleCommand<object, object> RollbackCommand { get; private set; }
        private void ExecuteRollbackCommand()
        {
            try
            {
                PreCommand();
                // This command also wraps PreCommand in its own try. A PreCommand failure is
                // reported as a RollbackCommand error. A notification failure is caught first
                // inside OpenManageBackupsView and reported as a ManageBackupsCommand error.
                OpenManageBackupsView(6);
            }
            catch (Exception ex)
            {
                //To Check if the caught exception was a Global Exception, If it if we do nothing...
                ExceptionHelper.CheckExceptionType(ex, typeof(GlobalException));
                //if we get here its not a GlobalException so show and log as per normal...
                _messageBoxService.ShowError("RollbackCommand Error:" + ex.Message);
                CurrentClientHelper.ClientAudit.LogException(ex, EventCategory.Admin);
            }
        }
        #endregion

        #region ServerFolderCommand

        private bool CanExecuteServerFolderCommand
        {
            get { return true; }
        }

        public SimpleCommand<object, object> ServerFolderCommand { get; private set; }
        private void ExecuteServerFolderCommand()
        {
            PreCommand();
            OpenManageBackupsView(5);
        }
        #endregion


        #region ManageBackupsCommand

        private bool CanExecuteManageBackupsCommand
        {
            get { return true; }
        }

        public SimpleCommand<object, object> ManageBackupsCommand { get; private set; }
        private void ExecuteManageBackupsCommand()
        {
            // Opens the same child view, 1, as ScheduleBackupsCommand. PreCommand is unguarded
            // here as well.
            PreCommand();
            OpenManageBackupsView(1);
        }
        /// <summary>
        /// Sends a child-view index to the Manage Backups screen. The callers in this file send 1
        /// for both ManageBackups and ScheduleBackups, 2 for CreateBackup, 3 for LocalBackup, 4 for
        /// RestoreBackup, 5 for ServerFolder and 6 for Rollback. These values must stay in step
        /// with whatever handles "Admin.ManageBackupsMessage". Only the notification is guarded
        /// here, because PreCommand runs in the callers. The error is logged before the message box
        /// is shown.
        /// </summary>
        private void OpenManageBackupsView(int openingChildView)
        {
            try
            {
                Mediator.Instance.NotifyColleagues<int>("Admin.ManageBackupsMessage", openingChildView);
            }
            catch (Exception ex)
            {
                //To Check if the caught exception was a Global Exception, If it if we do nothing...
                ExceptionHelper.CheckExceptionType(ex, typeof(GlobalException));
                //if we get here its not a GlobalException so show and log as per normal...
                CurrentClientHelper.ClientAudit.LogException(ex, EventCategory.Admin);
                _messageBoxService.ShowError("ManageBackupsCommand Error:" + ex.Message);
            }
        }
        #endregion

        #region UserPreferencesCommand

        private bool CanExecuteUserPreferencesCommand
        {
            get { return true; }
        }

        public SimpleCommand<object, object> UserPreferencesCommand { get; private set; }
        private void ExecuteUserPreferencesCommand()
        {
             try
            {
                PreCommand();
                Mediator.Instance.NotifyColleagues<bool>("Admin.UserPreferencesSetupMessage", true);
            }
            catch (Exception ex)
            {
                //To Check if the caught exception was a Global Exception, If it if we do nothing...
                ExceptionHelper.CheckExceptionType(ex, typeof(GlobalException));
                //if we get here its not a GlobalException so show and log as per normal...
                CurrentClientHelper.ClientAudit.LogException(ex, EventCategory.Admin);
                _messageBoxService.ShowError("UserPreferenceCommand Error:" + ex.Message);
            }
        }
        #endregion

        #region ManageImportCommand

        private bool CanExecuteManageImportCommand
        {
            get { return true; }
        }

        public SimpleCommand<object, object> ManageImportCommand { get; private set; }
        private void ExecuteManageImportCommand()
        {
            try
            {
                PreCommand();
                // Import and export share one message key, and the bool payload selects the mode.
                // It is true here and false in ManageExportCommand.
                Mediator.Instance.NotifyColleagues<bool>("Admin.ManageImportExportMessage", true);
            }
            catch (Exception ex)
            {
                //To Check if the caught exception was a Global Exception, If it if we do nothing...
                ExceptionHelper.CheckExceptionType(ex, typeof(GlobalException));
                //if we get here its not a GlobalException so show and log as per normal...
                _messageBoxService.ShowError("ManageImportCommand Error:" + ex.Message);
                CurrentClientHelper.ClientAudit.LogException(ex, EventCategory.Admin);
            }
        }
        #endregion

        #region ManageExportCommand

        private bool CanExecuteManageExportCommand
        {
            get { return true; }
        }

        public SimpleCommand<object, object> ManageExportCommand { get; private set; }
        private void ExecuteManageExportCommand()
        {
            try
            {
                PreCommand();
                // False selects export on the shared "Admin.ManageImportExportMessage" key.
                Mediator.Instance.NotifyColleagues<bool>("Admin.ManageImportExportMessage", false);
            }
            catch (Exception ex)
            {
                //To Check if the caught exception was a Global Exception, If it if we do nothing...
                ExceptionHelper.CheckExceptionType(ex, typeof(GlobalException));
                //if we get here its not a GlobalException so show and log as per normal...
                _messageBoxService.ShowError("ManageExportCommand Error:" + ex.Message);
                CurrentClientHelper.ClientAudit.LogException(ex, EventCategory.Admin);
            }
        }
        #endregion


        #region PurgeDataCommand

        private bool CanExecutePurgeDataCommand
        {
            get { return true; }
        }

        public SimpleCommand<object, object> PurgeDataCommand { get; private set; }
        private void ExecutePurgeDataCommand()
        {
            try
            {
                PreCommand();
                Mediator.Instance.NotifyColleagues<bool>("Admin.PurgeDataMessage", true);
            }
            catch (Exception ex)
            {
                //To Check if the caught exception was a Global Exception, If it if we do nothing...
                ExceptionHelper.CheckExceptionType(ex, typeof(GlobalException));
                //if we get here its not a GlobalException so show and log as per normal...
                _messageBoxService.ShowError("PurgeDataCommand Error:" + ex.Message);
                CurrentClientHelper.ClientAudit.LogException(ex, EventCategory.Admin);
            }
        }
        #endregion


        #region SystemSetupCommand

        private bool CanExecuteSystemSetupCommand
        {
            get { return true; }
        }

        public SimpleCommand<object, object> SystemSetupCommand { get; private set; }
        private void ExecuteSystemSetupCommand()
        {
            try
            {
                PreCommand();
                // The payload is an int (0), not the bool most admin messages use. Subscribers to
                // this key must register for int.
                Mediator.Instance.NotifyColleagues<int>("Admin.SystemSetupMessage", 0);
            }
            catch (Exception ex)
            {
                //To Check if the caught exception was a Global Exception, If it if we do nothing...
                ExceptionHelper.CheckExceptionType(ex, typeof(GlobalException));
                //if we get here its not a GlobalException so show and log as per normal...
                _messageBoxService.ShowError("SystemSetupCommand Error:" + ex.Message);
                CurrentClientHelper.ClientAudit.LogException(ex, EventCategory.Admin);
            }
        }
        #endregion

        #region FactoryDefaultsCommand

        private bool CanExecuteFactoryDefaultsCommand
        {
            get { return true; }
        }

        public SimpleCommand<object, object> FactoryDefaultsCommand { get; private set; }
        /// <summary>
        /// Asks for confirmation, then restores factory defaults in a background job behind a
        /// progress dialog, and restarts the application only if that job succeeds. PreCommand runs
        /// before the try, so anything it throws leaves this method unhandled. Unlike the other
        /// commands in this file, the catch below does not check for GlobalException and does not
        /// write to the audit log.
        /// </summary>
        private void ExecuteFactoryDefaultsCommand()
        {
            PreCommand();
            // Declared outside the job lambda so the catch block can still use the name. If the
            // failure happens before GetCurrentDatabaseName returns, it keeps this initial value.
            string databaseFilename = string.Empty;
            try
            {
                CustomDialogResults result = _messageBoxService.ShowYesNo("This will delete all data in your database. Are you sure you want to continue?", CustomDialogIcons.Question);
                // Nothing is restored and nothing restarts unless the user answers Yes.
                if (result == CustomDialogResults.Yes)
                {
                   IProgressContext progress = _uiVisualizerService.CreateProgressWindow("Common.ProgressDialog", this);
                   progress.UpdateIndeterminate(true);
                   progress.UpdateStatus("Restoring Factory Defaults" + Environment.NewLine + "Please wait ...");
                   // The job makes three calls in order: the licence call, the database name
                   // lookup, then the restore. A failure in an earlier call skips the later ones.
                   progress.StartJob(()=>
                       {
                           CurrentClientHelper.ClientSecurity.GetLicence();
                           databaseFilename = CurrentClientHelper.ClientAdmin.GetCurrentDatabaseName();
                           CurrentClientHelper.ClientAdmin.RestoreDatabaseFactoryDefaults(databaseFilename);
                       },true);

                   progress.ShowDialog();

                   // Rethrowing the job's recorded error sends it to the catch below, so a failed
                   // restore takes the same path as a failure of the dialog itself. It also skips
                   // the restart.
                   if (progress.Error != null)
                   {
                       throw progress.Error;
                   }

                    // Reached only after the job has finished with no recorded error.
                    this.ExecuteRestartApplicationCommand();
                }
            }
            catch (Exception ex)
            {

                // An exception with an empty or whitespace-only message gives the user nothing to
                // read. In that case the text depends on whether a file with the current database
                // name exists in the default backup folder. For example, folder "C:\Backups" and
                // name "Data.db" check "C:\Backups\Data.db".
                if (string.IsNullOrWhiteSpace(ex.Message))
                {

                    string filename = string.Empty;
                    // These calls are inside the catch, so anything they throw is not handled by
                    // this method.
                    filename = CurrentClientHelper.ClientAdmin.GetDefaultBackupFolder();
                    filename = Path.Combine(filename, databaseFilename);
                    // A present file points to the restore step having failed. A missing file
                    // points to the defaults source being absent.
                    if (CurrentClientHelper.ClientCommon.FileExists(filename))
                    {
                        _messageBoxService.ShowError("FactoryDefaultsCommand Error: Problem restoring defaults");
                    }
                    else
                    {
                        _messageBoxService.ShowError("FactoryDefaultsCommand Error: Database defaults file appears to be missing");
                    }
                }
                else
                {
                    _messageBoxService.ShowError("FactoryDefaultsCommand Error:" + ex.Message);
                }
            }
           
        }
        #endregion


        #region ReportEditorCommand

        private bool CanExecuteReportEditorCommand
        {
            get { return true; }
        }

        public SimpleCommand<object, object> ReportEditorCommand { get; private set; }
        private void ExecuteReportEditorCommand()
        {
            try
            {
                // Unlike most commands in this file, this one does not call PreCommand before
                // notifying.
                Mediator.Instance.NotifyColleagues<bool>("Admin.ManageReportEditorMessage", true);
            }
            catch (Exception ex)
            {
                //To Check if the caught exception was a Global Exception, If it if we do nothing...
                ExceptionHelper.CheckExceptionType(ex, typeof(GlobalException));
                //if we get here its not a GlobalException so show and log as per normal...
                _messageBoxService.ShowError(ex.Message);
                CurrentClientHelper.ClientAudit.LogException(ex, EventCategory.Admin);
            }
        }
        #endregion



        #region DataConverterCommand

        private bool CanExecuteDataConverterCommand
        {
            get { return true; }
        }



        public SimpleCommand<object, object> DataConverterCommand { get; private set; }
        private void ExecuteDataConverterCommand()
        {
            try
            {
                // No PreCommand call here. The error text is the raw exception message, with no
                // command prefix.
                Mediator.Instance.NotifyColleagues<bool>("Admin.DataConverter", true);
            }
            catch (Exception ex)
            {
                //To Check if the caught exception was a Global Exception, If it if we do nothing...
                ExceptionHelper.CheckExceptionType(ex, typeof(GlobalException));
                //if we get here its not a GlobalException so show and log as per normal...
                _messageBoxService.ShowError(ex.Message);
                CurrentClientHelper.ClientAudit.LogException(ex, EventCategory.Admin);
            }
        }
        #endregion


        #region EnterOpeningConversionBalancesCommand

        private bool CanEnterOpeningConversionBalancesCommand
        {
            get { return true; }
        }



        public SimpleCommand<object, object> EnterOpeningConversionBalancesCommand { get; private set; }
        private void ExecuteEnterOpeningConversionBalancesCommand()
        {
            try
            {
                // No PreCommand call. This command and EnterOpeningYearBalancesCommand use
                // separate keys with the same bool payload.
                Mediator.Instance.NotifyColleagues<bool>("Admin.EnterOpeningConversionBalances", true);
            }
            catch (Exception ex)
            {
                //To Check if the caught exception was a Global Exception, If it if we do nothing...
                ExceptionHelper.CheckExceptionType(ex, typeof(GlobalException));
                //if we get here its not a GlobalException so show and log as per normal...
                _messageBoxService.ShowError(ex.Message);
                CurrentClientHelper.ClientAudit.LogException(ex, EventCategory.Admin);
            }
        }
        #endregion


        #region EnterOpeningYearBalancesCommand

        private bool CanEnterOpeningYearBalancesCommand
        {
            get { return true; }
        }

        public SimpleCommand<object, object> EnterOpeningYearBalancesCommand { get; private set; }
        private void ExecuteEnterOpeningYearBalancesCommand()
        {
            try
            {
                // No PreCommand call here either. Errors are shown before they are logged.
                Mediator.Instance.NotifyColleagues<bool>("Admin.EnterOpeningYearBalances", true);
            }
            catch (Exception ex)
            {
                //To Check if the caught exception was a Global Exception, If it if we do nothing...
                ExceptionHelper.CheckExceptionType(ex, typeof(GlobalException));
                //if we get here its not a GlobalException so show and log as per normal...
                _messageBoxService.ShowError(ex.Message);
                CurrentClientHelper.ClientAudit.LogException(ex, EventCategory.Admin);
            }
        }
        #endregion


        #region LoadReportParameterViewCommand

        private bool CanExecuteLoadReportParameterViewCommand
        {
            get { return true; }
        }



        public SimpleCommand<object, object> LoadReportParameterViewCommand { get; private set; }
        private void ExecuteLoadReportParameterViewCommand(object x)
        {
            try
            {
                PreCommand();
                // The parameter must be a DOReport. Any other type makes the cast throw
                // InvalidCastException, which is reported through the catch below.
                Mediator.Instance.NotifyColleagues<DOReport>("Report.LoadReportParameterViewMessage", (DOReport)x);
            }
            catch (Exception ex)
            {
                //To Check if the caught exception was a Global Exception, If it if we do nothing...
                ExceptionHelper.CheckExceptionType(ex, typeof(GlobalException));
                //if we get here its not a GlobalException so show and log as per normal...
                CurrentClientHelper.ClientAudit.LogException(ex, EventCategory.Admin);
                _messageBoxService.ShowError("LoadReportParameterViewCommand Error:" + ex.Message);
            }
        }
        #endregion

        #region LoadReportViewCommand

        private bool CanExecuteLoadReportViewCommand
        {
            get { return true; }
        }

        public SimpleCommand<object, object> LoadReportViewCommand { get; private set; }
        private void ExecuteLoadReportViewCommand(object x)
        {
            try
            {
                PreCommand();
                // A parameter that is not a ReportType makes the cast throw, and the catch below
                // reports it.
                Mediator.Instance.NotifyColleagues<ReportType>("Report.LoadReportViewMessage", (ReportType)x);
            }
            catch (Exception ex)
            {
                //To Check if the caught exception was a Global Exception, If it if we do nothing...
                ExceptionHelper.CheckExceptionType(ex, typeof(GlobalException));
                //if we get here its not a GlobalException so show and log as per normal...
                CurrentClientHelper.ClientAudit.LogException(ex, EventCategory.Admin);
                _messageBoxService.ShowError("LoadReportViewCommand Error:" + ex.Message);
            }
        }
        #endregion

        #region LabelScheduleCommand

        private bool CanExecuteLabelScheduleCommand
        {
            get { return true; }
        }

        public SimpleCommand<object, object> LabelScheduleCommand { get; private set; }
        private void ExecuteLabelScheduleCommand(object type)
        {
            try
            {
                PreCommand();
                // The parameter is cast to ReportType. A mismatched type throws inside the try and
                // is logged, then shown.
                Mediator.Instance.NotifyColleagues<ReportType>("Report.LoadLabelScheduleViewMessage", (ReportType) type);
            }
            catch (Exception ex)
            {
                //To Check if the caught exception was a Global Exception, If it if we do nothing...
                ExceptionHelper.CheckExceptionType(ex, typeof(GlobalException));
                //if we get here its not a GlobalException so show and log as per normal...
                CurrentClientHelper.ClientAudit.LogException(ex, EventCategory.Admin);
                _messageBoxService.ShowError(ex.Message);
            }
        }
        #endregion


        #region LabelPrintCommand

        private bool CanExecuteLabelPrintCommand
        {
            get { return true; }
        }

        public SimpleCommand<object, object> LabelPrintCommand { get; private set; }
        private void ExecuteLabelPrintCommand(object type)
        {
            try
            {
                PreCommand();
                // Same cast as LabelScheduleCommand. Here the error is shown before it is logged,
                // with no command prefix in the text.
                Mediator.Instance.NotifyColleagues<ReportType>("Report.LoadPrintLabelViewMessage", (ReportType) type);
            }
            catch (Exception ex)
            {
                //To Check if the caught exception was a Global Exception, If it if we do nothing...
                ExceptionHelper.CheckExceptionType(ex, typeof(GlobalException));
                //if we get here its not a GlobalException so show and log as per normal...
                _messageBoxService.ShowError(ex.Message);
                CurrentClientHelper.ClientAudit.LogException(ex, EventCategory.Admin);
            }
        }

        #endregion

        #region LoadLabelScheduleCommand

        private bool CanExecuteLoadLabelScheduleByNameCommand
        {
            get { return true; }
        }

        public SimpleCommand<object, object> LoadLabelScheduleByNameCommand { get; private set; }
        private void ExecuteLoadLabelScheduleByNameCommand(object fileName)
        {
            try
            {
                PreCommand();
                // A null fileName throws on ToString. That is reported through the catch, so no
                // notification is sent.
                Mediator.Instance.NotifyColleagues<string>("Report.LoadLabelParameterViewMessage", fileName.ToString());

            }
            catch (Exception ex)
            {
                //To Check if the caught exception was a Global Exception, If it if we do nothing...
                ExceptionHelper.CheckExceptionType(ex, typeof(GlobalException));
                //if we get here its not a GlobalException so show and log as per normal...
                CurrentClientHelper.ClientAudit.LogException(ex, EventCategory.Admin);
                _messageBoxService.ShowError("LoadLabelScheduleByNameCommand Error:" + ex.Message);
                
            }
        }
        #endregion


        #region FinAddEditAccountCommand

        private bool CanExecuteFinAddEditAccountCommand
        {
            get { return true; }
        }



        public SimpleCommand<object, object> FinAddEditAccountCommand { get; private set; }
        private void ExecuteFinAddEditAccountCommand()
        {
            try
            {
                PreCommand();
                // Uses the same key as FinAccountSearchSimple2Command with a fixed true, so both
                // commands reach the same subscribers. These two commands log under FinanceGeneral
                // rather than Admin.
                Mediator.Instance.NotifyColleagues<bool>("Financial.AccountSearchSimple2", true);
            }
            catch (Exception ex)
            {
                //To Check if the caught exception was a Global Exception, If it if we do nothing...
                ExceptionHelper.CheckExceptionType(ex, typeof(GlobalException));
                //if we get here its not a GlobalException so show and log as per normal...
                _messageBoxService.ShowError("FinAddEditAccountCommand Error:" + ex.Message);
                CurrentClientHelper.ClientAudit.LogException(ex, EventCategory.FinanceGeneral);
            }
        }
        #endregion


        #region FinCreateAccountCommand

        private bool CanExecuteFinCreateAccountCommand
        {
            get { return true; }
        }



        public SimpleCommand<object, object> FinCreateAccountCommand { get; private set; }
        private void ExecuteFinCreateAccountCommand()
        {
            try
            {
                PreCommand();
                // Receivers read this array by position, so the order and length of the three
                // elements must stay as they are.
                Mediator.Instance.NotifyColleagues<object[]>("Financial.AccountAdd", new object[] { true, null, null });
            }
            catch (Exception ex)
            {
                //To Check if the caught exception was a Global Exception, If it if we do nothing...
                ExceptionHelper.CheckExceptionType(ex, typeof(GlobalException));
                //if we get here its not a GlobalException so show and log as per normal...
                _messageBoxService.ShowError("FinCreateAccountCommand Error:" + ex.Message);
                CurrentClientHelper.ClientAudit.LogException(ex, EventCategory.Admin);
            }
        }
        #endregion


        #region FinAccountSearchSimple2Command

        private bool CanExecuteFinAccountSearchSimple2Command
        {
            get { return true; }
        }



        public SimpleCommand<object, object> FinAccountSearchSimple2Command { get; private set; }
        /// <summary>
        /// The parameter is converted through its string form. Boolean.TryParse ignores case and
        /// surrounding whitespace, so "True" gives true and " false " gives false. Values like
        /// "yes", "1" or an empty string leave result false. A null parameter throws on ToString,
        /// and that is handled by the catch.
        /// </summary>
        private void ExecuteFinAccountSearchSimple2Command(object x)
        {
            try
            {
                PreCommand();
                bool result = false;
                Boolean.TryParse(x.ToString(), out result);
                Mediator.Instance.NotifyColleagues<bool>("Financial.AccountSearchSimple2", result);
            }
            catch (Exception ex)
            {
                //To Check if the caught exception was a Global Exception, If it if we do nothing...
                ExceptionHelper.CheckExceptionType(ex, typeof(GlobalException));
                //if we get here its not a GlobalException so show and log as per normal...
                _messageBoxService.ShowError("FinAccountSearchSimple2Command Error:" + ex.Message);
                CurrentClientHelper.ClientAudit.LogException(ex, EventCategory.FinanceGeneral);
            }
        }
        #endregion


        #region QueuedEmailsCommand

        private bool CanExecuteQueuedEmailsCommand
        {
            get { return true; }
        }



        public SimpleCommand<object, object> QueuedEmailsCommand { get; private set; }
        private void ExecuteQueuedEmailsCommand()
        {
            try
            {
                PreCommand();
                Mediator.Instance.NotifyColleagues<bool>("Admin.QueuedEmailsMessage", true);
            }
            catch (Exception ex)
            {
                //To Check if the caught exception was a Global Exception, If it if we do nothing...
                ExceptionHelper.CheckExceptionType(ex, typeof(GlobalException));
                //if we get here its not a GlobalException so show and log as per normal...
                _messageBoxService.ShowError("QueuedEmailsCommand Error:" + ex.Message);
                CurrentClientHelper.ClientAudit.LogException(ex, EventCategory.Admin);
            }
        }
        #endregion

        #region CloseFinancialYearCommand

        private bool CanExecuteCloseFinancialYearCommand
        {
            get { return true; }
        }

        public SimpleCommand<object, object> CloseFinancialYearCommand { get; private set; }
        private void ExecuteCloseFinancialYearCommand()
        {
            try
            {
                PreCommand();
                Mediator.Instance.NotifyColleagues<bool>("Financial.CloseFinancialYear", true);
            }
            catch (Exception ex)
            {
                //To Check if the caught exception was a Global Exception, If it if we do nothing...
                ExceptionHelper.CheckExceptionType(ex, typeof(GlobalException));
                //if we get here its not a GlobalException so show and log as per normal...
                _messageBoxService.ShowError("CloseFinancialYearCommand Error:" + ex.Message);
                CurrentClientHelper.ClientAudit.LogException(ex, EventCategory.Admin);
            }
        }

        #endregion

        #region CloseFinYearPartnerCommand

        private bool CanExecuteCloseFinYearPartnerCommand
        {
            get { return true; }
        }

        public SimpleCommand<object, object> CloseFinYearPartnerCommand { get; private set; }
        private void ExecuteCloseFinYearPartnerCommand()
        {
            try
            {
                // The using block restores the cursor on every exit, including when an exception
                // leaves the block. The wait cursor is already showing while the confirmation
                // below is open.
                using (WaitCursor _wait = new WaitCursor())
                {
                    // Nothing is changed unless the user answers Yes. The text warns that only a
                    // backup can undo this.
                    if (_messageBoxService.ShowYesNo("Are you sure you wish to close the reclose the prior Financial Year?" + Environment.NewLine + "This can only be undone with a backup."
                    , CustomDialogIcons.Question) == CustomDialogResults.Yes)
                    {
                        // Passes GlobalConstants.MinimumDate as the start date together with two
                        // true flags. What they mean is defined by CloseFinancialYear.
                        DateTime FinancialYearStart = GlobalConstants.MinimumDate;
                        bool result = CurrentClientHelper.ClientAdmin.CloseFinancialYear(true, true, FinancialYearStart);
                        // A false result ends the command with no message to the user.
                        if (result)
                        {
                            _messageBoxService.ShowInformation("Prior Financial Year has been re-closed successfully.");                        
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                //To Check if the caught exception was a Global Exception, If it if we do nothing...
                ExceptionHelper.CheckExceptionType(ex, typeof(GlobalException));
                //if we get here its not a GlobalException so show and log as per normal...
                _messageBoxService.ShowError(ex.Message);
                CurrentClientHelper.ClientAudit.LogException(ex, EventCategory.Admin);
            }
        }

        #endregion


        #region CheckGLIntegrityCommand

        private bool CanExecuteCheckGLIntegrityCommand
        {
            get { return true; }
        }

        public SimpleCommand<object, object> CheckGLIntegrityCommand { get; private set; }

        #endregion
    }
}
