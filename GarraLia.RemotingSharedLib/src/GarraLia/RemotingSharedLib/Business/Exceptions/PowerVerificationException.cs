/*
 * Serializable exception that is either empty or wraps a cause, whose message it copies and which
 * it keeps as InnerException.
 */
using System;
using System.Runtime.Serialization;

namespace GarraLia.RemotingSharedLib.Business.Exceptions
{
    [Serializable()]
    public class PowerVerificationException : Exception
    {
        public PowerVerificationException(Exception cause) : base(cause.Message, cause) { }

        public PowerVerificationException() : base() { }

        public PowerVerificationException(System.Runtime.Serialization.SerializationInfo info, StreamingContext context) : base(info, context)
        {
        }
    }
}
