/*
 * Hosts the shared lookup editor for financial budget types and decides whether the budget-type
 * activation option is shown. The constructor loads the editor from the cached budget-type lookup
 * and names it after this view. It also hooks CollectionChanged, so ShowBudgetTypesActivation is
 * evaluated again after each add or remove. SaveChanges broadcasts Financial.BudgetsModified only
 * when the editor reports changes, and no application setting is touched here.
 */
using System;
using System.ComponentModel.Composition;
using MEFedMVVM.ViewModelLocator;
using Infusion.CommonUtilities;
using Infusion.DataObjects;
using System.ComponentModel;
using Infusion.ViewModels.Helpers;
using Cinch;
using Infusion.BFProxy;

namespace Infusion.ViewModels
{
	[ExportViewModel("FinManageBudgetTypesViewModel", true)]
	public class FinManageBudgetTypesViewModel : InfEditableValidatingViewModelBase
	{
		#region Definitions

		#region Class variables
		private ManageLookupExternalViewModel _manageBudgetTypesVM;
		public static readonly PropertyChangedEventArgs _manageBudgetTypesVMEventArgs = ObservableHelper.CreateArgs<FinManageBudgetTypesViewModel>(x => x.ManageBudgetTypesVM);

		public static readonly PropertyChangedEventArgs _showBudgetTypesActivationEventArgs = ObservableHelper.CreateArgs<FinManageBudgetTypesViewModel>(x => x.ShowBudgetTypesActivation);
		#endregion

		#region Constructors
		public FinManageBudgetTypesViewModel()
			: base()
		{
			//Set window characteristics
			this.DisplayName = "Budget Types";

			//Set up the Manage Budget Types
			ManageBudgetTypesVM = new ManageLookupExternalViewModel();
			ManageBudgetTypesVM.Lookups = new ObservableCollectionWrapper<DOLookupExternal>(CurrentClientHelper.ClientLookup.GetLookupExternalsCached(LookupExternal.FinancialBudgetType));
			// Copied after this.DisplayName is assigned, so the editor takes the title Budget
			// Types.
			ManageBudgetTypesVM.DisplayName = this.DisplayName;
			ManageBudgetTypesVM.ColumnHeader = "Budget Types";
			ManageBudgetTypesVM.LookupCollectionType = LookupExternal.FinancialBudgetType;
			// Removing the handler before adding it keeps at most one copy of it attached to the
			// collection.
			ManageBudgetTypesVM.Lookups.CollectionChanged -= new System.Collections.Specialized.NotifyCollectionChangedEventHandler(Lookups_CollectionChanged);
			ManageBudgetTypesVM.Lookups.CollectionChanged += new System.Collections.Specialized.NotifyCollectionChangedEventHandler(Lookups_CollectionChanged);
		}

		// Notify that ShowBudgetTypesActivation property has changed
		private void Lookups_CollectionChanged(object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
		{
			// ShowBudgetTypesActivation is computed on each read, so this notification is what
			// refreshes its bindings.
			NotifyPropertyChanged(_showBudgetTypesActivationEventArgs);
		}
		#endregion

		#endregion

		#region Properties

		public ManageLookupExternalViewModel ManageBudgetTypesVM
		{
			get
			{
				return _manageBudgetTypesVM;
			}

			set
			{
				if (_manageBudgetTypesVM == value)
					return;
				_manageBudgetTypesVM = value;
				NotifyPropertyChanged(_manageBudgetTypesVMEventArgs);
			}
		}

		public bool ShowBudgetTypesActivation
		{
			get
			{
				// Only show Budget Type Usage if another type has not been created.
				if (ManageBudgetTypesVM.Lookups.Count > 1)
				{
					// Two or more types hide the option, while zero or one shows it. Adding a
					// second type fires CollectionChanged, so bindings pick up the switch to
					// false.
					return false;
				}
				return true;
			}
		}
		#endregion

		#region Command properties and methods
		public void SaveChanges()
		{
			if (ManageBudgetTypesVM.ChangesMade)
			{
				// Sent with the value true, and only when the editor reports changes.
				Mediator.Instance.NotifyColleagues("Financial.BudgetsModified", true);
			}
		}
		#endregion
	}
}
