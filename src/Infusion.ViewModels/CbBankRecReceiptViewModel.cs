/*
 * Drives a screen for entering a receipt against a locked bank account. It loads bank accounts and
 * payee records, lets the user split the receipt amount over statement lines held in the base
 * class's StatementLinesSource, and saves or posts the result. Work starts in InitializeViewModel,
 * which the constructor queues at Loaded priority; it locks an account and assigns
 * SelectedBankAccount, which loads that account's payees, inserts an unsaved placeholder payee and
 * selects it. Selecting a payee queues ConvertDataModelToViewModel to rebuild the lines from that
 * payee's stored receipts, and ConvertViewModelToDataModel copies them back before saving or
 * posting. RefreshBalance keeps BalanceToDistribute and TaxAmount in step with the lines,
 * ValidateReceipt checks them before either command acts, and OnDispose releases the account lock.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.ComponentModel.Composition;
using System.Linq;
using System.Windows.Documents;
using System.Windows.Threading;
using Cinch;
using Infusion.BFClient;
using Infusion.BFProxy;
using Infusion.BusinessUtilities;
using Infusion.CommonUtilities;
using Infusion.CommonUtilities.Exceptions;
using Infusion.CommonUtilities.Helpers;
using Infusion.DataObjects;
using Infusion.DataObjects.Financials;
using Infusion.DataObjects.Helpers;
using Infusion.ViewModels.Helpers;
using MEFedMVVM.ViewModelLocator;

namespace Infusion.ViewModels
{
    /// <summary>
    /// Exported to the MEFedMVVM locator under this key; NonShared means each request gets a new
    /// instance, so each open screen holds its own bank account lock and its own lines.
    /// </summary>
    [ExportViewModel("CbBankRecReceiptViewModel", true)]
    [PartCreationPolicy(CreationPolicy.NonShared)]
    public class CbBankRecReceiptViewModel : CbBankRecViewModelBase
    {
        /// <summary>
        /// Starts true and is cleared in InitializeViewModel together with _bankAccountsLoading.
        /// The SelectedBankAccount setter calls SetBankAccountWithLock only while this is false.
        /// </summary>
        private bool _isLoading = true;
        private bool _focusOnPayeeTextBox;
        /// <summary>
        /// While true, the SelectedBankAccount setter returns before doing anything. Any binding
        /// update that arrives before InitializeViewModel runs is therefore dropped rather than
        /// taking a lock or loading payees.
        /// </summary>
        private bool _bankAccountsLoading = true;
        /// <summary>
        /// Stamped onto every line's TransactionDate and onto each DOFinPaymentReceipt built in
        /// PaymentReceiptBankStatementTranAdapter when the view state is copied to the payee.
        /// </summary>
        private DateTime _receiptDate = DateTime.Now;
        private ObservableCollection<DOLookupExternal> _bankingMethods;
        /// <summary>
        /// Each property has a cached PropertyChangedEventArgs built once from a lambda by
        /// InfObservableHelper. Setters pass it to NotifyPropertyChanged, so a notification does
        /// not allocate new args.
        /// </summary>
        public static readonly PropertyChangedEventArgs _bankingMethodsEventArgs =
            InfObservableHelper.CreateArgs<CbBankRecReceiptViewModel>(x => x.BankingMethods);

        private DOLookupExternal _selectedBankingMethod;
        public static readonly PropertyChangedEventArgs _selectedBankingMethodEventArgs =
            InfObservableHelper.CreateArgs<CbBankRecReceiptViewModel>(x => x.SelectedBankingMethod);

        public static readonly PropertyChangedEventArgs _receiptDateEventArgs =
            InfObservableHelper.CreateArgs<CbBankRecReceiptViewModel>(x => x.ReceiptDate);

        /// <summary>
        /// The receipt total the user enters. Line credits are measured against it to get
        /// BalanceToDistribute, and it becomes the payee's Amount and the credit on a posted header
        /// transaction.
        /// </summary>
        private double _totalAmount;
        public static readonly PropertyChangedEventArgs _totalAmountEventArgs =
            InfObservableHelper.CreateArgs<CbBankRecReceiptViewModel>(x => x.TotalAmount);

        private double _taxAmount;
        public static readonly PropertyChangedEventArgs _taxAmountEventArgs =
            InfObservableHelper.CreateArgs<CbBankRecReceiptViewModel>(x => x.TaxAmount);

        /// <summary>
        /// Holds TotalAmount minus the sum of line credits, rounded to 4 places. ValidateReceipt
        /// refuses to save or post unless it is exactly 0.
        /// </summary>
        private double _balanceToDistribute;
        public static readonly PropertyChangedEventArgs _balanceToDistributeEventArgs =
            InfObservableHelper.CreateArgs<CbBankRecReceiptViewModel>(x => x.BalanceToDistribute);

        /// <summary>
        /// Backing list shared by several members. A payee with PaymentReceiptPayeeID 0 is the
        /// unsaved placeholder: InsertEmptyPayee adds it and the PayeeName setter writes typed
        /// names into it.
        /// </summary>
        private ObservableCollection<DOFinPaymentReceiptPayee> _payees;
        public static readonly PropertyChangedEventArgs _payeesEventArgs =
            InfObservableHelper.CreateArgs<CbBankRecReceiptViewModel>(x => x.PaymentReceiptPayees);

        private DOFinPaymentReceiptPayee _selectedPayee;
        public static readonly PropertyChangedEventArgs _selectedPayeeEventArgs =
            InfObservableHelper.CreateArgs<CbBankRecReceiptViewModel>(x => x.SelectedPayee);

        private DOFinAccountGL _selectedBankAccount;
        public static readonly PropertyChangedEventArgs _selectedBankAccountEventArgs =
            InfObservableHelper.CreateArgs<CbBankRecReceiptViewModel>(x => x.SelectedBankAccount);

        private string _payeeName;
        public static readonly PropertyChangedEventArgs _payeeNameEventArgs =
            InfObservableHelper.CreateArgs<CbBankRecReceiptViewModel>(x => x.PayeeName);

        /// <summary>
        /// A separate selection from SelectedPayee. DeletePayeeCommand acts only on this one, so a
        /// payee can be deleted without loading it into the lines.
        /// </summary>
        private DOFinPaymentReceiptPayee _previewSelectedPayee;
        public static readonly PropertyChangedEventArgs _previewSelectedPayeeEventArgs =
            InfObservableHelper.CreateArgs<CbBankRecReceiptViewModel>(x => x.PreviewSelectedPayee);

        /// <summary>
        /// Filled from GetGLAccounts on the first read of Accounts. SetTaxRefund and
        /// BankStatementTranPaymentReceiptAdapter resolve GL account objects from it by AccountID.
        /// </summary>
        private List<DOFinAccountGL> _accounts;
        public static readonly PropertyChangedEventArgs _accountsEventArgs =
            InfObservableHelper.CreateArgs<CbBankRecReceiptViewModel>(x => x.Accounts);

        /// <summary>
        /// Turning this on rebuilds the lines around the tax account through SetTaxRefund. It also
        /// changes how TotalAmount, the delete and allocate commands, and posting treat the first
        /// line.
        /// </summary>
        private bool _isTaxRefund;
        public static readonly PropertyChangedEventArgs _isTaxRefundEventArgs =
            InfObservableHelper.CreateArgs<CbBankRecReceiptViewModel>(x => x.IsTaxRefund);

        /// <summary>
        /// Resolved in SetTaxRefund from the Financials_CtlLnkTaxPayment setting. It becomes the GL
        /// account of the read-only tax line and of the posted header in a tax refund.
        /// </summary>
        private DOFinAccountGL _taxAccount;
        public static readonly PropertyChangedEventArgs _taxAccountEventArgs =
            InfObservableHelper.CreateArgs<CbBankRecReceiptViewModel>(x => x.TaxAccount);
            
        /// <summary>
        /// The constructor only fills lookups and wires commands. Loading accounts, taking the lock
        /// and selecting a payee happen later in InitializeViewModel, which is queued on the
        /// dispatcher at Loaded priority and so runs after the constructor returns.
        /// </summary>
        public CbBankRecReceiptViewModel()
        {
            DisplayName = "Enter a Receipt";
            ConfirmationMessage = "Receipt";
            AllowGetStatementLines = false;
            // Sorted by Description for display. Code elsewhere finds the direct banking method by
            // comparing Description with "** Direct to Bank **", so that text must match exactly.
            BankingMethods = new ObservableCollection<DOLookupExternal>(
                CurrentClientHelper.ClientLookup
                    .GetLookupExternalsCached(LookupExternal.Financial_Banking_Methods)
                    .OrderBy(x => x.Description));
            // Each command reads its CanExecute property when the command is queried, so
            // DeleteLine and AllocatePercentage follow the current SelectedStatementLine and
            // IsTaxRefund without extra wiring.
            SaveStatementCommand = new SimpleCommand<object, object>(x => CanExecuteSaveStatementCommand, x => ExecuteSaveStatementCommand());
            PostStatementCommand = new SimpleCommand<object, object>(x => CanExecutePostStatementCommand, x => ExecutePostStatementCommand());
            DeletePayeeCommand = new SimpleCommand<object, object>(x => CanExecuteDeletePayeeCommand, x => ExecuteDeletePayeeCommand());
            DeleteLineCommand = new SimpleCommand<object, object>(x => CanExecuteDeleteLineCommand, x => ExecuteDeleteLineCommand());
            AllocatePercentageCommand = new SimpleCommand<object, object>(x => CanExecuteAllocatePercentageCommand, x => ExecuteAllocatePercentageCommand());
            _focusOnPayeeTextBox = true;

            // Initialize Logic on view load. 
            Dispatcher.CurrentDispatcher.BeginInvoke(new Action(() => InitializeViewModel()),
                                                     System.Windows.Threading.DispatcherPriority.Loaded, null);
        }

        /// <summary>
        /// Always true; checks are made inside ExecuteSaveStatementCommand through
        /// ValidateReceipt(false), which shows its own messages.
        /// </summary>
        private bool CanExecuteSaveStatementCommand
        {
            get
            {
                return true;
            }
        }

        /// <summary>
        /// Gets SaveStatementCommand.
        /// </summary>
        public SimpleCommand<Object, Object> SaveStatementCommand { get; private set; }

        /// <summary>
        /// Method to invoke when the SaveStatementCommand command is executed.
        /// </summary>
        private void ExecuteSaveStatementCommand()
        {
            try
            {
                // Passing false skips the control and bank account checks that apply only to
                // posting, but it does require a payee name.
                if (ValidateReceipt(false))
                {
                    bool postImediately = false;
                    // The question comes before any data is changed. If the user answers Yes, the
                    // save still happens first and the post runs afterwards.
                    if (_messageBoxService.ShowYesNo("Would you also like to post this transaction?", CustomDialogIcons.Question) == CustomDialogResults.Yes)
                    {
                        postImediately = true;
                    }
                    // Copies the total, bank account, banking method, name and lines into
                    // SelectedPayee, so that the saved payee record carries the current screen
                    // state.
                    ConvertViewModelToDataModel();
                    CurrentClientHelper.ClientFinancial.SavePaymentReceiptPayee(SelectedPayee);
                    if (postImediately)
                    {
                        // Runs this class's post command, which validates and converts again and
                        // then calls ResetViewModel itself. This is why the reset only happens
                        // here when the user declines to post.
                        PostStatementCommand.Execute(true);
                    }
                    else
                    {
                        // Passes the current banking method so that the next receipt starts with
                        // the same method already chosen.
                        ResetViewModel(SelectedBankingMethod);
                    }
                }
            }
            catch (Exception e)
            {
                // Every command handler uses this same pattern: pass the exception to
                // CheckExceptionType with GlobalException, show its message, then log it under the
                // Financial category.
                ExceptionHelper.CheckExceptionType(e, typeof(GlobalException));
                _messageBoxService.ShowError(e.Message);
                CurrentClientHelper.ClientAudit.LogException(e, EventCategory.Financial);
            }
        }

        private bool CanExecutePostStatementCommand
        {
            get
            {
                return true;
            }
        }

        /// <summary>
        /// Gets PostStatementCommand.
        /// </summary>
        public SimpleCommand<Object, Object> PostStatementCommand { get; private set; }

        /// <summary>
        /// Method to invoke when the PostStatementCommand command is executed.
        /// </summary>
        private void ExecutePostStatementCommand()
        {
            try
            {
                // Passing true adds the per-line checks for control accounts and bank accounts
                // before the checks shared with saving.
                if (ValidateReceipt(true))
                {
                    // Besides filling the payee, this sets GLBankAccountID on every line to the
                    // selected bank account. The children filter below relies on that value.
                    ConvertViewModelToDataModel();
                    // Lines posted directly to the bank keep the "** Direct to Bank **" source;
                    // any other banking method marks them as "Financial Bank Statement".
                    string source = "** Direct to Bank **";
                    if (SelectedBankingMethod.Description != "** Direct to Bank **")
                    {
                        source = "Financial Bank Statement";
                    }

                    // When more than one line has a GL account, the lines are folded into a single
                    // header transaction that credits the whole TotalAmount. For example, lines
                    // with accounts 10, 20 and none give a count of 2, so a header is built. With
                    // one such line, the lines are posted as they are.
                    if (StatementLinesSource.Count(x => x.TransactionGLAccountID != 0) > 1)
                    {
                        var bankStatementTranHeader = CurrentClientHelper.ClientFinancial.CreateBankStatementTran(SelectedBankAccount);
                        bankStatementTranHeader.Credit = TotalAmount;
                        bankStatementTranHeader.GLBankAccountID = SelectedBankAccount.AccountID;
                        bankStatementTranHeader.Payee = !string.IsNullOrWhiteSpace(PayeeName) ? PayeeName : string.Empty;
                        // The header is always sourced as direct to bank, whatever the banking
                        // method; only the children get the source chosen above.
                        bankStatementTranHeader.Source = "** Direct to Bank **";
                        bankStatementTranHeader.Reference = SelectedPayee.Reference;
                        bankStatementTranHeader.Notes = SelectedPayee.Notes;

                        if (IsTaxRefund)
                        {
                            bankStatementTranHeader.TransactionGLAccount = TaxAccount;
                            // The header expects exactly one tax group named Exempt, compared
                            // without regard to case.
                            bankStatementTranHeader.TaxGroupID = TaxGroups.SingleOrDefault(x => x.TaxGroup.Equals("Exempt", StringComparison.InvariantCultureIgnoreCase)).TaxGroupID;
                            bankStatementTranHeader.BankRecTransactionType = BankRecTransactionType.TaxRefund;
                        }
                        else
                        {
                            // Outside a tax refund, the header takes the GL account of the first
                            // line that has one.
                            var firstLine = StatementLinesSource.FirstOrDefault(x => x.TransactionGLAccountID != 0);

                            if (firstLine != null)
                            {
                                bankStatementTranHeader.TransactionGLAccount = firstLine.TransactionGLAccount;
                            }
                        }


                        // Lines with a zero total amount, such as the trailing blank line added
                        // after each edit, are left out of the children. Lines whose Debit plus
                        // Credit is not positive are also left out.
                        bankStatementTranHeader.Children = StatementLinesSource.Where(x => x.GLBankAccountID != 0 && x.Debit + x.Credit > 0).ToList();

                        foreach (var child in bankStatementTranHeader.Children)
                        {
                            // Set on every pass, so after the loop the header holds the
                            // TranAuditNum of the last child.
                            bankStatementTranHeader.TranAuditNum = child.TranAuditNum;
                            child.Source = source;
                            child.Payee = !string.IsNullOrWhiteSpace(PayeeName) ? PayeeName : string.Empty;
                            child.Reference = SelectedPayee.Reference;
                            child.Notes = SelectedPayee.Notes;

                        }

                        // After this, StatementLinesSource holds only the header, and that header
                        // is what both posting routes below receive.
                        StatementLinesSource.Clear();
                        StatementLinesSource.Add(bankStatementTranHeader);
                    }
                    else
                    {
                        // With a single distributed line, each line is stamped with the source,
                        // notes and payee name, and marked unreconciled with the minimum date.
                        foreach (var tran in StatementLinesSource)
                        {
                            tran.Source = !string.IsNullOrWhiteSpace(source) ? source : string.Empty;
                            tran.Notes = !string.IsNullOrWhiteSpace(SelectedPayee.Notes) ? SelectedPayee.Notes : string.Empty;
                            tran.Payee = !string.IsNullOrWhiteSpace(PayeeName) ? PayeeName : string.Empty;
                            tran.ReconciledDate = GlobalConstants.MinimumDate;
                            tran.IsReconciled = false;
                        }
                    }

                    // Direct bank postings go through the base class's statement posting on
                    // StatementLinesSource. Other methods are posted as a cashbook receipt for the
                    // payee, and the Cashbook.RefreshBankDeposit mediator message then goes out to
                    // listeners.
                    if (SelectedBankingMethod.Description == "** Direct to Bank **")
                    {
                        base.PostStatementCommand.Execute(true);
                    }
                    else
                    {
                        CurrentClientHelper.ClientFinancial.PostCashbookPaymentReceipt(StatementLinesSource.ToList(), SelectedPayee);
                        Mediator.Instance.NotifyColleagues("Cashbook.RefreshBankDeposit", true);
                    }
                    // Runs only after a successful post. If an exception is thrown, the screen
                    // keeps its state, including the replaced StatementLinesSource.
                    ResetViewModel(SelectedBankingMethod);
                }
            }
            catch (Exception e)
            {
                ExceptionHelper.CheckExceptionType(e, typeof(GlobalException));
                _messageBoxService.ShowError(e.Message);
                CurrentClientHelper.ClientAudit.LogException(e, EventCategory.Financial);
            }
        }

        private bool CanExecuteDeletePayeeCommand
        {
            get
            {
                // Only payees already stored on the server, with a non-zero ID, can be deleted.
                // This keeps the placeholder payee out of reach.
                return PreviewSelectedPayee != null && PreviewSelectedPayee.PaymentReceiptPayeeID != 0;
            }
        }

        /// <summary>
        /// Gets DeletePayeeCommand.
        /// </summary>
        public SimpleCommand<Object, Object> DeletePayeeCommand { get; private set; }

        /// <summary>
        /// Method to invoke when the DeletePayeeCommand command is executed.
        /// </summary>
        private void ExecuteDeletePayeeCommand()
        {
            try
            {
                // The server delete runs first, so if it throws, the payee stays in the list and
                // the error is shown instead.
                CurrentClientHelper.ClientFinancial.DeletePaymentReceiptPayee(PreviewSelectedPayee.PaymentReceiptPayeeID);
                PaymentReceiptPayees.Remove(PreviewSelectedPayee);
                _messageBoxService.ShowInformation("Deleted");
            }
            catch (Exception e)
            {
                ExceptionHelper.CheckExceptionType(e, typeof(GlobalException));
                _messageBoxService.ShowError(e.Message);
                CurrentClientHelper.ClientAudit.LogException(e, EventCategory.Financial);
            }
        }

        private bool CanExecuteDeleteLineCommand
        {
            get
            {
                // Only lines with a GL account can be deleted. In a tax refund the first line,
                // which is the read-only tax line built by SetTaxRefund, is also protected.
                return SelectedStatementLine != null &&
                    ((SelectedStatementLine.TransactionGLAccountID != 0) &&
                    (!IsTaxRefund || (StatementLinesSource[0] != SelectedStatementLine))); ;
            }
        }

        /// <summary>
        /// Gets DeleteLineCommand.
        /// </summary>
        public SimpleCommand<Object, Object> DeleteLineCommand { get; private set; }

        /// <summary>
        /// Method to invoke when the DeleteLineCommand command is executed.
        /// </summary>
        private void ExecuteDeleteLineCommand()
        {
            try
            {
                if (_messageBoxService.ShowYesNo("Are you sure you want to delete the selected line?",
                                                 CustomDialogIcons.Question) == CustomDialogResults.Yes)
                {
                    // Taking the count before removal detects that the last line was removed. A
                    // new blank line is then added so the grid never ends up empty.
                    int startingCount = StatementLinesSource.Count;
                    StatementLinesSource.Remove(SelectedStatementLine);
                    CalculateStatementClosingBalanceAsync();

                    if (startingCount == 1)
                    {
                        AddNewLineCommand.Execute(true);
                    }
                }
            }
            catch (Exception e)
            {
                ExceptionHelper.CheckExceptionType(e, typeof(GlobalException));
                _messageBoxService.ShowError(e.Message);
                CurrentClientHelper.ClientAudit.LogException(e, EventCategory.Financial);
            }
        }

        private bool CanExecuteAllocatePercentageCommand
        {
            get
            {
                // Percentage allocation is not offered in a tax refund, where the tax line's
                // credit follows TotalAmount instead.
                return SelectedStatementLine != null &&
                     ((SelectedStatementLine.TransactionGLAccountID != 0)  &&
                      !IsTaxRefund); ;
            }
        }

        /// <summary>
        /// Gets AllocatePercentageCommand.
        /// </summary>
        public SimpleCommand<Object, Object> AllocatePercentageCommand { get; private set; }

        /// <summary>
        /// Method to invoke when the AllocatePercentageCommand command is executed.
        /// </summary>
        private void ExecuteAllocatePercentageCommand()
        {
            try
            {
                // A percentage of a zero total would always give a zero credit, so the user is
                // asked for the amount first.
                if (TotalAmount == 0)
                {
                    _messageBoxService.ShowInformation("Please enter a receipt amount first.");
                }
                else
                {
                    // A numeric, decimal-capable prompt shown in the generic window, starting at
                    // 0.00.
                    var vm = new EnterDescriptionViewModel()
                                      {
                                          DisplayName = "Percent to Allocate",
                                          Description = { DataValue = "0.00" },
                                          IsNumeric = true,
                                          AllowDecimals = true
                                      };
                    // The rule flags entries below 0 or above 100 with the message, using a
                    // decimal conversion of the text.
                    vm.Description.AddRule(new SimpleRule("DataValue", "Please enter a valid percentage.", domainObject =>
                                                                                                               {
                                                                                                                   var dataRow =
                                                                                                                       (DataWrapper
                                                                                                                            <
                                                                                                                            string
                                                                                                                            >)
                                                                                                                       domainObject;
                                                                                                                   bool result =
                                                                                                                       false;
                                                                                                                   decimal
                                                                                                                       percentage
                                                                                                                           =
                                                                                                                           Convert
                                                                                                                               .ToDecimal(
                                                                                                                                   dataRow
                                                                                                                                       .
                                                                                                                                       DataValue);
                                                                                                                   result
                                                                                                                       =
                                                                                                                       percentage
                                                                                                                       <
                                                                                                                       0
                                                                                                                       ||
                                                                                                                       percentage
                                                                                                                       >
                                                                                                                       100;
                                                                                                                   return
                                                                                                                       result;
                                                                                                               }));
                    var dialogResult = _uiVisualizerService.ShowDialog("Common.GenericWindow", vm);
                    if (dialogResult.HasValue && dialogResult.Value)
                    {
                        // Rounded to 2 places, and 0 leaves the line unchanged. For example,
                        // TotalAmount 250 with 12.5 entered sets the selected line's credit to 250
                        // × 0.125 = 31.25. The multiplication is done in decimal and then
                        // converted back to double.
                        decimal percentage = Math.Round(Convert.ToDecimal(vm.Description.DataValue), 2);
                        if (percentage > 0)
                        {
                            SelectedStatementLine.Credit = Convert.ToDouble(Convert.ToDecimal(TotalAmount) * (percentage / 100M));
                            CalculateStatementClosingBalanceAsync();
                        }
                    }
                }
            }
            catch (Exception e)
            {
                ExceptionHelper.CheckExceptionType(e, typeof(GlobalException));
                _messageBoxService.ShowError(e.Message);
                CurrentClientHelper.ClientAudit.LogException(e, EventCategory.Financial);
            }
        }

        /// <summary>
        /// Set true in the constructor. The setter raises no change notification, so the view reads
        /// it only when it binds.
        /// </summary>
        public bool FocusOnPayeeTextBox
        {
            get { return _focusOnPayeeTextBox; }
            set
            {
                if (_focusOnPayeeTextBox == value)
                    return;

                _focusOnPayeeTextBox = value;
            }
        }
        /// <summary>
        /// Gets the Banking Methods.
        /// </summary>
        public ObservableCollection<DOLookupExternal> BankingMethods
        {
            get { return _bankingMethods; }

            set
            {
                if (_bankingMethods == value)
                    return;

                _bankingMethods = value;
                NotifyPropertyChanged(_bankingMethodsEventArgs);
            }
        }

        /// <summary>
        /// Gets the Selected BankingMethod
        /// </summary>
        public DOLookupExternal SelectedBankingMethod
        {
            get { return _selectedBankingMethod; }

            set
            {
                if (_selectedBankingMethod == value)
                    return;

                _selectedBankingMethod = value;
                NotifyPropertyChanged(_selectedBankingMethodEventArgs);
            }
        }

        /// <summary>
        /// Gets the ReceiptDate
        /// </summary>
        public DateTime ReceiptDate
        {
            get { return _receiptDate; }

            set
            {
                if (_receiptDate == value)
                    return;

                _receiptDate = value;
                NotifyPropertyChanged(_receiptDateEventArgs);
            }
        }

        /// <summary>
        /// Gets the Total Amount
        /// </summary>
        public double TotalAmount
        {
            // Every change recalculates the closing balance and BalanceToDistribute. This reads
            // SelectedBankAccount.BankAccount, so a bank account must already be selected.
            get { return _totalAmount; }

            set
            {
                if (_totalAmount == value)
                    return;

                _totalAmount = value;
                NotifyPropertyChanged(_totalAmountEventArgs);

                var firstCell = StatementLinesSource.FirstOrDefault();
                // In a tax refund where at most one line has a non-zero debit, the line booked to
                // TaxAccount follows the total. For example, a total of 500 sets that line's
                // credit to 500, leaving 0 to distribute.
                if(StatementLinesSource.Count(x=> x.Debit != 0) <= 1 && _isTaxRefund)
                {
                    firstCell = StatementLinesSource.FirstOrDefault(x => x.TransactionGLAccountID == TaxAccount.AccountID);
                    firstCell.Credit = _totalAmount;
                }

                CalculateStatementClosingBalanceAsync();
            }
        }
        /// <summary>
        /// Gets the Tax Amount
        /// </summary>
        public double TaxAmount
        {
            get { return _taxAmount; }

            set
            {
                if (_taxAmount == value)
                    return;

                _taxAmount = value;
                NotifyPropertyChanged(_taxAmountEventArgs);
            }
        }

        /// <summary>
        /// Gets the Balance To Distribute
        /// </summary>
        public double BalanceToDistribute
        {
            get { return _balanceToDistribute; }

            set
            {
                if (_balanceToDistribute == value)
                    return;

                _balanceToDistribute = value;
                // The equality check uses the unrounded value, but the stored value is rounded.
                // For example, 100 − 99.99999 = 0.00001 is stored as 0, which ValidateReceipt
                // accepts as fully distributed.
                _balanceToDistribute = Math.Round(_balanceToDistribute, 4);
                NotifyPropertyChanged(_balanceToDistributeEventArgs);
            }
        }

        /// <summary>
        /// Gets the Payment Receipt Payees collection.
        /// </summary>
        public ObservableCollection<DOFinPaymentReceiptPayee> PaymentReceiptPayees
        {
            // Reloads from the server when a bank account is selected and the list is null or
            // empty. This path also keeps payees whose GLBankAccountID is 0, which the
            // SelectedBankAccount setter leaves out. A reload here raises no PropertyChanged.
            get
            {
                if (SelectedBankAccount != null)
                {
                    if (_payees == null || _payees.Count == 0)
                    {
                        _payees = new ObservableCollection<DOFinPaymentReceiptPayee>(CurrentClientHelper.ClientFinancial.GetPaymentReceiptPayees(false, true)
                                                                                        .Where(
                                                                                            x => x.GLBankAccountID == 0 || x.GLBankAccountID == SelectedBankAccount.AccountID));
                    }
                }
                return _payees;
            }

            set
            {
                if (_payees == value)
                    return;

                _payees = value;
                NotifyPropertyChanged(_payeesEventArgs);
            }
        }

        /// <summary>
        /// Gets the Selected Payee
        /// </summary>
        public DOFinPaymentReceiptPayee SelectedPayee
        {
            get { return _selectedPayee; }

            // Besides notifying, the setter queues the payee load at ContextIdle, which runs after
            // pending binding and input work. The PayeeName setter assigns _selectedPayee directly
            // when it wants to avoid this reload.
            set
            {
                if (_selectedPayee == value)
                    return;

                _selectedPayee = value;
                NotifyPropertyChanged(_selectedPayeeEventArgs);

                Dispatcher.CurrentDispatcher.BeginInvoke(new Action(() =>
                {
                    using (new WaitCursor())
                    {
                        if (SelectedPayee != null)
                        {
                            ConvertDataModelToViewModel();
                            // Payees already stored get one more blank line after their loaded
                            // receipt lines, ready for further distribution.
                            if (SelectedPayee.PaymentReceiptPayeeID != 0)
                            {
                                AddNewLineCommand.Execute(true);
                            }
                        }
                    }
                }), System.Windows.Threading.DispatcherPriority.ContextIdle, null);
            }
        }

        /// <summary>
        /// Gets the Selected BankAccount
        /// </summary>
        public DOFinAccountGL SelectedBankAccount
        {
            get { return _selectedBankAccount; }

            // Assignments are ignored until InitializeViewModel clears _bankAccountsLoading, and
            // repeated assignments of the same account are ignored too.
            set
            {
                if (_bankAccountsLoading)
                    return;

                if (_selectedBankAccount == value)
                    return;

                bool isLockSuccess = true;
                if (!_isLoading)
                {
                    // Release lock from old account, and lock new (if selected account not null)
                    if (CommonFunctions.SetBankAccountWithLock(value, _selectedBankAccount, CurrentClientHelper, CurrentUserSession, this.GetType().Name) == null)
                    {
                        isLockSuccess = false;
                    }
                }

                if (value != null && isLockSuccess)
                {
                    _selectedBankAccount = value;
                    // Loads only payees tied to this exact account and raises
                    // PaymentReceiptPayees' change notification. Selecting _payees[0] after
                    // InsertEmptyPayee picks the placeholder when it was just inserted, and that
                    // selection triggers the deferred line load.
                    PaymentReceiptPayees = new ObservableCollection<DOFinPaymentReceiptPayee>(
                       CurrentClientHelper.ClientFinancial.GetPaymentReceiptPayees(false, true).Where(x => x.GLBankAccountID == SelectedBankAccount.AccountID));

                    InsertEmptyPayee();
                    SelectedPayee = _payees[0];
                    // Passes the account to the base class, which uses it for its statement work.
                    CurrentBankAccount = _selectedBankAccount;
                    NotifyPropertyChanged(_selectedBankAccountEventArgs);
                }
                else
                {
                    // When the value is null or the lock failed, two queued callbacks first show
                    // the rejected value at DataBind priority and then restore the old account at
                    // the lower ContextIdle priority. A bound selector therefore snaps back to the
                    // account that is still locked.
                    DOFinAccountGL oldAccount = _selectedBankAccount;
                    Dispatcher.CurrentDispatcher.BeginInvoke((Action)(() =>
                        {
                            _selectedBankAccount = value;
                            NotifyPropertyChanged(_selectedBankAccountEventArgs);
                        }), System.Windows.Threading.DispatcherPriority.DataBind, null);

                    Dispatcher.CurrentDispatcher.BeginInvoke(new Action(() =>
                        {
                            _selectedBankAccount = oldAccount;
                            NotifyPropertyChanged(_selectedBankAccountEventArgs);
                        }), System.Windows.Threading.DispatcherPriority.ContextIdle, null);
                }
            }
        }

        /// <summary>
        /// Gets the PayeeName
        /// </summary>
        public string PayeeName
        {
            get { return _payeeName; }

            set
            {
                if (_payeeName == value)
                    return;

                _payeeName = value;

                // A name matching an existing payee, without regard to case and taking the last
                // match, selects that payee and reloads its lines. Any other name, including an
                // empty one, is written onto the placeholder payee without reselecting it.
                if (!string.IsNullOrWhiteSpace(_payeeName))
                {
                    DOFinPaymentReceiptPayee payee = PaymentReceiptPayees.LastOrDefault(x => x.PayeeName.Equals(_payeeName, StringComparison.InvariantCultureIgnoreCase));

                    if (payee != null)
                    {
                        SelectedPayee = payee;
                    }
                    else
                    {
                        // Assigning the field skips the SelectedPayee setter, so the lines on
                        // screen stay as they are while a new name is typed. This needs a
                        // placeholder with ID 0 to be present in _payees.
                        _selectedPayee = _payees.FirstOrDefault(x => x.PaymentReceiptPayeeID == 0);
                        _selectedPayee.PayeeName = _payeeName;
                    }
                }
                else
                {
                    _selectedPayee = _payees.FirstOrDefault(x => x.PaymentReceiptPayeeID == 0);
                    _selectedPayee.PayeeName = _payeeName;
                }

                NotifyPropertyChanged(_payeeNameEventArgs);
            }
        }

        /// <summary>
        /// Gets the PreviewSelectedPayee
        /// </summary>
        public DOFinPaymentReceiptPayee PreviewSelectedPayee
        {
            get { return _previewSelectedPayee; }

            set
            {
                if (_previewSelectedPayee == value)
                    return;

                _previewSelectedPayee = value;
                NotifyPropertyChanged(_previewSelectedPayeeEventArgs);
            }
        }

        /// <summary>
        /// Gets the Accounts
        /// </summary>
        public List<DOFinAccountGL> Accounts
        {
            // Fetched once on first read and reused for the life of the view model.
            get
            {
                if (_accounts == null)
                {
                    _accounts = CurrentClientHelper.ClientFinancial.GetGLAccounts();
                }
                return _accounts;
            }

            set
            {
                if (_accounts == value)
                    return;

                _accounts = value;
                NotifyPropertyChanged(_accountsEventArgs);
            }
        }

        public bool IsTaxRefund
        {
            get
            {
                return _isTaxRefund;
            }
            // SetTaxRefund runs before the notification. If it finds no tax control link, it sets
            // IsTaxRefund back to false through this setter, so the final value seen by the view
            // is false.
            set
            {
                if (_isTaxRefund == value)
                    return;

                _isTaxRefund = value;
                SetTaxRefund();
                NotifyPropertyChanged(_isTaxRefundEventArgs);
            }
        }

        public DOFinAccountGL TaxAccount
        {
            get { return _taxAccount; }

            set
            {
                if (_taxAccount == value)
                    return;

                _taxAccount = value;
                NotifyPropertyChanged(_taxAccountEventArgs);
            }
        }
        #region Private Methods

        /// <summary>
        /// Method to Initialize the ViewModel
        /// </summary>
        public void InitializeViewModel()
        {
            // The order matters here: accounts are loaded, a lock is found, and only then are both
            // loading flags cleared, so that the SelectedBankAccount assignment below is not
            // ignored.
            GetAllBankAccountsFromDatabase();

            // Acquire lock on selected bank account.
            DOFinAccountGL selectedAccount = CommonFunctions.SearchSetBankAccountWithLock(BankAccounts, null, CurrentClientHelper, CurrentUserSession, this.GetType().Name, true);
            _isLoading = false;
            _bankAccountsLoading = false;

            // With no account free to lock, the user is told and the workspace close command runs.
            // The lookups below are still filled afterwards.
            if (selectedAccount != null)
            {
                SelectedBankAccount = selectedAccount;
            }
            else
            {
                _messageBoxService.ShowInformation("All bank accounts are currently locked by another user(s)");
                CloseWorkSpaceCommand.Execute(true);
            }

            Branches = new ObservableCollection<DOLookupExternal>(CurrentClientHelper.ClientLookup.GetLookupExternalsCached(LookupExternal.Branches));

            TaxGroupsAll = new ObservableCollection<DOFinTaxGroup>(CurrentClientHelper.ClientFinancial.GetTaxGroups(false));

            // Base-class step run once the account and lines are in place.
            UpdateLineNumberStatus();
        }

        /// <summary>
        /// Always allows closing; the lock release happens in OnDispose.
        /// </summary>
        public override bool CanClose()
        {
            return true;
        }

        protected override void OnDispose()
        {
            base.OnDispose();

            try
            {
                if (_selectedBankAccount != null)
                {
                    // The lock key is "Financial.BankRecAccountLock" plus this class's name, the
                    // same name passed to the lock helpers when the lock was taken. A failure is
                    // logged but not shown to the user.
                    CurrentClientHelper.ClientAudit.ReleaseLockByType2("Financial.BankRecAccountLock" + this.GetType().Name, _selectedBankAccount.AccountID, CurrentUserSession.User.UserID);
                }
            }
            catch (Exception exc)
            {
                ExceptionHelper.CheckExceptionType(exc, typeof(GlobalException));
                CurrentClientHelper.ClientAudit.LogException(exc, EventCategory.Financial);
            }
        }

        private void SetTaxRefund()
        {
            // Only switching on rebuilds the lines; switching off leaves the current lines as they
            // are.
            if (_isTaxRefund)
            {
                int glAccountID = CurrentApplicationSettingContext.Financials_CtlLnkTaxPayment;

                if (glAccountID != 0)
                {
                    // The lines are cleared and one new line is added, which becomes the read-only
                    // tax line. It takes TaxAccount, the full TotalAmount as credit, the Exempt
                    // tax group and the TaxRefund type. A second blank line is then added for any
                    // other distribution, which is why the tax line stays at index 0.
                    TaxAccount = Accounts.SingleOrDefault(x => x.AccountID == glAccountID);
                    StatementLinesSource.Clear();
                    AddNewLineCommand.Execute(true);
                    var firstCell = StatementLinesSource.LastOrDefault();
                    firstCell.IsAccountReadOnly = true;
                    firstCell.TransactionGLAccountID = glAccountID;
                    firstCell.TransactionGLAccount = TaxAccount;
                    firstCell.Credit = TotalAmount;
                    firstCell.TaxGroupID = TaxGroups.SingleOrDefault(x => x.TaxGroup.Equals("Exempt", StringComparison.InvariantCultureIgnoreCase)).TaxGroupID;
                    firstCell.BankRecTransactionType = BankRecTransactionType.TaxRefund;
                    AddNewLineCommand.Execute(true);
                }
                else
                {
                    // Reverts the flag through the property, which re-enters the setter with
                    // false, and then tells the user the control link is missing.
                    IsTaxRefund = false;
                    _messageBoxService.ShowInformation("The Tax Payment Control Link has not been set up.");
                }
            }
        }

        private bool ValidateReceipt(bool isPosting)
        {
            // The account checks run only when posting, and go line by line through the lines that
            // have a GL account.
            if (isPosting)
            {
                foreach (var tran in StatementLinesSource)
                {
                    if (tran.TransactionGLAccount != null)
                    {
                        // A control account line, unless it is the tax refund line, needs the
                        // control account posting role or super user status, plus a Yes to the
                        // warning. After that the loop moves to the next line.
                        if (CurrentClientHelper.ClientCommon.IsControlAccount(tran.TransactionGLAccount.AccountID) && tran.BankRecTransactionType != BankRecTransactionType.TaxRefund)
                        {
                            if (!CurrentUserSession.HasRoleFinancials_Actions_CanPostToControlAccounts &&
                                !CurrentUserSession.User.IsSuperUser)
                            {
                                _messageBoxService.ShowInformation(
                                    string.Format(
                                        "Transactions using a Control Account cannot be posted.\nAccount {0} is a Control Account.",
                                        tran.TransactionGLAccount.AccountCode));
                                return false;
                            }

                            CustomDialogResults result = _messageBoxService.ShowYesNo(
                                    string.Format(
                                        "A transaction is using Control Account {0}.\nAre you sure you want to post this?",
                                        tran.TransactionGLAccount.AccountCode), CustomDialogIcons.Warning);
                            if (result != CustomDialogResults.Yes)
                            {
                                return false;
                            }
                            continue;
                        }

                        // A bank account line is allowed only for super users who confirm the
                        // warning. After confirmation the loop ends, so lines after it are not
                        // checked.
                        if (tran.TransactionGLAccount.BankAccount != null)
                        {
                            if (!CurrentUserSession.User.IsSuperUser)
                            {
                                _messageBoxService.ShowInformation(
                                    string.Format(
                                        "Transactions using a Bank Account cannot be posted.\nAccount {0} is a Bank Account.",
                                        tran.TransactionGLAccount.AccountCode));
                                return false;
                            }

                            CustomDialogResults result = _messageBoxService.ShowYesNo(
                                    string.Format(
                                        "A transaction is using Bank Account {0}.\nAre you sure you want to post this?",
                                        tran.TransactionGLAccount.AccountCode), CustomDialogIcons.Warning);
                            if (result != CustomDialogResults.Yes)
                            {
                                return false;
                            }
                            break;
                        }
                    }
                }
            }

            bool isValid = true;
            // Recomputes BalanceToDistribute first so the checks below see the current lines. The
            // checks run in order, and the first one that fails shows its message and returns
            // false.
            RefreshBalance();
            if (TotalAmount == 0)
            {
                isValid = false;
                _messageBoxService.ShowInformation("Please check receipt amount and receipt lines.");
                return isValid = false;
            }

            if (TotalAmount < 0)
            {
                isValid = false;
                _messageBoxService.ShowInformation("Receipt amount must be greater than 0.");
                return isValid = false;
            }

            if (BalanceToDistribute != 0)
            {
                _messageBoxService.ShowInformation("There is still an amount requiring distribution.");
                return isValid = false;
            }

            // A payee name is required only when saving; posting may go ahead without one.
            if (!isPosting && string.IsNullOrWhiteSpace(PayeeName))
            {
                _messageBoxService.ShowInformation("A Payee Name must be entered to save the receipt.");
                return isValid = false;
            }

            if (SelectedBankingMethod == null)
            {
                _messageBoxService.ShowInformation("A Payment Method must be selected.");
                return isValid = false;
            }

            // A line with an amount but no account is rejected, and so is a line whose account has
            // a code but no amount. Blank lines with neither pass both checks.
            if (StatementLinesSource.Any(x => x.TransactionGLAccount == null &&
                                        !((x.Debit + x.Credit) == 0)))
            {
                _messageBoxService.ShowInformation("Transaction lines with an amount must have a valid GL Account specified.");
                return isValid = false;
            }
            if (StatementLinesSource.Any(x => x.TransactionGLAccount != null &&
                                        x.TransactionGLAccount.AccountCode != null &&
                                        (x.Debit + x.Credit) == 0))
            {
                _messageBoxService.ShowInformation("Transaction lines with an Account must have an amount specified.");
                return isValid = false;
            }
            return isValid;
        }

        /// <summary>
        /// Sums every line's Credit into the distributed amount, so BalanceToDistribute =
        /// TotalAmount − credits. For example, a total of 100 with credits of 60 and 30 leaves 10.
        /// Each line's tax component is rounded to 2 places before it is added to TaxAmount.
        /// </summary>
        public void RefreshBalance()
        {
            double amount = 0;
            double afterTaxAmount = 0;
            decimal taxAmount = 0;
            bool credit = false;
            foreach (var tran in StatementLinesSource)
            {
                amount = amount + tran.Credit;
                // For a negative credit, the tax component is taken with the credit temporarily
                // made positive and subtracted, and the original credit is restored. The component
                // at the original credit is then added, as for every line.
                if (tran.Credit < 0)
                {
                    double before = tran.Credit;
                    tran.Credit = tran.Credit * -1;
                    taxAmount = taxAmount - Math.Round(GetTheTaxComponent(tran), 2);
                    tran.Credit = before;
                }
                taxAmount = taxAmount + Math.Round(GetTheTaxComponent(tran), 2);
                credit = tran.Credit > tran.Debit;
                afterTaxAmount = afterTaxAmount + (credit ? tran.Credit : tran.Debit);
            }
            BalanceToDistribute = TotalAmount - amount;
            TaxAmount = (double)taxAmount;
        }

        public void UpdateTran(DOFinBankStatementTran tran)
        {
            // Only lines with a GL account are filled in.
            if (tran.TransactionGLAccount != null)
            {
                // Match the GL account - automatically update the credit amount to the required balance to match payment receipt total
                // If balance after it is greater then zero and the line amount is zero - automatically update to the required balance to match payment receipt total
                if (TotalAmount == BalanceToDistribute)
                {
                    // For example, with a total of 100 and nothing distributed, the line gets 100.
                    // With 60 already distributed, a line still at zero gets the remaining 40, and
                    // a line that already has a credit is left alone.
                    tran.Credit = BalanceToDistribute;
                }
                else if (BalanceToDistribute > 0 && tran.Credit == 0)
                {
                    tran.Credit = BalanceToDistribute;
                }
            }
        }

        /// <summary>
        /// Runs before both save and post. SelectedBankAccount, SelectedBankingMethod and
        /// SelectedPayee must all be set, because each one is dereferenced here.
        /// </summary>
        private void ConvertViewModelToDataModel()
        {
            SelectedPayee.Amount = (decimal)TotalAmount;
            SelectedPayee.GLBankAccountID = SelectedBankAccount.AccountID;
            SelectedPayee.PaymentMethodLookupID = SelectedBankingMethod.LookupID;
            SelectedPayee.PayeeName = PayeeName;
            // Also changes the lines themselves: each one gets the payee's reference, the bank
            // account and ReceiptDate.
            SelectedPayee.PaymentsReceipts = PaymentReceiptBankStatementTranAdapter();

        }
        /// <summary>
        /// Setting TotalAmount recalculates the balance straight away, so the lines are cleared and
        /// rebuilt from the payee's stored receipts just after it.
        /// </summary>
        private void ConvertDataModelToViewModel()
        {
            TotalAmount = (double)SelectedPayee.Amount;
            StatementLinesSource.Clear();
            BankStatementTranPaymentReceiptAdapter();
            // A payee without a stored method gets the direct to bank method, or the first method
            // if that one is missing. A stored ID with no match leaves the banking method null,
            // which ValidateReceipt then rejects.
            if (SelectedPayee.PaymentMethodLookupID == 0)
            {
                SelectedBankingMethod = _bankingMethods.SingleOrDefault(x => x.Description == "** Direct to Bank **") ??
                    _bankingMethods.FirstOrDefault(); ;
            }
            else
            {
                SelectedBankingMethod = BankingMethods.SingleOrDefault(x => x.LookupID == SelectedPayee.PaymentMethodLookupID);
            }
            // Goes through the PayeeName setter, which matches the name back against the payee
            // list.
            PayeeName = SelectedPayee.PayeeName;
            // A payee with no stored receipts still gets one blank line to type into.
            if (StatementLinesSource.Count == 0)
            {
                AddNewLineCommand.Execute(true);
            }
            CalculateStatementClosingBalanceAsync();
        }

        /// <summary>
        /// Builds one DOFinPaymentReceipt per line, blank lines included, converting double amounts
        /// to decimal. Notes come from the payee and the date from ReceiptDate rather than from the
        /// line.
        /// </summary>
        private List<DOFinPaymentReceipt> PaymentReceiptBankStatementTranAdapter()
        {
            var paymentReceipts = new List<DOFinPaymentReceipt>();
            foreach (var tran in StatementLinesSource)
            {
                tran.Reference = SelectedPayee.Reference;
                tran.GLBankAccount = SelectedBankAccount;
                tran.GLBankAccountID = SelectedBankAccount.AccountID;

                var paymentReceipt = new DOFinPaymentReceipt
                    {
                        BranchID = tran.BranchID,
                        Code = tran.Code,
                        Credit = (decimal)tran.Credit,
                        Debit = (decimal)tran.Debit,
                        Description = tran.Description,
                        ExchangeRate = (decimal)tran.ExchangeRate,
                        GLBankAccountID = tran.GLBankAccountID,
                        Notes = SelectedPayee.Notes,
                        Particulars = tran.Particulars,
                        Quantity = (decimal)tran.Quantity,
                        Reference = tran.Reference,
                        TaxGroupID = tran.TaxGroupID,
                        TaxRegionID = tran.TaxRegionID,
                        TransactionDate = ReceiptDate,
                        TransactionGLAccountID = tran.TransactionGLAccountID,
                        UnitPrice = (decimal)tran.UnitPrice,
                    };
                tran.TransactionDate = ReceiptDate;
                paymentReceipts.Add(paymentReceipt);
            }
            return paymentReceipts;
        }

        /// <summary>
        /// The reverse of PaymentReceiptBankStatementTranAdapter: each stored receipt gets a new
        /// line through AddNewLineCommand, and the last line is then filled in. This relies on the
        /// command appending at the end.
        /// </summary>
        private void BankStatementTranPaymentReceiptAdapter()
        {
            foreach (var paymentReceipt in SelectedPayee.PaymentsReceipts)
            {
                AddNewLineCommand.Execute(true);
                var line = StatementLinesSource.LastOrDefault();
                line.BranchID = paymentReceipt.BranchID;
                line.Code = paymentReceipt.Code;
                line.Credit = (double)paymentReceipt.Credit;
                line.Debit = (double)paymentReceipt.Debit;
                line.Description = paymentReceipt.Description;
                line.ExchangeRate = (double)paymentReceipt.ExchangeRate;
                line.GLBankAccountID = paymentReceipt.GLBankAccountID;
                line.Notes = SelectedPayee.Notes;
                line.Particulars = paymentReceipt.Particulars;
                line.Quantity = (double)paymentReceipt.Quantity;
                line.Reference = SelectedPayee.Reference;
                line.TaxGroupID = paymentReceipt.TaxGroupID;
                line.TaxRegionID = paymentReceipt.TaxRegionID;
                line.TransactionDate = paymentReceipt.TransactionDate;
                line.TransactionGLAccountID = paymentReceipt.TransactionGLAccountID;
                // Only the ID is stored on the receipt, so the account object is looked up in
                // Accounts. If no account matches, the line is left with a null
                // TransactionGLAccount.
                line.TransactionGLAccount = Accounts.SingleOrDefault(x => x.AccountID == line.TransactionGLAccountID);
                line.UnitPrice = (double)paymentReceipt.UnitPrice;
            }
        }

        /// <summary>
        /// Adds the placeholder at index 0 only when an account is selected, the list exists, and
        /// no payee with ID 0 is present. The list therefore never holds more than one placeholder.
        /// </summary>
        private void InsertEmptyPayee()
        {
            if (_selectedBankAccount != null)
            {
                if (_payees != null)
                {
                    if (_payees.Where(x => x.PaymentReceiptPayeeID == 0).FirstOrDefault() == null)
                    {
                        _payees.Insert(0, CurrentClientHelper.ClientFinancial.CreatePaymentReceiptPayee(false, SelectedBankAccount.AccountID));
                    }
                }
            }
        }

        private void ResetViewModel(DOLookupExternal selectedBankingMethod)
        {
            // Setting the list to null makes the next read of PaymentReceiptPayees reload it from
            // the server for the selected account.
            PaymentReceiptPayees = null;
            InsertEmptyPayee();
            IsTaxRefund = false;
            SelectedPayee = PaymentReceiptPayees[0];
            PayeeName = string.Empty;
            // This runs synchronously, before the payee load queued by the SelectedPayee setter.
            // That load therefore reads this banking method and keeps it selected.
            SelectedPayee.PaymentMethodLookupID = selectedBankingMethod.LookupID;
        }

        #region Calculations
        /// <summary>
        /// Calls the base overload with the selected account's opening reconciliation balance, then
        /// recomputes BalanceToDistribute and TaxAmount. Both SelectedBankAccount and its
        /// BankAccount must be set.
        /// </summary>
        public void CalculateStatementClosingBalanceAsync()
            {
                CalculateStatementClosingBalanceAsync(SelectedBankAccount.BankAccount.OpeningBankRecBal);
                RefreshBalance();
            }
        #endregion

        /// <summary>
        /// Cinch's mediator calls this sink when the message
        /// "Cashbook.RefreshBankRecReceiptBalance" is sent. The bool payload is not used; the call
        /// simply recomputes the balance.
        /// </summary>
        [MediatorMessageSink("Cashbook.RefreshBankRecReceiptBalance")]
        private void RefreshBankRecReceiptBalanceMessageSink(bool dummy)
        {
            RefreshBalance();
        }
        #endregion
    }
}
