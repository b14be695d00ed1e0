/*
 * Backs a customer label screen. It loads the customers that match the current report parameters
 * on a background worker, lets the user set label quantities per customer, saves those quantities
 * to the server in pages, and fills label report view models for preview or print. The constructor
 * fills the lookup lists, builds every command and a ReportParameterViewModel, and ends by
 * creating the background worker, which must exist before any load runs. Loaded customers are held
 * in EntityResults and shown through its default view, Customers. The schedule, print-labels and
 * preview-labels commands are enabled only while that list has rows, and each of them saves first
 * and then starts a reload through LoadEntitiesCommand.
 */
using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Windows.Data;
using Cinch;
using Infusion.BFClient;
using Infusion.BFProxy;
using Infusion.CommonUtilities;
using Infusion.CommonUtilities.Exceptions;
using Infusion.CommonUtilities.Helpers;
using Infusion.DataObjects;
using Infusion.DataObjects.Customers;
using Infusion.DataObjects.Reporting;
using Infusion.DataObjects.Staff;
using Infusion.ViewModels.Helpers;

namespace Infusion.ViewModels
{
    /// <summary>
    /// Each written-out property setter below follows one pattern. It compares the new value with
    /// the stored one (by reference for objects, by == or Equals for values), stores it, then
    /// raises PropertyChanged. The event args come from a static instance built once from a lambda,
    /// so assigning an unchanged value raises no event.
    /// </summary>
    public class CustomerLabelViewModel : InfViewModelBase
    {
        #region Properties

        #region Methods

        /// <summary>
        /// Filled once by the constructor from the CustomerAddressType lookup.
        /// </summary>
        public System.Collections.ObjectModel.ObservableCollection<Infusion.DataObjects.DOLookupExternal> AddressTypes
        {
            get
            {
                return this._addressTypes;
            }
            set
            {
                if ((object.ReferenceEquals(this._addressTypes, value) != true))
                {
                    this._addressTypes = value;
                    this.NotifyPropertyChanged(_addressTypesEventArgs);
                }
            }
        }
        public static readonly System.ComponentModel.PropertyChangedEventArgs _addressTypesEventArgs = Infusion.DataObjects.Helpers.InfObservableHelper.CreateArgs<CustomerLabelViewModel>(x => x.AddressTypes);

        private ObservableCollection<DOLookupExternal> _addressTypes;

        public Infusion.DataObjects.DOLookupInternal SelectedAddressType
        {
            get
            {
                return this._selectedAddressType;
            }
            set
            {
                if ((object.ReferenceEquals(this._selectedAddressType, value) != true))
                {
                    this._selectedAddressType = value;
                    this.NotifyPropertyChanged(_selectedAddressTypeEventArgs);
                }
            }
        }
        public static readonly System.ComponentModel.PropertyChangedEventArgs _selectedAddressTypeEventArgs = Infusion.DataObjects.Helpers.InfObservableHelper.CreateArgs<CustomerLabelViewModel>(x => x.SelectedAddressType);

        private DOLookupInternal _selectedAddressType;

        /// <summary>
        /// Turned on by the EntityResults setter when a non-null list arrives; no code in this
        /// class sets it back to false.
        /// </summary>
        public bool IsEnabled
        {
            get { return _isEnabled; }
            set
            {
                if (_isEnabled == value)
                    return;
                _isEnabled = value;
                NotifyPropertyChanged(_isEnabledEventArgs);
            }
        }
        public static readonly PropertyChangedEventArgs _isEnabledEventArgs = ObservableHelper.CreateArgs<CustomerLabelViewModel>(x => x.IsEnabled);

        /// <summary>
        /// Paired with PrintAddressDefaultDelivery so that at least one of the two address options
        /// stays selected.
        /// </summary>
        public bool PrintAddressChargeTo
        {
            get => _printAddressChargeTo;
            set
            {
                if (_printAddressChargeTo == value)
                    return;
                _printAddressChargeTo = value;
                NotifyPropertyChanged(_printAddressChargeToEventArgs);
                // Clearing this flag forces the other flag on. Starting from true/false, setting
                // this to false gives false/true, so the setters never leave both false.
                if (!_printAddressChargeTo)
                    PrintAddressDefaultDelivery = true;
            }
        }
        public static readonly PropertyChangedEventArgs _printAddressChargeToEventArgs = ObservableHelper.CreateArgs<CustomerLabelViewModel>(x => x.PrintAddressChargeTo);

        /// <summary>
        /// Starts true while PrintAddressDefaultDelivery starts false, so the pair begins with one
        /// option selected.
        /// </summary>
        bool _printAddressChargeTo = true;
        public bool PrintAddressDefaultDelivery
        {
            get => _printAddressDefaultDelivery;
            set
            {
                if (_printAddressDefaultDelivery == value)
                    return;
                _printAddressDefaultDelivery = value;
                NotifyPropertyChanged(_printAddressDefaultDeliveryEventArgs);
                // The mutual calls stop after one step. Setting this to false sets
                // PrintAddressChargeTo to true, and that setter's own check then sees true and
                // does not call back.
                if (!PrintAddressDefaultDelivery)
                    PrintAddressChargeTo = true;
            }
        }
        public static readonly PropertyChangedEventArgs _printAddressDefaultDeliveryEventArgs = ObservableHelper.CreateArgs<CustomerLabelViewModel>(x => x.PrintAddressDefaultDelivery);

        private bool _printAddressDefaultDelivery;


        public bool IsLookupGrid
        {
            get { return _isLookupGrid; }
            set
            {
                if (_isLookupGrid == value)
                    return;
                _isLookupGrid = value;
                NotifyPropertyChanged(_isLookupGridEventArgs);
            }
        }
        public static readonly PropertyChangedEventArgs _isLookupGridEventArgs = ObservableHelper.CreateArgs<CustomerLabelViewModel>(x => x.IsLookupGrid);

        private bool _isLookupGrid;

        private bool _isEnabled;

        /// <summary>
        /// Changing the report rebuilds the parameter-set list, selects its first set and passes
        /// both the sets and the report file name on to ReportParameterVM.
        /// </summary>
        public Infusion.DataObjects.Reporting.DOReport SelectedReport
        {
            get
            {
                return _selectedReport;
            }
            set
            {
                if (ReferenceEquals(_selectedReport, value) != true)
                {
                    _selectedReport = value;
                    // The new value is dereferenced here, so the setter expects a non-null report.
                    _parameterSets =
                        new ObservableCollectionWrapper<DOParameterSet>(_selectedReport.ParameterSets);
                    NotifyPropertyChanged(_parameterSetsEventArgs);
                    // Subscribing to the default view's CurrentChanged keeps SelectedSet in step
                    // with the item the user moves to in any control bound to ParameterSets.
                    ICollectionView collectionViewSets = CollectionViewSource.GetDefaultView(_parameterSets);
                    collectionViewSets.CurrentChanged +=
                        new WeakEventProxy<EventArgs>(collectionViewSets_CurrentChanged).Handler;
                    // Index 0 is read directly, so the report needs at least one parameter set.
                    // That first set becomes the starting selection.
                    SelectedSet = _parameterSets[0];

                    // ReportParameterVM receives the same wrapper instance and the file name only
                    // after SelectedSet is chosen. SelectedReport's own change event is raised
                    // last, so listeners see the other values already in place.
                    ReportParameterVM.ParameterSets = ParameterSets;
                    ReportParameterVM.SelectedReportFileName = SelectedReport.FileName;
                    NotifyPropertyChanged(_selectedReportEventArgs);
                }
            }
        }
        public static readonly PropertyChangedEventArgs _selectedReportEventArgs = ObservableHelper.CreateArgs<CustomerLabelViewModel>(x => x.SelectedReport);

