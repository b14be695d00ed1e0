/*
 * Drives a popup for posting a single customer account adjustment. Choosing a customer starts a
 * background task that copies the customer's ID and internal notes into this view model, and the
 * completion step re-raises the customer change on the UI thread. Changing the total or the tax
 * group recomputes the tax through the client financial service, and the GL account, tax and tax
 * group setters refresh the totals-complete flag. Processing first writes edited notes back onto
 * the customer, then posts the adjustment, then closes the popup. The constructor loads every tax
 * group, which in turn builds the active list and picks a default group for the configured tax
 * region.
 */
using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Runtime.Serialization;
using Cinch;
using Infusion.BFProxy;
using Infusion.CommonUtilities;
using Infusion.CommonUtilities.Exceptions;
using Infusion.CommonUtilities.Helpers;
using Infusion.DataObjects;
using Infusion.DataObjects.Customers;
using Infusion.DataObjects.Financials;
using Infusion.DataObjects.Helpers;

namespace Infusion.ViewModels
{
	public class CustomerEnterAdjustmentViewModel : InfViewModelBase
	{
		/// <summary>
		/// Order matters here: the notes wrapper must exist before a customer can be chosen, and
		/// assigning TaxGroupsAll runs its setter, which filters the groups and may select a
		/// default tax group (with TotalAmount still 0).
		/// </summary>
		public CustomerEnterAdjustmentViewModel()
		{
			ProcessAdjustmentCommand = new SimpleCommand<Object, object>(
				x => CanExecuteProcessAdjustmentCommand, x => ExecuteProcessAdjustmentCommand());
			InternalNotes = new DataWrapper<string>(this, _internalNotesChangeArgs);

			// The field starts at 0, so assigning 1 passes the equality check and sets
			// AdjustmentTab to Details; the notes view model is not built until index 2 is chosen.
			CurrentTabIndex = 1;

			TaxGroupsAll = new ObservableCollection<DOFinTaxGroup>(CurrentClientHelper.ClientFinancial.GetTaxGroups(false));
		}

		#region Commands

		/// <summary>
		/// Reads the backing field, which the SelectedCustomer setter sets to true whenever it
		/// receives a new value; the public IsCustomerSelected getter instead reports
		/// SelectedCustomer != null.
		/// </summary>
		private bool CanExecuteProcessAdjustmentCommand
		{
			get
			{
				if (_isCustomerSelected)
				{
					return true;
				}

				return false;
			}
		}

		public SimpleCommand<Object, Object> ProcessAdjustmentCommand { get; private set; }

		/// <summary>
		/// Notes are copied onto the customer before posting so the posted customer object carries
		/// the edited notes; SelectedTaxGroup and SelectedFinancialAccountGL are read without null
		/// checks, so a missing selection ends in the catch block.
		/// </summary>
		private void ExecuteProcessAdjustmentCommand()
		{
			try
			{
				ConvertViewModelToDataModel();

				CurrentClientHelper.ClientCustomers.PostCustomerAdjustmentAtomic(SelectedTaxGroup.TaxGroupID, SelectedFinancialAccountGL.AccountID, Date, TotalAmount, TaxAmount, SelectedCustomer, Details, Reference);

				_messageBoxService.ShowInformation("Adjustment changes have been processed.");

				// Reached only after a successful post, so on any failure the popup stays open
				// with the entered values.
				CloseActivePopUpCommand.Execute(true);
			}

			catch (Exception ex)
			{
				// Any exception from conversion, posting or the confirmation is handed to the
				// helper, logged as a processing error, and reported with a generic message that
				// points to the error log.
				ExceptionHelper.CheckExceptionType(ex, typeof(GlobalException));
				CurrentClientHelper.ClientAudit.LogException(ex, EventCategory.ProcessingError);
				_messageBoxService.ShowError("There was a problem processing the adjustment." +
													  Environment.NewLine + "Please check error log for more detail.");
			}
		}

		#endregion

		#region Observable Properties

		#region Date
		
		/// <summary>
		/// Defaults to the moment the view model is created; it is posted as the adjustment date
		/// and passed to the tax calculation, but changing it does not re-run that calculation,
		/// which happens only when TotalAmount or SelectedTaxGroup changes.
		/// </summary>
		private DateTime _date = DateTime.Now;

