/*
 * Shows one customer's account balance for three consecutive financial years, along with twelve
 * month labels and three year-span labels for the view. The constructor fixes the previous,
 * current and next year from the financial-year setting. Setting Customer or SelectedBranch calls
 * GetBalances, which fetches all three balances only once both are set. SelectedBranch stays null
 * until something reads Branches, whose first read builds the list, puts an "** All **" entry in
 * front and selects it. The Period and Year labels are filled in lazily on first read.
 */
using System;
using System.ComponentModel;
using System.ComponentModel.Composition;
using System.Windows;
using Cinch;
using Infusion.CommonUtilities;
using Infusion.DataObjects;
using Infusion.DataObjects.Customers;
using Infusion.DataObjects.Helpers;
using MEFedMVVM.ViewModelLocator;
using Infusion.DataObjects.Abstract;
using System.Globalization;

namespace Infusion.ViewModels
{
	/// <summary>
	/// NonShared makes MEF build a new instance for each import, so each view holds its own
	/// customer, branch selection and cached labels.
	/// </summary>
	[PartCreationPolicy(CreationPolicy.NonShared)]
	[ExportViewModel("CustomerHistoryViewModel", true)]
	public class CustomerHistoryViewModel : InfEditableValidatingViewModelBase
	{
		#region State

		/// <summary>
		/// With a financial year Y, PreviousYear becomes Y-1 and NextYear Y+1, keeping the same day
		/// and month. Each assignment goes through a setter, so it raises PropertyChanged during
		/// construction.
		/// </summary>
		public CustomerHistoryViewModel()
		{
			// This must run before any Period or Year getter is read, because those labels are
			// derived from CurrentYear and cached once computed.
			CurrentYear = CurrentApplicationSettingContext.System_FinancialYear;
			PreviousYear = CurrentYear.AddYears(-1);
			NextYear = CurrentYear.AddYears(1);	
		}

		#endregion


		#region Data

		private DOCustomer _customer;
		/// <summary>
		/// The setter calls GetBalances before raising the notification, so the balance properties
		/// already hold the new customer's figures when the Customer change is announced.
		/// </summary>
		public DOCustomer Customer
		{
			get { return _customer; }
			set
			{
				// Assigning the same customer again skips the three balance queries and the
				// notification.
				if (_customer == value) return;
				_customer = value;
				GetBalances();
				NotifyPropertyChanged(_customerEventArgs);
			}
		}



		private AddRangeObservableCollection<DOLookupExternal> _branches;
		public AddRangeObservableCollection<DOLookupExternal> Branches
		{
			// Reading Branches has side effects. The first read queries the cached
			// AccountingEntity lookups and selects the first entry, which may trigger the balance
			// load.
			get
			{
				if (_branches == null)
				{
					_branches = new AddRangeObservableCollection<DOLookupExternal>(CurrentClientHelper.ClientLookup.GetLookupExternalsCached(CommonUtilities.LookupExternal.AccountingEntity, false));
					// The synthetic entry comes from CreateLookupExternal, and GetBalances passes
					// its LookupID to the balance query like any real branch.
					var all = CurrentClientHelper.ClientLookup.CreateLookupExternal(CommonUtilities.LookupExternal.AccountingEntity);
					all.Description = "** All **";
					_branches.Insert(0, all);
					// The assignment uses the property rather than the field so that GetBalances
					// runs and the selection change is announced.
					SelectedBranch = _branches[0];
				}
				return _branches;
			}
			// A replacement list does not get the "** All **" entry, and SelectedBranch keeps
			// whatever it held before.
			set
			{
				if (_branches == value) return;
				_branches = value;
				NotifyPropertyChanged(_branchesEventArgs);
			}
		}

		private DOLookupExternal _selectedBranch;

		/// <summary>
		/// Works like Customer: a new value reloads the three balances first and then notifies.
		/// Assigning null leaves the old balances in place, because GetBalances returns early.
		/// </summary>
		public DOLookupExternal SelectedBranch
		{
			get { return _selectedBranch; }
			set { if (_selectedBranch == value) return;
			_selectedBranch = value;
			GetBalances();
			NotifyPropertyChanged(_selectedBranchEventArgs); }
		}

		private string _period1;

		/// <summary>
		/// Period1 to Period12 share one pattern. The getter fills an empty value through the
		/// setter, so the first read raises PropertyChanged from inside the get.
		/// </summary>
		public string Period1
		{
			set
			{
			if (_period1 == value) return;
			_period1 = value;
			NotifyPropertyChanged(_period1EventArgs);
			}
			get { 
				// Null, empty or whitespace all count as unset. Assigning whitespace therefore
				// makes the next read recompute the month name from CurrentYear.
				if (string.IsNullOrWhiteSpace(_period1))
				Period1 = GetMonthName(1);
			return _period1; }
		}

