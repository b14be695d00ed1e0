/*
 * Drives a popup grid where a parent bank statement line is divided into child lines.
 * StatementLines is a collection view over an ObservableCollection of statement lines.
 * FilterOutNonChildren can serve as its filter, keeping lines whose ParentStatementTranID equals
 * Parent's ID. New lines are created for Parent's bank account and inserted after the last line,
 * either on demand or automatically once the last row gets an amount. Saving is allowed only when
 * the child amounts on the parent's larger side add up to the parent's amount across at least two
 * lines. It then removes zero lines and closes the popup. Parent and StatementLines must be set
 * before most members are used.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Collections.ObjectModel;
using System.Windows.Threading;

using Cinch;
using Infusion.CommonUtilities;
using Infusion.CommonUtilities.Exceptions;
using Infusion.CommonUtilities.Helpers;
using Infusion.DataObjects.Financials;

namespace Infusion.ViewModels
{
    /// <summary>
    /// CbStatementLineDetailViewModel UI Logic
    /// </summary>
    public class CbStatementLineDetailViewModel : InfEditableValidatingViewModelBase
    {        
        #region Data
        /// <summary>
        /// This is the class instance that the popup is being used for
        /// </summary>
        private DOFinBankStatementTran _parent;

        #endregion
        #region Field Accessors for the Properties for instance data

        public static readonly PropertyChangedEventArgs _parentEventArgs =
          ObservableHelper.CreateArgs<CbStatementLineDetailViewModel>(x => x.Parent);

        public static readonly PropertyChangedEventArgs _selectedBankAccountEventArgs =
            ObservableHelper.CreateArgs<CbStatementLineDetailViewModel>(x => x.SelectedBankAccount);

        /// <summary>
        /// The grid's view. Commands cast its SourceCollection to
        /// ObservableCollection&lt;DOFinBankStatementTran&gt; and use view positions as indexes
        /// into that collection.
        /// </summary>
        private ICollectionView _statementLines;
        public static readonly PropertyChangedEventArgs _statementLinesEventArgs =
            ObservableHelper.CreateArgs<CbStatementLineDetailViewModel>(x => x.StatementLines);
      
        /// <summary>
        /// Backing field for ShowDeposits; its getter overwrites it from Parent on every read, as
        /// the ShowWithdrawals getter does for its own field.
        /// </summary>
        private bool _showDeposits;
        public static readonly PropertyChangedEventArgs _showDepositsEventArgs =
            ObservableHelper.CreateArgs<CbStatementLineDetailViewModel>(x => x.ShowDeposits);

        private bool _showWithdrawals;
        public static readonly PropertyChangedEventArgs _showWithdrawalsEventArgs =
            ObservableHelper.CreateArgs<CbStatementLineDetailViewModel>(x => x.ShowWithdrawals);

        /// <summary>
        /// Mode set through the property; ViewOnlyMode makes IsReadOnly true.
        /// </summary>
        private ViewMode _viewMode;
        public static readonly PropertyChangedEventArgs _viewModeEventArgs =
            ObservableHelper.CreateArgs<CbStatementLineDetailViewModel>(x => x.ViewMode);

        public static readonly PropertyChangedEventArgs _isReadOnlyEventArgs =
            ObservableHelper.CreateArgs<CbStatementLineDetailViewModel>(x => x.IsReadOnly);

        private ObservableCollection<DOFinTaxGroup> _taxGroups;
        public static readonly PropertyChangedEventArgs _taxGroupsEventArgs =
            ObservableHelper.CreateArgs<CbBankRecViewModel>(x => x.TaxGroups);

        private bool _isValidRow;
        public static readonly PropertyChangedEventArgs _isValidRowEventArgs =
            ObservableHelper.CreateArgs<CbStatementLineDetailViewModel>(x => x.IsValidRow);
        #endregion
        #region Ctor
        /// <summary>
        /// Wires the four grid commands. Parent, StatementLines and ViewMode are assigned
        /// afterwards through their properties.
        /// </summary>
        public CbStatementLineDetailViewModel()
        {
            AddNewLineCommand = new SimpleCommand<object, object>(
               x => CanExecuteAddNewLineCommand, x => ExecuteAddNewLineCommand());
            SaveCommand = new SimpleCommand<object, object>(
                               x => CanExecuteSaveCommand, x => ExecuteSaveCommand());
            CellEditEndedCommand = new SimpleCommand<object, object>(
                               x => CanExecuteCellEditEndedCommand, ExecuteCellEditEndedCommand);
            DeleteLineCommand = new SimpleCommand<object, object>(
                              x => CanExecuteDeleteLineCommand, x => ExecuteDeleteLineCommand());
        }

        static CbStatementLineDetailViewModel() { }

        #endregion

        #region Properties
        /// <summary>
        /// Parent statement line
        /// </summary>
        public DOFinBankStatementTran Parent
        {
            get
            {
                return _parent;
            }
            set
            {
                if (_parent == value) return;
                _parent = value;
                this.NotifyPropertyChanged(_parentEventArgs);
            }
        }
        /// <summary>
        /// Selected bank account
        /// </summary>
        public DOFinAccountGL SelectedBankAccount
        {
            get
            {
                // Read through Parent each time, so Parent must be set before new lines are
                // created.
                return Parent.GLBankAccount;
            }
        }

        public ICollectionView StatementLines
        {
            get
            {
                return _statementLines;
            }
            set
            {
                if (_statementLines == value) return;
                _statementLines = value;
                this.NotifyPropertyChanged(_statementLinesEventArgs);
            }
        }

        public bool ShowDeposits
        {
            get
            {
                // Computed from Parent rather than from the stored value. Credit 50 and Debit 0
                // gives true, and equal amounts give false here and in ShowWithdrawals.
                if (Parent.Credit > Parent.Debit)
                    _showDeposits = true;
                else
                    _showDeposits = false;
                return _showDeposits;
            }
            set
            {
                // The setter only updates the field and raises notification; the next get
                // recomputes the value from Parent.
                if (_showDeposits == value) return;
                _showDeposits = value;
                this.NotifyPropertyChanged(_showDepositsEventArgs);
            }
        }
        /// <summary>
        /// Indicates when to show the withdrawals
        /// </summary>
        public bool ShowWithdrawals
        {
            get
            {
                // True only when Parent's Debit exceeds its Credit, for example Credit 0 and Debit
                // 30.
                if (Parent.Credit < Parent.Debit)
                    _showWithdrawals = true;
                else
                    _showWithdrawals = false;
                return _showWithdrawals;
            }
            set
            {
                if (_showWithdrawals == value) return;
                _showWithdrawals = value;
                this.NotifyPropertyChanged(_showWithdrawalsEventArgs);
            }
        }

        public ViewMode ViewMode
        {
            get
            {
                return _viewMode;
            }
            set
            {
                if (_viewMode == value) return;
                _viewMode = value;
                this.NotifyPropertyChanged(_viewModeEventArgs);
            }
        }

        public bool IsReadOnly
        {
            get
            {
                // Only ViewOnlyMode makes the grid read-only.
                return ViewMode == ViewMode.ViewOnlyMode;
            }
        }
        /// <summary>
        /// TaxGroups
        /// </summary>
        public ObservableCollection<DOFinTaxGroup> TaxGroups
        {
            get
            {
                return _taxGroups;
            }
            set
            {
                if (_taxGroups == value) return;
                _taxGroups = value;
                this.NotifyPropertyChanged(_taxGroupsEventArgs);
            }
        }

        public bool IsValidRow
        {
            get
            {
                return _isValidRow;
            }
            set
            {
                if (_isValidRow == value) return;
                _isValidRow = value;
                this.NotifyPropertyChanged(_isValidRowEventArgs);
            }
        }
        #endregion
        #region Commands
        private bool CanExecuteAddNewLineCommand
        {
            get
            {
                return true;
            }
        }

        public SimpleCommand<Object, Object> AddNewLineCommand { get; private set; }

        private void ExecuteAddNewLineCommand()
        {
            try
            {              
                // Move to the last
                StatementLines.MoveCurrentToLast();
                // The view position of the last line is used as the insertion index in the source
                // collection. With an empty view it is -1, so the new line goes in at index 0.
                int currentPos = StatementLines.CurrentPosition;

                // Create a new statement line and add it to the backing collection
                DOFinBankStatementTran newLine = CurrentClientHelper.ClientFinancial.CreateBankStatementTran(SelectedBankAccount);
                // Linking the new line to Parent's ID is what lets FilterOutNonChildren accept it.
                newLine.ParentStatementTranID = Parent.BankStatementTranID;
                ((ObservableCollection<DOFinBankStatementTran>)StatementLines.SourceCollection).Insert(currentPos + 1, newLine);

                // Move to it
                StatementLines.MoveCurrentToLast();
                // Broadcasts the new line's view position under this message name so a listener
                // can move focus to it.
                Mediator.Instance.NotifyColleagues<int>("Cashbook.BankStatementDetailNewLineFocus", StatementLines.CurrentPosition);
                
            }
            catch (Exception ex)
            {
                ExceptionHelper.CheckExceptionType(ex, typeof(GlobalException));
                _messageBoxService.ShowError(ex.Message);
                CurrentClientHelper.ClientAudit.LogException(ex, EventCategory.UIException);
            }
        }

        private bool CanExecuteSaveCommand
        {
            get
            {
                 // Totals for the parent amount and the matching child amounts, both starting at
                 // zero.
                 Double parentCreditDebit = Convert.ToDouble("0.0");
                 Double statementLineCreditDebit = Convert.ToDouble("0.0");
                int countOfNonZeroValues = 0;
                Boolean parentCreditGreater=false;
               
                // The side with the larger amount decides which column is compared; when Credit
                // equals Debit, Debit is used.
                parentCreditGreater = Parent.Credit > Parent.Debit;
                if (parentCreditGreater == true) { parentCreditDebit = Parent.Credit; } else { parentCreditDebit = Parent.Debit; }
                
                Double valueToCompare;
                // Only lines visible through the view are counted.
                foreach (DOFinBankStatementTran dummyCheck in StatementLines)
                {
                    if (parentCreditGreater) 
                    { 
                        valueToCompare =  dummyCheck.Credit;
                    }
                    else
                    {
                        valueToCompare = dummyCheck.Debit;
                    }
                    // Zero or negative amounts on the compared side neither add to the sum nor
                    // count as a split part.
                    if( valueToCompare > 0)
                    {
                        
                        statementLineCreditDebit = statementLineCreditDebit + valueToCompare;
                        countOfNonZeroValues = countOfNonZeroValues+1;
                    }
                    
                }
                // Example: parent Credit 100 with children of credit 60, 40 and 0 sums to 100 over
                // two non-zero lines, so saving is allowed. A single child of 100 is not enough.
                // The tolerance absorbs floating-point error in the sum.
                return ((Math.Abs(statementLineCreditDebit - parentCreditDebit) < 0.000001) && (countOfNonZeroValues > 1));
            }
        }

        public SimpleCommand<Object, Object> SaveCommand { get; private set; }

        private void ExecuteSaveCommand()
        {
            try
            {
                // Zero lines are dropped before closing, so only lines with an amount remain in
                // the collection.
                RemoveEmptyStatementLines();
                CloseActivePopUpCommand.Execute(true);
            }
            catch (Exception ex)
            {
                ExceptionHelper.CheckExceptionType(ex, typeof(GlobalException));
                _messageBoxService.ShowError("SaveCommand Error:" +  ex.Message);
                CurrentClientHelper.ClientAudit.LogException(ex, EventCategory.UIException);
            }
        }


        private bool CanExecuteCellEditEndedCommand
        {
            get
            {
                return true;
            }
        }

        public SimpleCommand<Object, Object> CellEditEndedCommand { get; private set; }

        private void ExecuteCellEditEndedCommand(object x)
        {
            // Queued on the current dispatcher, so the check runs after the current edit event has
            // been handled rather than inside it.
            Dispatcher.CurrentDispatcher.BeginInvoke(
                new Action(delegate()
                {
                    try
                    {
                        // The view position is compared against the last index of the source
                        // collection.
                        int currentRowIndex = StatementLines.CurrentPosition;
                        //Adding a new row by detection of last row edited, add another row underneath if we are at
                        //the last row and the user is modifying the debit or credit on the last line
                        if ((currentRowIndex == ((ObservableCollection<DOFinBankStatementTran>)StatementLines.SourceCollection).Count - 1) &&
                           (((DOFinBankStatementTran)StatementLines.CurrentItem).Debit + ((DOFinBankStatementTran)StatementLines.CurrentItem).Credit  > 0))
                        {
                            // Adds a fresh row under a last row that now has an amount, such as
                            // Debit 25. A last row whose Debit plus Credit is still zero adds
                            // nothing.
                            AddNewLineCommand.Execute(true);
                                                        
                        }
                    }
                    catch (Exception ex)
                    {
                        ExceptionHelper.CheckExceptionType(ex, typeof(GlobalException));
                        _messageBoxService.ShowError(ex.Message);
                        CurrentClientHelper.ClientAudit.LogException(ex, EventCategory.UIException);
                    }
                }));
        }


        private bool CanExecuteDeleteLineCommand
        {
            get
            {
                return true;
            }
        }

        public SimpleCommand<Object, Object> DeleteLineCommand { get; private set; }

        private void ExecuteDeleteLineCommand()
        {
            try
            {
                ((ObservableCollection<DOFinBankStatementTran>)StatementLines.SourceCollection).Remove((DOFinBankStatementTran)StatementLines.CurrentItem);
                // Rebuilds the view after the removal from the source collection.
                StatementLines.Refresh();
            }
            catch (Exception ex)
            {
                ExceptionHelper.CheckExceptionType(ex, typeof(GlobalException));
                _messageBoxService.ShowError("DeleteLineCommand Error:" + ex.Message);
                CurrentClientHelper.ClientAudit.LogException(ex, EventCategory.UIException);
            }
        }
        #endregion
        #region Derived methods
        public bool FilterOutNonChildren(object item)
        {
            // Returns true only for lines whose ParentStatementTranID equals Parent's
            // BankStatementTranID. Its object-to-bool signature fits an ICollectionView filter
            // predicate.
            bool isValid = false;
            DOFinBankStatementTran statementLine = item as DOFinBankStatementTran;
            if (statementLine.ParentStatementTranID == Parent.BankStatementTranID)
            {
                isValid = true;
            }
            return isValid;
        }

        private void RemoveEmptyStatementLines()
        {
            // MoveCurrentToLast returns false when the view has no items, so an empty or unset
            // view removes nothing.
            if ((StatementLines != null) && (StatementLines.MoveCurrentToLast()))
            {
                // Walks from the last position back to zero so a removal never shifts a position
                // still to be visited. For example, amounts 50, 0, 50 keep positions 2 and 0 and
                // remove position 1.
                for (int loop = StatementLines.CurrentPosition; loop >=0; loop--)
                {
                    Boolean deleteLine = false;
                    StatementLines.MoveCurrentToPosition(loop);
                    DOFinBankStatementTran thisRow = StatementLines.CurrentItem as DOFinBankStatementTran;
                    // A line counts as empty only when both Credit and Debit are zero or below.
                    if ((thisRow.Credit <= 0.0) && (thisRow.Debit <= 0.0))
                    {
                        deleteLine = true;
                    }
                    
                    if (deleteLine)
                    {
                        ((ObservableCollection<DOFinBankStatementTran>)StatementLines.SourceCollection).RemoveAt(loop);
                    }
                }
            }

        }
        #endregion
    }
}
