/*
 * Lets a user pick a report and a saved parameter set, edit the report's parameters, and then
 * preview, export or print the report, or save or reset the parameter values stored for that set.
 * The data flows in one direction. Setting ParameterSets selects its first set. Setting
 * SelectedReportFileName then loads CurrentReport for that set, and the CurrentReport setter
 * rebuilds Parameters. Each command runs ValidateParameters against Parameters and then runs the
 * report through CurrentClientHelper.ClientCommon into a MemoryStream. If SelectedDataSource is
 * set, that table feeds the run. Changing the current item in the default collection view of
 * ParameterSets reloads CurrentReport for the newly chosen set.
 */
using Cinch;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Data;
using System.IO;
using System.Windows;
using Infusion.CommonUtilities;
using Infusion.CommonUtilities.Exceptions;
using Infusion.CommonUtilities.Helpers;
using Infusion.DataObjects.Helpers;
using Infusion.DataObjects.Reporting;
using Infusion.ViewModels.Helpers;
using ActiveReportsDoc = DataDynamics.ActiveReports.Document.Document;
using System.Windows.Threading;

namespace Infusion.ViewModels
{
	[MEFedMVVM.ViewModelLocator.ExportViewModel("ReportParameterViewModel", true)]
	public class ReportParameterViewModel : InfViewModelBase
	{
		private BackgroundWorker _bgWorkerPreview;
		private ReportParameterDisplayType _parameterDisplayType = ReportParameterDisplayType.Default;
		private BackgroundWorker _bgWorkerExport;
		/// <summary>
		/// Default view of _parameterSets that carries the CurrentChanged subscription. It is
		/// fetched again each time SelectedReportFileName changes, and the handler is moved onto
		/// the new view.
		/// </summary>
		private System.ComponentModel.ICollectionView collectionViewSets;

		#region Create Properties

		/// <summary>
		/// Gets and sets _parameterSets
		/// </summary>
		private ObservableCollectionWrapper<DOParameterSet> _parameterSets;
		public static readonly PropertyChangedEventArgs _parameterSetsEventArgs =
			ObservableHelper.CreateArgs<ReportParameterViewModel>(x => x.ParameterSets);

		/// <summary>
		/// Gets and sets _currentReport
		/// </summary>
		private DOReport _currentReport;
		public static readonly PropertyChangedEventArgs _currentReportEventArgs =
			ObservableHelper.CreateArgs<ReportParameterViewModel>(x => x.CurrentReport);

		/// <summary>
		/// Gets and sets _reportParameters
		/// </summary>
		private ObservableCollection<DOReportParameter> _reportParameters;
		public static readonly PropertyChangedEventArgs _reportParametersEventArgs =
			ObservableHelper.CreateArgs<ReportParameterViewModel>(x => x.Parameters);

		/// <summary>
		/// Gets and sets _selectedDataSource
		/// </summary>
		private DataTable _selectedDataSource;
		public static readonly PropertyChangedEventArgs _selectedDataSourceEventArgs =
			ObservableHelper.CreateArgs<ReportParameterViewModel>(x => x.SelectedDataSource);

		/// <summary>
		/// Gets and sets _selectedSet
		/// </summary>
		private DOParameterSet _selectedSet;
		public static readonly PropertyChangedEventArgs _selectedSetEventArgs =
			ObservableHelper.CreateArgs<ReportParameterViewModel>(x => x.SelectedSet);

		/// <summary>
		/// Gets and sets _selectedReportFileName
		/// </summary>
		private string _selectedReportFileName;
		public static readonly PropertyChangedEventArgs _selectedReportFileNameEventArgs =
			ObservableHelper.CreateArgs<ReportParameterViewModel>(x => x.SelectedReportFileName);

		/// <summary>
		/// Gets and sets _isLabel
		/// </summary>
		private bool _isLabel;
		public static readonly PropertyChangedEventArgs _isLabelEventArgs =
			ObservableHelper.CreateArgs<ReportParameterViewModel>(x => x.IsLabel);

