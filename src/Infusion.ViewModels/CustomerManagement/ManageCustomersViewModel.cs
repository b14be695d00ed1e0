/*
 * Backs a paged, searchable customer grid and turns its toolbar and grid actions into mediator
 * messages that other view models handle. Loading goes through one path: LazyFetchCustomers marks
 * the model busy on the captured dispatcher, the IsBusy setter starts the background task, and
 * that task asks the customer client for one page of 100 rows for the current filter and page
 * index. The completion delegate swaps the rows into the bound collection, clears the busy flag
 * and replays a fetch that was requested while the first was running. Row actions read
 * SelectedCustomerResult and either forward its CustomerID or load the full customer before
 * sending it on.
 */
using System;
using System.Collections.Generic;
using Infusion.BFProxy;
using Infusion.CommonUtilities.Helpers;
using Infusion.DataObjects.Helpers;
using System.Windows.Data;
using Infusion.DataObjects;
using System.Windows.Threading;
using MEFedMVVM.ViewModelLocator;
using Cinch;
using System.Runtime.Serialization;
using System.ComponentModel;
using Infusion.CommonUtilities.Exceptions;
using Infusion.DataObjects.Customers;
using Infusion.CommonUtilities;

namespace Infusion.ViewModels
{
    [ExportViewModel("ManageCustomersViewModel ", true)]
    public class ManageCustomersViewModel : InfViewModelBase
    {
        /// <summary>
        /// Built once by SetUpBackgroundWorker; the first delegate fetches a page and its returned
        /// list is handed to the second delegate, which fills the grid. It must exist before IsBusy
        /// first becomes true, because the setter calls it.
        /// </summary>
        BackgroundTaskManager<List<DOCustomerResult>, List<DOCustomerResult>> bgWorker = null;
        /// <summary>
        /// Set when a fetch is asked for while one is running. Being a single bool, any number of
        /// such requests collapse into one extra fetch, which reads PageIndex and CurrentFilterText
        /// as they stand when it starts.
        /// </summary>
        private bool _fetchPending = false;
        /// <summary>
        /// Dispatcher of the thread that built this view model; LazyFetchCustomers queues the
        /// busy-flag change on it so the setter and the task start run on that thread.
        /// </summary>
        private Dispatcher _currentDispatcher;
       

        public ManageCustomersViewModel()
        {
            this.IsFloat = false;
            this.CanFloat = false;
            DisplayName = "Customers";
            // Captured here so that later fetches started from message sinks or commands still
            // switch IsBusy on the constructing thread.
            _currentDispatcher = Dispatcher.CurrentDispatcher;
            EditCustomerCommand = new SimpleCommand<object, object>(
                x => CanExecuteEditCustomerCommand,
                x => ExecuteEditCustomerCommand());
            ViewCustomerCommand = new SimpleCommand<object, object>(
              x => CanExecuteViewCustomerCommand,
              x => ExecuteViewCustomerCommand());

            AddCustomerCommand = new SimpleCommand<object, object>(
                x => CanExecuteAddCustomerCommand,
                x => ExecuteAddCustomerCommand());

            DoubleClickCommand = new SimpleCommand<object, object>(
                x => CanExecuteDoubleClickCommand,
                x => ExecuteDoubleClickCommand());

            DuplicateCustomerCommand = new SimpleCommand<object, object>(
                x => CanExecuteDuplicateCustomerCommand,
                x => ExecuteDuplicateCustomerCommand());
            
            PageChangedCommand = new SimpleCommand<object, EventToCommandArgs>(
               x => CanExecutePageChangedCommand,
               x => ExecutePageChangedCommand(x));

            SearchCommand = new SimpleCommand<object, object>(
                x => CanExecuteSearchCommand,
                x => ExecuteSearchCommand());

            EnterInvoiceSelectedCustomerCommand = new SimpleCommand<object, object>(
                x => CanExecuteEnterInvoiceSelectedCustomerCommand,
                x => ExecuteEnterInvoiceSelectedCustomerCommand());

            PrepareQuoteCommand = new SimpleCommand<object, object>(
                x => CanExecutePrepareQuoteCommand,
                x => ExecutePrepareQuoteCommand());

            CustomerReceivePaymentsCommand = new SimpleCommand<object, object>(
                x => CanExecuteCustomerReceivePaymentsCommand,
                x => ExecuteCustomerReceivePaymentsCommand());

            ProductHistorySelectedCustomerCommand = new SimpleCommand<object, object>(
               x => CanExecuteEnterProductHistorySelectedCustomerCommand,
               x => ExecuteEnterProductHistorySelectedCustomerCommand());

            // The worker is created before the first fetch is queued. The queued action sets
            // IsBusy, whose setter calls bgWorker, so reversing these two calls would leave that
            // call without a worker.
            SetUpBackgroundWorker();
            LazyFetchCustomers();
        }

