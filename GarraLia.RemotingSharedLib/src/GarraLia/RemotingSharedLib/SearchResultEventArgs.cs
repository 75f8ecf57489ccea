using System;
using System.Collections.Generic;

namespace GarraLia.RemotingSharedLib
{
    /// <summary>
    /// One batch of search results. The items are copied, so the sender may reuse its list.
    /// </summary>
    [Serializable]
    public class SearchResultEventArgs : EventArgs
    {
        public SearchResultEventArgs(string saveSetName, IEnumerable<SearchResultItem> results)
        {
            SaveSetName = saveSetName;
            Results = new List<SearchResultItem>(results);
        }

        public string SaveSetName { get; private set; }

        public IList<SearchResultItem> Results { get; private set; }
    }
}
