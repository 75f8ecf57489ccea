/*
 * Serializable exception that adds no state of its own, only a message and an optional inner
 * cause; the SerializationInfo constructor rebuilds it on deserialization.
 */
using System;
using System.Runtime.Serialization;

namespace GarraLia.RemotingSharedLib.Exceptions
{
	[Serializable]
	public class BackupLocalDrivePathNotFoundException :Exception 
	{
		public BackupLocalDrivePathNotFoundException()
		{
		}

 
		// Serialization ctor
		public BackupLocalDrivePathNotFoundException(SerializationInfo info, StreamingContext context)
			: base(info, context) {  }
 
		public BackupLocalDrivePathNotFoundException(string message, Exception cause) : base(message, cause) {  }
		/// <summary>
		/// Reuses the cause's message as its own, so cause must be non-null.
		/// </summary>
		public BackupLocalDrivePathNotFoundException(Exception cause) : this(cause.Message, cause) {  }
		public BackupLocalDrivePathNotFoundException(string message) : base(message) { }
	}
}
