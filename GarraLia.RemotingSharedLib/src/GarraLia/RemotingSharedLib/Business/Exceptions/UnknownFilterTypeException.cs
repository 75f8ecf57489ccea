/*
 * Serializable exception, spelled UnKnownFilterTypeException in code, that either stands alone or
 * wraps a cause and reuses its message.
 */
using System;
using System.Runtime.Serialization;

namespace GarraLia.RemotingSharedLib.Business.Exceptions
{
    [Serializable()]
    public class UnKnownFilterTypeException : Exception
    {
        public UnKnownFilterTypeException(Exception cause) : base(cause.Message, cause) { }

        public UnKnownFilterTypeException() : base() { }

        public UnKnownFilterTypeException(SerializationInfo info, StreamingContext context) : base(info, context) { }
    }
}
