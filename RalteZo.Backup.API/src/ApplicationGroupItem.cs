using System.Runtime.Serialization;

namespace RalteZo.Backup.API
{
    /// <summary>
    /// Represents an application group (used for "Document and Settings" and "Application Settings") and their attached applications
    /// </summary>
    [DataContract(Namespace = Namespaces.DataContract)]
    public class ApplicationGroupItem : IExtensibleDataObject
    {
        /// <summary>
        /// Display Name
        /// </summary>
        [DataMember]
        public string Title { get; set; }

        /// <summary>
        /// Path used to identify application groups
        /// </summary>
        [DataMember]
        public string VirtualPath { get; set; }
        
        /// <summary>
        /// Holds data members that a newer contract version adds and this class does not declare.
        /// They survive a receive-then-send round trip. This property is not itself a DataMember,
        /// so it never appears as an element of its own.
        /// </summary>
        public ExtensionDataObject ExtensionData
        {
            get;
            set;
        }
    }
}
