/*
 * Presents the bank statement import rules for one GL bank account and lets the user add, edit and
 * delete them or open a related report. Assigning DestinationBankAccount reloads ImportRules
 * through RefreshImportRules, which other views can also trigger by a Mediator message. Add and
 * edit both open a CbImportAddEditRuleViewModel dialog in the generic window. When that dialog
 * returns true, they save the rule and then its child rules, reload the list and broadcast a
 * refresh message; edit and delete first take a record lock on SelectedRule. The PreSet
 * properties, together with UsePreSets, seed only the next added rule, and every command catches
 * its own exceptions, shows the message and logs it.
 */
using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.ComponentModel.Composition;
using System.Linq;
using System.Windows;
using Cinch;
using Infusion.BFProxy;
using Infusion.CommonUtilities;
using Infusion.CommonUtilities.Exceptions;
using Infusion.CommonUtilities.Helpers;
using Infusion.DataObjects;
using Infusion.DataObjects.Financials;
using Infusion.DataObjects.Transient;
using MEFedMVVM.ViewModelLocator;

namespace Infusion.ViewModels
{
    /// <summary>
    /// NonShared makes MEF build a fresh instance for each import, so each opened view has its own
    /// selection, presets and loaded rules; the export name is the key the view model locator looks
    /// up.
    /// </summary>
    [PartCreationPolicy(CreationPolicy.NonShared)]
    [ExportViewModel("CbImportRulesViewModel")]
    public class CbImportRulesViewModel : InfEditableValidatingViewModelBase
    {
        #region Fields

        #region SelectedRule

        private DOFinBankStatementImportRule _selectedRule;
        /// <summary>
        /// Each property caches one PropertyChangedEventArgs built from a lambda, so notifications
        /// reuse the same object and the property name stays in step with the property if it is
        /// renamed.
        /// </summary>
        public static readonly PropertyChangedEventArgs _selectedRuleEventArgs = ObservableHelper.CreateArgs<CbImportRulesViewModel>( x => x.SelectedRule );

        #endregion

        #region ImportRules

        private ObservableCollection<DOFinBankStatementImportRule> _importRules;
        public static readonly PropertyChangedEventArgs _importRulesEventArgs = ObservableHelper.CreateArgs<CbImportRulesViewModel>( x => x.ImportRules );

        #endregion

        #region PreSetMemo

        private string _preSetMemo;
        public static readonly PropertyChangedEventArgs _preSetMemoEventArgs = ObservableHelper.CreateArgs<CbImportRulesViewModel>( x => x.PreSetMemo );

        #endregion

        #region PreSetOtherParty

        private string _preSetOtherParty;
        public static readonly PropertyChangedEventArgs _preSetOtherPartyEventArgs = ObservableHelper.CreateArgs<CbImportRulesViewModel>( x => x.PreSetOtherParty );

        #endregion

        #region TotalAmount

        /// <summary>
        /// Held as decimal here but cast to Double when handed to the add dialog.
        /// </summary>
        private decimal _totalAmount;
        public static readonly PropertyChangedEventArgs _totalAmountEventArgs = ObservableHelper.CreateArgs<CbImportRulesViewModel>( x => x.TotalAmount );

        #endregion

        #region UsePreSets

        /// <summary>
        /// Read only by ExecuteAddRuleCommand, which sets it back to false after each add attempt.
        /// </summary>
        private bool _usePreSets;
        public static readonly PropertyChangedEventArgs _usePreSetsEventArgs = ObservableHelper.CreateArgs<CbImportRulesViewModel>( x => x.UsePreSets );

        #endregion

        #region DestinationBankAccount

        /// <summary>
        /// Add, edit and refresh all read AccountID from this, so it must be set before any of them
        /// runs.
        /// </summary>
        private DOFinAccountGL _destinationBankAccount;
        public static readonly PropertyChangedEventArgs _destinationBankAccountEventArgs = ObservableHelper.CreateArgs<CbImportRulesViewModel>( x => x.DestinationBankAccount );

