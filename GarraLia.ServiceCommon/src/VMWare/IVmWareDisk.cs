namespace GarraLia.ServiceCommon.VMWare
{
    using System;
    using System.Collections.Generic;

    /// <summary>
    /// VM disk bindings
    /// </summary>
    public interface IVmWareDisk
    {
        /// <summary>
        /// Openning
        /// </summary>
        /// <param name="bIsReadOnly"></param>
        void Open(bool bIsReadOnly);
        
        /// <summary>
        /// Closing
        /// </summary>
        void Close();

        /// <summary>
        /// Read byte at position
        /// </summary>
        /// <param name="changeInfo"></param>
        /// <param name="nRetBlockLengthInByte"></param>
        /// <returns>return the specified block as readed</returns>
        IEnumerable<VmBlockItem> Read(DiskChangeInfo changeInfo, int nRetBlockLengthInByte);

        /// <summary>
        /// Write specified block at position
        /// </summary>
        /// <param name="blocks"></param>
        void Write(VmBlockItem[] blocks);

        /// <summary>
        /// Virtual disk fullpath name
        /// </summary>
        string FilePath { get; }

        /// <summary>
        /// Name of the backing file. Disk access runs Open, then Read or Write, then Close. Read
        /// yields blocks for the given changed area, sized by nRetBlockLengthInByte. Blocks given
        /// to Write keep both Offset and buffer length in multiples of 512.
        /// </summary>
        string FileName { get; }

        /// <summary>
        /// Virtual disk full path
        /// </summary>
        string DiskId { get; }

        /// <summary>
        /// Virtual disk unique id to be used later by VSS SDK
        /// </summary>
        int Key { get; }

        /// <summary>
        /// Virtual disk size
        /// </summary>
        long CapacityInBytes { get; }
        
        /// <summary>
        /// Disk modification date
        /// </summary>
        DateTime ModificationDate { get; }
    }

}
