/*
 * Runs a paged, searchable product grid. Its commands turn add, edit, view and duplicate requests
 * into mediator messages that carry the selected product code. Construction, Search, a page
 * change, the IncludeInactive toggle and the refresh message all reload through LazyFetchProducts.
 * That method queues IsBusy = true on the creating thread's dispatcher, and the IsBusy setter then
 * starts the background search. When the search completes, IsBusy is cleared, ProductsPaged is
 * refilled in place, and at most one reload that arrived in the meantime is replayed. The eight
 * price column headers and visibility flags are filled once at construction from cached price
 * level lookups and application settings.
 */
namespace Infusion.ViewModels
{
    using System.ComponentModel;
    using System.Runtime.Serialization;
    using Cinch;
    using Infusion.CommonUtilities;
    using Infusion.CommonUtilities.Exceptions;
    using Infusion.CommonUtilities.Helpers;
    using Infusion.DataObjects;
    using Infusion.DataObjects.Helpers;
    using Infusion.DataObjects.Products;
    using MEFedMVVM.ViewModelLocator;
    using System.Linq;
    using System.ComponentModel.Composition;
    using System;
    using System.Windows.Threading;
    using System.Collections.Generic;
    using System.Windows.Data;

    /// <summary>
    /// Exported to the MEFedMVVM view model locator under this name string, which is the key views
    /// use to locate it.
    /// </summary>
    [ExportViewModel("ManageProductsViewModel", true)]
    public class ManageProductsViewModel : InfViewModelBase
    {
        /// <summary>
        /// _canEditProduct
        /// </summary>
        private bool _canEditProduct = true;
        public static readonly PropertyChangedEventArgs _canEditProductEventArgs = ObservableHelper.CreateArgs<ManageProductsViewModel>(x => x.CanEditProduct);

        #region Background Worker

        /// <summary>
        /// Created in SetUpBackgroundWorker. The IsBusy setter calls RunBackgroundTask on it
        /// directly, so it must exist before IsBusy is first set to true.
        /// </summary>
        private BackgroundTaskManager<List<DOProduct>, IList<DOProduct>> bgWorker;
        /// <summary>
        /// Dispatcher of whichever thread constructs the view model. LazyFetchProducts posts its
        /// IsBusy change through it, so fetches always start from that thread.
        /// </summary>
        private Dispatcher _currentDispatcher;
        /// <summary>
        /// Set when a reload is requested while a fetch is still running. The completion handler
        /// clears it and issues one more fetch, so several requests during one run collapse into a
        /// single follow-up.
        /// </summary>
        private bool _fetchPending;

        #endregion

        #region Constructor

        /// <summary>
        /// Constructor
        /// </summary>
        public ManageProductsViewModel()
        {
            IsFloat = false;
            CanFloat = false;

            DisplayName = "Products";

            _currentDispatcher = Dispatcher.CurrentDispatcher;

            this.LookupGridType = LookupGridType.Products;
            // Must run before the fetch queued below executes, because that queued IsBusy = true
            // calls bgWorker.RunBackgroundTask with no null check.
            SetUpBackgroundWorker();

            // Each command pairs a CanExecute property with an Execute method. PageChangedCommand
            // takes EventToCommandArgs so it can read the new page number from the event.
            AddProductCommand = new SimpleCommand<object, object>(x => this.CanExecuteAddProductCommand, x => ExecuteAddProductCommand());
            EditProductCommand = new SimpleCommand<object, object>(x => this.CanExecuteEditProductCommand, x => ExecuteEditProductCommand());
            ViewProductCommand = new SimpleCommand<object, object>(x => this.CanExecuteViewProductCommand, x => ExecuteViewProductCommand());
            DuplicateProductCommand = new SimpleCommand<object, object>(x => this.CanExecuteDuplicateProductCommand, x => ExecuteDuplicateProductCommand());
            DoubleClickCommand = new SimpleCommand<object, object>(x => this.CanExecuteDoubleClickCommand, x => ExecuteDoubleClickCommand());
            PageChangedCommand = new SimpleCommand<object, EventToCommandArgs>(x => this.CanExecutePageChangedCommand, ExecutePageChangedCommand);
            SearchCommand = new SimpleCommand<object, object>(x => this.CanExecuteSearchCommand, x => ExecuteSearchCommand());

            // Reads PriceLevelsAll, so the cached price level lookup is loaded here during
            // construction. If two price levels share a configured ID, the exception from
            // SetupPricingColumns escapes the constructor.
            SetupPricingColumns();
            // Only queues the first load. The constructor returns before any search runs.
            LazyFetchProducts();
        }

