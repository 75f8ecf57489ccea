namespace GarraLia.ServiceCommon.VMWare
{
    /// <summary>
    /// Disk area that has changed
    /// </summary>
    public struct DiskChangeInfo
    {
        /// <summary>
        /// Offset in byte from start of disk where area changed starts
        /// </summary>
        public long Offset;

        /// <summary>
        /// Length in byte from offset where area changed ends
        /// </summary>
        public long Length;
    }
}
