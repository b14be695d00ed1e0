/*
 * Shows the audit transactions of one product, filtered by location and either by a date range or
 * by no date limit at all. Loading is done by GetTransactions, which runs again whenever ShowAll,
 * StartDate, EndDate or a non-null SelectedLocation changes. The first read of Locations builds
 * the location list, puts an "All Locations" entry in front and selects it, which starts the first
 * load. StartDate and EndDate fill in their defaults from application settings on first read.
 * Choosing a transaction with a non-zero audit number enables TransactionHistoryCommand, which
 * hands that number to a TransactionHistoryViewModel created on first use and runs its report.
 */
#region Directives

using System;
using System.ComponentModel;
using System.Linq.Expressions;
using Cinch;
using Infusion.CommonUtilities;
using Infusion.CommonUtilities.Exceptions;
using Infusion.CommonUtilities.Helpers;
using Infusion.DataObjects.Helpers;
using Infusion.DataObjects.Products;

#endregion

namespace Infusion.ViewModels
{
    /// <summary>
    /// Each public property here follows one pattern: an equality check that returns early, a write
    /// to the backing field, then a notification using the matching static event args.
    /// </summary>
    public class ProductTransactionViewModel : InfViewModelBase
    {
        #region Attributes

        #region Current Product
        /// <summary>
        /// Set from the constructor argument; GetTransactions reads its ProductID for every query.
        /// </summary>
        DOProduct _currentProduct;

        /// <summary>
        /// Gets/Sets the current product
        /// </summary>
        public static readonly PropertyChangedEventArgs _currentProductEventArgs =
                    InfObservableHelper.CreateArgs<ProductTransactionViewModel>(x => x.CurrentProduct);
        #endregion

        #region ShowAll
        /// <summary>
        /// Its starting value comes from the System_ShowAllTrans application setting, not from
        /// false.
        /// </summary>
        bool _showAll;

        /// <summary>
        /// Boolean to determine whether to show All Transactions 
        /// </summary>
        public static readonly PropertyChangedEventArgs
            _showAllEventArgs =
                ObservableHelper.CreateArgs<ProductTransactionViewModel>(
                    x => x.ShowAll);
        #endregion

        #region StartDate
        /// <summary>
        /// MinimumDate acts as a marker for "not resolved yet"; the StartDate getter replaces it
        /// with a real date the first time it is read.
        /// </summary>
        DateTime _startDate = GlobalConstants.MinimumDate;

        /// <summary>
        /// Property which holds the start date.
        /// </summary>
        public static readonly PropertyChangedEventArgs
            _startDateEventArgs =
                ObservableHelper.CreateArgs<ProductTransactionViewModel>(
                    x => x.StartDate);
        #endregion

        #region EndDate
        /// <summary>
        /// MaximumDate acts as the "not resolved yet" marker, which the EndDate getter replaces on
        /// first read.
        /// </summary>
        DateTime _endDate = GlobalConstants.MaximumDate;

        /// <summary>
        /// Property which holds the end date.
        /// </summary>
        public static readonly PropertyChangedEventArgs
            _endDateEventArgs =
                ObservableHelper.CreateArgs<ProductTransactionViewModel>(
                    x => x.EndDate);
        #endregion

        #region Transactions
        /// <summary>
        /// Created up front so that GetTransactions can clear and refill it without a null check.
        /// </summary>
        AddRangeObservableCollection<DOProductAudit> _transactions = new AddRangeObservableCollection<DOProductAudit>();

        /// <summary>
        ///  Gets/Sets the backing field for  Transaction.
        /// </summary>
        public static readonly PropertyChangedEventArgs
            _transactionsEventArgs =
                InfObservableHelper.CreateArgs<ProductTransactionViewModel>(x => x.Transactions);
        #endregion

        #region Locations
        /// <summary>
        /// Stays null until Locations is first read, and that first read is what fills it and
        /// selects a location.
        /// </summary>
        AddRangeObservableCollection<DOProductLocation> _locations;

        /// <summary>
        ///  Add additional Locations
        /// </summary>
        public static readonly PropertyChangedEventArgs _locationsEventArgs =
            InfObservableHelper.CreateArgs<ProductTransactionViewModel>(x => x.Locations);
        #endregion

        #region SelectedTransaction
        DOProductAudit _selectedTransaction;

        public static readonly PropertyChangedEventArgs
            _selectedTransactionEventArgs =
                InfObservableHelper.CreateArgs<ProductTransactionViewModel>(x => x.SelectedTransaction);
        #endregion

        #region TransactionHistoryVM
        TransactionHistoryViewModel _transactionHistoryVM;

