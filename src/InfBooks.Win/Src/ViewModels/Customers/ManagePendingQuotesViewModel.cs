/*
 * Lists customer quotes for one quote status, one date range, one filter text and one page, and
 * lets the user invoice, edit, view, delete or duplicate the selected quote. Any change of status
 * filter, start or end date, page or search, and the refresh mediator message, calls
 * RefreshQuotes. RefreshQuotes runs a background task that fetches a page of 100 quotes, then
 * refills PendingQuotes on the UI thread and restores the previous selection. Whether edit, view,
 * delete or invoice is enabled depends on the selected quote's status, found in QuoteStatusList.
 * Command errors go through one handler that shows and logs them.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Runtime.Serialization;
using Cinch;
using Infusion.CommonUtilities;
using Infusion.CommonUtilities.Exceptions;
using Infusion.CommonUtilities.Helpers;
using Infusion.DataObjects;
using Infusion.DataObjects.Customers;
using Infusion.DataObjects.Products;
using Infusion.BusinessUtilities;
using Infusion.DataObjects.Helpers;

namespace Infusion.ViewModels
{
    /// <summary>
    /// Manage Pending Quotes Screen
    /// </summary>
    public class ManagePendingQuotesViewModel : InfViewModelBase
    {
        /// <summary>
        /// Built once by SetupQuotesBackgroundWorker and reused by every RefreshQuotes call: a task
        /// fetches the quote page off the UI thread, and a completion callback receives the
        /// resulting list.
        /// </summary>
        BackgroundTaskManager<List<DOCustomerQuote>, List<DOCustomerQuote>> _bgWorker;

        /// <summary>
        /// Creates the screen, its commands and loads the quotes
        /// </summary>
        public ManagePendingQuotesViewModel()
        {
            // Each command pairs a CanExecute property with an Execute method. The lambda reads
            // the property each time it is queried, so enablement follows the current
            // SelectedQuote. PageChangedCommand passes its EventToCommandArgs straight to its
            // handler.
            GenerateInvoiceCommand = new SimpleCommand<object, object>(x => CanExecuteGenerateInvoiceCommand, x => ExecuteGenerateInvoiceCommand());
            EditQuoteCommand = new SimpleCommand<object, object>(x => CanExecuteEditQuoteCommand, x => ExecuteEditQuoteCommand());
            DeleteQuoteCommand = new SimpleCommand<object, object>(x => CanExecuteDeleteQuoteCommand, x => ExecuteDeleteQuoteCommand());
            DoubleClickCommand = new SimpleCommand<object, object>(x => CanExecuteDoubleClickCommand, x => ExecuteDoubleClickCommand());
            AddQuoteCommand = new SimpleCommand<object, object>(x => CanExecuteAddQuoteCommand, x => ExecuteAddQuoteCommand());
            EmailQuoteCommand = new SimpleCommand<object, object>(x => CanExecuteEmailQuoteCommand, x => ExecuteEmailQuoteCommand());
            PreviewQuoteCommand = new SimpleCommand<object, object>(x => CanExecutePreviewQuoteCommand, x => ExecutePreviewQuoteCommand());
            PrintQuoteCommand = new SimpleCommand<object, object>(x => CanExecutePrintQuoteCommand, x => ExecutePrintQuoteCommand());
            PageChangedCommand = new SimpleCommand<object, EventToCommandArgs>(x => CanExecutePageChangedCommand, ExecutePageChangedCommand);
            SearchCommand = new SimpleCommand<object, object>(x => CanExecuteSearchCommand, x => ExecuteSearchCommand());
            ViewQuoteCommand = new SimpleCommand<object, object>(x => CanExecuteViewCommand, x => ExecuteViewCommand());
            DuplicateQuoteCommand = new SimpleCommand<object, object>(x => CanExecuteDuplicateQuoteCommand, x => ExecuteDuplicateQuoteCommand());

            DisplayName = "Pending Quotes";
            IsFloat = false;
            CanFloat = false;
            // -1 means no status has been chosen yet, and the first background run replaces it
            // with the ID of the "Pending" status. The field is written directly because the
            // property setter would start a refresh before the worker exists.
            _selectedQuoteStatusID = -1;

            // The worker must be created before the first RefreshQuotes call, since RefreshQuotes
            // calls _bgWorker directly and it would still be null otherwise.
            SetupQuotesBackgroundWorker();
            RefreshQuotes();
        }

        #region Commands

        /// <summary>
        /// An invoice can only be generated for a pending quote
        /// </summary>
        private bool CanExecuteGenerateInvoiceCommand
        {
            get
            {
                bool canExecute = false;
                if (SelectedQuote != null)
                {
                    // Matches only the system status whose description is "Pending", so a
                    // user-defined status with the same description does not enable invoicing. Its
                    // LookupID is compared with the selected quote's status ID.
                    DOLookupExternal pendingStatus = QuoteStatusList.SingleOrDefault(x => x.IsSystem && x.Description == "Pending");
                    canExecute = SelectedQuote.QuoteStatusID == pendingStatus.LookupID;
                }
                return canExecute;
            }
        }

        /// <summary>
        /// Creates an invoice from the selected quote
        /// </summary>
        public SimpleCommand<object, object> GenerateInvoiceCommand { get; private set; }

        private void ExecuteGenerateInvoiceCommand()
        {
            try
            {
                bool confirmed = false;
                // An expired quote gets its own warning first. Yes confirms it, while No falls
                // through to the general question, so the user is asked twice. For a quote that
                // has not expired, short-circuit evaluation means the first dialog is never shown.
                if (SelectedQuote.ExpiryDate < DateTime.Now &&
                    _messageBoxService.ShowYesNo(string.Format("The quote # {0} has expired, are you sure you wish to create an invoice?", SelectedQuote.QuoteNumber),
                        CustomDialogIcons.Question) == CustomDialogResults.Yes)
                {
                    confirmed = true;
                }

                if (confirmed ||
                    _messageBoxService.ShowYesNo(string.Format("Create invoice for quote # {0}?", SelectedQuote.QuoteNumber),
                        CustomDialogIcons.Question) == CustomDialogResults.Yes)
                {
                    // For a quote linked to a product transaction, the transaction's lines are
                    // reloaded by transaction ID and the customer's legal name is copied into
                    // Name. The quote handed to CreateInvoiceFromQuote then carries those lines
                    // and that name.
                    if (SelectedQuote != null && SelectedQuote.ProductTransactionID != 0 && SelectedQuote.ProductTransactionObject != null)
                    {
                        List<DOProductTransactionLine> lines = CurrentClientHelper.ClientProducts.GetProductTransactionLinesByTransactionID(SelectedQuote.ProductTransactionID);
                        SelectedQuote.ProductTransactionObject.TransactionLines = lines;
                        SelectedQuote.Name = SelectedQuote.CustomerObject.LegalName;
                    }

                    CurrentClientHelper.ClientCustomers.CreateInvoiceFromQuote(SelectedQuote);
                    // Reloads the current page with the same filters once the invoice has been
                    // created.
                    RefreshQuotes();
                }
            }
            catch (Exception exception)
            {
                HandleCommandException(exception);
            }
        }

        /// <summary>
        /// A quote can be edited when its status is not a system status, or is pending
        /// </summary>
        private bool CanExecuteEditQuoteCommand
        {
            get
            {
                bool canExecute = false;
                if (SelectedQuote != null)
                {
                    DOLookupExternal status = GetSelectedQuoteStatus();
                    // A status that is not a system status is always editable. Among system
                    // statuses, only "Pending" is editable.
                    canExecute = !status.IsSystem || status.Description == "Pending";
                }
                return canExecute;
            }
        }

        /// <summary>
        /// Edits the selected quote
        /// </summary>
        public SimpleCommand<object, object> EditQuoteCommand { get; private set; }

        private void ExecuteEditQuoteCommand()
        {
            try
            {
                ViewEditQuote(ViewMode.EditMode);
            }
            catch (Exception exception)
            {
                HandleCommandException(exception);
            }
        }

        /// <summary>
        /// A quote can be deleted when its status is not a system status, or is pending
        /// </summary>
        private bool CanExecuteDeleteQuoteCommand
        {
            get
            {
                bool canExecute = false;
                if (SelectedQuote != null)
                {
                    DOLookupExternal status = GetSelectedQuoteStatus();
                    // Uses the same status rule as editing, so a quote can be deleted exactly when
                    // it can be edited.
                    canExecute = !status.IsSystem || status.Description == "Pending";
                }
                return canExecute;
            }
        }

        /// <summary>
        /// Deletes the selected quote
        /// </summary>
        public SimpleCommand<object, object> DeleteQuoteCommand { get; private set; }

        private void ExecuteDeleteQuoteCommand()
        {
            try
            {
                if (_messageBoxService.ShowYesNo("Are you sure you want to delete the selected quote?",
                        CustomDialogIcons.Question) == CustomDialogResults.Yes)
                {
                    // Runs only after the user answers Yes. The list is then reloaded so the
                    // deleted quote drops out of the page.
                    CurrentClientHelper.ClientCustomers.DeleteCustomerQuote(SelectedQuote);
                    RefreshQuotes();
                }
            }
            catch (Exception exception)
            {
                HandleCommandException(exception);
            }
        }

        private bool CanExecuteDoubleClickCommand
        {
            get { return true; }
        }

        /// <summary>
        /// Opens the selected quote for editing, or for viewing when it cannot be edited
        /// </summary>
        public SimpleCommand<object, object> DoubleClickCommand { get; private set; }

        private void ExecuteDoubleClickCommand()
        {
            try
            {
                if (SelectedQuote != null)
                {
                    // Reuses the edit rule to choose the mode: editable quotes open through
                    // EditQuoteCommand, and all others go through ViewQuoteCommand. The true
                    // argument is ignored by both command lambdas.
                    if (CanExecuteEditQuoteCommand)
                        EditQuoteCommand.Execute(true);
                    else
                        ViewQuoteCommand.Execute(true);
                }
            }
            catch (Exception exception)
            {
                HandleCommandException(exception);
            }
        }

        private bool CanExecuteAddQuoteCommand
        {
            get { return true; }
        }

        /// <summary>
        /// Starts a new quote
        /// </summary>
        public SimpleCommand<object, object> AddQuoteCommand { get; private set; }

        private void ExecuteAddQuoteCommand()
        {
            try
            {
                // Sends the mediator message with a null customer payload. This screen does
                // nothing further to add a quote.
                Mediator.Instance.NotifyColleagues<DOCustomer>("Customers.PendingQuotesCustomerMessage", null);
            }
            catch (Exception exception)
            {
                HandleCommandException(exception);
            }
        }

        private bool CanExecutePrintQuoteCommand
        {
            get { return false; }
        }

        /// <summary>
        /// Prints the selected quote
        /// </summary>
        public SimpleCommand<object, object> PrintQuoteCommand { get; private set; }

        private void ExecutePrintQuoteCommand()
        {
        }

        private bool CanExecutePreviewQuoteCommand
        {
            get { return false; }
        }

        /// <summary>
        /// Previews the selected quote
        /// </summary>
        public SimpleCommand<object, object> PreviewQuoteCommand { get; private set; }

        private void ExecutePreviewQuoteCommand()
        {
        }

        private bool CanExecuteEmailQuoteCommand
        {
            get { return false; }
        }

        /// <summary>
        /// Emails the selected quote
        /// </summary>
        public SimpleCommand<object, object> EmailQuoteCommand { get; private set; }

        private void ExecuteEmailQuoteCommand()
        {
        }

        private bool CanExecutePageChangedCommand
        {
            get { return true; }
        }

        /// <summary>
        /// Loads the page of quotes given as the command parameter
        /// </summary>
        public SimpleCommand<object, EventToCommandArgs> PageChangedCommand { get; private set; }

        private void ExecutePageChangedCommand(EventToCommandArgs args)
        {
            try
            {
                // The command parameter must be the new zero-based page index boxed as an int. Any
                // other type makes the cast throw, and the exception reaches
                // HandleCommandException.
                PageIndex = (int)args.CommandParameter;
                RefreshQuotes();
            }
            catch (Exception exception)
            {
                HandleCommandException(exception);
            }
        }

        private bool CanExecuteSearchCommand
        {
            get { return true; }
        }

        /// <summary>
        /// Searches the quotes from the first page
        /// </summary>
        public SimpleCommand<object, object> SearchCommand { get; private set; }

        private void ExecuteSearchCommand()
        {
            try
            {
                // Resets to the first page before querying; otherwise the previous page index
                // would be sent together with the new filter text.
                PageIndex = 0;
                RefreshQuotes();
            }
            catch (Exception exception)
            {
                HandleCommandException(exception);
            }
        }

        /// <summary>
        /// A quote is only viewed when its status is a system status other than pending
        /// </summary>
        private bool CanExecuteViewCommand
        {
            get
            {
                bool canExecute = false;
                if (SelectedQuote != null)
                {
                    DOLookupExternal status = GetSelectedQuoteStatus();
                    // This is the exact complement of the edit rule. For any quote whose status is
                    // found, exactly one of edit and view is enabled.
                    canExecute = status.IsSystem && status.Description != "Pending";
                }
                return canExecute;
            }
        }

        /// <summary>
        /// Views the selected quote
        /// </summary>
        public SimpleCommand<object, object> ViewQuoteCommand { get; private set; }

        private void ExecuteViewCommand()
        {
            try
            {
                ViewEditQuote(ViewMode.ViewOnlyMode);
            }
            catch (Exception exception)
            {
                HandleCommandException(exception);
            }
        }

        private bool CanExecuteDuplicateQuoteCommand
        {
            get { return true; }
        }

        /// <summary>
        /// Duplicates the selected quote
        /// </summary>
        public SimpleCommand<object, object> DuplicateQuoteCommand { get; private set; }

        private void ExecuteDuplicateQuoteCommand()
        {
            try
            {
                // Only the selected quote's number is passed to the duplicate dialog, and the list
                // is not reloaded after the dialog closes.
                CustomerDuplicateQuoteViewModel viewModel = new CustomerDuplicateQuoteViewModel();
                viewModel.QuoteNumber = SelectedQuote.QuoteNumber;
                _uiVisualizerService.ShowDialog("Common.GenericWindow", viewModel);
            }
            catch (Exception exception)
            {
                HandleCommandException(exception);
            }
        }

        private DOLookupExternal GetSelectedQuoteStatus()
        {
            // Looks up the status by LookupID, so the result is null when the quote's status is
            // not in the list. The inserted "** ALL **" entry has LookupID 0, so a quote with
            // status 0 would match that entry.
            return QuoteStatusList.SingleOrDefault(x => x.LookupID == SelectedQuote.QuoteStatusID);
        }

        private void HandleCommandException(Exception exception)
        {
            // Passes the exception and GlobalException to ExceptionHelper.CheckExceptionType
            // first. The message is then shown to the user and the exception is logged under the
            // general application category.
            ExceptionHelper.CheckExceptionType(exception, typeof(GlobalException));
            _messageBoxService.ShowError(exception.Message);
            CurrentClientHelper.ClientAudit.LogException(exception, EventCategory.ApplicationGeneral);
        }

        #endregion

        [DataMember]

        /// <summary>
        /// List of Customer Quotes
        /// </summary>
        public virtual AddRangeObservableCollection<DOCustomerQuote> PendingQuotes
        {
            get { return _pendingQuotes; }
            set
            {
                // Comparison is by reference, so assigning the same collection instance raises no
                // notification.
                if (_pendingQuotes == value)
                    return;

                _pendingQuotes = value;
                // After the first load, refreshes clear and refill this same collection rather
                // than assigning a new one, so this setter normally fires only once.
                NotifyPropertyChanged(_pendingQuotesEventArgs);
            }
        }

        /// <summary>
        /// Backing field for PendingQuotes
        /// </summary>
        AddRangeObservableCollection<DOCustomerQuote> _pendingQuotes;

        /// <summary>
        /// Cached PropertyChangedEventArgs for PendingQuotesChanged
        /// </summary>
        public static readonly PropertyChangedEventArgs _pendingQuotesEventArgs =
            InfObservableHelper.CreateArgs<ManagePendingQuotesViewModel>(x => x.PendingQuotes);

        /// <summary>
        /// The selected Quote
        /// </summary>
        public virtual DOCustomerQuote SelectedQuote
        {
            get { return _selectedQuote; }
            set
            {
                if (_selectedQuote == value)
                    return;

                _selectedQuote = value;
                NotifyPropertyChanged(_selectedQuoteEventArgs);            
            }
        }

        /// <summary>
        /// Backing field for SelectedQuote
        /// </summary>
        DOCustomerQuote _selectedQuote;

        /// <summary>
        /// Cached PropertyChangedEventArgs for SelectedQuoteChanged
        /// </summary>
        public static readonly PropertyChangedEventArgs _selectedQuoteEventArgs =
            InfObservableHelper.CreateArgs<ManagePendingQuotesViewModel>(x => x.SelectedQuote);

        /// <summary>
        /// The Quote Status List
        /// </summary>
        [DataMember]
        public virtual ObservableCollection<DOLookupExternal> QuoteStatusList
        {
            get {
                // Loaded lazily on first read from the cached quote status lookup. An "** ALL **"
                // entry with LookupID 0 is inserted at the front, so choosing it sends status 0 to
                // the quote query. The assignment goes through the setter so bound views are
                // notified.
                if (_quoteStatusList == null)
                {
                    QuoteStatusList = new ObservableCollection<DOLookupExternal>(
                        CurrentClientHelper.ClientLookup.GetLookupExternalsCached(LookupExternal.QuoteStatus, false));
                    QuoteStatusList.Insert(0, new DOLookupExternal() { Description = "** ALL **", LookupID = 0 });
                }

                return _quoteStatusList;
            }
            set
            {
                if (_quoteStatusList == value)
                    return;

                _quoteStatusList = value;
                NotifyPropertyChanged(_quoteStatusListEventArgs);            
            }
        }

        /// <summary>
        /// Backing field for QuoteStatusList
        /// </summary>
        ObservableCollection<DOLookupExternal> _quoteStatusList;

        /// <summary>
        /// Cached PropertyChangedEventArgs for QuoteStatusListChanged
        /// </summary>
        public static readonly PropertyChangedEventArgs _quoteStatusListEventArgs =
            InfObservableHelper.CreateArgs<ManagePendingQuotesViewModel>(x => x.QuoteStatusList);

        /// <summary>
        /// The Quote Status
        /// </summary>
        [DataMember]
        public virtual int SelectedQuoteStatusID
        {
            get { return _selectedQuoteStatusID; }
            set
            {
                if (_selectedQuoteStatusID == value)
                    return;

                _selectedQuoteStatusID = value;
                // Changing the status filter reloads at once, starting the refresh before the
                // change notification is raised. PageIndex is not reset here, so the current page
                // index is kept for the new status.
                RefreshQuotes();
                NotifyPropertyChanged(_selectedQuoteStatusIDEventArgs);            
            }
        }

        /// <summary>
        /// Backing field for SelectedQuoteStatusID
        /// </summary>
        int _selectedQuoteStatusID;

        /// <summary>
        /// Cached PropertyChangedEventArgs for SelectedQuoteStatusIDChanged
        /// </summary>
        public static readonly PropertyChangedEventArgs _selectedQuoteStatusIDEventArgs =
            InfObservableHelper.CreateArgs<ManagePendingQuotesViewModel>(x => x.SelectedQuoteStatusID);

        /// <summary>
        /// The Page Index. Supports data grid PageIndex. Zero based
        /// </summary>
        [DataMember]
        public virtual int PageIndex
        {
            get { return _pageIndex; }
            set
            {
                if (_pageIndex == value)
                    return;

                // Setting the page alone does not reload; ExecutePageChangedCommand and
                // ExecuteSearchCommand set it and then call RefreshQuotes.
                _pageIndex = value;
                NotifyPropertyChanged(_pageIndexEventArgs);            
            }
        }

        /// <summary>
        /// Backing field for PageIndex
        /// </summary>
        int _pageIndex;

        /// <summary>
        /// Cached PropertyChangedEventArgs for PageIndexChanged
        /// </summary>
        public static readonly PropertyChangedEventArgs _pageIndexEventArgs =
            InfObservableHelper.CreateArgs<ManagePendingQuotesViewModel>(x => x.PageIndex);

        /// <summary>
        /// Quotes paged count
        /// </summary>
        [DataMember]
        public virtual int QuotesPagedCount
        {
            get { return _quotesPagedCount; }
            set
            {
                if (_quotesPagedCount == value)
                    return;

                // Holds the total number of matching quotes reported by the last query. The
                // background task sets it before the page of results reaches the UI thread.
                _quotesPagedCount = value;
                NotifyPropertyChanged(_quotesPagedCountEventArgs);            
            }
        }

        /// <summary>
        /// Backing field for QuotesPagedCount
        /// </summary>
        int _quotesPagedCount;

        /// <summary>
        /// Cached PropertyChangedEventArgs for QuotesPagedCountChanged
        /// </summary>
        public static readonly PropertyChangedEventArgs _quotesPagedCountEventArgs =
            InfObservableHelper.CreateArgs<ManagePendingQuotesViewModel>(x => x.QuotesPagedCount);

        /// <summary>
        /// Gets or sets CurrentSearch
        /// </summary>
        [DataMember]
        public virtual string CurrentFilterText
        {
            get { return _currentFilterText; }
            set
            {
                if (_currentFilterText == value)
                    return;

                _currentFilterText = value;
                // Changing the filter text does not query by itself; it takes effect on the next
                // search, page change or other refresh.
                NotifyPropertyChanged(_currentFilterTextEventArgs);            
            }
        }

        /// <summary>
        /// Backing field for CurrentFilterText
        /// </summary>
        string _currentFilterText;

        /// <summary>
        /// Cached PropertyChangedEventArgs for CurrentFilterTextChanged
        /// </summary>
        public static readonly PropertyChangedEventArgs _currentFilterTextEventArgs =
            InfObservableHelper.CreateArgs<ManagePendingQuotesViewModel>(x => x.CurrentFilterText);

        /// <summary>
        /// Gets or sets start date
        /// </summary>
        public DateTime StartDate
        {
            get
            {
                // MinimumDate marks a start date not yet computed. The application setting
                // System_TransDateFrom is used unless it is the minimum or maximum date. In that
                // case, the first of the current month is used when today is earlier than
                // System_FinancialYear, and System_FinancialYear otherwise. The result is stored,
                // so later reads skip this step.
                if (_startDate == GlobalConstants.MinimumDate)
                {
                    var startDate = this.CurrentApplicationSettingContext.System_TransDateFrom;

                    if (startDate.Equals(GlobalConstants.MinimumDate) ||
                        startDate.Equals(GlobalConstants.MaximumDate))
                    {
                        if (DateTime.Now < this.CurrentApplicationSettingContext.System_FinancialYear)
                        {
                            _startDate = GlobalFunctions.FirstOfMonth(DateTime.Now);
                        }
                        else
                        {
                            _startDate = this.CurrentApplicationSettingContext.System_FinancialYear;
                        }
                    }
                    else
                    {
                        _startDate = startDate;
                    }
                }
                return this._startDate;
            }
            set
            {
                if (this._startDate != value)
                {
                    this._startDate = value;
                    NotifyPropertyChanged(_startDateEventArgs);

                    // Notifies first, then reloads the quotes with the new start date.
                    RefreshQuotes();
                }
            }
        }

        /// <summary>
        /// Cached event args for StartDate property
        /// </summary>
        public static readonly PropertyChangedEventArgs _startDateEventArgs =
            ObservableHelper.CreateArgs<ManagePendingQuotesViewModel>(x => x.StartDate);

        /// <summary>
        /// Gets or sets end date
        /// </summary>
        public DateTime EndDate
        {
            get
            {
                    // MaximumDate marks an end date not yet computed. The setting
                    // System_TransDateTo is used unless it is the minimum or maximum date, in
                    // which case the last day of the current month is used. The value is stored
                    // after the first read.
                    if (_endDate == GlobalConstants.MaximumDate)
                    {
                        var endDate = this.CurrentApplicationSettingContext.System_TransDateTo;

                        if (endDate.Equals(GlobalConstants.MaximumDate) ||
                            endDate.Equals(GlobalConstants.MinimumDate))
                        {
                            _endDate = GlobalFunctions.LastOfMonth(DateTime.Now);
                        }
                        else
                        {
                            _endDate = endDate;
                        }
                    }
                return this._endDate;
            }
            set
            {
                if (this._endDate != value)
                {
                    this._endDate = value;
                    NotifyPropertyChanged(_endDateEventArgs);

                    // Notifies first, then reloads the quotes with the new end date.
                    RefreshQuotes();
                }
            }
        }

        /// <summary>
        /// Cached event args for EndDate property
        /// </summary>
        public static readonly PropertyChangedEventArgs _endDateEventArgs =
            ObservableHelper.CreateArgs<ManagePendingQuotesViewModel>(x => x.EndDate);

        /// <summary>
        /// These sentinel values make the StartDate and EndDate getters compute their defaults on
        /// first read. Setting either property to its sentinel would make the next read compute the
        /// default again.
        /// </summary>
        DateTime _startDate = GlobalConstants.MinimumDate;
        DateTime _endDate = GlobalConstants.MaximumDate;

        #region Methods

        private void SetupQuotesBackgroundWorker()
        {
            try
            {
                _bgWorker = new BackgroundTaskManager<List<DOCustomerQuote>, List<DOCustomerQuote>>(
                    /* Task (Time Consuming operation that will be run on a seperate thread) */
                                args =>
                                {
                                    // Runs on the background thread. On the first run, the -1
                                    // placeholder is swapped for the "Pending" status ID. The
                                    // field is written directly because the property setter would
                                    // call RefreshQuotes again from inside this task.
                                    if (SelectedQuoteStatusID < 0)
                                    {
                                        _selectedQuoteStatusID = QuoteStatusList.SingleOrDefault(x => x.Description == "Pending").LookupID;
                                        NotifyPropertyChanged(_selectedQuoteStatusIDEventArgs);
                                    }

                                    long totalQuotes = 0;

                                    // Passes the current filter text, page index, a fixed page
                                    // size of 100, the status ID and both dates. The total match
                                    // count comes back through the out parameter, and the two
                                    // leading flags are passed as literals.
                                    var result = CurrentClientHelper.ClientCustomers.GetCustomerQuotesPagedByQuoteStatusID(
                                            true, false, this.CurrentFilterText, this.PageIndex, 100, out totalQuotes,
                                            this.SelectedQuoteStatusID, this.StartDate, this.EndDate);

                                    // Narrows the long total to int for the paging control.
                                    QuotesPagedCount = (int)totalQuotes;

                                    return result;
                                },
                    /* The result returned form the task that will be marshalled back to the UI thread */
                                result =>
                                {
                                    // Runs back on the UI thread. The selected quote is
                                    // remembered, cleared while the list is replaced, and then
                                    // restored by QuoteID from the new page. If no match is found,
                                    // the first quote is selected, or null when the page is empty.
                                    // For example, a selected quote with QuoteID 7 that is still
                                    // on the page is reselected as the freshly loaded instance.
                                    DOCustomerQuote tempQuote = SelectedQuote;
                                    SelectedQuote = null;
                                    // The collection is created on the first result and reused
                                    // afterwards, so bindings keep the same instance.
                                    if (PendingQuotes == null)
                                        PendingQuotes = new AddRangeObservableCollection<DOCustomerQuote>();

                                    PendingQuotes.Clear();
                                    PendingQuotes.AddRange(result);
                                    if (tempQuote != null)
                                        SelectedQuote = PendingQuotes.SingleOrDefault(x => x.QuoteID == tempQuote.QuoteID);

                                    if (SelectedQuote == null)
                                        SelectedQuote = PendingQuotes.FirstOrDefault();
                                });
            }
            catch (Exception exception)
            {
                ExceptionHelper.CheckExceptionType(exception, typeof(GlobalException));

                CurrentClientHelper.ClientAudit.LogException(exception, EventCategory.ApplicationGeneral);
                _messageBoxService.ShowError(exception.ToString());
            }
        }

        private void RefreshQuotes()
        {
            // Every reload path ends here, and each call starts a new background run with the
            // current filters.
            _bgWorker.RunBackgroundTask();
        }

        #region ViewAddEditDissapprove

        private void ViewEditQuote(ViewMode viewMode)
        {
            // The quote is fetched again by ID instead of using the list item, so the dialog works
            // on the stored record.
            CustomerPrepareQuoteViewModel viewModel = new CustomerPrepareQuoteViewModel();
            viewModel.CurrentViewMode = viewMode;

            DOCustomerQuote quote = CurrentClientHelper.ClientCustomers.GetCustomerQuoteByQuoteID(SelectedQuote.QuoteID);
           
            // If no quote is returned for the ID, nothing is shown and nothing is logged.
            if(quote != null)
            {
                if(quote.ProductTransactionObject != null)
                {
                    viewModel.CurrentQuote = quote;

                    List<DOProductTransactionLine> lines = CurrentClientHelper.ClientProducts.GetProductTransactionLinesByTransactionID(viewModel.CurrentQuote.ProductTransactionID);
                    viewModel.TransactionLines = new ObservableCollection<DOProductTransactionLine>(lines);
                    // The stored lines are assigned first, then an extra line is appended and tax
                    // totals are calculated. The totals are therefore computed over the loaded
                    // lines plus the appended one.
                    viewModel.AddNewTransactionLine();
                    viewModel.CalculateTaxTotals();

                    viewModel.ChargeToVM = new ProductLocationContactViewModel();
                    // The charge-to and delivery contact details are each loaded by their own ID
                    // into a new ProductLocationContactViewModel.
                    viewModel.ChargeToVM.ContactDetail = CurrentClientHelper.ClientSecurity.GetContactDetail(quote.ChargeToContactDetailID);
                    viewModel.DeliveryVM = new ProductLocationContactViewModel();
                    viewModel.DeliveryVM.ContactDetail = CurrentClientHelper.ClientSecurity.GetContactDetail(quote.DeliveryContactDetailID);

                    // The from-location is matched in the dialog's Locations by the transaction's
                    // LocationFromID, and stays null if none matches.
                    viewModel.SelectedFromLocation = viewModel.Locations
                        .SingleOrDefault(x => x.ProductLocationID == quote.ProductTransactionObject.LocationFromID);

                    // The list is reloaded after ShowDialog returns, so any edits made in the
                    // dialog appear in the grid.
                    _uiVisualizerService.ShowDialog("Common.GenericWindow", viewModel);
                    RefreshQuotes();
                }
                else
                {
                    // A quote without a transaction object is not opened. A warning is shown, and
                    // a records-access warning is logged with the quote number and its
                    // ProductTransactionID.
                    var message = "Could not retrieve associated transaction";
                    var detail = string.Format("Customer Quote ({0}) contains invalid ProductTransactionID ({1})",
                        SelectedQuote.QuoteNumber, SelectedQuote.ProductTransactionID);

                    _messageBoxService.ShowWarning(message);
                    CurrentClientHelper.ClientAudit.LogEvent(EventLogEntryTypeInfusion.Warning, EventCategory.RecordsAccess, message, detail);
                }
            }
        }
        #endregion

        #endregion       

        #region event sink

        /// <summary>
        /// Other screens can trigger a reload through this mediator message. The bool payload is
        /// not used.
        /// </summary>
        [MediatorMessageSink("Customers.RefreshPendingQuotesMessage")]
        private void Customers_RefreshQuotesMessageSink(bool dummy)
        {
            RefreshQuotes();
        }

        #endregion
    }
}
