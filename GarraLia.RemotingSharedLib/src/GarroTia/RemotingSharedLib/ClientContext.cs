/*
 * Keeps a session id in the logical call context under a fixed key, so it travels with the logical
 * call flow; reading before any set returns null.
 */
using System.Runtime.Remoting.Messaging;

namespace GarroTia.RemotingSharedLib
{
    public static class ClientContext
    {
        private const string KEY_SID = "ClientContext_SID";

        public static string SID
        {
            get { return CallContext.LogicalGetData(KEY_SID) as string; }
            set { CallContext.LogicalSetData(KEY_SID, value); }
        }
    }
}
