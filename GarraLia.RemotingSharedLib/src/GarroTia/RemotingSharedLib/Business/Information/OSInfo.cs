/*
 * Takes a snapshot of operating-system and processor details and maps each value to an XML
 * attribute of an "operatingsystem" element. The only way to create one is the static GetInfos,
 * which reads every value at the moment it is called.
 */
using System;
using System.Xml.Serialization;
using GarroTia.RemotingSharedLib.Business.Information;

namespace GarroTia.RemotingSharedLib.Business.Information
{
    [XmlRootAttribute(ElementName = "operatingsystem")]
    public class OSInfo
    {
        /// <summary>
        /// Version is excluded from the XML, but SystemInfo still reads it in memory to look up
        /// antivirus details.
        /// </summary>
        [XmlIgnore]
        public OperatingSystem Version { get; set; }

        [XmlAttribute("name")]
        public string Name { get; set; }

        [XmlAttribute("edition")]
        public string Edition { get; set; }

        [XmlAttribute("servicepack")]
        public string ServicePack { get; set; }

        [XmlAttribute("processorbits")]
        public ProcessorArchitecture ProcessorBits { get; set; }

        [XmlAttribute("programbits")]
        public SoftwareArchitecture ProgramBits { get; set; }

        [XmlAttribute("processorcount")]
        public int ProcessorCount { get; set; }

        /// <summary>
        /// Because this constructor is private, outside code cannot make an empty instance and has
        /// to go through GetInfos.
        /// </summary>
        private OSInfo()
        {
        }

        /// <summary>
        /// Each call builds a new object from the current OSHelperProxy values and
        /// Environment.ProcessorCount, so two calls may give different results.
        /// </summary>
        public static OSInfo GetInfos()
        {
            return new OSInfo
            {
                Version = OSHelperProxy.SystemVersion,
                Name = OSHelperProxy.Name,
                Edition = OSHelperProxy.Edition,
                ServicePack = OSHelperProxy.ServicePack,
                ProcessorBits = OSHelperProxy.ProcessorBits,
                ProgramBits = OSHelperProxy.ProgramBits,
                ProcessorCount = Environment.ProcessorCount
            };
        }
    }
}
