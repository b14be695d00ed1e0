/*
 * Drives a bank deposit screen: it loads bank accounts and payment groups, takes a lock on one
 * bank account, fetches that account's daily banking transactions for the chosen payment group in
 * the background, and keeps a total of the credits on the rows the user tags. Loading is deferred
 * to the dispatcher, and `_isLoading` stays true until then so that the first account choice skips
 * the lock call in the `SelectedBankAccount` setter. Save sends every row to the financial client
 * and reloads the rows. Preview and close off share the `CanCloseOff` checks. Close off then sends
 * only the tagged rows up to the close off date and broadcasts Mediator messages for the reprint
 * report and for bank reconciliation. Disposing the view model releases the account locks.
 */
using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Threading;
using Cinch;
using Infusion.BFProxy;
using Infusion.CommonUtilities;
using Infusion.CommonUtilities.Exceptions;
using Infusion.CommonUtilities.Helpers;
using Infusion.DataObjects;
using Infusion.DataObjects.Financials;
using Infusion.DataObjects.Helpers;
using Infusion.DataObjects.Reporting;
using Infusion.ViewModels.Helpers;

namespace Infusion.ViewModels
{
    /// <summary>
    /// Commands are built in the constructor, but no data is loaded there. `Transactions`,
    /// `BankAccounts` and `PaymentGroups` stay null until `InitializeViewModel` has run on the
    /// dispatcher and the background fetch has finished.
    /// </summary>
    public class CbDailyBankingViewModel : InfViewModelBase
    {
        public CbDailyBankingViewModel()
        {
            // Each command pairs a can-execute property with a private execute method. Only the
            // transaction history command has a real condition; the others always return true.
            this.SaveCommand = new SimpleCommand<Object, Object>(
                x => this.CanExecuteSaveCommand,
                delegate { this.ExecuteSaveCommand(); });

            this.TagNoneCommand = new SimpleCommand<Object, Object>(
                x => this.CanExecuteTagNoneCommand,
                delegate { this.ExecuteTagNoneCommand(); });

            this.TagSelectedCommand = new SimpleCommand<Object, Object>(
                x => this.CanExecuteTagSelectedCommand,
                delegate { this.ExecuteTagSelectedCommand(); });

            this.TagAllCommand = new SimpleCommand<Object, Object>(
                x => this.CanExecuteTagAllCommand,
                delegate { this.ExecuteTagAllCommand(); });

            this.TransactionHistoryCommand = new SimpleCommand<Object, Object>(
                x => this.CanExecuteTransactionHistoryCommand,
                delegate { this.ExecuteTransactionHistoryCommand(); });

            this.PreviewCommand = new SimpleCommand<Object, Object>(
                x => this.CanExecutePreviewCommand,
                delegate { this.ExecutePreviewCommand(); });

            this.CheckBoxMouseUpCommand = new SimpleCommand<Object, Object>(
                x => this.CanExecuteCheckBoxMouseUpCommand, 
                delegate { this.ExecuteCheckBoxMouseUpCommand(); });

            this.CloseOffCommand = new SimpleCommand<Object, Object>(
                x => this.CanExecuteCloseOffCommand,
                delegate { this.ExecuteCloseOffCommand(); });

            this.ChangeTypeCommand = new SimpleCommand<Object, Object>(
                x => this.CanExecuteChangeTypeCommand,
                delegate { this.ExecuteChangeTypeCommand(); });

            this.IsFloat = false;
            this.CanFloat = false;
            this.DisplayName = "Bank Deposit";

            // Posting `InitializeViewModel` at Loaded priority lets the constructor return before
            // any service call, lock attempt or message box happens. Until it runs, `_isLoading`
            // keeps the `SelectedBankAccount` setter from trying to lock.
            System.Windows.Threading.Dispatcher.CurrentDispatcher.BeginInvoke(
                (Action)delegate() { this.InitializeViewModel(); },
                System.Windows.Threading.DispatcherPriority.Loaded);

        }

        #region Save Command

        /// <summary>
        /// Checks whether the ExecuteSaveCommand command can execute.
        /// </summary>
        private bool CanExecuteSaveCommand
        {
            get { return true; }
        }


        /// <summary>
        /// Gets saves the daily banking.
        /// </summary>
        /// <value>The save daily banking.</value>
        public SimpleCommand<Object, Object> SaveCommand { get; private set; }


        /// <summary>
        /// Method to call when the ExecuteSaveCommand command is invoked.
        /// </summary>
        private void ExecuteSaveCommand()
        {
            try
            {
                // `SaveDailyBankings` always returns true, so the message appears whenever the
                // save call does not throw. The reload it starts runs in the background, so the
                // message can appear before the refreshed rows do.
                if (this.SaveDailyBankings())
                {
                    _messageBoxService.ShowInformation("The bank deposit has been saved.");
                }
            }
            catch (Exception ex)
            {
                // Each command ends with the same catch pattern: the exception goes to
                // `ExceptionHelper.CheckExceptionType` with `GlobalException`, its message is
                // shown to the user, and it is logged through the client audit.
                ExceptionHelper.CheckExceptionType(ex, typeof(GlobalException));
                _messageBoxService.ShowError(ex.Message);
                //audit exception
                CurrentClientHelper.ClientAudit.LogException(ex);
            }
        }

