/*
 * Plain data holders: a drive's USN journal id and next USN, a virtual machine's id and name, a
 * machine's list of disk ids with change ids and hash sequences, and volume details.
 */
using System;
using System.Collections.Generic;
namespace GarraLia.RemotingSharedLib.Business.IOSystem
{
    [Serializable]
    public class NtfsUsnInfo
    {
        public string DriveName;
        public UInt64 UsnJournalId;
        public Int64 NextUsn;
    }

    [Serializable]
    public class VirtualMachineInfo
    {
        public long Id { get; set; }

        public string Name { get; set; }
    }

    /// <summary>
    /// Unlike the other holders here, this class and VMwareDiskInfo have no [Serializable]
    /// attribute.
    /// </summary>
    public class VMwareCbtMachineInfo
    {
        public string MachineMoRef { get; set; }
        public string CustomAppId { get; set; }
        public List<VMwareDiskInfo> VMwareDiskInfos { get; set; }

        /// <summary>
        /// The list starts empty rather than null, so callers can add disks right away.
        /// </summary>
        public VMwareCbtMachineInfo()
        {
            VMwareDiskInfos = new List<VMwareDiskInfo>();
        }
    }

    public class VMwareDiskInfo
    {
        public byte[] HashSequence { get; set; }
        public string DiskId { get; set; }
        public string ChangeId { get; set; }
    }

    [Serializable]
    public class VolumeInformations
    {
        public Guid Guid { get; set; }

        public string Name { get; set; }

        public string Label { get; set; }

        public string DriveLetter { get; set; }

        public UInt64 Size { get; set; }

        public UInt64 UsedSpace { get; set; }

        public bool IsUnselectable { get; set; }
    }
}
