/*
 * Edits the fixed-asset part of the shared application settings through a tabbed setup screen. The
 * constructor opens an edit on CurrentApplicationSettingContext, and each tab change lazily builds
 * that tab's child view model or data the first time it is shown. Three GL account groups (gain on
 * sale, loss on sale, asset adjustment) each use an account object, a code label and a
 * code-from-ID entry that all write the chosen account's ID string back into the settings context.
 * Save persists the context and announces the change through the Mediator before closing the
 * popup, while Cancel rolls the edit back.
 */
using System;
using System.ComponentModel;
using System.Linq;
using Cinch;
using Infusion.CommonUtilities;
using System.Collections.ObjectModel;
using MEFedMVVM.ViewModelLocator;
using Infusion.ViewModels.Helpers;
using Infusion.DataObjects;
using Infusion.DataObjects.FixedAsset;
using Infusion.DataObjects.Helpers;
using Infusion.CommonUtilities.Exceptions;
using Infusion.BFClient;
using Infusion.CommonUtilities.Helpers;
using Infusion.DataObjects.Financials;

namespace Infusion.ViewModels
{
    /// <summary>
    /// The export key lets the MEFedMVVM view model locator create this view model by name.
    /// </summary>
    [ExportViewModel("FixedAssetSetupViewModel")]
    public class FixedAssetSetupViewModel : InfEditableValidatingViewModelBase
    {
        #region Constructor

        /// <summary>
        /// Order matters here: the commands and the first tab are set up before BeginEdit, and
        /// every account setter below writes into the settings context, so they must run after
        /// BeginEdit. If any step throws, the remaining steps are skipped, the error is logged and
        /// shown, and the object is still constructed.
        /// </summary>
        public FixedAssetSetupViewModel()
        {
            try
            {
                // Causing object to not get GC'd so need to explicitly do it
                GC.Collect();

                // Each command's can-execute is a property that currently always returns true.
                SaveCommand = new SimpleCommand<object, object>(x => CanExecuteSaveCommand, x => ExecuteSaveCommand());
                CancelCommand = new SimpleCommand<object, object>(x => CanExecuteCancelCommand, x => ExecuteCancelCommand());
                EditDepreciationCommand = new SimpleCommand<object, object>(x => CanExecuteEditDepreciationCommand, x => ExecuteEditDepreciationCommand());

                base.DisplayName = "Fixed Asset Setup";
                // Selecting the first tab runs the tab setter, which creates CustomFieldsVM right
                // away, so later code such as the types-changed sink normally finds it non-null.
                FixedAssetSetupTab = FixedAssetSetupTabs.CustomField;

                // Pairs with EndEdit in Save and CancelEdit in Cancel, so every change made on
                // this screen can be committed or rolled back as a unit.
                CurrentApplicationSettingContext.BeginEdit();

                // Assigning null does not clear the account; it runs the setter's load branch,
                // which resolves the ID stored in settings. The following check therefore sees the
                // loaded account when one was found, and copies its code into the code-from-ID
                // entry, which looks the code up again and writes the ID back.
                GainOnSaleAccount = null;
                if (GainOnSaleAccount != null)
                {
                    // Synchronize the label and the control value
                    GainOnSaleAccountCodeFromID = GainOnSaleAccount.AccountCode;
                }

                // Same load-and-synchronize sequence as above, for the loss on sale account.
                LossOnSaleAccount = null;
                if (LossOnSaleAccount != null)
                {
                    // Synchronize the label and the control value
                    LossOnSaleAccountCodeFromID = LossOnSaleAccount.AccountCode;
                }

                // Same load-and-synchronize sequence, for the asset adjustment account.
                AdjustAssetAccount = null;
                if (AdjustAssetAccount != null)
                {
                    // Synchronize the label and the control value
                    AdjustAssetAccountCodeFromID = AdjustAssetAccount.AccountCode;
                }
            }
            catch (Exception exc)
            {
                // The exception is passed to the helper check and then logged under the Exit
                // category before its message is shown.
                ExceptionHelper.CheckExceptionType(exc, typeof(GlobalException));
                CurrentClientHelper.ClientAudit.LogException(exc, EventCategory.Exit);

                _messageBoxService.ShowError(exc.Message);
            }
        }

