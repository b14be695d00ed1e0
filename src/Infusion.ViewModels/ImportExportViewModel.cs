/*
 * Drives an admin screen for defining import and export routines: a list of routines of the
 * current RoutineType, a data-type chooser, available versus selected fields, and parameters, with
 * commands to save, edit under a lock, delete, print, import a file and export to a file. The
 * routine list, data types, fields and parameters are loaded lazily through
 * CurrentClientHelper.ClientAdmin. Picking a routine in the list's default collection view flows
 * through _routines_CurrentChanged into the CurrentRoutine setter, which releases the outgoing
 * routine's lock, sets the view mode and rebuilds SelectedFields. InitializeViewModel resets the
 * screen and puts a blank placeholder routine at the top of the list; it runs at construction, on
 * a type change, after a full save and after a delete. Saving copies SelectedFields and
 * SelectedParameters back onto CurrentRoutine before handing it to the client.
 */
namespace Infusion.ViewModels
{
    using Cinch;
    using Infusion.BFClient;
    using Infusion.BFProxy;
    using Infusion.CommonUtilities;
    using Infusion.CommonUtilities.Exceptions;
    using Infusion.CommonUtilities.Helpers;
    using Infusion.DataObjects;
    using Infusion.DataObjects.ImportExport;
    using Infusion.DataObjects.Reporting;
    using Infusion.ViewModels.Helpers;
    using MEFedMVVM.ViewModelLocator;
    using Microsoft.Win32;
    using System;
    using System.Collections.Generic;
    using System.Collections.ObjectModel;
    using System.ComponentModel;
    using System.ComponentModel.Composition;
    using System.Data;
    using System.Linq;
    using System.Windows;
    using System.Windows.Data;

    #region ImportExportViewModel

    /// <summary>
    /// Exports the view model to the view-model locator under the name "ImportExportViewModel", so
    /// views locate it by that string.
    /// </summary>
    [ExportViewModel("ImportExportViewModel", true)]
    public class ImportExportViewModel : InfEditableValidatingViewModelBase
    {
        #region Constructor

        /// <summary>
        /// Wires each SimpleCommand to its CanExecute property and its Execute method, then loads
        /// the screen. The lambdas read the CanExecute properties on every query, so availability
        /// follows the current state without extra notifications.
        /// </summary>
        public ImportExportViewModel()
        {
            // Name the viewmodel
            DisplayName = "Imports";
            IsFloat = true;

            CreateRoutineCommand =
               new SimpleCommand<object, object>(
                   x => CanExecuteCreateRoutineCommand,
                   x => ExecuteCreateRoutineCommand());

            // The Save command passes its parameter through. Null or true reinitializes the screen
            // after saving. Print, import and export pass false so the current routine stays
            // selected.
            SaveImportExportRoutineCommand =
               new SimpleCommand<object, object>(
                   x => CanExecuteSaveImportExportRoutineCommand,
                   x => ExecuteSaveImportExportRoutineCommand(x));

            EditImportExportRoutineCommand =
               new SimpleCommand<object, object>(
                   x => CanExecuteEditImportExportRoutineCommand,
                   x => ExecuteEditImportExportRoutineCommand());

            DeleteImportExportRoutineCommand =
               new SimpleCommand<object, object>(
                   x => CanExecuteDeleteImportExportRoutineCommand,
                   x => ExecuteDeleteImportExportRoutineCommand());

            ResetVMCommand =
               new SimpleCommand<object, object>(
                   x => CanExecuteResetVMCommand,
                   x => ExecuteResetVMCommand());

            AddFieldCommand =
               new SimpleCommand<object, object>(
                   x => CanExecuteAddFieldCommand,
                   x => ExecuteAddFieldCommand());

            RemoveFieldCommand =
               new SimpleCommand<object, object>(
                   x => CanExecuteRemoveFieldCommand,
                   x => ExecuteRemoveFieldCommand());

            AddAllFieldsCommand =
               new SimpleCommand<object, object>(
                   x => CanExecuteAddAllFieldsCommand,
                   x => ExecuteAddAllFieldsCommand());

            RemoveAllFieldsCommand =
               new SimpleCommand<object, object>(
                   x => CanExecuteRemoveAllFieldsCommand,
                   x => ExecuteRemoveAllFieldsCommand());

            EditExportParametersCommand =
               new SimpleCommand<object, object>(
                   x => CanExecuteEditExportParametersCommand,
                   x => ExecuteEditExportParametersCommand());

            ParametersOKCommand =
               new SimpleCommand<object, object>(
                   x => CanExecuteParametersOKCommand,
                   x => ExecuteParametersOKCommand());

            AddParameterCommand =
               new SimpleCommand<object, object>(
                   x => CanExecuteAddParameterCommand,
                   x => ExecuteAddParameterCommand());

            RemoveParameterCommand =
               new SimpleCommand<object, object>(
                   x => CanExecuteRemoveParameterCommand,
                   x => ExecuteRemoveParameterCommand());

            PrintImportCommand =
               new SimpleCommand<object, object>(
                   x => CanExecutePrintImportCommand,
                   x => ExecutePrintImportCommand());

            ImportDataCommand =
               new SimpleCommand<object, object>(
                   x => CanExecuteImportDataCommand,
                   x => ExecuteImportDataCommand());

            ExportDataCommand =
               new SimpleCommand<object, object>(
                   x => CanExecuteExportDataCommand,
                   x => ExecuteExportDataCommand());

            // Runs after every command exists. It loads routines of the default Import type, which
            // matches the "Imports" DisplayName set above, inserts the placeholder and selects it.
            InitializeViewModel();
        }

        #endregion Constructor

        #region Private Properties

        /// <summary>
        /// Name given to the placeholder routine. ShowImportPrintButton, ShowExportButton and the
        /// Save CanExecute compare CurrentRoutine.Name with this text to recognise the placeholder.
        /// Any routine carrying exactly this name is therefore treated the same way.
        /// </summary>
        private const string _newRoutineName = "** Create New Routine **";

        private ICollectionView cvRoutines;
        /// <summary>
        /// Default view over RoutineDataTypes. Its CurrentChanged event drives the loading of
        /// available fields for the chosen data type.
        /// </summary>
        private ICollectionView cvRoutineDataTypes;
        /// <summary>
        /// Default views over AvailableFields and SelectedFields. The add and remove field commands
        /// read their CurrentItem as the user's pick in each list. They are reassigned whenever a
        /// non-null collection replaces the old one.
        /// </summary>
        private ICollectionView cvAvailableFields;
        private ICollectionView cvSelectedFields;

        // Parameters for export
        private ObservableCollection<DOImportExportParameter> _exportParameters;

        /// <summary>
        /// Cached change arguments, created once and reused for every notification of Parameters.
        /// </summary>
        public static readonly PropertyChangedEventArgs _exportParametersEventArgs =
            ObservableHelper.CreateArgs<ImportExportViewModel>(x => x.Parameters);

        #endregion Private Properties

        #region ViewModel Properties

        /// <summary>
        /// Bound by the export data parameters dialog. ExecuteExportDataCommand replaces it on each
        /// export.
        /// </summary>
        public ObservableCollection<DOImportExportParameter> Parameters
        {
            get { return _exportParameters; }
            set
            {
                if (_exportParameters == value)
                    return;

                _exportParameters = value;
                NotifyPropertyChanged(_exportParametersEventArgs);
            }
        }

        private ViewMode _currentViewMode;

        /// <summary>
        /// Switching into Editing calls BeginEdit on CurrentRoutine, so CurrentRoutine must be
        /// non-null at that moment. The snapshot taken here is what ResetVMCommand's CancelEdit
        /// reverts to. An equal value returns early, so BeginEdit is not repeated. AddingNew and
        /// ReadOnly have no side effect beyond the notification.
        /// </summary>
        public override ViewMode CurrentViewMode
        {
            get { return _currentViewMode; }
            set
            {
                //if the old value is the same as the new then just return as no real change
                if (_currentViewMode == value) return;

                //store the new value
                _currentViewMode = value;
                //now set the real ViewMode....
                switch (_currentViewMode)
                {
                    case ViewMode.Editing:
                        // Starts the routine's edit transaction. EndEdit in the save path commits
                        // it and CancelEdit in the reset path rolls it back.
                        CurrentRoutine.BeginEdit();
                        break;

                    case ViewMode.AddingNew:
                        break;

                    case ViewMode.ReadOnly:
                        break;
                }
                //update the UI
                NotifyPropertyChanged(_currentViewModeEventArgs);
            }
        }

        public static readonly PropertyChangedEventArgs _routineTypeEventArgs =
           ObservableHelper.CreateArgs<ImportExportViewModel>(x => x.RoutineType);

