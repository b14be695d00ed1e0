/*
 * Drives a screen that exports fixed-asset accounting journals, re-exports or previews earlier
 * journal exports, and remembers the chosen export type and data path as application settings. The
 * export type list, the journal export history and the report definitions are each loaded lazily
 * from client services the first time they are read. Export types other than Infusion are written
 * to a CSV file the user picks, while Infusion sends journals straight to the accounting package
 * and needs a valid data folder. Command availability is worked out from SelectedExportType,
 * SelectedJournalExport and IsValid. Previews fill the first report's parameters and hand the
 * report to ReportParameterVM.
 */
namespace Infusion.ViewModels
{
    using System;
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.ComponentModel.Composition;
    using System.Linq;
    using System.Windows.Data;
    using Cinch;
    using Infusion.BFProxy;
    using Infusion.CommonUtilities;
    using Infusion.CommonUtilities.Exceptions;
    using Infusion.CommonUtilities.Helpers;
    using Infusion.DataObjects;
    using Infusion.DataObjects.FixedAsset;
    using Infusion.DataObjects.Reporting;
    using Infusion.ViewModels.Helpers;
    using MEFedMVVM.ViewModelLocator;

    /// <summary>
    /// Summary description for AssetMngExportJournalsViewModel
    /// </summary>
    [ExportViewModel("AssetMngExportJournalsViewModel", true)]
    public class AssetMngExportJournalsViewModel : InfViewModelBase
    {
        #region Data

        //For validation - cache list of Wrapper properties
        private IEnumerable<DataWrapperBase> _cachedListOfDataWrappers;

        #endregion //Data

        #region Construtors

        /// <summary>
        /// Constructor
        /// </summary>
        public AssetMngExportJournalsViewModel()
        {
            //Display Name
            this.DisplayName = "Manage Accounting Journals";

            //Hook-up command callbacks
            this.ExportJournalsCommand = new SimpleCommand<object, object>(
                                             x => this.CanExecuteExportJournalsCommand,
                                             x => this.ExecuteExportJournalsCommand());

            // As with ExportJournalsCommand, the command parameter x is ignored, so whether each
            // command is enabled depends only on the view model's current state.
            this.ReExportJournalsCommand = new SimpleCommand<object, object>(
                                               x => this.CanExecuteReExportJournalsCommand,
                                               x => this.ExecuteReExportJournalsCommand());

            this.PrintJournalsCommand = new SimpleCommand<object, object>(
                                            x => this.CanExecutePrintJournalsCommand,
                                            x => this.ExecutePrintJournalsCommand());

            this.RePrintJournalsCommand = new SimpleCommand<object, object>(
                                              x => this.CanExecuteRePrintJournalsCommand,
                                              x => this.ExecuteRePrintJournalsCommand());

            //Create Data Wrappers
            this.DataPath = new DataWrapper<string>(this, _dataPathChangeArgs);
            // The exists rule skips empty paths, so an empty path breaks only the empty rule and
            // the user sees one message at a time.
            this.DataPath.AddRule(_dataFileEmptyRule);
            this.DataPath.AddRule(_dataFileExistsRule);

            //Retrieve Wrapper properties
            _cachedListOfDataWrappers = DataWrapperHelper.GetWrapperProperties<AssetMngExportJournalsViewModel>(this);
        }

        #endregion //Constructors

        #region Commands

        #region CanExecuteExportJournalsCommand
        /// <summary>
        /// Enabled for any loaded export type except AuditOnly, and only while IsValid holds. For
        /// the Infusion type that also means the data path rules pass.
        /// </summary>
        private bool CanExecuteExportJournalsCommand
        {
            get
            {
                // The null check comes first so the short-circuit never reads Member on a missing
                // selection.
                return (this.SelectedExportType != null) &&
                       (this.SelectedExportType.Member != (int)JournalExportTypes.AuditOnly) &&
                       (this.IsValid);
            }
        }
        #endregion

        #region ExportJournalsCommand

        /// <summary>
        /// Gets the ExportJournalsCommand command.
        /// </summary>
        public SimpleCommand<object, object> ExportJournalsCommand { get; private set; }

