/*
 * Collects thread-safe tallies and progress figures for a backup or restore run and turns them
 * into report fields. Per-state counters for files, groups and volumes live in parallel arrays.
 * Each array is indexed through a static map built once from FileStateHelper.AllStates and updated
 * with Interlocked calls. Progress is tracked on two levels. The per-file level is fed by
 * StartProcessingFile, AddGlobalProcessed and StopProcessingFile, and the per-transfer level by
 * BeginTransferTarget, SetTransferProgress and then EndTransfer or UpdateGlobalTransfer. The
 * FillReport overloads read these totals to populate BackupsInfo or RestorationsInfo.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using GarraLia.RemotingSharedLib.Business.SaveSetContent;
using GarraLia.ServiceCommon.Reports;
using GarraLia.ServiceCommon.Services;

namespace GarraLia.ProcessToolbox.Modules
{
    public class CountingService : ICountingService
    {
        #region private fields

        /// <summary>
        /// Contains current index for each FileState
        /// </summary>
        private static readonly Dictionary<FileState, int> FileStateIndex = FileStateHelper.AllStates
            .Select((f, i) => new { FileState = f, Index = i })
            .ToDictionary(k => k.FileState, k => k.Index);

        /// <summary>
        /// Four arrays as long as FileStateIndex, one slot per state; a state's slot is found with
        /// GetIndex, and GetCounters reads an array back as a state-keyed dictionary.
        /// </summary>
        private readonly long[] _fileCounters;
        private readonly long[] _groupCounters;
        private readonly long[] _volumeCounters;
        private readonly long[] _originalSizes;
        
        /// <summary>
        /// Folder tallies are not kept per state: only warning and error states are counted, and
        /// IncrementFolderCounter ignores any other state.
        /// </summary>
        private long _folderWarning;
        private long _folderError;
        
        /// <summary>
        /// Sum built by AddVolumeUsedSpace; when it is positive, FillReport reports it as the
        /// snapshot size instead of the per-state sizes.
        /// </summary>
        private long _volumeSize;

        private long _originalTransferedSize;

        private long _compressedTransferedSize;

        private volatile string _currentScannedDirectory;
        private volatile string _currentFile;
        /// <summary>
        /// Raised once per standalone file, group or volume started; copied into _currentIndex when
        /// a group, volume or backup transfer ends.
        /// </summary>
        private int _processedCounter;
        /// <summary>
        /// Processed counter at start of a package
        /// </summary>
        private int _currentIndex;
        /// <summary>
        /// Store number of database packages sent
        /// </summary>
        private int _blockIndex;

        /// <summary>
        /// Size of the current transfer block, progress within it, and the sum of finished blocks
        /// exposed as TotalProcessed.
        /// </summary>
        private long _transferTargetSize;
        private long _transferCurrentSize;
        private long _transferCumulatedSize;

        /// <summary>
        /// Same three-part scheme for per-file progress; GlobalTransferredSize is the cumulated
        /// part plus the current part.
        /// </summary>
        private long _globalTargetSize;
        private long _globalCurrentSize;
        private long _globalCumulatedSize;
        #endregion

        public CountingService()
        {
            _fileCounters = new long[FileStateIndex.Count];
            _groupCounters = new long[FileStateIndex.Count];
            _volumeCounters = new long[FileStateIndex.Count];
            _originalSizes = new long[FileStateIndex.Count];
            // Starts at the largest value so the clamp in AddGlobalProcessed does not cap progress
            // until StartProcessingFile sets a real target.
            _globalTargetSize = long.MaxValue;
        }

        #region IFileSystemCounters

        public void IncrementFileCounter(FileState fileState)
        {
            Interlocked.Increment(ref _fileCounters[GetIndex(fileState)]);
        }

        public void IncrementGroupCounter(FileState groupState)
        {
            Interlocked.Increment(ref _groupCounters[GetIndex(groupState)]);
        }

        public void IncrementVolumeCounter(FileState volumeState)
        {
            Interlocked.Increment(ref _volumeCounters[GetIndex(volumeState)]);
        }

        public void IncrementFolderCounter(FileState itemState)
        {
            if (itemState.IsWarning())
            {
                Interlocked.Increment(ref _folderWarning);
            }
            else if (itemState.IsError())
            {
                Interlocked.Increment(ref _folderError);
            }
        }

        public void AddSize(FileState fileState, long originalSize)
        {
            Interlocked.Add(ref _originalSizes[GetIndex(fileState)], originalSize);
        }

        public void AddTransferedSize(long originalSize, long compressedSize)
        {
            Interlocked.Add(ref _originalTransferedSize, originalSize);
            Interlocked.Add(ref _compressedTransferedSize, compressedSize);
        }

        /// <summary>
        /// Sums the three kinds for one state, e.g. 5 files, 1 group and 0 volumes in the read
        /// state give 6.
        /// </summary>
        public long GetCounter(FileState state)
        {
            return GetFileCounter(state) + GetGroupCounter(state) + GetVolumeCounter(state);
        }

        public long GetOriginalSize(FileState fileState)
        {
            return Interlocked.Read(ref _originalSizes[GetIndex(fileState)]);
        }

        public void FillReport(BackupsInfo backupInfo)
        {
            // Scanned means either read or skipped; the byte total uses the same split over the
            // original sizes recorded by AddSize.
            backupInfo.FilesScanned = GetCounter(FileState.FileSkipped) + GetCounter(FileState.FileRead);
            backupInfo.BytesScanned = GetOriginalSize(FileState.FileSkipped) + GetOriginalSize(FileState.FileRead);
            backupInfo.SnapshotFilesCount = GetCounter(FileState.FileCreated) + GetCounter(FileState.FileRead) + GetCounter(FileState.FileCreatedInDuplicateGroup);
            // Used volume space, when any was reported, overrides the created plus read sizes.
            if (_volumeSize > 0)
            {
                backupInfo.SnapshotFilesSize = _volumeSize;
            }
            else
            {
                backupInfo.SnapshotFilesSize = GetOriginalSize(FileState.FileCreated) + GetOriginalSize(FileState.FileRead);
            }
            // Modified files are skipped files minus unchanged ones, e.g. 10 skipped and 4
            // unchanged report 6.
            backupInfo.FilesModified = GetCounter(FileState.FileSkipped) - GetCounter(FileState.FileUnchanged);
            backupInfo.BytesToTransfer = GetOriginalSize(FileState.FileSkipped);
            backupInfo.FilesToTransfer = (int)GetCounter(FileState.FileSkipped);
            backupInfo.BytesTransferred = _originalTransferedSize;
            backupInfo.BytesCompressed = _compressedTransferedSize;
            backupInfo.TotalBytesRemoved = GetOriginalSize(FileState.FileRemovedIndexed);
            backupInfo.FilesTransferred = GetCounter(FileState.FileCreated);
            backupInfo.SetCounters(GetCounters(_fileCounters), GetCounters(_groupCounters), GetCounters(_volumeCounters), _folderWarning, _folderError);
        }

        public void FillReport(RestorationsInfo restorationInfo)
        {
            restorationInfo.FilesScanned = GetCounter(FileState.ItemUpdated);
            restorationInfo.BytesToTransfer = GetOriginalSize(FileState.ItemUpdated);
            // Updated items minus ignored items, e.g. 8 updated and 3 ignored give 5.
            restorationInfo.FilesToTransfer = (int)GetCounter(FileState.ItemUpdated) - GetCounter(FileState.ItemIgnored);
            restorationInfo.BytesTransferred = _originalTransferedSize; // Restored size is actually transfered size
            restorationInfo.BytesCompressed = _compressedTransferedSize; // Restored size is actually transfered size
            restorationInfo.FilesTransferred = GetCounter(FileState.ItemRestored);
            restorationInfo.SetCounters(GetCounters(_fileCounters), GetCounters(_groupCounters), GetCounters(_volumeCounters), _folderWarning, _folderError);
        }
        #endregion

        #region ICountingService

        public string CurrentScannedDirectory
        {
            get
            {
                return _currentScannedDirectory;
            }
            set
            {
                _currentScannedDirectory = value;
            }
        }

        public long GlobalTransferredSize
        {
            get
            {
                return Interlocked.Read(ref _globalCumulatedSize) + Interlocked.Read(ref _globalCurrentSize);
            }
        }


        /// <summary>
        /// Every call replaces the global target, including for files inside a group, but only
        /// standalone files raise the processed counter and change the current name; grouped files
        /// leave that to StartProcessingGroup.
        /// </summary>
        public void StartProcessingFile(string file, long target, bool belongToGroup)
        {
            Interlocked.Exchange(ref _globalTargetSize, target);
            if (!belongToGroup)
            {
                Interlocked.Increment(ref _processedCounter);
                _currentFile = file;
            }
        }

        public void StartProcessingGroup(string name)
        {
            Interlocked.Increment(ref _processedCounter);
            _currentFile = name;
        }

        public void StartProcessingVolume(string name)
        {
            Interlocked.Increment(ref _processedCounter);
            _currentFile = name;
        }

        public void StopProcessingFile()
        {
            // The whole target is credited, not the progress reached, so afterwards
            // GlobalTransferredSize counts the file in full; current progress is then cleared for
            // the next file.
            Interlocked.Add(ref _globalCumulatedSize, _globalTargetSize);
            Interlocked.Exchange(ref _globalCurrentSize, 0);
        }

        public void StopProcessingGroup()
        {
            // Records the processed count reached so far as the start index of the next package.
            Interlocked.Exchange(ref _currentIndex, _processedCounter);
        }

        public void StopProcessingVolume()
        {
            Interlocked.Exchange(ref _currentIndex, _processedCounter);
        }

        public void AddGlobalProcessed(long datalength)
        {
            // Adds to the current progress but never past the target: with 900 done, 200 more and
            // a target of 1000 the result is 1000.
            var sum = Math.Min(_globalCurrentSize + datalength, _globalTargetSize);
            Interlocked.Exchange(ref _globalCurrentSize, sum);
        }

        public long TransferTargetSize
        {
            get { return _transferTargetSize; }
        }

        public long TransferCurrentSize
        {
            get { return _transferCurrentSize; }
        }

        public long TotalProcessed
        {
            get { return Interlocked.Read(ref _transferCumulatedSize); }
        }

        public void BeginTransferTarget(long target)
        {
            // Each new block replaces the target and raises BlockIndex by one.
            Interlocked.Exchange(ref _transferTargetSize, target);
            Interlocked.Increment(ref _blockIndex);
        }

        public void EndTransfer(bool isBackup)
        {
            // For backups the finished block counts in full towards TotalProcessed and the next
            // package starts at the current processed count; restores skip this and feed totals
            // through UpdateGlobalTransfer instead.
            if (isBackup)
            {
                Interlocked.Add(ref _transferCumulatedSize, _transferTargetSize);
                // Initialize new start item index
                Interlocked.Exchange(ref _currentIndex, _processedCounter);
            }
            
            // Progress of the finished block is cleared in both cases.
            Interlocked.Exchange(ref _transferCurrentSize, 0);
        }

        /// <summary>
        /// Compute global transfer for restore (does not use provided stream)
        /// </summary>
        /// <param name="fileCount"></param>
        /// <param name="transferSize"></param>
        public void UpdateGlobalTransfer(int fileCount, long transferSize)
        {
            // Unlike EndTransfer, the given size and file count are added directly, so
            // _currentIndex advances by a count of files rather than being copied from the
            // processed counter.
            Interlocked.Add(ref _transferCumulatedSize, transferSize);
            Interlocked.Add(ref _currentIndex, fileCount);
            Interlocked.Exchange(ref _transferCurrentSize, 0);
        }

        public void SetTransferProgress(long processed, long target)
        {
            // Scales the sender's progress ratio onto the block target, capped at that target: a
            // 1000-byte block with 50 of 200 done gives 250. target must be nonzero, since it is
            // the divisor, and the multiplication happens before the division.
            var sum = Math.Min(_transferTargetSize * processed / target, _transferTargetSize);
            Interlocked.Exchange(ref _transferCurrentSize, sum);
        }

        public string CurrentProcessedFile
        {
            get { return _currentFile; }
            set { _currentFile = value; }
        }

        /// <summary>
        /// Get index at start of server synchronisation
        /// </summary>
        public int CurrentIndex
        {
            get { return _currentIndex; }
        }

        /// <summary>
        /// Get current server synchronisation block
        /// </summary>
        public int BlockIndex
        {
            get { return _blockIndex; }
        }

        public void AddVolumeUsedSpace(ulong size)
        {
            // The unsigned size is cast to long before it is added.
            Interlocked.Add(ref _volumeSize, (long)size);
        }

        #endregion

        #region internal functions

        internal long GetFileCounter(FileState fileState)
        {
            return Interlocked.Read(ref _fileCounters[GetIndex(fileState)]);
        }

        internal long GetGroupCounter(FileState fileState)
        {
            return Interlocked.Read(ref _groupCounters[GetIndex(fileState)]);
        }

        internal long GetVolumeCounter(FileState fileState)
        {
            return Interlocked.Read(ref _volumeCounters[GetIndex(fileState)]);
        }
        
        #endregion

        #region private functions
        /// <summary>
        /// Looks up the slot for a state; a state absent from FileStateHelper.AllStates makes the
        /// lookup throw KeyNotFoundException.
        /// </summary>
        private static int GetIndex(FileState fileState)
        {
            return FileStateIndex[fileState];
        }
        
        private Dictionary<FileState, long> GetCounters(long[] counters)
        {
            // Builds a new dictionary mapping each state to its slot's current value; FillReport
            // passes these to SetCounters.
            return FileStateIndex.ToDictionary(k => k.Key, k => counters[k.Value]);
        }
        #endregion
    }

}
