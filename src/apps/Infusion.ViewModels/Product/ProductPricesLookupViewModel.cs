/*
 * Backs a price lookup for one product. Prices holds the product's pricing levels, CurrentProduct
 * supplies landed costs, and DefaultTaxRate, loaded lazily from the client financial service,
 * converts between tax-exclusive and tax-inclusive amounts. The four Other properties form an ad
 * hoc price kept consistent among themselves: setting any one of them records which was edited in
 * LastEditedField and calls RecalculateOtherPricing, which derives the rest. CheckedPriceName
 * tracks the price the user picked, and GetSelectedRate turns that name into a tax-exclusive
 * amount. CurrentProduct must be set before the cost or Other pricing values are read.
 */
using Cinch;
using Infusion.BFProxy;
using Infusion.DataObjects;
using Infusion.DataObjects.Products;
using System;
using MEFedMVVM.ViewModelLocator;
using System.ComponentModel;
using System.Linq;
using System.Linq.Expressions;
using System.Collections.ObjectModel;
using Infusion.DataObjects.Financials;
using Infusion.DataObjects.Helpers;

namespace Infusion.ViewModels
{
    public class ProductPricesLookupViewModel:InfViewModelBase
    {
        #region Data

        /// <summary>
        /// Pricing levels offered for selection; each level's LookupExternalObject.Description also
        /// serves as the name matched against CheckedPriceName.
        /// </summary>
        private ObservableCollection<DOProductPricingLevel> _prices;
        /// <summary>
        /// One static instance per property, built from the property expression and reused for
        /// every notification of that property.
        /// </summary>
        public static readonly PropertyChangedEventArgs _pricesEventArgs = InfObservableHelper.CreateArgs<ProductPricesLookupViewModel>(x => x.Prices);

        private DOProduct _currentProduct;
        public static readonly PropertyChangedEventArgs _currentProductEventArgs = InfObservableHelper.CreateArgs<ProductPricesLookupViewModel>(x => x.CurrentProduct);

        private DOFinTaxRate _defaultTaxRate;
        public static readonly PropertyChangedEventArgs _defaultTaxRateEventArgs = InfObservableHelper.CreateArgs<ProductPricesLookupViewModel>(x => x.DefaultTaxRate);

        private decimal _averageLandedCostTaxInc;
        public static readonly PropertyChangedEventArgs _averageLandedCostTaxIncEventArgs = InfObservableHelper.CreateArgs<ProductPricesLookupViewModel>(x => x.AverageLandedCostTaxInc);

        private decimal _latestLandedCostTaxInc;
        public static readonly PropertyChangedEventArgs _latestLandedCostTaxIncEventArgs = InfObservableHelper.CreateArgs<ProductPricesLookupViewModel>(x => x.LatestLandedCostTaxInc);

        private string _checkedPriceName;
        public static readonly PropertyChangedEventArgs _checkedPriceNameEventArgs = InfObservableHelper.CreateArgs<ProductPricesLookupViewModel>(x => x.CheckedPriceName);

        private decimal _otherExclusive;
        public static readonly PropertyChangedEventArgs _otherExclusiveEventArgs = InfObservableHelper.CreateArgs<ProductPricesLookupViewModel>(x => x.OtherExclusive);

        private decimal _otherInclusive;
        public static readonly PropertyChangedEventArgs _otherInclusiveEventArgs = InfObservableHelper.CreateArgs<ProductPricesLookupViewModel>(x => x.OtherInclusive);

        private decimal _otherMarkup;
        public static readonly PropertyChangedEventArgs _otherMarkupEventArgs = InfObservableHelper.CreateArgs<ProductPricesLookupViewModel>(x => x.OtherMarkup);

        private decimal _otherMargin;
        public static readonly PropertyChangedEventArgs _otherMarginEventArgs = InfObservableHelper.CreateArgs<ProductPricesLookupViewModel>(x => x.OtherMargin);

        private string _lastEditedField;
        public static readonly PropertyChangedEventArgs _lastEditedFieldEventArgs = InfObservableHelper.CreateArgs<ProductPricesLookupViewModel>(x => x.LastEditedField);

        #endregion

        #region Ctor

        public ProductPricesLookupViewModel()
        {
        }

        #endregion

        #region Public Properties