        #region Commands

        #region CustomerReceivePaymentsCommand
        private bool CanExecuteCustomerReceivePaymentsCommand
        {
            get { return true; }
        }

        public SimpleCommand<object, object> CustomerReceivePaymentsCommand { get; private set; }

        /// <summary>
        /// Loads the full customer record for the selected row and sends it to whoever listens for
        /// the payments message. The CanExecute getter always returns true, so with no row
        /// selected, reading CustomerID throws and the catch block shows that exception's message.
        /// </summary>
        private void ExecuteCustomerReceivePaymentsCommand()
        {
            try
            {
                DOCustomer customer = CurrentClientHelper.ClientCustomers.GetCustomerByCustomerIDFull(SelectedCustomerResult.CustomerID);
                Mediator.Instance.NotifyColleagues<DOCustomer>("Customers.ManagePaymentsMessage", customer);
            }
            catch (Exception ex)
            {
                // The same catch sequence appears in every handler: the helper is handed the
                // exception and GlobalException's type, then the user sees a message and the
                // exception is written to the audit log under the Database category.
                ExceptionHelper.CheckExceptionType(ex, typeof(GlobalException));
                _messageBoxService.ShowError(ex.Message);
                CurrentClientHelper.ClientAudit.LogException(ex, EventCategory.Database);
            }
        }

        #endregion

        #region AddCustomerCommand
        private bool CanExecuteAddCustomerCommand
        {
            get { return true; }
        }

        public SimpleCommand<object, object> AddCustomerCommand { get; private set; }

        private void ExecuteAddCustomerCommand()
        {
            try
            {
                // Only announces the request; the payload true carries no customer, and the
                // listener decides how a new customer is created.
                Mediator.Instance.NotifyColleagues<bool>("Customers.AddCustomerMessage", true);
            }
            catch (Exception ex)
            {
                ExceptionHelper.CheckExceptionType(ex, typeof(GlobalException));
                CurrentClientHelper.ClientAudit.LogException(ex, EventCategory.Database);
                _messageBoxService.ShowError("There was a problem adding the Customer." + Environment.NewLine + "Please check error log for more detail.");
            }
        }

        #endregion

        #region EditCustomerCommand
        private bool CanExecuteEditCustomerCommand
        {
            // Needs both a selected row and CanEditCustomer, which the Customers.EditingMessage
            // sink clears while a customer is being edited, so the command stays disabled for the
            // length of that edit.
            get { return SelectedCustomerResult != null && CanEditCustomer; }
        }

        public SimpleCommand<object, object> EditCustomerCommand { get; private set; }

        private void ExecuteEditCustomerCommand()
        {
            try
            {             
                   // Only the ID is sent, so the receiver loads its own copy of the customer
                   // rather than working on the grid row.
                   Mediator.Instance.NotifyColleagues<int>("Customers.EditCustomerMessage", SelectedCustomerResult.CustomerID);           
            }
            catch (Exception ex)
            {
                ExceptionHelper.CheckExceptionType(ex, typeof(GlobalException));
                CurrentClientHelper.ClientAudit.LogException(ex, EventCategory.Database);
                _messageBoxService.ShowError("There was a problem editing the Customer.");
            }
        }
        #endregion

        #region ViewCustomerCommand
        private bool CanExecuteViewCustomerCommand
        {
            get { return SelectedCustomerResult != null; }
        }

        public SimpleCommand<object, object> ViewCustomerCommand { get; private set; }

