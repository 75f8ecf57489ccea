/*
 * Marks each not-yet-processed catalog item with a deletion state inside one database transaction.
 * Start walks the items, checking for a stop request between them, and ProcessFile works out each
 * state through GetFileDeletionState. ProcessFile also updates the deleted-file counters for files
 * restorable from an earlier backup, then writes the state. The transaction is committed once
 * after the last item, and the repository session is closed in every case.
 */
using System.Collections.Generic;
using System.Data;
using System.Linq;
using NLog;
using GarraLia.ProcessToolbox.Interfaces;
using GarraLia.RemotingSharedLib;
using GarraLia.RemotingSharedLib.Business;
using GarraLia.RemotingSharedLib.Business.Preferences;
using GarraLia.RemotingSharedLib.Business.SaveSetContent;
using GarraLia.ServiceCommon.DTO;
using GarraLia.ServiceCommon.Repositories;
using GarraLia.ServiceCommon.Services;
using GarraLia.ServiceCommon.SystemIO;
using Unity;

namespace GarraLia.ProcessToolbox.Modules {
    public class FileDeletion: IItemProducer, IProcessItem {
        [Dependency]
        public ILogger Log { get; set; }
        [Dependency]
        public IServiceItemsRepository ItemsRepository { get; set; }

        [Dependency]
        public ScanParametersBackup ScanParametersBackup { get; set; }
        [Dependency]
        public ICountingService CountingService { get; set; }
        [Dependency]
        public IEnumerable<FileGroup> FileGroups { get; set; }
        [Dependency]
        public IProcessControl ProcessControl { get; set; }
        [Dependency]
        public BackupConfig BackupConfig { get; set; }
        [Dependency]
        public BackupParameters BackupParameters { get; set; }

        protected Localization.LocalizedStrings Strings {
            get { return Localization.LocalizedStrings.Instance; }
        }

        private bool IsExcluded(IFileSystemInfo fsi) {
            // True for paths under an Exclude selection, and for system, hidden or access-denied
            // files whose option is off.
            var excludeSelection = ScanParametersBackup.Selection.Where(s => s.State == SelectionItemState.Exclude);
            if (excludeSelection.Any(e => fsi.FullName.StartsWith(e.ItemPath)))
                return true; // Exclude selection always match
            if ((fsi.IsSystem && !ScanParametersBackup.IncludeSystemFiles) || (fsi.IsHidden && !ScanParametersBackup.IncludeHiddenFiles) || (fsi.IsAccessDenied && !ScanParametersBackup.IncludeAccessDeniedFiles)) return true;
            return false;
        }

        public void Start() {
            try {
                Log.Info("Start deletion process");
                using (var transaction = ItemsRepository.CreateDbTransaction()) {
                    // The matcher is built once from the filters and file groups and reused for
                    // every item.
                    var filter = FileFilterHelper.MakeFilterMatcher(ScanParametersBackup.Filters, FileGroups.ToList());
                    // Each tuple carries the group id, the volume id and the file record.
                    foreach (var tuple in ItemsRepository.GetNotProcessedItems()) {
                        ProcessControl.CheckStopEvents();
                        ProcessFile(tuple.Item1, tuple.Item2, tuple.Item3, filter, transaction.Transaction);
                    }
                    // Commit is reached only after every item is handled, so a stop request or a
                    // failure midway leaves the transaction uncommitted.
                    transaction.Commit();
                }
            }
            finally {
                ItemsRepository.CloseSession();
            }
            Log.Info("File deletion process stopped");
        }

        public void Cancel() {}

        private void ProcessFile(long? groupId, long? volumeId, IFileInfo item, FilterMatcher filterMatcher, IDbTransaction transaction) {
            FileState state;
            GetFileDeletionState(item, filterMatcher, out state);
            // Counters move only when this is not the first scheduled backup and a restorable copy
            // exists, whatever state was computed above. Files tied to a group or volume add their
            // size but no file count.
            if (!BackupParameters.IsFirstScheduleBackup && ItemsRepository.GetRestorableFileById(item.Id) != null) {
                CountingService.CurrentProcessedFile = string.Format(Strings.deleting_file, item.FileName);
                if (!groupId.HasValue && !volumeId.HasValue) CountingService.IncrementFileCounter(FileState.DeletedFile);
                CountingService.AddSize(FileState.DeletedFile, item.Size);
            }
            ItemsRepository.UpdateFileState(item.Id, state, true, transaction);
        }

        private void GetFileDeletionState(IFileInfo fileInfo, FilterMatcher filterMatcher, out FileState state) {
            // A file that is neither excluded, filtered out, nor under an Include selection keeps
            // NoChange.
            state = FileState.NoChange;
            // Exclusions and filters are checked before any Include selection, so a file under an
            // Include path that is also excluded ends as Excluded.
            if (IsExcluded(fileInfo)) {
                state = FileState.Excluded;
                return;
            }
            // A null matcher means no filters apply.
            if (filterMatcher != null && !filterMatcher(fileInfo)) {
                state = FileState.Excluded;
                return;
            }
            // For example, with an Include selection for C:\Data, a file C:\Data\a.txt that passed
            // the checks above becomes DeletedFile.
            if (ScanParametersBackup.Selection.Where(s => s.State == SelectionItemState.Include).Any(e => fileInfo.FullName.StartsWith(e.ItemPath))) {
                state = FileState.DeletedFile;
                return;
            }
        }
    }
}
