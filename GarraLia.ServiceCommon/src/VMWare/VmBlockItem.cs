namespace GarraLia.ServiceCommon.VMWare
{
    /// <summary>
    /// VM disk item to write
    /// </summary>
    public struct VmBlockItem
    {
        /// <summary>
        /// Item offset
        /// </summary>
        public long Index;

        /// <summary>
        /// Block byte offset, multiple of 512 
        /// </summary>
        public long Offset;

        /// <summary>
        /// Sizeof multiple of 512
        /// </summary>
        public byte[] Buffers;
    }
}
