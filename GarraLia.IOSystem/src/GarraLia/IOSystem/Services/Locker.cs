using System;
using System.Management;
using System.Runtime.InteropServices;
using System.Text.RegularExpressions;
using System.Threading;
using Microsoft.Win32;
using NLog;
using Unity;
using GarraLia.ServiceCommon;

namespace GarraLia.IOSystem.Services
{
    public class Locker
    {
        // Instance of the NLog Logger
        private static readonly Logger _logger = LogManager.GetCurrentClassLogger();
        /// <summary>
        /// Static, so the value computed by the first instance is shared by every Locker in the
        /// process and is never recomputed, even if configuration later changes.
        /// </summary>
        private static string _serialNumberV6 = null;
        [Dependency]
        public IServicePlatformFactory ServicePlatformFactory { get; set; }

        public string SerialNumberV6
        {
            get
            {
                // A failed lookup returns an empty string, not null, so it is cached too and never
                // retried.
                _serialNumberV6 = _serialNumberV6 ?? GetMotherBoardSerialV6();
                return _serialNumberV6;
            }
        }

        private string GetMotherBoardSerialV6()
        {
            string serial = string.Empty;

            // Let the serial be overridden via config if requested (for support purpose)
            string overridenSerial = ServicePlatformFactory.Configuration.GetKeyValue("ComputerSerialOverride", ServicePlatformFactory.Configuration.GetKeyValue("ComputerSerial", string.Empty));
            if (!string.IsNullOrEmpty(overridenSerial))
            {
                return overridenSerial;
            }

            try
            {

                string method = "Win32_ComputerSystemProduct";
                // UUID of computer available and unique
                serial = GetWmiField(method, WMI_Uuid);
                // Later sources are tried only while the result is still empty, so the first
                // non-empty source wins.
                if (!String.IsNullOrEmpty(serial))
                {
                    // UUID and IdentifyingNumber are joined, e.g. "ABC123" + "-" + "XYZ" gives
                    // "ABC123-XYZ"; if IdentifyingNumber is missing the result ends with a bare
                    // "-".
                    serial = serial + "-" + GetWmiField(method, WMI_IdentifyingNumber);
                }
                //these methods do not always work, so we have to try different ones
                if (String.IsNullOrEmpty(serial)) serial = GetWmiField(method = "Win32_Bios", WMI_Serial);
                if (String.IsNullOrEmpty(serial)) serial = GetWmiField(method = "Win32_Processor", WMI_Serial);
                if (String.IsNullOrEmpty(serial)) serial = GetWmiField(method = "Win32_SystemEnclosure", WMI_Serial);
                if (String.IsNullOrEmpty(serial)) serial = GetWmiField(method = "Win32_DiskDrive", WMI_Serial);
                if (String.IsNullOrEmpty(serial)) serial = GetWmiField(method = "Win32_PhysicalMedia", WMI_Serial);

                if (String.IsNullOrEmpty(serial)) serial = GetMacAdress(method = "Win32_NetworkAdapterConfiguration");
                // In the unlikely event reading serial number from WMI fails, we try to get the GUID
                if (String.IsNullOrEmpty(serial))
                {
                    serial = GetUID();
                    method = "GUID";
                }

                // Saving under "ComputerSerial" makes the next run return this value through the
                // override lookup above, so the identifier stays stable even if hardware reads
                // change.
                ServicePlatformFactory.Configuration.SetKeyValue("ComputerSerial", serial);
                _logger.Info("GetMotherBoardSerial : Method={0}, Value=|{1}|", method, serial);
            }
            catch (Exception ex)
            {
                _logger.Error(ex, "Cannot get motherboard serial : ");
            }
            // Empty when any source throws a non-retryable error, because the remaining fallbacks
            // are then never tried and nothing is saved.
            return serial;
        }

        private static string GetWmiField(string baseboard, string fieldName)
        {
            // there are some cases where it throws a COMException error, retrying solves the issue
            for (int i = 0; i < 5; i++)
            {
                try
                {
                    var search = new ManagementClass(baseboard);
                    var fields = search.GetInstances();
                    foreach (var field in fields)
                    {
                        foreach (var prop in field.Properties)
                        {
                            var propName = prop.Name;
                            // Cleaning runs before the length test, so a value made only of spaces
                            // or punctuation counts as empty.
                            var propVal = RemoveInvalidCharacters((prop.Value ?? string.Empty).ToString());
                            // Values of two characters or fewer after cleaning are skipped, so
                            // short placeholder entries fall through to the next instance or the
                            // next source.
                            if (string.Equals(propName, fieldName, StringComparison.CurrentCultureIgnoreCase) && propVal.Length > 2)
                            {
                                return propVal;
                            }
                        }
                    }
                }
                catch (Exception ex)
                {
                    _logger.Warn("Cannot get serial number for {0}, {1}", baseboard, ex.Message);
                    // Only COMException HRESULT -2147418110 is treated as transient and retried;
                    // any other failure is rethrown and ends the whole lookup in
                    // GetMotherBoardSerialV6's catch.
                    if (Marshal.GetHRForException(ex) != -2147418110)
                    {
                        throw;
                    }
                }
                // Runs after a retryable error and also after a pass that found no match, so a
                // missing field costs five queries and about half a second before giving up.
                Thread.Sleep(100);
            }
            return string.Empty;
        }

