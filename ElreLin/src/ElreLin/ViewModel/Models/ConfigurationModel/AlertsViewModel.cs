/*
 * Edits the alert and email-report preferences of the backup server. SetOriginalValues copies them
 * from the remoting client's ServerApplicationPref into bindable properties, and ApplyChanges
 * validates them and sends them back, while CancelChanges reloads them. Every property setter
 * raises change notification and sets Dirty, so loading clears Dirty last to leave a freshly
 * loaded screen clean. After sending, ApplyChanges brings the user's ReportAlert record in line
 * through SetUserInfoReportDetails. It then logs one user action plus one user command per enabled
 * option. IsDirty, which the base class reads, is just the Dirty flag.
 */
using System;
using System.Windows;
using GarraLia.Common.Service;
using GarraLia.Localization;
using GarraLia.RemotingSharedLib.Business;
using GarraLia.RemotingSharedLib.Business.Preferences;
using GarraLia.RemotingSharedLib.Business.UserContent;
using GarraLia.Utils.Extensions.Core;
using GarraLia.ViewModel.Common;
using GarraLia.ViewModel.Common.ConfigurationModel;

namespace ElreLin.ViewModel.Models.ConfigurationModel
{
	public class AlertsViewModel : ConfigurationViewModelBase
	{
		#region Members

		/// <summary>
		/// On when reports are sent; the server stores the inverse flag, DontSendReport.
		/// </summary>
		bool _sendReport;
		string _emailAddress;
		SendReportOptions _selectedEmailReportOption;
		bool _dirty;

		bool _isRetentionAlert;
		/// <summary>
		/// Null means no percentage was entered; ApplyChanges refuses to save while
		/// IsRetentionAlert is on and this is null.
		/// </summary>
		double? _retentionAlertPercentage;
		bool _isEmptySelectionAlert;
		bool _isStorageGainAlert;
		/// <summary>
		/// Null means no percentage was entered; it blocks saving while IsStorageGainAlert is on.
		/// </summary>
		double? _storageGainAlertPercentage;
		bool _isAutomaticAnalysisAlert;
		long _automaticAnalysisInterval;
		bool _isCorruptedDiskAlert;
		bool _isRansomwareAlert;

		#endregion

		#region Properties

		/// <summary>
		/// Every setter in this region stores the value with SetProperty and then sets Dirty,
		/// whether or not the value changed.
		/// </summary>
		public bool SendReport
		{
			get
			{
				return _sendReport;
			}
			set
			{
				SetProperty(ref _sendReport, value, "SendReport");
				Dirty = true;
			}
		}

		public string EmailAddress
		{
			get
			{
				return _emailAddress;
			}
			set
			{
				SetProperty(ref _emailAddress, value, "EmailAddress");
				Dirty = true;
			}
		}

		public SendReportOptions SelectedEmailReportOption
		{
			get
			{
				return _selectedEmailReportOption;
			}
			set
			{
				SetProperty(ref _selectedEmailReportOption, value, "SelectedEmailReportOption");
				Dirty = true;
			}
		}

		public bool IsRetentionAlert
		{
			get
			{
				return _isRetentionAlert;
			}
			set
			{
				SetProperty(ref _isRetentionAlert, value, "IsRetentionAlert");
				Dirty = true;
			}
		}

		public double? RetentionAlertPercentage
		{
			get
			{
				return _retentionAlertPercentage;
			}
			set
			{
				SetProperty(ref _retentionAlertPercentage, value, "RetentionAlertPercentage");
				Dirty = true;
			}
		}

		public bool IsEmptySelectionAlert
		{
			get
			{
				return _isEmptySelectionAlert;
			}
			set
			{
				SetProperty(ref _isEmptySelectionAlert, value, "IsEmptySelectionAlert");
				Dirty = true;
			}
		}

		public bool IsStorageGainAlert
		{
			get
			{
				return _isStorageGainAlert;
			}
			set
			{
				SetProperty(ref _isStorageGainAlert, value, "IsStorageGainAlert");
				Dirty = true;
			}
		}

		public double? StorageGainAlertPercentage
		{
			get
			{
				return _storageGainAlertPercentage;
			}
			set
			{
				SetProperty(ref _storageGainAlertPercentage, value, "StorageGainAlertPercentage");
				Dirty = true;
			}
		}

		public bool IsAutomaticAnalysisAlert
		{
			get
			{
				return _isAutomaticAnalysisAlert;
			}
			set
			{
				SetProperty(ref _isAutomaticAnalysisAlert, value, "IsAutomaticAnalysisAlert");
				Dirty = true;
			}
		}

		public long AutomaticAnalysisInterval
		{
			get
			{
				return _automaticAnalysisInterval;
			}
			set
			{
				SetProperty(ref _automaticAnalysisInterval, value, "AutomaticAnalysisInterval");
				Dirty = true;
			}
		}

        public bool IsCorruptedDiskAlert
        {
            get
            {
                return _isCorruptedDiskAlert;
            }
            set
            {
                SetProperty(ref _isCorruptedDiskAlert, value, "IsCorruptedDiskAlert");
                Dirty = true;
            }
        }

