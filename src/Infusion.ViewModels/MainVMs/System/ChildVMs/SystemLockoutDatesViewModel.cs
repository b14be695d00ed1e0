/*
 * Lets the user view and edit lockout date settings for each module category.
 * LockoutDateCategories is built once from the lookup table and filtered by the modules the
 * current session has. SelectedCategory defaults to the first entry in that list. DaysBefore,
 * DaysAfter, StartDate, EndDate and CurrentLockoutDateType hold no state of their own: each get
 * and set switches on SelectedCategory.LookupID and reads or writes the matching setting on
 * CurrentApplicationSettingContext. Because of that, changing the selection raises change
 * notifications for all five, so bound controls read them again.
 */
using System;
using System.Collections.Generic;

// Using declarations
using Cinch;
using Infusion.BFProxy;
using Infusion.CommonUtilities;
using Infusion.DataObjects;

namespace Infusion.ViewModels.MainVMs.System.ChildVMs
{
    /// <summary>
    /// Each per-category property depends on SelectedCategory, so reading any of them first forces
    /// the category list to load and a default category to be chosen.
    /// </summary>
    public class SystemLockoutDatesViewModel : InfViewModelBase
    {
        #region Constructors

        public SystemLockoutDatesViewModel()
        {
            //setup the display name
            DisplayName = "System Lockout Dates";
        }

        #endregion

        #region Properties

        /// <summary>
        /// Stays null until the first read of SelectedCategory or the first assignment to it.
        /// </summary>
        private DOLookupInternal _selectedCategory;
        /// <summary>
        /// Built once for the class from the property expression and reused for every notification,
        /// so no new event args are made per change.
        /// </summary>
        public static readonly global::System.ComponentModel.PropertyChangedEventArgs _selectedCategoryEventArgs = ObservableHelper.CreateArgs<SystemLockoutDatesViewModel>(x => x.SelectedCategory);
        /// <summary>
        /// The category whose settings all the other editable properties read and write.
        /// </summary>
        public DOLookupInternal SelectedCategory
        {
            get
            {
                // The default goes through the setter so that the dependent properties are
                // notified too. If LockoutDateCategories is empty, the index access throws
                // ArgumentOutOfRangeException.
                if (_selectedCategory == null)
                {
                    SelectedCategory = LockoutDateCategories[0];
                }

                return _selectedCategory;
            }
            set
            {
                // Comparison is by reference, so reassigning the same object raises no
                // notifications.
                if (_selectedCategory == value)
                    return;

                _selectedCategory = value;
                NotifyPropertyChanged(_selectedCategoryEventArgs);
                
                // These five properties have no setter calls tied to the selection. Their getters
                // re-read settings keyed by the new LookupID, so without these notifications the
                // bindings would keep showing the old category's values.
                NotifyPropertyChanged(_currentLockoutDateTypeEventArgs);
                NotifyPropertyChanged(_daysBeforeEventArgs);
                NotifyPropertyChanged(_daysAfterEventArgs);
                NotifyPropertyChanged(_startDateEventArgs);
                NotifyPropertyChanged(_endDateEventArgs);
            }
        }

        /// <summary>
        /// Null until first read, and then built only once for the lifetime of this view model.
        /// </summary>
        private List<DOLookupInternal> _lockoutDateCategories;
        public static readonly global::System.ComponentModel.PropertyChangedEventArgs _lockoutDateCategoriesEventArgs = ObservableHelper.CreateArgs<SystemLockoutDatesViewModel>(x => x.LockoutDateCategories);
        /// <summary>
        /// The categories offered to the user. It is built lazily on the first get, and the setter
        /// can replace it without rebuilding.
        /// </summary>
        public List<DOLookupInternal> LockoutDateCategories
        {
            get
            {
                if (_lockoutDateCategories == null)
                {
                    // The raw list comes from the lookup client. It is filtered into a new list,
                    // so entries for modules the session lacks never reach the view.
                    List<DOLookupInternal> dbCategories = CurrentClientHelper.ClientLookup.GetLookupInternals(LookupInternal.modLockoutDate);
                    _lockoutDateCategories = new List<DOLookupInternal>();

                    foreach (var dbCategory in dbCategories)
                    {
                        // Member is cast to the module enum. Any value that matches no case below
                        // is silently left out of the list.
                        switch ((LockoutDateModuleType)dbCategory.Member)
                        {
                            // The Master category is added whatever modules the session has.
                            case LockoutDateModuleType.Master:
                                _lockoutDateCategories.Add(dbCategory);
                                break;
                            case LockoutDateModuleType.FixedAsset:
                                // Each of the other categories is added only when the matching
                                // module flag on the current session is true. For example, a
                                // session with only Financials enabled gets Master and Financials.
                                if (CurrentUserSession.HasModuleFixedAssets)
                                    _lockoutDateCategories.Add(dbCategory);
                                break;
                            case LockoutDateModuleType.Financials:
                                if (CurrentUserSession.HasModuleFinancials)
                                    _lockoutDateCategories.Add(dbCategory);
                                break;
                            case LockoutDateModuleType.Products:
                                if (CurrentUserSession.HasModuleProducts)
                                    _lockoutDateCategories.Add(dbCategory);
                                break;
                            case LockoutDateModuleType.Customers:
                                if (CurrentUserSession.HasModuleCustomers)
                                    _lockoutDateCategories.Add(dbCategory);
                                break;
                        }
                    }
                }
                return _lockoutDateCategories;
            }
            set
            {
                // Reference check: assigning the same list instance raises no notification.
                if (_lockoutDateCategories == value)
                    return;

                _lockoutDateCategories = value;
                NotifyPropertyChanged(_lockoutDateCategoriesEventArgs);
            }
        }

