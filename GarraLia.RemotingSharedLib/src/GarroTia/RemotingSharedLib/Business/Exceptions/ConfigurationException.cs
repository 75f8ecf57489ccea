/*
 * Exception that carries only a message. The protected serialization constructor passes the stored
 * state to the base, so derived types can reuse it.
 */
using System;
using System.Runtime.Serialization;

namespace GarroTia.RemotingSharedLib.Business.Exceptions
{
    [Serializable]
    public class ConfigurationException : Exception
    {
        public ConfigurationException() { }
        public ConfigurationException(String message)
            : base(message) { }
        protected ConfigurationException(SerializationInfo info, StreamingContext context)
            : base(info, context) { }
    }
}
