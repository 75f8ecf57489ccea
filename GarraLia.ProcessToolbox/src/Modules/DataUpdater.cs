/*
 * Collects file, directory, group and volume work items in four pending lists and calls
 * SavePendingItems once their combined count reaches BackupConfig.MaxSequenceFiles, so items are
 * written in batches rather than one by one. Items enter through Process and Abort, which hand
 * control back to the item so it can call the typed ProcessItem or AbortItem overload for its own
 * kind. End must come last: it saves what is still pending, asks the repository for group and
 * volume results, folds them into ReportInfo.Result and closes the repository session.
 */
using System.Collections.Generic;
using NLog;
using GarraLia.ProcessToolbox.Interfaces;
using GarraLia.ProcessToolbox.WorkItems;
using GarraLia.RemotingSharedLib.Business;
using GarraLia.RemotingSharedLib.Business.Communication;
using GarraLia.RemotingSharedLib.Business.SaveSetContent;
using GarraLia.ServiceCommon.DTO;
using GarraLia.ServiceCommon.Reports;
using GarraLia.ServiceCommon.Repositories;
using GarraLia.ServiceCommon.Services;
using Unity;

namespace GarraLia.ProcessToolbox.Modules
{
    public partial class DataUpdater : IItemSink<IWorkItem>, IItemWorker
    {
        /// <summary>
        /// Items accepted but not yet saved; PendingItems adds up all four lists, so the batch
        /// threshold counts every kind together.
        /// </summary>
        private readonly List<FileWorkItem> _pendingFileItems;
        private readonly List<DirectoryWorkItem> _pendingDirectoryItems;
        private readonly List<GroupWorkItem> _pendingGroupItems;
        private readonly List<VolumeWorkItem> _pendingVolumeItems;

        public DataUpdater()
        {
            _pendingFileItems = new List<FileWorkItem>();
            _pendingDirectoryItems = new List<DirectoryWorkItem>();
            _pendingGroupItems = new List<GroupWorkItem>();
            _pendingVolumeItems = new List<VolumeWorkItem>();
        }

        [Dependency]
        public IServiceItemsRepository ItemsRepository { get; set; }

        [Dependency]
        public ILogger Log { get; set; }

        [Dependency]
        public ICountingService CountingService { get; set; }

        [Dependency]
        public BackupConfig BackupConfig { get; set; }

        [Dependency]
        public ReportInfo ReportInfo { get; set; }

        [Dependency]
        public BackupParameters Parameters { get; set; }

        public void Process(IWorkItem item)
        {
            // The item picks the ProcessItem overload that matches its concrete type, so no type
            // switch is needed here.
            item.Process(this);
        }

        public void Abort(IWorkItem item)
        {
            item.Abort(this);
        }

        public void Init()
        {
        }

        public void End()
        {
            Log.Info("Data updater is stopping, {0} pending items", PendingItems);
            // Pending items are saved before the group and volume results are queried, so those
            // results cover this last batch.
            SavePendingItems();
            // The flag is true only for backup operations; every other operation type passes
            // false.
            var groupsReportResult = ItemsRepository.SetBackupResultForGroups(ReportInfo.ReportOperationType == ReportOperationType.Backup, CountingService);
            var volumesReportResult = ItemsRepository.SetBackupResultForVolumes(ReportInfo.ReportOperationType == ReportOperationType.Backup, CountingService);

            // An existing error in ReportInfo.Result is never replaced. Otherwise an error
            // outranks a warning and groups are checked before volumes. A warning is copied only
            // when the current result is not already a warning. For example, a warning result with
            // a group error becomes the group error, but a warning result with a group warning
            // stays as it was.
            if (!FileStateHelper.IsError(ReportInfo.Result))
            {
                if (FileStateHelper.IsError(groupsReportResult))
                {
                    ReportInfo.Result = groupsReportResult;
                }
                else if (FileStateHelper.IsError(volumesReportResult))
                {
                    ReportInfo.Result = volumesReportResult;
                }
                else if (!FileStateHelper.IsWarning(ReportInfo.Result))
                {
                    if (FileStateHelper.IsWarning(groupsReportResult))
                    {
                        ReportInfo.Result = groupsReportResult;
                    }
                    else if (FileStateHelper.IsWarning(volumesReportResult))
                    {
                        ReportInfo.Result = volumesReportResult;
                    }
                }
            }

            // The session is closed only after all saves and result queries, which use the
            // repository.
            ItemsRepository.CloseSession();
        }

        private int PendingItems
        {
            get { return (_pendingFileItems.Count + _pendingDirectoryItems.Count + _pendingGroupItems.Count + _pendingVolumeItems.Count); }
        }

        public void ProcessItem(FileWorkItem item)
        {
            _pendingFileItems.Add(item);
            // The check uses >=, so with MaxSequenceFiles at 100 and 99 items pending across the
            // lists, the next item of any kind triggers a save. A limit of zero or less saves
            // after every item.
            if (PendingItems >= BackupConfig.MaxSequenceFiles)
            {
                SavePendingItems();
            }
        }

        public void ProcessItem(DirectoryWorkItem item)
        {
            _pendingDirectoryItems.Add(item);
            if (PendingItems >= BackupConfig.MaxSequenceFiles)
            {
                SavePendingItems();
            }
        }

        public void ProcessItem(GroupWorkItem item)
        {
            _pendingGroupItems.Add(item);
            if (PendingItems >= BackupConfig.MaxSequenceFiles)
            {
                SavePendingItems();
            }
        }

        public void ProcessItem(VolumeWorkItem item)
        {
            _pendingVolumeItems.Add(item);
            if (PendingItems >= BackupConfig.MaxSequenceFiles)
            {
                SavePendingItems();
            }
        }

        public void AbortItem(VolumeWorkItem item)
        {
            // Do not yet touch data
        }

        public void AbortItem(GroupWorkItem item)
        {
            // Do not yet touch data
        }

        public void AbortItem(FileWorkItem item)
        {
            // Do not yet touch data
        }

        public void AbortItem(DirectoryWorkItem item)
        {
            // Do not yet touch data
        }

        private bool IgnoreWarning(AWorkItemBase item)
        {
            // True when the item's state is one the parameters say not to save: access denied
            // while SaveAccessDeniedFiles is off, or locked while SaveOpenFiles is off.
            return (!Parameters.SaveAccessDeniedFiles && item.State == FileState.AccessDenied)
                || (!Parameters.SaveOpenFiles && item.State == FileState.Locked);
        }

        private void UpdateReportResult(AWorkItemBase item)
        {
            // A warning is recorded only while the result is still None, so it never overrides an
            // earlier warning or error. An error state overwrites any prior result. For a backup,
            // a warning item turns None into BackupItemsWarning, and a later error item turns it
            // into BackupItemsError, which a later warning leaves in place.
            if (ReportInfo.Result == ReportResult.None && FileStateHelper.IsWarning(item.State))
            {
                ReportInfo.Result = ReportInfo.ReportOperationType == ReportOperationType.Backup
                    ? ReportResult.BackupItemsWarning
                    : ReportResult.SyncItemsWarning;
            }
            else if (FileStateHelper.IsError(item.State))
            {
                ReportInfo.Result = ReportInfo.ReportOperationType == ReportOperationType.Backup
                    ? ReportResult.BackupItemsError
                    : ReportResult.SyncItemsError;
            }
        }

        public void ProcessItem(BlockWorkItem item)
        {
            throw new System.NotImplementedException();
        }

        public void AbortItem(BlockWorkItem item)
        {
            throw new System.NotImplementedException();
        }
    }
}
