/*
 * XML root "Storage" holding maximum and available storage space as long attributes.
 */
using System;
using System.Xml.Serialization;

namespace GarroTia.RemotingSharedLib.Business.UserContent
{
    [Serializable()]
    [XmlRoot("Storage")]
    public class StorageSpace
    {
        [XmlAttribute("storageMax")]
        public long MaximumStorageSpace { get; set; }
        
        [XmlAttribute("storageAvailable")]
        public long AvailableStorageSpace { get; set; }
    }
}
