/*
 * Turns raw values into localized display text: byte counts into scaled sizes, dates into a
 * template, report result codes into messages, local or UNC paths into drive labels, and schedule
 * positions into ordinal words. Patterns and messages come from LocalizedStrings.Instance. The
 * methods are static and share no state. The report, drive-label and repeat-label methods return
 * an empty string for unmatched or failing input instead of throwing.
 */
using System;
using System.Text.RegularExpressions;
using System.IO;
using GarroTia.Localization;

using GarroTia.RemotingSharedLib.Business.Communication;
namespace GarroTia.RemotingSharedLib.Utils
{
    public class FormatHelper
    {
        #region Fields

        /// <summary>
        /// Binary units of 1024, 1024 squared and 1024 cubed, each used both as a threshold and as
        /// a divisor.
        /// </summary>
        private const double KB = 1024d;
        private const double MB = 1048576d;
        private const double GB = 1073741824d;

        #endregion

        #region Format Size

        /// <summary>
        /// Picks the largest unit not above the magnitude and formats the quotient. 1536 is below
        /// MB but not below KB, so the KB pattern receives 1536 / 1024 = 1.5. Exactly 1024 already
        /// lands in the KB branch as 1, since each test is strict.
        /// </summary>
        public static string FormatSizeToString(long size)
        {
            // The sign is saved before Math.Abs drops it; Math.Abs throws OverflowException for
            // long.MinValue.
            int sign = Math.Sign(size);
            size = Math.Abs(size);
            LocalizedStrings localized = LocalizedStrings.Instance;

            string formatString;
            double formatDivider;
            if (size < KB)
            {
                formatString = localized.BFormatPattern;
                formatDivider = 1;
            }
            else if (size < MB)
            {
                formatString = localized.KBFormatPattern;
                formatDivider = KB;
            }
            else if (size < GB)
            {
                formatString = localized.MBFormatPattern;
                formatDivider = MB;
            }
            else
            {
                formatString = localized.GBFormatPattern;
                formatDivider = GB;
            }

            if (sign < 0)
            {
                // The minus goes on the pattern because the value formatted is the magnitude, so
                // -2048 becomes the KB pattern with a leading minus and the value 2; zero stays
                // unsigned.
                formatString = "-" + formatString;
            }

            // Dividing a long by a double keeps the fraction; how many decimals appear is up to
            // the localized pattern.
            return string.Format(formatString, size / formatDivider);
        }
        #endregion

        #region Formatted DateTime

        /// <summary>
        /// Argument 0 is the short date and argument 1 the short time, both in the current
        /// culture's format.
        /// </summary>
        public static string GetFormattedDateTime(DateTime time)
        {
            return string.Format(Strings.Time_Template, time.ToShortDateString(), time.ToShortTimeString());
        }

		#endregion

        #region Report Result

        /// <summary>
        /// Runs equality tests in turn and returns on the first match. The backup and restore
        /// variants of connection-lost errors, authentication errors and connection-lost warnings
        /// share one message per pair. The failed and unavailable-files codes also share a message.
        /// Any code not tested gives an empty string.
        /// </summary>
        public static string GetReportResult(ReportType type, ReportResult reportResult)
        {
            if (reportResult == ReportResult.BackupSuccessful)
                return Strings.backup_complete;

            // Backup warning
            if (reportResult == ReportResult.BackupUncomplete)
                return Strings.backup_warning;

            // Restore successfully & restore warning
            if (reportResult == ReportResult.RestoreSuccessful)
                return Strings.restore_complete;

            if (reportResult == ReportResult.RestoreUncomplete)
                return Strings.restore_warning;

            //Restore Manual Stop
            if (reportResult == ReportResult.RestoreManualStop)
                return Strings.report_result_restore_user_manual_stop;

            // Manual Stop
            if (reportResult == ReportResult.BackupManualStop)
                return Strings.report_result_user_manual_stop;

            // Connection lost
            if (reportResult == ReportResult.BackupConnectionLostError || reportResult == ReportResult.RestoreConnectionLostError)
                return Strings.report_result_connection_lost_error;
                        
            // Authentication Failed
            if (reportResult == ReportResult.BackupAuthenticationError || reportResult == ReportResult.RestoreAuthenticationError)
                return Strings.report_result_authentication_failed;


            // Backup failed
            if (reportResult == ReportResult.BackupFailed || reportResult == ReportResult.BackupUnavailableFiles)
                return Strings.report_result_backup_failed_unknown_reason;

            // Restore failed
            if (reportResult == ReportResult.RestoreFailed || reportResult == ReportResult.RestoreUnavailableFiles)
                return Strings.report_result_restore_failed_unknown_reason;

            if (reportResult == ReportResult.BackupManualStopWithError)
                return Strings.report_result_backup_manual_stop;

            if (reportResult == ReportResult.RestoreManualStopWithError)
                return Strings.report_result_restore_manual_stop;

            if (reportResult == ReportResult.BackupConnectionLostWarning || reportResult == ReportResult.RestoreConnectionLostWarning)
                return Strings.report_result_connection_lost;

            if (reportResult == ReportResult.DisabledAccount)
                return Strings.report_result_account_suspended;

            if (reportResult == ReportResult.PowerVerificationError)
                return Strings.report_result_computer_on_battery;

            if (reportResult == ReportResult.PlanificationError)
                return Strings.report_result_invalid_schedule;

            if (reportResult == ReportResult.BackupRansomwareWarning)
                return Strings.report_result_ransomware_warning;

            if (reportResult == ReportResult.UnauthorizedComputer)
                return Strings.report_result_unauthorized_computer;

            if (reportResult == ReportResult.NetworkLimitation)
                return Strings.report_result_network_limitation;

            // A scan that found no files and a backup that failed without a snapshot are both
            // shown as an empty selection.
            if (reportResult == ReportResult.NoFilesScanned || reportResult == ReportResult.BackupFailedWithoutSnapshot)
                return Strings.report_result_empty_selection;

            if (reportResult == ReportResult.DatabaseUploadFailed)
                return Strings.report_result_cannot_send_database;

            if (reportResult == ReportResult.InvalidTempFolder)
                return Strings.report_result_invalid_temp_folder;

            if (reportResult == ReportResult.LocalBackupFolderNotFound)
                return Strings.report_result_local_folder_not_found;

            if (reportResult == ReportResult.SuspendedSaveSet)
                return Strings.Suspended_SaveSet_Exception_msg;

            return string.Empty;
        }
        #endregion

