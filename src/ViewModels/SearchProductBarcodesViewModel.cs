/*
 * Shows product barcodes one page at a time, lets the user search and page through them, and
 * passes the selected barcode's product code to other screens through Mediator messages. The
 * constructor builds one BackgroundTaskManager and starts the first fetch. Every later fetch goes
 * through LazyFetchBarcodes, whether it comes from a search, a page change or a refresh message.
 * The work delegate queries one page of 100 rows using the current CurrentFilterText and
 * PageIndex. The completion delegate moves back to the dispatcher that was captured at
 * construction. There it refills BarcodesPaged, selects the first row and clears IsBusy. If a
 * fetch was asked for while busy, the _fetchPending flag makes it run one more query.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Runtime.Serialization;
using System.Windows.Threading;
using Cinch;
using Infusion.BFProxy;
using Infusion.CommonUtilities;
using Infusion.CommonUtilities.Exceptions;
using Infusion.CommonUtilities.Helpers;
using Infusion.DataObjects;
using Infusion.DataObjects.Helpers;
using Infusion.DataObjects.Products;
using System.Windows.Data;
using System.Windows;
using Infusion.BusinessUtilities;


namespace Infusion.ViewModels
{
    /// <summary>
    /// InfViewModelBase supplies NotifyPropertyChanged, the shared _messageBoxService and the
    /// IsFloat, CanFloat and DisplayName members that the constructor sets.
    /// </summary>
    public class SearchProductBarcodesViewModel : InfViewModelBase
    {
        #region Data...

        /// <summary>
        /// This single worker is created once in SetUpBackgroundWorker and reused by every fetch.
        /// The work delegate returns a List of barcodes, and the completion delegate receives it as
        /// an IList.
        /// </summary>
        BackgroundTaskManager<List<DOProductBarcode>, IList<DOProductBarcode>> bgWorker;
        /// <summary>
        /// This is the dispatcher of the thread that ran the constructor. Results are marshalled
        /// back to it, so the view model must be constructed on the UI thread for the collection
        /// updates to happen there.
        /// </summary>
        Dispatcher _currentDispatcher;

        /// <summary>
        /// Each property has one cached PropertyChangedEventArgs, built once per type from a
        /// property lambda. Setters pass it to NotifyPropertyChanged instead of allocating new args
        /// on every change.
        /// </summary>
        public static readonly PropertyChangedEventArgs _canEditProductEventArgs = ObservableHelper.CreateArgs<SearchProductBarcodesViewModel>(x => x.CanEditProduct);
        /// <summary>
        /// This starts true, so Edit and Duplicate are available until a Products.EditingMessage
        /// reports that an edit is in progress.
        /// </summary>
        bool _canEditProduct = true;

        public static readonly PropertyChangedEventArgs _barcodesPagedEventArgs = InfObservableHelper.CreateArgs<SearchProductBarcodesViewModel>(x => x.BarcodesPaged);
        /// <summary>
        /// The same collection instance is cleared and refilled on every fetch and is never
        /// replaced by the fetch code. This keeps the default view in CollectionViewProducts valid,
        /// because that view is bound to this instance.
        /// </summary>
        AddRangeObservableCollection<DOProductBarcode> _barcodesPaged = new AddRangeObservableCollection<DOProductBarcode>();

        public static readonly PropertyChangedEventArgs _barcodesPagedCountEventArgs = InfObservableHelper.CreateArgs<SearchProductBarcodesViewModel>(x => x.BarcodesPagedCount);
        /// <summary>
        /// This holds the count that the paged query returns through its out parameter. It is set
        /// from the work delegate before the rows are applied on the dispatcher.
        /// </summary>
        long _barcodesPagedCount;

        public static readonly PropertyChangedEventArgs _pageIndexEventArgs = InfObservableHelper.CreateArgs<SearchProductBarcodesViewModel>(x => x.PageIndex);
        /// <summary>
        /// This is the page requested from the query. It is 0 after a search, and otherwise it is
        /// whatever the pager last sent through PageChangedCommand.
        /// </summary>
        int _pageIndex;

        public static readonly PropertyChangedEventArgs _selectedBarcodeEventArgs = ObservableHelper.CreateArgs<SearchProductBarcodesViewModel>(x => x.SelectedBarcode);
        DOProductBarcode _selectedBarcode;

        public static readonly PropertyChangedEventArgs _currentFilterTextEventArgs = ObservableHelper.CreateArgs<SearchProductBarcodesViewModel>(x => x.CurrentFilterText);
        string _currentFilterText;

        public static readonly PropertyChangedEventArgs _isLookupGridEventArgs = ObservableHelper.CreateArgs<SearchProductBarcodesViewModel>(x => x.IsLookupGrid);
        /// <summary>
        /// When true, a double-click closes the lookup instead of opening the product view.
        /// </summary>
        bool _isLookupGrid;

        public static readonly PropertyChangedEventArgs _priceLevelsAllEventArgs = InfObservableHelper.CreateArgs<SearchProductBarcodesViewModel>(x => x.PriceLevelsAll);
        List<DOLookupExternal> _priceLevelsAll;

        public static readonly PropertyChangedEventArgs _isBusyEventArgs = InfObservableHelper.CreateArgs<SearchProductBarcodesViewModel>(x => x.IsBusy);
        bool _isBusy;

        public static readonly PropertyChangedEventArgs _collectionViewProductsEventArgs = ObservableHelper.CreateArgs<SearchProductBarcodesViewModel>(x => x.CollectionViewProducts);
        ICollectionView _collectionViewProducts;

        public static readonly PropertyChangedEventArgs _sell1VisibleEventArgs = InfObservableHelper.CreateArgs<SearchProductBarcodesViewModel>(x => x.Sell1Visible);
        bool _sell1Visible = false;

        public static readonly PropertyChangedEventArgs _sell2VisibleEventArgs = InfObservableHelper.CreateArgs<SearchProductBarcodesViewModel>(x => x.Sell2Visible);
        bool _sell2Visible = false;

        public static readonly PropertyChangedEventArgs _sell3VisibleEventArgs = InfObservableHelper.CreateArgs<SearchProductBarcodesViewModel>(x => x.Sell3Visible);
        bool _sell3Visible = false;

        public static readonly PropertyChangedEventArgs _sell4VisibleEventArgs = InfObservableHelper.CreateArgs<SearchProductBarcodesViewModel>(x => x.Sell4Visible);
        bool _sell4Visible = false;

        public static readonly PropertyChangedEventArgs _sell5VisibleEventArgs = InfObservableHelper.CreateArgs<SearchProductBarcodesViewModel>(x => x.Sell5Visible);
        bool _sell5Visible = false;

        public static readonly PropertyChangedEventArgs _sell6VisibleEventArgs = InfObservableHelper.CreateArgs<SearchProductBarcodesViewModel>(x => x.Sell6Visible);
        bool _sell6Visible = false;

        public static readonly PropertyChangedEventArgs _sell7VisibleEventArgs = InfObservableHelper.CreateArgs<SearchProductBarcodesViewModel>(x => x.Sell7Visible);
        bool _sell7Visible = false;

        public static readonly PropertyChangedEventArgs _sell8VisibleEventArgs = InfObservableHelper.CreateArgs<SearchProductBarcodesViewModel>(x => x.Sell8Visible);
        bool _sell8Visible = false;

        public static readonly PropertyChangedEventArgs _sell1HeaderEventArgs = InfObservableHelper.CreateArgs<SearchProductBarcodesViewModel>(x => x.Sell1Header);
        string _sell1Header = "Price 1";

        public static readonly PropertyChangedEventArgs _sell2HeaderEventArgs = InfObservableHelper.CreateArgs<SearchProductBarcodesViewModel>(x => x.Sell2Header);
        string _sell2Header = "Price 2";

        public static readonly PropertyChangedEventArgs _sell3HeaderEventArgs = InfObservableHelper.CreateArgs<SearchProductBarcodesViewModel>(x => x.Sell3Header);
        string _sell3Header = "Price 3";

        public static readonly PropertyChangedEventArgs _sell4HeaderEventArgs = InfObservableHelper.CreateArgs<SearchProductBarcodesViewModel>(x => x.Sell4Header);
        string _sell4Header = "Price 4";

        public static readonly PropertyChangedEventArgs _sell5HeaderEventArgs = InfObservableHelper.CreateArgs<SearchProductBarcodesViewModel>(x => x.Sell5Header);
        string _sell5Header = "Price 5";

        public static readonly PropertyChangedEventArgs _sell6HeaderEventArgs = InfObservableHelper.CreateArgs<SearchProductBarcodesViewModel>(x => x.Sell6Header);
        string _sell6Header = "Price 6";

        public static readonly PropertyChangedEventArgs _sell7HeaderEventArgs = InfObservableHelper.CreateArgs<SearchProductBarcodesViewModel>(x => x.Sell7Header);
        string _sell7Header = "Price 7";

        public static readonly PropertyChangedEventArgs _sell8HeaderEventArgs = InfObservableHelper.CreateArgs<SearchProductBarcodesViewModel>(x => x.Sell8Header);
        string _sell8Header = "Price 8";

        #endregion Data...

        #region Constructors...

        /// <summary>
        /// The order of steps matters. SetUpBackgroundWorker must run before LazyFetchBarcodes,
        /// because LazyFetchBarcodes calls bgWorker.RunBackgroundTask and bgWorker would otherwise
        /// be null. The dispatcher must also be captured before any fetch can complete.
        /// </summary>
        public SearchProductBarcodesViewModel()
        {
            IsFloat = false;
            CanFloat = false;
            DisplayName = "Product Barcodes";
            // The dispatcher is captured here, on the constructing thread, so that completion
            // callbacks arriving on another thread can marshal back to it.
            _currentDispatcher = Dispatcher.CurrentDispatcher;
            SetUpBackgroundWorker();

            // Commands
            AddProductCommand = new SimpleCommand<object, object>(x => CanExecuteAddProductCommand, x => ExecuteAddProductCommand());
            // Each command ignores its parameter and is wired to a private CanExecute property and
            // a private Execute method in its own region.
            EditProductCommand = new SimpleCommand<object, object>(x => CanExecuteEditProductCommand, x => ExecuteEditProductCommand());
            ViewProductCommand = new SimpleCommand<object, object>(x => CanExecuteViewProductCommand, x => ExecuteViewProductCommand());
            DoubleClickCommand = new SimpleCommand<object, object>(x => CanExecuteDoubleClickCommand, x => ExecuteDoubleClickCommand());
            DuplicateProductCommand = new SimpleCommand<object, object>(x => CanExecuteDuplicateProductCommand, x => ExecuteDuplicateProductCommand());
            // This is the only command that uses its argument: it reads the new page number from
            // EventToCommandArgs.CommandParameter.
            PageChangedCommand = new SimpleCommand<object, EventToCommandArgs>(x => CanExecutePageChangedCommand, x => ExecutePageChangedCommand(x));
            SearchCommand = new SimpleCommand<object, object>(x => CanExecuteSearchCommand, x => ExecuteSearchCommand());
            // query the database
            LazyFetchBarcodes();
        }

        #endregion Constructors...

        #region PublicProperties

        /// <summary>
        /// Gets the CurrentModule which is used to identify and give security rights to 
        /// its implementors
        /// </summary>
        public override InfusionModules CurrentModule
        {
            // The module is reported as Products regardless of whether this grid is used as a
            // lookup.
            get { return InfusionModules.Products; }
        }

        #endregion PublicProperties

        #region AddProductCommand

        private bool CanExecuteAddProductCommand
        {
            get
            {
                // Adding a product does not depend on a selection or on the editing state, so this
                // command is always enabled.
                return true;
            }
        }

        public SimpleCommand<object, object> AddProductCommand { get; private set; }

        private void ExecuteAddProductCommand()
        {
            try
            {
                // Sends the add request to whichever colleague listens for
                // Products.AddProductMessage. The payload is the constant true, not a product
                // code.
                Mediator.Instance.NotifyColleagues("Products.AddProductMessage", true);
            }
            catch (Exception ex)
            {
                // Every command handler follows this pattern: an exception type check, an audit
                // log under EventCategory.Staff, and an error box. The exception is not rethrown
                // out of the command unless CheckExceptionType itself throws.
                ExceptionHelper.CheckExceptionType(ex, typeof(GlobalException));
                CurrentClientHelper.ClientAudit.LogException(ex, EventCategory.Staff);
                InfViewModelBase._messageBoxService.ShowError("There was a problem adding the Product." + Environment.NewLine + "Please check error log for more detail.");
            }
        }

        #endregion AddProductCommand

        #region EditProductCommand

        // can execute edit command

        private bool CanExecuteEditProductCommand
        {
            get
            {
                bool retVal = false;

                // Both conditions are needed. For example, with a row selected but a
                // Products.EditingMessage(true) received, CanEditProduct is false and Edit is
                // disabled until EditingMessage(false) arrives.
                if (SelectedBarcode != null && CanEditProduct)
                {
                    retVal = true;
                }

                return retVal;
            }
        }

        public SimpleCommand<object, object> EditProductCommand { get; private set; }

        // execute edit command
        private void ExecuteEditProductCommand()
        {
            try
            {
                // There is no null check here. The handler relies on the CanExecute rule above; if
                // SelectedBarcode or its ProductObject were null, the resulting exception would
                // land in the catch block below.
                Mediator.Instance.NotifyColleagues("Products.EditProductMessage", SelectedBarcode.ProductObject.ProductCode);
            }
            catch (Exception ex)
            {
                ExceptionHelper.CheckExceptionType(ex, typeof(GlobalException));
                CurrentClientHelper.ClientAudit.LogException(ex, EventCategory.Staff);
                InfViewModelBase._messageBoxService.ShowError("There was a problem editing the Product.");
            }
        }

        #endregion EditProductCommand

        #region View

        private bool CanExecuteViewProductCommand
        {
            // Viewing needs only a selection and ignores CanEditProduct, so a product can be
            // viewed while another edit is in progress.
            get { return (SelectedBarcode != null ? true : false); }
        }

        public SimpleCommand<object, object> ViewProductCommand { get; private set; }

        // execute view command
        private void ExecuteViewProductCommand()
        {
            try
            {
                // This repeats the CanExecute check, because ExecuteDoubleClickCommand calls this
                // path through ViewProductCommand.Execute even when nothing is selected.
                if (SelectedBarcode != null)
                {
                    Mediator.Instance.NotifyColleagues("Products.ViewProductMessage", SelectedBarcode.ProductObject.ProductCode);
                }
            }
            catch (Exception ex)
            {
                ExceptionHelper.CheckExceptionType(ex, typeof(GlobalException));
                CurrentClientHelper.ClientAudit.LogException(ex, EventCategory.Staff);
                InfViewModelBase._messageBoxService.ShowError("There was a problem viewing the Product." + Environment.NewLine + "Please check error log for more detail.");
            }
        }

        #endregion View

        #region DuplicateProductCommand

        // can execute duplicate command
        private bool CanExecuteDuplicateProductCommand
        {
            get
            {
                bool retVal = false;

                // This applies the same rule as Edit: a selection, and no edit currently in
                // progress.
                if ((SelectedBarcode != null && CanEditProduct))
                {
                    retVal = true;
                }

                return retVal;
            }
        }

        public SimpleCommand<object, object> DuplicateProductCommand { get; private set; }

        /// <summary>
        /// Duplicates the product of the selected barcode
        /// </summary>
        private void ExecuteDuplicateProductCommand()
        {
            try
            {
                // Only the product code is sent. The listener is expected to load and copy the
                // product itself.
                Mediator.Instance.NotifyColleagues("Products.DuplicateProductMessage", SelectedBarcode.ProductObject.ProductCode);
            }
            catch (Exception ex)
            {
                ExceptionHelper.CheckExceptionType(ex, typeof(GlobalException));
                CurrentClientHelper.ClientAudit.LogException(ex, EventCategory.Staff);
                InfViewModelBase._messageBoxService.ShowError("There was a problem duplicating the Product." + Environment.NewLine + "Please check error log for more detail.");
            }
        }

        #endregion DuplicateProductCommand

        #region DoubleClickCommand

        private bool CanExecuteDoubleClickCommand
        {
            // This is always enabled. What a double-click does depends on IsLookupGrid and on the
            // selection checks further down.
            get { return true; }
        }

        public SimpleCommand<object, object> DoubleClickCommand { get; private set; }

        private void ExecuteDoubleClickCommand()
        {
            try
            {
                if (!_isLookupGrid)
                {
                    // The argument true is ignored by the command lambda. If nothing is selected,
                    // ExecuteViewProductCommand's own null check makes this a no-op.
                    ViewProductCommand.Execute(true);
                }
                else
                {
                    // The hash code of this instance identifies which lookup window should close.
                    // The selected barcode stays in SelectedBarcode for the opener to read.
                    Mediator.Instance.NotifyColleagues("Common.CloseEntityLookupViewMessage ", this.GetHashCode());
                }
            }
            catch (Exception ex)
            {
                ExceptionHelper.CheckExceptionType(ex, typeof(GlobalException));
                CurrentClientHelper.ClientAudit.LogException(ex, EventCategory.Staff);

                InfViewModelBase._messageBoxService.ShowError(ex.Message);
            }
        }

        #endregion DoubleClickCommand

        #region PageChangedCommand

        private bool CanExecutePageChangedCommand
        {
            get { return true; }
        }

        public SimpleCommand<object, EventToCommandArgs> PageChangedCommand { get; private set; }

        private void ExecutePageChangedCommand(EventToCommandArgs args)
        {
            try
            {
                // The direct cast requires a boxed int. Any other parameter type throws
                // InvalidCastException, which is reported through the catch block below, and no
                // fetch happens.
                PageIndex = (int)args.CommandParameter;
                // If a fetch is already running, this only sets _fetchPending. The new page is
                // then loaded when the running fetch completes.
                LazyFetchBarcodes();
            }
            catch (Exception ex)
            {
                ExceptionHelper.CheckExceptionType(ex, typeof(GlobalException));
                InfViewModelBase._messageBoxService.ShowError(ex.Message);
                CurrentClientHelper.ClientAudit.LogException(ex, EventCategory.Staff);
            }
        }

        #endregion PageChangedCommand

        #region SearchCommand

        private bool CanExecuteSearchCommand
        {
            get { return true; }
        }

        public SimpleCommand<object, object> SearchCommand { get; private set; }

        private void ExecuteSearchCommand()
        {
            try
            {
                // Resetting to the first page makes a new filter start from its first page of
                // results. If PageIndex was already 0, no change notification is raised.
                PageIndex = 0;
                LazyFetchBarcodes();
            }
            catch (Exception ex)
            {
                ExceptionHelper.CheckExceptionType(ex, typeof(GlobalException));
                InfViewModelBase._messageBoxService.ShowError(ex.Message);
                CurrentClientHelper.ClientAudit.LogException(ex, EventCategory.Staff);
            }
        }

        #endregion SearchCommand

        #region PublicProperties...

        /// <summary>
        /// Gets or sets whether the product can be edited
        /// </summary>
        public bool CanEditProduct
        {
            get { return _canEditProduct; }
            set
            {
                // Every setter in this class returns early when the value is unchanged, so no
                // PropertyChanged event is raised for a no-op assignment. Collections and lists
                // compare by reference; strings compare by value.
                if (_canEditProduct == value)
                    return;

                _canEditProduct = value;
                // The Edit and Duplicate CanExecute checks read this flag.
                NotifyPropertyChanged(_canEditProductEventArgs);
            }
        }

        [DataMember]
        public virtual AddRangeObservableCollection<DOProductBarcode> BarcodesPaged
        {
            get { return _barcodesPaged; }
            set
            {
                if (_barcodesPaged == value)
                    return;

                // Replacing the collection here is not reflected in CollectionViewProducts once
                // that view has been created, because the view wraps the instance that existed
                // when it was first read.
                _barcodesPaged = value;
                NotifyPropertyChanged(_barcodesPagedEventArgs);
            }
        }

        [DataMember]
        public virtual long BarcodesPagedCount
        {
            get { return _barcodesPagedCount; }
            set
            {
                if (_barcodesPagedCount == value)
                    return;

                _barcodesPagedCount = value;
                NotifyPropertyChanged(_barcodesPagedCountEventArgs);
            }
        }

        [DataMember]
        public virtual int PageIndex
        {
            get { return _pageIndex; }
            set
            {
                if (_pageIndex == value)
                    return;

                _pageIndex = value;
                NotifyPropertyChanged(_pageIndexEventArgs);
            }
        }

        /// <summary>
        /// Gets or sets the selected Product
        /// </summary>
        public DOProductBarcode SelectedBarcode
        {
            get { return _selectedBarcode; }
            set
            {
                if (_selectedBarcode == value)
                    return;
                // The completion delegate sets this to the first row of each new page, or to null
                // when the page is empty. Null disables Edit, View and Duplicate.
                _selectedBarcode = value;
                NotifyPropertyChanged(_selectedBarcodeEventArgs);
            }
        }

        /// <summary>
        /// Gets or sets the current filter text
        /// </summary>
        public string CurrentFilterText
        {
            get { return _currentFilterText; }
            set
            {
                // Changing the text does not trigger a query. The value is read by the next fetch,
                // which starts from a search, a page change or a refresh.
                if (_currentFilterText == value)
                    return;

                _currentFilterText = value;
                NotifyPropertyChanged(_currentFilterTextEventArgs);
            }
        }

        /// <summary>
        /// Sout to identify this gird is used as a lookup grid
        /// </summary>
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

        /// <summary>
        /// This is loaded lazily on first read from the cached pricing-level lookup, sorted by
        /// Description, and kept afterwards. The getter's load raises no change notification; only
        /// an explicit set does.
        /// </summary>
        public virtual List<DOLookupExternal> PriceLevelsAll
        {
            get
            {
                if (_priceLevelsAll == null)
                {
                    _priceLevelsAll = CurrentClientHelper.ClientLookup.GetLookupExternalsCached(Infusion.CommonUtilities.LookupExternal.ProductPricingLevel, true).OrderBy(x => x.Description).ToList();
                }
                return _priceLevelsAll;
            }
            set
            {
                if (_priceLevelsAll == value)
                    return;

                _priceLevelsAll = value;
                NotifyPropertyChanged(_priceLevelsAllEventArgs);
            }
        }

        /// <summary>
        /// Property to check if the barcode query is running
        /// </summary>
        [DataMember]
        public virtual bool IsBusy
        {
            // Fetches set this to true inside the work delegate. It is cleared either on the
            // dispatcher after results are applied or in the work delegate's catch block.
            // LazyFetchBarcodes uses it to decide between starting a query and deferring one.
            get { return _isBusy; }
            set
            {
                if (_isBusy == value)
                    return;

                _isBusy = value;
                NotifyPropertyChanged(_isBusyEventArgs);
            }
        }

        /// <summary>
        /// Gets the CollectionView for the Product List.
        /// </summary>
        public ICollectionView CollectionViewProducts
        {
            get
            {
                if (_collectionViewProducts == null)
                {
                    // This assigns through the setter, so the first read also raises
                    // PropertyChanged. The view is created from the current _barcodesPaged
                    // instance.
                    CollectionViewProducts = CollectionViewSource.GetDefaultView(_barcodesPaged);
                }
                return _collectionViewProducts;
            }
            set
            {
                // prevent recursion
                if (_collectionViewProducts == value)
                    return;

                _collectionViewProducts = value;
                NotifyPropertyChanged(_collectionViewProductsEventArgs);
            }
        }

        public virtual bool Sell1Visible
        {
            // The eight SellNVisible flags all default to false. They follow the same
            // guarded-setter pattern as the other properties, and nothing in this class changes
            // them.
            get { return _sell1Visible; }
            set
            {
                if (_sell1Visible == value)
                    return;

                _sell1Visible = value;
                NotifyPropertyChanged(_sell1VisibleEventArgs);
            }
        }

        public virtual bool Sell2Visible
        {
            get { return _sell2Visible; }
            set
            {
                if (_sell2Visible == value)
                    return;

                _sell2Visible = value;
                NotifyPropertyChanged(_sell2VisibleEventArgs);
            }
        }

        public virtual bool Sell3Visible
        {
            get { return _sell3Visible; }
            set
            {
                if (_sell3Visible == value)
                    return;

                _sell3Visible = value;
                NotifyPropertyChanged(_sell3VisibleEventArgs);
            }
        }

        public virtual bool Sell4Visible
        {
            get { return _sell4Visible; }
            set
            {
                if (_sell4Visible == value)
                    return;

                _sell4Visible = value;
                NotifyPropertyChanged(_sell4VisibleEventArgs);
            }
        }

        public virtual bool Sell5Visible
        {
            get { return _sell5Visible; }
            set
            {
                if (_sell5Visible == value)
                    return;

                _sell5Visible = value;
                NotifyPropertyChanged(_sell5VisibleEventArgs);
            }
        }

        public virtual bool Sell6Visible
        {
            get { return _sell6Visible; }
            set
            {
                if (_sell6Visible == value)
                    return;

                _sell6Visible = value;
                NotifyPropertyChanged(_sell6VisibleEventArgs);
            }
        }

        public virtual bool Sell7Visible
        {
            get { return _sell7Visible; }
            set
            {
                if (_sell7Visible == value)
                    return;

                _sell7Visible = value;
                NotifyPropertyChanged(_sell7VisibleEventArgs);
            }
        }

        public virtual bool Sell8Visible
        {
            get { return _sell8Visible; }
            set
            {
                if (_sell8Visible == value)
                    return;

                _sell8Visible = value;
                NotifyPropertyChanged(_sell8VisibleEventArgs);
            }
        }

        public virtual string Sell1Header
        {
            // The eight SellNHeader strings default to "Price 1" through "Price 8". They are set
            // only from outside this class.
            get { return _sell1Header; }
            set
            {
                if (_sell1Header == value)
                    return;

                _sell1Header = value;
                NotifyPropertyChanged(_sell1HeaderEventArgs);
            }
        }

        public virtual string Sell2Header
        {
            get { return _sell2Header; }
            set
            {
                if (_sell2Header == value)
                    return;

                _sell2Header = value;
                NotifyPropertyChanged(_sell2HeaderEventArgs);
            }
        }

        public virtual string Sell3Header
        {
            get { return _sell3Header; }
            set
            {
                if (_sell3Header == value)
                    return;

                _sell3Header = value;
                NotifyPropertyChanged(_sell3HeaderEventArgs);
            }
        }

        public virtual string Sell4Header
        {
            get { return _sell4Header; }
            set
            {
                if (_sell4Header == value)
                    return;

                _sell4Header = value;
                NotifyPropertyChanged(_sell4HeaderEventArgs);
            }
        }

        public virtual string Sell5Header
        {
            get { return _sell5Header; }
            set
            {
                if (_sell5Header == value)
                    return;

                _sell5Header = value;
                NotifyPropertyChanged(_sell5HeaderEventArgs);
            }
        }

        public virtual string Sell6Header
        {
            get { return _sell6Header; }
            set
            {
                if (_sell6Header == value)
                    return;

                _sell6Header = value;
                NotifyPropertyChanged(_sell6HeaderEventArgs);
            }
        }

        public virtual string Sell7Header
        {
            get { return _sell7Header; }
            set
            {
                if (_sell7Header == value)
                    return;

                _sell7Header = value;
                NotifyPropertyChanged(_sell7HeaderEventArgs);
            }
        }

        public virtual string Sell8Header
        {
            get { return _sell8Header; }
            set
            {
                if (_sell8Header == value)
                    return;

                _sell8Header = value;
                NotifyPropertyChanged(_sell8HeaderEventArgs);
            }
        }

        #endregion PublicProperties...

        #region Mediator Messages...
        /// <summary>
        /// The mail messge notified when there are changes
        /// </summary>
        /// <param name="isEditing">the editing status</param>
        [MediatorMessageSink("Products.EditingMessage")]
        void EditingProductMessageSink(bool isEditing)
        {
            // This inverts the editing state. When an edit starts, Edit and Duplicate are disabled
            // here; when it ends, they are enabled again.
            CanEditProduct = !isEditing;
        }

        /// <summary>
        /// The message sent when the product details have been changed. 
        /// </summary>
        /// <param name="dummy"></param>
        [MediatorMessageSink("Products.RefreshProductsMessage")]
        void RefreshProductsMessageSink(bool dummy)
        {
            // The bool payload is not used. The refresh re-queries the current page with the
            // current filter, or is deferred through _fetchPending if a query is running.
            LazyFetchBarcodes();
        }

        #endregion Mediator Messages...

        #region Methods...

        /// <summary>
        /// This is set when a fetch is requested while one is running. Any number of requests
        /// during one query collapse into a single follow-up query. For example, paging to 3 and
        /// then 4 during a running fetch for page 2 leads to exactly one more query, and that query
        /// reads PageIndex 4.
        /// </summary>
        private bool _fetchPending;

        /// <summary>
        /// Runs the query for getting the records from the database in a background task if we are
        /// not currently querying.
        /// </summary>
        void LazyFetchBarcodes()
        {
            // IsBusy is set inside the work delegate rather than here, so it only becomes true
            // once that delegate has started running.
            if (!IsBusy)
            {
                bgWorker.RunBackgroundTask();
            }
            else
            {
                _fetchPending = true;
            }
        }

        void SetUpBackgroundWorker()
        {
            try
            {
                // Lazy load the service with the BackgroundTaskManager Cinch helper class
                bgWorker = new BackgroundTaskManager<List<DOProductBarcode>, IList<DOProductBarcode>>(
                    // The work we want to do i.e. get a page of product barcodes from the DB [runs on background thread]
                    args =>
                    {
                        // This is set at the start of the work. Later LazyFetchBarcodes calls made
                        // during the query defer through _fetchPending instead of starting another
                        // task.
                        IsBusy = true;

                        try
                        {
                            long t = 0;
                            // This requests page PageIndex with a fixed page size of 100, using
                            // the filter text as it is at the moment the query runs. The count
                            // comes back through t.
                            var result = CurrentClientHelper.ClientProducts.SearchProductBarcodesPaged(true, true, CurrentFilterText, PageIndex, 100, out t);
                            BarcodesPagedCount = t;

                            return result;
                        }
                        catch
                        {
                            // On failure, IsBusy is reset so that a later LazyFetchBarcodes call
                            // can start a new query. The completion delegate does not run for this
                            // attempt, so a pending request is not replayed and the grid keeps its
                            // previous rows.
                            IsBusy = false;
                            throw;
                        }
                    },
                    // What to do after the work complete ie per iteration
                    result =>
                    {
                        // This executes on the UI thread which is important because the underlying collection is an ObservableCollection
                        _currentDispatcher.Invoke(new Action(delegate
                        {
                            // Clear followed by AddRange updates the existing bound collection in
                            // place, on the dispatcher thread.
                            BarcodesPaged.Clear();
                            BarcodesPaged.AddRange(result);
                            // This selects the first row of the new page, or null for an empty
                            // result.
                            SelectedBarcode = BarcodesPaged.FirstOrDefault();
                            IsBusy = false;
                            // IsBusy has already been cleared above, so this recursive call starts
                            // a new query immediately instead of setting the flag again.
                            if (_fetchPending)
                            {
                                _fetchPending = false;
                                LazyFetchBarcodes();
                            }
                        }),
                        DispatcherPriority.Normal, null);
                    });
            }
            catch (Exception ex)
            {
                // Check the type of exception we are trying to handle and throw if needed.
                //    GlobalExceptions are ones that we know have been handled and logged previously
                ExceptionHelper.CheckExceptionType(ex, typeof(GlobalException));
                // Catch All Exceptions
                CurrentClientHelper.ClientAudit.LogException(ex, EventCategory.Staff);
                // A failure while building the worker is shown with the full exception text,
                // unlike the command handlers, which show a fixed message or ex.Message.
                InfViewModelBase._messageBoxService.ShowError(ex.ToString());
            }
        }
        #endregion Methods...
    }
}
