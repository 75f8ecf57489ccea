/*
 * Loads the client's installation and profile settings from the profile registry key into an
 * object whose properties map to lowercase XML attributes under a garrotiainfo root. GetInfos
 * never throws: any failure yields an object with some or all properties null.
 */
using System;
using System.Xml.Serialization;
using GarroTia.RemotingSharedLib.Utils;
using Microsoft.Win32;

namespace GarroTia.RemotingSharedLib.Business.Information
{
    [XmlRoot(ElementName="garrotiainfo")]
    public class GarroTiaInfo
    {
        [XmlAttribute("installdir")]
		public string InstallDir { get; set; }
        [XmlAttribute("workspace")]
        public string Workspace { get; set; }
        [XmlAttribute("login")]
        public string Login { get; set; }
        [XmlAttribute("tempfolder")]
        public string TempFolder { get; set; }
        [XmlAttribute("proxydomain")]
        public string ProxyDomain { get; set; }
        [XmlAttribute("proxyhostname")]
        public string ProxyHostname { get; set; }
        [XmlAttribute("proxytcpport")]
        public string ProxyTCPPort { get; set; }
        [XmlAttribute("computerid")]
        public string ComputerId { get; set; }

        /// <summary>
        /// Private, which leaves GetInfos as the only public way to create an instance.
        /// </summary>
        private GarroTiaInfo() { }

        /// <summary>
        /// Get installation information from the profile registry key
        /// </summary>
        /// <returns></returns>
        public static GarroTiaInfo GetInfos()
        {
            var info = new GarroTiaInfo();
            try
            {
                // The key is disposed when the block ends; a null key leaves every property null.
                using (RegistryKey key = RegistryHelper.GetProfileKey())
                {
                    if (key != null)
                    {
                        // The as cast yields null for missing values or values stored in a
                        // non-string registry type, for example a DWORD port.
                        info.Login = key.GetValue("UserName") as string;
                        info.Workspace = key.GetValue("UserWorkspace") as string;
                        info.TempFolder = key.GetValue("TempFolder") as string;
                        info.ProxyDomain = key.GetValue("ProxyDomain") as string;
                        info.ProxyHostname = key.GetValue("ProxyHostName") as string;
                        info.ProxyTCPPort = key.GetValue("ProxyTCPPort") as string;
                        info.InstallDir = key.GetValue("instdir") as string;
                    }
                }
            }
            catch (Exception) { }
            // ComputerId is not read here, so it stays null in the returned object.
            return info;
        }
    }
}
