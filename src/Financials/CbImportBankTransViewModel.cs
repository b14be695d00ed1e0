/*
 * View model for the window that imports bank transactions. It loads the bank accounts and keeps
 * one of them selected, taking a lock on it and releasing that lock when disposed. It hosts two
 * child panels, General and Rules, and switches between them through a menu. Its setup runs later
 * on the dispatcher rather than in the constructor. Mediator messages can ask it to close, to
 * start an import rule from a statement line, or to reload the accounts.
 */
using Cinch;
using Infusion.BFProxy;
using Infusion.CommonUtilities;
using Infusion.CommonUtilities.Exceptions;
using Infusion.CommonUtilities.Helpers;
using Infusion.DataObjects;
using Infusion.DataObjects.Financials;
using Infusion.ViewModels.Helpers;
using MEFedMVVM.ViewModelLocator;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.ComponentModel.Composition;
using System.Diagnostics;
using System.Linq;
using System.Windows.Data;
using System.Windows.Threading;

namespace Infusion.ViewModels
{
    [PartCreationPolicy(CreationPolicy.NonShared)]
    [ExportViewModel("CbImportBankTransViewModel")]  
    public class CbImportBankTransViewModel : InfValidatingViewModelBase
    {
        #region Fields.

        #region IsLoading

        /// <summary>
        /// Stays true until InitializeViewModel has picked the first account, so the
        /// SelectedBankAccount setter skips the lock call while loading.
        /// </summary>
        public bool _isLoading = true;

        #endregion

        #region BankAccounts

        /// <summary>
        /// Default collection view over _bankAccounts, refreshed whenever a non-null list is
        /// assigned.
        /// </summary>
        private ICollectionView _bankAccountsCV;
        private ObservableCollection<DOFinAccountGL> _bankAccounts;
        public static readonly PropertyChangedEventArgs _bankAccountsEventArgs = ObservableHelper.CreateArgs<CbBankRecViewModel>(
                                                                                                                                  x => x.BankAccounts);
        #endregion

        #region SelectedBankAccount

        private DOFinAccountGL _selectedBankAccount;
        public static readonly PropertyChangedEventArgs _selectedBankAccountEventArgs = ObservableHelper.CreateArgs<CbImportBankTransViewModel>(x => x.SelectedBankAccount);

        #endregion

        #region MenuItems

        /// <summary>
        /// Built lazily by the MenuItems getter; null until first read.
        /// </summary>
        private ObservableCollectionWrapper<string> _menuItems;
        public static readonly PropertyChangedEventArgs _menuItemsEventArgs = ObservableHelper.CreateArgs<CbImportBankTransViewModel>(x => x.MenuItems);

        #endregion

        #region MainPanelVM

        private ViewModelBase _mainPanel;
        public static readonly PropertyChangedEventArgs _mainPanelEventArgs = ObservableHelper.CreateArgs<CbImportBankTransViewModel>(x => x.MainPanel);

        #endregion

        #region SelectedMenuItem

        private string _selectedMenuItem;
        public static readonly PropertyChangedEventArgs _selectedMenuItemEventArgs = ObservableHelper.CreateArgs<CbImportBankTransViewModel>(x => x.SelectedMenuItem);

        #endregion

        #region ImportGeneralVM

        private CbImportGeneralViewModel _importGeneralVM;
        public static readonly PropertyChangedEventArgs _importGeneralVMEventArgs = ObservableHelper.CreateArgs<CbImportBankTransViewModel>(x => x.ImportGeneralVM);

        #endregion

        #region ImportRulesVM

        private CbImportRulesViewModel _importRulesVM;
        public static readonly PropertyChangedEventArgs _importRulesVMEventArgs = ObservableHelper.CreateArgs<CbImportBankTransViewModel>(x => x.ImportRulesVM);

        #endregion

        #region SelectedBankWebsite

        public static readonly PropertyChangedEventArgs _selectedBankWebsiteEventArgs = ObservableHelper.CreateArgs<CbBankRecViewModel>(x => x.SelectedBankWebsite);

        #endregion

        #endregion


        #region Constructors.

        public CbImportBankTransViewModel()
        {
            // The command is always enabled, and execution copes with a missing website itself.
            GoToBankWebsiteCommand = new SimpleCommand<object, object>(x => CanExecuteGoToBankWebsiteCommand, x => ExecuteGoToBankWebsiteCommand());
            // Setup view model title.
            DisplayName = "Import Bank Transactions";

            // Setup is posted at Loaded priority so that it runs after the constructor returns.
            IsFloat = true;
            // Load bank accounts.
            Dispatcher.CurrentDispatcher.BeginInvoke(new Action(() => InitializeViewModel()), DispatcherPriority.Loaded);
        }

        #endregion

        #region Commands

        private bool CanExecuteGoToBankWebsiteCommand
        {
            get
            {
                return true;
            }
        }

        public SimpleCommand<object, object> GoToBankWebsiteCommand { get; private set; }

