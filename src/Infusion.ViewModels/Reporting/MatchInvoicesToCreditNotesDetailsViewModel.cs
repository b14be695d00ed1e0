namespace Infusion.ViewModels
{
    using System;
    using System.ComponentModel;
    using Cinch;
    using Infusion.CommonUtilities;
    using Infusion.CommonUtilities.Exceptions;
    using Infusion.CommonUtilities.Helpers;
    using Infusion.DataObjects.Customers;
    using Infusion.DataObjects.Helpers;
    using Infusion.DataObjects.Reporting;

    /// <summary>
    /// Match Customer Invoices To Credit Notes View Model
    /// </summary>
    public class MatchInvoicesToCreditNotesDetailsViewModel : InfViewModelBase
    {
        #region Private Variables

        /// <summary>
        /// The total amount for credit notes and invoices tagged under match
        /// </summary>
        private decimal _taggedTotal;

        /// <summary>
        /// TaggedTotal: The total amount for credit notes and invoices tagged under match
        /// </summary>
        public static readonly PropertyChangedEventArgs _taggedTotalEventArgs = ObservableHelper.CreateArgs<MatchInvoicesToCreditNotesDetailsViewModel>(x => x.TaggedTotal);

        /// <summary>
        /// The current customer to determine credit notes and invoices to match
        /// </summary>
        private DOCustomer _currentCustomer;

        /// <summary>
        /// CurrentCustomer: The current customer to determine credit notes and invoices to match
        /// </summary>
        public static readonly PropertyChangedEventArgs _currentCustomerEventArgs = InfObservableHelper.CreateArgs<MatchInvoicesToCreditNotesDetailsViewModel>(x => x.CurrentCustomer);

        /// <summary>
        /// The credit notes and invoices returned for matching
        /// </summary>
        private Cinch.AddRangeObservableCollection<DOCustomerOpen> _transactions = new AddRangeObservableCollection<DOCustomerOpen>();

        /// <summary>
        /// Transactions: The credit notes and invoices returned for matching
        /// </summary>
        public static readonly PropertyChangedEventArgs _transactionsEventArgs = InfObservableHelper.CreateArgs<MatchInvoicesToCreditNotesDetailsViewModel>(x => x.Transactions);

        /// <summary>
        /// The selected customer open (invoice or credit note) to view details
        /// </summary>
        private DOCustomerOpen _selectedTransaction;

        /// <summary>
        /// SelectedTransaction: The selected customer open (invoice or credit note) to view details
        /// </summary>
        public static readonly PropertyChangedEventArgs _selectedTransactionEventArgs = InfObservableHelper.CreateArgs<MatchInvoicesToCreditNotesDetailsViewModel>(x => x.SelectedTransaction);

        /// <summary>
        /// TransactionHistoryVM: Selected transaction view data
        /// </summary>
        private TransactionHistoryViewModel _transactionHistoryVM;

        /// <summary>
        /// TransactionHistoryVM: Selected transaction view data
        /// </summary>
        public static readonly PropertyChangedEventArgs _transactionHistoryVMEventArgs = ObservableHelper.CreateArgs<MatchInvoicesToCreditNotesDetailsViewModel>(x => x.TransactionHistoryVM);

        #endregion Private Variables

        #region Public Methods

        /// <summary>
        /// Initializes a new instance of the <see cref="MatchInvoicesToCreditNotesDetailsViewModel"/> class.
        /// </summary>
        public MatchInvoicesToCreditNotesDetailsViewModel()
        {
            this.DisplayName = "Match Customer Invoices/Credits";
            
            this.ViewDetailsCommand = new SimpleCommand<object, object>(
                        x => this.CanExecuteViewDetailsCommand,
                        x => this.ExecuteViewDetailsCommand());
        }
        #endregion

        #region Commands

        /// <summary>
        /// The View Details Command
        /// </summary>
        /// <returns>Returns whether the command can execute</returns>
        private bool CanExecuteViewDetailsCommand
        {
            // An AuditNumber of 0 is treated as having nothing to show, so the command stays
            // disabled for it as well as for no selection.
            get { return this.SelectedTransaction != null && this.SelectedTransaction.AuditNumber != 0; }
        }

        /// <summary>
        /// An event that is called when the View Details command is used
        /// </summary>
        public SimpleCommand<object, object> ViewDetailsCommand { get; private set; }

        /// <summary>
        /// Executes the View Details command
        /// </summary>
        private void ExecuteViewDetailsCommand()
        {
            try
            {
                var showTransactionHistory = false;
                // Only invoices offer the original document. Every other transaction type goes
                // straight to the transaction history.
                if (this.SelectedTransaction.TransactionType == Infusion.CommonUtilities.CustomTransaction.Invoice)
                {
                    var userResponse = InfViewModelBase._messageBoxService.ShowYesNo("Do you want to see the original document?", CustomDialogIcons.Question);
                    if (userResponse == CustomDialogResults.Yes)
                    {
                        // The tax invoice report is found by its fixed file name, and its type is
                        // set explicitly before previewing.
                        DataObjects.Reporting.DOReport report = CurrentClientHelper.ClientCommon.GetReportByFileNameCached("Customer.TaxInvoice");
                        report.ReportType = Infusion.CommonUtilities.ReportType.CustomerTaxInvoice;
                        DataObjects.Reporting.DOReportParameter param = CurrentClientHelper.ClientCommon.CreateReportParameter();
                        param.ReportID = report.ReportID;
                        param.ParameterType = Infusion.CommonUtilities.ReportParameterType.From;
                        param.DataType = Infusion.CommonUtilities.ReportDataType.Integer;
                        param.Code = "AuditNumber";
                        // The invoice is identified to the report only by its audit number.
                        param.Value = this.SelectedTransaction.AuditNumber;
                        report.Parameters.Add(param);
                        var reportVM = new ReportParameterViewModel { CurrentReport = report };
                        reportVM.PreviewReportCommand.Execute(true);
                        // The flag is set only after the preview runs. Answering No falls through
                        // to the history report, and a failed preview goes to the catch without
                        // showing history.
                        showTransactionHistory = true;
                    }
                }

                if (!showTransactionHistory)
                {
                    // AuditNum must be set before running the report. The getter creates the
                    // history view model on first use.
                    this.TransactionHistoryVM.AuditNum = this.SelectedTransaction.AuditNumber;
                    this.TransactionHistoryVM.RunReportCommand.Execute(true);
                }
            }
            catch (Exception ex)
            {
                ExceptionHelper.CheckExceptionType(ex, typeof(GlobalException));

                InfViewModelBase._messageBoxService.ShowError(ex.Message);

                CurrentClientHelper.ClientAudit.LogException(ex, EventCategory.Client);
            }
        }

        #endregion Commands

        #region Methods

        /// <summary>
        /// Gets or sets TaggedTotal
        /// </summary>
        public virtual decimal TaggedTotal
        {
            get { return this._taggedTotal; }
            set
            {
                if (this._taggedTotal == value)
                {
                    return;
                }

                this._taggedTotal = value;
                this.NotifyPropertyChanged(_taggedTotalEventArgs);
            }
        }

        /// <summary>
        /// Gets or sets the current customer
        /// </summary>
        public DOCustomer CurrentCustomer
        {
            get
            {
                return this._currentCustomer;
            }
            set
            {
                if (this._currentCustomer == value)
                {
                    return;
                }

                this._currentCustomer = value;
                // Transactions are reloaded before CurrentCustomer is announced, so listeners see
                // the new customer's list. Setting null leaves the list empty.
                this.GetTransactions();
                this.NotifyPropertyChanged(_currentCustomerEventArgs);
            }
        }

        /// <summary>
        /// Gets or sets the transactions
        /// </summary>
        public Cinch.AddRangeObservableCollection<DOCustomerOpen> Transactions
        {
            get
            {
                return this._transactions;
            }
            set
            {
                if (this._transactions == value)
                {
                    return;
                }

                this._transactions = value;
                this.NotifyPropertyChanged(_transactionsEventArgs);
            }
        }

        /// <summary>
        /// Gets or sets SelectedTransaction
        /// </summary>
        public DOCustomerOpen SelectedTransaction
        {
            get { return this._selectedTransaction; }
            set
            {
                if (this._selectedTransaction == value)
                {
                    return;
                }

                this._selectedTransaction = value;
                this.NotifyPropertyChanged(_selectedTransactionEventArgs);
            }
        }

        /// <summary>
        /// Gets or sets TransactionHistoryVM
        /// </summary>
        public TransactionHistoryViewModel TransactionHistoryVM
        {
            get
            {
                // Lazily created, so the getter never returns null. Assigning null makes the next
                // read build a fresh instance without a notification.
                if (this._transactionHistoryVM == null)
                {
                    this._transactionHistoryVM = new TransactionHistoryViewModel();
                }

                return this._transactionHistoryVM;
            }
            set
            {
                if (this._transactionHistoryVM == value)
                {
                    return;
                }

                this._transactionHistoryVM = value;
                this.NotifyPropertyChanged(_transactionHistoryVMEventArgs);
            }
        }

        /// <summary>
        /// Gets Customer Open invoices and credit notes for matching
        /// </summary>
        private void GetTransactions()
        {
            // The list is cleared in place rather than replaced, so bindings keep the same
            // collection instance and no Transactions notification is raised. Clearing comes
            // before the null check so that a null customer empties the list.
            this.Transactions.Clear();
            if (this.CurrentCustomer == null)
            {
                return;
            }

            var customerOpens = CurrentClientHelper.ClientCustomers.GetCustomerPaymentsOutstanding(this.CurrentCustomer.CustomerID);

            // Already matched items are excluded too, so a fresh list has nothing tagged and
            // TaggedTotal stays 0 until items are tagged and this total is recalculated.
            foreach (var customerOpen in customerOpens)
            {
                // is open remove cos this contra is a special series of transactions
                if (customerOpen.TransactionType != Infusion.CommonUtilities.CustomTransaction.ContraCreditInvoice && !customerOpen.Matched)
                {
                    this.Transactions.Add(customerOpen);
                }
            }
        }

        /// <summary>
        /// Sets tagged total amount for the selected transactions
        /// </summary>
        public void SetTaggedTotalForSelectedTransactions()
        {
            var total = 0m;
            foreach (var transaction in this._transactions)
            {
                if (transaction.Matched)
                {
                    // Each tagged item adds its unpaid credit. For example, Credit 100.00 with
                    // PaidAmount 40.00 adds 60.00.
                    total += (transaction.Credit - transaction.PaidAmount);
                }
            }

            // Assigned once after the loop so only one change notification fires. An unchanged
            // total raises none.
            this.TaggedTotal = total;
        }

        #endregion Methods
    }
}