        private ImportExportType _routineType = ImportExportType.Import;
        /// <summary>
        /// Changing the type rebuilds the whole screen for the other kind of routine.
        /// </summary>
        public ImportExportType RoutineType
        {
            get { return _routineType; }
            set
            {
                if (_routineType == value)
                    return;

                // The field is assigned before InitializeViewModel runs, because that method reads
                // _routineType both for the routine query and for the placeholder it creates.
                _routineType = value;
                NotifyPropertyChanged(_routineTypeEventArgs);
                //Force an initialize of the screen
                InitializeViewModel();
                // DisplayName follows the new type: Import gives "Imports" and Export gives
                // "Exports". RoutineListLabel is computed on read, so it needs only the
                // notification on the next line.
                DisplayName = _routineType == ImportExportType.Import ? "Imports" : "Exports";
                NotifyPropertyChanged(_routineListLabelEventArgs);
            }
        }

        public static readonly PropertyChangedEventArgs _isLabelEventArgs =
           ObservableHelper.CreateArgs<ImportExportViewModel>(x => x.IsLabel);

        private bool _isLabel = true;

        /// <summary>
        /// View flag with no logic attached here. It starts true.
        /// </summary>
        public bool IsLabel
        {
            get { return _isLabel; }
            set
            {
                if (_isLabel == value)
                    return;

                _isLabel = value;
                NotifyPropertyChanged(_isLabelEventArgs);
            }
        }

        #endregion ViewModel Properties

        #region Import Export Routines Properties

        private ObservableCollection<DOImportExportRoutine> _importExportRoutines;

        /// <summary>
        /// The getter loads lazily. When the field is null, it fetches the routines of _routineType
        /// and assigns them through the setter, so the selection handler gets attached.
        /// InitializeViewModel sets this property to null to force a reload on the next read.
        /// </summary>
        public ObservableCollection<DOImportExportRoutine> ImportExportRoutines
        {
            get
            {
                if (_importExportRoutines == null)
                {
                    ImportExportRoutines = new ObservableCollection<DOImportExportRoutine>(CurrentClientHelper.ClientAdmin.GetImportExportRoutines(_routineType));
                }
                return _importExportRoutines;
            }

            set
            {
                if (_importExportRoutines == value)
                    return;

                _importExportRoutines = value;
                if (_importExportRoutines != null)
                {
                    // GetDefaultView returns the same view for the same collection. Unsubscribing
                    // before subscribing keeps the handler from firing twice if that view already
                    // carries it.
                    CollectionViewSource.GetDefaultView(_importExportRoutines).CurrentChanged -= _routines_CurrentChanged;
                    CollectionViewSource.GetDefaultView(_importExportRoutines).CurrentChanged += _routines_CurrentChanged;
                }

                NotifyPropertyChanged(_importExportRoutineEventArgs);
            }
        }

        /// <summary>
        /// Maps the list selection onto CurrentRoutine. The default view of an ObservableCollection
        /// is a ListCollectionView; any other sender is ignored. When the view has no current item,
        /// CurrentRoutine becomes null.
        /// </summary>
        private void _routines_CurrentChanged(object sender, EventArgs e)
        {
            ListCollectionView colView = sender as ListCollectionView;
            if (colView != null)
                this.CurrentRoutine = colView.CurrentItem as DOImportExportRoutine;
        }

        public static readonly PropertyChangedEventArgs _importExportRoutineEventArgs =
           ObservableHelper.CreateArgs<ImportExportViewModel>(x => x.ImportExportRoutines);

        private string _importExportDisplayName;

        /// <summary>
        /// The getter recomputes the text from _routineType on every read and routes it through the
        /// setter. That setter raises a change only when the text differs, for example on the first
        /// read after switching to Export.
        /// </summary>
        public string ImportExportDisplayName
        {
            get
            {
                ImportExportDisplayName = _routineType == ImportExportType.Import ? "Import" : "Export";
                return _importExportDisplayName;
            }

            set
            {
                if (_importExportDisplayName == value)
                    return;

                _importExportDisplayName = value;
                NotifyPropertyChanged(_importExportDisplayNameEventArgs);
            }
        }

        public static readonly PropertyChangedEventArgs _importExportDisplayNameEventArgs =
           ObservableHelper.CreateArgs<ImportExportViewModel>(x => x.ImportExportDisplayName);

        private DOImportExportRoutine _currentRoutine;

        /// <summary>
        /// Central point for switching routines. Every list selection, reload and reinitialization
        /// passes through here, and the change notifications at the end refresh every computed
        /// property that depends on the routine.
        /// </summary>
        public DOImportExportRoutine CurrentRoutine
        {
            get { return _currentRoutine; }
            set
            {
                if (_currentRoutine == value)
                    return;

                // If this is going to be a new record then stop editing the old record
                if (_currentRoutine != null)
                {
                    // Releases the lock held for the outgoing routine, keyed by the type's full
                    // name, its ID and the current user. This runs for any non-null outgoing
                    // routine, including the placeholder and routines only viewed read-only.
                    CurrentClientHelper.ClientAudit.ReleaseLockByType2(typeof(DOImportExportRoutine).FullName, _currentRoutine.ImportExportRoutineID, CurrentUserSession.User.UserID);
                }

                _currentRoutine = value;

                if (_currentRoutine != null)
                {
                    // An ID of 0 marks an unsaved routine. The mode is set to AddingNew first. The
                    // passed object is then replaced by a freshly created blank CSV routine named
                    // with _newRoutineName. From then on CurrentRoutine and the list item are
                    // different objects.
                    if (CurrentRoutine.ImportExportRoutineID == 0)
                    {
                        CurrentViewMode = ViewMode.AddingNew;
                        _currentRoutine = CurrentClientHelper.ClientAdmin.CreateNewImportExportRoutine(_routineType, ImportExportFileType.CSV, 0, _newRoutineName);
                        // Starts with an empty selection. The SelectedFields setter then adds any
                        // required fields from AvailableFields, if those are loaded, and pulls in
                        // the required parameters.
                        SelectedFields = new ObservableCollection<DOImportExportField>();
                    }
                    else
                    {
                        // A saved routine opens read-only.
                        CurrentViewMode = ViewMode.ReadOnly;
                        // SelectedParameters is cleared before RefreshFields runs. The
                        // SelectedFields setter reads SelectedParameters, and with the field
                        // cleared the lazy getter loads the new routine's parameters rather than
                        // reusing the previous routine's.
                        SelectedParameters = null;
                        RefreshFields();
                    }
                    ConvertDataModelToViewModel();
                }

                // Raises change notifications for every routine-dependent property. These
                // properties are computed or mirrored from the routine, so they would not refresh
                // on their own.
                NotifyPropertyChanged(_currentRoutineEventArgs);
                NotifyPropertyChanged(_isDataTypesEnabledEventArgs);
                NotifyPropertyChanged(_showExportParameterEventArgs);
                NotifyPropertyChanged(_hasColumnHeadersEventArgs);
                NotifyPropertyChanged(_routineFileTypeEventArgs);
                NotifyPropertyChanged(_showExportButtonEventArgs);
                NotifyPropertyChanged(_showImportPrintButtonEventArgs);
            }
        }

        public static readonly PropertyChangedEventArgs _currentRoutineEventArgs =
           ObservableHelper.CreateArgs<ImportExportViewModel>(x => x.CurrentRoutine);

        /// <summary>
        /// Built from the enum name. For example, ImportExportType.Import yields "Import Routines".
        /// </summary>
        public string RoutineListLabel
        {
            get
            {
                string label = Enum.GetName(typeof(ImportExportType), RoutineType);
                label = label + " Routines";
                return label;
            }
        }

        public static readonly PropertyChangedEventArgs _routineListLabelEventArgs =
           ObservableHelper.CreateArgs<ImportExportViewModel>(x => x.RoutineListLabel);

        private List<DOLookupInternal> _routineDataTypes;

        /// <summary>
        /// The getter loads the data types for _routineType lazily. The setter re-hooks
        /// CurrentChanged on the new list's default view, unsubscribing first so the handler does
        /// not fire twice.
        /// </summary>
        public List<DOLookupInternal> RoutineDataTypes
        {
            get
            {
                if (_routineDataTypes == null)
                {
                    RoutineDataTypes = CurrentClientHelper.ClientAdmin.GetImportExportDataTypes(_routineType);
                }
                return _routineDataTypes;
            }

            set
            {
                if (_routineDataTypes == value)
                    return;

                _routineDataTypes = value;
                NotifyPropertyChanged(_routineDataTypesEventArgs);
                cvRoutineDataTypes = CollectionViewSource.GetDefaultView(_routineDataTypes);
                cvRoutineDataTypes.CurrentChanged -= new EventHandler(cvRoutineDataTypes_CurrentChanged);
                cvRoutineDataTypes.CurrentChanged += new EventHandler(cvRoutineDataTypes_CurrentChanged);
            }
        }

