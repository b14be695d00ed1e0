/*
 * Edits, displays and saves one general-ledger financial account, including bank, inventory,
 * consolidation and totalling-group variants. Setting AccountGL copies the account into the
 * view-model fields through ConvertDataModelToViewModel. Saving runs the reverse:
 * ConvertViewModelToDataModel, the bank-number and form validation, then a background save of the
 * account, its budget and its totalling child account, and finally Mediator messages to other
 * screens. CurrentViewMode decides the display name, the default enquiry tab and the mode pushed
 * to child view models. Entering Edit takes record locks, which OnDispose releases. Budget,
 * transaction, balance and custom-field child view models are created only when their tab is first
 * selected, and the navigation commands step through the account list of the active search
 * workspace.
 */
#region Usings

using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.ComponentModel.Composition;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Data;
using System.Windows.Threading;
using Cinch;
using Infusion.BFProxy;
using Infusion.CommonUtilities;
using Infusion.CommonUtilities.Exceptions;
using Infusion.CommonUtilities.Helpers;
using Infusion.DataObjects;
using Infusion.DataObjects.Common;
using Infusion.DataObjects.Financials;
using Infusion.DataObjects.Helpers;
using Infusion.DataObjects.Transient;
using Infusion.ViewModels.Helpers;
using MEFedMVVM.ViewModelLocator;

#endregion

namespace Infusion.ViewModels
{
    /// <summary>
    /// The NonShared creation policy gives every import its own instance, so AccountGL, the view
    /// mode and the lazily built child view models belong to one window and are not shared between
    /// open account windows.
    /// </summary>
    [ExportViewModel("FinAccountViewModel", true)]
    [PartCreationPolicy(CreationPolicy.NonShared)]
    public class FinAccountViewModel : InfEditableValidatingViewModelBase
    {
        #region Variables

        /// <summary>
        /// Filled once in the constructor from the DataWrapper properties that exist at that point.
        /// IsValid and ValidateForm both walk this list, so a new DataWrapper property has to be
        /// assigned before that call to take part in validation and in the error message.
        /// </summary>
        private IEnumerable<DataWrapperBase> _cachedListOfDataWrappers;

        #region rules

        /// <summary>
        /// Built once in the static constructor. These rules reach their data only through the
        /// wrapper passed to them, so one rule object can serve the AccountCode wrapper of every
        /// instance.
        /// </summary>
        private static SimpleRule _entityCodeUniqueRule;
        private static SimpleRule _entityCodeEmptyRule;
        /// <summary>
        /// Assigned in the instance constructor, so each new view model replaces the value held in
        /// this static field. The lambda reads AccountCode and FinObjectType of the instance that
        /// built it.
        /// </summary>
        private static SimpleRule _closingInvAccRule;
        private static SimpleRule _invAccRule;

        #endregion

        #endregion

        #region Constructor / Destructor

        /// <summary>
        /// Creates the commands first, then the three DataWrapper properties, then caches the
        /// wrapper list, and only then attaches rules. The static constructor has already run, so
        /// the change args and the two shared code rules exist by the time they are used here.
        /// </summary>
        public FinAccountViewModel()
        {
            // A placeholder until a view mode or account is set: the CurrentViewMode setter and
            // SetDisplayName replace it.
            DisplayName = "Modify Account";
            IsFloat = true;
            SaveCommand = new SimpleCommand<object, object>(x => CanExecuteSaveCommand,
                                                                x => ExecuteSaveCommand());
            EditViewCommand = new SimpleCommand<object, object>(x => CanExecuteEditViewCommand,
                                                                x => ExecuteEditViewCommand());
            CurrencySetupCommand = new SimpleCommand<object, Object>(x => CanExecuteCurrencySetupCommand,
                                                                     x => ExecuteCurrencySetupCommand());
            AddConsolidateAccountCommand = new SimpleCommand<object, object>(
                x => CanExecuteAddConsolidateAccountCommand,
                x => ExecuteAddConsolidateAccountCommand());
            RemoveConsolidateAccountCommand = new SimpleCommand<object, object>(
                x => CanExecuteRemoveConsolidateAccountCommand,
                x => ExecuteRemoveConsolidateAccountCommand());
            // Unlike the other commands, this one passes its handler as a method group, so the
            // command parameter from the view reaches ExecuteSetAsDefaultEnquiryCommand as args.
            SetAsDefaultEnquiryCommand = new SimpleCommand<object, object>(
                x => CanExecuteSetAsDefaultEnquiryCommand,
                ExecuteSetAsDefaultEnquiryCommand);
            OpenChangeAuditCommand = new SimpleCommand<object, object>(x => CanExecuteOpenChangeAuditCommand,
                                                                       x => ExecuteOpenChangeAuditCommand());
            NextEntityCommand = new SimpleCommand<object, object>(x => CanExecuteNextEntityCommand,
                                                                  x => ExecuteNextEntityCommand());
            LastEntityCommand = new SimpleCommand<object, object>(x => CanExecuteLastEntityCommand,
                                                                  x => ExecuteLastEntityCommand());
            FirstEntityCommand = new SimpleCommand<object, object>(x => CanExecuteFirstEntityCommand,
                                                                   x => ExecuteFirstEntityCommand());
            PreviousEntityCommand = new SimpleCommand<object, object>(x => CanExecutePreviousEntityCommand,
                                                                      x => ExecutePreviousEntityCommand());

            // The wrapper's parent is this view model. The unique-code rule relies on that,
            // reaching back through ParentViewModel to write the code into AccountGL and ask the
            // server.
            AccountCode = new DataWrapper<string>(this, _accountCodeChangeArgs);

            ClosingInventoryAccount = new DataWrapper<DOFinAccountGL>(this, _closingInventoryAccountChangeArgs);
            InventoryAccount = new DataWrapper<DOFinAccountGL>(this, _inventoryAccountChangeArgs);
            // Only wrappers already assigned above can be picked up here, which is why this call
            // comes after AccountCode, ClosingInventoryAccount and InventoryAccount are created.
            _cachedListOfDataWrappers = DataWrapperHelper.GetWrapperProperties(this);

            // Broken only when the account code currently passes its own rules, the wrapper holds
            // no account and the object type is InventoryAsset. Example: code "1200" accepted,
            // FinObjectType InventoryAsset, no closing account chosen, so the rule is broken and
            // its message appears in ValidateForm. With an empty code this rule stays quiet, so
            // the user sees the code error alone.
            _closingInvAccRule = new SimpleRule("DataValue", "A Closing Inventory Account must be entered.", domainObject =>
            {
                var dw = (DataWrapper<DOFinAccountGL>)domainObject;
                // Asking AccountCode for its broken rules evaluates the empty and unique rules.
                // The unique rule writes the code into AccountGL and calls the server, so this
                // check is not free.
                if (AccountCode.GetBrokenRules().Count == 0)
                {
                    return dw.DataValue == null && FinObjectType == FinancialObjectType.InventoryAsset;
                }
                return false;
            });

            // Same pattern as the closing-account rule, but for the InventoryAccount wrapper: it
            // is broken only when the code is valid, no account is chosen and FinObjectType is
            // InventoryAccount.
            _invAccRule = new SimpleRule("DataValue", "An Inventory Asset Account must be entered.", domainObject =>
            {
                var dw = (DataWrapper<DOFinAccountGL>)domainObject;
                if (AccountCode.GetBrokenRules().Count == 0)
                {
                    return dw.DataValue == null && FinObjectType == FinancialObjectType.InventoryAccount;
                }
                return false;
            });

            // Each wrapper gets exactly one rule, so the two inventory-account requirements are
            // reported separately and only for their own object type.
            ClosingInventoryAccount.AddRule(_closingInvAccRule);
            InventoryAccount.AddRule(_invAccRule);

            // The empty rule is attached before the unique rule. The unique rule re-checks
            // emptiness itself, so the server is never asked about an empty code whatever the
            // order.
            AccountCode.AddRule(_entityCodeEmptyRule);
            AccountCode.AddRule(_entityCodeUniqueRule);
        }

        #endregion

        #region PropertyChangeListeners

