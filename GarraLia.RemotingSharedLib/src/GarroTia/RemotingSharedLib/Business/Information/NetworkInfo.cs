using System.Net;

namespace GarroTia.RemotingSharedLib.Business.Information
{
    /// <summary>
    /// Describes only the proxy in effect; no proxy means no object at all.
    /// </summary>
    [System.Xml.Serialization.XmlRoot(ElementName = "networkinfo")]
    public class NetworkInfo
    {
        [System.Xml.Serialization.XmlAttribute("defaultwebproxyhost")]
        public string DefaultWebProxyHost { get; set; }

        [System.Xml.Serialization.XmlAttribute("defaultwebproxyport")]
        public int DefaultWebProxyPort { get; set; }

        private NetworkInfo()
        {}

        /// <summary>
        /// Returns null when no default proxy address is configured, so callers must check for
        /// null.
        /// </summary>
        public static NetworkInfo GetInfos()
        {
            var defaultWebProxy = WebProxy.GetDefaultProxy();
            if (defaultWebProxy.Address != null)
            {
                return new NetworkInfo
                {
                    DefaultWebProxyHost = defaultWebProxy.Address.Host,
                    DefaultWebProxyPort = defaultWebProxy.Address.Port
                };
            }

            return null;
        }
    }
}
