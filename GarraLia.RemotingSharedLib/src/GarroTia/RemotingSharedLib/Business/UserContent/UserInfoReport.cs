/*
 * XML root "UserInfo", in its own namespace, wrapping one Report element with the report settings.
 */
using System;
using System.Xml;
using System.Xml.Serialization;

namespace GarroTia.RemotingSharedLib.Business.UserContent
{
    [Serializable()]
    [XmlRoot(ElementName = "UserInfo", Namespace = "http://www.vendor.example/jumbo-dav/user-info")]
    public class UserInfoReport
    {
        [XmlElement(ElementName = "Report")]
        public Report Report { get; set; }
    }
}
