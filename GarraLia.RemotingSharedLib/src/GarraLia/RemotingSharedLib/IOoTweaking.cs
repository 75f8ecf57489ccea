/*
 * Contract exposing Poll, a request replay count and a maintenance mode switch.
 */
namespace GarraLia.RemotingSharedLib
{
    public interface IOoTweaking
    {
        bool Poll();
        void SetRequestReplay(int count);
        void SetMaintenanceMode(bool maintenanceMode);
    }
}
