/*
 * Drives the screen that moves stock from one product location to another. Picking a From location
 * opens a dialog of that location's transfer transactions, and TransactionSelection_Completed then
 * either starts a new transaction or loads an existing one with its lines. Only after that is the
 * To location selector enabled, and choosing a To location enables the line grid. Lines are filled
 * through the code, lookup, pricing, serial-number and note commands, and CalculateTaxTotals
 * re-sums the totals after most changes. Save and Transfer both go through
 * SaveOrProcessTransaction, which locks and version-checks an existing transaction before
 * SaveTransactionsAndLines writes it; Transfer then also posts the stock movement. Many child
 * viewmodels are created lazily by their getters, so assigning null to one and reading it again
 * yields a fresh instance.
 */
#region Using Directives

using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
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

#endregion

namespace Infusion.ViewModels
{
    /// <summary>
    /// Product Transfer viewmodel
    /// </summary>
    public class TransferProductsViewModel : InfEditableValidatingViewModelBase
    {
        /// <summary>
        /// Audit number type handed to OrderNumberVM when that viewmodel is first created. It is
        /// set once in the constructor, before any getter can read it.
        /// </summary>
        private AuditNumType _currentAuditNumType;
        /// <summary>
        /// Transaction type used both when TransactionSelection_Completed creates a new transaction
        /// and when SaveTransactionsAndLines stamps the type onto the transaction being saved.
        /// </summary>
        private ProductTransactionType _currentProdTransType;
        private IMessageBoxService MessageBoxService { get { return _messageBoxService; } }
        private IUIVisualizerService UIVisualizerService { get { return _uiVisualizerService; } }
        private CombinedNotesViewModel _publicNotesViewModel;
        /// <summary>
        /// Change arguments are cached in static fields, one per bindable property, so each setter
        /// raises PropertyChanged without building a new args object on every assignment.
        /// </summary>
        public static readonly PropertyChangedEventArgs _publicNotesViewModelEventArgs = ObservableHelper.CreateArgs<TransferProductsViewModel>(x => x.PublicNotesVM);
        private static readonly PropertyChangedEventArgs _publicNotesChangeArgs = ObservableHelper.CreateArgs<TransferProductsViewModel>(x => x.PublicNotes);
        /// <summary>
        /// Wrapper that holds the transaction's public notes text. The CurrentTransaction setter
        /// writes into it, the notes tab's viewmodel is given this same instance, and
        /// SaveTransactionsAndLines reads it back when saving.
        /// </summary>
        private DataWrapper<String> _publicNotes;
        private EnterDescriptionViewModel _transactionLineNoteVM;
        public static readonly PropertyChangedEventArgs _transactionLineNoteVMEventArgs = InfObservableHelper.CreateArgs<TransferProductsViewModel>(x => x.TransactionLineNoteVM);
        private ObservableCollection<DOProductLocation> _locations;
        public static readonly PropertyChangedEventArgs _locationsEventArgs = ObservableHelper.CreateArgs<TransferProductsViewModel>(x => x.Locations);
        private DOProductLocation _selectedFromLocation;
        public static readonly PropertyChangedEventArgs _selectedFromLocationEventArgs = InfObservableHelper.CreateArgs<TransferProductsViewModel>(x => x.SelectedFromLocation);
        private DOProductLocation _selectedToLocation;
        public static readonly PropertyChangedEventArgs _selectedToLocationEventArgs = InfObservableHelper.CreateArgs<TransferProductsViewModel>(x => x.SelectedToLocation);
        private ProductLocationContactViewModel _fromVM;
        public static readonly PropertyChangedEventArgs _fromVMEventArgs = InfObservableHelper.CreateArgs<TransferProductsViewModel>(x => x.FromVM);
        private ProductLocationContactViewModel _toVM;
        public static readonly PropertyChangedEventArgs _toVMEventArgs = InfObservableHelper.CreateArgs<TransferProductsViewModel>(x => x.ToVM);
        private ManageTransferProductsTransactionsViewModel _manageLocationTransactionsVM;
        public static readonly PropertyChangedEventArgs _manageLocationTransactionsVMEventArgs = InfObservableHelper.CreateArgs<TransferProductsViewModel>(x => x.ManageLocationTransactionsVM);
        /// <summary>
        /// Guard flag: while it is true, assigning SelectedFromLocation skips updating FromVM and
        /// does not reopen the transactions dialog.
        /// </summary>
        private bool _silentLocationChange;
        public static readonly PropertyChangedEventArgs _silentLocationChangeEventArgs = InfObservableHelper.CreateArgs<TransferProductsViewModel>(x => x.SilentLocationChange);
        private bool _fromLocationIsEnabled;
        public static readonly PropertyChangedEventArgs _fromLocationIsEnabledEventArgs = InfObservableHelper.CreateArgs<TransferProductsViewModel>(x => x.FromLocationIsEnabled);
        private bool _toLocationIsEnabled;
        public static readonly PropertyChangedEventArgs _toLocationIsEnabledEventArgs = InfObservableHelper.CreateArgs<TransferProductsViewModel>(x => x.ToLocationIsEnabled);
        private string _taxInclusiveText;
        public static readonly PropertyChangedEventArgs _taxInclusiveTextEventArgs = ObservableHelper.CreateArgs<AddEditProductViewModel>(x => x.TaxInclusiveText);
        private string _taxExclusiveText;
        public static readonly PropertyChangedEventArgs _taxExclusiveTextEventArgs = ObservableHelper.CreateArgs<AddEditProductViewModel>(x => x.TaxExclusiveText);
        private string _taxText;
        public static readonly PropertyChangedEventArgs _taxTextEventArgs = InfObservableHelper.CreateArgs<TransferProductsViewModel>(x => x.TaxText);
        private decimal _totalTaxExclusive;
        public static readonly PropertyChangedEventArgs _totalTaxExclusiveEventArgs = InfObservableHelper.CreateArgs<TransferProductsViewModel>(x => x.TotalTaxExclusive);
        private decimal _totalTaxInclusive;
        public static readonly PropertyChangedEventArgs _totalTaxInclusiveEventArgs = InfObservableHelper.CreateArgs<TransferProductsViewModel>(x => x.TotalTaxInclusive);
        private decimal _totalTax;
        public static readonly PropertyChangedEventArgs _totalTaxEventArgs = InfObservableHelper.CreateArgs<TransferProductsViewModel>(x => x.TotalTax);
        private DOProductTransaction _currentTransaction;
        public static readonly PropertyChangedEventArgs _currentTransactionEventArgs = InfObservableHelper.CreateArgs<TransferProductsViewModel>(x => x.CurrentTransaction);
        private ObservableCollection<DOProductTransactionLine> _transactionLines;
        public static readonly PropertyChangedEventArgs _transactionLinesEventArgs = InfObservableHelper.CreateArgs<TransferProductsViewModel>(x => x.TransactionLines);
        private DOProductTransactionLine _selectedTransactionLine;
        public static readonly PropertyChangedEventArgs _selectedTransactionLineEventArgs = InfObservableHelper.CreateArgs<TransferProductsViewModel>(x => x.SelectedTransactionLine);
        /// <summary>
        /// Gates editing of the line grid. It is turned on when a new transaction is added or a To
        /// location is chosen, and turned off when an existing transaction is loaded for editing.
        /// </summary>
        private bool _transactionLinesIsEnabled;
        public static readonly PropertyChangedEventArgs _transactionLinesIsReadOnlyEventArgs = InfObservableHelper.CreateArgs<TransferProductsViewModel>(x => x.TransactionLinesIsEnabled);
        private EntityLookupViewModel _productLookupVM;
        public static readonly PropertyChangedEventArgs _productLookupVMEventArgs = InfObservableHelper.CreateArgs<TransferProductsViewModel>(x => x.ProductLookupVM);
        private SelectProductPricingViewModel _selectProductPricingVM;
        public static readonly PropertyChangedEventArgs _selectProductPricingVMEventArgs = InfObservableHelper.CreateArgs<TransferProductsViewModel>(x => x.SelectProductPricingVM);
        private EntityLookupViewModel _glLookupVM;
        public static readonly PropertyChangedEventArgs _glLookupVMEventArgs = InfObservableHelper.CreateArgs<TransferProductsViewModel>(x => x.GLLookupVM);
        private AutoGenerateNumberViewModel _orderNumberVM;
        public static readonly PropertyChangedEventArgs _orderNumberVMEventArgs = InfObservableHelper.CreateArgs<TransferProductsViewModel>(x => x.OrderNumberVM);
        /// <summary>
        /// Stock figures for the selected line's product at the From and To locations. They are
        /// recomputed when the selected line, the product on it, or either location changes.
        /// </summary>
        private int _quantityAvailableLocationFrom;
        public static readonly PropertyChangedEventArgs _quantityAvailableLocationFromEventArgs = InfObservableHelper.CreateArgs<TransferProductsViewModel>(x => x.QuantityAvailableLocationFrom);
        private int _quantityAvailableLocationTo;
        public static readonly PropertyChangedEventArgs _quantityAvailableLocationToEventArgs = InfObservableHelper.CreateArgs<TransferProductsViewModel>(x => x.QuantityAvailableLocationTo);
        /// <summary>
        /// Tab index that the CurrentTabIndex setter casts directly to ProductManualSaleTabs.
        /// </summary>
        private int _currentTabIndex;
        public static readonly PropertyChangedEventArgs _currentTabIndexEventArgs = ObservableHelper.CreateArgs<TransferProductsViewModel>(x => x.CurrentTabIndex);
        private ProductManualSaleTabs _productSettingTab;
        public static readonly PropertyChangedEventArgs _productSettingTabEventArgs = ObservableHelper.CreateArgs<TransferProductsViewModel>(x => x.ProductManualSaleTab);

