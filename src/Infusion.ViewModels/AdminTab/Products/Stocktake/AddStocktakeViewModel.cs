/*
 * Backs a form for adding a product stocktake by holding three pieces of state: the stocktake
 * being built, the list of product locations to pick from, and the chosen location. The stocktake
 * and the location list are each created on first read from CurrentClientHelper.ClientProducts and
 * kept afterwards. Choosing a location writes its ID and object straight onto the stocktake. That
 * write reads CurrentStocktake, so it creates the stocktake if nothing has read it yet. No call
 * order is needed.
 */
using System.Collections.ObjectModel;
using System.Windows;
using System.ComponentModel;
using Cinch;
using MEFedMVVM.ViewModelLocator;
using Infusion.DataObjects;
using Infusion.DataObjects.Helpers;
using Microsoft.Win32;
using Infusion.BFProxy;
using Infusion.ViewModels.Helpers;
using System.Runtime.Serialization;
using System.Windows.Controls;
using Infusion.DataObjects.Products;

namespace Infusion.ViewModels
{
    /// <summary>
	/// AddStocktakeViewModel ViewModel
	/// </summary>
    [ExportViewModel("AddStocktakeViewModel", true)]
    public class AddStocktakeViewModel : InfViewModelBase
    {
        #region Constructor and Initialization

        /// <summary>
        /// Public constructor so we can construct the AddStocktakeViewModel
        /// </summary>
        public AddStocktakeViewModel()
        {

            IsFloat = false;
            CanFloat = false;
            DisplayName = "Add Product Stocktake";  

        }

        #endregion Constructor and Initialization

        #region Data Objects and Properties

        #region CurrentStocktake
        private DOProductStocktake _currentStocktake;
        /// <summary>
        /// Built once and reused for every change notification on CurrentStocktake.
        /// </summary>
        public static readonly PropertyChangedEventArgs _currentStocktakeEventArgs = InfObservableHelper.CreateArgs<AddStocktakeViewModel>(x => x.CurrentStocktake);
        [DataMember]
        public virtual DOProductStocktake CurrentStocktake
        {
            get
            {
                // Lazy creation: the first read builds a new stocktake. If the property is later
                // set to null, the next read silently builds a fresh one.
                if (_currentStocktake == null)
                {
                    _currentStocktake = CurrentClientHelper.ClientProducts.CreateProductStocktakeLocation();
                } return _currentStocktake;
            }
            set
            {
                // Skips the assignment and notification when the same object is set again.
                if (_currentStocktake == value)
                    return;
                _currentStocktake = value;
                NotifyPropertyChanged(_currentStocktakeEventArgs);
            }
        }
        #endregion

        #region Locations
        private ObservableCollection<DOProductLocation> _locations;
        public static readonly PropertyChangedEventArgs _locationsEventArgs = ObservableHelper.CreateArgs<AddStocktakeViewModel>(x => x.Locations);
        public ObservableCollection<DOProductLocation> Locations
        {
            get
            {

                if (_locations == null)
                {
                    // Loaded once on first read. Later changes in the client's product locations
                    // do not show up unless the whole collection is replaced.
                    _locations = new ObservableCollection<DOProductLocation>(CurrentClientHelper.ClientProducts.GetProductLocations(false));
                }
                return _locations;
            }
            set
            {
                if (_locations == value)
                    return;
                _locations = value;
                NotifyPropertyChanged(_locationsEventArgs);
            }
        }
        #endregion

        #region SelectedLocation
        private DOProductLocation _selectedLocation;
        public static readonly PropertyChangedEventArgs _selectedLocationEventArgs = InfObservableHelper.CreateArgs<AddStocktakeViewModel>(x => x.SelectedLocation);
        [DataMember]
        public virtual DOProductLocation SelectedLocation
        {
            get { return _selectedLocation; }
            set
            {
                if (_selectedLocation == value)
                    return;
                _selectedLocation = value;
                // Keeps the stocktake in step with the selection by copying both the ID and the
                // object. A non-null location is expected, since its ID is read directly.
                CurrentStocktake.ProductLocationID = value.ProductLocationID;
                CurrentStocktake.ProductLocationObject = value;
                NotifyPropertyChanged(_selectedLocationEventArgs);
            }
        }
        #endregion

        #endregion Data Objects and Properties

    }
}
