/*
 * Schedules, triggers or cancels a forced machine shutdown through the Windows shutdown command.
 * One lock guards the single timer and the in-progress flag, which are shared by callers and the
 * timer's thread-pool callback, and each entry point first disposes any pending timer.
 */
using System;
using System.Diagnostics;
using System.Threading;

namespace GarroTia.RemotingSharedLib.Utils
{

    public static class ShutdownHelper
    {
        private static object thislock = new object();

        private static bool _inProgress;
        private static Timer _timer;

        public static bool ShutdownInProgress
        {
            get { return _inProgress; }
            private set
            {
                _inProgress = value;
            }
        }

        /// <summary>
        /// A second call disposes the earlier timer and replaces _timer with a new one.
        /// </summary>
        public static void DoDelayedShutdown(TimeSpan delai)
        {
            lock (thislock)
            {
                if (_timer != null)
                {
                    _timer.Dispose();
                    _timer = null;
                }
                ShutdownInProgress = true;
                // One-shot timer: a period of -1 never repeats, and the delay becomes whole
                // milliseconds, e.g. 90 seconds gives 90000.
                _timer = new Timer(OnTimerEven, null, (int)delai.TotalMilliseconds, -1);
            }
        }

        public static void ShutdownNow()
        {
            lock (thislock)
            {
                if (_timer != null)
                {
                    _timer.Dispose();
                    _timer = null;
                }
                // "-s -f -t 00" shuts down at once, forcing applications closed.
                Process.Start("Shutdown", "-s -f -t 00");
                ShutdownInProgress = false;
            }
        }

        public static void AbortShutdown()
        {
            lock (thislock)
            {
                if (_timer != null)
                {
                    _timer.Dispose();
                    _timer = null;
                }
                // "-a" is sent only while this class has a shutdown marked as pending.
                if (ShutdownInProgress)
                {
                    Process.Start("Shutdown", "-a");
                    ShutdownInProgress = false;
                }
            }
        }

        public static void OnTimerEven(object nothing)
        {
            lock (thislock)
            {
                if (_timer != null)
                {
                    _timer.Dispose();
                    _timer = null;
                }
                // If AbortShutdown or ShutdownNow ran between the timer firing and this lock, the
                // flag is false and no second shutdown starts.
                if (ShutdownInProgress)
                {
                    Process.Start("Shutdown", "-s -f -t 00");
                    ShutdownInProgress = false;
                }
            }
        }
    }
}
