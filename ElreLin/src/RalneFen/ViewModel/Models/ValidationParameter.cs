/*
 * Looks up fixed confirmation-prompt settings for an action to validate. Each entry holds a title,
 * message, message type and timeout, plus delegates that read and write "don't display" and "don't
 * do action" flags in the application preferences.
 */
using System;
using System.Linq;
using System.Collections.Generic;

using GarroTia.Common.Service;
using GarroTia.Localization;
using GarroTia.RemotingSharedLib.Business;
using GarroTia.RemotingSharedLib.Business.Preferences;

namespace RalneFen.ViewModel.Models
{
	public class ValidationParameter
	{
		/// <summary>
		/// Built once when the type is first used, so the localized strings are read at that
		/// moment. Only the Backup entry is tied to a stored flag; its other delegates, and those
		/// of BackupOffline, return false or do nothing.
		/// </summary>
		private static readonly List<ValidationParameter> ValidationParameters
			= new List<ValidationParameter>
				{
					new ValidationParameter
					{
						ActionToValidate = ActionToValidate.Backup,
						Title = LocalizedStrings.Instance.backup,
						Message = LocalizedStrings.Instance.networkConnected_BackupQuestion,
						MessageType = MessageType.Warning,
						DontDisplayMessageGetter = p => p.Server.DontDisplayNetworkConnectedMessage,
						DontDisplayMessageSetter = (p, value) => p.Server.DontDisplayNetworkConnectedMessage = value,
						DontDoActionGetter = p => false,
						DontDoActionSetter = (p, value) => { },
						Timeout = TimeSpan.FromSeconds(10)
					},
					new ValidationParameter
					{
						ActionToValidate = ActionToValidate.BackupOffline,
						Title = LocalizedStrings.Instance.backup,
						Message = LocalizedStrings.Instance.WarningOffline_BackupQuestion,
						MessageType = MessageType.Warning,
						DontDisplayMessageGetter = p => false,
						DontDisplayMessageSetter = (p, value) => { },
						DontDoActionGetter = p => false,
						DontDoActionSetter = (p, value) => { },
						Timeout = TimeSpan.FromSeconds(20)
					}
				};

		public ActionToValidate ActionToValidate { get; set; }
		public string Title { get; private set; }
		public string Message { get; set; }
		public MessageType MessageType { get; set; }

		public Action<IApplicationPreferences, bool> DontDisplayMessageSetter { get; private set; }
		public Func<IApplicationPreferences, bool> DontDisplayMessageGetter { get; private set; }

		public Action<IApplicationPreferences, bool> DontDoActionSetter { get; private set; }
		public Func<IApplicationPreferences, bool> DontDoActionGetter { get; private set; }

		public TimeSpan? Timeout { get; set; }

		/// <summary>
		/// First throws InvalidOperationException when no entry matches, which is the case for any
		/// action other than Backup or BackupOffline.
		/// </summary>
		public static ValidationParameter Find(ActionToValidate action)
		{
			return ValidationParameters.First(s => s.ActionToValidate == action);
		}
	}
}
