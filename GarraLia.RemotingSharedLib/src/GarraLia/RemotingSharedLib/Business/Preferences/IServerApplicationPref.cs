/*
 * Extends the read-only server preferences with setters. Every member of
 * IRemotingServerApplicationPref is redeclared get/set with the new modifier, and three members
 * exist only here: NotifyOnAutomaticBackupStartup, MaxTransferSpeed and BackOff. A single public
 * property on an implementing class satisfies both the hidden and the hiding declaration, so one
 * object serves as both views. Attributes on the hiding declarations are separate from those on
 * the base ones, which is why every DefaultValue, JsonProperty and Exportable is copied here; a
 * changed default has to be edited in both interfaces to keep them in step.
 */
using GarraLia.RemotingSharedLib.Business.UserContent;
using Newtonsoft.Json;
using System;
using System.ComponentModel;

namespace GarraLia.RemotingSharedLib.Business.Preferences
{
    public interface IServerApplicationPref : IRemotingServerApplicationPref
    {
        [DefaultValue("")]
        new string TempFolder { get; set; }

        [DefaultValue(EncryptionMode.NONE)]
        [Exportable(false)]
        new EncryptionMode EncryptionMode { get; set; }

        [DefaultValue(true)]
        bool NotifyOnAutomaticBackupStartup { get; set; }

        [DefaultValue(false)]
        new bool MinimizeOnLaunch { get; set; }

        /// <summary>
        /// Kept identical to the base declaration so both interfaces describe the same serialized
        /// name, ExecuteBackupInBackground.
        /// </summary>
        [DefaultValue(true)]
        [JsonProperty("ExecuteBackupInBackground")]
        new bool ExecuteBackupInForeground { get; set; }

        [DefaultValue(true)]
        new bool ShowSplashScreen { get; set; }

        [DefaultValue(false)]
        new bool DontSendReport { get; set; }

        [DefaultValue(false)]
        new bool SendReportOnlyWhenErrorOnBackup { get; set; }

        [DefaultValue(true)]
        new bool SendReportAfterEachBackup { get; set; }

        [DefaultValue("")]
        [Exportable(false)]
        new string Email { get; set; }

        [DefaultValue(false)]
        new bool IsCustomBandwidthUsage { get; set; }

        [DefaultValue(1024)]
        new double TransferSpeed { get; set; }

        [DefaultValue(false)]
        new bool UseAlwaysOptionalTransferSpeed { get; set; }

        [DefaultValue("08:00")]
        new TimeSpan OptionalTransferSpeedStartTime { get; set; }

        [DefaultValue("20:00")]
        new TimeSpan OptionalTransferSpeedEndTime { get; set; }

        /// <summary>
        /// New member with the same 1024 default as TransferSpeed.
        /// </summary>
        [DefaultValue(1024)]
        double MaxTransferSpeed { get; set; }

        [DefaultValue(false)]
        new bool ShutdownComputerPostTasks { get; set; }

        [DefaultValue("08:00")]
        new TimeSpan StartTime { get; set; }

        [DefaultValue(true)]
        new bool CanStartBackupWhileOnBattery { get; set; }

        [DefaultValue(false)]
        new bool IsStandByTime { get; set; }

        [DefaultValue("14:00")]
        new TimeSpan StandByStartTime { get; set; }

        [DefaultValue("18:00")]
        new TimeSpan StandByFinishTime { get; set; }

        /// <summary>
        /// New member whose default is given as the string "10" rather than an int, so readers of
        /// the attribute must convert it.
        /// </summary>
        [DefaultValue("10")]
        int BackOff { get; set; }

        [DefaultValue("25")]
        new double RetentionAlertPercentage { get; set; }

        [DefaultValue(true)]
        new bool IsRetentionAlert { get; set; }

        [DefaultValue("25")]
        new double StorageGainAlertPercentage { get; set; }

        [DefaultValue(true)]
        new bool IsStorageGainAlert { get; set; }

        [DefaultValue(true)]
        new bool IsEmptySelectionAlert { get; set; }

        [DefaultValue("90")]
        new long AutomaticAnalysisIntervall { get; set; }

        [DefaultValue(false)]
        new bool IsAutomaticAnalysisAlert { get; set; }

        [DefaultValue(true)]
        new bool IsCorruptedDiskAlert { get; set; }

        [DefaultValue(true)]
        new bool IsRansomwareAlert { get; set; }

        [DefaultValue(false)]
        new bool DontDisplayBackupMessage { get; set; }

        [DefaultValue(false)]
        new bool DontDisplayNetworkConnectedMessage { get; set; }

        [DefaultValue(false)]
        new bool DontDisplayRestoreMessage { get; set; }

        [DefaultValue("")]
        new string DisconnectedStorageRoot { get; set; }

        [DefaultValue("20")]
        new int DisconnectedQuota { get; set; }

        [DefaultValue(true)]
        new bool AutoSynchronise { get; set; }

        [DefaultValue(true)]
        new bool RemoteBrowsingAllowed { get; set; }

        [DefaultValue(false)]
        new bool IsBackupPolicyMember { get; set; }

        [DefaultValue(OperationSystemPlatform.Unknown)]
        new OperationSystemPlatform OperationSystemPlatform { get; set; }

        /// <summary>
        /// The base interface already has a setter for PollingInterval; it is still redeclared, so
        /// this interface carries its own DefaultValue(2).
        /// </summary>
        [DefaultValue(2)]
        new int PollingInterval { get; set; }
    }
}