		/// <summary>
		/// Gets and sets _quickDates
		/// </summary>
		private List<DOReportParameterValue> _quickDates;
		public static readonly PropertyChangedEventArgs _quickDatesEventArgs =
			ObservableHelper.CreateArgs<ReportParameterViewModel>(x => x.QuickDates);

		/// <summary>
		/// Gets and sets _parameterDisplayType
		/// </summary>
		public static readonly PropertyChangedEventArgs _parameterDisplayTypeEventArgs =
			InfObservableHelper.CreateArgs<ReportParameterViewModel>(x => x.ParameterDisplayType);

		/// <summary>
		/// Gets and sets _isReprintReport
		/// </summary>
		private bool _isReprintReport;
		public static readonly PropertyChangedEventArgs _isReprintReportEventArgs =
			InfObservableHelper.CreateArgs<ReportParameterViewModel>(x => x.IsReprintReport);

		/// <summary>
		/// Gets and sets _disabledParameterFunctions
		/// </summary>
		private bool _disabledParameterFunctions;
		public static readonly PropertyChangedEventArgs _disabledParameterFunctionsEventArgs =
			InfObservableHelper.CreateArgs<ReportParameterViewModel>(x => x.DisableParameterFunctions);

		#endregion //Create Properties

		#region Constructor

		/// <summary>
		/// Initializes a new instance of the ReportParameterViewModel class.
		/// </summary>
		public ReportParameterViewModel()
		{
			// Each command pairs a CanExecute property with its Execute method. Export receives
			// the command parameter as the requested export type, while the other commands ignore
			// their parameter.
			PreviewReportCommand = new SimpleCommand<object, object>(
				x => CanExecutePreviewReportCommand,
				x => ExecutePreviewReportCommand());

			ExportCommand = new SimpleCommand<object, object>(
				x => CanExecuteExportCommand,
				ExecuteExportCommand);

			PrintCommand = new SimpleCommand<object, object>(
				x => CanExecutePrintCommand,
				x => ExecutePrintCommand());

			SaveParametersCommand = new SimpleCommand<object, object>(
				x => CanExecuteSaveParametersCommand,
				x => ExecuteSaveParametersCommand());

			DeleteParametersCommand = new SimpleCommand<object, object>(
				x => CanExecuteDeleteParametersCommand,
				x => ExecuteDeleteParametersCommand());

			IsCloseable = true;
		}

		#endregion //Constructor

		#region Binding Methods

		#region PreviewReport

		private bool CanExecutePreviewReportCommand
		{
			get
			{
				return true;
			}
		}

		/// <summary>
		/// Gets the PreviewReportCommand command.
		/// </summary>
		public SimpleCommand<object, object> PreviewReportCommand { get; private set; }