        #endregion


        #region SelectAll Command
        /// <summary>
        /// Checks whether the ExecuteTagAllCommand command can execute.
        /// </summary>
        private bool CanExecuteTagAllCommand
        {
            get { return true; }
        }


        /// <summary>
        /// Gets the tag all command.
        /// </summary>
        /// <value>The tag all command.</value>
        public SimpleCommand<Object, Object> TagAllCommand { get; private set; }


        /// <summary>
        /// Method to call when the ExecuteTagAllCommand command is invoked.
        /// </summary>
        private void ExecuteTagAllCommand()
        {
            try
            {
                // Tags every loaded row, whether or not it is selected in the grid.
                foreach (var transaction in this.Transactions)
                {
                    transaction.IsTagged = true;
                }
                // The total is recomputed by re-summing every tagged row rather than adding only
                // the newly tagged rows, so rows that were already tagged are still counted
                // exactly once.
                this.CheckBoxMouseUpCommand.Execute(true);
            }
            catch (Exception ex)
            {
                ExceptionHelper.CheckExceptionType(ex, typeof(GlobalException));
                _messageBoxService.ShowError(ex.Message);
                //audit exception
                CurrentClientHelper.ClientAudit.LogException(ex);
            }
        }
        #endregion


        #region SelectSelected Command
        /// <summary>
        /// Checks whether the ExecuteTagSelectedCommand command can execute.
        /// </summary>
        private bool CanExecuteTagSelectedCommand
        {
            get { return true; }
        }


        /// <summary>
        /// Gets the tag selected command.
        /// </summary>
        /// <value>The tag selected command.</value>
        public SimpleCommand<Object, Object> TagSelectedCommand { get; private set; }


        /// <summary>
        /// Method to call when the ExecuteTagSelectedCommand command is invoked.
        /// </summary>
        private void ExecuteTagSelectedCommand()
        {
            try
            {
                // `SelectedTransactions` starts as an empty collection, so with no grid selection
                // the loop does nothing. Tags are only ever added here, so rows that were tagged
                // earlier stay tagged, and the total is re-summed afterwards.
                foreach (var transaction in this.SelectedTransactions)
                {
                    transaction.IsTagged = true;
                }
                this.CheckBoxMouseUpCommand.Execute(true);
            }
            catch (Exception ex)
            {
                ExceptionHelper.CheckExceptionType(ex, typeof(GlobalException));
                _messageBoxService.ShowError(ex.Message);
                //audit exception
                CurrentClientHelper.ClientAudit.LogException(ex);
            }
        }
        #endregion


        #region SelectNone Command
        /// <summary>
        /// Checks whether the ExecuteTagNoneCommand command can execute.
        /// </summary>
        private bool CanExecuteTagNoneCommand
        {
            get { return true; }
        }


        /// <summary>
        /// Gets the tag none command.
        /// </summary>
        /// <value>The tag none command.</value>
        public SimpleCommand<Object, Object> TagNoneCommand { get; private set; }


        /// <summary>
        /// Method to call when the ExecuteTagNoneCommand command is invoked.
        /// </summary>
        private void ExecuteTagNoneCommand()
        {
            try
            {
                foreach (var transaction in this.Transactions)
                {
                    transaction.IsTagged = false;
                }

                // Every row has just been untagged, so the total is set straight to zero instead
                // of re-summing an empty selection.
                this.BankingTotal = 0;
            }
            catch (Exception ex)
            {
                ExceptionHelper.CheckExceptionType(ex, typeof(GlobalException));
                _messageBoxService.ShowError(ex.Message);
                //audit exception
                CurrentClientHelper.ClientAudit.LogException(ex);
            }
        }
        #endregion


        #region Transaction History Command
        /// <summary>
        /// Checks whether the ExecuteTransactionHistoryCommand command can execute.
        /// </summary>
        private bool CanExecuteTransactionHistoryCommand
        {
            // Enabled only when a row is selected and its `AuditNumber` is non-zero. A row with
            // `AuditNumber` 0 cannot open the history.
            get { return this.SelectedTransaction != null && this.SelectedTransaction.AuditNumber != 0; }
        }


        /// <summary>
        /// Gets the transaction history command.
        /// </summary>
        /// <value>The transaction history command.</value>
        public SimpleCommand<Object, Object> TransactionHistoryCommand { get; private set; }


