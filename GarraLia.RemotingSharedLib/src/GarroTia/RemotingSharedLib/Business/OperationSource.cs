/*
 * Enum of operation origins, with Unknown as the zero default.
 */
namespace GarroTia.RemotingSharedLib.Business
{
    public enum OperationSource
    {
        Unknown,
        Backup,
        Restore,
        Update
    }
}
