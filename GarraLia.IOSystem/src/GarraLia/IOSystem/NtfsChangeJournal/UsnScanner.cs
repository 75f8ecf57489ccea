/*
 * Reads an NTFS change journal from a given USN and reduces its records to one net change per
 * file, then turns those changes into full paths. Init checks that the journal is the expected one
 * and that the start USN is still readable, then ReadJournalEntries passes each record to
 * PushEntry, which merges it with any earlier record for the same file reference number through
 * TransformEvent. Parent directory paths are looked up once per reference and cached in
 * _parentPath, and FindDeletedOrphan builds paths for deleted folders from their parents.
 * EnumChange reads the collections that Init fills, so Init must run first.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using GarraLia.ServiceCommon.SystemIO;
using GarraLia.Utils.Extensions.Core;
using Unity;
using static GarraLia.IOSystem.NtfsChangeJournal.Win32Api;

namespace GarraLia.IOSystem.NtfsChangeJournal {
	public class UsnScanner : IUsnScanner, IDisposable {
		/// <summary>
		/// Latest merged change per file reference number, holding only records below stopUsn; an
		/// entry that becomes Deleted is moved from here to _deletedEvents.
		/// </summary>
		private readonly Dictionary<ulong, UsnEntry> _events = new Dictionary<ulong, UsnEntry>(1000);
		/// <summary>
		/// Deletions below stopUsn, kept in arrival order as a list rather than by key.
		/// </summary>
		private readonly List<UsnEntry> _deletedEvents = new List<UsnEntry>(1000);
		/// <summary>
		/// Deleted folders at or past stopUsn, which are not reported as changes but still let
		/// FindDeletedOrphan build paths for entries inside them.
		/// </summary>
		private readonly List<UsnEntry> _deleteFolders = new List<UsnEntry>(1000);
		/// <summary>
		/// Directory file reference number to its path without the drive letter, filled by
		/// AddParent from the live journal or by FindDeletedOrphan for deleted folders.
		/// </summary>
		private readonly Dictionary<ulong, string> _parentPath = new Dictionary<ulong, string>(1000);

		private string _driveLetter;
		/// <summary>
		/// Reason filter passed to every journal read in this class.
		/// </summary>
		public const USN_REASON ReasonsMask = USN_REASON.DATA_OVERWRITE | USN_REASON.DATA_EXTEND | USN_REASON.DATA_TRUNCATION | USN_REASON.FILE_CREATE | USN_REASON.FILE_DELETE | USN_REASON.RENAME_OLD_NAME | USN_REASON.RENAME_NEW_NAME | USN_REASON.BASIC_INFO_CHANGE | USN_REASON.OBJECT_ID_CHANGE;
		private NtfsUsnJournal _journal;
		private long _nextUsn;

		[Dependency]
		public IFileSystem FileSystem { get; set; }

		[Dependency]
		public NLog.ILogger Log { get; set; }

		internal IEnumerable<UsnEntry> Events {
			get {
				return _events.Values;
			}
		}

		internal IEnumerable<UsnEntry> DeletedEvents {
			get {
				return _deletedEvents;
			}
		}

		internal Dictionary<ulong, string> ParentPath {
			get {
				return _parentPath;
			}
		}

		public string DriveLetter {
			get {
				return _driveLetter.NormalizePath();
			}
		}

		public ulong UsnJournalId { get; private set; }

		/// <summary>
		/// Returns USN_JOURNAL_INVALID when a stored journal id no longer matches or nextUsn is
		/// below LowestValidUsn, since the journal no longer covers the requested range;
		/// UsnJournalId is set even in that case.
		/// </summary>
		public UsnJournalReturnCode Init(string driveLetter, ulong? usnJournalId, long nextUsn, long stopUsn) {
			// Trimming turns "C:\" into "C:" so GetPath can concatenate it directly with a cached
			// parent path; the journal itself gets the untrimmed value.
			_driveLetter = driveLetter.Trim(Path.DirectorySeparatorChar);
			_journal = new NtfsUsnJournal(driveLetter);
			_nextUsn = nextUsn;

			var journalState = new USN_JOURNAL_DATA();
			var result = _journal.GetUsnJournalState(ref journalState);
			if (result == UsnJournalReturnCode.USN_JOURNAL_SUCCESS) {
				UsnJournalId = journalState.UsnJournalID;
				if ((usnJournalId.HasValue && usnJournalId.Value != journalState.UsnJournalID) || nextUsn < journalState.LowestValidUsn)
					result = UsnJournalReturnCode.USN_JOURNAL_INVALID;
				else result = ReadJournalEntries(nextUsn, stopUsn);
			}
			return result;
		}

		/// <summary>
		/// Runs lazily, and entries whose path cannot be resolved are skipped after GetPath logs
		/// them; for renames OldName is built from the old parent and old name.
		/// </summary>
		public IEnumerable<UsnChange> EnumChange() {
			foreach (var entry in _events.Values) {
				var change = new UsnChange {
					IsDirectory = entry.IsFolder,
					ChangeType = entry.Type,
					Path = GetPath(entry.IsFolder, entry.ParentFileReferenceNumber, entry.Name)
				};
				if (entry.Type == ChangeJournalEvent.Renamed)
					change.OldName = GetPath(entry.IsFolder, entry.OldParentFileReferenceNumber, entry.OldName);

				if (change.Path != null || change.OldName != null)
					yield return change;
			}
			// Deleted entries come second; when a rename preceded the delete, TransformEvent has
			// already reset their name and parent to the original location.
			foreach (var entry in _deletedEvents) {
				var change = new UsnChange {
					IsDirectory = entry.IsFolder,
					ChangeType = entry.Type,
					Path = GetPath(entry.IsFolder, entry.ParentFileReferenceNumber, entry.Name)
				};

				if (change.Path != null || change.OldName != null)
					yield return change;
			}
		}

		/// <summary>
		/// Diagnostic dump that reads the journal again from the _nextUsn given to Init and logs
		/// every record; a read failure ends the dump without an error.
		/// </summary>
		public void LogChangeJournal() {
			var journalState = new USN_JOURNAL_DATA();
			if (_journal.GetUsnJournalState(ref journalState) != UsnJournalReturnCode.USN_JOURNAL_SUCCESS)
				return;

			journalState.NextUsn = _nextUsn;
			try {
				Log.Warn("Start dumping change journal for drive " + _driveLetter);
				foreach (var entry in _journal.GetUsnJournalEntries(journalState, ReasonsMask)) {
					Log.Warn(string.Format("{0} | {1} | {2} | {3} | {4} | {5}", entry.USN, entry.Name, entry.Reason, entry.ParentFileReferenceNumber, entry.FileReferenceNumber, entry.OldName));
				}
			}
			catch (ChangeJournalException) {
			}
		}

		/// <summary>
		/// Folder paths also pass through NormalizePath, and null is returned when the parent is
		/// not cached. For example, with _driveLetter "C:", a cached parent "\Data" and name
		/// "a.txt", Combine gives "C:\Data\a.txt".
		/// </summary>
		private string GetPath(bool isFolder, ulong parentUsn, string name) {
			string parentPath;
			if (_parentPath.TryGetValue(parentUsn, out parentPath)) {
				return isFolder ? FileSystem.Path.Combine(_driveLetter + parentPath, name).NormalizePath() : FileSystem.Path.Combine(_driveLetter + parentPath, name);
			}
			Log.Error("Cannot find item {0} (parent identifier is #{1})", name, parentUsn);
			return null;
		}

		/// <summary>
		/// Read raw usn entries from journal
		/// </summary>
		private UsnJournalReturnCode ReadJournalEntries(long nextUsn, long stopUsn) {
			var journalState = new USN_JOURNAL_DATA();
			var result = _journal.GetUsnJournalState(ref journalState);
			if (result == UsnJournalReturnCode.USN_JOURNAL_SUCCESS) {
				// Reading starts at the caller's nextUsn rather than the journal's own current
				// NextUsn.
				journalState.NextUsn = nextUsn;
				try {
					// Records at or past stopUsn still go through PushEntry, because they can add
					// parent paths and deleted folders.
					foreach (var entry in _journal.GetUsnJournalEntries(journalState, ReasonsMask)) {
						PushEntry(entry, stopUsn);
					}
				}
				catch (ChangeJournalException e) {
					// Records pushed before the failure stay in the collections; only the returned
					// code changes.
					result = e.Error;
				}
			}
			return result;
		}

		private void PushEntry(UsnEntry usnEntry, long stopUsn) {
			if (usnEntry.Type == ChangeJournalEvent.Unknown) return;

			var newEntry = usnEntry;
			UsnEntry existingEntry;
			var previousEntryFound = _events.TryGetValue(usnEntry.FileReferenceNumber, out existingEntry);

			// A rename comes as separate old-name and new-name records; when CombineRenameEvent
			// joins them, the existing entry carries both halves onward.
			if (newEntry.Type == ChangeJournalEvent.Renamed) {
				if (previousEntryFound && existingEntry.Type == ChangeJournalEvent.Renamed &&
					existingEntry.CombineRenameEvent(newEntry))
					newEntry = existingEntry;
			}

			// Records at or past stopUsn are never merged; they only feed the parent cache and the
			// deleted-folder list.
			if (previousEntryFound && newEntry.USN < stopUsn)
				newEntry = TransformEvent(existingEntry, newEntry);

			if (newEntry != null) {
				AddParent(newEntry.ParentFileReferenceNumber);
				AddParent(newEntry.OldParentFileReferenceNumber);

				if (newEntry.USN < stopUsn) {
					if (newEntry.Type == ChangeJournalEvent.Deleted) {
						// Example: file #7 is modified at USN 100 and deleted at USN 200, both
						// below stopUsn. TransformEvent returns the delete record, so #7 leaves
						// _events and is added to _deletedEvents.
						_events.Remove(newEntry.FileReferenceNumber);
						_deletedEvents.Add(newEntry);
					}
					else if (_events.ContainsKey(newEntry.FileReferenceNumber))
						_events[newEntry.FileReferenceNumber] = newEntry;
					else
						_events.Add(newEntry.FileReferenceNumber, newEntry);
				}
				else if (newEntry.Type == ChangeJournalEvent.Deleted && newEntry.IsFolder)
					_deleteFolders.Add(newEntry);

				// Runs for every kept entry, so a deletion can unlock paths for children recorded
				// earlier.
				FindDeletedOrphan(newEntry);
			} else {
				// Null means the file was created and then deleted inside the range, so the create
				// entry is dropped and no change is reported.
				_events.Remove(existingEntry.FileReferenceNumber);
			}
		}

		/// <summary>
		/// Zero means no parent, for example no old parent on a record that is not a rename. A
		/// failed lookup is not cached, so it is retried for the next record with that parent.
		/// </summary>
		private void AddParent(ulong parentId) {
			if (parentId == 0) return;
			string parentPath;
			if (_parentPath.ContainsKey(parentId) == false && _journal.GetPathFromFileReference(parentId, out parentPath) == UsnJournalReturnCode.USN_JOURNAL_SUCCESS) {
				_parentPath.Add(parentId, parentPath);
			}
		}

		private void FindDeletedOrphan(UsnEntry newEvent) {
			// A deleted folder with a known parent gets the path parent + "\" + name, then deleted
			// entries and folders inside it are processed again, so nested deleted folders resolve
			// from the top down; the ContainsKey check ends the recursion.
			if (newEvent.Type == ChangeJournalEvent.Deleted && _parentPath.ContainsKey(newEvent.ParentFileReferenceNumber) && newEvent.IsFolder && _parentPath.ContainsKey(newEvent.FileReferenceNumber) == false) {
				_parentPath.Add(newEvent.FileReferenceNumber, _parentPath[newEvent.ParentFileReferenceNumber] + "\\" + newEvent.Name);
				_deletedEvents.Where(e => e.ParentFileReferenceNumber == newEvent.FileReferenceNumber).ForEach(FindDeletedOrphan);
				_deleteFolders.Where(e => e.ParentFileReferenceNumber == newEvent.FileReferenceNumber).ForEach(FindDeletedOrphan);
			}
		}

		/// <summary>
		/// Merge rules: Modified keeps the earlier non-deleted entry; Deleted after Created gives
		/// null, and after Renamed restores the old name and parent; Renamed updates a Created or
		/// Renamed entry's name and location; other combinations throw.
		/// </summary>
		private UsnEntry TransformEvent(UsnEntry existingEntry, UsnEntry newEntry) {
			switch (newEntry.Type) {
				case ChangeJournalEvent.Modified:
					if (existingEntry.Type == ChangeJournalEvent.Deleted)
						throw new InvalidOperationException("Cannot modified deleted event");
					return existingEntry;

				case ChangeJournalEvent.Deleted:
					switch (existingEntry.Type) {
						case ChangeJournalEvent.Created:
							return null;

						case ChangeJournalEvent.Modified:
							return newEntry;

						case ChangeJournalEvent.Renamed:
							newEntry.Name = existingEntry.OldName;
							newEntry.ParentFileReferenceNumber = existingEntry.OldParentFileReferenceNumber;
							return newEntry;

						default:
							throw new InvalidOperationException("Cannot delete already deleted event");
					}
				case ChangeJournalEvent.Renamed:
					switch (existingEntry.Type) {
						case ChangeJournalEvent.Created:
							existingEntry.Name = newEntry.Name;
							existingEntry.ParentFileReferenceNumber = newEntry.ParentFileReferenceNumber;
							return existingEntry;

						case ChangeJournalEvent.Modified:
							return newEntry;

						case ChangeJournalEvent.Renamed:
							existingEntry.Name = newEntry.Name;
							existingEntry.ParentFileReferenceNumber = newEntry.ParentFileReferenceNumber;
							return existingEntry;

						default:
							throw new InvalidOperationException("Cannot rename already deleted event");
					}
				case ChangeJournalEvent.Created:
					if (existingEntry.Type == ChangeJournalEvent.Created)
						return existingEntry;
					throw new InvalidOperationException();

				default:
					throw new ArgumentOutOfRangeException();
			}
		}

		/// <summary>
		/// Clearing the field makes a second Dispose call do nothing.
		/// </summary>
		public void Dispose() {
			if (_journal != null) {
				_journal.Dispose();
				_journal = null;
			}
		}
	}
}