        /// <summary>
        /// Method to call when the ExecuteTransactionHistoryCommand command is invoked.
        /// </summary>
        private void ExecuteTransactionHistoryCommand()
        {
            try
            {
                // The `TransactionHistoryVM` getter creates the history view model on first use.
                // `AuditNum` has to be set before `RunReportCommand` executes, so the report runs
                // for the selected row.
                this.TransactionHistoryVM.AuditNum = this.SelectedTransaction.AuditNumber;
                this.TransactionHistoryVM.RunReportCommand.Execute(true);
            }
            catch (Exception ex)
            {
                ExceptionHelper.CheckExceptionType(ex, typeof(GlobalException));
                _messageBoxService.ShowError(ex.Message);
                //audit exception
                CurrentClientHelper.ClientAudit.LogException(ex);
            }
        }
        #endregion

        #region Preview Command
        /// <summary>
        /// Checks whether the ExecutePreviewCommand command can execute.
        /// </summary>
        private bool CanExecutePreviewCommand
        {
            get { return true; }
        }


        /// <summary>
        /// Gets the preview command.
        /// </summary>
        /// <value>The preview command.</value>
        public SimpleCommand<Object, Object> PreviewCommand { get; private set; }


        /// <summary>
        /// Method to call when the ExecutePreviewCommand command is invoked.
        /// </summary>
        private void ExecutePreviewCommand()
        {
            try
            {
                // Preview applies the same hard checks as close off: a close off date has been
                // entered, at least one row is tagged, and no tagged row falls after the close off
                // day. The soft warnings in `CheckCanCloseOff` are not asked here.
                if (this.CanCloseOff())
                {
                    // The rows are saved before the report is built, so the report reads the
                    // current tags. The return value is ignored, and the reload that
                    // `SaveDailyBankings` starts runs in the background.
                    this.SaveDailyBankings();

                    // The close off report list is narrowed to entries whose FileName is
                    // `"Financial.DailyBanking"`. `SingleOrDefault` then returns null if none
                    // match, in which case nothing is previewed, and throws if more than one
                    // matches.
                    var reportVM = new ReportViewModel(ReportType.CashbookCloseOff);
                    reportVM.Reports = new ObservableCollectionWrapper<DOReport>(
                        reportVM.Reports.Where(x => (x.FileName=="Financial.DailyBanking")).ToList());
                    
                    // The default collection view's current item and `SelectedReport` are both
                    // pointed at the report before its parameters are read from
                    // `ReportParameterVM.CurrentReport`.
                    var view = CollectionViewSource.GetDefaultView(reportVM.Reports);
                    var report = reportVM.Reports.SingleOrDefault();

                    if (report != null)
                    {
                        view.MoveCurrentTo(report);

                        reportVM.SelectedReport = report;

                        // Each parameter is matched by its Code. Codes other than these four keep
                        // whatever value the report view model gave them.
                        foreach (var reportParam in reportVM.ReportParameterVM.CurrentReport.Parameters)
                        {
                            if (reportParam.Code == "ReprintReportID")
                            {
                                //because we're previewing first - mark it here as zero to obtain a preview
                                reportParam.Value = 0;
                            }
                            
                            if (reportParam.Code == "PaymentGroupID")
                            {
                                // `PaymentGroupID` is taken from `SelectedPaymentMethod`, and
                                // `BankAccountID` below from `SelectedBankAccount`, so the preview
                                // covers the same rows the grid shows.
                                reportParam.Value = this.SelectedPaymentMethod.LookupID;
                            }

                            if (reportParam.Code == "BankAccountID")
                            {
                                reportParam.Value = this.SelectedBankAccount.AccountID;
                            }

                            if (reportParam.Code == "PreviewDate")
                            {
                                // The date is moved to the midnight that follows the close off
                                // day. For example, day D at 10:30 becomes day D+1 at 00:00, the
                                // same upper bound that `CanCloseOff` uses.
                                reportParam.Value = this.CloseOffDate.Date.AddDays(1);
                            }
                        }

                        // Runs the preview with the parameters set above.
                        reportVM.ReportParameterVM.PreviewReportCommand.Execute(true);
                    }
                }
            }
            catch (Exception ex)
            {
                ExceptionHelper.CheckExceptionType(ex, typeof(GlobalException));
                _messageBoxService.ShowError(ex.Message);
                //audit exception
                CurrentClientHelper.ClientAudit.LogException(ex);
            }
        }
        #endregion

        #region CheckBoxMouseUp Command

        private bool CanExecuteCheckBoxMouseUpCommand
        {
            get { return true; }
        }

        public SimpleCommand<Object, Object> CheckBoxMouseUpCommand { get; private set; }


        /// <summary>
        /// Method to call when the ExecuteCheckBoxMouseUpCommand command is invoked.
        /// </summary>
        private void ExecuteCheckBoxMouseUpCommand()
        {
            try
            {
                // The total is reset, then the Credit of each tagged row is added. For example,
                // tagged credits of 100.00 and 25.50 plus an untagged 40.00 give 125.50. No other
                // amount on a row is counted.
                this.BankingTotal = 0;
                foreach (var item in this.Transactions)
                {
                    if (item.IsTagged)
                    {
                        this.BankingTotal += item.Credit;
                    }
                }
            }
            catch (Exception exc)
            {
                ExceptionHelper.CheckExceptionType(exc, typeof(GlobalException));
                _messageBoxService.ShowError(exc.Message);
                //audit exception
                CurrentClientHelper.ClientAudit.LogException(exc);
            }
        }

