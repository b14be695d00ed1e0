/*
 * Collects a set of product filter ranges, date windows, a product type, a price level and an
 * include-inactive flag, then applies new promotional from/to dates to the matching products in
 * one service call. Each property keeps a backing field and raises PropertyChanged through a
 * shared static args instance only when its value actually changes. The product type and price
 * level lists load lazily on first read. Loading the price levels also picks the first level as
 * the selection. UpdateCommand asks for confirmation, passes every filter value to
 * UpdatePromotionalDates, then reports success or shows and logs the error.
 */
using System;
using System.Linq;
using System.Collections.ObjectModel;
using Cinch;
using Infusion.DataObjects.Products;
using Infusion.CommonUtilities;
using Infusion.DataObjects.Customers;
using Infusion.BusinessUtilities;
using System.Windows;
using System.Windows.Controls;
using System.Runtime.Serialization;
using Infusion.DataObjects;
using Infusion.BFProxy;
using Infusion.CommonUtilities.Helpers;
using Infusion.CommonUtilities.Exceptions;
using Infusion.DataObjects.Helpers;

namespace Infusion.ViewModels
{
	public class ProductUpdatePricesViewModel : InfViewModelBase
	{
		/// <summary>
		/// Constructor
		/// </summary>
		public ProductUpdatePricesViewModel()
		{
			// Both the can-execute predicate and the execute action ignore the command parameter;
			// the command reads all of its input from this view model's properties.
			this.UpdateCommand = new SimpleCommand<object, object>(x => CanExecuteUpdateCommand, x => this.ExecuteUpdateCommand());

		}

        #region Proceties

        // Product range
        private string _productCodeFrom = null;

        /// <summary>
        /// The lower bound of each code range starts as null and the upper bound starts as a run of
        /// 'Z' characters. Untouched range fields are passed to the update call with exactly these
        /// values.
        /// </summary>
        private string _productCodeTo = "ZZZZZZZZZZZZZZZ";


        // Barcode range
        private string _barcodeFrom = null;
        /// <summary>
        /// The event args objects are static, so every notification for a given property reuses one
        /// instance instead of allocating a new one.
        /// </summary>
        public static readonly System.ComponentModel.PropertyChangedEventArgs _productCodeFromEventArgs = InfObservableHelper.CreateArgs<ProductUpdatePromoDatesViewModel>(x => x.ProductCodeFrom);
        public static readonly System.ComponentModel.PropertyChangedEventArgs _productCodeToEventArgs = InfObservableHelper.CreateArgs<ProductUpdatePromoDatesViewModel>(x => x.ProductCodeTo);

        public string ProductCodeFrom
        {
            get { return _productCodeFrom; }
            set
            {
                // This guard stops a re-bound control from raising PropertyChanged when the value
                // it writes back is unchanged. The other setters use the same pattern.
                if (_productCodeFrom == value)
                    return;
                _productCodeFrom = value;
                NotifyPropertyChanged(_productCodeFromEventArgs);
            }
        }

        public string ProductCodeTo
        {
            get { return _productCodeTo; }
            set
            {
                if (_productCodeTo == value)
                    return;
                _productCodeTo = value;
                NotifyPropertyChanged(_productCodeToEventArgs);
            }
        }

        private string _barcodeTo = "ZZZZZZZZZZZZZZZ";


        // Group range
        private string _groupCodeFrom = null;
        public static readonly System.ComponentModel.PropertyChangedEventArgs _barcodeFromEventArgs = InfObservableHelper.CreateArgs<ProductUpdatePromoDatesViewModel>(x => x.BarcodeFrom);
        public static readonly System.ComponentModel.PropertyChangedEventArgs _barcodeToEventArgs = InfObservableHelper.CreateArgs<ProductUpdatePromoDatesViewModel>(x => x.BarcodeTo);

        public string BarcodeFrom
        {
            get { return _barcodeFrom; }
            set
            {
                if (_barcodeFrom == value)
                    return;
                _barcodeFrom = value;
                NotifyPropertyChanged(_barcodeFromEventArgs);
            }
        }

        public string BarcodeTo
        {
            get { return _barcodeTo; }
            set
            {
                if (_barcodeTo == value)
                    return;
                _barcodeTo = value;
                NotifyPropertyChanged(_barcodeToEventArgs);
            }
        }

        private string _groupCodeTo = "ZZZZZZZZZZZZZZZ";


