/*
 * Two popup viewmodels for customer accounts. The first lets the user pick a customer and hands
 * that customer to a details sub viewmodel, where the user ticks transactions as matched. Once the
 * ticked lines total zero and share a date, it posts them in one call. The second receives
 * finance-charge filter values through its constructor and builds a details sub viewmodel from
 * them on first read. From that sub viewmodel's customers it either posts the charges due or fills
 * a DataTable and previews it as a report, and each catch shows the error in a message box and
 * logs it.
 */
using Cinch;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Runtime.Serialization;
using Infusion.CommonUtilities;
using Infusion.CommonUtilities.Exceptions;
using Infusion.CommonUtilities.Helpers;
using Infusion.DataObjects;
using Infusion.DataObjects.Customers;
using Infusion.DataObjects.Helpers;
using System.Linq;

namespace Infusion.ViewModels
{
    /// <summary>
    /// Match customer invoices to credit notes
    /// </summary>
    public class MatchInvoicesToCreditNotesViewModel : InfViewModelBase
    {
        #region Properties
        #region MatchInvoicesToCreditNotesDetailsVM
        /// <summary>
        /// Created lazily by the getter, which replaces a null value with a fresh instance, so
        /// reads of the property never yield null.
        /// </summary>
        private MatchInvoicesToCreditNotesDetailsViewModel _matchInvoicesToCreditNotesDetailsVM;
        /// <summary>
        /// Gets/sets the sub viewmodel for match invoices to credit notes details
        /// </summary>
        public MatchInvoicesToCreditNotesDetailsViewModel MatchInvoicesToCreditNotesDetailsVM
        {
            get
            {
                if (_matchInvoicesToCreditNotesDetailsVM == null)
                    _matchInvoicesToCreditNotesDetailsVM = new MatchInvoicesToCreditNotesDetailsViewModel();
                return _matchInvoicesToCreditNotesDetailsVM;
            }
            // Assigning the same instance is ignored and raises no notification; a different
            // instance notifies bindings through the cached event args.
            set
            {
                if (_matchInvoicesToCreditNotesDetailsVM == value)
                    return;
                _matchInvoicesToCreditNotesDetailsVM = value;

                NotifyPropertyChanged(_matchInvoicesToCreditNotesDetailsVMEventArgs);
            }
        }
        /// <summary>
        /// Property changed handler for MatchInvoicesToCreditNotesDetailsVM
        /// </summary>
        public static readonly PropertyChangedEventArgs _matchInvoicesToCreditNotesDetailsVMEventArgs
                    = InfObservableHelper.CreateArgs<MatchInvoicesToCreditNotesViewModel>(
                    x => x.MatchInvoicesToCreditNotesDetailsVM);
        #endregion
        #region CustomerCode        
        private string _customerCode;
        public string CustomerCode
        {
            get
            {
                return _customerCode;
            }
            set
            {
                if (_customerCode == value)
                    return;
                _customerCode = value;

                NotifyPropertyChanged(_customerCodeEventArgs);
            }
        }
        public static readonly PropertyChangedEventArgs _customerCodeEventArgs
                    = InfObservableHelper.CreateArgs<MatchInvoicesToCreditNotesViewModel>(
                    x => x.CustomerCode);
        #endregion
        #region IsCustomerSelected        
        private bool _isCustomerSelected;
        public bool IsCustomerSelected
        {
            // The getter is derived from SelectedCustomer and ignores the backing field; the
            // setter only serves to raise the change notification when that field changes.
            get
            {
                return SelectedCustomer != null;
            }
            set
            {
                if (_isCustomerSelected == value)
                    return;
                _isCustomerSelected = value;

                NotifyPropertyChanged(_isCustomerSelectedEventArgs);
            }
        }
        public static readonly PropertyChangedEventArgs _isCustomerSelectedEventArgs
                    = InfObservableHelper.CreateArgs<MatchInvoicesToCreditNotesViewModel>(
                    x => x.IsCustomerSelected);
        #endregion 
        #region SelectedCustomerID
        private int _selectedCustomerID;
        public int SelectedCustomerID
        {
            get
            {
                return _selectedCustomerID;
            }
            set
            {
                if (_selectedCustomerID == value)
                    return;
                _selectedCustomerID = value;

                NotifyPropertyChanged(_selectedCustomerIDEventArgs);
            }
        }
        public static readonly PropertyChangedEventArgs _selectedCustomerIDEventArgs
                    = InfObservableHelper.CreateArgs<MatchInvoicesToCreditNotesViewModel>(
                    x => x.SelectedCustomerID);
        #endregion
        #region SelectedCustomer
        /// <summary>
        /// Changing the customer updates the details sub viewmodel, the selected-customer flag and,
        /// in the background, SelectedCustomerID.
        /// </summary>
        private DOCustomer _selectedCustomer;
        [DataMember]
        public DOCustomer SelectedCustomer
        {
            get
            {
                return _selectedCustomer;
            }
            set
            {
                if (_selectedCustomer == value)
                    return;
                _selectedCustomer = value;

                // Always sets true, even when the new customer is null, so this raises a
                // notification only on the first change after construction; the getter still
                // reports false for a null customer.
                IsCustomerSelected = true;

                // Goes through the lazy property, so the sub viewmodel exists before it receives
                // the customer.
                this.MatchInvoicesToCreditNotesDetailsVM.CurrentCustomer = _selectedCustomer;

                //notify
                NotifyPropertyChanged(_selectedCustomerEventArgs);
                // The first delegate does the work and the second runs once it finishes. The work
                // copies the customer's ID into SelectedCustomerID, or 0 when the customer is
                // cleared. The completion raises the SelectedCustomer notification a second time.
                // The worker argument and result of 0 carry no data.
                new BackgroundTaskManager<int,
                    int>((args) =>
                    {
                        if (_selectedCustomer != null)
                            SelectedCustomerID = _selectedCustomer.CustomerID;
                        else
                            SelectedCustomerID = 0;
                        return 0;
                    }, (result) =>
                    {
                        NotifyPropertyChanged(_selectedCustomerEventArgs);
                    })
                { WorkerArgument = 0 }.RunBackgroundTask();
            }
        }
        /// <summary>
        /// Reference to DataEventArgs for SelectedCustomer
        /// </summary>
        public static readonly PropertyChangedEventArgs _selectedCustomerEventArgs
        = ObservableHelper.CreateArgs<MatchInvoicesToCreditNotesViewModel>(x => x.SelectedCustomer);
        #endregion
        /// <summary>
        /// True only when at least one transaction in the sub viewmodel is ticked as matched, so
        /// the command cannot run on an empty selection, which ExecuteMatchCommand relies on.
        /// </summary>
        public bool CanExecuteMatchCommand
        {
            get
            {
                if (this.MatchInvoicesToCreditNotesDetailsVM != null)
                {
                    var lineToSave = this.MatchInvoicesToCreditNotesDetailsVM.Transactions.FirstOrDefault(x => x.Matched == true);
                    if (lineToSave != null)
                    {
                        return true;
                    }
                }
                return false;
            }
        }
        public SimpleCommand<object, object> MatchCommand { get; private set; }
        /// <summary>
        /// Validates the ticked lines, asks for confirmation and posts them in one call. A failed
        /// check returns early and leaves the popup open, so the user can change the ticks and try
        /// again.
        /// </summary>
        private void ExecuteMatchCommand()
        {
            try
            {
                // Any nonzero tagged total stops here; the ticked items must net to zero before
                // anything is posted.
                if (this.MatchInvoicesToCreditNotesDetailsVM.TaggedTotal != 0)
                {
                    _messageBoxService.ShowInformation("Please make sure the matched total is zero");
                    return;
                }

                var taggedList = this.MatchInvoicesToCreditNotesDetailsVM.Transactions.Where(x => x.Matched == true).ToList();
                // First throws on an empty list; the can-execute check requires a ticked line, and
                // any throw lands in the catch below.
                var firstFromTaggedList = taggedList.First();
                // Compares calendar days only, so two lines on the same day at different times
                // count as equal, and any line on another day is returned here.
                var differentDate = taggedList.FirstOrDefault(x => x.TransactionDate.Date != firstFromTaggedList.TransactionDate.Date);

                // differentDate is only chosen when its day differs from the first line's, so a
                // non-null result alone means the dates disagree.
                if (differentDate != null && firstFromTaggedList.TransactionDate.Date != differentDate.TransactionDate.Date)
                {
                    _messageBoxService.ShowInformation("Please make sure all transactions to be matched have the same date");
                    return;
                }

                // Only an explicit Yes posts; any other answer skips posting but still reaches the
                // popup close below.
                var confirm = _messageBoxService.ShowYesNo("Are you sure you wish to match the selected invoices/credits? \nThe matched items will NOT appear on the customer's statements. This process cannot be reversed without a backup.", CustomDialogIcons.Question);
                if (confirm == CustomDialogResults.Yes)
                {
                    // The whole ticked list goes in a single call rather than line by line.
                    CurrentClientHelper.ClientCustomers.PostCustomerMatchInvoiceCreditNoteAtomic(taggedList);
                    _messageBoxService.ShowInformation("Matching Invoices to Credit Notes has been completed.");
                }
                // Reached after both Yes and No. An exception earlier in the try skips it and
                // leaves the popup open.
                CloseActivePopUpCommand.Execute(true);
            }
            catch (Exception ex)
            {
                // The exception is passed to the helper with GlobalException as the type, then its
                // message is shown and it is logged.
                ExceptionHelper.CheckExceptionType(ex, typeof(GlobalException));
                _messageBoxService.ShowError(ex.Message);
                CurrentClientHelper.ClientAudit.LogException(ex, EventCategory.General);
            }
        }
        #endregion
        /// <summary>
        /// Sets up a floating, closeable popup and wires the match command to its can-execute
        /// property and handler.
        /// </summary>
        public MatchInvoicesToCreditNotesViewModel()
        {
            IsFloat = true;
            IsCloseable = true;
            DisplayName = "Match Customer Invoices/Credit Notes";
            // The can-execute lambda re-reads CanExecuteMatchCommand each time it is queried, so
            // enablement follows the ticks in the sub viewmodel.
            this.MatchCommand = new SimpleCommand<object, object>(x => CanExecuteMatchCommand,
                                                       x => ExecuteMatchCommand());


        }

    }

