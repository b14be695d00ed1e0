/*
 * Edits one bank-statement import rule in a popup and splits it into child lines, each with an
 * account and a percentage or fixed amount. Callers set IsCodeToMode, CurrentTran and CurrentRule
 * before the bound properties are read, because ChildRules, OtherParty and Memo load lazily from
 * them on first get. The grid commands add, delete and auto-append child lines. OK checks that the
 * split totals balance and then closes the popup. SaveRule must run before SaveChildRules, because
 * the children take the parent's RuleID that SaveRule obtains. In code-to mode, memo and
 * other-party edits are written through to the transaction; otherwise they go to the rule.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Text;
using Cinch;
using Infusion.BFProxy;
using Infusion.CommonUtilities;
using Infusion.CommonUtilities.Exceptions;
using Infusion.CommonUtilities.Helpers;
using Infusion.DataObjects;
using Infusion.DataObjects.Financials;
using Infusion.DataObjects.Helpers;

namespace Infusion.ViewModels
{
    /// <summary>
    /// A ViewModel for an Add Edit form
    /// </summary>
    public class CbImportAddEditRuleViewModel : InfViewModelBase
    {
        /// <summary>
        /// Name validation attached to RuleName in the constructor. The delegate returns true when
        /// the name is empty, which marks the value as failing with the given message. The check
        /// applies only outside code-to mode.
        /// </summary>
        static readonly SimpleRule _nameEmptyFieldRule = new SimpleRule("DataValue",
            "Name cannot be empty.",
            delegate(object domainObject)
                {
                    // The cast holds because this rule is only added to RuleName, a
                    // DataWrapper<string> whose parent view model is this class.
                    DataWrapper<string> wrapper = (DataWrapper<string>)domainObject;
                    bool result = false;
                    // In code-to mode the empty check is skipped and result stays false, so any
                    // name, including an empty one, passes.
                    if ((wrapper.ParentViewModel as CbImportAddEditRuleViewModel).IsCodeToMode == false)
                    {
                        result = string.IsNullOrEmpty(wrapper.DataValue);
                    }

                    return result;
                });

        #region Constructor

        /// <summary>
        /// Constructor.
        /// </summary>
        public CbImportAddEditRuleViewModel()
        {
            // Starts in GL-account mode, so IsGLAccount reads true until another type is assigned.
            ProcessAssignToType = CashbookImportAssignToType.GLAccount;

            // Each command pairs a can-execute property with its execute method. SimpleCommand
            // re-reads the property to enable or disable the bound button.
            OKCommand =
                new SimpleCommand<object, object>(x => CanExecuteOKCommand, x => ExecuteOKCommand());
            AddNewLineCommand =
                new SimpleCommand<object, object>(x => CanExecuteAddNewLineCommand, x => ExecuteAddNewLineCommand());
            DeleteLineCommand =
                new SimpleCommand<object, object>(x => CanExecuteDeleteLineCommand, x => ExecuteDeleteLineCommand());
            RowEditEndedCommand =
                new SimpleCommand<object, object>(x => CanExecuteRowEditEndedCommand, x => ExecuteRowEditEndedCommand());

            // _ruleNameChangeArgs is already set here because the static constructor runs before
            // any instance constructor. The empty-name rule is attached only after the wrapper
            // exists.
            RuleName = new DataWrapper<string>(this, _ruleNameChangeArgs);
            _ruleName.AddRule(_nameEmptyFieldRule);
        }

        #endregion

        #region ObserverArgs

        /// <summary>
        /// Builds each PropertyChangedEventArgs once per type so the setters reuse the same
        /// instances instead of allocating on every change. The field initialisers depend on this
        /// running before any instance is created.
        /// </summary>
        static CbImportAddEditRuleViewModel()
        {
            _currentTranEventArgs = ObservableHelper.CreateArgs<CbImportAddEditRuleViewModel>(x => x.CurrentTran);
            _currentRuleEventArgs = ObservableHelper.CreateArgs<CbImportAddEditRuleViewModel>(x => x.CurrentRule);
            _currentBankAccountEventArgs =
                ObservableHelper.CreateArgs<CbImportAddEditRuleViewModel>(x => x.CurrentBankAccountID);
            _selectedGLAccountEventArgs =
                ObservableHelper.CreateArgs<CbImportAddEditRuleViewModel>(x => x.SelectedGLAccount);
            _processAssignToTypeEventArgs = ObservableHelper.CreateArgs<CbImportAddEditRuleViewModel>(x => x.ProcessAssignToType);
            _isGLAccountEventArgs = ObservableHelper.CreateArgs<CbImportAddEditRuleViewModel>(x => x.IsGLAccount);
            _useAutopayEventArgs = ObservableHelper.CreateArgs<CbImportAddEditRuleViewModel>(x => x.UseAutopay);
            _isAllBanksEventArgs = ObservableHelper.CreateArgs<CbImportAddEditRuleViewModel>(x => x.IsAllBanks);
            _childRulesEventArgs = ObservableHelper.CreateArgs<CbImportAddEditRuleViewModel>(x => x.ChildRules);
            _selectedChildRuleEventArgs = ObservableHelper.CreateArgs<CbImportAddEditRuleViewModel>(x => x.SelectedChildRule);
            _isCodeToModeEventArgs = ObservableHelper.CreateArgs<CbImportAddEditRuleViewModel>(x => x.IsCodeToMode);
            _isNewRuleEventArgs = ObservableHelper.CreateArgs<CbImportAddEditRuleViewModel>(x => x.IsNewRule);
            _partyLabelTextEventArgs = ObservableHelper.CreateArgs<CbImportAddEditRuleViewModel>(x => x.PartyLabelText);
            _memoLabelTextEventArgs = ObservableHelper.CreateArgs<CbImportAddEditRuleViewModel>(x => x.MemoLabelText);
            _otherPartyEventArgs = ObservableHelper.CreateArgs<CbImportAddEditRuleViewModel>(x => x.OtherParty);
            _memoEventArgs = ObservableHelper.CreateArgs<CbImportAddEditRuleViewModel>(x => x.Memo);
            _assignedTypesEventArgs = ObservableHelper.CreateArgs<CbImportAddEditRuleViewModel>(x => x.AssignedTypes);
            _selectedAssignedTypeEventArgs = ObservableHelper.CreateArgs<CbImportAddEditRuleViewModel>(x => x.SelectedAssignedType);
            _selectedAssignedEnumEventArgs = InfObservableHelper.CreateArgs<CbImportAddEditRuleViewModel>(x => x.SelectedAssignedTypeEnum);
            _totalAmountEventArgs = InfObservableHelper.CreateArgs<CbImportAddEditRuleViewModel>(x => x.TotalAmount);
            _showAmountTextBoxEventArgs =
                InfObservableHelper.CreateArgs<CbImportAddEditRuleViewModel>(x => x.ShowAmountTextBox);
            _isEnabledAmountTextBoxEventArgs =
                InfObservableHelper.CreateArgs<CbImportAddEditRuleViewModel>(x => x.IsEnabledAmountTextBox);
            _ruleNameChangeArgs = InfObservableHelper.CreateArgs<CbImportAddEditRuleViewModel>(x => x.RuleName);
            _isChildRulesGridEnabledEventArgs = InfObservableHelper.CreateArgs<CbImportAddEditRuleViewModel>(x => x.IsChildRulesGridEnabled);
        }

        #endregion ObserverArgs

        #region OKCommand

        /// <summary>
        /// Determines if the OKCommand can be executed
        /// </summary>
        /// <returns>True if can be, otherwise false</returns>
        bool CanExecuteOKCommand
        {
            // Only lines with an account count. Either their percentages must total exactly 100,
            // or their fixed amounts must be non-zero and equal TotalAmount. For example, 60% +
            // 40% passes, and fixed amounts 30 + 70 pass against a total of 100. If there are no
            // counted lines, or the name is invalid, OK stays disabled.
            get
            {
                bool result = true;

                decimal totalPercentage = 0;
                decimal totalFixedAmount = 0;

                // Lines with AccountID 0 are skipped. This includes the blank trailing line that
                // ChildRules and RowEditEnded keep appending.
                List<DOFinBankStatementImportRule> rules =
                    ChildRules.Where(x => x.AccountID != 0).ToList();

                if (rules.Count > 0)
                {
                    foreach (DOFinBankStatementImportRule rule in rules)
                    {
                        // The double values are summed as decimal so the comparison with 100 is
                        // exact. For example, 33.33 + 33.33 + 33.34 gives 100 as decimal, where a
                        // double sum may not.
                        totalPercentage += Convert.ToDecimal(rule.Percentage);
                        totalFixedAmount += Convert.ToDecimal(rule.FixedAmount);
                    }

                    if (totalPercentage != 100)
                    {
                        // This check is reached only when the percentages miss 100. For example,
                        // 50% with no fixed amounts fails because totalFixedAmount is 0. Fixed
                        // amounts of 40 and 50 against a total of 100 fail because 90 differs.
                        if (totalFixedAmount == 0 || totalFixedAmount != Convert.ToDecimal(TotalAmount))
                        {
                            result = false;
                        }
                    }

                    if (result)
                    {
                        // Each time the check passes, the summed fixed amount is written onto the
                        // parent rule. Each counted line is then checked by
                        // ValidateStatementChildImportRule, and one failing line disables OK.
                        CurrentRule.FixedAmount = Convert.ToDouble(totalFixedAmount);

                        foreach (DOFinBankStatementImportRule rule in rules)
                        {
                            if (CurrentClientHelper.ClientFinancial.ValidateStatementChildImportRule(rule) == false)
                            {
                                result = false;
                            }
                        }
                    }
                }
                else
                {
                    result = false;
                }

                // The RuleName wrapper's validity also gates OK. In code-to mode its only rule
                // never fails.
                if (RuleName.IsValid == false)
                {
                    result = false;
                }

                return result;
            }
        }

        /// <summary>
        /// For Binding
        /// </summary>
        public SimpleCommand<object, object> OKCommand { get; private set; }

        /// <summary>
        /// Execute OKCommand
        /// </summary>
        void ExecuteOKCommand()
        {
            // Runs the checks that are shown as messages rather than by disabling the button. All
            // problems are collected into one text so the user sees them together.
            try
            {
                bool changesAreValid = true;
                StringBuilder sb = new StringBuilder("Please fix the following issues before saving:");            
                //Validate
                if (string.IsNullOrWhiteSpace(Memo) && string.IsNullOrWhiteSpace(OtherParty))
                {
                  // Fails only when both memo and other party are null, empty or whitespace.
                  // Filling either one is enough.
                  sb.AppendLine("The memo or other party must be completed");
                  changesAreValid = false;
                }

                // Make sure all lines have a GL account.
                if (ChildRules.Any(x => x.AccountID == 0 && (x.FixedAmount != 0 || x.Percentage != 0)))
                {
                    // A line without an account but with a non-zero percentage or fixed amount is
                    // an error. A completely blank line passes here and is ignored by the save
                    // filter.
                    sb.AppendLine("All lines must have a valid GL Account.");
                    changesAreValid = false;
                }

                // If changes are valid, close the popup, otherwise show error
                if (changesAreValid)
                {
                    // The typed name is copied onto the rule only when the checks pass. Closing
                    // the popup does not save; SaveRule and SaveChildRules do that.
                    CurrentRule.DisplayName = RuleName.DataValue;
                    CloseActivePopUpCommand.Execute(true);
                }
                else
                {
                    // Shows every collected issue in one information box and leaves the popup
                    // open.
                    _messageBoxService.ShowInformation(sb.ToString());
                }
            }
            catch (Exception ex)
            {
                // Same handling as the other commands. ExceptionHelper checks the exception, its
                // message is shown to the user, and it is logged under UnhandledGeneral.
                ExceptionHelper.CheckExceptionType(ex, typeof(GlobalException));
                _messageBoxService.ShowError(ex.Message);
                CurrentClientHelper.ClientAudit.LogException(ex, EventCategory.UnhandledGeneral);
            }
        }

        #endregion OKCommand

        #region AddNewLineCommand

        /// <summary>
        /// Determines if the AddNewLineCommand can be executed
        /// </summary>
        /// <returns>True if can be, otherwise false</returns>
        bool CanExecuteAddNewLineCommand
        {
            // Adding a line is always allowed.
            get { return true; }
        }

        /// <summary>
        /// For Binding
        /// </summary>
        public SimpleCommand<object, object> AddNewLineCommand { get; private set; }

        /// <summary>
        /// Execute AddNewLineCommand
        /// </summary>
        void ExecuteAddNewLineCommand()
        {
            try
            {
                // The new line copies the parent's ID, party, memo, bank and name. The
                // ParentRuleID may still be 0 for an unsaved parent; SaveChildRules sets it again
                // after SaveRule returns the real ID.
                DOFinBankStatementImportRule childCbiRule = CurrentClientHelper.ClientFinancial.CreateBankStatementImportRule();
                childCbiRule.ParentRuleID = CurrentRule.RuleID;
                childCbiRule.OtherParty = CurrentRule.OtherParty;
                childCbiRule.Memo = CurrentRule.Memo;
                childCbiRule.ProcessType = CashbookImportAssignToType.GLAccount; // Has to be gl account for child.
                childCbiRule.BankAccountID = CurrentRule.BankAccountID;
                childCbiRule.DisplayName = CurrentRule.DisplayName;

                // Reads the field directly, so the collection must already exist. The ChildRules
                // getter assigns it before calling this. Only the first line defaults to 100%, so
                // a single line passes the OK check once it has an account.
                if (_childRules.Count == 0)
                {
                    // If it's the first line, make it 100%
                    childCbiRule.Percentage = Convert.ToDouble(100);
                }

                // Adding to the ObservableCollection raises CollectionChanged, so a bound grid
                // shows the new row.
                _childRules.Add(childCbiRule);
            }
            catch (Exception ex)
            {
                ExceptionHelper.CheckExceptionType(ex, typeof(GlobalException));
                _messageBoxService.ShowError(ex.Message);
                CurrentClientHelper.ClientAudit.LogException(ex, EventCategory.UnhandledGeneral);
            }
        }

        #endregion AddNewLineCommand

        #region DeleteLineCommand

        /// <summary>
        /// Determines if the DeleteLineCommand can be executed
        /// </summary>
        /// <returns>True if can be, otherwise false</returns>
        bool CanExecuteDeleteLineCommand
        {
            // Deleting needs a selected grid row.
            get { return SelectedChildRule != null; }
        }

        /// <summary>
        /// For Binding
        /// </summary>
        public SimpleCommand<object, object> DeleteLineCommand { get; private set; }

        /// <summary>
        /// Execute DeleteLineCommand
        /// </summary>
        void ExecuteDeleteLineCommand()
        {
            try
            {
                // Removes the selected line from the bound collection. The grid drops the row
                // through CollectionChanged.
                ChildRules.Remove(SelectedChildRule);
            }
            catch (Exception ex)
            {
                ExceptionHelper.CheckExceptionType(ex, typeof(GlobalException));
                _messageBoxService.ShowError(ex.Message);
                CurrentClientHelper.ClientAudit.LogException(ex, EventCategory.UnhandledGeneral);
            }
        }

        #endregion DeleteLineCommand

        #region RowEditEndedCommand

        /// <summary>
        /// Determines if the RowEditEndedCommand can be executed
        /// </summary>
        /// <returns>True if can be, otherwise false</returns>
        bool CanExecuteRowEditEndedCommand
        {
            get { return true; }
        }

        /// <summary>
        /// For Binding
        /// </summary>
        public SimpleCommand<object, object> RowEditEndedCommand { get; private set; }

        /// <summary>
        /// Execute RowEditEndedCommand
        /// </summary>
        void ExecuteRowEditEndedCommand()
        {
            try
            {
                // After a row edit, a new blank line is appended only when the last line now has
                // an account. Editing earlier rows while a blank last row exists adds nothing.
                if (ChildRules.LastOrDefault().AccountID != 0)
                {
                    AddNewLineCommand.Execute(true);
                }
            }
            catch (Exception ex)
            {
                ExceptionHelper.CheckExceptionType(ex, typeof(GlobalException));
                _messageBoxService.ShowError(ex.Message);
                CurrentClientHelper.ClientAudit.LogException(ex, EventCategory.UnhandledGeneral);
            }
        }

        #endregion RowEditEndedCommand

        #region Properties


        #region CurrentTran

        /// <summary>
        /// Backing field for CurrentTran
        /// </summary>
        DOFinBankStatementImport _currentTran;
        /// <summary>
        /// Get/Set CurrentTran
        /// </summary>
        public DOFinBankStatementImport CurrentTran
        {
            // Holds the bank transaction being coded. Its Amount becomes TotalAmount, the figure
            // that the OK check and SaveRule use.
            get { return _currentTran; }
            set
            {
                if (_currentTran == value) return;
                _currentTran = value;

                if (_currentTran != null)
                {
                    // Only a non-null transaction updates TotalAmount. Clearing the transaction
                    // keeps the previous total.
                    TotalAmount = CurrentTran.Amount;
                }

                NotifyPropertyChanged(_currentTranEventArgs);
            }
        }
        /// <summary>
        /// Static args shared by every instance. Each property below follows the same pattern with
        /// its own args field.
        /// </summary>
        public static readonly PropertyChangedEventArgs _currentTranEventArgs;

        #endregion CurrentTran

        #region CurrentRule

        /// <summary>
        /// Backing field for CurrentRule
        /// </summary>
        DOFinBankStatementImportRule _currentRule;
        /// <summary>
        /// Get/Set CurrentRule
        /// </summary>
        public DOFinBankStatementImportRule CurrentRule
        {
            // Holds the parent rule being edited. Setting it may turn on IsAllBanks and loads its
            // name into RuleName.
            get { return _currentRule; }
            set
            {
                if (_currentRule == value) return;
                _currentRule = value;

                // A rule with bank 0 and a name other than string.Empty is treated as all-banks. A
                // null DisplayName also passes this test. _currentRule is assigned first so the
                // IsAllBanks setter writes to the new rule.
                if (_currentRule != null && _currentRule.BankAccountID == 0 && _currentRule.DisplayName != string.Empty)
                {
                    IsAllBanks = true;
                }

                if (_currentRule != null)
                {
                    // Copies the rule's name into the validated wrapper so the name field shows
                    // it.
                    RuleName.DataValue = _currentRule.DisplayName;
                }

                NotifyPropertyChanged(_currentRuleEventArgs);
            }
        }
        public static readonly PropertyChangedEventArgs _currentRuleEventArgs;

        #endregion CurrentRule

        #region CurrentBankAccount

        /// <summary>
        /// Backing field for CurrentBankAccount
        /// </summary>
        int _currentBankAccount;
        /// <summary>
        /// Get/Set CurrentBankAccountID
        /// </summary>
        public int CurrentBankAccountID
        {
            // The bank account of the import. It is applied to rules when IsAllBanks is off and is
            // passed to SaveBankStatementImportRules.
            get { return _currentBankAccount; }
            set
            {
                if (_currentBankAccount == value) return;
                _currentBankAccount = value;
                NotifyPropertyChanged(_currentBankAccountEventArgs);
            }
        }
        public static readonly PropertyChangedEventArgs _currentBankAccountEventArgs;


        #endregion CurrentBankAccount

        #region SelectedGLAccount

        /// <summary>
        /// Backing field for SelectedGLAccount
        /// </summary>
        DOFinAccountGL _selectedGLAccount;
        /// <summary>
        /// Get/Set SelectedGLAccount
        /// </summary>
        public DOFinAccountGL SelectedGLAccount
        {
            get { return _selectedGLAccount; }
            set
            {
                if (_selectedGLAccount == value) return;
                _selectedGLAccount = value;
                // Writes the chosen account straight onto the parent rule. This requires
                // CurrentRule to be set and the value to be non-null.
                CurrentRule.AccountID = _selectedGLAccount.AccountID;
                NotifyPropertyChanged(_selectedGLAccountEventArgs);
            }
        }
        public static readonly PropertyChangedEventArgs _selectedGLAccountEventArgs;

        #endregion SelectedGLAccount

        #region ProcessAssignToType

        /// <summary>
        /// Backing field for ProcessAssignToType
        /// </summary>
        CashbookImportAssignToType _processAssignToType;
        /// <summary>
        /// Get/Set ProcessAssignToType
        /// </summary>
        public CashbookImportAssignToType ProcessAssignToType
        {
            get { return _processAssignToType; }
            set
            {
                if (_processAssignToType == value) return;
                _processAssignToType = value;

                NotifyPropertyChanged(_processAssignToTypeEventArgs);
                // IsGLAccount is computed from this value, so its change is raised here as well.
                NotifyPropertyChanged(_isGLAccountEventArgs);
            }
        }
        public static readonly PropertyChangedEventArgs _processAssignToTypeEventArgs;
        public static readonly PropertyChangedEventArgs _isGLAccountEventArgs;
        
        public bool IsGLAccount
        {
            // True only when the process type is GLAccount.
            get { return ProcessAssignToType == CashbookImportAssignToType.GLAccount; }
        }

        #endregion ProcessAssignToType

        #region UseAutopay

        /// <summary>
        /// Backing field for UseAutopay
        /// </summary>
        bool _useAutopay;
        /// <summary>
        /// Get/Set UseAutopay
        /// </summary>
        public bool UseAutopay
        {
            // Stored and notified only; nothing shown here reads it.
            get { return _useAutopay; }
            set
            {
                if (_useAutopay == value) return;
                _useAutopay = value;
                NotifyPropertyChanged(_useAutopayEventArgs);
            }
        }
        public static readonly PropertyChangedEventArgs _useAutopayEventArgs;

        #endregion UseAutopay

        #region IsAllBanks

        /// <summary>
        /// Backing field for IsAllBanks
        /// </summary>
        bool _isAllBanks;
        /// <summary>
        /// Get/Set IsAllBanks
        /// </summary>
        public bool IsAllBanks
        {
            get { return _isAllBanks; }
            set
            {
                // Toggling writes the bank scope onto CurrentRule immediately. Turning it off
                // restores CurrentBankAccountID, so that value should be set before this one.
                // SaveRule applies the same choice again.
                if (_isAllBanks == value) return;
                _isAllBanks = value;
                if (_isAllBanks)
                {
                    CurrentRule.BankAccountID = 0;
                }
                else
                {
                    CurrentRule.BankAccountID = CurrentBankAccountID;
                }
                NotifyPropertyChanged(_isAllBanksEventArgs);
            }
        }
        public static readonly PropertyChangedEventArgs _isAllBanksEventArgs;

        #endregion IsAllBanks

        #region ChildRules

        /// <summary>
        /// Backing field for ChildRules
        /// </summary>
        ObservableCollection<DOFinBankStatementImportRule> _childRules;
        /// <summary>
        /// Get/Set ChildRules
        /// </summary>
        public ObservableCollection<DOFinBankStatementImportRule> ChildRules
        {
            get
            {
                // The list is built on first read. In code-to mode, or for an unsaved rule (RuleID
                // 0), it starts empty; otherwise it loads the saved children of CurrentRule. A
                // blank line is then appended if the list is empty or its last line has an
                // account. For example, two saved lines with accounts 5 and 7 become three lines.
                // This lazy path raises no change notification; only the setter does.
                if (_childRules == null)
                {
                    if (IsCodeToMode || CurrentRule.RuleID == 0)
                    {
                        _childRules = new ObservableCollection<DOFinBankStatementImportRule>();
                    }
                    else
                    {
                        List<DOFinBankStatementImportRule> rules = CurrentClientHelper.ClientFinancial.GetBankStatementImportRulesByParentRuleID(CurrentRule.RuleID, true);
                        _childRules = new ObservableCollection<DOFinBankStatementImportRule>(rules);
                    }

                    if (_childRules.Count == 0 || _childRules.LastOrDefault().AccountID != 0)
                    {
                        AddNewLineCommand.Execute(true);
                    }
                }

                return _childRules;
            }
            set
            {
                // Replacing the whole list notifies the view. The lazy load in the getter does
                // not.
                if (_childRules == value) return;
                _childRules = value;
                NotifyPropertyChanged(_childRulesEventArgs);
            }
        }
        public static readonly PropertyChangedEventArgs _childRulesEventArgs;

        #endregion ChildRules

        #region SelectedChildRule

        /// <summary>
        /// Backing field for SelectedChildRule
        /// </summary>
        DOFinBankStatementImportRule _selectedChildRule;
        /// <summary>
        /// Get/Set SelectedChildRule
        /// </summary>
        public DOFinBankStatementImportRule SelectedChildRule
        {
            // The grid's selected line. It enables DeleteLine and, in SaveRule, supplies the
            // parent's account.
            get { return _selectedChildRule; }
            set
            {
                if (_selectedChildRule == value) return;
                _selectedChildRule = value;
                NotifyPropertyChanged(_selectedChildRuleEventArgs);
            }
        }
        public static readonly PropertyChangedEventArgs _selectedChildRuleEventArgs;

        #endregion SelectedChildRule

        #region IsCodeToMode

        /// <summary>
        /// Backing field for IsCodeToMode
        /// </summary>
        bool _isCodeToMode;
        /// <summary>
        /// Get/Set IsCodeToMode
        /// </summary>
        public bool IsCodeToMode
        {
            get { return _isCodeToMode; }
            set
            {
                // There is no equality check, so every assignment resets the title and notifies.
                // The mode also decides the name validation, the label texts, where OtherParty and
                // Memo load from, and whether ChildRules loads saved lines, so it must be set
                // before those are first read.
                _isCodeToMode = value;

                DisplayName = value ? "Post Bank Transaction" : "Create Bank Import Rule";

                NotifyPropertyChanged(_isCodeToModeEventArgs);
            }
        }
        public static readonly PropertyChangedEventArgs _isCodeToModeEventArgs;

        #endregion IsCodeToMode

        #region IsNewRule

        /// <summary>
        /// Backing field for IsNewRule
        /// </summary>
        bool _isNewRule;
        /// <summary>
        /// Get/Set IsNewRule
        /// </summary>
        public bool IsNewRule
        {
            get { return _isNewRule; }
            set
            {
                // Copied into CurrentRule.CheckForEquality when SaveRule runs.
                _isNewRule = value;
                NotifyPropertyChanged(_isNewRuleEventArgs);
            }
        }
        public static readonly PropertyChangedEventArgs _isNewRuleEventArgs;

        #endregion IsNewRule

        #region PartyLabelText

        /// <summary>
        /// Backing field for PartyLabelText
        /// </summary>
        string _partyLabelText;
        /// <summary>
        /// Get PartyLabelText
        /// </summary>
        public string PartyLabelText
        {
            get
            {
                // Recomputed from IsCodeToMode on every read; the backing field only keeps the
                // last result.
                _partyLabelText = IsCodeToMode ? "Other Party" : "Other Party Contains";
                return _partyLabelText;
            }
        }
        public static readonly PropertyChangedEventArgs _partyLabelTextEventArgs;

        #endregion PartyLabelText

        #region MemoLabelText

        /// <summary>
        /// Backing field for MemoLabelText
        /// </summary>
        string _memoLabelText;
        /// <summary>
        /// Get MemoLabelText
        /// </summary>
        public string MemoLabelText
        {
            get
            {
                // Same as PartyLabelText: the wording depends on the mode and is recalculated on
                // each read.
                _memoLabelText = IsCodeToMode ? "Memo" : "Memo Contains";
                return _memoLabelText;
            }
        }
        public static readonly PropertyChangedEventArgs _memoLabelTextEventArgs;

        #endregion MemoLabelText

        #region OtherParty

        /// <summary>
        /// Backing field for OtherParty
        /// </summary>
        string _otherParty;
        /// <summary>
        /// Get/Set OtherParty
        /// </summary>
        public string OtherParty
        {
            get
            {
                // Null means not loaded yet. The first read takes the value from the transaction
                // in code-to mode, otherwise from the rule. If that source is also null the field
                // stays null, and the next read tries again.
                if (_otherParty == null)
                {
                    if (IsCodeToMode)
                    {
                        _otherParty = CurrentTran.OtherParty;
                    }
                    else
                    {
                        _otherParty = CurrentRule.OtherParty;
                    }
                }

                return _otherParty;
            }
            // Writes through to the same object the getter loads from, chosen by the current mode.
            set
            {
                if (_otherParty == value) return;
                _otherParty = value;

                if (IsCodeToMode)
                {
                    CurrentTran.OtherParty = value;
                }
                else
                {
                    CurrentRule.OtherParty = value;
                }

                NotifyPropertyChanged(_otherPartyEventArgs);
            }
        }
        public static readonly PropertyChangedEventArgs _otherPartyEventArgs;

        #endregion OtherParty

        #region Memo

        /// <summary>
        /// Backing field for Memo
        /// </summary>
        string _memo;
        /// <summary>
        /// Get/Set Memo
        /// </summary>
        public string Memo
        {
            get
            {
                // Loaded once and then cached, so switching IsCodeToMode after the first read
                // keeps the value from the earlier source until Memo is set.
                if (_memo == null)
                {
                    if (IsCodeToMode)
                    {
                        _memo = CurrentTran.Memo;
                    }
                    else
                    {
                        _memo = CurrentRule.Memo;
                    }
                }

                return _memo;
            }
            // Like OtherParty, the new text goes to the transaction in code-to mode and to the
            // rule otherwise.
            set
            {
                if (_memo == value) return;
                _memo = value;

                if (IsCodeToMode)
                {
                    CurrentTran.Memo = value;
                }
                else
                {
                    CurrentRule.Memo = value;
                }

                NotifyPropertyChanged(_memoEventArgs);
            }
        }
        public static readonly PropertyChangedEventArgs _memoEventArgs;

        #endregion Memo

        #region AssignedTypes

        /// <summary>
        /// Backing field for AssignedTypes
        /// </summary>
        List<DOLookupInternal> _assignedTypes;
        /// <summary>
        /// Get/Set AssignedTypes
        /// </summary>
        public List<DOLookupInternal> AssignedTypes
        {
            get
            {
                if (_assignedTypes == null)
                {
                    // Loaded once from the cached lookup list, keeping only entries whose Member
                    // is 1. The same Member field is cast to CashbookImportAssignToType when an
                    // entry is selected.
                    _assignedTypes = CurrentClientHelper.ClientLookup.GetLookupInternalsCached(LookupInternal.CashbookImportAssignedType).Where(x => x.Member == 1).ToList();
                }

                return _assignedTypes;

            }
            set
            {
                if (_assignedTypes == value) return;
                _assignedTypes = value;
                NotifyPropertyChanged(_assignedTypesEventArgs);
            }
        }
        public static readonly PropertyChangedEventArgs _assignedTypesEventArgs;


        #endregion AssignedTypes

        #region SelectedAssignedType

        /// <summary>
        /// Backing field for SelectedAssignedType
        /// </summary>
        DOLookupInternal _selectedAssignedType;
        /// <summary>
        /// Get/Set SelectedAssignedType
        /// </summary>
        public DOLookupInternal SelectedAssignedType
        {
            get
            {
                // The first read picks the first assigned type through the setter, so its side
                // effects run. If the list is empty, FirstOrDefault gives null, the setter returns
                // early, and the selection stays null.
                if (_selectedAssignedType == null)
                {
                    SelectedAssignedType = AssignedTypes.FirstOrDefault();
                }

                return _selectedAssignedType;
            }
            set
            {
                if (_selectedAssignedType == value) return;
                _selectedAssignedType = value;

                // Pushes the chosen type onto every child line and onto the parent rule. Reading
                // ChildRules here may build that list first. The value must be non-null whenever
                // it differs from the current selection.
                foreach (DOFinBankStatementImportRule rule in ChildRules)
                {
                    rule.ProcessType = (CashbookImportAssignToType)_selectedAssignedType.Member;
                }

                _currentRule.ProcessType = (CashbookImportAssignToType)_selectedAssignedType.Member;

                // SelectedAssignedTypeEnum and IsChildRulesGridEnabled are derived from this
                // selection, so their changes are raised as well.
                NotifyPropertyChanged(_selectedAssignedTypeEventArgs);
                NotifyPropertyChanged(_selectedAssignedEnumEventArgs);
                NotifyPropertyChanged(_isChildRulesGridEnabledEventArgs);
            }
        }
        public static readonly PropertyChangedEventArgs _selectedAssignedTypeEventArgs;

        #endregion SelectedAssignedType

        #region SelectedAssignedTypeEnum

        /// <summary>
        /// Backing field for SelectedAssignedTypeEnum
        /// </summary>
        CashbookImportAssignToType _selectedAssignedEnum;
        /// <summary>
        /// Get/Set SelectedAssignedTypeEnum
        /// </summary>
        public CashbookImportAssignToType SelectedAssignedTypeEnum
        {
            get
            {
                // Derived from the selected lookup entry and synced into the field through the
                // setter. With no selection it returns whatever was stored last.
                if (_selectedAssignedType != null)
                {
                    SelectedAssignedTypeEnum = (CashbookImportAssignToType)_selectedAssignedType.Member;

                    switch ((CashbookImportAssignToType)_selectedAssignedType.Member)
                    {
                        // Creditor mode keeps exactly one line at 100%. It adds a line if there
                        // are none; with more than one, it keeps only the first. For example,
                        // three lines become the first line alone, which is then selected and set
                        // to 100.
                        case CashbookImportAssignToType.Creditor:

                            if (ChildRules.Count == 0)
                            {
                                AddNewLineCommand.Execute(true);
                            }
                            else if (ChildRules.Count > 1)
                            {
                                DOFinBankStatementImportRule rule =
                                    _childRules.FirstOrDefault();
                                ChildRules.Clear();

                                ChildRules.Add(rule);
                            }

                            SelectedChildRule = ChildRules.FirstOrDefault();

                            if (SelectedChildRule != null)
                            {
                                SelectedChildRule.Percentage = 100;
                            }

                            break;
                        case CashbookImportAssignToType.FixedAmount:
                            throw new NotImplementedException("Selected assigned type not implemented");
                    }
                }

                return _selectedAssignedEnum;
            }
            set
            {
                if (_selectedAssignedEnum == value) return;
                _selectedAssignedEnum = value;
                NotifyPropertyChanged(_selectedAssignedEnumEventArgs);
            }
        }
        public static readonly PropertyChangedEventArgs _selectedAssignedEnumEventArgs;

        #endregion SelectedAssignedTypeEnum

        #region TotalAmount

        /// <summary>
        /// Backing field for TotalAmount
        /// </summary>
        double _totalAmount;
        /// <summary>
        /// Get/Set TotalAmount
        /// </summary>
        public double TotalAmount
        {
            // Set from CurrentTran.Amount. The OK check compares fixed amounts against it, and
            // SaveRule stores it as the parent's FixedAmount.
            get { return _totalAmount; }
            set
            {
                if (_totalAmount == value) return;
                _totalAmount = value;
                NotifyPropertyChanged(_totalAmountEventArgs);
            }
        }
        public static readonly PropertyChangedEventArgs _totalAmountEventArgs;

        #endregion TotalAmount

        #region ShowAmountTextBox

        /// <summary>
        /// Backing field for ShowAmountTextBox
        /// </summary>
        bool _showAmountTextBox;
        /// <summary>
        /// Get/Set ShowAmountTextBox
        /// </summary>
        public bool ShowAmountTextBox
        {
            // Plain bound flag; only notifies.
            get { return _showAmountTextBox; }
            set
            {
                if (_showAmountTextBox == value) return;
                _showAmountTextBox = value;
                NotifyPropertyChanged(_showAmountTextBoxEventArgs);
            }
        }
        public static readonly PropertyChangedEventArgs _showAmountTextBoxEventArgs;

        #endregion ShowAmountTextBox

        #region IsEnabledAmountTextBox

        /// <summary>
        /// Backing field for IsEnabledAmountTextBox
        /// </summary>
        bool _isEnabledAmountTextBox;
        /// <summary>
        /// Get/Set IsEnabledAmountTextBox
        /// </summary>
        public bool IsEnabledAmountTextBox
        {
            // Plain bound flag; only notifies.
            get { return _isEnabledAmountTextBox; }
            set
            {
                if (_isEnabledAmountTextBox == value) return;
                _isEnabledAmountTextBox = value;
                NotifyPropertyChanged(_isEnabledAmountTextBoxEventArgs);
            }
        }
        public static readonly PropertyChangedEventArgs _isEnabledAmountTextBoxEventArgs;

        #endregion IsEnabledAmountTextBox

        #region RuleName

        /// <summary>
        /// Backing field for RuleName
        /// </summary>
        DataWrapper<string> _ruleName;
        /// <summary>
        /// Created in the static constructor and used when the wrapper itself is replaced.
        /// </summary>
        static readonly PropertyChangedEventArgs _ruleNameChangeArgs;
        /// <summary>
        /// Get/Set RuleName
        /// </summary>
        public DataWrapper<string> RuleName
        {
            // The wrapper is created once in the constructor. Its DataValue changes, but the
            // wrapper instance normally does not.
            get { return _ruleName; }
            private set
            {
                if (_ruleName == value) return;
                _ruleName = value;
                NotifyPropertyChanged(_ruleNameChangeArgs);
            }
        }

        #endregion RuleName

        #region IsChildRulesGridEnabled

        public bool IsChildRulesGridEnabled
        {
            // Reads SelectedAssignedTypeEnum, so the Creditor adjustments in that getter also run
            // whenever this is read.
            get { return SelectedAssignedTypeEnum == CashbookImportAssignToType.GLAccount; }
        }
        public static readonly PropertyChangedEventArgs _isChildRulesGridEnabledEventArgs;

        #endregion IsChildRulesGridEnabled

        #endregion Properties
        #region Methods

        /// <summary>
        /// Saves the parent rule
        /// </summary>
        public void SaveRule()
        {
            // In single-line modes the selected line's account becomes the parent's account.
            if (SelectedChildRule != null)
            {
                CurrentRule.AccountID = SelectedChildRule.AccountID;
            }
            // Sets the parent's equality flag, bank scope (0 for all banks) and fixed amount. The
            // fixed amount is taken from TotalAmount, replacing the sum stored by the OK check.
            // The returned ID is kept because SaveChildRules needs it.
            CurrentRule.CheckForEquality = IsNewRule;
            CurrentRule.BankAccountID = IsAllBanks ? 0 : CurrentBankAccountID;
            CurrentRule.FixedAmount = TotalAmount;
            CurrentRule.RuleID = CurrentClientHelper.ClientFinancial.SaveBankStatementImportRule(CurrentRule);
        }

        /// <summary>
        /// Saves the child rules
        /// </summary>
        public void SaveChildRules()
        {
            // The query is deferred and enumerated twice, by the loop and by ToList. The loop does
            // not change AccountID, so both passes see the same lines, and blank lines are never
            // saved.
            IEnumerable<DOFinBankStatementImportRule> rules = ChildRules.Where(x => x.AccountID != 0);

            foreach (DOFinBankStatementImportRule rule in rules)
            {
                // Each line is brought in step with the parent's current bank scope, ID, name,
                // memo and other party. This covers edits made after the line was created.
                rule.BankAccountID = IsAllBanks ? 0 : CurrentBankAccountID;
                rule.ParentRuleID = CurrentRule.RuleID;
                rule.DisplayName = CurrentRule.DisplayName;
                rule.Memo = CurrentRule.Memo;
                rule.OtherParty = CurrentRule.OtherParty;
            }

            // Lines are saved as one batch with CurrentBankAccountID, even when IsAllBanks has set
            // their own bank IDs to 0.
            CurrentClientHelper.ClientFinancial.SaveBankStatementImportRules(rules.ToList(), CurrentBankAccountID);
        }

        #endregion Methods
    }
}
