/*
 * Enumerates job kinds by explicit integer; CheckForUpdate shares Update's value 2, so a switch
 * cannot list both as cases.
 */
namespace GarraLia.ServiceCommon.Business
{
    public enum JobKind
    {
        Backup = 0,
        Restore = 1,
        Update = 2,
        Shutdown = 3,
        Sync = 4,
        Polling = 5,
        CheckForUpdate = Update,
        Synchronisation = 7,
        Polls = 8
    }
}
