/*
 * Lets the user pick a source budget by year, budget type and branch, then copy its per-account
 * period values onto the budget held in CurrentBudget. The lookup lists and the year list load
 * lazily from client services on first read. The Selected* getters fall back to the first entry of
 * those lists, so a bound view starts with a choice whenever data exists. InitialCopyBudgetCommand
 * builds a confirmation text, and on OK CopySelectedBudget fetches both budget sets, copies values
 * by account ID, broadcasts the result through the Mediator and closes the workspace. Nothing here
 * assigns CurrentBudget, so it must be set from outside before the command runs.
 */
using System;
using System.Collections.Generic;
using Cinch;
using Infusion.CommonUtilities.Helpers;
using Infusion.CommonUtilities.Exceptions;
using System.ComponentModel;
using System.Collections.ObjectModel;
using Infusion.DataObjects;
using MEFedMVVM.ViewModelLocator;
using Infusion.BFProxy;
using Infusion.DataObjects.Financials;
using Infusion.CommonUtilities;

namespace Infusion.ViewModels
{
	[ExportViewModel("FinCopyBudgetViewModel", true)]
	public class FinCopyBudgetViewModel : InfValidatingViewModelBase
	{
		#region Definitions
		#region Class variables

		/// <summary>
		/// Target of the copy: its FinancialYear, BudgetType and Branch pick the destination budget
		/// set and fill the first half of the confirmation text.
		/// </summary>
		private DOFinAccountBudget _currentBudget;
		public static readonly PropertyChangedEventArgs _currentBudgetEventArgs = ObservableHelper.CreateArgs<FinCopyBudgetViewModel>(x => x.CurrentBudget);

		private ObservableCollection<DOLookupExternal> _budgetTypes;
		public static readonly PropertyChangedEventArgs _budgetTypesEventArgs = ObservableHelper.CreateArgs<FinManageBudgetsViewModel>(x => x.BudgetTypes);

		private ObservableCollection<DOLookupExternal> _branches;
		public static readonly PropertyChangedEventArgs _branchesEventArgs = ObservableHelper.CreateArgs<FinManageBudgetsViewModel>(x => x.Branches);

		private bool _isBranchAccounting;
		public static readonly PropertyChangedEventArgs _isBranchAccountingEventArgs = ObservableHelper.CreateArgs<FinManageBudgetsViewModel>(x => x.IsBranchAccounting);

		private ObservableCollection<int> _budgetYears;
		public static readonly PropertyChangedEventArgs _budgetYearsEventArgs = ObservableHelper.CreateArgs<FinManageBudgetsViewModel>(x => x.BudgetYears);

		private int _selectedYear;
		public static readonly PropertyChangedEventArgs _selectedYearEventArgs = ObservableHelper.CreateArgs<FinManageBudgetsViewModel>(x => x.SelectedYear);

		private DOLookupExternal _selectedBranch;
		public static readonly PropertyChangedEventArgs _selectedBranchEventArgs = ObservableHelper.CreateArgs<FinManageBudgetsViewModel>(x => x.SelectedBranch);

		private DOLookupExternal _selectedBudgetType;
		public static readonly PropertyChangedEventArgs _selectedBudgetTypeEventArgs = ObservableHelper.CreateArgs<FinManageBudgetsViewModel>(x => x.SelectedBudgetType);
		#endregion

		#region Constructors

		public FinCopyBudgetViewModel()
		{
			DisplayName = "Copy Budget";
			IsFloat = true;

			//Setup our Copy command
			InitialCopyBudgetCommand = new SimpleCommand<object, object>(
				x => CanExecuteInitialCopyBudgetCommand,
				x => ExecuteInitialCopyBudgetCommand());
		}
		#endregion
		#endregion

		#region Properties
		public DOFinAccountBudget CurrentBudget
		{
			get
			{
				return _currentBudget;
			}

			set
			{
				if (_currentBudget == value)
					return;
				_currentBudget = value;
				NotifyPropertyChanged(_currentBudgetEventArgs);
			}
		}

		public ObservableCollection<DOLookupExternal> BudgetTypes
		{
			get
			{
				if (_budgetTypes == null)
				{
					// Loaded once from the cached budget-type lookup; later reads reuse the same
					// collection until the setter replaces it.
					var currentBudgets = (List<DOLookupExternal>)CurrentClientHelper.ClientLookup.GetLookupExternalsCached(LookupExternal.FinancialBudgetType);
					_budgetTypes = new ObservableCollection<DOLookupExternal>(currentBudgets);
				}

				return _budgetTypes;
			}
			set
			{
				if (_budgetTypes == value)
					return;

				_budgetTypes = value;
				NotifyPropertyChanged(_budgetTypesEventArgs);
			}
		}