        #endregion

        #region InfViewModelBase Implementation

        /// <summary>
        /// CurrentModule
        /// </summary>
        public override InfusionModules CurrentModule { get { return InfusionModules.Products; } }

        #endregion

        #region Access Rights

        /// <summary>
        /// Add needs no selection, so it is always enabled.
        /// </summary>
        bool CanExecuteAddProductCommand
        {
            get
            {
                return true;
            }
        }

        public SimpleCommand<object, object> AddProductCommand { get; private set; }

        /// <summary>
        /// Only broadcasts Products.AddProductMessage with a payload of true; no product is created
        /// in this class.
        /// </summary>
        void ExecuteAddProductCommand()
        {
            try
            {
                Mediator.Instance.NotifyColleagues("Products.AddProductMessage", true);
            }
            catch (Exception ex)
            {
                // Every catch block in this class follows the same pattern: pass the exception to
                // ExceptionHelper.CheckExceptionType with GlobalException, log it through
                // ClientAudit at Error level, and report it in a message box.
                ExceptionHelper.CheckExceptionType(ex, typeof(GlobalException));

                CurrentClientHelper.ClientAudit.LogException(ex, EventCategory.Error);

                _messageBoxService.ShowError(
                    "There was a problem adding the Product." + Environment.NewLine + "Please check error log for more detail.");

            }
        }

        /// <summary>
        /// Needs a selection and CanEditProduct. While another view reports that it is editing,
        /// CanEditProduct is false and this command stays disabled.
        /// </summary>
        bool CanExecuteEditProductCommand
        {
            get
            {
                return this.SelectedProductResult != null && CanEditProduct;
            }
        }

        public SimpleCommand<object, object> EditProductCommand { get; private set; }

        void ExecuteEditProductCommand()
        {
            try
            {
                // Sends only the selected product's ProductCode. If this runs with nothing
                // selected, the property access throws and lands in the catch below.
                Mediator.Instance.NotifyColleagues("Products.EditProductMessage", this.SelectedProductResult.ProductCode);
            }
            catch (Exception ex)
            {
                ExceptionHelper.CheckExceptionType(ex, typeof(GlobalException));


                CurrentClientHelper.ClientAudit.LogException(ex, EventCategory.Error);

                _messageBoxService.ShowError("There was a problem editing the Product.");

            }
        }

        /// <summary>
        /// Needs only a selection, not CanEditProduct, so viewing stays possible while editing is
        /// blocked.
        /// </summary>
        bool CanExecuteViewProductCommand
        {
            get
            {
                return this.SelectedProductResult != null;
            }
        }

        public SimpleCommand<object, object> ViewProductCommand { get; private set; }

        void ExecuteViewProductCommand()
        {
            try
            {
                // Guards the case where nothing is selected. DoubleClickCommand calls Execute on
                // this command directly, so this path can be reached without going through the
                // command's own CanExecute binding.
                if (this.SelectedProductResult != null)
                {
                    Mediator.Instance.NotifyColleagues("Products.ViewProductMessage", this.SelectedProductResult.ProductCode);
                }
            }
            catch (Exception ex)
            {
                ExceptionHelper.CheckExceptionType(ex, typeof(GlobalException));


                CurrentClientHelper.ClientAudit.LogException(ex, EventCategory.Error);

                _messageBoxService.ShowError(
                    "There was a problem viewing the Product." + Environment.NewLine + "Please check error log for more detail.");

            }
        }

        /// <summary>
        /// Same gate as Edit: a selection must exist and CanEditProduct must be true.
        /// </summary>
        bool CanExecuteDuplicateProductCommand
        {
            get
            {
                return this.SelectedProductResult != null && CanEditProduct;
            }
        }

        public SimpleCommand<object, object> DuplicateProductCommand { get; private set; }

