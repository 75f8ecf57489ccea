using System.Runtime.Serialization;
using System.ServiceModel;

namespace RalteZo.Backup.API
{
    /// <summary>
    /// Backup options
    /// </summary>
    [DataContract(Namespace = Namespaces.DataContract)]
    public class BackupOptions : IExtensibleDataObject
    {
        /// <summary>
        /// Number of snapshots to retain (zero to keep all). This option will be ignored if a custom task as been scheduled.
        /// </summary>
        [DataMember]
        public int Retention { get; set; }

        /// <summary>
        /// Whether to backup currently open files for writing
        /// </summary>
        [DataMember]
        public bool SaveOpenFiles { get; set; }

        /// <summary>
        /// Whether to backup hidden files and directories
        /// </summary>
        [DataMember]
        public bool SaveHiddenFiles { get; set; }

        /// <summary>
        /// Whether to backup system files and directories
        /// </summary>
        [DataMember]
        public bool SaveSystemFiles { get; set; }

        /// <summary>
        /// Script to execute before the backup (file path followed by any options)
        /// </summary>
        [DataMember]
        public string ScriptBefore { get; set; }

        /// <summary>
        /// Script to execute after the backup (file path followed by any options)
        /// </summary>
        [DataMember]
        public string ScriptAfter { get; set; }

        public ExtensionDataObject ExtensionData { get; set; }
    }
}
