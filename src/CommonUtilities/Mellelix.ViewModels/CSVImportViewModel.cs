/*
 * Backs a screen for building CSV import routines. The user picks a routine from a list that
 * starts with a new-routine placeholder, then picks a data type, which loads the destination
 * fields. Source columns come from the first line of the chosen CSV file, and the user maps them
 * onto each field. The mappings for the selected field are edited in a separate working collection
 * (MadeUpOfItems) and copied back to that field when the selection changes or on save. Saving
 * writes the routine, its fields and its mappings through the client helper services. Separately,
 * a shared StreamReader lets callers read a file line by line: OpenFileForReading, then ReadLine
 * or SkipLine while IsEOF is false, then CloseFile.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel.Composition;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Data;
using Cinch;
using Infusion.BFProxy;
using Infusion.CommonUtilities;
using Infusion.CommonUtilities.Exceptions;
using Infusion.CommonUtilities.Helpers;
using Infusion.DataObjects;
using Infusion.DataObjects.Helpers;
using Infusion.DataObjects.ImportExport;
using System.Windows.Documents;
using System.IO;

namespace Infusion.ViewModels
{
	[Export(typeof(CSVImportViewModel))]
	public class CSVImportViewModel : InfEditableValidatingViewModelBase
	{
		/// <summary>
		/// Name given to the placeholder routine inserted at the top of the list, and to the fresh
		/// routine created whenever a routine with ID 0 becomes current.
		/// </summary>
		const string _newRoutineName = "** Create New Routine **";

		#region Constructor

		/// <summary>
		/// Every command's can-execute is always true, so the buttons are never disabled by this
		/// class.
		/// </summary>
		public CSVImportViewModel()
		{
			//----- Define Commands & Events
			SaveCommand = new SimpleCommand<object, object>(
				x => CanExecuteSaveCommand,
				x => ExecuteSaveCommand());

			EditCommand = new SimpleCommand<object, object>(
				x => CanExecuteEditCommand,
				x => ExecuteEditCommand());

			DeleteCommand = new SimpleCommand<object, object>(
				x => CanExecuteDeleteCommand,
				x => ExecuteDeleteCommand());

			ImportCommand = new SimpleCommand<object, object>(
				x => CanExecuteImportCommand,
				x => ExecuteImportCommand());

			//----- Set Propeties
			this.DisplayName = "CSV Import";

			// Field initializers run before this body, so _routineType is already CSV here and in
			// the data type lookup below.
			InitializeViewModel();

			RoutineDataTypes = CurrentClientHelper.ClientAdmin.GetImportExportDataTypes(_routineType);
		}
		#endregion

		#region Save Command

		bool CanExecuteSaveCommand { get { return true; } }

		public SimpleCommand<object, object> SaveCommand { get; private set; }

		/// <summary>
		/// Order matters: first flush the working mappings, then rebuild and save the routine's
		/// fields, release its lock, then replace each field's mappings, and finally reload and
		/// reselect the routine.
		/// </summary>
		private void ExecuteSaveCommand()
		{
			try
			{
				// Update the mappings for the field have "made up" fields
				if (_selectedDestinationItem != null && this.MadeUpOfItems != null)
				{
					// Without this copy, edits to the currently selected field would not be in
					// DestinationItems when the mapping loop below runs.
					_selectedDestinationItem.MadeUpOfItems = this.MadeUpOfItems.ToList();
				}

				// loop through the destination items to setup the list of mappings
				// for the routine.
				CurrentRoutine.ActualFields.Clear();
				// Captured before the reload below because CurrentRoutine may be replaced; the
				// name is used to find the routine again in the list.
				string currentRoutineName = CurrentRoutine.Name;
				DOImportExportRoutineField detail = null;
				// ActualFields is rebuilt from scratch, with one routine field per destination
				// item whether or not it has mappings.
				foreach (DOImportExportField field in DestinationItems)
				{
					detail = new DOImportExportRoutineField();
					detail.ImportExportFieldID = field.ImportExportFieldID;
					detail.ImportExportRoutineID = CurrentRoutine.ImportExportRoutineID;
					CurrentRoutine.ActualFields.Add(detail);
				}

				CurrentClientHelper.ClientAdmin.SaveImportExportRoutine(CurrentRoutine);
				CurrentClientHelper.ClientAudit.ReleaseLockByType2(typeof(DOImportExportRoutine).FullName, CurrentRoutine.ImportExportRoutineID, CurrentUserSession.User.UserID);
				CurrentRoutine.EndEdit();
				if (CurrentRoutine.RoutineType == ImportExportType.CSV)
				{
					// notify listeners that the import routines changed
					// so they can reload the routine list.
					Mediator.Instance.NotifyColleagues<bool>("Admin.ImportRoutinesChanged", true);
				}

				// Loop through each destination item and setup what the source columns is going to be based on selected value.
				foreach (DOImportExportField item in DestinationItems)
				{
					// remove any mappings for the destination field
					CurrentClientHelper.ClientCommon.DeleteImportExportMappings(item.ImportExportFieldID, CurrentRoutine.ImportExportRoutineID);

					// now loop through any mappings for the destination field and save it
					if (item.MadeUpOfItems != null)
					{
						foreach (DOImportExportMapping mapping in item.MadeUpOfItems)
						{
							// A new mapping object is created for each entry. Only the display
							// name and rule value come from the edited mapping; the field and
							// routine IDs come from the loop item and the current routine.
							DOImportExportMapping detail2 = CurrentClientHelper.ClientCommon.CreateImportExportMapping();
							detail2.ImportExportFieldID = item.ImportExportFieldID;
							detail2.ImportExportRoutineID = CurrentRoutine.ImportExportRoutineID;
							detail2.RuleDisplayName = mapping.RuleDisplayName;
							detail2.RuleValue = mapping.RuleValue;
							CurrentClientHelper.ClientCommon.SaveImportExportMapping(detail2);
						}
					}
				}

				// if in view mode - after saving reload the routine
				if (CurrentViewMode == ViewMode.View)
				{
					// Going through the setter releases the lock on the old instance and reloads
					// the per-field mappings. The setter also switches a routine with a nonzero ID
					// to Edit mode, so the next line restores View.
					CurrentRoutine = CurrentClientHelper.ClientAdmin.GetImportExportRoutineByID(CurrentRoutine.ImportExportRoutineID);
					CurrentViewMode = ViewMode.View;
				}

				// Setup current item in routine list
				CollectionViewSource.GetDefaultView(_importExportRoutines).MoveCurrentTo(ImportExportRoutines.LastOrDefault(x => x.Name == currentRoutineName));

				_messageBoxService.ShowInformation("Routine saved");
			}
			catch (Exception ex)
			{
				// Every command handler handles failures the same way: it checks the exception
				// type, shows the message and logs it as a client exception.
				ExceptionHelper.CheckExceptionType(ex, typeof(GlobalException));
				_messageBoxService.ShowError(ex.Message);
				CurrentClientHelper.ClientAudit.LogException(ex, EventCategory.ClientException);
			}
		}
		#endregion
	
		#region Edit Command 
		bool CanExecuteEditCommand { get { return true; } }

		public SimpleCommand<object, object> EditCommand { get; private set; }

		/// <summary>
		/// Toggles the mode. From Edit, it reloads the routine from the server and switches to View
		/// only if the lock is acquired. From any other mode, it switches to Edit.
		/// </summary>
		private void ExecuteEditCommand()
		{
			try
			{
				if (CurrentViewMode == ViewMode.Edit)
				{
					if (CurrentRoutine != null)
					{
						// The setter releases the lock held for the previous instance, so the lock
						// is acquired afresh just after this reload.
						CurrentRoutine = CurrentClientHelper.ClientAdmin.GetImportExportRoutineByID(CurrentRoutine.ImportExportRoutineID);
						if (CurrentClientHelper.ClientAudit.AcquireLockByType2(typeof(DOImportExportRoutine).FullName, CurrentRoutine.ImportExportRoutineID, false, true))
						{
							CurrentViewMode = ViewMode.View;
						}
					}
				}
				else
				{
					CurrentViewMode = ViewMode.Edit;
				}
			}
			catch (Exception ex)
			{
				ExceptionHelper.CheckExceptionType(ex, typeof(GlobalException));
				_messageBoxService.ShowError(ex.Message);
				CurrentClientHelper.ClientAudit.LogException(ex, EventCategory.ClientException);
			}
		}
		#endregion

		#region Delete Command 
		bool CanExecuteDeleteCommand
		{
			get { return true; }
		}

		public SimpleCommand<object, object> DeleteCommand { get; private set; }

		void ExecuteDeleteCommand()
		{
			try
			{
				bool confirmed = true;
				if (confirmed)
				{
					if (_messageBoxService.ShowYesNo("Are you sure you want to delete this routine?", CustomDialogIcons.Question) == CustomDialogResults.Yes)
					{
						// After deletion, InitializeViewModel reloads the routine list from the
						// server and reselects the placeholder.
						CurrentClientHelper.ClientAdmin.DeleteImportExportRoutine(CurrentRoutine);
						InitializeViewModel();
						_messageBoxService.ShowInformation("Routine has been deleted.");
					}
				}
			}
			catch (Exception ex)
			{
				ExceptionHelper.CheckExceptionType(ex, typeof(GlobalException));
				_messageBoxService.ShowError(ex.Message);
				CurrentClientHelper.ClientAudit.LogException(ex, EventCategory.ClientException);
			}
		}

		#endregion

		#region Import Command 
		bool CanExecuteImportCommand { get { return true; } }

		public SimpleCommand<object, object> ImportCommand { get; private set; }

		private void ExecuteImportCommand()
		{
			try
			{
				// Both commands receive true. Nothing else happens in this handler.
				CloseWorkSpaceCommand.Execute(true);
				CloseActivePopUpCommand.Execute(true);
			}
			catch (Exception ex)
			{
				ExceptionHelper.CheckExceptionType(ex, typeof(GlobalException));
				_messageBoxService.ShowError(ex.Message);
				CurrentClientHelper.ClientAudit.LogException(ex, EventCategory.ClientException);
			}
		}
		#endregion

		#region Properties
		/// <summary>
		/// A change discards the current source columns and rebuilds them from the file's first
		/// line before raising the notification.
		/// </summary>
		public bool IsFirstRowHeader
		{
			get { return _isFirstRowHeader; }
			set
			{
				if (_isFirstRowHeader == value) return;

				_isFirstRowHeader = value;

				this.SourceItems = null; // will force regeneration of this item

				// will regenerate the items
				ReadInFileSchema();

				// Now tell the OS we've changed something
				this.NotifyPropertyChanged(_isFirstRowHeaderEventArgs);
			}
		}
		/// <summary>
		/// Each property has a cached PropertyChangedEventArgs, so raising a notification allocates
		/// no new args.
		/// </summary>
		public static readonly PropertyChangedEventArgs _isFirstRowHeaderEventArgs = ObservableHelper.CreateArgs<CSVImportViewModel>(x => x.IsFirstRowHeader);
		bool _isFirstRowHeader;

		public List<DOImportExportField> DestinationItems
		{
			get
			{
				// Loaded lazily. The value stays null while no data type is selected, because
				// GetDestinationItems then does nothing.
				if (_destinationItems == null)
				{
					GetDestinationItems();
				}
				return _destinationItems;
			}
			set
			{
				if (_destinationItems == value) return;
				_destinationItems = value;

				// Now tell the OS we've changed something
				this.NotifyPropertyChanged(_destinationItemsEventArgs);
			}
		}
		public static readonly PropertyChangedEventArgs _destinationItemsEventArgs = ObservableHelper.CreateArgs<CSVImportViewModel>(x => x.DestinationItems);
		List<DOImportExportField> _destinationItems;

		public ObservableCollection<DOImportExportMapping> SourceItems
		{
			get
			{
				// Reading lazily needs SourceFilename to be set; StreamReader throws on a null
				// path.
				if (_sourceItems == null)
				{
					ReadInFileSchema();
				}
				return _sourceItems;
			}
			set
			{
				if (_sourceItems == value) return;
				_sourceItems = value;

				// Now tell the OS we've changed something
				this.NotifyPropertyChanged(_sourceItemsEventArgs);
			}
		}
		public static readonly PropertyChangedEventArgs _sourceItemsEventArgs = ObservableHelper.CreateArgs<CSVImportViewModel>(x => x.SourceItems);
		ObservableCollection<DOImportExportMapping> _sourceItems;

		/// <summary>
		/// Order matters: the outgoing item gets the working mappings first, then the schema is
		/// reread so the new source mappings carry the new field's ID, then the working copy is
		/// rebuilt from the incoming item.
		/// </summary>
		public DOImportExportField SelectedDestinationItem
		{
			get { return _selectedDestinationItem; }
			set
			{
				if (_selectedDestinationItem != null && this.MadeUpOfItems != null)
				{
					_selectedDestinationItem.MadeUpOfItems = this.MadeUpOfItems.ToList();
				}

				_selectedDestinationItem = value;

				// Now tell the OS we've changed something
				this.NotifyPropertyChanged(_selectedDestinationItemEventArgs);

				// Always set to true, but the getter derives its value from
				// _selectedDestinationItem. This assignment only decides whether a notification is
				// raised.
				this.IsDestinationSelected = true;

				this.ReadInFileSchema();

				// A copy is used so that UI edits reach the field only when flushed. When the
				// result is null, the MadeUpOfItems getter later returns a new empty collection
				// instead.
				this.MadeUpOfItems = _selectedDestinationItem == null || _selectedDestinationItem.MadeUpOfItems == null ? null :
					new ObservableCollection<DOImportExportMapping>(_selectedDestinationItem.MadeUpOfItems);
			}
		}
		public static readonly PropertyChangedEventArgs _selectedDestinationItemEventArgs = ObservableHelper.CreateArgs<CSVImportViewModel>(x => x.SelectedDestinationItem);
		DOImportExportField _selectedDestinationItem;

		public bool IsDestinationSelected
		{
			get { return _selectedDestinationItem != null; }
			set
			{
				if (_isDestinationSelected == value) return;
				_isDestinationSelected = value;

				// Now tell the OS we've changed something
				this.NotifyPropertyChanged(_isDestinationSelectedEventArgs);
			}
		}
		public static readonly PropertyChangedEventArgs _isDestinationSelectedEventArgs = ObservableHelper.CreateArgs<CSVImportViewModel>(x => x.IsDestinationSelected);
		bool _isDestinationSelected;

		public string SourceFilename
		{
			get { return _sourceFilename; }
			set
			{
				if (_sourceFilename == value) return;
				_sourceFilename = value;

				// Now tell the OS we've changed something
				this.NotifyPropertyChanged(_sourceFilenameEventArgs);
			}
		}
		public static readonly PropertyChangedEventArgs _sourceFilenameEventArgs = ObservableHelper.CreateArgs<CSVImportViewModel>(x => x.SourceFilename);
		string _sourceFilename;

		/// <summary>
		/// The getter never returns null. As a result, the null checks before flushing always pass,
		/// and a field that had no mappings gets an empty list once it is deselected.
		/// </summary>
		public ObservableCollection<DOImportExportMapping> MadeUpOfItems
		{
			get
			{
				if (_madeUpOfItems == null)
				{
					_madeUpOfItems = new ObservableCollection<DOImportExportMapping>();
				}
				return _madeUpOfItems;
			}
			set
			{
				if (_madeUpOfItems == value) return;
				_madeUpOfItems = value;

				// Now tell the OS we've changed something
				this.NotifyPropertyChanged(_madeUpOfItemsEventArgs);
			}
		}
		public static readonly PropertyChangedEventArgs _madeUpOfItemsEventArgs = ObservableHelper.CreateArgs<CSVImportViewModel>(x => x.MadeUpOfItems);
		ObservableCollection<DOImportExportMapping> _madeUpOfItems;

		public ImportExportType RoutineType
		{
			get { return _routineType; }
			set
			{
				if (_routineType == value) return;
				_routineType = value;

				// Now tell the OS we've changed something
				this.NotifyPropertyChanged(_routineTypeEventArgs);
			}
		}
		public static readonly PropertyChangedEventArgs _routineTypeEventArgs = ObservableHelper.CreateArgs<ImportExportViewModel>(x => x.RoutineType);
		ImportExportType _routineType = ImportExportType.CSV;


		/// <summary>
		/// Loaded lazily through the setter, so the CurrentChanged handler is attached to the
		/// loaded collection's view.
		/// </summary>
		public ObservableCollection<DOImportExportRoutine> ImportExportRoutines
		{
			get
			{
				if (_importExportRoutines == null)
				{
					List<DOImportExportRoutine> importExportRoutines = CurrentClientHelper.ClientAdmin.GetImportExportRoutines(ImportExportType.CSV);
					ImportExportRoutines = new ObservableCollection<DOImportExportRoutine>(importExportRoutines);
				}
				return _importExportRoutines;
			}
			set
			{
				if (_importExportRoutines == value) return;
				_importExportRoutines = value;

				if (_importExportRoutines != null)
				{
					// Listen for both changing of list or changing the current item in the list
					CollectionViewSource.GetDefaultView(_importExportRoutines).CurrentChanged -= new EventHandler(_routines_CurrentChanged);
					CollectionViewSource.GetDefaultView(_importExportRoutines).CurrentChanged += new EventHandler(_routines_CurrentChanged);
				}

				// Now tell the OS we've changed something
				this.NotifyPropertyChanged(_importExportRoutineEventArgs);
			}
		}

		/// <summary>
		/// Turns a list selection into CurrentRoutine. A sender that is not a ListCollectionView is
		/// ignored. The default view of an ObservableCollection is a ListCollectionView.
		/// </summary>
		void _routines_CurrentChanged(object sender, EventArgs e)
		{
			ListCollectionView cv = sender as ListCollectionView;
			if (cv != null)
			{
				CurrentRoutine = cv.CurrentItem as DOImportExportRoutine;
			}
		}

		public static readonly PropertyChangedEventArgs _importExportRoutineEventArgs = ObservableHelper.CreateArgs<ImportExportViewModel>(x => x.ImportExportRoutines);
		ObservableCollection<DOImportExportRoutine> _importExportRoutines;

		/// <summary>
		/// Releases the lock on the outgoing routine. A routine with ID 0 is replaced by a freshly
		/// created one in AddNew mode, so CurrentRoutine is then a different object from the list
		/// item. Otherwise the mode becomes Edit. Each destination field then reloads its mappings
		/// from the server.
		/// </summary>
		public DOImportExportRoutine CurrentRoutine
		{
			get { return _currentRoutine; }

			set
			{
				if (_currentRoutine == value) return;

				// attempt to release the current routine's lock
				if (_currentRoutine != null)
				{
					CurrentClientHelper.ClientAudit.ReleaseLockByType2(typeof(DOImportExportRoutine).FullName, _currentRoutine.ImportExportRoutineID, CurrentUserSession.User.UserID);
				}
				_currentRoutine = value;

				if (_currentRoutine != null)
				{
					if (CurrentRoutine.ImportExportRoutineID == 0)
					{
						CurrentViewMode = ViewMode.AddNew;
						_currentRoutine = CurrentClientHelper.ClientAdmin.CreateNewImportExportRoutine(ImportExportType.CSV, ImportExportFileType.None, 0, _newRoutineName);
					}
					else
					{
						CurrentViewMode = ViewMode.Edit;
					}

					// hook up the mappings
					if (DestinationItems != null)
					{
						List<DOImportExportMapping> mappings;
						foreach (DOImportExportField item in DestinationItems)
						{
							mappings = CurrentClientHelper.ClientCommon.GetImportExportMappings(item.ImportExportFieldID, this.CurrentRoutine.ImportExportRoutineID);
							if (mappings != null && mappings.Count > 0)
							{
								item.MadeUpOfItems = new List<DOImportExportMapping>();
								item.MadeUpOfItems.AddRange(mappings);
							}
							else
							{
								// Fields with no stored mappings get null rather than an empty
								// list.
								item.MadeUpOfItems = null;
							}
						}
						// Refreshes the working copy so it matches the selected field's newly
						// loaded mappings.
						MadeUpOfItems = _selectedDestinationItem == null || _selectedDestinationItem.MadeUpOfItems == null ? null :
							new ObservableCollection<DOImportExportMapping>(_selectedDestinationItem.MadeUpOfItems);
					}
				}

				// Now tell the OS we've changed something
				this.NotifyPropertyChanged(_currentRoutineEventArgs);
			}
		}
		public static readonly PropertyChangedEventArgs _currentRoutineEventArgs = ObservableHelper.CreateArgs<ImportExportViewModel>(x => x.CurrentRoutine);
		DOImportExportRoutine _currentRoutine;

		public List<DOLookupInternal> RoutineDataTypes
		{
			get { return _routineDataTypes; }
			set
			{
				if (_routineDataTypes == value) return;
				_routineDataTypes = value;

				// Now tell the OS we've changed something
				this.NotifyPropertyChanged(_routineDataTypesEventArgs);
			}
		}
		public static readonly PropertyChangedEventArgs _routineDataTypesEventArgs = ObservableHelper.CreateArgs<ImportExportViewModel>(x => x.RoutineDataTypes);
		List<DOLookupInternal> _routineDataTypes;

		/// <summary>
		/// Selecting a data type reloads the destination fields. With a current routine, its
		/// AvailableFields are refreshed using the routine's own type and data type. Without one,
		/// the selection is cleared by moving to position -1.
		/// </summary>
		private void cvRoutineDataTypes_CurrentChanged(object sender, EventArgs e)
		{
			object o = cvRoutineDataTypes.CurrentItem;
			if (o != null)
			{
				this.SelectedRoutineDataType = o as DOLookupInternal;
				GetDestinationItems();
			}
			else
			{
				this.SelectedRoutineDataType = null;
			}

			if (CurrentRoutine != null)
			{
				CurrentRoutine.AvailableFields = CurrentClientHelper.ClientAdmin.GetImportExportAvailableFields(CurrentRoutine.RoutineType, CurrentRoutine.RoutineDataType);
			}
			else
			{
				cvRoutineDataTypes.MoveCurrentToPosition(-1);
			}
		}

		public DOLookupInternal SelectedRoutineDataType
		{
			get { return _selectedRoutineDataType; }
			set
			{
				if (_selectedRoutineDataType == value) return;
				_selectedRoutineDataType = value;

				// Now tell the OS we've changed something
				this.NotifyPropertyChanged(_selectedRoutineDataTypeEventArgs);
			}
		}
		public static readonly PropertyChangedEventArgs _selectedRoutineDataTypeEventArgs = ObservableHelper.CreateArgs<ImportExportViewModel>(x => x.SelectedRoutineDataType);
		DOLookupInternal _selectedRoutineDataType;

		/// <summary>
		/// Pairs of "Column n" (one-based) and the raw cell text from the most recent ReadLine.
		/// </summary>
		public List<KeyValuePair<string, string>> LastLineItems
		{
			get { return _lastLineItems; }
			set
			{
				if (_lastLineItems == value) return;
				_lastLineItems = value;

				// Now tell the OS we've changed something
				this.NotifyPropertyChanged(_lastLineItemsEventArgs);
			}
		}
		public static readonly PropertyChangedEventArgs _lastLineItemsEventArgs = InfObservableHelper.CreateArgs<CSVImportViewModel>(vm => vm.LastLineItems);
		List<KeyValuePair<string, string>> _lastLineItems;

		/// <summary>
		/// Reports true when no reader is open; otherwise it reports the reader's EndOfStream. The
		/// setter only affects notifications.
		/// </summary>
		public bool IsEOF
		{
			get
			{
				bool condition = true;
				if (_sr != null)
				{
					// check whether the end of the file has been reached
					condition = _sr.EndOfStream;
				}

				return condition;
			}

			set
			{
				if (_isEOF == value) return;
				_isEOF = value;

				// Now tell the OS we've changed something
				this.NotifyPropertyChanged(_isEOFEventArgs);
			}
		}
		public static readonly PropertyChangedEventArgs _isEOFEventArgs = InfObservableHelper.CreateArgs<CSVImportViewModel>(vm => vm.IsEOF);
		bool _isEOF;
		#endregion

		#region Private Methods

		/// <summary>
		/// Opens file for reading.
		/// </summary>
		/// <returns></returns>
		public bool OpenFileForReading()
		{
			// The reader stays open in _sr for ReadLine, SkipLine and IsEOF until CloseFile is
			// called. A missing file makes the constructor throw.
			_sr = new StreamReader(this.SourceFilename);

			return _sr != null;
		}
		

		/// <summary>
		/// Must follow OpenFileForReading, because _sr is null until then.
		/// </summary>
		public void CloseFile()
		{
			_sr.Close();
		}

		/// <summary>
		/// Reads the line.
		/// </summary>
		public void ReadLine()
		{
			// At end of stream nothing changes, so LastLineItems still holds the previous line.
			if (!_sr.EndOfStream)
			{
				this.LastLineItems = new List<KeyValuePair<string,string>>();
				string line = _sr.ReadLine();
				// Splits on every comma with no quote handling. For example, "a,b,,c" gives Column
				// 1 to 4 with values "a", "b", "" and "c".
				string[] lineItems = line.Split(',');

				string s = string.Empty;
				// GetUpperBound(0) is Length - 1, so the loop visits every cell.
				for (int i = 0; i <= lineItems.GetUpperBound(0); i++)
				{
					s = string.Format("Column {0}", i + 1);

					KeyValuePair<string, string> kvp = new KeyValuePair<string, string>(s, lineItems[i]);
					this.LastLineItems.Add(kvp);
				}
			}

			

		}

		/// <summary>
		/// Skips the line.
		/// </summary>
		public void SkipLine()
		{
			// Clears the previous cells and discards one line. At end of stream, ReadLine returns
			// null and nothing is discarded.
			this.LastLineItems = new List<KeyValuePair<string, string>>();
			_sr.ReadLine();
		}

		/// <summary>
		/// Initializes the view model.
		/// </summary>
		void InitializeViewModel()
		{
			CurrentRoutine = null;
			ImportExportRoutines = null;

			// Now insert a new dummy item at the top of the list
			DOImportExportRoutine routine = CurrentClientHelper.ClientAdmin.CreateNewImportExportRoutine(
				this._routineType, ImportExportFileType.None, 0, _newRoutineName);
			ImportExportRoutines.Insert(0, routine);
			// Making the placeholder current raises the CurrentChanged handler, which assigns it
			// to CurrentRoutine.
			CollectionViewSource.GetDefaultView(_importExportRoutines).MoveCurrentTo(routine);
			CurrentViewMode = ViewMode.AddNew;
		}

		/// <summary>
		/// Reads the in file schema.
		/// </summary>
		private void ReadInFileSchema()
		{
			// Only the first line is read, and an empty file yields no columns. For example,
			// "CustomerName" is cut to "Customer", giving "Column 1 (Customer)"; "ab" is padded to
			// "ab      " and trimmed back to "ab", giving "Column 2 (ab)".
			List<DOImportExportMapping> sources = new List<DOImportExportMapping>();
			// Uses its own reader, independent of _sr, and closes it after the first line.
			StreamReader sr = new StreamReader(this.SourceFilename);
			string line = sr.ReadLine();
			string[] lineItems = line == null ? new string[0] : line.Split(',');

			string s = string.Empty;
			for (int i = 0; i <= lineItems.GetUpperBound(0); i++)
			{
				string t = lineItems[i];

				// limit the column preview to 8 characters
				t = t.PadRight(8);
				t = t.Substring(0, 8);

				// get rid of any whitespace to the right
				t = t.TrimEnd();
				s = string.Format("Column {0} ({1})", i + 1, t);
				DOImportExportMapping map = new DOImportExportMapping();
				map.RuleType = ImportExportMappingRuleType.ColumnPosition;
				// The IDs come from the selected destination field, or 0 when none is selected.
				map.ImportExportFieldID = (this.SelectedDestinationItem == null) ? 0 : this.SelectedDestinationItem.ImportExportFieldID;
				map.ImportExportRoutineID = (this.SelectedDestinationItem == null) ? 0 : this.SelectedDestinationItem.RoutineDataTypeID;
				// RuleValue is the zero-based column index, while the display name is one-based.
				map.RuleValue = i;
				map.RuleDisplayName = s;
				sources.Add(map);
			}

			sr.Close();

			this.SourceItems = new ObservableCollection<DOImportExportMapping>(sources);
		}

		/// <summary>
		/// Gets the destination items.
		/// </summary>
		private void GetDestinationItems()
		{
			// With no data type selected, DestinationItems is left unchanged.
			if (this.SelectedRoutineDataType != null)
			{
				this.DestinationItems = CurrentClientHelper.ClientAdmin.GetImportExportAvailableFields(ImportExportType.CSV, this.SelectedRoutineDataType.Member);
			}
		}
		#endregion

		#region Local Properties

		/// <summary>
		/// The view whose current item cvRoutineDataTypes_CurrentChanged reads.
		/// </summary>
		private ICollectionView cvRoutineDataTypes;

		/// <summary>
		/// Reader shared by OpenFileForReading, ReadLine, SkipLine, IsEOF and CloseFile.
		/// </summary>
		private StreamReader _sr;

		#endregion
	}
}
