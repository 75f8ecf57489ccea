/*
 * Serializable exception with no message or cause; besides the empty constructor it has only the
 * one used to rebuild it during deserialization.
 */
using System;

namespace GarraLia.RemotingSharedLib.Business.Exceptions
{
    [Serializable()]
    public class SuspendedAccountException : Exception
    {
        public SuspendedAccountException() : base() { }

        public SuspendedAccountException(System.Runtime.Serialization.SerializationInfo info, System.Runtime.Serialization.StreamingContext context) : base(info, context)
        {
        }
    }
}
