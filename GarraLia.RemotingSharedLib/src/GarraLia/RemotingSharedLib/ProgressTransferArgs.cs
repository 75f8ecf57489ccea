using System;
using GarraLia.RemotingSharedLib.Business;

namespace GarraLia.RemotingSharedLib
{
    /// <summary>
    /// Progress of a backup, restore or synchronisation: the current item (Processed of Target)
    /// and the whole transfer (TotalProcessed of FilesTotalSize, FilesSent of FilesCount).
    /// </summary>
    [Serializable]
    public class ProgressTransferArgs : ProgressEventArgs
    {
        public ProgressTransferArgs(string name, long processed, long totalProcessed, long target,
            int filesSent, int filesCount, long filesTotalSize)
            : base(name, processed, target)
        {
            TotalProcessed = totalProcessed;
            FilesSent = filesSent;
            FilesCount = filesCount;
            FilesTotalSize = filesTotalSize;
        }

        public OperationType Operation { get; set; }

        public string SaveSetName { get; set; }

        public SaveSetStatus? SaveSetStatus { get; set; }

        public string PhaseName { get; set; }

        public ProgressSteps CurrentStep { get; set; }

        public bool IsCanceled { get; set; }

        public bool TransferStarted { get; set; }

        public bool Finished { get; set; }

        public int ScannedFilesCount { get; set; }

        public long FilesModified { get; set; }

        public long FilesNew { get; set; }

        public int FilesSent { get; set; }

        public int FilesCount { get; set; }

        public long FilesTotalSize { get; set; }

        public long BlocksSent { get; set; }

        /// <summary>
        /// Bytes processed over the whole transfer; -1 when unknown.
        /// </summary>
        public long TotalProcessed { get; set; }

        public long GlobalTransferredSize { get; set; }

        /// <summary>
        /// Seconds since the operation started.
        /// </summary>
        public long ElapsedTime { get; set; }

        /// <summary>
        /// Estimated seconds left.
        /// </summary>
        public long RemainingTime { get; set; }

        /// <summary>
        /// TotalProcessed as a whole percentage of FilesTotalSize, kept within 0..100; 0 while the
        /// total size is unknown.
        /// </summary>
        public int GlobalProgress
        {
            get
            {
                if (FilesTotalSize <= 0 || TotalProcessed <= 0)
                    return 0;
                return (int)Math.Min(100, TotalProcessed * 100 / FilesTotalSize);
            }
        }
    }
}
