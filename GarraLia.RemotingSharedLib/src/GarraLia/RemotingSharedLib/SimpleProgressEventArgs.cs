using System;

namespace GarraLia.RemotingSharedLib
{
    /// <summary>
    /// A bare percentage, with the end and error flags.
    /// </summary>
    [Serializable]
    public class SimpleProgressEventArgs : EventArgs
    {
        public SimpleProgressEventArgs(int progress)
        {
            Progress = progress;
        }

        public int Progress { get; set; }

        public bool Completed { get; set; }

        public bool HasError { get; set; }
    }
}
