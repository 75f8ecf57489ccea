using System;
using System.Runtime.Serialization;
using System.ServiceModel;

namespace RalteZo.Backup.API
{
    /// <summary>
    /// Represents a file or a folder on the file system (or a network drive).
    /// </summary>
    [DataContract(Namespace = Namespaces.DataContract)]
    public class SelectionItem : IExtensibleDataObject
    {
        /// <summary>
        /// The database identifier.
        /// </summary>
        [DataMember]
        public Int64 Id { get; set; }

        /// <summary>
        /// How to take this item into account (exclude, include...).
        /// </summary>
        [DataMember]
        public SelectionState SelectionState { get; set; }

        /// <summary>
        /// The full path of the file or the folder.
        /// </summary>
        [DataMember]
        public String Path { get; set; }
        
        /// <summary>
        /// The item type, whether a file or a folder.
        /// </summary>
        [DataMember]
        public ItemType Type { get; set; }

        /// <summary>
        /// Preserves data members that this contract version does not declare across a deserialize
        /// and serialize cycle. Without it, editing a selection item received from a newer service
        /// would silently drop those fields when it is sent back.
        /// </summary>
        public ExtensionDataObject ExtensionData
        {
            get;
            set;
        }
    }
}
