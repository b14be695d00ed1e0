using System;
using System.ComponentModel;
using System.Windows.Threading;
using Cinch;
using Infusion.BFProxy;
using Infusion.CommonUtilities;
using Infusion.CommonUtilities.Exceptions;
using Infusion.CommonUtilities.Helpers;
using MEFedMVVM.ViewModelLocator;

namespace Infusion.ViewModels
{
	[ExportViewModel("PurgeDataViewModel", true)]
	public class PurgeDataViewModel : InfViewModelBase
	{
		#region Private/Protected Fields

		/// <summary>
		/// This view model shows the connected users
		/// </summary>
		private ConnectedUsersViewModel _connectedUsersVM;

		/// <summary>
		/// Tells if to purge Staff
		/// </summary>
		private bool _isPurgeStaff;
		/// <summary>
		///   ViewModel Property
		///   Bound vi x:Name Element
		/// </summary>
		public static readonly PropertyChangedEventArgs _isPurgeStaffEventArgs =
			ObservableHelper.CreateArgs<PurgeDataViewModel>(x => x.IsPurgeStaff);

		/// <summary>
		/// Tells if to purge the system info
		/// </summary>
		private bool _isPurgeSystemInfo;
		/// <summary>
		///   ViewModel Property
		///   Bound vi x:Name Element
		/// </summary>
		public static readonly PropertyChangedEventArgs _isPurgeSystemInfoEventArgs =
			ObservableHelper.CreateArgs<PurgeDataViewModel>(x => x.IsPurgeSystemInfo);

		/// <summary>
		/// Tells if  to purge the fixed asset values
		/// </summary>
		private bool _isPurgeFixedAssetValues;
		/// <summary>
		///   ViewModel Property
		///   Bound vi x:Name Element
		/// </summary>
		public static readonly PropertyChangedEventArgs _isPurgeFixedAssetValuesEventArgs =
			ObservableHelper.CreateArgs<PurgeDataViewModel>(x => x.IsPurgeFixedAssetValues);

		/// <summary>
		/// Tells if to purge all the fixed assets
		/// </summary>
		private bool _isPurgeFixedAssetAll;
		/// <summary>
		///   ViewModel Property
		///   Bound vi x:Name Element
		/// </summary>
		public static readonly PropertyChangedEventArgs _isPurgeFixedAssetAllEventArgs =
			ObservableHelper.CreateArgs<PurgeDataViewModel>(x => x.IsPurgeFixedAssetAll);

		/// <summary>
		/// Tells if to purge the cash book bank rec
		/// </summary>
		private bool _isPurgeCashbookBankRec;
		/// <summary>
		///   ViewModel Property
		///   Bound vi x:Name Element
		/// </summary>
		public static readonly PropertyChangedEventArgs _isPurgeCashbookBankRecEventArgs =
			ObservableHelper.CreateArgs<PurgeDataViewModel>(x => x.IsPurgeCashbookBankRec);

		/// <summary>
		/// Tells if to purge the cash book import rules
		/// </summary>
		private bool _isPurgeCashbookImportRules;
		/// <summary>
		///   ViewModel Property
		///   Bound vi x:Name Element
		/// </summary>
		public static readonly PropertyChangedEventArgs _isPurgeCashbookImportRulesEventArgs =
			ObservableHelper.CreateArgs<PurgeDataViewModel>(x => x.IsPurgeCashbookImportRules);

		/// <summary>
		/// Tells if to purge the saved transactions
		/// </summary>
		private bool _isPurgeCashbookSavedTrans;
		/// <summary>
		///   ViewModel Property
		///   Bound vi x:Name Element
		/// </summary>
		public static readonly PropertyChangedEventArgs _isPurgeCashbookSavedTransEventArgs =
			ObservableHelper.CreateArgs<PurgeDataViewModel>(x => x.IsPurgeCashbookSavedTrans);

		/// <summary>
		/// Tells if to purge the cash book tax
		/// </summary>
		private bool _isPurgeCashbookTax;
		/// <summary>
		///   ViewModel Property
		///   Bound vi x:Name Element
		/// </summary>
		public static readonly PropertyChangedEventArgs _isPurgeCashbookTaxEventArgs =
			ObservableHelper.CreateArgs<PurgeDataViewModel>(x => x.IsPurgeCashbookTax);

		/// <summary>
		/// Tells if to purge the financial transactions
		/// </summary>
		private bool _isPurgeFinancialTransactions;
		/// <summary>
		///   ViewModel Property
		///   Bound vi x:Name Element
		/// </summary>
		public static readonly PropertyChangedEventArgs _isPurgeFinancialTransactionsEventArgs =
			ObservableHelper.CreateArgs<PurgeDataViewModel>(x => x.IsPurgeFinancialTransactions);

