/*
 * Edits the signed-in user's preferences across several tabs. Most properties read and write
 * straight through to the session's shared `UserPreferenceContext` and raise change notifications,
 * so the view binds to this class and not to the context. The constructor opens an edit on both
 * the context and this view model. Save commits both, and Cancel rolls both back, so every change
 * made while the screen is open is either kept together or dropped together. Lookup lists load
 * lazily on first read. Hardware acceleration is held in the local machine registry, and the
 * default bank account is held as a position in the bank account list.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.ComponentModel.Composition;
using System.Linq;
using Infusion.CommonUtilities;
using Infusion.DataObjects;
using Infusion.DataObjects.Helpers;
using MEFedMVVM.ViewModelLocator;
using Cinch;
using Infusion.BFClient;
using Infusion.DataObjects.Transient;
using Infusion.CommonUtilities.Exceptions;
using Infusion.CommonUtilities.Helpers;
using Infusion.DataObjects.Financials;
using System.Collections.ObjectModel;


namespace Infusion.ViewModels
{
    /// <summary>
    /// Exported under a string name so the view model locator can find and build this class by that
    /// name.
    /// </summary>
    [ExportViewModel("UserPreferencesSetupViewModel")]
    public class UserPreferencesSetupViewModel : InfEditableValidatingViewModelBase
    {


        /// <summary>
        /// `CurrentTabIndex` casts plain integers to this enum, so each value doubles as a tab
        /// position; for example, index 2 selects `FixedAssets`.
        /// </summary>
        public enum UserPreferenceTabs
        {
            General = 0,
            Colors = 1,
            FixedAssets = 2,
            Staff = 3,
            Products = 4,
        }

        /// <summary>
        /// The shared context starts its edit before this view model starts its own, so both are
        /// snapshotted before any bound property can change them.
        /// </summary>
        public UserPreferencesSetupViewModel()
            : base()
        {
            this.DisplayName = "User Preferences";
            IsFloat = true;
            // Each of the three commands always reports it can run, so buttons bound to them are
            // never disabled.
            this.SaveCommand = new SimpleCommand<object, object>(
                x => CanExecuteSaveCommand, x => ExecuteSaveCommand());
            this.CancelCommand = new SimpleCommand<object, object>(
                x => CanExecuteCancelCommand, x => ExecuteCancelCommand());
            this.ResetDefaultColoursCommand = new SimpleCommand<object, object>(
                x => CanExecuteResetDefaultColoursCommand, x => ExecuteResetDefaultColoursCommand());
            UserPreferenceContext.BeginEdit();
            BeginEdit();
        }



        private bool CanExecuteSaveCommand { get { return true; } }
        public SimpleCommand<object, object> SaveCommand { get; private set; }
        /// <summary>
        /// Closes the popup with a true result before committing the context and then this view
        /// model. If either commit throws, the exception goes to `CheckExceptionType`, is logged
        /// and is shown to the user, and nothing here rolls back or reopens the edit.
        /// </summary>
        private void ExecuteSaveCommand()
        {
            try
            {
                CloseActivePopUpCommand.Execute(true);
                UserPreferenceContext.EndEdit();
                EndEdit();

            }
            catch (Exception ex)
            {
                ExceptionHelper.CheckExceptionType(ex, typeof(GlobalException));
                CurrentClientHelper.ClientAudit.LogException(ex);
                _messageBoxService.ShowError(ex.Message);

            }
        }

        private bool CanExecuteCancelCommand { get { return true; } }
        public SimpleCommand<object, object> CancelCommand { get; private set; }
        /// <summary>
        /// Undoes the changes in the reverse order of Save: it rolls back the context and this view
        /// model first, then closes the popup with a false result, so the view closes over restored
        /// values.
        /// </summary>
        private void ExecuteCancelCommand()
        {
            UserPreferenceContext.CancelEdit();
            CancelEdit();
            CloseActivePopUpCommand.Execute(false);
        }




        private bool CanExecuteResetDefaultColoursCommand { get { return true; } }
        public SimpleCommand<object, object> ResetDefaultColoursCommand { get; private set; }
        /// <summary>
        /// Copies the stored default for each of the five module colour constants into the context
        /// being edited. Constants not matched by the switch are skipped. Because these writes land
        /// in the context opened in the constructor, Cancel can still discard them, and Save
        /// commits them.
        /// </summary>
        private void ExecuteResetDefaultColoursCommand()
        {
            try
            {
                // Any exception thrown while iterating or assigning stops the loop partway.
                // Colours already copied stay changed, and the error is shown and logged.
                foreach (DOUserPreference preference in UserPreferenceContext.DefaultPreferences)
                {
                    switch (preference.Constant)
                    {
                        case "Cashbook.ModuleColour":
                            UserPreferenceContext.Cashbook_ModuleColour = preference.Value;
                            break;
                        case "Financials.ModuleColour":
                            UserPreferenceContext.Financials_ModuleColour = preference.Value;
                            break;
                        case "FixedAsset.ModuleColour":
                            UserPreferenceContext.FixedAsset_ModuleColour = preference.Value;
                            break;
                        case "Products.ModuleColour":
                            UserPreferenceContext.Products_ModuleColour = preference.Value;
                            break;
                        case "Staff.ModuleColour":
                            UserPreferenceContext.Staff_ModuleColour = preference.Value;
                            break;

                        default:
                            break;
                    }
                }
            }
            catch (Exception ex)
            {
                ExceptionHelper.CheckExceptionType(ex, typeof(GlobalException));
                _messageBoxService.ShowError(ex.Message);
                CurrentClientHelper.ClientAudit.LogException(ex);
            }


        }




        #region Properties


        /// <summary>
        /// Holds no copy of its own: every read and write goes through the current session.
        /// Assigning this property replaces the context for the whole session, not just for this
        /// screen.
        /// </summary>
        public DOUserPreferenceContext UserPreferenceContext { get { return CurrentUserSession.UserPreferenceContext; } set { CurrentUserSession.UserPreferenceContext = value; } }



        /// <summary>
        /// The getter derives its value from `UserPreferenceTab`, but the setter compares against
        /// `_currentTabIndex`. Setting 3 stores 3, selects `Staff`, and reads back 3. If
        /// `UserPreferenceTab` is assigned directly, the getter follows it, while the backing field
        /// keeps the last index set here.
        /// </summary>
        public int CurrentTabIndex
        {
            get
            {
                return Convert.ToInt32(UserPreferenceTab);
            }
            set
            {
                if (_currentTabIndex == value) return;
                _currentTabIndex = value;
                UserPreferenceTab = (UserPreferenceTabs)_currentTabIndex;

                NotifyPropertyChanged(_currentTabIndexEventArgs);
            }
        }
        public static readonly PropertyChangedEventArgs _currentTabIndexEventArgs = ObservableHelper.CreateArgs<UserPreferencesSetupViewModel>(x => x.CurrentTabIndex);
        private int _currentTabIndex;


        /// <summary>
        /// Raises a notification on every assignment, even when the value does not change.
        /// </summary>
        public UserPreferenceTabs UserPreferenceTab
        {
            get { return _userPreferenceTab; }
            set
            {
                _userPreferenceTab = value;
                NotifyPropertyChanged(_userPreferenceTabEventArgs);

            }
        }
        public static readonly PropertyChangedEventArgs _userPreferenceTabEventArgs = ObservableHelper.CreateArgs<UserPreferencesSetupViewModel>(x => x.UserPreferenceTab);
        private UserPreferenceTabs _userPreferenceTab;



        #region Staff Tab

        /// <summary>
        /// Writes straight into the context and skips unchanged values. The edit opened in the
        /// constructor therefore covers this setting.
        /// </summary>
        public StaffDisplayType Staff_TabDisplayType
        {
            get { return UserPreferenceContext.Staff_TabHeaderDisplayType; }
            set
            {
                if (UserPreferenceContext.Staff_TabHeaderDisplayType == value) return;
                UserPreferenceContext.Staff_TabHeaderDisplayType = value;
                NotifyPropertyChanged(_staff_TabDisplayTypeEventArgs);
            }
        }

        public static readonly PropertyChangedEventArgs _staff_TabDisplayTypeEventArgs =
            ObservableHelper.CreateArgs<UserPreferencesSetupViewModel>(x => x.Staff_TabDisplayType);

        /// <summary>
        /// Filled from the client's cached lookup on first read. Assigning null makes the next read
        /// fetch the list again. The Fixed Asset, Financials and Product lists below behave the
        /// same way.
        /// </summary>
        public List<DOLookupInternal> StaffDisplayTypes
        {
            get
            {
                if (_staffDisplayTypes == null)
                {
                    _staffDisplayTypes = CurrentClientHelper.ClientLookup.GetLookupInternalsCached(LookupInternal.StaffDisplayTypes);
                }
                return _staffDisplayTypes;
            }
            set
            {
                if (_staffDisplayTypes == value) return;
                _staffDisplayTypes = value;
                NotifyPropertyChanged(_staffDisplayTypesEventArgs);
            }
        }
        private List<DOLookupInternal> _staffDisplayTypes;
        public static readonly PropertyChangedEventArgs _staffDisplayTypesEventArgs = ObservableHelper.CreateArgs<UserPreferencesSetupViewModel>(x => x.StaffDisplayTypes);

        #endregion

        #region FixedAsset Tab
        /// <summary>
        /// Same write-through pattern as the Staff setting, applied to the fixed asset header
        /// display type.
        /// </summary>
        public FixedAssetDisplayType FixedAsset_TabDisplayType
        {
            get { return UserPreferenceContext.FixedAsset_TabHeaderDisplayType; }
            set
            {
                if (UserPreferenceContext.FixedAsset_TabHeaderDisplayType == value) return;
                UserPreferenceContext.FixedAsset_TabHeaderDisplayType = value;
                NotifyPropertyChanged(_fixedAsset_TabDisplayTypeEventArgs);
            }
        }

        public static readonly PropertyChangedEventArgs _fixedAsset_TabDisplayTypeEventArgs =
            ObservableHelper.CreateArgs<UserPreferencesSetupViewModel>(x => x.FixedAsset_TabDisplayType);

        public List<DOLookupInternal> FixedAssetDisplayTypes
        {
            get
            {
                if (_fixedAssetDisplayTypes == null)
                {
                    _fixedAssetDisplayTypes = CurrentClientHelper.ClientLookup.GetLookupInternalsCached(LookupInternal.FixedAssetDisplayTypes);
                }
                return _fixedAssetDisplayTypes;
            }
            set
            {
                if (_fixedAssetDisplayTypes == value) return;
                _fixedAssetDisplayTypes = value;
                NotifyPropertyChanged(_fixedAssetDisplayTypesEventArgs);
            }
        }
        private List<DOLookupInternal> _fixedAssetDisplayTypes;
        public static readonly PropertyChangedEventArgs _fixedAssetDisplayTypesEventArgs =
            ObservableHelper.CreateArgs<UserPreferencesSetupViewModel>(x => x.FixedAssetDisplayTypes);

        #endregion

        #region Financials Tab

        public List<DOLookupInternal> FinancialsDisplayTypes
        {
            get
            {
                if (_financialsDisplayTypes == null)
                {
                    _financialsDisplayTypes = CurrentClientHelper.ClientLookup.GetLookupInternalsCached(LookupInternal.FinancialsDisplayTypes);
                }
                return _financialsDisplayTypes;
            }
            set
            {
                if (_financialsDisplayTypes == value) return;
                _financialsDisplayTypes = value;
                NotifyPropertyChanged(_financialsDisplayTypesEventArgs);
            }
        }
        private List<DOLookupInternal> _financialsDisplayTypes;
        public static readonly PropertyChangedEventArgs _financialsDisplayTypesEventArgs =
            ObservableHelper.CreateArgs<UserPreferencesSetupViewModel>(x => x.FinancialsDisplayTypes);


        /// <summary>
        /// Same write-through pattern, applied to the financials header display type.
        /// </summary>
        public FinancialDisplayType Financials_TabDisplayType
        {
            get { return UserPreferenceContext.Financials_TabHeaderDisplayType; }
            set
            {
                if (UserPreferenceContext.Financials_TabHeaderDisplayType == value) return;
                UserPreferenceContext.Financials_TabHeaderDisplayType = value;
                NotifyPropertyChanged(_financials_TabDisplayTypeEventArgs);
            }
        }

        public static readonly PropertyChangedEventArgs _financials_TabDisplayTypeEventArgs =
            ObservableHelper.CreateArgs<UserPreferencesSetupViewModel>(x => x.Financials_TabDisplayType);


        /// <summary>
        /// Read from the local machine registry on every get, outside the preference context. Save
        /// and Cancel therefore do not affect it, and the setter writes to the registry at once.
        /// When no value is stored, the default depends on the operating system's major version
        /// number.
        /// </summary>
        public bool UseHardwareAcceleration
        {
            get
            {
                object key = RegistryHelper.ReadRegistryKeyValue(Microsoft.Win32.Registry.LocalMachine, @"Software\Infusion", "UseHardwareAcceleration");
                if (key == null)
                {
                    // For example, a major version of 6 defaults to true, while 5 or lower
                    // defaults to false.
                    if (Environment.OSVersion.Version.Major > 5)
                    {
                        key = true;
                    }
                    else
                    {
                        key = false;
                    }
                }
                // The backing field only records the last value read or written, so the setter can
                // skip a write that matches it.
                _useHardwareAcceleration = Convert.ToBoolean(key);
                return _useHardwareAcceleration;
            }
            set
            {
                if (_useHardwareAcceleration == value) return;
                _useHardwareAcceleration = value;
                RegistryHelper.SaveRegistryKeyValue(Microsoft.Win32.Registry.LocalMachine, @"Software\Infusion", "UseHardwareAcceleration", _useHardwareAcceleration);
                NotifyPropertyChanged(_useHardwareAccelerationEventArgs);
            }
        }
        private bool _useHardwareAcceleration;
        public static readonly PropertyChangedEventArgs _useHardwareAccelerationEventArgs =
            ObservableHelper.CreateArgs<UserPreferencesSetupViewModel>(x => x.UseHardwareAcceleration);

        #endregion

        #region Product Tab

        /// <summary>
        /// Same write-through pattern, applied to the product header display type.
        /// </summary>
        public ProductDisplayType Product_TabDisplayType
        {
            get { return UserPreferenceContext.Products_TabHeaderDisplayType; }
            set
            {
                if (UserPreferenceContext.Products_TabHeaderDisplayType == value) return;
                UserPreferenceContext.Products_TabHeaderDisplayType = value;
                NotifyPropertyChanged(_products_TabDisplayTypeEventArgs);
            }
        }

        public static readonly PropertyChangedEventArgs _products_TabDisplayTypeEventArgs =
            ObservableHelper.CreateArgs<UserPreferencesSetupViewModel>(x => x.Product_TabDisplayType);

        public List<DOLookupInternal> ProductDisplayTypes
        {
            get
            {
                if (_productDisplayTypes == null)
                {
                    _productDisplayTypes = CurrentClientHelper.ClientLookup.GetLookupInternalsCached(LookupInternal.ProductsHeaderDisplayTypes);
                }
                return _productDisplayTypes;
            }
            set
            {
                if (_productDisplayTypes == value) return;
                _productDisplayTypes = value;
                NotifyPropertyChanged(_productDisplayTypesEventArgs);
            }
        }
        private List<DOLookupInternal> _productDisplayTypes;
        public static readonly PropertyChangedEventArgs _productDisplayTypesEventArgs =
            ObservableHelper.CreateArgs<UserPreferencesSetupViewModel>(x => x.ProductDisplayTypes);

        #endregion

        #region Financial Tab

        //Bank Accounts
        public ObservableCollection<DOFinAccountGL> BankAccounts
        {
            // Loaded once from `GetAllBankAccounts` on first read. The order of this list defines
            // the positions saved as the default bank account.
            get
            {
                if (_bankAccounts == null)
                {
                    _bankAccounts = new ObservableCollection<DOFinAccountGL>(CurrentClientHelper.ClientFinancial.GetAllBankAccounts());
                }
                return _bankAccounts;
            }
            set
            {
                if (_bankAccounts == value) return;
                _bankAccounts = value;
                NotifyPropertyChanged(_bankAccountsEventArgs);
            }
        }

        public static readonly PropertyChangedEventArgs _bankAccountsEventArgs =
                ObservableHelper.CreateArgs<UserPreferencesSetupViewModel>(x => x.BankAccounts);
        private ObservableCollection<DOFinAccountGL> _bankAccounts;


        /// <summary>
        /// The default bank account is stored as a position in `BankAccounts`, not as an account,
        /// and the getter recomputes it on each read. A stored 2 with five accounts returns the
        /// third account. A stored -1 or 5 returns null. In the setter, `IndexOf` gives -1 for null
        /// or for an account not in the list, and the getter maps that back to null. If the
        /// returned account order changes, the same stored position selects a different account.
        /// </summary>
        public DOFinAccountGL SelectedBankAccount
        {
            get
            {
                int index = UserPreferenceContext.Financials_DefaultBankAccount;
                _selectedBankAccount = (index >= 0 && index < BankAccounts.Count) ? BankAccounts[index] : null;
                return _selectedBankAccount;
            }
            set
            {
                if (_selectedBankAccount == value) return;
                _selectedBankAccount = value;
                UserPreferenceContext.Financials_DefaultBankAccount = BankAccounts.IndexOf(value);

                NotifyPropertyChanged(_selectedBankAccountEventArgs);
            }
        }

        public static readonly PropertyChangedEventArgs _selectedBankAccountEventArgs =
                InfObservableHelper.CreateArgs<UserPreferencesSetupViewModel>(x => x.SelectedBankAccount);
        private DOFinAccountGL _selectedBankAccount;


        #endregion



        #endregion

    }
}