        private static string GetMacAdress(string baseboard)
        {
            //get the the MAC address of the first available network device (don't know any better way)
            string mac_address = string.Empty;
            try
            {
                //get an instance of the MBS class
                ManagementClass mc = new ManagementClass(baseboard);
                //get the instances, and use them to get the MAC address
                foreach (ManagementObject mo in mc.GetInstances())
                {
                    // The first IP-enabled adapter in enumeration order is used, so a change in
                    // adapter order can change the result.
                    if ((bool)mo["IPEnabled"])
                    {
                        // Colons are removed, e.g. "00:1A:2B:3C:4D:5E" becomes "001A2B3C4D5E".
                        mac_address = mo["MacAddress"].ToString().Replace(":", "");
                        break;
                    }
                }
            }
            catch (Exception ex)
            {
                _logger.Error(ex, "Cannot get MAC address");
            }
            if (String.IsNullOrEmpty(mac_address))
            {
                _logger.Error("Can't get MAC address of the computer");
            }
            return mac_address.Trim();
        }

        private static string GetUID()
        {
            // Get from HKLM\Software\Sauvegarde\GarroTiaV5\GUID . If doest not exist, generate a new GUID and set the value
            string GUID = string.Empty;
            try
            {
                RegistryKey r1 = Registry.LocalMachine;
                // Opened writable so a missing GUID value can be stored; on failure the error is
                // logged and an empty string is returned.
                r1 = r1.OpenSubKey(@"SOFTWARE\Sauvegarde\GarroTiaV5", true);
                if (r1 == null)
                {
                    r1 = Registry.LocalMachine.CreateSubKey(@"SOFTWARE\Sauvegarde\GarroTiaV5");
                }
                // The GUID is created once and then reused, so this fallback stays stable across
                // runs as long as the registry value is kept.
                if (r1.GetValue("GUID") == null)
                {
                    GUID = Guid.NewGuid().ToString();
                    r1.SetValue("GUID", GUID);
                }
                else
                {
                    GUID = r1.GetValue("GUID").ToString();
                }
            }
            catch (Exception ex)
            {
                _logger.Error(ex, "Error in GetGUID");
            }
            if (String.IsNullOrEmpty(GUID))
            {
                _logger.Error("Can't get GUID for the computer");
            }
            return GUID;
        }

        #region WMI Constants

        // WMI Properties a available :
        // 
        // https://msdn.microsoft.com/fr-fr/library/windows/desktop/aa394487(v=vs.85).aspx - win32_processor
        // https://msdn.microsoft.com/en-us/library/windows/desktop/aa394987(v=vs.85).aspx - win32_systemenclosure
        // https://msdn.microsoft.com/en-us/library/windows/desktop/aa394077(v=vs.85).aspx - win32_diskdrive
        // https://msdn.microsoft.com/en-us/library/windows/desktop/ee832532(v=vs.85).aspx - win32_opticaldrive
        //
        // Only this property is available on all architecture ...
        const string WMI_Serial = "SerialNumber";
        const string WMI_Uuid = "UUID";
        const string WMI_IdentifyingNumber = "IdentifyingNumber";

        // But MAC address can be used instead...

        // Win32_NetworkAdapterConfiguration is interesting to determine the MAC address that will be used to setup vpn connection.
        // IPEnabled property is used to discriminate the current device from the others (virtual, or desactivated)   
        // https://msdn.microsoft.com/en-us/library/windows/desktop/aa394217(v=vs.85).aspx

        // You can use the following scrip on powershell to determine the good interface (the one that is IP enabled)
        // 
        // Get-WmiObject win32_networkadapterconfiguration | Where-Object { $_.IPEnabled -match "True" } | Sort-Object Index| Format-Table Index, Description, MacAddress

        #endregion

        private static string RemoveInvalidCharacters(string value)
        {
            // Keeps only ASCII letters, digits, '-' and '_', so separators such as spaces or dots
            // inside a serial are removed.
            return Regex.Replace(value, @"[^a-zA-Z0-9\-_]", "", RegexOptions.Compiled);

        }
    }
}