		public static readonly PropertyChangedEventArgs _dateEventArgs = 
			InfObservableHelper.CreateArgs<CustomerEnterAdjustmentViewModel>(x => x.Date);

		/// <summary>
		/// The date time of the adjustment transaction.
		/// </summary>
		public DateTime Date
		{
			get { return _date; }

			set
			{
				if (_date == value)
				{
					return;
				}

				_date = value;
				NotifyPropertyChanged(_dateEventArgs);
			}
		}

		#endregion //Date

		#region Customer

		#region CustomerCode

		private string _customerCode;

		public static readonly PropertyChangedEventArgs _customerCodeEventArgs =
			InfObservableHelper.CreateArgs<CustomerEnterAdjustmentViewModel>(x => x.CustomerCode);

		/// <summary>
		/// The account code of the customer.
		/// This is the search criteria used to select a customer.
		/// When a customer is selected then the <see cref="SelectedCustomer"/> is assigned.
		/// </summary>
		public string CustomerCode
		{
			get { return _customerCode; }

			set
			{
				if (_customerCode == value)
				{
					return;
				}

				_customerCode = value;
				NotifyPropertyChanged(_customerCodeEventArgs);
			}
		}

		#endregion //CustomerCode

		#region SelectedCustomer

		private DOCustomer _selectedCustomer;

		public static readonly PropertyChangedEventArgs _selectedCustomerEventArgs =
			ObservableHelper.CreateArgs<CustomerEnterAdjustmentViewModel>(x => x.SelectedCustomer);

		/// <summary>
		/// The selected customer associated with the adjustment.
		/// </summary>
		[DataMember]
		public DOCustomer SelectedCustomer
		{
			get { return _selectedCustomer; }

			set
			{
				if (_selectedCustomer == value)
				{
					return;
				}

				// The selection flag is set to true for any new value, including null.
				_selectedCustomer = value;
				IsCustomerSelected = true;
				NotifyPropertyChanged(_selectedCustomerEventArgs);

				// The integer argument and result are not read by either delegate; only the side
				// effects on this view model matter.
				var backgroundTaskExecutor = new BackgroundTaskManager<int, int>(
				// The task we wish to complete
				// This Func<T> will be invoked on the background thread
				delegate(int args)
				{
					//Set CustomerID from the selected customer.
					if (_selectedCustomer != null)
					{
						// Runs off the UI thread, so the ID and the notes wrapper are updated
						// there before the completion delegate fires.
						SelectedCustomerID = _selectedCustomer.CustomerID;

						ConvertDataModelToViewModel();
					}

					else
					{
						// Clearing the customer resets the ID to 0 but leaves the notes wrapper
						// holding the previous customer's notes.
						SelectedCustomerID = 0;
					}

					// return result payload
					return 0;
				},
				// The completion action
				// This Action<T> will be invoked on the Main UI Thread
				delegate(int result)
				{
					// Raised a second time after the background work so bindings re-read the
					// customer once its ID and notes have been copied.
					NotifyPropertyChanged(_selectedCustomerEventArgs);
				})
				{
					// Optional - so that we can call background tasks
					// that accept an incoming argument
					WorkerArgument = 0
				};

				// finally kick it off...
				backgroundTaskExecutor.RunBackgroundTask();
			}
		}

		#endregion //SelectedCustomer

		#region SelectedCustomerID

		private int _selectedCustomerID;

		public static readonly PropertyChangedEventArgs _selectedCustomerIDEventArgs =
			InfObservableHelper.CreateArgs<CustomerEnterAdjustmentViewModel>(x => x.SelectedCustomerID);

		/// <summary>
		/// The ID of the selected customer.
		/// </summary>
		public int SelectedCustomerID
		{
			get { return _selectedCustomerID; }

			set
			{
				if (_selectedCustomerID == value)
				{
					return;
				}

				_selectedCustomerID = value;
				NotifyPropertyChanged(_selectedCustomerIDEventArgs);
			}
		}

		#endregion //SelectedCustomerID

		#endregion //Customer

		#region Notes

		#region InternalNotesChange

