/*
 * Exception type with constructors that take a message, a wrapped exception or both, plus the
 * serialization constructor.
 */
using System;
using System.Runtime.Serialization;

namespace GarraLia.RemotingSharedLib.Business.Exceptions
{
    [Serializable]
    public class DisconnectedSyncException : Exception
    {
        public DisconnectedSyncException(string message) : base(message)
        {
        }

        /// <summary>
        /// Reuses ex's message as its own and keeps ex as the inner exception; a null ex throws
        /// NullReferenceException here.
        /// </summary>
        public DisconnectedSyncException(Exception ex) : base(ex.Message, ex)
        {
        }

        public DisconnectedSyncException(string message, Exception innerException) : base(message, innerException)
        {
        }

        public DisconnectedSyncException(SerializationInfo info, StreamingContext context) : base(info, context)
        {
        }
    }
}