        #region Constructor

        /// <summary>
        /// Default constructor initializing various commands and data inside this viewmodel
        /// </summary>
        public TransferProductsViewModel()
        {
            // Each command is paired with a can-execute property. DeleteLineCommand and
            // SerialNumberCommand need a selected line; every other command is always enabled.
            DeleteLineCommand = new SimpleCommand<object, object>(x => CanExecuteDeleteLineCommand, x => ExecuteDeleteLineCommand());
            CodeCommand = new SimpleCommand<object, object>(x => CanExecuteCodeCommand, x => ExecuteCodeCommand());
            SaveCommand = new SimpleCommand<object, object>(x => CanExecuteSaveCommand, x => ExecuteSaveCommand());
            SelectProductPricingCommand = new SimpleCommand<object, object>(x => CanExecuteSelectProductPricingCommand, x => ExecuteSelectProductPricingCommand());
            GLLookupCommand = new SimpleCommand<object, object>(x => CanExecuteGLLookupCommand, x => ExecuteGLLookupCommand());
            InsertNoteCommand = new SimpleCommand<object, object>(x => CanExecuteInsertNoteCommand, x => ExecuteInsertNoteCommand());
            ShowAllSavedTransactionsCommand = new SimpleCommand<object, object>(x => CanExecuteShowAllSavedTransactionsCommand, x => ExecuteShowAllSavedTransactionsCommand());
            SerialNumberCommand = new SimpleCommand<object, object>(x => CanExecuteSerialNumberCommand, x => ExecuteSerialNumberCommand());
            TestCommand = new SimpleCommand<object, object>(x => CanExecuteTestCommand, x => ExecuteTestCommand());
            TransferCommand = new SimpleCommand<object, object>(x => CanExecuteTransferCommand, x => ExecuteTransferCommand());

            // The initial flags enforce the workflow order: only the From location can be picked
            // at first, the To location unlocks after a transaction is added or loaded, and the
            // line grid unlocks once a To location is set.
            DisplayName = "Transfer Products";
            // Index 1 maps to ProductManualSaleTabs.Details, so the details tab is active on open
            // and the notes viewmodel is not built yet.
            CurrentTabIndex = 1;
            TransactionLinesIsEnabled = false;
            FromLocationIsEnabled = true;
            ToLocationIsEnabled = false;
            // Created here because the CurrentTransaction setter writes into
            // PublicNotes.DataValue, so the wrapper must exist before any transaction is assigned.
            PublicNotes = new DataWrapper<string>(this, _publicNotesChangeArgs);

            // Both values must be set before OrderNumberVM is first read or a transaction is
            // created, because those paths read them.
            _currentAuditNumType = AuditNumType.TRISales;
            _currentProdTransType = ProductTransactionType.SaleOrInvoice;
        }

        #endregion

        #region DeleteLineCommand

        private bool CanExecuteDeleteLineCommand
        {
            // The SelectedTransactionLine getter falls back to the first line, so this is true
            // whenever the grid holds at least one line, even if the user has not clicked a row.
            get { return SelectedTransactionLine != null; }
        }

        public SimpleCommand<object, object> DeleteLineCommand { get; private set; }

        /// <summary>
        /// Removes the selected line from the grid and then re-sums the totals, so the removed
        /// line's amount and tax drop out of the totals immediately.
        /// </summary>
        private void ExecuteDeleteLineCommand()
        {
            try
            {
                if (SelectedTransactionLine != null)
                {
                    TransactionLines.Remove(SelectedTransactionLine);
                    CalculateTaxTotals();
                }
            }
            catch (Exception ex)
            {
                // Every command handler ends with this same pattern: the exception type check, an
                // error box showing the message, and an audit log entry under
                // EventCategory.LocksRelation.
                ExceptionHelper.CheckExceptionType(ex, typeof(GlobalException));
                MessageBoxService.ShowError(ex.Message);
                CurrentClientHelper.ClientAudit.LogException(ex, EventCategory.LocksRelation);
            }
        }
        #endregion //DeleteLineCommand

        #region CodeCommand

        private bool CanExecuteCodeCommand
        {
            get { return true; }
        }

        public SimpleCommand<object, object> CodeCommand { get; private set; }

