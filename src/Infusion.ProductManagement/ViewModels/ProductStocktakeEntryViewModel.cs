/*
 * Backs a stocktake count entry screen: it holds the stocktake products being counted, the one the
 * user has selected, and a set of commands that change their counted quantities. Counts can be
 * copied from the snapshot's in-stock figures, zeroed, built up from repeated barcode-and-quantity
 * dialogs, or summed from a CSV file through the import dialog. For products that track purchased
 * serial numbers, the serial command opens one of two serial editors, chosen by the product's
 * AllowMultipleQtySerialNum flag, and writes the result back into the selected product's
 * StocktakeSerials. SetBackgroundColour flags products whose serial records don't match their
 * count with a "RED" background, and the OK command saves the whole list and closes the window.
 * Every command handler catches its own exceptions, shows the message and logs it to the client
 * audit.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.ComponentModel.Composition;
using System.Linq;
using Infusion.DataObjects;
using Infusion.DataObjects.Helpers;
using Infusion.DataObjects.Products;
using Infusion.CommonUtilities.Exceptions;
using Infusion.CommonUtilities.Helpers;
using MEFedMVVM.ViewModelLocator;
using Cinch;
using Infusion.BFProxy;
using Infusion.DataObjects.ImportExport;
using Infusion.CommonUtilities;
using System.Runtime.Serialization;

namespace Infusion.ViewModels
{
    /// <summary>
    /// This class encapsulates the properties available for defining a completed stocktake session.
    /// </summary>
    [ExportViewModel("ProductStocktakeEntryViewModel", true)]
    public class ProductStocktakeEntryViewModel :InfViewModelBase
    {
        #region Data members

        #region Products

        /// <summary>
        /// Stores a list of stocktake products of type DOProductStocktakeProduct.
        /// </summary>
        private ObservableCollection<DOProductStocktakeProduct> _products;

        /// <summary>
        /// A static member of type PropertyChangedEventArgs defined using an expression.
        /// </summary>
        public static readonly PropertyChangedEventArgs _productsEventArgs =
            InfObservableHelper.CreateArgs<ProductStocktakeEntryViewModel>(x => x.Products);

        #endregion

        #region SelectedProduct

        /// <summary>
        /// Stores a complete stocktake product defined using the DOProductStocktakeProduct class.
        /// </summary>
        private DOProductStocktakeProduct _selectedProduct;

        /// <summary>
        /// A static member of type PropertyChangedEventArgs defined using an expression.
        /// </summary>
        public static readonly PropertyChangedEventArgs _selectedProductEventArgs =
            InfObservableHelper.CreateArgs<ProductStocktakeEntryViewModel>(x => x.SelectedProduct);

        #endregion

        #region IsBusy

        /// <summary>
        /// Gets or sets whether the ViewModel is busy.
        /// </summary>
        /// <remarks>
        /// The private member.
        /// </remarks>
        private bool _isBusy;

        /// <summary>
        /// The event arguments, used to define the change event.
        /// </summary>
        public static readonly PropertyChangedEventArgs _isBusyEventArgs =
            InfObservableHelper.CreateArgs<ProductStocktakeEntryViewModel>(x => x.IsBusy);

        #endregion

        #region Serials

        /// <summary>
        /// Test whether the TrackPurchasedSerialNumbers flag is set
        /// </summary>
        /// <returns></returns>
        private bool CanExecuteSerialNumberCommand
        {
            // Evaluated each time the command's can-execute check runs, so the button follows the
            // current selection.
            get
            {
                // Short-circuits on a null selection; otherwise it reads the product through the
                // snapshot, so a selected product needs a non-null snapshot and ProductObject.
                return SelectedProduct != null && SelectedProduct.ProductStocktakeSnapshotObject.ProductObject.TrackPurchasedSerialNumbers;
            }
        }

        #endregion

        #region CopyFromSnapshotCommand

        /// <summary>
        /// Always allowed; the confirmation prompt inside the handler is the only guard.
        /// </summary>
        private bool CanExecuteCopyFromSnapshotCommand
        {
            get
            {
                // Constant true: the command is enabled even when Products holds no items.
                return true;
            }
        }

        /// <summary>
        /// Bound by the view; built in the constructor from CanExecuteCopyFromSnapshotCommand and
        /// ExecuteCopyFromSnapshotCommand.
        /// </summary>
        public SimpleCommand<Object, Object> CopyFromSnapshotCommand { get; private set; }

        #endregion

        #region BatchEntryCommand

        /// <summary>
        /// Always allowed; the loop in ExecuteBatchEntryCommand ends when either dialog is
        /// cancelled.
        /// </summary>
        private bool CanExecuteBatchEntryCommand
        {
            get
            {
                return true;
            }
        }

        /// <summary>
        /// Bound by the view; its lambdas ignore the command parameter.
        /// </summary>
        public SimpleCommand<Object, Object> BatchEntryCommand { get; private set; }

        #endregion

        #region ImportCountCommand

        /// <summary>
        /// Always allowed; cancelling the file or import dialog leaves the counts unchanged.
        /// </summary>
        private bool CanExecuteImportCountCommand
        {
            get
            {
                return true;
            }
        }

        /// <summary>
        /// Bound by the view; runs ExecuteImportCountCommand, which adds the imported figures to
        /// the existing counts rather than replacing them.
        /// </summary>
        public SimpleCommand<Object, Object> ImportCountCommand { get; private set; }

        #endregion

        #region ZeroCountCommand

        /// <summary>
        /// Always allowed; the handler asks for two confirmations before it changes anything.
        /// </summary>
        private bool CanExecuteZeroCountCommand
        {
            get
            {
                return true;
            }
        }

        /// <summary>
        /// Bound by the view; sets every product's count to zero once both prompts are accepted.
        /// </summary>
        public SimpleCommand<Object, Object> ZeroCountCommand { get; private set; }

        #endregion

        #region OKCommand

        /// <summary>
        /// Always allowed, so saving is never blocked by the serial-number mismatch flagged through
        /// Background.
        /// </summary>
        private bool CanExecuteOKCommand
        {
            get
            {
                return true;
            }
        }

        /// <summary>
        /// Bound by the view; saves and closes.
        /// </summary>
        public SimpleCommand<Object, Object> OKCommand { get; private set; }

        #endregion

        #region SerialNumberCommand

        /// <summary>
        /// Enabled only while the selected product tracks purchased serial numbers, through
        /// CanExecuteSerialNumberCommand.
        /// </summary>
        public SimpleCommand<Object, Object> SerialNumberCommand { get; private set; }

        #endregion

        #endregion

        #region Constructors
        /// <summary>
        /// Initialises a new instance of <see cref="ProductStocktakeEntryViewModel"/> class
        /// in a view model provider.
        /// </summary>
        public ProductStocktakeEntryViewModel()
        {
            #region CopyFromSnapshotCommand

            //Method block
            CopyFromSnapshotCommand = new SimpleCommand<object, object>(x => CanExecuteCopyFromSnapshotCommand,
                                                                                x => ExecuteCopyFromSnapshotCommand());

            #endregion

            #region BatchEntryCommand

            //Method block
            BatchEntryCommand = new SimpleCommand<object, object>(x => CanExecuteBatchEntryCommand,
                                                                          x => ExecuteBatchEntryCommand());

            #endregion

            #region ImportCountCommand

            //Method block
            ImportCountCommand = new SimpleCommand<object, object>(x => CanExecuteImportCountCommand,
                                                                           x => ExecuteImportCountCommand());

            #endregion

            #region ZeroCountCommand

            //Method block
            ZeroCountCommand = new SimpleCommand<object, object>(x => CanExecuteZeroCountCommand,
                                                                         x => ExecuteZeroCountCommand());

            #endregion

            #region OKCommand

            //Method block
            OKCommand = new SimpleCommand<object, object>(x => CanExecuteOKCommand,
                                                                  x => ExecuteOKCommand());
            #endregion

            #region SerialNumberCommand

            //Method block
            SerialNumberCommand = new SimpleCommand<object, object>(x => CanExecuteSerialNumberCommand,
                                                                            x => ExecuteSerialNumberCommand());
            #endregion

            // The screen always starts in add mode.
            CurrentViewMode = ViewMode.AddMode;
            // Products is normally still null here, in which case this call does nothing; the
            // colouring is refreshed again after each accepted serial edit.
            SetBackgroundColour();
        }
        #endregion

        #region Methods

        #region CopyFromSnapshotCommand

        /// <summary>
        /// Copies the 'InStockQuantity' field of the 'DOProductStocktakeSnapshot' class instance into the 'ProductCount' field of the 'DOProductStocktakeProduct' class
        /// </summary>
        private void ExecuteCopyFromSnapshotCommand()
        {
            // Any exception is shown to the user and logged, and nothing is rethrown, so a partly
            // applied copy is left as it is.
            try
            {
                // Only an explicit Yes continues; any other dialog result leaves the counts
                // untouched.
                if (_messageBoxService.ShowYesNo("This process will copy the current snapshot to the counted figures." +
                        "\r\n\r\nAre you sure?" +
                        "\r\n\r\nNote: This will be applied to the currently selected products in this stocktake only.",
                        CustomDialogIcons.Warning) == CustomDialogResults.Yes)
                {
                    // Applies to every item in Products, not just SelectedProduct; a null Products
                    // list throws here and is reported by the catch.
                    foreach (DOProductStocktakeProduct product in this.Products)
                    {
                        // For example, a snapshot InStockQuantity of 12 makes the counted figure
                        // 12, whatever was entered before.
                        product.ProductCount = product.ProductStocktakeSnapshotObject.InStockQuantity;
                        // A count copied from the snapshot is marked unmodified;
                        // ExecuteZeroCountCommand, by contrast, sets IsModified to true.
                        product.IsModified = false;
                    }
                }
            }
            catch (Exception ex)
            {
                // The three steps below are the same error path used by every command handler in
                // this class.
                ExceptionHelper.CheckExceptionType(ex, typeof(GlobalException));
                _messageBoxService.ShowError(ex.Message);
                CurrentClientHelper.ClientAudit.LogException(ex, EventCategory.User);
            }
        }

        #endregion

        #region BatchEntryCommand

        /// <summary>
        /// Collects the product barcode and quantity
        /// </summary>
        private void ExecuteBatchEntryCommand()
        {
            // Scans product after product until the user cancels either dialog; every accepted
            // pair adds to a count straight away.
            try
            {
                Boolean bsc;

                // Loop flag; it is cleared only by a cancelled or closed dialog.
                bsc = true;

                while (bsc == true)
                {
                    Boolean? bscr;

                    // A fresh barcode dialog on each pass, so no input carries over from the
                    // previous product.
                    ProductStocktakeBatchCodeViewModel batchCodeVM = new ProductStocktakeBatchCodeViewModel();
                    bscr = _uiVisualizerService.ShowDialog("Common.GenericWindow", batchCodeVM);

                    // ShowDialog returns a nullable result; a null or false result is treated as a
                    // cancel and ends the loop.
                    if (bscr.HasValue && bscr.Value)
                    {
                        // The quantity dialog appears only after a product has been chosen in the
                        // barcode dialog.
                        ProductStocktakeBatchQuantityViewModel batchQtVM = new ProductStocktakeBatchQuantityViewModel();
                        bscr = _uiVisualizerService.ShowDialog("Common.GenericWindow", batchQtVM);

                        if (bscr.HasValue && bscr.Value)
                        {
                            DOProductStocktakeProduct prod;
                            // Single throws when no stocktake product, or more than one, has the
                            // scanned product's ID; the catch then shows the error and the loop
                            // ends, while counts added earlier stay.
                            prod = Products.Single(x => x.ProductStocktakeSnapshotObject.ProductID == batchCodeVM.CurrentProduct.ProductID);
                            // Adds to the count rather than replacing it: a count of 5 followed by
                            // a quantity of 3 gives 8, and scanning the same product twice sums
                            // both quantities.
                            prod.ProductCount += Convert.ToDecimal(batchQtVM.CurrentQuantity);
                            // Raises the change for the whole Products property so the bound grid
                            // refreshes the edited count.
                            NotifyPropertyChanged(_productsEventArgs);
                        }
                        else
                        {
                            // Cancelling the quantity dialog drops the chosen product and ends the
                            // batch.
                            bsc = false;
                        }
                    }
                    else
                    {
                        // Cancelling the barcode dialog ends the batch.
                        bsc = false;
                    }
                }
            }
            catch (Exception ex)
            {
                ExceptionHelper.CheckExceptionType(ex, typeof(GlobalException));
                _messageBoxService.ShowError(ex.Message);
                CurrentClientHelper.ClientAudit.LogException(ex, EventCategory.User);
            }
        }

        #endregion

        #region ImportCountCommand

        /// <summary>
        /// Import stocktake count figures from CSV
        /// </summary>
        private void ExecuteImportCountCommand()
        {
            try
            {
                // Clears the previous file name so the dialog doesn't preselect the last file
                // chosen.
                _openFileService.FileName = String.Empty;
                _openFileService.Filter = "CSV File (*.csv)|*.csv";

                Boolean? bsr;
                // Only a true result goes on to the import; null or false returns without a
                // change.
                bsr = _openFileService.ShowDialog(null);

                if (bsr.HasValue && bsr.Value)
                {
                    CSVImportViewModel csvVM;

                    // Set the source filename and routine type to what we know it is for sure and then show the CSVImportViewModel dialog using UIVisualizerService
                    csvVM = new CSVImportViewModel();
                    // The chosen file and the stocktake import routine are set before the dialog
                    // is shown, so the user only has to map the columns.
                    csvVM.SourceFilename = _openFileService.FileName;
                    csvVM.RoutineType = ImportExportType.ProductImportStocktake;

                    int iii = csvVM.RoutineDataTypes.Count;

                    // Preselects the routine data type whose Collection and Member match these
                    // values, or null when none does; SingleOrDefault throws if more than one
                    // matches.
                    csvVM.SelectedRoutineDataType = csvVM.RoutineDataTypes.SingleOrDefault(x => (int)x.Collection == 3012 && x.Member == 4001);

                    bsr = _uiVisualizerService.ShowDialog("Common.GenericWindow", csvVM);

                    if (bsr.HasValue && bsr.Value)
                    {
                        // If the file can't be opened the counts are left unchanged and no change
                        // notification is raised.
                        if (csvVM.OpenFileForReading())
                        {
                            // Drops the header line so it isn't read as a product row.
                            if (csvVM.IsFirstRowHeader)
                            {
                                csvVM.SkipLine();
                            }

                            // Each pass reads one CSV line into LastLineItems and builds one
                            // product code and one quantity from it.
                            while (!csvVM.IsEOF)
                            {
                                csvVM.ReadLine();

                                decimal ctq;
                                // Reset for each line, so a line with no usable Count adds 0.
                                ctq = 0;
                                string lineProductCode = String.Empty;

                                // Walks the mapped destination fields; a field with no source
                                // items mapped to it is ignored.
                                foreach (DOImportExportField ief in csvVM.DestinationItems)
                                {
                                    if (ief.MadeUpOfItems != null && ief.MadeUpOfItems.Count > 0)
                                    {
                                        string buffer;
                                        // Only the first source item mapped to a field is used.
                                        buffer = ief.MadeUpOfItems.FirstOrDefault().RuleDisplayName;
                                        int pos;
                                        // The display name is expected to contain " ("; without it
                                        // pos is -1, Substring throws, and the import ends in the
                                        // catch block.
                                        pos = buffer.IndexOf(" (", 0);

                                        // Remove the (Dest) bit of the the display name so that it matches the source item later
                                        buffer = buffer.Substring(0, pos);
                                        // For example, "Qty (Dest)" becomes "Qty", the key looked
                                        // up in the line's values.
                                        buffer = buffer.Trim();

                                        KeyValuePair<string, string> lineItem;
                                        // A key missing from the line gives a default pair whose
                                        // Value is null; duplicate keys make SingleOrDefault
                                        // throw.
                                        lineItem = csvVM.LastLineItems.SingleOrDefault(x => x.Key == buffer);

                                        // Now compare against the destination fields name we're inerested in, and gather the data
                                        switch (ief.FieldDisplayName)
                                        {
                                            case "Count":

                                                if (!String.IsNullOrWhiteSpace(lineItem.Value))
                                                {
                                                    // A value that doesn't parse leaves ctq at 0, so
                                                    // that line adds nothing to the count.
                                                    decimal.TryParse(lineItem.Value, out ctq);
                                                }

                                                break;

                                            case "ProductCode":

                                                // Taken as given, even when null or blank; a blank
                                                // code skips the line below.
                                                lineProductCode = lineItem.Value;

                                                break;

                                            // A barcode is resolved to its product's code; if
                                            // ProductCode is also mapped, whichever field comes
                                            // later in DestinationItems decides the code.
                                            case "Barcode":

                                                if (!String.IsNullOrWhiteSpace(lineItem.Value))
                                                {
                                                    DOProductBarcode lineProductBarCode;
                                                    lineProductBarCode = CurrentClientHelper.ClientProducts.GetProductBarcodeByCode(lineItem.Value);

                                                    // An unknown barcode leaves lineProductCode as it
                                                    // was, so the line can still match through a
                                                    // ProductCode column or be skipped.
                                                    if (lineProductBarCode != null)
                                                    {
                                                        lineProductCode = lineProductBarCode.ProductObject.ProductCode;
                                                    }
                                                }

                                                break;
                                        }
                                    }
                                }

                                // Lines without a product code are skipped.
                                if (!String.IsNullOrWhiteSpace(lineProductCode))
                                {
                                    DOProductStocktakeProduct prod;
                                    // Matches on the product code; codes not in this stocktake are
                                    // skipped, while a code shared by two stocktake products makes
                                    // SingleOrDefault throw.
                                    prod = Products.SingleOrDefault(x => x.ProductStocktakeSnapshotObject.ProductObject.ProductCode == lineProductCode);

                                    if (prod != null)
                                    {
                                        // Adds to the existing count: a product already at 4 with
                                        // a CSV Count of 2.5 becomes 6.5, and repeated lines for a
                                        // product are summed.
                                        prod.ProductCount += ctq;
                                    }
                                }
                            }

                            // Closed only after every line has been read.
                            csvVM.CloseFile();

                            // A single refresh after the whole file, rather than one per line.
                            NotifyPropertyChanged(_productsEventArgs);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                ExceptionHelper.CheckExceptionType(ex, typeof(GlobalException));
                _messageBoxService.ShowError(ex.Message);
                CurrentClientHelper.ClientAudit.LogException(ex, EventCategory.User);
            }
        }

        #endregion

        #region ZeroCountCommand

        private void ExecuteZeroCountCommand()
        {
            try
            {
                // Both prompts must return Yes; && stops at the first No, so the second prompt is
                // shown only after a Yes to the first.
                if (_messageBoxService.ShowYesNo("This process will ZERO the current stocktake figures." +
                    "\r\n\r\nAre you sure?" +
                    "\r\n\r\nNote: This will be applied to the currently selected products in this stocktake only.", CustomDialogIcons.Warning) == CustomDialogResults.Yes &&
                    _messageBoxService.ShowYesNo("This is your last chance. All stocktake figures will be set to ZERO." +
                    "\r\n\r\nAre you sure?", CustomDialogIcons.Warning) == CustomDialogResults.Yes)
                {
                    // Every product in Products is zeroed, not only the selected one.
                    foreach (DOProductStocktakeProduct product in this.Products)
                    {
                        product.ProductCount = 0;
                        // Flagged as modified, unlike a snapshot copy, which clears the flag.
                        product.IsModified = true;
                    }
                }
            }
            catch (Exception ex)
            {
                ExceptionHelper.CheckExceptionType(ex, typeof(GlobalException));
                _messageBoxService.ShowError(ex.Message);
                CurrentClientHelper.ClientAudit.LogException(ex, EventCategory.User);
            }
        }

        #endregion

        #region OKCommand

        /// <summary>
        /// Save the stocktake information all is well so close and return to caller
        /// </summary>
        private void ExecuteOKCommand()
        {
            try
            {
                // Sends the whole list, changed or not; if this throws, the close calls below are
                // skipped and the window stays open with the error shown.
                CurrentClientHelper.ClientProducts.SaveProductStocktakeProducts(this.Products.ToList());

                // Close window
                this.CloseWorkSpaceCommand.Execute(true);
                // Both the workspace and the active pop-up are closed, so this works whichever way
                // the screen was opened.
                this.CloseActivePopUpCommand.Execute(true);
            }
            catch (Exception ex)
            {
                ExceptionHelper.CheckExceptionType(ex, typeof(GlobalException));
                _messageBoxService.ShowError(ex.Message);
                CurrentClientHelper.ClientAudit.LogException(ex, EventCategory.User);
            }
        }

        #endregion

        #region SerialNumberCommand

        /// <summary>
        /// Handles the sensing of either the DOProductStocktakeProduct (if TrackPurchasedSerialNumbers == True) and also the serial numbers attached to it.
        /// </summary>
        private void ExecuteSerialNumberCommand()
        {
            try
            {
                DOProduct product;
                // Reloads the full product by ID to read AllowMultipleQtySerialNum; the command is
                // only enabled with a selection, but a null selection here would throw and be
                // reported by the catch.
                product = CurrentClientHelper.ClientProducts.GetProductByProductIDFull(SelectedProduct.ProductStocktakeSnapshotObject.ProductID);

                // Chooses the serial editor: the quantity editor works on stocktake serial records
                // directly, while the other works on converted stock serial copies.
                if (product.AllowMultipleQtySerialNum)
                {
                    GetSerialNumberWithQuantity(product.ProductID);
                }
                else
                {
                    GetSerialNumberWithoutQuantity();
                }
            }
            catch (Exception ex)
            {
                ExceptionHelper.CheckExceptionType(ex, typeof(GlobalException));
                _messageBoxService.ShowError(ex.Message);
                CurrentClientHelper.ClientAudit.LogException(ex, EventCategory.User);
            }
        }

        /// <summary>
        /// Edits the selected product's serials as plain stock serial numbers and, when the dialog
        /// is accepted, replaces them in StocktakeSerials.
        /// </summary>
        private void GetSerialNumberWithoutQuantity()
        {
            AddEditSerialNumbersViewModel serialVM;

            serialVM = new AddEditSerialNumbersViewModel();

            // Allows the in-stock serial list to be edited in the dialog.
            serialVM.IsReadOnlyInStock = false;

            if (SelectedProduct.StocktakeSerials == null)
            {
                // Gives the dialog an empty selection when the product has no serial list yet.
                serialVM.SelectedSerialNumbers = new ObservableCollection<DOProductStockSerial>();
            }
            else
            {
                List<DOProductStockSerial> stockSerials;
                DOProductStockSerial sss;

                stockSerials = new List<DOProductStockSerial>();

                // Copies each stocktake serial into a new stock serial with only the product ID
                // and serial number, so edits in the dialog don't touch the originals.
                foreach (DOProductStocktakeSerial dss in SelectedProduct.StocktakeSerials)
                {
                    sss = new DOProductStockSerial();
                    sss.ProductIDRef = dss.ProductID;
                    sss.SerialNumber = dss.SerialNumber;
                    stockSerials.Add(sss);
                }

                serialVM.SelectedSerialNumbers = new ObservableCollection<DOProductStockSerial>(stockSerials);
            }

            // Loads the serials currently in stock for the snapshot's location bin and product, so
            // the dialog can offer them.
            serialVM.OriginalInStockSerialNumbers = CurrentClientHelper.ClientProducts.GetProductStockSerialByLocationAndProductID(SelectedProduct.ProductStocktakeSnapshotObject.ProductLocationBinObject.ProductLocationID, SelectedProduct.ProductStocktakeSnapshotObject.ProductID);

            // Called after OriginalInStockSerialNumbers is set so the dialog's in-stock list is
            // built from it.
            serialVM.RefreshInStockSerialNumbers();

            Boolean? result;
            result = _uiVisualizerService.ShowDialog("Common.GenericWindow", serialVM);

            // A cancelled or closed dialog keeps the existing serials as they were.
            if (result.HasValue && result.Value)
            {
                // Clear the current list, mark all the existing serials for deletion
                if (SelectedProduct.StocktakeSerials == null)
                {
                    SelectedProduct.StocktakeSerials = new List<DOProductStocktakeSerial>();
                }
                else
                {
                    foreach (DOProductStocktakeSerial dpss in SelectedProduct.StocktakeSerials)
                    {
                        // Existing records are flagged as deleted rather than removed, so they
                        // stay in the list with IsDeleted set.
                        dpss.IsDeleted = true;
                    }
                }

                List<DOProductStockSerial> serialsToAdd;
                // Snapshot of the dialog's selection taken before records are appended.
                serialsToAdd = serialVM.SelectedSerialNumbers.ToList();

                foreach (DOProductStockSerial dpss in serialsToAdd)
                {
                    DOProductStocktakeSerial serial;

                    // Each selected number becomes a new record tied to this product and stocktake
                    // batch; a number that was already present is added again as a new record next
                    // to its deleted copy.
                    serial = new DOProductStocktakeSerial();
                    serial.ProductStocktakeBatchID = SelectedProduct.ProductStocktakeBatchID;
                    serial.ProductID = SelectedProduct.ProductStocktakeSnapshotObject.ProductID;
                    serial.SerialNumber = dpss.SerialNumber;

                    SelectedProduct.StocktakeSerials.Add(serial);
                }

                // Recolours the rows after the serials change.
                SetBackgroundColour();
            }
        }

        /// <summary>
        /// Edits the selected product's stocktake serial records directly, with a quantity on each,
        /// and merges the result back into StocktakeSerials.
        /// </summary>
        private void GetSerialNumberWithQuantity(int productID)
        {
            AddEditSerialNumbersQuantityViewModel serialVM;

            serialVM = new AddEditSerialNumbersQuantityViewModel();

            serialVM.IsReadOnlyInStock = false;
            // Turns off serial range entry in this dialog.
            serialVM.IsEnabledSerialRange = false;

            if (SelectedProduct.StocktakeSerials == null)
            {
                serialVM.SelectedSerialNumbers = new ObservableCollection<DOProductStocktakeSerial>();
            }
            else
            {
                // The collection holds the product's own record objects, so the dialog works on
                // them rather than on copies.
                serialVM.SelectedSerialNumbers = new ObservableCollection<DOProductStocktakeSerial>(SelectedProduct.StocktakeSerials);
            }

            List<DOProductStockSerial> inStockSerialNumbers;
            // In-stock serials come from the stocktake's location here, while the single-quantity
            // editor uses the snapshot's location bin.
            inStockSerialNumbers = CurrentClientHelper.ClientProducts.GetProductStockSerialByLocationAndProductID(SelectedProduct.ProductStocktakeSnapshotObject.ProductStocktakeObject.ProductLocationID, SelectedProduct.ProductStocktakeSnapshotObject.ProductID);

            List<DOProductStocktakeSerial> tmpSerials;
            tmpSerials = new List<DOProductStocktakeSerial>();

            // Each in-stock serial becomes a new stocktake serial record for this product and
            // batch with a quantity of 1, offered as an original in-stock entry.
            foreach (DOProductStockSerial stockSerial in inStockSerialNumbers)
            {
                DOProductStocktakeSerial snapshotSerial;
                snapshotSerial = CurrentClientHelper.ClientProducts.CreateProductStocktakeSerial(productID, SelectedProduct.ProductStocktakeBatchID);
                snapshotSerial.Quantity = 1;
                snapshotSerial.SerialNumber = stockSerial.SerialNumber;
                tmpSerials.Add(snapshotSerial);
            }

            serialVM.OriginalInStockSerialNumbers = tmpSerials;
            serialVM.RefreshInStockSerialNumbers();

            // Tells the dialog which product and batch any records it creates belong to.
            serialVM.CurrentProductID = productID; //The products to seach
            serialVM.CurrentProductStocktakeBatchID = SelectedProduct.ProductStocktakeBatchID;

            Boolean? result;
            result = _uiVisualizerService.ShowDialog("Common.GenericWindow", serialVM);

            // Cancelling leaves StocktakeSerials unchanged.
            if (result.HasValue && result.Value)
            {
                // Clear the current list, mark all the existing serials for deletion
                if (SelectedProduct.StocktakeSerials == null)
                {
                    SelectedProduct.StocktakeSerials = new List<DOProductStocktakeSerial>();
                }
                else
                {
                    foreach (DOProductStocktakeSerial dpss in SelectedProduct.StocktakeSerials)
                    {
                        // First every existing record is flagged as deleted; the loop below clears
                        // the flag on each record that is still selected.
                        dpss.IsDeleted = true;
                    }
                }

                List<DOProductStocktakeSerial> serialsToAdd;
                serialsToAdd = serialVM.SelectedSerialNumbers.ToList();

                foreach (DOProductStocktakeSerial dpss in serialsToAdd)
                {
                    // Contains compares through the record type's equality, so a selected record
                    // already in the list is kept and undeleted rather than added twice.
                    if (SelectedProduct.StocktakeSerials.Contains(dpss))
                    {
                        dpss.IsDeleted = false;
                    }
                    else
                    {
                        // Records that are new to the list, such as in-stock entries chosen in the
                        // dialog, are appended.
                        SelectedProduct.StocktakeSerials.Add(dpss);
                    }
                }

                // Recolours the rows after the serials change.
                SetBackgroundColour();
            }
        }

        #endregion

        #region Products Property and related

        /// <summary>
        /// Gets or sets the list of stocktake products for the complete entry.
        /// </summary>
        public ObservableCollection<DOProductStocktakeProduct> Products
        {
            get
            {
                return _products;
            }
            set
            {
                // Assigning the same collection instance raises no notification.
                if (_products == value)
                {
                    return;
                }
                _products = value;
                // Background colours are not recomputed when a new list is assigned; that happens
                // in the constructor and after serial edits.
                NotifyPropertyChanged(_productsEventArgs);
            }
        }

        #endregion

        #region SelectedProduct Property and related

        /// <summary>
        /// Gets or sets the complete stocktake product being entered id defined by the DOProductStocktakeProduct class.
        /// </summary>
        public DOProductStocktakeProduct SelectedProduct
        {
            get
            {
                return _selectedProduct;
            }
            set
            {
                // Assigning the same product raises no notification.
                if (_selectedProduct == value)
                {
                    return;
                }
                _selectedProduct = value;
                // The serial command's can-execute state depends on this value.
                NotifyPropertyChanged(_selectedProductEventArgs);
            }
        }

        #endregion

        #region IsBusy Property

        /// <summary>
        /// Gets or sets whether the ViewModel is busy.
        /// </summary>
        /// <remarks>
        /// Member data serialised with DataMember attribute.
        /// </remarks>
        [DataMember]
        public virtual bool IsBusy
        {
            get
            {
                return _isBusy;
            }
            set
            {
                // Setting the current value again raises no change.
                if (_isBusy == value) return;

                _isBusy = value;

                NotifyPropertyChanged(_isBusyEventArgs);
            }
        }

        #endregion

        #region Misc

        /// <summary>
        /// Marks each product whose serial records don't match its count with "RED" and clears the
        /// mark on the others; null products are skipped.
        /// </summary>
        private void SetBackgroundColour()
        {
            if (Products != null)
            {
                foreach (DOProductStocktakeProduct prod in Products)
                {

                    if (prod != null)
                    {
                        // Products that don't track serials, or lack a snapshot or ProductObject,
                        // always pass and get an empty background.
                        if (HasExactSerialNumbersSingleProduct(prod))
                        {
                            prod.Background = string.Empty;
                        }
                        else
                        {
                            prod.Background = "RED";
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Checks all products to figure out whether they have exact serial numbers
        /// </summary>
        /// <returns></returns>
        private bool HasExactSerialNumbers()
        {
            // Starts true, so an empty Products list gives true.
            bool returnVal = true;

            foreach (DOProductStocktakeProduct product in Products)
            {
                // Once one product fails, the rest are still iterated but no longer checked, so
                // the result stays false.
                if (returnVal == true)
                {
                    returnVal = HasExactSerialNumbersSingleProduct(product);
                }
            }

            return returnVal;
        }

        /// <summary>
        /// Checks whether the supplied single product has exact serial numbers
        /// </summary>
        /// <param name="product"></param>
        /// <returns></returns>
        private bool HasExactSerialNumbersSingleProduct(DOProductStocktakeProduct product)
        {
            // Defaults to true; only a product that tracks purchased serials can fail.
            bool returnVal = true;

            if (product != null)
            {
                if (product.ProductStocktakeSnapshotObject != null)
                {
                    if (product.ProductStocktakeSnapshotObject.ProductObject != null)
                    {
                        if (product.ProductStocktakeSnapshotObject.ProductObject.TrackPurchasedSerialNumbers)
                        {
                            // Compares the decimal count with the number of StockSerials: a count
                            // of 3 with 3 serials passes, a count of 3 with 2 fails, and a null
                            // list always fails.
                            if (product.StockSerials == null || product.ProductCount != product.StockSerials.Count)
                            {
                                returnVal = false;
                            }
                        }
                    }
                }
            }

            return returnVal;
        }

        #endregion

        #endregion
    }
}
