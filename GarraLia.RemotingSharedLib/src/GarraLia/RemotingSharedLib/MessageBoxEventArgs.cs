using System;

namespace GarraLia.RemotingSharedLib
{
    /// <summary>
    /// Argument of MessageBoxEventHandler.
    /// </summary>
    [Serializable]
    public class MessageBoxEventArgs : EventArgs
    {
    }
}
