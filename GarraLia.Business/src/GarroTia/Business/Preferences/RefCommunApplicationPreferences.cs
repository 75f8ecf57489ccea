/*
 * Holds the preferences that LocalApplicationPreferences does not store, so that together they can
 * rebuild a full IApplicationPreferences. SetApplicationPreferences captures these values from a
 * preferences object. LocalApplicationPreferences.GetApplicationPreferences later reads them back
 * into a new one. Each schedule TimeSpan also has a string twin that formats and parses the same
 * backing value, giving it a text form for serialization or editing.
 */
using GarroTia.RemotingSharedLib.Business.Preferences;
using GarroTia.RemotingSharedLib.Business.UserContent;
using System;

namespace GarroTia.Business.Preferences
{
    [Serializable]
    public class RefCommunApplicationPreferences
    {
        #region ApplicationPreferences
        public string TempFolder { get; set; }
        public EncryptionMode EncryptionMode { get; set; }
        public bool UseAccessPassword { get; set; }
        /// <summary>
        /// SetApplicationPreferences stores "" instead of null here, but a direct assignment
        /// through this setter can still store null.
        /// </summary>
        public string AccessPassword { get; set; }
        public bool NotifyOnAutomaticBackupStartup { get; set; }
        public bool MinimizeOnLaunch { get; set; }
        public bool ExecuteBackupInBackground { get; set; }
        public bool DontStartBackupWithNetworkLimitation { get; set; }
        public bool DontSendReport { get; set; }
        public bool SendReportOnlyWhenErrorOnBackup { get; set; }
        public bool SendReportAfterEachBackup { get; set; }
        /// <summary>
        /// Unlike AccessPassword, a null Email is stored as it is on capture.
        /// </summary>
        public string Email { get; set; }
        public bool IsCustomBandwidthUsage { get; set; }
        /// <summary>
        /// Speeds and the later percentages are doubles with no clamping, so a value such as 150
        /// for a percentage stays 150.
        /// </summary>
        public double TransferSpeed { get; set; }
        public bool UseAlwaysOptionalTransferSpeed { get; set; }
        public TimeSpan OptionalTransferSpeedStartTime { get; set; }
        /// <summary>
        /// A string view over OptionalTransferSpeedStartTime with no separate storage. The getter
        /// uses TimeSpan.ToString, so 1 hour 30 minutes reads as "01:30:00". The setter uses
        /// TimeSpan.Parse, so "1.02:00:00" becomes 1 day 2 hours. Parse throws
        /// ArgumentNullException for null, FormatException for bad text and OverflowException for
        /// out-of-range parts.
        /// </summary>
        public string OptionalTransferSpeedStartTimeAsString
        {
            get { return OptionalTransferSpeedStartTime.ToString(); }
            set { OptionalTransferSpeedStartTime = TimeSpan.Parse(value); }
        }
        public TimeSpan OptionalTransferSpeedEndTime { get; set; }
        /// <summary>
        /// Same string view for the end time; setting "22:00" stores 22 hours.
        /// </summary>
        public string OptionalTransferSpeedEndTimeAsString
        {
            get { return OptionalTransferSpeedEndTime.ToString(); }
            set { OptionalTransferSpeedEndTime = TimeSpan.Parse(value); }
        }
        public double MaxTransferSpeed { get; set; }
        public bool ShutdownComputerPostTasks { get; set; }
        public TimeSpan StartTime { get; set; }
        /// <summary>
        /// Same string view for StartTime; a failed parse leaves the previous StartTime untouched,
        /// because the assignment never runs.
        /// </summary>
        public string StartTimeAsString
        {
            get { return StartTime.ToString(); }
            set { StartTime = TimeSpan.Parse(value); }
        }
        public bool CanStartBackupWhileOnBattery { get; set; }
        public bool IsStandByTime { get; set; }
        public TimeSpan StandByStartTime { get; set; }
        /// <summary>
        /// Same string view for the standby start.
        /// </summary>
        public string StandByStartTimeAsString
        {
            get { return StandByStartTime.ToString(); }
            set { StandByStartTime = TimeSpan.Parse(value); }
        }
        public TimeSpan StandByFinishTime { get; set; }
        /// <summary>
        /// Same string view for the standby finish; nothing checks that it falls after
        /// StandByStartTime.
        /// </summary>
        public string StandByFinishTimeAsString
        {
            get { return StandByFinishTime.ToString(); }
            set { StandByFinishTime = TimeSpan.Parse(value); }
        }
        public bool UseRestoreGodMode { get; set; }
        public int BackOff { get; set; }
        public bool WaitDebuggerAttached { get; set; }
        public double RetentionAlertPercentage { get; set; }
        public bool IsRetentionAlert { get; set; }
        public double StorageGainAlertPercentage { get; set; }
        public bool IsStorageGainAlert { get; set; }
        public bool IsEmptySelectionAlert { get; set; }
        /// <summary>
        /// A raw long copied as it is; no unit conversion happens here.
        /// </summary>
        public long AutomaticAnalysisIntervall { get; set; }
        public bool IsAutomaticAnalysisAlert { get; set; }
        public bool DontDisplayBackupMessage { get; set; }
        public bool DontDisplayNetworkConnectedMessage { get; set; }
        public bool DontDisplayNetworkLimitationMessage { get; set; }
        public bool DontDisplayRestoreMessage { get; set; }
        #endregion

