/*
 * Defines the contract for a disk-view factory. It turns file system objects, drives and network
 * shares into ItemBase and FolderItem entries, keeps them in a cache keyed by path, applies two
 * file filter predicates and the current selections, and reports path accessibility changes
 * through an event. FileOperation and FileOperationResult name a create or delete request and its
 * possible outcomes. FactoryType switches between the DB and IO kinds of file system source.
 */
using System;
using System.Collections.Generic;
using GarroTia.RemotingSharedLib;
using GarroTia.RemotingSharedLib.Business;
using GarroTia.RemotingSharedLib.Business.IOSystem;
using GarroTia.RemotingSharedLib.Business.Preferences;
using GarroTia.RemotingSharedLib.Business.SaveSetContent;

namespace GarroTia.ViewModel.Common.Data.DiskView
{
    public enum FileOperation
    {
        Create,
        Delete
    }

    public enum FileOperationResult
    {
        Exists,
        CreationError,
        DeletionError,
        InvalidPath,
        Created,
        Deleted
    }
    public interface IItemBaseFactory
    {
        FileSystemFactoryType FactoryType { get; set; }
        IRemotingClient RemotingClient { get; }
        ISaveSetPreferences SaveSetPreferences { get; }
        /// <summary>
        /// GetChildren and GetItem both receive the current selection list alongside the folder or
        /// file they build items for.
        /// </summary>
        IEnumerable<ItemBase> GetChildren(FolderItem folder, IList<ISelectionItem> selections);
        ItemBase GetItem(IIOFileSystem file, IList<ISelectionItem> selections);
        ItemBase GetItemFromCache(string path);
        bool HasChildren(FolderItem item);
        void AddToCache(IIOFileSystem directoryFS, ItemBase driveItem);
        /// <summary>
        /// The drive and network variants fill the caller's res collection and also return a single
        /// FolderItem.
        /// </summary>
        FolderItem AddDrivesFolderItems(IList<ISelectionItem> selections, ICollection<FolderItem> res, IDirectoryFS[] drives);
        FolderItem AddNetworkFolderItems(IList<ISelectionItem> selections, ICollection<FolderItem> res, IDirectoryFS[] networkShares);
        /// <summary>
        /// Create and rename hand back an IDirectoryFS for the resulting path rather than a
        /// FileOperationResult.
        /// </summary>
        IDirectoryFS CreateNewFolderItem(string path);
        IDirectoryFS RenameFolderItem(string oldPath, string newPath);
        /// <summary>
        /// Return true if the file contained in the db 
        /// </summary>
        /// <param name="path">the file to check exist int the FSDB </param>
        bool DBFileFSExists(string path);
        /// <summary>
        /// Clears this instance.
        /// </summary>
        void ClearCache();

        /// <summary>
        /// Two separate settable predicates over IFilterable, so callers can replace either filter
        /// at run time.
        /// </summary>
        Predicate<IFilterable> FileFilter { get; set; }
        Predicate<IFilterable> ItemFileFilter { get; set; }
        ScanOptions ScanOptions { get; }

        bool WatchFileSystemChanges { get; set; }

        /// <summary>
        /// Invalidation targets one path's children, whereas ClearCache empties the whole cache.
        /// </summary>
        void InvalidateChildrenCache(string path);
        /// <summary>
        /// Refreshes the file/folderItems state with selections
        /// </summary>
        void RefreshSelection(IList<ISelectionItem> selections);

        event EventHandler<PathEventArgs> PathAccessibilityChanged;
        /// <summary>
        /// Raising for a path notifies PathAccessibilityChanged subscribers with PathEventArgs.
        /// </summary>
        void RaisePathAccessibilityChanged(string path);

        /// <summary>
        /// Load IIOFileSystem from IO disk
        /// </summary>
        IIOFileSystem LoadFileObject(string path, FileAttributeType fileAttributeType, IDirectoryFS parent);

        /// <summary>
        /// Takes an array of FileState values, so one call can test several states for the same
        /// path.
        /// </summary>
        bool DBContainsItemsByState(string path, FileState[] aItemStates);

        /// <summary>
        /// Returns nothing, so any count it produces is not delivered through this call.
        /// </summary>
        void StartCountRestoreSelectionFiles(
            // a RemotingClient on the right host needed to reach DB on that host !!
            IRemotingClient realRemotingClient,
            IRemotingSaveSet remotingSaveSet,
            List<string> pathsToCount,
            string sourceId,
            IEnumerable<FileFilter> fileFilters,
            bool countByFilter);
    }
}