        #endregion

        #region CurrentFilterText

        private string _currentFilterText;
        public static readonly PropertyChangedEventArgs _currentFilterTextEventArgs = ObservableHelper.CreateArgs<CbImportRulesViewModel>( x => x.CurrentFilterText );

        #endregion
        #endregion  //Fields


        #region Constructors
        /// <summary>
        /// Each command pairs a CanExecute property with its handler; DoubleClickCommand does
        /// nothing itself but forward to EditRuleCommand.
        /// </summary>
        public CbImportRulesViewModel()
        {
            //create commands
            AddRuleCommand = new SimpleCommand<object, object>( x => CanExecuteAddRuleCommand, x => ExecuteAddRuleCommand() );
            EditRuleCommand = new SimpleCommand<object, object>( x => CanExecuteEditRuleCommand, x => ExecuteEditRuleCommand() );
            DeleteRuleCommand = new SimpleCommand<object, object>( x => CanExecuteDeleteRuleCommand, x => ExecuteDeleteRuleCommand() );
            PrintReportCommand = new SimpleCommand<object, object>( x => CanExecutePrintReportCommand, x => ExecutePrintReportCommand() );
            DoubleClickCommand = new SimpleCommand<object, object>( x => CanExecuteDoubleClickCommand, x => ExecuteDoubleClickCommand() );

            //set DisplayName property
            DisplayName = "Import Bank Transaction Rules";

            InitialiseViewModel();
        }
        #endregion


        #region Commands

        #region AddRuleCommand
        /// <summary>
        /// Both checks must pass: a session lacking either the Cashbook module or the bank
        /// reconciliation role gets false.
        /// </summary>
        private bool CanExecuteAddRuleCommand
        {
            get
            {
                Boolean result = true;
                if ( !CurrentUserSession.HasModuleCashbook )
                {
                    result = false;
                }

                if ( !CurrentUserSession.HasRoleCashbook_Actions_BankReconciliation )
                {
                    result = false;
                }

                return result;
            }
        }
        public SimpleCommand<Object, Object> AddRuleCommand { get; private set; }
        /// <summary>
        /// Creates a fresh rule through the financial client and opens it in the add dialog;
        /// nothing is saved unless the dialog returns true.
        /// </summary>
        private void ExecuteAddRuleCommand()
        {
            try
            {
                CbImportAddEditRuleViewModel addNewChildRuleViewModel = new CbImportAddEditRuleViewModel();
                addNewChildRuleViewModel.CurrentRule = CurrentClientHelper.ClientFinancial.CreateBankStatementImportRule();
                // Throws if DestinationBankAccount is null; the catch below reports that, and no
                // dialog opens.
                addNewChildRuleViewModel.CurrentBankAccountID = DestinationBankAccount.AccountID;
                addNewChildRuleViewModel.IsCodeToMode = false;
                addNewChildRuleViewModel.IsNewRule = true;
                addNewChildRuleViewModel.ShowAmountTextBox = true;

                // With presets the dialog starts with the amount, memo and other party filled in;
                // the amount box is explicitly enabled only in the branch without presets.
                if ( UsePreSets )
                {
                    addNewChildRuleViewModel.TotalAmount = ( Double )TotalAmount;
                    addNewChildRuleViewModel.Memo = PreSetMemo;
                    addNewChildRuleViewModel.OtherParty = PreSetOtherParty;
                }
                else
                {
                    addNewChildRuleViewModel.IsEnabledAmountTextBox = true;
                }

                // Cancelling or closing the dialog gives false or null, and both skip saving.
                bool? result = _uiVisualizerService.ShowDialog( "Common.GenericWindow", addNewChildRuleViewModel );

                if ( result.HasValue && result == true )
                {
                    // The rule is saved before its child rules, in the same order as the edit
                    // path.
                    addNewChildRuleViewModel.SaveRule();
                    addNewChildRuleViewModel.SaveChildRules();

                    //refresh
                    RefreshImportRules( false );

                    //refresh other views
                    Mediator.Instance.NotifyColleagues<Boolean>( "Cashbook.ImportBankTransRefreshGeneral", true );

                    addNewChildRuleViewModel.CloseWorkSpaceCommand.Execute( true );            //close workspace
                }

                // Cleared whether or not the dialog was accepted, so a later add starts blank
                // unless UsePreSets is set again first.
                UsePreSets = false;
            }
            catch ( Exception ex )
            {
                ExceptionHelper.CheckExceptionType( ex, typeof( GlobalException ) );   //ExceptionHandling: If not already handled, handle it here.

                _messageBoxService.ShowError( ex.Message );
                CurrentClientHelper.ClientAudit.LogException( ex, EventCategory.UI );  //log exception
            }
        }
        #endregion AddRuleCommand

