/*
 * Reads the Hyper-V VSS integration status of a virtual machine through WMI. GetVssStatus finds
 * the machine by display name in Msvm_ComputerSystem. GetStatus then looks up the
 * Msvm_VssComponent whose SystemName equals that machine's Name and maps its first reported state.
 * Both steps open a fresh scope through GetManagementScope, which prefers the v2 virtualization
 * namespace over v1. Each step returns null when its query matches nothing.
 */
using System;
using System.Management;
using GarraLia.ServiceCommon.DTO;

namespace GarraLia.IOSystem.VirtualMachine
{
    public class HyperV
    {
        private const string VirtualisationScope = @"\\.\ROOT\virtualization\{0}";

        /// <summary>
        /// If several machines share the display name, only the first one the query returns is
        /// examined.
        /// </summary>
        public HyperVStatus GetVssStatus(string machineName)
        {
            ManagementScope scope = GetManagementScope();
            var queryVm = new ObjectQuery("SELECT * FROM Msvm_ComputerSystem WHERE ElementName='" + EscapeWqlString(machineName) + "'");
            
            using (var vmQuery = new ManagementObjectSearcher(scope, queryVm))
            {
                using (var vmResult = vmQuery.Get())
                {
                    foreach (var vmMgmtObj in vmResult)
                    {
                        return GetStatus((string)vmMgmtObj["ElementName"], (string)vmMgmtObj["Name"]);
                    }
                }
            }

            return null;
        }

        /// <summary>
        /// Backslashes are doubled before quotes are escaped, so the backslash added for a quote is
        /// not doubled again: it's\x becomes it\'s\\x. Null passes through as null.
        /// </summary>
        private static string EscapeWqlString(string value)
        {
            return value?.Replace(@"\", @"\\").Replace("'", @"\'");
        }

        private static ManagementScope GetManagementScope()
        {
            var scope = new ManagementScope(String.Format(VirtualisationScope, "v2"));
            try
            {
                scope.Connect();
            }
            catch (Exception)
            {
                // The v1 scope is returned without a Connect call, so a failure there shows up
                // later, when the query runs.
                scope = new ManagementScope(String.Format(VirtualisationScope, "v1"));
            }

            return scope;
        }

        // MSDN http://msdn.microsoft.com/en-us/library/dd941681(v=vs.85).aspx
        // Chapter 10, http://msdn.microsoft.com/en-us/library/dd941237(v=vs.85).aspx
        // Source code http://gallery.technet.microsoft.com/CSBackuponaHyper-V-af6c0c7a
        private HyperVStatus GetStatus(string vmName, string systemName)
        {
            ManagementScope scope = GetManagementScope();
            var queryVss = new ObjectQuery("SELECT * FROM Msvm_VssComponent WHERE SystemName='" + systemName + "'");

            using (var qVss = new ManagementObjectSearcher(scope, queryVss))
            {
                using (var vssResult = qVss.Get())
                {
                    foreach (var curvssMgmtobj in vssResult)
                    {
                        return new HyperVStatus
                        {
                            MachineName = vmName,
                            SystemName = systemName,
                            VssEnabled = (ushort)curvssMgmtobj["EnabledState"] == 2,
                            VssStatus = (VssStatus) ((ushort[]) curvssMgmtobj["OperationalStatus"])[0],
                            VssStatusDescription = ((string[]) curvssMgmtobj["StatusDescriptions"])[0]
                        };
                    }
                }
            }
            return null;
        }
    }
}