        public ObservableCollection<DOProductPricingLevel> Prices
        {
            get
            {
                return _prices;
            }
            set
            {
                if (_prices == value)
                {
                    return;
                }
                // Assigning a non-empty collection preselects its first level, both by flagging
                // the level and by setting CheckedPriceName to its description; a null or empty
                // collection leaves CheckedPriceName unchanged.
                _prices = value;
                if(_prices!=null)
                {
                    DOProductPricingLevel level = _prices.FirstOrDefault();
                    if (level != null)
                    {
                        level.IsChecked = true;
                        CheckedPriceName = level.LookupExternalObject.Description;
                    }
                }
                NotifyPropertyChanged(_pricesEventArgs);
            }
        }

        public DOProduct CurrentProduct
        {
            get { return _currentProduct; }
            set
            {
                if (_currentProduct == value)
                {
                    return;
                }
                _currentProduct = value;
                NotifyPropertyChanged(_currentProductEventArgs);
            }
        }

        public DOFinTaxRate DefaultTaxRate
        {
            get
            {
                // Fetched on first read as the default tax group's rate effective at that moment,
                // then cached; this lazy load raises no change notification and is not refreshed
                // later.
                if(_defaultTaxRate==null)
                {
                    _defaultTaxRate = CurrentClientHelper.ClientFinancial.GetTaxRateByTaxGroupID(CurrentApplicationSettingContext.Financials_DefaultTaxGroup, DateTime.Now);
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

        public decimal AverageLandedCostTaxInc
        {
            // Computed on every read as cost times (rate + 100) / 100, rounded to 2 places; the
            // getter does not read the backing field. With a cost of 10 and a rate of 15, 10 ×
            // 1.15 gives 11.50.
            get { return Math.Round(CurrentProduct.AverageLandedCost * (Convert.ToDecimal(DefaultTaxRate.Rate + 100) / 100), 2); }
            set
            {
                if (_averageLandedCostTaxInc == value)
                {
                    return;
                }
                _averageLandedCostTaxInc = value;
                NotifyPropertyChanged(_averageLandedCostTaxIncEventArgs);
            }
        }

        public decimal LatestLandedCostTaxInc
        {
            // Same tax-inclusive conversion as AverageLandedCostTaxInc, applied to the latest
            // landed cost.
            get { return Math.Round( CurrentProduct.LatestLandedCost* (Convert.ToDecimal(DefaultTaxRate.Rate + 100) / 100), 2); }
            set
            {
                if (_latestLandedCostTaxInc == value)
                {
                    return;
                }
                _latestLandedCostTaxInc = value;
                NotifyPropertyChanged(_latestLandedCostTaxIncEventArgs);
            }
        }

        /// <summary>
        /// Holds either one of the fixed names handled in GetSelectedRate or the description of a
        /// level in Prices.
        /// </summary>
        public string CheckedPriceName
        {
            get { return _checkedPriceName; }
            set
            {
                if (_checkedPriceName == value)
                {
                    return;
                }
                _checkedPriceName = value;
                NotifyPropertyChanged(_checkedPriceNameEventArgs);
            }
        }


        public decimal OtherExclusive
        {
            get { return _otherExclusive; }
            set
            {
                if (_otherExclusive == value)
                {
                    return;
                }
                _otherExclusive = value;
                NotifyPropertyChanged(_otherExclusiveEventArgs);
                // Marks this field as the source before recalculating, so RecalculateOtherPricing
                // derives the other values from it instead of overwriting it.
                LastEditedField = "PriceExcl";
                RecalculateOtherPricing();
            }
        }

        public decimal OtherInclusive
        {
            get { return _otherInclusive; }
            set
            {
                if (_otherInclusive == value)
                {
                    return;
                }
                _otherInclusive = value;
                NotifyPropertyChanged(_otherInclusiveEventArgs);
                LastEditedField = "PriceIncl";
                RecalculateOtherPricing();
            }
        }

        public decimal OtherMarkup
        {
            get { return _otherMarkup; }
            set
            {
                if (_otherMarkup == value)
                {
                    return;
                }
                _otherMarkup = value;
                NotifyPropertyChanged(_otherMarkupEventArgs);
                // Markup and Margin edits both derive the price from the latest landed cost, not
                // the average one.
                LastEditedField = "Markup";
                RecalculateOtherPricing();
            }
        }

        public decimal OtherMargin
        {
            get { return _otherMargin; }
            set
            {
                if (_otherMargin == value)
                {
                    return;
                }
                _otherMargin = value;
                NotifyPropertyChanged(_otherMarginEventArgs);
                LastEditedField = "Margin";
                RecalculateOtherPricing();
            }
        }

        /// <summary>
        /// Holds one of PriceExcl, PriceIncl, Markup or Margin, matched as literal strings by the
        /// switch in RecalculateOtherPricing.
        /// </summary>
        public string LastEditedField
        {
            get { return _lastEditedField; }
            set
            {
                if (_lastEditedField == value)
                {
                    return;
                }
                _lastEditedField = value;
                NotifyPropertyChanged(_lastEditedFieldEventArgs);
            }
        }
        #endregion

        #region

        /// <summary>
        /// Derives the Other values from whichever one LastEditedField names, then recomputes
        /// markup and margin from the exclusive price and the latest landed cost. It writes the
        /// backing fields directly, because going through the setters would overwrite
        /// LastEditedField and call this method again. With LastEditedField null or unrecognised,
        /// no price changes and only markup and margin are refreshed.
        /// </summary>
        public void RecalculateOtherPricing()
        {
            switch (LastEditedField)
            {
                case "PriceIncl":
                    // Removes tax: with a rate of 15, an inclusive 115 gives 115 × 100 / 115 =
                    // 100.00.
                    _otherExclusive = OtherInclusive*100/(decimal)(100d+DefaultTaxRate.Rate);
                    _otherExclusive = Math.Round(OtherExclusive, 2);
                    break;
                case "PriceExcl":
                    // Adds tax: with a rate of 15, an exclusive 100 gives 100 × 1.15 = 115.00. The
                    // factor is computed as a double before conversion to decimal.
                    _otherInclusive = OtherExclusive * (decimal)((100d + DefaultTaxRate.Rate) / 100d);
                    _otherInclusive = Math.Round(OtherInclusive, 2);
                     break;
                case "Margin":
                    // The exclusive price comes from the margin against the latest landed cost and
                    // is rounded; the inclusive price then follows from it as in the PriceExcl
                    // case.
                    _otherExclusive = CurrentClientHelper.ClientProducts.CalculateSellingPriceExclusiveFromMargin(OtherMargin, CurrentProduct.LatestLandedCost);
                    _otherExclusive = Math.Round(OtherExclusive, 2);
                    _otherInclusive = OtherExclusive * (decimal)((100d + DefaultTaxRate.Rate) / 100d);
                    _otherInclusive = Math.Round(OtherInclusive, 2);
                    break;
                case "Markup":
                    _otherExclusive = CurrentClientHelper.ClientProducts.CalculateSellingPriceExclusiveFromMarkup(OtherMarkup, CurrentProduct.LatestLandedCost);                    
                    _otherExclusive = Math.Round(OtherExclusive, 2);
                    _otherInclusive = OtherExclusive * (decimal)((100d + DefaultTaxRate.Rate) / 100d);
                    _otherInclusive = Math.Round(OtherInclusive, 2);
                    break;
            }
            // Runs in every case, including the one just edited, so an entered markup or margin is
            // replaced by the value implied by the rounded exclusive price.
            _otherMarkup = Math.Round((decimal) CurrentClientHelper.ClientProducts.CalculateMarkupPercentage((double) OtherExclusive, (double)CurrentProduct.LatestLandedCost), 2);
            _otherMargin = Math.Round((decimal)CurrentClientHelper.ClientProducts.CalculateMarginPercentage((double)OtherExclusive, (double)CurrentProduct.LatestLandedCost),2);
            // All four are announced only after every field has been updated, so listeners see the
            // complete set.
            NotifyPropertyChanged(_otherMarginEventArgs);
            NotifyPropertyChanged(_otherMarkupEventArgs);
            NotifyPropertyChanged(_otherExclusiveEventArgs);
            NotifyPropertyChanged(_otherInclusiveEventArgs);
        }

        /// <summary>
        /// Maps CheckedPriceName to a tax-exclusive amount. Three fixed names pick the Other price,
        /// the average cost or the latest cost; any other name is looked up among the pricing
        /// levels by description. A name that matches no level returns 0.
        /// </summary>
        public decimal GetSelectedRate()
        {
            decimal selectedRate = 0;
            switch (CheckedPriceName)
            {
                case "Other Price":
                    selectedRate = OtherExclusive;
                    break;
                case "Average Cost":
                    selectedRate = CurrentProduct.AverageLandedCost;
                    break;
                case "Latest Cost":
                    selectedRate = CurrentProduct.LatestLandedCost;
                    break;
                default:
                    // This branch reads Prices, so any name outside the three fixed ones needs
                    // Prices to have been assigned.
                    var pricingLevel=Prices.FirstOrDefault(x => x.LookupExternalObject.Description == CheckedPriceName);
                    if (pricingLevel != null)
                    {
                        selectedRate = pricingLevel.PriceExclusive;
                    }
                    break;
            }
            return selectedRate;
        }

        #endregion

    }
}
