/*
 * A base view model for editable, validating screens. On first read it fetches shared services
 * from the composition container: session objects, message boxes, the UI visualizer, view-aware
 * status, and the open-file and save-file dialogs. It also exposes session-derived state such as
 * the client helper, the user session and the application setting context. The constructor
 * registers the instance with the Cinch Mediator and creates the weak event holders behind the two
 * view-aware events. Setting CurrentViewMode pushes the new mode down to every registered child
 * view model. Focus requests are queued on a caller-supplied Dispatcher before the base focus
 * event is raised.
 */
#region NameSpace
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq.Expressions;
using System.Windows;
using System.Windows.Threading;
using Cinch;
using Infusion.BFClient;
using Infusion.BFProxy;
using Infusion.BusinessUtilities.SessionManager;
using Infusion.CommonUtilities;
using Infusion.DataObjects;
using Infusion.DataObjects.Helpers;
using Infusion.DataObjects.Transient;
using MEFedMVVM.ViewModelLocator;
#endregion

namespace Infusion.ViewModels
{
    /// <summary>
    /// Extends Cinch's editable, validating base and implements IViewModelBase. Because of that
    /// interface, instances can sit in another view model's ChildVMs list and receive its view
    /// mode.
    /// </summary>
    public class InfEditableValidatingViewModelBase : EditableValidatingViewModelBase, IViewModelBase
    {
        #region Constructors

        public InfEditableValidatingViewModelBase()
        {
            // Registers this instance with the Mediator singleton. Handlers on derived view models
            // that the Mediator recognises can then receive its messages. The disposal override
            // below adds no matching unregistration.
            Mediator.Instance.Register(this);
            // New instances start floating even though the backing field defaults to false.
            // Assigning through the property raises a change notification, but nothing is
            // subscribed yet at construction.
            IsFloat = true;
            // These holders must exist before anyone subscribes. The add and remove accessors of
            // both events dereference them directly, so replacing either property with null would
            // make subscription throw.
            _viewAwareStatusChangedEvent = new WeakEvent<EventHandler<ViewAwareStatusChanged>>();
            _viewAwareStatusChangedWindowEvent = new WeakEvent<EventHandler<ViewAwareStatusWindowChanged>>();
        }

        #endregion

        #region CurrentModule

        /// <summary>
        /// Returns Main unless a derived view model overrides it to report its own module.
        /// </summary>
        public virtual InfusionModules CurrentModule
        {
            get
            {
                return InfusionModules.Main;
            }
        }

        #endregion

        #region CurrentViewMode

        private ViewMode _currentViewMode;
        /// <summary>
        /// Built once per type from the lambda and reused for every notification, so no argument
        /// object is allocated on each change.
        /// </summary>
        public static readonly PropertyChangedEventArgs _currentViewModeEventArgs = ObservableHelper.CreateArgs<InfEditableValidatingViewModelBase>(x => x.CurrentViewMode);
        /// <summary>
        /// Gets or sets the current view mode.
        /// </summary>
        /// <value>The current view mode.</value>
        public virtual ViewMode CurrentViewMode
        {
            get
            {
                return _currentViewMode;
            }
            set
            {
                // Reassigning the current mode returns early. Children are neither touched again
                // nor is a notification raised.
                if (_currentViewMode == value)
                    return;
                _currentViewMode = value;
                //Pass the current view mode to child VMs
                foreach (IViewModelBase childVM in ChildVMs)
                {
                    childVM.CurrentViewMode = _currentViewMode;
                }
                NotifyPropertyChanged(_currentViewModeEventArgs);
            }
        }

        #endregion

        #region SessionObjects
        private ISessionObjects sessionObject;
        public static readonly PropertyChangedEventArgs sessionObjectEventArgs = ObservableHelper.CreateArgs<InfEditableValidatingViewModelBase>(x => x._sessionObject);
        /// <summary>
        /// Gets or sets the session objects.
        /// </summary>
        /// <value>The session objects.</value>
        public ISessionObjects _sessionObject
        {
            get
            {
                // Lazy resolution: the first read asks the container for the export and stores it
                // through the setter, which also raises a change notification. Later reads return
                // the stored instance until something assigns a different one.
                if (sessionObject == null)
                    _sessionObject = ViewModelRepository.Instance.Resolver.Container.GetExport<ISessionObjects>().Value;
                return sessionObject;
            }
            set
            {
                if (sessionObject == value)
                    return;
                sessionObject = value;
                NotifyPropertyChanged(sessionObjectEventArgs);
            }
        }
        #endregion

