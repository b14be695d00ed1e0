/*
 * Loads one customer's outstanding transactions and lets the user act on the selected one. The
 * constructor wires four commands, stores the customer, reads the show-all setting and fills the
 * list through GetTransactions. Changing ShowAll, StartDate or EndDate refills the list, either
 * with every outstanding payment or with the transactions inside the date range. Print and preview
 * build a tax invoice report keyed by the selected transaction's audit number, the history command
 * hands that number to a lazily created history view model, and email first looks up the matching
 * invoice. Command actions report errors through the message box service and the client audit log.
 */
namespace Infusion.ViewModels
{
	using System;
	using System.Collections.Generic;
	using System.Data.SqlTypes;
	using System.ComponentModel;

	using Cinch;
	using Infusion.BFClient;
	using Infusion.BFProxy;
	using Infusion.CommonUtilities;
	using Infusion.CommonUtilities.Exceptions;
	using Infusion.CommonUtilities.Helpers;
	using Infusion.DataObjects;
	using Infusion.DataObjects.Customers;
	using Infusion.DataObjects.Helpers;
	using Infusion.DataObjects.Reporting;

	public class CustomerOutstandingViewModel : InfViewModelBase
	{
		private DOCustomer _currentCustomer;

		public static readonly PropertyChangedEventArgs _currentCustomerEventArgs =
			InfObservableHelper.CreateArgs<CustomerOutstandingViewModel>(x => x.CurrentCustomer);

		public static readonly PropertyChangedEventArgs _transactionsEventArgs =
			InfObservableHelper.CreateArgs<CustomerOutstandingViewModel>(x => x.Transactions);

		private AddRangeObservableCollection<DOCustomerOpen> _transactions =
			new AddRangeObservableCollection<DOCustomerOpen>();

		private bool _showAll;

		public static readonly PropertyChangedEventArgs _showAllEventArgs = ObservableHelper.CreateArgs<CustomerOutstandingViewModel>(x => x.ShowAll);

		public static readonly PropertyChangedEventArgs _startDateEventArgs = ObservableHelper.CreateArgs<CustomerOutstandingViewModel>(x => x.StartDate);
		public static readonly PropertyChangedEventArgs _endDateEventArgs = ObservableHelper.CreateArgs<CustomerOutstandingViewModel>(x => x.EndDate);

		/// <summary>
		/// Both dates start at the sentinel bounds, so their getters work out real defaults from
		/// settings on first read.
		/// </summary>
		private DateTime _startDate = GlobalConstants.MinimumDate;
		private DateTime _endDate = GlobalConstants.MaximumDate;

		private TransactionHistoryViewModel _transactionHistoryVM;

		public static readonly PropertyChangedEventArgs _transactionHistoryVMEventArgs =
			ObservableHelper.CreateArgs<CustomerOutstandingViewModel>(x => x.TransactionHistoryVM);

		private DOCustomerOpen _selectedTransaction;

		public static readonly PropertyChangedEventArgs _selectedTransactionEventArgs =
			InfObservableHelper.CreateArgs<CustomerOutstandingViewModel>(x => x.SelectedTransaction);

		/// <summary>
		/// The customer is assigned before GetTransactions because that method returns early on a
		/// null customer. With a null customer the list simply stays empty.
		/// </summary>
		public CustomerOutstandingViewModel(DOCustomer customer)
		{
			TransactionHistoryCommand = new SimpleCommand<object, object>(
				x => CanExecuteTransactionHistoryCommand,
				x => ExecuteTransactionHistoryCommand());

			PrintCommand = new SimpleCommand<object, object>(
				x => CanExecutePrintCommand,
				x => ExecutePrintCommand());

			EmailCommand = new SimpleCommand<object, object>(
			x => CanExecuteEmailCommand,
			x => ExecuteEmailCommand());

			PreviewCommand = new SimpleCommand<object, object>(
			   x => CanExecutePreviewCommand,
			   x => ExecutePreviewCommand());

			_currentCustomer = customer;
			// Writing the field instead of the ShowAll property raises no notification and avoids
			// a second reload. The explicit GetTransactions call then loads the list once.
			_showAll = CurrentApplicationSettingContext.System_ShowAllTrans;
			GetTransactions();
		}

		private bool CanExecuteTransactionHistoryCommand
		{
			// An audit number of zero disables history, so a transaction needs a nonzero audit
			// number as well as being selected.
			get { return SelectedTransaction != null && SelectedTransaction.AuditNumber != 0; }
		}

		public SimpleCommand<object, object> TransactionHistoryCommand { get; private set; }

