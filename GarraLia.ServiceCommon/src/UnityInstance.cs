/*
 * String names for named instance registrations. A named lookup must match the registered string
 * exactly, so changing a value here changes which registration every user of that constant
 * resolves.
 */
namespace GarraLia.ServiceCommon
{
    public static class UnityInstance
    {
        public const string BlockRepository = "BlockRepository Instance";
        public const string SequenceRepository = "SequenceRepository Instance";
        public const string BMRRestoreDiskTargets = "BMR restore disk targets";
        public const string BMRDisksTarget = "BMR restore disk view models";
        public const string LocalPath = "Local Path";
        public const string BMROfflinePath = "BMR Offline Path";
        public const string GranularVolumes = "BMR Granular Drives";
        public const string BMRDiskPackInfo = "BMR Disk pack info";
    }
}
