/*
 * Directory contract combining the file-system item with filtering. It reports whether it has
 * subdirectories, restorable items, any items, or items in given FileStates. It lists children as
 * an array through GetAll or as an enumerable through GetAllForCount, both shaped by ScanOptions.
 */
using System.Collections.Generic;
using GarraLia.RemotingSharedLib.Business.SaveSetContent;
using GarroTia.RemotingSharedLib.Business.SaveSetContent;

namespace GarroTia.RemotingSharedLib.Business.IOSystem
{
    public interface IDirectoryFS : IIOFileSystem, IFilterableDirectory
    {
        bool HasSubDirectories { get; }
        bool HasRestorableItems();

        bool ContainsItemsByState(List<FileState> states);
 
        bool ContainsItems();

        IIOFileSystem[] GetAll(ScanOptions scanOptions);

        IEnumerable<IIOFileSystem> GetAllForCount(ScanOptions scanOptions);
    }

}
