using System;
using GarraLia.RemotingSharedLib.Business.DataAccess;

namespace GarraLia.RemotingSharedLib
{
    /// <summary>
    /// A folder row of a selection analysis, as sent to the client.
    /// </summary>
    [Serializable]
    public class AnalysisResultFolderItem
    {
        public AnalysisResultFolderItem(AnalyserDirectory directory)
        {
            FolderName = directory.Name;
            Path = directory.Path;
            ModifcationDate = directory.ModificationTime;
        }

        public string FolderName { get; private set; }

        public string Path { get; private set; }

        public DateTime? ModifcationDate { get; private set; }
    }
}
