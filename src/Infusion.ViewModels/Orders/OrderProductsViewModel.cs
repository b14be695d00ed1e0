/*
 * Drives a screen for building, saving and posting product order transactions into a chosen
 * destination location. Picking the "to" location opens a transaction chooser, and
 * TransactionSelection_Completed then loads a new or existing transaction into CurrentTransaction
 * and TransactionLines. The line commands fill TransactionLines by barcode, product search,
 * pricing level, note or GL code. After each change they rerun CalculateTaxTotals, and the bound
 * total properties update from it. Save and Process both go through SaveOrProcessTransaction: it
 * locks and checks the version of an existing transaction, then copies the screen state onto
 * CurrentTransaction before storing it. SilentLocationChange stops the location setters from
 * reopening dialogs while a transaction is being loaded.
 */
#region Usings

using Cinch;
using Infusion.DataObjects;
using Infusion.DataObjects.Financials;
using Infusion.DataObjects.Helpers;
using Infusion.DataObjects.Products;
using Infusion.DataObjects.Staff;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using Infusion.CommonUtilities;
using System.Windows;
using Infusion.ViewModels.Helpers;
using System.Collections.ObjectModel;
using MEFedMVVM.ViewModelLocator;
using Infusion.CommonUtilities.Helpers;
using Infusion.CommonUtilities.Exceptions;

#endregion

namespace Infusion.ViewModels
{
    /// <summary>
    /// Most child view models behind these properties are created lazily on first read, so the
    /// commands reset them by assigning null to get a fresh dialog each time.
    /// </summary>
    public class OrderProductsViewModel : InfEditableValidatingViewModelBase
    {
        #region Once off variables

        // These variables are set in the constructor and do not change
        // so we don't need a property
        AuditNumType _currentAuditNumType;
        /// <summary>
        /// Transaction type stamped on new and saved transactions; it also selects the rate reset
        /// in the Edit branch of TransactionSelection_Completed.
        /// </summary>
        ProductTransactionType _currentProdTransType;

        #endregion

        #region Constructor

        /// <summary>
        /// The commands are wired first, then the initial UI state is set. The location list is
        /// loaded and the user's default destination is preselected.
        /// </summary>
        public OrderProductsViewModel()
        {
            #region Commands

            DeleteLineCommand = new SimpleCommand<object, object>(
                x => CanExecuteDeleteLineCommand,
                x => ExecuteDeleteLineCommand());

            CodeCommand = new SimpleCommand<object, object>(
                x => CanExecuteCodeCommand,
                x => ExecuteCodeCommand());

            SaveCommand = new SimpleCommand<object, object>(
                x => CanExecuteSaveCommand,
                x => ExecuteSaveCommand());

            ProcessCommand = new SimpleCommand<object, object>(
                x => CanExecuteProcessCommand,
                x => ExecuteProcessCommand());

            SelectProductPricingCommand = new SimpleCommand<object, object>(
                x => CanExecuteSelectProductPricingCommand,
                x => ExecuteSelectProductPricingCommand());

            GLLookupCommand = new SimpleCommand<object, object>(
                x => CanExecuteGLLookupCommand,
                x => ExecuteGLLookupCommand());

            InsertNoteCommand = new SimpleCommand<object, object>(
                x => CanExecuteInsertNoteCommand,
                x => ExecuteInsertNoteCommand());

            //Add Products Commands
            ShowAllSavedTransactionsCommand = new SimpleCommand<object, object>(
                x => CanExecuteShowAllSavedTransactionsCommand,
                x => ExecuteShowAllSavedTransactionsCommand());

            SerialNumberCommand = new SimpleCommand<object, object>(
                x => CanExecuteSerialNumberCommand,
                x => ExecuteSerialNumberCommand());

            TestCommand = new SimpleCommand<object, object>(
                x => CanExecuteTestCommand,
                x => ExecuteTestCommand());

            #endregion

            // Setting CurrentTabIndex to 1 also sets ProductManualSaleTab to Details, because that
            // setter casts the index to the enum.
            DisplayName = "Order Products";

            // Show the 2nd tab. Used to use the constructor parameter for this
            // which is not possible on an MVVM type ViewModel
            CurrentTabIndex = 1;

            // Lines and the source location stay disabled until a transaction is chosen; only the
            // destination can be picked at first.
            TransactionLinesIsEnabled = false;
            FromLocationIsEnabled = false;
            ToLocationIsEnabled = true;

            // The wrapper is created here so CurrentTransaction's setter and the public notes tab
            // always have an instance to write to and bind to.
            PublicNotes =
                new DataWrapper<string>(
                    this,
                    _publicNotesChangeArgs);

            _currentAuditNumType = AuditNumType.ProductOrder;

            _currentProdTransType = ProductTransactionType.Order;

            // The false argument is passed straight to GetProductLocations; its meaning is decided
            // by that method.
            _locations = new ObservableCollection<DOProductLocation>(CurrentClientHelper.ClientProducts.GetProductLocations(false));

            // The match is written to the backing field, not SelectedToLocation, so the setter's
            // side effects do not run during construction. Those side effects are disabling the
            // picker and opening the transaction dialog. A user with DefaultLocationID 0, or with
            // no matching location, starts with no destination.
            var user = CurrentUserSession.StaffMember;
            if (user != null && user.DefaultLocationID != 0)
            {
                foreach (var i in Locations)
                {
                    if (i.ProductLocationID == user.DefaultLocationID)
                    {
                        _selectedToLocation = i;
                        break;
                    }
                }
            }

        }

        #endregion

        #region DeleteLineCommand

        /// <summary>
        /// Deleting needs a selected line; the getter of SelectedTransactionLine falls back to the
        /// first line, so this is false only while the list is empty.
        /// </summary>
        bool CanExecuteDeleteLineCommand
        {
            get { return SelectedTransactionLine != null; }
        }

        public SimpleCommand<object, object> DeleteLineCommand
        {
            get;
            private set;
        }

        /// <summary>
        /// Removes the selected line and reruns CalculateTaxTotals so the displayed totals no
        /// longer include it.
        /// </summary>
        void ExecuteDeleteLineCommand()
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
                // Every catch block in this class shows the exception message to the user and logs
                // it under the Business category.
                ExceptionHelper.CheckExceptionType(ex, typeof(GlobalException));

