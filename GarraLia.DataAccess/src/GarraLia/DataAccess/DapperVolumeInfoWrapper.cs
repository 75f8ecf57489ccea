/*
 * Converts a flat volume row into a VolumeInfo by copying its fields one to one. The nullable
 * columns are turned into plain values during the conversion.
 */
using System;
using GarraLia.RemotingSharedLib.Business.SaveSetContent;
using GarraLia.ServiceCommon.VDS;

namespace GarraLia.DataAccess {
    public class DapperVolumeInfoWrapper {
        public Guid Guid { get; set; }
        public string VolumeName{ get; set; }
        public ulong DiskPackId { get; set; }
        public string FriendlyName { get; set; }
        public Health Health { get; set; }
        public VolumeType Type { get; set; }
        public ulong? Offset { get; set; }
        public ulong Size { get; set; }
        public ulong UsedSpace { get; set; }
        public VolumeFlag Flags { get; set; }
        public FileSystemType FileSystemType { get; set; }
        public uint AllocationUnit { get; set; }
        public bool CompressionSupported { get; set; }
        public string DriveLetter { get; set; }
        /// <summary>
        /// Nullable here but not in VolumeInfo: GetItem stores Guid.Empty when this is null.
        /// </summary>
        public Guid? GptType { get; set; }

        /// <summary>
        /// Id and State are nullable so a row can have no file data joined to it. GetItem then uses
        /// 0 for Id and the enum's default value for State.
        /// </summary>
        public long? Id { get; set; }
        public long? FileId { get; set; }
        public FileState? State { get; set; }
        public bool? Processed { get; set; }

        /// <summary>
        /// Offset is copied still nullable. GptType, State and Id are the only fields given
        /// fallback values, so a null in any of those three never reaches VolumeInfo as null.
        /// </summary>
        public VolumeInfo GetItem()
        {
            return new VolumeInfo
            {
                Guid = Guid,
                VolumeName = VolumeName,
                FriendlyName = FriendlyName,
                Health = Health,
                Type = Type,
                Offset = Offset,
                Size = Size,
                UsedSpace = UsedSpace,
                Flags = Flags,
                FileSystemType = FileSystemType,
                AllocationUnit = AllocationUnit,
                CompressionSupported = CompressionSupported,
                DriveLetter = DriveLetter,
                GptType = GptType ?? Guid.Empty,
                State = State.GetValueOrDefault(),
                Id = Id.GetValueOrDefault()
            };
        }
    }
}
