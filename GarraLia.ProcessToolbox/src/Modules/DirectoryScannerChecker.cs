/*
 * Compares the selected directories on disk with the items repository and counts files whose
 * database record is missing or not in a processed state. Start walks each selected directory that
 * has a USN scanner, and ProcessSelectedFolder enumerates its entries with ToIgnore as the skip
 * predicate. Folders are resolved to database folder ids in a per-selection map, which ProcessFile
 * uses to find each file's database parent. Counters add up across all selections; errors trigger
 * a change-journal dump on the scanner and, at the end, a USN alert to the server. Dependencies
 * arrive by Unity property injection, so they must be set before Start.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using NLog;
using GarraLia.ProcessToolbox.Interfaces;
using GarraLia.RemotingSharedLib;
using GarraLia.RemotingSharedLib.Business;
using GarraLia.RemotingSharedLib.Business.Preferences;
using GarraLia.RemotingSharedLib.Business.SaveSetContent;
using GarraLia.ServiceCommon.DTO;
using GarraLia.ServiceCommon.Exceptions;
using GarraLia.ServiceCommon.Repositories;
using GarraLia.ServiceCommon.SystemIO;
using GarraLia.Utils.Extensions.Core;
using Unity;

namespace GarraLia.ProcessToolbox.Modules
{
    public class DirectoryScannerChecker : IItemProducer
    {
        /// <summary>
        /// Maps a directory's file system Id to its database folder Id. ProcessDirectory fills it
        /// and GetDatabaseParentId reads it; it is cleared after each selected item so ids from one
        /// root are not reused for the next.
        /// </summary>
        private readonly Dictionary<long?, long> _parentIdMapping;

        /// <summary>
        /// These counters are never reset, so they add up over every selected item and over
        /// repeated Start calls; _errorCount decides the journal dump and the alert.
        /// </summary>
        private int _folderCount;
        private int _fileCount;
        private int _errorCount;

        public DirectoryScannerChecker()
        {
            _parentIdMapping = new Dictionary<long?, long>();
        }

        /// <summary>
        /// Set by the Unity container through property injection, like the other [Dependency]
        /// properties.
        /// </summary>
        [Dependency]
        public ILogger Log { get; set; }

        [Dependency]
        public IFileSystem FileSystem { get; set; }

        [Dependency]
        public IServiceItemsRepository ItemsRepository { get; set; }

        [Dependency]
        public ScanParametersBackup ScanParameters { get; set; }

        [Dependency]
        public IEnumerable<FileGroup> FileGroups { get; set; }

        [Dependency]
        public IProcessControl ProcessControl { get; set; }

        [Dependency]
        public IUnityContainer Container { get; set; }

        [Dependency]
        public IUsnSelectionManager UsnSelectionManager { get; set; }

        [Dependency]
        public BackupParameters BackupParameters { get; set; }

        public int ErrorCount
        {
            get { return _errorCount; }
        }

        public void Start()
        {
            var stopwatch = Stopwatch.StartNew();
            Log.Info("Start scanner checker");
            try
            {
                // Only Selected entries act as roots; Include entries are read by ToIgnore
                // instead. A filter with a null ItemPath applies to every root, other filters only
                // to the root with the same path.
                foreach (var selectedItem in ScanParameters.Selection.Where(s => s.State == SelectionItemState.Selected))
                {
                    var itemPath        = selectedItem.ItemPath;
                    var filterMatcher   = FileFilterHelper.MakeFilterMatcher(ScanParameters.Filters.Where(sf => (sf.ItemPath ?? itemPath) == itemPath).ToList(), FileGroups.ToList());

                    if (selectedItem.Type == FileAttributeType.Directory)
                    {
                        var scanner = UsnSelectionManager.GetScanner(selectedItem);

                        if (scanner != null)
                        {
                            Log.Info("Start checking {1} '{0}'", itemPath, selectedItem.Type);

                            ProcessSelectedFolder(selectedItem, filterMatcher, null, ToIgnore);

                            // Because _errorCount is cumulative, once any root has produced an
                            // error, every later root with a scanner also logs its change journal.
                            if (_errorCount > 0)
                            {
                                scanner.LogChangeJournal();
                            }
                        }
                    }

                    // Runs for every selected item, including files and folders that have no
                    // scanner.
                    _parentIdMapping.Clear();
                }
            }
            catch (OperationCanceledException)
            {
                // Cancellation propagates without the error log that other exceptions get.
                throw;
            }
            catch (Exception ex)
            {
                Log.Error(ex, "Scan checking failed: {0}", ex.Message);
                throw;
            }
            finally
            {
                stopwatch.Stop();
                Log.Info(string.Format("Scanner check {0} files and {1} folders in {2} : {3} errors found", _fileCount, _folderCount, stopwatch.Elapsed, _errorCount));
            }

            // Reached only when the scan finished without throwing; a failed send is logged and
            // swallowed so it cannot fail Start.
            if (_errorCount > 0)
            {
                try
                {
                    BackupParameters.CommunicationTransport.SendUsnAlert();
                    Log.Warn("Usn scan alert sent to server");
                }
                catch (Exception ex)
                {
                    Log.Error(ex, "Cannot send usn alert");
                }
            }
        }

        private void ProcessSelectedFolder(ISelectionItem selectedItem, FilterMatcher filterMatcher, long? groupId, Func<IFileSystemInfo, FilterMatcher, ISelectionItem, bool> toIgnore)
        {
            try
            {
                // A root with no database folder is skipped without an error and adds nothing to
                // the counts.
                var databaseParent = ItemsRepository.GetFolderByPath(selectedItem.ItemPath);

                if (databaseParent == null)
                {
                    return;
                }

                var path = selectedItem.ItemPath;

                if (FileSystem.GetFolderInfo(true, path).Exists)
                {
                    foreach (var fileSystemInfo in FileSystem.EnumerateFileSystemInfo(true, path, fsi => toIgnore(fsi, filterMatcher, selectedItem), FileSystemException))
                    {
                        ProcessControl.CheckStopEvents(0);

                        // Entries with no parent Id are attached to the root's database folder so
                        // GetDatabaseParentId can resolve them; with a root folder Id of 7, a null
                        // ParentId becomes 7.
                        if (fileSystemInfo.ParentId == null)
                        {
                            fileSystemInfo.ParentId = databaseParent.Id;
                        }

                        if (fileSystemInfo.IsDirectory)
                        {
                            ProcessDirectory((IDirectoryInfo)fileSystemInfo);
                        }
                        else
                        {
                            ProcessFile((IFileInfo)fileSystemInfo, groupId);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // Path might have been suppressed since Id enumeration
                var fsi = new VirtualFileInfoWrapper(selectedItem.ItemPath, true, ex);
                // The failure is wrapped as a virtual entry and passed to the same handler as
                // enumeration errors. Only fatal definitions abort the scan; otherwise this root
                // stays partly checked.
                if (FileSystemException(fsi, ex).Fatal)
                {
                    throw;
                }
            }
        }

        /// <summary>
        /// The database state and date are logged only when a record exists.
        /// </summary>
        private void AddError(IFileInfo fileSystemInfo, IFileInfo databaseInfo)
        {
            if (databaseInfo != null)
            {
                Log.Error(string.Format("Scanner check error on file '{0}' with modification date {1} was not processed : database status is {2}, database date is {3}", fileSystemInfo.FullName, fileSystemInfo.ModificationDate, databaseInfo.State, databaseInfo.ModificationDate));
            }
            else
            {
                Log.Error(string.Format("Scanner check error on file '{0}' with modification date {1} was not processed ", fileSystemInfo.FullName, fileSystemInfo.ModificationDate));
            }
            _errorCount++;
        }

        public void Cancel()
        {
        }

        /// <summary>
        /// Returns true to skip an entry. With root C:\Data and an Include entry C:\Data\Docs,
        /// C:\Data\Docs\a.txt is skipped. Otherwise system entries (except a root), hidden entries
        /// and access-denied entries follow the scan parameters, and the rest are skipped when the
        /// filter does not match.
        /// </summary>
        internal bool ToIgnore(IFileSystemInfo fsi, FilterMatcher filterMatcher, ISelectionItem selectionItem)
        {
            var toBackup = ScanParameters.Selection
                .Any(e => e.State == SelectionItemState.Include && fsi.FullName.PathStartsWith(e.ItemPath) && (selectionItem == null || e.ItemPath.PathStartsWith(selectionItem.ItemPath)));

            if (toBackup)
            {
                return true;
            }

            if (fsi.IsSystem && !ScanParameters.IncludeSystemFiles && !fsi.IsRoot)
            {
                return true;
            }

            if (fsi.IsHidden && !ScanParameters.IncludeHiddenFiles)
            {
                return true;
            }

            if (fsi.IsAccessDenied && !ScanParameters.IncludeAccessDeniedFiles)
            {
                return true;
            }

            return !filterMatcher(fsi);
        }

        /// <summary>
        /// Skips by filter only, without the Include, system, hidden or access-denied checks.
        /// </summary>
        internal bool ToIgnoreGroup(IFileSystemInfo fsi, FilterMatcher filterMatcher, ISelectionItem selectionItem)
        {
            return !filterMatcher(fsi);
        }

        /// <summary>
        /// Every folder is counted, but an Id mapping is recorded only when the repository knows
        /// the folder. Children of an unknown folder then fall back to their raw parent Id.
        /// </summary>
        private void ProcessDirectory(IDirectoryInfo fileSystemInfo)
        {
            var databaseParent = ItemsRepository.GetFolderByPath(fileSystemInfo.FullName);

            if (databaseParent != null)
            {
                _parentIdMapping[fileSystemInfo.Id] = databaseParent.Id;
            }

            _folderCount++;
        }

        /// <summary>
        /// An error is recorded when there is no record under the resolved parent, the record is
        /// not processed, its state is NotFound, or it is Waiting with a different modification
        /// date. A Waiting record with the same date is not an error. Every file is counted.
        /// </summary>
        private void ProcessFile(IFileInfo fileSystemInfo, long? groupId)
        {
            var parentId = GetDatabaseParentId(fileSystemInfo.ParentId);

            var databaseFile = ItemsRepository.GetFileByName(parentId, fileSystemInfo.FileName);

            if (databaseFile == null)
            {
                // Error
                AddError(fileSystemInfo, null);
            }
            else if (!databaseFile.Processed || databaseFile.State == FileState.NotFound || (databaseFile.State == FileState.Waiting && databaseFile.ModificationDate != fileSystemInfo.ModificationDate))
            {
                // Error
                AddError(fileSystemInfo, databaseFile);
            }

            _fileCount++;
        }

        /// <summary>
        /// If ProcessDirectory mapped ParentId 42 to 7, this returns 7. An unmapped 42 comes back
        /// unchanged, which fits ids that ProcessSelectedFolder already set to the database folder
        /// Id.
        /// </summary>
        private long GetDatabaseParentId(long? filesystemParentId)
        {
            if (filesystemParentId == null)
            {
                throw new ArgumentNullException("filesystemParentId");
            }

            if (!_parentIdMapping.ContainsKey(filesystemParentId))
            {
                return filesystemParentId.Value;
            }

            return _parentIdMapping[filesystemParentId];
        }

        /// <summary>
        /// Whether the result is Fatal is decided by ExceptionDefinition.Create from the exception
        /// alone.
        /// </summary>
        private ExceptionDefinition FileSystemException(IFileSystemInfo fileSystemInfo, Exception ex)
        {
            return ExceptionDefinition.Create(ex, true);
        }
    }
}
