/*
 * XML-bound user profile access settings: a restricted-access flag, an administrator mail, a
 * profile and a password, with a static Load that reads them from an XmlDocument.
 */
using System;
using System.Xml;
using System.Xml.Serialization;

namespace GarroTia.RemotingSharedLib.Business.UserContent
{
    [Serializable()]
    [XmlRoot(ElementName = "userProfileAccess", Namespace="http://www.vendor.example/jumbo-dav/user-profile-access")]
    public class UserProfileAccess
    {
        [XmlAttribute(AttributeName = "isRestrictedAccess")]
        public bool IsRestrictedAccess { get; set; }

        [XmlAttribute(AttributeName = "mail")]
        public string AdministratorEmail { get; set; }

        [XmlAttribute(AttributeName = "profile")]
        public UserProfile Profile { get; set; }

        [XmlAttribute(AttributeName = "password")]
        public string Password { get; set; }

        public static UserProfileAccess Load(XmlDocument xmlDocument)
        {
          
            XmlSerializer xmlSerializer = new XmlSerializer(typeof(UserProfileAccess));
            UserProfileAccess newUserProfileAccess = null;
            // A document with no root yields null; otherwise the root must be named
            // userProfileAccess in the declared namespace, or XmlSerializer throws
            // InvalidOperationException.
            if (xmlDocument.DocumentElement != null)
            {
                newUserProfileAccess = xmlSerializer.Deserialize(new XmlNodeReader(xmlDocument.DocumentElement)) as UserProfileAccess;
            }
            return newUserProfileAccess;
        }
    }
}