        #region EditRuleCommand
        /// <summary>
        /// Editing requires a selected rule.
        /// </summary>
        private bool CanExecuteEditRuleCommand
        {
            get
            {
                var result = ( SelectedRule != null );
                return result;
            }
        }
        public SimpleCommand<Object, Object> EditRuleCommand { get; private set; }
        /// <summary>
        /// Locks SelectedRule, snapshots it with BeginEdit and passes that same object to the
        /// dialog, so the dialog edits it in place; accepting saves and reloads, while cancelling
        /// rolls the object back with CancelEdit.
        /// </summary>
        private void ExecuteEditRuleCommand()
        {
            try
            {
                // If the lock cannot be taken, AcquiredLock broadcasts the lock details and
                // returns false, and no dialog opens.
                if ( AcquiredLock() )
                {
                    // The snapshot must be taken before the dialog touches the rule, or CancelEdit
                    // would have nothing to restore.
                    SelectedRule.BeginEdit();

                    CbImportAddEditRuleViewModel editNewChildRuleViewModel = new CbImportAddEditRuleViewModel();
                    editNewChildRuleViewModel.IsCodeToMode = false;
                    editNewChildRuleViewModel.IsNewRule = false;
                    editNewChildRuleViewModel.CurrentBankAccountID = DestinationBankAccount.AccountID;
                    editNewChildRuleViewModel.CurrentRule = SelectedRule;
                    editNewChildRuleViewModel.TotalAmount = SelectedRule.FixedAmount;
                    editNewChildRuleViewModel.ShowAmountTextBox = true;
                    editNewChildRuleViewModel.IsEnabledAmountTextBox = false;  //user shouldn't have access to edit the amount otherwise the rule may not apply to any bank transactions

                    // Picks the dialog lookup whose Member equals the rule's ProcessType as an
                    // integer; no match leaves the dialog's default selection, and more than one
                    // match makes SingleOrDefault throw.
                    DOLookupInternal assignToType = editNewChildRuleViewModel.AssignedTypes.SingleOrDefault( x => x.Member == ( Int32 )SelectedRule.ProcessType );
                    if ( assignToType != null )
                    {
                        editNewChildRuleViewModel.SelectedAssignedType = assignToType;
                    }

                    // Only Account and None rules can be edited: Account preloads the GL account
                    // named by the rule's AccountID. Supplier, Debtor and any other value throw
                    // NotImplementedException, which the catch shows to the user before any dialog
                    // opens.
                    switch ( SelectedRule.ProcessType )
                    {
                        case CashbookImportAssignToType.Account:
                            editNewChildRuleViewModel.SelectedGLAccount = CurrentClientHelper.ClientFinancial.GetGLAccount( SelectedRule.AccountID );
                            break;
                        case CashbookImportAssignToType.None:
                            break;
                        case CashbookImportAssignToType.Supplier:
                        case CashbookImportAssignToType.Debtor:
                        default:
                            throw new NotImplementedException( "This rule's process type is not yet implemented." );
                    }


                    bool? result = _uiVisualizerService.ShowDialog( "Common.GenericWindow", editNewChildRuleViewModel );

                    if ( result.HasValue && result == true )
                    {
                        editNewChildRuleViewModel.SaveRule();
                        editNewChildRuleViewModel.SaveChildRules();

                        SelectedRule.EndEdit();

                        // RefreshImportRules replaces ImportRules with a new collection, so the
                        // old SelectedRule reference may not be one of its items. The ID is
                        // captured first and used to reselect the matching rule, and Single throws
                        // if the reloaded list holds no rule with that ID.
                        Int32 oldSelectedID = SelectedRule.RuleID;

                        //refresh
                        RefreshImportRules( false );
                        SelectedRule = ImportRules.Single( x => x.RuleID == oldSelectedID );

                        //refresh other views
                        Mediator.Instance.NotifyColleagues<Boolean>( "Cashbook.ImportBankTransRefreshGeneral", true );

                        editNewChildRuleViewModel.CloseWorkSpaceCommand.Execute( true );            //close workspace
                    }
                    else
                    {
                        // Restores the values captured by BeginEdit, undoing any changes the
                        // dialog made to the shared rule object.
                        SelectedRule.CancelEdit();
                    }
                }
            }
            catch ( Exception ex )
            {
                ExceptionHelper.CheckExceptionType( ex, typeof( GlobalException ) );   //ExceptionHandling: If not already handled, handle it here.

                _messageBoxService.ShowError( ex.Message );
                CurrentClientHelper.ClientAudit.LogException( ex, EventCategory.UI );  //log exception
            }
        }
        #endregion EditRuleCommand