        #region MessageBoxService
        /// <summary>
        /// Static, so one instance is shared by every view model in this hierarchy. The first
        /// instance to read it triggers the container lookup.
        /// </summary>
        private static IMessageBoxService messageBoxService;
        /// <summary>
        /// Gets the _message box service.
        /// </summary>
        /// <value>The _message box service.</value>
        public static IMessageBoxService _messageBoxService
        {
            get
            {
                if (messageBoxService == null)
                    _messageBoxService = ViewModelRepository.Instance.Resolver.Container.GetExport<IMessageBoxService>().Value;
                return messageBoxService;
            }
            set
            {
                // The static setter raises no change notification, because there is no instance to
                // notify from.
                if (messageBoxService == value)
                    return;
                messageBoxService = value;
            }
        }
        #endregion

        #region UIVisualizerService
        private static IUIVisualizerService uiVisualizerService;
        /// <summary>
        /// Gets the _ui visualizer service.
        /// </summary>
        /// <value>The _ui visualizer service.</value>
        public static IUIVisualizerService _uiVisualizerService
        {
            get
            {
                if (uiVisualizerService == null)
                    _uiVisualizerService = ViewModelRepository.Instance.Resolver.Container.GetExport<IUIVisualizerService>().Value;
                return uiVisualizerService;
            }
            set
            {
                if (uiVisualizerService == value)
                    return;
                uiVisualizerService = value;
            }
        }
        #endregion

        #region ViewAware
        /// <summary>
        /// Resolved lazily like the other services. It is held per instance, so each view model
        /// performs its own first lookup.
        /// </summary>
        private IViewAwareStatus viewAwareStatusService;
        public static readonly PropertyChangedEventArgs viewAwareStatusServiceEventArgs = ObservableHelper.CreateArgs<InfEditableValidatingViewModelBase>(x => x._viewAwareStatusService);
        /// <summary>
        /// Gets or sets the view aware status.
        /// </summary>
        /// <value>The view aware status.</value>
        public IViewAwareStatus _viewAwareStatusService
        {
            get
            {
                if (viewAwareStatusService == null)
                    _viewAwareStatusService = ViewModelRepository.Instance.Resolver.Container.GetExport<IViewAwareStatus>().Value;
                return viewAwareStatusService;
            }
            set
            {
                if (viewAwareStatusService == value)
                    return;
                viewAwareStatusService = value;
                NotifyPropertyChanged(viewAwareStatusServiceEventArgs);
            }
        }

        #endregion

        #region OpenFileService
        /// <summary>
        /// Per-instance, lazily resolved open-file dialog service. Assigning a replacement raises a
        /// notification, which allows a different implementation to be swapped in.
        /// </summary>
        private IOpenFileService openFileService;
        public static readonly PropertyChangedEventArgs _openFileServiceEventArgs = ObservableHelper.CreateArgs<InfEditableValidatingViewModelBase>(x => x._openFileService);
        /// <summary>
        /// Gets or sets the _open file service.
        /// </summary>
        /// <value>The _open file service.</value>
        public IOpenFileService _openFileService
        {
            get
            {
                if (openFileService == null)
                    _openFileService = ViewModelRepository.Instance.Resolver.Container.GetExport<IOpenFileService>().Value;
                return openFileService;
            }
            set
            {
                if (openFileService == value)
                    return;
                openFileService = value;
                NotifyPropertyChanged(_openFileServiceEventArgs);
            }
        }

        #endregion

        #region SaveFileService
        /// <summary>
        /// Lazily resolved like the open-file service. Assigning a different instance notifies
        /// bindings.
        /// </summary>
        private ISaveFileService saveFileService;
        public static readonly PropertyChangedEventArgs _saveFileServiceEventArgs = ObservableHelper.CreateArgs<InfEditableValidatingViewModelBase>(x => x._saveFileService);
        /// <summary>
        /// Gets or sets the _save file service.
        /// </summary>
        /// <value>The _save file service.</value>
        public ISaveFileService _saveFileService
        {
            get
            {
                if (saveFileService == null)
                    _saveFileService = ViewModelRepository.Instance.Resolver.Container.GetExport<ISaveFileService>().Value;
                return saveFileService;
            }
            set
            {
                if (saveFileService == value)
                    return;
                saveFileService = value;
                NotifyPropertyChanged(_saveFileServiceEventArgs);
            }
        }
        #endregion



        #region Client Helper
        /// <summary>
        /// Gets the Current Client Helper.
        /// </summary>
        /// <value>The Current Client Helper.</value>
		public IClientHelper CurrentClientHelper
        {
            get
            {
                // Reading _sessionObject already triggers the lazy lookup, so this branch runs
                // only if the container returned null on that read. The client helper is then
                // taken from the session object.
                if (_sessionObject == null)
                    _sessionObject = ViewModelRepository.Instance.Resolver.Container.GetExport<ISessionObjects>().Value; 
                return _sessionObject.CurrentClientHelper;
            }
        }
        #endregion

