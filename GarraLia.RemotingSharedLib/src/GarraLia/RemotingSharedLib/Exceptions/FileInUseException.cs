/*
 * Serializable exception built from a message or from a cause, whose message it reuses while
 * keeping the cause as inner exception; the protected constructor supports deserialization.
 */
using System;
using System.Runtime.Serialization;

namespace GarraLia.RemotingSharedLib.Exceptions
{
    [Serializable]
    public class FileInUseException : Exception
    {
        public FileInUseException(Exception cause)
            : base(cause.Message, cause)
        {
        }

        public FileInUseException(string message) : base(message)
        {
        }

        protected FileInUseException(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
        }
    }
}
