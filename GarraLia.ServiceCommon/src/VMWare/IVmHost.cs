/*
 * Declares the virtual-machine host client. It connects with a host, credentials and two ports,
 * lists machines and hosts, snapshots and powers machines, and reads changed disk areas. It also
 * moves VM files as streams, registers machines and rebuilds disks from a
 * VirtualMachineConfiguration, and resolves disks and file information inside a machine.
 */
namespace GarraLia.ServiceCommon.VMWare
{
    using System.Collections.Specialized;
	using System.IO;
	using SystemIO;

	public interface IVmHost
    {
        void Connect(string host, string userName, string password, int port, int nfcHostPort);
        IVmMachine GetVmMachine(string Uuid);
        IVmMachine[] GetVmMachines();
        IVmObject[] GetVmHosts();
        /// <summary>
        /// Outputs the snapshot object and a dictionary of change ids; these feed
        /// QueryChangedDiskAreas, and RemoveSnapshot takes the same snapshot.
        /// </summary>
        void CreateSnapshot(IVmMachine machine, out IVmObject snapshot, out ListDictionary changeIds);
        void RemoveSnapshot(IVmObject snapshot);
        /// <summary>
        /// Returns byte ranges, each an Offset and Length, for the disk named by its key and
        /// capacity, relative to szChangeId.
        /// </summary>
        DiskChangeInfo[] QueryChangedDiskAreas(IVmMachine machine, IVmObject snapshot, int nDiskDeviceKey, long nDiskCapacityInBytes, string szChangeId);
        void UseChangeBlockTracking(IVmMachine machine, bool bEnable);
        void PowerOff(IVmMachine machine);
        void PowerOn(IVmMachine machine);
        string GetVirtualMachineConfigAsJsonFormat(IVmMachine machine);
        Stream ReadVMFile(string fullname);
        void WriteVMFile(Stream inputStream, string fullname);
        void RegisterMachineFromVmx(VirtualMachineConfiguration config);
        void RebuildDisks(VirtualMachineConfiguration config);
        IVmWareDisk GetVmDiskFromFile(IVmMachine machine, string vmdkFlatVirtualFilePath);
		IFileInfo GetFileInfoFromMachine(IVmMachine vm, string virtualPath);
		long GetFileSize(IVmMachine vm, string virtualFilePath);
		void PrepareForAccess(IVmMachine machine);
		void EndAccess(IVmMachine machine);
	}
}
