/*
 * Edits the alert and email-report settings stored in the remoting client's application
 * preferences. SetOriginalValues copies those preferences into the bindable properties, and every
 * property setter then marks the model dirty. CancelChanges reloads the properties from the
 * preferences. ApplyChanges validates the edits, writes them back and saves the preferences, then
 * brings the user's report record into line with them. After that it logs the action and one user
 * command per enabled option, saves the configuration and clears Dirty.
 */
using System.Collections.Generic;

using GarroTia.Common.Service;
using GarroTia.Localization;
using GarroTia.RemotingSharedLib;
using GarroTia.RemotingSharedLib.Business;
using GarroTia.RemotingSharedLib.Business.Preferences;
using GarroTia.RemotingSharedLib.Business.UserContent;
using GarroTia.Utils.Extensions.Core;
using GarroTia.ViewModel.Common;
using GarroTia.ViewModel.Common.ConfigurationModel;

namespace RalneFen.ViewModel.Models.ConfigurationModel
{
	public class AlertsViewModel : ConfigurationViewModelBase
	{
		#region Fields

		private bool _sendReport;
		private string _emailAddress;
		private SendReportOptions _selectedEmailReportOption;
		
		/// <summary>
		/// Set to true by every binding setter, even when the new value equals the old one. Cleared
		/// by SetOriginalValues, CancelChanges and a completed ApplyChanges.
		/// </summary>
		private bool _dirty;

		private bool _isRetentionAlert;
		/// <summary>
		/// Null means the percentage was left empty. ApplyChanges refuses to save while
		/// IsRetentionAlert is on and this is null; StorageGainAlertPercentage follows the same
		/// rule with IsStorageGainAlert.
		/// </summary>
		private double? _retentionAlertPercentage;
		private bool _isEmptySelectionAlert;
		private bool _isStorageGainAlert;
		private double? _storageGainAlertPercentage;
		private bool _isAutomaticAnalysisAlert;
		private long _automaticAnalysisInterval;
		private bool _isCorruptedDiskAlert;
		private bool _isRansomwareAlert;
		
		#endregion
		#region Binding Properties

		public bool SendReport
		{
			get { return _sendReport; }
			set
			{
				SetProperty(ref _sendReport, value, "SendReport");
				// Marking dirty after every assignment means loading values through these setters
				// also dirties the model, so loaders must clear Dirty last.
				Dirty = true;
			}
		}

		public string EmailAddress
		{
			get { return _emailAddress; }
			set
			{
				SetProperty(ref _emailAddress, value, "EmailAddress");
				Dirty = true;
			}
		}

		public SendReportOptions SelectedEmailReportOption
		{
			get { return _selectedEmailReportOption; }
			set
			{
				SetProperty(ref _selectedEmailReportOption, value, "SelectedEmailReportOption");
				Dirty = true;
			}
		}

		public bool IsRetentionAlert
		{
			get { return _isRetentionAlert; }
			set
			{
				SetProperty(ref _isRetentionAlert, value, "IsRetentionAlert");
				Dirty = true;
			}
		}

		public double? RetentionAlertPercentage
		{
			get { return _retentionAlertPercentage; }
			set
			{
				SetProperty(ref _retentionAlertPercentage, value, "RetentionAlertPercentage");
				Dirty = true;
			}
		}

		public bool IsEmptySelectionAlert
		{
			get { return _isEmptySelectionAlert; }
			set
			{
				SetProperty(ref _isEmptySelectionAlert, value, "IsEmptySelectionAlert");
				Dirty = true;
			}
		}

		public bool IsStorageGainAlert
		{
			get { return _isStorageGainAlert; }
			set
			{
				SetProperty(ref _isStorageGainAlert, value, "IsStorageGainAlert");
				Dirty = true;
			}
		}

		public double? StorageGainAlertPercentage
		{
			get { return _storageGainAlertPercentage; }
			set
			{
				SetProperty(ref _storageGainAlertPercentage, value, "StorageGainAlertPercentage");
				Dirty = true;
			}
		}

		public bool IsAutomaticAnalysisAlert
		{
			get { return _isAutomaticAnalysisAlert; }
			set
			{
				SetProperty(ref _isAutomaticAnalysisAlert, value, "IsAutomaticAnalysisAlert");
				Dirty = true;
			}
		}

