/*
 * Backs a bank statement reconciliation screen. It keeps editable statement lines for one bank
 * account, offers commands to add, save, post and cancel, and tracks a closing balance and its
 * variance against a current balance. When a grid cell edit ends, the amounts are rounded, a new
 * blank line is added once the last line gets an amount, and the closing balance is recalculated
 * on a background task. Saving and posting both run PrepareStatementLinesForSaving first, then
 * send the main lines and then StatementLinesSplitRef. Changing EndDate or ShowAll triggers a
 * save, and peers are told about saves and new lines through Mediator messages.
 */
using Cinch;
using Infusion.BFProxy;
using Infusion.CommonUtilities;
using Infusion.CommonUtilities.Exceptions;
using Infusion.CommonUtilities.Helpers;
using Infusion.DataObjects;
using Infusion.DataObjects.Financials;
using Infusion.DataObjects.Helpers;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Threading;

namespace Infusion.ViewModels
{
    /// <summary>
    /// Derived view models can override CurrentBalance, StatementLinesSource and
    /// CalculateStatementClosingBalanceAsync; everything else here reads those members rather than
    /// fields.
    /// </summary>
    public class CbBankRecViewModelBase : InfEditableValidatingViewModelBase
    {
        /// <summary>
        /// Only ExecuteSaveStatementCommand sets this true, when it catches a ValidationException,
        /// and SaveStatement resets it on every call; while it is true the ShowAll setter ignores
        /// every assignment.
        /// </summary>
        bool _hasValidationErrors = false;

        #region Constructor

        public CbBankRecViewModelBase()
            : base()
        {
            // Every CanExecute property below returns true, so these commands are always enabled;
            // the post and cell-edit commands receive the command parameter, while the others
            // ignore it.
            CancelCommand = new SimpleCommand<object, object>(
                x => CanExecuteCancelCommand,
                x => ExecuteCancelCommand());

            AddNewLineCommand = new SimpleCommand<object, object>(
                x => CanExecuteAddNewLineCommand,
                x => ExecuteAddNewLineCommand());

            SaveStatementCommand = new SimpleCommand<object, object>(
                x => CanExecuteSaveStatementCommand,
                x => ExecuteSaveStatementCommand());

            PostStatementCommand = new SimpleCommand<object, object>(
                x => CanExecutePostStatementCommand,
                ExecutePostStatementCommand);

            CellEditEndedCommand = new SimpleCommand<object, object>(
                x => CanExecuteCellEditEndedCommand,
                ExecuteCellEditEndedCommand);
        }

        #endregion

        #region CancelCommand

        bool CanExecuteCancelCommand
        {
            get { return true; }
        }

        public SimpleCommand<object, object> CancelCommand { get; private set; }

        /// <summary>
        /// Closes the workspace through the base class command; unlike the other handlers, it logs
        /// failures under the General category.
        /// </summary>
        void ExecuteCancelCommand()
        {
            try
            {
                CloseWorkSpaceCommand.Execute(true);
            }
            catch (Exception ex)
            {
                ExceptionHelper.CheckExceptionType(ex, typeof(GlobalException));

                CurrentClientHelper.ClientAudit.LogException(ex, EventCategory.General);
                _messageBoxService.ShowError(string.Format("CancelCommand Error:{0}", ex.Message));
            }
        }

        #endregion

        #region AddNewLineCommand

        bool CanExecuteAddNewLineCommand
        {
            get { return true; }
        }

        public SimpleCommand<object, object> AddNewLineCommand { get; private set; }

        /// <summary>
        /// Appends a blank statement line for the current bank account, selects it and asks the
        /// view to focus it; with no account selected it only shows a message.
        /// </summary>
        void ExecuteAddNewLineCommand()
        {
            try
            {
                if (CurrentBankAccount != null)
                {
                    // The financial client builds the line for this account; a TaxRegionID of 0 on
                    // it means no default tax region was found, and the line is still added after
                    // the notice.
                    var newLine = CurrentClientHelper.ClientFinancial.CreateBankStatementTran(CurrentBankAccount);

                    if (newLine.TaxRegion.TaxRegionID == 0)
                    {
                        _messageBoxService.ShowInformation(
                            "A default tax region could not be found. Please use the Manage Tax item under Setup, Financials to set the default tax region.");
                    }

                    newLine.ReconciledDate = DateTime.Now.Date;
                    // A new line takes the date of the last existing line so consecutive entries
                    // stay in sequence; on an empty list it keeps whatever date
                    // CreateBankStatementTran gave it.
                    if (StatementLinesSource != null && StatementLinesSource.Count > 0)
                    {
                        newLine.TransactionDate = StatementLinesSource.LastOrDefault().TransactionDate.Date;
                        // When a date range applies, the copied date is clamped to EndDate: last
                        // line on the 15th of next month with EndDate on the 31st of this month
                        // gives the 31st.
                        if (!ShowAll && EndDate < newLine.TransactionDate)
                        {
                            newLine.TransactionDate = EndDate;
                        }
                    }

                    // Inserting at Count appends, so the new line is always last, which the
                    // cell-edit logic relies on to decide when to add another line.
                    StatementLinesSource.Insert(StatementLinesSource.Count, newLine);
                    SelectedStatementLine = StatementLinesSource.Last();
                    // Sends the zero-based index of the new line, e.g. 4 when there are now five
                    // lines.
                    Mediator.Instance.NotifyColleagues("Cashbook.BankStatementNewLineFocus", StatementLinesSource.Count - 1);
                }
                else
                {
                    _messageBoxService.ShowInformation("You must select a Bank Account.");
                }
            }
            catch (Exception ex)
            {
                ExceptionHelper.CheckExceptionType(ex, typeof(GlobalException));

                _messageBoxService.ShowError(ex.Message);
                CurrentClientHelper.ClientAudit.LogException(ex, EventCategory.UI_Exception);
            }
        }

