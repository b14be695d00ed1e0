/*
 * Drives the fixed-asset reconciliation screen. On construction it loads the reconciliation
 * already in progress from the fixed-asset client, or creates a new one and sets CreateNewRec when
 * none exists. Commands then run a flow of start (dialog, save, load enrolled users and
 * outstanding locations, enrol a staff member at the selected location), count entry and save, and
 * finally commit or cancel, which close the workspace and unregister from the Mediator. Setting
 * CurrentRecUser is the hub of the shared state: it refreshes EnrolledUsers and
 * LocationsOutstanding and reloads RecAssets, whose setter rebuilds RecAssetView. The view model
 * registers with the Mediator in StartReconciliation, so Mediator messages reach the sink methods
 * from then until it unregisters on close or dispose.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.ComponentModel;
using System.Windows.Data;
using Cinch;
using Infusion.CommonUtilities;
using Infusion.CommonUtilities.Exceptions;
using Infusion.CommonUtilities.Helpers;
using Infusion.ViewModels.Helpers;
using MEFedMVVM.ViewModelLocator;
using Infusion.BFProxy;
using Infusion.DataObjects;
using Infusion.DataObjects.FixedAsset;
using Infusion.DataObjects.Staff;

namespace Infusion.ViewModels
{
    /// <summary>
    ///  ViewModel for AssetReconciliationViewModel
    /// </summary>
    [ExportViewModel("AssetReconciliationViewModel", true)]
    public class AssetReconciliationViewModel : InfViewModelBase
    {
        /// <summary>
        /// Backing field for CurrentReconciliation; EnrolUser and the CurrentRecUser setter also
        /// read it directly rather than through the property.
        /// </summary>
        DOFixedAssetReconciliation _assetReconciliation;
        /// <summary>
        /// Each property keeps one static PropertyChangedEventArgs, built once from a property
        /// lambda and reused by NotifyPropertyChanged on every change.
        /// </summary>
        public static readonly PropertyChangedEventArgs _assetReconciliationEventArgs = ObservableHelper.CreateArgs<AssetReconciliationViewModel>(x => x.CurrentReconciliation);

        /// <summary>
        /// Starts true and is changed only through its setter, which this class never calls itself.
        /// </summary>
        bool _isSingle = true;
        public static readonly PropertyChangedEventArgs _isSingleEventArgs = ObservableHelper.CreateArgs<AssetReconciliationViewModel>(x => x.IsSingle);


        List<DOFixedAssetLocation> _locations;
        public static readonly PropertyChangedEventArgs _locationsEventArgs = ObservableHelper.CreateArgs<AssetReconciliationViewModel>(x => x.Locations);

        DOFixedAssetLocation _selectedLocation;
        public static readonly PropertyChangedEventArgs _selectedLocationEventArgs = ObservableHelper.CreateArgs<AssetReconciliationViewModel>(x => x.SelectedLocation);


        DOFixedAssetRecUser _currentRecUser;
        public static readonly PropertyChangedEventArgs _currentRecUserEventArgs = ObservableHelper.CreateArgs<AssetReconciliationViewModel>(x => x.CurrentRecUser);

        bool _createNewRec;
        public static readonly PropertyChangedEventArgs _createNewRecEventArgs = ObservableHelper.CreateArgs<AssetReconciliationViewModel>(x => x.CreateNewRec);


        List<DOFixedAssetRecUser> _enrolledUsers;
        public static readonly PropertyChangedEventArgs _enrolledUsersEventArgs = ObservableHelper.CreateArgs<AssetReconciliationViewModel>(x => x.EnrolledUsers);

        /// <summary>
        /// Starts as an empty list rather than null, so ShowLocations reads false before the first
        /// load.
        /// </summary>
        List<DOFixedAssetLocation> _locationsOutstanding = new List<DOFixedAssetLocation>();
        public static readonly PropertyChangedEventArgs _locationsOutstandingEventArgs = ObservableHelper.CreateArgs<AssetReconciliationViewModel>(x => x.LocationsOutstanding);

        /// <summary>
        /// True only when two or more locations are outstanding; zero or one gives false. It has no
        /// setter, so the LocationsOutstanding setter raises its change notice.
        /// </summary>
        public bool ShowLocations { get { return LocationsOutstanding != null && LocationsOutstanding.Count > 1; } }
        public static readonly PropertyChangedEventArgs _showLocationsEventArgs = ObservableHelper.CreateArgs<AssetReconciliationViewModel>(x => x.ShowLocations);


        /// <summary>
        /// Default heading, replaced by EnrolUser once a user is enrolled.
        /// </summary>
        string _recHeading = "No Asset Reconciliation is currently in progress.";
        public static readonly PropertyChangedEventArgs _recHeadingEventArgs = ObservableHelper.CreateArgs<AssetReconciliationViewModel>(x => x.RecHeading);

        /// <summary>
        /// Backing wrapper for RecAssets; SaveReconciliation reads this field directly to post the
        /// counts.
        /// </summary>
        ObservableCollectionWrapper<DOFixedAssetRecAsset> _recAssets;
        public static readonly PropertyChangedEventArgs _recAssetsEventArgs = ObservableHelper.CreateArgs<AssetReconciliationViewModel>(x => x.RecAssets);

        /// <summary>
        /// Default collection view over RecAssets, used by the transfer message sink to refresh the
        /// list and move the current item.
        /// </summary>
        ICollectionView _recAssetView;
        public static readonly PropertyChangedEventArgs _recAssetViewEventArgs = ObservableHelper.CreateArgs<AssetReconciliationViewModel>(x => x.RecAssetView);


        ObservableCollectionWrapper<DOFixedAsset> _missingAssets;
        public static readonly PropertyChangedEventArgs _missingAssetsEventArgs = ObservableHelper.CreateArgs<AssetReconciliationViewModel>(x => x.MissingAssets);

        DOUser _recCreatedBy;
        public static readonly PropertyChangedEventArgs _recCreatedByEventArgs = ObservableHelper.CreateArgs<AssetReconciliationViewModel>(x => x.RecCreatedBy);

        /// <summary>
        /// Default Constructor
        /// </summary>
        public AssetReconciliationViewModel()
            : base()
        {
            IsFloat = true;
            // initialise the displayname
            DisplayName = "Asset Reconciliation";

            // initialise commands
            #region Initialise Commands

            CreateReconciliationCommand = new SimpleCommand<object, object>
            ((x) => { return CanExecuteCreateReconciliationCommand; },
             (x) => { ExecuteCreateReconciliationCommand(); });

            // Each command pairs a CanExecute property, which its lambda re-reads every time the
            // command is queried, with an Execute method; the command parameter is ignored
            // throughout.
            StartReconciliationCommand = new SimpleCommand<object, object>
            ((x) => { return CanExecuteStartReconciliationCommand; },
             (x) => { ExecuteStartReconciliationCommand(); });

            EnrolUserCommand = new SimpleCommand<object, object>
            ((x) => { return CanExecuteEnrolUserCommand; },
             (x) => { ExecuteEnrolUserCommand(); });

            EnrolCurrentUserCommand = new SimpleCommand<object, object>
            ((x) => { return CanExecuteEnrolCurrentUserCommand; },
             (x) => { ExecuteEnrolCurrentUserCommand(); });

            SaveReconciliationCommand = new SimpleCommand<object, object>
            ((x) => { return CanExecuteSaveReconciliationCommand; },
             (x) => { ExecuteSaveReconciliationCommand(); });

            CommitReconciliationCommand = new SimpleCommand<object, object>
            ((x) => { return CanExecuteCommitReconciliationCommand; },
             (x) => { ExecuteCommitReconciliationCommand(); });

            CancelCommand = new SimpleCommand<object, object>
            ((x) => { return CanExecuteCancelCommand; },
             (x) => { ExecuteCancelCommand(); });

            CancelReconciliationCommand = new SimpleCommand<object, object>
            ((x) => { return CanExecuteCancelReconciliationCommand; },
             (x) => { ExecuteCancelReconciliationCommand(); });

            TransferAssetCommand = new SimpleCommand<object, object>
            ((x) => { return CanExecuteTransferAssetCommand; },
             (x) => { ExecuteTransferAssetCommand(); });

            

            #endregion Initialise Commands

            //set wether or not create a new rec

            CurrentReconciliation = CurrentClientHelper.ClientFixedAsset.GetCurrentReconciliation();
            // No reconciliation in progress: a new one is created locally and CreateNewRec is
            // raised so the view can offer to start it.
            if (CurrentReconciliation == null)
            {
                CreateNewRec = true;
                CurrentReconciliation = CurrentClientHelper.ClientFixedAsset.CreateFixedAssetReconciliation(true);
            }
        }

        #region CreateReconciliationCommand
        /// <summary>
        /// Enabled only while CurrentReconciliation is null, which after construction happens when
        /// the create call returns null or after a commit clears it.
        /// </summary>
        private bool CanExecuteCreateReconciliationCommand
        {
            get { return CurrentReconciliation == null; }
        }

        public SimpleCommand<object, object> CreateReconciliationCommand { get; private set; }

        /// <summary>
        /// Runs the same start dialog flow as EnrolCurrentUserCommand; failures are reported rather
        /// than thrown.
        /// </summary>
        private void ExecuteCreateReconciliationCommand()
        {
            try
            {
                StartReconciliation();
            }
            catch (Exception ex)
            {
                // Shared catch pattern: the exception goes to ExceptionHelper with GlobalException
                // as the type, then its message is shown and it is logged. If the type check
                // throws, the message and log steps are skipped.
                ExceptionHelper.CheckExceptionType(ex, typeof(GlobalException));
                _messageBoxService.ShowError(ex.Message);
                CurrentClientHelper.ClientAudit.LogException(ex);
            }
        }
        #endregion

        #region EnrolUserCommand
        /// <summary>
        /// Only enabled before anyone is enrolled in this view.
        /// </summary>
        private bool CanExecuteEnrolUserCommand
        {
            get { return CurrentRecUser == null; }
        }

        public SimpleCommand<object, object> EnrolUserCommand { get; private set; }

        private void ExecuteEnrolUserCommand()
        {
            try
            {
                // The popup is closed only after EnrolUser returns, so an exception escaping
                // EnrolUser leaves it open.
                EnrolUser();
                CloseActivePopUpCommand.Execute(true);
            }
            catch (Exception ex)
            {
                ExceptionHelper.CheckExceptionType(ex, typeof(GlobalException));
                _messageBoxService.ShowError(ex.Message);
                CurrentClientHelper.ClientAudit.LogException(ex);
            }
        }


        #endregion

        #region EnrolCurrentUserCommand
        private bool CanExecuteEnrolCurrentUserCommand
        {
            get { return CurrentRecUser == null; }
        }

        public SimpleCommand<object, object> EnrolCurrentUserCommand { get; private set; }

        /// <summary>
        /// Does not enrol directly; it opens the start dialog, whose own commands perform the
        /// enrolment.
        /// </summary>
        private void ExecuteEnrolCurrentUserCommand()
        {
            try
            {
                StartReconciliation();
            }
            catch (Exception ex)
            {
                ExceptionHelper.CheckExceptionType(ex, typeof(GlobalException));
                _messageBoxService.ShowError(ex.Message);
                CurrentClientHelper.ClientAudit.LogException(ex);
            }
        }


        #endregion

        #region StartReconciliationCommand
        /// <summary>
        /// Always enabled.
        /// </summary>
        private bool CanExecuteStartReconciliationCommand
        {
            get { return true; }
        }

        public SimpleCommand<object, object> StartReconciliationCommand { get; private set; }

        private void ExecuteStartReconciliationCommand()
        {
            try
            {
                // The saved reconciliation returned by the service replaces the local one before
                // the following calls, all of which read CurrentReconciliation. CreateNewRec is
                // cleared last, so if any step throws it stays true and the start can be retried.
                CurrentReconciliation = CurrentClientHelper.ClientFixedAsset.SaveReconciliation(CurrentReconciliation);
                CloseActivePopUpCommand.Execute(true);
                GetEnrolledUsers();
                GetLocationsOutstanding();
                EnrolUser();
                CreateNewRec = false;
            }
            catch (Exception ex)
            {
                ExceptionHelper.CheckExceptionType(ex, typeof(GlobalException));
                _messageBoxService.ShowError(ex.Message);
                CurrentClientHelper.ClientAudit.LogException(ex);
            }
        }
        #endregion

        #region SaveReconciliationCommand

        /// <summary>
        /// Requires an enrolled user, because SaveReconciliation posts CurrentRecUser.
        /// </summary>
        private bool CanExecuteSaveReconciliationCommand
        {
            get { return CurrentRecUser != null; }
        }

        public SimpleCommand<object, object>SaveReconciliationCommand { get; private set; }

        private void ExecuteSaveReconciliationCommand()
        {
            try
            {
                SaveReconciliation();
                _messageBoxService.ShowInformation("Reconciliation counts have been successfully updated.");
            }
            catch (Exception ex)
            {
                ExceptionHelper.CheckExceptionType(ex, typeof(GlobalException));
                _messageBoxService.ShowError(ex.Message);
                CurrentClientHelper.ClientAudit.LogException(ex);
            }
        }

        /// <summary>
        /// Saves the user record, then the asset counts, then assigns the returned user. That
        /// assignment runs the CurrentRecUser setter, reloading enrolled users, outstanding
        /// locations and RecAssets, unless the same reference comes back, in which case the setter
        /// returns early and nothing reloads.
        /// </summary>
        private void SaveReconciliation()
        {
            var recUser = CurrentClientHelper.ClientFixedAsset.SaveReconciliationUser(CurrentRecUser);
            // ToList copies the wrapper's items into a new List for the service call.
            CurrentClientHelper.ClientFixedAsset.SaveReconciliationAssets(_recAssets.ToList());
            CurrentRecUser = recUser;
        }

        #endregion

        #region CommitCommand
        /// <summary>
        /// Enabled whenever a reconciliation exists, even if no user is enrolled.
        /// </summary>
        private bool CanExecuteCommitReconciliationCommand
        {
            get { return CurrentReconciliation != null; }
        }

        public SimpleCommand<object, object> CommitReconciliationCommand { get; private set; }

        private void ExecuteCommitReconciliationCommand()
        {
            try
            {
                //first save any counted items
                SaveReconciliation();
                // The missing-asset list is fetched only after the counts have been saved above.
                MissingAssets = new ObservableCollectionWrapper<DOFixedAsset>(CurrentClientHelper.ClientFixedAsset.GetMissingAssetsForRec(CurrentReconciliation));
                // Defaults to true so the commit goes ahead without a dialog when nothing is
                // missing.
                bool? dlgResult = true;

                if (MissingAssets != null && MissingAssets.Count > 0)
                {
                    // The dialog receives this view model, so it can read MissingAssets; its
                    // result decides whether the commit continues.
                    dlgResult = _uiVisualizerService.ShowDialog("FixedAsset.MissingAssetRecView", this);
                }
                // Only an explicit false stops the commit; true or a null result both proceed.
                // Example: no missing assets keeps true and commits at once; closing the
                // missing-asset dialog with false commits nothing and leaves all state and the
                // workspace as they were.
                if(dlgResult ?? true)
                {
                    CurrentClientHelper.ClientFixedAsset.ReconciliationCommit(CurrentReconciliation, MissingAssets.ToList());
                    _messageBoxService.ShowInformation("Asset Reconciliation complete.");
                    // After commit the state is reset to the no-reconciliation values. Setting
                    // CurrentRecUser to null still runs its setter's user and location reloads,
                    // now with CurrentReconciliation already null, but skips the RecAssets load.
                    CurrentReconciliation = null;
                    RecCreatedBy = null;
                    RecAssets = null;
                    CurrentRecUser = null;
                    CreateNewRec = true;
                    // The workspace closes and Mediator messages stop reaching this instance only
                    // after a successful commit.
                    CloseWorkSpaceCommand.Execute(true);
                    Mediator.Instance.Unregister(this);
                }

            }
            catch (Exception ex)
            {
                ExceptionHelper.CheckExceptionType(ex, typeof(GlobalException));
                _messageBoxService.ShowError(ex.Message);
                CurrentClientHelper.ClientAudit.LogException(ex);
            }
        }
        #endregion

        #region CancelReconciliationCommand
        /// <summary>
        /// Always enabled, even with nothing to cancel.
        /// </summary>
        private bool CanExecuteCancelReconciliationCommand
        {
            get { return true; }
        }

        public SimpleCommand<object, object> CancelReconciliationCommand { get; private set; }

        private void ExecuteCancelReconciliationCommand()
        {
            try
            {
                // With no reconciliation there is nothing to confirm; the workspace still closes
                // below.
                if (CurrentReconciliation != null)
                {
                    bool bAllowCancel = false;
                    List<DOFixedAssetRecUser> users = CurrentClientHelper.ClientFixedAsset.GetEnrolledRecUsers(CurrentReconciliation);
                    // With more than one enrolled user, a Yes removes every enrolled user before
                    // cancelling; with one or none, a simpler confirmation is enough. Example:
                    // three users and Yes gives three removals and then the cancel.
                    if (users.Count > 1)
                    {
                        var result = _messageBoxService.ShowYesNo(String.Format("There are enrolled users who will not be able to continue{0}Are you sure you wish to cancel the entire Reconciliation?", Environment.NewLine), Cinch.CustomDialogIcons.Question);
                        if (result == Cinch.CustomDialogResults.Yes)
                        {
                            foreach (DOFixedAssetRecUser recUser in users)
                            {
                                CurrentClientHelper.ClientFixedAsset.ReconciliationRemoveUser(recUser);
                            }
                            bAllowCancel = true;
                        }
                    }
                    else
                    {
                        var result = _messageBoxService.ShowYesNo("Are you sure wish to cancel the entered Asset Reconciliation?", Cinch.CustomDialogIcons.Question);
                        if (result == Cinch.CustomDialogResults.Yes)
                        {
                            bAllowCancel = true;
                        }
                    }

                    // Answering No to either prompt leaves the reconciliation untouched, yet the
                    // workspace still closes.
                    if (bAllowCancel)
                    {
                        CurrentClientHelper.ClientFixedAsset.ReconciliationCancel(CurrentReconciliation, CurrentRecUser);
                    }
                }

                // Closing and unregistering run whether or not the cancel was confirmed.
                CloseWorkSpaceCommand.Execute(true);
                Mediator.Instance.Unregister(this);

            }
            catch (Exception ex)
            {
                ExceptionHelper.CheckExceptionType(ex, typeof(GlobalException));
                _messageBoxService.ShowError(ex.Message);
                CurrentClientHelper.ClientAudit.LogException(ex);
            }
        }
        #endregion

        #region CancelCommand
        private bool CanExecuteCancelCommand
        {
            get { return true; }
        }

        public SimpleCommand<object, object> CancelCommand { get; private set; }

        /// <summary>
        /// Unlike CancelReconciliationCommand, with several enrolled users this removes only the
        /// current user and keeps the reconciliation; with one or none it cancels the whole
        /// reconciliation. Example: three users gives the current user unenrolled and the others
        /// continue; one user cancels everything.
        /// </summary>
        private void ExecuteCancelCommand()
        {
            try
            {
                if (CurrentReconciliation != null)
                {
                    List<DOFixedAssetRecUser> users = CurrentClientHelper.ClientFixedAsset.GetEnrolledRecUsers(CurrentReconciliation);
                    if (users.Count > 1)
                    {
                        // If no user is enrolled in this view, nothing is removed, and no prompt
                        // appears.
                        if (CurrentRecUser != null)
                        {
                            var result = _messageBoxService.ShowYesNo("Do you wish to cancel entering Asset counts at this location for the current user?", Cinch.CustomDialogIcons.Question);
                            if (result == Cinch.CustomDialogResults.Yes)
                            {
                                CurrentClientHelper.ClientFixedAsset.ReconciliationRemoveUser(CurrentRecUser);
                            }
                        }
                    }
                    else
                    {
                        var result = _messageBoxService.ShowYesNo("Do you wish to cancel the entered Asset Reconciliation?", Cinch.CustomDialogIcons.Question);
                        if (result == Cinch.CustomDialogResults.Yes)
                        {
                            CurrentClientHelper.ClientFixedAsset.ReconciliationCancel(CurrentReconciliation, CurrentRecUser);
                        }
                    }
                }

                // The workspace closes whatever was answered.
                CloseWorkSpaceCommand.Execute(true);
                Mediator.Instance.Unregister(this);
            }
            catch (Exception ex)
            {
                ExceptionHelper.CheckExceptionType(ex, typeof(GlobalException));
                _messageBoxService.ShowError(ex.Message);
                CurrentClientHelper.ClientAudit.LogException(ex);
            }
        }
        #endregion

        #region TransferAssetCommand

        private bool CanExecuteTransferAssetCommand
        {
            // Transfers need an enrolled user, whose location is the transfer target.
            get { return  CurrentRecUser != null; }
        }

        public SimpleCommand<object, object> TransferAssetCommand { get; private set; }

        private void ExecuteTransferAssetCommand()
        {
            try
            {
                // Publishes a select-entity request carrying Select mode and the reconciliation
                // transfer lookup grid; this method does not wait for or handle any reply.
                Mediator.Instance.NotifyColleagues<object[]>("Common.SelectEntityViewMessage", new object[] { ViewMode.Select, LookupGridType.FixedAssetReconciliationTransferLookupGrid });
            }
            catch (Exception ex)
            {
                ExceptionHelper.CheckExceptionType(ex, typeof(GlobalException));
                _messageBoxService.ShowError(ex.Message);
                CurrentClientHelper.ClientAudit.LogException(ex);
            }
        }
        #endregion

        /// <summary>
        /// The reconciliation the operator is currently entering
        /// </summary>
        public DOFixedAssetReconciliation CurrentReconciliation
        {
            get
            {
                return _assetReconciliation;
            }
            set
            {
                // Reference-equality guard, used by every setter here, so re-assigning the same
                // object raises no notification and, in setters with side effects, skips those
                // too.
                if (_assetReconciliation == value) return;
                _assetReconciliation = value;
                NotifyPropertyChanged(_assetReconciliationEventArgs);
            }
        }
        /// <summary>
        /// Quick prop to determine whether Reconciliation is singlepoint or multi-point<br/>
        /// NB this does not bind this property directly back to the object
        /// </summary>
        public bool IsSingle
        {
            get
            {
                return _isSingle;
            }
            set
            {
                if (_isSingle == value)
                    return;

                _isSingle = value;
                NotifyPropertyChanged(_isSingleEventArgs);
            }
        }

        /// <summary>
        /// The Asset Location for the given reconciliation
        /// </summary>
        public List<DOFixedAssetLocation> Locations
        {
            get 
            {
                // Lazy load on first read; assigning through the setter ensures the default
                // selection and view hook-up also happen.
                if (_locations == null)
                {
                    Locations = CurrentClientHelper.ClientFixedAsset.GetFixedAssetLocations(false);
                }
                return _locations; 
            }
            set
            {
                if (_locations == value) return;
                _locations = value;

                NotifyPropertyChanged(_locationsEventArgs);

                // WPF's default view is shared with any control bound to the same list, so its
                // current item follows the UI selection.
                var colView = CollectionViewSource.GetDefaultView(_locations);

                // The first location is chosen only when nothing is selected yet, so an existing
                // selection survives a reload.
                if (SelectedLocation == null)
                {
                    colView.MoveCurrentToPosition(0);
                    SelectedLocation = colView.CurrentItem as DOFixedAssetLocation;
                }
                // Unsubscribing first prevents a second handler if this view is already hooked.
                // Subscribing after the initial MoveCurrentToPosition means that move does not
                // reach the handler; the selection is set explicitly above instead.
                colView.CurrentChanged -= cv_CurrentChanged;
                colView.CurrentChanged += cv_CurrentChanged;
            }
        }
        /// <summary>
        /// Keeps SelectedLocation in step with the view's current item; the default view of a List
        /// is a ListCollectionView, hence the cast.
        /// </summary>
        void cv_CurrentChanged(object sender, EventArgs e)
        {
            var tempView = (ListCollectionView)sender;
            SelectedLocation = tempView.CurrentItem as DOFixedAssetLocation;
        }

        public DOFixedAssetLocation SelectedLocation
        {
            get
            {
                return _selectedLocation;
            }
            set
            {
                if (_selectedLocation == value) return;
                _selectedLocation = value;
                NotifyPropertyChanged(_selectedLocationEventArgs);
            }
        }




        /// <summary>
        /// The recUser object representing the currentUser enrolled to perform the Reconciliation
        /// </summary>
        public DOFixedAssetRecUser CurrentRecUser
        {
            get { return _currentRecUser; }
            set
            {
                // Every real change, including to null, re-fetches enrolled users and outstanding
                // locations for the current reconciliation.
                if (_currentRecUser == value) return;
                _currentRecUser = value;
                NotifyPropertyChanged(_currentRecUserEventArgs);
                GetEnrolledUsers();
                GetLocationsOutstanding();
                // Assets are loaded only for a non-null user, from that user's location, and
                // assigning RecAssets also rebuilds RecAssetView.
                if (_currentRecUser != null)
                {
                    RecAssets = new ObservableCollectionWrapper<DOFixedAssetRecAsset>(CurrentClientHelper.ClientFixedAsset.GetRecAssets(_assetReconciliation, CurrentRecUser.FixedAssetLocation));
                }
            }
        }

        /// <summary>
        /// Flags whether a new reconciliation is to be created
        /// </summary>
        public bool CreateNewRec
        {
            get { return _createNewRec; }
            set
            {
                if (_createNewRec == value) return;
                _createNewRec = value;
                NotifyPropertyChanged(_createNewRecEventArgs);

            }
        }
        /// <summary>
        /// All the users that have enrolled to the given reconciliation
        /// </summary>
        public List<DOFixedAssetRecUser> EnrolledUsers
        {
            get { return _enrolledUsers; }
            set
            {
                if (_enrolledUsers == value) return;
                _enrolledUsers = value;
                NotifyPropertyChanged(_enrolledUsersEventArgs);
            }
        }

        /// <summary>
        /// /// The Locations that have not yet been compteted for this Reconciliation
        /// </summary>
        public List<DOFixedAssetLocation> LocationsOutstanding
        {
            // Filled by GetLocationsOutstanding with the non-finalised locations.
            get { return _locationsOutstanding; }
            set
            {
                if (_locationsOutstanding == value) return;
                _locationsOutstanding = value;
                NotifyPropertyChanged(_locationsOutstandingEventArgs);
                // ShowLocations is derived from this list, so its change is announced together
                // with it.
                NotifyPropertyChanged(_showLocationsEventArgs);
            }
        }
        /// <summary>
        /// The Text to display on the Heading of the Reconciliation view
        /// </summary>
        public string RecHeading
        {
            get { return _recHeading; }
            set
            {
                if (_recHeading == value) return;
                _recHeading = value;
                NotifyPropertyChanged(_recHeadingEventArgs);
            }
        }

        /// <summary>
        /// The Assets entered for the current user
        /// </summary>
        public ObservableCollectionWrapper<DOFixedAssetRecAsset> RecAssets
        {
            get { return _recAssets; }
            set
            {
                if (_recAssets == value) return;
                _recAssets = value;
                NotifyPropertyChanged(_recAssetsEventArgs);

		        // Each new asset list gets its default view here, so RecAssetView always matches
		        // the current RecAssets.
		        RecAssetView = CollectionViewSource.GetDefaultView(_recAssets);
            }
        }

        public virtual ICollectionView RecAssetView
        {
            get { return _recAssetView; }
            set
            {
                if (_recAssetView == value) return;
                _recAssetView = value;
                NotifyPropertyChanged(_recAssetViewEventArgs);
            }
        }


        /// <summary>
        /// Assets that are missing on Reconcilation Commit
        /// </summary>
        public ObservableCollectionWrapper<DOFixedAsset> MissingAssets
        {
            get { return _missingAssets; }
            set
            {
                if (_missingAssets == value) return;
                _missingAssets = value;
                NotifyPropertyChanged(_missingAssetsEventArgs);
            }
        }

        /// <summary>
        /// Set by EnrolUser from the reconciliation's CreatedBy value and cleared on commit.
        /// </summary>
        public DOUser RecCreatedBy
        {
            get { return _recCreatedBy; }
            set
            {
                if (_recCreatedBy == value) return;
                _recCreatedBy = value;
                NotifyPropertyChanged(_recCreatedByEventArgs);
            }
        }

        #region Private Methods
        /// <summary>
        /// A false result closes the workspace, while true or null leaves it open; the Mediator
        /// registration runs whatever the result.
        /// </summary>
        void StartReconciliation()
        {
            var bDialogResult = _uiVisualizerService.ShowDialog("FixedAsset.StartReconciliationView", this);
            if (bDialogResult != null)
            {
                if (bDialogResult == false)
                {
                    CloseWorkSpaceCommand.Execute(true);
                }
            }
            Mediator.Instance.Register(this);
        }
        void EnrolUser()
        {
            // The heading reflects whether the reconciliation is single- or multi-user.
            if (CurrentReconciliation.IsSingleUser)
            {
                RecHeading = "Single User Asset Reconciliation in progress.";
            }
            else
            {
                RecHeading = "Multi User Asset Reconciliation in progress.";
            }
            RecCreatedBy = CurrentClientHelper.ClientSecurity.GetUser(_assetReconciliation.CreatedBy);

            // Single-user reconciliations enrol the logged-in staff member; multi-user ones run a
            // staff lookup and use the code it returns.
            DOStaffMember staffMember = CurrentUserSession.StaffMember;
            if (!CurrentReconciliation.IsSingleUser)
            {
                EntityLookupViewModel elvm = new EntityLookupViewModel();
                elvm.EntityLookupType = Infusion.CommonUtilities.LookupGridType.StaffLookup;
                elvm.ValidateEntityCode = false;
                elvm.DisplayName = "Multi user Reconciliation - Enroll Staff Member";
                elvm.LookupEntityCommand.Execute(true);
                staffMember = CurrentClientHelper.ClientStaff.GetStaffMemberByCode(elvm.ReturnedEntityCode);
            }
            // With no staff member nothing is enrolled and CurrentRecUser keeps its value.
            if(staffMember!=null)
            {
                try
                {
                    // The first attempt passes true. A ValidationException's message is shown as a
                    // yes/no question, and Yes retries the enrolment with false; No leaves no user
                    // enrolled.
                    CurrentRecUser = CurrentClientHelper.ClientFixedAsset.ReconciliationEnrolUser(SelectedLocation, CurrentReconciliation, staffMember, true);
                }
                catch (ValidationException ex)
                {
                    var result = _messageBoxService.ShowYesNo(ex.Message, Cinch.CustomDialogIcons.Question);
                    if (result == Cinch.CustomDialogResults.Yes)
                    {
                        CurrentRecUser = CurrentClientHelper.ClientFixedAsset.ReconciliationEnrolUser(SelectedLocation, CurrentReconciliation, staffMember, false);
                    }
                }
                catch (Exception ex)
                {
                    // Other enrolment failures are type-checked and logged but, unlike the command
                    // handlers, no message box is shown.
                    ExceptionHelper.CheckExceptionType(ex, typeof(GlobalException));
                    CurrentClientHelper.ClientAudit.LogException(ex);
                }
            }
        }

        void GetEnrolledUsers()
        {
            // Refreshes the enrolled-user list for the current reconciliation.
            EnrolledUsers = CurrentClientHelper.ClientFixedAsset.GetEnrolledRecUsers(CurrentReconciliation);
        }

        void GetLocationsOutstanding()
        {
            // Refreshes the outstanding locations, which also updates ShowLocations.
            LocationsOutstanding = CurrentClientHelper.ClientFixedAsset.GetRecNonFinalisedLocations(CurrentReconciliation,false);
        }
        #endregion


        #region Mediator Methods
        [MediatorMessageSink("FixedAsset.GetRecLocationMessage")]
        void GetRecLocationMessageSink(bool dummy)
        {
            // Replies with the enrolled user's location; it dereferences CurrentRecUser, so it
            // expects a user to be enrolled. The bool parameter is not used.
            Mediator.Instance.NotifyColleagues<DOFixedAssetLocation>("FixedAsset.SetRecLocationMessage", CurrentRecUser.FixedAssetLocation);
        }
        /// <summary>
        /// Mediator Message to transfer the Asset operator is currently counting to current loctaion
        /// </summary>
        /// <param name="assetCode">the Asset to transfer</param>
        [MediatorMessageSink("FixedAsset.ReconciliationTransferAssetMessage")]
        void ReconciliationTransferAssetMessageSink(string assetCode)
        {
            //ensure this has not already being counted
            var tempExisting = RecAssets.FirstOrDefault(x => x.FixedAsset.AssetCode == assetCode);
            // Assets are matched by AssetCode against the current list. A match only shows a
            // notice and moves the view to the existing row; no match leads to the transfer
            // prompt.
            if(tempExisting == null)
            {

                try
                {
                    var tempLocs = CurrentClientHelper.ClientFixedAsset.GetFixedAssetLocations(false);
                    var tempAsset = CurrentClientHelper.ClientFixedAsset.GetFixedAssetByAssetCode(assetCode);
                    // The prompt names the asset's present location, found in the full location
                    // list by the asset's AssetLocationID, and the enrolled user's location as the
                    // destination.
                    if (_messageBoxService.ShowYesNo(
                        String.Format("Are you sure you wish to transfer Asset: '{0}' from Location '{1}' to Location '{2}' ?"
                        , assetCode
                        , tempLocs.FirstOrDefault(x => x.FixedAssetLocationID == tempAsset.AssetLocationID).Description
                        , CurrentRecUser.FixedAssetLocation.Description)
                        , Cinch.CustomDialogIcons.Question) == Cinch.CustomDialogResults.Yes)
                    {
                        //transfer the recAsset to the current CurrentRecUsers Location for the current rec
                        RecAssets.Add(CurrentClientHelper.ClientFixedAsset.TransferRecAssetToLoc(assetCode, CurrentRecUser.FixedAssetLocation, CurrentReconciliation));
                        // The view is refreshed after the asset is added so the new row appears.
                        _recAssetView.Refresh();
                    }
                }
                catch (ValidationException ex)
                {
                    // Validation failures are shown as information; other exception types are not
                    // caught here.
                    _messageBoxService.ShowInformation(ex.Message);
                }
            }
            else
            {
                _messageBoxService.ShowInformation("This Asset has already being entered at this location.");
                _recAssetView.MoveCurrentTo(tempExisting);
            }
        }

        /// <summary>
        /// Pairs with the Register call in StartReconciliation so a disposed instance no longer
        /// receives Mediator messages.
        /// </summary>
        protected override void OnDispose()
        {
            Mediator.Instance.Unregister(this);
            base.OnDispose();
        }

        #endregion
    }
}
