/*
 * Contract for opening a boot configuration store, reading its entries and changing the device of
 * one entry.
 */
namespace GarraLia.ServiceCommon.BCD
{
    public interface IBcdStoreManager
    {
        void Open(string storeFilePath = "");
        BcdEntry[] GetEntries();
        bool UpdateDevice(BcdEntry entry, BcdDeviceType type, string volumeName);
        string GetBcdVolumeName(string volumeName);
    }
}
