/*
 * Exception type with empty, message, wrapped-exception and combined constructors.
 */
using System;

namespace GarraLia.RemotingSharedLib.Business.Exceptions
{
    [Serializable]
    public class RestoreException : Exception
    {
        public RestoreException()
        {
        }

        public RestoreException(string message) : base(message)
        {
        }

        /// <summary>
        /// Takes ex's message and keeps ex as the inner exception, so ex must be non-null.
        /// </summary>
        public RestoreException(Exception ex) : base(ex.Message, ex)
        {
        }

        public RestoreException(string message, Exception innerException) : base(message, innerException)
        {
        }
    }
}
