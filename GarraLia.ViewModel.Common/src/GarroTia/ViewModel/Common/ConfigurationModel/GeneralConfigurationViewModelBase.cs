/*
 * Edits the e-mail report choice and address held in the remoting client's application
 * preferences, then writes them back and keeps the user's server-side Report settings in step.
 * Loading maps three boolean preference flags onto one ReportEmailOptions value. ApplyChanges
 * validates the input, turns that value back into at most one flag, saves the preferences,
 * reconciles the Report object and records the user action. Every edited field's setter marks the
 * model Dirty, so both loading paths clear Dirty only after all fields are assigned.
 */
using System;
using GarroTia.Utils.Extensions.Core;

namespace GarroTia.ViewModel.Common.ConfigurationModel
{
    public class GeneralConfigurationViewModelBase : ConfigurationViewModelBase
    {
        private bool _dirty;
        private ReportEmailOptions _selectedEmailReportOption;
        private string _emailAddress = String.Empty;

        public GeneralConfigurationViewModelBase(IViewModelSelector modelselector)
            : base(modelselector)
        {
            // The constructor reads the current preferences at once, so the view opens showing the
            // saved values with Dirty false.
            SetOriginalValues();
        }

        protected override void SetOriginalValues()
        {
            var preferences = _modelSelector.RemotingClientInstance.ApplicationPreferences;
            SetOriginalValues(preferences);
            // This must come after the load, because the property setters used there set Dirty to
            // true whenever a value changes.
            Dirty = false;
        }

        protected virtual void SetOriginalValues(GarroTia.RemotingSharedLib.Business.Preferences.IApplicationPreferences preferences)
        {
            // The flags are tested in this order, so DontSendReport wins if several are set. If
            // none is set, SelectedEmailReportOption keeps whatever value it already held.
            if (preferences.DontSendReport)
            {
                SelectedEmailReportOption = ReportEmailOptions.DontSendReport;
            }
            else if (preferences.SendReportAfterEachBackup)
            {
                SelectedEmailReportOption = ReportEmailOptions.SendReportAfterEachBackup;
            }
            else if (preferences.SendReportOnlyWhenErrorOnBackup)
            {
                SelectedEmailReportOption = ReportEmailOptions.SendReportOnlyWhenErrorInBackup;
            }
            EmailAddress = preferences.Email;
        }

        public override void ApplyChanges()
        {
            // Invalid input leaves the preferences untouched and Dirty still set, so the user can
            // correct it.
            if (!Validate())
            {
                return;
            }

            var preferences = _modelSelector.RemotingClientInstance.ApplicationPreferences;
            ApplyChanges(preferences);

            Dirty = false;
        }

        protected virtual void ApplyChanges(GarroTia.RemotingSharedLib.Business.Preferences.IApplicationPreferences preferences)
        {
            // All three flags are cleared first so that at most one ends up true. An option
            // outside the three cases leaves all of them false.
            preferences.DontSendReport = false;
            preferences.SendReportAfterEachBackup = false;
            preferences.SendReportOnlyWhenErrorOnBackup = false;

            switch (_selectedEmailReportOption)
            {
                case ReportEmailOptions.DontSendReport:
                    preferences.DontSendReport = true;
                    break;
                case ReportEmailOptions.SendReportAfterEachBackup:
                    preferences.SendReportAfterEachBackup = true;
                    break;
                case ReportEmailOptions.SendReportOnlyWhenErrorInBackup:
                    preferences.SendReportOnlyWhenErrorOnBackup = true;
                    break;
            }

            preferences.Email = _emailAddress;

            // Saving comes before SetUserInfoReportDetails because that method reads the flags and
            // e-mail back from the client's ApplicationPreferences to derive the report settings.
            _modelSelector.RemotingClientInstance.SavePreferences();
            SetUserInfoReportDetails();

            // The action context records the option and address just applied. The configuration is
            // then saved through the real client instance.
            UserActionSerializer.AddUserAction(_modelSelector.RemotingClientInstance, UserActionType.ConfigGeneral, GetActionContext());
            _modelSelector.RemotingClientRealInstance.SaveConfiguration();
        }

        protected virtual bool Validate()
        {
            // An address is required only when some report is to be sent. With DontSendReport any
            // text passes, including an empty one.
            if((_selectedEmailReportOption != ReportEmailOptions.DontSendReport) && !EmailAddress.IsValidEmailAdress())
            {
                var dialog = GetService<GarroTia.Common.Service.IDialogService>();
                dialog.ShowMessage(GarroTia.Localization.Strings.email_format_error,
                        GarroTia.Localization.Strings.EmailFormatErrorTitle,
                        System.Windows.MessageBoxButton.OK, GarroTia.Common.Service.MessageType.Error);
                return false;
            }
            return true; 
        }

