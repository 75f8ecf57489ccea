// Stand-in for GarraLia.VMwareLib, the client of the VMware vSphere API (and its VDDK/NFC disk
// access) that backs up virtual machines of a VMware hypervisor. The library is not in the
// repository and the vSphere SDK is not available here: connecting throws NotSupportedException,
// so the custom application "VMware hypervisor" reports a connection error. VmMachine is the plain
// data object the service registers for IVmMachine.
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.IO;
using GarraLia.ServiceCommon.SystemIO;
using GarraLia.ServiceCommon.VMWare;

namespace GarraLia.VMwareLib
{
    public class VmWareHost : IVmHost
    {
        private static Exception NotAvailable() => new NotSupportedException("The VMware vSphere API is not available on this system");

        public void Connect(string host, string userName, string password, int port, int nfcHostPort) => throw NotAvailable();
        public IVmMachine GetVmMachine(string Uuid) => throw NotAvailable();
        public IVmMachine[] GetVmMachines() => throw NotAvailable();
        public IVmObject[] GetVmHosts() => throw NotAvailable();
        public void CreateSnapshot(IVmMachine machine, out IVmObject snapshot, out ListDictionary changeIds) => throw NotAvailable();
        public void RemoveSnapshot(IVmObject snapshot) => throw NotAvailable();
        public DiskChangeInfo[] QueryChangedDiskAreas(IVmMachine machine, IVmObject snapshot, int nDiskDeviceKey, long nDiskCapacityInBytes, string szChangeId) => throw NotAvailable();
        public void UseChangeBlockTracking(IVmMachine machine, bool bEnable) => throw NotAvailable();
        public void PowerOff(IVmMachine machine) => throw NotAvailable();
        public void PowerOn(IVmMachine machine) => throw NotAvailable();
        public string GetVirtualMachineConfigAsJsonFormat(IVmMachine machine) => throw NotAvailable();
        public Stream ReadVMFile(string fullname) => throw NotAvailable();
        public void WriteVMFile(Stream inputStream, string fullname) => throw NotAvailable();
        public void RegisterMachineFromVmx(VirtualMachineConfiguration config) => throw NotAvailable();
        public void RebuildDisks(VirtualMachineConfiguration config) => throw NotAvailable();
        public IVmWareDisk GetVmDiskFromFile(IVmMachine machine, string vmdkFlatVirtualFilePath) => throw NotAvailable();
        public IFileInfo GetFileInfoFromMachine(IVmMachine vm, string virtualPath) => throw NotAvailable();
        public long GetFileSize(IVmMachine vm, string virtualFilePath) => throw NotAvailable();
        public void PrepareForAccess(IVmMachine machine) => throw NotAvailable();
        public void EndAccess(IVmMachine machine) => throw NotAvailable();
    }

    public class VmMachine : IVmMachine
    {
        public string Name { get; set; }
        public string MoRefValue { get; set; }
        public string MoRefTyp { get; set; }
        public VmToolsStatus ToolsStatus { get; set; }
        public bool IsChangeBlockTrackingEnabled { get; set; }
        public string Uuid { get; set; }
        public IVmWareDisk[] Disks { get; set; }
        public PowerState PowerState { get; set; }
        public IList<string> Files { get; set; } = new List<string>();
    }
}
