/*
 * Says how a report was produced, with the same lowercase string for XML and data contract
 * serialisation; Manual is written as "manuel".
 */
using System.Runtime.Serialization;
using System.Xml.Serialization;

namespace GarroTia.RemotingSharedLib.Business
{
    [DataContract]
    public enum ReportMethod
    {
        [XmlEnum("manuel")]
        [EnumMember(Value = "manuel")]
        Manual,
        [XmlEnum("auto")]
        [EnumMember(Value = "auto")]
        Auto,
        [XmlEnum("deletion")]
        [EnumMember(Value = "deletion")]
        Deletion,
        [XmlEnum("partial")]
        [EnumMember(Value = "partial")]
        Partial
    }
}