        /// <summary>
        /// The cast expects the default view to be a ListCollectionView. When the view has no
        /// current item, CurrentItem is null and SelectedSet becomes null.
        /// </summary>
        private void collectionViewSets_CurrentChanged(object sender, EventArgs e)
        {
            var collectionView = (ListCollectionView)sender;
            SelectedSet = (DOParameterSet)collectionView.CurrentItem;
        }
        private DOReport _selectedReport;

        /// <summary>
        /// Read-only. It is replaced only by the SelectedReport setter, which raises this
        /// property's change event by hand.
        /// </summary>
        public ObservableCollectionWrapper<DOParameterSet> ParameterSets
        {
            get { return this._parameterSets; }
        }
        public static readonly PropertyChangedEventArgs _parameterSetsEventArgs = ObservableHelper.CreateArgs<CustomerLabelViewModel>(x => x.ParameterSets);

        private ObservableCollectionWrapper<DOParameterSet> _parameterSets;

        public DOParameterSet SelectedSet
        {
            get { return this._selectedSet; }
            set
            {
                if ((object.ReferenceEquals(this._selectedSet, value) != true))
                {
                    this._selectedSet = value;
                    this.NotifyPropertyChanged(_selectedSetEventArgs);
                }
            }
        }
        public static readonly PropertyChangedEventArgs _selectedSetEventArgs = ObservableHelper.CreateArgs<CustomerLabelViewModel>(x => x.SelectedSet);

        private DOParameterSet _selectedSet;

        /// <summary>
        /// Created by the constructor with IsLabel set. The background load reads
        /// CurrentReport.Parameters from it, and PrintLabels and PreviewLabels run its commands.
        /// </summary>
        public ReportParameterViewModel ReportParameterVM
        {
            get
            {
                return _reportParameterVM;
            }
            set
            {
                if (ReferenceEquals(_reportParameterVM, value) != true)
                {
                    _reportParameterVM = value;
                    NotifyPropertyChanged(_reportParameterVMEventArgs);
                }
            }
        }
        public static readonly PropertyChangedEventArgs _reportParameterVMEventArgs = ObservableHelper.CreateArgs<CustomerLabelViewModel>(x => x.ReportParameterVM);

        private ReportParameterViewModel _reportParameterVM;

        /// <summary>
        /// Private holder for the loaded customers. The label commands' CanExecute checks read it,
        /// and each finished background load replaces it with a new collection.
        /// </summary>
        private ObservableCollection<DOCustomer> EntityResults
        {
            get
            {
                return _entityResults;
            }
            set
            {
                if (ReferenceEquals(_entityResults, value) != true)
                {
                    _entityResults = value;
                    // Assigning null leaves IsEnabled unchanged.
                    if (_entityResults != null)
                    {
                        IsEnabled = true;
                    }
                    NotifyPropertyChanged(_entityResultsEventArgs);
                }
            }
        }
        public static readonly PropertyChangedEventArgs _entityResultsEventArgs = ObservableHelper.CreateArgs<CustomerLabelViewModel>(x => x.EntityResults);

        private ObservableCollection<DOCustomer> _entityResults;

        /// <summary>
        /// The default collection view over EntityResults, assigned together with it when a load
        /// finishes. SetQuantity and ExecuteSetQuantityCommand call Refresh on it so a bound grid
        /// shows the edited quantities.
        /// </summary>
        public ICollectionView Customers
        {
            get
            {
                return _customers;
            }
            set
            {
                if (ReferenceEquals(_customers, value) != true)
                {
                    _customers = value;
                    NotifyPropertyChanged(_customersEventArgs);
                }
            }
        }
        public static readonly PropertyChangedEventArgs _customersEventArgs = ObservableHelper.CreateArgs<CustomerLabelViewModel>(x => x.Customers);

        private ICollectionView _customers;


        #endregion

        #region Methods
        /// <summary>
        /// Builds the task manager that LazyFetchCustomers runs. The first lambda does the fetch as
        /// the background task; the second handles the result once the task completes.
        /// </summary>
        private void SetUpBackgroundWorker()
        {
            try
            {
                //Setup bgWorker for lazy loading
                bgWorker = new BackgroundTaskManager<ObservableCollection<DOCustomer>, ObservableCollection<DOCustomer>>(
                    args =>
                    {
                        // IsBusy is raised inside the task. LazyFetchCustomers checks it to skip
                        // starting another run.
                        IsBusy = true;
                        // The filters come from ReportParameterVM.CurrentReport.Parameters, so a
                        // current report must be set before a load starts.
                        return new ObservableCollection<DOCustomer>(CurrentClientHelper.ClientCustomers.GetCustomerLabels(ReportParameterVM.CurrentReport.Parameters));
                    },
                    (result) =>
                    {
                        // The result handling is posted through Dispatcher.CurrentDispatcher,
                        // which is the dispatcher of the thread running this callback, before any
                        // bound property is changed.
                        System.Windows.Threading.Dispatcher.CurrentDispatcher.BeginInvoke(new Action(() =>
                        {
                            try
                            {
                                // The result is copied into a new collection, so the reference
                                // always changes and the EntityResults setter raises its event and
                                // enables the screen. A null result would make the collection
                                // constructor throw; the finally block still clears IsBusy.
                                EntityResults = new ObservableCollection<DOCustomer>(result);
                                Customers = CollectionViewSource.GetDefaultView(EntityResults);
                            }
                            finally
                            {
                                // Clearing IsBusy in finally lets a later load pass
                                // LazyFetchCustomers' guard even when building the view throws.
                                IsBusy = false;
                            }
                            //Prompt user if no results
                            if (EntityResults != null && EntityResults.Count == 0)
                            {
                                // An empty result leaves an empty list bound and tells the user
                                // why nothing appeared.
                                _messageBoxService.ShowInformation("No Customers were loaded under the specified parameters.");
                            }
                        }));
                    });
            }
            catch (System.Exception ex)
            {
                // This catch covers only building the task manager. The two lambdas run later, and
                // exceptions thrown inside them are not handled here.
                ExceptionHelper.CheckExceptionType(ex, typeof(GlobalException));
                CurrentClientHelper.ClientAudit.LogException(ex, EventCategory.WindowsForm);
                _messageBoxService.ShowError(ex.ToString());
            }
        }