        public static readonly PropertyChangedEventArgs _routineDataTypesEventArgs =
           ObservableHelper.CreateArgs<ImportExportViewModel>(x => x.RoutineDataTypes);

        /// <summary>
        /// This is fired off when the current routine data type changes
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void cvRoutineDataTypes_CurrentChanged(object sender, EventArgs e)
        {
            // Mirrors the chosen lookup item into SelectedRoutineDataType, or null when nothing is
            // chosen.
            object item = cvRoutineDataTypes.CurrentItem;

            if (item != null)
            {
                SelectedRoutineDataType = item as DOLookupInternal;
            }
            else
            {
                SelectedRoutineDataType = null;
            }

            if (CurrentRoutine != null)
            {
                // Available fields are fetched using CurrentRoutine.RoutineType and
                // CurrentRoutine.RoutineDataType, not the lookup item. The fetched list is cached
                // on the routine, and the observable copy feeds the view. RefreshFields then
                // rebuilds the selection so required fields of the new type are merged in.
                CurrentRoutine.AvailableFields = CurrentClientHelper.ClientAdmin.GetImportExportAvailableFields(CurrentRoutine.RoutineType, CurrentRoutine.RoutineDataType);
                AvailableFields = new ObservableCollection<DOImportExportField>(CurrentRoutine.AvailableFields);
                RefreshFields();
            }
            else
            {
                // With no routine selected, the data-type selection is cleared and the field list
                // emptied.
                cvRoutineDataTypes.MoveCurrentToPosition(-1);
                AvailableFields = null;
            }
        }

        private DOLookupInternal _selectedRoutineDataType;

        /// <summary>
        /// Changing the data type also raises ShowExportParameter, because that flag depends on a
        /// data type being selected.
        /// </summary>
        public DOLookupInternal SelectedRoutineDataType
        {
            get { return _selectedRoutineDataType; }
            set
            {
                if (_selectedRoutineDataType == value)
                    return;

                _selectedRoutineDataType = value;
                NotifyPropertyChanged(_selectedRoutineDataTypeEventArgs);
                NotifyPropertyChanged(_showExportParameterEventArgs);
            }
        }

        public static readonly PropertyChangedEventArgs _selectedRoutineDataTypeEventArgs =
           ObservableHelper.CreateArgs<ImportExportViewModel>(x => x.SelectedRoutineDataType);

        /// <summary>
        /// The data type can be chosen only for an unsaved routine (ID 0) and only while the
        /// routine list has items. Saved routines keep their type.
        /// </summary>
        public bool IsDataTypesEnabled
        {
            get
            {
                if (CurrentRoutine != null && CurrentRoutine.ImportExportRoutineID == 0 && IsRoutinesEnabled)
                    return true;
                else
                    return false;
            }
        }

        public static readonly PropertyChangedEventArgs _isDataTypesEnabledEventArgs =
           ObservableHelper.CreateArgs<ImportExportViewModel>(x => x.IsDataTypesEnabled);

        /// <summary>
        /// Reading ImportExportRoutines here can trigger the lazy load from the client. The result
        /// is false for a null list or an empty list.
        /// </summary>
        public bool IsRoutinesEnabled
        {
            get
            {
                if (ImportExportRoutines == null || ImportExportRoutines.Count == 0)
                    return false;
                else
                    return true;
            }
        }

        public static readonly PropertyChangedEventArgs _isRoutinesEnabledEventArgs =
           ObservableHelper.CreateArgs<ImportExportViewModel>(x => x.IsRoutinesEnabled);

        private ObservableCollection<DOImportExportField> _availableFields;

        /// <summary>
        /// A null assignment leaves cvAvailableFields pointing at the previous collection's view.
        /// </summary>
        public ObservableCollection<DOImportExportField> AvailableFields
        {
            get { return _availableFields; }
            set
            {
                if (_availableFields == value)
                    return;

                _availableFields = value;
                NotifyPropertyChanged(_availableFieldsEventArgs);
                if (_availableFields != null)
                {
                    cvAvailableFields = CollectionViewSource.GetDefaultView(_availableFields);
                }
            }
        }

        public static readonly PropertyChangedEventArgs _availableFieldsEventArgs =
           ObservableHelper.CreateArgs<ImportExportViewModel>(x => x.AvailableFields);

        private ObservableCollection<DOImportExportField> _selectedFields;

        /// <summary>
        /// No equality check is made, so assigning the same collection reruns the merge below. When
        /// both the available and selected lists exist, each required available field missing by
        /// ImportExportFieldID is appended. For example, if required field 5 is available and not
        /// yet selected, field 5 is added. This path reads CurrentRoutine and SelectedParameters,
        /// so it needs a current routine.
        /// </summary>
        public virtual ObservableCollection<DOImportExportField> SelectedFields
        {
            get { return _selectedFields; }
            set
            {
                _selectedFields = value;
                NotifyPropertyChanged(_selectedFieldsEventArgs);

                if (_availableFields != null && _selectedFields != null)
                {
                    foreach (DOImportExportField availField in AvailableFields)
                    {
                        if (availField.IsRequired &&
                            _selectedFields.FirstOrDefault(x => x.ImportExportFieldID == availField.ImportExportFieldID) == null)
                        {
                            // Appends the same instance held in AvailableFields. AddFieldCommand,
                            // by contrast, adds a deep clone.
                            SelectedFields.Add(availField);
                        }
                    }

                    if (_selectedFields != null)
                    {
                        // AvailableParameters is replaced by the required subset of the parameters
                        // offered for this data type and these fields.
                        // ExecuteEditExportParametersCommand later replaces it with the full list.
                        AvailableParameters =
                            CurrentClientHelper.ClientAdmin.GetImportExportAvailableParameters(CurrentRoutine.RoutineDataType, _selectedFields.ToList())
                            .Where(x => x.IsRequired).ToList();

                        foreach (DOImportExportParameter availPar in AvailableParameters)
                        {
                            // Adds each required parameter whose ParameterID is not yet selected.
                            // Reading SelectedParameters may first load the routine's saved
                            // parameters from the client.
                            if (!SelectedParameters.Any(x => x.ParameterID == availPar.ParameterID))
                            {
                                SelectedParameters.Add(availPar);
                            }
                        }
                    }
                }

                if (_selectedFields != null)
                {
                    // Keeps the remove-field command's view in step with the collection currently
                    // shown.
                    cvSelectedFields = CollectionViewSource.GetDefaultView(_selectedFields);
                }
            }
        }

        public static readonly PropertyChangedEventArgs _selectedFieldsEventArgs =
           ObservableHelper.CreateArgs<ImportExportViewModel>(x => x.SelectedFields);

        /// <summary>
        /// True only for an export routine that has a routine and a selected data type.
        /// </summary>
        public bool ShowExportParameter
        {
            get
            {
                if (RoutineType == ImportExportType.Export && CurrentRoutine != null && SelectedRoutineDataType != null)
                    return true;
                else
                    return false;
            }
        }

        public static readonly PropertyChangedEventArgs _showExportParameterEventArgs =
           ObservableHelper.CreateArgs<ImportExportViewModel>(x => x.ShowExportParameter);

        private List<DOImportExportParameter> _availableParameters;

        /// <summary>
        /// A plain list, so changes to its contents are not announced. It is always replaced as a
        /// whole, which raises the notification.
        /// </summary>
        public List<DOImportExportParameter> AvailableParameters
        {
            get { return _availableParameters; }
            set
            {
                if (_availableParameters == value)
                    return;

                _availableParameters = value;
                NotifyPropertyChanged(_availableParametersEventArgs);
            }
        }

        public static readonly PropertyChangedEventArgs _availableParametersEventArgs =
           ObservableHelper.CreateArgs<ImportExportViewModel>(x => x.AvailableParameters);

        private ObservableCollection<DOImportExportParameter> _selectedParameters;

        /// <summary>
        /// When the field is null and a routine exists, the getter loads that routine's saved
        /// parameters by ImportExportRoutineID. With no routine it returns null.
        /// </summary>
        public ObservableCollection<DOImportExportParameter> SelectedParameters
        {
            get
            {
                if (_selectedParameters == null && CurrentRoutine != null)
                    SelectedParameters = new ObservableCollection<DOImportExportParameter>((CurrentClientHelper.ClientAdmin.GetImportExportRoutineParameters(CurrentRoutine.ImportExportRoutineID)));

                return _selectedParameters;
            }
            set
            {
                if (_selectedParameters == value)
                    return;

                _selectedParameters = value;
                NotifyPropertyChanged(_selectedParametersEventArgs);
            }
        }

