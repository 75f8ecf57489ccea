using System;
using System.Runtime.Serialization;
using System.ServiceModel;

namespace RalteZo.Backup.API
{
    /// <summary>
    /// Represents a named selection of files or folder to be backup.
    /// </summary>
    [DataContract(Namespace = Namespaces.DataContract)]
    public class SaveSet : IExtensibleDataObject
    {
        /// <summary>
        /// Unique identifier of the Save Set.
        /// </summary>
        [DataMember]
        public Int64 Id { get; set; }

        /// <summary>
        /// Display name of the Save Set.
        /// </summary>
        [DataMember]
        public String Name { get; set; }

        /// <summary>
        /// Keeps members that only newer contract versions declare, so a round trip through this
        /// version does not drop them. It is not a DataMember and is filled only by the serializer.
        /// </summary>
        public ExtensionDataObject ExtensionData
        {
            get;
            set;
        }
    }
}
