/*
 * Clock abstraction, so callers read Now, UtcNow and Today from whichever implementation they are
 * given.
 */
using System;

namespace GarroTia.RemotingSharedLib.Service
{
    public interface ITimeService
    {
        DateTime Now { get; }

        DateTime UtcNow { get; }

        DateTime Today { get; }

    }

}