        /// <summary>
        /// Runs once per type, before the first instance constructor. That is why
        /// _accountCodeChangeArgs, _closingInventoryAccountChangeArgs and
        /// _inventoryAccountChangeArgs are ready when the wrappers are created, and why the two
        /// shared code rules exist before they are attached.
        /// </summary>
        static FinAccountViewModel()
        {
            _selectedChartAccountIDEventArgs = ObservableHelper.CreateArgs<FinAccountViewModel>(x => x.SelectedChartAccountID);
            _accountGLEventArgs = ObservableHelper.CreateArgs<FinAccountViewModel>(x => x.AccountGL);
            _financialMenuEventArgs = ObservableHelper.CreateArgs<ManageBackupsViewModel>(x => x.BackupMenuItems);
            _accountViewTypeEventArgs = ObservableHelper.CreateArgs<FinAccountViewModel>(x => x.AccountViewType);
            _finObjectTypesEventArgs = ObservableHelper.CreateArgs<FinAccountViewModel>(x => x.FinObjectTypes);
            _accountTypesEventArgs = ObservableHelper.CreateArgs<FinAccountViewModel>(x => x.AccountTypes);
            _accountFunctionsEventArgs = ObservableHelper.CreateArgs<FinAccountViewModel>(x => x.AccountFunctions);
            _bankFilteredAccountTypesEventArgs = ObservableHelper.CreateArgs<FinAccountViewModel>(x => x.BankFilteredAccountTypes);
            _countriesEventArgs = ObservableHelper.CreateArgs<FinAccountViewModel>(x => x.Countries);
            _selectedBankCountryEventArgs = ObservableHelper.CreateArgs<FinAccountViewModel>(x => x.SelectedBankCountry);
            _activeCurrenciesEventArgs = ObservableHelper.CreateArgs<FinAccountViewModel>(x => x.ActiveCurrencies);
            _selectedCurrencyEventArgs = ObservableHelper.CreateArgs<FinAccountViewModel>(x => x.SelectedCurrency);
            _accountIDEventArgs = ObservableHelper.CreateArgs<FinAccountViewModel>(x => x.AccountID);
            _showTotalingAccountEventArgs = ObservableHelper.CreateArgs<FinAccountViewModel>(x => x.ShowTotalingAccount);
            _canControlTotallingAccountEventArgs = ObservableHelper.CreateArgs<FinAccountViewModel>(x => x.CanControlTotalingAccount);
            _bankIDEventArgs = ObservableHelper.CreateArgs<FinAccountViewModel>(x => x.BankID);
            _bankBranchEventArgs = ObservableHelper.CreateArgs<FinAccountViewModel>(x => x.BankBranch);
            _accountBaseEventArgs = ObservableHelper.CreateArgs<FinAccountViewModel>(x => x.AccountBase);
            _accountSuffixEventArgs = ObservableHelper.CreateArgs<FinAccountViewModel>(x => x.AccountSuffix);
            _bankAccountBankIDPartLengthEventArgs = ObservableHelper.CreateArgs<FinAccountViewModel>(x => x.BankAccountBankIDPartLength);
            _bankAccountBankBranchPartLengthEventArgs = ObservableHelper.CreateArgs<FinAccountViewModel>(x => x.BankAccountBankBranchPartLength);
            _bankAccountAccountBasePartLengthEventArgs = ObservableHelper.CreateArgs<FinAccountViewModel>(x => x.BankAccountAccountBasePartLength);
            _bankAccountAccountSuffixPartLengthEventArgs = ObservableHelper.CreateArgs<FinAccountViewModel>(x => x.BankAccountAccountSuffixPartLength);
            _taxGroupsEventArgs = ObservableHelper.CreateArgs<FinAccountViewModel>(x => x.TaxGroups);
            _finBudgetsVMEventArgs = ObservableHelper.CreateArgs<FinAccountViewModel>(x => x.FinBudgetsVM);
            _notesViewModelEventArgs = ObservableHelper.CreateArgs<AddEditFixedAssetViewModel>(x => x.NotesVM);
            _accountCodeChangeArgs = ObservableHelper.CreateArgs<FinAccountViewModel>(x => x.AccountCode);
            _canEditAccountEventArgs = ObservableHelper.CreateArgs<FinAccountViewModel>(x => x.CanEditAccount);
            _finBalancesVMEventArgs = ObservableHelper.CreateArgs<FinAccountViewModel>(x => x.FinBalancesVM);
            _finTransactionsVMEventArgs = ObservableHelper.CreateArgs<FinAccountViewModel>(x => x.FinTransactionsVM);
            _selectedAccountTypeEventArgs = ObservableHelper.CreateArgs<FinAccountViewModel>(x => x.SelectedAccountType);
            _accountTypeEventArgs = ObservableHelper.CreateArgs<FinAccountViewModel>(x => x.AccountType);
            _finObjectTypeActualEventArgs = ObservableHelper.CreateArgs<FinAccountViewModel>(x => x.FinObjectTypeActual);
            _finObjectTypeEventArgs = ObservableHelper.CreateArgs<FinAccountViewModel>(x => x.FinObjectType);
            _consolidationAccountsEventArgs = ObservableHelper.CreateArgs<FinAccountViewModel>(x => x.ConsolidationAccounts);
            _consolidationAccountsCVEventArgs = ObservableHelper.CreateArgs<FinAccountViewModel>(x => x.ConsolidationAccountsCV);
            _canChangeAccountTypeEventArgs = ObservableHelper.CreateArgs<FinAccountViewModel>(x => x.CanChangeAccountType);
            _canSelectAccountTypeGroupEventArgs = ObservableHelper.CreateArgs<FinAccountViewModel>(x => x.CanSelectAccountTypeGroup);
            _notesVisibleEventArgs = ObservableHelper.CreateArgs<FinAccountViewModel>(x => x.NotesVisible);
            _budgetsVisibleEventArgs = ObservableHelper.CreateArgs<FinAccountViewModel>(x => x.BudgetsVisible);
            _bankPartsVisibleEventArgs = ObservableHelper.CreateArgs<FinAccountViewModel>(x => x.BankPartsVisible);
            _bankTextBoxVisibleEventArgs = ObservableHelper.CreateArgs<FinAccountViewModel>(x => x.BankTextBoxVisible);
            _transactionsVisibleEventArgs = ObservableHelper.CreateArgs<FinAccountViewModel>(x => x.TransactionsVisible);
            _balancesVisibleEventArgs = ObservableHelper.CreateArgs<FinAccountViewModel>(x => x.BalancesVisible);
            _showAccountFunctionEventArgs = ObservableHelper.CreateArgs<FinAccountViewModel>(x => x.ShowAccountFunction);
            _closingInventoryAccountChangeArgs = ObservableHelper.CreateArgs<FinAccountViewModel>(x => x.ClosingInventoryAccount);
            _inventoryAccountChangeArgs = ObservableHelper.CreateArgs<FinAccountViewModel>(x => x.InventoryAccount);
            _showRecentNotesEventArgs = InfObservableHelper.CreateArgs<FinAccountViewModel>(x => x.ShowRecentNotes);
            _recentNotesEventArgs = ObservableHelper.CreateArgs<FinAccountViewModel>(x => x.RecentNotes);
            _bankAccountTypesEventArgs = ObservableHelper.CreateArgs<FinAccountViewModel>(x => x.BankAccountTypes);
            _customFieldVMEventArgs = ObservableHelper.CreateArgs<FinAccountViewModel>(x => x.CustomFieldVM);
            _currentTabIndexEventArgs = InfObservableHelper.CreateArgs<FinAccountViewModel>(x => x.CurrentTabIndex);
            _currentTabEventArgs = InfObservableHelper.CreateArgs<FinAccountViewModel>(x => x.CurrentTab);

            #region rules

            // Broken for null or "" only. A code of spaces, such as "   ", passes this rule and
            // goes on to the uniqueness check.
            _entityCodeEmptyRule = new SimpleRule(
                "DataValue",
                "Account Code cannot be empty.",
                domainObject =>
                {
                    DataWrapper<string> dw = (DataWrapper<string>)domainObject;
                    return string.IsNullOrEmpty(dw.DataValue);
                });


            // Broken when the code is non-empty and the server reports it as not unique. Side
            // effect: every evaluation copies the typed code into
            // parentViewModel.AccountGL.AccountCode before asking, so AccountGL already carries
            // the new code before Save copies the fields across.
            _entityCodeUniqueRule = new SimpleRule(
                "DataValue",
                "Account Code must be unique.",
                domainObject =>
                {
                    var dw = (DataWrapper<string>)domainObject;
                    var result = false;

                    // ValidateRule returns true when the rule is broken, matching the lambdas
                    // above, so this branch runs only for a non-empty code.
                    if (!_entityCodeEmptyRule.ValidateRule(dw))
                    {
                        var parentViewModel = dw.ParentViewModel as FinAccountViewModel;
                        parentViewModel.AccountGL.AccountCode = dw.DataValue;
                        // The whole AccountGL is sent, not just the code, so the server side can
                        // compare against the account's own identity. The result is negated
                        // because the rule reports "broken", which is the opposite of "unique".
                        result = !parentViewModel.CurrentClientHelper.ClientFinancial.IsGLAccountCodeUnique(parentViewModel.AccountGL);
                    }

                    return result;
                });

            #endregion
        }

        #endregion

        #region Properties

        #region Shared Properties

        #region SaveCommand
        /// <summary>
        /// Saving is allowed in Add and Edit modes and blocked in View mode.
        /// </summary>
        private bool CanExecuteSaveCommand
        {
            get
            {
                return CurrentViewMode != ViewMode.View;
            }
        }
        public SimpleCommand<object, object> SaveCommand { get; private set; }
        /// <summary>
        /// Steps in order: copy view fields into AccountGL, check the bank number, validate the
        /// form, start the background save, then close the workspace. Any exception thrown before
        /// the task starts is shown and logged by the catch block, and the workspace stays open.
        /// </summary>
        private void ExecuteSaveCommand()
        {
            try
            {

                // Has to run before the bank check. It rebuilds BankAccountNumber from the four
                // parts for New Zealand and Australia, and it sets BankAccount to null for any
                // view type other than Bank, which skips the check below.
                ConvertViewModelToDataModel();
                if (AccountGL.BankAccount != null)
                {
                    // Only bank accounts whose BankAccountTypeID equals 1000 have their number
                    // validated against the country; other bank account types skip straight to
                    // form validation.
                    if ((int)AccountGL.BankAccount.BankAccountTypeID == 1000)
                    {
                        if (!CurrentClientHelper.ClientFinancial.ValidateBankAccountNumber(AccountGL.BankAccount.BankAccountNumber, AccountGL.BankAccount.CountryID))
                        {
                            _messageBoxService.ShowInformation("The Financial account could not be saved. The Financial account bank acount number is not valid.");
                            return;
                        }
                    }
                }

                // ValidateForm shows its own message listing every error, so a failed validation
                // just returns here and leaves the window open for correction.
                var valid = ValidateForm();

                if (!valid)
                {
                    return;
                }

                // The first delegate does all the server work and returns the saved account. The
                // second delegate receives that return value as result and sends the update
                // messages.
                var task = new BackgroundTaskManager<object, object>(
                args =>
                {
                    // Notes are edited in NotesVM's own collection, so they are copied back into
                    // AccountGL before the save. Assigning the saved account on the next line runs
                    // the AccountGL setter, which drops NotesVM and re-copies every field into the
                    // wrappers.
                    AccountGL.Notes = NotesVM.Notes.ToList();

                    AccountGL = CurrentClientHelper.ClientFinancial.SaveGLAccount(AccountGL);

                    // FinBudgetsVM exists only after the Budget tab was opened, so budgets are
                    // saved only when that tab is visible for the object type and the user
                    // actually visited it.
                    if (BudgetsVisible && FinBudgetsVM != null)
                    {
                        _finBudgetsVM.Budget.AccountID = AccountGL.AccountID;
                        _finBudgetsVM.Budget.Account = AccountGL;
                        // Budgets are looked up for the same financial year, budget type and
                        // branch. If none exist yet, the full empty set is fetched, this account's
                        // entry is replaced by its AccountID, and the whole set is saved together.
                        // Example: a new year with no budgets returns an empty list, so the empty
                        // set is loaded, this account's row is swapped in, and all rows are saved.
                        List<DOFinAccountBudget> existingBudget = CurrentClientHelper.ClientFinancial.GetAllAccountBudgets(_finBudgetsVM.Budget.FinancialYear, _finBudgetsVM.Budget.BudgetType, _finBudgetsVM.Budget.Branch);

                        if (existingBudget == null || existingBudget.Count < 1)
                        {
                            existingBudget = CurrentClientHelper.ClientFinancial.GetEmptyAccountBudgets(_finBudgetsVM.Budget.FinancialYear, _finBudgetsVM.Budget.BudgetType, _finBudgetsVM.Budget.Branch);

                            existingBudget[existingBudget.FindIndex(x => x.AccountID == _finBudgetsVM.Budget.AccountID)] = _finBudgetsVM.Budget;

                            CurrentClientHelper.ClientFinancial.SaveAllAccountBudgets(existingBudget);
                        }
                        else
                            CurrentClientHelper.ClientFinancial.SaveAccountBudget(_finBudgetsVM.Budget);

                    }

                    // Runs after SaveGLAccount so a newly created account already has the
                    // AccountID that HandleAccountGroupSaving requires to be greater than zero.
                    HandleAccountGroupSaving();

                    return AccountGL;
                },
                result =>
                {
                    // The grid, branch and bank-reconciliation refresh messages are sent only when
                    // the save returned an account. The chart-of-accounts View-mode message below
                    // is sent either way.
                    if (result != null)
                    {
                        Mediator.Instance.NotifyColleagues("Financial.SearchAccountsGridAccountUpdate", result as DOFinAccountGL);
                        Mediator.Instance.NotifyColleagues("Financial_ManageBranchesGridUpdateMessage", true);

                        Mediator.Instance.NotifyColleagues("Cashbook.RefreshBankRecTransactions", true);
                    }

                    Mediator.Instance.NotifyColleagues("Financial.ChartOfAccountsViewMode", ViewMode.View);

                });

                task.RunBackgroundTask();

                // Called from the command itself right after the task is started, not from the
                // completion delegate.
                CloseWorkSpaceCommand.Execute(this);

            }
            catch (Exception ex)
            {
                // The same handling is used by every command in this class: CheckExceptionType
                // against GlobalException, then the message is shown and the exception is logged.
                ExceptionHelper.CheckExceptionType(ex, typeof(GlobalException));

                _messageBoxService.ShowError(ex.Message);

                CurrentClientHelper.ClientAudit.LogException(ex);
            }
        }
        #endregion

        #region EditViewCommand
        /// <summary>
        /// Available only in View mode and only while CanEditAccount is true. That flag is cleared
        /// when any account editor broadcasts Financial.AccountEditingMessage with true.
        /// </summary>
        private bool CanExecuteEditViewCommand
        {
            get
            {
                return _currentViewMode == ViewMode.View && CanEditAccount;
            }
        }
        public SimpleCommand<object, object> EditViewCommand { get; private set; }
        /// <summary>
        /// Toggles the mode. From View it takes the chart-wide lock and then the per-account lock;
        /// only when that lock is granted does it switch to Edit and reload the account. From any
        /// other mode it returns to View. Locks are released in OnDispose.
        /// </summary>
        private void ExecuteEditViewCommand()
        {
            try
            {
                if (CurrentViewMode == ViewMode.View)
                {
                    //get a record lock that will be preventing the deletion of a financial account while the chart of 
                    //accounts is open as a whole
                    CurrentClientHelper.ClientAudit.AcquireLockByType1("Financial.ChartOfAccount", "Financial.ChartOfAccount", true);

                    if (AccountGL != null)
                    {
                        if (CurrentClientHelper.ClientAudit.AcquireLockByType2(typeof(DOFinAccountGL).FullName, AccountGL.AccountID, false, true))
                        {
                            // The mode is set before AccountGL is reloaded, so the AccountGL
                            // setter sees Edit and titles the tab "Edit" for the freshly loaded
                            // account.
                            CurrentViewMode = ViewMode.Edit;
                            AccountGL = CurrentClientHelper.ClientFinancial.GetGLAccount(AccountGL.AccountID);
                        }
                    }
                }
                else
                {
                    CurrentViewMode = ViewMode.View;
                }
                // Broadcasts the resulting mode. If the per-account lock call returns false, the
                // mode stays View and View is broadcast.
                Mediator.Instance.NotifyColleagues("Financial.ChartOfAccountsViewMode", _currentViewMode);

            }
            catch (RecordLockException lockException)
            {
                Mediator.Instance.NotifyColleagues("Common.RecordLocked", new DORecordLockInfo(lockException, RecordLockingType.FinancialAccount));
            }
            catch (Exception ex)
            {
                ExceptionHelper.CheckExceptionType(ex, typeof(GlobalException));

                _messageBoxService.ShowError(ex.Message);

                CurrentClientHelper.ClientAudit.LogException(ex, EventCategory.EditMode);
            }
        }
        #endregion

