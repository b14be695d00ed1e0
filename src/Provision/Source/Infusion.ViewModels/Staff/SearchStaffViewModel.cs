#region Directives

using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.ComponentModel.Composition;
using System.Linq;
using System.Windows.Data;
using Cinch;
using Infusion.BFProxy;
using Infusion.CommonUtilities;
using Infusion.CommonUtilities.Exceptions;
using Infusion.CommonUtilities.Helpers;
using Infusion.DataObjects;
using Infusion.DataObjects.Staff;
using Infusion.ViewModels.Helpers;
using MEFedMVVM.ViewModelLocator;
using System.Collections.ObjectModel;
using Infusion.DataObjects.Common;
using System.Diagnostics;

#endregion Directives

namespace Infusion.ViewModels
{
    /// <summary>
    /// The view locator resolves this view model by the name string given here, so renaming the
    /// class does not change how it is found, but changing the string does.
    /// </summary>
    [ExportViewModel("SearchStaffViewModel", true)]
    public class SearchStaffViewModel : InfViewModelBase
    {
        public SearchStaffViewModel()
        {
            IsFloat = false;
            CanFloat = false;
            this.DisplayName = "Staff Members";
            // This has to run before anything touches _bgWorker. LazyFetchStaff, the
            // IncludeInactive setter and the refresh message sink all call RunBackgroundTask on it
            // with no null check of their own.
            this.SetUpBackgroundWorker();
            DoSearchCommand =
                new SimpleCommand<object, object>(this.ExecuteDoSearchCommand);
            EditStaffCommand =
                new SimpleCommand<object, object>(x => CanExecuteEditStaffCommand,
                    this.ExecuteEditStaffCommand);
            ViewStaffCommand =
                new SimpleCommand<object, object>(x => CanExecuteViewStaffCommand,
                    this.ExecuteViewStaffCommand);
            AdvancedFilterCommand =
                new SimpleCommand<object, object>(this.ExecuteAdvancedFilterCommand);
            DuplicateStaffMemberCommand =
                new SimpleCommand<object, object>(x => CanExecuteDuplicateStaffMemberCommand,
                 this.ExecuteDuplicateStaffMemberCommand);
            AddStaffCommand =
                new SimpleCommand<object, object>(x => CanExecuteAddStaffCommand,
                this.ExecuteAddStaffCommand);

            DoubleClickCommand =
                new SimpleCommand<object, object>(x => CanExecuteDoubleClickCommand, this.ExecuteDoubleClickCommand);
            EmailPersonalCommand =
             new SimpleCommand<object, object>(x => CanExecuteEmailPersonalCommand, this.ExecuteEmailPersonalCommand);
            EmailBusinessCommand =
              new SimpleCommand<object, object>(x => CanExecuteEmailBusinessCommand, this.ExecuteEmailBusinessCommand);
            DeleteStaffMemberCommand =
              new SimpleCommand<object, object>(x => CanExecuteDeleteStaffMemberCommand, x=> ExecuteDeleteStaffMemberCommand());
            RefreshGridCommand =
             new SimpleCommand<object, object>(x => CanExecuteRefreshGridCommand, x => ExecuteRefreshGridCommand());
            // The worker must already exist here, so SetUpBackgroundWorker has to stay above this
            // call. The first grid load starts as soon as the view model is built.
            LazyFetchStaff();
        }

        BackgroundTaskManager<ObservableCollection<DOStaffResult>, List<DOStaffResult>> _bgWorker;

        public override InfusionModules CurrentModule
        {
            get
            {
                return Infusion.CommonUtilities.InfusionModules.STAFF;
            }
        }

        #region Commands

        #region DoSearchCommand

        /// <summary>
        ///     Gets the DoSearchCommand command.
        /// </summary>
        public SimpleCommand<object, object> DoSearchCommand
        {
            get;
            private set;
        }

        /// <summary>
        ///     Method to invoke when the DoSearchCommand command is executed.
        /// </summary>
        /// <param name="parameter">The parameter to use with the method.</param>
        private void ExecuteDoSearchCommand(object args)
        {
        }

        #endregion DoSearchCommand

        #region EditStaffCommand
        /// <summary>
        ///     Gets the EditStaffCommand command.
        /// </summary>
        public SimpleCommand<object, object> EditStaffCommand
        {
            get;
            private set;
        }

