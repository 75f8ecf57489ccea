/*
 * Server version states numbered from 1, so a default 0 matches no member.
 */
namespace GarroTia.RemotingSharedLib.Business.Communication
{
    public enum ServerVersionStatus 
    {
        Uploading=1, 
        Completed=2, 
        Depreciated=3,
        Incomplete = 4 
    }
}
