/*
 * Exception carrying the NtfsUsnJournal return code that made a change journal operation fail; no
 * message is set.
 */
using System;

namespace GarroTia.IOSystem.NtfsChangeJournal
{
    public class ChangeJournalException : Exception
    {
        public ChangeJournalException(NtfsUsnJournal.UsnJournalReturnCode error)
        {
            Error = error;
        }

        public NtfsUsnJournal.UsnJournalReturnCode Error { get; }
    }
}
