using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Runtime.Serialization;
using Cinch;
using Infusion.CommonUtilities;
using Infusion.CommonUtilities.Exceptions;
using Infusion.CommonUtilities.Helpers;
using Infusion.DataObjects;
using Infusion.DataObjects.Helpers;
using Infusion.DataObjects.Products;
using Infusion.ViewModels.Helpers;
using System.Linq;
using InfObservableHelper = Infusion.DataObjects.Helpers.InfObservableHelper;

namespace Infusion.ViewModels
{
    /// <summary>
    /// Client view model for updating the promotional dates of products
    /// </summary>
    public class ProductUpdatePromoDatesViewModel : InfViewModelBase
    {
        #region Constructors

        /// <summary>
        /// Initializes a new instance of the ProductUpdatePromoDatesViewModel class.
        /// </summary>
        public ProductUpdatePromoDatesViewModel()
        {
            // The command is created once per instance, and both lambdas ignore the command
            // parameter.
            UpdateCommand = new SimpleCommand<object, object>(x => CanExecuteUpdateCommand, x => ExecuteUpdateCommand());
        }

        #endregion //Constructors

        #region Commands

        /// <summary>
        /// This always returns true, so the command stays enabled whatever the filter fields hold.
        /// The Yes/No confirmation is the only step before the update runs.
        /// </summary>
        private bool CanExecuteUpdateCommand
        {
            get
            {
                return true;
            }
        }

        public SimpleCommand<object, object> UpdateCommand { get; private set; }
        
        private void ExecuteUpdateCommand()
        {
            try
            {
                // SelectedPriceLevel is dereferenced here and again in the call below. If it is
                // still null, the exception is thrown inside the try and ends in the catch, so
                // nothing is updated. A No answer skips the update and shows no message.
                if (_messageBoxService.ShowYesNo(string.Format("Are you sure you wish to update the {0} Promotional Dates of the chosen Products?", SelectedPriceLevel.Description), CustomDialogIcons.Question) == CustomDialogResults.Yes)
                {
                    // All seventeen values are passed by position, so their order must match the
                    // parameter list of UpdatePromotionalDates. The From/To string pairs and the
                    // date pairs have the same types, so swapping two of them would still compile.
                    CurrentClientHelper.ClientProducts.UpdatePromotionalDates(ProductCodeFrom, ProductCodeTo, BarcodeFrom, BarcodeTo, GroupCodeFrom, GroupCodeTo, SubGroupFrom, SubGroupTo, CurrentFromDateFrom, CurrentFromDateTo, CurrentToDateFrom, CurrentToDateTo, SelectedProductTypeID, SelectedPriceLevel.LookupID, IncludeInactive, NewFromDate, NewToDate);
                    // Reached only when UpdatePromotionalDates returns without throwing.
                    _messageBoxService.ShowInformation("Your promotional dates have been updated.");
                }
            }
            catch (Exception ex)
            {
                // This runs before the error message and the audit log. If it throws, neither of
                // those happens.
                ExceptionHelper.CheckExceptionType(ex, typeof(GlobalException));
                _messageBoxService.ShowError(ex.Message);
                // The same exception object is logged after the error message call returns.
                CurrentClientHelper.ClientAudit.LogException(ex);
            }
        }

        #endregion //Commands

        #region Notification Properties

        private string _productCodeFrom;

        /// <summary>
        /// Sets and gets the ProductCodeFrom property.
        /// Changes to that property's value raise the PropertyChanged event. 
        /// </summary>
        public string ProductCodeFrom
        {
            get
            {
                return _productCodeFrom;
            }

            set
            {
                // The setter returns early when the value is unchanged, so no PropertyChanged
                // fires for a repeated assignment. String == compares by value, so an equal string
                // from a different instance is also ignored. Every setter below uses the same
                // guard.
                if (_productCodeFrom == value)
                    return;

                _productCodeFrom = value;

                // Call OnPropertyChanged whenever the property is updated
                NotifyPropertyChanged(_productCodeFromEventArgs);
			}
        }

        /// <summary>
        /// PropertyChangedEventArgs for ProductCodeFrom.
        /// </summary>
        public static readonly PropertyChangedEventArgs _productCodeFromEventArgs = InfObservableHelper.CreateArgs<ProductUpdatePromoDatesViewModel>(x => x.ProductCodeFrom);

        /// <summary>
        /// Each To bound defaults to fifteen 'Z' characters, while its From bound defaults to null.
        /// Both are passed unchanged to UpdatePromotionalDates as the range.
        /// </summary>
        private string _productCodeTo = "ZZZZZZZZZZZZZZZ";