        /// <summary>
        /// Brings the user's Report in line with the saved preferences and pushes it to the client
        /// only when something differs, so SetUserReportInfo is skipped when nothing changed.
        /// </summary>
        private void SetUserInfoReportDetails()
        {
            var needToUpdateReportDetails = false;
            var appPreferences = _modelSelector.RemotingClientInstance.ApplicationPreferences;
            var report = _modelSelector.RemotingClientInstance.UserInfo.Report;

            // A missing report, or one whose frequency is blank or whitespace-only, is treated as
            // having no report yet, so a fresh one is built from the flags.
            if ((report == null) || string.IsNullOrEmpty(report.ReportFrequency) || String.Empty.Equals(report.ReportFrequency.Trim()))
            {
                report = new GarroTia.RemotingSharedLib.Business.UserContent.Report();

                // Activate status reports if needed
                needToUpdateReportDetails = true;

                // Error-only reporting maps to a Daily frequency with the DisplayErrorBackup
                // option. After-each-backup maps to Daily with option None. Otherwise the report
                // is NoReport with an empty address.
                if (appPreferences.SendReportOnlyWhenErrorOnBackup)
                {
                    report.ReportFrequency = GarroTia.RemotingSharedLib.Business.UserContent.ReportFrequency.Daily.ToString();
                    report.ReportMailAddress = appPreferences.Email.Trim().ToLower();
                    report.ReportOption = ((int)GarroTia.RemotingSharedLib.Business.UserContent.ReportOption.DisplayErrorBackup).ToString();
                }
                else if (appPreferences.SendReportAfterEachBackup)
                {
                    report.ReportFrequency = GarroTia.RemotingSharedLib.Business.UserContent.ReportFrequency.Daily.ToString();
                    report.ReportMailAddress = appPreferences.Email.Trim().ToLower();
                    report.ReportOption = ((int)GarroTia.RemotingSharedLib.Business.UserContent.ReportOption.None).ToString();
                }
                else // in this case, only activated if the server don't known it
                {
                    report.ReportFrequency = GarroTia.RemotingSharedLib.Business.UserContent.ReportFrequency.NoReport.ToString();
                    report.ReportMailAddress = string.Empty;
                    report.ReportOption = ((int)GarroTia.RemotingSharedLib.Business.UserContent.ReportOption.None).ToString();
                }
            }
            else
            { 
                var currentReportFreq = GetCurrentReportFrequency();
                var currentReportOpt = GetCurrentReportOption();
                // Addresses are compared after trimming and lower-casing, so addresses that differ
                // only in case or surrounding spaces count as equal. An empty stored address
                // always forces an update.
                if (report.ReportFrequency != currentReportFreq ||
                    string.IsNullOrEmpty(report.ReportMailAddress) ||
                    report.ReportMailAddress.Trim().ToLower() != appPreferences.Email.Trim().ToLower() ||
                    report.ReportOption != currentReportOpt)
                {
                    report.ReportFrequency = currentReportFreq;
                    report.ReportMailAddress = appPreferences.Email.Trim().ToLower();

                    if (appPreferences.SendReportOnlyWhenErrorOnBackup)
                    {
                        report.ReportOption = ((int)GarroTia.RemotingSharedLib.Business.UserContent.ReportOption.DisplayErrorBackup).ToString();
                    }
                    else
                    {
                        report.ReportOption = ((int)GarroTia.RemotingSharedLib.Business.UserContent.ReportOption.None).ToString();
                    }
                    needToUpdateReportDetails = true;
                }
            }

            if (needToUpdateReportDetails)
            {
                _modelSelector.RemotingClientInstance.UserInfo.Report = report;
                _modelSelector.RemotingClientInstance.SetUserReportInfo();
            }
        }

        /// <summary>
        /// Returns the frequency name as text: Daily when either sending flag is set, NoReport
        /// otherwise.
        /// </summary>
        private string GetCurrentReportFrequency()
        {
            var appPreferences = _modelSelector.RemotingClientInstance.ApplicationPreferences;
            if (appPreferences.SendReportAfterEachBackup || appPreferences.SendReportOnlyWhenErrorOnBackup)
            {
                return GarroTia.RemotingSharedLib.Business.UserContent.ReportFrequency.Daily.ToString();
            }
            else
            {
                return GarroTia.RemotingSharedLib.Business.UserContent.ReportFrequency.NoReport.ToString();
            }
        }

        /// <summary>
        /// Returns the option's integer value as a decimal string, the form Report.ReportOption
        /// stores. Only error-only reporting yields DisplayErrorBackup.
        /// </summary>
        private string GetCurrentReportOption()
        {
            var appPreferences = _modelSelector.RemotingClientInstance.ApplicationPreferences;
            if (appPreferences.SendReportOnlyWhenErrorOnBackup)
            {
                return ((int)GarroTia.RemotingSharedLib.Business.UserContent.ReportOption.DisplayErrorBackup).ToString();
            }
            return ((int)GarroTia.RemotingSharedLib.Business.UserContent.ReportOption.None).ToString();
        }

        public bool Dirty
        {
            get { return _dirty; }
            set
            {        
                // The notification is raised only on an actual change, so repeated resets to false
                // stay silent.
                if (_dirty != value)
                {
                    _dirty = value;
                    OnPropertyChanged("Dirty");
                }
            }
        }

        public ReportEmailOptions SelectedEmailReportOption
        {        
            get { return _selectedEmailReportOption; }
            set
            {
                if(_selectedEmailReportOption != value)
                {
                    _selectedEmailReportOption = value;
                    OnPropertyChanged("SelectedEmailReportOption");
                    // Any real edit marks the model dirty; assigning the same value does not.
                    Dirty = true;
                }
            }
        }

        public string EmailAddress
        {
            get { return _emailAddress; }
            set 
            {
                if(_emailAddress != value)
                {
                    _emailAddress = value;
                    OnPropertyChanged("EmailAddress");
                    Dirty = true;
                }
            }
        }

        public override bool IsDirty
        {
            get
            {
                return Dirty;
            }
        }

        public override void CancelChanges()
        {
            // Cancelling reloads from the preferences, which discards unsaved edits and clears
            // Dirty.
            SetOriginalValues();
        }

        public override object GetActionContext()
        {
            // This option-and-address pair is what ApplyChanges hands to UserActionSerializer.
            return new ActionContext<ReportEmailOptions, string>(SelectedEmailReportOption, EmailAddress);
        }

    }//End of class
}//End of namespace