        public static readonly PropertyChangedEventArgs
            _transactionHistoryVMEventArgs =
                ObservableHelper.CreateArgs<ProductTransactionViewModel>(
                    x => x.TransactionHistoryVM);
        #endregion

        #region SelectedLocation
        DOProductLocation _selectedLocation;

        public static readonly PropertyChangedEventArgs _selectedLocationEventArgs =
            InfObservableHelper.CreateArgs<ProductTransactionViewModel>(x => x.SelectedLocation);
        #endregion

        #endregion

        #region Constructor

        public ProductTransactionViewModel(DOProduct product)
        {
            TransactionHistoryCommand = new SimpleCommand<object, object>(x => CanExecuteTransactionHistoryCommand,
                                                                        x => ExecuteTransactionHistoryCommand());
            _currentProduct = product;
            // The field is written directly, not through ShowAll, so the constructor does not call
            // GetTransactions while SelectedLocation is still null.
            _showAll = CurrentApplicationSettingContext.System_ShowAllTrans;
            
        }

        #endregion

        #region Commands
        private Boolean CanExecuteTransactionHistoryCommand
        {
            // An audit number of zero counts the same as having no selection, so the command stays
            // disabled.
            get { return (SelectedTransaction != null && SelectedTransaction.AuditNumber != 0); }
        }

        public SimpleCommand<object,object> TransactionHistoryCommand { get; private set; }
        private void ExecuteTransactionHistoryCommand()
        {
            try
            {
                // Reading TransactionHistoryVM creates the history view model if there is none
                // yet, so this line needs no null check.
                TransactionHistoryVM.AuditNum = SelectedTransaction.AuditNumber;
                TransactionHistoryVM.RunReportCommand.Execute(true);
            }
            catch (Exception exception)
            {
                // Any exception from the history report is handed to
                // ExceptionHelper.CheckExceptionType along with GlobalException before its message
                // is shown and it is logged.
                ExceptionHelper.CheckExceptionType(
                    exception, typeof(GlobalException));
                _messageBoxService.ShowError(exception.Message);
                CurrentClientHelper.ClientAudit.LogException(exception, EventCategory.ApplicationError);
            }
        }
        #endregion

        #region Public properties

        /// <summary>
        /// Gets or sets the current product.
        /// </summary>
        /// <value>The current product.</value>
        public DOProduct CurrentProduct
        {
            get { return _currentProduct; }
            set
            {
                // Assigning the same product again returns here, so no notification is raised.
                if (_currentProduct == value)
                    return;
                _currentProduct = value;
                NotifyPropertyChanged(_currentProductEventArgs);
            }
        }

        /// <summary>
        /// Gets or sets the show all.
        /// </summary>
        /// <value>The show all.</value>
        public bool ShowAll
        {
            get { return _showAll; }
            set
            {
                if (_showAll == value)
                    return;
                _showAll = value;
                NotifyPropertyChanged(_showAllEventArgs);
                // Turning ShowAll on or off reloads the list straight away, with or without the
                // date limits.
                GetTransactions();
            }
        }

