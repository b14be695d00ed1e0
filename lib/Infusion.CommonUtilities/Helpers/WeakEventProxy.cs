using System;
using System.Reflection;

namespace Infusion.CommonUtilities.Helpers
{
    /// <summary>
    /// Hands an event on to a handler without keeping the handler's object alive: subscribe Handler to the event;
    /// once the object is collected the event reaches nobody.
    /// </summary>
    public class WeakEventProxy<TEventArgs> where TEventArgs : EventArgs
    {
        private readonly WeakReference _target;
        private readonly MethodInfo _method;

        public WeakEventProxy(EventHandler<TEventArgs> handler)
        {
            _target = new WeakReference(handler.Target);
            _method = handler.Method;
            Handler = OnEvent;
        }

        public EventHandler Handler { get; private set; }

        private void OnEvent(object sender, EventArgs e)
        {
            object target = _target.Target;
            if (target != null)
                _method.Invoke(target, new[] { sender, e });
        }
    }
}
