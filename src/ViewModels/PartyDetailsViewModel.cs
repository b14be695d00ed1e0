/*
 * Presents one party's contact details as validating data wrappers that a form binds to. Assigning
 * CurrentPartyDetail copies the domain object's fields into the wrappers, and
 * TranslateViewModelToDOPartyDetail copies the wrapper values back onto that same object. The
 * wrappers are created and cached once in the constructor, and that cached list is the one
 * CurrentViewMode pushes the view mode to and IsValid checks. A change on the Country wrapper
 * resolves a DOCountry, stores it on the current detail and raises change notices for the phone
 * masks. Each mask getter recomputes its value from the selected country's name on every read.
 */
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using Cinch;
using Infusion.BFProxy;
using Infusion.CommonUtilities;
using Infusion.DataObjects;
using Infusion.CommonUtilities.Helpers;
using MEFedMVVM.ViewModelLocator;

namespace Infusion.ViewModels
{
    /// <summary>
    /// Exported to the MEFedMVVM view model locator under the name "PartyDetailsViewModel"; every
    /// editable field is a DataWrapper whose parent is this instance.
    /// </summary>
    [ExportViewModel("PartyDetailsViewModel", true)]
    public class PartyDetailsViewModel : InfValidatingViewModelBase
    {
        #region Fields

        /// <summary>
        /// Kept alongside base.CurrentViewMode; the getter of CurrentViewMode reads only this
        /// field.
        /// </summary>
        private ViewMode _currentViewMode;

        /// <summary>
        /// Built once in the constructor from this instance's wrapper properties; CurrentViewMode
        /// hands it to SetMode, IsValid hands it to AllValid, and CachedListOfDataWrappers exposes
        /// it.
        /// </summary>
        public IEnumerable<DataWrapperBase> _cachedListOfDataWrappers;
        /// <summary>
        /// Null until CurrentPartyDetail is assigned, yet ConvertDOPartyDetailToViewModel,
        /// TranslateViewModelToDOPartyDetail and the country handler all dereference it, so each
        /// needs a detail to have been set first.
        /// </summary>
        private DOContactDetail _currentPartyDetail;

        private DataWrapper<PartyTitle> _title;
        private DataWrapper<string> _firstName;
        private DataWrapper<string> _lastName;
        private DataWrapper<string> _address1;
        private DataWrapper<string> _address2;
        private DataWrapper<string> _suburb;
        private DataWrapper<string> _city;
        private DataWrapper<string> _postCode;
        private DataWrapper<string> _phoneHome;
        private DataWrapper<string> _phoneHomeMobile;
        private DataWrapper<string> _phoneBusiness;
        private DataWrapper<string> _phoneBusinessMobile;
        private DataWrapper<string> _emailPersonal;
        private DataWrapper<string> _emailBusiness;
        /// <summary>
        /// Static, so one rule instance is shared by every view model; it checks the wrapper's
        /// DataValue, and its delegate returns true for a null or empty value, which is the case
        /// the "cannot be empty" message describes.
        /// </summary>
        private static SimpleRule firstNameRule = new SimpleRule("DataValue",
                                                                     "Firstname cannot be empty.",
                                                                     domainObject =>
                                                                     {
                                                                         // The cast assumes the rule is only added to a
                                                                         // DataWrapper<string>; adding it to any other
                                                                         // wrapper type would throw InvalidCastException when
                                                                         // the rule is evaluated.
                                                                         var item = (DataWrapper<string>)domainObject;
                                                                         return (string.IsNullOrEmpty(item.DataValue));
                                                                     });

        private static RegexRule emailValidRule = new RegexRule("DataValue", "The entered email address is invalid.",
                                                                  @"^([0-9a-zA-Z]([-.\w]*[0-9a-zA-Z])?@([0-9a-zA-Z][-\w]*[0-9a-zA-Z]\.)+[a-zA-Z]{2,})$");

        #endregion

        #region Constructor

