using System.Collections.Generic;
using System.Runtime.Remoting.Messaging;
using GarraLia.RemotingSharedLib.Business.IOSystem;
using GarraLia.RemotingSharedLib.Business.Preferences;
using GarraLia.RemotingSharedLib.Utils;
using GarraLia.RemotingSharedLib.Business.Filesystem;

namespace GarraLia.RemotingSharedLib.Remoting
{
    /// <summary>
    /// The backup server.
    /// </summary>
    public interface IRemotingServer
    {
        /// <summary>
        /// Describes whether the server is currently marked as "paused" or not.
        /// </summary>
        bool IsServerPaused { get; }

        /// <summary>
        /// A list of volumes for which shadow copies can be taken.
        /// </summary>
        IList<string> VssRestorableGroups { get; }

        /// <summary>
        /// A flag indicating whether the server is in REMOTE mode (value = false) or not (value = true). When
        /// data is typed in through the GUI it is always put in the LOCAL property (description below). When that
        /// data is saved it is copied to the REMOTE property and saved to remote storage.
        /// </summary>
        bool IsNotRemoteConfigurationMode { get; }

        /// <summary>
        /// Indicates whether a client is still connected to the server via a GUI. If this
        /// returns false, the service will wait a couple of seconds and then shut down. If
        /// however it returns true the server won't shut down and won't restart itself.
        /// </summary>
        bool Poll();

        /// <summary>
        /// Subscribe the new client for push events.
        /// </summary>
        void Connect(IRemotingClient caller);

        /// <summary>
        /// Unsubscribe the client from the event broker push events.
        /// </summary>
        void Disconnect(IRemotingClient caller);

        /// <summary>
        /// Hands out the saveset manager as a remoting reference; the savesets themselves are
        /// reached through it rather than through the server. Clients should fetch it after Connect
        /// so that push events for saveset changes reach them.
        /// </summary>
        IRemotingSaveSetManager GetRemotingSaveSetManager();

        /// <summary>
        /// Returns the configuration object for the server. Together with
        /// IsNotRemoteConfigurationMode it decides whether edits go to the local copy or the remote
        /// copy, so read that flag before assuming which copy is being changed.
        /// </summary>
        IRemotingConfig GetRemotingConfig();

        /// <summary>
        /// Returns a boolean if there are a pending transfer.
        /// </summary>
        bool CheckActiveOrPendingTransfer();

        /// <summary>
        /// Puts the scheduler on standby without deleting any scheduled tasks. Backups stop firing
        /// until StartScheduler is called, while GetNextBackupFireUTCTime on a saveset may still
        /// report a pending time. Always pair the two calls; nothing shown here restarts the
        /// scheduler on its own.
        /// </summary>
        void StandByScheduler();

        /// <summary>
        /// Restarts the scheduler after StandByScheduler. DeleteScheduledTask on a saveset can shut
        /// the scheduler down when no tasks are left, so calling this with no tasks may leave
        /// nothing to fire.
        /// </summary>
        void StartScheduler();

        /// <summary>
        /// Stop any tank reset and pause all current tank operations
        /// </summary>
        void PauseAll();

        /// <summary>
        /// Start all stopped operations (if there was a tank reset in the past and aborted by the user, it is stopped)
        /// </summary>
        void ResumeAll();

        /// <summary>
        /// Returns a client communication object resulting form the disk usage of a local computer.
        /// Disk usage is the sum of volumes usage and tank backup size.
        /// </summary>
        DiskUsageInfo GetDiskUsage(string path);

        /// <summary>
        /// Pauses server, stop all tasks and block backup task
        /// </summary>
        void PauseServer();

        /// <summary>
        /// Continues server, stated all task and accept backup task
        /// </summary>
        void ContinueServer();

        /// <summary>
        /// Shut down the computer, whether a disk backup or not. This saves the save sets and shuts down the server but does not return a result
        /// because the server process is terminated so quickly that the GUI interprets this as failure to send the command. On the other hand we
        /// need to be sure that the save sets really have been saved, but this renders a confirmation of the save sets unnecessary.
        /// </summary>
        void ShutdownNow();

        /// <summary>
        /// Reboot the computer, whether a disk backup or not. Otherwise same as ShutdownNow.
        /// </summary>
        void RebootNow();

        /// <summary>
        /// Abort the pending shutdown
        /// </summary>
        void ShutdownAbort();

        /// <summary>
        /// Return capped value for Mtu preferred value
        /// </summary>
        int GetPreferredMtu();

        /// <summary>
        /// Return the currently used link Mtu
        /// </summary>
        int GetConnectedAdapterMtu();

        /// <summary>
        /// Sets the currently used link Mtu
        /// </summary>
        void SetConnectedAdapterMtu(int mtu);

        /// <summary>
        /// This method initializes a list of special paths on which server should watch
        /// </summary>
        void SetUserPaths(string userSID, string appData, string localAppData, string favorite, string userProfile, string userName);

        /// <summary>
        /// Get a list of local disks and volumes from server
        /// </summary>
        IEnumerable<VolumeInformations> GetDisksAndVolumes();

        /// <summary>
        /// Returns file &amp; folder entites of each file &amp; folder that are immediate child of the current parameter (that itself
        /// can be file or folder).
        /// </summary>
        /// <param name="path">can be file or directory.</param>
        /// <returns>If item is folder returned item will be files and folders inside that folder.If item is file
        /// then there will be only itself</returns>
        DirectoryItem GetFolderInfo(string path);

        /// <summary>
        /// This method watches whether there is new connection or disconnection to any drive or not.
        /// </summary>
        void SetDriveWatchers();

        /// <summary>
        /// Can the backup server write to a particular path?
        /// </summary>
        /// <param name="path">absolute path to the location that needs to be written to</param>
        bool IsFolderWritable(string path);

        /// <summary>
        /// Searches all filesystem snapshots and shadow copies for files whose
        /// names contain the supplied string. This method performs a search, socketing the snapshots
        /// back to the calling client.
        /// </summary>
        /// <param name="searchText">the string to search for, should not be empty.</param>
        /// <param name="client">the client making the request. Use GetClient() to get it.</param>
        [OneWay]
        void Search(string searchText, IRemotingClient client);

        /// <summary>
        /// Searches a specific saveset's file &amp; folder filesystem snapshots and shadow copies for files whose
        /// names contain the supplied string. This method performs a search, socketing the snapshots
        /// back to the calling client.
        /// </summary>
        /// <param name="searchText">the string to search for, should not be empty.</param>
        /// <param name="savesetId">specific saveset to include in the search.</param>
        /// <param name="client">the client making the request. Use GetClient() to get it.</param>
        [OneWay]
        void Search(string searchText, int savesetId, IRemotingClient client);

        /// <summary>
        /// Aborts a search in progress, if any.
        /// </summary>
        [OneWay]
        void CancelSearch();

        /// <summary>
        /// Forces resuming interrupted backups
        /// </summary>
        [OneWay]
        void ResumeAbortedBackups(bool forceResume);
    }
}
