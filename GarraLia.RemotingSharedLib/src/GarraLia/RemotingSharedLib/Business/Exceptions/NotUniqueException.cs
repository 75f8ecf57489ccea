/*
 * Serializable exception with no message or cause; its second constructor is used when it is
 * deserialized.
 */
using System;
using System.Runtime.Serialization;

namespace GarraLia.RemotingSharedLib.Business.Exceptions
{
    [Serializable]
    public class NotUniqueException : Exception
    {
        public NotUniqueException() : base() { }

        public NotUniqueException(SerializationInfo info, StreamingContext context) : base(info, context)
        { }
    }
}
