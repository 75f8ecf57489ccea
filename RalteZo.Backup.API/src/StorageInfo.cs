using System;
using System.Runtime.Serialization;

namespace RalteZo.Backup.API
{
    /// <summary>
    /// Contains metadata about the location where the Save Sets are saved.
    /// </summary>
    [DataContract(Namespace = Namespaces.DataContract)]
    public class StorageInfo : IExtensibleDataObject
    {
        /// <summary>
        /// Maximum storage capacity in bytes or zero for unlimited storage.
        /// </summary>
        [DataMember]
        public Int64 TotalSize { get; set; }

        /// <summary>
        /// Total storage capacity currently in use in bytes.
        /// </summary>
        [DataMember]
        public Int64 SizeInUse { get; set; }

        /// <summary>
        /// Total number of files stored.
        /// </summary>
        [DataMember]
        public Int64 FilesCount { get; set; }

        /// <summary>
        /// Keeps unknown members from newer peers across a round trip. The sizes are Int64 byte
        /// counts, and a TotalSize of zero means unlimited. Do not compute SizeInUse / TotalSize
        /// without checking for zero first.
        /// </summary>
        public ExtensionDataObject ExtensionData
        {
            get;
            set;
        }
    }
}
