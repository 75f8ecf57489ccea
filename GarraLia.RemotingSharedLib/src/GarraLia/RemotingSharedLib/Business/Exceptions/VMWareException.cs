/*
 * Exception type that can carry either a Vix error code or a web request status alongside its
 * message; each constructor sets at most one of the two.
 */
using System;
using System.Net;
using System.Runtime.Serialization;

namespace GarraLia.RemotingSharedLib.Business.Exceptions
{
    [Serializable]
    public class VMWareException : Exception
    {
        /// <summary>
        /// Stays 0 unless the message-and-int constructor is used.
        /// </summary>
        public int VixErrorCode { get; }
        /// <summary>
        /// Defaults to WebExceptionStatus.Success, the enum's zero value, unless the
        /// message-and-status constructor is used.
        /// </summary>
        public WebExceptionStatus Status { get; }

        public VMWareException() : base()
        {
        }

        public VMWareException(string message) : base(message)
        {
        }

        public VMWareException(string message, WebExceptionStatus webExceptionStatus) : base(message)
        {
            Status = webExceptionStatus;
        }

        public VMWareException(string message, int errorCode) : base(message)
        {
            VixErrorCode = errorCode;
        }

        public VMWareException(SerializationInfo info, StreamingContext context) : base(info, context)
        {
        }
    }
}
