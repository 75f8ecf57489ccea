/*
 * Exception type with no members of its own and no way to set a message or an inner exception.
 */
using System;
using System.Runtime.Serialization;

namespace GarroTia.RemotingSharedLib.Business.Exceptions
{
    [Serializable]
    public class RansomwareException : Exception
    {
        public RansomwareException()
        {
        }

        public RansomwareException(SerializationInfo info, StreamingContext context)
        {
        }
    }
}
