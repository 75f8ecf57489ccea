using System;
using NLog;

namespace GarraLia.Logger
{
    public class NLogFactory : ILogFactory
    {
        /// <summary>
        /// The logger is named by the full type name, for example "GarraLia.Logger.NLogFactory".
        /// </summary>
        public Object GetLogger(Type parentType)
        {
            return LogManager.GetLogger(parentType.FullName);
        }
    }
}