        #endregion

        #region Properties
        /// <summary>
        /// Identifies this screen as belonging to the fixed asset module for the base view model.
        /// </summary>
        public override Infusion.CommonUtilities.InfusionModules CurrentModule
        {
            get { return InfusionModules.FixedAsset; }
        }

        SetupCustomFieldsViewModel _customFieldsVM;
        /// <summary>
        /// The event args are built once per type and reused for every notification of this
        /// property.
        /// </summary>
        public static readonly PropertyChangedEventArgs _customFieldsVMEventArgs = ObservableHelper.CreateArgs<FixedAssetSetupViewModel>(x => x.CustomFieldsVM);
        public SetupCustomFieldsViewModel CustomFieldsVM
        {
            get { return _customFieldsVM; }
            set
            {
                if (_customFieldsVM == value)
                    return;
                _customFieldsVM = value;
                NotifyPropertyChanged(_customFieldsVMEventArgs);
            }
        }

        /// <summary>
        /// Stays null until the Depreciation tab is first selected, when the tab setter loads it
        /// from the fixed asset client.
        /// </summary>
        ObservableCollection<DOLookupExternal> _depreciationSource;
        public static readonly PropertyChangedEventArgs _depreciationSourceEventArgs = ObservableHelper.CreateArgs<FixedAssetSetupViewModel>(x => x.DepreciationSource);
        public ObservableCollection<DOLookupExternal> DepreciationSource
        {
            get { return _depreciationSource; }
            set
            {
                if (_depreciationSource == value)
                    return;
                _depreciationSource = value;
                NotifyPropertyChanged(_depreciationSourceEventArgs);
            }
        }

        FinancialYearViewModel _financialYearVM;
        public static readonly PropertyChangedEventArgs _financialYearVMEventArgs = ObservableHelper.CreateArgs<FixedAssetSetupViewModel>(x => x.FinancialYearVM);
        public FinancialYearViewModel FinancialYearVM
        {
            get { return _financialYearVM; }
            set
            {
                if (_financialYearVM == value)
                    return;
                _financialYearVM = value;
                // Hands the child the same settings context, so financial year edits are committed
                // or rolled back together with this screen's Save or Cancel.
                _financialYearVM.ApplicationSettingContext = CurrentApplicationSettingContext;
                NotifyPropertyChanged(_financialYearVMEventArgs);
            }
        }

        StandardNoteViewModel _standardNotesVM;
        public static readonly PropertyChangedEventArgs _standardNotesVMEventArgs = ObservableHelper.CreateArgs<FixedAssetSetupViewModel>(x => x.StandardNotesVM);
        /// <summary>
        /// Created on the first visit to the StandardNotes tab and set to view-only with insert
        /// hidden.
        /// </summary>
        public StandardNoteViewModel StandardNotesVM
        {
            get { return _standardNotesVM; }
            set
            {
                if (_standardNotesVM == value)
                    return;

                _standardNotesVM = value;
                NotifyPropertyChanged(_standardNotesVMEventArgs);
            }
        }

        DOLookupExternal _selectedDepreciation;
        public static readonly PropertyChangedEventArgs _selectedDepreciationEventArgs = ObservableHelper.CreateArgs<FixedAssetSetupViewModel>(x => x.SelectedDepreciation);
        /// <summary>
        /// The depreciation entry sent with the edit depreciation message; it may still be null if
        /// nothing is selected.
        /// </summary>
        public DOLookupExternal SelectedDepreciation
        {
            get { return _selectedDepreciation; }
            set
            {
                if (_selectedDepreciation == value)
                    return;

                _selectedDepreciation = value;
                NotifyPropertyChanged(_selectedDepreciationEventArgs);
            }
        }

        ManageLookupExternalViewModel _departmentLookupExtVM;
        public static readonly PropertyChangedEventArgs _departmentLookupExtVMEventArgs = ObservableHelper.CreateArgs<StaffSetupViewModel>(x => x.DepartmentLookupExtVM);
        /// <summary>
        /// Created on the first visit to the Departments tab; its ChangesMade flag decides whether
        /// Save announces a departments change.
        /// </summary>
        public ManageLookupExternalViewModel DepartmentLookupExtVM
        {
            get { return _departmentLookupExtVM; }
            set
            {
                if (_departmentLookupExtVM == value)
                    return;

                _departmentLookupExtVM = value;
                NotifyPropertyChanged(_departmentLookupExtVMEventArgs);
            }
        }