        #region CurrencySetupCommand

        private bool CanExecuteCurrencySetupCommand
        {
            get
            {
                return true;
            }
        }
        public SimpleCommand<object, Object> CurrencySetupCommand { get; private set; }
        private void ExecuteCurrencySetupCommand()
        {
            try
            {
                // Asks whoever listens on Financial.SetupMessage to open financial setup on its
                // Currency tab. This view model does nothing else itself.
                Mediator.Instance.NotifyColleagues("Financial.SetupMessage", FinSetupViewModel.FinSettingTabs.Currency);
            }
            catch (Exception ex)
            {
                ExceptionHelper.CheckExceptionType(ex, typeof(GlobalException));

                _messageBoxService.ShowError(ex.Message);

                CurrentClientHelper.ClientAudit.LogException(ex);
            }
        }
        #endregion

        #region AddConsolidateAccountCommand

        private bool CanExecuteAddConsolidateAccountCommand
        {
            get
            {
                return true;
            }
        }
        public SimpleCommand<object, object> AddConsolidateAccountCommand { get; private set; }
        /// <summary>
        /// Opens an account lookup that receives the current account's SortNumber as its context
        /// parameter and skips code validation. ReturnedEntityCode is read straight after Execute
        /// returns, so the lookup has to finish within that call.
        /// </summary>
        private void ExecuteAddConsolidateAccountCommand()
        {
            try
            {
                var viewModel = new EntityLookupViewModel();
                viewModel.EntityLookupType = LookupGridType.FinAccounts;
                viewModel.ContextParameters = new object[] { AccountGL.SortNumber };
                viewModel.ValidateEntityCode = false;
                viewModel.DisplayName = "Select Account or Consolidation Group";
                viewModel.LookupEntityCommand.Execute(true);

                // A null, empty or whitespace-only return means nothing was picked, and no
                // consolidation item is created.
                if (!string.IsNullOrWhiteSpace(viewModel.ReturnedEntityCode))
                {
                    AddConsolidationAccountItem(viewModel.ReturnedEntityCode);
                }
            }
            catch (Exception ex)
            {
                ExceptionHelper.CheckExceptionType(ex, typeof(GlobalException));

                _messageBoxService.ShowError(ex.Message);

                CurrentClientHelper.ClientAudit.LogException(ex);
            }
        }


        #endregion

        #region RemoveConsolidateAccountCommand

        private bool CanExecuteRemoveConsolidateAccountCommand
        {
            get
            {
                return true;
            }
        }
        public SimpleCommand<object, object> RemoveConsolidateAccountCommand { get; private set; }
        /// <summary>
        /// Removes the row that is current in the consolidation collection view, usually the
        /// selected grid row, but only after the user answers Yes. With no current item, or the
        /// answer No, the list is unchanged.
        /// </summary>
        private void ExecuteRemoveConsolidateAccountCommand()
        {
            try
            {
                if (_consolidationAccountsCV.CurrentItem != null)
                {
                    if (_messageBoxService.ShowYesNo("Are you sure you wish to remove this account from the consolidation grouping?", CustomDialogIcons.Question) == CustomDialogResults.Yes)
                    {
                        ConsolidationAccounts.Remove((_consolidationAccountsCV.CurrentItem as DOFinAccountConsolidation));
                    }
                }
            }
            catch (Exception ex)
            {
                ExceptionHelper.CheckExceptionType(ex, typeof(GlobalException));

                _messageBoxService.ShowError(ex.Message);

                CurrentClientHelper.ClientAudit.LogException(ex);
            }
        }


        #endregion

        #region SetAsDefaultEnquiryComand

        private bool CanExecuteSetAsDefaultEnquiryCommand
        {
            get
            {
                return true;
            }
        }
        public SimpleCommand<object, object> SetAsDefaultEnquiryCommand { get; private set; }
        /// <summary>
        /// The command parameter is cast to int and stored as the user's default enquiry tab, which
        /// the CurrentViewMode setter reads when entering View mode. Example: a parameter of 3
        /// makes Budget the default. A parameter that is not a boxed int throws
        /// InvalidCastException, which the catch block shows.
        /// </summary>
        private void ExecuteSetAsDefaultEnquiryCommand(object args)
        {
            try
            {
                CurrentUserSession.UserPreferenceContext.Financial_DefaultSelectedTabEnquiry = (int)args;
            }
            catch (Exception ex)
            {
                ExceptionHelper.CheckExceptionType(ex, typeof(GlobalException));

                _messageBoxService.ShowError(ex.Message);

                CurrentClientHelper.ClientAudit.LogException(ex);
            }
        }


        #endregion

        #region OpenChangeAuditCommand

        private bool CanExecuteOpenChangeAuditCommand
        {
            get
            {
                return true;
            }
        }
        public SimpleCommand<object, object> OpenChangeAuditCommand { get; private set; }
        /// <summary>
        /// Opens the change-audit dialog for this account, identified by its AccountID, with the
        /// account object as the selected entity.
        /// </summary>
        private void ExecuteOpenChangeAuditCommand()
        {
            try
            {
                var viewModel = new ChangeAuditViewModel();
                viewModel.SelectedEntity = AccountGL;
                viewModel.Entity = InfusionEntity.FinancialAccount;
                viewModel.EntityId = AccountGL.AccountID;
                _uiVisualizerService.ShowDialog("Common.GenericWindow", viewModel);
            }
            catch (Exception ex)
            {
                ExceptionHelper.CheckExceptionType(ex, typeof(GlobalException));

                _messageBoxService.ShowError(ex.Message);

                CurrentClientHelper.ClientAudit.LogException(ex);
            }
        }


        #endregion

        #region Navigation Commands

        #region next command

        /// <summary>
        /// The four navigation commands share this test. They are enabled only when the active
        /// workspace's runtime type is exactly FinAccountSearchSimple2ViewModel, so a subclass does
        /// not qualify, and not in Add mode, where there is no saved record to step away from.
        /// </summary>
        private bool CanExecuteNextEntityCommand
        {
            get
            {
                if (MainVM != null && MainVM.WorkspacesCV != null && MainVM.WorkspacesCV.CurrentItem != null &&
                    MainVM.WorkspacesCV.CurrentItem.GetType() == typeof(FinAccountSearchSimple2ViewModel) && CurrentViewMode != ViewMode.Add)
                {
                    return true;
                }
                return false;
            }
        }

        public SimpleCommand<object, object> NextEntityCommand { get; private set; }

        private void ExecuteNextEntityCommand()
        {
            try
            {
                MoveSelectedLine(EntityNavigation.NEXT);
            }
            catch (Exception ex)
            {
                ExceptionHelper.CheckExceptionType(ex, typeof(GlobalException));

                _messageBoxService.ShowError(ex.Message);

                CurrentClientHelper.ClientAudit.LogException(ex);
            }
        }

        #endregion

        #region previous command

        private bool CanExecutePreviousEntityCommand
        {
            get
            {
                if (MainVM != null && MainVM.WorkspacesCV != null && MainVM.WorkspacesCV.CurrentItem != null &&
                    MainVM.WorkspacesCV.CurrentItem.GetType() == typeof(FinAccountSearchSimple2ViewModel) && CurrentViewMode != ViewMode.Add)
                {
                    return true;
                }
                return false;
            }
        }

        public SimpleCommand<object, object> PreviousEntityCommand { get; private set; }

        private void ExecutePreviousEntityCommand()
        {
            try
            {
                MoveSelectedLine(EntityNavigation.PREVIOUS);
            }
            catch (Exception ex)
            {
                ExceptionHelper.CheckExceptionType(ex, typeof(GlobalException));

                _messageBoxService.ShowError(ex.Message);

                CurrentClientHelper.ClientAudit.LogException(ex);
            }
        }

        #endregion

        #region first command

        private bool CanExecuteFirstEntityCommand
        {
            get
            {
                if (MainVM != null && MainVM.WorkspacesCV != null && MainVM.WorkspacesCV.CurrentItem != null &&
                    MainVM.WorkspacesCV.CurrentItem.GetType() == typeof(FinAccountSearchSimple2ViewModel) && CurrentViewMode != ViewMode.Add)
                {
                    return true;
                }
                return false;
            }
        }

        public SimpleCommand<object, object> FirstEntityCommand { get; private set; }

        private void ExecuteFirstEntityCommand()
        {
            try
            {
                MoveSelectedLine(EntityNavigation.FIRST);
            }
            catch (Exception ex)
            {
                ExceptionHelper.CheckExceptionType(ex, typeof(GlobalException));

                _messageBoxService.ShowError(ex.Message);

                CurrentClientHelper.ClientAudit.LogException(ex);
            }
        }

        #endregion

        #region last command

        private bool CanExecuteLastEntityCommand
        {
            get
            {
                if (MainVM != null && MainVM.WorkspacesCV != null && MainVM.WorkspacesCV.CurrentItem != null &&
                    MainVM.WorkspacesCV.CurrentItem.GetType() ==typeof(FinAccountSearchSimple2ViewModel) && CurrentViewMode != ViewMode.Add)
                {
                    return true;
                }
                return false;
            }
        }

        public SimpleCommand<object, object> LastEntityCommand { get; private set; }

        private void ExecuteLastEntityCommand()
        {
            try
            {
                MoveSelectedLine(EntityNavigation.LAST);
            }
            catch (Exception ex)
            {
                ExceptionHelper.CheckExceptionType(ex, typeof(GlobalException));

                _messageBoxService.ShowError(ex.Message);

                CurrentClientHelper.ClientAudit.LogException(ex);
            }
        }

        #endregion

        #endregion

        #region SelectedChartAccountID

        /// <summary>
        /// A plain notifying value. Nothing in this class reads or sets it besides the property
        /// itself.
        /// </summary>
        private int _selectedChartAccountID;

        public static readonly PropertyChangedEventArgs _selectedChartAccountIDEventArgs;

        public int SelectedChartAccountID
        {
            get
            {
                return _selectedChartAccountID;
            }
            set
            {
                if (_selectedChartAccountID == value)
                {
                    return;
                }
                _selectedChartAccountID = value;
                NotifyPropertyChanged(_selectedChartAccountIDEventArgs);
            }
        }

        #endregion

        #region AccountGL

        private DOFinAccountGL _accountGL;

        public static readonly PropertyChangedEventArgs _accountGLEventArgs;

        /// <summary>
        /// The setter compares by reference, so assigning the same instance does nothing.
        /// ChangeEntity and the edit command always assign a freshly fetched account, which
        /// refreshes the form.
        /// </summary>
        public DOFinAccountGL AccountGL
        {
            get { return _accountGL; }
            set
            {
                if (_accountGL == value)
                {
                    return;
                }
                _accountGL = value;
                // Clears the notes view model so the next read of NotesVM rebuilds it from the new
                // account's notes instead of showing the previous account's.
                NotesVM = null;

                // Copies the account into the wrappers and enum properties. Setting FinObjectType
                // there also re-runs ShowHideTabs for the new account.
                ConvertDataModelToViewModel();



                // In Add mode neither branch runs, so the "Add Account" title set by
                // CurrentViewMode stays.
                if (_currentViewMode == ViewMode.Edit)
                {
                    SetDisplayName("Edit");
                }
                else if (_currentViewMode == ViewMode.View)
                {
                    SetDisplayName("Enquire");
                }

                NotifyPropertyChanged(_accountGLEventArgs);
            }
        }

        #endregion

        #region FinancialMenuItems

        private ObservableCollectionWrapper<string> _financialMenuItems;

        public static readonly PropertyChangedEventArgs _financialMenuEventArgs;
        /// <summary>
        /// Built on first read with four fixed menu entries and stored through the setter, so the
        /// first read also raises a change notification.
        /// </summary>
        public ObservableCollectionWrapper<string> FinancialMenuItems
        {
            get
            {
                if (_financialMenuItems == null)
                {
                    var menuItems = new List<string>();

                    menuItems.Add("Create");
                    menuItems.Add("Enquiry");
                    menuItems.Add("Modify");
                    menuItems.Add("View/Search");

                    FinancialMenuItems = new ObservableCollectionWrapper<string>(menuItems);
                }
                return _financialMenuItems;
            }
            set
            {
                if (_financialMenuItems == value)
                {
                    return;
                }
                _financialMenuItems = value;
                NotifyPropertyChanged(_financialMenuEventArgs);
            }
        }

        #endregion

        #region AccountViewType

