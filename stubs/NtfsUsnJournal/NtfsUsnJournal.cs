// Stand-in for NtfsUsnJournal and its Win32Api declarations: the wrapper of the NTFS change
// journal (USN journal) that is read through DeviceIoControl on a Windows volume handle. No NTFS
// change journal exists here, so every volume reports USN_JOURNAL_NOT_ACTIVE: UsnScanner.Init then
// fails and the backup falls back to a full scan, and no USN is stored before a snapshot.
using System;
using System.Collections.Generic;
using GarraLia.ServiceCommon.SystemIO;

namespace GarraLia.IOSystem.NtfsChangeJournal
{
    public static class Win32Api
    {
        /// <summary>The fields of the journal header (FSCTL_QUERY_USN_JOURNAL) that the code reads.</summary>
        public struct USN_JOURNAL_DATA
        {
            public ulong UsnJournalID;
            public long NextUsn;
            public long LowestValidUsn;
            public ulong MaximumSize;
            public ulong AllocationDelta;
        }
    }

    public class NtfsUsnJournal : IDisposable
    {
        public NtfsUsnJournal(string driveLetter)
        {
        }

        public UsnJournalReturnCode GetUsnJournalState(ref Win32Api.USN_JOURNAL_DATA journalState)
        {
            return UsnJournalReturnCode.USN_JOURNAL_NOT_ACTIVE;
        }

        public IEnumerable<UsnEntry> GetUsnJournalEntries(Win32Api.USN_JOURNAL_DATA journalState, USN_REASON reasonMask)
        {
            throw new ChangeJournalException(UsnJournalReturnCode.USN_JOURNAL_NOT_ACTIVE);
        }

        public UsnJournalReturnCode GetPathFromFileReference(ulong fileReferenceNumber, out string path)
        {
            path = null;
            return UsnJournalReturnCode.USN_JOURNAL_NOT_ACTIVE;
        }

        public void Dispose()
        {
        }
    }
}
