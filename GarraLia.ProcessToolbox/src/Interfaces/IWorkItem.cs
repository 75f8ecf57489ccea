/*
 * Work item that can be processed or aborted by a given IItemWorker.
 */
namespace GarraLia.ProcessToolbox.Interfaces
{
    public interface IWorkItem
    {
        void Process(IItemWorker worker);
        void Abort(IItemWorker worker);
    }
}