		public ObservableCollection<DOLookupExternal> Branches
		{
			get
			{
				if (_branches == null)
				{
					// Loaded once from the cached branch lookup and then reused, like BudgetTypes.
					var currentBranches = (List<DOLookupExternal>)CurrentClientHelper.ClientLookup.GetLookupExternalsCached(LookupExternal.FinancialBranch);
					_branches = new ObservableCollection<DOLookupExternal>(currentBranches);
				}

				return _branches;
			}
			set
			{
				if (_branches == value)
					return;

				_branches = value;
				NotifyPropertyChanged(_branchesEventArgs);
			}
		}

		public bool IsBranchAccounting
		{
			get
			{
				// Re-reads the Financials_BranchesActive setting on every get and pushes it
				// through the setter. A changed setting therefore raises a change notification
				// from inside the getter, while an unchanged one returns early without notifying.
				IsBranchAccounting = CurrentApplicationSettingContext.Financials_BranchesActive;
				return _isBranchAccounting;
			}
			set
			{
				if (_isBranchAccounting == value)
					return;
				_isBranchAccounting = value;
				NotifyPropertyChanged(_isBranchAccountingEventArgs);
			}
		}

		public ObservableCollection<int> BudgetYears
		{
			get
			{
				if (_budgetYears == null)
				{
					// Years come from every stored account budget, and this list also supplies the
					// default for SelectedYear.
					var currentBudgets = (List<int>)CurrentClientHelper.ClientFinancial.GetAllAccountBudgetYears();
					_budgetYears = new ObservableCollection<int>(currentBudgets);
				}
				return _budgetYears;
			}
			set
			{
				if (_budgetYears == value)
					return;

				_budgetYears = value;
				NotifyPropertyChanged(_budgetYearsEventArgs);
			}
		}

		public int SelectedYear
		{
			get
			{
				// Zero means no year chosen yet, so the first listed year becomes the selection
				// through the setter: a list starting with year Y makes the first read return Y.
				// With an empty list the value stays 0.
				if (_selectedYear == 0 && BudgetYears.Count > 0)
					SelectedYear = BudgetYears[0];
				return _selectedYear;
			}

			set
			{
				if (_selectedYear == value)
				{
					return;
				}
				_selectedYear = value;
				this.NotifyPropertyChanged(_selectedYearEventArgs);
			}
		}

		public DOLookupExternal SelectedBranch
		{
			get
			{
				// With no branch chosen, the first branch is taken through the setter, which
				// raises a change notification. This needs Branches to hold at least one entry.
				if (_selectedBranch == null)
					SelectedBranch = Branches[0];
				return _selectedBranch;
			}
			set
			{
				if (_selectedBranch == value)
					return;
				_selectedBranch = value;
				this.NotifyPropertyChanged(_selectedBranchEventArgs);
			}
		}

		public virtual DOLookupExternal SelectedBudgetType
		{
			get
			{
				// Same default as SelectedBranch: the first budget type is used, so BudgetTypes
				// needs at least one entry.
				if (_selectedBudgetType == null)
					SelectedBudgetType = BudgetTypes[0];
				return _selectedBudgetType;
			}
			set
			{
				if (_selectedBudgetType == value)
				{
					return;
				}
				_selectedBudgetType = value;
				this.NotifyPropertyChanged(_selectedBudgetTypeEventArgs);
			}
		}
		#endregion

		#region Command properties and methods
		bool CanExecuteInitialCopyBudgetCommand
		{
			// Always enabled; the OK/Cancel dialog is the only gate before copying.
			get { return true; }
		}

		//The copy command
		public SimpleCommand<object, object> InitialCopyBudgetCommand { get; private set; }

		//See if we want to copy this budget, after confirming
		private void ExecuteInitialCopyBudgetCommand()
		{
			try
			{
				string confirmMessage = CreateConfirmationMessage();

				// Only OK goes on to the copy; any other result leaves both budgets untouched.
				CustomDialogResults result = _messageBoxService.ShowOkCancel(confirmMessage, CustomDialogIcons.Question);
				if (result.Equals(CustomDialogResults.OK))
				{
					CopySelectedBudget();
				}
			}
			catch (Exception ex)
			{
				// Errors from building the message or from copying are shown to the user and
				// logged under the financial category, so they do not propagate out of the
				// command.
				ExceptionHelper.CheckExceptionType(ex, typeof(GlobalException));
				_messageBoxService.ShowError("InitialCopyBudgetCommand Error:" + ex.Message);
				CurrentClientHelper.ClientAudit.LogException(ex, EventCategory.Financial);
			}
		}

