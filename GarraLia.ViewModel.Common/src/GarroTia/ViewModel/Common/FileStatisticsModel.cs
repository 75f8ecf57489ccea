/*
 * Holds file-count and size figures, both in total and per filter key, and raises change
 * notifications so bound views refresh. Per-filter values live in two private dictionaries exposed
 * through Indexer wrappers. The single-key UpdateFilterStats recomputes the totals from them, and
 * setting TotalSize also derives PercentUsed from MaxSpace. Copy and CopyTo move the scalar fields
 * directly, bypassing the setters and their side effects.
 */
using System.Collections.Generic;
using System.Linq;
using GarroTia.Utils;

namespace GarroTia.ViewModel.Common
{
    public class FileStatisticsModel : ViewModelBase
    {        
        private long maxSpace;
        private long percentUsed;
        private bool isLimitedStorage;
        /// <summary>
        /// Both dictionaries are keyed by filter name and are written together, so a key normally
        /// has both a count and a size.
        /// </summary>
        private readonly Dictionary<string, int> _filterCount;
        private readonly Dictionary<string, long> _filterSize;
        private int totalCount;
        private long totalSize;
        private bool _isCountComplete;
        private bool _isManualCount;

        public FileStatisticsModel()
        {
            this._filterCount = new Dictionary<string, int>();
            this._filterSize = new Dictionary<string, long>();
            this.FilterCount = new Indexer<string, int>(this._filterCount);
            this.FilterSize = new Indexer<string, long>(this._filterSize);
        }

        public long MaxSpace
        {
            get { return maxSpace; }
            set
            {
                maxSpace = value;
                OnPropertyChanged("MaxSpace");
            }
        }

        public int TotalCount
        {
            get { return totalCount; }
            set
            {
                totalCount = value;
                OnPropertyChanged("TotalCount");      
            }
        }

        public long TotalSize
        {
            get { return totalSize; }
            set
            {
                totalSize = value;
                // Any new percentage is set before TotalSize is announced, so TotalSize listeners
                // see a matching PercentUsed.
                this.UpdateProgressBar(value);
                OnPropertyChanged("TotalSize");                
            }
        }

        public int TotalFilterCount
        {
            // Sums the stored per-filter counts on each read; an empty dictionary gives 0.
            get { return _filterCount.Sum(kvp => kvp.Value); }
        }

        public long TotalFilterSize
        {
            get { return _filterSize.Sum(kvp => kvp.Value); }
        }

        public Indexer<string,int> FilterCount { get; private set; }

        public Indexer<string, long> FilterSize { get; private set; }

        public long PercentUsed
        {
            get { return percentUsed; }
            set
            {
                percentUsed = value;
                OnPropertyChanged("PercentUsed");
            }
        }

        public bool IsLimitedStorage
        {
            get { return isLimitedStorage; }
            set
            {
                isLimitedStorage = value;
                OnPropertyChanged("IsLimitedStorage");
            }
        }

        public string FileCounterFormat { get; set; }

        public bool IsCountComplete
        {
            get { return _isCountComplete; }
            set
            {
                _isCountComplete = value;
                OnPropertyChanged("IsCountComplete");
            }
        }

        public bool IsManualCount
        {
            get
            {
                return _isManualCount;
            }
            set
            {
                _isManualCount = value;
                OnPropertyChanged("IsManualCount");
            }
        }

        public void UpdateFilterStats(IDictionary<string, int> counts, IDictionary<string, long> sizes)
        {
            this._filterCount.Clear();
            this._filterSize.Clear();
            // Replaces all per-filter entries with the given ones but leaves TotalCount and
            // TotalSize unchanged. Keys absent from the new dictionaries are dropped.
            foreach (var keyValuePair in counts)
                this._filterCount[keyValuePair.Key] = keyValuePair.Value;
            foreach (var keyValuePair in sizes)
                this._filterSize[keyValuePair.Key] = keyValuePair.Value;
            OnPropertyChanged("FilterCount");
            OnPropertyChanged("FilterSize");            
        }

        public void UpdateFilterStats(string filterkey, int count, long size)
        {
            // Adds or overwrites one key, then recomputes the totals over every key. For example,
            // keys with sizes 400 and 600 give TotalSize 1000.
            this._filterCount[filterkey] = count;
            this._filterSize[filterkey] = size;
            TotalCount = TotalFilterCount;
            TotalSize = TotalFilterSize;
            OnPropertyChanged("FilterCount");
            OnPropertyChanged("FilterSize");
        }
        
        private void UpdateProgressBar(long value)
        {
            // Without a positive MaxSpace the percentage is left alone. For example, 2500 of a
            // MaxSpace of 10000 gives 0.25 and PercentUsed 25. A value of 50 gives 0.005, which is
            // below the 1% threshold, so percentint stays 0 and PercentUsed keeps its previous
            // value.
            if (MaxSpace > 0)
            {
                var percentage = (float)value / (float)MaxSpace;
                int percentint = 0;
                if (percentage >= 0.01f)
                    percentint = (int)(percentage * 100);

                if (percentint > 0)
                {
                    PercentUsed = percentint;
                }
            }
        }

        public void Reset()
        {
            // Setting TotalSize to 0 gives percentint 0, so PercentUsed is not reset here.
            TotalSize = 0;
            TotalCount = 0;
        }

        internal void ReInitSize()
        {
            TotalSize = 0;
        }

        public FileStatisticsModel Copy()
        {
            // Writes six private fields through the object initializer, so no notifications fire.
            // Per-filter data, IsManualCount and FileCounterFormat are not carried over.
            return new FileStatisticsModel { isLimitedStorage = this.isLimitedStorage, maxSpace = this.maxSpace, percentUsed = this.percentUsed, totalCount = this.totalCount, totalSize = this.totalSize, _isCountComplete = this._isCountComplete};
        }

        public void CopyTo(FileStatisticsModel destination)
        {
            destination.isLimitedStorage = this.isLimitedStorage;
            destination.maxSpace = this.maxSpace;
            destination.percentUsed = this.percentUsed;
            destination.totalCount = this.totalCount;
            destination.totalSize = this.totalSize;
            destination._isCountComplete = this._isCountComplete;
            // A single notification with an empty property name follows the direct field writes,
            // since none of them raised their own.
            destination.OnPropertyChanged("");
        }
    }
}