        /// <summary>
        /// Order matters: every wrapper is assigned first (each private setter raises its own
        /// notice), then the helper reads the wrapper properties into the cache, then the rules are
        /// attached to wrappers that are already in that cache.
        /// </summary>
        public PartyDetailsViewModel()
        {
            // Each wrapper receives this view model as parent and the static event args of its own
            // property; static fields are initialized before the instance constructor runs, so
            // these args are never null here.
            Title = new DataWrapper<PartyTitle>(this, _titleChangeArgs);
            FirstName = new DataWrapper<string>(this, _firstNameChangeArgs);
            LastName = new DataWrapper<string>(this, _lastNameChangeArgs);
            Address1 = new DataWrapper<string>(this, _address1ChangeArgs);
            Address2 = new DataWrapper<string>(this, _address2ChangeArgs);
            Suburb = new DataWrapper<string>(this, _suburbChangeArgs);
            City = new DataWrapper<string>(this, _cityChangeArgs);
            PostCode = new DataWrapper<string>(this, _postCodeChangeArgs);
            // The only integer wrapper; its setter also subscribes _country_PropertyChanged, which
            // keeps SelectedCountry and the phone masks in step with it.
            Country = new DataWrapper<int>(this, _countryChangeArgs);
            PhoneHome = new DataWrapper<string>(this, _phoneHomeChangeArgs);
            PhoneHomeMobile = new DataWrapper<string>(this, _phoneHomeMobileChangeArgs);
            PhoneBusiness = new DataWrapper<string>(this, _phoneBusinessChangeArgs);
            PhoneBusinessMobile = new DataWrapper<string>(this, _phoneBusinessMobileChangeArgs);
            EmailPersonal = new DataWrapper<string>(this, _emailPersonalChangeArgs);
            EmailBusiness = new DataWrapper<string>(this, _emailBusinessChangeArgs);
            VoIP = new DataWrapper<string>(this, _VOIPChangeArgs);
            Fax = new DataWrapper<string>(this, _faxChangeArgs);
            Relationship = new DataWrapper<string>(this, _relationshipChangeArgs);
            PhoneBusinessExt = new DataWrapper<string>(this, _phoneBusinessExtChangeArgs);
            StreetNumber = new DataWrapper<string>(this, _streetNumberChangeArgs);

            // Runs after all wrapper properties are assigned, because it reads the current
            // property values of this instance; a wrapper created later would be left out of
            // SetMode and AllValid.
            _cachedListOfDataWrappers = DataWrapperHelper.GetWrapperProperties<PartyDetailsViewModel>(this);

            // Both email wrappers share the same static regex rule; only FirstName carries the
            // non-empty rule.
            _firstName.AddRule(firstNameRule);
            _emailBusiness.AddRule(emailValidRule);
            _emailPersonal.AddRule(emailValidRule);
        }

        #endregion

        #region Public Properties

        static readonly PropertyChangedEventArgs currentPartyDetailChangeArgs = ObservableHelper.CreateArgs<PartyDetailsViewModel>(x => x.CurrentPartyDetail);
        /// <summary>
        /// The setter has no equality check, so assigning the same object again reloads every
        /// wrapper from it; assigning null throws NullReferenceException inside the conversion.
        /// </summary>
        public DOContactDetail CurrentPartyDetail
        {
            get { return _currentPartyDetail; }
            set
            {
                // Must be stored before the conversion runs, since ConvertDOPartyDetailToViewModel
                // reads the field and not the value parameter.
                _currentPartyDetail = value;
                ConvertDOPartyDetailToViewModel();
                NotifyPropertyChanged(currentPartyDetailChangeArgs);
            }
        }
        
        static readonly PropertyChangedEventArgs currentViewModeChangeArgs = ObservableHelper.CreateArgs<PartyDetailsViewModel>(x => x.CurrentViewMode);