        int _currentTabIndex;
        public static readonly PropertyChangedEventArgs _currentTabIndexEventArgs = ObservableHelper.CreateArgs<FixedAssetSetupViewModel>(x => x.CurrentTabIndex);
        /// <summary>
        /// The getter derives the index from FixedAssetSetupTab, not from _currentTabIndex, so both
        /// always report the same tab.
        /// </summary>
        public int CurrentTabIndex
        {
            get { return Convert.ToInt32(FixedAssetSetupTab); }
            set
            {
                // The comparison uses the backing field, which starts at 0; setting index 0 before
                // any other index returns here, since the constructor already selected tab 0
                // (CustomField).
                if (_currentTabIndex == value)
                    return;

                _currentTabIndex = value;
                // The cast relies on the enum numbers matching tab positions: index 2 becomes
                // Depreciation and runs its lazy load in the setter.
                FixedAssetSetupTab = (FixedAssetSetupTabs)_currentTabIndex;

                NotifyPropertyChanged(_currentTabIndexEventArgs);
            }
        }

        FixedAssetSetupTabs _fixedAssetSetupTab;
        public static readonly PropertyChangedEventArgs _finSettingTabEventArgs = ObservableHelper.CreateArgs<FixedAssetSetupViewModel>(x => x.FixedAssetSetupTab);
        /// <summary>
        /// The setter has no equality check, so assigning the same tab still runs the switch, where
        /// the null tests stop repeated loading, and still raises the notification. Setting this
        /// property directly does not raise a CurrentTabIndex notification.
        /// </summary>
        public FixedAssetSetupTabs FixedAssetSetupTab
        {
            get
            {
                return _fixedAssetSetupTab;
            }
            set
            {
                _fixedAssetSetupTab = value;
                switch (_fixedAssetSetupTab)
                {
                    case FixedAssetSetupTabs.CustomField:
                        // Each case builds its data only once; later visits keep the existing
                        // instance and any unsaved edits in it.
                        if (_customFieldsVM == null)
                            CustomFieldsVM = new SetupCustomFieldsViewModel(InfusionEntity.FixedAsset);
                        break;

                    case FixedAssetSetupTabs.Depreciation:
                        // The loaded list is wrapped in the project's ObservableCollectionWrapper
                        // so the depreciation grid can bind to it.
                        if (_depreciationSource == null)
                            DepreciationSource = new ObservableCollectionWrapper<DOLookupExternal>(CurrentClientHelper.ClientFixedAsset.GetDepreciations());
                        break;

                    case FixedAssetSetupTabs.Other:
                        if (_financialYearVM == null)
                            FinancialYearVM = new FinancialYearViewModel();
                        break;

                    case FixedAssetSetupTabs.StandardNotes:
                        if (_standardNotesVM == null)
                        {
                            // The view mode and insert flag are set only at creation, so later
                            // changes made to this instance are not reset on a revisit.
                            StandardNotesVM = new StandardNoteViewModel(InfusionEntity.FixedAsset);
                            StandardNotesVM.CurrentViewMode = ViewMode.ViewOnlyMode;
                            StandardNotesVM.HideInsert = true;
                        }
                        break;

                    case FixedAssetSetupTabs.Departments:
                        if (_departmentLookupExtVM == null)
                        {
                            DepartmentLookupExtVM = new ManageLookupExternalViewModel();
                            // Loads the cached department lookups; the collection type is also set
                            // so the child edits the Dept lookup set.
                            DepartmentLookupExtVM.Lookups = new ObservableCollectionWrapper<DOLookupExternal>(CurrentClientHelper.ClientLookup.GetLookupExternalsCached(LookupExternal.Dept, false));
                            DepartmentLookupExtVM.DisplayName = "Cost Centres / Departments";
                            DepartmentLookupExtVM.ColumnHeader = "Cost Centre / Department";
                            DepartmentLookupExtVM.LookupCollectionType = LookupExternal.Dept;
                        }
                        break;

                    // Any number outside the enum, for example an index of 9 cast to the enum,
                    // throws here, before the notification is raised.
                    default:
                        throw new NotImplementedException("FixedAssetSetupTab Not implemented");

                    // These tabs need no setup from this view model, so selecting them only raises
                    // the notification.
                    case FixedAssetSetupTabs.GLCodes:
                    case FixedAssetSetupTabs.AssetTypes:
                    case FixedAssetSetupTabs.AssetLocations:
                    case FixedAssetSetupTabs.AssetLocationTypes:

                        break;
                }

                NotifyPropertyChanged(_finSettingTabEventArgs);
            }
        }        