    /// <summary>
    /// Caluculate and Adjust Customer finance charges
    /// </summary>
    public class CustomerFinanceChargesPreviewViewModel : InfValidatingViewModelBase
    {
        #region Properties

        #region FinanceChargesDetailsVM
        /// <summary>
        /// Built on first read from the filter fields the constructor stores; the constructor has
        /// finished before any read, so the sub viewmodel always sees those values.
        /// </summary>
        private FinanceChargesDetailsViewModel _financeChargesDetailsVM;
        /// <summary>
        /// Sub viewmodel for finance charges details
        /// </summary>
        public FinanceChargesDetailsViewModel FinanceChargesDetailsVM
        {
            get
            {
                // Receives lookup IDs rather than lookup objects, with 0 standing for a missing
                // group or customer type. It receives the balances date but not the transaction
                // date, which is kept for posting.
                if (_financeChargesDetailsVM == null)
                    _financeChargesDetailsVM = new FinanceChargesDetailsViewModel(
                        _selectedAccountFrom,
                        _selectedAccountTo,
                        _selectedSortKeyFrom,
                        _selectedSortKeyTo,
                        _selectedGroupFromLookupID,
                        _selectedGroupToLookupID,
                        _selectedCustomerTypeLookupID,
                        _miniumBalanceAge,
                        _includeCreditBalances,
                        _balancesDate);
                return _financeChargesDetailsVM;
            }
            set
            {
                if (_financeChargesDetailsVM == value)
                    return;
                _financeChargesDetailsVM = value;

                NotifyPropertyChanged(_financeChargesDetailsVMEventArgs);
            }
        }
        /// <summary>
        /// Property changed handler for FinanceChargesDetailsVM
        /// </summary>
        public static readonly PropertyChangedEventArgs _financeChargesDetailsVMEventArgs
                    = InfObservableHelper.CreateArgs<CustomerFinanceChargesPreviewViewModel>(
                    x => x.FinanceChargesDetailsVM);
        #endregion

