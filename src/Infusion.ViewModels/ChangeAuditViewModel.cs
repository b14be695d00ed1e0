/*
 * Shows the change-audit history of one entity, such as a product or an asset, as a list of audit
 * records fetched per audited field through the audit client. The entity comes from
 * SelectedEntity, and AuditChangeEntityKeys lazily loads its field keys, filters them, and puts an
 * "All Fields" option first. GetAuditLogs is the single reload path: changing the key, the dates
 * or ShowAll rebuilds AuditChanges, newest first. Reloads stay blocked until the dispatcher
 * reaches Loaded priority after construction, so bindings that are set while the view is opening
 * do not each query the service.
 */
using Infusion.DataObjects;
using Infusion.DataObjects.Financials;
using Infusion.DataObjects.Products;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using Infusion.CommonUtilities;
using MellelixEntity = Infusion.CommonUtilities.InfusionEntity;
using MEFedMVVM.ViewModelLocator;
using Infusion.BFProxy;
using System.Windows.Threading;

namespace Infusion.ViewModels
{
    [ExportViewModel("ChangeAuditViewModel", true)]
    public class ChangeAuditViewModel : InfViewModelBase
    {
        /// <summary>
        /// True from construction until the deferred dispatcher callback runs; while it is set,
        /// GetAuditLogs returns at once.
        /// </summary>
        private bool _isLoading;
        private DOBase _selectedEntity;
        public static readonly System.ComponentModel.PropertyChangedEventArgs _selectedEntityEventArgs = Cinch.ObservableHelper.CreateArgs<ChangeAuditViewModel>(x => x.SelectedEntity);
        private MellelixEntity _entity;
        private int _entityId;
        private List<DOLookupInternal> _auditChangeEntityKeys;
        private AuditChangeEntityKey _selectedEntityKey;
        public static readonly System.ComponentModel.PropertyChangedEventArgs _selectedEntitKeyEventArgs = Cinch.ObservableHelper.CreateArgs<ChangeAuditViewModel>(x => x.SelectedEntityKey);
        private ObservableCollection<DOAuditChange> _auditChanges;
        /// <summary>
        /// GlobalConstants.MinimumDate and MaximumDate act as "not chosen yet" markers, which the
        /// StartDate and EndDate getters replace with a default on first read.
        /// </summary>
        private DateTime _startDate = GlobalConstants.MinimumDate;
        private DateTime _endDate = GlobalConstants.MaximumDate;
        private bool _showAll;

