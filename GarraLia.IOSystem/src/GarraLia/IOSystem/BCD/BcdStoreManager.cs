/*
 * Reads and updates the boot configuration store through WMI. Open records a store path with its
 * separators swapped; GetEntries and UpdateDevice pass that path to every BcdStore and BcdObject
 * they create, and otherwise use the path the constructor sets. GetEntries walks each object in
 * the store and keeps those whose description element can be read. For each kept object it fills
 * three device fields through ParseDevice. GetElement turns a COMException into a false result, so
 * an absent element leaves a null device rather than failing the listing.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Management;
using System.Runtime.InteropServices;
using System.Text;
using GarraLia.ServiceCommon.BCD;

namespace GarraLia.IOSystem.BCD
{
    public class BcdStoreManager : IBcdStoreManager
    {
        /// <summary>
        /// Store path handed to each BcdStore and BcdObject built here. Only Open changes it.
        /// </summary>
        private string _bcdNormalizePath;
        /// <summary>
        /// A WMI scope on root\WMI, shared by each BcdObject this class creates.
        /// </summary>
        private readonly ManagementScope _managementScope;

        public BcdStoreManager()
        {
            _bcdNormalizePath = "";
            // Impersonate plus EnablePrivileges makes WMI calls through this scope run with the
            // caller's identity and enabled token privileges.
            _managementScope = new ManagementScope(@"root\WMI", new ConnectionOptions
            {
                Impersonation = ImpersonationLevel.Impersonate,
                EnablePrivileges = true
            });
        }

        /// <summary>
        /// The default argument is an empty string, which stays unchanged after the replace. A null
        /// argument throws on the Replace call.
        /// </summary>
        public void Open(string bcdPath = "")
        {
            // On Windows this turns backslashes into forward slashes, so C:\Boot\BCD becomes
            // C:/Boot/BCD.
            _bcdNormalizePath = bcdPath.Replace(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar);
        }

        /// <summary>
        /// Returns one BcdEntry per object that has a description element. The result is an empty
        /// array when enumeration fails or finds nothing.
        /// </summary>
        public BcdEntry[] GetEntries()
        {
            var bcdEntryList = new List<BcdEntry>();
            using (var store = new BcdStore(_bcdNormalizePath))
            {
                ManagementBaseObject[] objects;
                if (store.EnumerateObjects(0, out objects))
                {
                    foreach (var managementBaseObject in objects)
                    {
                        // Id holds the object's GUID string. It is compared case-insensitively
                        // against the boot manager GUID to set IsBootManager.
                        var guid = managementBaseObject["Id"].ToString();
                        using (var bcdObject = new BcdObject(_managementScope, guid, _bcdNormalizePath))
                        {
                            ManagementBaseObject description = null;
                            try
                            {
                                // 0x12000004 is BcdLibraryElementTypes.Description. Objects
                                // lacking it, or whose lookup raises a COMException, are left out
                                // of the result.
                                if (GetElement(bcdObject, 0x12000004, out description))
                                {
                                    bcdEntryList.Add(new BcdEntry
                                    {
                                        Description = description.GetPropertyValue("String").ToString(),
                                        IsBootManager =
                                            String.Compare(guid, StoreObjectGuid.WindowsBootManager,
                                                StringComparison.OrdinalIgnoreCase) == 0,
                                        Id = guid,
                                        Type = (uint)description.GetPropertyValue("Type"),
                                        Device = ParseDevice(bcdObject, (uint)BcdLibraryElementTypes.ApplicationDevice),
                                        OSDevice = ParseDevice(bcdObject, (uint)BcdOSLoaderElementTypes.OSDevice),
                                        RamDiskDevice = ParseDevice(bcdObject, (uint)BcdDeviceObjectElementTypes.SdiDevice)
                                    });
                                }
                            }
                            finally
                            {
                                // Runs even if building the entry throws. The null check covers
                                // the catch path in GetElement, which sets the element to null.
                                description?.Dispose();
                            }
                        }
                    }
                }
            }
            return bcdEntryList.ToArray();
        }

        /// <summary>
        /// Calls SetPartitionDeviceElement once per DeviceList item and ANDs the results, so one
        /// failure makes it return false while later items are still written. An empty list returns
        /// true with no call. Any type other than Boot, Partition or Ramdisk throws, but only when
        /// the list has at least one item.
        /// </summary>
        public bool UpdateDevice(BcdEntry entry, BcdDeviceType type, string volumeName)
        {
            var result = true;
            var bcdObject = new BcdObject(_managementScope, entry.Id, _bcdNormalizePath);

            foreach (var action in entry.DeviceList)
            {
                if (type == BcdDeviceType.Boot || type == BcdDeviceType.Partition ||
                    type == BcdDeviceType.Ramdisk)
                {
                    // The volume name is resolved again on every pass. Each item's own DeviceType
                    // goes in as the last argument.
                    result &= bcdObject.SetPartitionDeviceElement("", (uint)type, GetBcdVolumeName(volumeName), action.DeviceType);
                }
                else
                {
                    throw new ArgumentOutOfRangeException(nameof(type));
                }
            }
            return result;
        }

        /// <summary>
        /// Strips a leading \\?\ and a trailing backslash, so \\?\Volume{&lt;guid&gt;}\ becomes
        /// Volume{&lt;guid&gt;}, then returns the device path QueryDosDevice reports for it. A null
        /// or empty name, or a lookup that returns 0, gives back the input unchanged.
        /// </summary>
        public string GetBcdVolumeName(string volumeName)
        {
            if (!String.IsNullOrEmpty(volumeName))
            {
                // Must look like "Volume{<guid>}"
                var formatted = volumeName
                    .Replace(@"\\?\", "")
                    .TrimEnd(Path.DirectorySeparatorChar);

                // A target longer than this 250-character buffer makes QueryDosDevice return 0,
                // and the original name is returned.
                var targetPath = new StringBuilder(250);
                if (QueryDosDevice(formatted, targetPath, targetPath.Capacity) > 0)
                    return targetPath.ToString();
            }

            return volumeName;
        }

        /// <summary>
        /// With SetLastError false, no error code is kept for Marshal.GetLastWin32Error; only the
        /// zero return signals failure.
        /// </summary>
        [DllImport("kernel32.dll", SetLastError = false)]
        private static extern uint QueryDosDevice(	string lpDeviceName, StringBuilder lpTargetPath, int ucchMax);

        /// <summary>
        /// Returns null when the element is absent or its read raises a COMException. In the
        /// result, DeviceType holds the element id that was asked for, while the device's own kind
        /// goes into Type.
        /// </summary>
        private BcdDevice ParseDevice(BcdObject osObj, uint deviceType)
        {
            ManagementBaseObject osDeviceElem;
            if (!GetElement(osObj, deviceType, out osDeviceElem))
                return null;

            // The Device property is itself a WMI object. It is disposed once its Path and
            // DeviceType have been copied.
            using (var device = (ManagementBaseObject)osDeviceElem.GetPropertyValue("Device"))
            {
                var path = String.Empty;
                var volumn = BcdDeviceType.Unknown;

                foreach (var prop in device.Properties)
                {
                    // Property names are matched exactly, case included.
                    if (prop.Name == "Path")
                        path = prop.Value.ToString();

                    // TryParse accepts either an enum member name or its number as text.
                    if (prop.Name == "DeviceType")
                        Enum.TryParse(prop.Value.ToString(), out volumn);
                }

                return new BcdDevice
                {
                    DeviceType = deviceType,
                    Type = volumn,
                    Path = path
                };
            }
        }

        /// <summary>
        /// Only COMException is caught here. Other exceptions from BcdObject.GetElement still
        /// propagate to the caller.
        /// </summary>
        private bool GetElement(BcdObject bcdObject, uint type, out ManagementBaseObject mbox)
        {
            try
            {
                return bcdObject.GetElement(type, out mbox);
            }
            catch (COMException)
            {
                mbox = null;
                return false;
            }
        }
    }
}
