using System;
using System.Runtime.Serialization;

namespace RalteZo.Backup.API
{
    /// <summary>
    /// Represents a saved version (point in time) of a Save Set
    /// </summary>
    [DataContract(Namespace = Namespaces.DataContract)]
    public class Snapshot : IExtensibleDataObject
    {
        /// <summary>
        /// Unique identifier of the Snapshot
        /// </summary>
        [DataMember]
        public Int64 Id { get; set; }

        /// <summary>
        /// DateTime of the creation of the Snapshot
        /// </summary>
        [DataMember]
        public DateTime CreationDate { get; set; }

        /// <summary>
        /// Task that created the snapshot. If no task was used, the value is Guid.Empty
        /// </summary>
        [DataMember]
        public Guid TaskId { get; set; }

        /// <summary>
        /// Holds members added by newer contract versions so they are re-emitted when this snapshot
        /// is serialized again. TaskId is Guid.Empty when no task produced the snapshot; that value
        /// is not a missing entry.
        /// </summary>
        public ExtensionDataObject ExtensionData
        {
            get;
            set;
        }
    }
}