        /// <summary>
        /// For the account setters below, a non-null value is a user choice, and null means load
        /// the account from the ID stored in settings.
        /// </summary>
        DOFinAccountGL _adjustAssetAccount;
        public static readonly PropertyChangedEventArgs _adjustAssetAccountEventArgs = ObservableHelper.CreateArgs<FixedAssetSetupViewModel>(x => x.AdjustAssetAccount);
        public DOFinAccountGL AdjustAssetAccount
        {
            get { return _adjustAssetAccount; }
            set
            {
                // Returns early only for the same non-null account; null always falls through, so
                // null can be assigned repeatedly to reload from settings.
                if (_adjustAssetAccount != null && _adjustAssetAccount == value)
                {
                    return;
                }

                if (value != null)
                {
                    _adjustAssetAccount = value;
                    AdjustAssetAccountCode = _adjustAssetAccount.AccountCode;
                    // The settings context stores the account's ID as a string, which is what
                    // GetFinAccountGLFromID parses back.
                    CurrentApplicationSettingContext.FixedAsset_AssetAdjustGLID = _adjustAssetAccount.AccountID.ToString();
                }

                // Must be a load change use the DO and synchronize the has label
                if (value == null)
                {
                    // The stored string is first treated as a numeric ID, for example "42" calls
                    // GetGLAccount(42). If that finds nothing, it is retried as an account code,
                    // for example "1200-00" fails TryParse and goes to
                    // GetGLAccountByCode("1200-00").
                    DOFinAccountGL finAccount = null;

                    // Check if the Account ID is valid
                    finAccount = GetFinAccountGLFromID(CurrentApplicationSettingContext.FixedAsset_AssetAdjustGLID);

                    // Old account instead of old account ID
                    if (finAccount == null)
                    {
                        // Try finding the account code
                        finAccount = CurrentClientHelper.ClientFinancial.GetGLAccountByCode(CurrentApplicationSettingContext.FixedAsset_AssetAdjustGLID);
                    }

                    // Found an account so set it up
                    if (finAccount != null)
                    {
                        // When the stored value was a code, the settings are rewritten with the
                        // found account's numeric ID, so later loads take the ID path. If no
                        // account is found, the field and the settings are left as they were.
                        _adjustAssetAccount = finAccount;
                        AdjustAssetAccountCode = _adjustAssetAccount.AccountCode;
                        CurrentApplicationSettingContext.FixedAsset_AssetAdjustGLID = _adjustAssetAccount.AccountID.ToString();
                    }
                }

                // Raised on every path that gets past the early return, including a failed load.
                NotifyPropertyChanged(_adjustAssetAccountEventArgs);
            }
        }

        string _adjustAssetAccountCode;
        public static readonly PropertyChangedEventArgs _adjustAssetAccountCodeEventArgs = ObservableHelper.CreateArgs<FixedAssetSetupViewModel>(x => x.AdjustAssetAccountCode);
        /// <summary>
        /// Bound to the account label; it changes when an account is selected or loaded through the
        /// setter above.
        /// </summary>
        public string AdjustAssetAccountCode
        {
            // Used to synchronize the label (from the collection selection)
            get { return _adjustAssetAccountCode; }
            set
            {
                // Plain string equality, so changing only whitespace or letter case still counts
                // as a change.
                if (_adjustAssetAccountCode == value)
                {
                    return;
                }

                _adjustAssetAccountCode = value;

                // Nulling out the value so that a label based interaction does not null out the AccountID
                if (string.IsNullOrWhiteSpace(_adjustAssetAccountCode))
                {
                    // A blank code does not clear the account; it triggers a reload from the
                    // stored ID, so the setting survives the label being emptied.
                    AdjustAssetAccount = null;
                }

                NotifyPropertyChanged(_adjustAssetAccountCodeEventArgs);
            }
        }

