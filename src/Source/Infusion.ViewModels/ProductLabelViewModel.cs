/*
 * Drives a product-label screen: it loads products that match the current label report's
 * parameters, lets the user decide how many labels each product should get, saves those quantities
 * and hands printing or preview to a report parameter view model. Loading runs through a
 * background task that is built on the first read of ReportParameterVM and fills EntityResults and
 * the Products view over it. The quantity commands write LabelQuantityToAdd on every product not
 * on hold and refresh the view. Scheduling adds those amounts into LabelQuantity.Quantity, saves
 * in pages and reloads. Print and preview schedule silently first, and a "Report.Processed"
 * message can then zero the quantities and save again.
 */
using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Windows.Data;
using MEFedMVVM.ViewModelLocator;
using Cinch;
using Infusion.BFProxy;
using Infusion.CommonUtilities;
using Infusion.CommonUtilities.Exceptions;
using Infusion.CommonUtilities.Helpers;
using Infusion.DataObjects.Helpers;
using Infusion.DataObjects.Products;
using Infusion.DataObjects.Reporting;
using Infusion.ViewModels.Helpers;
using Infusion.DataObjects;
using System.Windows.Threading;


namespace Infusion.ViewModels
{
    /// <summary>
    /// Registers the view model with the MEFedMVVM locator under this name so a view can ask for it
    /// by that name.
    /// </summary>
    [ExportViewModel("ProductLabelViewModel", true)]
    public class ProductLabelViewModel : InfViewModelBase
    {
        #region Data

        /// <summary>
        /// Stays null until ReportParameterVM is read for the first time, because
        /// SetUpBackgroundWorker is called only from that getter; loading products needs that read
        /// to happen first.
        /// </summary>
        BackgroundTaskManager<ObservableCollection<Infusion.DataObjects.Products.DOProduct>, ObservableCollection<Infusion.DataObjects.Products.DOProduct>> bgWorker;
        ReportParameterViewModel _reportParameterVM;
        /// <summary>
        /// Each bindable property has a cached PropertyChangedEventArgs built from a lambda, so
        /// every notification for that property reuses one instance and the name cannot drift from
        /// the property.
        /// </summary>
        public static readonly PropertyChangedEventArgs _reportParameterVMEventArgs = ObservableHelper.CreateArgs<ProductLabelViewModel>(x => x.ReportParameterVM);
        DOReport _selectedReport;
        public static readonly PropertyChangedEventArgs _selectedReportEventArgs = ObservableHelper.CreateArgs<ProductLabelViewModel>(x => x.SelectedReport);
        ObservableCollectionWrapper<DOParameterSet> _parameterSets;
        public static readonly PropertyChangedEventArgs _parameterSetsEventArgs = ObservableHelper.CreateArgs<ProductLabelViewModel>(x => x.ParameterSets);
        DOParameterSet _selectedSet;
        public static readonly PropertyChangedEventArgs _selectedSetEventArgs = ObservableHelper.CreateArgs<ProductLabelViewModel>(x => x.SelectedSet);
        ObservableCollection<DOProduct> _entityResults;
        public static readonly PropertyChangedEventArgs _entityResultsEventArgs = ObservableHelper.CreateArgs<ProductLabelViewModel>(x => x.EntityResults);
        ICollectionView _products;
        public static readonly PropertyChangedEventArgs _productsEventArgs = ObservableHelper.CreateArgs<ProductLabelViewModel>(x => x.Products);
        /// <summary>
        /// Starts at 1. The set-quantity command takes its value from its command parameter, not
        /// from this field.
        /// </summary>
        int _fixedQuantity = 1;
        public static readonly PropertyChangedEventArgs _fixedQuantityEventArgs = ObservableHelper.CreateArgs<ProductLabelViewModel>(x => x.FixedQuantity);
        ObservableCollection<DOProductLocation> _locations;
        public static readonly PropertyChangedEventArgs _locationsEventArgs = InfObservableHelper.CreateArgs<ProductLabelViewModel>(x => x.Locations);
        DOProductLocation _selectedOnHandLocation;
        public static readonly PropertyChangedEventArgs _selectedOnHandLocationEventArgs = InfObservableHelper.CreateArgs<ProductLabelViewModel>(x => x.SelectedOnHandLocation);
        DOProductLocation _selectedShelfLocation;
        public static readonly PropertyChangedEventArgs _selectedShelfLocationEventArgs = InfObservableHelper.CreateArgs<ProductLabelViewModel>(x => x.SelectedShelfLocation);
        static PropertyChangedEventArgs bgWorkerChangeArgs = ObservableHelper.CreateArgs<ProductLabelViewModel>(x => x.BgWorker);

