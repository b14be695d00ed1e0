/*
 * Edits one journal batch and its journal lines for a WPF grid. Setting CurrentJournalBatch copies
 * the batch code into a validated wrapper, builds a collection view over the batch's journals and
 * appends a blank line. The grid commands insert, duplicate, delete, reorder and hold lines by
 * editing the batch's Journals list, renumbering Sequence, and rebuilding JournalsCollectionView
 * from the non-deleted lines in Sequence order. Each rebuild goes through the
 * JournalsCollectionView setter, which rewires current-row tracking, selects the first row and
 * recomputes the Debits, Credits and Variance totals from lines not on hold. Saving validates the
 * lines, copies the code and totals back, keeps only lines with a non-zero amount and hands the
 * batch to the financial client. Entering Edit mode takes a lock on the batch that disposal
 * releases, and other view models hear of editing and saves through Mediator messages.
 */
#region Using Directives

using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Linq.Expressions;
using System.Windows.Data;
using System.Windows.Threading;
using Cinch;
using Infusion.CommonUtilities;
using Infusion.CommonUtilities.Exceptions;
using Infusion.CommonUtilities.Helpers;
using Infusion.DataObjects.Financials;
using MEFedMVVM.ViewModelLocator;
using Infusion.DataObjects;

#endregion

namespace Infusion.ViewModels
{
    /// <summary>
    /// Registered with the MEFedMVVM locator under this key so a view can obtain it by name.
    /// </summary>
    [ExportViewModel("FinJournalBatchAddEditViewModel", true)]
    public class FinJournalBatchAddEditViewModel : InfValidatingViewModelBase
    {

        #region Data

        /// <summary>
        /// Wrapper properties gathered once in the constructor, after BatchCode exists;
        /// CurrentViewMode pushes its mode into all of them and IsValid requires all of them to be
        /// valid.
        /// </summary>
        private IEnumerable<DataWrapperBase> _cachedListOfDataWrappers;

        /// <summary>
        /// Assigned by each instance constructor rather than the static one, because its check
        /// reads the instance's CurrentJournalBatch.
        /// </summary>
        static SimpleRule _batchCodeUniqueRule = null;
        /// <summary>
        /// Built once in the static constructor; its predicate returns true, meaning the rule is
        /// broken, when the value is null or "".
        /// </summary>
        static SimpleRule _batchCodeEmptyRule = null;

        /// <summary>
        /// Backing field for CurrentViewMode; read by several CanExecute checks and by OnDispose.
        /// </summary>
        private ViewMode _currentViewMode;

        #endregion

        #region Constructor

        /// <summary>
        /// Runs once per type, so every instance shares this single empty-code rule object.
        /// </summary>
        static FinJournalBatchAddEditViewModel()
        {
            _batchCodeEmptyRule =
                new SimpleRule(
                    "DataValue",
                    "Batch Code cannot be empty.",
                    domainObject =>
                    {
                        // The cast assumes the rule is attached only to a string wrapper, as
                        // BatchCode is in the constructor.
                        DataWrapper<string> batchCode = (DataWrapper<string>)domainObject;
                        return string.IsNullOrEmpty(batchCode.DataValue);
                    }
            );
        }

        /// <summary>
        /// Wires every command to its CanExecute property and Execute method, then creates
        /// BatchCode, scans the wrappers and attaches both rules. BatchCode must exist before the
        /// scan, and the unique rule must be built before it is attached.
        /// </summary>
        public FinJournalBatchAddEditViewModel()
        {
            #region Commands

            SaveCommand = new SimpleCommand<object, object>(
                x => CanExecuteSaveCommand,
                x => ExecuteSaveCommand());

            NewJournalCommand = new SimpleCommand<object, object>(
                x => CanExecuteNewJournalCommand,
                x => ExecuteNewJournalCommand());

            EditCommand = new SimpleCommand<object, object>(
                x => CanExecuteEditCommand,
                x => ExecuteEditCommand());

            DeleteJournalCommand = new SimpleCommand<object, object>(
                x => CanExecuteDeleteJournalCommand,
                x => ExecuteDeleteJournalCommand());

            DuplicateJournalCommand = new SimpleCommand<object, object>(
                x => CanExecuteDuplicateJournalCommand,
                x => ExecuteDuplicateJournalCommand());

            HoldJournalsCommand = new SimpleCommand<object, object>(
                x => CanExecuteHoldJournalsCommand,
                x => ExecuteHoldJournalsCommand());

            HoldJournalsRangeCommand = new SimpleCommand<object, object>(
                x => CanExecuteHoldJournalsRangeCommand,
                x => ExecuteHoldJournalsRangeCommand());

            // Unlike the other commands, this one passes the method group so the command parameter
            // (the grid's event arguments) reaches the handler.
            SelectedJournalsChangedCommand = new SimpleCommand<object, object>(
                x => CanExecuteSelectedJournalsChangedCommand,
                ExecuteSelectedJournalsChangedCommand);

            CellEndEditCommand = new SimpleCommand<object, object>(
                x => CanExecuteCellEndEditCommand,
                x => ExecuteCellEndEditCommand());

            RowEditEndedCommand = new SimpleCommand<object, object>(
                x => CanExecuteRowEditEndedCommand,
                x => ExecuteRowEditEndedCommand());

            NewLineCommand = new SimpleCommand<object, object>(
                x => CanExecuteNewLineCommand,
                x => ExecuteNewLineCommand());

            #endregion

            // Created before the wrapper scan below so that the scan can see it.
            BatchCode = new DataWrapper<string>(this, _batchCodeChangeArgs);

            _cachedListOfDataWrappers =
                DataWrapperHelper.GetWrapperProperties<FinJournalBatchAddEditViewModel>(this);

            // Broken only when the wrapper is editable, the code is non-empty, a batch is loaded,
            // the code differs from the batch's stored code, and the financial client reports the
            // code as not unique. Example: editing batch "JB1" and leaving "JB1" never breaks it;
            // changing it to a code the server already holds does.
            _batchCodeUniqueRule =
                new SimpleRule(
                    "DataValue",
                    "Batch Code must be unique.",
                    domainObject =>
                    {
                        DataWrapper<string> batchCode = (DataWrapper<string>)domainObject;
                        // The && chain short-circuits, so the server is asked only after the
                        // cheaper checks pass; the empty rule's ValidateRule returns true when
                        // broken, so the negation means the code is non-empty.
                        return batchCode.IsEditable && !_batchCodeEmptyRule.ValidateRule(batchCode)
                            && CurrentJournalBatch != null && CurrentJournalBatch.BatchCode != batchCode.DataValue
                            && !CurrentClientHelper.ClientFinancial.IsJournalBatchCodeUnique(batchCode.DataValue);
                    }
            );

            // The two rules are mutually exclusive (the unique rule requires a non-empty code), so
            // at most one is broken at a time, and the first broken rule shown by ValidateForm is
            // always the relevant one.
            BatchCode.AddRule(_batchCodeEmptyRule);
            BatchCode.AddRule(_batchCodeUniqueRule);

            // Default caption; replaced by "Journal Batch - Add" when CurrentViewMode becomes Add.
            DisplayName = "Journal Entries";

            IsFloat = true;

        }

