/*
 * Previews customers whose credit status is about to change, and either applies and prints those
 * changes or only prints them. Two lazily created CustomerStopCreditViewModel instances share the
 * selection criteria passed to the constructor: one holds the stop-credit list and one the
 * start-credit list. Both commands call ProcessCustomer, which walks both lists, saves every
 * customer when asked and collects a row for each changed customer into a DataTable.
 * RunStopCreditReport then passes that table to a report preview. The lookup IDs go to the child
 * view models, while the lookup objects supply the codes printed on each row.
 */
using System;
using System.ComponentModel;
using System.Data;
using System.Linq;
using Cinch;
using Infusion.BFProxy;
using Infusion.CommonUtilities;
using Infusion.CommonUtilities.Exceptions;
using Infusion.CommonUtilities.Helpers;
using Infusion.DataObjects;
using Infusion.DataObjects.Customers;
using Infusion.DataObjects.Helpers;
using Infusion.DataObjects.Reporting;
using Infusion.ViewModels.Helpers;

namespace Infusion.ViewModels
{
    /// <summary>
    /// This class contains properties that the main View can data bind to.
    /// </summary>
    public class CustomerCreditManagementPreviewViewModel : InfValidatingViewModelBase
    {

        #region Members
        private int _selectedAccountFrom;
        private int _selectedAccountTo;
        private string _selectedSortKeyFrom;
        private string _selectedSortKeyTo;
        private int _selectedGroupFromLookupID;
        private int _selectedGroupToLookupID;
        private int _selectedCustomerTypeLookupID;
        private DOLookupExternal _selectedGroupFrom;
        private DOLookupExternal _selectedGroupTo;
        private DOLookupExternal _selectedCustomerType;
        private DateTime _balancesDate;
        #endregion Members

        #region Constructor

        /// <summary>
        /// Creates the preview for the given selection criteria and sets up the command handlers.
        /// </summary>
        public CustomerCreditManagementPreviewViewModel(int selectedAccountFrom, int selectedAccountTo, string selectedSortKeyFrom,
            string selectedSortKeyTo, DOLookupExternal selectedGroupFrom, DOLookupExternal selectedGroupTo,
            DOLookupExternal selectedCustomerType, DateTime balancesDate)
        {
            IsFloat = true;
            IsCloseable = true;
            DisplayName = "Customer Credit Management Preview";

            ProcessStopCreditCommand = new SimpleCommand<object, object>(x => CanExecuteProcessStopCreditCommand, x => ExecuteProcessStopCreditCommand());
            PrintListCommand = new SimpleCommand<object, object>(x => CanExecutePrintListCommand, x => ExecutePrintListCommand());

            // The child view models take plain IDs, so a missing lookup becomes 0. The lookup
            // objects are also kept, for the report text, where a null prints as a placeholder.
            _selectedGroupFromLookupID = selectedGroupFrom == null ? 0 : selectedGroupFrom.LookupID;
            _selectedGroupToLookupID = selectedGroupTo == null ? 0 : selectedGroupTo.LookupID;
            _selectedCustomerTypeLookupID = selectedCustomerType == null ? 0 : selectedCustomerType.LookupID;
            _selectedAccountFrom = selectedAccountFrom;
            _selectedAccountTo = selectedAccountTo;
            _selectedSortKeyFrom = selectedSortKeyFrom;
            _selectedSortKeyTo = selectedSortKeyTo;
            _selectedGroupFrom = selectedGroupFrom;
            _selectedGroupTo = selectedGroupTo;
            _selectedCustomerType = selectedCustomerType;
            _balancesDate = balancesDate;
        }

        #endregion Constructor

        #region Properties

        #region ProcessStopCredit

        /// <summary>
        /// Always enabled; the confirmation inside the handler is the only guard.
        /// </summary>
        private bool CanExecuteProcessStopCreditCommand => true;
        public SimpleCommand<object, object> ProcessStopCreditCommand { get; private set; }
        private void ExecuteProcessStopCreditCommand()
        {
            try
            {
                var customDialogResults = _messageBoxService.ShowYesNo("Are you sure you wish to process all of the tagged Stop Credit changes?", CustomDialogIcons.Question);
                if (customDialogResults == CustomDialogResults.Yes)
                {
                    // Customers are saved first, and the report then prints rows marked as
                    // applied. RunStopCreditReport catches its own errors, so the success message
                    // and the popup close still follow a failed preview.
                    DataTable dt = ProcessCustomer(true);
                    RunStopCreditReport(dt);

                    _messageBoxService.ShowInformation("Stop Credit changes have been processed.");

                    // The popup closes only after a Yes; a No leaves the preview open.
                    CloseActivePopUpCommand.Execute(true);
                }
            }
            catch (Exception ex)
            {
                // A failure while saving lands here: it is logged, a generic message is shown and
                // the popup stays open. Nothing here undoes customers saved before the failure.
                ExceptionHelper.CheckExceptionType(ex, typeof(GlobalException));
                CurrentClientHelper.ClientAudit.LogException(ex, EventCategory.ProgramFault);
                _messageBoxService.ShowError("There was a problem processing the stop credit." + Environment.NewLine + "Please check error log for more detail.");
            }
        }

