/*
 * Lists one directory's entries in time-limited batches and turns each into a file or directory
 * item carrying selection state and filter flags. Initialise stores the path, selection manager,
 * predicate and scan options and must run before GetChildItems, which throws otherwise. The first
 * GetChildItems call opens the listing, mapping the drive and retrying once under impersonation on
 * failure. Later calls resume from the entry held in _current, so the enumerator and _current are
 * state shared across calls. Entries whose read fails are gathered in _errorItems and appended to
 * the batch in which the failure occurred, while GetState separately checks one path through the
 * file-system service.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using GarraLia.RemotingSharedLib.Business;
using GarraLia.RemotingSharedLib.Business.Filesystem;
using GarraLia.RemotingSharedLib.Business.SaveSetContent;
using GarraLia.ServiceCommon.Services;
using GarraLia.ServiceCommon.SystemIO;
using GarraLia.Utils.Extensions.Core;
using Unity;

namespace GarraLia.Business
{
    /// <summary>
    /// This class is an implementation of <see cref="IVolumeBrowser"/> that enumerates files and directories
    /// over the .NET Remoting Connection
    /// </summary>
    public class RemotingVolumeBrowser : IVolumeBrowser, IDisposable
    {
        /// <summary>
        /// Items for entries that could not be read; ExceptionHandler fills it during a batch and
        /// the end of that same GetChildItems call empties it, so each is returned once.
        /// </summary>
        readonly List<FileSystemItem> _errorItems = new List<FileSystemItem>();
        /// <summary>
        /// Null until the first GetChildItems call. It stays null when the directory does not
        /// exist, so each later call tries the setup again.
        /// </summary>
        IEnumerator<FileSystemInfo> _dirEnumerator;
        ISelectionManager _selectionManager;
        string _path;
        /// <summary>
        /// The entry read ahead but not yet turned into an item; null means the listing has ended
        /// or never started. Carrying it between calls lets a timed-out batch resume without losing
        /// an entry.
        /// </summary>
        FileSystemInfo _current;
        Predicate<IFilterable> _predicate;
        bool _initialised = false;
        ScanOptions _scanOptions;

        [Dependency]
        public IFileSystem FileSystemService { get; set; }

        [Dependency]
        public IImpersonation Impersonation { get; set; }

        public void Initialise(string path, ISelectionManager selectionManager, Predicate<IFilterable> predicate, ScanOptions scanOptions)
        {
            _path = path;
            _selectionManager = selectionManager;
            _predicate = predicate;
            _scanOptions = scanOptions;
            // Clearing the enumerator makes a re-initialised browser list the new path from its
            // first entry on the next GetChildItems call.
            _dirEnumerator = null;

            _initialised = true;
           
        }

        void SetupPathEnumerator()
        {
            var tryAgain = false;
            _current = null;
            // Runs at most twice: a first failure retries only when Impersonation.ForPath returns
            // true, and a second failure rethrows.
            do
            {
                Impersonation.EnsureDriveMapped(_path);

                // A missing directory leaves _current null, so GetChildItems returns no entries.
                if (!FileSystemService.Directory.Exists(false, _path))
                    return;

                try
                {
                    _dirEnumerator = new DirectoryInfo(_path).EnumerateFileSystemInfos("*.*", SearchOption.TopDirectoryOnly)
                        .GetEnumerator();

                    // Primes _current with the first entry; an empty directory leaves it null, so
                    // the batch loop never runs.
                    if (_dirEnumerator.MoveNext())
                        _current = _dirEnumerator.Current;

                    tryAgain = false;
                }
                catch (Exception e)
                {
                    // once only
                    if (tryAgain || !Impersonation.ForPath(_path, e))
                        throw;

                    tryAgain = true;
                }
            } while (tryAgain);
        }

        /// <summary>
        /// Called when reading the next entry fails. A System.IO listing cannot go on after an
        /// error, so the listing ends there. An access error is not recorded; any other error is
        /// recorded as an error item.
        /// </summary>
        FileSystemInfo ExceptionHandler(string path, string filename, Exception ex)
        {
            if (Impersonation.IsAccessException(ex))
                return null;

            // The item kind follows _current, the last entry read successfully. A directory item
            // gets the path combined with the name and a file item just the name, as in
            // GetChildItems.
            var errorItem = _current is DirectoryInfo
                ? (FileSystemItem)new DirectoryItem(Path.Combine(path, filename), System.IO.FileAttributes.Directory, 0)
                : new FileItem(filename, System.IO.FileAttributes.Normal, 0, 0);

            _errorItems.Add(errorItem);

            errorItem.FileSystemState |= FileSystemState.UnableToAccess;

            return null;
        }

        FileSystemInfo NextEntry()
        {
            try
            {
                // Null ends the listing, both at the natural end and after an error, since
                // ExceptionHandler always returns null.
                return _dirEnumerator.MoveNext() ? _dirEnumerator.Current : null;
            }
            catch (Exception e)
            {
                return ExceptionHandler(_path, _current.Name, e);
            }
        }

        public List<FileSystemItem> GetChildItems(int timeout)
        {
            if (!_initialised)
                throw new InvalidOperationException(nameof(RemotingVolumeBrowser) + " : Has not been intialised correctly");

            if(_dirEnumerator == null)
                SetupPathEnumerator();

            var items = new List<FileSystemItem>();
            var timer = Stopwatch.StartNew();
            // A timeout of 0 means no limit. Otherwise, for example, a timeout of 500 stops taking
            // entries once 500 ms have passed and leaves the rest for the next call. The timer is
            // checked only between entries, so one slow entry can overrun it.
            while ((timeout == 0 || timer.ElapsedMilliseconds < timeout) && _current != null)
            {
                // Reparse points are skipped entirely rather than returned as filtered items.
                if (!_current.Attributes.HasFlag(FileAttributes.ReparsePoint))
                {
                    var isDirectory = _current is DirectoryInfo;
                    long modTicks;
                    try
                    {
                        // A failure to read the write time gives 0 instead of dropping the entry.
                        modTicks = _current.LastWriteTimeUtc.Ticks;
                    }
                    catch
                    {
                        modTicks = 0;
                    }

                    // Directory items take the full path, file items only the name.
                    var item = isDirectory
                        ? (FileSystemItem)new DirectoryItem(_current.FullName, _current.Attributes, modTicks)
                        : new FileItem(_current.Name, _current.Attributes, modTicks, ((FileInfo)_current).Length);

                    var regularPath = _current.FullName;
                    // Only directory paths go through NormalizePath before the selection lookup.
                    item.SelectionState = _selectionManager.GetState(isDirectory ? regularPath.NormalizePath() : regularPath, isDirectory ? FileAttributeType.Directory : FileAttributeType.File);

                    // Filters and scan options only add the Filtered flag; the item is still
                    // returned, and its selection state is kept.
                    if (_predicate != null && !_predicate(item))
                        item.FileSystemState |= FileSystemState.Filtered;

                    if (_scanOptions != null)
                    {
                        // Any one excluded category is enough: with IncludeHiddenFiles false, a
                        // hidden file gets Filtered even if the predicate accepted it.
                        if ((!_scanOptions.IncludeHiddenFiles && item.IsHidden) 
                         || (!_scanOptions.IncludeSystemFiles && item.IsSystem) 
                         || (!_scanOptions.IncludePathTooLongFiles && item.IsPathTooLong) 
                         || (!_scanOptions.IncludeAccessDeniedFiles && item.IsAccessDenied))
                        
                            item.FileSystemState |= FileSystemState.Filtered;
                    }

                    items.Add(item);
                }

                // Reading ahead here means a timed-out loop exits with the next entry already in
                // _current for the following call.
                _current = NextEntry();
            }

            // Error items follow this batch's entries. Once the listing has ended, later calls
            // return an empty list until Initialise is called again.
            items.AddRange(_errorItems);
            _errorItems.Clear();

            return items;
        }

        public void Dispose()
        {
        }

        /// <summary>
        /// Builds the state flags for a single path. Any exception, including one from the
        /// predicate, gives the flags gathered so far plus NonExisting. An unknown type gives NonExisting
        /// alone.
        /// </summary>
        public FileSystemState GetState(string path, FileAttributeType type, Predicate<IFilterable> predicate = null)
        {
            var state = FileSystemState.None;
            try
            {
                FileSystemItem item = null;
                
                switch (type)
                {
                    case FileAttributeType.File:
                        // Details come from FileSystemService rather than System.IO, and the
                        // modification date is turned into UTC ticks, like the write times in
                        // GetChildItems.
                        var fileInfo = FileSystemService.GetFileInfo(false, path);
                        if (fileInfo.IsAccessDenied)
                            state |= FileSystemState.AccessDenied;
                        if (fileInfo.IsPathTooLong)
                            state |= FileSystemState.PathTooLong;
                        if (!fileInfo.Exists)
                            state |= FileSystemState.NonExisting;
                        
                        item = new DirectoryItem(fileInfo.FullName, fileInfo.Attributes, fileInfo.ModificationDate.ToUniversalTime().Ticks);
                        item.FileSystemState = state;
                        break;
                    case FileAttributeType.Directory:
                        var folderInfo = FileSystemService.GetFolderInfo(false, path);
                        if (folderInfo.IsAccessDenied)
                            state |= FileSystemState.AccessDenied;
                        if (folderInfo.IsPathTooLong)
                            state |= FileSystemState.PathTooLong;
                        if (!folderInfo.Exists)
                            state |= FileSystemState.NonExisting;

                        item = new DirectoryItem(folderInfo.FullName, folderInfo.Attributes, folderInfo.ModificationDate.ToUniversalTime().Ticks)
                        {
                            FileSystemState = state
                        };
                        break;
                    default:
                        return FileSystemState.NonExisting;
                }

                if (predicate != null && !predicate(item))
                    item.FileSystemState |= FileSystemState.Filtered;

                // _scanOptions is set only by Initialise; while it is null, no scan option is
                // applied here.
                if (_scanOptions != null)
                {
                    if ((!_scanOptions.IncludeHiddenFiles && item.IsHidden)
                     || (!_scanOptions.IncludeSystemFiles && item.IsSystem)
                     || (!_scanOptions.IncludePathTooLongFiles && item.IsPathTooLong)
                     || (!_scanOptions.IncludeAccessDeniedFiles && item.IsAccessDenied))

                        item.FileSystemState |= FileSystemState.Filtered;
                }

                // The result joins the access, path-length and existence flags with any Filtered
                // flag.
                return item.FileSystemState;
            }
            catch (Exception)
            {
                state |= FileSystemState.NonExisting;
            }
            return state;
        }
    }
}
