/*
 * Presents one application event in a history list. It turns the event type and severity into a
 * localized status line. In the Pro edition that line is prefixed with the save set name. It
 * offers a command that opens the full report of backup and restore events through the view model
 * selector. Status is recomputed on every read from the event and the edition flag.
 */
namespace GarroTia.ViewModel.Common
{
    using System;
    using System.Windows.Input;
    using GarroTia.Utils.Extensions.Core;
    using RemotingSharedLib;
    using RemotingSharedLib.Business;

    public class ApplicationEventViewModel : ViewModelBase
    {
        /// <summary>
        /// Used only to open reports when the command runs.
        /// </summary>
        private readonly IViewModelSelector _modelSelector;
        private readonly ApplicationEvent _appEvent;
        private readonly bool _showReport;

        #region Constructors
        public ApplicationEventViewModel(IViewModelSelector modelSelector, ApplicationEvent appEvent)
        {
            this._modelSelector = modelSelector;
            this._appEvent = appEvent;
        }
        #endregion
        #region Properties
        #region ReadOnly Properties

        /// <summary>
        /// _showReport is never assigned in this class, so this stays false.
        /// </summary>
        public bool ShowReport => this._showReport;

        public ApplicationEvent Event => this._appEvent;

        /// <summary>
        /// Converts the stored timestamp to local time for display. A timestamp of unspecified kind
        /// is treated as UTC by DateTime.ToLocalTime.
        /// </summary>
        public DateTime Timestamp => this.Event.Timestamp.ToLocalTime();

