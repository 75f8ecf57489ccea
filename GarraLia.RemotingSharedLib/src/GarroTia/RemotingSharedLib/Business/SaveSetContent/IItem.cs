/*
 * Common stored-item fields; ParentId is nullable, so an item can exist without a parent id.
 */
using GarraLia.RemotingSharedLib.Business.SaveSetContent;

namespace GarroTia.RemotingSharedLib.Business.SaveSetContent
{
    public interface IItem
    {
        long Id { get; set; }
        string Path { get; set; }
        FileState State { get; set; }
        long? ParentId { get; set; }
    }
}
