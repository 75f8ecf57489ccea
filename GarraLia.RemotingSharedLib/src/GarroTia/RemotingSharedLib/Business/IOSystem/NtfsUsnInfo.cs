/*
 * Serializable holder for a drive name, its USN journal id and next USN.
 */
using System;

namespace GarroTia.RemotingSharedLib.Business.IOSystem
{
    [Serializable]
    public class NtfsUsnInfo
    {
        public string DriveName;
        public ulong UsnJournalId;
        public long NextUsn;
    }
}
