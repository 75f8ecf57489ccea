/*
 * Defines a serializable exception for file-system I/O failures, with constructors taking a
 * message, a wrapped exception, or both.
 */
using System;
using System.Runtime.Serialization;

namespace GarroTia.RemotingSharedLib.Business.Exceptions
{
    [Serializable]
    public class IOFileSystemException : Exception
    {
        public IOFileSystemException()
            : base()
        {

        }

        public IOFileSystemException(string message)
            : base(message)
        {

        }

        /// <summary>
        /// Reuses the wrapped exception's message and keeps it as the inner exception, so ex must
        /// not be null.
        /// </summary>
        public IOFileSystemException(Exception ex)
            : base(ex.Message, ex)
        {

        }

        public IOFileSystemException(string message, Exception innerException)
            : base(message, innerException)
        {

        }

        public IOFileSystemException(SerializationInfo info, StreamingContext context)
            : base()
        {

        }
    }
}
