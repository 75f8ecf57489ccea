/*
 * Serializable exception offering only an empty constructor and the deserialization constructor,
 * so direct throws carry no custom message or cause.
 */
using System;
using System.Runtime.Serialization;

namespace GarraLia.RemotingSharedLib.Exceptions
{
    [Serializable]
	public class UnsupportedFilesystemException : Exception
	{
		public UnsupportedFilesystemException()
		{		
		}
 
		// Serialization ctor
		public UnsupportedFilesystemException(SerializationInfo info, StreamingContext context)
			: base(info, context) {  }
    }
}