        #region DeleteRuleCommand
        /// <summary>
        /// Deletion, like editing, requires a selected rule.
        /// </summary>
        private bool CanExecuteDeleteRuleCommand
        {
            get
            {
                Boolean result = ( SelectedRule != null );
                return result;
            }
        }
        public SimpleCommand<Object, Object> DeleteRuleCommand { get; private set; }
        /// <summary>
        /// Deletes by flagging rather than removing: the rule is marked inactive and deleted, saved
        /// through the financial client, then dropped from the local list without a reload.
        /// </summary>
        private void ExecuteDeleteRuleCommand()
        {
            try
            {
                if ( AcquiredLock() )
                {
                    String msg = "Are you sure you want to delete this rule?";
                    // A BankAccountID of 0 gets the stronger warning that the rule is applied to
                    // all bank accounts.
                    if ( SelectedRule.BankAccountID == 0 )
                    {
                        msg = String.Format( "This rule is applied to all Bank Accounts.{0}Are you sure you want to delete it?", Environment.NewLine );
                    }

                    CustomDialogResults userResponse = _messageBoxService.ShowYesNo( msg, CustomDialogIcons.Question );

                    if ( userResponse == CustomDialogResults.Yes )
                    {
                        SelectedRule.IsActive = false;
                        SelectedRule.IsDeleted = true;
                        SelectedRule.CheckForEquality = false;
                        CurrentClientHelper.ClientFinancial.SaveBankStatementImportRule( SelectedRule );

                        // Removing the item from the bound collection updates the list at once, so
                        // no reload is needed here.
                        ImportRules.Remove( SelectedRule );

                        //refresh general tab regardless
                        Mediator.Instance.NotifyColleagues<Boolean>( "Cashbook.ImportBankTransRefreshGeneral", true );
                    }
                }
            }
            catch ( Exception ex )
            {
                ExceptionHelper.CheckExceptionType( ex, typeof( GlobalException ) );   //ExceptionHandling: If not already handled, handle it here.

                _messageBoxService.ShowError( ex.Message );
                CurrentClientHelper.ClientAudit.LogException( ex, EventCategory.UI );  //log exception
            }
        }
        #endregion DeleteRuleCommand

