/*
 * A view model, exported through MEF, for the depreciation details of one fixed asset. It wraps a
 * DOFixedAsset and a DOAssetDepreciation, which must be assigned before the value properties are
 * read. Setters write through to those objects and raise change events for every value derived
 * from them. Depreciation edits also send a book-value recalculation message through the Mediator.
 * Validation rules are built once by the static constructor and shared by all instances; the rate
 * rule is added to every instance, and the two depreciation-total rules are added when
 * CurrentViewMode is set to AddNew.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.ComponentModel.Composition;
using System.Linq;
using Cinch;
using Infusion.CommonUtilities;
using Infusion.CommonUtilities.Helpers;
using Infusion.DataObjects;
using Infusion.DataObjects.FixedAsset;
using MEFedMVVM.ViewModelLocator;

namespace Infusion.ViewModels
{
    [ExportViewModel("AssetDepreciationViewModel", true)]
    public class AssetDepreciationViewModel : InfValidatingViewModelBase
    {
        /// <summary>
        /// Backign Field for Current Depreciation Warning Rule.
        /// </summary>
        private static SimpleRule _currentDepnRule = null;

        /// <summary>
        /// Backing Field for Accumulated Depreciation Warning Rule.
        /// </summary>
        private static SimpleRule _accDepnRule = null;

        /// <summary>
        /// Backing Field for the Depreciation Rate Rule.
        /// </summary>
        private static SimpleRule _depnRateRule = null;

        /// <summary>
        /// Backing Field for data wrappers.
        /// </summary>
        private IEnumerable<DataWrapperBase> _cachedListOfDataWrappers; 

        #region Constructor

        /// <summary>
        /// Initializes a new instance of the <see cref="AssetDepreciationViewModel"/> class.
        /// </summary>
        public AssetDepreciationViewModel()
        {
            // The static constructor runs before any instance constructor, so _depnRateRule is
            // already built here and every instance validates DepRate from the start.
            AddRule(_depnRateRule);

            // The CurrentViewMode setter reuses this cached list to pass each mode change to the
            // data wrappers.
            _cachedListOfDataWrappers = DataWrapperHelper.GetWrapperProperties(this);
        }

        #endregion //Constructor

        #region Event Args

        /// <summary>
        /// Each argument object is created once for the type and reused for every notification of
        /// its property.
        /// </summary>
        public static readonly PropertyChangedEventArgs _monthsEventArgs =
            ObservableHelper.CreateArgs<AssetDepreciationViewModel>(x => x.Months);

        public static readonly PropertyChangedEventArgs _purchaseValueEventArgs =
            ObservableHelper.CreateArgs<AssetDepreciationViewModel>(x => x.PurchaseValue);

        public static readonly PropertyChangedEventArgs _isInAddModeEventArgs =
            ObservableHelper.CreateArgs<AssetDepreciationViewModel>(x => x.IsInAddMode);

        private DateTime _purchaseDate;
        public static readonly PropertyChangedEventArgs _purchaseDateEventArgs =
            ObservableHelper.CreateArgs<AssetDepreciationViewModel>(x => x.PurchaseDate);

        public static readonly PropertyChangedEventArgs _currentYearDepreciationEventArgs =
            ObservableHelper.CreateArgs<AssetDepreciationViewModel>(x => x.CurrentYearDepreciation);

        public static readonly PropertyChangedEventArgs _accumulatedDepreciationEventArgs =
            ObservableHelper.CreateArgs<AssetDepreciationViewModel>(x => x.AccumulatedDepreciation);

        private List<DOLookupInternal> _depreciationTypes;
        public static readonly PropertyChangedEventArgs _depreciationTypesEventArgs =
            ObservableHelper.CreateArgs<AssetDepreciationViewModel>(x => x.DepreciationTypes);

        private DOAssetDepreciation _currentDepreciation;
        public static readonly PropertyChangedEventArgs _currentDepreciationEventArgs =
            ObservableHelper.CreateArgs<AssetDepreciationViewModel>(x => x.CurrentDepreciation);

        private DOFixedAsset _currentAsset;
        public static readonly PropertyChangedEventArgs _currentAssetEventArgs =
            ObservableHelper.CreateArgs<AssetDepreciationViewModel>(x => x.CurrentAsset);

        public static readonly PropertyChangedEventArgs _accumDepVisibleEventArgs =
            ObservableHelper.CreateArgs<AssetDepreciationViewModel>(x => x.AccumDepVisible);

        public static readonly PropertyChangedEventArgs _depRateEventArgs =
            ObservableHelper.CreateArgs<AssetDepreciationViewModel>(x => x.DepRate);

        private DOFixedAssetType _fixedAssetType;
        public static readonly PropertyChangedEventArgs _fixedAssetTypeEventArgs =
            ObservableHelper.CreateArgs<AssetDepreciationViewModel>(x => x.FixedAssetType);

        #endregion //Event Args

        #region Properties

        public List<DateTime> Months
        {
            get
            {
                // When the asset was bought after the financial year began, the list starts at the
                // purchase date instead. For example, with the year starting 1 July and a purchase
                // on 15 September, the range runs from 15 September to 1 June of the next calendar
                // year, which is AddMonths(11) from the year start.
                if (this.PurchaseDate > CurrentApplicationSettingContext.System_FinancialYear)
                {
                    return GlobalFunctions.GetDateRange(this.PurchaseDate, CurrentApplicationSettingContext.System_FinancialYear.AddMonths(11),
                        true);
                }

                return GlobalFunctions.GetDateRange(CurrentApplicationSettingContext.System_FinancialYear, CurrentApplicationSettingContext.System_FinancialYear.AddMonths(11),
                        true);
            }
        }

        public double PurchaseValue
        {
            // Reads and writes go straight to CurrentAsset, so it must be set before this property
            // is used.
            get { return CurrentAsset.PurchaseValue; }
            set
            {
                if (CurrentAsset.PurchaseValue == value)
                {
                    return;
                }

                CurrentAsset.PurchaseValue = value;
                NotifyPropertyChanged(_purchaseValueEventArgs);
                // Both depreciation values are checked against the purchase value, so they are
                // re-announced to make bound fields re-read and re-validate.
                NotifyPropertyChanged(_currentYearDepreciationEventArgs);
                NotifyPropertyChanged(_accumulatedDepreciationEventArgs);
            }
        }

        public bool IsInAddMode
        {
            get
            {
                // Reads the backing field directly, so it reflects the initial AddNew mode even
                // before CurrentViewMode has ever been assigned.
                return this.currentViewMode == ViewMode.AddNew;
            }
        }

        public DateTime PurchaseDate
        {
            get
            {
                return this._purchaseDate;
            }
            set
            {
                if (this._purchaseDate == value)
                {
                    return;
                }

                this._purchaseDate = value;
                NotifyPropertyChanged(_purchaseDateEventArgs);
                // AccumDepVisible and Months are both computed from the purchase date, so they are
                // re-announced with it.
                NotifyPropertyChanged(_accumDepVisibleEventArgs);
                NotifyPropertyChanged(_monthsEventArgs);
            }
        }

        public double CurrentYearDepreciation
        {
            get { return this.CurrentDepreciation.CurrentYearDepreciation; }
            set
            {
                if (this.CurrentDepreciation.CurrentYearDepreciation == value)
                {
                    return;
                }

                this.CurrentDepreciation.CurrentYearDepreciation = value;
                NotifyPropertyChanged(_currentYearDepreciationEventArgs);
                // The two validation rules check the sum of both depreciation values, so a change
                // to either one re-announces both.
                NotifyPropertyChanged(_accumulatedDepreciationEventArgs);

                // Tells other colleagues, via the Mediator, to recalculate the asset's book value
                // after the edit.
                Mediator.Instance.NotifyColleagues("FixedAsset.RecalculateBookValueMessage", true);
            }
        }

        public double AccumulatedDepreciation
        {
            get { return this.CurrentDepreciation.AccumulatedDepreciation; }
            set
            {
                if (this.CurrentDepreciation.AccumulatedDepreciation == value)
                {
                    return;
                }

                this.CurrentDepreciation.AccumulatedDepreciation = value;
                NotifyPropertyChanged(_accumulatedDepreciationEventArgs);
                NotifyPropertyChanged(_currentYearDepreciationEventArgs);

                Mediator.Instance.NotifyColleagues("FixedAsset.RecalculateBookValueMessage", true);
            }
        }

        public List<DOLookupInternal> DepreciationTypes
        {
            get
            {
                // The lookup list is loaded on the first read and kept for the life of this
                // instance.
                if (_depreciationTypes == null)
                {
                    _depreciationTypes = CurrentClientHelper.ClientLookup.GetLookupInternalsCached(
                        LookupInternal.AssetDepreciationMethod);
                }

                return _depreciationTypes;
            }
        }

        public DOAssetDepreciation CurrentDepreciation
        {
            get
            {
                return _currentDepreciation;
            }
            set
            {
                if (_currentDepreciation == value)
                {
                    return;
                }

                _currentDepreciation = value;
                NotifyPropertyChanged(_currentDepreciationEventArgs);
                // The value properties read through this object, so swapping it re-announces the
                // values that depend on it.
                NotifyPropertyChanged(_currentYearDepreciationEventArgs);
                NotifyPropertyChanged(_accumulatedDepreciationEventArgs);
            }
        }

        public DOFixedAsset CurrentAsset
        {
            get
            {
                return _currentAsset;
            }
            set
            {
                if (_currentAsset == value)
                {
                    return;
                }

                _currentAsset = value;
                NotifyPropertyChanged(_currentAssetEventArgs);
            }
        }

        public virtual bool AccumDepVisible
        {
            get
            {
                // Shown only for an asset being added whose purchase date is on or before the
                // start of the financial year. For example, with the year starting 1 July, a
                // purchase on 1 March qualifies in add mode, but a purchase on 1 August does not.
                if (PurchaseDate <= CurrentApplicationSettingContext.System_FinancialYear && IsInAddMode)
                {
                    return true;
                }

                return false;
            }
        }

        public double DepRate
        {
            // Stored as a fraction: the DepRate rule accepts 0 to 1, so 0.25 means 25%.
            get { return this.CurrentDepreciation.DepreciationRate; }
            set
            {
                if (this.CurrentDepreciation.DepreciationRate == value)
                {
                    return;
                }

                this.CurrentDepreciation.DepreciationRate = value;
                NotifyPropertyChanged(_depRateEventArgs);
            }
        }

        public virtual DOFixedAssetType FixedAssetType
        {
            get
            {
                return _fixedAssetType;
            }
            set
            {
                if (this._fixedAssetType == value)
                {
                    return;
                }

                this._fixedAssetType = value;

                // if this is add mode below code will automove the depreciation rate when the asset type is changed in the details tab
                if (FixedAssetType != null && CurrentViewMode == ViewMode.AddNew && CurrentAsset != null && !CurrentAsset.IsDuplicate)
                {
                    // Needs CurrentDepreciation and its Depreciation to be set, because their
                    // LookupID selects the depreciation method to match.
                    DOFixedAssetType populatedType = GetPopulatedParentType(FixedAssetType, FixedAssetType, this.CurrentDepreciation.Depreciation.LookupID);
                    var master = populatedType.AssetTypeDepreciations.FirstOrDefault(x => x.LookupExternalID == this.CurrentDepreciation.Depreciation.LookupID);

                    // if master found set the depreciation rate and type
                    if (master != null)
                    {
                        // Set through the property so a change event is raised; DepreciationType
                        // is written to the object directly and raises none.
                        this.DepRate = master.DepreciationRate;
                        this.CurrentDepreciation.DepreciationType = master.DepreciationType;
                    }
                }

                NotifyPropertyChanged(_fixedAssetTypeEventArgs);
            }
        }

        /// <summary>
        /// Walks up ParentType to find the type that supplies the rate for a lookup ID. A type
        /// whose matching entry has a rate of zero or less passes the search to its parent. A type
        /// with no matching entry, or with a positive rate, is returned. If the walk reaches a null
        /// type or an ID of 0, the fallback passed in is returned. For example, if a child's rate
        /// is 0 and its parent's is 0.2, the parent is returned and DepRate becomes 0.2.
        /// </summary>
        private DOFixedAssetType GetPopulatedParentType(DOFixedAssetType type, DOFixedAssetType result, int lookupID)
        {
            if (type != null && type.FixedAssetTypeID != 0)
            {
                var master = type.AssetTypeDepreciations.FirstOrDefault(x => x.LookupExternalID == lookupID);

                if (master != null && master.DepreciationRate <= 0)
                {
                    result = GetPopulatedParentType(type.ParentType, result, lookupID);
                }
                else
                {
                    result = type;
                }
            }

            return result;
        }

        #endregion

        #region ViewMode Handling

        private ViewMode currentViewMode = ViewMode.AddNew;
        private static PropertyChangedEventArgs currentViewModeChangeArgs =
            ObservableHelper.CreateArgs<AssetDepreciationViewModel>(x => x.CurrentViewMode);
        public override ViewMode CurrentViewMode
        {
            get
            {
                return this.currentViewMode;
            }
            set
            {
                // The field is set before the rules are added and the wrappers are told, so both
                // see the new mode; there is no equality check, so every assignment runs all the
                // steps.
                this.currentViewMode = value;
                switch (this.currentViewMode)
                {
                    case ViewMode.AddNew:
                            // The two depreciation-total rules are added only for AddNew; Edit and
                            // View add no rules.
                            AddRule(_currentDepnRule);
                            AddRule(_accDepnRule);
                        break;
                    case ViewMode.Edit:
                        break;
                    case ViewMode.View:
                        break;
                    default:
                        break;
                }

                //Let each DataWrapper object know about the mode change
                DataWrapperHelper.SetMode(_cachedListOfDataWrappers, this.currentViewMode);

                // Let the View know about the mode change
                NotifyPropertyChanged(currentViewModeChangeArgs);
            }
        }
        #endregion //ViewMode Handling

        #region MediatorMessageSinks

        [MediatorMessageSink("ValueTabSelectedMessage")]
        private void ValueTabSelectedMessageSink(bool dummy)
        {
        }

        /// <summary>
        /// Another part of the program reports a new purchase value, and the depreciation fields
        /// are re-announced so their total is checked again. The argument is unused because the
        /// values are read from CurrentAsset.
        /// </summary>
        [MediatorMessageSink("FixedAsset.PurchaseValueChangedMessage")]
        private void PurchaseValueChangedMessageSink(double purchaseValue)
        {
            NotifyPropertyChanged(_currentYearDepreciationEventArgs);
            NotifyPropertyChanged(_accumulatedDepreciationEventArgs);
        }

        #endregion //MediatorMessageSinks

        #region static constructor

        static AssetDepreciationViewModel()
        {
            // Each delegate returns true when its rule is broken. Here that is when the
            // current-year and accumulated depreciation together exceed the purchase value; for
            // example, 300 + 800 against a purchase of 1000 gives 1100 > 1000, which fails.
            _currentDepnRule = new SimpleRule("CurrentYearDepreciation",
                "Depreciation cannot be greater than the purchase value.",
                delegate(object domainObject)
                {
                    AssetDepreciationViewModel viewModel = (AssetDepreciationViewModel)domainObject;
                    return
                       (viewModel.CurrentYearDepreciation + viewModel.AccumulatedDepreciation) >
                                                       viewModel.CurrentAsset.PurchaseValue;
                });

            // Same check as the current-year rule, keyed to the accumulated field so the error
            // shows on both inputs.
            _accDepnRule = new SimpleRule("AccumulatedDepreciation",
                "Depreciation cannot be greater than the purchase value.",
                delegate(object domainObject)
                {
                    AssetDepreciationViewModel viewModel = (AssetDepreciationViewModel)domainObject;
                    return
                       (viewModel.CurrentYearDepreciation + viewModel.AccumulatedDepreciation) >
                                                       viewModel.CurrentAsset.PurchaseValue;
                });

            _depnRateRule = new SimpleRule("DepRate",
                "Depreciation must be with 0% and 100%.",
                delegate (object domainObject)
                {
                   AssetDepreciationViewModel sender = (AssetDepreciationViewModel)domainObject;
                   // Rejects rates below 0 or above 1. A rate of 1.5 fails, while 0 and 1 both
                   // pass.
                   return sender.DepRate < 0 || sender.DepRate > 1;
                });
        }

        #endregion //static constructor
    }
}
