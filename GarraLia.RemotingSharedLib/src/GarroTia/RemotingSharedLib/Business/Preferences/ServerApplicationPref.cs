using System;
using System.ComponentModel;
using System.Linq;
using System.Reflection;
using GarroTia.RemotingSharedLib.Business.UserContent;
using GarroTia.RemotingSharedLib.Utils;
using Newtonsoft.Json;

namespace GarroTia.RemotingSharedLib.Business.Preferences
{
    /// <summary>
    /// Server application preferences.
    /// </summary>
    /// <remarks>
    /// Stored on server as .xml file.
    /// </remarks>
    [Serializable]
    public class ServerApplicationPref : IServerApplicationPref
    {
        /// <summary>
        /// Defaults are applied from the DefaultValue attributes on the IServerApplicationPref
        /// interface.
        /// </summary>
        public ServerApplicationPref()
        {
            SetDefaultValues();
        }

        #region IServerApplicationPref Members

        /// <summary>
        /// Folder for storing temporaries files, mainly used for snapshot and encrypted files
        /// </summary>
        public string TempFolder { get; set; }

        /// <summary>
        /// Mode of encryption that will be used for transfer
        /// </summary>
        public EncryptionMode EncryptionMode { get; set; }

        /// <summary>
        /// Active the possibility to use a password to access configuration.
        /// </summary>
        public bool UseAccessPassword { get; set; }

        /// <summary>
        /// Password to access configuration.
        /// </summary>
        public string AccessPassword { get; set; }

        /// <summary>
        /// Notify the user when an automatic backup is about to begin
        /// </summary>
        public bool NotifyOnAutomaticBackupStartup { get; set; }

        /// <summary>
        /// Indicate if the backup client should be minimized on launch
        /// </summary>
        public bool MinimizeOnLaunch { get; set; }

        /// <summary>
        /// Indicate if backup should be executed in foreground or in background
        /// </summary>
        [JsonProperty("ExecuteBackupInBackground")]
        public bool ExecuteBackupInForeground { get; set; }

        /// <summary>
        /// Indicate if never send reports
        /// </summary>
        public bool DontSendReport { get; set; }

        /// <summary>
        /// Indicate if reports are only send when backup errors occur.
        /// </summary>
        public bool SendReportOnlyWhenErrorOnBackup { get; set; }

        /// <summary>
        /// Usless since 9.2.0
        /// </summary>
        public bool SendReportAfterEachBackup { get; set; }

        /// <summary>
        /// Email on witch the reports should be sent. Multiple addresses separated by ';'.
        /// </summary>
        public string Email { get; set; }

        /// <summary>
        /// Indicate if we are using a special configuration for the bandwidth
        /// </summary>
        public bool IsCustomBandwidthUsage { get; set; }

        /// <summary>
        /// Bandwidth threshold specified by an end user in case of custom configuration the bandwidth usage (in Kio/s)
        /// </summary>
        public double TransferSpeed { get; set; }

        /// <summary>
        /// If the Optional Transfert Speed should be always applied
        /// </summary>
        public bool UseAlwaysOptionalTransferSpeed { get; set; }

        /// <summary>
        /// Time since when the Optional Transfert Speed should be applied
        /// </summary>
        public TimeSpan OptionalTransferSpeedStartTime { get; set; }

        /// <summary>
        /// Time until when the Optional Transfert Speed should be applied
        /// </summary>
        public TimeSpan OptionalTransferSpeedEndTime { get; set; }

        /// <summary>
        /// Maximum bandwidth threshold applied when administrator updates the client (in Kio/s). [0..TransferSpeed]
        /// </summary>
        public double MaxTransferSpeed { get; set; }

        /// <summary>
        /// Indicate if we need to shutdown this machine after backup if any post-tasks must be followed by shutdown
        /// </summary>
        public bool ShutdownComputerPostTasks { get; set; }

        /// <summary>
        /// Backup start date if not starting by scheduler
        /// </summary>
        public TimeSpan StartTime { get; set; }