		/// <summary>
		/// Static and initialised before the constructor runs, so the DataWrapper built there can
		/// raise InternalNotes changes through this view model.
		/// </summary>
		private static readonly PropertyChangedEventArgs _internalNotesChangeArgs =
			InfObservableHelper.CreateArgs<CustomerEnterAdjustmentViewModel>(x => x.InternalNotes);

		private DataWrapper<string> _internalNotes;

		/// <summary>
		/// The internal notes for the service.
		/// Used on the invoice and therefore not client/customer accessible.
		/// </summary>
		public DataWrapper<string> InternalNotes
		{
			// The same wrapper is handed to the notes view model when the Notes tab opens, so
			// edits made there are what ConvertViewModelToDataModel reads back.
			get { return _internalNotes; }

			private set
			{
				if (_internalNotes == value)
				{
					return;
				}

				_internalNotes = value;
				NotifyPropertyChanged(_internalNotesChangeArgs);
			}
		}

		#endregion //Internal Notes Change

		#region InternalNotesVM

		/// <summary>
		/// Built lazily on the first switch to the Notes tab and reused afterwards.
		/// </summary>
		private CombinedNotesViewModel _internalNotesVM;

		public static readonly PropertyChangedEventArgs _internalNotesVMEventArgs =
			InfObservableHelper.CreateArgs<CustomerEnterAdjustmentViewModel>(x => x.InternalNotesVM);

		public CombinedNotesViewModel InternalNotesVM
		{
			get { return _internalNotesVM; }
			set
			{
				if (_internalNotesVM == value)
				{
					return;
				}

				_internalNotesVM = value;
				NotifyPropertyChanged(_internalNotesVMEventArgs);
			}
		}

		#endregion //InternalNotesVM

		#endregion //Notes

		#region Tab

		#region CurrentTabIndex

		private int _currentTabIndex;

		public static readonly PropertyChangedEventArgs _currentTabIndexEventArgs =
					ObservableHelper.CreateArgs<CustomerEnterAdjustmentViewModel>(x => x.CurrentTabIndex);

		public int CurrentTabIndex
		{
			get { return _currentTabIndex; }

			set
			{
				if (_currentTabIndex == value)
				{
					return;
				}

				_currentTabIndex = value;
				// Casts the index straight to the enum: 1 gives Details, 2 gives Notes, and any
				// other index yields an unnamed value that matches no case below.
				AdjustmentTab = (AdjustmentTabs)_currentTabIndex;
				NotifyPropertyChanged(_currentTabIndexEventArgs);
			}
		}

		#endregion //CurrentTabIndex

		#region AdjustmentTab

		/// <summary>
		/// Represents the current tab on the adjustment.
		/// </summary>
		public enum AdjustmentTabs
		{
			/// <summary>
			/// Values start at 1 to line up with CurrentTabIndex.
			/// </summary>
			Details = 1,
			Notes = 2
		}

		private AdjustmentTabs _adjustmentTab;

		public static readonly PropertyChangedEventArgs _adjustmentTabEventArgs =
					ObservableHelper.CreateArgs<CustomerEnterAdjustmentViewModel>(x => x.AdjustmentTab);

		/// <summary>
		/// The current tab in use.
		/// </summary>
		public AdjustmentTabs AdjustmentTab
		{
			get { return _adjustmentTab; }

			set
			{
				if (_adjustmentTab == value)
				{
					return;
				}

				_adjustmentTab = value;

				switch (_adjustmentTab)
				{
					case AdjustmentTabs.Notes:
						// The null check ensures the notes child is created and added to ChildVMs
						// only once, however often the tab is revisited.
						if (InternalNotesVM == null)
						{
							InternalNotesVM = new CombinedNotesViewModel(InfusionEntity.InvoiceInternal);
							InternalNotesVM.CurrentViewMode = ViewMode.AddMode;

							InternalNotesVM.StandardNoteVM.CurrentViewMode = ViewMode.AddMode;
							// Shares this view model's notes wrapper instead of a copy, keeping
							// both tabs on the same notes value.
							InternalNotesVM.Notes = this.InternalNotes;
							ChildVMs.Add(InternalNotesVM);
						}
						
						break;
					
					case AdjustmentTabs.Details:
						break;
				}

				NotifyPropertyChanged(_adjustmentTabEventArgs);
			}
		}

		#endregion //AdjustmentTab

