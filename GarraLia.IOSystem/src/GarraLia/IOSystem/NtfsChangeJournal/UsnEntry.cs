using System;
using System.IO;
using System.Text;
using GarraLia.ServiceCommon.SystemIO;

namespace GarraLia.IOSystem.NtfsChangeJournal
{
    /// <summary>
    /// One change journal record (USN_RECORD_V2 layout) and the change it stands for. A rename comes
    /// as two records, the old name then the new one; CombineRenameEvent folds the second into the first.
    /// </summary>
    public class UsnEntry
    {
        private const uint FileAttributeDirectory = 0x10;

        public UsnEntry(byte[] record)
        {
            RecordLength = BitConverter.ToInt32(record, 0);
            FileReferenceNumber = BitConverter.ToUInt64(record, 8);
            ParentFileReferenceNumber = BitConverter.ToUInt64(record, 16);
            USN = BitConverter.ToInt64(record, 24);
            Reason = (USN_REASON)BitConverter.ToUInt32(record, 40);
            FileAttributes = BitConverter.ToUInt32(record, 52);
            int nameLength = BitConverter.ToUInt16(record, 56);
            int nameOffset = BitConverter.ToUInt16(record, 58);
            if (nameOffset + nameLength > record.Length)
                throw new InvalidDataException("Invalid USN record");
            Name = Encoding.Unicode.GetString(record, nameOffset, nameLength);

            // The old-name record of a rename carries the former name and folder.
            if (Reason.HasFlag(USN_REASON.RENAME_OLD_NAME))
            {
                OldName = Name;
                OldParentFileReferenceNumber = ParentFileReferenceNumber;
            }
        }

        public int RecordLength { get; }
        public long USN { get; private set; }
        public ulong FileReferenceNumber { get; }
        public ulong ParentFileReferenceNumber { get; set; }
        public ulong OldParentFileReferenceNumber { get; set; }
        public USN_REASON Reason { get; private set; }
        public uint FileAttributes { get; }
        public string Name { get; set; }
        public string OldName { get; set; }

        public bool IsFolder => (FileAttributes & FileAttributeDirectory) != 0;

        /// <summary>
        /// Delete wins over create, create over rename, rename over content or attribute changes.
        /// </summary>
        public ChangeJournalEvent Type
        {
            get
            {
                if (Reason.HasFlag(USN_REASON.FILE_DELETE)) return ChangeJournalEvent.Deleted;
                if (Reason.HasFlag(USN_REASON.FILE_CREATE)) return ChangeJournalEvent.Created;
                if ((Reason & (USN_REASON.RENAME_OLD_NAME | USN_REASON.RENAME_NEW_NAME)) != 0) return ChangeJournalEvent.Renamed;
                if ((Reason & (USN_REASON.DATA_OVERWRITE | USN_REASON.DATA_EXTEND | USN_REASON.DATA_TRUNCATION |
                               USN_REASON.BASIC_INFO_CHANGE | USN_REASON.OBJECT_ID_CHANGE)) != 0) return ChangeJournalEvent.Modified;
                return ChangeJournalEvent.Unknown;
            }
        }

        /// <summary>
        /// Takes the new name and folder of the second record of a rename. Returns false when this
        /// entry does not wait for a new name or the other record does not bring one.
        /// </summary>
        public bool CombineRenameEvent(UsnEntry newNameEntry)
        {
            if (OldName == null || !newNameEntry.Reason.HasFlag(USN_REASON.RENAME_NEW_NAME))
                return false;
            Name = newNameEntry.Name;
            ParentFileReferenceNumber = newNameEntry.ParentFileReferenceNumber;
            USN = newNameEntry.USN;
            Reason |= newNameEntry.Reason;
            return true;
        }
    }
}
