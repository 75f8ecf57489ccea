/*
 * A read-only view the processor gives of a queued job: its Quartz key, kind, run and result
 * flags, fire time, and a cancel request.
 */
using System;
using GarraLia.ServiceCommon.Business;
using Quartz;

namespace GarraLia.Business.Jobs
{
    public interface IJobDescription
    {
        JobKey Key { get; }

        JobKind Kind { get; }

        bool IsRunning { get; }
        bool IsComplete{ get;}
        bool Succeeded { get; }
        DateTimeOffset? FireTimeUtc { get;}
        void Cancel();
    }
}
