/*
 * Backs a chart-of-accounts grid: it loads GL account rows from ClientFinancial into GLAccounts,
 * keeps a SelectedAccount, and turns user commands into Mediator messages that other view models
 * handle for adding, editing, viewing and duplicating accounts. Loading is driven by IsBusy:
 * setting it from false to true starts a fetch whose completion assigns GLAccounts, restores the
 * selection and sets IsBusy back to false. UseTree, IncludeInactive, drag-and-drop moves and
 * several message sinks all funnel into that same fetch. Editing the chart is guarded by a record
 * lock taken and released through ChartEditCommand, and released again on dispose unless the view
 * is in View mode. Most account commands send an object[3] of new-or-edit flag, the anchor row and
 * the row after it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.ComponentModel;
using Infusion.CommonUtilities;
using Infusion.CommonUtilities.Exceptions;
using Infusion.DataObjects.General;
using Cinch;
using System.Windows;
using Infusion.CommonUtilities.Helpers;
using Infusion.ViewModels.Helpers;
using Infusion.ViewModels.Interfaces;
using System.Windows.Threading;
using MEFedMVVM.ViewModelLocator;
using System.ComponentModel.Composition;
using Infusion.DataObjects.Financials;
using Infusion.DataObjects.Transient;

namespace Infusion.ViewModels
{
    /// <summary>
    /// PartCreationPolicy NonShared makes MEF build a separate instance for each import, so every
    /// grid keeps its own selection, filter and busy state.
    /// </summary>
    [ExportViewModel("FinAccountSearchSimple2ViewModel", true)]
    [PartCreationPolicy(CreationPolicy.NonShared)]
    public class FinAccountSearchSimple2ViewModel : InfEditableValidatingViewModelBase, IGridDraggable
    {
        #region Private Fields

        /// <summary>
        /// Captured on the first call to LazyFetchAccounts and reused afterwards, so the deferred
        /// load is queued on the dispatcher of the thread that built the view model.
        /// </summary>
        private Dispatcher _currentDispatcher;
        /// <summary>
        /// Starts as an empty collection so Count and IndexOf work before the first load completes;
        /// the GLAccounts setter replaces the whole instance after each fetch.
        /// </summary>
        private AddRangeObservableCollection<DOFinAccountGLResult> _glAccounts = new AddRangeObservableCollection<DOFinAccountGLResult>();
        /// <summary>
        /// Holds the full result of the latest fetch, before any sortOrderMax filtering is applied
        /// to what GLAccounts shows.
        /// </summary>
        private AddRangeObservableCollection<DOFinAccountGLResult> _allAccounts;
        private FinancialGridViewDef _gridDef;
        private bool _canExecuteNewAccountCommand = true;
        /// <summary>
        /// Each property has a cached PropertyChangedEventArgs so every notification reuses one
        /// instance instead of allocating a new one.
        /// </summary>
        public static readonly PropertyChangedEventArgs _gridDefEventArgs = ObservableHelper.CreateArgs<FinAccountSearchSimple2ViewModel>(x => x.GridDef);
        public static readonly PropertyChangedEventArgs _glAccountsEventArgs = ObservableHelper.CreateArgs<FinAccountSearchSimple2ViewModel>(x => x.GLAccounts);
        private string _currentFilterText;
        public static readonly PropertyChangedEventArgs _currentFilterTextEventArgs = ObservableHelper.CreateArgs<FinAccountSearchSimple2ViewModel>(x => x.CurrentFilterText);
        private DOFinAccountGLResult _selectedAccount;
        public static readonly PropertyChangedEventArgs _selectedAccountEventArgs = ObservableHelper.CreateArgs<FinAccountSearchSimple2ViewModel>(x => x.SelectedAccount);
        private bool _isLookupGrid;
        public static readonly PropertyChangedEventArgs _isLookupGridEventArgs = ObservableHelper.CreateArgs<FinAccountSearchSimple2ViewModel>(x => x.IsLookupGrid);
        private bool _useTree;
        public static readonly PropertyChangedEventArgs _useTreeEventArgs = ObservableHelper.CreateArgs<FinAccountSearchSimple2ViewModel>(x => x.UseTree);
        private bool _isEditMode;
        public static readonly PropertyChangedEventArgs _isEditModeEventArgs = ObservableHelper.CreateArgs<FinAccountSearchSimple2ViewModel>(x => x.IsEditMode);
        private ViewMode _currentViewMode;
        /// <summary>
        /// When greater than zero, the load completion shows only rows whose SortNumber is at most
        /// this value; zero or negative shows every fetched row.
        /// </summary>
        public double sortOrderMax;
        private bool _canEditFinAccount = true;
        public static readonly PropertyChangedEventArgs _canEditFinAccountEventArgs = ObservableHelper.CreateArgs<FinAccountSearchSimple2ViewModel>(x => x.CanEditFinAccount);
        private bool _includeInactive;
        public static readonly PropertyChangedEventArgs _includeInactiveEventArgs = ObservableHelper.CreateArgs<FinAccountSearchSimple2ViewModel>(x => x.IncludeInactive);
        private bool _isBusy;
        public static readonly PropertyChangedEventArgs _isBusyEventArgs = ObservableHelper.CreateArgs<FinAccountSearchSimple2ViewModel>(x => x.IsBusy);
        #endregion

        #region Constructor

        /// <summary>
        /// Leaves GridDef at its default value; the first fetch is deferred, so GridDef set right
        /// after construction on the same thread is still seen by that fetch.
        /// </summary>
        public FinAccountSearchSimple2ViewModel()
        {
            Initialize();
        }

        /// <summary>
        /// GridDef is assigned before Initialize so it is in place when the deferred fetch reads
        /// it.
        /// </summary>
        public FinAccountSearchSimple2ViewModel(FinancialGridViewDef gridDef)
        {
            GridDef = gridDef;
            Initialize();
        }

        /// <summary>
        /// Builds every command and then queues the first load. Commands must exist before any
        /// property setter runs, because IsEditMode executes ChartEditCommand.
        /// </summary>
        private void Initialize()
        {
            DisplayName = "Chart of Accounts";
            IsFloat = false;
            IsDraggable = true;

            IsBusyCommand = new SimpleCommand<object, object>(x => CanExecuteIsBusyCommand, x => ExecuteIsBusyCommand());
            NewAccountCommand = new SimpleCommand<object, object>(x => CanExecuteNewAccountCommand, x => ExecuteNewAccountCommand());
            ModifyAccountCommand = new SimpleCommand<object, object>(x => CanExecuteModifyAccountCommand, x => ExecuteModifyAccountCommand());
            EnquiryCommand = new SimpleCommand<object, object>(x => CanExecuteEnquiryCommand, x => ExecuteEnquiryCommand());
            // Unlike the others this passes the command argument through, because
            // ExecuteChartEditCommand casts it to a ViewMode.
            ChartEditCommand = new SimpleCommand<object, object>(x => CanExecuteChartEditCommand, ExecuteChartEditCommand);
            DoubleClickCommand = new SimpleCommand<object, object>(x => CanExecuteDoubleClickCommand, x => ExecuteDoubleClickCommand());
            DuplicateCommand = new SimpleCommand<object, object>(x => CanExecuteDuplicateCommand, x => ExecuteDuplicateCommand());
            DeleteCommand = new SimpleCommand<object, object>(x => CanExecuteDeleteCommand, x => ExecuteDeleteCommand());

            // The load is not run here; it is queued at ContextIdle priority, so the constructor
            // returns at once and the view can finish binding first.
            LazyFetchAccounts();
        }

        #endregion Constructor

        /// <summary>
        /// Reports FinancialCOA as the module this view model belongs to.
        /// </summary>
        public override InfusionModules CurrentModule
        {
            get { return InfusionModules.FinancialCOA; }
        }

        #region Disposal

        protected override void OnDispose()
        {
            base.OnDispose();

            // A chart lock is held only after ChartEditCommand switches to Edit, so the release is
            // skipped when the view never left View mode.
            if (CurrentViewMode != ViewMode.View)
            {
                try
                {
                    // Failures here are logged but not shown, since the view is already being torn
                    // down.
                    CurrentClientHelper.ClientAudit.ReleaseLockByType2("Financial.ChartOfAccount", "Financial.ChartOfAccount", CurrentUserSession.User.UserID);
                }
                catch (Exception ex)
                {
                    ExceptionHelper.CheckExceptionType(ex, typeof(GlobalException));
                    CurrentClientHelper.ClientAudit.LogException(ex, EventCategory.Financials);
                }
            }
        }

        #endregion Disposal

        #region Commands

        #region IsBusyCommand
        /// <summary>
        /// Always true, so the busy command is never disabled.
        /// </summary>
        private bool CanExecuteIsBusyCommand
        {
            get { return true; }
        }

        public SimpleCommand<object, object> IsBusyCommand { get; private set; }

        /// <summary>
        /// Executes nothing; the command exists only so a view can bind to it.
        /// </summary>
        private void ExecuteIsBusyCommand()
        {
        }
        #endregion IsBusyCommand

        #region NewAccountCommand

        private bool CanExecuteNewAccountCommand
        {
            get { return _canExecuteNewAccountCommand; }
        }

        public SimpleCommand<object, object> NewAccountCommand { get; private set; }

        /// <summary>
        /// Sends an add request as object[3]: flag true, the row to insert after and the row that
        /// follows it. Example with five rows and the last one (index 4) selected: Count-1 equals
        /// IndexOf, so the follower is a freshly created account with AccountID -1. With nothing
        /// selected both rows are null.
        /// </summary>
        private void ExecuteNewAccountCommand()
        {
            try
            {
                object[] message = new object[3];

                message[0] = true; // For New

                if (SelectedAccount != null)
                {
                    message[1] = SelectedAccount;

                    // IndexOf compares against the last index; a selection on the final row has no
                    // follower, so a placeholder account is sent instead.
                    if (GLAccounts.Count - 1 == GLAccounts.IndexOf(SelectedAccount))
                    {
                        DOFinAccountGL newAcc = CurrentClientHelper.ClientFinancial.CreateGLAccount();
                        newAcc.AccountID = -1;
                        message[2] = newAcc;
                    }
                    else
                    {
                        // If either the selected row or the row after it is a foreign-currency
                        // child (non-zero ForeignCurrencyParentID), the insert point moves forward
                        // so the new account is not placed inside a foreign-currency group. The
                        // casts assume every row is a DOFinAccountGL.
                        if (((DOFinAccountGL)GLAccounts[GLAccounts.IndexOf(SelectedAccount) + 1]).ForeignCurrencyParentID != 0
                                                || ((DOFinAccountGL)SelectedAccount).ForeignCurrencyParentID != 0)
                        {
                            // Takes the first row in list order whose SortNumber is greater than
                            // the selection's and that has no foreign-currency parent; list order,
                            // not the smallest SortNumber, decides the match.
                            DOFinAccountGLResult nextAccount = GLAccounts.FirstOrDefault(x => ((DOFinAccountGL)x).SortNumber
                                                > ((DOFinAccountGL)SelectedAccount).SortNumber
                                                && ((DOFinAccountGL)x).ForeignCurrencyParentID == 0);

                            if (nextAccount != null)
                            {
                                // The grid selection itself moves to the new anchor, not only the
                                // message.
                                SelectedAccount = nextAccount;
                                message[1] = SelectedAccount;
                            }
                            else
                            {
                                // No later row qualifies, so the new account goes at the end and a
                                // placeholder with AccountID -1 marks that there is no follower.
                                DOFinAccountGL newAcc = CurrentClientHelper.ClientFinancial.CreateGLAccount();
                                newAcc.AccountID = -1;
                                message[2] = newAcc;
                            }
                        }

                        // Still empty only when no placeholder was created, in which case the
                        // follower is the row right after the (possibly moved) selection.
                        if (message[2] == null)
                        {
                            message[2] = GLAccounts[GLAccounts.IndexOf(SelectedAccount) + 1];
                        }
                    }
                }
                else
                {
                    message[1] = null;
                    message[2] = null;
                }

                // NotifyColleagues sends the message synchronously to every registered sink for
                // this key.
                Mediator.Instance.NotifyColleagues<object[]>("Financial.AccountAdd", message);
            }
            catch (Exception ex)
            {
                ExceptionHelper.CheckExceptionType(ex, typeof(GlobalException));
                _messageBoxService.ShowError(ex.Message);
                CurrentClientHelper.ClientAudit.LogException(ex, EventCategory.Financials);
            }
        }

        #endregion NewAccountCommand

        #region ModifyAccount Command

        /// <summary>
        /// Requires a selection and that no account edit is in progress elsewhere;
        /// EditingFinAccountMessageSink clears CanEditFinAccount while one is.
        /// </summary>
        private bool CanExecuteModifyAccountCommand
        {
            get { return SelectedAccount != null && CanEditFinAccount; }
        }

        public SimpleCommand<object, object> ModifyAccountCommand { get; private set; }

        /// <summary>
        /// Packs flag false, the selected row and its follower, using a placeholder with AccountID
        /// -1 when the selection is the last row, then routes by object type.
        /// </summary>
        private void ExecuteModifyAccountCommand()
        {
            try
            {
                object[] message = new object[3];

                message[0] = false; // For Edit
                message[1] = SelectedAccount;

                if (GLAccounts.Count - 1 == GLAccounts.IndexOf(SelectedAccount))
                {
                    DOFinAccountGL newAcc = CurrentClientHelper.ClientFinancial.CreateGLAccount();
                    newAcc.AccountID = -1;
                    message[2] = newAcc;
                }
                else
                {
                    message[2] = GLAccounts[GLAccounts.IndexOf(SelectedAccount) + 1];
                }

                // Group types open the group editor and posting-account types open the account
                // editor; any other type throws, which the catch below turns into an error box and
                // a log entry.
                switch (((DOFinAccountGL)SelectedAccount).FinObjectTypeID)
                {
                    case FinancialObjectType.GLGroup:
                    case FinancialObjectType.IBGroup:
                        {
                            Mediator.Instance.NotifyColleagues<object[]>("Financial.AccountGroupEdit", message);
                            break;
                        }
                    case FinancialObjectType.GLAccount:
                    case FinancialObjectType.IBIncome:
                    case FinancialObjectType.IBExpense:
                    case FinancialObjectType.IBCost:
                    case FinancialObjectType.IBOH:
                        {
                            Mediator.Instance.NotifyColleagues<object[]>("Financial.AccountEdit", message);
                            break;
                        }
                    default:
                        {
                            throw new NotImplementedException("Account type edit not implemented.");
                        }
                }
            }
            catch (Exception ex)
            {
                ExceptionHelper.CheckExceptionType(ex, typeof(GlobalException));
                _messageBoxService.ShowError(ex.Message);
                CurrentClientHelper.ClientAudit.LogException(ex, EventCategory.Financials);
            }
        }

        #endregion ModifyAccount Command

        #region Enquiry Command

        private bool CanExecuteEnquiryCommand
        {
            get { return SelectedAccount != null; }
        }

        public SimpleCommand<object, object> EnquiryCommand { get; private set; }

        /// <summary>
        /// Builds the same message layout as ModifyAccount but routes to the read-only view
        /// messages, and is not gated by CanEditFinAccount.
        /// </summary>
        private void ExecuteEnquiryCommand()
        {
            try
            {
                object[] message = new object[3];

                message[0] = false; // For view
                message[1] = SelectedAccount;

                if (GLAccounts.Count - 1 == GLAccounts.IndexOf(SelectedAccount))
                {
                    DOFinAccountGL newAcc = CurrentClientHelper.ClientFinancial.CreateGLAccount();
                    newAcc.AccountID = -1;
                    message[2] = newAcc;
                }
                else
                {
                    message[2] = GLAccounts[GLAccounts.IndexOf(SelectedAccount) + 1];
                }

                switch (((DOFinAccountGL)SelectedAccount).FinObjectTypeID)
                {
                    case FinancialObjectType.GLGroup:
                    case FinancialObjectType.IBGroup:
                        {
                            Mediator.Instance.NotifyColleagues("Financial.AccountGroupView", message);
                            break;
                        }
                    case FinancialObjectType.GLAccount:
                    case FinancialObjectType.IBIncome:
                    case FinancialObjectType.IBExpense:
                    case FinancialObjectType.IBCost:
                    case FinancialObjectType.IBOH:
                        {
                            Mediator.Instance.NotifyColleagues("Financial.AccountView", message);
                            break;
                        }
                    default:
                        {
                            throw new NotImplementedException("Execute Enquiry FinObjectType not implemented");
                        }
                }
            }
            catch (Exception ex)
            {
                ExceptionHelper.CheckExceptionType(ex, typeof(GlobalException));
                _messageBoxService.ShowError(ex.Message);
                // Unlike the other commands, failures here are logged under the Application
                // category.
                CurrentClientHelper.ClientAudit.LogException(ex, EventCategory.Application);
            }
        }

        #endregion Enquiry command

        #region Edit Command

        /// <summary>
        /// Always enabled; whether an edit is allowed is decided by the lock acquisition inside the
        /// command.
        /// </summary>
        private bool CanExecuteChartEditCommand
        {
            get { return true; }
        }

        public SimpleCommand<object, object> ChartEditCommand { get; private set; }

        /// <summary>
        /// Expects a ViewMode argument and throws InvalidCastException for anything else, which the
        /// general catch reports. Edit acquires the chart lock first, so CurrentViewMode changes
        /// only after the lock is held.
        /// </summary>
        private void ExecuteChartEditCommand(object args)
        {
            try
            {
                var viewMode = (ViewMode)args;

                if (viewMode == ViewMode.Edit)
                {
                    CurrentClientHelper.ClientAudit.AcquireLockByType1("Financial.ChartOfAccount", "Financial.ChartOfAccount", true);
                    CurrentViewMode = ViewMode.Edit;
                    // Writes the field instead of IsEditMode because that setter executes this
                    // same command, which would call it again.
                    _isEditMode = true;
                }
                else
                {
                    // Any mode other than Edit, including New, releases the lock and returns to
                    // View.
                    CurrentClientHelper.ClientAudit.ReleaseLockByType2("Financial.ChartOfAccount", "Financial.ChartOfAccount", CurrentUserSession.User.UserID);
                    CurrentViewMode = ViewMode.View;
                    _isEditMode = false;
                }

                // Raised by hand because the field was written directly.
                NotifyPropertyChanged(_isEditModeEventArgs);
            }
            catch (RecordLockException rlEx)
            {
                // Assigned through the property, so if edit mode was on, the setter runs this
                // command with View and releases the lock; if it was already off nothing happens.
                IsEditMode = false;
                // Broadcasts the lock details so a shared handler can tell the user who holds the
                // record.
                Mediator.Instance.NotifyColleagues<DORecordLockInfo>("Common.RecordLocked", new DORecordLockInfo(rlEx, RecordLockingType.StaticRecord));
            }
            catch (Exception ex)
            {
                ExceptionHelper.CheckExceptionType(ex, typeof(GlobalException));
                _messageBoxService.ShowError(ex.Message);
                CurrentClientHelper.ClientAudit.LogException(ex, EventCategory.Financials);
            }
        }

        #endregion

        #region Duplicate Command

        /// <summary>
        /// Same gate as ModifyAccountCommand: a selection and no account edit in progress.
        /// </summary>
        private bool CanExecuteDuplicateCommand
        {
            get { return SelectedAccount != null && CanEditFinAccount; }
        }

        public SimpleCommand<object, object> DuplicateCommand { get; private set; }

        /// <summary>
        /// Sends flag true with the selected row as the source and the row after it. A
        /// foreign-currency row or follower moves the selection forward to the first later
        /// non-foreign-currency row, as in ExecuteNewAccountCommand.
        /// </summary>
        private void ExecuteDuplicateCommand()
        {
            try
            {
                object[] message = new object[3];

                message[0] = true; // For New
                message[1] = SelectedAccount;

                if (GLAccounts.Count - 1 == GLAccounts.IndexOf(SelectedAccount))
                {
                    DOFinAccountGL newAcc = CurrentClientHelper.ClientFinancial.CreateGLAccount();
                    newAcc.AccountID = -1;
                    message[2] = newAcc;
                }
                else
                {
                    if (((DOFinAccountGL)GLAccounts[GLAccounts.IndexOf(SelectedAccount) + 1]).ForeignCurrencyParentID != 0
                                                || ((DOFinAccountGL)SelectedAccount).ForeignCurrencyParentID != 0)
                    {
                        SelectedAccount = GLAccounts.FirstOrDefault(x => ((DOFinAccountGL)x).SortNumber
                                            > ((DOFinAccountGL)SelectedAccount).SortNumber
                                            && ((DOFinAccountGL)x).ForeignCurrencyParentID == 0);

                        message[1] = SelectedAccount;
                    }

                    message[2] = GLAccounts[GLAccounts.IndexOf(SelectedAccount) + 1];
                }
  
                Mediator.Instance.NotifyColleagues<object[]>("Financial.AccountDuplicate", message);
            }
            catch (Exception ex)
            {
                ExceptionHelper.CheckExceptionType(ex, typeof(GlobalException));
                _messageBoxService.ShowError(ex.Message);
                CurrentClientHelper.ClientAudit.LogException(ex, EventCategory.Financials);
            }
        }

        #endregion Duplicate Command

        #region DoubleClick Command

        private bool CanExecuteDoubleClickCommand
        {
            get { return true; }
        }

        public SimpleCommand<object, object> DoubleClickCommand { get; private set; }

        /// <summary>
        /// In a normal grid a double-click opens the enquiry view under a wait cursor; in a lookup
        /// grid it asks the hosting lookup to close, passing this instance's hash code so only its
        /// own host responds.
        /// </summary>
        private void ExecuteDoubleClickCommand()
        {
            try
            {
                if (!_isLookupGrid)
                {
                    using (new WaitCursor())
                    {
                        EnquiryCommand.Execute(true);
                    }
                }
                else
                {
                    Mediator.Instance.NotifyColleaguesAsync("Common.CloseEntityLookupViewMessage ", this.GetHashCode());
                }

            }

            catch (Exception ex)
            {
                ExceptionHelper.CheckExceptionType(ex, typeof(GlobalException));
                _messageBoxService.ShowError(ex.Message);
                CurrentClientHelper.ClientAudit.LogException(ex, EventCategory.Financials);
            }

        }

        #endregion DoubleClick Command

        #region Delete Command

        /// <summary>
        /// True when nothing is selected; otherwise only GL accounts, IB income, IB cost, IB group
        /// and GL group rows qualify, so IB expense and IB overhead rows cannot be deleted here.
        /// </summary>
        private bool CanExecuteDeleteCommand
        {
            get
            {
                bool canDelete = true;

                if (SelectedAccount != null)
                {
                    canDelete = (((DOFinAccountGL)SelectedAccount).FinObjectTypeID == FinancialObjectType.GLAccount || ((DOFinAccountGL)SelectedAccount).FinObjectTypeID == FinancialObjectType.IBIncome || ((DOFinAccountGL)SelectedAccount).FinObjectTypeID == FinancialObjectType.IBCost || ((DOFinAccountGL)SelectedAccount).FinObjectTypeID == FinancialObjectType.IBGroup || ((DOFinAccountGL)SelectedAccount).FinObjectTypeID == FinancialObjectType.GLGroup);
                }

                return canDelete;
            }
        }

        public SimpleCommand<object, object> DeleteCommand { get; private set; }

        /// <summary>
        /// A ValidationException from CanDeleteGLAccount means the account cannot be deleted; its
        /// message is shown as information and the confirmation is skipped.
        /// </summary>
        private void ExecuteDeleteCommand()
        {
            try
            {
                bool delete = true;

                try //first check the account is deletable
                {
                    CurrentClientHelper.ClientFinancial.CanDeleteGLAccount(false, ((DOFinAccountGL)SelectedAccount).AccountID);
                }
                catch (ValidationException vEx)
                {
                    delete = false;
                    _messageBoxService.ShowInformation(vEx.Message);
                }

                if (delete && CustomDialogResults.Yes == _messageBoxService.ShowYesNo("Are you sure you want to delete this Account?", CustomDialogIcons.Exclamation))
                {
                    CurrentClientHelper.ClientFinancial.DeleteGLAccount(((DOFinAccountGL)SelectedAccount).AccountID);
                    // This class also listens for this message, so the sink removes the deleted
                    // row locally and moves the selection to a neighbour.
                    Mediator.Instance.NotifyColleagues<DOFinAccountGL>("Financial.SearchAccountsGridAccountUpdate", (DOFinAccountGL)SelectedAccount);
                    _messageBoxService.ShowInformation("The account has been deleted");
                }
            }
            catch (Exception ex)
            {
                ExceptionHelper.CheckExceptionType(ex, typeof(GlobalException));
                _messageBoxService.ShowError(ex.Message);
                CurrentClientHelper.ClientAudit.LogException(ex, EventCategory.Financials);
            }
        }

        #endregion Delete Command

        #endregion Commands

        #region Properties

        public FinancialGridViewDef GridDef
        {
            get { return _gridDef; }
            set
            {
                if (_gridDef == value) return;
                _gridDef = value;
                NotifyPropertyChanged(_gridDefEventArgs);
            }
        }

        /// <summary>
        /// Assigning a non-empty collection selects its first row, replacing any earlier selection;
        /// callers that want to keep a selection must save it first.
        /// </summary>
        public AddRangeObservableCollection<DOFinAccountGLResult> GLAccounts
        {
            get { return _glAccounts; }
            set
            {
                if (_glAccounts == value) return;
                _glAccounts = value;
                NotifyPropertyChanged(_glAccountsEventArgs);

                if (_glAccounts != null && _glAccounts.Count > 0)
                {
                    SelectedAccount = _glAccounts[0];
                }
            }
        }

        public bool IsDraggable { get; set; }

        public string CurrentFilterText
        {
            get { return _currentFilterText; }
            set
            {
                if (_currentFilterText == value) return;
                _currentFilterText = value;
                NotifyPropertyChanged(_currentFilterTextEventArgs);
            }
        }

        public DOFinAccountGLResult SelectedAccount
        {
            get { return _selectedAccount; }
            set
            {
                if (_selectedAccount == value) return;
                _selectedAccount = value;
                NotifyPropertyChanged(_selectedAccountEventArgs);
            }
        }

        /// <summary>
        /// Lookup grids cannot be dragged, so IsDraggable always follows the opposite of this flag
        /// when it changes.
        /// </summary>
        public bool IsLookupGrid
        {
            get { return _isLookupGrid; }
            set
            {
                if (_isLookupGrid == value) return;
                _isLookupGrid = value;
                IsDraggable = !_isLookupGrid;
                NotifyPropertyChanged(_isLookupGridEventArgs);
            }
        }

        /// <summary>
        /// Changing the tree flag reloads, since tree mode fetches only root rows.
        /// </summary>
        public bool UseTree
        {
            get { return _useTree; }
            set
            {
                if (_useTree == value) return;
                _useTree = value;
                SetUpGetAccountsBackgroundWorkerAndRun();
                NotifyPropertyChanged(_useTreeEventArgs);
            }
        }

        public bool IsEditMode
        {
            get { return _isEditMode; }
            set
            {
                if (_isEditMode == value) return;
                _isEditMode = value;

                if (!_isEditMode)
                {
                    ChartEditCommand.Execute(ViewMode.View);
                }
                else
                {
                    ChartEditCommand.Execute(ViewMode.Edit);
                }

                NotifyPropertyChanged(_isEditModeEventArgs);
            }
        }

        /// <summary>
        /// Changes are ignored when the mode is unchanged; otherwise the change is announced.
        /// </summary>
        public override ViewMode CurrentViewMode
        {
            get { return _currentViewMode; }
            set
            {
                if (_currentViewMode == value) return;
                _currentViewMode = value;

                switch (_currentViewMode)
                {
                    case ViewMode.View:
                        break;
                    case ViewMode.New:
                        break;
                    case ViewMode.Edit:
                        break;
                }

                NotifyPropertyChanged(_currentViewModeEventArgs);
            }
        }

        public bool CanEditFinAccount
        {
            get { return _canEditFinAccount; }
            set
            {
                if (_canEditFinAccount == value) return;
                _canEditFinAccount = value;
                NotifyPropertyChanged(_canEditFinAccountEventArgs);
            }
        }

        /// <summary>
        /// The field is written before the reload starts because the fetch reads _includeInactive.
        /// </summary>
        public bool IncludeInactive
        {
            get { return _includeInactive; }
            set
            {
                if (_includeInactive == value) return;
                _includeInactive = value;
                SetUpGetAccountsBackgroundWorkerAndRun();
                NotifyPropertyChanged(_includeInactiveEventArgs);
            }
        }

        /// <summary>
        /// A false-to-true change starts a fetch, and the fetch's completion sets this back to
        /// false. Setting true while already true does nothing, so overlapping loads are not
        /// started through this path.
        /// </summary>
        public bool IsBusy
        {
            get { return _isBusy; }
            set
            {
                if (_isBusy == value) return;
                _isBusy = value;
                if (_isBusy)
                {
                    SetUpGetAccountsBackgroundWorkerAndRun();
                }
                NotifyPropertyChanged(_isBusyEventArgs);
            }
        }

        #endregion Properties

        #region Methods

        /// <summary>
        /// Queues IsBusy = true rather than fetching directly, so the load begins when the
        /// dispatcher is idle; skipped if a load is already running.
        /// </summary>
        private void LazyFetchAccounts()
        {
            if (!IsBusy)
            {
                if (_currentDispatcher == null)
                {
                    _currentDispatcher = Dispatcher.CurrentDispatcher;
                }

                _currentDispatcher.BeginInvoke((Action)(() =>
                {
                    IsBusy = true;
                }), DispatcherPriority.ContextIdle, null);
            }
        }

        /// <summary>
        /// Copies the ID, code, name and two display names of each account into a display object,
        /// recursing into Children when present; an empty list gives an empty list.
        /// </summary>
        private List<DOFinAccountGLDisplay> AddAccountsForDisplay(List<DOFinAccountGL> accounts)
        {
            List<DOFinAccountGLDisplay> dAccounts = new List<DOFinAccountGLDisplay>();

            foreach (DOFinAccountGL acc in accounts)
            {
                DOFinAccountGLDisplay dispAcc = new DOFinAccountGLDisplay();

                dispAcc.AccountID = acc.AccountID;
                dispAcc.AccountCode = acc.AccountCode;
                dispAcc.Name = acc.Name;
                dispAcc.FinObjectTypeDisplayName = acc.FinObjectTypeDisplayName;
                dispAcc.AccountTypeDisplayName = acc.AccountTypeDisplayName;

                if (acc.Children != null)
                {
                    dispAcc.Children = AddAccountsForDisplay(acc.Children);
                }

                dAccounts.Add(dispAcc);
            }

            return dAccounts;
        }

        /// <summary>
        /// Searches a tree for the account with the largest SortNumber below the selected one.
        /// Children are visited only under accounts that themselves sort below it. Example:
        /// selection 30 and accounts 10, 25 and 40 returns 25; null comes back if none sort lower.
        /// </summary>
        private DOFinAccountGL FindAccountAbove(DOFinAccountGL selAccount, DOFinAccountGL currentBestMatch, List<DOFinAccountGL> accounts)
        {
            foreach (var account in accounts)
            {

                if (account.SortNumber < selAccount.SortNumber)
                {
                    if (currentBestMatch == null)
                    {
                        currentBestMatch = account;
                    }

                    if (account.SortNumber > currentBestMatch.SortNumber)
                    {
                        currentBestMatch = account;
                    }

                    if (account.Children != null)
                    {
                        currentBestMatch = FindAccountAbove(selAccount, currentBestMatch, account.Children);
                    }

                }
            }

            return currentBestMatch;
        }

        /// <summary>
        /// Mirror of FindAccountAbove: returns the account with the smallest SortNumber above the
        /// selected one, descending only into children of accounts that sort above it. Example:
        /// selection 30 and accounts 10, 35 and 50 returns 35.
        /// </summary>
        private DOFinAccountGL FindAccountBelow(DOFinAccountGL selAccount, DOFinAccountGL currentBestMatch, List<DOFinAccountGL> accounts)
        {
            foreach (var account in accounts)
            {
                if (account.SortNumber > selAccount.SortNumber)
                {
                    if (currentBestMatch == null)
                    {
                        currentBestMatch = account;
                    }

                    if (account.SortNumber < currentBestMatch.SortNumber)
                    {
                        currentBestMatch = account;
                    }

                    if (account.Children != null)
                    {
                        currentBestMatch = FindAccountBelow(selAccount, currentBestMatch, account.Children);
                    }
                }
            }

            return currentBestMatch;
        }

        /// <summary>
        /// Builds a task whose first delegate fetches rows and whose second applies them, then
        /// starts it. Failures while setting up or starting are logged and shown in full.
        /// </summary>
        private void SetUpGetAccountsBackgroundWorkerAndRun()
        {
            try
            {
                BackgroundTaskManager<AddRangeObservableCollection<DOFinAccountGLResult>, AddRangeObservableCollection<DOFinAccountGLResult>> getAccountsWorker = new BackgroundTaskManager<AddRangeObservableCollection<DOFinAccountGLResult>, AddRangeObservableCollection<DOFinAccountGLResult>>(
                    args =>
                    {
                        AddRangeObservableCollection<DOFinAccountGLResult> result = null;

                        // Flat mode fetches the whole chart for the grid definition; tree mode
                        // keeps only rows with ParentID 0.
                        if (!UseTree)
                        {
                            //this is to filter out the inapropriate accounts for the assets tree.
                            if (GridDef == FinancialGridViewDef.AssetsGridDef)
                            {
                                // The asset grid fetches with the chart-of-accounts definition and
                                // then keeps only rows of account type Asset.
                                FinancialGridViewDef assetGridDef = FinancialGridViewDef.ChartOfAccountsGridDef;  
                                
                                List<DOFinAccountGLResult> assetResult = CurrentClientHelper.ClientFinancial
                                                    .GetGLChartAccountsResultWithForeignAccToggle((int)assetGridDef, true, _includeInactive, false)
                                                    .FindAll(x => x.AccountTypeID == FinancialAccountType.Asset);
                                result = new AddRangeObservableCollection<DOFinAccountGLResult>(assetResult);
                            }
                            else
                            {
                                List<DOFinAccountGLResult> accResult = CurrentClientHelper.ClientFinancial
                                                    .GetGLChartAccountsResultWithForeignAccToggle((int)GridDef, true, _includeInactive, false);
                                result = new AddRangeObservableCollection<DOFinAccountGLResult>(accResult);
                            }
                        }

                        else
                        {
                            result = new AddRangeObservableCollection<DOFinAccountGLResult>(CurrentClientHelper.ClientFinancial
                                                .GetGLChartAccountsResultWithForeignAccToggle((int)GridDef, true, _includeInactive, false)
                                                .FindAll(x => x.ParentID == 0));
                        }

                        return result;
                    },

                    result =>
                    {
                        // Saved before GLAccounts is assigned, because that setter overwrites the
                        // selection with the first row.
                        DOFinAccountGLResult tempAcc = SelectedAccount; //Store the selected account

                        _allAccounts = result;

                        if (sortOrderMax <= 0)
                        {
                            GLAccounts = result;
                        }
                        else
                        {
                            // Keeps rows at or below sortOrderMax and drops rows whose
                            // FinObjectType.Member is 2. Example: with sortOrderMax 500, rows
                            // sorted 100 and 500 stay and a row at 600 is removed.
                            GLAccounts = new AddRangeObservableCollection<DOFinAccountGLResult>(result.Where(x => x.SortNumber <= sortOrderMax && x.FinObjectType.Member != 2));
                        }

                        if (GLAccounts != null && GLAccounts.Count > 0)
                        {
                            if (tempAcc != null)
                            {
                                // Reselects the same account by AccountID in the new rows; if it
                                // is gone, FirstOrDefault gives null and the selection is cleared.
                                SelectedAccount = GLAccounts.FirstOrDefault(x => x.AccountID == tempAcc.AccountID);
                            }
                            else
                            {
                                SelectedAccount = GLAccounts[0];
                            }
                        }
                        // Ends the load so that a later false-to-true change of IsBusy can start
                        // the next one.
                        IsBusy = false;
                    });

                getAccountsWorker.RunBackgroundTask();
            }
            catch (Exception ex)
            {
                ExceptionHelper.CheckExceptionType(ex, typeof(GlobalException));
                CurrentClientHelper.ClientAudit.LogException(ex, EventCategory.Financials);
                _messageBoxService.ShowError(ex.ToString());
            }
        }


        #endregion Methods

        #region Message Sinks

        /// <summary>
        /// Reloads the whole grid; the bool argument is not read.
        /// </summary>
        [MediatorMessageSink("Financial.SearchAccountsGridUpdate")]
        private void FinSearchAccountUpdateGridMessageSink(bool dummy)
        {
            SetUpGetAccountsBackgroundWorkerAndRun();
        }

        /// <summary>
        /// For accounts whose Version is not 1, fetches the chart again and swaps the matching row
        /// in place, keeping its index. Version 1 accounts, and every update in a lookup grid being
        /// skipped, are handled by a full reload or by doing nothing respectively.
        /// </summary>
        [MediatorMessageSink("Financial.SearchAccountsGridAccountUpdate")]
        private void Financial_SearchAccountsGridAccountUpdateMessageSink(DOFinAccountGL newAccount)
        {
            if (!IsLookupGrid)
            {
                if (newAccount.Version != 1)
                {
                    // SingleOrDefault throws if two rows share the AccountID; the sink has no
                    // catch of its own.
                    DOFinAccountGLResult accountInGrid = _glAccounts.SingleOrDefault(x => x.AccountID == newAccount.AccountID);
                    DOFinAccountGLResult newAccountInGrid;

                    if (accountInGrid != null)
                    {
                        // Refetches the chart with GetGLChartAccountsResult, not the
                        // foreign-account variant used by the full load.
                        List<DOFinAccountGLResult> results = CurrentClientHelper.ClientFinancial.GetGLChartAccountsResult((int)GridDef, true, _includeInactive);
                        newAccountInGrid = results.SingleOrDefault(x => x.AccountID == newAccount.AccountID);
                        int accIndex = _glAccounts.IndexOf(accountInGrid);

                        if (newAccountInGrid != null)
                        {
                            _glAccounts.Remove(accountInGrid);
                            _glAccounts.Insert(accIndex, newAccountInGrid);
                            SelectedAccount = newAccountInGrid;
                        }
                        else
                        {
                            // The account no longer appears in the refreshed results, so its row
                            // is dropped and the selection moves to the row that now fills the
                            // same index, or to the first row, or to null if the grid is empty.
                            _glAccounts.Remove(accountInGrid);

                            if (_glAccounts.Count > accIndex && accIndex != -1)
                            {
                                SelectedAccount = _glAccounts[accIndex];
                            }
                            else
                            {
                                SelectedAccount = _glAccounts.Count > 0 ? _glAccounts[0] : null;
                            }
                        }
                    }
                }

                else
                {
                    SetUpGetAccountsBackgroundWorkerAndRun();
                }
            }
        }

        /// <summary>
        /// Lets other views switch this grid between View and Edit, taking or releasing the chart
        /// lock as the command does.
        /// </summary>
        [MediatorMessageSink("Financial.ChartOfAccountsViewMode")]
        private void Financial_ChartOfAccountsViewModeMessageSink(ViewMode viewMode)
        {
            ChartEditCommand.Execute(viewMode);
        }

        [MediatorMessageSink("Financial.AccountEditingMessage")]
        private void EditingFinAccountMessageSink(bool isEditing)
        {
            //Used to disable the account edit buttons if an account is being edited
            CanEditFinAccount = !isEditing;
        }

        [MediatorMessageSink("Financial.ToggleEditModeMessage")]
        private void ToggleEditModeMessageSink(ViewMode viewMode)
        {
            ChartEditCommand.Execute(viewMode);
        }

        /// <summary>
        /// Item1 carries the hash code of the grid the filter belongs to, so only that instance
        /// updates; a non-result Item3 clears the selection.
        /// </summary>
        [MediatorMessageSink("Common.GridFiltered")]
        private void Common_GridFiltered(Tuple<int, int, object> data)
        {
            if (data.Item1 == this.GetHashCode())
            {
                SelectedAccount = data.Item3 as DOFinAccountGLResult;
            }
        }
        #endregion Message Sinks

        #region Accounts Drag and Drop
      
        /// <summary>
        /// The field is set directly first, so the busy state is shown without starting a load.
        /// After a move, clearing the field and then setting IsBusy true makes the setter see a
        /// change and reload. The move runs only when all three rows are given.
        /// </summary>
        public void DropAccount(DOFinAccountGLResult droppedAtAccount, DOFinAccountGLResult nearestAccount, DOFinAccountGLResult droppedAccount)
        {
            bool success = false;
            try
            {
                _isBusy = true;
                NotifyPropertyChanged(_isBusyEventArgs);

                if (droppedAccount != null && droppedAtAccount != null && nearestAccount != null)
                {
                    CurrentClientHelper.ClientFinancial.MoveGLAccount(droppedAtAccount, nearestAccount, droppedAccount);
                }

                _isBusy = false;
                IsBusy = true;
                success = true;
            }
            catch (RecordLockException rlEx)
            {
                Mediator.Instance.NotifyColleagues<DORecordLockInfo>("Common.RecordLocked", new DORecordLockInfo(rlEx, RecordLockingType.StaticRecord));
            }
            catch (Exception ex)
            {
                ExceptionHelper.CheckExceptionType(ex, typeof(GlobalException));
                _messageBoxService.ShowError(ex.Message);
                CurrentClientHelper.ClientAudit.LogException(ex, EventCategory.Application);
            }
            finally
            {
                // On any failure the busy flag is cleared and announced, since no reload was
                // started to clear it.
                if (!success)
                {
                    _isBusy = false;
                    NotifyPropertyChanged(_isBusyEventArgs);
                }
            }
        }

        /// <summary>
        /// Fetches the hidden totalling account by the group row's AccountID; a null group throws.
        /// </summary>
        public DOFinAccountGL GetHiddenTotallingAccount(DOFinAccountGLResult groupAcc)
        {
            return CurrentClientHelper.ClientFinancial.GetHiddenTotalingAccount(groupAcc.AccountID);
        }
        #endregion
    }
}