		private void CopySelectedBudget()
		{
			// The source set is looked up by a date built from the chosen year, the month of the
			// configured financial-year start and day 1, together with the selected type and
			// branch.
			var sourceBudgets = (List<DOFinAccountBudget>)CurrentClientHelper.ClientFinancial.GetAllAccountBudgets(new DateTime(SelectedYear, CurrentApplicationSettingContext.System_FinancialYear.Month, 1), SelectedBudgetType, SelectedBranch);

			// Get the current budget model. If it has no data, we want to update this empty model
			var destBudgetModel = (List<DOFinAccountBudget>)CurrentClientHelper.ClientFinancial.GetAllAccountBudgets(CurrentBudget.FinancialYear, CurrentBudget.BudgetType, CurrentBudget.Branch);
			if (destBudgetModel == null || destBudgetModel.Count == 0)
			{
				// When nothing is stored for the destination yet, an empty template for its year,
				// type and branch gives the copy loop rows to fill.
				destBudgetModel = (List<DOFinAccountBudget>)CurrentClientHelper.ClientFinancial.GetEmptyAccountBudgets(CurrentBudget.FinancialYear, CurrentBudget.BudgetType, CurrentBudget.Branch);
			}


			//Loop through all budgets for each account copying the Value.
			foreach (DOFinAccountBudget sourceBudget in sourceBudgets)
			{
				// Linear search for each source row: the first destination row with the same
				// account ID receives all twelve periods and the total, and break ends the search.
				// Source accounts with no match are skipped, and destination rows with no source
				// row keep their values.
				foreach (DOFinAccountBudget destBudget in destBudgetModel)
				{
					if (destBudget.Account.AccountID == sourceBudget.Account.AccountID)
					{
						destBudget.Period1 = sourceBudget.Period1;
						destBudget.Period2 = sourceBudget.Period2;
						destBudget.Period3 = sourceBudget.Period3;
						destBudget.Period4 = sourceBudget.Period4;
						destBudget.Period5 = sourceBudget.Period5;
						destBudget.Period6 = sourceBudget.Period6;
						destBudget.Period7 = sourceBudget.Period7;
						destBudget.Period8 = sourceBudget.Period8;
						destBudget.Period9 = sourceBudget.Period9;
						destBudget.Period10 = sourceBudget.Period10;
						destBudget.Period11 = sourceBudget.Period11;
						destBudget.Period12 = sourceBudget.Period12;
						destBudget.Total = sourceBudget.Total;

						break;
					}
				}
			}

			// send over the new Budget collection.
			Mediator.Instance.NotifyColleagues("Financial.CopyBudgetResult", destBudgetModel);
			// Runs after the broadcast, so the result message goes out before the workspace is
			// closed.
			CloseWorkSpaceCommand.Execute(true);
		}

		#endregion

		#region Private Methods
		private string CreateConfirmationMessage()
		{
			string confirmMessage = string.Empty;
			string partBMessage, partCMessage, partDMessage, partEMessage;
			partBMessage = partCMessage = partDMessage = partEMessage = string.Empty;

			// All four parts are formatted before the branch check, so CurrentBudget.Branch and
			// SelectedBranch are read even when their lines are left out.
			partBMessage = string.Format("Replace the budget for{0}{0}Financial Year Start: {1}{0}Budget Type: {2}", Environment.NewLine, CurrentBudget.FinancialYear.Year.ToString(), CurrentBudget.BudgetType.Description);
			partCMessage = string.Format("{0}Branch: {1}", Environment.NewLine, CurrentBudget.Branch.Description);
			partDMessage = string.Format("{0}{0}with{0}{0}Financial Year Start: {1}{0}Budget Type: {2}", Environment.NewLine, SelectedYear.ToString(), SelectedBudgetType.Description);
			partEMessage = string.Format("{0}Branch: {1}", Environment.NewLine, SelectedBranch.Description);

			// With branch accounting off, the message shows only the year and budget type of each
			// side.
			if (IsBranchAccounting)
			{
				confirmMessage = partBMessage + partCMessage + partDMessage + partEMessage;
			}
			else
			{
				confirmMessage = partBMessage + partDMessage;
			}

			return confirmMessage;
		}
		#endregion
	}
}
