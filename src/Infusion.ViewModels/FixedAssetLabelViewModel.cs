/*
 * Loads fixed-asset label rows for the report parameters held by a lazily created
 * ReportParameterViewModel, lets the user set label quantities, then saves the rows and hands
 * printing or previewing to that report view model. Loading goes through a BackgroundTaskManager
 * built when ReportParameterVM is first read; its completion step posts the result to the
 * dispatcher, which fills EntityResults and the FixedAssets view. The schedule, print and preview
 * commands are enabled only while EntityResults holds rows. Print and preview save silently first,
 * and each save reloads the rows. A "Report.Processed" mediator message can zero the quantities
 * and save again, marking the labels as printed.
 */
using System;
using System.Linq;
using System.Windows.Data;
using System.ComponentModel;
using System.Collections.ObjectModel;
using Microsoft.Win32;
using MEFedMVVM.ViewModelLocator;
using Cinch;
using Infusion.ViewModels.Helpers;
using Infusion.BusinessUtilities;
using Infusion.BFProxy;
using Infusion.BFClient;
using Infusion.CommonUtilities;
using Infusion.CommonUtilities.Helpers;
using Infusion.CommonUtilities.Exceptions;
using Infusion.DataObjects;
using Infusion.DataObjects.Reporting;
using Infusion.DataObjects.FixedAsset;

namespace Infusion.ViewModels
{
    [ExportViewModel("FixedAssetLabelViewModel", true)]
    public class FixedAssetLabelViewModel : InfViewModelBase
    {
        public FixedAssetLabelViewModel()
        {
            // Forces a full garbage collection before the commands are built.
            GC.Collect();
            SetQuantityCommand = new SimpleCommand<Object, Object>(x => CanExecuteSetQuantityCommand, ExecuteSetQuantityCommand);
            LoadEntitiesCommand = new SimpleCommand<Object, Object>(x => CanExecuteLoadEntitiesCommand, x => ExecuteLoadEntitiesCommand());
            ClearEntitiesCommand = new SimpleCommand<Object, Object>(x => CanExecuteClearEntitiesCommand, x => ExecuteClearEntitiesCommand());
            ScheduleLabelsCommand = new SimpleCommand<Object, Object>(x => CanExecuteScheduleLabelsCommand, ExecuteScheduleLabelsCommand);
            PreviewLabelsCommand = new SimpleCommand<Object, Object>(x => CanExecutePreviewLabelsCommand, x => ExecutePreviewLabelsCommand());
            PrintLabelsCommand = new SimpleCommand<Object, Object>(x => CanExecutePrintLabelsCommand, x => ExecutePrintLabelsCommand());
        }

        #region SetQuantityCommand
        private bool CanExecuteSetQuantityCommand
        {
            get { return true; }
        }
        public SimpleCommand<Object, Object> SetQuantityCommand { get; private set; }
        /// <summary>
        /// The parameter goes through Convert.ToInt32, so a null parameter becomes 0. A non-numeric
        /// string throws FormatException, which the catch below logs and shows. Nothing changes
        /// unless the user answers Yes.
        /// </summary>
        private void ExecuteSetQuantityCommand(Object quantity)
        {
            try
            {
                if (_messageBoxService.ShowYesNo(
                        string.Format("This will update the quantity for all displayed Assets.{0}Are you sure?", Environment.NewLine),
                        CustomDialogIcons.Question) == CustomDialogResults.Yes)
                {
                    SetQuantity(Convert.ToInt32(quantity));
                }
            }
            catch (Exception exc)
            {
                // The exception is checked, written to the client audit log under the UI category,
                // and its message is shown. The same pattern is used in each command handler
                // below.
                ExceptionHelper.CheckExceptionType(exc, typeof(GlobalException));
                CurrentClientHelper.ClientAudit.LogException(exc, EventCategory.UI);
                _messageBoxService.ShowError(exc.Message);
            }
        }
        #endregion