        /// <summary>
        /// The setter updates the base mode first, then the local field, then hands the mode to
        /// every cached wrapper before raising its own change notice.
        /// </summary>
        public override ViewMode CurrentViewMode
        {
            get { return _currentViewMode; }
            set
            {
                base.CurrentViewMode = value;
                _currentViewMode = value;

                switch (_currentViewMode)
                {
                    case ViewMode.Add:
                        break;
                    case ViewMode.Edit:
                        break;
                    case ViewMode.Read:
                        break;
                }

                // Passes the new mode to each wrapper in the cache that the constructor built;
                // wrappers outside that list would not follow the view mode.
                DataWrapperHelper.SetMode(_cachedListOfDataWrappers, _currentViewMode);

                NotifyPropertyChanged(currentViewModeChangeArgs);
            }
        }

        static readonly PropertyChangedEventArgs _titleChangeArgs = ObservableHelper.CreateArgs<PartyDetailsViewModel>(x => x.Title);
        /// <summary>
        /// The wrapper properties all follow one pattern: they are set only from the constructor, a
        /// setter ignores the same reference and otherwise stores the value and raises the notice
        /// for its property.
        /// </summary>
        public DataWrapper<PartyTitle> Title
        {
            get { return _title; }
            private set
            {
                if (_title == value)
                    return;
                _title = value;
                NotifyPropertyChanged(_titleChangeArgs);
            }
        }

        static readonly PropertyChangedEventArgs _firstNameChangeArgs = ObservableHelper.CreateArgs<PartyDetailsViewModel>(x => x.FirstName);
        public DataWrapper<string> FirstName
        {
            get { return _firstName; }
            private set
            {
                if (_firstName == value)
                    return;
                _firstName = value;
                // Raises the notice by the literal name "FirstName" rather than the cached args,
                // so renaming the property means updating this string by hand.
                NotifyPropertyChanged("FirstName");
            }
        }

        static readonly PropertyChangedEventArgs _lastNameChangeArgs = ObservableHelper.CreateArgs<PartyDetailsViewModel>(x => x.LastName);
        public DataWrapper<string> LastName
        {
            get { return _lastName; }
            private set
            {
                if (_lastName == value)
                    return;
                _lastName = value;
                NotifyPropertyChanged(_lastNameChangeArgs);
            }
        }

        static readonly PropertyChangedEventArgs _streetNumberChangeArgs = ObservableHelper.CreateArgs<PartyDetailsViewModel>(x => x.StreetNumber);
        private DataWrapper<string> _streetNumber;
        public DataWrapper<string> StreetNumber
        {
            get { return _streetNumber; }
            private set
            {
                if (_streetNumber == value)
                    return;
                _streetNumber = value;
                NotifyPropertyChanged(_streetNumberChangeArgs);
            }
        }

        static readonly PropertyChangedEventArgs _address1ChangeArgs = ObservableHelper.CreateArgs<PartyDetailsViewModel>(x => x.Address1);
        public DataWrapper<string> Address1
        {
            get { return _address1; }
            private set
            {
                if (_address1 == value)
                    return;
                _address1 = value;
                NotifyPropertyChanged(_address1ChangeArgs);
            }
        }

        static readonly PropertyChangedEventArgs _address2ChangeArgs = ObservableHelper.CreateArgs<PartyDetailsViewModel>(x => x.Address2);
        public DataWrapper<string> Address2
        {
            get { return _address2; }
            private set
            {
                if (_address2 == value)
                    return;
                _address2 = value;
                NotifyPropertyChanged(_address2ChangeArgs);
            }
        }

        static readonly PropertyChangedEventArgs _suburbChangeArgs = ObservableHelper.CreateArgs<PartyDetailsViewModel>(x => x.Suburb);
        public DataWrapper<string> Suburb
        {
            get { return _suburb; }
            private set
            {
                if (_suburb == value)
                    return;
                _suburb = value;
                NotifyPropertyChanged(_suburbChangeArgs);
            }
        }

        static readonly PropertyChangedEventArgs _cityChangeArgs = ObservableHelper.CreateArgs<PartyDetailsViewModel>(x => x.City);
        public DataWrapper<string> City
        {
            get { return _city; }
            private set
            {
                if (_city == value)
                    return;
                _city = value;
                NotifyPropertyChanged(_cityChangeArgs);
            }
        }

