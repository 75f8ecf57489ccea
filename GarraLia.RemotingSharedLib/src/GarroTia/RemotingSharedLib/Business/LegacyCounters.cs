/*
 * Enum of counters with a single member, VersionId, valued 1.
 */
namespace GarroTia.RemotingSharedLib.Business
{
    public enum LegacyCounters
    {
        VersionId = 1
    }
}