        #region LoadEntities Command
        private bool CanExecuteLoadEntitiesCommand
        {
            get { return true; }
        }
        public SimpleCommand<Object, Object> LoadEntitiesCommand { get; private set; }
        private void ExecuteLoadEntitiesCommand()
        {
            try
            {
                // Nothing is fetched while IsBusy is true. The rows arrive later, through the
                // background worker's completion delegate.
                LazyFetchAssets();
            }
            catch (Exception exc)
            {
                ExceptionHelper.CheckExceptionType(exc, typeof(GlobalException));
                CurrentClientHelper.ClientAudit.LogException(exc, EventCategory.UI);
                _messageBoxService.ShowError(exc.Message);
            }
        }
        #endregion

        #region ClearEntities Command..

        /// <summary>
        /// Gets a value indicating whether this instance of the view model can execute 
        /// the ClearEntitiesCommand.
        /// </summary>
        /// <value>Always true.</value>
        private bool CanExecuteClearEntitiesCommand
        {
            get { return true; }
        }

        /// <summary>
        /// Gets the command instance responsible for clearing the displayed Entities.
        /// </summary>
        /// <value>The ClearEntities command instance.</value>
        public SimpleCommand<Object, Object> ClearEntitiesCommand { get; private set; }

        /// <summary>
        /// This command executes and clears the displayed Entities.
        /// </summary>
        /// <remarks>
        /// Empties the EntityResults collection and the FixedAssets view.
        /// </remarks>
        private void ExecuteClearEntitiesCommand()
        {
            try
            {
                // Clearing EntityResults also disables the schedule, print and preview commands,
                // because their can-execute checks need a non-empty collection.
                EntityResults = null;
                FixedAssets = null;
            }
            catch (Exception exc)
            {
                ExceptionHelper.CheckExceptionType(exc, typeof(GlobalException));
                CurrentClientHelper.ClientAudit.LogException(exc, EventCategory.UI);
                _messageBoxService.ShowError(exc.Message);
            }
        }
        #endregion

        #region ScheduleLabels Command..
        private bool CanExecuteScheduleLabelsCommand
        {
            // Needs at least one loaded row. Print and preview use the same check.
            get { return (EntityResults != null && EntityResults.Count > 0); }
        }
        public SimpleCommand<Object, Object> ScheduleLabelsCommand { get; private set; }
        /// <summary>
        /// Set true only after every page has been saved. ExecutePrintLabelsCommand reads it to
        /// decide whether to print.
        /// </summary>
        private bool _labelsSaved;
        private void ExecuteScheduleLabelsCommand(Object silent)
        {
            try
            {
                // Reset first, so a failure in any page leaves it false when the catch below runs.
                _labelsSaved = false;
                using (new WaitCursor())
                {
                    // Rows are sent in slices of up to 1000. For example, 2500 rows give three
                    // calls, covering rows 0–999, 1000–1999 and 2000–2499.
                    int pageSize = 1000;
                    for (int i = 0; i < EntityResults.Count; i += pageSize)
                    {
                        CurrentClientHelper.ClientFixedAsset.SaveFixedAssetLabels(
                            EntityResults.Skip(i).Take(pageSize).ToList());
                    }
                    _labelsSaved = true;
                    // Reloads the rows from the server after saving. The reload is skipped if a
                    // fetch is already marked busy.
                    LoadEntitiesCommand.Execute(true);
                }
                // The confirmation appears only when the parameter is non-null and parses as
                // false. Null or "true" saves silently, and a value that is not a boolean throws
                // into the catch after the save has finished.
                if (silent != null && !bool.Parse(silent.ToString()))
                    _messageBoxService.ShowInformation("Labels have been saved.");
            }
            catch (Exception exc)
            {
                ExceptionHelper.CheckExceptionType(exc, typeof(GlobalException));
                CurrentClientHelper.ClientAudit.LogException(exc, EventCategory.UI);
                _messageBoxService.ShowError(String.Format("There was a problem scheduling labels.{0}{1}", Environment.NewLine, exc.Message));
            }
        }
        #endregion