        #endregion

        #region CloseOff Command

        /// <summary>
        /// Checks whether the ExecuteCloseOffCommand command can execute.
        /// </summary>
        private bool CanExecuteCloseOffCommand
        {
            get { return true; }
        }


        /// <summary>
        /// Gets the close off command.
        /// </summary>
        /// <value>The close off command.</value>
        public SimpleCommand<Object, Object> CloseOffCommand { get; private set; }


        /// <summary>
        /// Method to call when the ExecuteCloseOffCommand command is invoked.
        /// </summary>
        private void ExecuteCloseOffCommand()
        {
            try
            {
                // `CanCloseOff` runs the hard checks and shows a message for the first one that
                // fails. Because of short-circuit evaluation, the yes/no warnings in
                // `CheckCanCloseOff` are asked only after those checks pass, and the final
                // confirmation only after both pass.
                if (this.CanCloseOff() && this.CheckCanCloseOff())
                {
                    if (_messageBoxService.ShowYesNo(string.Format("Are you sure you want to close off at '{0}'?", CloseOffDate.ToShortDateString()), CustomDialogIcons.Question) == CustomDialogResults.Yes)
                    {
                        // Only tagged rows dated before the midnight after `CloseOffDate` are
                        // sent, together with the banking reference and the selected account. The
                        // call returns the report record that is broadcast for reprinting below.
                        var reprintReport =
                            CurrentClientHelper.ClientFinancial.CloseDailyBankings(
                                this.CloseOffDate,
                                this.BankingReference,
                                this.Transactions.Where(x => x.IsTagged && x.TransactionDate < this.CloseOffDate.AddDays(1)) // do not send future transactions for close off
                                    .ToList(),
                                this.SelectedBankAccount
                                );
                        // These flags are set before broadcasting, so whoever receives the report
                        // gets it marked as a first print rather than a reprint.
                        reprintReport.IsReprint = false;
                        reprintReport.IsFirstPrint = true;

                        // The grid is reloaded so the rows just closed off are re-fetched. The
                        // reference is then cleared for the next deposit, and the reprint report
                        // and a refresh request are broadcast through the Mediator.
                        this.GetTransactions();
                        _messageBoxService.ShowInformation("Daily Banking Closed Off successfully");
                        BankingReference = string.Empty;
                        Mediator.Instance.NotifyColleagues<DOFinReprintReport>("Report.ReprintReportSilentMessage", reprintReport);
                        Mediator.Instance.NotifyColleagues<bool>("Cashbook.RefreshBankRecTransactions", true);
                    }
                    
                }

            }
            catch (Exception exc)
            {
                ExceptionHelper.CheckExceptionType(exc, typeof(GlobalException));
                _messageBoxService.ShowError(exc.Message);
                //audit exception
                CurrentClientHelper.ClientAudit.LogException(exc);
            }
        }

        #endregion

        #region ChangeType Command

        /// <summary>
        /// Checks whether the ExecuteChangeTypeCommand command can execute.
        /// </summary>
        private bool CanExecuteChangeTypeCommand
        {
            get { return true; }
        }


        /// <summary>
        /// Gets the change type command.
        /// </summary>
        /// <value>The change type command.</value>
        public SimpleCommand<Object, Object> ChangeTypeCommand { get; private set; }


        /// <summary>
        /// Method to call when the ExecuteChangeTypeCommand command is invoked.
        /// </summary>
        private void ExecuteChangeTypeCommand()
        {
            try
            {
                Mediator.Instance.NotifyColleagues("Cashbook.BankDepositChangeType", this.SelectedTransaction);
            }
            catch (Exception exc)
            {
                ExceptionHelper.CheckExceptionType(exc, typeof(GlobalException));
                _messageBoxService.ShowError(exc.Message);
                //audit exception
                CurrentClientHelper.ClientAudit.LogException(exc, EventCategory.Error);
            }
        }

        #endregion

        #region Helpers