        /// <summary>
        /// Resolves the code typed into the selected line. The note marker turns the line into a
        /// note; otherwise an exact barcode match is tried first, and failing that a lookup dialog
        /// is offered.
        /// </summary>
        private void ExecuteCodeCommand()
        {
            try
            {
                string productCode = SelectedTransactionLine.ProductCode;
                // "/N".ToLower() is "/n", so both cases of the note marker are accepted once
                // surrounding spaces are trimmed; any other text falls through to the product
                // search.
                if (productCode.Trim() == "/N" || productCode.Trim() == "/N".ToLower())
                {
                    InsertNoteCommand.Execute(true);
                }
                else
                {
                    //search for product by barcode and if only one product found with that code,just assign the result to the transaction line
                    var lstProducts = CurrentClientHelper.ClientProducts.GetProductsByBarcode(productCode);
                    // Only a single barcode hit on a non-blank code is taken directly. Zero or
                    // several hits, a blank code, or a null list all fall through to the paged
                    // search below.
                    if (lstProducts != null && (lstProducts.Count == 1 && !String.IsNullOrWhiteSpace(productCode)))
                    {
                        SetChosenProduct(lstProducts[0]);
                    }
                    else
                    {
                        // The paged search (page 1, 10 rows, in-stock grid) is run only to learn
                        // totalMatches and its rows are discarded. If nothing matches, the method
                        // ends and the line is left unchanged.
                        long totalMatches = 0;
                        CurrentClientHelper.ClientProducts.SearchProductsPaged(true, true, productCode, 1, 10, out totalMatches, LookupGridType.InstockLookupGridType);
                        if (totalMatches > 0)
                        {
                            // Assigning null makes the next read of ProductLookupVM build a fresh
                            // in-stock lookup, so an earlier search does not carry over into this
                            // one.
                            ProductLookupVM = null;
                            ProductLookupVM.EntityLookup.SearchString(productCode);

                            // The chosen entity is only read when the dialog returns true.
                            // Cancelling or closing the dialog leaves the line as it was.
                            bool? dialogResult = UIVisualizerService.ShowDialog("Common.EntityLookupSearchView", ProductLookupVM);
                            if (dialogResult.HasValue && dialogResult.Value)
                            {
                                ProductLookupVM.Entity = ProductLookupVM.EntityLookup.GetEntity(false, string.Empty);
                                // The cast relies on the in-stock lookup returning DOProduct
                                // entities; the line is then filled by SetChosenProduct.
                                SetChosenProduct((DOProduct)ProductLookupVM.Entity);
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                ExceptionHelper.CheckExceptionType(ex, typeof(GlobalException));
                MessageBoxService.ShowError(ex.Message);
                CurrentClientHelper.ClientAudit.LogException(ex, EventCategory.LocksRelation);
            }
        }
        #endregion //CodeCommand

        #region SaveCommand

        private bool CanExecuteSaveCommand
        {
            get { return true; }
        }

        public SimpleCommand<object, object> SaveCommand { get; private set; }

        /// <summary>
        /// Saves without posting stock, then closes the workspace. When SaveOrProcessTransaction
        /// returns false, for example on a stale version, the screen stays open and nothing else
        /// happens.
        /// </summary>
        private void ExecuteSaveCommand()
        {
            try
            {
                if (SaveOrProcessTransaction(false))
                {
                    MessageBoxService.ShowInformation("The product transaction saved successfully");
                    CloseWorkSpaceCommand.Execute(true);
                }
            }
            catch (Exception ex)
            {
                ExceptionHelper.CheckExceptionType(ex, typeof(GlobalException));
                MessageBoxService.ShowError(ex.Message);
                CurrentClientHelper.ClientAudit.LogException(ex, EventCategory.LocksRelation);
            }
        }
        #endregion //SaveCommand

        #region SelectProductPricingCommand

        private bool CanExecuteSelectProductPricingCommand
        {
            get { return true; }
        }

        public SimpleCommand<object, object> SelectProductPricingCommand { get; private set; }

        /// <summary>
        /// Lets the user pick a price level for the selected line's product and writes that level's
        /// tax-exclusive price into the line rate.
        /// </summary>
        private void ExecuteSelectProductPricingCommand()
        {
            try
            {
                if (SelectedTransactionLine != null && SelectedTransactionLine.ProductObject != null)
                {
                    SelectProductPricingVM = null;
                    // The product is reloaded by code rather than reusing ProductObject, so the
                    // dialog works from the product's stored pricing levels.
                    SelectProductPricingVM.CurrentProduct = CurrentClientHelper.ClientProducts.GetProductByProductCode(SelectedTransactionLine.ProductObject.ProductCode);
                    SelectProductPricingVM.RecalculateAllPricingLevels();

                    //open dialog window for select product pricing
                    bool? dialogResult = UIVisualizerService.ShowDialog("Common.GenericWindow", SelectProductPricingVM);
                    if (dialogResult.HasValue && dialogResult.Value)
                    {
                        // PriceExclusive is converted to double because the line Rate is a double.
                        // The line recomputes its own total before the transaction totals are
                        // re-summed.
                        SelectedTransactionLine.Rate = Convert.ToDouble(SelectProductPricingVM.SelectedPricingLevel.PriceExclusive);
                        SelectedTransactionLine.Recalculate();

                        CalculateTaxTotals();
                        // If the priced line was the last one, a new blank line is appended so the
                        // grid keeps an empty row at the end.
                        CheckIfLastLine();
                    }
                }
            }
            catch (Exception ex)
            {
                ExceptionHelper.CheckExceptionType(ex, typeof(GlobalException));
                MessageBoxService.ShowError(ex.Message);
                CurrentClientHelper.ClientAudit.LogException(ex, EventCategory.LocksRelation);
            }
        }
        #endregion //SelectProductPricingCommand

        #region GLLookupCommand

        private bool CanExecuteGLLookupCommand
        {
            get { return true; }
        }

        public SimpleCommand<object, object> GLLookupCommand { get; private set; }

        /// <summary>
        /// Opens a chart-of-accounts lookup seeded with the line's current code, and on OK replaces
        /// that code with the chosen account's code.
        /// </summary>
        private void ExecuteGLLookupCommand()
        {
            try
            {
                string productCode = SelectedTransactionLine.ProductCode;
                // Assigning null makes the lazy getter return a new lookup of type
                // FinanCOAccountLookupGridType, discarding any earlier search state.
                GLLookupVM = null;
                GLLookupVM.EntityLookup.AddWorkspace();
                GLLookupVM.EntityLookup.SearchString(productCode);
                bool? dialogResult = UIVisualizerService.ShowDialog("Common.EntityLookupSearchView", GLLookupVM);
                if (dialogResult.HasValue && dialogResult.Value)
                {
                    SelectedTransactionLine.ProductCode = GLLookupVM.EntityLookup.GetEntityCode();
                }

            }
            catch (Exception ex)
            {
                ExceptionHelper.CheckExceptionType(ex, typeof(GlobalException));
                MessageBoxService.ShowError(ex.Message);
                CurrentClientHelper.ClientAudit.LogException(ex, EventCategory.LocksRelation);
            }
        }
        #endregion //GLLookupCommand

        #region InsertNoteCommand

        private bool CanExecuteInsertNoteCommand
        {
            get { return true; }
        }

        public SimpleCommand<object, object> InsertNoteCommand { get; private set; }

        /// <summary>
        /// Converts the selected line into a free-text note line built from text the user enters in
        /// a dialog.
        /// </summary>
        private void ExecuteInsertNoteCommand()
        {
            try
            {
                //Get user entered note
                TransactionLineNoteVM = null;
                // The null assignment above makes the getter supply a fresh
                // EnterDescriptionViewModel, so no earlier note text is reused from this
                // viewmodel.
                TransactionLineNoteVM.CurrentViewMode = ViewMode.AddNewView;
                TransactionLineNoteVM.DisplayName = "Enter Note";
                bool? dialogResult = UIVisualizerService.ShowDialog("Common.GenericWindow", TransactionLineNoteVM);
                if (dialogResult.HasValue && dialogResult.Value)
                {
                    // The note text goes into both ProductDescription and Notes. The code is set
                    // to "/N", the same marker ExecuteCodeCommand treats as a note request, and
                    // quantity and rate are zeroed before Recalculate.
                    SelectedTransactionLine.ProductDescription = TransactionLineNoteVM.Description.DataValue;
                    SelectedTransactionLine.Notes = TransactionLineNoteVM.Description.DataValue;
                    SelectedTransactionLine.ProductCode = "/N";
                    SelectedTransactionLine.TransactionLineType = ProductTransactionLineType.Notes;
                    SelectedTransactionLine.Quantity = 0;
                    SelectedTransactionLine.Rate = 0;
                    SelectedTransactionLine.Recalculate();
                    CalculateTaxTotals();
                }

            }
            catch (Exception ex)
            {
                ExceptionHelper.CheckExceptionType(ex, typeof(GlobalException));
                MessageBoxService.ShowError(ex.Message);
                CurrentClientHelper.ClientAudit.LogException(ex, EventCategory.LocksRelation);
            }
        }
        #endregion //InsertNoteCommand

        #region ShowAllSavedTransactionsCommand

        private bool CanExecuteShowAllSavedTransactionsCommand
        {
            get { return true; }
        }

        public SimpleCommand<object, object> ShowAllSavedTransactionsCommand { get; private set; }

        /// <summary>
        /// Builds the transactions dialog with the (true, false) constructor instead of the
        /// location-based one used by SelectedFromLocation, then feeds its result into the same
        /// completion path.
        /// </summary>
        private void ExecuteShowAllSavedTransactionsCommand()
        {
            try
            {
                ManageLocationTransactionsVM = new ManageTransferProductsTransactionsViewModel(true, false);
                bool? dialogResult = UIVisualizerService.ShowDialog("Common.GenericWindow", ManageLocationTransactionsVM);
                TransactionSelection_Completed(dialogResult);
            }
            catch (Exception ex)
            {
                ExceptionHelper.CheckExceptionType(ex, typeof(GlobalException));
                MessageBoxService.ShowError(ex.Message);
                CurrentClientHelper.ClientAudit.LogException(ex, EventCategory.LocksRelation);
            }
        }
        #endregion //ShowAllSavedTransactionsCommand

        #region SerialNumberCommand

        private bool CanExecuteSerialNumberCommand
        {
            get { return SelectedTransactionLine != null; }
        }

        public SimpleCommand<object, object> SerialNumberCommand { get; private set; }

        /// <summary>
        /// Lets the user choose which in-stock serial numbers at the From location go with the
        /// selected line.
        /// </summary>
        private void ExecuteSerialNumberCommand()
        {
            try
            {
                AddEditSerialNumbersViewModel viewModel = new AddEditSerialNumbersViewModel();
                viewModel.IsReadOnlyInStock = true;

                // Existing selections are copied into a new collection, so the dialog edits its
                // own collection and the line receives the new list only on OK.
                if (SelectedTransactionLine.StockSerials != null)
                    viewModel.SelectedSerialNumbers = new ObservableCollection<DOProductStockSerial>(SelectedTransactionLine.StockSerials);

                // Reads SelectedFromLocation.ProductLocationID, so a From location must already be
                // chosen; if it is not, the resulting exception is handled by the catch below.
                viewModel.OriginalInStockSerialNumbers = CurrentClientHelper.ClientProducts.GetProductStockSerialByLocationAndProductID(SelectedFromLocation.ProductLocationID, SelectedTransactionLine.ProductIDReference);
                viewModel.RefreshInStockSerialNumbers();

                bool? dialogResult = UIVisualizerService.ShowDialog("Common.GenericWindow", viewModel);
                if (dialogResult.HasValue && dialogResult.Value)
                {
                    SelectedTransactionLine.StockSerials = viewModel.SelectedSerialNumbers.ToList();
                }
            }
            catch (Exception ex)
            {
                ExceptionHelper.CheckExceptionType(ex, typeof(GlobalException));
                MessageBoxService.ShowError(ex.Message);
                CurrentClientHelper.ClientAudit.LogException(ex, EventCategory.LocksRelation);
            }
        }
        #endregion //SerialNumberCommand

        #region TestCommand

        private bool CanExecuteTestCommand
        {
            get { return true; }
        }

        public SimpleCommand<object, object> TestCommand { get; private set; }

        private void ExecuteTestCommand()
        {
            try
            {
                System.Diagnostics.Debugger.Launch();
                if (SelectedTransactionLine.ProductObject != null)
                {
                    bool print = SelectedTransactionLine.ProductObject.TrackSoldSerialNumbers;
                }
            }
            catch (Exception ex)
            {
                ExceptionHelper.CheckExceptionType(ex, typeof(GlobalException));
                MessageBoxService.ShowError(ex.Message);
                CurrentClientHelper.ClientAudit.LogException(ex, EventCategory.LocksRelation);
            }
        }
        #endregion //TestCommand

        #region TransferCommand

        private bool CanExecuteTransferCommand
        {
            get { return true; }
        }

        public SimpleCommand<object, object> TransferCommand { get; private set; }

        /// <summary>
        /// Saves first and posts the transfer only if the save succeeded. The posting uses the
        /// transaction returned by the save, since SaveTransactionsAndLines replaces
        /// CurrentTransaction.
        /// </summary>
        private void ExecuteTransferCommand()
        {
            try
            {
                if (SaveOrProcessTransaction(true))
                {
                    // The save has already completed by this point, so if posting throws, the
                    // transaction stays stored while the error is shown and the workspace stays
                    // open.
                    CurrentClientHelper.ClientProducts.PostTransferProductAtomic(CurrentTransaction);
                    MessageBoxService.ShowInformation("Product transfer successful");
                    CloseWorkSpaceCommand.Execute(true);
                }
            }
            catch (Exception ex)
            {
                ExceptionHelper.CheckExceptionType(ex, typeof(GlobalException));
                MessageBoxService.ShowError(ex.Message);
                CurrentClientHelper.ClientAudit.LogException(ex, EventCategory.LocksRelation);
            }
        }
        #endregion //TransferCommand

        /// <summary>
        /// Notes viewmodel for the public notes tab. It stays null until the PublicNotes tab is
        /// first selected.
        /// </summary>
        public CombinedNotesViewModel PublicNotesVM
        {
            get { return _publicNotesViewModel; }
            set
            {
                if (_publicNotesViewModel == value)
                    return;
                _publicNotesViewModel = value;
                NotifyPropertyChanged(_publicNotesViewModelEventArgs);
            }
        }

        public DataWrapper<String> PublicNotes
        {
            get { return _publicNotes; }
            private set
            {
                if (_publicNotes == value)
                    return;
                _publicNotes = value;
                NotifyPropertyChanged(_publicNotesChangeArgs);
            }
        }

        /// <summary>
        /// Lazily created. Assigning null forces a new instance on the next read.
        /// </summary>
        public EnterDescriptionViewModel TransactionLineNoteVM
        {
            get
            {
                if (_transactionLineNoteVM == null)
                {
                    _transactionLineNoteVM = new EnterDescriptionViewModel();
                }
                return _transactionLineNoteVM;
            }
            set
            {
                if (_transactionLineNoteVM == value)
                    return;
                _transactionLineNoteVM = value;
                NotifyPropertyChanged(_transactionLineNoteVMEventArgs);
            }
        }

        /// <summary>
        /// Loaded from GetProductLocations(false) on first read. RefreshLocations replaces the
        /// whole collection to reload it, which raises the change notification.
        /// </summary>
        public ObservableCollection<DOProductLocation> Locations
        {
            get
            {
                if (_locations == null)
                {
                    _locations = new ObservableCollection<DOProductLocation>(CurrentClientHelper.ClientProducts.GetProductLocations(false));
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

        /// <summary>
        /// Choosing the From location is the entry point of the workflow. Unless a silent change is
        /// in progress, the location and its address are copied into FromVM, and the transactions
        /// dialog for that location opens; its result decides whether a new transaction starts or
        /// an existing one loads.
        /// </summary>
        public DOProductLocation SelectedFromLocation
        {
            get { return _selectedFromLocation; }
            set
            {
                if (_selectedFromLocation == value)
                    return;
                _selectedFromLocation = value;
                // The From selector locks after its first real change, so the source location
                // cannot be switched once a transaction is in progress.
                FromLocationIsEnabled = false;
                if (!SilentLocationChange)
                {
                    // Assign the details
                    FromVM.CurrentLocation = value;
                    // value.AddressDetail is read directly, so assigning null here throws unless
                    // SilentLocationChange is set.
                    FromVM.ContactDetail = value.AddressDetail;

                    // Populate the transaction grid
                    ManageLocationTransactionsVM = new ManageTransferProductsTransactionsViewModel(value);
                    bool? dialogResult = UIVisualizerService.ShowDialog("Common.GenericWindow", ManageLocationTransactionsVM);
                    TransactionSelection_Completed(dialogResult);
                }
                // Notification is raised only after the dialog has closed and the transaction has
                // loaded, so listeners see the location together with its transaction.
                NotifyPropertyChanged(_selectedFromLocationEventArgs);
                QuantityAvailableLocationFrom = GetQuantityAvailableFrom();
            }
        }

        /// <summary>
        /// Rejects a To location whose ProductLocationID equals the From location's, showing a
        /// message and keeping the previous To location.
        /// </summary>
        public DOProductLocation SelectedToLocation
        {
            get { return _selectedToLocation; }
            set
            {
                if (_selectedToLocation == value)
                    return;

                if (SelectedFromLocation != null && value.ProductLocationID == SelectedFromLocation.ProductLocationID)
                {
                    MessageBoxService.ShowInformation("Please select a different location to transfer to");
                    return;
                }

                _selectedToLocation = value;
                ToLocationIsEnabled = false;
                // Setting the destination unlocks line entry, and the To selector locks itself.
                TransactionLinesIsEnabled = true;

                // Assign the details
                ToVM.CurrentLocation = value;
                ToVM.ContactDetail = value.AddressDetail;

                NotifyPropertyChanged(_selectedToLocationEventArgs);
                QuantityAvailableLocationTo = GetQuantityAvailableTo();
            }
        }

        /// <summary>
        /// Contact panel for the source location. It is lazily created so the location setters can
        /// write into it before anything has bound to it.
        /// </summary>
        public ProductLocationContactViewModel FromVM
        {
            get
            {
                if (_fromVM == null)
                {
                    _fromVM = new ProductLocationContactViewModel();
                }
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
        /// Contact panel for the destination, written either by SelectedToLocation or directly when
        /// an existing transaction is loaded.
        /// </summary>
        public ProductLocationContactViewModel ToVM
        {
            get
            {
                if (_toVM == null)
                {
                    _toVM = new ProductLocationContactViewModel();
                }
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
        /// Holds the transactions dialog's viewmodel after the dialog closes, so
        /// TransactionSelection_Completed can read ButtonSelection and SelectedTransaction from it.
        /// </summary>
        public ManageTransferProductsTransactionsViewModel ManageLocationTransactionsVM
        {
            get
            {
                return _manageLocationTransactionsVM;
            }
            set
            {
                if (_manageLocationTransactionsVM == value)
                    return;

                _manageLocationTransactionsVM = value;
                NotifyPropertyChanged(_manageLocationTransactionsVMEventArgs);
            }
        }

        public bool SilentLocationChange
        {
            get { return _silentLocationChange; }
            set
            {
                if (_silentLocationChange == value)
                    return;

                _silentLocationChange = value;
                NotifyPropertyChanged(_silentLocationChangeEventArgs);
            }
        }

        public bool FromLocationIsEnabled
        {
            get { return _fromLocationIsEnabled; }
            set
            {
                if (_fromLocationIsEnabled == value)
                    return;

                _fromLocationIsEnabled = value;
                NotifyPropertyChanged(_fromLocationIsEnabledEventArgs);
            }
        }

        public bool ToLocationIsEnabled
        {
            get { return _toLocationIsEnabled; }
            set
            {
                if (_toLocationIsEnabled == value)
                    return;

                _toLocationIsEnabled = value;
                NotifyPropertyChanged(_toLocationIsEnabledEventArgs);
            }
        }

        /// <summary>
        /// Gets or sets inclusive tax text
        /// </summary>
        public string TaxInclusiveText
        {
            // Built on first read from the configured tax name; for example, a name of "VAT" gives
            // "VAT Inclusive". The value is assigned through the setter, so the first read also
            // raises a change notification.
            get
            {
                if (_taxInclusiveText == null)
                {
                    string financialsTaxName = CurrentApplicationSettingContext.Financials_TaxName;
                    TaxInclusiveText = string.Format("{0} Inclusive", financialsTaxName);
                }
                return _taxInclusiveText;
            }
            set
            {
                if (_taxInclusiveText == value)
                    return;
                _taxInclusiveText = value;
                NotifyPropertyChanged(_taxInclusiveTextEventArgs);
            }
        }

        /// <summary>
        /// Gets or sets exclusive tax text
        /// </summary>
        public string TaxExclusiveText
        {
            // Built the same way, so a tax name of "VAT" gives "VAT Exclusive".
            get
            {
                if (_taxExclusiveText == null)
                {
                    string financialsTaxName = CurrentApplicationSettingContext.Financials_TaxName;
                    TaxExclusiveText = string.Format("{0} Exclusive", financialsTaxName);
                }
                return _taxExclusiveText;
            }
            set
            {
                if (_taxExclusiveText == value)
                    return;
                _taxExclusiveText = value;
                NotifyPropertyChanged(_taxExclusiveTextEventArgs);
            }
        }

        /// <summary>
        /// Gets or sets tax text
        /// </summary>
        public string TaxText
        {
            // Unlike the two texts above, this writes the field directly, so its first read raises
            // no change notification.
            get
            {
                if (_taxText == null)
                {
                    string financialsTaxName = CurrentApplicationSettingContext.Financials_TaxName;
                    _taxText = financialsTaxName;
                }
                return _taxText;
            }
            set
            {
                if (_taxText == value)
                    return;

                _taxText = value;
                NotifyPropertyChanged(_taxTextEventArgs);
            }
        }

        /// <summary>
        /// Set by CalculateTaxTotals in this class. SaveTransactionsAndLines copies it into
        /// TransactionTotal.
        /// </summary>
        public decimal TotalTaxExclusive
        {
            get
            {
                return _totalTaxExclusive;
            }
            set
            {
                if (_totalTaxExclusive == value)
                    return;

                _totalTaxExclusive = value;
                NotifyPropertyChanged(_totalTaxExclusiveEventArgs);
            }
        }

        public decimal TotalTaxInclusive
        {
            get
            {
                return _totalTaxInclusive;
            }
            set
            {
                if (_totalTaxInclusive == value)
                    return;

                _totalTaxInclusive = value;
                NotifyPropertyChanged(_totalTaxInclusiveEventArgs);
            }
        }

        /// <summary>
        /// Reset to 0 and then accumulated line by line in CalculateTaxTotals, so it raises a
        /// notification for each contributing line.
        /// </summary>
        public decimal TotalTax
        {
            get
            {
                return _totalTax;
            }
            set
            {
                if (_totalTax == value)
                    return;

                _totalTax = value;
                NotifyPropertyChanged(_totalTaxEventArgs);
            }
        }

        /// <summary>
        /// Mirrors the transaction's public notes into PublicNotes; null, empty or whitespace notes
        /// become an empty string. The value must not be null, because its PublicNotes is read
        /// before the notification is raised.
        /// </summary>
        public DOProductTransaction CurrentTransaction
        {
            get { return _currentTransaction; }
            set
            {
                if (_currentTransaction == value)
                    return;

                _currentTransaction = value;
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
        /// The first read creates the collection and asks for a blank line. AddNewTransactionLine
        /// reads TransactionLines again, which does not recurse because the field is assigned
        /// first. No line is added while CurrentTransaction is still null.
        /// </summary>
        public ObservableCollection<DOProductTransactionLine> TransactionLines
        {
            get
            {
                if (_transactionLines == null)
                {
                    _transactionLines = new ObservableCollection<DOProductTransactionLine>();
                    AddNewTransactionLine();
                }
                return _transactionLines;
            }
            set
            {
                if (_transactionLines == value)
                    return;
                // Lines that arrive with a code but no ProductObject get their product looked up
                // by code, so the pricing and serial commands can use ProductObject later. Lines
                // with a blank code are left alone.
                _transactionLines = value;

                //set product object on transaction lines
                foreach (DOProductTransactionLine transactionLine in _transactionLines)
                {
                    if (transactionLine.ProductObject == null && !string.IsNullOrWhiteSpace(transactionLine.ProductCode))
                    {
                        transactionLine.ProductObject = CurrentClientHelper.ClientProducts.GetProductByProductCode(transactionLine.ProductCode);
                    }
                }

                NotifyPropertyChanged(_transactionLinesEventArgs);
            }
        }

        /// <summary>
        /// When nothing is selected, the first line is returned and remembered, so commands that
        /// act on the selection work on the first row by default. With no lines it stays null.
        /// </summary>
        public DOProductTransactionLine SelectedTransactionLine
        {
            get
            {
                if (_selectedTransactionLine == null)
                {
                    _selectedTransactionLine = TransactionLines.FirstOrDefault();
                }
                return _selectedTransactionLine;
            }
            set
            {
                if (_selectedTransactionLine == value)
                    return;
                _selectedTransactionLine = value;
                NotifyPropertyChanged(_selectedTransactionLineEventArgs);
                // Changing the selected line refreshes both stock figures for that line's product.
                QuantityAvailableLocationFrom = GetQuantityAvailableFrom();
                QuantityAvailableLocationTo = GetQuantityAvailableTo();
            }
        }

        public bool TransactionLinesIsEnabled
        {
            get { return _transactionLinesIsEnabled; }
            set
            {
                if (_transactionLinesIsEnabled == value)
                    return;

                _transactionLinesIsEnabled = value;
                NotifyPropertyChanged(_transactionLinesIsReadOnlyEventArgs);
            }
        }

        /// <summary>
        /// The first read builds an in-stock product lookup that closes itself after a choice, and
        /// immediately runs its lookup command.
        /// </summary>
        public EntityLookupViewModel ProductLookupVM
        {
            get
            {
                if (_productLookupVM == null)
                {
                    _productLookupVM = new EntityLookupViewModel();
                    _productLookupVM.EntityLookupType = LookupGridType.InstockLookupGridType;
                    _productLookupVM.AutoClose = true;
                    _productLookupVM.LookupEntityCommand.Execute(true);

                }
                return _productLookupVM;
            }
            set
            {
                if (_productLookupVM == value)
                    return;
                _productLookupVM = value;
                NotifyPropertyChanged(_productLookupVMEventArgs);
            }
        }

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
                if (_selectProductPricingVM == value)
                    return;
                _selectProductPricingVM = value;
                NotifyPropertyChanged(_selectProductPricingVMEventArgs);
            }
        }

        /// <summary>
        /// The first read builds a chart-of-accounts lookup used by GLLookupCommand.
        /// </summary>
        public EntityLookupViewModel GLLookupVM
        {
            get
            {
                if (_glLookupVM == null)
                {
                    _glLookupVM = new EntityLookupViewModel();
                    _glLookupVM.EntityLookupType = LookupGridType.FinanCOAccountLookupGridType;
                }
                return _glLookupVM;
            }
            set
            {
                if (_glLookupVM == value)
                    return;
                _glLookupVM = value;
                NotifyPropertyChanged(_glLookupVMEventArgs);
            }
        }

        /// <summary>
        /// The first read uses _currentAuditNumType for numbering. When an existing transaction is
        /// loaded, its OrderNumber is pushed into NextAutoNumber, and saving copies NextAutoNumber
        /// back onto the transaction.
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
                if (_orderNumberVM == value)
                    return;
                _orderNumberVM = value;
                NotifyPropertyChanged(_orderNumberVMEventArgs);
            }
        }


        public int QuantityAvailableLocationFrom
        {
            get { return _quantityAvailableLocationFrom; }
            set
            {
                if (_quantityAvailableLocationFrom == value)
                    return;
                _quantityAvailableLocationFrom = value;
                NotifyPropertyChanged(_quantityAvailableLocationFromEventArgs);
            }
        }

        public int QuantityAvailableLocationTo
        {
            get { return _quantityAvailableLocationTo; }
            set
            {
                if (_quantityAvailableLocationTo == value)
                    return;
                _quantityAvailableLocationTo = value;
                NotifyPropertyChanged(_quantityAvailableLocationToEventArgs);
            }
        }

        /// <summary>
        /// Check if last line in line and add NEW empty line
        /// </summary>
        public void CheckIfLastLine()
        {
            // Compares the selected line with the last element by reference. For example, with
            // three lines and the third selected, a fourth blank line is appended; with the second
            // selected, nothing happens.
            if (SelectedTransactionLine == TransactionLines.Last())
            {
                AddNewTransactionLine();
            }
        }

        /// <summary>
        /// Method for adding new empty transaction line
        /// </summary>
        public void AddNewTransactionLine()
        {
            // Each line is created against CurrentTransaction.ProductTransactionID, so no line can
            // be added before a transaction exists.
            if (CurrentTransaction != null)
            {
                DOProductTransactionLine newTransLine = CurrentClientHelper.ClientProducts.CreateProductTransactionLine(CurrentTransaction.ProductTransactionID, 0);
                newTransLine.Quantity = CurrentApplicationSettingContext.Products_DefaultInvoiceQuantity; // Initialise the quantity based on the ES_InfusionSettings.Products_DefaultInvoiceQuantity.
                // Inserting at Count appends the new line to the end of the grid.
                TransactionLines.Insert(TransactionLines.Count, newTransLine);
            }
        }

        /// <summary>
        /// Method for calculating totals
        /// </summary>
        public void CalculateTaxTotals()
        {
            // Line totals are summed as doubles, and tax is accumulated in decimal straight into
            // TotalTax.
            double totalTaxExclusiveDouble = 0.0;
            TotalTax = 0;
            foreach (DOProductTransactionLine line in TransactionLines)
            {
                // Lines whose ProductIDReference is still 0, meaning SetChosenProduct has not
                // filled them, add nothing to either total.
                if (line.ProductIDReference != 0) // Only count non-blank lines
                {
                    totalTaxExclusiveDouble += line.TransactionLineTotal;

                    //try to read tax rate from TaxRateObject otherwise throw error
                    if (line.TaxRateObject != null)
                    {
                        // The rate is treated as a percentage: a line total of 200 at rate 15
                        // gives 200 / 100 × 15 = 30 tax.
                        TotalTax += (Convert.ToDecimal(line.TransactionLineTotal / 100) * Convert.ToDecimal(line.TaxRateObject.Rate));
                    }
                    else
                    {
                        // A missing tax rate shows an error for that line, but its total still
                        // counts in the exclusive sum with no tax added for it. With several such
                        // lines, one error box appears per line.
                        MessageBoxService.ShowError("There was a problem retrieving the tax rate.");
                    }
                }
            }
            TotalTaxExclusive = (decimal)totalTaxExclusiveDouble;
            // Example: lines of 100 at rate 15 and 50 at rate 0 give an exclusive total of 150,
            // tax of 15 and an inclusive total of 165.
            TotalTaxInclusive = TotalTaxExclusive + TotalTax;
        }

        private void RefreshLocations()
        {
            // Replaces the whole collection through the setter, so bound selectors receive the new
            // list.
            Locations = new ObservableCollection<DOProductLocation>(CurrentClientHelper.ClientProducts.GetProductLocations(false));
        }

        /// <summary>
        /// Acts only on a true dialog result, branching on the button the user chose. Add starts a
        /// new transaction for the current user, Edit loads the chosen one with its lines, and None
        /// changes nothing.
        /// </summary>
        private void TransactionSelection_Completed(bool? result)
        {
            if (result.HasValue && result.Value)
            {
                // Held true for the whole switch so that any location assignment made while
                // loading does not reopen the dialog, then reset at the end.
                SilentLocationChange = true;
                switch (ManageLocationTransactionsVM.ButtonSelection)
                {
                    case ManageTransferProductsTransactionsViewModel.TransactionOption.Add:
                        // The TransactionLines setter does not add a blank line (only the lazy
                        // getter does), so AddNewTransactionLine is called explicitly after the
                        // fresh collection is assigned.
                        CurrentTransaction = CurrentClientHelper.ClientProducts.CreateProductTransaction(_currentProdTransType);
                        TransactionLines = new ObservableCollection<DOProductTransactionLine>();
                        AddNewTransactionLine();
                        CalculateTaxTotals();
                        TransactionLinesIsEnabled = true;
                        ToLocationIsEnabled = true;
                        // The current user is recorded as the selling staff member on the new
                        // transaction, and their contact detail and staff search result are filled
                        // in so the bound fields have data.
                        CurrentTransaction.SoldByStaffMemberObject = CurrentUserSession.StaffMember;
                        CurrentTransaction.SoldByStaffMemberObject.ContactDetail = CurrentClientHelper.ClientSecurity.GetContactDetail(CurrentTransaction.SoldByStaffMemberObject.ContactDetailID);
                        CurrentTransaction.SoldByStaffResult = CurrentClientHelper.ClientStaff.SearchStaffMembers(true, true).FirstOrDefault(x => x.StaffMemberID == CurrentTransaction.SoldByStaffID);
                        break;

                    case ManageTransferProductsTransactionsViewModel.TransactionOption.Edit:
                        // The chosen transaction is reused as is, filling in any staff member,
                        // contact detail or staff search result that was not already loaded.
                        CurrentTransaction = ManageLocationTransactionsVM.SelectedTransaction;

                        if (CurrentTransaction.SoldByStaffMemberObject == null)
                        {
                            CurrentTransaction.SoldByStaffMemberObject = CurrentClientHelper.ClientStaff.GetStaffMember(CurrentTransaction.SoldByStaffID);
                        }

                        if (CurrentTransaction.SoldByStaffMemberObject.ContactDetail == null)
                        {
                            CurrentTransaction.SoldByStaffMemberObject.ContactDetail = CurrentClientHelper.ClientSecurity.GetContactDetail(CurrentTransaction.SoldByStaffMemberObject.ContactDetailID);
                        }

                        if (CurrentTransaction.SoldByStaffResult == null)
                        {
                            CurrentTransaction.SoldByStaffResult = CurrentClientHelper.ClientStaff.SearchStaffMembers(true, true).FirstOrDefault(x => x.StaffMemberID == CurrentTransaction.SoldByStaffID);
                        }

                        // Setting DisplayName from the staff code is best-effort; any exception
                        // here is discarded so the rest of the load continues.
                        try
                        {
                            CurrentTransaction.DisplayName = CurrentTransaction.SoldByStaffMemberObject.StaffCode;
                        }
                        catch
                        {
                        }

                        // Lines come from the selected transaction if it already carries them,
                        // otherwise they are fetched by transaction ID. The TransactionLines
                        // setter then resolves their product objects.
                        if (ManageLocationTransactionsVM.SelectedTransaction.TransactionLines != null)
                        {
                            TransactionLines = new ObservableCollection<DOProductTransactionLine>(ManageLocationTransactionsVM.SelectedTransaction.TransactionLines);
                        }
                        else
                        {
                            TransactionLines = new ObservableCollection<DOProductTransactionLine>(CurrentClientHelper.ClientProducts.GetProductTransactionLinesByTransactionID(ManageLocationTransactionsVM.SelectedTransaction.ProductTransactionID));
                        }

                        // A trailing blank line is appended for new entries, and the totals are
                        // then computed over the loaded lines.
                        AddNewTransactionLine();
                        CalculateTaxTotals();

                        // If the staff result is still missing, a second search matches a staff
                        // member's ContactDetailID against the transaction's LocationToAddressID.
                        if (CurrentTransaction.SoldByStaffResult == null)
                        {
                            CurrentTransaction.SoldByStaffResult = CurrentClientHelper.ClientStaff.SearchStaffMembers(true, true).FirstOrDefault(x => x.ContactDetailID == CurrentTransaction.LocationToAddressID);
                        }

                        // The destination and its address go into ToVM directly rather than
                        // through SelectedToLocation, so the same-location check and
                        // TransactionLinesIsEnabled are not triggered.
                        if (CurrentTransaction.LocationToID > 0)
                        {
                            CurrentTransaction.LocationToObject = CurrentClientHelper.ClientProducts.GetProductLocationByProductLocationID(CurrentTransaction.LocationToID);
                            ToVM.CurrentLocation = CurrentTransaction.LocationToObject;
                        }

                        if (CurrentTransaction.LocationToAddressID > 0)
                        {
                            CurrentTransaction.LocationToAddressObject = CurrentClientHelper.ClientSecurity.GetContactDetail(CurrentTransaction.LocationToAddressID);
                            ToVM.ContactDetail = CurrentTransaction.LocationToAddressObject;
                        }

                        // Shows the saved order number; saving copies NextAutoNumber back, so a
                        // re-save keeps the same number.
                        OrderNumberVM.NextAutoNumber = CurrentTransaction.OrderNumber;
                        ToLocationIsEnabled = true;
                        // A loaded transaction opens with the To selector enabled and the line
                        // grid disabled. Choosing a To location enables the lines again.
                        TransactionLinesIsEnabled = false;
                        break;

                    case ManageTransferProductsTransactionsViewModel.TransactionOption.None:
                        break;
                }
                SilentLocationChange = false;
            }
        }

        private void SaveOptionalAddress(ProductLocationDirection locationDirection)
        {
            ProductLocationContactViewModel vm = null;
            if (locationDirection == ProductLocationDirection.From)
            {
                vm = FromVM;
            }

            if (locationDirection == ProductLocationDirection.To)
            {
                vm = ToVM;
            }

            if (locationDirection == ProductLocationDirection.Unknown)
            {
                return;
            }

            if (vm.ContactDetail != null)
            {
                bool containsInformation = false;
                DOContactDetail currentAddress = vm.ContactDetail;
                if (!string.IsNullOrWhiteSpace(currentAddress.StreetNumber))
                {
                    containsInformation = true;
                }

                if (!string.IsNullOrWhiteSpace(currentAddress.Address1))
                {
                    containsInformation = true;
                }

                if (!string.IsNullOrWhiteSpace(currentAddress.Address2))
                {
                    containsInformation = true;
                }

                if (!string.IsNullOrWhiteSpace(currentAddress.City))
                {
                    containsInformation = true;
                }

                if (!string.IsNullOrWhiteSpace(currentAddress.Suburb))
                {
                    containsInformation = true;
                }

                if (containsInformation)
                {
                    // The ID returned by SaveContactDetail is written onto the contact and then
                    // onto the matching address ID of the transaction.
                    vm.ContactDetail.ContactDetailID = CurrentClientHelper.ClientSecurity.SaveContactDetail(vm.ContactDetail);
                    if (locationDirection == ProductLocationDirection.From)
                    {
                        CurrentTransaction.LocationFromAddressID = vm.ContactDetail.ContactDetailID;
                    }
                    if (locationDirection == ProductLocationDirection.To)
                    {
                        CurrentTransaction.LocationToAddressID = vm.ContactDetail.ContactDetailID;
                    }
                }
            }
        }

        /// <summary>
        /// Copies totals, locations, notes, order number, type and lines from the screen into
        /// CurrentTransaction, then saves the transaction and its lines in one atomic call. Both
        /// locations and their AddressDetail must be set.
        /// </summary>
        private void SaveTransactionsAndLines()
        {
            CurrentTransaction.TransactionTotal = Convert.ToDouble(TotalTaxExclusive);
            CurrentTransaction.TaxAmount = Convert.ToDouble(TotalTax);
            CurrentTransaction.LocationFromID = SelectedFromLocation.ProductLocationID;
            // Address IDs come from the selected locations' own address details, not from the
            // FromVM or ToVM panels.
            CurrentTransaction.LocationFromAddressID = SelectedFromLocation.AddressDetail.ContactDetailID;
            CurrentTransaction.LocationToID = SelectedToLocation.ProductLocationID;
            CurrentTransaction.LocationToAddressID = SelectedToLocation.AddressDetail.ContactDetailID;
            // An empty or null notes value is stored as "-". Whitespace-only text is kept as it
            // is, since only IsNullOrEmpty is checked.
            CurrentTransaction.PublicNotes = string.IsNullOrEmpty(PublicNotes.DataValue) ? "-" : PublicNotes.DataValue;
            CurrentTransaction.OrderNumber = OrderNumberVM.NextAutoNumber;
            CurrentTransaction.TransactionType = _currentProdTransType;
            // All grid lines are sent, including any trailing blank line.
            CurrentTransaction.TransactionLines = TransactionLines.ToList();
            // The returned transaction replaces the current one, which also re-syncs PublicNotes
            // through the CurrentTransaction setter.
            CurrentTransaction = CurrentClientHelper.ClientProducts.SaveProductTransactionAndLinesAtomic(CurrentTransaction);
        }

        /// <summary>
        /// Returns true when the transaction was saved. An existing transaction (ID above 0) is
        /// saved only under a lock and only if the stored version is not newer than the loaded one;
        /// for example, loaded version 3 against stored version 4 shows the stale message and
        /// returns false. A new transaction is saved directly. The wait cursor is shown for the
        /// whole operation.
        /// </summary>
        private bool SaveOrProcessTransaction(bool isProcess)
        {
            bool result = false;
            using (new WaitCursor())
            {
                if (CurrentTransaction.ProductTransactionID > 0)
                {
                    // If the lock cannot be acquired, nothing is saved and false is returned
                    // without any message from this method.
                    if (CurrentTransaction != null && CurrentClientHelper.ClientAudit.AcquireLockByObject1(CurrentTransaction, CurrentTransaction.ProductTransactionID, true))
                    {
                        try
                        {
                            DOProductTransaction dbTransaction = CurrentClientHelper.ClientProducts.GetProductTransactionByID(CurrentTransaction.ProductTransactionID);
                            if (dbTransaction.Version > CurrentTransaction.Version)
                            {
                                MessageBoxService.ShowInformation("The product transaction is stale");
                            }
                            else
                            {
                                SaveTransactionsAndLines();
                                result = true;
                            }
                        }
                        finally
                        {
                            // Released in finally so the lock is dropped even if the save throws;
                            // the exception still reaches the calling command's catch.
                            CurrentClientHelper.ClientAudit.ReleaseLockByObject1(CurrentTransaction, CurrentTransaction.ProductTransactionID);
                        }
                    }
                }
                else
                {
                    SaveTransactionsAndLines();
                    result = true;
                }
            }

            return result;
        }

        /// <summary>
        /// Fills the selected line from the chosen product: line type Product, tax group from the
        /// product's sell tax group, the tax rate in force on the transaction date, cost from the
        /// latest landed cost, and rate from the first pricing level.
        /// </summary>
        private void SetChosenProduct(DOProduct product)
        {
            SelectedTransactionLine.ProductObject = product;
            SelectedTransactionLine.TransactionLineType = ProductTransactionLineType.Product;
            SelectedTransactionLine.ProductTransactionID = CurrentTransaction.ProductTransactionID;
            SelectedTransactionLine.TaxGroupID = SelectedTransactionLine.ProductObject.SellTaxGroupID;
            SelectedTransactionLine.TaxRateObject = CurrentClientHelper.ClientFinancial.GetTaxRateByTaxGroupID(SelectedTransactionLine.TaxGroupID, CurrentTransaction.TransactionDate);
            SelectedTransactionLine.ProductIDReference = product.ProductID;
            SelectedTransactionLine.Cost = Convert.ToDouble(product.LatestLandedCost);
            // Pricing levels are fetched by product ID only when the product arrived without them.
            if (SelectedTransactionLine.ProductObject.PricingLevels == null)
            {
                SelectedTransactionLine.ProductObject.PricingLevels = CurrentClientHelper.ClientProducts.GetProductPricingLevelsByProductID(SelectedTransactionLine.ProductIDReference);
            }
            // With no pricing levels, the line keeps whatever rate it already had.
            if (SelectedTransactionLine.ProductObject.PricingLevels != null && SelectedTransactionLine.ProductObject.PricingLevels.Count >= 1)
            {
                SelectedTransactionLine.Rate = Convert.ToDouble(((DOProductPricingLevel)SelectedTransactionLine.ProductObject.PricingLevels.FirstOrDefault()).PriceExclusive);
            }
            if (SelectedTransactionLine.ProductObject.TrackSoldSerialNumbers)
            {
                // A product that tracks sold serial numbers opens serial selection at once, which
                // needs a From location to be chosen.
                SerialNumberCommand.Execute(true);
            }
            QuantityAvailableLocationFrom = GetQuantityAvailableFrom();
            QuantityAvailableLocationTo = GetQuantityAvailableTo();
        }

        /// <summary>
        /// Returns 0 unless a From location and a product line are both set and the product can be
        /// loaded. Otherwise it returns the AvailableQuantity of the first stock row at that
        /// location for the product; for example, rows for products 7 and 9 with line product 9 use
        /// the row for 9.
        /// </summary>
        private int GetQuantityAvailableFrom()
        {
            int quantityAvailable = 0;
            if (SelectedFromLocation != null && SelectedFromLocation.ProductLocationID != 0
                && SelectedTransactionLine != null && SelectedTransactionLine.ProductIDReference != 0)
            {
                var productForStockCheck = CurrentClientHelper.ClientProducts.GetProductByProductIDFull(SelectedTransactionLine.ProductIDReference); // This is the current transfer location, where we will be taking the items from.
                if (productForStockCheck != null && productForStockCheck.ProductID != 0)
                {
                    var productStockList = CurrentClientHelper.ClientProducts.GetProductStockByLocationID(SelectedFromLocation.ProductLocationID, false);
                    // Only the first matching row is used, and the cast to int drops any
                    // fractional part of the quantity.
                    productStockList = productStockList.Where(x => x.ProductID == SelectedTransactionLine.ProductIDReference).ToList();
                    if (productStockList.Count > 0)
                    {
                        quantityAvailable = (int)productStockList.FirstOrDefault().AvailableQuantity;
                    }
                }
            }

            return quantityAvailable;
        }

        /// <summary>
        /// Mirrors GetQuantityAvailableFrom for the destination, returning 0 when the To location
        /// or product is not set or no stock row matches.
        /// </summary>
        private int GetQuantityAvailableTo()
        {
            int quantityAvailable = 0;
            if (SelectedToLocation != null && SelectedToLocation.ProductLocationID != 0
                && SelectedTransactionLine != null && SelectedTransactionLine.ProductIDReference != 0)
            {
                var productForStockCheck = CurrentClientHelper.ClientProducts.GetProductByProductIDFull(SelectedTransactionLine.ProductIDReference);
                if (productForStockCheck != null && productForStockCheck.ProductID != 0)
                {
                    var productStockList = CurrentClientHelper.ClientProducts.GetProductStockByLocationID(SelectedToLocation.ProductLocationID, false);
                    productStockList = productStockList.Where(x => x.ProductID == SelectedTransactionLine.ProductIDReference).ToList();
                    if (productStockList.Count > 0)
                    {
                        quantityAvailable = (int)productStockList.FirstOrDefault().AvailableQuantity;
                    }
                }
            }

            return quantityAvailable;
        }

        /// <summary>
        /// Tab Index property to decide and bind respective tab with code behind
        /// </summary>
        public int CurrentTabIndex
        {
            get { return _currentTabIndex; }
            // Setting the index also switches ProductManualSaleTab; for example, 2 selects
            // PublicNotes and builds the notes viewmodel on first use.
            set 
            {
                if (_currentTabIndex == value)
                    return;

                _currentTabIndex = value;
                ProductManualSaleTab = (ProductManualSaleTabs)_currentTabIndex;
                NotifyPropertyChanged(_currentTabIndexEventArgs);
            }
        }

        /// <summary>
        /// Enumeration for tab and also used with combining with _currentTabIndex to set current tab on product start seeting
        /// </summary>
        public enum ProductManualSaleTabs
        {
            /// <summary>
            /// Starting at 1 makes the enum values line up with tab indexes 1 and 2; index 0 maps
            /// to no named member.
            /// </summary>
            Details = 1,
            PublicNotes
        }

        public ProductManualSaleTabs ProductManualSaleTab
        {
            get 
            {
                return _productSettingTab;
            }
            set 
            { 
                if(_productSettingTab == value)
                    return;

                _productSettingTab = value;

                // Only the PublicNotes tab does any work. Its first visit builds a product-entity
                // notes viewmodel in add mode and registers it in ChildVMs; later visits reuse it.
                switch (_productSettingTab)
                {
                    case ProductManualSaleTabs.PublicNotes:
                        {
                            if (PublicNotesVM == null)
                            {
                                PublicNotesVM = new CombinedNotesViewModel(InfusionEntity.Product);
                                PublicNotesVM.CurrentViewMode = ViewMode.AddNewView;
                                PublicNotesVM.StandardNoteVM.CurrentViewMode = ViewMode.AddNewView;
                                // The same DataWrapper instance is shared, so text typed in the
                                // notes tab is what SaveTransactionsAndLines reads.
                                PublicNotesVM.Notes = PublicNotes;
                                ChildVMs.Add(PublicNotesVM);
                            }
                        }
                        break;

                    case ProductManualSaleTabs.Details:
                        break;
                }

                NotifyPropertyChanged(_productSettingTabEventArgs);
            }
        }
    }
}