        public static readonly PropertyChangedEventArgs _selectedParametersEventArgs =
           ObservableHelper.CreateArgs<ImportExportViewModel>(x => x.SelectedParameters);

        private DOImportExportParameter _selectedParameter;

        public DOImportExportParameter SelectedParameter
        {
            get { return _selectedParameter; }
            set
            {
                if (_selectedParameter == value)
                    return;

                _selectedParameter = value;
                NotifyPropertyChanged(_selectedParameterEventArgs);
            }
        }

        public static readonly PropertyChangedEventArgs _selectedParameterEventArgs =
           ObservableHelper.CreateArgs<ImportExportViewModel>(x => x.SelectedParameter);

        private DOImportExportParameter _selectedAvailableParameter;

        public DOImportExportParameter SelectedAvailableParameter
        {
            get { return _selectedAvailableParameter; }
            set
            {
                if (_selectedAvailableParameter == value)
                    return;

                _selectedAvailableParameter = value;
                NotifyPropertyChanged(_selectedAvailableParameterEventArgs);
            }
        }

        public static readonly PropertyChangedEventArgs _selectedAvailableParameterEventArgs =
           ObservableHelper.CreateArgs<ImportExportViewModel>(x => x.SelectedAvailableParameter);

        private ImportExportFileType _routineFileType = ImportExportFileType.CSV;

        /// <summary>
        /// The getter copies the routine's file type through the setter on every read. The setter
        /// writes the value back into CurrentRoutine, so a changed value needs a current routine.
        /// It also raises ShowHasColumnHeaders, which depends on the file type.
        /// </summary>
        public ImportExportFileType RoutineFileType
        {
            get
            {
                if (CurrentRoutine != null)
                    RoutineFileType = CurrentRoutine.RoutineFileType;

                return _routineFileType;
            }
            set
            {
                if (_routineFileType == value)
                    return;

                _routineFileType = value;
                CurrentRoutine.RoutineFileType = _routineFileType;
                NotifyPropertyChanged(_routineFileTypeEventArgs);
                NotifyPropertyChanged(_showHasColumnHeadersEventArgs);
            }
        }

        public static readonly PropertyChangedEventArgs _routineFileTypeEventArgs =
           ObservableHelper.CreateArgs<ImportExportViewModel>(x => x.RoutineFileType);

        private bool _showHasColumnHeaders = false;

        /// <summary>
        /// The column-header option is shown only for import routines whose file type is not XML.
        /// The getter recomputes the value through the setter on each read.
        /// </summary>
        public bool ShowHasColumnHeaders
        {
            get
            {
                if (CurrentRoutine != null && CurrentRoutine.RoutineFileType != ImportExportFileType.XML && CurrentRoutine.RoutineType == ImportExportType.Import)
                    ShowHasColumnHeaders = true;
                else
                    ShowHasColumnHeaders = false;

                return _showHasColumnHeaders;
            }
            set
            {
                if (_showHasColumnHeaders == value)
                    return;

                _showHasColumnHeaders = value;
                NotifyPropertyChanged(_showHasColumnHeadersEventArgs);
            }
        }

        public static readonly PropertyChangedEventArgs _showHasColumnHeadersEventArgs =
           ObservableHelper.CreateArgs<ImportExportViewModel>(x => x.ShowHasColumnHeaders);

        private bool _hasColumnHeaders = false;

        /// <summary>
        /// The getter copies the routine's flag into the field without a notification. The setter
        /// writes the new value back to CurrentRoutine and then reshapes the field lists, so it
        /// needs a routine plus non-null selected and available lists.
        /// </summary>
        public bool HasColumnHeaders
        {
            get
            {
                if (CurrentRoutine != null)
                {
                    _hasColumnHeaders = CurrentRoutine.HasColumnHeaders;
                }

                return _hasColumnHeaders;
            }

            set
            {
                if (_hasColumnHeaders == value)
                    return;

                _hasColumnHeaders = value;
                CurrentRoutine.HasColumnHeaders = _hasColumnHeaders;
                NotifyPropertyChanged(_hasColumnHeadersEventArgs);
                if (_hasColumnHeaders)
                {
                    // Turning headers on drops fields whose ObjectPropertyName is IGNORE or
                    // CUSTOMFIELD from both lists. The loops run backwards so RemoveAt does not
                    // shift indexes not yet visited. For example, [A, IGNORE, B] is checked at
                    // index 2 (kept), index 1 (removed) and index 0 (kept), giving [A, B].
                    for (int i = _selectedFields.Count - 1; i >= 0; i--)
                    {
                        if (_selectedFields[i].ObjectPropertyName == "IGNORE" ||
                            _selectedFields[i].ObjectPropertyName == "CUSTOMFIELD")
                        {
                            _selectedFields.RemoveAt(i);
                        }
                    }
                    for (int i = _availableFields.Count - 1; i >= 0; i--)
                    {
                        if (_availableFields[i].ObjectPropertyName == "IGNORE" ||
                            _availableFields[i].ObjectPropertyName == "CUSTOMFIELD")
                        {
                            _availableFields.RemoveAt(i);
                        }
                    }
                }
                else
                {
                    // Turning headers off restores the full available list from the routine's
                    // cached fields, fetching them first if none are cached. Fields removed from
                    // the selection stay removed.
                    if (CurrentRoutine.AvailableFields == null)
                        CurrentRoutine.AvailableFields = CurrentClientHelper.ClientAdmin.GetImportExportAvailableFields(CurrentRoutine.RoutineType, CurrentRoutine.RoutineDataType);

                    AvailableFields = new ObservableCollection<DOImportExportField>(CurrentRoutine.AvailableFields);
                }
            }
        }

        public static readonly PropertyChangedEventArgs _hasColumnHeadersEventArgs =
                   ObservableHelper.CreateArgs<ImportExportViewModel>(x => x.HasColumnHeaders);

        private List<DOReportParameterValue> _quickDates;

        /// <summary>
        /// Loaded lazily from the report date selections for the current application settings.
        /// </summary>
        public List<DOReportParameterValue> QuickDates
        {
            get
            {
                if (_quickDates == null)
                {
                    QuickDates = CommonFunctions.GetReportDateSelections(CurrentApplicationSettingContext, false);
                }
                return _quickDates;
            }

            set
            {
                if (_quickDates == value)
                    return;

                _quickDates = value;
                NotifyPropertyChanged(_quickDatesEventArgs);
            }
        }

        public static readonly PropertyChangedEventArgs _quickDatesEventArgs =
           ObservableHelper.CreateArgs<ReportParameterViewModel>(x => x.QuickDates);

        #endregion Import Export Routines Properties

        #region Parameter Editing

        private bool _showImportPrintButton;

        /// <summary>
        /// True for a saved import routine, meaning one not named with the placeholder name. The
        /// getter recomputes the value through the setter on each read.
        /// </summary>
        public bool ShowImportPrintButton
        {
            get
            {
                if (CurrentRoutine != null && CurrentRoutine.RoutineType == ImportExportType.Import && CurrentRoutine.Name != _newRoutineName)
                    ShowImportPrintButton = true;
                else
                    ShowImportPrintButton = false;

                return _showImportPrintButton;
            }
            set
            {
                if (_showImportPrintButton == value)
                    return;

                _showImportPrintButton = value;
                NotifyPropertyChanged(_showImportPrintButtonEventArgs);
            }
        }

        public static readonly PropertyChangedEventArgs _showImportPrintButtonEventArgs =
            ObservableHelper.CreateArgs<ImportExportViewModel>(x => x.ShowImportPrintButton);

        private bool _showExportButton;

        /// <summary>
        /// Same rule as ShowImportPrintButton, but for export routines.
        /// </summary>
        public bool ShowExportButton
        {
            get
            {
                if (CurrentRoutine != null && CurrentRoutine.RoutineType == ImportExportType.Export && CurrentRoutine.Name != _newRoutineName)
                    ShowExportButton = true;
                else
                    ShowExportButton = false;

                return _showExportButton;
            }
            set
            {
                if (_showExportButton == value)
                    return;

                _showExportButton = value;
                NotifyPropertyChanged(_showExportButtonEventArgs);
            }
        }

        public static readonly PropertyChangedEventArgs _showExportButtonEventArgs =
           ObservableHelper.CreateArgs<ImportExportViewModel>(x => x.ShowExportButton);

