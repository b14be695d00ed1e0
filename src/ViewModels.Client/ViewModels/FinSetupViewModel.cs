/*
 * Backs a tabbed financial setup screen: selecting a tab through FinSettingTab, or through
 * CurrentTabIndex, which maps onto it, creates that tab's child view model the first time the tab
 * is chosen. The constructor selects Currency, so the currency view model exists from the start.
 * Choosing the tax groups tab also loads the tax frequency lookup and works out the next tax
 * return due date, once per instance. SaveCommand saves whichever branch, budget type and cashbook
 * view models have been created, then the application settings and report tax name. It then
 * broadcasts a report refresh message and closes the active pop up, or shows and logs any error.
 */
#region

using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using Cinch;
using Infusion.CommonUtilities;
using Infusion.CommonUtilities.Exceptions;
using Infusion.CommonUtilities.Helpers;
using Infusion.DataObjects;
using Infusion.DataObjects.Helpers;
using MEFedMVVM.ViewModelLocator;
using Mediator = Cinch.Mediator;

#endregion

namespace Infusion.ViewModels
{
    /// <summary>
    /// Registers this view model with the MEFedMVVM locator under the name "FinSetupViewModel".
    /// </summary>
    [ExportViewModel("FinSetupViewModel", true)]
    public class FinSetupViewModel : InfEditableValidatingViewModelBase
    {
        #region Enumerators
        /// <summary>
        /// Members are implicitly numbered 0 to 6 in declaration order (Currency = 0, BankingGroups
        /// = 6), and CurrentTabIndex casts between these numbers and members, so reordering or
        /// inserting a member changes which tab a given index selects.
        /// </summary>
        public enum FinSettingTabs
        {
            Currency,
            Branches,
            Budget_Types,
            ControlLinks,
            TaxGroups,
            Cashbook,
			BankingGroups
        }

        #endregion

        #region Constructor

        public FinSetupViewModel()
        {
            // CanExecuteSaveCommand always returns true, so this command is never disabled by this
            // view model.
            SaveCommand = new SimpleCommand<object, object>(x => CanExecuteSaveCommand, x => ExecuteSaveCommand());
            DisplayName = "Financial Setup";
            // Assigning through the property rather than the field runs the setter's switch, so
            // ManageCurrencyVM is created here and the currency tab has a view model before any
            // tab change.
            FinSettingTab = FinSettingTabs.Currency;
        }

        #endregion

        #region Cached vm's

        /// <summary>
        /// Each cached child view model stays null until its tab is first selected in
        /// FinSettingTab, and is then reused on every later visit, so its state lives as long as
        /// this view model.
        /// </summary>
        private ManageCurrencyViewModel _manageCurrencyVM;

        /// <summary>
        /// Gets or sets the ManageCurrencyVM property. 
        /// </summary>
        public ManageCurrencyViewModel ManageCurrencyVM
        {
            get { return _manageCurrencyVM; }
            set
            {
                // The equality check skips the change notification when the same instance is
                // assigned again.
                if (_manageCurrencyVM == value) return;
                _manageCurrencyVM = value;
                NotifyPropertyChanged(_manageCurrencyVMEventArgs);
            }
        }

        /// <summary>
        /// Built once per type from the property lambda and reused for every notification, so no
        /// new event args are allocated per change and the name tracks the property if renamed.
        /// </summary>
        public static readonly PropertyChangedEventArgs _manageCurrencyVMEventArgs =
                (PropertyChangedEventArgs)ObservableHelper.CreateArgs<FinSetupViewModel>(x => x.ManageCurrencyVM);

        private FinManageBranchesViewModel _manageBranchesVM;

        /// <summary>
        /// Gets or sets the ManageBranchesVM property. 
        /// </summary>
        public FinManageBranchesViewModel ManageBranchesVM
        {
            get { return _manageBranchesVM; }
            set
            {
                if (_manageBranchesVM == value) return;
                _manageBranchesVM = value;
                NotifyPropertyChanged(_manageBranchsEventArgs);
            }
        }

        public static readonly PropertyChangedEventArgs _manageBranchsEventArgs =
                (PropertyChangedEventArgs)ObservableHelper.CreateArgs<FinSetupViewModel>(x => x.ManageBranchesVM);
        private FinManageBudgetTypesViewModel _manageBudgetTypesVM;

        /// <summary>
        /// Gets or sets the ManageBudgetTypesVM property. 
        /// </summary>
        public FinManageBudgetTypesViewModel ManageBudgetTypesVM
        {
            get { return _manageBudgetTypesVM; }
            set
            {
                if (_manageBudgetTypesVM == value) return;
                _manageBudgetTypesVM = value;
                NotifyPropertyChanged(_manageBudgetTypesVMEventArgs);
            }
        }