        public ChangeAuditViewModel()
        {
            DisplayName = "Change Log";
            IsFloat = true;
            _showAll = CurrentApplicationSettingContext.System_ShowAllTrans;
            _isLoading = true;
            // The callback runs only once the dispatcher reaches Loaded priority, after the
            // bindings made while the view opens; it then does one load with the final property
            // values.
            Dispatcher.CurrentDispatcher.BeginInvoke(new Action(() =>
            {
                _isLoading = false;
                GetAuditLogs();
            }), System.Windows.Threading.DispatcherPriority.Loaded);
        }
        public MellelixEntity Entity 
        { 
            get { return _entity; }
            set { _entity = value; }
        }
        public int EntityId 
        { 
            get { return _entityId;}
            set { _entityId = value; }
        }
        public DOBase SelectedEntity
        {
            get { return _selectedEntity; }
            set
            {
                if (_selectedEntity == value)
                    return;
                _selectedEntity = value;
                // Only products and assets set Entity and EntityId here; any other type leaves
                // both at their earlier values, so callers must set them directly.
                if (value is DOProduct)
                {
                    Entity = MellelixEntity.eProduct;
                    EntityId = (value as DOProduct).ProductID;
                }
                else if (value is DOAsset)
                {
                    Entity = MellelixEntity.eAsset;
                    EntityId = (value as DOAsset).AssetID;
                }

                NotifyPropertyChanged(_selectedEntityEventArgs);
            }
        }
        public List<DOLookupInternal> AuditChangeEntityKeys
        {
            get
            {
                if (_auditChangeEntityKeys == null)
                {
                    // The key list is fetched once, on the first read, for whatever Entity holds
                    // then, so Entity must be set before the view binds to this list.
                    _auditChangeEntityKeys = ((IBFAudit)CurrentClientHelper.ClientAudit).GetAuditChangeEntityKeys(Entity);
                    if (_auditChangeEntityKeys != null && _auditChangeEntityKeys.Count > 0)
                    {
                        // Going through the setter loads the logs for the first key straight away;
                        // the backing field is then overwritten with eAll further down without a
                        // change notice.
                        SelectedEntityKey = (AuditChangeEntityKey)(_auditChangeEntityKeys[0].Member);
                    }
                    //To reduce the display noise from the grid, certain fields were list out for
                    //finance module
                    _auditChangeEntityKeys = FilterKeys(_auditChangeEntityKeys);

                    //Need to make the first option the default (ALL FIELDS)
                    DOLookupInternal option = new DOLookupInternal() { Description = "** All Fields **", Member = 0 };
                    // The inserted option has Member 0, which GetAuditLogs skips in its eAll
                    // branch so that no query is made for it.
                    _auditChangeEntityKeys.Insert(0, option);
                    _selectedEntityKey = AuditChangeEntityKey.eAll;
                    
                    // Reloads with the filtered key list, now that eAll is selected.
                    GetAuditLogs();

                }

                return _auditChangeEntityKeys;
            }
        }
        public AuditChangeEntityKey SelectedEntityKey
        {
            get
            {
                return _selectedEntityKey;
            }
            set
            {
                // Picking the same key again does nothing; a new key reloads the logs before the
                // change notice goes out.
                if (_selectedEntityKey == value)
                    return;
                _selectedEntityKey = value;
                GetAuditLogs();
                NotifyPropertyChanged(_selectedEntitKeyEventArgs);
             }
        }
        public static readonly System.ComponentModel.PropertyChangedEventArgs _auditChangeItemsEventArgs = Cinch.ObservableHelper.CreateArgs<ChangeAuditViewModel>(x => x.AuditChanges);
        public ObservableCollection<DOAuditChange> AuditChanges
        {
            get
            {
                // The values are rewritten in place on the cached records, so every later read
                // sees the converted text.
                if (CurrentUserSession.HasRoleFixedAssets && _auditChanges != null) //we display percentage in %
                {
                    //need to go through the collection prepare the result for display
                    foreach (DOAuditChange audit in _auditChanges)
                    {
                        // Both the key and the description text must match before a value is
                        // converted.
                        if (audit.AuditKey == AuditChangeEntityKey.eFinanceInterestRate && audit.AuditDesc == "Finance Interest Rate")
                        {
                            // The "%" suffix check keeps repeated reads from converting a value
                            // twice. For example, "0.05" becomes decimal 0.05, times 100 gives
                            // 5.00, shown as "5.00%".
                            if (!string.IsNullOrEmpty(audit.OldValue) && !audit.OldValue.EndsWith("%"))
                            {
                                // Convert.ToDecimal parses with the current culture, and
                                // non-numeric text throws here.
                                decimal value = Convert.ToDecimal(audit.OldValue);
                                audit.OldValue = string.Format("{0}%", (value*100));
                            }
                            if (!string.IsNullOrEmpty(audit.NewValue) && !audit.NewValue.EndsWith("%"))
                            {
                                decimal value = Convert.ToDecimal(audit.NewValue);
                                audit.NewValue = string.Format("{0}%", (value*100));
                            }
                        }

                    }
                }
                return _auditChanges;
            }
            set
            {
                // GetAuditLogs always assigns a new collection, so this check only stops repeated
                // assignment of the same instance.
                if (_auditChanges == value)
                    return;
                _auditChanges = value;
                NotifyPropertyChanged(_auditChangeItemsEventArgs);
            }
        }
 