        /// <summary>
        /// A scratch copy that each get overwrites. When LookupID matches no case, the getter
        /// returns whatever this held from before.
        /// </summary>
        private double _daysBefore;
        public static readonly global::System.ComponentModel.PropertyChangedEventArgs _daysBeforeEventArgs = ObservableHelper.CreateArgs<SystemLockoutDatesViewModel>(x => x.DaysBefore);
        /// <summary>
        /// Per-category days-before value. It is stored in the settings as a string and shown as a
        /// double that is never negative.
        /// </summary>
        public double DaysBefore
        {
            get
            {
                switch(SelectedCategory.LookupID)
                {
                    case 100:
                        _daysBefore = Convert.ToDouble(CurrentApplicationSettingContext.System_MasterLockoutDateDaysBefore);
                        break;
                    case 101:
                        _daysBefore = Convert.ToDouble(CurrentApplicationSettingContext.System_FixedAssetLockoutDateDaysBefore);
                        break;
                    case 102:
                        _daysBefore = Convert.ToDouble(CurrentApplicationSettingContext.System_FinancialsLockoutDateDaysBefore);
                        break;
                    case 244:
                        _daysBefore = Convert.ToDouble(CurrentApplicationSettingContext.System_ProductsLockoutDateDaysBefore);
                        break;
                    case 245:
                        _daysBefore = Convert.ToDouble(CurrentApplicationSettingContext.System_CustomersLockoutDateDaysBefore);
                        break;
                }

                // A stored negative value reads as 0. For example, a setting of "-3" shows as 0,
                // although the setting itself stays "-3" until written.
                if (_daysBefore < 0)
                    _daysBefore = 0;
                return _daysBefore;
            }
            set
            {
                // Negative input is clamped before saving, so entering -5 stores "0".
                if (value < 0)
                    value = 0;

                switch (SelectedCategory.LookupID)
                {
                    case 100:
                        // The value is written back as text using the current culture's number
                        // format.
                        CurrentApplicationSettingContext.System_MasterLockoutDateDaysBefore = Convert.ToString(value);
                        break;
                    case 101:
                        CurrentApplicationSettingContext.System_FixedAssetLockoutDateDaysBefore = Convert.ToString(value);
                        break;
                    case 102:
                        CurrentApplicationSettingContext.System_FinancialsLockoutDateDaysBefore = Convert.ToString(value);
                        break;
                    case 244:
                        CurrentApplicationSettingContext.System_ProductsLockoutDateDaysBefore = Convert.ToString(value);
                        break;
                    case 245:
                        CurrentApplicationSettingContext.System_CustomersLockoutDateDaysBefore = Convert.ToString(value);
                        break;
                }
                
                // Raised on every set, even when the value is unchanged, and no other property is
                // notified.
                NotifyPropertyChanged(_daysBeforeEventArgs);
            }
        }