        /// <summary>
        /// Initializes the view model.
        /// </summary>
        public void InitializeViewModel()
        {
            // Payment groups come from a cached lookup. "Direct Payments" is left out and the rest
            // are sorted by Description, which decides which group becomes the default below.
            this.BankAccounts = new ObservableCollection<DOFinAccountGL>(CurrentClientHelper.ClientFinancial.GetAllBankAccounts());
            this.PaymentGroups = new ObservableCollection<DOLookupExternal>(CurrentClientHelper.ClientLookup.GetLookupExternalsCached(LookupExternal.PaymentGroup)
                .Where(x => x.Description != "Direct Payments")
                .OrderBy(x => x.Description)
                );

            if (this.BankAccounts != null)
            {
                // `SearchSetBankAccountWithLock` is given the whole account list and no current
                // account. A null result is treated as every account being locked by other users:
                // the user is told, and the tab is closed.
                var tmpAccount = CommonFunctions.SearchSetBankAccountWithLock(this.BankAccounts, null, CurrentClientHelper, CurrentUserSession, this.GetType().Name, true);

                // `_isLoading` is cleared before the assignment, so this assignment and every
                // later one go through `SetBankAccountWithLock` in the `SelectedBankAccount`
                // setter.
                _isLoading = false;
                if (tmpAccount != null)
                {
                    // The setter calls `GetTransactions` here, but no payment method is selected
                    // yet, so that call loads nothing. The explicit call below does the first real
                    // load.
                    this.SelectedBankAccount = tmpAccount;
                }
                else
                {
                    InfViewModelBase._messageBoxService.ShowInformation("All bank accounts are currently locked by another user(s)");
                    // close tab
                    this.CloseWorkSpaceCommand.Execute(true);
                }

                if (this._selectedBankAccount != null)
                {
                    // The first payment group is written to the field directly, skipping the
                    // setter's notification and its extra `GetTransactions`. If the list is empty
                    // this is null, and `GetTransactions` loads nothing.
                    this._selectedPaymentMethod = this._paymentGroups.FirstOrDefault();

                    this.GetTransactions();
                }
            }
        }

        private void GetTransactions()
        {
            // Both an account and a payment group are needed. If either is null nothing is
            // fetched, and the grid keeps its previous rows and total.
            if (this.SelectedBankAccount != null && this.SelectedPaymentMethod != null)
            {
                //show waiting cursor
                Mouse.OverrideCursor = Cursors.Wait;

                // The first delegate fetches the rows and the second runs once the fetch
                // completes, re-summing the total and restoring the cursor. The integer argument
                // and the result carry no data.
                var task = new BackgroundTaskManager<int, int>(
                    delegate(int args)
                    {
                        // The whole collection is replaced, so tags that were not saved are lost.
                        // `SaveDailyBankings` saves the rows before it calls here for that reason.
                        this.Transactions = new ObservableCollection<DOFinDailyBanking>(CurrentClientHelper.ClientFinancial.GetDailyBankings(this.SelectedBankAccount.AccountID, this.SelectedPaymentMethod.LookupID));
                        return 0;
                    },
                    delegate(Int32 result)
                    {
                        CheckBoxMouseUpCommand.Execute(true);
                        //restore cursor to default
                        Mouse.OverrideCursor = null;
                    })
                {
                    WorkerArgument = 0,
                };
                task.RunBackgroundTask();
            }

        }

        /// <summary>
        /// checks transactions can be close off
        /// 
        /// Close Off date is mandatory
        /// 
        /// At least one Transaction must be tagged
        /// 
        /// The closeoff date cannot be dated earlier than any of the associated transactions
        /// 
        /// </summary>
        private bool CanCloseOff()
        {
            bool canCloseOff = true;

            // `CloseOffDate` starts at `MinimumDate`, so a date the user never entered fails this
            // check, as does any date at or beyond `MaximumDate`.
            if(this.CloseOffDate <= GlobalConstants.MinimumDate ||
               this.CloseOffDate >= GlobalConstants.MaximumDate)
            {
                canCloseOff = false;
                _messageBoxService.ShowInformation("Please enter a close off date.");
            }
            else
            {
                // Blocks close off when the loaded list has no tagged row at all.
                if(this.Transactions != null && this.Transactions.Any(x => x.IsTagged) == false)
                {
                    canCloseOff = false;
                    _messageBoxService.ShowInformation("At least one transaction must be tagged.");
                }
                else
                {
                    // A tagged row blocks close off if it is dated at or after the midnight
                    // following `CloseOffDate`. With `CloseOffDate` at day D 00:00, a tagged row
                    // at D 23:59 passes, but one at D+1 00:00 fails.
                    if(this.Transactions.Any(x => x.IsTagged && x.TransactionDate >= this.CloseOffDate.AddDays(1)))
                    {
                        canCloseOff = false;
                        _messageBoxService.ShowInformation("Close off date cannot be dated earlier than any of the associated transactions.");
                    }
                }
            }

            return canCloseOff;
        }