        public static readonly PropertyChangedEventArgs _manageBudgetTypesVMEventArgs =
                (PropertyChangedEventArgs)ObservableHelper.CreateArgs<FinSetupViewModel>(x => x.ManageBudgetTypesVM);

        private ManageTaxRegionsViewModel _manageTaxRegionsVM;

        /// <summary>
        /// Gets or sets the ManageTaxRegionsVM property. 
        /// </summary>
        public ManageTaxRegionsViewModel ManageTaxRegionsVM
        {
            get { return _manageTaxRegionsVM; }
            set
            {
                if (_manageTaxRegionsVM == value) return;
                _manageTaxRegionsVM = value;
                NotifyPropertyChanged(_manageTaxRegionsVMEventArgs);
            }
        }

        public static readonly PropertyChangedEventArgs _manageTaxRegionsVMEventArgs =
                (PropertyChangedEventArgs)ObservableHelper.CreateArgs<FinSetupViewModel>(x => x.ManageTaxRegionsVM);

        private ManageTaxGroupsViewModel _manageTaxGroupsVM;

        /// <summary>
        /// Gets or sets the ManageTaxGroupsVM property. 
        /// </summary>
        public ManageTaxGroupsViewModel ManageTaxGroupsVM
        {
            get { return _manageTaxGroupsVM; }
            set
            {
                if (_manageTaxGroupsVM == value) return;
                _manageTaxGroupsVM = value;
                NotifyPropertyChanged(_manageTaxGroupsVMEventArgs);
            }
        }

        public static readonly PropertyChangedEventArgs _manageTaxGroupsVMEventArgs =
                (PropertyChangedEventArgs)ObservableHelper.CreateArgs<FinSetupViewModel>(x => x.ManageTaxGroupsVM);

        private ManageCashbookViewModel _manageCashbookVM;

        /// <summary>
        /// Gets or sets the ManageCashbookVM property. 
        /// </summary>
        public ManageCashbookViewModel ManageCashbookVM
        {
            get { return _manageCashbookVM; }
            set
            {
                if (_manageCashbookVM == value) return;
                _manageCashbookVM = value;
                NotifyPropertyChanged(_manageCashbookVMEventArgs);
            }
        }
        public static readonly PropertyChangedEventArgs _manageCashbookVMEventArgs =
                (PropertyChangedEventArgs)ObservableHelper.CreateArgs<FinSetupViewModel>(x => x.ManageCashbookVM);

        private ManageTaxRulesViewModel _manageTaxRulesVM;

        /// <summary>
        /// Gets or sets the ManageTaxRulesVM property. 
        /// </summary>
        public ManageTaxRulesViewModel ManageTaxRulesVM
        {
            get { return _manageTaxRulesVM; }
            set
            {
                if (_manageTaxRulesVM == value) return;
                _manageTaxRulesVM = value;
                NotifyPropertyChanged(_manageTaxRulesVMEventArgs);
            }
        }

        public static readonly PropertyChangedEventArgs _manageTaxRulesVMEventArgs =
                (PropertyChangedEventArgs)ObservableHelper.CreateArgs<FinSetupViewModel>(x => x.ManageTaxRulesVM);

        private FinControlLinksViewModel _finControlLinksVM;

        /// <summary>
        /// Gets or sets the FinControlLinksVM property. 
        /// </summary>
        public FinControlLinksViewModel FinControlLinksVM
        {
            get { return _finControlLinksVM; }
            set
            {
                if (_finControlLinksVM == value) return;
                _finControlLinksVM = value;
                NotifyPropertyChanged(_finControlLinksVMEventArgs);
            }
        }

        public static readonly PropertyChangedEventArgs _finControlLinksVMEventArgs =
                (PropertyChangedEventArgs)ObservableHelper.CreateArgs<FinSetupViewModel>(x => x.FinControlLinksVM);

		/// <summary>
		/// Created lazily when the BankingGroups tab (value 6) is first selected.
		/// </summary>
		private ManageBankingGroupsViewModel _manageBankingGroupsVM;

