/*
 * Serializable exception with the four conventional constructors; the serialization one is
 * protected, so only deserialization and subclasses can call it.
 */
using System;
using System.Runtime.Serialization;

namespace GarraLia.RemotingSharedLib.Exceptions
{
    [Serializable()]
    public class SoftVersionException : System.Exception
    {
        public SoftVersionException() : base() { }

        public SoftVersionException(string message) : base(message) { }

        public SoftVersionException(string message, System.Exception inner) : base(message, inner) { }

        protected SoftVersionException(SerializationInfo info, StreamingContext context) : base(info, context) { }
    }
}