        /// <summary>
        ///     Method to check whether the EditStaffCommand command can be executed.
        /// </summary>
        /// <param name="parameter">The parameter to use with the method.</param>
        /// <returns>true if the command can be executed; otherwise false.</returns>
        private bool CanExecuteEditStaffCommand
        {
            get
            {
                // Editing needs a selected row and no edit already in progress. CanEditStaff is
                // switched off while Staff.EditingMessage reports an open edit.
                return SelectedStaffResult != null && CanEditStaff;
            }
        }

        /// <summary>
        ///     Method to invoke when the EditStaffCommand command is executed.
        /// </summary>
        /// <param name="parameter">The parameter to use with the method.</param>
        private void ExecuteEditStaffCommand(object args)
        {
            try
            {
                // The selected row is only a DOStaffResult search result. The full DOStaffMember
                // is fetched by ID before it is sent to the editor.
                DOStaffMember staffMember =
                    CurrentClientHelper.ClientStaff.GetStaffMember(SelectedStaffResult.StaffMemberID);
                Mediator.Instance.NotifyColleagues<DOStaffMember>("Staff.EditMessage", staffMember);
            }
            catch (Exception _exp)
            {
                ExceptionHelper.CheckExceptionType(_exp, typeof(GlobalException));
                CurrentClientHelper.ClientAudit.LogException(_exp, EventCategory.Shell);
                _messageBoxService.ShowError("There was a problem editing the staff member.");
            }
        }

        #endregion EditStaffCommand

        #region ViewStaffCommand
        /// <summary>
        ///     Gets the ViewStaffCommand command.
        /// </summary>
        public SimpleCommand<object, object> ViewStaffCommand
        {
            get;
            private set;
        }

        /// <summary>
        ///     Method to check whether the ViewStaffCommand command can be executed.
        /// </summary>
        /// <param name="parameter">The parameter to use with the method.</param>
        /// <returns>true if the command can be executed; otherwise false.</returns>
        private bool CanExecuteViewStaffCommand
        {
            get
            {
                return SelectedStaffResult != null;
            }
        }

        /// <summary>
        ///     Method to invoke when the ViewStaffCommand command is executed.
        /// </summary>
        /// <param name="parameter">The parameter to use with the method.</param>
        private void ExecuteViewStaffCommand(object args)
        {
            try
            {
                if (SelectedStaffResult != null)
                {
                    // The selection is checked again here because the double-click path calls
                    // Execute directly. The full record is fetched by ID, as for editing.
                    DOStaffMember staffMember =
                        CurrentClientHelper.ClientStaff.GetStaffMember(SelectedStaffResult.StaffMemberID);
                    Mediator.Instance.NotifyColleagues<DOStaffMember>("Staff.ViewMessage", staffMember);
                }
            }
            catch (Exception _exp)
            {
                ExceptionHelper.CheckExceptionType(_exp, typeof(GlobalException));
                CurrentClientHelper.ClientAudit.LogException(_exp, EventCategory.Shell);
                _messageBoxService.ShowError("There was a problem viewing the staff member.");
            }
        }

        #endregion ViewStaffCommand

        #region AdvancedFilterCommand

        /// <summary>
        ///     Gets the AdvancedFilterCommand command.
        /// </summary>
        public SimpleCommand<object, object> AdvancedFilterCommand
        {
            get;
            private set;
        }

        /// <summary>
        ///     Method to invoke when the AdvancedFilterCommand command is executed.
        /// </summary>
        /// <param name="parameter">The parameter to use with the method.</param>
        private void ExecuteAdvancedFilterCommand(object args)
        {
            // This only flips the flag; nothing in this class reads it.
            AdvancedFilter = !AdvancedFilter;
        }

        #endregion AdvancedFilterCommand

        #region DuplicateStaffMemberCommand

        /// <summary>
        ///     Gets the DuplicateStaffMemberCommand command.
        /// </summary>
        private bool CanExecuteDuplicateStaffMemberCommand
        {
            get
            {
                return SelectedStaffResult != null;
            }
        }

        public SimpleCommand<object, object> DuplicateStaffMemberCommand
        {
            get;
            private set;
        }


