/*
 * Contract for Connect and Disconnect, which IRemotingClient inherits.
 */
namespace GarraLia.RemotingSharedLib
{
    public interface IRemotingProxy
    {
        void Connect();
        void Disconnect();
    }
}
