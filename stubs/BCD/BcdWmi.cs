// Stand-in for the WMI classes of the Windows Boot Configuration Data store (root\WMI BcdStore and
// BcdObject, usually generated wrappers) and the well-known BCD object GUIDs. BCD exists on Windows
// only: opening a store or an object throws PlatformNotSupportedException, so BcdStoreManager
// reports the error to its caller (bare-metal restore only).
using System;
using System.Management;

namespace GarraLia.IOSystem.BCD
{
    public static class StoreObjectGuid
    {
        public const string WindowsBootManager = "{9dea862c-5cdd-4e70-acc1-f32b344d4795}";
    }

    public sealed class BcdStore : IDisposable
    {
        public BcdStore(string filePath)
        {
            throw new PlatformNotSupportedException("The Boot Configuration Data store is not available on this system");
        }

        public bool EnumerateObjects(uint type, out ManagementBaseObject[] objects)
        {
            objects = new ManagementBaseObject[0];
            return false;
        }

        public void Dispose()
        {
        }
    }

    public sealed class BcdObject : IDisposable
    {
        public BcdObject(ManagementScope scope, string id, string storePath)
        {
            throw new PlatformNotSupportedException("The Boot Configuration Data store is not available on this system");
        }

        public bool GetElement(uint type, out ManagementBaseObject element)
        {
            element = null;
            return false;
        }

        public bool SetPartitionDeviceElement(string additionalOptions, uint type, string path, uint deviceType)
        {
            return false;
        }

        public void Dispose()
        {
        }
    }
}
