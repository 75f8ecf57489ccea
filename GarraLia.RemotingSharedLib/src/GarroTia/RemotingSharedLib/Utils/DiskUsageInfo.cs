/*
 * Immutable, serializable record of three disk sizes: the total size, the available free space and
 * the total free space, each set once in the constructor and only exposed through getters.
 */
using System;

namespace GarroTia.RemotingSharedLib.Utils
{
    [Serializable]
    public class DiskUsageInfo
    {
        private readonly long _totalSize;
        private readonly long _availableFreeSpace;
        private readonly long _totalFreeSpace;

        /// <summary>
        /// Arguments arrive as total, available, then total free; callers must keep that order.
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
}
