/*
 * View model for a popup where the user picks one pricing level of a product. The host sets
 * CurrentProduct first, because the first read of PricingLevels copies that product's levels into
 * an observable collection. PricingMethods is loaded once from the client products helper.
 * Assigning PricingLevels looks up each level's method, applies it and recalculates the level.
 * Choosing a level turns IsPricingLevelSelected true, which is the only condition for the OK
 * command, and OK closes the popup.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Infusion.CommonUtilities.Helpers;
using Infusion.DataObjects.Products;
using System.Collections.ObjectModel;
using Cinch;
using Infusion.CommonUtilities.Exceptions;
using Infusion.CommonUtilities;
using System.ComponentModel;
using System.ComponentModel.Composition;
using Infusion.DataObjects;

namespace Infusion.ViewModels
{
    [MEFedMVVM.ViewModelLocator.ExportViewModel("SelectProductPricingViewModel", true),
    PartCreationPolicy(CreationPolicy.NonShared)]
    public class SelectProductPricingViewModel : InfEditableValidatingViewModelBase
    {
        #region Properties
        private DOProduct _currentProduct;
        /// <summary>
        /// Must be set before PricingLevels is first read, and RecalculatePricingLevel uses it for
        /// any level that has no ProductObject.
        /// </summary>
        public DOProduct CurrentProduct
        {
            get { return _currentProduct; }
            set
            {
                if (_currentProduct == value)
                    return;

                _currentProduct = value;
                NotifyPropertyChanged(_currentProductEventArgs);
            }
        }
        public static readonly PropertyChangedEventArgs _currentProductEventArgs = ObservableHelper.CreateArgs<AddEditProductViewModel>(x => x.CurrentProduct);

        private ObservableCollection<DOProductPricingLevel> _pricingLevels;
        public ObservableCollection<DOProductPricingLevel> PricingLevels
        {
            get
            {
                // The first read copies the current product's levels into a new collection that
                // holds the same level objects; later reads return that collection, so levels
                // added to the product afterwards do not appear. A null CurrentProduct throws
                // here.
                if (_pricingLevels == null)
                {
                    _pricingLevels = new ObservableCollection<DOProductPricingLevel>(CurrentProduct.PricingLevels);
                    if (_pricingLevels.Count == 0)
                    {
                        List<DOLookupExternal> pLevelEndLookups =
                            CurrentClientHelper.ClientLookup.GetLookupExternalsCached(
                                LookupExternal.ProductPriceLevelEndPrice, true)
                                .OrderBy(x => x.Description)
                                .ToList();
                    }
                }

                return _pricingLevels;
            }
            set
            {
                if (_pricingLevels == value)
                    return;
                _pricingLevels = value;

                if (_pricingLevels != null)
                {
                    // Every level's PricingMethodID must match an entry in PricingMethods, because
                    // First throws InvalidOperationException when nothing matches; reading
                    // PricingMethods here may also trigger its one-time load.
                    foreach (DOProductPricingLevel level in _pricingLevels)
                    {
                        DOProductPricingMethod method =
                            PricingMethods.First(x => x.ProductPricingMethodID == level.PricingMethodID);
                        // The method's read-only settings are applied before the recalculation, so
                        // the level is recalculated with its method already set.
                        level.SetReadOnlyPriceLevelProps(method);
                        //perform recalculations depending on necessity:
                        RecalculatePricingLevel(level);
                    }
                }

                NotifyPropertyChanged(_pricingLevelsEventArgs);
            }
        }
        public static readonly PropertyChangedEventArgs _pricingLevelsEventArgs = ObservableHelper.CreateArgs<AddEditProductViewModel>(x => x.PricingLevels);

        private DOProductPricingLevel _selectedPricingLevel;
        public DOProductPricingLevel SelectedPricingLevel
        {
            get { return _selectedPricingLevel; }
            set
            {
                if (_selectedPricingLevel == value)
                    return;

                _selectedPricingLevel = value;
                NotifyPropertyChanged(_selectedPricingLevelEventArgs);
                // IsPricingLevelSelected is derived from this property, so it is notified too,
                // keeping its bindings and the OK command's availability current.
                NotifyPropertyChanged(_isPricingLevelSelectedEventArgs);
            }
        }
        public static readonly PropertyChangedEventArgs _selectedPricingLevelEventArgs = ObservableHelper.CreateArgs<AddEditProductViewModel>(x => x.SelectedPricingLevel);

		private bool _isPricingLevelSelected;
        public bool IsPricingLevelSelected
        {
			// The getter recomputes the flag from SelectedPricingLevel on every read, so a value
			// given to the setter only lasts until the next read.
			get { _isPricingLevelSelected = SelectedPricingLevel != null; return _isPricingLevelSelected; }
			set
			{
				if (_isPricingLevelSelected == value)
					return;
				_isPricingLevelSelected = value;
				NotifyPropertyChanged(_isPricingLevelSelectedEventArgs);
			}
        }
        public static readonly PropertyChangedEventArgs _isPricingLevelSelectedEventArgs = ObservableHelper.CreateArgs<SelectProductPricingViewModel>(x => (object)x.IsPricingLevelSelected);

        private ObservableCollection<DOProductPricingMethod> _pricingMethods;
        public ObservableCollection<DOProductPricingMethod> PricingMethods
        {
            get
            {
                if (_pricingMethods == null)
                {
                    // Loaded once from the client products helper with a false argument and never
                    // refreshed unless the setter replaces it.
                    _pricingMethods = new ObservableCollection<DOProductPricingMethod>(CurrentClientHelper.ClientProducts.GetProductPricingMethodsAllLite(false));
                }

                return _pricingMethods;
            }
            set
            {
                if (_pricingMethods == value)
                    return;
                _pricingMethods = value;
                NotifyPropertyChanged(_pricingMethodsEventArgs);
            }
        }
        public static readonly PropertyChangedEventArgs _pricingMethodsEventArgs = ObservableHelper.CreateArgs<AddEditProductViewModel>(x => x.PricingMethods);
        #endregion

        #region Commands

		public Cinch.SimpleCommand<object, object> OKCommand { get; private set; }

		private bool CanExecuteOKCommand
		{
			// OK stays disabled until a pricing level is selected.
			get { return IsPricingLevelSelected; }
		}

		private void ExecuteOKCommand()
		{
			try
			{
				// A failure is passed to ExceptionHelper.CheckExceptionType with GlobalException;
				// if that call returns, the message is shown and the exception is logged as an
				// Error instead of propagating.
				CloseActivePopUpCommand.Execute(true);
			}
			catch (Exception ex)
			{
				CommonUtilities.Helpers.ExceptionHelper.CheckExceptionType(ex, typeof(GlobalException));
				_messageBoxService.ShowError(ex.Message);
				CurrentClientHelper.ClientAudit.LogException(ex, EventCategory.Error);
			}
		}
		#endregion

		public SelectProductPricingViewModel()
		{
			OKCommand = new SimpleCommand<object, object>(x => CanExecuteOKCommand, x => ExecuteOKCommand());

		}

        /// <summary>
        /// Call to execute relevant logic when a price level element is changed (which needs a recalculation)
        /// </summary>
        /// <param name="pricingLevel"></param>
        public void RecalculatePricingLevel(DOProductPricingLevel pricingLevel)
        {
            // A null level is ignored. A level without a ProductObject takes CurrentProduct, and
            // when both are null the level is left unchanged.
            if (pricingLevel != null)
            {
                if (pricingLevel.ProductObject == null)
                    pricingLevel.ProductObject = CurrentProduct;

                if (pricingLevel.ProductObject != null)
                {
                    // Only these six computed fields are copied back onto the existing instance,
                    // so bindings to it stay valid; anything else on the returned object is
                    // ignored.
                    DOProductPricingLevel updatedPricingLevel = CurrentClientHelper.ClientProducts.RecalculatePricingLevel(pricingLevel);
                    pricingLevel.Amount = updatedPricingLevel.Amount;
                    pricingLevel.PercentageDecimal = updatedPricingLevel.PercentageDecimal;
                    pricingLevel.PriceExclusive = updatedPricingLevel.PriceExclusive;
                    pricingLevel.PriceInclusive = updatedPricingLevel.PriceInclusive;
                    pricingLevel.MarginDecimal = updatedPricingLevel.MarginDecimal;
                    pricingLevel.MarkupDecimal = updatedPricingLevel.MarkupDecimal;
                }
            }
        }

        
        /// <summary>
        /// Recalculates all pricing levels in the collection
        /// (this should be called directly after the collection is populated 
        /// and the pricing methods are done for the viewmodel
        /// </summary>
        public void RecalculateAllPricingLevels()
        { 
            // Reading PricingLevels may build the collection first; ToList iterates a snapshot, so
            // changes to the collection during recalculation cannot break the loop.
            foreach (DOProductPricingLevel pl in PricingLevels.ToList())
            {
                RecalculatePricingLevel(pl);
            }
        }
    }
}
