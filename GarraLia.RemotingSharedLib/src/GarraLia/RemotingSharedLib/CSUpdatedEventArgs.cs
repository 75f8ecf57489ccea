using System;

namespace GarraLia.RemotingSharedLib
{
    /// <summary>
    /// The control station changed the configuration.
    /// </summary>
    [Serializable]
    public class CSUpdatedEventArgs : EventArgs
    {
        public bool Updated { get; set; }

        public bool GoToDashboard { get; set; }
    }
}
