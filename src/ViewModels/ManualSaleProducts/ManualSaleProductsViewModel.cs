/*
 * Runs the screen for recording a manual product sale, built on Cinch-style MVVM commands and
 * change-notifying properties. Choosing a source location opens a dialog where the user starts a
 * new transaction or picks a saved one. TransactionSelection_Completed then loads
 * CurrentTransaction and TransactionLines and enables the destination picker and the line grid.
 * Line commands (code entry, note, pricing level, GL lookup, serial numbers, kitset build-up)
 * change SelectedTransactionLine, and CalculateTaxTotals rebuilds the three totals from all lines
 * afterwards. Save and Process both go through SaveOrProcessTransaction, which for an already
 * stored transaction locks it and checks its version before SaveTransactionsAndLines writes the
 * header and lines in one call; Process then also posts the sale.
 */
using Infusion.CommonUtilities;
using Infusion.CommonUtilities.Helpers;
using Infusion.DataObjects;
using Infusion.DataObjects.Financials;
using Infusion.DataObjects.Helpers;
using Infusion.DataObjects.Interfaces;
using Infusion.DataObjects.Products;
using Infusion.DataObjects.Staff;
using Infusion.ViewModels.Helpers;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.ComponentModel;
using Cinch;
using Exceptions = Infusion.CommonUtilities.Exceptions;
using MEFedMVVM.ViewModelLocator;

namespace Infusion.ViewModels
{
    /// <summary>
    /// This view model is for the purpose of Manual Sale.
    /// </summary>
    public class ManualSaleProductsViewModel : InfEditableValidatingViewModelBase
    {
        #region Constructor
        /// <summary>
        /// Wires each command to its CanExecute property and Execute method, then sets the opening
        /// state: only the From location picker is enabled. The To picker and the line grid stay
        /// disabled until a transaction is chosen or created through the dialog that selecting a
        /// From location opens.
        /// </summary>
        public ManualSaleProductsViewModel()
        {
            // Every command is a SimpleCommand whose first lambda is re-evaluated for enablement
            // and whose second runs the matching Execute method; the command parameter is ignored
            // by all of them.
            DeleteLineCommand = new SimpleCommand<object, object>(
                x => this.CanExecuteDeleteLineCommand,
                x => this.ExecuteDeleteLineCommand());
            CodeCommand = new SimpleCommand<object, object>(
                x => this.CanExecuteCodeCommand,
                x => this.ExecuteCodeCommand());
            SaveCommand = new SimpleCommand<object, object>(
                x => this.CanExecuteSaveCommand,
                x => this.ExecuteSaveCommand());
            ProcessCommand = new SimpleCommand<object, object>(
                x => this.CanExecuteProcessCommand,
                x => this.ExecuteProcessCommand());
            SelectProductPricingCommand = new SimpleCommand<object, object>(
                x => this.CanExecuteSelectProductPricingCommand,
                x => this.ExecuteSelectProductPricingCommand());
            GLLookupCommand = new SimpleCommand<object, object>(
                x => this.CanExecuteGLLookupCommand,
                x => this.ExecuteGLLookupCommand());
            InsertNoteCommand = new SimpleCommand<object, object>(
                x => this.CanExecuteInsertNoteCommand,
                x => this.ExecuteInsertNoteCommand());
            ShowAllSavedTransactionsCommand = new SimpleCommand<object, object>(
                x => this.CanExecuteShowAllSavedTransactionsCommand,
                x => this.ExecuteShowAllSavedTransactionsCommand());
            SerialNumberCommand = new SimpleCommand<object, object>(
                x => this.CanExecuteSerialNumberCommand,
                x => this.ExecuteSerialNumberCommand());
            TestCommand = new SimpleCommand<object, object>(
                x => this.CanExecuteTestCommand,
                x => this.ExecuteTestCommand());
            KitsetCustomBuildUpCommand = new SimpleCommand<object, object>(
                x => this.CanExecuteKitsetCustomBuildUpCommand,
                x => this.ExecuteKitsetCustomBuildUpCommand());
            CancelCommand = new SimpleCommand<object, object>(
                x => this.CanExecuteCancelCommand,
                x => this.ExecuteCancelCommand());

            // Window title shown for this workspace.
            this.DisplayName = "Products Manual Sale";
            // Index 1 goes through the CurrentTabIndex setter and is cast to
            // ProductManualSaleTabs.Details, so the screen opens on the details tab without
            // creating the notes view model.
            this.CurrentTabIndex = 1;
            // Lines cannot be edited until TransactionSelection_Completed or SelectedToLocation
            // turns this on.
            this.TransactionLinesIsEnabled = false;
            // The From picker is the first step; its setter disables it again once a location is
            // chosen.
            this.FromLocationIsEnabled = true;
            this.ToLocationIsEnabled = false;
            // One wrapper object holds the public notes text for the whole screen; the notes tab
            // is bound to this same instance, and SaveTransactionsAndLines reads its DataValue
            // when saving.
            this.PublicNotes = new DataWrapper<string>(this, _publicNotesChangeArgs);
            // This audit number type is used when proposing the next order number, when committing
            // it on save, and by OrderNumberVM; Cancel rolls back against the same type by name.
            this._currentAuditNumType = AuditNumType.OrderManualSaleProduct;
            // Stamped onto CurrentTransaction.TransactionType on every save.
            this._currentProdTransType = ProductTransactionType.ManualSale;
        }
        #endregion
        #region Variable Declarations
        /// <summary>
        /// Kind of running number that order numbers for this screen are drawn from.
        /// </summary>
        private AuditNumType _currentAuditNumType;
        /// <summary>
        /// Transaction type written into every saved transaction.
        /// </summary>
        private ProductTransactionType _currentProdTransType;

        /// <summary>
        /// Notes tab view model; stays null until the PublicNotes tab is first shown.
        /// </summary>
        private CombinedNotesViewModel _publicNotesViewModel;
        /// <summary>
        /// Static change arguments like this one are built once per property and passed to
        /// NotifyPropertyChanged so bindings refresh that property.
        /// </summary>
        public static readonly PropertyChangedEventArgs _publicNotesViewModelEventArgs = ObservableHelper.CreateArgs<ManualSaleProductsViewModel>(x => x.PublicNotesVM);

        private static readonly PropertyChangedEventArgs _publicNotesChangeArgs = ObservableHelper.CreateArgs<ManualSaleProductsViewModel>(x => x.PublicNotes);
        /// <summary>
        /// Backing field for the notes wrapper created in the constructor.
        /// </summary>
        private DataWrapper<string> _publicNotes;

        /// <summary>
        /// Dialog model for entering a note line; the getter recreates it whenever it is null.
        /// </summary>
        private EnterDescriptionViewModel _transactionLineNoteVM = null;
        public static readonly PropertyChangedEventArgs _transactionLineNoteVMEventArgs = InfObservableHelper.CreateArgs<ManualSaleProductsViewModel>(x => x.TransactionLineNoteVM);

        /// <summary>
        /// Cached list of product locations, loaded on first read of Locations.
        /// </summary>
        private ObservableCollection<DOProductLocation> _locations;
        public static readonly PropertyChangedEventArgs _locationsEventArgs = ObservableHelper.CreateArgs<ManualSaleProductsViewModel>(x => x.Locations);

        /// <summary>
        /// Location stock is sold from; its ID and address ID are written into the transaction on
        /// save.
        /// </summary>
        private DOProductLocation _selectedFromLocation;
        public static readonly PropertyChangedEventArgs _selectedFromLocationEventArgs = InfObservableHelper.CreateArgs<ManualSaleProductsViewModel>(x => x.SelectedFromLocation);

        /// <summary>
        /// Destination location; selecting it enables the line grid.
        /// </summary>
        private DOProductLocation _selectedToLocation;
        public static readonly PropertyChangedEventArgs _selectedToLocationEventArgs = InfObservableHelper.CreateArgs<ManualSaleProductsViewModel>(x => x.SelectedToLocation);

        /// <summary>
        /// Contact panel showing the From location's address.
        /// </summary>
        private ProductLocationContactViewModel _fromVM;
        public static readonly PropertyChangedEventArgs _fromVMEventArgs = InfObservableHelper.CreateArgs<ManualSaleProductsViewModel>(x => x.FromVM);

        /// <summary>
        /// Contact panel for the To side; its ContactDetail may be saved as a new address by
        /// SaveOptionalAddress.
        /// </summary>
        private ProductLocationContactViewModel _toVM;
        public static readonly PropertyChangedEventArgs _toVMEventArgs = InfObservableHelper.CreateArgs<ManualSaleProductsViewModel>(x => x.ToVM);

        /// <summary>
        /// Dialog model used to choose between adding a new transaction and editing a saved one;
        /// TransactionSelection_Completed reads its ButtonSelection and SelectedTransaction.
        /// </summary>
        private ManageManualSaleTransactionsViewModel _manageLocationTransactionsVM;
        public static readonly PropertyChangedEventArgs _manageLocationTransactionsVMEventArgs = InfObservableHelper.CreateArgs<ManualSaleProductsViewModel>(x => x.ManageLocationTransactionsVM);

        /// <summary>
        /// While true, setting SelectedFromLocation skips updating the From panel and opening the
        /// transaction dialog.
        /// </summary>
        private bool _silentLocationChange;
        public static readonly PropertyChangedEventArgs _silentLocationChangeEventArgs = InfObservableHelper.CreateArgs<ManualSaleProductsViewModel>(x => x.SilentLocationChange);