        #region Report Commands
        private bool CanExecutePrintLabelsCommand
        {
            get { return (EntityResults != null && EntityResults.Count > 0); }
        }
        public SimpleCommand<Object, Object> PrintLabelsCommand { get; private set; }
        private void ExecutePrintLabelsCommand()
        {
            try
            {
                // ExecuteScheduleLabelsCommand catches its own exceptions, so save failures are
                // seen here only through _labelsSaved.
                ExecuteScheduleLabelsCommand(true);
                if (_labelsSaved)
                    ReportParameterVM.PrintCommand.Execute(true);
            }
            catch (Exception exc)
            {
                ExceptionHelper.CheckExceptionType(exc, typeof(GlobalException));
                _messageBoxService.ShowError(exc.Message);
                CurrentClientHelper.ClientAudit.LogException(exc, EventCategory.UI);
            }
        }
        private bool CanExecutePreviewLabelsCommand
        {
            get { return (EntityResults != null && EntityResults.Count > 0); }
        }
        public SimpleCommand<Object, Object> PreviewLabelsCommand { get; private set; }
        private void ExecutePreviewLabelsCommand()
        {
            try
            {
                // Unlike print, the preview runs whether or not the save before it succeeded.
                ExecuteScheduleLabelsCommand(true);
                ReportParameterVM.PreviewReportCommand.Execute(true);
            }
            catch (Exception exc)
            {
                ExceptionHelper.CheckExceptionType(exc, typeof(GlobalException));
                _messageBoxService.ShowError(exc.Message);
                CurrentClientHelper.ClientAudit.LogException(exc, EventCategory.UI);
            }
        }
        #endregion

        private ReportParameterViewModel _reportParameterVM;
        public static readonly PropertyChangedEventArgs _reportParameterVMEventArgs = ObservableHelper.CreateArgs<FixedAssetLabelViewModel>(x => x.ReportParameterVM);
        public ReportParameterViewModel ReportParameterVM
        {
            // The first read creates the report view model in label mode and also builds the
            // background worker. LazyFetchAssets needs that worker, so this getter must run before
            // any load. Creating it here raises no change notification.
            get
            {
                if (_reportParameterVM == null)
                {
                    _reportParameterVM = new ReportParameterViewModel();
                    _reportParameterVM.IsLabel = true;
                    SetUpBackgroundWorker();
                }

                return _reportParameterVM;
            }
            // Assigning a new instance does not rebuild the background worker. The worker's fetch
            // delegate reads this property each time it runs, so later fetches use the assigned
            // instance.
            set
            {
                if (_reportParameterVM == value) return;
                _reportParameterVM = value;
                NotifyPropertyChanged(_reportParameterVMEventArgs);
            }
        }

        private DOReport _selectedReport;
        public static readonly PropertyChangedEventArgs _selectedReportEventArgs = ObservableHelper.CreateArgs<FixedAssetLabelViewModel>(x => x.SelectedReport);
        public DOReport SelectedReport
        {
            get { return _selectedReport; }
            // The value must be non-null and have at least one parameter set, because the first
            // set is selected by index. Each assignment also subscribes a fresh weak handler to
            // the new default view's CurrentChanged event.
            set
            {
                if (_selectedReport == value) return;
                _selectedReport = value;
                //wrap the collection in an ObservableWrapper to be able to monitor when items are added/removed
                _parameterSets = new ObservableCollectionWrapper<DOParameterSet>(_selectedReport.ParameterSets);
                // Notification for ParameterSets is raised here because that property has no
                // setter and changes only through this one.
                NotifyPropertyChanged(_parameterSetsEventArgs);
                ICollectionView collectionViewSets = CollectionViewSource.GetDefaultView(_parameterSets);
                var weakdelSets = new WeakEventProxy<EventArgs>(collectionViewSets_CurrentChanged);
                collectionViewSets.CurrentChanged += weakdelSets.Handler;
                SelectedSet = _parameterSets[0];
                // The sets and the report file name are copied into ReportParameterVM. Reading
                // ReportParameterVM here can also create it and its background worker.
                ReportParameterVM.ParameterSets = ParameterSets;
                ReportParameterVM.SelectedReportFileName = SelectedReport.FileName;
                NotifyPropertyChanged(_selectedReportEventArgs);
            }
        }