        bool _isBusy;
        public static readonly PropertyChangedEventArgs _isBusyEventArgs = ObservableHelper.CreateArgs<ProductLabelViewModel>(x => x.IsBusy);

        string _currentFilterText;
        public static readonly PropertyChangedEventArgs _currentFilterTextEventArgs = ObservableHelper.CreateArgs<ProductLabelViewModel>(x => x.CurrentFilterText);

        #endregion

        #region Constructor

        /// <summary>
        /// Wires each command to its CanExecute property and Execute method. The CanExecute lambdas
        /// read their properties on every query, so those answers follow EntityResults and the
        /// selected locations as they change.
        /// </summary>
        public ProductLabelViewModel()
        {

            GC.Collect();



            #region SetQuantity

            //Call our method when the command is invoked.
            SetQuantityCommand = new SimpleCommand<object, object>(
                x => CanExecuteSetQuantityCommand,
                ExecuteSetQuantityCommand);

            #endregion

            #region LoadEntities

            //Call our method when the command is invoked.
            LoadEntitiesCommand = new SimpleCommand<object, object>(
                x => CanExecuteLoadEntitiesCommand,
                x => ExecuteLoadEntitiesCommand());

            #endregion

            #region ScheduleLabels

            //Call our method when the command is invoked.
            ScheduleLabelsCommand = new SimpleCommand<object, object>(
                x => CanExecuteScheduleLabelsCommand,
                ExecuteScheduleLabelsCommand);

            #endregion

            #region PreviewLabels

            //Call our method when the command is invoked.
            PreviewLabelsCommand = new SimpleCommand<object, object>(
                x => CanExecutePreviewLabelsCommand,
                x => ExecutePreviewLabelsCommand());

            #endregion

            #region PrintLabels

            //Call our method when the command is invoked.
            PrintLabelsCommand = new SimpleCommand<object, object>(
                x => CanExecutePrintLabelsCommand,
                x => ExecutePrintLabelsCommand());

            #endregion

            #region SetShelfLabel

            //Call our method when the command is invoked.
            SetShelfLabelCommand = new SimpleCommand<object, object>(
                x => CanExecuteSetShelfLabelCommand,
                x => ExecuteSetShelfLabelCommand());

            #endregion

            #region SetOnHand

            //Call our method when the command is invoked.
            SetOnHandCommand = new SimpleCommand<object, object>(
                x => CanExecuteSetOnHandCommand,
                x => ExecuteSetOnHandCommand());

            #endregion

        }

        #endregion

        #region Commands

        #region SetQuantityCommand

        private bool CanExecuteSetQuantityCommand
        {
            get { return true; }
        }

        public SimpleCommand<object, object> SetQuantityCommand { get; private set; }

        /// <summary>
        /// The parameter may be any value Convert.ToInt32 accepts, for example the string "3". Zero
        /// and non-zero are handled differently: zero overwrites the saved quantity at once, while
        /// any other value only stages an amount to add when labels are scheduled.
        /// </summary>
        private void ExecuteSetQuantityCommand(object quantity)
        {
            try
            {

                //Prompt user for confirmation...
                if (_messageBoxService.ShowYesNo(String.Format("This will update the quantity for all displayed Products.{0}Are you sure?", Environment.NewLine), CustomDialogIcons.Question) != CustomDialogResults.Yes)
                {
                    return;
                }


                if (Convert.ToInt32(quantity) == 0)
                {
                    // Zero goes through SetQuantity, which sets LabelQuantity.Quantity itself to 0
                    // on products not on hold and leaves LabelQuantityToAdd as it was.
                    SetQuantity(0);
                }
                else
                {
                    // For example, a parameter of 3 sets LabelQuantityToAdd to 3 on each product
                    // not on hold; a product whose saved quantity is 2 will then hold 5 once the
                    // labels are scheduled.
                    foreach (DOProduct product in EntityResults)
                    {
                        if (!product.LabelQuantity.OnHold)
                        {
                            product.LabelQuantityToAdd = Convert.ToInt32(quantity);
                        }
                    }

                    // The products are edited in place, so the view is refreshed to make the grid
                    // show the new values.
                    Products.Refresh();
                }


            }
            catch (Exception ex)
            {
                // Same handling as the other commands: check the exception type, log it to the
                // client audit, then show its message.
                ExceptionHelper.CheckExceptionType(ex, typeof(GlobalException));
                CurrentClientHelper.ClientAudit.LogException(ex, EventCategory.Error);
                _messageBoxService.ShowError(ex.Message);
            }
        }

