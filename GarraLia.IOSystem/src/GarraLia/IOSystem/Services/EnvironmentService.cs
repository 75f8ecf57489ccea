using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net.NetworkInformation;
using System.Security.Principal;
using System.Text;
using Microsoft.Win32;
using NLog;
using GarraLia.IOSystem.VirtualMachine;
using GarraLia.ServiceCommon.DTO;
using GarraLia.ServiceCommon.Environment;

namespace GarraLia.IOSystem.Services
{
    /// <summary>
    /// Facts about the machine the service runs on: network adapters, power supply, firmware and
    /// accounts. Windows answers come from the Win32 and registry APIs, other systems answer from
    /// /sys and the standard tools (ip).
    /// </summary>
    public class EnvironmentService : IEnvironment
    {
        private static readonly Logger _logger = LogManager.GetCurrentClassLogger();

        private static bool IsWindows => System.Environment.OSVersion.Platform == PlatformID.Win32NT;

        public NetworkAdapterInfo[] GetAdapters()
        {
            return NetworkInterface.GetAllNetworkInterfaces()
                .Select(n => new NetworkAdapterInfo(n.Description, n.Name, n.OperationalStatus == OperationalStatus.Up))
                .ToArray();
        }

        /// <summary>
        /// The first mobile broadband adapter, or null when the computer has none.
        /// </summary>
        public NetworkAdapterInfo Get3GPAdapter()
        {
            return NetworkInterface.GetAllNetworkInterfaces()
                .Where(n => n.NetworkInterfaceType == NetworkInterfaceType.Wwanpp || n.NetworkInterfaceType == NetworkInterfaceType.Wwanpp2)
                .Select(n => new NetworkAdapterInfo(n.Description, n.Name, n.OperationalStatus == OperationalStatus.Up))
                .FirstOrDefault();
        }

        /// <summary>
        /// True when an adapter other than loopback or a tunnel is up; no outside host is contacted.
        /// </summary>
        public bool IsConnectedToInternet()
        {
            return NetworkInterface.GetIsNetworkAvailable();
        }

        public bool InteractiveUserLogged()
        {
            return Process.GetProcessesByName("explorer").Any();
        }

        public bool ComputerOnBattery()
        {
            if (IsWindows)
                return PowerManager.GetPowerStatus.ACLineStatus == PowerManager.ACLineStatus.Offline;

            // A machine with a mains supply that is not online runs on its battery.
            const string supplies = "/sys/class/power_supply";
            if (!Directory.Exists(supplies))
                return false;
            var mains = Directory.GetDirectories(supplies)
                .Where(d => File.Exists(Path.Combine(d, "type")) && File.ReadAllText(Path.Combine(d, "type")).Trim() == "Mains")
                .ToList();
            return mains.Any() && mains.All(d => File.Exists(Path.Combine(d, "online")) && File.ReadAllText(Path.Combine(d, "online")).Trim() == "0");
        }

        public Firmware GetFirmware()
        {
            if (!IsWindows)
                return Directory.Exists("/sys/firmware/efi") ? Firmware.UEFI : Firmware.BIOS;

            // PEFirmwareType: 1 for BIOS, 2 for UEFI.
            using (var key = Registry.LocalMachine.OpenSubKey(@"SYSTEM\CurrentControlSet\Control"))
                return (key?.GetValue("PEFirmwareType") as int?) == 2 ? Firmware.UEFI : Firmware.BIOS;
        }

        public void SetConnectedAdapterMtu(int mtu)
        {
            var adapter = GetConnectedAdapter();
            if (adapter == null)
                throw new InvalidOperationException("No connected network adapter");
            if (IsWindows)
                ExecCommand("netsh", $"interface ipv4 set subinterface \"{adapter.Name}\" mtu={mtu} store=persistent");
            else
                ExecCommand("ip", $"link set dev {adapter.Name} mtu {mtu}");
        }

        public int GetConnectedAdapterMtu()
        {
            return GetConnectedAdapter()?.GetIPProperties().GetIPv4Properties()?.Mtu ?? 0;
        }

        /// <summary>
        /// The largest packet that reaches the host of the url without fragmentation: the biggest
        /// unfragmented ping payload plus the 28 bytes of IP and ICMP headers. 0 when the host
        /// does not answer.
        /// </summary>
        public int GetPreferredMtu(string url)
        {
            var host = new Uri(url).Host;
            int low = 0, high = 1500 - 28, best = -1;
            using (var ping = new Ping())
            {
                while (low <= high)
                {
                    var size = (low + high) / 2;
                    var reply = ping.Send(host, 1000, new byte[size], new PingOptions(64, true));
                    if (reply != null && reply.Status == IPStatus.Success)
                    {
                        best = size;
                        low = size + 1;
                    }
                    else
                    {
                        high = size - 1;
                    }
                }
            }
            return best < 0 ? 0 : best + 28;
        }

        /// <summary>
        /// The account name of a Windows SID, or an empty string when it cannot be resolved.
        /// </summary>
        public string GetUserNameFromSID(string sid)
        {
            if (string.IsNullOrEmpty(sid))
                return string.Empty;
            try
            {
                return new SecurityIdentifier(sid).Translate(typeof(NTAccount)).Value;
            }
            catch (Exception ex)
            {
                _logger.Warn("Cannot resolve user of SID {0}: {1}", sid, ex.Message);
                return string.Empty;
            }
        }

        public void ExecCommand(string command, string arguments = "")
        {
            var startInfo = new ProcessStartInfo(command, arguments)
            {
                UseShellExecute = false,
                CreateNoWindow = true,
                RedirectStandardOutput = true,
                RedirectStandardError = true
            };
            using (var process = Process.Start(startInfo))
            {
                var output = new StringBuilder();
                process.OutputDataReceived += (s, e) => { if (e.Data != null) output.AppendLine(e.Data); };
                process.ErrorDataReceived += (s, e) => { if (e.Data != null) output.AppendLine(e.Data); };
                process.BeginOutputReadLine();
                process.BeginErrorReadLine();
                process.WaitForExit();
                _logger.Info("Command '{0} {1}' ended with code {2}: {3}", command, arguments, process.ExitCode, output);
            }
        }

        public HyperVStatus GetHyperVStatus(string machineName)
        {
            return new HyperV().GetVssStatus(machineName);
        }

        private static NetworkInterface GetConnectedAdapter()
        {
            return NetworkInterface.GetAllNetworkInterfaces()
                .FirstOrDefault(n => n.OperationalStatus == OperationalStatus.Up &&
                                     n.NetworkInterfaceType != NetworkInterfaceType.Loopback &&
                                     n.GetIPProperties().GatewayAddresses.Any());
        }
    }
}