        /// <summary>
        /// Filter values copied from the constructor and passed unchanged to the details sub
        /// viewmodel on its first read.
        /// </summary>
        private int _selectedAccountFrom;
        private int _selectedAccountTo;
        private string _selectedSortKeyFrom;
        private string _selectedSortKeyTo;
        private int _selectedGroupFromLookupID;
        private int _selectedGroupToLookupID;
        private int _selectedCustomerTypeLookupID;
        #endregion

        private DOLookupExternal _selectedGroupFrom;
        private DOLookupExternal _selectedGroupTo;
        private DOLookupExternal _selectedCustomerType;
        private Month _miniumBalanceAge;
        private bool _includeCreditBalances;
        private DateTime _balancesDate;
        /// <summary>
        /// Used only as the posting date in ExecuteProcessFinanceChargesCommand, not to select
        /// customers.
        /// </summary>
        private DateTime _transactionDate;

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="selectedAccountFrom"></param>
        /// <param name="selectedAccountTo"></param>
        /// <param name="selectedSortKeyFrom"></param>
        /// <param name="selectedSortKeyTo"></param>
        /// <param name="selectedGroupFrom"></param>
        /// <param name="selectedGroupTo"></param>
        /// <param name="selectedCustomerType"></param>
        /// <param name="miniumBalanceAge"></param>
        /// <param name="includeCreditBalances"></param>
        /// <param name="balancesDate"></param>
        /// <param name="transactionDate"></param>
        public CustomerFinanceChargesPreviewViewModel(
                int selectedAccountFrom,
                int selectedAccountTo,
                string selectedSortKeyFrom,
                string selectedSortKeyTo,
                DOLookupExternal selectedGroupFrom,
                DOLookupExternal selectedGroupTo,
                DOLookupExternal selectedCustomerType,
                Month miniumBalanceAge,
                bool includeCreditBalances,
                DateTime balancesDate,
                DateTime transactionDate
            )
        {
            // Both commands are wired here, and both can-execute properties return true, so the
            // two commands are always enabled.
            IsFloat = true;
            IsCloseable = true;
            DisplayName = "Customer Finance Charges - Preview";
            this.ProcessFinanceChargesCommand = new SimpleCommand<object, object>(x => CanExecuteProcessFinanceChargesCommand,
                x => ExecuteProcessFinanceChargesCommand());
            this.PrintFinanceChargesCommand = new SimpleCommand<object, object>(x => CanExecutePrintFinanceChargesCommand,
                x => ExecutePrintFinanceChargesCommand());
            // A null lookup becomes ID 0; the fields below keep the raw parameters as given.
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
            _miniumBalanceAge = miniumBalanceAge;
            _includeCreditBalances = includeCreditBalances;
            _transactionDate = transactionDate;
        }