        /// <summary>
        /// Created once by SetUpBackgroundWorker; both its input type and its output type are
        /// customer collections.
        /// </summary>
        private Cinch.BackgroundTaskManager<System.Collections.ObjectModel.ObservableCollection<Infusion.DataObjects.Customers.DOCustomer>, System.Collections.ObjectModel.ObservableCollection<Infusion.DataObjects.Customers.DOCustomer>> bgWorker;

        #endregion

        /// <summary>
        /// On first read, loads the CustomerPrintOrder lookup from the cached lookups and sorts it
        /// with CustomerTypeCodeComparer. That first load writes the field directly and raises no
        /// change event.
        /// </summary>
        public System.Collections.ObjectModel.ObservableCollection<Infusion.DataObjects.DOLookupExternal> PrintOrder
        {
            get
            {
                if (_printOrder == null)
                {
                    var list = CurrentClientHelper.ClientLookup.GetLookupExternalsCached(LookupExternal.CustomerPrintOrder, false);
                    list.Sort(new CustomerTypeCodeComparer());
                    _printOrder = new ObservableCollection<DOLookupExternal>(list);
                }
                return _printOrder;
            }
            set
            {
                if ((object.ReferenceEquals(this._printOrder, value) != true))
                {
                    this._printOrder = value;
                    this.NotifyPropertyChanged(_printOrderEventArgs);
                }
            }
        }
        public static readonly System.ComponentModel.PropertyChangedEventArgs _printOrderEventArgs = Infusion.DataObjects.Helpers.InfObservableHelper.CreateArgs<CustomerLabelViewModel>(x => x.PrintOrder);

        private ObservableCollection<DOLookupExternal> _printOrder;

        /// <summary>
        /// Defaults to the first print order on first read, or null if the list is empty.
        /// MapPrintOrder reads its Code.
        /// </summary>
        public Infusion.DataObjects.DOLookupExternal SelectedPrintOrder
        {
            get
            {
                if (_selectedPrintOrder == null)
                {
                    _selectedPrintOrder = PrintOrder.FirstOrDefault();
                }
                return this._selectedPrintOrder;
            }
            set
            {
                if ((object.ReferenceEquals(this._selectedPrintOrder, value) != true))
                {
                    this._selectedPrintOrder = value;
                    this.NotifyPropertyChanged(_selectedPrintOrderEventArgs);
                }
            }
        }
        public static readonly System.ComponentModel.PropertyChangedEventArgs _selectedPrintOrderEventArgs = Infusion.DataObjects.Helpers.InfObservableHelper.CreateArgs<CustomerLabelViewModel>(x => x.SelectedPrintOrder);

        private DOLookupExternal _selectedPrintOrder;

        /// <summary>
        /// Starts at the time the view model is constructed. SetupParameters does not pass it to
        /// the report.
        /// </summary>
        public System.DateTime StatementDate
        {
            get
            {
                return this._statementDate;
            }
            set
            {
                if ((this._statementDate.Equals(value) != true))
                {
                    this._statementDate = value;
                    this.NotifyPropertyChanged(_statementDateEventArgs);
                }
            }
        }
        public static readonly System.ComponentModel.PropertyChangedEventArgs _statementDateEventArgs = Infusion.DataObjects.Helpers.InfObservableHelper.CreateArgs<CustomerLabelViewModel>(x => x.StatementDate);

        private DateTime _statementDate = DateTime.Now;

        public Infusion.DataObjects.Customers.DOCustomer SelectedCustomer
        {
            get
            {
                return this._selectedCustomer;
            }
            set
            {
                if ((object.ReferenceEquals(this._selectedCustomer, value) != true))
                {
                    this._selectedCustomer = value;
                    this.NotifyPropertyChanged(_selectedCustomerEventArgs);
                }
            }
        }
        public static readonly System.ComponentModel.PropertyChangedEventArgs _selectedCustomerEventArgs = Infusion.DataObjects.Helpers.InfObservableHelper.CreateArgs<CustomerLabelViewModel>(x => x.SelectedCustomer);

        private DOCustomer _selectedCustomer;

        /// <summary>
        /// Lazily loaded and sorted the same way as PrintOrder, from the CustomerCustomerType
        /// lookup.
        /// </summary>
        [System.Runtime.Serialization.DataMemberAttribute()]
        public virtual System.Collections.ObjectModel.ObservableCollection<Infusion.DataObjects.DOLookupExternal> CustomerTypes
        {
            get
            {
                if (_customerTypes == null)
                {
                    var list = CurrentClientHelper.ClientLookup.GetLookupExternalsCached(LookupExternal.CustomerCustomerType, false);
                    list.Sort(new CustomerTypeCodeComparer());
                    _customerTypes = new ObservableCollection<DOLookupExternal>(list);
                }
                return _customerTypes;
            }
            set
            {
                if ((object.ReferenceEquals(this._customerTypes, value) != true))
                {
                    this._customerTypes = value;
                    this.NotifyPropertyChanged(_customerTypesEventArgs);
                }
            }
        }
        public static readonly System.ComponentModel.PropertyChangedEventArgs _customerTypesEventArgs = Infusion.DataObjects.Helpers.InfObservableHelper.CreateArgs<CustomerLabelViewModel>(x => x.CustomerTypes);

        private ObservableCollection<DOLookupExternal> _customerTypes;

        /// <summary>
        /// Defaults to the first customer type on first read. SetupParameters sends its LookupID as
        /// the CustomerType value.
        /// </summary>
        public Infusion.DataObjects.DOLookupExternal SelectedCustomerType
        {
            get
            {
                if (_selectedCustomerTypes == null)
                {
                    _selectedCustomerTypes = CustomerTypes.FirstOrDefault();
                    // Only on this first defaulting read, an entry whose Code is one of the two
                    // marker strings gets LookupID 0, so "0" is sent as the CustomerType value.
                    // Types chosen later through the setter keep their own LookupID.
                    if (_selectedCustomerTypes.Code == "** All **" || _selectedCustomerTypes.Code == "** Unassigned **") { _selectedCustomerTypes.LookupID = 0; }
                }
                return this._selectedCustomerTypes;
            }
            set
            {
                if ((object.ReferenceEquals(this._selectedCustomerTypes, value) != true))
                {
                    this._selectedCustomerTypes = value;
                    this.NotifyPropertyChanged(_selectedCustomerTypesEventArgs);
                }
            }
        }
        public static readonly System.ComponentModel.PropertyChangedEventArgs _selectedCustomerTypesEventArgs = Infusion.DataObjects.Helpers.InfObservableHelper.CreateArgs<CustomerLabelViewModel>(x => x.SelectedCustomerType);

        private DOLookupExternal _selectedCustomerTypes;

