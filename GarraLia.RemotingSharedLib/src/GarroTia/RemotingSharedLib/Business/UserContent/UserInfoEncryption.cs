/*
 * XML-serializable user data types and a marker attribute. UserInfoEncryption is written with the
 * type name UserInfo and wraps a single Encryption element. Person maps its first, last and full
 * name and its company to camel-case XML attributes.
 */
using System;
using System.Security.Cryptography;
using GarraLia.Localization;
using GarraLia.RemotingSharedLib.Business.UserContent;
using GarroTia.RemotingSharedLib.Service;

namespace GarroTia.RemotingSharedLib.Business.UserContent
{
    [Serializable]
    [System.Xml.Serialization.XmlType(TypeName = "UserInfo")]
    public class UserInfoEncryption
    {
        /// <summary>
        /// The element is named Encryption regardless of the property type's own XML name.
        /// </summary>
        [System.Xml.Serialization.XmlElement(ElementName = "Encryption")]
        public Encryption Encryption
        {
            get;
            set;
        }
    }

    [Serializable]
    public class Person
    {
        /// <summary>
        /// Attribute names are lower camel case, unlike the property names, so XML readers must use
        /// these spellings.
        /// </summary>
        [System.Xml.Serialization.XmlAttribute(AttributeName = "firstName")]
        public string FirstName { get; set; }

        [System.Xml.Serialization.XmlAttribute(AttributeName = "lastName")]
        public string LastName { get; set; }

        [System.Xml.Serialization.XmlAttribute(AttributeName = "fullName")]
        public string FullName { get; set; }

        [System.Xml.Serialization.XmlAttribute(AttributeName = "company")]
        public string Company { get; set; }
    }

    /// <summary>
    /// Marks a property with the name of a related info property. It is allowed only on properties,
    /// at most once each, and overriding members do not inherit it.
    /// </summary>
    [AttributeUsage(AttributeTargets.Property, AllowMultiple = false, Inherited = false)]
    public class XMLInfoAttribute : Attribute
    {
        public string InfoPropertyName { get; private set; }

        /// <summary>
        /// Stores the given name unchanged; the setter is private, so it cannot change after
        /// construction.
        /// </summary>
        public XMLInfoAttribute(string userinfoPropertyName)
        {
            InfoPropertyName = userinfoPropertyName;
        }
    }
}