        private FinAccountViewTypes _accountViewType;

        public static readonly PropertyChangedEventArgs _accountViewTypeEventArgs;

        /// <summary>
        /// There is no equality check, so every assignment re-runs focus, type defaulting and bank
        /// setup, even for the value already held.
        /// </summary>
        public FinAccountViewTypes AccountViewType
        {
            get
            {
                return _accountViewType;
            }
            set
            {
                _accountViewType = value;

                // Focus is queued at Background priority on the current dispatcher, so it runs
                // after pending binding and layout work and the AccountCode field exists when
                // focus is requested.
                Dispatcher.CurrentDispatcher.BeginInvoke(new Action(() =>
                {
                    RaiseFocusEvent("AccountCode"); ;
                }), System.Windows.Threading.DispatcherPriority.Background);

                //if  in create mode
                if (CurrentViewMode == Cinch.ViewMode.Add)
                {
                   //I set the object, which will set the account type
                    if (_accountViewType == FinAccountViewTypes.GeneralLedger)
                    {
                        
                        // A General Ledger account created in Add mode becomes an Account-type
                        // object, and the matching lookup row is found by its Member value.
                        FinObjectType = FinancialObjectType.Account;
                        AccountGL.FinObjectType = FinObjectTypes.FirstOrDefault(x => x.Member == (int)_finObjectType);
                    }

                    else
                    {
                        // Any other view type in Add mode takes the lookup row at position 6 and
                        // derives FinObjectType from it, so the result depends on the order of the
                        // cached lookup list.
                        AccountGL.FinObjectType = FinObjectTypes[6];
                        FinObjectType = (FinancialObjectType)AccountGL.FinObjectType.Member;
                    }
                }

                switch (_accountViewType)
                {
                    case FinAccountViewTypes.Bank:
                        if (AccountGL != null)
                        {

                            // Bank setup runs only when the account has no bank record yet. An
                            // existing bank account keeps its type, object type and number parts.
                            if (AccountGL.BankAccount == null)
                            {

                                AccountGL.BankAccount = CurrentClientHelper.ClientFinancial.CreateBankAccount();
                                // The first Assets or FixedAssets entry, in lookup order, becomes
                                // the default account type of a new bank account.
                                AccountGL.AccountType = BankFilteredAccountTypes[0];
                                AccountGL.AccountTypeID = (FinancialAccountType)AccountGL.AccountType.Member;

                                FinObjectType = FinancialObjectType.ManagedBank;
                                AccountGL.FinObjectType = FinObjectTypes.FirstOrDefault(x => x.Member == (int)_finObjectType);
                                FinObjectTypeActual = AccountGL.FinObjectType;
                                AccountGL.FinObjectTypeID = (FinancialObjectType)AccountGL.FinObjectType.Member;
                                // Resets the number parts to the zero template of the selected
                                // country and picks the split-part or single-textbox input.
                                SetBankFields();
                            }
                        }

                        break;
                    case FinAccountViewTypes.GeneralLedger:
                        break;
                    case FinAccountViewTypes.Inventory:
                        break;
                }

                NotifyPropertyChanged(_accountViewTypeEventArgs);
            }
        }

        #endregion

        #region FinObjectTypes

        private List<DOLookupInternal> _finObjectTypes;

        public static readonly PropertyChangedEventArgs _finObjectTypesEventArgs;

        /// <summary>
        /// Loaded once from the cached lookup and assigned through the setter, so the first read
        /// also raises PropertyChanged.
        /// </summary>
        public List<DOLookupInternal> FinObjectTypes
        {
            get
            {
                if (_finObjectTypes == null)
                {
                    FinObjectTypes = CurrentClientHelper.ClientLookup.GetLookupInternalsCached(LookupInternal.DOFinAccountGLfinObjectType);
                }
                return _finObjectTypes;
            }
            set
            {
                if (_finObjectTypes == value)
                {
                    return;
                }
                _finObjectTypes = value;
                NotifyPropertyChanged(_finObjectTypesEventArgs);
            }
        }

        #endregion

        #region AccountTypes

        private List<DOLookupInternal> _accountTypes;

        public static readonly PropertyChangedEventArgs _accountTypesEventArgs;

        public List<DOLookupInternal> AccountTypes
        {
            get
            {
                if (_accountTypes == null)
                {
                    // Entries whose Description is "None" are left out. The getter fills the field
                    // directly, so its first load raises no change notification.
                    _accountTypes = CurrentClientHelper.ClientLookup.GetLookupInternalsCached(LookupInternal.DOFinAccountGLaccountType).Where(x => !(x.Description.Equals("None"))).ToList();
                }
                return _accountTypes;

            }
            set
            {
                if (_accountTypes == value)
                {
                    return;
                }
                _accountTypes = value;
                NotifyPropertyChanged(_accountTypesEventArgs);
            }
        }

        #endregion

        #region AccountFunctions

        private ObservableCollection<DOLookupInternal> _accountFunctions;

        public static readonly PropertyChangedEventArgs _accountFunctionsEventArgs;

        /// <summary>
        /// Holds the subset of object types offered as account functions: ManagedBank, Bank,
        /// InventoryAsset and InventoryAccount, kept in the order they appear in FinObjectTypes.
        /// </summary>
        public ObservableCollection<DOLookupInternal> AccountFunctions
        {
            get
            {
                if (_accountFunctions == null)
                {
                    _accountFunctions = new ObservableCollection<DOLookupInternal>();
                    foreach (var p in FinObjectTypes)
                    {
                        switch ((FinancialObjectType)p.Member)
                        {
                            case FinancialObjectType.ManagedBank:
                            case FinancialObjectType.Bank:
                            case FinancialObjectType.InventoryAsset:
                            case FinancialObjectType.InventoryAccount:
                                _accountFunctions.Add(p);
                                break;
                        }
                    }
                }
                return _accountFunctions;
            }
            set
            {
                if (_accountFunctions == value)
                {
                    return;
                }
                _accountFunctions = value;
                NotifyPropertyChanged(_accountFunctionsEventArgs);
            }
        }

        #endregion

        #region BankFilteredAccountTypes

        private List<DOLookupInternal> _bankFilteredAccountTypes;

        public static readonly PropertyChangedEventArgs _bankFilteredAccountTypesEventArgs;

        public List<DOLookupInternal> BankFilteredAccountTypes
        {
            get
            {
                if (_bankFilteredAccountTypes == null)
                {
                    _bankFilteredAccountTypes = new List<DOLookupInternal>();
                    foreach (var p in AccountTypes)
                    {
                        // Only Assets and FixedAssets account types are offered for bank accounts.
                        // Index 0 of this list is used as the default when a bank account is
                        // created.
                        if (p.Member == (int)FinancialAccountType.Assets || p.Member == (int)FinancialAccountType.FixedAssets)
                        {
                            _bankFilteredAccountTypes.Add(p);
                        }
                    }
                }
                return _bankFilteredAccountTypes;
            }
            set
            {
                if (_bankFilteredAccountTypes == value)
                {
                    return;
                }
                _bankFilteredAccountTypes = value;
                NotifyPropertyChanged(_bankFilteredAccountTypesEventArgs);
            }
        }

        #endregion

        #region Countries

        private List<DOCountry> _countries;

        public static readonly PropertyChangedEventArgs _countriesEventArgs;

        public List<DOCountry> Countries
        {
            get
            {
                if (_countries == null)
                {
                    Countries = CurrentClientHelper.ClientLookup.GetCountries();
                }
                return _countries;
            }
            set
            {
                if (_countries == value)
                {
                    return;
                }
                _countries = value;
                NotifyPropertyChanged(_countriesEventArgs);
            }
        }

        #endregion

        #region SelectedBankCountry

        private DOCountry _selectedBankCountry;

        public static readonly PropertyChangedEventArgs _selectedBankCountryEventArgs;

        /// <summary>
        /// Each read asks the security client for the default country, even when a country is
        /// already selected.
        /// </summary>
        public DOCountry SelectedBankCountry
        {
            get
            {
                DOCountry defaultCountry = CurrentClientHelper.ClientSecurity.GetDefaultCountry();

                // On first read the bank record's country is chosen when its Country is set, and
                // the default country otherwise. The choice goes through the setter, so the first
                // read also resets the number parts through SetBankFields.
                if (_selectedBankCountry == null)
                {
                    if (AccountGL.BankAccount != null)
                    {
                        if (AccountGL.BankAccount.Country != null)
                            SelectedBankCountry = Countries.FirstOrDefault(x => x.CountryID == AccountGL.BankAccount.CountryID);

                        else
                            SelectedBankCountry = Countries.FirstOrDefault(x => x.CountryID == defaultCountry.CountryID);

                    }
                    else
                        SelectedBankCountry = Countries.FirstOrDefault(x => x.CountryID == defaultCountry.CountryID);
                }
                return _selectedBankCountry;
            }
            set
            {
                if (_selectedBankCountry == value)
                {
                    return;
                }
                _selectedBankCountry = value;
                NotifyPropertyChanged(_selectedBankCountryEventArgs);

                // The chosen country is written straight into the bank record so that save-time
                // number validation uses it.
                if (AccountGL.BankAccount != null)
                    AccountGL.BankAccount.CountryID = value.CountryID;

                // Changing country overwrites BankID, BankBranch, AccountBase and AccountSuffix
                // with the new country's zero template, so any digits already typed are lost. The
                // notifications below then refresh the part fields and their lengths.
                SetBankFields();

                NotifyPropertyChanged(_bankIDEventArgs);
                NotifyPropertyChanged(_bankBranchEventArgs);
                NotifyPropertyChanged(_accountBaseEventArgs);
                NotifyPropertyChanged(_accountSuffixEventArgs);
                NotifyPropertyChanged(_bankAccountBankIDPartLengthEventArgs);
                NotifyPropertyChanged(_bankAccountBankBranchPartLengthEventArgs);
                NotifyPropertyChanged(_bankAccountAccountBasePartLengthEventArgs);
                NotifyPropertyChanged(_bankAccountAccountSuffixPartLengthEventArgs);
            }
        }

        #endregion

        #region ActiveCurrencies

        private List<DOCurrency> _activeCurrencies;

        public static readonly PropertyChangedEventArgs _activeCurrenciesEventArgs;

        /// <summary>
        /// The base currency always comes first, followed by the other active currencies.
        /// Financial_CurrencyRateChangedMessageSink sets this to null so the next read reloads it.
        /// </summary>
        public List<DOCurrency> ActiveCurrencies
        {
            get
            {
                if (_activeCurrencies == null)
                {
                    var currencies = new List<DOCurrency>();

                    // get base (home) currency
                    DOCurrency baseCurrency = CurrentClientHelper.ClientFinancial.GetBaseCurrency();
                    currencies.Add(baseCurrency);

                    // get other active currencies
                    currencies.AddRange(CurrentClientHelper.ClientFinancial.GetCurrencies(true));

                    // return results
                    ActiveCurrencies = currencies;
                }
                return _activeCurrencies;
            }
            set
            {
                if (_activeCurrencies == value)
                {
                    return;
                }
                _activeCurrencies = value;
                NotifyPropertyChanged(_activeCurrenciesEventArgs);
            }
        }

        #endregion

        #region SelectedCurrency

        private DOCurrency _selectedCurrency;

        public static readonly PropertyChangedEventArgs _selectedCurrencyEventArgs;

        /// <summary>
        /// Copied into AccountGL.Currency by ConvertViewModelToDataModel.
        /// ConvertDataModelToViewModel does not fill it from the account.
        /// </summary>
        public DOCurrency SelectedCurrency
        {
            get
            {
                return _selectedCurrency;
            }
            set
            {
                if (_selectedCurrency == value)
                {
                    return;
                }
                _selectedCurrency = value;
                NotifyPropertyChanged(_selectedCurrencyEventArgs);
            }
        }
        #endregion

        #region AccountID

        private int _accountID;

        public static readonly PropertyChangedEventArgs _accountIDEventArgs;

        public int AccountID
        {
            get
            {
                return _accountID;
            }
            set
            {
                if (_accountID == value)
                {
                    return;
                }
                _accountID = value;
                NotifyPropertyChanged(_accountIDEventArgs);
            }
        }

        #endregion

        #region CurrentViewMode

        private ViewMode _currentViewMode;