        /// <summary>
        /// Method executes when the ExportJournalsCommand is executed.
        /// </summary>
        private void ExecuteExportJournalsCommand()
        {
            // Every exception is caught here, shown to the user and logged through ClientAudit, so
            // a failed export never leaves this method.
            try
            {
                // Infusion exports go straight to the package on the server side, with no file
                // dialog. A non-empty returned string is taken as proof that something was
                // exported.
                if (this.SelectedExportType.Member == (int)JournalExportTypes.Infusion)
                {//Infusion exports journals right away
                    //Export journals
                    string retValue = this.CurrentClientHelper.ClientFixedAsset.ExportJournals((JournalExportTypes)this.SelectedExportType.Member, 0);
                    if (!string.IsNullOrWhiteSpace(retValue))
                    {
                        _messageBoxService.ShowInformation("Journals Exported Successfully.");
                    }
                    else
                    {
                        _messageBoxService.ShowInformation("There weren't any journals to export.");
                    }
                }
                else
                {//CSV 
                    // Export ID 0 asks for journals not yet exported, and PreviewJournals labels
                    // the same value "Pending Export". The other types go through the save-file
                    // dialog in ExportJournals.
                    this.ExportJournals(0);
                }
            }
            catch (Exception ex)
            {
                // This runs before the message and the log call, so if it throws, neither of them
                // happens.
                ExceptionHelper.CheckExceptionType(ex, typeof(GlobalException));
                _messageBoxService.ShowError(ex.Message);

                //Log exception
                this.CurrentClientHelper.ClientAudit.LogException(ex, EventCategory.AccessDeniedAndExceptionError);
            }
        }

        #endregion

        #region CanExecuteReExportJournalsCommand
        /// <summary>
        /// Like export, but it also needs a row picked in the history list, because its
        /// JournalExportID names the batch to repeat.
        /// </summary>
        private bool CanExecuteReExportJournalsCommand
        {
            get
            {
                // SelectedJournalExport is checked first. Its ID is read unguarded in
                // ExecuteReExportJournalsCommand.
                return (this.SelectedJournalExport != null) &&
                       (this.SelectedExportType != null) &&
                       (this.SelectedExportType.Member != (int)JournalExportTypes.AuditOnly) &&
                       (this.IsValid);
            }
        }
        #endregion

        #region ReExportJournalsCommand

        /// <summary>
        /// Gets the ReExportJournalsCommand command.
        /// </summary>
        public SimpleCommand<object, object> ReExportJournalsCommand { get; private set; }

        /// <summary>
        /// Method executes when the ReExportJournalsCommand is executed.
        /// </summary>
        private void ExecuteReExportJournalsCommand()
        {
            try
            {
                // Only the confirmed Infusion branch sets this flag. The CSV branch shows its own
                // messages inside ExportJournals.
                bool shouldSave = false;
                // Only Infusion asks for confirmation, since pushing the same batch into the
                // package again can create duplicates, while CSV just writes a new file.
                if (this.SelectedExportType.Member == (int)JournalExportTypes.Infusion)
                {
                    if (_messageBoxService.ShowYesNo("Journals will be directly exported into the selected Infusion Accounting Package." + Environment.NewLine +
                                                     "If the data to be exported already exists, duplicates will be created." + Environment.NewLine +
                                                     "Are you sure you wish to re-export journals?", CustomDialogIcons.Question) == CustomDialogResults.Yes)
                    {//Export journals again - we need to explicitly save since user decided to export again
                        // The returned string is not checked here. Once the user confirms, success
                        // is reported unless an exception is thrown.
                        this.CurrentClientHelper.ClientFixedAsset.ExportJournals((JournalExportTypes)this.SelectedExportType.Member, this.SelectedJournalExport.JournalExportID);
                        shouldSave = true;
                    }
                }
                else
                {//CSV
                    // Same CSV path as a first export, but with the chosen batch's ID. The history
                    // list is reloaded afterwards if the file is written.
                    this.ExportJournals(this.SelectedJournalExport.JournalExportID);
                }

                // If the user answers No to the confirmation, nothing is exported and no message
                // appears.
                if (shouldSave)
                {
                    _messageBoxService.ShowInformation("Journals exported successfully.");
                }
            }
            catch (Exception ex)
            {
                ExceptionHelper.CheckExceptionType(ex, typeof(GlobalException));
                // The error text is prefixed with the command name, unlike
                // ExecuteExportJournalsCommand, which shows the bare message.
                _messageBoxService.ShowError("ReExportJournalsCommand Error:" + ex.Message);

                //Log exception
                this.CurrentClientHelper.ClientAudit.LogException(ex, EventCategory.AccessDeniedAndExceptionError);
            }
        }