		private void ExecuteTransactionHistoryCommand()
		{
			try
			{
				// AuditNum must be set before the report command runs, so that the history report
				// is built for the selected transaction.
				TransactionHistoryVM.AuditNum = SelectedTransaction.AuditNumber;
				TransactionHistoryVM.RunReportCommand.Execute(true);
			}
			catch (Exception ex)
			{
				ExceptionHelper.CheckExceptionType(ex, typeof(GlobalException));
				_messageBoxService.ShowError(ex.Message);
				CurrentClientHelper.ClientAudit.LogException(ex, EventCategory.Exception);
			}
		}

		private bool CanExecutePreviewCommand
		{
			get { return SelectedTransaction != null; }
		}

		public SimpleCommand<object, object> PreviewCommand { get; private set; }

		private void ExecutePreviewCommand()
		{
			try
			{
				// SetupReport reads SelectedTransaction, which the CanExecute check has already
				// required to be non-null.
				var vm = SetupReport();
				vm.PreviewReportCommand.Execute(true);
			}
			catch (Exception ex)
			{
				ExceptionHelper.CheckExceptionType(ex, typeof(GlobalException));
				_messageBoxService.ShowError(ex.Message);
				CurrentClientHelper.ClientAudit.LogException(ex, EventCategory.Exception);
			}
		}

		private bool CanExecutePrintCommand
		{
			get { return SelectedTransaction != null; }
		}

		public SimpleCommand<object, object> PrintCommand { get; private set; }

		private void ExecutePrintCommand()
		{
			try
			{
				var vm = SetupReport();
				vm.PrintCommand.Execute(true);
			}
			catch (Exception ex)
			{
				ExceptionHelper.CheckExceptionType(ex, typeof(GlobalException));
				_messageBoxService.ShowError(ex.Message);
				CurrentClientHelper.ClientAudit.LogException(ex, EventCategory.Exception);
			}
		}

		private bool CanExecuteEmailCommand
		{
			get { return SelectedTransaction != null; }
		}

		public SimpleCommand<object, object> EmailCommand { get; private set; }

		private void ExecuteEmailCommand()
		{
			try
			{
                // get the invoice assigned to this customer transaction
				DOCustomerInvoice NewOrder = CurrentClientHelper.ClientCustomers.GetCustomerInvoiceByAuditNumberID(SelectedTransaction.AuditNumber);

				// A null invoice means no invoice matches the audit number. The user is told which
				// customer and which audit number failed.
				if (NewOrder != null)
				{
					if (!NewOrder.EmailInvoice)
					{
						_messageBoxService.ShowInformation("This Invoice has not been enabled for Emailing.");
						return;
					}

					// Only an empty business address blocks sending. When EmailCustomerInvoice
					// returns a non-empty string, the user gets a generic message pointing to the
					// audit log, not that string itself.
					if (NewOrder.CustomerObject.ContactDetail.EmailBusiness != string.Empty)
					{
						string errorMessage = CurrentClientHelper.ClientCustomers.EmailCustomerInvoice(NewOrder);
						if (!string.IsNullOrEmpty(errorMessage))
						{
							string message = string.Format("Email cannot be sent. Please see the Audit log for further details.");
							_messageBoxService.ShowInformation(message);
						}
					}
					else
					{
						string message = string.Format("Email cannot be sent. Customer: {0} does not have a business email address set up in the system"
									  , CurrentCustomer.CustomerDisplayName
									  );
						_messageBoxService.ShowInformation(message);
						return;
					}
				}
				else
				{
					string message = string.Format("Email cannot be sent. Customer: {0} System cannot find an invoice matching customers open transaction with audit number of: {1} "
								  , CurrentCustomer.CustomerDisplayName
								  , SelectedTransaction.AuditNumber);
					_messageBoxService.ShowInformation(message);
				}
			}
			catch (Exception ex)
			{
				ExceptionHelper.CheckExceptionType(ex, typeof(GlobalException));
				_messageBoxService.ShowError("EmailCommand Error:" + ex.Message);
				CurrentClientHelper.ClientAudit.LogException(ex, EventCategory.Exception);
			}
		}

		public DOCustomer CurrentCustomer
		{
			get { return _currentCustomer; }
			set
			{
				// Setters return early on an unchanged value, so no redundant change notifications
				// are raised.
				if (_currentCustomer == value)
					return;

				_currentCustomer = value;
				NotifyPropertyChanged(_currentCustomerEventArgs);
			}
		}

		public AddRangeObservableCollection<DOCustomerOpen> Transactions
		{
			get { return _transactions; }
			set
			{
				if (_transactions == value)
					return;

				_transactions = value;
				NotifyPropertyChanged(_transactionsEventArgs);
			}
		}

		public bool ShowAll
		{
			get { return _showAll; }
			set
			{
				if (_showAll == value)
					return;

				_showAll = value;
				NotifyPropertyChanged(_showAllEventArgs);
				// The list is reloaded after the notification, so the new mode decides which
				// service call fills it.
				GetTransactions();
			}
		}

