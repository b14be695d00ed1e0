// Stand-in for the Cinch MVVM library (not served by any registry), written from this project's callers.
using System;
using System.Collections.Generic;
using System.Reflection;

namespace Cinch
{
    /// <summary>An event whose subscribers are held weakly: a subscriber that is collected is dropped.</summary>
    public class WeakEvent<TDelegate> where TDelegate : class
    {
        private readonly List<Tuple<WeakReference, MethodInfo>> _handlers = new List<Tuple<WeakReference, MethodInfo>>();
        private readonly List<Delegate> _staticHandlers = new List<Delegate>();

        public void Add(TDelegate handler)
        {
            var d = (Delegate)(object)handler;
            if (d == null)
                return;
            if (d.Target == null)
                _staticHandlers.Add(d);
            else
                _handlers.Add(Tuple.Create(new WeakReference(d.Target), d.Method));
        }

        public void Remove(TDelegate handler)
        {
            var d = (Delegate)(object)handler;
            if (d == null)
                return;
            _staticHandlers.Remove(d);
            _handlers.RemoveAll(h => !h.Item1.IsAlive || (ReferenceEquals(h.Item1.Target, d.Target) && h.Item2 == d.Method));
        }

        /// <summary>Calls each subscriber that is still alive with the sender and the event's arguments.</summary>
        public void Raise(object sender, EventArgs e)
        {
            _handlers.RemoveAll(h => !h.Item1.IsAlive);
            foreach (var handler in _handlers.ToArray())
            {
                object target = handler.Item1.Target;
                if (target != null)
                    Invoke(handler.Item2, target, sender, e);
            }
            foreach (var handler in _staticHandlers.ToArray())
                Invoke(handler.Method, handler.Target, sender, e);
        }

        private static void Invoke(MethodInfo method, object target, object sender, EventArgs e)
        {
            try
            {
                method.Invoke(target, new[] { sender, e });
            }
            catch (TargetInvocationException ex)
            {
                System.Runtime.ExceptionServices.ExceptionDispatchInfo.Capture(ex.InnerException).Throw();
            }
        }
    }
}

namespace Cinch
{
    public static class EventHandlerUtils
    {
        /// <summary>A handler that holds the given one's target weakly; once the target is collected it unregisters itself.</summary>
        public static EventHandler<TEventArgs> MakeWeak<TEventArgs>(this EventHandler<TEventArgs> handler, Action<EventHandler<TEventArgs>> unregister)
            where TEventArgs : EventArgs
        {
            if (handler.Target == null)
                return handler;
            var target = new WeakReference(handler.Target);
            MethodInfo method = handler.Method;
            EventHandler<TEventArgs> weak = null;
            weak = (sender, e) =>
            {
                object alive = target.Target;
                if (alive != null)
                    method.Invoke(alive, new[] { sender, e });
                else
                    unregister(weak);
            };
            return weak;
        }
    }
}
