/*
 * Restores exactly like RestoreOfflineCommProvider; only the logger name differs.
 */
using log4net;
using Microsoft.Practices.Unity;
using GarraLia.ServiceCommon.Protocols;

namespace GarroTia.Communication.Protocols
{
    public class RestoreLocalCommProvider : RestoreOfflineCommProvider
    {
        public RestoreLocalCommProvider(string restoreName, IHttpProtocolProvider protocolProvider, long savesetId, IUnityContainer container, string path, byte cipherVersion)
            : base(restoreName, protocolProvider, savesetId, container, path, cipherVersion)
        {
            // Base constructors run first, so this replaces the logger they set.
            Logger = LogManager.GetLogger("RestoreLocalCommProvider");
        }
    }
}