		#region IsCustomerSelected

		private bool _isCustomerSelected;

		public static readonly PropertyChangedEventArgs _isCustomerSelectedEventArgs =
					InfObservableHelper.CreateArgs<CustomerEnterAdjustmentViewModel>(x => x.IsCustomerSelected);

		public bool IsCustomerSelected
		{
			// Derived from the current customer, not from the backing field the setter writes.
			get { return SelectedCustomer != null; }

			set
			{
				if (_isCustomerSelected == value)
				{
					return;
				}

				_isCustomerSelected = value;
				NotifyPropertyChanged(_isCustomerSelectedEventArgs);
			}
		}

		#endregion //IsCustomerSelected

		#region IsFinancialAccountGLSelected

		private bool _isFinancialAccountGLSelected;

		public static readonly PropertyChangedEventArgs _isFinancialAccountGLSelectedEventArgs =
					InfObservableHelper.CreateArgs<CustomerEnterAdjustmentViewModel>(x => x.IsFinancialAccountGLSelected);

		public bool IsFinancialAccountGLSelected
		{
			// SetIsTotalsSectionComplete relies on this getter, so the totals flag follows the
			// actual GL selection rather than the stored field.
			get { return SelectedFinancialAccountGL != null; }

			set
			{
				if (_isFinancialAccountGLSelected == value)
				{
					return;
				}

				_isFinancialAccountGLSelected = value;
				NotifyPropertyChanged(_isFinancialAccountGLSelectedEventArgs);
			}
		}

		#endregion //IsFinancialAccountGLSelected

		#region IsTotalsSectionComplete

		private bool _isTotalsSectionComplete;

		public static readonly PropertyChangedEventArgs _isTotalsSectionCompleteEventArgs =
			InfObservableHelper.CreateArgs<CustomerEnterAdjustmentViewModel>(x => x.IsTotalsSectionComplete);

		public bool IsTotalsSectionComplete
		{
			get { return _isTotalsSectionComplete; }

			set
			{
				if (_isTotalsSectionComplete == value)
				{
					return;
				}

				_isTotalsSectionComplete = value;
				NotifyPropertyChanged(_isTotalsSectionCompleteEventArgs);
			}
		}

		#endregion //IsTotalsSectionComplete

		#endregion //Tab

		#region Financial

		#region SelectedFinancialAccountGL

		private DOFinAccountGL _selectedFinancialAccountGL;

		public static readonly PropertyChangedEventArgs _selectedFinancialAccountGLEventArgs =
			InfObservableHelper.CreateArgs<CustomerEnterAdjustmentViewModel>(x => x.SelectedFinancialAccountGL);

		public DOFinAccountGL SelectedFinancialAccountGL
		{
			get { return _selectedFinancialAccountGL; }

			set
			{
				if (_selectedFinancialAccountGL == value)
				{
					return;
				}

				_selectedFinancialAccountGL = value;
				// Flag then completeness: the check reads the newly stored account through the
				// getter.
				IsFinancialAccountGLSelected = true;
				SetIsTotalsSectionComplete();
				NotifyPropertyChanged(_selectedFinancialAccountGLEventArgs);
			}
		}

		#endregion //SelectedFinancialAccountGL

		#region TotalAmount

		private decimal _totalAmount;

		public static readonly PropertyChangedEventArgs _totalAmountEventArgs =
			InfObservableHelper.CreateArgs<CustomerEnterAdjustmentViewModel>(x => x.TotalAmount);

		public decimal TotalAmount
		{
			get { return _totalAmount; }

			set
			{
				if (_totalAmount == value)
				{
					return;
				}

				// Stored before CalculateTaxAmount so the calculation uses the new total.
				_totalAmount = value;
				// Totals completeness is refreshed only via the TaxAmount setter, so a total
				// change updates it only when a tax group is selected and the computed tax differs
				// from the previous value.
				CalculateTaxAmount();
				NotifyPropertyChanged(_totalAmountEventArgs);
			}
		}

		#endregion //TotalAmount

		#region TaxAmount

		private decimal _taxAmount;

		public static readonly PropertyChangedEventArgs _taxAmountEventArgs =
			InfObservableHelper.CreateArgs<CustomerEnterAdjustmentViewModel>(x => x.TaxAmount);