        #endregion

        #region LoadEntitiesCommand

        private bool CanExecuteLoadEntitiesCommand
        {
            get { return true; }
        }

        /// <summary>
        /// Gets the command to execute to load the product labels.
        /// </summary>
        public SimpleCommand<object, object> LoadEntitiesCommand { get; private set; }

        /// <summary>
        /// Loads the product labels.
        /// </summary>
        private void ExecuteLoadEntitiesCommand()
        {
            try
            {
                // Loading is asynchronous: this only starts the background task, and results
                // arrive later through the completion callback in SetUpBackgroundWorker.
                LazyFetchProducts();
            }
            catch (Exception ex)
            {
                ExceptionHelper.CheckExceptionType(ex, typeof(GlobalException));
                CurrentClientHelper.ClientAudit.LogException(ex, EventCategory.Error);
                _messageBoxService.ShowError(ex.Message);
            }
        }

        #endregion

        #region ScheduleLabelsCommand

        private bool CanExecuteScheduleLabelsCommand
        {
            // Schedule, print and preview are offered only once a load has produced at least one
            // product.
            get { return EntityResults != null && EntityResults.Count > 0; }
        }

        public SimpleCommand<object, object> ScheduleLabelsCommand { get; private set; }

        /// <summary>
        /// Set only after every page has been saved; ExecutePrintLabelsCommand reads it because
        /// this method catches its own exceptions and so cannot signal failure by throwing.
        /// </summary>
        private bool _labelsSaved;
        /// <summary>
        /// The silent argument controls the confirmation only: it is shown when silent is non-null
        /// and its text parses to false, so Execute(false) shows it, while true or null do not. A
        /// value whose text is not "true" or "false" makes bool.Parse throw after the save, and the
        /// error box is shown in place of the confirmation.
        /// </summary>
        private void ExecuteScheduleLabelsCommand(object silent)
        {
            try
            {
                // Cleared first so that a failed save leaves it false for the print path.
                _labelsSaved = false;

                using (WaitCursor cursor = new WaitCursor())
                {
                    foreach (DOProduct product in EntityResults)
                    {
                        if (!product.LabelQuantity.OnHold)
                        {
                            // Staged amounts are added to the saved quantity, not written over it;
                            // products on hold keep their quantity unchanged.
                            product.LabelQuantity.Quantity += product.LabelQuantityToAdd;
                        }
                    }

                    // Saving in slices keeps each service call to at most 1000 products. For
                    // example, 2500 products give offsets 0, 1000 and 2000, and calls with 1000,
                    // 1000 and 500 items.
                    int pageSize = 1000;

                    for (int i = 0; i < EntityResults.Count; i += pageSize)
                    {
                        CurrentClientHelper.ClientProducts.SaveProductLabels(EntityResults
                                                                                .Skip(i)
                                                                                .Take(pageSize).ToList());
                    }

                    _labelsSaved = true;
                    // Starts a fresh fetch so the grid shows the quantities as saved; the argument
                    // is ignored by the command's lambda, and nothing starts if a load is already
                    // marked busy.
                    LoadEntitiesCommand.Execute(true);
                }

                if (silent != null && !bool.Parse(silent.ToString()))
                {
                    _messageBoxService.ShowInformation("Labels have been saved.");
                }
            }
            catch (Exception ex)
            {
                ExceptionHelper.CheckExceptionType(ex, typeof(GlobalException));
                CurrentClientHelper.ClientAudit.LogException(ex, EventCategory.Error);
                _messageBoxService.ShowError(String.Format("There was a problem scheduling labels.{0}{1}", Environment.NewLine, ex.Message));
            }

        }


        #endregion

        #region PrintLabelsCommand

        private bool CanExecutePrintLabelsCommand
        {
            get { return EntityResults != null && EntityResults.Count > 0; }
        }

