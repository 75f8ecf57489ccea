using System;
using System.Xml.Serialization;
using GarraLia.RemotingSharedLib.Service;

namespace GarraLia.RemotingSharedLib.Business
{
	/// <summary>
	/// A user command logged with its time of issue.
	/// </summary>
	[Serializable]
	[XmlRoot("UserCommands")]
	public class UserCommand
	{
		private DateTime _timestamp;

		public UserCommand()
		{
			// Set from TimeService rather than DateTime directly, so the clock stays swappable.
			_timestamp = TimeService.UtcNow;
		}

		#region Properties

		/// <summary>
		///     Timestamp indicating when the command was issued
		/// </summary>
		[XmlAttribute]
		public DateTime Timestamp
		{
			get
			{
				return _timestamp;
			}

			set
			{
				// Any value passed in is stored as UTC. A value of Unspecified kind is treated as
				// local time for the conversion.
				_timestamp = value.ToUniversalTime();
			}
		}

		/// <summary>
		///     Command Class Name
		/// </summary>
		[XmlAttribute]
		public string CommandName
		{
			get;
			set;
		}

		/// <summary>
		///     Originating screen.
		/// </summary>
		[XmlAttribute]
		public string ScreenName
		{
			get;
			set;
		}

		#endregion
	}
}