		private void ExecutePreviewReportCommand()
		{
			// Preview flow: the parameters are validated, the report runs inside a progress
			// window, and the resulting stream opens in a report viewer.
			IProgressContext progressContext;

			try
			{
				ValidateParameters();

				progressContext = _uiVisualizerService.CreateProgressWindow("Common.ProgressDialog", this);
				progressContext.UpdateStatus("Processing report. Please wait ...");

				MemoryStream ms = null;
				// Starts as an empty string, and the run call's out parameter replaces it. It is
				// cast to string for the viewer, so the run must return a string or null there.
				object userData = string.Empty;
				progressContext.StartJob(
					() =>
					{
						// A selected DataTable makes the run use it through LoadAndRunReport;
						// without one the report runs on its own through RunReport.
						if (_selectedDataSource != null)
						{
							ms = CurrentClientHelper.ClientCommon.LoadAndRunReport(CurrentReport, _selectedDataSource, out userData);
						}
						else
						{
							ms = CurrentClientHelper.ClientCommon.RunReport(CurrentReport, out userData);
						}
						if (CurrentReport.IsFavourite)
						{
							// Favourite reports publish their ReportType so listeners can refresh
							// favourite lists after every run, whether for preview or export.
							Mediator.Instance.NotifyColleagues<ReportType>("Report.RefreshFavouriteReportsMessage", CurrentReport.ReportType);
						}
					}, true);

				progressContext.ShowDialog();

				// Exceptions raised inside the job are stored in Error rather than escaping, so
				// after the dialog returns they are rethrown here. The catch blocks below then
				// report them, and in that case no viewer opens.
				if (progressContext.Error != null) { throw progressContext.Error; }

				var reportView = new ReportViewerViewModel(ms, (string)userData);
				reportView.DisplayName = this.CurrentReport.DefaultTitle;
				_uiVisualizerService.Show("Common.ReportViewerView", reportView, false, null);

				//To ensure NoReport Record option is not present. 
				int pageNumber = 0;
				// Searches from page 0 for the literal text "No Data" and stores whether it was
				// found in CurrentReport.NoData. The search selection is then cleared so that no
				// highlighted text remains in the viewer.
				CurrentReport.NoData = reportView.ReportDocument.Find("No Data", ref pageNumber);
				reportView.ReportDocument.ClearFindTextSelection();
			}
			catch (ValidationException ex)
			{
				_messageBoxService.ShowInformation(ex.Message);
			}
			catch (Exception ex)
			{
				ExceptionHelper.CheckExceptionType(ex, typeof(GlobalException));

				CurrentClientHelper.ClientAudit.LogException(ex, EventCategory.Exceptions);
				_messageBoxService.ShowError(ex.Message);
			}
		}

		#endregion //PreviewReport

		#region ExportReport

		private bool CanExecuteExportCommand
		{
			get
			{
				return true;
			}
		}

		/// <summary>
		/// Gets the Export command.
		/// </summary>
		public SimpleCommand<object, object> ExportCommand { get; private set; }

		private void ExecuteExportCommand(object obj)
		{
			IProgressContext progressContext;

			try
			{
				// The command parameter must be a boxed ReportExportType. Any other value raises
				// an InvalidCastException, which the general catch logs and shows.
				ReportExportType fileType = (ReportExportType)obj;
				switch (fileType)
				{
					case ReportExportType.Email:
					case ReportExportType.Email_All:
						// Only the two email types are gated. A read-only staff member is refused
						// first. A demo licence is then refused unless the physical database name
						// ends with "0000". Other export types skip both checks.
						if (CurrentUserSession.StaffMember.IsReadOnly)
						{
							_messageBoxService.ShowInformation("Infusion 10 is running in Read Only mode. Report cannot be exported as the requested type.");
							return;
						}
						if (CurrentUserSession.Licence.IsDemo && !CurrentUserSession.CurrentDatabase.PhysicalDatabaseName.EndsWith("0000"))
						{
							_messageBoxService.ShowInformation(string.Format("Reports cannot be exported as the requested type in Demonstration mode.{0}To see this functionality please register or use the Demonstration Company provided.", Environment.NewLine));
							return;
						}
						break;
					default:
						break;
				}

				// Validation runs only after the email checks pass, so a refused email export
				// never reports parameter problems.
				ValidateParameters();
				progressContext = _uiVisualizerService.CreateProgressWindow("Common.ProgressDialog", this);
				progressContext.UpdateStatus("Processing report. Please wait ...");

				MemoryStream ms = null;
				object userData = string.Empty;
				progressContext.StartJob(
					() =>
					{
						if (_selectedDataSource != null)
						{
							ms = CurrentClientHelper.ClientCommon.LoadAndRunReport(CurrentReport, _selectedDataSource, out userData);
						}
						else
						{
							ms = CurrentClientHelper.ClientCommon.RunReport(CurrentReport, out userData);
						}
						if (CurrentReport.IsFavourite)
						{
							Mediator.Instance.NotifyColleagues<ReportType>("Report.RefreshFavouriteReportsMessage", CurrentReport.ReportType);
						}
					}, true);

				progressContext.ShowDialog();

				if (progressContext.Error != null) { throw progressContext.Error; }

				// The save dialog opens only after the report has run successfully. If the user
				// cancels, fileName is an empty string, and ExportReport still receives it.
				string fileName = GetExportFileName((ReportExportType)obj, CurrentReport.DefaultTitle);
				// The wait cursor covers loading the report document and writing the export, and
				// it is restored when the using block ends.
				using (WaitCursor wait = new WaitCursor())
				{
					var doc = ReportingHelper.LoadReportDocument(ms);
					ReportingHelper.ExportReport(fileType, doc, fileName, true);
				}
			}
			catch (IOException ex)
			{
				_messageBoxService.ShowError(ex.Message);
			}
			catch (ValidationException ex)
			{
				_messageBoxService.ShowInformation(ex.Message);
			}
			catch (Exception ex)
			{
				ExceptionHelper.CheckExceptionType(ex, typeof(GlobalException));

				CurrentClientHelper.ClientAudit.LogException(ex, EventCategory.Exceptions);
				_messageBoxService.ShowError(ex.Message);
			}
		}

