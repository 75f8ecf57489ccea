/*
 * Exception type that can wrap another: given a cause, it copies the cause's message and keeps the
 * cause as InnerException, so the cause must not be null.
 */
using System;
using System.Runtime.Serialization;

namespace GarroTia.RemotingSharedLib.Business.Exceptions
{
    [Serializable]
    public class ReportNotFoundException : Exception
    {
        public ReportNotFoundException(Exception cause) : base(cause.Message, cause) { }

        public ReportNotFoundException()
        {
        }

        public ReportNotFoundException(SerializationInfo info, StreamingContext context)
        {
        }
    }
}
