/*
 * Finds the USN where a live NTFS volume's journal and the journal captured in a volume snapshot
 * stop matching, so scanning after the snapshot can resume there. Both journals are read from the
 * same start USN and compared record by record in GetLastUsn. The snapshot journal is first
 * queried like a live volume. If that read or the live read fails, ReadVssUsn and ReadUsn parse
 * the snapshot's $J stream directly. Failures are reported as return codes rather than exceptions.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using GarroTia.RemotingSharedLib.Business.IOSystem;
using log4net;
using File = Alphaleonis.Win32.Filesystem.File;

namespace GarroTia.IOSystem.NtfsChangeJournal
{
    public class VssUsnJournal
    {
        private static readonly ILog Logger = LogManager.GetLogger("VssUsnJournal");
        private const string UsnJrnlMax = @"\$Extend\$UsnJrnl:$Max";
        private const string UsnJrnlJ = @"\$Extend\$UsnJrnl:$J";

        /// <summary>
        /// nextUsn is assigned with DriveName set before anything can fail. Only the live volume's
        /// journal ID is stored; the snapshot read reuses journalId, but that value is discarded.
        /// When no record is shared, NextUsn falls back to usnBefore. FileNotFoundException maps to
        /// ERROR_FILE_NOT_FOUND and any other exception to USN_JOURNAL_INVALID.
        /// </summary>
        public static NtfsUsnJournal.UsnJournalReturnCode GetNextUsn(string driveLetter, string snapshotDevice, long usnBefore, out NtfsUsnInfo nextUsn)
        {
            nextUsn = new NtfsUsnInfo {DriveName = driveLetter};
            try
            {
                List<Win32Api.UsnEntry> diskUsn;
                ulong journalId;
                var retval = ReadDiskUsn(driveLetter, usnBefore, out diskUsn, out journalId);
                nextUsn.UsnJournalId = journalId;
                // Short-circuiting skips the snapshot query when the live read failed, sending
                // control to the fallback.
                if (retval == NtfsUsnJournal.UsnJournalReturnCode.USN_JOURNAL_SUCCESS && ReadDiskUsn(snapshotDevice, usnBefore, out var vssUsn, out journalId) == NtfsUsnJournal.UsnJournalReturnCode.USN_JOURNAL_SUCCESS)
                {
                    var lastUsn = GetLastUsn(diskUsn, vssUsn);
                    nextUsn.NextUsn = lastUsn < 0 ? usnBefore : lastUsn;
                    Logger.Info($"USN after VSS for {driveLetter} is {nextUsn.NextUsn} (query journal mode)");
                }
                else
                {
                    // The fallback runs even if the disk read failed. In that case diskUsn is
                    // empty and the start USN is used as the resume point.
                    retval = ReadVssUsn(snapshotDevice + UsnJrnlJ, usnBefore, out vssUsn);
                    if (retval == NtfsUsnJournal.UsnJournalReturnCode.USN_JOURNAL_SUCCESS)
                    {
                        var lastUsn = GetLastUsn(diskUsn, vssUsn);
                        nextUsn.NextUsn = lastUsn < 0 ? usnBefore : lastUsn;
                        Logger.Info($"USN after VSS for {driveLetter} is {nextUsn.NextUsn} (read from $J stream). Dump last events in {UsnJrnlJ} :");
                        DumpLastEvents(vssUsn, 10);
                    }
                }
                return retval;
            }
            catch (FileNotFoundException)
            {
                return NtfsUsnJournal.UsnJournalReturnCode.ERROR_FILE_NOT_FOUND;
            }
            catch
            {
                return NtfsUsnJournal.UsnJournalReturnCode.USN_JOURNAL_INVALID;
            }
        }

        /// <summary>
        /// Walks both lists in step while USN, reason and file reference all match. The result is
        /// the USN just past the last shared record. Example: a match at USN 4096 with length 96
        /// gives 4192. If the first entries differ or either list is empty, -1 is returned so the
        /// caller resumes from the start USN.
        /// </summary>
        private static long GetLastUsn(List<Win32Api.UsnEntry> diskUsn, List<Win32Api.UsnEntry> vssUsn)
        {
            var lastIndex = 0;
            for (; lastIndex < Math.Min(diskUsn.Count, vssUsn.Count) &&
                   diskUsn[lastIndex].USN == vssUsn[lastIndex].USN &&
                   diskUsn[lastIndex].Reason == vssUsn[lastIndex].Reason &&
                   diskUsn[lastIndex].FileReferenceNumber == vssUsn[lastIndex].FileReferenceNumber; lastIndex++)
            { }
            if (lastIndex == 0)
            {
                return -1;
            }
            return diskUsn[lastIndex - 1].USN + diskUsn[lastIndex - 1].RecordLength;
        }

        /// <summary>
        /// Opens the journal on the given device, live drive or snapshot, and lists records of
        /// every reason from usnBefore. usnEntries starts empty, so it is assigned even when the
        /// state query fails, and journalId is taken from the state whatever the result. The
        /// journal is disposed on every exit path.
        /// </summary>
        private static NtfsUsnJournal.UsnJournalReturnCode ReadDiskUsn(string driveLetter, long usnBefore, out List<Win32Api.UsnEntry> usnEntries, out ulong journalId)
        {
            using (var journal = new NtfsUsnJournal(driveLetter))
            {
                usnEntries = new List<Win32Api.UsnEntry>();
                var journalState = new Win32Api.USN_JOURNAL_DATA();
                var retval = journal.GetUsnJournalState(ref journalState);
                if (retval == NtfsUsnJournal.UsnJournalReturnCode.USN_JOURNAL_SUCCESS)
                {
                    journalState.NextUsn = usnBefore;
                    try
                    {
                        usnEntries = journal.GetUsnJournalEntries(journalState, USN_REASON.ALL).ToList();
                    }
                    catch (ChangeJournalException ex)
                    {
                        retval = ex.Error;
                    }
                }
                journalId = journalState.UsnJournalID;
                return retval;
            }
        }

        /// <summary>
        /// USN values are byte offsets into the $J stream, so seeking to usnBefore lands on the
        /// first record to compare. The loop runs at least once and stops at the stream end; a slot
        /// whose length field is zero yields no entry and advances four bytes. A missing file and a
        /// missing directory map to their own codes, any other exception to USN_JOURNAL_ERROR, and
        /// vssUsn keeps what was read before the failure.
        /// </summary>
        internal static NtfsUsnJournal.UsnJournalReturnCode ReadVssUsn(string journalFile, long usnBefore, out List<Win32Api.UsnEntry> vssUsn)
        {
            vssUsn = new List<Win32Api.UsnEntry>();
            try
            {
                using (var stream = File.OpenRead(journalFile))
                {
                    stream.Seek(usnBefore, SeekOrigin.Begin);
                    do
                    {
                        var entry = ReadUsn(stream);
                        if (entry != null)
                        {
                            vssUsn.Add(entry);
                        }
                    } while (stream.Position < stream.Length);
                    return NtfsUsnJournal.UsnJournalReturnCode.USN_JOURNAL_SUCCESS;
                }
            }
            catch (FileNotFoundException)
            {
                return NtfsUsnJournal.UsnJournalReturnCode.ERROR_FILE_NOT_FOUND;
            }
            catch (DirectoryNotFoundException)
            {
                return NtfsUsnJournal.UsnJournalReturnCode.ERROR_PATH_NOT_FOUND;
            }
            catch
            {
                return NtfsUsnJournal.UsnJournalReturnCode.USN_JOURNAL_ERROR;
            }
        }

        /// <summary>
        /// Each record begins with its total length as a 4-byte integer. Example: a length of 96
        /// reads the remaining 92 bytes into buffer positions 4 to 95, then the length bytes are
        /// copied in front so UsnEntry parses the whole record. A short read of the length, or a
        /// length of zero or less, returns null.
        /// </summary>
        private static Win32Api.UsnEntry ReadUsn(FileStream stream)
        {
            var lengthBuffer = new byte[4];
            if (stream.Read(lengthBuffer, 0, lengthBuffer.Length) == lengthBuffer.Length)
            {
                var length = BitConverter.ToInt32(lengthBuffer, 0);
                if (length > 0)
                {
                    var buffer = new byte[length];
                    stream.Read(buffer, 4, length - 4); // Remove 4 bytes at the beginning (length)
                    Array.Copy(lengthBuffer, 0, buffer, 0, 4); // Copy the 4 length bytes to the beginning of the buffer
                    return new Win32Api.UsnEntry(buffer);
                }
            }
            return null;
        }

        /// <summary>
        /// The $Max stream holds four 8-byte values in order: maximum size, allocation delta,
        /// journal ID and lowest valid USN, read from offsets 0, 8, 16 and 24. A stream with fewer
        /// than 32 bytes throws FormatException.
        /// </summary>
        private static void ReadUsnMax(string snapshotDevice, ref Win32Api.USN_JOURNAL_DATA journalState)
        {
            using (var stream = File.OpenRead(snapshotDevice + UsnJrnlMax))
            {
                var buffer = new byte[32];
                if (stream.Read(buffer, 0, buffer.Length) != buffer.Length)
                {
                    throw new FormatException("$UsnJrnl:$Max data stream is invalid");
                }
                journalState.MaximumSize = BitConverter.ToUInt64(buffer, 0);
                journalState.AllocationDelta = BitConverter.ToUInt64(buffer, 8);
                journalState.UsnJournalID = BitConverter.ToUInt64(buffer, 16);
                journalState.LowestValidUsn = BitConverter.ToInt64(buffer, 24);
            }
        }

        /// <summary>
        /// Logs at most count entries from the end of the list. Example: 25 entries with count 10
        /// log indexes 15 to 24; with fewer entries than count, all are logged.
        /// </summary>
        private static void DumpLastEvents(List<Win32Api.UsnEntry> vssUsn, int count)
        {
            for (int i = Math.Max(0, vssUsn.Count - count); i < vssUsn.Count; i++)
            {
                Logger.Info($" - {vssUsn[i].USN} - {vssUsn[i].Name} {vssUsn[i].Reason}");
            }
        }
    }
}
