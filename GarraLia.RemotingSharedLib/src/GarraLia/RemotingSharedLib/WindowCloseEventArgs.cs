using System;

namespace GarraLia.RemotingSharedLib
{
    /// <summary>
    /// Tells the main window how to close (MainWindowViewModelBase.OnCloseAppEvent).
    /// </summary>
    public class WindowCloseEventArgs : EventArgs
    {
        public WindowCloseAction CloseAction { get; set; }
    }
}
