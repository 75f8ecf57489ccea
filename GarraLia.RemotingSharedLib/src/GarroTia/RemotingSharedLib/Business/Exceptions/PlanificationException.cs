/*
 * Exception type with no extra state. The cause constructor reuses the cause's message and sets
 * the cause as InnerException, so a null cause throws NullReferenceException first.
 */
using System;
using System.Runtime.Serialization;

namespace GarroTia.RemotingSharedLib.Business.Exceptions
{
    [Serializable]
    public class PlanificationException : Exception
    {
        public PlanificationException(Exception cause) : base(cause.Message, cause) { }

        public PlanificationException()
        {
        }

        public PlanificationException(SerializationInfo info, StreamingContext context)
        {
        }
    }
}
