/*
 * Read-only view of a queued or running job as SequentialJobProcessor exposes it; the kind decides
 * shutdown ordering and which jobs count as transfers.
 */
using Quartz;
using System;

namespace GarroTia.RemotingServer.Jobs
{
    public interface IJobDescription
    {
        JobKey Key { get; }
        JobKind Kind { get; }
        bool IsRunning { get; }
        bool IsComplete { get; }
        bool Succeeded { get; }
        DateTimeOffset? FireTimeUtc { get; }
        void Cancel();
    }

    public enum JobKind
    {
        Backup,
        Restore,
        Update,
        Shutdown,
        Sync,
        BreadPolling,
    }
}
