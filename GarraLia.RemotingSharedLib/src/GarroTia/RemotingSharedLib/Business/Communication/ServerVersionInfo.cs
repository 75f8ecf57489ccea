/*
 * Holds a ServerVersionStatus with a 64-bit total size and block count, and carries no
 * serialization attributes.
 */
namespace GarroTia.RemotingSharedLib.Business.Communication
{
    public class ServerVersionInfo
    {
        public ServerVersionStatus Status { get; set; }
        public long TotalSize { get; set; }
        public long BlockCount { get; set; }
    }
}