        /// <summary>
        /// Overrides the base view mode with a local field. Every mode change also drives the
        /// title, the default tab and the mode of the child view models.
        /// </summary>
        public override ViewMode CurrentViewMode
        {
            get
            {
                return _currentViewMode;
            }
            set
            {
                if (_currentViewMode == value)
                {
                    return;
                }

                var previousViewMode = _currentViewMode;

                _currentViewMode = value;
                NotifyPropertyChanged(_currentViewModeEventArgs);
                switch (_currentViewMode)
                {
                    case ViewMode.Add:
                        DisplayName = "Add Account";
                        break;
                    case ViewMode.Edit:
                        // Moving from Add to Edit keeps the "Add Account" title; only Edit entered
                        // from another mode is retitled.
                        if (previousViewMode != ViewMode.Add)
                        {
                            SetDisplayName("Edit");
                        }
                        // Each view model that receives this message, this class included through
                        // EditingFinAccountMessageSink, sets CanEditAccount to false. This
                        // disables the edit command while any account is being edited.
                        Mediator.Instance.NotifyColleagues("Financial.AccountEditingMessage", true);
                        break;
                    case ViewMode.View:
                        SetDisplayName("Enquire");
                        break;
                }

                // On entering View mode the tab comes from the user's preference, but Budget,
                // Transactions and Balances are used only when visible for the object type;
                // otherwise the Main tab (0) is used. Example: a preference of Transactions on an
                // Account-type object gives TransactionsVisible false, so index 0. A CustomFields
                // preference is not handled and also yields 0.
                if (CurrentViewMode == ViewMode.View)
                {
                    int tabIndex = 0;

                    AccountTabs userDefaultTab = (AccountTabs)CurrentUserSession.UserPreferenceContext.Financial_DefaultSelectedTabEnquiry;

                    switch (userDefaultTab)
                    {
                        case AccountTabs.Notes:
                            tabIndex = (int)AccountTabs.Notes;
                            break;
                        case AccountTabs.Budget:
                            if (BudgetsVisible)
                            {
                                tabIndex = (int)AccountTabs.Budget;
                            }
                            break;
                        case AccountTabs.Transactions:
                            if (TransactionsVisible)
                            {
                                tabIndex = (int)AccountTabs.Transactions;
                            }
                            break;
                        case AccountTabs.Balances:
                            if (BalancesVisible)
                            {
                                tabIndex = (int)AccountTabs.Balances;
                            }
                            break;
                    }
                    CurrentTabIndex = tabIndex;
                }

                // Budget and custom-field view models exist only after their tab was opened, hence
                // the null checks. NotesVM is read through its getter, which builds it from
                // AccountGL when absent.
                if (FinBudgetsVM != null)
                {
                    FinBudgetsVM.CurrentViewMode = _currentViewMode;
                }
                if (CustomFieldVM != null)
                {
                    CustomFieldVM.CurrentViewMode = _currentViewMode;
                }
                NotesVM.CurrentViewMode = _currentViewMode;
                NotesVM.StandardNoteVM.CurrentViewMode = _currentViewMode;
            }
        }
        #endregion

        #endregion

        #region Normal Properties

        #region ShowTotalingAccount

        private bool _showTotalingAccount;

        public static readonly PropertyChangedEventArgs _showTotalingAccountEventArgs;

        /// <summary>
        /// Turning the flag off is refused while CanControlTotalingAccount is false: the user gets
        /// a message and the value stays true.
        /// </summary>
        public bool ShowTotalingAccount
        {
            get
            {
                return _showTotalingAccount;
            }
            set
            {
                if (_showTotalingAccount == value)
                {
                    return;
                }

                if (!value && !CanControlTotalingAccount)
                {
                    _messageBoxService.ShowInformation("A totalling account cannot be hidden if account are present within the group.");
                }
                else
                {
                    _showTotalingAccount = value;
                }
                // Raised even when the change was refused, so a bound checkbox reads the unchanged
                // value back and reverts.
                NotifyPropertyChanged(_showTotalingAccountEventArgs);
            }
        }

        #endregion

        #region CanControlTotalingAccount

        private bool _canControlTotallingAccount = true;

        public static readonly PropertyChangedEventArgs _canControlTotallingAccountEventArgs;

        /// <summary>
        /// Acts as a one-way latch. Once an Account-type group has more than one child, the getter
        /// sets it to false, and nothing in this class sets it back to true for this instance.
        /// Example: a group with 2 children reads false from then on.
        /// </summary>
        public bool CanControlTotalingAccount
        {
            get
            {
                if (FinObjectType == FinancialObjectType.Account && AccountGL.Children != null && AccountGL.Children.Count > 1)
                {
                    CanControlTotalingAccount = false;
                }
                return _canControlTotallingAccount;
            }
            set
            {
                if (_canControlTotallingAccount == value)
                {
                    return;
                }
                _canControlTotallingAccount = value;
                NotifyPropertyChanged(_canControlTotallingAccountEventArgs);
            }
        }

        #endregion

        #region BankID

        private string _bankID;

        public static readonly PropertyChangedEventArgs _bankIDEventArgs;

        /// <summary>
        /// BankID, BankBranch, AccountBase and AccountSuffix hold the four number parts for New
        /// Zealand and Australia. ConvertViewModelToDataModel joins them with dashes into
        /// BankAccountNumber.
        /// </summary>
        public string BankID
        {
            get
            {
                return _bankID;
            }
            set
            {
                if (_bankID == value)
                {
                    return;
                }
                _bankID = value;
                NotifyPropertyChanged(_bankIDEventArgs);
            }
        }

        #endregion

        #region BankBranch

        private string _bankBranch;

        public static readonly PropertyChangedEventArgs _bankBranchEventArgs;

        public string BankBranch
        {
            get
            {
                return _bankBranch;
            }
            set
            {
                if (_bankBranch == value)
                {
                    return;
                }
                _bankBranch = value;
                NotifyPropertyChanged(_bankBranchEventArgs);
            }
        }

        #endregion

        #region AccountBase

        string _accountBase;

        public static readonly PropertyChangedEventArgs _accountBaseEventArgs;

        public string AccountBase
        {
            get
            {
                return _accountBase;
            }
            set
            {
                if (_accountBase == value)
                {
                    return;
                }
                _accountBase = value;
                NotifyPropertyChanged(_accountBaseEventArgs);
            }
        }

        #endregion

        #region AccountSuffix

        private string _accountSuffix;

        public static readonly PropertyChangedEventArgs _accountSuffixEventArgs;

        public string AccountSuffix
        {
            get
            {
                return _accountSuffix;
            }
            set
            {
                if (_accountSuffix == value)
                {
                    return;
                }
                _accountSuffix = value;
                NotifyPropertyChanged(_accountSuffixEventArgs);
            }
        }

        #endregion

        #region BankAccountBankIDPartLength

        private int _bankAccountBankIDPartLength;

        public static readonly PropertyChangedEventArgs _bankAccountBankIDPartLengthEventArgs;

        /// <summary>
        /// Recomputed from the selected country's name on every read while the account has a bank
        /// record; otherwise the last stored value is returned. The same pattern applies to the
        /// three part lengths below.
        /// </summary>
        public int BankAccountBankIDPartLength
        {
            get
            {
                if (AccountGL != null && AccountGL.BankAccount != null)
                {
                    _bankAccountBankIDPartLength = GlobalFunctions.GetBankAccountPartLength(SelectedBankCountry.Name, BankAccountPart.BankID);
                }
                return _bankAccountBankIDPartLength;
            }
            set
            {
                if (_bankAccountBankIDPartLength == value)
                {
                    return;
                }
                _bankAccountBankIDPartLength = value;
                NotifyPropertyChanged(_bankAccountBankIDPartLengthEventArgs);
            }
        }

        #endregion

        #region BankAccountBankBranchPartLength

        private int _bankAccountBankBranchPartLength;

        public static readonly PropertyChangedEventArgs _bankAccountBankBranchPartLengthEventArgs;

        public int BankAccountBankBranchPartLength
        {
            get
            {

                if (AccountGL != null && AccountGL.BankAccount != null)
                {

                    _bankAccountBankBranchPartLength = GlobalFunctions.GetBankAccountPartLength(SelectedBankCountry.Name, BankAccountPart.BranchID);
                }
                return _bankAccountBankBranchPartLength;
            }
            set
            {
                if (_bankAccountBankBranchPartLength == value)
                {
                    return;
                }
                _bankAccountBankBranchPartLength = value;
                NotifyPropertyChanged(_bankAccountBankBranchPartLengthEventArgs);
            }
        }

        #endregion

        #region BankAccountAccountBasePartLength

        private int _bankAccountAccountBasePartLength;

        public static readonly PropertyChangedEventArgs _bankAccountAccountBasePartLengthEventArgs;

        public int BankAccountAccountBasePartLength
        {
            get
            {
                if (AccountGL != null && AccountGL.BankAccount != null)
                {

                    _bankAccountAccountBasePartLength = GlobalFunctions.GetBankAccountPartLength(SelectedBankCountry.Name, BankAccountPart.AccountBase);
                }
                return _bankAccountAccountBasePartLength;
            }
            set
            {
                if (_bankAccountAccountBasePartLength == value)
                {
                    return;
                }
                _bankAccountAccountBasePartLength = value;
                NotifyPropertyChanged(_bankAccountAccountBasePartLengthEventArgs);
            }
        }

        #endregion

        #region BankAccountAccountSuffixPartLength

        private int _bankAccountAccountSuffixPartLength;

        public static readonly PropertyChangedEventArgs _bankAccountAccountSuffixPartLengthEventArgs;

        public int BankAccountAccountSuffixPartLength
        {
            get
            {
                if (AccountGL != null && AccountGL.BankAccount != null)
                {

                    _bankAccountAccountSuffixPartLength = GlobalFunctions.GetBankAccountPartLength(SelectedBankCountry.Name, BankAccountPart.AccountSuffix);
                }
                return _bankAccountAccountSuffixPartLength;

            }
            set
            {
                if (_bankAccountAccountSuffixPartLength == value)
                {
                    return;
                }
                _bankAccountAccountSuffixPartLength = value;
                NotifyPropertyChanged(_bankAccountAccountSuffixPartLengthEventArgs);
            }
        }

        #endregion

        #region TaxGroups

        private ObservableCollection<DOFinTaxGroup> _taxGroups;

        public static readonly PropertyChangedEventArgs _taxGroupsEventArgs;

        public ObservableCollection<DOFinTaxGroup> TaxGroups
        {
            get
            {
                // Loaded once through the setter, passing false to GetTaxGroups.
                if (_taxGroups == null)
                    TaxGroups = new ObservableCollection<DOFinTaxGroup>(CurrentClientHelper.ClientFinancial.GetTaxGroups(false));
                return _taxGroups;
            }
            set
            {
                if (_taxGroups == value)
                {
                    return;
                }
                _taxGroups = value;
                NotifyPropertyChanged(_taxGroupsEventArgs);
            }
        }

        #endregion

        #region FinBudgetsVM

        private FinSingleAccountBudgetViewModel _finBudgetsVM;

        public static readonly PropertyChangedEventArgs _finBudgetsVMEventArgs;

        /// <summary>
        /// Null until the Budget tab is first selected while budgets are visible. Save,
        /// CanEditAccount and the view-mode setter all check it for null.
        /// </summary>
        public FinSingleAccountBudgetViewModel FinBudgetsVM
        {
            get
            {
                return _finBudgetsVM;
            }
            set
            {
                if (_finBudgetsVM == value)
                {
                    return;
                }
                _finBudgetsVM = value;
                NotifyPropertyChanged(_finBudgetsVMEventArgs);
            }
        }

        #endregion

        #region NotesViewModel

        private NoteViewModel _notesViewModel;

        public static readonly PropertyChangedEventArgs _notesViewModelEventArgs;

        /// <summary>
        /// Created on first read from the current account, copying its ID, the view mode and a new
        /// collection built from AccountGL.Notes. The field is assigned directly, so creation
        /// raises no notification. It stays null while AccountGL is null.
        /// </summary>
        public NoteViewModel NotesVM
        {
            get
            {
                if (_notesViewModel == null)
                {
                    if (AccountGL != null)
                    {
                        _notesViewModel = new NoteViewModel(AccountGL.AccountID, InfusionEntity.FinancialAccount);
                        _notesViewModel.CurrentViewMode = _currentViewMode;
                        _notesViewModel.StandardNoteVM.CurrentViewMode = _currentViewMode;
                        // Notes are wrapped in a new collection, so edits made here reach
                        // AccountGL only when the save copies NotesVM.Notes back.
                        _notesViewModel.Notes = new ObservableCollection<DONoteValue>(AccountGL.Notes);
                    }
                }
                return _notesViewModel;
            }
            set
            {
                if (_notesViewModel == value)
                {
                    return;
                }
                _notesViewModel = value;
                NotifyPropertyChanged(_notesViewModelEventArgs);
            }
        }

