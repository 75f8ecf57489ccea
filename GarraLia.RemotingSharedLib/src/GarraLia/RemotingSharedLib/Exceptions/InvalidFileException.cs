/*
 * Serializable exception that either wraps a cause, reusing its message and chaining it as inner
 * exception, or takes its own message; deserialization uses the protected constructor.
 */
using System;
using System.Runtime.Serialization;

namespace GarraLia.RemotingSharedLib.Exceptions
{
    [Serializable]
    public class InvalidFileException : Exception
    {
        public InvalidFileException(Exception cause)
            : base(cause.Message, cause)
        {
        }

        public InvalidFileException(string message) : base(message){}

        protected InvalidFileException(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
        }
    }
}
