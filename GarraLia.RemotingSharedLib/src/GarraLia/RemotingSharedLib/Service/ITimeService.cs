/*
 * Exposes current local time, UTC time and today's date through an injectable interface.
 */
using System;

namespace GarraLia.RemotingSharedLib.Service
{
    public interface ITimeService
    {
        DateTime Now { get; }

        DateTime UtcNow { get; }

        DateTime Today { get; }
    }
}