        #endregion

        #region AccountCode

        private DataWrapper<string> _accountCode;

        private static readonly PropertyChangedEventArgs _accountCodeChangeArgs;

        /// <summary>
        /// The setter is private; the wrapper itself is replaced only in the constructor, and
        /// callers change DataValue instead.
        /// </summary>
        public DataWrapper<string> AccountCode
        {
            get
            {
                return _accountCode;
            }
            private set
            {
                if (_accountCode == value)
                {
                    return;
                }
                _accountCode = value;
                NotifyPropertyChanged(_accountCodeChangeArgs);
            }
        }

        #endregion

        #region CanEditAccount

        private bool _canEditAccount;

        public static readonly PropertyChangedEventArgs _canEditAccountEventArgs;

        /// <summary>
        /// The flag is pushed to the budget view model when it exists. A budget view model created
        /// later does not receive it from this setter.
        /// </summary>
        public bool CanEditAccount
        {
            get
            {
                return _canEditAccount;
            }
            set
            {
                if (_canEditAccount == value)
                {
                    return;
                }

                _canEditAccount = value;
                NotifyPropertyChanged(_canEditAccountEventArgs);

                if (FinBudgetsVM != null)
                {
                    FinBudgetsVM.CanEditBudget = value;
                }
            }
        }

        #endregion

        #region FinBalancesVM

        private FinAccountBalancesViewModel _finBalancesVM;

        public static readonly PropertyChangedEventArgs _finBalancesVMEventArgs;

        public FinAccountBalancesViewModel FinBalancesVM
        {
            get
            {
                return _finBalancesVM;
            }
            set
            {
                if (_finBalancesVM == value)
                {
                    return;
                }
                _finBalancesVM = value;
                NotifyPropertyChanged(_finBalancesVMEventArgs);
            }
        }
        #endregion

        #region FinTransactionsVM

        private FinAccountTransactionsViewModel _finTransactionsVM;

        public static readonly PropertyChangedEventArgs _finTransactionsVMEventArgs;

        public FinAccountTransactionsViewModel FinTransactionsVM
        {
            get
            {
                return _finTransactionsVM;
            }
            set
            {
                if (_finTransactionsVM == value)
                {
                    return;
                }

                _finTransactionsVM = value;
                NotifyPropertyChanged(_finTransactionsVMEventArgs);
            }
        }

        #endregion

        #region SelectedAccountType

        private DOLookupInternal _selectedAccountType;

        public static readonly PropertyChangedEventArgs _selectedAccountTypeEventArgs;

        /// <summary>
        /// Writes through to AccountGL.AccountType at once. At save, ConvertViewModelToDataModel
        /// reads SelectedAccountType.Member, so it has to be set by then.
        /// </summary>
        public DOLookupInternal SelectedAccountType
        {
            get
            {
                return _selectedAccountType;
            }
            set
            {
                if (_selectedAccountType == value)
                {
                    return;
                }
                _selectedAccountType = value;
                AccountGL.AccountType = _selectedAccountType;
                NotifyPropertyChanged(_selectedAccountTypeEventArgs);
            }
        }

        #endregion

        #region Enumerated Properties

        #region AccountType

        private FinancialAccountType _accountType;

        public static readonly PropertyChangedEventArgs _accountTypeEventArgs;

        /// <summary>
        /// Filled from AccountGL.AccountType in ConvertDataModelToViewModel; the save copies
        /// SelectedAccountType, not this value.
        /// </summary>
        public FinancialAccountType AccountType
        {
            get
            {
                return _accountType;
            }
            set
            {
                if (_accountType == value)
                {
                    return;
                }
                _accountType = value;
                NotifyPropertyChanged(_accountTypeEventArgs);
            }
        }

        #endregion

        #region FinObjectTypeActual

        private DOLookupInternal _finObjectTypeActual;

        public static readonly PropertyChangedEventArgs _finObjectTypeActualEventArgs;

        public DOLookupInternal FinObjectTypeActual
        {
            get
            {
                return _finObjectTypeActual;
            }
            set
            {
                if (_finObjectTypeActual == value)
                {
                    return;
                }
                _finObjectTypeActual = value;
                NotifyPropertyChanged(_finObjectTypeActualEventArgs);
            }
        }

        #endregion

        #region FinObjectType

        private FinancialObjectType _finObjectType;

        public static readonly PropertyChangedEventArgs _finObjectTypeEventArgs;

        /// <summary>
        /// Besides notifying, each change recomputes tab visibility, and the two inventory-account
        /// rules read this value when validating.
        /// </summary>
        public FinancialObjectType FinObjectType
        {
            get
            {
                return _finObjectType;
            }
            set
            {
                if (_finObjectType == value)
                {
                    return;
                }
                _finObjectType = value;
                NotifyPropertyChanged(_finObjectTypeEventArgs);
                ShowHideTabs();
            }
        }

        #endregion

        #region ConsolidationAccounts
        /// <summary>
        /// Starts as an empty collection so ConsolidationAccountsCV can wrap it before any account
        /// is loaded.
        /// </summary>
        private ObservableCollection<DOFinAccountConsolidation> _consolidationAccounts = new ObservableCollection<DOFinAccountConsolidation>();

        public static readonly PropertyChangedEventArgs _consolidationAccountsEventArgs;
        public ObservableCollection<DOFinAccountConsolidation> ConsolidationAccounts
        {
            get
            {
                return _consolidationAccounts;
            }
            set
            {
                if (_consolidationAccounts == value)
                {
                    return;
                }
                _consolidationAccounts = value;
                NotifyPropertyChanged(_consolidationAccountsEventArgs);
            }
        }
        #endregion

        #region DataSources

        #region ConsolidationAccountsCV

        private ICollectionView _consolidationAccountsCV;

        public static readonly PropertyChangedEventArgs _consolidationAccountsCVEventArgs;

        /// <summary>
        /// The default view is taken from the collection held when first read. Removal works on its
        /// CurrentItem, which tracks the bound grid's selection.
        /// </summary>
        public ICollectionView ConsolidationAccountsCV
        {
            get
            {
                if (_consolidationAccountsCV == null)
                {
                    ConsolidationAccountsCV = CollectionViewSource.GetDefaultView(_consolidationAccounts);
                }
                return _consolidationAccountsCV;
            }
            set
            {
                if (_consolidationAccountsCV == value)
                {
                    return;
                }
                _consolidationAccountsCV = value;
                NotifyPropertyChanged(_consolidationAccountsCVEventArgs);
            }
        }

        #endregion

        #endregion

        #region CanChangeAccountType

        private bool _canChangeAccountType = true;

        public static readonly PropertyChangedEventArgs _canChangeAccountTypeEventArgs;

        /// <summary>
        /// Another one-way latch: any read outside Add mode sets it to false, and nothing in this
        /// class resets it to true.
        /// </summary>
        public bool CanChangeAccountType
        {
            get
            {
                if (CurrentViewMode != ViewMode.Add)
                {
                    CanChangeAccountType = false;
                }

                return _canChangeAccountType;
            }
            set
            {
                if (_canChangeAccountType == value)
                {
                    return;
                }
                _canChangeAccountType = value;
                NotifyPropertyChanged(_canChangeAccountTypeEventArgs);
            }
        }

        #endregion

        #region CanSelectAccountTypeGroup

        public static readonly PropertyChangedEventArgs _canSelectAccountTypeGroupEventArgs;

        private bool _canSelectAccountTypeGroup = true;

        public bool CanSelectAccountTypeGroup
        {
            get
            {
                // Locked once the account is saved (AccountID not 0), the mode is not Add and the
                // view type is not General Ledger. Like the other latches, it is never reset to
                // true here.
                if (CurrentViewMode != ViewMode.Add && AccountGL != null && AccountGL.AccountID != 0
                    && AccountViewType != FinAccountViewTypes.GeneralLedger)
                {
                    CanSelectAccountTypeGroup = false;
                }

                return _canSelectAccountTypeGroup;
            }
            set
            {
                if (_canSelectAccountTypeGroup == value)
                {
                    return;
                }
                _canSelectAccountTypeGroup = value;
                NotifyPropertyChanged(_canSelectAccountTypeGroupEventArgs);
            }
        }

        #endregion

        #region TabsVisible

        #region NotesVisible
        /// <summary>
        /// This and the other tab flags are set only by ShowHideTabs. CurrentTab and the view-mode
        /// setter check them before building child view models or choosing the default tab.
        /// </summary>
        private bool _notesVisible;
        public static readonly PropertyChangedEventArgs _notesVisibleEventArgs;
        public bool NotesVisible
        {
            get
            {
                return _notesVisible;
            }
            set
            {
                if (_notesVisible == value)
                {
                    return;
                }
                _notesVisible = value;
                NotifyPropertyChanged(_notesVisibleEventArgs);
            }
        }
        #endregion

        #region BudgetsVisible
        private bool _budgetsVisible;
        public static readonly PropertyChangedEventArgs _budgetsVisibleEventArgs;
        public bool BudgetsVisible
        {
            get
            {
                return _budgetsVisible;
            }
            set
            {
                if (_budgetsVisible == value)
                {
                    return;
                }
                _budgetsVisible = value;
                NotifyPropertyChanged(_budgetsVisibleEventArgs);
            }
        }
        #endregion

        #region BankPartsVisible
        private bool _bankPartsVisible;
        public static readonly PropertyChangedEventArgs _bankPartsVisibleEventArgs;
        public bool BankPartsVisible
        {
            get
            {
                return _bankPartsVisible;
            }
            set
            {
                if (_bankPartsVisible == value)
                {
                    return;
                }
                _bankPartsVisible = value;
                NotifyPropertyChanged(_bankPartsVisibleEventArgs);
            }
        }

        #endregion

        #region BankTextBoxVisible
        private bool _bankTextBoxVisible;
        public static readonly PropertyChangedEventArgs _bankTextBoxVisibleEventArgs;
        public bool BankTextBoxVisible
        {
            get
            {
                return _bankTextBoxVisible;
            }
            set
            {
                if (_bankTextBoxVisible == value)
                {
                    return;
                }
                _bankTextBoxVisible = value;
                NotifyPropertyChanged(_bankTextBoxVisibleEventArgs);
            }
        }
        #endregion

        #region TransactionsVisible
        private bool _transactionsVisible;
        public static readonly PropertyChangedEventArgs _transactionsVisibleEventArgs;
        public bool TransactionsVisible
        {
            get
            {
                return _transactionsVisible;
            }
            set
            {
                if (_transactionsVisible == value)
                {
                    return;
                }
                _transactionsVisible = value;
                NotifyPropertyChanged(_transactionsVisibleEventArgs);
            }
        }
        #endregion

        #region BalancesVisible
        private bool _balancesVisible;
        public static readonly PropertyChangedEventArgs _balancesVisibleEventArgs;
        public bool BalancesVisible
        {
            get
            {
                return _balancesVisible;
            }
            set
            {
                if (_balancesVisible == value)
                {
                    return;
                }
                _balancesVisible = value;
                NotifyPropertyChanged(_balancesVisibleEventArgs);
            }
        }
        #endregion

        #endregion

        #region ShowAccountFunction

        /// <summary>
        /// Starts true and is set to false only when a loaded account is an AccountTotal. Loading
        /// another account into this instance does not set it back to true.
        /// </summary>
        private bool _showAccountFunction = true;

        public static readonly PropertyChangedEventArgs _showAccountFunctionEventArgs;
        public bool ShowAccountFunction
        {
            get
            {
                return _showAccountFunction;
            }
            set
            {
                if (_showAccountFunction == value)
                {
                    return;
                }
                _showAccountFunction = value;
                NotifyPropertyChanged(_showAccountFunctionEventArgs);
            }
        }

        #endregion

        #region Inventory Closing Account

        /// <summary>
        /// Holds the selected account for the Inventory Asset closing account, checked by
        /// _closingInvAccRule and copied to AccountGL.ClosingInventoryAccount on save.
        /// </summary>
        private DataWrapper<DOFinAccountGL> _closingInventoryAccount;

        private static readonly PropertyChangedEventArgs _closingInventoryAccountChangeArgs;

        public DataWrapper<DOFinAccountGL> ClosingInventoryAccount
        {
            get
            {
                return _closingInventoryAccount;
            }
            private set
            {
                if (_closingInventoryAccount == value)
                {
                    return;
                }
                _closingInventoryAccount = value;
                NotifyPropertyChanged(_closingInventoryAccountChangeArgs);
            }
        }