        /// <summary>
        /// Sets and gets the ProductCodeTo property.
        /// Changes to that property's value raise the PropertyChanged event. 
        /// </summary>
        public string ProductCodeTo
        {
            get
            {
                return _productCodeTo;
            }

            set
            {
                if (_productCodeTo == value)
                    return;

                _productCodeTo = value;

                // Call OnPropertyChanged whenever the property is updated
                NotifyPropertyChanged(_productCodeToEventArgs);
			}
        }

        /// <summary>
        /// PropertyChangedEventArgs for ProductCodeTo.
        /// </summary>
        public static readonly PropertyChangedEventArgs _productCodeToEventArgs = InfObservableHelper.CreateArgs<ProductUpdatePromoDatesViewModel>(x => x.ProductCodeTo);

        private string _barcodeFrom;

        /// <summary>
        /// Sets and gets the BarcodeFrom property.
        /// Changes to that property's value raise the PropertyChanged event. 
        /// </summary>
        public string BarcodeFrom
        {
            get
            {
                return _barcodeFrom;
            }

            set
            {
                if (_barcodeFrom == value)
                    return;

                _barcodeFrom = value;

                // Call OnPropertyChanged whenever the property is updated
                NotifyPropertyChanged(_barcodeFromEventArgs);
			}
        }

        /// <summary>
        /// PropertyChangedEventArgs for BarcodeFrom.
        /// </summary>
        public static readonly PropertyChangedEventArgs _barcodeFromEventArgs = InfObservableHelper.CreateArgs<ProductUpdatePromoDatesViewModel>(x => x.BarcodeFrom);

        private string _barcodeTo = "ZZZZZZZZZZZZZZZ";

        /// <summary>
        /// Sets and gets the BarcodeTo property.
        /// Changes to that property's value raise the PropertyChanged event. 
        /// </summary>
        public string BarcodeTo
        {
            get
            {
                return _barcodeTo;
            }

            set
            {
                if (_barcodeTo == value)
                    return;

                _barcodeTo = value;

                // Call OnPropertyChanged whenever the property is updated
                NotifyPropertyChanged(_barcodeToEventArgs);
			}
        }

        /// <summary>
        /// PropertyChangedEventArgs for BarcodeTo.
        /// </summary>
        public static readonly PropertyChangedEventArgs _barcodeToEventArgs = InfObservableHelper.CreateArgs<ProductUpdatePromoDatesViewModel>(x => x.BarcodeTo);

        private string _groupCodeFrom;

        /// <summary>
        /// Sets and gets the GroupCodeFrom property.
        /// Changes to that property's value raise the PropertyChanged event. 
        /// </summary>
        public string GroupCodeFrom
        {
            get
            {
                return _groupCodeFrom;
            }

            set
            {
                if (_groupCodeFrom == value)
                    return;

                _groupCodeFrom = value;

                // Call OnPropertyChanged whenever the property is updated
                NotifyPropertyChanged(_groupCodeFromEventArgs);
			}
        }

        /// <summary>
        /// PropertyChangedEventArgs for GroupCodeFrom.
        /// </summary>
        public static readonly PropertyChangedEventArgs _groupCodeFromEventArgs = InfObservableHelper.CreateArgs<ProductUpdatePromoDatesViewModel>(x => x.GroupCodeFrom);

        private string _groupCodeTo = "ZZZZZZZZZZZZZZZ";

        /// <summary>
        /// Sets and gets the GroupCodeTo property.
        /// Changes to that property's value raise the PropertyChanged event. 
        /// </summary>
        public string GroupCodeTo
        {
            get
            {
                return _groupCodeTo;
            }

            set
            {
                if (_groupCodeTo == value)
                    return;

                _groupCodeTo = value;

                // Call OnPropertyChanged whenever the property is updated
                NotifyPropertyChanged(_groupCodeToEventArgs);
			}
        }

        /// <summary>
        /// PropertyChangedEventArgs for GroupCodeTo.
        /// </summary>
        public static readonly PropertyChangedEventArgs _groupCodeToEventArgs = InfObservableHelper.CreateArgs<ProductUpdatePromoDatesViewModel>(x => x.GroupCodeTo);

        private string _subGroupFrom;

        /// <summary>
        /// Sets and gets the SubGroupFrom property.
        /// Changes to that property's value raise the PropertyChanged event. 
        /// </summary>
        public string SubGroupFrom
        {
            get
            {
                return _subGroupFrom;
            }

            set
            {
                if (_subGroupFrom == value)
                    return;

                _subGroupFrom = value;

                // Call OnPropertyChanged whenever the property is updated
                NotifyPropertyChanged(_subGroupFromEventArgs);
			}
        }

