/*
 * Handles part of the ribbon menu's behaviour. One command checks that the session is valid and
 * then broadcasts command mode through the Cinch mediator. A set of mediator message sinks reacts
 * to messages from other view models. The editing sinks invert the received flag, so an edit
 * action is disabled while its item is being edited. The refresh sinks rebuild tax labels or clear
 * report collections to null, and one sink runs the minimize-popup command.
 */
using System;
using System.ServiceModel;
using Cinch;
using Infusion.CommonUtilities;
using Infusion.CommonUtilities.Exceptions;
using Infusion.CommonUtilities.Helpers;

namespace Infusion.ViewModels
{
    public partial class RibbonMenuViewModel : InfViewModelBase
    {
        #region Command Methods

        /// <summary>
        /// Any exception from the session check or the broadcast goes to the exception-type check,
        /// is shown to the user and is written to the client audit log. The mediator is notified
        /// only after PreCommand returns without throwing.
        /// </summary>
        private void ExecuteCommandModeCommand()
        {
            try
            {
                PreCommand();
                Mediator.Instance.NotifyColleagues<bool>("Partner.CommandMode", true);
            }
            catch (Exception ex)
            {
                ExceptionHelper.CheckExceptionType(ex, typeof(GlobalException));
                _messageBoxService.ShowError(ex.Message);
                CurrentClientHelper.ClientAudit.LogException(ex, EventCategory.General);
            }
        }


        #endregion Command Methods

        #region Mediator Methods
        [MediatorMessageSink("Staff.EditingMessage")]
        private void EditingStaffMemberMessageSink(bool isEditing)
        {
            // True means editing has started, so the staff edit action stays disabled until a
            // false message arrives. The other editing sinks below use the same inversion.
            CanEditStaff = !isEditing;
        }
        [MediatorMessageSink("Report.RefreshCashbookGstReportsMessage")]
        private void RefreshCashbookGstReportsMessageSink(bool dummy)
        {
            // The three tax labels are rebuilt from the current tax name setting. For example, a
            // tax name of GST gives "GST Reports" and "Close Off GST". The "Reports" client cache
            // is then cleared and the cashbook report list is reset.
            ReportsTaxName = string.Format("{0} Reports", CurrentApplicationSettingContext.Financials_TaxName);
            CloseTaxName = string.Format("Close Off {0}", CurrentApplicationSettingContext.Financials_TaxName);
            TaxName = CurrentApplicationSettingContext.Financials_TaxName;

            CurrentClientHelper.ClientCommon.ClearCache("Reports");
            CashbookGstReports = null;
        }
        [MediatorMessageSink("Report.RefreshFavouriteReportsMessage")]
        private void RefreshFavouriteReportsMessageSink(ReportType type)
        {
            switch (type)
            {
                case ReportType.StaffReports:
                    StaffReports = null;
                    StaffFavouriteReports = null;
                    break;
                case ReportType.FixedAssetsReports:
                    FixedAssetReports = null;
                    FixedAssetFavouriteReports = null;
                    break;
                default:
                    // Defined report types other than the two above are ignored. Only a value
                    // outside the enum is logged as a warning.
                    if (!Enum.IsDefined(typeof(ReportType), type))
                    {
                        CurrentClientHelper.ClientAudit.LogEvent(EventLogEntryTypeInfusion.Warning, EventCategory.General, "Report Favourite", $"Report Favourites have not been setup for ReportType {type.ToString()}");
                    }
                    break;
            }
        }
        [MediatorMessageSink("FixedAsset.EditingMessage")]
        private void EditingFixedAssetMessageSink(bool isEditing)
        {
            CanEditAsset = !isEditing;
        }

        [MediatorMessageSink("Financial.AccountEditingMessage")]
        private void EditingFinAccountMessageSink(bool isEditing)
        {
            CanEditFinAccount = !isEditing;
        }
        [MediatorMessageSink("Financial.JournalBatchEditingMessage ")]
        private void EditingFinancialJournalBatchMessageSink(bool isEditing)
        {
            CanEditJournalBatch = !isEditing;
        }
        [MediatorMessageSink("Products.EditingMessage")]
        private void EditingProductMessageSink(bool isEditing)
        {
            CanEditProduct = !isEditing;
        }

        [MediatorMessageSink("Common_MinimizeRibbonPopupMessage")]
        private void MinimizeRibbonPopupMessageSink(bool dummy)
        {
            // The bool payload is unused, so any message runs the command with a null parameter.
            MinimizePopupRibbonCommand.Execute(null);
        }
        #endregion Mediator Methods

        #region Private Methods

        /// <summary>
        /// The session check is retried once after a CommunicationException. A second failure of
        /// any kind propagates to the caller, such as the handler in ExecuteCommandModeCommand.
        /// </summary>
        private void PreCommand()
        {
            try
            {
                CurrentClientHelper.ClientSecurity.CheckSessionValid();
            }
            catch (CommunicationException)
            {
                CurrentClientHelper.ClientSecurity.CheckSessionValid();
            }
        }

        #endregion Private Methods
    }
}