        string _adjustAssetAccountCodeFromID;
        public static readonly PropertyChangedEventArgs _adjustAssetAccountCodeFromIDEventArgs = ObservableHelper.CreateArgs<FixedAssetSetupViewModel>(x => x.AdjustAssetAccountCodeFromID);
        /// <summary>
        /// Entry box where the user types an account code; it is resolved to an account and the
        /// account's ID is written into settings.
        /// </summary>
        public string AdjustAssetAccountCodeFromID
        {
            // Used to synchronize the label (from the collection selection)
            get { return _adjustAssetAccountCodeFromID; }
            set
            {
                if (_adjustAssetAccountCodeFromID == value)
                {
                    return;
                }

                DOFinAccountGL newAccountCodeName = null;

                // An empty string skips the lookup, so clearing the box changes neither the field
                // nor the setting.
                if (value != string.Empty)
                {
                    // Populate the description, do not need to validation the code
                    newAccountCodeName = CurrentClientHelper.ClientFinancial.GetGLAccountByCode(value);
                }
                // Only a code that resolves to an account is stored, and the account's own
                // AccountCode is stored rather than the typed text. An unknown code leaves the
                // field and the setting unchanged.
                if (newAccountCodeName != null)
                {
                    // user can enter an invalid Account ID
                    _adjustAssetAccountCodeFromID = newAccountCodeName.AccountCode;
                    CurrentApplicationSettingContext.FixedAsset_AssetAdjustGLID = newAccountCodeName.AccountID.ToString();
                }
                // Raised even when the lookup failed, so a bound control re-reads and shows the
                // last valid code.
                NotifyPropertyChanged(_adjustAssetAccountCodeFromIDEventArgs);
            }
        }

        DOFinAccountGL _gainOnSaleAccount;
        public static readonly PropertyChangedEventArgs _gainOnSaleAccountEventArgs = ObservableHelper.CreateArgs<FixedAssetSetupViewModel>(x => x.GainOnSaleAccount);
        /// <summary>
        /// Same load-or-select rules as AdjustAssetAccount, stored in FixedAsset_GainOnSaleGLID.
        /// </summary>
        public DOFinAccountGL GainOnSaleAccount
        {
            get { return _gainOnSaleAccount; }
            set
            {
                if (_gainOnSaleAccount != null && _gainOnSaleAccount == value)
                {
                    return;
                }

                if (value != null)
                {
                    _gainOnSaleAccount = value;
                    GainOnSaleAccountCode = _gainOnSaleAccount.AccountCode;
                    CurrentApplicationSettingContext.FixedAsset_GainOnSaleGLID = _gainOnSaleAccount.AccountID.ToString();
                }

                // Must be a load change use the DO and synchronize the has label
                if (value == null)
                {
                    DOFinAccountGL finAccount = null;

                    // Check if the Account ID is valid
                    finAccount = GetFinAccountGLFromID(CurrentApplicationSettingContext.FixedAsset_GainOnSaleGLID);

                    // Old account instead of old account ID
                    if (finAccount == null)
                    {
                        // Try finding the account code
                        finAccount = CurrentClientHelper.ClientFinancial.GetGLAccountByCode(CurrentApplicationSettingContext.FixedAsset_GainOnSaleGLID);
                    }

                    // Found an account so set it up
                    if (finAccount != null)
                    {
                        // The gain account found from a stored code is normalized to its numeric
                        // ID in settings.
                        _gainOnSaleAccount = finAccount;
                        GainOnSaleAccountCode = _gainOnSaleAccount.AccountCode;
                        CurrentApplicationSettingContext.FixedAsset_GainOnSaleGLID = _gainOnSaleAccount.AccountID.ToString();
                    }
                }

                NotifyPropertyChanged(_gainOnSaleAccountEventArgs);
            }
        }