        public string SortKey
        {
            get { return _sortKey; }
            set
            {
                if (_sortKey == value)
                    return;
                _sortKey = value;
                NotifyPropertyChanged(__sortKeyEventArgs);
            }
        }
        public static readonly PropertyChangedEventArgs __sortKeyEventArgs = ObservableHelper.CreateArgs<CustomerLabelViewModel>(x => x.SortKey);

        private string _sortKey;

        public bool IsPrintCreditStatements
        {
            get { return _isPrintCreditStatements; }
            set
            {
                if (_isPrintCreditStatements == value)
                    return;
                _isPrintCreditStatements = value;
                NotifyPropertyChanged(_isPrintCreditStatementsEventArgs);
            }
        }
        public static readonly PropertyChangedEventArgs _isPrintCreditStatementsEventArgs = ObservableHelper.CreateArgs<CustomerLabelViewModel>(x => x.IsPrintCreditStatements);

        private bool _isPrintCreditStatements;

        public bool IsPrintZeroBalanceStatements
        {
            get { return _isPrintZeroBalanceStatements; }
            set
            {
                if (_isPrintZeroBalanceStatements == value)
                    return;
                _isPrintZeroBalanceStatements = value;
                NotifyPropertyChanged(_isPrintZeroBalanceStatementsEventArgs);
            }
        }
        public static readonly PropertyChangedEventArgs _isPrintZeroBalanceStatementsEventArgs = ObservableHelper.CreateArgs<CustomerLabelViewModel>(x => x.IsPrintZeroBalanceStatements);

        private bool _isPrintZeroBalanceStatements;

        /// <summary>
        /// Turning this on also turns on IsPrintZeroBalanceStatements.
        /// </summary>
        public bool IsIncludeAccountsWithNoTransactions
        {
            get { return _isIncludeAccountsWithNoTransactions; }
            set
            {
                // This runs before the equality check, so assigning true again still forces
                // IsPrintZeroBalanceStatements back on. Assigning false leaves that flag alone.
                if (value)
                    IsPrintZeroBalanceStatements = true;
                if (_isIncludeAccountsWithNoTransactions == value)
                    return;
                _isIncludeAccountsWithNoTransactions = value;
                NotifyPropertyChanged(_isIncludeAccountsWithNoTransactionsEventArgs);
            }
        }
        public static readonly PropertyChangedEventArgs _isIncludeAccountsWithNoTransactionsEventArgs = ObservableHelper.CreateArgs<CustomerLabelViewModel>(x => x.IsIncludeAccountsWithNoTransactions);

        private bool _isIncludeAccountsWithNoTransactions;

        public bool IsRegionIncludePaidTransactions
        {
            get { return _isRegionIncludePaidTransactions; }
            set
            {
                if (_isRegionIncludePaidTransactions == value)
                    return;
                _isRegionIncludePaidTransactions = value;
                NotifyPropertyChanged(_isRegionIncludePaidTransactionsEventArgs);
            }
        }
        public static readonly PropertyChangedEventArgs _isRegionIncludePaidTransactionsEventArgs = ObservableHelper.CreateArgs<CustomerLabelViewModel>(x => x.IsRegionIncludePaidTransactions);

        private bool _isRegionIncludePaidTransactions;

        public bool IsDontEmailStatements
        {
            get { return _isDontEmailStatements; }
            set
            {
                if (_isDontEmailStatements == value)
                    return;
                _isDontEmailStatements = value;
                NotifyPropertyChanged(_isDontEmailStatementsEventArgs);
            }
        }
        public static readonly PropertyChangedEventArgs _isDontEmailStatementsEventArgs = ObservableHelper.CreateArgs<CustomerLabelViewModel>(x => x.IsDontEmailStatements);

        private bool _isDontEmailStatements;

        /// <summary>
        /// Null means no lower bound: SetupParameters then leaves the CustomerAccountNumber
        /// RangeValueFrom untouched.
        /// </summary>
        public Infusion.DataObjects.Customers.DOCustomer SelectedAccountFrom
        {
            get
            {
                return this._selectedAccountFrom;
            }
            set
            {
                if ((object.ReferenceEquals(this._selectedAccountFrom, value) != true))
                {
                    this._selectedAccountFrom = value;
                    this.NotifyPropertyChanged(_selectedAccountFromEventArgs);
                }
            }
        }
        public static readonly System.ComponentModel.PropertyChangedEventArgs _selectedAccountFromEventArgs = Infusion.DataObjects.Helpers.InfObservableHelper.CreateArgs<CustomerLabelViewModel>(x => x.SelectedAccountFrom);

        private DOCustomer _selectedAccountFrom;

        /// <summary>
        /// Never returns null. Whenever the field is null, including after a null assignment, a new
        /// DOCustomer with a fixed CustomerIDNatural is created without a change event, and
        /// SetupParameters always sends that CustomerIDNatural as the upper bound.
        /// </summary>
        public Infusion.DataObjects.Customers.DOCustomer SelectedAccountTo
        {
            get
            {
                if (_selectedAccountTo == null)
                {
                    _selectedAccountTo = new DOCustomer();
                    _selectedAccountTo.CustomerIDNatural = "999999999";
                }

                return this._selectedAccountTo;
            }
            set
            {
                if ((object.ReferenceEquals(this._selectedAccountTo, value) != true))
                {
                    this._selectedAccountTo = value;
                    this.NotifyPropertyChanged(_selectedAccountToEventArgs);
                }
            }
        }
        public static readonly System.ComponentModel.PropertyChangedEventArgs _selectedAccountToEventArgs = Infusion.DataObjects.Helpers.InfObservableHelper.CreateArgs<CustomerLabelViewModel>(x => x.SelectedAccountTo);

        private DOCustomer _selectedAccountTo;

        /// <summary>
        /// Null leaves the CustomerCode RangeValueFrom untouched in SetupParameters.
        /// </summary>
        public Infusion.DataObjects.Customers.DOCustomer SelectedSortKeyFrom
        {
            get
            {
                return this._selectedSortKeyFrom;
            }
            set
            {
                if ((object.ReferenceEquals(this._selectedSortKeyFrom, value) != true))
                {
                    this._selectedSortKeyFrom = value;
                    this.NotifyPropertyChanged(_selectedSortKeyFromEventArgs);
                }
            }
        }
        public static readonly System.ComponentModel.PropertyChangedEventArgs _selectedSortKeyFromEventArgs = Infusion.DataObjects.Helpers.InfObservableHelper.CreateArgs<CustomerLabelViewModel>(x => x.SelectedSortKeyFrom);

        private DOCustomer _selectedSortKeyFrom;

