// Stand-in for the Cinch MVVM library (not served by any registry), written from this project's callers.
using System;
using System.Windows.Threading;

namespace Cinch
{
    public static class DispatcherExtensions
    {
        /// <summary>Runs the action on the dispatcher's thread: at once when already there, else waiting for it.</summary>
        public static void InvokeIfRequired(this Dispatcher dispatcher, Action action, DispatcherPriority priority = DispatcherPriority.Normal)
        {
            if (dispatcher.CheckAccess())
                action();
            else
                dispatcher.Invoke(priority, action);
        }

        /// <summary>Queues the action on the dispatcher's thread at background priority.</summary>
        public static void InvokeAsynchronouslyInBackground(this Dispatcher dispatcher, Action action)
        {
            dispatcher.BeginInvoke(action, DispatcherPriority.Background);
        }
    }
}
