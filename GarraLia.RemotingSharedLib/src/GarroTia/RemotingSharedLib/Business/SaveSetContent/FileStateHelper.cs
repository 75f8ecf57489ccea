/*
 * Classifies backup report results and per-file states into outcome groups by testing each value
 * against fixed lists through the In extension. Report results map to success, warning or error;
 * file states map to error, warning, restorable or removed. A value absent from a list returns
 * false, so a new enum member belongs to no group until added here.
 */
using System;
using System.Linq;
using GarroTia.RemotingSharedLib.Business.Communication;
using GarroTia.Utils.Extensions.Core;

namespace GarroTia.RemotingSharedLib.Business.SaveSetContent
{
    public static class FileStateHelper
    {
        /// <summary>
        /// Only the four successful outcomes count; manual stops and incomplete runs are warnings,
        /// not successes.
        /// </summary>
        public static bool IsSucceeded(ReportResult reportResult)
        {
            return reportResult.In(
                ReportResult.BackupSuccessful,
                ReportResult.RestoreSuccessful,
                ReportResult.DeletionSuccessful,
                ReportResult.SynchroSuccessful
            );
        }

        public static bool IsWarning(ReportResult reportResult)
        {
            return reportResult.In(
                ReportResult.BackupManualStop,
                ReportResult.RestoreManualStop,
                ReportResult.BackupConnectionLostWarning,
                ReportResult.RestoreConnectionLostWarning,
                ReportResult.BackupUncomplete,
                ReportResult.RestoreUncomplete,
                ReportResult.PowerVerificationError,
                ReportResult.PlanificationError,
                ReportResult.UnauthorizedComputer,
                ReportResult.NoFilesScanned,
                ReportResult.InvalidTempFolder,
                ReportResult.LocalBackupFolderNotFound,
                ReportResult.SuspendedSaveSet,
                ReportResult.BackupRansomwareWarning
            );
        }

        /// <summary>
        /// The three ReportResult lists share no member, so at most one of IsSucceeded, IsWarning
        /// and IsError is true for a given result.
        /// </summary>
        public static bool IsError(ReportResult reportResult)
        {
            return reportResult.In(
                ReportResult.BackupConnectionLostError,
                ReportResult.RestoreConnectionLostError,
                ReportResult.BackupAuthenticationError,
                ReportResult.RestoreAuthenticationError,
                ReportResult.DisabledAccount,
                ReportResult.DeletionFailed,
                ReportResult.BackupFailed,
                ReportResult.RestoreFailed,
                ReportResult.BackupFailedWithoutSnapshot,
                ReportResult.MaintenanceModeError,
                ReportResult.SynchroFailed
            );
        }

        public static bool IsError(FileState state)
        {
            return state.In(FileState.BackupFailed, FileState.RestoreFailed, FileState.InvalidFilter, FileState.ServerError, FileState.CommunicationLost);
        }

        public static bool IsWarning(FileState state)
        {
            return state.In(FileState.InUse, FileState.PathTooLong, FileState.AvailableFreeSpace, FileState.StockSizeTooSmall, FileState.FileNotFound,
                            FileState.DirectoryNotFound, FileState.InvalidFile, FileState.TooMuchOpenConnection, FileState.NetworkShareUnavailable, FileState.InvalidPathChars, FileState.AccessDenied,
                            FileState.ManualStop, FileState.InvalidToolIntegration, FileState.MultipleConnectionByUser, FileState.FileNotAvailable, FileState.VirusDetected, FileState.DiskCorrupted,
                            FileState.FileCorrupted);
        }

        /// <summary>
        /// InvalidToolIntegration and FileCorrupted are both warnings and restorable, so these
        /// groups overlap and can't be treated as exclusive.
        /// </summary>
        public static bool IsRestorable(FileState state)
        {
            return state.In(FileState.BackupOk, FileState.NotModified, FileState.HashServer, FileState.InvalidToolIntegration, FileState.FileCorrupted);
        }

        public static FileState[] RestorableStates()
        {
            // Builds the array from every FileState enum value filtered by IsRestorable, so it
            // stays in step with that list; a new array is allocated on each call.
            return Enum.GetValues(typeof(FileState)).Cast<FileState>().Where(IsRestorable).ToArray();
        }

        public static bool IsRemoved(FileState state)
        {
            // Removed states appear in no error or warning list.
            return state.In(FileState.RemoveOk, FileState.Excluded, FileState.UnSelected);
        }
    }
}