        public bool IsRansomwareAlert
        {
            get
            {
                return _isRansomwareAlert;
            }
            set
            {
                SetProperty(ref _isRansomwareAlert, value, "IsRansomwareAlert");
                Dirty = true;
            }
        }

		#endregion

		#region Ctor

		/// <summary>
		/// Loads the stored preferences at once, so the screen opens with the server's values and
		/// Dirty false.
		/// </summary>
		public AlertsViewModel(IViewModelSelector modelSelector)
			: base(modelSelector)
		{
			SetOriginalValues();
		}

		#endregion

		#region ConfigurationViewModelBase overrides

		public override bool IsDirty
		{
			get
			{
				return Dirty;
			}
		}

		/// <summary>
		/// Reloads every field from ServerApplicationPref, discarding unsaved edits and leaving
		/// Dirty false.
		/// </summary>
		public override void CancelChanges()
		{
			SetOriginalValues();
			Dirty = false;
		}

		/// <summary>
		/// Steps run in a fixed order: percentage check, then SynchronizeConfiguration, then the
		/// email check, and only then is anything sent. If SynchronizeConfiguration returns false,
		/// the edits are cancelled by reloading the stored values. The two validation returns keep
		/// Dirty set, so the edits stay pending for correction.
		/// </summary>
		public override void ApplyChanges()
		{
			// A switched-on threshold alert needs its percentage; otherwise GetValueOrDefault
			// below would send the null as 0.
			if
			(
				(IsRetentionAlert && !RetentionAlertPercentage.HasValue)
				||
				(IsStorageGainAlert && !StorageGainAlertPercentage.HasValue)
			)
			{
				GetService<IDialogService>().ShowMessage(base.Strings.custom_app_warning, base.Strings.group_application_custom, MessageBoxButton.OK, MessageType.Question);
				return;
			}
			bool hasToSynchronize = _modelSelector.SynchronizeConfiguration();
			if (!hasToSynchronize)
			{
				CancelChanges();
				return;
			}
			// The email address is checked only when SendReport is on, since it is not used
			// otherwise.
			if (SendReport && ! _emailAddress.IsValidEmailAdress())
			{
				GetService<IDialogService>().ShowMessage(base.Strings.email_format_error, base.Strings.EmailFormatErrorTitle, MessageBoxButton.OK, MessageType.Error);
				return;
			}

            // Maps the single combo choice onto the two server flags; with SendReport off, both
            // stay false. Example: SendReport on with OnlyWhenErrorInBackup gives (false, true).
            bool sendReportAfterEachBackup = false;
            bool sendReportWhenErrorOnBackup = false;
            if (SendReport)
            {
                switch (_selectedEmailReportOption)
                {
                    case SendReportOptions.AfterEachBackup:
                        sendReportAfterEachBackup = true;
                        break;

                    case SendReportOptions.OnlyWhenErrorInBackup:
                        sendReportWhenErrorOnBackup = true;
                        break;
                }
            }

			// The third argument is the inverse of SendReport, matching how SetOriginalValues
			// reads DontSendReport. Because of the check above, a null percentage reaches here
			// only with its alert off, and it is sent as 0.
			_modelSelector.RemotingClientInstance.SetPreferencesAlert(
                _emailAddress, 
                !SendReport, 
                sendReportAfterEachBackup, 
                sendReportWhenErrorOnBackup, 
                IsRetentionAlert, 
                RetentionAlertPercentage.GetValueOrDefault(), 
                IsEmptySelectionAlert, 
                IsStorageGainAlert, 
                StorageGainAlertPercentage.GetValueOrDefault(), 
                IsAutomaticAnalysisAlert, 
                AutomaticAnalysisInterval,
                IsCorruptedDiskAlert,
                IsRansomwareAlert);


			// Runs after the preferences call, so the ReportAlert record is derived from
			// ServerApplicationPref as the client holds it at this point.
			SetUserInfoReportDetails();

			// Logs one Alert user action with the GetActionContext snapshot, then one user command
			// per enabled option, each tagged with this class's name as the screen.
			UserActionSerializer.AddUserAction(_modelSelector.RemotingClientInstance, UserActionType.Alert, GetActionContext());
            if (SendReport)
            {
                _modelSelector.RemotingClientInstance.AddUserCommand(new UserCommand { CommandName = HistoryCommand.UC_EmailReport.ToString(), ScreenName = GetType().Name });
            }
            if (IsRetentionAlert)
            {
                _modelSelector.RemotingClientInstance.AddUserCommand(new UserCommand { CommandName = HistoryCommand.UC_RetentionAlert.ToString(), ScreenName = GetType().Name });
            }
            if(IsEmptySelectionAlert)
            {
                _modelSelector.RemotingClientInstance.AddUserCommand(new UserCommand { CommandName = HistoryCommand.UC_EmptySelectionAlert.ToString(), ScreenName = GetType().Name });
            }
            if (IsStorageGainAlert)
            {
                _modelSelector.RemotingClientInstance.AddUserCommand(new UserCommand { CommandName = HistoryCommand.UC_StorageGainAlert.ToString(), ScreenName = GetType().Name });
            }
            if (IsAutomaticAnalysisAlert)
            {
                _modelSelector.RemotingClientInstance.AddUserCommand(new UserCommand { CommandName = HistoryCommand.UC_AutomaticAnalysisAlert.ToString(), ScreenName = GetType().Name });
            }
            if (IsCorruptedDiskAlert)
            {
                _modelSelector.RemotingClientInstance.AddUserCommand(new UserCommand { CommandName = HistoryCommand.UC_CorruptedDiskAlert.ToString(), ScreenName = GetType().Name });
            }
            if (IsRansomwareAlert)
            {
                _modelSelector.RemotingClientInstance.AddUserCommand(new UserCommand { CommandName = HistoryCommand.UC_RansomwareAlert.ToString(), ScreenName = GetType().Name });
            }
			// Only a complete save clears the flag.
			Dirty = false;
		}

