/*
 * Exception with no Serializable attribute, no serialization constructor and no parameterless
 * constructor, so every instance needs a message or a cause.
 */
using System;

namespace GarraLia.RemotingSharedLib.Exceptions
{
	public class PauseTimeOutException : Exception 
	{				
		public PauseTimeOutException(string message, Exception cause) : base(message, cause) {  }
		public PauseTimeOutException(Exception cause) : this(cause.Message, cause) {  }
        public PauseTimeOutException(string message) : base(message) { }
    }
}
