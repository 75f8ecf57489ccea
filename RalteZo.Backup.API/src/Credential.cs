using System.Collections.Generic;
using System.Runtime.Serialization;
using System.ServiceModel;

namespace RalteZo.Backup.API
{
    /// <summary>
    /// Credentials used for access to network shares.
    /// </summary>
    [DataContract(Namespace = Namespaces.DataContract)]
    public class Credential : IExtensibleDataObject
    {
        /// <summary>
        /// Domain name for domain user or machine name for local user.
        /// </summary>
        [DataMember]
        public string Domain { get; set; }

        /// <summary>
        /// User name
        /// </summary>
        [DataMember]
        public string UserName { get; set; }

        /// <summary>
        /// Password
        /// </summary>
        [DataMember]
        public string Password { get; set; }

        /// <summary>
        /// UNC paths associated to these credentials.
        /// </summary>
        [DataMember]
        public IEnumerable<string> Paths { get; set; }

        /// <summary>
        /// Members of this contract that a newer peer sends but this version does not declare are
        /// kept here by the DataContractSerializer. They are written back out on re-serialization,
        /// so a credential passing through an older client keeps them. Do not reset this when
        /// copying an instance.
        /// </summary>
        public ExtensionDataObject ExtensionData
        {
            get;
            set;
        }
    }
}
