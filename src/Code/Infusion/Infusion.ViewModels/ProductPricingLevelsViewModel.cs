/*
 * Backs an editable grid of product pricing levels, each tied to a pricing method. PricingMethods
 * and RoundingLevels load lazily from the client services on first read. Assigning PricingLevels
 * looks up each level's method in PricingMethods so the level can set its read-only price
 * properties. When a cell edit on the pricing method ends, the same lookup runs again for the
 * selected level alone. The NonShared creation policy makes MEF create a new instance for each
 * import.
 */
using Cinch;
using Infusion.CommonUtilities;
using Infusion.CommonUtilities.Exceptions;
using Infusion.CommonUtilities.Helpers;
using Infusion.DataObjects;
using Infusion.DataObjects.Products;
using MEFedMVVM.ViewModelLocator;
using System;
using System.Collections.ObjectModel;
using System.ComponentModel.Composition;
using System.Linq;

namespace Infusion.ViewModels
{
    /// <summary>
    /// View model for Product Pricing Levels view
    /// </summary>
    /// <seealso cref="Infusion.ViewModels.InfValidatingViewModelBase" />
    [PartCreationPolicy(CreationPolicy.NonShared)]
    [ExportViewModel("ProductPricingLevelsViewModel", true)]
    public class ProductPricingLevelsViewModel : InfValidatingViewModelBase
    {
        #region Properties

        #region CanExecute

        #region CanExecuteCellEditEndedCommand

        /// <summary>
        /// Returns true if CellEditEndedCommand can be executed
        /// </summary>
        private bool CanExecuteCellEditEndedCommand
        {
            // Always enabled; which edits matter is decided inside ExecuteCellEditEndedCommand.
            get { return true; }
        }

        #endregion

        #endregion

        #region Commands

        #region CellEditEndedCommand

        /// <summary>
        /// Cell edit ended command
        /// </summary>
        public SimpleCommand<Object, EventToCommandArgs> CellEditEndedCommand { get; private set; }

        #endregion

        #endregion

        #region SelectedPricingLevel

        private DOProductPricingLevel _selectedPricingLevel;

        public static readonly System.ComponentModel.PropertyChangedEventArgs _selectedPricingLevelEventArgs = Cinch.ObservableHelper.CreateArgs<ProductPricingLevelsViewModel>(x => x.SelectedPricingLevel);

        /// <summary>
        /// Gets or sets the Selected Pricing Level.
        /// </summary>
        /// <value>The Selected Pricing Level.</value>
        public DOProductPricingLevel SelectedPricingLevel
		{
			get { return this._selectedPricingLevel; }
			set
			{
				if (this._selectedPricingLevel == value)
				{
					return;
				}
				this._selectedPricingLevel = value;
				this.NotifyPropertyChanged(_selectedPricingLevelEventArgs);
			}
		}

        #endregion

        #region PricingLevels

        private AddRangeObservableCollection<DOProductPricingLevel> _pricingLevels;

        public static readonly System.ComponentModel.PropertyChangedEventArgs _pricingLevelsEventArgs = Cinch.ObservableHelper.CreateArgs<ProductPricingLevelsViewModel>(x => x.PricingLevels);

        /// <summary>
        /// Gets or sets the pricing levels.
        /// </summary>
        /// <value>The pricing levels.</value>
        public AddRangeObservableCollection<DOProductPricingLevel> PricingLevels
		{
			get { return this._pricingLevels; }
			set
			{
				if (this._pricingLevels == value)
				{
					return;
				}
				this._pricingLevels = value;

                // A null collection is stored and announced without any lookups.
                if (_pricingLevels != null)
                {
                    foreach (var level in _pricingLevels)
                    {
                        // Every level's PricingMethodID must match a ProductPricingMethodID in
                        // PricingMethods, because First throws InvalidOperationException when none
                        // matches and this setter has no catch. Reading PricingMethods here
                        // triggers its lazy load if it has not run yet. For example, a level with
                        // PricingMethodID 3 receives the method whose ProductPricingMethodID is 3.
                        var pricingMethod = PricingMethods.First(x => x.ProductPricingMethodID == level.PricingMethodID);
                        level.SetReadOnlyPriceLevelProps(pricingMethod);
                    }
                }

				this.NotifyPropertyChanged(_pricingLevelsEventArgs);
			}
		}

        #endregion

        #region PricingMethods

        private ObservableCollection<DOProductPricingMethod> _pricingMethods;