        /// <summary>
        ///     Method to invoke when the DuplicateStaffMemberCommand command is executed.
        /// </summary>
        /// <param name="parameter">The parameter to use with the method.</param>
        private void ExecuteDuplicateStaffMemberCommand(object args)
        {
            try
            {
                // Only the ID is sent. Whatever handles Staff.DuplicateMessage has to load the
                // record itself.
                Mediator.Instance.NotifyColleagues<int>("Staff.DuplicateMessage", SelectedStaffResult.StaffMemberID);
            }
            catch (Exception _exp)
            {
                ExceptionHelper.CheckExceptionType(_exp, typeof(GlobalException));
                CurrentClientHelper.ClientAudit.LogException(_exp, EventCategory.Shell);
                _messageBoxService.ShowError(_exp.Message);
            }
        }

        #endregion DuplicateStaffMemberCommand

        #region AddStaffCommand

        /// <summary>
        ///     Gets the AddStaffCommand command.
        /// </summary>
        public SimpleCommand<object, object> AddStaffCommand
        {
            get;
            private set;
        }

        /// <summary>
        ///     Method to check whether the AddStaffCommand command can be executed.
        /// </summary>
        /// <param name="parameter">The parameter to use with the method.</param>
        /// <returns>true if the command can be executed; otherwise false.</returns>
        private bool CanExecuteAddStaffCommand
        {
            get
            {
                return true;
            }
        }

        /// <summary>
        ///     Method to invoke when the AddStaffCommand command is executed.
        /// </summary>
        /// <param name="parameter">The parameter to use with the method.</param>
        private void ExecuteAddStaffCommand(object args)
        {
            try
            {
                // The payload is always true.
                Mediator.Instance.NotifyColleagues<bool>("Staff.AddMessage", true);
            }
            catch (Exception _exp)
            {
                ExceptionHelper.CheckExceptionType(_exp, typeof(GlobalException));
                CurrentClientHelper.ClientAudit.LogException(_exp, EventCategory.Shell);
                _messageBoxService.ShowError(_exp.Message);
            }
        }

        #endregion AddStaffCommand

        /// <summary>
        /// DoubleClick command
        /// </summary>
        private bool CanExecuteDoubleClickCommand
        {
            get
            {
                return true;
            }
        }

        public SimpleCommand<object, object> DoubleClickCommand
        {
            get;
            private set;
        }

        private void ExecuteDoubleClickCommand(object args)
        {
            try
            {
                
                // Outside lookup mode, a double-click runs the view path. ExecuteViewStaffCommand
                // checks for a selection itself, so with nothing selected it does nothing. In
                // lookup mode, the message carries this instance's hash code to identify which
                // lookup it comes from.
                if (_isLookupGrid == false)
                {
                    ViewStaffCommand.Execute(true);
                }
                else
                {
                    //Send off a message indictaing that lookup closed and 
                    //nudge fire the message
                    Mediator.Instance.NotifyColleagues<int>("Common.CloseEntityLookupViewMessage ", this.GetHashCode());
                }

            }
            catch (Exception _exp)
            {
                ExceptionHelper.CheckExceptionType(_exp, typeof(GlobalException));
                CurrentClientHelper.ClientAudit.LogException(_exp, EventCategory.Shell);
                _messageBoxService.ShowError(_exp.Message);
            }
        }

        #region EmailPersonal
        /// <summary>
        /// EmailPersonal command
        /// </summary>
        private bool CanExecuteEmailPersonalCommand
        {
            get
            {
                // A blank or whitespace-only address keeps the command disabled, as does having no
                // selection.
                return SelectedStaffResult != null && !string.IsNullOrWhiteSpace(SelectedStaffResult.EmailPersonal);
            }
        }

        public SimpleCommand<object, object> EmailPersonalCommand
        {
            get;
            private set;
        }

        private void ExecuteEmailPersonalCommand(object args)
        {
            try
            {
                // CanExecute guarantees a non-blank address. The string is started through the
                // shell, which hands the mailto link to the default mail handler.
                Process.Start(new ProcessStartInfo("mailto://" + SelectedStaffResult.EmailPersonal));
            }
            catch (Exception ex)
            {
                ExceptionHelper.CheckExceptionType(ex, typeof(GlobalException));
                _messageBoxService.ShowError(ex.Message);
                CurrentClientHelper.ClientAudit.LogException(ex, EventCategory.Shell);
            }
        }
        #endregion