        #endregion Parameter Editing

        #region CreateRoutineCommand

        /// <summary>
        /// Gets and private sets the ExecuteCreateRoutine command
        /// </summary>
        public SimpleCommand<object, object> CreateRoutineCommand { get; private set; }

        /// <summary>
        /// Enabled only while no routine is selected. InitializeViewModel selects the placeholder,
        /// so the list selection has to be cleared first.
        /// </summary>
        private bool CanExecuteCreateRoutineCommand
        {
            get
            {
                return (CurrentRoutine == null);
            }
        }

        /// <summary>
        /// Creates a new import / export routine
        /// </summary>
        private void ExecuteCreateRoutineCommand()
        {
            try
            {
                // Adds a new CSV routine named "New Routine" to the list and makes it current.
                // MoveCurrentTo raises CurrentChanged, which routes through
                // _routines_CurrentChanged into the CurrentRoutine setter, where an ID of 0 is
                // replaced by a fresh placeholder-named blank.
                DOImportExportRoutine routine = CurrentClientHelper.ClientAdmin.CreateNewImportExportRoutine(_routineType, ImportExportFileType.CSV, 0, "New Routine");
                ImportExportRoutines.Add(routine);
                CollectionViewSource.GetDefaultView(_importExportRoutines).MoveCurrentTo(routine);
                CurrentViewMode = ViewMode.AddingNew;
            }
            catch (Exception ex)
            {
                // Most commands share this handler. The exception is passed to
                // ExceptionHelper.CheckExceptionType with GlobalException, its message is shown in
                // an error box, and it is logged through ClientAudit.
                ExceptionHelper.CheckExceptionType(ex, typeof(GlobalException));
                _messageBoxService.ShowError(ex.Message);
                CurrentClientHelper.ClientAudit.LogException(ex, EventCategory.Client);
            }
        }

        #endregion CreateRoutineCommand

        #region SaveImportExportRoutineCommand

        /// <summary>
        /// Gets and private sets the ExecuteSaveRoutine command
        /// </summary>
        public SimpleCommand<object, object> SaveImportExportRoutineCommand { get; private set; }

        /// <summary>
        /// Can Execute Save
        /// </summary>
        /// <returns>True if command can execute, False if it can't</returns>
        private bool CanExecuteSaveImportExportRoutineCommand
        {
            get
            {
                // Enabled in Editing or AddingNew, for a routine that exists and does not carry
                // the placeholder name.
                return (CurrentViewMode != ViewMode.ReadOnly && (CurrentRoutine != null && CurrentRoutine.Name != _newRoutineName));
            }
        }

        /// <summary>
        /// Save the Import / Export Routine with the changes made
        /// </summary>
        private void ExecuteSaveImportExportRoutineCommand(object initializeVM)
        {
            try
            {
                // ActualFields is rebuilt from scratch. Each selected field becomes one
                // routine-field record holding the field ID and the routine ID, in display order.
                // A field allowed to appear twice therefore yields two records.
                CurrentRoutine.ActualFields.Clear();
                // The name is captured before saving because InitializeViewModel replaces
                // CurrentRoutine. It is used at the end to reselect the saved routine in the
                // reloaded list.
                var routineName = CurrentRoutine.Name;

                DOImportExportRoutineField tempRoutineField = null;
                foreach (DOImportExportField importField in SelectedFields)
                {
                    tempRoutineField = new DOImportExportRoutineField();
                    tempRoutineField.ImportExportFieldID = importField.ImportExportFieldID;
                    tempRoutineField.ImportExportRoutineID = CurrentRoutine.ImportExportRoutineID;
                    CurrentRoutine.ActualFields.Add(tempRoutineField);
                }

                CurrentRoutine.ActualParameters = SelectedParameters.ToList();

                // The lock is released only after the save succeeds. If SaveImportExportRoutine
                // throws, the catch block does not release it. EndEdit then commits the edit
                // snapshot taken when Editing began.
                CurrentClientHelper.ClientAdmin.SaveImportExportRoutine(CurrentRoutine);
                CurrentClientHelper.ClientAudit.ReleaseLockByType2(typeof(DOImportExportRoutine).FullName, CurrentRoutine.ImportExportRoutineID, CurrentUserSession.User.UserID);
                CurrentRoutine.EndEdit();
                //Send out a message stating to update the other open pages with the list of import routines
                if (CurrentRoutine.RoutineType == ImportExportType.Import)
                    Mediator.Instance.NotifyColleagues<bool>("Admin.ImportRoutinesChanged", true);
                else
                {
                    // Export saves also re-announce the routine list to bindings, in addition to
                    // the mediator message.
                    Mediator.Instance.NotifyColleagues<bool>("Admin.ExportRoutinesChanged", true);
                    NotifyPropertyChanged(_importExportRoutineEventArgs);
                }

                // A null or true parameter fully reinitializes the screen. False keeps the current
                // routine. In Editing, the routine is reloaded by ID; the setter sees a saved
                // routine and switches to ReadOnly, so Editing is set again afterwards, which
                // calls BeginEdit on the reloaded object.
                if (initializeVM == null || (bool)initializeVM)
                {
                    InitializeViewModel();
                }
                else
                {
                    if (CurrentViewMode == ViewMode.Editing)
                    {
                        CurrentRoutine = CurrentClientHelper.ClientAdmin.GetImportExportRoutineByID(CurrentRoutine.ImportExportRoutineID);
                        CurrentViewMode = ViewMode.Editing;
                    }
                }

                // Reselects the saved routine by name in the current list. With duplicate names,
                // LastOrDefault picks the last one: for two routines named "Payroll", the later
                // one is selected. The selection again flows into the CurrentRoutine setter.
                CollectionViewSource.GetDefaultView(_importExportRoutines).MoveCurrentTo(ImportExportRoutines.LastOrDefault(x => x.Name == routineName));
            }
            catch (Exception ex)
            {
                ExceptionHelper.CheckExceptionType(ex, typeof(GlobalException));
                _messageBoxService.ShowError(ex.Message);
                CurrentClientHelper.ClientAudit.LogException(ex, EventCategory.Client);

                // Log into Audit any error that might have occurred, the type of error is Error
                EventLogEntryTypeInfusion ev = EventLogEntryTypeInfusion.Error;
                // Failures are audited under ExportUtil for export routines and under ImportUtil
                // otherwise.
                EventCategory eventCategory = (RoutineType == ImportExportType.Export ? EventCategory.ExportUtil : EventCategory.ImportUtil);
                string category = "Save Routine Failed";
                // Set the audit event description variable
                string reason = "an unknown error occurred.";
                // Only an empty field selection gets a specific reason. In that case the
                // description reads "When trying to save the Import/Export routine, no selected
                // fields were found."
                if (SelectedFields.Count == 0)
                {
                    reason = "no selected fields were found.";
                }
                string description = string.Format("When trying to save the Import/Export routine, {0}",
                    reason);
                CurrentClientHelper.ClientAudit.LogEvent(ev, eventCategory, category, description);
            }
        }

        #endregion SaveImportExportRoutineCommand

        #region EditImportExportRoutineCommand

        /// <summary>
        /// Gets and private sets the EditImportExportRoutine command
        /// </summary>
        public SimpleCommand<object, object> EditImportExportRoutineCommand { get; private set; }

        /// <summary>
        /// Can Execute EditImportExportRoutine command
        /// If ViewMode is ReadOnly then can execute
        /// </summary>
        private bool CanExecuteEditImportExportRoutineCommand
        {
            get
            {
                // Editing can start only from ReadOnly. It reads the backing field directly.
                return (_currentViewMode == ViewMode.ReadOnly);
            }
        }

        /// <summary>
        /// Locks and reloads the routine for editing, otherwise returns to read only
        /// </summary>
        private void ExecuteEditImportExportRoutineCommand()
        {
            try
            {
                if (CurrentViewMode == ViewMode.ReadOnly)
                {
                    // The lock is taken on the type name and routine ID. If AcquireLockByType2
                    // returns false, nothing changes and the routine stays read-only.
                    if (CurrentRoutine != null && CurrentClientHelper.ClientAudit.AcquireLockByType2(typeof(DOImportExportRoutine).FullName, CurrentRoutine.ImportExportRoutineID, false, true))
                    {
                        // Loads a fresh copy after the lock is held, so edits start from the
                        // latest saved state.
                        DOImportExportRoutine lockedRoutine = CurrentClientHelper.ClientAdmin.GetImportExportRoutineByID(CurrentRoutine.ImportExportRoutineID);
                        // Clearing the field first stops the CurrentRoutine setter from releasing
                        // the lock just acquired, since that setter releases the outgoing non-null
                        // routine. It also keeps the equality check from skipping the assignment.
                        _currentRoutine = null;
                        CurrentRoutine = lockedRoutine;
                        // The setter has just set ReadOnly for this saved routine. Setting Editing
                        // afterwards triggers BeginEdit on the locked copy.
                        CurrentViewMode = ViewMode.Editing;
                    }
                }
                else
                {
                    CurrentViewMode = ViewMode.ReadOnly;
                }
            }
            catch (Exception ex)
            {
                ExceptionHelper.CheckExceptionType(ex, typeof(GlobalException));
                _messageBoxService.ShowError(ex.Message);
                CurrentClientHelper.ClientAudit.LogException(ex, EventCategory.Client);
            }
        }

