using System.Linq;
using GarraLia.RemotingSharedLib.Business.Communication;
using GarraLia.Utils.Extensions.Core;

namespace GarraLia.RemotingSharedLib.Business.SaveSetContent
{
    /// <summary>
    /// Classifies run results and per-file states into success, warning, error, restorable and
    /// removed buckets; every caller that colours or counts reports goes through these lists.
    /// </summary>
    public static class FileStateHelper
    {
        /// <summary>
        /// Every FileState value once (aliases share a value, and GetEnumValues gives one entry per name).
        /// </summary>
        public static readonly FileState[] AllStates = typeof(FileState).GetEnumValues().Cast<FileState>().Distinct().ToArray();

        /// <summary>
        /// Gets a value indicating whether the processing succeeded
        /// </summary>
        /// <value>
        ///   <c>true</c> if the processing succeeded; otherwise, <c>false</c>.
        /// </value>
        public static bool IsSucceeded(this ReportResult reportResult)
        {
            // A result missing from all three ReportResult lists makes Succeeded, Warning and
            // Error all false, so a new enum value must be added to one of them.
            return reportResult.In(ReportResult.BackupSuccessful,
                ReportResult.RestoreSuccessful, ReportResult.DeletionSuccessful, ReportResult.SynchroSuccessful);
        }

        /// <summary>
        /// Gets a value indicating whether the processing warning
        /// </summary>
        /// <value>
        ///   <c>true</c> if the processing warning; otherwise, <c>false</c>.
        /// </value>
        public static bool IsWarning(this ReportResult reportResult)
        {
            // Stops, lost connections, incomplete runs, setup problems and a full disk count as
            // warnings, not errors, so the run still shows as partly usable.
            return reportResult.In(ReportResult.BackupManualStop, ReportResult.RestoreManualStop,
                ReportResult.BackupConnectionLostWarning, ReportResult.RestoreConnectionLostWarning,
                ReportResult.BackupUncomplete, ReportResult.RestoreUncomplete, ReportResult.PowerVerificationError,
                ReportResult.PlanificationError, ReportResult.UnauthorizedComputer, ReportResult.NoFilesScanned,
                ReportResult.InvalidTempFolder, ReportResult.LocalBackupFolderNotFound,
                ReportResult.LocalStorageCorruptedError, ReportResult.SuspendedSaveSet,
                ReportResult.BackupRansomwareWarning, ReportResult.BackupAuthenticationError,
                ReportResult.RestoreAuthenticationError, ReportResult.BackupInvalidPathInSelectionWarning, ReportResult.DiskFull);
        }

        /// <summary>
        /// Gets a value indicating whether the processing failed
        /// </summary>
        /// <value>
        ///   <c>true</c> if the processing failed; otherwise, <c>false</c>.
        /// </value>
        public static bool IsError(this ReportResult reportResult)
        {
            // A lost connection is listed both as a warning and as an error; the two enum values
            // are distinct and must stay in their own list.
            return reportResult.In(ReportResult.BackupConnectionLostError,
                ReportResult.RestoreConnectionLostError, ReportResult.DisabledAccount,
                ReportResult.DeletionFailed, ReportResult.BackupFailed, ReportResult.RestoreFailed,
                ReportResult.BackupFailedWithoutSnapshot, ReportResult.MaintenanceModeError, ReportResult.SynchroFailed,
                ReportResult.HashBlockMissing, ReportResult.LocalBackupSnapshotsDesynchronization);
        }

        /// <summary>
        /// Gets a value indicating whether the processing failed
        /// </summary>
        /// <value>
        ///   <c>true</c> if the processing failed; otherwise, <c>false</c>.
        /// </value>
        public static bool IsError(this FileState state)
        {
            // Only these per-file states count as errors; everything in the warning list below is
            // a file-level warning.
            return state.In(FileState.BackupFailed, FileState.RestoreFailed, FileState.InvalidFilter, FileState.ServerError,
                FileState.HashBlockNotFound, FileState.CommunicationLost);
        }

        /// <summary>
        /// Gets a value indicating whether the processing warning
        /// </summary>
        /// <value>
        ///   <c>true</c> if the processing warning; otherwise, <c>false</c>.
        /// </value>
        public static bool IsWarning(this FileState state)
        {
            return state.In(
                FileState.InUse,
                FileState.PathTooLong,
                FileState.AvailableFreeSpace,
                FileState.StockSizeTooSmall,
                FileState.FileNotFound,
                FileState.DirectoryNotFound,
                FileState.InvalidFile,
                FileState.TooMuchOpenConnection,
                FileState.NetworkShareUnavailable,
                FileState.InvalidPathChars,
                FileState.AccessDenied,
                FileState.ManualStop,
                FileState.InvalidToolIntegration,
                FileState.MultipleConnectionByUser,
                FileState.FileNotAvailable,
                FileState.VirusDetected,
                FileState.DiskCorrupted,
                FileState.FileCorrupted,
                FileState.RestorePermissionFailed,
                FileState.SemaphoreTimeoutPeriodExpired,
                FileState.TimeSkewBetweenClientServer);
        }

        /// <summary>
        /// Gets a value indicating whether the file can be restored
        /// </summary>
        /// <value>
        ///   <c>true</c> if the file can be restored; otherwise, <c>false</c>.
        /// </value>
        public static bool IsRestorable(this FileState state)
        {
            // InvalidToolIntegration and FileCorrupted are both warnings and restorable, so a file
            // can be flagged and still offered for restore.
            return state.In(FileState.BackupOk, FileState.NotModified, FileState.HashServer, FileState.InvalidToolIntegration,
                FileState.FileCorrupted);
        }

        /// <summary>
        /// Builds the list from the enum each call, so it follows any change to IsRestorable
        /// without a second list to keep in sync.
        /// </summary>
        public static FileState[] RestorableStates()
        {
            // GetEnumValues returns every declared value once; aliases sharing a number would each
            // appear.
            return typeof(FileState).GetEnumValues()
                .Cast<FileState>()
                .Where(IsRestorable)
                .ToArray();
        }

        /// <summary>
        /// Excluded and unselected files count as removed together with deleted ones.
        /// </summary>
        public static bool IsRemoved(this FileState state)
        {
            return state.In(FileState.RemoveOk, FileState.Excluded, FileState.UnSelected);
        }
    }
}
