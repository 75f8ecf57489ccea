/*
 * Serializable exception holding only a message and optional inner cause; its serialization
 * constructor passes stored state straight to the base class.
 */
using System;
using System.Runtime.Serialization;

namespace GarraLia.RemotingSharedLib.Exceptions
{
    [Serializable]
    public class ControlStationUpdateException : Exception
    {
        public ControlStationUpdateException()
        {
        }

        public ControlStationUpdateException(SerializationInfo info, StreamingContext context) : base(info, context)
        {
        }

        public ControlStationUpdateException(string message, Exception cause) : base(message, cause) { }
        /// <summary>
        /// Takes its message from the cause, which therefore must not be null.
        /// </summary>
        public ControlStationUpdateException(Exception cause) : this(cause.Message, cause) { }
        public ControlStationUpdateException(string message) : base(message) { }
    }
}