        public string Status
        {
            get
            {
                // Stays empty for any event type or severity that no branch below handles, so the
                // view shows a blank status.
                string toReturn = string.Empty;

                // In Pro the event's own save set name is used. Otherwise every event uses the
                // same generic localized save set label.
                string productName = SoftwareInfo.IsProVersion ? this._appEvent.SaveSetName : Strings.saveSet_name;
                switch (this._appEvent.EventType)
                {
                    // Only a successful modification gets text; any other severity leaves the
                    // status empty.
                    case ApplicationEventType.ModifySaveSetManagedGroup:
                        if (this._appEvent.Severity == ApplicationEventSeverity.Success)
                        {
                            toReturn = string.Format(Strings.saveset_modified, productName);
                        }
                        break;
                    case ApplicationEventType.RenameSaveSetGroup:
                        if (this._appEvent.Severity == ApplicationEventSeverity.Success)
                        {
                            // The event Message is passed as the second format argument after the
                            // product name.
                            toReturn = string.Format(Strings.saveset_renamedto, productName, this._appEvent.Message);
                        }
                        break;
                    case ApplicationEventType.CreateSaveSetGroup:
                        // Only Success and Error produce text for group creation; other severities
                        // leave it empty.
                        switch (this._appEvent.Severity)
                        {
                            case ApplicationEventSeverity.Success:
                                toReturn = string.Format(Strings.addsaveset_doWithSuccess, productName);
                                break;
                            case ApplicationEventSeverity.Error:
                                toReturn = string.Format(Strings.addsaveset_doWithError, productName);
                                break;
                        }
                        break;
                    case ApplicationEventType.Backup:
                    case ApplicationEventType.Restore:
                        // Backup and Restore share this branch, and isBackup only picks which
                        // localized string is appended.
                        bool isBackup = this._appEvent.EventType == ApplicationEventType.Backup;
                        // Example: a Pro backup with Warning severity gives "<SaveSetName>: "
                        // followed by backup_warning, while outside Pro it is backup_warning
                        // alone.
                        toReturn = SoftwareInfo.IsProVersion ? productName + ": " : string.Empty;
                        switch (this._appEvent.Severity)
                        {
                            case ApplicationEventSeverity.Success:
                                toReturn += isBackup ? Strings.backup_complete : Strings.restore_complete;
                                break;
                            case ApplicationEventSeverity.Warning:
                            // Both warning severities share one message.
                            case ApplicationEventSeverity.WarningChecksumError:
                                toReturn += isBackup ? Strings.backup_warning : Strings.restore_warning;
                                break;
                            case ApplicationEventSeverity.Cancelled:
                                // A cancelled backup shows the empty-selection text, while a
                                // cancelled restore shows the restore warning text.
                                toReturn += isBackup ? Strings.report_result_empty_selection : Strings.restore_warning;
                                break;
                            case ApplicationEventSeverity.Error:
                                toReturn += isBackup ? Strings.backup_error : Strings.restore_error;
                                break;
                            case ApplicationEventSeverity.ErrorEmptyFactorySaveSet:
                                toReturn += isBackup ? Strings.report_result_empty_selection : Strings.restore_error;
                                break;
                            case ApplicationEventSeverity.MaintenanceModeError:
                                // Uses assignment instead of append, so the Pro name prefix is
                                // dropped and only the maintenance-mode text remains.
                                toReturn = Strings.report_result_maintenance_mode;
                                break;
                        }
                        break;
                    case ApplicationEventType.Synchronization:
                        toReturn = SoftwareInfo.IsProVersion ? $"{productName}: " : string.Empty;
                        // Any severity other than Success counts as a synchronization error.
                        toReturn += this._appEvent.Severity == ApplicationEventSeverity.Success ? Strings.synchro_complete : Strings.synchro_error;
                        break;
                    case ApplicationEventType.DeleteBackup:
                        // The prefix is added in every edition; outside Pro it is the generic save
                        // set label. Severities not listed below leave just "<name>: ".
                        toReturn = productName + ": ";
                        switch (this._appEvent.Severity)
                        {
                            case ApplicationEventSeverity.Success:
                            // Success, both warning severities and Cancelled are all reported as a
                            // completed deletion.
                            case ApplicationEventSeverity.Warning:
                            case ApplicationEventSeverity.Cancelled:
                            case ApplicationEventSeverity.WarningChecksumError:
                                toReturn += Strings.delete_complete;
                                break;
                            case ApplicationEventSeverity.Error:
                                toReturn += Strings.delete_error;
                                break;
                        }
                        break;
                    case ApplicationEventType.ConnectionLost:
                        switch (this._appEvent.Severity)
                        {
                            // For this event type Success means the connection came back, and
                            // Error means it was lost.
                            case ApplicationEventSeverity.Success:
                                toReturn = Strings.connection_restored_event;
                                break;
                            case ApplicationEventSeverity.Error:
                                toReturn = Strings.connection_lost_event;
                                break;
                        }
                        break;
                    case ApplicationEventType.Update:
                        switch (this._appEvent.Severity)
                        {
                            case ApplicationEventSeverity.Success:
                                toReturn = Strings.update_doWithSuccess;
                                break;
                            case ApplicationEventSeverity.Error:
                                toReturn = Strings.update_doWithError;
                                break;
                        }
                        break;
                    case ApplicationEventType.ReportUpload:
                        // Only failed uploads are shown, and Warning uses the same error text as
                        // Error. A successful upload leaves the status empty.
                        if (this._appEvent.Severity == ApplicationEventSeverity.Error || this._appEvent.Severity == ApplicationEventSeverity.Warning)
                        {
                            toReturn = string.Format(Strings.reportupload_doWithError, productName);
                        }
                        break;
                    case ApplicationEventType.ReportDownload:
                        if (this._appEvent.Severity == ApplicationEventSeverity.Error)
                        {
                            toReturn = string.Format(Strings.reportdownload_doWithError, productName);
                        }
                        break;
                    case ApplicationEventType.Install:
                        // Install ignores the severity and always reports success.
                        toReturn = Strings.install_doWithSuccess;
                        break;
                    case ApplicationEventType.ImportConfiguration:
                        switch (this._appEvent.Severity)
                        {
                            case ApplicationEventSeverity.Success:
                                toReturn = Strings.import_configuration_doWithSuccess;
                                break;
                            case ApplicationEventSeverity.Error:
                                toReturn = Strings.import_configuration_doWithError;
                                break;
                        }
                        break;
                    case ApplicationEventType.DeleteSnapshot:
                        // Like DeleteBackup, the name prefix is always added. The event Message
                        // fills the format placeholder of both outcomes.
                        toReturn = productName + ": ";
                        switch (this._appEvent.Severity)
                        {
                            case ApplicationEventSeverity.Success:
                                toReturn += string.Format(Strings.deleteSnapshot_complete, this._appEvent.Message);
                                break;
                            case ApplicationEventSeverity.Error:
                                toReturn += string.Format(Strings.deleteSnapshot_uncomplete, this._appEvent.Message);
                                break;
                        }
                        break;
                    case ApplicationEventType.ConsoleActionRunBackup:
                        // Console backup requests show a fixed text whatever their severity.
                        toReturn = SoftwareInfo.IsProVersion ? productName + ": " : string.Empty;
                        toReturn += Strings.ApplicationEventType_ConsoleActionRunBackup;
                        break;
                    case ApplicationEventType.ConsoleActionCreateSaveset:
                        toReturn = SoftwareInfo.IsProVersion ? productName + ": " : string.Empty;
                        toReturn += Strings.ApplicationEventType_ConsoleActionCreateSaveset;
                        switch (this._appEvent.Severity)
                        {
                            case ApplicationEventSeverity.Success:
                                // The creation outcome goes on a second line after the console
                                // action text; other severities add nothing.
                                toReturn += "\n" + string.Format(Strings.addsaveset_doWithSuccess, productName);
                                break;
                            case ApplicationEventSeverity.Error:
                                toReturn += "\n" + string.Format(Strings.addsaveset_doWithError, productName);
                                break;
                        }
                        break;
                    case ApplicationEventType.ConsoleActionConfig:
                        // These console actions ignore severity and carry no name prefix.
                        toReturn = Strings.ApplicationEventType_ConsoleActionConfig;
                        break;
                    case ApplicationEventType.ConsoleActionEnableRestrictedAccess:
                        toReturn = Strings.ApplicationEventType_ConsoleActionEnableRestrictedAccess;
                        break;
                    case ApplicationEventType.ConsoleActionDisableRestrictedAccess:
                        toReturn = Strings.ApplicationEventType_ConsoleActionDisableRestrictedAccess;
                        break;
                }

                return toReturn;
            }
        }

