/*
 * Contract for a stage that processes or aborts items and is then ended.
 */
namespace GarraLia.ProcessToolbox.Interfaces
{
    public interface IItemConsumer<in T> : IProcessItem
    {
        void Process(T item);
        void Abort(T item);
        void End();
    }
}
