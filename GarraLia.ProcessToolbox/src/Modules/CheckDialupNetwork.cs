/*
 * Blocks a backup or restore step when a limited network adapter is present and the stored
 * preferences or the user refuse to go on. Start asks CheckNetworkLimitation and, on a positive
 * answer, logs the adapter and throws NetworkLimitationException. The four services come from
 * Unity property injection, so Start needs an instance the container has built up.
 */
using GarraLia.RemotingSharedLib.Business;
using GarraLia.RemotingSharedLib.Business.Preferences;
using Unity;
using GarraLia.ProcessToolbox.Interfaces;
using GarraLia.ServiceCommon.Environment;
using GarraLia.ServiceCommon.Exceptions;
using GarraLia.ServiceCommon.Services;

namespace GarraLia.ProcessToolbox.Modules
{
	public class CheckDialupNetwork : IProcessTask
	{
		private readonly ActionToValidate _action;

		[Dependency]
		public IUserValidationHelper ValidationHelper { get; set; }
		[Dependency]
		public ILogService Log { get; set; }
		[Dependency]
		public IEnvironment Environment { get; set; }
		[Dependency]
		public IApplicationPreferences Preferences { get; set; }

		/// <summary>
		/// Indicates if the network limitation check is enabled
		/// </summary>
		private readonly bool _checkNetworkLimitationEnabled;

		/// <summary>
		/// Initializes a new instance of the CheckDialupNetwork class
		/// </summary>
		/// <param name="action">Action to validate (backup or restore)</param>
		public CheckDialupNetwork(ActionToValidate action, bool checkNetworkLimitationEnabled)
		{
			_action = action;
			_checkNetworkLimitationEnabled = checkNetworkLimitationEnabled;
		}

		public void Start()
		{
			Log.Info("Checking network limitation...");

			NetworkAdapterInfo network;
			bool limitationDetected = CheckNetworkLimitation(_action, _checkNetworkLimitationEnabled, Preferences, out network);

			if (limitationDetected)
				Log.Info("3G network adapter detected:  {0}", network != null ? network.Description : "unknown adapter");

            // Stopping is signalled only by this exception, since Start returns nothing.
            if (limitationDetected)
                throw new NetworkLimitationException();
		}

		public void Cancel()
		{
		}

		private bool CheckNetworkLimitation(ActionToValidate action, bool checkNetworkLimitationEnabled, IApplicationPreferences userOptions, out NetworkAdapterInfo networkAdapter)
		{
			bool result = false;

			networkAdapter = Environment.Get3GPAdapter();
			// When the check is disabled or no adapter is found, the result stays false and no
			// prompt is shown.
			if (checkNetworkLimitationEnabled && networkAdapter != null)
			{
				// A stored choice to hide the message replaces the prompt with the
				// DontStartBackupWithNetworkLimitation setting; otherwise a false answer from the
				// prompt counts as a limitation.
				if (userOptions.DontDisplayNetworkLimitationMessage)
					result = userOptions.DontStartBackupWithNetworkLimitation;
				else
					result = !ValidationHelper.PromptUserValidation(action, false);
			}
			return result;
		}
	}
}