		/// <summary>
		/// Tells if to purge the financial budgets
		/// </summary>
		private bool _isPurgeFinancialBudgets;
		/// <summary>
		///   ViewModel Property
		///   Bound vi x:Name Element
		/// </summary>
		public static readonly PropertyChangedEventArgs _isPurgeFinancialBudgetsEventArgs =
			ObservableHelper.CreateArgs<PurgeDataViewModel>(x => x.IsPurgeFinancialBudgets);
		#endregion

		/// <summary>
		/// Constructor
		/// </summary>
		public PurgeDataViewModel()
		{
			// The constructor wires PurgeCommand to CanPurge and ExecutePurgeCommand, and all
			// purge flags start false, so the command starts disabled.
			DisplayName = "Purge Data";
			IsFloat = true;

			// initialize the purge data command
			PurgeCommand = new SimpleCommand<object, object>(
				x => CanExecutePurgeCommand, x => ExecutePurgeCommand());
		}

		#region Properties

		/// <summary>
		/// Property to Purge Staff
		/// </summary>
		public bool IsPurgeStaff
		{
			get
			{
				return _isPurgeStaff;
			}
			set
			{
				// Returning early on an unchanged value avoids raising PropertyChanged for no
				// change. Each flag also feeds CanPurge, so a change here can enable or disable
				// PurgeCommand.
				if (_isPurgeStaff == value)
					return;
				_isPurgeStaff = value;
				//Notify any bound elements that the text has changed
				NotifyPropertyChanged(_isPurgeStaffEventArgs);
			}
		}

		/// <summary>
		/// Property to Purge System Info
		/// </summary>
		public bool IsPurgeSystemInfo
		{
			get
			{
				return _isPurgeSystemInfo;
			}
			set
			{
				if (_isPurgeSystemInfo == value)
					return;
				_isPurgeSystemInfo = value;
				//Notify any bound elements that the text has changed
				NotifyPropertyChanged(_isPurgeSystemInfoEventArgs);
			}
		}

		/// <summary>
		/// Property to purge fixed asset values
		/// </summary>
		public bool IsPurgeFixedAssetValues
		{
			get
			{
				return _isPurgeFixedAssetValues;
			}
			set
			{
				if (_isPurgeFixedAssetValues == value)
					return;
				_isPurgeFixedAssetValues = value;
				//Notify any bound elements that the text has changed
				NotifyPropertyChanged(_isPurgeFixedAssetValuesEventArgs);
			}
		}

		/// <summary>
		/// Property to purge all fixed assets
		/// </summary>
		public bool IsPurgeFixedAssetAll
		{
			get
			{
				return _isPurgeFixedAssetAll;
			}
			set
			{
				if (_isPurgeFixedAssetAll == value)
					return;
				_isPurgeFixedAssetAll = value;
				//Notify any bound elements that the text has changed
				NotifyPropertyChanged(_isPurgeFixedAssetAllEventArgs);
			}
		}

		/// <summary>
		/// Property to purge IsPurgeCashbookBankRec
		/// </summary>
		public bool IsPurgeCashbookBankRec
		{
			get
			{
				return _isPurgeCashbookBankRec;
			}
			set
			{
				if (_isPurgeCashbookBankRec == value)
					return;
				_isPurgeCashbookBankRec = value;
				//Notify any bound elements that the text has changed
				NotifyPropertyChanged(_isPurgeCashbookBankRecEventArgs);
			}
		}

		/// <summary>
		/// Property to purge IsPurgeCashbookImportRules
		/// </summary>
		public bool IsPurgeCashbookImportRules
		{
			get
			{
				return _isPurgeCashbookImportRules;
			}
			set
			{
				if (_isPurgeCashbookImportRules == value)
					return;
				_isPurgeCashbookImportRules = value;
				//Notify any bound elements that the text has changed
				NotifyPropertyChanged(_isPurgeCashbookImportRulesEventArgs);
			}
		}

		/// <summary>
		/// Property to purge IsPurgeCashbookSavedTrans
		/// </summary>
		public bool IsPurgeCashbookSavedTrans
		{
			get
			{
				return _isPurgeCashbookSavedTrans;
			}
			set
			{
				if (_isPurgeCashbookSavedTrans == value)
					return;
				_isPurgeCashbookSavedTrans = value;
				//Notify any bound elements that the text has changed
				NotifyPropertyChanged(_isPurgeCashbookSavedTransEventArgs);
			}
		}

		/// <summary>
		/// Property to purge IsPurgeCashbookTax
		/// </summary>
		public bool IsPurgeCashbookTax
		{
			get
			{
				return _isPurgeCashbookTax;
			}
			set
			{
				if (_isPurgeCashbookTax == value)
					return;
				_isPurgeCashbookTax = value;
				//Notify any bound elements that the text has changed
				NotifyPropertyChanged(_isPurgeCashbookTaxEventArgs);
			}
		}

