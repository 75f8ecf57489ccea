using System;
using System.Threading;
using System.Windows;

namespace ElreLin.Utils
{
    /// <summary>
    /// Lets one copy of the application run per name. A second copy finds the named mutex taken,
    /// signals the first through a named event and is refused; the first then calls back the
    /// window it registered, so the window can be brought back from the tray.
    /// </summary>
    public static class SingleInstanceApp
    {
        // Held for the life of the process: the mutex is what marks this copy as the running one.
        private static Mutex _mutex;
        private static EventWaitHandle _activateEvent;

        public static bool CanStart(string name)
        {
            bool createdNew;
            _mutex = new Mutex(true, name, out createdNew);
            _activateEvent = new EventWaitHandle(false, EventResetMode.AutoReset, name + "_activate");
            if (!createdNew)
            {
                _activateEvent.Set();
                return false;
            }
            return true;
        }

        /// <summary>
        /// The callback runs on the window's dispatcher each time another copy is started. The new
        /// copy's arguments are not carried over, so it gets an empty array.
        /// </summary>
        public static void RegisterMainWindow(Window window, Action<string[]> activatedByNewInstance)
        {
            var listener = new Thread(() =>
            {
                while (_activateEvent.WaitOne())
                {
                    window.Dispatcher.BeginInvoke(activatedByNewInstance, new object[] { new string[0] });
                }
            });
            listener.IsBackground = true;
            listener.Start();
        }
    }
}
