using System;

namespace GarraLia.RemotingSharedLib
{
    [Serializable]
    public class SearchCompleteEventArgs : EventArgs
    {
        public SearchCompleteEventArgs(bool interrupted)
        {
            Interrupted = interrupted;
        }

        /// <summary>
        /// True when the search was cancelled before it went through the whole snapshot.
        /// </summary>
        public bool Interrupted { get; private set; }
    }
}
