/*
 * Runs a first-time setup wizard. The constructor queues setup pages only for settings that still
 * hold their initial values, shows them one at a time, and closes the pop-up after the last valid
 * page. Workspaces holds the pages, and a default collection view over it tracks the current page;
 * SelectedWorkspace and that view's current item are kept in step in both directions. NextCommand
 * applies the current page through its OK command and then either advances or closes, and the
 * button text and visibility properties are derived from the view's position. When the view
 * unloads, the settings context is saved and a message tells other listeners the settings changed.
 */
using Cinch;
using Infusion.CommonUtilities;
using Infusion.CommonUtilities.Exceptions;
using Infusion.CommonUtilities.Helpers;
using Infusion.DataObjects;
using Infusion.DataObjects.Transient;
using MEFedMVVM.ViewModelLocator;
using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Windows.Data;

namespace Infusion.ViewModels
{
    [ExportViewModel("InitialSetupViewModel", true)]
    public class InitialSetupViewModel : InfValidatingViewModelBase, IViewStatusAwareInjectionAware
    {
        #region Instance Fields
        /// <summary>
        /// Default collection view over Workspaces. It stays null until the Workspaces setter runs,
        /// and its CurrentPosition decides whether the current page is the last one.
        /// </summary>
        private ICollectionView _cvWorkspaces;
        #endregion

        #region Constructor
        /// <summary>
        /// Constructor
        /// </summary>
        public InitialSetupViewModel()
        {
            #region Setup Commands
            // Next is enabled only while the current page is a ValidatingViewModelBase reporting
            // IsValid; running it applies that page and then advances or closes.
            NextCommand = new SimpleCommand<object, object>(
                p => { return CanExecuteNextCommand; },
                p => ExecuteNextCommand());

            #endregion // end Setup Commands

            //// Add available pages
            ObservableCollection<ViewModelBase> viewModels = new ObservableCollection<ViewModelBase>();
            // Only pages whose settings still need a value are added, so the list can be empty
            // when setup is already complete.
            AddSetupViewModels(ref viewModels);
            // Workspaces must be assigned before SelectedWorkspace, because the SelectedWorkspace
            // setter moves _cvWorkspaces, which the Workspaces setter creates.
            Workspaces = viewModels;

            // With no pages nothing is selected, so SelectedWorkspace stays null.
            if (Workspaces.Count > 0)
            {
                SelectedWorkspace = Workspaces[0];
            }

        }
        #endregion

        #region CanExecute/ExecuteNextCommand

        /// <summary>
        /// Builds the page list from CurrentApplicationSettingContext. A financial year at or
        /// before GlobalConstants.MinimumDate adds the financial year page, and a base currency of
        /// 0 adds the base currency page only for sessions with the financials module. Each page
        /// receives ApplicationSettingContext, the lazily loaded context that ViewUnloaded saves,
        /// and is flagged IsInitialSetup. The order of the adds is the order in which the wizard
        /// shows the pages.
        /// </summary>
        private void AddSetupViewModels(ref ObservableCollection<ViewModelBase> viewModels)
        {
            //Add FinancialYearViewModel with the ApplicationSetting if it's a MinimumDate
            if (CurrentApplicationSettingContext.System_FinancialYear <= GlobalConstants.MinimumDate)
                viewModels.Add(new FinancialYearViewModel() { ApplicationSettingContext = ApplicationSettingContext, IsInitialSetup = true });

            // An unset conversion date is copied from the financial year as read at this point, so
            // it may itself still be the minimum date. No page is added for the conversion date.
            if (CurrentApplicationSettingContext.System_ConversionDate <= GlobalConstants.MinimumDate)
                CurrentApplicationSettingContext.System_ConversionDate = CurrentApplicationSettingContext.System_FinancialYear;

            //Add BaseCurrencyViewModel with the ApplicationSetting if it's a 0
            if (CurrentApplicationSettingContext.System_BaseCurrency == 0 && CurrentUserSession.HasModuleFinancials)
                viewModels.Add(new BaseCurrencyViewModel() { CurrentApplicationSettingContext = ApplicationSettingContext, IsInitialSetup = true });
        }
        /// <summary>
        /// A page that is not a ValidatingViewModelBase never enables Next, whatever its own state.
        /// </summary>
        private bool CanExecuteNextCommand
        {
            get
            {
                bool result = false;
                if (SelectedWorkspace is ValidatingViewModelBase)
                {
                    if (((ValidatingViewModelBase)SelectedWorkspace).IsValid)
                        result = true;
                }

                return result;
            }
        }

