/*
 * Serializable exception that can wrap a cause and reuse its message; a null cause throws
 * NullReferenceException when the message is read.
 */
using System;
using System.Runtime.Serialization;

namespace GarraLia.RemotingSharedLib.Business.Exceptions
{
    [Serializable()]
    public class PlanificationException : Exception
    {
        public PlanificationException(Exception cause) : base(cause.Message, cause) { }

        public PlanificationException() : base() { }

        public PlanificationException(SerializationInfo info, StreamingContext context) : base(info, context) { }
    }
}
