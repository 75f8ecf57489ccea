namespace GarraLia.ProcessToolbox.Interfaces
{
    /// <summary>
    /// Marks a stage that ProcessBuilder runs: producers and consumers alike.
    /// </summary>
    public interface IProcessItem
    {
    }
}
