using System;
using System.Windows.Threading;

namespace Infusion.CommonUtilities.Helpers
{
    public static class DispatcherExtensions
    {
        /// <summary>Runs the action on the dispatcher's thread: at once when already on it.</summary>
        public static void InvokeIfRequired(this Dispatcher dispatcher, Action action, DispatcherPriority priority)
        {
            if (dispatcher.CheckAccess())
                action();
            else
                dispatcher.Invoke(action, priority);
        }
    }
}