		/// <summary>
		/// Gets or sets the ManageBankingGroupsVM property. 
		/// </summary>
		public ManageBankingGroupsViewModel ManageBankingGroupsVM
		{
			get { return _manageBankingGroupsVM; }
			set
			{
				if (_manageBankingGroupsVM == value) return;
				_manageBankingGroupsVM = value;
				NotifyPropertyChanged(_manageBankingGroupsVMEventArgs);
			}
		}
		public static readonly PropertyChangedEventArgs _manageBankingGroupsVMEventArgs =
				(PropertyChangedEventArgs)InfObservableHelper.CreateArgs<FinSetupViewModel>(x => x.ManageBankingGroupsVM);
        #endregion

        #region Tax Frequency properties
        
        /// <summary>
        /// Stays null until the tax groups tab is first selected; the setter of FinSettingTab uses
        /// that null as the sign that the frequency lookup and due date have not been loaded yet.
        /// </summary>
        private ObservableCollection<DOLookupInternal> _taxFrequencies;

        /// <summary>
        /// Gets or sets the TaxFrequencies property. 
        /// </summary>
        public ObservableCollection<DOLookupInternal> TaxFrequencies
        {
            get { return _taxFrequencies; }
            set
            {
                if (_taxFrequencies == value) return;
                _taxFrequencies = value;
                NotifyPropertyChanged(_taxFrequenciesEventArgs);
            }
        }

        public static readonly PropertyChangedEventArgs _taxFrequenciesEventArgs =
                (PropertyChangedEventArgs)InfObservableHelper.CreateArgs<FinSetupViewModel>(x => x.TaxFrequencies);

        /// <summary>
        /// Assigned only in the tax groups branch of FinSettingTab, so it holds default(DateTime)
        /// until that tab has been opened.
        /// </summary>
        private DateTime _nextTaxReturnDue;

        /// <summary>
        /// Gets or sets the NextTaxReturnDue property. 
        /// </summary>
        public DateTime NextTaxReturnDue
        {
            get { return _nextTaxReturnDue; }
            set
            {
                if (_nextTaxReturnDue == value) return;
                _nextTaxReturnDue = value;
                NotifyPropertyChanged(_nextTaxReturnDueEventArgs);
            }
        }

        public static readonly PropertyChangedEventArgs _nextTaxReturnDueEventArgs =
                (PropertyChangedEventArgs)InfObservableHelper.CreateArgs<FinSetupViewModel>(x => x.NextTaxReturnDue);

        #endregion

        #region Tab change notifications

        private int _currentTabIndex;

        /// <summary>
        /// Gets or sets the CurrentTabIndex property. 
        /// </summary>
        public int CurrentTabIndex
        {
            // The getter reads the selected tab rather than the backing field, so it reflects tabs
            // chosen through FinSettingTab directly, including Currency (0) set in the
            // constructor.
            get { return Convert.ToInt32(FinSettingTab); }
            set
            {
                // The comparison is against the backing field, which starts at 0 and changes only
                // through this setter.
                if (_currentTabIndex == value) return;
                _currentTabIndex = value;
                // An index outside 0 to 6 casts to an undefined enum value, which reaches the
                // default case of FinSettingTab and throws NotImplementedException. For example,
                // index 4 selects TaxGroups.
                FinSettingTab = (FinSettingTabs)_currentTabIndex;
                NotifyPropertyChanged(_currentTabIndexEventArgs);
            }
        }
        public static readonly PropertyChangedEventArgs _currentTabIndexEventArgs =
                (PropertyChangedEventArgs)ObservableHelper.CreateArgs<FinSetupViewModel>(x => x.CurrentTabIndex);

        private FinSettingTabs _finSettingTab;

