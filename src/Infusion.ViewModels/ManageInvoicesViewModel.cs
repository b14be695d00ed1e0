/*
 * Drives a screen that lists customer invoices one page at a time and acts on the rows the user
 * selects. A background task reads the current filter text, page index, date range and status,
 * then fetches a page of up to 100 invoices. When it finishes, it refills Invoices and, for staff
 * limited to one location, removes invoices raised from other locations. Changing the start date,
 * end date or status reloads the list, as do the search command, a mediator message and most of
 * the commands after they save. The constructor must build the background worker before anything
 * calls RefreshInvoices, because RefreshInvoices uses it without a null check.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using Cinch;
using Infusion.CommonUtilities;
using Infusion.CommonUtilities.Exceptions;
using Infusion.CommonUtilities.Helpers;
using Infusion.DataObjects;
using Infusion.DataObjects.Customers;
using Infusion.DataObjects.Products;
using Infusion.DataObjects.Helpers;
using Infusion.DataObjects.Reporting;
using Infusion.ViewModels.Helpers;

namespace Infusion.ViewModels
{
    public class ManageInvoicesViewModel : InfViewModelBase
    {
        #region Private Members

        /// <summary>
        /// Runs the paged invoice query off the UI thread and hands the result to a completion
        /// delegate. It is created once by SetupInvoicesBackgroundWorker and reused by every
        /// RefreshInvoices call.
        /// </summary>
        private BackgroundTaskManager<List<DOCustomerInvoice>, List<DOCustomerInvoice>> _bgWorker;

        #endregion Private Members

        #region Public Properties

        private AddRangeObservableCollection<DOCustomerInvoice> _invoices;
        /// <summary>
        /// One shared static args instance is reused for every Invoices change notification. The
        /// same pattern is repeated for each bindable property below.
        /// </summary>
        public static readonly PropertyChangedEventArgs _invoicesEventArgs = InfObservableHelper.CreateArgs<ManageInvoicesViewModel>(x => x.Invoices);
        /// <summary>
        /// Gets the Invoices property.
        /// </summary>
        public AddRangeObservableCollection<DOCustomerInvoice> Invoices
        {
            get
            {
                return _invoices;
            }

            set
            {
                // The comparison is by reference, so assigning a different collection always
                // raises the notification, even when it holds the same invoices.
                if (_invoices == value)
                {
                    return;
                }

                _invoices = value;
                NotifyPropertyChanged(_invoicesEventArgs);
            }
        }

        /// <summary>
        /// Holds the rows selected in the grid. The hold, unhold, post, delete and email commands
        /// iterate this collection, and their CanExecute checks test it for null.
        /// </summary>
        private ObservableCollection<DOCustomerInvoice> _selectedInvoices;
        public static readonly PropertyChangedEventArgs _selectedInvoicesEventArgs = InfObservableHelper.CreateArgs<ManageInvoicesViewModel>(x => x.SelectedInvoices);
        /// <summary>
        /// Gets the SelectedInvoices property.
        /// </summary>
        public ObservableCollection<DOCustomerInvoice> SelectedInvoices
        {
            get
            {
                return _selectedInvoices;
            }

            set
            {
                if (_selectedInvoices == value)
                {
                    return;
                }

                _selectedInvoices = value;
                NotifyPropertyChanged(_selectedInvoicesEventArgs);
            }
        }

        /// <summary>
        /// The single current row, used by the edit, swap, duplicate, preview and double-click
        /// commands.
        /// </summary>
        private DOCustomerInvoice _selectedInvoice;
        public static readonly PropertyChangedEventArgs _selectedInvoiceEventArgs = InfObservableHelper.CreateArgs<ManageInvoicesViewModel>(x => x.SelectedInvoice);
        /// <summary>
        /// Gets the SelectedInvoice property.
        /// </summary>
        public DOCustomerInvoice SelectedInvoice
        {
            get
            {
                return _selectedInvoice;
            }

            set
            {
                if (_selectedInvoice == value)
                {
                    return;
                }

                _selectedInvoice = value;
                NotifyPropertyChanged(_selectedInvoiceEventArgs);
            }
        }

        #region Filter Properties

        /// <summary>
        /// Read only by the background query when a load runs. Setting it does not reload anything
        /// by itself; SearchCommand starts the load.
        /// </summary>
        private string _currentFilterText;
        public static readonly PropertyChangedEventArgs _currentFilterTextEventArgs = InfObservableHelper.CreateArgs<ManageInvoicesViewModel>(x => x.CurrentFilterText);
        /// <summary>
        /// Gets or sets the CurrentFilterText property.
        /// </summary>
        public string CurrentFilterText
        {
            get
            {
                return this._currentFilterText;
            }

            set
            {
                if (_currentFilterText == value)
                {
                    return;
                }

                _currentFilterText = value;

                NotifyPropertyChanged(_currentFilterTextEventArgs);
            }
        }

        /// <summary>
        /// Zero-based page number passed to the paged query. Setting it does not reload, so the
        /// caller must run RefreshInvoices afterwards, as ExecuteSearchCommand does.
        /// </summary>
        private int _pageIndex;
        public static readonly PropertyChangedEventArgs _pageIndexEventArgs = InfObservableHelper.CreateArgs<ManageInvoicesViewModel>(x => x.PageIndex);
        /// <summary>
        /// Gets or sets the PageIndex property.
        /// </summary>
        public int PageIndex
        {
            get
            {
                return this._pageIndex;
            }

            set
            {
                if (_pageIndex == value)
                {
                    return;
                }

                _pageIndex = value;

                NotifyPropertyChanged(_pageIndexEventArgs);
            }
        }

        /// <summary>
        /// Total count reported by the server query. It is set from inside the background delegate
        /// and is not reduced by the per-location filtering done in the completion delegate.
        /// </summary>
        private int _invoicesPagedCount;
        public static readonly PropertyChangedEventArgs _invoicesPagedCountEventArgs = InfObservableHelper.CreateArgs<ManageInvoicesViewModel>(x => x.InvoicesPagedCount);
        /// <summary>
        /// Gets or sets the InvoicesPagedCount property.
        /// </summary>
        public int InvoicesPagedCount
        {
            get
            {
                return this._invoicesPagedCount;
            }

            set
            {
                if (_invoicesPagedCount == value)
                {
                    return;
                }

                _invoicesPagedCount = value;

                NotifyPropertyChanged(_invoicesPagedCountEventArgs);
            }
        }

        /// <summary>
        /// MinimumDate acts as a marker meaning "not resolved yet". The getter replaces it on first
        /// read.
        /// </summary>
        private DateTime _startDate = GlobalConstants.MinimumDate;
        public static readonly PropertyChangedEventArgs _startDateEventArgs = ObservableHelper.CreateArgs<ManageInvoicesViewModel>(x => x.StartDate);
        /// <summary>
        /// Gets or sets the StartDate property.
        /// </summary>
        public DateTime StartDate
        {
            get
            {
                // The default is resolved lazily and cached without a change notification. A
                // configured System_TransDateFrom wins unless it equals either the minimum or
                // maximum sentinel.
                if (_startDate == GlobalConstants.MinimumDate)
                {
                    DateTime from = CurrentApplicationSettingContext.System_TransDateFrom;
                    if (from == GlobalConstants.MinimumDate || from == GlobalConstants.MaximumDate)
                    {
                        // With no configured from-date: if now is before System_FinancialYear, the
                        // start is the first of the current month; otherwise it is
                        // System_FinancialYear itself. For example, a financial-year value later
                        // than today yields the first of this month.
                        if (DateTime.Now < CurrentApplicationSettingContext.System_FinancialYear)
                            _startDate = GlobalFunctions.FirstOfMonth(DateTime.Now);
                        else
                            _startDate = CurrentApplicationSettingContext.System_FinancialYear;
                    }
                    else
                        _startDate = from;
                }

                return _startDate;
            }

            set
            {
                if (_startDate == value)
                {
                    return;
                }

                _startDate = value;

                NotifyPropertyChanged(_startDateEventArgs);
                // Every real change to StartDate reloads the list immediately. The PageIndex is
                // not reset here.
                RefreshInvoices();
            }
        }

        /// <summary>
        /// MaximumDate acts as the "not resolved yet" marker for the end date, mirroring
        /// _startDate.
        /// </summary>
        private DateTime _endDate = GlobalConstants.MaximumDate;
        public static readonly PropertyChangedEventArgs _endDateEventArgs = ObservableHelper.CreateArgs<ManageInvoicesViewModel>(x => x.EndDate);
        /// <summary>
        /// Gets or sets the EndDate property.
        /// </summary>
        public DateTime EndDate
        {
            get
            {
                if (_endDate == GlobalConstants.MaximumDate)
                {
                    DateTime to = CurrentApplicationSettingContext.System_TransDateTo;
                    // A to-date equal to either sentinel falls back to the last day of the current
                    // month; any other configured value is used as is.
                    if (to == GlobalConstants.MaximumDate || to == GlobalConstants.MinimumDate)
                        _endDate = GlobalFunctions.LastOfMonth(DateTime.Now);
                    else
                        _endDate = to;
                }

                return _endDate;
            }

            set
            {
                if (_endDate == value)
                {
                    return;
                }

                _endDate = value;

                NotifyPropertyChanged(_endDateEventArgs);
                RefreshInvoices();
            }
        }

        private ObservableCollection<DOLookupInternal> _invoiceStatusList;
        public static readonly PropertyChangedEventArgs _invoiceStatusListEventArgs = InfObservableHelper.CreateArgs<ManageInvoicesViewModel>(x => x.InvoiceStatusList);
        /// <summary>
        /// Gets or sets the InvoiceStatusList property.
        /// </summary>
        public ObservableCollection<DOLookupInternal> InvoiceStatusList
        {
            get
            {
                // Loaded once from the client's cached internal lookups on first read and kept
                // afterwards unless the setter replaces it.
                if (_invoiceStatusList == null)
                    _invoiceStatusList = new ObservableCollection<DOLookupInternal>(
                        CurrentClientHelper.ClientLookup.GetLookupInternalsCached(LookupInternal.InvoiceStatus));

                return _invoiceStatusList;
            }

            set
            {
                if (_invoiceStatusList == value)
                {
                    return;
                }

                _invoiceStatusList = value;

                NotifyPropertyChanged(_invoiceStatusListEventArgs);
            }
        }

        private InvoiceStatusType _selectedInvoiceStatusEnum;
        public static readonly PropertyChangedEventArgs _selectedInvoiceStatusEnumEventArgs = InfObservableHelper.CreateArgs<ManageInvoicesViewModel>(x => x.SelectedInvoiceStatusEnum);
        /// <summary>
        /// Gets or sets the SelectedInvoiceStatusEnum property.
        /// </summary>
        public InvoiceStatusType SelectedInvoiceStatusEnum
        {
            get
            {
                return _selectedInvoiceStatusEnum;
            }

            set
            {
                if (_selectedInvoiceStatusEnum == value)
                {
                    return;
                }

                _selectedInvoiceStatusEnum = value;

                // The reload starts before the change notification is raised. The background query
                // reads _selectedInvoiceStatusEnum when it runs, so it already sees the new value.
                RefreshInvoices();

                NotifyPropertyChanged(_selectedInvoiceStatusEnumEventArgs);
            }
        }

        private ObservableCollection<DOLookupExternal> _customerGroups;
        public static readonly PropertyChangedEventArgs _customerGroupsEventArgs = InfObservableHelper.CreateArgs<ManageInvoicesViewModel>(x => x.CustomerGroups);
        /// <summary>
        /// Gets or sets the CustomerGroups property.
        /// </summary>
        public ObservableCollection<DOLookupExternal> CustomerGroups
        {
            get
            {
                // Loaded once from the cached external lookups for customer groups on first read.
                if (_customerGroups == null)
                    _customerGroups = new ObservableCollection<DOLookupExternal>(
                        CurrentClientHelper.ClientLookup.GetLookupExternalsCached(LookupExternal.CustomerGroup, true));

                return _customerGroups;
            }

            set
            {
                if (_customerGroups == value)
                {
                    return;
                }

                _customerGroups = value;
                NotifyPropertyChanged(_customerGroupsEventArgs);
            }
        }

        #endregion Filter Properties

        #endregion Public Properties

        #region Public Commands

        /// <summary>
        /// Preview SelectedInvoice command.
        /// </summary>
        #region PreviewCommand
        private bool CanExecutePreviewCommand
        {
            get
            {
                return true;
            }
        }

        public SimpleCommand<object, object> PreviewCommand { get; private set; }

        /// <summary>
        /// Builds a preview of the selected invoice from the "Customer.TaxInvoice" report. It adds
        /// a string input parameter named AuditNumber and hands the report to a
        /// ReportParameterViewModel to run.
        /// </summary>
        private void ExecutePreviewCommand()
        {
            try
            {
                DOReport currentReport = CurrentClientHelper.ClientCommon.GetReportByFileNameCached("Customer.TaxInvoice");
                
                currentReport.ReportType = ReportType.Team32Report;

                DOReportParameter taxParam = CurrentClientHelper.ClientCommon.CreateReportParameter();

                taxParam.ReportID = currentReport.ReportID;
                taxParam.ParameterType = ReportParameterType.InputParameter;
                taxParam.DataType = ReportDataType.String;

                taxParam.Code = "AuditNumber";
                // The invoice's AuditNumber is what identifies the invoice to the report.
                taxParam.Value = SelectedInvoice.AuditNumber;

                currentReport.Parameters.Add(taxParam);

                ReportParameterViewModel viewModel = new ReportParameterViewModel();
                viewModel.CurrentReport = currentReport;
                // The preview is run through the parameter view model's own command rather than by
                // showing its dialog.
                viewModel.PreviewReportCommand.Execute(true);
            }
            catch (Exception ex)
            {
                // This catch pattern repeats in every command: the exception is passed to
                // CheckExceptionType, then its message is shown and it is logged through the audit
                // client.
                ExceptionHelper.CheckExceptionType(ex, typeof(GlobalException));

                _messageBoxService.ShowError(ex.Message);
                CurrentClientHelper.ClientAudit.LogException(ex);
            }
        }
        #endregion PreviewCommand

        /// <summary>
        /// Email Invoice
        /// </summary>
        #region EmailCommand

        private bool CanExecuteEmailCommand
        {
            get
            {
                return true;
            }
        }

        public SimpleCommand<object, object> EmailCommand { get; private set; }

        /// <summary>
        /// Emails each selected invoice in turn, stopping early on a send failure or on a customer
        /// without a business address. A success message is shown only when the last send attempt
        /// returned an empty result.
        /// </summary>
        private void ExecuteEmailCommand()
        {
            try
            {
                // Starts non-empty so that the final success message stays hidden when no send was
                // ever attempted, for example with an empty selection or with only non-email
                // invoices selected.
                string emailResult = "Email not sent";
                foreach (DOCustomerInvoice selectedInvoice in SelectedInvoices)
                {
                    // An invoice with EmailInvoice off only shows a notice; the loop then moves on
                    // to the next selected invoice.
                    if (!selectedInvoice.EmailInvoice)
                        _messageBoxService.ShowInformation("This Invoice has not been enabled for Emailing.");
                    else
                    {
                        DOCustomerBase currentCustomer = selectedInvoice.CustomerObject;
                        string email = currentCustomer.ContactDetail.EmailBusiness;

                        // Check for a Business email address for the customer
                        if (!String.IsNullOrEmpty(email))
                        {
                            // An empty or null return from EmailCustomerInvoice means the send
                            // succeeded; any other text marks a failure.
                            emailResult = CurrentClientHelper.ClientCustomers.EmailCustomerInvoice(selectedInvoice);

                            // check the result of the email process
                            if (string.IsNullOrEmpty(emailResult))
                                continue;
                            else
                            {
                                // Inform the user that there was a problem
                                string infoMsg = string.Format("Email cannot be sent. Please see the Audit log for further details.");
                                _messageBoxService.ShowInformation(infoMsg);
                                // After the first failed send the remaining invoices are skipped.
                                // emailResult stays non-empty, so no success message follows.
                                break;
                            }
                        }
                        else
                        {
                            // Inform the user that this customer has no email address set up
                            string informationMessage = string.Format("Email for invoice {0} cannot be sent. " +
                            "Customer: {1} does not have a business email address set up in the system", selectedInvoice.InvoiceNumber, currentCustomer.CustomerDisplayName);

                            _messageBoxService.ShowInformation(informationMessage);
                            // A customer without a business email ends the whole command at once,
                            // so later invoices are not sent and no summary appears.
                            return;
                        }
                    }
                }
                // Trace: invoice A is sent ("") and invoice B has EmailInvoice off. B shows its
                // notice, emailResult is still "", and the success message is shown.
                if (string.IsNullOrEmpty(emailResult))
                    _messageBoxService.ShowInformation("Email(s) sent sucessfully.");
            }
            catch (Exception ex)
            {
                ExceptionHelper.CheckExceptionType(ex, typeof(GlobalException));

                _messageBoxService.ShowError("EmailCommand Error:" + ex.Message);
                CurrentClientHelper.ClientAudit.LogException(ex);
            }
        }
        #endregion

        /// <summary>
        /// HoldSelected command.  Get selected invoice and set IsHeld and SaveCustomerInvoice.
        /// </summary>
        #region HoldSelectedCommand

        private bool CanExecuteHoldSelectedCommand
        {
            get
            {
                // Enabled when at least one selected invoice is pending and not held. Other
                // selected rows may be in any state.
                return ((SelectedInvoices != null) && (SelectedInvoices.Any(x => x.IsPending && (!x.IsHeld))));
            }
        }

        public SimpleCommand<object, object> HoldSelectedCommand { get; private set; }

        private void ExecuteHoldSelectedCommand()
        {
            try
            {
                using (WaitCursor waitCursor = new WaitCursor())
                {
                    foreach (DOCustomerInvoice invoice in SelectedInvoices)
                    {
                        // Each invoice is re-checked because the selection can mix states. Only
                        // pending, unheld invoices are flagged and saved, one save call per
                        // invoice.
                        if (invoice.IsPending && !invoice.IsHeld)
                        {
                            invoice.IsHeld = true;
                            CurrentClientHelper.ClientCustomers.SaveCustomerInvoice(invoice);
                        }
                    }

                    // A single reload after all saves, run while the wait cursor is still shown.
                    RefreshInvoices();
                }
            }
            catch (Exception ex)
            {
                ExceptionHelper.CheckExceptionType(ex, typeof(GlobalException));

                _messageBoxService.ShowError(ex.Message);
                CurrentClientHelper.ClientAudit.LogException(ex);
            }
        }

        #endregion HoldSelectedCommand

        /// <summary>
        /// UnholdSelected command.  Get selected invoice and unset IsHeld and SaveCustomerInvoice.
        /// </summary>
        #region UnholdSelectedCommand

        private bool CanExecuteUnholdSelectedCommand
        {
            get
            {
                // Mirror of the hold check: enabled when at least one selected invoice is both
                // pending and held.
                return ((SelectedInvoices != null) && (SelectedInvoices.Any(x => x.IsPending && x.IsHeld)));
            }
        }

        public SimpleCommand<object, object> UnholdSelectedCommand { get; private set; }

        private void ExecuteUnholdSelectedCommand()
        {
            try
            {
                using (WaitCursor waitCursor = new WaitCursor())
                {
                    foreach (DOCustomerInvoice invoice in SelectedInvoices)
                    {
                        if (invoice.IsPending && invoice.IsHeld)
                        {
                            invoice.IsHeld = false;
                            CurrentClientHelper.ClientCustomers.SaveCustomerInvoice(invoice);
                        }
                    }

                    RefreshInvoices();
                }
            }
            catch (Exception ex)
            {
                ExceptionHelper.CheckExceptionType(ex, typeof(GlobalException));

                _messageBoxService.ShowError(ex.Message);
                CurrentClientHelper.ClientAudit.LogException(ex);
            }
        }

        #endregion UnholdSelectedCommand

        /// <summary>
        /// Post Selected command.  PostCustomerInvoicesAtomic List of selected invoices.
        /// </summary>
        #region PostSelectedCommand

        private bool CanExecutePostSelectedCommand
        {
            get
            {
                // Posting applies only to pending invoices that are not held. The same filter is
                // applied again when building the ID list.
                return ((SelectedInvoices != null) && (SelectedInvoices.Any(x => x.IsPending && (x.IsHeld == false))));
            }
        }

        public SimpleCommand<object, object> PostSelectedCommand { get; private set; }

        private void ExecutePostSelectedCommand()
        {
            try
            {
                bool result = false;
                // One selected row gets a confirmation naming its invoice number; any other count,
                // including zero, gets the generic plural wording.
                if (SelectedInvoices.Count == 1)
                {
                    if (_messageBoxService.ShowYesNo(string.Format("Are you sure you want to post invoice # {0}?{1}{1}Please ensure you have printed the invoice first.",
                        SelectedInvoices[0].InvoiceNumber, Environment.NewLine), CustomDialogIcons.Question) == CustomDialogResults.Yes)
                    {
                        result = true;
                    }
                }
                else
                {
                    if (_messageBoxService.ShowYesNo(string.Format("Are you sure you want to post the selected invoices?{0}{0}Please ensure you have printed the invoices first.",
                        Environment.NewLine), CustomDialogIcons.Question) == CustomDialogResults.Yes)
                    {
                        result = true;
                    }
                }

                if (result)
                {
                    // Only the IDs of pending, unheld invoices are collected. If none qualify
                    // after confirmation, nothing is posted and no message is shown.
                    List<int> invoiceIDs = SelectedInvoices.Where(x => x.IsPending && (x.IsHeld == false)).Select(x => x.InvoiceID).ToList();

                    if (invoiceIDs.Count > 0)
                    {
                        // All collected IDs go to the server in one PostCustomerInvoicesAtomic
                        // call rather than one call per invoice.
                        CurrentClientHelper.ClientCustomers.PostCustomerInvoicesAtomic(invoiceIDs);

                        _messageBoxService.ShowInformation("The selected invoices were posted successfully.");

                        RefreshInvoices();
                    }
                }
            }
            catch (Exception ex)
            {
                ExceptionHelper.CheckExceptionType(ex, typeof(GlobalException));
                _messageBoxService.ShowError(ex.Message);

                // This catch, unlike the others, also reloads the list after a failed post, so the
                // grid shows whatever state the server now holds.
                RefreshInvoices();
                CurrentClientHelper.ClientAudit.LogException(ex);
            }
        }
        #endregion

        /// <summary>
        /// DeleteInvoice command.  Delete invoice selected in datagrid.
        /// </summary>
        #region DeleteInvoiceCommand

        private bool CanExecuteDeleteInvoiceCommand
        {
            get
            {
                // Enabled when any selected invoice is pending, regardless of whether it is held.
                return ((SelectedInvoices != null) && (SelectedInvoices.Any(x => x.IsPending)));
            }
        }

        public SimpleCommand<object, object> DeleteInvoiceCommand { get; private set; }

        private void ExecuteDeleteInvoiceCommand()
        {
            try
            {
                bool result = false;
                if (SelectedInvoices.Count == 1)
                {
                    if (_messageBoxService.ShowYesNo(string.Format("Are you sure you want to delete invoice # {0}?", SelectedInvoices[0].InvoiceNumber),
                        CustomDialogIcons.Question) == CustomDialogResults.Yes)
                    {
                        result = true;
                    }
                }
                else
                {
                    if (_messageBoxService.ShowYesNo(string.Format("Are you sure you want to delete the selected invoices?"),
                        CustomDialogIcons.Question) == CustomDialogResults.Yes)
                    {
                        result = true;
                    }
                }

                if (result)
                {
                    // Each pending invoice is deleted with its own server call; non-pending rows
                    // in the selection are skipped silently. If one call throws, the catch shows
                    // the error without reloading the list.
                    foreach (DOCustomerInvoice invoice in SelectedInvoices)
                    {
                        if (invoice.IsPending)
                        {
                            CurrentClientHelper.ClientCustomers.DeleteCustomerPendingInvoice(invoice.InvoiceID);
                        }
                    }

                    // The list is reloaded before the confirmation message is shown.
                    RefreshInvoices();
                    _messageBoxService.ShowInformation("The selected invoices have been deleted.");
                }
            }
            catch (Exception ex)
            {
                ExceptionHelper.CheckExceptionType(ex, typeof(GlobalException));
                _messageBoxService.ShowError(ex.Message);

                CurrentClientHelper.ClientAudit.LogException(ex);
            }
        }
        #endregion DeleteInvoiceCommand

        /// <summary>
        /// EditInvoice command.  Edit selected invoice.
        /// </summary>
        #region EditInvoiceCommand
        private bool CanExecuteEditInvoiceCommand
        {
            get
            {
                // Requires a current invoice that is still pending; the same rule gates swap and
                // duplicate.
                return (SelectedInvoice != null && SelectedInvoice.IsPending);
            }
        }

        public SimpleCommand<object, object> EditInvoiceCommand { get; private set; }

        private void ExecuteEditInvoiceCommand()
        {
            try
            {
                CustomerEnterInvoiceViewModel viewModel = null;
                using (WaitCursor waitCursor = new WaitCursor())
                {
                    viewModel = new CustomerEnterInvoiceViewModel();

                    // The invoice is fetched again by ID rather than reusing the grid row. The
                    // transaction lines are loaded by the row's ProductTransactionID.
                    viewModel.CurrentInvoice = CurrentClientHelper.ClientCustomers.GetCustomerInvoiceByInvoiceID(SelectedInvoice.InvoiceID);

                    List<DOProductTransactionLine> lines = CurrentClientHelper.ClientProducts.GetProductTransactionLinesByTransactionID(SelectedInvoice.ProductTransactionID);
                    viewModel.TransactionLines = new ObservableCollection<DOProductTransactionLine>(lines);
                    // AddNewTransactionLine is called after the loaded lines are set, and
                    // CalculateTaxTotals is called after that, so the totals cover the complete
                    // line list.
                    viewModel.AddNewTransactionLine();

                    viewModel.CalculateTaxTotals();

                    viewModel.ChargeToVM = new ProductLocationContactViewModel();
                    viewModel.ChargeToVM.ContactDetail = CurrentClientHelper.ClientSecurity.GetContactDetail(viewModel.CurrentInvoice.ChargeToContactDetailID);

                    viewModel.DeliveryVM = new ProductLocationContactViewModel();
                    List<DOAssociatedContact> deliveryContacts = CurrentClientHelper.ClientCommon.GetAssociatedContactsByTypeAndEntityID(AssociatedContactType.Customer_Integrator, viewModel.CurrentInvoice.CustomerID, false);
                    // Uses the customer's associated contact whose contact detail is marked
                    // default. SingleOrDefault throws if more than one is marked, which ends up in
                    // the catch below.
                    DOAssociatedContact defaultDeliveryContact = deliveryContacts.SingleOrDefault(x=>x.ContactDetailObject.IsDefault);
                    // Without a default contact, a new contact detail is created. Otherwise a deep
                    // clone is used, so edits in the dialog do not change the contact object
                    // returned by the lookup.
                    viewModel.DeliveryVM.ContactDetail = (defaultDeliveryContact == null)
                                                                ? CurrentClientHelper.ClientSecurity.CreateContactDetail()
                                                                : GlobalFunctions.DeepClone<DOContactDetail>(defaultDeliveryContact.ContactDetailObject);

                    // Preselects the from-location matching the invoice's transaction; it is null
                    // when no location in viewModel.Locations matches.
                    viewModel.SelectedFromLocation = viewModel.Locations.SingleOrDefault(x => x.ProductLocationID == SelectedInvoice.ProductTransactionObject.LocationFromID);
                }

                // The dialog is shown after the using block ends, so the wait cursor is gone
                // before the window opens.
                _uiVisualizerService.ShowDialog("Common.GenericWindow", viewModel);
            }
            catch (Exception ex)
            {
                ExceptionHelper.CheckExceptionType(ex, typeof(GlobalException));
                _messageBoxService.ShowError(ex.Message);

                CurrentClientHelper.ClientAudit.LogException(ex);
            }
        }
        #endregion EditInvoiceCommand

        /// <summary>
        /// SwapCustomerInvoice command.
        /// </summary>
        #region SwapCustomerInvoiceCommand
        private bool CanExecuteSwapCustomerInvoiceCommand
        {
            get
            {
                return (SelectedInvoice != null && SelectedInvoice.IsPending);
            }
        }

        public SimpleCommand<object, object> SwapCustomerInvoiceCommand { get; private set; }

        private void ExecuteSwapCustomerInvoiceCommand()
        {
            try
            {
                // Moves a pending invoice to another customer in three steps: a first
                // confirmation, a customer picker dialog, then an optional detailed confirmation.
                if (_messageBoxService.ShowYesNo(string.Format("Are you sure to move Invoice # {0} to another Customer?", SelectedInvoice.InvoiceNumber),
                    CustomDialogIcons.Question) == CustomDialogResults.Yes)
                {
                    SelectEntityViewModel viewModel = new SelectEntityViewModel();
                    viewModel.EntityType = LookupGridType.Customer_Invoicing;

                    // The check is HasValue, so any dialog result, true or false, continues. The
                    // picked entity is then tested through the cast below.
                    if (_uiVisualizerService.ShowDialog("Common.GenericWindow",viewModel).HasValue)
                    {
                        DOCustomerBase selectedCustomer = viewModel.Entity as DOCustomerBase;

                        if (selectedCustomer != null)
                        {
                            // Despite its name, this flag gates the move of the invoice.
                            bool proceedWithDeletion = true;

                            // When the user has chosen to hide non-critical questions, the
                            // detailed from/to confirmation is skipped and the move proceeds
                            // directly.
                            if (!CurrentUserSession.UserPreferenceContext.System_HideNonCriticalQuestions)
                            {
                                if (_messageBoxService.ShowYesNo(string.Format("Are you sure you want to move Invoice # {0} from Customer '{1}' ({2}) to Customer '{3}' ({4})",
                                   SelectedInvoice.InvoiceNumber,
                                   SelectedInvoice.CustomerObject.CustomerDisplayName,
                                   SelectedInvoice.CustomerObject.CustomerCode,
                                   selectedCustomer.CustomerDisplayName,
                                   selectedCustomer.CustomerCode),
                                   CustomDialogIcons.Question) != CustomDialogResults.Yes)
                                {
                                    proceedWithDeletion = false;
                                }
                            }

                            // Proceed
                            if (proceedWithDeletion)
                            {
                                // The move is done on the server by invoice ID and target customer
                                // ID. The message reminds the user that delivery details are not
                                // updated by the move.
                                CurrentClientHelper.ClientCustomers.SwapCustomerPendingInvoice(SelectedInvoice.InvoiceID, selectedCustomer.CustomerID);
                                _messageBoxService.ShowInformation(string.Format("The invoice was successfully moved.{0}{0}Please remember to edit the invoice and update any delivery details.", Environment.NewLine));

                                RefreshInvoices();
                            }

                        }
                    }
                }
            }
            catch (Exception ex)
            {
                ExceptionHelper.CheckExceptionType(ex, typeof(GlobalException));
                _messageBoxService.ShowError(ex.Message);

                CurrentClientHelper.ClientAudit.LogException(ex);
            }
        }
        #endregion SwapCustomerInvoiceCommand

        /// <summary>
        /// Search command.
        /// </summary>
        #region SearchCommand

        private bool CanExecuteSearchCommand
        {
            get
            {
                return true;
            }
        }

        public SimpleCommand<object, object> SearchCommand { get; private set; }

        private void ExecuteSearchCommand()
        {
            try
            {
                // Resets paging so that a new filter always starts on the first page, then
                // reloads.
                PageIndex = 0;
                RefreshInvoices();
            }
            catch (Exception ex)
            {
                ExceptionHelper.CheckExceptionType(ex, typeof(GlobalException));

                _messageBoxService.ShowError(ex.Message);
                CurrentClientHelper.ClientAudit.LogException(ex);
            }
        }

        #endregion SearchCommand

        /// <summary>
        /// DuplicateInvoice command.  Activate the invoice duplicate method.
        /// </summary>
        #region DuplicateInvoiceCommand
        private bool CanExecuteDuplicateInvoiceCommand
        {
            get
            {
                return (SelectedInvoice != null && SelectedInvoice.IsPending);
            }
        }

        public SimpleCommand<object, object> DuplicateInvoiceCommand { get; private set; }

        private void ExecuteDuplicateInvoiceCommand()
        {
            try
            {
                CustomerDuplicateInvoiceViewModel viewModel = new CustomerDuplicateInvoiceViewModel();
                // Only the invoice number is handed to the duplicate dialog.
                viewModel.InvoiceNumber = SelectedInvoice.InvoiceNumber;

                _uiVisualizerService.ShowDialog("Common.GenericWindow", viewModel);
            }
            catch (Exception ex)
            {
                ExceptionHelper.CheckExceptionType(ex, typeof(GlobalException));
                _messageBoxService.ShowError(ex.Message);

                CurrentClientHelper.ClientAudit.LogException(ex);
            }
        }
        #endregion

        /// <summary>
        /// DoubleClick command. 
        /// </summary>
        #region DoubleClickCommand

        private bool CanExecuteDoubleClickCommand
        {
            get
            {
                return true;
            }
        }

        public SimpleCommand<object, object> DoubleClickCommand { get; private set; }

        private void ExecuteDoubleClickCommand()
        {
            try
            {
                // With a current row, a double-click simply runs the edit command; with no row,
                // nothing happens.
                if (SelectedInvoice != null)
                    EditInvoiceCommand.Execute(true);
            }
            catch (Exception ex)
            {
                ExceptionHelper.CheckExceptionType(ex, typeof(GlobalException));

                _messageBoxService.ShowError(ex.Message);
                CurrentClientHelper.ClientAudit.LogException(ex);
            }
        }

        #endregion DoubleClickCommand

        #endregion Public Commands

        #region Private Methods

        /// <summary>
        /// Setup background worker.
        /// </summary>
        private void SetupInvoicesBackgroundWorker()
        {
            try
            {
                // The first delegate runs in the background and its argument is not used. It reads
                // the filter properties live at that moment and returns the page. The second
                // delegate receives that page.
                _bgWorker = new BackgroundTaskManager<List<DOCustomerInvoice>, List<DOCustomerInvoice>>(delegate(List<DOCustomerInvoice> args)
                {//OnBackgroundWorkerArgumentEventHandler DoWork
                    long invoicesPagedCount = 0;
                    // Requests page PageIndex with a fixed size of 100, filtered by text, date
                    // range and status. The total matching count comes back through the out
                    // parameter.
                    List<DOCustomerInvoice> invoices = CurrentClientHelper.ClientCustomers.GetCustomerInvoicesPaged(0, true, false, CurrentFilterText, PageIndex, 100,
                        out invoicesPagedCount, StartDate, EndDate, SelectedInvoiceStatusEnum);
                    // The long total is narrowed to int. InvoicesPagedCount is set here, from the
                    // background delegate, before the completion delegate runs.
                    InvoicesPagedCount = (int)invoicesPagedCount;
                    return invoices;
                }, delegate(List<DOCustomerInvoice> result)
                {//OnBackgroundTaskFinishedEventHandler OnSuccess
                    // The collection is created on the first completed load and reused afterwards,
                    // so the grid binding keeps the same instance.
                    if (Invoices == null)
                        Invoices = new AddRangeObservableCollection<DOCustomerInvoice>();

                    // Clear followed by AddRange replaces the page contents in place, without
                    // assigning a new collection.
                    Invoices.Clear();
                    Invoices.AddRange(result);

                    // Staff with the by-location role see only invoices raised from their own
                    // default location. For example, with DefaultLocationID 3, an invoice from
                    // location 5 is removed. A page can therefore show fewer than 100 rows.
                    if (CurrentUserSession.HasRoleStaff_Manage_Invoices_ByLocation)
                    {
                        // Iterates over a ToList snapshot because removing items from Invoices
                        // while enumerating Invoices itself would throw.
                        foreach (DOCustomerInvoice invoice in Invoices.ToList())
                        {
                            // Invoices with no transaction or no from-location object are always
                            // kept by this filter.
                            if (invoice.ProductTransactionObject != null && invoice.ProductTransactionObject.LocationFromObject != null)
                            {
                                if (CurrentUserSession.StaffMember.DefaultLocationID != invoice.ProductTransactionObject.LocationFromID)
                                {
                                    Invoices.Remove(invoice);
                                }
                            }
                        }
                    }
                });
            }
            catch (Exception ex)
            {
                ExceptionHelper.CheckExceptionType(ex, typeof(GlobalException));

                CurrentClientHelper.ClientAudit.LogException(ex);
                // Setup failures show the full exception text, not just the message as the
                // commands do.
                _messageBoxService.ShowError(ex.ToString());
            }
        }

        #endregion Private Methods

        #region Public Methods

        private void RefreshInvoices()
        {
            // Requires _bgWorker to exist; it is assigned in the constructor before the first
            // call. Every reload re-reads the current filters, page index, dates and status.
            _bgWorker.RunBackgroundTask();
        }
        #endregion Public Methods
        
        #region Private Receivers 
        /// <summary>
        /// Any mediator message sent under this key reloads the list. The bool payload is ignored.
        /// </summary>
        [MediatorMessageSink("Customers.RefreshManageInvoicesMessage")]
        private void Customers_RefreshManageInvoicesMessageSink(bool dummy)
        {
            RefreshInvoices();
        }

        #endregion Private Receivers

        #region Constructors

        public ManageInvoicesViewModel()
        {
            // Each command binds its CanExecute property and its Execute method through lambdas,
            // so the CanExecute value is re-evaluated on each query rather than captured once.
            EmailCommand = new SimpleCommand<object, object>(x => CanExecuteEmailCommand, x => ExecuteEmailCommand());
            PreviewCommand = new SimpleCommand<object, object>(x => CanExecutePreviewCommand, x => ExecutePreviewCommand());
            HoldSelectedCommand = new SimpleCommand<object, object>(x => CanExecuteHoldSelectedCommand, x => ExecuteHoldSelectedCommand());
            UnholdSelectedCommand = new SimpleCommand<object, object>(x => CanExecuteUnholdSelectedCommand, x => ExecuteUnholdSelectedCommand());
            PostSelectedCommand = new SimpleCommand<object, object>(x => CanExecutePostSelectedCommand, x => ExecutePostSelectedCommand());
            DeleteInvoiceCommand = new SimpleCommand<object, object>(x => CanExecuteDeleteInvoiceCommand, x => ExecuteDeleteInvoiceCommand());
            EditInvoiceCommand = new SimpleCommand<object, object>(x => CanExecuteEditInvoiceCommand, x => ExecuteEditInvoiceCommand());
            SwapCustomerInvoiceCommand = new SimpleCommand<object, object>(x => CanExecuteSwapCustomerInvoiceCommand, x => ExecuteSwapCustomerInvoiceCommand());
            SearchCommand = new SimpleCommand<object, object>(x => CanExecuteSearchCommand, x => ExecuteSearchCommand());
            DuplicateInvoiceCommand = new SimpleCommand<object, object>(x => CanExecuteDuplicateInvoiceCommand, x => ExecuteDuplicateInvoiceCommand());
            DoubleClickCommand = new SimpleCommand<object, object>(x => CanExecuteDoubleClickCommand, x => ExecuteDoubleClickCommand());

            DisplayName = "Invoices";
            IsFloat = false;
            CanFloat = false;

            // Must run before anything that calls RefreshInvoices, including the final call below
            // and the status setter.
            SetupInvoicesBackgroundWorker();
            SelectedInvoices = new ObservableCollection<DOCustomerInvoice>();
            // Assigning the field directly skips the setter's reload. This leaves the single
            // RefreshInvoices call below as the only initial load, with status All.
            _selectedInvoiceStatusEnum = InvoiceStatusType.All;

            // The first load starts at PageIndex 0, with empty filter text and the lazily resolved
            // default date range.
            RefreshInvoices();
        }

        #endregion Constructors
    }
}
