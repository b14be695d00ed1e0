/*
 * Drives a screen that records stock received into a product location. The user picks a
 * destination location and then chooses or creates a receive transaction in a dialog. The user
 * enters product lines by code, barcode or lookup, and then saves or posts the transaction.
 * Choosing a location leads to TransactionSelection_Completed, which loads the transaction, its
 * lines, and its staff and address details into shared state: CurrentTransaction,
 * TransactionLines, FromVM and OrderNumberVM. Line edits go through SetChosenProduct and
 * CalculateTaxTotals, which keep the totals in step with TransactionLines. Save and Process both
 * call SaveOrProcessTransaction, which locks and version-checks a stored transaction before
 * SaveTransactionsAndLines writes it; Process then posts the returned transaction.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using Cinch;
using Infusion.CommonUtilities;
using Infusion.CommonUtilities.Exceptions;
using Infusion.CommonUtilities.Helpers;
using Infusion.DataObjects;
using Infusion.DataObjects.Financials;
using Infusion.DataObjects.Helpers;
using Infusion.DataObjects.Products;
using Infusion.DataObjects.Staff;
using Infusion.ViewModels.Helpers;

namespace Infusion.ViewModels
{
    /// <summary>
    /// The view model for receiving products.
    /// </summary>
    public class ReceiveProductsViewModel : InfEditableValidatingViewModelBase
    {
        /// <summary>
        /// Audit number type given to OrderNumberVM when that view model is first built. The
        /// constructor sets it to ReceiveInventory.
        /// </summary>
        private AuditNumType _currentAuditNumType;

        /// <summary>
        /// Transaction type checked when the lines of an edited transaction are loaded from
        /// storage. The constructor sets it to ReceiveInventory, so the rate-from-cost step in
        /// TransactionSelection_Completed applies to those lines.
        /// </summary>
        private ProductTransactionType _currentProdTransType;

        /// <summary>
        /// Initializes a new instance of the <see cref="ReceiveProductsViewModel"/> class.
        /// </summary>
        public ReceiveProductsViewModel()
        {
            // Delete and serial-number commands can run only while a line is selected. The other
            // five commands are always enabled and rely on the state they find when run.
            DeleteLineCommand = new SimpleCommand<object, object>(x => CanExecuteDeleteLineCommand, x => ExecuteDeleteLineCommand());
            CodeCommand = new SimpleCommand<object, object>(x => CanExecuteCodeCommand, x => ExecuteCodeCommand());
            SaveCommand = new SimpleCommand<object, object>(x => CanExecuteSaveCommand, x => ExecuteSaveCommand());
            ProcessCommand = new SimpleCommand<object, object>(x => CanExecuteProcessCommand, x => ExecuteProcessCommand());
            GLLookupCommand = new SimpleCommand<object, object>(x => CanExecuteGLLookupCommand, x => ExecuteGLLookupCommand());
            InsertNoteCommand = new SimpleCommand<object, object>(x => CanExecuteInsertNoteCommand, x => ExecuteInsertNoteCommand());
            SerialNumberCommand = new SimpleCommand<object, object>(x => CanExecuteSerialNumberCommand, x => ExecuteSerialNumberCommand());

            // Setting CurrentTabIndex to 1 also sets ProductManualSaleTab to Details through the
            // CurrentTabIndex setter, which raises notifications for both.
            DisplayName = "Receive Products";
            CurrentTabIndex = 1;
            // Starting state: only the destination picker is usable. Choosing a destination
            // enables the lines grid, and adding or editing a transaction enables the source
            // picker.
            TransactionLinesIsEnabled = false;
            ToLocationIsEnabled = true;
            FromLocationIsEnabled = false;
            // This one wrapper is shared. The CurrentTransaction setter fills it,
            // SaveTransactionsAndLines reads it, and the public-notes tab view model is given the
            // same instance.
            PublicNotes = new DataWrapper<string>(this, _publicNotesChangeArgs);
            // Both type fields are fixed here and never reassigned in this class.
            _currentAuditNumType = AuditNumType.ReceiveInventory;
            _currentProdTransType = ProductTransactionType.ReceiveInventory;
        }

        #region Public Notes Tab Properties

        /// <summary>
        /// Built on the first switch to the public-notes tab (see ProductManualSaleTab) and kept
        /// afterwards.
        /// </summary>
        private CombinedNotesViewModel _publicNotesViewModel;

        /// <summary>
        /// Gets or sets the public notes view model.
        /// </summary>
        /// <value>The public notes view model.</value>
        public CombinedNotesViewModel PublicNotesVM
        {
            get { return _publicNotesViewModel; }
            set
            {
                // Same pattern in every setter here: assigning the value already held does nothing
                // and raises no notification.
                if (_publicNotesViewModel == value) return;
                _publicNotesViewModel = value;
                NotifyPropertyChanged(_publicNotesViewModelEventArgs);
            }
        }

        /// <summary>
        /// The <see cref="PublicNotesVM" /> property's name.
        /// </summary>
        public static readonly PropertyChangedEventArgs
            _publicNotesViewModelEventArgs =
                ObservableHelper.CreateArgs<ReceiveProductsViewModel>(x => x.PublicNotesVM);

        private static readonly PropertyChangedEventArgs _publicNotesChangeArgs =
            ObservableHelper.CreateArgs<ReceiveProductsViewModel>(x => x.PublicNotes);

        private DataWrapper<string> _publicNotes;

        /// <summary>
        /// Gets or sets the public notes.
        /// </summary>
        /// <value>The public notes.</value>
        public DataWrapper<string> PublicNotes
        {
            get { return _publicNotes; }
            private set
            {
                if (_publicNotes == value) return;
                _publicNotes = value;
                NotifyPropertyChanged(_publicNotesChangeArgs);
            }
        }
        #endregion

        #region Product Notes Tab Properties
        /// <summary>
        /// Note editor for open-text lines. ExecuteInsertNoteCommand assigns null to it, so the
        /// getter below builds an empty editor for each note.
        /// </summary>
        private EnterDescriptionViewModel _transactionLineNoteVM;
        /// <summary>
        /// The <see cref="TransactionLineNoteVM" /> property's name.
        /// </summary>
        public static readonly PropertyChangedEventArgs _transactionLineNoteVMEventArgs =
                InfObservableHelper.CreateArgs<ReceiveProductsViewModel>(x => x.TransactionLineNoteVM);

        /// <summary>
        /// Gets or sets the transaction line note view model.
        /// </summary>
        /// <value>The transaction line note view model.</value>
        public EnterDescriptionViewModel TransactionLineNoteVM
        {
            get
            {
                if (_transactionLineNoteVM == null) { _transactionLineNoteVM = new EnterDescriptionViewModel(); }
                return _transactionLineNoteVM;
            }
            set
            {
                if (_transactionLineNoteVM == value) return;
                _transactionLineNoteVM = value;
                NotifyPropertyChanged(_transactionLineNoteVMEventArgs);
            }
        }
        #endregion

        #region location properties

        /// <summary>
        /// Cached list of product locations for both pickers. It is loaded on the first read and
        /// replaced by RefreshLocations.
        /// </summary>
        private ObservableCollection<DOProductLocation> _locations;
        /// <summary>
        /// The <see cref="Locations" /> property's name.
        /// </summary>
        public static readonly PropertyChangedEventArgs _locationsEventArgs =
                ObservableHelper.CreateArgs<ReceiveProductsViewModel>(x => x.Locations);

        /// <summary>
        /// Gets or sets the locations.
        /// </summary>
        /// <value>The locations.</value>
        public ObservableCollection<DOProductLocation> Locations
        {
            get
            {
                if (_locations == null)
                {
                    // The false argument is the same one RefreshLocations passes, so both loads
                    // return the same kind of list.
                    _locations =
                        new ObservableCollection<DOProductLocation>(CurrentClientHelper.ClientProducts.GetProductLocations(false));
                }
                return _locations;
            }
            set
            {
                if (_locations == value) return;
                _locations = value;
                NotifyPropertyChanged(_locationsEventArgs);
            }
        }

        private DOProductLocation _selectedFromLocation;

        /// <summary>
        /// The <see cref="SelectedFromLocation" /> property's name.
        /// </summary>
        public static readonly PropertyChangedEventArgs _selectedFromLocationEventArgs =
             InfObservableHelper.CreateArgs<ReceiveProductsViewModel>(x => x.SelectedFromLocation);

        /// <summary>
        /// Gets or sets the selected from location.
        /// </summary>
        /// <value>The selected from location.</value>
        public DOProductLocation SelectedFromLocation
        {
            get { return _selectedFromLocation; }
            set
            {
                if (_selectedFromLocation == value) return;
                _selectedFromLocation = value;
                // Once a source is chosen its picker is disabled. TransactionSelection_Completed
                // enables it again after a transaction is added or edited.
                FromLocationIsEnabled = false;

                // SilentLocationChange is true only while TransactionSelection_Completed is
                // working. A source assigned in that window only updates the field and
                // notification; FromVM is left alone and no dialog opens.
                if (!SilentLocationChange)
                {
                    FromVM.CurrentLocation = value;
                    // The contact shown for the source starts as the location's own address.
                    // TransactionSelection_Completed may later replace it with a stored or blank
                    // one.
                    FromVM.ContactDetail = value.AddressDetail;

                    // A new dialog view model is built for each location, so the transaction list
                    // reflects the location just chosen.
                    ManageLocationTransactionsVM =
                        new ManageReceiveProductsTransactionsViewModel(value);
                    bool? result = _uiVisualizerService.ShowDialog(
                        ViewTypes.GenericWindowView, ManageLocationTransactionsVM);
                    // The dialog result and button choice decide whether a transaction is added,
                    // loaded for editing, or nothing changes.
                    TransactionSelection_Completed(result);
                }

                NotifyPropertyChanged(_selectedFromLocationEventArgs);
            }
        }

        private DOProductLocation _selectedToLocation;

        /// <summary>
        /// The <see cref="SelectedToLocation" /> property's name.
        /// </summary>
        public static readonly PropertyChangedEventArgs _selectedToLocationEventArgs =
            InfObservableHelper.CreateArgs<ReceiveProductsViewModel>(x => x.SelectedToLocation);

        /// <summary>
        /// Gets or sets the selected to location.
        /// </summary>
        /// <value>The selected to location.</value>
        public DOProductLocation SelectedToLocation
        {
            get { return _selectedToLocation; }
            set
            {
                if (_selectedToLocation == value) return;
                // Choosing the same location as source and destination is refused. The field keeps
                // its old value, nothing is enabled, and no notification is raised. The check
                // compares ProductLocationID, so two distinct objects for one location are also
                // caught.
                if (value != null && SelectedFromLocation != null &&
                        value.ProductLocationID == SelectedFromLocation.ProductLocationID)
                {
                    if (!IsUnitTest) _messageBoxService.ShowInformation(
                        "Please select a different location to transfer to");
                    return;
                }
                _selectedToLocation = value;
                // The destination is fixed once chosen: its picker is disabled and the lines grid
                // is enabled, even if the dialog that follows is cancelled.
                ToLocationIsEnabled = false;
                TransactionLinesIsEnabled = true;

                ToVM.CurrentLocation = value;
                ToVM.ContactDetail = value.AddressDetail;

                // Same dialog flow as the source picker, but it runs whatever SilentLocationChange
                // holds.
                ManageLocationTransactionsVM = new ManageReceiveProductsTransactionsViewModel(value);
                bool? result = _uiVisualizerService.ShowDialog(
                        ViewTypes.GenericWindowView, ManageLocationTransactionsVM);
                TransactionSelection_Completed(result);

                NotifyPropertyChanged(_selectedToLocationEventArgs);
            }
        }
        #endregion

        #region ProductLocationContactViewModels
        /// <summary>
        /// Contact details for the source side. TransactionSelection_Completed replaces
        /// ContactDetail with a stored or blank address, and SaveOptionalAddress writes it back
        /// during a save.
        /// </summary>
        private ProductLocationContactViewModel _fromVM;

        /// <summary>
        /// The <see cref="FromVM" /> property's name.
        /// </summary>
        public static readonly PropertyChangedEventArgs _fromVMEventArgs =
            InfObservableHelper.CreateArgs<ReceiveProductsViewModel>(x => x.FromVM);

        /// <summary>
        /// Gets or sets the from location contact view model.
        /// </summary>
        /// <value>The from location contact view model.</value>
        public ProductLocationContactViewModel FromVM
        {
            get
            {
                // Built on first read, so FromVM is never null when the location and transaction
                // code sets its properties.
                if (_fromVM == null) { _fromVM = new ProductLocationContactViewModel(); }
                return _fromVM;
            }
            set
            {
                if (_fromVM == value) return;
                _fromVM = value;
                NotifyPropertyChanged(_fromVMEventArgs);
            }
        }

        /// <summary>
        /// Contact details for the destination side, filled from the chosen location's address in
        /// the SelectedToLocation setter.
        /// </summary>
        private ProductLocationContactViewModel _toVM;

        /// <summary>
        /// The <see cref="ToVM" /> property's name.
        /// </summary>
        public static readonly PropertyChangedEventArgs _toVMEventArgs =
            InfObservableHelper.CreateArgs<ReceiveProductsViewModel>(x => x.ToVM);

        /// <summary>
        /// Gets or sets the to location contact view model.
        /// </summary>
        /// <value>The to location contact view model.</value>
        public ProductLocationContactViewModel ToVM
        {
            get
            {
                if (_toVM == null) { _toVM = new ProductLocationContactViewModel(); }
                return _toVM;
            }
            set
            {
                if (_toVM == value) return;
                _toVM = value;
                NotifyPropertyChanged(_toVMEventArgs);
            }
        }
        #endregion

        #region ManageLocationTransactionsVM ViewModel

        /// <summary>
        /// The transaction chooser shown after a location is picked. TransactionSelection_Completed
        /// reads its ButtonSelection and SelectedTransaction.
        /// </summary>
        private ManageReceiveProductsTransactionsViewModel _manageLocationTransactionsVM;

        /// <summary>
        /// The <see cref="ManageLocationTransactionsVM" /> property's name.
        /// </summary>
        public static readonly PropertyChangedEventArgs _manageLocationTransactionsVMEventArgs =
            InfObservableHelper.CreateArgs<ReceiveProductsViewModel>(x => x.ManageLocationTransactionsVM);

        /// <summary>
        /// Gets or sets the manage location transactions VM.
        /// </summary>
        /// <value>
        /// The manage location transactions VM.
        /// </value>
        public ManageReceiveProductsTransactionsViewModel ManageLocationTransactionsVM
        {
            get { return _manageLocationTransactionsVM; }
            set
            {
                if (_manageLocationTransactionsVM == value) return;
                _manageLocationTransactionsVM = value;
                NotifyPropertyChanged(_manageLocationTransactionsVMEventArgs);
            }
        }
        #endregion

        /// <summary>
        /// Guard flag read only by the SelectedFromLocation setter. It is set true at the start of
        /// TransactionSelection_Completed's work and false at its end.
        /// </summary>
        private bool _silentLocationChange;

        /// <summary>
        /// The <see cref="SilentLocationChange" /> property's name.
        /// </summary>
        public static readonly PropertyChangedEventArgs _silentLocationChangeEventArgs =
            InfObservableHelper.CreateArgs<ReceiveProductsViewModel>(x => x.SilentLocationChange);

        /// <summary>
        /// Gets or sets a value indicating whether [silent location change].
        /// </summary>
        /// <value>
        ///   <c>true</c> if [silent location change]; otherwise, <c>false</c>.
        /// </value>
        public bool SilentLocationChange
        {
            get { return _silentLocationChange; }
            set
            {
                if (_silentLocationChange == value) return;
                _silentLocationChange = value;
                NotifyPropertyChanged(_silentLocationChangeEventArgs);
            }
        }

        /// <summary>
        /// Enables the source-location picker. It is false until a transaction is added or edited,
        /// and false again once a source is chosen.
        /// </summary>
        private bool _fromLocationIsEnabled;

        /// <summary>
        /// The <see cref="FromLocationIsEnabled" /> property's name.
        /// </summary>
        public static readonly PropertyChangedEventArgs _fromLocationIsEnabledEventArgs =
            InfObservableHelper.CreateArgs<ReceiveProductsViewModel>(x => x.FromLocationIsEnabled);

        /// <summary>
        /// Gets or sets a value indicating whether [from location is enabled].
        /// </summary>
        public bool FromLocationIsEnabled
        {
            get { return _fromLocationIsEnabled; }
            set
            {
                if (_fromLocationIsEnabled == value) return;
                _fromLocationIsEnabled = value;
                NotifyPropertyChanged(_fromLocationIsEnabledEventArgs);
            }
        }

        private bool _toLocationIsEnabled;

        /// <summary>
        /// The <see cref="ToLocationIsEnabled" /> property's name.
        /// </summary>
        public static readonly PropertyChangedEventArgs _toLocationIsEnabledEventArgs =
               InfObservableHelper.CreateArgs<ReceiveProductsViewModel>(x => x.ToLocationIsEnabled);

        /// <summary>
        /// Gets or sets a value indicating whether [to location is enabled].
        /// </summary>
        public bool ToLocationIsEnabled
        {
            get { return _toLocationIsEnabled; }
            set
            {
                if (_toLocationIsEnabled == value) return;
                _toLocationIsEnabled = value;
                NotifyPropertyChanged(_toLocationIsEnabledEventArgs);
            }
        }

        /// <summary>
        /// Column heading for tax-inclusive amounts, built on first read from the configured tax
        /// name.
        /// </summary>
        private string _taxInclusiveText;

        /// <summary>
        /// The <see cref="TaxInclusiveText" /> property's name.
        /// </summary>
        public static readonly PropertyChangedEventArgs _taxInclusiveTextEventArgs =
            ObservableHelper.CreateArgs<AddEditProductViewModel>(x => x.TaxInclusiveText);

        /// <summary>
        /// Gets or sets a value indicating whether text inclusive of tax shows. This is for the heading in the list.
        /// </summary>
        public string TaxInclusiveText
        {
            get
            {
                if (_taxInclusiveText == null)
                {
                    // With a tax name of "VAT" the heading reads "VAT Inclusive". The value is
                    // assigned through the property, not the field, so a change notification is
                    // raised from inside the getter.
                    string taxText = this.CurrentApplicationSettingContext.Financials_TaxName;
                    this.TaxInclusiveText = string.Format("{0} Inclusive", taxText);
                }
                return _taxInclusiveText;
            }
            set
            {
                if (_taxInclusiveText == value) return;
                _taxInclusiveText = value;
                NotifyPropertyChanged(_taxInclusiveTextEventArgs);
            }
        }

        private string _taxExclusiveText;

        /// <summary>
        /// The <see cref="TaxExclusiveText" /> property's name.
        /// </summary>
        public static readonly PropertyChangedEventArgs _taxExclusiveTextEventArgs =
            ObservableHelper.CreateArgs<AddEditProductViewModel>(x => x.TaxExclusiveText);

        /// <summary>
        /// Gets or sets a value indicating whether text exclusive of tax shows. This is for the heading in the list.
        /// </summary>
        public string TaxExclusiveText
        {
            get
            {
                if (_taxExclusiveText == null)
                {
                    // Same pattern as TaxInclusiveText: a tax name of "VAT" gives "VAT Exclusive",
                    // with a notification raised from the getter.
                    string taxText = this.CurrentApplicationSettingContext.Financials_TaxName;
                    this.TaxExclusiveText = string.Format("{0} Exclusive", taxText);
                }
                return _taxExclusiveText;
            }
            set
            {
                if (_taxExclusiveText == value) return;
                _taxExclusiveText = value;
                NotifyPropertyChanged(_taxExclusiveTextEventArgs);
            }
        }

        private string _taxText;

        /// <summary>
        /// The <see cref="TaxText" /> property's name.
        /// </summary>
        public static readonly PropertyChangedEventArgs _taxTextEventArgs =
            InfObservableHelper.CreateArgs<ReceiveProductsViewModel>(x => x.TaxText);

        /// <summary>
        /// Gets or sets a value indicating whether text of 'tax'. This is for the heading in the list.
        /// </summary>
        public string TaxText
        {
            get
            {
                if (_taxText == null)
                {
                    // Caches the tax name itself. Unlike the two headings above, the field is set
                    // directly, so the first read raises no notification.
                    _taxText = this.CurrentApplicationSettingContext.Financials_TaxName;
                }
                return _taxText;
            }
            set
            {
                if (_taxText == value) return;
                _taxText = value;
                NotifyPropertyChanged(_taxTextEventArgs);
            }
        }

        /// <summary>
        /// Sum of the line totals of product lines. It is set only by CalculateTaxTotals and saved
        /// as the transaction's TransactionTotal.
        /// </summary>
        private decimal _totalTaxExclusive;

        /// <summary>
        /// The <see cref="TotalTaxExclusive" /> property's name.
        /// </summary>
        public static readonly PropertyChangedEventArgs _totalTaxExclusiveEventArgs =
            InfObservableHelper.CreateArgs<ReceiveProductsViewModel>(x => x.TotalTaxExclusive);

        /// <summary>
        /// Gets or sets the total tax exclusive.
        /// </summary>
        /// <value>The total tax exclusive.</value>
        public decimal TotalTaxExclusive
        {
            get { return _totalTaxExclusive; }
            set
            {
                if (_totalTaxExclusive == value) return;
                _totalTaxExclusive = value;
                NotifyPropertyChanged(_totalTaxExclusiveEventArgs);
            }
        }

        /// <summary>
        /// TotalTaxExclusive plus TotalTax, recomputed at the end of CalculateTaxTotals.
        /// </summary>
        private decimal _totalTaxInclusive;

        /// <summary>
        /// The <see cref="TotalTaxInclusive" /> property's name.
        /// </summary>
        public static readonly PropertyChangedEventArgs _totalTaxInclusiveEventArgs =
        InfObservableHelper.CreateArgs<ReceiveProductsViewModel>(x => x.TotalTaxInclusive);

        /// <summary>
        /// Gets or sets the total tax inclusive.
        /// </summary>
        /// <value>The total tax inclusive.</value>
        public decimal TotalTaxInclusive
        {
            get { return _totalTaxInclusive; }
            set
            {
                if (_totalTaxInclusive == value) return;
                _totalTaxInclusive = value;
                NotifyPropertyChanged(_totalTaxInclusiveEventArgs);
            }
        }

        /// <summary>
        /// Sum of per-line tax. CalculateTaxTotals builds it up through the property, and it is
        /// saved as the transaction's TaxAmount.
        /// </summary>
        private decimal _totalTax;

        /// <summary>
        /// The <see cref="TotalTax" /> property's name.
        /// </summary>
        public static readonly PropertyChangedEventArgs _totalTaxEventArgs =
            InfObservableHelper.CreateArgs<ReceiveProductsViewModel>(x => x.TotalTax);

        /// <summary>
        /// Gets or sets the total tax.
        /// </summary>
        /// <value>The total tax.</value>
        public decimal TotalTax
        {
            get { return _totalTax; }
            set
            {
                if (_totalTax == value) return;
                _totalTax = value;
                NotifyPropertyChanged(_totalTaxEventArgs);
            }
        }

        /// <summary>
        /// The receive transaction being edited. After each save it is replaced by the object the
        /// products client returns.
        /// </summary>
        private DOProductTransaction _currentTransaction;

        /// <summary>
        /// The <see cref="CurrentTransaction" /> property's name.
        /// </summary>
        public static readonly PropertyChangedEventArgs _currentTransactionEventArgs =
             InfObservableHelper.CreateArgs<ReceiveProductsViewModel>(x => x.CurrentTransaction);

        /// <summary>
        /// Gets or sets the current transaction.
        /// </summary>
        /// <value>The current transaction.</value>
        public DOProductTransaction CurrentTransaction
        {
            get { return _currentTransaction; }
            set
            {
                if (_currentTransaction == value) return;
                _currentTransaction = value;

                // Copies the transaction's notes into the shared PublicNotes wrapper. Null or
                // whitespace-only notes become an empty string, while a stored "-" (what an empty
                // save writes) is shown as "-".
                if (!string.IsNullOrWhiteSpace(value.PublicNotes))
                {
                    PublicNotes.DataValue = value.PublicNotes;
                }
                else
                {
                    PublicNotes.DataValue = string.Empty;
                }

                NotifyPropertyChanged(_currentTransactionEventArgs);
            }
        }

        /// <summary>
        /// Editable lines of CurrentTransaction. The last entry is normally a blank line for typing
        /// the next product (see AddNewTransactionLine and CheckIfLastLine).
        /// </summary>
        private ObservableCollection<DOProductTransactionLine> _transactionLines;

        /// <summary>
        /// The <see cref="TransactionLines" /> property's name.
        /// </summary>
        public static readonly PropertyChangedEventArgs _transactionLinesEventArgs =
                InfObservableHelper.CreateArgs<ReceiveProductsViewModel>(x => x.TransactionLines);

        /// <summary>
        /// Gets or sets the transaction lines.
        /// </summary>
        /// <value>The transaction lines.</value>
        public ObservableCollection<DOProductTransactionLine> TransactionLines
        {
            get
            {
                if (_transactionLines == null)
                {
                    // The field is assigned before AddNewTransactionLine runs, so that method's
                    // own read of TransactionLines finds the collection instead of recursing.
                    // While CurrentTransaction is null no line is added, so a read before any
                    // transaction exists yields an empty list.
                    _transactionLines = new ObservableCollection<DOProductTransactionLine>();
                    AddNewTransactionLine();
                }
                return _transactionLines;
            }
            set
            {
                if (_transactionLines == value) return;
                // Lines loaded from storage may carry only a product code. The product is fetched
                // by code for each such line so that later steps have its tax and serial settings.
                // Lines with no code, such as blank or cleared lines, are skipped.
                _transactionLines = value;

                // populate the product object where needed
                foreach (var line in _transactionLines)
                {
                    if (line.ProductObject == null && !string.IsNullOrWhiteSpace(line.ProductCode))
                        line.ProductObject =
                            CurrentClientHelper.ClientProducts.GetProductByProductCode(line.ProductCode);
                }

                NotifyPropertyChanged(_transactionLinesEventArgs);
            }
        }

        /// <summary>
        /// The line that the code, note, GL, serial and delete commands act on. It defaults to the
        /// first line while nothing is chosen.
        /// </summary>
        private DOProductTransactionLine _selectedTransactionLine;

        /// <summary>
        /// The <see cref="SelectedTransactionLine" /> property's name.
        /// </summary>
        public static readonly PropertyChangedEventArgs _selectedTransactionLineEventArgs =
                InfObservableHelper.CreateArgs<ReceiveProductsViewModel>(x => x.SelectedTransactionLine);

        /// <summary>
        /// Gets or sets the selected transaction line.
        /// </summary>
        /// <value>The selected transaction line.</value>
        public DOProductTransactionLine SelectedTransactionLine
        {
            get
            {
                if (_selectedTransactionLine == null)
                {
                    // FirstOrDefault leaves this null for an empty list, which keeps the delete
                    // and serial-number commands disabled.
                    _selectedTransactionLine = TransactionLines.FirstOrDefault();
                }
                return _selectedTransactionLine;
            }
            set
            {
                if (_selectedTransactionLine == value) return;
                _selectedTransactionLine = value;
                NotifyPropertyChanged(_selectedTransactionLineEventArgs);
            }
        }

        /// <summary>
        /// Enables the lines grid. It is set true when a destination is chosen and again after a
        /// transaction is added or edited.
        /// </summary>
        private bool _transactionLinesIsEnabled;

        /// <summary>
        /// The <see cref="TransactionLinesIsEnabled" /> property's name.
        /// </summary>
        public static readonly PropertyChangedEventArgs _transactionLinesIsReadOnlyEventArgs =
            InfObservableHelper.CreateArgs<ReceiveProductsViewModel>(x => x.TransactionLinesIsEnabled);

        /// <summary>
        /// Gets or sets a value indicating whether [transaction lines is enabled].
        /// </summary>
        public bool TransactionLinesIsEnabled
        {
            get { return _transactionLinesIsEnabled; }
            set
            {
                if (_transactionLinesIsEnabled == value) return;
                _transactionLinesIsEnabled = value;
                NotifyPropertyChanged(_transactionLinesIsReadOnlyEventArgs);
            }
        }

        #region product lookup

        /// <summary>
        /// Product search shown when a typed code does not match exactly one barcode.
        /// </summary>
        private EntityLookupViewModel _productLookupVM;

        /// <summary>
        /// The <see cref="ProductLookupVM" /> property's name.
        /// </summary>
        public static readonly PropertyChangedEventArgs _productLookupVMEventArgs =
            InfObservableHelper.CreateArgs<ReceiveProductsViewModel>(x => x.ProductLookupVM);

        /// <summary>
        /// Gets or sets the entity lookup VM.
        /// </summary>
        /// <value>The entity lookup VM.</value>
        public EntityLookupViewModel ProductLookupVM
        {
            get
            {
                if (_productLookupVM == null)
                {
                    // A new lookup is set to product search, closes itself on selection, and runs
                    // its lookup command once at creation. ExecuteCodeCommand assigns null first
                    // so these steps run again for each search.
                    _productLookupVM = new EntityLookupViewModel();
                    _productLookupVM.EntityLookupType =
                        LookupGridType.LookupGridProduct;
                    _productLookupVM.AutoClose = true;
                    _productLookupVM.LookupEntityCommand.Execute(true);
                }
                return _productLookupVM;
            }
            set
            {
                if (_productLookupVM == value) return;
                _productLookupVM = value;
                NotifyPropertyChanged(_productLookupVMEventArgs);
            }
        }

        #endregion

        #region Serial Number Sales View Model

        /// <summary>
        /// Serial-number picker, replaced by a new instance on every run of
        /// ExecuteSerialNumberCommand.
        /// </summary>
        private AddEditSerialNumbersViewModel _serialNumbersVM;

        /// <summary>
        /// The <see cref="SerialNumbersVM" /> property's name.
        /// </summary>
        public static readonly PropertyChangedEventArgs _serialNumbersVMEventArgs =
            InfObservableHelper.CreateArgs<ReceiveProductsViewModel>(x => x.SerialNumbersVM);

        /// <summary>
        /// Gets or sets the serial numbers VM.
        /// </summary>
        public AddEditSerialNumbersViewModel SerialNumbersVM
        {
            get { return _serialNumbersVM; }
            set
            {
                if (_serialNumbersVM == value) return;
                _serialNumbersVM = value;
                NotifyPropertyChanged(_serialNumbersVMEventArgs);
            }
        }

        #endregion

        #region Select product pricing

        /// <summary>
        /// Pricing selector, built on first read.
        /// </summary>
        private SelectProductPricingViewModel _selectProductPricingVM;

        /// <summary>
        /// The <see cref="SelectProductPricingVM" /> property's name.
        /// </summary>
        public static readonly PropertyChangedEventArgs _selectProductPricingVMEventArgs =
            InfObservableHelper.CreateArgs<ReceiveProductsViewModel>(x => x.SelectProductPricingVM);

        /// <summary>
        /// Gets or sets the select product pricing VM.
        /// </summary>
        /// <value>The select product pricing VM.</value>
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
                if (_selectProductPricingVM == value) return;
                _selectProductPricingVM = value;
                NotifyPropertyChanged(_selectProductPricingVMEventArgs);
            }
        }

        #endregion

        #region GL lookup VM

        /// <summary>
        /// Chart-of-accounts lookup for ExecuteGLLookupCommand. That command assigns null first, so
        /// each use gets a freshly built instance.
        /// </summary>
        private EntityLookupViewModel _glLookupVM;

        /// <summary>
        /// The <see cref="GLLookupVM" /> property's name.
        /// </summary>
        public static readonly PropertyChangedEventArgs _glLookupVMEventArgs =
            InfObservableHelper.CreateArgs<ReceiveProductsViewModel>(x => x.GLLookupVM);

        /// <summary>
        /// Gets or sets the select GL lookup VM.
        /// </summary>
        /// <value>The select GL lookup VM.</value>
        public EntityLookupViewModel GLLookupVM
        {
            get
            {
                if (_glLookupVM == null)
                {
                    _glLookupVM = new EntityLookupViewModel();
                    _glLookupVM.EntityLookupType = LookupGridType.LookupGridFinChartOfAccount;
                }
                return _glLookupVM;
            }
            set
            {
                if (_glLookupVM == value) return;
                _glLookupVM = value;
                NotifyPropertyChanged(_glLookupVMEventArgs);
            }
        }

        #endregion

        #region Transaction number auto generate

        /// <summary>
        /// Order-number editor for the audit number type above. Edit mode seeds NextAutoNumber with
        /// the stored order number, and SaveTransactionsAndLines copies it back to the transaction.
        /// </summary>
        private AutoGenerateNumberViewModel _orderNumberVM;

        /// <summary>
        /// The <see cref="OrderNumberVM" /> property's name.
        /// </summary>
        public static readonly PropertyChangedEventArgs _orderNumberVMEventArgs =
            InfObservableHelper.CreateArgs<ReceiveProductsViewModel>(x => x.OrderNumberVM);

        /// <summary>
        /// Gets or sets the order number VM.
        /// </summary>
        public AutoGenerateNumberViewModel OrderNumberVM
        {
            get
            {
                if (_orderNumberVM == null)
                {
                    _orderNumberVM = new AutoGenerateNumberViewModel();
                    _orderNumberVM.AutoNumType = _currentAuditNumType;
                }
                return _orderNumberVM;
            }
            set
            {
                if (_orderNumberVM == value) return;
                _orderNumberVM = value;
                NotifyPropertyChanged(_orderNumberVMEventArgs);
            }
        }
        #endregion

        /// <summary>
        /// Gets the delete line command.
        /// </summary>
        public SimpleCommand<object, object> DeleteLineCommand { get; private set; }

        private bool CanExecuteDeleteLineCommand { get { return SelectedTransactionLine != null; } }

        /// <summary>
        /// Removes the selected line from the grid and refreshes totals. Nothing happens when no
        /// line is selected.
        /// </summary>
        private void ExecuteDeleteLineCommand()
        {
            try
            {
                if (SelectedTransactionLine != null)
                {
                    // A line with an ID above zero already exists in storage, so it is flagged
                    // deleted and saved before leaving the grid. An unsaved line with ID 0 is only
                    // removed from the collection.
                    if (SelectedTransactionLine.ProductTransactionLineID > 0)
                    {
                        SelectedTransactionLine.IsDeleted = true;
                        this.CurrentClientHelper.ClientProducts.SaveProductTransactionLine(SelectedTransactionLine);
                    }

                    TransactionLines.Remove(SelectedTransactionLine);
                    // Totals are recomputed from the lines that remain.
                    CalculateTaxTotals();
                }
            }
            catch (Exception ex)
            {
                // Every command here shares this error path: the exception goes to
                // ExceptionHelper.CheckExceptionType with GlobalException, its message is shown
                // outside unit tests, and it is logged under the UI category.
                ExceptionHelper.CheckExceptionType(ex, typeof(GlobalException));
                if (!IsUnitTest) _messageBoxService.ShowError(ex.Message);
                this.CurrentClientHelper.ClientAudit.LogException(ex, EventCategory.UI);
            }
        }

        /// <summary>
        /// Gets the code command.
        /// </summary>
        public SimpleCommand<object, object> CodeCommand { get; private set; }

        private bool CanExecuteCodeCommand { get { return true; } }

        /// <summary>
        /// Resolves the text typed in the selected line's code. "/N" starts a note; otherwise an
        /// exact barcode match is used, or failing that a search dialog is offered.
        /// </summary>
        private void ExecuteCodeCommand()
        {
            try
            {
                string barCode = SelectedTransactionLine.ProductCode;
                // Matches "/N" or "/n" after trimming; any other text is treated as a product
                // code. A null code or no selected line throws here and ends in the catch block.
                if (barCode.Trim() == "/N" || barCode.Trim() == "/N".ToLower())
                {
                    InsertNoteCommand.Execute(true);
                }
                else
                {
                    // search for the product by code.
                    List<DOProduct> products =
                        this.CurrentClientHelper.ClientProducts.GetProductsByBarcode(barCode);

                    // Only a single match is applied directly. Zero or several matches, or a blank
                    // code, fall through to the description search; for example a barcode shared
                    // by two products opens the search dialog.
                    if (products != null && products.Count == 1 && !string.IsNullOrWhiteSpace(barCode))
                    {
                        // 1 match, let's populate and continue
                        this.SetChosenProduct(products[0]);
                    }
                    else
                    {
                        // search for the product by description 
                        long productCount;
                        // Asks for one page of at most 10 results only to learn productCount; the
                        // returned products are not used. With no matches nothing happens and the
                        // line keeps the typed code.
                        this.CurrentClientHelper.ClientProducts.SearchProductsPaged(true, true, barCode, 0, 10,
                            out productCount, LookupGridType.LookupGridProduct);
                        if (productCount > 0)
                        {
                            // Assigning null makes the getter build, configure and run a new
                            // lookup, which is then seeded with the typed text.
                            this.ProductLookupVM = null; // make sure there is a new instance
                            this.ProductLookupVM.EntityLookup.SearchString(barCode);
                            bool? result = _uiVisualizerService.ShowDialog(ViewTypes.
                                EntityLookupSearchView, this.ProductLookupVM
                                );
                            // Only an OK result (true) applies the pick. Cancel or closing the
                            // window gives false or null and leaves the line unchanged.
                            if (result.HasValue && result.Value)
                            {
                                this.ProductLookupVM.Entity = this.ProductLookupVM.EntityLookup.
                                    GetEntity(false, string.Empty);
                                this.SetChosenProduct((DOProduct)this.ProductLookupVM.Entity);
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                ExceptionHelper.CheckExceptionType(ex, typeof(GlobalException));
                if (!IsUnitTest) _messageBoxService.ShowError(ex.Message);
                this.CurrentClientHelper.ClientAudit.LogException(ex, EventCategory.UI);
            }
        }

        /// <summary>
        /// Gets the save command.
        /// </summary>
        public SimpleCommand<object, object> SaveCommand { get; private set; }

        private bool CanExecuteSaveCommand { get { return true; } }

        /// <summary>
        /// Saves without posting and closes the workspace. If the save is refused because the
        /// transaction is stale or locked, the workspace stays open.
        /// </summary>
        private void ExecuteSaveCommand()
        {
            try
            {
                if (this.SaveOrProcessTransaction(false))
                {
                    if (!IsUnitTest) _messageBoxService.ShowInformation("The product transaction saved successfully");
                    this.CloseWorkSpaceCommand.Execute(true);
                }
            }
            catch (Exception ex)
            {
                ExceptionHelper.CheckExceptionType(ex, typeof(GlobalException));
                if (!IsUnitTest) _messageBoxService.ShowError(ex.Message);
                this.CurrentClientHelper.ClientAudit.LogException(ex, EventCategory.UI);
            }
        }

        /// <summary>
        /// Gets the process command.
        /// </summary>
        public SimpleCommand<object, object> ProcessCommand { get; private set; }

        private bool CanExecuteProcessCommand { get { return true; } }

        private void ExecuteProcessCommand()
        {
            try
            {
                // Posting runs only after a successful save and uses the transaction object that
                // the save returned.
                if (this.SaveOrProcessTransaction(true))
                {
                    this.CurrentClientHelper.ClientProducts
                        .PostReceiveProductAtomic(this.CurrentTransaction);
                    if (!IsUnitTest) _messageBoxService.ShowInformation("Receive products successful");
                    // The workspace closes only after both save and post succeed. An exception
                    // from posting skips this and goes to the catch block.
                    this.CloseWorkSpaceCommand.Execute(true);
                }
            }
            catch (Exception ex)
            {
                ExceptionHelper.CheckExceptionType(ex, typeof(GlobalException));
                if (!IsUnitTest) _messageBoxService.ShowError(ex.Message);
                this.CurrentClientHelper.ClientAudit.LogException(ex, EventCategory.UI);
            }
        }

        /// <summary>
        /// Gets the GL lookup command.
        /// </summary>
        public SimpleCommand<object, object> GLLookupCommand { get; private set; }

        private bool CanExecuteGLLookupCommand { get { return true; } }

        /// <summary>
        /// Lets the user replace the selected line's code with an account code picked from the
        /// chart-of-accounts lookup, which is seeded with the current code.
        /// </summary>
        private void ExecuteGLLookupCommand()
        {
            try
            {
                string searchString = SelectedTransactionLine.ProductCode;

                // Assigning null makes the getter build a new lookup, which is then given a
                // workspace and the search text before it is shown.
                this.GLLookupVM = null; // make sure there is a new instance
                this.GLLookupVM.EntityLookup.AddWorkspace();
                this.GLLookupVM.EntityLookup.SearchString(searchString);
                bool? result = _uiVisualizerService.ShowDialog(ViewTypes.
                    EntityLookupSearchView, this.GLLookupVM
                    );
                if (result.HasValue && result.Value)
                {
                    // Only the code is changed. Product, tax and totals on the line are not
                    // touched here.
                    SelectedTransactionLine.ProductCode = GLLookupVM.EntityLookup.GetEntityCode();
                }
            }
            catch (Exception ex)
            {
                ExceptionHelper.CheckExceptionType(ex, typeof(GlobalException));
                if (!IsUnitTest) _messageBoxService.ShowError(ex.Message);
                this.CurrentClientHelper.ClientAudit.LogException(ex, EventCategory.UI);
            }

        }

        /// <summary>
        /// Gets the insert note command.
        /// </summary>
        public SimpleCommand<object, object> InsertNoteCommand { get; private set; }

        private bool CanExecuteInsertNoteCommand { get { return true; } }

        /// <summary>
        /// Turns the selected line into a free-text note line after the user confirms a description
        /// in the note editor.
        /// </summary>
        private void ExecuteInsertNoteCommand()
        {
            try
            {
                // Assigning null makes the getter build an empty editor, so an earlier note's text
                // is not carried over.
                TransactionLineNoteVM = null; // make sure there is a new instance
                this.TransactionLineNoteVM.CurrentViewMode = ViewMode.AddNew;
                TransactionLineNoteVM.DisplayName = "Enter Note";
                bool? result = _uiVisualizerService.ShowDialog(ViewTypes.GenericWindowView,
                    this.TransactionLineNoteVM);

                if (result.HasValue && result.Value)
                {
                    // The note text becomes both the line's description and its notes.
                    SelectedTransactionLine.ProductDescription = this.TransactionLineNoteVM.Description.DataValue;
                    SelectedTransactionLine.Notes = this.TransactionLineNoteVM.Description.DataValue;
                    // "/N" is the same marker ExecuteCodeCommand looks for. Quantity and rate are
                    // zeroed and the line is recalculated before the transaction totals are
                    // refreshed.
                    SelectedTransactionLine.ProductCode = "/N";
                    SelectedTransactionLine.TransactionLineType = ProductTransactionLineType.OpenText;
                    SelectedTransactionLine.Quantity = 0;
                    SelectedTransactionLine.Rate = 0;
                    SelectedTransactionLine.Recalculate();
                    this.CalculateTaxTotals();
                }
            }
            catch (Exception ex)
            {
                ExceptionHelper.CheckExceptionType(ex, typeof(GlobalException));
                if (!IsUnitTest) _messageBoxService.ShowError(ex.Message);
                this.CurrentClientHelper.ClientAudit.LogException(ex, EventCategory.UI);
            }

        }

        /// <summary>
        /// Gets the serial number command.
        /// </summary>
        public SimpleCommand<object, object> SerialNumberCommand { get; private set; }

        private bool CanExecuteSerialNumberCommand { get { return SelectedTransactionLine != null; } }

        /// <summary>
        /// Opens the serial-number picker for the selected line and stores the chosen serials on it
        /// when the user confirms.
        /// </summary>
        private void ExecuteSerialNumberCommand()
        {
            try
            {
                SerialNumbersVM = new AddEditSerialNumbersViewModel();
                // IsReadOnlyInStock is passed as true to the picker.
                SerialNumbersVM.IsReadOnlyInStock = true;

                // Existing selections are copied into a new collection, so the line's own list is
                // not changed until the user confirms.
                if (SelectedTransactionLine.StockSerials != null)
                {
                    SerialNumbersVM.SelectedSerialNumbers =
                      new ObservableCollection<DOProductStockSerial>(SelectedTransactionLine.StockSerials);
                }

                // retrieve the available serials at the location that receives this product
                SerialNumbersVM.OriginalInStockSerialNumbers =
                    this.CurrentClientHelper.ClientProducts.GetProductStockSerialByLocationAndProductID
                        (SelectedToLocation.ProductLocationID, SelectedTransactionLine.ProductIDReference);

                // this will join the serial with selected items, to make sure that we do not end up with duplicates
                SerialNumbersVM.RefreshInStockSerialNumbers();

                // Cancelling leaves the line's serials as they were before the dialog opened.
                bool? result = _uiVisualizerService.ShowDialog(ViewTypes.GenericWindowView,
                    this.SerialNumbersVM);

                // On OK the line gets a new list built from the dialog's selections.
                if (result.HasValue && result.Value)
                {
                    // update serials with selections
                    SelectedTransactionLine.StockSerials =
                        SerialNumbersVM.SelectedSerialNumbers.ToList();
                }
            }
            catch (Exception ex)
            {
                ExceptionHelper.CheckExceptionType(ex, typeof(GlobalException));
                if (!IsUnitTest) _messageBoxService.ShowError(ex.Message);
                this.CurrentClientHelper.ClientAudit.LogException(ex, EventCategory.UI);
            }

        }

        /// <summary>
        /// Checks the if last line.
        /// </summary>
        public void CheckIfLastLine()
        {
            // When the selected line is the last line, a blank line is appended after it so an
            // empty row always follows the one being edited. Nothing happens when no line is
            // selected.
            if (SelectedTransactionLine != null &&
                    SelectedTransactionLine == TransactionLines.Last()) AddNewTransactionLine();
        }

        /// <summary>
        /// Adds the new transaction line.
        /// </summary>
        public void AddNewTransactionLine()
        {
            // Does nothing until a transaction exists, because each new line is created with the
            // transaction's ID.
            if (CurrentTransaction != null)
            {
                var line = this.CurrentClientHelper.ClientProducts.
                    CreateProductTransactionLine(
                    this.CurrentTransaction.ProductTransactionID, 0);
                // New lines start with the configured default quantity.
                line.Quantity = CurrentApplicationSettingContext.Products_DefaultInvoiceQuantity;
                // Inserting at Count appends the line to the end of the grid.
                TransactionLines.Insert(TransactionLines.Count, line);
            }
        }

        /// <summary>
        /// Calculates the total of all lines of tax in in the transaction.
        /// </summary>
        public void CalculateTaxTotals()
        {
            // Only lines with a product reference count, so lines with ProductIDReference 0 are
            // skipped. Per-line tax is total / 100 × Rate, which treats Rate as a percentage. For
            // example, a line total of 200 with Rate 15 adds 30 of tax, giving an exclusive total
            // of 200 and an inclusive total of 230.
            double totalExclusive = 0;
            // TotalTax is reset here and then built up through its property, so a notification is
            // raised for each line that adds tax.
            TotalTax = new decimal(0);
            foreach (var line in TransactionLines)
            {
                if (line.ProductIDReference != 0)
                {
                    totalExclusive = totalExclusive + line.TransactionLineTotal;
                    if (line.TaxRateObject != null)
                    {
                        TotalTax = TotalTax + ((Convert.ToDecimal(line.TransactionLineTotal / 100) * Convert.ToDecimal(line.TaxRateObject.Rate)));
                    }
                    else
                    {
                        // A product line with no tax rate still adds to the exclusive total but
                        // adds no tax. An error is shown for each such line.
                        _messageBoxService.ShowError("There was a problem retrieving the tax rate.");
                    }

                }
            }

            // The exclusive sum is accumulated as double and converted to decimal once here. The
            // inclusive total is then derived from the two stored properties.
            TotalTaxExclusive = (decimal)totalExclusive;
            TotalTaxInclusive = TotalTaxExclusive + TotalTax;
        }

        /// <summary>
        /// Reloads the location list and raises a notification so the pickers rebind.
        /// </summary>
        private void RefreshLocations()
        {
            Locations =
                new ObservableCollection<DOProductLocation>(CurrentClientHelper.ClientProducts.GetProductLocations(false));
        }

        /// <summary>
        /// Applies the transaction dialog's result: it either creates a new receive transaction or
        /// loads a chosen one with its lines, staff and addresses.
        /// </summary>
        private void TransactionSelection_Completed(bool? result)
        {
            // Cancel (false or null) leaves the current transaction, lines and pickers unchanged.
            if (result.HasValue && result.Value)
            {
                // While this flag is set, a source location assigned as a side effect only updates
                // the field and does not reopen the dialog.
                this.SilentLocationChange = true;

                switch (this.ManageLocationTransactionsVM.ButtonSelection)
                {
                    case ManageReceiveProductsTransactionsViewModel.TransactionOption.Add:
                        // Add: a fresh receive transaction with a new lines collection that holds
                        // one blank line, so the totals start at zero.
                        CurrentTransaction = CurrentClientHelper.ClientProducts.
                            CreateProductTransaction(ProductTransactionType.ReceiveInventory);
                        TransactionLines = new ObservableCollection<DOProductTransactionLine>();
                        AddNewTransactionLine();
                        CalculateTaxTotals();

                        TransactionLinesIsEnabled = true;
                        FromLocationIsEnabled = true;
                        // A new transaction starts with a blank source contact, which
                        // SaveOptionalAddress saves only if an address field is filled in.
                        FromVM.ContactDetail =
                           this.CurrentClientHelper.ClientSecurity.CreateContactDetail();
                        // The current session's staff member is recorded as the seller. Its
                        // contact detail is loaded by ID, and the matching staff search result is
                        // chosen by StaffMemberID.
                        CurrentTransaction.SoldByStaffMemberObject =
                            CurrentUserSession.StaffMember;
                        CurrentTransaction.SoldByStaffMemberObject.ContactDetail =
                             this.CurrentClientHelper.ClientSecurity.GetContactDetail(CurrentTransaction.SoldByStaffMemberObject.ContactDetailID);

                        CurrentTransaction.SoldByStaffResult =
                            this.CurrentClientHelper.ClientStaff.SearchStaffMembers(true, true).FirstOrDefault(
                                x => x.StaffMemberID == CurrentTransaction.SoldByStaffID);
                        break;
                    case ManageReceiveProductsTransactionsViewModel.TransactionOption.Edit:
                        // Edit: the chosen transaction is used as is, and any missing staff
                        // member, contact detail or staff search result is fetched.
                        CurrentTransaction = this.ManageLocationTransactionsVM.SelectedTransaction;
                        if (CurrentTransaction.SoldByStaffMemberObject == null)
                        {
                            CurrentTransaction.SoldByStaffMemberObject =
                               this.CurrentClientHelper.ClientStaff.GetStaffMember(CurrentTransaction.SoldByStaffID);
                        }
                        if (CurrentTransaction.SoldByStaffMemberObject.ContactDetail == null)
                        {
                            CurrentTransaction.SoldByStaffMemberObject.ContactDetail =
                             this.CurrentClientHelper.ClientSecurity.GetContactDetail(CurrentTransaction.SoldByStaffMemberObject.ContactDetailID);
                        }

                        if (CurrentTransaction.SoldByStaffResult == null)
                        {
                            CurrentTransaction.SoldByStaffResult =
                                this.CurrentClientHelper.ClientStaff.SearchStaffMembers(true, true).FirstOrDefault(
                                    x => x.StaffMemberID == CurrentTransaction.SoldByStaffID);
                        }

                        // Any exception while reading the staff code, for example when no staff
                        // object was found, is swallowed and DisplayName keeps its earlier value.
                        try
                        {
                            CurrentTransaction.DisplayName = CurrentTransaction.SoldByStaffMemberObject.StaffCode;
                        }
                        catch
                        {
                            // ignored
                        }

                        // Lines already attached to the chosen transaction are reused; otherwise
                        // they are loaded by transaction ID. Either way the TransactionLines
                        // setter fills in missing product objects.
                        if (this.ManageLocationTransactionsVM.SelectedTransaction.TransactionLines != null)
                        {
                            TransactionLines =
                                new ObservableCollection<DOProductTransactionLine>(this.ManageLocationTransactionsVM.SelectedTransaction.TransactionLines);
                        }
                        else
                        {
                            TransactionLines = new ObservableCollection<DOProductTransactionLine>(this.CurrentClientHelper.
                                ClientProducts.GetProductTransactionLinesByTransactionID(
                                ManageLocationTransactionsVM.SelectedTransaction.ProductTransactionID));

                            // For lines loaded from storage the rate is reset to the cost and the
                            // total recomputed. For example, cost 4.50 × quantity 10 gives a line
                            // total of 45.00.
                            if (_currentProdTransType == ProductTransactionType.CreateInvoice ||
                                _currentProdTransType == ProductTransactionType.ReceiveInventory)
                            {
                                foreach (DOProductTransactionLine line in TransactionLines)
                                {
                                    line.Rate = line.Cost;
                                    line.TransactionLineTotal = line.Rate * line.Quantity;
                                }
                            }
                        }

                        // A blank line is appended for entry, and totals are recomputed from the
                        // loaded lines.
                        AddNewTransactionLine();
                        CalculateTaxTotals();

                        // If no staff result was found by staff ID, the fallback picks the first
                        // staff member whose contact detail ID equals the destination address ID.
                        if (CurrentTransaction.SoldByStaffResult == null)
                        {
                            CurrentTransaction.SoldByStaffResult =
                               this.CurrentClientHelper.ClientStaff.SearchStaffMembers(true, true).FirstOrDefault(
                                    x => x.ContactDetailID == CurrentTransaction.LocationToAddressID);
                        }

                        // A source address ID above zero loads the stored address into FromVM;
                        // otherwise FromVM gets a blank contact.
                        if (CurrentTransaction.LocationFromAddressID > 0)
                        {

                            CurrentTransaction.LocationFromAddressObject = this.CurrentClientHelper.ClientSecurity.
                                GetContactDetail(CurrentTransaction.LocationFromAddressID);

                            FromVM.ContactDetail = CurrentTransaction.LocationFromAddressObject;
                        }
                        else
                        {
                            FromVM.ContactDetail =
                            this.CurrentClientHelper.ClientSecurity.CreateContactDetail();
                        }

                        // The stored order number is shown in the order-number editor, and saving
                        // writes it back from there.
                        OrderNumberVM.NextAutoNumber = CurrentTransaction.OrderNumber;
                        TransactionLinesIsEnabled = true;
                        FromLocationIsEnabled = true;
                        break;
                    // None changes nothing, but the flag below is still reset.
                    case ManageReceiveProductsTransactionsViewModel.TransactionOption.None:
                        // do nothing
                        break;
                }
                // Restores normal source-location behaviour once the transaction state has been
                // set up.
                this.SilentLocationChange = false;
            }
        }

        /// <summary>
        /// Saves the contact shown for one side if any address field is filled in, and records the
        /// saved contact's ID on the transaction.
        /// </summary>
        private void SaveOptionalAddress(ProductLocationDirection locationDirection)
        {
            ProductLocationContactViewModel vm = null;

            if (locationDirection == ProductLocationDirection.From) { vm = this.FromVM; }
            if (locationDirection == ProductLocationDirection.To) { vm = this.ToVM; }

            // None leaves vm null, and this return comes before vm is read.
            if (locationDirection == ProductLocationDirection.None) return;
            if (vm.ContactDetail != null)
            {
                // An address counts as entered if any of street number, address 1, address 2, city
                // or suburb is non-blank. Otherwise nothing is saved and the transaction's address
                // ID is left as it was.
                bool hasDetail = false;
                var contact = vm.ContactDetail;
                if (!string.IsNullOrWhiteSpace(contact.StreetNumber)) { hasDetail = true; }
                if (!string.IsNullOrWhiteSpace(contact.Address1)) { hasDetail = true; }
                if (!string.IsNullOrWhiteSpace(contact.Address2)) { hasDetail = true; }
                if (!string.IsNullOrWhiteSpace(contact.City)) { hasDetail = true; }
                if (!string.IsNullOrWhiteSpace(contact.Suburb)) { hasDetail = true; }

                if (hasDetail)
                {
                    // The ID returned by the save is stored on the contact and then copied to the
                    // transaction's from or to address ID.
                    vm.ContactDetail.ContactDetailID =
                        this.CurrentClientHelper.ClientSecurity.SaveContactDetail(vm.ContactDetail);

                    if (locationDirection == ProductLocationDirection.From)
                    {
                        CurrentTransaction.LocationFromAddressID =
                            vm.ContactDetail.ContactDetailID;
                    }

                    if (locationDirection == ProductLocationDirection.To)
                    {
                        CurrentTransaction.LocationToAddressID =
                            vm.ContactDetail.ContactDetailID;
                    }
                }
            }
        }

        /// <summary>
        /// Copies the screen state onto CurrentTransaction and saves the transaction and its lines
        /// in one call to the products client.
        /// </summary>
        private void SaveTransactionsAndLines(bool isProcess)
        {
            // Decimal totals are stored on the transaction as double.
            CurrentTransaction.TransactionTotal = Convert.ToDouble(TotalTaxExclusive);
            CurrentTransaction.TaxAmount = Convert.ToDouble(TotalTax);

            // The destination ID and address come from the chosen location. Only the From side
            // goes through SaveOptionalAddress here.
            CurrentTransaction.LocationToID = SelectedToLocation.ProductLocationID;
            CurrentTransaction.LocationToAddressID = SelectedToLocation.AddressDetail.ContactDetailID;

            // An empty note is saved as "-", while a whitespace-only note is saved as typed,
            // because IsNullOrEmpty does not treat spaces as empty.
            CurrentTransaction.PublicNotes = string.IsNullOrEmpty(PublicNotes.DataValue)
                                     ? "-"
                                     : PublicNotes.DataValue;

            CurrentTransaction.OrderNumber = OrderNumberVM.NextAutoNumber;

            // save address if included

            SaveOptionalAddress(ProductLocationDirection.From);

            // Every line in the grid is attached, including any blank entry line.
            CurrentTransaction.TransactionLines = TransactionLines.ToList();
            // The returned transaction replaces the current one, which also refreshes PublicNotes
            // through the CurrentTransaction setter.
            CurrentTransaction = this.CurrentClientHelper.ClientProducts.
                        SaveProductTransactionAndLinesAtomic(CurrentTransaction);
        }

        /// <summary>
        /// Returns true only when SaveTransactionsAndLines has run; the Save and Process commands
        /// act only on true.
        /// </summary>
        private bool SaveOrProcessTransaction(bool isProcess)
        {
            bool procceedWithSave = false;
            // The wait cursor stays for the whole lock, check and save, and is cleared even if an
            // exception escapes.
            using (new WaitCursor())
            {
                // An ID above zero means the transaction is already stored, so it is locked and
                // version-checked first. A new transaction (ID 0) is saved directly without a
                // lock.
                if (CurrentTransaction.ProductTransactionID > 0)
                {
                    // If the lock cannot be acquired, nothing is saved and false is returned
                    // without a message.
                    if (CurrentTransaction != null && this.CurrentClientHelper.ClientAudit.
                        AcquireLockByObject1(CurrentTransaction,
                                                CurrentTransaction.ProductTransactionID, true))
                    {
                        try
                        {
                            DOProductTransaction existingTransaction = this.CurrentClientHelper.
                                ClientProducts.GetProductTransactionByID(CurrentTransaction.ProductTransactionID);

                            // A stored Version higher than the loaded one means a newer save
                            // exists; the user is told and false is returned. For example, loaded
                            // version 3 with stored version 4 is stale, while equal versions
                            // proceed.
                            if (existingTransaction.Version > CurrentTransaction.Version)
                            {
                                if (!IsUnitTest) _messageBoxService.ShowInformation("The product transaction is stale");
                            }
                            else
                            {
                                SaveTransactionsAndLines(isProcess);
                                procceedWithSave = true;
                            }
                        }
                        finally
                        {
                            // The lock is released even when the save throws; the exception then
                            // reaches the calling command's catch block.
                            this.CurrentClientHelper.ClientAudit.ReleaseLockByObject1(
                                CurrentTransaction, CurrentTransaction.ProductTransactionID);
                        }
                    }
                }
                else
                {
                    SaveTransactionsAndLines(isProcess);
                    procceedWithSave = true;
                }
            }

            return procceedWithSave;
        }

        /// <summary>
        /// Fills the selected line from a chosen product: type, transaction ID, tax, cost, rate and
        /// serials.
        /// </summary>
        private void SetChosenProduct(DOProduct product)
        {
            // set the transactionline
            SelectedTransactionLine.ProductObject = product;
            SelectedTransactionLine.TransactionLineType = ProductTransactionLineType.Standard;
            SelectedTransactionLine.ProductTransactionID = this.CurrentTransaction.ProductTransactionID;
            // The tax group comes from the product's sell tax group, and the tax rate is looked up
            // for that group as at the transaction date.
            SelectedTransactionLine.TaxGroupID = SelectedTransactionLine.ProductObject.SellTaxGroupID;
            SelectedTransactionLine.TaxRateObject = this.CurrentClientHelper.ClientFinancial.GetTaxRateByTaxGroupID(SelectedTransactionLine.TaxGroupID, CurrentTransaction.TransactionDate);
            SelectedTransactionLine.ProductIDReference = product.ProductID;

            // Cost comes from the configured costing method. Any other setting throws
            // NotImplementedException, which the calling command catches and shows after the
            // earlier fields are already set.
            switch (CurrentApplicationSettingContext.Products_CostingType)
            {
                case ProductCostingType.AverageLandedCost:
                    SelectedTransactionLine.Cost = Convert.ToDouble(product.AverageLandedCost);
                    break;
                case ProductCostingType.LatestLandedCost:
                    SelectedTransactionLine.Cost = Convert.ToDouble(product.LatestLandedCost);
                    break;
                default:
                    throw new NotImplementedException("There must be a costing type set");
            }

            // Pricing levels are fetched only if the product object does not already carry them.
            if (SelectedTransactionLine.ProductObject.PricingLevels == null)
            {
                SelectedTransactionLine.ProductObject.PricingLevels =
                    this.CurrentClientHelper.ClientProducts.GetProductPricingLevelsByProductID(
                        SelectedTransactionLine.ProductIDReference);
            }

            // The rate is set to the cost only when the product has at least one pricing level;
            // otherwise the line keeps its earlier rate.
            if (SelectedTransactionLine.ProductObject.PricingLevels != null &&
                    SelectedTransactionLine.ProductObject.PricingLevels.Count >= 1)
            {
                SelectedTransactionLine.Rate = SelectedTransactionLine.Cost;
            }

            // For a product that tracks purchased serial numbers, the serial picker opens right
            // away.
            if (SelectedTransactionLine.ProductObject.TrackPurchasedSerialNumbers)
            {
                SerialNumberCommand.Execute(true);
            }
        }

        #region manual sale tabs and tab index properties

        /// <summary>
        /// Tab index, cast directly to ProductManualSaleTabs: 1 is Details and 2 is PublicNotes.
        /// Any other number gives an enum value that no case handles.
        /// </summary>
        private int _currentTabIndex;

        /// <summary>
        /// The <see cref="CurrentTabIndex" /> property's name.
        /// </summary>
        public static readonly PropertyChangedEventArgs _currentTabIndexEventArgs =
          ObservableHelper.CreateArgs<ManualSaleProductsViewModel>(x => x.CurrentTabIndex);

        /// <summary>
        /// Gets or sets the index of the current tab.
        /// </summary>
        /// <value>The index of the current tab.</value>
        public int CurrentTabIndex
        {
            get { return _currentTabIndex; }
            set
            {
                if (_currentTabIndex == value) return;
                _currentTabIndex = value;

                // Switching tabs by index runs the ProductManualSaleTab setter, which builds the
                // notes view model the first time index 2 is chosen.
                this.ProductManualSaleTab = (ProductManualSaleTabs)_currentTabIndex;
                NotifyPropertyChanged(_currentTabIndexEventArgs);
            }
        }

        /// <summary>
        /// Represents different tabs of product settings.
        /// </summary>
        public enum ProductManualSaleTabs
        {
            /// <summary>
            /// Details tab
            /// </summary>
            Details = 1,

            /// <summary>
            /// Public notes tab
            /// </summary>
            PublicNotes = 2
        }

        /// <summary>
        /// Starts at the enum default of 0, which is not a member, so the constructor's first
        /// assignment always counts as a change.
        /// </summary>
        private ProductManualSaleTabs _productSettingTab;

        /// <summary>
        /// The <see cref="ProductManualSaleTab" /> property's name.
        /// </summary>
        public static readonly PropertyChangedEventArgs _productSettingTabEventArgs =
            ObservableHelper.CreateArgs<ManualSaleProductsViewModel>(x => x.ProductManualSaleTab);

        /// <summary>
        /// Gets or sets the product setting tab.
        /// </summary>
        /// <value>The product setting tab.</value>
        public ProductManualSaleTabs ProductManualSaleTab
        {
            get { return _productSettingTab; }
            set
            {
                if (_productSettingTab == value) return;
                _productSettingTab = value;

                switch (_productSettingTab)
                {
                    case ProductManualSaleTabs.PublicNotes:
                        // The notes view model is created once, bound to the shared PublicNotes
                        // wrapper and added to ChildVMs. Later visits to the tab reuse it.
                        if (PublicNotesVM == null)
                        {
                            PublicNotesVM = new CombinedNotesViewModel(InfusionEntity.LocationProduct);
                            PublicNotesVM.CurrentViewMode = ViewMode.AddNew;
                            PublicNotesVM.StandardNoteVM.CurrentViewMode = ViewMode.AddNew;
                            PublicNotesVM.Notes = PublicNotes;
                            this.ChildVMs.Add(PublicNotesVM);
                        }
                        break;
                    case ProductManualSaleTabs.Details:
                        // nothing
                        break;
                }
                NotifyPropertyChanged(_productSettingTabEventArgs);
            }
        }
        #endregion
    }
}