        static readonly PropertyChangedEventArgs _postCodeChangeArgs = ObservableHelper.CreateArgs<PartyDetailsViewModel>(x => x.PostCode);
        public DataWrapper<string> PostCode
        {
            get { return _postCode; }
            private set
            {
                if (_postCode == value)
                    return;
                _postCode = value;
                NotifyPropertyChanged(_postCodeChangeArgs);
            }
        }

        static readonly PropertyChangedEventArgs _countryChangeArgs = ObservableHelper.CreateArgs<PartyDetailsViewModel>(x => x.Country);
        private DataWrapper<int> _country;
        /// <summary>
        /// Besides the usual store-and-notify, the setter attaches the handler that reacts to
        /// country changes.
        /// </summary>
        public DataWrapper<int> Country
        {
            get { return _country; }
            private set
            {
                if (_country == value)
                    return;
                _country = value;
                NotifyPropertyChanged(_countryChangeArgs);
                // Removing before adding keeps at most one subscription of the handler on the new
                // wrapper, even if the setter runs again with the same object.
                _country.PropertyChanged -= _country_PropertyChanged;
                _country.PropertyChanged += _country_PropertyChanged;
            }
        }

        /// <summary>
        /// Resolves the country whose ID matches the wrapper value and stores it on the detail. The
        /// handler doesn't look at e.PropertyName, so any property change the wrapper raises reruns
        /// it.
        /// </summary>
        void _country_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // When no country has that ID, null is stored and no mediator message is sent. The
            // next read of SelectedCountry then falls back: with value 999 and no match, the
            // getter tries ID 149 and then the first list entry, and caches the result.
            SelectedCountry = Countries.FirstOrDefault(x => x.CountryID == Country.DataValue);

            // Reads the getter, so the detail receives the fallback country rather than null;
            // throws NullReferenceException if CurrentPartyDetail was never set.
            _currentPartyDetail.Country = SelectedCountry;

            // Notifies the four phone masks so bound views read them again, and each getter
            // recomputes its mask from the newly selected country's name.
            NotifyPropertyChanged(_homePhoneMaskEventArgs);
            NotifyPropertyChanged(_homePhoneMobileMaskEventArgs);
            NotifyPropertyChanged(_businessPhoneMaskEventArgs);
            NotifyPropertyChanged(_businessMobilePhoneMaskEventArgs);
        }

        static readonly PropertyChangedEventArgs _phoneHomeChangeArgs = ObservableHelper.CreateArgs<PartyDetailsViewModel>(x => x.PhoneHome);
        public DataWrapper<string> PhoneHome
        {
            get { return _phoneHome; }
            private set
            {
                if (_phoneHome == value)
                    return;
                _phoneHome = value;
                NotifyPropertyChanged(_phoneHomeChangeArgs);
            }
        }

        static readonly PropertyChangedEventArgs _phoneHomeMobileChangeArgs = ObservableHelper.CreateArgs<PartyDetailsViewModel>(x => x.PhoneHomeMobile);
        public DataWrapper<string> PhoneHomeMobile
        {
            get { return _phoneHomeMobile; }
            private set
            {
                if (_phoneHomeMobile == value)
                    return;
                _phoneHomeMobile = value;
                NotifyPropertyChanged(_phoneHomeMobileChangeArgs);
            }
        }

        static readonly PropertyChangedEventArgs _phoneBusinessChangeArgs = ObservableHelper.CreateArgs<PartyDetailsViewModel>(x => x.PhoneBusiness);
        public DataWrapper<string> PhoneBusiness
        {
            get { return _phoneBusiness; }
            private set
            {
                if (_phoneBusiness == value)
                    return;
                _phoneBusiness = value;
                NotifyPropertyChanged(_phoneBusinessChangeArgs);
            }
        }