        #endregion

        #region SaveStatementCommand

        bool CanExecuteSaveStatementCommand
        {
            get { return true; }
        }

        public SimpleCommand<object, object> SaveStatementCommand { get; private set; }

        void ExecuteSaveStatementCommand()
        {
            try
            {
                // The refresh is broadcast only when SaveStatement actually saved, not when it
                // skipped a lone empty line.
                if (SaveStatement())
                    Mediator.Instance.NotifyColleagues("Cashbook.RefreshBankRecTransactions", true);
            }
            catch (Exception ex)
            {
                // A ValidationException is flagged instead of being passed to the helper; either
                // way, the message is shown and logged.
                if (ex.GetType() != typeof(ValidationException))
                {
                    ExceptionHelper.CheckExceptionType(ex, typeof(GlobalException));
                }
                else
                {
                    _hasValidationErrors = true;
                }

                _messageBoxService.ShowError(ex.Message);
                CurrentClientHelper.ClientAudit.LogException(ex, EventCategory.UI_Exception);
            }
        }

        /// <summary>
        /// Validates and saves the lines, returning false without saving when the only line has a
        /// zero total. A negative Credit on any line throws before anything is saved. Otherwise the
        /// lines are prepared in place, and then the main list and any split references are sent.
        /// An empty collection passes validation and sends an empty list.
        /// </summary>
        bool SaveStatement()
        {
            _hasValidationErrors = false;

            bool save = true;
            foreach (var statementLine in StatementLinesSource)
            {
                if (statementLine.Credit < 0)
                {
                    save = false;
                    throw new ValidationException("Reconciliation cannot be saved. Deposit (Receipt) amount must not be less than 0.");
                }

                // Matches the single blank placeholder line, e.g. one line with Credit 0 and Debit
                // 0, so a screen holding only that line saves nothing.
                if (StatementLinesSource.Count == 1 && statementLine.Credit + statementLine.Debit == 0)
                {
                    save = false;
                    break;
                }
            }
            if (save)
            {
                PrepareStatementLinesForSaving();
                CurrentClientHelper.ClientFinancial.SaveBankStatementTrans(StatementLinesSource.ToList());

                // Split references are saved only after the main lines, and only when the list
                // holds entries.
                if (StatementLinesSplitRef != null && StatementLinesSplitRef.Count > 0)
                    CurrentClientHelper.ClientFinancial.SaveBankStatementTrans(StatementLinesSplitRef);
            }
            return save;
        }

        #endregion

        #region PostStatementCommand

        bool CanExecutePostStatementCommand
        {
            get { return true; }
        }

        public SimpleCommand<object, object> PostStatementCommand { get; private set; }

        /// <summary>
        /// Posts the prepared lines without the negative-credit and empty-line checks that
        /// SaveStatement applies.
        /// </summary>
        void ExecutePostStatementCommand(object args)
        {
            try
            {
                PrepareStatementLinesForSaving();

                CurrentClientHelper.ClientFinancial.PostBankStatementTrans(StatementLinesSource.ToList());

                if (StatementLinesSplitRef != null && StatementLinesSplitRef.Count > 0)
                    CurrentClientHelper.ClientFinancial.PostBankStatementTrans(StatementLinesSplitRef);

                // A null parameter or true broadcasts the refresh and false suppresses it; any
                // other non-bool parameter fails the cast and lands in the catch block.
                if (args == null || (bool)args)
                    Mediator.Instance.NotifyColleagues("Cashbook.RefreshBankRecTransactions", true);

            }
            catch (Exception ex)
            {
                ExceptionHelper.CheckExceptionType(ex, typeof(GlobalException));

                _messageBoxService.ShowError(ex.Message);
                CurrentClientHelper.ClientAudit.LogException(ex, EventCategory.UI_Exception);
            }
        }

        #endregion

        #region CellEditEndedCommand

        bool CanExecuteCellEditEndedCommand
        {
            get { return true; }
        }

        public SimpleCommand<object, object> CellEditEndedCommand { get; private set; }

