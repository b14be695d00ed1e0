/*
 * Drives a screen for adjusting the value of one fixed asset. Setting LookupAsset reloads that
 * asset by its code and takes a record lock on it. If the lock succeeds, the asset becomes
 * CurrentAsset, which checks that it can be adjusted, binds a collection view to its depreciation
 * rows and builds a child AssetDepreciationViewModel for whichever row is current. The adjust
 * command saves the adjustment and broadcasts a grid refresh. Cancel, a successful adjustment and
 * the view unloading all go through ReleaseLock, which frees the lock and clears the selection.
 */
using Cinch;
using Infusion.CommonUtilities;
using Infusion.CommonUtilities.Exceptions;
using Infusion.CommonUtilities.Helpers;
using Infusion.DataObjects.FixedAsset;
using Infusion.DataObjects.Transient;
using MEFedMVVM.ViewModelLocator;
using System;
using System.ComponentModel;
using System.ComponentModel.Composition;
using System.Windows.Data;

namespace Infusion.ViewModels
{
    [ExportViewModel("AssetAdjustmentViewModel")]
    public class AssetAdjustmentViewModel : InfViewModelBase, IViewStatusAwareInjectionAware
    {
        /// <summary>
        /// Default view over the current asset's depreciation rows, kept so its CurrentChanged
        /// handler can be detached when the asset changes.
        /// </summary>
        private ICollectionView _assetDepreciationCollectionView;

        #region CurrentAsset
        private DOFixedAsset _currentAsset;
        public static readonly PropertyChangedEventArgs _currentAssetEventArgs = ObservableHelper.CreateArgs<AssetAdjustmentViewModel>(x => x.CurrentAsset);

        public DOFixedAsset CurrentAsset
        {
            get { return _currentAsset; }
            set
            {
                if (_currentAsset == value)
                    return;

                _currentAsset = value;
                NotifyPropertyChanged(_currentAssetEventArgs);

                // CollectionViewSource hands back the same default view for the same collection,
                // so without this detach an old asset's view could keep calling SetupDepreciation,
                // or a reselected asset would get the handler twice.
                if (_assetDepreciationCollectionView != null)
                {
                    _assetDepreciationCollectionView.CurrentChanged -= _assetDepreciationCollectionView_CurrentChanged;
                }

                if (_currentAsset != null)
                {
                    // On a failed check, setting LookupAsset to null re-enters this setter with
                    // null, which clears HasSelectedAsset. It also releases the lock that
                    // LookupAsset took just before assigning CurrentAsset, so a rejected asset is
                    // not left locked.
                    if (CurrentClientHelper.ClientFixedAsset.ValidateAdjustFixedAsset(null, true, _currentAsset) == false)
                    {
                        AssetCode = String.Empty;
                        LookupAsset = null;
                        _currentAsset = null; 
                        _messageBoxService.ShowInformation($"Please ensure the Fixed Asset Adjustment Account has been set up.{Environment.NewLine}{Environment.NewLine}" +
                                                            $"Assets cannot be adjusted without this being set.");
                        return;
                    }

                    HasSelectedAsset = true;
                    _assetDepreciationCollectionView = CollectionViewSource.GetDefaultView(_currentAsset.AssetDepreciations);
                    _assetDepreciationCollectionView.CurrentChanged += _assetDepreciationCollectionView_CurrentChanged;
                    // MoveCurrentToPosition raises CurrentChanged only when the position actually
                    // moves, so SetupDepreciation is also called directly to cover a view already
                    // on the first row. With no rows, CurrentItem is null and the child view model
                    // is cleared.
                    _assetDepreciationCollectionView.MoveCurrentToPosition(0);

                    SetupDepreciation(CurrentAsset, _assetDepreciationCollectionView.CurrentItem as DOAssetDepreciation);
                }
                else
                {
                    HasSelectedAsset = false;
                }
            }
        }

        /// <summary>
        /// Rebuilds the child view model when another depreciation row becomes current. The cast
        /// throws if the default view is not a ListCollectionView.
        /// </summary>
        private void _assetDepreciationCollectionView_CurrentChanged(object sender, EventArgs e)
        {
            ListCollectionView _assetDepCollectionView = (ListCollectionView)sender;
            SetupDepreciation(CurrentAsset, _assetDepCollectionView.CurrentItem as DOAssetDepreciation);
        }
        #endregion
        #region AssetDepreciation
        private AssetDepreciationViewModel _depreciationVM;
        public static readonly PropertyChangedEventArgs _depreciationVMEventArgs = ObservableHelper.CreateArgs<AssetAdjustmentViewModel>(x => x.DepreciationVM);

        public AssetDepreciationViewModel DepreciationVM
        {
            get { return _depreciationVM; }
            set
            {
                if (_depreciationVM == value)
                    return;
                _depreciationVM = value;
                NotifyPropertyChanged(_depreciationVMEventArgs);
            }
        }
        #endregion

