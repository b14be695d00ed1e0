/*
 * Drives the bank reconciliation screen. It picks and locks a bank account, loads that account's
 * unclosed statement lines up to EndDate into StatementLinesSource, and lets the user edit,
 * dissect into child lines, split, tag as reconciled and finally close off the statement. Most
 * actions are Cinch SimpleCommands whose CanExecute getters read SelectedStatementLine or
 * SelectedChildStatementLine, and several of those getters assign their own property so
 * PropertyChanged fires. Work that must wait for the view is queued on the WPF Dispatcher, while
 * data loads and balance sums run through BackgroundTaskManager. Other screens exchange Mediator
 * messages with it in both directions.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.ComponentModel.Composition;
using System.Linq;
using System.Windows.Threading;
using Infusion.BFProxy;
using Infusion.BusinessUtilities;
using Infusion.BusinessUtilities.ExtensionMethods;
using Infusion.CommonUtilities;
using Infusion.DataObjects;
using Infusion.DataObjects.Financials;
using Infusion.DataObjects.Reporting;
using Infusion.DataObjects.Transient;
using Infusion.ViewModels.Helpers;
using Cinch;
using MEFedMVVM.ViewModelLocator;
using System.Diagnostics;
using Infusion.CommonUtilities.Exceptions;
using Infusion.CommonUtilities.Helpers;
using System.Windows;
using Infusion.DataObjects.Helpers;

namespace Infusion.ViewModels
{
    /// <summary>
    /// Exported to the MEF view model locator as a NonShared part, so each opened workspace gets
    /// its own instance with its own selection, split list and account locks.
    /// </summary>
    [PartCreationPolicy(CreationPolicy.NonShared)]
    [ExportViewModel("CbBankRecViewModel", true)]
    public class CbBankRecViewModel : CbBankRecViewModelBase
    {
        #region Fields

        /// <summary>
        /// Close-off details dialog model. It is created anew on each close-off attempt and read
        /// back after the dialog returns to get the chosen date and the bank statement reference.
        /// </summary>
        public EnterCloseOffDetailsViewModel edVM;

        /// <summary>
        /// True until the constructor's deferred InitializeViewModel call has returned. While it is
        /// set, the SelectedBankAccount setter skips the lock attempt and the save of existing
        /// lines, and the GetStatementLines callback it queues checks this flag at the moment it
        /// runs.
        /// </summary>
        private bool _isLoading = true;

        /// <summary>
        /// Makes the SelectedBankAccount setter ignore every assignment until InitializeViewModel
        /// has chosen a lockable account, so bindings firing while BankAccounts is filled cannot
        /// switch or lock accounts.
        /// </summary>
        private bool _bankAccountsLoading = true;

        #endregion Fields

        #region Constructors

        /// <summary>
        /// Wires each SimpleCommand to its CanExecute property and Execute method.
        /// InitializeViewModel is then deferred to the Dispatcher at Loaded priority, so account
        /// loading and locking happen after the view is up. _isLoading is cleared only after that
        /// call returns, including when it has closed the workspace.
        /// </summary>
        public CbBankRecViewModel()
        {
            #region SimpleCommand Creation Code Generation

            DeleteCommand = new SimpleCommand<object, object>(x => CanExecuteDeleteCommand, x => ExecuteDeleteCommand());
            DeleteChildLineCommand = new SimpleCommand<object, object>(x => CanExecuteDeleteChildLineCommand, x => ExecuteDeleteChildLineCommand());
            CloseOffCommand = new SimpleCommand<object, object>(x => CanExecuteCloseOffCommand, x => ExecuteCloseOffCommand());
            SplitCommand = new SimpleCommand<object, object>(x => CanExecuteSplitCommand, x => ExecuteSplitCommand());
            DissectionCommand = new SimpleCommand<object, object>(x => CanExecuteDissectionCommand, x => ExecuteDissectionCommand());
            AddChildLineCommand = new SimpleCommand<object, object>(x => CanExecuteAddChildLineCommand, x => ExecuteAddChildLineCommand());
            SelectTaxRegionsCommand = new SimpleCommand<object, object>(x => CanExecuteSelectTaxRegionsCommand, x => ExecuteSelectTaxRegionsCommand());
            GoToBankWebsiteCommand = new SimpleCommand<object, object>(x => CanExecuteGoToBankWebsiteCommand, x => ExecuteGoToBankWebsiteCommand());
            ReconcileAllCommand = new SimpleCommand<object, object>(x => CanExecuteReconcileAllCommand, x => ExecuteReconcileAllCommand());
            UnreconcileAllCommand = new SimpleCommand<object, object>(x => CanExecuteUnreconcileAllCommand, x => ExecuteUnreconcileAllCommand());
            RowEditEndedCommand = new SimpleCommand<object, object>(x => CanExecuteRowEditEndedCommand, x => ExecuteRowEditEndedCommand());
            TransactionHistoryCommand = new SimpleCommand<object, object>(x => CanExecuteTransactionHistoryCommand, x => ExecuteTransactionHistoryCommand());
            RemoveDissectionCommand = new SimpleCommand<object, object>(x => CanExecuteRemoveDissectionCommand, x => ExecuteRemoveDissectionCommand());
            PreviewCommand = new SimpleCommand<object, object>(x => CanExecutePreviewCommand, x => ExecutePreviewCommand());
            EditFundsTransferCommand = new SimpleCommand<object, object>(x => CanExecuteEditFundsTransferCommand, x => ExecuteEditFundsTransferCommand());

            #endregion SimpleCommand Creation Code Generation

            DisplayName = "Bank Reconciliation";
            IsFloat = false;

            Dispatcher.CurrentDispatcher.BeginInvoke(new Action(() =>
            {
                InitializeViewModel();
                _isLoading = false;
            }), DispatcherPriority.Loaded);
        }

        #endregion Constructors

        #region Cinch Simple Commands

        #region DeleteCommand

        /// <summary>
        /// Only an unposted top-level line without dissection children can be deleted here; child
        /// lines have their own command.
        /// </summary>
        private bool CanExecuteDeleteCommand
        {
            get
            {
                bool result = false;

                if (SelectedStatementLine != null && !SelectedStatementLine.IsPosted && !SelectedStatementLine.HasChildren)
                {
                    result = true;
                }

                return result;
            }
        }

        public SimpleCommand<object, object> DeleteCommand { get; private set; }

        /// <summary>
        /// After confirmation, a line already stored (non-zero BankStatementTranID) is flagged
        /// IsDeleted, and SaveStatementCommand runs while the line is still in
        /// StatementLinesSource. A line never saved is simply dropped from the collection.
        /// Selection then moves to the row that took the deleted line's index. Example: deleting B
        /// at index 1 from A, B, C, D leaves A, C, D and selects C; deleting A at index 0 selects
        /// the new index 0.
        /// </summary>
        private void ExecuteDeleteCommand()
        {
            try
            {
                if (SelectedStatementLine != null && _messageBoxService.ShowYesNo("Are you sure you wish to remove this item?", CustomDialogIcons.Question) == CustomDialogResults.Yes)
                {
                    int currentRow = StatementLinesSource.IndexOf(SelectedStatementLine);
                    DOFinBankStatementTran lastItem = StatementLinesSource.Last();
                    int lastRow = StatementLinesSource.IndexOf(lastItem);
                    bool isLastLine = false;

                    if (SelectedStatementLine == lastItem)
                    {
                        isLastLine = true;
                    }

                    if (SelectedStatementLine.BankStatementTranID != 0)
                    {
                        SelectedStatementLine.IsDeleted = true;
                        SaveStatementCommand.Execute(true);
                    }

                    StatementLinesSource.Remove(SelectedStatementLine);

                    // Deleting the trailing line would leave no entry row, so AddNewLineCommand
                    // appends a fresh one instead of moving the selection.
                    if (isLastLine)
                    {
                        AddNewLineCommand.Execute(true);
                    }
                    else if (StatementLinesSource.Count >= 1)
                    {
                        if (currentRow == lastRow)
                        {
                            SelectedStatementLine = StatementLinesSource.Last();
                        }
                        else if (currentRow != 0)
                        {
                            SelectedStatementLine = StatementLinesSource[currentRow];
                        }
                        else
                        {
                            SelectedStatementLine = StatementLinesSource[0];
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                ExceptionHelper.CheckExceptionType(ex, typeof(GlobalException));

                _messageBoxService.ShowError(ex.Message);
                CurrentClientHelper.ClientAudit.LogException(ex, EventCategory.Cashbook);
            }
        }

        #endregion DeleteCommand

        #region DeleteChildLineCommand

        /// <summary>
        /// Checks the parent line, not the child. Any child of an unposted SelectedStatementLine
        /// may be removed, because selecting a child also sets SelectedStatementLine to its parent.
        /// </summary>
        private bool CanExecuteDeleteChildLineCommand
        {
            get
            {
                bool result = false;

                if (SelectedStatementLine != null && !SelectedStatementLine.IsPosted)
                {
                    result = true;
                }

                return result;
            }
        }

        public SimpleCommand<object, object> DeleteChildLineCommand { get; private set; }

        /// <summary>
        /// Finds the owning parent by reference and flags the child IsDeleted. If the child has
        /// been stored, only that one line is saved through SaveBankStatementTrans before it is
        /// removed from the parent's Children. The new child selection follows the same index rule
        /// as DeleteCommand, and SelectedStatementLine is reset to the parent at the end.
        /// </summary>
        private void ExecuteDeleteChildLineCommand()
        {
            try
            {
                if (SelectedChildStatementLine != null && _messageBoxService.ShowYesNo("Are you sure you wish to remove this item?", CustomDialogIcons.Question) == CustomDialogResults.Yes)
                {
                    DOFinBankStatementTran parent = GetParentLineFromChildLine();
                    int currentRow = parent.Children.IndexOf(SelectedChildStatementLine);
                    DOFinBankStatementTran lastItem = parent.Children.Last();
                    int lastRow = parent.Children.IndexOf(lastItem);
                    bool isLastLine = false;

                    if (SelectedChildStatementLine == lastItem)
                    {
                        isLastLine = true;
                    }

                    SelectedChildStatementLine.IsDeleted = true;
                    List<DOFinBankStatementTran> deleteChild = new List<DOFinBankStatementTran>();
                    deleteChild.Add(SelectedChildStatementLine);

                    if (SelectedChildStatementLine.BankStatementTranID != 0)
                    {
                        CurrentClientHelper.ClientFinancial.SaveBankStatementTrans(deleteChild);
                    }

                    parent.Children.Remove(SelectedChildStatementLine);
                    // Children is replaced with a deep clone, passing through null, so the parent
                    // ends up holding a new list instance instead of the one edited in place. The
                    // child selection below is taken from the cloned items.
                    List<DOFinBankStatementTran> temp = parent.Children.DeepClone();
                    parent.Children = null;
                    parent.Children = temp;

                    if (!isLastLine && parent.Children.Count >= 1)
                    {
                        if (currentRow == lastRow)
                        {
                            SelectedChildStatementLine = parent.Children.Last();
                        }
                        else if (currentRow > 0)
                        {
                            SelectedChildStatementLine = parent.Children[currentRow];
                        }
                        else
                        {
                            SelectedChildStatementLine = parent.Children[0];
                        }
                    }

                    SelectedStatementLine = parent;
                }
            }
            catch (Exception ex)
            {
                ExceptionHelper.CheckExceptionType(ex, typeof(GlobalException));

                _messageBoxService.ShowError(ex.Message);
                CurrentClientHelper.ClientAudit.LogException(ex, EventCategory.Cashbook);
            }
        }

        /// <summary>
        /// Scans only top-level lines flagged HasChildren and compares children by reference, so a
        /// deep-cloned copy of the selected child does not match. Returns null when no parent holds
        /// the selected child, and the last matching parent if several do.
        /// </summary>
        private DOFinBankStatementTran GetParentLineFromChildLine()
        {
            DOFinBankStatementTran result = null;

            var potentialParents = StatementLinesSource.Where(x => x.HasChildren);

            foreach (DOFinBankStatementTran parent in potentialParents)
            {
                List<DOFinBankStatementTran> children = parent.Children;

                if (children.Any(x => x == SelectedChildStatementLine))
                {
                    result = parent;
                }
            }

            return result;
        }

        #endregion DeleteChildLineCommand

        #region CloseOffCommand

        /// <summary>
        /// With no account selected this returns true. With an account selected, it is true only
        /// when at least one top-level line is tagged IsReconciled. Every line is visited on each
        /// query.
        /// </summary>
        private bool CanExecuteCloseOffCommand
        {
            get
            {
                bool result = true;

                //Check to try and desensitize the button, normal functionality is to display a messagebox as to why we can't close off
                if (SelectedBankAccount != null)
                {
                    bool itemReconciled = false;
                    
                    foreach (var item in StatementLinesSource)
                    {
                        if (item.IsReconciled)
                        {
                            itemReconciled = true;
                        }
                    }

                    result = itemReconciled;
                }

                return result;
            }
        }

        public SimpleCommand<object, object> CloseOffCommand { get; private set; }

        /// <summary>
        /// Runs the pre-close checks in this order: at least one reconciled line, a confirmation
        /// when Variance rounded to 2 places is not zero, a valid account number for Bank-type
        /// accounts, and a record lock on the GL account. It then asks for the close-off date and
        /// statement reference, and rejects a date earlier than any reconciled line. Only then does
        /// it hand over to CloseOffBankRec, whose finally block releases the lock.
        /// </summary>
        private void ExecuteCloseOffCommand()
        {
            try
            {
                bool okayToClose = true;
                
                if (!StatementLinesSource.Any(x => x.IsReconciled))
                {
                    _messageBoxService.ShowInformation("There aren't any bank statement lines lines tagged for reconciliation.");
                    okayToClose = false;
                }

                if (okayToClose)
                {
                    // Rounding to 2 places means a Variance of 0.004 counts as balanced and skips
                    // the warning, while 0.006 rounds to 0.01 and triggers the question.
                    if (Math.Round(Variance, 2) != Convert.ToDouble("0.0") && _messageBoxService.ShowYesNo("Bank Reconciliation does not balance. Are you sure you want to close this off now?", CustomDialogIcons.Warning) != CustomDialogResults.Yes)
                    {
                        okayToClose = false;
                    }

                    //validate account number
                    if (this._selectedBankAccount.BankAccount != null
                        && (int)this._selectedBankAccount.BankAccount.BankAccountTypeID == (int)BankAccountType.Bank
                        && !CurrentClientHelper.ClientFinancial.ValidateBankAccountNumber(this._selectedBankAccount.BankAccount.BankAccountNumber, this._selectedBankAccount.BankAccount.CountryID))
                    {
                        // Reached only for a Bank-type account whose number fails
                        // ValidateBankAccountNumber for its country. Returning here happens before
                        // the lock below is requested, so there is nothing to release.
                        _messageBoxService.ShowInformation(string.Format("Could not close off. The bank acount number {0} is not valid.", this._selectedBankAccount.BankAccount.BankAccountNumber));
                        return;
                    }

                    //Lock the account
                    bool ignore;
                    // LockAccount reports failure by returning a RecordLockException rather than
                    // throwing. That exception is wrapped in DORecordLockInfo with the
                    // CloseOffBankRec locking type and broadcast as "Common.RecordLocked".
                    RecordLockException exception = CommonFunctions.LockAccount(typeof(DOFinAccountGL).FullName, _selectedBankAccount.AccountID, this.CurrentClientHelper, false, out ignore);

                    if (exception != null)
                    {
                        okayToClose = false;
                        Mediator.Instance.NotifyColleagues<DORecordLockInfo>("Common.RecordLocked", new DORecordLockInfo(exception, RecordLockingType.CloseOffBankRec));
                    }
                    
                    if (okayToClose)
                    {
                        edVM = new EnterCloseOffDetailsViewModel();
                        edVM.DisplayName = "Enter Close Off Details.";
                        // The suggested close-off date is today when EndDate is still the
                        // open-ended MaximumDate, and EndDate itself otherwise.
                        edVM.Value.DataValue = EndDate == GlobalConstants.MaximumDate ? DateTime.Now : EndDate;
                        edVM.Description = "Close off date";

                        bool? result = _uiVisualizerService.ShowDialog("Common.GenericWindow", edVM);

                        if (result.HasValue && result.Value)
                        {
                            List<DOFinBankStatementTran> lines = StatementLinesSource.ToList().Where(x => x.IsReconciled).ToList();

                            foreach (var line in lines)
                            {
                                // Compares calendar dates only, so a reconciled line on the same
                                // day as the close-off date passes regardless of its time. The
                                // first earlier line stops the loop.
                                if (edVM.Value.DataValue.Date < line.TransactionDate.Date )
                                {
                                    _messageBoxService.ShowInformation("Close off date cannot be dated earlier than any of the associated transactions.");
                                    okayToClose = false;

                                    edVM.CanClose = okayToClose;
                                    break;
                                }
                            }

                            if (okayToClose)
                            {
                                CloseOffBankRec(edVM.Value.DataValue, edVM.BankStatementReference.DataValue);
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                ExceptionHelper.CheckExceptionType(ex, typeof(GlobalException));

                _messageBoxService.ShowError(ex.Message);
                CurrentClientHelper.ClientAudit.LogException(ex, EventCategory.Cashbook);
            }
        }

        /// <summary>
        /// Builds the reprint record for a finished close-off. The opening balance is the one in
        /// force before this close-off, passed in by CloseOffBankRec; the value is ClosingBalance
        /// rounded to 2 places; the report id and type come from the cached "Cashbook.BankRec"
        /// report. The record is saved as a first print before the user is offered a view, so it is
        /// stored whether or not they open it.
        /// </summary>
        private void CreateReprintReport(int recAuditNum, double reprintOpenBal)
        {
            DOFinReprintReport data = this.CurrentClientHelper.ClientFinancial.CreateReprintReport();
            data.Bankac = this.SelectedBankAccount.AccountCode;
            data.Bankname = this.SelectedBankAccount.Name;
            data.Bankref = string.Empty;
            data.Date = this.CloseOffDate;
            data.Detail = string.Empty;
            data.Openbal = reprintOpenBal;
            data.Value = Math.Round(this.ClosingBalance, 2);
            data.Audit = recAuditNum;
            data.Source = "Bank Rec";
            data.TransactionDate = this.CloseOffDate;
            data.BankAccountNumber = this.SelectedBankAccount.BankAccount.BankAccountNumber;

            DOReport reprintReport = this.CurrentClientHelper.ClientCommon.GetReportByFileNameCached("Cashbook.BankRec");

            data.ReportID = reprintReport.ReportID;
            data.Type = reprintReport.ReportType;
            reprintReport.DefaultTitle = "Bank Reconciliation";
            data.IsReprint = false;
            data.IsFirstPrint = true;

            this.CurrentClientHelper.ClientFinancial.SaveReprintReport(data);

            if (_messageBoxService.ShowYesNo("Would you like to view the statement?", CustomDialogIcons.Question) == CustomDialogResults.Yes)
            {
                Mediator.Instance.NotifyColleagues<DOFinReprintReport>("Report.ReprintReportMessage", data);
            }
        }        

        #endregion CloseOffCommand

        #region SplitCommand

        private bool _canExecuteSplitCommand;
        public static readonly PropertyChangedEventArgs _canExecuteSplitCommandEventArgs = InfObservableHelper.CreateArgs<CbBankRecViewModel>(x => x.CanExecuteSplitCommand);

        /// <summary>
        /// Only a posted line that is not yet reconciled can be split. The getter writes its result
        /// back through the setter, which raises PropertyChanged only when the value changes, so
        /// bindings on this property track each CanExecute query.
        /// </summary>
        public bool CanExecuteSplitCommand
        {
            get
            {
                bool result = false;

                if (SelectedStatementLine != null && SelectedStatementLine.IsPosted && !SelectedStatementLine.IsReconciled)
                {
                    result = true;
                }

                CanExecuteSplitCommand = result;
                return result;
            }
            set
            {
                //if no change return
                if (_canExecuteSplitCommand == value)
                {
                    return;
                }

                _canExecuteSplitCommand = value;
                NotifyPropertyChanged(_canExecuteSplitCommandEventArgs);
            }
        }

        public SimpleCommand<object, object> SplitCommand { get; private set; }

        /// <summary>
        /// Moves SplitAmount off a posted line into a new visible line, and keeps archived rows in
        /// StatementLinesSplitRef, which CloseOffBankRec saves later. Example: an original Debit of
        /// 500 split by 200 produces four changes. An archived Credit 200 row is created, a visible
        /// Debit 200 row is inserted above the original, an archived copy of the original keeps
        /// Debit 500, and the original drops to Debit 300. The visible lines therefore still total
        /// 500.
        /// </summary>
        private void ExecuteSplitCommand()
        {
            try
            {
                DOFinBankStatementTran originalRow = SelectedStatementLine;

                SplitVM.SelectedStatementLine = SelectedStatementLine;
                // Resetting SplitAmount makes each dialog start from zero instead of showing the
                // previous split's amount.
                SplitVM.SplitAmount.DataValue = 0;

                bool? result = true;

                result = _uiVisualizerService.ShowDialog("Common.GenericWindow", SplitVM);

                if (result.HasValue && result.Value)
                {
                    if(StatementLinesSplitRef == null)
                    {
                        StatementLinesSplitRef = new List<DOFinBankStatementTran>();
                    }

                    // A trailing line that is still completely blank is removed before
                    // AddNewLineCommand builds the split rows, and a fresh entry line is appended
                    // again at the end. A trailing line whose TransactionGLAccount is null is
                    // kept.
                    if (StatementLinesSource.Last().TransactionGLAccount != null &&
                        string.IsNullOrWhiteSpace(StatementLinesSource.Last().TransactionGLAccount.AccountCode) &&
                        StatementLinesSource.Last().Credit == 0 &&
                        StatementLinesSource.Last().Debit == 0 &&
                        string.IsNullOrWhiteSpace(StatementLinesSource.Last().Description) &&
                        string.IsNullOrWhiteSpace(StatementLinesSource.Last().Payee))
                    {
                        StatementLinesSource.Remove(StatementLinesSource.Last());
                    }

                    // Two rows are built: pass 1 is the archived offset and pass 2 is the visible
                    // new line. Each one is created by AddNewLineCommand at the end of the
                    // collection, then inserted at originalRow's index, which places it directly
                    // above the original.
                    for (int i = 1; i <= 2; i++)
                    {
                        AddNewLineCommand.Execute(true);

                        DOFinBankStatementTran splitRow = StatementLinesSource.Last();
                        StatementLinesSource.Remove(splitRow);
                        StatementLinesSource.Insert(StatementLinesSource.IndexOf(originalRow), splitRow);

                        splitRow.Reference = !string.IsNullOrWhiteSpace(originalRow.Reference) ? string.Format("Split-{0}", originalRow.Reference) : "Split";
                        splitRow.TransactionDate = originalRow.TransactionDate;
                        splitRow.TransactionGLAccountID = originalRow.TransactionGLAccountID;
                        splitRow.TransactionGLAccount = CurrentClientHelper.ClientFinancial.GetGLAccount(splitRow.TransactionGLAccountID);                        
                        splitRow.TaxGroupID = originalRow.TaxGroupID;
                        splitRow.IsPosted = true;
                        splitRow.IsReconciled = false;
                        splitRow.ImageForIsEditable = "/Resources/Images/Common/Lock.png";
                        splitRow.Payee = SplitVM.PayeeReference;
                        splitRow.TranAuditNum = originalRow.TranAuditNum;

                        // Pass 1 takes the side opposite the original (Credit for a debit line,
                        // Debit otherwise), is flagged IsSplitArchive, and leaves the grid for
                        // StatementLinesSplitRef. Pass 2 takes the same side as the original and
                        // stays visible.
                        if (i == 1)
                        {
                            if (originalRow.Debit != 0)
                            {
                                splitRow.Credit = SplitVM.SplitAmount.DataValue;
                            }
                            else
                            {
                                splitRow.Debit = SplitVM.SplitAmount.DataValue;
                            }

                            splitRow.IsSplitArchive = true;
                            StatementLinesSource.Remove(splitRow);
                            StatementLinesSplitRef.Add(splitRow);
                        }
                        else
                        {
                            if (originalRow.Debit != 0)
                            {
                                splitRow.Debit = SplitVM.SplitAmount.DataValue;
                            }
                            else
                            {
                                splitRow.Credit = SplitVM.SplitAmount.DataValue;
                            }

                            splitRow.IsSplitArchive = false;
                        }
                    }

                    //Original transaction
                    DOFinBankStatementTran tempRow = originalRow.DeepClone();
                    // The clone is taken before the original's amount is reduced below, so the
                    // archived copy keeps the full pre-split amount.
                    tempRow.IsSplitArchive = true;
                    tempRow.ReinitializeDOBase();
                    //Set the original reference after the ReinitializeDOBase where the reference is nulled
                    tempRow.Reference = string.Format("Split - Original");
                    StatementLinesSplitRef.Add(tempRow);
                    
                    // Debit is tested first, so a line with a non-zero Debit loses the split
                    // amount there, and any other line loses it from Credit.
                    if (originalRow.Debit != 0)
                    {
                        originalRow.Debit -= SplitVM.SplitAmount.DataValue;
                    }
                    else
                    {
                        originalRow.Credit -= SplitVM.SplitAmount.DataValue;
                    }

                    //Setup for allowing the end user to add another transaction
                    AddNewLineCommand.Execute(true);
                    // Sent with NotifyColleaguesAsync rather than NotifyColleagues, so this
                    // command does not wait for the "Cashbook.StatementLineRefresh" listeners.
                    Mediator.Instance.NotifyColleaguesAsync<bool>("Cashbook.StatementLineRefresh", true);
                }
            }
            catch (Exception ex)
            {
                ExceptionHelper.CheckExceptionType(ex, typeof(GlobalException));

                _messageBoxService.ShowError(ex.Message);
                CurrentClientHelper.ClientAudit.LogException(ex, EventCategory.Cashbook);
            }
        }

        #endregion SplitCommand

        #region DissectionCommand

        private bool _canExecuteDissectionCommand;
        public static readonly PropertyChangedEventArgs _canExecuteDissectionCommandEventArgs = InfObservableHelper.CreateArgs<CbBankRecViewModel>(x => x.CanExecuteDissectionCommand);

        /// <summary>
        /// Boils down to these conditions: a line is selected, it is not posted, it has a positive
        /// Debit or Credit, it is not a child (ParentStatementTranID is 0) and it has no children
        /// yet. The outer null test only lets the inner checks run for an unposted line. As with
        /// the split getter, the result is pushed through the setter to raise PropertyChanged.
        /// </summary>
        public bool CanExecuteDissectionCommand
        {
            get
            {
                //validation - not posted
                //validation - not parent transaction
                //validation - not a child transaction
                //validation - one of the amount columns is > 0
                bool result = false;

                var currentTran = SelectedStatementLine;

                //if debit or credit and is not child row
                if (currentTran == null || !currentTran.IsPosted)
                {
                    if (currentTran != null)
                    {
                        if (currentTran.Credit > 0 || currentTran.Debit > 0)
                        {
                            if (currentTran.ParentStatementTranID == 0 && !currentTran.HasChildren)
                            {
                                result = true;
                            }
                        }
                    }
                }

                CanExecuteDissectionCommand = result;
                return result;
            }
            set
            {
                //if no change return
                if (_canExecuteDissectionCommand == value)
                {
                    return;
                }

                _canExecuteDissectionCommand = value;
                NotifyPropertyChanged(_canExecuteDissectionCommandEventArgs);
            }
        }

        public SimpleCommand<object, object> DissectionCommand { get; private set; }

        /// <summary>
        /// Starts a dissection by giving the line one empty child that inherits the parent's bank
        /// account and edit image. The child's ParentStatementTranID is the parent's
        /// BankStatementTranID, which is 0 while the parent is unsaved. If the line being dissected
        /// is the trailing entry line, a new entry line is appended first so one always remains
        /// below it.
        /// </summary>
        private void ExecuteDissectionCommand()
        {
            try
            {
                var currentTran = SelectedStatementLine;
                
                if (currentTran == StatementLinesSource.Last())
                {
                    AddNewLineCommand.Execute(true);
                }

                if (currentTran.Children == null || currentTran.Children.Count == 0)
                {
                    currentTran.Children = new List<DOFinBankStatementTran>();

                    DOFinBankStatementTran child = CurrentClientHelper.ClientFinancial.CreateBankStatementTran(currentTran.GLBankAccount);
                    child.ParentStatementTranID = currentTran.BankStatementTranID;
                    child.GLBankAccountID = currentTran.GLBankAccountID;
                    child.GLBankAccount = currentTran.GLBankAccount;
                    child.HasChildren = false;
                    child.ImageForIsEditable = currentTran.ImageForIsEditable;
                    child.IsActive = true;
                    child.IsDeleted = false;
                    child.IsPosted = false;
                    child.IsReconciled = false;

                    currentTran.Children.Add(child);
                    currentTran.HasChildren = true;
                }

                int currentRow = StatementLinesSource.IndexOf(currentTran);
                // Removing and reinserting the same object at the same index makes the
                // ObservableCollection raise remove and add notifications. The grid therefore
                // rebuilds that row with its new children before focus is sent to the child grid
                // at that row index.
                StatementLinesSource.RemoveAt(currentRow);
                StatementLinesSource.Insert(currentRow, currentTran);
                Mediator.Instance.NotifyColleagues<int>("Cashbook.ChildStatementLineFocus", currentRow);
            }
            catch (Exception ex)
            {
                ExceptionHelper.CheckExceptionType(ex, typeof(GlobalException));

                _messageBoxService.ShowError(ex.Message);
                CurrentClientHelper.ClientAudit.LogException(ex, EventCategory.Cashbook);
            }
        }

        #endregion DissectionCommand

        #region AddChildLineCommand

        private bool CanExecuteAddChildLineCommand
        {
            get
            {
                return true;
            }
        }

        public SimpleCommand<object, object> AddChildLineCommand { get; private set; }

        /// <summary>
        /// Appends a fresh child created for the selected line's bank account. A new Children list
        /// is made whenever HasChildren is false, replacing any list already there, and HasChildren
        /// itself is not changed here. HandleRoundingErrors relies on this command to add its
        /// rounding line to SelectedStatementLine.
        /// </summary>
        private void ExecuteAddChildLineCommand()
        {
            try
            {
                DOFinBankStatementTran statementLine = SelectedStatementLine;
                
                DOFinBankStatementTran newChild = CurrentClientHelper.ClientFinancial.CreateBankStatementTran(statementLine.GLBankAccount);
                
                if (!statementLine.HasChildren)
                {
                    statementLine.Children = new List<DOFinBankStatementTran>();
                }

                statementLine.Children.Add(newChild);
            }
            catch (Exception ex)
            {
                ExceptionHelper.CheckExceptionType(ex, typeof(GlobalException));

                _messageBoxService.ShowError(ex.Message);
                CurrentClientHelper.ClientAudit.LogException(ex, EventCategory.Cashbook);
            }
        }

        #endregion AddChildLineCommand

        #region SelectTaxRegionsCommand

        private bool CanExecuteSelectTaxRegionsCommand
        {
            get
            {
                return true;
            }
        }

        public SimpleCommand<object, object> SelectTaxRegionsCommand { get; private set; }

        /// <summary>
        /// Lets the user pick a tax region for the selected line and checks it against the line's
        /// tax group. The region is compatible when any non-system rate in the group is in force on
        /// the transaction date (DateFrom and DateTo inclusive) and has a region containing the
        /// chosen one. Whatever the dialog result, the selection then moves on and the receipt and
        /// payment balances are refreshed.
        /// </summary>
        private void ExecuteSelectTaxRegionsCommand()
        {
            try
            {
                ManageTaxRegionsVM.ShowOKCancel = true;

                bool? result = _uiVisualizerService.ShowDialog("Common.GenericWindow", ManageTaxRegionsVM);

                if (result.HasValue && result.Value)
                {
                    if (ManageTaxRegionsVM.SelectedTaxRegion != null)
                    {
                        //Need to filter Tax Group Rates based on the currently selected tax group which is on the transaction
                        //Need to test each of these Tax Group Rates agains the selected tax region
                        //On success, need to stop the processing and allow assign ment of the selected tax region
                        //On fail, need to display a messagebox telling the end user that the selected tax region is not compatible with the selected tax group.

                        List<DOFinTaxGroupRate> rates = CurrentClientHelper.ClientFinancial.GetTaxGroupRates(SelectedStatementLine.TaxGroupID);
                        List<DOFinTaxRate> taxRates = CurrentClientHelper.ClientFinancial.GetTaxRates(false);

                        bool success = false;
                        foreach (DOFinTaxGroupRate rate in rates)
                        {
                            int groupRateTaxRateID = rate.TaxRateID;
                            DOFinTaxRate taxRate = taxRates.FirstOrDefault(x => x.FinTaxRateID == groupRateTaxRateID);

                            if (taxRate != null && !taxRate.IsSystem)
                            {
                                if (SelectedStatementLine.TransactionDate.CompareTo(taxRate.DateFrom) >= 0)
                                {
                                    if (SelectedStatementLine.TransactionDate.CompareTo(taxRate.DateTo) <= 0)
                                    {
                                        if (taxRate.TaxRegion != null && taxRate.TaxRegionID != 0)
                                        {
                                            if (CurrentClientHelper.ClientFinancial.IsTaxRegionContainedWithin(ManageTaxRegionsVM.SelectedTaxRegion.TaxRegionID, taxRate.TaxRegion))
                                            {
                                                success = true;
                                            }
                                        }
                                    }
                                }
                            }
                        }

                        bool messageToBeShown = true;
                        // The question is asked only when nothing matched and the line already has
                        // both a region and a tax group; answering No keeps the existing region. A
                        // line with no region yet takes the chosen one without a question, even
                        // when nothing matched.
                        if (!success && SelectedStatementLine.TaxRegion != null && SelectedStatementLine.TaxGroupID != 0)
                        {
                            List<DOFinTaxGroup> taxGroups = CurrentClientHelper.ClientFinancial.GetTaxGroups(false);
                            DOFinTaxGroup tg = taxGroups.SingleOrDefault(x => x.TaxGroupID == SelectedStatementLine.TaxGroupID);

                            string message = string.Format(@"The Tax Group {0} does not fall within the selected Tax Region. Are you sure you wish to use the selected Tax Region {1}?", tg.TaxGroup, ManageTaxRegionsVM.SelectedTaxRegion.TaxRegion);

                            if (_messageBoxService.ShowYesNo(message, CustomDialogIcons.Question) == CustomDialogResults.No)
                            {
                                messageToBeShown = false;
                            }
                        }

                        if (messageToBeShown)
                        {
                            // The region object comes from the full GetTaxRegions list, matched on
                            // TaxRegionID, rather than from the dialog's own selection object.
                            List<DOFinTaxRegion> taxRegions = CurrentClientHelper.ClientFinancial.GetTaxRegions();
                            SelectedStatementLine.TaxRegionID = ManageTaxRegionsVM.SelectedTaxRegion.TaxRegionID;
                            SelectedStatementLine.TaxRegion = taxRegions.FirstOrDefault(x => x.TaxRegionID == ManageTaxRegionsVM.SelectedTaxRegion.TaxRegionID);
                        }
                    }
                    else
                    {
                        _messageBoxService.ShowInformation("No tax region has been selected.");
                    }
                }

                // A completed trailing line (Debit plus Credit above zero) gets a new entry line
                // after it. Otherwise the selection steps to the next row, or stays on the last
                // one. Example: with 5 lines and row 2 selected, row 3 becomes selected; with row
                // 4 selected, Last() is selected again.
                if (SelectedStatementLine == StatementLinesSource.Last() && SelectedStatementLine.Debit + SelectedStatementLine.Credit > 0)
                {
                    AddNewLineCommand.Execute(true);
                }
                else
                {
                    int currentRow = StatementLinesSource.IndexOf(SelectedStatementLine);

                    if (StatementLinesSource.Count == 1 || StatementLinesSource.Count == currentRow + 1)
                    {
                        SelectedStatementLine = StatementLinesSource.Last();
                    }
                    else
                    {
                        SelectedStatementLine = StatementLinesSource.ElementAt(currentRow + 1);
                    }
                }

                Mediator.Instance.NotifyColleagues<bool>("Cashbook.RefreshBankRecReceiptBalance", false);
                Mediator.Instance.NotifyColleagues<bool>("Cashbook.RefreshBankRecPaymentBalance", false);
            }
            catch (Exception ex)
            {
                ExceptionHelper.CheckExceptionType(ex, typeof(GlobalException));

                _messageBoxService.ShowError(ex.Message);
                CurrentClientHelper.ClientAudit.LogException(ex, EventCategory.Cashbook);
            }
        }

        #endregion SelectTaxRegionsCommand

        #region GoToBankWebsiteCommand

        private bool CanExecuteGoToBankWebsiteCommand
        {
            get
            {
                //disable the button if the website string is blank
                return !string.IsNullOrWhiteSpace(this.SelectedBankWebsite);
            }
        }

        public SimpleCommand<object, object> GoToBankWebsiteCommand { get; private set; }

        /// <summary>
        /// Passes the account's website text straight to Process.Start, so the shell opens it with
        /// whatever handler is registered for it. Failures, such as having no handler, reach the
        /// catch and are shown as an error message.
        /// </summary>
        private void ExecuteGoToBankWebsiteCommand()
        {
            try
            {
                if (!string.IsNullOrWhiteSpace(SelectedBankWebsite))
                {
                    Process.Start(SelectedBankWebsite);
                }
            }
            catch (Exception ex)
            {
                ExceptionHelper.CheckExceptionType(ex, typeof(GlobalException));

                _messageBoxService.ShowError(ex.Message);
                CurrentClientHelper.ClientAudit.LogException(ex, EventCategory.Cashbook);
            }
        }

        #endregion GoToBankWebsiteCommand

        #region ReconcileAllCommand

        private bool CanExecuteReconcileAllCommand
        {
            get
            {
                return true;
            }
        }

        public SimpleCommand<object, object> ReconcileAllCommand { get; private set; }

        /// <summary>
        /// Tags every top-level line in StatementLinesSource as reconciled, including the trailing
        /// entry line. Dissection children are not touched.
        /// </summary>
        private void ExecuteReconcileAllCommand()
        {
            try
            {
                foreach (DOFinBankStatementTran tran in StatementLinesSource)
                {
                    tran.IsReconciled = true;
                }
            }
            catch (Exception ex)
            {
                ExceptionHelper.CheckExceptionType(ex, typeof(GlobalException));

                _messageBoxService.ShowError(ex.Message);
                CurrentClientHelper.ClientAudit.LogException(ex, EventCategory.Cashbook);
            }
        }

        #endregion ReconcileAllCommand

        #region UnreconcileAllCommand

        private bool CanExecuteUnreconcileAllCommand
        {
            get
            {
                return true;
            }
        }

        public SimpleCommand<object, object> UnreconcileAllCommand { get; private set; }

        /// <summary>
        /// Clears IsReconciled on every top-level line. With nothing tagged,
        /// CanExecuteCloseOffCommand becomes false while an account is selected.
        /// </summary>
        private void ExecuteUnreconcileAllCommand()
        {
            try
            {
                foreach (DOFinBankStatementTran tran in StatementLinesSource)
                {
                    tran.IsReconciled = false;
                }
            }
            catch (Exception ex)
            {
                ExceptionHelper.CheckExceptionType(ex, typeof(GlobalException));

                _messageBoxService.ShowError(ex.Message);
                CurrentClientHelper.ClientAudit.LogException(ex, EventCategory.Cashbook);
            }
        }

        #endregion UnreconcileAllCommand

        #region TransactionHistoryCommand

        /// <summary>
        /// Enabled only for a selected line with a non-zero TranAuditNum, which is the value handed
        /// to the history report.
        /// </summary>
        private bool CanExecuteTransactionHistoryCommand
        {
            get
            {
                return SelectedStatementLine != null && SelectedStatementLine.TranAuditNum != 0;
            }
        }

        public SimpleCommand<object, object> TransactionHistoryCommand { get; private set; }

        /// <summary>
        /// TransactionHistoryVM is created lazily and reused, so each run overwrites AuditNum
        /// before RunReportCommand executes.
        /// </summary>
        private void ExecuteTransactionHistoryCommand()
        {
            try
            {
                TransactionHistoryVM.AuditNum = SelectedStatementLine.TranAuditNum;
                TransactionHistoryVM.RunReportCommand.Execute(true);
            }
            catch (Exception ex)
            {
                ExceptionHelper.CheckExceptionType(ex, typeof(GlobalException));

                _messageBoxService.ShowError(ex.Message);
                CurrentClientHelper.ClientAudit.LogException(ex, EventCategory.Cashbook);
            }
        }

        #endregion TransactionHistoryCommand

        #region RemoveDissectionCommand

        private bool _canExecuteRemoveDissectionCommand;
        public static readonly PropertyChangedEventArgs _canExecuteRemoveDissectionCommandEventArgs = InfObservableHelper.CreateArgs<CbBankRecViewModel>(x => x.CanExecuteRemoveDissectionCommand);

        /// <summary>
        /// Mirrors CanExecuteDissectionCommand, except that the line must already have children. It
        /// must also be unposted, top-level and carry a positive Debit or Credit. The result is
        /// pushed through the setter to raise PropertyChanged.
        /// </summary>
        public bool CanExecuteRemoveDissectionCommand
        {
            get
            {
                //validation - not posted
                //validation - parent transaction
                //validation - not a child transaction
                //validation - one of the amount columns is > 0
                bool result = false;

                var currentTran = SelectedStatementLine;

                //if debit or credit and is not child row
                if (currentTran == null || !currentTran.IsPosted)
                {
                    if (currentTran != null)
                    {
                        if (currentTran.Credit > 0 || currentTran.Debit > 0)
                        {
                            if (currentTran.ParentStatementTranID == 0 && currentTran.HasChildren)
                            {
                                result = true;
                            }
                        }
                    }
                }

                CanExecuteRemoveDissectionCommand = result;
                return result;
            }
            set
            {
                //if no change return
                if (_canExecuteRemoveDissectionCommand == value)
                {
                    return;
                }

                _canExecuteRemoveDissectionCommand = value;
                NotifyPropertyChanged(_canExecuteRemoveDissectionCommandEventArgs);
            }
        }

        public SimpleCommand<object, object> RemoveDissectionCommand { get; private set; }

        /// <summary>
        /// Drops all children of the selected line in memory and puts a deep clone of the line back
        /// at the same index, so the grid receives a new row object without a child grid. Focus is
        /// then sent to that row index with "Cashbook.BankStatementNewLineFocus".
        /// </summary>
        private void ExecuteRemoveDissectionCommand()
        {
            try
            {
                DOFinBankStatementTran line = SelectedStatementLine;

                int currentRow = StatementLinesSource.IndexOf(line);
                StatementLinesSource.RemoveAt(currentRow);
                line.Children = null;
                line.HasChildren = false;
                StatementLinesSource.Insert(currentRow, line.DeepClone());
                Mediator.Instance.NotifyColleagues<int>("Cashbook.BankStatementNewLineFocus", currentRow);
            }
            catch (Exception ex)
            {
                ExceptionHelper.CheckExceptionType(ex, typeof(GlobalException));

                _messageBoxService.ShowError(ex.Message);
                CurrentClientHelper.ClientAudit.LogException(ex, EventCategory.Cashbook);
            }
        }

        #endregion RemoveDissectionCommand

        #region RowEditEndedCommand

        private bool CanExecuteRowEditEndedCommand
        {
            get
            {
                return true;
            }
        }

        public SimpleCommand<object, object> RowEditEndedCommand { get; private set; }

        /// <summary>
        /// Rounds the selected line's Credit and Debit to 2 decimal places once a row edit ends;
        /// for example, 10.456 becomes 10.46. Each value is parsed back from its own string form
        /// first, and Math.Round sends exact midpoints to the even digit.
        /// </summary>
        private void ExecuteRowEditEndedCommand()
        {
            try
            {
                double convert;

                if (double.TryParse(SelectedStatementLine.Credit.ToString(), out convert))
                {
                    SelectedStatementLine.Credit = Math.Round(convert, 2);
                }

                if (double.TryParse(SelectedStatementLine.Debit.ToString(), out convert))
                {
                    SelectedStatementLine.Debit = Math.Round(convert, 2);
                }
            }
            catch (Exception ex)
            {
                ExceptionHelper.CheckExceptionType(ex, typeof(GlobalException));

                _messageBoxService.ShowError(ex.Message);
                CurrentClientHelper.ClientAudit.LogException(ex, EventCategory.Cashbook);
            }
        }

        #endregion RowEditEndedCommand

        #region PreviewCommand

        private bool CanExecutePreviewCommand
        {
            get
            {
                return SelectedBankAccount != null;
            }
        }

        public SimpleCommand<object, object> PreviewCommand { get; private set; }

        /// <summary>
        /// Saves the statement first so the report reads the current lines, then sends the Bank
        /// Reconciliation report request with hidden parameters over
        /// "Report.LoadReportViewCustomMessage". Dates are written as yyyy-MM-dd HH:mm:ss.fff text.
        /// StartDate is the financial-year setting, and EndDate is MaximumDate when ShowAll is set
        /// and the screen's EndDate otherwise.
        /// </summary>
        private void ExecutePreviewCommand()
        {
            try
            {
                SaveStatementCommand.Execute(true);

                DateTime financialYear = this.CurrentApplicationSettingContext.System_FinancialYear;
                List<DOReportParameterClient> parameters = new List<DOReportParameterClient>();

                // ReportType is sent as the fixed value 7000, and the report file name matches the
                // one CreateReprintReport looks up.
                parameters.Add(new DOReportParameterClient() { Name = "ReportType", Value = Convert.ToString(7000), IsHidden = true });
                parameters.Add(new DOReportParameterClient() { Name = "ReportFileName", Value = "Cashbook.BankRec", IsHidden = true });
                parameters.Add(new DOReportParameterClient() { Name = "IsReprint", Value = "False", IsHidden = true });

                if (ShowAll)
                {
                    parameters.Add(new DOReportParameterClient() { Name = "ClosedDate", Value = null, IsHidden = true }); //closedate null to stop archived records being displayed
                    parameters.Add(new DOReportParameterClient() { Name = "StartDate", Value = financialYear.ToString("yyyy-MM-dd HH:mm:ss.fff"), IsHidden = true });
                    parameters.Add(new DOReportParameterClient() { Name = "EndDate", Value = GlobalConstants.MaximumDate.ToString("yyyy-MM-dd HH:mm:ss.fff"), IsHidden = true });
                }
                else
                {
                    parameters.Add(new DOReportParameterClient() { Name = "ClosedDate", Value = null, IsHidden = true }); //closedate null to stop archived records being displayed
                    parameters.Add(new DOReportParameterClient() { Name = "StartDate", Value = financialYear.ToString("yyyy-MM-dd HH:mm:ss.fff"), IsHidden = true });
                    parameters.Add(new DOReportParameterClient() { Name = "EndDate", Value = EndDate.ToString("yyyy-MM-dd HH:mm:ss.fff"), IsHidden = true });
                }

                // OpeningBalance is SelectedBankAccount.OpeningBalance rounded to 2 places, and
                // BankAccount shows the code and name separated by a colon.
                parameters.Add(new DOReportParameterClient() { Name = "OpeningBalance", Value = Math.Round(SelectedBankAccount.OpeningBalance, 2).ToString(), IsHidden = true });
                parameters.Add(new DOReportParameterClient() { Name = "BankAccount", Value = string.Format("{0} : {1}", SelectedBankAccount.AccountCode, SelectedBankAccount.Name), IsHidden = true });
                parameters.Add(new DOReportParameterClient() { Name = "Title", Value = "Bank Reconciliation", IsHidden = true });

                Mediator.Instance.NotifyColleagues<List<DOReportParameterClient>>("Report.LoadReportViewCustomMessage", parameters);
            }
            catch (Exception ex)
            {
                ExceptionHelper.CheckExceptionType(ex, typeof(GlobalException));

                _messageBoxService.ShowError(ex.Message);
                CurrentClientHelper.ClientAudit.LogException(ex, EventCategory.Cashbook);
            }
        }

        #endregion PreviewCommand

        #region EditFundsTransferCommand

        private bool _canExecuteEditFundsTransferCommand;
        public static readonly PropertyChangedEventArgs _canExecuteEditFundsTransferCommandEventArgs = InfObservableHelper.CreateArgs<CbBankRecViewModel>(x => x.CanExecuteEditFundsTransferCommand);

        /// <summary>
        /// True for an unposted line with a GL account when either the selected bank account or the
        /// line's account is not in the base currency. The result is pushed through the setter to
        /// raise PropertyChanged.
        /// </summary>
        public bool CanExecuteEditFundsTransferCommand
        {
            get
            {
                bool result = false;

                if (SelectedBankAccount != null
                    && SelectedStatementLine != null
                    && !SelectedStatementLine.IsPosted
                    && SelectedStatementLine.TransactionGLAccount != null)
                {
                    if (SelectedBankAccount.CurrencyID != this.CurrentApplicationSettingContext.System_BaseCurrency ||
                        SelectedStatementLine.TransactionGLAccount.CurrencyID != CurrentApplicationSettingContext.System_BaseCurrency)
                    {
                        result = true;
                    }
                }

                CanExecuteEditFundsTransferCommand = result;
                return result;
            }
            set
            {
                //if no change return
                if (this._canExecuteEditFundsTransferCommand == value)
                {
                    return;
                }

                this._canExecuteEditFundsTransferCommand = value;
                this.NotifyPropertyChanged(_canExecuteEditFundsTransferCommandEventArgs);
            }
        }

        public SimpleCommand<object, object> EditFundsTransferCommand { get; private set; }

        /// <summary>
        /// Opens the currency-difference funds transfer dialog on the selected line object itself.
        /// The dialog result is not read, so the outcome is whatever the dialog changed on that
        /// line.
        /// </summary>
        private void ExecuteEditFundsTransferCommand()
        {
            try
            {
                CbBankRecFundsTransferViewModel ftVM = new CbBankRecFundsTransferViewModel(FundsTransferType.CurrencyDifference);
                ftVM.TransactionLine = SelectedStatementLine;

                _uiVisualizerService.ShowDialog("Common.GenericWindow", ftVM);
            }
            catch (Exception ex)
            {
                ExceptionHelper.CheckExceptionType(ex, typeof(GlobalException));

                _messageBoxService.ShowError(ex.Message);
                this.CurrentClientHelper.ClientAudit.LogException(ex, EventCategory.Cashbook);
            }
        }

        #endregion EditFundsTransferCommand

        #endregion Cinch Simple Commands

        #region Properties

        #region CloseOffDate

        private DateTime _closeOffDate = DateTime.Now;
        public static readonly PropertyChangedEventArgs _closeOffDateEventArgs = InfObservableHelper.CreateArgs<CbBankRecViewModel>(x => x.CloseOffDate);

        /// <summary>
        /// Stores only the date part of what is assigned, although the field starts as DateTime.Now
        /// including its time. The no-change check compares the incoming value before truncation,
        /// so a value with a time of day still notifies even when its date equals the stored one.
        /// </summary>
        public DateTime CloseOffDate
        {
            get { return _closeOffDate; }
            set
            {
                //if no change return
                if (_closeOffDate == value)
                {
                    return;
                }

                _closeOffDate = value.Date;
                this.NotifyPropertyChanged(_closeOffDateEventArgs);
            }
        }

        #endregion CloseOffDate

        #region ManageTaxRegionsVM

        // Definition of ManageTaxRegionsViewModel
        private ManageTaxRegionsViewModel _manageTaxRegionsVM;

        // Variable name for ManageTaxRegionsViewModel
        public static readonly PropertyChangedEventArgs _manageTaxRegionsVMEventArgs = ObservableHelper.CreateArgs<ManageTaxGroupsViewModel>(x => x.ManageTaxRegionsVM);

        /// <summary>
        /// Gets or sets the ManageTaxRegionsViewModel value.
        /// </summary>
        public virtual ManageTaxRegionsViewModel ManageTaxRegionsVM
        {
            // Created on first read without raising PropertyChanged. Later reads return the same
            // instance, so the dialog's region selection persists between openings.
            get
            {
                if (_manageTaxRegionsVM == null)
                {
                    _manageTaxRegionsVM = new ManageTaxRegionsViewModel();
                }

                return _manageTaxRegionsVM;
            }

            set
            {
                // if no change return
                if (_manageTaxRegionsVM == value)
                {
                    return;
                }

                _manageTaxRegionsVM = value;
                NotifyPropertyChanged(_manageTaxRegionsVMEventArgs);
            }
        }

        #endregion ManageTaxRegionsVM

        #region SelectedChildStatementLine

        //Property used by the Dissection and Remove Dissection functionality
        private DOFinBankStatementTran _selectedChildStatementLine;

        // Variable name for SelectedChildStatementLine
        public static readonly PropertyChangedEventArgs _selectedChildStatementLineEventArgs = ObservableHelper.CreateArgs<CbBankRecViewModel>(x => x.SelectedChildStatementLine);

        /// <summary>
        /// Gets or sets the SelectedChildStatementLine value.
        /// </summary>
        public DOFinBankStatementTran SelectedChildStatementLine
        {
            get
            {
                return _selectedChildStatementLine;
            }

            // Each new child selection moves SelectedStatementLine to the child's parent, so
            // commands that check SelectedStatementLine act on that parent. A child found under no
            // top-level line leaves SelectedStatementLine null. The parent is assigned before this
            // property's own change event is raised.
            set
            {
                if (_selectedChildStatementLine == value)
                {
                    return;
                }

                _selectedChildStatementLine = value;

                //when selection is changed on a child line, set the SelectedStatementLine to the parent line
                SelectedStatementLine = GetParentLineFromChildLine();

                NotifyPropertyChanged(_selectedChildStatementLineEventArgs);
            }
        }

        #endregion SelectedChildStatementLine

        #region SplitVM

        // Definition of CbSplitStatementLineViewModel
        private CbSplitStatementLineViewModel _splitVM;

        // Variable name for CbSplitStatementLineViewModel
        public static readonly PropertyChangedEventArgs _splitVMEventArgs = ObservableHelper.CreateArgs<CbBankRecViewModel>(x => x.SplitVM);

        /// <summary>
        /// Gets or sets the CbSplitStatementLineViewModel value.
        /// </summary>
        public CbSplitStatementLineViewModel SplitVM
        {
            // Creates the split dialog model through the setter on first read, which raises
            // PropertyChanged once. The same instance is reused for every split.
            get
            {
                if (_splitVM == null)
                {
                    SplitVM = new CbSplitStatementLineViewModel();
                }

                return _splitVM;
            }

            set
            {
                // if no change return
                if (_splitVM == value)
                {
                    return;
                }

                _splitVM = value;
                NotifyPropertyChanged(_splitVMEventArgs);
            }
        }

        #endregion SplitVM

        #region TaxName

        // Definition of string
        private string _taxName;

        // Variable name for string
        public static readonly PropertyChangedEventArgs _taxNameEventArgs = ObservableHelper.CreateArgs<CbBankRecViewModel>(x => x.TaxName);

        /// <summary>
        /// Gets or sets the string value.
        /// </summary>
        public string TaxName
        {
            // Reads Financials_TaxName from the application settings on every get and overwrites
            // the field, so a value given to the setter lasts only until the next read.
            get
            {
                _taxName = CurrentApplicationSettingContext.Financials_TaxName;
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

        #endregion TaxName

        #region SelectedBankAccount

        // Definition of DOFinAccountGL
        private DOFinAccountGL _selectedBankAccount;

        // Variable name for DOFinAccountGL
        public static readonly PropertyChangedEventArgs _selectedBankAccountEventArgs = ObservableHelper.CreateArgs<CbBankRecViewModel>(x => x.SelectedBankAccount);

        /// <summary>
        /// Gets or sets the DOFinAccountGL value.
        /// </summary>
        public virtual DOFinAccountGL SelectedBankAccount
        {
            get
            {
                return _selectedBankAccount;
            }

            // After initialization, switching accounts first asks SetBankAccountWithLock for the
            // new account; a null result means it could not be taken. The current lines are then
            // saved if the account really changes, and a failed save shows a warning and cancels
            // the switch. An accepted account is stored, its DOFinAccountGL lock is released,
            // ShowExchangeRate follows its currency, and its lines are reloaded later on the
            // Dispatcher. CurrentBankAccount is updated on every path that passes the early
            // returns.
            set
            {
                if (_bankAccountsLoading)
                {
                    return;
                }

                // if no change return           
                if (_selectedBankAccount == value)
                {
                    return;
                }

                bool okToLoad = true;
                
                if (!_isLoading)
                {
                    DOFinAccountGL acc = CommonFunctions.SetBankAccountWithLock(value, _selectedBankAccount, CurrentClientHelper, CurrentUserSession, this.GetType().Name, false);
                    if (acc == null)
                    {
                        okToLoad = false;
                    }
                }

                if (!_isLoading && StatementLinesSource.Count > 0)
                {
                    if (okToLoad)
                    {
                        try
                        {
                            // Compares AccountID rather than references, so re-selecting a
                            // different object for the same account does not trigger a save.
                            if (_selectedBankAccount.AccountID != value.AccountID)
                            {
                                SaveStatementCommand.Execute(true);
                            }
                        }
                        catch (Exception ex)
                        {
                            _messageBoxService.ShowWarning(ex.Message);
                            okToLoad = false;
                        }
                    }
                }

                if (okToLoad == true)
                {
                    _selectedBankAccount = value;

                    if (_selectedBankAccount != null)
                    {
                        CurrentClientHelper.ClientAudit.ReleaseLockByType2(typeof(DOFinAccountGL).FullName, _selectedBankAccount.AccountID, this.CurrentUserSession.User.UserID);
                    }

                    NotifyPropertyChanged(_selectedBankAccountEventArgs);

                    if (_selectedBankAccount != null)
                    {
                        ShowExchangeRate = _selectedBankAccount.CurrencyID == this.CurrentApplicationSettingContext.System_BaseCurrency ? false : true;
                    }
                    // Queued at DataBind priority and checks _isLoading when it runs. During
                    // initialization this assignment happens inside the Loaded callback, which
                    // clears _isLoading before the queued work runs, so the first account's lines
                    // still load.
                    Dispatcher.CurrentDispatcher.BeginInvoke(new Action(() =>
                    {
                        if (!_isLoading)
                        {
                            GetStatementLines();
                        }
                    }), DispatcherPriority.DataBind, null);
                }
                else
                {
                    // A rejected account is first shown and then undone. The DataBind callback
                    // briefly stores the rejected value and notifies. The lower-priority
                    // ContextIdle callback runs afterwards, restores the old account and notifies
                    // again, so the bound selector re-reads and ends on the old account.
                    DOFinAccountGL oldAccount = _selectedBankAccount;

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

                CurrentBankAccount = _selectedBankAccount;
            }
        }

        #endregion SelectedBankAccount

        #region SelectedBankWebsite

        public static readonly PropertyChangedEventArgs _selectedBankWebsiteEventArgs = ObservableHelper.CreateArgs<CbBankRecViewModel>(x => x.SelectedBankWebsite);

        /// <summary>
        /// Derived from the selected account on every read. It is empty when no account is
        /// selected, which keeps GoToBankWebsiteCommand disabled.
        /// </summary>
        public string SelectedBankWebsite
        {
            get
            {
                if (this.SelectedBankAccount != null)
                {
                    return this.SelectedBankAccount.BankAccountWebsite;
                }

                return string.Empty;
            }
        }

        #endregion SelectedBankWebsite

        #region ShowQuantityAndUnits

        public static readonly PropertyChangedEventArgs _showQuantityAndUnitsEventArgs = ObservableHelper.CreateArgs<CbBankRecViewModel>(x => x.ShowQuantityAndUnits);

        /// <summary>
        /// Always reflects the Cashbook_ShowQuantityAndUnits setting, and the setter discards
        /// values. The view re-reads it when ShowHideQuanityUnitColumnsMessageSink raises the
        /// change event.
        /// </summary>
        public bool ShowQuantityAndUnits
        {
            get
            {
                return CurrentApplicationSettingContext.Cashbook_ShowQuantityAndUnits;
            }
            set
            {
                
            }
        }

        #endregion ShowQuantityAndUnits

        #region ShowRegionColumn

        public static readonly PropertyChangedEventArgs _showRegionColumnEventArgs = ObservableHelper.CreateArgs<CbBankRecViewModel>(x => x.ShowRegionColumn);

        /// <summary>
        /// Always reflects the Cashbook_ShowRegionColumn setting, and the setter discards values.
        /// The view re-reads it when ShowHideTaxRegionColumnsMessageSink raises the change event.
        /// </summary>
        public bool ShowRegionColumn
        {
            get
            {
                return CurrentApplicationSettingContext.Cashbook_ShowRegionColumn;
            }
            set
            {
                
            }
        }

        #endregion ShowRegionColumn

        #region StatementDescription

        // Definition of string
        private string _statementDescription;

        // Variable name for string
        public static readonly PropertyChangedEventArgs _statementDescriptionEventArgs = ObservableHelper.CreateArgs<CbBankRecViewModel>(x => x.StatementDescription);

        /// <summary>
        /// Gets or sets the string value.
        /// </summary>
        public string StatementDescription
        {
            // When the field is blank, the getter fills the selected line's empty Description with
            // its GL account name as a side effect, but still returns the field itself. Reading it
            // requires SelectedStatementLine to be set, and also its TransactionGLAccount when the
            // Description is blank.
            get
            {
                if (string.IsNullOrWhiteSpace(_statementDescription))
                {
                    if (string.IsNullOrWhiteSpace(SelectedStatementLine.Description))
                    {
                        SelectedStatementLine.Description = SelectedStatementLine.TransactionGLAccount.Name;
                    }
                }

                return _statementDescription;
            }

            set
            {
                if (_statementDescription == value)
                {
                    return;
                }

                _statementDescription = value;
                NotifyPropertyChanged(_statementDescriptionEventArgs);
            }
        }

        #endregion StatementDescription

        #region StatementAccountCode

        // Definition of string
        private string _statementAccountCode;

        // Variable name for string
        public static readonly PropertyChangedEventArgs _statementAccountCodeEventArgs = ObservableHelper.CreateArgs<CbBankRecViewModel>(x => x.StatementAccountCode);

        /// <summary>
        /// Gets or sets the string value.
        /// </summary>
        public string StatementAccountCode
        {
            // Always returns the selected line's GL account code and refreshes the field from it,
            // so SelectedStatementLine and its TransactionGLAccount must be set. The setter also
            // raises StatementDescription's change event, so the description is re-read after a
            // code change.
            get
            {
                _statementAccountCode = this.SelectedStatementLine.TransactionGLAccount.AccountCode;
                return _statementAccountCode;
            }

            set
            {
                if (_statementAccountCode == value)
                {
                    return;
                }

                _statementAccountCode = value;
                NotifyPropertyChanged(_statementAccountCodeEventArgs);
                NotifyPropertyChanged(_statementDescriptionEventArgs);
            }
        }

        #endregion StatementAccountCode

        #region ShowExchangeRate

        private bool _showExchangeRate;
        public static readonly PropertyChangedEventArgs _showExchangeRateEventArgs = ObservableHelper.CreateArgs<CbBankRecViewModel>(x => x.ShowExchangeRate);
        public bool ShowExchangeRate
        {
            get { return _showExchangeRate; }
            set
            {
                //if no change return
                if (_showExchangeRate == value)
                {
                    return;
                }

                _showExchangeRate = value;
                NotifyPropertyChanged(_showExchangeRateEventArgs);
            }
        }

        #endregion ShowExchangeRate

        #region ShowMultiCurrency

        private bool _showMultiCurrency;
        public static readonly PropertyChangedEventArgs _showMultiCurrencyEventArgs = ObservableHelper.CreateArgs<CbBankRecViewModel>(x => x.ShowMultiCurrency);
        public bool ShowMultiCurrency
        {
            // Queries the System.MultiCurrencyActive application setting on every read and
            // converts its text with Convert.ToBoolean, which accepts True or False in any case
            // and throws on other text. A value given to the setter lasts only until the next
            // read.
            get
            {
                _showMultiCurrency = Convert.ToBoolean(this.CurrentClientHelper.ClientSecurity.GetApplicationSetting("System.MultiCurrencyActive").Value);
                return _showMultiCurrency;
            }

            set
            {
                //if no change return
                if (_showMultiCurrency == value)
                {
                    return;
                }

                _showMultiCurrency = value;
                this.NotifyPropertyChanged(_showMultiCurrencyEventArgs);
            }
        }

        #endregion

        #region IsBusy

        private bool _isBusy = false;
        public static readonly PropertyChangedEventArgs _isBusyEventArgs = ObservableHelper.CreateArgs<CbBankRecViewModel>(x => x.IsBusy);
        /// <summary>
        /// Raises PropertyChanged on every assignment, even when the value is unchanged.
        /// GetStatementLines sets it before the background load and clears it when the load
        /// completes.
        /// </summary>
        public bool IsBusy
        {
            get { return _isBusy; }
            set
            {
                _isBusy = value;
                NotifyPropertyChanged(_isBusyEventArgs);
            }
        }

        #endregion IsBusy

        #region CurrentFilterText

        // Definition of string
        private string _currentFilterText;

        // Variable name for string
        public static readonly PropertyChangedEventArgs _currentFilterTextEventArgs = ObservableHelper.CreateArgs<CbBankRecViewModel>(x => x.CurrentFilterText);

        /// <summary>
        /// Gets or sets the string value.
        /// </summary>
        public string CurrentFilterText
        {
            get { return _currentFilterText; }
            set
            {
                if (_currentFilterText == value)
                {
                    return;
                }

                _currentFilterText = value;
                NotifyPropertyChanged(_currentFilterTextEventArgs);
            }
        }

        #endregion CurrentFilterText

        #region TransactionHistoryVM

        // Definition of TransactionHistoryViewModel
        private TransactionHistoryViewModel _transactionHistoryVM;

        // Variable name for TransactionHistoryViewModel
        public static readonly PropertyChangedEventArgs _transactionHistoryVMEventArgs = ObservableHelper.CreateArgs<CbBankRecViewModel>(x => x.TransactionHistoryVM);

        /// <summary>
        /// Gets or sets the TransactionHistoryViewModel value.
        /// </summary>
        public TransactionHistoryViewModel TransactionHistoryVM
        {
            get
            {
                if (_transactionHistoryVM == null)
                {
                    _transactionHistoryVM = new TransactionHistoryViewModel();
                }

                return _transactionHistoryVM;
            }

            set
            {
                // if no change return
                if (_transactionHistoryVM == value)
                {
                    return;
                }

                _transactionHistoryVM = value;
                NotifyPropertyChanged(_transactionHistoryVMEventArgs);
            }
        }

        #endregion TransactionHistoryVM

        #region IsDebitReadOnly

        // Definition of bool
        private bool _isDebitReadOnly;

        // Variable name for bool
        public static readonly PropertyChangedEventArgs _isDebitReadOnlyEventArgs = InfObservableHelper.CreateArgs<CbBankRecViewModel>(x => x.IsDebitReadOnly);

        /// <summary>
        /// Gets or sets the bool value.
        /// </summary>
        public bool IsDebitReadOnly
        {
            // Set together with IsCreditReadOnly by StatementLineTransactionAccountChanged. Both
            // are true while the edited line's account is a bank account in a different currency
            // from the selected bank account, and they apply screen-wide rather than per line.
            get
            {
                return _isDebitReadOnly;
            }

            set
            {
                // if no change return
                if (_isDebitReadOnly == value)
                {
                    return;
                }

                _isDebitReadOnly = value;
                NotifyPropertyChanged(_isDebitReadOnlyEventArgs);
            }
        }

        #endregion IsDebitReadOnly

        #region IsCreditReadOnly

        // Definition of bool
        private bool _isCreditReadOnly;

        // Variable name for bool
        public static readonly PropertyChangedEventArgs _isCreditReadOnlyEventArgs = InfObservableHelper.CreateArgs<CbBankRecViewModel>(x => x.IsCreditReadOnly);

        /// <summary>
        /// Gets or sets the bool value.
        /// </summary>
        public bool IsCreditReadOnly
        {
            get
            {
                return _isCreditReadOnly;
            }

            set
            {
                // if no change return
                if (_isCreditReadOnly == value)
                {
                    return;
                }

                _isCreditReadOnly = value;
                NotifyPropertyChanged(_isCreditReadOnlyEventArgs);
            }
        }

        #endregion IsCreditReadOnly

        #region ClosedAuditNum

        // Definition of int
        private int _closedAuditNum;

        // Variable name for int
        public static readonly PropertyChangedEventArgs _closedAuditNumEventArgs = InfObservableHelper.CreateArgs<CbBankRecViewModel>(x => x.ClosedAuditNum);

        /// <summary>
        /// Gets or sets the int value.
        /// </summary>
        public int ClosedAuditNum
        {
            // Holds the audit number returned by the last successful close-off and stays unchanged
            // when a close-off fails.
            get
            {
                return _closedAuditNum;
            }

            set
            {
                // if no change return
                if (_closedAuditNum == value)
                {
                    return;
                }

                _closedAuditNum = value;
                NotifyPropertyChanged(_closedAuditNumEventArgs);
            }
        }

        #endregion ClosedAuditNum

        #endregion Properties

        #region Methods

        #region InitializeViewModel

        /// <summary>
        /// Loads bank accounts, branches and tax groups, then asks SearchSetBankAccountWithLock for
        /// an account from BankAccounts that it can lock. _bankAccountsLoading is cleared just
        /// before the assignment so the SelectedBankAccount setter accepts it. With no lockable
        /// account, the user is told and the workspace is closed. It runs from the constructor's
        /// Loaded-priority callback while _isLoading is still true.
        /// </summary>
        public void InitializeViewModel()
        {
            GetAllBankAccountsFromDatabase();
            Branches = new ObservableCollection<DOLookupExternal>(CurrentClientHelper.ClientLookup.GetLookupExternalsCached(LookupExternal.Branch, false));
            TaxGroupsAll = new ObservableCollection<DOFinTaxGroup>(CurrentClientHelper.ClientFinancial.GetTaxGroups(false));

            DOFinAccountGL account = CommonFunctions.SearchSetBankAccountWithLock(BankAccounts, null, CurrentClientHelper, CurrentUserSession, this.GetType().Name, true);
            _bankAccountsLoading = false;

            if (account != null)
            {
                SelectedBankAccount = account;
            }
            else
            {
                _messageBoxService.ShowInformation("All bank accounts are currently locked by another user(s)");
                ((SimpleCommand<object, object>)CloseWorkSpaceCommand).Execute(true);
            }

            UpdateLineNumberStatus();
        }

        #endregion InitializeViewModel

        /// <summary>
        /// The Financials.CtlLnkRounding setting holds a GL account ID as text, and Convert.ToInt32
        /// throws if that text is not a whole number.
        /// </summary>
        public DOFinAccountGL GetRoundingAccount()
        {
            int rounding = Convert.ToInt32(CurrentClientHelper.ClientSecurity.GetApplicationSetting("Financials.CtlLnkRounding").Value);
            DOFinAccountGL account = this.CurrentClientHelper.ClientFinancial.GetGLAccount(rounding);
            return account;
        }

        #region IsParentValid

        /// <summary>
        /// Checks that a dissected line's children add up to it. Each child contributes Credit
        /// minus Debit, negated for a debit parent, plus its tax component unless its TaxMode is
        /// Exclusive; zero-value children are skipped and not counted. The line is valid, and
        /// IsValid is set, only when the totals agree to 2 places and at least two children carry a
        /// value. Example: a Debit 100 parent with exclusive children Debit 60 and Debit 40 gives
        /// 100 over two children, so the result is true.
        /// </summary>
        public bool IsParentValid(DOFinBankStatementTran parent, out bool isEqual, out bool isMultiLine)
        {
            decimal parentTotal = Convert.ToDecimal("0.0");
            decimal childrenTotal = Convert.ToDecimal("0.0");
            int validChildren = 0;
            // Ties, including a line whose Debit and Credit are both 0, count as a debit parent.
            bool isCredit = (parent.Credit > parent.Debit);
            parentTotal = isCredit ? Convert.ToDecimal(parent.Credit) : Convert.ToDecimal(parent.Debit);

            if (parent.Children != null)
            {
                decimal childValue;
                foreach (DOFinBankStatementTran child in parent.Children)
                {
                    childValue = Convert.ToDecimal(child.Credit) - Convert.ToDecimal(child.Debit);

                    if (!isCredit)
                    {
                        childValue = childValue * -1;
                    }

                    if (childValue != 0)
                    {
                        if (child.TaxMode == TaxModeType.Exclusive)
                        {
                            childrenTotal += childValue;
                        }
                        else
                        {
                            childrenTotal += childValue + GetTheTaxComponent(child);
                        }

                        validChildren += 1;
                    }
                }
            }

            isEqual = Math.Round(childrenTotal, 2) == Math.Round(parentTotal, 2);

            // The rounding pass acts only when the totals differ. If it succeeds it also appends a
            // rounding child, which validChildren below does not count.
            isEqual = HandleRoundingErrors(isEqual, parentTotal, childrenTotal, isCredit);


            isMultiLine = validChildren > 1;
            parent.IsValid = (isEqual) ? isMultiLine : false;

            if (isEqual)
            {
                return isMultiLine;
            }

            return false;
        }

        #endregion IsParentValid

        #region HandleRoundingErrors

        /// <summary>
        /// Accepts totals that differ by less than a cent by nudging the children total half a cent
        /// up, then half a cent down, and comparing at 2 places. On a match it adds a child to
        /// SelectedStatementLine through AddChildLineCommand, selects it, and posts 0.01 or -0.01
        /// on the parent's side to the rounding account with the Exempt tax group. Example: parent
        /// 100.00 with children 99.994 becomes 99.999, which rounds to 100.00, so a 0.01 line is
        /// added. Children of 100.006 match only at 100.001, giving -0.01.
        /// </summary>
        public bool HandleRoundingErrors(bool isEqual, decimal parentTotal, decimal childrenTotal, bool isCredit)
        {
            if (!isEqual)
            {
                decimal roundingTolerance = Convert.ToDecimal(0.005);
                double signCorrectionToApply = 0.01;

                isEqual = Math.Round(childrenTotal + roundingTolerance, 2) == Math.Round(parentTotal, 2);
                if (!isEqual)
                {
                    signCorrectionToApply = -0.01;
                    isEqual = Math.Round(childrenTotal - roundingTolerance, 2) == Math.Round(parentTotal, 2);
                }

                if (isEqual == true)
                {
                    //add a child line and assign the rounding error to it
                    this.AddChildLineCommand.Execute(true);
                    this.SelectedChildStatementLine = SelectedStatementLine.Children.LastOrDefault();
                    
                    if (isCredit)
                    {
                        this.SelectedChildStatementLine.Credit = signCorrectionToApply;
                    }
                    else
                    {
                        this.SelectedChildStatementLine.Debit = signCorrectionToApply;
                    }
                    this.SelectedChildStatementLine.Description = "Rounding (Control)";
                    // The exempt tax group is found by an exact match of its display name against
                    // the text Exempt.
                    DOFinTaxGroup exemptTaxGroup = TaxGroups.FirstOrDefault(x => x.TaxGroup == "Exempt");

                    this.SelectedChildStatementLine.TaxGroupID = exemptTaxGroup.TaxGroupID;
                    this.SelectedChildStatementLine.TransactionGLAccount = this.GetRoundingAccount();
                    this.SelectedChildStatementLine.Code = this.SelectedChildStatementLine.TransactionGLAccount.AccountCode;
                    this.SelectedChildStatementLine.IsRounding = true;
                }
            }

            return isEqual;
        }

        #endregion HandleRoundingErrors

        #region GetStatementLines

        /// <summary>
        /// Loads lines only when AllowGetStatementLines is set and the screen is not closing. The
        /// fetch runs on a background worker, and the completion callback replaces
        /// StatementLinesSource with a new collection, renumbers it, appends the entry line and
        /// recalculates the closing balance before clearing IsBusy. When loading is not allowed,
        /// only an entry line is appended.
        /// </summary>
        public void GetStatementLines()
        {
            if (AllowGetStatementLines && !IsClosing)
            {
                IsBusy = true;

                new BackgroundTaskManager<List<DOFinBankStatementTran>, List<DOFinBankStatementTran>>(
                    (args) =>
                    {
                        return GetStatementLinesSynchronous();
                    },
                    (result) =>
                    {
                        StatementLinesSource = new ObservableCollection<DOFinBankStatementTran>(result);
                        UpdateLineNumberStatus();

                        AddNewLineCommand.Execute(true);

                        CalculateStatementClosingBalanceAsync(this.SelectedBankAccount.BankAccount.OpeningBankRecBal);

                        IsBusy = false;
                    }).RunBackgroundTask();
            }
            else
            {
                this.AddNewLineCommand.Execute(true);
            }
        }

        /// <summary>
        /// Fetches the account's current statement lines dated up to EndDate and drops split
        /// archive rows, so lines archived by ExecuteSplitCommand never reappear in the grid.
        /// </summary>
        public List<DOFinBankStatementTran> GetStatementLinesSynchronous()
        {
            var tempLines = CurrentClientHelper.ClientFinancial.GetBankStatementCurrentByTransactionDateTo(SelectedBankAccount, EndDate).Where(x => x.IsSplitArchive == false).ToList();
            return tempLines;
        }

        #endregion GetStatementLines

        #region StatementLineTransactionAccountChanged

        /// <summary>
        /// Called when a line's GL account changes. If the new account is a bank account in a
        /// different currency from the selected bank account, Debit and Credit become read-only.
        /// Then, at ContextIdle priority after pending binding work, the funds transfer dialog
        /// opens and a new entry line is appended.
        /// </summary>
        public void StatementLineTransactionAccountChanged(DOFinBankStatementTran tran)
        {
            //On change of an account, check to see if the assigned account is a foreign currency bank account
            SetLatestCurrencyRate(tran);

            //On change of an account, check to see if the account is a bank account but the bankaccount is set to a different currency, need to display a messagebox asking the end user if they intend to do a funds transfer
            bool isFundsTransfer = IsTransactionLineForeignFundsTransfer(tran);
            IsDebitReadOnly = isFundsTransfer;
            IsCreditReadOnly = isFundsTransfer;

            Dispatcher.CurrentDispatcher.BeginInvoke(new Action(() =>
            {
                if (isFundsTransfer)
                {
                    this.EditFundsTransferCommand.Execute(true);
                    this.AddNewLineCommand.Execute(true);
                }
            }), DispatcherPriority.ContextIdle, null);
        }

        #endregion StatementLineTransactionAccountChanged

        #region StatementLineTransactionDateChanged

        public void StatementLineTransactionDateChanged(DOFinBankStatementTran tran)
        {
            //On change of an account, check to see if the assigned account is a foreign currency bank account
            SetLatestCurrencyRate(tran);
        }

        #endregion StatementLineTransactionDateChanged

        #region SetLatestCurrencyRate

        public void SetLatestCurrencyRate(DOFinBankStatementTran tran)
        {
            if (tran != null)
            {
                if (tran.TransactionGLAccount != null)
                {
                    int tranCurrency = tran.TransactionGLAccount.CurrencyID;
                    int compCurrency = CurrentApplicationSettingContext.System_BaseCurrency;

                    if (tranCurrency != compCurrency)
                    {
                        
                    }
                }
            }
        }

        #endregion SetLatestCurrencyRate

        #region DoLockOutDateCheck

        /// <summary>
        /// Returns true when the line is locked out, meaning the financial client's
        /// DoLockOutDateCheck threw a ValidationException; its message is shown unless silent is
        /// set. Returns false while the screen is closing or for a null line. Any other exception
        /// type passes to the caller.
        /// </summary>
        public bool DoLockOutDateCheck(DOFinBankStatementTran tran, bool silent)
        {
            bool result = false;

            if (IsClosing)
            {
                return result;
            }

            if (tran != null)
            {
                if (tran.TransactionDate != null)
                {
                    try
                    {
                        this.CurrentClientHelper.ClientFinancial.DoLockOutDateCheck(tran);
                    }
                    catch (ValidationException ex)
                    {
                        if (!silent)
                        {
                            _messageBoxService.ShowInformation(ex.Message);
                        }

                        result = true;
                    }
                }
            }

            return result;
        }

        #endregion DoLockOutDateCheck

        #region CalculateStatementClosingBalanceASync

        /// <summary>
        /// Sums the closing balance on a background worker, starting from the account's
        /// OpeningBankRecBal, and assigns ClosingBalance rounded to 2 places when the work
        /// completes.
        /// </summary>
        public virtual void CalculateStatementClosingBalanceAsync()
        {
            new BackgroundTaskManager<double, double>(
                (args) =>
                {
                    return CalculateStatementClosingBalance(SelectedBankAccount.BankAccount.OpeningBankRecBal);
                },
                (result) =>
                {
                    ClosingBalance = Math.Round(result, 2);
                }) { WorkerArgument = 0.00 }.RunBackgroundTask();
        }

        #endregion CalculateStatementClosingBalanceAsync

        #region CalculateStatementClosingBalance

        /// <summary>
        /// Starts from the account's opening reconciliation balance and applies only reconciled
        /// top-level lines, subtracting Debit and adding Credit. Example: an opening 1000 with
        /// reconciled Credit 250 and Debit 100 gives 1150; unreconciled lines and dissection
        /// children are ignored. SelectableDateStart is reset as a side effect.
        /// </summary>
        public double CalculateStatementClosingBalance()
        {
            double closingBalance = SelectedBankAccount.BankAccount.OpeningBankRecBal;

            //Important - for timeframe calculation we need to calculate the previous balance from the very initial transaction date, hence set the selectable date start to minimum date
            SelectableDateStart = GlobalConstants.MinimumDate;

            foreach (DOFinBankStatementTran item in this.StatementLinesSource)
            {
                if (item.IsReconciled)
                {
                    closingBalance -= item.Debit;
                    closingBalance += item.Credit;
                }
            }

            return closingBalance;
        }

        #endregion CalculateStatementClosingBalance

        #region UpdateStatementLinesSource

        /// <summary>
        /// Re-raises PropertyChanged for StatementLinesSource without replacing the collection, so
        /// bindings re-read it, and then renumbers the lines.
        /// </summary>
        public void UpdateStatementLinesSource()
        {
            NotifyPropertyChanged(_statementLinesSourceEventArgs);
            UpdateLineNumberStatus();
        }

        #endregion UpdateStatementLinesSource

        #region IsTransactionLineForeignFundsTransfer

        /// <summary>
        /// True only when the line's GL account is linked to a bank account whose currency differs
        /// from the selected bank account's. SelectedBankAccount must be set whenever that link
        /// exists.
        /// </summary>
        public bool IsTransactionLineForeignFundsTransfer(DOFinBankStatementTran tran)
        {
            bool result = false;

            if (tran.TransactionGLAccount != null)
            {
                if (tran.TransactionGLAccount.BankAccount != null)
                {
                    if (tran.TransactionGLAccount.CurrencyID != this.SelectedBankAccount.CurrencyID)
                    {
                        result = true;
                    }
                }
            }

            return result;
        }

        #endregion IsTransactionLineForeignFundsTransfer

        #region GetNextStatementLineDate

        /// <summary>
        /// Suggests a date for a new line: the latest TransactionDate among unposted lines that
        /// have a real date. It falls back to now when there is at most one line or no line
        /// qualifies, and it is capped at EndDate unless ShowAll is set. Example: unposted lines on
        /// days 3 and 7 of a month give day 7; with EndDate on day 5 and ShowAll off, day 5 is
        /// returned.
        /// </summary>
        public DateTime GetNextStatementLineDate()
        {
            DateTime result = System.DateTime.Now;

            // More than one line is required because GetStatementLines always ends the list with
            // an appended entry line.
            if (this.StatementLinesSource != null && this.StatementLinesSource.Count > 1)
            {
                var data = StatementLinesSource.Where(x => !x.IsPosted && x.TransactionDate != GlobalConstants.MinimumDate);
                
                var previousLine = data.OrderBy(x => x.TransactionDate).LastOrDefault();
                
                if (previousLine != null)
                {
                    result = previousLine.TransactionDate;
                }
            }

            if (!this.ShowAll && result > this.EndDate)
            {
                result = this.EndDate;
            }
            
            return result;
        }

        #endregion GetNextStatementLineDate

        #endregion Methods

        #region Private Methods

        #region CloseOffBankRec

        /// <summary>
        /// Performs the close-off under a modal progress window. The worker prepares the lines,
        /// saves any split archive rows, and asks the financial client to close off all lines with
        /// the chosen date and reference. On success it reads the account's previous opening
        /// reconciliation balance for the report, then makes ClosingBalance the new opening balance
        /// and saves it with the last statement date. Worker errors are rethrown after the window
        /// closes, and the DOFinAccountGL lock is released in every case.
        /// </summary>
        private void CloseOffBankRec(DateTime selectedCloseOffDate, string bankStatementReference)
        {
            try
            {
                Boolean success = false;
                int recAuditNum = 0;
                // CloseOffDate and LastStatementDate are set before the worker runs. CloseOffDate
                // also dates the reprint record, and LastStatementDate is copied onto the reloaded
                // account before it is saved.
                this.CloseOffDate = selectedCloseOffDate;
                double reprintOpenBal = 0;
                SelectedBankAccount.BankAccount.LastStatementDate = this.CloseOffDate;

                IProgressContext pc = _uiVisualizerService.CreateProgressWindow("Common.ProgressDialog", this);
                pc.UpdateIndeterminate(true);
                pc.UpdateStatus(string.Format("Closing Statement{0}Please wait ...", Environment.NewLine));

                pc.StartJob(
                 new ProgressWorkerDelegate(delegate
                 {
                     PrepareStatementLinesForSaving();

                     if (StatementLinesSplitRef != null && StatementLinesSplitRef.Count > 0)
                     {
                         CurrentClientHelper.ClientFinancial.SaveBankStatementTrans(StatementLinesSplitRef);
                     }


                     if (this.CurrentClientHelper.ClientFinancial.CloseOffBankRec(StatementLinesSource.ToList(), selectedCloseOffDate, out recAuditNum, bankStatementReference))
                     {
                         success = true;

                         // The account is reloaded so that the stored opening balance read here is
                         // the pre-close figure. Both the reloaded copy and SelectedBankAccount
                         // then take ClosingBalance as their new opening balance.
                         DOFinAccountGL account = this.CurrentClientHelper.ClientFinancial.GetGLAccount(SelectedBankAccount.AccountID);
                         reprintOpenBal = account.BankAccount.OpeningBankRecBal;

                         SelectedBankAccount.BankAccount.OpeningBankRecBal = ClosingBalance;
                         account.BankAccount.OpeningBankRecBal = ClosingBalance;
                         account.BankAccount.LastStatementDate = SelectedBankAccount.BankAccount.LastStatementDate;
                         CurrentClientHelper.ClientFinancial.SaveBankAccount(account.BankAccount);
                     }
                 }), true);

                pc.ShowDialog();

                if (pc.Error != null)
                {
                    throw pc.Error;
                }

                if (success)
                {
                    this.ClosedAuditNum = recAuditNum;

                    CreateReprintReport(recAuditNum, reprintOpenBal);
                }
                else
                {
                    _messageBoxService.ShowError("An error occurred. See Audit Trail for details.");
                }

                // Sent whether or not the close-off succeeded.
                // RefreshBankRecTransactionsMessageSink below handles this message by reloading
                // the lines and the bank account.
                Mediator.Instance.NotifyColleagues<bool>("Cashbook.RefreshBankRecTransactions", true);
            }
            finally
            {
                if (_selectedBankAccount != null)
                {
                    CurrentClientHelper.ClientAudit.ReleaseLockByType2(typeof(DOFinAccountGL).FullName, _selectedBankAccount.AccountID, this.CurrentUserSession.User.UserID);
                }
            }
        }

        #endregion CloseOffBankRec

        #endregion Private Methods

        #region Overrides

        /// <summary>
        /// Releases both locks keyed on the selected account when the workspace is disposed: the
        /// one named "Financial.BankRecAccountLock" plus this class name, and the DOFinAccountGL
        /// lock. Failures are logged under the Common category but not shown, so disposal
        /// continues.
        /// </summary>
        protected override void OnDispose()
        {
            base.OnDispose();

            try
            {
                if (_selectedBankAccount != null)
                {
                    CurrentClientHelper.ClientAudit.ReleaseLockByType2("Financial.BankRecAccountLock" + this.GetType().Name, _selectedBankAccount.AccountID, this.CurrentUserSession.User.UserID);

                    CurrentClientHelper.ClientAudit.ReleaseLockByType2(typeof(DOFinAccountGL).FullName, _selectedBankAccount.AccountID, this.CurrentUserSession.User.UserID);
                }
            }
            catch (Exception exc)
            {
                ExceptionHelper.CheckExceptionType(exc, typeof(GlobalException));
                CurrentClientHelper.ClientAudit.LogException(exc, EventCategory.Common);
            }
        }

        #endregion Overrides

        #region Messages and Notifications

        #region RefreshBankRecTransactions

        /// <summary>
        /// Reloads the statement lines and the bank account whenever any sender posts this message,
        /// including CloseOffBankRec.
        /// </summary>
        [MediatorMessageSink("Cashbook.RefreshBankRecTransactions")]
        private void RefreshBankRecTransactionsMessageSink(bool dummy)
        {
            GetStatementLines();
            RefreshBankAccount();
        }

        #endregion RefreshBankRecTransactions

        #region ShowHideQuanityUnitColumns

        /// <summary>
        /// Raises ShowQuantityAndUnits' change event so the view re-reads the setting.
        /// </summary>
        [MediatorMessageSink("Cashbook.ShowHideQuantityColumns")]
        private void ShowHideQuanityUnitColumnsMessageSink(bool dummy)
        {
            NotifyPropertyChanged(_showQuantityAndUnitsEventArgs);
        }

        #endregion ShowHideQuanityUnitColumns

        #region ShowHideTaxRegionColumns

        /// <summary>
        /// Raises ShowRegionColumn's change event so the view re-reads the setting.
        /// </summary>
        [MediatorMessageSink("Cashbook.ShowHideTaxRegionColumns")]
        private void ShowHideTaxRegionColumnsMessageSink(bool dummy)
        {
            NotifyPropertyChanged(_showRegionColumnEventArgs);
        }

        #endregion ShowHideTaxRegionColumns

        #region SaveBankRecTransactions

        /// <summary>
        /// Lets other views ask this screen to save its lines through SaveStatementCommand.
        /// </summary>
        [MediatorMessageSink("Cashbook.SaveBankRecTransactions")]
        private void Cashbook_SaveBankRecTransactionsMessageSink(bool dummy)
        {
            SaveStatementCommand.Execute(true);
        }

        #endregion SaveBankRecTransactions

        #region Cashbook_InsertValidatedBankRecTransLine

        /// <summary>
        /// Runs IsParentValid only for its effects on the posted line: setting IsValid, and
        /// possibly adding a rounding child through HandleRoundingErrors. Both output flags are
        /// discarded.
        /// </summary>
        [MediatorMessageSink("Cashbook.InsertValidatedBankRecTransLine")]
        private void Cashbook_InsertValidatedBankRecTransLine(DOFinBankStatementTran line)
        {
            bool ignore, ignore2;
            this.IsParentValid(line, out ignore, out ignore2);

        }

        #endregion Cashbook_InsertValidatedBankRecTransLine

        #endregion Messages and Notifications
    }
}