		/// <summary>
		/// Property to purge IsPurgeFinancialTransactions
		/// </summary>
		public bool IsPurgeFinancialTransactions
		{
			get
			{
				return _isPurgeFinancialTransactions;
			}
			set
			{
				if (_isPurgeFinancialTransactions == value)
					return;
				_isPurgeFinancialTransactions = value;
				//Notify any bound elements that the text has changed
				NotifyPropertyChanged(_isPurgeFinancialTransactionsEventArgs);
			}
		}

		/// <summary>
		/// Property to purge IsPurgeFinancialBudgets
		/// </summary>
		public bool IsPurgeFinancialBudgets
		{
			get
			{
				return _isPurgeFinancialBudgets;
			}
			set
			{
				if (_isPurgeFinancialBudgets == value)
					return;
				_isPurgeFinancialBudgets = value;
				//Notify any bound elements that the text has changed
				NotifyPropertyChanged(_isPurgeFinancialBudgetsEventArgs);
			}
		}
		#endregion

		#region Commands

		/// <summary>
		/// Purge data command
		/// </summary>
		private bool CanExecutePurgeCommand { get { return CanPurge(); } }
		/// <summary>
		/// PurgeCommand is assigned once in the constructor. Its can-execute delegate reads
		/// CanExecutePurgeCommand each time, so it is never cached.
		/// </summary>
		public SimpleCommand<object, object> PurgeCommand { get; private set; }
		
		#endregion

		#region Methods

		/// <summary>
		/// Purge the selected tables.
		/// </summary>
		private void ExecutePurgeCommand()
		{
			try
			{
				// A physical database name ending in "0000" marks the Demonstration Company, and
				// this check runs first so the user is turned away before any connected-user query
				// or confirmation prompt.
				if (CurrentUserSession.CurrentDatabase.PhysicalDatabaseName.EndsWith("0000"))
				{
					_messageBoxService.ShowInformation("It is not possible to purge the Demonstration Company data.");
					return;
				}

				// see if any users are still connected, don't proceed if there are
				ConnectedUsersViewModel connectedUserVM = new ConnectedUsersViewModel();
				connectedUserVM.WatchDatabase = CurrentUserSession.CurrentDatabase;
				bool canProceed = true;
				if (connectedUserVM.IsAnyConnectedUser())
				{
					_messageBoxService.ShowInformation(
						string.Format("There are connected users. Users must log out before any data can be purged."));
					canProceed = false;
				}

				// confirm what had been selected
				else {
					// The confirmation prompt only appears when nobody else is connected.
					// Answering No leaves canProceed false, so nothing is purged and there is no
					// logout.
					if (_messageBoxService.ShowYesNo("Are you sure you wish to purge data?", CustomDialogIcons.Question) ==
						CustomDialogResults.No)
							canProceed = false;
				}
				
				if (canProceed)
				{
					// The UI dispatcher is captured here on the calling thread and handed to
					// PurgeData. Inside the job, Dispatcher.CurrentDispatcher would return a
					// dispatcher for the worker thread, and message boxes shown through it would
					// not appear on the UI thread.
					Dispatcher dispatcher = Dispatcher.CurrentDispatcher;
					var progressWindow = _uiVisualizerService.CreateProgressWindow("Common.ProgressDialog", this);

					// no need for a progress update, just let the user know
					// that processing is happening, probably only happenning for
					// a second or two once it actually starts
					progressWindow.UpdateStatus(
						string.Format("Purge in progress.{0}Please wait ...", Environment.NewLine));

					// this does the work
					progressWindow.StartJob(() => PurgeData(dispatcher), true);

					// show the dialog and wait
					progressWindow.ShowDialog();
					
					// rethrow errors on this thread
					if (progressWindow.Error != null)
						throw progressWindow.Error;

					// logout now since the data has disappeared and will likely
					// result in weird errors in the app if the user still has it open.
					_messageBoxService.ShowInformation("Infusion will now restart.");
					// The logout runs whenever the job ends without an exception. This includes
					// the case where a fixed asset purge only reported a problem, and the case
					// where refreshForm stayed false.
					Mediator.Instance.NotifyColleagues("Admin.Logout", true);
				}
			}
			catch (Exception ex)
			{
				ExceptionHelper.CheckExceptionType(ex, typeof(GlobalException));
				_messageBoxService.ShowError(
					"PurgeCommand Error: There was a problem purging items in the database. Check the Audit Trail for more detail.");
				// The error message points the user to the Audit Trail, which depends on this log
				// call.
				CurrentClientHelper.ClientAudit.LogException(ex, EventCategory.MethodException);
			}
		}

