/*
 * Base view model for validating screens. It extends Cinch's ValidatingViewModelBase with services
 * resolved on demand, session data, a view mode that cascades to child view models, float flags
 * and weakly held view-aware events. Services and the session object are fetched from the
 * MEFedMVVM container through ViewModelRepository on first read. A value assigned before that read
 * is used instead of the container's export. Setting CurrentViewMode pushes the same mode down
 * through ChildVMs before bindings on this instance are notified.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using Cinch;
using Infusion.BFClient;
using Infusion.BFProxy;
using Infusion.BusinessUtilities;
using Infusion.CommonUtilities;
using Infusion.DataObjects;
using Infusion.DataObjects.Transient;
using MEFedMVVM.ViewModelLocator;
using System.Reflection;
using System.Windows.Threading;

namespace Infusion.ViewModels
{
    public class InfValidatingViewModelBase : ValidatingViewModelBase, IViewModelBase
    {
        private ViewMode _currentViewMode;
        public new static readonly PropertyChangedEventArgs _currentViewModeEventArgs = ObservableHelper.CreateArgs<InfValidatingViewModelBase>(x => x.CurrentViewMode);

        public InfValidatingViewModelBase()
            : base()
        {
            // Registers this instance with the shared Mediator singleton so it can take part in
            // mediator messaging; every derived view model does this too, since each runs this
            // constructor.
            Mediator.Instance.Register(this);
            // Goes through the setter, so a PropertyChanged for IsFloat is raised during
            // construction; CanFloat starts true from its field initializer instead.
            this.IsFloat = true;
            // Both weak event holders must exist before anyone subscribes, because the add and
            // remove accessors of the two view-aware events call into them directly.
            _viewAwareStatusChangedEvent = new WeakEvent<EventHandler<ViewAwareStatusChanged>>();
            _viewAwareStatusChangedWindowEvent = new WeakEvent<EventHandler<ViewAwareStatusWindowChanged>>();

        }

        public virtual InfusionModules CurrentModule { get { return InfusionModules.None; } }

        public virtual ViewMode CurrentViewMode
        {
            get { return _currentViewMode; }
            set
            {
                // The equality guard ends the cascade: a child already in this mode returns here
                // without touching its own children or raising an event.
                if (_currentViewMode == value)
                    return;
                _currentViewMode = value;
                // Each child receives the mode through its own setter, so the change also reaches
                // grandchildren; a parent with two children, one of which has a child, updates all
                // four. Children added to ChildVMs afterwards keep whatever mode they had.
                foreach (IViewModelBase item in this.ChildVMs)
                {
                    item.CurrentViewMode = _currentViewMode;
                }
                NotifyPropertyChanged(_currentViewModeEventArgs);

            }
        }

        private ISessionObjects sessionObject;
        public static readonly PropertyChangedEventArgs sessionObjectEventArgs = ObservableHelper.CreateArgs<InfValidatingViewModelBase>(x => x._sessionObject);

        /// <summary>
        /// Resolved from the container on first read and cached afterwards; because the getter
        /// assigns through the setter, that first resolution also raises PropertyChanged.
        /// </summary>
        public virtual ISessionObjects _sessionObject
        {
            get
            {
                if (sessionObject == null)
                {
                    _sessionObject = ViewModelRepository.Instance.Resolver.Container.GetExport<ISessionObjects>().Value;
                }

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

        /// <summary>
        /// Static, so one resolved instance is shared by every view model derived from this class,
        /// and assigning a value replaces it for all of them and skips the container lookup; no
        /// change notification is raised because the property is static.
        /// </summary>
        public static IMessageBoxService _messageBoxService
        {

            get
            {
                if (messageBoxService == null)
                    messageBoxService = ViewModelRepository.Instance.Resolver.Container.GetExport<IMessageBoxService>().Value;
                return messageBoxService;
            }
            set
            {
                if (messageBoxService == value)
                    return;
                messageBoxService = value;

            }
        }

        private static IMessageBoxService messageBoxService;

        /// <summary>
        /// Same lazily resolved, process-wide pattern as _messageBoxService.
        /// </summary>
        public static IUIVisualizerService _uiVisualizerService
        {
            get
            {
                if (uiVisualizerService == null)
                    uiVisualizerService = ViewModelRepository.Instance.Resolver.Container.GetExport<IUIVisualizerService>().Value;
                return uiVisualizerService;
            }
            set
            {
                if (uiVisualizerService == value)
                    return;
                uiVisualizerService = value;
            }
        }

        private static IUIVisualizerService uiVisualizerService;
        private IViewAwareStatus viewAwareStatusService;
        public static readonly PropertyChangedEventArgs viewAwareStatusServiceEventArgs = ObservableHelper.CreateArgs<InfValidatingViewModelBase>(x => x._viewAwareStatusService);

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

        private IOpenFileService openFileService;
        public static readonly PropertyChangedEventArgs _openFileServiceEventArgs = ObservableHelper.CreateArgs<InfValidatingViewModelBase>(x => x._openFileService);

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

        private ISaveFileService saveFileService;
        public static readonly PropertyChangedEventArgs _saveFileServiceEventArgs = ObservableHelper.CreateArgs<InfValidatingViewModelBase>(x => x._saveFileService);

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

        /// <summary>
        /// Reads the helper from the session object, which the _sessionObject getter resolves from
        /// the container when it is still null.
        /// </summary>
        public IClientHelper CurrentClientHelper
        {
            get
            {
                if (_sessionObject == null)
                    _sessionObject = ViewModelRepository.Instance.Resolver.Container.GetExport<ISessionObjects>().Value;
                return _sessionObject.CurrentClientHelper;
            }
        }

        public DOUserSession CurrentUserSession
        {
            get
            {
                if (_sessionObject == null)
                    _sessionObject = ViewModelRepository.Instance.Resolver.Container.GetExport<ISessionObjects>().Value;
                return _sessionObject.CurrentUserSession;
            }
        }

        /// <summary>
        /// When the session has no settings context yet, one is fetched through the client helper's
        /// security service and stored on the session object, so later reads return the stored
        /// value without another fetch.
        /// </summary>
        public DOApplicationSettingContext CurrentApplicationSettingContext
        {
            get
            {
                if (_sessionObject.CurrentApplicationSettingContext == null)
                    _sessionObject.CurrentApplicationSettingContext = CurrentClientHelper.ClientSecurity.GetApplicationSettingsContext();

                return _sessionObject.CurrentApplicationSettingContext;
            }
            set
            {
                // The value lives on the session object, not on this view model, and only this
                // instance raises the notification.
                if (_sessionObject.CurrentApplicationSettingContext == value)
                    return;
                _sessionObject.CurrentApplicationSettingContext = value;
                NotifyPropertyChanged(_currentApplicationSettingContextEventArgs);
            }
        }

        public static readonly PropertyChangedEventArgs _currentUserSessionEventArgs = ObservableHelper.CreateArgs<InfValidatingViewModelBase>(x => x.CurrentUserSession);
        public static readonly PropertyChangedEventArgs _currentApplicationSettingContextEventArgs = ObservableHelper.CreateArgs<InfValidatingViewModelBase>(x => x.CurrentApplicationSettingContext);

        /// <summary>
        /// Returns the folder of the assembly containing this code, by cutting its path at the last
        /// backslash: C:\Apps\Infusion\Infusion.ViewModels.dll gives C:\Apps\Infusion. A location
        /// with no backslash makes LastIndexOf return -1, and Remove then throws
        /// ArgumentOutOfRangeException.
        /// </summary>
        public static string GetApplicationPath()
        {
            string applicationPath = System.Reflection.Assembly.GetExecutingAssembly().Location;
            int index = applicationPath.LastIndexOf("\\");
            return applicationPath.Remove(index);
        }

        protected override void  OnDispose()
        {
 	         base.OnDispose();
        }

        /// <summary>
        /// Returns true by default; derived view models can override it to refuse closing.
        /// </summary>
        public virtual bool CanClose()
        {
            return true;
        }
        /// <summary>
        /// Weak-reference holder behind the ViewAwareStatusChanged event; anything raising that
        /// event goes through this object.
        /// </summary>
        public WeakEvent<EventHandler<ViewAwareStatusChanged>> _viewAwareStatusChangedEvent { get; set; }

        /// <summary>
        /// Triggered when the view aware status of the associated view changes
        /// </summary>
        public event EventHandler<ViewAwareStatusChanged> ViewAwareStatusChanged
        {
            add { _viewAwareStatusChangedEvent.Add(value); }
            remove { _viewAwareStatusChangedEvent.Remove(value); }
        }

        public WeakEvent<EventHandler<ViewAwareStatusWindowChanged>> _viewAwareStatusChangedWindowEvent { get; set; }

        /// <summary>
        /// Triggered when the view aware status of the associated window changes
        /// </summary>
        public event EventHandler<ViewAwareStatusWindowChanged> ViewAwareStatusWindowChanged
        {
            add { _viewAwareStatusChangedWindowEvent.Add(value); }
            remove { _viewAwareStatusChangedWindowEvent.Remove(value); }
        }

        public void RaiseFocusEvent(string focusProperty, Dispatcher currentDispatcher)
        {
            RaiseFocusEvent(focusProperty, currentDispatcher, DispatcherPriority.Normal);
        }
        /// <summary>
        /// Queues base.RaiseFocusEvent on the given dispatcher and returns at once, so the focus
        /// request runs on that dispatcher's thread once work at higher priority is done; the
        /// overload above passes Normal.
        /// </summary>
        public void RaiseFocusEvent(string focusProperty, Dispatcher currentDispatcher, DispatcherPriority priority)
        {
            currentDispatcher.BeginInvoke((Action)(() =>
                {
                    base.RaiseFocusEvent(focusProperty);
                }), priority);
        }

        private bool _isFloat;
        public static readonly PropertyChangedEventArgs _isFloatEventArgs = ObservableHelper.CreateArgs<InfViewModelBase>(x => x.IsFloat);
        /// <summary>
        /// Declared new, so it hides the base member: code that reads IsFloat through a base-class
        /// reference gets the base property, not this backing field.
        /// </summary>
        public new bool IsFloat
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

        private bool _canFloat = true;
        public static readonly PropertyChangedEventArgs _canFloatEventArgs = ObservableHelper.CreateArgs<InfViewModelBase>(x => x.CanFloat);
        /// <summary>
        /// Also hides the base member, and raises a notification only when the value actually
        /// changes.
        /// </summary>
        public new bool CanFloat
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

        private List<IViewModelBase> _childVMs = new List<IViewModelBase>();
        public static readonly PropertyChangedEventArgs _childVMsEventArgs = ObservableHelper.CreateArgs<InfValidatingViewModelBase>(x => x.ChildVMs);

        /// <summary>
        /// A plain List, so adding or removing children raises no notification; only replacing the
        /// whole list does.
        /// </summary>
        public List<IViewModelBase> ChildVMs
        {
            get
            {
                return _childVMs;
            }
            set
            {
                if (_childVMs == value)
                    return;
                _childVMs = value;
                NotifyPropertyChanged(_childVMsEventArgs);
            }
        }
    }
}
