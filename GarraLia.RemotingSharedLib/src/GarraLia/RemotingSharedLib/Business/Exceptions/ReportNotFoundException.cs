/*
 * Serializable exception that is either empty or wraps a cause; it copies the cause's message and
 * keeps the cause as InnerException, so the original stack trace survives.
 */
using System;
using System.Runtime.Serialization;

namespace GarraLia.RemotingSharedLib.Business.Exceptions
{
    [Serializable()]
    public class ReportNotFoundException : Exception
    {
        public ReportNotFoundException(Exception cause)
            : base(cause.Message, cause) { }

        public ReportNotFoundException() : base() { }

        public ReportNotFoundException(System.Runtime.Serialization.SerializationInfo info, System.Runtime.Serialization.StreamingContext context) : base(info, context)
        {
        }
    }
}