        /// <summary>
        /// Like SelectedAccountTo, it rebuilds a default whenever the field is null. Here the
        /// default sets CustomerCode, which SetupParameters always sends as the CustomerCode upper
        /// bound.
        /// </summary>
        public Infusion.DataObjects.Customers.DOCustomer SelectedSortKeyTo
        {
            get
            {
                if (_selectedSortKeyTo == null)
                {
                    _selectedSortKeyTo = new DOCustomer();
                    _selectedSortKeyTo.CustomerCode = "ZZZZZZZZZZZZZZZ";
                }
                return this._selectedSortKeyTo;
            }
            set
            {
                if ((object.ReferenceEquals(this._selectedSortKeyTo, value) != true))
                {
                    this._selectedSortKeyTo = value;
                    this.NotifyPropertyChanged(_selectedSortKeyToEventArgs);
                }
            }
        }
        public static readonly System.ComponentModel.PropertyChangedEventArgs _selectedSortKeyToEventArgs = Infusion.DataObjects.Helpers.InfObservableHelper.CreateArgs<CustomerLabelViewModel>(x => x.SelectedSortKeyTo);

        private DOCustomer _selectedSortKeyTo;

        /// <summary>
        /// SetupParameters sends this entry's LookupID, not its Code, as the CustomerGroup lower
        /// bound when one is set.
        /// </summary>
        public Infusion.DataObjects.DOLookupExternal SelectedGroupFrom
        {
            get
            {
                return this._selectedGroupFrom;
            }
            set
            {
                if ((object.ReferenceEquals(this._selectedGroupFrom, value) != true))
                {
                    this._selectedGroupFrom = value;
                    this.NotifyPropertyChanged(__selectedGroupFromEventArgs);
                }
            }
        }
        public static readonly System.ComponentModel.PropertyChangedEventArgs __selectedGroupFromEventArgs = Infusion.DataObjects.Helpers.InfObservableHelper.CreateArgs<CustomerLabelViewModel>(x => x.SelectedGroupFrom);

        private DOLookupExternal _selectedGroupFrom;

        /// <summary>
        /// Never returns null, so the null check in SetupParameters always passes. The default
        /// object sets only Code, but SetupParameters sends its LookupID.
        /// </summary>
        public Infusion.DataObjects.DOLookupExternal SelectedGroupTo
        {
            get
            {
                if (_selectedGroupTo == null)
                {
                    _selectedGroupTo = new DOLookupExternal();
                    _selectedGroupTo.Code = "ZZZZZZZZZZZZZZZ";
                }

                return this._selectedGroupTo;
            }
            set
            {
                if ((object.ReferenceEquals(this._selectedGroupTo, value) != true))
                {
                    this._selectedGroupTo = value;
                    this.NotifyPropertyChanged(__selectedGroupToEventArgs);
                }
            }
        }
        public static readonly System.ComponentModel.PropertyChangedEventArgs __selectedGroupToEventArgs = Infusion.DataObjects.Helpers.InfObservableHelper.CreateArgs<CustomerLabelViewModel>(x => x.SelectedGroupTo);

        private DOLookupExternal _selectedGroupTo;

        /// <summary>
        /// Null leaves the StaffCode RangeValueFrom untouched; otherwise its StaffCode is sent.
        /// </summary>
        public Infusion.DataObjects.Staff.DOStaffResult SelectedStaffFrom
        {
            get
            {
                return this._selectedStaffFrom;
            }
            set
            {
                if ((object.ReferenceEquals(this._selectedStaffFrom, value) != true))
                {
                    this._selectedStaffFrom = value;
                    this.NotifyPropertyChanged(__selectedStaffFromEventArgs);
                }
            }
        }
        public static readonly System.ComponentModel.PropertyChangedEventArgs __selectedStaffFromEventArgs = Infusion.DataObjects.Helpers.InfObservableHelper.CreateArgs<CustomerLabelViewModel>(x => x.SelectedStaffFrom);

        private DOStaffResult _selectedStaffFrom;

        /// <summary>
        /// Rebuilds a default with a fixed StaffCode whenever the field is null, so SetupParameters
        /// always sends a StaffCode upper bound.
        /// </summary>
        public Infusion.DataObjects.Staff.DOStaffResult SelectedStaffTo
        {
            get
            {
                if (_selectedStaffTo == null)
                {
                    _selectedStaffTo = new DOStaffResult();
                    _selectedStaffTo.StaffCode = "ZZZZZZZZZZZZZZZ";
                }
                return this._selectedStaffTo;
            }
            set
            {
                if ((object.ReferenceEquals(this._selectedStaffTo, value) != true))
                {
                    this._selectedStaffTo = value;
                    this.NotifyPropertyChanged(__selectedStaffToEventArgs);
                }
            }
        }
        public static readonly System.ComponentModel.PropertyChangedEventArgs __selectedStaffToEventArgs = Infusion.DataObjects.Helpers.InfObservableHelper.CreateArgs<CustomerLabelViewModel>(x => x.SelectedStaffTo);

        private DOStaffResult _selectedStaffTo;

        /// <summary>
        /// Filled by the constructor from the CustomerMarketingType lookup, with the first entry
        /// preselected.
        /// </summary>
        public virtual System.Collections.ObjectModel.ObservableCollection<Infusion.DataObjects.DOLookupExternal> MarketingTypes
        {
            get
            {
                return this._marketingTypes;
            }
            set
            {
                if ((object.ReferenceEquals(this._marketingTypes, value) != true))
                {
                    this._marketingTypes = value;
                    this.NotifyPropertyChanged(_marketingTypesEventArgs);
                }
            }
        }
        public static readonly System.ComponentModel.PropertyChangedEventArgs _marketingTypesEventArgs = Infusion.DataObjects.Helpers.InfObservableHelper.CreateArgs<CustomerLabelViewModel>(x => x.MarketingTypes);

        private ObservableCollection<DOLookupExternal> _marketingTypes;

        /// <summary>
        /// SetupParameters sends its LookupID as the MarketingType value.
        /// </summary>
        public Infusion.DataObjects.DOLookupExternal SelectedMarketingType
        {
            get
            {
                return this._selectedMarketingType;
            }
            set
            {
                if ((object.ReferenceEquals(this._selectedMarketingType, value) != true))
                {
                    this._selectedMarketingType = value;
                    this.NotifyPropertyChanged(_selectedMarketingTypeEventArgs);
                }
            }
        }
        public static readonly System.ComponentModel.PropertyChangedEventArgs _selectedMarketingTypeEventArgs = Infusion.DataObjects.Helpers.InfObservableHelper.CreateArgs<CustomerLabelViewModel>(x => x.SelectedMarketingType);

        private DOLookupExternal _selectedMarketingType;

        /// <summary>
        /// The one value Validate requires before Print and Preview are allowed. Its CustomField1
        /// is matched against report file names to choose the report, and its LookupID is sent as
        /// LabelFormat.
        /// </summary>
        public Infusion.DataObjects.DOLookupExternal SelectedLabelLayout
        {
            get
            {
                return this._selectedLabelLayout;
            }
            set
            {
                if ((object.ReferenceEquals(this._selectedLabelLayout, value) != true))
                {
                    this._selectedLabelLayout = value;
                    this.NotifyPropertyChanged(_selectedLabelLayoutEventArgs);
                }
            }
        }
        public static readonly System.ComponentModel.PropertyChangedEventArgs _selectedLabelLayoutEventArgs = Infusion.DataObjects.Helpers.InfObservableHelper.CreateArgs<CustomerLabelViewModel>(x => x.SelectedLabelLayout);

