/*
 * Wraps block data as a work item whose Process and Abort hand it back to the worker's overload
 * for block items.
 */
using GarraLia.ProcessToolbox.Interfaces;
using GarraLia.ServiceCommon.Protocols.Data;

namespace GarraLia.ProcessToolbox.WorkItems
{
    public class BlockWorkItem : WorkItem<BlockData>
    {
        public override void Process(IItemWorker worker)
        {
            worker.ProcessItem(this);
        }

        public override void Abort(IItemWorker worker)
        {
            worker.AbortItem(this);
        }
    }
}