        /// <summary>
        /// PropertyChangedEventArgs for SubGroupFrom.
        /// </summary>
        public static readonly PropertyChangedEventArgs _subGroupFromEventArgs = InfObservableHelper.CreateArgs<ProductUpdatePromoDatesViewModel>(x => x.SubGroupFrom);

        private string _subGroupTo = "ZZZZZZZZZZZZZZZ";

        /// <summary>
        /// Sets and gets the SubGroupTo property.
        /// Changes to that property's value raise the PropertyChanged event. 
        /// </summary>
        public string SubGroupTo
        {
            get
            {
                return _subGroupTo;
            }

            set
            {
                if (_subGroupTo == value)
                    return;

                _subGroupTo = value;

                // Call OnPropertyChanged whenever the property is updated
                NotifyPropertyChanged(_subGroupToEventArgs);
			}
        }

        /// <summary>
        /// PropertyChangedEventArgs for SubGroupTo.
        /// </summary>
        public static readonly PropertyChangedEventArgs _subGroupToEventArgs = InfObservableHelper.CreateArgs<ProductUpdatePromoDatesViewModel>(x => x.SubGroupTo);

        /// <summary>
        /// Together with today's date in CurrentFromDateTo, the default range for current
        /// from-dates runs from GlobalConstants.MinimumDate up to the construction date.
        /// </summary>
        private DateTime _currentFromDateFrom = GlobalConstants.MinimumDate;

        /// <summary>
        /// Sets and gets the CurrentFromDateFrom property.
        /// Changes to that property's value raise the PropertyChanged event. 
        /// </summary>
        public DateTime CurrentFromDateFrom
        {
            get
            {
                return _currentFromDateFrom;
            }

            set
            {
                if (_currentFromDateFrom == value)
                    return;

                _currentFromDateFrom = value;

                // Call OnPropertyChanged whenever the property is updated
                NotifyPropertyChanged(_currentFromDateFromEventArgs);
			}
        }

        /// <summary>
        /// PropertyChangedEventArgs for CurrentFromDateFrom.
        /// </summary>
        public static readonly PropertyChangedEventArgs _currentFromDateFromEventArgs = InfObservableHelper.CreateArgs<ProductUpdatePromoDatesViewModel>(x => x.CurrentFromDateFrom);

        /// <summary>
        /// The field initializer evaluates this once, giving the local date at midnight when the
        /// view model is constructed. A view model built at 23:50 keeps that day's date even if the
        /// update runs after midnight.
        /// </summary>
        private DateTime _currentFromDateTo = DateTime.Now.Date;

        /// <summary>
        /// Sets and gets the CurrentFromDateTo property.
        /// Changes to that property's value raise the PropertyChanged event. 
        /// </summary>
        public DateTime CurrentFromDateTo
        {
            get
            {
                return _currentFromDateTo;
            }

            set
            {
                if (_currentFromDateTo == value)
                    return;

                _currentFromDateTo = value;

                // Call OnPropertyChanged whenever the property is updated
                NotifyPropertyChanged(_currentFromDateToEventArgs);
			}
        }

        /// <summary>
        /// PropertyChangedEventArgs for CurrentFromDateTo.
        /// </summary>
        public static readonly PropertyChangedEventArgs _currentFromDateToEventArgs = InfObservableHelper.CreateArgs<ProductUpdatePromoDatesViewModel>(x => x.CurrentFromDateTo);

        /// <summary>
        /// This pairs with CurrentToDateTo to give the same MinimumDate-to-today default range for
        /// current to-dates.
        /// </summary>
        private DateTime _currentToDateFrom = GlobalConstants.MinimumDate;

        /// <summary>
        /// Sets and gets the CurrentToDateFrom property.
        /// Changes to that property's value raise the PropertyChanged event. 
        /// </summary>
        public DateTime CurrentToDateFrom
        {
            get
            {
                return _currentToDateFrom;
            }

            set
            {
                if (_currentToDateFrom == value)
                    return;

                _currentToDateFrom = value;

                // Call OnPropertyChanged whenever the property is updated
                NotifyPropertyChanged(_currentToDateFromEventArgs);
			}
        }

        /// <summary>
        /// PropertyChangedEventArgs for CurrentToDateFrom.
        /// </summary>
        public static readonly PropertyChangedEventArgs _currentToDateFromEventArgs = InfObservableHelper.CreateArgs<ProductUpdatePromoDatesViewModel>(x => x.CurrentToDateFrom);