        #endregion //ReExportJournalsCommand

        #region CanExecutePrintJournalsCommand
        /// <summary>
        /// Uses the same conditions as ExportJournalsCommand, so previewing pending journals is
        /// allowed exactly when exporting them is.
        /// </summary>
        private bool CanExecutePrintJournalsCommand
        {
            get
            {
                return (this.SelectedExportType != null) &&
                       (this.SelectedExportType.Member != (int)JournalExportTypes.AuditOnly) &&
                       (this.IsValid);
            }
        }
        #endregion

        #region PrintJournalsCommand

        /// <summary>
        /// Gets the PrintJournalsCommand command.
        /// </summary>
        public SimpleCommand<object, object> PrintJournalsCommand { get; private set; }

        /// <summary>
        /// Method executes when the PrintJournalsCommand is executed.
        /// </summary>
        private void ExecutePrintJournalsCommand()
        {
            try
            {
                // ID 0 previews journals still pending export. Errors from PreviewJournals,
                // including a missing report, land in the catch below.
                this.PreviewJournals(0);
            }
            catch (Exception ex)
            {
                ExceptionHelper.CheckExceptionType(ex, typeof(GlobalException));
                _messageBoxService.ShowError("PrintJournalsCommand Error:" + ex.Message);

                //Log exception
                this.CurrentClientHelper.ClientAudit.LogException(ex, EventCategory.AccessDeniedAndExceptionError);
            }
        }

        #endregion

        #region CanExecuteRePrintJournalsCommand
        /// <summary>
        /// Reprint is not limited by export type or path validity, so it stays available for
        /// AuditOnly and for an Infusion setup whose path is invalid.
        /// </summary>
        private bool CanExecuteRePrintJournalsCommand
        {
            get
            {
                return (this.SelectedJournalExport != null);
            }
        }
        #endregion

        #region RePrintJournalsCommand

        /// <summary>
        /// Gets the RePrintJournalsCommand command.
        /// </summary>
        public SimpleCommand<object, object> RePrintJournalsCommand { get; private set; }

        /// <summary>
        /// Method executes when the RePrintJournalsCommand is executed.
        /// </summary>
        private void ExecuteRePrintJournalsCommand()
        {
            try
            {
                // The chosen batch's ID becomes the report's ExportID parameter, and its
                // ExportDate fills the subtitle.
                this.PreviewJournals(this.SelectedJournalExport.JournalExportID);
            }
            catch (Exception ex)
            {
                ExceptionHelper.CheckExceptionType(ex, typeof(GlobalException));
                _messageBoxService.ShowError("RePrintJournalsCommand Error:" + ex.Message);

                //Log exception
                this.CurrentClientHelper.ClientAudit.LogException(ex, EventCategory.AccessDeniedAndExceptionError);
            }
        }

        #endregion

        #endregion //Commands 

        #region Public Properties

