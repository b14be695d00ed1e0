/*
 * Backs a dialog that builds a list of product stock serial numbers from three sources: a single
 * typed value, a numeric range wrapped in a prefix and suffix, or a pick from an in-stock list.
 * SelectedSerialNumbers is the result being built. InStockSerialNumbers is recomputed from
 * OriginalInStockSerialNumbers by RefreshInStockSerialNumbers, so it shows only in-stock entries
 * not yet selected. A caller sets OriginalInStockSerialNumbers, and IsReadOnlyInStock if wanted,
 * then calls RefreshInStockSerialNumbers before the in-stock list has any content. The manual and
 * range add paths skip a serial string that is already selected, and OK and Cancel both close the
 * pop-up, passing true or false respectively.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Linq.Expressions;
using Cinch;
using Infusion.DataObjects.Helpers;
using Infusion.DataObjects.Products;
using Infusion.BFProxy;
using Infusion.CommonUtilities;
using Infusion.CommonUtilities.Exceptions;
using Infusion.CommonUtilities.Helpers;
using System.Collections.ObjectModel;

namespace Infusion.ViewModels
{
    /// <summary>
    /// Holds the working state of the dialog. Each public property raises change notification only
    /// when the assigned value differs from the current one, by reference for collections and data
    /// objects and by value for strings and bools.
    /// </summary>
    public class AddEditSerialNumbersViewModel : InfEditableValidatingViewModelBase
    {
        #region Constructor

        /// <summary>
        /// Wires each command to a CanExecute property and an Execute method. The command parameter
        /// is ignored in both, so availability depends only on the view model's current state.
        /// </summary>
        public AddEditSerialNumbersViewModel()
        {
            AddFromManualCommand = new SimpleCommand<object, object>(x => CanExecuteAddFromManualCommand, x => ExecuteAddFromManualCommand());
            AddFromRangeCommand = new SimpleCommand<object, object>(x => CanExecuteAddFromRangeCommand, x => ExecuteAddFromRangeCommand());
            AddFromInStockCommand = new SimpleCommand<object, object>(x => CanExecuteAddFromInStockCommand, x => ExecuteAddFromInStockCommand());
            RemoveCommand = new SimpleCommand<object, object>(x => CanExecuteRemoveCommand, x => ExecuteRemoveCommand());
            OKCommand = new SimpleCommand<object, object>(x => CanExecuteOKCommand, x => ExecuteOKCommand());
            CancelCommand = new SimpleCommand<object, object>(x => CanExecuteCancelCommand, x => ExecuteCancelCommand());
        }

        #endregion // Constructor

        #region Public Properties

        /// <summary>
        /// The list being built by the dialog and read back once it closes.
        /// </summary>
        private ObservableCollection<DOProductStockSerial> _selectedSerialNumbers;
        /// <summary>
        /// Each property has a static event-args instance built once from a property expression, so
        /// every notification for that property reuses the same object.
        /// </summary>
        public static readonly PropertyChangedEventArgs _selectedSerialNumbersEventArgs =
            InfObservableHelper.CreateArgs<AddEditSerialNumbersViewModel>(x => x.SelectedSerialNumbers);
        public ObservableCollection<DOProductStockSerial> SelectedSerialNumbers
        {
            // Created lazily, so reads never return null, even after null is assigned through the
            // setter; the add commands and duplicate checks rely on this.
            get
            {
                if (_selectedSerialNumbers == null)
                {
                    _selectedSerialNumbers = new ObservableCollection<DOProductStockSerial>();
                }
                return _selectedSerialNumbers;
            }
            set
            {
                if (_selectedSerialNumbers == value)
                    return;
                _selectedSerialNumbers = value;
                NotifyPropertyChanged(_selectedSerialNumbersEventArgs);
            }
        }

        private string _lastSelectedSerialNumber;
        public static readonly PropertyChangedEventArgs _lastSelectedSerialNumberEventArgs =
            InfObservableHelper.CreateArgs<AddEditSerialNumbersViewModel>(x => x.LastSelectedSerialNumber);
        public string LastSelectedSerialNumber
        {
            get
            {
                string x = "GNHSB638SD23";
                _lastSelectedSerialNumber = string.Format("Last Selected Serial Number: {0}", x);
                return _lastSelectedSerialNumber;
            }
            set
            {
                if (_lastSelectedSerialNumber == value)
                    return;
                _lastSelectedSerialNumber = value;
                NotifyPropertyChanged(_lastSelectedSerialNumberEventArgs);
            }
        }

        /// <summary>
        /// Text typed for a single serial number; it is cleared after a successful manual add so
        /// the next one can be typed.
        /// </summary>
        private string _manualSerialNumber;
        public static readonly PropertyChangedEventArgs _manualSerialNumberEventArgs =
            InfObservableHelper.CreateArgs<AddEditSerialNumbersViewModel>(x => x.ManualSerialNumber);
        public string ManualSerialNumber
        {
            get
            {
                return _manualSerialNumber;
            }
            set
            {
                if (_manualSerialNumber == value)
                    return;
                _manualSerialNumber = value;
                NotifyPropertyChanged(_manualSerialNumberEventArgs);
            }
        }

        /// <summary>
        /// The row chosen in the selected list; RemoveCommand removes this item and is unavailable
        /// while it is null.
        /// </summary>
        private DOProductStockSerial _selectedSerialNumber;
        public static readonly PropertyChangedEventArgs _selectedSerialNumberEventArgs =
            InfObservableHelper.CreateArgs<AddEditSerialNumbersViewModel>(x => x.SelectedSerialNumber);
        public DOProductStockSerial SelectedSerialNumber
        {
            get
            {
                return _selectedSerialNumber;
            }
            set
            {
                if (_selectedSerialNumber == value)
                    return;
                _selectedSerialNumber = value;
                NotifyPropertyChanged(_selectedSerialNumberEventArgs);
            }
        }

        /// <summary>
        /// Start of the range, which must parse as an Int32; its first character and its length
        /// also decide the zero padding used in ExecuteAddFromRangeCommand.
        /// </summary>
        private string _rangeFromSerialNumber;
        public static readonly PropertyChangedEventArgs _rangeFromSerialNumberEventArgs =
            InfObservableHelper.CreateArgs<AddEditSerialNumbersViewModel>(x => x.RangeFromSerialNumber);
        public string RangeFromSerialNumber
        {
            get
            {
                return _rangeFromSerialNumber;
            }
            set
            {
                if (_rangeFromSerialNumber == value)
                    return;
                _rangeFromSerialNumber = value;
                NotifyPropertyChanged(_rangeFromSerialNumberEventArgs);
            }
        }

        /// <summary>
        /// End of the range, inclusive; only its numeric value is used, never its length.
        /// </summary>
        private string _rangeToSerialNumber;
        public static readonly PropertyChangedEventArgs _rangeToSerialNumberEventArgs =
            InfObservableHelper.CreateArgs<AddEditSerialNumbersViewModel>(x => x.RangeToSerialNumber);
        public string RangeToSerialNumber
        {
            get
            {
                return _rangeToSerialNumber;
            }
            set
            {
                if (_rangeToSerialNumber == value)
                    return;
                _rangeToSerialNumber = value;
                NotifyPropertyChanged(_rangeToSerialNumberEventArgs);
            }
        }

        /// <summary>
        /// Text placed before each generated number, e.g. prefix "SN-" with number 7 gives "SN-7";
        /// null or empty adds nothing.
        /// </summary>
        private string _rangePrefix;
        public static readonly PropertyChangedEventArgs _rangePrefixEventArgs =
            InfObservableHelper.CreateArgs<AddEditSerialNumbersViewModel>(x => x.RangePrefix);
        public string RangePrefix
        {
            get
            {
                return _rangePrefix;
            }
            set
            {
                if (_rangePrefix == value)
                    return;
                _rangePrefix = value;
                NotifyPropertyChanged(_rangePrefixEventArgs);
            }
        }

        /// <summary>
        /// Text placed after each generated number; null or empty adds nothing.
        /// </summary>
        private string _rangeSuffix;
        public static readonly PropertyChangedEventArgs _rangeSuffixEventArgs =
            InfObservableHelper.CreateArgs<AddEditSerialNumbersViewModel>(x => x.RangeSuffix);
        public string RangeSuffix
        {
            get
            {
                return _rangeSuffix;
            }
            set
            {
                if (_rangeSuffix == value)
                    return;
                _rangeSuffix = value;
                NotifyPropertyChanged(_rangeSuffixEventArgs);
            }
        }

        /// <summary>
        /// Derived view of OriginalInStockSerialNumbers minus anything already selected. It is
        /// replaced with a new collection on each refresh rather than edited in place, and stays
        /// null until the first refresh or assignment.
        /// </summary>
        private ObservableCollection<DOProductStockSerial> _inStockSerialNumbers;
        public static readonly PropertyChangedEventArgs _inStockSerialNumbersEventArgs =
            InfObservableHelper.CreateArgs<AddEditSerialNumbersViewModel>(x => x.InStockSerialNumbers);
        public ObservableCollection<DOProductStockSerial> InStockSerialNumbers
        {
            get
            {
                return _inStockSerialNumbers;
            }
            set
            {
                if (_inStockSerialNumbers == value)
                    return;
                _inStockSerialNumbers = value;
                NotifyPropertyChanged(_inStockSerialNumbersEventArgs);
            }
        }

        /// <summary>
        /// Master in-stock list supplied from outside; this class only reads it, and every refresh
        /// filters from it. Manual and range adds consult it when IsReadOnlyInStock is true, so it
        /// needs a value in that mode.
        /// </summary>
        private List<DOProductStockSerial> _originalInStockSerialNumbers;
        public static readonly PropertyChangedEventArgs _originalInStockSerialNumbersEventArgs =
            InfObservableHelper.CreateArgs<AddEditSerialNumbersViewModel>(x => x.OriginalInStockSerialNumbers);
        public List<DOProductStockSerial> OriginalInStockSerialNumbers
        {
            get
            {
                return _originalInStockSerialNumbers;
            }
            set
            {
                if (_originalInStockSerialNumbers == value)
                    return;
                _originalInStockSerialNumbers = value;
                NotifyPropertyChanged(_originalInStockSerialNumbersEventArgs);
            }
        }

        /// <summary>
        /// The in-stock row chosen for AddFromInStockCommand.
        /// </summary>
        private DOProductStockSerial _selectedInStockSerialNumber;
        public static readonly PropertyChangedEventArgs _selectedInStockSerialNumberEventArgs =
            InfObservableHelper.CreateArgs<AddEditSerialNumbersViewModel>(x => x.SelectedInStockSerialNumber);
        public DOProductStockSerial SelectedInStockSerialNumber
        {
            get
            {
                return _selectedInStockSerialNumber;
            }
            set
            {
                if (_selectedInStockSerialNumber == value)
                    return;
                _selectedInStockSerialNumber = value;
                NotifyPropertyChanged(_selectedInStockSerialNumberEventArgs);
            }
        }

        /// <summary>
        /// When true, the in-stock pick command is disabled, and manual or range entries whose
        /// serial already appears in the original in-stock list are skipped without any message.
        /// </summary>
        private bool _isReadOnlyInStock;
        public static readonly PropertyChangedEventArgs _isReadOnlyInStockEventArgs =
            InfObservableHelper.CreateArgs<AddEditSerialNumbersViewModel>(x => x.IsReadOnlyInStock);
        public bool IsReadOnlyInStock
        {
            get
            {
                return _isReadOnlyInStock;
            }
            set
            {
                if (_isReadOnlyInStock == value)
                    return;
                _isReadOnlyInStock = value;
                NotifyPropertyChanged(_isReadOnlyInStockEventArgs);
            }
        }

        #endregion // Public Properties

        #region Commands

        #region AddFromManualCommand

        /// <summary>
        /// True only when ManualSerialNumber has non-whitespace text. The text is not trimmed
        /// before it is added, so " A1 " and "A1" are stored as different serials.
        /// </summary>
        private bool CanExecuteAddFromManualCommand
        {
            get
            {
                bool canExecute = true;

                if (string.IsNullOrWhiteSpace(ManualSerialNumber))
                {
                    canExecute = false;
                }

                return canExecute;
            }
        }

        public SimpleCommand<object, object> AddFromManualCommand { get; private set; }

        /// <summary>
        /// Adds one serial from the typed text if that text is not already selected. A duplicate,
        /// or in read-only mode a match in the original in-stock list, is ignored silently and the
        /// typed text stays in the box.
        /// </summary>
        private void ExecuteAddFromManualCommand()
        {
            try
            {
                // A new data object is created through the client products helper with argument 0,
                // and only its SerialNumber is filled in here.
                DOProductStockSerial newSerialNumber = CurrentClientHelper.ClientProducts.CreateProductStockSerial(0);
                newSerialNumber.SerialNumber = ManualSerialNumber;
                if (!ExistsInSelectedSerialNumbers(newSerialNumber.SerialNumber))
                {
                    bool addNewSerial = true;
                    // If the dialog is read only, serial numbers located in the original in stock serial numbers list are not added
                    if (IsReadOnlyInStock)
                    {
                        if (ExistsInOriginalInStockSerialNumbers(newSerialNumber.SerialNumber))
                        {
                            addNewSerial = false;
                        }
                    }
                    if (addNewSerial)
                    {
                        SelectedSerialNumbers.Add(newSerialNumber);
                        // Clearing the box and refreshing happen only when something was added;
                        // the refresh drops the matching in-stock entry if the typed text equals
                        // its serial.
                        ManualSerialNumber = String.Empty;
                        RefreshInStockSerialNumbers();
                    }
                }
            }
            catch (Exception ex)
            {
                // Shared handler pattern used by every command: the exception goes to
                // ExceptionHelper.CheckExceptionType with GlobalException, then its message is
                // shown in an error box and it is logged under EventCategory.Error.
                ExceptionHelper.CheckExceptionType(ex, typeof(GlobalException));
                _messageBoxService.ShowError(ex.Message);
                CurrentClientHelper.ClientAudit.LogException(ex, EventCategory.Error);
            }
        }

        #endregion // AddFromManualCommand

        #region AddFromRangeCommand

        /// <summary>
        /// Both range ends must contain text; whether they parse as numbers is found out only when
        /// the command runs.
        /// </summary>
        private bool CanExecuteAddFromRangeCommand
        {
            get
            {
                bool canExecute = true;

                if (string.IsNullOrWhiteSpace(RangeFromSerialNumber))
                {
                    canExecute = false;
                }

                if (string.IsNullOrWhiteSpace(RangeToSerialNumber))
                {
                    canExecute = false;
                }

                return canExecute;
            }
        }

        public SimpleCommand<object, object> AddFromRangeCommand { get; private set; }

        /// <summary>
        /// Generates one serial per integer from the start to the end inclusive, optionally zero
        /// padded, between prefix and suffix. It skips duplicates and, in read-only mode, serials
        /// in the original in-stock list. If the start is greater than the end, nothing is added
        /// and only the refresh runs.
        /// </summary>
        private void ExecuteAddFromRangeCommand()
        {
            try
            {
                int leadingZeros = 0;

                // Convert to integer
                int nRangeStart = Convert.ToInt32(RangeFromSerialNumber);
                // Text that is not a whole number, or does not fit in Int32, makes Convert.ToInt32
                // throw here or on the line above; the catch below then shows the message before
                // anything is added.
                int nRangeEnd = Convert.ToInt32(RangeToSerialNumber);

                // Check if strings start with 0 when converted to integer we loose leading 0
                if (RangeFromSerialNumber.StartsWith("0"))
                {
                    // Padding width is the whole length of the start text, and applies only when
                    // that text begins with "0". Start "007" with end "012" builds format "000"
                    // and yields 007 to 012; start "7" gets no padding and yields 7 to 12. Longer
                    // numbers are never cut, so "08" to "120" yields 08 to 99, then 100 to 120.
                    leadingZeros = RangeFromSerialNumber.Length;
                }

                // Create the format string
                string format = String.Empty;
                // Builds a custom numeric format of that many "0" digits. With no leading zero it
                // stays empty, and ToString with an empty format prints the plain number.
                for (int i = 1; i <= leadingZeros; i++)
                {
                    format += "0";
                }

                // Example: prefix "SN-", suffix "-B", start "09" and end "11" produce SN-09-B,
                // SN-10-B and SN-11-B. Each candidate is checked against SelectedSerialNumbers, so
                // serials selected earlier are skipped while the rest of the range is still added.
                for (int nCurrent = nRangeStart; nCurrent <= nRangeEnd; nCurrent++)
                {
                    // Initialize ProductStockSerial
                    DOProductStockSerial associatedPrimarySerial_CurrentValue = CurrentClientHelper.ClientProducts.CreateProductStockSerial(0);
                    associatedPrimarySerial_CurrentValue.SerialNumber = string.Format("{0}{1}{2}",
                                                                      this.RangePrefix,
                                                                      nCurrent.ToString(format),
                                                                      this.RangeSuffix);

                    if (!ExistsInSelectedSerialNumbers(associatedPrimarySerial_CurrentValue.SerialNumber))
                    {
                        bool addNewSerial = true;
                        // If the dialog is read only, serial numbers located in the original in stock serial numbers list are not added
                        if (IsReadOnlyInStock)
                        {
                            if (ExistsInOriginalInStockSerialNumbers(associatedPrimarySerial_CurrentValue.SerialNumber))
                            {
                                addNewSerial = false;
                            }
                        }
                        if (addNewSerial)
                        {
                            SelectedSerialNumbers.Add(associatedPrimarySerial_CurrentValue);
                        }
                    }
                }

                // Runs once after the whole range rather than per item, even when nothing was
                // added. If an exception stops the loop partway, the items already added stay in
                // the list and this refresh does not run.
                RefreshInStockSerialNumbers();
            }
            catch (Exception ex)
            {
                ExceptionHelper.CheckExceptionType(ex, typeof(GlobalException));
                _messageBoxService.ShowError(ex.Message);
                CurrentClientHelper.ClientAudit.LogException(ex, EventCategory.Error);
            }
        }

        #endregion // AddFromRangeCommand

        #region AddFromInStockCommand

        /// <summary>
        /// Available only when the dialog is not read-only, an in-stock row is chosen, and the
        /// in-stock list exists and is non-empty.
        /// </summary>
        private bool CanExecuteAddFromInStockCommand
        {
            get
            {
                bool canExecute = true;

                if (IsReadOnlyInStock)
                {
                    canExecute = false;
                }

                if (SelectedInStockSerialNumber == null)
                {
                    canExecute = false;
                }

                if (InStockSerialNumbers == null || InStockSerialNumbers.Count == 0)
                {
                    canExecute = false;
                }

                return canExecute;
            }
        }

        public SimpleCommand<object, object> AddFromInStockCommand { get; private set; }

        /// <summary>
        /// Adds the chosen in-stock object itself rather than a new one, then refreshes so it
        /// leaves the in-stock list. No duplicate check happens here; it relies on the refresh
        /// having already removed selected serials from the list being picked from.
        /// </summary>
        private void ExecuteAddFromInStockCommand()
        {
            try
            {
                SelectedSerialNumbers.Add(SelectedInStockSerialNumber);
                RefreshInStockSerialNumbers();
            }
            catch (Exception ex)
            {
                ExceptionHelper.CheckExceptionType(ex, typeof(GlobalException));
                _messageBoxService.ShowError(ex.Message);
                CurrentClientHelper.ClientAudit.LogException(ex, EventCategory.Error);
            }
        }

        #endregion // AddFromInStockCommand

        #region RemoveCommand

        private bool CanExecuteRemoveCommand
        {
            get
            {
                bool canExecute = true;

                if (SelectedSerialNumber == null)
                {
                    canExecute = false;
                }

                return canExecute;
            }
        }

        public SimpleCommand<object, object> RemoveCommand { get; private set; }

        /// <summary>
        /// Removes the chosen object by reference from the selected list. The in-stock list is not
        /// rebuilt here, so a removed in-stock serial shows there again only at the next refresh,
        /// from an add or an outside call.
        /// </summary>
        private void ExecuteRemoveCommand()
        {
            try
            {
                int productStockSerialID = SelectedSerialNumber.ProductStockSerialID;
                SelectedSerialNumbers.Remove(SelectedSerialNumber);
            }
            catch (Exception ex)
            {
                ExceptionHelper.CheckExceptionType(ex, typeof(GlobalException));
                _messageBoxService.ShowError(ex.Message);
                CurrentClientHelper.ClientAudit.LogException(ex, EventCategory.Error);
            }
        }

        #endregion // RemoveCommand

        #region OKCommand

        /// <summary>
        /// OK needs at least one selected serial; with an empty list only Cancel can close the
        /// dialog.
        /// </summary>
        private bool CanExecuteOKCommand
        {
            get
            {
                bool canExecute = true;

                if (SelectedSerialNumbers == null)
                {
                    canExecute = false;
                }
                else if (SelectedSerialNumbers.Count == 0)
                {
                    canExecute = false;
                }

                return canExecute;
            }
        }

        public SimpleCommand<object, object> OKCommand { get; private set; }

        private void ExecuteOKCommand()
        {
            try
            {
                // Passing true to the inherited CloseActivePopUpCommand is what tells OK apart
                // from Cancel, which passes false.
                CloseActivePopUpCommand.Execute(true);
            }
            catch (Exception ex)
            {
                ExceptionHelper.CheckExceptionType(ex, typeof(GlobalException));
                _messageBoxService.ShowError(ex.Message);
                CurrentClientHelper.ClientAudit.LogException(ex, EventCategory.Error);
            }
        }

        #endregion // OKCommand

        #region CancelCommand

        /// <summary>
        /// Always available, so the dialog can be closed even with nothing selected.
        /// </summary>
        private bool CanExecuteCancelCommand
        {
            get
            {
                bool canExecute = true;

                return canExecute;
            }
        }

        public SimpleCommand<object, object> CancelCommand { get; private set; }

        private void ExecuteCancelCommand()
        {
            try
            {
                CloseActivePopUpCommand.Execute(false);
            }
            catch (Exception ex)
            {
                ExceptionHelper.CheckExceptionType(ex, typeof(GlobalException));
                _messageBoxService.ShowError(ex.Message);
                CurrentClientHelper.ClientAudit.LogException(ex, EventCategory.Error);
            }
        }

        #endregion // CancelCommand

        #endregion // Commands

        #region Methods

        /// <summary>
        /// Public so the owner can call it after setting OriginalInStockSerialNumbers. It assigns a
        /// fresh collection through the property, which raises change notification for the whole
        /// list, then fills it with each original entry whose serial text is not selected. Example:
        /// originals A, B and C with B selected gives A and C. With no originals the list is empty,
        /// not null.
        /// </summary>
        public void RefreshInStockSerialNumbers()
        {
            InStockSerialNumbers = new ObservableCollection<DOProductStockSerial>();
            if (OriginalInStockSerialNumbers != null)
            {
                foreach (DOProductStockSerial productStockSerial in OriginalInStockSerialNumbers)
                {
                    if (!ExistsInSelectedSerialNumbers(productStockSerial.SerialNumber))
                    {
                        InStockSerialNumbers.Add(productStockSerial);
                    }
                }
            }
        }

        /// <summary>
        /// Matches by exact, case-sensitive serial text rather than by object or ID, so a new
        /// object carrying the same text as a selected one counts as present.
        /// </summary>
        private bool ExistsInSelectedSerialNumbers(String serialNumber)
        {
            List<DOProductStockSerial> existingSerialNumbers = SelectedSerialNumbers.Where(x => x.SerialNumber == serialNumber).ToList();

            return existingSerialNumbers != null && existingSerialNumbers.Count != 0;
        }
        /// <summary>
        /// Uses the same text match against the original in-stock list. It reads
        /// OriginalInStockSerialNumbers directly, so that list must be set whenever
        /// IsReadOnlyInStock makes the add commands call this.
        /// </summary>
        private bool ExistsInOriginalInStockSerialNumbers(String serialNumber)
        {
            List<DOProductStockSerial> existingSerialNumbers = OriginalInStockSerialNumbers.Where(x => x.SerialNumber == serialNumber).ToList();

            return existingSerialNumbers != null && existingSerialNumbers.Count != 0;
        }

        #endregion // Methods
    }
}