		public long AutomaticAnalysisInterval
		{
			get { return _automaticAnalysisInterval; }
			set
			{
				SetProperty(ref _automaticAnalysisInterval, value, "AutomaticAnalysisInterval");
				Dirty = true;
			}
		}

		public bool IsCorruptedDiskAlert
		{
			get { return _isCorruptedDiskAlert; }
			set
			{
				SetProperty(ref _isCorruptedDiskAlert, value, "IsCorruptedDiskAlert");
				Dirty = true;
			}
		}

		public bool IsRansomwareAlert
		{
			get { return _isRansomwareAlert; }
			set
			{
				SetProperty(ref _isRansomwareAlert, value, "IsRansomwareAlert");
				Dirty = true;
			}
		}
		#endregion

		public AlertsViewModel(IViewModelSelector modelSelector)
			: base(modelSelector)
		{
			// Fills the properties from the current preferences; SetOriginalValues ends by
			// clearing the Dirty flag that its own assignments set.
			SetOriginalValues();
		}

		#region base Methods
		public override bool IsDirty { get { return Dirty; } }

		public override void CancelChanges()
		{
			SetOriginalValues();
			Dirty = false;
		}

		public override void ApplyChanges()
		{
			// && binds tighter than ||, so this reads as (retention on and no percentage) or
			// (storage gain on and no percentage). For example, retention on with a null
			// percentage shows the warning, saves nothing and leaves Dirty set.
			if (IsRetentionAlert && RetentionAlertPercentage == null || IsStorageGainAlert && StorageGainAlertPercentage == null)
			{
				GetService<IDialogService>().ShowMessage(Strings.custom_app_warning, Strings.group_application_custom, System.Windows.MessageBoxButton.OK, MessageType.Warning);
				return;
			}

			// When synchronization fails, the edits are thrown away by reloading from the
			// preferences rather than being kept pending. This runs before the email check, so a
			// failed sync wins over an invalid address.
			if (!_modelSelector.SynchronizeConfiguration())
			{
				CancelChanges();
				return;
			}

			// The address is checked only when reports are enabled; an invalid one aborts before
			// anything is written and leaves Dirty set.
			if (SendReport && !_emailAddress.IsValidEmailAdress())
			{
				GetService<IDialogService>().ShowMessage(Strings.email_format_error, Strings.EmailFormatErrorTitle, System.Windows.MessageBoxButton.OK, MessageType.Error);
				return;
			}

			IApplicationPreferences prefs = _modelSelector.RemotingClientInstance.ApplicationPreferences;
			prefs.Server.Email = _emailAddress;
			prefs.Server.DontSendReport = !SendReport;
			// Both report flags are reset first, so disabled reports, or an option the switch does
			// not match, leave both false; the switch then sets at most one of them.
			prefs.Server.SendReportAfterEachBackup = false;
			prefs.Server.SendReportOnlyWhenErrorOnBackup = false;
			if (SendReport)
			{
				switch (_selectedEmailReportOption)
				{
					case SendReportOptions.AfterEachBackup:
						prefs.Server.SendReportAfterEachBackup = true;
						prefs.Server.SendReportOnlyWhenErrorOnBackup = false;
						break;
					case SendReportOptions.OnlyWhenErrorInBackup:
						prefs.Server.SendReportOnlyWhenErrorOnBackup = true;
						prefs.Server.SendReportAfterEachBackup = false;
						break;
				}
			}

			prefs.Server.IsRetentionAlert = IsRetentionAlert;
			// A null percentage is stored as 0; the earlier check means that can only happen while
			// the matching alert is off.
			prefs.Server.RetentionAlertPercentage = RetentionAlertPercentage == null ? 0 : RetentionAlertPercentage.GetValueOrDefault();
			prefs.Server.IsEmptySelectionAlert = IsEmptySelectionAlert;
			prefs.Server.IsStorageGainAlert = IsStorageGainAlert;
			prefs.Server.StorageGainAlertPercentage = StorageGainAlertPercentage == null ? 0 : StorageGainAlertPercentage.GetValueOrDefault();
			prefs.Server.IsAutomaticAnalysisAlert = IsAutomaticAnalysisAlert;
			prefs.Server.AutomaticAnalysisIntervall = AutomaticAnalysisInterval;
			prefs.Server.IsCorruptedDiskAlert = IsCorruptedDiskAlert;
			prefs.Server.IsRansomwareAlert = IsRansomwareAlert;

			// SetUserInfoReportDetails reads the report flags and email just assigned to prefs, so
			// it must run after these assignments.
			_modelSelector.RemotingClientInstance.SavePreferences();
			SetUserInfoReportDetails();

			// Records the settings snapshot from GetActionContext as a user action.
			UserActionSerializer.AddUserAction(_modelSelector.RemotingClientInstance, UserActionType.ChangeAlertsComponentSettings, GetActionContext());

			//add user command for Alerts
			if (SendReport)
				_modelSelector.RemotingClientInstance.AddUserCommand(new UserCommand { CommandName = HistoryCommand.SendReportPerMailForAlerts.ToString(), ScreenName = GetType().Name });
			// One command is added per enabled option on every completed apply, whether or not
			// that option changed; disabled options add none.
			if (IsRetentionAlert)
				_modelSelector.RemotingClientInstance.AddUserCommand(new UserCommand { CommandName = HistoryCommand.RetentionAlertPerMailForAlerts.ToString(), ScreenName = GetType().Name });
			if (IsEmptySelectionAlert)
				_modelSelector.RemotingClientInstance.AddUserCommand(new UserCommand { CommandName = HistoryCommand.EmptySelectionAlertPerMailForAlerts.ToString(), ScreenName = GetType().Name });
			if (IsStorageGainAlert)
				_modelSelector.RemotingClientInstance.AddUserCommand(new UserCommand { CommandName = HistoryCommand.StorageGainAlertPerMailForAlerts.ToString(), ScreenName = GetType().Name });
			if (IsAutomaticAnalysisAlert)
				_modelSelector.RemotingClientInstance.AddUserCommand(new UserCommand { CommandName = HistoryCommand.AutomaticAnalysisAlertPerMailForAlerts.ToString(), ScreenName = GetType().Name });
			if (IsCorruptedDiskAlert)
				_modelSelector.RemotingClientInstance.AddUserCommand(new UserCommand { CommandName = HistoryCommand.CorruptedDiskAlertPerMailForAlerts.ToString(), ScreenName = GetType().Name });
			if (IsRansomwareAlert)
				_modelSelector.RemotingClientInstance.AddUserCommand(new UserCommand { CommandName = HistoryCommand.RansomwareAlertPerMailForAlerts.ToString(), ScreenName = GetType().Name });
			//endof add user command for Alerts

			_modelSelector.RemotingClientInstance.SaveConfiguration();
			// Cleared only on this path; every early return above leaves Dirty as it was.
			Dirty = false;
		}