        #region ExportTypes
        /// <summary>
        /// Backing field stays null until first read, which triggers the cached lookup load.
        /// </summary>
        private AddRangeObservableCollection<DOLookupInternal> _exportTypes;
        public static readonly PropertyChangedEventArgs _exportTypesEventArgs = ObservableHelper.CreateArgs<AssetMngExportJournalsViewModel>(x => x.ExportTypes);
        /// <summary>
        /// ExportTypes collection
        /// </summary>
        public AddRangeObservableCollection<DOLookupInternal> ExportTypes
        {
            get
            {
                if (_exportTypes == null)
                {
                    // Assigned through the setter rather than the field, so the saved export type
                    // gets selected and the selection handler gets attached on first load.
                    this.ExportTypes = new AddRangeObservableCollection<DOLookupInternal>(this.CurrentClientHelper.ClientLookup.GetLookupInternalsCached(LookupInternal.FixedAssetExportType));
                }
                return _exportTypes;
            }
            set
            {
                //if the value hasn't changed, simply return
                if (_exportTypes == value)
                    return;

                _exportTypes = value;

                this.NotifyPropertyChanged(_exportTypesEventArgs);

                // The default view is what a bound selector follows, so selection is driven
                // through that view and not set on the control.
                if (_exportTypes != null)
                {
                    ICollectionView myCollectionView = CollectionViewSource.GetDefaultView(_exportTypes);
                    // If no entry matches the saved setting, FirstOrDefault gives null and the
                    // view ends with no current item. SelectedExportType is then null and every
                    // command but reprint is disabled.
                    myCollectionView.MoveCurrentTo(_exportTypes.FirstOrDefault(x => x.Member == this.CurrentApplicationSettingContext.FixedAsset_JournalExportType));
                    // This runs before the handler is attached, so the initial selection doesn't
                    // write the setting back to the server.
                    this.SelectedExportType = myCollectionView.CurrentItem as DOLookupInternal;

                    //Handle selection changed
                    myCollectionView.CurrentChanged -= new EventHandler(this.collectionView_CurrentChanged);
                    // The unsubscribe before subscribing keeps one handler on the view even if
                    // this setter runs again for a collection whose view already has it.
                    myCollectionView.CurrentChanged += new EventHandler(this.collectionView_CurrentChanged);
                }
            }
        }

        /// <summary>
        /// Executes when the selection on ExportTypes changes
        /// </summary>
        private void collectionView_CurrentChanged(object sender, EventArgs e)
        {
            // The cast assumes the default view of this collection is a ListCollectionView.
            ListCollectionView myCollectionView = (ListCollectionView)sender;
            // A null current item, as when the selection is cleared, keeps the previous
            // SelectedExportType and writes no setting.
            if (myCollectionView.CurrentItem != null)
            {
                this.SelectedExportType = myCollectionView.CurrentItem as DOLookupInternal;

                //Save setting
                string exportTypeValue = ObjectValueTypeConverter.ConvertToString(this.SelectedExportType.Member);
                // Values are compared as strings. For example, member 2 becomes "2" and is
                // compared against the stored text for the key.
                string appCtxSelectedExportTypeValue = this.CurrentApplicationSettingContext.GetApplicationSettingValue("FixedAsset.JournalExportType");
                // Only a real change is saved, so picking the same type again makes no server
                // call.
                if (exportTypeValue != appCtxSelectedExportTypeValue)
                {
                    // The server copy is updated first, then the in-memory context, so later reads
                    // in this session see the new value without reloading.
                    this.CurrentClientHelper.ClientSecurity.UpdateApplicationSettingValue("FixedAsset.JournalExportType", exportTypeValue);
                    this.CurrentApplicationSettingContext.SetApplicationSettingValue("FixedAsset.JournalExportType", exportTypeValue);
                }
            }
        }
        #endregion

        #region SelectedExportType
        private DOLookupInternal _selectedExportType;
        public static readonly PropertyChangedEventArgs _selectedExportTypeEventArgs = ObservableHelper.CreateArgs<AssetMngExportJournalsViewModel>(x => x.SelectedExportType);
        /// <summary>
        /// SelectedExportType property
        /// </summary>
        public DOLookupInternal SelectedExportType
        {
            get
            {
                return _selectedExportType;
            }

            set
            {
                //if the value hasn't changed, simply return
                if (_selectedExportType == value)
                    return;

                // Assigned before notifying, so listeners reading the property see the new value.
                _selectedExportType = value;
                // ShowDataPath has no field of its own and is computed from the selection, so its
                // change has to be raised here by hand.
                this.NotifyPropertyChanged(_selectedExportTypeEventArgs);

                //Notify that ShowDataPath changed
                this.NotifyPropertyChanged(_showDataPathEventArgs);
            }
        }
        #endregion