        void ExecuteCellEditEndedCommand(object x)
        {
            // BeginInvoke queues the body on the current dispatcher, so it runs after the
            // edit-ended handling that raised this command has finished.
            Dispatcher.CurrentDispatcher.BeginInvoke(new Action(
                () =>
                {
                    try
                    {
                        var addNewLine = false;

                        if (SelectedStatementLine != null)
                        {
                            double amount;
                            // Each amount is parsed back from its string form and rounded to two
                            // decimals, e.g. 10.456 becomes 10.46; Math.Round uses its default
                            // midpoint rule here.
                            if (double.TryParse(SelectedStatementLine.Credit.ToString(), out amount))
                            {
                                SelectedStatementLine.Credit = Math.Round(amount, 2);
                            }
                            if (double.TryParse(SelectedStatementLine.Debit.ToString(), out amount))
                            {
                                SelectedStatementLine.Debit = Math.Round(amount, 2);
                            }
                            
                            // Finishing an edit on the last line with a positive total reconciles
                            // it and appends a fresh blank line; addNewLine stops the next block
                            // from appending a second one.
                            if ((SelectedStatementLine == StatementLinesSource.Last()) &&
                                (SelectedStatementLine.Debit + SelectedStatementLine.Credit > 0))
                            {
                                SelectedStatementLine.IsReconciled = true;
                                AddNewLineCommand.Execute(true);
                                addNewLine = true;
                            }

                            // Covers moving off the last line to another row: if the previous
                            // selection was the last line and has a positive total, it is
                            // reconciled and a line is appended. When the selection did not
                            // change, the setter has made the previous and current lines equal, so
                            // this does not fire.
                            if ((_lastSelectedStatementLine != SelectedStatementLine) &&
                                (_lastSelectedStatementLine == StatementLinesSource.Last()) &&
                                (_lastSelectedStatementLine.Debit + _lastSelectedStatementLine.Credit > 0) &&
                                (addNewLine == false))
                            {
                                _lastSelectedStatementLine.IsReconciled = true;
                                AddNewLineCommand.Execute(true);
                            }

                            // The balance is always rebuilt from the account's opening
                            // reconciliation balance, not added to the previous result.
                            CalculateStatementClosingBalanceAsync(CurrentBankAccount.BankAccount.OpeningBankRecBal);
                        }
                    }
                    catch (Exception ex)
                    {
                        ExceptionHelper.CheckExceptionType(ex, typeof(GlobalException));

                        _messageBoxService.ShowError(ex.Message);
                        CurrentClientHelper.ClientAudit.LogException(ex, EventCategory.UI_Exception);
                    }
                }), new object[0]);
        }
        #endregion

        #region Properties

        #region BK_AllowGetStatementLines

        bool _allowGetStatementLines = true;
        /// <summary>
        /// Each property caches its PropertyChangedEventArgs in a static field so notifications
        /// reuse one instance.
        /// </summary>
        public static readonly PropertyChangedEventArgs _allowGetStatementLinesEventArgs = InfObservableHelper.CreateArgs<CbBankRecViewModelBase>(x => x.AllowGetStatementLines);
        public bool AllowGetStatementLines
        {
            get { return _allowGetStatementLines; }
            set
            {
                if (_allowGetStatementLines == value)
                    return;

                _allowGetStatementLines = value;
                NotifyPropertyChanged(_allowGetStatementLinesEventArgs);
            }
        }

        #endregion

        #region BK_ConfirmationMessage

        /// <summary>
        /// Defaults to "Statement" until a caller sets another value.
        /// </summary>
        string _confirmationMessage = "Statement";
        public static readonly PropertyChangedEventArgs _confirmationMessageEventArgs = InfObservableHelper.CreateArgs<CbBankRecViewModelBase>(x => x.ConfirmationMessage);
        public string ConfirmationMessage
        {
            get { return _confirmationMessage; }
            set
            {
                if (_confirmationMessage != value)
                {
                    _confirmationMessage = value;
                    NotifyPropertyChanged(_confirmationMessageEventArgs);
                }
            }
        }

        #endregion

        #region BK_ClosingBalance

        double _closingBalance = 0D;
        public static readonly PropertyChangedEventArgs _closingBalanceEventArgs = ObservableHelper.CreateArgs<CbBankRecViewModelBase>(x => x.ClosingBalance);
        /// <summary>
        /// Because Variance is derived from this value, a change also raises Variance's
        /// notification so bound views read it again.
        /// </summary>
        public double ClosingBalance
        {
            get { return _closingBalance; }
            set
            {
                if (_closingBalance != value)
                {
                    _closingBalance = value;
                    NotifyPropertyChanged(_closingBalanceEventArgs);
                    NotifyPropertyChanged(_varianceEventArgs);
                }
            }
        }

        #endregion

        #region BK_CurrentBalance

        double _currentBalance = 0D;
        public static readonly PropertyChangedEventArgs _currentBalanceEventArgs = ObservableHelper.CreateArgs<CbBankRecViewModelBase>(x => x.CurrentBalance);
        /// <summary>
        /// Virtual so derived screens can supply the balance; like ClosingBalance, a change also
        /// notifies Variance.
        /// </summary>
        public virtual double CurrentBalance
        {
            get { return _currentBalance; }
            set
            {
                if (_currentBalance != value)
                {
                    _currentBalance = value;
                    NotifyPropertyChanged(_currentBalanceEventArgs);
                    NotifyPropertyChanged(_varianceEventArgs);
                }
            }       
        }

        #endregion

        #region BK_Variance

        double _variance = 0D;
        public static readonly PropertyChangedEventArgs _varianceEventArgs = ObservableHelper.CreateArgs<CbBankRecViewModelBase>(x => x.Variance);
        /// <summary>
        /// Each read recomputes ClosingBalance minus CurrentBalance and stores it through the
        /// setter, e.g. 1500.00 and 1200.00 give 300.00. A value assigned from outside lasts only
        /// until the next read.
        /// </summary>
        public double Variance
        {
            get
            {
                Variance = ClosingBalance - CurrentBalance;
                return _variance;
            }
            set
            {
                if (_variance != value)
                {
                    _variance = value;
                    NotifyPropertyChanged(_varianceEventArgs);
                }
            }
        }

        #endregion

        #region BK_SelectableDateStart

        /// <summary>
        /// Starts one day after GlobalConstants.MinimumDate until a balance calculation resets it.
        /// </summary>
        DateTime _selectableDateStart = GlobalConstants.MinimumDate.AddDays(1);
        public static readonly PropertyChangedEventArgs _selectableDateStartEventArgs = ObservableHelper.CreateArgs<CbBankRecViewModelBase>(x => x.SelectableDateStart);