        #endregion EditImportExportRoutineCommand

        #region DeleteImportExportRoutineCommand

        /// <summary>
        /// Gets and private sets the DeleteImportExportRoutine command
        /// </summary>
        public SimpleCommand<object, object> DeleteImportExportRoutineCommand { get; private set; }

        /// <summary>
        /// Can Execute DeleteImportExportRoutine command
        /// If a routine is selected then can execute
        /// </summary>
        private bool CanExecuteDeleteImportExportRoutineCommand
        {
            get
            {
                return (CurrentRoutine != null);
            }
        }

        /// <summary>
        /// Deletes the current routine after confirmation
        /// </summary>
        private void ExecuteDeleteImportExportRoutineCommand()
        {
            try
            {
                bool proceed = true;

                // Deletion happens only after a Yes answer.
                if (proceed && _messageBoxService.ShowYesNo("Are you sure you want to delete this routine?", CustomDialogIcons.Question) == CustomDialogResults.Yes)
                {
                    CurrentClientHelper.ClientAdmin.DeleteImportExportRoutine(CurrentRoutine);
                    // Reinitializing sets CurrentRoutine to null, which releases the lock on the
                    // deleted routine's ID through the setter. It then reloads the list without
                    // that routine.
                    InitializeViewModel();
                    _messageBoxService.ShowInformation("Routine has been deleted.");
                }
            }
            catch (Exception ex)
            {
                ExceptionHelper.CheckExceptionType(ex, typeof(GlobalException));
                _messageBoxService.ShowError(ex.Message);
                CurrentClientHelper.ClientAudit.LogException(ex, EventCategory.Client);
            }
        }

        #endregion DeleteImportExportRoutineCommand

        #region ResetVMCommand

        /// <summary>
        /// Gets and private sets the ResetVM command
        /// </summary>
        public SimpleCommand<object, object> ResetVMCommand { get; private set; }

        /// <summary>
        /// Can Execute ResetVM command
        /// </summary>
        /// <returns></returns>
        private bool CanExecuteResetVMCommand
        {
            get
            {
                // Always enabled. The Execute method decides between cancelling and closing.
                return (true);
            }
        }

        /// <summary>
        /// Cancels the current edit, otherwise closes the workspace
        /// </summary>
        private void ExecuteResetVMCommand()
        {
            try
            {
                // In Editing, CancelEdit reverts the routine to its BeginEdit snapshot. The lock
                // is not released here; the CurrentRoutine setter releases it when another routine
                // is selected.
                if (CurrentViewMode == ViewMode.Editing)
                {
                    //cancel the edit
                    CurrentRoutine.CancelEdit();
                    CurrentViewMode = ViewMode.ReadOnly;
                }
                else
                {
                    // Outside Editing, the command closes the whole workspace through the base
                    // class command.
                    CloseWorkSpaceCommand.Execute(true);
                }
            }
            catch (Exception ex)
            {
                ExceptionHelper.CheckExceptionType(ex, typeof(GlobalException));
                _messageBoxService.ShowError(ex.Message);
                CurrentClientHelper.ClientAudit.LogException(ex, EventCategory.Client);
            }
        }

        #endregion ResetVMCommand

        #region AddFieldCommand

        public SimpleCommand<object, object> AddFieldCommand { get; private set; }

        private bool CanExecuteAddFieldCommand
        {
            get
            {
                return true;
            }
        }

        private void ExecuteAddFieldCommand()
        {
            try
            {
                // The user's pick comes from the available list's collection view. When nothing is
                // picked, the command does nothing.
                DOImportExportField tempField = cvAvailableFields.CurrentItem as DOImportExportField;
                if (tempField != null)
                {
                    var isValid = true;

                    // Fields without AllowDuplicates are rejected when their ImportExportFieldID
                    // is already selected. For example, field 7 added twice is ignored the second
                    // time unless AllowDuplicates is set, in which case a second copy appears.
                    if (!tempField.AllowDuplicates &&
                        SelectedFields.FirstOrDefault(x => x.ImportExportFieldID == tempField.ImportExportFieldID) != null)
                    {
                        isValid = false;
                    }

                    // A deep clone is added, so each selected entry is its own object even when
                    // the same field appears twice.
                    if (isValid)
                        SelectedFields.Add(GlobalFunctions.DeepClone(tempField));
                }
            }
            catch (Exception ex)
            {
                ExceptionHelper.CheckExceptionType(ex, typeof(GlobalException));
                _messageBoxService.ShowError(ex.Message);
                CurrentClientHelper.ClientAudit.LogException(ex, EventCategory.Client);
            }
        }

        #endregion AddFieldCommand

        #region RemoveFieldCommand

        public SimpleCommand<object, object> RemoveFieldCommand { get; private set; }

        private bool CanExecuteRemoveFieldCommand
        {
            get
            {
                return true;
            }
        }

        private void ExecuteRemoveFieldCommand()
        {
            try
            {
                // The user's pick comes from the selected list's collection view.
                DOImportExportField tempField = cvSelectedFields.CurrentItem as DOImportExportField;
                if (tempField != null)
                {
                    // The lookup always finds at least the picked item itself, because that item
                    // comes from SelectedFields. As a result, any required field is kept.
                    if (tempField.IsRequired && _selectedFields.FirstOrDefault(x => x.ImportExportFieldID == tempField.ImportExportFieldID) != null)
                        return;

                    SelectedFields.Remove(tempField);
                }
            }
            catch (Exception ex)
            {
                ExceptionHelper.CheckExceptionType(ex, typeof(GlobalException));
                _messageBoxService.ShowError(ex.Message);
                CurrentClientHelper.ClientAudit.LogException(ex, EventCategory.Client);
            }
        }

        #endregion RemoveFieldCommand

        #region AddAllFieldsCommand

        public SimpleCommand<object, object> AddAllFieldsCommand { get; private set; }

        private bool CanExecuteAddAllFieldsCommand
        {
            get
            {
                return true;
            }
        }

        private void ExecuteAddAllFieldsCommand()
        {
            try
            {
                // Adds each available field whose ID is not yet selected, skipping IGNORE fields.
                // The original instances are added, not clones, and fields already present are not
                // added a second time.
                foreach (DOImportExportField field in AvailableFields)
                {
                    DOImportExportField dummy = SelectedFields.FirstOrDefault(x => x.ImportExportFieldID == field.ImportExportFieldID);
                    if (dummy == null && field.ObjectPropertyName != "IGNORE")
                        SelectedFields.Add(field);
                }
            }
            catch (Exception ex)
            {
                ExceptionHelper.CheckExceptionType(ex, typeof(GlobalException));
                _messageBoxService.ShowError(ex.Message);
                CurrentClientHelper.ClientAudit.LogException(ex, EventCategory.Client);
            }
        }

        #endregion AddAllFieldsCommand

        #region RemoveAllFieldsCommand

        public SimpleCommand<object, object> RemoveAllFieldsCommand { get; private set; }

        private bool CanExecuteRemoveAllFieldsCommand
        {
            get
            {
                return true;
            }
        }

        private void ExecuteRemoveAllFieldsCommand()
        {
            try
            {
                // Walks backwards so RemoveAt does not skip items. Required fields stay in the
                // list.
                for (int i = SelectedFields.Count - 1; i >= 0; i--)
                {
                    if (!SelectedFields[i].IsRequired)
                        SelectedFields.RemoveAt(i);
                }
            }
            catch (Exception ex)
            {
                ExceptionHelper.CheckExceptionType(ex, typeof(GlobalException));
                _messageBoxService.ShowError(ex.Message);
                CurrentClientHelper.ClientAudit.LogException(ex, EventCategory.Client);
            }
        }

        #endregion RemoveAllFieldsCommand

        #region Parameters

        #region EditExportParametersCommand

        public SimpleCommand<object, object> EditExportParametersCommand { get; private set; }