        #endregion

        #region PrintList

        private bool CanExecutePrintListCommand => true;
        public SimpleCommand<object, object> PrintListCommand { get; private set; }
        private void ExecutePrintListCommand()
        {
            try
            {
                // Runs the same pass without saving, so the rows are flagged print-only and no
                // confirmation is asked.
                DataTable dt = ProcessCustomer(false);
                RunStopCreditReport(dt);
            }
            catch (Exception ex)
            {
                ExceptionHelper.CheckExceptionType(ex, typeof(GlobalException));
                CurrentClientHelper.ClientAudit.LogException(ex, EventCategory.ProgramFault);
                _messageBoxService.ShowError("There was a problem printing the stop credit list." + Environment.NewLine + "Please check error log for more detail.");
            }
        }
        #endregion

        #region CustomerStopCreditVM

        private CustomerStopCreditViewModel _customerStopCreditVM;
        public static readonly PropertyChangedEventArgs _customerStopCreditVMEventArgs = InfObservableHelper.CreateArgs<CustomerCreditManagementPreviewViewModel>(x => x.CustomerStopCreditVM);
        
        public CustomerStopCreditViewModel CustomerStopCreditVM
        {
            // The two flags before the date choose which list the child loads: this one is built
            // with true, false and the start-credit one with false, true.
            get
            {
                // This is the 'lazy load' part. The UI asks for this property, 
                // but we might have not yet created one so we do it now! 
                // This means we only create view models if we have to, and without the code 
                // below we would need to make sure we create this view model 'up front', 
                // or not use it at all; 
                if (_customerStopCreditVM == null)
                    _customerStopCreditVM = new CustomerStopCreditViewModel(_selectedAccountFrom, _selectedAccountTo, _selectedSortKeyFrom,
                    _selectedSortKeyTo, _selectedGroupFromLookupID, _selectedGroupToLookupID, _selectedCustomerTypeLookupID, true, false, _balancesDate);
                return _customerStopCreditVM;
            }
            set
            {
                if (_customerStopCreditVM == value)
                {
                    return;
                }

                _customerStopCreditVM = value;
                base.NotifyPropertyChanged(_customerStopCreditVMEventArgs);
            }
        }
        #endregion

        #region CustomerStartCreditVM

        private CustomerStopCreditViewModel _customerStartCreditVM;
        public static readonly PropertyChangedEventArgs _customerStartCreditVMEventArgs = InfObservableHelper.CreateArgs<CustomerCreditManagementPreviewViewModel>(x => x.CustomerStartCreditVM);

        public CustomerStopCreditViewModel CustomerStartCreditVM
        {
            get
            {
                // This is the 'lazy load' part. The UI asks for this property, 
                // but we might have not yet created one so we do it now! 
                // This means we only create view models if we have to, and without the code 
                // below we would need to make sure we create this view model 'up front', 
                // or not use it at all; 
                if (_customerStartCreditVM == null)
                    _customerStartCreditVM = new CustomerStopCreditViewModel(_selectedAccountFrom, _selectedAccountTo, _selectedSortKeyFrom,
                    _selectedSortKeyTo, _selectedGroupFromLookupID, _selectedGroupToLookupID, _selectedCustomerTypeLookupID, false, true, _balancesDate);
                return _customerStartCreditVM;
            }
            set
            {
                if (_customerStartCreditVM == value)
                {
                    return;
                }

                _customerStartCreditVM = value;
                base.NotifyPropertyChanged(_customerStartCreditVMEventArgs);
            }
        }

        #endregion


        #endregion Properties

        #region Methods

        /// <summary>
        /// Both loops read the backing fields rather than the lazy properties, so both child view
        /// models must already exist, which they do once their properties have been read. For each
        /// list, when saving, every customer is saved whether or not it changed. A report row is
        /// added only for customers the child reports as changed.
        /// </summary>
        private DataTable ProcessCustomer(bool saveChanges)
        {
            var dt = SetupCreditReportDataTable();

            foreach (var customer in _customerStopCreditVM.Customers)
            {
                if (saveChanges)
                {
                    CurrentClientHelper.ClientCustomers.SaveCustomer(customer);
                }

                // HasChanged receives the ID and the current IsStopCredit flag. The row is then
                // tagged by the list it came from (true here, false in the start loop), not by
                // that flag.
                if (_customerStopCreditVM.HasChanged(customer.CustomerID, customer.IsStopCredit))
                {
                    // NewRow only creates a row with the table's columns; it is attached when
                    // AddDataRowForCreditReport calls Rows.Add.
                    var dr = dt.NewRow();
                    AddDataRowForCreditReport(dt, dr, customer, true, saveChanges);
                }
            }


            if (saveChanges)
            {
                // The list is refreshed only after all its rows are collected, with the same true,
                // false flags it was created with.
                CustomerStopCreditVM.RefreshCustomers(true, false);
            }

            foreach (var customer in _customerStartCreditVM.Customers)
            {
                if (saveChanges)
                {
                    CurrentClientHelper.ClientCustomers.SaveCustomer(customer);
                }

                if (_customerStartCreditVM.HasChanged(customer.CustomerID, customer.IsStopCredit))
                {
                    var dr = dt.NewRow();
                    AddDataRowForCreditReport(dt, dr, customer, false, saveChanges);
                }
            }


            if (saveChanges)
            {
                CustomerStartCreditVM.RefreshCustomers(false, true);
            }

            return dt;
        }