        #region ShowDataPath
        //Needed because SelectedExportType is not a DataWrapper
        public static readonly PropertyChangedEventArgs _showDataPathEventArgs = ObservableHelper.CreateArgs<AssetMngExportJournalsViewModel>(x => x.ShowDataPath);
        /// <summary>
        /// ShowDataPath
        /// </summary>
        public bool ShowDataPath
        {
            get
            {
                // Only the Infusion type needs a data folder. For every other type the path input
                // is hidden.
                if ((_selectedExportType != null) && (this.SelectedExportType.Member == (int)JournalExportTypes.Infusion))
                {
                    // Each read while Infusion is selected copies the stored export path into the
                    // wrapper. The path shown is reloaded from the settings context every time
                    // bindings refresh.
                    this._dataPath.DataValue = this.CurrentApplicationSettingContext.FixedAsset_JournalExportPath;
                    return true;
                }
                else
                {
                    return false;
                }
            }
        }
        #endregion

        #region JournalExports

        /// <summary>
        /// Holds the history of earlier journal exports, filled from ClientFixedAsset on first
        /// read.
        /// </summary>
        private AddRangeObservableCollection<DOFixedAssetJournalExport> _journalExports;
        public static readonly PropertyChangedEventArgs _journalExportsEventArgs = ObservableHelper.CreateArgs<AssetMngExportJournalsViewModel>(x => x.JournalExports);
        /// <summary>
        /// JournalExports collection
        /// </summary>
        public AddRangeObservableCollection<DOFixedAssetJournalExport> JournalExports
        {
            get
            {
                if (_journalExports == null)
                {
                    // Going through the setter means the first history row gets selected as soon
                    // as the list loads.
                    this.JournalExports = new AddRangeObservableCollection<DOFixedAssetJournalExport>(this.CurrentClientHelper.ClientFixedAsset.GetJournalExports());
                }
                return _journalExports;
            }
            set
            {
                //if the value hasn't changed, simply return
                if (_journalExports == value)
                    return;

                _journalExports = value;

                this.NotifyPropertyChanged(_journalExportsEventArgs);

                // An empty history leaves SelectedJournalExport as it was, which is null on first
                // load, so re-export and reprint stay disabled.
                if (_journalExports != null && _journalExports.Count > 0)
                {
                    // Picks the first row returned by GetJournalExports. The order of rows is
                    // whatever that call returns.
                    this.SelectedJournalExport = _journalExports[0];
                }
            }
        }
        #endregion

        #region SelectedJournalExport
        private DOFixedAssetJournalExport _selectedJournalExport;
        public static readonly PropertyChangedEventArgs _selectedJournalExportEventArgs = ObservableHelper.CreateArgs<AssetMngExportJournalsViewModel>(x => x.SelectedJournalExport);
        /// <summary>
        /// SelectedJournalExport property
        /// </summary>
        public DOFixedAssetJournalExport SelectedJournalExport
        {
            get
            {
                return _selectedJournalExport;
            }

            set
            {
                //if the value hasn't changed, simply return
                if (_selectedJournalExport == value)
                    return;

                _selectedJournalExport = value;
                this.NotifyPropertyChanged(_selectedJournalExportEventArgs);
            }
        }
        #endregion

        #region Reports
        public static readonly PropertyChangedEventArgs _reportsEventArgs = ObservableHelper.CreateArgs<AssetMngExportJournalsViewModel>(x => x.Reports);
        /// <summary>
        /// Report definitions for this screen. PreviewJournals always uses the first one.
        /// </summary>
        List<DOReport> _reports;
        /// <summary>
        /// Collection of reports
        /// </summary>
        public List<DOReport> Reports
        {
            get
            {
                if (_reports == null)
                {
                    // If the service returns an empty list, Reports[0] in PreviewJournals throws,
                    // and the print commands show that as an error.
                    this.Reports = this.CurrentClientHelper.ClientCommon.GetReports(ReportType.FAAMNExportJournals);
                }

                return _reports;
            }

            set
            {
                //if the value hasn't changed, simply return
                if (_reports == value)
                    return;

                _reports = value;
                this.NotifyPropertyChanged(_reportsEventArgs);
            }
        }
        #endregion

