/*
 * Defines polling, synchro connection by string id and connection state, and raises events for
 * updates and synchro connections.
 */
using GarraLia.RemotingSharedLib;

namespace GarraLia.ServiceCommon.ControlStation
{
    public interface IControlStationManager
    {
        event RaiseCSUpdatedEventHandler RaiseCSUpdated;
        event RaiseCSSynchroConnectedEventHandler RaiseCSSynchroConnected;

        void DoPolling();

        void ConnectSynchro(string id);
        bool IsConnected { get; }
    }
}
