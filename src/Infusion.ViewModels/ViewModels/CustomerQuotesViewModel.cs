/*
 * Loads a customer's quotes from the customer client into a bindable collection and keeps them in
 * step with a text filter, a date range and a show-all switch. The constructor stores the
 * customer, reads the show-all default from application settings and loads once. After that, each
 * filter setter raises its change notification and then reloads through GetTransactions, which
 * fetches the quotes and fills in invoice numbers before adding them. A command sends the selected
 * quote's audit number to a transaction history view model, created on first use, and runs its
 * report.
 */
#region

using System;
using System.Collections.Generic;
using Cinch;
using Infusion.BFProxy;
using Infusion.CommonUtilities;
using Infusion.CommonUtilities.Exceptions;
using Infusion.CommonUtilities.Helpers;
using Infusion.DataObjects.Customers;
using Infusion.DataObjects.Helpers;

#endregion

namespace Infusion.ViewModels
{
    /// <summary>
    /// Customer's quotes
    /// </summary>
    public class CustomerQuotesViewModel : InfViewModelBase
    {
        #region Fields (5) 

        /// <summary>
        /// _currentCustomer Field
        /// </summary>
        private DOCustomer _currentCustomer;

        /// <summary>
        /// _currentCustomerEventArgs Constant
        /// </summary>
        public static readonly System.ComponentModel.PropertyChangedEventArgs _currentCustomerEventArgs =
            InfObservableHelper.CreateArgs<CustomerQuotesViewModel>(x => x.CurrentCustomer);

        /// <summary>
        /// _quotesEventArgs Constant
        /// </summary>
        public static readonly System.ComponentModel.PropertyChangedEventArgs _quotesEventArgs =
            InfObservableHelper.CreateArgs<CustomerQuotesViewModel>(x => x.Quotes);

        /// <summary>
        /// GetTransactions clears and refills this same instance rather than assigning a new one,
        /// so reloads never raise the Quotes property notification.
        /// </summary>
        private AddRangeObservableCollection<DOCustomerQuote> _quotes =
            new AddRangeObservableCollection<DOCustomerQuote>();

        /// <summary>
        /// _selectedQuote Field
        /// </summary>
        private DOCustomerQuote _selectedQuote;

        /// <summary>
        /// _selectedQuoteEventArgs Constant
        /// </summary>
        public static readonly System.ComponentModel.PropertyChangedEventArgs _selectedQuoteEventArgs =
            InfObservableHelper.CreateArgs<CustomerQuotesViewModel>(x => x.SelectedQuote);

        #endregion Fields 

        #region Constructors (1) 

        #region Transaction History Filter Methods

        /// <summary>
        /// A filter that used to set the current invoice text filter.
        /// </summary>
        private string _currentFilterText;

        /// <summary>
        /// _currentFilterTextEventArgs Constant
        /// </summary>
        public static readonly System.ComponentModel.PropertyChangedEventArgs _currentFilterTextEventArgs =
            InfObservableHelper.CreateArgs<CustomerQuotesViewModel>(x => x.CurrentFilterText);

        /// <summary>
        ///  A value that determines if all quotes should be displayed.
        /// </summary>
        private bool _showAll;

        /// <summary>
        /// _showAllEventArgs Constant
        /// </summary>
        public static readonly System.ComponentModel.PropertyChangedEventArgs _showAllEventArgs =
            ObservableHelper.CreateArgs<CustomerQuotesViewModel>(x => x.ShowAll);

        /// <summary>
        /// The start date for the filter that allows the filtering the quotes by date.
        /// </summary>
        private DateTime _startDate = GlobalConstants.MinimumDate;

        /// <summary>
        /// _startDateEventArgs Constant
        /// </summary>
        public static readonly System.ComponentModel.PropertyChangedEventArgs _startDateEventArgs =
            ObservableHelper.CreateArgs<CustomerQuotesViewModel>(x => x.StartDate);

        /// <summary>
        /// The end date for the filter that allows the filtering the quotes by date.
        /// </summary>
        private DateTime _endDate = GlobalConstants.MaximumDate;

        /// <summary>
        /// _endDateEventArgs Constant
        /// </summary>
        public static readonly System.ComponentModel.PropertyChangedEventArgs _endDateEventArgs =
            ObservableHelper.CreateArgs<CustomerQuotesViewModel>(x => x.EndDate);

        #endregion Transaction History Filter Methods

        /// <summary>
        /// Initializes a new instance of the <see cref="CustomerQuotesViewModel"/> class.
        /// </summary>
        /// <param name="customer">The customer.</param>
        public CustomerQuotesViewModel(DOCustomer customer)
        {
            // The can-execute lambda reads CanExecuteTransactionHistoryCommand on every call, so
            // it reflects the current SelectedQuote.
            TransactionHistoryCommand = new SimpleCommand<object, object>(x => CanExecuteTransactionHistoryCommand, x => ExecuteTransactionHistoryCommand());

            // Set through the field, so no notification is raised during construction. It must
            // come before GetTransactions, which loads nothing while CurrentCustomer is null.
            _currentCustomer = customer;
            // Assigning the field rather than ShowAll avoids the setter's reload, leaving the load
            // below as the only one during construction.
            _showAll = CurrentApplicationSettingContext.System_ShowAllTrans;

            // When show-all is off, this first load reads StartDate and EndDate, which resolves
            // and caches their defaults from settings.
            GetTransactions();
        }

