/*
 * A plain data holder for one volume: its id, name and file count, its error, warning and overall
 * FileState values, and a processed flag.
 */
using GarraLia.RemotingSharedLib.Business.SaveSetContent;

namespace GarraLia.DataAccess.Repositories
{
    internal class VolumeInfos
    {
        public long Id { get; set; }
        public string VolumeName { get; set; }
        public long FileCount { get; set; }
        public FileState ErrorState { get; set; }
        public FileState WarningState { get; set; }
        public FileState State { get; set; }
        public bool Processed { get; set; }
    }
}