        static readonly PropertyChangedEventArgs _phoneBusinessExtChangeArgs = ObservableHelper.CreateArgs<PartyDetailsViewModel>(x => x.PhoneBusinessExt);
        private DataWrapper<string> _phoneBusinessExt;
        public DataWrapper<string> PhoneBusinessExt
        {
            get { return _phoneBusinessExt; }
            private set
            {
                if (_phoneBusinessExt == value)
                    return;
                _phoneBusinessExt = value;
                NotifyPropertyChanged(_phoneBusinessExtChangeArgs);
            }
        }

        static readonly PropertyChangedEventArgs _phoneBusinessMobileChangeArgs = ObservableHelper.CreateArgs<PartyDetailsViewModel>(x => x.PhoneBusinessMobile);
        public DataWrapper<string> PhoneBusinessMobile
        {
            get { return _phoneBusinessMobile; }
            private set
            {
                if (_phoneBusinessMobile == value)
                    return;
                _phoneBusinessMobile = value;
                NotifyPropertyChanged(_phoneBusinessMobileChangeArgs);
            }
        }

        static readonly PropertyChangedEventArgs _emailPersonalChangeArgs = ObservableHelper.CreateArgs<PartyDetailsViewModel>(x => x.EmailPersonal);
        public DataWrapper<string> EmailPersonal
        {
            get { return _emailPersonal; }
            private set
            {
                if (_emailPersonal == value)
                    return;
                _emailPersonal = value;
                NotifyPropertyChanged(_emailPersonalChangeArgs);
            }
        }

        static readonly PropertyChangedEventArgs _emailBusinessChangeArgs = ObservableHelper.CreateArgs<PartyDetailsViewModel>(x => x.EmailBusiness);
        public DataWrapper<string> EmailBusiness
        {
            get { return _emailBusiness; }
            private set
            {
                if (_emailBusiness == value)
                    return;
                _emailBusiness = value;
                NotifyPropertyChanged(_emailBusinessChangeArgs);
            }
        }

        static readonly PropertyChangedEventArgs _faxChangeArgs = ObservableHelper.CreateArgs<PartyDetailsViewModel>(x => x.Fax);
        private DataWrapper<string> _fax;
        public DataWrapper<string> Fax
        {
            get { return _fax; }
            private set
            {
                if (_fax == value)
                    return;
                _fax = value;
                NotifyPropertyChanged(_faxChangeArgs);
            }
        }

        static readonly PropertyChangedEventArgs _VOIPChangeArgs = ObservableHelper.CreateArgs<PartyDetailsViewModel>(x => x.VoIP);
        private DataWrapper<string> _VoIP;
        public DataWrapper<string> VoIP
        {
            get { return _VoIP; }
            private set
            {
                if (_VoIP == value)
                    return;
                _VoIP = value;
                NotifyPropertyChanged(_VOIPChangeArgs);
            }
        }

        /// <summary>
        /// Not cached here: every read, including those in the SelectedCountry getter and the
        /// country handler, calls the client lookup again.
        /// </summary>
        public List<DOCountry> Countries { get { return CurrentClientHelper.ClientLookup.GetCountries(); } }

        private bool _relationshipVisible;
        public static readonly PropertyChangedEventArgs _relationshipVisibleEventArgs = ObservableHelper.CreateArgs<PartyDetailsViewModel>(x => x.RelationshipVisible);
        /// <summary>
        /// A plain flag that no code in this class sets; it only raises a notice when the value
        /// actually changes.
        /// </summary>
        public bool RelationshipVisible
        {
            get { return _relationshipVisible; }
            set
            {
                if (_relationshipVisible == value)
                    return;
                _relationshipVisible = value;
                NotifyPropertyChanged(_relationshipVisibleEventArgs);
            }
        }

        static readonly PropertyChangedEventArgs _relationshipChangeArgs = ObservableHelper.CreateArgs<PartyDetailsViewModel>(x => x.Relationship);
        private DataWrapper<string> _relationship;
        public DataWrapper<string> Relationship
        {
            get
            {
                return _relationship;
            }
            private set
            {
                if (_relationship == value)
                    return;
                _relationship = value;
                NotifyPropertyChanged(_relationshipChangeArgs);
            }
        }