        // Sub group range
        private string _subGroupFrom = null;
        public static readonly System.ComponentModel.PropertyChangedEventArgs _groupCodeFromEventArgs = InfObservableHelper.CreateArgs<ProductUpdatePromoDatesViewModel>(x => x.GroupCodeFrom);
        public static readonly System.ComponentModel.PropertyChangedEventArgs _groupCodeToEventArgs = InfObservableHelper.CreateArgs<ProductUpdatePromoDatesViewModel>(x => x.GroupCodeTo);

        public string GroupCodeFrom
        {
            get { return _groupCodeFrom; }
            set
            {
                if (_groupCodeFrom == value)
                    return;
                _groupCodeFrom = value;
                NotifyPropertyChanged(_groupCodeFromEventArgs);
            }
        }

        public string GroupCodeTo
        {
            get { return _groupCodeTo; }
            set
            {
                if (_groupCodeTo == value)
                    return;
                _groupCodeTo = value;
                NotifyPropertyChanged(_groupCodeToEventArgs);
            }
        }

        private string _subGroupTo = "ZZZZZZZZZZZZZZZ";


        /// <summary>
        /// The current-from-date window defaults to GlobalConstants.MinimumDate up to the date this
        /// instance was built. Because this is an instance field initializer, DateTime.Now.Date is
        /// read at construction time and the time of day is midnight.
        /// </summary>
        private DateTime _currentFromDateFrom = GlobalConstants.MinimumDate;
        public static readonly System.ComponentModel.PropertyChangedEventArgs _subGroupFromEventArgs = InfObservableHelper.CreateArgs<ProductUpdatePromoDatesViewModel>(x => x.SubGroupFrom);
        public static readonly System.ComponentModel.PropertyChangedEventArgs _subGroupToEventArgs = InfObservableHelper.CreateArgs<ProductUpdatePromoDatesViewModel>(x => x.SubGroupTo);

        public string SubGroupFrom
        {
            get { return _subGroupFrom; }
            set
            {
                if (_subGroupFrom == value)
                    return;
                _subGroupFrom = value;
                NotifyPropertyChanged(_subGroupFromEventArgs);
            }
        }

        public string SubGroupTo
        {
            get { return _subGroupTo; }
            set
            {
                if (_subGroupTo == value)
                    return;
                _subGroupTo = value;
                NotifyPropertyChanged(_subGroupToEventArgs);
            }
        }

        /// <summary>
        /// This value is fixed when the view model is constructed. A view left open past midnight
        /// still defaults to the earlier day.
        /// </summary>
        private DateTime _currentFromDateTo = DateTime.Now.Date;


        private DateTime _currentToDateFrom = GlobalConstants.MinimumDate;
        public static readonly System.ComponentModel.PropertyChangedEventArgs _currentFromDateFromEventArgs = InfObservableHelper.CreateArgs<ProductUpdatePromoDatesViewModel>(x => x.CurrentFromDateFrom);
        public static readonly System.ComponentModel.PropertyChangedEventArgs _currentFromDateToEventArgs = InfObservableHelper.CreateArgs<ProductUpdatePromoDatesViewModel>(x => x.CurrentFromDateTo);

        public DateTime CurrentFromDateFrom
        {
            get { return _currentFromDateFrom; }
            set
            {
                if (_currentFromDateFrom == value)
                    return;
                _currentFromDateFrom = value;
                NotifyPropertyChanged(_currentFromDateFromEventArgs);
            }
        }

        public DateTime CurrentFromDateTo
        {
            get { return _currentFromDateTo; }
            set
            {
                if (_currentFromDateTo == value)
                    return;
                _currentFromDateTo = value;
                NotifyPropertyChanged(_currentFromDateToEventArgs);
            }
        }

        /// <summary>
        /// This has the same construction-time default as _currentFromDateTo. Together with
        /// _currentToDateFrom it bounds the products' existing to-dates.
        /// </summary>
        private DateTime _currentToDateTo = DateTime.Now.Date;


        /// <summary>
        /// This starts at 0 and is sent unchanged to UpdatePromotionalDates. The ProductTypes list
        /// offers a -1 entry for products with no assigned type.
        /// </summary>
        private int _selectedProductTypeID = 0;
        public static readonly System.ComponentModel.PropertyChangedEventArgs _currentToDateFromEventArgs = InfObservableHelper.CreateArgs<ProductUpdatePromoDatesViewModel>(x => x.CurrentToDateFrom);
        public static readonly System.ComponentModel.PropertyChangedEventArgs _currentToDateToEventArgs = InfObservableHelper.CreateArgs<ProductUpdatePromoDatesViewModel>(x => x.CurrentToDateTo);