        #region Get Drive Label

        /// <summary>
        /// Null gives an empty string, and a path starting with two backslashes goes to
        /// GetRemoteDriveLabel. Otherwise the label is the volume label plus the drive name without
        /// its trailing backslash, so D:\ labelled Data gives Data (D:). Any exception, such as one
        /// from an invalid drive or from a label that cannot be read, gives an empty string.
        /// </summary>
        public static string GetDriveLabel(string path)
        {
            if (path == null)
            {
                return string.Empty;
            }

            if (path.StartsWith(@"\\"))
            {
                return GetRemoteDriveLabel(path);
            }

            try
            {
				System.IO.DriveInfo driveInfo = new System.IO.DriveInfo(path);
                return string.Format("{0} ({1})", driveInfo.VolumeLabel, driveInfo.Name.TrimEnd('\\'));
            }
            catch
            {
                return string.Empty;
            }
        }
        #endregion

        #region Get Remote Path Label

        /// <summary>
        /// Trailing platform separators are trimmed, then the pattern splits a path of the form
        /// \\host\share, where the share may itself contain backslashes. For example,
        /// \\srv\backup\daily\ gives host srv and share backup\daily, which are passed to the label
        /// format as arguments 1 and 0. A path not of that shape falls back to its last segment.
        /// Null, empty input or any exception gives an empty string.
        /// </summary>
        public static string GetRemoteDriveLabel(string remotePath)
        {
            if (string.IsNullOrEmpty(remotePath))
            {
                return string.Empty;
            }

            try
            {
                if (remotePath.EndsWith(Path.DirectorySeparatorChar.ToString()))
                {
                    remotePath = remotePath.TrimEnd(Path.DirectorySeparatorChar);
                }

                // Check format
                Match m = Regex.Match(remotePath, @"\\\\(?<host>[^\\]+)\\(?<share>.+)");
                if (m.Success)
                {
                    string host = m.Groups["host"].Success ? m.Groups["host"].Value : string.Empty;
                    string share = m.Groups["share"].Success ? m.Groups["share"].Value : string.Empty;
                    return string.Format(Strings.networkDrive_labelFormat, share, host);
                }

                return Path.GetFileName(remotePath);
            }
            catch
            {
                return string.Empty;
            }
        }
        #endregion

        #region Get Reapeat Label
        /// <summary>
        /// Values 1 to 4 give the first to fourth ordinals and 5 gives the last; any other value,
        /// including 0 and negatives, gives an empty string.
        /// </summary>
        public static string GetReapeatLabel(int index)
        {
            switch (index)
            {
                case 1:
                    return Strings.schedule_first;
                case 2:
                    return Strings.schedule_second;
                case 3:
                    return Strings.schedule_third;
                case 4:
                    return Strings.schedule_fourth;
                case 5:
                    return Strings.schedule_last;
                default:
                    return string.Empty;
            }
        }
        #endregion

        #region Fields
        /// <summary>
        /// Each access goes through LocalizedStrings.Instance rather than a cached copy.
        /// </summary>
        protected static LocalizedStrings Strings
        {
            get { return LocalizedStrings.Instance; }
        }
        #endregion
    }
}