        #region ProcessFinanceChargesCommand
        private bool CanExecuteProcessFinanceChargesCommand
        {
            get
            {
                return true;
            }
        }
        public SimpleCommand<object, object> ProcessFinanceChargesCommand { get; private set; }
        /// <summary>
        /// Collects the customers flagged for a charge, keyed by customer ID with the amount due,
        /// and posts them in one call. For example, flagged customers 12 and 40 owing 5.50 and 3.00
        /// give a two-entry map and a single post.
        /// </summary>
        private void ExecuteProcessFinanceChargesCommand()
        {
            try
            {
                Dictionary<int, decimal> processFinanceChargeFor = new Dictionary<int, decimal>();
                // Reads the backing field, not the property, so it depends on
                // FinanceChargesDetailsVM having been read before. Otherwise the field is null and
                // the resulting exception lands in the catch.
                foreach (DOCustomer customer in _financeChargesDetailsVM.Customers)
                {
                    if (customer.HasFinanceCharge)
                    {
                        // Add throws on a repeated customer ID, and the catch below reports that.
                        processFinanceChargeFor.Add(customer.CustomerID, customer.FinanceChargeDue);
                    }
                }
                // With no flagged customers nothing is posted and the user is told so; the popup
                // closes in both branches.
                if (processFinanceChargeFor.Count > 0)
                {
                    // Sends the constructor's transaction date, the ID-to-amount map and the
                    // statement message taken from the sub viewmodel.
                    CurrentClientHelper.ClientCustomers.PostCustomerFinanceChargesAtomic(
                        _transactionDate,
                        processFinanceChargeFor,
                        _financeChargesDetailsVM.StatementMessage);
                    _messageBoxService.ShowInformation("Finance changes have been processed.");
                }
                else
                {
                    _messageBoxService.ShowInformation("There were no customers selected to process. Finance charges have not been processed.");
                }
                CloseActivePopUpCommand.Execute(true);
            }
            catch (Exception ex)
            {
                // Logged before the message box; the message joins a fixed prefix, the exception
                // text and a pointer to the error log.
                ExceptionHelper.CheckExceptionType(ex, typeof(GlobalException));
                CurrentClientHelper.ClientAudit.LogException(ex, EventCategory.General);
                _messageBoxService.ShowError(
                    "There was a problem processing the finance charge. "
                    + ex.Message + Environment.NewLine
                    + "Please check error log for more detail.");
            }
        }
        #endregion


