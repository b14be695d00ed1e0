/*
 * Drives an invoice-style editing screen: a grid of product transaction lines, running tax totals,
 * from/to locations, contacts, notes and a locked bank account. The commands set up in the
 * constructor act on SelectedTransactionLine and TransactionLines, open dialogs through
 * _uiVisualizerService and write the results back onto the line. Most then call Recalculate on the
 * line, CalculateTaxTotals, and AddNewTransactionLine or CheckIfLastLine, so a blank entry row
 * stays at the bottom of the grid. CodeCommand reads the typed code and routes "/N", "/S", "/B"
 * and "/T" to their commands; any other code goes to a single barcode match or to the product
 * lookup. Lazy getters create child view models on first read, and assigning null to one makes the
 * next read build a fresh instance. CurrentSalePurDocument supplies CurrentTransaction, which new
 * lines, product selection and the default tax rate all need, and ConvertViewModelToDataModel
 * copies totals, notes, location and lines back onto it.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Diagnostics;
using System.Linq;
using System.ServiceModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Threading;
using Cinch;
using Infusion.BFProxy;
using Infusion.CommonUtilities;
using Infusion.CommonUtilities.Exceptions;
using Infusion.CommonUtilities.Helpers;
using Infusion.DataObjects;
using Infusion.DataObjects.Customers;
using Infusion.DataObjects.Financials;
using Infusion.DataObjects.Helpers;
using Infusion.DataObjects.Interfaces;
using Infusion.DataObjects.Products;
using Infusion.DataObjects.Staff;
using Infusion.ViewModels.Helpers;
using GenericFieldLookupViewModel = Infusion.ViewModels.EntityLookupViewModel;
using GenericViewModelBase = Cinch.ViewModelBase;
using MellelixEntity = Infusion.CommonUtilities.InfusionEntity;

namespace Infusion.ViewModels
{
    /// <summary>
    /// Editable, validating base for invoice-style screens. SetChosenProduct and
    /// InitializeCustomFieldVM are protected, and the two conversion methods are protected and
    /// virtual, so derived screens can reuse line handling and extend how the data model is loaded
    /// and saved.
    /// </summary>
    public class CustomerInvBaseViewModel : InfEditableValidatingViewModelBase
    {
        #region Fields

        /// <summary>
        /// Default collection view over BankAccounts. It is refreshed each time a non-null list is
        /// assigned and stays null until then.
        /// </summary>
        private ICollectionView _bankAccountsCV;

        /// <summary>
        /// While true, the SelectedBankAccount setter skips the lock request. InitializeViewModel
        /// clears the flag before it assigns the first account, so that first assignment also goes
        /// through SetBankAccountWithLock, with null as the previous account.
        /// </summary>
        private bool _isLoading = true;

        #endregion Fields

        #region Constructor

        /// <summary>
        /// Constructor
        /// </summary>
        public CustomerInvBaseViewModel()
        {
            // Each command pairs a CanExecute property with an Execute method of this class. The
            // lambda parameter is dropped except for CodeCommand, ProductCodeLookupCommand,
            // MoveDownCommand and GridCellEditEndedCommand, which pass it through.
            DeleteLineCommand = new SimpleCommand<object, object>(x => CanExecuteDeleteLineCommand, x => ExecuteDeleteLineCommand());
            CodeCommand = new SimpleCommand<object, object>(x => CanExecuteCodeCommand, x => ExecuteCodeCommand(x));
            LookupCommand = new SimpleCommand<object, object>(x => CanExecuteLookupCommand, x => ExecuteLookupCommand());
            GLLookupCommand = new SimpleCommand<object, object>(x => CanExecuteGLLookupCommand, x => ExecuteGLLookupCommand());
            InsertNoteCommand = new SimpleCommand<object, object>(x => CanExecuteInsertNoteCommand, x => ExecuteInsertNoteCommand());
            ShowAllSavedTransactionsCommand = new SimpleCommand<object, object>(x => CanExecuteShowAllSavedTransactionsCommand, x => ExecuteShowAllSavedTransactionsCommand());
            FunctionKeysCommand = new SimpleCommand<object, object>(x => CanExecuteFunctionKeysCommand, x => ExecuteFunctionKeysCommand());
            StandardNoteLookupCommand = new SimpleCommand<object, object>(x => CanExecuteStandardNoteLookupCommand, x => ExecuteStandardNoteLookupCommand());
            ProductCodeLookupCommand = new SimpleCommand<object, object>(x => CanExecuteProductCodeLookupCommand, x => ExecuteProductCodeLookupCommand(x));
            InsertSubtotalCommand = new SimpleCommand<object, object>(x => CanExecuteInsertSubtotalCommand, x => ExecuteInsertSubtotalCommand());
            TotalWeightCubicCommand = new SimpleCommand<object, object>(x => CanExecuteTotalWeightCubicCommand, x => ExecuteTotalWeightCubicCommand());
            SetDiscountCommand = new SimpleCommand<object, object>(x => CanExecuteSetDiscountCommand, x => ExecuteSetDiscountCommand());
            GoToBankWebsiteCommand = new SimpleCommand<object, object>(x => CanExecuteGoToBankWebsiteCommand, x => ExecuteGoToBankWebsiteCommand());
            MoveUpCommand = new SimpleCommand<object, object>(x => CanExecuteMoveUpCommand, x => ExecuteMoveUpCommand());
            MoveDownCommand = new SimpleCommand<object, object>(x => CanExecuteMoveDownCommand, x => ExecuteMoveDownCommand(x));
            SerialNumberCommand = new SimpleCommand<object, object>(x => CanExecuteSerialNumberCommand, x => ExecuteSerialNumberCommand());
            MiscCommand = new SimpleCommand<object, object>(x => CanExecuteMiscCommand, x => ExecuteMiscCommand());
            QuantityBuildupCommand = new SimpleCommand<object, object>(x => CanExecuteQuantityBuildupCommand, x => ExecuteQuantityBuildupCommand());
            BuildupCommand = new SimpleCommand<object, object>(x => CanExecuteBuildupCommand, x => ExecuteBuildupCommand());
            GridCellEditEndedCommand = new SimpleCommand<object, object>(x => CanExecuteGridCellEditEndedCommand, x => ExecuteGridCellEditEndedCommand(x));
            RowEditEndedCommand = new SimpleCommand<object, object>(x => CanExecuteRowEditEndedCommand, x => ExecuteRowEditEndedCommand());
            TradeInCommand = new SimpleCommand<object, object>(x => CanExecuteTradeInCommand, x => ExecuteTradeInCommand());
            RecostCommand = new SimpleCommand<object, object>(x => CanExecuteRecostCommand, x => ExecuteRecostCommand());
            AdjustCostCommand = new SimpleCommand<object, object>(x => CanExecuteAdjustCostCommand, x => ExecuteAdjustCostCommand());
            PriceLookupCommand = new SimpleCommand<object, object>(x => CanExecutePriceLookupCommand, x => ExecutePriceLookupCommand());
            ProfitMarginCommand = new SimpleCommand<object, object>(x => CanExecuteProfitMarginCommand, x => ExecuteProfitMarginCommand());
            IsFloat = true;
            // The lines grid starts disabled and only the From location can be picked. The
            // SelectedToLocation setter reverses both flags once a valid destination is chosen.
            TransactionLinesIsEnabled = false;
            FromLocationIsEnabled = true;
            ToLocationIsEnabled = false;
            // The notes wrappers get their own change args so edits to their DataValue are
            // reported against PublicNotes and InternalNotes. ConvertDataModelToViewModel fills
            // them from the transaction.
            PublicNotes = new DataWrapper<string>(this, _publicNotesChangeArgs);
            InternalNotes = new DataWrapper<string>(this, _internalNotesChangeArgs);
            // Runs last. It loads the bank accounts, tries to lock one, and shows a message if
            // none can be locked.
            this.InitializeViewModel();
        }

        #endregion Constructor

        #region Commands

        #region LookupCommand

        private bool CanExecuteLookupCommand
        {
            get
            {
                // The same rule applies to most edit commands: disabled while the screen is in
                // View mode.
                return !(CurrentViewMode == ViewMode.View);
            }
        }

        public SimpleCommand<Object, Object> LookupCommand
        {
            get;
            private set;
        }

        private void ExecuteLookupCommand()
        {
            try
            {
                // Passes the literal "Button" to CodeCommand. If the code is neither a slash code
                // nor a single barcode match, CodeCommand forwards that argument to
                // ProductCodeLookupCommand, which then opens the search dialog instead of
                // resolving the code silently.
                CodeCommand.Execute("Button");
            }
            catch (Exception ex)
            {
                // Every command handler in this class ends in this catch sequence: check the
                // exception type against GlobalException, show the message, then log it to the
                // client audit under the Client category.
                ExceptionHelper.CheckExceptionType(ex, typeof(GlobalException));
                _messageBoxService.ShowError(ex.Message);
                CurrentClientHelper.ClientAudit.LogException(ex, EventCategory.Client);
            }
        }

        #endregion LookupCommand

        #region DeleteLineCommand

        private bool CanExecuteDeleteLineCommand
        {
            get
            {
                // Needs edit mode and a selected line. SelectedTransactionLine falls back to the
                // first line when unset, so in practice this is false only in View mode or when
                // the list is empty.
                return !(CurrentViewMode == ViewMode.View)
                    && SelectedTransactionLine != null;
            }
        }

        public SimpleCommand<Object, Object> DeleteLineCommand
        {
            get;
            private set;
        }

        private void ExecuteDeleteLineCommand()
        {
            try
            {
                if (SelectedTransactionLine != null)
                {
                    // After the removal the last remaining line is checked. If the list is now
                    // empty, or its last line has a code, a blank line is appended so there is
                    // always a spare entry row. Example: with [A, B, blank], deleting B leaves [A,
                    // blank] and nothing is added; deleting the blank leaves [A, B] and a new
                    // blank is appended.
                    TransactionLines.Remove(SelectedTransactionLine);
                    DOProductTransactionLine lastTran = TransactionLines.LastOrDefault();
                    if (lastTran == null || !string.IsNullOrWhiteSpace(lastTran.ProductCode))
                    {
                        AddNewTransactionLine();
                    }
                }
            }
            catch (Exception ex)
            {
                ExceptionHelper.CheckExceptionType(ex, typeof(GlobalException));
                _messageBoxService.ShowError(ex.Message);
                CurrentClientHelper.ClientAudit.LogException(ex, EventCategory.Client);
            }
        }

        #endregion DeleteLineCommand

        #region CodeCommand

        /// <summary>
        /// Can Execute <see cref="CodeCommand"/>
        /// </summary>
        private bool CanExecuteCodeCommand
        {
            get
            {
                return !(CurrentViewMode == ViewMode.View);
            }
        }

        /// <summary>
        /// Gets the code command.
        /// </summary>
        /// <value>
        /// The code command.
        /// </value>
        public SimpleCommand<Object, Object> CodeCommand
        {
            get;
            private set;
        }

        /// <summary>
        /// Execute <see cref="CodeCommand"/>
        /// </summary>
        private void ExecuteCodeCommand(object args)
        {
            // Makes the checks below mutually exclusive. The first match runs and every later
            // branch is skipped.
            Boolean changesDone = false;

            try
            {
                // A null selected line or null code throws here and is handled by the catch block.
                String code = SelectedTransactionLine.ProductCode;
                // Comparisons ignore case and surrounding whitespace, so " /n " also opens note
                // entry. Each slash command is passed true, which it ignores.
                if (!changesDone && string.Compare(code.Trim(), "/N", true) == 0)
                {
                    InsertNoteCommand.Execute(true);
                    changesDone = true;
                }
                if (!changesDone && string.Compare(code.Trim(), "/S", true) == 0)
                {
                    InsertSubtotalCommand.Execute(true);
                    changesDone = true;
                }
                if (!changesDone && string.Compare(code.Trim(), "/B", true) == 0)
                {
                    BuildupCommand.Execute(true);
                    changesDone = true;
                }
                if (!changesDone && string.Compare(code.Trim(), "/T", true) == 0)
                {
                    TradeInCommand.Execute(true);
                    changesDone = true;
                }
                List<DOProduct> prods = null;
                if (!changesDone)
                {
                    // The barcode lookup only runs when no slash code matched.
                    prods = CurrentClientHelper.ClientProducts.GetProductsByBarcode(code);
                }
                // Requires exactly one match and a non-blank code. Zero or several barcode hits
                // fall through to the product lookup below.
                if (!changesDone && prods != null && prods.Count == 1 && !string.IsNullOrWhiteSpace(code))
                {
                    SetChosenProduct(prods[0]);
                    changesDone = true;
                }
                if (!changesDone)
                {
                    // The original argument is passed on. "Button" opens the search dialog;
                    // anything else tries to resolve the typed code directly.
                    ProductCodeLookupCommand.Execute(args);
                }
            }
            catch (Exception ex)
            {
                ExceptionHelper.CheckExceptionType(ex, typeof(GlobalException));
                _messageBoxService.ShowError(ex.Message);
                CurrentClientHelper.ClientAudit.LogException(ex, EventCategory.Client);
            }
        }

        #endregion CodeCommand

        #region GLLookupCommand

        private bool CanExecuteGLLookupCommand
        {
            get
            {
                return !(CurrentViewMode == ViewMode.View);
            }
        }

        public SimpleCommand<Object, Object> GLLookupCommand
        {
            get;
            private set;
        }

        private void ExecuteGLLookupCommand()
        {
            try
            {
                String code = SelectedTransactionLine.ProductCode;

                // The GL lookup only works on a blank line. A line that already has a code gets a
                // warning and is left alone.
                if (String.IsNullOrWhiteSpace(code))
                {
                    // Assigning null drops the previous lookup, so the lazy getter builds a new
                    // EntityLookupViewModel set to GLAccount before AddWorkspace is called on it.
                    GLLookupVM = null;
                    GLLookupVM.EntityLookup.AddWorkspace();

                    Boolean? result = _uiVisualizerService.ShowDialog("Common.EntityLookupSearchView", (GenericFieldLookupViewModel)GLLookupVM);
                    if (result.HasValue && result.Value)
                    {
                        // A GL line stores "/" plus the account code, so an account code of 4000
                        // becomes "/4000". The description comes from the account name and the
                        // line type becomes GLCode.
                        SelectedTransactionLine.ProductCode = "/" + GLLookupVM.EntityLookup.GetEntityCode();
                        GLLookupVM.Entity = GLLookupVM.EntityLookup.GetEntity(true, string.Empty);
                        // The "as" cast gives null if the entity is not a DOFinAccountGL, and
                        // reading Name then throws into the catch block.
                        SelectedTransactionLine.ProductDescription = (GLLookupVM.Entity as DOFinAccountGL).Name;
                        SelectedTransactionLine.TransactionLineType = ProductTransactionLineType.GLCode;
                    }
                }
                else
                {
                    _messageBoxService.ShowWarning("F8 GL ID Lookup is only active on a blank line.");
                }
            }
            catch (Exception ex)
            {
                ExceptionHelper.CheckExceptionType(ex, typeof(GlobalException));
                _messageBoxService.ShowError(ex.Message);
                CurrentClientHelper.ClientAudit.LogException(ex, EventCategory.Client);
            }
        }

        #endregion GLLookupCommand

        #region InsertNoteCommand

        private bool CanExecuteInsertNoteCommand
        {
            get
            {
                return !(CurrentViewMode == ViewMode.View);
            }
        }

        public SimpleCommand<Object, Object> InsertNoteCommand
        {
            get;
            private set;
        }

        private void ExecuteInsertNoteCommand()
        {
            try
            {
                // Assigning null makes the lazy getter build a new EnterDescriptionViewModel, so
                // the dialog opens empty rather than showing the last note.
                TransactionLineNoteVM = null;
                TransactionLineNoteVM.CurrentViewMode = ViewMode.Edit;
                TransactionLineNoteVM.DisplayName = "Enter Note";
                Boolean? result = _uiVisualizerService.ShowDialog("Common.GenericWindow", (GenericViewModelBase)TransactionLineNoteVM);
                if (result.HasValue && result.Value)
                {
                    // The note text goes into both the description and Notes. The line gets code
                    // "/N", quantity 0 and type Note. Unlike the standard-note and subtotal
                    // commands, no new blank line is added here.
                    SelectedTransactionLine.ProductDescription = TransactionLineNoteVM.Description.DataValue;
                    SelectedTransactionLine.Notes = TransactionLineNoteVM.Description.DataValue;
                    SelectedTransactionLine.ProductCode = "/N";
                    SelectedTransactionLine.Quantity = 0;
                    SelectedTransactionLine.TransactionLineType = ProductTransactionLineType.Note;
                }
            }
            catch (Exception ex)
            {
                ExceptionHelper.CheckExceptionType(ex, typeof(GlobalException));
                _messageBoxService.ShowError(ex.Message);
                CurrentClientHelper.ClientAudit.LogException(ex, EventCategory.Client);
            }
        }

        #endregion InsertNoteCommand

        #region ShowAllSavedTransactionsCommand

        private bool CanExecuteShowAllSavedTransactionsCommand
        {
            get
            {
                return !(CurrentViewMode == ViewMode.View);
            }
        }

        public SimpleCommand<Object, Object> ShowAllSavedTransactionsCommand
        {
            get;
            private set;
        }

        private void ExecuteShowAllSavedTransactionsCommand()
        {
            try
            {
                // A new manage view model is built for each call, and the dialog result is not
                // used.
                ManageLocationTransactionsVM = new ManageManualSaleTransactionsViewModel(true, false);
                _uiVisualizerService.ShowDialog("Common.GenericWindow", (GenericViewModelBase)ManageLocationTransactionsVM);
            }
            catch (Exception ex)
            {
                ExceptionHelper.CheckExceptionType(ex, typeof(GlobalException));
                _messageBoxService.ShowError(ex.Message);
                CurrentClientHelper.ClientAudit.LogException(ex, EventCategory.Client);
            }
        }

        #endregion ShowAllSavedTransactionsCommand

        #region SerialCommand

        private bool CanExecuteSerialNumberCommand
        {
            get
            {
                return !(CurrentViewMode == ViewMode.View);
            }
        }

        public SimpleCommand<Object, Object> SerialNumberCommand
        {
            get;
            private set;
        }

        private void ExecuteSerialNumberCommand()
        {
            try
            {
                // Kitset products collect serials across their whole component tree. Other
                // products use the single-product serial editor below.
                if (SelectedTransactionLine.ProductObject.IsKitset)
                {
                    KitsetSerialNumbersVM = new KitsetSerialNumbersViewModel();
                    KitsetSerialNumbersVM.SelectedTransactionLine = SelectedTransactionLine;
                    // Both location properties on the kitset view model get separate deep clones
                    // of the From location, so edits in the dialog do not reach this view model's
                    // location object.
                    KitsetSerialNumbersVM.SelectedFromLocation = SelectedFromLocation.DeepClone();
                    KitsetSerialNumbersVM.SelectedToLocation = SelectedFromLocation.DeepClone();

                    List<IDOProductComponent> prodComponents = new List<IDOProductComponent>();

                    // If the kitset itself tracks sold serials, a component pointing at the
                    // product itself, carrying the line quantity, is added first so its own
                    // serials are collected with the children's.
                    if (SelectedTransactionLine.ProductObject.TrackSoldSerialNumbers)
                    {
                        IDOProductComponent compNew = CurrentClientHelper.ClientProducts.CreateProductComponent(
                                SelectedTransactionLine.ProductIDReference, SelectedTransactionLine.ProductIDReference);
                        compNew.Quantity = Convert.ToDecimal(SelectedTransactionLine.Quantity);
                        compNew.ComponentObject = SelectedTransactionLine.ProductObject;
                        compNew.ProductObject = SelectedTransactionLine.ProductObject;

                        prodComponents.Add(compNew);
                    }

                    // Then every nested component, using this line's custom components where they
                    // exist.
                    List<IDOProductComponent> childComps = GetComponentsRecursive(SelectedTransactionLine.ProductIDReference, SelectedTransactionLine.ProductTransactionLineID);

                    prodComponents.AddRange(childComps);
                    // The filter runs before the merge, so merged quantities only count
                    // serial-tracked components. Example: X qty 2 and X qty 3 under different
                    // sub-assemblies become one X qty 5.
                    prodComponents = RemoveNonSerialNumberComponents(prodComponents);
                    prodComponents = MergeSameProductComponents(prodComponents);

                    KitsetSerialNumbersVM.ProductComponents = new ObservableCollection<IDOProductComponent>(prodComponents);

                    Boolean? result = _uiVisualizerService.ShowDialog("Common.GenericWindow", (GenericViewModelBase)KitsetSerialNumbersVM);
                    if (result.HasValue && result.Value)
                    {
                    }
                }
                else
                {
                    // Non-kitset path. Serials already on the line are preloaded as selections,
                    // and in-stock serials are never shown read-only.
                    AddEditSerialNumbersVM = new AddEditSerialNumbersViewModel();

                    AddEditSerialNumbersVM.IsReadOnlyInStock = false;

                    if (SelectedTransactionLine.StockSerials != null)
                    {
                        AddEditSerialNumbersVM.SelectedSerialNumbers = new ObservableCollection<DOProductStockSerial>(SelectedTransactionLine.StockSerials);
                    }

                    // Stock serials come from the From location for this product.
                    // RefreshInStockSerialNumbers is called after the originals are set so the
                    // available list reflects them.
                    AddEditSerialNumbersVM.OriginalInStockSerialNumbers = CurrentClientHelper.ClientProducts.GetProductStockSerialByLocationAndProductID(SelectedFromLocation.ProductLocationID, SelectedTransactionLine.ProductIDReference);
                    AddEditSerialNumbersVM.RefreshInStockSerialNumbers();

                    Boolean? result = _uiVisualizerService.ShowDialog("Common.GenericWindow", AddEditSerialNumbersVM);
                    if (result.HasValue && result.Value)
                    {
                        // On OK, the chosen serials replace the line's list.
                        SelectedTransactionLine.StockSerials = AddEditSerialNumbersVM.SelectedSerialNumbers.ToList();
                    }
                }
            }
            catch (Exception ex)
            {
                ExceptionHelper.CheckExceptionType(ex, typeof(GlobalException));
                _messageBoxService.ShowError(ex.Message);
                CurrentClientHelper.ClientAudit.LogException(ex, EventCategory.Client);
            }
        }

        #endregion SerialCommand

        #region FunctionKeysCommand

        private bool CanExecuteFunctionKeysCommand
        {
            get
            {
                return true; //Return true as we need to find F-Keys.
            }
        }

        public SimpleCommand<Object, Object> FunctionKeysCommand
        {
            get;
            private set;
        }

        private void ExecuteFunctionKeysCommand()
        {
            try
            {
                // A new view model is shown for each call and the dialog result is ignored.
                CustomerInvoiceFunctionKeysViewModel vm = new CustomerInvoiceFunctionKeysViewModel();
                _uiVisualizerService.ShowDialog("Common.GenericWindow", vm);
            }
            catch (Exception ex)
            {
                ExceptionHelper.CheckExceptionType(ex, typeof(GlobalException));
                _messageBoxService.ShowError(ex.Message);
                CurrentClientHelper.ClientAudit.LogException(ex, EventCategory.Client);
            }
        }

        #endregion FunctionKeysCommand

        #region StandardNoteLookupCommand

        private bool CanExecuteStandardNoteLookupCommand
        {
            get
            {
                return !(CurrentViewMode == ViewMode.View);
            }
        }

        public SimpleCommand<Object, Object> StandardNoteLookupCommand
        {
            get;
            private set;
        }

        private void ExecuteStandardNoteLookupCommand()
        {
            try
            {
                String code = SelectedTransactionLine.ProductCode;

                // A new selector is created for each call, scoped to the product transaction line
                // entity.
                StandardNotesSoloVM = new StandardNotesSoloSelectionViewModel(MellelixEntity.ProductTransactionLine);
                Boolean? result = _uiVisualizerService.ShowDialog("Common.GenericWindow", StandardNotesSoloVM);
                if (result.HasValue && result.Value)
                {
                    // Turns the current line into a note from the chosen standard note's Data,
                    // with quantity and rate zeroed, then appends a blank line for the next entry.
                    SelectedTransactionLine.ProductCode = "/N";
                    SelectedTransactionLine.ProductDescription = StandardNotesSoloVM.StandardNoteVM.SelectedStandardNote.Data;
                    SelectedTransactionLine.Quantity = 0;
                    SelectedTransactionLine.Rate = 0;
                    SelectedTransactionLine.TransactionLineType = ProductTransactionLineType.Note;
                    AddNewTransactionLine();
                }
            }
            catch (Exception ex)
            {
                ExceptionHelper.CheckExceptionType(ex, typeof(GlobalException));
                _messageBoxService.ShowError(ex.Message);
                CurrentClientHelper.ClientAudit.LogException(ex, EventCategory.Client);
            }
        }

        #endregion StandardNoteLookupCommand

        #region ProductCodeLookupCommand

        private bool CanExecuteProductCodeLookupCommand
        {
            get
            {
                return !(CurrentViewMode == ViewMode.View);
            }
        }

        public SimpleCommand<Object, Object> ProductCodeLookupCommand
        {
            get;
            private set;
        }

        private void ExecuteProductCodeLookupCommand(object args)
        {
            try
            {
                // Assigning null makes the lazy getter build a fresh product lookup, which sets
                // the Product type and AutoClose and runs LookupEntityCommand before the code
                // below uses it.
                ProductLookupVM = null;

                string code = SelectedTransactionLine.ProductCode;
                // Only the exact string "Button" opens the dialog seeded with the typed code. Any
                // other argument, including true from MiscCommand or null, takes the direct path
                // below.
                if (args != null && args.ToString().Equals("Button"))
                {
                    ProductLookupVM.EntityLookup.SearchString(code);
                    Boolean? result = _uiVisualizerService.ShowDialog("Common.EntityLookupSearchView", (GenericFieldLookupViewModel)ProductLookupVM);
                    if (result.HasValue && result.Value)
                    {
                        ProductLookupVM.Entity = ProductLookupVM.EntityLookup.GetEntity(false, string.Empty);
                        SetChosenProduct((DOProduct)ProductLookupVM.Entity);
                    }
                }
                else
                {
                    // Sets the typed code as the returned code. If Entity is still null
                    // afterwards, the line is left unchanged.
                    ProductLookupVM.ReturnedEntityCode = code;
                    if (ProductLookupVM.Entity != null)
                    {
                        SetChosenProduct((DOProduct)ProductLookupVM.Entity);
                        // Overwrites the typed text with the product's own code after the product
                        // is applied.
                        SelectedTransactionLine.ProductCode = ((DOProduct)ProductLookupVM.Entity).ProductCode;
                    }
                }
            }
            catch (Exception ex)
            {
                ExceptionHelper.CheckExceptionType(ex, typeof(GlobalException));
                _messageBoxService.ShowError(ex.Message);
                CurrentClientHelper.ClientAudit.LogException(ex, EventCategory.Client);
            }
        }

        #endregion ProductCodeLookupCommand

        #region InsertSubtotalCommand

        private bool CanExecuteInsertSubtotalCommand
        {
            get
            {
                return !(CurrentViewMode == ViewMode.View);
            }
        }

        public SimpleCommand<Object, Object> InsertSubtotalCommand
        {
            get;
            private set;
        }

        private void ExecuteInsertSubtotalCommand()
        {
            try
            {
                // Subtotal marker line: fixed description, code "/S", type Subtotal and quantity
                // 0, followed by a fresh blank line.
                SelectedTransactionLine.ProductDescription = "** Insert Subtotal **";
                SelectedTransactionLine.ProductCode = "/S";
                SelectedTransactionLine.TransactionLineType = ProductTransactionLineType.Subtotal;
                SelectedTransactionLine.Quantity = 0;
                AddNewTransactionLine();
            }
            catch (Exception ex)
            {
                ExceptionHelper.CheckExceptionType(ex, typeof(GlobalException));
                _messageBoxService.ShowError(ex.Message);
                CurrentClientHelper.ClientAudit.LogException(ex, EventCategory.Client);
            }
        }

        #endregion InsertSubtotalCommand

        #region TotalWeightCubicCommand

        private bool CanExecuteTotalWeightCubicCommand
        {
            get
            {
                return !(CurrentViewMode == ViewMode.View);
            }
        }

        public SimpleCommand<Object, Object> TotalWeightCubicCommand
        {
            get;
            private set;
        }

        private void ExecuteTotalWeightCubicCommand()
        {
            try
            {
                CustomerInvoiceTotalWeightCubicViewModel vm = new CustomerInvoiceTotalWeightCubicViewModel();

                double weight = 0;
                double volume = 0;
                // Only Product lines whose product uses dimensions are counted, so notes,
                // subtotals, GL and trade-in lines add nothing. Example: quantity 3 of a product
                // weighing 2.5 adds 7.5 to the weight.
                foreach (DOProductTransactionLine tranLine in TransactionLines)
                {
                    if (tranLine.TransactionLineType == ProductTransactionLineType.Product && tranLine.ProductObject.UseDimensions)
                    {
                        weight += tranLine.Quantity * tranLine.ProductObject.Weight;
                        volume += tranLine.Quantity * tranLine.ProductObject.Volume;
                    }
                }
                vm.NumericalTotalWeight = weight;
                vm.NumericalTotalCubicSize = volume;

                _uiVisualizerService.ShowDialog("Common.GenericWindow", vm);
            }
            catch (Exception ex)
            {
                ExceptionHelper.CheckExceptionType(ex, typeof(GlobalException));
                _messageBoxService.ShowError(ex.Message);
                CurrentClientHelper.ClientAudit.LogException(ex, EventCategory.Client);
            }
        }

        #endregion TotalWeightCubicCommand

        #region SetDiscountCommand

        private bool CanExecuteSetDiscountCommand
        {
            get
            {
                return !(CurrentViewMode == ViewMode.View);
            }
        }

        public SimpleCommand<Object, Object> SetDiscountCommand
        {
            get;
            private set;
        }

        private void ExecuteSetDiscountCommand()
        {
            try
            {
                // Silently does nothing when there is no line, no product, or the product does not
                // allow discounts.
                if (SelectedTransactionLine != null && SelectedTransactionLine.ProductObject != null && SelectedTransactionLine.ProductObject.AllowDiscounts)
                {
                    ProductLineSetDiscountViewModel vm = new ProductLineSetDiscountViewModel();
                    // Gross is rate × quantity, and the current percentage is turned into dollars
                    // for the dialog. Example: rate 50, quantity 4 gives gross 200; 10% gives 20
                    // dollars.
                    vm.GrossValue = SelectedTransactionLine.Rate * SelectedTransactionLine.Quantity;
                    vm.Dollars = SelectedTransactionLine.DiscountPercentage == 0 ? 0 : (vm.GrossValue / 100) * SelectedTransactionLine.DiscountPercentage;

                    Boolean? result = _uiVisualizerService.ShowDialog("Common.GenericWindow", vm);
                    if (result.HasValue && result.Value)
                    {
                        // The entered dollars go back to a percentage rounded to four places: 15
                        // dollars on 200 gross gives 7.5. A gross of zero or less stores 0 so
                        // there is no division by zero.
                        SelectedTransactionLine.DiscountPercentage = vm.GrossValue > 0 ? Math.Round((vm.Dollars / vm.GrossValue) * 100, 4) : 0;
                    }
                }
            }
            catch (Exception ex)
            {
                ExceptionHelper.CheckExceptionType(ex, typeof(GlobalException));
                _messageBoxService.ShowError(ex.Message);
                CurrentClientHelper.ClientAudit.LogException(ex, EventCategory.Client);
            }
        }

        #endregion SetDiscountCommand

        #region GoToBankWebsiteCommand

        private bool CanExecuteGoToBankWebsiteCommand
        {
            get
            {
                return true;
            }
        }

        public SimpleCommand<Object, Object> GoToBankWebsiteCommand
        {
            get;
            private set;
        }

        private void ExecuteGoToBankWebsiteCommand()
        {
            try
            {
                // SelectedBankWebsite is looked up fresh on each read. Process.Start hands the
                // string to the shell, which opens it with the associated program.
                if (!string.IsNullOrWhiteSpace(SelectedBankWebsite))
                {
                    Process.Start(SelectedBankWebsite);
                }
            }
            catch (Exception ex)
            {
                ExceptionHelper.CheckExceptionType(ex, typeof(GlobalException));
                _messageBoxService.ShowError(ex.Message);
                CurrentClientHelper.ClientAudit.LogException(ex, EventCategory.Client);
            }
        }

        #endregion GoToBankWebsiteCommand

        #region MoveUpCommand

        private bool CanExecuteMoveUpCommand
        {
            get
            {
                return !(CurrentViewMode == ViewMode.View);
            }
        }

        public SimpleCommand<Object, Object> MoveUpCommand
        {
            get;
            private set;
        }

        private void ExecuteMoveUpCommand()
        {
            try
            {
                if (SelectedTransactionLine != null)
                {
                    // Gives the line a sequence halfway between the two lines above it, then moves
                    // it up one row. Example: sequences 1, 2, 3 with the third selected gives (2 +
                    // 1) / 2 = 1.5. For the second row the missing line above counts as 0, so 1
                    // gives 0.5. The first row is left as is.
                    int currIndex = TransactionLines.IndexOf(SelectedTransactionLine);
                    if (currIndex > 0)
                    {
                        double prevSeq = TransactionLines[currIndex - 1].Sequence;
                        double prevPrevSeq = Convert.ToDouble("0.0");
                        if (currIndex > 1)
                        {
                            prevPrevSeq = TransactionLines[currIndex - 2].Sequence;
                        }
                        SelectedTransactionLine.Sequence = (prevSeq + prevPrevSeq) / 2;
                        TransactionLines.Move(currIndex, currIndex - 1);
                    }
                }
            }
            catch (Exception ex)
            {
                ExceptionHelper.CheckExceptionType(ex, typeof(GlobalException));
                _messageBoxService.ShowError(ex.Message);
                CurrentClientHelper.ClientAudit.LogException(ex, EventCategory.Client);
            }
        }

        #endregion MoveUpCommand

        #region MoveDownCommand

        private bool CanExecuteMoveDownCommand
        {
            get
            {
                return !(CurrentViewMode == ViewMode.View);
            }
        }

        public SimpleCommand<Object, Object> MoveDownCommand
        {
            get;
            private set;
        }

        private void ExecuteMoveDownCommand(object args)
        {
            try
            {
                if (SelectedTransactionLine != null)
                {
                    // On an empty list LastOrDefault is null and IndexOf returns -1, so the check
                    // below fails and nothing moves.
                    int lastIndex = TransactionLines.IndexOf(TransactionLines.LastOrDefault());
                    int currIndex = TransactionLines.IndexOf(SelectedTransactionLine);
                    if (lastIndex > currIndex)
                    {
                        // The new sequence sits halfway between the next two lines. Example: 1, 2,
                        // 3 with the first selected gives (2 + 3) / 2 = 2.5. For the
                        // second-to-last row, which has no line two below, next + 1 is used, so a
                        // next sequence of 3 gives 3.5.
                        double nextSeq = TransactionLines[currIndex + 1].Sequence;
                        double nextNextSeq = nextSeq + 1;
                        if (currIndex < lastIndex - 1)
                        {
                            nextNextSeq = TransactionLines[currIndex + 2].Sequence;
                            // A zero sequence two rows down, such as on a freshly added line, is
                            // treated as next + 1 so the midpoint still lands past the next line.
                            if (nextNextSeq == 0)
                            {
                                nextNextSeq = nextSeq + 1;
                            }
                        }
                        SelectedTransactionLine.Sequence = (nextSeq + nextNextSeq) / 2;
                        TransactionLines.Move(currIndex, currIndex + 1);
                    }
                }
            }
            catch (Exception ex)
            {
                ExceptionHelper.CheckExceptionType(ex, typeof(GlobalException));
                _messageBoxService.ShowError(ex.Message);
                CurrentClientHelper.ClientAudit.LogException(ex, EventCategory.Client);
            }
        }

        #endregion MoveDownCommand

        #region MiscCommand

        private bool CanExecuteMiscCommand
        {
            get
            {
                return !(CurrentViewMode == ViewMode.View);
            }
        }

        public SimpleCommand<Object, Object> MiscCommand
        {
            get;
            private set;
        }

        private void ExecuteMiscCommand()
        {
            try
            {
                // Fills in the "MISC" code and resolves it directly. true is not "Button", so no
                // dialog opens.
                SelectedTransactionLine.ProductCode = "MISC";
                ProductCodeLookupCommand.Execute(true);
            }
            catch (Exception ex)
            {
                ExceptionHelper.CheckExceptionType(ex, typeof(GlobalException));
                _messageBoxService.ShowError(ex.Message);
                CurrentClientHelper.ClientAudit.LogException(ex, EventCategory.Client);
            }
        }

        #endregion MiscCommand

        #region QuantityBuildupCommand

        private bool CanExecuteQuantityBuildupCommand
        {
            get
            {
                return !(CurrentViewMode == ViewMode.View);
            }
        }

        public SimpleCommand<Object, Object> QuantityBuildupCommand
        {
            get;
            private set;
        }

        private void ExecuteQuantityBuildupCommand()
        {
            try
            {
                CustomerInvoiceQuantityBuildupViewModel vm = new CustomerInvoiceQuantityBuildupViewModel();

                // Only a line already marked as a buildup preloads rows. A saved line (ID above 0)
                // whose rows are not yet loaded fetches them first.
                if (SelectedTransactionLine.IsQuantityBuildup)
                {
                    if (SelectedTransactionLine.ProductTransactionLineID > 0 && SelectedTransactionLine.QuantityBuildups == null)
                    {
                        SelectedTransactionLine.QuantityBuildups = CurrentClientHelper.ClientProducts.GetQuantityBuildups(SelectedTransactionLine.ProductTransactionLineID);
                    }
                    if (SelectedTransactionLine.QuantityBuildups != null && SelectedTransactionLine.QuantityBuildups.Count > 0)
                    {
                        vm.QuantityBuildups = new ObservableCollection<DOProductQuantityBuildup>(SelectedTransactionLine.QuantityBuildups);
                    }
                }

                Boolean? result = _uiVisualizerService.ShowDialog("Common.GenericWindow", vm);
                if (result.HasValue && result.Value)
                {
                    // On OK, the rows are stored, quantity becomes their total and the line is
                    // flagged as a quantity buildup, even if the dialog started empty.
                    SelectedTransactionLine.QuantityBuildups = vm.QuantityBuildups.ToList();
                    SelectedTransactionLine.Quantity = Convert.ToDouble(vm.QuantityTotal);
                    SelectedTransactionLine.IsQuantityBuildup = true;
                }
            }
            catch (Exception ex)
            {
                ExceptionHelper.CheckExceptionType(ex, typeof(GlobalException));
                _messageBoxService.ShowError(ex.Message);
                CurrentClientHelper.ClientAudit.LogException(ex, EventCategory.Client);
            }
        }

        #endregion QuantityBuildupCommand

        #region BuildupCommand

        private bool CanExecuteBuildupCommand
        {
            get
            {
                return !(CurrentViewMode == ViewMode.View);
            }
        }

        public SimpleCommand<Object, Object> BuildupCommand
        {
            get;
            private set;
        }

        private void ExecuteBuildupCommand()
        {
            try
            {
                // The system buildup product is applied to the line first. That can prompt for
                // cost and recalculate totals before the component editor opens.
                DOProduct product = CurrentClientHelper.ClientProducts.GetSystemBuildupProduct();
                SetChosenProduct(product);

                ManageProductComponentViewModel vm = new ManageProductComponentViewModel();
                vm.HierarchyDisplayHeader = "Buildup Hierarchy";
                vm.ComponentsDisplayHeader = "Buildup Components";
                // Line ID and any custom buildups already on the line are handed to the editor,
                // then RefreshComponents and RefreshHierarchy load its lists.
                vm.CurrentTransactionLineID = SelectedTransactionLine.ProductTransactionLineID;
                vm.CurrentProductID = product.ProductID;
                vm.CustomComponents = SelectedTransactionLine.CustomBuildups;
                vm.RefreshComponents();
                vm.RefreshHierarchy();

                Boolean? result = _uiVisualizerService.ShowDialog("Common.GenericWindow", vm);
                if (result.HasValue && result.Value)
                {
                    // For a saved line the changed components are saved right away. For an unsaved
                    // line (ID 0) they only go back onto the line.
                    if (vm.CurrentTransactionLineID > 0)
                    {
                        vm.SaveAndUpdateChangedCustomComponents();
                    }

                    SelectedTransactionLine.CustomBuildups = vm.CustomComponents;
                }
            }
            catch (Exception ex)
            {
                ExceptionHelper.CheckExceptionType(ex, typeof(GlobalException));
                _messageBoxService.ShowError(ex.Message);
                CurrentClientHelper.ClientAudit.LogException(ex, EventCategory.Client);
            }
        }

        #endregion BuildupCommand

        #region GridCellEditEndedCommand

        private bool CanExecuteGridCellEditEndedCommand
        {
            get
            {
                return !(CurrentViewMode == ViewMode.View);
            }
        }

        public SimpleCommand<Object, Object> GridCellEditEndedCommand
        {
            get;
            private set;
        }

        private void ExecuteGridCellEditEndedCommand(object args)
        {
            try
            {
                // The command parameter names the edited column. Columns other than Quantity,
                // Discount and Rate do nothing.
                EventToCommandArgs evArgs = args as EventToCommandArgs;
                if (evArgs != null && evArgs.CommandParameter != null)
                {
                    if (evArgs.CommandParameter.Equals("Quantity"))
                    {
                        // The backorder split runs before Recalculate so the line total uses the
                        // reduced quantity.
                        CheckBackorderQuantity();
                        SelectedTransactionLine.Recalculate();
                        CalculateTaxTotals();
                    }
                    else if (evArgs.CommandParameter.Equals("Discount"))
                    {
                        SelectedTransactionLine.Recalculate();
                        CalculateTaxTotals();
                    }
                    else if (evArgs.CommandParameter.Equals("Rate"))
                    {
                        SelectedTransactionLine.Recalculate();
                        CalculateTaxTotals();
                        // After totals are updated, a warning is shown if the rate is below the
                        // product's average purchase cost. Lines without a product skip the check.
                        if (SelectedTransactionLine.ProductObject != null && SelectedTransactionLine.Rate < (double)SelectedTransactionLine.ProductObject.AveragePurchaseCost)
                        {
                            _messageBoxService.ShowWarning("You are selling below your average cost");
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                ExceptionHelper.CheckExceptionType(ex, typeof(GlobalException));
                _messageBoxService.ShowError(ex.Message);
                CurrentClientHelper.ClientAudit.LogException(ex, EventCategory.Client);
            }
        }

        #endregion GridCellEditEndedCommand

        #region RowEditEndedCommand

        private bool CanExecuteRowEditEndedCommand
        {
            get
            {
                return !(CurrentViewMode == ViewMode.View);
            }
        }

        public SimpleCommand<Object, Object> RowEditEndedCommand
        {
            get;
            private set;
        }

        private void ExecuteRowEditEndedCommand()
        {
            try
            {
                // Adds a blank row once the last row has been given a code.
                CheckIfLastLine();
            }
            catch (Exception ex)
            {
                ExceptionHelper.CheckExceptionType(ex, typeof(GlobalException));
                _messageBoxService.ShowError(ex.Message);
                CurrentClientHelper.ClientAudit.LogException(ex, EventCategory.Client);
            }
        }

        #endregion RowEditEndedCommand

        #region TradeInCommand

        private bool CanExecuteTradeInCommand
        {
            get
            {
                return !(CurrentViewMode == ViewMode.View);
            }
        }

        public SimpleCommand<Object, Object> TradeInCommand
        {
            get;
            private set;
        }

        private void ExecuteTradeInCommand()
        {
            try
            {
                CustomerInvoiceTradeInViewModel vm = new CustomerInvoiceTradeInViewModel();
                vm.CurrentProductTransactionLine = SelectedTransactionLine;

                // Example: a stored 100 with a default rate of 15 becomes 115.00 for the dialog. A
                // stored 0 is left alone.
                Decimal tradeInValue = vm.CurrentProductTransactionLine.TradeInValueIncludingTax;
                if (vm.CurrentProductTransactionLine != null)
                {
                    // TradeInValueIncludingTax is returning an exclusive price so we need to calculate the inclusive price.
                    if (tradeInValue != 0)
                    {
                        vm.CurrentProductTransactionLine.TradeInValueIncludingTax = Math.Round(tradeInValue + (Convert.ToDecimal(tradeInValue / 100) * Convert.ToDecimal(DefaultTaxRate.Rate)), 2);
                    }
                }

                Boolean? result = _uiVisualizerService.ShowDialog("Common.GenericWindow", vm);
                if (result.HasValue && result.Value)
                {
                    // On OK, the line becomes a trade-in: code "/T", quantity -1 so it reduces the
                    // total, and the default tax rate.
                    SelectedTransactionLine.ProductCode = "/T";
                    SelectedTransactionLine.ProductDescription = SelectedTransactionLine.TradeInDescription;
                    SelectedTransactionLine.Quantity = -1;
                    SelectedTransactionLine.TaxRateObject = DefaultTaxRate;

                    tradeInValue = vm.CurrentProductTransactionLine.TradeInValueIncludingTax;
                    // The entered inclusive value is turned back into an exclusive rate: 115 /
                    // ((15 + 100) / 100) = 100.00, rounded to two places.
                    SelectedTransactionLine.Rate = Math.Round((double)(tradeInValue / ((Convert.ToDecimal(DefaultTaxRate.Rate + 100) / 100))), 2);
                    // The exclusive rate is written back, and the gross-up step above expects
                    // exactly that value the next time the dialog opens.
                    vm.CurrentProductTransactionLine.TradeInValueIncludingTax = (decimal)(double)SelectedTransactionLine.Rate;


                    // Type is set to TradeIn, then the line and totals are recalculated and a
                    // blank row is appended.
                    SelectedTransactionLine.TransactionLineType = ProductTransactionLineType.TradeIn;
                    SelectedTransactionLine.Recalculate();
                    CalculateTaxTotals();
                    AddNewTransactionLine();
                }
            }
            catch (Exception ex)
            {
                ExceptionHelper.CheckExceptionType(ex, typeof(GlobalException));
                _messageBoxService.ShowError(ex.Message);
                CurrentClientHelper.ClientAudit.LogException(ex, EventCategory.Client);
            }
        }

        #endregion TradeInCommand

        #region RecostCommand

        private bool CanExecuteRecostCommand
        {
            get
            {
                return !(CurrentViewMode == ViewMode.View);
            }
        }

        public SimpleCommand<Object, Object> RecostCommand
        {
            get;
            private set;
        }

        private void ExecuteRecostCommand()
        {
            try
            {
                CustomerUpdateCostsViewModel vm = new CustomerUpdateCostsViewModel();
                Boolean? result = _uiVisualizerService.ShowDialog("Common.GenericWindow", vm);
                if (result.HasValue && result.Value)
                {
                    // Each line is handled in one of two modes, and every line is recalculated at
                    // the end of its pass, with one totals pass after the loop.
                    foreach (DOProductTransactionLine tranLine in TransactionLines)
                    {
                        // Markup mode: rate = cost × (100 + markup) / 100. Cost 80 with markup 25
                        // gives 100. Lines with zero cost keep their rate, and this mode does not
                        // reload products or change costs.
                        if (vm.ApplyMarkup)
                        {
                            if (tranLine.Cost != 0)
                            {
                                tranLine.Rate = Convert.ToDouble(((100 + vm.Markup) / 100) * Convert.ToDecimal(tranLine.Cost));
                            }
                        }
                        else if (tranLine.ProductIDReference != 0)
                        {
                            // Otherwise only lines with a product reference are reloaded in full
                            // from the server. Lines without one (notes, GL) are only
                            // recalculated.
                            tranLine.ProductObject = CurrentClientHelper.ClientProducts.GetProductByProductIDFull(tranLine.ProductIDReference);
                            if (vm.UpdateSellPrices && tranLine.ProductIDReference != 0)
                            {
                                if (vm.KeepMargin)
                                {
                                    // The old markup is taken from the current rate and cost
                                    // before the cost is replaced further down. That order is what
                                    // keeps the markup while the rate follows the new landed cost.
                                    // A landed cost of 0 leaves the rate unchanged.
                                    var oldMarkup = Math.Round((decimal)CurrentClientHelper.ClientProducts.CalculateMarkupPercentage(tranLine.Rate, tranLine.Cost), 2);
                                    if (tranLine.ProductObject.LatestLandedCost != 0)
                                    {
                                        tranLine.Rate = (double)CurrentClientHelper.ClientProducts.CalculateSellingPriceExclusiveFromMarkup(oldMarkup, tranLine.ProductObject.LatestLandedCost);
                                        tranLine.Recalculate();
                                    }
                                }
                                else
                                {
                                    // Without KeepMargin, the rate comes from the first pricing
                                    // level, and the levels are loaded first if missing or empty.
                                    if (tranLine.ProductObject.PricingLevels == null || tranLine.ProductObject.PricingLevels.Count <= 0)
                                    {
                                        tranLine.ProductObject.PricingLevels = CurrentClientHelper.ClientProducts.GetProductPricingLevelsByProductID(tranLine.ProductIDReference);
                                    }
                                    if (tranLine.ProductObject.PricingLevels != null && tranLine.ProductObject.PricingLevels.Count >= 1)
                                    {
                                        tranLine.Rate = Convert.ToDouble(tranLine.ProductObject.PricingLevels.FirstOrDefault().PriceExclusive);
                                    }
                                }
                            }
                            // The cost is moved to the latest landed cost for every product line,
                            // whether or not sell prices were updated.
                            tranLine.Cost = (double)tranLine.ProductObject.LatestLandedCost;
                        }
                        tranLine.Recalculate();
                    }

                    CalculateTaxTotals();
                }
            }
            catch (Exception ex)
            {
                ExceptionHelper.CheckExceptionType(ex, typeof(GlobalException));
                _messageBoxService.ShowError(ex.Message);
                CurrentClientHelper.ClientAudit.LogException(ex, EventCategory.Client);
            }
        }

        #endregion RecostCommand

        #region AdjustCostCommand

        private bool CanExecuteAdjustCostCommand
        {
            get
            {
                return !(CurrentViewMode == ViewMode.View);
            }
        }

        public SimpleCommand<Object, Object> AdjustCostCommand
        {
            get;
            private set;
        }

        private void ExecuteAdjustCostCommand()
        {
            try
            {
                AdjustCost();
            }
            catch (Exception ex)
            {
                ExceptionHelper.CheckExceptionType(ex, typeof(GlobalException));
                _messageBoxService.ShowError(ex.Message);
                CurrentClientHelper.ClientAudit.LogException(ex, EventCategory.Client);
            }
        }

        #endregion AdjustCostCommand

        #region PriceLookupCommand

        private bool CanExecutePriceLookupCommand
        {
            get
            {
                // Also needs a product on the line, because its pricing levels are read.
                return CurrentViewMode != ViewMode.View
                    && SelectedTransactionLine != null
                    && SelectedTransactionLine.ProductObject != null;
            }
        }

        public SimpleCommand<Object, Object> PriceLookupCommand
        {
            get;
            private set;
        }

        private void ExecutePriceLookupCommand()
        {
            try
            {
                ProductPricesLookupViewModel vm = new ProductPricesLookupViewModel();
                // Levels are loaded only when null. An empty list is kept as is, unlike in
                // SetChosenProduct.
                if (SelectedTransactionLine.ProductObject.PricingLevels == null)
                {
                    SelectedTransactionLine.ProductObject.PricingLevels = CurrentClientHelper.ClientProducts.GetProductPricingLevelsByProductID(SelectedTransactionLine.ProductIDReference);
                }
                // Null levels become an empty list so the collection can still be built.
                vm.Prices = new ObservableCollection<DOProductPricingLevel>(SelectedTransactionLine.ProductObject.PricingLevels ?? Enumerable.Empty<DOProductPricingLevel>());
                vm.CurrentProduct = SelectedTransactionLine.ProductObject;
                // The current rate is offered as the "other" price.
                vm.OtherExclusive = (decimal)SelectedTransactionLine.Rate; ;

                Boolean? result = _uiVisualizerService.ShowDialog("Common.GenericWindow", vm);
                if (result.HasValue && result.Value)
                {
                    SelectedTransactionLine.Rate = (double)vm.GetSelectedRate();
                }
            }
            catch (Exception ex)
            {
                ExceptionHelper.CheckExceptionType(ex, typeof(GlobalException));
                _messageBoxService.ShowError(ex.Message);
                CurrentClientHelper.ClientAudit.LogException(ex, EventCategory.Client);
            }
        }

        #endregion PriceLookupCommand

        #region ProfitMarginCommand

        private bool CanExecuteProfitMarginCommand
        {
            get
            {
                return true;
            }
        }

        public SimpleCommand<Object, Object> ProfitMarginCommand
        {
            get;
            private set;
        }

        private void ExecuteProfitMarginCommand()
        {
            try
            {
                CustomerInvoiceQuoteProfitViewModel vm = new CustomerInvoiceQuoteProfitViewModel();
                // Only lines with a product reference count; each adds rate × quantity to sell and
                // cost × quantity to cost.
                foreach (DOProductTransactionLine tranLine in TransactionLines)
                {
                    if (tranLine.ProductIDReference != 0)
                    {
                        vm.TotalSellPrice += (decimal)(tranLine.Rate * tranLine.Quantity);
                        vm.TotalCostPrice += (decimal)(tranLine.Cost * tranLine.Quantity);
                    }
                }
                // Markup and margin come from the ClientProducts helpers and are rounded to two
                // places. This command works in View mode as well.
                vm.Markup = Math.Round((decimal)CurrentClientHelper.ClientProducts.CalculateMarkupPercentage((double)vm.TotalSellPrice, (double)vm.TotalCostPrice), 2);
                vm.Margin = Math.Round((decimal)CurrentClientHelper.ClientProducts.CalculateMarginPercentage((double)vm.TotalSellPrice, (double)vm.TotalCostPrice), 2);

                _uiVisualizerService.ShowDialog("Common.GenericWindow", vm);
            }
            catch (Exception ex)
            {
                ExceptionHelper.CheckExceptionType(ex, typeof(GlobalException));
                _messageBoxService.ShowError(ex.Message);
                CurrentClientHelper.ClientAudit.LogException(ex, EventCategory.Client);
            }
        }

        #endregion ProfitMarginCommand

        #endregion Commands

        #region Properties

        #region Notes

        public CombinedNotesViewModel PublicNotesVM
        {
            get
            {
                return _publicNotesViewModel;
            }
            set
            {
                if (_publicNotesViewModel == value)
                {
                    return;
                }

                _publicNotesViewModel = value;
                NotifyPropertyChanged(_publicNotesViewModelEventArgs);
            }
        }

        public static readonly PropertyChangedEventArgs _publicNotesViewModelEventArgs = ObservableHelper.CreateArgs<CustomerInvBaseViewModel>(x => x.PublicNotesVM);
        private CombinedNotesViewModel _publicNotesViewModel;

        /// <summary>
        /// The constructor creates the wrapper and the private setter keeps it fixed.
        /// ConvertViewModelToDataModel stores a blank DataValue as an empty string.
        /// </summary>
        public DataWrapper<String> PublicNotes
        {
            get
            {
                return _publicNotes;
            }
            private set
            {
                if (_publicNotes == value)
                {
                    return;
                }

                _publicNotes = value;
                NotifyPropertyChanged(_publicNotesChangeArgs);
            }
        }
        private static readonly PropertyChangedEventArgs _publicNotesChangeArgs = ObservableHelper.CreateArgs<CustomerInvBaseViewModel>(x => x.PublicNotes);
        private DataWrapper<String> _publicNotes;

        public DataWrapper<String> InternalNotes
        {
            get
            {
                return _internalNotes;
            }
            private set
            {
                if (_internalNotes == value)
                {
                    return;
                }

                _internalNotes = value;
                NotifyPropertyChanged(_internalNotesChangeArgs);
            }
        }
        private static readonly PropertyChangedEventArgs _internalNotesChangeArgs = ObservableHelper.CreateArgs<CustomerInvBaseViewModel>(x => x.InternalNotes);
        private DataWrapper<String> _internalNotes;

        public CombinedNotesViewModel InternalNotesVM
        {
            get
            {
                return _internalNotesViewModel;
            }
            set
            {
                if (_internalNotesViewModel == value)
                {
                    return;
                }

                _internalNotesViewModel = value;
                NotifyPropertyChanged(_internalNotesViewModelEventArgs);
            }
        }

        public static readonly PropertyChangedEventArgs _internalNotesViewModelEventArgs = ObservableHelper.CreateArgs<CustomerInvBaseViewModel>(x => x.InternalNotesVM);
        private CombinedNotesViewModel _internalNotesViewModel;

        /// <summary>
        /// Created on first read. Assigning null makes the next read create a new, empty instance.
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
                NotifyPropertyChanged(_transactionLineNoteVMEventArgs);
            }
        }

        public static readonly PropertyChangedEventArgs _transactionLineNoteVMEventArgs = InfObservableHelper.CreateArgs<CustomerInvBaseViewModel>(x => x.TransactionLineNoteVM);
        private EnterDescriptionViewModel _transactionLineNoteVM;

        public StandardNotesSoloSelectionViewModel StandardNotesSoloVM
        {
            get
            {
                return _standardNotesSoloVM;
            }
            set
            {
                if (_standardNotesSoloVM == value)
                {
                    return;
                }

                _standardNotesSoloVM = value;
                NotifyPropertyChanged(_standardNotesSoloVMEventArgs);
            }
        }

        public static readonly PropertyChangedEventArgs _standardNotesSoloVMEventArgs = InfObservableHelper.CreateArgs<CustomerInvBaseViewModel>(x => x.StandardNotesSoloVM);
        private StandardNotesSoloSelectionViewModel _standardNotesSoloVM;

        #endregion Notes

        /// <summary>
        /// The first read loads the locations and selects the first one as the From location.
        /// Assigning a new list through the setter, as RefreshLocations does, leaves the current
        /// From selection untouched.
        /// </summary>
        public ObservableCollection<DOProductLocation> Locations
        {
            get
            {
                if (_locations == null)
                {
                    _locations = new ObservableCollection<DOProductLocation>(CurrentClientHelper.ClientProducts.GetProductLocations(false));
                    SelectedFromLocation = _locations.FirstOrDefault();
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
        public static readonly PropertyChangedEventArgs _locationsEventArgs = ObservableHelper.CreateArgs<CustomerInvBaseViewModel>(x => x.Locations);
        private ObservableCollection<DOProductLocation> _locations;

        public DOProductLocation SelectedFromLocation
        {
            get
            {
                return _selectedFromLocation;
            }
            set
            {
                // No validation here. The SelectedToLocation setter compares against this value,
                // and serial lookup and saving read it.
                if (_selectedFromLocation == value)
                {
                    return;
                }

                _selectedFromLocation = value;

                NotifyPropertyChanged(_selectedFromLocationEventArgs);
            }
        }

        public static readonly PropertyChangedEventArgs _selectedFromLocationEventArgs = InfObservableHelper.CreateArgs<CustomerInvBaseViewModel>(x => x.SelectedFromLocation);
        private DOProductLocation _selectedFromLocation;

        public DOProductLocation SelectedToLocation
        {
            get
            {
                return _selectedToLocation;
            }
            set
            {
                if (_selectedToLocation == value)
                {
                    return;
                }
                // Choosing the same location as From shows a message and keeps the previous
                // destination.
                if (value.ProductLocationID == SelectedFromLocation.ProductLocationID)
                {
                    _messageBoxService.ShowInformation("Please select a different location to transfer to");
                    return;
                }
                _selectedToLocation = value;
                // An accepted destination locks the To picker, enables the lines grid, and copies
                // the location and its address into ToVM.
                ToLocationIsEnabled = false;
                TransactionLinesIsEnabled = true;

                ToVM.CurrentLocation = value;
                ToVM.ContactDetail = value.AddressDetail;

                NotifyPropertyChanged(_selectedToLocationEventArgs);
            }
        }

        public static readonly PropertyChangedEventArgs _selectedToLocationEventArgs = InfObservableHelper.CreateArgs<CustomerInvBaseViewModel>(x => x.SelectedToLocation);
        private DOProductLocation _selectedToLocation;

        /// <summary>
        /// Created on first read. SaveOptionalAddress saves its contact detail as the From address
        /// when any address field is filled.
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
                NotifyPropertyChanged(_fromVMEventArgs);
            }
        }

        public static readonly PropertyChangedEventArgs _fromVMEventArgs = InfObservableHelper.CreateArgs<CustomerInvBaseViewModel>(x => x.FromVM);
        private ProductLocationContactViewModel _fromVM;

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
                NotifyPropertyChanged(_toVMEventArgs);
            }
        }

        public static readonly PropertyChangedEventArgs _toVMEventArgs = InfObservableHelper.CreateArgs<CustomerInvBaseViewModel>(x => x.ToVM);
        private ProductLocationContactViewModel _toVM;

        public ManageManualSaleTransactionsViewModel ManageLocationTransactionsVM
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
                NotifyPropertyChanged(_manageLocationTransactionsVMEventArgs);
            }
        }

        public static readonly PropertyChangedEventArgs _manageLocationTransactionsVMEventArgs = InfObservableHelper.CreateArgs<CustomerInvBaseViewModel>(x => x.ManageLocationTransactionsVM);
        private ManageManualSaleTransactionsViewModel _manageLocationTransactionsVM;

        public Boolean SilentLocationChange
        {
            get
            {
                return _silentLocationChange;
            }
            set
            {
                if (_silentLocationChange == value)
                {
                    return;
                }

                _silentLocationChange = value;
                NotifyPropertyChanged(_silentLocationChangeEventArgs);
            }
        }

        public static readonly PropertyChangedEventArgs _silentLocationChangeEventArgs = InfObservableHelper.CreateArgs<CustomerInvBaseViewModel>(x => x.SilentLocationChange);
        private Boolean _silentLocationChange;

        public Boolean FromLocationIsEnabled
        {
            get
            {
                return _fromLocationIsEnabled;
            }
            set
            {
                if (_fromLocationIsEnabled == value)
                {
                    return;
                }

                _fromLocationIsEnabled = value;
                NotifyPropertyChanged(_fromLocationIsEnabledEventArgs);
            }
        }

        public static readonly PropertyChangedEventArgs _fromLocationIsEnabledEventArgs = InfObservableHelper.CreateArgs<CustomerInvBaseViewModel>(x => x.FromLocationIsEnabled);
        private Boolean _fromLocationIsEnabled;

        public Boolean ToLocationIsEnabled
        {
            get
            {
                return _toLocationIsEnabled;
            }
            set
            {
                if (_toLocationIsEnabled == value)
                {
                    return;
                }

                _toLocationIsEnabled = value;
                NotifyPropertyChanged(_toLocationIsEnabledEventArgs);
            }
        }

        public static readonly PropertyChangedEventArgs _toLocationIsEnabledEventArgs = InfObservableHelper.CreateArgs<CustomerInvBaseViewModel>(x => x.ToLocationIsEnabled);
        private Boolean _toLocationIsEnabled;

        #region Tax

        public String TaxInclusiveText
        {
            get
            {
                if (_taxInclusiveText == null)
                {
                    String taxName = CurrentApplicationSettingContext.Financials_TaxName;
                    // Built once from the tax name setting; a name such as "X" gives "X
                    // Inclusive". It is assigned through the setter, so a change notification is
                    // raised.
                    TaxInclusiveText = string.Format("{0} Inclusive", taxName);
                }
                return _taxInclusiveText;
            }
            set
            {
                if (_taxInclusiveText == value)
                {
                    return;
                }

                _taxInclusiveText = value;
                NotifyPropertyChanged(_taxInclusiveTextEventArgs);
            }
        }

        public static readonly PropertyChangedEventArgs _taxInclusiveTextEventArgs = ObservableHelper.CreateArgs<AddEditProductViewModel>(x => x.TaxInclusiveText);
        private String _taxInclusiveText;

        public String TaxExclusiveText
        {
            get
            {
                if (_taxExclusiveText == null)
                {
                    String taxName = CurrentApplicationSettingContext.Financials_TaxName;
                    TaxExclusiveText = string.Format("{0} Exclusive", taxName);
                }
                return _taxExclusiveText;
            }
            set
            {
                if (_taxExclusiveText == value)
                {
                    return;
                }

                _taxExclusiveText = value;
                NotifyPropertyChanged(_taxExclusiveTextEventArgs);
            }
        }

        public static readonly PropertyChangedEventArgs _taxExclusiveTextEventArgs = ObservableHelper.CreateArgs<AddEditProductViewModel>(x => x.TaxExclusiveText);
        private String _taxExclusiveText;

        public String TaxText
        {
            get
            {
                if (_taxText == null)
                {
                    // Assigned straight to the field on first read, so no change notification is
                    // raised.
                    _taxText = CurrentApplicationSettingContext.Financials_TaxName;
                }
                return _taxText;
            }
            set
            {
                if (_taxText == value)
                {
                    return;
                }

                _taxText = value;
                NotifyPropertyChanged(_taxTextEventArgs);
            }
        }

        public static readonly PropertyChangedEventArgs _taxTextEventArgs = InfObservableHelper.CreateArgs<CustomerInvBaseViewModel>(x => x.TaxText);
        private String _taxText;

        /// <summary>
        /// Set by CalculateTaxTotals and read by ConvertViewModelToDataModel as the transaction
        /// total, freight included.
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
                {
                    return;
                }

                _totalTaxExclusive = value;
                NotifyPropertyChanged(_totalTaxExclusiveEventArgs);
            }
        }

        public static readonly PropertyChangedEventArgs _totalTaxExclusiveEventArgs = InfObservableHelper.CreateArgs<CustomerInvBaseViewModel>(x => x.TotalTaxExclusive);
        private Decimal _totalTaxExclusive;

        public Decimal TotalTaxInclusive
        {
            get
            {
                return _totalTaxInclusive;
            }
            set
            {
                if (_totalTaxInclusive == value)
                {
                    return;
                }

                _totalTaxInclusive = value;
                NotifyPropertyChanged(_totalTaxInclusiveEventArgs);
            }
        }

        public static readonly PropertyChangedEventArgs _totalTaxInclusiveEventArgs = InfObservableHelper.CreateArgs<CustomerInvBaseViewModel>(x => x.TotalTaxInclusive);
        private Decimal _totalTaxInclusive;

        /// <summary>
        /// Accumulated through its setter during CalculateTaxTotals, so each step raises a change
        /// notification.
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
                {
                    return;
                }

                _totalTax = value;
                NotifyPropertyChanged(_totalTaxEventArgs);
            }
        }

        public static readonly PropertyChangedEventArgs _totalTaxEventArgs = InfObservableHelper.CreateArgs<CustomerInvBaseViewModel>(x => x.TotalTax);
        private Decimal _totalTax;

        #endregion Tax

        public DOProductTransaction CurrentTransaction
        {
            get
            {
                return _currentTransaction;
            }
            set
            {
                if (_currentTransaction == value)
                {
                    return;
                }

                _currentTransaction = value;
                NotifyPropertyChanged(_currentTransactionEventArgs);
            }
        }
        public static readonly PropertyChangedEventArgs _currentTransactionEventArgs = InfObservableHelper.CreateArgs<CustomerInvBaseViewModel>(x => x.CurrentTransaction);
        private DOProductTransaction _currentTransaction;

        #region TransactionLines

        public ObservableCollection<DOProductTransactionLine> TransactionLines
        {
            get
            {
                // On first read an empty list is created and a blank line appended.
                // AddNewTransactionLine adds nothing when CurrentTransaction is null, so the list
                // can start empty.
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
                {
                    return;
                }

                _transactionLines = value;

                // Any incoming line that has a code but no product gets its product looked up by
                // that code, so later logic that reads ProductObject has it.
                foreach (DOProductTransactionLine tran in _transactionLines)
                {
                    if (tran.ProductObject == null && !string.IsNullOrWhiteSpace(tran.ProductCode))
                    {
                        tran.ProductObject = CurrentClientHelper.ClientProducts.GetProductByProductCode(tran.ProductCode);
                    }
                }

                NotifyPropertyChanged(_transactionLinesEventArgs);
            }
        }
        public static readonly PropertyChangedEventArgs _transactionLinesEventArgs = InfObservableHelper.CreateArgs<CustomerInvBaseViewModel>(x => x.TransactionLines);
        private ObservableCollection<DOProductTransactionLine> _transactionLines;

        public DOProductTransactionLine SelectedTransactionLine
        {
            get
            {
                // An unset selection falls back to the first line each time it is read, so
                // clearing the selection re-selects the first line on the next read.
                if (_selectedTransactionLine == null)
                {
                    _selectedTransactionLine = TransactionLines.FirstOrDefault();
                }
                return _selectedTransactionLine;
            }
            set
            {
                if (_selectedTransactionLine == value)
                {
                    return;
                }

                _selectedTransactionLine = value;
                NotifyPropertyChanged(_selectedTransactionLineEventArgs);
            }
        }
        public static readonly PropertyChangedEventArgs _selectedTransactionLineEventArgs = InfObservableHelper.CreateArgs<CustomerInvBaseViewModel>(x => x.SelectedTransactionLine);
        private DOProductTransactionLine _selectedTransactionLine;

        public Boolean TransactionLinesIsEnabled
        {
            get
            {
                return _transactionLinesIsEnabled;
            }
            set
            {
                if (_transactionLinesIsEnabled == value)
                {
                    return;
                }

                _transactionLinesIsEnabled = value;
                // The args are named for a read-only flag but are built for
                // TransactionLinesIsEnabled, so bindings update on that property.
                NotifyPropertyChanged(_transactionLinesIsReadOnlyEventArgs);
            }
        }
        public static readonly PropertyChangedEventArgs _transactionLinesIsReadOnlyEventArgs = InfObservableHelper.CreateArgs<CustomerInvBaseViewModel>(x => x.TransactionLinesIsEnabled);
        private Boolean _transactionLinesIsEnabled;

        #endregion TransactionLines

        #region LookupVM

        public EntityLookupViewModel ProductLookupVM
        {
            get
            {
                // A new lookup is set to Product, closes by itself once an entity is picked, and
                // runs its lookup command straight away.
                if (_productLookupVM == null)
                {
                    _productLookupVM = new EntityLookupViewModel();
                    _productLookupVM.EntityLookupType = LookupGridType.Product;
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
                NotifyPropertyChanged(_productLookupVMEventArgs);
            }
        }
        public static readonly PropertyChangedEventArgs _productLookupVMEventArgs = InfObservableHelper.CreateArgs<CustomerInvBaseViewModel>(x => x.ProductLookupVM);
        private EntityLookupViewModel _productLookupVM;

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
                NotifyPropertyChanged(_selectProductPricingVMEventArgs);
            }
        }
        public static readonly PropertyChangedEventArgs _selectProductPricingVMEventArgs = InfObservableHelper.CreateArgs<CustomerInvBaseViewModel>(x => x.SelectProductPricingVM);
        private SelectProductPricingViewModel _selectProductPricingVM;

        public EntityLookupViewModel GLLookupVM
        {
            get
            {
                // A new lookup is set to GLAccount. ExecuteGLLookupCommand resets it to null
                // before each use.
                if (_glLookupVM == null)
                {
                    _glLookupVM = new EntityLookupViewModel();
                    _glLookupVM.EntityLookupType = LookupGridType.GLAccount;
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
                NotifyPropertyChanged(_glLookupVMEventArgs);
            }
        }
        public static readonly PropertyChangedEventArgs _glLookupVMEventArgs = InfObservableHelper.CreateArgs<CustomerInvBaseViewModel>(x => x.GLLookupVM);
        private EntityLookupViewModel _glLookupVM;

        public KitsetSerialNumbersViewModel KitsetSerialNumbersVM
        {
            get
            {
                return _kitsetSerialNumbersVM;
            }
            set
            {
                if (_kitsetSerialNumbersVM == value)
                {
                    return;
                }

                _kitsetSerialNumbersVM = value;
                NotifyPropertyChanged(_kitsetSerialNumbersVMEventArgs);
            }
        }
        public static readonly PropertyChangedEventArgs _kitsetSerialNumbersVMEventArgs = InfObservableHelper.CreateArgs<CustomerInvBaseViewModel>(x => x.KitsetSerialNumbersVM);
        private KitsetSerialNumbersViewModel _kitsetSerialNumbersVM;

        public AddEditSerialNumbersViewModel AddEditSerialNumbersVM
        {
            get
            {
                return _addEditSerialNumbersVM;
            }
            set
            {
                if (_addEditSerialNumbersVM == value)
                {
                    return;
                }

                _addEditSerialNumbersVM = value;
                NotifyPropertyChanged(_addEditSerialNumbersVMEventArgs);
            }
        }
        public static readonly PropertyChangedEventArgs _addEditSerialNumbersVMEventArgs = InfObservableHelper.CreateArgs<CustomerInvBaseViewModel>(x => x.AddEditSerialNumbersVM);
        private AddEditSerialNumbersViewModel _addEditSerialNumbersVM;

        public EntityLookupViewModel StandardNoteLookupVM
        {
            get
            {
                if (_standardNoteLookupVM == null)
                {
                    _standardNoteLookupVM = new EntityLookupViewModel();
                    _standardNoteLookupVM.EntityLookupType = LookupGridType.StandardNote;
                }
                return _standardNoteLookupVM;
            }
            set
            {
                if (_standardNoteLookupVM == value)
                {
                    return;
                }

                _standardNoteLookupVM = value;
                NotifyPropertyChanged(_standardNoteLookupVMEventArgs);
            }
        }
        public static readonly PropertyChangedEventArgs _standardNoteLookupVMEventArgs = InfObservableHelper.CreateArgs<CustomerInvBaseViewModel>(x => x.StandardNoteLookupVM);
        private EntityLookupViewModel _standardNoteLookupVM;

        public DocumentsViewModel DocumentsVM
        {
            get
            {
                return _documentsVM;
            }
            set
            {
                if (_documentsVM == value)
                {
                    return;
                }

                _documentsVM = value;
                NotifyPropertyChanged(_documentsVMEventArgs);
            }
        }
        public static readonly PropertyChangedEventArgs _documentsVMEventArgs = ObservableHelper.CreateArgs<CustomerInvBaseViewModel>(x => x.DocumentsVM);
        private DocumentsViewModel _documentsVM;

        #endregion LookupVM

        #region Contact

        /// <summary>
        /// Created on first read with an empty contact detail from ClientSecurity.
        /// </summary>
        public ProductLocationContactViewModel ChargeToVM
        {
            get
            {
                if (_chargeToVM == null)
                {
                    _chargeToVM = new ProductLocationContactViewModel();
                    _chargeToVM.ContactDetail = CurrentClientHelper.ClientSecurity.CreateContactDetail();
                }
                return _chargeToVM;
            }
            set
            {
                if (_chargeToVM == value)
                {
                    return;
                }

                _chargeToVM = value;
                NotifyPropertyChanged(_chargeToVMEventArgs);
            }
        }

        public static readonly PropertyChangedEventArgs _chargeToVMEventArgs = InfObservableHelper.CreateArgs<CustomerInvBaseViewModel>(x => x.ChargeToVM);
        private ProductLocationContactViewModel _chargeToVM;

        public ProductLocationContactViewModel DeliveryVM
        {
            get
            {
                if (_deliveryVM == null)
                {
                    _deliveryVM = new ProductLocationContactViewModel();
                    _deliveryVM.ContactDetail = CurrentClientHelper.ClientSecurity.CreateContactDetail();
                }
                return _deliveryVM;
            }
            set
            {
                if (_deliveryVM == value)
                {
                    return;
                }

                _deliveryVM = value;
                NotifyPropertyChanged(_deliveryVMEventArgs);
            }
        }

        public static readonly PropertyChangedEventArgs _deliveryVMEventArgs = InfObservableHelper.CreateArgs<CustomerInvBaseViewModel>(x => x.DeliveryVM);
        private ProductLocationContactViewModel _deliveryVM;

        public DOStaffMemberBase CurrentQuotedBy
        {
            get
            {
                return _currentQuotedBy;
            }
            set
            {
                if (_currentQuotedBy == value)
                {
                    return;
                }

                _currentQuotedBy = value;
                NotifyPropertyChanged(_currentQuotedByEventArgs);
            }
        }

        public static readonly PropertyChangedEventArgs _currentQuotedByEventArgs = InfObservableHelper.CreateArgs<CustomerInvBaseViewModel>(x => x.CurrentQuotedBy);
        private DOStaffMemberBase _currentQuotedBy;

        public DOStaffMemberBase CurrentEnteredBy
        {
            get
            {
                return _currentEnteredBy;
            }
            set
            {
                if (_currentEnteredBy == value)
                {
                    return;
                }

                _currentEnteredBy = value;
                NotifyPropertyChanged(_currentEnteredByEventArgs);
            }
        }

        public static readonly PropertyChangedEventArgs _currentEnteredByEventArgs = InfObservableHelper.CreateArgs<CustomerInvBaseViewModel>(x => x.CurrentEnteredBy);
        private DOStaffMemberBase _currentEnteredBy;

        #endregion Contact

        #region BankAccount

        public ObservableCollection<DOFinAccountGL> BankAccounts
        {
            get
            {
                return _bankAccounts;
            }
            set
            {
                if (_bankAccounts == value)
                {
                    return;
                }

                _bankAccounts = value;
                // A null list leaves the previous collection view in place.
                if (_bankAccounts != null)
                {
                    _bankAccountsCV = CollectionViewSource.GetDefaultView(_bankAccounts);
                }

                NotifyPropertyChanged(_bankAccountsEventArgs);
            }
        }

        public static readonly PropertyChangedEventArgs _bankAccountsEventArgs = ObservableHelper.CreateArgs<CustomerInvBaseViewModel>(x => x.BankAccounts);
        private ObservableCollection<DOFinAccountGL> _bankAccounts;

        public DOFinAccountGL SelectedBankAccount
        {
            get
            {
                return _selectedBankAccount;
            }
            set
            {
                if (_selectedBankAccount == value)
                {
                    return;
                }

                // Outside loading, a lock is requested for the new account, with the old one
                // passed too. A null result means the lock was refused.
                Boolean approve = true;
                if (!_isLoading)
                {
                    // Check if we can set the bank account first.
                    DOFinAccountGL currentAccount = CommonFunctions.SetBankAccountWithLock(value, _selectedBankAccount, CurrentClientHelper, CurrentUserSession, GetType().Name, false);
                    if (currentAccount == null)
                    {
                        approve = false;
                    }
                }

                // A null value is never stored. It falls to the else branch and, since the inner
                // check fails, is ignored.
                if (value != null && approve)
                {
                    _selectedBankAccount = value;
                    NotifyPropertyChanged(_selectedBankAccountEventArgs);
                }
                else
                {
                    if (value != null)
                    {
                        // We need the old account in order to restore it later.
                        DOFinAccountGL oldAccount = _selectedBankAccount;

                        // Let the binding take the chosen account first.
                        Dispatcher.CurrentDispatcher
                            .BeginInvoke(
                                new Action(() =>
                                {
                                    // On a refused choice, two callbacks are queued. The first, at
                                    // DataBind priority, briefly stores the refused value so the
                                    // binding sees a change. The second, at ContextIdle, restores
                                    // the old account so the selector snaps back.
                                    _selectedBankAccount = value;
                                    NotifyPropertyChanged(_selectedBankAccountEventArgs);
                                }),
                                DispatcherPriority.DataBind);

                        // Once the current operation is completed, restore the previous account.
                        Dispatcher.CurrentDispatcher.BeginInvoke(
                            new Action(() =>
                            {
                                _selectedBankAccount = oldAccount;
                                NotifyPropertyChanged(_selectedBankAccountEventArgs);
                            }),
                            DispatcherPriority.ContextIdle);
                    }
                }
            }
        }

        public static readonly PropertyChangedEventArgs _selectedBankAccountEventArgs = ObservableHelper.CreateArgs<CustomerInvBaseViewModel>(x => x.SelectedBankAccount);
        private DOFinAccountGL _selectedBankAccount;

        public string SelectedBankWebsite
        {
            // There is no backing field; each read asks ClientFinancial for the website of the
            // selected account's bank number. A null account throws.
            get { return CurrentClientHelper.ClientFinancial.GetBankWebsite(SelectedBankAccount.BankAccount.BankAccountNumber); }
        }
        public static readonly PropertyChangedEventArgs _selectedBankWebsiteEventArgs = ObservableHelper.CreateArgs<CustomerInvBaseViewModel>(x => x.SelectedBankWebsite);
        #endregion BankAccount

        public DOFinTaxRate DefaultTaxRate
        {
            get
            {
                if (_defaultTaxRate == null)
                {
                    // Loaded once for the default tax group at the transaction date and then
                    // cached, so changing the date later does not reload it. CurrentTransaction
                    // must be set first.
                    _defaultTaxRate = CurrentClientHelper.ClientFinancial.GetTaxRateByTaxGroupID(CurrentApplicationSettingContext.Financials_DefaultTaxGroup, CurrentTransaction.TransactionDate);
                }
                return _defaultTaxRate;
            }
            set
            {
                if (_defaultTaxRate == value)
                {
                    return;
                }

                _defaultTaxRate = value;
                NotifyPropertyChanged(_defaultTaxRateEventArgs);
            }
        }
        public static readonly PropertyChangedEventArgs _defaultTaxRateEventArgs = InfObservableHelper.CreateArgs<CustomerInvBaseViewModel>(x => x.DefaultTaxRate);
        private DOFinTaxRate _defaultTaxRate;

        public Boolean ShowDiscountColumn
        {
            get
            {
                // The value comes from the Customers_AllowDiscounts setting on every read.
                return CurrentApplicationSettingContext.Customers_AllowDiscounts;
            }
            set
            {
                if (_showDiscountColumn == value)
                {
                    return;
                }

                _showDiscountColumn = value;
                NotifyPropertyChanged(_showDiscountColumnEventArgs);
            }
        }
        public static readonly PropertyChangedEventArgs _showDiscountColumnEventArgs = InfObservableHelper.CreateArgs<CustomerInvBaseViewModel>(x => x.ShowDiscountColumn);
        private Boolean _showDiscountColumn;

        public String RatesToolTip
        {
            get
            {
                // When Customers_AllowRatesOverwrite is true, each read replaces the field with
                // the fixed message. Otherwise whatever was last assigned is returned.
                if (CurrentApplicationSettingContext.Customers_AllowRatesOverwrite)
                {
                    _ratesToolTip = "Rates are not currently editable due to Customer Invoice Settings.";
                }
                return _ratesToolTip;
            }
            set
            {
                if (_ratesToolTip == value)
                {
                    return;
                }

                _ratesToolTip = value;
                NotifyPropertyChanged(_ratesToolTipEventArgs);
            }
        }
        public static readonly PropertyChangedEventArgs _ratesToolTipEventArgs = InfObservableHelper.CreateArgs<CustomerInvBaseViewModel>(x => x.RatesToolTip);
        private string _ratesToolTip;

        public DateTime DeliveryDate
        {
            get
            {
                return _deliveryDate;
            }
            set
            {
                if (_deliveryDate == value)
                {
                    return;
                }

                _deliveryDate = value;
                NotifyPropertyChanged(_deliveryDateEventArgs);
            }
        }

        public static readonly PropertyChangedEventArgs _deliveryDateEventArgs = InfObservableHelper.CreateArgs<CustomerInvBaseViewModel>(x => x.DeliveryDate);
        private DateTime _deliveryDate;

        #region CustomFields

        public EntityCustomFieldViewModel CustomFieldVM
        {
            get
            {
                return _customFieldVM;
            }
            set
            {
                if (_customFieldVM == value)
                {
                    return;
                }

                _customFieldVM = value;
                NotifyPropertyChanged(_customFieldVMEventArgs);
            }
        }

        public static readonly PropertyChangedEventArgs _customFieldVMEventArgs = ObservableHelper.CreateArgs<CustomerInvBaseViewModel>(x => x.CustomFieldVM);
        private EntityCustomFieldViewModel _customFieldVM;

        #endregion CustomFields

        public DOSalePurchDocBase CurrentSalePurDocument
        {
            get
            {
                return _currentSalePurDocument;
            }
            set
            {
                if (_currentSalePurDocument == value)
                {
                    return;
                }

                _currentSalePurDocument = value;
                // A non-null document also sets CurrentTransaction from its product transaction.
                // Assigning null leaves CurrentTransaction as it was.
                if (_currentSalePurDocument != null)
                {
                    CurrentTransaction = _currentSalePurDocument.ProductTransactionObject;
                }
                NotifyPropertyChanged(_currentSalePurDocumentEventArgs);
            }
        }

        public static readonly PropertyChangedEventArgs _currentSalePurDocumentEventArgs = InfObservableHelper.CreateArgs<CustomerInvBaseViewModel>(x => x.CurrentSalePurDocument);
        private DOSalePurchDocBase _currentSalePurDocument;

        public Boolean ShowBackordersColumn
        {
            get
            {
                // Gates CheckBackorderQuantity; when false, quantities are never split into
                // backorders.
                return _showBackordersColumn;
            }
            set
            {
                if (_showBackordersColumn == value)
                {
                    return;
                }

                _showBackordersColumn = value;
                NotifyPropertyChanged(_showBackordersColumnEventArgs);
            }
        }
        public static readonly PropertyChangedEventArgs _showBackordersColumnEventArgs = InfObservableHelper.CreateArgs<CustomerInvBaseViewModel>(x => x.ShowBackordersColumn);
        private Boolean _showBackordersColumn;

        #endregion Properties

        #region Methods

        /// <summary>
        /// Determine if this is the last line. If yes then create a new line.
        /// </summary>
        public void CheckIfLastLine()
        {
            // Last throws on an empty list. The check is by reference, and a blank row is added
            // only when the selected row is the last one and has a code.
            if (SelectedTransactionLine == TransactionLines.Last()
                && !string.IsNullOrWhiteSpace(SelectedTransactionLine.ProductCode))
            {
                AddNewTransactionLine();
            }
        }

        /// <summary>
        /// Add new transaction line to the transaction
        /// </summary>
        public void AddNewTransactionLine()
        {
            if (CurrentTransaction != null)
            {
                // Nothing is added without a CurrentTransaction. The new line is tied to the
                // transaction's ID and starts with the default invoice quantity from settings.
                DOProductTransactionLine tranLineNew = CurrentClientHelper.ClientProducts.CreateProductTransactionLine(CurrentTransaction.ProductTransactionID, 0);
                tranLineNew.Quantity = CurrentApplicationSettingContext.Products_DefaultInvoiceQuantity;
                // Inserting at Count appends the line to the end of the grid.
                TransactionLines.Insert(TransactionLines.Count, tranLineNew);
            }
        }

        /// <summary>
        /// Calculates the tax totals.
        /// </summary>
        public void CalculateTaxTotals()
        {
            // Tax for each line is total / 100 × rate, summed unrounded. Lines with a zero total,
            // such as notes and subtotals, are skipped. A line with no tax rate shows a message,
            // once per such line.
            Double subTotal = 0;
            TotalTax = 0;
            foreach (DOProductTransactionLine tranLine in TransactionLines)
            {
                if (tranLine.TransactionLineTotal != 0)
                {
                    subTotal += tranLine.TransactionLineTotal;
                    if (tranLine.TaxRateObject != null)
                    {
                        TotalTax += Convert.ToDecimal(tranLine.TransactionLineTotal / 100) * Convert.ToDecimal(tranLine.TaxRateObject.Rate);
                    }
                    else
                    {
                        _messageBoxService.ShowInformation("There was a problem retrieving the tax rate.");
                    }
                }
            }
            subTotal += Convert.ToDouble(CurrentSalePurDocument.Freight);
            TotalTaxExclusive = (decimal)subTotal;

            if (DefaultTaxRate != null)
            {
                TotalTax = Math.Round(TotalTax, 2) + Math.Round((CurrentSalePurDocument.Freight / 100) * Convert.ToDecimal(DefaultTaxRate.Rate), 2);
            }
            else
            {
                _messageBoxService.ShowInformation("There was a problem retrieving the default freight tax rate.");
            }

            // The inclusive total adds the document's Rounding, so the example above with zero
            // rounding gives 184.00.
            TotalTaxInclusive = Math.Round(TotalTaxExclusive + TotalTax + CurrentSalePurDocument.Rounding, 2);
        }

        /// <summary>
        /// Closing is not blocked by this class.
        /// </summary>
        public override bool CanClose()
        {
            return true;
        }

        /// <summary>
        /// Initializes the view model.
        /// </summary>
        private void InitializeViewModel()
        {
            // Loads every bank account and searches for one that can be locked.
            BankAccounts = new ObservableCollection<DOFinAccountGL>(CurrentClientHelper.ClientFinancial.GetAllBankAccounts());
            DOFinAccountGL selectedBankAccount = CommonFunctions.SearchSetBankAccountWithLock(BankAccounts, null, CurrentClientHelper, CurrentUserSession, GetType().Name, true);
            // The flag is cleared before the assignment, so the setter's own lock request also
            // runs for the first account.
            _isLoading = false;
            if (selectedBankAccount != null)
            {
                SelectedBankAccount = selectedBankAccount;
            }
            else
            {
                // With no lockable account, SelectedBankAccount stays null and a message explains
                // why.
                _messageBoxService.ShowInformation("All bank accounts are currently locked by another user(s). Payments cannot be made until bank accounts are available.");
            }
        }

        private void RefreshLocations()
        {
            // Reloads through the setter, which raises a change notification but does not reselect
            // a From location.
            Locations = new ObservableCollection<DOProductLocation>(CurrentClientHelper.ClientProducts.GetProductLocations(false));
        }

        private void SaveOptionalAddress(ProductLocationDirection locationDirection)
        {
            ProductLocationContactViewModel vm = null;
            // Picks the contact view model for the direction. For None, vm stays null, and the
            // direction check below is evaluated first so vm is not read.
            if (locationDirection == ProductLocationDirection.From) { vm = FromVM; };
            if (locationDirection == ProductLocationDirection.To) { vm = ToVM; };

            if (locationDirection != ProductLocationDirection.None && vm.ContactDetail != null)
            {
                Boolean addressFound = false;
                DOContactDetail address = vm.ContactDetail;

                // The address is saved only if at least one of street number, address lines, city
                // or suburb is non-blank.
                if (!string.IsNullOrWhiteSpace(address.StreetNumber))
                {
                    addressFound = true;
                }
                if (!string.IsNullOrWhiteSpace(address.Address1))
                {
                    addressFound = true;
                }
                if (!string.IsNullOrWhiteSpace(address.Address2))
                {
                    addressFound = true;
                }
                if (!string.IsNullOrWhiteSpace(address.City))
                {
                    addressFound = true;
                }
                if (!string.IsNullOrWhiteSpace(address.Suburb))
                {
                    addressFound = true;
                }
                if (addressFound)
                {
                    // The ID returned by the save goes onto the contact detail and into the
                    // transaction's From or To address ID.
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
        /// Sets a chosen product to the selected transaction line.
        /// </summary>
        /// <param name="product">The product.</param>
        protected void SetChosenProduct(DOProduct product)
        {
            // Cost is set only when the product changes. A non-positive average landed cost opens
            // the cost prompt, which runs before the new product is assigned, so it edits the
            // line's existing cost.
            if (SelectedTransactionLine.ProductObject == null || SelectedTransactionLine.ProductObject.ProductID != product.ProductID)
            {
                if (product.AverageLandedCost <= 0)
                {
                    AdjustCost();
                }
                else
                {
                    SelectedTransactionLine.Cost = Convert.ToDouble(product.AverageLandedCost);
                }
            }

            SelectedTransactionLine.ProductObject = product;
            SelectedTransactionLine.ProductIDReference = product.ProductID;
            SelectedTransactionLine.TransactionLineType = ProductTransactionLineType.Product;
            SelectedTransactionLine.ProductTransactionID = CurrentTransaction.ProductTransactionID;
            // The tax group comes from the product's sell tax group, and its rate is looked up at
            // the transaction date.
            SelectedTransactionLine.TaxGroupID = SelectedTransactionLine.ProductObject.SellTaxGroupID;
            SelectedTransactionLine.TaxRateObject = CurrentClientHelper.ClientFinancial.GetTaxRateByTaxGroupID(SelectedTransactionLine.TaxGroupID, CurrentTransaction.TransactionDate);
            // Pricing levels are fetched only when the rate is still 0 and none are loaded. The
            // rate is then taken from the first level, so a rate already on the line is kept.
            if (SelectedTransactionLine.Rate == 0 && (SelectedTransactionLine.ProductObject.PricingLevels == null || SelectedTransactionLine.ProductObject.PricingLevels.Count <= 0))
            {
                SelectedTransactionLine.ProductObject.PricingLevels = CurrentClientHelper.ClientProducts.GetProductPricingLevelsByProductID(SelectedTransactionLine.ProductIDReference);
            };
            if (SelectedTransactionLine.Rate == 0 && SelectedTransactionLine.ProductObject.PricingLevels != null && SelectedTransactionLine.ProductObject.PricingLevels.Count >= 1)
            {
                SelectedTransactionLine.Rate = Convert.ToDouble(SelectedTransactionLine.ProductObject.PricingLevels.FirstOrDefault().PriceExclusive);
            }
            // Backorder split first, then line recalculation, then totals, so both use the final
            // quantity.
            CheckBackorderQuantity();
            SelectedTransactionLine.Recalculate();
            CalculateTaxTotals();

            // Products that track purchased serials open the serial dialog right after selection.
            if (SelectedTransactionLine.ProductObject.TrackPurchasedSerialNumbers)
            {
                SerialNumberCommand.Execute(true);
            }

            CheckIfLastLine();
        }

        private List<IDOProductComponent> GetComponentsRecursive(int productID, int transactionLineID)
        {
            // Custom components for this line take precedence. If there are none, the product's
            // standard components are used.
            List<IDOProductComponent> prodComponents = CurrentClientHelper.ClientProducts.GetProductComponentsCustomByProductID(false, productID, transactionLineID);
            if (prodComponents == null || prodComponents.Count == 0)
            {
                prodComponents = CurrentClientHelper.ClientProducts.GetProductComponentsByProductID(false, productID);
            }

            if (prodComponents != null && prodComponents.Count > 0)
            {
                List<IDOProductComponent> childComponents = new List<IDOProductComponent>();
                // Descendants are appended after the direct components into one flat list.
                // Example: A has [B, C] and B has [D], giving [B, C, D]. The recursion stops at
                // products with no components.
                foreach (IDOProductComponent prodComp in prodComponents)
                {
                    List<IDOProductComponent> childComps = GetComponentsRecursive(prodComp.ComponentID, transactionLineID);
                    childComponents.AddRange(childComps);
                }
                prodComponents.AddRange(childComponents);
            }

            // Returns an empty list rather than null when nothing was found.
            return prodComponents ?? new List<IDOProductComponent>();
        }

        private List<IDOProductComponent> RemoveNonSerialNumberComponents(List<IDOProductComponent> prodComponents)
        {
            // Walks backwards so RemoveAt does not shift items not yet visited. Components with a
            // null ComponentObject are kept. The same list is changed and returned.
            for (Int32 index = prodComponents.Count - 1; index >= 0; index--)
            {
                if (prodComponents[index].ComponentObject != null && !prodComponents[index].ComponentObject.TrackSoldSerialNumbers)
                {
                    prodComponents.RemoveAt(index);
                }
            }

            return prodComponents;
        }

        private List<IDOProductComponent> MergeSameProductComponents(List<IDOProductComponent> prodComponents)
        {
            // For each position, later duplicates by ComponentID are scanned from the end, their
            // quantity added to the first occurrence, and the duplicate removed. Scanning
            // backwards keeps the remaining indices valid. Example: [X 2, Y 1, X 3] becomes [X 5,
            // Y 1]. The first occurrence's object is changed in place.
            for (var index1 = 0; index1 < prodComponents.Count - 1; index1++)
            {
                for (var index2 = prodComponents.Count - 1; index2 >= index1 + 1; index2--)
                {
                    if (prodComponents[index1].ComponentID == prodComponents[index2].ComponentID)
                    {
                        prodComponents[index1].Quantity += prodComponents[index2].Quantity;
                        prodComponents.RemoveAt(index2);
                    }
                }
            }

            return prodComponents;
        }

        /// <summary>
        /// Conversion of the Data Model To the ViewModel
        /// </summary>
        protected virtual void ConvertDataModelToViewModel()
        {
            // Only the notes are copied. Derived classes override this to load more.
            if (CurrentTransaction != null)
            {
                PublicNotes.DataValue = CurrentTransaction.PublicNotes;
                InternalNotes.DataValue = CurrentTransaction.InternalNotes;
            }
        }

        /// <summary>
        /// Conversion of the ViewModel to the Data Model
        /// </summary>
        protected virtual void ConvertViewModelToDataModel()
        {
            // The totals come from the last CalculateTaxTotals run, so that must run after any
            // line change. TransactionTotal gets the exclusive total including freight.
            CurrentTransaction.TransactionTotal = Convert.ToDouble(TotalTaxExclusive);
            CurrentTransaction.TaxAmount = Convert.ToDouble(TotalTax);
            CurrentTransaction.LocationFromID = SelectedFromLocation.ProductLocationID;
            // The From address is always the From location's own address. The To address is saved
            // only if one was entered.
            CurrentTransaction.LocationFromAddressID = SelectedFromLocation.AddressDetail.ContactDetailID;
            CurrentTransaction.PublicNotes = !string.IsNullOrWhiteSpace(PublicNotes.DataValue) ? PublicNotes.DataValue : string.Empty;
            CurrentTransaction.InternalNotes = !string.IsNullOrWhiteSpace(InternalNotes.DataValue) ? InternalNotes.DataValue : string.Empty;

            SaveOptionalAddress(ProductLocationDirection.To);

            // The transaction gets a new list containing the current lines, blank entry row
            // included.
            CurrentTransaction.TransactionLines = TransactionLines.ToList();

            // Custom fields are copied only once InitializeCustomFieldVM has created their view
            // model.
            if (_customFieldVM != null && CustomFieldVM.CustomFields != null)
            {
                CurrentSalePurDocument.CustomFields = CustomFieldVM.CustomFields.ToList<DOCustomFieldValue>();
            }
        }

        /// <summary>
        /// Prompts for the cost of the selected transaction line.
        /// </summary>
        private void AdjustCost()
        {
            EnterDescriptionViewModel costVM = new EnterDescriptionViewModel();
            costVM.CurrentViewMode = ViewMode.Edit;
            costVM.DisplayName = "Enter Product Cost";
            costVM.IsNumeric = true;
            costVM.AllowDecimals = true;

            // Prefilled with the cost rounded to two places using midpoint-to-even rounding, so
            // 12.345 shows as 12.34.
            costVM.Description.DataValue = Math.Round(Convert.ToDecimal(SelectedTransactionLine.Cost), 2).ToString();

            Boolean? result = _uiVisualizerService.ShowDialog("Common.GenericWindow", costVM);
            if (result.HasValue && result.Value)
            {
                SelectedTransactionLine.Cost = Convert.ToDouble(costVM.Description.DataValue);
                SelectedTransactionLine.Recalculate();
                CalculateTaxTotals();
            }
        }

        protected void InitializeCustomFieldVM()
        {
            // Built only once. CurrentTransaction must be set because its ID scopes the fields,
            // and the view model is added to ChildVMs.
            if (CustomFieldVM == null)
            {
                CustomFieldVM = new EntityCustomFieldViewModel(MellelixEntity.ProductTransaction);
                CustomFieldVM.EntityID = CurrentTransaction.ProductTransactionID;
                CustomFieldVM.GetCustomFields();
                CustomFieldVM.CurrentViewMode = CurrentViewMode;
                ChildVMs.Add(CustomFieldVM);
            }
        }

        /// <summary>
        /// It checks the backorders.
        /// </summary>
        private void CheckBackorderQuantity()
        {
            // Splits only when backorders are shown, the line has a product, has no backorder yet,
            // and the quantity exceeds stock. Example: quantity 10 with 4 in stock backorders 6
            // and leaves 4. Because BackOrderQuantity is then non-zero, later quantity edits do
            // not split again.
            if (ShowBackordersColumn && SelectedTransactionLine.ProductObject != null && SelectedTransactionLine.BackOrderQuantity == 0 && (decimal)SelectedTransactionLine.Quantity > SelectedTransactionLine.ProductObject.ProductInfoObject.InStockQuantity)
            {
                var backorderQuantity = (decimal)SelectedTransactionLine.Quantity;
                if (SelectedTransactionLine.ProductObject.ProductInfoObject.InStockQuantity > 0)
                {
                    backorderQuantity = (decimal)SelectedTransactionLine.Quantity - SelectedTransactionLine.ProductObject.ProductInfoObject.InStockQuantity;
                    _messageBoxService.ShowInformation(string.Format("You only have {0} available.{1}The balance ({2}) will be placed on backorder.", SelectedTransactionLine.ProductObject.ProductInfoObject.InStockQuantity, Environment.NewLine, backorderQuantity));
                }
                else
                {
                    // With zero or negative stock, the whole quantity is backordered and the line
                    // quantity becomes 0.
                    _messageBoxService.ShowInformation(string.Format("You do not have any available.{1}The balance ({2}) will be placed on backorder.", SelectedTransactionLine.ProductObject.ProductInfoObject.InStockQuantity, Environment.NewLine, backorderQuantity));
                }
                SelectedTransactionLine.BackOrderQuantity = backorderQuantity;
                SelectedTransactionLine.Quantity = (double)((decimal)SelectedTransactionLine.Quantity - backorderQuantity);
            }
        }

        #endregion Methods
    }
}
