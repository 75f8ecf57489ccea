using System;

namespace GarraLia.RemotingSharedLib
{
    /// <summary>
    /// End of a selection analysis: its result, or the exception that stopped it.
    /// </summary>
    [Serializable]
    public class SelectionAnalysisCompleteEventArgs : EventArgs
    {
        public SelectionAnalysisCompleteEventArgs(bool result)
        {
            Result = result;
        }

        public bool Result { get; private set; }

        public Exception Error { get; set; }
    }
}