        #region PrintReportCommand
        /// <summary>
        /// Report printing is never disabled.
        /// </summary>
        private bool CanExecutePrintReportCommand
        {
            get
            {
                return true;
            }
        }
        public SimpleCommand<Object, Object> PrintReportCommand { get; private set; }
        /// <summary>
        /// Only broadcasts the report type; whatever colleague is registered for
        /// Report.LoadReportViewMessage does the loading.
        /// </summary>
        private void ExecutePrintReportCommand()
        {
            try
            {
                Mediator.Instance.NotifyColleagues<ReportType>( "Report.LoadReportViewMessage", ReportType.FinancialMyob2Import );
            }
            catch ( Exception ex )
            {
                ExceptionHelper.CheckExceptionType( ex, typeof( GlobalException ) );   //ExceptionHandling: If not already handled, handle it here.

                _messageBoxService.ShowError( ex.Message );
                CurrentClientHelper.ClientAudit.LogException( ex, EventCategory.UI );  //log exception
            }
        }
        #endregion PrintReportCommand

        #region DoubleClickCommand
        private bool CanExecuteDoubleClickCommand
        {
            get
            {
                return true;
            }
        }
        public SimpleCommand<Object, Object> DoubleClickCommand { get; private set; }
        /// <summary>
        /// Runs the edit command so a double-click goes through the same lock, dialog and save
        /// steps as the edit button.
        /// </summary>
        private void ExecuteDoubleClickCommand()
        {
            try
            {
                EditRuleCommand.Execute( true );
            }
            catch ( Exception ex )
            {
                ExceptionHelper.CheckExceptionType( ex, typeof( GlobalException ) );   //ExceptionHandling: If not already handled, handle it here.

                _messageBoxService.ShowError( ex.Message );
                CurrentClientHelper.ClientAudit.LogException( ex, EventCategory.UI );  //log exception
            }

        }
        #endregion DoubleClickCommand

        #endregion  //Commands

        #region Properties
        #region SelectedRule
        /// <summary>
        /// Edit, delete and AcquiredLock all act on this rule.
        /// </summary>
        public DOFinBankStatementImportRule SelectedRule
        {
            get { return _selectedRule; }

            set
            {
                // Returning on an unchanged value keeps the view from receiving redundant change
                // notifications; the other setters follow the same pattern.
                if ( _selectedRule == value )
                {
                    return;
                }

                _selectedRule = value;
                NotifyPropertyChanged( _selectedRuleEventArgs );
            }
        }
        #endregion //SelectedRule

        #region ImportRules
        /// <summary>
        /// Replaced as a whole by RefreshImportRules, while delete removes single items from it
        /// directly.
        /// </summary>
        public ObservableCollection<DOFinBankStatementImportRule> ImportRules
        {
            get { return _importRules; }

            set
            {
                if ( _importRules == value )
                {
                    return;
                }

                _importRules = value;
                NotifyPropertyChanged( _importRulesEventArgs );
            }
        }
        #endregion //ImportRules

        #region PreSetMemo
        /// <summary>
        /// Becomes the new rule's memo only when UsePreSets is true at the time of an add.
        /// </summary>
        public String PreSetMemo
        {
            get { return _preSetMemo; }

            set
            {
                if ( _preSetMemo == value )
                {
                    return;
                }

                _preSetMemo = value;
                NotifyPropertyChanged( _preSetMemoEventArgs );
            }
        }
        #endregion //PreSetMemo(string)

        #region PreSetOtherParty
        /// <summary>
        /// Becomes the new rule's other party only when UsePreSets is true at the time of an add.
        /// </summary>
        public String PreSetOtherParty
        {
            get { return _preSetOtherParty; }

            set
            {
                if ( _preSetOtherParty == value )
                {
                    return;
                }

                _preSetOtherParty = value;
                NotifyPropertyChanged( _preSetOtherPartyEventArgs );
            }
        }
        #endregion //PreSetOtherParty(string)

