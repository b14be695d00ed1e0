/*
 * Lists the transactions of one fixed asset for the selected depreciation and lets the user open a
 * transaction's audit history or reverse a transaction. Changing the selected depreciation, the
 * date range or the show-all flag clears and refills AssetTransactions through GetTransactions,
 * which filters by asset ID, depreciation lookup ID and either the widest date span or StartDate
 * to EndDate. StartDate and EndDate fill in defaults from application settings the first time they
 * are read. After a reversal the list is reloaded and, when a parent editor is attached, that
 * parent's asset is fetched again. Property change notifications reuse event args built once by
 * the static constructor.
 */
namespace Infusion.ViewModels
{
    using System;
    using System.ComponentModel;
    using Cinch;
    using MEFedMVVM.ViewModelLocator;
    using Infusion.DataObjects.FixedAsset;
    using Infusion.CommonUtilities;
    using Infusion.CommonUtilities.Helpers;
    using Infusion.CommonUtilities.Exceptions;
    using System.Windows.Data;

    [ExportViewModel("AssetTransactionViewModel", true)]
    public class AssetTransactionViewModel 
        : InfViewModelBase
    {

        #region Members
        private DOFixedAsset _currentAsset;
        /// <summary>
        /// Starts in ViewOnly, so the reverse command refuses to act until the owner switches this
        /// view model to Edit.
        /// </summary>
        private ViewMode currentViewMode = ViewMode.ViewOnly;
        /// <summary>
        /// When true, GetTransactions ignores StartDate and EndDate and asks for the full
        /// MinimumDate to MaximumDate span.
        /// </summary>
        private bool _showAll;
        /// <summary>
        /// MinimumDate here means the start has not been chosen yet, and the StartDate getter
        /// replaces it with a default from settings on first read.
        /// </summary>
        private DateTime _startDate = GlobalConstants.MinimumDate;
        /// <summary>
        /// MaximumDate here means the end has not been chosen yet, and the EndDate getter replaces
        /// it with a default from settings on first read.
        /// </summary>
        private DateTime _endDate = GlobalConstants.MaximumDate;
        /// <summary>
        /// GetTransactions clears and refills this collection rather than assigning a new one, so
        /// bindings to it stay attached.
        /// </summary>
        private AddRangeObservableCollection<DOFixedAssetTransaction> _assetTransactions = new AddRangeObservableCollection<DOFixedAssetTransaction>();
        private TransactionHistoryViewModel _transactionHistoryVM;
        private DOFixedAssetTransaction _selectedTransaction;
        private bool _canReverseTransaction;
        private DOAssetDepreciation _selectedDepreciation;
        /// <summary>
        /// Set by the owning editor; after a successful reversal its CurrentAsset is replaced with
        /// a freshly fetched copy.
        /// </summary>
        private AddEditFixedAssetViewModel _parentVM;
        #endregion Members

        #region Constructors
        /// <summary>
        /// Builds every cached PropertyChangedEventArgs once per type, before any instance exists,
        /// so each setter can raise notifications without building new args.
        /// </summary>
        static AssetTransactionViewModel()
        {
            currentViewModeChangeArgs = ObservableHelper.CreateArgs<AssetTransactionViewModel>(x => x.CurrentViewMode);
            _currentAssetEventArgs = ObservableHelper.CreateArgs<AssetTransactionViewModel>(x => x.CurrentAsset);
            _showAllEventArgs = ObservableHelper.CreateArgs<AssetTransactionViewModel>(x => x.ShowAll);
            _startDateEventArgs = ObservableHelper.CreateArgs<AssetTransactionViewModel>(x => x.StartDate);
            _endDateEventArgs = ObservableHelper.CreateArgs<AssetTransactionViewModel>(x => x.EndDate);
            _assetTransactionsEventArgs = ObservableHelper.CreateArgs<AssetTransactionViewModel>(x => x.AssetTransactions);
            _transactionHistoryVMEventArgs = ObservableHelper.CreateArgs<AssetTransactionViewModel>(x => x.TransactionHistoryVM);
            _selectedTransactionEventArgs = ObservableHelper.CreateArgs<AssetTransactionViewModel>(x => x.SelectedTransaction);
            _canReverseTransactionEventArgs = ObservableHelper.CreateArgs<AssetTransactionViewModel>(x => x.CanReverseTransaction);
            _selectedDepreciationEventArgs = ObservableHelper.CreateArgs<AssetTransactionViewModel>(x => x.SelectedDepreciation);
            _parentVMEventArgs = ObservableHelper.CreateArgs<AssetTransactionViewModel>(x => x.ParentVM);
        }

        /// <summary>
        /// Both commands take their enablement from private properties that read
        /// SelectedTransaction, so they follow the current selection.
        /// </summary>
        public AssetTransactionViewModel()
        {
            TransactionHistoryCommand = new SimpleCommand<object, object>(x => CanExecuteTransactionHistoryCommand, x => ExecuteTransactionHistoryCommand());
            ReverseTransactionCommand = new SimpleCommand<object, object>(x => CanExecuteReverseTransactionCommand, x => ExecuteReverseTransactionCommand());

            // Assigns the field directly rather than through ShowAll, so construction does not
            // raise a notification or call GetTransactions before an asset and depreciation are
            // set.
            _showAll = CurrentApplicationSettingContext.System_ShowAllTrans;
        }
        #endregion Constructors

        #region Command Implementations

        #region Transaction History Command

        /// <summary>
        /// A transaction with AuditNum 0 has no audit trail to show, so the history command is
        /// disabled for it as well as when nothing is selected.
        /// </summary>
        private bool CanExecuteTransactionHistoryCommand
        {
            get { return SelectedTransaction != null && SelectedTransaction.AuditNum != 0; }
        }

        public SimpleCommand<object,object> TransactionHistoryCommand { get; private set; }

        private void ExecuteTransactionHistoryCommand()
        {
            try
            {
                // The audit number must be on the history view model before its report runs,
                // because the report is run immediately afterwards.
                TransactionHistoryVM.AuditNum = SelectedTransaction.AuditNum;
                TransactionHistoryVM.RunReportCommand.Execute(true);
            }
            catch (Exception exception)
            {
                // The exception goes through CheckExceptionType against GlobalException first;
                // only if that returns is its message shown and the exception logged silently.
                ExceptionHelper.CheckExceptionType(exception, typeof(GlobalException));
                _messageBoxService.ShowError(exception.Message);
                CurrentClientHelper.ClientAudit.LogException(exception, EventCategory.Silent);
            }
        }
        #endregion Transaction History Command

        #region Reverse Transaction Command

        private bool CanExecuteReverseTransactionCommand
        {
            get { return (SelectedTransaction != null); }
        }

        public SimpleCommand<object, object> ReverseTransactionCommand { get; private set; }

        private void ExecuteReverseTransactionCommand()
        {
            // The edit-mode check runs before the try block, so it is the first rule applied and
            // nothing is fetched or changed in view-only mode.
            if (CurrentViewMode != ViewMode.Edit)
            {
                _messageBoxService.ShowInformation("The Asset must be in Edit mode to reverse transactions.");
                return;
            }

            try
            {
                // Transactions created before this fixed cutoff date are rejected before their
                // type is examined.
                if (SelectedTransaction.CreatedDate < new DateTime(2011, 11, 15))
                {
                    _messageBoxService.ShowInformation(string.Format("This Asset was created before this function was available.{0}The transaction cannot be reversed.", Environment.NewLine));
                    return;
                }
                switch (SelectedTransaction.TransactionType)
                {
                    case AssetTransactionType.Addition:
                    case AssetTransactionType.Disposal:
                    case AssetTransactionType.Revaluation:
                    case AssetTransactionType.Depreciation:
                        // Depreciation shares the reversible branch with Addition, Disposal and
                        // Revaluation, but only entries whose Detail begins with "Current" may go
                        // on; any other depreciation entry is refused here.
                        if (SelectedTransaction.TransactionType == AssetTransactionType.Depreciation && !SelectedTransaction.Detail.StartsWith("Current"))
                        {
                            _messageBoxService.ShowInformation("This type of transaction cannot be reversed.");
                            return;
                        }
                        else
                        {
                            // Nothing is reversed unless the user answers Yes; any other answer
                            // leaves the method without touching the data.
                            if (_messageBoxService.ShowYesNo(string.Format("This will reverse the selected transaction and any related transactions. Processed Depreciation may also be reversed and recalculated.{0}Do you wish to continue?", Environment.NewLine), CustomDialogIcons.Question) == CustomDialogResults.Yes)
                            {
                                // The reversal is applied first, and the list is reloaded after
                                // it, so the grid no longer shows the transactions that were
                                // removed.
                                CurrentClientHelper.ClientFixedAsset.ReverseAndDeleteTransactions(SelectedTransaction);
                                GetTransactions();

                                if (ParentVM != null)
                                {
                                    // The parent's asset is fetched again by AssetCode so its
                                    // values reflect the reversal and any recalculated
                                    // depreciation.
                                    ParentVM.CurrentAsset = CurrentClientHelper.ClientFixedAsset.GetFixedAssetByAssetCode(CurrentAsset.AssetCode);
                                }
                            }
                            else
                            {
                                return;
                            }
                        }
                        break;
                    // All three sale-related types are redirected to the sale reversal on the main
                    // asset instead of being reversed here.
                    case AssetTransactionType.SaleSource:
                    case AssetTransactionType.Sale:
                    case AssetTransactionType.SaleReceipt:
                        _messageBoxService.ShowInformation("Please use the 'Reverse Sale' function on the main Asset to reverse a sale.");
                        break;
                    default:
                        _messageBoxService.ShowInformation("This type of transaction cannot be reversed.");
                        break;
                }
            }
            catch (Exception exception)
            {
                ExceptionHelper.CheckExceptionType(exception, typeof(GlobalException));
                _messageBoxService.ShowError(exception.Message);
                CurrentClientHelper.ClientAudit.LogException(exception, EventCategory.Silent);
            }
        }
        #endregion Reverse Transaction Command
        #endregion Command Implementations

        #region Event Handelers
        /// <summary>
        /// Reloads the transactions only when the collection view has moved to a non-null item; a
        /// move to no item leaves the list as it is.
        /// </summary>
        private void _assetDepreciationCollectionView_CurrentChanged(object sender, EventArgs e)
        {
            ListCollectionView view = sender as ListCollectionView;
            if (view.CurrentItem != null)
            {
                GetTransactions();
            }
        }
        #endregion Event Handelers

        #region ViewModel Properties
        /// <summary>
        /// No equality check, so every assignment raises a notification even when the mode is
        /// unchanged.
        /// </summary>
        public override ViewMode CurrentViewMode
        {
            get { return currentViewMode; }
            set
            {
                currentViewMode = value;
                NotifyPropertyChanged(currentViewModeChangeArgs);
            }
        }
        public DOFixedAsset CurrentAsset
        {
            get { return _currentAsset; }
            set
            {
                if (_currentAsset == value) return;
                _currentAsset = value;
                NotifyPropertyChanged(_currentAssetEventArgs);
            }
        }
        public bool ShowAll
        {
            get { return _showAll; }
            set
            {
                if (_showAll == value) return;
                _showAll = value;
                NotifyPropertyChanged(_showAllEventArgs);
                // Switching the flag reloads at once, between the full range and the StartDate to
                // EndDate window.
                GetTransactions();
            }
        }
        public DateTime StartDate
        {
            get
            {
                // The default is worked out only while the field still holds the MinimumDate
                // marker, so a date the user has chosen is never replaced; the getter stores the
                // result without raising a notification.
                if (_startDate == GlobalConstants.MinimumDate)
                {
                    DateTime dt = CurrentApplicationSettingContext.System_TransDateFrom;
                    if (dt == GlobalConstants.MinimumDate || dt == GlobalConstants.MaximumDate)
                    {
                        // If the configured start setting is unset (either sentinel), then before
                        // the financial-year date has been reached the start is the first of the
                        // current month, and from that date onwards it is the financial-year date.
                        if (DateTime.Now < CurrentApplicationSettingContext.System_FinancialYear)
                        {
                            _startDate = DateTime.Now.FirstOfMonth();
                        }
                        else
                        {
                            _startDate = CurrentApplicationSettingContext.System_FinancialYear;
                        }
                    }
                    else
                    {
                        _startDate = dt;
                    }
                }
                return _startDate;
            }
            set
            {
                if (_startDate == value) return;
                _startDate = value;
                NotifyPropertyChanged(_startDateEventArgs);
                GetTransactions();
            }
        }
        public DateTime EndDate
        {
            get
            {
                // Same lazy pattern as StartDate: the default is worked out only while the field
                // still holds the MaximumDate marker.
                if (_endDate == GlobalConstants.MaximumDate)
                {
                    DateTime dt = CurrentApplicationSettingContext.System_TransDateTo;
                    if (dt == GlobalConstants.MaximumDate || dt == GlobalConstants.MinimumDate)
                    {
                        // With no usable end setting, the range runs to the last day of the
                        // current month.
                        _endDate = DateTime.Now.LastOfMonth();
                    }
                    else
                    {
                        _endDate = dt;
                    }
                }
                return _endDate;
            }
            set
            {
                if (_endDate == value) return;
                _endDate = value;
                NotifyPropertyChanged(_endDateEventArgs);
                GetTransactions();
            }
        }
        /// <summary>
        /// Assigning a different collection only raises a notification; GetTransactions clears and
        /// refills whatever instance the property holds at that time.
        /// </summary>
        public virtual AddRangeObservableCollection<DOFixedAssetTransaction> AssetTransactions
        {
            get
            {
                return _assetTransactions;
            }
            set
            {
                if (_assetTransactions == value)
                    return;
                _assetTransactions = value;
                NotifyPropertyChanged(_assetTransactionsEventArgs);
            }
        }

        public TransactionHistoryViewModel TransactionHistoryVM
        {
            get
            {
                // Created on first read without raising a notification, so the history command
                // always has a view model to pass the audit number to.
                if (_transactionHistoryVM == null)
                {
                    _transactionHistoryVM = new TransactionHistoryViewModel();
                }
                return _transactionHistoryVM;
            }
            set
            {
                if (_transactionHistoryVM == value) return;
                _transactionHistoryVM = value;
                NotifyPropertyChanged(_transactionHistoryVMEventArgs);
            }
        }

        public DOFixedAssetTransaction SelectedTransaction
        {
            get
            {
                return _selectedTransaction;
            }
            set
            {
                if (_selectedTransaction == value) return;
                _selectedTransaction = value;
                NotifyPropertyChanged(_selectedTransactionEventArgs);
                // CanReverseTransaction is computed from the selection, so its change notification
                // is raised here together with the selection's own.
                NotifyPropertyChanged(_canReverseTransactionEventArgs);
            }
        }
        public bool CanReverseTransaction
        {
            get
            {
                // Requires a selected transaction that reports itself reversible and a user
                // holding the fixed-asset modify role; the stored field plays no part in the
                // result.
                return (SelectedTransaction != null && SelectedTransaction.CanReverseTransaction && CurrentUserSession.HasRoleFixedAssets_Manage_Modify);
            }
            set
            {
                if (_canReverseTransaction == value) return;
                _canReverseTransaction = value;
                NotifyPropertyChanged(_canReverseTransactionEventArgs);
            }
        }
        public virtual DOAssetDepreciation SelectedDepreciation
        {
            get { return _selectedDepreciation; }
            set
            {
                if (_selectedDepreciation == value)
                    return;
                // A new object with the same AssetDepreciationID as the current one counts as the
                // same depreciation, so rebinding does not trigger a redundant reload.
                if (_selectedDepreciation != null && value != null && _selectedDepreciation.AssetDepreciationID == value.AssetDepreciationID)
                    return;
                _selectedDepreciation = value;
                NotifyPropertyChanged(_selectedDepreciationEventArgs);
                // Clearing the selection to null keeps the current list; only a non-null
                // depreciation triggers a reload.
                if (_selectedDepreciation != null)
                {
                    GetTransactions();
                }
            }
        }

        public AddEditFixedAssetViewModel ParentVM
        {
            get { return _parentVM; }
            set
            {
                if (_parentVM == value)
                    return;
                _parentVM = value;
                NotifyPropertyChanged(_parentVMEventArgs);
            }
        }
        #endregion ViewModel Properties

        #region Helper Methods

        /// <summary>
        /// Reads the current asset's ID and the selected depreciation's lookup ID, then replaces
        /// the list contents with the client's results for the chosen date range.
        /// </summary>
        private void GetTransactions()
        {
            AssetTransactions.Clear();
            // Reads the field, which ShowAll's setter updates before calling this method, so the
            // new flag value is already in effect.
            if (_showAll)
            {
                AssetTransactions.AddRange(CurrentClientHelper.ClientFixedAsset.GetFixedAssetTransactions(_currentAsset.AssetID, SelectedDepreciation.Depreciation.LookupID, GlobalConstants.MinimumDate, GlobalConstants.MaximumDate));
            }
            else
            {
                // Going through the properties means that an unset StartDate or EndDate resolves
                // to its settings-based default before the query runs.
                AssetTransactions.AddRange(CurrentClientHelper.ClientFixedAsset.GetFixedAssetTransactions(_currentAsset.AssetID, SelectedDepreciation.Depreciation.LookupID, StartDate, EndDate));
            }
        }
        #endregion Helper Methods

        #region Private members and EventArgs
        /// <summary>
        /// Filled in by the static constructor; each setter passes its matching args to
        /// NotifyPropertyChanged.
        /// </summary>
        private static PropertyChangedEventArgs currentViewModeChangeArgs;
        public static readonly PropertyChangedEventArgs _currentAssetEventArgs;
        public readonly static PropertyChangedEventArgs _showAllEventArgs;
        public readonly static PropertyChangedEventArgs _startDateEventArgs;
        public readonly static PropertyChangedEventArgs _endDateEventArgs;
        public readonly static PropertyChangedEventArgs _assetTransactionsEventArgs;
        public readonly static PropertyChangedEventArgs _transactionHistoryVMEventArgs;
        public readonly static PropertyChangedEventArgs _selectedTransactionEventArgs;
        public readonly static PropertyChangedEventArgs _canReverseTransactionEventArgs;
        public readonly static PropertyChangedEventArgs _selectedDepreciationEventArgs;
public readonly static PropertyChangedEventArgs _parentVMEventArgs;
#endregion Private members and Eventargs

    }

}