        public SimpleCommand<object, object> PrintLabelsCommand { get; private set; }

        private void ExecutePrintLabelsCommand()
        {
            try
            {
                // Saves the staged quantities silently before printing, so the report reads
                // up-to-date label counts.
                ExecuteScheduleLabelsCommand(true);

                // Printing goes ahead only if every page of the save completed.
                if (_labelsSaved)
                    ReportParameterVM.PrintCommand.Execute(true);
            }
            catch (Exception ex)
            {
                ExceptionHelper.CheckExceptionType(ex, typeof(GlobalException));
                _messageBoxService.ShowError(ex.Message);
                CurrentClientHelper.ClientAudit.LogException(ex, EventCategory.Error);
            }

        }


        #endregion

        #region PreviewLabelsCommand

        private bool CanExecutePreviewLabelsCommand
        {
            get { return EntityResults != null && EntityResults.Count > 0; }
        }

        public SimpleCommand<object, object> PreviewLabelsCommand { get; private set; }

        private void ExecutePreviewLabelsCommand()
        {
            try
            {
                // Saves silently first so the preview reflects the staged quantities.
                ExecuteScheduleLabelsCommand(true);

                // Unlike printing, the preview is requested whether or not the save set
                // _labelsSaved.
                ReportParameterVM.PreviewReportCommand.Execute(true);
            }
            catch (Exception ex)
            {
                ExceptionHelper.CheckExceptionType(ex, typeof(GlobalException));
                _messageBoxService.ShowError(ex.Message);
                CurrentClientHelper.ClientAudit.LogException(ex, EventCategory.Error);
            }

        }


        #endregion

        #region SetOnHandCommand

        private bool CanExecuteSetOnHandCommand
        {
            // Needs a chosen location; Locations preselects the all-locations entry on first load,
            // so this is normally true once the list has been read.
            get { return SelectedOnHandLocation != null; }
        }

        public SimpleCommand<object, object> SetOnHandCommand { get; private set; }

        /// <summary>
        /// Stages one label per unit of stock for each product not on hold, either at the chosen
        /// location or across all stock. Products with no stock there keep whatever
        /// LabelQuantityToAdd they had before.
        /// </summary>
        private void ExecuteSetOnHandCommand()
        {
            try
            {
                //Prompt user for confirmation...
                if (_messageBoxService.ShowYesNo("Are you sure?", CustomDialogIcons.Question) != CustomDialogResults.Yes)
                {
                    return;
                }

                // A zero ID takes the branch marked All Locations, which reads the product's
                // overall InStockQuantity; any other ID looks up the balance row for that
                // location.
                if (SelectedOnHandLocation.ProductLocationID != 0)
                {

                    foreach (DOProduct product in EntityResults)
                    {
                        // Balances are fetched one product at a time only when missing, and stored
                        // on the product, so a later run of this command or the shelf-label
                        // command reuses them.
                        if ( product.Balances == null || product.Balances.Count == 0)
                        {
                            product.Balances = CurrentClientHelper.ClientProducts.GetProductBalances(product);
                        }

                        // A product with no balance row for the location gets a null pb and is
                        // skipped by the check below.
                        DOProductBalance pb = product.Balances.FirstOrDefault(x =>x.ProductLocationID == SelectedOnHandLocation.ProductLocationID);



                            if (!product.LabelQuantity.OnHold && pb != null && pb.InStockQuantity > 0)
                            {
                                // If the stock figure is fractional, Convert.ToInt32 rounds to the
                                // nearest whole number, with halves going to the even one, so 2.5
                                // gives 2 and 3.5 gives 4.
                                product.LabelQuantityToAdd = Convert.ToInt32(pb.InStockQuantity);
                            }


                    }
                }else //All Locations
                {
                    foreach (DOProduct product in EntityResults)
                    {
                        // The overall stock figure comes from ProductInfoObject, so no balance
                        // lookup is needed in this branch.
                        if (!product.LabelQuantity.OnHold && product.ProductInfoObject.InStockQuantity > 0)
                        {
                            product.LabelQuantityToAdd = Convert.ToInt32(product.ProductInfoObject.InStockQuantity);
                        }
                    }
                   
                }

                Products.Refresh();


            }
            catch (Exception ex)
            {
                ExceptionHelper.CheckExceptionType(ex, typeof(GlobalException));
                _messageBoxService.ShowError(ex.Message);
                CurrentClientHelper.ClientAudit.LogException(ex, EventCategory.Error);
            }

        }