        /// <summary>
        /// Read-only view of the same cached list the public field holds.
        /// </summary>
        public IEnumerable<DataWrapperBase> CachedListOfDataWrappers { get { return _cachedListOfDataWrappers; } }

        private DOCountry _selectedCountry;
        public static readonly PropertyChangedEventArgs _selectedCountryEventArgs = ObservableHelper.CreateArgs<PartyDetailsViewModel>(x => x.SelectedCountry);
        /// <summary>
        /// The getter fills a null field lazily, without raising a notice. It tries the ID held by
        /// the Country wrapper, then the fixed ID 149, then Countries[0], which throws
        /// ArgumentOutOfRangeException when the list is empty.
        /// </summary>
        public DOCountry SelectedCountry
        {
            get
            {
                if (_selectedCountry == null)
                    _selectedCountry = Countries.FirstOrDefault(x => x.CountryID == Country.DataValue);

                if (_selectedCountry == null)
                    _selectedCountry = Countries.FirstOrDefault(x => x.CountryID == 149);

                if (_selectedCountry == null)
                    _selectedCountry = Countries[0];

                return _selectedCountry;
            }
            // Reference comparison, so assigning a different instance with the same ID still
            // counts as a change. Only a non-null value is broadcast through the Cinch mediator,
            // and it sends the country's name under "Common.PartyCountryChangedMessage".
            set
            {
                if (_selectedCountry == value)
                    return;
                _selectedCountry = value;
                NotifyPropertyChanged(_selectedCountryEventArgs);

                if (_selectedCountry != null)
                {
                    Mediator.Instance.NotifyColleagues<string>("Common.PartyCountryChangedMessage", _selectedCountry.Name);
                }
            }
        }


        private string _homePhoneMask;
        public static readonly PropertyChangedEventArgs _homePhoneMaskEventArgs = ObservableHelper.CreateArgs<PartyDetailsViewModel>(x => x.HomePhoneMask);
        /// <summary>
        /// The getter goes through the private setter, so reading the property raises its own
        /// change notice whenever the computed mask differs from the last one stored.
        /// </summary>
        public string HomePhoneMask
        {
            get
            {
                // Depends on SelectedCountry, whose fallback chain means a country is always found
                // unless the lookup list is empty.
                HomePhoneMask = GlobalFunctions.GetPhoneMask(SelectedCountry.Name, PhoneType.Home);

                return _homePhoneMask;
            }
            private set
            {
                if (_homePhoneMask == value)
                    return;
                _homePhoneMask = value;
                NotifyPropertyChanged(_homePhoneMaskEventArgs);
            }
        }

        private string _homePhoneMobileMask;
        public static readonly PropertyChangedEventArgs _homePhoneMobileMaskEventArgs = ObservableHelper.CreateArgs<PartyDetailsViewModel>(x => x.HomePhoneMobileMask);
        /// <summary>
        /// Unlike HomePhoneMask, this getter writes the field directly and raises no notice.
        /// Anything written through the public setter is overwritten by the next read.
        /// </summary>
        public string HomePhoneMobileMask
        {
            get
            {
                // Uses PhoneType.Mobile, the same type as BusinessMobilePhoneMask, so both mobile
                // masks always come out equal for a given country.
                _homePhoneMobileMask = GlobalFunctions.GetPhoneMask(SelectedCountry.Name, PhoneType.Mobile);
                return _homePhoneMobileMask;
            }
            set
            {
                if (_homePhoneMobileMask == value)
                    return;
                _homePhoneMobileMask = value;
                NotifyPropertyChanged(_homePhoneMobileMaskEventArgs);
            }
        }