        private DateTime _currentToDateTo = DateTime.Now.Date;

        /// <summary>
        /// Sets and gets the CurrentToDateTo property.
        /// Changes to that property's value raise the PropertyChanged event. 
        /// </summary>
        public DateTime CurrentToDateTo
        {
            get
            {
                return _currentToDateTo;
            }

            set
            {
                if (_currentToDateTo == value)
                    return;

                _currentToDateTo = value;

                // Call OnPropertyChanged whenever the property is updated
                NotifyPropertyChanged(_currentToDateToEventArgs);
			}
        }

        /// <summary>
        /// PropertyChangedEventArgs for CurrentToDateTo.
        /// </summary>
        public static readonly PropertyChangedEventArgs _currentToDateToEventArgs = InfObservableHelper.CreateArgs<ProductUpdatePromoDatesViewModel>(x => x.CurrentToDateTo);

        /// <summary>
        /// Starts at 0, the default for int, until the view assigns a value.
        /// </summary>
        private int _selectedProductTypeID;

        /// <summary>
        /// Sets and gets the SelectedProductTypeID property.
        /// Changes to that property's value raise the PropertyChanged event. 
        /// </summary>
        public int SelectedProductTypeID
        {
            get
            {
                return _selectedProductTypeID;
            }

            set
            {
                if (_selectedProductTypeID == value)
                    return;

                _selectedProductTypeID = value;

                // Call OnPropertyChanged whenever the property is updated
                NotifyPropertyChanged(_selectedProductTypeIDEventArgs);
			}
        }

        /// <summary>
        /// PropertyChangedEventArgs for SelectedProductTypeID.
        /// </summary>
        public static readonly PropertyChangedEventArgs _selectedProductTypeIDEventArgs = InfObservableHelper.CreateArgs<ProductUpdatePromoDatesViewModel>(x => x.SelectedProductTypeID);

        private DOLookupExternal _selectedPriceLevel;

        /// <summary>
        /// Sets and gets the SelectedPriceLevel property.
        /// Changes to that property's value raise the PropertyChanged event. 
        /// </summary>
        [DataMember]
        public virtual DOLookupExternal SelectedPriceLevel
        {
            get
            {
                return _selectedPriceLevel;
            }

            set
            {
                // For DOLookupExternal, == compares references unless the type overloads the
                // operator. A different instance with the same contents therefore counts as a
                // change and raises PropertyChanged.
                if (_selectedPriceLevel == value)
                    return;

                _selectedPriceLevel = value;

                // Call OnPropertyChanged whenever the property is updated
                NotifyPropertyChanged(_selectedPriceLevelEventArgs);
			}
        }

        /// <summary>
        /// PropertyChangedEventArgs for SelectedPriceLevel.
        /// </summary>
        public static readonly PropertyChangedEventArgs _selectedPriceLevelEventArgs = InfObservableHelper.CreateArgs<ProductUpdatePromoDatesViewModel>(x => x.SelectedPriceLevel);

        private bool _includeInactive;

        /// <summary>
        /// Sets and gets the IncludeInactive property.
        /// Changes to that property's value raise the PropertyChanged event. 
        /// </summary>
        public bool IncludeInactive
        {
            get
            {
                return _includeInactive;
            }

            set
            {
                if (_includeInactive == value)
                    return;

                _includeInactive = value;

                // Call OnPropertyChanged whenever the property is updated
                NotifyPropertyChanged(_includeInactiveEventArgs);
			}
        }

        /// <summary>
        /// PropertyChangedEventArgs for IncludeInactive.
        /// </summary>
        public static readonly PropertyChangedEventArgs _includeInactiveEventArgs = InfObservableHelper.CreateArgs<ProductUpdatePromoDatesViewModel>(x => x.IncludeInactive);

        /// <summary>
        /// With NewToDate, the new promotional period defaults to MinimumDate through the
        /// construction date. Those values are sent if the user changes neither.
        /// </summary>
        private DateTime _newFromDate = GlobalConstants.MinimumDate;

        /// <summary>
        /// Sets and gets the NewFromDate property.
        /// Changes to that property's value raise the PropertyChanged event. 
        /// </summary>
        public DateTime NewFromDate
        {
            get
            {
                return _newFromDate;
            }

            set
            {
                if (_newFromDate == value)
                    return;

                _newFromDate = value;

                // Call OnPropertyChanged whenever the property is updated
                NotifyPropertyChanged(_newFromDateEventArgs);
			}
        }

