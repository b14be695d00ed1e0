/*
 * Drives the data-conversion screen, where the user picks a folder holding an existing data file
 * and converts it into the current company database. Two static rules run against the DataPath
 * wrapper: one flags an empty path, the other flags a folder with no infData.dbf file. The convert
 * command is enabled only while neither rule flags the path. After a yes/no confirmation the
 * conversion runs inside a progress dialog, and its output stream and user data are then passed to
 * a report viewer. The conversion list loads lazily on first read, and SelectedConverter decides
 * whether the path input is shown.
 */
using System;
using System.IO;
using System.Collections.Generic;
using System.ComponentModel;
using Cinch;
using Infusion.DataObjects;
using Infusion.DataObjects.Helpers;
using Infusion.CommonUtilities;
using Infusion.CommonUtilities.Exceptions;
using Infusion.CommonUtilities.Helpers;

namespace Infusion.ViewModels
{
    public class DataConverterViewModel : InfViewModelBase
    {
        #region Data
        /// <summary>
        /// Static rules are shared by every instance and built by the static constructor before any
        /// instance constructor attaches them to DataPath.
        /// </summary>
        private static SimpleRule _dataFileExistsRule;
        private static SimpleRule _dataFileEmptyRule;
        /// <summary>
        /// Collected after DataPath is created and its rules attached, so the gathered wrapper list
        /// includes it.
        /// </summary>
        private IEnumerable<DataWrapperBase> _cachedListOfDataWrappers;
        #endregion Data

        #region Constructor

        public DataConverterViewModel()
        {
            DisplayName = "Data Conversion";
            ConvertCommand = new SimpleCommand<object, object>(
                                x => CanExecuteConvertCommand,
                                x => ExecuteConvertCommand());
            CancelCommand = new SimpleCommand<object, object>(
                                x => CanExecuteCancelCommand,
                                x => ExecuteCancelCommand());
            // DataPath raises its change through _dataPathChangeArgs on this view model; only this
            // constructor assigns it, because the setter is private.
            DataPath = new DataWrapper<string>(this, _dataPathChangeArgs);
            // Both rules are attached to the same wrapper; IsValid on that wrapper is what enables
            // ConvertCommand.
            DataPath.AddRule(_dataFileEmptyRule);
            DataPath.AddRule(_dataFileExistsRule);
            _cachedListOfDataWrappers = DataWrapperHelper.GetWrapperProperties(this);
        }

        static DataConverterViewModel()
        {
            // A rule delegate returns true when the rule is broken, so an empty or null path
            // returns true and shows "Path cannot be empty.".
            _dataFileEmptyRule = new SimpleRule("DataValue",
                                                    "Path cannot be empty.",
                                                    domainObject =>
                                                    {
                                                        bool result = false;
                                                        var variable = (DataWrapper<string>)domainObject;
                                                        result = string.IsNullOrEmpty(variable.DataValue);
                                                        return result;
                                                    });

            _dataFileExistsRule = new SimpleRule("DataValue",
                                                    "Path does not contain a valid Infusion data file.",
                                                    domainObject =>
                                                    {
                                                        var myclass = (DataWrapper<string>)domainObject;
                                                        bool result = false;
                                                        // The file check runs only when the empty rule does
                                                        // not flag the path, so an empty path shows only the
                                                        // empty-path message and never reaches Path.Combine.
                                                        if (!_dataFileEmptyRule.ValidateRule(myclass))
                                                        {
                                                            try
                                                            {
                                                                // For a DataValue of C:\Old the check looks for
                                                                // C:\Old\infData.dbf, and the rule is broken when
                                                                // that file is absent.
                                                                result = File.Exists(Path.Combine(myclass.DataValue, "infData.dbf")) == false;
                                                            }
                                                            catch (Exception)
                                                            {
                                                                // Any exception here, such as Path.Combine rejecting
                                                                // invalid path characters, is treated as a missing
                                                                // data file and breaks the rule.
                                                                result = true;
                                                            }
                                                        }

                                                        return result;
                                                    });
        }

        #endregion Constructor

        #region Methods

        #region Convert Command

        /// <summary>
        /// Whether the ConvertCommand can execute
        /// </summary>
        private bool CanExecuteConvertCommand
        {
            get 
            {
                // True only while neither attached rule flags the current path.
                return DataPath.IsValid; 
            }
        }

        /// <summary>
        /// ConvertCommand command.  This is the command that converts the data found at the selected path.
        /// </summary>
        public SimpleCommand<object, object> ConvertCommand { get; private set; }