        private void ExecuteGoToBankWebsiteCommand()
        {
            try
            {
                // SelectedBankWebsite asks the server on every read, and it throws if no account
                // is selected; the catch below handles both cases.
                if(!string.IsNullOrWhiteSpace(SelectedBankWebsite))
                    Process.Start(SelectedBankWebsite);
            }
            catch (Exception ex)
            {
                ExceptionHelper.CheckExceptionType(ex, typeof(GlobalException));
                // Shows the error to the user, then logs it to the audit log as an application
                // error.
                _messageBoxService.ShowError(ex.Message);
                CurrentClientHelper.ClientAudit.LogException(ex, EventCategory.ApplicationError);
            }

        }

        #endregion
  

        #region BankAccounts

        public ObservableCollection<DOFinAccountGL> BankAccounts
        {
            get { return _bankAccounts; }
            set
            {
                if (_bankAccounts == value)
                    return;

                _bankAccounts = value;
                // Assigning null clears the list but keeps the previous collection view.
                if (_bankAccounts != null)
                    _bankAccountsCV = CollectionViewSource.GetDefaultView(_bankAccounts);
                NotifyPropertyChanged(_bankAccountsEventArgs);
            }
        }
        #endregion

        #region SelectedBankAccount

        public DOFinAccountGL SelectedBankAccount
        {
            get { return _selectedBankAccount; }
            set
            {
                if (_selectedBankAccount == value)
                    return;

                bool doUpdates = true;
                // Once loading is done, a new account is accepted only if the lock helper returns
                // non-null for it. During loading, the lock was already taken by
                // SearchSetBankAccountWithLock.
                if (!_isLoading && CommonFunctions.SetBankAccountWithLock(value, _selectedBankAccount, CurrentClientHelper, CurrentUserSession, GetType().Name, false) == null)
                    doUpdates = false;

                // If the lock is refused, the field is left unchanged and two notifications are
                // queued. At DataBind priority the field briefly holds the refused value, and at
                // ContextIdle it goes back to oldAccount. Bindings therefore read a real change
                // and end on the account that is still locked.
                if (!doUpdates)
                {
                    var oldAccount = _selectedBankAccount;

                    //Set value back
                    Dispatcher.CurrentDispatcher.BeginInvoke(new Action(() => {
                        _selectedBankAccount = value;
                        NotifyPropertyChanged(_selectedBankAccountEventArgs);
                    }),DispatcherPriority.DataBind);

                    //Set oldAccount back
                    Dispatcher.CurrentDispatcher.BeginInvoke(new Action(() => {
                        _selectedBankAccount = oldAccount;
                        NotifyPropertyChanged(_selectedBankAccountEventArgs);
                    }),DispatcherPriority.ContextIdle);
                    return;
                }
               
                _selectedBankAccount = value;
                // Both child view models must already exist; InitializeViewModel creates them
                // before the first selection is made.
                ImportGeneralVM.DestinationBankAccount = value;
                ImportRulesVM.DestinationBankAccount = value;
                NotifyPropertyChanged(_selectedBankAccountEventArgs);
            }
        }

        #endregion

        #region MenuItems

        public ObservableCollectionWrapper<string> MenuItems
        {
            get
            {
                if (_menuItems == null)
                {
                    List<string> menuItems = new List<string>();

                    // Without the bank reconciliation role the list is empty, so later code that
                    // reads FirstOrDefault gets null.
                    if (CurrentUserSession.HasRoleCashbook_Actions_BankReconciliation)
                    {
                        menuItems.Add("General");
                        menuItems.Add("Rules");
                    }

                    // Goes through the setter so that a change notification is raised on first
                    // creation.
                    MenuItems = new ObservableCollectionWrapper<string>(menuItems);
                }
                return _menuItems;
            }
            set
            {
                if (_menuItems == value)
                    return;

                _menuItems = value;

                NotifyPropertyChanged(_menuItemsEventArgs);
            }
        }

        #endregion

        #region MainPanelVM

        public ViewModelBase MainPanel
        {
            get { return _mainPanel; }
            set
            {
                if (_mainPanel == value)
                    return;

                _mainPanel = value;
                NotifyPropertyChanged(_mainPanelEventArgs);
            }
        }

        #endregion

        #region SelectedMenuItem

        public string SelectedMenuItem
        {
            get { return _selectedMenuItem; }
            set
            {
                if (_selectedMenuItem == value)
                    return;

                _selectedMenuItem = value;
                NotifyPropertyChanged(_selectedMenuItemEventArgs);

                // The panel switches only when the value actually changes. Setting null while it
                // is already null returns early, so MainPanel stays unset.
                SetActiveChildView(value);

            }
        }

        #endregion

        #region ImportGeneralVM

        public CbImportGeneralViewModel ImportGeneralVM
        {
            get { return _importGeneralVM; }
            set
            {
                if (_importGeneralVM == value)
                    return;

                _importGeneralVM = value;
                NotifyPropertyChanged(_importGeneralVMEventArgs);
            }
        }

        #endregion

        #region ImportRulesVM

        public CbImportRulesViewModel ImportRulesVM
        {
            get { return _importRulesVM; }
            set
            {
                if (_importRulesVM == value)
                    return;

                _importRulesVM = value;
                NotifyPropertyChanged(_importRulesVMEventArgs);
            }
        }

