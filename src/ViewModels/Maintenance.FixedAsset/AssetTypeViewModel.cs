/*
 * Keeps the top-level fixed asset types in an observable list for a view and runs the add, edit,
 * delete and change-audit commands on them. Each change goes through the client fixed asset
 * service, after which the list is reloaded from the service rather than patched by hand. Add and
 * edit open a FixedAssetGLCodeViewModel in a generic dialog and save only when the dialog returns
 * true. Mediator messages link it to other view models: it sends expand and types-changed messages
 * and receives reorder and resequence messages. The resequence sink reselects the type saved by
 * the reorder sink, so the reorder message has to be handled first.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.ComponentModel.Composition;
using System.Linq;
using System.Windows;
using Cinch;
using Infusion.BFProxy;
using Infusion.CommonUtilities;
using Infusion.CommonUtilities.Exceptions;
using Infusion.CommonUtilities.Helpers;
using Infusion.DataObjects;
using System.Windows.Threading;
using Infusion.DataObjects.FixedAsset;
using Infusion.ViewModels.Helpers;
using MEFedMVVM.ViewModelLocator;

namespace Infusion.ViewModels
{
    /// <summary>
    /// NonShared makes MEF create a new instance for each import, and ExportViewModel registers the
    /// class with the MEFedMVVM locator under this name.
    /// </summary>
    [PartCreationPolicy(CreationPolicy.NonShared)]
    [ExportViewModel("AssetTypeViewModel")]
    public class AssetTypeViewModel : InfViewModelBase
    {
        /// <summary>
        /// Holds the dialog view model from the last add or edit; each command creates a new one
        /// and disposes it when its using block ends.
        /// </summary>
        public FixedAssetGLCodeViewModel _fixedAssetGLCodeViewModel;

        #region Public Properties

        #region AssetTypes
        /// <summary>
        /// Null means the list must be reloaded: the getter refills it on its next read, so the
        /// commands assign null to force a reload.
        /// </summary>
        private AddRangeObservableCollection<DOFixedAssetType> _assetTypes;
        public static readonly PropertyChangedEventArgs _assetTypesEventArgs = ObservableHelper.CreateArgs<AssetTypeViewModel>(x => x.AssetTypes);
        public AddRangeObservableCollection<DOFixedAssetType> AssetTypes
        {
            get
            {
                if (_assetTypes == null)
                {
                    // Only root types (ParentID 0) are kept, and ID 0 is left out; assigning
                    // through the setter also raises the change notification and queues the expand
                    // message.
                    AssetTypes = new AddRangeObservableCollection<DOFixedAssetType>(CurrentClientHelper.ClientFixedAsset.GetFixedAssetTypesFull(false).FindAll(x => x.ParentID == 0 && x.FixedAssetTypeID != 0));
                }
                return _assetTypes;
            }
            set
            {
                if (_assetTypes == value) return;
                _assetTypes = value;
                NotifyPropertyChanged(_assetTypesEventArgs);
                // The expand message is queued at Loaded priority so the view can first apply the
                // new list; it is also queued when the field is set to null.
                Dispatcher.CurrentDispatcher.BeginInvoke((System.Action)(() => Mediator.Instance.NotifyColleagues("FixedAsset.AssetTypesExpand", true)), DispatcherPriority.Loaded);
            }
        }

        #endregion

        #region SelectedAssetType

        private DOFixedAssetType _selectedAssetType;
        public static readonly PropertyChangedEventArgs _selectedAssetTypeEventArgs = ObservableHelper.CreateArgs<AssetTypeViewModel>(x => x.SelectedAssetType);
        public DOFixedAssetType SelectedAssetType
        {
            get { return _selectedAssetType; }
            set
            {
                // Skips the notification when the same reference is assigned again.
                if (_selectedAssetType == value)
                    return;
                _selectedAssetType = value;
                NotifyPropertyChanged(_selectedAssetTypeEventArgs);
            }
        }

        #endregion

        #endregion

        #region Constructor

        public AssetTypeViewModel()
        {
            AddFixedAssetTypeCommand = new SimpleCommand<object, object>(x => CanExecuteAddFixedAssetTypeCommand,
                                                           x => ExecuteAddFixedAssetTypeCommand());
            EditFixedAssetTypeCommand = new SimpleCommand<object, object>(x => CanExecuteEditFixedAssetTypeCommand,
                                                            x => ExecuteEditFixedAssetTypeCommand());
            PurgeFixedAssetTypeCommand = new SimpleCommand<object, object>(x => CanExecutePurgeFixedAssetTypeCommand,
                                                             x => ExecutePurgeFixedAssetTypeCommand());
            OpenChangeAuditCommand = new SimpleCommand<object, object>(x => CanExecuteOpenChangeAuditCommand,
                                                         x => ExecuteOpenChangeAuditCommand());


            // Reading AssetTypes here runs the lazy load, so the list is filled and the expand
            // message queued when the view model is built.
            var assetTypes = AssetTypes.Count();
        }

        #endregion

        #region Commands

        #region AddFixedAssetTypeCommand
        /// <summary>
        /// Adding needs no selection, unlike the other three commands, which need
        /// SelectedAssetType.
        /// </summary>
        private bool CanExecuteAddFixedAssetTypeCommand
        {
            get { return true; }
        }

        public SimpleCommand<object, object> AddFixedAssetTypeCommand { get; private set; }

        private void ExecuteAddFixedAssetTypeCommand()
        {
            _fixedAssetGLCodeViewModel = new FixedAssetGLCodeViewModel();
            using (_fixedAssetGLCodeViewModel)
            {
                try
                {
                    _fixedAssetGLCodeViewModel.CurrentAssetType = CurrentClientHelper.ClientFixedAsset.CreateFixedAssetType();
                    // A new type goes after the last root type, two sequence steps later: if the
                    // last has Sequence 6, the new one gets 8, and an empty list gives 2. This
                    // reads the backing field, which the constructor has already loaded.
                    var lastType = _assetTypes.LastOrDefault();
                    if (lastType != null)
                        _fixedAssetGLCodeViewModel.CurrentAssetType.Sequence = lastType.Sequence + 2;
                    else
                        _fixedAssetGLCodeViewModel.CurrentAssetType.Sequence = 2;
                    _fixedAssetGLCodeViewModel.DisplayName = "Add Asset Type";
                    var result = _uiVisualizerService.ShowDialog("Common.GenericWindow", _fixedAssetGLCodeViewModel);
                    // ShowDialog returns a nullable bool, so a dialog closed with false or null
                    // skips the save.
                    if (result != true) return;
                    // The second argument tells the save whether the type has a parent.
                    _fixedAssetGLCodeViewModel.CurrentAssetType = CurrentClientHelper.ClientFixedAsset.SaveFixedAssetType(_fixedAssetGLCodeViewModel.CurrentAssetType,
                        _fixedAssetGLCodeViewModel.CurrentAssetType.ParentID != 0);
                    AssetTypes = null;
                    // The selection is looked up in the reloaded root list, so a saved type with a
                    // parent matches nothing and the selection becomes null.
                    SelectedAssetType = AssetTypes.FirstOrDefault(x => x.FixedAssetTypeID == _fixedAssetGLCodeViewModel.CurrentAssetType.FixedAssetTypeID);
                    Mediator.Instance.NotifyColleagues("FixedAsset.TypesChangedMessage", _fixedAssetGLCodeViewModel.CurrentAssetType);
                }
                catch (ValidationException ex)
                {
                    // Validation failures only show their message; other exceptions go through the
                    // check and are also logged.
                    _messageBoxService.ShowError(ex.Message);
                }
                catch (Exception ex)
                {
                    ExceptionHelper.CheckExceptionType(ex, typeof(GlobalException));
                    CurrentClientHelper.ClientAudit.LogException(ex, EventCategory.UserInterfaceException);
                    _messageBoxService.ShowError(ex.Message);
                }
            }
        }
        #endregion

        #region EditFixedAssetTypeCommand

        private bool CanExecuteEditFixedAssetTypeCommand
        {
            get { return _selectedAssetType != null; }
        }

        public SimpleCommand<object, object> EditFixedAssetTypeCommand { get; private set; }

        private void ExecuteEditFixedAssetTypeCommand()
        {
            _fixedAssetGLCodeViewModel = new FixedAssetGLCodeViewModel();
            using (_fixedAssetGLCodeViewModel)
            {
            try
            {
                // The dialog edits the record loaded again by ID, not the list item that is
                // selected.
                _fixedAssetGLCodeViewModel.CurrentAssetType = CurrentClientHelper.ClientFixedAsset.GetFixedAssetTypeByID(SelectedAssetType.FixedAssetTypeID);
                _fixedAssetGLCodeViewModel.DisplayName = "Edit Asset Type";
                var result = _uiVisualizerService.ShowDialog("Common.GenericWindow", _fixedAssetGLCodeViewModel);
                if (result != true) return;
                _fixedAssetGLCodeViewModel.CurrentAssetType = CurrentClientHelper.ClientFixedAsset.SaveFixedAssetType(_fixedAssetGLCodeViewModel.CurrentAssetType,
                    _fixedAssetGLCodeViewModel.CurrentAssetType.ParentID != 0);
                // Reloading replaces every item, so the selection is found again by ID in the new
                // list.
                AssetTypes = null;
                SelectedAssetType = AssetTypes.FirstOrDefault(x => x.FixedAssetTypeID == _fixedAssetGLCodeViewModel.CurrentAssetType.FixedAssetTypeID);
            }
            catch (ValidationException ex)
            {
                _messageBoxService.ShowError(ex.Message);
            }
            catch (Exception ex)
            {
                ExceptionHelper.CheckExceptionType(ex, typeof(GlobalException));
                CurrentClientHelper.ClientAudit.LogException(ex, EventCategory.UserInterfaceException);
                _messageBoxService.ShowError(ex.Message);
            }
            }
        }

        #endregion

        #region PurgeFixedAssetTypeCommand

        private bool CanExecutePurgeFixedAssetTypeCommand
        {
            get { return _selectedAssetType != null; }
        }

        public SimpleCommand<object, object> PurgeFixedAssetTypeCommand { get; private set; }

        private void ExecutePurgeFixedAssetTypeCommand()
        {
            try
            {
                bool doPurge = true;

                // The warning about children is shown only when the type has children; any answer
                // but Yes stops the delete.
                if (SelectedAssetType.HasChildren)
                {
                    if (_messageBoxService.ShowYesNo(
                        "The selected Asset Type contains children Types. Continuing will automatically reassign these." +
                            Environment.NewLine + "Would you like to continue?", CustomDialogIcons.Question) != CustomDialogResults.Yes)
                    {
                        doPurge = false;
                    }
                }
                // This confirmation is asked in every case, even after the first prompt was
                // declined; only a No answer stops the delete.
                if (_messageBoxService.ShowYesNo("Are you sure you wish to delete this Fixed Asset Type?", CustomDialogIcons.Question) == CustomDialogResults.No)
                {
                    doPurge = false;
                }

                if (doPurge)
                {
                    if (SelectedAssetType.HasChildren)
                    {
                        // Each child moves up one level to the parent of the deleted type and is
                        // saved before the delete, so no child is left pointing at it.
                        foreach (DOFixedAssetType type in SelectedAssetType.Children)
                        {
                            type.ParentID = SelectedAssetType.ParentID;
                            CurrentClientHelper.ClientFixedAsset.SaveFixedAssetType(type, true);
                        }
                    }
                    CurrentClientHelper.ClientFixedAsset.PurgeFixedAssetType(SelectedAssetType);
                    AssetTypes = null;
                    // SelectedAssetType still refers to the deleted type when the message is sent.
                    Mediator.Instance.NotifyColleagues("FixedAsset.TypesChangedMessage", SelectedAssetType);

                }
            }
            catch (ValidationException ex)
            {
                // A validation failure here is shown as a warning, not as an error.
                _messageBoxService.ShowWarning(ex.Message);
            }
            catch (Exception ex)
            {
                ExceptionHelper.CheckExceptionType(ex, typeof(GlobalException));
                CurrentClientHelper.ClientAudit.LogException(ex, EventCategory.UserInterfaceException);
                _messageBoxService.ShowError(ex.Message);
            }
        }

        #endregion

        #region OpenChangeAuditCommand

        private bool CanExecuteOpenChangeAuditCommand
        {
            get { return _selectedAssetType != null; }
        }

        public SimpleCommand<object, object> OpenChangeAuditCommand { get; private set; }

        private void ExecuteOpenChangeAuditCommand()
        {
            try
            {
                // The audit dialog gets the entity kind and ID so it can find the change history
                // of the selected type; its result is not used.
                var changeAuditViewModel = new ChangeAuditViewModel();
                changeAuditViewModel.SelectedEntity = SelectedAssetType;
                changeAuditViewModel.Entity = InfusionEntity.FixedAssetType;
                changeAuditViewModel.EntityId = SelectedAssetType.FixedAssetTypeID;
                _uiVisualizerService.ShowDialog("Common.GenericWindow", changeAuditViewModel);
            }
            catch (Exception ex)
            {
                ExceptionHelper.CheckExceptionType(ex, typeof(GlobalException));
                _messageBoxService.ShowError(ex.Message);
                CurrentClientHelper.ClientAudit.LogException(ex, EventCategory.UserInterfaceException);
            }
        }

        #endregion

        #endregion

        #region Messaging

        /// <summary>
        /// Saves the whole list of types in one call, then refills the existing collection in
        /// place, so the AssetTypes setter does not run.
        /// </summary>
        [MediatorMessageSink("FixedAsset.ResequenceAssetTypes")]
        private void FixedAsset_ResequenceAssetTypesMessageSink(List<DOFixedAssetType> types)
        {
            using (new WaitCursor())
            {
                CurrentClientHelper.ClientFixedAsset.SaveFixedAssetTypes(types);
                AssetTypes.Clear();
                AssetTypes.AddRange(CurrentClientHelper.ClientFixedAsset.GetFixedAssetTypesFull(false).FindAll(x => x.ParentID == 0 && x.FixedAssetTypeID != 0));
                // Sent directly because the setter, which would queue this message, was not used.
                Mediator.Instance.NotifyColleagues("FixedAsset.AssetTypesExpand", true);
                // Reselects the type last saved by the reorder sink through newType, so it relies
                // on that sink having run first.
                SelectedAssetType = AssetTypes.FirstOrDefault(x => x.FixedAssetTypeID == newType.FixedAssetTypeID);
            }
        }

        /// <summary>
        /// Set by the reorder sink to the type it saved, and read by the resequence sink to restore
        /// the selection.
        /// </summary>
        private DOFixedAssetType newType;
        [MediatorMessageSink("FixedAsset.ReorderAssetTypes")]
        private void FixedAsset_ReorderAssetTypesMessageSink(IDOSequence seqObject)
        {
            
            // The list is refilled once before the save and again after it; only the save and the
            // second refill run under the wait cursor.
            AssetTypes.Clear();
            AssetTypes.AddRange(CurrentClientHelper.ClientFixedAsset.GetFixedAssetTypesFull(false).FindAll(x => x.ParentID == 0 && x.FixedAssetTypeID != 0));

            using (new WaitCursor())
            {
                // The object is cast to DOFixedAssetType, saved with a flag telling whether it has
                // a parent, and the saved result is kept in newType.
                newType = CurrentClientHelper.ClientFixedAsset.SaveFixedAssetType(seqObject as DOFixedAssetType, (seqObject as DOFixedAssetType).ParentID != 0);
                AssetTypes.Clear();
                AssetTypes.AddRange(CurrentClientHelper.ClientFixedAsset.GetFixedAssetTypesFull(false).FindAll(x => x.ParentID == 0 && x.FixedAssetTypeID != 0));
            }
            
        }
        #endregion
    }
}