        private bool CanExecuteEditExportParametersCommand
        {
            get
            {
                // Needs an editable mode and at least one selected field, since the offered
                // parameters depend on the selected fields.
                return (CurrentViewMode != ViewMode.ReadOnly && SelectedFields != null && SelectedFields.Count > 0);
            }
        }

        private void ExecuteEditExportParametersCommand()
        {
            try
            {
                // Fetches the full list of parameters valid for the routine's data type and its
                // current fields.
                AvailableParameters = CurrentClientHelper.ClientAdmin.GetImportExportAvailableParameters(CurrentRoutine.RoutineDataType, _selectedFields.ToList());

                // Drops any selected parameter whose ParameterID is not in the new list. The loop
                // runs backwards so removal keeps the indexes valid.
                for (int i = SelectedParameters.Count - 1; i >= 0; i--)
                {
                    DOImportExportParameter dummy = AvailableParameters.FirstOrDefault(x => x.ParameterID == SelectedParameters[i].ParameterID);
                    if (dummy == null)
                        SelectedParameters.RemoveAt(i);
                }

                // Snapshots the pruned selection onto the routine before the dialog opens.
                // Cancelling rebuilds SelectedParameters from this snapshot, undoing any adds or
                // removes made in the dialog.
                CurrentRoutine.ActualParameters = SelectedParameters.ToList();

                // BeginEdit on the view model brackets the dialog. EndEdit runs on a true result;
                // a false or null result runs CancelEdit.
                BeginEdit();
                bool? result = _uiVisualizerService.ShowDialog("Admin.ExportParametersView", this);

                if (result.HasValue && result.Value)
                {
                    EndEdit();
                }
                else
                {
                    CancelEdit();
                    SelectedParameters = new ObservableCollection<DOImportExportParameter>(CurrentRoutine.ActualParameters);
                }
            }
            catch (Exception ex)
            {
                ExceptionHelper.CheckExceptionType(ex, typeof(GlobalException));
                _messageBoxService.ShowError(ex.Message);
                CurrentClientHelper.ClientAudit.LogException(ex, EventCategory.Client);
            }
        }

        #endregion EditExportParametersCommand

        #region ParametersOKCommand

        public SimpleCommand<object, object> ParametersOKCommand { get; private set; }

        private bool CanExecuteParametersOKCommand
        {
            get
            {
                return true;
            }
        }

        private void ExecuteParametersOKCommand()
        {
            try
            {
                // Closes the active pop-up, passing true.
                CloseActivePopUpCommand.Execute(true);
            }
            catch (Exception ex)
            {
                ExceptionHelper.CheckExceptionType(ex, typeof(GlobalException));
                _messageBoxService.ShowError(ex.Message);
                CurrentClientHelper.ClientAudit.LogException(ex, EventCategory.Client);
            }
        }

        #endregion ParametersOKCommand

        #region AddParameterCommand

        public SimpleCommand<object, object> AddParameterCommand { get; private set; }

        private bool CanExecuteAddParameterCommand
        {
            get
            {
                return true;
            }
        }