        private bool _fromLocationIsEnabled;
        public static readonly PropertyChangedEventArgs _fromLocationIsEnabledEventArgs = InfObservableHelper.CreateArgs<ManualSaleProductsViewModel>(x => x.FromLocationIsEnabled);

        private bool _toLocationIsEnabled;
        public static readonly PropertyChangedEventArgs _toLocationIsEnabledEventArgs = InfObservableHelper.CreateArgs<ManualSaleProductsViewModel>(x => x.ToLocationIsEnabled);

        /// <summary>
        /// Labels built once from the configured tax name.
        /// </summary>
        private string _taxInclusiveText;
        public static readonly PropertyChangedEventArgs _taxInclusiveTextEventArgs = ObservableHelper.CreateArgs<AddEditProductViewModel>(x => x.TaxInclusiveText);

        private string _taxExclusiveText;
        public static readonly PropertyChangedEventArgs _taxExclusiveTextEventArgs = ObservableHelper.CreateArgs<AddEditProductViewModel>(x => x.TaxExclusiveText);

        private string _taxText;
        public static readonly PropertyChangedEventArgs _taxTextEventArgs = InfObservableHelper.CreateArgs<ManualSaleProductsViewModel>(x => x.TaxText);

        /// <summary>
        /// Sum of line totals for lines that reference a product, before tax.
        /// </summary>
        private decimal _totalTaxExclusive;
        public static readonly PropertyChangedEventArgs _totalTaxExclusiveEventArgs = InfObservableHelper.CreateArgs<ManualSaleProductsViewModel>(x => x.TotalTaxExclusive);

        /// <summary>
        /// TotalTaxExclusive plus TotalTax, set at the end of CalculateTaxTotals.
        /// </summary>
        private decimal _totalTaxInclusive;
        public static readonly PropertyChangedEventArgs _totalTaxInclusiveEventArgs = InfObservableHelper.CreateArgs<ManualSaleProductsViewModel>(x => x.TotalTaxInclusive);

        /// <summary>
        /// Tax summed line by line in CalculateTaxTotals.
        /// </summary>
        private decimal _totalTax;
        public static readonly PropertyChangedEventArgs _totalTaxEventArgs = InfObservableHelper.CreateArgs<ManualSaleProductsViewModel>(x => x.TotalTax);

        /// <summary>
        /// Transaction being edited; null until a choice is made in the transaction dialog.
        /// </summary>
        private DOProductTransaction _currentTransaction;
        public static readonly PropertyChangedEventArgs _currentTransactionEventArgs = InfObservableHelper.CreateArgs<ManualSaleProductsViewModel>(x => x.CurrentTransaction);

        /// <summary>
        /// Rows shown in the grid; the getter keeps at least one row whenever a transaction is
        /// loaded.
        /// </summary>
        private ObservableCollection<DOProductTransactionLine> _transactionLines;
        public static readonly PropertyChangedEventArgs _transactionLinesEventArgs = InfObservableHelper.CreateArgs<ManualSaleProductsViewModel>(x => x.TransactionLines);

        /// <summary>
        /// Row the line commands act on; the getter falls back to the first row.
        /// </summary>
        private DOProductTransactionLine _selectedTransactionLine;
        public static readonly PropertyChangedEventArgs _selectedTransactionLineEventArgs = InfObservableHelper.CreateArgs<ManualSaleProductsViewModel>(x => x.SelectedTransactionLine);

        private bool _transactionLinesIsEnabled = false;
        public static readonly PropertyChangedEventArgs _transactionLinesIsReadOnlyEventArgs = InfObservableHelper.CreateArgs<ManualSaleProductsViewModel>(x => x.TransactionLinesIsEnabled);

        /// <summary>
        /// Product search dialog model; setting it to null makes the next read build and run a
        /// fresh lookup.
        /// </summary>
        private EntityLookupViewModel _productLookupVM;
        public static readonly PropertyChangedEventArgs _productLookupVMEventArgs = InfObservableHelper.CreateArgs<ManualSaleProductsViewModel>(x => x.ProductLookupVM);

        /// <summary>
        /// Pricing level picker, replaced with a new instance each time the pricing command runs.
        /// </summary>
        private SelectProductPricingViewModel _selectProductPricingVM;
        public static readonly PropertyChangedEventArgs _selectProductPricingVMEventArgs = InfObservableHelper.CreateArgs<ManualSaleProductsViewModel>(x => x.SelectProductPricingVM);

        /// <summary>
        /// General ledger account search dialog model, rebuilt each time the GL command runs.
        /// </summary>
        private EntityLookupViewModel _glLookupVM;
        public static readonly PropertyChangedEventArgs _glLookupVMEventArgs = InfObservableHelper.CreateArgs<ManualSaleProductsViewModel>(x => x.GLLookupVM);

        /// <summary>
        /// Order number generator bound to the same audit number type as this screen.
        /// </summary>
        private AutoGenerateNumberViewModel _orderNumberVM;
        public static readonly PropertyChangedEventArgs _orderNumberVMEventArgs = InfObservableHelper.CreateArgs<ManualSaleProductsViewModel>(x => x.OrderNumberVM);

        /// <summary>
        /// Dialog model for kitset serial numbers; only created by the serial number command.
        /// </summary>
        private KitsetSerialNumbersViewModel _kitsetSerialNumbersVM = null;
        public static readonly PropertyChangedEventArgs _kitsetSerialNumbersVMEventArgs = InfObservableHelper.CreateArgs<ManualSaleProductsViewModel>(x => x.KitsetSerialNumbersVM);

        /// <summary>
        /// Dialog model for picking serial numbers of a plain product; created on first read and
        /// reused across lines.
        /// </summary>
        private AddEditSerialNumbersViewModel _addEditSerialNumbersVM = null;
        public static readonly PropertyChangedEventArgs _addEditSerialNumbersVMEventArgs = InfObservableHelper.CreateArgs<ManualSaleProductsViewModel>(x => x.AddEditSerialNumbersVM);

        /// <summary>
        /// Selected tab as an integer; its setter converts it into ProductManualSaleTab.
        /// </summary>
        private int _currentTabIndex;
        public static readonly PropertyChangedEventArgs _currentTabIndexEventArgs = ObservableHelper.CreateArgs<ManualSaleProductsViewModel>(x => x.CurrentTabIndex);

        /// <summary>
        /// Selected tab as the enum declared at the end of the class.
        /// </summary>
        private ProductManualSaleTabs _productSettingTab;
        public static readonly PropertyChangedEventArgs _productSettingTabEventArgs = ObservableHelper.CreateArgs<ManualSaleProductsViewModel>(x => x.ProductManualSaleTab);
        #endregion
        #region DeleteLineCommand
        /// <summary>
        /// Delete is only offered when the getter of SelectedTransactionLine yields a row, which
        /// includes its fallback to the first row.
        /// </summary>
        private bool CanExecuteDeleteLineCommand
        {
            get { return this.SelectedTransactionLine != null; }
        }

        public SimpleCommand<object, object> DeleteLineCommand { get; private set; }

        /// <summary>
        /// Removes the selected row and rebuilds the totals.
        /// </summary>
        private void ExecuteDeleteLineCommand()
        {
            try
            {
                if (this.SelectedTransactionLine != null)
                {
                    // If this removes the last row, CalculateTaxTotals reads TransactionLines
                    // next, and that getter appends a fresh blank row when a transaction is
                    // loaded.
                    TransactionLines.Remove(SelectedTransactionLine);
                    CalculateTaxTotals();
                }
            }
            catch (Exception ex)
            {
                // Every command ends with the same handler: the exception goes to
                // ExceptionHelper.CheckExceptionType with GlobalException, its message is shown in
                // an error box, and it is logged under the System event category.
                ExceptionHelper.CheckExceptionType(ex, typeof(Exceptions.GlobalException));
                _messageBoxService.ShowError(ex.Message);
                CurrentClientHelper.ClientAudit.LogException(ex, EventCategory.System);
            }
        }
        #endregion
        #region CodeCommand
        private bool CanExecuteCodeCommand
        {
            get { return true; }
        }

        public SimpleCommand<object, object> CodeCommand { get; private set; }