        private ObservableCollectionWrapper<DOParameterSet> _parameterSets;
        public static readonly PropertyChangedEventArgs _parameterSetsEventArgs = ObservableHelper.CreateArgs<FixedAssetLabelViewModel>(x => x.ParameterSets);
        public ObservableCollectionWrapper<DOParameterSet> ParameterSets
        {
            get { return _parameterSets; }
        }

        private DOParameterSet _selectedSet;
        public static readonly PropertyChangedEventArgs _selectedSetEventArgs = ObservableHelper.CreateArgs<FixedAssetLabelViewModel>(x => x.SelectedSet);
        public DOParameterSet SelectedSet
        {
            get { return _selectedSet; }
            set
            {
                if (_selectedSet == value) return;
                _selectedSet = value;
                NotifyPropertyChanged(_selectedSetEventArgs);
            }
        }

        private ObservableCollection<DOFixedAsset> _entityResults;
        public static readonly PropertyChangedEventArgs _entityResultsEventArgs = ObservableHelper.CreateArgs<FixedAssetLabelViewModel>(x => x.EntityResults);
        /// <summary>
        /// Private, but it still raises change notification. The CanExecute checks of the schedule,
        /// print and preview commands read it.
        /// </summary>
        private ObservableCollection<DOFixedAsset> EntityResults
        {
            get
            {
                return _entityResults;
            }
            set
            {
                if (_entityResults == value) return;
                _entityResults = value;
                NotifyPropertyChanged(_entityResultsEventArgs);
            }
        }

        private ICollectionView _fixedAssets;
        public static readonly PropertyChangedEventArgs _fixedAssetsEventArgs = ObservableHelper.CreateArgs<FixedAssetLabelViewModel>(x => x.FixedAssets);
        public ICollectionView FixedAssets
        {
            get
            {
                return _fixedAssets;
            }
            set
            {
                if (_fixedAssets == value) return;
                _fixedAssets = value;
                NotifyPropertyChanged(_fixedAssetsEventArgs);
            }
        }

        /// <summary>
        /// Starts at 1. A change notification is raised only when the value actually differs.
        /// </summary>
        private int _fixedQuantity = 1;
        public static readonly PropertyChangedEventArgs _fixedQuantityEventArgs = ObservableHelper.CreateArgs<FixedAssetLabelViewModel>(x => x.FixedQuantity);
        public int FixedQuantity
        {
            get
            {
                return _fixedQuantity;
            }
            set
            {
                if (_fixedQuantity == value) return;
                _fixedQuantity = value;
                NotifyPropertyChanged(_fixedQuantityEventArgs);
            }
        }

        /// <summary>
        /// Keeps SelectedSet in step with the current item of the parameter-set view. The sender is
        /// cast to ListCollectionView, the type of the default view obtained in the SelectedReport
        /// setter.
        /// </summary>
        private void collectionViewSets_CurrentChanged(object sender, EventArgs e)
        {
            ListCollectionView listCollectionView = (ListCollectionView)sender;
            SelectedSet = (DOParameterSet)listCollectionView.CurrentItem;
        }