        /// <summary>
        /// Gets or sets the start date.
        /// </summary>
        /// <value>The start date.</value>
        public DateTime StartDate
        {
            get
            {
                // If it isn't set then we need to get it from the Application Settings, if that possible
                // We do the Min\Max check to avoid any exception on the user's actual system time settings
                // otherwise we default to the first of the month or the financial year.
                if (_startDate == GlobalConstants.MinimumDate)
                {
                    // The setting is read only while the marker is still in place; once _startDate
                    // holds a real date, later reads return it without checking settings again.
                    DateTime appTransDateFrom = CurrentApplicationSettingContext.System_TransDateFrom;

                    if (appTransDateFrom == GlobalConstants.MinimumDate || appTransDateFrom == GlobalConstants.MaximumDate)
                    {
                        // When now is earlier than the financial-year setting, the start falls
                        // back to the first of the current month; otherwise it is the
                        // financial-year date itself.
                        if (DateTime.Now < CurrentApplicationSettingContext.System_FinancialYear)
                            _startDate = GlobalFunctions.FirstOfMonth(DateTime.Now);
                        else
                            _startDate = CurrentApplicationSettingContext.System_FinancialYear;
                    }
                    else
                    {
                        _startDate = appTransDateFrom;
                    }
                }
                
                // Resolving the default writes the field without raising a notification. Setting
                // StartDate back to MinimumDate brings back the marker, so the next read resolves
                // it again.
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
        /// Gets or sets the end date.
        /// </summary>
        /// <value>The end date.</value>
        public DateTime EndDate
        {
            get
            {
                // This works like StartDate but has only one fallback: if the setting holds either
                // limit, the end becomes the last day of the current month.
                if (_endDate == GlobalConstants.MaximumDate)
                {
                    DateTime appTransDateTo = CurrentApplicationSettingContext.System_TransDateTo;
                    if (appTransDateTo == GlobalConstants.MaximumDate ||
                        appTransDateTo == GlobalConstants.MinimumDate)
                        _endDate = GlobalFunctions.LastOfMonth(DateTime.Now);
                    else
                        _endDate = appTransDateTo;

                }
                return _endDate;
            }
            set
            {
                if (_endDate == value)
                    return;
                _endDate = value;
                NotifyPropertyChanged(_endDateEventArgs);
                // Each change of the end date reloads the list using the current StartDate.
                GetTransactions();
            }
        }

        /// <summary>
        ///  Gets and sets productaudits
        /// </summary>
        public AddRangeObservableCollection<DOProductAudit> Transactions
        {
            get { return _transactions; }
            set
            {
                if (_transactions == value)
                    return;
                // GetTransactions fills whatever collection this property holds at that moment, so
                // a replaced collection gets the later loads.
                _transactions = value;
                NotifyPropertyChanged(_transactionsEventArgs);
            }
        }

        /// <summary>
        ///  Get all Locations
        /// </summary>
        public AddRangeObservableCollection<DOProductLocation> Locations
        {
            get
            {
                if (_locations == null)
                {
                    _locations = new AddRangeObservableCollection<DOProductLocation>(CurrentClientHelper.ClientProducts.GetProductLocations(false));
                    // The placeholder sets only a Description, so its ProductLocationID keeps its
                    // default, and that value is what GetTransactions passes when "All Locations"
                    // is selected.
                    _locations.Insert(0, new DOProductLocation { Description = "** All Locations **" });
                    // This goes through the property, not the field, so the selection raises a
                    // notification and, being non-null, starts the first load.
                    SelectedLocation = _locations[0];
                }
                return _locations;
            }
            set
            {
                if (_locations == value)
                    return;
                _locations = value;
                NotifyPropertyChanged(_locationsEventArgs);
            }
        }

        public DOProductAudit SelectedTransaction
        {
            get { return _selectedTransaction; }
            set
            {
                if (_selectedTransaction == value)
                    return;
                // Changing the selection only notifies; whether the history command can run is
                // checked again through CanExecuteTransactionHistoryCommand.
                _selectedTransaction = value;
                NotifyPropertyChanged(_selectedTransactionEventArgs);
            }
        }

        public TransactionHistoryViewModel TransactionHistoryVM
        {
            get
            {
                if (_transactionHistoryVM == null)
                {
                    // Created on first read. After that, the same instance receives each audit
                    // number until a setter replaces it.
                    _transactionHistoryVM = new TransactionHistoryViewModel();
                }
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

        public DOProductLocation SelectedLocation
        {
            get { return _selectedLocation; }
            set
            {
                if (_selectedLocation == value)
                    return;
                _selectedLocation = value;
                NotifyPropertyChanged(_selectedLocationEventArgs);
                // A null selection raises the notification but does not reload, so the current
                // rows stay shown.
                if (_selectedLocation != null)
                    GetTransactions();
            }
        }

        #endregion

        #region Private Methods
        /// <summary>
        /// Gets the transactions for the given date range
        /// </summary>
        void GetTransactions()
        {
            // The list is cleared first so each load replaces the rows instead of adding to them.
            Transactions.Clear();
            if (_showAll)
            {
                // The show-all branch uses the global minimum and maximum dates and never reads
                // StartDate or EndDate, so their defaults stay unresolved while this branch runs.
                Transactions.AddRange(CurrentClientHelper.ClientProducts.GetProductAuditsByProductIDTransactionDateLocation(CurrentProduct.ProductID
                                                                                                                             , GlobalConstants.MinimumDate
                                                                                                                             , GlobalConstants.MaximumDate
                                                                                                                             , SelectedLocation.ProductLocationID
                                                                                                                             , false));
            }
            else
            {
                // Reading StartDate and EndDate here resolves their defaults from settings if they
                // still hold the markers.
                Transactions.AddRange(CurrentClientHelper.ClientProducts.GetProductAuditsByProductIDTransactionDateLocation(CurrentProduct.ProductID
                                                                                                                             , StartDate
                                                                                                                             , EndDate
                                                                                                                             , SelectedLocation.ProductLocationID
                                                                                                                             , false));
            }

        }
        #endregion
    }
}