		public decimal TaxAmount
		{
			get { return _taxAmount; }

			set
			{
				if (_taxAmount == value)
				{
					return;
				}

				_taxAmount = value;
				SetIsTotalsSectionComplete();
				NotifyPropertyChanged(_taxAmountEventArgs);
			}
		}

		#endregion //TaxAmount

		#region SelectedTaxGroup

		private DOFinTaxGroup _selectedTaxGroup;

		public static readonly PropertyChangedEventArgs _selectedTaxGroupEventArgs =
			InfObservableHelper.CreateArgs<CustomerEnterAdjustmentViewModel>(x => x.SelectedTaxGroup);

		public DOFinTaxGroup SelectedTaxGroup
		{
			get { return _selectedTaxGroup; }

			set
			{
				if (_selectedTaxGroup == value)
				{
					return;
				}

				_selectedTaxGroup = value;
				// Tax is recomputed before the completeness check, and the check runs here too in
				// case the tax came out unchanged and the TaxAmount setter returned early.
				CalculateTaxAmount();
				SetIsTotalsSectionComplete();
				NotifyPropertyChanged(_selectedTaxGroupEventArgs);
			}
		}

		#endregion //SelectedTaxGroup

		#region TaxGroups

		private ObservableCollection<DOFinTaxGroup> _taxGroups;

		public static readonly PropertyChangedEventArgs _taxGroupsEventArgs =
			   ObservableHelper.CreateArgs<CustomerEnterAdjustmentViewModel>(x => x.TaxGroups);

		public ObservableCollection<DOFinTaxGroup> TaxGroups
		{
			get
			{
				// Normally already built by the TaxGroupsAll setter; this path rebuilds the list
				// only if it has been set back to null.
				if (_taxGroups == null)
				{
					// Keeps groups that are not deleted and are active, ordered by TaxGroup.
					TaxGroups = new ObservableCollection<DOFinTaxGroup>(
					TaxGroupsAll.Where(x => x.IsDeleted == false)
					.Where(x => x.IsActive == true)
					.OrderBy(x => x.TaxGroup).ToList());
				}

				return _taxGroups;
			}

			set
			{
				if (_taxGroups == value)
				{
					return;
				}

				_taxGroups = value;
				NotifyPropertyChanged(_taxGroupsEventArgs);
			}
		}

		#endregion //TaxGroups

		#region TaxGroupsAll

		private ObservableCollection<DOFinTaxGroup> _taxGroupsAll;

		public static readonly PropertyChangedEventArgs _taxGroupsAllEventArgs =
					ObservableHelper.CreateArgs<CustomerEnterAdjustmentViewModel>(x => x.TaxGroupsAll);

		public ObservableCollection<DOFinTaxGroup> TaxGroupsAll
		{
			get {	return _taxGroupsAll; }
			set
			{
				if (_taxGroupsAll == value)
				{
					return;
				}

				_taxGroupsAll = value;
				NotifyPropertyChanged(_taxGroupsAllEventArgs);
				// Rebuilt on every replacement of the full list so the filtered list never lags
				// behind it.
				TaxGroups = new ObservableCollection<DOFinTaxGroup>(
					TaxGroupsAll.Where(x => x.IsDeleted == false)
					.Where(x => x.IsActive == true)
					.OrderBy(x => x.TaxGroup).ToList());

				// A default is chosen only when no group is selected. Groups are scanned in name
				// order, and the first one with any rate whose region equals the configured tax
				// region wins. Example: group A has a rate in region 3, group B one in region 5,
				// and the setting is 5; A finds no match, so B is selected. SingleOrDefault throws
				// InvalidOperationException if a rate ID or region ID appears more than once.
				if (SelectedTaxGroup == null)
				{
					var taxRates = CurrentClientHelper.ClientFinancial.GetTaxRates(false);

					foreach (var taxGroup in TaxGroups)
					{
						foreach (var taxRate in taxGroup.TaxRates)
						{
							var rate = taxRates.SingleOrDefault(x => x.FinTaxRateID == taxRate.TaxRateID);

							// When the rate is not found, the predicate is false for every region,
							// so region is null and the rate is skipped.
							var region = CurrentClientHelper.ClientFinancial.GetTaxRegions()
								.SingleOrDefault(x => rate != null && x.TaxRegionID == rate.TaxRegionID);

							if(region != null && region.TaxRegionID == CurrentApplicationSettingContext.Financials_TaxRegion)
							{
								// Selecting triggers the tax calculation and the completeness
								// check; return stops the scan at the first match.
								SelectedTaxGroup = taxGroup;
								return;
							}
						}
					}
				}
			}
		}

