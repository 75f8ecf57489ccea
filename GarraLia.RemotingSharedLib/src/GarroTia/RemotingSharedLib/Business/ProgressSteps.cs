/*
 * Progress phases numbered 0 to 4, from Init first to Cancel last.
 */
namespace GarroTia.RemotingSharedLib.Business
{
    public enum ProgressSteps
    {
        Init = 0,
        Processing = 1,
        Finalisation = 2,
        Synchronisation = 3,
        Cancel = 4
    }
}
