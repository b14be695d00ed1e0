/*
 * Event-argument types that carry a view-aware status object, one for a view and one for a window;
 * they are the argument types of the two view-aware events in InfValidatingViewModelBase.
 */
using System;
using Cinch;

namespace Infusion.ViewModels
{
    public class ViewAwareStatusWindowChanged : EventArgs
    {
        IViewAwareStatusWindow _viewAwareStatus;

        /// <summary>
        /// Leaves ViewAwareStatus null until the settable property is assigned.
        /// </summary>
        public ViewAwareStatusWindowChanged() { }

        public ViewAwareStatusWindowChanged(IViewAwareStatusWindow viewAware)
        {
            _viewAwareStatus = viewAware;
        }

        public IViewAwareStatusWindow ViewAwareStatus
        {
            get { return _viewAwareStatus; }
            set { _viewAwareStatus = value; }
        }
    }

    public class ViewAwareStatusChanged : EventArgs
    {
        IViewAwareStatus _viewAwareStatus;

        public ViewAwareStatusChanged() { }

        public ViewAwareStatusChanged(IViewAwareStatus viewAware)
        {
            _viewAwareStatus = viewAware;
        }

        public IViewAwareStatus ViewAwareStatus
        {
            get { return _viewAwareStatus; }
            set { _viewAwareStatus = value; }
        }
    }
}