        #region AssetCode
        private string _assetCode;
        public static readonly PropertyChangedEventArgs _assetCodeEventArgs = ObservableHelper.CreateArgs<AssetAdjustmentViewModel>(x => x.AssetCode);

        public string AssetCode
        {
            get { return _assetCode; }
            set
            {
                if (_assetCode == value)
                {
                    return;
                }
                _assetCode = value;
                NotifyPropertyChanged(_assetCodeEventArgs);
            }
        }
        #endregion
        #region LookupAsset
        private DOFixedAsset _lookupAsset;
        public static readonly PropertyChangedEventArgs _lookupAssetEventArgs = ObservableHelper.CreateArgs<AssetAdjustmentViewModel>(x => x.LookupAsset);

        public DOFixedAsset LookupAsset
        {
            get { return _lookupAsset; }
            set
            {
                if (_lookupAsset == value)
                    return;

                // The child view model field is nulled without notifying, and one notification is
                // raised after CurrentAsset is cleared. The lock release runs before _lookupAsset
                // is overwritten, so it frees the previously selected asset's code.
                if (value == null)
                {
                    _depreciationVM = null;
                    CurrentAsset = null;
                    NotifyPropertyChanged(_depreciationVMEventArgs);
                    CurrentClientHelper.ClientAudit.ReleaseLockByType2(typeof(DOFixedAsset).FullName, _lookupAsset.AssetCode, CurrentUserSession.User.UserID);
                }

                _lookupAsset = value;
                NotifyPropertyChanged(_lookupAssetEventArgs);

                if (_lookupAsset != null)
                {
                    // The full record is fetched by code instead of using the lookup object. The
                    // lock is taken before CurrentAsset is assigned, so an asset is only shown
                    // once this user holds its lock. On RecordLockException, LookupAsset keeps the
                    // new value, CurrentAsset stays as it was, and the lock details are broadcast
                    // through the Mediator.
                    DOFixedAsset tmpAsset = CurrentClientHelper.ClientFixedAsset.GetFixedAssetByAssetCode(_lookupAsset.AssetCode);
                    try
                    {
                        CurrentClientHelper.ClientAudit.AcquireLockByType2(typeof(DOFixedAsset).FullName, tmpAsset.AssetCode, false, true);
                        CurrentAsset = tmpAsset;
                    }
                    catch (RecordLockException lockException)
                    {
                        Mediator.Instance.NotifyColleagues<DORecordLockInfo>("Common.RecordLocked",
                            new DORecordLockInfo(lockException, RecordLockingType.FixedAsset));
                    }
                }
            }
        }
        #endregion
        #region HasSelectedAsset
        private bool _hasSelectedAsset = false;
        public static readonly PropertyChangedEventArgs _hasSelectedAssetEventArgs = ObservableHelper.CreateArgs<AssetAdjustmentViewModel>(x => x.HasSelectedAsset);

        public bool HasSelectedAsset
        {
            get { return _hasSelectedAsset; }
            set
            {
                if (_hasSelectedAsset == value)
                    return;
                _hasSelectedAsset = value;
                NotifyPropertyChanged(_hasSelectedAssetEventArgs);
            }
        }
        #endregion
        #region IsValid
        /// <summary>
        /// Starts true; together with a non-null CurrentAsset it enables the adjust command.
        /// </summary>
        private bool _isValid = true;
        public static readonly PropertyChangedEventArgs _isValidEventArgs = ObservableHelper.CreateArgs<AssetAdjustmentViewModel>(x => x.IsValid);

        public bool IsValid
        {
            get { return _isValid; }
            set
            {
                if (_isValid == value)
                    return;
                _isValid = value;
                NotifyPropertyChanged(_isValidEventArgs);
            }
        }
        #endregion

        public AssetAdjustmentViewModel()
        {
            DisplayName = "Asset Adjustment";

            // The lambdas read the CanExecute properties on every query, so enablement follows the
            // current state.
            AdjustAssetCommand = new SimpleCommand<object, object>(x => CanExecuteAdjustAssetCommand, x => ExecuteAdjustAssetCommand());
            CancelCommand = new SimpleCommand<object, object>(x => CanExecuteCancelCommand, x => ExecuteCancelCommand());
        }

        public void InitialiseViewAwareService(IViewAwareStatus viewAwareStatusService)
        {
            _viewAwareStatusService = viewAwareStatusService;
            // Unloading the view releases the lock, so closing the screen without Cancel or Adjust
            // still frees the asset.
            _viewAwareStatusService.ViewUnloaded += new Action(_viewAwareStatusService_ViewUnloaded);
        }

