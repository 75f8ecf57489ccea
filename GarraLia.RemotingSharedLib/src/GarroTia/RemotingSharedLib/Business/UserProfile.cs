/*
 * User profile levels, written in XML as "Restricted" or "ADMIN".
 */
using System.Xml.Serialization;

namespace GarroTia.RemotingSharedLib.Business
{
    public enum UserProfile
    {
        [XmlEnum("Restricted")]
        Restricted,
        [XmlEnum("ADMIN")]
        Admin
    }
}