        /// <summary>
        /// A scratch copy that each get overwrites. It keeps its prior value when LookupID matches
        /// no case.
        /// </summary>
        private double _daysAfter;
        public static readonly global::System.ComponentModel.PropertyChangedEventArgs _daysAfterEventArgs = ObservableHelper.CreateArgs<SystemLockoutDatesViewModel>(x => x.DaysAfter);
        /// <summary>
        /// Per-category days-after value. It follows the same string storage and negative-to-zero
        /// clamping as DaysBefore.
        /// </summary>
        public double DaysAfter
        {
            get
            {
                switch (SelectedCategory.LookupID)
                {
                    case 100:
                        _daysAfter = Convert.ToDouble(CurrentApplicationSettingContext.System_MasterLockoutDateDaysAfter);
                        break;
                    case 101:
                        _daysAfter = Convert.ToDouble(CurrentApplicationSettingContext.System_FixedAssetLockoutDateDaysAfter);
                        break;
                    case 102:
                        _daysAfter = Convert.ToDouble(CurrentApplicationSettingContext.System_FinancialsLockoutDateDaysAfter);
                        break;
                    case 244:
                        _daysAfter = Convert.ToDouble(CurrentApplicationSettingContext.System_ProductsLockoutDateDaysAfter);
                        break;
                    case 245:
                        _daysAfter = Convert.ToDouble(CurrentApplicationSettingContext.System_CustomersLockoutDateDaysAfter);
                        break;
                }

                // A negative stored value is shown as 0 without changing the setting.
                if (_daysAfter < 0)
                    _daysAfter = 0;
                return _daysAfter;
            }
            set
            {
                // Clamped to 0 before it is written as culture-formatted text.
                if (value < 0)
                    value = 0;

                switch (SelectedCategory.LookupID)
                {
                    case 100:
                        CurrentApplicationSettingContext.System_MasterLockoutDateDaysAfter = Convert.ToString(value);
                        break;
                    case 101:
                        CurrentApplicationSettingContext.System_FixedAssetLockoutDateDaysAfter = Convert.ToString(value);
                        break;
                    case 102:
                        CurrentApplicationSettingContext.System_FinancialsLockoutDateDaysAfter = Convert.ToString(value);
                        break;
                    case 244:
                        CurrentApplicationSettingContext.System_ProductsLockoutDateDaysAfter = Convert.ToString(value);
                        break;
                    case 245:
                        CurrentApplicationSettingContext.System_CustomersLockoutDateDaysAfter = Convert.ToString(value);
                        break;
                }

                NotifyPropertyChanged(_daysAfterEventArgs);
            }
        }

        /// <summary>
        /// A scratch copy refreshed on each get from the selected category's setting.
        /// </summary>
        private DateTime _startDate;
        public static readonly global::System.ComponentModel.PropertyChangedEventArgs _startDateEventArgs = ObservableHelper.CreateArgs<SystemLockoutDatesViewModel>(x => x.StartDate);
        /// <summary>
        /// Per-category start date. It is always returned and stored without a time of day.
        /// </summary>
        public DateTime StartDate
        {
            get
            {
                switch (SelectedCategory.LookupID)
                {
                    case 100:
                        _startDate = CurrentApplicationSettingContext.System_MasterLockoutDateStartDate;
                        break;
                    case 101:
                        _startDate = CurrentApplicationSettingContext.System_FixedAssetLockoutDateStartDate;
                        break;
                    case 102:
                        _startDate = CurrentApplicationSettingContext.System_FinancialsLockoutDateStartDate;
                        break;
                    case 244:
                        _startDate = CurrentApplicationSettingContext.System_ProductsLockoutDateStartDate;
                        break;
                    case 245:
                        _startDate = CurrentApplicationSettingContext.System_CustomersLockoutDateStartDate;
                        break;
                }
                
                // Any year before 1901, such as an unset DateTime.MinValue in year 1, shows as
                // today instead. This fallback is display-only and is not written back to the
                // setting.
                if (_startDate.Year < 1901)
                    _startDate = DateTime.Now;

                //don't show time
                _startDate = _startDate.Date;

                return _startDate;
            }
            set
            {
                switch (SelectedCategory.LookupID)
                {
                    case 100:
                        // Only the date part is saved. For example, 2020-03-15 14:30 is stored as
                        // midnight on 2020-03-15.
                        CurrentApplicationSettingContext.System_MasterLockoutDateStartDate = value.Date;
                        break;
                    case 101:
                        CurrentApplicationSettingContext.System_FixedAssetLockoutDateStartDate = value.Date;
                        break;
                    case 102:
                        CurrentApplicationSettingContext.System_FinancialsLockoutDateStartDate = value.Date;
                        break;
                    case 244:
                        CurrentApplicationSettingContext.System_ProductsLockoutDateStartDate = value.Date;
                        break;
                    case 245:
                        CurrentApplicationSettingContext.System_CustomersLockoutDateStartDate = value.Date;
                        break;
                }
                // Raised on every set, with no equality check.
                NotifyPropertyChanged(_startDateEventArgs);
            }
        }