		public DateTime StartDate
		{
			get
			{
                // The default start date is resolved only while the field still holds MinimumDate,
                // and the result is cached in the field. A configured System_TransDateFrom is used
                // as is. If that setting holds either sentinel, a current time before
                // System_FinancialYear gives the first of the current month (mid-month gives day
                // one of that month); otherwise the start date becomes System_FinancialYear.
                // Because the getter assigns the field directly, no change notification is raised
                // for this default.
                if (_startDate == GlobalConstants.MinimumDate)
                {
                    DateTime sysTransFrom = CurrentApplicationSettingContext.System_TransDateFrom;
                    if (sysTransFrom == GlobalConstants.MinimumDate || sysTransFrom == GlobalConstants.MaximumDate)
                    {
                        if (DateTime.Now < CurrentApplicationSettingContext.System_FinancialYear)
                        {
                            _startDate = GlobalFunctions.FirstOfMonth(DateTime.Now);
                        }
                        else
                        {
                            _startDate = CurrentApplicationSettingContext.System_FinancialYear;
                        }
                    }
                    else
                    {
                        _startDate = sysTransFrom;
                    }
                }
                return _startDate;
			}
			set
			{
				if (_startDate == value)
					return;

				_startDate = value;
				NotifyPropertyChanged(_startDateEventArgs);
				// Assigning MinimumDate here stores the sentinel again, so the next read
				// recomputes the default from settings.
				GetTransactions();
			}
		}

		public DateTime EndDate
		{
			get
			{
				// The end date works the same way. A configured System_TransDateTo wins; otherwise
				// the last day of the current month is cached in the field.
				if (_endDate == GlobalConstants.MaximumDate)
				{
					DateTime sysTransTo = CurrentApplicationSettingContext.System_TransDateTo;
					if (sysTransTo == GlobalConstants.MaximumDate || sysTransTo == GlobalConstants.MinimumDate)
					{
						_endDate = GlobalFunctions.LastOfMonth(DateTime.Now);
					}
					else
					{
						_endDate = sysTransTo;
					}
				}
				return _endDate;
			}
			set
			{
				if (_endDate == value)
					return;

				_endDate = value;
				NotifyPropertyChanged(_endDateEventArgs);
				// Every effective date change triggers a reload. Setting both dates one after the
				// other therefore queries the service twice.
				GetTransactions();
			}
		}

		public TransactionHistoryViewModel TransactionHistoryVM
		{
			get
			{
				// The history view model is created on first access without raising a
				// notification. Only replacing it through the setter notifies bindings.
				if (_transactionHistoryVM == null)
				{
					_transactionHistoryVM = new TransactionHistoryViewModel();
				}
				return _transactionHistoryVM;
			}
			set
			{
				if (_transactionHistoryVM == value)
					return;

				_transactionHistoryVM = value;
				NotifyPropertyChanged(_transactionHistoryVMEventArgs);
			}
		}

		public DOCustomerOpen SelectedTransaction
		{
			get { return _selectedTransaction; }
			set
			{
				if (_selectedTransaction == value)
					return;

				_selectedTransaction = value;
				NotifyPropertyChanged(_selectedTransactionEventArgs);
			}
		}

		private ReportParameterViewModel SetupReport()
		{
			// The report definition comes from a cached lookup by file name and is marked as a
			// sale report. An integer header parameter coded "AuditNumber" is then added to it,
			// carrying the selected transaction's audit number.
			DOReport report = CurrentClientHelper.ClientCommon.GetReportByFileNameCached("Customer.TaxInvoice");
			report.ReportType = ReportType.Sale;
			DOReportParameter reportParam = CurrentClientHelper.ClientCommon.CreateReportParameter();
			reportParam.ReportID = report.ReportID;
			reportParam.ParameterType = ReportParameterType.Header;
			reportParam.DataType = ReportDataType.Integer;
			reportParam.Code = "AuditNumber";
			reportParam.Value = SelectedTransaction.AuditNumber;

			report.Parameters.Add(reportParam);

			// The returned wrapper's preview and print commands then run this report. It is never
			// shown for parameter entry here.
			return new ReportParameterViewModel
			{
				CurrentReport = report
			};
		}

		private void GetTransactions()
		{
			// Transactions is cleared and refilled in place, so views bound to the collection keep
			// the same instance. No Transactions change notification is needed.
			if (CurrentCustomer == null) return;
            
            Transactions.Clear();
            if (_showAll)
            {
                Transactions.AddRange(CurrentClientHelper.ClientCustomers.GetCustomerPaymentsOutstanding(CurrentCustomer.CustomerID));
            }
            else
            {
                // Reading StartDate and EndDate through their getters makes the query use the
                // resolved defaults rather than the raw sentinel values.
                Transactions.AddRange(CurrentClientHelper.ClientCustomers.GetCustomerOutstandingByCustomerIDTransactionDate(CurrentCustomer.CustomerID, StartDate, EndDate));
            }
		}
	}
}