        #endregion
        #region Commands

        /// <summary>
        /// Created on first read and then cached, so every binding shares one command and its
        /// handlers are attached once.
        /// </summary>
        private GarroTiaCommandDelegate _showFullReportCommand;
        public ICommand ShowFullReportCommand
        {
            get
            {
                if (this._showFullReportCommand == null)
                {
                    // The name is what GarroTiaCommandDelegate.Execute records as the user command
                    // when it runs.
                    this._showFullReportCommand = new GarroTiaCommandDelegate(HistoryCommand.ShowReport.ToString());
                    this._showFullReportCommand.ExecuteTargets += this.ShowFullReport;
                    this._showFullReportCommand.CanExecuteTargets += this.CanShowReport;
                }

                return this._showFullReportCommand;
            }
        }

        /// <summary>
        /// Enables the command only for Backup or Restore events that carry a non-empty report id.
        /// </summary>
        private bool CanShowReport()
        {
            return this._appEvent.EventType.In(ApplicationEventType.Backup, ApplicationEventType.Restore) && !string.IsNullOrEmpty(this._appEvent.ReportId);
        }

        private void ShowFullReport()
        {
            // Checks the report id again, so a direct Execute call bypassing CanExecute does
            // nothing for events without a report.
            if (!string.IsNullOrEmpty(this._appEvent?.ReportId))
            {
                this._modelSelector.OpenReport(this._appEvent.ReportId);
            }
        }
        #endregion

        #endregion
    }
}
