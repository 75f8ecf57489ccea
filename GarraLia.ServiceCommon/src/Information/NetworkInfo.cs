/*
 * Takes the host and port of the system's default web proxy and copies them into an object that
 * Newtonsoft.Json can serialize.
 */
using System.Net;
using Newtonsoft.Json;

namespace GarraLia.ServiceCommon.Information
{
    public class NetworkInfo
    {
        [JsonProperty(PropertyName = "defaultwebproxyhost")]
        public string DefaultWebProxyHost { get; set; }

        [JsonProperty(PropertyName = "defaultwebproxyport")]
        public int DefaultWebProxyPort { get; set; }

        /// <summary>
        /// Private, so code outside the class gets instances only from GetInfos.
        /// </summary>
        private NetworkInfo()
        {
        }

        public static NetworkInfo GetInfos()
        {
            WebProxy proxy = null;
            proxy = WebProxy.GetDefaultProxy();
            // If there is no proxy, or the proxy has no address, the result is null, so callers
            // must check it before use.
            if (proxy?.Address != null)
            {
                return new NetworkInfo()
                {
                    DefaultWebProxyHost = proxy.Address.Host,
                    DefaultWebProxyPort = proxy.Address.Port
                };
            }
            else
            {
                return null;
            }
        }
    }
}
