/*
 * Pairs a stored FileState with a long timestamp for an item's database state.
 */
using GarraLia.RemotingSharedLib.Business.SaveSetContent;

namespace GarroTia.RemotingSharedLib.Business.SaveSetContent
{
    public interface IFileSystemDbState
    {
        FileState DbState { get; set; }
        long Time { get; set; }
    }
}
