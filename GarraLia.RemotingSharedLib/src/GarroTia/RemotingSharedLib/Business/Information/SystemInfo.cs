/*
 * Collects a full system snapshot as soon as the object is constructed: OS, product, antivirus,
 * disks, network and browser details. GetXml turns the current property values into an
 * XmlDocument. The constructor is parameterless and gathers all of this itself, so XmlSerializer
 * runs that same collection whenever it creates an instance.
 */
using System;
using System.Collections.Generic;
using System.Xml;
using System.Xml.Serialization;
using GarroTia.RemotingSharedLib.Business.Information;
using GarroTia.Utils.IO;

namespace GarroTia.RemotingSharedLib.Business.Information
{
    [XmlRootAttribute(ElementName = "systeminfo", Namespace = "http://www.vendor.example/jumbo-dav/system-info")]
    public class SystemInfo
    {
        [XmlElement(ElementName = "operatingsystem")]
        public OSInfo OsInfo { get; set; }

        [XmlElement(ElementName = "garrotiainfo")]
        public GarroTiaInfo GarroTiaInfo { get; set; }

        [XmlArray(ElementName = "antivirus"), XmlArrayItem(ElementName = "antivirusinfo")]
        public List<AntivirusInfo> Antivirus { get; set; }

        [XmlArray(ElementName = "browsers"), XmlArrayItem(ElementName = "browser")]
        public List<BrowserInfo> Browsers { get; set; }

        [XmlArray(ElementName = "localdisks"), XmlArrayItem(ElementName = "localdiskinfo")]
        public List<LocalDiskInfo> LocalDisks { get; set; }

        [XmlElement(ElementName = "networkinfo")]
        public NetworkInfo NetworkInfo { get; set; }

        public SystemInfo()
        {
            // OsInfo must be filled first, because the antivirus lookup below depends on its
            // Version and ServicePack.
            OsInfo = OSInfo.GetInfos();
            GarroTiaInfo = GarroTiaInfo.GetInfos();
            // If the two lines above were reordered, OsInfo would still be null here and this line
            // would throw.
            Antivirus = AntivirusInfo.GetInfos(OsInfo.Version, OsInfo.ServicePack);
            LocalDisks = LocalDiskInfo.GetInfos();
            NetworkInfo = NetworkInfo.GetInfos();
            Browsers = BrowserInfo.GetInfos();
        }

        /// <summary>
        /// Every call serializes the properties as they are now, so changes made after construction
        /// show up in the result.
        /// </summary>
        public XmlDocument GetXml()
        {
            var serializer = new XmlSerializer(typeof (SystemInfo));
            using (var stringWriter = new Utf8StringWriter())
            {
                serializer.Serialize(stringWriter, this);
                // Parsing the serialized string gives callers a fresh XmlDocument that is separate
                // from this object.
                var doc = new XmlDocument(new NameTable());
                doc.LoadXml(stringWriter.ToString());
                return doc;
            }
        }
    }
}