        #endregion

        #region Inventory Asset Account

        /// <summary>
        /// Holds the selected account for the Inventory Account type, checked by _invAccRule and
        /// copied to AccountGL.InventoryAccount on save.
        /// </summary>
        private DataWrapper<DOFinAccountGL> _inventoryAccount;

        private static readonly PropertyChangedEventArgs _inventoryAccountChangeArgs;

        public DataWrapper<DOFinAccountGL> InventoryAccount
        {
            get
            {
                return _inventoryAccount;
            }
            private set
            {
                if (_inventoryAccount == value)
                {
                    return;
                }
                _inventoryAccount = value;
                NotifyPropertyChanged(_inventoryAccountChangeArgs);
            }
        }

        #endregion

        #region ShowRecentNotes

        private bool _showRecentNotes;

        public static readonly PropertyChangedEventArgs _showRecentNotesEventArgs;
        public bool ShowRecentNotes
        {
            get
            {
                return _showRecentNotes;
            }
            set
            {
                if (_showRecentNotes == value)
                {
                    return;
                }
                _showRecentNotes = value;
                NotifyPropertyChanged(_showRecentNotesEventArgs);
            }
        }

        #region RecentNotes

        private ObservableCollectionWrapper<DONoteValue> _recentNotes;

        public static readonly PropertyChangedEventArgs _recentNotesEventArgs;

        /// <summary>
        /// Each read scans NotesVM.Notes for the newest UpdatedDate and also sets ShowRecentNotes.
        /// The comparison is &gt;=, so among equal dates the later note in the list wins. Example:
        /// notes dated 1 and 3 in the same month give the one dated the 3rd.
        /// </summary>
        public ObservableCollectionWrapper<DONoteValue> RecentNotes
        {
            get
            {
                var validRecentNoteResults = false;

                if (NotesVM != null && NotesVM.Notes != null)
                {
                    DONoteValue latestNote = null;
                    DateTime latestDate = GlobalConstants.MinimumDate;

                    foreach (DONoteValue noteGridResult in NotesVM.Notes)
                    {
                        if (noteGridResult.UpdatedDate >= latestDate)
                        {
                            latestDate = noteGridResult.UpdatedDate;
                            latestNote = noteGridResult;
                        }
                    }
                    
                    //validation
                    if(latestNote != null && AccountGL.FinObjectTypeID != FinancialObjectType.Consolidation)
                    {
                        _recentNotes = new ObservableCollectionWrapper<DONoteValue>(new List<DONoteValue> { latestNote });
                        validRecentNoteResults = true;
                    }
                       
                }

                ShowRecentNotes = validRecentNoteResults;

                return _recentNotes;
            }
            set
            {
                if (_recentNotes == value)
                {
                    return;
                }
                _recentNotes = value;
                NotifyPropertyChanged(_recentNotesEventArgs);
            }
        }

        #endregion

        #endregion

        #region BankAccountTypes

        private List<DOLookupInternal> _bankAccountTypes;

        public static readonly PropertyChangedEventArgs _bankAccountTypesEventArgs;

        public List<DOLookupInternal> BankAccountTypes
        {
            get
            {
                if (_bankAccountTypes == null)
                {
                    // Loaded once from the cached lookup and assigned to the field directly, so
                    // the first load raises no notification.
                    _bankAccountTypes = CurrentClientHelper.ClientLookup.GetLookupInternalsCached(LookupInternal.DOFinAccountBankBankAccountType);
                }
                return _bankAccountTypes;
            }
            set
            {
                if (_bankAccountTypes == value)
                {
                    return;
                }
                _bankAccountTypes = value;
                NotifyPropertyChanged(_bankAccountTypesEventArgs);
            }
        }

        #endregion

        #region CustomFieldVM

        private EntityCustomFieldViewModel _customFieldVM;

        public static readonly PropertyChangedEventArgs _customFieldVMEventArgs;

        public EntityCustomFieldViewModel CustomFieldVM
        {
            get
            {
                return _customFieldVM;
            }
            set
            {
                if (_customFieldVM == value)
                {
                    return;
                }
                _customFieldVM = value;
                NotifyPropertyChanged(_customFieldVMEventArgs);
            }
        }

        #endregion

        #region IsValid

        /// <summary>
        /// Valid only when the base checks pass and every cached DataWrapper passes its rules,
        /// which includes the server-side uniqueness check on the account code.
        /// </summary>
        public override bool IsValid
        {
            get { return base.IsValid && DataWrapperHelper.AllValid(_cachedListOfDataWrappers); }
        }

        #endregion

        #region TabSelection Properties
        #region CurrentTabIndex

        private int _currentTabIndex;

        public static readonly PropertyChangedEventArgs _currentTabIndexEventArgs;

        /// <summary>
        /// CurrentTabIndex and CurrentTab set each other. The equality checks stop the recursion.
        /// Example: setting index 3 notifies, sets CurrentTab to Budget, whose setter sets index 3
        /// again, returns early, then notifies and builds the budget view model.
        /// </summary>
        public int CurrentTabIndex
        {
            get
            {
                if (CurrentViewMode == ViewMode.View)
                {
                    return _currentTabIndex;
                }

                return _currentTabIndex;
            }
            set
            {
                if (_currentTabIndex == value)
                {
                    return;
                }
                _currentTabIndex = value;
                NotifyPropertyChanged(_currentTabIndexEventArgs);

                // The cast works only because the AccountTabs values equal the tab positions.
                // Index 6 or above gives an undefined enum value that falls to the default branch.
                CurrentTab = (AccountTabs)_currentTabIndex;
            }
        }

        #endregion

        #region CurrentTab

        private AccountTabs _currentTab = AccountTabs.Main;

        public static readonly PropertyChangedEventArgs _currentTabEventArgs;

        public AccountTabs CurrentTab
        {
            get
            {
                return _currentTab;
            }
            set
            {
                if (_currentTab == value)
                {
                    return;
                }

                _currentTab = value;

                CurrentTabIndex = (int)_currentTab;

                NotifyPropertyChanged(_currentTabEventArgs);

                // Child view models are built on first selection only, and only when their tab is
                // visible. Later selections reuse them until the view model is disposed.
                switch (_currentTab)
                {
                    case AccountTabs.Notes:
                        break;
                    case AccountTabs.Budget:
                        if (FinBudgetsVM == null && BudgetsVisible)
                        {
                            FinBudgetsVM = new FinSingleAccountBudgetViewModel();
                            FinBudgetsVM.AccountGL = AccountGL;
                            FinBudgetsVM.CurrentViewMode = this.CurrentViewMode;
                        }
                        break;
                    case AccountTabs.Transactions:
                        if (FinTransactionsVM == null && TransactionsVisible)
                        {
                            FinTransactionsVM = new FinAccountTransactionsViewModel(this.AccountGL);
                            FinTransactionsVM.CurrentViewMode = CurrentViewMode;
                        }
                        break;
                    case AccountTabs.Balances:
                        if (FinBalancesVM == null && BalancesVisible)
                        {
                            FinBalancesVM = new FinAccountBalancesViewModel(AccountGL);
                            FinBalancesVM.CurrentViewMode = CurrentViewMode;
                        }
                        break;
                    case AccountTabs.CustomFields:
                        // InitializeCustomFieldVM creates the custom-field view model once.
                        // ValidateForm also calls it, so custom fields are loaded at save even if
                        // the tab was never opened.
                        InitializeCustomFieldVM();
                        break;
                    default:
                        break;
                }
            }
        }
        #endregion
        #endregion
        #endregion
        #endregion
        #endregion

        #region Methods

        /// <summary>
        /// Moves the selected line according to the direction provided. (Next, Previous, First, Last)
        /// </summary>
        private void MoveSelectedLine(EntityNavigation direction)
        {
            // Cast without a check, relying on CanExecute having confirmed that the current
            // workspace is a FinAccountSearchSimple2ViewModel.
            FinAccountSearchSimple2ViewModel finAccountsMasterVM = MainVM.WorkspacesCV.CurrentItem as FinAccountSearchSimple2ViewModel;

            DOFinAccountGLResult finAccountGLResult = null;

            // Positions come from the selected row. Example with 5 accounts and the selection at
            // index 2: NEXT goes to 3 and PREVIOUS to 1. At index 4, NEXT does nothing; at index
            // 0, PREVIOUS does nothing. When the selection is not in the list, IndexOf gives -1,
            // so NEXT goes to index 0.
            int position = finAccountsMasterVM.GLAccounts.IndexOf(finAccountsMasterVM.SelectedAccount);
            int nextPosition = position + 1;
            int previousPosition = position - 1;

            switch (direction)
            {
                case EntityNavigation.FIRST:

                    // FIRST and LAST always jump, even when already there. On an empty list
                    // ElementAt throws, and the command's catch block shows the error.
                    finAccountGLResult = finAccountsMasterVM.GLAccounts.ElementAt(0);

                    ChangeEntity(finAccountsMasterVM, finAccountGLResult);

                    break;


                case EntityNavigation.PREVIOUS:

                    if (position != 0)
                    {
                        finAccountGLResult = finAccountsMasterVM.GLAccounts.ElementAt(previousPosition);

                        ChangeEntity(finAccountsMasterVM, finAccountGLResult);
                    }

                    break;


                case EntityNavigation.NEXT:

                    if (position != finAccountsMasterVM.GLAccounts.Count - 1)
                    {
                        finAccountGLResult = finAccountsMasterVM.GLAccounts.ElementAt(nextPosition);

                        ChangeEntity(finAccountsMasterVM, finAccountGLResult);
                    }

                    break;


                case EntityNavigation.LAST:

                    finAccountGLResult = finAccountsMasterVM.GLAccounts.ElementAt(finAccountsMasterVM.GLAccounts.Count - 1);

                    ChangeEntity(finAccountsMasterVM, finAccountGLResult);

                    break;
            }
        }

        /// <summary>
        /// Moves the search grid's selection first, then loads the full account from the server.
        /// Assigning AccountGL refreshes every field, the title and the notes.
        /// </summary>
        private void ChangeEntity(FinAccountSearchSimple2ViewModel vm, DOFinAccountGLResult finAccountGLResult)
        {
            if (finAccountGLResult != null)
            {
                vm.SelectedAccount = finAccountGLResult;

                AccountGL = CurrentClientHelper.ClientFinancial.GetGLAccount(finAccountGLResult.AccountID);
            }
        }

        private void SetBankFields()
        {
            // New Zealand and Australia numbers are entered as four zero-filled parts: 2, 6, 8 and
            // 4 digits for New Zealand, and 3, 4, 10 and 4 digits for Australia. Any other country
            // uses a single text box and keeps the current part values.
            if (SelectedBankCountry.Name == "New Zealand")
            {
                BankID = "00";
                BankBranch = "000000";
                AccountBase = "00000000";
                AccountSuffix = "0000";

                BankTextBoxVisible = false;
                BankPartsVisible = true;

            }
            else if (SelectedBankCountry.Name == "Australia")
            {
                BankID = "000";
                BankBranch = "0000";
                AccountBase = "0000000000";
                AccountSuffix = "0000";

                BankTextBoxVisible = false;
                BankPartsVisible = true;
            }
            else
            {
                BankPartsVisible = false;
                BankTextBoxVisible = true;
            }

        }

