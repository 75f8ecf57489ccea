/*
 * Casting an integer outside these explicit, non-contiguous values yields an unnamed VssStatus
 * rather than an error.
 */
namespace GarraLia.ServiceCommon.DTO
{
    public enum VssStatus
    {
        Ok = 2,
        Degraded = 3,
        NonRecoverableError = 7,
        NoContact = 12,
        LostCommunication = 13,
        Installed = 14,
        VSS_BS_HYPERV_PREPARE_BACKUP = 15
    }
}
