/*
 * Exception type with no members of its own. Its public constructors accept no message and no
 * inner exception.
 */
using System;
using System.Runtime.Serialization;

namespace GarroTia.RemotingSharedLib.Business.Exceptions
{
    [Serializable]
    public class SuspendedAccountException : Exception
    {
        public SuspendedAccountException()
        {
        }

        public SuspendedAccountException(SerializationInfo info, StreamingContext context)
        {
        }
    }
}