        /// <summary>
        /// Only for a saved Account-type group: it makes sure one AccountTotal child exists and
        /// that its Visible flag matches ShowTotalingAccount. The lookup is read again from the
        /// cache here instead of from FinObjectTypes.
        /// </summary>
        private void HandleAccountGroupSaving()
        {
            List<DOLookupInternal> finObjTypes = CurrentClientHelper.ClientLookup.GetLookupInternalsCached(LookupInternal.DOFinAccountGLfinObjectType);

            DOLookupInternal accountTotal = finObjTypes.FirstOrDefault(x => x.Member == Convert.ToInt32(FinancialObjectType.AccountTotal));

            DOLookupInternal accountGroup = finObjTypes.FirstOrDefault(x => x.Member == Convert.ToInt32(FinancialObjectType.Account));

            if (AccountGL.FinObjectType.Member == accountGroup.Member && AccountGL.AccountID > 0)
            {
                bool child = false;

                int childID = 0;

                // Scans the children for an AccountTotal object. With more than one, the last one
                // found is the one updated below.
                foreach (DOFinAccountGL finAccountGL in AccountGL.Children)
                {
                    if ((int)finAccountGL.FinObjectTypeID == accountTotal.Member)
                    {
                        child = true;

                        childID = finAccountGL.AccountID;
                    }
                }

                if (!child)
                {
                    // Example: group "4000" named "Sales" with SortNumber 12 gets a child
                    // "4000TOT" named "Total Sales" with SortNumber 12.00001, so it sorts straight
                    // after its group.
                    DOFinAccountGL childAccount = CurrentClientHelper.ClientFinancial.CreateGLAccount();

                    childAccount.AccountCode = AccountGL.AccountCode + "TOT";
                    childAccount.Name = "Total " + AccountGL.Name;
                    childAccount.AccountType = AccountGL.AccountType;
                    childAccount.FinObjectType = accountTotal;
                    childAccount.ParentID = AccountGL.AccountID;
                    childAccount.Visible = ShowTotalingAccount;
                    childAccount.SortNumber = AccountGL.SortNumber + 0.00001;
                    CurrentClientHelper.ClientFinancial.SaveGLAccount(childAccount);
                }
                else
                {
                    DOFinAccountGL childAccount = CurrentClientHelper.ClientFinancial.GetGLAccount(childID);

                    // The child is saved again only when its visibility differs, which avoids a
                    // needless server write.
                    if (childAccount.Visible != ShowTotalingAccount)
                    {
                        childAccount.Visible = ShowTotalingAccount;
                        CurrentClientHelper.ClientFinancial.SaveGLAccount(childAccount);
                    }
                }
            }
        }

        /// <summary>
        /// Fills the wrappers, enum properties, consolidation list and bank parts from AccountGL.
        /// It is called by the AccountGL setter, so every load, reload and post-save assignment
        /// passes through here.
        /// </summary>
        private void ConvertDataModelToViewModel()
        {
            AccountCode.DataValue = AccountGL.AccountCode;


            if (AccountGL.AccountType != null)
            {
                AccountType = (FinancialAccountType)AccountGL.AccountType.Member;
            }

            if (AccountGL.FinObjectType != null)
            {
                FinObjectType = (FinancialObjectType)AccountGL.FinObjectType.Member;
            }

            // The consolidation list is replaced only for Consolidation objects; other types keep
            // whatever list the instance already held.
            if (FinObjectType == FinancialObjectType.Consolidation)
            {
                ConsolidationAccounts = new ObservableCollection<DOFinAccountConsolidation>(AccountGL.ConsolidatedAccounts);
            }

            if (FinObjectType == FinancialObjectType.AccountTotal)
            {
                ShowAccountFunction = false;
            }

            // An empty notes collection is put in place so the NotesVM getter can copy
            // AccountGL.Notes without a null source.
            if (AccountGL.Notes == null)
            {
                AccountGL.Notes = new ObservableCollection<DONoteValue>();
            }

            if (AccountGL != null)
            {
                if (AccountGL.BankAccount != null)
                {
                    // Reading SelectedBankCountry the first time runs SetBankFields, which writes
                    // the zero template. The parsed parts assigned here come afterwards and
                    // overwrite it.
                    BankID = GlobalFunctions.GetBankAccountPart(SelectedBankCountry.Name, AccountGL.BankAccount.BankAccountNumber, BankAccountPart.BankID);
                    BankBranch = GlobalFunctions.GetBankAccountPart(SelectedBankCountry.Name, AccountGL.BankAccount.BankAccountNumber, BankAccountPart.BranchID);
                    AccountBase = GlobalFunctions.GetBankAccountPart(SelectedBankCountry.Name, AccountGL.BankAccount.BankAccountNumber, BankAccountPart.AccountBase);
                    AccountSuffix = GlobalFunctions.GetBankAccountPart(SelectedBankCountry.Name, AccountGL.BankAccount.BankAccountNumber, BankAccountPart.AccountSuffix);
                }
            }
            ClosingInventoryAccount.DataValue = AccountGL.ClosingInventoryAccount;
            InventoryAccount.DataValue = AccountGL.InventoryAccount;

            // Dropped so the custom-field view model is rebuilt for the new AccountID on next use.
            CustomFieldVM = null;
        }

        /// <summary>
        /// The reverse copy before saving. The object type is looked up again by enum value, so the
        /// saved FinObjectType and FinObjectTypeID always agree with FinObjectType.
        /// </summary>
        private void ConvertViewModelToDataModel()
        {
            AccountGL.AccountCode = AccountCode.DataValue;
            AccountGL.Currency = SelectedCurrency;
            AccountGL.FinObjectType = FinObjectTypes.FirstOrDefault(x => x.Member == (int)_finObjectType);
            AccountGL.FinObjectTypeID = (FinancialObjectType)AccountGL.FinObjectType.Member;
            AccountGL.AccountType = SelectedAccountType;
            AccountGL.AccountTypeID = (FinancialAccountType)AccountGL.AccountType.Member;

            if (FinObjectType == FinancialObjectType.Consolidation)
            {
                AccountGL.ConsolidatedAccounts = ConsolidationAccounts.ToList();
            }
            // Only Bank view types keep a bank record; any other view type saves the account with
            // BankAccount set to null.
            if (AccountViewType != FinAccountViewTypes.Bank)
            {
                AccountGL.BankAccount = null;
            }
            else
            {
                if (SelectedBankCountry.Name == "New Zealand" || SelectedBankCountry.Name == "Australia")
                {
                    // Example: parts "12", "3456", "7654321" and "001" are joined as
                    // "12-3456-7654321-001". Other countries keep the number as typed in the
                    // single text box.
                    AccountGL.BankAccount.BankAccountNumber = string.Format("{0}-{1}-{2}-{3}", BankID, BankBranch, AccountBase, AccountSuffix);
                }
            }
            AccountGL.ClosingInventoryAccount = ClosingInventoryAccount.DataValue;
            AccountGL.InventoryAccount = InventoryAccount.DataValue;

            // Custom fields are copied only when their view model was created, either by the tab
            // or by ValidateForm.
            if (_customFieldVM != null && CustomFieldVM.CustomFields != null)
            {
                AccountGL.CustomFields = CustomFieldVM.CustomFields.ToList();
            }

        }

        /// <summary>
        /// The server builds and validates the item against the current account. A
        /// ValidationException becomes a warning, and a null result adds nothing.
        /// </summary>
        private void AddConsolidationAccountItem(string accountCode)
        {
            try
            {
                DOFinAccountConsolidation consolidationAccount = CurrentClientHelper.ClientFinancial.CreateAndValidateConsolidationItem(accountCode, AccountGL);

                if (consolidationAccount != null)
                    ConsolidationAccounts.Add(consolidationAccount);
            }
            catch (ValidationException vex)
            {
                _messageBoxService.ShowWarning(vex.Message);
            }
        }

        /// <summary>
        /// Determines which tabs are visible for the current financial object type.
        /// </summary>
        private void ShowHideTabs()
        {
            // Account, Consolidation, Bank and AccountTotal show only Notes. ManagedBank and the
            // two inventory types also show Balances and Budgets. Transactions is switched on only
            // outside Add mode and only when the object type changes. Any other object type leaves
            // all flags as they were.
            switch (FinObjectType)
            {
                case FinancialObjectType.Account:
                case FinancialObjectType.Consolidation:
                case FinancialObjectType.Bank:
                case FinancialObjectType.AccountTotal:
                    NotesVisible = true;
                    TransactionsVisible = false;
                    BalancesVisible = false;
                    BudgetsVisible = false;
                    break;
                case FinancialObjectType.ManagedBank:
                case FinancialObjectType.InventoryAsset:
                case FinancialObjectType.InventoryAccount:
                    NotesVisible = true;
                    if (CurrentViewMode != ViewMode.Add)
                    {
                        TransactionsVisible = true;
                    }
                    BalancesVisible = true;
                    BudgetsVisible = true;
                    break;
            }
        }

        /// <summary>
        /// Collects the description of every broken rule from all cached wrappers and every
        /// custom-field error into one message. The form is invalid if IsValid is false or any
        /// error was added.
        /// </summary>
        private bool ValidateForm()
        {
            bool valid = IsValid;
            var errors = new StringBuilder("Please address the following errors:")
                .AppendLine(Environment.NewLine);
            foreach (DataWrapperBase dataWrapper in _cachedListOfDataWrappers)
            {
                if (!dataWrapper.IsValid)
                {
                    foreach (Rule rule in dataWrapper.GetBrokenRules())
                    {
                        errors.AppendLine(rule.Description);
                    }

                    valid = false;
                }
            }
            // Ensures the custom-field view model exists so its errors are checked even when the
            // tab was never opened.
            InitializeCustomFieldVM();
            //if there is a problem custom field validation return it
            foreach (var error in CustomFieldVM.Errors)
            {
                errors.AppendLine(error);
                valid = false;
            }

            if (!valid)
                _messageBoxService.ShowInformation(errors.ToString());

            return valid;
        }

        /// <summary>
        /// Builds the custom-field view model once for the current AccountID and mode, and
        /// registers it in ChildVMs. ConvertDataModelToViewModel sets it back to null, so the next
        /// call builds and registers a fresh one.
        /// </summary>
        private void InitializeCustomFieldVM()
        {
            if (CustomFieldVM == null)
            {
                CustomFieldVM = new EntityCustomFieldViewModel(InfusionEntity.FinancialAccount);
                CustomFieldVM.EntityID = AccountGL.AccountID;
                CustomFieldVM.GetCustomFields();
                CustomFieldVM.CurrentViewMode = CurrentViewMode;
                ChildVMs.Add(CustomFieldVM);
            }
        }

        /// <summary>
        /// Examples with viewMode "Edit", code "4000" and name "Sales": CodeOnly gives "4000 - Edit
        /// Account", NameOnly gives "Sales - Edit Account", and CodeAndName gives "4000 - Sales -
        /// Edit Account". Any other display type leaves DisplayName unchanged.
        /// </summary>
        private void SetDisplayName(string viewMode)
        {
            switch (CurrentUserSession.UserPreferenceContext.Financials_TabHeaderDisplayType)
            {
                case FinancialDisplayType.CodeOnly:
                    DisplayName = string.Format("{1} - {0} Account", viewMode, AccountGL.AccountCode);
                    break;
                case FinancialDisplayType.NameOnly:
                    DisplayName = string.Format("{1} - {0} Account", viewMode, AccountGL.Name);
                    break;
                case FinancialDisplayType.CodeAndName:
                    DisplayName = string.Format("{1} - {2} - {0} Account", viewMode, AccountGL.AccountCode, AccountGL.Name);
                    break;
            }
        }



        #endregion

        #region Message Sinks

        /// <summary>
        /// When any editor enters Edit mode (true), editing is disabled here. When an editor is
        /// disposed it sends false, which enables editing again.
        /// </summary>
        [MediatorMessageSink("Financial.AccountEditingMessage")]
        private void EditingFinAccountMessageSink(bool isEditing)
        {
            CanEditAccount = !isEditing;
        }

        /// <summary>
        /// Clears the currency cache so the next read reloads rates, and points the current account
        /// at the changed currency.
        /// </summary>
        [MediatorMessageSink("Financial.CurrencyRateChanged")]
        private void Financial_CurrencyRateChangedMessageSink(int currencyID)
        {
            ActiveCurrencies = null;
            AccountGL.CurrencyID = currencyID;
        }


        #endregion

        /// <summary>
        /// Runs whatever the mode was. It announces that editing ended, releases the per-account
        /// lock held by this user and sets the chart of accounts back to View. Failures are logged
        /// but not shown.
        /// </summary>
        protected override void OnDispose()
        {
            base.OnDispose();
            try
            {
                Mediator.Instance.NotifyColleagues("Financial.AccountEditingMessage", false);
                CurrentClientHelper.ClientAudit.ReleaseLockByType2(typeof(DOFinAccountGL).FullName, AccountGL.AccountID, CurrentUserSession.User.UserID);
                Mediator.Instance.NotifyColleagues("Financial.ChartOfAccountsViewMode", ViewMode.View);
            }
            catch (Exception ex)
            {
                ExceptionHelper.CheckExceptionType(ex, typeof(GlobalException));

                CurrentClientHelper.ClientAudit.LogException(ex);
            }
        }

        /// <summary>
        /// Each value is the position of its tab, because CurrentTabIndex and CurrentTab are cast
        /// back and forth. Reordering the values changes which tab opens for a stored default and
        /// which child view model is built.
        /// </summary>
        public enum AccountTabs
        {
            Main = 0,
            CustomFields = 1,
            Notes = 2,
            Budget = 3,
            Transactions = 4,
            Balances = 5,
        }
    }

}
