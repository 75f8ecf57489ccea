/*
 * Plain data holder for one group: its id, optional parent id, name, file count, error, warning
 * and overall FileState values, and a processed flag.
 */
using GarroTia.RemotingSharedLib.Business.SaveSetContent;

namespace GarroTia.DataAccess.Repositories
{
    class GroupInfo
    {
        public long Id { get; set; }

        public long? ParentId { get; set; }

        public string Name { get; set; }

        public long FileCount { get; set; }

        public FileState ErrorState { get; set; }

        public FileState WarningState { get; set; }

        public FileState State { get; set; }

        public bool Processed { get; set; }
    }
}
