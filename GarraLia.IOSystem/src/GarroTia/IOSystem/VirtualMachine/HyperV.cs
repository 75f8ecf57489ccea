/*
 * Reads the Hyper-V VSS component status of a virtual machine through WMI in the
 * root\virtualization\v2 namespace. GetVssStatus finds the machine by its display name in
 * Msvm_ComputerSystem, then GetStatus uses that machine's Name to find the matching
 * Msvm_VssComponent and maps it to a HyperVStatus. Only the first match of each query is used, and
 * null is returned when either query finds nothing.
 */
using System.Management;
using GarraLia.ServiceCommon.DTO;

namespace GarroTia.IOSystem.VirtualMachine
{
    public class HyperV
    {
        private const string VirtualisationScope = "\\\\.\\ROOT\\virtualization\\v2";

        public HyperVStatus GetVssStatus(string machineName)
        {
            var scope = new ManagementScope(VirtualisationScope);
            var query = new ObjectQuery(string.Format("SELECT * FROM Msvm_ComputerSystem WHERE ElementName='{0}'", EscapeWqlString(machineName)));
            using (var searcher = new ManagementObjectSearcher(scope, query))
            {
                using (var collection = searcher.Get())
                {
                    foreach (ManagementObject result in collection)
                    {
                        return GetStatus((string) result["ElementName"], (string) result["Name"]);
                    }
                }
            }

            return null;
        }

        private HyperVStatus GetStatus(string vmName, string systemName)
        {
            var scope = new ManagementScope(VirtualisationScope);
            var query = new ObjectQuery(string.Format("SELECT * FROM Msvm_VssComponent WHERE SystemName='{0}'", systemName));
            using (var searcher = new ManagementObjectSearcher(scope, query))
            {
                using (var collection = searcher.Get())
                {
                    foreach (ManagementObject result in collection)
                    {
                        // EnabledState 2 counts as enabled; only the first operational status and
                        // the first status description are taken, and the status number is cast
                        // straight to VssStatus.
                        return new HyperVStatus
                        {
                            MachineName = vmName,
                            SystemName = systemName,
                            VssEnabled = (ushort)result["EnabledState"] == 2,
                            VssStatus = (VssStatus)((ushort[])result["OperationalStatus"])[0],
                            VssStatusDescription = ((string[])result["StatusDescriptions"])[0]
                        };
                    }
                }
            }

            return null;
        }

        private static string EscapeWqlString(string value)
        {
            if (value == null)
                return null;
            // Backslashes are doubled first and quotes escaped after, so a name like Dev's VM
            // becomes Dev\'s VM inside the quoted WQL literal.
            return value.Replace("\\", "\\\\").Replace("'", "\\'");
        }
    }
}