        #endregion

        #region SelectedBankWebsite

        public string SelectedBankWebsite
        {
            // Looked up on the server each time, using the selected account's bank account number;
            // this property raises no notification of its own.
            get { return CurrentClientHelper.ClientFinancial.GetBankWebsite(SelectedBankAccount.BankAccount.BankAccountNumber); }
        }

        #endregion

        #region Methods

        #region PublicMethods

        #endregion

        #region PrivateMethods

        private void InitializeViewModel()
        {
            // Instantiate View Models.
            if (_importGeneralVM == null)
                _importGeneralVM = new CbImportGeneralViewModel();
            
            // The child view models are created only once, even if this method runs again.
            if (_importRulesVM == null)
                _importRulesVM = new CbImportRulesViewModel();

            // Get selected bank accounts.
            BankAccounts = new ObservableCollection<DOFinAccountGL>(CurrentClientHelper.ClientFinancial.GetAllBankAccounts());

            // Finds the first account in the list that can be locked. It is called before
            // _isLoading is cleared, so the setter below takes that account without locking it a
            // second time.
            DOFinAccountGL account = CommonFunctions.SearchSetBankAccountWithLock(BankAccounts, null, CurrentClientHelper, CurrentUserSession, GetType().Name, true);
            _isLoading = false;

            if (account!=null)
                SelectedBankAccount = account;
            else
            {
                // If every account is locked, the workspace is closed, but the menu default below
                // is still set.
                _messageBoxService.ShowInformation("All bank accounts are currently locked by another user(s)");
                base.CloseWorkSpaceCommand.Execute(true);
            }

            // Select default item for menu
            this.SelectedMenuItem = MenuItems.FirstOrDefault();
        }

        private void SetActiveChildView(string childView)
        {
            switch (childView)
            {
                // Only "Rules" picks the rules panel; "General", null and any other value fall to
                // the general panel.
                case "Rules":
                    this.MainPanel = ImportRulesVM;
                    break;
                default: this.MainPanel = ImportGeneralVM;
                    break;
            }
        }

        [MediatorMessageSink("Cashbook.ImportBankTransCloseWindow")]
        private void CloseWindow(bool dummy)
        {
            // Closing waits until ContextIdle, so work already queued on the dispatcher runs
            // first.
            Dispatcher.CurrentDispatcher.BeginInvoke(new Action(() =>
                {
                    this.CloseWorkSpaceCommand.Execute(true);
                }), DispatcherPriority.ContextIdle);
        }

        ~CbImportBankTransViewModel()
        {
            System.Console.WriteLine("");

        }

        [MediatorMessageSink("Cashbook.CreateImportRule")]
        private void CreateImportRule(DOFinBankStatementImport selectedImport)
        {
            // The presets are copied before UsePreSets is set and AddRuleCommand runs, so the new
            // rule starts from this statement line's memo, other party and amount.
            ImportRulesVM.PreSetMemo = selectedImport.Memo;
            ImportRulesVM.PreSetOtherParty = selectedImport.OtherParty;
            ImportRulesVM.TotalAmount = (decimal)selectedImport.Amount;
            ImportRulesVM.UsePreSets = true;
            ImportRulesVM.AddRuleCommand.Execute(true);
        }

        [MediatorMessageSink("Cashbook.RefreshBankAccount")]
        public void RefreshBankAccount(bool dummy)
        {

            // The id is captured before the list is replaced, because the new list holds new
            // objects. This assumes an account is selected.
            var accId = SelectedBankAccount.AccountID;
            this.BankAccounts = new ObservableCollection<DOFinAccountGL>(CurrentClientHelper.ClientFinancial.GetAllBankAccounts());
           
            foreach (var acc in BankAccounts)
            {
                if (acc.BankAccount.AccountID == accId)
                {
                    // The match is a new instance, so the setter runs the lock call again for the
                    // same account. If no account matches, the old object stays selected even
                    // though it is not in the new list.
                    SelectedBankAccount = acc;
                    return;
                }
            }
        }

        #endregion

        #endregion


        protected override void OnDispose()
        {
            base.OnDispose();
            try
            {
                // Two locks are released for the selected account and the current user: one keyed
                // on the import lock type name, one on the DOFinAccountGL type name. Errors are
                // logged, not shown.
                if (_selectedBankAccount != null)
                {
                    CurrentClientHelper.ClientAudit.ReleaseLockByType2("Financial.ImportBankTransactionsAccountLock", _selectedBankAccount.AccountID, CurrentUserSession.User.UserID);
                    CurrentClientHelper.ClientAudit.ReleaseLockByType2(typeof(DOFinAccountGL).FullName, _selectedBankAccount.AccountID, CurrentUserSession.User.UserID);
                }
            }
            catch (Exception ex)
            {
                ExceptionHelper.CheckExceptionType(ex, typeof(GlobalException));
                CurrentClientHelper.ClientAudit.LogException(ex, EventCategory.ApplicationError);
            }
        }
    }
}
