/*
 * Hosts the shared lookup editor for financial branches and decides whether the branch-activation
 * option is shown. The constructor fills the editor from the cached branch lookup and hooks its
 * CollectionChanged, so ShowBranchActivation is re-read after each add or remove. It also switches
 * branch accounting on when more than one branch already exists. SaveChanges broadcasts
 * Financial.BranchesModified only when the editor reports changes.
 */
using System;
using System.Linq;
using System.ComponentModel.Composition;
using MEFedMVVM.ViewModelLocator;
using Infusion.CommonUtilities;
using Infusion.DataObjects;
using System.ComponentModel;
using Infusion.ViewModels.Helpers;
using Infusion.BFProxy;
using Cinch;

namespace Infusion.ViewModels
{
	[ExportViewModel("FinManageBranchesViewModel", true)]
	public class FinManageBranchesViewModel : InfEditableValidatingViewModelBase
	{
		#region Definitions

		#region Class variables
		private ManageLookupExternalViewModel _manageBranchesVM;
		public static readonly PropertyChangedEventArgs _manageBranchesVMEventArgs = ObservableHelper.CreateArgs<FinManageBranchesViewModel>(x => x.ManageBranchesVM);

		public static readonly PropertyChangedEventArgs _showBranchActivationEventArgs = ObservableHelper.CreateArgs<FinManageBranchesViewModel>(x => x.ShowBranchActivation);
		#endregion

		#region Constructors
		public FinManageBranchesViewModel()
			: base()
		{
			//Set window characteristics
			DisplayName = "Branches";

			//Set up the Manage Branches
			ManageBranchesVM = new ManageLookupExternalViewModel();
			// The editor works on a wrapper built over the cached branch list.
			ManageBranchesVM.Lookups = new ObservableCollectionWrapper<DOLookupExternal>(CurrentClientHelper.ClientLookup.GetLookupExternalsCached(LookupExternal.FinancialBranch));
			ManageBranchesVM.DisplayName = "Branch";
			ManageBranchesVM.ColumnHeader = "Branches";
			ManageBranchesVM.LookupCollectionType = LookupExternal.FinancialBranch;
			// Removing the handler before adding it keeps at most one copy of it on the
			// collection.
			ManageBranchesVM.Lookups.CollectionChanged -= new System.Collections.Specialized.NotifyCollectionChangedEventHandler(Lookups_CollectionChanged);
			ManageBranchesVM.Lookups.CollectionChanged += new System.Collections.Specialized.NotifyCollectionChangedEventHandler(Lookups_CollectionChanged);

			// When branches already exist default the branch setting to 'on'
			if (ManageBranchesVM.Lookups.Count > 1)
			{
				// Only written when more than one branch is loaded; with zero or one branch the
				// existing setting is left as it is.
				CurrentApplicationSettingContext.Financials_BranchesActive = true;
			}
		}

		// Notify that ShowBranchActivation property has changed
		private void Lookups_CollectionChanged(object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
		{
			// ShowBranchActivation has no backing field, so this notification is what makes bound
			// views run its getter again.
			NotifyPropertyChanged(_showBranchActivationEventArgs);
		}
		#endregion

		#endregion

		#region Properties
		public ManageLookupExternalViewModel ManageBranchesVM
		{
			get
			{
				return _manageBranchesVM;
			}

			set
			{
				if (_manageBranchesVM == value)
					return;
				_manageBranchesVM = value;
				NotifyPropertyChanged(_manageBranchesVMEventArgs);
			}
		}

		// Only show Branch Usage if no branches exists
		public bool ShowBranchActivation
		{
			get
			{
				// True while the list holds zero or one branch. For example, adding a second
				// branch fires CollectionChanged, and the getter then sees a count of 2 and
				// returns false.
				bool showBranchActivation = false;

				//Do we need to display Branch Usage??
				if (ManageBranchesVM.Lookups.Count <= 1)
				{
					showBranchActivation = true;
				}
				return showBranchActivation;
			}
		}
		#endregion

		#region Command properties and methods
		public void SaveChanges()
		{
			// With no changes, no message is sent; with changes, the payload is always true.
			if (ManageBranchesVM.ChangesMade)
			{
				Mediator.Instance.NotifyColleagues("Financial.BranchesModified", true);
			}
		}
		#endregion
	}
}