		#endregion //TaxGroupsAll

		#region TaxName

		private string _taxName;

		public static readonly PropertyChangedEventArgs _taxNameEventArgs =
			ObservableHelper.CreateArgs<CustomerEnterAdjustmentViewModel>(x => x.TaxName);

		public string TaxName
		{
			// Every read overwrites the field from the application setting, so a value assigned
			// through the setter lasts only until the next read.
			get { _taxName = CurrentApplicationSettingContext.Financials_TaxName;
				return _taxName;
			}

			set
			{
				if (_taxName == value)
				{
					return;
				}

				_taxName = value;
				NotifyPropertyChanged(_taxNameEventArgs);
			}
		}

		#endregion //TaxName

		#region Reference

		private string _reference;

		public static readonly PropertyChangedEventArgs _referenceEventArgs =
			ObservableHelper.CreateArgs<CustomerEnterAdjustmentViewModel>(x => x.Reference);

		public string Reference
		{
			get
			{
				// A null reference is turned into an empty string on read, so the post receives ""
				// rather than null.
				if (_reference == null)
				{
					_reference = string.Empty;
				}

				return _reference;
			}

			set
			{
				if (_reference == value)
				{
					return;
				}

				_reference = value;
				NotifyPropertyChanged(_referenceEventArgs);
			}
		}

		#endregion //Reference

		#region Details

		private string _details;

		public static readonly PropertyChangedEventArgs _detailsEventArgs =
			ObservableHelper.CreateArgs<CustomerEnterAdjustmentViewModel>(x => x.Details);

		public string Details
		{
			get
			{
				// Same null-to-empty rule as Reference, applied before the details are posted.
				if (_details == null)
				{
					_details = string.Empty;
				}

				return _details;
			}
			set
			{
				if (_details == value)
				{
					return;
				}

				_details = value;
				NotifyPropertyChanged(_detailsEventArgs);
			}
		}

		#endregion //Details

		#endregion //Financial

		#endregion //Observable Properties

		#region Functions

		private void SetIsTotalsSectionComplete()
		{
			// Needs both a GL account and a non-zero total; the tax amount and tax group are not
			// checked. Example: account chosen and total 100 gives true; total 0 gives false.
			if (IsFinancialAccountGLSelected && TotalAmount != 0)
			{
				IsTotalsSectionComplete = true;
			}
			else
			{
				IsTotalsSectionComplete = false;
			}
		}

		/// <summary>
		/// Called from the background task after a customer is chosen; it loads the customer's
		/// stored notes into the shared wrapper.
		/// </summary>
		private void ConvertDataModelToViewModel()
		{
			#region CombinedNotesViewModel

			//Internal Notes
			if (InternalNotes != null && SelectedCustomer != null)
			{
				InternalNotes.DataValue = SelectedCustomer.InternalNotes;
			}
			#endregion
		}

		private void ConvertViewModelToDataModel()
		{
			#region CombinedNotesViewModel

			//Internal Notes.
			if (InternalNotes != null && SelectedCustomer != null && SelectedCustomer.InternalNotes != InternalNotes.DataValue)
			{
				SelectedCustomer.InternalNotes = InternalNotes.DataValue;
			}
			#endregion
		}

		private void CalculateTaxAmount()
		{
			// With no tax group selected, TaxAmount keeps its previous value instead of being
			// reset.
			if(SelectedTaxGroup != null)
			{
				// Passes the group ID, the literal 0, the current total, Date and line-item tax
				// mode; the result goes through the TaxAmount setter, which also refreshes totals
				// completeness.
				TaxAmount = CurrentClientHelper.ClientFinancial.CalculateTaxAmount(
							SelectedTaxGroup.TaxGroupID, 0, TotalAmount, Date, TaxModeType.TaxLineItem);
			}
		}

		#endregion //Functions

	}
}