        private string _businessPhoneMask;
        public static readonly PropertyChangedEventArgs _businessPhoneMaskEventArgs = ObservableHelper.CreateArgs<PartyDetailsViewModel>(x => x.BusinessPhoneMask);
        public string BusinessPhoneMask
        {
            get
            {
                // Uses the BusinessLand phone type, so business landlines can get a different mask
                // from home numbers, which use Home.
                _businessPhoneMask = GlobalFunctions.GetPhoneMask(SelectedCountry.Name, PhoneType.BusinessLand);
                return _businessPhoneMask;
            }
            set
            {
                if (_businessPhoneMask == value)
                    return;
                _businessPhoneMask = value;
                NotifyPropertyChanged(_businessPhoneMaskEventArgs);
            }
        }

        private string _businessMobilePhoneMask;
        public static readonly PropertyChangedEventArgs _businessMobilePhoneMaskEventArgs = ObservableHelper.CreateArgs<PartyDetailsViewModel>(x => x.BusinessMobilePhoneMask);
        public string BusinessMobilePhoneMask
        {
            get
            {
                _businessMobilePhoneMask = GlobalFunctions.GetPhoneMask(SelectedCountry.Name, PhoneType.Mobile);
                return _businessMobilePhoneMask;
            }
            set
            {
                if (_businessMobilePhoneMask == value)
                    return;
                _businessMobilePhoneMask = value;
                NotifyPropertyChanged(_businessMobilePhoneMaskEventArgs);
            }
        }

        private string _faxMask;
        public static readonly PropertyChangedEventArgs _faxMaskEventArgs = ObservableHelper.CreateArgs<PartyDetailsViewModel>(x => x.FaxMask);
        /// <summary>
        /// Computed from PhoneType.Fax in the same way as the other masks: the getter recomputes
        /// the value on each read, and a value written through the setter lasts only until the next
        /// read.
        /// </summary>
        public string FaxMask
        {
            get
            {
                _faxMask = GlobalFunctions.GetPhoneMask(SelectedCountry.Name, PhoneType.Fax);
                return _faxMask;
            }
            set
            {
                if (_faxMask == value)
                    return;
                _faxMask = value;
                NotifyPropertyChanged(_faxMaskEventArgs);
            }
        }

        #endregion

        /// <summary>
        /// Copies the current detail into the wrappers, and each null or empty string becomes
        /// string.Empty, so no string wrapper holds null after a load. Title and CountryID are
        /// copied as they are.
        /// </summary>
        internal void ConvertDOPartyDetailToViewModel()
        {
            // A detail with a null FirstName loads as "", which the static first-name rule reports
            // as broken.
            _firstName.DataValue = string.IsNullOrEmpty(_currentPartyDetail.FirstName) ? string.Empty : _currentPartyDetail.FirstName;
            _title.DataValue = _currentPartyDetail.Title;
            _lastName.DataValue = string.IsNullOrEmpty(_currentPartyDetail.LastName) ? string.Empty : _currentPartyDetail.LastName;
            _streetNumber.DataValue = string.IsNullOrEmpty(_currentPartyDetail.StreetNumber) ? string.Empty : _currentPartyDetail.StreetNumber;
            _address1.DataValue = string.IsNullOrEmpty(_currentPartyDetail.Address1) ? string.Empty : _currentPartyDetail.Address1;
            _address2.DataValue = string.IsNullOrEmpty(_currentPartyDetail.Address2) ? string.Empty : _currentPartyDetail.Address2;
            _suburb.DataValue = string.IsNullOrEmpty(_currentPartyDetail.Suburb) ? string.Empty : _currentPartyDetail.Suburb;
            _city.DataValue = string.IsNullOrEmpty(_currentPartyDetail.City) ? string.Empty : _currentPartyDetail.City;
            _postCode.DataValue = string.IsNullOrEmpty(_currentPartyDetail.PostCode) ? string.Empty : _currentPartyDetail.PostCode;
            // Goes through the wrapper that the country handler listens to; if that assignment
            // raises PropertyChanged, the handler runs here and writes the resolved country back
            // onto the detail.
            _country.DataValue = _currentPartyDetail.CountryID;
            _phoneHome.DataValue = string.IsNullOrEmpty(_currentPartyDetail.PhoneHome) ? string.Empty : _currentPartyDetail.PhoneHome;
            _phoneHomeMobile.DataValue = string.IsNullOrEmpty(_currentPartyDetail.PhoneHomeMobile) ? string.Empty : _currentPartyDetail.PhoneHomeMobile;
            _phoneBusiness.DataValue = string.IsNullOrEmpty(_currentPartyDetail.PhoneBusiness) ? string.Empty : _currentPartyDetail.PhoneBusiness;
            _phoneBusinessMobile.DataValue = string.IsNullOrEmpty(_currentPartyDetail.PhoneBusinessMobile) ? string.Empty : _currentPartyDetail.PhoneBusinessMobile;
            _emailPersonal.DataValue = string.IsNullOrEmpty(_currentPartyDetail.EmailPersonal) ? string.Empty : _currentPartyDetail.EmailPersonal;
            _emailBusiness.DataValue = string.IsNullOrEmpty(_currentPartyDetail.EmailBusiness) ? string.Empty : _currentPartyDetail.EmailBusiness;
            _fax.DataValue = string.IsNullOrEmpty(_currentPartyDetail.Fax) ? string.Empty : _currentPartyDetail.Fax;
            _VoIP.DataValue = string.IsNullOrEmpty(_currentPartyDetail.VoIP) ? string.Empty : _currentPartyDetail.VoIP;
            _relationship.DataValue = string.IsNullOrEmpty(_currentPartyDetail.Relationship) ? string.Empty : _currentPartyDetail.Relationship;
            _phoneBusinessExt.DataValue = string.IsNullOrEmpty(_currentPartyDetail.PhoneBusinessExt) ? string.Empty : _currentPartyDetail.PhoneBusinessExt;
        }

