/*
 * Exception type whose only behavior is wrapping: the cause's message becomes this exception's
 * message and the cause becomes InnerException, so the cause must be non-null.
 */
using System;
using System.Runtime.Serialization;

namespace GarroTia.RemotingSharedLib.Business.Exceptions
{
    [Serializable]
    public class PowerVerificationException : Exception
    {
        public PowerVerificationException(Exception cause) : base(cause.Message, cause) { }

        public PowerVerificationException()
        {
        }

        public PowerVerificationException(SerializationInfo info, StreamingContext context)
        {
        }
    }
}
