/*
 * Worker with one Process and one Abort overload for each work item type. A work item given this
 * worker can call the overload for its own type.
 */
using GarraLia.ProcessToolbox.WorkItems;

namespace GarraLia.ProcessToolbox.Interfaces
{
    public interface IItemWorker
    {
        void ProcessItem(BlockWorkItem item);
        void ProcessItem(FileWorkItem item);
        void ProcessItem(DirectoryWorkItem item);
        void ProcessItem(GroupWorkItem item);
        void ProcessItem(VolumeWorkItem item);
        void AbortItem(BlockWorkItem item);
        void AbortItem(FileWorkItem item);
        void AbortItem(DirectoryWorkItem item);
        void AbortItem(GroupWorkItem item);
        void AbortItem(VolumeWorkItem item);
    }
}
