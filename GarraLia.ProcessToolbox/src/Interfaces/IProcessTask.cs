/*
 * Contract for a task that ProcessBuilder.Run resolves and then starts.
 */
namespace GarraLia.ProcessToolbox.Interfaces
{
    public interface IProcessTask
    {
        void Start();
    }
}
