using System;
using System.Collections.Generic;
using System.Diagnostics;

namespace GarroTia.RemotingSharedLib.Business.Information
{
    /// <summary>
    /// Serialized as an XML element with name and version attributes.
    /// </summary>
    [System.Xml.Serialization.XmlRoot(ElementName = "browser")]
    public class BrowserInfo
    {
        [System.Xml.Serialization.XmlAttribute("name")]
        public string Name { get; set; }

        [System.Xml.Serialization.XmlAttribute("version")]
        public string Version { get; set; }

        private BrowserInfo()
        {}

        /// <summary>
        /// Each subkey of StartMenuInternet is one registered browser; a failure on one subkey
        /// skips only that browser.
        /// </summary>
        public static List<BrowserInfo> GetInfos()
        {
            var result = new List<BrowserInfo>();
            try
            {
                using (var list = Microsoft.Win32.Registry.LocalMachine.OpenSubKey("SOFTWARE\\Clients\\StartMenuInternet"))
                {
                    if (list != null)
                    {
                        var regKeyInternetClients = list.GetSubKeyNames();
                        foreach (var internetClientKeyName in regKeyInternetClients)
                        {
                            try
                            {
                                using (var browser = list.OpenSubKey(internetClientKeyName))
                                {
                                    if (browser != null)
                                    {
                                        // The key's default value is the display name; the key
                                        // name is used when it is absent.
                                        string name = browser.GetValue(string.Empty)?.ToString() ?? internetClientKeyName;

                                        string version = string.Empty;

                                        // The App Paths key is looked up by the same name as the
                                        // browser key, so a browser whose key names differ ends up
                                        // with an empty version.
                                        string regAppPathsKey =
                                            $"SOFTWARE\\Microsoft\\Windows\\CurrentVersion\\App Paths\\{internetClientKeyName}";
                                        using (var appPath = Microsoft.Win32.Registry.LocalMachine.OpenSubKey(regAppPathsKey))
                                        {
                                            string pathToBrowser = (string) appPath?.GetValue(string.Empty) ?? string.Empty;
                                            if (string.IsNullOrEmpty(pathToBrowser) == false)
                                            {
                                                // ProductVersion may be null when the file has no
                                                // version resource.
                                                version = FileVersionInfo.GetVersionInfo(pathToBrowser).ProductVersion;
                                            }
                                        }
                                        result.Add(new BrowserInfo()
                                        {
                                            Name = name, Version = version
                                        });
                                    }
                                }
                            }
                            catch (Exception)
                            {
                            }
                        }
                    }
                }
            }
            catch (Exception)
            { }

            return result;
        }
    }
}
