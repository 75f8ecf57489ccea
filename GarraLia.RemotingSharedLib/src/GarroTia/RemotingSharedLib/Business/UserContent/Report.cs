/*
 * Serializable report settings: a frequency, an option and a mail address, each kept as a string
 * and written as an XML attribute.
 */
using System;
using System.Xml.Serialization;

namespace GarroTia.RemotingSharedLib.Business.UserContent
{
    [Serializable]
    public class Report
    {
        [XmlAttribute(AttributeName = "frequency")]
        public string ReportFrequency { get; set; }

        [XmlAttribute(AttributeName = "option")]
        public string ReportOption { get; set; }

        [XmlAttribute(AttributeName = "mailAddress")]
        public string ReportMailAddress { get; set; }
    }
}
