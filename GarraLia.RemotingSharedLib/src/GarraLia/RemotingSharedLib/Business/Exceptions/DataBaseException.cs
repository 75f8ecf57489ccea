/*
 * Wraps failures in a single exception type that can keep the original error as its inner
 * exception.
 */
using System;
using System.Runtime.Serialization;

namespace GarraLia.RemotingSharedLib.Business.Exceptions
{
    [Serializable]
    public class DataBaseException : Exception
    {
        public DataBaseException()
        {
        }
        /// <summary>
        /// Copies the cause's message, so cause must not be null: cause.Message is read before the
        /// base constructor runs.
        /// </summary>
        public DataBaseException(Exception cause) : base(cause.Message, cause)
        {
        }
        public DataBaseException(string message) : base(message)
        {
        }
        public DataBaseException(string message, Exception cause) : base(message, cause)
        {
        }

        public DataBaseException(SerializationInfo info, StreamingContext context) : base(info, context)
        {
        }
    }
}