        public DateTime CurrentToDateFrom
        {
            get { return _currentToDateFrom; }
            set
            {
                if (_currentToDateFrom == value)
                    return;
                _currentToDateFrom = value;
                NotifyPropertyChanged(_currentToDateFromEventArgs);
            }
        }

        public DateTime CurrentToDateTo
        {
            get { return _currentToDateTo; }
            set
            {
                if (_currentToDateTo == value)
                    return;
                _currentToDateTo = value;
                NotifyPropertyChanged(_currentToDateToEventArgs);
            }
        }

        /// <summary>
        /// This remains null until something reads PriceLevels, or until a binding sets it.
        /// ExecuteUpdateCommand reads its Description and LookupID, so PriceLevels must be loaded
        /// before the command runs.
        /// </summary>
        private DOLookupExternal _selectedPriceLevel;
        public static readonly System.ComponentModel.PropertyChangedEventArgs _selectedProductTypeIDEventArgs = InfObservableHelper.CreateArgs<ProductUpdatePromoDatesViewModel>(x => x.SelectedProductTypeID);

        public int SelectedProductTypeID
        {
            get { return _selectedProductTypeID; }
            set
            {
                if (_selectedProductTypeID == value)
                    return;
                _selectedProductTypeID = value;
                NotifyPropertyChanged(_selectedProductTypeIDEventArgs);
            }
        }

        /// <summary>
        /// The setter uses reference equality on DOLookupExternal. Assigning a different instance
        /// that describes the same level still raises PropertyChanged.
        /// </summary>
        [DataMember]
        public virtual DOLookupExternal SelectedPriceLevel
        {
            get { return _selectedPriceLevel; }
            set
            {
                if (_selectedPriceLevel == value)
                    return;
                _selectedPriceLevel = value;
                NotifyPropertyChanged(_selectedPriceLevelEventArgs);
            }
        }
        public static readonly System.ComponentModel.PropertyChangedEventArgs _selectedPriceLevelEventArgs = InfObservableHelper.CreateArgs<ProductUpdatePromoDatesViewModel>(x => x.SelectedPriceLevel);

        /// <summary>
        /// This flag is passed straight through to the update call. It defaults to false.
        /// </summary>
        private bool _includeInactive = false;
        public bool IncludeInactive
        {
            get { return _includeInactive; }
            set
            {
                if (_includeInactive == value)
                    return;
                _includeInactive = value;
                NotifyPropertyChanged(_includeInactiveEventArgs);
            }
        }
        public static readonly System.ComponentModel.PropertyChangedEventArgs _includeInactiveEventArgs = InfObservableHelper.CreateArgs<ProductUpdatePromoDatesViewModel>(x => x.IncludeInactive);

        /// <summary>
        /// The new promotional window defaults to GlobalConstants.MinimumDate through today's date
        /// as of construction. Both values are sent as-is with no check that the from date precedes
        /// the to date.
        /// </summary>
        private DateTime _newFromDate = GlobalConstants.MinimumDate;
        public DateTime NewFromDate
        {
            get { return _newFromDate; }
            set
            {
                if (_newFromDate == value)
                    return;
                _newFromDate = value;
                NotifyPropertyChanged(_newFromDateEventArgs);
            }
        }
        public static readonly System.ComponentModel.PropertyChangedEventArgs _newFromDateEventArgs = InfObservableHelper.CreateArgs<ProductUpdatePromoDatesViewModel>(x => x.NewFromDate);

        private DateTime _newToDate = DateTime.Now.Date;
        public DateTime NewToDate
        {
            get { return _newToDate; }
            set
            {
                if (_newToDate == value)
                    return;
                _newToDate = value;
                NotifyPropertyChanged(_newToDateEventArgs);
            }
        }
        public static readonly System.ComponentModel.PropertyChangedEventArgs _newToDateEventArgs = InfObservableHelper.CreateArgs<ProductUpdatePromoDatesViewModel>(x => x.NewToDate);

        /// <summary>
        /// This list is built on first read rather than in the constructor, so the product type
        /// lookup runs only when the view asks for it.
        /// </summary>
        private ObservableCollection<DOProductType> _productTypes;
        [DataMember]
        public virtual ObservableCollection<DOProductType> ProductTypes
        {
            get {
                // The lazy load assigns the backing field directly, so the first read raises no
                // PropertyChanged. Only the setter notifies.
                if (_productTypes == null)
                {
                    _productTypes = new ObservableCollection<DOProductType>(CurrentClientHelper.ClientProducts.GetProductTypes(false));
                    // The two Insert(0, ...) calls run in this order so that the final list starts
                    // with "All Types", then "Unassigned" (ID -1), then the types returned by
                    // GetProductTypes(false).
                    _productTypes.Insert(0, new DOProductType { ProductTypeID = -1, Code = "** Unassigned **" });
                    // ProductTypeID is not set on this entry, so it keeps DOProductType's default
                    // ID value.
                    _productTypes.Insert(0, new DOProductType { Code = "** All Types **" });
                }
                return _productTypes; 
            }
            set
            {
                if (_productTypes == value)
                    return;
                _productTypes = value;
                NotifyPropertyChanged(_productTypesEventArgs);
            }
        }
        public static readonly System.ComponentModel.PropertyChangedEventArgs _productTypesEventArgs = InfObservableHelper.CreateArgs<ProductUpdatePromoDatesViewModel>(x => x.ProductTypes);

