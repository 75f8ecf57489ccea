/*
 * Serializable exception adding nothing to Exception; besides empty, message and
 * message-with-cause forms it accepts a bare cause, which must be non-null because its message is
 * copied.
 */
using System;
using System.Runtime.Serialization;

namespace GarraLia.RemotingSharedLib.Exceptions
{
	[Serializable]
	public class SuspendedSaveSetException :Exception
	{
		public SuspendedSaveSetException()
		{				
		}
 
		// Serialization ctor
		public SuspendedSaveSetException(SerializationInfo info, StreamingContext context)
			: base(info, context) {  }
 
		public SuspendedSaveSetException(string message, Exception cause) : base(message, cause) {  }
		public SuspendedSaveSetException(Exception cause) : this(cause.Message, cause) {  }
		public SuspendedSaveSetException(string message) : base(message) { }
	}
}