        #region EmailBusiness
        /// <summary>
        /// EmailBusiness command
        /// </summary>
        private bool CanExecuteEmailBusinessCommand
        {
            get
            {
                return SelectedStaffResult != null && !string.IsNullOrWhiteSpace(SelectedStaffResult.EmailBusiness);
            }
        }

        public SimpleCommand<object, object> EmailBusinessCommand
        {
            get;
            private set;
        }

        private void ExecuteEmailBusinessCommand(object args)
        {
            try
            {
                // This follows the same rules as the personal address, using the business address
                // instead.
                Process.Start(new ProcessStartInfo("mailto://" + SelectedStaffResult.EmailBusiness));
            }
            catch (Exception ex)
            {
                ExceptionHelper.CheckExceptionType(ex, typeof(GlobalException));
                _messageBoxService.ShowError(ex.Message);
                CurrentClientHelper.ClientAudit.LogException(ex, EventCategory.Shell);
            }
        }
        #endregion

        #region DeleteStaffMemberCommand
        /// <summary>
        /// DeleteStaffMember command
        /// </summary>
        private bool CanExecuteDeleteStaffMemberCommand
        {
            get
            {
                return SelectedStaffResult != null;
            }
        }

        public SimpleCommand<object, object> DeleteStaffMemberCommand
        {
            get;
            private set;
        }

        private void ExecuteDeleteStaffMemberCommand()
        {

            try
            {
                // Nothing is changed unless the answer is Yes. The prompt uses the code and names
                // from the grid row.
                if (_messageBoxService.ShowYesNo(string.Format("Are you sure you want to delete the staff member {0} - {1} {2}?", SelectedStaffResult.StaffCode
                    , SelectedStaffResult.FirstName, SelectedStaffResult.LastName), CustomDialogIcons.Question) == CustomDialogResults.Yes)
                {
                    //Since we are saving first name, last name entirely from the ContactDetail object
                    //across to the staffmember object, we can't just update the staffmember object similar to the add scenario
                    //we will fetch the complete staff member, update the deleted property and save the whole thing.
                    //which is the same as saving from the edit window, no biggie!
                    var staffMember = CurrentClientHelper.ClientStaff.GetStaffMember(SelectedStaffResult.StaffMemberID);

                    // This is a soft delete. The full record is flagged deleted and inactive and
                    // then saved back whole; nothing is removed.
                    staffMember.IsDeleted = true;
                    staffMember.IsActive = false;
                    if (staffMember.User != null)
                    {
                        staffMember.User.IsDeleted = true;
                        //We still keep the user active, because we just delete the user, we don't remove the security privileges
                        //so it's better to keep the user active, this property is used to check if the user is active at login.
                        staffMember.User.IsActive = true;
                    }
                    // The save comes before the audit entry and the notification. An exception
                    // from either of those is shown as an error even though the deletion is
                    // already stored.
                    CurrentClientHelper.ClientStaff.SaveStaffMember(staffMember);
                    // {0} is a line break. With staff code S1 and names A and B, the text is
                    // "Staff Member Deleted ", two line breaks, "Staff Code: S1", a break, "First
                    // Name: A", a break, "Last Name:B". The names come from ContactDetail of the
                    // fetched record, not from the grid row.
                    CurrentClientHelper.ClientAudit.LogEvent(EventLogEntryTypeInfusion.Information, EventCategory.StaffModule, "Staff Member Deleted",
                        string.Format("Staff Member Deleted {0}{0} Staff Code: {1}{0}First Name: {2}{0}Last Name:{3}", Environment.NewLine, staffMember.StaffCode,
                        staffMember.ContactDetail.FirstName, staffMember.ContactDetail.LastName));
                    // This tells listeners the staff data changed; the bool carries no meaning.
                    Mediator.Instance.NotifyColleagues<bool>("Staff.StaffMemberSaved", true); //Dummy parameter
                }
            }
            catch (Exception ex)
            {
                ExceptionHelper.CheckExceptionType(ex, typeof(GlobalException));
                _messageBoxService.ShowError(ex.Message);
                CurrentClientHelper.ClientAudit.LogException(ex, EventCategory.Shell);
            }
        }

        #endregion

        #region RefreshGridCommand
        /// <summary>
        /// RefreshGrid command
        /// </summary>
        private bool CanExecuteRefreshGridCommand
        {
            get
            {
                return true;
            }
        }