        #endregion

        #region SetShelfLabelCommand

        private bool CanExecuteSetShelfLabelCommand
        {
            get { return true; }
        }

        public SimpleCommand<object, object> SetShelfLabelCommand { get; private set; }

        /// <summary>
        /// Same selection rules as the on-hand command, but every product that has stock gets
        /// exactly one label instead of one per unit.
        /// </summary>
        private void ExecuteSetShelfLabelCommand()
        {
            try
            {
                //Prompt user for confirmation...
                if (_messageBoxService.ShowYesNo("Are you sure?", CustomDialogIcons.Question) != CustomDialogResults.Yes)
                {
                    return;
                }


                // Zero again selects the all-locations branch; other IDs are matched against each
                // product's balance rows.
                if (SelectedShelfLocation.ProductLocationID != 0)
                {

                    foreach (DOProduct product in EntityResults)
                    {
                        if (product.Balances == null || product.Balances.Count == 0)
                        {
                            product.Balances = CurrentClientHelper.ClientProducts.GetProductBalances(product);
                        }

                        DOProductBalance pb = product.Balances.FirstOrDefault(x => x.ProductLocationID == SelectedShelfLocation.ProductLocationID);

                            if (!product.LabelQuantity.OnHold && pb != null && pb.InStockQuantity > 0)
                            {
                                // One shelf label per stocked product, whatever the stock count.
                                product.LabelQuantityToAdd = 1;
                            }

                    }
                }
                else //All Locations
                {
                    foreach (DOProduct product in EntityResults)
                    {
                        if (!product.LabelQuantity.OnHold && product.ProductInfoObject.InStockQuantity > 0)
                        {
                            product.LabelQuantityToAdd = 1;
                        }
                    }

                }

                Products.Refresh();


            }
            catch (Exception ex)
            {
                ExceptionHelper.CheckExceptionType(ex, typeof(GlobalException));
                _messageBoxService.ShowError(ex.Message);
                CurrentClientHelper.ClientAudit.LogException(ex, EventCategory.Error);
            }

        }


        #endregion

        #endregion

        #region Commands Properties

        /// <summary>
        /// Gets and sets the report parameter view model; it is created for labels on first use.
        /// </summary>
        public ReportParameterViewModel ReportParameterVM
        {
            get
            {
                // Created on first read with IsLabel set, and this first read is also what builds
                // the background worker; assigning a new instance through the setter does not
                // build another worker.
                if (_reportParameterVM == null)
                {
                    _reportParameterVM = new ReportParameterViewModel();
                    _reportParameterVM.IsLabel = true;
                    SetUpBackgroundWorker();
                }

                return _reportParameterVM;
            }
            set
            {
                if(_reportParameterVM != value)
                {
                    _reportParameterVM = value;
                    NotifyPropertyChanged(_reportParameterVMEventArgs);
                }
            }
        }

        #endregion

        #region Report Properties

        /// <summary>
        /// Gets and sets the selected report.
        /// </summary>
        public DOReport SelectedReport
        {
            get
            {
                return _selectedReport; 
            }
            set
            {
                // Reassigning the same report does nothing, so the parameter sets are not rebuilt.
                if (_selectedReport == value)
                {
                    return;
                }
                _selectedReport = value;

                // The setter reads the new report's ParameterSets, so it expects a non-null report
                // with at least one parameter set, because the first set is selected below.
                _parameterSets = new ObservableCollectionWrapper<DOParameterSet>(_selectedReport.ParameterSets);
                NotifyPropertyChanged(_parameterSetsEventArgs);

                var paramSetCV = CollectionViewSource.GetDefaultView(_parameterSets);
                // Each newly selected report adds this handler to the default view of its own new
                // wrapper, so moving the current item in that view updates SelectedSet.
                paramSetCV.CurrentChanged += new WeakEventProxy<EventArgs>(collectionViewSets_CurrentChanged).Handler;
                this.SelectedSet = _parameterSets[0];

                // Reading ReportParameterVM here creates it, and the background worker with it, if
                // it does not exist yet.
                this.ReportParameterVM.ParameterSets = this.ParameterSets;
                this.ReportParameterVM.SelectedReportFileName = this.SelectedReport.FileName;

                // Announced last so that listeners already see the new parameter sets and selected
                // set.
                NotifyPropertyChanged(_selectedReportEventArgs);
            }
        }