        public DateTime SelectableDateStart
        {
            get { return _selectableDateStart; }
            // The value stored can be later than the value assigned, so the equality check
            // compares against the stored value. Assigning the same requested date again therefore
            // rescans the lines.
            set
            {
                if (_selectableDateStart != value)
                {
                    _selectableDateStart = value;

                    // Because the candidate only moves forward, the result is the latest date
                    // among reconciled lines with a non-zero amount, but never earlier than the
                    // assigned value. For example, assigning the minimum date with reconciled
                    // lines on the 3rd and 10th gives the 10th. EndDate is then clamped to this
                    // lower bound.
                    foreach (var statementLine in StatementLinesSource)
                    {
                        if (statementLine.IsReconciled && statementLine.TransactionDate >= _selectableDateStart)
                        {
                            if (statementLine.Debit != 0 || statementLine.Credit != 0)
                                _selectableDateStart = statementLine.TransactionDate.Date;
                        }
                    }

                    NotifyPropertyChanged(_selectableDateStartEventArgs);
                }
            }
        }
        #endregion

        #region BK_StatementLinesSource

        ObservableCollection<DOFinBankStatementTran> _statementLinesSource = new ObservableCollection<DOFinBankStatementTran>();
        public static readonly PropertyChangedEventArgs _statementLinesSourceEventArgs = ObservableHelper.CreateArgs<CbBankRecViewModelBase>(x => x.StatementLinesSource);
        /// <summary>
        /// Virtual so derived screens can supply or replace the line collection; the setter
        /// compares references, not contents.
        /// </summary>
        public virtual ObservableCollection<DOFinBankStatementTran> StatementLinesSource
        {
            get { return _statementLinesSource; }
            set
            {
                if (_statementLinesSource == value)
                    return;

                _statementLinesSource = value;
                NotifyPropertyChanged(_statementLinesSourceEventArgs);
            }
        }
        #endregion

        #region BC_SelectedStatementLine

        DOFinBankStatementTran _selectedStatementLine;
        DOFinBankStatementTran _lastSelectedStatementLine;
        public static readonly PropertyChangedEventArgs _selectedStatementLineEventArgs = ObservableHelper.CreateArgs<CbBankRecViewModelBase>(x => x.SelectedStatementLine);

        /// <summary>
        /// Reading with nothing selected selects the first line; on an empty collection it stays
        /// null.
        /// </summary>
        public DOFinBankStatementTran SelectedStatementLine
        {
            get
            {
                if (_selectedStatementLine == null)
                {
                    _selectedStatementLine = StatementLinesSource.FirstOrDefault();
                }
                return _selectedStatementLine;
            }
            set
            {
                // The previous selection is recorded on every assignment, even an unchanged one,
                // which the cell-edit logic uses to detect leaving the last line.
                _lastSelectedStatementLine = _selectedStatementLine;

                if (_selectedStatementLine != value)
                {
                    _selectedStatementLine = value;

                    //Check if the bank account is set. This can certainly happen when return on last line and cursor returns to first line
                    if (_selectedStatementLine != null && 
                        _selectedStatementLine.GLBankAccount == null && 
                        _selectedStatementLine.GLBankAccountID != 0 &&
                        _selectedStatementLine.GLBankAccountID == CurrentBankAccount.AccountID)
                    {
                        _selectedStatementLine.GLBankAccount = CurrentBankAccount;
                    }

                    //Update the line number status field whenever a new line is selected
                    UpdateLineNumberStatus();

                    // Notification is raised only when the selection actually changed.
                    NotifyPropertyChanged(_selectedStatementLineEventArgs);
                }
            }
        }
        #endregion

        #region BK_LineNumberStatus
        string _lineNumberStatus;
        public static readonly PropertyChangedEventArgs _lineNumberStatusEventArgs
            = ObservableHelper.CreateArgs<CbBankRecViewModelBase>(x => x.LineNumberStatus);
        public string LineNumberStatus
        {
            get { return _lineNumberStatus; }
            set
            {
                if (_lineNumberStatus != value)
                {
                    _lineNumberStatus = value;
                    NotifyPropertyChanged(_lineNumberStatusEventArgs);
                }
            }
        }
        #endregion

        #region BK_SelectableDateEnd

        DateTime _selectableDateEnd = GlobalConstants.MaximumDate;
        public static readonly PropertyChangedEventArgs _selectableDateEndEventArgs = ObservableHelper.CreateArgs<CbBankRecViewModelBase>(x => x.SelectableDateEnd);
        /// <summary>
        /// While the stored end is still GlobalConstants.MaximumDate and ShowAll is off, the getter
        /// adopts EndDate through the setter, raising a change notification from a read.
        /// </summary>
        public DateTime SelectableDateEnd
        {
            get
            {
                if (_selectableDateEnd == GlobalConstants.MaximumDate)
                {
                    if (!ShowAll)
                    {
                        SelectableDateEnd = EndDate;
                    }
                }
                return _selectableDateEnd;
            }
            set
            {
                // The comparison uses the full value, but only its date part is stored, so
                // time-of-day differences are dropped.
                if (_selectableDateEnd != value)
                {
                    _selectableDateEnd = value.Date;
                    NotifyPropertyChanged(_selectableDateEndEventArgs);
                }
            }
        }
        #endregion

        #region BK_IsClosing

        bool _isClosing = false;
        public static readonly PropertyChangedEventArgs _isClosingEventArgs = ObservableHelper.CreateArgs<CbBankRecViewModelBase>(x => x.IsClosing);

