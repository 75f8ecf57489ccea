/*
 * Clock that returns the system's current local time, UTC time and local date; TimeService uses it
 * by default.
 */
using System;

namespace GarraLia.RemotingSharedLib.Service
{
    public class DefaultTimeService : ITimeService
    {
        public DateTime Now
        {
            get { return DateTime.Now; }
        }

        public DateTime UtcNow
        {
            get { return DateTime.UtcNow; }
        }

        public DateTime Today
        {
            get { return DateTime.Today; }
        }
    }
}
