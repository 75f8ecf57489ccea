/*
 * Enum marking an item as a file (0) or a folder (1).
 */
namespace GarroTia.RemotingSharedLib.Business
{
    public enum ItemFlags
    {
        File = 0,
        Folder = 1
    }
}