        public bool IsClosing
        {
            get { return _isClosing; }
            set
            {
                if (_isClosing == value)
                    return;

                _isClosing = value;
                NotifyPropertyChanged(_isClosingEventArgs);
            }
        }

        /// <summary>
        /// Saves pending lines before the workspace closes. The flag is set directly without a
        /// change notification. A ValidationException shows the reason, clears the flag and refuses
        /// to close. Any other exception is shown and logged, and closing still goes ahead, with
        /// unsaved changes.
        /// </summary>
        public override bool CanClose()
        {
            _isClosing = true;

            try
            {
                // With no lines there is nothing to save and closing is always allowed.
                if (StatementLinesSource.Count > 0)
                {
                    SaveStatement();

                    if (_hasValidationErrors)
                        return false;
                }
            }
            catch (Exception ex)
            {
                _messageBoxService.ShowInformation("Changes have not been saved\r\n" + ex.Message);
                CurrentClientHelper.ClientAudit.LogException(ex, EventCategory.UI_Exception);

                if (ex.GetType() == typeof(ValidationException))
                {
                    _isClosing = false;
                    return false;
                }
            }

            return true;
        }

        #endregion

        #region BK_CurrentBankAccount

        DOFinAccountGL _currentBankAccount;
        public static readonly PropertyChangedEventArgs _currentBankAccountEventArgs = InfObservableHelper.CreateArgs<CbBankRecViewModelBase>(x => x.CurrentBankAccount);

        /// <summary>
        /// Several members read this account without null checks, including the selection setter,
        /// the cell-edit handler and PrepareStatementLinesForSaving.
        /// </summary>
        public DOFinAccountGL CurrentBankAccount
        {
            get { return _currentBankAccount; }
            set
            {
                if (_currentBankAccount == value)
                    return;

                _currentBankAccount = value;
                NotifyPropertyChanged(_currentBankAccountEventArgs);
            }
        }

        #endregion

        #region BK_ShowAll

        bool _showAll;
        public static readonly PropertyChangedEventArgs _showAllEventArgs = ObservableHelper.CreateArgs<CbBankRecViewModelBase>(x => x.ShowAll);
        /// <summary>
        /// Holds the EndDate in force when ShowAll was turned on, so turning it off restores that
        /// date.
        /// </summary>
        DateTime lastEndDate;
        public bool ShowAll
        {
            get { return _showAll; }
            set
            {
                // While the last save failed validation, toggling is ignored so the date range
                // cannot change over invalid lines.
                if (_hasValidationErrors)
                    return;

                if (_showAll == value)
                    return;

                _showAll = value;

                // Turning ShowAll on writes _endDate directly to the maximum date, which skips the
                // EndDate setter's clamping, its notification and its save. It widens
                // SelectableDateEnd and then saves explicitly.
                if (_showAll)
                {
                    lastEndDate = _endDate;
                    _endDate = GlobalConstants.MaximumDate;
                    SelectableDateEnd = _endDate;
                    SaveStatementCommand.Execute(true);
                }
                else
                {
                    // Turning ShowAll off goes through the EndDate setter, which clamps to
                    // SelectableDateStart, updates SelectableDateEnd and saves.
                    EndDate = lastEndDate;
                }
                IsEndDateEnabled = !ShowAll;
                NotifyPropertyChanged(_showAllEventArgs);
            }
        }

        #endregion

        #region BK_EndDate

        /// <summary>
        /// The initial end date is whatever GlobalFunctions.LastOfMonth returns for the current
        /// time.
        /// </summary>
        DateTime _endDate = GlobalFunctions.LastOfMonth(DateTime.Now);
        public static readonly PropertyChangedEventArgs _endDateEventArgs = ObservableHelper.CreateArgs<CbBankRecViewModelBase>(x => x.EndDate);

        public DateTime EndDate
        {
            get { return _endDate; }
            set
            {
                // The equality check uses the raw value, but the stored value is date-only and
                // clamped, e.g. setting the 5th when SelectableDateStart is the 10th stores the
                // 10th.
                if (_endDate == value)
                    return;

                _endDate = value.Date;
                if (_endDate < SelectableDateStart)
                {
                    _endDate = SelectableDateStart;
                }
                
                NotifyPropertyChanged(_endDateEventArgs);
                if (!ShowAll)
                {
                    SelectableDateEnd = EndDate;
                }
                // Every accepted change saves the lines; a validation failure is reported by the
                // save command and sets _hasValidationErrors.
                SaveStatementCommand.Execute(true);
            }
        }

        #endregion

        #region BK_IsEndDateEnabled

        bool _isEndDateEnabled = true;
        public static readonly PropertyChangedEventArgs _isEndDateEnabledEventArgs = InfObservableHelper.CreateArgs<CbBankRecViewModelBase>(x => x.IsEndDateEnabled);

        public bool IsEndDateEnabled
        {
            get { return _isEndDateEnabled; }
            set
            {
                if (_isEndDateEnabled == value)
                    return;

                _isEndDateEnabled = value;
                NotifyPropertyChanged(_isEndDateEnabledEventArgs);
            }
        }

        #endregion

        #region BK_BankAccounts

        ObservableCollection<DOFinAccountGL> _bankAccounts;
        public static readonly PropertyChangedEventArgs _bankAccountsEventArgs = ObservableHelper.CreateArgs<CbBankRecViewModelBase>(x => x.BankAccounts);

