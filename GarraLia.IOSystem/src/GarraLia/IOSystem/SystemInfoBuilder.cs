/*
 * Gathers a snapshot of the machine into a SystemInfo: OS data from the injected platform factory,
 * user and proxy settings from its configuration, antivirus products, ready non-optical drives,
 * network data and registered browsers. CreateSystemInfo calls one collector per section, and each
 * collector builds its own list or object. Most collectors catch exceptions themselves, so a
 * failing probe gives empty or partial data instead of aborting the whole snapshot. Antivirus
 * detection first asks the Windows security center through WMI. It matches running process names
 * against a fixed list only when WMI returns nothing. The only shared state is PlatformFactory,
 * which must be set before CreateSystemInfo runs.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Management;
using System.Diagnostics;
using System.Runtime.InteropServices;
using GarraLia.ServiceCommon.Information;
using GarraLia.ServiceCommon.SystemIO;
using GarraLia.ServiceCommon;
using Unity;
using Win32DriveInfo = System.IO.DriveInfo;
using OperatingSystem = GarraLia.ServiceCommon.Information.OperatingSystem;
using Microsoft.Win32;

namespace GarraLia.IOSystem
{
    public class SystemInfoBuilder : ISystemInfoBuilder
    {
        #region ISystemInfoBuilder Members

        /// <summary>
        /// Read by CreateSystemInfo for OS data and by GetGarroTiaInfos for configuration. Unity
        /// fills it through property injection, so a builder created with plain new needs it
        /// assigned by hand; otherwise the first access in CreateSystemInfo throws
        /// NullReferenceException.
        /// </summary>
        [Dependency]
        /// <summary>
        /// Factory to create platform-dependant interop classes
        /// </summary>
        public IServicePlatformFactory PlatformFactory { get; set; }

        /// <summary>
        /// tempFolder is only copied into the GarroTiaInfo section and is neither checked nor
        /// created. The OperatingSystem and ServicePack values from OsInfo are passed on because
        /// they choose the WMI namespace in GetAntivirusInfos.
        /// </summary>
        public SystemInfo CreateSystemInfo(string tempFolder)
        { 
            return new SystemInfo
            {
                OsInfo = PlatformFactory.OsInfo,
                GarroTiaInfo = GetGarroTiaInfos(tempFolder),
                Antivirus = GetAntivirusInfos(PlatformFactory.OsInfo.OperatingSystem, PlatformFactory.OsInfo.ServicePack),
                LocalDisks = GetLocalDiskInfos(),
                NetworkInfo = NetworkInfo.GetInfos(),
                Browsers = GetBrowserInfos()
            };
        }

        #endregion

        #region Private

        /// <summary>
        /// Names compared with Process.ProcessName case-insensitively and as whole strings, not
        /// substrings, and only when the WMI query finds no product. Each running process with a
        /// listed name adds its own entry, so two matching processes give two AntivirusInfo items.
        /// </summary>
        private static readonly List<string> antiviruses = new List<string>
        {
            "_Avp32.exe",
            "_Avpcc.exe",
            "_Avpm.exe",
            "abmainsv",
            "Ackwin32.exe",
            "Agnitum Outpost Firewall",
            "Anti-Trojan.exe",
            "ANTIVIR",
            "antivirservice",
            "Apvxdwin.exe",
            "ATRACK",
            "Autodown.exe",
            "avast! antivirus",
            "AVCONSOL",
            "Avconsol.exe",
            "Ave32.exe",
            "aveservice",
            "Avgctrl.exe",
            "avguard",
            "avkproxy",
            "Avkserv.exe",
            "Avnt.exe",
            "AVP",
            "Avp.exe",
            "AVP32",
            "Avp32.exe",
            "Avpcc.exe",
            "Avpdos32.exe",
            "Avpm.exe",
            "Avptc32.exe",
            "Avpupd.exe",
            "Avsched32.exe",
            "AVSync Manager",
            "AVSYNMGR",
            "Avwin95.exe",
            "Avwupd32.exe",
            "bdss",
            "Blackd.exe",
            "BLACKICE",
            "BlackICE Defender",
            "Blackice.exe",
            "CA Sessionwall-3",
            "Cfiadmin.exe",
            "Cfiaudit.exe",
            "CFINET",
            "Cfinet.exe",
            "CFINET32",
            "Cfinet32.exe",
            "clamav",
            "Claw95.exe",
            "Claw95cf.exe",
            "Cleaner.exe",
            "Cleaner3.exe",
            "Defwatch",
            "Defwatch.exe",
            "Dvp95.exe",
            "Dvp95_0.exe",
            "Ecengine.exe",
            "ekrn",
            "eSafe Protect Desktop",
            "Esafe.exe",
            "Espwatch.exe",
            "eTrust EZ Firewall",
            "F-Agnt95.exe",
            "Findviru.exe",
            "fpavserver",
            "Fprot.exe",
            "F-Prot.exe",
            "F-PROT95",
            "F-Prot95.exe",
            "FP-WIN",
            "Fp-Win.exe",
            "Freedom 2",
            "Frw.exe",
            "fsma",
            "F-STOPW",
            "F-Stopw.exe",
            "GNAT Box Lite",
            "IAMAPP",
            "Iamapp.exe",
            "Iamserv.exe",
            "Ibmasn.exe",
            "Ibmavsp.exe",
            "Icload95.exe",
            "Icloadnt.exe",
            "ICMON",
            "Icmon.exe",
            "Icsupp95.exe",
            "Icsuppnt.exe",
            "Iface.exe",
            "ikarus-guardx",
            "immunetprotect",
            "Internet Alert 99",
            "IOMON98",
            "Iomon98.exe",
            "isafe.exe",
            "Jedi.exe",
            "klblmain",
            "LOCKDOWN2000",
            "Lockdown2000.exe",
            "Look'n'Stop",
            "Look'n'Stop Lite",
            "Lookout.exe",
            "LUALL",
            "Luall.exe",
            "LUCOMSERVER",
            "MCAFEE",
            "McAfee Firewall",
            "McAfee Internet Guard Dog Pro",
            "mcshield",
            "Moolive.exe",
            "Mpftray.exe",
            "msmpeng",
            "msmpsvc",
            "N32scanw.exe",
            "NAVAPSVC",
            "NAVAPW32",
            "Navapw32.exe",
            "NAVLU32",
            "Navlu32.exe",
            "Navnt.exe",
            "NAVRUNR",
            "NAVW32",
            "Navw32.exe",
            "NAVWNT",
            "Navwnt.exe",
            "NeoWatch",
            "NISSERV",
            "NISUM",
            "Nisum.exe",
            "NMAIN",
            "Nmain.exe",
            "Norman Personal Firewall",
            "Normist.exe",
            "NORTON",
            "Norton AntiVirus Server",
            "Norton Internet Security",
            "Norton Personal Firewall 2001",
            "Nupgrade.exe",
            "NVC95",
            "Nvc95.exe",
            "Outpost.exe",
            "Padmin.exe",
            "Pavcl.exe",
            "Pavsched.exe",
            "pavsrv",
            "Pavw.exe",
            "Pc firewall",
            "PC Viper",
            "PCCIOMON",
            "PCCMAIN",
            "PCCWIN98",
            "Pccwin98.exe",
            "Pcfwallicon.exe",
            "Persfw.exe",
            "PGP Gauntlet",
            "POP3TRAP",
            "Proxy +",
            "pshost",
            "PVIEW95",
            "Rav7.exe",
            "Rav7win.exe",
            "Rescue.exe",
            "RESCUE32",
            "SAFEWEB",
            "Safeweb.exe",
            "savservice",
            "SBAMSvc",
            "Scan32.exe",
            "Scan95.exe",
            "Scanpm.exe",
            "Scrscan.exe",
            "Serv95.exe",
            "Smc.exe",
            "SMCSERVICE",
            "Snort - Win32 GUI",
            "Snort (Intrusion Detection System)",
            "Sphinx.exe",
            "Sphinxwall",
            "Sweep95.exe",
            "Sybergen Secure Desktop",
            "Sybergen SyGate",
            "symantec antivirus",
            "SYMPROXYSVC",
            "Tbscan.exe",
            "Tca.exe",
            "Tds2-98.exe",
            "Tds2-Nt.exe",
            "TermiNET",
            "TGB:BOB",
            "Tiny Personal Firewall",
            "vbservprof",
            "Vet95.exe",
            "Vettray.exe",
            "Vscan40.exe",
            "Vsecomr.exe",
            "VSHWIN32",
            "Vshwin32.exe",
            "VSSTAT",
            "Vsstat.exe",
            "WEBSCANX",
            "Webscanx.exe",
            "WEBTRAP",
            "Wfindv32.exe",
            "windefend",
            "Wingate",
            "WinProxy",
            "WinRoute",
            "WRSA",
            "WyvernWorks Firewall",
            "Zonealarm",
            "Zonealarm.exe"
        };

        #endregion

        #region Creation methods

        private GarroTiaInfo GetGarroTiaInfos(string tempFolder)
        {
            var result = new GarroTiaInfo();
            // The reads run in order inside one try, so a failure keeps the fields already set.
            // For example, if reading ProxyDomain throws, Login, Workspace and TempFolder are
            // filled, but ProxyHostname, ProxyTCPPort, UseProxy and InstallDir keep whatever the
            // GarroTiaInfo constructor gave them.
            try
            {
                result.Login = PlatformFactory.Configuration.GetKeyValue<string>("UserName", null);
                result.Workspace = PlatformFactory.Configuration.GetKeyValue<string>("UserWorkspace", null);
                result.TempFolder = tempFolder;
                result.ProxyDomain = PlatformFactory.Configuration.GetKeyValue<string>("ProxyDomain", null);
                result.ProxyHostname = PlatformFactory.Configuration.GetKeyValue<string>("ProxyHostName", null);
                // The port stays a string here and is not parsed or range-checked.
                result.ProxyTCPPort = PlatformFactory.Configuration.GetKeyValue<string>("ProxyTCPPort", null);
                // The flag is stored as an integer, with 0 passed as the fallback: 0 gives false
                // and any other value, such as 1, gives true.
                result.UseProxy = PlatformFactory.Configuration.GetKeyValue("UseProxy", 0) != 0;
                result.InstallDir = PlatformFactory.Configuration.GetKeyValue<string>("instdir", null);
            }
            catch (Exception) { }
            return result;
        }

        /// <summary>
        /// Returns the products reported by the security center WMI provider. If that yields none,
        /// it returns one entry per running process whose name is in antiviruses, and an empty list
        /// when both find nothing.
        /// </summary>
        private List<AntivirusInfo> GetAntivirusInfos(OperatingSystem osVersion, string servicePack)
        {
            var antivirusInfos = new List<AntivirusInfo>();
            var wmiPath = @"\\" + System.Environment.MachineName + @"\root\SecurityCenter";
            // Worked cases: a value below WindowsVista keeps root\SecurityCenter, and so does
            // WindowsVista with a null or empty service pack. WindowsVista with any service pack
            // string, or any enum value above it, switches to root\SecurityCenter2.
            if (osVersion >= OperatingSystem.WindowsVista && (osVersion != OperatingSystem.WindowsVista || !String.IsNullOrEmpty(servicePack)))
            {
                wmiPath = @"\\" + System.Environment.MachineName + @"\root\SecurityCenter2";
            }
            // Connection or query failures, such as a namespace that does not exist, are
            // swallowed. They leave the list empty, which sends control to the process fallback
            // below.
            try
            {
                using (var searcher = new ManagementObjectSearcher(wmiPath, "SELECT * FROM AntivirusProduct"))
                {
                    using (var results = searcher.Get())
                    {
                        foreach (ManagementObject queryObj in results)
                        {
                            // A product whose properties fail to convert is skipped, and the
                            // remaining products are still added.
                            try
                            {
                                var antivirusInfo = CreateAntivirusInfo(queryObj);
                                antivirusInfos.Add(antivirusInfo);
                            }
                            catch (Exception) { }
                        }
                    }
                }
            }
            catch (Exception)
            { }
            // The fallback runs only when WMI found nothing, so WMI results and process matches
            // are never mixed in one list.
            if (!antivirusInfos.Any())
            {
                // Brute force check currently running processes
                var procs = Process.GetProcesses().Where(p => antiviruses.Contains(p.ProcessName, StringComparer.OrdinalIgnoreCase));
                foreach (var proc in procs)
                {
                    antivirusInfos.Add(CreateAntivirusInfo(proc));
                }
            }            
            return antivirusInfos;
        }

        /// <summary>
        /// Starts from the process name and the literal Unknown for company and version, then
        /// overwrites each field from the main module's file version info. Reading MainModule can
        /// throw for processes the caller may not inspect. The catch then keeps the values set so
        /// far: a failure while reading the company keeps the file description in Name but leaves
        /// CompanyName and Version as Unknown.
        /// </summary>
        private static AntivirusInfo CreateAntivirusInfo(Process proc)
        {
            var result = new AntivirusInfo { Name = proc.ProcessName, CompanyName = "Unknown", Version = "Unknown" };
            try
            {
                result.Name = proc.MainModule.FileVersionInfo.FileDescription;
                result.CompanyName = proc.MainModule.FileVersionInfo.CompanyName;
                result.Version = proc.MainModule.FileVersionInfo.FileVersion;
            }
            catch
            { }

            return result;
        }

        /// <summary>
        /// Maps WMI properties by name, in whatever order the object lists them; other properties
        /// are ignored and unmatched fields stay unset.
        /// </summary>
        private static AntivirusInfo CreateAntivirusInfo(ManagementObject queryObj)
        {
            var result = new AntivirusInfo();
            foreach (var pd in queryObj.Properties)
            {
                switch (pd.Name)
                {
                    case "displayName":
                        result.Name = pd.Value as string;
                        break;
                    case "companyName":
                        result.CompanyName = pd.Value as string;
                        break;
                    case "versionNumber":
                        result.Version = pd.Value as string;
                        break;
                    // Each processed path property overwrites Version and CompanyName. Among
                    // versionNumber, companyName and the two path properties, the one that comes
                    // last in iteration order decides the final values.
                    case "pathToSignedProductExe":
                    case "pathToSignedReportingExe":
                        // Stored paths may contain environment variables such as %ProgramFiles%,
                        // which must be expanded before the file can be opened.
                        var path = System.Environment.ExpandEnvironmentVariables((string)pd.Value);
                        try
                        {
                            // Compare returns 0 only for a whole-string, case-insensitive match,
                            // so that scheme value, which is not a file path, is skipped. Any
                            // other string is read as a file, and a missing or unreadable file is
                            // caught, which leaves earlier values intact.
                            if (String.Compare(path, "windowsdefender://", StringComparison.InvariantCultureIgnoreCase) != 0)
                            {
                                var info = FileVersionInfo.GetVersionInfo(path);
                                result.Version = info.ProductVersion;
                                result.CompanyName = info.CompanyName;
                            }
                        }
                        catch
                        { }
                        break;
                }
            }
            return result;
        }

        /// <summary>
        /// Drives that are not ready are filtered out first, because AvailableFreeSpace, TotalSize
        /// and VolumeLabel throw on them. CD-ROM drives are excluded, while ready removable and
        /// network drives are kept. An exception during the lazy projection ends the scan inside
        /// the catch.
        /// </summary>
        private List<LocalDiskInfo> GetLocalDiskInfos()
        {
            var result = new List<LocalDiskInfo>();
            try
            {
                result.AddRange(Win32DriveInfo.GetDrives()
                    .Where(driveInfo => driveInfo.IsReady && driveInfo.DriveType != System.IO.DriveType.CDRom)
                    .Select(driveInfo => new LocalDiskInfo
                    {
                        Name = driveInfo.Name,
                        DriveType = driveInfo.DriveType,
                        AvailableSize = driveInfo.AvailableFreeSpace,
                        TotalSize = driveInfo.TotalSize,
                        VolumeLabel = driveInfo.VolumeLabel,
                        VolumeName = GetVolumeName(driveInfo.Name)
                    }));
            }
            catch (Exception)
            { }
            return result;
        }

        /// <summary>
        /// Win32 call that fills lpszVolumeName with the volume GUID path for a root such as C:\.
        /// The root needs its trailing backslash, which DriveInfo.Name includes. Returns false on
        /// failure.
        /// </summary>
        [DllImport("kernel32.dll", SetLastError = true)]
        static extern bool GetVolumeNameForVolumeMountPoint(string lpszVolumeMountPoint, [Out] StringBuilder lpszVolumeName, uint cchBufferLength);

        /// <summary>
        /// The 100-character buffer is passed both as the StringBuilder capacity and as
        /// cchBufferLength, so the API writes at most that many characters; a volume GUID path is
        /// about 50 characters long. Failure returns an empty string instead of throwing.
        /// </summary>
        private string GetVolumeName(string mountPoint)
        {
            var mountPointBuilder = new StringBuilder(100);
            if (!GetVolumeNameForVolumeMountPoint(mountPoint, mountPointBuilder, 100))
            {
                return String.Empty;
            }
            return mountPointBuilder.ToString();
        }

        /// <summary>
        /// Browsers are the subkeys of HKLM StartMenuInternet. The display name is each subkey's
        /// default value, falling back to the subkey name. The version comes from the executable
        /// registered under App Paths with the same subkey name. Example: a subkey foo.exe looks up
        /// App Paths\foo.exe; if that key or its default value is missing, Version is an empty
        /// string, but the browser is still listed.
        /// </summary>
        private List<BrowserInfo> GetBrowserInfos()
        {
            var browserInfos = new List<BrowserInfo>();
            try
            {
                using (var browsers = Registry.LocalMachine.OpenSubKey(@"SOFTWARE\Clients\StartMenuInternet"))
                {
                    // A missing key gives null instead of an exception, which leaves the list
                    // empty.
                    if (browsers != null)
                    {
                        var browserNames = browsers.GetSubKeyNames();
                        foreach (var browserName in browserNames)
                        {
                            // An unreadable key or executable drops only this browser; the loop
                            // goes on with the next one.
                            try
                            {
                                using (var browser = browsers.OpenSubKey(browserName))
                                {
                                    if (browser != null)
                                    {
                                        var name = browser.GetValue(string.Empty)?.ToString() ?? browserName;
                                        var version = string.Empty;
                                        var exepath = @"SOFTWARE\Microsoft\Windows\CurrentVersion\App Paths\" + browserName;
                                        using (var exeRegKey = Registry.LocalMachine.OpenSubKey(exepath))
                                        {
                                            var exe = (string)exeRegKey?.GetValue(string.Empty) ?? string.Empty;
                                            if (!string.IsNullOrEmpty(exe))
                                            {
                                                // A registered path whose file does not exist throws
                                                // here. The per-browser catch then skips the whole
                                                // entry, so the browser is not listed with an empty
                                                // version.
                                                version = FileVersionInfo.GetVersionInfo(exe).ProductVersion;
                                            }
                                        }
                                        browserInfos.Add(new BrowserInfo
                                        {
                                            Name = name,
                                            Version = version,
                                        });
                                    }
                                }
                            }
                            catch (Exception)
                            { }
                        }
                    }
                }
            }
            catch (Exception)
            { }

            return browserInfos;
        }

        

        #endregion
    }
}
