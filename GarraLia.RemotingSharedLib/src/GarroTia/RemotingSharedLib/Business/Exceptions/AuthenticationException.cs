/*
 * Exception with no extra state. Its serialization constructor hands the stored state to the base
 * Exception, so the message and data carry over.
 */
using System;
using System.Runtime.Serialization;

namespace GarroTia.RemotingSharedLib.Business.Exceptions
{
    [Serializable]
    public class AuthenticationException : Exception
    {
        public AuthenticationException()
        {
        }

        public AuthenticationException(SerializationInfo info, StreamingContext context) : base(info, context)
        {
        }
    }
}
