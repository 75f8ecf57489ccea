using System;
using System.Runtime.Serialization;

namespace RalteZo.Backup.API
{
    /// <summary>
    /// Contains metadata about the result of a previous or currently running operation
    /// </summary>
    [DataContract(Namespace = Namespaces.DataContract)]
    public class OperationInfo : IExtensibleDataObject
    {
        /// <summary>
        /// Unique identifier for this backup/restore operation
        /// </summary>
        [DataMember]
        public Int64 ReportId { get; set; }

        /// <summary>
        /// Type of the operation being executed.
        /// </summary>
        [DataMember]
        public OperationType Type { get; set; }

        /// <summary>
        /// Result of the previous operation.
        /// </summary>
        [DataMember]
        public OperationResult Result { get; set; }

        /// <summary>
        /// Date of the beginning of the operation.
        /// </summary>
        [DataMember]
        public DateTime BeginTime { get; set; }

        /// <summary>
        /// Date of the end of the operation.
        /// </summary>
        [DataMember]
        public DateTime EndTime { get; set; }

        /// <summary>
        /// Stores unknown members from newer senders so they are re-emitted unchanged when this
        /// result is serialized again. Keep the instance rather than rebuilding it if later
        /// contract versions must keep their extra fields.
        /// </summary>
        public ExtensionDataObject ExtensionData
        {
            get;
            set;
        }
    }
}