        #region DataWork
        private void LazyFetchAssets()
        {
            if (IsBusy == false)
                bgWorker.RunBackgroundTask();
        }
        private void SetUpBackgroundWorker()
        {
            try
            {
                // The first delegate marks the model busy and fetches labels using the current
                // report's parameters. The second delegate takes the fetched collection.
                bgWorker = new BackgroundTaskManager<ObservableCollection<DOFixedAsset>, ObservableCollection<DOFixedAsset>>(
                      args =>
                      {
                          IsBusy = true;
                          return new ObservableCollection<DOFixedAsset>(CurrentClientHelper.ClientFixedAsset.GetFixedAssetLabels(ReportParameterVM.CurrentReport.Parameters));
                      },
                      result =>
                      {
                          // Uses the dispatcher of the thread that runs the completion delegate.
                          // The collection and view updates are queued on it rather than applied
                          // inline.
                          System.Windows.Threading.Dispatcher.CurrentDispatcher.BeginInvoke(new Action(() =>
                          {
                              try
                              {
                                  // The result is copied into a new collection. A null result
                                  // throws here, but the finally block below still clears IsBusy.
                                  EntityResults = new ObservableCollection<DOFixedAsset>(result);
                                  // FixedAssets is the default view over EntityResults, so Refresh
                                  // on it redraws edits made to the same objects.
                                  FixedAssets = CollectionViewSource.GetDefaultView(EntityResults);
                              }
                              finally
                              {
                                  IsBusy = false;
                              }

                              // The message is shown only for an empty result, after IsBusy has
                              // been cleared.
                              if (EntityResults != null && EntityResults.Count == 0)
                                  _messageBoxService.ShowInformation("No Fixed Assets were loaded under the specified parameters.");
                          }));
                      });
            }
            catch (Exception exc)
            {
                ExceptionHelper.CheckExceptionType(exc, typeof(GlobalException));
                CurrentClientHelper.ClientAudit.LogException(exc, EventCategory.UI);
                // Unlike the command handlers, this shows the full exception text, not just the
                // message.
                _messageBoxService.ShowError(exc.ToString());
            }
        }
        private static PropertyChangedEventArgs bgWorkerChangeArgs = ObservableHelper.CreateArgs<FixedAssetLabelViewModel>(x => x.BgWorker);
        private BackgroundTaskManager<ObservableCollection<DOFixedAsset>, ObservableCollection<DOFixedAsset>> bgWorker;
        public BackgroundTaskManager<ObservableCollection<DOFixedAsset>, ObservableCollection<DOFixedAsset>> BgWorker
        {
            get
            {
                return bgWorker;
            }
            set
            {
                // No equality check, so every assignment raises notification.
                bgWorker = value;
                NotifyPropertyChanged(bgWorkerChangeArgs);
            }
        }
        #endregion

        private bool _isBusy;
        public static readonly PropertyChangedEventArgs _isBusyEventArgs = ObservableHelper.CreateArgs<FixedAssetLabelViewModel>(x => x.IsBusy);
        /// <summary>
        /// Set inside the fetch delegate and cleared in the completion step. LazyFetchAssets checks
        /// it to avoid starting a second fetch while one is marked busy.
        /// </summary>
        public bool IsBusy
        {
            get
            {
                return _isBusy;
            }
            set
            {
                if (_isBusy == value) return;
                _isBusy = value;
                NotifyPropertyChanged(_isBusyEventArgs);
            }
        }

        /// <summary>
        /// Changes only rows whose quantity is not on hold. For example, with quantity 5, a row
        /// holding 2 and not on hold becomes 5, while a held row keeps its value. The edits are not
        /// saved until labels are scheduled.
        /// </summary>
        private void SetQuantity(int quantity)
        {
            if (EntityResults != null)
            {
                foreach (DOFixedAsset labelAsset in EntityResults)
                {
                    if (labelAsset.LabelQuantity.OnHold == false)
                        labelAsset.LabelQuantity.Quantity = quantity;
                }
                // Assumes FixedAssets is set whenever EntityResults is. Both are assigned together
                // in the load completion step and cleared together by ExecuteClearEntitiesCommand.
                FixedAssets.Refresh();
            }
            else
            {
                _messageBoxService.ShowInformation("Unable to apply quantity as no Fixed Assets were loaded under the specified parameters.");
            }
        }

        /// <summary>
        /// Called through the mediator when a report reports that it has been processed.
        /// </summary>
        [MediatorMessageSink("Report.Processed")]
        private void Report_ProcessedMessageSink(DOReport report)
        {
            // If the report produced data and the user agrees, non-held quantities are set to 0
            // and saved silently. The save then reloads the rows, so a row that had quantity 3 now
            // shows 0.
            if (report.NoData == false && _messageBoxService.ShowYesNo("Would you like to mark these labels as printed?", CustomDialogIcons.Question) == CustomDialogResults.Yes)
            {
                SetQuantity(0);
                ExecuteScheduleLabelsCommand(true);
            }
        }
    }
}
