using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Management;
using Microsoft.Practices.Unity;

namespace GarroTia.RemotingSharedLib.Business.Information
{
    /// <summary>
    /// Serialized as an XML element with three attributes; every attribute may be null when its
    /// source gives no value.
    /// </summary>
    [System.Xml.Serialization.XmlRoot(ElementName="antivirusinfo")]
    public class AntivirusInfo
    {
        [System.Xml.Serialization.XmlAttribute("name")]
        public string Name { get; set; }

        [System.Xml.Serialization.XmlAttribute("companyname")]
        public string CompanyName { get; set; }

        [System.Xml.Serialization.XmlAttribute("version")]
        public string Version { get; set; }

        /// <summary>
        /// Private so instances come only from the factory methods, yet still reachable by
        /// XmlSerializer, which needs a parameterless constructor.
        /// </summary>
        private AntivirusInfo()
        {}

        /// <summary>
        /// Matched against Process.ProcessName ignoring case. ProcessName carries no ".exe"
        /// extension, so entries ending in ".exe" or holding spaces can never match; only bare
        /// names like "msmpeng" or "avp" do.
        /// </summary>
        private static readonly List<string> antiviruses = new List<string> {
            "_Avp32.exe", "_Avpcc.exe", "_Avpm.exe", "abmainsv", "Ackwin32.exe", "Agnitum Outpost Firewall", "Anti-Trojan.exe", "ANTIVIR", "antivirservice", 
            "Apvxdwin.exe", "ATRACK", "Autodown.exe", "avast! antivirus", "AVCONSOL", "Avconsol.exe", 
            "Ave32.exe", "aveservice", "Avgctrl.exe", "avguard", "avkproxy", "Avkserv.exe", "Avnt.exe", "AVP", "Avp.exe", "AVP32", "Avp32.exe", 
            "Avpcc.exe", "Avpdos32.exe", "Avpm.exe", "Avptc32.exe", "Avpupd.exe", "Avsched32.exe", "AVSync Manager", 
            "AVSYNMGR", "Avwin95.exe", "Avwupd32.exe", "bdss", "Blackd.exe", "BLACKICE", "BlackICE Defender", 
            "Blackice.exe", "CA Sessionwall-3", "Cfiadmin.exe", "Cfiaudit.exe", "CFINET", "Cfinet.exe", "CFINET32", "Cfinet32.exe", "clamav", "Claw95.exe", 
            "Claw95cf.exe", "Cleaner.exe", "Cleaner3.exe", "Defwatch", "Defwatch.exe", 
            "Dvp95.exe", "Dvp95_0.exe", "Ecengine.exe", "ekrn", "eSafe Protect Desktop", "Esafe.exe", "Espwatch.exe", "eTrust EZ Firewall", 
            "F-Agnt95.exe", "Findviru.exe", "fpavserver", "Fprot.exe", "F-Prot.exe", "F-PROT95", "F-Prot95.exe", "FP-WIN", 
            "Fp-Win.exe", "Freedom 2", "Frw.exe", "fsma", "F-STOPW", "F-Stopw.exe", "GNAT Box Lite", "IAMAPP", "Iamapp.exe", 
            "Iamserv.exe", "Ibmasn.exe", "Ibmavsp.exe", "Icload95.exe", "Icloadnt.exe", "ICMON", "Icmon.exe", 
            "Icsupp95.exe", "Icsuppnt.exe", "Iface.exe", "ikarus-guardx", "immunetprotect", "Internet Alert 99", "IOMON98", "Iomon98.exe", 
            "isafe.exe", "Jedi.exe", "klblmain", "LOCKDOWN2000", "Lockdown2000.exe", "Look'n'Stop", "Look'n'Stop Lite", "Lookout.exe", "LUALL", 
            "Luall.exe", "LUCOMSERVER", "MCAFEE", "McAfee Firewall", "McAfee Internet Guard Dog Pro", "mcshield", "Moolive.exe", "Mpftray.exe", "msmpeng", "msmpsvc", 
            "N32scanw.exe", "NAVAPSVC", "NAVAPW32", "Navapw32.exe", "NAVLU32", "Navlu32.exe", "Navnt.exe", "NAVRUNR", 
            "NAVW32", "Navw32.exe", "NAVWNT", "Navwnt.exe", "NeoWatch", "NISSERV", "NISUM", "Nisum.exe", "NMAIN", "Nmain.exe", 
            "Norman Personal Firewall", "Normist.exe", "NORTON", "Norton AntiVirus Server", "Norton Internet Security", 
            "Norton Personal Firewall 2001", "Nupgrade.exe", "NVC95", "Nvc95.exe", "Outpost.exe", "Padmin.exe", "Pavcl.exe", "Pavsched.exe", "pavsrv", "Pavw.exe", 
            "Pc firewall", "PC Viper", "PCCIOMON", "PCCMAIN", "PCCWIN98", "Pccwin98.exe", "Pcfwallicon.exe", "Persfw.exe", 
            "PGP Gauntlet", "POP3TRAP", "Proxy +", "pshost", "PVIEW95", "Rav7.exe", "Rav7win.exe", "Rescue.exe", "RESCUE32", "SAFEWEB", "Safeweb.exe", 
            "savservice", "SBAMSvc", "Scan32.exe", "Scan95.exe", "Scanpm.exe", "Scrscan.exe", "Serv95.exe", "Smc.exe", "SMCSERVICE", "Snort - Win32 GUI", "Snort (Intrusion Detection System)", 
            "Sphinx.exe", "Sphinxwall", "Sweep95.exe", "Sybergen Secure Desktop", "Sybergen SyGate", "symantec antivirus", 
            "SYMPROXYSVC", "Tbscan.exe", "Tca.exe", "Tds2-98.exe", "Tds2-Nt.exe", "TermiNET", "TGB:BOB", "Tiny Personal Firewall", 
            "vbservprof", "Vet95.exe", "Vettray.exe", "Vscan40.exe", "Vsecomr.exe", "VSHWIN32", "Vshwin32.exe", "VSSTAT", 
            "Vsstat.exe", "WEBSCANX", "Webscanx.exe", "WEBTRAP", "Wfindv32.exe", "windefend", "Wingate", "WinProxy", "WinRoute", 
            "WRSA", "WyvernWorks Firewall", "Zonealarm", "Zonealarm.exe"
        };

