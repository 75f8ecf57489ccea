/*
 * Defines a three-level authentication exception hierarchy. Invalid-proxy-credential failures
 * derive from invalid-credential failures, which derive from the general authentication failure,
 * so a handler that catches a base type also catches every subtype below it. When several catch
 * blocks are stacked, the more derived types must come first. The two derived types supply a
 * default message when none is passed.
 */
using System;
using System.Runtime.Serialization;

namespace GarraLia.RemotingSharedLib.Business.Exceptions
{
    [Serializable]
    public class AuthenticationException : Exception
    {
        public AuthenticationException()
        {
        }

        public AuthenticationException(string message, Exception inner = null) : base(message, inner)
        {
        }

        public AuthenticationException(SerializationInfo info, StreamingContext context) : base(info, context)
        {
        }
    }

    [Serializable]
    public class InvalidCredentialsException : AuthenticationException
    {
        /// <summary>
        /// Calling with no arguments yields the default message. The proxy subclass swaps in its
        /// own default by passing its message up through this constructor.
        /// </summary>
        public InvalidCredentialsException(string message = "Invalid username or password", Exception inner = null)
            : base(message, inner)
        {
        }

        protected InvalidCredentialsException(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
        }
    }

    [Serializable]
    public class InvalidProxyCredentialsException : InvalidCredentialsException
    {
        public InvalidProxyCredentialsException(string message = "Proxy: invalid username or password", Exception inner = null)
            : base(message, inner)
        {
        }

        protected InvalidProxyCredentialsException(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
        }
    }
}