        /// <summary>
        /// A scratch copy refreshed on each get from the selected category's setting.
        /// </summary>
        private DateTime _endDate;
        public static readonly global::System.ComponentModel.PropertyChangedEventArgs _endDateEventArgs = ObservableHelper.CreateArgs<SystemLockoutDatesViewModel>(x => x.EndDate);
        /// <summary>
        /// Per-category end date, read from and written to the setting with its time of day kept.
        /// </summary>
        public DateTime EndDate
        {
            get
            {
                switch (SelectedCategory.LookupID)
                {
                    case 100:
                        _endDate = CurrentApplicationSettingContext.System_MasterLockoutDateEndDate;
                        break;
                    case 101:
                        _endDate = CurrentApplicationSettingContext.System_FixedAssetLockoutDateEndDate;
                        break;
                    case 102:
                        _endDate = CurrentApplicationSettingContext.System_FinancialsLockoutDateEndDate;
                        break;
                    case 244:
                        _endDate = CurrentApplicationSettingContext.System_ProductsLockoutDateEndDate;
                        break;
                    case 245:
                        _endDate = CurrentApplicationSettingContext.System_CustomersLockoutDateEndDate;
                        break;
                }

                // Stored years before 1901 show as DateTime.Now, including the current time. As
                // with StartDate, nothing is saved by this fallback.
                if (_endDate.Year < 1901)
                    _endDate = DateTime.Now;

                return _endDate;
            }
            set
            {
                switch (SelectedCategory.LookupID)
                {
                    case 100:
                        // The value is saved exactly as given, time included.
                        CurrentApplicationSettingContext.System_MasterLockoutDateEndDate = value;
                        break;
                    case 101:
                        CurrentApplicationSettingContext.System_FixedAssetLockoutDateEndDate = value;
                        break;
                    case 102:
                        CurrentApplicationSettingContext.System_FinancialsLockoutDateEndDate = value;
                        break;
                    case 244:
                        CurrentApplicationSettingContext.System_ProductsLockoutDateEndDate = value;
                        break;
                    case 245:
                        CurrentApplicationSettingContext.System_CustomersLockoutDateEndDate = value;
                        break;
                }

                NotifyPropertyChanged(_endDateEventArgs);
            }
        }

        /// <summary>
        /// Holds the last parsed or assigned type. The setter uses it as the source for the name it
        /// writes.
        /// </summary>
        private LockoutDateType _currentLockoutDateType;
        public static readonly global::System.ComponentModel.PropertyChangedEventArgs _currentLockoutDateTypeEventArgs = ObservableHelper.CreateArgs<SystemLockoutDatesViewModel>(x => x.CurrentLockoutDateType);
        /// <summary>
        /// Per-category lockout type. It is stored in the settings as the enum member's name and
        /// parsed back case-insensitively.
        /// </summary>
        public LockoutDateType CurrentLockoutDateType
        {
            get
            {
                switch (SelectedCategory.LookupID)
                {
                    case 100:
                        // The bool result is ignored. If the stored text is not a valid
                        // LockoutDateType name, TryParse sets the field to the enum's default
                        // value, so the getter returns that default.
                        Enum.TryParse(CurrentApplicationSettingContext.System_MasterLockoutDateType, true, out _currentLockoutDateType);
                        break;
                    case 101:
                        Enum.TryParse(CurrentApplicationSettingContext.System_FixedAssetLockoutDateType, true, out _currentLockoutDateType);
                        break;
                    case 102:
                        Enum.TryParse(CurrentApplicationSettingContext.System_FinancialsLockoutDateType, true, out _currentLockoutDateType);
                        break;
                    case 244:
                        Enum.TryParse(CurrentApplicationSettingContext.System_ProductsLockoutDateType, true, out _currentLockoutDateType);
                        break;
                    case 245:
                        Enum.TryParse(CurrentApplicationSettingContext.System_CustomersLockoutDateType, true, out _currentLockoutDateType);
                        break;
                }

                return _currentLockoutDateType;
            }
            set
            {
                // The field is assigned first because each case below derives the stored name from
                // it.
                _currentLockoutDateType = value;

                switch (SelectedCategory.LookupID)
                {
                    case 100:
                        // Enum.GetName stores the member name, for example the text of the chosen
                        // member. It yields null for a value that is not a defined member, and
                        // that null would be stored.
                        CurrentApplicationSettingContext.System_MasterLockoutDateType = Enum.GetName(typeof(LockoutDateType), _currentLockoutDateType);
                        break;
                    case 101:
                        CurrentApplicationSettingContext.System_FixedAssetLockoutDateType = Enum.GetName(typeof(LockoutDateType), _currentLockoutDateType);
                        break;
                    case 102:
                        CurrentApplicationSettingContext.System_FinancialsLockoutDateType = Enum.GetName(typeof(LockoutDateType), _currentLockoutDateType);
                        break;
                    case 244:
                        CurrentApplicationSettingContext.System_ProductsLockoutDateType = Enum.GetName(typeof(LockoutDateType), _currentLockoutDateType);
                        break;
                    case 245:
                        CurrentApplicationSettingContext.System_CustomersLockoutDateType = Enum.GetName(typeof(LockoutDateType), _currentLockoutDateType);
                        break;
                }
                
                // Raised unconditionally, even when the type has not changed.
                NotifyPropertyChanged(_currentLockoutDateTypeEventArgs);
            }
        }

        #endregion
    }
}