        /// <summary>
        /// Copies the wrapper values back onto the same detail object without creating a new one. A
        /// field loaded as null comes back as "": for example, Fax null loads as "" and is written
        /// back as "".
        /// </summary>
        internal void TranslateViewModelToDOPartyDetail()
        {
            _currentPartyDetail.FirstName = _firstName.DataValue;
            _currentPartyDetail.Title = _title.DataValue;
            _currentPartyDetail.LastName = _lastName.DataValue;
            _currentPartyDetail.StreetNumber = _streetNumber.DataValue;
            _currentPartyDetail.Address1 = _address1.DataValue;
            _currentPartyDetail.Address2 = _address2.DataValue;
            _currentPartyDetail.Suburb = _suburb.DataValue;
            _currentPartyDetail.City = _city.DataValue;
            _currentPartyDetail.PostCode = _postCode.DataValue;
            // Only the ID is written here; the detail's Country object is set by the country
            // handler when the wrapper changes.
            _currentPartyDetail.CountryID = _country.DataValue;
            _currentPartyDetail.PhoneHome = _phoneHome.DataValue;
            _currentPartyDetail.PhoneHomeMobile = _phoneHomeMobile.DataValue;
            _currentPartyDetail.PhoneBusiness = _phoneBusiness.DataValue;
            _currentPartyDetail.PhoneBusinessMobile = _phoneBusinessMobile.DataValue;
            _currentPartyDetail.EmailPersonal = _emailPersonal.DataValue;
            _currentPartyDetail.EmailBusiness = _emailBusiness.DataValue;
            _currentPartyDetail.Fax = _fax.DataValue;
            _currentPartyDetail.VoIP = _VoIP.DataValue;
            _currentPartyDetail.Relationship = _relationship.DataValue;
            _currentPartyDetail.PhoneBusinessExt = _phoneBusinessExt.DataValue;

        }

        /// <summary>
        /// Requires both the base validation and every cached wrapper to pass; if the base check is
        /// already false, the &amp;&amp; stops before AllValid runs, so the wrappers are not
        /// checked.
        /// </summary>
        public override bool IsValid
        {
            get { return base.IsValid && DataWrapperHelper.AllValid(_cachedListOfDataWrappers); }
        }
    }
}