		#endregion //ExportReport

		#region PrintReport

		private bool CanExecutePrintCommand
		{
			get
			{
				return true;
			}
		}

		/// <summary>
		/// Gets the Print command.
		/// </summary>
		public SimpleCommand<object, object> PrintCommand { get; private set; }

		private void ExecutePrintCommand()
		{
			try
			{
				// Printing runs synchronously on the calling thread with no progress window. The
				// inner handlers deal with validation and run errors, and the outer catch reports
				// whatever those handlers throw.
				try
				{
					ValidateParameters();

					object userData = string.Empty;
					MemoryStream ms = null;
					if (_selectedDataSource != null)
						ms = CurrentClientHelper.ClientCommon.LoadAndRunReport(CurrentReport, _selectedDataSource, out userData);
					else
						ms = CurrentClientHelper.ClientCommon.RunReport(CurrentReport, out userData);

					// When the run returns a null stream, nothing prints and neither mediator
					// message is sent.
					if (ms != null)
					{
						ActiveReportsDoc report = ReportingHelper.LoadReportDocument(ms);
						// The user preference decides whether a print dialog appears before
						// printing.
						report.Print(CurrentUserSession.UserPreferenceContext.System_PrintReportsShowPrintDialog, true, true);
						if (CurrentReport.IsFavourite)
						{
							Mediator.Instance.NotifyColleagues<ReportType>("Report.RefreshFavouriteReportsMessage", CurrentReport.ReportType);
						}
						// Only a completed print announces Report.Processed with the report.
						// Preview and export never send this message.
						Mediator.Instance.NotifyColleagues<DOReport>("Report.Processed", CurrentReport);
					}
				}
				catch (ValidationException ex)
				{
					_messageBoxService.ShowInformation(ex.Message);
				}
				catch (Exception ex)
				{
					ExceptionHelper.CheckExceptionType(ex, typeof(GlobalException));

					CurrentClientHelper.ClientAudit.LogException(ex, EventCategory.Exceptions);
					_messageBoxService.ShowError(ex.Message);
				}
			}
			catch (Exception ex)
			{
				ExceptionHelper.CheckExceptionType(ex, typeof(GlobalException));

				CurrentClientHelper.ClientAudit.LogException(ex, EventCategory.Exceptions);
				_messageBoxService.ShowError(ex.Message);
			}
		}

		#endregion //PrintReport

		#region SaveParameters

		private bool CanExecuteSaveParametersCommand
		{
			get
			{
				// Save and Delete are both unavailable while DisableParameterFunctions is true.
				return !DisableParameterFunctions;
			}
		}

		public SimpleCommand<object, object> SaveParametersCommand { get; private set; }

		private void ExecuteSaveParametersCommand()
		{
			try
			{
				ValidateParameters();

				CurrentReport = CurrentClientHelper.ClientCommon.SaveReportParameterValues(CurrentReport, SelectedSet.ParameterSetID);
				_messageBoxService.ShowInformation("Report parameters saved.");
				Parameters = new ObservableCollectionWrapper<DOReportParameter>(CurrentReport.Parameters);
			}
			catch (ValidationException ex)
			{
				_messageBoxService.ShowInformation(ex.Message);
			}
			catch (Exception ex)
			{
				ExceptionHelper.CheckExceptionType(ex, typeof(GlobalException));

				CurrentClientHelper.ClientAudit.LogException(ex, EventCategory.Exceptions);
				_messageBoxService.ShowError(ex.Message);
			}
		}