        #region ReportParameterVM Property
        public static readonly PropertyChangedEventArgs _reportParameterVMEventArgs = ObservableHelper.CreateArgs<AssetMngExportJournalsViewModel>(x => x.ReportParameterVM);
        private ReportParameterViewModel _reportParameterVM;
        /// <summary>
        /// ReportParameterVM property
        /// </summary>
        public ReportParameterViewModel ReportParameterVM
        {
            get
            {
                // Created on first read by writing the field directly, so no change notification
                // is raised for this first instance.
                if (_reportParameterVM == null)
                {
                    _reportParameterVM = new ReportParameterViewModel();
                }
                return _reportParameterVM;
            }

            set
            {
                if (_reportParameterVM == value)
                    return;
                _reportParameterVM = value;

                this.NotifyPropertyChanged(_reportParameterVMEventArgs);
            }
        }
        #endregion

        #region DataPath

        /// <summary>
        /// Change-notification arguments for the DataPath Property
        /// </summary>
        private static readonly PropertyChangedEventArgs _dataPathChangeArgs = ObservableHelper.CreateArgs<AssetMngExportJournalsViewModel>(x => x.DataPath);

        /// <summary>
        /// Rule for checking if source path is valid
        /// </summary>
        private static SimpleRule _dataFileEmptyRule = new SimpleRule("DataValue", "Path  cannot be empty.",
            delegate(object domainObject)
            {
                // SimpleRule hands the validated object to the delegate, which here is the
                // DataPath wrapper itself. A true result means the rule is broken.
                var vm = (DataWrapper<string>)domainObject;
                // Both null and "" count as empty. A path made only of spaces passes this rule.
                return string.IsNullOrEmpty(vm.DataValue);
            });

        /// <summary>
        /// Rule for checking data source folder has a valid infusion database
        /// </summary>
        private static SimpleRule _dataFileExistsRule = new SimpleRule("DataValue", "Path does not contain a valid Infusion data file.",
            delegate(object domainObject)
            {
                var vm = (DataWrapper<string>)domainObject;
                // The short-circuit keeps Path.Combine from running on a null or empty value. For
                // a path C:\Data, the rule is broken unless C:\Data\infData.dbf exists.
                return (!_dataFileEmptyRule.ValidateRule(vm) && !System.IO.File.Exists(System.IO.Path.Combine(vm.DataValue, "infData.dbf")));
            });

        /// <summary>
        /// Holds the Infusion data folder. It is created once in the constructor and validated by
        /// the two rules above.
        /// </summary>
        private DataWrapper<string> _dataPath;

        /// <summary>
        /// DataPath, the database path
        /// </summary>
        public DataWrapper<string> DataPath
        {
            get { return _dataPath; }

            private set
            {
                if (_dataPath == value)
                    return;

                _dataPath = value;

                //Notify Listeners that the value has changed
                this.NotifyPropertyChanged(_dataPathChangeArgs);

                //Manage events
                _dataPath.PropertyChanged -= new PropertyChangedEventHandler(this._dataPath_PropertyChanged);
                _dataPath.PropertyChanged += new PropertyChangedEventHandler(this._dataPath_PropertyChanged);
            }
        }

        /// <summary>
        /// Runs for any property change the wrapper raises, since e is not checked, but writes
        /// settings only when the path text differs from the stored one.
        /// </summary>
        private void _dataPath_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            var pathValue = ObjectValueTypeConverter.ConvertToString(this._dataPath.DataValue);
            string journalExportPathSetting = this.CurrentApplicationSettingContext.GetApplicationSettingValue("FixedAsset.JournalExportPath");
            // If the path equals the stored setting, as right after ShowDataPath copies it in,
            // nothing is written.
            if (pathValue != journalExportPathSetting)
            {
                this.CurrentClientHelper.ClientSecurity.UpdateApplicationSettingValue("FixedAsset.JournalExportPath", pathValue);
                this.CurrentApplicationSettingContext.SetApplicationSettingValue("FixedAsset.JournalExportPath", pathValue);
            }
        }
        #endregion
        #endregion

        #region Methods