        public SimpleCommand<object, object> NextCommand { get; private set; }
        /// <summary>
        /// Example with two pages: at position 0, Count - 1 is 1, so a valid page moves the view
        /// on, and CurrentChanged then updates SelectedWorkspace. At position 1, the page gets a
        /// close request and the pop-up is closed. An invalid page does neither and stays current.
        /// </summary>
        private void ExecuteNextCommand()
        {
            try
            {
                bool shouldMoveNext = false;
                bool shouldCloseWindow = false;

                if (SelectedWorkspace is ValidatingViewModelBase)
                {
                    // The page's OK command runs first so its values are applied before validity
                    // is read again below; that second reading decides whether to close or move.
                    if (_selectedWorkspace is ISetupViewModel)
                    {
                        ((ISetupViewModel)_selectedWorkspace).OKCommand.Execute(true);
                    }

                    if (((ValidatingViewModelBase)SelectedWorkspace).IsValid && _cvWorkspaces.CurrentPosition == _workspaces.Count - 1)
                    {
                        // The page gets its close request before the containing pop-up is closed.
                        SelectedWorkspace.RaiseCloseRequest(true);
                        shouldCloseWindow = true;
                    }
                    else if (((ValidatingViewModelBase)SelectedWorkspace).IsValid && _cvWorkspaces.CurrentPosition != _workspaces.Count - 1)
                    {
                        shouldMoveNext = true;
                    }
                }

                if (shouldCloseWindow)
                {
                     CloseActivePopUpCommand.Execute(true);
                }
                else if (shouldMoveNext)
                {
                    // Moving the view raises CurrentChanged, which is how SelectedWorkspace
                    // follows to the next page.
                    _cvWorkspaces.MoveCurrentToNext();
                }
            }
            catch (Exception ex)
            {
                // The exception is checked by ExceptionHelper.CheckExceptionType against
                // GlobalException before its message is shown and it is logged under the UI action
                // category.
                ExceptionHelper.CheckExceptionType(ex, typeof(GlobalException));
                _messageBoxService.ShowError("NextCommand Error:" + ex.Message);
                CurrentClientHelper.ClientAudit.LogException(ex, EventCategory.UIAction);
            }
        }

        #endregion // end CanExecute/ExecuteNextCommand

        #region Event Handlers

        #region Screen Events
        /// <summary>
        /// Receives the view-status service; the subscription made here is what triggers saving the
        /// settings when the view unloads.
        /// </summary>
        public void InitialiseViewAwareService(IViewAwareStatus viewAwareStatusService)
        {
            _viewAwareStatusService = viewAwareStatusService;
            _viewAwareStatusService.ViewUnloaded += _viewAwareStatusService_ViewUnloaded;
        }
        private void _viewAwareStatusService_ViewUnloaded()
        {
            ViewUnloaded();
        }

        /// <summary>
        /// Raises the current page's close request, saves ApplicationSettingContext through
        /// ClientSecurity and broadcasts Admin.AppSettingsChangedMessage with true, in that order.
        /// The save reads ApplicationSettingContext, which loads the context if it was never read.
        /// </summary>
        protected void ViewUnloaded()
        {
            SelectedWorkspace.RaiseCloseRequest(true);
            CurrentClientHelper.ClientSecurity.SaveApplicationSettings(ApplicationSettingContext);
            Mediator.Instance.NotifyColleagues<bool>("Admin.AppSettingsChangedMessage", true);
        }
        #endregion //   end Screen Events
        #endregion // end Event Handlers

        #region Public Properties
        private System.Collections.ObjectModel.ObservableCollection<Cinch.ViewModelBase> _workspaces;

