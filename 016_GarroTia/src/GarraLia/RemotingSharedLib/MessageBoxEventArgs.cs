using System;

namespace GarraLia.RemotingSharedLib
{
    /// <summary>
    /// Argument of MessageBoxEventHandler. No code raises or reads it yet.
    /// </summary>
    [Serializable]
    public class MessageBoxEventArgs : EventArgs
    {
    }
}