        #region CurrentUserSession
        public static readonly PropertyChangedEventArgs _currentUserSessionEventArgs = ObservableHelper.CreateArgs<InfEditableValidatingViewModelBase>(x => x.CurrentUserSession);
        /// <summary>
        /// Gets the current user session.
        /// </summary>
        /// <value>The current user session.</value>
        public DOUserSession CurrentUserSession
        {
            get
            {
                // Reading _sessionObject here also performs the lazy lookup. Null is returned only
                // when resolution yields no session object, instead of throwing.
                if (_sessionObject != null)
                    return _sessionObject.CurrentUserSession;
                return null;
            }

        }
        #endregion

        #region CurrentApplicationSettingContext
        public static readonly PropertyChangedEventArgs _currentApplicationSettingContextEventArgs = ObservableHelper.CreateArgs<InfEditableValidatingViewModelBase>(x => x.CurrentApplicationSettingContext);
        /// <summary>
        /// Gets or sets the current application setting context.
        /// </summary>
        /// <value>The current application setting context.</value>
        public DOApplicationSettingContext CurrentApplicationSettingContext
        {
            get
            {
                // Loaded on first read by asking the client security, cast to IBFSecurity, for the
                // settings context. The result is cached on the session object, so every view
                // model reading from that same session object sees it. The cast throws if
                // ClientSecurity is not an IBFSecurity, and loading here raises no change
                // notification.
                if (_sessionObject.CurrentApplicationSettingContext == null)
                    _sessionObject.CurrentApplicationSettingContext = ((IBFSecurity)CurrentClientHelper.ClientSecurity).GetApplicationSettingsContext();
                return _sessionObject.CurrentApplicationSettingContext;
            }
            set
            {
                // The setter writes straight into the shared session object. The notification is
                // raised only on this view model, so other view models sharing the session are not
                // told of the change.
                if (_sessionObject.CurrentApplicationSettingContext == value)
                    return;
                _sessionObject.CurrentApplicationSettingContext = value;
                NotifyPropertyChanged(_currentApplicationSettingContextEventArgs);
            }
        }

        #endregion

        #region IsFloat
        private bool _isFloat;

        /// <summary>
        /// These arguments are built from InfViewModelBase's IsFloat. The notification still
        /// targets IsFloat on this class because both properties share that name.
        /// </summary>
        public static readonly PropertyChangedEventArgs _isFloatEventArgs = ObservableHelper.CreateArgs<InfViewModelBase>(x => x.IsFloat);
        /// <summary>
        /// Gets or sets a value indicating whether this instance is float.
        /// </summary>
        /// <value><c>true</c> if this instance is float; otherwise, <c>false</c>.</value>
        public bool IsFloat
        {
            get
            {
                return _isFloat;
            }
            set
            {
                if (_isFloat == value)
                    return;
                _isFloat = value;
                NotifyPropertyChanged(_isFloatEventArgs);
            }
        }
        #endregion

        #region CanFloat
        /// <summary>
        /// Starts true, so floating is allowed until a derived view model turns it off.
        /// </summary>
        private bool _canFloat = true;
        /// <summary>
        /// Also built from InfViewModelBase; only the IsFloat and CanFloat property names matter to
        /// listeners.
        /// </summary>
        public static readonly PropertyChangedEventArgs _canFloatEventArgs = ObservableHelper.CreateArgs<InfViewModelBase>(x => x.CanFloat);
        /// <summary>
        /// Gets or sets a value indicating whether this instance can float.
        /// </summary>
        /// <value><c>true</c> if this instance can float; otherwise, <c>false</c>.</value>
        public bool CanFloat
        {
            get
            {
                return _canFloat;
            }
            set
            {
                if (_canFloat == value)
                    return;
                _canFloat = value;
                NotifyPropertyChanged(_canFloatEventArgs);
            }
        }
        #endregion

        #region IsUnitTest
        private bool _isUnitTest;

        /// <summary>
        /// Built with InfObservableHelper rather than Cinch's ObservableHelper, against this
        /// class's own IsUnitTest property.
        /// </summary>
        public static readonly PropertyChangedEventArgs _isUnitTestEventArgs = InfObservableHelper.CreateArgs<InfEditableValidatingViewModelBase>(x => x.IsUnitTest);
        /// <summary>
        /// Gets or sets a value indicating whether this instance is unit test.
        /// </summary>
        /// <value><c>true</c> if this instance is unit test; otherwise, <c>false</c>.</value>
        public bool IsUnitTest
        {
            get { return _isUnitTest; }
            set
            {
                if (_isUnitTest == value) return;
                _isUnitTest = value;
                NotifyPropertyChanged(_isUnitTestEventArgs);
            }
        }
        #endregion

