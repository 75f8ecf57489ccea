/*
 * Plain data types for a boot configuration device: a raw numeric type, an enum kind and a path.
 */
using System;

namespace GarraLia.ServiceCommon.BCD
{
    public class BcdDevice
    {
        public uint DeviceType { get; set; }
        public BcdDeviceType Type { get; set; }
        public string Path { get; set; }
    }

    public enum BcdDeviceType : int
    {
        Boot = 1,
        Partition,
        File,
        Ramdisk,
        Unknown,
        /// <summary>
        /// Implicit numbering makes Unknown 5 and QualifiedPartition 6.
        /// </summary>
        QualifiedPartition,
        Locate = 7,
        Integer = 8,
    }
}