        #endregion


        #region Properties

        /// <summary>
        /// There is no equality check, so assigning the same mode again repeats the wrapper update
        /// and, in Edit mode, the editing broadcast.
        /// </summary>
        public override ViewMode CurrentViewMode
        {
            get { return _currentViewMode; }
            set
            {
                _currentViewMode = value;

                // In Cinch this sets each wrapper's IsEditable from the mode, which is the flag
                // the unique-code rule checks.
                DataWrapperHelper.SetMode(_cachedListOfDataWrappers, _currentViewMode);

                switch (_currentViewMode)
                {
                    case ViewMode.Add:
                        DisplayName = "Journal Batch - Add";
                        break;
                    case ViewMode.Edit:
                        // Tells other view models a batch is being edited; OnDispose sends false
                        // when the view closes while still in Edit mode.
                        Mediator.Instance.NotifyColleagues<bool>("Financial.JournalBatchEditingMessage ", true);
                        break;
                    case ViewMode.View:
                        break;
                }

                NotifyPropertyChanged(_currentViewModeEventArgs);
            }
        }

        /// <summary>
        /// Each property has a precomputed, shared PropertyChangedEventArgs that is reused for
        /// every notification.
        /// </summary>
        public static readonly PropertyChangedEventArgs _currentJournalBatchEventArgs = ObservableHelper.CreateArgs<FinJournalBatchAddEditViewModel>(x => x.CurrentJournalBatch);
        DOFinJournalBatch _currentJournalBatch = null;
        /// <summary>
        /// Assigning a different batch notifies and then loads it into the view model, which also
        /// appends a blank line. Reassigning the same reference returns early, so it does not
        /// append a second blank line. Setting null only notifies.
        /// </summary>
        public DOFinJournalBatch CurrentJournalBatch
        {
            get { return _currentJournalBatch; }
            set
            {
                if (_currentJournalBatch == value)
                {
                    return;
                }

                _currentJournalBatch = value;

                NotifyPropertyChanged(_currentJournalBatchEventArgs);

                ConvertDataModelToViewModel();
            }
        }

        public static readonly PropertyChangedEventArgs _branchesEventArgs = ObservableHelper.CreateArgs<FinJournalBatchAddEditViewModel>(x => x.Branches);
        List<DOLookupExternal> _branches = null;
        /// <summary>
        /// Loaded lazily from the cached branch lookup. The getter assigns through the setter, so
        /// the first read also hooks the collection view.
        /// </summary>
        public List<DOLookupExternal> Branches
        {
            get
            {
                if (_branches == null)
                {
                    Branches = CurrentClientHelper.ClientLookup.GetLookupExternalsCached(LookupExternal.Branches, false);
                }
                return _branches;
            }
            set
            {
                if (_branches == value)
                {
                    return;
                }

                _branches = value;

                NotifyPropertyChanged(_branchesEventArgs);

                // GetDefaultView returns the same shared view for the same list, so removing the
                // handler before adding it keeps exactly one subscription.
                ICollectionView view = CollectionViewSource.GetDefaultView(_branches);
                view.CurrentChanged -= new EventHandler(cv_CurrentChanged);
                view.CurrentChanged += new EventHandler(cv_CurrentChanged);

                // In Add mode the branch flagged IsSystem is preselected; cv_CurrentChanged then
                // writes it to the batch. If no branch is flagged, FirstOrDefault yields null and
                // no current item is set.
                if (CurrentViewMode == ViewMode.Add)
                {
                    // Clearing the position first makes the next move raise CurrentChanged even
                    // when the system branch was already current.
                    view.MoveCurrentToPosition(-1);
                    view.MoveCurrentTo(_branches.FirstOrDefault(x => x.IsSystem));
                }
            }
        }

        /// <summary>
        /// Writes the branch now current in the shared branch view to CurrentJournalBatch.Branch. A
        /// cleared selection leaves the batch's branch as it was.
        /// </summary>
        void cv_CurrentChanged(object sender, EventArgs e)
        {
            ListCollectionView v = sender as ListCollectionView;
            if (v.CurrentItem != null)
            {
                CurrentJournalBatch.Branch = v.CurrentItem as DOLookupExternal;
            }
        }

        /// <summary>
        /// The setter is private because the wrapper object is created once and only its DataValue
        /// changes afterwards.
        /// </summary>
        static readonly PropertyChangedEventArgs _batchCodeChangeArgs = ObservableHelper.CreateArgs<FinJournalBatchAddEditViewModel>(x => x.BatchCode);
        DataWrapper<string> _batchCode = null;
        public DataWrapper<string> BatchCode
        {
            get
            {
                return _batchCode;
            }
            private set
            {
                if (_batchCode == value)
                {
                    return;
                }

                _batchCode = value;

                NotifyPropertyChanged(_batchCodeChangeArgs);
            }
        }

