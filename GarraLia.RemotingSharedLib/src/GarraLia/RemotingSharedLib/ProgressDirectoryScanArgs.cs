using System;

namespace GarraLia.RemotingSharedLib
{
    /// <summary>
    /// Running file count and size of a directory being counted; Name is the counted path.
    /// </summary>
    [Serializable]
    public class ProgressDirectoryScanArgs : ProgressEventArgs
    {
        public ProgressDirectoryScanArgs(string name, int filesCount, long filesSize)
            : base(name, filesCount, -1)
        {
            FilesCount = filesCount;
            FilesSize = filesSize;
        }

        public int FilesCount { get; set; }

        public long FilesSize { get; set; }

        /// <summary>
        /// Tag of the filter the counts belong to; null for the plain count of the path.
        /// </summary>
        public string CounterTag { get; set; }
    }
}
