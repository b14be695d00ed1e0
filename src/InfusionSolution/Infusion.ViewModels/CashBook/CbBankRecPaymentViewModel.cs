/*
 * Runs a screen for entering a bank payment: the user picks a bank account, chooses or types a
 * payee, enters a total and splits it across statement lines by GL account. The constructor wires
 * the commands and defers InitializeViewModel until the view has loaded. That method locks a bank
 * account and assigns it to SelectedBankAccount, whose setter reloads the payees and selects the
 * first one. Selecting a payee rebuilds StatementLinesSource from its saved receipts, and save and
 * post copy the lines back onto the payee through ConvertViewModelToDataModel. RefreshBalance
 * keeps BalanceToDistribute and TaxAmount in step with the lines, ValidatePayment gates save and
 * post, and OnDispose releases the account lock.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Collections.ObjectModel;
using System.Data;
using System.Linq;
using Cinch;
using Infusion.BFProxy;
using Infusion.CommonUtilities;
using Infusion.CommonUtilities.Exceptions;
using Infusion.DataObjects;
using Infusion.DataObjects.Financials;
using Infusion.DataObjects.Helpers;
using Infusion.ViewModels.Helpers;
using MEFedMVVM.ViewModelLocator;
using System.ComponentModel.Composition;
using System.Runtime.CompilerServices;
using System.Windows.Threading;
using Infusion.CommonUtilities.Helpers;
using System.Windows;

namespace Infusion.ViewModels
{
    [PartCreationPolicy(CreationPolicy.NonShared)]
    [ExportViewModel("CbBankRecPaymentViewModel", true)]
    public class CbBankRecPaymentViewModel : CbBankRecViewModelBase
    {
        /// <summary>
        /// While true, the SelectedBankAccount setter skips its lock call on the new account.
        /// Cleared in InitializeViewModel once the initial locked account has been found.
        /// </summary>
        private bool _isLoading = true;
        /// <summary>
        /// While true, the SelectedBankAccount setter ignores every assignment, so bindings that
        /// fire while the accounts are still loading cannot change the selection or take a lock.
        /// </summary>
        private bool _bankAccountsLoading = true;

        public CbBankRecPaymentViewModel()
        {
            base.DisplayName = "Enter a Payment";
            this.ConfirmationMessage = "Payment";
            AllowGetStatementLines = false;

            SaveStatementCommand = new SimpleCommand<object, object>(x => CanExecuteSaveStatementCommand, x => ExecuteSaveStatementCommand());
            PostStatementCommand = new SimpleCommand<object, object>(x => CanExecutePostStatementCommand, x => ExecutePostStatementCommand());
            DeletePayeeCommand = new SimpleCommand<object, object>(x => CanExecuteDeletePayeeCommand, x => ExecuteDeletePayeeCommand());
            DeleteLineCommand = new SimpleCommand<object, object>(x => CanExecuteDeleteLineCommand, x => ExecuteDeleteLineCommand());
            AllocatePercentageCommand = new SimpleCommand<object,object>(x=> CanExecuteAllocatePercentageCommand, x=> ExecuteAllocatePercentageCommand());

            this.FocusOnPayeeTextBox = true;

            // Queued at Loaded priority so the database load, the lock attempt and a possible
            // workspace close run after the view is loaded, not inside the constructor.
            Dispatcher.CurrentDispatcher.BeginInvoke(new Action(() => InitializeViewModel()), DispatcherPriority.Loaded, null);
        }

        #region SaveStatementCommand
       private bool CanExecuteSaveStatementCommand
        {
            get { return true; }
        }
             
        public SimpleCommand<object, object> SaveStatementCommand { get; private set; }        

        /// <summary>
        /// Validates with the save rules, which require a payee name. It stores the payee and its
        /// lines, and then either posts or resets. The payee is stored before any posting, so a
        /// post that fails validation still leaves the saved payee in place.
        /// </summary>
        private void ExecuteSaveStatementCommand()
        {
            try
            {
                if (this.ValidatePayment(false))
                {
                    var postAfterSave = false;
                    // The user is asked before any data is converted, so the answer only decides
                    // what happens after the save.
                    if (_messageBoxService.ShowYesNo("Would you also like to post this transaction?", CustomDialogIcons.Question) == CustomDialogResults.Yes) postAfterSave = true;

                    this.ConvertViewModelToDataModel();

                    // SelectedPayee now carries the amount, bank account and receipt lines written
                    // by ConvertViewModelToDataModel.
                    CurrentClientHelper.ClientFinancial.SavePaymentReceiptPayee(this.SelectedPayee);

                    // The post command runs ValidatePayment again with the posting rules and
                    // resets the view model itself after success. If that validation fails,
                    // nothing is reset and the saved payee stays selected.
                    if (postAfterSave)
                        this.PostStatementCommand.Execute(true);
                    else                    
                        this.ResetViewModel();

                }
            }
            catch (Exception e)
            {
                // Each command handler in this class catches failures the same way: it shows the
                // message to the user and logs the exception under the UserInterface category.
                ExceptionHelper.CheckExceptionType(e, typeof(GlobalException));
                _messageBoxService.ShowError(e.Message);
                CurrentClientHelper.ClientAudit.LogException(e, EventCategory.UserInterface);
            }
        }
        #endregion

        #region PostStatementCommand
        private bool CanExecutePostStatementCommand
        {
            get { return true; }
        }
      
        public SimpleCommand<object, object> PostStatementCommand { get; private set; }
      
        /// <summary>
        /// Validates with the posting rules, then shapes StatementLinesSource into what the base
        /// post command expects, posts, and resets the form.
        /// </summary>
        private void ExecutePostStatementCommand()
        {
            try
            {
                if (this.ValidatePayment(true))
                {
                    this.ConvertViewModelToDataModel();

                    // With more than one line that has a GL account, one parent bank transaction
                    // for TotalAmount is built and every line becomes its child. For example,
                    // lines of 60 and 40 on two accounts with a total of 100 give a single parent
                    // with Debit 100.
                    if (StatementLinesSource.Count(x => x.TransactionGLAccountID != 0) > 1)
                    {
                        var parentLine = CurrentClientHelper.ClientFinancial.CreateBankStatementTran(SelectedBankAccount);
                        parentLine.Debit = TotalAmount;
                        parentLine.GLBankAccountID = SelectedBankAccount.AccountID;
                        parentLine.Payee = !String.IsNullOrWhiteSpace(PayeeName) ? PayeeName : String.Empty;
                        parentLine.Source = "** Direct to Bank **";
                        parentLine.Reference = SelectedPayee.Reference;
                        parentLine.Notes = SelectedPayee.Notes;

                        // For a tax payment the parent uses the tax account. The tax group named
                        // Exempt, compared ignoring case, must exist exactly once, otherwise the
                        // lookup throws and the catch below reports it.
                        if (IsTaxPayment)
                        {
                            parentLine.TransactionGLAccount = TaxAccount;
                            parentLine.TaxGroupID = TaxGroups.SingleOrDefault(x => x.TaxGroup.Equals("Exempt", StringComparison.InvariantCultureIgnoreCase)).TaxGroupID;
                            parentLine.BankRecTransactionType = BankRecTransactionType.Cashbook;
                        }
                        else
                        {
                            // Otherwise the parent takes the account of the first line that has
                            // one. With no such line, the parent's account is left unset.
                            var firstTranAccount = StatementLinesSource.FirstOrDefault(x => x.TransactionGLAccountID != 0);
                            if(firstTranAccount!=null)
                                parentLine.TransactionGLAccount = firstTranAccount.TransactionGLAccount;
                        }

                        // ToList copies every line, including lines with no account, into the
                        // parent's children before the collection is cleared below.
                        parentLine.Children = StatementLinesSource.ToList();

                        // Default the child lines' Payee and References.
                        foreach (var child in parentLine.Children)
                        {
                            child.Source = "** Direct to Bank **";
                            child.Payee = !String.IsNullOrWhiteSpace(PayeeName) ? PayeeName : String.Empty;
                            child.Reference = SelectedPayee.Reference;
                            child.Notes = SelectedPayee.Notes;
                        };

                        // Clear the collection and just add the parent line.
                        StatementLinesSource.Clear();
                        // The collection is left holding only the parent, so the base post sees
                        // one bank line with the split carried in its children.
                        StatementLinesSource.Add(parentLine);

                    }
                    else
                    {
                        // Default the child lines' Payee and References.
                        foreach (var statmentLine in StatementLinesSource)
                        {
                            statmentLine.Source = "** Direct to Bank **";
                            statmentLine.Payee = !String.IsNullOrWhiteSpace(PayeeName) ? PayeeName : String.Empty;
                            statmentLine.Reference = SelectedPayee.Reference;
                            statmentLine.Notes = SelectedPayee.Notes;
                        };
                    }

                    // Calls the base class's post command, which this class's own
                    // PostStatementCommand property hides, so the lines prepared above are posted
                    // there.
                    base.PostStatementCommand.Execute(true);

                    this.ResetViewModel();
                }
            }
            catch (Exception e)
            {
                ExceptionHelper.CheckExceptionType(e, typeof(GlobalException));
                _messageBoxService.ShowError(e.Message);
                CurrentClientHelper.ClientAudit.LogException(e, EventCategory.UserInterface);
            }
        }

        #endregion

        #region DeletePayeeCommand
        private bool CanExecuteDeletePayeeCommand
        {
            get
            {
                // Only a stored payee can be deleted. The placeholder payee with ID 0 that
                // InsertEmptyPayee adds has nothing in the database.
                return PreviewSelectedPayee != null && PreviewSelectedPayee.PaymentReceiptPayeeID != 0;
            }
        }

        public SimpleCommand<object, object> DeletePayeeCommand
        {
            get;
            private set;
        }

        private void ExecuteDeletePayeeCommand()
        {
            try
            {
                // The database delete comes first, so if it throws, the payee stays in the list
                // and only the error is shown.
                CurrentClientHelper.ClientFinancial.DeletePaymentReceiptPayee(PreviewSelectedPayee.PaymentReceiptPayeeID);
                PaymentReceiptPayees.Remove(PreviewSelectedPayee);
                _messageBoxService.ShowInformation("Deleted");
            }
            catch (Exception e)
            {
                ExceptionHelper.CheckExceptionType(e, typeof(GlobalException));
                _messageBoxService.ShowError(e.Message);
                CurrentClientHelper.ClientAudit.LogException(e, EventCategory.UserInterface);
            }
        }
        #endregion

        #region DeleteLineCommand
        private bool CanExecuteDeleteLineCommand
        {
            get
            {
                // The line must have an account. In tax mode the first line is the tax line built
                // by SetTaxPayment and cannot be deleted.
                return SelectedStatementLine != null && SelectedStatementLine.TransactionGLAccountID != 0 &&
                    (!IsTaxPayment || StatementLinesSource[0] != SelectedStatementLine);
            }
        }

        public SimpleCommand<object, object> DeleteLineCommand
        {
            get;
            private set;
        }

        private void ExecuteDeleteLineCommand()
        {
            try
            {
                if (_messageBoxService.ShowYesNo("Are you sure you want to delete the selected line?", CustomDialogIcons.Question) == CustomDialogResults.Yes)
                {
                    // The count is taken before removal so the code can tell whether the grid has
                    // just become empty.
                    var linesCount = StatementLinesSource.Count;
                    StatementLinesSource.Remove(SelectedStatementLine);                    
                    this.CalculateStatementClosingBalanceAsync();
                    // Removing the only line leaves the grid empty, so a new line is added. This
                    // also gives Last() below an item to return.
                    if (linesCount == 1)
                    {
                        AddNewLineCommand.Execute(true);
                    }

                    var lastItem = StatementLinesSource.Last();

                    // Keeps a blank line at the end to type into. For example, lines of 50 and 0
                    // with the blank one deleted leave 50 last, so a new empty line is appended.
                    if (lastItem.Debit + lastItem.Credit > 0)
                        AddNewLineCommand.Execute(true);
                }
            }
            catch (Exception e)
            {
                ExceptionHelper.CheckExceptionType(e, typeof(GlobalException));
                _messageBoxService.ShowError(e.Message);
                CurrentClientHelper.ClientAudit.LogException(e, EventCategory.UserInterface);
            }
        }
        #endregion

        #region AllocatePercentageCommand
        private bool CanExecuteAllocatePercentageCommand
        {
            get { return SelectedStatementLine != null && SelectedStatementLine.TransactionGLAccountID != 0 && !IsTaxPayment; }
        }

        public SimpleCommand<object, object> AllocatePercentageCommand { get; private set; }

        private void ExecuteAllocatePercentageCommand()
        {
            try
            {
                // A percentage needs a total to apply to, so nothing else happens while
                // TotalAmount is zero.
                if (TotalAmount == 0)
                {
                    _messageBoxService.ShowInformation("Please enter a payment amount first.");
                    return;
                }

                var vm = new EnterDescriptionViewModel();

                vm.DisplayName = "Percent to Allocate";
                vm.Description.DataValue = "0.00";
                vm.IsNumeric = true;
                vm.AllowDecimals = true;

                // SimpleRule treats a true return as a failure, so the rule rejects values below 0
                // or above 100. Both 0 and 100 are accepted.
                vm.Description.AddRule(new SimpleRule("DataValue", "Please enter a valid percentage.",
                 (domainObject) =>
                 {
                     var x = (DataWrapper<string>)domainObject;
                     var isInvalid = false;
                     var value = Convert.ToDecimal(x.DataValue);
                     isInvalid = value < 0 || value > 100;
                     return isInvalid;
                 }));

                var result = _uiVisualizerService.ShowDialog("Common.GenericWindow", vm);

                if (result.HasValue && result.Value)
                {
                    // The percentage is rounded to two places before use. For example, 33.333
                    // becomes 33.33, and with a total of 250 the line's Debit becomes 83.325.
                    var allocate = Math.Round(Convert.ToDecimal(vm.Description.DataValue), 2);

                    // A zero percentage leaves the line unchanged.
                    if (allocate > 0)
                    {
                        // Replaces the line's Debit rather than adding to it. The arithmetic runs
                        // in decimal and the result is converted back to double for the line.
                        SelectedStatementLine.Debit = (double)((decimal)TotalAmount * (allocate / 100));
                        CalculateStatementClosingBalanceAsync();
                    }
                }
            }
            catch (Exception e)
            {
                ExceptionHelper.CheckExceptionType(e, typeof(GlobalException));
                _messageBoxService.ShowError(e.Message);
                CurrentClientHelper.ClientAudit.LogException(e, EventCategory.UserInterface);
            }
        }
        #endregion

        public void InitializeViewModel()
        {
            this.GetAllBankAccountsFromDatabase();
            // Searches for an account that can be locked for this screen type, keyed by the class
            // name. A null result means none could be locked, as the message below tells the user.
            var lockedAccount = BankAccounts.SearchSetBankAccountWithLock(null, CurrentClientHelper, CurrentUserSession, this.GetType().Name, true);
            // Both flags are cleared before the assignment below, so it passes through the
            // setter's lock call, payee reload and payee selection.
            _isLoading = false;
            _bankAccountsLoading = false;
            if (lockedAccount != null)
            {
                SelectedBankAccount = lockedAccount;
            }
            else
            {
                _messageBoxService.ShowInformation("All bank accounts are currently locked by another user(s)");
                // The workspace is closed when no account could be locked. The lookups below are
                // still loaded.
                CloseWorkSpaceCommand.Execute(true);
            }

            this.Branches = new ObservableCollection<DOLookupExternal>(CurrentClientHelper.ClientLookup.GetLookupExternalsCached(LookupExternal.DefaultDepartment, false));
            this.TaxGroupsAll = new ObservableCollection<DOFinTaxGroup>(CurrentClientHelper.ClientFinancial.GetTaxGroups(false));
            // Runs after the branch and tax group lookups are filled.
            UpdateLineNumberStatus();
        }

        #region Properties
        /// <summary>
        /// Set to true in the constructor. The setter raises no PropertyChanged.
        /// </summary>
        public bool FocusOnPayeeTextBox
        {
            get { return _focusOnPayeeTextBox; }
            set
            {
                if (_focusOnPayeeTextBox == value) return;

                _focusOnPayeeTextBox = value;
            }
        }
        private bool _focusOnPayeeTextBox;

        public DateTime PaymentDate
        {
            get { return _paymentDate; }
            set
            {
                if (_paymentDate == value) return;

                _paymentDate = value;
                NotifyPropertyChanged(_paymentDateEventArgs);
            }
        }
        private DateTime _paymentDate = DateTime.Now;
        public static readonly PropertyChangedEventArgs _paymentDateEventArgs = InfObservableHelper.CreateArgs<CbBankRecPaymentViewModel>(x => x.PaymentDate);

        /// <summary>
        /// Changing the total recomputes the balances, and in tax mode it also moves the tax line's
        /// Debit.
        /// </summary>
        public double TotalAmount
        {
            get { return _totalAmount; }
            set
            {
                if (_totalAmount == value) return;

                _totalAmount = value;
                NotifyPropertyChanged(_totalAmountEventArgs);

                var line = StatementLinesSource.FirstOrDefault();

                // The tax line follows the total only while at most one line has a nonzero Debit.
                // For example, in tax mode, entering 200 sets the tax line to 200, but not once a
                // second line also carries an amount.
                if (StatementLinesSource.Count(x => (x.Debit != 0)) <= 1)
                {
                    if (_isTaxPayment)
                    {
                        // Relies on TaxAccount, which SetTaxPayment sets when tax mode is switched
                        // on.
                        line = StatementLinesSource.FirstOrDefault(x => x.TransactionGLAccountID == this.TaxAccount.AccountID);
                        line.Debit = _totalAmount;
                    }
                }
                // Recomputed after every change so BalanceToDistribute reflects the new total.
                this.CalculateStatementClosingBalanceAsync();
            }
        }
        private double _totalAmount = 0;
        public static readonly PropertyChangedEventArgs _totalAmountEventArgs = InfObservableHelper.CreateArgs<CbBankRecPaymentViewModel>(x => x.TotalAmount);

        /// <summary>
        /// Fills a line that has an account with the undistributed balance. If nothing is
        /// distributed yet, meaning the balance equals the total, the line gets the whole balance
        /// even if it already has a Debit. Otherwise only an empty line gets the balance, and only
        /// when the balance is positive. For example, a total of 100 with 60 on one line leaves 40
        /// for the next empty line.
        /// </summary>
        public void UpdateTran(DOFinBankStatementTran tran)
        {
            if (tran.TransactionGLAccount != null)
            {
                if(TotalAmount == BalanceToDistribute)
                    tran.Debit = BalanceToDistribute;
                else if (BalanceToDistribute > 0 && tran.Debit == 0)
                    tran.Debit = BalanceToDistribute;
            }
        }

        public double TaxAmount
        {
            get { return _taxAmount; }
            set
            {
                if (_taxAmount == value) return;

                _taxAmount = value;
                NotifyPropertyChanged(_taxAmountEventArgs);
            }
        }
        private double _taxAmount = 0;
        public static readonly PropertyChangedEventArgs _taxAmountEventArgs = InfObservableHelper.CreateArgs<CbBankRecPaymentViewModel>(x => x.TaxAmount);

        /// <summary>
        /// The stored value is rounded to four places. This keeps a tiny floating-point residue,
        /// for example from 100 − (33.33 + 33.33 + 33.34), from showing as an undistributed amount
        /// in ValidatePayment. The equality check runs before the rounding.
        /// </summary>
        public double BalanceToDistribute
        {
            get { return _balanceToDistribute; }
            set
            {
                if (_balanceToDistribute == value) return;

                _balanceToDistribute = value;
                _balanceToDistribute = Math.Round(_balanceToDistribute, 4);
                NotifyPropertyChanged(_balanceToDistributeEventArgs);
            }
        }
        private double _balanceToDistribute = 0;
        public static readonly PropertyChangedEventArgs _balanceToDistributeEventArgs = InfObservableHelper.CreateArgs<CbBankRecPaymentViewModel>(x => x.BalanceToDistribute);

        /// <summary>
        /// Loaded lazily while the list is null or empty and an account is selected. It takes
        /// payees with no bank account (ID 0) or with the selected one. It returns null if no
        /// account has been selected and nothing was loaded. The SelectedBankAccount setter
        /// replaces the list using an exact account match only.
        /// </summary>
        public ObservableCollection<DOFinPaymentReceiptPayee> PaymentReceiptPayees
        {
            get
            {
                if (SelectedBankAccount != null)
                {
                    if (_payees == null || _payees.Count == 0)
                        _payees = new ObservableCollection<DOFinPaymentReceiptPayee>(
                           CurrentClientHelper.ClientFinancial.GetPaymentReceiptPayees(true, false)
                                .Where(x => (x.GLBankAccountID == 0) || x.GLBankAccountID == this.SelectedBankAccount.AccountID));
                }
                return _payees;
            }
            set
            {
                if (_payees == value) return;

                _payees = value;
                NotifyPropertyChanged(_payeesEventArgs);
            }
        }
        private ObservableCollection<DOFinPaymentReceiptPayee> _payees;
        public static readonly PropertyChangedEventArgs _payeesEventArgs = InfObservableHelper.CreateArgs<CbBankRecPaymentViewModel>(x => x.PaymentReceiptPayees);

        /// <summary>
        /// Setting a payee reloads the form from that payee's stored amount and lines.
        /// </summary>
        public DOFinPaymentReceiptPayee SelectedPayee
        {
            get { return _selectedPayee; }
            set
            {
                if (_selectedPayee == value) return;

                _selectedPayee = value;
                NotifyPropertyChanged(_selectedPayeeEventArgs);
                
                //Delaying updating the control value so the view has time to refresh first as well as the ui.
                Dispatcher.CurrentDispatcher.BeginInvoke(new Action(() =>
                {
                    using (new WaitCursor())
                    {
                        // Checked again when the queued work runs, because the selection may have
                        // changed since it was queued.
                        if (this.SelectedPayee != null)
                        {
                            ConvertDataModelToViewModel();

                            // A stored payee gets an extra blank line after its loaded lines. The
                            // placeholder payee is left with the single line
                            // ConvertDataModelToViewModel adds when there are none.
                            if (this.SelectedPayee.PaymentReceiptPayeeID != 0)
                                AddNewLineCommand.Execute(true);
                        }
                    }
                }), DispatcherPriority.ContextIdle, null);
            }
        }
        private DOFinPaymentReceiptPayee _selectedPayee;
        public static readonly PropertyChangedEventArgs _selectedPayeeEventArgs = InfObservableHelper.CreateArgs<CbBankRecPaymentViewModel>(x => x.SelectedPayee);

        /// <summary>
        /// Switching accounts needs a lock on the new account. On success the payees are reloaded
        /// and the first one is selected. On failure the control is pushed back to the old account.
        /// </summary>
        public DOFinAccountGL SelectedBankAccount
        {
            get { return _selectedBankAccount; }
            set
            {
                if (_bankAccountsLoading)
                    return;

                if (_selectedBankAccount == value) return;

                var allowAccountChange = true;

                // Outside the initial load, the lock is taken on the new account, with the current
                // account passed along. A null result refuses the change.
                if (!_isLoading && value.SetBankAccountWithLock(_selectedBankAccount, CurrentClientHelper, CurrentUserSession, this.GetType().Name, false) == null)
                    allowAccountChange = false;
                

                if (value != null)
                {
                    if (allowAccountChange)
                    {
                        _selectedBankAccount = value;

                        // Assigned through the property so the view is notified of the new list.
                        PaymentReceiptPayees = new ObservableCollection<DOFinPaymentReceiptPayee>(
                            CurrentClientHelper.ClientFinancial.GetPaymentReceiptPayees(true, false).Where(x => x.GLBankAccountID == this.SelectedBankAccount.AccountID));
                        // Ensures a placeholder payee at index 0 before it is selected. Through
                        // SelectedPayee this queues the reload of the statement lines.
                        InsertEmptyPayee();
                        this.SelectedPayee = _payees[0];
                        this.CurrentBankAccount = _selectedBankAccount;
                        NotifyPropertyChanged(_selectedBankAccountEventArgs);
                    }
                    else
                    {
                        // On refusal, two dispatcher posts are queued. DataBind priority runs
                        // before ContextIdle, so the bound control first gets the rejected value
                        // and then a change back to the old account. The field ends on the account
                        // that is still locked.
                        var oldAccount = _selectedBankAccount;

                        Dispatcher.CurrentDispatcher.BeginInvoke(new Action(() =>
                        {
                            _selectedBankAccount = value;

                            NotifyPropertyChanged(_selectedBankAccountEventArgs);

                        }), DispatcherPriority.DataBind, null);



                        Dispatcher.CurrentDispatcher.BeginInvoke(new Action(() =>
                        {
                            _selectedBankAccount = oldAccount;

                            NotifyPropertyChanged(_selectedBankAccountEventArgs);

                        }), DispatcherPriority.ContextIdle, null);
                    }
                }                
            }
        }
        private DOFinAccountGL _selectedBankAccount;
        public static readonly PropertyChangedEventArgs _selectedBankAccountEventArgs = InfObservableHelper.CreateArgs<CbBankRecPaymentViewModel>(x => x.SelectedBankAccount);

        /// <summary>
        /// A typed name matching a payee, compared ignoring case, selects that payee, and the last
        /// match wins when several share the name. Otherwise the placeholder payee with ID 0 takes
        /// the typed name. It is assigned to the field directly, so no line reload is queued and
        /// the current lines stay.
        /// </summary>
        public string PayeeName
        {
            get { return _payeeName; }
            set
            {
                if (_payeeName == value) return;

                _payeeName = value;
                if (!String.IsNullOrWhiteSpace(_payeeName))
                {
                    var p = PaymentReceiptPayees.LastOrDefault(x => x.PayeeName.Equals(_payeeName, StringComparison.InvariantCultureIgnoreCase));
                    if (p != null)
                        this.SelectedPayee = p;
                    else
                    {
                        _selectedPayee = _payees.FirstOrDefault(x => x.PaymentReceiptPayeeID == 0);
                        _selectedPayee.PayeeName = _payeeName;
                    }
                }
                else
                {
                    // An empty or blank name also falls back to the placeholder payee, clearing
                    // its name. ResetViewModel depends on this.
                    _selectedPayee = _payees.FirstOrDefault(x => x.PaymentReceiptPayeeID == 0);
                    _selectedPayee.PayeeName = _payeeName;
                }
                NotifyPropertyChanged(_payeeNameEventArgs);
            }
        }
        private string _payeeName;
        public static readonly PropertyChangedEventArgs _payeeNameEventArgs = InfObservableHelper.CreateArgs<CbBankRecPaymentViewModel>(x => x.PayeeName);

        /// <summary>
        /// Kept apart from SelectedPayee. This is the payee DeletePayeeCommand acts on, so choosing
        /// one to delete does not reload the statement lines.
        /// </summary>
        public DOFinPaymentReceiptPayee PreviewSelectedPayee
        {
            get { return _previewSelectedPayee; }
            set
            {
                if (_previewSelectedPayee == value) return;

                _previewSelectedPayee = value;
                NotifyPropertyChanged(_previewSelectedPayeeEventArgs);
            }
        }
        private DOFinPaymentReceiptPayee _previewSelectedPayee;
        public static readonly PropertyChangedEventArgs _previewSelectedPayeeEventArgs = InfObservableHelper.CreateArgs<CbBankRecPaymentViewModel>(x => x.PreviewSelectedPayee);

        /// <summary>
        /// Loaded from the database on first read and then kept. Both SetTaxPayment and
        /// BankStatementTranPaymentReceiptAdapter look up accounts here by ID.
        /// </summary>
        public List<DOFinAccountGL> Accounts
        {
            get
            {
                if (_accounts == null)
                {
                    _accounts = this.CurrentClientHelper.ClientFinancial.GetGLAccounts();
                }
                return _accounts;
            }
            set
            {
                if (_accounts == value) return;

                _accounts = value;
                NotifyPropertyChanged(_accountsEventArgs);
            }
        }
        private List<DOFinAccountGL> _accounts;
        public static readonly PropertyChangedEventArgs _accountsEventArgs = InfObservableHelper.CreateArgs<CbBankRecPaymentViewModel>(x => x.Accounts);

        /// <summary>
        /// SetTaxPayment runs before the notification and can set this property back to false,
        /// raising its own notification first. Switching tax mode off does not clear the lines.
        /// </summary>
        public bool IsTaxPayment
        {
            get { return _isTaxPayment; }
            set
            {
                if (_isTaxPayment == value) return;

                _isTaxPayment = value;
                SetTaxPayment();
                NotifyPropertyChanged(_isTaxPaymentEventArgs);
            }
        }
        private bool _isTaxPayment;
        public static readonly PropertyChangedEventArgs _isTaxPaymentEventArgs = InfObservableHelper.CreateArgs<CbBankRecPaymentViewModel>(x => x.IsTaxPayment);

        public DOFinAccountGL TaxAccount
        {
            get { return _taxAccount; }
            set
            {
                if (_taxAccount == value) return;
                _taxAccount = value;
                NotifyPropertyChanged(_taxAccountEventArgs);
            }
        }
        private DOFinAccountGL _taxAccount;
        public static readonly PropertyChangedEventArgs _taxAccountEventArgs = InfObservableHelper.CreateArgs<CbBankRecPaymentViewModel>(x => x.TaxAccount);
        #endregion

        #region Overrides
        public override bool CanClose()
        {
            return true;
        }

        /// <summary>
        /// Releases the lock under the key "Financial.BankRecAccountLock" plus the class name, the
        /// same name passed to the lock calls. A failure here is logged but not shown.
        /// </summary>
        protected override void OnDispose()
        {
            base.OnDispose();

            try
            {
                if (this._selectedBankAccount != null)
                {
                    this.CurrentClientHelper.ClientAudit.ReleaseLockByType2("Financial.BankRecAccountLock" + this.GetType().Name,
                        this._selectedBankAccount.AccountID, this.CurrentUserSession.User.UserID);
                }

            }
            catch (Exception e)
            {
                ExceptionHelper.CheckExceptionType(e, typeof(GlobalException));
                CurrentClientHelper.ClientAudit.LogException(e, EventCategory.UserInterface);
            }
        }
        #endregion

        #region Private Methods
        /// <summary>
        /// When the tax payment control link is set (nonzero), the lines are rebuilt as a tax line
        /// for TotalAmount, with the Exempt tax group and the Tax type, followed by a blank line.
        /// That first position is what CanExecuteDeleteLineCommand protects.
        /// </summary>
        private void SetTaxPayment()
        {
            if (_isTaxPayment)
            {
                var glAccountID = this.CurrentApplicationSettingContext.Financials_CtlLnkTaxPayment;
                if (glAccountID != 0)
                {
                    this.TaxAccount = this.Accounts.SingleOrDefault(x => x.AccountID == glAccountID);
                    this.StatementLinesSource.Clear();
                    AddNewLineCommand.Execute(true);
                    // AddNewLineCommand appends, so the last line is the one just created.
                    var line = StatementLinesSource.LastOrDefault();
                    line.TransactionGLAccountID = glAccountID;
                    line.TransactionGLAccount = this.TaxAccount;
                    line.Debit = TotalAmount;
                    line.TaxGroupID = TaxGroups.SingleOrDefault(x => x.TaxGroup.Equals("Exempt", StringComparison.InvariantCultureIgnoreCase)).TaxGroupID;
                    line.BankRecTransactionType = BankRecTransactionType.Tax;
                    AddNewLineCommand.Execute(true);
                }
                else
                {
                    // Setting the property back re-enters its setter. Because the value is now
                    // false, SetTaxPayment does nothing on that pass.
                    IsTaxPayment = false;
                    _messageBoxService.ShowInformation("The Tax Payment Control Link has not been set up.");
                }
            }
        }

        /// <summary>
        /// Returns false at the first failed check after showing its message. When posting, each
        /// line is first checked for control accounts and bank accounts. A control account (except
        /// on a tax line) needs the posting role or super-user status plus a confirmation. A bank
        /// account needs super-user status plus a confirmation.
        /// </summary>
        private bool ValidatePayment(bool isPosting)
        {
            if (isPosting)
                foreach (var tran in StatementLinesSource)
                {
                    if (tran.TransactionGLAccount != null)
                    {
                        if (this.CurrentClientHelper.ClientCommon.IsControlAccount(tran.TransactionGLAccount.AccountID) && tran.BankRecTransactionType != BankRecTransactionType.Tax)
                        {
                            if (!this.CurrentUserSession.HasRoleFinancials_Actions_CanPostToControlAccounts && !this.CurrentUserSession.User.IsSuperUser)
                            {
                                _messageBoxService.ShowInformation(String.Format("Transactions using a Control Account cannot be posted.\nAccount {0} is a Control Account.", tran.TransactionGLAccount.AccountCode));
                                return false;
                            }
                            else
                            {
                                if (_messageBoxService.ShowYesNo(String.Format("A transaction is using Control Account {0}.\nAre you sure you want to post this?", tran.TransactionGLAccount.AccountCode), CustomDialogIcons.Warning) != CustomDialogResults.Yes)
                                    return false;
                                continue;
                            }
                        }
                        else if (tran.TransactionGLAccount.BankAccount != null)
                        {
                            if (!this.CurrentUserSession.User.IsSuperUser)
                            {
                                _messageBoxService.ShowInformation(String.Format("Transactions using a Bank Account cannot be posted.\nAccount {0} is a Bank Account.", tran.TransactionGLAccount.AccountCode));
                                return false;
                            }
                            else
                            {
                                if (_messageBoxService.ShowYesNo(String.Format("A transaction is using Bank Account {0}.\nAre you sure you want to post this?", tran.TransactionGLAccount.AccountCode), CustomDialogIcons.Warning) != CustomDialogResults.Yes)
                                    return false;
                                break;
                            }
                        }
                    }
                }

            var isNoIssues = true;
            // The balances are recomputed first so the checks below use the current lines.
            this.RefreshBalance();
            if (TotalAmount == 0)
            {
                isNoIssues = false;
                _messageBoxService.ShowInformation("Please check payment amount and payment lines.");
                return isNoIssues = false;
            }

            if (TotalAmount < 0)
            {
                isNoIssues = false;
                _messageBoxService.ShowInformation("Payment amount must be greater than 0.");
                return isNoIssues = false;
            }

            if (BalanceToDistribute != 0)
            {
                _messageBoxService.ShowInformation("There is still an amount requiring distribution.");
                return isNoIssues = false;
            }

            // Only saving requires a payee name. A post can go ahead without one, and the line's
            // payee then becomes an empty string.
            if (!isPosting && String.IsNullOrWhiteSpace(PayeeName))
            {
                _messageBoxService.ShowInformation("A Payee Name must be entered to save the payment.");
                return isNoIssues = false;
            }

            // Lines with both amounts zero pass, so the trailing blank line does not block save or
            // post.
            if (this.StatementLinesSource.Any(x => x.TransactionGLAccount == null && !((x.Debit + x.Credit) == 0)))
            {
                _messageBoxService.ShowInformation("Transaction lines with an amount must have a valid GL Account specified.");
                return isNoIssues = false;
            }

            // A line whose account has no AccountCode is not treated as having an account here.
            if (this.StatementLinesSource.Any(x => x.TransactionGLAccount != null && x.TransactionGLAccount.AccountCode != null && (x.Debit + x.Credit) == 0))
            {
                _messageBoxService.ShowInformation("Transaction lines with an Account must have an amount specified.");
                return isNoIssues = false;
            }

            return isNoIssues;
        }

        /// <summary>
        /// BalanceToDistribute is TotalAmount minus the sum of Debit over every line, and Credit is
        /// not counted. For example, a total of 100 with Debits of 60 and 25 gives 15. TaxAmount is
        /// the sum of each line's tax component, each rounded to two places.
        /// </summary>
        public void RefreshBalance()
        {
            double total = 0;
            double debit_total = 0;
            decimal taxTotal = 0;
            bool isCredit = false;

            foreach (var line in StatementLinesSource)
            {
                total += line.Debit;
                 
                if (line.Debit < 0)
                {
                    var x = line.Debit;
                    line.Debit = line.Debit * -1;
                    taxTotal -= Math.Round(GetTheTaxComponent(line), 2);
                    line.Debit = x;
                }

                taxTotal += Math.Round(GetTheTaxComponent(line), 2);

                isCredit = (line.Credit > line.Debit) ? true : false;

                debit_total += isCredit ? line.Credit : line.Debit;
            }

            // Assigned through the property so the four-place rounding and the notification apply.
            this.BalanceToDistribute = TotalAmount - total;
            this.TaxAmount = (double)taxTotal;

        }

        /// <summary>
        /// Writes the form onto SelectedPayee: the amount, the bank account and the lines converted
        /// to receipts. The lines themselves are also stamped with the bank account and the payment
        /// date.
        /// </summary>
        private void ConvertViewModelToDataModel()
        {
            SelectedPayee.Amount = (decimal)TotalAmount;
            SelectedPayee.GLBankAccountID = this.SelectedBankAccount.AccountID;

            SelectedPayee.PaymentsReceipts = PaymentReceiptBankStatementTranAdapter();
        }

        /// <summary>
        /// Reads SelectedPayee back into the form. The TotalAmount setter already recomputes on the
        /// old lines, so the balance is computed again at the end once the lines are rebuilt.
        /// </summary>
        private void ConvertDataModelToViewModel()
        {
            TotalAmount = (double)SelectedPayee.Amount;
            
            StatementLinesSource.Clear();
            
            BankStatementTranPaymentReceiptAdapter();
            
            // A payee with no stored receipts still gets one line to type into.
            if (StatementLinesSource.Count == 0)            
                AddNewLineCommand.Execute(true);                            

            this.CalculateStatementClosingBalanceAsync();
        }

        /// <summary>
        /// Each line becomes one receipt. Notes and Reference come from the payee, not the line,
        /// and double amounts are cast to decimal.
        /// </summary>
        private List<DOFinPaymentReceipt> PaymentReceiptBankStatementTranAdapter()
        {
            var statementLines = new List<DOFinPaymentReceipt>();

            foreach (var tran in StatementLinesSource)
            {
                tran.GLBankAccountID = this.SelectedBankAccount.AccountID;
                tran.GLBankAccount = this.SelectedBankAccount;
                var line = new DOFinPaymentReceipt
                {
                    BranchID = tran.BranchID,
                    Code = tran.Code,
                    Credit = (decimal)tran.Credit,
                    Debit = (decimal)tran.Debit,
                    Description = tran.Description,
                    ExchangeRate = (decimal)tran.ExchangeRate,
                    GLBankAccountID = SelectedBankAccount.AccountID,
                    Notes = SelectedPayee.Notes,
                    Particulars = tran.Particulars,
                    Quantity = (decimal)tran.Quantity,
                    Reference = SelectedPayee.Reference,
                    TaxGroupID = tran.TaxGroupID,
                    TaxRegionID = tran.TaxRegionID,
                    TransactionDate = this.PaymentDate,
                    TransactionGLAccountID = tran.TransactionGLAccountID,
                    UnitPrice = (decimal)tran.UnitPrice
                };

                // The line is dated with PaymentDate too, so what is posted matches what is saved.
                tran.TransactionDate = this.PaymentDate;
                statementLines.Add(line);
            }

            return statementLines;
        }

        private void BankStatementTranPaymentReceiptAdapter()
        {
            // PaymentDate is set from each receipt in turn, so the form ends up showing the last
            // receipt's date.
            foreach (var pr in this.SelectedPayee.PaymentsReceipts)
            {
                this.PaymentDate = pr.TransactionDate;
                AddNewLineCommand.Execute(true);
                var line = StatementLinesSource.LastOrDefault();
                line.BranchID = pr.BranchID;
                line.Code = pr.Code;
                line.Credit = (double)pr.Credit;
                line.Debit = (double)pr.Debit;
                line.Description = pr.Description;
                line.ExchangeRate = (double)pr.ExchangeRate;
                line.GLBankAccountID = pr.GLBankAccountID;
                line.Notes = SelectedPayee.Notes;
                line.Particulars = pr.Particulars;
                line.Quantity = (double)pr.Quantity;
                line.Reference = SelectedPayee.Reference;
                line.TaxGroupID = pr.TaxGroupID;
                line.TaxRegionID = pr.TaxRegionID;
                line.TransactionDate = pr.TransactionDate;
                line.TransactionGLAccountID = pr.TransactionGLAccountID;
                // Resolves the account object by ID from Accounts. The line's account stays null
                // if the ID is not found.
                line.TransactionGLAccount = this.Accounts.SingleOrDefault(x => x.AccountID == line.TransactionGLAccountID);
                line.UnitPrice = (double)pr.UnitPrice;
            }
        }

        /// <summary>
        /// Adds a placeholder payee with ID 0 at the front, created for the selected account. This
        /// only happens when an account is selected, the list is loaded and no placeholder exists
        /// yet. PayeeName relies on a placeholder being present.
        /// </summary>
        private void InsertEmptyPayee()
        {
            if (_selectedBankAccount != null)
            {
                if (_payees != null)
                {
                    if (!_payees.Any(x => x.PaymentReceiptPayeeID == 0))
                    {
                        _payees.Insert(0, this.CurrentClientHelper.ClientFinancial.CreatePaymentReceiptPayee(true, this.SelectedBankAccount.AccountID));
                    }
                }
            }
        }

        /// <summary>
        /// Clears the form after a save or post. The payee list is set to null so the
        /// PaymentReceiptPayees getter reloads it on the next read. The first payee is selected,
        /// the name is cleared and tax mode is switched off.
        /// </summary>
        private void ResetViewModel()
        {
            PaymentReceiptPayees = null;
            InsertEmptyPayee();
            this.SelectedPayee = this.PaymentReceiptPayees[0];
            this.PayeeName = String.Empty;
            this.IsTaxPayment = false;
        }

        /// <summary>
        /// Passes the selected account's opening reconciliation balance to the base overload, then
        /// recomputes the local balances. Both SelectedBankAccount and its BankAccount must be
        /// non-null.
        /// </summary>
        public void CalculateStatementClosingBalanceAsync()
        {
            CalculateStatementClosingBalanceAsync(this.SelectedBankAccount.BankAccount.OpeningBankRecBal);
            RefreshBalance();
        }
        #endregion

        #region MessageSinks
        /// <summary>
        /// Recomputes the balances when the mediator delivers this message. The bool argument is
        /// not used.
        /// </summary>
        [MediatorMessageSink("Cashbook.RefreshBankRecPaymentBalance")]
        private void RefreshBankRecPaymentBalanceMessageSink(bool dummy)
        {
            this.RefreshBalance();
        }
        #endregion
    }
}