        private void ExecuteAddParameterCommand()
        {
            try
            {
                // Needs a non-empty offer list and a picked parameter. The pick is added only if
                // its ParameterID is offered and not already selected. Errors here are logged
                // under ExportUtil.
                if (AvailableParameters != null && AvailableParameters.Count > 0 && SelectedAvailableParameter != null)
                {
                    if (AvailableParameters.Any(x => x.ParameterID == SelectedAvailableParameter.ParameterID))
                    {
                        if (!SelectedParameters.Any(x => x.ParameterID == SelectedAvailableParameter.ParameterID))
                        {
                            SelectedParameters.Add(SelectedAvailableParameter);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                ExceptionHelper.CheckExceptionType(ex, typeof(GlobalException));
                _messageBoxService.ShowError(ex.Message);
                CurrentClientHelper.ClientAudit.LogException(ex, EventCategory.ExportUtil);
            }
        }

        #endregion AddParameterCommand

        #region RemoveParameterCommand

        public SimpleCommand<object, object> RemoveParameterCommand { get; private set; }

        private bool CanExecuteRemoveParameterCommand
        {
            get
            {
                return true;
            }
        }

        private void ExecuteRemoveParameterCommand()
        {
            try
            {
                if (SelectedParameters != null && SelectedParameters.Count > 0 && SelectedParameter != null)
                {
                    if (SelectedParameters.Any(x => x.ParameterID == SelectedParameter.ParameterID))
                    {
                        // Required parameters are refused with an information message instead of
                        // being removed.
                        if (SelectedParameter.IsRequired)
                        {
                            _messageBoxService.ShowInformation("This parameter is required and cannot be removed.");
                        }
                        else
                        {
                            SelectedParameters.Remove(SelectedParameter);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                ExceptionHelper.CheckExceptionType(ex, typeof(GlobalException));
                _messageBoxService.ShowError(ex.Message);
                CurrentClientHelper.ClientAudit.LogException(ex, EventCategory.ExportUtil);
            }
        }

        #endregion RemoveParameterCommand

        #endregion Parameters

        #region PrintImportCommand

        public SimpleCommand<object, object> PrintImportCommand { get; private set; }

        private bool CanExecutePrintImportCommand
        {
            get
            {
                // Disabled only while adding a new routine.
                return !(CurrentViewMode == ViewMode.AddingNew);
            }
        }

        private void ExecutePrintImportCommand()
        {
            try
            {
                // An edited routine is saved first with false, so the screen is not reinitialized
                // and the report reads the saved fields.
                if (CurrentViewMode == ViewMode.Editing)
                    SaveImportExportRoutineCommand.Execute(false);

                var RoutineName = CurrentRoutine.Name;
                // Takes element 0 of the dynamic reports returned by the client.
                DOReport report = CurrentClientHelper.ClientCommon.GetReports(ReportType.Dynamic)[0];

                report.ReportType = ReportType.Dynamic;
                // Adds a search-criteria parameter coded "MyRoutineName" carrying the routine's
                // name, then hands the report to a new ReportParameterViewModel to preview it.
                DOReportParameter param = CurrentClientHelper.ClientCommon.CreateReportParameter();
                param.ReportID = report.ReportID;
                param.ParameterType = ReportParameterType.SearchCriteria;
                param.DataType = ReportDataType.None;
                param.Code = "MyRoutineName";
                param.Value = RoutineName;
                report.Parameters.Add(param);

                ReportParameterViewModel _rpVM = new ReportParameterViewModel();
                _rpVM.CurrentReport = report;
                _rpVM.PreviewReportCommand.Execute(true);
            }
            catch (Exception ex)
            {
                ExceptionHelper.CheckExceptionType(ex, typeof(GlobalException));
                _messageBoxService.ShowError(ex.Message);
                CurrentClientHelper.ClientAudit.LogException(ex, EventCategory.Client);
            }
        }

        #endregion PrintImportCommand

        #region ImportDataCommand

        public SimpleCommand<object, object> ImportDataCommand { get; private set; }

        private bool CanExecuteImportDataCommand
        {
            get
            {
                // Needs a routine and is disabled while adding a new one.
                return (CurrentRoutine != null && !(CurrentViewMode == ViewMode.AddingNew));
            }
        }

        private void ExecuteImportDataCommand()
        {
            try
            {
                // Saves pending edits without reinitializing, so the import uses the stored field
                // layout.
                if (CurrentViewMode == ViewMode.Editing)
                    SaveImportExportRoutineCommand.Execute(false);

                // Captured after the save, which may have reloaded CurrentRoutine. The background
                // job then uses this object even if the selection changes.
                DOImportExportRoutine importRoutine = CurrentRoutine;

                // Clears the last file name and limits the dialog to the routine's file type.
                _openFileService.FileName = string.Empty;
                _openFileService.Filter = GetDialogFilter(importRoutine);

                bool? result = _openFileService.ShowDialog(null);
                if (result.HasValue && result.Value)
                {
                    // The job runs inside a modal progress window. The lambda updates userInfo,
                    // which is read after ShowDialog returns. An error captured by the window is
                    // rethrown so it reaches the shared catch block.
                    IProgressContext progressWindow = _uiVisualizerService.CreateProgressWindow("Common.ProgressDialog", this);

                    progressWindow.UpdateStatus(string.Format("Importing Data.{0}Please wait ...", Environment.NewLine));

                    string userInfo = "Data Imported Successfully.";

                    progressWindow.StartJob(() =>
                     {
                         // Reads the chosen file into a stream and sends it with the routine. Any
                         // non-blank text returned is appended on a new line after the success
                         // message.
                         string dataImported = CurrentClientHelper.ClientAdmin.ImportData(importRoutine,
                             ResourceManagementHelper.GetStreamFromFile(string.Empty, _openFileService.FileName));

                         if (!string.IsNullOrWhiteSpace(dataImported))
                             userInfo = string.Format("{0}{1}{2}", userInfo, Environment.NewLine, dataImported);

                         // The routine's data type is cast to ImportRoutineDataTypes. Products and
                         // GL chart of accounts imports tell their screens to refresh; other types
                         // send no message.
                         switch ((ImportRoutineDataTypes)importRoutine.RoutineDataType)
                         {
                             //Update Product's grid after an import of Products
                             case ImportRoutineDataTypes.Products:
                                 Mediator.Instance.NotifyColleagues<bool>("FixedAsset.RefreshAssetGrid ", true);
                                 break;

                             case ImportRoutineDataTypes.GLChartofAccounts:
                                 Mediator.Instance.NotifyColleagues<bool>("Financial.SearchAccountsGridUpdate", true);
                                 break;
                         }
                     }, true);
                    progressWindow.ShowDialog();

                    if (progressWindow.Error != null)
                    {
                        throw progressWindow.Error;
                    }
                    _messageBoxService.ShowInformation(userInfo);
                }
            }
            catch (Exception ex)
            {
                ExceptionHelper.CheckExceptionType(ex, typeof(GlobalException));
                _messageBoxService.ShowError(ex.Message);
                CurrentClientHelper.ClientAudit.LogException(ex, EventCategory.Client);
            }
        }

        /// <summary>
        /// Builds the file dialog filter from the file type's enum name. For CSV it returns "CSV
        /// Files (*.CSV|*.CSV;".
        /// </summary>
        private static string GetDialogFilter(DOImportExportRoutine importRoutine)
        {
            return importRoutine.RoutineFileType + " Files (*." + importRoutine.RoutineFileType + "|*." + importRoutine.RoutineFileType + ";";
        }

        #endregion ImportDataCommand

        #region ExportDataCommand

        public SimpleCommand<object, object> ExportDataCommand { get; private set; }

        private bool CanExecuteExportDataCommand
        {
            get
            {
                // Needs a routine and is disabled while adding a new one.
                return (CurrentRoutine != null && !(CurrentViewMode == ViewMode.AddingNew));
            }
        }

        private void ExecuteExportDataCommand()
        {
            try
            {
                if (CurrentViewMode == ViewMode.Editing)
                    SaveImportExportRoutineCommand.Execute(false);

                DOImportExportRoutine exportRoutine = CurrentRoutine;

                // The save dialog offers the routine's file type and proposes the routine's name
                // as the file name.
                _saveFileService.Filter = GetDialogFilter(exportRoutine);
                _saveFileService.FileName = exportRoutine.Name;

                string clientFileName = string.Empty;

                // Reloads the routine's saved parameters on each export. When there are any, the
                // ExportDataParametersView dialog, bound to this view model, collects values; a
                // result other than true stops the export.
                Parameters = new ObservableCollection<DOImportExportParameter>(CurrentClientHelper.ClientAdmin.GetImportExportRoutineParameters(CurrentRoutine.ImportExportRoutineID));
                bool proceed = true;
                if (Parameters != null && Parameters.Count > 0)
                {
                    bool? result = _uiVisualizerService.ShowDialog("Admin.ExportDataParametersView", this);
                    if (!result.HasValue || !result.Value)
                    {
                        proceed = false;
                    }
                }
                if (proceed)
                {
                    bool? result = _saveFileService.ShowDialog(null);

                    // Forces the chosen file name to end in the routine's file type, given as the
                    // enum name such as "CSV".
                    string newFilename = CheckFileExtension(_saveFileService.FileName, Enum.GetName(typeof(ImportExportFileType), exportRoutine.RoutineFileType));

                    if (result.HasValue && result.Value)
                    {
                        string streamFromSource;

                        // A wait cursor covers the server export and the file write, and the using
                        // block restores the cursor.
                        using (var wait = new WaitCursor())
                        {
                            // The values entered in the parameter dialog go onto the routine
                            // before ExportData is called.
                            exportRoutine.ActualParameters = Parameters.ToList();

                            streamFromSource = CurrentClientHelper.ClientAdmin.ExportData(exportRoutine);

                            clientFileName =
                                CommonFunctions.CreateClientFileFromSourceStream(
                                    CurrentClientHelper, _messageBoxService, newFilename, streamFromSource, true);
                        }
                        // CreateClientFileFromSourceStream reports its outcome as text. "OK"
                        // offers to open the file, "NOSOURCE" reports that there is no data, and
                        // any other value falls through with no message.
                        if (clientFileName == "OK")
                        {
                            if (_messageBoxService.ShowYesNo("Data exported." + Environment.NewLine + "Open file now?",
                                CustomDialogIcons.Question) == CustomDialogResults.Yes)
                            {
                                ResourceManagementHelper.RunProcess(newFilename);
                            }
                        }
                        else if (clientFileName == "NOSOURCE")
                        {
                            _messageBoxService.ShowInformation("There isn't any data to export.");
                        }

                        //write audit event once export has finished successfully
                        CurrentClientHelper.ClientAudit.LogEvent(EventLogEntryTypeInfusion.SuccessAudit,
                            EventCategory.ExportUtil, "Data Exported Successfully",
                            String.Format("Data was exported succesfully to '{0}'",
                                          newFilename));
                    }
                }
            }
            catch (ValidationException vEx)
            {
                // Validation failures are shown as information and are not logged.
                _messageBoxService.ShowInformation(vEx.Message);
            }
            catch (Exception ex)
            {
                ExceptionHelper.CheckExceptionType(ex, typeof(GlobalException));
                _messageBoxService.ShowError(ex.Message);
                CurrentClientHelper.ClientAudit.LogException(ex, EventCategory.Client);
            }
        }

        /// <summary>
        /// Replaces a wrong extension and appends a missing one, comparing without regard to case.
        /// "out.csv" with "CSV" is unchanged. "out.txt" becomes "out.CSV". "out" has no dot, so
        /// LastIndexOf gives -1, the whole name is compared, and the result is "out.CSV".
        /// </summary>
        private string CheckFileExtension(string fileName, string expectedFileType)
        {
            int dotIndex = fileName.LastIndexOf('.');
            string fileTypeFromFileName = fileName.Substring(dotIndex + 1);
            if (fileTypeFromFileName.ToUpper() != expectedFileType.ToUpper())
            {
                fileName = dotIndex >= 0
                    ? fileName.Substring(0, dotIndex + 1) + expectedFileType
                    : fileName + "." + expectedFileType;
            }

            return fileName;
        }

        #endregion ExportDataCommand

        #region Private Methods

        /// <summary>
        /// Order matters here. Setting CurrentRoutine to null releases any held lock. Setting the
        /// list to null makes the next read of ImportExportRoutines fetch a fresh list for
        /// _routineType.
        /// </summary>
        private void InitializeViewModel()
        {
            CurrentRoutine = null;
            ImportExportRoutines = null;

            DOImportExportRoutine blankRoutine = CurrentClientHelper.ClientAdmin.CreateNewImportExportRoutine(_routineType, ImportExportFileType.CSV, 0, _newRoutineName);
            // The placeholder goes first in the list and is selected. The selection runs through
            // _routines_CurrentChanged and the CurrentRoutine setter, which handles its ID-0 case.
            ImportExportRoutines.Insert(0, blankRoutine);
            CollectionViewSource.GetDefaultView(_importExportRoutines).MoveCurrentTo(blankRoutine);
            CurrentViewMode = ViewMode.AddingNew;
            // Both selections are cleared after the setter has run, so the empty field list it
            // created is discarded. SelectedParameters will reload lazily on its next read.
            SelectedFields = null;
            SelectedParameters = null;
        }

        private void RefreshFields()
        {
            // Rebuilds the selection from the routine's stored ActualFields in saved order. For
            // example, stored fields 3 and 8 give [3, 8], plus any required available fields the
            // SelectedFields setter merges in.
            List<DOImportExportField> tempFields = new List<DOImportExportField>();
            // An empty collection is assigned before the final one, and each assignment runs the
            // SelectedFields setter, including its required-field merge and parameter fetch.
            SelectedFields = new ObservableCollection<DOImportExportField>();
            foreach (DOImportExportRoutineField dbRoutine in CurrentRoutine.ActualFields)
            {
                tempFields.Add(dbRoutine.ImportExportField);
            }

            SelectedFields = new ObservableCollection<DOImportExportField>(tempFields);
        }

        private void ConvertDataModelToViewModel()
        {
        }

        #endregion Private Methods
    }

    #endregion ImportExportViewModel
}
