/*
 * Serializable settings object whose constructor fills in defaults by reflection. SetDefaultValues
 * walks the properties declared on IServerApplicationPref, reads each DefaultValueAttribute and
 * passes its value to ReflectionHelper.SetPropertyValue for this instance. Properties without the
 * attribute keep the CLR default, such as false, 0, null or a zero TimeSpan. Json.NET reads and
 * writes the remaining auto-properties by name, except for one renamed key.
 */
using Newtonsoft.Json;
using GarraLia.RemotingSharedLib.Business.UserContent;
using GarraLia.RemotingSharedLib.Utils;
using System;
using System.ComponentModel;
using System.Linq;
using System.Reflection;

namespace GarraLia.RemotingSharedLib.Business.Preferences
{
    [Serializable]
    public class ServerApplicationPref : IServerApplicationPref
    {
        public ServerApplicationPref()
        {
            SetDefaultValues();
        }

        public string TempFolder { get; set; }

        public EncryptionMode EncryptionMode { get; set; }

        public int PollingInterval { get; set; }

        public bool NotifyOnAutomaticBackupStartup { get; set; }

        public bool MinimizeOnLaunch { get; set; }

        /// <summary>
        /// This is stored in JSON under "ExecuteBackupInBackground", so renaming either the
        /// property or the key breaks reading saved settings unless both agree.
        /// </summary>
        [JsonProperty("ExecuteBackupInBackground")]
        public bool ExecuteBackupInForeground { get; set; }

        public bool ShowSplashScreen { get; set; }

        public bool DontSendReport { get; set; }

        public bool SendReportOnlyWhenErrorOnBackup { get; set; }

        public bool SendReportAfterEachBackup { get; set; }

        public string Email { get; set; }

        public bool IsCustomBandwidthUsage { get; set; }

        public double TransferSpeed { get; set; }
        
        public bool UseAlwaysOptionalTransferSpeed { get; set; }

        public TimeSpan OptionalTransferSpeedStartTime { get; set; }

        public TimeSpan OptionalTransferSpeedEndTime { get; set; }

        public double MaxTransferSpeed { get; set;  }
          
        public bool ShutdownComputerPostTasks { get; set; }

        public TimeSpan StartTime { get; set; }

        public bool CanStartBackupWhileOnBattery { get; set; }

        public bool IsStandByTime { get; set; }

        public TimeSpan StandByStartTime { get; set; }

        public TimeSpan StandByFinishTime { get; set; }

        public int BackOff { get; set; }

        public bool WaitDebuggerAttached { get; set; }

        public double RetentionAlertPercentage { get; set; }

        public bool IsRetentionAlert { get; set; }

        public double StorageGainAlertPercentage { get; set; }

        public bool IsStorageGainAlert { get; set; }

        public bool IsEmptySelectionAlert { get; set; }

        public long AutomaticAnalysisIntervall { get; set; }

        public bool IsAutomaticAnalysisAlert { get; set; }

        public bool IsCorruptedDiskAlert { get; set; }
      
        public bool IsRansomwareAlert { get; set; }

        public bool DontDisplayBackupMessage { get; set; }

        public bool DontDisplayNetworkConnectedMessage { get; set; }

        public bool DontDisplayRestoreMessage { get; set; }

        public string DisconnectedStorageRoot { get; set; }

        public int DisconnectedQuota { get; set; }

        public bool AutoSynchronise { get; set; }

        public bool RemoteBrowsingAllowed { get; set; }

        public bool IsBackupPolicyMember { get; set; }

        private void SetDefaultValues()
        {
            // The loop reads the interface rather than this class, because attributes placed on
            // interface members are not seen on the implementing properties. GetProperties on an
            // interface type also skips members of any interfaces it inherits.
            foreach (PropertyInfo p in typeof(IServerApplicationPref).GetProperties())
            {
                // Each property is handled on its own, so a value that cannot be assigned is
                // skipped and the others still get their defaults.
                try
                {
                    var att = p.GetCustomAttributes(typeof(DefaultValueAttribute), true).Cast<DefaultValueAttribute>().FirstOrDefault();
                    if (att != null)
                        ReflectionHelper.SetPropertyValue(this, p, att.Value);
                }
                catch (Exception) {}
            }
        }

        public OperationSystemPlatform OperationSystemPlatform { get; set; }
    }
}