        /// <summary>
        /// If a task can be run while machine does not run on main battery
        /// </summary>
        public bool CanStartBackupWhileOnBattery { get; set; }

        /// <summary>
        /// Indicate wether or not to start the backup at a prefferd time
        /// </summary>
        public bool IsStandByTime { get; set; }

        /// <summary>
        /// Start (included) time for backup starting if permitted. Only applicable if IsStandByTime at true.
        /// </summary>
        public TimeSpan StandByStartTime { get; set; }

        /// <summary>
        /// End (included) time for backup if permitted. Only apllicable if IsStandByTime is at true.
        /// </summary>
        public TimeSpan StandByFinishTime { get; set; }

        /// <summary>
        /// Additional delay to wait after an error ocurred and before retrying. 30s to 1mn. If at <em>0</em> increase retries.
        /// </summary>
        public int BackOff { get; set; }

        /// <summary>
        /// Info for developpement and uninstall mode
        /// When undinstall, users could choose (or not) to see the windebugger attached at startup (not only in the console)
        /// </summary>
        public bool WaitDebuggerAttached { get; set; }

        /// <summary>
        /// Percentage threshold for the retention alert
        /// </summary>
        public double RetentionAlertPercentage { get; set; }

        /// <summary>
        /// Display the alert popup to end user
        /// </summary>
        public bool IsRetentionAlert { get; set; }

        /// <summary>
        /// Percentage threshold for the storage gain alert
        /// </summary>
        public double StorageGainAlertPercentage { get; set; }

        /// <summary>
        /// Display the alert popup to end user
        /// </summary>
        public bool IsStorageGainAlert { get; set; }

        /// <summary>
        /// Display the alert popup to end user
        /// </summary>
        public bool IsEmptySelectionAlert { get; set; }

        /// <summary>
        /// Schedule frequency used to run automatic analysis
        /// </summary>
        public long AutomaticAnalysisIntervall { get; set; }

        /// <summary>
        /// Display the alert popup to end user
        /// </summary>
        public bool IsAutomaticAnalysisAlert { get; set; }

        /// <summary>
        /// Display the alert popup to end user
        /// </summary>
        public bool IsCorruptedDiskAlert { get; set; }

        /// <summary>
        /// Display the ransomware alert popup to end user
        /// </summary>
        public bool IsRansomwareAlert { get; set; }
        /// <summary>
        /// Display the backup information to end user
        /// </summary>
        public bool DontDisplayBackupMessage { get; set; }

        /// <summary>
        /// Display the network connected information to end user
        /// </summary>
        public bool DontDisplayNetworkConnectedMessage { get; set; }

        /// <summary>
        /// Display the restore information to end user
        /// </summary>
        public bool DontDisplayRestoreMessage { get; set; }
        /// <summary>
        /// Storage root path when stored on a disconnected media
        /// </summary>
        public string DisconnectedStorageRoot { get; set; }
        /// <summary>
        /// Max free kb when storage is on disconnect media
        /// </summary>
        public int DisconnectedQuota { get; set; }
        /// <summary>
        /// End of offline backup, should we automatically synchronise or leave to user
        /// </summary>
        public bool AutoSynchronise { get; set; }
        #endregion

        /// <summary>
        /// Reads the interface properties, so a DefaultValue placed on this class's own property is
        /// ignored. Each failure is swallowed separately so the other defaults still apply.
        /// </summary>
        void SetDefaultValues()
        {
            foreach (var prop in typeof(IServerApplicationPref).GetProperties())
            {
                try
                {
                    var dv = prop.GetCustomAttributes(typeof(DefaultValueAttribute), true).Cast<DefaultValueAttribute>().FirstOrDefault();
                    // Could fail for ReadOnly properties...
                    if (dv != null) ReflectionHelper.SetPropertyValue(this, prop, dv.Value);
                }
                catch (Exception) { }
            }
        }
    }
}
