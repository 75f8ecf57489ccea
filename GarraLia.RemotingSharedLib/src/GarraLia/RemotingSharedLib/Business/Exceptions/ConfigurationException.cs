/*
 * Serializable exception carrying an optional message; its protected serialization constructor
 * lets the runtime rebuild it, including in derived types.
 */
using System;
using System.Runtime.Serialization;

namespace GarraLia.RemotingSharedLib.Business.Exceptions
{
    [Serializable()]
    public class ConfigurationException : System.Exception
    {
        public ConfigurationException():base()
        { 
        }

        public ConfigurationException(string message)
            : base(message)
        { 
        }

        protected ConfigurationException(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
        }
    }
}
