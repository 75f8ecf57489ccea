/*
 * Restores from a local copy exactly as RestoreOfflineCommProvider does; only the logger is
 * replaced by one named for this class.
 */
using NLog;
using GarraLia.Communication.Protocols;
using GarraLia.ServiceCommon.Protocols;
using Unity;

namespace GarraLia.Communication.Protocols {
	public class RestoreLocalCommProvider : RestoreOfflineCommProvider {
		#region Constructor
		public RestoreLocalCommProvider(string restoreName, IHttpProtocolProvider protocolProvider, long savesetId, IUnityContainer container, string path, byte cipherVersion)
			: base(restoreName, protocolProvider, savesetId, container, path, cipherVersion) {
			_logger = LogManager.GetCurrentClassLogger();
		}
		#endregion
	}
}