		private string _period2;

		public string Period2
		{
			set
			{
			if (_period2 == value) return;
			_period2 = value;
			NotifyPropertyChanged(_period2EventArgs);
			}
			get {
				if (string.IsNullOrWhiteSpace(_period2))
				Period2 = GetMonthName(2);
            return _period2; }
		}

		private string _period3;

		public string Period3
		{
			set
			{
				if (_period3 == value) return;
				_period3 = value;
				NotifyPropertyChanged(_period3EventArgs);
			}
			get
			{
				if (string.IsNullOrWhiteSpace(_period3))
					Period3 = GetMonthName(3);
				return _period3;
			}
		}

		private string _period4;

		public string Period4
		{
			set
			{
				if (_period4 == value) return;
				_period4 = value;
				NotifyPropertyChanged(_period4EventArgs);
			}
			get
			{
				if (string.IsNullOrWhiteSpace(_period4))
					Period4 = GetMonthName(4);
				return _period4;
			}
		}

		private string _period5;

		public string Period5
		{
			set
			{
				if (_period5 == value) return;
				_period5 = value;
				NotifyPropertyChanged(_period5EventArgs);
			}
			get
			{
				if (string.IsNullOrWhiteSpace(_period5))
					Period5 = GetMonthName(5);
				return _period5;
			}
		}

		private string _period6;

		public string Period6
		{
			set
			{
				if (_period6 == value) return;
				_period6 = value;
				NotifyPropertyChanged(_period6EventArgs);
			}
			get
			{
				if (string.IsNullOrWhiteSpace(_period6))
					Period6 = GetMonthName(6);
				return _period6;
			}
		}

		private string _period7;

		public string Period7
		{
			set
			{
				if (_period7 == value) return;
				_period7 = value;
				NotifyPropertyChanged(_period7EventArgs);
			}
			get
			{
				if (string.IsNullOrWhiteSpace(_period7))
					Period7 = GetMonthName(7);
				return _period7;
			}
		}

		private string _period8;

		public string Period8
		{
			set
			{
				if (_period8 == value) return;
				_period8 = value;
				NotifyPropertyChanged(_period8EventArgs);
			}
			get
			{
				if (string.IsNullOrWhiteSpace(_period8))
					Period8 = GetMonthName(8);
				return _period8;
			}
		}

		private string _period9;

		public string Period9
		{
			set
			{
				if (_period9 == value) return;
				_period9 = value;
				NotifyPropertyChanged(_period9EventArgs);
			}
			get
			{
				if (string.IsNullOrWhiteSpace(_period9))
					Period9 = GetMonthName(9);
				return _period9;
			}
		}

		private string _period10;

		public string Period10
		{
			set
			{
				if (_period10 == value) return;
				_period10 = value;
				NotifyPropertyChanged(_period10EventArgs);
			}
			get
			{
				if (string.IsNullOrWhiteSpace(_period10))
					Period10 = GetMonthName(10);
				return _period10;
			}
		}

		private string _period11;

		public string Period11
		{
			set
			{
				if (_period11 == value) return;
				_period11 = value;
				NotifyPropertyChanged(_period11EventArgs);
			}
			get
			{
				if (string.IsNullOrWhiteSpace(_period11))
					Period11 = GetMonthName(11);
				return _period11;
			}
		}

		private string _period12;

		public string Period12
		{
			set
			{
				if (_period12 == value) return;
				_period12 = value;
				NotifyPropertyChanged(_period12EventArgs);
			}
			get
			{
				if (string.IsNullOrWhiteSpace(_period12))
					Period12 = GetMonthName(12);
				return _period12;
			}
		}

		/// <summary>
		/// PreviousYear, CurrentYear and NextYear are assigned here only in the constructor. A
		/// later change does not refresh the cached Period or Year labels, nor the balances.
		/// </summary>
		private DateTime _previousYear;

		public DateTime PreviousYear
		{
			get { return _previousYear; }
			set { if (_previousYear == value) return;
			_previousYear = value;
			NotifyPropertyChanged(_previousYearEventArgs); }
		}

		private DateTime _currentYear;

		public DateTime CurrentYear
		{
			get { return _currentYear; }
			set { if (_currentYear == value) return;
			_currentYear = value;
			NotifyPropertyChanged(_currentYearEventArgs); }
		}

		private DateTime _nextYear;