        void ExecuteDuplicateProductCommand()
        {
            try
            {
                Mediator.Instance.NotifyColleagues("Products.DuplicateProductMessage", this.SelectedProductResult.ProductCode);
            }
            catch (Exception ex)
            {
                ExceptionHelper.CheckExceptionType(ex, typeof(GlobalException));


                CurrentClientHelper.ClientAudit.LogException(ex, EventCategory.Error);

                _messageBoxService.ShowError(
                    "There was a problem duplicating the Product." + Environment.NewLine + "Please check error log for more detail.");

            }
        }

        /// <summary>
        /// Always enabled; the branch in ExecuteDoubleClickCommand decides what a double-click
        /// does.
        /// </summary>
        bool CanExecuteDoubleClickCommand
        {
            get
            {
                return true;
            }
        }

        public SimpleCommand<object, object> DoubleClickCommand { get; private set; }

        void ExecuteDoubleClickCommand()
        {
            try
            {
                // In a normal grid, a double-click views the selected product. With IsLookupGrid
                // set, it instead broadcasts a close message whose payload is this instance's hash
                // code.
                if (!this._isLookupGrid)
                {
                    // The argument is ignored, because the ViewProductCommand lambda discards its
                    // parameter.
                    ViewProductCommand.Execute(true);
                }
                else
                {
                    Mediator.Instance.NotifyColleagues("Common.CloseEntityLookupViewMessage ", GetHashCode());
                }

            }
            catch (Exception ex)
            {
                ExceptionHelper.CheckExceptionType(ex, typeof(GlobalException));


                CurrentClientHelper.ClientAudit.LogException(ex, EventCategory.Error);

                _messageBoxService.ShowError(ex.Message);

            }
        }

        bool CanExecutePageChangedCommand
        {
            get
            {
                return true;
            }
        }

        public SimpleCommand<object, EventToCommandArgs> PageChangedCommand { get; private set; }

        /// <summary>
        /// The new page number arrives boxed in CommandParameter. The search lambda reads PageIndex
        /// when the fetch actually runs, not when it is queued.
        /// </summary>
        void ExecutePageChangedCommand(EventToCommandArgs args)
        {
            try
            {
                // The cast requires a boxed int. Any other value throws InvalidCastException into
                // the catch, which leaves PageIndex and the grid unchanged.
                PageIndex = (int)args.CommandParameter;
                LazyFetchProducts();
            }
            catch (Exception ex)
            {
                ExceptionHelper.CheckExceptionType(ex, typeof(GlobalException));
                // Unlike most handlers, this one shows the message box before logging.
                _messageBoxService.ShowError(ex.Message);
                CurrentClientHelper.ClientAudit.LogException(ex, EventCategory.Error);

            }
        }

        bool CanExecuteSearchCommand
        {
            get
            {
                return true;
            }
        }

        public SimpleCommand<object, object> SearchCommand { get; private set; }

        /// <summary>
        /// Search applies whatever CurrentFilterText holds now; editing the filter text alone never
        /// triggers a fetch.
        /// </summary>
        void ExecuteSearchCommand()
        {
            try
            {
                // Reset to the first page, so a new filter starts at page 0 instead of keeping the
                // page index from the previous search.
                PageIndex = 0;
                LazyFetchProducts();
            }
            catch (Exception ex)
            {
                ExceptionHelper.CheckExceptionType(ex, typeof(GlobalException));
                _messageBoxService.ShowError(ex.Message);

                CurrentClientHelper.ClientAudit.LogException(ex, EventCategory.Error);

            }
        }

        #endregion

        #region Update Control

        /// <summary>
        /// Written by EditingProductMessageSink and read by the CanExecute properties of Edit and
        /// Duplicate.
        /// </summary>
        public bool CanEditProduct
        {
            get { return _canEditProduct; }
            set
            {
                if (_canEditProduct == value) return;
                _canEditProduct = value;
                NotifyPropertyChanged(_canEditProductEventArgs);
            }
        }

        #endregion

        #region Properties

        /// <summary>
        /// A single instance that the completion handler refills with Clear then AddRange.
        /// CollectionViewProducts wraps this instance on its first read, and the in-place refill
        /// keeps that view showing current rows.
        /// </summary>
        private AddRangeObservableCollection<DOProduct> _productsPaged = new AddRangeObservableCollection<DOProduct>();

        public static readonly PropertyChangedEventArgs _productsPagedEventArgs = InfObservableHelper.CreateArgs<ManageProductsViewModel>(x => x.ProductsPaged);
        [DataMember]
        public virtual AddRangeObservableCollection<DOProduct> ProductsPaged
        {
            get { return _productsPaged; }
            set
            {
                if (_productsPaged == value) return;
                _productsPaged = value;
                NotifyPropertyChanged(_productsPagedEventArgs);
            }
        }