        /// <summary>
        /// Gets or sets the Workspaces
        /// </summary>
        public System.Collections.ObjectModel.ObservableCollection<Cinch.ViewModelBase> Workspaces
        {
            get
            {
                return _workspaces;
            }

            set
            {
                // Reassigning the same collection returns early, leaving the existing view and
                // handler untouched.
                if (_workspaces == value)
                    return;

                _workspaces = value;

                // Notify observers that the value has been changed.
                NotifyPropertyChanged(_workspacesEventArgs);

                // Each new collection gets its own default view. The handler is removed before it
                // is added, so it is attached to this view at most once.
                _cvWorkspaces = CollectionViewSource.GetDefaultView(_workspaces);
                _cvWorkspaces.CurrentChanged -= _cvWorkspaces_CurrentChanged;
                _cvWorkspaces.CurrentChanged += _cvWorkspaces_CurrentChanged;

            }
        }


        // Declare the event args once
        public static readonly System.ComponentModel.PropertyChangedEventArgs _workspacesEventArgs =
            Cinch.ObservableHelper.CreateArgs<InitialSetupViewModel>(x => x.Workspaces);


        /// <summary>
        /// Keeps SelectedWorkspace matching the view's current item. The equality check in the
        /// SelectedWorkspace setter stops the MoveCurrentTo it triggers from looping back here. A
        /// current item that is not a ViewModelBase becomes null.
        /// </summary>
        void _cvWorkspaces_CurrentChanged(object sender, EventArgs e)
        {
            ListCollectionView lcv = sender as ListCollectionView;

            SelectedWorkspace = lcv.CurrentItem as Cinch.ViewModelBase;
        }


        private Cinch.ViewModelBase _selectedWorkspace;

        /// <summary>
        /// Gets or sets the SelectedWorkspace
        /// </summary>
        public Cinch.ViewModelBase SelectedWorkspace
        {
            get
            {
                return _selectedWorkspace;
            }

            set
            {
                if (_selectedWorkspace == value)
                    return;

                _selectedWorkspace = value;

                // Moving the view here keeps its CurrentPosition, which drives NextButtonText and
                // IsReallyAnOKButton, aligned with a selection made from code or from a binding.
                _cvWorkspaces.MoveCurrentTo(_selectedWorkspace);
                // Notify observers that the value has been changed.
                NotifyPropertyChanged(_selectedWorkspaceEventArgs);

            }
        }


        // Declare the event args once
        public static readonly System.ComponentModel.PropertyChangedEventArgs _selectedWorkspaceEventArgs =
            Cinch.ObservableHelper.CreateArgs<InitialSetupViewModel>(x => x.SelectedWorkspace);
        private bool _previousButtonVisible;

        /// <summary>
        /// Gets or sets the PreviousButtonVisible
        /// </summary>
        public bool PreviousButtonVisible
        {
            // Visibility is derived from the page count: it is true whenever at least one page
            // exists, and the stored field is not read.
            get
            {
                if (Workspaces.Count > 0)
                    return true;

                return false;
            }

            set
            {
                if (_previousButtonVisible == value)
                    return;

                _previousButtonVisible = value;

                // Notify observers that the value has been changed.
                NotifyPropertyChanged(_previousButtonVisibleEventArgs);

            }
        }


        // Declare the event args once
        public static readonly System.ComponentModel.PropertyChangedEventArgs _previousButtonVisibleEventArgs =
            Cinch.ObservableHelper.CreateArgs<InitialSetupViewModel>(x => x.PreviousButtonVisible);

        private string _nextButtonText;

        /// <summary>
        /// Gets or sets the NextButtonText.
        /// </summary>
        public string NextButtonText
        {
            // Example: with three pages, the text is _Next at positions 0 and 1 and _OK at
            // position 2. In WPF content the leading underscore marks an access key.
            get
            {
                // Always show OK if only one workspace or in last position
                if (Workspaces.Count == 1
                    || _cvWorkspaces.CurrentPosition == Workspaces.Count - 1)
                    return "_OK";
                else
                    return "_Next";
            }

            // The setter only stores a value that the getter ignores. Setting a different value is
            // what raises the change notification, so bindings re-read the computed text.
            set
            {
                if (_nextButtonText == value)
                    return;

                _nextButtonText = value;

                // Notify observers that the value has been changed.
                NotifyPropertyChanged(_nextButtonTextEventArgs);

            }
        }

