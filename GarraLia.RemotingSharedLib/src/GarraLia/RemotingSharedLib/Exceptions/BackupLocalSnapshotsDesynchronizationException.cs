/*
 * Exception type carrying only a message; both constructors pass straight to Exception and add no
 * data or behaviour of their own.
 */
using System;

namespace GarraLia.RemotingSharedLib.Exceptions
{
    public class BackupLocalSnapshotsDesynchronizationException : Exception
    {
        public BackupLocalSnapshotsDesynchronizationException()
        {
        }

        public BackupLocalSnapshotsDesynchronizationException(string message)
            : base(message)
        {
        }
    }
}
