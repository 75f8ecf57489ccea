/*
 * Declares two preference contracts: ISaveSetPreferences for file handling and script options, and
 * IServerApplicationPref for folders, encryption, access password, reports, bandwidth, timing,
 * alerts and disconnected storage. Defaults are recorded with DefaultValueAttribute, which only
 * stores a value and does not initialise the property, so each implementation must set these
 * values itself. Several defaults are given as text rather than in the property's own type, so any
 * code reading the attribute must convert them. The file-handling members share one
 * CategoryAttribute group, which a PropertyGrid shows under a single heading.
 */
using System.ComponentModel;
using GarroTia.RemotingSharedLib.Impersonation;
using GarroTia.RemotingSharedLib.Utils;
using GarroTia.RemotingSharedLib.Business.SaveSetContent;
using GarroTia.RemotingSharedLib.Business.UserContent;

namespace GarroTia.RemotingSharedLib.Business.Preferences
{

    public interface ISaveSetPreferences
    {
        [DefaultValue(7)]
        [Category(/*L-Begin*/"File Management")]
        int SnapshotDeletionDelay { get; set; }

        [DefaultValue(true)]
        [Category(/*L-Begin*/"File Management")]
        bool SaveOpenFiles { get; set; }

        [DefaultValue(true)]
        [Category(/*L-Begin*/"File Management")]
        bool SaveHiddenFiles { get; set; }

        [DefaultValue(false)]
        [Category(/*L-Begin*/"File Management")]
        bool SaveSystemFiles { get; set; }

        [DefaultValue(true)]
        [Category(/*L-Begin*/"File Management")]
        bool SavePathTooLongFiles { get; set; }

        [DefaultValue(true)]
        [Category(/*L-Begin*/"File Management")]
        bool SaveAccessDeniedFiles { get; set; }

        [DefaultValue(false)]
        [Category(/*L-Begin*/"File Management")]
        bool RunScriptBefore { get; set; }

        [DefaultValue("")]
        [Category(/*L-Begin*/"File Management")]
        string ScriptBefore { get; set; }

        [DefaultValue(false)]
        [Category(/*L-Begin*/"File Management")]
        bool RunScriptAfter { get; set; }

        [DefaultValue("")]
        [Category(/*L-Begin*/"File Management")]
        string ScriptAfter { get; set; }

        /// <summary>
        /// Carries neither DefaultValue nor Category, unlike the file-handling settings above it,
        /// so no default is recorded for it.
        /// </summary>
        long LastAutomaticAnalysisDate { get; set; }

        [DefaultValue(false)]
        bool IsDisconnectable { get; set; }
    }
    public interface IServerApplicationPref
    {
        [DefaultValue("")]
        string TempFolder { get; set; }

        /// <summary>
        /// Typed with the EncryptionMode enum, whose NONE member is 0, and the attribute records
        /// that member as the default.
        /// </summary>
        [DefaultValue(EncryptionMode.NONE)]
        [Exportable(false)]
        EncryptionMode EncryptionMode { get; set; }

        [DefaultValue(false)]
        [Exportable(false)]
        bool UseAccessPassword { get; set; }

        [DefaultValue("")]
        [Exportable(false)]
        string AccessPassword { get; set; }

        [DefaultValue(true)]
        bool NotifyOnAutomaticBackupStartup { get; set; }

        [DefaultValue(false)]
        bool MinimizeOnLaunch { get; set; }

        /// <summary>
        /// Json.NET reads and writes this property under the key ExecuteBackupInBackground rather
        /// than under the property name. Renaming the property leaves the key unchanged, but
        /// editing the attribute would stop existing JSON from filling the property.
        /// </summary>
        [DefaultValue(true)]
        [Newtonsoft.Json.JsonProperty("ExecuteBackupInBackground")]
        bool ExecuteBackupInForeground { get; set; }

        [DefaultValue(false)]
        bool DontSendReport { get; set; }

        [DefaultValue(false)]
        bool SendReportOnlyWhenErrorOnBackup { get; set; }

        [DefaultValue(true)]
        bool SendReportAfterEachBackup { get; set; }

        [DefaultValue("")]
        [Exportable(false)]
        string Email { get; set; }

        [DefaultValue(false)]
        bool IsCustomBandwidthUsage { get; set; }

        /// <summary>
        /// TransferSpeed and MaxTransferSpeed both default to 1024 and are doubles, so fractional
        /// speeds can be held.
        /// </summary>
        [DefaultValue(1024)]
        double TransferSpeed { get; set; }

        [DefaultValue(false)]
        bool UseAlwaysOptionalTransferSpeed { get; set; }

        /// <summary>
        /// The default is text that TimeSpan parsing reads as hours and minutes. For example,
        /// "08:00" gives 8 hours, and with the "20:00" end below the window spans 12 hours.
        /// </summary>
        [DefaultValue("08:00")]
        System.TimeSpan OptionalTransferSpeedStartTime { get; set; }

        [DefaultValue("20:00")]
        System.TimeSpan OptionalTransferSpeedEndTime { get; set; }

        [DefaultValue(1024)]
        double MaxTransferSpeed { get; set; }

        [DefaultValue(false)]
        bool ShutdownComputerPostTasks { get; set; }

        [DefaultValue("08:00")]
        System.TimeSpan StartTime { get; set; }

        [DefaultValue(true)]
        bool CanStartBackupWhileOnBattery { get; set; }

        [DefaultValue(false)]
        bool IsStandByTime { get; set; }

        /// <summary>
        /// With these defaults the stand-by window runs from 14:00 to 18:00, a span of 4 hours.
        /// </summary>
        [DefaultValue("14:00")]
        System.TimeSpan StandByStartTime { get; set; }

        [DefaultValue("18:00")]
        System.TimeSpan StandByFinishTime { get; set; }

        /// <summary>
        /// The default is the string "10", not the int 10, so code taking defaults from the
        /// attribute must convert it before assigning it.
        /// </summary>
        [DefaultValue("10")]
        int BackOff { get; set; }

        [Exportable(false)]
        bool WaitDebuggerAttached { get; set; }

        [DefaultValue("25")]
        double RetentionAlertPercentage { get; set; }

        [DefaultValue(true)]
        bool IsRetentionAlert { get; set; }

        [DefaultValue("25")]
        double StorageGainAlertPercentage { get; set; }

        [DefaultValue(true)]
        bool IsStorageGainAlert { get; set; }

        [DefaultValue(true)]
        bool IsEmptySelectionAlert { get; set; }
        [DefaultValue("90")]
        long AutomaticAnalysisIntervall { get; set; }
        [DefaultValue(false)]
        bool IsAutomaticAnalysisAlert { get; set; }
        [DefaultValue(true)]
        bool IsCorruptedDiskAlert { get; set; }
        [DefaultValue(true)]
        bool IsRansomwareAlert { get; set; }

        [DefaultValue(false)]
        bool DontDisplayBackupMessage { get; set; }

        [DefaultValue(false)]
        bool DontDisplayNetworkConnectedMessage { get; set; }

        [DefaultValue(false)]
        bool DontDisplayRestoreMessage { get; set; }

        [DefaultValue("")]
        string DisconnectedStorageRoot { get; set; }

        [DefaultValue("20")]
        int DisconnectedQuota { get; set; }

        [DefaultValue(true)]
        bool AutoSynchronise { get; set; }

    }

}