        public SimpleCommand<object, object> RefreshGridCommand
        {
            get;
            private set;
        }

        private void ExecuteRefreshGridCommand()
        {
            try
            {
                // LazyFetchStaff already catches and logs its own failures, so this handler only
                // covers anything raised outside that call.
                LazyFetchStaff();
            }
            catch (Exception _exp)
            {
                ExceptionHelper.CheckExceptionType(_exp, typeof(GlobalException));
                _messageBoxService.ShowError(_exp.Message);
                CurrentClientHelper.ClientAudit.LogException(_exp, EventCategory.Shell);
            }
        }
        #endregion
        #endregion Commands

        #region Memebers and Properties

        #region IsLoading

        /// <summary>
        ///     Used to bind resourceMessageView's busy indicator's IsBusy property to
        ///     this field.
        ///     This has no impact on the data operations, just for showing progress to user.
        /// </summary>
        private bool _isLoading = true;

        public static readonly PropertyChangedEventArgs _isLoadingEventArgs =
            ObservableHelper.CreateArgs<SearchStaffViewModel>(x => x.IsLoading);

        /// <summary>
        ///     Gets the field to bind resourceMessageView's busy indicator control.
        /// </summary>
        /// <returns></returns>
        public bool IsLoading
        {
            get
            {
                return _isLoading;
            }
            set
            {
                // Equal values are ignored, so the busy indicator is only notified on a real
                // change.
                if (_isLoading == value) return;
                _isLoading = value;
                NotifyPropertyChanged(_isLoadingEventArgs);
            }
        }

        #endregion IsLoading

        #region CanEditStaffProperty

        /// <summary>
        ///     The can edit staff field.
        /// </summary>
        private bool _canEditStaff = true;

        public static readonly PropertyChangedEventArgs _canEditStaffEventArgs =
            ObservableHelper.CreateArgs<SearchStaffViewModel>(x => x.CanEditStaff);

        /// <summary>
        ///     Gets or sets a value indicating whether can edit staff.
        /// </summary>
        /// <returns>can edit staff value </returns>
        public bool CanEditStaff
        {
            get
            {
                return _canEditStaff;
            }
            set
            {
                if (_canEditStaff == value) return;
                _canEditStaff = value;
                NotifyPropertyChanged(_canEditStaffEventArgs);
            }
        }

        #endregion CanEditStaffProperty

        #region MatchedStaffPropery

        /// <summary>
        ///     The matched staff field.
        /// </summary>
        private ObservableCollection<DOStaffResult> _matchedStaff = new ObservableCollection<DOStaffResult>();

        public static readonly PropertyChangedEventArgs _matchedStaffEventArgs =
            ObservableHelper.CreateArgs<SearchStaffViewModel>(x => x.MatchedStaff);

        /// <summary>
        ///     Gets or sets the matched staff.
        /// </summary>
        /// <returns>system users matched by the search</returns>
        public ObservableCollection<DOStaffResult> MatchedStaff
        {
            get
            {
                return _matchedStaff;
            }
            set
            {
                _matchedStaff = value;
                NotifyPropertyChanged(_matchedStaffEventArgs);
                // There is no equality check above, so every assignment raises the change and
                // moves the grid onto the default view of the new collection. GetDefaultView
                // returns the single view WPF keeps for each collection instance.
                CollectionViewStaff = CollectionViewSource.GetDefaultView(_matchedStaff);
            }
        }

        #endregion MatchedStaffPropery

        #region CollectionViewStaff

        private ICollectionView _collectionViewStaff;

        //Add a static instance of IPropertyChanged fro the property
        public static readonly PropertyChangedEventArgs _collectionViewStaffEventArgs =
            ObservableHelper.CreateArgs<SearchStaffViewModel>(x => x.CollectionViewStaff);

        /// <summary>
        ///     Gets or sets the collectionview source for system user view model
        /// </summary>
        /// <returns>staff collection view</returns>
        public ICollectionView CollectionViewStaff
        {
            get
            {
                // The view is built through the setter on first read, so that first read also
                // raises PropertyChanged for this property.
                if (_collectionViewStaff == null)
                {
                    CollectionViewStaff = CollectionViewSource.GetDefaultView(_matchedStaff);
                }
                return _collectionViewStaff;
            }
            set
            {
                if (_collectionViewStaff == value) return;
                _collectionViewStaff = value;
                NotifyPropertyChanged(_collectionViewStaffEventArgs);
            }
        }

