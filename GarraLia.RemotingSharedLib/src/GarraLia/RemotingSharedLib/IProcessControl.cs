/*
 * Contract to pause, continue or cancel a running process, recording whether the user cancelled,
 * with an optional automatic stop time.
 */
using System;

namespace GarraLia.RemotingSharedLib
{
    public interface IProcessControl
    {
        bool IsPaused {  get; }
        DateTime? AutoStopTime {  get; set; }

        void Cancel(bool cancelledByUser);
        void Pause();
        void Continue();
        void CheckStopEvents(long timeout = 0);

        bool ShouldReconnect { get; set; }
    }
}
