/*
 * Static clock that forwards every read to a replaceable ITimeService, starting with
 * DefaultTimeService; ResetDefaultService puts that default back.
 */
using System;
using GarraLia.Utils;

namespace GarraLia.RemotingSharedLib.Service
{
    public static class TimeService
    {
        private static readonly ITimeService _default;
        private static ITimeService _current;

        static TimeService()
        {
            _default = new DefaultTimeService();
            _current = _default;
        }

        public static DateTime Now
        {
            get { return _current.Now; }
        }

        public static DateTime UtcNow
        {
            get { return _current.UtcNow; }
        }

        public static DateTime Today
        {
            get { return _current.Today; }
        }

        public static ITimeService Current
        {
            get { return _current; }
        }

        /// <summary>
        /// The returned object's action restores the service current at this call, so scopes unwind
        /// in reverse order: after SetCurrent(B) then SetCurrent(C), undoing the first scope before
        /// the second ends with B.
        /// </summary>
        public static IDisposable SetCurrent(ITimeService service)
        {
            var previous = _current;
            _current = service;
            return new DisposableAction(() => { _current = previous; });
        }

        public static void ResetDefaultService()
        {
            _current = _default;
        }
    }
}