        string _gainOnSaleAccountCode;
        public static readonly PropertyChangedEventArgs _gainOnSaleAccountCodeEventArgs = ObservableHelper.CreateArgs<FixedAssetSetupViewModel>(x => x.GainOnSaleAccountCode);
        /// <summary>
        /// A blank gain code reloads the account from the stored ID instead of clearing it.
        /// </summary>
        public string GainOnSaleAccountCode
        {
            // Used to synchronize the label (from the collection selection)
            get { return _gainOnSaleAccountCode; }
            set
            {
                if (_gainOnSaleAccountCode == value)
                {
                    return;
                }

                _gainOnSaleAccountCode = value;

                // Nulling out the value so that a label based interaction does not null out the AccountID
                if (string.IsNullOrWhiteSpace(_gainOnSaleAccountCode))
                {
                    GainOnSaleAccount = null;
                }

                NotifyPropertyChanged(_gainOnSaleAccountCodeEventArgs);
            }
        }

        string _gainOnSaleAccountCodeFromID;
        public static readonly PropertyChangedEventArgs _gainOnSaleAccountCodeFromIDEventArgs = ObservableHelper.CreateArgs<FixedAssetSetupViewModel>(x => x.GainOnSaleAccountCodeFromID);
        /// <summary>
        /// Same resolve-by-code rules as AdjustAssetAccountCodeFromID; an unresolved or empty code
        /// leaves the gain setting untouched.
        /// </summary>
        public string GainOnSaleAccountCodeFromID
        {
            // Used to synchronize the label (from the collection selection)
            get { return _gainOnSaleAccountCodeFromID; }
            set
            {
                if (_gainOnSaleAccountCodeFromID == value)
                {
                    return;
                }

                DOFinAccountGL newAccountCodeName = null;

                if (value != string.Empty)
                {
                    // Populate the description, do not need to validation the code
                    newAccountCodeName = CurrentClientHelper.ClientFinancial.GetGLAccountByCode(value);
                }

                if (newAccountCodeName != null)
                {
                    
                    _gainOnSaleAccountCodeFromID = newAccountCodeName.AccountCode;
                    CurrentApplicationSettingContext.FixedAsset_GainOnSaleGLID = newAccountCodeName.AccountID.ToString();
                }

                NotifyPropertyChanged(_gainOnSaleAccountCodeFromIDEventArgs);
            }
        }

        string _lossOnSaleAccountCodeFromID;
        public static readonly PropertyChangedEventArgs _lossOnSaleAccountCodeFromIDEventArgs = ObservableHelper.CreateArgs<FixedAssetSetupViewModel>(x => x.LossOnSaleAccountCodeFromID);
        /// <summary>
        /// Same resolve-by-code rules, writing FixedAsset_LossOnSaleGLID.
        /// </summary>
        public string LossOnSaleAccountCodeFromID
        {
            // Used to synchronize the label (from the collection selection)
            get { return _lossOnSaleAccountCodeFromID; }
            set
            {
                if (_lossOnSaleAccountCodeFromID == value)
                {
                    return;
                }

                DOFinAccountGL newAccountCodeName = null;

                if (value != string.Empty)
                {
                    // Populate the description, do not need to validation the code
                    newAccountCodeName = CurrentClientHelper.ClientFinancial.GetGLAccountByCode(value);
                }
                if (newAccountCodeName != null)
                {
                    // user can enter an invalid Account ID
                    _lossOnSaleAccountCodeFromID = newAccountCodeName.AccountCode;
                    CurrentApplicationSettingContext.FixedAsset_LossOnSaleGLID = newAccountCodeName.AccountID.ToString();
                }
                NotifyPropertyChanged(_lossOnSaleAccountCodeFromIDEventArgs);
            }
        }

