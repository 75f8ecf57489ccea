using System;
using GarraLia.RemotingSharedLib.Business.DataAccess;

namespace GarraLia.RemotingSharedLib
{
    /// <summary>
    /// A file row of a selection analysis, as sent to the client.
    /// </summary>
    [Serializable]
    public class AnalysisResultFileItem
    {
        public AnalysisResultFileItem(AnalyserFile file)
        {
            FileName = file.FileName;
            Size = file.Size;
            ModificationTime = file.ModificationTime;
            Path = file.Directory?.Path == null ? null : System.IO.Path.Combine(file.Directory.Path, file.FileName);
        }

        public string FileName { get; private set; }

        /// <summary>
        /// Full path of the file; null when its folder is not known.
        /// </summary>
        public string Path { get; private set; }

        public long Size { get; private set; }

        public DateTime? ModificationTime { get; private set; }
    }
}