        public static readonly PropertyChangedEventArgs _journalsCollectionViewEventArgs = ObservableHelper.CreateArgs<FinJournalBatchAddEditViewModel>(x => x.JournalsCollectionView);
        ICollectionView _journalsCollectionView = null;
        /// <summary>
        /// Every rebuild of the grid goes through this setter, so the event wiring, first-row
        /// selection and total recalculation below happen on each rebuild.
        /// </summary>
        public virtual ICollectionView JournalsCollectionView
        {
            get
            {
                return _journalsCollectionView;
            }
            set
            {
                if (_journalsCollectionView == value)
                {
                    return;
                }

                _journalsCollectionView = value;

                NotifyPropertyChanged(_journalsCollectionViewEventArgs);

                // Remove then add, so a view returned again by GetDefaultView for the same
                // collection still carries only one handler.
                _journalsCollectionView.CurrentChanged -= new EventHandler(journalCV_CurrentChanged);
                _journalsCollectionView.CurrentChanged += new EventHandler(journalCV_CurrentChanged);

                // Moving to -1 and then 0 forces CurrentChanged even if row 0 was already current,
                // so SelectedJournal follows the new view. Callers that want another row move
                // again after this setter returns. On an empty view, position 0 is past the end
                // and leaves no current item.
                _journalsCollectionView.MoveCurrentToPosition(-1);
                _journalsCollectionView.MoveCurrentToPosition(0);

                _journalsCollectionView.CollectionChanged -= new System.Collections.Specialized.NotifyCollectionChangedEventHandler(_journalsCollectionView_CollectionChanged);
                _journalsCollectionView.CollectionChanged += new System.Collections.Specialized.NotifyCollectionChangedEventHandler(_journalsCollectionView_CollectionChanged);

                // Totals are recomputed for the new view, since its source may hold different
                // lines.
                RecalculateVariance();
            }
        }