		/// <summary>
		/// Returns an anonymous snapshot of the current settings, used as the context of the logged
		/// user action.
		/// </summary>
		public override object GetActionContext()
		{
			return
				new
				{
					SelectedEmailReportOption,
					EmailAddress,
					IsEmptySelectionAlert,
					IsAutomaticAnalysisAlert,
					AutomaticAnalysisInterval,
					IsStorageGainAlert,
					StorageGainAlertPercentage,
					IsRetentionAlert,
					RetentionAlertPercentage,
					IsCorruptedDiskAlert,
					IsRansomwareAlert
				};
		}

		#endregion
		#region Helpers
		/// <summary>
		/// set or update the user Report
		/// </summary>
		private void SetUserInfoReportDetails()
		{
			// Tracks whether the report record was rebuilt or changed, so SetUserReportInfo is
			// called only when needed.
			bool needsSetReportInfo = false;
			IApplicationPreferences userAppPrefSettings = _modelSelector.RemotingClientInstance.ApplicationPreferences;
			Report userInfoReport = _modelSelector.RemotingClientInstance.UserInfo.Report;
			// A missing report, or one whose frequency is empty or whitespace, is replaced by a
			// new record built from the preferences.
			if (userInfoReport == null || string.IsNullOrEmpty(userInfoReport.ReportFrequency) || userInfoReport.ReportFrequency.Trim() == "")
			{
				userInfoReport = new Report();
				needsSetReportInfo = true;

				if (userAppPrefSettings.Server.SendReportOnlyWhenErrorOnBackup)
				{
					userInfoReport.ReportFrequency = ReportFrequency.DefaultValueMinutes.ToString();
					userInfoReport.ReportMailAddress = userAppPrefSettings.Server.Email.Trim().ToLower();
					// ReportOption is "1" for errors-only reports and "0" otherwise; the frequency
					// is DefaultValueMinutes whenever either report mode is on.
					userInfoReport.ReportOption = 1.ToString();
				}
				else if (userAppPrefSettings.Server.SendReportAfterEachBackup)
				{
					userInfoReport.ReportFrequency = ReportFrequency.DefaultValueMinutes.ToString();
					userInfoReport.ReportMailAddress = userAppPrefSettings.Server.Email.Trim().ToLower();
					userInfoReport.ReportOption = 0.ToString();
				}
				else
				{
					// With both report modes off, the new record gets NotSpecified and an empty
					// address.
					userInfoReport.ReportFrequency = ReportFrequency.NotSpecified.ToString();
					userInfoReport.ReportMailAddress = string.Empty;
					userInfoReport.ReportOption = 0.ToString();
				}
			}
			else
			{
				// These are the values the record should hold given the current preferences; the
				// same rules as the new-record branch.
				string computedReportFrequency = userAppPrefSettings.Server.SendReportAfterEachBackup || userAppPrefSettings.Server.SendReportOnlyWhenErrorOnBackup ? ReportFrequency.DefaultValueMinutes.ToString() : ReportFrequency.NotSpecified.ToString();
				string computedReportOption = userAppPrefSettings.Server.SendReportOnlyWhenErrorOnBackup ? 1.ToString() : 0.ToString();

				if (userInfoReport.ReportFrequency != computedReportFrequency
					|| string.IsNullOrEmpty(userInfoReport.ReportMailAddress)
					|| userInfoReport.ReportMailAddress.Trim().ToLower() != userAppPrefSettings.Server.Email.Trim().ToLower()
					|| userInfoReport.ReportOption != computedReportOption
				)
				{
					userInfoReport.ReportFrequency = computedReportFrequency;
					userInfoReport.ReportMailAddress = userAppPrefSettings.Server.Email.Trim().ToLower();
					if (userAppPrefSettings.Server.SendReportOnlyWhenErrorOnBackup)
						userInfoReport.ReportOption = 1.ToString();
					else
						userInfoReport.ReportOption = 0.ToString();

					needsSetReportInfo = true;
				}
			}

			if (needsSetReportInfo)
			{
				// The updated record is stored on UserInfo before SetUserReportInfo is called.
				_modelSelector.RemotingClientInstance.UserInfo.Report = userInfoReport;
				_modelSelector.RemotingClientInstance.SetUserReportInfo();
			}
		}

