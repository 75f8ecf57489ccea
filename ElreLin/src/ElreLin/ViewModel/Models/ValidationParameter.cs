/*
 * Holds a fixed table of confirmation-dialog settings, one entry per handled ActionToValidate
 * value. Each entry holds a title, message, message type, timeout, and getter/setter pairs for the
 * don't-display and don't-do-action preferences. The static constructor builds the table once, and
 * Find returns the shared entry for an action.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using CommonServiceLocator;
using GarraLia.Common.Service;
using GarraLia.Localization;
using GarraLia.RemotingClient;
using GarraLia.RemotingSharedLib;
using GarraLia.RemotingSharedLib.Business;
using GarraLia.RemotingSharedLib.Business.Preferences;

namespace ElreLin.ViewModel.Models
{
	public class ValidationParameter
	{
		/// <summary>
		/// Entries are shared, not copied, so setting Message, MessageType, Timeout or
		/// ActionToValidate on a found entry changes it for every later Find.
		/// </summary>
		private static readonly List<ValidationParameter> ValidationParameters;
		public ActionToValidate ActionToValidate { get; set; }

		public string Title { get; private set; }
		public string Message { get; set; }
		public MessageType MessageType { get; set; }
		public Action<IRemotingServerApplicationPref, bool> DontDisplayMessageSetter { get; private set; }
		public Func<IRemotingServerApplicationPref, bool> DontDisplayMessageGetter { get; private set; }
		public Action<IRemotingServerApplicationPref, bool> DontDoActionSetter { get; private set; }
		public Func<IRemotingServerApplicationPref, bool> DontDoActionGetter { get; private set; }
		public TimeSpan? Timeout { get; set; }

		/// <summary>
		/// Uses First, so an action with no entry, meaning anything other than Backup and
		/// ExecuteOfflineBackup, throws InvalidOperationException.
		/// </summary>
		public static ValidationParameter Find(ActionToValidate action)
		{
			return ValidationParameters.First(s => s.ActionToValidate == action);
		}

		static ValidationParameter()
		{
			// The ExecuteOfflineBackup entry uses constant-false getters and no-op setters for
			// both preferences, with a 20-second timeout.
			ValidationParameters = new List<ValidationParameter>
				{
					new ValidationParameter
						{
							// The don't-display flag is read from
							// DontDisplayNetworkConnectedMessage but written through the
							// IRemotingClient resolved from ServiceLocator at call time, ignoring
							// the preferences argument. The don't-do-action pair is constant false
							// and a no-op, and the timeout is 10 seconds.
							ActionToValidate = ActionToValidate.Backup,
							Title = LocalizedStrings.Instance.backup,
							Message = LocalizedStrings.Instance.networkConnected_BackupQuestion,
							MessageType = MessageType.Question,
							DontDisplayMessageGetter = p => p.DontDisplayNetworkConnectedMessage,
							DontDisplayMessageSetter = (p, value) => ServiceLocator.Current.GetInstance<IRemotingClient>().SetPreferencesDontDisplayNetworkConnectedMessage(value),
							DontDoActionGetter = p => false,
							DontDoActionSetter = (p, value) => { ;},
                            Timeout = TimeSpan.FromSeconds(10), 
						},
					new ValidationParameter
						{
							 ActionToValidate = ActionToValidate.ExecuteOfflineBackup,
							 Title = LocalizedStrings.Instance.backup,
							 Message = LocalizedStrings.Instance.WarningOffline_BackupQuestion,
							 MessageType = MessageType.Question,
							 DontDisplayMessageGetter = p => false,
							 DontDisplayMessageSetter = (p, value) => {; },
							 DontDoActionGetter = p => false, 
							 DontDoActionSetter = (p, value) => { ;},
							 Timeout = TimeSpan.FromSeconds(20), 
						}
				};
		}
	}
}
