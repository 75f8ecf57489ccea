/*
 * Declares the read-only view of the server-side application preferences: backup execution, report
 * e-mails, bandwidth limits, stand-by window, alerts, disconnected storage and platform. Each
 * property carries a System.ComponentModel DefaultValue. Several TimeSpan, double, long and int
 * members give that default as a string, so whatever reads the attribute must convert the text to
 * the property type. IServerApplicationPref extends this interface with setters, and
 * IRemotingConfig exposes it as its Server property.
 */
namespace GarraLia.RemotingSharedLib.Business.Preferences
{
    using GarraLia.RemotingSharedLib.Business.UserContent;
    using Newtonsoft.Json;
    using System;
    using System.ComponentModel;

    public interface IRemotingServerApplicationPref
    {
        [DefaultValue("")]
        string TempFolder { get; }

        [DefaultValue(false)]
        bool MinimizeOnLaunch { get; }

        [DefaultValue(true)]
        [JsonProperty("ExecuteBackupInBackground")]
        bool ExecuteBackupInForeground { get; }

        [DefaultValue(true)]
        bool ShowSplashScreen { get; }

        [DefaultValue(false)]
        bool DontSendReport { get; }

        [DefaultValue(false)]
        bool SendReportOnlyWhenErrorOnBackup { get; }

        [DefaultValue(true)]
        bool SendReportAfterEachBackup { get; }

        [DefaultValue("")]
        [Exportable(false)]
        string Email { get; }

        [DefaultValue(false)]
        bool IsCustomBandwidthUsage { get; }

        [DefaultValue(1024)]
        double TransferSpeed { get; }

        [DefaultValue(false)]
        bool UseAlwaysOptionalTransferSpeed { get; }

        /// <summary>
        /// Together with the end time below, the defaults give an optional transfer speed window
        /// from 08:00 to 20:00.
        /// </summary>
        [DefaultValue("08:00")]
        TimeSpan OptionalTransferSpeedStartTime { get; }

        [DefaultValue("20:00")]
        TimeSpan OptionalTransferSpeedEndTime { get; }

        [DefaultValue(false)]
        bool ShutdownComputerPostTasks { get; }

        [DefaultValue("08:00")]
        TimeSpan StartTime { get; }

        [DefaultValue(true)]
        bool CanStartBackupWhileOnBattery { get; }

        [DefaultValue(false)]
        bool IsStandByTime { get; }

        /// <summary>
        /// The default stand-by window runs from 14:00 to 18:00.
        /// </summary>
        [DefaultValue("14:00")]
        TimeSpan StandByStartTime { get; }

        [DefaultValue("18:00")]
        TimeSpan StandByFinishTime { get; }

        [DefaultValue("25")]
        double RetentionAlertPercentage { get; }

        [DefaultValue(true)]
        bool IsRetentionAlert { get; }

        [DefaultValue("25")]
        double StorageGainAlertPercentage { get; }

        [DefaultValue(true)]
        bool IsStorageGainAlert { get; }

        [DefaultValue(true)]
        bool IsEmptySelectionAlert { get; }

        [DefaultValue("90")]
        long AutomaticAnalysisIntervall { get; }

        [DefaultValue(false)]
        bool IsAutomaticAnalysisAlert { get; }

        [DefaultValue(true)]
        bool IsCorruptedDiskAlert { get; }

        [DefaultValue(true)]
        bool IsRansomwareAlert { get; }

        [DefaultValue(false)]
        bool DontDisplayBackupMessage { get; }

        [DefaultValue(false)]
        bool DontDisplayNetworkConnectedMessage { get; }

        [DefaultValue(false)]
        bool DontDisplayRestoreMessage { get; }

        [DefaultValue("")]
        string DisconnectedStorageRoot { get; }

        [DefaultValue("20")]
        int DisconnectedQuota { get; }

        [DefaultValue(true)]
        bool AutoSynchronise { get; }

        [DefaultValue(true)]
        bool RemoteBrowsingAllowed { get; }

        [DefaultValue(false)]
        bool IsBackupPolicyMember { get; }

        [DefaultValue(OperationSystemPlatform.Unknown)]
        OperationSystemPlatform OperationSystemPlatform { get; }

        [DefaultValue(EncryptionMode.NONE)]
        [Exportable(false)]
        EncryptionMode EncryptionMode { get; }

        /// <summary>
        /// The only member here with a setter, so it can be changed even through this otherwise
        /// read-only view.
        /// </summary>
        [DefaultValue(2)]
        int PollingInterval { get; set; }
    }
}
