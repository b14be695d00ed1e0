/*
 * Holds a product location and its contact detail for an editing view, together with the country
 * list for selection. Neither property loads anything by itself; the caller assigns both objects.
 */
using System.ComponentModel;
using System.Windows;
using System.Collections.Generic;

using Infusion.BFProxy;
using Infusion.CommonUtilities;
using Infusion.CommonUtilities.Exceptions;
using Infusion.CommonUtilities.Helpers;
using Infusion.DataObjects;
using Infusion.DataObjects.Helpers;
using Infusion.DataObjects.Products;

using Cinch;

namespace Infusion.ViewModels
{
    public class ProductLocationContactViewModel : InfEditableValidatingViewModelBase
    {
        public ProductLocationContactViewModel()
        {

        }

        #region Models
        /// <summary>
        /// There is no caching: each read of the property calls GetCountries again and returns that
        /// list.
        /// </summary>
        public List<DOCountry> Countries
        {
            get
            {
                List<DOCountry> countries = CurrentClientHelper.ClientLookup.GetCountries();
                return countries;
            }
        }
        #endregion

        #region CurrentModel

        private DOProductLocation _currentLocation;
        public DOProductLocation CurrentLocation
        {
            get { return _currentLocation; }
            set
            {
                // The comparison is by reference, so notification fires only when a different
                // object is assigned, not when fields inside the current location change.
                if (_currentLocation != value)
                {
                    _currentLocation = value;
                    NotifyPropertyChanged(_currentLocationEventArgs);
                }
            }
        }
        public static readonly PropertyChangedEventArgs _currentLocationEventArgs = ObservableHelper.CreateArgs<ProductLocationContactViewModel>(x => x.CurrentLocation);

        private DOContactDetail _contactDetail;
        public DOContactDetail ContactDetail
        {
            get { return _contactDetail; }
            set
            {
                // The same reference rule applies: editing fields of the current contact detail
                // does not raise this property's notification.
                if (_contactDetail != value)
                {
                    _contactDetail = value;
                    NotifyPropertyChanged(_contactDetailEventArgs);
                }
            }
        }
        public static readonly PropertyChangedEventArgs _contactDetailEventArgs = InfObservableHelper.CreateArgs<ProductLocationContactViewModel>(x => x.ContactDetail);
        #endregion
    }
}
