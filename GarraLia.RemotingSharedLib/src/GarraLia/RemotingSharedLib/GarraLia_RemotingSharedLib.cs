using GarraLia.RemotingSharedLib.Business.Communication;
using GarraLia.RemotingSharedLib.Remoting;
using GarraLia.RemotingSharedLib.Utils;
using System;
using System.Linq;
using System.Runtime;
using GarraLia.RemotingSharedLib.Business.Preferences;
using GarraLia.RemotingSharedLib.Business;
using GarraLia.RemotingSharedLib.Business.UserContent;
using GarraLia.RemotingSharedLib.Business.CustomApplications;
using GarraLia.RemotingSharedLib.Business.IOSystem;
using GarraLia.RemotingSharedLib.Business.SaveSetContent;

namespace GarraLia.RemotingSharedLib
{
    /// <summary>
    /// Mode used to warn backup server that backups are running
    /// or not needed
    /// </summary>
    [Serializable]
    public enum MessageEventType
    {
        /// <summary>
        /// Default mode used to indicate that the client does not take
        /// responsibility in the definition of the displayMode attribute
        /// of the MessageEventArgs. This displayMode will be decided 
        /// by the backup server
        /// </summary>
        Default,
        /// <summary>
        /// Indicates that a task which was to be executed, could not be
        /// because the backup agent was running on battery
        /// </summary>
        DontStartTaskWhileOnBattery,
        /// <summary>
        /// Indicates that a Backup Error has occured. The client must
        /// have been passed an exception or a string in the MessageEventArgs
        /// </summary>
        BackupError,
        /// <summary>
        /// Indicates that a Restore Error has occured. The client must
        /// have been passed an exception or a string in the MessageEventArgs
        /// </summary>
        RestoreError,
        /// <summary>
        /// Indicates a Network error. The client must
        /// have been passed an exception or a string in the MessageEventArgs
        /// </summary>
        [Obsolete]
        NetworkError,
        /// <summary>
        /// Indiaces an error on Saveset open. 
        /// </summary>
        LoadSavesetError,
        /// <summary>
        /// Indicates that the Server is going to shutdown his machine.
        /// All the transfersmust be stopped. Part of Stop - shutdown features
        /// </summary>
        ShutdownNow,
        /// <summary>
        /// Indicates that the updater has done the update so the client
        /// will be warned to restart to use the newly installed version.
        /// </summary>
        RestartAfterUpdate,
        /// <summary>
        /// Indicates that the the application is on maintenance mode
        /// </summary>
        MaintenanceMode,
        /// <summary>
        /// Indicates that the Offline Backup Saveset Status has been modified and its modification is read only by the client
        /// </summary>
        UpdateSaveSetStatus,
        ERROR = 10,
        EndOfSuspend = 11,
        Error = ERROR,
        Fatal = 12,
        MoveToGarraLiaService = RestartAfterUpdate,
        RestrictedPolicyChanged = 14,
        SaveSetObsolete = 15,
        SaveSetSuspended = 16,
        ServiceError = LoadSavesetError,
        ShutdownComputerRequest = 18,
        UnauthorizedRestricted = 19,
        Updated = RestartAfterUpdate,
        WARNING = 21,
        Warning = WARNING,
        IsOnBattery = DontStartTaskWhileOnBattery,
        LaptopOnBattery = DontStartTaskWhileOnBattery,
        Maintenance = MaintenanceMode,
        SaveSetStatusUpdated = UpdateSaveSetStatus,
        ShutdownComputer = ShutdownComputerRequest,
    }
    /// <summary>
    /// Handle how the message box must appear to the user
    /// </summary>
    [Serializable]
    public delegate void MessageBoxEventHandler(
    object sender, MessageBoxEventArgs e);
    /// <summary>
    /// Handle how the backup server will display messages
    /// </summary>
    [Serializable]
    public delegate void MessageEventHandler(MessageEventArgs e);
    /// <summary>
    /// Handle how to react when the progression is over
    /// </summary>
    [Serializable]
    public enum ProgressState
    {
        Running,
        End,
        ENDED = End,
        LastEventToTriggered = End,
        NoEvent = 2,
    }
    /// <summary>
    /// Handle how to react when the window is closing
    /// </summary>
    [Serializable]
    public enum WindowCloseAction
    {
        Close,
        Hide,
        Minimize,
        Show,
        HideOnly = 4,
        Kill = 5,
        Normal = 6,
        Shutdown = 7,
        CancelShutdown = 8,
        Exit = 9,
    }
    /// <summary>
    /// Handle how to display the progression
    /// </summary>
    [Serializable]
    public delegate void ProgressHandler(ProgressEventArgs e);
    /// <summary>
    /// Handle how the progression window must appear to the user
    /// </summary>
    [Serializable]
    public delegate void ProgressScanHandler(ProgressDirectoryScanArgs e);
    /// <summary>
    /// The delegate types here are Serializable because remoting passes them between the interface
    /// and the service.
    /// </summary>
    [Serializable]
    public delegate void ProgressTransferHandler(ProgressTransferArgs e);

    public delegate void RaiseCSSynchroConnectedEventHandler(bool connected);
    /// <summary>
    /// The default means a caller that omits the argument does not go to the dashboard.
    /// </summary>
    public delegate void RaiseCSUpdatedEventHandler(bool goToDashboard = false);

    /// <summary>
    /// Events emitted by devices (for example USB devices)
    /// </summary>
    public enum DeviceEvent
    {
        /// <summary>
        /// Device inserted in the system.
        ///
        /// Initiated from a service start up event on an NT-based opetating system, or a user-initiated insertion event when the system is running.
        /// </summary>
        Arrival = 0x8000,
        /// <summary>
        /// A request to remove a device or piece of media is made. This can be denied by any application or driver (it's like a 'Shall I?').
        /// </summary>
        QueryRemove = 0x8001,
        /// <summary>
        /// The removal request for a device or media was denied. Message only.
        /// </summary>
        QueryRemoveFailed = 0x8002,
        /// <summary>
        /// The device or media is about to be removed, this cannot be denied.
        /// </summary>
        RemovePending = 0x8003,
        /// <summary>
        /// Device or media has been removed. Message only.
        /// </summary>
        RemoveComplete = 0x8004,
        /// <summary>
        /// Indicates that a device or volume has been changed in some way. The content of the lParam parameter provides more information.
        /// </summary>
        Specific = 0x8005,
        /// <summary>
        /// Device event of driver type. GUID must be specified in vendor part of device event. Since verison XP this type is supported in services only.
        /// </summary>
        Custom = 0x8006
    }
}