        DOFinAccountGL _lossOnSaleAccount;
        public static readonly PropertyChangedEventArgs _lossOnSaleAccountEventArgs = ObservableHelper.CreateArgs<FixedAssetSetupViewModel>(x => x.LossOnSaleAccount);
        /// <summary>
        /// Same load-or-select rules as AdjustAssetAccount, stored in FixedAsset_LossOnSaleGLID.
        /// </summary>
        public DOFinAccountGL LossOnSaleAccount
        {
            get { return _lossOnSaleAccount; }
            set
            {
                if (_lossOnSaleAccount != null && _lossOnSaleAccount == value)
                {
                    return;
                }

                if (value != null)
                {
                    _lossOnSaleAccount = value;
                    LossOnSaleAccountCode = _lossOnSaleAccount.AccountCode;
                    CurrentApplicationSettingContext.FixedAsset_LossOnSaleGLID = _lossOnSaleAccount.AccountID.ToString();
                }

                // Must be a load change use the DO and synchronize the has label
                if (value == null)
                {
                    DOFinAccountGL finAccount = null;

                    // Check if the Account ID is valid
                    finAccount = GetFinAccountGLFromID(CurrentApplicationSettingContext.FixedAsset_LossOnSaleGLID);

                    // Old account instead of old account ID
                    if (finAccount == null)
                    {
                        // Try finding the account code
                        finAccount = CurrentClientHelper.ClientFinancial.GetGLAccountByCode(CurrentApplicationSettingContext.FixedAsset_LossOnSaleGLID);
                    }

                    // Found an account so set it up
                    if (finAccount != null)
                    {
                        // The loss account found from a stored code is normalized to its numeric
                        // ID in settings.
                        _lossOnSaleAccount = finAccount;
                        LossOnSaleAccountCode = _lossOnSaleAccount.AccountCode;
                        CurrentApplicationSettingContext.FixedAsset_LossOnSaleGLID = _lossOnSaleAccount.AccountID.ToString();
                    }
                }

                NotifyPropertyChanged(_lossOnSaleAccountEventArgs);
            }
        }

        string _lossOnSaleAccountCode;
        public static readonly PropertyChangedEventArgs _lossOnSaleAccountCodeEventArgs = ObservableHelper.CreateArgs<FixedAssetSetupViewModel>(x => x.LossOnSaleAccountCode);
        /// <summary>
        /// A blank loss code reloads the account from the stored ID instead of clearing it.
        /// </summary>
        public string LossOnSaleAccountCode
        {
            // Used to synchronize the label (from the collection selection)
            get { return _lossOnSaleAccountCode; }
            set
            {
                if (_lossOnSaleAccountCode == value)
                {
                    return;
                }

                _lossOnSaleAccountCode = value;

                // Nulling out the value so that a label based interaction does not null out the AccountID
                if (string.IsNullOrWhiteSpace(_lossOnSaleAccountCode))
                {
                    LossOnSaleAccount = null;
                }

                NotifyPropertyChanged(_lossOnSaleAccountCodeEventArgs);
            }
        }

        ObservableCollection<DOLookupInternal> _reversalTypes;
        public static readonly PropertyChangedEventArgs _reversalTypesEventArgs = ObservableHelper.CreateArgs<FixedAssetSetupViewModel>(x => x.ReversalTypes);
        public ObservableCollection<DOLookupInternal> ReversalTypes
        {
            get
            {
                // Filled from the cached internal lookup on the first read; this lazy fill raises
                // no change notification.
                if (_reversalTypes == null)
                {
                    _reversalTypes = new ObservableCollection<DOLookupInternal>(
                        CurrentClientHelper.ClientLookup.GetLookupInternalsCached(LookupInternal.FinReversalType));
                }
                return _reversalTypes;
            }
            set
            {
                if (_reversalTypes == value)
                    return;

                _reversalTypes = value;
                NotifyPropertyChanged(_reversalTypesEventArgs);
            }
        }
        #endregion

        #region Helpers

        /// <summary>
        /// Returns the GL account for a numeric ID string, or null without calling the service when
        /// the string is null, blank or not a valid Int32. For example, "99999999999" overflows
        /// TryParse and gives null.
        /// </summary>
        private DOFinAccountGL GetFinAccountGLFromID(string accountStringID)
        {
            DOFinAccountGL finAccountGL = null;

            if (!string.IsNullOrWhiteSpace(accountStringID))
            {
                // C# 99% of the time this will succeed versus a try catch for the rare case when it fails
                int outValue;
                // A string such as " 17 " or "-5" still parses, so it is looked up; whether the
                // service returns an account for it depends on the data.
                if (Int32.TryParse(accountStringID, out outValue))
                {
                    finAccountGL = CurrentClientHelper.ClientFinancial.GetGLAccount(outValue);
                }
            }

            return finAccountGL; 
        }

        #endregion

