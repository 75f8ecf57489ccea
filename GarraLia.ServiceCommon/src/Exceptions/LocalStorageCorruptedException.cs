/*
 * Wraps a cause and reuses its message; ExceptionDefinition treats it as fatal and reports
 * StorageSafeSetCorrupted.
 */
using System;

namespace GarraLia.ServiceCommon.Exceptions
{
    [Serializable]
    public class LocalStorageCorruptedException : Exception
    {
        public LocalStorageCorruptedException(Exception cause) :base(cause.Message,cause)
        {

        }

        public LocalStorageCorruptedException()
        {

        }
    }
}
