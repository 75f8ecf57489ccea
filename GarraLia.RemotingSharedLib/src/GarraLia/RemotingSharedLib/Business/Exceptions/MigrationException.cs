/*
 * Exception type that, besides a message and an inner exception, can carry a save set name and a
 * from-version and to-version string describing the operation that failed.
 */
using System;
using System.Runtime.Serialization;

namespace GarraLia.RemotingSharedLib.Business.Exceptions
{
    [Serializable]
    public class MigrationException : Exception
    {
        public MigrationException()
        {
        }

        public MigrationException(Exception cause) : base(cause.Message, cause)
        {
        }

        public MigrationException(string message) : base(message)
        {
        }

        public MigrationException(string message, Exception cause) : base(message, cause)
        {
        }

        /// <summary>
        /// Only this constructor fills SaveSetName, VersionFrom and VersionTo. Every other
        /// constructor, the serialization one included, leaves all three null, so readers must
        /// handle null.
        /// </summary>
        public MigrationException(string message, string saveSetName, string versionFrom, string versionTo,
            Exception cause) : base(message, cause)
        {
            SaveSetName = saveSetName;
            VersionFrom = versionFrom;
            VersionTo = versionTo;
        }

        public MigrationException(SerializationInfo info, StreamingContext context) : base(info, context)
        {
        }

        public string SaveSetName { get; private set; }
        public string VersionFrom { get; private set; }
        public string VersionTo { get; private set; }
    }
}