        /// <summary>
        /// Soft warnings. Each question is shown only when its condition holds, and answering No to
        /// any of them makes the result false. Later questions are still asked, so a date more than
        /// a year old combined with an empty reference prompts twice.
        /// </summary>
        private bool CheckCanCloseOff()
        {
            bool result = true;

            // Notify if there's a possible mistake in the date or reference
            if (CloseOffDate < DateTime.Now.AddYears(-1)
                && _messageBoxService.ShowYesNo(
                    string.Format("Are you sure you want to close the current Bank Deposit as of {0}", CloseOffDate.ToShortDateString()),
                    CustomDialogIcons.Question)
                   == CustomDialogResults.No)
            {
                result = false;
            }

            if (CloseOffDate > DateTime.Now.AddYears(1)
                && _messageBoxService.ShowYesNo(
                    string.Format("Are you sure you want to close the current Bank Deposit as of {0}", CloseOffDate.ToShortDateString()),
                    CustomDialogIcons.Question)
                   == CustomDialogResults.No)
            {
                result = false;
            }

            // Whitespace-only references count as missing. `BankingReference` starts as, and is
            // reset to, an empty string, so this prompt appears unless the user typed one.
            if (string.IsNullOrWhiteSpace(BankingReference)
                && _messageBoxService.ShowYesNo(
                    string.Format("A bank reference hasn't been entered.{0}Would you like to continue anyway?", Environment.NewLine),
                    CustomDialogIcons.Question)
                   == CustomDialogResults.No)
            {
                result = false;
            }

            return result;
        }

        private bool SaveDailyBankings()
        {
            // Every loaded row is sent, tagged or not, so tag changes are stored. Failures surface
            // as exceptions in the caller, which is why the method has no other path to return
            // false.
            CurrentClientHelper.ClientFinancial.SaveDailyBankings(Transactions.ToList());

            // The grid is reloaded from the server after saving. The reload is asynchronous, so
            // the method returns before the new rows arrive.
            this.GetTransactions();

            return true;
        }

        #endregion

        #region Collections

        /// <summary>
        /// Gets or sets the bank accounts.
        /// </summary>
        /// <value>The bank accounts.</value>
        public ObservableCollection<DOFinAccountGL> BankAccounts
        {
            get { return _bankAccounts; }
            // Like the other setters, this compares by reference and returns early, so assigning
            // the same collection raises no change notification.
            set
            {
                if (_bankAccounts == value)
                    return;
                _bankAccounts = value;
                base.NotifyPropertyChanged(_bankAccountsEventArgs);
            }
        }

        //used propertyname to enable changing &observablename generically
        public static readonly PropertyChangedEventArgs _bankAccountsEventArgs = ObservableHelper.CreateArgs<CbDailyBankingViewModel>(x => x.BankAccounts);
        private ObservableCollection<DOFinAccountGL> _bankAccounts;


        /// <summary>
        /// Gets or sets the selected bank account.
        /// </summary>
        /// <value>The selected bank account.</value>
        public DOFinAccountGL SelectedBankAccount
        {
            get { return _selectedBankAccount; }
            set
            {
                // Reselecting the current account does nothing, so no lock call is made and no
                // reload happens.
                if (_selectedBankAccount == value)
                    return;

                // This flag means the change is accepted. While `_isLoading` is true no lock is
                // attempted and the change is always accepted. Once loading is over, a null from
                // `SetBankAccountWithLock` means the new account could not be locked.
                bool oldSelectedAccount = true;
                if (!_isLoading)
                {
                    if (CommonFunctions.SetBankAccountWithLock(value, _selectedBankAccount, CurrentClientHelper,
                                                               CurrentUserSession, this.GetType().Name, false) == null)
                    {
                        oldSelectedAccount = false;
                    }

                }

                // On rejection, two dispatcher posts run in order. At DataBind the new value is
                // stored and announced, then at the later ContextIdle priority the old account is
                // restored and announced again. The bound selector therefore ends up showing the
                // previous account, and no reload happens.
                if (!oldSelectedAccount)
                {
                    var oldAccount = _selectedBankAccount;
                    Dispatcher.CurrentDispatcher.BeginInvoke(DispatcherPriority.DataBind, new Action(() =>
                    {
                        _selectedBankAccount = value;
                        base.NotifyPropertyChanged(_selectedBankAccountEventArgs);
                    }));

                    Dispatcher.CurrentDispatcher.BeginInvoke(DispatcherPriority.ContextIdle, new Action(() =>
                    {
                        _selectedBankAccount = oldAccount;
                        base.NotifyPropertyChanged(_selectedBankAccountEventArgs);
                    }));
                }
                else
                {
                    // On acceptance, the new account is stored and announced, and its rows are
                    // loaded for the current payment group.
                    _selectedBankAccount = value;
                    base.NotifyPropertyChanged(_selectedBankAccountEventArgs);

                    this.GetTransactions();
                }
            }
        }

        //used propertyname to enable changing &observablename generically
        public static readonly PropertyChangedEventArgs _selectedBankAccountEventArgs = InfObservableHelper.CreateArgs<CbDailyBankingViewModel>(x => x.SelectedBankAccount);
        private DOFinAccountGL _selectedBankAccount;


        /// <summary>
        /// Gets or sets the payment groups.
        /// </summary>
        /// <value>The payment groups.</value>
        public ObservableCollection<DOLookupExternal> PaymentGroups
        {
            get { return _paymentGroups; }
            set
            {
                if (_paymentGroups == value)
                    return;
                _paymentGroups = value;
                base.NotifyPropertyChanged(_paymentGroupsEventArgs);
            }
        }

