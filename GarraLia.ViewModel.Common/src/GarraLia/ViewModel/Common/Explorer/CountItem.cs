using System;
using System.Collections.Generic;
using GarraLia.RemotingSharedLib;

namespace GarraLia.ViewModel.Common.Explorer
{
    /// <summary>
    /// Per-path scan result counted for <see cref="FileStatisticsModel"/>. It holds either a single
    /// total (Count/Size) or one total per filter tag, depending on the tag the update carries. The
    /// totals are replaced on each progress report, never added to.
    /// </summary>
    public class CountItem
    {
        private readonly Dictionary<string, int> _filterCount = new Dictionary<string, int>();
        private readonly Dictionary<string, long> _filterSize = new Dictionary<string, long>();

        public CountItem(string path)
        {
            Path = path;
        }

        public string Path { get; private set; }
        public int Count { get; private set; }
        public long Size { get; private set; }

        public IReadOnlyDictionary<string, int> FilterCount => _filterCount;
        public IReadOnlyDictionary<string, long> FilterSize => _filterSize;

        public bool IsCountComplete { get; private set; }

        /// <summary>
        /// A report with a counter tag stores the figures under that tag. A report without one
        /// overwrites the plain Count and Size. Completion follows the latest report only: the
        /// item is complete once the scan says it is no longer running.
        /// </summary>
        public void UpdateCount(ProgressDirectoryScanArgs e)
        {
            if (e.CounterTag != null)
            {
                _filterCount[e.CounterTag] = e.FilesCount;
                _filterSize[e.CounterTag] = e.FilesSize;
            }
            else
            {
                Count = e.FilesCount;
                Size = e.FilesSize;
            }
            IsCountComplete = !e.ContinueRunning;
        }

        public override string ToString()
        {
            return String.Format("[{0}] {1} files{2}", Path, Count, IsCountComplete ? " (complete)" : String.Empty);
        }
    }
}
