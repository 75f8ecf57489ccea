/*
 * Holds the key strings under which the Quartz jobs here read their processor, saveset and
 * container.
 */
namespace GarraLia.Business.Jobs
{
    internal static class DataMapEntry
    {
        public const string JobProcessor = "JobProcessor";
        public const string SaveSet = "SaveSet";
        public const string Task = "Task";
        public const string Unity = "Unity";
        public const string IsScheduled = "Scheduled";
    }
}