        //used propertyname to enable changing &observablename generically
        public static readonly PropertyChangedEventArgs _paymentGroupsEventArgs = InfObservableHelper.CreateArgs<CbDailyBankingViewModel>(x => x.PaymentGroups);
        private ObservableCollection<DOLookupExternal> _paymentGroups;


        /// <summary>
        /// Gets or sets the selected payment method.
        /// </summary>
        /// <value>The selected payment method.</value>
        public DOLookupExternal SelectedPaymentMethod
        {
            get { return _selectedPaymentMethod; }
            set
            {
                if (_selectedPaymentMethod == value)
                    return;
                _selectedPaymentMethod = value;
                base.NotifyPropertyChanged(_selectedPaymentMethodEventArgs);

                // Every payment group change reloads the grid and, through the completion step,
                // the total as well.
                this.GetTransactions();
            }
        }

        //used propertyname to enable changing &observablename generically
        public static readonly PropertyChangedEventArgs _selectedPaymentMethodEventArgs = InfObservableHelper.CreateArgs<CbDailyBankingViewModel>(x => x.SelectedPaymentMethod);
        private DOLookupExternal _selectedPaymentMethod;


        /// <summary>
        /// Gets the transactions.
        /// </summary>
        /// <value>The transactions.</value>
        public ObservableCollection<DOFinDailyBanking> Transactions
        {
            get { return _transactions; }
            set
            {
                if (_transactions == value)
                    return;
                _transactions = value;
                base.NotifyPropertyChanged(_transactionsEventArgs);
            }
        }

        //used propertyname to enable changing &observablename generically
        public static readonly PropertyChangedEventArgs _transactionsEventArgs = InfObservableHelper.CreateArgs<CbDailyBankingViewModel>(x => x.Transactions);
        private ObservableCollection<DOFinDailyBanking> _transactions;


        /// <summary>
        /// Gets the payment methods.
        /// </summary>
        /// <value>The payment methods.</value>
        public ObservableCollection<DOLookupExternal> PaymentMethods
        {
            get
            {
                // Loaded on first read from a cached lookup. The value goes through the setter, so
                // a change notification is raised during the first read.
                if (this._paymentMethods == null)
                {
                    this.PaymentMethods =
                        new ObservableCollection<DOLookupExternal>(
                            CurrentClientHelper.ClientLookup.GetLookupExternalsCached(LookupExternal.PaymentMethods)
                            );
                }
                return _paymentMethods;
            }
            set
            {
                if (_paymentMethods == value)
                    return;
                _paymentMethods = value;
                base.NotifyPropertyChanged(_paymentMethodsEventArgs);
            }
        }

        //used propertyname to enable changing &observablename generically
        public static readonly PropertyChangedEventArgs _paymentMethodsEventArgs = InfObservableHelper.CreateArgs<CbDailyBankingViewModel>(x => x.PaymentMethods);
        private ObservableCollection<DOLookupExternal> _paymentMethods;

        /// <summary>
        /// Gets or sets the selected transactions.
        /// </summary>
        /// <value>The selected transactions.</value>
        public ObservableCollection<DOFinDailyBanking> SelectedTransactions
        {
            get { return _selectedTransactions; }
            set
            {
                if (_selectedTransactions == value)
                    return;
                _selectedTransactions = value;
                base.NotifyPropertyChanged(_selectedTransactionsEventArgs);
            }
        }

        //used propertyname to enable changing &observablename generically
        public static readonly PropertyChangedEventArgs _selectedTransactionsEventArgs = InfObservableHelper.CreateArgs<CbDailyBankingViewModel>(x => x.SelectedTransactions);
        /// <summary>
        /// Starts as an empty collection so that the tag-selected command can iterate it before the
        /// view has assigned a selection.
        /// </summary>
        private ObservableCollection<DOFinDailyBanking> _selectedTransactions = new ObservableCollection<DOFinDailyBanking>();

        public DOFinDailyBanking SelectedTransaction
        {
            get { return _selectedTransaction; }
            set
            {
                if (_selectedTransaction == value)
                    return;
                _selectedTransaction = value;
                base.NotifyPropertyChanged(_selectedTransactionEventArgs);
            }
        }

        //used propertyname to enable changing &observablename generically
        public static readonly PropertyChangedEventArgs _selectedTransactionEventArgs = InfObservableHelper.CreateArgs<CbDailyBankingViewModel>(x => x.SelectedTransaction);
        private DOFinDailyBanking _selectedTransaction;

        public TransactionHistoryViewModel TransactionHistoryVM
        {
            get
            {
                // Created on first read, so the history command never sees a null view model.
                if (this._transactionHistoryVM == null)
                    this._transactionHistoryVM = new TransactionHistoryViewModel();
                return _transactionHistoryVM;
            }
            set
            {
                if (_transactionHistoryVM == value)
                    return;
                _transactionHistoryVM = value;
                base.NotifyPropertyChanged(_transactionHistoryVMEventArgs);
            }
        }
        public static readonly PropertyChangedEventArgs _transactionHistoryVMEventArgs = ObservableHelper.CreateArgs<CbDailyBankingViewModel>(x => x.TransactionHistoryVM);
        private TransactionHistoryViewModel _transactionHistoryVM;