        /// <summary>
        /// Extends Preferences and sets the newly added preferences
        /// </summary>
        /// <param name="preferences"></param>
        public void SetApplicationPreferences(IApplicationPreferences preferences)
        { 
            //The new preferences ...
            TempFolder = preferences.TempFolder;
            // Overwrites every property in the region from preferences, and a null argument throws
            // NullReferenceException. Properties held by LocalApplicationPreferences are not
            // touched.
            EncryptionMode = preferences.EncryptionMode;
            UseAccessPassword = preferences.UseAccessPassword;
            // Null is replaced by "", matching what GetApplicationPreferences does on the way
            // back.
            AccessPassword = preferences.AccessPassword ?? string.Empty;
            NotifyOnAutomaticBackupStartup = preferences.NotifyOnAutomaticBackupStartup;
            MinimizeOnLaunch = preferences.MinimizeOnLaunch;
            ExecuteBackupInBackground = preferences.ExecuteBackupInBackground;
            DontStartBackupWithNetworkLimitation = preferences.DontStartBackupWithNetworkLimitation;
            DontSendReport = preferences.DontSendReport;
            SendReportOnlyWhenErrorOnBackup = preferences.SendReportOnlyWhenErrorOnBackup;
            SendReportAfterEachBackup = preferences.SendReportAfterEachBackup;
            // Copied without a null check; the "" substitution for Email happens only in
            // LocalApplicationPreferences.GetApplicationPreferences.
            Email = preferences.Email;
            IsCustomBandwidthUsage = preferences.IsCustomBandwidthUsage;
            TransferSpeed = preferences.TransferSpeed;
            UseAlwaysOptionalTransferSpeed = preferences.UseAlwaysOptionalTransferSpeed;
            // The TimeSpans are assigned directly, bypassing the parsing string properties.
            OptionalTransferSpeedStartTime = preferences.OptionalTransferSpeedStartTime;
            OptionalTransferSpeedEndTime = preferences.OptionalTransferSpeedEndTime;
            MaxTransferSpeed = preferences.MaxTransferSpeed;
            ShutdownComputerPostTasks = preferences.ShutdownComputerPostTasks;
            StartTime = preferences.StartTime;
            CanStartBackupWhileOnBattery = preferences.CanStartBackupWhileOnBattery;
            IsStandByTime = preferences.IsStandByTime;
            StandByStartTime = preferences.StandByStartTime;
            StandByFinishTime = preferences.StandByFinishTime;
            UseRestoreGodMode = preferences.UseRestoreGodMode;
            BackOff = preferences.BackOff;
            WaitDebuggerAttached = preferences.WaitDebuggerAttached;
            RetentionAlertPercentage = preferences.RetentionAlertPercentage;
            IsRetentionAlert = preferences.IsRetentionAlert;
            StorageGainAlertPercentage = preferences.StorageGainAlertPercentage;
            IsStorageGainAlert = preferences.IsStorageGainAlert;
            IsEmptySelectionAlert = preferences.IsEmptySelectionAlert;
            AutomaticAnalysisIntervall = preferences.AutomaticAnalysisIntervall;
            IsAutomaticAnalysisAlert = preferences.IsAutomaticAnalysisAlert;
            DontDisplayBackupMessage = preferences.DontDisplayBackupMessage;
            DontDisplayNetworkConnectedMessage = preferences.DontDisplayNetworkConnectedMessage;
            DontDisplayNetworkLimitationMessage = preferences.DontDisplayNetworkLimitationMessage;
            DontDisplayRestoreMessage = preferences.DontDisplayRestoreMessage;
        }
    }
}