        /// <summary>
        /// Total number of matching products, taken from the search's totalCount out parameter; it
        /// is not the number of rows on the current page.
        /// </summary>
        private long _productsPagedCount;

        public static readonly PropertyChangedEventArgs _productsPagedCountEventArgs = InfObservableHelper.CreateArgs<ManageProductsViewModel>(x => x.ProductsPagedCount);
        [DataMember]
        public virtual long ProductsPagedCount
        {
            get { return _productsPagedCount; }
            set
            {
                if (_productsPagedCount == value) return;
                _productsPagedCount = value;
                NotifyPropertyChanged(_productsPagedCountEventArgs);
            }
        }

        /// <summary>
        /// Page 0 is the first page, since Search resets to it. Setting this property does not
        /// fetch; only the page-changed command, Search or another reload applies it.
        /// </summary>
        private int _pageIndex;

        public static readonly PropertyChangedEventArgs _pageIndexEventArgs = InfObservableHelper.CreateArgs<ManageProductsViewModel>(x => x.PageIndex);
        [DataMember]
        public virtual int PageIndex
        {
            get { return _pageIndex; }
            set
            {
                if (_pageIndex == value) return;
                _pageIndex = value;
                NotifyPropertyChanged(_pageIndexEventArgs);
            }
        }

        private DOProduct _selectedProductResult;

        public static readonly PropertyChangedEventArgs _currentStaffEventArgs = ObservableHelper.CreateArgs<ManageProductsViewModel>(x => x.SelectedProductResult);
        /// <summary>
        /// Drives the CanExecute of Edit, View and Duplicate, and supplies the ProductCode those
        /// commands send.
        /// </summary>
        public DOProduct SelectedProductResult
        {
            get
            {
                return _selectedProductResult;
            }
            set
            {
                if (_selectedProductResult == value)
                    return;

                _selectedProductResult = value;
                NotifyPropertyChanged(_currentStaffEventArgs);

            }
        }

        private string _currentFilterText;

        public static readonly PropertyChangedEventArgs _currentFilterTextEventArgs = ObservableHelper.CreateArgs<ManageProductsViewModel>(x => x.CurrentFilterText);

        /// <summary>
        /// Read by the search lambda each time a fetch runs. Changing it only raises
        /// PropertyChanged.
        /// </summary>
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

        private bool _isLookupGrid = false;

        public static readonly PropertyChangedEventArgs _isLookupGridEventArgs = ObservableHelper.CreateArgs<ManageProductsViewModel>(x => x.IsLookupGrid);

        /// <summary>
        /// When true, a double-click sends the close message instead of opening the product view.
        /// </summary>
        public bool IsLookupGrid
        {
            get { return _isLookupGrid; }
            set
            {
                if (_isLookupGrid == value) return;

                _isLookupGrid = value;
                NotifyPropertyChanged(_isLookupGridEventArgs);
            }
        }

        private List<DOLookupExternal> _priceLevelsAll;

        public static readonly PropertyChangedEventArgs _priceLevelsAllEventArgs = InfObservableHelper.CreateArgs<ManageProductsViewModel>(x => x.PriceLevelsAll);

        public virtual List<DOLookupExternal> PriceLevelsAll
        {
            get
            {
                // Loaded on first read from the client's cached ProductPricingLevel lookups,
                // sorted by Description. This load assigns the field directly, so no
                // PropertyChanged is raised for it.
                if (_priceLevelsAll == null)
                {
                    _priceLevelsAll = CurrentClientHelper.ClientLookup.GetLookupExternalsCached(LookupExternal.ProductPricingLevel, true).OrderBy(x => x.Description).ToList();
                }
                return _priceLevelsAll;
            }
            set
            {
                if (_priceLevelsAll == value) return;
                _priceLevelsAll = value;
                NotifyPropertyChanged(_priceLevelsAllEventArgs);
            }
        }

        private bool _isBusy;

