/*
 * Lets the user attach stock serial numbers to each component of a kitset on the selected
 * transaction line. A from-location and a to-location are chosen from the client's product
 * locations, and each choice is pushed into its own contact sub-view-model. Choosing a to-location
 * also enables the transaction lines. SerialNumberCommand takes the selected line, the selected
 * component and the from-location. It opens a dialog seeded with that component's current serials
 * and the serials in stock at the from-location. On confirmation it replaces that component's
 * serials on the line, and any exception along the way is shown to the user and logged.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using Cinch;
using Infusion.BFProxy;
using Infusion.CommonUtilities.Helpers;
using Infusion.CommonUtilities;
using Infusion.CommonUtilities.Exceptions;
using Infusion.DataObjects.Abstract;
using Infusion.DataObjects.Helpers;
using Infusion.DataObjects.Interfaces;
using Infusion.DataObjects.Products;

namespace Infusion.ViewModels
{
    /// <summary>
    /// ViewModel to control user interaction.
    /// </summary>
    public class KitsetSerialNumbersViewModel : InfEditableValidatingViewModelBase
    {

        #region Collections

        /// <summary>
        /// Backing list for Locations; it stays null until the first read of Locations fills it.
        /// </summary>
        private ObservableCollection<DOProductLocation> _locations;

        /// <summary>
        /// Shared event args raised when the Locations collection is replaced; the other properties
        /// use InfObservableHelper for theirs.
        /// </summary>
        public static readonly PropertyChangedEventArgs _locationsEventArgs =
          ObservableHelper.CreateArgs<KitsetSerialNumbersViewModel>(x => x.Locations);

        public ObservableCollection<DOProductLocation> Locations
        {
            get
            {
                // The first read loads the list via GetProductLocations(false). Assigning null
                // later makes the next read load it again.
                if (_locations == null)
                {
                    _locations = new ObservableCollection<DOProductLocation> (CurrentClientHelper.ClientProducts.GetProductLocations(false));
                }
                return _locations;
            }

            set
            {
                // Reference comparison: assigning the same instance again raises no
                // PropertyChanged. The other setters in this class follow the same pattern.
                if (_locations == value) { return; }
                _locations = value;
                NotifyPropertyChanged(_locationsEventArgs);
            }
        }

        /// <summary>
        /// Source location for the serials. Its ProductLocationID selects which in-stock serials
        /// the dialog offers.
        /// </summary>
        private DOProductLocation _selectedFromLocation;
        public static readonly PropertyChangedEventArgs _selectedFromLocationEventArgs =
          InfObservableHelper.CreateArgs<KitsetSerialNumbersViewModel>(x => x.SelectedFromLocation);

        public DOProductLocation SelectedFromLocation
        {
            get
            {
                return _selectedFromLocation;
            }

            set
            {
                if (_selectedFromLocation == value) { return; }
                _selectedFromLocation = value;
                // Any new from-location, silent or not, sets FromLocationIsEnabled to false.
                FromLocationIsEnabled = false;
                // With SilentLocationChange true, the selection is stored and notified but FromVM
                // keeps its previous location and contact detail.
                if (!SilentLocationChange)
                {
                    FromVM.CurrentLocation = value;
                    // AddressDetail is read from value without a check. Assigning null while not
                    // silent therefore throws NullReferenceException after the field has already
                    // changed.
                    FromVM.ContactDetail = value.AddressDetail;
                }
                NotifyPropertyChanged(_selectedFromLocationEventArgs);
            }
        }

        /// <summary>
        /// Destination location. It has no silent mode, so every new value is copied into ToVM.
        /// </summary>
        private DOProductLocation _selectedToLocation;
        public static readonly PropertyChangedEventArgs _selectedToLocationEventArgs =
          InfObservableHelper.CreateArgs<KitsetSerialNumbersViewModel>(x => x.SelectedToLocation);

        public DOProductLocation SelectedToLocation
        {
            get
            {
                return _selectedToLocation;
            }

            set
            {
                if (_selectedToLocation == value) { return; }
                _selectedToLocation = value;
                ToLocationIsEnabled = false;
                // Picking a to-location is what turns on editing of the transaction lines; it is
                // the only place in this class that sets the flag to true.
                TransactionLinesIsEnabled = true;

                ToVM.CurrentLocation = value;
                // As with the from side, a null value throws here, after the field and both flags
                // have already been updated.
                ToVM.ContactDetail = value.AddressDetail;
                NotifyPropertyChanged(_selectedToLocationEventArgs);
            }
        }

        /// <summary>
        /// Contact view model for the from side. The getter creates an empty one on first read, so
        /// it is never null when read.
        /// </summary>
        private ProductLocationContactViewModel _fromVM;
        public static readonly PropertyChangedEventArgs _fromVMEventArgs =
          InfObservableHelper.CreateArgs<KitsetSerialNumbersViewModel>(x => x.FromVM);

        public ProductLocationContactViewModel FromVM
        {
            get
            {
                if (_fromVM == null)
                    _fromVM = new ProductLocationContactViewModel();
                return _fromVM;
            }

            set
            {
                if (_fromVM == value)
                    return;
                _fromVM = value;
                NotifyPropertyChanged(_fromVMEventArgs);
            }
        }


        /// <summary>
        /// Contact view model for the to side. It is created lazily on first read, like FromVM.
        /// </summary>
        private ProductLocationContactViewModel _toVM;
        public static readonly PropertyChangedEventArgs _toVMEventArgs =
          InfObservableHelper.CreateArgs<KitsetSerialNumbersViewModel>(x => x.ToVM);

        public ProductLocationContactViewModel ToVM
        {
            get
            {
                if (_toVM == null)
                    _toVM = new ProductLocationContactViewModel();
                return _toVM;
            }

            set
            {
                if (_toVM == value)
                    return;
                _toVM = value;
                NotifyPropertyChanged(_toVMEventArgs);
            }
        }


        /// <summary>
        /// Unlike the other view models here, this one is not created lazily; it stays null until
        /// assigned.
        /// </summary>
        private ManageManualSaleTransactionsViewModel _manageLocationTransactionsVM;
        public static readonly PropertyChangedEventArgs _manageLocationTransactionsVMEventArgs =
          InfObservableHelper.CreateArgs<KitsetSerialNumbersViewModel>(x => x.ManageLocationTransactionsVM);

        public ManageManualSaleTransactionsViewModel ManageLocationTransactionsVM
        {
            get
            {
                return _manageLocationTransactionsVM;
            }

            set
            {
                if (_manageLocationTransactionsVM == value) { return; }
                _manageLocationTransactionsVM = value;
                NotifyPropertyChanged(_manageLocationTransactionsVMEventArgs);
            }
        }

        #endregion

        #region Simple Properties

        /// <summary>
        /// When true, SelectedFromLocation changes the selection without touching FromVM.
        /// </summary>
        private bool _silentLocationChange;

        public static readonly PropertyChangedEventArgs _silentLocationChangeEventArgs =
          InfObservableHelper.CreateArgs<KitsetSerialNumbersViewModel>(x => x.SilentLocationChange);

        public bool SilentLocationChange
        {
            get
            {
                return _silentLocationChange;
            }

            set
            {
                if (_silentLocationChange == value) { return; }
                _silentLocationChange = value;
                NotifyPropertyChanged(_silentLocationChangeEventArgs);
            }
        }

        /// <summary>
        /// Starts false; SelectedFromLocation also sets it to false on every change.
        /// </summary>
        private bool _fromLocationIsEnabled = false;

        public static readonly PropertyChangedEventArgs _fromLocationIsEnabledEventArgs =
          InfObservableHelper.CreateArgs<KitsetSerialNumbersViewModel>(x => x.FromLocationIsEnabled);

        /// <summary>
        /// Gets or sets a value indicating whether the address is enabled.
        /// </summary>
        /// <value>
        /// <c>true</c> if the address is enabled; otherwise, <c>false</c>.
        /// </value>
        public bool FromLocationIsEnabled
        {
            get
            {
                return _fromLocationIsEnabled;
            }

            set
            {
                if (_fromLocationIsEnabled == value) { return; }
                _fromLocationIsEnabled = value;
                NotifyPropertyChanged(_fromLocationIsEnabledEventArgs);
            }
        }

        /// <summary>
        /// Starts false; SelectedToLocation also sets it to false on every change.
        /// </summary>
        private bool _toLocationIsEnabled = false;

        public static readonly PropertyChangedEventArgs _toLocationIsEnabledEventArgs =
          InfObservableHelper.CreateArgs<KitsetSerialNumbersViewModel>(x => x.ToLocationIsEnabled);

        /// <summary>
        /// Gets or sets a value indicating whether the address is enabled.
        /// </summary>
        /// <value>
        /// <c>true</c> if the address is enabled; otherwise, <c>false</c>.
        /// </value>
        public bool ToLocationIsEnabled
        {
            get
            {
                return _toLocationIsEnabled;
            }

            set
            {
                if (_toLocationIsEnabled == value) { return; }
                _toLocationIsEnabled = value;
                NotifyPropertyChanged(_toLocationIsEnabledEventArgs);
            }
        }

        /// <summary>
        /// Transaction being edited; this class only stores it and raises notification.
        /// </summary>
        private DOProductTransaction _currentTransaction;

        public static readonly PropertyChangedEventArgs _currentTransactionEventArgs =
          InfObservableHelper.CreateArgs<KitsetSerialNumbersViewModel>(x => x.CurrentTransaction);

        public DOProductTransaction CurrentTransaction
        {
            get
            {
                return _currentTransaction;
            }

            set
            {
                if (_currentTransaction == value) { return; }
                _currentTransaction = value;
                NotifyPropertyChanged(_currentTransactionEventArgs);
            }
        }

        /// <summary>
        /// Lines of the transaction. Product objects are resolved only in the setter, so lines
        /// added to the collection afterwards are not resolved.
        /// </summary>
        private ObservableCollection<DOProductTransactionLine> _transactionLines;

        public static readonly PropertyChangedEventArgs _transactionLinesEventArgs =
          InfObservableHelper.CreateArgs<KitsetSerialNumbersViewModel>(x => x.TransactionLines);

        public ObservableCollection<DOProductTransactionLine> TransactionLines
        {
            get
            {
                if (_transactionLines == null)
                    _transactionLines = new ObservableCollection<DOProductTransactionLine>();
                return _transactionLines;
            }

            set
            {
                if (_transactionLines == value) { return; }
                _transactionLines = value;

                // Each line that has a non-blank ProductCode but no ProductObject is looked up by
                // code. Lines with a blank code, or with an object already set, are left as they
                // are. Assigning null while a collection is held makes this loop throw.
                foreach (DOProductTransactionLine transactioLine in _transactionLines)
                {
                    if (transactioLine.ProductObject == null && !string.IsNullOrWhiteSpace(transactioLine.ProductCode))
                    {
                        transactioLine.ProductObject = CurrentClientHelper.ClientProducts.GetProductByProductCode(transactioLine.ProductCode);
                    }
                }
                NotifyPropertyChanged(_transactionLinesEventArgs);
            }
        }

        /// <summary>
        /// Line whose StockSerials the serial command reads and replaces.
        /// </summary>
        private DOProductTransactionLine _selectedTransactionLine;

        public static readonly PropertyChangedEventArgs _selectedTransactionLineEventArgs =
          InfObservableHelper.CreateArgs<KitsetSerialNumbersViewModel>(x => x.SelectedTransactionLine);

        public DOProductTransactionLine SelectedTransactionLine
        {
            get
            {
                // Falls back to the first line whenever the field is null. On an empty collection
                // it returns null, and it tries again on the next read.
                if (_selectedTransactionLine == null)
                    _selectedTransactionLine = TransactionLines.FirstOrDefault();
                return _selectedTransactionLine;
            }

            set
            {
                if (_selectedTransactionLine == value) { return; }
                _selectedTransactionLine = value;
                NotifyPropertyChanged(_selectedTransactionLineEventArgs);
            }
        }

        private bool _transactionLinesIsEnabled = false;
        /// <summary>
        /// The event args are named ReadOnly but are raised for TransactionLinesIsEnabled.
        /// </summary>
        public static readonly PropertyChangedEventArgs _transactionLinesIsReadOnlyEventArgs =
          InfObservableHelper.CreateArgs<KitsetSerialNumbersViewModel>(vm => vm.TransactionLinesIsEnabled);

        public bool TransactionLinesIsEnabled
        {
            get
            {
                return _transactionLinesIsEnabled;
            }

            set
            {
                if (_transactionLinesIsEnabled == value) return;
                _transactionLinesIsEnabled = value;
                NotifyPropertyChanged(_transactionLinesIsReadOnlyEventArgs);
            }
        }

        #endregion

        #region ViewModel

        private EntityLookupViewModel _productLookupVM;

        public static readonly PropertyChangedEventArgs _productLookupVMEventArgs =
          InfObservableHelper.CreateArgs<KitsetSerialNumbersViewModel>(x => x.ProductLookupVM);

        public EntityLookupViewModel ProductLookupVM
        {
            get
            {
                // The first read builds a product lookup that closes on selection. It then
                // executes its lookup command with true at once, so reading this property triggers
                // the lookup.
                if (_productLookupVM == null)
                {
                    _productLookupVM = new EntityLookupViewModel();
                    _productLookupVM.EntityLookupType = LookupGridType.Products;
                    _productLookupVM.AutoClose = true;
                    _productLookupVM.LookupEntityCommand.Execute(true);
                }
                return _productLookupVM;
            }

            set
            {
                if (_productLookupVM == value) { return; }
                _productLookupVM = value;
                NotifyPropertyChanged(_productLookupVMEventArgs);
            }
        }

        private SelectProductPricingViewModel _selectProductPricingVM;

        public static readonly PropertyChangedEventArgs _selectProductPricingVMEventArgs =
          InfObservableHelper.CreateArgs<KitsetSerialNumbersViewModel>(x => x.SelectProductPricingVM);

        public SelectProductPricingViewModel SelectProductPricingVM
        {
            get
            {
                if (_selectProductPricingVM == null)
                {
                    _selectProductPricingVM = new SelectProductPricingViewModel();
                }
                return _selectProductPricingVM;
            }

            set
            {
                if (_selectProductPricingVM == value) { return; }
                _selectProductPricingVM = value;
                NotifyPropertyChanged(_selectProductPricingVMEventArgs);
            }
        }

        /// <summary>
        /// General ledger account lookup. It is created lazily with the GlAccounts grid type but,
        /// unlike the product lookup, no lookup command is executed.
        /// </summary>
        private EntityLookupViewModel _glLookupVM;

        public static readonly PropertyChangedEventArgs _glLookupVMEventArgs =
          InfObservableHelper.CreateArgs<KitsetSerialNumbersViewModel>(x => x.GLLookupVM);

        public EntityLookupViewModel GLLookupVM
        {
            get
            {
                if (_glLookupVM == null)
                {
                    _glLookupVM = new EntityLookupViewModel();
                    _glLookupVM.EntityLookupType = LookupGridType.GlAccounts;
                }
                return _glLookupVM;
            }

            set
            {
                if (_glLookupVM == value) { return; }
                _glLookupVM = value;
                NotifyPropertyChanged(_glLookupVMEventArgs);
            }
        }

        #endregion

        /// <summary>
        /// Components of the kitset. The collection is not created lazily and stays null until
        /// assigned.
        /// </summary>
        private ObservableCollection<IDOProductComponent> _productComponents;

        public static readonly PropertyChangedEventArgs _productComponentsEventArgs =
          InfObservableHelper.CreateArgs<KitsetSerialNumbersViewModel>(x => x.ProductComponents);

        public ObservableCollection<IDOProductComponent> ProductComponents
        {
            get
            {
                return _productComponents;
            }

            set
            {
                if (_productComponents == value) { return; }
                _productComponents = value;
                NotifyPropertyChanged(_productComponentsEventArgs);
            }
        }


        /// <summary>
        /// The ComponentID of this component is the key the serial command uses to filter, seed and
        /// replace serials.
        /// </summary>
        private IDOProductComponent _selectedProductComponent;

        public static readonly PropertyChangedEventArgs _selectedProductComponentEventArgs =
          InfObservableHelper.CreateArgs<KitsetSerialNumbersViewModel>(x => x.SelectedProductComponent);

        public IDOProductComponent SelectedProductComponent
        {
            get
            {
                return _selectedProductComponent;
            }
            set
            {
                if (_selectedProductComponent == value) { return; }
                _selectedProductComponent = value;
                NotifyPropertyChanged(_selectedProductComponentEventArgs);
            }
        }

        public KitsetSerialNumbersViewModel()  
        {
            // The can-execute lambda reads CanExecuteSerialNumberCommand, which always returns
            // true, so the command is always enabled.
            SerialNumberCommand = new SimpleCommand<Object, Object>(x => CanExecuteSerialNumberCommand, x => ExecuteSerialNumberCommand());
        }

        #region "Commands"

        private bool CanExecuteSerialNumberCommand
        {
            get
            {
                return true;
            }
        }

        public SimpleCommand<Object, Object> SerialNumberCommand
        {
            get;
            private set;
        }

        /// <summary>
        /// Edits the serials of SelectedProductComponent on SelectedTransactionLine through a modal
        /// dialog. It needs the selected line, the component and the from-location; if any of them
        /// is null, the resulting exception goes to the catch block.
        /// </summary>
        private void ExecuteSerialNumberCommand()
        {
            try
            {
                AddEditSerialNumbersViewModel addEditSerialNumbersViewModel = new AddEditSerialNumbersViewModel();
                // In-stock serials are left editable so the user can pick from the from-location's
                // stock.
                addEditSerialNumbersViewModel.IsReadOnlyInStock = false;

                // A line without serials gets an empty list. RemoveAll and AddRange below then
                // have a list to work on, and the dialog opens with nothing selected.
                if (SelectedTransactionLine.StockSerials == null)
                {
                    SelectedTransactionLine.StockSerials = new List<DOProductStockSerial>();
                    addEditSerialNumbersViewModel.SelectedSerialNumbers = new ObservableCollection<DOProductStockSerial>();
                }
                else
                {
                    // A serial counts for the component if its stock record's ProductID matches or
                    // its KitsetComponentProductID matches. For example, with ComponentID 7,
                    // serial A has a stock object with ProductID 7 and serial B has no stock
                    // object but KitsetComponentProductID 7; both are preselected. A serial
                    // matching both tests is added twice.
                    List<DOProductStockSerial> selectedSerialNumbers = SelectedTransactionLine.StockSerials.Where(x => x.ProductStockObject != null && x.ProductStockObject.ProductID == SelectedProductComponent.ComponentID).ToList();
                    List<DOProductStockSerial> temp = SelectedTransactionLine.StockSerials.Where(x => x.KitsetComponentProductID == SelectedProductComponent.ComponentID).ToList();
                    selectedSerialNumbers.AddRange(temp);
                    addEditSerialNumbersViewModel.SelectedSerialNumbers = new ObservableCollection<DOProductStockSerial>(selectedSerialNumbers);
                }

                // The serials offered for selection are those recorded for this component at the
                // from-location's ProductLocationID.
                addEditSerialNumbersViewModel.OriginalInStockSerialNumbers = CurrentClientHelper.ClientProducts.GetProductStockSerialByLocationAndProductID (SelectedFromLocation.ProductLocationID, SelectedProductComponent.ComponentID);
                // The available list is rebuilt from the originals just set, before the dialog
                // opens.
                addEditSerialNumbersViewModel.RefreshInStockSerialNumbers();

                bool? result = _uiVisualizerService.ShowDialog("Common.GenericWindow", addEditSerialNumbersViewModel);

                // A null or false dialog result leaves the line's serials unchanged.
                if (result.HasValue && result.Value)
                {
                    foreach (DOProductStockSerial item in addEditSerialNumbersViewModel.SelectedSerialNumbers.ToList<DOProductStockSerial>())
                    {
                        // A serial with ProductStockID 0 is tagged with the component id. The
                        // KitsetComponentProductID filter then finds it again when the command
                        // next runs for this component.
                        if (item.ProductStockID == 0)
                        {
                            item.KitsetComponentProductID = SelectedProductComponent.ComponentID;
                        }
                    }
                    // Removal uses the same two tests as the preselection filter. The dialog's
                    // result therefore replaces this component's serials rather than being
                    // appended, while serials of other components on the line are kept.
                    SelectedTransactionLine.StockSerials.RemoveAll(x => (x.ProductStockObject != null && x.ProductStockObject.ProductID == SelectedProductComponent.ComponentID)
                        || x.KitsetComponentProductID == SelectedProductComponent.ComponentID);
                    // The confirmed selection is copied into the line's StockSerials with
                    // AddRange.
                    SelectedTransactionLine.StockSerials.AddRange(addEditSerialNumbersViewModel.SelectedSerialNumbers.ToList<DOProductStockSerial>()); 
                }

            }
            catch (Exception ex)
            {
                // Any exception from the steps above is first passed to CheckExceptionType with
                // GlobalException. Its message is then shown, and it is logged as an Edit event;
                // nothing is rethrown from this block.
                ExceptionHelper.CheckExceptionType(ex, typeof(GlobalException));
                _messageBoxService.ShowError(ex.Message);
                CurrentClientHelper.ClientAudit.LogException(ex, EventCategory.Edit);
            }
        }

        #endregion

    }
}