		protected override void SetOriginalValues()
		{
			IApplicationPreferences prefs = _modelSelector.RemotingClientInstance.ApplicationPreferences;
			SendReport = !prefs.Server.DontSendReport;
			// Defaults to AfterEachBackup; OnlyWhenErrorInBackup is chosen only when reports are
			// on and the errors-only flag is set, so disabled reports always show AfterEachBackup.
			SelectedEmailReportOption = SendReportOptions.AfterEachBackup;
			if (SendReport)
				if (prefs.Server.SendReportOnlyWhenErrorOnBackup)
					SelectedEmailReportOption = SendReportOptions.OnlyWhenErrorInBackup;
			EmailAddress = prefs.Server.Email;
			IsRetentionAlert = prefs.Server.IsRetentionAlert;
			RetentionAlertPercentage = prefs.Server.RetentionAlertPercentage;
			IsEmptySelectionAlert = prefs.Server.IsEmptySelectionAlert;
			IsStorageGainAlert = prefs.Server.IsStorageGainAlert;
			StorageGainAlertPercentage = prefs.Server.StorageGainAlertPercentage;
			IsAutomaticAnalysisAlert = prefs.Server.IsAutomaticAnalysisAlert;
			AutomaticAnalysisInterval = prefs.Server.AutomaticAnalysisIntervall;
			IsCorruptedDiskAlert = prefs.Server.IsCorruptedDiskAlert;
			IsRansomwareAlert = prefs.Server.IsRansomwareAlert;
			// Must come last: every assignment above went through a setter that set Dirty to true.
			Dirty = false;
		}

		#endregion

		/// <summary>
		/// Public and settable, and also the value behind IsDirty, so the base class sees any
		/// outside change to it.
		/// </summary>
		public bool Dirty
		{
			get { return _dirty; }
			set { SetProperty(ref _dirty, value, "Dirty"); }
		}
	}
}
