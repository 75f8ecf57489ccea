using System;

namespace GarraLia.RemotingSharedLib
{
    /// <summary>
    /// Step of the service's start-up synchronisation; Completed on the last one.
    /// </summary>
    [Serializable]
    public class SynchronisationEventArgs : EventArgs
    {
        public string Title { get; set; }

        public string Step { get; set; }

        public bool Completed { get; set; }
    }
}