        private void _viewAwareStatusService_ViewUnloaded()
        {
            ReleaseLock();
        }

        #region AdjustAssetCommand
        private bool CanExecuteAdjustAssetCommand
        {
            get
            {
                return (IsValid && CurrentAsset != null);
            }
        }
        public SimpleCommand<object, object> AdjustAssetCommand { get; private set; }

        private void ExecuteAdjustAssetCommand()
        {
            try
            {
                // An asset flagged as having gone through a financial year rollover is refused
                // before any adjustment call, and this path keeps the lock and the selection.
                if (CurrentAsset.HasFinYearRollover == true)
                {
                    _messageBoxService.ShowInformation("This Asset has been through and End of Financial Year rollover and cannot be adjusted.");
                    return;
                }
                CurrentClientHelper.ClientFixedAsset.AdjustFixedAssetValue(_currentAsset);
                // Listeners subscribe by this exact message string, so it must match on both
                // sides.
                Mediator.Instance.NotifyColleagues<bool>("FixedAsset.RefreshAssetGrid ", true);

                _messageBoxService.ShowInformation("Asset has been adjusted.");

                // After a successful adjustment the lock is freed and the form cleared for the
                // next asset.
                ReleaseLock();

            }
            catch (Exception ex)
            {
                // Any failure, including one thrown from ReleaseLock, is logged under the UI
                // category and its message shown. If it happens before ReleaseLock runs, the
                // selection and lock stay as they were.
                ExceptionHelper.CheckExceptionType(ex, typeof(GlobalException));
                CurrentClientHelper.ClientAudit.LogException(ex, EventCategory.UI);
                _messageBoxService.ShowError(ex.Message);
            }
        }
        #endregion
        #region CancelCommand
        private bool CanExecuteCancelCommand
        {
            get
            {
                return (true);
            }
        }
        public SimpleCommand<object, object> CancelCommand { get; private set; }

        private void ExecuteCancelCommand()
        {
            try
            {
                // Cancel does no more than release the lock and clear the form; it is always
                // enabled.
                ReleaseLock();
            }
            catch (Exception ex)
            {
                ExceptionHelper.CheckExceptionType(ex, typeof(GlobalException));
                CurrentClientHelper.ClientAudit.LogException(ex, EventCategory.UI);
                _messageBoxService.ShowError(ex.Message);
            }
        }
        #endregion

        #region Helper Methods
        private void ReleaseLock()
        {
            // Uses the loaded lookup's code first and falls back to the typed AssetCode when no
            // lookup is set, e.g. after a lock failure left CurrentAsset empty.
            if (LookupAsset != null)
            {
                CurrentClientHelper.ClientAudit.ReleaseLockByType2(typeof(DOFixedAsset).FullName, _lookupAsset.AssetCode, CurrentUserSession.User.UserID);
            }
            else if (!string.IsNullOrWhiteSpace(AssetCode))
            {
                CurrentClientHelper.ClientAudit.ReleaseLockByType2(typeof(DOFixedAsset).FullName, AssetCode, CurrentUserSession.User.UserID);
            }
            // AssetCode is cleared first, then LookupAsset, whose setter clears CurrentAsset and
            // the child view model when it held an asset. CurrentAsset is then cleared directly
            // for the case where no lookup was set.
            AssetCode = string.Empty;
            LookupAsset = null;
            CurrentAsset = null;
        }

        /// <summary>
        /// Sets up the DepreciationViewModel used to display the Asset Depreciation Accumulated values.
        /// </summary>
        /// <param name="asset">DOFixedAsset</param>
        private void SetupDepreciation(DOFixedAsset asset, DOAssetDepreciation assetDep)
        {
            // A null row, such as from an asset with no depreciation rows, removes the child view
            // model instead of building one.
            if (assetDep == null)
            {
                DepreciationVM = null;
                return;
            }

            // Recalculated book values for this asset and depreciation lookup are written back
            // into the asset and row objects in place, so anything bound to them sees the new
            // purchase value and accumulated depreciation.
            var currentValues = CurrentClientHelper.ClientFixedAsset.CalculateBookValue(asset.AssetID, assetDep.Depreciation.LookupID);
            asset.PurchaseValue = currentValues.OriginalPurchaseValue;
            assetDep.AccumulatedDepreciation = currentValues.AccumDep;

            // The field is assigned directly and a single notification is raised at the end, so
            // bindings switch to the child view model only after its asset, row and purchase date
            // are filled in.
            _depreciationVM = new AssetDepreciationViewModel();
            DepreciationVM.CurrentAsset = asset;
            DepreciationVM.CurrentDepreciation = assetDep;
            DepreciationVM.PurchaseDate = CurrentAsset.PurchaseDate;

            NotifyPropertyChanged(_depreciationVMEventArgs);
        }
        #endregion
    }
}