        public static readonly PropertyChangedEventArgs _isBusyEventArgs = InfObservableHelper.CreateArgs<ManageProductsViewModel>(x => x.IsBusy);
        [DataMember]
        public virtual bool IsBusy
        {
            get { return _isBusy; }
            set
            {
                // This early return means a second true while a fetch is already running starts
                // nothing. LazyFetchProducts relies on that when two queued sets land on the
                // dispatcher.
                if (_isBusy == value) return;
                _isBusy = value;
                NotifyPropertyChanged(_isBusyEventArgs);

                if (_isBusy)
                {
                    bgWorker.RunBackgroundTask();
                }
            }
        }

        private ICollectionView _collectionViewProducts;

        public static readonly PropertyChangedEventArgs _collectionViewProductsEventArgs = ObservableHelper.CreateArgs<ManageProductsViewModel>(x => x.CollectionViewProducts);

        public ICollectionView CollectionViewProducts
        {
            get
            {
                // Built over _productsPaged as it is at the first read, and assigned through the
                // setter so the change notification fires. A later assignment of a new
                // ProductsPaged collection would not move the view to that collection.
                if (_collectionViewProducts == null)
                {
                    CollectionViewProducts = CollectionViewSource.GetDefaultView(_productsPaged);
                }
                return _collectionViewProducts;
            }
            set
            {
                if (_collectionViewProducts == value) return;
                _collectionViewProducts = value;
                NotifyPropertyChanged(_collectionViewProductsEventArgs);
            }
        }

        #region Pricing

        /// <summary>
        /// Each price column starts hidden. SetupPricingColumns shows it only when its configured
        /// price level is found and that level is active.
        /// </summary>
        private bool _sell1Visible;

        public static readonly PropertyChangedEventArgs _sell1VisibleEventArgs = InfObservableHelper.CreateArgs<ManageProductsViewModel>(x => x.Sell1Visible);
        public virtual bool Sell1Visible
        {
            get { return _sell1Visible; }
            set
            {
                if (_sell1Visible == value) return;
                _sell1Visible = value;
                NotifyPropertyChanged(_sell1VisibleEventArgs);
            }
        }

        private bool _sell2Visible;

        public static readonly PropertyChangedEventArgs _sell2VisibleEventArgs = InfObservableHelper.CreateArgs<ManageProductsViewModel>(x => x.Sell2Visible);
        public virtual bool Sell2Visible
        {
            get { return _sell2Visible; }
            set
            {
                if (_sell2Visible == value) return;
                _sell2Visible = value;
                NotifyPropertyChanged(_sell2VisibleEventArgs);
            }
        }

        private bool _sell3Visible;

        public static readonly PropertyChangedEventArgs _sell3VisibleEventArgs = InfObservableHelper.CreateArgs<ManageProductsViewModel>(x => x.Sell3Visible);
        public virtual bool Sell3Visible
        {
            get { return _sell3Visible; }
            set
            {
                if (_sell3Visible == value) return;
                _sell3Visible = value;
                NotifyPropertyChanged(_sell3VisibleEventArgs);
            }
        }

        private bool _sell4Visible;

        public static readonly PropertyChangedEventArgs _sell4VisibleEventArgs = InfObservableHelper.CreateArgs<ManageProductsViewModel>(x => x.Sell4Visible);
        public virtual bool Sell4Visible
        {
            get { return _sell4Visible; }
            set
            {
                if (_sell4Visible == value) return;
                _sell4Visible = value;
                NotifyPropertyChanged(_sell4VisibleEventArgs);
            }
        }

        private bool _sell5Visible;

        public static readonly PropertyChangedEventArgs _sell5VisibleEventArgs = InfObservableHelper.CreateArgs<ManageProductsViewModel>(x => x.Sell5Visible);
        public virtual bool Sell5Visible
        {
            get { return _sell5Visible; }
            set
            {
                if (_sell5Visible == value) return;
                _sell5Visible = value;
                NotifyPropertyChanged(_sell5VisibleEventArgs);
            }
        }

        private bool _sell6Visible;

        public static readonly PropertyChangedEventArgs _sell6VisibleEventArgs = InfObservableHelper.CreateArgs<ManageProductsViewModel>(x => x.Sell6Visible);
        public virtual bool Sell6Visible
        {
            get { return _sell6Visible; }
            set
            {
                if (_sell6Visible == value) return;
                _sell6Visible = value;
                NotifyPropertyChanged(_sell6VisibleEventArgs);
            }
        }

        private bool _sell7Visible;