        /// <summary>
        /// Gets or sets the FinSettingTab property. 
        /// </summary>
        public FinSettingTabs FinSettingTab
        {
            get { return _finSettingTab; }
            set
            {
                // The field is updated before the switch, so it already holds the new value even
                // if the default case throws.
                _finSettingTab = value;
                
                // Each case creates its tab's view model only if the cached one is null; selecting
                // the same tab again leaves the existing instance in place.
                switch (_finSettingTab)
                {
                    case FinSettingTabs.Currency:
                        if (ManageCurrencyVM == null)
                            ManageCurrencyVM = new ManageCurrencyViewModel();
                        break;
                    case FinSettingTabs.Branches:
                        if (ManageBranchesVM == null)
                            ManageBranchesVM = new FinManageBranchesViewModel();
                        break;
                    case FinSettingTabs.Budget_Types:
                        if (ManageBudgetTypesVM == null)
                            ManageBudgetTypesVM = new FinManageBudgetTypesViewModel();
                        break;
                    case FinSettingTabs.ControlLinks:
                        if (FinControlLinksVM == null)
                            FinControlLinksVM = new FinControlLinksViewModel();
                        break;
                    case FinSettingTabs.TaxGroups:
                        if (ManageTaxGroupsVM == null)
                            ManageTaxGroupsVM = new ManageTaxGroupsViewModel();
                        // Guarded separately from ManageTaxGroupsVM so the cached lookup read and
                        // the due date calculation run once per instance, not on every visit to
                        // the tab.
                        if (TaxFrequencies == null)
                        {
                            //Populate the tax frequency combo
                            TaxFrequencies = new ObservableCollection<DOLookupInternal>(CurrentClientHelper.ClientLookup.GetLookupInternalsCached(LookupInternal.Tax_Return_Frequencies));
                            //Get next tax due date
                            DateTime lastClosedOff = CurrentApplicationSettingContext.Financials_LastTaxCloseOff;
                            // A last close-off equal to GlobalConstants.MinimumDate means none has
                            // been recorded, so the system financial year setting is used as the
                            // starting point instead.
                            if (CurrentApplicationSettingContext.Financials_LastTaxCloseOff == GlobalConstants.MinimumDate)
                                lastClosedOff = CurrentApplicationSettingContext.System_FinancialYear;
                            // Computed once from the settings as they are at first selection;
                            // later edits to the close-off date or frequency are not reflected
                            // here until a new instance is created.
                            NextTaxReturnDue = GlobalFunctions.GetNextTaxReturnDueDate(lastClosedOff, CurrentApplicationSettingContext.Financials_TaxReturnFrequency);
                        }
                        break;
                    case FinSettingTabs.Cashbook:
                        if (ManageCashbookVM == null)
                            ManageCashbookVM = new ManageCashbookViewModel();
                        break;
                   
				    case FinSettingTabs.BankingGroups:
					    if (ManageBankingGroupsVM == null)
						    ManageBankingGroupsVM = new ManageBankingGroupsViewModel();
						break;
                    default:
                        // Reached only by enum values with no case above, such as an out of range
                        // index cast in CurrentTabIndex.
                        throw new NotImplementedException("FinSetupViewModel_FinSettingsTab: View Model not instantiated.");
                }
                // Raised on every assignment, even when the same tab is selected again, because
                // this setter has no equality check.
                NotifyPropertyChanged(_finSettingTabEventArgs);
            }
        }

        public static readonly PropertyChangedEventArgs _finSettingTabEventArgs =
                (PropertyChangedEventArgs)ObservableHelper.CreateArgs<FinSetupViewModel>(x => x.FinSettingTab);
        #endregion

        #region SaveCommand
       
        /// <summary>
        /// Assigned once in the constructor; the private setter keeps callers from replacing it.
        /// </summary>
        public SimpleCommand<object, object> SaveCommand { get; private set; }

        bool CanExecuteSaveCommand {
		                             get
		                             {
		                             	return true;
		                             }
		                           }

        /// <summary>
        /// Only the branches, budget types and cashbook child view models are saved here, and each
        /// one only if its tab has been opened; the other cached view models are not asked to save.
        /// </summary>
        void ExecuteSaveCommand()
        {
            // The steps run in order, and an exception from any of them skips every later step,
            // including closing the pop up; earlier saves are not undone here.
            try
            {
                if (ManageBranchesVM != null)
                    ManageBranchesVM.SaveChanges();
                if (ManageBudgetTypesVM != null)
                    ManageBudgetTypesVM.SaveChanges();
                if (ManageCashbookVM != null)
                    ManageCashbookVM.SaveChanges();
                // Persists the whole CurrentApplicationSettingContext, which includes the tax
                // close-off, frequency and tax name settings read elsewhere in this class.
                CurrentClientHelper.ClientSecurity.SaveApplicationSettings(CurrentApplicationSettingContext);
                //Save Report Tax name
                CurrentClientHelper.ClientCommon.UpdateReportTaxName(CurrentApplicationSettingContext.Financials_TaxName);
                //Notify services that some base report properties have been saved.
                Mediator.Instance.NotifyColleagues<bool>("Report.RefreshCashbookGstReportsMessage", true);
                //Close active pop up
                CloseActivePopUpCommand.Execute(true);
            }
            catch (Exception ex)
            {
                ExceptionHelper.CheckExceptionType(ex, typeof(GlobalException));
                // The pop up is left open on failure, so the user sees the error and can try
                // saving again; the exception is also written to the audit log under the GeneralUI
                // category.
                _messageBoxService.ShowError("SaveCommand Error:" + ex.Message);
                CurrentClientHelper.ClientAudit.LogException(ex, EventCategory.GeneralUI);
            }
        }
        #endregion
    }
}
