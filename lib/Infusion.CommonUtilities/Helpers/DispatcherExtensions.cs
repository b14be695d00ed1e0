using System;
using System.Windows.Threading;

namespace Infusion.CommonUtilities.Helpers
{
    public static class DispatcherExtensions
    {
        /// <summary>Runs the action now when on the dispatcher's thread, else on that thread (waiting for it).</summary>
        public static void InvokeIfRequired(this Dispatcher dispatcher, Action action, DispatcherPriority priority = DispatcherPriority.Normal)
        {
            if (dispatcher.CheckAccess())
                action();
            else
                dispatcher.Invoke(priority, action);
        }
    }
}
