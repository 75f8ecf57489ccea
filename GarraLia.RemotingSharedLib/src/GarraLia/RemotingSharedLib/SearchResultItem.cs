using System;

namespace GarraLia.RemotingSharedLib
{
    /// <summary>
    /// One saved file found by a search in a snapshot.
    /// </summary>
    [Serializable]
    public class SearchResultItem
    {
        public SearchResultItem(string path, long size, DateTime? modificationTime, long itemId)
        {
            Path = path;
            Size = size;
            ModificationTime = modificationTime;
            ItemId = itemId;
        }

        public string Path { get; private set; }

        public long Size { get; private set; }

        public DateTime? ModificationTime { get; private set; }

        public long ItemId { get; private set; }
    }
}
