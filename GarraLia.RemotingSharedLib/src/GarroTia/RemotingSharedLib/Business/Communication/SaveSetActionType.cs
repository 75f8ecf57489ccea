/*
 * Defines the XML-serializable Info element, in a fixed XML namespace, that carries the synchro,
 * log, database and UserCommandTracking flags and an oldestReportUuid string as attributes. Each
 * property only passes through to its private field with no checks, so any flag left unset
 * serializes as false and a null oldestReportUuid is left out.
 */
using System;
using System.Xml.Serialization;


namespace GarroTia.RemotingSharedLib.Business.Communication{
    /// <summary>
    /// nfoType complex type.
    /// </summary>
    [Serializable] [XmlType(Namespace = "http://www.vendor.example/jumbo-dav/info")]
    [XmlRoot("Info", Namespace = "http://www.vendor.example/jumbo-dav/info", IsNullable = false)]
    public class SaveSetActionType
    {
        /// <remarks/>
        private bool _synchro;
        /// <remarks/>
        private bool _log;
        /// <remarks/>
        private bool _database;
        /// <remarks/>
        private string _oldestReportUuid;
        
        /// <remarks/>
        private bool _userCommandTracking;
        /// <remarks/>
        [XmlAttributeAttribute()]
        public bool synchro
        {
            // None of these properties sets an explicit attribute name, so renaming one changes
            // the attribute name in the XML.
            get { return _synchro; }
            set { _synchro = value; }
        }
        /// <remarks/>
        [XmlAttributeAttribute()]
        public bool log
        {
            get { return _log; }
            set { _log = value; }
        }
        /// <remarks/>
        [XmlAttributeAttribute()]
        public bool database
        {
            get { return _database; }
            set { _database = value; }
        }
        /// <remarks/>
        [XmlAttributeAttribute()]
        public string oldestReportUuid {
            get { return _oldestReportUuid; }
            set { _oldestReportUuid = value; }
        }
        /// <remarks/>
        [XmlAttributeAttribute()]
        public bool UserCommandTracking
        {
            get { return _userCommandTracking; }
            set { _userCommandTracking = value; }
        }
    }

}
