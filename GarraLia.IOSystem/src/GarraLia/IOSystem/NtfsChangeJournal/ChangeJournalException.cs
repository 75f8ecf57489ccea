/*
 * Exception that carries a UsnJournalReturnCode in Error, so a catch block can branch on the code
 * passed in.
 */
using System;
using GarraLia.ServiceCommon.SystemIO;

namespace GarraLia.IOSystem.NtfsChangeJournal
{
    public class ChangeJournalException : Exception
    {
        public UsnJournalReturnCode Error { get; }

        public ChangeJournalException(UsnJournalReturnCode error)
        {
            Error = error;
        }
    }
}