        public ObservableCollection<DOFinAccountGL> BankAccounts
        {
            get { return _bankAccounts; }
            set
            {
                if (_bankAccounts == value)
                    return;

                _bankAccounts = value;
                NotifyPropertyChanged(_bankAccountsEventArgs);
            }
        }

        #endregion

        #region BK_TaxGroups

        ObservableCollection<DOFinTaxGroup> _taxGroups;
        public static readonly PropertyChangedEventArgs _taxGroupsEventArgs = ObservableHelper.CreateArgs<CbBankRecViewModelBase>(x => x.TaxGroups);

        /// <summary>
        /// Built on first read from TaxGroupsAll, so TaxGroupsAll must be assigned before this is
        /// read.
        /// </summary>
        public ObservableCollection<DOFinTaxGroup> TaxGroups
        {
            get
            {
                if (_taxGroups == null)
                {
                    // Only groups that are not deleted and are active are kept, ordered by group
                    // name; ConvertTaxExclusive and CheckTaxForFundsTransfer look groups up in
                    // this filtered list.
                    TaxGroups = new ObservableCollection<DOFinTaxGroup>(
                        TaxGroupsAll.Where(x => !x.IsDeleted).Where(x => x.IsActive)
                        .OrderBy(x => x.TaxGroup).ToList());
                }
                return _taxGroups;
            }
            set
            {
                if (_taxGroups == value)
                    return;

                _taxGroups = value;
                NotifyPropertyChanged(_taxGroupsEventArgs);
            }
        }

        #endregion

        #region BK_TaxGroupsAll

        ObservableCollection<DOFinTaxGroup> _taxGroupsAll;
        public static readonly PropertyChangedEventArgs _taxGroupsAllEventArgs = ObservableHelper.CreateArgs<CbBankRecViewModelBase>(x => x.TaxGroupsAll);

        public ObservableCollection<DOFinTaxGroup> TaxGroupsAll
        {
            get { return _taxGroupsAll; }
            set
            {
                if (_taxGroupsAll == value)
                    return;

                _taxGroupsAll = value;
                NotifyPropertyChanged(_taxGroupsAllEventArgs);

                // Every new TaxGroupsAll rebuilds the filtered TaxGroups list, which replaces the
                // collection bound to the view.
                TaxGroups = new ObservableCollection<DOFinTaxGroup>(
                    TaxGroupsAll.Where(x => !x.IsDeleted).Where(x => x.IsActive)
                    .OrderBy(x => x.TaxGroup).ToList());
            }
        }

        #endregion

        #region BK_StatementLinesSplitRef

        List<DOFinBankStatementTran> _statementLinesSplitRef;
        public static readonly PropertyChangedEventArgs _statementLinesSplitRefEventArgs = ObservableHelper.CreateArgs<CbBankRecViewModelBase>(x => x.StatementLinesSplitRef);

        /// <summary>
        /// Secondary lines that are saved and posted after the main lines, and only when this list
        /// holds entries; they do not pass through PrepareStatementLinesForSaving.
        /// </summary>
        public List<DOFinBankStatementTran> StatementLinesSplitRef
        {
            get { return _statementLinesSplitRef; }
            set
            {
                if (_statementLinesSplitRef == value)
                    return;

                _statementLinesSplitRef = value;
                NotifyPropertyChanged(_statementLinesSplitRefEventArgs);
            }
        }

        #endregion

        #region BK_PaymentMethods

        ObservableCollection<DOLookupExternal> _paymentMethods;
        public static readonly PropertyChangedEventArgs _paymentMethodsEventArgs = InfObservableHelper.CreateArgs<CbBankRecViewModelBase>(x => x.PaymentMethods);

        /// <summary>
        /// Loaded on first read from the cached PayType lookups and kept for later reads.
        /// </summary>
        public ObservableCollection<DOLookupExternal> PaymentMethods
        {
            get
            {
                if (_paymentMethods == null)
                {
                    var cachedPayTypesList = CurrentClientHelper.ClientLookup.GetLookupExternalsCached(LookupExternal.PayType, false);
                    PaymentMethods = new ObservableCollection<DOLookupExternal>(cachedPayTypesList);
                }
                return _paymentMethods;
            }
            set
            {
                if (_paymentMethods == value)
                    return;

                _paymentMethods = value;
                NotifyPropertyChanged(_paymentMethodsEventArgs);
            }
        }

        #endregion

        #region BK_Branches

        ObservableCollection<DOLookupExternal> _branches;
        public static readonly PropertyChangedEventArgs _branchesEventArgs = ObservableHelper.CreateArgs<CbBankRecViewModelBase>(x => x.Branches);

        public ObservableCollection<DOLookupExternal> Branches
        {
            get { return _branches; }
            set
            {
                if (_branches == value)
                    return;

                _branches = value;
                NotifyPropertyChanged(_branchesEventArgs);
            }
        }

        #endregion

        #endregion

        #region Methods

        #region Data

        /// <summary>
        /// Replaces BankAccounts through its setter, so bound views are notified.
        /// </summary>
        public void GetAllBankAccountsFromDatabase()
        {
            BankAccounts = new ObservableCollection<DOFinAccountGL>(
                CurrentClientHelper.ClientFinancial.GetAllBankAccounts());
        }

        #region Tax

