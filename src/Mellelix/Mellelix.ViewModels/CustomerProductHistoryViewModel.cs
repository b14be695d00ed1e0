/*
 * Shows one customer's product history as a paged list that is loaded by a background task and
 * filtered by date range and filter text. The constructor stores the customer, builds the
 * commands, creates the worker and starts the first load. That order matters, because
 * RefreshProductHistory uses the worker. Every reload goes through RefreshProductHistory. It can
 * be started by changing the customer or either date, by the search command or by a mediator
 * message. The query reads the current property values each time it runs. StartDate and EndDate
 * begin as sentinel values, and their getters replace them from application settings on first
 * read.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Linq.Expressions;
using System.Windows;

namespace Infusion.ViewModels
{
    using Cinch;
    using Infusion.CommonUtilities;
    using Infusion.CommonUtilities.Exceptions;
    using Infusion.CommonUtilities.Helpers;
    using Infusion.DataObjects;
    using Infusion.DataObjects.Customers;
    using Infusion.DataObjects.Helpers;

    /// <summary>
    /// Editable, validating view model. Paging and filter state live in plain properties that only
    /// take effect on the next refresh.
    /// </summary>
    public class CustomerProductHistoryViewModel : InfEditableValidatingViewModelBase
    {
        #region Private Variables

        /// <summary>
        /// Created once by SetupProductHistoryBackgroundWorker and reused for every refresh. It
        /// stays null until then, so RefreshProductHistory throws NullReferenceException if called
        /// earlier.
        /// </summary>
        private BackgroundTaskManager<List<DOCustomerProduct>, List<DOCustomerProduct>> _bgWorker;

        private DOCustomer _selectedCustomer;
        public static readonly PropertyChangedEventArgs _selectedCustomerEventArgs = InfObservableHelper.CreateArgs<CustomerProductHistoryViewModel>(x => x.SelectedCustomer);        
        /// <summary>
        /// Written only by the IsSelectedCustomer setter. The getter ignores it and derives its
        /// answer from SelectedCustomer.
        /// </summary>
        private bool _isSelectedCustomer = false;
        public static readonly PropertyChangedEventArgs _isSelectedCustomerEventArgs = InfObservableHelper.CreateArgs<CustomerProductHistoryViewModel>(x => x.IsSelectedCustomer);

        private string _customerCode;
        public static readonly PropertyChangedEventArgs _customerCodeEventArgs = InfObservableHelper.CreateArgs<CustomerProductHistoryViewModel>(x => x.CustomerCode);

        private AddRangeObservableCollection<DOCustomerProduct> _customerProducts;
        public static readonly PropertyChangedEventArgs _customerProductsEventArgs = InfObservableHelper.CreateArgs<CustomerProductHistoryViewModel>(x => x.CustomerProducts);

        private DOCustomerProduct _selectedCustomerProduct;
        public static readonly PropertyChangedEventArgs _selectedCustomerProductEventArgs = InfObservableHelper.CreateArgs<CustomerProductHistoryViewModel>(x => x.SelectedCustomerProduct);

        /// <summary>
        /// Starts at the minimum sentinel, so the first StartDate read fills in a default from
        /// settings.
        /// </summary>
        private DateTime _startDate = GlobalConstants.MinimumDate;
        public static readonly PropertyChangedEventArgs _startDateEventArgs = ObservableHelper.CreateArgs<CustomerProductHistoryViewModel>(x => x.StartDate);

        /// <summary>
        /// Starts at the maximum sentinel, so the first EndDate read fills in a default from
        /// settings.
        /// </summary>
        private DateTime _endDate = GlobalConstants.MaximumDate;
        public static readonly PropertyChangedEventArgs _endDateEventArgs = ObservableHelper.CreateArgs<CustomerProductHistoryViewModel>(x => x.EndDate);

        #endregion Private Variables

        #region Adherent Observable Properties        

        private bool _isLookupGrid = false;
        public virtual bool IsLookupGrid
        {
            get { return _isLookupGrid; }
            set
            {
                if (_isLookupGrid == value)
                    return;

                _isLookupGrid = value;
                this.NotifyPropertyChanged(_isLookupGridEventArgs);
            }
        }
        public static readonly PropertyChangedEventArgs _isLookupGridEventArgs = InfObservableHelper.CreateArgs<CustomerProductHistoryViewModel>(x => x.IsLookupGrid);

        /// <summary>
        /// Zero-based page number passed to the paged query. Changing it does not reload by itself;
        /// the new value is used on the next refresh.
        /// </summary>
        private int _pageIndex = 0;
        public virtual int PageIndex
        {
            get { return _pageIndex; }
            set
            {
                if (_pageIndex == value)
                    return;

                _pageIndex = value;
                this.NotifyPropertyChanged(_pageIndexEventArgs);
            }
        }
        public static readonly PropertyChangedEventArgs _pageIndexEventArgs = InfObservableHelper.CreateArgs<CustomerProductHistoryViewModel>(x => x.PageIndex);

        /// <summary>
        /// Total row count returned through the query's out parameter. It is set from inside the
        /// background delegate, not from the completion step.
        /// </summary>
        private Int64 _customerProductsPagedCount = 0;
        public virtual Int64 CustomerProductsPagedCount
        {
            get { return _customerProductsPagedCount; }
            set
            {
                if (_customerProductsPagedCount == value)
                    return;

                _customerProductsPagedCount = value;
                this.NotifyPropertyChanged(_customerProductsPagedCountEventArgs);
            }
        }
        public static readonly PropertyChangedEventArgs _customerProductsPagedCountEventArgs = InfObservableHelper.CreateArgs<CustomerProductHistoryViewModel>(x => x.CustomerProductsPagedCount);

        /// <summary>
        /// Passed to the query as the filter. Changing it does not reload, so the search command or
        /// another refresh must follow to apply it.
        /// </summary>
        private string _currentFilterText = "";
        public virtual string CurrentFilterText
        {
            get { return _currentFilterText; }
            set
            {
                if (_currentFilterText == value)
                    return;

                _currentFilterText = value;
                this.NotifyPropertyChanged(_currentFilterTextEventArgs);
            }
        }
        public static readonly PropertyChangedEventArgs _currentFilterTextEventArgs = InfObservableHelper.CreateArgs<CustomerProductHistoryViewModel>(x => x.CurrentFilterText);

        #endregion Adherent Observable Properties
        
        #region Constructors

        public CustomerProductHistoryViewModel(DOCustomer customer)
            : base()
        {
           this.DisplayName = "Customer Product History";

            // Create Commands
            this.SearchCommand = new SimpleCommand<Object, Object>(
              x => CanExecuteSearchCommand,
              x => ExecuteSearchCommand());

            this.CancelCommand = new SimpleCommand<Object, Object>(
              x => CanExecuteCancelCommand,
              x => ExecuteCancelCommand());

             // Sets the backing fields directly, not through the properties. The SelectedCustomer
             // setter would call RefreshProductHistory before the worker exists and fail. A null
             // customer throws on the next line.
             _selectedCustomer = customer;
             _customerCode = customer.CustomerCode;

             // The worker must be created before the first refresh, since RefreshProductHistory
             // calls into it.
             SetupProductHistoryBackgroundWorker();
             RefreshProductHistory();
        }

        #endregion Constructors

        #region Cancel Command
        private bool CanExecuteCancelCommand
        {
            get { return true; }
        }

        public SimpleCommand<Object, Object> CancelCommand { get; private set; }

        // close window
        private void ExecuteCancelCommand()
        {
            try
            {
                // Passes false to the inherited close-workspace command. A failure is shown to the
                // user and logged rather than rethrown.
                this.CloseWorkSpaceCommand.Execute(false);
            }
            catch (Exception ex)
            {
                // The exception is checked against GlobalException before it is shown and logged.
                ExceptionHelper.CheckExceptionType(ex, typeof(GlobalException));

                _messageBoxService.ShowError(ex.Message);

                CurrentClientHelper.ClientAudit.LogException(ex, EventCategory.HandledByUI);
            }
        }

        #endregion Cancel Command

        #region Mellelix Observable Properties

        public DOCustomer SelectedCustomer
        {
            get { return _selectedCustomer; }
            set
            {
                // Compares by reference, so assigning the same object again does nothing, not even
                // a reload.
                if (_selectedCustomer == value)
                    return;

                _selectedCustomer = value;
                this.NotifyPropertyChanged(_selectedCustomerEventArgs);

                // Fills in the country object when only CountryID is loaded. SingleOrDefault
                // leaves it null if no country matches and throws if more than one does.
                if (_selectedCustomer.ContactDetail.Country == null)
                {
                    List<DOCountry> countries = CurrentClientHelper.ClientLookup.GetCountries();
                    _selectedCustomer.ContactDetail.Country = countries.SingleOrDefault(x => x.CountryID == _selectedCustomer.ContactDetail.CountryID);
                }

                // The reload runs after the notification and the country fix-up, so the query sees
                // the new customer's ID.
                this.RefreshProductHistory();

                // Raises the flag's notification only on the first false-to-true change. The
                // getter reports SelectedCustomer != null no matter what this stores.
                this.IsSelectedCustomer = true;
            }
        }

        public virtual bool IsSelectedCustomer
        {
            get { return (this.SelectedCustomer != null); }
            set
            {
                if (_isSelectedCustomer == value)
                    return;

                _isSelectedCustomer = value;
                this.NotifyPropertyChanged(_isSelectedCustomerEventArgs);
            }
        }

        public string CustomerCode
        {
            get { return _customerCode; }
            set
            {
                if (_customerCode == value)
                    return;

                _customerCode = value;
                this.NotifyPropertyChanged(_customerCodeEventArgs);
            }
        }

        public AddRangeObservableCollection<DOCustomerProduct> CustomerProducts
        {
            get { return _customerProducts; }
            set
            {
                // Notifies only when the collection instance is replaced. The background
                // completion clears and refills the existing instance in place.
                if (_customerProducts == value)
                    return;

                _customerProducts = value;
                
                this.NotifyPropertyChanged(_customerProductsEventArgs);
            }
        }

        public DOCustomerProduct SelectedCustomerProduct
        {
            get { return _selectedCustomerProduct; }
            set
            {
                if (_selectedCustomerProduct == value)
                    return;

                _selectedCustomerProduct = value;
                this.NotifyPropertyChanged(_selectedCustomerProductEventArgs);
            }
        }

        public DateTime StartDate
        {
            get
            {
                // Example: if System_TransDateFrom holds either sentinel and the current time is
                // earlier than the configured financial-year date, the start becomes the first day
                // of the current month. Otherwise it becomes the financial-year date. A real
                // TransDateFrom is used as it is.
                if (_startDate == GlobalConstants.MinimumDate)
                {
                    DateTime dateFrom = CurrentApplicationSettingContext.System_TransDateFrom;
                    if (dateFrom == GlobalConstants.MinimumDate || dateFrom == GlobalConstants.MaximumDate)
                    {
                        if (DateTime.Now < CurrentApplicationSettingContext.System_FinancialYear)
                        {
                            _startDate = DateTime.Now.FirstOfMonth();
                        }
                        else
                        {
                            _startDate = CurrentApplicationSettingContext.System_FinancialYear;
                        }
                    }
                    else
                    {
                        _startDate = dateFrom;
                    }
                }   
                // The derived value is cached in the field without a change notification, so later
                // setting changes don't affect it. Assigning MinimumDate makes the next read
                // derive it again.
                return _startDate;
            }
            set
            {
                // Each real change reloads. Setting both dates in turn therefore starts two
                // background runs.
                if (_startDate == value)
                    return;

                _startDate = value;

                this.NotifyPropertyChanged(_startDateEventArgs);

                this.RefreshProductHistory();
            }
        }

        public DateTime EndDate
        {
            get
            {
                // Either sentinel in System_TransDateTo means unset, and the end then becomes the
                // last day of the current month. The result is cached like StartDate's.
                if (_endDate == GlobalConstants.MaximumDate)
                {
                    DateTime dateTo = CurrentApplicationSettingContext.System_TransDateTo;
                    if (dateTo == GlobalConstants.MaximumDate || dateTo == GlobalConstants.MinimumDate)
                    {
                        _endDate = DateTime.Now.LastOfMonth();
                    }
                    else
                    {
                        _endDate = dateTo;
                    }
                }

                return _endDate;
            }
            set
            {
                if (_endDate == value)
                    return;

                _endDate = value;

                this.NotifyPropertyChanged(_endDateEventArgs);

                this.RefreshProductHistory();
            }
        }
        
        #endregion Mellelix Observable Properties

        #region Search Command
        private bool CanExecuteSearchCommand
        {
            get { return true; }
        }

        public SimpleCommand<Object, Object> SearchCommand { get; private set; }

        private void ExecuteSearchCommand()
        {
            try
            {
                // Goes back to the first page before reloading, so a new filter doesn't open on a
                // page past the new result count.
                this.PageIndex = 0;
                
                this.RefreshProductHistory();
                
            }
            catch (Exception ex)
            {
                ExceptionHelper.CheckExceptionType(ex, typeof(GlobalException));

                _messageBoxService.ShowError(ex.Message);

                CurrentClientHelper.ClientAudit.LogException(ex, EventCategory.HandledByUI);
            }
        }
        #endregion Search Command

        #region Helper Methods
        private void SetupProductHistoryBackgroundWorker()
        {
            try
            {
                // The first delegate runs the query. It reads the customer, dates, filter and page
                // when it runs, not when it is created. The second delegate takes the list the
                // first one returns.
                _bgWorker = new BackgroundTaskManager<List<DOCustomerProduct>, List<DOCustomerProduct>>(
                    (args) =>
                    {
                        Int64 totalRows = 0;

                        // Fetches one page of 100 rows. The total across all pages comes back
                        // through totalRows and drives CustomerProductsPagedCount.
                        List<DOCustomerProduct> result = CurrentClientHelper.ClientCustomers.GetCustomerProductsPaged(
                                                                                                        this.SelectedCustomer.CustomerID,
                                                                                                        this.StartDate,
                                                                                                        this.EndDate,
                                                                                                        this.CurrentFilterText,
                                                                                                        this.PageIndex,
                                                                                                        100,
                                                                                                       out totalRows);
                        this.CustomerProductsPagedCount = totalRows;

                        return result;
                    },
                    result =>
                    {
                        // Creates the collection only on the first completed run. Later runs clear
                        // and refill the same instance, so existing bindings to it keep working.
                        if (CustomerProducts == null)
                            CustomerProducts = new AddRangeObservableCollection<DOCustomerProduct>();

                        // Clearing first replaces the old page instead of appending to it. An
                        // empty result leaves an empty list.
                        CustomerProducts.Clear();

                        CustomerProducts.AddRange(result);
                    });
            }
            catch (Exception ex)
            {
                ExceptionHelper.CheckExceptionType(ex, typeof(GlobalException));

                CurrentClientHelper.ClientAudit.LogException(ex, EventCategory.HandledByUI);

                // Unlike the command handlers, this shows the full exception text, including the
                // stack trace, not just the message.
                _messageBoxService.ShowError(ex.ToString());
            }
        }

        private void RefreshProductHistory()
        {
            // Starts a new background run that uses whatever property values are current when its
            // delegate executes.
            _bgWorker.RunBackgroundTask();
        }

        #endregion Helper Methods

        #region Messages

        /// <summary>
        /// Reloads when the mediator broadcasts this message key. The bool payload is ignored.
        /// </summary>
        [MediatorMessageSink("Customers.RefreshProductHistoryMessage")]
        private void Customers_RefreshProductHistoryMessageSink(bool dummy)
        {
            this.RefreshProductHistory();
        }

        #endregion Messages

    }
}