		public DateTime NextYear
		{
			get { return _nextYear; }
			set { if (_nextYear == value) return;
			_nextYear = value;
			NotifyPropertyChanged(_nextYearEventArgs); }
		}

		private string _year1;

		/// <summary>
		/// Unlike the Period getters, the Year getters write the field directly, so filling the
		/// cached value raises no notification. With CurrentYear in year Y, Year1 reads "(Y-1)/Y".
		/// </summary>
		public string Year1
		{
			set {
				if (_year1 == value) return;
				_year1 = value;
				NotifyPropertyChanged(_year1EventArgs);
			}
			get {
				if (String.IsNullOrWhiteSpace(_year1))
				_year1 = String.Format("{0}/{1}", PreviousYear.Year.ToString(), CurrentYear.Year.ToString());
				return _year1; }
		}

		private string _year2;

		/// <summary>
		/// With CurrentYear in year Y, this gives "Y/(Y+1)".
		/// </summary>
		public string Year2
		{
			set {
				if (_year2 == value) return;
				_year2 = value;
				NotifyPropertyChanged(_year2EventArgs);
			}
			get {
				if (String.IsNullOrWhiteSpace(_year2))
				_year2 = String.Format("{0}/{1}", CurrentYear.Year.ToString(), NextYear.Year.ToString());
				return _year2; }
		}

		private string _year3;

		/// <summary>
		/// There is no separate field for the year after next, so the second half is computed
		/// inline from NextYear. With CurrentYear in year Y, this gives "(Y+1)/(Y+2)".
		/// </summary>
		public string Year3
		{
			set {
				if (_year3 == value) return;
				_year3 = value;
				NotifyPropertyChanged(_year3EventArgs);
			}
			get {
				if (String.IsNullOrWhiteSpace(_year3))
				_year3 = String.Format("{0}/{1}", NextYear.Year.ToString(), NextYear.AddYears(1).Year.ToString());
				return _year3;
			}
		}

		/// <summary>
		/// The three balance properties are assigned only by GetBalances. They stay null until a
		/// customer and a branch are both set.
		/// </summary>
		private DOBalance _accountBalancePreviousYear;

		public DOBalance AccountBalancePreviousYear
		{
		set
			{
				if (_accountBalancePreviousYear == value) return;
				_accountBalancePreviousYear = value;
				NotifyPropertyChanged(_accountBalancePreviousYearEventArgs);
			}
			get
			{
				return _accountBalancePreviousYear;
			}
		}

		private DOBalance _accountBalanceCurrentYear;

		public DOBalance AccountBalanceCurrentYear
		{
		set
			{
				if (_accountBalanceCurrentYear == value) return;
				_accountBalanceCurrentYear = value;
				NotifyPropertyChanged(_accountBalanceCurrentYearEventArgs);
			}
			get
			{
				return _accountBalanceCurrentYear;
			}
		}

		private DOBalance _accountBalanceNextYear;

		public DOBalance AccountBalanceNextYear
		{
		set
			{
				if (_accountBalanceNextYear == value) return;
				_accountBalanceNextYear = value;
				NotifyPropertyChanged(_accountBalanceNextYearEventArgs);
			}
			get
			{
				return _accountBalanceNextYear;
			}
		}

		/// <summary>
		/// Offsets from CurrentYear's month, so Period1 to Period12 walk through the financial year
		/// in order. If CurrentYear falls in April, month 1 gives April's name, and month 10 adds
		/// nine months and wraps into the next calendar year, giving January.
		/// </summary>
		private string GetMonthName(int month)
		{
			var dt = CurrentYear.AddMonths(month-1);
			// The name is taken from the current thread culture's date format, so the labels
			// follow that culture's language.
			return CultureInfo.CurrentCulture.DateTimeFormat.GetMonthName(dt.Month);
		}

		/// <summary>
		/// Issues one query for each of the three years with the same customer ID and branch
		/// LookupID. It assigns through the setters, so a balance is announced only when the
		/// returned object differs from the held one under ==.
		/// </summary>
		private void GetBalances()
		{
			// Both values are needed because the query takes the customer's ID and the branch's
			// LookupID. If either is missing, the method returns early and the previously loaded
			// balances are kept.
			if (null == Customer || null == SelectedBranch)
				return;

			AccountBalancePreviousYear = CurrentClientHelper.ClientCustomers.GetCustomerBalanceByYear(_customer.CustomerID, SelectedBranch.LookupID, PreviousYear);
			AccountBalanceCurrentYear = CurrentClientHelper.ClientCustomers.GetCustomerBalanceByYear(_customer.CustomerID, SelectedBranch.LookupID, CurrentYear);
			AccountBalanceNextYear = CurrentClientHelper.ClientCustomers.GetCustomerBalanceByYear(_customer.CustomerID, SelectedBranch.LookupID, NextYear);
		}

