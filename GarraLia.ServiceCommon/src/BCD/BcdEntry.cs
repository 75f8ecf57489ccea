/*
 * Holds one boot configuration entry with up to three devices and exposes the ones that are set as
 * a single sequence.
 */
using System;
using System.Collections.Generic;

namespace GarraLia.ServiceCommon.BCD
{
    public class BcdEntry
    {
        public string Id { get; set; }
        public uint Type { get; set; }
        public string Description { get; set; }

        public BcdDevice Device { get; set; }
        public BcdDevice OSDevice { get; set; }
        public BcdDevice RamDiskDevice { get; set; }
        
        public bool IsBootManager { get; set; }

        /// <summary>
        /// Yields lazily in the fixed order Device, OSDevice, RamDiskDevice and skips nulls. An
        /// entry with none set yields an empty sequence, and each enumeration reads the properties'
        /// current values.
        /// </summary>
        public IEnumerable<BcdDevice> DeviceList { 
            get 
            {
                if (Device != null) yield return Device;
                if (OSDevice != null) yield return OSDevice;
                if (RamDiskDevice != null) yield return RamDiskDevice;
            }
        }
    }
}