        private DOLookupExternal _selectedLabelLayout;

        [System.Runtime.Serialization.DataMemberAttribute()]
        public virtual System.Collections.ObjectModel.ObservableCollection<Infusion.DataObjects.DOLookupExternal> LabelLayouts
        {
            get
            {
                return this._labelLayouts;
            }
            set
            {
                if ((object.ReferenceEquals(this._labelLayouts, value) != true))
                {
                    this._labelLayouts = value;
                    this.NotifyPropertyChanged(_labelLayoutsEventArgs);
                }
            }
        }
        public static readonly System.ComponentModel.PropertyChangedEventArgs _labelLayoutsEventArgs = Infusion.DataObjects.Helpers.InfObservableHelper.CreateArgs<CustomerLabelViewModel>(x => x.LabelLayouts);

        private ObservableCollection<DOLookupExternal> _labelLayouts;

        /// <summary>
        /// Starts at 1. SetQuantityCommand takes its quantity from the command parameter, not from
        /// this property.
        /// </summary>
        public int FixedQuantity
        {
            get { return _fixedQuantity; }
            set
            {
                if (_fixedQuantity == value)
                    return;
                _fixedQuantity = value;
                NotifyPropertyChanged(_fixedQuantityEventArgs);
            }
        }
        public static readonly PropertyChangedEventArgs _fixedQuantityEventArgs = ObservableHelper.CreateArgs<CustomerLabelViewModel>(x => x.FixedQuantity);

        private int _fixedQuantity = 1;

        /// <summary>
        /// Set true by the background task and false by the completion callback. LazyFetchCustomers
        /// uses it to avoid starting a second load.
        /// </summary>
        public bool IsBusy
        {
            get { return _isBusy; }
            set
            {
                if (_isBusy == value)
                    return;
                _isBusy = value;
                NotifyPropertyChanged(_isBusyEventArgs);
            }
        }
        public static readonly PropertyChangedEventArgs _isBusyEventArgs = ObservableHelper.CreateArgs<CustomerLabelViewModel>(x => x.IsBusy);

        private bool _isBusy;

        /// <summary>
        /// Lazy loads the customers list
        /// </summary>
        private void LazyFetchCustomers()
        {
            // A load already marked busy is not started again.
            if (IsBusy)
                return;
            // bgWorker is assigned by the constructor's last call, so this must not run before
            // construction finishes.
            bgWorker.RunBackgroundTask();
        }

        public string CurrentFilterText
        {
            get { return _currentFilterText; }
            set
            {
                if (_currentFilterText == value)
                    return;
                _currentFilterText = value;
                NotifyPropertyChanged(_currentFilterTextEventArgs);
            }
        }
        public static readonly PropertyChangedEventArgs _currentFilterTextEventArgs = ObservableHelper.CreateArgs<CustomerLabelViewModel>(x => x.CurrentFilterText);

        private string _currentFilterText;

        #endregion

        #region Constructors
        /// <summary>
        /// Builds the commands, fills the lookup lists and the parameter view model, then creates
        /// the background worker last.
        /// </summary>
        public CustomerLabelViewModel()
        {
            IsFloat = true;
            IsCloseable = true;

            // Each command's CanExecute lambda reads a private property every time it is queried,
            // so the label commands enable themselves once EntityResults has rows.
            SetQuantityCommand = new SimpleCommand<object, object>(x => CanExecuteSetQuantityCommand, ExecuteSetQuantityCommand);
            PrintCommand = new SimpleCommand<object, object>(x => CanExecutePrintCommand, x => ExecutePrintCommand());
            PreviewCommand = new SimpleCommand<object, object>(x => CanExecutePreviewCommand, x => ExecutePreviewCommand());
            LoadEntitiesCommand = new SimpleCommand<object, object>(x => CanExecuteLoadEntitiesCommand, x => ExecuteLoadEntitiesCommand());
            ScheduleLabelsCommand = new SimpleCommand<object, object>(x => CanExecuteScheduleLabelsCommand, ExecuteScheduleLabelsCommand);
            PreviewLabelsCommand = new SimpleCommand<object, object>(x => CanExecutePreviewLabelsCommand, x => ExecutePreviewLabelsCommand());
            PrintLabelsCommand = new SimpleCommand<object, object>(x => CanExecutePrintLabelsCommand, x => ExecutePrintLabelsCommand());
            ResetAddressesCommand = new SimpleCommand<object, object>(x => CanExecuteResetAddressesCommand, x => ExecuteResetAddressesCommand());

            // Each lookup list comes from the cached lookups, and its selection defaults to the
            // first entry, or null when the list is empty.
            LabelLayouts = new ObservableCollection<DOLookupExternal>(CurrentClientHelper.ClientLookup.GetLookupExternalsCached(LookupExternal.LabelLayout, false));
            SelectedLabelLayout = LabelLayouts.FirstOrDefault();
            MarketingTypes = new ObservableCollection<DOLookupExternal>(CurrentClientHelper.ClientLookup.GetLookupExternalsCached(LookupExternal.CustomerMarketingType, false));
            SelectedMarketingType = MarketingTypes.FirstOrDefault();

            // The backing field is set directly, so no change event is raised during construction.
            _reportParameterVM = new ReportParameterViewModel();
            _reportParameterVM.IsLabel = true;

            AddressTypes = new ObservableCollection<DOLookupExternal>(CurrentClientHelper.ClientLookup.GetLookupExternalsCached(LookupExternal.CustomerAddressType, false));
            // Must run before any LoadEntitiesCommand, which reaches bgWorker through
            // LazyFetchCustomers.
            SetUpBackgroundWorker();
        }
        #endregion

        #region Commands

        #region ResetAddressesCommand
        /// <summary>
        /// Gets the ResetAddressesCommand ICommand
        /// </summary>
        public SimpleCommand<object, object> ResetAddressesCommand { get; private set; }

        private bool CanExecuteResetAddressesCommand
        {
            get { return true; }
        }

        private void ExecuteResetAddressesCommand()
        {

        }

        #endregion

        #region PrintLabelsCommand
        /// <summary>
        /// Gets the PrintLabelsCommand ICommand
        /// </summary>
        public SimpleCommand<object, object> PrintLabelsCommand { get; private set; }

        /// <summary>
        /// True only while a load has produced at least one customer; the preview-labels and
        /// schedule checks below use the same rule.
        /// </summary>
        private bool CanExecutePrintLabelsCommand
        {
            get { return EntityResults != null && EntityResults.Count > 0; }
        }