        /// <summary>
        /// Gets an observable collection wrapper of report parameter sets.
        /// </summary>
        public ObservableCollectionWrapper<DOParameterSet> ParameterSets
        {
            get
            {
                return _parameterSets;
            }
        }


        public DOParameterSet SelectedSet
        {
            get
            {
                return _selectedSet; 
            }
            set
            {
                if (_selectedSet == value)
                {
                    return;
                }
                _selectedSet = value;
                NotifyPropertyChanged(_selectedSetEventArgs);
            }
        }

        #endregion

        #region Entity Results Properties

        /// <summary>
        /// Gets and sets an observable collection of Products.
        /// </summary>
        ObservableCollection<DOProduct> EntityResults
        {
            get
            {
                return _entityResults;
            }
            set
            {
                if (_entityResults == value)
                {
                    return;
                }
                _entityResults = value;
                NotifyPropertyChanged(_entityResultsEventArgs);
            }
        }

        public ICollectionView Products
        {
            get
            {
                return _products;
            }
            set
            {
                if (_products == value)
                {
                    return;
                }
                _products = value;
                NotifyPropertyChanged(_productsEventArgs);
            }
        }

        public int FixedQuantity
        {
            get
            {
                return _fixedQuantity;
            }
            set
            {
                if (_fixedQuantity == value)
                {
                    return;
                }
                _fixedQuantity = value;
                NotifyPropertyChanged(_fixedQuantityEventArgs);
            }
        }

        public ObservableCollection<DOProductLocation> Locations
        {
            get
            {

                // Filled once from the product service on first read; later reads return the same
                // collection.
                if (_locations == null)
                {

                    _locations = new ObservableCollection<DOProductLocation>(CurrentClientHelper.ClientProducts.GetProductLocations(false));

                    DOProductLocation productLocation = new DOProductLocation()
                    {
                        Description = "** All Locations **"
                    };

                    // The extra entry is put first so that it is both the default choice and the
                    // first item in the list.
                    _locations.Insert(0, productLocation);

                    // Both location pickers start on the all-locations entry, which is why the
                    // set-on-hand command is usually enabled as soon as the list has been read.
                    SelectedOnHandLocation = _locations.FirstOrDefault();
                    SelectedShelfLocation = _locations.FirstOrDefault();
                }

                return _locations;
            }
            set
            {
                if (_locations == value)
                {
                    return;
                }
                _locations = value;
                NotifyPropertyChanged(_locationsEventArgs);
            }
        }


        public DOProductLocation SelectedOnHandLocation
        {
            get
            {
                return _selectedOnHandLocation;
            }
            set
            {
                if (_selectedOnHandLocation == value)
                {
                    return;
                }
                _selectedOnHandLocation = value;
                NotifyPropertyChanged(_selectedOnHandLocationEventArgs);
            }
        }

        public DOProductLocation SelectedShelfLocation
        {
            get
            {
                return _selectedShelfLocation;
            }
            set
            {
                if (_selectedShelfLocation == value)
                {
                    return;
                }
                _selectedShelfLocation = value;
                NotifyPropertyChanged(_selectedShelfLocationEventArgs);
            }
        }

        #endregion

        #region Methods

        /// <summary>
        /// Assumes the sender is a ListCollectionView; the cast throws for any other view type.
        /// </summary>
        private void collectionViewSets_CurrentChanged(object sender, EventArgs e)
        {
            var lsvcSets = (ListCollectionView)sender;

            this.SelectedSet = (DOParameterSet)lsvcSets.CurrentItem;
        }

        private void LazyFetchProducts()
        {
            // IsBusy is set inside the background work and cleared in its completion callback, so
            // a load that is still running makes this call do nothing.
            if (!IsBusy)
            {
                bgWorker.RunBackgroundTask();
            }
        }