        private bool CanExecuteTransactionHistoryCommand
        {
            get
            {
                // A quote whose audit number is 0 keeps the command disabled; GetInvoiceNumbers
                // skips the same value.
                return SelectedQuote != null && SelectedQuote.AuditNumber != 0;
            }
        }


        public SimpleCommand<object, object> TransactionHistoryCommand { get; private set; }

        private void ExecuteTransactionHistoryCommand()
        {
            try
            {
                // The audit number must be set before the report runs, because the report is run
                // on this view model. The TransactionHistoryVM getter creates the instance on
                // first use.
                TransactionHistoryVM.AuditNum = SelectedQuote.AuditNumber;
                TransactionHistoryVM.RunReportCommand.Execute(true);

            }
            catch (Exception ex)
            {
                // Only if this check returns does the error go on to be shown to the user and
                // logged under the Data category.
                ExceptionHelper.CheckExceptionType(ex, typeof(GlobalException));
                _messageBoxService.ShowError(ex.Message);
                CurrentClientHelper.ClientAudit.LogException(ex, EventCategory.Data);
            }
        }


        #endregion Constructors 

        #region Properties (7) 

        /// <summary>
        /// Gets or sets CurrentCustomer.
        /// </summary>
        /// <value></value>
        public DOCustomer CurrentCustomer
        {
            get { return _currentCustomer; }
            set
            {
                // Unlike the filter setters, this setter does not call GetTransactions; the quote
                // list is reloaded only when a filter changes.
                if (_currentCustomer == value)
                    return;
                _currentCustomer = value;
                NotifyPropertyChanged(_currentCustomerEventArgs);
            }
        }

        /// <summary>
        /// Gets or sets Quotes.
        /// </summary>
        /// <value></value>
        public AddRangeObservableCollection<DOCustomerQuote> Quotes
        {
            get { return _quotes; }
            set
            {
                // Assigning a new collection notifies the view, and later reloads then fill
                // whichever instance is held at that point.
                if (_quotes == value)
                    return;
                _quotes = value;
                NotifyPropertyChanged(_quotesEventArgs);
            }
        }

        /// <summary>
        /// Gets or sets SelectedQuote.
        /// </summary>
        /// <value></value>
        public DOCustomerQuote SelectedQuote
        {
            get { return _selectedQuote; }
            set
            {
                // The selected quote decides whether the transaction history command can run.
                if (_selectedQuote == value)
                    return;
                _selectedQuote = value;
                NotifyPropertyChanged(_selectedQuoteEventArgs);
            }
        }

        #region Transaction History Filter Properties

        /// <summary>
        /// Gets or sets the current filter text.
        /// </summary>
        /// <value>The filter text.</value>
        public string CurrentFilterText
        {
            get { return _currentFilterText; }
            set
            {
                if (_currentFilterText == value)
                    return;
                _currentFilterText = value;
                NotifyPropertyChanged(_currentFilterTextEventArgs);
                // Each distinct value causes a full server reload. Assigning the same text again
                // returns early and does not reload.
                GetTransactions();
            }
        }

        /// <summary>
        /// Gets or sets a value that determines if all quotes should be displayed.
        /// </summary>
        /// <value>
        ///   <c>true</c> if [show all]; otherwise, <c>false</c>.
        /// </value>
        public bool ShowAll
        {
            get { return _showAll; }
            set
            {
                if (_showAll == value)
                    return;
                _showAll = value;
                NotifyPropertyChanged(_showAllEventArgs);
                // When true, GetTransactions ignores StartDate and EndDate and asks for the whole
                // MinimumDate to MaximumDate range.
                GetTransactions();
            }
        }

        /// <summary>
        /// Gets or sets the start date for the filter that allows the filtering the quotes by date.
        /// </summary>
        /// <value>The start date.</value>
        public DateTime StartDate
        {
            get
            {
                // MinimumDate marks the start date as unset. The first read resolves it and caches
                // it, so later reads skip settings. The order is the System_TransDateFrom setting
                // if it holds a real date. Otherwise it is the first of the current month when
                // today is before System_FinancialYear, or System_FinancialYear itself. Assigning
                // MinimumDate later makes the next read resolve it again. The getter never raises
                // a notification.
                if (_startDate == GlobalConstants.MinimumDate)
                {
                    var dt = CurrentApplicationSettingContext.System_TransDateFrom;
                    // A setting equal to either bound date counts as not set.
                    if (dt == GlobalConstants.MinimumDate || dt == GlobalConstants.MaximumDate)
                    {
                        if (DateTime.Now < CurrentApplicationSettingContext.System_FinancialYear)
                        {
                            _startDate = GlobalFunctions.FirstOfMonth(DateTime.Now);
                        }
                        else
                        {
                            _startDate = CurrentApplicationSettingContext.System_FinancialYear;
                        }

                    }
                    else
                    {
                        _startDate = dt;
                    }
                }
                return _startDate;
            }
            set
            {
                if (_startDate == value)
                    return;
                _startDate = value;
                NotifyPropertyChanged(_startDateEventArgs);
                GetTransactions();
            }
        }

