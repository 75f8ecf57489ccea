/*
 * Base for work items that a worker processes or aborts and that can hold an error message; the
 * generic variant adds a typed payload.
 */
using GarraLia.ProcessToolbox.Interfaces;

namespace GarraLia.ProcessToolbox.WorkItems
{
    public abstract class WorkItem : IWorkItem
    {
        public string ErrorMessage { get; set; }

        public abstract void Process(IItemWorker worker);

        public abstract void Abort(IItemWorker worker);
    }

    public abstract class WorkItem<T> : WorkItem
    {
        public T Data { get; set; }
    }
}