        /// <summary>
        /// PropertyChangedEventArgs for NewFromDate.
        /// </summary>
        public static readonly PropertyChangedEventArgs _newFromDateEventArgs = InfObservableHelper.CreateArgs<ProductUpdatePromoDatesViewModel>(x => x.NewFromDate);

        private DateTime _newToDate = DateTime.Now.Date;

        /// <summary>
        /// Sets and gets the NewToDate property.
        /// Changes to that property's value raise the PropertyChanged event. 
        /// </summary>
        public DateTime NewToDate
        {
            get
            {
                return _newToDate;
            }

            set
            {
                if (_newToDate == value)
                    return;

                _newToDate = value;

                // Call OnPropertyChanged whenever the property is updated
                NotifyPropertyChanged(_newToDateEventArgs);
			}
        }

        /// <summary>
        /// PropertyChangedEventArgs for NewToDate.
        /// </summary>
        public static readonly PropertyChangedEventArgs _newToDateEventArgs = InfObservableHelper.CreateArgs<ProductUpdatePromoDatesViewModel>(x => x.NewToDate);

        private ObservableCollection<DOProductType> _productTypes;

        /// <summary>
        /// Sets and gets the ProductTypes property.
        /// Changes to that property's value raise the PropertyChanged event. 
        /// </summary>
        [DataMember]
        public virtual ObservableCollection<DOProductType> ProductTypes
        {
            get
            {
                if (_productTypes == null)
                {
                    // This calls the service the first time ProductTypes is read, not at
                    // construction.
                    _productTypes = new ObservableCollection<DOProductType>(CurrentClientHelper.ClientProducts.GetProductTypes());
                    
                    // -1 marks the "Unassigned" entry. The "All Types" entry below leaves
                    // ProductTypeID at its default value.
                    DOProductType lProductType = new DOProductType { ProductTypeID = -1, Code = "** Unassigned **" };
                    // Both entries are inserted at index 0, so they end up in reverse order of
                    // insertion. A service result of [A, B] becomes [All Types, Unassigned, A, B].
                    _productTypes.Insert(0, lProductType);

                    lProductType = new DOProductType { Code = "** All Types **" };
                    _productTypes.Insert(0, lProductType);
                }

                return _productTypes;
            }

            set
            {
                // ObservableCollection does not overload ==, so assigning a new collection
                // instance raises PropertyChanged even when it holds the same items.
                if (_productTypes == value)
                    return;

                _productTypes = value;

                // Call OnPropertyChanged whenever the property is updated
                NotifyPropertyChanged(_productTypesEventArgs);
			}
        }

        /// <summary>
        /// PropertyChangedEventArgs for ProductTypes.
        /// </summary>
        public static readonly PropertyChangedEventArgs _productTypesEventArgs = InfObservableHelper.CreateArgs<ProductUpdatePromoDatesViewModel>(x => x.ProductTypes);

        private ObservableCollection<DOLookupExternal> _priceLevels;

        /// <summary>
        /// Sets and gets the PriceLevels property.
        /// Changes to that property's value raise the PropertyChanged event. 
        /// </summary>
        [DataMember]
        public virtual ObservableCollection<DOLookupExternal> PriceLevels
        {
            get
            {
                // The list loads on first read. Assigning null through the setter makes the next
                // read fetch the list again and reselect its first entry.
                if (_priceLevels == null)
                {
                    _priceLevels = new ObservableCollection<DOLookupExternal>(CurrentClientHelper.ClientLookup.GetLookupExternalsCached(LookupExternal.ProductPricingLevel));
                    // SelectedPriceLevel is set only here. It stays null until something first
                    // reads PriceLevels, and it also stays null if the lookup returns no rows,
                    // because FirstOrDefault then yields null. Setting it inside this getter
                    // raises PropertyChanged for SelectedPriceLevel partway through the
                    // PriceLevels read.
                    SelectedPriceLevel = _priceLevels.FirstOrDefault();
                }

                return _priceLevels;
            }

            set
            {
                if (_priceLevels == value)
                    return;

                _priceLevels = value;

                // Call OnPropertyChanged whenever the property is updated
                NotifyPropertyChanged(_priceLevelsEventArgs);
			}
        }

        /// <summary>
        /// PropertyChangedEventArgs for PriceLevels.
        /// </summary>
        public static readonly PropertyChangedEventArgs _priceLevelsEventArgs = InfObservableHelper.CreateArgs<ProductUpdatePromoDatesViewModel>(x => x.PriceLevels);

        #endregion
    }
}
