/*
 * Serializable record of a user command and its screen, stored as XML attributes; Timestamp
 * defaults to the creation time, and any assigned value is converted to UTC.
 */
using System;
using System.Xml.Serialization;
using GarroTia.RemotingSharedLib.Service;

namespace GarroTia.RemotingSharedLib.Business
{
    [Serializable]
    [XmlRoot("UserCommands")]
    public class UserCommand
    {
        private DateTime _timestamp;

        public UserCommand()
        {
            _timestamp = TimeService.UtcNow;
        }

        [XmlAttribute]
        public DateTime Timestamp
        {
            get { return _timestamp; }
            // ToUniversalTime treats a value of unspecified kind as local time.
            set { _timestamp = value.ToUniversalTime(); }
        }

        [XmlAttribute]
        public string CommandName { get; set; }

        [XmlAttribute]
        public string ScreenName { get; set; }
    }
}
