/*
 * Sync state exposed by ISaveSetExt.SynchronizationState; Synchronized is 0.
 */
namespace GarroTia.RemotingSharedLib.Business
{
    public enum SynchronizationState
    {
        Synchronized,
        NotSynchronized,
        Error
    }
}
