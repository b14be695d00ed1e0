// Stand-in for the Cinch MVVM library (not served by any registry), written from this project's callers.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;

namespace Cinch
{
    /// <summary>Marks a method that receives the Mediator message of the given name.</summary>
    [AttributeUsage(AttributeTargets.Method)]
    public sealed class MediatorMessageSinkAttribute : Attribute
    {
        public MediatorMessageSinkAttribute(string message)
        {
            Message = message;
        }

        public string Message { get; private set; }
    }

    /// <summary>
    /// Delivers named messages between view models. Register finds an object's [MediatorMessageSink] methods;
    /// the object is held weakly, so a view model that is no longer used stops receiving messages.
    /// </summary>
    public class Mediator
    {
        private static readonly Mediator _instance = new Mediator();
        private readonly Dictionary<string, List<Sink>> _sinks = new Dictionary<string, List<Sink>>();
        private readonly object _lock = new object();

        public static Mediator Instance
        {
            get { return _instance; }
        }

        public void Register(object target)
        {
            const BindingFlags flags = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic;
            for (Type type = target.GetType(); type != null; type = type.BaseType)
            {
                foreach (MethodInfo method in type.GetMethods(flags | BindingFlags.DeclaredOnly))
                {
                    foreach (MediatorMessageSinkAttribute attribute in method.GetCustomAttributes(typeof(MediatorMessageSinkAttribute), false))
                        Add(attribute.Message, new Sink(target, method));
                }
            }
        }

        public void Unregister(object target)
        {
            lock (_lock)
            {
                foreach (var list in _sinks.Values)
                    list.RemoveAll(s => !s.IsAlive || ReferenceEquals(s.Target, target));
            }
        }

        public bool NotifyColleagues<T>(string message, T parameter)
        {
            List<Sink> receivers;
            lock (_lock)
            {
                if (!_sinks.TryGetValue(message, out receivers))
                    return false;
                receivers.RemoveAll(s => !s.IsAlive);
                receivers = receivers.ToList();
            }
            foreach (var sink in receivers)
                sink.Invoke(parameter);
            return receivers.Count > 0;
        }

        public void NotifyColleaguesAsync<T>(string message, T parameter)
        {
            Task.Factory.StartNew(() => NotifyColleagues(message, parameter));
        }

        private void Add(string message, Sink sink)
        {
            lock (_lock)
            {
                List<Sink> list;
                if (!_sinks.TryGetValue(message, out list))
                    _sinks[message] = list = new List<Sink>();
                if (!list.Any(s => s.Method == sink.Method && ReferenceEquals(s.Target, sink.Target)))
                    list.Add(sink);
            }
        }

        private sealed class Sink
        {
            private readonly WeakReference _target;

            public Sink(object target, MethodInfo method)
            {
                _target = new WeakReference(target);
                Method = method;
            }

            public MethodInfo Method { get; private set; }

            public object Target
            {
                get { return _target.Target; }
            }

            public bool IsAlive
            {
                get { return _target.IsAlive; }
            }

            public void Invoke(object parameter)
            {
                object target = Target;
                if (target == null)
                    return;
                object[] args = Method.GetParameters().Length == 0 ? new object[0] : new[] { parameter };
                try
                {
                    Method.Invoke(target, args);
                }
                catch (TargetInvocationException ex)
                {
                    throw ex.InnerException;
                }
            }
        }
    }
}