        /// <summary>
        /// Gets or sets the end date for the filter that allows the filtering the quotes by date.
        /// </summary>
        /// <value>The end date.</value>
        public DateTime EndDate
        {
            get
            {
                // MaximumDate marks the end date as unset. The first read takes System_TransDateTo
                // if it holds a real date, otherwise the last of the current month, and caches the
                // result.
                if (_endDate == GlobalConstants.MaximumDate)
                {
                    var dt = CurrentApplicationSettingContext.System_TransDateTo;
                    if (dt == GlobalConstants.MaximumDate || dt == GlobalConstants.MinimumDate)
                    {
                        // If neither setting date is configured and today is before
                        // System_FinancialYear, the default range runs from the first to the last
                        // of the current month.
                        _endDate = GlobalFunctions.LastOfMonth(DateTime.Now);
                    }
                    else
                    {
                        _endDate = dt;
                    }

                }
                return _endDate;
            }
            set
            {
                if (_endDate == value)
                    return;
                _endDate = value;
                NotifyPropertyChanged(_endDateEventArgs);
                GetTransactions();
            }
        }

        #endregion Transaction History Filter Properties


        /// <summary>
        /// _transactionHistoryVM Field
        /// </summary>
        private TransactionHistoryViewModel _transactionHistoryVM;

        /// <summary>
        /// _transactionHistoryVMEventArgs Constant
        /// </summary>
        public static readonly System.ComponentModel.PropertyChangedEventArgs _transactionHistoryVMEventArgs =
            ObservableHelper.CreateArgs<CustomerQuotesViewModel>(x => x.TransactionHistoryVM);

        /// <summary>
        ///  Gets or sets the Transaction History view model
        /// </summary>
        /// <value>The transaction history VM.</value>
        public TransactionHistoryViewModel TransactionHistoryVM
        {
            get
            {
                // Lazy creation does not raise a notification; only the setter does.
                if (_transactionHistoryVM == null)
                    _transactionHistoryVM = new TransactionHistoryViewModel();

                return _transactionHistoryVM;
            }
            set
            {
                if (_transactionHistoryVM == value)
                    return;
                _transactionHistoryVM = value;
                NotifyPropertyChanged(_transactionHistoryVMEventArgs);
            }
        }


        #endregion Properties 

        #region Methods (2) 

        private void GetTransactions()
        {
            // With no customer the method returns before clearing, so any existing quotes stay in
            // the list.
            if (CurrentCustomer != null)
            {
                long count = 0;
                // The list is cleared before the fetch. If the fetch throws, the list stays empty
                // and the exception passes out to the setter or constructor that called this
                // method.
                Quotes.Clear();
                if (_showAll)
                {
                    // Asks for rows from 0 to 99999 as a single page. The filter text is passed as
                    // given, including null before any filter is set. The two branches differ only
                    // in the date range sent.
                    var logList = CurrentClientHelper.ClientCustomers.GetCustomerQuotesPagedByQuoteStatusID(CurrentCustomer.CustomerID, true, false, CurrentFilterText, 0, 99999, out count, 0, GlobalConstants.MinimumDate, GlobalConstants.MaximumDate);
                    // Invoice numbers are filled in before AddRange, so the view receives the
                    // finished items in one batch.
                    GetInvoiceNumbers(logList);

                    Quotes.AddRange(logList);
                }
                else
                {
                    // Reading StartDate and EndDate here can resolve and cache their defaults on
                    // first use.
                    var logList = CurrentClientHelper.ClientCustomers.GetCustomerQuotesPagedByQuoteStatusID(CurrentCustomer.CustomerID, true, false, CurrentFilterText, 0, 99999, out count, 0, StartDate, EndDate);
                    GetInvoiceNumbers(logList);

                    Quotes.AddRange(logList);
                }
            }
        }

        /// <summary>
        /// Changes the quotes in place and makes one client call per quote with a nonzero audit
        /// number. For example, audit numbers 0, 15 and 22 cause two lookups. If a lookup returns
        /// null, that quote's InvoiceNumber is left as the fetch returned it.
        /// </summary>
        private void GetInvoiceNumbers(List<DOCustomerQuote> customerQuotes)
        {
            foreach (var customerQuote in customerQuotes)
            {
                if (customerQuote.AuditNumber != 0)
                {
                    var customerInvoice = CurrentClientHelper.ClientCustomers.GetCustomerInvoiceByAuditNumberID(customerQuote.AuditNumber);
                    if (customerInvoice != null)
                    {
                        customerQuote.InvoiceNumber = customerInvoice.InvoiceNumber;
                    }
                }
            }
        }
        #endregion Methods 
    }
}
