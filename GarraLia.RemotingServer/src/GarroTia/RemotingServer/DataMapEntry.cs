/*
 * Keys under which the scheduled jobs read their inputs from the Quartz job data map.
 */
namespace GarroTia.RemotingServer
{
    internal static class DataMapEntry
    {
        public const string JobProcessor = "JobProcessor";
        public const string SaveSet = "SaveSet";
        public const string MessageClient = "MessageClient";
        public const string Task = "Task";
    }
}
