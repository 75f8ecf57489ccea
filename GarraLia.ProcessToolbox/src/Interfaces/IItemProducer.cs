/*
 * Contract for a source of items that can be started and canceled.
 */
namespace GarraLia.ProcessToolbox.Interfaces
{
    public interface IItemProducer : IProcessItem
    {
        void Start();
        void Cancel();
    }
}