        public static readonly PropertyChangedEventArgs _sell7VisibleEventArgs = InfObservableHelper.CreateArgs<ManageProductsViewModel>(x => x.Sell7Visible);
        public virtual bool Sell7Visible
        {
            get { return _sell7Visible; }
            set
            {
                if (_sell7Visible == value) return;
                _sell7Visible = value;
                NotifyPropertyChanged(_sell7VisibleEventArgs);
            }
        }

        private bool _sell8Visible;

        public static readonly PropertyChangedEventArgs _sell8VisibleEventArgs = InfObservableHelper.CreateArgs<ManageProductsViewModel>(x => x.Sell8Visible);
        public virtual bool Sell8Visible
        {
            get { return _sell8Visible; }
            set
            {
                if (_sell8Visible == value) return;
                _sell8Visible = value;
                NotifyPropertyChanged(_sell8VisibleEventArgs);
            }
        }

        /// <summary>
        /// Kept as the header whenever no price level matches the configured Products_Price1 ID;
        /// the same holds for the other seven slots.
        /// </summary>
        private string _sell1Header = "Price 1";

        public static readonly PropertyChangedEventArgs _sell1HeaderEventArgs = InfObservableHelper.CreateArgs<ManageProductsViewModel>(x => x.Sell1Header);
        public virtual string Sell1Header
        {
            get { return _sell1Header; }
            set
            {
                if (_sell1Header == value) return;
                _sell1Header = value;
                NotifyPropertyChanged(_sell1HeaderEventArgs);
            }
        }

        private string _sell2Header = "Price 2";

        public static readonly PropertyChangedEventArgs _sell2HeaderEventArgs = InfObservableHelper.CreateArgs<ManageProductsViewModel>(x => x.Sell2Header);
        public virtual string Sell2Header
        {
            get { return _sell2Header; }
            set
            {
                if (_sell2Header == value) return;
                _sell2Header = value;
                NotifyPropertyChanged(_sell2HeaderEventArgs);
            }
        }

        private string _sell3Header = "Price 3";

        public static readonly PropertyChangedEventArgs _sell3HeaderEventArgs = InfObservableHelper.CreateArgs<ManageProductsViewModel>(x => x.Sell3Header);
        public virtual string Sell3Header
        {
            get { return _sell3Header; }
            set
            {
                if (_sell3Header == value) return;
                _sell3Header = value;
                NotifyPropertyChanged(_sell3HeaderEventArgs);
            }
        }

        private string _sell4Header = "Price 4";

        public static readonly PropertyChangedEventArgs _sell4HeaderEventArgs = InfObservableHelper.CreateArgs<ManageProductsViewModel>(x => x.Sell4Header);
        public virtual string Sell4Header
        {
            get { return _sell4Header; }
            set
            {
                if (_sell4Header == value) return;
                _sell4Header = value;
                NotifyPropertyChanged(_sell4HeaderEventArgs);
            }
        }

        private string _sell5Header = "Price 5";

        public static readonly PropertyChangedEventArgs _sell5HeaderEventArgs = InfObservableHelper.CreateArgs<ManageProductsViewModel>(x => x.Sell5Header);
        public virtual string Sell5Header
        {
            get { return _sell5Header; }
            set
            {
                if (_sell5Header == value) return;
                _sell5Header = value;
                NotifyPropertyChanged(_sell5HeaderEventArgs);
            }
        }

        private string _sell6Header = "Price 6";

        public static readonly PropertyChangedEventArgs _sell6HeaderEventArgs = InfObservableHelper.CreateArgs<ManageProductsViewModel>(x => x.Sell6Header);
        public virtual string Sell6Header
        {
            get { return _sell6Header; }
            set
            {
                if (_sell6Header == value) return;
                _sell6Header = value;
                NotifyPropertyChanged(_sell6HeaderEventArgs);
            }
        }

        private string _sell7Header = "Price 7";

        public static readonly PropertyChangedEventArgs _sell7HeaderEventArgs = InfObservableHelper.CreateArgs<ManageProductsViewModel>(x => x.Sell7Header);
        public virtual string Sell7Header
        {
            get { return _sell7Header; }
            set
            {
                if (_sell7Header == value) return;
                _sell7Header = value;
                NotifyPropertyChanged(_sell7HeaderEventArgs);
            }
        }

