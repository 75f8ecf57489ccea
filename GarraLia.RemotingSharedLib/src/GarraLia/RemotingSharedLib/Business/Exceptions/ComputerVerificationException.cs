/*
 * Serializable exception that can wrap a cause; it copies the cause's message and keeps the cause
 * as InnerException, and its serialization constructor lets it be rebuilt.
 */
using System;
using System.Runtime.Serialization;

namespace GarraLia.RemotingSharedLib.Business.Exceptions
{
    [Serializable()]
    public class ComputerVerificationException : Exception
    {
        public ComputerVerificationException(Exception cause) : base(cause.Message, cause) { }

        public ComputerVerificationException() : base() { }

        public ComputerVerificationException(System.Runtime.Serialization.SerializationInfo info, StreamingContext context) : base(info, context)
        {
        }
    }
}