                _messageBoxService.ShowError(ex.Message);
                CurrentClientHelper.ClientAudit.LogException(ex, EventCategory.Business);
            }
        }

        #endregion

        #region CodeCommand

        bool CanExecuteCodeCommand
        {
            get { return true; }
        }

        public SimpleCommand<object, object> CodeCommand
        {
            get;
            private set;
        }

        /// <summary>
        /// Resolves what was typed into the selected line's ProductCode. It first checks for the
        /// note shortcut, then tries an exact barcode match, and finally opens a product search
        /// dialog prefilled with the text.
        /// </summary>
        void ExecuteCodeCommand()
        {
            try
            {
                string search = SelectedTransactionLine.ProductCode;

                // The comparison is against "/N" and its lower-case form, so " /n " or "/N" after
                // trimming opens the note dialog instead of a product lookup.
                if (search.Trim() == "/N" || search.Trim() == "/N".ToLower())
                {
                    InsertNoteCommand.Execute(true);
                    return;
                }

                List<DOProduct> prods = CurrentClientHelper.ClientProducts.GetProductsByBarcode(search);

                // A barcode is taken directly only when exactly one product matches and the text
                // is not blank. For example, a code shared by two products falls through to the
                // search dialog.
                if ((prods != null && prods.Count == 1) && !string.IsNullOrWhiteSpace(search))
                {
                    SetChosenProduct(prods[0]);
                }
                else
                {
                    long productResults;
                    // A paged search for page 1 with 10 rows is used only to obtain the total
                    // match count in productResults. When it is 0, nothing happens and the line
                    // keeps the typed text.
                    CurrentClientHelper.ClientProducts.SearchProductsPaged(true, true, search, 1, 10, out productResults, LookupGridType.ProductProductService);

                    //Do not use the event aggregator to notify the calling VM by sending the search parameter because it means that the ViewModel is a Monolith

                    if (productResults > 0)
                    {

                        // Assigning null makes the ProductLookupVM getter build a fresh lookup on
                        // the next read. That lookup is already typed for products, set to auto
                        // close and has had its lookup command run, so the search string below
                        // goes into a new instance.
                        this.ProductLookupVM = null;
                        this.ProductLookupVM.EntityLookup.SearchString(search);

                        var result = _uiVisualizerService.ShowDialog("Common.EntityLookupSearchView", ProductLookupVM);

                        if (result.HasValue && result.Value == true)
                        {
                            // Entity is written from the lookup's result before the cast, so
                            // SetChosenProduct receives the row the user picked in the dialog.
                            ProductLookupVM.Entity = ProductLookupVM.EntityLookup.GetEntity();

                            SetChosenProduct((DOProduct)ProductLookupVM.Entity);
                        }
                    }
                }

            }
            catch (Exception ex)
            {
                ExceptionHelper.CheckExceptionType(ex, typeof(GlobalException));

                _messageBoxService.ShowError(ex.Message);
                CurrentClientHelper.ClientAudit.LogException(ex, EventCategory.Business);
            }
        }

        #endregion

        #region SaveCommand

        bool CanExecuteSaveCommand
        {
            get { return true; }
        }

        public SimpleCommand<object, object> SaveCommand
        {
            get;
            private set;
        }

        /// <summary>
        /// Saving without posting. The workspace closes only when SaveOrProcessTransaction reports
        /// success, so a stale or locked transaction leaves the screen open with its edits.
        /// </summary>
        void ExecuteSaveCommand()
        {
            try
            {
                if (SaveOrProcessTransaction(false))
                {
                    _messageBoxService.ShowInformation("The product transaction saved successfully");

                    CloseWorkSpaceCommand.Execute(true);
                }
            }
            catch (Exception ex)
            {
                ExceptionHelper.CheckExceptionType(ex, typeof(GlobalException));

                _messageBoxService.ShowError(ex.Message);
                CurrentClientHelper.ClientAudit.LogException(ex, EventCategory.Business);
            }
        }

        #endregion

        #region ProcessCommand

        bool CanExecuteProcessCommand
        {
            get { return true; }
        }

        public SimpleCommand<object, object> ProcessCommand
        {
            get;
            private set;
        }

        /// <summary>
        /// Saves first and then posts the transaction. If the save step returns false, for example
        /// on a stale version, nothing is posted.
        /// </summary>
        void ExecuteProcessCommand()
        {
            try
            {
                if (SaveOrProcessTransaction(true))
                {
                    //These are set from the SaveTransactionsAndLines method, but need to be set here too
                    //to ensure the process evaluates all the lines added
                    CurrentTransaction.TransactionLines = TransactionLines.ToList();

                    // Posting runs only after the save succeeded, so CurrentTransaction here is
                    // the object returned by SaveProductTransactionAndLinesAtomic with the lines
                    // reattached above.
                    CurrentClientHelper.ClientProducts.PostOrderProductAtomic(CurrentTransaction);

                    _messageBoxService.ShowInformation("The product transaction was processed successfully");

                    CloseWorkSpaceCommand.Execute(true);
                }
            }
            catch (Exception ex)
            {
                ExceptionHelper.CheckExceptionType(ex, typeof(GlobalException));

                _messageBoxService.ShowError(ex.Message);
                CurrentClientHelper.ClientAudit.LogException(ex, EventCategory.Business);
            }
        }

        #endregion

        #region SelectProductPricingCommand

        bool CanExecuteSelectProductPricingCommand
        {
            get { return true; }
        }

        public SimpleCommand<object, object> SelectProductPricingCommand
        {
            get;
            private set;
        }

        /// <summary>
        /// Lets the user pick one of the product's pricing levels for the selected line. The line
        /// is recalculated with that exclusive price as its rate.
        /// </summary>
        void ExecuteSelectProductPricingCommand()
        {
            try
            {
                if (SelectedTransactionLine != null && SelectedTransactionLine.ProductObject != null)
                {
                    //Retrieve the product to make sure it has all it's parents and children
                    SelectProductPricingVM = null;
                    // The product is fetched again by code rather than reusing the line's
                    // ProductObject, so the pricing dialog works on a freshly loaded product.
                    SelectProductPricingVM.CurrentProduct =
                        CurrentClientHelper.ClientProducts.GetProductByProductCode(SelectedTransactionLine.ProductObject.ProductCode);

                    SelectProductPricingVM.RecalculateAllPricingLevels();

                    var result = _uiVisualizerService.ShowDialog("Common.GenericWindow", SelectProductPricingVM);

                    if (result.HasValue && result.Value == true)
                    {
                        // PriceExclusive is converted to double because line rates are doubles.
                        // Recalculate runs before the totals so CalculateTaxTotals reads the new
                        // line total.
                        SelectedTransactionLine.Rate = Convert.ToDouble(SelectProductPricingVM.SelectedPricingLevel.PriceExclusive);
                        SelectedTransactionLine.Recalculate();

                        CalculateTaxTotals();
                        // Choosing a price on the last row appends a new blank row, so there is
                        // always an empty line to type into.
                        CheckIfLastLine();
                    }
                }
            }
            catch (Exception ex)
            {
                ExceptionHelper.CheckExceptionType(ex, typeof(GlobalException));

                _messageBoxService.ShowError(ex.Message);
                CurrentClientHelper.ClientAudit.LogException(ex, EventCategory.Business);
            }
        }

        #endregion

        #region GLLookupCommand

        bool CanExecuteGLLookupCommand
        {
            get { return true; }
        }

        public SimpleCommand<object, object> GLLookupCommand
        {
            get;
            private set;
        }

        /// <summary>
        /// Searches GL codes using the selected line's current code as the search text. The chosen
        /// GL code is written back into that line's ProductCode.
        /// </summary>
        void ExecuteGLLookupCommand()
        {
            try
            {
                string search = SelectedTransactionLine.ProductCode;
                // Nulling forces the GLLookupVM getter to build a new lookup of type GLCode before
                // the workspace is added and the search is set.
                GLLookupVM = null;
                GLLookupVM.EntityLookup.AddWorkspace();//create a new tab
                GLLookupVM.EntityLookup.SearchString(search);

                var result = _uiVisualizerService.ShowDialog("Common.EntityLookupSearchView", GLLookupVM);

                if (result.HasValue && result.Value == true)
                {
                    SelectedTransactionLine.ProductCode = GLLookupVM.EntityLookup.GetEntityCode();
                }
            }
            catch (Exception ex)
            {
                ExceptionHelper.CheckExceptionType(ex, typeof(GlobalException));

                _messageBoxService.ShowError(ex.Message);
                CurrentClientHelper.ClientAudit.LogException(ex, EventCategory.Business);
            }
        }

        #endregion

        #region InsertNoteCommand

        bool CanExecuteInsertNoteCommand
        {
            get { return true; }
        }

        public SimpleCommand<object, object> InsertNoteCommand
        {
            get;
            private set;
        }

        /// <summary>
        /// Turns the selected line into a free-text note line. It is reached directly or from
        /// CodeCommand when "/N" is typed.
        /// </summary>
        void ExecuteInsertNoteCommand()
        {
            try
            {
                // A fresh note dialog each time, so text from an earlier note is not shown again.
                TransactionLineNoteVM = null;
                TransactionLineNoteVM.CurrentViewMode = ViewMode.Add;
                TransactionLineNoteVM.DisplayName = "Enter Note";

                var result = _uiVisualizerService.ShowDialog("Common.GenericWindow", TransactionLineNoteVM);

                if (result.HasValue && result.Value == true)
                {
                    // The same text goes into both the description and the notes. The code is set
                    // to "/N" and the type to Note, with quantity and rate 0. After Recalculate
                    // the line therefore adds nothing to the transaction amount.
                    SelectedTransactionLine.ProductDescription = TransactionLineNoteVM.Description.DataValue;
                    SelectedTransactionLine.Notes = TransactionLineNoteVM.Description.DataValue;
                    SelectedTransactionLine.ProductCode = "/N";
                    SelectedTransactionLine.TransactionLineType = ProductTransactionLineType.Note;
                    SelectedTransactionLine.Quantity = 0;
                    SelectedTransactionLine.Rate = 0;
                    SelectedTransactionLine.Recalculate();

                    CalculateTaxTotals();
                }
            }
            catch (Exception ex)
            {
                ExceptionHelper.CheckExceptionType(ex, typeof(GlobalException));

                _messageBoxService.ShowError(ex.Message);
                CurrentClientHelper.ClientAudit.LogException(ex, EventCategory.Business);
            }
        }

        #endregion

        #region ShowAllSavedTransactionsCommand

        bool CanExecuteShowAllSavedTransactionsCommand
        {
            get { return true; }
        }

        public SimpleCommand<object, object> ShowAllSavedTransactionsCommand
        {
            get;
            private set;
        }

        /// <summary>
        /// Opens the list of saved order transactions without a location filter. Its result goes
        /// through the same handler as the dialog opened from SelectedToLocation.
        /// </summary>
        void ExecuteShowAllSavedTransactionsCommand()
        {
            try
            {
                ManageLocationTransactionsVM = new ManageOrderProductsTransactionsViewModel(true, false);

                var result = _uiVisualizerService.ShowDialog("Common.GenericWindow", ManageLocationTransactionsVM);

                TransactionSelection_Completed(result);
            }
            catch (Exception ex)
            {
                ExceptionHelper.CheckExceptionType(ex, typeof(GlobalException));

                _messageBoxService.ShowError(ex.Message);
                CurrentClientHelper.ClientAudit.LogException(ex, EventCategory.Business);
            }
        }

        #endregion

        #region SerialNumberCommand

        bool CanExecuteSerialNumberCommand
        {
            get { return true; }
        }

        public SimpleCommand<object, object> SerialNumberCommand
        {
            get;
            private set;
        }

        /// <summary>
        /// Prompts for a serial number and stores it on the selected line. Cancelling leaves the
        /// line's existing serial number unchanged.
        /// </summary>
        void ExecuteSerialNumberCommand()
        {
            try
            {
                EnterDescriptionViewModel vm = new EnterDescriptionViewModel();
                vm.DisplayName = "Serial Number";

                var result = _uiVisualizerService.ShowDialog("Common.GenericWindow", vm);

                if (result.HasValue && result.Value == true)
                {
                    SelectedTransactionLine.SerialNumber = vm.Description.DataValue;
                }
            }
            catch (Exception ex)
            {
                ExceptionHelper.CheckExceptionType(ex, typeof(GlobalException));

                _messageBoxService.ShowError(ex.Message);
                CurrentClientHelper.ClientAudit.LogException(ex, EventCategory.Business);
            }
        }

        #endregion

        #region TestCommand

        bool CanExecuteTestCommand
        {
            get { return true; }
        }

        public SimpleCommand<object, object> TestCommand
        {
            get;
            private set;
        }

        void ExecuteTestCommand()
        {
            try
            {
                System.Diagnostics.Debugger.Launch();

                if (SelectedTransactionLine.ProductObject != null)
                {
                    bool ss = SelectedTransactionLine.ProductObject.TrackSoldSerialNumbers;
                }
            }
            catch (Exception ex)
            {
                ExceptionHelper.CheckExceptionType(ex, typeof(GlobalException));

                _messageBoxService.ShowError(ex.Message);
                CurrentClientHelper.ClientAudit.LogException(ex, EventCategory.Business);
            }
        }

        #endregion

        /// <summary>
        /// Public notes
        /// </summary>

        #region PublicNotesVM

        CombinedNotesViewModel _publicNotesViewModel;
        /// <summary>
        /// The notes child view model stays null until the PublicNotes tab is first selected, when
        /// ProductManualSaleTab creates it.
        /// </summary>
        public static readonly PropertyChangedEventArgs _publicNotesViewModelEventArgs =
            ObservableHelper.CreateArgs<OrderProductsViewModel>(x => x.PublicNotesVM);

        public CombinedNotesViewModel PublicNotesVM
        {
            get { return _publicNotesViewModel; }
            set
            {
                if (_publicNotesViewModel == value) return;
                _publicNotesViewModel = value;

                NotifyPropertyChanged(_publicNotesViewModelEventArgs);
            }
        }

        #endregion

        #region PublicNotes

        /// <summary>
        /// The wrapper shares this instance's change notification. CombinedNotesViewModel is later
        /// given the same wrapper, so both edit one value.
        /// </summary>
        readonly static PropertyChangedEventArgs _publicNotesChangeArgs =
            ObservableHelper.CreateArgs<OrderProductsViewModel>(x => x.PublicNotes);

        DataWrapper<string> _publicNotes;
        /// <summary>
        /// Holds the notes text between CurrentTransaction and the notes tab.
        /// SaveTransactionsAndLines copies it back, storing "-" when it is empty.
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

        #endregion

        #region TransactionLineNoteVM

        EnterDescriptionViewModel _transactionLineNoteVM;
        public static readonly PropertyChangedEventArgs _transactionLineNoteVMEventArgs =
            InfObservableHelper.CreateArgs<OrderProductsViewModel>(x => x.TransactionLineNoteVM);

        /// <summary>
        /// The note dialog is created on first read; InsertNoteCommand sets it to null to get a new
        /// one for each note.
        /// </summary>
        public EnterDescriptionViewModel TransactionLineNoteVM
        {
            get
            {
                if (_transactionLineNoteVM == null)
                    _transactionLineNoteVM = new EnterDescriptionViewModel();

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

        #region Locations

        ObservableCollection<DOProductLocation> _locations;
        public static readonly PropertyChangedEventArgs _locationsEventArgs =
            ObservableHelper.CreateArgs<OrderProductsViewModel>(x => x.Locations);

        /// <summary>
        /// Source list for both location pickers, filled once in the constructor.
        /// </summary>
        public ObservableCollection<DOProductLocation> Locations
        {
            get { return _locations; }
            set
            {
                if (_locations == value) return;
                _locations = value;

                NotifyPropertyChanged(_locationsEventArgs);
            }
        }

        #endregion

        #region SelectedFromLocation

        DOProductLocation _selectedFromLocation;
        public static readonly PropertyChangedEventArgs _selectedFromLocationEventArgs =
            InfObservableHelper.CreateArgs<OrderProductsViewModel>(x => x.SelectedFromLocation);

        /// <summary>
        /// Choosing a source location locks the source picker, enables the lines, and copies the
        /// location and its address into FromVM.
        /// </summary>
        public DOProductLocation SelectedFromLocation
        {
            get
            {
                return _selectedFromLocation;
            }
            set
            {
                if (_selectedFromLocation == value) return;
                _selectedFromLocation = value;

                FromLocationIsEnabled = false;
                TransactionLinesIsEnabled = true;

                FromVM.CurrentLocation = value;
                FromVM.ContactDetail = value.AddressDetail;

                NotifyPropertyChanged(_selectedFromLocationEventArgs);
            }
        }

        #endregion

        #region SelectedToLocation

        DOProductLocation _selectedToLocation;
        public static readonly PropertyChangedEventArgs _selectedToLocationEventArgs =
            InfObservableHelper.CreateArgs<OrderProductsViewModel>(x => x.SelectedToLocation);

        /// <summary>
        /// Choosing a destination locks the destination picker. Unless SilentLocationChange is set,
        /// it fills ToVM and opens the transaction chooser for that location, then loads the chosen
        /// transaction.
        /// </summary>
        public DOProductLocation SelectedToLocation
        {
            get
            {
                return _selectedToLocation;
            }
            set
            {
                if (_selectedToLocation == value) return;
                _selectedToLocation = value;

                ToLocationIsEnabled = false;

                // Check if the we want to cause notification of other
                // objects or not
                if (!SilentLocationChange)
                {
                    ToVM.CurrentLocation = value;
                    ToVM.ContactDetail = value.AddressDetail;

                    // The chooser receives the selected location, unlike the unfiltered one opened
                    // by ShowAllSavedTransactionsCommand.
                    ManageLocationTransactionsVM = new ManageOrderProductsTransactionsViewModel(value);

                    var result = _uiVisualizerService.ShowDialog("Common.GenericWindow", ManageLocationTransactionsVM);
                    TransactionSelection_Completed(result);
                }

                NotifyPropertyChanged(_selectedToLocationEventArgs);
            }
        }

        #endregion

        #region FromVM

        ProductLocationContactViewModel _fromVM;

        public static readonly PropertyChangedEventArgs _fromVMEventArgs =
            InfObservableHelper.CreateArgs<OrderProductsViewModel>(x => x.FromVM);

        /// <summary>
        /// Created on first read, so callers such as the location setters never see null.
        /// </summary>
        public ProductLocationContactViewModel FromVM
        {
            get { return _fromVM ?? (_fromVM = new ProductLocationContactViewModel()); }
            set
            {
                if (_fromVM == value) return;
                _fromVM = value;

                NotifyPropertyChanged(_fromVMEventArgs);
            }
        }

        #endregion

        #region ToVM

        ProductLocationContactViewModel _toVM;

        public static readonly PropertyChangedEventArgs _toVMEventArgs =
            InfObservableHelper.CreateArgs<OrderProductsViewModel>(x => x.ToVM);

        /// <summary>
        /// Created on first read, like FromVM; it holds the destination location and its contact
        /// detail.
        /// </summary>
        public ProductLocationContactViewModel ToVM
        {
            get { return _toVM ?? (_toVM = new ProductLocationContactViewModel()); }
            set
            {
                if (_toVM == value) return;
                _toVM = value;

                NotifyPropertyChanged(_toVMEventArgs);
            }
        }

        #endregion

        #region ManageLocationTransactionsVM

        ManageOrderProductsTransactionsViewModel _manageLocationTransactionsVM;
        public static readonly PropertyChangedEventArgs _manageLocationTransactionsVMEventArgs =
            InfObservableHelper.CreateArgs<OrderProductsViewModel>(x => x.ManageLocationTransactionsVM);

        /// <summary>
        /// Holds the most recent transaction chooser. TransactionSelection_Completed reads its
        /// ButtonSelection and SelectedTransaction after the dialog closes.
        /// </summary>
        public ManageOrderProductsTransactionsViewModel ManageLocationTransactionsVM
        {
            get
            {
                return _manageLocationTransactionsVM;
            }
            set
            {
                if (_manageLocationTransactionsVM == value) return;
                _manageLocationTransactionsVM = value;

                NotifyPropertyChanged(_manageLocationTransactionsVMEventArgs);
            }
        }

        #endregion

        #region SilentLocationChange

        /// <summary>
        /// Set to true by TransactionSelection_Completed while it loads a transaction, and set back
        /// to false when it finishes.
        /// </summary>
        bool _silentLocationChange;
        public static readonly PropertyChangedEventArgs _silentLocationChangeEventArgs =
            InfObservableHelper.CreateArgs<OrderProductsViewModel>(x => x.SilentLocationChange);

        /// <summary>
        /// If true, the setting of the Selected(From/To)Location property will not cause notification
        /// to other data objects such as FromVM, ToVM etc
        /// </summary>
        public bool SilentLocationChange
        {
            get
            {
                return _silentLocationChange;
            }
            set
            {
                if (_silentLocationChange == value) return;
                _silentLocationChange = value;

                NotifyPropertyChanged(_silentLocationChangeEventArgs);
            }
        }

        #endregion

        #region FromLocationIsEnabled

        bool _fromLocationIsEnabled;
        public static readonly PropertyChangedEventArgs _fromLocationIsEnabledEventArgs =
            InfObservableHelper.CreateArgs<OrderProductsViewModel>(x => x.FromLocationIsEnabled);

        public bool FromLocationIsEnabled
        {
            get
            {
                return _fromLocationIsEnabled;
            }
            set
            {
                if (_fromLocationIsEnabled == value) return;
                _fromLocationIsEnabled = value;

                NotifyPropertyChanged(_fromLocationIsEnabledEventArgs);
            }
        }

        #endregion

        #region ToLocationIsEnabled

        bool _toLocationIsEnabled;
        public static readonly PropertyChangedEventArgs _toLocationIsEnabledEventArgs =
            InfObservableHelper.CreateArgs<OrderProductsViewModel>(x => x.ToLocationIsEnabled);

        public bool ToLocationIsEnabled
        {
            get
            {
                return _toLocationIsEnabled;
            }
            set
            {
                if (_toLocationIsEnabled == value) return;
                _toLocationIsEnabled = value;

                NotifyPropertyChanged(_toLocationIsEnabledEventArgs);
            }
        }

        #endregion

        string _taxInclusiveText;
        public static readonly PropertyChangedEventArgs _taxInclusiveTextEventArgs =
         ObservableHelper.CreateArgs<AddEditProductViewModel>(vm => vm.TaxInclusiveText);

        /// <summary>
        /// Built on first read from the configured tax name. For example, a tax name of "VAT" gives
        /// "VAT Inclusive". It is assigned through the setter, so a change notification is raised
        /// on that first read.
        /// </summary>
        public string TaxInclusiveText
        {
            get
            {
                if (_taxInclusiveText == null)
                {
                    string taxText = CurrentApplicationSettingContext.Financials_TaxName;

                    TaxInclusiveText = string.Format("{0} Inclusive", taxText);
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

        #region TaxExclusiveText

        string _taxExclusiveText;
        public static readonly PropertyChangedEventArgs _taxExclusiveTextEventArgs =
            ObservableHelper.CreateArgs<AddEditProductViewModel>(vm => vm.TaxExclusiveText);

        /// <summary>
        /// Same lazy pattern as TaxInclusiveText, producing "&lt;tax name&gt; Exclusive".
        /// </summary>
        public string TaxExclusiveText
        {
            get
            {
                if (_taxExclusiveText == null)
                {
                    string taxText = CurrentApplicationSettingContext.Financials_TaxName;

                    TaxExclusiveText = string.Format("{0} Exclusive", taxText);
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

        #endregion

        #region TaxText

        string _taxText;
        public static readonly PropertyChangedEventArgs _taxTextEventArgs =
            InfObservableHelper.CreateArgs<OrderProductsViewModel>(x => x.TaxText);

        /// <summary>
        /// Reads the tax name once into the backing field without raising a notification; later
        /// changes come only through the setter.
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
                if (_taxText == value) return;
                _taxText = value;

                NotifyPropertyChanged(_taxTextEventArgs);
            }
        }

        #endregion

        #region TotalTaxExclusive

        decimal _totalTaxExclusive;
        public static readonly PropertyChangedEventArgs _totalTaxExclusiveEventArgs =
            InfObservableHelper.CreateArgs<OrderProductsViewModel>(x => x.TotalTaxExclusive);

        /// <summary>
        /// Sum of line totals for lines that have a product, as computed by CalculateTaxTotals.
        /// </summary>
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

        #endregion

        #region TotalTaxInclusive

        decimal _totalTaxInclusive;
        public static readonly PropertyChangedEventArgs _totalTaxInclusiveEventArgs =
            InfObservableHelper.CreateArgs<OrderProductsViewModel>(x => x.TotalTaxInclusive);

        /// <summary>
        /// Exclusive total plus TotalTax, set last in CalculateTaxTotals.
        /// </summary>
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

        #endregion

        #region TotalTax

        decimal _totalTax;
        public static readonly PropertyChangedEventArgs _totalTaxEventArgs =
            InfObservableHelper.CreateArgs<OrderProductsViewModel>(x => x.TotalTax);

        /// <summary>
        /// Accumulated per line in CalculateTaxTotals. The property is assigned repeatedly while
        /// that loop runs, and each assignment raises a notification.
        /// </summary>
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

        #endregion

        #region CurrentTransaction

        DOProductTransaction _currentTransaction;
        public static readonly PropertyChangedEventArgs _currentTransactionEventArgs =
        InfObservableHelper.CreateArgs<OrderProductsViewModel>(x => x.CurrentTransaction);

        /// <summary>
        /// The transaction being edited. Its setter assumes a non-null value, because it reads
        /// value.PublicNotes to refresh the notes wrapper. Blank notes become an empty string.
        /// </summary>
        public DOProductTransaction CurrentTransaction
        {
            get { return _currentTransaction; }
            set
            {
                if (_currentTransaction == value) return;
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

        #endregion

        #region TransactionLines

        ObservableCollection<DOProductTransactionLine> _transactionLines;
        public static readonly PropertyChangedEventArgs _transactionLinesEventArgs =
        InfObservableHelper.CreateArgs<OrderProductsViewModel>(x => x.TransactionLines);

        /// <summary>
        /// On first read the getter creates the collection and tries to add one blank line.
        /// AddNewTransactionLine adds nothing while CurrentTransaction is null, so before a
        /// transaction is chosen the list is empty.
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
                if (_transactionLines == value) return;
                _transactionLines = value;

                // Lines loaded from storage may carry only a product code. Each line missing its
                // product object gets it looked up here, so later code such as SetChosenProduct's
                // pricing and serial checks can use ProductObject.
                foreach (DOProductTransactionLine tranLine in _transactionLines)
                {
                    if (tranLine.ProductObject == null && !string.IsNullOrWhiteSpace(tranLine.ProductCode))
                    {
                        tranLine.ProductObject = CurrentClientHelper.ClientProducts.GetProductByProductCode(tranLine.ProductCode);
                    }
                }

                NotifyPropertyChanged(_transactionLinesEventArgs);
            }
        }

        #endregion

        #region SelectedTransactionLine

        DOProductTransactionLine _selectedTransactionLine;
        public static readonly PropertyChangedEventArgs _selectedTransactionLineEventArgs =
        InfObservableHelper.CreateArgs<OrderProductsViewModel>(x => x.SelectedTransactionLine);

        /// <summary>
        /// When nothing is selected the getter returns the first line and remembers it. Commands
        /// acting on the selected line therefore work on row one by default.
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
                if (_selectedTransactionLine == value) return;
                _selectedTransactionLine = value;

                NotifyPropertyChanged(_selectedTransactionLineEventArgs);
            }
        }

        #endregion

        #region TransactionLinesIsEnabled

        bool _transactionLinesIsEnabled;
        public static readonly PropertyChangedEventArgs _transactionLinesIsReadOnlyEventArgs =
            InfObservableHelper.CreateArgs<OrderProductsViewModel>(x => x.TransactionLinesIsEnabled);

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

        #region ProductLookupVM

        EntityLookupViewModel _productLookupVM;
        public static readonly PropertyChangedEventArgs _productLookupVMEventArgs =
            InfObservableHelper.CreateArgs<OrderProductsViewModel>(x => x.ProductLookupVM);

        /// <summary>
        /// The first read creates a product lookup and runs its lookup command at once. Nulling the
        /// property and reading it again therefore produces an already-loaded lookup.
        /// </summary>
        public EntityLookupViewModel ProductLookupVM
        {
            get
            {
                if (_productLookupVM == null)
                {
                    _productLookupVM = new EntityLookupViewModel();
                    _productLookupVM.EntityLookupType = LookupGridType.ProductProductService;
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

        #region SelectProductPricingVM

        SelectProductPricingViewModel _selectProductPricingVM;
        public static readonly PropertyChangedEventArgs _selectProductPricingVMEventArgs =
            InfObservableHelper.CreateArgs<OrderProductsViewModel>(x => x.SelectProductPricingVM);

        /// <summary>
        /// Created on first read; ExecuteSelectProductPricingCommand sets it to null to start each
        /// pricing dialog fresh.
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
                if (_selectProductPricingVM == value) return;
                _selectProductPricingVM = value;

                NotifyPropertyChanged(_selectProductPricingVMEventArgs);
            }
        }

        #endregion

        #region GLLookupVM

        EntityLookupViewModel _glLookupVM;
        public static readonly PropertyChangedEventArgs _glLookupVMEventArgs =
            InfObservableHelper.CreateArgs<OrderProductsViewModel>(x => x.GLLookupVM);

        /// <summary>
        /// Created on first read with the GLCode lookup type; reset to null by GLLookupCommand
        /// before each use.
        /// </summary>
        public EntityLookupViewModel GLLookupVM
        {
            get
            {
                if (_glLookupVM == null)
                {
                    _glLookupVM = new EntityLookupViewModel();
                    _glLookupVM.EntityLookupType = LookupGridType.GLCode;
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

        #region NumberGeneratorVM

        AutoGenerateNumberViewModel _orderNumberVM;
        public static readonly PropertyChangedEventArgs _orderNumberVMEventArgs =
            InfObservableHelper.CreateArgs<OrderProductsViewModel>(x => x.OrderNumberVM);

        /// <summary>
        /// Generator for the order number, typed with _currentAuditNumType. The Edit branch of
        /// TransactionSelection_Completed seeds it with the loaded order number, and
        /// SaveTransactionsAndLines reads it back into the transaction.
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

        #region Methods

        /// <summary>
        /// Appends a blank row when the selected line is the last one, so entry can continue on a
        /// new row.
        /// </summary>
        public void CheckIfLastLine()
        {
            //Check if the current line is the last line and then add a new one
            if ((SelectedTransactionLine != null) && (SelectedTransactionLine == TransactionLines.Last()))
            {
                AddNewTransactionLine();
            }
        }

        /// <summary>
        /// Creates a line tied to the current transaction's ID and appends it at the end, with the
        /// configured default quantity. It does nothing while no transaction is loaded.
        /// </summary>
        public void AddNewTransactionLine()
        {
            if (CurrentTransaction != null)
            {
                // Note we need to create the transaction line heirarchy manually
                DOProductTransactionLine tranLine =
                    CurrentClientHelper.ClientProducts.CreateProductTransactionLine(CurrentTransaction.ProductTransactionID);

                tranLine.Quantity = CurrentApplicationSettingContext.Products_DefaultInvoiceQuantity;

                TransactionLines.Insert(TransactionLines.Count, tranLine);
            }
        }

        /// <summary>
        /// Recomputes the three totals from all lines. Lines with a ProductIDReference of 0 are
        /// skipped. Tax per line is the line total divided by 100, times the line's tax rate. For
        /// example, a line total of 200 at rate 15 gives 2 × 15 = 3 tax. The exclusive total is
        /// then 200 and the inclusive total 203. A product line with no tax rate shows an error and
        /// adds only its exclusive amount.
        /// </summary>
        public void CalculateTaxTotals()
        {
            // Exclusive amounts are summed as double, matching the line totals, and converted to
            // decimal once at the end.
            double totalTaxExclusive = 0.0;
            TotalTax = 0.0M;

            foreach (DOProductTransactionLine tranLine in TransactionLines)
            {
                if (tranLine.ProductIDReference != 0)
                {
                    totalTaxExclusive += tranLine.TransactionLineTotal;

                    if (tranLine.TaxRateObject != null)
                    {
                        // The division by 100 happens in double before the conversion to decimal;
                        // the product with the rate is then taken in decimal.
                        TotalTax += (Convert.ToDecimal(tranLine.TransactionLineTotal / 100)) * Convert.ToDecimal(tranLine.TaxRateObject.Rate);
                    }
                    else
                    {
                        _messageBoxService.ShowError("There was a problem retrieving the tax rate.");
                    }
                }
            }

            TotalTaxExclusive = (decimal)totalTaxExclusive;
            TotalTaxInclusive = TotalTaxExclusive + TotalTax;
        }

        private void RefreshLocations()
        {
            Locations = new ObservableCollection<DOProductLocation>(CurrentClientHelper.ClientProducts.GetProductLocations(false));
        }

        /// <summary>
        /// Applies the chooser's result only when the dialog returned true. Add starts a new
        /// transaction, Edit loads the selected one, and None changes nothing. SilentLocationChange
        /// is raised around the work and cleared afterwards.
        /// </summary>
        private void TransactionSelection_Completed(bool? result)
        {
            if (result.HasValue && result.Value == true)
            {
                SilentLocationChange = true;

                switch (ManageLocationTransactionsVM.ButtonSelection)
                {
                    case ManageBaseProductsTransactionsViewModel.TransactionOption.Add:
                        {
                            // CurrentTransaction must be set before AddNewTransactionLine, because
                            // that method adds nothing while the transaction is null.
                            CurrentTransaction = CurrentClientHelper.ClientProducts.CreateProductTransaction(_currentProdTransType);

                            // An empty collection is assigned first and then given one blank line.
                            // The totals are recomputed so values from a previous transaction are
                            // cleared.
                            TransactionLines = new ObservableCollection<DOProductTransactionLine>();
                            AddNewTransactionLine();
                            CalculateTaxTotals();

                            TransactionLinesIsEnabled = true;
                            FromLocationIsEnabled = true;
                            // A new transaction starts with an empty source address and the
                            // logged-in staff member as seller. The seller's contact detail and
                            // search result are loaded so related displays have data.
                            FromVM.ContactDetail = CurrentClientHelper.ClientSecurity.CreateContactDetail();
                            CurrentTransaction.SoldByStaffMemberObject = CurrentUserSession.StaffMember;
                            CurrentTransaction.SoldByStaffMemberObject.ContactDetail =
                                CurrentClientHelper.ClientSecurity.GetContactDetail(CurrentTransaction.SoldByStaffMemberObject.ContactDetailID);
                            CurrentTransaction.SoldByStaffResult =
                                CurrentClientHelper.ClientStaff.SearchStaffMembers(true, true).FirstOrDefault(x => x.StaffMemberID == CurrentTransaction.SoldByStaffID);



                        }
                        break;
                    case ManageBaseProductsTransactionsViewModel.TransactionOption.Edit:
                        {
                            // For an existing transaction, the seller, the seller's contact detail
                            // and the seller search result are each loaded only when missing.
                            CurrentTransaction = ManageLocationTransactionsVM.SelectedTransaction;
                            if (CurrentTransaction.SoldByStaffMemberObject == null)
                            {
                                CurrentTransaction.SoldByStaffMemberObject = CurrentClientHelper.ClientStaff.GetStaffMember(CurrentTransaction.SoldByStaffID);
                            }

                            if (CurrentTransaction.SoldByStaffMemberObject.ContactDetail == null)
                            {
                                CurrentTransaction.SoldByStaffMemberObject.ContactDetail =
                                    CurrentClientHelper.ClientSecurity.GetContactDetail(CurrentTransaction.SoldByStaffMemberObject.ContactDetailID);

                            }

                            if (CurrentTransaction.SoldByStaffResult == null)
                            {
                                CurrentTransaction.SoldByStaffResult =
                              CurrentClientHelper.ClientStaff.SearchStaffMembers(true, true).FirstOrDefault(x => x.StaffMemberID == CurrentTransaction.SoldByStaffID);
                            }

                            // The display name falls back silently when the seller or staff code
                            // cannot be read; any exception here is swallowed so loading
                            // continues.
                            try
                            {
                                CurrentTransaction.DisplayName = CurrentTransaction.SoldByStaffMemberObject.StaffCode;
                            }
                            catch { }

                            // Lines already attached to the selected transaction are reused.
                            // Otherwise they are loaded by transaction ID.
                            if (ManageLocationTransactionsVM.SelectedTransaction.TransactionLines != null)
                            {
                                TransactionLines = new ObservableCollection<DOProductTransactionLine>(ManageLocationTransactionsVM.SelectedTransaction.TransactionLines);
                            }
                            else
                            {
                                TransactionLines = new ObservableCollection<DOProductTransactionLine>(
                                    CurrentClientHelper.ClientProducts.GetProductTransactionLinesByTransactionID(ManageLocationTransactionsVM.SelectedTransaction.ProductTransactionID));

                                // Reloaded lines get their rate reset to cost and their total
                                // recomputed. For example, cost 12.5 with quantity 4 gives rate
                                // 12.5 and total 50. The constructor sets the type to Order, so
                                // this branch runs for this screen.
                                if ((_currentProdTransType == ProductTransactionType.Order) || (_currentProdTransType == ProductTransactionType.ManualSale))
                                {
                                    foreach (DOProductTransactionLine tranLine in TransactionLines)
                                    {
                                        tranLine.Rate = tranLine.Cost;

                                        tranLine.TransactionLineTotal = tranLine.Rate * tranLine.Quantity;
                                    }
                                }
                            }
                            // A blank row is appended after the loaded lines so more can be
                            // entered, then totals are rebuilt from the loaded values.
                            AddNewTransactionLine();
                            CalculateTaxTotals();

                            // If no seller result was found by staff ID, a staff member whose
                            // contact detail ID equals the transaction's source address ID is
                            // tried instead.
                            if (CurrentTransaction.SoldByStaffResult == null)
                            {
                                CurrentTransaction.SoldByStaffResult =
                          CurrentClientHelper.ClientStaff.SearchStaffMembers(true, true).FirstOrDefault(x => x.ContactDetailID == CurrentTransaction.LocationFromAddressID);
                            }

                            // A source address ID above 0 is loaded into FromVM; otherwise a new
                            // empty contact detail is shown.
                            if (CurrentTransaction.LocationFromAddressID > 0)
                            {
                                CurrentTransaction.LocationFromAddressObject = CurrentClientHelper.ClientSecurity.GetContactDetail(CurrentTransaction.LocationFromAddressID);
                                FromVM.ContactDetail = CurrentTransaction.LocationFromAddressObject;
                            }
                            else
                            {
                                FromVM.ContactDetail = CurrentClientHelper.ClientSecurity.CreateContactDetail();
                            }

                            OrderNumberVM.NextAutoNumber = CurrentTransaction.OrderNumber;
                            TransactionLinesIsEnabled = true;
                            FromLocationIsEnabled = true;
                        }
                        break;

                    case ManageBaseProductsTransactionsViewModel.TransactionOption.None:
                        break;

                }

                SilentLocationChange = false;
            }
        }

        /// <summary>
        /// Stores the typed address for the given direction only when it has some content. The
        /// saved ID is written to the matching address ID on CurrentTransaction. None returns
        /// without doing anything.
        /// </summary>
        private void SaveOptionalAddress(ProductLocationDirection locationDirection)
        {
            ProductLocationContactViewModel locationVM = null;

            switch (locationDirection)
            {
                case ProductLocationDirection.From:
                    {
                        locationVM = FromVM;
                        break;
                    }
                case ProductLocationDirection.To:
                    {
                        locationVM = ToVM;
                        break;
                    }
                case ProductLocationDirection.None:
                    return;
                default:
                    break;
            }

            if (locationVM.ContactDetail != null)
            {
                bool fillResult = false;

                DOContactDetail contactDetail = locationVM.ContactDetail;

                if (!String.IsNullOrWhiteSpace(contactDetail.StreetNumber)) fillResult = true;
                if (!String.IsNullOrWhiteSpace(contactDetail.Address1)) fillResult = true;
                if (!String.IsNullOrWhiteSpace(contactDetail.Address2)) fillResult = true;
                if (!String.IsNullOrWhiteSpace(contactDetail.City)) fillResult = true;
                if (!String.IsNullOrWhiteSpace(contactDetail.Suburb)) fillResult = true;

                if (fillResult)
                {
                    // The ID returned by the save is put back on the contact detail, so a later
                    // save of the same detail reuses it.
                    locationVM.ContactDetail.ContactDetailID = CurrentClientHelper.ClientSecurity.SaveContactDetail(locationVM.ContactDetail);

                    if (locationDirection == ProductLocationDirection.From)
                    {
                        CurrentTransaction.LocationFromAddressID = locationVM.ContactDetail.ContactDetailID;
                    }

                    if (locationDirection == ProductLocationDirection.To)
                    {
                        CurrentTransaction.LocationToAddressID = locationVM.ContactDetail.ContactDetailID;
                    }
                }
            }
        }

        /// <summary>
        /// Copies the screen state onto CurrentTransaction and stores the transaction with its
        /// lines in one atomic call. The returned object replaces CurrentTransaction, so later
        /// steps such as posting use the stored version.
        /// </summary>
        private void SaveTransactionsAndLines()
        {
            // Totals are taken from the last CalculateTaxTotals run, not recomputed here.
            CurrentTransaction.TransactionTotal = Convert.ToDouble(TotalTaxExclusive);
            CurrentTransaction.TaxAmount = Convert.ToDouble(TotalTax);

            // The destination and its address ID come from SelectedToLocation, so a destination
            // must be chosen before saving.
            CurrentTransaction.LocationToID = SelectedToLocation.ProductLocationID;
            CurrentTransaction.LocationToAddressID = SelectedToLocation.AddressDetail.ContactDetailID;

            CurrentTransaction.PublicNotes = (string.IsNullOrEmpty(PublicNotes.DataValue) ? "-" : PublicNotes.DataValue);

            CurrentTransaction.OrderNumber = OrderNumberVM.NextAutoNumber;

            CurrentTransaction.TransactionType = _currentProdTransType;
            // Only the source address is saved as an optional address; the destination address ID
            // was set from the location just above.
            SaveOptionalAddress(ProductLocationDirection.From);

            CurrentTransaction.TransactionLines = TransactionLines.ToList();

            // Assigning through the setter also refreshes PublicNotes from the returned
            // transaction.
            CurrentTransaction = CurrentClientHelper.ClientProducts.SaveProductTransactionAndLinesAtomic(CurrentTransaction);
        }

        /// <summary>
        /// Returns true only when the transaction was stored. An existing transaction (ID above 0)
        /// is saved only under a lock and only if its stored version is not newer than the one
        /// being edited. When the lock cannot be acquired or the version is stale, false is
        /// returned and nothing is saved.
        /// </summary>
        private bool SaveOrProcessTransaction(bool isProcess)
        {
            bool result = false;

            using (new WaitCursor())
            {
                // If we are currently editing the order, we must try to acquire the lock again. If this fails,
                // it means we either do not have rights to change it, or another user is already editing it
                if (CurrentTransaction.ProductTransactionID > 0)
                {
                    if (CurrentTransaction != null && CurrentClientHelper.ClientAudit.AcquireLockByObject1(CurrentTransaction, CurrentTransaction.ProductTransactionID, true))
                    {
                        try
                        {
                            var tempTrans =
                                CurrentClientHelper.ClientProducts.GetProductTransactionByID(CurrentTransaction.ProductTransactionID);

                            // A higher stored version means someone saved the transaction after it
                            // was loaded here. For example, a stored version of 5 against a local
                            // version of 4 is reported as stale and not overwritten.
                            if (tempTrans.Version > CurrentTransaction.Version)
                            {
                                _messageBoxService.ShowInformation("The product transaction is stale");
                            }
                            else
                            {
                                SaveTransactionsAndLines();
                                result = true;
                            }
                        }
                        finally
                        {
                            // The lock is released in finally, so a failed save or a stale result
                            // still frees it.
                            CurrentClientHelper.ClientAudit.ReleaseLockByObject1(CurrentTransaction, CurrentTransaction.ProductTransactionID);
                        }
                    }
                }
                else
                {
                    // A new transaction has no stored copy to lock or compare, so it is saved
                    // directly.
                    SaveTransactionsAndLines();
                    result = true;
                }
            }

            return result;
        }

        #region Dissociated Methods

        /// <summary>
        /// Fills the selected line from a chosen product. It sets the product and its reference, a
        /// Standard line type, the transaction ID, and the sell tax group. The tax rate comes from
        /// that group as of the transaction date, and the cost from the product's latest landed
        /// cost.
        /// </summary>
        private void SetChosenProduct(DOProduct product)
        {
            SelectedTransactionLine.ProductObject = product;
            SelectedTransactionLine.TransactionLineType = ProductTransactionLineType.Standard;
            SelectedTransactionLine.ProductTransactionID = CurrentTransaction.ProductTransactionID;
            SelectedTransactionLine.TaxGroupID = SelectedTransactionLine.ProductObject.SellTaxGroupID;

            SelectedTransactionLine.TaxRateObject =
                CurrentClientHelper.ClientFinancial.GetTaxRateByTaxGroupID(SelectedTransactionLine.TaxGroupID, CurrentTransaction.TransactionDate);

            SelectedTransactionLine.ProductIDReference = product.ProductID;
            SelectedTransactionLine.Cost = Convert.ToDouble(product.LatestLandedCost);

            // Populate the pricing
            if (SelectedTransactionLine.ProductObject.PricingLevels == null)
            {
                SelectedTransactionLine.ProductObject.PricingLevels =
                    CurrentClientHelper.ClientProducts.GetProductPricingLevelsByProductID
                        (SelectedTransactionLine.ProductIDReference);
            }

            if (SelectedTransactionLine.ProductObject.PricingLevels != null && SelectedTransactionLine.ProductObject.PricingLevels.Count >= 1)
            {
                SelectedTransactionLine.Rate =
                    Convert.ToDouble(SelectedTransactionLine.ProductObject.PricingLevels.FirstOrDefault().PriceExclusive);
            }

            //Check if a serial number needs to be captured
            if (SelectedTransactionLine.ProductObject.TrackSoldSerialNumbers)
            {
                SerialNumberCommand.Execute(true);
            }
        }

        #endregion

        #region Properties

        /// <summary>
        /// The values 1 and 2 line up with the tab indices cast in CurrentTabIndex, so index 1
        /// means Details and index 2 means PublicNotes.
        /// </summary>
        public enum ProductManualSaleTabs
        {
            Details = 1,
            PublicNotes = 2,
        }

        #region CurrentTabIndex

        int _currentTabIndex;
        public static readonly PropertyChangedEventArgs _currentTabIndexEventArgs =
            ObservableHelper.CreateArgs<OrderProductsViewModel>(vm => vm.CurrentTabIndex);

        /// <summary>
        /// Changing the tab index also sets ProductManualSaleTab by casting the index to the enum,
        /// which can create the notes child view model.
        /// </summary>
        public int CurrentTabIndex
        {
            get { return _currentTabIndex; }
            set
            {
                if (_currentTabIndex == value) return;
                _currentTabIndex = value;
                ProductManualSaleTab = (ProductManualSaleTabs)_currentTabIndex;

                NotifyPropertyChanged(_currentTabIndexEventArgs);
            }
        }

        #endregion


        #region ProductManualSaleTab

        ProductManualSaleTabs _productSettingTab;
        public static readonly PropertyChangedEventArgs _productSettingTabEventArgs =
            ObservableHelper.CreateArgs<OrderProductsViewModel>(vm => vm.ProductManualSaleTab);

        /// <summary>
        /// Selecting the PublicNotes tab creates the notes view model the first time. Its notes are
        /// bound to the shared PublicNotes wrapper, and it is added to ChildVMs once; later
        /// selections reuse it.
        /// </summary>
        public ProductManualSaleTabs ProductManualSaleTab
        {
            get
            {
                return _productSettingTab;
            }
            set
            {
                if (_productSettingTab == value) return;
                _productSettingTab = value;

                switch (_productSettingTab)
                {
                    case ProductManualSaleTabs.PublicNotes:
                        if (PublicNotesVM == null)
                        {
                            PublicNotesVM = new CombinedNotesViewModel(InfusionEntity.Common);
                            PublicNotesVM.CurrentViewMode = ViewMode.Add;
                            PublicNotesVM.StandardNoteVM.CurrentViewMode = ViewMode.Add;
                            PublicNotesVM.Notes = PublicNotes;

                            ChildVMs.Add(PublicNotesVM);
                        }

                        break;
                    case ProductManualSaleTabs.Details:

                        break;
                }

                NotifyPropertyChanged(_productSettingTabEventArgs);
            }
        }

        #endregion
        #endregion

        #endregion

    }
}