        /// <summary>
        /// Export Journals
        /// </summary>
        private void ExportJournals(int exportID)
        {
            // The filter uses the dialog's "description|pattern" format, so only .csv files are
            // offered.
            _saveFileService.Filter = "CSV File (*.csv)|*.csv";
            bool? result = _saveFileService.ShowDialog(null);
            // Null or false means the dialog was cancelled. The server is not asked for journal
            // data in that case.
            if (result.HasValue == true && result.Value == true)
            {
                string destinationFile = _saveFileService.FileName;
                // The journal data comes back from the server as a string, which the helper then
                // writes to the chosen file.
                string sourceStream = this.CurrentClientHelper.ClientFixedAsset.ExportJournals((JournalExportTypes)this.SelectedExportType.Member, exportID);
                string retValue = CommonFunctions.CreateClientFileFromSourceStream(this.CurrentClientHelper, 
                                                                                   _messageBoxService,
                                                                                   destinationFile,
                                                                                   sourceStream,
                                                                                   true);
                // Only "OK" and "NOSOURCE" are handled here. Any other return value leads to no
                // further action in this method.
                if (retValue == "OK")
                {
                    //Give user the option to open the file
                    if (_messageBoxService.ShowYesNo("Data exported." + Environment.NewLine +
                                                    "Open file now?",
                                                    CustomDialogIcons.Question) == CustomDialogResults.Yes)
                    {
                        ResourceManagementHelper.RunProcess(destinationFile);
                    }

                    //Refresh current listing                    
                    this.JournalExports.Clear();
                    // The existing collection is cleared and refilled without going through the
                    // setter, so the first-row auto-selection does not run here.
                    this.JournalExports.AddRange(this.CurrentClientHelper.ClientFixedAsset.GetJournalExports());
                }
                else if (retValue == "NOSOURCE")
                {
                    // Nothing is written, and the history list is left as it was.
                    _messageBoxService.ShowInformation("There isn't any data to export.");
                }
            }
        }

        /// <summary>
        /// Print Journals
        /// </summary>
        private void PreviewJournals(int exportID)
        {
            //Create ExportID parameter
            DOReport report = this.Reports[0];
            // The same cached DOReport object is reused on every preview, so old parameters are
            // cleared to stop them from building up.
            report.Parameters.Clear();

            // The ExportID parameter is an int. 0 selects pending journals, and any other value
            // selects that earlier batch.
            DOReportParameter param = this.CurrentClientHelper.ClientCommon.CreateReportParameter();
            param.ReportID = report.ReportID;
            param.ParameterType = ReportParameterType.None;
            param.DataType = ReportDataType.Int;
            param.Code = "ExportID";
            // The value is the exportID passed in: 0 from PrintJournalsCommand, or the chosen
            // row's JournalExportID from RePrintJournalsCommand.
            param.Value = exportID;
            report.Parameters.Add(param);

            //Set FilterDescription - Type parameter
            param = this.CurrentClientHelper.ClientCommon.CreateReportParameter();
            param.ReportID = report.ReportID;
            param.ParameterType = ReportParameterType.None;
            param.DataType = ReportDataType.String;
            param.Code = "SubTitle";
            param.Value = string.Empty;
            // The parameter is added before its final value is set. The assignments below change
            // the same object, so the report sees them.
            report.Parameters.Add(param);

            // ExportID 0 gets the subtitle "Pending Export".
            if (exportID == 0)
            {
                param.Value = "Pending Export";
            }
            else
            {
                // For a batch exported on a given day, the subtitle becomes "Exported :" followed
                // by that date in the current culture's short date format.
                param.Value = "Exported :" + SelectedJournalExport.ExportDate.ToShortDateString();
            }

            //Set UserReportDetail
            report.UserReportDetail = this.CurrentClientHelper.ClientCommon.CreateUserReportDetail(report);

            //Assign report to grid viewer
            this.ReportParameterVM.CurrentReport = report;
            // The report is assigned first because the preview command works on CurrentReport.
            this.ReportParameterVM.PreviewReportCommand.Execute(true);
        }
        #endregion //Methods

        #region Validation

        /// <summary>
        /// Is everything valid
        /// </summary>
        public bool IsValid
        {
            get 
            { 
                // A non-Infusion type is valid whatever the path, while Infusion also needs every
                // cached wrapper valid. For example, Infusion with an empty path gives false,
                // which disables export, re-export and print.
                return (this.SelectedExportType != null) && 
                       ((this.SelectedExportType.Member != (int)JournalExportTypes.Infusion) ||
                       (DataWrapperHelper.AllValid(_cachedListOfDataWrappers)));
            }
        }

        #endregion
    }
}