        /// <summary>
        /// Sets up the background worker that loads the product labels.
        /// </summary>
        void SetUpBackgroundWorker()
        {
            try
            {
                bgWorker = new BackgroundTaskManager<ObservableCollection<Infusion.DataObjects.Products.DOProduct>, ObservableCollection<Infusion.DataObjects.Products.DOProduct>>
                (
                    //Code to execute on background thread...                                                           
                    (args) =>
                    {
                        // Runs in the background task and marks the view model busy before the
                        // fetch starts.
                        IsBusy = true;

                        // The fetch uses the parameters of the report that is current when the
                        // task runs, not when it was set up.
                        return new ObservableCollection<DOProduct>(CurrentClientHelper.ClientProducts.GetProductLabels(ReportParameterVM.CurrentReport.Parameters));

                    },

                    (result) =>
                    {
                        //The Dispatcher is used to ensure that code gets executed on the UI Dispatcher thread.
                        Dispatcher.CurrentDispatcher.BeginInvoke((Action)(() =>
                        {
                            try
                            {

                                // The result is copied into a new collection and the view is
                                // rebuilt over it, so earlier product objects and any edits made
                                // to them are dropped.
                                this.EntityResults = new ObservableCollection<DOProduct>(result);

                                // Products is the default collection view of EntityResults, which
                                // is why Refresh on Products shows changes made to the items in
                                // EntityResults.
                                this.Products = CollectionViewSource.GetDefaultView(this.EntityResults);
                            }
                            finally
                            {
                                // In a finally block so a failure while building the view still
                                // clears the busy flag and lets the next load start.
                                IsBusy = false;
                            }

                            // An empty result is reported to the user after the busy flag has been
                            // cleared.
                            if (this.EntityResults != null && this.EntityResults.Count == 0)
                            {
                                _messageBoxService.ShowInformation("No Products were loaded under the specified parameters.");

                            }
                        }));


                    });
            }
            catch (Exception ex)
            {
                ExceptionHelper.CheckExceptionType(ex, typeof(GlobalException));
                CurrentClientHelper.ClientAudit.LogException(ex, EventCategory.Error);
                // Unlike the command handlers, this shows the full exception text, not only the
                // message.
                _messageBoxService.ShowError(ex.ToString());
            }

        }

        #endregion

        #region BgWorker

        /// <summary>
        /// Gets or sets the background worker.
        /// </summary>
        public BackgroundTaskManager<ObservableCollection<Infusion.DataObjects.Products.DOProduct>, ObservableCollection<Infusion.DataObjects.Products.DOProduct>> BgWorker
        {
            get
            {
                return bgWorker;
            }
            set
            {
                // Always raises the change notification, even when the same worker is assigned
                // again.
                bgWorker = value;
                NotifyPropertyChanged(bgWorkerChangeArgs);
            }
        }


        #endregion

        #region Binding Properties



        public bool IsBusy
        {
            get
            {
                return _isBusy;
            }
            set
            {
                // Unchanged values raise no notification, so setting true twice does not notify
                // twice.
                if (_isBusy == value)
                {
                    return;
                }
                _isBusy = value;
                NotifyPropertyChanged(_isBusyEventArgs);
            }
        }

        public string CurrentFilterText
        {
            get
            {
                return _currentFilterText;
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



        #endregion

        #region SetQuantity

        /// <summary>
        /// Sets the quantity.
        /// </summary>
        /// <param name="quantity">The quantity.</param>
        private void SetQuantity(int quantity)
        {

            foreach (DOProduct product in EntityResults)
            {
                if (!product.LabelQuantity.OnHold)
                {
                    product.LabelQuantity.Quantity = quantity;
                }
            }

            Products.Refresh();
        }

        #endregion


        #region Message Sinks

        /// <summary>
        /// Called through the mediator when a report sends "Report.Processed"; a report flagged
        /// NoData is ignored.
        /// </summary>
        [MediatorMessageSink("Report.Processed")]
        void Report_ProcessedMessageSink(Infusion.DataObjects.Reporting.DOReport report)
        {

            if (!report.NoData)
            {
                if (_messageBoxService.ShowYesNo("Would you like to mark these labels as printed?", CustomDialogIcons.Question) == CustomDialogResults.Yes)
                {
                    // Quantities are zeroed first, and then the schedule step adds each product's
                    // LabelQuantityToAdd back, so each saved quantity equals whatever amount is
                    // still staged on that product (0 + LabelQuantityToAdd).
                    SetQuantity(0);

                    // Saves silently, with no "Labels have been saved" box, and starts a reload
                    // afterward.
                    ExecuteScheduleLabelsCommand(true);                   
                }
            }

        }

        #endregion


    }
}