        /// <summary>
        /// Resolves what the user typed into the selected row's code cell: a note marker, an exact
        /// barcode, or a search term for the product lookup dialog.
        /// </summary>
        private void ExecuteCodeCommand()
        {
            try
            {
                string currentCode = SelectedTransactionLine.ProductCode;
                // "/N".ToLower() is "/n", so the marker is accepted in either case, but only once
                // surrounding spaces are trimmed and nothing else is in the cell.
                if (currentCode.Trim() == "/N" || currentCode.Trim() == "/N".ToLower())
                {
                    //Execute a note - Open a new window
                    InsertNoteCommand.Execute(true);
                    // The note dialog has replaced the row's contents, so no product search
                    // follows.
                    return;
                }

                // First tries the code as a barcode.
                var products = CurrentClientHelper.ClientProducts.GetProductsByBarcode(currentCode);
                // Takes the barcode route only when exactly one product matches and the code is
                // not blank; two or more matches fall through to the search dialog.
                if (products != null && products.Count == 1 && !string.IsNullOrWhiteSpace(currentCode))
                {
                    //Barcode exists for this product
                    SetChosenProduct(products[0]);
                }
                else
                {
                    // The paged search below asks only for page 1 with 10 rows; the returned rows
                    // are discarded and only the total count decides whether the dialog opens.
                    long totalRows = 0;
                    // When the search finds nothing, totalRows stays 0 and the row is left
                    // unchanged without any message.
                    CurrentClientHelper.ClientProducts.SearchProductsPaged(true, true, currentCode, 1, 10, out totalRows, LookupGridType.ProductEntity);
                    if (totalRows > 0)
                    {
                        //Force the lookup again and select product this time
                        ProductLookupVM = null;
                        // ProductLookupVM was just set to null, so this read builds a new lookup
                        // model that has already run its lookup command, and the typed code is
                        // then applied as its search text.
                        ProductLookupVM.EntityLookup.SearchString(currentCode);
                        // If the user cancels, the row keeps its typed code and no product is set.
                        var result = _uiVisualizerService.ShowDialog("Common.EntityLookupSearchView", ProductLookupVM);
                        {
                            if (result.HasValue && result.Value)
                            {
                                // The entity picked in the grid is stored on the lookup model and
                                // then applied to the selected row through SetChosenProduct.
                                ProductLookupVM.Entity = ProductLookupVM.EntityLookup.GetEntity();
                                SetChosenProduct((DOProduct)ProductLookupVM.Entity);
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                ExceptionHelper.CheckExceptionType(ex, typeof(Exceptions.GlobalException));
                _messageBoxService.ShowError(ex.Message);
                CurrentClientHelper.ClientAudit.LogException(ex, EventCategory.System);
            }
        }
        #endregion
        #region SaveCommand
        private bool CanExecuteSaveCommand
        {
            get { return true; }
        }

        public SimpleCommand<object, object> SaveCommand { get; private set; }

        /// <summary>
        /// Saves without posting and closes the workspace when the save succeeds.
        /// </summary>
        private void ExecuteSaveCommand()
        {
            try
            {
                // Returns false when an existing transaction is stale or its lock cannot be taken;
                // in that case the screen stays open.
                if (SaveOrProcessTransaction(false))
                {
                    _messageBoxService.ShowInformation("The product transaction saved successfully");
                    // true is passed to the close command on success; Cancel passes false.
                    CloseWorkSpaceCommand.Execute(true);
                }
            }
            catch (Exception ex)
            {
                ExceptionHelper.CheckExceptionType(ex, typeof(Exceptions.GlobalException));
                _messageBoxService.ShowError(ex.Message);
                CurrentClientHelper.ClientAudit.LogException(ex, EventCategory.System);
            }
        }
        #endregion
        #region ProcessCommand
        private bool CanExecuteProcessCommand
        {
            get { return true; }
        }

        public SimpleCommand<object, object> ProcessCommand { get; private set; }

        /// <summary>
        /// Saves the transaction first, then posts the saved transaction as a manual sale in a
        /// separate atomic call.
        /// </summary>
        private void ExecuteProcessCommand()
        {
            try
            {
                // The posting call sees the CurrentTransaction returned by the save, so it carries
                // the IDs the save assigned.
                if (SaveOrProcessTransaction(true))
                {
                    // If posting throws, the save has already happened and the handler below only
                    // reports and logs the error.
                    CurrentClientHelper.ClientProducts.PostManualSaleProductAtomic(CurrentTransaction);
                    _messageBoxService.ShowInformation("The product transaction was processed successfully");
                    CloseWorkSpaceCommand.Execute(true);
                }
            }
            catch (Exception ex)
            {
                ExceptionHelper.CheckExceptionType(ex, typeof(Exceptions.GlobalException));
                _messageBoxService.ShowError(ex.Message);
                CurrentClientHelper.ClientAudit.LogException(ex, EventCategory.System);
            }
        }
        #endregion
        #region SelectProductPricingCommand
        private bool CanExecuteSelectProductPricingCommand
        {
            get { return true; }
        }

        public SimpleCommand<object, object> SelectProductPricingCommand { get; private set; }

        /// <summary>
        /// Lets the user pick one of the product's pricing levels and applies its tax-exclusive
        /// price as the row's rate.
        /// </summary>
        private void ExecuteSelectProductPricingCommand()
        {
            try
            {
                if (SelectedTransactionLine != null && SelectedTransactionLine.ProductObject != null)
                {
                    // Discards any previous picker so the getter creates a fresh one for this
                    // product.
                    SelectProductPricingVM = null;
                    // The product is reloaded by code rather than taken from the row, so the
                    // picker works with the stored product's pricing levels.
                    SelectProductPricingVM.CurrentProduct = CurrentClientHelper.ClientProducts.GetProductByProductCode(SelectedTransactionLine.ProductObject.ProductCode);
                    SelectProductPricingVM.RecalculateAllPricingLevels();
                    var result = _uiVisualizerService.ShowDialog("Common.GenericWindow", SelectProductPricingVM);
                    // Cancelling leaves the row's rate unchanged.
                    if (result.HasValue && result.Value)
                    {
                        // Price is converted from the pricing level's exclusive price to the row's
                        // double rate; tax is added later through the tax rate in
                        // CalculateTaxTotals.
                        SelectedTransactionLine.Rate = Convert.ToDouble(SelectProductPricingVM.SelectedPricingLevel.PriceExclusive);
                        SelectedTransactionLine.Recalculate();
                        CalculateTaxTotals();
                        // Applying a price to the bottom row appends a new blank row for the next
                        // entry.
                        CheckIfLastLine();
                    }
                }
            }
            catch (Exception ex)
            {
                ExceptionHelper.CheckExceptionType(ex, typeof(Exceptions.GlobalException));
                _messageBoxService.ShowError(ex.Message);
                CurrentClientHelper.ClientAudit.LogException(ex, EventCategory.System);
            }
        }
        #endregion
        #region GLLookupCommand
        private bool CanExecuteGLLookupCommand
        {
            get { return true; }
        }

        public SimpleCommand<object, object> GLLookupCommand { get; private set; }

        /// <summary>
        /// Replaces the selected row's code with a general ledger account code picked from a search
        /// dialog seeded with the current code.
        /// </summary>
        private void ExecuteGLLookupCommand()
        {
            try
            {
                string currentCode = SelectedTransactionLine.ProductCode;
                // Resetting to null makes the getter build a new lookup of general ledger account
                // type.
                GLLookupVM = null;
                GLLookupVM.EntityLookup.AddWorkspace();
                GLLookupVM.EntityLookup.SearchString(currentCode);
                var result = _uiVisualizerService.ShowDialog("Common.EntityLookupSearchView", GLLookupVM);
                {
                    if (result.HasValue && result.Value)
                    {
                        // Only the code is written; the row's product, rate and tax are left as
                        // they were.
                        SelectedTransactionLine.ProductCode = GLLookupVM.EntityLookup.GetEntityCode();
                    }
                }
            }
            catch (Exception ex)
            {
                ExceptionHelper.CheckExceptionType(ex, typeof(Exceptions.GlobalException));
                _messageBoxService.ShowError(ex.Message);
                CurrentClientHelper.ClientAudit.LogException(ex, EventCategory.System);
            }
        }
        #endregion
        #region InsertNoteCommand
        private bool CanExecuteInsertNoteCommand
        {
            get { return true; }
        }

        public SimpleCommand<object, object> InsertNoteCommand { get; private set; }

        /// <summary>
        /// Turns the selected row into a free-text note row with no quantity or value.
        /// </summary>
        private void ExecuteInsertNoteCommand()
        {
            try
            {
                // A new note dialog model is created for every note so earlier text is not carried
                // over.
                TransactionLineNoteVM = null;
                TransactionLineNoteVM.CurrentViewMode = ViewMode.AddingNewRecord;
                TransactionLineNoteVM.DisplayName = "Enter Note";
                var result = _uiVisualizerService.ShowDialog("Common.GenericWindow", TransactionLineNoteVM);
                if (result.HasValue && result.Value)
                {
                    // The note text goes into both the description and the notes field of the row.
                    this.SelectedTransactionLine.ProductDescription = TransactionLineNoteVM.Description.DataValue;
                    this.SelectedTransactionLine.Notes = TransactionLineNoteVM.Description.DataValue;
                    // "/N" is the same marker that ExecuteCodeCommand recognises, so typing it
                    // again reopens this dialog.
                    this.SelectedTransactionLine.ProductCode = "/N";
                    this.SelectedTransactionLine.TransactionLineType = ProductTransactionLineType.Note;
                    // Quantity and rate are zeroed and the row recalculated so the note
                    // contributes nothing to the line total.
                    this.SelectedTransactionLine.Quantity = 0;
                    this.SelectedTransactionLine.Rate = 0;
                    this.SelectedTransactionLine.Recalculate();
                    CalculateTaxTotals();
                }
            }
            catch (Exception ex)
            {
                ExceptionHelper.CheckExceptionType(ex, typeof(Exceptions.GlobalException));
                _messageBoxService.ShowError(ex.Message);
                CurrentClientHelper.ClientAudit.LogException(ex, EventCategory.System);
            }
        }
        #endregion
        #region ShowAllSavedTransactionsCommand
        private bool CanExecuteShowAllSavedTransactionsCommand
        {
            get { return true; }
        }

        public SimpleCommand<object, object> ShowAllSavedTransactionsCommand { get; private set; }

        /// <summary>
        /// Opens the transaction chooser independently of location selection and applies the result
        /// the same way the From location setter does.
        /// </summary>
        private void ExecuteShowAllSavedTransactionsCommand()
        {
            try
            {
                ManageLocationTransactionsVM = new ManageManualSaleTransactionsViewModel(true, false);                
                var result = _uiVisualizerService.ShowDialog("Common.GenericWindow", ManageLocationTransactionsVM);

                // Does nothing unless the dialog returned true.
                TransactionSelection_Completed(result);
            }
            catch (Exception ex)
            {
                ExceptionHelper.CheckExceptionType(ex, typeof(Exceptions.GlobalException));
                _messageBoxService.ShowError(ex.Message);
                CurrentClientHelper.ClientAudit.LogException(ex, EventCategory.System);
            }
        }
        #endregion
        #region SerialNumberCommand
        private bool CanExecuteSerialNumberCommand
        {
            get { return true; }
        }

        public SimpleCommand<object, object> SerialNumberCommand { get; private set; }

        /// <summary>
        /// Collects serial numbers for the selected row; kitsets get a component-level dialog and
        /// plain products a single list drawn from stock at the From location.
        /// </summary>
        private void ExecuteSerialNumberCommand()
        {
            try
            {
                // The kitset path builds one flat list of every serial-tracked product inside the
                // kitset, with quantities combined.
                if (SelectedTransactionLine.ProductObject.IsKitset)
                {
                    KitsetSerialNumbersVM = new KitsetSerialNumbersViewModel();
                    KitsetSerialNumbersVM.SelectedTransactionLine = SelectedTransactionLine;
                    KitsetSerialNumbersVM.SelectedFromLocation = this.SelectedFromLocation.DeepClone();
                    KitsetSerialNumbersVM.SelectedToLocation = this.SelectedFromLocation.DeepClone();

                    List<IDOProductComponent> prodComponents = new List<IDOProductComponent>();
                    IDOProductComponent topLevel = null;
                    List<IDOProductComponent> components = null;

                    // The kitset itself is listed first only when it also tracks sold serial
                    // numbers, using the row's quantity.
                    if (SelectedTransactionLine.ProductObject.TrackSoldSerialNumbers)
                    {
                        topLevel = CurrentClientHelper.ClientProducts.CreateProductComponent(SelectedTransactionLine.ProductIDReference,
                            SelectedTransactionLine.ProductIDReference);
                        // The row stores quantity as a double; components use decimal.
                        topLevel.Quantity = (decimal)SelectedTransactionLine.Quantity;
                        topLevel.ComponentObject = SelectedTransactionLine.ProductObject;
                        topLevel.ProductObject = SelectedTransactionLine.ProductObject;
                        prodComponents.Add(topLevel);
                    }

                    // Adds the custom components for this row if any exist, otherwise the standard
                    // ones, at every depth of the hierarchy.
                    components = GetComponentsRecursive(SelectedTransactionLine.ProductIDReference, SelectedTransactionLine.ProductTransactionLineID);
                    prodComponents.AddRange(components);

                    // Removes components whose product does not track sold serials, then folds
                    // repeated products into one entry. Example: A×2, B×1, A×3 becomes A×5, B×1
                    // when all track serials.
                    prodComponents = RemoveNonSerialNumberComponents(prodComponents);
                    prodComponents = MergeSameProductComponents(prodComponents);

                    // The dialog receives the filtered and merged list as a new observable
                    // collection.
                    KitsetSerialNumbersVM.ProductComponents = new ObservableCollection<IDOProductComponent>(prodComponents);
                    var result = _uiVisualizerService.ShowDialog("Common.GenericWindow", KitsetSerialNumbersVM);
                    if (result.HasValue && result.Value)
                    {
                        SelectedTransactionLine.StockSerials = AddEditSerialNumbersVM.SelectedSerialNumbers.ToList();
                    }
                }
                else
                {
                    // Plain product path: the shared dialog model is reused, so its stock list is
                    // reloaded for this product each time.
                    AddEditSerialNumbersVM.IsReadOnlyInStock = false;
                    if (SelectedTransactionLine.StockSerials != null)
                    {
                        // Serials already chosen for this row are shown as selected; a row without
                        // any keeps the dialog's current selection.
                        AddEditSerialNumbersVM.SelectedSerialNumbers = new ObservableCollection<DOProductStockSerial>(SelectedTransactionLine.StockSerials);
                    }
                    // Available serials come from stock of this product at the From location.
                    AddEditSerialNumbersVM.OriginalInStockSerialNumbers = CurrentClientHelper.ClientProducts.GetProductStockSerialByLocationAndProductID(SelectedFromLocation.ProductLocationID,
                        SelectedTransactionLine.ProductIDReference);
                    // Called after both selected and original lists are set, so the in-stock list
                    // is refreshed against the current selection.
                    AddEditSerialNumbersVM.RefreshInStockSerialNumbers();
                    var result = _uiVisualizerService.ShowDialog("Common.GenericWindow", AddEditSerialNumbersVM);
                    if (result.HasValue && result.Value)
                    {
                        // The row gets a plain list copy of the serials chosen in the dialog.
                        SelectedTransactionLine.StockSerials = AddEditSerialNumbersVM.SelectedSerialNumbers.ToList();
                    }
                }
            }
            catch (Exception ex)
            {
                ExceptionHelper.CheckExceptionType(ex, typeof(Exceptions.GlobalException));
                _messageBoxService.ShowError(ex.Message);
                CurrentClientHelper.ClientAudit.LogException(ex, EventCategory.System);
            }
        }
        #endregion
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
                    var trackSold = SelectedTransactionLine.ProductObject.TrackSoldSerialNumbers;
                }
            }
            catch (Exception ex)
            {
                ExceptionHelper.CheckExceptionType(ex, typeof(Exceptions.GlobalException));
                _messageBoxService.ShowError(ex.Message);
                CurrentClientHelper.ClientAudit.LogException(ex, EventCategory.System);
            }
        }
        #endregion
        #region KitsetCustomBuildUpCommand
        /// <summary>
        /// Enabled only for a selected row whose product is a kitset; rows without a product
        /// disable the command.
        /// </summary>
        private bool CanExecuteKitsetCustomBuildUpCommand
        {
            get
            {
                bool result = false;
                if (SelectedTransactionLine != null && SelectedTransactionLine.ProductObject != null)
                {
                    result = SelectedTransactionLine.ProductObject.IsKitset;
                }
                return result;
            }
        }

        public SimpleCommand<object, object> KitsetCustomBuildUpCommand { get; private set; }

        /// <summary>
        /// Opens the component editor for the selected kitset row so its build-up can be customised
        /// for this one row.
        /// </summary>
        private void ExecuteKitsetCustomBuildUpCommand()
        {
            try
            {
                ManageProductComponentViewModel mpcvm = new ManageProductComponentViewModel();
                // Components are keyed by both the row ID and the product ID, which lets custom
                // components of one row differ from the product's standard build.
                mpcvm.CurrentTransactionLineID = SelectedTransactionLine.ProductTransactionLineID;
                mpcvm.CurrentProductID = SelectedTransactionLine.ProductIDReference;
                // Components are loaded before the hierarchy, as both need the IDs set above.
                mpcvm.RefreshComponents();
                mpcvm.RefreshHierarchy();

                var result = _uiVisualizerService.ShowDialog("Common.GenericWindow", mpcvm);
                if (result.HasValue && result.Value)
                {
                    // Changes are written only when the dialog returns true; cancelling discards
                    // them.
                    mpcvm.SaveAndUpdateChangedCustomComponents();
                    _messageBoxService.ShowInformation("Custom build kitset saved");
                }
            }
            catch (Exception ex)
            {
                ExceptionHelper.CheckExceptionType(ex, typeof(Exceptions.GlobalException));
                _messageBoxService.ShowError(ex.Message);
                CurrentClientHelper.ClientAudit.LogException(ex, EventCategory.System);
            }
        }
        #endregion
        #region CancelCommand
        private bool CanExecuteCancelCommand
        {
            get { return true; }
        }

        public SimpleCommand<object, object> CancelCommand { get; private set; }

        /// <summary>
        /// Closes the workspace; if the transaction was never saved, it first tries to return its
        /// proposed order number.
        /// </summary>
        private void ExecuteCancelCommand()
        {
            try
            {
                // ProductTransactionID 0 means the transaction has not been saved, so the number
                // proposed when it was created may still be reclaimable.
                if (CurrentTransaction != null && CurrentTransaction.ProductTransactionID == 0)
                {
                    int orderNumber;
                    // Order numbers are stored as strings; one that does not parse as an integer
                    // skips the rollback.
                    if (int.TryParse(CurrentTransaction.OrderNumber, out orderNumber))
                    {
                        // The rollback is only an attempt; closing happens whatever it does.
                        CurrentClientHelper.ClientAdmin.AttemptAuditNumRollback(AuditNumType.OrderManualSaleProduct, orderNumber);
                    }
                }
                // false tells the close command this is a cancel rather than a successful save.
                CloseWorkSpaceCommand.Execute(false);
            }
            catch (Exception ex)
            {
                ExceptionHelper.CheckExceptionType(ex, typeof(Exceptions.GlobalException));
                _messageBoxService.ShowError(ex.Message);
                CurrentClientHelper.ClientAudit.LogException(ex, EventCategory.System);
            }
        }
        #endregion
        #region Properties
        #region PublicNotesVM
        public CombinedNotesViewModel PublicNotesVM
        {
            get
            {
                return _publicNotesViewModel;
            }
            set
            {
                if (_publicNotesViewModel == value)
                    return;

                _publicNotesViewModel = value;
                NotifyPropertyChanged(_publicNotesViewModelEventArgs);
            }
        }
        #endregion
        #region PublicNotes
        /// <summary>
        /// Set once in the constructor; callers change its DataValue rather than replacing the
        /// wrapper, so the notes tab stays bound to the same object.
        /// </summary>
        public DataWrapper<string> PublicNotes
        {
            get
            {
                return _publicNotes;
            }
            private set
            {
                if (_publicNotes == value)
                    return;

                _publicNotes = value;
                NotifyPropertyChanged(_publicNotesChangeArgs);
            }
        }
        #endregion
        #region TransactionLineNoteVM
        /// <summary>
        /// Recreated on the first read after being set to null.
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
        #endregion
        #region Locations
        /// <summary>
        /// Loads the locations from the product service on first read and caches them;
        /// RefreshLocations replaces the cache and notifies.
        /// </summary>
        public ObservableCollection<DOProductLocation> Locations
        {
            get
            {
                if (_locations == null)
                {
                    _locations = new ObservableCollection<DOProductLocation>(
                        CurrentClientHelper.ClientProducts.GetProductLocations(false));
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
        #endregion
        #region SelectedFromLocation
        /// <summary>
        /// Choosing a From location locks the picker, shows its address, and immediately asks
        /// whether to add a new transaction or edit a saved one for that location.
        /// </summary>
        public DOProductLocation SelectedFromLocation
        {
            get
            {
                return _selectedFromLocation;
            }
            set
            {
                if (_selectedFromLocation == value)
                    return;

                _selectedFromLocation = value;
                // The picker is disabled after the first choice, so a new workspace is needed to
                // sell from another location.
                FromLocationIsEnabled = false;

                // TransactionSelection_Completed raises SilentLocationChange while it applies a
                // choice, so a From location set during that time does not reopen the dialog.
                if (!SilentLocationChange)
                {
                    FromVM.CurrentLocation = value;
                    // The From panel shows the location's own address detail.
                    FromVM.ContactDetail = value.AddressDetail;

                    // The chooser is built for this location so it can list that location's saved
                    // transactions.
                    ManageLocationTransactionsVM = new ManageManualSaleTransactionsViewModel(value);

                    var result = _uiVisualizerService.ShowDialog("Common.GenericWindow", ManageLocationTransactionsVM);

                    // The dialog's outcome decides whether a transaction is loaded; cancelling
                    // leaves CurrentTransaction as it was.
                    TransactionSelection_Completed(result);
                }

                // Notification is raised after the dialog closes, so bindings see the new location
                // only then.
                NotifyPropertyChanged(_selectedFromLocationEventArgs);
            }
        }
        #endregion
        #region SelectedToLocation
        /// <summary>
        /// Accepts any location other than the From location, then locks the picker and opens the
        /// line grid.
        /// </summary>
        public DOProductLocation SelectedToLocation
        {
            get
            {
                return _selectedToLocation;
            }
            set
            {
                if (_selectedToLocation == value)
                    return;

                // Picking the same location as From shows a message and returns early, leaving the
                // previous To location and no notification.
                if (this.SelectedFromLocation != null && value.ProductLocationID == this.SelectedFromLocation.ProductLocationID)
                {
                    _messageBoxService.ShowInformation("Please select a different location to transfer to");
                    return;
                }
                _selectedToLocation = value;
                ToLocationIsEnabled = false;
                // Choosing the destination is what enables line entry when a transaction exists.
                TransactionLinesIsEnabled = true;

                // The To panel takes the location's address as its contact detail, replacing any
                // blank detail set when the transaction was created.
                ToVM.CurrentLocation = value;
                ToVM.ContactDetail = value.AddressDetail;

                NotifyPropertyChanged(_selectedToLocationEventArgs);
            }
        }
        #endregion
        #region FromVM
        /// <summary>
        /// Created on first read so the From setter can always assign to it.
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
        #endregion
        #region ToVM
        /// <summary>
        /// Created on first read; SaveOptionalAddress reads its ContactDetail on save.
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
        #endregion
        #region ManageLocationTransactionsVM
        /// <summary>
        /// Only set by the From location setter and the show-all command;
        /// TransactionSelection_Completed assumes it holds the dialog that just closed.
        /// </summary>
        public ManageManualSaleTransactionsViewModel ManageLocationTransactionsVM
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
        #endregion
        #region SilentLocationChange
        /// <summary>
        /// Raised and cleared by TransactionSelection_Completed around applying a dialog choice.
        /// </summary>
        public bool SilentLocationChange
        {
            get
            {
                return _silentLocationChange;
            }
            set
            {
                if (_silentLocationChange == value)
                    return;

                _silentLocationChange = value;
                NotifyPropertyChanged(_silentLocationChangeEventArgs);
            }
        }
        #endregion
        #region FromLocationIsEnabled
        public bool FromLocationIsEnabled
        {
            get
            {
                return _fromLocationIsEnabled;
            }
            set
            {
                if (_fromLocationIsEnabled == value)
                    return;

                _fromLocationIsEnabled = value;
                NotifyPropertyChanged(_fromLocationIsEnabledEventArgs);
            }
        }
        #endregion
        #region ToLocationIsEnabled
        public bool ToLocationIsEnabled
        {
            get
            {
                return _toLocationIsEnabled;
            }
            set
            {
                if (_toLocationIsEnabled == value)
                    return;

                _toLocationIsEnabled = value;
                NotifyPropertyChanged(_toLocationIsEnabledEventArgs);
            }
        }
        #endregion
        #region TaxInclusiveText
        /// <summary>
        /// Built from the tax name setting on first read, e.g. a tax name of "VAT" gives "VAT
        /// Inclusive".
        /// </summary>
        public string TaxInclusiveText
        {
            get
            {
                if (_taxInclusiveText == null)
                {
                    string taxRate = CurrentApplicationSettingContext.Financials_TaxName;
                    // Assigned through the property rather than the field, so a change
                    // notification is raised from inside the getter.
                    TaxInclusiveText = string.Format("{0} Inclusive", taxRate);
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
        #endregion
        #region TaxExclusiveText
        public string TaxExclusiveText
        {
            get
            {
                if (_taxExclusiveText == null)
                {
                    string taxRate = CurrentApplicationSettingContext.Financials_TaxName;
                    // Same lazy pattern as TaxInclusiveText, with the suffix " Exclusive".
                    TaxExclusiveText = string.Format("{0} Exclusive", taxRate);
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
        #endregion
        #region TaxText
        /// <summary>
        /// Holds the bare tax name; unlike the two labels above, the getter fills the field
        /// directly, so no notification is raised on first read.
        /// </summary>
        public string TaxText
        {
            get
            {
                if (_taxText == null)
                {
                    _taxText = CurrentApplicationSettingContext.Financials_TaxName;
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
        #endregion
        #region TotalTaxExclusive
        /// <summary>
        /// Set only by CalculateTaxTotals in this class.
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
        #endregion
        #region TotalTaxInclusive
        /// <summary>
        /// Always derived as TotalTaxExclusive plus TotalTax at the end of CalculateTaxTotals.
        /// </summary>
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
        #endregion
        #region TotalTax
        /// <summary>
        /// Rebuilt from zero on every CalculateTaxTotals call; each per-line addition raises its
        /// own notification.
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
        #endregion
        #region CurrentTransaction
        /// <summary>
        /// Besides storing the transaction, keeps the shared notes wrapper in step with the
        /// transaction's public notes.
        /// </summary>
        public DOProductTransaction CurrentTransaction
        {
            get
            {
                return _currentTransaction;
            }
            set
            {
                if (_currentTransaction == value)
                    return;

                _currentTransaction = value;
                // Whitespace-only notes are shown as an empty string; on save an empty wrapper is
                // written back as "-".
                if (!string.IsNullOrWhiteSpace(value.PublicNotes))
                {
                    PublicNotes.DataValue = value.PublicNotes;
                }
                else
                {
                    PublicNotes.DataValue = string.Empty;
                }
                // Raised after the notes wrapper has been updated, so both are current when
                // bindings react.
                NotifyPropertyChanged(_currentTransactionEventArgs);
            }
        }
        #endregion
        #region TransactionLines
        /// <summary>
        /// The getter never returns null, and when a transaction is loaded it never returns an
        /// empty collection, because an empty one gets a blank row appended on read.
        /// </summary>
        public ObservableCollection<DOProductTransactionLine> TransactionLines
        {
            get
            {
                if (_transactionLines == null)
                {
                    _transactionLines = new ObservableCollection<DOProductTransactionLine>();
                }

                // AddNewTransactionLine adds nothing while CurrentTransaction is null, so before a
                // transaction is chosen this check runs on every read and the collection stays
                // empty.
                if (_transactionLines != null && _transactionLines.Count == 0)
                {
                    AddNewTransactionLine();
                }
                return _transactionLines;
            }
            // Assigning a collection fills in the product object of each row that has a code but
            // no product, so rows loaded from storage can be priced and serialised.
            set
            {
                if (_transactionLines == value)
                    return;

                _transactionLines = value;

                foreach (DOProductTransactionLine prodTransLine in _transactionLines)
                {
                    if (prodTransLine.ProductObject == null
                        && !string.IsNullOrWhiteSpace(prodTransLine.ProductCode))
                    {
                        // Rows with a blank code, such as blank rows, are left without a product.
                        prodTransLine.ProductObject = CurrentClientHelper.ClientProducts.GetProductByProductCode(prodTransLine.ProductCode);
                    }
                }


                NotifyPropertyChanged(_transactionLinesEventArgs);
            }
        }
        #endregion
        #region SelectedTransactionLine
        public DOProductTransactionLine SelectedTransactionLine
        {
            get
            {
                if (_selectedTransactionLine == null)
                {
                    // With no explicit selection, reading this property selects the first row,
                    // which can trigger the blank-row insertion in the TransactionLines getter.
                    _selectedTransactionLine = TransactionLines.FirstOrDefault();
                }
                return _selectedTransactionLine;
            }
            set
            {
                // Setting null clears the selection, but the next read falls back to the first row
                // again.
                if (_selectedTransactionLine == value)
                    return;

                _selectedTransactionLine = value;
                NotifyPropertyChanged(_selectedTransactionLineEventArgs);
            }
        }
        #endregion
        #region TransactionLinesIsEnabled
        public bool TransactionLinesIsEnabled
        {
            get
            {
                return _transactionLinesIsEnabled;
            }
            set
            {
                if (_transactionLinesIsEnabled == value)
                    return;

                _transactionLinesIsEnabled = value;
                NotifyPropertyChanged(_transactionLinesIsReadOnlyEventArgs);
            }
        }
        #endregion
        #region ProductLookupVM
        /// <summary>
        /// Built on first read as a product lookup that closes itself on selection, and its lookup
        /// command is run at once so results are ready before the dialog opens.
        /// </summary>
        public EntityLookupViewModel ProductLookupVM
        {
            get
            {
                if (_productLookupVM == null)
                {
                    _productLookupVM = new EntityLookupViewModel();
                    _productLookupVM.EntityLookupType = LookupGridType.ProductEntity;
                    _productLookupVM.AutoClose = true;
                    // Runs while the getter executes, so whoever reads this property first pays
                    // for the initial lookup.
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
        #endregion
        #region SelectProductPricingVM
        public SelectProductPricingViewModel SelectProductPricingVM
        {
            get
            {
                // Created on first read; the pricing command resets it before each use.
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
        #endregion
        #region GLLookupVM
        public EntityLookupViewModel GLLookupVM
        {
            get
            {
                if (_glLookupVM == null)
                {
                    // Created on first read as a general ledger account lookup; unlike the product
                    // lookup, no search runs here.
                    _glLookupVM = new EntityLookupViewModel();
                    _glLookupVM.EntityLookupType = LookupGridType.GLAccountsEntity;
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
        #endregion
        #region OrderNumberVM
        public AutoGenerateNumberViewModel OrderNumberVM
        {
            get
            {
                if (_orderNumberVM == null)
                {
                    _orderNumberVM = new AutoGenerateNumberViewModel();
                    // _currentAuditNumType is set in the constructor before any read, so the
                    // generator always uses this screen's number type.
                    _orderNumberVM.AutoNumType = this._currentAuditNumType;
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
        #endregion
        #region KitsetSerialNumbersVM
        /// <summary>
        /// No lazy creation: stays null until the serial number command runs for a kitset.
        /// </summary>
        public KitsetSerialNumbersViewModel KitsetSerialNumbersVM
        {
            get
            {
                return _kitsetSerialNumbersVM;
            }
            set
            {
                if (_kitsetSerialNumbersVM == value)
                    return;

                _kitsetSerialNumbersVM = value;
                NotifyPropertyChanged(_kitsetSerialNumbersVMEventArgs);
            }
        }
        #endregion
        #region AddEditSerialNumbersVM
        /// <summary>
        /// Created on first read and kept, so its settings from one row remain until the serial
        /// command overwrites them for the next.
        /// </summary>
        public AddEditSerialNumbersViewModel AddEditSerialNumbersVM
        {
            get
            {
                if (_addEditSerialNumbersVM == null)
                {
                    _addEditSerialNumbersVM = new AddEditSerialNumbersViewModel();
                }
                return _addEditSerialNumbersVM;
            }
            set
            {
                if (_addEditSerialNumbersVM == value)
                    return;

                _addEditSerialNumbersVM = value;
                NotifyPropertyChanged(_addEditSerialNumbersVMEventArgs);
            }
        }
        #endregion
        #endregion
        #region Functions
        /// <summary>
        /// If applicable, adds a new Transaction Line
        /// </summary>
        public void CheckIfLastLine()
        {
            // Compares by reference with the last row; when the user has just filled the bottom
            // row, a new blank row is appended so there is always one empty row below.
            if (SelectedTransactionLine == TransactionLines.Last())
            {
                AddNewTransactionLine();
            }
        }

        /// <summary>
        /// Appends a blank row tied to the current transaction, with the default invoice quantity
        /// from settings.
        /// </summary>
        public void AddNewTransactionLine()
        {
            // No transaction means no row, which is why the TransactionLines getter may return an
            // empty collection.
            if (CurrentTransaction != null)
            {
                DOProductTransactionLine prodTransLine = CurrentClientHelper.ClientProducts.CreateProductTransactionLine(CurrentTransaction.ProductTransactionID, 0);
                prodTransLine.Quantity = CurrentApplicationSettingContext.Products_DefaultInvoiceQuantity;
                // Works on the backing field rather than the property: the TransactionLines getter
                // calls this method when empty, so going through it would re-enter here.
                if (this._transactionLines == null)
                {
                    this._transactionLines = new ObservableCollection<DOProductTransactionLine>();
                }
                // Inserting at Count appends to the end of the collection.
                this._transactionLines.Insert(this._transactionLines.Count, prodTransLine);
            }
        }

        /// <summary>
        /// Recalculates the product transaction lines and then sets the tax exclusive, tax and tax inclusive totals
        /// </summary>
        public void CalculateTaxTotals()
        {
            // Only rows with a product ID count. Example: one row with a line total of 200 and a
            // 15 percent tax rate gives tax 200 / 100 × 15 = 30, so exclusive 200 and inclusive
            // 230.
            double newTransactionTotal = 0;
            // Reset before the loop because the loop adds into the property directly.
            TotalTax = 0;
            foreach (DOProductTransactionLine prodTransLine in TransactionLines)
            {
                // Blank rows keep ProductIDReference 0 and are skipped, as are rows never given a
                // product.
                if (prodTransLine.ProductIDReference != 0)
                {
                    // Each row recomputes its own total before it is summed, so rate or quantity
                    // edits are picked up here.
                    prodTransLine.Recalculate();
                    newTransactionTotal += (prodTransLine.TransactionLineTotal);
                    if (prodTransLine.TaxRateObject != null)
                    {
                        // The rate is treated as a percentage of the row total; the row total is a
                        // double and is divided by 100 before conversion to decimal.
                        TotalTax += (Convert.ToDecimal(prodTransLine.TransactionLineTotal / 100) * Convert.ToDecimal(prodTransLine.TaxRateObject.Rate));
                    }
                    else
                    {
                        // A product row without a tax rate adds nothing to the tax and shows an
                        // error for each such row on every recalculation.
                        _messageBoxService.ShowError("There was a problem retrieving the tax rate.");
                    }
                }
            }
            // The double sum is converted to decimal only once, at the end.
            TotalTaxExclusive = (decimal)newTransactionTotal;
            TotalTaxInclusive = TotalTaxExclusive + TotalTax;
        }

        /// <summary>
        /// No unsaved-change check: the workspace may always close.
        /// </summary>
        public override bool CanClose()
        {
            return true;
        }

        /// <summary>
        /// Applies the transaction dialog's outcome: Add creates a new transaction with a proposed
        /// order number, Edit loads the chosen one with its lines, staff and destination address.
        /// </summary>
        public void TransactionSelection_Completed(bool? result)
        {

            // A false or null result, meaning the dialog was cancelled, changes nothing.
            if (result.HasValue && result.Value)
            {
                // Raised for the whole switch so any From location assignment made meanwhile does
                // not reopen the dialog.
                this.SilentLocationChange = true;
                switch (ManageLocationTransactionsVM.ButtonSelection)
                {
                    case ManageManualSaleTransactionsViewModel.TransactionOption.Add:
                        // CurrentTransaction must be set before AddNewTransactionLine, which adds
                        // nothing while it is null.
                        CurrentTransaction = CurrentClientHelper.ClientProducts.CreateProductTransaction(ProductTransactionType.ManualSale);
                        // A new empty collection replaces the old rows, and the following call
                        // appends the single blank row.
                        TransactionLines = new ObservableCollection<DOProductTransactionLine>();
                        AddNewTransactionLine();
                        CalculateTaxTotals();
                        TransactionLinesIsEnabled = true;
                        ToLocationIsEnabled = true;

                        // Proposes the next number without reserving it. Example: current audit
                        // number 41 gives order "42"; saving commits 42, and Cancel on the unsaved
                        // transaction tries to roll 42 back.
                        CurrentTransaction.OrderNumber = (CurrentClientHelper.ClientAdmin.GetCurrentAuditNum(_currentAuditNumType) + 1).ToString();
                        // The To side starts with a new blank contact detail until a To location
                        // is chosen.
                        ToVM.ContactDetail = CurrentClientHelper.ClientSecurity.CreateContactDetail();
                        // The logged-in staff member is recorded as the seller, with contact
                        // details fetched separately.
                        CurrentTransaction.SoldByStaffMemberObject = CurrentUserSession.StaffMember;
                        CurrentTransaction.SoldByStaffMemberObject.ContactDetail = CurrentClientHelper.ClientSecurity.GetContactDetail(CurrentTransaction.SoldByStaffMemberObject.ContactDetailID);
                        // The seller's search result entry is found by matching staff ID against
                        // all staff from the search.
                        CurrentTransaction.SoldByStaffResult = CurrentClientHelper.ClientStaff.SearchStaffMembers(true, true)
                            .FirstOrDefault(x => x.StaffMemberID == CurrentTransaction.SoldByStaffID);

                        break;
                    case ManageManualSaleTransactionsViewModel.TransactionOption.Edit:
                        // Uses the transaction object chosen in the dialog; the CurrentTransaction
                        // setter copies its public notes into the notes wrapper.
                        this.CurrentTransaction = ManageLocationTransactionsVM.SelectedTransaction;
                        // Each staff detail is loaded only if missing, so data the chooser already
                        // filled in is kept.
                        if (this.CurrentTransaction.SoldByStaffMemberObject == null)
                        {
                            this.CurrentTransaction.SoldByStaffMemberObject = CurrentClientHelper.ClientStaff.GetStaffMember(CurrentTransaction.SoldByStaffID);
                        }
                        if (this.CurrentTransaction.SoldByStaffMemberObject.ContactDetail == null)
                        {
                            this.CurrentTransaction.SoldByStaffMemberObject.ContactDetail =
                               CurrentClientHelper.ClientSecurity.GetContactDetail(CurrentTransaction.SoldByStaffMemberObject.ContactDetailID);
                        }
                        if (this.CurrentTransaction.SoldByStaffResult == null)
                        {
                            this.CurrentTransaction.SoldByStaffResult =
                                CurrentClientHelper.ClientStaff.SearchStaffMembers(true, true)
                                .FirstOrDefault(x => x.StaffMemberID == CurrentTransaction.SoldByStaffID);
                        }
                        // The display name is the seller's staff code; any failure here is ignored
                        // and the name is left unchanged.
                        try
                        {
                            this.CurrentTransaction.DisplayName = CurrentTransaction.SoldByStaffMemberObject.StaffCode;
                        }
                        catch { }
                        // Lines are taken from the chosen transaction when it carries them,
                        // otherwise loaded by transaction ID; the TransactionLines setter then
                        // resolves products by code.
                        if (ManageLocationTransactionsVM.SelectedTransaction.TransactionLines != null)
                        {
                            this.TransactionLines = new ObservableCollection<DOProductTransactionLine>(ManageLocationTransactionsVM.SelectedTransaction.TransactionLines);
                        }
                        else
                        {
                            this.TransactionLines = new ObservableCollection<DOProductTransactionLine>(
                                CurrentClientHelper.ClientProducts.GetProductTransactionLinesByTransactionID(ManageLocationTransactionsVM.SelectedTransaction.ProductTransactionID));
                        }
                        // A blank row is appended after the saved rows so the user can keep adding
                        // lines.
                        AddNewTransactionLine();
                        // Totals are recomputed from the loaded rows rather than taken from the
                        // stored header.
                        CalculateTaxTotals();

                        // If no staff entry matched by ID, a second attempt matches a staff member
                        // whose contact detail ID equals the transaction's destination address ID.
                        if (this.CurrentTransaction.SoldByStaffResult == null)
                        {
                            CurrentTransaction.SoldByStaffResult = CurrentClientHelper.ClientStaff.SearchStaffMembers(true, true)
                                 .FirstOrDefault(x => x.ContactDetailID == CurrentTransaction.LocationToAddressID);
                        }

                        // A positive destination address ID means an address was saved earlier; it
                        // is reloaded and shown on the To panel.
                        if (CurrentTransaction.LocationToAddressID > 0)
                        {
                            CurrentTransaction.LocationToAddressObject = CurrentClientHelper.ClientSecurity.GetContactDetail(CurrentTransaction.LocationToAddressID);
                            this.ToVM.ContactDetail = CurrentTransaction.LocationToAddressObject;
                        }
                        this.TransactionLinesIsEnabled = true;
                        this.ToLocationIsEnabled = true;
                        break;
                    case ManageManualSaleTransactionsViewModel.TransactionOption.None:
                        break;
                    default:
                        break;
                }
                // Cleared only inside the true-result branch, the same branch that raised it.
                this.SilentLocationChange = false;
            }
        }

        /// <summary>
        /// Replaces the cached locations with a fresh load and raises a change notification.
        /// </summary>
        private void RefreshLocations()
        {
            Locations = new ObservableCollection<DOProductLocation>(CurrentClientHelper.ClientProducts.GetProductLocations(false));
        }

        /// <summary>
        /// Saves the To or From contact panel as a new contact detail when it holds any address
        /// text, and records its ID on the transaction.
        /// </summary>
        private void SaveOptionalAddress(ProductLocationDirection locationDirection)
        {
            ProductLocationContactViewModel pLCVM = null;
            if (locationDirection == ProductLocationDirection.Out)
            {
                pLCVM = this.FromVM;
            }
            if (locationDirection == ProductLocationDirection.In)
            {
                pLCVM = this.ToVM;
            }
            // The None direction returns before any panel is read.
            if (locationDirection == ProductLocationDirection.None)
            {
                return;
            }

            // A panel without a contact detail saves nothing.
            if (pLCVM.ContactDetail != null)
            {
                // The flag starts false and becomes true as soon as any of the five address fields
                // below holds non-whitespace text; only then is the detail saved.
                bool detailsIsBlank = false;

                DOContactDetail cD = pLCVM.ContactDetail;
                if (!string.IsNullOrWhiteSpace(cD.StreetNumber))
                {
                    detailsIsBlank = true;
                }
                if (!string.IsNullOrWhiteSpace(cD.Address1))
                {
                    detailsIsBlank = true;
                }
                if (!string.IsNullOrWhiteSpace(cD.Address2))
                {
                    detailsIsBlank = true;
                }
                if (!string.IsNullOrWhiteSpace(cD.City))
                {
                    detailsIsBlank = true;
                }
                if (!string.IsNullOrWhiteSpace(cD.Suburb))
                {
                    detailsIsBlank = true;
                }

                if (detailsIsBlank)
                {
                    // The ID returned by the save is written back onto the contact detail before
                    // being copied to the transaction.
                    pLCVM.ContactDetail.ContactDetailID = CurrentClientHelper.ClientSecurity.SaveContactDetail(pLCVM.ContactDetail);
                    if (locationDirection == ProductLocationDirection.Out)
                    {
                        CurrentTransaction.LocationFromAddressID = pLCVM.ContactDetail.ContactDetailID;
                    }
                    if (locationDirection == ProductLocationDirection.In)
                    {
                        CurrentTransaction.LocationToAddressID = pLCVM.ContactDetail.ContactDetailID;
                    }
                }
            }
        }

        /// <summary>
        /// Writes the header values and all rows in one atomic call and replaces CurrentTransaction
        /// with what the service returns.
        /// </summary>
        private void SaveTransactionsAndLines()
        {
            // Totals are recalculated first so the header carries figures matching the rows being
            // saved.
            CalculateTaxTotals();
            CurrentTransaction.TransactionTotal = Convert.ToDouble(TotalTaxExclusive);
            CurrentTransaction.TaxAmount = Convert.ToDouble(TotalTax);
            // The From location's ID and its address ID are taken at save time, so a From location
            // must be set by now.
            CurrentTransaction.LocationFromID = SelectedFromLocation.ProductLocationID;
            CurrentTransaction.LocationFromAddressID = SelectedFromLocation.AddressDetail.ContactDetailID;
            // An empty notes text is stored as "-", while whitespace-only text is kept as it is.
            CurrentTransaction.PublicNotes = string.IsNullOrEmpty(this.PublicNotes.DataValue) ? "-" : this.PublicNotes.DataValue;
            CurrentTransaction.TransactionType = this._currentProdTransType;
            // The running number is advanced only when this order number is exactly the next one.
            // Example: current 41 and order "42" updates it to 42; an edited transaction holding
            // "17" leaves it alone.
            if (CurrentTransaction.OrderNumber == (CurrentClientHelper.ClientAdmin.GetCurrentAuditNum(_currentAuditNumType) + 1).ToString())
            {
                CurrentClientHelper.ClientAdmin.UpdateAuditNum(_currentAuditNumType, Convert.ToInt32(CurrentTransaction.OrderNumber), false);
            }

            // Only the To address is saved here; the From address ID comes from the location
            // itself above.
            SaveOptionalAddress(ProductLocationDirection.In);

            // All rows, including the trailing blank row, are attached to the transaction before
            // the atomic save.
            CurrentTransaction.TransactionLines = TransactionLines.ToList();
            // Assigning the returned transaction goes through the setter, which refreshes the
            // notes wrapper from the saved copy.
            CurrentTransaction = CurrentClientHelper.ClientProducts.SaveProductTransactionAndLinesAtomic(CurrentTransaction);
        }

        /// <summary>
        /// Returns true only if a save happened: new transactions save directly, while stored ones
        /// must be locked and not stale.
        /// </summary>
        private bool SaveOrProcessTransaction(bool isProcess)
        {
            bool transactionSaved = false;
            DOProductTransaction freshTransaction;
            // The wait cursor covers the lock, version check and save, and is disposed when the
            // block ends.
            using (WaitCursor busyWaiting = new WaitCursor())
            {
                // A positive ID means the transaction was saved before, so another user may have
                // changed it.
                if (CurrentTransaction.ProductTransactionID > 0)
                {
                    // If the lock cannot be acquired, nothing is saved and false is returned
                    // without a message from this method.
                    if (CurrentTransaction != null &&
                        CurrentClientHelper.ClientAudit.AcquireLockByObject1(CurrentTransaction, CurrentTransaction.ProductTransactionID, true))
                    {
                        try
                        {
                            freshTransaction = CurrentClientHelper.ClientProducts.GetProductTransactionByID(CurrentTransaction.ProductTransactionID);
                            // A stored version higher than the one held here means someone saved
                            // after this copy was loaded; the user is told and nothing is written.
                            if (freshTransaction.Version > CurrentTransaction.Version)
                            {
                                _messageBoxService.ShowInformation("The product transaction is stale");
                            }
                            else
                            {
                                SaveTransactionsAndLines();
                                transactionSaved = true;
                            }
                        }
                        finally
                        {
                            // The lock is released in finally so an exception during the check or
                            // the save still frees it; it is released on CurrentTransaction after
                            // the save replaced it, which keeps the same ID.
                            CurrentClientHelper.ClientAudit.ReleaseLockByObject1(CurrentTransaction, CurrentTransaction.ProductTransactionID);
                        }
                    }
                }
                else
                {
                    // Unsaved transactions have nothing to lock or compare, so they are written
                    // straight away.
                    SaveTransactionsAndLines();
                    transactionSaved = true;
                }
            }

            return transactionSaved;
        }


        /// <summary>
        /// Fills the selected row from a product: type, tax group and rate as of the transaction
        /// date, cost by the configured costing method, default price, and serial numbers when
        /// tracked.
        /// </summary>
        private void SetChosenProduct(DOProduct product)
        {
            SelectedTransactionLine.ProductObject = product;
            SelectedTransactionLine.TransactionLineType = ProductTransactionLineType.Product;
            // Ties the row to the current transaction's ID, which is 0 until the transaction is
            // first saved.
            SelectedTransactionLine.ProductTransactionID = CurrentTransaction.ProductTransactionID;
            SelectedTransactionLine.TaxGroupID = SelectedTransactionLine.ProductObject.SellTaxGroupID;
            // The tax rate is looked up for the product's selling tax group on the transaction
            // date, so the rate in force on that day applies.
            SelectedTransactionLine.TaxRateObject = CurrentClientHelper.ClientFinancial.GetTaxRateByTaxGroupID(SelectedTransactionLine.TaxGroupID, CurrentTransaction.TransactionDate);
            SelectedTransactionLine.ProductIDReference = product.ProductID;
            // Average costing uses the average landed cost and last-cost costing uses the latest
            // landed cost.
            switch (CurrentApplicationSettingContext.Products_CostingType)
            {
                case ProductCostingType.Average:
                    SelectedTransactionLine.Cost = Convert.ToDouble(product.AverageLandedCost);
                    break;
                case ProductCostingType.LastCost:
                    SelectedTransactionLine.Cost = Convert.ToDouble(product.LatestLandedCost);
                    break;
                default:
                    // Any other setting throws, and the calling command's handler shows the
                    // message, leaving the row partly filled.
                    throw new NotImplementedException("There must be a costing type set");
            }

            // Pricing levels are loaded only when the product object has none attached.
            if (SelectedTransactionLine.ProductObject.PricingLevels == null)
            {
                SelectedTransactionLine.ProductObject.PricingLevels = (IList<DOProductPricingLevel>)CurrentClientHelper.ClientProducts.GetProductPricingLevelsByProductID(SelectedTransactionLine.ProductIDReference);
            }
            if (SelectedTransactionLine.ProductObject.PricingLevels != null && SelectedTransactionLine.ProductObject.PricingLevels.Count >= 1)
            {
                // The default rate is the tax-exclusive price of the first pricing level; a
                // product with no levels keeps the row's existing rate.
                SelectedTransactionLine.Rate = Convert.ToDouble(SelectedTransactionLine.ProductObject.PricingLevels.FirstOrDefault().PriceExclusive);
            }

            // Products that track sold serials open the serial dialog straight away, while the row
            // is still selected.
            if (SelectedTransactionLine.ProductObject.TrackSoldSerialNumbers)
            {
                SerialNumberCommand.Execute(true);
            }
        }

        /// <summary>
        /// Returns a flat list of a product's components followed by all their descendants,
        /// preferring custom components defined for this transaction line at every level.
        /// </summary>
        private List<IDOProductComponent> GetComponentsRecursive(int productID, int transactionLineID)
        {
            // Custom components for the line win; only when there are none does the product's
            // standard component list apply.
            var prodComponents = CurrentClientHelper.ClientProducts.GetProductComponentsCustomByProductID(false, productID, transactionLineID);
            if (prodComponents == null || prodComponents.Count == 0)
            {
                prodComponents = CurrentClientHelper.ClientProducts.GetProductComponentsByProductID(false, productID);
            }
            if (prodComponents != null && prodComponents.Count > 0)
            {
                var recursiveComponents = new List<IDOProductComponent>();
                // Each child is expanded with the same transaction line ID, so custom build-ups
                // are looked up for that line at every depth.
                foreach (var c in prodComponents)
                {
                    var moreComponents = GetComponentsRecursive(c.ComponentID, transactionLineID);
                    recursiveComponents.AddRange(moreComponents);
                }
                // Descendants are appended after the direct components, so the list is ordered by
                // level within each call rather than as a tree.
                prodComponents.AddRange(recursiveComponents);
            }

            return prodComponents;
        }

        /// <summary>
        /// Removes, in place, components whose product is known not to track sold serials;
        /// components whose product object is null are kept.
        /// </summary>
        private List<IDOProductComponent> RemoveNonSerialNumberComponents(List<IDOProductComponent> prodComponents)
        {
            // Walks backwards so removing an item does not shift the ones still to be checked.
            for (int i = prodComponents.Count - 1; i >= 0; i--)
            {
                if (prodComponents[i].ComponentObject != null &&
                    prodComponents[i].ComponentObject.TrackSoldSerialNumbers == false)
                {
                    prodComponents.RemoveAt(i);
                }
            }

            return prodComponents;
        }

        /// <summary>
        /// Folds components sharing a ComponentID into the first occurrence, adding up quantities,
        /// and returns the same list shortened.
        /// </summary>
        private List<IDOProductComponent> MergeSameProductComponents(List<IDOProductComponent> prodComponents)
        {
            // The inner loop walks from the end down to the item after i, so RemoveAt(x) never
            // shifts an index still to be visited; a list of 0 or 1 items is returned unchanged.
            for (int i = 0; i < prodComponents.Count - 1; i++)
            {
                for (int x = prodComponents.Count - 1; x >= i + 1; x--)
                {
                    if (prodComponents[i].ComponentID == prodComponents[x].ComponentID)
                    {
                        // The quantity of the first object is changed in place, so that component
                        // object now holds the combined figure. Example: ComponentIDs A(2), B(1),
                        // A(3) give A(5), B(1).
                        prodComponents[i].Quantity += prodComponents[x].Quantity;
                        prodComponents.RemoveAt(x);
                    }
                }
            }

            return prodComponents;
        }
        #endregion
        #region CurrentTabIndex
        /// <summary>
        /// Integer tab index bound from the view; each change is cast into the tab enum.
        /// </summary>
        public int CurrentTabIndex
        {
            get
            {
                return _currentTabIndex;
            }
            set
            {
                if (_currentTabIndex == value)
                    return;

                _currentTabIndex = value;
                // Values other than 1 and 2 cast to an unnamed enum value, which the tab setter
                // stores without running either case.
                this.ProductManualSaleTab = (ProductManualSaleTabs)_currentTabIndex;
                NotifyPropertyChanged(_currentTabIndexEventArgs);
            }
        }

        #endregion

        #region ProductSettingTab

        /// <summary>
        /// Switching to the notes tab builds its view model once; later switches reuse it.
        /// </summary>
        public ProductManualSaleTabs ProductManualSaleTab
        {
            get { return _productSettingTab; }
            set
            {
                if (_productSettingTab == value)
                    return;
                _productSettingTab = value;
                switch (_productSettingTab)
                {
                    case ProductManualSaleTabs.PublicNotes:
                        // The notes view model is created only on the first visit, so it is not
                        // added to ChildVMs twice.
                        if (PublicNotesVM == null)
                        {
                            this.PublicNotesVM = new CombinedNotesViewModel(InfusionEntity.AuditArea);
                            this.PublicNotesVM.CurrentViewMode = ViewMode.AddingNewRecord;
                            this.PublicNotesVM.StandardNoteVM.CurrentViewMode =
                                ViewMode.AddingNewRecord;
                            // Binds the tab to the shared notes wrapper, so text entered there is
                            // what SaveTransactionsAndLines reads.
                            this.PublicNotesVM.Notes = this.PublicNotes;
                            // Registering it as a child view model lets the base class include it
                            // alongside this screen.
                            ChildVMs.Add(PublicNotesVM);
                        }
                        break;
                    case ProductManualSaleTabs.Details:
                        break;
                }
                NotifyPropertyChanged(_productSettingTabEventArgs);
            }
        }

        /// <summary>
        /// Values start at 1 to match the integer tab indexes the view uses: 1 for details, 2 for
        /// public notes.
        /// </summary>
        public enum ProductManualSaleTabs
        {
            Details = 1,
            PublicNotes = 2
        }
        #endregion
    }
}