        #region TotalAmount
        /// <summary>
        /// Becomes the add dialog's amount only when UsePreSets is true.
        /// </summary>
        public decimal TotalAmount
        {
            get { return _totalAmount; }

            set
            {
                if ( _totalAmount == value )
                {
                    return;
                }

                _totalAmount = value;
                NotifyPropertyChanged( _totalAmountEventArgs );
            }
        }
        #endregion //TotalAmount

        #region UsePreSets
        public Boolean UsePreSets
        {
            get { return _usePreSets; }

            set
            {
                if ( _usePreSets == value )
                {
                    return;
                }

                _usePreSets = value;
                NotifyPropertyChanged( _usePreSetsEventArgs );
            }
        }
        #endregion //UsePreSets

        #region DestinationBankAccount
        public DOFinAccountGL DestinationBankAccount
        {
            get { return _destinationBankAccount; }

            set
            {
                if ( _destinationBankAccount == value )
                {
                    return;
                }

                _destinationBankAccount = value;
                NotifyPropertyChanged( _destinationBankAccountEventArgs );
                // Every new account reloads the rule list; the value must not be null, because the
                // reload reads its AccountID and this setter has no catch.
                RefreshImportRules( true );
            }
        }
        #endregion //DestinationBankAccount

        #region CurrentFilterText
        public String CurrentFilterText
        {
            get { return _currentFilterText; }

            set
            {
                if ( _currentFilterText == value )
                {
                    return;
                }

                _currentFilterText = value;
                NotifyPropertyChanged( _currentFilterTextEventArgs );
            }
        }
        #endregion //CurrentFilterText
        #endregion  //Properties


        #region Methods
        /// <summary>
        /// Returns true when the lock is taken or when no rule is selected, and false when the lock
        /// call returns false or throws RecordLockException; any other exception passes to the
        /// calling command's catch.
        /// </summary>
        private Boolean AcquiredLock()
        {
            Boolean lockAcquired = false;
            if ( SelectedRule != null )
            {
                try
                {
                    // The lock key is the rule type's full name plus the rule's ID, so it covers
                    // just this one rule.
                    lockAcquired = CurrentClientHelper.ClientAudit.AcquireLockByType2( typeof( DOFinBankStatementImportRule ).FullName, SelectedRule.RuleID, false, true );

                    if ( lockAcquired )
                    {
                        lockAcquired = true;
                    }
                }
                catch ( RecordLockException ex )
                {
                    // Tells subscribers which record is locked so they can inform the user; the
                    // method then returns false.
                    Mediator.Instance.NotifyColleagues<DORecordLockInfo>( "Common.RecordLocked", new DORecordLockInfo( ex, RecordLockingType.BankStatementImportRule ) );
                }
            }
            else
            {
                lockAcquired = true;
            }

            return lockAcquired;
        }

        #region InitialiseViewModel
        private void InitialiseViewModel()
        {
        }
        #endregion

        #region RefreshImportRules
        /// <summary>
        /// Registered as a Mediator sink, so other views can request a reload with the
        /// Cashbook.RefreshImportRules message as well as calling it directly.
        /// </summary>
        [MediatorMessageSink( "Cashbook.RefreshImportRules" )]
        public void RefreshImportRules( Boolean dummy )
        {
            // Builds a new collection from the rules the financial client returns for 0, the
            // destination account's AccountID and true. Because the reference always changes, the
            // setter always notifies the view.
            ImportRules = new ObservableCollection<DOFinBankStatementImportRule>( CurrentClientHelper.ClientFinancial.GetBankStatementImportRulesByParentRuleIDAndBankAccountID( 0, DestinationBankAccount.AccountID, true ) );
        }
        #endregion
        #endregion  //Methods
    }
}
