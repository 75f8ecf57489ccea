/*
 * Exception with no extra state. The wrapping constructor copies the cause's message and keeps the
 * cause as InnerException, so the cause must be non-null.
 */
using System;
using System.Runtime.Serialization;

namespace GarroTia.RemotingSharedLib.Business.Exceptions
{
    [Serializable]
    public class ComputerVerificationException : Exception
    {
        public ComputerVerificationException(Exception cause) : base(cause.Message, cause) { }

        public ComputerVerificationException()
        {
        }

        public ComputerVerificationException(SerializationInfo info, StreamingContext context)
        {
        }
    }
}