        #endregion CollectionViewStaff

        #region SelectedStaffResult

        /// <summary>
        ///     The selected staff result field.
        /// </summary>
        private DOStaffResult _selectedStaffResult;

        //Add a static instance of IPropertyChanged fro the property
        public static readonly PropertyChangedEventArgs _currentStaffEventArgs =
            ObservableHelper.CreateArgs<SearchStaffViewModel>(x => x.SelectedStaffResult);

        /// <summary>
        ///     Gets or sets the current system uam user.
        /// </summary>
        /// <returns></returns>
        public DOStaffResult SelectedStaffResult
        {
            get
            {
                return _selectedStaffResult;
            }
            set
            {
                // Change is by reference, so selecting the same row object again raises nothing.
                if (_selectedStaffResult == value) return;
                _selectedStaffResult = value;
                NotifyPropertyChanged(_currentStaffEventArgs);
            }
        }

        #endregion CurrentStaff

        #region AvailableViews

        /// <summary>
        ///     The available views field.
        /// </summary>
        private List<string> _availableViews;

        public static readonly PropertyChangedEventArgs _availableViewsEventArgs =
            ObservableHelper.CreateArgs<SearchStaffViewModel>(x => x.AvailableViews);

        /// <summary>
        ///     Gets or sets the available view names from the configuration.
        /// </summary>
        /// <returns>available view values</returns>
        public List<string> AvailableViews
        {
            get
            {
                return _availableViews;
            }
            set
            {
                if (_availableViews == value) return;
                _availableViews = value;
                NotifyPropertyChanged(_availableViewsEventArgs);
            }
        }

        #endregion AvailableViews

        #region AdvancedFilter

        /// <summary>
        ///     The advanced filter field.
        /// </summary>
        private bool _advancedFilter;

        public static readonly PropertyChangedEventArgs _advancedFilterEventArgs =
            ObservableHelper.CreateArgs<SearchStaffViewModel>(x => x.AdvancedFilter);

        /// <summary>
        ///     Gets or sets a value indicating whether advanced filter.
        /// </summary>
        /// <returns> value indicating whether advanced filter</returns>
        public bool AdvancedFilter
        {
            get
            {
                return _advancedFilter;
            }
            set
            {
                if (_advancedFilter == value) return;
                _advancedFilter = value;
                NotifyPropertyChanged(_advancedFilterEventArgs);
            }
        }

        #endregion AdvancedFilter

        #region CurrentFilterText

        /// <summary>
        ///     The current filter text field.
        /// </summary>
        private string _currentFilterText;

        public static readonly PropertyChangedEventArgs _currentFilterTextEventArgs =
            ObservableHelper.CreateArgs<SearchStaffViewModel>(x => x.CurrentFilterText);

        /// <summary>
        ///     Gets or sets the info about the current filter
        /// </summary>
        /// <returns>value for current filter</returns>
        public string CurrentFilterText
        {
            get
            {
                return _currentFilterText;
            }
            set
            {
                if (_currentFilterText == value) return;
                _currentFilterText = value;
                NotifyPropertyChanged(_currentFilterTextEventArgs);
            }
        }

        #endregion CurrentFilterText


        #region IsLookupGrid

        /// <summary>
        ///     The is lookup grid field.
        /// </summary>
        private bool _isLookupGrid;

        public static readonly PropertyChangedEventArgs _isLookupGridEventArgs =
            ObservableHelper.CreateArgs<SearchStaffViewModel>(x => x.IsLookupGrid);

        /// <summary>
        ///     Gets or sets a value indicating whether a system manager listing is used only as a lookup.
        /// </summary>
        public bool IsLookupGrid
        {
            get
            {
                return _isLookupGrid;
            }
            set
            {
                if (_isLookupGrid == value) return;
                _isLookupGrid = value;
                NotifyPropertyChanged(_isLookupGridEventArgs);
            }
        }

        #endregion IsLookupGrid

        #region IncludeInactive

        /// <summary>
        ///     The IncludeInactive field.
        /// </summary>
        private bool _includeInactive;