		/// <summary>
		/// Anonymous snapshot of the edited values, passed to UserActionSerializer.AddUserAction.
		/// </summary>
		public override object GetActionContext()
		{
			return new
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

		#region Private methods

		/// <summary>
		/// Keeps the user's ReportAlert in step with the report flags in ServerApplicationPref, and
		/// calls SetUserReportInfo only when it built or changed the record.
		/// </summary>
		void SetUserInfoReportDetails()
		{
			bool save = false;
			var prefs = _modelSelector.RemotingClientInstance.ServerApplicationPref;
			var reportAlert = _modelSelector.RemotingClientInstance.UserInfo.ReportAlert;
			// With no record yet, one is always built and saved. The error-only flag is tested
			// first, so with both flags set the type is WhenError; with neither set, the type is
			// NoReport and the address is empty.
			if (reportAlert == null)
			{
				reportAlert = new ReportAlert();
				save = true;

				if (prefs.SendReportOnlyWhenErrorOnBackup)
				{
					reportAlert.SendReportType = SendReportType.WhenError;
					reportAlert.MailAddress = prefs.Email.Trim().ToLower();
				}
				else if (prefs.SendReportAfterEachBackup)
				{
					reportAlert.SendReportType = SendReportType.AfterEachBackup;
					reportAlert.MailAddress = prefs.Email.Trim().ToLower();
				}
				else
				{
					reportAlert.SendReportType = SendReportType.NoReport;
					reportAlert.MailAddress = string.Empty;
				}
			}
			else
			{
				// For an existing record, the type is recomputed with AfterEachBackup tested
				// first, and the record is saved only when the type differs. A changed address
				// with the same type is not written.
				var sendReportType = SendReportType.NoReport;
				if (prefs.SendReportAfterEachBackup)
					sendReportType = SendReportType.AfterEachBackup;
				else if (prefs.SendReportOnlyWhenErrorOnBackup)
					sendReportType = SendReportType.WhenError;

				if (reportAlert.SendReportType != sendReportType)
				{
					save = true;
					reportAlert.SendReportType = sendReportType;
					reportAlert.MailAddress = prefs.Email.Trim().ToLower();
				}
			}

			if (save)
			{
				_modelSelector.RemotingClientInstance.SetUserReportInfo(reportAlert);
			}
		}

		/// <summary>
		/// Copies the server preferences into the properties. The report option defaults to
		/// AfterEachBackup and becomes OnlyWhenErrorInBackup only when reports are on and the
		/// error-only flag is set. With reports off, it shows AfterEachBackup whatever the flags
		/// say.
		/// </summary>
		protected override void SetOriginalValues()
		{
			IRemotingServerApplicationPref mservp = _modelSelector.RemotingClientInstance.ServerApplicationPref;
			SendReport = !mservp.DontSendReport;
			SelectedEmailReportOption = SendReportOptions.AfterEachBackup;
			if (SendReport && mservp.SendReportOnlyWhenErrorOnBackup)
			{
				SelectedEmailReportOption = SendReportOptions.OnlyWhenErrorInBackup;
			}

			EmailAddress = mservp.Email;
			IsRetentionAlert = mservp.IsRetentionAlert;
			RetentionAlertPercentage = mservp.RetentionAlertPercentage;
			IsEmptySelectionAlert = mservp.IsEmptySelectionAlert;
			IsStorageGainAlert = mservp.IsStorageGainAlert;
			StorageGainAlertPercentage = mservp.StorageGainAlertPercentage;
			IsAutomaticAnalysisAlert = mservp.IsAutomaticAnalysisAlert;
			AutomaticAnalysisInterval = mservp.AutomaticAnalysisIntervall;
            IsCorruptedDiskAlert = mservp.IsCorruptedDiskAlert;
            IsRansomwareAlert = mservp.IsRansomwareAlert;

			// Each setter above sets Dirty, so it must be cleared last.
			Dirty = false;
		}

		#endregion

		#region Dirty Flag

		/// <summary>
		/// Raised through SetProperty, so bindings can react to pending changes; IsDirty returns it
		/// to the base class.
		/// </summary>
		public bool Dirty
		{
			get
			{
				return _dirty;
			}
			set
			{
				SetProperty(ref _dirty, value, "Dirty");
			}
		}

		#endregion
	}
}
