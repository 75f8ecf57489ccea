/*
 * Wraps an older row layout as an IItem. Which constructor the caller invokes picks the kind of
 * item: the nine-argument form creates a DapperFileItem and the three-argument form creates a
 * DirectoryItem.
 */
using GarroTia.RemotingSharedLib.Business.SaveSetContent;

namespace GarroTia.DataAccess
{
    public class LegacyDapperItemWrapper
    {
        private readonly IItem _item;

        public LegacyDapperItemWrapper(long Id, long? ParentId, string ParentFullName, string FileName, long Size, long State, long ModificationDate, byte[] Hash, long processed)
        {
            // The stored path is split into parent directory and file name, and Path.Combine
            // rejoins them. The Hash and processed arguments are not copied into the item.
            _item = new DapperFileItem
                        {
                            Id = Id,
                            ParentId = ParentId,
                            Path = Alphaleonis.Win32.Filesystem.Path.Combine(ParentFullName, FileName),
                            State = (FileState)State,
                            Time = ModificationDate,
                            Size = Size
                        };
        }

        public LegacyDapperItemWrapper(long Id, long? ParentId, string FullName)
        {
            // The DirectoryItem Path setter appends a trailing separator when FullName lacks one.
            _item = new GarroTia.DataAccess.Repositories.DirectoryItem
                        {
                            Id = Id,
                            ParentId = ParentId,
                            Path = FullName
                        };
        }

        public IItem GetItem()
        {
            return _item;
        }
    }
}
