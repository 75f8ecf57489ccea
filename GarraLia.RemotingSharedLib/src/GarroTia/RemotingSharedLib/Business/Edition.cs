/*
 * Product editions. XML serialization writes Pro or Perso, while data-contract serialization
 * writes pro or perso.
 */
using System.Runtime.Serialization;
using System.Xml.Serialization;

namespace GarroTia.RemotingSharedLib.Business
{
    public enum Edition
    {
        [XmlEnum("Pro")]
        [EnumMember(Value = "pro")]
        Pro,
        [XmlEnum("Perso")]
        [EnumMember(Value = "perso")]
        Perso
    }
}