        private void ExecutePrintLabelsCommand()
        {
            try
            {
                // Saves silently first. ExecuteScheduleLabelsCommand catches its own errors, so
                // _labelsSaved is the only sign that every page was saved.
                ExecuteScheduleLabelsCommand(true);
                // Printing goes through this instance's ReportParameterVM, while PrintCommand
                // builds a separate ReportViewModel instead.
                if (_labelsSaved)
                    ReportParameterVM.PrintCommand.Execute(true);
            }
            catch (Exception ex)
            {
                ExceptionHelper.CheckExceptionType(ex, typeof(GlobalException));
                _messageBoxService.ShowError(ex.Message);
                CurrentClientHelper.ClientAudit.LogException(ex, EventCategory.WindowsForm);
            }
        }
        #endregion

        #region PreviewLabelsCommand
        /// <summary>
        /// Gets the PreviewLabelsCommand ICommand
        /// </summary>
        public SimpleCommand<object, object> PreviewLabelsCommand { get; private set; }

        private bool CanExecutePreviewLabelsCommand
        {
            get { return EntityResults != null && EntityResults.Count > 0; }
        }

        private void ExecutePreviewLabelsCommand()
        {
            try
            {
                // The preview runs after the save attempt whether or not _labelsSaved ended up
                // true.
                ExecuteScheduleLabelsCommand(true);
                ReportParameterVM.PreviewReportCommand.Execute(true);
            }
            catch (Exception ex)
            {
                ExceptionHelper.CheckExceptionType(ex, typeof(GlobalException));
                _messageBoxService.ShowError(ex.Message);
                CurrentClientHelper.ClientAudit.LogException(ex, EventCategory.WindowsForm);
            }
        }
        #endregion

        #region ScheduleLabelsCommand
        /// <summary>
        /// Gets the ScheduleLabelsCommand ICommand
        /// </summary>
        public SimpleCommand<object, object> ScheduleLabelsCommand { get; private set; }

        private bool CanExecuteScheduleLabelsCommand
        {
            get { return EntityResults != null && EntityResults.Count > 0; }
        }

        /// <summary>
        /// Reset at the start of each schedule run and set only after every page has been saved.
        /// </summary>
        private bool _labelsSaved;
        /// <summary>
        /// silent suppresses the confirmation message. It is read through ToString and bool.Parse,
        /// so a bool or the text "True"/"False" is accepted.
        /// </summary>
        private void ExecuteScheduleLabelsCommand(object silent)
        {
            try
            {
                _labelsSaved = false;
                using (new WaitCursor())
                {
                    foreach (var row in EntityResults)
                    {
                        // Rows on hold keep their quantity. Every other row adds its pending
                        // LabelQuantityToAdd; for example, Quantity 2 with 3 to add becomes 5
                        // before saving.
                        if (!row.LabelQuantity.OnHold)
                            row.LabelQuantity.Quantity += row.LabelQuantityToAdd;
                    }
                    // Added paging to avoid SQL errors when processing a large customer list
                    var pageSize = 1000;
                    // Pages of 1000 rows: for 2500 customers, Skip takes 0, 1000 and 2000, giving
                    // three calls with 1000, 1000 and 500 rows.
                    for (var i = 0; i < EntityResults.Count; i += pageSize)
                    {
                        // If a page fails, earlier pages stay saved, the in-memory quantities are
                        // already raised, and _labelsSaved stays false while the catch shows the
                        // error.
                        CurrentClientHelper.ClientCustomers.SaveCustomerLabels(EntityResults.Skip(i).Take(pageSize).ToList());
                    }
                    _labelsSaved = true;
                    // Starts the background reload, which replaces EntityResults when it finishes.
                    // The command's lambda ignores the true argument.
                    LoadEntitiesCommand.Execute(true);
                }
                // A null parameter shows no message. Text that bool.Parse cannot read throws here,
                // after the save, and is reported by the catch.
                if (silent != null && !bool.Parse(silent.ToString()))
                {
                    _messageBoxService.ShowInformation("Labels have been saved.");
                }
            }
            catch (Exception ex)
            {
                ExceptionHelper.CheckExceptionType(ex, typeof(GlobalException));
                CurrentClientHelper.ClientAudit.LogException(ex, EventCategory.WindowsForm);
                _messageBoxService.ShowError($@"There was a problem scheduling labels.{Environment.NewLine}{ex.Message}");
            }
        }

        #endregion

        #region SetQuantityCommand

        private bool CanExecuteSetQuantityCommand => true;

        public SimpleCommand<object, object> SetQuantityCommand { get; private set; }

        private void ExecuteSetQuantityCommand(object quantity)
        {
            try
            {
                // Nothing changes unless the user answers Yes.
                if (_messageBoxService.ShowYesNo($@"This will update the quantity for all displayed Customers.{Environment.NewLine}Are you sure?",
                    CustomDialogIcons.Question) == CustomDialogResults.Yes)
                {
                    // Convert.ToInt32 turns a null parameter into 0, so null takes the same path
                    // as 0.
                    if (Convert.ToInt32(quantity) == 0)
                    {
                        // Zero sets the stored Quantity straight to 0 on every row not on hold,
                        // rather than queuing an amount to add.
                        SetQuantity(0);
                    }
                    else
                    {
                        // A non-zero quantity only sets LabelQuantityToAdd on rows not on hold. It
                        // reaches Quantity when labels are scheduled; for example, 3 here raises a
                        // stored 2 to 5.
                        foreach (var customer in EntityResults)
                        {
                            if (!customer.LabelQuantity.OnHold)
                                customer.LabelQuantityToAdd = Convert.ToInt32(quantity);
                        }
                        // The view is refreshed because changing row fields does not itself update
                        // a bound grid.
                        Customers.Refresh();
                    }
                }
            }
            catch (Exception ex)
            {
                ExceptionHelper.CheckExceptionType(ex, typeof(GlobalException));
                CurrentClientHelper.ClientAudit.LogException(ex, EventCategory.WindowsForm);
                _messageBoxService.ShowError(ex.Message);
            }
        }
        #endregion

        #region LoadEntitiesCommand
        /// <summary>
        /// Gets the LoadEntitiesCommand ICommand
        /// </summary>
        public SimpleCommand<object, object> LoadEntitiesCommand { get; private set; }

        private bool CanExecuteLoadEntitiesCommand
        {
            get { return true; }
        }

        /// <summary>
        /// Exceptions raised while starting the load are logged and shown; work inside the
        /// background task is not covered by this catch.
        /// </summary>
        private void ExecuteLoadEntitiesCommand()
        {
            try
            {
                LazyFetchCustomers();
            }
            catch (Exception ex)
            {
                ExceptionHelper.CheckExceptionType(ex, typeof(GlobalException));
                CurrentClientHelper.ClientAudit.LogException(ex, EventCategory.WindowsForm);
                _messageBoxService.ShowError(ex.Message);
            }

        }
        #endregion