        /// <summary>
        /// Returns the tax portion of a line's amount. Credit is used when it exceeds Debit,
        /// otherwise Debit. The rates counted are those of the line's tax group that are not system
        /// rates, whose DateFrom and DateTo include the transaction date, and whose region contains
        /// the line's region (or the line has region 0). Only positive rates add to the total. With
        /// no matching rate the total rate is 0, so the result is 0.
        /// </summary>
        public decimal GetTheTaxComponent(DOFinBankStatementTran tran)
        {
            var row = new List<DOFinTaxRate>();
            var isIncoming = (tran.Credit > tran.Debit);
            var amount = isIncoming ? Convert.ToDecimal(tran.Credit) : Convert.ToDecimal(tran.Debit);
            var taxExcl = Convert.ToDecimal("0.0");
            decimal taxComponent = Convert.ToDecimal("0.0");
            decimal overallTaxRate = Convert.ToDecimal("0.0");

            // The group's rate links only carry IDs, so each one is matched against the full rate
            // list fetched here.
            var taxGroupRates = CurrentClientHelper.ClientFinancial.GetTaxGroupRates(tran.TaxGroupID);
            var taxRatesList = CurrentClientHelper.ClientFinancial.GetTaxRates(false);

            var hasTaxRate = false;

            foreach (var groupRate in taxGroupRates)
            {
                var groupRateTaxRateID = groupRate.TaxRateID;
                var singleRate = taxRatesList.FirstOrDefault(x => x.FinTaxRateID == groupRateTaxRateID);

                if (singleRate != null && !singleRate.IsSystem)

                {
                    DateTime fromDate = tran.TransactionDate;
                    if (fromDate.CompareTo(singleRate.DateFrom) >= 0)
                    {
                        if (tran.TransactionDate.CompareTo(singleRate.DateTo) <= 0)
                        {
                            // Rates without a loaded region object get it filled in from the
                            // region list so the containment test below has something to compare.
                            if (singleRate.TaxRegion == null && singleRate.TaxRegionID != 0)
                            {
                                singleRate.TaxRegion = CurrentClientHelper.ClientFinancial
                                                                          .GetTaxRegions()
                                                                          .SingleOrDefault(x =>
                                    x.TaxRegionID == singleRate.TaxRegionID);
                            }

                            // A line with TaxRegionID 0 accepts every rate that passes the date
                            // checks.
                            if (CurrentClientHelper.ClientFinancial.IsTaxRegionContainedWithin(tran.TaxRegionID,
                                                                                                singleRate.TaxRegion)
                            || tran.TaxRegionID == 0)
                            {
                                row.Add(singleRate);
                                if (singleRate.Rate > 0)
                                {
                                    overallTaxRate = overallTaxRate + Convert.ToDecimal(singleRate.Rate);
                                }
                                hasTaxRate = true;
                            }
                        }
                    }
                }
            }

            // When no rate matched but the line has a group, a warning naming the group and the
            // line's region is written to the audit log; the calculation still continues with a
            // rate of 0.
            if (!hasTaxRate)
            {
                if (tran.TaxGroupID != 0)
                {
                    var taxGroups = CurrentClientHelper.ClientFinancial.GetTaxGroups(false);
                    var selectedTaxGroup = taxGroups.SingleOrDefault(x => x.TaxGroupID == tran.TaxGroupID);

                    if (selectedTaxGroup != null)
                    {
                        var eventDescription = string.Format("The Tax rate could not be calculated as the selected Tax Group {0} does not fall within the selected Tax Region {1}.", selectedTaxGroup.TaxGroup, tran.TaxRegion.TaxRegion);
                        CurrentClientHelper.ClientAudit.LogEvent(EventLogEntryTypeInfusion.Warning,
                            EventCategory.Tax, "Calculate the tax rate", eventDescription);
                    }
                }
            }


            // Inclusive amounts already contain the tax, e.g. 115 at a total rate of 15 gives 115
            // / 115 × 15 = 15.
            if (tran.TaxMode == TaxModeType.INCLUSIVE)
            {
                //incoming TaxIncl amount
                taxExcl = amount / (100 + Convert.ToDecimal(overallTaxRate));
                taxComponent = (taxExcl * overallTaxRate);
            }
            else
            {
                // Exclusive amounts exclude the tax, e.g. 100 at 15 gives 100 / 100 × 15 = 15.
                var dTaxIncl = amount / 100;
                taxComponent = dTaxIncl * overallTaxRate;
            }

            return taxComponent;
        }


        /// <summary>
        /// A line whose counter account is another bank account in BankAccounts is a transfer
        /// between accounts. Unless it is posted, it gets the tax group named exactly "Exempt",
        /// which must exist in TaxGroups.
        /// </summary>
        public void CheckTaxForFundsTransfer(DOFinBankStatementTran line)
        {
            var linebanktype = BankAccounts.FirstOrDefault(x => x.AccountID == line.TransactionGLAccountID);

            if (linebanktype != null && line.TransactionGLAccountID != line.GLBankAccountID && !line.IsPosted)
            {
                var selectedTaxGroup = TaxGroups.FirstOrDefault(x => x.TaxGroup == "Exempt");
                line.TaxGroupID = selectedTaxGroup.TaxGroupID;
            }
        }

