/*
 * Serializable exception with no message, cause or extra data; it has only the empty constructor
 * and the deserialization constructor.
 */
using System;

namespace GarraLia.RemotingSharedLib.Business.Exceptions
{
    [Serializable]
    public class RansomwareException : Exception
    {
        public RansomwareException() : base() { }
        public RansomwareException(System.Runtime.Serialization.SerializationInfo info, System.Runtime.Serialization.StreamingContext context) : base(info, context)
        {
        }
    }
}