        void _journalsCollectionView_CollectionChanged(object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
        {
        }

        /// <summary>
        /// Mirrors the current row into SelectedJournal and resets SelectedJournals to a new
        /// one-item collection. As a result, the hold command acts on the current row until the
        /// grid reports a multi-selection. A cleared current item leaves both values unchanged.
        /// </summary>
        void journalCV_CurrentChanged(object sender, EventArgs e)
        {
            ListCollectionView v = sender as ListCollectionView;
            if (v != null && v.CurrentItem != null)
            {
                SelectedJournal = v.CurrentItem as DOFinJournal;

                SelectedJournals = new ObservableCollection<object>();
                SelectedJournals.Add(_selectedJournal);
            }
        }

        public static readonly PropertyChangedEventArgs _canEditBatchEventArgs = ObservableHelper.CreateArgs<FinJournalBatchAddEditViewModel>(x => x.CanEditBatch);
        bool _canEditBatch = false;
        /// <summary>
        /// Read here only by CanExecuteEditCommand. It defaults to false, so Edit stays disabled
        /// until something sets it.
        /// </summary>
        public bool CanEditBatch
        {
            get
            {
                return _canEditBatch;
            }
            set
            {
                if (_canEditBatch == value)
                {
                    return;
                }

                _canEditBatch = value;

                NotifyPropertyChanged(_canEditBatchEventArgs);
            }
        }

        public static readonly PropertyChangedEventArgs _selectedJournalEventArgs = ObservableHelper.CreateArgs<FinJournalBatchAddEditViewModel>(x => x.SelectedJournal);
        DOFinJournal _selectedJournal = null;
        /// <summary>
        /// Target of the delete and duplicate commands. It follows the grid's current row and is
        /// also set directly by the duplicate command and by reorder messages.
        /// </summary>
        public DOFinJournal SelectedJournal
        {
            get
            {
                return _selectedJournal;
            }
            set
            {
                if (_selectedJournal == value)
                {
                    return;
                }

                _selectedJournal = value;

                NotifyPropertyChanged(_selectedJournalEventArgs);
            }
        }

        public static readonly PropertyChangedEventArgs _entityTypeEventArgs = ObservableHelper.CreateArgs<FinJournalBatchAddEditViewModel>(x => x.EntityType);
        LookupGridType _entityType = LookupGridType.Journal;
        /// <summary>
        /// Defaults to Journal; it is not changed anywhere in this class.
        /// </summary>
        public LookupGridType EntityType
        {
            get
            {
                return _entityType;
            }
            set
            {
                if (_entityType == value)
                {
                    return;
                }

                _entityType = value;

                NotifyPropertyChanged(_entityTypeEventArgs);
            }
        }

        public static readonly PropertyChangedEventArgs _selectedJournalsEventArgs = ObservableHelper.CreateArgs<FinJournalBatchAddEditViewModel>(x => x.SelectedJournals);
        ObservableCollection<object> _selectedJournals = null;
        /// <summary>
        /// Typed as object because the grid's multi-selection arrives through
        /// SelectedJournalsChangedCommand; the hold command casts each item to DOFinJournal.
        /// </summary>
        public ObservableCollection<object> SelectedJournals
        {
            get
            {
                return _selectedJournals;
            }
            set
            {
                if (_selectedJournals == value)
                {
                    return;
                }

                _selectedJournals = value;

                NotifyPropertyChanged(_selectedJournalsEventArgs);
            }
        }

        public static readonly PropertyChangedEventArgs _startRangeDateEventArgs = ObservableHelper.CreateArgs<FinJournalBatchAddEditViewModel>(x => x.StartRangeDate);
        DateTime _startRangeDate = DateTime.Now;
        /// <summary>
        /// With EndRangeDate it bounds the range for HoldJournalsRangeCommand. Only the date parts
        /// are compared, so the times set here do not matter.
        /// </summary>
        public virtual DateTime StartRangeDate
        {
            get
            {
                return _startRangeDate;
            }
            set
            {
                if (_startRangeDate == value)
                {
                    return;
                }

                _startRangeDate = value;

                NotifyPropertyChanged(_startRangeDateEventArgs);
            }
        }

        public static readonly PropertyChangedEventArgs _endRangeDateEventArgs = ObservableHelper.CreateArgs<FinJournalBatchAddEditViewModel>(x => x.EndRangeDate);
        /// <summary>
        /// Defaults to the last day of the current month, evaluated when the instance is created.
        /// </summary>
        DateTime _endRangeDate = DateTime.Now.LastOfMonth();
        public DateTime EndRangeDate
        {
            get
            {
                return _endRangeDate;
            }
            set
            {
                if (_endRangeDate == value)
                {
                    return;
                }

                _endRangeDate = value;

                NotifyPropertyChanged(_endRangeDateEventArgs);
            }
        }

        public static readonly PropertyChangedEventArgs _holdEventArgs = ObservableHelper.CreateArgs<FinJournalBatchAddEditViewModel>(x => x.Hold);
        bool _hold = false;
        /// <summary>
        /// Toggled on each run of the range command, and the new value is applied to every line in
        /// range. Example: a first run holds all in-range lines; a second run releases all of them,
        /// including lines that were held one by one.
        /// </summary>
        public bool Hold
        {
            get
            {
                return _hold;
            }
            set
            {
                if (_hold == value)
                {
                    return;
                }

                _hold = value;

                NotifyPropertyChanged(_holdEventArgs);
            }
        }

        public static readonly PropertyChangedEventArgs _debitsEventArgs = ObservableHelper.CreateArgs<FinJournalBatchAddEditViewModel>(x => x.Debits);
        double _debits = 0;
        /// <summary>
        /// Sum of Debit over the lines not on hold, rebuilt by RecalculateVariance. Each change
        /// also notifies Variance, because Variance is derived from Debits and Credits.
        /// </summary>
        public double Debits
        {
            get
            {
                return _debits;
            }
            set
            {
                if (_debits == value)
                {
                    return;
                }

                _debits = value;

                NotifyPropertyChanged(_debitsEventArgs);
                NotifyPropertyChanged(_varianceEventArgs);
            }
        }

        public static readonly PropertyChangedEventArgs _creditsEventArgs = ObservableHelper.CreateArgs<FinJournalBatchAddEditViewModel>(x => x.Credits);
        double _credits = 0;
        /// <summary>
        /// Counterpart of Debits for the Credit amounts; it likewise notifies Variance on each
        /// change.
        /// </summary>
        public double Credits
        {
            get
            {
                return _credits;
            }
            set
            {
                if (_credits == value)
                {
                    return;
                }

                _credits = value;

                NotifyPropertyChanged(_creditsEventArgs);
                NotifyPropertyChanged(_varianceEventArgs);
            }
        }

        public static readonly PropertyChangedEventArgs _varianceEventArgs = ObservableHelper.CreateArgs<FinJournalBatchAddEditViewModel>(x => x.Variance);
        double _variance = 0;
        public double Variance
        {
            get
            {
                // Always computed from the two totals rather than from _variance. Example: Debits
                // 150 and Credits 100 give 50, and a balanced batch gives 0.
                return _debits - _credits;
            }
            set
            {
                if (_variance == value)
                {
                    return;
                }

                _variance = value;

                NotifyPropertyChanged(_varianceEventArgs);
            }
        }

        public static readonly PropertyChangedEventArgs _showFooterEventArgs = ObservableHelper.CreateArgs<FinJournalBatchAddEditViewModel>(x => x.ShowFooter);
        bool _showFooter = false;
        public bool ShowFooter
        {
            get
            {
                // True once a view exists and the batch has at least one line. Reading the batch
                // here is safe, because a view is only created after a batch has been loaded.
                return JournalsCollectionView != null && CurrentJournalBatch.Journals.Count > 0;
            }
            set
            {
                if (_showFooter == value)
                {
                    return;
                }

                _showFooter = value;

                NotifyPropertyChanged(_showFooterEventArgs);
            }
        }

        #endregion

        #region Private Methods

        /// <summary>
        /// Order matters: the view is built first (which recomputes the totals), then a default
        /// branch is set, then a blank line is appended. NewJournalCommand reads Branch.LookupID,
        /// so it must run after the branch is set.
        /// </summary>
        void ConvertDataModelToViewModel()
        {
            //Model -> View

            if (CurrentJournalBatch != null)
            {
                BatchCode.DataValue = CurrentJournalBatch.BatchCode;
                JournalsCollectionView = CollectionViewSource.GetDefaultView(CurrentJournalBatch.Journals);

                if (CurrentJournalBatch.Branch == null)
                {
                    // A batch with no branch gets the first entry of the branch list; the first
                    // read of Branches also loads that list.
                    CurrentJournalBatch.Branch = this.Branches[0];
                }

                // Appends an empty trailing line so the grid opens ready for input.
                NewJournalCommand.Execute(true);
            }
        }

        void ConvertViewModelToDataModel()
        {
            //View -> Model

            CurrentJournalBatch.BatchCode = BatchCode.DataValue;
            // Lines whose Debit plus Credit is zero are left out. A deleted line that was already
            // saved stays in Journals flagged IsDeleted, so it is included when its amount is
            // non-zero.
            List<DOFinJournal> newJournals = GetJournalsToSave();
            foreach (DOFinJournal item in newJournals)
            {
                // Each kept line takes the batch's branch, replacing whatever branch it was
                // created with.
                item.BranchID = CurrentJournalBatch.Branch.LookupID;
            }
            // Totals come from the latest RecalculateVariance, so held lines are not included in
            // them.
            CurrentJournalBatch.Debit = Debits;
            CurrentJournalBatch.Credit = Credits;
            CurrentJournalBatch.Journals = newJournals;

            // For a batch that is not recurring, LastPostedDate is reset to the minimum date
            // before saving.
            if (!CurrentJournalBatch.IsRecurring)
            {
                CurrentJournalBatch.LastPostedDate = GlobalConstants.MinimumDate;
            }
        }

        /// <summary>
        /// Returns false when there are no lines with amounts, when any live line lacks an account,
        /// or when an unbalanced batch is declined by the user. An otherwise valid form returns
        /// true.
        /// </summary>
        bool ValidateForm()
        {
            //Make sure the form is otherwise valid
            if (!_batchCode.IsValid)
            {
                // The warning does not end validation. The save is still blocked afterwards,
                // because ExecuteSaveCommand also requires IsValid, which covers this wrapper.
                _messageBoxService.ShowWarning(_batchCode.GetBrokenRules()[0].Description);
            }

            List<DOFinJournal> newJournals = GetJournalsToSave();

            double totalDebits = 0;
            double totalCredits = 0;

            // A batch whose lines all have zero amounts counts as having no entries.
            if (newJournals == null || newJournals.Count() == 0)
            {
                _messageBoxService.ShowWarning("A Journal Batch cannot be saved without any Journal Entries.");
                return false;
            }

            foreach (DOFinJournal journal in newJournals)
            {
                // Deleted lines skip both the account check and the totals.
                if (!journal.IsDeleted)
                {
                    if (journal.AccountObject == null)
                    {
                        _messageBoxService.ShowWarning("Each Journal Entry must be associated with an Account.");
                        return false;
                    }

                    // Held lines still need an account but do not count toward the balance.
                    if (!journal.IsOnHold)
                    {
                        totalDebits += journal.Debit;
                        totalCredits += journal.Credit;
                    }
                }
            }

            // Any non-zero difference prompts the user, for example 100 of debits against 99.5 of
            // credits. Only an explicit No stops the save.
            if (totalDebits - totalCredits != 0)
            {
                if (_messageBoxService.ShowYesNo(string.Format("This batch does not balance.{0}"
                        + "Are you sure you wish to save it?", Environment.NewLine), CustomDialogIcons.Question) == CustomDialogResults.No)
                {
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// Resets both totals and adds each line through the setters, so each step raises change
        /// notifications for Debits, Credits and Variance. It walks the view's source collection:
        /// this is the rebuilt non-deleted collection, or the batch's own Journals when first
        /// loaded. Example: lines (100, 0), (0, 60) and a held (0, 40) give Debits 100, Credits 60
        /// and Variance 40.
        /// </summary>
        public void RecalculateVariance()
        {
            Debits = 0;
            Credits = 0;
            foreach (DOFinJournal journal in _journalsCollectionView.SourceCollection)
            {
                if (!journal.IsOnHold)
                {
                    Debits += journal.Debit;
                    Credits += journal.Credit;
                }
            }
        }

        List<DOFinJournal> GetJournalsToSave()
        {
            // Keeps lines with a non-zero Debit plus Credit, in list order, including held and
            // deleted lines; ToList means the result is never null.
            return CurrentJournalBatch.Journals.Where(x => x.Debit + x.Credit != 0).ToList();
        }

        #endregion

        #region IsValid

        public override bool IsValid
        {
            // A broken BatchCode rule makes the whole view model invalid, which blocks
            // ExecuteSaveCommand.
            get { return base.IsValid && DataWrapperHelper.AllValid(_cachedListOfDataWrappers); }
        }

        #endregion

        #region OnDispose

        /// <summary>
        /// Only Edit mode ends the editing broadcast and releases the lock that ExecuteEditCommand
        /// acquired on entering Edit.
        /// </summary>
        protected override void OnDispose()
        {
            //Clean up services
            base.OnDispose();

            if (CurrentViewMode == ViewMode.Edit)
            {
                Mediator.Instance.NotifyColleagues<bool>("Financial.JournalBatchEditingMessage ", false);

                // A failure to release the lock is logged instead of being rethrown, so disposal
                // still completes.
                try
                {
                    CurrentClientHelper.ClientAudit.ReleaseLockByType2(typeof(DOFinJournalBatch).FullName, CurrentJournalBatch.FinJournalBatchID, CurrentUserSession.User.UserID);
                }
                catch (Exception ex)
                {
                    ExceptionHelper.CheckExceptionType(ex, typeof(GlobalException));
                    CurrentClientHelper.ClientAudit.LogException(ex, EventCategory.UserInterface);
                }
            }
        }

        #endregion

        #region Command Functions

        #region SaveCommand

        bool CanExecuteSaveCommand
        {
            get
            {
                // Saving is available in Add and Edit modes.
                return CurrentViewMode != ViewMode.View;
            }
        }

        public SimpleCommand<object, object> SaveCommand
        {
            get;
            private set;
        }

        /// <summary>
        /// Steps run in order: form checks (which may prompt), wrapper validity, copy back, save,
        /// close the workspace, then notify the grids to refresh. If SaveJournalBatch throws, the
        /// workspace stays open and the error is shown and logged.
        /// </summary>
        void ExecuteSaveCommand()
        {
            try
            {
                if (ValidateForm() && IsValid)
                {
                    //Create Domain object
                    this.ConvertViewModelToDataModel();

                    //Insert/Update
                    CurrentClientHelper.ClientFinancial.SaveJournalBatch(this.CurrentJournalBatch);

                    CloseWorkSpaceCommand.Execute(true);

                    //Send a message to other view models to update their data 
                    Mediator.Instance.NotifyColleagues<bool>("Financial.JournalBatchGridUpdateMessage ", true);
                }
            }
            catch (Exception ex)
            {
                ExceptionHelper.CheckExceptionType(ex, typeof(GlobalException));
                _messageBoxService.ShowError(ex.Message);
                CurrentClientHelper.ClientAudit.LogException(ex, EventCategory.UserInterface);
            }
        }

        #endregion

        #region EditCommand

        bool CanExecuteEditCommand
        {
            get
            {
                // Edit is offered only from View mode and only when CanEditBatch is set.
                return CurrentViewMode == ViewMode.View && CanEditBatch;
            }
        }

        public SimpleCommand<object, object> EditCommand
        {
            get;
            private set;
        }

        /// <summary>
        /// From View mode it switches to Edit only if a lock on this batch's ID is acquired; from
        /// any other mode it goes straight back to View.
        /// </summary>
        void ExecuteEditCommand()
        {
            try
            {
                if (CurrentViewMode == ViewMode.View)
                {
                    if (CurrentJournalBatch != null && CurrentClientHelper.ClientAudit.AcquireLockByType2(typeof(DOFinJournalBatch).FullName, CurrentJournalBatch.FinJournalBatchID, false, true))
                    {
                        CurrentViewMode = ViewMode.Edit;
                    }
                }
                else
                {
                    CurrentViewMode = ViewMode.View;
                }
            }
            catch (Exception ex)
            {
                ExceptionHelper.CheckExceptionType(ex, typeof(GlobalException));
                _messageBoxService.ShowError(ex.Message);
                CurrentClientHelper.ClientAudit.LogException(ex, EventCategory.UserInterface);
            }
        }

        #endregion

        #region NewLineCommand

        bool CanExecuteNewLineCommand
        {
            get
            {
                return true;
            }
        }

        public SimpleCommand<object, object> NewLineCommand
        {
            get;
            private set;
        }

        /// <summary>
        /// Inserts a new line above the current row, copying that row's transaction date, or
        /// today's date when there is no usable row. Example: with three lines and row 1 current,
        /// the new line goes to index 1, the old rows 1 and 2 move to 2 and 3, and all four are
        /// renumbered 0 to 3.
        /// </summary>
        void ExecuteNewLineCommand()
        {
            try
            {
                DOFinJournal newJournal = CurrentClientHelper.ClientFinancial.CreateFinJournal(DateTime.Now, FinJournalSource.JournalBatch);

                // An empty view inserts at index 0. Otherwise the current position is used; when
                // it is -1, the bounds test below fails and the line is appended instead.
                int index = 0;
                if (!JournalsCollectionView.IsEmpty)
                {
                    index = JournalsCollectionView.CurrentPosition;
                }

                DateTime dateOfJournal = DateTime.Now.Date;
                if (CurrentJournalBatch.Journals != null && CurrentJournalBatch.Journals.Count > 0 && (JournalsCollectionView.CurrentPosition >= 0 && JournalsCollectionView.CurrentPosition < CurrentJournalBatch.Journals.Count))
                {
                    DOFinJournal currentJournal = CurrentJournalBatch.Journals[JournalsCollectionView.CurrentPosition];
                    if (currentJournal != null)
                    {
                        dateOfJournal = currentJournal.TransactionDate;
                    }
                }

                newJournal.BranchID = CurrentJournalBatch.Branch.LookupID;
                newJournal.TransactionDate = dateOfJournal;

                if (CurrentJournalBatch.Journals != null && (index >= 0 && index < CurrentJournalBatch.Journals.Count))
                {
                    CurrentJournalBatch.Journals.Insert(index, newJournal);
                }
                else
                {
                    CurrentJournalBatch.Journals.Add(newJournal);
                }

                // Every line, deleted ones included, is renumbered by list position, so sorting by
                // Sequence reproduces the list order.
                for (int i = 0; i < CurrentJournalBatch.Journals.Count; i++)
                {
                    CurrentJournalBatch.Journals[i].Sequence = Convert.ToDouble(i);
                }

                // The rebuilt view shows only non-deleted lines in Sequence order; the batch list
                // itself still holds the deleted saved lines.
                ObservableCollection<DOFinJournal> obsColl = new ObservableCollection<DOFinJournal>(CurrentJournalBatch.Journals.OrderBy(x => x.Sequence).ToList()
                    .Where(x => x.IsDeleted == false));

                JournalsCollectionView = CollectionViewSource.GetDefaultView(obsColl);
                // Runs after the setter has moved to row 0, and moves to the new line at its
                // insert position.
                JournalsCollectionView.MoveCurrentToPosition(index);

                // Deferred to ContextIdle on the current dispatcher, so the grid has processed the
                // new view before listeners are asked to start editing the AccountCode cell.
                Dispatcher.CurrentDispatcher.BeginInvoke(
                    new Action(() =>
                    {
                        Mediator.Instance.NotifyColleagues<string>(
                            "Financial.JournalLineEditCell",
                            "AccountCode");
                    }),
                    DispatcherPriority.ContextIdle,
                    null);

            }
            catch (Exception ex)
            {
                ExceptionHelper.CheckExceptionType(ex, typeof(GlobalException));
                _messageBoxService.ShowError(ex.Message);
                CurrentClientHelper.ClientAudit.LogException(ex, EventCategory.UserInterface);
            }
        }

        #endregion

        #region NewJournalCommand

        bool CanExecuteNewJournalCommand
        {
            get
            {
                return true;
            }
        }

        public SimpleCommand<object, object> NewJournalCommand
        {
            get;
            private set;
        }

        /// <summary>
        /// Appends a line after the last visible row with the last row's transaction date, then
        /// selects it. It is used on load and by RowEditEnded to keep a blank trailing row.
        /// </summary>
        void ExecuteNewJournalCommand()
        {
            try
            {
                DOFinJournal newJournal = CurrentClientHelper.ClientFinancial.CreateFinJournal(DateTime.Now, FinJournalSource.JournalBatch);

                JournalsCollectionView.MoveCurrentToLast();
                // After MoveCurrentToLast, pos is the visible row count. Example: three visible
                // rows give pos 3 and Sequence 3; an empty view sits at -1 and gives pos 0.
                int pos = this.JournalsCollectionView.CurrentPosition + 1;
                newJournal.Sequence = Convert.ToDouble(pos);

                // Lines from index pos onward are shifted up by one, so the new line's Sequence
                // sorts ahead of them.
                for (int i = pos; i < this.CurrentJournalBatch.Journals.Count; i++)
                {
                    DOFinJournal item = this.CurrentJournalBatch.Journals[i];
                    item.Sequence = item.Sequence + 1;
                }

                DateTime dateOfJournal = DateTime.Now.Date;
                // At this point the current row is the last visible one, so the new line copies
                // its date.
                if (CurrentJournalBatch.Journals != null && CurrentJournalBatch.Journals.Count > 0)
                {
                    DOFinJournal currentJournal = CurrentJournalBatch.Journals[JournalsCollectionView.CurrentPosition];
                    if (currentJournal != null)
                    {
                        dateOfJournal = currentJournal.TransactionDate;
                    }
                }

                newJournal.BranchID = CurrentJournalBatch.Branch.LookupID;
                newJournal.TransactionDate = dateOfJournal;

                CurrentJournalBatch.Journals.Insert(pos, newJournal);

                ObservableCollection<DOFinJournal> obsColl =
                    new ObservableCollection<DOFinJournal>(
                        CurrentJournalBatch.Journals
                        .OrderBy(x => x.Sequence).ToList()
                        .Where(x => x.IsDeleted == false));

                JournalsCollectionView = CollectionViewSource.GetDefaultView(obsColl);
                // Selects the new line so that the AccountCode edit requested below lands on it.
                JournalsCollectionView.MoveCurrentToLast();

                Dispatcher.CurrentDispatcher.BeginInvoke(
                        new Action(() =>
                        {
                            Mediator.Instance.NotifyColleagues<string>(
                                "Financial.JournalLineEditCell",
                                "AccountCode");
                        }),
                        DispatcherPriority.ContextIdle,
                        null);
            }
            catch (Exception ex)
            {
                ExceptionHelper.CheckExceptionType(ex, typeof(GlobalException));
                _messageBoxService.ShowError(ex.Message);
                CurrentClientHelper.ClientAudit.LogException(ex, EventCategory.UserInterface);
            }
        }

        #endregion

        #region DeleteJournalCommand

        bool CanExecuteDeleteJournalCommand
        {
            get
            {
                return SelectedJournal != null;
            }
        }

        public SimpleCommand<object, object> DeleteJournalCommand
        {
            get;
            private set;
        }

        /// <summary>
        /// After confirmation the selected line is flagged IsDeleted. An unsaved line (JournalID 0)
        /// is removed from the batch; a saved line is removed and reinserted at the same index, so
        /// it stays flagged for the save. Either way, the rebuilt view hides it and the setter
        /// recomputes the totals.
        /// </summary>
        void ExecuteDeleteJournalCommand()
        {
            try
            {
                if (_messageBoxService.ShowYesNo("Are you sure you wish to delete this line?", CustomDialogIcons.Question) == CustomDialogResults.Yes)
                {
                    if (CurrentJournalBatch.Journals.Contains(SelectedJournal))
                    {
                        SelectedJournal.IsDeleted = true;

                        int pos = CurrentJournalBatch.Journals.IndexOf(SelectedJournal);
                        CurrentJournalBatch.Journals.RemoveAt(pos);

                        if (SelectedJournal.JournalID != 0)
                        {
                            CurrentJournalBatch.Journals.Insert(pos, SelectedJournal);
                        }
                    }

                    // The view is rebuilt after any confirmed delete, and the setter then makes
                    // the first row current.
                    ObservableCollection<DOFinJournal> obsColl = new ObservableCollection<DOFinJournal>(CurrentJournalBatch.Journals.OrderBy(x => x.Sequence).ToList()
                        .Where(x => x.IsDeleted == false));

                    JournalsCollectionView = CollectionViewSource.GetDefaultView(obsColl);
                }
            }
            catch (Exception ex)
            {
                ExceptionHelper.CheckExceptionType(ex, typeof(GlobalException));
                _messageBoxService.ShowError(ex.Message);
                CurrentClientHelper.ClientAudit.LogException(ex, EventCategory.UserInterface);
            }
        }

        #endregion

        #region DuplicateJournalCommand

        bool CanExecuteDuplicateJournalCommand
        {
            get
            {
                return SelectedJournal != null;
            }
        }

        public SimpleCommand<object, object> DuplicateJournalCommand
        {
            get;
            private set;
        }

        /// <summary>
        /// Deep-clones the selected line and clears its identity, audit, version and posting
        /// fields, so it is saved as a new line.
        /// </summary>
        void ExecuteDuplicateJournalCommand()
        {
            try
            {
                DOFinJournal newEntry = SelectedJournal.DeepClone();
                newEntry.CreatedDate = GlobalConstants.MinimumDate;
                newEntry.UpdatedDate = GlobalConstants.MinimumDate;
                newEntry.CreatedBy = 0;
                newEntry.UpdatedBy = 0;
                newEntry.JournalID = 0;
                newEntry.Version = 0;

                newEntry.DatePosted = GlobalConstants.MinimumDate;

                // The copy goes right after the current row. Example: Sequences 0, 1, 2 with row 1
                // current give pos 2; the line at index 2 becomes 3 and the clone keeps Sequence
                // 1. Because OrderBy is stable and the clone is inserted after the original, it
                // sorts directly after it.
                int pos = JournalsCollectionView.CurrentPosition + 1;
                for (int i = pos; i < this.CurrentJournalBatch.Journals.Count; i++)
                {
                    DOFinJournal item = this.CurrentJournalBatch.Journals[i];
                    item.Sequence = item.Sequence + 1;
                }

                CurrentJournalBatch.Journals.Insert(pos, newEntry);
                SelectedJournal = newEntry;

                ObservableCollection<DOFinJournal> obsColl = new ObservableCollection<DOFinJournal>(CurrentJournalBatch.Journals.OrderBy(x => x.Sequence).ToList()
                    .Where(x => x.IsDeleted == false));

                JournalsCollectionView = CollectionViewSource.GetDefaultView(obsColl);
                // Overrides the setter's move to row 0 so that the duplicate becomes the current
                // row.
                JournalsCollectionView.MoveCurrentTo(newEntry);

                RecalculateVariance();
            }
            catch (Exception ex)
            {
                ExceptionHelper.CheckExceptionType(ex, typeof(GlobalException));
                _messageBoxService.ShowError(ex.Message);
                CurrentClientHelper.ClientAudit.LogException(ex, EventCategory.UserInterface);
            }
        }

        #endregion

        #region HoldJournalsCommand

        bool CanExecuteHoldJournalsCommand
        {
            get
            {
                return SelectedJournals != null && SelectedJournals.Count > 0;
            }
        }

        public SimpleCommand<object, object> HoldJournalsCommand
        {
            get;
            private set;
        }

        /// <summary>
        /// Toggles IsOnHold on each selected line, matching it to a row in the current view by
        /// GetHashCode and stopping at the first match; the totals are then recomputed. Example:
        /// selecting one held and one unheld row swaps both.
        /// </summary>
        void ExecuteHoldJournalsCommand()
        {
            try
            {
                foreach (DOFinJournal chosenJournal in SelectedJournals)
                {
                    foreach (DOFinJournal journal in JournalsCollectionView)
                    {
                        if (chosenJournal.GetHashCode() == journal.GetHashCode())
                        {
                            journal.IsOnHold = !journal.IsOnHold;
                            break;
                        }
                    }
                }

                RecalculateVariance();
            }
            catch (Exception ex)
            {
                ExceptionHelper.CheckExceptionType(ex, typeof(GlobalException));
                _messageBoxService.ShowError(ex.Message);
                CurrentClientHelper.ClientAudit.LogException(ex, EventCategory.UserInterface);
            }
        }

        #endregion

        #region HoldJournalsRangeCommand

        bool CanExecuteHoldJournalsRangeCommand
        {
            get
            {
                return true;
            }
        }

        public SimpleCommand<object, object> HoldJournalsRangeCommand
        {
            get;
            private set;
        }

        void ExecuteHoldJournalsRangeCommand()
        {
            try
            {
                // The new flag value is applied to every line in range rather than each line being
                // toggled individually.
                this.Hold = !Hold;

                foreach (DOFinJournal journal in JournalsCollectionView)
                {
                    // The range is inclusive and compares dates only. Example: with an end of the
                    // 31st, a line dated the 31st at 17:00 is included.
                    if (journal.TransactionDate.Date >= StartRangeDate.Date && journal.TransactionDate.Date <= EndRangeDate.Date)
                    {
                        journal.IsOnHold = _hold;
                    }
                }

                RecalculateVariance();
            }
            catch (Exception ex)
            {
                ExceptionHelper.CheckExceptionType(ex, typeof(GlobalException));
                _messageBoxService.ShowError(ex.Message);
                CurrentClientHelper.ClientAudit.LogException(ex, EventCategory.UserInterface);
            }
        }

        #endregion

        #region SelectedJournalsChangedCommand

        bool CanExecuteSelectedJournalsChangedCommand
        {
            get
            {
                return true;
            }
        }

        public SimpleCommand<object, object> SelectedJournalsChangedCommand { get; private set; }

        /// <summary>
        /// Takes the grid's current multi-selection from the event arguments' CommandParameter; it
        /// becomes what HoldJournalsCommand acts on.
        /// </summary>
        void ExecuteSelectedJournalsChangedCommand(object args)
        {
            try
            {
                this.SelectedJournals = (args as EventToCommandArgs).CommandParameter as ObservableCollection<object>;
            }
            catch (Exception ex)
            {
                ExceptionHelper.CheckExceptionType(ex, typeof(GlobalException));
                _messageBoxService.ShowError(ex.Message);
                CurrentClientHelper.ClientAudit.LogException(ex, EventCategory.UserInterface);
            }
        }

        #endregion

        #region CellEndEditCommand 

        bool CanExecuteCellEndEditCommand
        {
            get
            {
                return true;
            }
        }

        public SimpleCommand<object, object> CellEndEditCommand { get; private set; }

        void ExecuteCellEndEditCommand()
        {
            try
            {
                System.Console.WriteLine();
            }
            catch (Exception ex)
            {
                ExceptionHelper.CheckExceptionType(ex, typeof(GlobalException));
                _messageBoxService.ShowError(ex.Message);
                CurrentClientHelper.ClientAudit.LogException(ex, EventCategory.UserInterface);
            }
        }

        #endregion

        #region RowEditEndedCommand

        bool CanExecuteRowEditEndedCommand
        {
            get
            {
                return true;
            }
        }

        public SimpleCommand<object, object> RowEditEndedCommand { get; private set; }

        /// <summary>
        /// Appends a blank line when the edited row is the last one and has a non-zero amount, so
        /// entry can continue. Example: four lines, finishing row 3 with a Debit of 25 adds a
        /// fifth. A zero-amount last row adds nothing, so repeated edits do not stack up blank
        /// rows.
        /// </summary>
        void ExecuteRowEditEndedCommand()
        {
            try
            {
                if (JournalsCollectionView.CurrentPosition == CurrentJournalBatch.Journals.Count - 1 &&
                    ((JournalsCollectionView.CurrentItem as DOFinJournal).Debit + (JournalsCollectionView.CurrentItem as DOFinJournal).Credit != 0))
                {
                    NewJournalCommand.Execute(true);
                }
            }
            catch (Exception ex)
            {
                ExceptionHelper.CheckExceptionType(ex, typeof(GlobalException));
                _messageBoxService.ShowError(ex.Message);
                CurrentClientHelper.ClientAudit.LogException(ex, EventCategory.UserInterface);
            }
        }

        #endregion
        
        #endregion

        #region Mediator

        /// <summary>
        /// Handles reorder messages whose sender has already changed Sequence values. Any pending
        /// grid edit is committed before the view is replaced, so typed values reach the line
        /// objects. The view is then rebuilt in the new order, and the moved object is made current
        /// and selected again.
        /// </summary>
        [MediatorMessageSink("Financial.JournalBatchEntryReorder")]
        void Financial_ReorderJournalBatchEntryMessageSink(IDOSequence seqObject)
        {
            IEditableCollectionView editable = JournalsCollectionView as IEditableCollectionView;
            if (editable != null)
            {
                editable.CommitEdit();
            }

            JournalsCollectionView = CollectionViewSource.GetDefaultView(new ObservableCollection<DOFinJournal>(CurrentJournalBatch.Journals.OrderBy(x => x.Sequence)
                .Where(x => x.IsDeleted == false)));
            JournalsCollectionView.MoveCurrentTo(seqObject);

            SelectedJournal = seqObject as DOFinJournal;
        }

        #endregion
    }
}
