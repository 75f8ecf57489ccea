/*
 * Serializable exception with no members of its own; deserialization uses the public
 * SerializationInfo constructor, which restores message and cause in the base class.
 */
using System;
using System.Runtime.Serialization;

namespace GarraLia.RemotingSharedLib.Exceptions
{
    [Serializable]
    public class MaintenanceException : Exception
    {
        public MaintenanceException()
        {
        }

        public MaintenanceException(SerializationInfo info, StreamingContext context) : base(info, context)
        {
        }

        public MaintenanceException(string message, Exception cause) : base(message, cause) { }
        /// <summary>
        /// The cause supplies the message and must be non-null.
        /// </summary>
        public MaintenanceException(Exception cause) : this(cause.Message, cause) { }
        public MaintenanceException(string message) : base(message) { }
    }
}