        // Declare the event args once
        public static readonly System.ComponentModel.PropertyChangedEventArgs _nextButtonTextEventArgs =
            Cinch.ObservableHelper.CreateArgs<InitialSetupViewModel>(x => x.NextButtonText);
        /// <summary>
        /// Enabled state stored as an int; changes are announced through myFieldEventArgs.
        /// </summary>
        int _nextButtonEnabled;
        /// <summary>
        /// Gets or sets the NextButtonEnabled state.
        /// </summary>
        public virtual int NextButtonEnabled
        {
            get { return _nextButtonEnabled; }
            set
            {
                if (_nextButtonEnabled == value)
                    return;

                _nextButtonEnabled = value;
                NotifyPropertyChanged(myFieldEventArgs);
            }
        }
        // Declare the event args once
        public static readonly System.ComponentModel.PropertyChangedEventArgs myFieldEventArgs =
           Cinch.ObservableHelper.CreateArgs<InitialSetupViewModel>(x => x.NextButtonEnabled);


        private DOApplicationSettingContext _applicationSettingContext;

        /// <summary>
        /// Gets or sets the ApplicationSettingContext
        /// </summary>
        public DOApplicationSettingContext ApplicationSettingContext
        {
            // Loads the context from ClientSecurity on first read and assigns it through the
            // setter, which raises the change notification. If the load returns null, the next
            // read tries again.
            get
            {
                if (_applicationSettingContext == null)
                    ApplicationSettingContext = CurrentClientHelper.ClientSecurity.GetApplicationSettingsContext();

                return _applicationSettingContext;
            }

            set
            {
                if (_applicationSettingContext == value)
                    return;
                _applicationSettingContext = value;

                // Notify observers that the value has been changed.
                NotifyPropertyChanged(_applicationSettingContextEventArgs);

            }
        }


        // Declare the event args once
        public static readonly System.ComponentModel.PropertyChangedEventArgs _applicationSettingContextEventArgs =
            Cinch.ObservableHelper.CreateArgs<InitialSetupViewModel>(x => x.ApplicationSettingContext);

        /// <summary>
        /// Gets a value indicating whether [is really an OK button] (i.e. on last page)
        /// </summary>
        /// <value><c>true</c> if [is really an OK button]; otherwise, <c>false</c>.</value>
        public bool IsReallyAnOKButton
        {
            // Uses the same condition as NextButtonText, so the two agree on when the button acts
            // as OK.
            get
            {
                // If only one workspace or we're on the last Workspace
                return (Workspaces.Count == 1
                     || _cvWorkspaces.CurrentPosition == Workspaces.Count - 1);
            }
        }

        // Declare the event args once
        public static readonly System.ComponentModel.PropertyChangedEventArgs _isReallyAnOKButtonEventArgs =
            Cinch.ObservableHelper.CreateArgs<InitialSetupViewModel>(x => x.IsReallyAnOKButton);

        /// <summary>
        /// Gets a value indicating whether this instance is valid.
        /// </summary>
        /// <value>
        /// 	<c>true</c> if this instance is valid; otherwise, <c>false</c>.
        /// </value>
        public override bool IsValid
        {
            // Valid only when the base checks pass and every checked page is valid.
            get
            {
                return base.IsValid
                    && CheckIsValid();
            }
        }

        /// <summary>
        /// Only pages deriving from InfValidatingViewModelBase are checked, while
        /// CanExecuteNextCommand tests ValidatingViewModelBase. Other pages are skipped, and an
        /// empty list counts as valid.
        /// </summary>
        private bool CheckIsValid()
        {
            foreach (Cinch.ViewModelBase workspace in Workspaces)
            {
                if (workspace is InfValidatingViewModelBase)
                {
                    if (!((InfValidatingViewModelBase)workspace).IsValid)
                        return false;
                }
            }
            return true;
        }


        #endregion // end Public Properties


    }
}