        public static readonly PropertyChangedEventArgs _includeInactiveEventArgs =
            ObservableHelper.CreateArgs<SearchStaffViewModel>(x => x.IncludeInactive);

        /// <summary>
        ///     Gets or sets a value indicating whether to include inactive member in the grid.
        /// </summary>
        public bool IncludeInactive
        {
            get
            {
                return _includeInactive;
            }
            set
            {
                if (_includeInactive == value) return;
                _includeInactive = value;
                NotifyPropertyChanged(_includeInactiveEventArgs);

                //Need to fetch data on change of the filters
                _bgWorker.RunBackgroundTask();
            }
        }

        #endregion IncludeInactive

        #region CustomFieldSource

        private IList<DOCustomField> _customFieldSource;

        public static readonly PropertyChangedEventArgs _customFieldSourceEventArgs =
            ObservableHelper.CreateArgs<SearchFixedAssetViewModel>(x => x.CustomFieldSource);

        public IList<DOCustomField> CustomFieldSource
        {
            get
            {
                if (_customFieldSource == null)
                {
                    // The fields are loaded on first read and cached. If the call returns null, it
                    // is made again on the next read. Assigning the property replaces the cache
                    // without any fetch.
                    _customFieldSource =
                       CurrentClientHelper.ClientCustomField.GetCustomFieldsDisplayable(InfusionEntity.STAFF);
                }
                return _customFieldSource;
            }
            set
            {
                if (_customFieldSource == value)
                    return;

                _customFieldSource = value;
                NotifyPropertyChanged(_customFieldSourceEventArgs);
            }
        }

        #endregion CustomFieldSource

        #endregion Memebers and Properties

        #region Messages

        /// <summary>
        /// Asyncronous listener for editing staff
        /// </summary>
        /// <param name="isEditing">if set to <c>true</c> [is editing].</param>
        [MediatorMessageSink("Staff.EditingMessage")]
        private void EditingStaffMemberMessageSink(bool isEditing)
        {
            // While an edit is reported open, the Edit command is disabled. A false message
            // enables it again.
            CanEditStaff = !isEditing;
        }

        /// <summary>
        /// Refresh the staff member list
        /// </summary>
        /// <param name="dummy"></param>
        [MediatorMessageSink("Staff.RefreshStaffGrid")]
        private void RefreshStaffGridMessageSink(bool dummy)
        {
            // This calls the worker directly rather than through LazyFetchStaff, so a failure to
            // start the task is not caught here.
            _bgWorker.RunBackgroundTask();
        }

        #endregion Messages

        #region Helpers

        /// <summary>
        /// Fetch data in a lazy mode
        /// </summary>
        private void LazyFetchStaff()
        {
            try
            {
                // A failure to start the fetch is logged but not shown, so construction carries on
                // past it.
                _bgWorker.RunBackgroundTask();

            }
            catch (Exception _exp)
            {
                ExceptionHelper.CheckExceptionType(_exp, typeof(GlobalException));
                CurrentClientHelper.ClientAudit.LogException(_exp, EventCategory.Shell);

            }

        }

        /// <summary>
        /// Sets up the background worker.
        /// </summary>
        private void SetUpBackgroundWorker()
        {
            try
            {
                _bgWorker = new BackgroundTaskManager<ObservableCollection<DOStaffResult>, List<DOStaffResult>>(
                    arg => CurrentClientHelper.ClientStaff.SearchStaffMembers(true,IncludeInactive),
                    result =>
                    {
                        // IsLoading starts true, so the busy indicator shows until the first
                        // result comes back. It is cleared here, just before the list is updated.
                        IsLoading = false;
                        // MatchedStaff is passed in as the target instead of being reassigned. Its
                        // setter does not run, so CollectionViewStaff stays on the same view and
                        // the grid bindings stay attached.
                        CommonFunctions.UpdateListsLive<DOStaffResult>(MatchedStaff, result);    
                    });
            }
            catch (Exception _exp)
            {
                ExceptionHelper.CheckExceptionType(_exp, typeof(GlobalException));
                CurrentClientHelper.ClientAudit.LogException(_exp, EventCategory.Shell);
                // On failure _bgWorker stays null, and the full exception text, including the
                // stack trace, is shown.
                _messageBoxService.ShowError(_exp.ToString());
            }
        }
        #endregion

    }
}