		#endregion //SaveParameters

		#region DeleteParameters

		private bool CanExecuteDeleteParametersCommand
		{
			get
			{
				return !DisableParameterFunctions;
			}
		}

		public SimpleCommand<object, object> DeleteParametersCommand { get; private set; }

		private void ExecuteDeleteParametersCommand()
		{
			try
			{
				// Resetting skips ValidateParameters, so values can be purged even while some
				// parameters are invalid. SelectedSet must be non-null here.
				CurrentReport = CurrentClientHelper.ClientCommon.PurgeReportParameterValues(CurrentReport, SelectedSet.ParameterSetID);
				_messageBoxService.ShowInformation("Report parameters reset.");
				Parameters = new ObservableCollectionWrapper<DOReportParameter>(CurrentReport.Parameters);
			}
			catch (Exception ex)
			{
				ExceptionHelper.CheckExceptionType(ex, typeof(GlobalException));

				CurrentClientHelper.ClientAudit.LogException(ex, EventCategory.Exceptions);
				_messageBoxService.ShowError(ex.Message);
			}
		}

		#endregion //DeleteParameters

		#endregion //Binding Methods

		#region VM Properties

		public ObservableCollectionWrapper<DOParameterSet> ParameterSets
		{
			get { return _parameterSets; }
			set
			{
				// The check is by reference, so assigning the same wrapper again neither notifies
				// nor reselects the first set.
				if (_parameterSets == value)
					return;

				_parameterSets = value;
				NotifyPropertyChanged(_parameterSetsEventArgs);

				// A non-empty list makes its first set the selection. A null or empty list leaves
				// SelectedSet at its previous value.
				if (_parameterSets != null && _parameterSets.Count > 0)
				{
					SelectedSet = _parameterSets[0];
				}
			}
		}

		public DOReport CurrentReport
		{
			get
			{
				return _currentReport;
			}
			set
			{
				// The value must not be null, because the setter copies its Parameters into a
				// fresh collection after notifying. Because of this copy, Parameters always tracks
				// the report held here.
				if (_currentReport == value)
					return;

				_currentReport = value;
				NotifyPropertyChanged(_currentReportEventArgs);

				Parameters = new ObservableCollection<DOReportParameter>(CurrentReport.Parameters);
			}
		}

		public ObservableCollection<DOReportParameter> Parameters
		{
			get
			{
				return _reportParameters;
			}
			set
			{
				// The setter has no equality check, so every assignment, including one of the same
				// collection, raises PropertyChanged.
				_reportParameters = value;
				NotifyPropertyChanged(_reportParametersEventArgs);
			}
		}

		public DataTable SelectedDataSource
		{
			get { return _selectedDataSource; }
			set
			{
				// Assigning null clears the table, and the next preview, export or print then goes
				// through RunReport instead of LoadAndRunReport.
				if (_selectedDataSource == value)
					return;

				_selectedDataSource = value;
				NotifyPropertyChanged(_selectedDataSourceEventArgs);
			}
		}

		public DOParameterSet SelectedSet
		{
			get { return _selectedSet; }
			set
			{
				// Setting this alone does not reload the report. The reload comes from the
				// CurrentChanged handler, or from the next change of SelectedReportFileName.
				if (_selectedSet == value)
					return;

				_selectedSet = value;
				NotifyPropertyChanged(_selectedSetEventArgs);
			}
		}

