/*
 * Finds the USN where change tracking on a live volume should resume after a VSS snapshot.
 * GetNextUsn reads journal records from usnBefore on both the live volume and the snapshot device,
 * and GetLastUsn returns the end of the last record the two share. If either query fails, records
 * are parsed directly from the snapshot's $J stream by ReadVssUsn and ReadUsn, and the last ones
 * are logged. Exceptions are turned into return codes instead of being thrown.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using GarraLia.RemotingSharedLib.Business.IOSystem;
using GarraLia.ServiceCommon.SystemIO;
using static GarraLia.IOSystem.NtfsChangeJournal.Win32Api;
using File = Alphaleonis.Win32.Filesystem.File;
using Logger = NLog.Logger;
using LogManager = NLog.LogManager;

namespace GarraLia.IOSystem.NtfsChangeJournal {
	public class VssUsnJournal {
		private const string UsnJrnlMax = @"\$Extend\$UsnJrnl:$Max";
		/// <summary>
		/// Record stream of the journal, appended to the snapshot device path.
		/// </summary>
		private const string UsnJrnlJ = @"\$Extend\$UsnJrnl:$J";

		private static readonly Logger _logger = LogManager.GetCurrentClassLogger();

		/// <summary>
		/// UsnJournalId comes from the live volume read, and NextUsn keeps its default when both
		/// reading paths fail.
		/// </summary>
		public static UsnJournalReturnCode GetNextUsn(string driveLetter, string snapshotDevice, long usnBefore, out NtfsUsnInfo nextUsn) {
			nextUsn = new NtfsUsnInfo { DriveName = driveLetter };
			try {
				List<UsnEntry> diskUsn, vssUsn;
				ulong journalId;
				var result = ReadDiskUsn(driveLetter, usnBefore, out diskUsn, out journalId);
				nextUsn.UsnJournalId = journalId;
				if (result == UsnJournalReturnCode.USN_JOURNAL_SUCCESS && 
					ReadDiskUsn(snapshotDevice, usnBefore, out vssUsn, out journalId) == UsnJournalReturnCode.USN_JOURNAL_SUCCESS) {
					nextUsn.NextUsn = GetLastUsn(diskUsn, vssUsn, usnBefore);
					_logger.Info(string.Format("USN after VSS for {0} is {1} (query journal mode)", driveLetter, nextUsn.NextUsn));
				} else {
					// This fallback also runs when the live read failed; diskUsn is then empty, so
					// GetLastUsn uses the end of the last snapshot record.
					result = ReadVssUsn(snapshotDevice + UsnJrnlJ, usnBefore, out vssUsn);
					if (result == UsnJournalReturnCode.USN_JOURNAL_SUCCESS) {
						nextUsn.NextUsn = GetLastUsn(diskUsn, vssUsn, usnBefore);
						_logger.Info(string.Format("USN after VSS for {0} is {1} (read from $J stream). Dump last events in {2} :", driveLetter, nextUsn.NextUsn, UsnJrnlJ));
						DumpLastEvents(vssUsn, 10);
					}
				}
				return result;
			}
			catch (FileNotFoundException) {
				return UsnJournalReturnCode.USN_JOURNAL_NOT_ACTIVE;
			}
			catch(Exception) {
				return UsnJournalReturnCode.USN_JOURNAL_INVALID;
			}
		}

		/// <summary>
		/// Search identical entry in usn journals and return a usn that can be used after a VSS
		/// </summary>
		private static long GetLastUsn(List<UsnEntry> diskUsn, List<UsnEntry> vssUsn, long usnBefore) {
			int i = 0;
			// Walks the common prefix and stops at the first index where USN, reason or file
			// reference differ between the two lists.
			while (i < Math.Min(diskUsn.Count, vssUsn.Count) && diskUsn[i].USN == vssUsn[i].USN && diskUsn[i].Reason == vssUsn[i].Reason &&
					diskUsn[i].FileReferenceNumber == vssUsn[i].FileReferenceNumber)
				i++;
			// The next USN is the record's offset plus its length. For example, USN 4096 with
			// RecordLength 96 gives 4192. If no record matches, the last record of the snapshot
			// list is used instead, or usnBefore when that list is empty.
			if (i == 0)
				return vssUsn.Count > 0 ? vssUsn[vssUsn.Count - 1].USN + vssUsn[vssUsn.Count - 1].RecordLength : usnBefore;
			return diskUsn[i - 1].USN + diskUsn[i - 1].RecordLength;
		}

		/// <summary>
		/// Opens and disposes its own journal on each call; if reading fails the list stays empty,
		/// and journalId is returned whatever the result.
		/// </summary>
		private static UsnJournalReturnCode ReadDiskUsn(string driveLetter, long usnBefore, out List<UsnEntry> usnEntries, out ulong journalId) {
			using (var journal = new NtfsUsnJournal(driveLetter)) {
				usnEntries = new List<UsnEntry>();
				var journalState = new USN_JOURNAL_DATA();
				var result = journal.GetUsnJournalState(ref journalState);
				if (result == UsnJournalReturnCode.USN_JOURNAL_SUCCESS) {
					journalState.NextUsn = usnBefore;
					try {
						// USN_REASON.ALL is used so that every record takes part in the
						// comparison.
						usnEntries = journal.GetUsnJournalEntries(journalState, USN_REASON.ALL).ToList();
					}
					catch (ChangeJournalException e) {
						result = e.Error;
					}
				}
				journalId = journalState.UsnJournalID;

				return result;
			}
		}

		/// <summary>
		/// Return usn entries starting after 'usnBefore'
		/// </summary>
		/// <param name="journalFile">$j stream</param>
		/// <param name="usnBefore">first usn of last backup</param>
		/// <param name="vssUsn">usn entries read from the stream</param>
		internal static UsnJournalReturnCode ReadVssUsn(string journalFile, long usnBefore, out List<UsnEntry> vssUsn) {
			vssUsn = new List<UsnEntry>();
			try {
				using (var stream = File.OpenRead(journalFile)) {
					// A USN is the record's byte offset in the $J stream, so seeking to usnBefore
					// lands on that record.
					stream.Seek(usnBefore, SeekOrigin.Begin);

					// A zero length consumes only its 4-byte prefix and yields null, so empty
					// space is stepped over 4 bytes at a time until the end of the stream.
					do {
						var entry = ReadUsn(stream);
						if (entry != null)
							vssUsn.Add(entry);
					} while (stream.Position < stream.Length);

					return UsnJournalReturnCode.USN_JOURNAL_SUCCESS;
				}
			}
			catch (FileNotFoundException) {
				// journal not activated on drive
				return UsnJournalReturnCode.USN_JOURNAL_NOT_ACTIVE;
			}
			catch (DirectoryNotFoundException) {
				// no change on drive, no change file in system volume information
				return UsnJournalReturnCode.USN_JOURNAL_NO_CHANGE;
			}
			catch {
				// state is unknown
				return UsnJournalReturnCode.USN_JOURNAL_UNAVAILABLE;
			}
		}

		/// <summary>
		/// Each record starts with its total length as a 32-bit integer that includes those 4
		/// bytes. For length 96, the next 92 bytes are read in after the prefix, which is then
		/// copied to the front so UsnEntry gets the whole record.
		/// </summary>
		private static UsnEntry ReadUsn(FileStream stream) {
			var attributesBuffer = new byte[4];

			if (stream.Read(attributesBuffer, 0, attributesBuffer.Length) == attributesBuffer.Length) {
				var recordLength = BitConverter.ToInt32(attributesBuffer, 0);
				if (recordLength > 0) {
					var buffer = new byte[recordLength];
					stream.Read(buffer, 4, recordLength - 4);
					Array.Copy(attributesBuffer, 0, buffer, 0, 4);
					return new UsnEntry(buffer);
				}
			}
			return null;
		}

		private static void ReadUsnMax(string snapshotDevice, ref USN_JOURNAL_DATA journalState) {
			using (var stream = File.OpenRead(snapshotDevice + UsnJrnlMax)) {
				var buffer = new byte[32];
				if (stream.Read(buffer, 0, buffer.Length) != buffer.Length)
					throw new FormatException("$UsnJrnl:$Max data stream is invalid");

				journalState.MaximumSize = BitConverter.ToUInt64(buffer, 0);
				journalState.AllocationDelta = BitConverter.ToUInt64(buffer, 8);
				journalState.UsnJournalID = BitConverter.ToUInt64(buffer, 16);
				journalState.LowestValidUsn = BitConverter.ToInt64(buffer, 24);
			}
		}

		/// <summary>
		/// Logs at most the last count entries; with 25 entries and count 10, indexes 15 to 24 are
		/// logged.
		/// </summary>
		private static void DumpLastEvents(List<UsnEntry> vssUsn, int count) {
			for (var i = Math.Max(0, vssUsn.Count - count); i < vssUsn.Count; i++) {
				_logger.Info(string.Format(" - {0} - {1} {2}", vssUsn[i].USN, vssUsn[i].Name, vssUsn[i].Reason));
			}
		}
	}
}