        /// <summary>
        /// Holds the sum of Credit over the tagged rows. It is updated only by the checkbox, tag
        /// and reload paths that execute `CheckBoxMouseUpCommand`, and by the tag-none command;
        /// tagging a row on its own does not change it.
        /// </summary>
        public decimal BankingTotal
        {
            get { return _bankingTotal; }
            set
            {
                if (_bankingTotal == value)
                    return;
                _bankingTotal = value;
                base.NotifyPropertyChanged(_bankingTotalEventArgs);
            }
        }

        public static readonly PropertyChangedEventArgs _bankingTotalEventArgs = InfObservableHelper.CreateArgs<CbDailyBankingViewModel>(x => x.BankingTotal);
        private decimal _bankingTotal;

        public DateTime CloseOffDate
        {
            get { return _closeOffDate; }
            set
            {
                if (_closeOffDate == value)
                    return;
                _closeOffDate = value;
                base.NotifyPropertyChanged(_closeOffDateEventArgs);
            }
        }

        public static readonly PropertyChangedEventArgs _closeOffDateEventArgs = InfObservableHelper.CreateArgs<CbDailyBankingViewModel>(x => x.CloseOffDate);
        /// <summary>
        /// Starts at `MinimumDate`, which `CanCloseOff` treats as no close off date entered.
        /// </summary>
        private DateTime _closeOffDate = GlobalConstants.MinimumDate;

        public string BankingReference
        {
            get { return _bankingReference; }
            set
            {
                if (_bankingReference == value)
                    return;
                _bankingReference = value;
                base.NotifyPropertyChanged(_bankingReferenceEventArgs);
            }
        }

        public static readonly PropertyChangedEventArgs _bankingReferenceEventArgs = InfObservableHelper.CreateArgs<CbDailyBankingViewModel>(x => x.BankingReference);
        /// <summary>
        /// Starts empty, which triggers the missing reference prompt in `CheckCanCloseOff`. It is
        /// cleared again after each successful close off.
        /// </summary>
        private string _bankingReference = string.Empty;

        #endregion Collections

        #region Loading Toggles

        /// <summary>
        /// True from construction until `InitializeViewModel` picks the first account. While it is
        /// true, the `SelectedBankAccount` setter accepts any value without calling
        /// `SetBankAccountWithLock`.
        /// </summary>
        public bool _isLoading = true;

        #endregion Loading Toggles

        #region Mediator Sinks

        /// <summary>
        /// Cinch routes the `"Cashbook.RefreshBankDeposit"` message to this method. The bool
        /// payload is ignored, and the grid is reloaded for the current account and payment group.
        /// </summary>
        [MediatorMessageSink("Cashbook.RefreshBankDeposit")]
        private void Cashbook_RefreshBankDepositMessageSink(bool dummy)
        {
            GetTransactions();
        }

        /// <summary>
        /// Saves all rows and reloads them when `"Cashbook.SaveBankDeposit"` is received. Unlike
        /// the Save command, this sink shows no message and does not catch exceptions itself.
        /// </summary>
        [MediatorMessageSink("Cashbook.SaveBankDeposit")]
        private void Cashbook_SaveBankDepositMessageSink(bool dummy)
        {
            SaveDailyBankings();
        }

        #endregion Mediator Sinks

        #region Overrides

        /// <summary>
        /// Performs the necessary dispose actions that are associated with this viewmodel
        /// </summary>
        protected override void OnDispose()
        {
            // Two locks are released for the selected account, both keyed by account ID and the
            // current user's ID: one named from `"Financial.BankRecAccountLock"` plus this class
            // name, and one named `"Financial.DailyBankingAccountLock"`. No account means there is
            // nothing to release.
            base.OnDispose();

            try
            {
                //Release the lock when the tab is closed
                if (_selectedBankAccount != null)
                {
                    this.CurrentClientHelper.ClientAudit.ReleaseLockByType2("Financial.BankRecAccountLock" + this.GetType().Name, _selectedBankAccount.AccountID, this.CurrentUserSession.User.UserID);
                    CurrentClientHelper.ClientAudit.ReleaseLockByType2("Financial.DailyBankingAccountLock", _selectedBankAccount.AccountID, this.CurrentUserSession.User.UserID);
                }
            }
            catch (Exception ex)
            {
                // Errors during release are logged without a message box, so closing the tab never
                // shows an error dialog.
                ExceptionHelper.CheckExceptionType(ex, typeof(GlobalException));
                //audit exception
                CurrentClientHelper.ClientAudit.LogException(ex);
            }
        }

        #endregion
    }
}
