/*
 * Serializable exception without extra state; all five constructors forward to the base Exception,
 * one of them through the message-and-cause constructor.
 */
using System;
using System.Runtime.Serialization;

namespace GarraLia.RemotingSharedLib.Exceptions
{
	[Serializable]
	public class InvalidTempFolderException : Exception 
	{	
		public InvalidTempFolderException()
		{					
		}
 
		// Serialization ctor
		public InvalidTempFolderException(SerializationInfo info, StreamingContext context)
			: base(info, context) {  }
 
		public InvalidTempFolderException(string message, Exception cause) : base(message, cause) {  }
		/// <summary>
		/// Chains with cause.Message, so cause must be non-null.
		/// </summary>
		public InvalidTempFolderException(Exception cause) : this(cause.Message, cause) {  }
		public InvalidTempFolderException(string message) : base(message) { }
	}
}
