namespace GarraLia.ServiceCommon.VDS
{
    using System.Collections.Generic;
    using Information;

    /// <summary>
    /// Driver lookups follow a try pattern. SearchInDriverStore searches the store and
    /// SearchMissingDriver searches a folder given by path; both return false when nothing matches,
    /// and then infFile and driver hold no usable result. IsDriverMissing works per hardware
    /// identifier, so it can be run over GetDiskControllers and GetNetworkAdapters before deciding
    /// on RepairDriver. SystemPath and OperatingSystem describe the installation the manager works
    /// on.
    /// </summary>
    public interface IPhysicalDeviceManager
    {
        /// <summary>
		/// Gets system root path
		/// </summary>
        string SystemPath { get; }

        /// <summary>
        /// Gets client operating system
        /// </summary>
        OperatingSystem OperatingSystem { get; }

        /// <summary>
        /// Open offline windows installation
        /// </summary>
        void OpenOfflineWindows(string systemPath);

        /// <summary>
        /// Gets device services
        /// </summary>
        IEnumerable<PnpDevice> GetNetworkAdapters();

        /// <summary>
        /// Gets disk drivers
        /// </summary>
        IEnumerable<PnpDevice> GetDiskControllers();

        /// <summary>
        /// Check if a device driver is missing
        /// </summary>
        /// <param name="deviceId">Device hardware identifier</param>
        /// <returns>True if driver is missing, false otherwise</returns>
        bool IsDriverMissing(string deviceId);

        /// <summary>
        /// Is repair needed
        /// </summary>
        /// <returns>True if repair is needed, false otherwise</returns>
        bool IsRepairNeeded();

        /// <summary>
        /// Gets a device info in the driver store
        /// </summary>
        /// <param name="device">Device to search a driver for.</param>
        /// <param name="infFile">Found inf file</param>
        /// <param name="driver">Found driver in inf file</param>
        /// <returns>False if driver were not found, true otherwise</returns>
        bool SearchInDriverStore(PnpDevice device, out InfFileInfo infFile, out DriverInfo driver);

        /// <summary>
        /// Gets a device info in a driver store
        /// </summary>
        /// <param name="path">Path where drivers folder is located</param>
		/// <param name="device">Device to search a driver for.</param>
		/// <param name="infFile">Found inf file</param>
        /// <param name="driver">Found driver in inf file</param>
        /// <returns>False if driver were not found, true otherwise</returns>
        bool SearchMissingDriver(string path, PnpDevice device, out InfFileInfo infFile, out DriverInfo driver);

        /// <summary>
        /// Repair driver
        /// </summary>
        /// <param name="deviceId"></param>
        /// <param name="serviceName"></param>
        /// <param name="classGuid"></param>
        void RepairDriver(string deviceId, string serviceName, System.Guid classGuid);
		
        /// <summary>
        /// Set BMR restore flag
        /// </summary>
        void SetBMRRestoreFlag();

        /// <summary>
        /// Gets x64 client
        /// </summary>
        bool Is64Bits { get; }
    }
}
