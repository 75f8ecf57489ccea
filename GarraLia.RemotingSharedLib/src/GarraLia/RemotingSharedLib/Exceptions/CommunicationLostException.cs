/*
 * Serializable exception with no fields beyond the base message and inner cause, so instances are
 * restored through the base SerializationInfo constructor.
 */
using System;
using System.Runtime.Serialization;


namespace GarraLia.RemotingSharedLib.Exceptions
{
    [Serializable]
	public class CommunicationLostException : Exception 
	{	
		public CommunicationLostException()
		{			
		}
 
		// Serialization ctor
		public CommunicationLostException(SerializationInfo info, StreamingContext context)
			: base(info, context) {  }
 
		public CommunicationLostException(string message, Exception cause) : base(message, cause) {  }
		/// <summary>
		/// Requires a non-null cause, whose message becomes this exception's message.
		/// </summary>
		public CommunicationLostException(Exception cause) : this(cause.Message, cause) {  }
		public CommunicationLostException(string message) : base(message) { }
	}
}
