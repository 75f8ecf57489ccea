/*
 * Exception type that can wrap a cause, reusing its message and keeping it as InnerException. A
 * null cause throws before the base constructor runs.
 */
using System;
using System.Runtime.Serialization;

namespace GarroTia.RemotingSharedLib.Business.Exceptions
{
    [Serializable]
    public class UnKnownFilterTypeException : Exception
    {
        public UnKnownFilterTypeException(Exception cause) : base(cause.Message, cause) { }

        public UnKnownFilterTypeException()
        {
        }

        /// <summary>
        /// Serialized state is restored into the base exception.
        /// </summary>
        public UnKnownFilterTypeException(SerializationInfo info, StreamingContext context) : base(info, context)
        {
        }
    }
}
