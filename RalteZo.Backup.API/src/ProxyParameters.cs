using System;
using System.Runtime.Serialization;

namespace RalteZo.Backup.API
{
    /// <summary>
    /// Object reflecting GarraLia Proxy settings
    /// </summary>
    [DataContract(Namespace = Namespaces.DataContract)]
    public class ProxyParameters : IExtensibleDataObject
    {
        /// <summary>
        /// Whether to use Proxy server or not
        /// </summary>
        [DataMember]
        public bool UseProxy { get; set; }

        /// <summary>
        /// Host name of the proxy server
        /// </summary>
        [DataMember]
        public String HostName { get; set; }

        /// <summary>
        /// TCP port number used by the Proxy server
        /// </summary>
        [DataMember]
        public Int32 TcpPort { get; set; }

        /// <summary>
        /// User name to use for connection to the proxy server
        /// </summary>
        [DataMember]
        public String UserName { get; set; }

        /// <summary>
        /// Password to use for connection to the proxy server
        /// </summary>
        [DataMember]
        public String Password { get; set; }

        /// <summary>
        /// Domain name to use for connection to the proxy server
        /// </summary>
        [DataMember]
        public String Domain { get; set; }

        /// <summary>
        /// Members that this contract version does not know are preserved here across deserialize
        /// and serialize. Without this property, a proxy setting written by a newer peer would lose
        /// its extra fields when an older client echoes it back.
        /// </summary>
        public ExtensionDataObject ExtensionData
        {
            get;
            set;
        }
    }
}
