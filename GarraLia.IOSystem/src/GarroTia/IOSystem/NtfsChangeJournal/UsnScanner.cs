/*
 * Reads an NTFS change journal from a resume USN and folds its records into at most one net change
 * per file, then reports those changes as full paths. Init checks that the journal is still the
 * expected one and that its range still covers the resume point. Then ReadJournalEntries feeds
 * each record to PushEntry, which merges it with any earlier record for the same file reference
 * through TransformEvent. While merging, parent directory references are turned into paths and
 * cached in _parentPath, and FindDeletedOrphan rebuilds the paths of deleted folders. EnumChange
 * must run after Init, because it only reads the collections Init filled.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using GarroTia.RemotingSharedLib;
using GarroTia.Utils.Extensions.Core;
using Microsoft.Practices.ObjectBuilder2;
using Microsoft.Practices.Unity;
using GarraLia.ServiceCommon.SystemIO;

namespace GarroTia.IOSystem.NtfsChangeJournal
{
    public class UsnScanner : IUsnScanner, IDisposable
    {
        /// <summary>
        /// Holds the latest merged non-delete event for each file reference number; a delete moves
        /// the entry out to _deletedEvents.
        /// </summary>
        private readonly Dictionary<ulong, Win32Api.UsnEntry> _events = new Dictionary<ulong, Win32Api.UsnEntry>(1000);

        private string _driveLetter;

        /// <summary>
        /// Deletes recorded before stopUsn, kept in journal order and never merged further, so
        /// EnumChange reports them after the other changes.
        /// </summary>
        private readonly List<Win32Api.UsnEntry> _deletedEvents = new List<Win32Api.UsnEntry>(1000);
        /// <summary>
        /// Deleted folders at or past stopUsn; they are not reported, but FindDeletedOrphan walks
        /// them to rebuild paths for children whose folder no longer exists.
        /// </summary>
        private readonly List<Win32Api.UsnEntry> _deleteFolders = new List<Win32Api.UsnEntry>(1000);
        /// <summary>
        /// Maps a directory file reference number to its path without the drive letter; GetPath
        /// adds _driveLetter in front, so a missing key makes the change unreportable.
        /// </summary>
        private readonly Dictionary<ulong, string> _parentPath = new Dictionary<ulong, string>(1000);
        /// <summary>
        /// Same reason flags that ReadJournalEntries and LogChangeJournal pass inline.
        /// </summary>
        public const USN_REASON ReasonsMask =
            USN_REASON.DATA_OVERWRITE | USN_REASON.DATA_EXTEND | USN_REASON.DATA_TRUNCATION |
            USN_REASON.FILE_CREATE | USN_REASON.FILE_DELETE | USN_REASON.RENAME_OLD_NAME |
            USN_REASON.RENAME_NEW_NAME | USN_REASON.BASIC_INFO_CHANGE | USN_REASON.OBJECT_ID_CHANGE;
        private NtfsUsnJournal _journal;
        /// <summary>
        /// Resume USN given to Init, reused by LogChangeJournal so its dump covers the same range.
        /// </summary>
        private long _nextUsn;

        [Dependency]
        public IFileSystem FileSystem { get; set; }

        [Dependency]
        public ILogService Log { get; set; }

        internal IEnumerable<Win32Api.UsnEntry> Events
        {
            get { return _events.Values; }
        }

        internal IEnumerable<Win32Api.UsnEntry> DeletedEvents
        {
            get { return _deletedEvents; }
        }

        internal Dictionary<ulong, string> ParentPath
        {
            get { return _parentPath; }
        }

        public string DriveLetter 
        {
            get { return _driveLetter.NormalizePath(); }
        }

        public ulong UsnJournalId { get; private set; }

        /// <summary>
        /// Must be called before EnumChange. Records at or past stopUsn are not reported, but they
        /// still feed parent path resolution.
        /// </summary>
        public NtfsUsnJournal.UsnJournalReturnCode Init(string driveLetter, ulong? usnJournalId, long nextUsn, long stopUsn)
        {
            // The trimmed form is the prefix GetPath joins to cached parent paths, while the
            // journal is opened with the untrimmed value.
            _driveLetter = driveLetter.Trim(Path.DirectorySeparatorChar);
            _journal = new NtfsUsnJournal(driveLetter);
            _nextUsn = nextUsn;
            var journalState = new Win32Api.USN_JOURNAL_DATA();
            var retval = _journal.GetUsnJournalState(ref journalState);
            if (retval == NtfsUsnJournal.UsnJournalReturnCode.USN_JOURNAL_SUCCESS)
            {
                UsnJournalId = journalState.UsnJournalID;
                // && binds tighter than ||, so the journal is rejected when a given ID differs
                // from the live one, or when nextUsn is below LowestValidUsn whatever the ID.
                // Example: nextUsn 1000 with LowestValidUsn 4096 returns USN_JOURNAL_INVALID
                // before any entry is read. UsnJournalId is set before this check, so callers see
                // the live ID even on rejection.
                if (usnJournalId.HasValue && usnJournalId.Value != journalState.UsnJournalID || nextUsn < journalState.LowestValidUsn)
                {
                    return NtfsUsnJournal.UsnJournalReturnCode.USN_JOURNAL_INVALID;
                }
                retval = ReadJournalEntries(nextUsn, stopUsn);
            }
            return retval;
        }

        /// <summary>
        /// Yields surviving changes first, in _events enumeration order, then deletes in journal
        /// order. A change whose paths cannot be resolved is dropped after GetPath logs it. For a
        /// rename, OldName is built from the old parent and old name, so the consumer gets both
        /// ends of the move.
        /// </summary>
        public IEnumerable<UsnChange> EnumChange()
        {
            foreach (var ev in _events.Values)
            {
                var change = new UsnChange
                {
                    IsDirectory = ev.IsFolder,
                    ChangeType = ev.Type,
                    Path = GetPath(ev.IsFolder, ev.ParentFileReferenceNumber, ev.Name)
                };
                if (ev.Type == Win32Api.ChangeJournalEvent.Renamed)
                {
                    change.OldName = GetPath(ev.IsFolder, ev.OldParentFileReferenceNumber, ev.OldName);
                }
                if (change.Path != null || change.OldName != null)
                {
                    yield return change;
                }
            }
            // Deleted entries already carry the last name the consumer knew, which TransformEvent
            // sets for renamed-then-deleted files, so only Path is built here.
            foreach (var ev in _deletedEvents)
            {
                var change = new UsnChange
                {
                    IsDirectory = ev.IsFolder,
                    ChangeType = ev.Type,
                    Path = GetPath(ev.IsFolder, ev.ParentFileReferenceNumber, ev.Name)
                };
                if (change.Path != null || change.OldName != null)
                {
                    yield return change;
                }
            }
        }

        /// <summary>
        /// Writes every journal record from the resume USN to the log at warning level, one line
        /// per record with USN, name, reason, parent and own reference numbers and old name. A
        /// ChangeJournalException ends the dump silently, and a failed state query writes nothing.
        /// </summary>
        public void LogChangeJournal()
        {
            var journalState = new Win32Api.USN_JOURNAL_DATA();
            if (_journal.GetUsnJournalState(ref journalState) == NtfsUsnJournal.UsnJournalReturnCode.USN_JOURNAL_SUCCESS)
            {
                journalState.NextUsn = _nextUsn;
                try
                {
                    Log.Warn(string.Format("Start dumping change journal for drive {0}", _driveLetter));
                    foreach (var usnEntry in _journal.GetUsnJournalEntries(journalState, USN_REASON.DATA_OVERWRITE | USN_REASON.DATA_EXTEND | USN_REASON.DATA_TRUNCATION | USN_REASON.FILE_CREATE | USN_REASON.FILE_DELETE | USN_REASON.RENAME_OLD_NAME | USN_REASON.RENAME_NEW_NAME | USN_REASON.BASIC_INFO_CHANGE | USN_REASON.OBJECT_ID_CHANGE))
                    {
                        Log.Warn(string.Format("{0} | {1} | {2} | {3} | {4} | {5}", usnEntry.USN, usnEntry.Name, usnEntry.Reason, usnEntry.ParentFileReferenceNumber,
                                               usnEntry.FileReferenceNumber, usnEntry.OldName));
                    }
                }
                catch (ChangeJournalException)
                {
                }
            }
        }

        /// <summary>
        /// Example: with drive "C:", a cached parent of "\Docs" and name "a.txt", Path.Combine
        /// gives "C:\Docs\a.txt". Folder paths also go through NormalizePath. An unknown parent
        /// logs an error and returns null, which EnumChange uses to skip the change.
        /// </summary>
        private string GetPath(bool isFolder, ulong parentUsn, string name)
        {
            string parentPath;
            if (_parentPath.TryGetValue(parentUsn, out parentPath))
            {
                return isFolder ? 
                    FileSystem.Path.Combine(_driveLetter + parentPath, name).NormalizePath() : FileSystem.Path.Combine(_driveLetter + parentPath, name);
            }
            Log.Error((Exception)null, "Cannot find item {0} (parent identifier is #{1})", name, parentUsn);
            return null;
        }

        /// <summary>
        /// Entries are requested with NextUsn overwritten by the caller's resume point. A
        /// ChangeJournalException stops the read and its error code becomes the result, but entries
        /// already pushed stay in the collections.
        /// </summary>
        private NtfsUsnJournal.UsnJournalReturnCode ReadJournalEntries(long nextUsn, long stopUsn)
        {
            var journalState = new Win32Api.USN_JOURNAL_DATA();
            var retval = _journal.GetUsnJournalState(ref journalState);
            if (retval == NtfsUsnJournal.UsnJournalReturnCode.USN_JOURNAL_SUCCESS)
            {
                journalState.NextUsn = nextUsn;
                try
                {
                    foreach (var usnEntry in _journal.GetUsnJournalEntries(journalState,
                        USN_REASON.DATA_OVERWRITE | USN_REASON.DATA_EXTEND |
                        USN_REASON.DATA_TRUNCATION | USN_REASON.FILE_CREATE | USN_REASON.FILE_DELETE |
                        USN_REASON.RENAME_OLD_NAME | USN_REASON.RENAME_NEW_NAME | USN_REASON.BASIC_INFO_CHANGE |
                        USN_REASON.OBJECT_ID_CHANGE))
                    {
                        PushEntry(usnEntry, stopUsn);
                    }
                }
                catch (ChangeJournalException ex)
                {
                    retval = ex.Error;
                }
            }
            return retval;
        }

        private void PushEntry(Win32Api.UsnEntry usnEntry, long stopUsn)
        {
            // Records whose reason maps to no tracked change type are ignored entirely, including
            // for parent path caching.
            if (usnEntry.Type == Win32Api.ChangeJournalEvent.Unknown)
            {
                return;
            }
            var realEvent = usnEntry;
            Win32Api.UsnEntry oldEvent;
            var hasEvent = _events.TryGetValue(usnEntry.FileReferenceNumber, out oldEvent);
            // Combine rename event
            if (realEvent.Type == Win32Api.ChangeJournalEvent.Renamed && hasEvent && oldEvent.Type == Win32Api.ChangeJournalEvent.Renamed && oldEvent.CombineRenameEvent(realEvent))
            {
                // When CombineRenameEvent returns true, the earlier rename entry stands in for the
                // new record, so the pair becomes one change.
                realEvent = oldEvent;
            }

            // Transform ev event
            if (hasEvent && realEvent.USN < stopUsn)
            {
                // Merging only happens inside the reported range; a record at or past stopUsn does
                // not alter the stored event for that file.
                realEvent = TransformEvent(oldEvent, realEvent);
            }

            // Add to list
            if (realEvent != null)
            {
                // Both parents are cached even past stopUsn, so later paths can still be resolved;
                // AddParent ignores a zero reference.
                AddParent(realEvent.ParentFileReferenceNumber);
                AddParent(realEvent.OldParentFileReferenceNumber);

                if (realEvent.USN < stopUsn)
                {
                    // A delete removes any pending change for the file and is queued separately,
                    // so a later record for the same reference starts a fresh entry.
                    if (realEvent.Type == Win32Api.ChangeJournalEvent.Deleted)
                    {
                        _events.Remove(realEvent.FileReferenceNumber);
                        _deletedEvents.Add(realEvent);
                    }
                    else if (_events.ContainsKey(realEvent.FileReferenceNumber))
                    {
                        _events[realEvent.FileReferenceNumber] = realEvent;
                    }
                    else
                    {
                        _events.Add(realEvent.FileReferenceNumber, realEvent);
                    }
                }
                else if (realEvent.Type == Win32Api.ChangeJournalEvent.Deleted && realEvent.IsFolder)
                {
                    // Only deleted folders past stopUsn are kept, as possible parents for
                    // FindDeletedOrphan.
                    _deleteFolders.Add(realEvent);
                }
                // Runs for every kept record, so a deleted folder whose parent path is known gets
                // its own path cached for children that were queued earlier.
                FindDeletedOrphan(realEvent);
            }
            else
            {
                // TransformEvent returned null, meaning the file was created and deleted within
                // the range, so no change is reported for it.
                _events.Remove(oldEvent.FileReferenceNumber);
            }
        }

        /// <summary>
        /// A parent is looked up once. A failed lookup is not cached, so the same id is tried again
        /// on later records.
        /// </summary>
        private void AddParent(ulong parentId)
        {
            string parentPath;
            if (parentId != 0 && !_parentPath.ContainsKey(parentId) && _journal.GetPathFromFileReference(parentId, out parentPath) == NtfsUsnJournal.UsnJournalReturnCode.USN_JOURNAL_SUCCESS)
            {
                _parentPath.Add(parentId, parentPath);
            }
        }

        /// <summary>
        /// Children's delete records can already be queued with a parent id that no lookup
        /// resolved. When the folder's own delete arrives and its parent path is known, its path is
        /// rebuilt from that parent and its name. Then the search recurses into queued deletes and
        /// deleted folders under it. Example: parent #5 cached as \Docs and deleted folder Old #9
        /// give #9 the path \Docs\Old, and a deleted folder under #9 is handled next.
        /// </summary>
        private void FindDeletedOrphan(Win32Api.UsnEntry newEvent)
        {
            if (newEvent.Type == Win32Api.ChangeJournalEvent.Deleted && _parentPath.ContainsKey(newEvent.ParentFileReferenceNumber)
                && newEvent.IsFolder && !_parentPath.ContainsKey(newEvent.FileReferenceNumber))
            {
                _parentPath.Add(newEvent.FileReferenceNumber, string.Format(@"{0}\{1}", _parentPath[newEvent.ParentFileReferenceNumber], newEvent.Name));
                _deletedEvents.Where(e => e.ParentFileReferenceNumber == newEvent.FileReferenceNumber).ForEach(FindDeletedOrphan);
                _deleteFolders.Where(e => e.ParentFileReferenceNumber == newEvent.FileReferenceNumber).ForEach(FindDeletedOrphan);
            }
        }

        /// <summary>
        /// Merges an earlier event for the same file with a newer one into the net change; the
        /// result is stored back into _events, and a returned oldEvent has been changed in place.
        /// Invalid sequences throw exceptions that are not ChangeJournalException, so they pass out
        /// of ReadJournalEntries and Init.
        /// </summary>
        private Win32Api.UsnEntry TransformEvent(Win32Api.UsnEntry oldEvent, Win32Api.UsnEntry newEvent)
        {
            switch (newEvent.Type)
            {
                case Win32Api.ChangeJournalEvent.Modified:
                    if (oldEvent.Type == Win32Api.ChangeJournalEvent.Deleted)
                    {
                        throw new InvalidOperationException("Cannot modified deleted event");
                    }
                    // created + modified = created
                    // renamed + modified = renamed
                    // modified + modified = modified
                    return oldEvent;

                // Created then deleted cancels out; modified then deleted is a plain delete.
                case Win32Api.ChangeJournalEvent.Deleted:
                    switch (oldEvent.Type)
                    {
                        case Win32Api.ChangeJournalEvent.Created:
                            return null;
                        case Win32Api.ChangeJournalEvent.Modified:
                            return newEvent;
                        // Renamed then deleted is reported as a delete of the pre-rename name and
                        // parent, the path the consumer last knew.
                        case Win32Api.ChangeJournalEvent.Renamed:
                            newEvent.Name = oldEvent.OldName;
                            newEvent.ParentFileReferenceNumber = oldEvent.OldParentFileReferenceNumber;
                            return newEvent;
                        default:
                            throw new InvalidOperationException("Cannot delete already deleted event");
                    }

                // Created then renamed stays a create at the new location; modified then renamed
                // becomes the rename alone; renamed twice keeps the first old name and takes the
                // latest name and parent.
                case Win32Api.ChangeJournalEvent.Renamed:
                    switch (oldEvent.Type)
                    {
                        case Win32Api.ChangeJournalEvent.Created:
                            oldEvent.Name = newEvent.Name;
                            oldEvent.ParentFileReferenceNumber = newEvent.ParentFileReferenceNumber;
                            return oldEvent;
                        case Win32Api.ChangeJournalEvent.Modified:
                            return newEvent;
                        case Win32Api.ChangeJournalEvent.Renamed:
                            oldEvent.Name = newEvent.Name;
                            oldEvent.ParentFileReferenceNumber = newEvent.ParentFileReferenceNumber;
                            return oldEvent;
                        default:
                            throw new InvalidOperationException("Cannot rename already deleted event");
                    }

                // A second create is folded into the first; a create after any other kept event
                // throws.
                case Win32Api.ChangeJournalEvent.Created:
                    if (oldEvent.Type == Win32Api.ChangeJournalEvent.Created)
                    {
                        return oldEvent;
                    }
                    throw new InvalidOperationException();

                default:
                    throw new ArgumentOutOfRangeException();
            }
        }

        /// <summary>
        /// Setting the field to null makes a repeated Dispose do nothing.
        /// </summary>
        public void Dispose()
        {
            if (_journal != null)
            {
                _journal.Dispose();
                _journal = null;
            }
        }
    }
}
