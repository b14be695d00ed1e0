/*
 * Lists fixed-asset locations and lets the user add, edit, purge and audit them through dialogs,
 * saving each change through CurrentClientHelper.ClientFixedAsset. Locations loads lazily, so
 * assigning null after a save makes the next read rebuild it from the client, and every assignment
 * also posts an expand message. After add, edit and reorder, the saved object's
 * FixedAssetLocationID is used to reselect the matching entry in the rebuilt list. Two mediator
 * sinks share newLocation: the reorder sink sets it, and the resequence sink acts only once it is
 * set.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows.Threading;

using Cinch;
using MEFedMVVM.ViewModelLocator;
using System.ComponentModel.Composition;
using Infusion.ViewModels;
using Infusion.DataObjects;
using Infusion.DataObjects.FixedAsset;
using Infusion.CommonUtilities.Exceptions;
using Infusion.BFClient;
using Infusion.BFProxy;
using Infusion.CommonUtilities;
using Infusion.CommonUtilities.Helpers;

namespace Infusion.ViewModels
{
    /// <summary>
    /// AssetLocationViewModel provides Asset Location data
    /// </summary>
    /// 
    [ExportViewModel("AssetLocationViewModel")]
    [PartCreationPolicy(CreationPolicy.NonShared)]
    public class AssetLocationViewModel : InfViewModelBase
    {

        #region Data

        /// <summary>
        /// Each add or edit command creates a fresh dialog view model here and disposes it in a
        /// finally block, so between commands the field holds a disposed instance.
        /// </summary>
        public FixedAssetGLCodeViewModel _fixedAssetGLCodeViewModel;

        private DOFixedAssetLocation _selectedAssetLocation;
        /// <summary>
        /// Cached event args, passed to NotifyPropertyChanged by the setter below instead of
        /// building new args on every change.
        /// </summary>
        public static readonly PropertyChangedEventArgs _selectedAssetLocationEventArgs = ObservableHelper.CreateArgs<AssetLocationViewModel>(x => x.SelectedAssetLocation);

        private AddRangeObservableCollection<DOFixedAssetLocation> _locations;
        public static readonly PropertyChangedEventArgs _locationsEventArgs = ObservableHelper.CreateArgs<AssetLocationViewModel>(x => x.Locations);

        #endregion Data

        #region Constructor

        /// <summary>
        /// Edit, purge and audit are enabled only while SelectedAssetLocation is non-null; add is
        /// always enabled.
        /// </summary>
        public AssetLocationViewModel()
        {
            AddFixedAssetLocationCommand = new SimpleCommand<Object, Object>(x => CanExecuteAddFixedAssetLocationCommand, x => ExecuteAddFixedAssetLocationCommand());
            EditFixedAssetLocationCommand = new SimpleCommand<Object, Object>(x => CanExecuteEditFixedAssetLocationCommand, x => ExecuteEditFixedAssetLocationCommand());
            PurgeFixedAssetLocationCommand = new SimpleCommand<Object, Object>(x => CanExecutePurgeFixedAssetLocationCommand, x => ExecutePurgeFixedAssetLocationCommand());
            OpenChangeAuditCommand = new SimpleCommand<Object, Object>(x => CanExecuteOpenChangeAuditCommand, x => ExecuteOpenChangeAuditCommand());
        }

        #endregion Constructor

        #region AddFixedAssetLocationCommand

        /// <summary>
        /// AddFixedAssetLocation command.
        /// </summary>
        private bool CanExecuteAddFixedAssetLocationCommand
        {
            get { return true; }
        }

        public SimpleCommand<Object, Object> AddFixedAssetLocationCommand { get; private set; }

        /// <summary>
        /// Creates a blank location, gives it a sequence after the current last entry, shows it in
        /// a dialog, and saves, reloads and reselects only if the user accepts.
        /// </summary>
        private void ExecuteAddFixedAssetLocationCommand()
        {
            try
            {
                _fixedAssetGLCodeViewModel = new FixedAssetGLCodeViewModel();
                try
                {
                    _fixedAssetGLCodeViewModel.CurrentAssetLocation = CurrentClientHelper.ClientFixedAsset.CreateFixedAssetLocation();
                    _fixedAssetGLCodeViewModel.DisplayName = "Add Asset Location";

                    // Reading Locations may trigger its lazy load. The new sequence is the last
                    // entry's plus 2, so if the last has Sequence 6 the new one gets 8; an empty
                    // list gives 2.
                    DOFixedAssetLocation lastLoc = Locations.LastOrDefault();

                    if (lastLoc != null)
                    {
                        _fixedAssetGLCodeViewModel.CurrentAssetLocation.Sequence = (lastLoc.Sequence + 2);
                    }
                    else
                    {
                        _fixedAssetGLCodeViewModel.CurrentAssetLocation.Sequence = 2;
                    }

                    // ShowDialog returns a nullable bool, and only an explicit true saves; false
                    // or null discards the new location.
                    bool? result = _uiVisualizerService.ShowDialog("Common.GenericWindow", _fixedAssetGLCodeViewModel);

                    if (result == true)
                    {
                        DOFixedAssetLocation newAsset = CurrentClientHelper.ClientFixedAsset.SaveFixedAssetLocation(_fixedAssetGLCodeViewModel.CurrentAssetLocation);

                        // Clearing the field makes the next read of Locations rebuild the list
                        // from the client, so the lookup below can find the saved row.
                        Locations = null;

                        //notify related citizens of changes 
                        Mediator.Instance.NotifyColleagues<DOFixedAssetLocation>("FixedAsset.LocationsAddedMessage",
                                                                        newAsset);

                        //select the new one
                        SelectedAssetLocation = Locations.FirstOrDefault(x => x.FixedAssetLocationID == newAsset.FixedAssetLocationID);
                    }
                }
                finally
                {
                    // Runs whether the dialog was accepted, cancelled or the save threw; the
                    // exception then reaches the outer catch.
                    _fixedAssetGLCodeViewModel.Dispose();
                }
            }
            catch (ValidationException validationException)
            {
                // Validation failures only show their message and are not logged, unlike the
                // general catch below.
                _messageBoxService.ShowError(validationException.Message);
            }
            catch (Exception ex)
            {
                // Other exceptions go through CheckExceptionType, are logged under
                // EventCategory.Logic, then shown with the command name as a prefix.
                ExceptionHelper.CheckExceptionType(ex, typeof(GlobalException));
                CurrentClientHelper.ClientAudit.LogException(ex, EventCategory.Logic);
                _messageBoxService.ShowError("AddFixedAssetLocationCommand Error:" + ex.Message);
            }
        }

        #endregion AddFixedAssetLocationCommand

        #region EditFixedAssetLocationCommand

        /// <summary>
        /// EditFixedAssetLocationCommand command.
        /// </summary>
        private bool CanExecuteEditFixedAssetLocationCommand
        {
            get { return SelectedAssetLocation != null; }
        }

        public SimpleCommand<Object, Object> EditFixedAssetLocationCommand { get; private set; }

        /// <summary>
        /// Passes the selected object itself as CurrentAssetLocation, then saves, reloads and
        /// reselects by FixedAssetLocationID if the dialog returns true.
        /// </summary>
        private void ExecuteEditFixedAssetLocationCommand()
        {
            // Created before the try, so the finally block always has an instance to dispose.
            _fixedAssetGLCodeViewModel = new FixedAssetGLCodeViewModel();
            try
            {
                _fixedAssetGLCodeViewModel.CurrentAssetLocation = SelectedAssetLocation;
                _fixedAssetGLCodeViewModel.DisplayName = "Edit Asset Location";

                bool? result = _uiVisualizerService.ShowDialog("Common.GenericWindow", _fixedAssetGLCodeViewModel);

                if (result == true)
                {
                    // No mediator message is sent for edits, unlike add and purge.
                    DOFixedAssetLocation newLocation = CurrentClientHelper.ClientFixedAsset.SaveFixedAssetLocation(_fixedAssetGLCodeViewModel.CurrentAssetLocation);

                    Locations = null;

                    //select the new one
                    SelectedAssetLocation = Locations.FirstOrDefault(x => x.FixedAssetLocationID == newLocation.FixedAssetLocationID);
                }
            }
            catch (ValidationException validationException)
            {
                _messageBoxService.ShowError(validationException.Message);
            }
            catch (Exception ex)
            {
                ExceptionHelper.CheckExceptionType(ex, typeof(GlobalException));
                CurrentClientHelper.ClientAudit.LogException(ex, EventCategory.Logic);
                _messageBoxService.ShowError(ex.Message);
            }
            finally
            {
                _fixedAssetGLCodeViewModel.Dispose();
            }
        }

        #endregion EditFixedAssetLocationCommand

        #region PurgeFixedAssetLocationCommand

        private bool CanExecutePurgeFixedAssetLocationCommand
        {
            get { return SelectedAssetLocation != null; }
        }

        public SimpleCommand<Object, Object> PurgeFixedAssetLocationCommand { get; private set; }

        /// <summary>
        /// Purges the selected location, reloads the list and sends the purged object on
        /// FixedAsset.LocationsAddedMessage, the same message add sends.
        /// </summary>
        private void ExecutePurgeFixedAssetLocationCommand()
        {
            try
            {
                // Delete it
                CurrentClientHelper.ClientFixedAsset.PurgeFixedAssetLocation(SelectedAssetLocation);

                // SelectedAssetLocation is not cleared, so it still refers to the purged object
                // when the notification below passes it on.
                Locations = null;

                //notify related citizens of changes 
                Mediator.Instance.NotifyColleagues<DOFixedAssetLocation>("FixedAsset.LocationsAddedMessage",
                                                                SelectedAssetLocation);
            }
            catch (Exception ex)
            {
                // Unlike add and edit, there is no separate ValidationException branch, so every
                // failure is logged and shown with the prefix.
                ExceptionHelper.CheckExceptionType(ex, typeof(GlobalException));
                CurrentClientHelper.ClientAudit.LogException(ex, EventCategory.Logic);

                _messageBoxService.ShowError("PurgeFixedAssetLocationCommand Error:" + ex.Message);
            }

        }

        #endregion PurgeFixedAssetLocationCommand

        #region OpenChangeAuditCommand

        /// <summary>
        /// OpenChangeAuditCommand command.
        /// </summary>
        private bool CanExecuteOpenChangeAuditCommand
        {
            get { return SelectedAssetLocation != null; }
        }

        public SimpleCommand<Object, Object> OpenChangeAuditCommand { get; private set; }

        /// <summary>
        /// Opens the change-audit dialog for the selected location's ID; the dialog result is
        /// ignored.
        /// </summary>
        private void ExecuteOpenChangeAuditCommand()
        {
            try
            {
                ChangeAuditViewModel cavm = new ChangeAuditViewModel
                {
                    SelectedEntity = SelectedAssetLocation,
                    Entity = InfusionEntity.FixedAssetLocation,
                    EntityId = SelectedAssetLocation.FixedAssetLocationID
                };

                _uiVisualizerService.ShowDialog("Common.GenericWindow", cavm);
            }
            catch (Exception ex)
            {
                ExceptionHelper.CheckExceptionType(ex, typeof(GlobalException));
                _messageBoxService.ShowError(ex.Message);
                CurrentClientHelper.ClientAudit.LogException(ex, EventCategory.Logic);
            }
        }



        #endregion OpenChangeAuditCommand

        #region public properties

        /// <summary>
        /// SelectedAssetLocation 
        /// </summary>
        public DOFixedAssetLocation SelectedAssetLocation
        {
            get { return _selectedAssetLocation; }
            set
            {
                // Assigning the same value returns early, so no PropertyChanged is raised and
                // command state does not refresh.
                if (_selectedAssetLocation == value)
                    return;
                _selectedAssetLocation = value;
                NotifyPropertyChanged(_selectedAssetLocationEventArgs);
            }
        }

        /// <summary>
        /// Locations
        /// </summary>
        public AddRangeObservableCollection<DOFixedAssetLocation> Locations
        {
            // On first read, or after the field is set to null, loads all locations and keeps only
            // those with ParentID 0 and a nonzero FixedAssetLocationID.
            get
            {
                if (_locations == null)
                {
                    // Assigning through the property rather than the field raises PropertyChanged
                    // and queues the expand message.
                    this.Locations = new AddRangeObservableCollection<DOFixedAssetLocation>(
                        CurrentClientHelper.ClientFixedAsset.GetFixedAssetLocationsFull(false)
                            .FindAll(x => x.ParentID == 0 && x.FixedAssetLocationID != 0));
                }

                return _locations;
            }
            set
            {
                // Repeated assignment of the same instance, including null over null, is ignored
                // and posts no expand message.
                if (_locations == value) return;

                _locations = value;
                NotifyPropertyChanged(_locationsEventArgs);

                // Telerik 12337 - Asset Locations not loading at app start, have to 
                // manually click to expand. Uses this hokey workaround...
                Dispatcher.CurrentDispatcher.BeginInvoke(new Action(() =>
                {
                    // Posted with BeginInvoke at DispatcherPriority.Loaded on the calling thread's
                    // dispatcher, so it runs after the current work and higher-priority layout and
                    // render finish. Setting the property to null also posts this message.
                    Mediator.Instance.NotifyColleagues<bool>("FixedAsset.AssetLocationsExpand", true);
                }), DispatcherPriority.Loaded);
            }
        }

        #endregion public properties

        #region Mediator event handlers
        /// <summary>
        /// Set by the reorder sink. The resequence sink does nothing until it is non-null and
        /// reselects by its ID.
        /// </summary>
        private DOFixedAssetLocation newLocation;

        [MediatorMessageSink("FixedAsset.ReorderAssetLocations")]
        private void FixedAsset_ReorderAssetLocationsMessageSink(IDOSequence seqObject)
        {
            // The as cast yields null if the message carries an IDOSequence that is not a
            // DOFixedAssetLocation.
            newLocation = CurrentClientHelper.ClientFixedAsset.SaveFixedAssetLocation(seqObject as DOFixedAssetLocation);

            // Refills the existing collection with Clear and AddRange instead of replacing it, so
            // the bound instance stays the same and the setter's notification and expand message
            // do not fire.
            Locations.Clear();
            Locations.AddRange(
                CurrentClientHelper.ClientFixedAsset.GetFixedAssetLocationsFull(false)
                    .FindAll(x => x.ParentID == 0 && x.FixedAssetLocationID != 0));
            SelectedAssetLocation = Locations.FirstOrDefault(x => x.FixedAssetLocationID == newLocation.FixedAssetLocationID);
        }

        [MediatorMessageSink("FixedAsset.ResequenceAssetLocations")]
        private void FixedAsset_ResequenceAssetLocationsMessageSink(List<DOFixedAssetLocation> locs)
        {
            // The wait cursor is held for the whole save and reload and released when the using
            // block exits.
            using (new Helpers.WaitCursor())
            {
                // Without a prior reorder, newLocation is null, and the list is neither saved nor
                // reloaded.
                if (newLocation != null)
                {
                    // Saves the whole list in one call, then refills in place and reselects the
                    // location from the last reorder.
                    CurrentClientHelper.ClientFixedAsset.SaveFixedAssetLocations(locs);
                    Locations.Clear();
                    Locations.AddRange(
                        CurrentClientHelper.ClientFixedAsset.GetFixedAssetLocationsFull(false)
                            .FindAll(x => x.ParentID == 0 && x.FixedAssetLocationID != 0));
                    SelectedAssetLocation = Locations.FirstOrDefault(x => x.FixedAssetLocationID == newLocation.FixedAssetLocationID);
                }
            }
        }
        #endregion
    }
}
