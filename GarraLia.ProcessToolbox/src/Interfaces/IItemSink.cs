/*
 * Sink contracts: the untyped part is for setup and closing, and the typed part receives items.
 */
namespace GarraLia.ProcessToolbox.Interfaces
{
    public interface IItemSink
    {
        void Init();
        void End();
    }

    public interface IItemSink<in T> : IItemSink
    {
        void Process(T item);
        void Abort(T item);
    }
}
