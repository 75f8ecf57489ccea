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

        /// <summary>
        /// Serialization data is ignored, so message and stack trace are not carried across.
        /// </summary>
        public AuthenticationException(SerializationInfo info, StreamingContext context)
        {
        }
    }
}
