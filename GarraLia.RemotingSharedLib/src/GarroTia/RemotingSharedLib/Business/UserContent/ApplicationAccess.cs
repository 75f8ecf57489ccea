/*
 * Serializable flag and password pair, written as XML attributes under the property names, that
 * tells whether an access password is used.
 */
using System;
using System.Xml.Serialization;

namespace GarroTia.RemotingSharedLib.Business.UserContent
{
    [Serializable]
    public class ApplicationAccess
    {
        #region Serialized properties

        [XmlAttribute(AttributeName = "UseAccessPassword")]
        public bool UseAccessPassword { get; set; }

        [XmlAttribute(AttributeName = "AccessPassword")]
        public string AccessPassword { get; set; }
        #endregion
    }
}