        /// <summary>
        /// ExecuteConvertCommand command callback implementation - Execute the ConvertCommand Command 
        /// </summary>
        private void ExecuteConvertCommand()
        {
            try
            {

                //Confirm before converting
                if (_messageBoxService.ShowYesNo(string.Format("Please make sure you are using an 'New' Company Database and have run all the integrity checks in the source data first. " +
                                                        "Corrected any errors found and reindexed the data.{0}{0}Do you wish to continue?", Environment.NewLine), CustomDialogIcons.Question) == CustomDialogResults.Yes)
                {
                    // Assigned inside the worker delegate and read only after ShowDialog returns.
                    // The worker's outputs come back through the captured ms and userData
                    // variables.
                    MemoryStream ms = null;

                    //Create Streaming Window
                    IProgressContext currentContext = _uiVisualizerService.CreateProgressWindow("Common.ProgressDialog", this);

                    // The progress context is given the service callback client before the job
                    // starts.
                    currentContext.ClientCallBack = CurrentClientHelper.ClientCallBack.GetCallBackClient();
                    currentContext.UpdateStatus(string.Format("Database conversion in progress.{0}Please wait ...", Environment.NewLine));

                    //Prepare Worker
                    object userData = string.Empty;
                    // The worker always passes DataConverterType.ICTalk, whatever value
                    // SelectedConverter holds.
                    currentContext.StartJob((ProgressWorkerDelegate)delegate
                    {
                        ms = CurrentClientHelper.ClientAdmin.PerformDataConversion(DataConverterType.ICTalk, string.Empty, null, DataPath.DataValue, out userData);
                        // After the conversion returns, colleagues registered for
                        // "Admin.AppSettingsChangedMessage" are told application settings changed.
                        Mediator.Instance.NotifyColleagues<bool>("Admin.AppSettingsChangedMessage", true);
                    }, true);

                    //Execute
                    currentContext.ShowDialog();
                    // A failure inside the worker is held on the context and rethrown here, so it
                    // reaches the catch below, is shown and logged, and no report is opened.
                    if (currentContext.Error != null)
                    {
                        throw currentContext.Error;
                    }

                    // userData starts as an empty string and is overwritten by the out parameter,
                    // so the string cast gets whatever the conversion returned.
                    ReportViewerViewModel model = new ReportViewerViewModel(ms, (string)userData);
                    model.DisplayName = "Data Conversion Report";
                    _uiVisualizerService.Show("Common.ReportViewerView", model, false, null);
                }
            }
            catch (Exception ex)
            {
                ex.CheckExceptionType(typeof(GlobalException));

                _messageBoxService.ShowError(ex.Message);
                CurrentClientHelper.ClientAudit.LogException(ex);
            }
        }

        #endregion Convert Command        
        
        #region Cancel Command

        /// <summary>
        /// Whether the CancelCommand can execute
        /// </summary>
        private bool CanExecuteCancelCommand
        {
            get { return true; }
        }

        /// <summary>
        /// Cancel Command
        /// </summary>
        public SimpleCommand<object, object> CancelCommand { get; private set; }

        /// <summary>
        /// ExecuteCancelCommand command callback implementation - Execute the CancelCommand Command 
        /// </summary>
        private void ExecuteCancelCommand()
        {
            try
            {
                // Closes this workspace through the base command; false is passed as its
                // parameter.
                CloseWorkSpaceCommand.Execute(false);
            }
            catch (Exception ex)
            {
                ex.CheckExceptionType(typeof(GlobalException));

                _messageBoxService.ShowError(ex.Message);
                CurrentClientHelper.ClientAudit.LogException(ex);
            }
        }

        #endregion Cancel Command

        #region Observed Properties

        /// <summary>
        /// The list available conversions
        /// </summary>
        /// <value>A list of available conversions.</value>
        public AddRangeObservableCollection<DOLookupInternal> AvailableConversions
        {
            get 
            {
                // The lookup list is loaded from the client cache on first read only; later reads
                // return the same collection.
                if (_availableConversions == null)
                {
                    _availableConversions = new AddRangeObservableCollection<DOLookupInternal>(CurrentClientHelper.ClientLookup.GetLookupInternalsCached(LookupInternal.DataConverter));
                    // The first read also selects ICTalk, which raises change events for
                    // SelectedConverter and ShowDataPath.
                    SelectedConverter = (int)DataConverterType.ICTalk;
                }
                return _availableConversions; 
            }
            set
            {
                if (_availableConversions == value)
                    return;

                _availableConversions = value;
                NotifyPropertyChanged(_availableConversionsEventArgs);
            }
        }
        #endregion Observed Properties

        #region Unobserved Variables
        /// <summary>
        /// The available conversions
        /// </summary>
        private AddRangeObservableCollection<DOLookupInternal> _availableConversions;
        public static readonly PropertyChangedEventArgs _availableConversionsEventArgs = ObservableHelper.CreateArgs<DataConverterViewModel>(x => x.AvailableConversions);

        /// <summary>
        /// The selected converter item
        /// </summary>
        private int _selectedConverter;
        public static readonly PropertyChangedEventArgs _selectedConverterEventArgs = ObservableHelper.CreateArgs<DataConverterViewModel>(x => x.SelectedConverter);
        public int SelectedConverter
        {
            get 
            { 
                return _selectedConverter; 
            }
            set
            {
                if (_selectedConverter == value)
                    return;

                _selectedConverter = value;
                NotifyPropertyChanged(_selectedConverterEventArgs);
                // ShowDataPath is derived from SelectedConverter, so it is notified here as well
                // or the path input would not show or hide when the selection changes.
                NotifyPropertyChanged(_showDataPathEventArgs);
            }
        }

        /// <summary>
        /// Indicator to show the data path
        /// </summary>
        public static readonly PropertyChangedEventArgs _showDataPathEventArgs = ObservableHelper.CreateArgs<DataConverterViewModel>(x => x.ShowDataPath);
        public bool ShowDataPath 
        {
            get
            {
                // True only for ICTalk; any other converter value hides the path input.
                if (SelectedConverter == (int)DataConverterType.ICTalk)
                {
                    return true;
                }

                return false;
            }
        }

        /// <summary>
        /// The paht to the company to selected
        /// </summary>
        private DataWrapper<string> _dataPath;
        private static readonly PropertyChangedEventArgs _dataPathChangeArgs = ObservableHelper.CreateArgs<DataConverterViewModel>(x => x.DataPath);
        public DataWrapper<string> DataPath
        {
            get 
            { 
                return _dataPath; 
            }
            private set
            {
                if (_dataPath == value)
                    return;

                _dataPath = value;
                NotifyPropertyChanged(_dataPathChangeArgs);
            }
        }

        #endregion Unobserved Variables

        #endregion Methods
    }
}
