/*
 * Exception type with no members of its own and no constructor that takes a message or a cause.
 */
using System;
using System.Runtime.Serialization;

namespace GarroTia.RemotingSharedLib.Business.Exceptions
{
    [Serializable]
    public class NotUniqueException : Exception
    {
        public NotUniqueException()
        {
        }
        public NotUniqueException(SerializationInfo info, StreamingContext context)
        {
        }
    }
}
