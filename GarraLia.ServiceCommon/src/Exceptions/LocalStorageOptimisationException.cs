/*
 * Wraps a cause, reusing its message and keeping it as the inner exception; ExceptionDefinition
 * gives it no branch, so it reaches the fatal fallback.
 */
using System;

namespace GarraLia.ServiceCommon.Exceptions
{
    [Serializable]
    public class LocalStorageOptimisationException : Exception
    {
        public LocalStorageOptimisationException(Exception cause) : base(cause.Message, cause)
        {

        }

        public LocalStorageOptimisationException()
        {

        }
    }
}
