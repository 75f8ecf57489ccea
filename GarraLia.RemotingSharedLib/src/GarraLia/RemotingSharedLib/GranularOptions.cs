using System;

namespace GarraLia.RemotingSharedLib
{
    /// <summary>
    /// Custom restore parameters of a granular restore: the group whose content is browsed.
    /// </summary>
    [Serializable]
    public class GranularOptions
    {
        public long? GranularGroupId { get; set; }
    }
}