        #region PreviewCommand

        /// <summary>
        /// Allowed whenever Validate passes, which only needs a label layout selected.
        /// </summary>
        public bool CanExecutePreviewCommand
        {
            get { return this.Validate(); }
        }
        public SimpleCommand<object, object> PreviewCommand { get; private set; }
        private void ExecutePreviewCommand()
        {
            try
            {
                // A fresh ReportViewModel of the CustomerLabel type is built on each click and
                // filled by SetupParameters before previewing.
                var rvm = new ReportViewModel(ReportType.CustomerLabel);
                this.SetupParameters(rvm);
                rvm.ReportParameterVM.PreviewReportCommand.Execute(true);
            }
            catch (Exception ex)
            {
                ExceptionHelper.CheckExceptionType(ex, typeof(GlobalException));
                _messageBoxService.ShowError(ex.Message);
                CurrentClientHelper.ClientAudit.LogException(ex, EventCategory.WindowsForm);
            }
        }
        #endregion

        #region PrintCommand
        private bool CanExecutePrintCommand
        {
            get { return this.Validate(); }
        }
        public SimpleCommand<object, object> PrintCommand { get; private set; }

        private void ExecutePrintCommand()
        {
            try
            {
                // Same setup as preview, but the new view model's PrintCommand runs instead.
                var rvm = new ReportViewModel(ReportType.CustomerLabel);
                this.SetupParameters(rvm);
                rvm.ReportParameterVM.PrintCommand.Execute(true);
            }
            catch (Exception ex)
            {
                ExceptionHelper.CheckExceptionType(ex, typeof(GlobalException));
                _messageBoxService.ShowError(ex.Message);
                CurrentClientHelper.ClientAudit.LogException(ex, EventCategory.WindowsForm);
            }
        }
        #endregion

        #endregion


        /// <summary>
        /// Chooses the report whose FileName equals SelectedLabelLayout.CustomField1, then writes
        /// this screen's ranges and selections into the report parameters, matched by Code.
        /// </summary>
        private void SetupParameters(ReportViewModel reportVM)
        {
            // A null view model is ignored and nothing is set.
            if (reportVM != null)
            {
                // Select the Report to use
                reportVM.SelectedReport = reportVM.Reports.FirstOrDefault(x => x.FileName == SelectedLabelLayout.CustomField1);

                // Lower bounds are written only when a value is chosen. The upper-bound getters
                // for account, sort key, group and staff never return null, so their bounds are
                // always written.
                if (SelectedAccountFrom != null)
                {
                    // Each lookup by Code expects that parameter to exist. A missing one makes the
                    // assignment throw a NullReferenceException, which the calling command catches
                    // and shows.
                    reportVM.ReportParameterVM.Parameters.FirstOrDefault(x => x.Code == "CustomerAccountNumber").RangeValueFrom = SelectedAccountFrom.CustomerIDNatural;
                }
                reportVM.ReportParameterVM.Parameters.FirstOrDefault(x => x.Code == "CustomerAccountNumber").RangeValueTo = SelectedAccountTo.CustomerIDNatural;
                if (SelectedSortKeyFrom != null)
                {
                    reportVM.ReportParameterVM.Parameters.FirstOrDefault(x => x.Code == "CustomerCode").RangeValueFrom = SelectedSortKeyFrom.CustomerCode;
                }
                reportVM.ReportParameterVM.Parameters.FirstOrDefault(x => x.Code == "CustomerCode").RangeValueTo = SelectedSortKeyTo.CustomerCode;
                if (SelectedGroupFrom != null)
                {
                    // Groups are sent as LookupID strings, not as codes.
                    reportVM.ReportParameterVM.Parameters.FirstOrDefault(x => x.Code == "CustomerGroup").RangeValueFrom = SelectedGroupFrom.LookupID.ToString();
                }
                if (SelectedGroupTo != null)
                {
                    reportVM.ReportParameterVM.Parameters.FirstOrDefault(x => x.Code == "CustomerGroup").RangeValueTo = SelectedGroupTo.LookupID.ToString();
                }
                if (SelectedStaffFrom != null)
                {
                    reportVM.ReportParameterVM.Parameters.FirstOrDefault(x => x.Code == "StaffCode").RangeValueFrom = SelectedStaffFrom.StaffCode;
                }
                if (SelectedStaffTo != null)
                {
                    reportVM.ReportParameterVM.Parameters.FirstOrDefault(x => x.Code == "StaffCode").RangeValueTo = SelectedStaffTo.StaffCode;
                }
                // Single-value parameters: the marketing type and customer type are sent as
                // LookupID strings, the sort order goes through MapPrintOrder, and the label
                // layout's LookupID becomes LabelFormat.
                reportVM.ReportParameterVM.Parameters.FirstOrDefault(x => x.Code == "MarketingType").Value = SelectedMarketingType.LookupID.ToString();
                reportVM.ReportParameterVM.Parameters.FirstOrDefault(x => x.Code == "CustomerType").Value = SelectedCustomerType.LookupID.ToString();
                reportVM.ReportParameterVM.Parameters.FirstOrDefault(x => x.Code == "SortBy").Value = MapPrintOrder();
                reportVM.ReportParameterVM.Parameters.FirstOrDefault(x => x.Code == "LabelFormat").Value = SelectedLabelLayout.LookupID.ToString();
            }
        }

        /// <summary>
        /// Turns the selected print order's Code into a sort field name; for example, "Sort Key"
        /// gives "CustomerCode".
        /// </summary>
        private string MapPrintOrder()
        {
            // fieldName is never reassigned, so any unmatched code returns an empty string.
            string fieldName = string.Empty;

            if (SelectedPrintOrder.Code == "Account Number") return "CustomerIDNatural";
            else if (SelectedPrintOrder.Code == "Sort Key") return "CustomerCode";
            else if (SelectedPrintOrder.Code == "Name") return "FullName";

            // An unknown code shows a message naming the selection through its ToString, and an
            // empty SortBy value is sent.
            _messageBoxService.ShowInformation(string.Format("Unknown print order {0}. ", SelectedPrintOrder));
            return fieldName;
        }

        /// <summary>
        /// Validates the View Model
        /// </summary>
        /// <returns></returns>
        private bool Validate()
        {
            // The only rule is that a label layout is selected, since SetupParameters needs it to
            // pick the report and fill LabelFormat.
            bool result = true;

            //Return false if interface rules are violated
            if (SelectedLabelLayout == null)
            {
                return false;
            }

            return result;
        }

        /// <summary>
        /// Sets Quantity directly on every row not on hold, then refreshes the view so the grid
        /// shows the new value.
        /// </summary>
        private void SetQuantity(int quantity)
        {
            foreach (var customer in EntityResults)
            {
                if (!customer.LabelQuantity.OnHold)
                    customer.LabelQuantity.Quantity = quantity;
            }
            Customers.Refresh();
        }
    }
}
