/*
 * Backs a pop-up where the user builds a list of stocktake serial records for one product and
 * batch, by typing one serial, generating a numbered range, or picking from an in-stock list. Each
 * add path builds or takes a DOProductStocktakeSerial and skips serials already in
 * SelectedSerialNumbers. When IsReadOnlyInStock is set, it also refuses serials that match
 * OriginalInStockSerialNumbers. After a successful add, RefreshInStockSerialNumbers rebuilds
 * InStockSerialNumbers as the original in-stock list minus the selected serials. CurrentProductID,
 * CurrentProductStocktakeBatchID and OriginalInStockSerialNumbers need to be set before the add
 * commands run. OK closes the pop-up with true and Cancel with false, leaving the result in
 * SelectedSerialNumbers.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using Cinch;
using Infusion.CommonUtilities;
using Infusion.CommonUtilities.Exceptions;
using Infusion.DataObjects;
using Infusion.DataObjects.Helpers;
using Infusion.CommonUtilities.Helpers;
using Infusion.DataObjects.Products;

namespace Infusion.ViewModels
{
    /// <summary>
    /// Every command body catches its own exceptions, shows the message and logs it, so a failed
    /// action leaves the pop-up open with whatever state it had reached.
    /// </summary>
    public class AddEditSerialNumbersQuantityViewModel : InfEditableValidatingViewModelBase
    {
        #region Commands


        #region AddCommand

        /// <summary>
        /// Adds the single serial typed into ManualSerialNumber.
        /// </summary>
        public SimpleCommand<Object, Object> AddFromManualCommand { get; private set; }

        /// <summary>
        /// Enabled as soon as the text has any non-whitespace character; the text is not trimmed,
        /// so " A1 " is stored with its spaces.
        /// </summary>
        private bool CanExecuteAddFromManualCommand
        {
            get
            {
                return !string.IsNullOrWhiteSpace(ManualSerialNumber);
            }
        }

        private void ExecuteAddFromManualCommand()
        {
            try
            {
                // The record is created before the duplicate check, so the factory is called even
                // for a serial that is then rejected; the rejected record is simply dropped.
                DOProductStocktakeSerial newProductStocktakeSerial = CurrentClientHelper.ClientProducts.CreateProductStocktakeSerial(CurrentProductID, CurrentProductStocktakeBatchID);
                newProductStocktakeSerial.SerialNumber = ManualSerialNumber;
                // A manually typed serial always counts as one unit.
                newProductStocktakeSerial.Quantity = 1;

                // Matching is exact, case-sensitive string equality. A serial already in the list
                // is skipped without a message, and ManualSerialNumber keeps the text.
                if (!ExistsInSelectedSerialNumbers(newProductStocktakeSerial.SerialNumber))
                {
                    bool valid = true;

                    // In read-only in-stock mode a typed serial that equals an in-stock serial is
                    // refused. Because of the short-circuit, the original in-stock list is only
                    // searched in that mode.
                    if (IsReadOnlyInStock == true && ExistsInOriginalInStockSerialNumbers(newProductStocktakeSerial.SerialNumber))
                    {
                        valid = false;
                    }

                    if (valid == true)
                    {
                        // Only a successful add clears the input box and rebuilds the in-stock
                        // list.
                        SelectedSerialNumbers.Add(newProductStocktakeSerial);

                        //reset the manual serial number
                        ManualSerialNumber = string.Empty;

                        //refresh available in stock
                        RefreshInStockSerialNumbers();
                    }
                }
            }
            catch (Exception ex)
            {
                // Failures from the factory or from a null list are handled here: checked with
                // CheckExceptionType against GlobalException, shown as an error and logged under
                // EventCategory.BF.
                ExceptionHelper.CheckExceptionType(ex, typeof(GlobalException));
                _messageBoxService.ShowError(ex.Message);
                CurrentClientHelper.ClientAudit.LogException(ex, EventCategory.BF);
            }
        }

        #endregion AddCommand


        #region AddFromRangeCommand

        /// <summary>
        /// Generates prefix + number + suffix for every integer from the From value to the To
        /// value, both inclusive.
        /// </summary>
        public SimpleCommand<Object, Object> AddFromRangeCommand { get; private set; }

        /// <summary>
        /// Only checks that both bounds are non-blank; whether they are numbers is discovered when
        /// the command runs.
        /// </summary>
        private bool CanExecuteAddFromRangeCommand
        {
            get
            {
                bool valid = true;

                if (string.IsNullOrWhiteSpace(RangeFromSerialNumber))
                {
                    valid = false;
                }

                if (string.IsNullOrWhiteSpace(RangeToSerialNumber))
                {
                    valid = false;
                }

                return valid;
            }
        }

        private void ExecuteAddFromRangeCommand()
        {
            try
            {
                int nrDigits = 0;
                // Convert.ToInt32 throws FormatException for text like "A100" and
                // OverflowException outside the Int32 range. Either case lands in the catch before
                // any record is added. A negative value such as "-5" parses.
                int fromValue = Convert.ToInt32(RangeFromSerialNumber);
                int toValue = Convert.ToInt32(RangeToSerialNumber);

                // Padding width comes only from the From text: if it starts with "0", the width is
                // its full length. With From "0098" and To "0102" the width is 4, giving "0098"
                // through "0102". With From "98" there is no padding, whatever zeros To has.
                if (RangeFromSerialNumber.StartsWith("0"))
                {
                    nrDigits = RangeFromSerialNumber.Length;
                }

                // Builds a custom format of nrDigits zeros, e.g. "0000" for width 4. An empty
                // format makes i.ToString print plain digits, and a number longer than the width
                // is printed in full.
                string format = string.Empty;
                for (int i = 1; i <= nrDigits; i++)
                {
                    format += "0";
                }

                // If From is greater than To the loop adds nothing, but the refresh below still
                // runs. There is no cap on the range size; each number costs one factory call.
                for (int i = fromValue; i <= toValue; i++)
                {
                    DOProductStocktakeSerial newProductStocktakeSerial = CurrentClientHelper.ClientProducts.CreateProductStocktakeSerial(CurrentProductID, CurrentProductStocktakeBatchID);
                    // Example: prefix "SN-", suffix "/A", format "000", i = 7 gives "SN-007/A". A
                    // null prefix or suffix is rendered as empty by string.Format.
                    newProductStocktakeSerial.SerialNumber = string.Format("{0}{1}{2}", RangePrefix, i.ToString(format), RangeSuffix);

                    // Numbers already selected are skipped silently and the rest of the range is
                    // still added, so an overlapping range only adds the new serials.
                    if (!ExistsInSelectedSerialNumbers(newProductStocktakeSerial.SerialNumber))
                    {
                        bool valid = true;

                        // Applies the same read-only in-stock refusal as the manual add.
                        if (IsReadOnlyInStock == true && ExistsInOriginalInStockSerialNumbers(newProductStocktakeSerial.SerialNumber))
                        {
                            valid = false;
                        }

                        if (valid == true)
                        {
                            SelectedSerialNumbers.Add(newProductStocktakeSerial);
                        }
                    }
                }

                //refresh available in stock
                RefreshInStockSerialNumbers();
            }
            catch (Exception ex)
            {
                // If the factory throws partway through the loop, records added so far stay in
                // SelectedSerialNumbers and the in-stock refresh is skipped.
                ExceptionHelper.CheckExceptionType(ex, typeof(GlobalException));
                _messageBoxService.ShowError(ex.Message);
                CurrentClientHelper.ClientAudit.LogException(ex, EventCategory.BF);
            }
        }

        #endregion AddFromRangeCommand


        #region AddFromInStockCommand

        /// <summary>
        /// Moves the highlighted in-stock record into the selection.
        /// </summary>
        public SimpleCommand<Object, Object> AddFromInStockCommand { get; private set; }

        /// <summary>
        /// Disabled in read-only in-stock mode, when nothing is highlighted, or when the in-stock
        /// list is null or empty.
        /// </summary>
        private bool CanExecuteAddFromInStockCommand
        {
            get
            {
                bool valid = true;

                if (IsReadOnlyInStock == true)
                {
                    valid = false;
                }

                if (SelectedInStockSerialNumber == null)
                {
                    valid = false;
                }

                if (InStockSerialNumbers == null || InStockSerialNumbers.Count == 0)
                {
                    valid = false;
                }

                return valid;
            }
        }

        private void ExecuteAddFromInStockCommand()
        {
            try
            {
                // Adds the very record object from the in-stock list, so it keeps its existing
                // fields. There is no duplicate check; selected serials are excluded from
                // InStockSerialNumbers by the refresh.
                SelectedSerialNumbers.Add(SelectedInStockSerialNumber);

                //refresh available in stock
                RefreshInStockSerialNumbers();
            }
            catch (Exception ex)
            {
                ExceptionHelper.CheckExceptionType(ex, typeof(GlobalException));
                _messageBoxService.ShowError(ex.Message);
                CurrentClientHelper.ClientAudit.LogException(ex, EventCategory.BF);
            }
        }

        #endregion AddFromInStockCommand


        #region RemoveCommand

        /// <summary>
        /// Removes the highlighted record from the selection.
        /// </summary>
        public SimpleCommand<Object, Object> RemoveCommand { get; private set; }

        private bool CanExecuteRemoveCommand
        {
            get
            {
                // Enabled whenever a record in the selected list is highlighted.
                return SelectedSerialNumber != null;
            }
        }

        private void ExecuteRemoveCommand()
        {
            try
            {
                int id = SelectedSerialNumber.ProductStocktakeSerialID;
                // Removal does not rebuild InStockSerialNumbers. A removed record that came from
                // stock shows up there again on the next add or on an outside call to
                // RefreshInStockSerialNumbers.
                SelectedSerialNumbers.Remove(SelectedSerialNumber);
            }
            catch (Exception ex)
            {
                ExceptionHelper.CheckExceptionType(ex, typeof(GlobalException));
                _messageBoxService.ShowError(ex.Message);
                CurrentClientHelper.ClientAudit.LogException(ex, EventCategory.BF);
            }
        }

        #endregion RemoveCommand


        #region OKCommand

        /// <summary>
        /// Confirms the selection and closes the pop-up.
        /// </summary>
        public SimpleCommand<Object, Object> OKCommand { get; private set; }

        /// <summary>
        /// Requires at least one selected serial, so the pop-up cannot be confirmed with an empty
        /// list.
        /// </summary>
        private bool CanExecuteOKCommand
        {
            get
            {
                bool valid = true;

                if (SelectedSerialNumbers == null)
                {
                    valid = false;
                }
                else if (SelectedSerialNumbers.Count == 0)
                {
                    valid = false;
                }

                return valid;
            }
        }

        private void ExecuteOKCommand()
        {
            try
            {
                //Attempt to close PopUp with result = true
                CloseActivePopUpCommand.Execute(true);
            }
            catch (Exception ex)
            {
                ExceptionHelper.CheckExceptionType(ex, typeof(GlobalException));
                _messageBoxService.ShowError(ex.Message);
                CurrentClientHelper.ClientAudit.LogException(ex, EventCategory.BF);
            }
        }

        #endregion OKCommand


        #region CancelCommand

        /// <summary>
        /// Closes the pop-up without confirming; the selection is left as it is.
        /// </summary>
        public SimpleCommand<Object, Object> CancelCommand { get; private set; }

        private bool CanExecuteCancelCommand
        {
            get
            {
                // Cancel is always available.
                return true;
            }
        }

        private void ExecuteCancelCommand()
        {
            try
            {
                //Attempt to close PopUp with result = false
                CloseActivePopUpCommand.Execute(false);
            }
            catch (Exception ex)
            {
                ExceptionHelper.CheckExceptionType(ex, typeof(GlobalException));
                _messageBoxService.ShowError(ex.Message);
                CurrentClientHelper.ClientAudit.LogException(ex, EventCategory.BF);
            }
        }

        #endregion CancelCommand

        #endregion Commands


        #region Observables

        /// <summary>
        /// Holds the serial records chosen so far; this is the result the pop-up produces.
        /// </summary>
        private ObservableCollection<DOProductStocktakeSerial> _selectedSerialNumbers;
        /// <summary>
        /// Static so every instance shares one argument object for this property's change
        /// notification.
        /// </summary>
        public static readonly PropertyChangedEventArgs _selectedSerialNumbersEventArgs = InfObservableHelper.CreateArgs<AddEditSerialNumbersViewModel>(x => x.SelectedSerialNumbers);
        public ObservableCollection<DOProductStocktakeSerial> SelectedSerialNumbers
        {
            get
            {
                // Lazily created on first read, so the getter never returns null. Setting null is
                // accepted, and the next read creates a fresh empty collection.
                if (_selectedSerialNumbers == null)
                {
                    _selectedSerialNumbers = new ObservableCollection<DOProductStocktakeSerial>();
                }
                return _selectedSerialNumbers;
            }
            set
            {
                // Notifies only when the collection reference changes. Adding or removing items
                // raises the collection's own change events, not this property change.
                if (_selectedSerialNumbers == value)
                {
                    return;
                }
                _selectedSerialNumbers = value;
                NotifyPropertyChanged(_selectedSerialNumbersEventArgs);
            }
        }


        private String _lastSelectedSerialNumber;
        public static readonly PropertyChangedEventArgs _lastSelectedSerialNumberEventArgs = InfObservableHelper.CreateArgs<AddEditSerialNumbersViewModel>(x => x.LastSelectedSerialNumber);
        public String LastSelectedSerialNumber
        {
            get
            {
                string lastSerialNumber = string.Empty;

                DOLookupExternal dOLookupExternal = CurrentClientHelper.ClientLookup.GetLookupExternal(LookupExternal.PRODUCT__LAST_SELECTED_SERIAL_NUMBER, "Product.LastSelectedSerialNumber");

                _lastSelectedSerialNumber = string.Format("Last Selected Serial Number: {0}", lastSerialNumber);

                return _lastSelectedSerialNumber;
            }
            set
            {
                if (_lastSelectedSerialNumber == value)
                {
                    return;
                }
                _lastSelectedSerialNumber = value;
                NotifyPropertyChanged(_lastSelectedSerialNumberEventArgs);
            }
        }


        /// <summary>
        /// Text for the manual add. Its CanExecute is re-evaluated by the command each time it is
        /// queried, so no extra wiring is needed when the text changes.
        /// </summary>
        private string _manualSerialNumber;
        public static readonly PropertyChangedEventArgs _manualSerialNumberEventArgs = InfObservableHelper.CreateArgs<AddEditSerialNumbersViewModel>(x => x.ManualSerialNumber);
        public string ManualSerialNumber
        {
            get { return _manualSerialNumber; }
            set
            {
                if (_manualSerialNumber == value)
                {
                    return;
                }
                _manualSerialNumber = value;
                NotifyPropertyChanged(_manualSerialNumberEventArgs);
            }
        }


        private DOProductStocktakeSerial _selectedSerialNumber;
        public static readonly PropertyChangedEventArgs _selectedSerialNumberEventArgs = InfObservableHelper.CreateArgs<AddEditSerialNumbersViewModel>(x => x.SelectedSerialNumber);
        public DOProductStocktakeSerial SelectedSerialNumber
        {
            get { return  _selectedSerialNumber; }
            set
            {
                if (_selectedSerialNumber == value)
                {	
                    return;					
                }                
                _selectedSerialNumber = value;                
                NotifyPropertyChanged(_selectedSerialNumberEventArgs);  				 
            } 
        }


        /// <summary>
        /// Start of the numeric range, kept as text so leading zeros can set the padding width.
        /// </summary>
        private string _rangeFromSerialNumber;
        public static readonly PropertyChangedEventArgs _rangeFromSerialNumberEventArgs = InfObservableHelper.CreateArgs<AddEditSerialNumbersViewModel>(x => x.RangeFromSerialNumber);
        public string RangeFromSerialNumber
        {
            get { return _rangeFromSerialNumber; }
            set
            {
                if (_rangeFromSerialNumber == value)
                {
                    return;
                }
                _rangeFromSerialNumber = value;
                NotifyPropertyChanged(_rangeFromSerialNumberEventArgs);
            }
        }


        /// <summary>
        /// End of the numeric range; its leading zeros have no effect on the output.
        /// </summary>
        private string _rangeToSerialNumber;
        public static readonly PropertyChangedEventArgs _rangeToSerialNumberEventArgs = InfObservableHelper.CreateArgs<AddEditSerialNumbersViewModel>(x => x.RangeToSerialNumber);
        public string RangeToSerialNumber
        {
            get { return _rangeToSerialNumber; }
            set
            {
                if (_rangeToSerialNumber == value)
                {
                    return;
                }
                _rangeToSerialNumber = value;
                NotifyPropertyChanged(_rangeToSerialNumberEventArgs);
            }
        }


        /// <summary>
        /// Text placed before each generated number; it may be null or empty.
        /// </summary>
        private string _rangePrefix;
        public static readonly PropertyChangedEventArgs _rangePrefixEventArgs = InfObservableHelper.CreateArgs<AddEditSerialNumbersViewModel>(x => x.RangePrefix);
        public string RangePrefix
        {
            get { return _rangePrefix; }
            set
            {
                if (_rangePrefix == value)
                {
                    return;
                }
                _rangePrefix = value;
                NotifyPropertyChanged(_rangePrefixEventArgs);
            }
        }


        /// <summary>
        /// Text placed after each generated number; it may be null or empty.
        /// </summary>
        private string _rangeSuffix;
        public static readonly PropertyChangedEventArgs _rangeSuffixEventArgs = InfObservableHelper.CreateArgs<AddEditSerialNumbersViewModel>(x => x.RangeSuffix);
        public string RangeSuffix
        {
            get { return _rangeSuffix; }
            set
            {
                if (_rangeSuffix == value)
                {
                    return;
                }
                _rangeSuffix = value;
                NotifyPropertyChanged(_rangeSuffixEventArgs);
            }
        }


        /// <summary>
        /// The list the user picks stock serials from. RefreshInStockSerialNumbers replaces it with
        /// a new instance each time, so bindings see the change through this property's
        /// notification.
        /// </summary>
        private ObservableCollection<DOProductStocktakeSerial> _inStockSerialNumbers;
        public static readonly PropertyChangedEventArgs _inStockSerialNumbersEventArgs = InfObservableHelper.CreateArgs<AddEditSerialNumbersViewModel>(x => x.InStockSerialNumbers);        
        public ObservableCollection<DOProductStocktakeSerial> InStockSerialNumbers
        {
            get { return _inStockSerialNumbers; }
            set
            {
                if (_inStockSerialNumbers == value)
                {
                    return;
                }
                _inStockSerialNumbers = value;
                NotifyPropertyChanged(_inStockSerialNumbersEventArgs);
            }
        }


        /// <summary>
        /// The full stock list as supplied to the view model. Code here only reads it, and it feeds
        /// both the refresh and the read-only refusal check.
        /// </summary>
        private List<DOProductStocktakeSerial> _originalInStockSerialNumbers;
        public static readonly PropertyChangedEventArgs _originalInStockSerialNumbersEventArgs = InfObservableHelper.CreateArgs<AddEditSerialNumbersViewModel>(x => x.OriginalInStockSerialNumbers);        
        public List<DOProductStocktakeSerial> OriginalInStockSerialNumbers
        {
            get { return _originalInStockSerialNumbers; }
            set
            {
                if (_originalInStockSerialNumbers == value)
                {
                    return;
                }
                _originalInStockSerialNumbers = value;
                NotifyPropertyChanged(_originalInStockSerialNumbersEventArgs);
            }
        }


        /// <summary>
        /// Record highlighted in the in-stock list; AddFromInStockCommand needs it to be non-null.
        /// </summary>
        private DOProductStocktakeSerial _selectedInStockSerialNumber;
        public static readonly PropertyChangedEventArgs _selectedInStockSerialNumberEventArgs = InfObservableHelper.CreateArgs<AddEditSerialNumbersViewModel>(x => x.SelectedInStockSerialNumber);        
        public DOProductStocktakeSerial SelectedInStockSerialNumber
        {
            get { return  _selectedInStockSerialNumber; }
            set
            {
                if (_selectedInStockSerialNumber == value)
                {	
                    return;					
                }                
                _selectedInStockSerialNumber = value;                
                NotifyPropertyChanged(_selectedInStockSerialNumberEventArgs);  				 
            } 
        }


        /// <summary>
        /// When true, picking from stock is disabled and typed or generated serials that match
        /// original stock are refused.
        /// </summary>
        private bool _isReadOnlyInStock;
        public static readonly PropertyChangedEventArgs _isReadOnlyInStockEventArgs = InfObservableHelper.CreateArgs<AddEditSerialNumbersViewModel>(x => x.IsReadOnlyInStock);
        public bool IsReadOnlyInStock
        {
            get { return _isReadOnlyInStock;}
            set
            {
                if (_isReadOnlyInStock == value)
                {
                    return;
                }
                _isReadOnlyInStock = value;
                NotifyPropertyChanged(_isReadOnlyInStockEventArgs);
            }
        }


        /// <summary>
        /// Setter notifies only when the value actually changes.
        /// </summary>
        private bool _isEnabledSerialRange;
        public static readonly PropertyChangedEventArgs _isEnabledSerialRangeEventArgs = InfObservableHelper.CreateArgs<AddEditSerialNumbersQuantityViewModel>(x => x.IsEnabledSerialRange);
        public bool IsEnabledSerialRange
        {
            get { return _isEnabledSerialRange; }
            set
            {
                if (_isEnabledSerialRange == value)
                {
                    return;
                }
                _isEnabledSerialRange = value;
                NotifyPropertyChanged(_isEnabledSerialRangeEventArgs);
            }
        }

        /// <summary>
        /// Passed to the factory for every new serial record.
        /// </summary>
        private int _currentProductID;
        public static readonly PropertyChangedEventArgs _currentProductIDEventArgs = InfObservableHelper.CreateArgs<AddEditSerialNumbersQuantityViewModel>(x => x.CurrentProductID);
        public int CurrentProductID
        {
            get { return _currentProductID; }
            set
            {
                if (_currentProductID == value)
                {
                    return;
                }
                _currentProductID = value;
                NotifyPropertyChanged(_currentProductIDEventArgs);
            }
        }

        /// <summary>
        /// Passed to the factory together with the product ID for every new serial record.
        /// </summary>
        private int _currentProductStocktakeBatchID;
        public static readonly PropertyChangedEventArgs _currentProductStocktakeBatchIDEventArgs = InfObservableHelper.CreateArgs<AddEditSerialNumbersQuantityViewModel>(x => x.CurrentProductStocktakeBatchID);
        public int CurrentProductStocktakeBatchID
        {
            get { return _currentProductStocktakeBatchID; }
            set
            {
                if (_currentProductStocktakeBatchID == value)
                {
                    return;
                }
                _currentProductStocktakeBatchID = value;
                NotifyPropertyChanged(_currentProductStocktakeBatchIDEventArgs);
            }
        }

        #endregion Observables

        /// <summary>
        /// Each command's CanExecute and Execute lambdas ignore the command parameter and use view
        /// model state only.
        /// </summary>
        public AddEditSerialNumbersQuantityViewModel()
        {
            AddFromManualCommand = new SimpleCommand<Object, Object>(x => CanExecuteAddFromManualCommand, x => ExecuteAddFromManualCommand());
            AddFromRangeCommand = new SimpleCommand<Object, Object>(x => CanExecuteAddFromRangeCommand, x => ExecuteAddFromRangeCommand());
            AddFromInStockCommand = new SimpleCommand<Object, Object>(x => CanExecuteAddFromInStockCommand, x => ExecuteAddFromInStockCommand());
            RemoveCommand = new SimpleCommand<Object, Object>(x => CanExecuteRemoveCommand, x => ExecuteRemoveCommand());
            OKCommand = new SimpleCommand<Object, Object>(x => CanExecuteOKCommand, x => ExecuteOKCommand());
            CancelCommand = new SimpleCommand<Object, Object>(x => CanExecuteCancelCommand, x => ExecuteCancelCommand());
        }

        /// <summary>
        /// Builds a new collection holding every original stock record whose serial is not
        /// selected, keeping the original order. Example: original A, B, C with B selected gives A,
        /// C. Throws NullReferenceException if OriginalInStockSerialNumbers is null.
        /// </summary>
        public void RefreshInStockSerialNumbers()
        {
            InStockSerialNumbers = new ObservableCollection<DOProductStocktakeSerial>();

            foreach (DOProductStocktakeSerial item in OriginalInStockSerialNumbers)
            {
                if (!ExistsInSelectedSerialNumbers(item.SerialNumber))
                {
                    InStockSerialNumbers.Add(item);
                }
            }
        }

        /// <summary>
        /// Exact, case-sensitive match against the current selection. Each call scans the whole
        /// list, so adding a range of k numbers costs on the order of k² comparisons.
        /// </summary>
        private bool ExistsInSelectedSerialNumbers(String serialNumber)
        {
            List<DOProductStocktakeSerial> items = SelectedSerialNumbers.Where(x => x.SerialNumber == serialNumber).ToList();

            if (items != null && items.Count > 0)
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Throws if OriginalInStockSerialNumbers is null; the add commands only call it in
        /// read-only in-stock mode.
        /// </summary>
        private bool ExistsInOriginalInStockSerialNumbers(String serialNumber)
        {
            List<DOProductStocktakeSerial> items = OriginalInStockSerialNumbers.Where(x => x.SerialNumber == serialNumber).ToList();

            if (items != null && items.Count > 0)
            {
                return true;
            }

            return false;
        }

    }
}