        private string _sell8Header = "Price 8";

        public static readonly PropertyChangedEventArgs _sell8HeaderEventArgs = InfObservableHelper.CreateArgs<ManageProductsViewModel>(x => x.Sell8Header);
        public virtual string Sell8Header
        {
            get { return _sell8Header; }
            set
            {
                if (_sell8Header == value) return;
                _sell8Header = value;
                NotifyPropertyChanged(_sell8HeaderEventArgs);
            }
        }

        #endregion

        #region Lookup Helpers


        /// <summary>
        /// Set to Products in the constructor and passed as productType to every search.
        /// </summary>
        private LookupGridType _lookupGridType;

        public static readonly PropertyChangedEventArgs _lookupGridTypeEventArgs = InfObservableHelper.CreateArgs<ManageProductsViewModel>(x => x.LookupGridType);

        [DataMember]
        public virtual LookupGridType LookupGridType
        {
            get { return _lookupGridType; }
            set
            {
                if (_lookupGridType == value) return;

                _lookupGridType = value;
                NotifyPropertyChanged(_lookupGridTypeEventArgs);
            }
        }

        /// <summary>
        /// Unlike the filter text and page index, changing this triggers a reload immediately.
        /// </summary>
        private bool _includeInactive;

        public static readonly PropertyChangedEventArgs _includeInactiveEventArgs = InfObservableHelper.CreateArgs<ManageProductsViewModel>(x => x.IncludeInactive);
        [DataMember]
        public virtual bool IncludeInactive
        {
            get { return _includeInactive; }
            set
            {
                if (_includeInactive == value) return;
                _includeInactive = value;
                NotifyPropertyChanged(_includeInactiveEventArgs);
                // Runs after the notification, using the current PageIndex and CurrentFilterText.
                // The page index is not reset, so the reload stays on the same page number.
                LazyFetchProducts();
            }
        }


        #endregion
        #endregion

        #region Mediator Message Sinks

        /// <summary>
        /// Another view reports whether it is editing. While isEditing is true, CanEditProduct is
        /// false, which disables Edit and Duplicate here.
        /// </summary>
        [MediatorMessageSink("Products.EditingMessage")]
        void EditingProductMessageSink(bool isEditing)
        {
            CanEditProduct = !isEditing;
        }

        /// <summary>
        /// The bool payload is ignored. Any refresh message reloads the current page with the
        /// current filters and inactive setting.
        /// </summary>
        [MediatorMessageSink("Products.RefreshProductsMessage")]
        void RefreshProductsMessageSink(bool dummy)
        {
            LazyFetchProducts();
        }

        #endregion

        #region Lazy Fetch Products

        /// <summary>
        /// Either starts a fetch or defers it. When idle, it posts IsBusy = true at ContextIdle
        /// priority, which runs after pending input, render and background-priority dispatcher
        /// work. When busy, it records the request in _fetchPending for the completion handler to
        /// replay.
        /// </summary>
        void LazyFetchProducts()
        {
            if (IsBusy == false)
            {
                // Two calls made before this action runs both queue it, because IsBusy is still
                // false at the time of each call. If the first queued set has already started a
                // fetch, the second finds IsBusy true and the setter starts nothing.
                _currentDispatcher.BeginInvoke(new Action(() => IsBusy = true), DispatcherPriority.ContextIdle);
            }
            else
            {
                _fetchPending = true;
            }
        }

        #endregion

        #region Pricing Helpers

