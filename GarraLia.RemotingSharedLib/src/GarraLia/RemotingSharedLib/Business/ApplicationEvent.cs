/*
 * Holds one application event for XML as an "Event" element: the message is its text, and type,
 * severity, timestamp, save set name and Id and report Id are attributes. The constructor takes
 * the time from TimeService, and the Timestamp setter converts any assigned value to UTC.
 */
using System;
using System.Globalization;
using GarraLia.RemotingSharedLib.Service;
using System.Xml.Serialization;
using System.ComponentModel;

namespace GarraLia.RemotingSharedLib.Business
{
	[Serializable]
	[XmlRoot("Event")]
	public class ApplicationEvent
	{
		private DateTime _timestamp;

		public ApplicationEvent()
		{
			_timestamp = TimeService.UtcNow;
		}

		[XmlAttribute("Type")]
		public ApplicationEventType EventType { get; set; }

		[XmlAttribute("Severity")]
		public ApplicationEventSeverity Severity { get; set; }

		[XmlText]
		public string Message { get; set; }

		[XmlAttribute]
		public DateTime Timestamp
		{
			get { return _timestamp; }
			// ToUniversalTime treats an Unspecified Kind as local time and leaves a Utc value
			// unchanged.
			set { _timestamp = value.ToUniversalTime(); }
		}

		[XmlAttribute]
		public string SaveSetName { get; set; }

		[XmlAttribute]
		public string ReportId { get; set; }

		[XmlIgnore]
		public long? SaveSetId { get; set; }

		[XmlAttribute("SaveSetId")]
		[Browsable(false)]
		[EditorBrowsable(EditorBrowsableState.Never)]
		public string SerializableSaveSetId
		{
			get { return SaveSetId.HasValue ? SaveSetId.Value.ToString(CultureInfo.InvariantCulture) : string.Empty; }
			// Empty or missing gives null and "42" gives 42; text that is not a number makes
			// long.Parse throw.
			set { SaveSetId = string.IsNullOrEmpty (value) ? null : (long?) long.Parse (value); }
		}

		public bool ShouldSerializeSaveSetName ()
		{
			return !string.IsNullOrEmpty (SaveSetName);
		}

		public bool ShouldSerializeSaveMessage ()
		{
			return !string.IsNullOrEmpty (Message);
		}

		public bool ShouldSerializeReportId ()
		{
			return !string.IsNullOrEmpty (ReportId);
		}

		public bool ShouldSerializeSaveSetId ()
		{
			return SaveSetId.HasValue;
		}
	}
}