        #region PrintFinanceChargesCommand
        private bool CanExecutePrintFinanceChargesCommand
        {
            get
            {
                return true;
            }
        }
        public SimpleCommand<object, object> PrintFinanceChargesCommand { get; private set; }
        /// <summary>
        /// Builds the report table from flagged customers and previews it. Unlike processing,
        /// nothing is posted and the popup stays open. Its error message leaves out the exception
        /// text.
        /// </summary>
        private void ExecutePrintFinanceChargesCommand()
        {
            try
            {
                var CustomerList = ProcessCustomer();
                RunFinanceChargesReport(CustomerList);
            }
            catch (Exception ex)
            {
                ExceptionHelper.CheckExceptionType(ex, typeof(GlobalException));
                CurrentClientHelper.ClientAudit.LogException(ex, EventCategory.General);
                _messageBoxService.ShowError(
                    "There was a problem printing the finance charge list."
                    + Environment.NewLine
                    + "Please check error log for more detail.");
            }
        }
        #endregion

        /// <summary>
        /// Adds one row per customer flagged with a finance charge, in the order of the sub
        /// viewmodel's list. It has the same backing-field dependency as processing.
        /// </summary>
        private System.Data.DataTable ProcessCustomer()
        {
            var dt = SetupFinanceChargesReportDataTable();
            foreach (DOCustomer customer in _financeChargesDetailsVM.Customers)
            {
                if (customer.HasFinanceCharge)
                {
                    // NewRow only creates a row with the table's schema; the helper fills it and
                    // adds it to the table.
                    var dr = dt.NewRow();
                    AddDataRowForFinanceChargesReport(dt, dr, customer);
                }
            }
            return dt;
        }

        private System.Data.DataTable SetupFinanceChargesReportDataTable()
        {
            // Columns are added by name only, so each is a string column and the values assigned
            // later are stored as text.
            return new System.Data.DataTable()
            {
                TableName = "CustomerFinanceCharges",
                Columns =
                {
                "AccountNo",
                "SortKey",
                "CustomerFullName",
                "OutstandingBalance",
                "OverdueBalance",
                "FinanceCharge",
                "DateAsAt" }
            };
        }

        /// <summary>
        /// Fills the row and appends it to dt; the row must come from dt.NewRow so that it has the
        /// same columns. AccountNo receives the customer ID and SortKey the customer code.
        /// </summary>
        private void AddDataRowForFinanceChargesReport(System.Data.DataTable dt, System.Data.DataRow dr, DOCustomer customer)
        {
            dr["AccountNo"] = customer.CustomerID;
            dr["SortKey"] = customer.CustomerCode;
            // ContactDetail must be non-null for every flagged customer, or this throws into the
            // print command's catch.
            dr["CustomerFullName"] = customer.ContactDetail.FullName;
            dr["OutstandingBalance"] = customer.OutstandingBalance;
            dr["OverdueBalance"] = customer.OverdueBalance;
            dr["FinanceCharge"] = customer.FinanceChargeDue;
            // Every row gets the same balances date. In the format string the slashes become the
            // current culture's date separator, so the text can differ by machine settings.
            dr["DateAsAt"] = _balancesDate.ToString("dd/MM/yyyy");
            // Without this Add the filled row would stay detached and the report would not include
            // it.
            dt.Rows.Add(dr);


        }

        /// <summary>
        /// Opens a viewer for the finance charge report type and picks the report whose file name
        /// matches. It gives that report the table as its data source and previews it. Its own
        /// catch shows and logs errors, so they never reach the print command's handler.
        /// </summary>
        private void RunFinanceChargesReport(System.Data.DataTable dt)
        {
            try
            {
                var rvm = new ReportViewModel(ReportType.CustomerFinanceChargeReport);
                if (rvm != null)
                {
                    //select report that has the name Customer.FinanceCharges
                    rvm.SelectedReport = rvm.Reports.FirstOrDefault(x => x.FileName == "Customer.FinanceCharges");
                    //get the datatable for the report
                    rvm.ReportParameterVM.SelectedDataSource = dt;
                }
                //preview it
                rvm.ReportParameterVM.PreviewReportCommand.Execute(true);

            }
            catch (Exception ex)
            {
                // Shows the raw exception message first, then logs the exception.
                ExceptionHelper.CheckExceptionType(ex, typeof(GlobalException));
                _messageBoxService.ShowError(ex.Message);
                CurrentClientHelper.ClientAudit.LogException(ex, EventCategory.General);
            }
        }
    }
}
