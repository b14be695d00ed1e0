using System;
using System.Collections.Generic;
using System.Linq;
using System.ComponentModel;
using System.Windows.Data;
using System.Collections.ObjectModel;
using Infusion.BFProxy;
using Infusion.DataObjects.FixedAsset;
using Infusion.CommonUtilities;
using Cinch;
using Infusion.ViewModels.Helpers;
using MEFedMVVM.ViewModelLocator;
using System.ComponentModel.Composition;

namespace Infusion.ViewModels
{
    [PartCreationPolicy(CreationPolicy.NonShared)]
    [ExportViewModel("AssetTypeLocationViewModel")]
    public class AssetTypeLocationViewModel : InfViewModelBase
    {
        ICollectionView _cvAssetTypes;
        public FixedAssetGLCodeViewModel _fixedAssetGLCodeViewModel;

        public AssetTypeLocationViewModel()
        {
            EditFixedAssetTypeLocCommand = new SimpleCommand<object, object>(
            x => CanExecuteEditFixedAssetTypeLocCommand,
            x => ExecuteEditFixedAssetTypeLocCommand());
        }

        #region Commands

        private bool CanExecuteEditFixedAssetTypeLocCommand
        {
            get
            {
                return SelectedAssetType != null;
            }
        }

        public SimpleCommand<object, object> EditFixedAssetTypeLocCommand { get; private set; }
        private void ExecuteEditFixedAssetTypeLocCommand()
        {
            _fixedAssetGLCodeViewModel = new FixedAssetGLCodeViewModel();
            try
            {
                _fixedAssetGLCodeViewModel.CurrentGLCode = AssetTypeLocations.CurrentItem as DOFixedAssetGLCode;
                _fixedAssetGLCodeViewModel.DisplayName = "Edit G/L Codes";
                _fixedAssetGLCodeViewModel.AssetLocationDescription = ((DOFixedAssetTypeLoc)AssetTypeLocations.CurrentItem).Description;
                _fixedAssetGLCodeViewModel.AssetTypeDescription = SelectedAssetType.Description;
                bool? result = _uiVisualizerService.ShowDialog("Common.GenericWindow", _fixedAssetGLCodeViewModel);
                if (result.HasValue && result.Value)
                {
                    DOFixedAssetTypeLoc typeLoc = CurrentClientHelper.ClientFixedAsset.SaveFixedAssetTypeLocation((DOFixedAssetTypeLoc)AssetTypeLocations.CurrentItem);
                    AssetTypeLocations = null;
                    AssetTypeLocations = CollectionViewSource.GetDefaultView(
                    new ObservableCollectionWrapper<DOFixedAssetTypeLoc>(
                        CurrentClientHelper.ClientFixedAsset.GetFixedAssetTypeLocations(SelectedAssetType.FixedAssetTypeID)));
                    AssetTypeLocations.MoveCurrentTo(
                        ((IList<DOFixedAssetTypeLoc>)AssetTypeLocations.SourceCollection).FirstOrDefault(x => x.Description.Equals(typeLoc.Description)));
                }
            }
            catch (CommonUtilities.Exceptions.ValidationException ve)
            {
                _messageBoxService.ShowError(ve.Message);
            }
            catch (Exception ex)
            {
                CommonUtilities.Exceptions.ExceptionHelper.CheckExceptionType(ex, typeof(CommonUtilities.Exceptions.GlobalException));
                CurrentClientHelper.ClientAudit.LogException(ex, EventCategory.SystemConfig);
                _messageBoxService.ShowError(ex.Message);
            }
            finally
            {
                _fixedAssetGLCodeViewModel.Dispose();
            }
        }
        #endregion

        #region Public Properties

        public static readonly PropertyChangedEventArgs _selectedAssetTypeEventArgs =
            ObservableHelper.CreateArgs<AssetTypeLocationViewModel>(x => x.SelectedAssetType);
        DOFixedAssetType _selectedAssetType;
        public DOFixedAssetType SelectedAssetType
        {
            get { return _selectedAssetType; }
            set
            {
                if (_selectedAssetType == value)
                    return;
                _selectedAssetType = value;
                NotifyPropertyChanged(_selectedAssetTypeEventArgs);
            }
        }

        public static readonly PropertyChangedEventArgs _assetTypesEventArgs =
            ObservableHelper.CreateArgs<AssetTypeLocationViewModel>(x => x.AssetTypes);
        ObservableCollection<DOFixedAssetType> _assetTypes;
        public ObservableCollection<DOFixedAssetType> AssetTypes
        {
            get
            {
                if (_assetTypes == null)
                {
                    AssetTypes = new ObservableCollection<DOFixedAssetType>(CurrentClientHelper.ClientFixedAsset.GetFixedAssetTypes(false));
                }
                return _assetTypes;
            }
            set
            {
                if (_assetTypes == value)
                    return;

                _assetTypes = value;

                if (_assetTypes != null)
                {
                    this._cvAssetTypes = CollectionViewSource.GetDefaultView(_assetTypes);
                    this._cvAssetTypes.CurrentChanged -= new EventHandler(_cvAssetTypes_CurrentChanged);
                    this._cvAssetTypes.CurrentChanged += new EventHandler(_cvAssetTypes_CurrentChanged);
                    TypeChanged(_cvAssetTypes.CurrentItem as DOFixedAssetType);
                }

                NotifyPropertyChanged(_assetTypesEventArgs);
            }
        }

        void _cvAssetTypes_CurrentChanged(object sender, EventArgs e)
        {
            ListCollectionView view = sender as ListCollectionView;
            TypeChanged((DOFixedAssetType)view.CurrentItem);
        }

        private void TypeChanged(DOFixedAssetType type)
        {
            SelectedAssetType = type;
            if (SelectedAssetType != null)
            {
                AssetTypeLocations = CollectionViewSource.GetDefaultView(
                new ObservableCollectionWrapper<DOFixedAssetTypeLoc>(
                    CurrentClientHelper.ClientFixedAsset.GetFixedAssetTypeLocations(SelectedAssetType.FixedAssetTypeID)));
                AssetTypeLocations.MoveCurrentToPosition(0);
            }
            else
            {
                AssetTypeLocations = null;
            }
        }

        public static readonly PropertyChangedEventArgs _assetTypeLocationsEventArgs =
            ObservableHelper.CreateArgs<AssetTypeLocationViewModel>(x => x.AssetTypeLocations);
        ICollectionView _assetTypeLocations;
        public ICollectionView AssetTypeLocations
        {
            get { return _assetTypeLocations; }
            set
            {
                if (_assetTypeLocations == value)
                    return;
                _assetTypeLocations = value;
                NotifyPropertyChanged(_assetTypeLocationsEventArgs);
            }
        }

        #endregion

        #region Mediator Methods

        [MediatorMessageSink("FixedAsset.TypesChangedMessage")]
        void FixedAssetTypesChangedMessageSink(DOFixedAssetType type)
        {
            AssetTypes = null;
        }

        [MediatorMessageSink("FixedAsset.LocationsAddedMessage")]
        void FixedAssetLocationsAddedMessageSink(DOFixedAssetLocation location)
        {
            if (SelectedAssetType != null)
            {
                AssetTypeLocations = CollectionViewSource.GetDefaultView(
                new ObservableCollectionWrapper<DOFixedAssetTypeLoc>(
                    CurrentClientHelper.ClientFixedAsset.GetFixedAssetTypeLocations(SelectedAssetType.FixedAssetTypeID)));
            }
        }

        #endregion
    }
}