        private void ExecuteViewCustomerCommand()
        {
            try
            {
                // Checked again because this method is also reached from
                // ExecuteDoubleClickCommand, whose CanExecute getter is always true.
                if(SelectedCustomerResult != null)
                {
                    Mediator.Instance.NotifyColleagues<int>("Customers.ViewCustomerMessage", SelectedCustomerResult.CustomerID);
                }
            }
            catch (Exception ex)
            {
               ExceptionHelper.CheckExceptionType(ex,typeof(GlobalException));
               CurrentClientHelper.ClientAudit.LogException(ex,EventCategory.Database);                  
               _messageBoxService.ShowError("There was a problem viewing the Product." + Environment.NewLine + "Please check error log for more detail.");
            }
        }

        #endregion

        #region DuplicateCustomerCommand
        private bool CanExecuteDuplicateCustomerCommand
        {
            // Uses the same guard as EditCustomerCommand: a selected row and no edit under way.
            get { return SelectedCustomerResult != null && CanEditCustomer; }
        }

        public SimpleCommand<object, object> DuplicateCustomerCommand { get; private set; }

        private void ExecuteDuplicateCustomerCommand()
        {
            try
            {
                throw new NotSupportedException("Duplicate Customer not yet implemented");
            }
            catch (Exception ex)
            {
                ExceptionHelper.CheckExceptionType(ex, typeof(GlobalException));
                CurrentClientHelper.ClientAudit.LogException(ex, EventCategory.Database);
                _messageBoxService.ShowError("There was a problem duplicating the Customer." + Environment.NewLine + "Please check error log for more detail.");
            }
        }

        #endregion

        #region DoubleClickCommand
        private bool CanExecuteDoubleClickCommand
        {
            get { return true; }
        }

        public SimpleCommand<object, object> DoubleClickCommand { get; private set; }

        private void ExecuteDoubleClickCommand()
        {
            try
            {
                // In a normal grid a double-click opens the selected customer. In lookup mode it
                // instead asks the hosting lookup view to close, passing this instance's hash code
                // as the payload; the selection is left in SelectedCustomerResult for the caller
                // to read.
                if (!_isLookupGrid)
                {
                    // Goes through the command object, so the view path and its null check on the
                    // selection match a toolbar View click.
                    ViewCustomerCommand.Execute(true);
                }
                else
                {                  
                    Mediator.Instance.NotifyColleagues<int>("Common.CloseEntityLookupViewMessage ", this.GetHashCode());
                }
            }
            catch (Exception ex)
            {   
                ExceptionHelper.CheckExceptionType(ex,typeof(GlobalException));
                CurrentClientHelper.ClientAudit.LogException(ex,EventCategory.Database);
                _messageBoxService.ShowError(ex.Message);
            }
        }

        #endregion

        #region OverrideOnPageChangedCommand
        private bool CanExecutePageChangedCommand
        {
            get { return true; }
        }

        public SimpleCommand<object, EventToCommandArgs> PageChangedCommand { get; private set; }

        private void ExecutePageChangedCommand(EventToCommandArgs args)
        {
            try
            {

                // The page index comes from the event's CommandParameter and must be a boxed int;
                // any other type makes the cast throw, and the catch block shows the error and
                // leaves the old page on screen. A value of 2, for example, makes the next fetch
                // ask the server for the third page of 100 rows.
                PageIndex = (int)args.CommandParameter;
                LazyFetchCustomers();

            }
            catch (Exception ex)
            {
               ExceptionHelper.CheckExceptionType(ex,typeof(GlobalException));
                _messageBoxService.ShowError(ex.Message);
                CurrentClientHelper.ClientAudit.LogException(ex,EventCategory.Database);
            }
        }