        private ObservableCollection<DOLookupExternal> _priceLevels;
        [DataMember]
        public virtual ObservableCollection<DOLookupExternal> PriceLevels
        {
            get
            {
                // This uses the same lazy-load pattern as ProductTypes. It also has a side effect:
                // on first read it chooses the default selection.
                if (_priceLevels == null)
                {
                    // The levels come from the cached external lookup for
                    // LookupExternal.ProductPricingLevel. The false argument is passed exactly as
                    // ProductTypes passes it.
                    _priceLevels = new ObservableCollection<DOLookupExternal>(CurrentClientHelper.ClientLookup.GetLookupExternalsCached(LookupExternal.ProductPricingLevel, false));
                    // This goes through the property setter, so the selection change is announced
                    // even though the list itself is not. If the lookup returns no levels,
                    // FirstOrDefault yields null and SelectedPriceLevel stays null.
                    this.SelectedPriceLevel = _priceLevels.FirstOrDefault();
                }
                return _priceLevels;
            }
            set
            {
                if (_priceLevels == value)
                    return;
                _priceLevels = value;
                NotifyPropertyChanged(_priceLevelsEventArgs);
            }
        }
        public static readonly System.ComponentModel.PropertyChangedEventArgs _priceLevelsEventArgs = InfObservableHelper.CreateArgs<ProductUpdatePromoDatesViewModel>(x => x.PriceLevels); 
        #endregion

        #region Commands

        public SimpleCommand<object, object> UpdateCommand { get; private set; }

        /// <summary>
        /// This always returns true, so the update button is never disabled by this command,
        /// whatever the filter values are.
        /// </summary>
        private bool CanExecuteUpdateCommand
        {
            get { return true; }
        }

        /// <summary>
        /// The whole operation runs synchronously on the calling thread. Any exception is caught,
        /// including one raised while building the confirmation text, and it goes to the error path
        /// below.
        /// </summary>
        private void ExecuteUpdateCommand()
        {
            try
            {
                // Nothing is sent to the service unless the user answers Yes. A No answer returns
                // silently with no message.
                if (_messageBoxService.ShowYesNo(string.Format("Are you sure you wish to update the {0} Promotional Dates of the chosen Products?",
                    this.SelectedPriceLevel.Description), CustomDialogIcons.Question) == CustomDialogResults.Yes)
                {
                    // The 17 arguments are positional: code ranges, then the two current-date
                    // windows, then the type ID, the price level ID, the inactive flag, and the
                    // new dates. Their order must match the UpdatePromotionalDates signature
                    // exactly.
                    CurrentClientHelper.ClientProducts.UpdatePromotionalDates(this.ProductCodeFrom,
                        this.ProductCodeTo, this.BarcodeFrom, this.BarcodeTo, this.GroupCodeFrom, 
                        this.GroupCodeTo, this.SubGroupFrom, this.SubGroupTo, 
                        this.CurrentFromDateFrom, this.CurrentFromDateTo, this.CurrentToDateFrom, 
                        this.CurrentToDateTo, this.SelectedProductTypeID, this.SelectedPriceLevel.LookupID, 
                        this.IncludeInactive, this.NewFromDate, this.NewToDate);

                    // This is shown only after the service call returns without throwing.
                    _messageBoxService.ShowInformation("Your promotional dates have been updated.");
                }
            }
            catch (Exception ex)
            {
                // The exception is passed to CheckExceptionType before the error is displayed or
                // logged, so anything that method does with the exception happens first.
                ExceptionHelper.CheckExceptionType(ex, typeof(GlobalException));
                _messageBoxService.ShowError(ex.Message);
                // The failure is logged after the user has dismissed or seen the error message,
                // and it is logged under EventCategory.Error.
                CurrentClientHelper.ClientAudit.LogException(ex, EventCategory.Error);
            }
        }

        #endregion

    }
}
