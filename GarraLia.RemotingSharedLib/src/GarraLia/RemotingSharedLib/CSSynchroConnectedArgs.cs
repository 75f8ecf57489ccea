using System;

namespace GarraLia.RemotingSharedLib
{
    /// <summary>
    /// The control station opened or closed its remote configuration connection.
    /// </summary>
    [Serializable]
    public class CSSynchroConnectedArgs : EventArgs
    {
        public bool Connected { get; set; }
    }
}
