/*
 * Base view model for the application's screens, built on Cinch's ViewModelBase. It registers each
 * instance with the Cinch mediator. The first time a service (session objects, message box, UI
 * visualizer, view-aware status, open or save file) is read, it pulls it from the MEFedMVVM
 * container. Property changes are announced through cached event args. CurrentViewMode flows down
 * to every view model in ChildVMs, so a parent and its children share one mode. Client helper,
 * user session and application settings are all read through the ISessionObjects export, and focus
 * requests are queued onto a supplied dispatcher instead of being raised at once.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.ComponentModel.Composition;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Documents;
using System.Windows.Ink;
using System.Windows.Media.Animation;
using Cinch;
using Infusion.CommonUtilities.Helpers;
using Infusion.BFProxy;
using Infusion.BusinessUtilities;
using Infusion.CommonUtilities;
using Infusion.DataObjects;
using Infusion.DataObjects.Transient;
using Infusion.DataObjects.Helpers;
using Infusion.BFClient;
using System.Windows.Threading;

namespace Infusion.ViewModels
{    
    /// <summary>
    /// Implements IViewModelBase so an instance can be placed in another view model's ChildVMs list
    /// and take part in view-mode propagation.
    /// </summary>
    public class InfViewModelBase : ViewModelBase, IViewModelBase
    {
        #region Data
        /// <summary>
        /// Static, so every view model in the process sees one ServiceKey and one AuthToken; they
        /// start at 0 and Guid.Empty, and nothing in this class changes them.
        /// </summary>
        public static int ServiceKey = 0;
        public static Guid AuthToken = Guid.Empty;
        #endregion

        #region Constructor
        /// <summary>
        /// The weak events are created here, before any subscriber can attach; the event add and
        /// remove accessors dereference them and would throw NullReferenceException if they were
        /// null.
        /// </summary>
        public InfViewModelBase() {
            Cinch.Mediator.Instance.Register(this);
            // _isFloat defaults to false, so this assignment passes the setter's inequality check
            // and raises a change notification, leaving a new view model floating by default.
            IsFloat = true;
            _viewAwareStatusChangedEvent = new WeakEvent<EventHandler<ViewAwareStatusChanged>>();
            _viewAwareStatusChangedWindowEvent = new WeakEvent<EventHandler<ViewAwareStatusWindowChanged>>();
        }
        #endregion
	
        #region Public Properties

        private Cinch.ViewMode _currentViewMode;
        /// <summary>
        /// Virtual default of Common; a derived view model overrides it to report its own module.
        /// </summary>
        public virtual InfusionModules CurrentModule
        {
            get { return InfusionModules.Common; }
        }

        /// <summary>
        /// Built once from a lambda so the property name is taken from the expression, and the same
        /// args object is reused on every notification.
        /// </summary>
        public static readonly PropertyChangedEventArgs _currentViewModeEventArgs = Cinch.ObservableHelper.CreateArgs<InfViewModelBase>(x => x.CurrentViewMode);
        public virtual Cinch.ViewMode CurrentViewMode
        {
            get { return _currentViewMode; }
            set
            {
                // The field is assigned before children are visited, so if the child graph loops
                // back to this instance, the nested set finds an equal value and stops. For
                // example, setting a parent to a new mode updates each child, and a child holding
                // the parent sees no change, which ends the recursion. Children are updated before
                // this instance's notification fires.
                if (_currentViewMode != value)
                {
                    _currentViewMode = value;                   
                    foreach (IViewModelBase child in ChildVMs)
                         child.CurrentViewMode = _currentViewMode;
                    NotifyPropertyChanged(_currentViewModeEventArgs);
                }
            }
        }

		private ISessionObjects sessionObject;
        public ISessionObjects _sessionObject
        {
            // The lazy path assigns through the property setter rather than the field, so the
            // first read also raises PropertyChanged. If the container has no single
            // ISessionObjects export, MEF's GetExport throws here.
            get {
                if (sessionObject == null)
                    _sessionObject = MEFedMVVM.ViewModelLocator.ViewModelRepository.Instance.Resolver.Container.GetExport<ISessionObjects>().Value;

                return sessionObject; }
            set
            {
                if (sessionObject != value)
                {
                    sessionObject = value;
                    NotifyPropertyChanged(sessionObjectEventArgs);
                }
            }
        }

        public static readonly PropertyChangedEventArgs sessionObjectEventArgs = Cinch.ObservableHelper.CreateArgs<InfViewModelBase>(x => x._sessionObject);
		
		/// <summary>
		/// Static, so all view models share one message box service, and the setter raises no
		/// notification because there is no instance to raise it on.
		/// </summary>
		private static Cinch.IMessageBoxService messageBoxService;
        public static Cinch.IMessageBoxService _messageBoxService
        {
            get
            {
                if (messageBoxService == null)
                    _messageBoxService = MEFedMVVM.ViewModelLocator.ViewModelRepository.Instance.Resolver.Container.GetExport<IMessageBoxService>().Value;

                return messageBoxService;
            }
            set
            {
                if (messageBoxService != value)
                {
                    messageBoxService = value;
                }
            }
        }

		/// <summary>
		/// Static like the message box service; replacing it through the setter affects every view
		/// model at once.
		/// </summary>
		private static IUIVisualizerService uiVisualizerService;
        public static IUIVisualizerService _uiVisualizerService
        {
            get {

                if (uiVisualizerService == null)
                    _uiVisualizerService = MEFedMVVM.ViewModelLocator.ViewModelRepository.Instance.Resolver.Container.GetExport<IUIVisualizerService>().Value;

                return uiVisualizerService; }
            set
            {
                if (uiVisualizerService != value)
                {
                    uiVisualizerService = value;
                }
            }
        }

		/// <summary>
		/// Per-instance, unlike the two static services above, and it raises PropertyChanged when
		/// it is first resolved or replaced.
		/// </summary>
		private IViewAwareStatus viewAwareStatusService;
        public IViewAwareStatus _viewAwareStatusService
        {
            get
            {
                if (viewAwareStatusService == null)
                    _viewAwareStatusService = MEFedMVVM.ViewModelLocator.ViewModelRepository.Instance.Resolver.Container.GetExport<IViewAwareStatus>().Value;
                    
                return viewAwareStatusService;
            }
            set
            {
                if (viewAwareStatusService != value)
                {
                    viewAwareStatusService = value;
                    NotifyPropertyChanged(viewAwareStatusServiceEventArgs);
                }
            }
        }

        public static readonly PropertyChangedEventArgs viewAwareStatusServiceEventArgs = Cinch.ObservableHelper.CreateArgs<InfViewModelBase>(x => x._viewAwareStatusService);
		
		private IOpenFileService openFileService;
        public IOpenFileService _openFileService
        {
            get {
                if (openFileService == null)
                    _openFileService = MEFedMVVM.ViewModelLocator.ViewModelRepository.Instance.Resolver.Container.GetExport<IOpenFileService>().Value;

                return openFileService; }
            set
            {
                if (openFileService != value)
                {
                    openFileService = value;
                    NotifyPropertyChanged(_openFileServiceEventArgs);
                }
            }
        }

        public static readonly PropertyChangedEventArgs _openFileServiceEventArgs = Cinch.ObservableHelper.CreateArgs<InfViewModelBase>(x => x._openFileService);

		private ISaveFileService saveFileService;
        public ISaveFileService _saveFileService
        {
            get {

                if (saveFileService == null)
                    _saveFileService = MEFedMVVM.ViewModelLocator.ViewModelRepository.Instance.Resolver.Container.GetExport<ISaveFileService>().Value;
                return saveFileService; }
            set
            {
                if (saveFileService != value)
                {
                    saveFileService = value;
                    NotifyPropertyChanged(_saveFileServiceEventArgs);
                }
            }
        }

        public static readonly PropertyChangedEventArgs _saveFileServiceEventArgs = Cinch.ObservableHelper.CreateArgs<InfViewModelBase>(x => x._saveFileService);
        
        /// <summary>
        /// The _sessionObject getter already resolves the export on first use; the result is
        /// whatever helper the session currently holds, which may be null.
        /// </summary>
        public IClientHelper CurrentClientHelper
        {
            get 
            {
                if (_sessionObject == null)
                    _sessionObject = MEFedMVVM.ViewModelLocator.ViewModelRepository.Instance.Resolver.Container.GetExport<ISessionObjects>().Value;

                return _sessionObject.CurrentClientHelper; 
            }
        }
        
        public DOUserSession CurrentUserSession
        {
            get
            {
                if (_sessionObject == null)
                    _sessionObject = MEFedMVVM.ViewModelLocator.ViewModelRepository.Instance.Resolver.Container.GetExport<ISessionObjects>().Value;
                return _sessionObject.CurrentUserSession;
            }
        }
        public static readonly PropertyChangedEventArgs _currentUserSessionEventArgs = Cinch.ObservableHelper.CreateArgs<InfViewModelBase>(x => x.CurrentUserSession);

        /// <summary>
        /// On first read the settings are fetched from the client security layer and stored on the
        /// session object, not on this view model. Later reads by any view model using that same
        /// session object get the stored value without another fetch.
        /// </summary>
        public DOApplicationSettingContext CurrentApplicationSettingContext
        {
            get {

                // If CurrentClientHelper is null when no context has been stored yet, the call on
                // the next line throws NullReferenceException.
                if (_sessionObject.CurrentApplicationSettingContext == null)
                {
                    _sessionObject.CurrentApplicationSettingContext = CurrentClientHelper.ClientSecurity.GetApplicationSettingsContext();
                }

                return _sessionObject.CurrentApplicationSettingContext;
            }
            set
            {
                // Only this instance raises the notification; other view models reading the same
                // session object are not told that the context changed.
                if (_sessionObject.CurrentApplicationSettingContext != value)
                {
                    _sessionObject.CurrentApplicationSettingContext = value;
                    NotifyPropertyChanged(_currentApplicationSettingContextEventArgs);
                }
            }
        }

        public static readonly PropertyChangedEventArgs _currentApplicationSettingContextEventArgs = Cinch.ObservableHelper.CreateArgs<InfViewModelBase>(x => x.CurrentApplicationSettingContext);
		
		private bool _isFloat;
        public bool IsFloat
        {
            get { return _isFloat; }
            set 
            {
                if (_isFloat != value)
                {
                    _isFloat = value;
                    NotifyPropertyChanged(_isFloatEventArgs);
                }
            }

        }

        public static readonly PropertyChangedEventArgs _isFloatEventArgs = Cinch.ObservableHelper.CreateArgs<InfViewModelBase>(x => x.IsFloat);
		
		/// <summary>
		/// Starts true, independent of IsFloat, which the constructor also sets to true.
		/// </summary>
		private bool _canFloat = true;
        public bool CanFloat
        {
            get { return _canFloat; }
            set
            {
                if (_canFloat != value)
                {
                    _canFloat = value;
                    NotifyPropertyChanged(_canFloatEventArgs);
                }
            }
        }

        public static readonly PropertyChangedEventArgs _canFloatEventArgs = Cinch.ObservableHelper.CreateArgs<InfViewModelBase>(x => x.CanFloat);
		
		private bool _isUnitTest;
        public bool IsUnitTest
        {
            get { return _isUnitTest; }
            set
            {
                if (_isUnitTest != value)
                {
                    _isUnitTest = value;
                    NotifyPropertyChanged(_isUnitTestEventArgs);
                }
            }
        }

        public static readonly PropertyChangedEventArgs _isUnitTestEventArgs = InfObservableHelper.CreateArgs<InfViewModelBase>(x => x.IsUnitTest);
		
		/// <summary>
		/// The list starts empty, so view-mode propagation is a no-op until children are added.
		/// Adding items to the existing list raises no notification and does not copy the current
		/// view mode to the new child; only the setter, which replaces the whole list, notifies.
		/// </summary>
		private List<IViewModelBase> _childVMs = new List<IViewModelBase>();
        public List<IViewModelBase> ChildVMs
        {
            get { return _childVMs; }
            set 
            {
                if (_childVMs != value)
                {
                    _childVMs = value;
                    NotifyPropertyChanged(_childVMsEventArgs);
                }
            }
        }

        public static readonly PropertyChangedEventArgs _childVMsEventArgs = Cinch.ObservableHelper.CreateArgs<InfViewModelBase>(x => x.ChildVMs);
		
        #endregion

        #region Public Methods

        protected override void OnDispose()
        {
            base.OnDispose();
        }

        /// <summary>
        /// Default answer is true; virtual so a derived view model can return false.
        /// </summary>
        public virtual bool CanClose()
        {
            return true;
        }

        #region ViewAware Status WeakEvent
        /// <summary>
        /// Handlers are kept in a WeakEvent rather than an ordinary delegate field. Because this
        /// property is publicly settable, assigning a new WeakEvent discards every handler already
        /// added through ViewAwareStatusChanged.
        /// </summary>
        public WeakEvent<EventHandler<ViewAwareStatusChanged>> _viewAwareStatusChangedEvent { get; set; }
        public event EventHandler<ViewAwareStatusChanged> ViewAwareStatusChanged
        {
            add { _viewAwareStatusChangedEvent.Add(value); }
            remove { _viewAwareStatusChangedEvent.Remove(value); }
        }

        /// <summary>
        /// Same arrangement as above for window-level status changes, with the same effect if the
        /// property is reassigned.
        /// </summary>
        public WeakEvent<EventHandler<ViewAwareStatusWindowChanged>> _viewAwareStatusChangedWindowEvent { get; set; }
        public event EventHandler<ViewAwareStatusWindowChanged> ViewAwareStatusWindowChanged
        {
            add { _viewAwareStatusChangedWindowEvent.Add(value); }
            remove { _viewAwareStatusChangedWindowEvent.Remove(value); }
        }

        #endregion
        /// <summary>
        /// Uses Normal priority, so the focus request runs after queued work of higher priority but
        /// ahead of render and Loaded work.
        /// </summary>
        public void RaiseFocusEvent(string focusProperty, Dispatcher currentDispatcher)
        {
            RaiseFocusEvent(focusProperty, currentDispatcher, DispatcherPriority.Normal);
        }

        public void RaiseFocusEvent(string focusProperty, Dispatcher currentDispatcher, DispatcherPriority priority)
        {
            // BeginInvoke queues the call and returns at once, so the base focus event fires later
            // on the dispatcher's thread. Passing a lower priority such as Loaded lets binding and
            // render work already in the queue finish first. A null dispatcher throws
            // NullReferenceException here rather than inside the queued call.
            currentDispatcher.BeginInvoke(new Action(() => base.RaiseFocusEvent(focusProperty)), priority, null);
        }
        #endregion
    }
}
