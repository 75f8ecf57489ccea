/*
 * Collects the totals of one task run and turns them into lists of ReportActionType records, each
 * tagged with an integer mode, and reads such records back. Counts per FileState are kept in three
 * dictionaries, one each for files, groups and volumes. Most derived totals sum one of these
 * dictionaries through a state filter, and a state with no entry counts as zero.
 * GetEndReportCounters writes file counters out through GetReportActionMode's mapping, and
 * SetReportAction reads them back. Subclasses decide the processed counts and which records a scan
 * report or end report contains.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using GarraLia.RemotingSharedLib;
using GarraLia.RemotingSharedLib.Business;
using GarraLia.RemotingSharedLib.Business.Communication;
using GarraLia.RemotingSharedLib.Business.SaveSetContent;
using GarraLia.Utils.Extensions.Core;

namespace GarraLia.ServiceCommon.Reports
{
    /// <summary>
    /// Details of one report for one task
    /// </summary>
    [Serializable]
    public abstract class ReportInfo : IReportInfo
    {
        /// <summary>
        /// GetCounter, SetCounter and the file properties built on them all use this dictionary;
        /// the group and volume dictionaries are only summed through Count.
        /// </summary>
        protected Dictionary<FileState, long> FileCounters;
        protected Dictionary<FileState, long> GroupCounters;
        protected Dictionary<FileState, long> VolumeCounters;

        /// <summary>
        /// States whose nonzero file counts GetEndReportCounters emits, in this order. Each one has
        /// a mode in GetReportActionMode, so that method's throw is never reached from this list.
        /// </summary>
        private readonly FileState[] _endReportActions = new[]
        {
            FileState.Added,
            FileState.Unchanged,
            FileState.Renamed,
            FileState.RenamedAndModified,
            FileState.IdenticalOnDestination,
            FileState.IdenticalOnDestinationModified,
            FileState.ProcessedMoved,
            FileState.ProcessedUnchanged,
            FileState.ProcessedModified,
            FileState.SoftLinkProcessed,
            FileState.FilteredOut
        };

        /// <summary>
        /// Stamps the software version and revision, so version 4 with revision 17 gives "4.17".
        /// All counters start empty, so every total reads zero until SetCounters or SetReportAction
        /// fills them.
        /// </summary>
        public ReportInfo()
        {
            AppVersion = $"{SoftwareInfo.SoftwareVersion}.{SoftwareInfo.SoftwareRevision}";
            FileCounters = new Dictionary<FileState, long>();
            GroupCounters = new Dictionary<FileState, long>();
            VolumeCounters = new Dictionary<FileState, long>();
        }

        public abstract long FilesProcessedCount { get; }
        public abstract long GroupsProcessedCount { get; }
        public abstract long VolumesProcessedCount { get; }

        /// <summary>
        /// Keeps the given dictionaries by reference instead of copying them. Later SetCounter
        /// calls therefore write into the caller's file dictionary, and any later change the caller
        /// makes shows up in every total.
        /// </summary>
        public void SetCounters(
            Dictionary<FileState, long> fileCounters,
            Dictionary<FileState, long> groupCounters,
            Dictionary<FileState, long> volumeCounters,
            long folderWarning,
            long folderError)
        {
            FileCounters = fileCounters;
            GroupCounters = groupCounters;
            VolumeCounters = volumeCounters;

            FoldersWarningCount = folderWarning;
            FoldersErrorCount = folderError;
        }

        public long Id { get; set; }
        public ReportResult Result { get; set; }
        public ReportType Type { get; set; }
        public long SnapshotFilesSize { get; set; }

        public long SnapshotFilesCount { get; set; }
        public BackupMethod BackupMethod { get; set; }

        public string UUID { get; set; }

        public long BeginTime { get; set; }

        public long EndTime { get; set; }

        public long ReportDetailsCount { get; set; }

        public long FilesScanned { get; set; }

        public long FilesToTransfer { get; set; }

        public long FilesTransferred { get; set; }

        public long BytesToTransfer { get; set; }

        public long BytesTransferred { get; set; }

        public string ScheduleUuid { get; set; }
        public string ScheduleCron { get; set; }
        public TaskFrequency? ScheduleFrequency { get; set; }
        public TimeSpan? ScheduleTime { get; set; }
        public long BytesCompressed { get; set; }

        /// <summary>
        /// Walks every state in FileStateHelper.AllStates, keeps those for which IsError is true
        /// and sums their file counts, with states that have no entry adding zero.
        /// </summary>
        public long FilesFailed => (from FileState s in FileStateHelper.AllStates
                                    where s.IsError()
                                    select GetCounter(s)).Sum();

        /// <summary>
        /// Sums the file counts of the states that pass FileStateHelper.IsWarning; an empty
        /// dictionary gives zero. The group and volume totals below work the same way on their own
        /// dictionaries.
        /// </summary>
        public long FilesWarningCount => Count(FileStateHelper.IsWarning, FileCounters);

        public long FilesErrorCount => Count(FileStateHelper.IsError, FileCounters);

        public long FilesRemovedCount => Count(FileStateHelper.IsRemoved, FileCounters);

        public long FoldersWarningCount { get; set; }
        public long FoldersErrorCount { get; set; }

        public long GroupsWarningCount => Count(FileStateHelper.IsWarning, GroupCounters);

        public long GroupsErrorCount => Count(FileStateHelper.IsError, GroupCounters);

        public long GroupsRemovedCount => Count(FileStateHelper.IsRemoved, GroupCounters);

        public long VolumesWarningCount => Count(FileStateHelper.IsWarning, VolumeCounters);

        public long VolumesErrorCount => Count(FileStateHelper.IsError, VolumeCounters);

        public long VolumesRemovedCount => Count(FileStateHelper.IsRemoved, VolumeCounters);

        /// <summary>
        /// Stored in FileCounters instead of in a field, so a SetCounters call that replaces that
        /// dictionary also replaces this value.
        /// </summary>
        public long FilesRemoved
        {
            get => GetCounter(FileState.Removed);
            set => SetCounter(FileState.Removed, value);
        }

        public long FilesNotFound
        {
            get => GetCounter(FileState.FileNotFoundOnDestination);
            set => SetCounter(FileState.FileNotFoundOnDestination, value);
        }

        /// <summary>
        /// BeginTime and EndTime are used as ticks of 100 ns, so a difference of 600,000,000 gives
        /// one minute; a begin time later than the end time gives a negative span.
        /// </summary>
        public TimeSpan Duration => new TimeSpan(EndTime - BeginTime);

        public long FilesNotTransferred
        {
            get
            {
                // Not-found files are subtracted as well. For example, 100 to transfer, 90
                // transferred and 15 not found give -5, which is clamped to 0.
                var notTransferred = FilesToTransfer - FilesTransferred - FilesNotFound;
                return notTransferred < 0 ? 0 : notTransferred;
            }
        }

        public ReportOperationType ReportOperationType { get; set; }
        public long SaveSetId { get; set; }
        public string AppVersion { get; set; }

        public override string ToString()
        {
            try
            {
                // new DateTime throws for ticks below zero or beyond DateTime.MaxValue, and the
                // catch then falls back to object's ToString, the type name; the text otherwise
                // follows the current culture's short formats.
                var date = new DateTime(BeginTime);
                return $"{date.ToShortDateString()} {date.ToShortTimeString()}";
            }
            catch (Exception)
            {
                return base.ToString();
            }
        }

        public bool Succeeded => Result.IsSucceeded();
        public bool Warning => Result.IsWarning();
        public bool Error => Result.IsError();

        #region IReportInfo methods

        /// <summary>
        /// The explicit interface member computes the same span as the public Duration property.
        /// </summary>
        TimeSpan IReportInfo.Duration => new TimeSpan(EndTime - BeginTime);

        /// <summary>
        /// Overwrites any earlier count for the state instead of adding to it.
        /// </summary>
        protected void SetCounter(FileState state, long count)
        {
            FileCounters[state] = count;
        }

        public long GetCounter(FileState state)
        {
            // A state that was never set reads as 0 instead of throwing KeyNotFoundException.
            return !FileCounters.ContainsKey(state) ? 0 : FileCounters[state];
        }

        /// <summary>
        /// As an iterator, this reads the counts when the sequence is enumerated, not when the
        /// method is called. Only nonzero states give a record, and both of its sizes are zero.
        /// </summary>
        protected IEnumerable<ReportActionType> GetEndReportCounters()
        {
            foreach (var fileState in _endReportActions)
            {
                var counter = GetCounter(fileState);
                if (counter != 0)
                {
                    yield return new ReportActionType
                    {
                        Number = counter,
                        SizeCompressed = 0,
                        SizeUncompressed = 0,
                        Mode = GetReportActionMode(fileState)
                    };
                }
            }
        }

        /// <summary>
        /// Throws ArgumentOutOfRangeException, through GetReportActionMode, for any state that
        /// method does not map.
        /// </summary>
        protected ReportActionType GetReportAction(FileState fileState, long count, long compressedSize = 0, long uncompressedSize = 0)
        {
            return new ReportActionType
            {
                Mode = GetReportActionMode(fileState),
                Number = count,
                SizeCompressed = compressedSize,
                SizeUncompressed = uncompressedSize
            };
        }

        /// <summary>
        /// Stores the record's count under the state whose mode it carries, the reverse of
        /// GetReportActionMode for the listed states. Sizes are ignored, and any other mode,
        /// including 6, 7, 13 and 14, leaves the counters as they are. Every state in
        /// _endReportActions has a case here, so each record from GetEndReportCounters reads back
        /// to its counter.
        /// </summary>
        public virtual void SetReportAction(ReportActionType action)
        {
            switch (action.Mode)
            {
                case 12:
                    SetCounter(FileState.Added, action.Number);
                    break;
                case 16:
                    SetCounter(FileState.Unchanged, action.Number);
                    break;
                case 17:
                    SetCounter(FileState.MovedAndModified, action.Number);
                    break;
                case 18:
                    SetCounter(FileState.Renamed, action.Number);
                    break;
                case 20:
                    SetCounter(FileState.RenamedAndModified, action.Number);
                    break;
                case 22:
                    SetCounter(FileState.ProcessedUnchanged, action.Number);
                    break;
                case 24:
                    SetCounter(FileState.ProcessedModified, action.Number);
                    break;
                case 29:
                    SetCounter(FileState.IdenticalOnDestination, action.Number);
                    break;
                case 30:
                    SetCounter(FileState.IdenticalOnDestinationModified, action.Number);
                    break;
                case 31:
                    SetCounter(FileState.ProcessedMoved, action.Number);
                    break;
                case 55:
                    SetCounter(FileState.SoftLinkProcessed, action.Number);
                    break;
                case 56:
                    SetCounter(FileState.FilteredOut, action.Number);
                    break;
            }
        }

        private int GetReportActionMode(FileState fileState)
        {
            // Most states map to a fixed number; Removed and FileNotFoundOnDestination take theirs
            // from ReportActionMode, and any state not listed throws.
            switch (fileState)
            {
                case FileState.Added: return 12;
                case FileState.UpdatedDataAndShape: return 6;
                case FileState.UpdatedShapePermissions: return 7;
                case FileState.Unchanged: return 16;
                case FileState.Modified: return 13;
                case FileState.MoveDetected: return 14;
                case FileState.Removed: return (int)ReportActionMode.RemoveOk;
                case FileState.MovedAndModified: return 17;
                case FileState.Renamed: return 18;
                case FileState.RenamedAndModified: return 20;
                case FileState.FileNotFoundOnDestination: return (int)ReportActionMode.FileNotFound;
                case FileState.ProcessedUnchanged: return 22;
                case FileState.ProcessedModified: return 24;
                case FileState.IdenticalOnDestination: return 29;
                case FileState.IdenticalOnDestinationModified: return 30;
                case FileState.FilteredOut: return 56;
                case FileState.SoftLinkProcessed: return 55;
                case FileState.ProcessedMoved: return 31;
                default: throw new ArgumentOutOfRangeException(nameof(fileState));
            }
        }

        /// <summary>
        /// The file, group, volume and folder totals as records with the codes 57 to 70, in the
        /// order of ReportActionMode; a zero total adds no record.
        /// </summary>
        protected IEnumerable<ReportActionType> GetWarningCounters()
        {
            // The processed counts come from the subclass's overrides. Because this is an
            // iterator, every value is read when enumeration reaches this array, not when the
            // method is called.
            var counters = new[]
            {
                (ReportActionMode.FilesProcessedCount, FilesProcessedCount),
                (ReportActionMode.FilesWarningCount, FilesWarningCount),
                (ReportActionMode.FilesErrorCount, FilesErrorCount),
                (ReportActionMode.FilesRemovedCount, FilesRemovedCount),
                (ReportActionMode.GroupsProcessedCount, GroupsProcessedCount),
                (ReportActionMode.GroupsWarningCount, GroupsWarningCount),
                (ReportActionMode.GroupsErrorCount, GroupsErrorCount),
                (ReportActionMode.GroupsRemovedCount, GroupsRemovedCount),
                (ReportActionMode.VolumesProcessedCount, VolumesProcessedCount),
                (ReportActionMode.VolumesWarningCount, VolumesWarningCount),
                (ReportActionMode.VolumesErrorCount, VolumesErrorCount),
                (ReportActionMode.VolumesRemovedCount, VolumesRemovedCount),
                (ReportActionMode.FolderWarningCount, FoldersWarningCount),
                (ReportActionMode.ForlderErrorCount, FoldersErrorCount)
            };
            foreach (var (mode, count) in counters)
            {
                if (count != 0)
                {
                    yield return new ReportActionType { Number = count, Mode = (int)mode };
                }
            }
        }

        /// <summary>
        /// These defaults yield no records; subclasses override them to decide what a scan report
        /// or end report carries.
        /// </summary>
        public virtual IEnumerable<ReportActionType> GetScanReportActions()
        {
            return Enumerable.Empty<ReportActionType>();
        }

        public virtual IEnumerable<ReportActionType> GetEndReportActions()
        {
            return Enumerable.Empty<ReportActionType>();
        }

        protected long Count(Func<FileState, bool> filterFunc, Dictionary<FileState, long> counters)
        {
            // Sums the values whose keys pass the filter, so counters {A: 3, B: 5} with a filter
            // that accepts only B give 5.
            return counters.Where(c => filterFunc(c.Key)).Select(c => c.Value).Sum();
        }

        #endregion
    }
}