        /// <summary>
        /// For each of the eight price slots, this finds the price level whose LookupID equals the
        /// matching Products_PriceN setting and copies its Description and IsActive into that
        /// slot's header and visibility. If no level matches, the slot keeps its default "Price N"
        /// header and stays hidden.
        /// </summary>
        void SetupPricingColumns()
        {
            DOLookupExternal tempGroup;

            #region Intermediatory Type

            // SingleOrDefault returns null when there is no match and throws
            // InvalidOperationException if more than one level has that ID; this method has no
            // catch. Example: if Products_Price1 equals the LookupID of an active level described
            // as "Retail", column 1 is headed "Retail" and shown.
            tempGroup = PriceLevelsAll.SingleOrDefault(x => x.LookupID == CurrentApplicationSettingContext.Products_Price1);

            if (tempGroup != null)
            {
                Sell1Header = tempGroup.Description;
                // An inactive match still sets the header, but it leaves the column hidden.
                Sell1Visible = tempGroup.IsActive;

            }

            tempGroup = PriceLevelsAll.SingleOrDefault(x => x.LookupID == CurrentApplicationSettingContext.Products_Price2);

            if (tempGroup != null)
            {
                Sell2Header = tempGroup.Description;
                Sell2Visible = tempGroup.IsActive;

            }

            tempGroup = PriceLevelsAll.SingleOrDefault(x => x.LookupID == CurrentApplicationSettingContext.Products_Price3);

            if (tempGroup != null)
            {
                Sell3Header = tempGroup.Description;
                Sell3Visible = tempGroup.IsActive;

            }

            tempGroup = PriceLevelsAll.SingleOrDefault(x => x.LookupID == CurrentApplicationSettingContext.Products_Price4);

            if (tempGroup != null)
            {
                Sell4Header = tempGroup.Description;
                Sell4Visible = tempGroup.IsActive;

            }

            tempGroup = PriceLevelsAll.SingleOrDefault(x => x.LookupID == CurrentApplicationSettingContext.Products_Price5);

            if (tempGroup != null)
            {
                Sell5Header = tempGroup.Description;
                Sell5Visible = tempGroup.IsActive;

            }

            tempGroup = PriceLevelsAll.SingleOrDefault(x => x.LookupID == CurrentApplicationSettingContext.Products_Price6);

            if (tempGroup != null)
            {
                Sell6Header = tempGroup.Description;
                Sell6Visible = tempGroup.IsActive;

            }

            tempGroup = PriceLevelsAll.SingleOrDefault(x => x.LookupID == CurrentApplicationSettingContext.Products_Price7);

            if (tempGroup != null)
            {
                Sell7Header = tempGroup.Description;
                Sell7Visible = tempGroup.IsActive;

            }

            tempGroup = PriceLevelsAll.SingleOrDefault(x => x.LookupID == CurrentApplicationSettingContext.Products_Price8);

            if (tempGroup != null)
            {
                Sell8Header = tempGroup.Description;
                Sell8Visible = tempGroup.IsActive;

            }

            #endregion
        }

        #endregion

        #region Private Helpers

        /// <summary>
        /// Builds the worker from two delegates. The first runs the paged search; the second takes
        /// its result, ends the busy state and refills the grid. All search inputs are read when
        /// the task runs, so the latest filter, page and inactive settings always apply.
        /// </summary>
        void SetUpBackgroundWorker()
        {
            try
            {
                bgWorker = new BackgroundTaskManager<List<DOProduct>, IList<DOProduct>>(
                    (args) =>
                    {
                        long outPagedCount;

                        // Active products are always included, and IncludeInactive adds inactive
                        // ones. The page size is fixed at 100 rows.
                        var res = CurrentClientHelper.ClientProducts.SearchProductsPaged(
                            includeActive: true,
                            includeNonActive: IncludeInactive,
                            searchText: CurrentFilterText,
                            pageIndex: PageIndex,
                            pageSize: 100,
                            totalCount: out outPagedCount,
                            productType: this.LookupGridType
                            );

                        // Set inside the work delegate, before ProductsPaged is refilled in the
                        // completion delegate.
                        ProductsPagedCount = outPagedCount;

                        return res;

                    },
                    (result) =>
                    {
                        // Cleared first, so that the LazyFetchProducts call below can queue a new
                        // run instead of just setting _fetchPending again.
                        IsBusy = false;
                        // Replaced in place rather than by assigning a new collection, so
                        // CollectionViewProducts keeps tracking the same instance.
                        ProductsPaged.Clear();
                        ProductsPaged.AddRange(result);
                        // However many reloads were requested during the run, only one follow-up
                        // fetch is issued, and it uses the settings in effect when it runs.
                        if (_fetchPending)
                        {
                            _fetchPending = false;
                            LazyFetchProducts();
                        }
                    });
            }
            catch (Exception ex)
            {
                ExceptionHelper.CheckExceptionType(ex, typeof(GlobalException));

                CurrentClientHelper.ClientAudit.LogException(ex, EventCategory.Error);

                // Shows ex.ToString(), which includes the stack trace, whereas the command
                // handlers show either ex.Message or fixed text.
                _messageBoxService.ShowError(ex.ToString());
            }

        }
        #endregion
    }
}
