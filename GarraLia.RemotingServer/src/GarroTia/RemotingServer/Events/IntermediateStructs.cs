/*
 * Callback shapes the event wrappers use to pass a publisher's event, tagged with its name, to
 * EventBroker's Raise overloads.
 */
using GarraLia.RemotingSharedLib;
using GarroTia.RemotingSharedLib;

namespace GarroTia.RemotingServer.Events
{
    #region Delegates

    public delegate void OnRaiseDelegate(string myEvent, MessageEventArgs args);
    public delegate void OnRaiseProgressDelegate(string myEvent, object sender, ProgressEventArgs args);

    #endregion
}