        public static readonly System.ComponentModel.PropertyChangedEventArgs _pricingMethodsEventArgs = Cinch.ObservableHelper.CreateArgs<ProductPricingLevelsViewModel>(x => x.PricingMethods);

        /// <summary>
        /// Gets or sets the pricing methods.
        /// </summary>
        /// <value>The pricing methods.</value>
        public ObservableCollection<DOProductPricingMethod> PricingMethods
		{
			get
			{
				if (_pricingMethods == null)
				{
					// Loaded from the service on the first read, even when that read comes from
					// the PricingLevels setter; later reads return the same collection until the
					// setter replaces it.
					_pricingMethods = new ObservableCollection<DOProductPricingMethod>(CurrentClientHelper.ClientProducts.GetProductPricingMethodsAllLite(false));
				}
				return this._pricingMethods;
			}
			set
			{
				if (this._pricingMethods == value)
				{
					return;
				}
				this._pricingMethods = value;
				this.NotifyPropertyChanged(_pricingMethodsEventArgs);
			}
		}

        #endregion

        #region RoundingLevels

        private ObservableCollection<DOLookupInternal> _roundingLevels;

        public static readonly System.ComponentModel.PropertyChangedEventArgs _roundingLevelsEventArgs = Cinch.ObservableHelper.CreateArgs<ProductPricingLevelsViewModel>(x => x.RoundingLevels);

        /// <summary>
        /// Gets or sets the rounding levels.
        /// </summary>
        /// <value>The rounding levels.</value>
        public ObservableCollection<DOLookupInternal> RoundingLevels
		{
			get
			{
				if (_roundingLevels == null)
				{
					// Loaded on the first read from the cached internal lookup for product pricing
					// rounding levels, then reused.
					_roundingLevels = new ObservableCollection<DOLookupInternal>
						(CurrentClientHelper.ClientLookup.GetLookupInternalsCached(LookupInternal.ProductPricingRoundingLevel));
				}
				return this._roundingLevels;
			}
			set
			{
				if (this._roundingLevels == value)
				{
					return;
				}
				this._roundingLevels = value;
				this.NotifyPropertyChanged(_roundingLevelsEventArgs);
			}
		}

        #endregion

        #endregion

        #region Constructor

        /// <summary>
        /// Initializes a new instance of the <see cref="ProductPricingLevelsViewModel"/> class.
        /// </summary>
        public ProductPricingLevelsViewModel()
        {
            #region Commands

            #region CellEditEndedCommand

            // The handler receives the EventToCommandArgs, and its CommandParameter decides
            // whether anything is refreshed.
            CellEditEndedCommand = new SimpleCommand<Object, EventToCommandArgs>(
                x => CanExecuteCellEditEndedCommand, ExecuteCellEditEndedCommand);

            #endregion

            #endregion
        }

        #endregion

        #region Command Methods

        #region CellEditEndedCommand

        /// <summary>
		/// Executes the command when a cell edit ends. Refreshes the read-only price level properties when the pricing method was edited.
	    /// </summary>
		private void ExecuteCellEditEndedCommand(EventToCommandArgs args)
		{
			try
			{
				// Blank parameters are skipped. Of the remaining values only "PricingMethodID"
				// leads to a refresh, and any other value does nothing.
				if (!string.IsNullOrWhiteSpace(args.CommandParameter.ToString()))
				{
					if (args.CommandParameter.Equals("PricingMethodID"))
					{
						// SingleOrDefault gives null when no method has the level's
						// PricingMethodID, and that null is passed on to
						// SetReadOnlyPriceLevelProps. More than one match, or a null
						// SelectedPricingLevel, throws and is handled by the catch below.
						var pricingMethod = PricingMethods.SingleOrDefault(x => x.ProductPricingMethodID == SelectedPricingLevel.PricingMethodID);
						SelectedPricingLevel.SetReadOnlyPriceLevelProps(pricingMethod);
					}
				}
			}
			catch (Exception ex)
			{
				// Any failure, including one from the lookup above, goes through the
				// GlobalException type check, is shown in a message box and is logged under
				// application logic errors.
				ExceptionHelper.CheckExceptionType(ex, typeof(GlobalException));
				_messageBoxService.ShowError(ex.Message);
				CurrentClientHelper.ClientAudit.LogException(ex, EventCategory.ApplicationLogicErrors);
			}
		}

        #endregion

        #endregion
    }
}