        /// <summary>
        /// Fills and attaches one row. The first eight columns repeat the selection criteria on
        /// every row, the next three identify the customer, and the last two carry the list flag
        /// and the print-only flag. isPrintOnly is the inverse of savedChanges, so a Print List run
        /// gives true and a processed run gives false.
        /// </summary>
        private void AddDataRowForCreditReport(DataTable dt, DataRow dr, DOCustomer customer, bool isStopCredit, bool savedChanges)
        {
            dr["AccountFrom"] = _selectedAccountFrom;
            dr["AccountTo"] = _selectedAccountTo;
            // An empty From sort key, null groups and a null customer type print as "** Unassigned
            // **". The To sort key is copied as given, even when it is empty.
            dr["SortKeyFrom"] = string.IsNullOrEmpty(_selectedSortKeyFrom) ? "** Unassigned **" : _selectedSortKeyFrom;
            dr["SortKeyTo"] = _selectedSortKeyTo;
            dr["GroupFrom"] = _selectedGroupFrom == null ? "** Unassigned **" : _selectedGroupFrom.Code;
            dr["GroupTo"] = _selectedGroupTo == null ? "** Unassigned **" : _selectedGroupTo.Code;
            dr["CustomerType"] = _selectedCustomerType == null ? "** Unassigned **" : _selectedCustomerType.Code;
            // Formatted in day, month, year order.
            dr["DateAsAt"] = _balancesDate.ToString("dd/MM/yyyy");
            dr["AccountNo"] = customer.CustomerID;
            dr["SortKey"] = customer.CustomerCode;
            // ContactDetail must not be null here; a null throws, and the exception reaches the
            // calling command's catch.
            dr["CustomerFullName"] = customer.ContactDetail.FullName;
            if (isStopCredit)
                dr["IsStopCredit"] = true;
            else
            {
                dr["IsStopCredit"] = false;
            }

            if (savedChanges)
            {
                dr["isPrintOnly"] = false;
            }
            else
            {
                dr["isPrintOnly"] = true;
            }

            dt.Rows.Add(dr);
        }

        /// <summary>
        /// Columns are added by name only, so each one takes the default string type. The names,
        /// including the lower-case isPrintOnly, must match the keys assigned in
        /// AddDataRowForCreditReport, or those assignments throw.
        /// </summary>
        private DataTable SetupCreditReportDataTable()
        {
            var dt = new DataTable();

            dt.TableName = "CustomerCreditManagement";
            dt.Columns.Add("AccountFrom");
            dt.Columns.Add("AccountTo");
            dt.Columns.Add("SortKeyFrom");
            dt.Columns.Add("SortKeyTo");
            dt.Columns.Add("GroupFrom");
            dt.Columns.Add("GroupTo");
            dt.Columns.Add("CustomerType");
            dt.Columns.Add("DateAsAt");
            dt.Columns.Add("AccountNo");
            dt.Columns.Add("SortKey");
            dt.Columns.Add("CustomerFullName");
            dt.Columns.Add("IsStopCredit");
            dt.Columns.Add("isPrintOnly");

            return dt;
        }

        /// <summary>
        /// Creates a report view model for the credit management type, selects the report whose
        /// FileName is CustomerCreditManagement.StopCredit, and previews it with the given table.
        /// FirstOrDefault leaves SelectedReport null when no report has that name. Errors are shown
        /// and logged here instead of reaching the caller.
        /// </summary>
        private void RunStopCreditReport(DataTable dt)
        {
            try
            {
                var reportVM = new ReportViewModel(ReportType.CustomerCreditManagement);

                if (reportVM != null)
                {
                    reportVM.SelectedReport = reportVM.Reports.FirstOrDefault(x => x.FileName == @"CustomerCreditManagement.StopCredit");
                    reportVM.ReportParameterVM.SelectedDataSource = dt;
                }
                reportVM.ReportParameterVM.PreviewReportCommand.Execute(true);
            }
            catch (Exception ex)
            {
                ExceptionHelper.CheckExceptionType(ex, typeof(GlobalException));
                _messageBoxService.ShowError(ex.Message);
                CurrentClientHelper.ClientAudit.LogException(ex, EventCategory.ProgramFault);
            }
        }
        #endregion Methods
    }
}
