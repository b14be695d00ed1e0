/*
 * Drives a screen that writes off stock from a product location. The user picks a source location,
 * which opens a dialog to start a new write-off transaction or reopen a saved one. The result is
 * loaded into shared state: CurrentTransaction, the TransactionLines grid, the From/To contact
 * view models and the running tax totals. Product codes typed into grid lines are resolved through
 * barcode lookup or a search dialog, and each change to the lines recalculates the totals. Save
 * persists the transaction and its lines in one call, taking a server lock when the transaction
 * already exists. Process performs the same save and then posts the write-off.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Linq;
using Cinch;
using Infusion.CommonUtilities;
using Infusion.CommonUtilities.Exceptions;
using Infusion.CommonUtilities.Helpers;
using Infusion.ViewModels.Helpers;
using System.Collections.ObjectModel;
using Infusion.DataObjects.Helpers;
using Infusion.DataObjects;
using Infusion.DataObjects.Products;
using Infusion.BFProxy;
using Infusion.BusinessUtilities;
using Infusion.DataObjects.Staff;
using Infusion.DataObjects.Financials;

namespace Infusion.ViewModels
{
    /// <summary>
    /// Editable, validating view model for the write-off screen; commands are bound from the view,
    /// and most of them act on SelectedTransactionLine and CurrentTransaction, which are only
    /// populated after a transaction has been chosen or created through
    /// TransactionSelection_Completed.
    /// </summary>
    public class WriteOffProductsViewModel : InfEditableValidatingViewModelBase
    {
        /// <summary>
        /// Private field storing the transaction type
        /// </summary>
        private AuditNumType _currentAuditNumType;

        /// <summary>
        /// Private field storing the current search type
        /// </summary>
        private ProductTransactionType _currentProdTransType;

        #region Constructors ////////////////////////////////////////////////////////////////
        /// <summary>
        /// Initializes a new instance of the WriteOffProductsViewModel class.
        /// </summary>
        public WriteOffProductsViewModel()
            : base()
        {
            // Create commands ////////////////////////////////////////////////////////////////
            DeleteLineCommand = new SimpleCommand<object, object>(x => CanExecuteDeleteLineCommand, x => ExecuteDeleteLineCommand());
            // Each command pairs a CanExecute property with an Execute method; most CanExecute
            // properties return true unconditionally, so only DeleteLineCommand is disabled, and
            // only when no line is selected.
            CodeCommand = new SimpleCommand<object, object>(x => CanExecuteCodeCommand, x => ExecuteCodeCommand());
            SaveCommand = new SimpleCommand<object, object>(x => CanExecuteSaveCommand, x => ExecuteSaveCommand());
            ProcessCommand = new SimpleCommand<object, object>(x => CanExecuteProcessCommand, x => ExecuteProcessCommand());
            SelectProductPricingCommand = new SimpleCommand<object, object>(x => CanExecuteSelectProductPricingCommand, x => ExecuteSelectProductPricingCommand());
            GLLookupCommand = new SimpleCommand<object, object>(x => CanExecuteGLLookupCommand, x => ExecuteGLLookupCommand());
            InsertNoteCommand = new SimpleCommand<object, object>(x => CanExecuteInsertNoteCommand, x => ExecuteInsertNoteCommand());
            ShowAllSavedTransactionsCommand = new SimpleCommand<object, object>(x => CanExecuteShowAllSavedTransactionsCommand, x => ExecuteShowAllSavedTransactionsCommand());
            SerialNumberCommand = new SimpleCommand<object, object>(x => CanExecuteSerialNumberCommand, x => ExecuteSerialNumberCommand());
            TestCommand = new SimpleCommand<object, object>(x => CanExecuteTestCommand, x => ExecuteTestCommand());

            // Sets the title shown for this workspace.
            DisplayName = "Write Off Products";

            // Default to the 'Details' tab
            CurrentTabIndex = 1;

            // The grid stays disabled until a transaction is loaded or a destination is chosen;
            // only the source location picker starts enabled, so the location-driven dialog is the
            // entry point.
            TransactionLinesIsEnabled = false;
            FromLocationIsEnabled = true;
            ToLocationIsEnabled = false;

            // The notes wrapper is created here, before anything can assign CurrentTransaction,
            // because that setter writes into PublicNotes.DataValue and needs the wrapper to
            // exist.
            PublicNotes = new DataWrapper<String>(this, _publicNotesChangeArgs);

            // The audit number type is read lazily by OrderNumberVM, and the transaction type is
            // stamped on new and saved transactions, so both fields must be set before either is
            // first used.
            _currentAuditNumType = AuditNumType.InventoryTransfer;
            _currentProdTransType = ProductTransactionType.WriteOff;
        }
        #endregion Constructors ///////////////////////////////////////////////////////////

        #region Code Command ////////////////////////////////////////////////////////////
        /// <summary>
        /// Gets the Code command.
        /// </summary>
        private bool CanExecuteCodeCommand
        {
            get
            {
                return true;
            }
        }
        /// <summary>
        /// Gets the Code command.
        /// </summary>
        public SimpleCommand<object, object> CodeCommand { get; private set; }
        /// <summary>
        /// Execute the Code command.
        /// </summary>
        private void ExecuteCodeCommand()
        {
            try
            {
                ///////////////////////////////////////////////////////////////////////////
                // If the code entered is "/n". Then the user wants to add a "Note" 
                // transaction type. This needs to be added to the transaction lines grid
                // If this is the case return as we do not want to lookup the product yet
                ///////////////////////////////////////////////////////////////////////////
                String searchTerm = SelectedTransactionLine.ProductCode;

                // Detect note functionality 
                if (searchTerm.Trim() == "/N" || searchTerm.Trim() == "/n")
                {
                    // The note dialog turns the selected line into a note line, so no product
                    // lookup is needed and the method stops here.
                    InsertNoteCommand.Execute(true);
                    return;
                }

                // A barcode match is tried first; the selection is taken directly only when
                // exactly one product matches and the search term is not blank, e.g. a scanned
                // barcode unique to one product.
                List<DOProduct> products = CurrentClientHelper.ClientProducts.GetProductsByBarcode(searchTerm);
                if (products != null && products.Count == 1 && !string.IsNullOrWhiteSpace(searchTerm))
                {
                    SetChosenProduct(products[0]);

                }
                else
                {
                    // Otherwise a paged search (page 1, 10 rows) is run only to learn whether
                    // anything matches; rowCount is the only result used. With zero matches
                    // nothing happens and the typed code stays on the line.
                    long rowCount;
                    CurrentClientHelper.ClientProducts.SearchProductsPaged(true, true, searchTerm, 1, 10, out rowCount, LookupGridType.ProductManualSales);

                    if (rowCount > 0)
                    {
                        // Assigning null discards the previous lookup; the getter then builds and
                        // initialises a fresh lookup view model, so the dialog never shows stale
                        // results from an earlier search.
                        ProductLookupVM = null;
                        ProductLookupVM.EntityLookup.SearchString(searchTerm);

                        // If the dialog has returned
                        if (InfEditableValidatingViewModelBase._uiVisualizerService.ShowDialog("Common.EntityLookupSearchView", ProductLookupVM) == true)
                        {
                            // Get Selected Entity from selector
                            ProductLookupVM.Entity = ProductLookupVM.EntityLookup.GetEntity(false, string.Empty);
                            // The lookup returns a general entity, which is cast to a product
                            // before it is applied to the selected line.
                            SetChosenProduct((DOProduct)ProductLookupVM.Entity);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // Every command handler follows this pattern: the exception is passed to the type
                // check against GlobalException, its message is shown to the user, and it is
                // logged under the view model category.
                ExceptionHelper.CheckExceptionType(ex, typeof(GlobalException));
                _messageBoxService.ShowError(ex.Message);
                CurrentClientHelper.ClientAudit.LogException(ex, EventCategory.ViewModel);
            }
        }
        /// <summary>
        /// Gets DeleteLine Command.
        /// </summary>
        private bool CanExecuteDeleteLineCommand
        {
            get
            {
                // Deletion is only offered when a line is selected; note that the
                // SelectedTransactionLine getter falls back to the first grid line when nothing
                // has been explicitly selected.
                return SelectedTransactionLine != null;
            }
        }
        /// <summary>
        /// Gets the DeleteLine command.
        /// </summary>
        public SimpleCommand<object, object> DeleteLineCommand { get; private set; }
        private void ExecuteDeleteLineCommand()
        {
            try
            {
                if (SelectedTransactionLine != null)
                {
                    // Removing a line changes the sums, so totals are recomputed straight after
                    // the removal.
                    TransactionLines.Remove(SelectedTransactionLine);
                    CalculateTaxTotals();
                }
            }
            catch (System.Exception ex)
            {
                ExceptionHelper.CheckExceptionType(ex, typeof(GlobalException));
                _messageBoxService.ShowError(ex.Message);
                CurrentClientHelper.ClientAudit.LogException(ex, EventCategory.ViewModel);
            }
        }
        #endregion ////////////////////////////////////////////////////////////////////////


        #region Save Command ////////////////////////////////////////////////////////////

        /// <summary>
        /// Execute CanExecute.
        /// </summary>
        private bool CanExecuteSaveCommand
        {
            get
            {
                return true;
            }
        }
        /// <summary>
        /// Gets the Save command.
        /// </summary>
        public SimpleCommand<object, object> SaveCommand { get; private set; }
        private void ExecuteSaveCommand()
        {
            try 
	        {	        
                // false means save only; true is used by the Process command. The workspace closes
                // only when the save reports success, so a stale or unlocated transaction leaves
                // the screen open.
                bool ret = SaveOrProcessTransaction(false);

                if (ret)
                {
                    _messageBoxService.ShowInformation("The product transaction saved successfully");
                    CloseWorkSpaceCommand.Execute(true);
                }
	        }
	        catch (Exception ex)
	        {
                ExceptionHelper.CheckExceptionType(ex, typeof(GlobalException));
                _messageBoxService.ShowError(ex.Message);
                CurrentClientHelper.ClientAudit.LogException(ex, EventCategory.ViewModel);
	        }
        }
        #endregion ////////////////////////////////////////////////////////////////////////

        #region Process Command ////////////////////////////////////////////////////////////

        /// <summary>
        /// Execute CanExecute.
        /// </summary>
        private bool CanExecuteProcessCommand
        {
            get
            {
                return true;
            }
        }
        /// <summary>
        /// Gets the Process command.
        /// </summary>
        public SimpleCommand<object, object> ProcessCommand { get; private set; }
        private void ExecuteProcessCommand()
        {
            try
            {
                // The same save path runs first, so a stale transaction or a missing source
                // location stops processing before anything is posted.
                bool ret = SaveOrProcessTransaction(true);
                if (ret)
                {
                    // Only transaction lines with a valid productid will be saved by the server
                    CurrentTransaction.TransactionLines = TransactionLines.ToList(); 
                  
                    // The line list is assigned again because the save replaces CurrentTransaction
                    // with the object returned by the server; the posting call then receives the
                    // current grid lines.
                    CurrentClientHelper.ClientProducts.PostWriteOffProductAtomic(CurrentTransaction);

                    _messageBoxService.ShowInformation("The product transaction was processed successfully");
                    CloseWorkSpaceCommand.Execute(true);
                }
            }
            catch (Exception ex)
            {
                ExceptionHelper.CheckExceptionType(ex, typeof(GlobalException));
                _messageBoxService.ShowError(ex.Message);
                CurrentClientHelper.ClientAudit.LogException(ex, EventCategory.ViewModel);
            }
        }
        #endregion ////////////////////////////////////////////////////////////////////////


        #region Select Product Pricing ////////////////////////////////////////////////////////////
        /// <summary>
        /// Gets the Select product pricing command.
        /// </summary>
        private bool CanExecuteSelectProductPricingCommand
        {
            get
            {
                return true;
            }
        }
        /// <summary>
        /// Execute the ExecuteSelectProductPricingCommand command.
        /// </summary>
        public SimpleCommand<object, object> SelectProductPricingCommand { get; private set; }
        private void ExecuteSelectProductPricingCommand()
        {
            try
            {
                // Pricing can only be chosen for a line that already has a resolved product.
                if (SelectedTransactionLine != null && SelectedTransactionLine.ProductObject != null)
                {
                    // Resetting to null makes the getter create a new pricing view model, which is
                    // then loaded with a freshly fetched copy of the product before pricing levels
                    // are recalculated.
                    SelectProductPricingVM = null;
                    SelectProductPricingVM.CurrentProduct = CurrentClientHelper.ClientProducts.GetProductByProductCode(SelectedTransactionLine.ProductObject.ProductCode);
                    SelectProductPricingVM.RecalculateAllPricingLevels();

                    if (InfEditableValidatingViewModelBase._uiVisualizerService.ShowDialog("Common.GenericWindow", SelectProductPricingVM) == true)
                    {
                        // The chosen level's tax-exclusive price becomes the line rate, and the
                        // line recalculates its own total from it.
                        SelectedTransactionLine.Rate = Convert.ToDouble(SelectProductPricingVM.SelectedPricingLevel.PriceExclusive);
                        SelectedTransactionLine.Recalculate();

                        CalculateTaxTotals();
                        // If this was the final grid line a new blank line is appended, so the
                        // grid always offers an empty row for the next entry.
                        CheckIfLastLine();
                    }
                }
            }
            catch (Exception ex)
            {
                ExceptionHelper.CheckExceptionType(ex, typeof(GlobalException));
                _messageBoxService.ShowError(ex.Message);
                CurrentClientHelper.ClientAudit.LogException(ex, EventCategory.ViewModel);
            }
        }
        #endregion ////////////////////////////////////////////////////////////////////////


        #region GL Code Command ////////////////////////////////////////////////////////////
        /// <summary>
        /// Gets the GLCode command.
        /// </summary>
        private bool CanExecuteGLLookupCommand
        {
            get
            {
                return true;
            }
        }
        /// <summary>
        /// Gets the GLCode command.
        /// </summary>
        public SimpleCommand<object, object> GLLookupCommand { get; private set; }
        private void ExecuteGLLookupCommand()
        {
            try
            {
                // The text currently in the line's product code cell is used as the initial search
                // for the GL account lookup.
                string searchTerm = SelectedTransactionLine.ProductCode;

                // Null forces the getter to build a fresh lookup configured for GL accounts before
                // the search string is applied.
                GLLookupVM = null;
                GLLookupVM.EntityLookup.AddWorkspace();               
                GLLookupVM.EntityLookup.SearchString(searchTerm);

                // If the dialog has returned
                if (InfEditableValidatingViewModelBase._uiVisualizerService.ShowDialog("Common.EntityLookupSearchView", GLLookupVM) == true)
                {
                    // On confirmation the chosen account's code replaces the line's product code;
                    // no product object or rate is changed here.
                    SelectedTransactionLine.ProductCode = GLLookupVM.EntityLookup.GetEntityCode();
                }
            }
            catch (Exception ex)
            {
                ExceptionHelper.CheckExceptionType(ex, typeof(GlobalException));
                _messageBoxService.ShowError(ex.Message);
                CurrentClientHelper.ClientAudit.LogException(ex, EventCategory.ViewModel);
            }
        }
        #endregion ////////////////////////////////////////////////////////////////////////

        #region Insert Note Command ////////////////////////////////////////////////////////////
        /// <summary>
        /// Execute CanExecuteInsertNoteCommand.
        /// </summary>
        private bool CanExecuteInsertNoteCommand
        {
            get
            {
                return true;
            }
        }
        /// <summary>
        /// Gets the InsertNote command.
        /// </summary>
        public SimpleCommand<object, object> InsertNoteCommand { get; private set; }
        private void ExecuteInsertNoteCommand()
        {
            try
            {
                ///////////////////////////////////////////////////////////////////////////
                // Add the note
                ///////////////////////////////////////////////////////////////////////////
                TransactionLineNoteVM = null;

                // The cached note dialog view model is recreated by the getter after the null
                // assignment, so each note starts empty.
                TransactionLineNoteVM.CurrentViewMode = ViewMode.Normal;
                TransactionLineNoteVM.DisplayName = "Enter Note";

                if (InfEditableValidatingViewModelBase._uiVisualizerService.ShowDialog("Common.GenericWindow", TransactionLineNoteVM) == true)
                {
                    // The note text fills both the description and the notes of the line, and the
                    // code is set to the same "/N" marker that ExecuteCodeCommand recognises.
                    SelectedTransactionLine.ProductDescription = TransactionLineNoteVM.Description.DataValue;
                    SelectedTransactionLine.Notes = TransactionLineNoteVM.Description.DataValue;
                    SelectedTransactionLine.ProductCode = "/N";
                    SelectedTransactionLine.TransactionLineType = ProductTransactionLineType.ProductNote;
                    // Quantity and rate are zeroed before Recalculate so the note line carries no
                    // amount into the totals.
                    SelectedTransactionLine.Quantity = 0.0;
                    SelectedTransactionLine.Rate = 0.0;
                    SelectedTransactionLine.Recalculate();

                    // Update the tax totals
                    CalculateTaxTotals();
                }
            }
            catch (Exception ex)
            {
                ExceptionHelper.CheckExceptionType(ex, typeof(GlobalException));
                _messageBoxService.ShowError(ex.Message);
                CurrentClientHelper.ClientAudit.LogException(ex, EventCategory.ViewModel);
            }
        }
        #endregion ////////////////////////////////////////////////////////////////////////

        #region Show All Saved Transactions Command ////////////////////////////////////////////////////////////
        /// <summary>
        /// Execute CanExecuteShowAllSavedTransactionsCommand.
        /// </summary>
        private bool CanExecuteShowAllSavedTransactionsCommand
        {
            get
            {
                return true;
            }
        }
        /// <summary>
        /// Gets the ShowAllSavedTransactions command.
        /// </summary>
        public SimpleCommand<object, object> ShowAllSavedTransactionsCommand { get; private set; }
        private void ExecuteShowAllSavedTransactionsCommand()
        {
            try
            {
                // Don't filter by location
                ManageLocationTransactionsVM = new ManageWriteOffProductsTransactionsViewModel(true, false);                
                // The dialog result and the button the user chose are both consumed by
                // TransactionSelection_Completed, which either creates, loads or ignores a
                // transaction.
                bool? result = InfEditableValidatingViewModelBase._uiVisualizerService.ShowDialog("Common.GenericWindow", ManageLocationTransactionsVM);

                TransactionSelection_Completed(result);
            }
            catch (Exception ex)
            {
                ExceptionHelper.CheckExceptionType(ex, typeof(GlobalException));
                _messageBoxService.ShowError(ex.Message);
                CurrentClientHelper.ClientAudit.LogException(ex, EventCategory.ViewModel);
            }
        }
        #endregion ////////////////////////////////////////////////////////////////////////

        #region Serial Number Command ////////////////////////////////////////////////////////////
        /// <summary>
        /// Execute CanExecuteSerialNumberCommand.
        /// </summary>
        private bool CanExecuteSerialNumberCommand
        {
            get
            {
                return true;
            }
        }
        /// <summary>
        /// Gets the SerialNumber command.
        /// </summary>
        public SimpleCommand<object, object> SerialNumberCommand { get; private set; }
        private void ExecuteSerialNumberCommand()
        {
            try
            {
                // Create a ViewModel to pass to the UIVisualizerService to show the dialog.
                EnterDescriptionViewModel dialogViewModel = new EnterDescriptionViewModel();
                // A fresh description dialog is reused here as a serial number prompt; nothing is
                // written unless the dialog is confirmed.
                dialogViewModel.DisplayName = "Serial Number";
                // Fire off the dialog ////////////////////////////////////////////////////
                if (InfEditableValidatingViewModelBase._uiVisualizerService.ShowDialog("Common.GenericWindow", dialogViewModel) == true)
                {
                    // The entered text is stored on the currently selected line, which
                    // SetChosenProduct has just populated when this runs from product selection.
                    SelectedTransactionLine.SerialNumber = dialogViewModel.Description.DataValue;
                }
            }
            catch (Exception ex)
            {
                ExceptionHelper.CheckExceptionType(ex, typeof(GlobalException));
                _messageBoxService.ShowError(ex.Message);
                CurrentClientHelper.ClientAudit.LogException(ex, EventCategory.ViewModel);
            }
        }
        #endregion ////////////////////////////////////////////////////////////////////////

        #region Test Command ////////////////////////////////////////////////////////////
        /// <summary>
        /// Execute CanExecuteTestCommand.
        /// </summary>
        private bool CanExecuteTestCommand
        {
            get
            {
                return true;
            }
        }
        /// <summary>
        /// Gets the Test command.
        /// </summary>
        public SimpleCommand<object, object> TestCommand { get; private set; }
        private void ExecuteTestCommand()
        {
            try
            {
                Debugger.Launch();

                if (SelectedTransactionLine.ProductObject != null && SelectedTransactionLine.ProductObject.TrackSoldSerialNumbers)
                {

                }
            }
            catch (Exception ex)
            {
                ExceptionHelper.CheckExceptionType(ex, typeof(GlobalException));
                _messageBoxService.ShowError(ex.Message);
                CurrentClientHelper.ClientAudit.LogException(ex, EventCategory.ViewModel);
            }
        }
        #endregion ////////////////////////////////////////////////////////////////////////

        #region Public Properties ////////////////////////////////////////////////////

        /// <summary>
        /// Transactions public notes
        /// </summary>
        private CombinedNotesViewModel _publicNotesViewModel = null;
        /// <summary>
        /// Cached change arguments are created once per type and reused for every notification of
        /// the matching property.
        /// </summary>
        public static readonly PropertyChangedEventArgs _publicNotesViewModelEventArgs = ObservableHelper.CreateArgs<WriteOffProductsViewModel>(x => x.PublicNotesVM);
        private static readonly PropertyChangedEventArgs _publicNotesChangeArgs = ObservableHelper.CreateArgs<WriteOffProductsViewModel>(x => x.PublicNotes);
        /// <summary>
        /// Created on first switch to the public notes tab and registered as a child view model
        /// there.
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
        private DataWrapper<string> _publicNotes = null;

        /// <summary>
        /// Shared between CurrentTransaction (which loads it), the notes child view model (which
        /// edits it) and the save, which copies it back to the transaction.
        /// </summary>
        public DataWrapper<string> PublicNotes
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

        private EnterDescriptionViewModel _transactionLineNoteVM = null;
        public static readonly PropertyChangedEventArgs _transactionLineNoteVMEventArgs = InfObservableHelper.CreateArgs<WriteOffProductsViewModel>(x => x.TransactionLineNoteVM);
        /// <summary>
        /// Lazily created; command handlers reset it to null so the next read yields a new, empty
        /// dialog model.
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
                {
                    return;
                }
                _transactionLineNoteVM = value;
                // Let any bindings know we just updated ////////////////////
                NotifyPropertyChanged(_transactionLineNoteVMEventArgs);
            }
        }

        /// <summary>
        /// Stores a collection of locations
        /// </summary>
        private ObservableCollection<DOProductLocation> _locations;
        public static readonly PropertyChangedEventArgs _locationsEventArgs =
            ObservableHelper.CreateArgs<WriteOffProductsViewModel>(x => x.Locations);
        /// <summary>
        /// Loaded from the server on first read; the false argument is passed through to the
        /// location query unchanged.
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

                // Set value and broadcast event ////////////////////////
                _locations = value;
                NotifyPropertyChanged(_locationsEventArgs);


            }

        }



        /// <summary>
        /// Stores the currently selected location
        /// </summary>
        private DOProductLocation _selectedFromLocation;
        public static readonly PropertyChangedEventArgs _selectedFromLocationEventArgs = InfObservableHelper.CreateArgs<WriteOffProductsViewModel>(x => x.SelectedFromLocation);
        /// <summary>
        /// Choosing a source location locks the picker and, unless a silent change is in progress,
        /// opens the transaction selector filtered to that location.
        /// </summary>
        public DOProductLocation SelectedFromLocation
        {
            get { return _selectedFromLocation; }
            set
            {
                if (_selectedFromLocation == value)
                    return;
                _selectedFromLocation = value;

                // After the first selection the picker is disabled, so the selector dialog is
                // reached only once per screen through this path.
                FromLocationIsEnabled = false;

                if (this.SilentLocationChange == false)
                {
                    // The From contact panel is updated before the dialog opens so it shows the
                    // chosen location's address.
                    FromVM.CurrentLocation = value;
                    FromVM.ContactDetail = value.AddressDetail;

                    ManageLocationTransactionsVM = new ManageWriteOffProductsTransactionsViewModel(value);

                    bool? result = _uiVisualizerService.ShowDialog("Common.GenericWindow", ManageLocationTransactionsVM);

                    TransactionSelection_Completed(result);
                }

                NotifyPropertyChanged(_selectedFromLocationEventArgs);


            }

        }

        /// <summary>
        /// Stores the currently selected destination location
        /// </summary>
        private DOProductLocation _selectedToLocation;
        public static readonly PropertyChangedEventArgs _selectedToLocationEventArgs = InfObservableHelper.CreateArgs<WriteOffProductsViewModel>(x => x.SelectedToLocation);
        /// <summary>
        /// Refuses a destination equal to the source by comparing location IDs; in that case the
        /// field is left unchanged and no notification is raised.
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
                    _messageBoxService.ShowInformation("Please select a different location to transfer to");
                    return;
                }

                _selectedToLocation = value;

                // Once a destination is set, its picker is locked and the lines grid is enabled.
                ToLocationIsEnabled = false;
                TransactionLinesIsEnabled = true;

                ToVM.CurrentLocation = value;
                ToVM.ContactDetail = value.AddressDetail;

                NotifyPropertyChanged(_selectedToLocationEventArgs);


            }

        }

        private ProductLocationContactViewModel _fromVM;
        public static readonly PropertyChangedEventArgs _fromVMEventArgs = InfObservableHelper.CreateArgs<WriteOffProductsViewModel>(x => x.FromVM);
        /// <summary>
        /// Lazily created contact panel for the source location; SelectedFromLocation fills its
        /// location and address.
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
                {
                    return;
                }
                _fromVM = value;
                // Let any bindings know we just updated ////////////////////
                NotifyPropertyChanged(_fromVMEventArgs);
            }
        }

        private ProductLocationContactViewModel _toVM;
        public static readonly PropertyChangedEventArgs _toVMEventArgs = InfObservableHelper.CreateArgs<WriteOffProductsViewModel>(x => x.ToVM);
        /// <summary>
        /// Lazily created contact panel for the destination; filled from SelectedToLocation, or
        /// replaced by a new or loaded contact detail during transaction selection.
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
                {
                    return;
                }
                _toVM = value;
                // Let any bindings know we just updated ////////////////////
                NotifyPropertyChanged(_toVMEventArgs);
            }
        }


        #region Manage location tranaction VM

        /// <summary>
        /// Stores the manage location transactions view model
        /// </summary>
        private ManageWriteOffProductsTransactionsViewModel _manageLocationTransactionsVM = null;
        public static readonly PropertyChangedEventArgs _manageLocationTransactionsVMEventArgs =
            InfObservableHelper.CreateArgs<WriteOffProductsViewModel>(x => x.ManageLocationTransactionsVM);
        /// <summary>
        /// Holds the most recent transaction selector; TransactionSelection_Completed reads its
        /// ButtonSelection and SelectedTransaction after the dialog closes.
        /// </summary>
        public ManageWriteOffProductsTransactionsViewModel ManageLocationTransactionsVM
        {
            get
            {
                return _manageLocationTransactionsVM;
            }
            set
            {
                if (_manageLocationTransactionsVM == value)
                {
                    return;
                }

                _manageLocationTransactionsVM = value;

                // Let any bindings know we just updated ////////////////////
                NotifyPropertyChanged(_manageLocationTransactionsVMEventArgs);
            }
        }

        #endregion
        /// <summary>
        /// Set to true to avoid a location change (for internal use)
        /// </summary>
        private bool _silentLocationChange = false;
        public static readonly PropertyChangedEventArgs _silentLocationChangeEventArgs = InfObservableHelper.CreateArgs<WriteOffProductsViewModel>(x => x.SilentLocationChange);
        /// <summary>
        /// While true, SelectedFromLocation stores the value without showing the transaction
        /// selector; TransactionSelection_Completed sets it true on entry and false on exit.
        /// </summary>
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

        private bool _fromLocationIsEnabled = true;
        public static readonly PropertyChangedEventArgs _fromLocationIsEnabledEventArgs = InfObservableHelper.CreateArgs<WriteOffProductsViewModel>(x => x.FromLocationIsEnabled);
        /// <summary>
        /// Bound to the source picker's enabled state; the constructor sets it true and choosing a
        /// location sets it false.
        /// </summary>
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

        private bool _toLocationIsEnabled = true;
        public static readonly PropertyChangedEventArgs _toLocationIsEnabledEventArgs = InfObservableHelper.CreateArgs<WriteOffProductsViewModel>(x => x.ToLocationIsEnabled);
        /// <summary>
        /// Field defaults to true but the constructor sets it false; it is re-enabled when a
        /// transaction is created or loaded and disabled again once a destination is picked.
        /// </summary>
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

        private String _taxInclusiveText = null;
        public static readonly PropertyChangedEventArgs _taxInclusiveTextEventArgs = ObservableHelper.CreateArgs<AddEditProductViewModel>(x => x.TaxInclusiveText);
        /// <summary>
        /// Built on first read from the configured tax name, e.g. a tax name "GST" gives "GST
        /// Inclusive"; it is assigned through the setter, so a notification is raised.
        /// </summary>
        public String TaxInclusiveText
        {
            get
            {
                if (_taxInclusiveText == null)
                {
                    var taxName = CurrentApplicationSettingContext.Financials_TaxName;

                    TaxInclusiveText = string.Format("{0} Inclusive", taxName);
                }
                return _taxInclusiveText;
            }
            set
            {
                if (_taxInclusiveText == value)
                    return;

                _taxInclusiveText = value;

                // Let any bindings know we just updated ////////////////////
                NotifyPropertyChanged(_taxInclusiveTextEventArgs);
            }
        }
        private String _taxExclusiveText = null;
        public static readonly PropertyChangedEventArgs _taxExclusiveTextEventArgs = ObservableHelper.CreateArgs<AddEditProductViewModel>(x => x.TaxExclusiveText);
        /// <summary>
        /// Same lazy pattern as TaxInclusiveText, producing "&lt;tax name&gt; Exclusive".
        /// </summary>
        public String TaxExclusiveText
        {
            get
            {
                if (_taxExclusiveText == null)
                {
                    var taxName = CurrentApplicationSettingContext.Financials_TaxName;

                    TaxExclusiveText = string.Format("{0} Exclusive", taxName);
                }
                return _taxExclusiveText;
            }
            set
            {
                if (_taxExclusiveText == value)
                    return;

                _taxExclusiveText = value;

                // Let any bindings know we just updated ////////////////////
                NotifyPropertyChanged(_taxExclusiveTextEventArgs);
            }
        }

        private String _taxText = null;
        public static readonly PropertyChangedEventArgs _taxTextEventArgs = InfObservableHelper.CreateArgs<WriteOffProductsViewModel>(x => x.TaxText);
        /// <summary>
        /// Defaults to the configured tax name itself.
        /// </summary>
        public String TaxText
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

                // Let any bindings know we just updated ////////////////////
                NotifyPropertyChanged(_taxTextEventArgs);
            }
        }

        private Decimal _totalTaxExclusive = new Decimal(0);
        public static readonly PropertyChangedEventArgs _totalTaxExclusiveEventArgs = InfObservableHelper.CreateArgs<WriteOffProductsViewModel>(x => x.TotalTaxExclusive);
        /// <summary>
        /// Sum of the line totals of product lines, set by CalculateTaxTotals and copied to the
        /// transaction total on save.
        /// </summary>
        public Decimal TotalTaxExclusive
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

                // Let any bindings know we just updated ////////////////////
                NotifyPropertyChanged(_totalTaxExclusiveEventArgs);
            }
        }

        private Decimal _totalTaxInclusive = new Decimal(0); 
        public static readonly PropertyChangedEventArgs _totalTaxInclusiveEventArgs = InfObservableHelper.CreateArgs<WriteOffProductsViewModel>(x => x.TotalTaxInclusive);
        /// <summary>
        /// Always recalculated as TotalTaxExclusive plus TotalTax; nothing else in this class
        /// assigns it.
        /// </summary>
        public Decimal TotalTaxInclusive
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

                // Let any bindings know we just updated ////////////////////
                NotifyPropertyChanged(_totalTaxInclusiveEventArgs);
            }
        }

        private Decimal _totalTax = new Decimal(0);
        public static readonly PropertyChangedEventArgs _totalTaxEventArgs = InfObservableHelper.CreateArgs<WriteOffProductsViewModel>(x => x.TotalTax);
        /// <summary>
        /// Accumulated per line in CalculateTaxTotals and saved as the transaction's tax amount.
        /// </summary>
        public Decimal TotalTax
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

                // Let any bindings know we just updated ////////////////////
                NotifyPropertyChanged(_totalTaxEventArgs);
            }
        }

        /// <summary>
        /// Stores the current product transaction
        /// </summary>
        private DOProductTransaction _currentTransaction;
        public static readonly PropertyChangedEventArgs _currentTransactionEventArgs = InfObservableHelper.CreateArgs<WriteOffProductsViewModel>(x => x.CurrentTransaction);
        /// <summary>
        /// Assigning a transaction also pushes its public notes into the shared notes wrapper,
        /// using an empty string when the transaction has none or only whitespace.
        /// </summary>
        public DOProductTransaction CurrentTransaction
        {
            get { return _currentTransaction; }
            set
            {
                if (_currentTransaction == value)
                    return;
                _currentTransaction = value;

                if (!String.IsNullOrWhiteSpace(value.PublicNotes))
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
        /// Stores the product transaction lines
        /// </summary>
        private ObservableCollection<DOProductTransactionLine> _transactionLines;
        public static readonly PropertyChangedEventArgs _transactionLinesEventArgs = InfObservableHelper.CreateArgs<WriteOffProductsViewModel>(x => x.TransactionLines);
        /// <summary>
        /// The getter creates the collection and then adds a line; the field is assigned before
        /// AddNewTransactionLine runs, so that method's own TransactionLines reads see the new
        /// collection instead of re-entering this branch. No line is added while CurrentTransaction
        /// is still null.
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

                // Set value and broadcast event ////////////////////////
                _transactionLines = value;

                // Get the product object for any transaction lines
                foreach (DOProductTransactionLine prodLine in _transactionLines)
                {
                    // Lines loaded from storage may carry only a product code; their product
                    // objects are fetched here so pricing and serial-number checks work on them.
                    if (prodLine.ProductObject == null && !string.IsNullOrWhiteSpace(prodLine.ProductCode))
                    {
                        prodLine.ProductObject = CurrentClientHelper.ClientProducts.GetProductByProductCode(prodLine.ProductCode);
                    }
                }

                NotifyPropertyChanged(_transactionLinesEventArgs);

            }
        }

        /// <summary>
        /// Stores the currently selected product transaction line
        /// </summary>
        private DOProductTransactionLine _selectedTransactionLine;
        public static readonly PropertyChangedEventArgs _selectedTransactionLineEventArgs = InfObservableHelper.CreateArgs<WriteOffProductsViewModel>(x => x.SelectedTransactionLine);
        /// <summary>
        /// With no explicit selection, the first grid line is returned, so commands act on that
        /// line by default; with an empty grid this still yields null.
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
            }

        }

        private bool _transactionLinesIsEnabled = false;
        public static readonly PropertyChangedEventArgs _transactionLinesIsReadOnlyEventArgs = InfObservableHelper.CreateArgs<WriteOffProductsViewModel>(x => x.TransactionLinesIsEnabled);
        /// <summary>
        /// Bound to whether the grid accepts edits; the change arguments reuse the ReadOnly-named
        /// field for this property.
        /// </summary>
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

        // Product Lookup
        private EntityLookupViewModel _productLookupVM = null;
        public static readonly PropertyChangedEventArgs _productLookupVMEventArgs = InfObservableHelper.CreateArgs<WriteOffProductsViewModel>(x => x.ProductLookupVM);
        /// <summary>
        /// On creation the lookup is configured for manual-sales products, set to close itself on
        /// selection, and its lookup command is run immediately.
        /// </summary>
        public EntityLookupViewModel ProductLookupVM
        {
            get
            {
                if (_productLookupVM == null)
                {
                    _productLookupVM = new EntityLookupViewModel();

                    _productLookupVM.EntityLookupType = LookupGridType.ProductManualSales;
                    _productLookupVM.AutoClose = true;
                    _productLookupVM.LookupEntityCommand.Execute(true);
                }
                return _productLookupVM;
            }
            set
            {
                if (_productLookupVM == value)
                {
                    return;
                }
                _productLookupVM = value;

                // Let any bindings know we just updated ////////////////////
                NotifyPropertyChanged(_productLookupVMEventArgs);
            }
        }

        private SelectProductPricingViewModel _selectProductPricingVM = null;
        public static readonly PropertyChangedEventArgs _selectProductPricingVMEventArgs = InfObservableHelper.CreateArgs<WriteOffProductsViewModel>(x => x.SelectProductPricingVM);
        /// <summary>
        /// Lazily created; the pricing command resets it to null so each use starts with a fresh
        /// instance.
        /// </summary>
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
                {
                    return;
                }
                _selectProductPricingVM = value;

                // Let any bindings know we just updated ////////////////////
                NotifyPropertyChanged(_selectProductPricingVMEventArgs);
            }
        }

        /// <summary>
        /// Stores the VM for the GL Code Look up
        /// </summary>
        private EntityLookupViewModel _glLookupVM = null;
        public static readonly PropertyChangedEventArgs _glLookupVMEventArgs =
            InfObservableHelper.CreateArgs<WriteOffProductsViewModel>(x => x.GLLookupVM);
        /// <summary>
        /// Lazily created and configured for GL account lookups.
        /// </summary>
        public EntityLookupViewModel GLLookupVM
        {
            get
            {
                if (_glLookupVM == null)
                {
                    _glLookupVM = new EntityLookupViewModel();
                    _glLookupVM.EntityLookupType = LookupGridType.FinGLAccount;
                }
                return _glLookupVM;
            }
            set
            {
                if (_glLookupVM == value)
                {
                    return;
                }
                _glLookupVM = value;

                // Let any bindings know we just updated ////////////////////
                NotifyPropertyChanged(_glLookupVMEventArgs);
            }
        }

        /// <summary>
        /// Stores auto generated order
        /// </summary>
        private AutoGenerateNumberViewModel _orderNumberVM = null;
        public static readonly PropertyChangedEventArgs _orderNumberVMEventArgs = InfObservableHelper.CreateArgs<WriteOffProductsViewModel>(x => x.OrderNumberVM);
        /// <summary>
        /// The number generator is typed with the audit number type set in the constructor; loading
        /// a saved transaction overwrites NextAutoNumber with that transaction's order number, and
        /// saving copies it back.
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
                {
                    return;
                }
                _orderNumberVM = value;

                // Let any bindings know we just updated ////////////////////
                NotifyPropertyChanged(_orderNumberVMEventArgs);
            }
        }
        
        #endregion
        #region Helper Methods ////////////////////////////////////////////////////

        /// <summary>
        /// Checks what line is currently selected and adds a new 
        /// transaction line if the selected transaction line is the last line
        /// </summary>
        public void CheckIfLastLine()
        {
            // If the selected item is the last line then add a new one
            if (SelectedTransactionLine == TransactionLines.Last())
            {
                // Keeps one blank row after the last used one, e.g. with three lines and the third
                // selected a fourth is appended; TransactionLines.Last() needs the grid to hold at
                // least one line.
                AddNewTransactionLine();
            }
        }

        /// <summary>
        /// Adds a new product transaction line to the grid
        /// </summary>
        public void AddNewTransactionLine()
        {
            // Lines are created against the current transaction's ID, so nothing is added before a
            // transaction exists; the quantity defaults to the configured invoice quantity.
            if (CurrentTransaction != null)
            {
                DOProductTransactionLine newTransLine = CurrentClientHelper.ClientProducts.CreateProductTransactionLine(CurrentTransaction.ProductTransactionID, 0);
                newTransLine.Quantity = CurrentApplicationSettingContext.Products_DefaultInvoiceQuantity;
                // Inserting at Count appends the line at the end.
                TransactionLines.Insert(TransactionLines.Count, newTransLine);
            }
        }

        /// <summary>
        /// Recomputes all three totals from the grid. Lines whose ProductIDReference is 0 are
        /// skipped. Example: one line totalling 100 at a 15 rate gives TotalTax 100/100*15 = 15,
        /// TotalTaxExclusive 100 and TotalTaxInclusive 115.
        /// </summary>
        public void CalculateTaxTotals()
        {
            // Add up the line totals and taxes
            double subTotal = 0;
            // Tax is reset and then accumulated through the property, so a notification fires for
            // every line that adds tax.
            this.TotalTax = new Decimal(0);

            foreach (DOProductTransactionLine productTransactionLine in TransactionLines)
            {
                if (productTransactionLine.ProductIDReference != 0)
                {
                    subTotal += productTransactionLine.TransactionLineTotal; // Add inclusive ready - use tax exclusive total

                    if (productTransactionLine.TaxRateObject != null)
                    {
                        this.TotalTax += Convert.ToDecimal((productTransactionLine.TransactionLineTotal / 100)) * Convert.ToDecimal(productTransactionLine.TaxRateObject.Rate);
                    }
                    else
                    {
                        // A product line without a tax rate adds to the subtotal but not to the
                        // tax, and an error is shown once for each such line.
                        _messageBoxService.ShowError("There was a problem retrieving the tax rate.");
                    }
                }
            }

            this.TotalTaxExclusive = Convert.ToDecimal(subTotal);
            this.TotalTaxInclusive = this.TotalTaxExclusive + TotalTax;
        }

        /// <summary>
        /// Refreshes location from Database
        /// </summary>
        private void RefreshLocations()
        {
            // Replacing the collection through the setter notifies bindings, unlike the lazy load
            // in the Locations getter.
            Locations = new ObservableCollection<DOProductLocation>(CurrentClientHelper.ClientProducts.GetProductLocations(false));

        }

        /// <summary>
        /// Completes transaction by loading the chosen transaction, allocating a new transaction or doing nothing
        /// </summary>
        /// <param name="result">The result from the transaction selector</param>
        private void TransactionSelection_Completed(bool? result)
        {
            // Only a confirmed dialog is acted on; a cancelled or closed selector leaves the
            // current state as it was.
            if (result == true)
            {
                // Suppresses the From-location dialog while the selection is being applied, and is
                // reset at the end of this block.
                SilentLocationChange = true;

                switch (ManageLocationTransactionsVM.ButtonSelection)
                {
                    case ManageWriteOffProductsTransactionsViewModel.TransactionOption.Add:

                        // Create a new transaction ////////////////////////////////////////////
                        CurrentTransaction = CurrentClientHelper.ClientProducts.CreateProductTransaction(_currentProdTransType);
                        // The new collection goes through the setter, and then one blank line is
                        // appended for data entry.
                        TransactionLines = new ObservableCollection<DOProductTransactionLine>();

                        AddNewTransactionLine();

                        CalculateTaxTotals();

                        // Enable transaction lines
                        TransactionLinesIsEnabled = true;
                        ToLocationIsEnabled = true;

                        // The destination panel receives a new contact detail; the current
                        // session's staff member is recorded as the seller, together with that
                        // member's contact detail and matching staff search result.
                        ToVM.ContactDetail = CurrentClientHelper.ClientSecurity.CreateContactDetail();

                        CurrentTransaction.SoldByStaffMemberObject = CurrentUserSession.StaffMember;
                        CurrentTransaction.SoldByStaffMemberObject.ContactDetail = CurrentClientHelper.ClientSecurity.GetContactDetail(CurrentTransaction.SoldByStaffMemberObject.ContactDetailID);
                        CurrentTransaction.SoldByStaffResult = CurrentClientHelper.ClientStaff.SearchStaffMembers(true, true).FirstOrDefault(x => x.StaffMemberID == CurrentTransaction.SoldByStaffID);

                        break;
                    case ManageWriteOffProductsTransactionsViewModel.TransactionOption.Edit:
                        // For an existing transaction, staff objects, contact detail and search
                        // result are loaded only when they are missing, so data already attached
                        // by the selector is kept.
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

                        try
                        {
                            // Any exception while reading the staff code is swallowed, leaving
                            // DisplayName unchanged.
                            CurrentTransaction.DisplayName = CurrentTransaction.SoldByStaffMemberObject.StaffCode;
                        }
                        catch
                        {
                        }

                        // Lines already attached to the selected transaction are reused; otherwise
                        // they are fetched by transaction ID. Either way a blank entry line is
                        // appended afterwards.
                        if (ManageLocationTransactionsVM.SelectedTransaction.TransactionLines != null)
                        {
                            TransactionLines = new ObservableCollection<DOProductTransactionLine>(ManageLocationTransactionsVM.SelectedTransaction.TransactionLines);
                        }
                        else
                        {
                            TransactionLines = new ObservableCollection<DOProductTransactionLine>(CurrentClientHelper.ClientProducts.GetProductTransactionLinesByTransactionID(ManageLocationTransactionsVM.SelectedTransaction.ProductTransactionID));
                        }
                        AddNewTransactionLine();

                        CalculateTaxTotals();

                        if (CurrentTransaction.SoldByStaffResult == null)
                        {
                            // As a second attempt, the staff result is matched by contact detail
                            // against the transaction's destination address ID.
                            CurrentTransaction.SoldByStaffResult = CurrentClientHelper.ClientStaff.SearchStaffMembers(true, true).FirstOrDefault(x => x.ContactDetailID == CurrentTransaction.LocationToAddressID);
                        }

                        // A destination address is loaded only when one is recorded (ID above
                        // zero); it replaces the destination panel's contact detail.
                        if (CurrentTransaction.LocationToAddressID > 0)
                        {
                            CurrentTransaction.LocationToAddressObject = CurrentClientHelper.ClientSecurity.GetContactDetail(CurrentTransaction.LocationToAddressID);
                            ToVM.ContactDetail = CurrentTransaction.LocationToAddressObject;

                        }

                        // The loaded order number is kept so a re-save does not allocate a new
                        // one.
                        OrderNumberVM.NextAutoNumber = CurrentTransaction.OrderNumber;
                        // Enable transaction lines
                        TransactionLinesIsEnabled = true;
                        ToLocationIsEnabled = true;

                        break;
                    // None and any other choice leave the screen unchanged apart from toggling
                    // SilentLocationChange.
                    case ManageWriteOffProductsTransactionsViewModel.TransactionOption.None:
                        break;
                    default:
                        break;
                }

                SilentLocationChange = false;
            }
        }


        /// <summary>
        /// Checks to see if there are any optional address's to save and saves them if required
        /// </summary>
        private void SaveOptionalAddress(ProductLocationDirection locationDirection)
        {
            // Picks the contact panel for the requested direction; Both returns early without
            // saving anything.
            ProductLocationContactViewModel locationDirectionVM = null;

            if (locationDirection == ProductLocationDirection.From)
            {
                locationDirectionVM = FromVM;
            }
            if (locationDirection == ProductLocationDirection.To)
            {
                locationDirectionVM = ToVM;
            }
            if (locationDirection == ProductLocationDirection.Both)
            {
                return;
            }

            if (locationDirectionVM.ContactDetail != null)
            {
                bool optionalAddressIsValid = false;

                // Check optional address is valid
                DOContactDetail detail = locationDirectionVM.ContactDetail;

                // An address counts as filled when any of street number, address lines, city or
                // suburb contains non-whitespace text.
                if (!String.IsNullOrWhiteSpace(detail.StreetNumber))
                { optionalAddressIsValid = true; }
                if (!String.IsNullOrWhiteSpace(detail.Address1))
                { optionalAddressIsValid = true; }
                if (!String.IsNullOrWhiteSpace(detail.Address2))
                { optionalAddressIsValid = true; }
                if (!String.IsNullOrWhiteSpace(detail.City))
                { optionalAddressIsValid = true; }
                if (!String.IsNullOrWhiteSpace(detail.Suburb))
                { optionalAddressIsValid = true; }

                // Save optional address if valid
                if (optionalAddressIsValid)
                {
                    // The saved detail's returned ID is written back to the detail and to the
                    // transaction's matching From or To address ID.
                    locationDirectionVM.ContactDetail.ContactDetailID = CurrentClientHelper.ClientSecurity.SaveContactDetail(locationDirectionVM.ContactDetail);

                    // Update transaction
                    if (locationDirection == ProductLocationDirection.From)
                    {
                        CurrentTransaction.LocationFromAddressID = locationDirectionVM.ContactDetail.ContactDetailID;
                    }
                    if (locationDirection == ProductLocationDirection.To)
                    {
                        CurrentTransaction.LocationToAddressID = locationDirectionVM.ContactDetail.ContactDetailID;
                    }
                }
            }
        }

        /// <summary>
        /// Saves the transaction and product transaction lines
        /// </summary>
        private void SaveTransactionsAndLines()
        {
            // Update current product transaction
            CurrentTransaction.TransactionTotal = Convert.ToDouble(TotalTaxExclusive);
            // Totals are converted from decimal to double because the transaction stores them as
            // doubles.
            CurrentTransaction.TaxAmount = Convert.ToDouble(TotalTax);

            // A selected source location overrides the transaction's stored source location and
            // address IDs; without one the stored values are kept.
            if (SelectedFromLocation != null)
            {
                CurrentTransaction.LocationFromID = SelectedFromLocation.ProductLocationID;
                CurrentTransaction.LocationFromAddressID = SelectedFromLocation.AddressDetail.ContactDetailID;
            }

            // Empty notes are stored as "-", so an empty notes field is never sent.
            CurrentTransaction.PublicNotes = string.IsNullOrEmpty(PublicNotes.DataValue) ? "-" : PublicNotes.DataValue;

            CurrentTransaction.OrderNumber = OrderNumberVM.NextAutoNumber;
            // The type is stamped on every save, so the transaction is always saved as a
            // write-off.
            CurrentTransaction.TransactionType = _currentProdTransType;



            // Only transaction lines with a valid productid will be saved by the server
            CurrentTransaction.TransactionLines = TransactionLines.ToList();
            // Transaction and lines are saved in one server call, and the returned transaction
            // replaces the current one, which also refreshes the notes wrapper through the setter.
            CurrentTransaction = CurrentClientHelper.ClientProducts.SaveProductTransactionAndLinesAtomic(CurrentTransaction);
        }

        /// <summary>
        /// Save or processes the current product transaction
        /// </summary>
        private bool SaveOrProcessTransaction(bool isProcess)
        {
            // Returns true only when the save went through; a missing source location, a lock that
            // could not be acquired or stale data all return false.
            bool saveResult = false;

            // A source is required either from the picker or from the loaded transaction; for
            // example, a reopened transaction with LocationFromID 5 passes even if the picker is
            // empty.
            if (SelectedFromLocation == null && CurrentTransaction.LocationFromID == 0)
            {
                _messageBoxService.ShowInformation("Please select a location to write off from");
                return saveResult;
            }

            // The wait cursor is shown for the duration of the save and disposed by the using
            // block on exit.
            using (WaitCursor wait = new WaitCursor())
            {
                // Existing transactions (ID above zero) are saved under a server lock; new ones
                // are saved directly.
                if (CurrentTransaction.ProductTransactionID > 0)
                {
                    if (CurrentTransaction != null && CurrentClientHelper.ClientAudit.AcquireLockByObject1(CurrentTransaction, CurrentTransaction.ProductTransactionID, true))
                    {
                        try
                        {
                            DOProductTransaction originalTransaction = CurrentClientHelper.ClientProducts.GetProductTransactionByID(CurrentTransaction.ProductTransactionID);

                            // A newer version on the server means another save happened after this
                            // copy was loaded, e.g. server version 4 against local version 3, so
                            // the save is refused.
                            if (originalTransaction.Version > CurrentTransaction.Version)
                            {
                                // Data is therefore stale ///////////////////////////////////////////////
                                _messageBoxService.ShowInformation("The product transaction is stale");
                            }
                            else
                            {
                                SaveTransactionsAndLines();
                                saveResult = true;
                            }
                        }
                        finally
                        {
                            // The lock is released in finally, so it is freed even when the save
                            // throws.
                            CurrentClientHelper.ClientAudit.ReleaseLockByObject1(CurrentTransaction, CurrentTransaction.ProductTransactionID);
                        }
                    }

                }
                else
                {
                    SaveTransactionsAndLines();
                    saveResult = true;
                }
            }
            // Only a successful save reaches the caller as true, which lets Save close the
            // workspace and Process post.
            return saveResult;
        }

        /// <summary>
        /// Sets the chosen product into the selected transaction line object and asks for a serial number if the product tracks them
        /// </summary>
        /// <param name="product">The product to add as a transaction line</param>
        private void SetChosenProduct(DOProduct product)
        {
            // Fills the selected line from the product: type, owning transaction, sell tax group,
            // and the tax rate valid on the transaction date.
            SelectedTransactionLine.ProductObject = product;
            SelectedTransactionLine.TransactionLineType = ProductTransactionLineType.Product;
            SelectedTransactionLine.ProductTransactionID = CurrentTransaction.ProductTransactionID;
            SelectedTransactionLine.TaxGroupID = SelectedTransactionLine.ProductObject.SellTaxGroupID;
            SelectedTransactionLine.TaxRateObject = CurrentClientHelper.ClientFinancial.GetTaxRateByTaxGroupID(SelectedTransactionLine.TaxGroupID, CurrentTransaction.TransactionDate);
            // ProductIDReference is what CalculateTaxTotals uses to include the line, and landed
            // cost becomes the line cost.
            SelectedTransactionLine.ProductIDReference = product.ProductID;
            SelectedTransactionLine.Cost = Convert.ToDouble(product.LatestLandedCost);

            // Pricing levels are fetched only when the product arrived without them.
            if (SelectedTransactionLine.ProductObject.PricingLevels == null)
            {
                SelectedTransactionLine.ProductObject.PricingLevels = CurrentClientHelper.ClientProducts.GetProductPricingLevelsByProductID(SelectedTransactionLine.ProductIDReference);
            }

            if (SelectedTransactionLine.ProductObject.PricingLevels != null && SelectedTransactionLine.ProductObject.PricingLevels.Count >= 1)
            {
                // The rate defaults to the tax-exclusive price of the first pricing level; a
                // product with no levels leaves the line rate unchanged.
                SelectedTransactionLine.Rate = Convert.ToDouble(SelectedTransactionLine.ProductObject.PricingLevels.FirstOrDefault().PriceExclusive);
            }

            if (SelectedTransactionLine.ProductObject.TrackSoldSerialNumbers)
            {
                // Products that track sold serial numbers prompt for one immediately, and the
                // value is stored on the same line.
                SerialNumberCommand.Execute(true);
            }
        }
       

        #endregion ///////////////////////////////////////////////////////////////////
        #region Tabbed Menu ///////////////////////////////////////////////
        private int _currentTabIndex;
        public static readonly PropertyChangedEventArgs _currentTabIndexEventArgs = ObservableHelper.CreateArgs<WriteOffProductsViewModel>(x => x.CurrentTabIndex);
        /// <summary>
        /// The tab index is cast straight to ProductManualSaleTabs, so index 1 maps to Details and
        /// 2 to PublicNotes.
        /// </summary>
        public int CurrentTabIndex
        {
            get { return _currentTabIndex; }
            set
            {
                if (_currentTabIndex == value)
                    return;

                _currentTabIndex = value;

                //Update the page setting accordingly
                this.ProductManualSaleTab = (ProductManualSaleTabs)_currentTabIndex;
                NotifyPropertyChanged(_currentTabIndexEventArgs);
            }
        }

        /// <summary>
        /// Enumeration of tabbed menu of product manual sales
        /// </summary>
        public enum ProductManualSaleTabs
        {
            /// <summary>
            /// Values start at 1 so that they match the tab indexes used by CurrentTabIndex.
            /// </summary>
            Details = 1,
            PublicNotes = 2
        }

        private ProductManualSaleTabs _productSettingTab;
        public static readonly PropertyChangedEventArgs _productSettingTabEventArgs =
            ObservableHelper.CreateArgs<WriteOffProductsViewModel>(x => x.ProductManualSaleTab);
        /// <summary>
        /// Switching to the public notes tab creates the notes child view model once, on the first
        /// visit.
        /// </summary>
        public ProductManualSaleTabs ProductManualSaleTab
        {
            get
            {
                return _productSettingTab;
            }
            set
            {
                if (_productSettingTab == value)
                    return;
                _productSettingTab = value;

                switch (_productSettingTab)
                {
                    case ProductManualSaleTabs.PublicNotes:
                        // The notes child is bound to the same PublicNotes wrapper that
                        // CurrentTransaction loads and the save reads, so edits made on this tab
                        // reach the saved transaction.
                        if (this.PublicNotesVM == null)
                        {
                            //Let us enable the mulitple Notes
                            this.PublicNotesVM = new CombinedNotesViewModel(InfusionEntity.DOProductTransaction);
                            this.PublicNotesVM.CurrentViewMode = ViewMode.Normal;
                            this.PublicNotesVM.StandardNoteVM.CurrentViewMode = ViewMode.Normal;
                            this.PublicNotesVM.Notes = this.PublicNotes;

                            // Registered as a child view model of this screen.
                            ChildVMs.Add(PublicNotesVM);
                        }
                        break;
                    case ProductManualSaleTabs.Details:
                        break;
                    default:
                        break;
                }
                NotifyPropertyChanged(_productSettingTabEventArgs);
            }
        }

        #endregion
    }
}