        #endregion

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
                // A new search always starts again on the first page; otherwise a filter that
                // matches fewer rows could ask for a page index past the end of its results.
                this.PageIndex = 0; 
                LazyFetchCustomers();               
            }
            catch (Exception ex)
            {           
                ExceptionHelper.CheckExceptionType(ex,typeof(GlobalException));
                _messageBoxService.ShowError(ex.Message);
                CurrentClientHelper.ClientAudit.LogException(ex,EventCategory.Database);
            }
        }

        #endregion

        #region EnterInvoiceSelectedCustomerCommand
        private bool CanExecuteEnterInvoiceSelectedCustomerCommand
        {
            get { return true; }
        }

        public SimpleCommand<object, object> EnterInvoiceSelectedCustomerCommand { get; private set; }

        private void ExecuteEnterInvoiceSelectedCustomerCommand()
        {
            try
            {
                // Loads the full record first, because the pending-invoices listener receives a
                // DOCustomer rather than the lighter grid row or its ID. As in the other commands
                // with an always-true CanExecute, no selection makes this line throw into the
                // catch block.
                DOCustomer customer = CurrentClientHelper.ClientCustomers.GetCustomerByCustomerIDFull(SelectedCustomerResult.CustomerID);
                Mediator.Instance.NotifyColleagues<DOCustomer>("Customers.PendingInvoicesMessage", customer);
            }
            catch (Exception ex)
            {           
                ExceptionHelper.CheckExceptionType(ex,typeof(GlobalException));
                _messageBoxService.ShowError(ex.Message);
                CurrentClientHelper.ClientAudit.LogException(ex,EventCategory.Database);
            }
        }

        #endregion

        #region PrepareQuoteCommand
        private bool CanExecutePrepareQuoteCommand
        {
            get { return true; }
        }

        public SimpleCommand<object, object> PrepareQuoteCommand { get; private set; }

        private void ExecutePrepareQuoteCommand()
        {
            try
            {
                // Same pattern as the invoices command, but the full customer goes to the
                // pending-quotes listener.
                DOCustomer customer = CurrentClientHelper.ClientCustomers.GetCustomerByCustomerIDFull(SelectedCustomerResult.CustomerID);
                Mediator.Instance.NotifyColleagues<DOCustomer>("Customers.PendingQuotesCustomerMessage", customer);
            }
            catch (Exception ex)
            {       
                ExceptionHelper.CheckExceptionType(ex,typeof(GlobalException));                
                _messageBoxService.ShowError(ex.Message);
                CurrentClientHelper.ClientAudit.LogException(ex,EventCategory.Database);
            }
        }

        #endregion

        #region ProductHistorySelectedCustomerCommand
        private bool CanExecuteEnterProductHistorySelectedCustomerCommand
        {
            get { return true; }
        }

        public SimpleCommand<object, object> ProductHistorySelectedCustomerCommand { get; private set; }

        private void ExecuteEnterProductHistorySelectedCustomerCommand()
        {
            try
            {
                // Same pattern again; the product-history listener gets the full customer record.
                DOCustomer customer = CurrentClientHelper.ClientCustomers.GetCustomerByCustomerIDFull(SelectedCustomerResult.CustomerID);
                Mediator.Instance.NotifyColleagues<DOCustomer>("Customers.ProductHistoryMessage", customer);
            }
            catch (Exception ex)
            {                      
                ExceptionHelper.CheckExceptionType(ex,typeof(GlobalException));
                _messageBoxService.ShowError(ex.Message);
                CurrentClientHelper.ClientAudit.LogException(ex,EventCategory.Database);
            }
        }

        #endregion

        #endregion

        #region Bindable Props

        /// <summary>
        /// Drives the loading cycle as well as any busy indicator bound to it. Only a change from
        /// false to true starts the background task, so a repeated true is ignored by the equality
        /// check and at most one fetch runs at a time.
        /// </summary>
        [DataMember]
        public virtual bool IsBusy
        {
            get { return _isBusy; }
            set
            {
                if (_isBusy == value) return;
                _isBusy = value;
                NotifyPropertyChanged(_isBusyEventArgs);

                if (_isBusy)
                    bgWorker.RunBackgroundTask();
            }
        }
        /// <summary>
        /// Each property keeps one static, cached PropertyChangedEventArgs built from a lambda
        /// naming the property; every notification reuses it, so no new args object is made per
        /// change.
        /// </summary>
        public static readonly PropertyChangedEventArgs _isBusyEventArgs = InfObservableHelper.CreateArgs<ManageCustomersViewModel>(p => p.IsBusy);
        private bool _isBusy = false;

        [DataMember]
        public virtual long CustomersPagedCount
        {
            get { return _customersPagedCount; }
            set
            {
                if (_customersPagedCount == value) return;
                _customersPagedCount = value;
                NotifyPropertyChanged(_customersPagedCountEventArgs);
            }
        }
        public static readonly PropertyChangedEventArgs _customersPagedCountEventArgs = InfObservableHelper.CreateArgs<ManageCustomersViewModel>(p => p.CustomersPagedCount);
        private long _customersPagedCount;

        [DataMember]
        public virtual AddRangeObservableCollection<DOCustomerResult> CustomersPaged
        {
            get { return _customersPaged; }
            set
            {
                if (_customersPaged == value) return;
                _customersPaged = value;
                NotifyPropertyChanged(_customersPagedEventArgs);
            }
        }
        public static readonly PropertyChangedEventArgs _customersPagedEventArgs = InfObservableHelper.CreateArgs<ManageCustomersViewModel>(p => p.CustomersPaged);
        private AddRangeObservableCollection<DOCustomerResult> _customersPaged = new AddRangeObservableCollection<DOCustomerResult>();

        [DataMember]
        public virtual string CurrentFilterText
        {
            get { return _currentFilterText; }
            set
            {
                if (_currentFilterText == value) return;
                _currentFilterText = value;
                NotifyPropertyChanged(_currentFilterTextEventArgs);
            }
        }
        public static readonly PropertyChangedEventArgs _currentFilterTextEventArgs = InfObservableHelper.CreateArgs<ManageCustomersViewModel>(p => p.CurrentFilterText);
        private string _currentFilterText;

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
        public static readonly PropertyChangedEventArgs _pageIndexEventArgs = InfObservableHelper.CreateArgs<ManageCustomersViewModel>(p => p.PageIndex);
        private int _pageIndex;

        [DataMember]
        public virtual bool CanEditCustomer
        {
            get { return _canEditCustomer; }
            set
            {
                if (_canEditCustomer == value) return;
                _canEditCustomer = value;
                NotifyPropertyChanged(_canEditCustomerEventArgs);
            }
        }
        public static readonly PropertyChangedEventArgs _canEditCustomerEventArgs = InfObservableHelper.CreateArgs<ManageCustomersViewModel>(p => p.CanEditCustomer);
        private bool _canEditCustomer = true;

        [DataMember]
        public virtual DOCustomerBase SelectedCustomerResult
        {
            get { return _selectedCustomerResult; }
            set
            {
                if (_selectedCustomerResult == value) return;
                _selectedCustomerResult = value;
                NotifyPropertyChanged(_selectedCustomerResultEventArgs);
            }
        }
      
        public static readonly PropertyChangedEventArgs _selectedCustomerResultEventArgs = InfObservableHelper.CreateArgs<ManageCustomersViewModel>(p => p.SelectedCustomerResult);
        private DOCustomerBase _selectedCustomerResult;

        [DataMember]
        public virtual bool IsLookupGrid
        {
            get { return _isLookupGrid; }
            set
            {
                if (_isLookupGrid == value) return;
                _isLookupGrid = value;
                NotifyPropertyChanged(_isLookupGridEventArgs);
            }
        }
        public static readonly PropertyChangedEventArgs _isLookupGridEventArgs = InfObservableHelper.CreateArgs<ManageCustomersViewModel>(p => p.IsLookupGrid);
        private bool _isLookupGrid;


        [DataMember]
        public virtual string GridName
        {
            // Worked from IsLookupGrid on each read: true gives "grid-lookup", false gives
            // "grid-large".
            get
            {
                return IsLookupGrid ? "grid-lookup" : "grid-large";
            }
            set
            {
                if (_gridName == value) return;
                _gridName = value;
                NotifyPropertyChanged(_gridNameEventArgs);
            }
        }
        public static readonly PropertyChangedEventArgs _gridNameEventArgs = InfObservableHelper.CreateArgs<ManageCustomersViewModel>(p => p.GridName);
        private string _gridName;

        #region Views

        public ICollectionView CollectionViewCustomers
        {
            // Made on first read from the default view of the current collection instance. Because
            // the fetch refills that same instance, the view follows each new page without being
            // created again.
            get
            {
                if (_collectionViewCustomers == null)
                {
                    CollectionViewCustomers = CollectionViewSource.GetDefaultView(_customersPaged);
                }
                return _collectionViewCustomers;
            }
            set
            {
                if (_collectionViewCustomers == value)
                {
                    return;
                }
                _collectionViewCustomers = value;
                NotifyPropertyChanged(_collectionViewCustomersEventArgs);
            }
        }
        public static readonly PropertyChangedEventArgs _collectionViewCustomersEventArgs = ObservableHelper.CreateArgs<ManageCustomersViewModel>(p => p.CollectionViewCustomers);
        private ICollectionView _collectionViewCustomers;

        public IList<DOCustomField> CustomFieldSource
        {
            // Loaded from the custom-field client on first read only, as the displayable fields
            // for the Customer entity, and cached from then on. This lazy load raises no change
            // notification; only the setter does.
            get
            {
                if (_customFieldSource == null)
                    _customFieldSource = CurrentClientHelper.ClientCustomField.GetCustomFieldsDisplayable(InfusionEntity.Customer);
                return _customFieldSource;
            }
            set
            {
                if (_customFieldSource == value) return;
                _customFieldSource = value;
                NotifyPropertyChanged(_customFieldSourceEventArgs);
            }
        }

        public static readonly PropertyChangedEventArgs _customFieldSourceEventArgs = ObservableHelper.CreateArgs<ManageCustomersViewModel>(p => p.CustomFieldSource);
        private IList<DOCustomField> _customFieldSource;
        #endregion

       
        #endregion

        #region Data Methods

        /// <summary>
        /// Deferred, coalescing start of a page load. While a fetch is running it only records that
        /// another is wanted; otherwise it queues IsBusy = true at ContextIdle priority, so the
        /// load waits until the dispatcher has finished its pending input and layout work. If two
        /// calls come in before the queued action runs, both are queued, but the second finds
        /// IsBusy already true and does nothing.
        /// </summary>
        private void LazyFetchCustomers()
        {
            if (IsBusy)
            {
                _fetchPending = true;
                return;
            }

            // Re-captures the dispatcher if the field is ever null, so BeginInvoke below always
            // has a target.
            if (_currentDispatcher == null)
            {
                _currentDispatcher = Dispatcher.CurrentDispatcher;
            }

            _currentDispatcher.BeginInvoke(new Action(() =>
                {
                    IsBusy = true;
                }),
                DispatcherPriority.ContextIdle, null);
        }

        private void SetUpBackgroundWorker()
        {
            try
            {
                bgWorker = new BackgroundTaskManager<List<DOCustomerResult>, List<DOCustomerResult>>(
                       args =>
                       {
                           long totalRowCount = 0;
                           // Runs outside the UI code path and reads CurrentFilterText and
                           // PageIndex at the moment it starts, so changes made while it runs are
                           // only picked up by the pending refetch. The third-to-last argument
                           // fixes the page size at 100.
                           var customers = CurrentClientHelper.ClientCustomers.GetCustomersPaged(
                               true,
                               true,
                               CurrentFilterText,
                               PageIndex,
                               100,
                               out totalRowCount);
                           // Set from inside the fetch delegate, before the rows themselves are
                           // returned, so the total can change just ahead of the grid contents.
                           CustomersPagedCount = totalRowCount;
                           return customers;
                       },
                       result =>
                       {
                           CustomersPaged.Clear(); //clear this otherwise our ObservableCollection will keep adding and we will have massive list
                           CustomersPaged.AddRange(result);
                           // Busy is cleared before the pending check. LazyFetchCustomers returns
                           // early while IsBusy is true, so in the other order the replayed fetch
                           // would only set the flag again and never run.
                           IsBusy = false;
                           // Example: the user pages twice while a load runs; both calls set the
                           // flag, and one more load runs here with the last PageIndex.
                           if (_fetchPending)
                           {
                               _fetchPending = false;
                               LazyFetchCustomers();
                           }
                       }
                   );
            }
            catch (Exception ex)
            {              
                // Only the construction of the manager is inside this try. Errors thrown later by
                // the fetch delegate are not caught here.
                ExceptionHelper.CheckExceptionType(ex,typeof(GlobalException));
                CurrentClientHelper.ClientAudit.LogException(ex,EventCategory.Database);
                _messageBoxService.ShowError(ex.ToString());
            }
        }

        #endregion

        #region COMM
        #region Listening messages

        [MediatorMessageSink("Customers.EditingMessage")]
        private void EditingProductMessageSink(bool isEditing)
        {
            // While any customer is being edited, Edit and Duplicate are turned off; a false
            // message turns them back on.
            CanEditCustomer = (!isEditing);
        }

        [MediatorMessageSink("Customers.RefreshCustomersGridMessage ")]
        private void RefreshCustomersGridMessage(bool dummy)
        {
            // The bool payload is ignored; the current page is loaded again with the current
            // filter and page index.
            LazyFetchCustomers();
        }

        #endregion
        #endregion

    }
}