        #region ChildVMs
        /// <summary>
        /// Starts as an empty list, so propagating the view mode before any children are added
        /// simply iterates nothing.
        /// </summary>
        private List<IViewModelBase> _childVMs = new List<IViewModelBase>();
        public static readonly PropertyChangedEventArgs _childVMsEventArgs = ObservableHelper.CreateArgs<InfEditableValidatingViewModelBase>(x => x.ChildVMs);
        /// <summary>
        /// Gets or sets the _child VM s.
        /// </summary>
        /// <value>The _child VM s.</value>
        public List<IViewModelBase> ChildVMs
        {
            get
            {
                return _childVMs;
            }
            set
            {
                // Only replacing the whole list is compared and notified. Adding or removing
                // children in the existing list raises nothing.
                if (_childVMs == value)
                    return;
                _childVMs = value;
                NotifyPropertyChanged(_childVMsEventArgs);
            }
        }
        #endregion

        #region OnDispose
        /// <summary>
        /// Adds nothing beyond the base disposal.
        /// </summary>
        protected override void OnDispose()
        {
            base.OnDispose();
        }
        #endregion

        #region Mainwindow viewmodel
        /// <summary>
        /// Reference to the main window's view model. It is assigned from outside; nothing in this
        /// class sets it.
        /// </summary>
        private MainWindowViewModel _mainVM;

        public static readonly PropertyChangedEventArgs _mainVMEventArgs = ObservableHelper.CreateArgs<InfEditableValidatingViewModelBase>(x => x.MainVM);

        /// <summary>
        /// Gets or sets the main vm.
        /// </summary>
        /// <value>The main vm.</value>
        public MainWindowViewModel MainVM
        {
            get
            {
                return _mainVM;
            }
            set
            {
                if (_mainVM == value)
                    return;
                _mainVM = value;
                NotifyPropertyChanged(_mainVMEventArgs);
            }
        }
        #endregion

        /// <summary>
        /// Captured once when the type is initialised and shared by every derived view model as a
        /// read-only reference to the English string dictionary.
        /// </summary>
        protected static readonly IDictionary<string, string> _globalEnglishDictionary = Infusion.CommonUtilities.Globalisation.GlobalisationHelper.EnglishDictionary;

        #region CanClose
        /// <summary>
        /// Default answer allows closing. Derived view models override this to veto closing, for
        /// example while edits are pending.
        /// </summary>
        public virtual bool CanClose()
        {
            return true;
        }
        #endregion

        #region Events
        #region ViewAwareStatusChanged
        /// <summary>
        /// Gets or sets the _view aware status changed event.
        /// </summary>
        /// <value>The _view aware status changed event.</value>
        public WeakEvent<EventHandler<ViewAwareStatusChanged>> _viewAwareStatusChangedEvent
        { get; set; }

        /// <summary>
        /// Defines the event delegate
        /// </summary>
        public event EventHandler<ViewAwareStatusChanged> ViewAwareStatusChanged
        {
            // Handlers are stored in Cinch's WeakEvent holder rather than a normal delegate field,
            // so a subscription alone does not keep the subscriber alive.
            add
            {
                _viewAwareStatusChangedEvent.Add(value);
            }
            remove
            {
                _viewAwareStatusChangedEvent.Remove(value);
            }
        }
        #endregion

        #region ViewAwareStatusWindowChanged
        /// <summary>
        /// Gets or sets the _view aware status window changed event.
        /// </summary>
        /// <value>The _view aware status window changed event.</value>
        public WeakEvent<EventHandler<ViewAwareStatusWindowChanged>> _viewAwareStatusChangedWindowEvent
        { get; set; }

        /// <summary>
        /// Defines the event delegate
        /// </summary>
        public event EventHandler<ViewAwareStatusWindowChanged> ViewAwareStatusWindowChanged
        {
            // Same weak-holder arrangement as the status event, backed by the separate
            // window-change holder.
            add
            {
                _viewAwareStatusChangedWindowEvent.Add(value);
            }
            remove
            {
                _viewAwareStatusChangedWindowEvent.Remove(value);
            }
        }

        #endregion
        #endregion

        #region RaiseFocusEvent
        /// <summary>
        /// Convenience overload that queues the focus request at Normal dispatcher priority.
        /// </summary>
        public void RaiseFocusEvent(string focusProperty, Dispatcher currentDispatcher)
        {
            RaiseFocusEvent(focusProperty, currentDispatcher, DispatcherPriority.Normal);
        }
        #endregion
        public void RaiseFocusEvent(string focusProperty, Dispatcher currentDispatcher,DispatcherPriority priority)
        {
              // BeginInvoke returns at once; the base focus event runs later on the dispatcher's
              // thread at the given priority. A lower priority such as Background lets pending
              // layout and binding work finish first, so the target control can exist before focus
              // is requested. The call throws if currentDispatcher is null.
              currentDispatcher.BeginInvoke(new System.Action(() =>
                         {
                             base.RaiseFocusEvent(focusProperty);
                         }), priority, null);
        }
    }
}