		public string SelectedReportFileName
		{
			get { return _selectedReportFileName; }
			set
			{
				if (_selectedReportFileName == value)
					return;

				_selectedReportFileName = value;
				// The handler is detached from the old view before the new one is attached.
				// Without this, repeated file name changes would stack handlers and reload the
				// report several times for one set change.
				if (collectionViewSets != null)
					collectionViewSets.CurrentChanged -= new EventHandler(collectionViewSets_CurrentChanged);
				// Loads the report for this user and the selected set using the current
				// ParameterDisplayType, so a set must already be selected and the display type set
				// beforehand.
				CurrentReport = CurrentClientHelper.ClientCommon.GetReport(_selectedReportFileName, CurrentUserSession.User.UserID, SelectedSet.ParameterSetID, ParameterDisplayType);
				// GetDefaultView returns the view that list controls bound to ParameterSets share,
				// so moving the selection in the view raises CurrentChanged here.
				collectionViewSets = System.Windows.Data.CollectionViewSource.GetDefaultView(_parameterSets);
				collectionViewSets.CurrentChanged += new EventHandler(collectionViewSets_CurrentChanged);
				NotifyPropertyChanged(_selectedReportFileNameEventArgs);
			}
		}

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

		public List<DOReportParameterValue> QuickDates
		{
			get
			{
				// The dates are fetched once, on the first read while _quickDates is null. For
				// example, a first read with SelectedReportFileName equal to "FixedAsset.Label"
				// requests the label variant, and later reads return that same list even if the
				// file name changes.
				var isLabel = false;
				if (_quickDates == null)
				{
					if (SelectedReportFileName == "FixedAsset.Label")
					{
						isLabel = true;
					}
					// The list is assigned through the property setter so that PropertyChanged
					// fires for the newly loaded list.
					QuickDates = CommonFunctions.GetReportDateSelections(CurrentApplicationSettingContext, isLabel);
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
		public ReportParameterDisplayType ParameterDisplayType
		{
			// Holds the display type passed to every GetReport call. A change takes effect only on
			// the next report load, not immediately.
			get { return _parameterDisplayType; }
			set
			{
				if (_parameterDisplayType == value)
					return;

				_parameterDisplayType = value;
				NotifyPropertyChanged(_parameterDisplayTypeEventArgs);
			}
		}

		public bool IsReprintReport
		{
			get { return _isReprintReport; }
			set
			{
				if (_isReprintReport == value)
					return;

				_isReprintReport = value;
				NotifyPropertyChanged(_isReprintReportEventArgs);
			}
		}

		/// <summary>
		/// Feeds the CanExecute of the Save and Delete commands. Toggling it raises PropertyChanged
		/// for this property but not for the commands.
		/// </summary>
		public bool DisableParameterFunctions
		{
			get { return _disabledParameterFunctions; }
			set
			{
				if (_disabledParameterFunctions == value)
					return;

				_disabledParameterFunctions = value;
				NotifyPropertyChanged(_disabledParameterFunctionsEventArgs);
			}
		}

		#endregion //VM Properties

		void collectionViewSets_CurrentChanged(object sender, EventArgs e)
		{
			// The sender is cast to ListCollectionView, so this assumes the default view created
			// for the set list is a list view.
			var viewSource = (System.Windows.Data.ListCollectionView)sender;
			// Reference comparison keeps a selection that SelectedSet already matches from
			// reloading the report a second time.
			if (SelectedSet != (DOParameterSet)viewSource.CurrentItem)
			{
				SelectedSet = (DOParameterSet)viewSource.CurrentItem;
				// Reloads the report for the new set, and the CurrentReport setter then replaces
				// Parameters with that set's stored values.
				CurrentReport = CurrentClientHelper.ClientCommon.GetReport(_selectedReportFileName, CurrentUserSession.User.UserID, SelectedSet.ParameterSetID, ParameterDisplayType);
			}
		}

		private void PreviewReportBackground(IProgressContext progressContext)
		{
			var currentCulture = System.Threading.Thread.CurrentThread.CurrentCulture;
			_bgWorkerPreview = new BackgroundWorker();
			object userData = string.Empty;

			_bgWorkerPreview.DoWork += (s, args) =>
			{
				System.Threading.Thread.CurrentThread.CurrentCulture = currentCulture;
				try
				{
					args.Result = CurrentClientHelper.ClientCommon.RunReport(CurrentReport, out userData);
				}
				catch (ValidationException ex)
				{
					args.Result = null;
					_messageBoxService.ShowInformation(ex.Message);
				}
				catch (System.Exception ex)
				{
					args.Result = null;
					ExceptionHelper.CheckExceptionType(ex, typeof(GlobalException));

					CurrentClientHelper.ClientAudit.LogException(ex, EventCategory.Exceptions);

					Dispatcher.CurrentDispatcher.InvokeIfRequired(() =>
					{
						_messageBoxService.ShowError(ex.Message + Environment.NewLine + "Please check error log for more detail.");
					}, DispatcherPriority.Normal);
				}
			};

			_bgWorkerPreview.RunWorkerCompleted += (s, args) =>
			{
				try
				{
					if (args.Result != null)
					{
						var reportView = new ReportViewerViewModel(((MemoryStream)args.Result), (string)userData);
						reportView.DisplayName = this.CurrentReport.DefaultTitle;
						_uiVisualizerService.Show("Common.ReportViewerView", reportView, false, null);
					}
				}
				finally
				{
					progressContext.Finish();
				}
			};

			_bgWorkerPreview.RunWorkerAsync(progressContext);
		}

		private void ExportReportBackground(ReportExportType type, IProgressContext progressContext)
		{
			var currentCulture = System.Threading.Thread.CurrentThread.CurrentCulture;
			_bgWorkerExport = new BackgroundWorker();
			object userData = string.Empty;

			_bgWorkerExport.DoWork += (s, args) =>
			{
				System.Threading.Thread.CurrentThread.CurrentCulture = currentCulture;
				try
				{
					args.Result = CurrentClientHelper.ClientCommon.RunReport(CurrentReport, out userData);
				}
				catch (ValidationException ex)
				{
					args.Result = null;
					_messageBoxService.ShowInformation(ex.Message);
				}
				catch (System.Exception ex)
				{
					args.Result = null;
					ExceptionHelper.CheckExceptionType(ex, typeof(GlobalException));

					CurrentClientHelper.ClientAudit.LogException(ex, EventCategory.Exceptions);

					Dispatcher.CurrentDispatcher.InvokeIfRequired(() =>
					{
						_messageBoxService.ShowError(ex.Message + Environment.NewLine + "Please check error log for more detail.");
					}, DispatcherPriority.Normal);
				}
			};

			_bgWorkerExport.RunWorkerCompleted += (s, args) =>
			{
				progressContext.Finish();
				if (args.Result != null)
				{
					var report = ReportingHelper.LoadReportDocument((MemoryStream)args.Result);
					ReportingHelper.ExportReport(type, report, GetExportFileName(type, CurrentReport.DefaultTitle), true);
				}
			};

			_bgWorkerExport.RunWorkerAsync();
		}

		private string GetExportFileName(ReportExportType type, string fileName)
		{
			// The dialog is seeded with the report title as the file name and a filter derived
			// from the export type.
			_saveFileService.FileName = fileName;
			_saveFileService.Filter = ReportingHelper.GetExportDialogFilter(type);
			var result = _saveFileService.ShowDialog((Window)null);
			// Returns the chosen path. A dialog result of false clears the name, so for example
			// cancelling a dialog seeded with the title "Sales" returns an empty string instead of
			// "Sales".
			if (result == false)
			{
				_saveFileService.FileName = String.Empty;
			}
			return _saveFileService.FileName;
		}

		/// <summary>
		/// Parameters must already be populated by setting CurrentReport before this runs. An empty
		/// list passes. The first parameter whose IsValid is false stops the loop with a
		/// ValidationException, which each caller shows as information.
		/// </summary>
		private void ValidateParameters()
		{
			foreach (var parameter in Parameters)
			{
				if (!parameter.IsValid)
				{
					throw new ValidationException("Please check all parameters are valid.");
				}
			}
		}
	}
}
