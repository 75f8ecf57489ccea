using System;
using System.Windows.Threading;

namespace GarraLia.Common.Utils.Extensions
{
    /// <summary>
    /// Runs an action on a dispatcher's thread: directly when the caller is already on it,
    /// otherwise through the dispatcher.
    /// </summary>
    public static class DispatcherExtensions
    {
        /// <summary>
        /// Runs the action synchronously on the dispatcher's thread.
        /// </summary>
        public static void InvokeIfNeeded(this Dispatcher dispatcher, Action action)
        {
            if (dispatcher.CheckAccess())
                action();
            else
                dispatcher.Invoke(action);
        }

        /// <summary>
        /// Runs the action at once on the dispatcher's thread, or queues it there without waiting.
        /// </summary>
        public static void BeginInvokeIfNeeded(this Dispatcher dispatcher, Action action)
        {
            if (dispatcher.CheckAccess())
                action();
            else
                dispatcher.BeginInvoke(action);
        }
    }
}