        /// <summary>
        /// Returns an empty list, never null, when nothing is found; WMI failures are swallowed and
        /// fall through to the process scan.
        /// </summary>
        public static List<AntivirusInfo> GetInfos(OperatingSystem osVersion, string servicePack)
        {
            var result = new List<AntivirusInfo>();

            string path = string.Format(@"\\{0}\root\SecurityCenter", Environment.MachineName);

            // SecurityCenter2 is used from Vista with any service pack onward; plain Vista with an
            // empty service pack string still uses the older SecurityCenter namespace.
            if (osVersion >= OperatingSystem.WindowsVista && (osVersion != OperatingSystem.WindowsVista || !string.IsNullOrEmpty(servicePack)))
            {
                path = string.Format(@"\\{0}\root\SecurityCenter2", Environment.MachineName);
            }

            try
            {
                using (var searcher = new ManagementObjectSearcher(path, "SELECT * FROM AntivirusProduct"))
                {
                    using (var searchResults = searcher.Get())
                    {
                        foreach (ManagementObject mSoftware in searchResults)
                        {
                            // One bad WMI object is skipped so the remaining products are still
                            // reported.
                            try
                            {
                                AntivirusInfo antiVirus = CreateAntivirusInfo(mSoftware);
                                result.Add(antiVirus);
                            }
                            catch (Exception)
                            {}
                        }
                    }
                }
            }
            catch (Exception)
            {}
            
            
            // Если ничего не нашли то смотрим по списку процессов
            if (result.Any() == false)
            {
                // Runs only when WMI returned nothing, so a product seen by both sources is
                // reported once. Two processes with the same listed name each add an entry.
                foreach (
                    var av in
                        Process.GetProcesses().Where(p => antiviruses.Contains(p.ProcessName, StringComparer.OrdinalIgnoreCase)))
                {
                    // Unlike the WMI loop, an exception here escapes to the caller.
                    result.Add(CreateAntivirusInfo(av));
                }
            }
            
            return result;
        }

        private static AntivirusInfo CreateAntivirusInfo(Process proc)
        {
            // Fallback values stay when the main module cannot be read, for instance for a process
            // of another bitness or one that has exited.
            AntivirusInfo result = new AntivirusInfo()
            {
                Name = proc.ProcessName,
                CompanyName = "Unknown",
                Version = "Unknown"
            };

            // Each assignment may overwrite the fallback with null if the file version resource
            // lacks that field.
            try
            {
                result.Name = proc.MainModule.FileVersionInfo.FileDescription;
                result.CompanyName = proc.MainModule.FileVersionInfo.CompanyName;
                result.Version = proc.MainModule.FileVersionInfo.FileVersion;
            }
            catch
            {
            }

            return result;
        }

        private static AntivirusInfo CreateAntivirusInfo(ManagementObject queryObj)
        {
            AntivirusInfo result = new AntivirusInfo();
            // Properties arrive in WMI order, so whichever of versionNumber and
            // pathToSignedProductExe comes last decides Version and CompanyName.
            foreach (PropertyData data in queryObj.Properties)
            {
                var propName = data.Name;
                switch (propName)
                {
                    case "displayName":
                        result.Name = data.Value as string;
                        break;

                    case "companyName":
                        result.CompanyName = data.Value as string;
                        break;

                    case "versionNumber":
                        result.Version = data.Value as string;
                        break;

                    case "pathToSignedProductExe":
                        // The path may contain variables like %ProgramFiles%, hence the expansion.
                        // A missing file throws, and the caller then drops this product.
                        var versionInfo = FileVersionInfo.GetVersionInfo(Environment.ExpandEnvironmentVariables((string) data.Value));
                        result.Version = versionInfo.ProductVersion;
                        result.CompanyName = versionInfo.CompanyName;
                        break;
                }
            }

            return result;
        }
    }
}