        /// <summary>
        /// The numbers are the tab indexes used by CurrentTabIndex, so reordering or renumbering
        /// these members changes which tab loads which data.
        /// </summary>
        public enum FixedAssetSetupTabs
        {
            CustomField = 0,
            GLCodes = 1,
            Depreciation = 2,
            Other = 3,
            AssetTypes = 4,
            AssetLocations = 5,
            AssetLocationTypes = 6,
            StandardNotes = 7,
            Departments = 8
        }
        #region Commands

        public SimpleCommand<object, object> SaveCommand { get; private set; }
        private bool CanExecuteSaveCommand
        {
            get
            {
                return true;
            }
        }
        /// <summary>
        /// PerformSave runs before EndEdit, so a save failure skips both EndEdit and closing the
        /// popup, and the edit stays open for another try.
        /// </summary>
        private void ExecuteSaveCommand()
        {
            try
            {
                using (new WaitCursor())
                {
                    PerformSave();
                    CurrentApplicationSettingContext.EndEdit();
                }

                // Closes the popup only after a successful save and commit.
                CloseActivePopUpCommand.Execute(true);
            }
            catch (Exception exc)
            {
                ExceptionHelper.CheckExceptionType(exc, typeof(GlobalException));
                CurrentClientHelper.ClientAudit.LogException(exc, EventCategory.Exit);

                _messageBoxService.ShowError(exc.Message);
            }
        }

        public SimpleCommand<object, object> CancelCommand { get; private set; }
        private bool CanExecuteCancelCommand
        {
            get
            {
                return true;
            }
        }
        /// <summary>
        /// Rolls back every edit made since the constructor's BeginEdit, including account IDs
        /// written by the setters. It does not close the popup.
        /// </summary>
        private void ExecuteCancelCommand()
        {
            try
            {
                using (new WaitCursor())
                {
                    CurrentApplicationSettingContext.CancelEdit();
                }
            }
            catch (Exception exc)
            {
                ExceptionHelper.CheckExceptionType(exc, typeof(GlobalException));
                CurrentClientHelper.ClientAudit.LogException(exc, EventCategory.Exit);

                _messageBoxService.ShowError(exc.Message);
            }
        }

        public SimpleCommand<Object, Object> EditDepreciationCommand { get; private set; }
        private bool CanExecuteEditDepreciationCommand
        {
            get
            {
                return true;
            }
        }
        private void ExecuteEditDepreciationCommand()
        {
            try
            {
                // Listeners for this message receive SelectedDepreciation as it stands, which may
                // be null.
                Mediator.Instance.NotifyColleagues("FixedAsset.EditDepreciationMessage", SelectedDepreciation);
            }
            catch (Exception exc)
            {
                ExceptionHelper.CheckExceptionType(exc, typeof(GlobalException));
                CurrentClientHelper.ClientAudit.LogException(exc, EventCategory.Exit);
                _messageBoxService.ShowError(exc.Message);

            }
        }
        #endregion

        #region Helpers

        private void PerformSave()
        {
            // Departments are announced only when the child exists (the tab was visited), reports
            // changes and has a lookup list. The message is sent asynchronously, ahead of the
            // settings save.
            if (_departmentLookupExtVM != null && _departmentLookupExtVM.ChangesMade && _departmentLookupExtVM.Lookups != null)
            {
                Mediator.Instance.NotifyColleaguesAsync("Staff.DepartmentsChangedMessage", true);
            }

            // The settings are saved before the app settings message is sent, so listeners that
            // reload settings after the message read the saved values.
            CurrentClientHelper.ClientSecurity.SaveApplicationSettings(CurrentApplicationSettingContext);
            Mediator.Instance.NotifyColleagues("Admin.AppSettingsChangedMessage", true);
        }

        /// <summary>
        /// Refreshes the custom fields' asset type list from the server whenever types change
        /// elsewhere. The received type is not used, and nothing happens if CustomFieldsVM was
        /// never created.
        /// </summary>
        [MediatorMessageSink("FixedAsset.TypesChangedMessage")]
        private void FixedAssetTypesChangedMessageSink(DOFixedAssetType type)
        {
            if (CustomFieldsVM != null)
                CustomFieldsVM.AssetTypes = new ObservableCollectionWrapper<DOFixedAssetType>(CurrentClientHelper.ClientFixedAsset.GetFixedAssetTypes(false));
        }

        #endregion
    }
}
