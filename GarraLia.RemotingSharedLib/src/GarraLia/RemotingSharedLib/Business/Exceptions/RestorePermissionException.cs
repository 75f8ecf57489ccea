/*
 * Exception type with the same four constructors: none, message, wrapped exception, and message
 * with inner exception.
 */
using System;

namespace GarraLia.RemotingSharedLib.Business.Exceptions
{
    [Serializable]
    public class RestorePermissionException : Exception
    {
        public RestorePermissionException()
        {
        }

        public RestorePermissionException(string message) : base(message)
        {
        }

        /// <summary>
        /// Dereferences ex for its message before calling the base, so passing null throws
        /// NullReferenceException.
        /// </summary>
        public RestorePermissionException(Exception ex) : base(ex.Message, ex)
        {
        }

        public RestorePermissionException(string message, Exception innerException) : base(message, innerException)
        {
        }
    }
}