        /// <summary>
        /// Changes each line in place before save or post. It stamps the current bank account and
        /// copies Payee into Description. It prunes splits that have no GL account or a zero total,
        /// and fills empty split fields from the parent. It turns negative split totals positive,
        /// and converts exclusive tax on splits and then on the parent. Because conversion marks
        /// lines INCLUSIVE, running this again adds no further tax.
        /// </summary>
        public void PrepareStatementLinesForSaving()
        {
            foreach (var statementLine in StatementLinesSource)
            {
                statementLine.GLBankAccount = CurrentBankAccount;

                statementLine.Description = statementLine.Payee;

                if (statementLine.HasChildren)
                {
                    // Splits with no GL account or with Credit + Debit of 0 are dropped, and the
                    // filtered list replaces Children.
                    statementLine.Children = statementLine.Children.Where(x => 
                        x.TransactionGLAccountID != 0 && 
                        !(x.Credit + x.Debit == 0))
                        .ToList();

                    foreach (var split in statementLine.Children)
                    {
                        statementLine.GLBankAccount = CurrentBankAccount;
                        split.Description = statementLine.Payee;

                        // Only empty strings are replaced with the parent's values; a null
                        // Reference, Payee or Notes is left as it is.
                        if (split.Reference == string.Empty)
                        {
                            split.Reference = statementLine.Reference;
                        }
                        if (split.Payee == string.Empty)
                        {
                            split.Payee = statementLine.Payee;
                        }
                        if (split.Notes == string.Empty)
                        {
                            split.Notes = split.Detail2;
                        }

                        // Rounding splits and posted splits keep their amounts and tax settings
                        // unchanged.
                        if (!split.IsRounding && !split.IsPosted)
                        {
                            var isDebit = split.Credit > split.Debit;

                            // A negative total moves to the other column as a positive amount:
                            // Credit 0 and Debit −50 become Credit 50 and Debit 0, while Credit
                            // −50 and Debit 0 become Debit 50 and Credit 0.
                            if (split.Credit + split.Debit < 0)
                            {
                                if(isDebit)
                                {
                                    split.Credit = split.Debit * -1;
                                    split.Debit = 0;
                                }
                                else
                                {
                                    split.Debit = split.Credit * -1;
                                    split.Credit = 0;
                                }
                            }


                            ConvertTaxExclusive(split);
                            CheckTaxForFundsTransfer(split);
                        }
                    }
                }
                // The parent line is converted and checked even when it is posted, unlike its
                // splits.
                ConvertTaxExclusive(statementLine);
                CheckTaxForFundsTransfer(statementLine);
            }
        }

        /// <summary>
        /// Adds exclusive tax into a line's amount and marks the line INCLUSIVE. Debit 100 with a
        /// 15 rate becomes Debit 115.00, and Credit wins only when it is strictly larger. A line in
        /// the first group whose name contains "Custom" is only marked INCLUSIVE, and its amounts
        /// stay unchanged.
        /// </summary>
        void ConvertTaxExclusive(DOFinBankStatementTran statementLine)
        {
            var isCredit = statementLine.Credit > statementLine.Debit;
            var customTaxGroup = TaxGroups.FirstOrDefault(x => x.TaxGroup.Contains("Custom"));
            if (customTaxGroup != null && statementLine.TaxGroupID == customTaxGroup.TaxGroupID)
            {
                statementLine.TaxMode = TaxModeType.INCLUSIVE;
                return;
            }
            if (statementLine.TaxMode == TaxModeType.EXLUSIVE)
            {

                decimal taxComponent = GetTheTaxComponent(statementLine);
                if (isCredit)
                {
                    statementLine.Credit = Math.Round(statementLine.Credit + Convert.ToDouble(taxComponent), 2);
                }
                else
                {
                    statementLine.Debit = Math.Round(statementLine.Debit + Convert.ToDouble(taxComponent), 2);
                }
                statementLine.TaxMode = TaxModeType.INCLUSIVE;
            }
        }
        #endregion

        /// <summary>
        /// Synchronous form of the balance calculation: reconciled debits are subtracted and
        /// credits added to the starting balance, e.g. 1000 with a reconciled debit of 200 and a
        /// credit of 50 gives 850, and the result is returned without rounding.
        /// </summary>
        public double CalculateStatementClosingBalance(double balance)
        {
            // Resetting the start date makes the setter rescan, moving it up to the latest
            // reconciled line with an amount.
            SelectableDateStart = GlobalConstants.MinimumDate;

            foreach (var statementLine in StatementLinesSource)
            {
                if (statementLine.IsReconciled)
                {
                    balance = balance - statementLine.Debit;
                    balance = balance + statementLine.Credit;
                }
            }
            return balance;
        }

        public virtual void CalculateStatementClosingBalanceAsync(double balance)
        {
            SelectableDateStart = GlobalConstants.MinimumDate;
            // Amounts are copied into a plain list on the calling thread, so the background work
            // does not read the observable collection.
            var reconciledLines = StatementLinesSource
                .Where(l => l.IsReconciled)
                .Select(l => new { l.Debit, l.Credit })
                .ToList();
            // The same sum as the synchronous version runs in the background task; its result is
            // rounded to two decimals and assigned to ClosingBalance, which also notifies
            // Variance.
            new BackgroundTaskManager<double, double>(
                x => reconciledLines.Aggregate(balance, (b, l) => b - l.Debit + l.Credit),
                result =>
                {
                    ClosingBalance = Math.Round(result, 2);
                }) { WorkerArgument = 0D }.RunBackgroundTask();
        }

        public void UpdateLineNumberStatus()
        {
            // The count includes every line, including the blank line added for new entries.
            LineNumberStatus = String.Format("Number of Statement Lines: {0}", StatementLinesSource.Count);
        }

        /// <summary>
        /// Reloads the accounts by writing the field directly, so unlike
        /// GetAllBankAccountsFromDatabase it raises no change notification.
        /// </summary>
        public void RefreshBankAccount()
        {
            _bankAccounts = new ObservableCollection<DOFinAccountGL>(
                               CurrentClientHelper.ClientFinancial.GetAllBankAccounts());
        }
        #endregion

        #endregion
    }
}
