/*
 * Holds a single pricing level lookup for an edit dialog and raises a change notification when a
 * different object is assigned; the title is fixed to the edit wording, and nothing here loads or
 * saves data.
 */
namespace Infusion.ViewModels
{
    #region usings

    using System.ComponentModel;
    using Infusion.CommonUtilities;
    using Infusion.CommonUtilities.Exceptions;
    using Infusion.CommonUtilities.Helpers;
    using Infusion.DataObjects;
    using Infusion.DataObjects.Products;
    using Cinch;
    using Infusion.DataObjects.Helpers;

    #endregion

    public class AddEditProductPriceLevelViewModel : InfEditableValidatingViewModelBase
    {
        #region Fields

        private DOLookupExternal _currentPricingLevel;
        public static readonly PropertyChangedEventArgs _currentPricingLevelEventArgs = ObservableHelper.CreateArgs<AddEditProductPriceLevelViewModel>(x => x.CurrentPricingLevel);
        #endregion

        #region Constructor

        public AddEditProductPriceLevelViewModel()
        {
            // The title is set once here and does not depend on any view mode.
            DisplayName = "Edit Product Pricing Level";
        }

        #endregion

        #region Properties

        public DOLookupExternal CurrentPricingLevel
        {
            get { return _currentPricingLevel; }
            set
            {
                // Reference comparison, so reassigning the same object raises no notification.
                if (_currentPricingLevel == value) return;

                _currentPricingLevel = value;

                NotifyPropertyChanged(_currentPricingLevelEventArgs);
                
            }
        }
        #endregion

    }
}
