/*
 * Shared utilities: a fixed set of default disk-analysis filters, an immutable disk-usage
 * snapshot, and localized formatting of sizes, dates, report results, drive labels and schedule
 * ordinals. The file also holds a value-equality comparer, a reflection helper that converts
 * values for properties, a system shutdown scheduler built on a one-shot timer, a chunked stream
 * copy that reports progress, and thread creation wrappers. No class here calls into another.
 * ShutdownHelper is the only class with shared mutable state, which it keeps in static fields
 * guarded by a single lock.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text.RegularExpressions;
using System.Threading;
using System.Threading.Tasks;

using GarraLia.RemotingSharedLib.Business.Communication;
using GarraLia.RemotingSharedLib.Exceptions;
using GarraLia.Localization;
using GarraLia.RemotingSharedLib.Business.SaveSetContent;

namespace GarraLia.RemotingSharedLib.Utils
{
    public class DiskAnalyserHelper
    {
        /// <summary>
        /// A new list is built on every call. It always holds the same nine filters in the same
        /// order: seven target files and two target directories.
        /// </summary>
        public static IEnumerable<FileFilter> GetFileFilters()
        {
            List<FileFilter> fileFilters = new List<FileFilter>();

            // This is the only filter that sets FreeTextOperand. Its operand, 2G, is passed on as
            // text like every other operand.
            FileFilter largeFileFilter = new FileFilter
            {
                Exclude = false,
                Target = FilterTargetType.File,
                Criteria = "Size",
                Operator = "GreaterThan",
                Operand = "2G",
                FreeTextOperand = true,
                FilterRule = true
            };

            fileFilters.Add(largeFileFilter);

            FileFilter pathTooLongFilter = new FileFilter
            {
                Exclude = false,
                Target = FilterTargetType.File,
                Criteria = "IsPathTooLong",
                Operator = "Equal",
                Operand = "true",
                FilterRule = true
            };

            fileFilters.Add(pathTooLongFilter);

            // The three Type filters set FilterRule to false, unlike the other six.
            FileFilter musicFilter = new FileFilter
            {
                Exclude = false,
                Target = FilterTargetType.File,
                Criteria = "Type",
                Operator = "Equal",
                Operand = "mus",
                FilterRule = false
            };

            fileFilters.Add(musicFilter);

            FileFilter imageFilter = new FileFilter
            {
                Exclude = false,
                Target = FilterTargetType.File,
                Criteria = "Type",
                Operator = "Equal",
                Operand = "img",
                FilterRule = false
            };

            fileFilters.Add(imageFilter);

            FileFilter videoFilter = new FileFilter
            {
                Exclude = false,
                Target = FilterTargetType.File,
                Criteria = "Type",
                Operator = "Equal",
                Operand = "vid",
                FilterRule = false
            };

            fileFilters.Add(videoFilter);

            FileFilter accessDeniedFolderFilter = new FileFilter
            {
                Exclude = false,
                Target = FilterTargetType.Directory,
                Criteria = "IsAccessDenied",
                Operator = "Equal",
                Operand = "true",
                FilterRule = true
            };

            fileFilters.Add(accessDeniedFolderFilter);

            FileFilter accessDeniedFileFilter = new FileFilter
            {
                Exclude = false,
                Target = FilterTargetType.File,
                Criteria = "IsAccessDenied",
                Operator = "Equal",
                Operand = "true",
                FilterRule = true
            };

            fileFilters.Add(accessDeniedFileFilter);

            FileFilter systemFileFilter = new FileFilter
            {
                Exclude = false,
                Target = FilterTargetType.File,
                Criteria = "IsSystem",
                Operator = "Equal",
                Operand = "true",
                FilterRule = true
            };

            fileFilters.Add(systemFileFilter);

            // Operand is a string even for numeric comparisons such as this file-count threshold.
            FileFilter manyFilesFolderFilter = new FileFilter
            {
                Exclude = false,
                Target = FilterTargetType.Directory,
                Criteria = "FilesCount",
                Operator = "GreaterThan",
                Operand = "2000",
                FilterRule = true
            };

            fileFilters.Add(manyFilesFolderFilter);

            return fileFilters;
        }
    }

    [Serializable]

    public class DiskUsageInfo
    {
        /// <summary>
        /// The fields are readonly and set only by the constructor, so an instance never changes
        /// after it is created.
        /// </summary>
        readonly long _totalSize;
        readonly long _availableFreeSpace;
        readonly long _totalFreeSpace;

        /// <summary>
        /// The parameters come in the order total, available, total free. The middle argument is
        /// the available free space, not the total free space.
        /// </summary>
        public DiskUsageInfo(long totalSize, long availableFreeSpace, long totalFreeSpace)
        {
            _totalSize = totalSize;
            _totalFreeSpace = totalFreeSpace;
            _availableFreeSpace = availableFreeSpace;
        }

        public long TotalSize
        {
            get { return _totalSize; }
        }

        public long AvailableFreeSpace
        {
            get { return _availableFreeSpace; }
        }

        public long TotalFreeSpace
        {
            get { return _totalFreeSpace; }
        }
    }

    public class FormatHelper
    {
        /// <summary>
        /// Units are binary, each a factor of 1024 above the last. GB is the largest unit, so a
        /// terabyte or more is still shown in GB.
        /// </summary>
        private const double KB = 1024;
        private const double MB = 1024 * 1024;
        private const double GB = 1024 * 1024 * 1024;

        /// <summary>
        /// Picks the largest unit not above the absolute size and passes the size divided by that
        /// unit, as a double, to the localized pattern. For example, 1536 gives 1.5 with
        /// KBFormatPattern. Zero has sign 0 and uses the byte pattern.
        /// </summary>
        public static string FormatSizeToString(long size)
        {
            // Get original sign.
            int originalSign = Math.Sign(size);

            // Convert to abosolute number.
            size = Math.Abs(size);

            LocalizedStrings ls = LocalizedStrings.Instance;

            string pattern;
            double value;

            // This compares a long against a double. Exactly 1024 already falls into the KB
            // branch.
            if (size < KB)
            {
                pattern = ls.BFormatPattern;
                // Dividing by 1 leaves byte counts unscaled.
                value = 1;
            }
            else if (size < MB)
            {
                pattern = ls.KBFormatPattern;
                value =  KB;
            }
            else if (size < GB)
            {
                pattern = ls.MBFormatPattern;
                value =  MB;
            }
            else
            {
                pattern = ls.GBFormatPattern;
                value =  GB;
            }

            // The minus sign is put in front of the pattern rather than on the number, because the
            // number is already non-negative. For -2048, KBFormatPattern is prefixed with a minus
            // and receives 2.0.
            if (originalSign < 0)
            {
                pattern = "-" + pattern;
            }

            return string.Format(pattern, size/value);
        }

        public static string GetFormattedDateTime(DateTime time)
        {
            // The short date and short time follow the current culture's formats.
            return string.Format(Strings.Time_Template, time.ToShortDateString(), time.ToShortTimeString());
        }

        /// <summary>
        /// Maps each result to a localized message. Backup and restore share one message for a lost
        /// connection and one for an authentication failure. Any value without a case, including
        /// enum members added later, yields an empty string.
        /// </summary>
        public static string GetReportResult(ReportType type, ReportResult reportResult)
        {
            switch (reportResult)
            {
                case ReportResult.BackupSuccessful:
                    return Strings.backup_complete;
                case ReportResult.BackupUncomplete:
                    return Strings.backup_warning;
                case ReportResult.RestoreSuccessful:
                    return Strings.restore_complete;
                case ReportResult.RestoreUncomplete:
                    return Strings.restore_warning;
                case ReportResult.RestoreManualStop:
                    return Strings.report_result_restore_user_manual_stop;
                case ReportResult.BackupManualStop:
                    return Strings.report_result_user_manual_stop;
                case ReportResult.BackupConnectionLostError:
                case ReportResult.RestoreConnectionLostError:
                    return Strings.report_result_connection_lost_error;
                case ReportResult.BackupAuthenticationError:
                case ReportResult.RestoreAuthenticationError:
                    return Strings.report_result_authentication_failed;
                case ReportResult.BackupFailed:
                    return Strings.report_result_backup_failed_unknown_reason;
                case ReportResult.RestoreFailed:
                    return Strings.report_result_restore_failed_unknown_reason;
                case ReportResult.BackupConnectionLostWarning:
                case ReportResult.RestoreConnectionLostWarning:
                    return Strings.report_result_connection_lost;
                case ReportResult.DisabledAccount:
                    return Strings.report_result_account_suspended;
                case ReportResult.PowerVerificationError:
                    return Strings.report_result_computer_on_battery;
                case ReportResult.PlanificationError:
                    return Strings.report_result_invalid_schedule;
                case ReportResult.BackupRansomwareWarning:
                    return Strings.report_result_ransomware_warning;
                case ReportResult.UnauthorizedComputer:
                    return Strings.report_result_unauthorized_computer;
                // An empty scan and a backup that failed without a snapshot show the same
                // empty-selection message.
                case ReportResult.NoFilesScanned:
                case ReportResult.BackupFailedWithoutSnapshot:
                    return Strings.report_result_empty_selection;
                case ReportResult.DatabaseUploadFailed:
                    return Strings.report_result_cannot_send_database;
                case ReportResult.InvalidTempFolder:
                    return Strings.report_result_invalid_temp_folder;
                case ReportResult.LocalBackupFolderNotFound:
                    return Strings.report_result_local_folder_not_found;
                case ReportResult.LocalBackupSnapshotsDesynchronization:
                    return Strings.report_result_local_snapshot_synchronisation;
                case ReportResult.SuspendedSaveSet:
                    return Strings.Suspended_SaveSet_Exception_msg;
                case ReportResult.BackupInvalidPathInSelectionWarning:
                    return Strings.report_result_invalid_selection;
                case ReportResult.DiskFull:
                    return Strings.report_result_disk_full;
                default:
                    return string.Empty;
            }
        }

        /// <summary>
        /// Get Drive Label
        /// </summary>
        /// <param name="path">The path to dectect</param>
        /// <returns>The lable name, empty string if any exeception</returns>
        public static string GetDriveLabel(string path)
        {
            if (path == null)
            {
                return string.Empty;
            }

            // A leading double backslash marks a UNC path, which is labelled from its host and
            // share instead of through DriveInfo.
            if (path.StartsWith(@"\\"))
            {
                return GetRemoteDriveLabel(path);
            }

            try
            {
                // DriveInfo and VolumeLabel throw for invalid or not-ready drives, and the catch
                // turns any such failure into an empty label. A drive named C:\ with the label
                // System gives System (C:).
                DriveInfo selectedDrive = new DriveInfo(path);
                return string.Format("{0} ({1})", selectedDrive.VolumeLabel, selectedDrive.Name.TrimEnd('\\'));
            }
            catch
            {
                return string.Empty;
            }
        }

        /// <summary>
        /// Get remote drive label
        /// </summary>
        /// <param name="remotePath">The path to be resolved</param>
        /// <returns>The remote drive label</returns>
        public static string GetRemoteDriveLabel(string remotePath)
        {
            // Null or empty input returns an empty string before any parsing.
            if (string.IsNullOrEmpty(remotePath))
                return string.Empty;

            try
            {
                string path = remotePath;

                // Every trailing separator is trimmed, so \\srv\data\ becomes \\srv\data and the
                // share does not end with a backslash.
                if (path.EndsWith(@"\"))
                {
                    remotePath = remotePath.TrimEnd(Path.DirectorySeparatorChar);
                }

                //Get the host and the share
                Match m = Regex.Match(remotePath, @"\\\\(?<host>[^\\]+)\\(?<share>.+)");

                // The share group is greedy and takes everything after the host. So \\srv\data\sub
                // gives host srv and share data\sub, which the localized format receives as share
                // first, then host. Input with nothing after the host, such as \\srv, does not
                // match and falls back to its last segment through Path.GetFileName, giving srv.
                if (m.Success)
                {
                    string host = m.Groups["host"].Success ? m.Groups["host"].Value : string.Empty;
                    string share = m.Groups["share"].Success ? m.Groups["share"].Value : string.Empty;

                    return string.Format(Strings.networkDrive_labelFormat, share, host);
                }
                else
                {
                    //Get the last folder name
                    return Path.GetFileName(remotePath);
                }
            }
            catch
            {
                return string.Empty;
            }
        }

        /// <summary>
        /// Indexes 1 to 4 give ordinal labels and 5 gives the label for last. Anything else,
        /// including 0 or a negative number, gives an empty string.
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

        /// <summary>
        /// Reads the LocalizedStrings singleton on every access instead of caching it.
        /// </summary>
        protected static LocalizedStrings Strings
        {
            get { return LocalizedStrings.Instance; }
        }
    }

    [Serializable()]
    public class GenericCompare<T> : IEqualityComparer<T>
    {
        /// <summary>
        /// One shared comparer exists per closed type T. It is created when that generic type is
        /// first initialized.
        /// </summary>
        private static readonly GenericCompare<T> _instance = new GenericCompare<T>();

        /// <summary>
        /// Delegates to EqualityComparer&lt;T&gt;.Default, so equality follows T's
        /// IEquatable&lt;T&gt; implementation or its Equals override, and two nulls compare equal.
        /// </summary>
        public bool Equals(T x, T y)
        {
            return EqualityComparer<T>.Default.Equals(x, y);
        }

        public int GetHashCode(T obj)
        {
            return EqualityComparer<T>.Default.GetHashCode(obj);

        }

        public static GenericCompare<T> Instance
        {
            get
            {
                return _instance;
            }
        }

    }

    public static class ReflectionHelper
    {
        /// <summary>
        /// For six types, converts value by parsing its string form. It then handles enums, and
        /// otherwise assigns value unchanged. A parse failure never throws; a fallback value is
        /// stored instead. Every path checks CanWrite and throws InvalidOperationException for a
        /// read-only property.
        /// </summary>
        public static void SetPropertyValue(object instance, PropertyInfo property, object value)
        {
            //If value is null, should throw an exception
            if (value == null)
            {
                // Null is rejected before any conversion, so no property can be cleared through
                // this method.
                throw new PreferencesNullDefaultValueException("value");
            }

            // The switch matches full type names. Nullable types such as int? have a different
            // name and fall through to the plain assignment at the end.
            switch (property.PropertyType.ToString())
            {
                case "System.Boolean":
                    bool boolVal = true;
                    // Only 0 or false, trimmed and compared case-insensitively, give false. Any
                    // other text, such as no or an empty string, gives true.
                    if (value.ToString().Trim() == "0" || value.ToString().Trim().ToLower() == "false")
                    {
                        boolVal = false;
                    }

                    if (property.CanWrite)
                    {
                        property.SetValue(instance, boolVal, null);
                        return;
                    }

                    throw new InvalidOperationException(property.Name + " is readonly. Could not set value.");

                case "System.Int32":
                    int intVal = 0;
                    if (!int.TryParse(value.ToString(), out intVal))
                    {
                        // Text that does not parse stores -1 instead of failing; for example, abc
                        // becomes -1. The same holds for Int64 below.
                        intVal = -1;
                    }

                    if (property.CanWrite)
                    {
                        property.SetValue(instance, intVal, null);
                        return;
                    }

                    throw new InvalidOperationException(property.Name + " is readonly. Could not set value.");

                case "System.Int64":
                    long longVal = 0;
                    if (!long.TryParse(value.ToString(), out longVal))
                    {
                        longVal = -1;
                    }

                    if (property.CanWrite)
                    {
                        property.SetValue(instance, longVal, null);
                        return;
                    }

                    throw new InvalidOperationException(property.Name + " is readonly. Could not set value.");
                case "System.Double":
                    double doubleVal = 0;
                    // Parsing follows the current culture's number format. Text that format cannot
                    // read stores -1.0.
                    if (!double.TryParse(value.ToString(), out doubleVal))
                    {
                        doubleVal = -1.0;
                    }

                    if (property.CanWrite)
                    {
                        property.SetValue(instance, doubleVal, null);
                        return;
                    }

                    throw new InvalidOperationException(property.Name + " is readonly. Could not set value.");

                case "System.TimeSpan":
                    TimeSpan spanVal;
                    if (!TimeSpan.TryParse(value.ToString(), out spanVal))
                    {
                        // Unparseable text stores TimeSpan.Zero here, and Guid.Empty in the Guid
                        // case below.
                        spanVal = TimeSpan.Zero;
                    }

                    if (property.CanWrite)
                    {
                        property.SetValue(instance, spanVal, null);
                        return;
                    }

                    throw new InvalidOperationException(property.Name + " is readonly. Could not set value.");
                case "System.Guid":
                    Guid guidVal;
                    if (!Guid.TryParse(value.ToString(), out guidVal))
                    {
                        guidVal = Guid.Empty;
                    }

                    if (property.CanWrite)
                    {
                        property.SetValue(instance, guidVal, null);
                        return;
                    }

                    throw new InvalidOperationException(property.Name + " is readonly. Could not set value.");

            }

            //If the type is enum, we will test the defined values
            if (property.PropertyType.IsEnum)
            {

                // Get the defaut value of enum
                object enumValue = Enum.IsDefined(property.PropertyType, value)
                                                    ? Enum.Parse(property.PropertyType, value.ToString(), true)
                                                    : Enum.GetValues(property.PropertyType).GetValue(0);

                // For a string value, IsDefined matches enum names case-sensitively. Text that
                // matches no name stores the first entry of Enum.GetValues, which is ordered by
                // underlying value.
                if (property.CanWrite)
                {
                    property.SetValue(instance, enumValue, null);
                    return;
                }

                throw new InvalidOperationException(property.Name + " is readonly. Could not set value.");
            }

            //Using common type changeing
            if (property.CanWrite)
            {
                if (property.PropertyType.IsEnum)
                {
                    value = Enum.Parse(property.PropertyType, value.ToString());
                }

                // Other types are assigned as they are. PropertyInfo.SetValue throws
                // ArgumentException if value cannot be assigned to the property type.
                property.SetValue(instance, value, null);
                return;
            }

            throw new InvalidOperationException(property.Name + " is readonly. Could not set value.");
        }
    }

    public static class ShutdownHelper
    {
        /// <summary>
        /// Guards _timer and ShutdownInProgress. Every public method and the timer callback take
        /// this lock.
        /// </summary>
        private static readonly object Thislock = new object();
        /// <summary>
        /// At most one pending one-shot timer exists. Every method disposes it before acting.
        /// </summary>
        private static Timer _timer;

        /// <summary>
        /// True from scheduling until the delayed shutdown runs or is aborted. ShutdownNow and
        /// RebootNow also leave it false.
        /// </summary>
        public static bool ShutdownInProgress { get; private set; }

        public static void DoDelayedShutdown(TimeSpan delai)
        {
            lock (Thislock)
            {
                if (_timer != null)
                {
                    _timer.Dispose();
                    _timer = null;
                }

                ShutdownInProgress = true;
                // The due time is the delay in whole milliseconds, and a period of -1 makes the
                // timer fire once. A second call disposes the earlier timer and starts the delay
                // again.
                _timer = new Timer(OnTimerEven, null, (int)delai.TotalMilliseconds, -1);
            }
        }

        public static void ShutdownNow()
        {
            lock (Thislock)
            {
                if (_timer != null)
                {
                    _timer.Dispose();
                    _timer = null;
                }

                // Runs the Windows shutdown command to power off (-s), forcing applications closed
                // (-f), with zero delay (-t 00). RebootNow passes -r to restart instead.
                Process.Start("Shutdown", "-s -f -t 00");
                ShutdownInProgress = false;
            }
        }

        public static void RebootNow()
        {
            lock (Thislock)
            {
                if (_timer != null)
                {
                    _timer.Dispose();
                    _timer = null;
                }

                Process.Start("Shutdown", "-r -f -t 00");
                ShutdownInProgress = false;
            }
        }

        public static void AbortShutdown()
        {
            lock (Thislock)
            {
                if (_timer != null)
                {
                    _timer.Dispose();
                    _timer = null;
                }

                // AORTE SHUTDOWN
                if (ShutdownInProgress)
                {
                    // The abort command is sent only while a delayed shutdown is pending. After
                    // ShutdownNow or RebootNow, which clear the flag, nothing is sent.
                    Process.Start("Shutdown", "-a");
                    ShutdownInProgress = false;
                }
            }
        }

        /// <summary>
        /// The timer callback runs on a thread-pool thread and re-checks the flag under the lock. A
        /// callback that fires while AbortShutdown is running therefore does nothing once the abort
        /// has cleared the flag.
        /// </summary>
        public static void OnTimerEven(object nothing)
        {
            lock (Thislock)
            {
                if (_timer != null)
                {
                    _timer.Dispose();
                    _timer = null;
                }

                if (ShutdownInProgress)
                {
                    Process.Start("Shutdown", "-s -f -t 00");
                    ShutdownInProgress = false;
                }
            }
        }
    }

    public class StreamCopy
    {
        /// <summary>
        /// TargetName is copied into the progress arguments. Target is the length used when the
        /// source stream cannot report its own.
        /// </summary>
        public string TargetName { get; set; }
        public long Target { get; set; }
        public int BufferSize { get; set; }

        public StreamCopy()
        {
            // The default chunk size is 4096 bytes. Each Read asks for at most BufferSize bytes.
            BufferSize = 4096;
        }

        /// <summary>
        /// Copies until Read returns 0. When processControl is given, it calls CheckStopEvents
        /// before every read, including the last one, which returns 0. Progress goes through one
        /// reused ProgressEventArgs, so a handler that keeps the object sees later values.
        /// </summary>
        public void CopyStream(IProcessControl processControl, Stream sourceStream, Stream requestStream, ProgressHandler progressHandler)
        {
            //A buffer for storing and writing data.
            int saved = 0;
            byte[] buffer = new byte[BufferSize];
            int progress = 0;

            long length;
            try
            {
                // Streams that cannot seek throw from Length, for example NotSupportedException,
                // and the catch falls back to Target.
                length = sourceStream.Length;
            }
            catch
            {
                length = Target;
            }

            var args = new ProgressEventArgs("OnWriteProgress", saved, length)
            {
                TargetName = TargetName
            };

            int bytesRead;
            do
            {
                if (processControl != null)
                {
                    processControl.CheckStopEvents(0);
                }

                //Read from the source stream.
                bytesRead = sourceStream.Read(buffer, 0, BufferSize);

                //If data has been read then write it to the proper stream.
                if (bytesRead > 0)
                {
                    saved += bytesRead;
                    requestStream.Write(buffer, 0, bytesRead);

                    if (progressHandler != null)
                    {
                        // Progress is reported only when the whole percentage rises or the end is
                        // reached. With a length of 10000 and 4096-byte reads, reports happen at
                        // 40, 81 and 100 percent.
                        int progressPercent = (int)((double)saved / length * 100);
                        if (progressPercent > progress || saved >= length)
                        {
                            args.Target = length;
                            // Processed is capped at length, because a fallback length taken from
                            // Target can be smaller than the number of bytes actually copied.
                            args.Processed = Math.Min(saved, length);

                            //Raise progress changed event
                            progressHandler(args);

                            progress = progressPercent;
                        }
                    }
                }
            } while (bytesRead > 0);
        }
    }

    public static class ThreadHelper
    {
        /// <summary>
        /// Returns an unstarted thread; the caller must call Start.
        /// </summary>
        public static Thread CreateThread(ThreadStart start)
        {
            return new Thread(start);
        }

        public static Thread CreateThread(ParameterizedThreadStart start)
        {
            return new Thread(start);
        }

        /// <summary>
        /// To calm down compiler
        /// </summary>
        /// <param name="task"></param>
        public static void IgnoreResult(this Task task)
        {
        }
    }
}