        public static readonly System.ComponentModel.PropertyChangedEventArgs _startDateEventArgs = Cinch.ObservableHelper.CreateArgs<ChangeAuditViewModel>(x => x.StartDate);
        public DateTime StartDate
        {
            get
            {
                //We have decided to not update the application setting here, so we can keep the flexibility of 
                //having a start date and end date feature. We only need to make sure that the application defaults are set for
                //this screen when the date is invalid in the class
                if (_startDate == GlobalConstants.MinimumDate)
                {
                    DateTime defaultStart = CurrentApplicationSettingContext.System_TransDateFrom;
                    if (defaultStart == GlobalConstants.MinimumDate || defaultStart == GlobalConstants.MaximumDate)
                    {
                        // Used when the stored setting is itself one of the marker dates, for
                        // example the first of the current month.
                        StartDate = CommonUtilities.Helpers.GlobalFunctions.FirstOfMonth(System.DateTime.Now);
                    }
                    else
                    {
                        // Going through the setter means the first read of StartDate raises a
                        // change notice and calls GetAuditLogs.
                        StartDate = defaultStart;
                    }
                }
                return _startDate;
            }
            set
            {
                // Unchanged dates do not reload; a new date notifies and then reloads.
                if (_startDate == value)
                    return;
                _startDate = value;
                NotifyPropertyChanged(_startDateEventArgs);
                GetAuditLogs();
            }
        }
        public static readonly System.ComponentModel.PropertyChangedEventArgs _endDateEventArgs = Cinch.ObservableHelper.CreateArgs<ChangeAuditViewModel>(x => x.EndDate);
        public DateTime EndDate
        {
            get
            {
                //We have decided to not update the application setting here, so we can keep the flexibility of 
                //having a start date and end date feature. We only need to make sure that the application defaults are set for
                //this screen when the date is invalid in the class
                if (_endDate == GlobalConstants.MaximumDate)
                {
                    DateTime defaultEnd = CurrentApplicationSettingContext.System_TransDateTo;
                    if (defaultEnd == GlobalConstants.MaximumDate || defaultEnd == GlobalConstants.MinimumDate)
                    {
                        // The mirror of StartDate: the last day of the current month when the
                        // stored setting is a marker date.
                        EndDate = CommonUtilities.Helpers.GlobalFunctions.LastOfMonth(System.DateTime.Now);
                    }
                    else
                    {
                        EndDate = defaultEnd;
                    }
                }
                return _endDate;
            }
            set
            {
                if (_endDate == value)
                    return;
                _endDate = value;
                NotifyPropertyChanged(_endDateEventArgs);
                GetAuditLogs();
            }
        }
        public static readonly System.ComponentModel.PropertyChangedEventArgs _showAllEventArgs = Cinch.ObservableHelper.CreateArgs<ChangeAuditViewModel>(x => x.ShowAll);
        public bool ShowAll
        {
            get { return _showAll; }
            set
            {
                if (_showAll == value)
                    return;
                // The date range is applied only when ShowAll is false, so switching it reloads
                // either the full list or the ranged list.
                _showAll = value;
                NotifyPropertyChanged(_showAllEventArgs);
                GetAuditLogs();
             }
        }
        private List<DOLookupInternal> FilterKeys(List<DOLookupInternal> allKeys)
        {
            // This is the caller's list, not a copy; it is replaced only in the GL-account cases
            // below, so for any other entity the later Insert adds to the list that was fetched.
            List<DOLookupInternal> finalList = allKeys;

            switch (Entity)
            {
                case MellelixEntity.eCompany:           //compay custom definition
                    break;
                case MellelixEntity.eStore:             //store name
                    break;
                case MellelixEntity.eProduct:           //product custom definition
                    break;
                case MellelixEntity.eEftSupplier:   //eft supplier bank account
                    break;
                case MellelixEntity.eAsset:         //asset custom definition
                case MellelixEntity.eAssetLoc:      //asset location change
                case MellelixEntity.eAssetClass:    //asset class definition change
                    break;
                case MellelixEntity.eFinanceGlAccount:      //need to filter this for banking types
                    // The cast assumes that for GL accounts SelectedEntity holds a DOFinAccountGL;
                    // SelectedEntity itself only maps products and assets, so Entity has to be set
                    // separately.
                    DOFinAccountGL glAccount = ((DOFinAccountGL)(this.SelectedEntity));
                    // Without a bank account, keys 400104 to 400111 inclusive are dropped.
                    if (glAccount.BankAccount == null)
                        finalList = finalList.Where(x => x.Member < 400104 || x.Member > 400111).ToList();
                    else
                    {
                        switch (glAccount.BankAccount.BankAccountTypeID)                        
                        {
                            case BankAccountType.GENERAL:
                                // A GENERAL account drops only keys 400110 and 400111.
                                finalList = finalList.Where(x => x.Member < 400110 || x.Member > 400111).ToList();
                                break;
                            case BankAccountType.CASH:
                                // A CASH account drops keys 400104 to 400109; any other bank
                                // account type keeps every key.
                                finalList = finalList.Where(x => x.Member < 400104 || x.Member > 400109).ToList();
                                break;
                        }
                    }
                    break;
            }

            return finalList;
        }
        private void GetAuditLogs()
        {
            //check the viewmodel is in loading state or not; this is a hack because 
            //for now we don't have access to the active document to check the active document
            //state, this will help us to find out whether the user is opening the document or not
            if (_isLoading) 
                return;

            List<DOAuditChange> finalList = new List<DOAuditChange>();

            switch (SelectedEntityKey)
            {
                case AuditChangeEntityKey.eAll:     //when the user selects all, we display all items except the dummy item for "all" "**"
                    // This uses the backing list that AuditChangeEntityKeys filled, so only keys
                    // that pass FilterKeys are queried, with one service call each.
                    foreach (DOLookupInternal o in _auditChangeEntityKeys)
                    {
                        if (o.Member != 0)
                            finalList.AddRange(((IBFAudit)CurrentClientHelper.ClientAudit).GetAuditChangesByKey(Entity, EntityId, (AuditChangeEntityKey)o.Member));
                    }
                    break;
                default:
                    // Any specific key needs a single service call.
                    finalList.AddRange(((IBFAudit)CurrentClientHelper.ClientAudit).GetAuditChangesByKey(Entity, EntityId, (AuditChangeEntityKey)SelectedEntityKey));
                    break;
            }

            if (!ShowAll)
            {
                // Both bounds are inclusive and compared with full timestamps. Reading StartDate
                // or EndDate while they still hold a marker date resolves the default through the
                // setter, which calls GetAuditLogs again.
                AuditChanges = new ObservableCollection<DOAuditChange>(finalList.Where(x => x.CreatedDate >= StartDate && x.CreatedDate <= EndDate).OrderByDescending(x => x.CreatedDate));
            }
            else
            {
                // Records from every date are shown, still sorted newest first.
                AuditChanges = new ObservableCollection<DOAuditChange>(finalList.OrderByDescending(x => x.CreatedDate));
            }
        }
    }
}