		#endregion


		#region Metadata

		/// <summary>
		/// Each argument object is built once per type from a property expression, and every setter
		/// reuses it. Renaming a property therefore changes the notified name through the compiler
		/// rather than through a string literal.
		/// </summary>
		public static readonly PropertyChangedEventArgs _customerEventArgs = InfObservableHelper.CreateArgs<CustomerHistoryViewModel>(x => x.Customer);
		public static readonly PropertyChangedEventArgs _branchesEventArgs = ObservableHelper.CreateArgs<CustomerHistoryViewModel>(x => x.Branches);
		public static readonly PropertyChangedEventArgs _selectedBranchEventArgs = ObservableHelper.CreateArgs<CustomerHistoryViewModel>(x => x.SelectedBranch);
		public static readonly PropertyChangedEventArgs _period1EventArgs = ObservableHelper.CreateArgs<CustomerHistoryViewModel>(x => x.Period1);
		public static readonly PropertyChangedEventArgs _period2EventArgs = ObservableHelper.CreateArgs<CustomerHistoryViewModel>(x => x.Period2);
		public static readonly PropertyChangedEventArgs _period3EventArgs = ObservableHelper.CreateArgs<CustomerHistoryViewModel>(x => x.Period3);
		public static readonly PropertyChangedEventArgs _period4EventArgs = ObservableHelper.CreateArgs<CustomerHistoryViewModel>(x => x.Period4);
		public static readonly PropertyChangedEventArgs _period5EventArgs = ObservableHelper.CreateArgs<CustomerHistoryViewModel>(x => x.Period5);
		public static readonly PropertyChangedEventArgs _period6EventArgs = ObservableHelper.CreateArgs<CustomerHistoryViewModel>(x => x.Period6);
		public static readonly PropertyChangedEventArgs _period7EventArgs = ObservableHelper.CreateArgs<CustomerHistoryViewModel>(x => x.Period7);
		public static readonly PropertyChangedEventArgs _period8EventArgs = ObservableHelper.CreateArgs<CustomerHistoryViewModel>(x => x.Period8);
		public static readonly PropertyChangedEventArgs _period9EventArgs = ObservableHelper.CreateArgs<CustomerHistoryViewModel>(x => x.Period9);
		public static readonly PropertyChangedEventArgs _period10EventArgs = ObservableHelper.CreateArgs<CustomerHistoryViewModel>(x => x.Period10);
		public static readonly PropertyChangedEventArgs _period11EventArgs = ObservableHelper.CreateArgs<CustomerHistoryViewModel>(x => x.Period11);
		public static readonly PropertyChangedEventArgs _period12EventArgs = ObservableHelper.CreateArgs<CustomerHistoryViewModel>(x => x.Period12);
		public static readonly PropertyChangedEventArgs _previousYearEventArgs = ObservableHelper.CreateArgs<CustomerHistoryViewModel>(x => x.PreviousYear);
		public static readonly PropertyChangedEventArgs _currentYearEventArgs = ObservableHelper.CreateArgs<CustomerHistoryViewModel>(x => x.CurrentYear);
		public static readonly PropertyChangedEventArgs _nextYearEventArgs = ObservableHelper.CreateArgs<CustomerHistoryViewModel>(x => x.NextYear);
		public static readonly PropertyChangedEventArgs _year1EventArgs = ObservableHelper.CreateArgs<CustomerHistoryViewModel>(x => x.Year1);
		public static readonly PropertyChangedEventArgs _year2EventArgs = ObservableHelper.CreateArgs<CustomerHistoryViewModel>(x => x.Year2);
		public static readonly PropertyChangedEventArgs _year3EventArgs = ObservableHelper.CreateArgs<CustomerHistoryViewModel>(x => x.Year3);
		public static readonly PropertyChangedEventArgs _accountBalancePreviousYearEventArgs = ObservableHelper.CreateArgs<CustomerHistoryViewModel>(x => x.AccountBalancePreviousYear);
		public static readonly PropertyChangedEventArgs _accountBalanceCurrentYearEventArgs = ObservableHelper.CreateArgs<CustomerHistoryViewModel>(x => x.AccountBalanceCurrentYear);
		public static readonly PropertyChangedEventArgs _accountBalanceNextYearEventArgs = ObservableHelper.CreateArgs<CustomerHistoryViewModel>(x => x.AccountBalanceNextYear);
		#endregion
	}
}
