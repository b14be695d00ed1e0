/*
 * Backs a closable, docked "Serial Number History" tab that pages through product stock serials
 * 100 at a time, filtered by a text, and shows the history of whichever serial is selected. The
 * constructor wires the commands, builds one background task and fetches the first page at once.
 * Search and page changes set PageIndex and rerun that task. Its completion runs on the dispatcher
 * captured at construction, refills SerialsPaged and selects the first row, and that selection
 * loads SerialDetails. The product commands only broadcast Mediator messages carrying the selected
 * serial's product code, and an incoming editing message turns edit and duplicate on or off.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows.Threading;
using Cinch;
using Infusion.BFProxy;
using Infusion.CommonUtilities;
using Infusion.CommonUtilities.Exceptions;
using Infusion.CommonUtilities.Helpers;
using Infusion.DataObjects.Helpers;
using Infusion.DataObjects.Products;

namespace Infusion.ViewModels
{
    public class SerialHistoryProductsViewModel : InfEditableValidatingViewModelBase
    {
        #region - Fields & Constants -

        /// <summary>
        /// One reusable fetch task, built once by SetUpBackgroundWorker and started by
        /// LazyFetchSerials for every first load, search and page change.
        /// </summary>
        BackgroundTaskManager<List<DOProductStockSerialResult>, IList<DOProductStockSerialResult>> bgWorker;
        /// <summary>
        /// Captured in the constructor, so it is the dispatcher of the thread that builds the view
        /// model; the fetch completion marshals onto it before touching the bound collections.
        /// </summary>
        Dispatcher _currentDispatcher;

        #endregion

        #region - Constructors -

        public SerialHistoryProductsViewModel()
        {

            DisplayName = "Serial Number History";
            IsFloat = false;
            IsCloseable = true;
            _currentDispatcher = Dispatcher.CurrentDispatcher;

            //Ignore using the Lambda reference to work around VS 2008 JIT compiler bug
            var editCmd = new Func<object, bool>(x => CanExecuteEditProductCommand);
            // Edit and Duplicate are enabled only while a serial is selected and no product edit
            // is in progress (see CanEditProduct).
            EditProductCommand = new SimpleCommand<object, object>(editCmd, x =>  ExecuteEditProductCommand());

            //Ignore using the Lambda reference to work around VS 2008 JIT compiler bug
            var viewCmd = new Func<object, bool>(x => CanExecuteViewProductCommand);
            ViewProductCommand = new SimpleCommand<object, object>(viewCmd, x => ExecuteViewProductCommand());

            //Ignore using the Lambda reference to work around VS 2008 JIT compiler bug
            var addCmd = new Func<object, bool>(x => CanExecuteAddProductCommand);
            AddProductCommand = new SimpleCommand<object, object>(addCmd, x => ExecuteAddProductCommand());

            //Ignore using the Lambda reference to work around VS 2008 JIT compiler bug
            var doubleClickCmd = new Func<object, bool>(x => CanExecuteDoubleClickCommand);
            DoubleClickCommand = new SimpleCommand<object, object>(doubleClickCmd, x => ExecuteDoubleClickCommand());

            //Ignore using the Lambda reference to work around VS 2008 JIT compiler bug
            var duplicateCmd = new Func<object, bool>(x => CanExecuteDuplicateProductCommand);
            DuplicateProductCommand = new SimpleCommand<object, object>(duplicateCmd, x => ExecuteDuplicateProductCommand());

            // The execute handler receives EventToCommandArgs and reads the new page number from
            // its CommandParameter.
            PageChangedCommand = new SimpleCommand<object, EventToCommandArgs>(x => CanExecutePageChangedCommand, ExecutePageChangedCommand);

            //Ignore using the Lambda reference to work around VS 2008 JIT compiler bug
            var searchCmd = new Func<object, bool>(x => CanExecuteSearchCommand);
            SearchCommand = new SimpleCommand<object, object>(searchCmd, x => ExecuteSearchCommand());

            // Order matters: bgWorker must exist before LazyFetchSerials calls RunBackgroundTask
            // on it, or the first fetch would throw a NullReferenceException.
            SetUpBackgroundWorker();
            LazyFetchSerials();
        }

        #endregion

        #region - Command Implementation -

        #region - AddProductCommand -

        bool CanExecuteAddProductCommand
        {
            get { return true; }
        }

        public SimpleCommand<object, object> AddProductCommand { get; private set; }

        void ExecuteAddProductCommand()
        {
            try
            {
                // Add has no selection to depend on, so it is always enabled; the message only
                // carries true, and opening the editor is left to whichever colleague handles it.
                Mediator.Instance.NotifyColleagues("Products.AddProductMessage", true);
            }
            catch (Exception ex)
            {
                ExceptionHelper.CheckExceptionType(ex, typeof(GlobalException));
                CurrentClientHelper.ClientAudit.LogException(ex, EventCategory.Exception);
                _messageBoxService.ShowError("There was a problem adding the Product." + Environment.NewLine + "Please check error log for more detail.");
            }
        }

        #endregion

        #region - EditProductCommand -

        bool CanExecuteEditProductCommand
        {
            get { return (SelectedSerial != null && CanEditProduct); }
        }

        public SimpleCommand<object, object> EditProductCommand { get; private set; }

        void ExecuteEditProductCommand()
        {
            try
            {
                // SelectedSerial is not null-checked here and relies on
                // CanExecuteEditProductCommand; a null selection or product reference falls into
                // the catch below and shows the error box.
                Mediator.Instance.NotifyColleagues("Products.EditProductMessage", SelectedSerial.ProductReferenceObject.ProductCode);
            }
            catch (Exception ex)
            {
                ExceptionHelper.CheckExceptionType(ex, typeof(GlobalException));
                CurrentClientHelper.ClientAudit.LogException(ex, EventCategory.Exception);
                _messageBoxService.ShowError("There was a problem editing the Product.");
            }
        }

        #endregion

        #region - ViewProductCommand -

        bool CanExecuteViewProductCommand
        {
            get { return SelectedSerial != null; }
        }

        public SimpleCommand<object, object> ViewProductCommand { get; private set; }

        void ExecuteViewProductCommand()
        {
            try
            {
                // Checked again because DoubleClickCommand, which is always enabled, calls this
                // command's Execute directly.
                if (SelectedSerial != null)
                    Mediator.Instance.NotifyColleagues("Products.ViewProductMessage", SelectedSerial.ProductReferenceObject.ProductCode);
            }
            catch (Exception ex)
            {
                ExceptionHelper.CheckExceptionType(ex, typeof(GlobalException));
                CurrentClientHelper.ClientAudit.LogException(ex, EventCategory.Exception);
                _messageBoxService.ShowError("There was a problem viewing the Product." + Environment.NewLine + "Please check error log for more detail.");
            }
        }

        #endregion

        #region - DuplicateProductCommand -

        bool CanExecuteDuplicateProductCommand
        {
            get { return (SelectedSerial != null && CanEditProduct); }
        }

        public SimpleCommand<object, object> DuplicateProductCommand { get; private set; }

        void ExecuteDuplicateProductCommand()
        {
            try
            {
                Mediator.Instance.NotifyColleagues("Products.DuplicateProductMessage", SelectedSerial.ProductReferenceObject.ProductCode);
            }
            catch (Exception ex)
            {
                ExceptionHelper.CheckExceptionType(ex, typeof(GlobalException));
                CurrentClientHelper.ClientAudit.LogException(ex, EventCategory.Exception);
                _messageBoxService.ShowError("There was a problem duplicating the Product." + Environment.NewLine + "Please check error log for more detail.");
            }
        }

        #endregion
        
        #region - DoubleClickCommand -

        bool CanExecuteDoubleClickCommand
        {
            get { return true; }
        }

        public SimpleCommand<object, object> DoubleClickCommand { get; private set; }

        void ExecuteDoubleClickCommand()
        {
            try
            {
                // In a normal grid a double-click opens the selected product read-only; in lookup
                // mode it instead asks for the lookup view to close, identifying this instance by
                // its hash code.
                if (!_isLookupGrid)
                    ViewProductCommand.Execute(true);
                else
                    Mediator.Instance.NotifyColleagues("Common.CloseEntityLookupViewMessage ", GetHashCode());                    
            }
            catch (Exception ex)
            {
                ExceptionHelper.CheckExceptionType(ex, typeof(GlobalException));
                CurrentClientHelper.ClientAudit.LogException(ex, EventCategory.Exception);
                _messageBoxService.ShowError(ex.Message);
            }
        }

        #endregion

        #region - PageChangedCommand -

        bool CanExecutePageChangedCommand
        {
            get { return true; }
        }

        public SimpleCommand<object, EventToCommandArgs> PageChangedCommand { get; private set; }

        void ExecutePageChangedCommand(EventToCommandArgs args)
        {
            try
            {
                // The pager supplies the page number as a boxed int; any other parameter type
                // throws InvalidCastException here and is reported by the catch. PageIndex is set
                // before the fetch, so if a fetch is already running the new index is kept but no
                // reload starts.
                PageIndex = (int)args.CommandParameter;
                LazyFetchSerials();

            }
            catch (Exception ex)
            {
                ExceptionHelper.CheckExceptionType(ex, typeof(GlobalException));
                _messageBoxService.ShowError(ex.Message);
                CurrentClientHelper.ClientAudit.LogException(ex, EventCategory.Exception);
            }
        }

        #endregion

        #region - SearchCommand -

        bool CanExecuteSearchCommand
        {
            get { return true; }
        }

        public SimpleCommand<object, object> SearchCommand { get; private set; }

        void ExecuteSearchCommand()
        {
            try
            {
                // A new filter restarts at the first page: on page 3 with new filter text,
                // PageIndex goes to 0 before the fetch runs.
                PageIndex = 0;
                LazyFetchSerials();
            }
            catch (Exception ex)
            {
                ExceptionHelper.CheckExceptionType(ex, typeof(GlobalException));
                _messageBoxService.ShowError(ex.Message);
                CurrentClientHelper.ClientAudit.LogException(ex, EventCategory.Exception);
            }
        }

        #endregion

        #endregion

        #region - Properties -

        #region - CanEditProduct -

        /// <summary>
        /// Each property keeps one static PropertyChangedEventArgs, created once and reused on
        /// every notification instead of being rebuilt per change.
        /// </summary>
        public static readonly PropertyChangedEventArgs _canEditProductEventArgs = ObservableHelper.CreateArgs<SerialHistoryProductsViewModel>(x => x.CanEditProduct);
        /// <summary>
        /// Starts true so editing is allowed until an editing message says otherwise.
        /// </summary>
        bool _canEditProduct = true;
        public bool CanEditProduct
        {
            get { return _canEditProduct; }
            set
            {
                if (_canEditProduct == value)
                    return;

                _canEditProduct = value;
                NotifyPropertyChanged(_canEditProductEventArgs);
            }
        }

        #endregion

        #region - SearchResults -

        public static readonly PropertyChangedEventArgs _serialsPagedEventArgs = InfObservableHelper.CreateArgs<SerialHistoryProductsViewModel>(x => x.SerialsPaged);
        /// <summary>
        /// Replaced in place by the fetch completion (Clear then AddRange), so a view bound to this
        /// instance keeps the same collection.
        /// </summary>
        AddRangeObservableCollection<DOProductStockSerialResult> _serialsPaged = new AddRangeObservableCollection<DOProductStockSerialResult>();

        public AddRangeObservableCollection<DOProductStockSerialResult> SerialsPaged
        {
            get { return _serialsPaged; }
            set
            {
                if (_serialsPaged == value)
                    return;

                _serialsPaged = value;
                NotifyPropertyChanged(_serialsPagedEventArgs);
            }
        }

        #endregion

        #region - SearchResultsCount -

        public static readonly PropertyChangedEventArgs _serialsPagedCountEventArgs = InfObservableHelper.CreateArgs<SerialHistoryProductsViewModel>(x => x.SerialsPagedCount);
        /// <summary>
        /// Set inside the fetch delegate from the search's out parameter, before the completion
        /// replaces the rows.
        /// </summary>
        long _serialsPagedCount;

        public long SerialsPagedCount
        {
            get { return _serialsPagedCount; }
            set
            {
                if (_serialsPagedCount == value)
                    return;

                _serialsPagedCount = value;
                NotifyPropertyChanged(_serialsPagedCountEventArgs);
            }
        }

        #endregion 

        #region - Page Index -

        public static readonly PropertyChangedEventArgs _pageIndexEventArgs = InfObservableHelper.CreateArgs<SerialHistoryProductsViewModel>(x => x.PageIndex);
        /// <summary>
        /// Sent unchanged to the search call together with the fixed page size of 100.
        /// </summary>
        int _pageIndex;

        public int PageIndex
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


        #endregion


        #region - SelectedSerial -

        public static readonly PropertyChangedEventArgs _selectedSerialEventArgs = ObservableHelper.CreateArgs<SerialHistoryProductsViewModel>(x => x.SelectedSerial);
        DOProductStockSerialResult _selectedSerial;

        public DOProductStockSerialResult SelectedSerial
        {
            get { return _selectedSerial; }
            set
            {
                // Selecting the row that is already selected returns here, so its history is not
                // reloaded.
                if (_selectedSerial == value)
                    return;

                _selectedSerial = value;

                // History is loaded synchronously, before the change notification below, so
                // listeners of SelectedSerial see SerialDetails already filled.
                if (_selectedSerial != null)
                    GetSerialHistoryDetails();
                else
                {
                    // A null selection, such as after a fetch that returned no rows, empties the
                    // detail grid instead of leaving the previous serial's history.
                    if (SerialDetails != null)
                        SerialDetails.Clear();
                }

                NotifyPropertyChanged(_selectedSerialEventArgs);
            }
        }

        #endregion

        #region - CurrentFilterText -

        public static readonly PropertyChangedEventArgs _currentFilterTextEventArgs = ObservableHelper.CreateArgs<SerialHistoryProductsViewModel>(x => x.CurrentFilterText);
        /// <summary>
        /// Passed as the filter of each search; the fetch reads it when it runs, so a search uses
        /// whatever text is current at that moment.
        /// </summary>
        string _currentFilterText;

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

        #endregion

        #region - IsLookupGrid -

        public static readonly PropertyChangedEventArgs _isLookupGridEventArgs = ObservableHelper.CreateArgs<SerialHistoryProductsViewModel>(x => x.IsLookupGrid);
        /// <summary>
        /// Read by ExecuteDoubleClickCommand to choose between viewing the product and closing the
        /// lookup view.
        /// </summary>
        bool _isLookupGrid;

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

        #endregion

        #region - IsBusy -

        public static readonly PropertyChangedEventArgs _isBusyEventArgs = InfObservableHelper.CreateArgs<SerialHistoryProductsViewModel>(x => x.IsBusy);
        /// <summary>
        /// Guard against overlapping fetches: set true at the start of the fetch delegate and
        /// cleared in the completion's finally block, so LazyFetchSerials skips requests until a
        /// fetch has finished.
        /// </summary>
        bool _isBusy;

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
        #endregion         

        #region - SerialDetails -

        public static readonly PropertyChangedEventArgs _serialDetailsEventArgs = InfObservableHelper.CreateArgs<SerialHistoryProductsViewModel>(x => x.SerialDetails);
        /// <summary>
        /// Holds the history of the selected serial only; GetSerialHistoryDetails and the
        /// SelectedSerial setter clear and refill it in place.
        /// </summary>
        AddRangeObservableCollection<DOProductSerialHistory> _serialDetails = new AddRangeObservableCollection<DOProductSerialHistory>();
        public AddRangeObservableCollection<DOProductSerialHistory> SerialDetails
        {
            get { return _serialDetails; }
            set
            {
                if (_serialDetails == value)
                    return;

                _serialDetails = value;
                NotifyPropertyChanged(_serialDetailsEventArgs);
            }
        }

        #endregion

        #region - IsSerialHistoryBusy -

        public static readonly PropertyChangedEventArgs _isSerialHistoryBusyEventArgs = InfObservableHelper.CreateArgs<SerialHistoryProductsViewModel>(x => x.IsSerialHistoryBusy);
        bool _isSerialHistoryBusy;

        public bool IsSerialHistoryBusy
        {
            get { return _isSerialHistoryBusy; }
            set
            {
                if (_isSerialHistoryBusy == value)
                    return;

                _isSerialHistoryBusy = value;
                NotifyPropertyChanged(_isSerialHistoryBusyEventArgs);
            }
        }
        #endregion 
 
        #region - SelectedSerialHistory -

        public static readonly PropertyChangedEventArgs _selectedSerialHistoryEventArgs = InfObservableHelper.CreateArgs<SerialHistoryProductsViewModel>(x => x.SelectedSerialHistory);
        /// <summary>
        /// Selection inside SerialDetails; setting it only raises the change notification.
        /// </summary>
        DOProductSerialHistory _selectedSerialHistory;

        public DOProductSerialHistory SelectedSerialHistory
        {
            get { return _selectedSerialHistory; }
            set
            {
                if (_selectedSerialHistory == value)
                    return;

                _selectedSerialHistory = value;
                NotifyPropertyChanged(_selectedSerialHistoryEventArgs);
            }
        }

        #endregion 

        #endregion

        #region - Mediator Message Sinks -

        /// <summary>
        /// When a product editor reports it is editing, CanEditProduct turns false and Edit and
        /// Duplicate are disabled; they return once editing ends (isEditing false).
        /// </summary>
        [MediatorMessageSink("Products.EditingMessage")]
        void EditingProductMessageSink(bool isEditing)
        {
            CanEditProduct = !isEditing;
        }

        #endregion

        #region - Methods -

        private void GetSerialHistoryDetails()
        {
            // Fetches on the calling thread, usually the UI thread through the SelectedSerial
            // setter, and asks for the whole date range from GlobalConstants.MinimumDate to
            // MaximumDate so no history entry is filtered out.
            var boSerialHistory = CurrentClientHelper.ClientProducts.GetProductSerialHistoryList(SelectedSerial.ProductStockSerialID, GlobalConstants.MinimumDate, GlobalConstants.MaximumDate);

            // Cleared before adding so the grid never mixes entries from the old serial and the
            // new one.
            SerialDetails.Clear();
            SerialDetails.AddRange(boSerialHistory);
        }

        #endregion 

        #region - BSW -

        void LazyFetchSerials()
        {
            // Returns without queuing anything if a fetch is running, so a second search or page
            // change while busy is dropped instead of queued.
            if (IsBusy)
                return;

            bgWorker.RunBackgroundTask();
        }

        void SetUpBackgroundWorker()
        {
            try
            {
                // The first delegate runs the search and returns its rows; the second receives
                // those rows and applies them to the UI.
                bgWorker = new BackgroundTaskManager<List<DOProductStockSerialResult>, IList<DOProductStockSerialResult>>(

                    args =>
                    {
                        // Busy is raised inside the fetch delegate, not in LazyFetchSerials, so it
                        // covers only the span in which the task is actually running.
                        IsBusy = true;

                        long count = 0;

                        // Searches one page of 100 serials for CurrentFilterText at PageIndex,
                        // with both boolean options passed as true; the page count comes back
                        // through count.
                        var result = CurrentClientHelper.ClientProducts.SearchProductSerialsPaged(true, true, CurrentFilterText, PageIndex, 100, out count);

                        SerialsPagedCount = count;

                        return result;

                    },

                    result =>
                    {
                        // Invoke is used so that the collections bound to the view are changed
                        // only on the dispatcher that created this view model.
                        _currentDispatcher.Invoke(new Action(() =>
                        {
                            try
                            {
                                // Clear and AddRange keep the same bound collection instance
                                // instead of assigning a new one.
                                SerialsPaged.Clear();
                                SerialsPaged.AddRange(result);
                                // Selecting the first row loads its history at once through the
                                // SelectedSerial setter; an empty page selects null and empties
                                // SerialDetails.
                                SelectedSerial = SerialsPaged.FirstOrDefault();
                            }
                            finally
                            {
                                // In finally so that an exception while filling the rows or
                                // loading history cannot leave IsBusy stuck at true and block
                                // every later fetch.
                                IsBusy = false;
                            }
                        }), DispatcherPriority.Normal, null);
                    }
                    );
            }
            catch (Exception ex)
            {
                // This try wraps only the construction of the task manager; the delegates run
                // later, outside this handler.
                ExceptionHelper.CheckExceptionType(ex, typeof(GlobalException));
                CurrentClientHelper.ClientAudit.LogException(ex, EventCategory.Exception);
                _messageBoxService.ShowError(ex.ToString());
            }
        }

        #endregion
    }
}
