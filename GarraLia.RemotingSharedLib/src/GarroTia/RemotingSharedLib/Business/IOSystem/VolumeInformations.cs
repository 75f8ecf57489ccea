using System;

namespace GarroTia.RemotingSharedLib.Business.IOSystem
{
    /// <summary>
    /// Logical disk information class
    /// </summary>
    [Serializable]
    public class VolumeInformations
    {
        /// <summary>
        /// Volume guid path
        /// </summary>
        public Guid Guid { get; set; }
        /// <summary>
        /// Volume device name
        /// </summary>
        public string Name { get; set; }
        /// <summary>
        /// Volume label
        /// </summary>
        public string Label { get; set; }
        /// <summary>
        /// Like C, D, Z ...
        /// </summary>
        public string DriveLetter { get; set; }
        /// <summary>
        /// Disk size
        /// </summary>
        public ulong Size { get; set; }
        /// <summary>
        /// Indicate space used
        /// </summary>
        public ulong UsedSpace { get; set; }
        /// <summary>
        /// Indicate that a volume is not selectable
        /// - is a swap drive (which can't be read with standard win32 API)
        /// - is not ntfs when using capture driver
        /// - is a specific filesystem not allowed
        /// </summary>
        public bool IsUnselectable { get; set; }
    }
}