		/// <summary>
		/// Property for the connected users view model
		/// </summary>
		public ConnectedUsersViewModel ConnectedUsersVM {
			get
			{
				// The view model is created lazily and only once. Its tooltip keeps the database
				// name read at that time, and assigning through the setter replaces it without
				// setting WatchDatabase or ToolTip.
				if (_connectedUsersVM == null)
				{
					_connectedUsersVM = new ConnectedUsersViewModel();
					_connectedUsersVM.WatchDatabase = CurrentUserSession.CurrentDatabase;
					_connectedUsersVM.ToolTip = string.Format("These are the users connected to the {0} database",
						CurrentClientHelper.ClientAdmin.GetCurrentDatabaseName());
				}
				return _connectedUsersVM;
			}
			set { _connectedUsersVM = value; }
		}

		/// <summary>
		/// Purges the data.
		/// </summary>
		private void PurgeData(Dispatcher dispatcher)
		{
			// refreshForm only decides whether "Database purged." is shown. A fixed asset purge
			// that returns false does not set it.
			bool refreshForm = false;

			// purge the staff
			if (IsPurgeStaff)
			{
				CurrentClientHelper.ClientAdmin.PurgeStaffMember();
				refreshForm = true;
			}

			if (IsPurgeSystemInfo)
			{
				CurrentClientHelper.ClientAdmin.PurgeSystemInfo();
				refreshForm = true;
			}

			// purge fixed asset we have a combo box for this in the UI so only one can be selected
			if (IsPurgeFixedAssetAll)
			{
				// Unlike the other purges, the fixed asset purges report failure through a return
				// value rather than an exception. A false result shows a message and the later
				// steps still run.
				if (CurrentClientHelper.ClientAdmin.PurgeFixedAssetAll())
					refreshForm = true;
				else
				{
					// InvokeIfRequired marshals the message box onto the captured UI dispatcher,
					// because this code runs inside the progress window's job.
					DispatcherExtensions.InvokeIfRequired(
						dispatcher,
						() => _messageBoxService.ShowInformation("Problem purging Fixed Assets."), DispatcherPriority.Normal);
				}
			}
			else if (IsPurgeFixedAssetValues)
			{
				if (CurrentClientHelper.ClientAdmin.PurgeFixedAssetValues())
					refreshForm = true;
				else
				{
					DispatcherExtensions.InvokeIfRequired(
						dispatcher,
						() => _messageBoxService.ShowInformation("Problem purging Fixed Asset values."), DispatcherPriority.Normal);
				}
			}

			// purge the cash book bank rec entries
			if (IsPurgeCashbookBankRec)
			{
				CurrentClientHelper.ClientAdmin.PurgeCashbookBankRec();
				refreshForm = true;
			}

			// purge the cash book import rules
			if (IsPurgeCashbookImportRules)
			{
				CurrentClientHelper.ClientAdmin.PurgeCashbookImportRules();
				refreshForm = true;
			}

			// purge the cash book saved transactions
			if (IsPurgeCashbookSavedTrans)
			{
				CurrentClientHelper.ClientAdmin.PurgeCashbookSavedTrans();
				refreshForm = true;
			}

			// purge the cash book tax
			if (IsPurgeCashbookTax)
			{
				CurrentClientHelper.ClientAdmin.PurgeCashbookTax();
				refreshForm = true;
			}

			// purge the financial transactions
			if (IsPurgeFinancialTransactions)
			{
				CurrentClientHelper.ClientAdmin.PurgeFinancialTransactions();
				refreshForm = true;
			}

			// purge the financial budgets
			if (IsPurgeFinancialBudgets)
			{
				CurrentClientHelper.ClientAdmin.PurgeFinancialBudgets();
				refreshForm = true;
			}

			if (refreshForm)
			{
				DispatcherExtensions.InvokeIfRequired(
				dispatcher,
						() => _messageBoxService.ShowInformation("Database purged."), DispatcherPriority.Normal);
			}
		}
		/// <summary>
		/// The command is enabled when at least one purge flag is set. With every flag false, the
		/// Purge button stays disabled and ExecutePurgeCommand cannot be reached through the
		/// command.
		/// </summary>
		private bool CanPurge()
		{
			bool retVal = false;
			if (IsPurgeFixedAssetAll || IsPurgeFixedAssetValues || IsPurgeStaff || IsPurgeSystemInfo ||
			    IsPurgeFinancialTransactions || IsPurgeCashbookBankRec || IsPurgeCashbookImportRules ||
			    IsPurgeCashbookSavedTrans || IsPurgeCashbookTax || IsPurgeFinancialBudgets)
				retVal = true;
			return retVal;
		}
		#endregion
	}
}
